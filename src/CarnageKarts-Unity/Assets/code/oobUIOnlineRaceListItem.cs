/*
 * Shows one online race in a race list and adds a details view that fills in the race's title,
 * description, player count and up to as many friends as there are image slots. Setting
 * requiresFullGame also locks the item and resets its poster.
 */
using UnityEngine;
using System.Collections.Generic;

public class oobUIOnlineRaceListItem : oobUIRacelistItem
{
	// Data for detailed view...
	public string detailsTitle;
	public string detailsDescription;
	public string detailsTotalPlayers;

	public List<PlayerFacebookFriend> detailsFriends = new List<PlayerFacebookFriend>();
	
	// Widgets
	public SpriteText raceTotalPlayersText;	
	public PlatformProfileImage[] friendImages;
	public SpriteText[] friendNames;	
	public GameObject joinMatchDetails;
	
	protected bool _requiresFullGame = false;

	public bool requiresFullGame
	{
		get
		{
			return _requiresFullGame;
		}
		set
		{
			_requiresFullGame = value;
			// Locks the list item as well and returns the poster to its normal view, so the lock
			// shows at once.
			locked = value;
			ReturnPosterToNormalView();
		}
	}
	
	protected override void Awake()
	{
		base.Awake();
		
		if (detailsButton != null)
		{
			// The buttons call these handlers by method name, so renaming DetailsClicked or
			// DetailsReturnClicked breaks the buttons without any compile error.
			detailsButton.methodToInvoke = "DetailsClicked";		
			detailsButton.scriptWithMethodToInvoke = this;
		}
		
		if (detailsReturnButton != null)
		{
			detailsReturnButton.methodToInvoke = "DetailsReturnClicked";		
			detailsReturnButton.scriptWithMethodToInvoke = this;
		}
	}	
		
	protected override void DetailsClicked()
	{
		// The details open only while no other item in the parent list is expanded.
		if(parentRacelist.itemIsExpanded == false)
		{
			base.DetailsClicked();
		
			raceNameText.TextRaw = detailsTitle;
		    raceDescriptionText.TextRaw = detailsDescription;
			
			raceTotalPlayersText.TextRaw = detailsTotalPlayers;	
			
			// The join-match panel shows only when Data holds a oobUIFriendsMatchRaceInfo.
			bool isFriendsMatch = (Data as oobUIFriendsMatchRaceInfo) != null;										
			joinMatchDetails.SetActive(isFriendsMatch);
			
			int i;
			// detailsFriends must not be longer than friendImages, and friendNames must be at
			// least as long as friendImages. For example, with 2 friends and 4 slots, slots 0 and
			// 1 are filled and slots 2 and 3 are hidden.
			for (i = 0; i < detailsFriends.Count; i++)
			{
				friendImages[i].gameObject.SetActive(true);
				friendImages[i].Load(detailsFriends[i].facebookId, FacebookProfileImage.CachePolicy.CachePermanent);
		
				friendNames[i].gameObject.SetActive(true);
				friendNames[i].TextRaw = detailsFriends[i].name;									
			}
			for (; i < friendImages.Length; i++)
			{
				friendImages[i].gameObject.SetActive(false);
				friendNames[i].gameObject.SetActive(false);
			}					
		}
	}
	
	public override void DetailsReturnClicked()
	{
		base.DetailsReturnClicked();			
	}
	
	protected override void OnEnable()
	{
		base.OnEnable();
	}
	
	public override bool RequiresFullGame()
	{
    	return requiresFullGame;
	}

}
