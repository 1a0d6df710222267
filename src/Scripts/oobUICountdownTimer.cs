/*
 * Shows a two-digit countdown by revealing one digit button for each place. Awake looks up the
 * RaceLogic on the GameObject named "Race", keeps the "Button_Counter_Tens" child and hides every
 * UIButton below, so nothing shows until SetOnes runs. SetOnes splits the time into ones and tens,
 * shows the child at the ones-digit index and passes tens minus one to SetTens, which does the
 * same for the tens container.
 */
using UnityEngine;

public class oobUICountdownTimer : UIPanel
{
    public const int INVALID_POSITION = -1;

    protected int position = 1;
    protected string currentPositionString;

    public RacerPlayer       racerPlayer;
    public RaceLogic         raceLogic;

    protected SpriteText txtObject;
    private Transform tensCounter;

    public void Awake()
    {
        // find the reference to RaceLogic
        GameObject raceObject = GameObject.Find ("Race");
        if (raceObject)
        {
            raceLogic = raceObject.GetComponent<RaceLogic>();
        }

        this.tensCounter = this.transform.FindChild("Button_Counter_Tens");
        
        HideAll();
    }
    
    public void HideAll()
    {
        UIButton[] renderers = transform.GetComponentsInChildren<UIButton>();
        foreach(UIButton r in renderers)
        {
            r.Hide(true);
        }
    }

    public virtual void SetTens(int tensValue)
    {
        int count = 0;
        foreach(Transform child in this.tensCounter)
        {
            if(child)
            {
                // A child's position among its siblings picks its digit, so the children must be
                // ordered by the digit they show.
                if(count == tensValue)
                {
                    child.GetComponent<UIButton>().Hide(false);
                    child.GetComponent<UIButton>().enabled = true;
                }
                else
                {
                    child.GetComponent<UIButton>().Hide(true);
                    child.GetComponent<UIButton>().enabled = false;
                }
            }
            ++count;
        }
    }

    public virtual void SetOnes(int time)
    {
        int subValue = time%10;
        int tensValue = time/10;

        this.transform.GetComponent<UIButton>().Hide(false);
        this.transform.GetComponent<UIButton>().enabled = true;

        int count = 0;
        foreach(Transform child in this.transform)
        {
            if(child)
            {
                if(count == subValue)
                {
                    child.GetComponent<UIButton>().Hide(false);
                    child.GetComponent<UIButton>().enabled = true;
                }
                else
                {
                    child.GetComponent<UIButton>().Hide(true);
                    child.GetComponent<UIButton>().enabled = false;
                }
            }
            ++count;
        }

        // Tens children are indexed from one: time 27 gives tens 2 and shows tens child 1, while
        // any time under 10 passes -1, which matches no child and hides every tens digit.
        this.SetTens(tensValue-1);
    }
}
