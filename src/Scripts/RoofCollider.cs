/*
 * Sits on a child of the car and reports roof contact to the parent's CarSim: the flag is set on
 * enter and stay and cleared on exit. First contact also clears the racer's airborne, flip, spin
 * and roll states. It expects the parent transform to carry a CarSim.
 */
using UnityEngine;

public class RoofCollider : MonoBehaviour {
	
	void OnCollisionEnter(Collision collision)
	{
		CarSim roofsparent = gameObject.transform.parent.GetComponent< CarSim >();
		Racer racer = roofsparent.Racer;
		racer.playerGameData.abilityPoints.isAirborne = false;
		racer.playerGameData.abilityPoints.isFlipping = false;
		racer.playerGameData.abilityPoints.isSpinning = false;
		racer.playerGameData.abilityPoints.isRolling = false;
		
		roofsparent.isCollidingWithRoof = true;
	}
	
	void OnCollisionStay(Collision collision)
	{
		CarSim roofsparent = gameObject.transform.parent.GetComponent< CarSim >();
		roofsparent.isCollidingWithRoof = true;
	}
	
	void OnCollisionExit(Collision collision)
	{
		CarSim roofsparent = gameObject.transform.parent.GetComponent< CarSim >();
		roofsparent.isCollidingWithRoof = false;
	}
}
