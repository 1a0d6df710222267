/*
 * Shows the local player's current race place, its ordinal suffix and the racer count on the HUD.
 * Awake caches RaceLogic and the text objects found under fixed child names. Update reads the
 * player's position from RaceLogic each frame and feeds it to setPosition. setPosition rewrites
 * the texts only when the place or the count changes, so the bring-in animation plays once per
 * change instead of every frame.
 */
using UnityEngine;

public class garsavelUIRacePosition : UIPanel
{
	public const int INVALID_POSITION = -1;//array index for invalid positions.

	protected int position = 1;//The local player's position during a race

    protected string currentPositionString;
    protected int lastPosition;
    protected int lastNumRacers;
    public RacerPlayer racerPlayer;
    public RaceLogic raceLogic;

    /// <summary>
    /// My Superscript textObject.
    /// </summary>
    private SpriteText textObject;


    private SpriteText racePosition;
    private UIPanel racePositionPanel;
    private SpriteText racePositionSuperScript;
    private SpriteText numberOfRacers;

    public void Awake()
    {
        GameObject rm = GameObject.Find("Race");
        if (rm)
        {
            raceLogic = rm.GetComponent<RaceLogic>();
        }

        racePosition = transform.FindChild("racerPosition").GetComponent<SpriteText>();
        racePositionPanel = transform.FindChild("racerPosition").GetComponent<UIPanel>();
        racePositionSuperScript = transform.FindChild("racerPosition/racerPositionSuperScript").GetComponent<SpriteText>();
        numberOfRacers = transform.FindChild("numberOfRacers").GetComponent<SpriteText>();

        // The -1 values never match a real place or count, so the first setPosition call always
        // writes both texts.
        lastPosition = -1;
        lastNumRacers = -1;
    }

    public void Destroy()
    {
        DestroyObject(GameObject.Find("garsavelUIHUD/garsavelRacePosition"));
    }

    public virtual void setPosition(int position) 
    {
        if (racePosition && racePositionSuperScript && numberOfRacers)
        {
            string pos = null;
            string nth = null;
            // A value matching RACEPOSITIONS.SECOND gives "2" and the suffix "nd", which goes
            // through Language.Get. A value matching no case leaves both strings null.
            switch (position)
            {

                case (int)RACEPOSITIONS.FIRST:
                    pos = "1";
                    nth = "st";
                    break;
                case (int)RACEPOSITIONS.SECOND:
                    pos = "2";
                    nth = "nd";
                    break;
                case (int)RACEPOSITIONS.THIRD:
                    pos = "3";
                    nth = "rd";
                    break;
                case (int)RACEPOSITIONS.FOURTH:
                    pos = "4";
                    nth = "th";
                    break;
                case (int)RACEPOSITIONS.FIFTH:
                    pos = "5";
                    nth = "th";
                    break;
                case (int)RACEPOSITIONS.SIXTH:
                    pos = "6";
                    nth = "th";
                    break;
                case (int)RACEPOSITIONS.SEVENTH:
                    pos = "7";
                    nth = "th";
                    break;
                case (int)RACEPOSITIONS.EIGHTH:
                    pos = "8";
                    nth = "th";
                    break;
            }

            if (position != lastPosition)
            {
				racePosition.Text = pos;
                racePositionSuperScript.Text = Language.Get(nth);
				racePositionPanel.StartTransition("Bring In Forward");
                lastPosition = position;
            }

            // Network races count only connected or finished racers, so the total shrinks when
            // players leave, e.g. four racers with one dropped shows "/3".
            int numRacers = raceLogic.isNetworkRace ? raceLogic.GetNumConnectedOrFinishedRacers() : raceLogic.numRacers;  

            if (numRacers != lastNumRacers)
            {
                numberOfRacers.Text = "/" + numRacers;
                lastNumRacers = numRacers;
            }
        }

        // The place is stored even when the text objects are missing and nothing was drawn.
        this.position = position;
    }

    public void Update()
    {
        // Polls only when racer data exists and the state is neither PREINIT nor ordered at or
        // after COUNTDOWN in RACESTATE.
        if (raceLogic != null
            && raceLogic.racerListData != null
            && raceLogic.currentState != RACESTATE.PREINIT //not initialized yet
            && raceLogic.currentState < RACESTATE.COUNTDOWN)
        {
            setPosition(raceLogic.racerListData[raceLogic.playerIndex].position);
        }
    }
}
