/*
 * Watches an AI racer on the RaceSpline that was current at OnStart and, when that spline leads to
 * a shortcut portal, adds an AITaskControlEnterOOB task near the shortcut rock. Process returns
 * false if the racer changes spline or the spline has no portal. It also returns false, after
 * moving the brain back to previousSpline, when no canisters remain while the racer is neither out
 * of bounds nor just portaled, or once the 10-second deadline passes. Merge adds nothing.
 */
using System.Diagnostics;
using UnityEngine;

public class AITaskStrategyShortcutSpline : AITaskStrategy
{
    private AITaskControlEnterOOB enterOOBControl;
    private float taskQuitTime;
    private Spline splineWeStartedOn;

    public AITaskStrategyShortcutSpline()
    {
        enterOOBControl = ScriptableObject.CreateInstance<AITaskControlEnterOOB>();
    }

    public override void OnStart(AIBrain parentBrain)
    {
        base.OnStart(parentBrain);

        taskQuitTime = Time.time + 10.0f;
        splineWeStartedOn = parentBrain.Spline;
    }

    public override bool Process(AIBrain parentBrain, Racer racer, IAITaskInput input, IAITaskOutput output)
    {

        AITaskStrategyOutput strategyOutput = (AITaskStrategyOutput)output;
        strategyOutput.Reset();

        // If we get off the spline or the destination spline for any reason just quit..
        RaceSpline sp; 
        if(racer.raceSpline is RaceSpline)
        {
           sp = (RaceSpline) racer.raceSpline;
        }
        else
        { 
            return false;
        }

        if(splineWeStartedOn != sp)
        {
            return false;
        }

        if (!sp.destinationIsShortcutPortal)
        {
            return false;
        }


        if((racer.playerGameData.abilityPoints.numCanisters <= 0 && racer.playerGameData.isOutOfBounds == false && racer.playerGameData.justPortaled == false)
            || Time.time > taskQuitTime)
        {
            // raceSplineT is zeroed for the spline the brain switches back to.
            parentBrain.UpdateSpline(((RaceSpline)sp).previousSpline);
            racer.raceSplineT = 0;
            return false;
        }

        // lets work out on the spline under us. how far through we are as a % will be
        // useful for a number of things
        float T = racer.raceSplineT;
        float splineLength = racer.raceSpline.Length;
        float distanceTravelled = splineLength * T;
        float T2 = ((RaceSpline)racer.raceSpline).tOfShortcutRock;
        float d2 = splineLength * T2;

        // Example: length 200, T 0.5 and rock T 0.55 give 110 - 100 = 10 < 15, so the control task
        // is added unless it is already Active.
        if (d2 - distanceTravelled < 15 && enterOOBControl.Active == false)
        {
            parentBrain.AddControlTask(enterOOBControl);
        }

        return true;
    }

    public override void Merge(IAITaskOutput output, int numTasks, IAITaskOutput combinedOutput)
	{
	}
}
