/*
 * Serializable record of a name, GameObject and instance ID, plus runtime-only state kept out of
 * serialization.
 */
using System;
using UnityEngine;

[Serializable]
public class OcclusionRenderableReference
{
	public string name;
	public GameObject external;
	public int instanceID;

	public static OcclusionRenderableReference Create()
	{
		return new OcclusionRenderableReference();
	}
	
	/// <summary>
	/// Runtime-only, like patched below: Unity does not save this field.
	/// </summary>
	[NonSerialized]
	public int renderCount;

	[NonSerialized]
	public bool patched;
}
