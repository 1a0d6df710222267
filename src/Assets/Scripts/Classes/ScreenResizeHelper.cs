/*
 * On each enable, passes the UI camera to OOB.SetCameraToAllChildren, then repositions each active
 * child screen placement.
 */
using UnityEngine;

public class ScreenResizeHelper : MonoBehaviour
{
    void OnEnable() {
        OOB.SetCameraToAllChildren(gameObject, oobUICamera.Instance.camera);
        EZScreenPlacement[] screens = GetComponentsInChildren<EZScreenPlacement>();
        foreach (EZScreenPlacement screen in screens)
        {
            screen.PositionOnScreenRecursively();
        }
    }
}
