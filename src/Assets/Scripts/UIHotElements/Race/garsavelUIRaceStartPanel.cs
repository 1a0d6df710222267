/*
 * Shows the pre-race countdown panel and runs its timer. show brings the panel in with the timer
 * reading 3 and starts counting only once the bring-in transition completes. showSkipToGo instead
 * starts the timer at once with an end time of 0.
 */
using UnityEngine;

public class oobUIRaceStartPanel : MonoBehaviour
{
    public oobUITimerRaceStart timer;
    private UIPanel countdownPanel;

    #region Methods

    private void Awake()
    {
        countdownPanel = gameObject.GetComponent<UIPanel>();
    }

    public void show()
    {
        countdownPanel.BringIn();
        if (timer)
        {
            timer.endTime = 3;
            timer.setTime(timer.endTime);
        }
        // The temporary delegate fires when this bring-in ends, so the countdown never starts
        // while the panel is still sliding in.
        countdownPanel.AddTempTransitionDelegate(new UIPanelBase.TransitionCompleteDelegate(ShowAfterTransition));
    }

    private void ShowAfterTransition(UIPanelBase panel, EZTransition trans)
    {
        if (timer)
        {
            // The end time is set to 3 again just before starting.
            timer.endTime = 3;
            timer.StartTimer();
        }
    }

    public void showSkipToGo()
    {
        countdownPanel.BringIn();
        if (timer)
        {
            timer.endTime = 0;
            timer.StartTimer();
        }
    }

    public void hide(string transType = "Dismiss Forward")
    {
        countdownPanel.StartTransition(transType);
    }

    #endregion

    #region Event Handlers

    private void OnRaceCleanup()
    {
        // Race cleanup dismisses the panel with the "Dismiss Back" transition instead of the
        // default "Dismiss Forward".
        hide("Dismiss Back");
    }

    #endregion
}
