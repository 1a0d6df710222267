using UnityEngine;

// A sphere in the level that is in shadow
public struct ShadowZone
{
	public Transform transform;
}
