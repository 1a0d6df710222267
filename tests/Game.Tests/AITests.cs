using UnityEngine;
using Xunit;

// AI racers: RacerAI runs its AIBrain (strategy, navigation and control task lists) each frame and writes its VehicleInput.
[Collection("engine")]
public class AITests
{
	public AITests()
	{
		StandInEngine.Reset();
		GameObject cameraObj = new GameObject("Main Camera"); // the scene's camera, that the car's effects and audio measure from
		cameraObj.tag = "MainCamera";
		cameraObj.AddComponent<Camera>();
		new GameObject("FxManager").AddComponent<FxManager>();
		new GameObject("WeatherMan").AddComponent<WeatherMan>(); // as RaceLogic puts it in the race: the lighting the car's paint reflects
	}

	private static void Frames(int n)
	{
		for (int i = 0; i < n; i++)
		{
			StandInEngine.RunFrame();
		}
	}

	// A straight track along +z from z=0 to z=150, 10 m half width.
	private static Spline MakeStraightSpline()
	{
		GameObject splineObj = new GameObject("Spline");
		for (int i = 0; i < 4; i++)
		{
			GameObject node = new GameObject("node" + i);
			node.transform.parent = splineObj.transform;
			node.transform.position = new Vector3(0f, 0f, i * 50f);
			node.transform.localScale = new Vector3(10f, 1f, 1f);
		}
		return splineObj.AddComponent<Spline>();
	}

	// An AI racer as RacerManager.CreateRacerAI makes it, driving a shipped car at position facing along direction.
	private static RacerAI MakeAIRacer(Vector3 position, Vector3 direction)
	{
		GameObject racerObj = new GameObject("RacerAI");
		racerObj.transform.position = position;
		racerObj.transform.rotation = Quaternion.LookRotation(direction);
		RacerAI racer = racerObj.AddComponent("RacerAI") as RacerAI;
		racer.playerGameData = racerObj.AddComponent<RacerPlayerGameData>();
		CarConfig config = new CarConfig();
		config.VehicleType = "oob_Coupe01_resource";
		RacerManager.CreateVehInstance(racerObj, config, false).setRacer(racer);
		return racer;
	}

	// J26: an AI racer standing 5 m right of a straight spline steers left towards it and gives throttle.
	[Fact]
	public void AIRacerBesideSplineSteersTowardsItWithThrottle()
	{
		Spline spline = MakeStraightSpline();
		// Five metres right of the centre line at x = 0 and facing along the track, so the right
		// steer is to the left (negative).
		RacerAI racer = MakeAIRacer(new Vector3(5f, 0f, 20f), Vector3.forward);
		racer.raceSpline = spline;
		Frames(1);
		Assert.True(racer.VehicleInputs.Steering < 0f);
		Assert.True(racer.VehicleInputs.Accelerator > 0f);
		Assert.Equal(0f, racer.VehicleInputs.Brake);
	}

	// AITaskControlCar steers by the circle through car and target (tangent to the car's heading), and brakes to its corner speed.
	[Fact]
	public void ControlCarSteersByTurningCircleAndBrakesToCornerSpeed()
	{
		RacerAI racer = MakeAIRacer(Vector3.zero, Vector3.forward);
		CarSim sim = racer.VehicleInstance.Vehicle.GetComponent<CarSim>();
		AITaskControlCar task = ScriptableObject.CreateInstance<AITaskControlCar>();
		AITaskControlOutput output = new AITaskControlOutput();
		AITaskControlInput input = new AITaskControlInput();
		input.VehicleDirection = Vector3.forward;
		input.TargetSpeed = 1f;

		// gentle curve: 100 m away, 5 degrees right, standing still -> a small right steer, creeping throttle
		input.TargetPoint = Quaternion.Euler(0f, 5f, 0f) * Vector3.forward * 100f;
		task.Process(racer.Brain, racer, input, output);
		// The circle through both points, tangent to the heading, has r = d / (2 sin θ) = 100 / (2
		// · sin 5°) ≈ 574 m.
		float radius = 0.5f * 100f / Mathf.Sin(5f * Mathf.Deg2Rad);
		// WheelBase / (r − half track) is the inner wheel's angle for that circle, turned into
		// input by TuneSteerAngleToInput.
		Assert.Equal(racer.TuneSteerAngleToInput * sim.WheelBase / (radius - sim.WheelTrack_half), output.Steering, 3);
		Assert.Equal(0.1f, output.Accelerator, 3);

		// tight curve: 20 m away, 30 degrees left, at 18 m/s -> full left lock and braking above the corner speed
		input.TargetPoint = Quaternion.Euler(0f, -30f, 0f) * Vector3.forward * 20f;
		input.VehicleVelocity = Vector3.forward * 18f;
		task.Process(racer.Brain, racer, input, output);
		// Here r = 20 / (2 · sin 30°) = 20 m, so the corner speed is √(r · friction · g) with g =
		// 9.8.
		float cornerSpeed = Mathf.Sqrt(20f * racer.TuneCornerCoefFriction * 9.8f);
		Assert.Equal(-1f, output.Steering);
		// The brake is half the excess over the corner speed.
		Assert.Equal(0.5f * (18f - cornerSpeed), output.Brake, 3);
		Assert.Equal(0f, output.Accelerator);
	}

	// Stuck (standing, many collisions, nothing behind) -> the reverse task brakes/reverses for one second.
	[Fact]
	public void StuckRacerReversesForOneSecond()
	{
		Spline spline = MakeStraightSpline();
		RacerAI racer = MakeAIRacer(new Vector3(0f, 0f, 20f), Vector3.forward);
		racer.raceSpline = spline;
		racer.numberOfContinuiousCollisions = 11;
		Frames(1);
		Assert.Equal(1f, racer.VehicleInputs.Brake);
		Assert.Equal(0f, racer.VehicleInputs.Accelerator);

		racer.numberOfContinuiousCollisions = 0;
		// 65 frames run a little past the one-second reverse; with the collision count cleared,
		// the car drives on.
		Frames(65);
		Assert.Equal(0f, racer.VehicleInputs.Brake);
		Assert.True(racer.VehicleInputs.Accelerator > 0f);
	}

	// Target behind -> three-point turn (full lock, 1/8 throttle); still turned round after 5 s -> the car is reset onto the track.
	[Fact]
	public void TargetBehindStartsThreePointTurnThenResetsOntoTrack()
	{
		Spline spline = MakeStraightSpline();
		// A heading of (1, 0, −2) points mostly back down the track, so the way along the spline
		// lies behind the car.
		RacerAI racer = MakeAIRacer(new Vector3(5f, 0f, 20f), new Vector3(1f, 0f, -2f));
		racer.raceSpline = spline;
		Frames(1);
		Assert.Equal(1f, racer.VehicleInputs.Steering);
		Assert.Equal(0.125f, racer.VehicleInputs.Accelerator);

		// Five seconds plus ten frames of margin.
		Frames(5 * 60 + 10);
		Transform car = racer.VehicleInstance.Vehicle.transform;
		// The reset puts the car on the centre line (x = 0), facing along +z.
		Assert.True(Vector3.Dot(car.forward, Vector3.forward) > 0.99f);
		Assert.True(Mathf.Abs(car.position.x) < 0.01f);
	}
}
