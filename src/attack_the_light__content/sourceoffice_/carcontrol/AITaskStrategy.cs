/// <summary>
/// Base for the strategy tasks below. Process does nothing and returns false, and Merge copies
/// position, direction, velocity and the spline-centre bias from one AITaskStrategyOutput into the
/// combined output; both casts throw on any other output type.
/// </summary>
public class AITaskStrategy : AITask
{
	public AITaskStrategy()
	{
	}


	public override bool Process(AIBrain parentBrain, Racer racer, IAITaskInput input, IAITaskOutput output)
	{
        return false;
	}
    public override void Merge(IAITaskOutput output, int numTasks, IAITaskOutput combinedOutput)
    {
        AITaskStrategyOutput strategyOutput = (AITaskStrategyOutput)output;
        AITaskStrategyOutput combined = (AITaskStrategyOutput)combinedOutput;

        combined.VehiclePosition = strategyOutput.VehiclePosition;
        combined.VehicleDirection = strategyOutput.VehicleDirection;
        combined.VehicleVelocity = strategyOutput.VehicleVelocity;
        combined.desiredSplineCenterBias = strategyOutput.desiredSplineCenterBias;
    }
}
