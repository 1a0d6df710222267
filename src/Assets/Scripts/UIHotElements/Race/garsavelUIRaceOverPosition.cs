using UnityEngine;

public class garsavelUIRaceOverPosition : UIPanel
{
    public int position = 1;//The position that the player finished in, set externally

    public const int INVALID_POSITION = -1;
    protected string currentPositionString;
    public RacerPlayer racerPlayer;
    public RaceLogic raceLogic;
    protected SpriteText txtObject;

    public garsavelUIRaceOverPosition()
    {
    }

    public void Awake()
    {
        GameObject rm = GameObject.Find("Race");
        if (rm)
        {
            raceLogic = rm.GetComponent<RaceLogic>();
        }
        HideAll();
    }

    /// <summary>
    /// Each position number is a UIButton that has been built in the scene.
    /// Hiding them by default
    /// </summary>
    public void HideAll()
    {
        UIButton[] positions = this.transform.GetComponentsInChildren<UIButton>();
        foreach (UIButton pos in positions)
        {
            pos.Hide(true);
        }
    }

    public void Destroy()
    {
        DestroyObject(GameObject.Find("garsavelUIHUD/garsavelRacePosition"));
    }

    /// <summary>
    /// Sets the position of the player.
    /// </summary>
    /// <param name="position">1st, 2nd, etc</param>
    /// <param name="isChallenge">If this is a challenge, show special UI</param>
    public virtual void setPosition(int position, bool isChallenge = false) 
    {
        if (isChallenge == true)
        {
            Transform ch = this.transform.GetChild(8);//Custom challenge button is at index 8
            if (ch)
            {
                ch.GetComponent<UIButton>().Hide(false);
            }
            return;
        }
        
        //Hide last number
        if (this.position != INVALID_POSITION)
        {
            Transform t = this.transform.GetChild(this.position - 1);
            if (t)
            {
                t.GetComponent<UIButton>().Hide(true);
            }
        }

        //Unhide new number
        if (position != INVALID_POSITION)
        {
            Transform t = this.transform.GetChild(position - 1);
            if (t)
            {
                t.GetComponent<UIButton>().Hide(false);
            }
        }

        this.position = position;
    }
}
