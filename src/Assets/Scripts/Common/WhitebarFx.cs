using UnityEngine;

// Fx on the white bar of the ability meter
public struct WhitebarFx
{
	/// <summary>
	/// A struct: a copy taken from an array or list must be stored back after it is changed.
	/// </summary>
	public GameObject churnFx;
	public float emitoff;
	public float timeout;
	public bool active;
}
