/*
 * On start, sets the backdrop found under oobUIBackdrop to a fixed test title.
 */
using UnityEngine;

public class Test_UICommon : MonoBehaviour
{


    void Start()
    {
        GameObject.Find("oobUIBackdrop").GetComponentInChildren<oobUIBackdrop>().SetTitle("BACKDROP TITLE");
    }

    void Update()
    {
    }

}
