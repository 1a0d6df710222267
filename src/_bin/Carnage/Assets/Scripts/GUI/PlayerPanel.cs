/*
 * Drives one friend row in a player list. Awake picks a single avatar sprite (Facebook, Steam or
 * Game Center), deletes the other two and paints the row offline. SetPlayerState sends each
 * PlayerState to a SetState* method, which sets the border colour, the status text, the invite
 * timestamp and which method the border button calls by name. It then shows or hides the
 * send-invite, join and add-me buttons. Clicks reach FriendsMatchInviteClicked,
 * InviteSpecificFriendToPlay and SelectFriend through those method-name strings, while pointer
 * events on the border drive the hover colours.
 */
using UnityEngine;

public class PlayerPanel : PlayerPanelBase
{
	// How long needs to elapse (in seconds) between sending
	// invites to the same person
	public static double minSecondsBetweenInvites = 30.0;

	// Colors used for button hovers and backgrounds
	private Color colorOffline;
	private Color colorOnlineInvitable;
	private Color colorOnlineInvitableHover;
	private Color colorAddMe;
	private Color colorAddMeHover;
	private Color colorOnlineNotInvitable;
	private Color colorOnlineInvited;
	private Color colorOnlineInMatch;
    private Color colorPlayerStatus;
    private Color colorPlayerStatusHover;
    private Color colorInSteam;
	
	/// <summary>
	/// Its visibility follows the base-class StateHasSendInviteButton; the invitable and invited
	/// states also toggle controlIsEnabled on it.
	/// </summary>
	public UIButton sendInviteButton;
	public UIButton joinButton;
	public UIButton addMeButton;
	/// <summary>
	/// In the two selection states at most one of these checkboxes is active, and they stand in for
	/// the add-me button's own look.
	/// </summary>
	public UIButton checkboxSelected;
	public UIButton checkboxUnselected;
	public UIButton platformImage;
	public UIButton platformImageSteam;
	public UIButton crewIcon;
    
	/// <summary>
	/// Not assigned in this class, and every use of it here is null-checked.
	/// </summary>
	protected UIButton playerImageAddFriendButton;
	public UIButton imageBorderButton;
	public UIButton addMeReward;
	
	public SpriteText playerStatusText;
	
	public UISpriteButton playerImageFacebook;
	public UISpriteButton playerImageSteam;
	public UISpriteButton playerImageGameCenter;
	
	/// <summary>
	/// Chosen in Awake from the three platform sprites. Later image loads and the add-friend states
	/// act only on this one.
	/// </summary>
	protected UISpriteButton playerImageButton { get; set; }

	private UnityEngine.Texture2D defaultPlayerImage;

	/// <summary>
	/// Created on the first LoadPlayerImage call that has a friend, then reused for later
	/// downloads.
	/// </summary>
	private FacebookProfileImage imageLoader;

	/// <summary>
	/// Each SetState* method calls this first. A state that needs the add-me button therefore turns
	/// it back on afterwards.
	/// </summary>
	protected void DisableAllStatusButtons()
	{
		if (addMeButton) addMeButton.gameObject.SetActive(false);
		if (addMeReward) addMeReward.SetControlState(UIButton.CONTROL_STATE.HIDDEN);
	}

	protected void Awake()
	{
		colorOffline            = new Color32( 150, 150, 150, 255 );
		colorOnlineInvitable    = new Color32( 0, 128,   0, 255 );
		colorOnlineInvitableHover = new Color32( 94, 232, 113, 255 );
		colorAddMe              = new Color32(125, 161, 199, 255);
		colorAddMeHover              = new Color32(158, 200, 224, 255);
		colorOnlineNotInvitable = new Color32( 0, 128,   0, 255 );
		colorOnlineInvited      = new Color32(253, 178, 90, 255);
		colorOnlineInMatch      = new Color32(210, 89, 46, 255);
        colorPlayerStatus       = new Color32(200, 200, 200,200);
        colorPlayerStatusHover  = new Color32(255, 255, 255, 255);
        colorInSteam            = new Color32(122, 172, 210, 255);
        
		if (imageBorderButton != null)
		{
			imageBorderButton.AddInputDelegate(InviteButtonInputDelegate);
		}

		// When only the Facebook sprite is wired, it is used whatever the platform flag says.
		// Otherwise the static PlayerProfileData.steam decides. For example, with steam true and
		// all three sprites present, the Facebook and Game Center objects are destroyed and the
		// Steam sprite is kept.
		bool onlyFacebook = playerImageFacebook != null && playerImageGameCenter == null && playerImageSteam == null;

		if (onlyFacebook)
		{
			playerImageButton = playerImageFacebook;
		}
		else // using social network, steam or game center
		{
			if (PlayerProfileData.steam)
			{
				if (playerImageFacebook)
					GameObject.DestroyImmediate(playerImageFacebook.gameObject);

				if (playerImageGameCenter)
					GameObject.DestroyImmediate(playerImageGameCenter.gameObject);

				playerImageButton = playerImageSteam;
			}
			else
			{
				if (playerImageSteam)
					GameObject.DestroyImmediate(playerImageSteam.gameObject);

				if (playerImageGameCenter)
					GameObject.DestroyImmediate(playerImageGameCenter.gameObject);

				playerImageButton = playerImageFacebook;
			}
		}

		// Dereferences the sprite chosen above, so the prefab must wire that sprite.
		defaultPlayerImage = playerImageButton.m_Texture;

		// Keeping autoResize off holds the button's size fixed when SetTexture later swaps in
		// default or downloaded pictures.
		if (playerImageButton.GetComponent<UIButton>() != null)
		{
			playerImageButton.GetComponent<UIButton>().autoResize = false;
		}
		
		DisableAllStatusButtons();
			
		if (joinButton)
			joinButton.GetComponentInChildren<SpriteText>().Text = "Join";
	
		if (addMeButton)
			addMeButton.Text = "Invite";
		
		// online status
		SetStateOffline();
	}

    // Use this for initialization
    protected void Start()
    {
		// Passing true includes inactive children, so placements under buttons that are hidden at
		// this point get positioned too.
		foreach (EZScreenPlacement placement in transform.GetComponentsInChildren<EZScreenPlacement>(true))
		{
			placement.PositionOnScreenRecursively();
		}
		
		EnablePlatformOrCrewIcon();
    }
    
    /// <summary>
    /// Does nothing while friend is null. It shows the default image for the friend's id at once,
    /// then downloads the real picture on OOB's shared coroutine runner and hands it to
    /// PlayerImageDownloadCB.
    /// </summary>
    public void LoadPlayerImage()
    {
        if (friend != null)
        {
            if (imageLoader == null)
            {
                imageLoader = new FacebookProfileImage();
            }

            playerImageButton.SetTexture(FacebookProfileImage.GetDefaultPlayerImage(friend.facebookId));
            OOB.GetCoroutineRunner().StartCoroutine(imageLoader.StartDownload(friend.facebookId, PlayerImageDownloadCB, FacebookProfileImage.CachePolicy.CacheTemporary));
        }
    }
	
	/// <summary>
	/// Applies the downloaded texture as it arrives; userId is not read.
	/// </summary>
	protected void PlayerImageDownloadCB(UnityEngine.Texture2D downloadedImage, string userId)
	{
		playerImageButton.SetTexture(downloadedImage);
	}
	
	// handle online actions
	
	protected void FriendsMatchJoinClicked()
	{
		print( "Joining match from friends list! friend:"+friend.name+" session:"+friend.session );
		
		// Kind of a special case - if we're already in the match this guy recently invited, don't bother going through the whole process of starting a new race with him
		if( RacerManager.GetInstance().GetRacerByFacebookId(friend.facebookId) != null )
		{
			print( "Can't join: "+friend.name+" ("+friend.facebookId+"), he's already in our match!" );
			return;	
		}

		// Check whether user can participate in friends match from this list
		PlayerProfileData pd = GameObject.Find("PlayerProfileData").GetComponent<PlayerProfileData>();
		Upgrade raceWithFriends = pd.GetUpgradeByAssetName( "race_racewithfriends" );
		// The paywall applies only when the upgrade exists, is flagged rfg and the player lacks
		// the full game. Example: inviteCost 3 with CountMostCrewMembers 5 lets the join through,
		// while inviteCost 6 opens the paywall popup and returns.
		if( raceWithFriends != null && raceWithFriends.rfg && !pd.CurrentPlayer.GetHasFullGame() )
		{
			bool bStopForPaywall = true;

			if( raceWithFriends.HasInviteCost && raceWithFriends.inviteCost <= pd.CountMostCrewMembers() ) // Check if allowed based on invite cost
				bStopForPaywall = false;

			if( bStopForPaywall )
			{
				print( "Can't join, since current player doesn't have the Full Game." );
				oobUIPaywall.CreatePaywallPopup();
				return;
			}
		}
			
		// Uses the session stored on the friend. The overlays are closed only after the join
		// request has been issued.
		NetworkManager.Instance.inviteManager.JoinFriendsSession(friend.session);

        if (oobUISettingsMenu.Exists())
        {
            oobUISettingsMenu.GetInstance().Close();
        }

        if (PlayerList.Exists())
        {
            PlayerList.Instance.HideUI();
        }
	}

	/// <summary>
	/// Wired by name to the border button in the online-invitable state. An invite goes out only if
	/// the friend is online (or offline invites are allowed), we are connected in a FriendsMatch,
	/// and the friend is not already a racer.
	/// </summary>
	protected void FriendsMatchInviteClicked()
	{
		if(!IsOnline() && !PlayerProfileData.canInviteOfflineFriends)
		{
			print( "Can't send invite to offline friend: "+friend.name+" ("+friend.facebookId+")" );		
		}
		else if( !NetworkManager.IsConnected() || NetworkManager.Instance.matchType != NetworkManager.eMatchType.FriendsMatch ) // If not in a friends match, clicking this takes you to the friends match lobby, not sending an invite
		{
			print( "Can't send invite since we're not in a friends match currently." );
		}
		else if( RacerManager.GetInstance().GetRacerByFacebookId(friend.facebookId) != null ) // Again a special case, probably doesn't happen much cause of the status icon, but it's possible
		{
			print( "Can't send invite to: "+friend.name+" ("+friend.facebookId+"), he's already in the match!" );		
		}		
		else		
		{
			GameObject pd = GameObject.Find("PlayerProfileData");
			// The Steam lobby path needs both a Steam build and a Steam id for the friend. Any
			// other case sends the invite through NetworkPlayerMessaging with the current game
			// name and race cost.
			if(PlayerProfileData.steam && OOB.IsSteamId(friend.facebookId))
			{			
				print( "Sending Steam friends match invite to: "+friend.name+" ("+friend.facebookId+")" );	
				SteamLobby.SendInvite(friend.facebookId);

				pd.GetComponent<PlayerProfileData>().Analytics.PlayerAction( "Networking", "Steam Invite Sent" );
			}
			else
			{
				print( "Sending friends match invite to: "+friend.name+" ("+friend.facebookId+")" );			
				
                NetworkPlayerMessaging messaging = pd.GetComponent<NetworkPlayerMessaging>();
				messaging.SendRaceInvite( friend.facebookId, NetworkManager.Instance.currentGameName, NetworkManager.Instance.currentRaceCost );

		        pd.GetComponent<PlayerProfileData>().Analytics.PlayerAction( "Networking", "Invite Sent" );
			}

			// Moves the row into an invited state, which disables the send-invite button and
			// stamps the send time.
			playerState = IsOnline() ? PlayerState.ONLINE_INVITED : PlayerState.OFFLINE_INVITED;
		}
	}	
	
	// Show various player states
	protected override void SetPlayerState(PlayerState newState)
	{
		bool oldInGame = inGame;
		inGame = (friend != null) && friend.IsInGame();
		if(_playerState != newState || oldInGame != inGame)
		{
			// Read before _playerState is written, so the log below prints only when IsOnline's
			// answer differs across the switch.
			bool wasOnlineBeforeStateSwitch = IsOnline();

			// Stored before the switch, so the state methods and the checks below see the new
			// state.
			_playerState = newState;
	
			switch (newState) 
			{
				case PlayerState.OFFLINE:                   
					SetStateOffline();                    
					break;
				case PlayerState.OFFLINE_INVITABLE:         
					SetStateOfflineInvitable();           
					break;
				case PlayerState.OFFLINE_INVITED:       
					SetStateOfflineInvited();
					break;
				case PlayerState.ONLINE_INVITABLE:          
					SetStateOnlineInvitable();            
					break;
				case PlayerState.ONLINE_INVITED:            
					SetStateOnlineInvited();              
					break;
				case PlayerState.ONLINE_IN_MATCH:           
					SetStateOnlineInMatch();              
					break;
				case PlayerState.ONLINE_NOT_INVITABLE:      
					SetStateOnlineNotInvitable();           
					break;
				case PlayerState.ADD_FACEBOOK_FRIEND_GENERIC: 
					SetStateAddFacebookFriend();          
					break;
				case PlayerState.ADD_FACEBOOK_FRIEND_SPECIFIC:
					SetStateAddFacebookFriendSpecific();  
					break;
				case PlayerState.FACEBOOK_FRIEND_UNSELECTED:  
					SetStateFacebookFriendUnselected();  
					break;
				case PlayerState.FACEBOOK_FRIEND_SELECTED:    
					SetStateFacebookFriendSelected();     
					break;
                case PlayerState.FACEBOOK_CREW_INVITE_SENT:
					SetStateFacebookCrewInviteSent();     
					break;
			}

			if( friend != null )
			{
				bool isOnlineAfterStateSwitch = IsOnline();

				if( wasOnlineBeforeStateSwitch != isOnlineAfterStateSwitch )
					print( "Friend is " + (isOnlineAfterStateSwitch ? "online: " : "offline: ")+friend.name );
			}
			
			if (sendInviteButton != null)
			{
				// Positioning is recalculated only when the button is being shown.
				bool enableSendInviteButton = StateHasSendInviteButton(playerState);
				OOB.EnableGameObjectAndChildren(sendInviteButton.gameObject, enableSendInviteButton);
				if ( enableSendInviteButton ) sendInviteButton.GetComponent<EZScreenPlacement>().PositionOnScreenRecursively();
			}
			
			if( joinButton != null)
			{
				// The join button and the status text are mutually exclusive: the text is hidden
				// whenever a joinable friend shows the join button.
				bool canShowJoinButton = friend != null && friend.IsJoinable();
				joinButton.gameObject.SetActive( canShowJoinButton );
				joinButton.GetComponent<EZScreenPlacement>().PositionOnScreenRecursively();
				if( playerStatusText != null) playerStatusText.gameObject.SetActive( !canShowJoinButton );
			}
			
			if( addMeButton != null)
			{
				// Only the specific-invite and the two selection states show add-me, and only when
				// a friend is set.
				bool showAddMeButton = friend != null &&   (newState == PlayerState.ADD_FACEBOOK_FRIEND_SPECIFIC || 
				                                            newState == PlayerState.FACEBOOK_FRIEND_SELECTED || 
				                                            newState == PlayerState.FACEBOOK_FRIEND_UNSELECTED);
				addMeButton.gameObject.SetActive( showAddMeButton );
				addMeButton.GetComponent<EZScreenPlacement>().PositionOnScreenRecursively();
			}
		}
	}
	

	/// <summary>
	/// Dereferences imageBorderButton without a check, as most state methods do, so it must be
	/// wired. Every non-invited state resets timeInviteWasSent to -1.
	/// </summary>
	protected void SetStateOffline()
	{
		imageBorderButton.SetColor(colorOffline);
		if(playerStatusText != null)
        {
			playerStatusText.TextRaw = string.Empty;
        }
        DisableAllStatusButtons();
		
		timeInviteWasSent = -1;
	}
	
	
	protected void SetStateOfflineInvitable()
	{
		imageBorderButton.SetColor(colorOffline);
		if(playerStatusText != null)
        {
			playerStatusText.TextRaw = string.Empty;
        }
        DisableAllStatusButtons();
        
        // Re-enables sending, which the invited state had switched off.
        if ( sendInviteButton != null && !sendInviteButton.controlIsEnabled)
		{
			sendInviteButton.controlIsEnabled = true;	
		}
		
		timeInviteWasSent = -1;
	}
	
	/// <summary>
	/// inGame picks both the text and the border colour. The border click is wired to
	/// FriendsMatchInviteClicked by its name string, so renaming that method breaks the click. Only
	/// the selection and crew-invite states clear this wiring; the other states leave whatever was
	/// set last.
	/// </summary>
	protected void SetStateOnlineInvitable()
	{
        if (playerStatusText != null)
        {
            if (inGame)
            {
                playerStatusText.TextRaw = Language.Get("FRIEND_STATUS_PLAYING_CARNAGE", null);
            }
            else
            {
                playerStatusText.TextRaw = Language.Get("FRIEND_STATUS_ONLINE", null);
            }
        }
        DisableAllStatusButtons();
        if (imageBorderButton)
		{
            if (inGame)
            {
                imageBorderButton.SetColor(colorOnlineInvitable);
            }
            else
            {
                imageBorderButton.SetColor(colorInSteam);
            }

			imageBorderButton.scriptWithMethodToInvoke = this;
            imageBorderButton.methodToInvoke = "FriendsMatchInviteClicked";
		}
		
		if( sendInviteButton != null) 
		{
			if ( !sendInviteButton.controlIsEnabled ) 
			{
				sendInviteButton.controlIsEnabled = true;		
			}
		}
		
		timeInviteWasSent = -1;
	}
	
	/// <summary>
	/// Same colours and text as the invitable state, but the border click and the send-invite
	/// button are left untouched.
	/// </summary>
	protected void SetStateOnlineNotInvitable()
	{
        if (inGame)
        {
            imageBorderButton.SetColor(colorOnlineInvitable);
        }
        else
        {
            imageBorderButton.SetColor(colorInSteam);
        }
		if(playerStatusText != null)
        {
            if (inGame)
            {
                playerStatusText.TextRaw = Language.Get("FRIEND_STATUS_PLAYING_CARNAGE", null); 
            }
            else
            {
                playerStatusText.TextRaw = Language.Get("FRIEND_STATUS_ONLINE", null); 
            }
        }
        DisableAllStatusButtons();
		
		timeInviteWasSent = -1;
	}
	
	/// <summary>
	/// Only the invited states stamp timeInviteWasSent. realtimeSinceStartup is unscaled time, so
	/// the stamp keeps counting while the game is paused.
	/// </summary>
	protected void SetStateOnlineInvited()
	{
		imageBorderButton.SetColor(colorOnlineInvited);
		if(playerStatusText != null)
        {
			playerStatusText.TextRaw = Language.Get("FRIEND_STATUS_INVITED", null);
        }
        DisableAllStatusButtons();
		
		if ( sendInviteButton != null)
		{
			if ( sendInviteButton.controlIsEnabled )
			{
				sendInviteButton.controlIsEnabled = false;
			}
		}
		
		timeInviteWasSent = Time.realtimeSinceStartup;
	}
	
	/// <summary>
	/// An offline invite looks exactly like an online one.
	/// </summary>
	protected void SetStateOfflineInvited()
	{
		SetStateOnlineInvited();
	}
	
	protected void SetStateOnlineInMatch()
	{
		imageBorderButton.SetColor(colorOnlineInMatch);
		if(playerStatusText != null)
        {
			playerStatusText.TextRaw = Language.Get("FRIEND_STATUS_IN_YOUR_MATCH", null);
        }
        DisableAllStatusButtons();
		
		timeInviteWasSent = -1;
	}
	
	/// <summary>
	/// Hides all three icons, then shows at most one, in priority order: crew icon, then Steam icon
	/// for Steam ids, then the generic platform image. The generic image stays active but is set
	/// HIDDEN unless the friend came from Facebook.
	/// </summary>
	private void EnablePlatformOrCrewIcon()
	{
		if (platformImage ) platformImage.gameObject.SetActive(false);
		if (platformImageSteam ) platformImageSteam.gameObject.SetActive(false);
		if (crewIcon ) crewIcon.gameObject.SetActive(false);
		
		if(friend != null)
		{
			if(crewIcon != null && isCrewMember)
			{
				crewIcon.gameObject.SetActive(true);
			}
			else if(platformImageSteam != null && OOB.IsSteamId(friend.facebookId))
			{
				platformImageSteam.gameObject.SetActive(true);
			}
			else if(platformImage != null)
			{
				platformImage.gameObject.SetActive(true);
				if (friend.source == PlayerFacebookFriend.FriendSource.FACEBOOK)
						platformImage.SetControlState(UIButton.CONTROL_STATE.NORMAL);
				else platformImage.SetControlState(UIButton.CONTROL_STATE.HIDDEN);
			}
		}
	}
	
	void OnEnable()
	{
		RefreshActiveComponents();
	}
	
	/// <summary>
	/// Works out object visibility again from the current state and friend, without touching
	/// colours or text. The send-invite button is only ever hidden here, never shown.
	/// </summary>
	public void RefreshActiveComponents()
	{
		// In the generic add-friend state the avatar is hidden; in every other state the
		// add-friend image is hidden.
		if(playerState == PlayerState.ADD_FACEBOOK_FRIEND_GENERIC)
		{
			playerImageButton.gameObject.active = false;
		}
		else if(playerImageAddFriendButton != null && playerImageAddFriendButton.gameObject!= null)
		{
			playerImageAddFriendButton.gameObject.active = false;
		}
		EnablePlatformOrCrewIcon();
		
		if( (sendInviteButton != null) && !StateHasSendInviteButton(playerState) )
		{
			sendInviteButton.gameObject.SetActive(false);
		}
		
		if( joinButton != null )
		{
			bool showJoinButton = friend != null && friend.IsJoinable();
			joinButton.gameObject.SetActive( showJoinButton );
			joinButton.GetComponent<EZScreenPlacement>().PositionOnScreenRecursively();
			if( playerStatusText != null ) playerStatusText.gameObject.SetActive( !showJoinButton );
		}
		
		if( addMeButton != null)
		{
			bool showAddMeButton = friend != null &&   (playerState == PlayerState.ADD_FACEBOOK_FRIEND_SPECIFIC || 
			                                            playerState == PlayerState.FACEBOOK_FRIEND_SELECTED || 
			                                            playerState == PlayerState.FACEBOOK_FRIEND_UNSELECTED);
			addMeButton.gameObject.SetActive( showAddMeButton );
		}
		
		if(checkboxSelected != null)
		{
			checkboxSelected.gameObject.SetActive(playerState == PlayerState.FACEBOOK_FRIEND_SELECTED);
		}

		if(checkboxUnselected != null)
		{
			checkboxUnselected.gameObject.SetActive(playerState == PlayerState.FACEBOOK_FRIEND_UNSELECTED);
		}
	}
	
	/// <summary>
	/// Hides the avatar with the legacy active flag, matching RefreshActiveComponents, which keeps
	/// it hidden whenever the row is re-enabled in this state.
	/// </summary>
	protected void SetStateAddFacebookFriend()
	{
		imageBorderButton.SetColor(colorOnlineInvitable);
		DisableAllStatusButtons();
		
		if( playerImageAddFriendButton != null)
		{
			playerImageAddFriendButton.SetControlState( UIButton.CONTROL_STATE.NORMAL );
		}
		
		playerImageButton.gameObject.active = false;
		timeInviteWasSent = -1;
	}
	
	protected void SetStateAddFacebookFriendSpecific()
	{
		// The border click is wired by name to InviteSpecificFriendToPlay. Add-me is turned back
		// on after DisableAllStatusButtons has hidden it.
		imageBorderButton.SetColor(colorAddMe);
		imageBorderButton.scriptWithMethodToInvoke = this;
		imageBorderButton.methodToInvoke = "InviteSpecificFriendToPlay";
        if (playerStatusText != null)
        {
			playerStatusText.TextRaw = string.Empty;
        }
        DisableAllStatusButtons();
        if (addMeButton != null)
		{
			addMeButton.gameObject.SetActive(true);
			addMeButton.SetControlState( UIButton.CONTROL_STATE.NORMAL );
		}
		timeInviteWasSent = -1;
	}
	
	/// <summary>
	/// The border stops invoking anything here. Add-me becomes the selection toggle calling
	/// SelectFriend, and with no checkbox sprite it falls back to its own NORMAL look.
	/// </summary>
	protected void SetStateFacebookFriendUnselected()
	{
		imageBorderButton.SetColor(colorAddMe);
		imageBorderButton.scriptWithMethodToInvoke = null;
		imageBorderButton.methodToInvoke = string.Empty;
		if(playerStatusText != null)
		{
			playerStatusText.TextRaw = string.Empty;
		}
		DisableAllStatusButtons();
		
		//checkbox
		if(addMeButton != null)
		{
			addMeButton.gameObject.SetActive(true);
			addMeButton.Text = string.Empty;
			if( checkboxUnselected != null)
			{
				checkboxUnselected.gameObject.SetActive(true);
				if(checkboxSelected != null) checkboxSelected.gameObject.SetActive(false);
			}
			else
			{
				addMeButton.SetControlState( UIButton.CONTROL_STATE.NORMAL );
			}
			
			addMeButton.scriptWithMethodToInvoke = this;
			addMeButton.methodToInvoke = "SelectFriend";
		}
		timeInviteWasSent = -1;
	}
	
	/// <summary>
	/// Does not set addMeButton's methodToInvoke. It keeps whatever an earlier state assigned,
	/// which is SelectFriend when the row was first unselected.
	/// </summary>
	protected void SetStateFacebookFriendSelected()
	{
		imageBorderButton.SetColor(colorAddMe);
		imageBorderButton.scriptWithMethodToInvoke = null;
		imageBorderButton.methodToInvoke = string.Empty;
		if(playerStatusText != null)
		{
			playerStatusText.TextRaw = string.Empty;
		}
		DisableAllStatusButtons();
		
		//checkbox
		if(addMeButton != null)
		{
			addMeButton.gameObject.SetActive(true);
			addMeButton.Text = string.Empty;
			if( checkboxSelected != null)
			{
				checkboxSelected.gameObject.SetActive(true);
				if(checkboxUnselected != null) checkboxUnselected.gameObject.SetActive(false);
			}
			else
			{
				// With no checkbox sprite, the selected look is the add-me button in its HIDDEN
				// state.
				addMeButton.SetControlState( UIButton.CONTROL_STATE.HIDDEN );
			}
		}
		timeInviteWasSent = -1;
		
		
	}
	
	/// <summary>
	/// Shows the invited text but leaves the timestamp at -1, so this invite is not timed like a
	/// match invite.
	/// </summary>
	protected void SetStateFacebookCrewInviteSent()
	{
        imageBorderButton.SetColor(colorAddMe);
		imageBorderButton.scriptWithMethodToInvoke = null;
		imageBorderButton.methodToInvoke = string.Empty;
		if(playerStatusText != null)
		{
			playerStatusText.TextRaw = Language.Get("FRIEND_STATUS_INVITED", null);
		}
		DisableAllStatusButtons();
		
		//checkbox
		if(addMeButton != null)
		{
			addMeButton.gameObject.SetActive(false);
			addMeButton.Text = string.Empty;
		}
		timeInviteWasSent = -1;
	}
    
    /// <summary>
    /// Registered on the border in Awake. Only events whose target is the border are handled: TAP
    /// starts the hover colour, RELEASE or RELEASE_OFF ends it, and PRESS goes to OnPress.
    /// </summary>
    private void InviteButtonInputDelegate(ref POINTER_INFO info)
    {
		if(info.targetObj == imageBorderButton)
		{
			if (info.evt == POINTER_INFO.INPUT_EVENT.TAP)
			{
				OnHoverStart();
			}
			else if (info.evt == POINTER_INFO.INPUT_EVENT.RELEASE ||
			info.evt == POINTER_INFO.INPUT_EVENT.RELEASE_OFF)
			{
				OnHoverStop();
			}
			else if(info.evt == POINTER_INFO.INPUT_EVENT.PRESS)
			{
				OnPress();
			}
		}
    }
	
	/// <summary>
	/// Hover applies only in the invitable and add-friend states. The specific-invite state uses
	/// the add-me hover colour and highlights addMeButton, which is not null-checked, so it must be
	/// wired.
	/// </summary>
	private void OnHoverStart()
	{
		if( (playerState == PlayerState.ONLINE_INVITABLE)||
			(playerState == PlayerState.ADD_FACEBOOK_FRIEND_GENERIC) || (playerState == PlayerState.ADD_FACEBOOK_FRIEND_SPECIFIC))
		{
			if((playerState == PlayerState.ADD_FACEBOOK_FRIEND_SPECIFIC))
			{
				imageBorderButton.SetColor(colorAddMeHover);
			}
			else
			{
				imageBorderButton.SetColor(colorOnlineInvitableHover);
			}
			
			if(playerState == PlayerState.ADD_FACEBOOK_FRIEND_SPECIFIC)
			{
				addMeButton.SetControlState(UIButton.CONTROL_STATE.HIGHLIGHTED);	
			}
		}
	}
	/// <summary>
	/// Restores the resting colour used for each of the three hover states and returns add-me to
	/// NORMAL.
	/// </summary>
	private void OnHoverStop()
	{
		if( (playerState == PlayerState.ONLINE_INVITABLE)||
			(playerState == PlayerState.ADD_FACEBOOK_FRIEND_GENERIC) || (playerState == PlayerState.ADD_FACEBOOK_FRIEND_SPECIFIC))
		{
			
			if((playerState == PlayerState.ADD_FACEBOOK_FRIEND_SPECIFIC))
			{
				imageBorderButton.SetColor(colorAddMe);
			}
			else
			{
				imageBorderButton.SetColor(colorOnlineInvitable);
			}
			if(playerState == PlayerState.ADD_FACEBOOK_FRIEND_SPECIFIC)
			{
				addMeButton.SetControlState( UIButton.CONTROL_STATE.NORMAL);
			}
		}
	}
	
	private void OnPress()
	{
		if (playerState == PlayerState.ONLINE_INVITABLE)
		{
		}
	}
	
	/// <summary>
	/// Finds the manager on the PlayerProfileData object and silently skips when it is absent. The
	/// request text comes from the localized key.
	/// </summary>
	protected void InviteSpecificFriendToPlay()
	{
		OobFacebookManager fbm = GameObject.Find("PlayerProfileData").GetComponent<OobFacebookManager>();
		if (fbm != null)
		{
			fbm.PostSpecificNewUserInvite(friend.facebookId, Language.Get("friend_invite_fbrequest", null), "invite");
		}
	}
	
	/// <summary>
	/// Toggles between the two selection states and broadcasts the friend, so listeners can track
	/// which friends are picked. Any other state is ignored.
	/// </summary>
	protected void SelectFriend()
	{
		if(playerState == PlayerState.FACEBOOK_FRIEND_UNSELECTED)
		{
			Debug.Log ("Selecting Friend: " + friend.name);
			playerState = PlayerState.FACEBOOK_FRIEND_SELECTED;
			OOB.BroadcastAll("PlayerListFriendSelected", friend);
		}
		else if(playerState == PlayerState.FACEBOOK_FRIEND_SELECTED)
		{
			Debug.Log ("Unselecting Friend: " + friend.name);
			playerState = PlayerState.FACEBOOK_FRIEND_UNSELECTED;
			OOB.BroadcastAll("PlayerListFriendUnselected", friend);
		}
	}
}
