/*
 * Holds a vehicle's tuning numbers as public fields of a component that has no logic of its own.
 * The fields cover archetype flags, meter amounts, suspension, speed, gears, braking, drag, gauge
 * ranges, trick forces and coefficients, and per-part speed or acceleration increases. Nothing
 * here reads or changes them, so each value matters only where other components read it.
 */
using UnityEngine;

/// <summary>
/// Puts the component under Car &gt; Car Simulation in the editor's Add Component menu.
/// </summary>
[AddComponentMenu("Car/Car Simulation/Car Simulation Data")]
public class CarSimData : MonoBehaviour
{
	// These variables represent the amount of starting meter in races
	
	public bool isSpeedster;
	public bool isDestroyer;
	public bool isTrickster;
	
	/// <summary>
	/// As with any serialized public field, these initializers are only defaults; values saved on a
	/// prefab or scene object in the inspector replace them.
	/// </summary>
	public float meter_Start_Value = 0.0f;
	public float meter_ComboBonus_Value = 0.0f;
	public float meter_WeaponHit_Value = 0.0f;
	
	public float powerUpZOffset = 5.0f;
	public float powerUpYOffset = 1.0f;
	public float ON_FIRE_DURATION = 3.0f;

	public float HITBYRAILGUN_DURATION  = 2.0f;
	public float suspensionRange = 0.2f;
	public float suspensionDamper = 2000.0f;
	public float suspensionSpringFront = 8500.0f;
	public float suspensionSpringRear = 4500.0f;

	public float topSpeed = 80.0f;
	public int numberOfGears = 5;
	public float brakePower = 500.0f;
	public float idleBrakePower = 100.0f;
	public float antiRoll = 5000.0f;
	public Vector3 dragMultiplier = new Vector3(2, 0.5f, 0.8f);

	// Property settings for gauges
	public float speed_Progressbar_min = 0.0f;
	public float speed_Progressbar_max = 1.0f;

	public float accl_Progressbar_min = 0.0f;
	public float accl_Progressbar_max = 1.0f;

	public float ps_Progressbar_min = 0.0f;
	public float ps_Progressbar_max = 1.0f;

	public float special_Progressbar_min = 0.0f;
	public float special_Progressbar_max = 1.0f;

	public float OUT_OF_BOUNDS_DURATION_DEFAULT = 1.5f;
	public float OUT_OF_BOUNDS_DURATION_EXTENDED = 2.0f;

	public float rollForce = 1000.0f;
	public float spinTorqueForce = 0.1f;
	public float flipForce = 5000.0f;
	
	public float flipcoefficient = 9;
	public float spincoefficient = 8;
	public float rollcoefficient = 11;
	public float airbornecoefficient = 5;

	public float SPEED_COEFFICIENT = 0.12f;
	public float MIN_SPEED_TO_START_CHARGE = 25.0f;
	
	public int POWERUP_HIT_ABILITY_POINTS = 4;

	public float wbBoostCoeffiecient =1.14f;
	public float Weight_Speed_Increase = 4.0f;
	public float Exhaust_Speed_Increase = 4.0f;
	public float Engine_Speed_Increase = 4.0f;
	public float Headers_Speed_Increase = 4.0f;
	
	public float Gearbox_Acceleration_Increase = 0.1f;
	public float Intake_Acceleration_Increase = 0.15f;
	public float Chip_Acceleration_Increase = 0.20f;
}
