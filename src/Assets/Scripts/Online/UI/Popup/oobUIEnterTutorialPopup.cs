/*
 * Greets a new player with a one-button popup whose Accept starts the tutorial race. The click
 * looks up the tutorial asset's upgrade list on the PlayerProfileData object, turns on
 * single-player mode, passes the first upgrade's id to the race goals and loads its asset behind a
 * loading screen.
 */
using System.Collections.Generic;
using UnityEngine;

public class oobUIEnterTutorialPopup : oobUIPopup
{
    void Awake()
    {
        base.Awake();
        // setting up the title
        SetTitle("Welcome to Carnage Racing");

        // setting up the text
        SetText ("Welcome to a world of fast racing and dangerous action. But before we let you get on the track you need to learn the basics first. " +
			     "It is time for you to master Driver's ed");

        // deciding button config
        SetupComponents(BUTTON_CONFIG.ONE_BUTTON);
        SetButton1Label("Accept");
    }

    protected override void ButtonOneClicked()
    {
        base.ButtonOneClicked();

        List<Upgrade> upgrades = GameObject.Find("PlayerProfileData").GetComponent<PlayerProfileData>().GetUpgradesByAssetName("Tutorial_race_1");
        // With no upgrade list for the tutorial asset, only the base click handling runs and no
        // race starts.
        if (upgrades == null)
        {
            return;
        }

        Upgrade upgrade = upgrades[0];

        SinglePlayer.singlePlayerMode = true;
        SinglePlayer.CreateIfRunningSinglePlayer();
        SinglePlayer.instance.SetUpRaceGoals(upgrade.id, -1, -1, -1, -1, -1);
        SinglePlayer.LoadRaceWithLoadingScreen(upgrade.assetName);
        LoadingSpinner.ShowIfLoaded();
    }
}
