// One frame of a vehicle's controls: written by the player's input or the AI brain, read by CarSim,
// and sent to the other peers with the racer's unreliable state.
using UnityEngine;

public class VehicleInput : ScriptableObject
{
	public float Accelerator;
	public float Brake;
	public float Steering;
	public float SteerRaw;
	public bool HandBrake;
	public bool Fire;
	public bool DropBehind;
	public bool FireAbility;

	public bool DebugShortcutBoostFire;
	public bool DebugUpgradePowerUp;
	public bool DebugPortalPowerupFire;
	public bool DebugPortalPowerupDropBehind;
	public bool DebugRocketPowerupFire;
	public bool DebugRocketPowerupBehind;
	public bool DebugTimeBombPowerupFire;
	public bool DebugTimeBombPowerupBehind;
	public bool DebugFlameThrowerPowerupFire;
	public bool DebugFlameThrowerPowerupBehind;
	public bool DebugRailGunPowerupFire;
	public bool DebugRailGunPowerupBehind;
	public bool DebugDissipatorPowerupFire;
	public bool DebugDissipatorPowerupBehind;

	public void Reset()
	{
		Accelerator = 0f;
		Brake = 0f;
		Steering = 0f;
		SteerRaw = 0f;
		HandBrake = false;
		Fire = false;
		DropBehind = false;
		FireAbility = false;
		DebugShortcutBoostFire = false;
		DebugUpgradePowerUp = false;
		DebugPortalPowerupFire = false;
		DebugPortalPowerupDropBehind = false;
		DebugRocketPowerupFire = false;
		DebugRocketPowerupBehind = false;
		DebugTimeBombPowerupFire = false;
		DebugTimeBombPowerupBehind = false;
		DebugFlameThrowerPowerupFire = false;
		DebugFlameThrowerPowerupBehind = false;
		DebugRailGunPowerupFire = false;
		DebugRailGunPowerupBehind = false;
		DebugDissipatorPowerupFire = false;
		DebugDissipatorPowerupBehind = false;
	}

	// The driving controls go over the network; the debug buttons stay on the machine that pressed them.
	public void Serialize(BitStream stream)
	{
		stream.Serialize(ref Accelerator);
		stream.Serialize(ref Brake);
		stream.Serialize(ref Steering);
		stream.Serialize(ref SteerRaw);
		stream.Serialize(ref HandBrake);
		stream.Serialize(ref Fire);
		stream.Serialize(ref DropBehind);
		stream.Serialize(ref FireAbility);
	}

	public void Deserialize(BitStream stream)
	{
		Serialize(stream);
	}
}
