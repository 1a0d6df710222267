using UnityEngine;

// A place in the level where heat haze is seen, and from how far
public struct HeatLocator
{
	public Vector3 position;
	public float radius;
}
