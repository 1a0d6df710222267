/*
 * A challenge-race entry in the race list, adding host, leader and personal-time details to the
 * base race list item. Awake adds three profile image loaders bound to image buttons under the
 * parent race list, and routes detail and silhouette button presses back to this item by method
 * name. On expansion, ButtonExpanded hides the info groups that don't match challengeType. For
 * CHALLENGE it defers a leaderboard request until the details panel transition, and
 * fillInLeaderboardData then fills the leader, player and host rows. SetChallengeId and
 * SetFacebookUserId should be called before that request, since the request and its callback read
 * the values they store.
 */
using UnityEngine;

public class oobUIChallengeListItem : oobUIRacelistItem
{
	// id of the icon that shows if the user is currently hosting this race
	public UIButton hostingIcon = null;
	
	// challenge info
	public SpriteText raceHostName = null;
	public SpriteText topTime = null;
	public SpriteText leaderName = null;
	public SpriteText personalTime = null;
	public SpriteText personalName = null;
	public SpriteText personalRank = null;
	public SpriteText expiresText = null;
	public SpriteText rewardText = null;

	public UISpriteButton vehicleSpriteButton = null;
	public UIButton vehicleButton = null;
	
	public UISpriteButton vehicleButtonSilhouette = null;
			
	private PlatformProfileImage hostImage;
	private PlatformProfileImage leaderImage;
	private PlatformProfileImage personalImage;	
	
	public oobUILeaderboardList leaderboardList;
	public oobUILeaderboardList leaderboardListPersonal;

	public Transform challengeraceinfoParent ;
	public SpriteText hostDescription = null;

	public UISpriteButton vehicleSpriteButtonHost = null;
	public UISpriteButton vehicleButtonHost = null;
	public UISpriteButton vehicleHostSilhouette = null;

	public enum PANEL_TYPE
	{
		HOST,
		CHALLENGE,
		RANDOM
	}

	public PANEL_TYPE challengeType;
	public Transform hostInfoParent ;

	public SpriteText randomDescription = null;

	public Transform randomInfoParent ;

	/// <summary>
	/// Set to the last result handed to fillInLeaderboardData.
	/// </summary>
	private LeaderboardData.LeaderboardTimeList challengeLeaderboardData;

	/// <summary>
	/// Awake sets this to -1. It is passed unchanged to OpenVehicleDescriptionPopupWithId, so the
	/// code filling this item sets it before a silhouette is clicked.
	/// </summary>
	public int challengeVehicleUpgradeId;

	/// <summary>
	/// Stored by SetFacebookUserId but only used when leaderboard data arrives; if it is still null
	/// then, the host image is hidden.
	/// </summary>
	private string facebookIDOfHost;
	private string challengeID;

	protected override void Awake()
	{
		base.Awake();

		// Stays hidden until EnableHostingImage is called.
		hostingIcon.gameObject.renderer.enabled = false;
		
		// The paths under parentRacelist are fixed. If FindChild returns null, the GetComponent
		// call on it throws, so the details view must contain all three image buttons per row.
		hostImage = gameObject.AddComponent<PlatformProfileImage>();
		hostImage.Init(
			parentRacelist.transform.FindChild("DetailsViewItems/challengeObjects/raceHost/FbImage").GetComponent<UISpriteButton>(), 
			parentRacelist.transform.FindChild("DetailsViewItems/challengeObjects/raceHost/SteamImage").GetComponent<UISpriteButton>(), 
			parentRacelist.transform.FindChild("DetailsViewItems/challengeObjects/raceHost/GameCenterImage").GetComponent<UISpriteButton>() );

		leaderImage = gameObject.AddComponent<PlatformProfileImage>();
		leaderImage.Init(
			parentRacelist.transform.FindChild("DetailsViewItems/challengeObjects/raceLeader/FbImage").GetComponent<UISpriteButton>(), 
			parentRacelist.transform.FindChild("DetailsViewItems/challengeObjects/raceLeader/SteamImage").GetComponent<UISpriteButton>(), 
			parentRacelist.transform.FindChild("DetailsViewItems/challengeObjects/raceLeader/GameCenterImage").GetComponent<UISpriteButton>() );
			
		personalImage = gameObject.AddComponent<PlatformProfileImage>();	
		personalImage.Init(
			parentRacelist.transform.FindChild("DetailsViewItems/challengeObjects/raceYourTime/FbImage").GetComponent<UISpriteButton>(), 
			parentRacelist.transform.FindChild("DetailsViewItems/challengeObjects/raceYourTime/SteamImage").GetComponent<UISpriteButton>(), 
			parentRacelist.transform.FindChild("DetailsViewItems/challengeObjects/raceYourTime/GameCenterImage").GetComponent<UISpriteButton>() );
			
		// The buttons call by method name, so renaming DetailsClicked or DetailsReturnClicked
		// breaks these links.
		if(detailsButton != null)
		{
			detailsButton.methodToInvoke = "DetailsClicked";
    		detailsButton.scriptWithMethodToInvoke = this;
			
		}
		
		
		if(detailsReturnButton != null)
		{		
    		detailsReturnButton.methodToInvoke = "DetailsReturnClicked";
    		detailsReturnButton.scriptWithMethodToInvoke =this;
		}
	
		// Neither silhouette is wired unless both exist. DetailsClicked repeats this wiring.
		if(vehicleHostSilhouette && vehicleButtonSilhouette)
		{
			vehicleHostSilhouette.GetComponent<UIButton>().methodToInvoke = "OpenVehicleDetail";
			vehicleHostSilhouette.GetComponent<UIButton>().scriptWithMethodToInvoke = this;
			
			vehicleButtonSilhouette.GetComponent<UIButton>().methodToInvoke = "OpenVehicleDetail";
			vehicleButtonSilhouette.GetComponent<UIButton>().scriptWithMethodToInvoke = this;			
		}

		challengeVehicleUpgradeId = -1;
		challengeType = PANEL_TYPE.HOST; // default


	}
	
	/// <summary>
	/// Looks up VehicleSelect by name on every click. If it or its component is missing, the click
	/// does nothing.
	/// </summary>
	void OpenVehicleDetail()
	{
		// get current state
		GameObject vehicleSelector = GameObject.Find("VehicleSelect");
		if(vehicleSelector)
		{
			oobUIMenuVehicleSelect vehicleSelect = vehicleSelector.GetComponent<oobUIMenuVehicleSelect>();
			if(vehicleSelect)
			{
				vehicleSelect.OpenVehicleDescriptionPopupWithId(challengeVehicleUpgradeId);
			}
		}
	}

	/// <summary>
	/// Swaps the host's profile picture for the hosting icon.
	/// </summary>
	public void EnableHostingImage()
	{
		hostingIcon.gameObject.renderer.enabled = true;
		hostImage.Hide();
	}

	/// <summary>
	/// Clearing multipleFramesInImage makes the button show the texture as one whole image.
	/// </summary>
	public void SetTexture(Texture2D texture)
	{
		vehicleSpriteButton.multipleFramesInImage = false;
		vehicleSpriteButton.SetTexture(texture);
	}
	
	/// <summary>
	/// Every target is null-checked. Silhouettes change only when a silhouette texture is given, so
	/// a null silhouette leaves the old one showing.
	/// </summary>
	public void SetHostTexture(Texture2D texture,Texture2D silhouette)
	{
		if(vehicleSpriteButton != null)
		{
			vehicleSpriteButton.multipleFramesInImage = false;
			vehicleSpriteButton.SetTexture(texture);
		}
		
		if(vehicleButtonSilhouette != null && silhouette != null)
		{
			vehicleButtonSilhouette.multipleFramesInImage = false;
			vehicleButtonSilhouette.SetTexture(silhouette);
		}
		
		if(vehicleSpriteButtonHost != null)
		{
			vehicleSpriteButtonHost.multipleFramesInImage = false;
			vehicleSpriteButtonHost.SetTexture(texture);
		}
		
		if(vehicleHostSilhouette != null && silhouette != null)
		{
			vehicleHostSilhouette.multipleFramesInImage = false;
			vehicleHostSilhouette.SetTexture(silhouette);
		}
	}
	
	/// <summary>
	/// A null id hides the host image at once. A non-null id is only stored, and the image loads
	/// later in fillInLeaderboardData.
	/// </summary>
	public void SetFacebookUserId(string facebookUserId)
	{
		if(facebookUserId == null)
		{
			hostImage.Hide();
			return;
		}
		facebookIDOfHost = facebookUserId;
	}
	
	/// <summary>
	/// Unlike the host image, the leader image loads immediately here, with a temporary cache; null
	/// hides it.
	/// </summary>
	public void SetLeaderFBImage(string leaderID)
	{
		if(leaderID == null)
		{
			leaderImage.Hide();
			return;
		}
		leaderImage.Load(leaderID, FacebookProfileImage.CachePolicy.CacheTemporary);
	}
	
	
	/// <summary>
	/// Callback for GetChallengeTime. Entry 0 is taken as the leader, so an empty times array
	/// throws before anything is filled.
	/// </summary>
	void fillInLeaderboardData(LeaderboardData.LeaderboardTimeList leaderboardTimeList, object data )
	{
		// first is leader
		challengeLeaderboardData = leaderboardTimeList;
		
		LeaderboardData.LeaderboardTime time = leaderboardTimeList.times[0];
		
		leaderName.Text = time.name;
		topTime.Text = SinglePlayer.RaceTimeToString(time.score, SinglePlayer.RaceTimeToStringPrecision.Hundredths);
		leaderImage.Load(time.userId, time.userImageUrl, FacebookProfileImage.CachePolicy.CacheTemporary);

		// find this guy
		PlayerProfileData profileData = null;
	    // profileData is always null at this point, so the scene lookup always runs.
	    if (profileData == null)
	    {
	        profileData = GameObject.Find("PlayerProfileData").GetComponent<PlayerProfileData>();
	    }		
		time = null;
		// Takes the first entry that BelongsToPlayer accepts.
		for(int i=0; i < leaderboardTimeList.times.Length; i++)
		{
			if(profileData.leaderboardData.BelongsToPlayer(leaderboardTimeList.times[i]))
			{
				time = leaderboardTimeList.times[i];
				break;
			}
		}
		
		// If the player has no entry, the personal fields keep whatever text they already had.
		if (time != null) {
			personalName.Text = time.name;
			personalTime.Text = SinglePlayer.RaceTimeToString(time.score, SinglePlayer.RaceTimeToStringPrecision.Hundredths);
			
			// Ranks are zero-based: rank 0 displays as "#1", rank 4 as "#5".
			int rank = time.rank + 1;
			personalRank.Text = "#" + rank.ToString();
			
			personalImage.Load(time.userId, time.userImageUrl, FacebookProfileImage.CachePolicy.CacheTemporary); 
		}
        // The host image loads together with the leaderboard rows.
        if (facebookIDOfHost != null)
        {
			hostImage.Load(facebookIDOfHost, FacebookProfileImage.CachePolicy.CacheTemporary);
        }
        else
        {
            hostImage.Hide();
        }
	}
	
	/// <summary>
	/// With no leaderboardList, no request is made, so fillInLeaderboardData never runs and the
	/// host image is never loaded or hidden there.
	/// </summary>
	void GetChallengeLeaderTime()
	{
		if(leaderboardList != null)
		{
			leaderboardList.GetChallengeTime(challengeID, fillInLeaderboardData);
		}
	}
	
	public void SetChallengeId(string challengeId)
	{
		challengeID = challengeId;
	}
	
		
	protected override void ButtonExpanded(EZAnimation anim)
	{
		base.ButtonExpanded(anim);

		// Each case deactivates the two info groups that don't belong to challengeType, leaving
		// only the matching one active.
		switch(challengeType)
		{
			case PANEL_TYPE.CHALLENGE:
				hostInfoParent.gameObject.SetActiveRecursively(false);
				randomInfoParent.gameObject.SetActiveRecursively(false);
				
				// Registered as a temporary transition delegate on the details panel, so the
				// leaderboard request starts from that panel's transition rather than immediately.
				detailsParent.GetComponent<UIPanel>().AddTempTransitionDelegate(FillInLeaderboard);
				break;
			case PANEL_TYPE.HOST:
				challengeraceinfoParent.gameObject.SetActiveRecursively(false);
				randomInfoParent.gameObject.SetActiveRecursively(false);
				break;
				
			case PANEL_TYPE.RANDOM:
				challengeraceinfoParent.gameObject.SetActiveRecursively(false);
				hostInfoParent.gameObject.SetActiveRecursively(false);
				break;
		}
	}

	/// <summary>
	/// Matches the transition delegate signature; both arguments are ignored.
	/// </summary>
	void FillInLeaderboard(UIPanelBase panel, EZTransition trans)
	{
		GetChallengeLeaderTime();
	}
	
	protected override void DetailsClicked()
	{
		base.DetailsClicked();
		// Re-binds the silhouette buttons each time details open, so they keep pointing at this
		// item.
		if(vehicleHostSilhouette && vehicleButtonSilhouette)
		{
			vehicleHostSilhouette.GetComponent<UIButton>().methodToInvoke = "OpenVehicleDetail";
			vehicleHostSilhouette.GetComponent<UIButton>().scriptWithMethodToInvoke = this;
			
			vehicleButtonSilhouette.GetComponent<UIButton>().methodToInvoke = "OpenVehicleDetail";
			vehicleButtonSilhouette.GetComponent<UIButton>().scriptWithMethodToInvoke = this;			
		}
        // The player image is hidden while details show, and DetailsReturnClicked turns it back
        // on.
        playerImage.gameObject.SetActive(false);
	}

    public override void DetailsReturnClicked()
    {
        base.DetailsReturnClicked();
        playerImage.gameObject.SetActive(true);
    }

	protected override void OnEnable()
	{
		base.OnEnable();
	}

    /// <summary>
    /// Ignored while an item is expanded. The first click selects this item; a click on an already
    /// selected item opens its details.
    /// </summary>
    void PosterClicked()
    {
        if (!this.parentRacelist.itemIsExpanded)
        {
            if (this.parentRacelist.CheckIfItemIsSelected(this))
            {
                this.DetailsClicked();
            }
            else
            {
                this.parentRacelist.RaceSelectedNew(this);
            }
        }		
    }

}
