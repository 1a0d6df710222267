/*
 * Holds up to five target points for the control layer, together with a copy of the vehicle state.
 */
using UnityEngine;

public class AITaskNavigationOutput : AITaskOutput
{
	/// <summary>
	/// This fixes the length of TargetPoints. NumTargetPoints must stay within 0..5.
	/// </summary>
	private const int kMAX_TARGET_POINTS = 5;

	/// <summary>
	/// The number of leading TargetPoints entries that are valid. Entries beyond it keep stale
	/// values.
	/// </summary>
	public int NumTargetPoints;
	public struct AITaskTargetPoint
	{
		public Vector3 Point;
		public float WidthLeft;
		public float WidthRight;
		public float MaxSpeed;

		public void Set(Vector3 point, float widthLeft, float widthRight, float maxSpeed)
		{
			Point = point;
			WidthLeft = widthLeft;
			WidthRight = widthRight;
			MaxSpeed = maxSpeed;
		}
	}
	public AITaskTargetPoint[] TargetPoints;


	public Vector3 VehiclePosition;
	public Vector3 VehicleDirection;
	public Vector3 VehicleVelocity;

	public AITaskNavigationOutput() : base()
	{
		// The loop is not strictly needed, since struct array elements already start zeroed.
		TargetPoints = new AITaskTargetPoint[kMAX_TARGET_POINTS];
		for (int i = 0; i < kMAX_TARGET_POINTS; ++i)
			TargetPoints[i] = new AITaskTargetPoint();
		NumTargetPoints = 0;
	}

	/// <summary>
	/// Only the count and the vehicle state are cleared. The contents of TargetPoints are kept and
	/// treated as invalid through the count.
	/// </summary>
	public override void Reset()
	{
		NumTargetPoints = 0;
		VehiclePosition = Vector3.zero;
		VehicleDirection = Vector3.zero;
		VehicleVelocity = Vector3.zero;
	}
}
