using UnityEngine;

// Idle fx on the warp gun while it waits to be fired
public struct WarpIdleFx
{
    public GameObject warpgunModel;
    public GameObject lightning;
    public GameObject sparks;
    public bool active;
    public bool waitingToPlay;
    public float timein;
}
