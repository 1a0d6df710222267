/*
 * Plain data record: position, normal, tangent, time, two side points, index.
 */
using UnityEngine;

public class FireTracksGeometry{
	public Vector3 pos;
	public Vector3 normal;
	public Vector4 tangent;
	public float time;
	public Vector3 posL;
	public Vector3 posR;
	public int lastIndex;
}
