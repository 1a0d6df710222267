/*
 * Holds per-spline lists of pickups and paid boosters with their spline coordinates, plus a node
 * component that marks where a racer may branch onto another spline.
 */
using UnityEngine;
using System.Collections.Generic;

public class PickupData
{
	public RacePickup	pickup;	
	public float		splineT;
	public float		splineU;
}

public class RaceBoostData
{
	public RaceBoosterPaid	booster;
	public float			splineT;
	public float			splineU;
}

public class SplineData
{
	public Spline			spline = null;
	public List<PickupData>	pickupList;
	public List<RaceBoostData>	paidBoosterList;
	
	public SplineData()
	{
		spline = null;
		// Both lists start empty, so callers can add without checking for null.
		pickupList = new List<PickupData>();
		paidBoosterList = new List<RaceBoostData>();
    }
}

public class SplineNodeAdvanced : MonoBehaviour {
	public Spline branchSpline;
	public bool branchHitsShortcutPortal = false;
	public int branchLapRestriction = -1;
	
	public bool debugForceAItoTakeBranch = false;
	public bool debugDontAllowTakeBranch = false;
	
	public bool CanBranch(int lap)
	{
		// A restriction of -1 allows the branch on every lap; a restriction of 2 allows it only
		// when lap equals 2.
		return (branchSpline != null && (branchLapRestriction == -1 || branchLapRestriction == lap));
	}
	
	void Awake() // we don't want Start, we want this guaranted to be done in awake, because its used by the Spline
	{
		if(!Application.isEditor)
		{
			// Outside the editor both debug flags are always cleared, whatever the inspector set.
			debugForceAItoTakeBranch = false;
			debugDontAllowTakeBranch = false;
		}
	}

	void OnDrawGizmos() {
		if (branchSpline && branchSpline.splineNodes != null && branchSpline.splineNodes.Length > 0) {
			Gizmos.color = new Color(0.5f, 1f, 0.5f, 0.5f);
			// Draws a green line from this node to the nearest point on the branch spline.
			Gizmos.DrawLine(gameObject.transform.position, branchSpline.GetPositionOnSpline(branchSpline.GetClosestPoint(gameObject.transform.position, 5)));
		}
	}
}
