/*
 * Destroys this component in Awake, so it does not stay on its object at runtime.
 */
using UnityEngine;

[ExecuteInEditMode]
public class OcclusionRenderHijacker : MonoBehaviour
{
	private void Awake()
	{
		Destroy(this);
	}
}
