/*
 * Holds one frame's driving commands. Reset returns all axes to 0 and all buttons to false.
 */
using UnityEngine;

public class AITaskControlOutput : AITaskOutput
{
	public float Steering;
	public float Brake;
	public float Accelerator;
	public bool HandBrake;
	public bool Fire;
	public bool DropBehind;
	public bool FireAbility;

	public override void Reset()
	{
		Steering = 0;
		Brake = 0;
		Accelerator = 0;
		HandBrake = false;
		Fire = false;
		DropBehind = false;
		FireAbility = false;
	}
}
