/*
 * Shows up to eight racers in a pre-race multiplayer list. Each slot holds a racer's name, a
 * status line and a platform profile picture. Load creates the single panel from a prefab and
 * finds the race logic, and Awake caches the eight slots once, before any population.
 * PopulatePanel fills slots from the racer manager's list by position, and AddRacer and
 * RemoveRacer keep the slots current as racers join and leave, queueing in pendingAdds any racer
 * that finds no free slot. While the panel is shown, Update refreshes each occupied slot's status
 * every frame.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

// Master list of all racers. Displays to th eplayer who is in the race so far (for multiplayer).

public class oobUIPreraceNetworkPanel : UIPanel 
{
	/// <summary>
	/// Set by Load the first time it runs; later Load calls reuse this object.
	/// </summary>
	public static oobUIPreraceNetworkPanel instance = null;

	/// <summary>
	/// Racers waiting for a slot because all eight were full; the first one moves into the slot of
	/// a shown racer that is removed.
	/// </summary>
	protected List<Racer> pendingAdds = new List<Racer>();

	private bool cachedComponents = false;
	
	public static RaceLogic raceLogic = null;
	bool showing = false;

	public Texture2D defaultFacebookProfileImage;
	public Texture2D defaultSteamProfileImage;
	public Texture2D defaultGameCenterProfileImage;

	private PreRaceRacerEntry[] panelEntries;

	public static void Load( Camera camera )
	{
		// For testing, since you're likely to load first and not the real begin function
		if(instance == null)
		{
			UnityEngine.Object prefab = SystemAssets.Load("UI/UIRace/oobUIPreraceNetworkPanel");
			GameObject go = Instantiate(prefab, new Vector3(0,0,0), Quaternion.identity) as GameObject;
			go.name = "oobUIPreraceNetworkPanel";
			instance = go.GetComponent<oobUIPreraceNetworkPanel>();
		}
		
		// Refreshed on every Load, so a scene object named "Race" with a RaceLogic must exist when
		// Load is called; ShowPanel reads its scene name for the title.
		raceLogic = (GameObject.Find("Race")).GetComponent<RaceLogic>();
	}

	public void HideUI()
	{
		// Clearing the flag stops Update's per-frame status refresh.
		showing = false;
		StartTransition("Dismiss Forward");
	}

	protected void Awake()
	{
		CacheComponents();
	}

	/// <summary>
	/// Caches all of the components, this way we don't have to do it at runtime, and can be certain
	/// that we will have all of the components we need even if called by other components.
	/// </summary>
	protected void CacheComponents()
	{
		// Guards against a second call adding another PlatformProfileImage component to each slot.
		if(cachedComponents)
			return;

		// Eight slots, matching the child objects Player1 through Player8 that the loop below
		// looks up.
		panelEntries = new PreRaceRacerEntry[8];
		for(int i=0; i<panelEntries.Length; i++)
		{
			panelEntries[i] = new PreRaceRacerEntry();
		}

		// Cache all the stuff for each racer entry.
		int index = 1;
		// Child names are one-based because index starts at 1, so slot 0 reads "Player1" and slot
		// 7 reads "Player8".
		foreach(PreRaceRacerEntry racerEntry in panelEntries)
		{
			Transform playerTransform = this.transform.FindChild("Player"+index);
			racerEntry.txtName = OOB.FindComponent<SpriteText>(playerTransform.gameObject, "PlayerName");
			racerEntry.txtStatus = OOB.FindComponent<SpriteText>(playerTransform.gameObject, "RacerStatus");
			racerEntry.playerImage = playerTransform.gameObject.AddComponent<PlatformProfileImage>();
			racerEntry.playerImage.Init(OOB.FindComponent<UISpriteButton>(playerTransform.gameObject, "PlayerImage"), OOB.FindComponent<UISpriteButton>(playerTransform.gameObject, "PlayerImageSteam"), OOB.FindComponent<UISpriteButton>(playerTransform.gameObject, "PlayerImageGameCenter"));
			// The default textures are inspector fields, so they are already assigned when Awake
			// runs this.
			racerEntry.playerImage.SetDefaultImages(defaultFacebookProfileImage, defaultSteamProfileImage, defaultGameCenterProfileImage);

			index++;
		}

		cachedComponents = true;
	}

	public void Update()
	{
		if(showing)
		{
			foreach(PreRaceRacerEntry panelEntry in panelEntries)
			{
				// Empty slots are skipped; UpdateStatusText only rewrites the text when the status
				// string has changed.
				if(panelEntry.racer)
				{
					panelEntry.UpdateStatusText();
				}
			}
		}
	}



	public void PopulatePanel()
	{
		// Pending racers are dropped because the slots are rebuilt from the racer manager; racers
		// past the eighth get no slot and are not queued.
		pendingAdds.Clear();
		List<Racer> currRacers = 	RacerManager.GetInstance().racers;

		for(int i=0; i<panelEntries.Length; i++)
		{
			PreRaceRacerEntry panelEntry = panelEntries[i];

			// Slot i shows racer i; a short list or a null entry leaves that slot cleared.
			if(i < currRacers.Count && currRacers[i] != null)
			{
				panelEntry.InitFromRacer(currRacers[i]);
			}
			else
			{
				panelEntry.Clear();
			}
		}
	}

	public void ShowPanel()
	{
		// Set before populating so Update starts refreshing statuses on the next frame.
		showing = true;
		StartTransition("Bring In Forward");

		PopulatePanel();

		oobUIHUD hud = (GameObject.Find ("oobUIHUD")).GetComponent<oobUIHUD>();
		if(hud)
		{
			hud.HideRaceUI();
		}

		Transform titleTransform = this.transform.FindChild("Label_RaceName");
		if(titleTransform != null)
		{
			SpriteText titleText = titleTransform.GetComponent<SpriteText>();
			GameObject go = GameObject.Find("PlayerProfileData");
			if(go != null)
			{
				PlayerProfileData playerData = go.GetComponent<PlayerProfileData>();
				
				List<Upgrade> raceList = playerData.GetUpgradesByAssetName(raceLogic.raceSceneName);
				
				// The title comes from the first upgrade whose asset name matches the race scene;
				// "RACE" is used when the lookup returns null.
				titleText.TextRaw = raceList != null ? Language.Get(raceList[0].name) : "RACE";
			}
		}
	}

	public void ShowPanelLateJoin()
	{
		Debug.Log("ShowPanelLateJoin()");
		// Late joiners get the normal panel first, then the racer-list subtitle is replaced with
		// the joining-late text.
		ShowPanel();
		
		Transform foundTransform = this.transform.FindChild("Label_Racers");
		if(foundTransform != null)
		{
			SpriteText subTitleText = foundTransform.GetComponent<SpriteText>();
			
			if(subTitleText != null)
			{
				subTitleText.TextRaw = Language.Get("PLAYER_LIST_JOINING_LATE");
			}
		}
	}

	private void show()
	{
		print("showing pre race panel");
		ShowPanel();
	}

	private void SetTextColor (int index, int r, int g, int b)
	{

	}

	protected void RemoteRacerJoined(object racerObj)
	{
		Racer racer = (Racer)racerObj;
		AddRacer(racer);
	}
	
	protected void RacerLeft(object racerObj)
	{
		Racer racer = (Racer)racerObj;
		// The local player is never removed from the list.
		if(racer.IsLocalPlayer())
		{
			return;
		}
	
		RemoveRacer(racer);
	}

	/// <summary>
	/// All the data for one entry in the panel
	/// Status, name, user image.
	/// </summary>
	private class PreRaceRacerEntry
	{
		/// <summary>
		/// Null marks a free slot, which is what AddRacer and RemoveRacer search for.
		/// </summary>
		public Racer racer = null;

		public FacebookProfileImage image;
		public SpriteText txtName = null;
		public SpriteText txtStatus = null;

		public PlatformProfileImage playerImage = null;


		public void InitFromRacer(Racer r)
		{
			racer = r;
			if(racer)
			{
				txtName.Text = racer.Name;
				UpdateStatusText();

				// Loads the picture for the racer's platform id with temporary caching.
				playerImage.Load(r.networkId.PlatformUid, FacebookProfileImage.CachePolicy.CacheTemporary);
			}
			else
			{
				Clear();
			}
		}

		/// <summary>
		/// Resets the slot to free; InitFromRacer(null) also ends here, which is how RemoveRacer
		/// empties slots when it shifts a null up.
		/// </summary>
		public void Clear()
		{
			racer = null;
			txtName.Text = string.Empty;
			txtStatus.Text = string.Empty;
			playerImage.Hide();
		}

		public void UpdateStatusText()
		{
			string racerStatus = GetRacerStatusString(racer);
			if(txtStatus.TextRaw != racerStatus)
			{
				txtStatus.TextRaw = racerStatus;
			}
		}

		public static string GetRacerStatusString(Racer racer)
		{
			if(racer == null)
			{
				return string.Empty;
			}
			
			// Any race state from COUNTDOWN through ENABLECAR in enum order counts as racing,
			// taking precedence over ready or loading.
			if(racer.reliableSyncData.raceState >= RACESTATE.COUNTDOWN && racer.reliableSyncData.raceState <= RACESTATE.ENABLECAR )
			{
				return Language.Get("PLAYER_LIST_RACING");
			}
			
			// AI racers are always reported ready; humans show ready or loading from their synced
			// readyToRace flag.
			if(racer.IsAI())
			{
				return Language.Get("PLAYER_LIST_READY");
			}
			else
			{
				return (racer.reliableSyncData.readyToRace ? Language.Get("PLAYER_LIST_READY") : Language.Get("PLAYER_LIST_LOADING"));
			}

		}

	}


	public void AddRacer(Racer racer)
	{		
		// Removing first keeps a racer from being queued twice if it is added again.
		pendingAdds.Remove(racer);
		
		foreach(PreRaceRacerEntry pe in panelEntries)
		{
			// A racer already in a slot is left as is.
			if(racer == pe.racer)
			{
				return;
			}
		}
		
		foreach(PreRaceRacerEntry pe in panelEntries)
		{
			if(pe.racer == null)
			{
				pe.InitFromRacer(racer);
				return;
			}
		}
		
		// All eight slots are taken, so the racer waits here.
		pendingAdds.Add(racer);
	}
	
	public void RemoveRacer(Racer racer)
	{
		if(pendingAdds.Contains(racer))
		{
			pendingAdds.Remove(racer);
		}
		
		// Null entries are pruned so a null is never promoted into a slot.
		pendingAdds.RemoveAll(r => r == null);
		
		bool found = false;
		for(int i = 0;i < panelEntries.Length;i++)
		{
			// Trace with slots A, B, C and the rest empty, removing B with nothing pending: at i=1
			// slot 1 takes C, at i=2 slot 2 takes slot 3's null and clears, and so on until slot 7
			// is cleared. With a racer pending, it takes the removed racer's slot directly and the
			// loop stops without shifting.
			if(!found && racer == panelEntries[i].racer)
			{
				found = true;
				if(pendingAdds.Count > 0)
				{
					Logger.AddMessage("Adding pending racer: "+pendingAdds[0].Name);
					panelEntries[i].InitFromRacer(pendingAdds[0]);
					pendingAdds.Remove(pendingAdds[0]);
					break;
				}
			}
			if(found)
			{
				if(i + 1 < panelEntries.Length)
				{
					panelEntries[i].InitFromRacer(panelEntries[i+1].racer);
				}
				else
				{
					panelEntries[i].Clear();
				}
			}
		}
		
		if(!found) 
		{
			Debug.LogError("Remove racer: "+racer.Name+" not found!");
		}
	}
	
	/// <summary>
	/// Checks only the eight slots, not racers waiting in pendingAdds.
	/// </summary>
	public bool ContainsRacer(Racer racer)
	{
		for(int i = 0;i < panelEntries.Length;i++)
		{
			if(racer == panelEntries[i].racer)
			{
				return true;
			}
		}
		return false;
	}
}
