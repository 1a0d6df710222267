// The tabbed player list (friends tab, crew tab): one tab shown at a time, with the shared mail, Facebook and arrow buttons.
using System.Collections;
using UnityEngine;

public class PlayerListTabbed : MonoBehaviour
{
    public PlayerListTab[] tabs;
    public UIButton mailButton;
    public UIButton facebookButton;
    public UIButton upArrowButton;
    public UIButton downArrowButton;
    public UIButton backgroundBlocker;

    /// <summary>
    /// The tab shown last; ShowUI reopens it and falls back to the first tab.
    /// </summary>
    private PlayerListTab currentTab = null;
    private bool showing = false;

    private static PlayerListTabbed instance;

    /// <summary>
    /// Loads the list on first use. Showing does not load it and reports false while none is
    /// loaded.
    /// </summary>
    public static PlayerListTabbed Instance
    {
        get
        {
            if (instance == null) { Load(); }
            return instance;
        }
    }

    public static bool Showing()
    {
        return instance != null && instance.showing;
    }

    public static PlayerListTabbed Load()
    {
        if (instance == null)
        {
            // An object already in the scene is used before a new one is made from SystemAssets.
            GameObject go = GameObject.Find("PlayerListTabbed");
            if (go == null)
            {
                UnityEngine.Object obj = SystemAssets.Load("UI/Common/PlayerListTabbed");
                go = Instantiate(obj, new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
                go.name = "PlayerListTabbed";
            }

            instance = go.GetComponent<PlayerListTabbed>();
            // Runs only when the instance is first found, so the camera is set once for each
            // loaded list.
            OOB.SetCameraToAllChildren(go, oobUICamera.Instance.camera);
        }

        return instance;
    }

    private void Awake()
    {
        if (tabs == null || tabs.Length == 0)
        {
            // When no tabs are set in the Inspector, all child tabs are taken, inactive ones
            // included.
            tabs = GetComponentsInChildren<PlayerListTab>(true);
        }
        foreach (PlayerListTab tab in tabs)
        {
            tab.tabContainer = this;
            if (tab.tabButton != null)
            {
                tab.tabButton.AddValueChangedDelegate(TabButtonClicked);
            }
        }
        if (upArrowButton != null)
        {
            // The arrows call PageUp and PageDown by name, so those private methods must keep
            // their names.
            upArrowButton.scriptWithMethodToInvoke = this;
            upArrowButton.methodToInvoke = "PageUp";
        }
        if (downArrowButton != null)
        {
            downArrowButton.scriptWithMethodToInvoke = this;
            downArrowButton.methodToInvoke = "PageDown";
        }
        if (backgroundBlocker != null)
        {
            // Scaled to the screen size in pixels, read once in Awake.
            backgroundBlocker.transform.localScale = new Vector3(Screen.width, Screen.height, 1);
        }
    }

    private void OnDestroy()
    {
        if (this == instance)
            instance = null;
    }

    public void ShowUI()
    {
        // With no network the list is not shown; a dialog explains why and the panel is dismissed.
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            oobUIGarage.ShowWifiOrCableRequiredDialog();
            HideUI();
            return;
        }

        // This is activated before ShowTab, whose coroutine needs the object active to start.
        gameObject.SetActive(true);
        showing = true;

        UIPanel panel = GetComponent<UIPanel>();
        if (panel != null)
        {
            panel.BringIn();
        }

        ShowTab(currentTab != null ? currentTab : (tabs.Length > 0 ? tabs[0] : null));
    }

    public void HideUI()
    {
        showing = false;
        UIPanel panel = GetComponent<UIPanel>();
        if (panel != null)
        {
            panel.Dismiss();
        }
    }

    public void ShowTab(PlayerListTab tab)
    {
        currentTab = tab;
        foreach (PlayerListTab t in tabs)
        {
            // Only the chosen tab stays active. Its button is disabled so it cannot be clicked
            // again, and the other buttons are reset to normal. A null tab hides every tab.
            t.gameObject.SetActive(t == tab);
            if (t.tabButton != null)
            {
                t.tabButton.SetControlState(t == tab ? UIButton.CONTROL_STATE.DISABLED : UIButton.CONTROL_STATE.NORMAL);
            }
        }

        if (tab != null)
        {
            // Each showing repopulates the tab and asks for fresh presence data.
            StartCoroutine(tab.PopulateAndBringIn(PlayerListTab.RequestPresenceUpdate.YES));
        }
    }

    private void TabButtonClicked(IUIObject obj)
    {
        foreach (PlayerListTab tab in tabs)
        {
            // A click on the current tab's button is ignored.
            if (tab.tabButton == obj as UIButton && tab != currentTab)
            {
                ShowTab(tab);
                break;
            }
        }
    }

    private void PageUp()
    {
        if (currentTab != null)
        {
            // Paging is left to the current tab; with no tab shown the arrows do nothing.
            currentTab.PageUp();
        }
    }

    private void PageDown()
    {
        if (currentTab != null)
        {
            currentTab.PageDown();
        }
    }

    /// <summary>
    /// These toggles only set a button's active state, and they do nothing when the button is
    /// unassigned.
    /// </summary>
    public void EnableMailButton(bool enable)
    {
        if (mailButton != null)
        {
            mailButton.gameObject.SetActive(enable);
        }
    }

    public void EnableFacebookButton(bool enable)
    {
        if (facebookButton != null)
        {
            facebookButton.gameObject.SetActive(enable);
        }
    }

    public void EnableUpArrow(bool enable)
    {
        if (upArrowButton != null)
        {
            upArrowButton.gameObject.SetActive(enable);
        }
    }

    public void EnableDownArrow(bool enable)
    {
        if (downArrowButton != null)
        {
            downArrowButton.gameObject.SetActive(enable);
        }
    }
}
