/*
 * Builds a paged leaderboard list by creating one entry object per line under this panel and
 * filling it from a leaderboard request. GetFriendTimes, GetTopTimes and GetYourTime clear the old
 * entries first. All Get methods bring the panel in, remember the table type, race name and page
 * 0, and run the request inside DoRequest, which shows a waiting message until the request
 * coroutine ends. NextPage and PrevPage replay the remembered type and name with a shifted page
 * index. When results arrive, PopulateLeaderboard rebuilds every line, and ClearDisplay destroys
 * the lines again before the next fill.
 */
using UnityEngine;
using System.Collections;

public class oobUILeaderboardList : UIPanel 
{   
    // Inspector
    public GameObject pageEntryPrefab;
    public bool      alwaysShowPlayer = false;
    public Color     playerHighlightColor;
    public SpriteText messageTxt;
    public UIPanel messagePanel;
    
    // Final Once Created
    // Member Data
    oobUILeaderboardRacerEntry[] pageEntries;
    public LeaderboardData    leaderboardData;
    /// <summary>
    /// These three fields let NextPage and PrevPage repeat the last request; until a Get method
    /// runs they hold their defaults.
    /// </summary>
    private LeaderboardData.LeaderboardTableType lastRequestLeaderboardType;
    private string            lastRequestRacename;
    private int               lastRequestPageIndex;

    // Member Functions
    public float topPositionX = 50.0f, topPositionY = 282.0f, lineSpacing = 80;
    public int   maxDisplayLines = 8;
    
    // Final Once Created
    // Public Functions
    public void Awake()
    {
        // When the object is absent this stays null, and the Get and paging methods look it up
        // again on demand.
        GameObject data = GameObject.Find("PlayerProfileData");
        if(data)
        {
            leaderboardData = data.GetComponent<PlayerProfileData>().leaderboardData;
        }
    }

    public void GetFriendTimes(string raceName)
    {
        ClearDisplay();
        StartTransition(UIPanelManager.SHOW_MODE.BringInForward);
        lastRequestLeaderboardType = LeaderboardData.LeaderboardTableType.FRIENDS;
        lastRequestRacename = raceName;
        lastRequestPageIndex = 0;
        if(leaderboardData == null)
        {
            leaderboardData = GameObject.Find("PlayerProfileData").GetComponent<PlayerProfileData>().leaderboardData;
        }
        IEnumerator request = leaderboardData.StartRequest(LeaderboardData.LeaderboardTableType.FRIENDS, 
            raceName, lastRequestPageIndex, maxDisplayLines, new LeaderboardData.RequestCompletedDelegate(PopulateLeaderboard), null);
        
        StartCoroutine(DoRequest(request));
    }

    public void GetTopTimes(string raceName)
    {
        ClearDisplay();
        StartTransition(UIPanelManager.SHOW_MODE.BringInForward);
        lastRequestLeaderboardType = LeaderboardData.LeaderboardTableType.TOP;
        lastRequestRacename = raceName;
        lastRequestPageIndex = 0;
        if(leaderboardData == null)
        {
            leaderboardData = GameObject.Find("PlayerProfileData").GetComponent<PlayerProfileData>().leaderboardData;
        }
        IEnumerator request = leaderboardData.StartRequest(LeaderboardData.LeaderboardTableType.TOP, 
            raceName, lastRequestPageIndex, maxDisplayLines, new LeaderboardData.RequestCompletedDelegate(PopulateLeaderboard), null);
        
        StartCoroutine(DoRequest(request));
    }

    public void GetYourTime(string raceName)
    {
        ClearDisplay();
        StartTransition(UIPanelManager.SHOW_MODE.BringInForward);
        lastRequestLeaderboardType = LeaderboardData.LeaderboardTableType.YOU;
        lastRequestRacename = raceName;
        lastRequestPageIndex = 0;
        if(leaderboardData == null)
        {
            leaderboardData = GameObject.Find("PlayerProfileData").GetComponent<PlayerProfileData>().leaderboardData;
        }
        IEnumerator request = leaderboardData.StartRequest(LeaderboardData.LeaderboardTableType.YOU, 
            raceName, lastRequestPageIndex, maxDisplayLines, new LeaderboardData.RequestCompletedDelegate(PopulateLeaderboard), null);
        
        StartCoroutine(DoRequest(request));
    }
    
    /// <summary>
    /// Unlike the first three Get methods, this one does not clear existing entries, so old lines
    /// stay until PopulateLeaderboard clears them.
    /// </summary>
    public void GetChallengeTime(string ownerName)
    {
        StartTransition(UIPanelManager.SHOW_MODE.BringInForward);
        lastRequestLeaderboardType = LeaderboardData.LeaderboardTableType.CHALLENGE;
        lastRequestRacename = ownerName;
        lastRequestPageIndex = 0;
        if(leaderboardData == null)
        {
            leaderboardData = GameObject.Find("PlayerProfileData").GetComponent<PlayerProfileData>().leaderboardData;
        }
        IEnumerator request = leaderboardData.StartRequest(LeaderboardData.LeaderboardTableType.CHALLENGE, 
            ownerName, lastRequestPageIndex, maxDisplayLines, new LeaderboardData.RequestCompletedDelegate(PopulateLeaderboard), null);
        
        StartCoroutine(DoRequest(request));
    }

    public void GetChallengeTime(string ownerName, LeaderboardData.RequestCompletedDelegate del)
    {
        StartTransition(UIPanelManager.SHOW_MODE.BringInForward);
        lastRequestLeaderboardType = LeaderboardData.LeaderboardTableType.CHALLENGE;
        lastRequestRacename = ownerName;
        lastRequestPageIndex = 0;
        if(leaderboardData == null)
        {
            leaderboardData = GameObject.Find("PlayerProfileData").GetComponent<PlayerProfileData>().leaderboardData;
        }
        // Fetches five entries and hands them to the caller's delegate instead of
        // PopulateLeaderboard, so this request does not rebuild the lines.
        IEnumerator request = leaderboardData.StartRequest(LeaderboardData.LeaderboardTableType.CHALLENGE, 
            ownerName, lastRequestPageIndex, 5, del, null);
        
        StartCoroutine(DoRequest(request));
    }

    // Only works after you query for times after the next query
    public void NextPage()
    {
        // The index grows with no upper check; for example, one call after GetTopTimes asks for
        // page 1 with page size maxDisplayLines.
        lastRequestPageIndex++;
        if(leaderboardData == null)
        {
            leaderboardData = GameObject.Find("PlayerProfileData").GetComponent<PlayerProfileData>().leaderboardData;
        }
        IEnumerator request = leaderboardData.StartRequest(lastRequestLeaderboardType, lastRequestRacename, lastRequestPageIndex, maxDisplayLines, 
            new LeaderboardData.RequestCompletedDelegate(PopulateLeaderboard), null);
        
        StartCoroutine(DoRequest(request));
    }

    // Only works after you query for times after the next query
    public void PrevPage()
    {
        // Page 0 is the floor, so a call there does nothing and sends no request.
        if(lastRequestPageIndex <= 0)
            return;

        lastRequestPageIndex--;
        if(leaderboardData == null)
        {
            leaderboardData = GameObject.Find("PlayerProfileData").GetComponent<PlayerProfileData>().leaderboardData;
        }

        IEnumerator request = leaderboardData.StartRequest(lastRequestLeaderboardType, lastRequestRacename, lastRequestPageIndex, maxDisplayLines,
            new LeaderboardData.RequestCompletedDelegate(PopulateLeaderboard), null);

        StartCoroutine(DoRequest(request));
    }
    
    private IEnumerator DoRequest(IEnumerator request)
    {
        ShowWaitingMessage();
        // Yielding on the nested coroutine keeps the waiting message up until the request
        // enumerator finishes; if it never finishes, the message stays.
        yield return StartCoroutine(request);
        HideWaitingMessage();
    }
    
    //Show the leaderboard page information
    private void PopulateLeaderboard(LeaderboardData.LeaderboardTimeList leaderboardTimeList, object data)
    {
        // Always clear them first
        ClearDisplay();
        if(leaderboardTimeList != null && leaderboardTimeList.times.Length > 0)
        {
            int numToDisplay = leaderboardTimeList.times.Length;
            if (numToDisplay > maxDisplayLines){
                numToDisplay = maxDisplayLines;
            }
            // The array always has maxDisplayLines slots, and every slot gets an object even when
            // fewer times came back. An empty or null result skips all of this and leaves the list
            // empty after ClearDisplay.
            pageEntries = new oobUILeaderboardRacerEntry[maxDisplayLines];
            
            Vector3     entryPos = new Vector3(topPositionX, topPositionY, 3.0f);
            Transform   parent = transform;
            
            // Set Names and times
            bool foundPlayer = false;
            for(int i = 0; i < maxDisplayLines; i++)
            {
                // Make new leaderboard Entry
                GameObject entryGO = (GameObject) Instantiate(pageEntryPrefab);

                // Set its parenting and placement
                entryGO.transform.parent = parent;
                entryGO.transform.localPosition = Vector3.zero;
                
                Camera leaderboardCamera = GameObject.Find("oobUICamera").GetComponent<Camera>();
                OOB.SetCameraToAllChildren(entryGO, leaderboardCamera);

                EZScreenPlacement p = entryGO.GetComponent<EZScreenPlacement>();
                // Placement is relative to this panel, so screenPos acts as an offset from it;
                // PositionOnScreen at the end of the loop applies it.
                p.relativeObject = parent;
                p.relativeTo.horizontal = EZScreenPlacement.HORIZONTAL_ALIGN.OBJECT;
                p.relativeTo.vertical = EZScreenPlacement.VERTICAL_ALIGN.OBJECT;
                p.screenPos = entryPos;
                
                // Save a reference to it
                pageEntries[i] = entryGO.GetComponent<oobUILeaderboardRacerEntry>();
                // Lines start inactive and only SetPlayerInfo turns one back on, so blank lines
                // past the returned times stay hidden.
                pageEntries[i].gameObject.active = false;
                // Each line sits lineSpacing lower: with topPositionY 282 and spacing 80, the
                // eight lines land at y 282, 202, 122 and so on down to -278.
                entryPos.y -= lineSpacing;
                
                // Set the data if we have it, set a blank otherwise
                if (i < leaderboardTimeList.times.Length)
                {
                    LeaderboardData.LeaderboardTime t = leaderboardTimeList.times[i];

                    if (leaderboardData.BelongsToPlayer(t))
                    {
                        foundPlayer = true;
                    }
                    else if (alwaysShowPlayer && !foundPlayer && i == numToDisplay - 1)
                    {
                        for (int j = i; j < leaderboardTimeList.times.Length; j++)
                        {
                            if (leaderboardData.BelongsToPlayer(leaderboardTimeList.times[j]))
                            {
                                t = leaderboardTimeList.times[j];
                                break;
                            }
                        }
                    }

                    // Set the ui stuff
                    pageEntries[i].playerName = t.name;

                    // This is checked again after a possible swap, so a substituted player line is
                    // highlighted too.
                    if (leaderboardData.BelongsToPlayer(t))
                    {
                        pageEntries[i].SetHighlightColor(playerHighlightColor);
                    }

                    pageEntries[i].raceTime = t.score;
                    // The rank is shown one higher, so t.rank 0 becomes #1; a negative rank
                    // becomes 0, which the rank setter hides.
                    if(t.rank >= 0){
                        pageEntries[i].rank = (t.rank+1);
                    }else{
                        pageEntries[i].rank = 0;
                    }

                    pageEntries[i].SetPlayerInfo(t.userId, t.userImageUrl);
                }
                else
                {
                    // ui stuff
                    pageEntries[i].playerName = null;
                    pageEntries[i].raceTime = 0;
                    pageEntries[i].rank = 0;
                }
                pageEntries[i].StartTransition(UIPanelManager.SHOW_MODE.BringInForward);
                p.PositionOnScreen();
            }
        }
    }
    
    private void ShowWaitingMessage()
    {
        if (messagePanel == null)
            return;

        // messageTxt is guarded only through messagePanel, so it has to be assigned whenever
        // messagePanel is.
        messageTxt.Text = "leaderboard_waiting";
        messagePanel.BringIn();
    }
    
    private void HideWaitingMessage()
    {
        if (messagePanel == null)
            return;

        messagePanel.Dismiss();
    }
    
    // Call this to clear out the display of the leaderbaord pages.
    public void ClearDisplay()
    {
        if (pageEntries != null)
        {
            foreach (oobUILeaderboardRacerEntry e in pageEntries)
            {
                if (e != null)
                {
                    // Destroy takes effect at the end of the frame; entries already destroyed
                    // elsewhere compare equal to null and are skipped.
                    Destroy(e.gameObject);
                }
            }
        }

        // Nulling the array makes a second call do nothing until PopulateLeaderboard builds new
        // lines.
        pageEntries = null;
    }
}
