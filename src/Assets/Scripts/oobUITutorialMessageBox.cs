/*
 * Shows a tutorial text box built from a prefab and limits how long a repeated message stays
 * visible. Load instantiates the prefab and returns its component. Display adds Time.deltaTime to
 * a timer on each call repeating the same key. Hide deactivates the box and clears that key.
 */
using System;
using UnityEngine;

public class oobUITutorialMessageBox : MonoBehaviour
{
    public SpriteText message;
    private string currentText;
    private float messageTimer;  // how long message has been up on the screen

    public static oobUITutorialMessageBox Load()
    {
        UnityEngine.Object prefab = SystemAssets.Load("UI/Common/oobUITutorialMessageBox");

        GameObject go = GameObject.Instantiate(prefab, new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
        return go.GetComponent<oobUITutorialMessageBox>();
    }

    /// <summary>
    /// Example with max 3 and repeat 2: the box shows for 3 s, hides until the timer reaches 5,
    /// then resets to 0 and shows again. With repeat 0 it stays hidden once past 3 s.
    /// </summary>
    public void Display(string msgStringKey, float maxSecondsToShowMsg, float secondsBeforeRepeat=0f)
    {
        bool show = true;
        if (currentText != msgStringKey)
        {
            // A new key resets the timer and is shown at once.
            message.Text = msgStringKey;
            messageTimer = 0f;
            currentText = msgStringKey;
        }
        else
        {
            // time how long the message is up
            messageTimer += Time.deltaTime;

            if (messageTimer > maxSecondsToShowMsg)
            {
                if (secondsBeforeRepeat <= 0.0f)
                {
                    show = false;
                }
                else
                {
                    if (messageTimer >= (maxSecondsToShowMsg + secondsBeforeRepeat))
                    {
                        messageTimer = 0f;
                    }
                    else
                    {
                        show = false;
                    }
                }
            }
        }

        if (show)
        {
            if (gameObject.active == false)
            {
                gameObject.SetActive(true);
                // Cameras are assigned only when the box becomes active.
                OOB.SetCameraToAllChildren(gameObject, oobUICamera.Instance.camera);
            }
        }
        else
        {
            if (gameObject.active == true)
            {
                gameObject.SetActive(false);
            }
        }
    }

    public void Hide()
    {
        gameObject.SetActive(false);
        messageTimer = 0f;
        // Clearing the key makes the next Display treat any key as new and restart its timer.
        currentText = null;
    }
}
