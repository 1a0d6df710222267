/*
 * Shows a UIPanel listing accepted crew requests. Either button hides the list, clears the
 * profile's accepted-request friends, then calls doneDelegate.
 */
using UnityEngine;


public class oobUICrewAcceptedRequests : MonoBehaviour 
{
    public PlayerList playerList;
    public SpriteText friendsTitle;

    private PlayerProfileData ppd;

    public delegate void ButtonDelegate();
    public ButtonDelegate doneDelegate { protected get; set; }

    private void Awake()
    {
        GameObject go = GameObject.Find("PlayerProfileData");
        if (go)
            ppd = go.GetComponent<PlayerProfileData>();
    }

    public void BringIn()
    {
        GetComponent<UIPanel>().BringIn();
        playerList.ShowUI(null);
    }

    public void Dismiss()
    {
        playerList.HideUI();
        GetComponent<UIPanel>().Dismiss();
    }

    protected void QuitClicked()
    {
        ContinueClicked();
    }

    protected void ContinueClicked()
    {
        Dismiss();

        // ppd stays null when Awake found no PlayerProfileData, and then the clear is skipped.
        if (ppd != null)
            ppd.crewAcceptedRequestFriends.Clear();

        if (doneDelegate != null)
            doneDelegate();
    }
}
