/// <summary>
/// Before the race starts, holds the racer at its current lateral spline coordinate by setting
/// desiredSplineCenterBias to raceSplineU after a Reset. Process returns false once raceStarted is
/// true, and Merge passes on only the bias.
/// </summary>
public class AITaskStrategyPreRace : AITaskStrategy
{
	public AITaskStrategyPreRace()
	{
	}

    public override bool Process(AIBrain parentBrain, Racer racer, IAITaskInput input, IAITaskOutput output)
	{
        AITaskStrategyOutput strategyOutput = (AITaskStrategyOutput)output;
        strategyOutput.Reset();
		strategyOutput.desiredSplineCenterBias = racer.raceSplineU;
        
        
        return !racer.raceStarted;
    }

	public override void Merge(IAITaskOutput output, int numTasks, IAITaskOutput combinedOutput)
	{
		AITaskStrategyOutput strategyOutput = (AITaskStrategyOutput)output;
		AITaskStrategyOutput combined = (AITaskStrategyOutput)combinedOutput;

		combined.desiredSplineCenterBias = strategyOutput.desiredSplineCenterBias;
	}
}
