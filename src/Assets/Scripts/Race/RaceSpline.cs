/*
 * Race spline that updates its own nodes once, one frame after start, instead of every frame. When
 * it leads to a shortcut portal, it also records the spline parameter nearest its shortcut rock.
 * Its editor gizmos draw the curve, a sphere per node and a line from the rock to the first node.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RaceSpline : Spline {	
	public bool	destinationIsShortcutPortal = false;
	public Spline previousSpline = null;
	public GameObject shortcutRock = null;
	public float tOfShortcutRock = 0f;
	
	
	void Awake() {
		// Node updates are turned off here, so UpdateSplineNodes in Start is the one place the
		// nodes are built.
		updateMode = Spline.UpdateMode.DontUpdate;	
	}
	
	IEnumerator Start() {
		yield return null;	// wait for the handles on the spline to init
		UpdateSplineNodes();
		
		if (destinationIsShortcutPortal)
		{
			DebugAssert.Assert(shortcutRock, "We don't have a shortcut rock on a shortcut portal spline " + name);
			float rockT;
			// Only the t value from the out parameter is kept.
			float offset = GetClosestPoint(shortcutRock.transform.position, 0.25f, 50, out rockT);
			tOfShortcutRock = rockT;
		}
	}
	
	void OnDrawGizmos() {
		if (splineNodes == null) {
			return;
		}

		Gizmos.color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
		DrawSplineGizmo();

		Gizmos.color = new Color(1f, 1f, 1f, 0.5f);
				
		Plane plane = new Plane();
		plane.SetNormalAndPosition(Camera.current.transform.forward, Camera.current.transform.position);
		
		foreach (SplineNode n in splineNodes) {
			// In orthographic views the size comes from orthographicSize: a size of 10 gives 25 *
			// 0.015 = 0.375; in perspective it comes from the node's distance along the camera's
			// view direction.
			float gizmoSize = 0;			
			if (Camera.current.orthographic) {
				gizmoSize = Camera.current.orthographicSize  * 2.5f;
			}
			else {
				Ray r = new Ray(n.Position, Camera.current.transform.forward);
				plane.Raycast(r, out gizmoSize);
			}
			Gizmos.DrawSphere(n.Position, gizmoSize * 0.015f);
		}
		
		if (shortcutRock && splineNodes != null && splineNodes.Length > 0) {
			Gizmos.color = new Color(1f, 0f, 0.5f, 1.0f);
			Gizmos.DrawLine(shortcutRock.transform.position, splineNodes[0].Position);
		}
	}
}
