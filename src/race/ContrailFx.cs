using UnityEngine;

// Air contrail behind a wing tip
public struct ContrailFx
{
    public GameObject gameObject;
    public TrailRenderer trail;
}
