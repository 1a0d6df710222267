using UnityEngine;

public class oob_LoadScreen : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
        Debug.Log("LoadScreen: hello");
    }

    // Update is called once per frame
    void Update()
    {

    }
}
