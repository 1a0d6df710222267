/*
 * Keeps a UI camera and the UI layout in step with the game window's size, and lets the player
 * toggle fullscreen. Awake records the starting screen size both as the last-seen size and as the
 * native windowed size. Each frame, Update compares the current size with the last-seen one; on a
 * change, RefreshCamera resizes the orthographic camera, notifies the UI and stores the new size.
 * ToggleFullScreen switches to the last listed resolution and starts a timed check that falls back
 * to the stored windowed size if fullscreen never took hold.
 */
using UnityEngine;
using System.Collections;

public class ResolutionWatcher : MonoBehaviour
{
    public Camera m_camera;//camera to control

    public bool m_onlyUpdateOrthographicSize = false; // this should NOT be needed since we don't have any PIXEL STUFF anymore. But it's here just in case.

    private int m_screenWidth = 0;
    private int m_screenHeight = 0;

    private bool m_fullscreen = false;

    /// <summary>
    /// Last known windowed size, updated only while not fullscreen, and the size ExitFullScreen
    /// restores.
    /// </summary>
    private int m_nativeScreenWidth = 0;
    private int m_nativeScreenHeight = 0;

    public bool enableUIScaleTuning;
    public float UIScaleTuning = 1.0f;

    protected void Awake()
    {
        m_screenWidth = Screen.width;
        m_screenHeight = Screen.height;
        m_fullscreen = Screen.fullScreen;
        m_nativeScreenWidth = Screen.width;
        m_nativeScreenHeight = Screen.height;
    }

    protected void Start()
    {
        UIScaleTuning = UIManager.UIScaleFactor;
        if (m_camera == null)
        {
            // Fallback when no camera was assigned in the inspector.
            m_camera = gameObject.GetComponent<oobUICamera>().camera;
        }
    }

    public void ToggleFullScreen()
    {
        if (m_fullscreen == false)
        {
            Resolution[] resolutions = Screen.resolutions;
            Resolution res = Screen.resolutions[resolutions.Length - 1];

            Logger.AddMessage("Setting full screen resolution to: " + res.width + "," + res.height, Logger_Message.ePriority.MEDIUM, Logger_Message.eRemoteLog.NO);

            // resolutions.Length-1 is the highest resolution
            Screen.SetResolution(res.width, res.height, true);

            // The flag is set before the switch has taken effect, so FullscreenTimeoutTest can
            // catch a request that never applied: after 4 seconds, if Screen.fullScreen is still
            // false while the flag is true, it exits fullscreen.
            m_fullscreen = true;
            StartCoroutine(FullscreenTimeoutTest(4));
        }
        else
        {
            ExitFullScreen();
        }
    }

    IEnumerator FullscreenTimeoutTest(float seconds)
    {
        yield return new WaitForSeconds(seconds);
        if (Screen.fullScreen == false && m_fullscreen == true)
        {
            Debug.LogError("Could not switch to fullscreen (timed out).  Back to non fullscreen. m_screenWidth=" + m_screenWidth + " m_screenHeight=" + m_screenHeight);
            ExitFullScreen();
        }
    }

    public void ExitFullScreen()
    {
        Screen.SetResolution(m_nativeScreenWidth, m_nativeScreenHeight, false);
        m_fullscreen = false;
    }

    private void RefreshCamera()
    {
        if (m_onlyUpdateOrthographicSize)
        {
            // Half the screen height makes one world unit match one pixel; a 1080-pixel-high
            // screen gives a size of 540.
            m_camera.orthographicSize = Screen.height / 2.0f;
        }
        else
        {
            m_camera.orthographicSize = Screen.height / 2.0f;
			((oobUIManager)UIManager.instance).ScreenResized();
            OOB.SetCameraToAllSceneIUseCameras(m_camera);
            OOB.BroadcastAll("OnScreenResize", null);
        }
        // Storing the new size stops Update from refreshing again on the next frame.
        m_screenWidth = Screen.width;
        m_screenHeight = Screen.height;
        if (!Screen.fullScreen)
        {
            m_nativeScreenWidth = Screen.width;
            m_nativeScreenHeight = Screen.height;
        }
    }
	
    private void Update()
    {
        int height = Screen.height;
        int width = Screen.width;

        // This block only syncs m_fullscreen with the real mode, such as after a keyboard
        // shortcut, so the next toggle goes the right way; zero sizes are ignored.
        if (width != m_screenWidth || height != m_screenHeight)
        {
            // Resolution change has been pushed
            if (width > 0 && height > 0)
            {
                //resolution changed to fullscreen
                if (Screen.fullScreen)
                {
                    if (m_fullscreen == false)
                    {
                        Debug.Log("sam: switching to fullscreen mode");
                        m_fullscreen = true;
                    }
                }
                else // resolution changed to windowed mode (forced on Mac using keyboard shortcut command + enter)
                {
                    if (m_fullscreen == true)
                    {
                        Debug.Log("sam: switching to windowed mode");
                        m_fullscreen = false;
                    }
                }
            }
        }

        bool resolutionChanged = false;
        if (Screen.width != m_screenWidth || Screen.height != m_screenHeight)
        {
            resolutionChanged = true;
        }

        if (resolutionChanged)
        {
            Logger.AddMessage("Resolution changed to: " + Screen.width + "," + Screen.height, Logger_Message.ePriority.MEDIUM, Logger_Message.eRemoteLog.NO);
            RefreshCamera();
        }
    }
}
