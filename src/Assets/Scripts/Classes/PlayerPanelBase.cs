using UnityEngine;
using EZReplay;

public abstract class PlayerPanelBase : MonoBehaviour
{
    public enum PlayerState
    {
        UNDEFINED=0, //no inits
        OFFLINE=1,  //has been inits and is offline
        OFFLINE_INVITABLE=2, //has been inits to be an invitable
        ONLINE_NOT_INVITABLE=3, //initsed into a game
        ONLINE_INVITABLE=4,
        OFFLINE_INVITED=5, //has been inits and is offline
        ONLINE_INVITED=6, //currently invited to a game
        ONLINE_IN_MATCH=7, //in this match
		
        ADD_FACEBOOK_FRIEND_GENERIC, //generic shaded add friend
        ADD_FACEBOOK_FRIEND_SPECIFIC, //specific friend
        FACEBOOK_FRIEND_UNSELECTED,   //specific friend that is not selected
        FACEBOOK_FRIEND_SELECTED,     //specific friend that is selected
        FACEBOOK_CREW_INVITE_SENT,   //specific friend that has been invited
        FACEBOOK_CREW_INVITABLE,     //specific friend that can be invited to the crew
    };

    public double timeInviteWasSent=-1;
 	public static double minSecondsBetweenInvites=30;
    

    private PlayerFacebookFriend _friend;
    public PlayerFacebookFriend friend { get{ return _friend; } set { _friend = value;} }
    public bool inGame { get; protected set; }
    protected PlayerState _playerState;
    protected virtual void SetPlayerState(PlayerState newState) { _playerState = newState;}
    protected virtual PlayerState GetPlayerState() { return _playerState; }
    public PlayerState playerState { get{ return GetPlayerState();} set { SetPlayerState(value); } }
	
	public bool IsOnline()
	{
		return IsOnlineState(playerState);
	}
	
	//update the online status pulled from the friend record
	//note that this should be called pretty regularly as long as the online panels are open
	public PlayerState RefreshOnlineStatus()
	{
		//careful here; maybe these two states should be separated
		//but they never need to be switched out of dynamically
		if (playerState == PlayerState.ADD_FACEBOOK_FRIEND_GENERIC || 
			playerState == PlayerState.ADD_FACEBOOK_FRIEND_SPECIFIC ||
			playerState == PlayerState.FACEBOOK_FRIEND_SELECTED || 
			playerState == PlayerState.FACEBOOK_FRIEND_UNSELECTED ||
            playerState == PlayerState.FACEBOOK_CREW_INVITE_SENT ||
            playerState == PlayerState.FACEBOOK_CREW_INVITABLE) { 
			//nothing;
		} else if (friend == null) {
			playerState = PlayerState.UNDEFINED;
		} else if (!PlayerProfileData.canInviteOfflineFriends) {
			if ( friend.IsInGame() || friend.IsOnline() ) {
				if ( !NetworkManager.IsConnected() || NetworkManager.Instance.matchType != NetworkManager.eMatchType.FriendsMatch ) {
					playerState = PlayerState.ONLINE_NOT_INVITABLE;
				} else {
					Racer raceData = RacerManager.GetInstance().GetRacerByFacebookId(friend.facebookId);
					if (raceData != null) {
						playerState = PlayerState.ONLINE_IN_MATCH;
					} else {
						if ( playerState == PlayerState.ONLINE_INVITED) {
							if ( !InvitePending() ) {
								print("Invite expired -- returning to 'invitable' state for " + friend.name);
								playerState = PlayerState.ONLINE_INVITABLE;
							}
						} else {
							playerState = PlayerState.ONLINE_INVITABLE;
						}
					}
				}
			} else {
				playerState = PlayerState.OFFLINE;
			}

		} else { //friend can be invited!
			Racer racePlayerData = RacerManager.GetInstance().GetRacerByFacebookId(friend.facebookId);
			if( racePlayerData != null ) // player is in the race and has already derez'd
			{
				playerState = PlayerState.ONLINE_IN_MATCH;
			} else { // friend is online, and can receive an invitation
				bool friendsMatch = NetworkManager.IsServer() && NetworkManager.Instance.matchType == NetworkManager.eMatchType.FriendsMatch;
				if (!friendsMatch) {
					if( friend.IsInGame() ) {
						playerState = PlayerState.ONLINE_NOT_INVITABLE;
					} else {
						playerState = PlayerState.OFFLINE;
					}
				} else { //we can invite this friend!
					PlayerState requestedState;
					if(friend.IsInGame()) {
						requestedState = PlayerState.ONLINE_INVITABLE;
					} else if( (OOB.IsGameCenterId(friend.facebookId)) || (OOB.IsSteamId(friend.facebookId) && PlayerProfileData.steam )) { 
						requestedState = PlayerState.OFFLINE_INVITABLE;
					} else { //other types of id
						requestedState = PlayerState.OFFLINE;
					}
					if ( playerState == PlayerState.ONLINE_INVITED || playerState == PlayerState.OFFLINE_INVITED) {
						if ( !InvitePending() ) {
							print("Invite expired for " + friend.name);
							playerState = requestedState;
						}
					} else {
						playerState = requestedState;
					}
				}
			}
		}
		return playerState;
	}
	
	public bool isCrewMember { get; set; }
	
	public virtual bool InvitePending() 
	{
		return ( (playerState == PlayerState.ONLINE_INVITED || playerState == PlayerState.OFFLINE_INVITED) 
		 && Time.realtimeSinceStartup - timeInviteWasSent < minSecondsBetweenInvites);
	}
	
	protected bool IsOnlineState(PlayerState state)
	{
		return state == PlayerState.ONLINE_INVITABLE ||
				state == PlayerState.ONLINE_INVITED ||
				state == PlayerState.ONLINE_IN_MATCH ||
				state == PlayerState.ONLINE_NOT_INVITABLE;
	}
    protected bool StateHasSendInviteButton(PlayerState s) 
	{
		switch (s)
		{
		case PlayerState.UNDEFINED:
			return false;
		case PlayerState.OFFLINE:
			return false;
		case PlayerState.OFFLINE_INVITABLE:
			return true;		
		case PlayerState.OFFLINE_INVITED:
			return true;		
		case PlayerState.ONLINE_INVITABLE:
			return true;		
		case PlayerState.ONLINE_INVITED:
			return true;		
		case PlayerState.ONLINE_IN_MATCH:
			return false;
		case PlayerState.ONLINE_NOT_INVITABLE:
			return false;
		
		case PlayerState.ADD_FACEBOOK_FRIEND_GENERIC:
			return false;
		case PlayerState.ADD_FACEBOOK_FRIEND_SPECIFIC:
			return false;
		case PlayerState.FACEBOOK_FRIEND_UNSELECTED:
			return false;
		case PlayerState.FACEBOOK_FRIEND_SELECTED:
			return false;
		case PlayerState.FACEBOOK_CREW_INVITE_SENT:
            return false;
		}
        Debug.LogWarning("Unhandled PlayerState: " + s);
        return false;
	}

    public void CopyState(PlayerPanelBase other)
    {
        this.friend = other.friend;
        this.isCrewMember = other.isCrewMember;
        this.playerState = other.playerState;
        this.timeInviteWasSent = other.timeInviteWasSent;
        this.inGame = other.inGame;
    }
}
