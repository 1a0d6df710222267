using UnityEngine;
using System.Collections.Generic;

public class RaceCheckpoint : MonoBehaviour {
	public int index = 0;
	public bool finalCheckpoint = false;
	
	public Spline checkpointSpline;
	private float _splineTLocation = 0.0f;
	public float splineTLocation
	{
		get
		{
			return _splineTLocation;
		}
		private set
		{
			_splineTLocation = value;
		}
	}
	
	public bool debugForcePortalHit = false;
	
	// Cached data used for sorting checkpoints
	private float distanceToStartOfSpline = 0.0f;
	public float distanceFromLastCheckpoint = 0.0f;
	public bool isMainRacePath = false;
	
	// If specified, this spline will replace the racer's current spline when this is
	// triggered.
	public Spline transferSpline;

	private RaceLogic raceScript;
	
	void Start()
	{
		// Start caches this checkpoint's T on its spline once, so moving the object later does not
		// update splineTLocation.
		DebugAssert.Assert(checkpointSpline, "There is no checkpoint splines set on checkpoint" + name);
		
		if (checkpointSpline != null)
		{
			splineTLocation = checkpointSpline.GetClosestPoint(gameObject.transform.position, 5);
		}
	
		// portals need to be owned by the host
		if (gameObject.GetComponent<PortalStatic>() == null)
		{
			// Only non-portal checkpoints get the layer and collider change here. Their hits are
			// detected only where NetworkManager.IsClient() is false.
			OOB.SetObjectLayerToType(gameObject, "Checkpoint");
	
			Collider c = gameObject.GetComponent<Collider>();
			c.enabled = !NetworkManager.IsClient();
		}
		
		GameObject raceObj = GameObject.Find("Race");
		if (raceObj != null)
		{
			raceScript = raceObj.GetComponent<RaceLogic>();
		}
	}
	
	// Call this on all checkpoints in the list to fix their tLocation for straightaways
	// which are split by portals (AKA the track section art is a lie!). We want to find
	// the point that the player will actually reach when passing through this checkpoint.
	public void FindLowestCommonT(List<RaceCheckpoint> checkpoints)
	{
		foreach (RaceCheckpoint other in checkpoints)
		{
			if (other == this)
				continue;
			
			// if I'm the same checkpoint and I'm on the same spline
			if (index == other.index && checkpointSpline == other.checkpointSpline)
			{
				// Keeps the smallest T among entries sharing index and spline, so the result does
				// not depend on the order of the list.
				if (splineTLocation > other.splineTLocation)
				{
					splineTLocation = other.splineTLocation;
				}
			}
		}
	}
	
	// Call this on all checkpoints in the list to find the max distance from the previous
	// checkpoint (if there are multiple paths). This makes it so that the furthest check-
	// point is always in front.
	public void FindDistFromLastCheckpoint(List<RaceCheckpoint> checkpoints)
	{

		// Stays zero if no checkpoint with index - 1 is in the list.
		float maxDist = 0.0f;
		
		foreach (RaceCheckpoint other in checkpoints)
		{
			if (other == this)
				continue;
			
			// find out if we're the next checkpoint
			if (index > 0 && index-1 == other.index)
			{
				// consider powerup portals
				Vector3 prevCheckpointPos = other.gameObject.transform.position;
				// A portal predecessor is measured from its exit portal, where the racer actually
				// reappears.
				if (other.gameObject.GetComponent<PortalStatic>())
				{
					prevCheckpointPos = other.gameObject.GetComponent<PortalStatic>().exitPortal.transform.position;
				}
				
				float curDist = Vector3.Distance(gameObject.transform.position, prevCheckpointPos);
				if (curDist > maxDist)
				{
					maxDist = curDist;
				}
			}
			
			// Index 0 is measured to the first spline node instead. This is only reached if the
			// list holds a checkpoint other than this one.
			if (index == 0) {
				distanceFromLastCheckpoint =  Vector3.Distance(gameObject.transform.position, checkpointSpline.splineNodes[0].nodeTransform.position);
				return;
			}
		}
		
		distanceFromLastCheckpoint = maxDist;
	}
	
	void OnTriggerEnter(Collider other) {
		// Unity still sends trigger callbacks to disabled components, so this check is needed.
		if (enabled == false) return;
		
		DebugAssert.Assert(raceScript, "could not find the race logic script");
		
		CarSim cs = other.gameObject.GetComponent<CarSim>();
		if (cs) {
			bool validWeaponData = raceScript.UpdateCheckpointHit(other.gameObject, index, finalCheckpoint);
			if (cs.Racer) {
				Racer r = cs.Racer;
				r.distSinceLastCheckpointOnPrevSpline = 0.0f;
				// This runs after UpdateCheckpointHit, so it compares against the checkpoint value
				// that call leaves on the racer.
				if (transferSpline && r.reliableSyncData.raceCheckpoint == this.index) {
					r.raceSpline = transferSpline;
				}
	 			if (validWeaponData) {
					// update the next checkpoint position
					PortalStatic portal = gameObject.GetComponent<PortalStatic>();
					if (portal) {
						r.posOfNextCheckpoint = raceScript.GetPositionOfCheckpoint(r.reliableSyncData.raceCheckpoint+1, r.raceSpline);
						// A portal hit also flags the racer for an update after the teleport.
						r.updateAfterTeleport = true;
					} else {
						r.posOfNextCheckpoint = raceScript.GetPositionOfCheckpoint(r.reliableSyncData.raceCheckpoint+1, r.raceSpline);
					}
					r.distToNextCheckpoint = Vector3.Distance(r.Position, r.posOfNextCheckpoint);
				}
				// Update T (This signifies the car has travelled past the next set of checkpoints
				if (r.raceSpline == checkpointSpline)
				{
					if (finalCheckpoint)
					{
						// if this is the final checkpoint (portal to main area), then the
						// racer should actually be lower on their new spline.
						PortalStatic portal = gameObject.GetComponent<PortalStatic>();
						// Without a portal that has a transfer spline, a final hit leaves
						// tOfLastCheckpoint unchanged.
						if (portal && portal.transferSpline)
						{
							// need to find the T-value closest to our actual exit point
							Spline transferSpline = portal.transferSpline;
							float t = transferSpline.GetClosestPoint(portal.exitPortal.transform.position, 5);
							r.tOfLastCheckpoint = t;
						}
						
					}
					else
					{
						r.tOfLastCheckpoint = splineTLocation;
					}
				}
				else if (validWeaponData)
				{
					r.tOfLastCheckpoint = r.raceSpline.GetClosestPoint(gameObject.transform.position, 5);
				}
			}
		} else {
			// Check if checkpoint met was the last checkpoint, and update accordingly
			PowerupPortal pp = other.gameObject.GetComponent<PowerupPortal>();
			// A powerup portal advances only on the checkpoint it expects, so repeated or skipped
			// hits are ignored.
			if (pp && pp.currentCheckpoint == index)
			{
				pp.currentCheckpoint = index + 1;
				
				// this is a little hacky, but it works
				if (pp.splineToFollow == checkpointSpline) {
					pp.tOfLastCheckpoint = splineTLocation;
				} else {
					pp.tOfLastCheckpoint = pp.splineToFollow.GetClosestPoint(gameObject.transform.position, 5);
				}
				pp.distSinceLastCheckpointOnPrevSpline = 0.0f;
			}
		}
	}
	
}
