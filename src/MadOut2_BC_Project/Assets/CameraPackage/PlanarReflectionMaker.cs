using UnityEngine;
using System.Collections.Generic;

// A reflecting plane (water, polished floors): each frame, after the main camera is placed, its reflection camera
// is put at the main camera's mirror image below the plane.
public class PlanarReflectionMaker : MonoBehaviour
{
	private static List<PlanarReflectionMaker> sm_makers = new List<PlanarReflectionMaker>();

	public Camera reflectionCamera;

	void OnEnable()
	{
		sm_makers.Add(this);
	}

	void OnDisable()
	{
		sm_makers.Remove(this);
	}

	public static void UpdatePlanarReflections(Camera camera)
	{
		if (camera == null)
		{
			return;
		}
		foreach (PlanarReflectionMaker maker in sm_makers)
		{
			maker.UpdateReflection(camera);
		}
	}

	private void UpdateReflection(Camera camera)
	{
		if (reflectionCamera == null)
		{
			return;
		}
		Vector3 normal = transform.up;
		Vector3 planePoint = transform.position;

		Vector3 camPos = camera.transform.position;
		float dist = Vector3.Dot(camPos - planePoint, normal);
		reflectionCamera.transform.position = camPos - 2.0f * dist * normal;

		Vector3 forward = camera.transform.forward;
		Vector3 up = camera.transform.up;
		forward = forward - 2.0f * Vector3.Dot(forward, normal) * normal;
		up = up - 2.0f * Vector3.Dot(up, normal) * normal;
		reflectionCamera.transform.rotation = Quaternion.LookRotation(forward, up);
		reflectionCamera.fieldOfView = camera.fieldOfView;
	}
}
