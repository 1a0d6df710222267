/*
 * Drops its object onto the ground below it one frame after start, optionally tilting it to the
 * surface.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SnapToGround : MonoBehaviour {

	public bool orientToGround;
	
	// Use this for initialization
	IEnumerator Start () {
		int layerMask;
		Vector3 rayOrigin;
		Vector3 rayDirection;
		float rayDistance;
		RaycastHit hitInfo;
		Vector3 originalForward;
		
		yield return null;
		
		layerMask = (1 << LayerMask.NameToLayer("Pickup-Racebooster")) | (1 << LayerMask.NameToLayer("OnlyCollideWithVehicle"));
		// Inverted, so the ray hits every layer except these two.
		layerMask = ~layerMask;
		
		// Starting 2 units up with a 20-unit ray finds ground from 2 above down to 18 below the
		// object.
		rayOrigin = gameObject.transform.position + new Vector3(0, 2, 0);
		rayDirection = new Vector3(0, -1, 0);
		rayDistance = 20.0f;
					
		if (Physics.Raycast(rayOrigin, rayDirection, out hitInfo, rayDistance, layerMask)){ 
			gameObject.transform.position = hitInfo.point;
			if (orientToGround)
			{
				// Saved first because setting up rotates the object and changes right; the new
				// forward then keeps the old heading laid along the slope.
				originalForward = gameObject.transform.right;
				gameObject.transform.up = hitInfo.normal;
				gameObject.transform.forward = -Vector3.Cross(hitInfo.normal, originalForward);
			}
		}
		else
		{
			Debug.LogWarning("SnapToGround failed!  Object " + gameObject.name);
		}
		yield break;
	}
}
