using UnityEngine;

public class UIDev : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
    }
}
