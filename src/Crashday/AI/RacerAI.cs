using System;
using System.Linq;
using UnityEngine;

public class RacerAI : Racer
{
    public AIBrain Brain;
    private AITask DefaultStrategyTask;  // reference to our start up task that needs to be removed when switching tasks

    public int numberOfContinuiousCollisions = 0;

    public bool decreaseAITopSpeed = false;

    public override Spline raceSpline                 //current spline that the car is driving on.   Important when crossing spline joints or when players want to change roads!
    {
        get { return _raceSpline; }
        set { _raceSpline = value; if (Brain != null) Brain.Spline = value; }              //feed the spline to the AI brain too!
    }

    public override bool IsAI()
    {
        return true;
    }

    protected override void Awake()
    {
        base.Awake();

        // create the AI brain
        Brain = new AIBrain();
        
        // hook us up with the base strategy task
        DefaultStrategyTask = (AITask)ScriptableObject.CreateInstance(typeof(AITaskStrategyCarDefault));
        Brain.AddStrategyTask(DefaultStrategyTask);

        // pass the spline to the AI brain if we have a spline
        Brain.Spline = raceSpline;

        // reset these vars
        numberOfContinuiousCollisions = 0;
        decreaseAITopSpeed = false;

        // Set the AI networkId ID's platform id to SomeRacersID_bot.  The _bot is important for the kick and ban stuff!
        GameObject obj = GameObject.Find("PlayerProfileData");
        if (obj)
        {
            PlayerProfileData playerProfileData = obj.GetComponent<PlayerProfileData>();
            networkId.PlatformUid = playerProfileData.PrimaryUserId + "_bot";

            // also wipe this guy to our guid.  We lookup actor ID's sometimes by guid, which borks up on the client if guid isn't set.  (191560 Fix a 1.0.6 crash for coops.  racer.network.id not set can cause crashing in GetNextAvailableActorNumber when its compring completely to uninitlized network ids)
            networkId.Guid = Network.player.guid;
        }
    }

    protected override void Update()
    {
        // get base racer to tick first
        base.Update();

        // pass the spline over
        if (Brain != null)
        {
            // let the AI handle whatever it has queued up first
            Brain.RunTask(this);

            // update our racer spline from the brain's spline, 'cuz they can change
            // bug 035945 - if the player got lapped, they might be using the next spline, so allow it to be picked up to
            //   hook up the next random spline
            _raceSpline = Brain.Spline;

            // now update our vehicle inputs
            // bug 077081 - Players Shooting bot in opponent's position after race end.   allow AI to stop steering while they're frozen
            // bug 077081 - Players Shooting bot in opponent's position after race end.  let AI finish the race without slamming brakes on
            if (!inputNotAllowed)
                Brain.UpdateVehicleInputs(VehicleInputs);
            else
                ResetVehicleInputs();
        }
    }

    public void PortalTeleport(Spline transferSpline)
    {
        raceSpline = transferSpline;
    }

    public override void Reset()
    {
        base.Reset();

        // let the AI do whatever it had queued up, no setting this to empty.  As this is called during the "START!" part of the race, which means AI might not have their 
        //  strategy tasks running yet (as the AI hasn't been go'ed yet, who cares anyways all tasks will be removed...

        // remove our original strategy task that we may have chilly removed
        Brain.RemoveStrategyTask(DefaultStrategyTask);

        // if we still have some tasks left, then we removed a task we shouldn't've
        if (Brain.GetNumTasks() > 0)
        {
            UnityEngine.Debug.LogError("[" + Name + "] AI's task list should be empty after removing the default strategy task! See log for task dump.");
            Brain.DumpTasksFromBrain();
        }

        // add the default task back in
        Brain.AddStrategyTask(DefaultStrategyTask);

        // Reset this stuff
        numberOfContinuiousCollisions = 0;
    }

    public void ResetCarOnTrack()
    {
        VehicleInstance.SetVehiclePositionAndRotation(raceSpline.GetPositionOnSpline(raceSplineT), raceSpline.GetOrientationOnSpline(raceSplineT));
    }

    public void SetAICanUseShortcuts(bool useShortcuts)
    {
        ((AITaskStrategyCarDefault)DefaultStrategyTask).allowShortcutStrat = useShortcuts;
    }

    public void SetAICanUsePickups(bool usePickups)
    {
        ((AITaskStrategyCarDefault)DefaultStrategyTask).allowPickStrat = usePickups;
    }

    public void SetAICanUsePreraceBoost(bool usePreRace)
    {
        ((AITaskStrategyCarDefault)DefaultStrategyTask).allowPreraceStrat = usePreRace;
    }

    public void SetAICanUsePaidRaceBoost(bool usePaidBoost)
    {
        ((AITaskStrategyCarDefault)DefaultStrategyTask).allowPaidRaceBoost = usePaidBoost;
    }

    public void SetAICanUseWeapons(bool useWeapon)
    {
        ((AITaskStrategyCarDefault)DefaultStrategyTask).allowWeaponStrat = useWeapon;
    }

    public bool GetAICanUsePaidRaceBoost()
    {
        return ((AITaskStrategyCarDefault)DefaultStrategyTask).allowPaidRaceBoost;
    }
}
