/*
 * Holds a light, a cubemap and a fade-in time (default 0.2) for the inspector.
 */
using UnityEngine;

public class AreaLight : MonoBehaviour
{
	public Light targetLight;
	public Cubemap envMap;
	public float fadeIn = 0.2f;
}
