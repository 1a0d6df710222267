using UnityEngine;

// Fx on an ability canister of the HUD
public struct CanisterFx
{
	public GameObject churnFx;
	public GameObject shimmerFx;
}
