/*
 * Keeps the in-race HUD timer in step with RaceLogic. Load looks up the panel at a fixed scene
 * path and caches its child timer, its child race position widget and the race's RaceLogic, so
 * Update can only show a time after Load has run.
 */
using UnityEngine;

public class garsavelUIRacePanel : oobUIPanel
{
    protected RacerPlayer racerPlayer;
    protected oobUITimer timer;
    public garsavelUIRacePosition racePosition;
    public RaceLogic raceLogic;

    public static garsavelUIRacePanel Load(Camera camera)
    {
        GameObject obj = GameObject.Find("oobUIHUD/oobUIRacePanel");
        garsavelUIRacePanel panel = obj.GetComponent<garsavelUIRacePanel>();
        panel.timer = obj.GetComponentInChildren<oobUITimer>();
        panel.racePosition = obj.GetComponentInChildren<garsavelUIRacePosition>();
        panel.raceLogic = GameObject.Find("Race").GetComponent<RaceLogic>();

        return panel;
    }

    /// <summary>
    /// The racer arrives as an untyped object and is cast to RacerPlayer, then handed on so the
    /// position widget follows the same player.
    /// </summary>
    protected void SetRacerPlayer(object racerObj)
    {
        racerPlayer = (RacerPlayer)racerObj;
		if (racePosition != null)
		{
			racePosition.racerPlayer = racerPlayer;
		}
    }

    public void show()
    {
    }

    public void hide()
    {
    }

    public void Update()
    {
        if (raceLogic)
        {
            // While the race clock runs, the timer copies raceTimer. Once it stops and the local
            // player's entry is finished, the timer shows that player's finish time instead; a
            // finish time of zero or less leaves the timer unchanged.
            if (raceLogic.updateRaceTimer && timer)
            { 
                timer.setTime(raceLogic.raceTimer);
            }
            else if (raceLogic.numRacers > 0 && timer && raceLogic.playerIndex < raceLogic.numRacers && raceLogic.racerListData[raceLogic.playerIndex].finished)
            {
                if (raceLogic.racerListData[raceLogic.playerIndex].finishTime > 0)
                {
                    timer.setTime(raceLogic.racerListData[raceLogic.playerIndex].finishTime);
                }
            }
        }
        
        UpdateRaceOverTimer();        
    }

    void UpdateRaceOverTimer()
    {
    }

    public void hideRacePosition()
    {

    }

    public void showRacePosition()
    {

    }

    public void showRaceOverTimer()
    {
    }

    public void hideRaceOverTimer()
    {

    }
}
