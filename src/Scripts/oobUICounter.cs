/*
 * Moves a number shown in a SpriteText, or in a UIButton's text when there is no SpriteText, from
 * its current value toward a target. SetStartValue sets the starting number, then one
 * SetTargetCountup overload steps by a fixed amount each frame and the other interpolates over a
 * duration. Update changes the value only while a target is active and stops when the value equals
 * the target.
 */
using UnityEngine;

// This script drives a counter on the screen, making it progressively go up to a set number.
// It can move based on a set time, or based on a set increment.
public class oobUICounter : MonoBehaviour
{
    private int targetValue;
    private int initialValue;
    private int incrementValue;
    private int counterValue;
    private float timerDuration;
    private float timerProgress;
    private bool usingTimer;
    private bool activeCounter;
    
    private float lastInterval;
    
    private SpriteText objectText;
    private UIButton objectButton;

    void Awake()
    {
        objectText = gameObject.GetComponent<SpriteText>();
        // The UIButton is fetched only when there is no SpriteText, and the display code below
        // always tries objectText first.
        if(!objectText)
        {
            objectButton = gameObject.GetComponent<UIButton>();
        }
        objectText = gameObject.GetComponent<SpriteText>();
        DebugAssert.Assert(objectText || objectButton, "You have placed oobUICountup on something that has no sprite text");
        targetValue     = 0;
        incrementValue  = 0;
        counterValue    = 0;
        timerDuration   = 0.0f;
        timerProgress   = 0.0f;
        initialValue    = 0;
        usingTimer      = false;
        activeCounter   = false;
    }
    
    void Update()
    {
        if(activeCounter)
        {
            if(usingTimer)
            {
                // Real time is used instead of Time.deltaTime, so the count keeps moving when
                // Time.timeScale is zero.
                float interval = Time.realtimeSinceStartup - lastInterval;
                lastInterval = Time.realtimeSinceStartup;
                timerProgress+=interval;
                float ratio = timerProgress/timerDuration;
                if(ratio >= 1.0f)
                {
                    counterValue = targetValue;
                    usingTimer = false;
                }
                else
                {
                    // The cast truncates: counting from 0 to 100 over 2 seconds, 0.5 seconds gives
                    // a ratio of 0.25 and shows 25.
                    counterValue = (int)Mathf.Lerp(initialValue, targetValue, ratio);
                }
            }
            else
            {
                if(counterValue < targetValue)
                {
                    counterValue+=incrementValue;
                }
                else
                {
                    counterValue-=incrementValue;
                }
                
                // Only an upward overshoot is clamped, e.g. 95 with increment 10 toward 100
                // becomes 105 and then 100.
                if(counterValue > targetValue)
                {
                    counterValue = targetValue;
                }
            }
            
            if(objectText)
            {
                objectText.Text = counterValue.ToString();
            }
            else
            {
                objectButton.Text = counterValue.ToString();
            }
            
            if(counterValue == targetValue)
            {
                activeCounter = false;
            }
        }
    }
    
    public void SetStartValue(int startValue)
    {
        // Zero or a negative start counts from 0 but shows a blank space instead of the number.
        if(startValue <= 0)
        {
            counterValue    = 0;
            initialValue    = 0;
            if(objectText)
            {
                objectText.Text = " ";
            }
            else
            {
                objectButton.Text = " ";
            }
        }
        else
        {
            counterValue    = startValue;
            initialValue    = startValue;
            if(objectText)
            {
                objectText.Text = startValue.ToString();
            }
            else
            {
                objectButton.Text = startValue.ToString();
            }
        }
    }
    
    public void SetTargetCountup(int target, int increment)
    {
        targetValue     = target;
        incrementValue  = increment;
        usingTimer      = false;
        activeCounter   = true;
    }
    
    public void SetTargetCountup(int target, float time)
    {
        targetValue     = target;
        // Interpolation starts from the current value, so SetStartValue must run first to begin
        // from a chosen number.
        initialValue    = counterValue;
        timerDuration   = time;
        timerProgress   = 0.0f;
        usingTimer      = true;
        activeCounter   = true;
        // Resets the real-time baseline so that the first Update measures from this call.
        lastInterval    = Time.realtimeSinceStartup;
    }
}
