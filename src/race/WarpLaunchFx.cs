/*
 * Has no methods; it only holds one launch's state, which other code sets and reads.
 */
using UnityEngine;

// Charge-up and launch fx of the warp gun
public struct WarpLaunchFx
{
    public bool active;
    public float duration;
    public float invDuration;
    public float timeout;
    public GameObject chargeDots;
    public GameObject chargeSparks;
    public GameObject pointLightObj;
    public Transform ballTransform;
    public Vector3 lastBallPosition;
    public bool pointLightOn;
    public PointLightObject pointLightScript;
}
