using UnityEngine;

// An effect that FxManager keeps and turns on and off by its distance to the camera
public struct PersistentFx
{
	public GameObject fx;
	public float maxDistance;
}
