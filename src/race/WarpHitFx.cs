using UnityEngine;

// Fx on a car hit by the warp gun
public struct WarpHitFx
{
    public bool active;
    public GameObject embers;
    public GameObject splash;
    public float timeout;
}
