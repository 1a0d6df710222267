/*
 * Fills a horizontal race list from the player profile and tracks which race is selected, so the
 * play button can start it. PopulateAndBringInForward clears the list, takes the PlayerProfileData
 * component from the scene, optionally plays the bring-in transition, and starts a coroutine that
 * adds one race item per frame. As it adds items, the coroutine sets lock and goal states, then
 * re-enables scrolling and selects either the race the profile asks for or the first race. The
 * previous and next series handlers rebuild the list for a neighbouring unlocked series. They
 * dereference pData and the selected race, so a populate call must have run and selected a race
 * first. A hover delegate shows and hides one shared tooltip.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class oobUISinglePlayerPanel : UIPanel
{
    /// <summary>
    /// When true, the tutorial race list is requested, and this takes precedence over challenge
    /// mode.
    /// </summary>
    public bool tutorialList = false;
	/// <summary>
	/// Kept from the last populate call so that NewRacesAvailable rebuilds the list in the same
	/// mode.
	/// </summary>
	private bool challengeMode = false;

    private UIButton lockedButton = null;
    
    /// <summary>
    /// Cached on the first populate call that finds the PlayerProfileData object, and never reset
    /// after that.
    /// </summary>
    private PlayerProfileData pData = null;
    
    // tooltips
    public UIButton toolTip;
	
	/// <summary>
	/// Indexed directly by vehicle id, so it needs an entry for every vehicle id the player can
	/// have.
	/// </summary>
	public Texture2D[] vehicleBadges = null;
	
	/// <summary>
	/// lightBlue tints goals that are neither purchased nor the race's first goal; darkBlue tints
	/// purchased goals and the first goal.
	/// </summary>
	public Color lightBlue;
	public Color darkBlue;
    
    /// <summary>
    /// Asset name of the selected race, used by RaceSelected to detect a real change of race.
    /// </summary>
    protected string currentRace;
    /// <summary>
    /// Read by PlayButtonPressed and by both series handlers.
    /// </summary>
    protected oobUISinglePlayerRaceInfo selectedRaceItem = null;
    protected oobUIHorizontalRaceList raceSelectList = null;
    protected UIPanel raceInfoPanel = null;
    protected SpriteText raceNameText = null;
    protected SpriteText seriesNameText = null;
    protected SpriteText raceDescriptionText = null;
    protected SpriteText goalCount = null;
    protected SpriteText lockedText = null;
         
    /// <summary>
    /// Container whose children are the list items that ScrollListToSeries scans; it is found
    /// lazily.
    /// </summary>
    private Transform raceMover = null;
    
    private RaceConfig raceOneConfig;
    
    private oobUIRacelistItem firstRace;
    
    
    /// <summary>
    /// Resolves child UI references once. If RaceInfoPanel is absent, the race texts and raceMover
    /// stay null here.
    /// </summary>
    private void Awake() {
        raceSelectList = gameObject.GetComponentInChildren<oobUIHorizontalRaceList>();
        Transform raceInfoPanelTransform = gameObject.transform.Find("RaceInfoPanel");
        if (raceInfoPanelTransform) {
            raceInfoPanel = raceInfoPanelTransform.GetComponent<UIPanel>();
        } else {
            raceInfoPanel = null;
        }
        
        if (raceInfoPanel) {
		
			// "Text_RaceName" is tried first and "RaceName" second, so either child name works.
			Transform text = raceInfoPanel.transform.Find("Text_RaceName");
			if(text) {
            	raceNameText = text.gameObject.GetComponent<SpriteText>();
			}
			else {
				Transform text2 = raceInfoPanel.transform.Find("RaceName");
				if(text2) {
					raceNameText = text2.gameObject.GetComponent<SpriteText>();
				}
			}
            
            Transform text4 = raceInfoPanel.transform.Find("RaceDescription");
            if(text4) {
				raceDescriptionText = text4.GetComponent<SpriteText>();
			}
			
			// Here the mover is looked up only when the info panel exists; the series handlers
			// look it up again before they use it.
			GetRaceMover();
        }
    } // Awake()
    
    private void GetRaceMover() {
        if (raceMover == null) {
            raceMover = gameObject.transform.Find("RaceSelect/ScrollList/Mover");
        }
    }
    
    /// <summary>
    /// Shows exactly one of the destroyer, trickster and speedster badge icons, chosen by the goal
    /// type of the current vehicle and textured with that vehicle's badge. Any goal type other than
    /// destroyer or trickster falls through to speedster.
    /// </summary>
    private void ChangeBadgeImage() {
		if(pData == null) return;
    	int vehicleId = pData.CurrentPlayer.GetCurrentVehicleId();
    	eUpgradeType goalType = pData.GetGoalTypeByVehicleID(vehicleId);
    
    	Transform destroyerTransform = raceInfoPanel.transform.Find("Icon_BadgeDestroyer");
    	
		// Only the destroyer icon is null-checked, so a panel that has it must also contain the
		// other two icons.
		if (destroyerTransform == null) {
			return;
		}

    	Transform tricksterTransform = raceInfoPanel.transform.Find("Icon_BadgeTrickster");
    	Transform speedsterTransform = raceInfoPanel.transform.Find("Icon_BadgeSpeedster");

    	SimpleSprite destroyerImage = destroyerTransform.GetComponent<SimpleSprite>();	
    	SimpleSprite tricksterImage = tricksterTransform.GetComponent<SimpleSprite>();	
    	SimpleSprite speedsterImage = speedsterTransform.GetComponent<SimpleSprite>();	

        Texture2D tex = vehicleBadges[vehicleId];

		if (goalType == eUpgradeType.GOAL_DESTROYER) {
			destroyerImage.SetTexture(vehicleBadges[vehicleId]);
			// Sizes the sprite from the badge texture; a 64x64 badge, for example, gives Setup(64,
			// 64, (0, 63), (64, 63)).
			destroyerImage.Setup(tex.width, tex.height, new Vector2(0, tex.height - 1), new Vector2(tex.width, tex.height - 1));			
					
			destroyerImage.Hide(false);
			tricksterImage.Hide(true);
			speedsterImage.Hide(true);
		} else if (goalType == eUpgradeType.GOAL_TRICKSTER) {
			tricksterImage.SetTexture(vehicleBadges[vehicleId]);
			tricksterImage.Setup(tex.width, tex.height, new Vector2(0, tex.height - 1), new Vector2(tex.width, tex.height - 1));			

			destroyerImage.Hide(true);
			tricksterImage.Hide(false);
			speedsterImage.Hide(true);
		} else {
			speedsterImage.SetTexture(vehicleBadges[vehicleId]);
			speedsterImage.Setup(tex.width, tex.height, new Vector2(0, tex.height - 1), new Vector2(tex.width, tex.height - 1));			

			destroyerImage.Hide(true);
			tricksterImage.Hide(true);
			speedsterImage.Hide(false);
		}
    }
    
    /// <summary>
    /// Asks the profile for the unlocked series before the selected race. If there is one, rebuilds
    /// the list for it and selects its matching race; a null series leaves the list unchanged.
    /// </summary>
    public void PrevSeriesClicked() {
		// Makes sure raceMover is set before ScrollListToSeries walks its children.
		GetRaceMover();
		
		Upgrade series = pData.FindUnlockedPrevSeries(selectedRaceItem.race.id);
		if (series != null) {
			CreateRaceListForSeries(series);
			ScrollListToSeries(series);
		}
	}
    
    public void NextSeriesClicked() {
		GetRaceMover();
		Upgrade series = pData.FindUnlockedNextSeries(selectedRaceItem.race.id);
		if (series != null) {
			CreateRaceListForSeries(series);
			ScrollListToSeries(series);
		}
	}
	
	/// <summary>
	/// Takes the first RACE_V2 upgrade whose prerequisite is the given series, then selects each
	/// mover child whose race upgrade id equals it, both in this panel and in the list.
	/// </summary>
	private void ScrollListToSeries(Upgrade series) {
		
		if (series == null) {
			return;
		}

		List<Upgrade> raceUpgrades = pData.GetUpgradesByType(eUpgradeType.RACE_V2);
		Upgrade series2 = null;
		
		// The break keeps only the first matching race upgrade.
		foreach (Upgrade d in raceUpgrades) {
			if (d.prerequisiteId == series.id) {
				series2 = d;
				break;
			}
		}
		
		int count = raceMover.GetChildCount();
		Transform obj;
	
		for (int i=0; i<count; i++) {
			obj = raceMover.transform.GetChild(i);
			
			if (obj != null) {
				oobUIRacelistItem item = obj.GetComponent<oobUIRacelistItem>();
				if (item.Data.GetRaceUpgradeId() == series2.id)
				{
					RaceSelected(item);
					raceSelectList.RaceSelectedNew(item);
				}
			}
		}	
	}
    
    /// <summary>
    /// Clears the list and adds every race of the series in a single frame, with no lock or goal
    /// states. The first added item is selected in the list; if either scene object is missing, the
    /// list stays empty and RaceSelectedNew receives null.
    /// </summary>
    private void CreateRaceListForSeries(Upgrade series) {
        raceSelectList.ClearRaceList();

		oobUIRacelistItem firstListedRace = null;
		
		// Only the existence of this object is checked; the profile itself comes from the cached
		// pData.
		GameObject pDataObject = GameObject.Find("PlayerProfileData");
		GameObject garage = GameObject.Find("RaceTextureArray");

		if (pDataObject != null && garage != null) {
			RaceTextureArray raceTextureArray = garage.GetComponent<RaceTextureArray>();
			List<oobUISinglePlayerRaceInfo> raceInfoList = pData.GenerateSinglePlayerRaceListForSeries(series);
			
			if (raceInfoList != null) {
				foreach (oobUISinglePlayerRaceInfo raceInfo in raceInfoList) {
					
					// A race with asset name "X" looks up "UI_oob_Race_X"; a missing texture falls
					// back to the tutorial preview.
					Texture2D previewImage = raceTextureArray.GetTexture("UI_oob_Race_" + raceInfo.race.assetName);
					oobUIRacelistItem newListItem;
				
					if (previewImage != null) {
						newListItem = raceSelectList.AddRace(raceInfo, previewImage, null);
					} else {
						newListItem = raceSelectList.AddRace(raceInfo, raceTextureArray.GetTexture("UI_oob_Race_Tutorial_race_1"), null);
					}
					
					if (firstListedRace == null) {
						firstListedRace = newListItem;
					}
				}
			}
		}

		raceSelectList.RaceSelectedNew(firstListedRace);
	}
    
    /// <summary>
    /// Main entry point: rebuilds the list in the requested mode and, when bringIn is true, plays
    /// the bring-in transition.
    /// </summary>
    public virtual void PopulateAndBringInForward(bool isChallenge = false, bool bringIn = true) {
    
		raceSelectList.ClearRaceList();
		
		challengeMode = isChallenge;
		GameObject pDataObject = GameObject.Find("PlayerProfileData");
		
        // Without PlayerProfileData the list stays cleared and no transition runs, but the tooltip
        // is still closed and placement still happens.
        if (pDataObject != null) {			
			if (pData == null) {
				pData = pDataObject.GetComponent<PlayerProfileData>();
			}
			int goalsCompleted = pData.CountGoalsCompleted();
			if (goalCount) {
				goalCount.Text = goalsCompleted.ToString();
			}		
            List<oobUISinglePlayerRaceInfo> raceInfoList = null;

            // Challenge mode and normal mode request the same non-tutorial list; isChallenge only
            // changes FillInRaceListItems, which then skips filling in goals.
            if (tutorialList) {
				raceInfoList = pData.GenerateSinglePlayerRaceList(tutorialList);
			}
            else if (isChallenge) {
				raceInfoList = pData.GenerateSinglePlayerRaceList(false);
			}
			else {
				raceInfoList = pData.GenerateSinglePlayerRaceList(false);
			}
            
            // Scrolling is turned off and the item kept expanded while the coroutine fills the
            // list; both are restored once at least one race has been added.
            raceSelectList.DisableTouchScroll();
            raceSelectList.itemIsExpanded = true;

            if (bringIn) {
            	StartTransition(UIPanelManager.SHOW_MODE.BringInForward);
			}

			// Cleared so that the coroutine treats its first added item as the initial selection.
			firstRace = null;
            
            if (raceInfoList != null) {
				StartCoroutine(FillInRaceListItems(raceInfoList, isChallenge));
			}
        }
		
		CloseToolTip();
		
		OOB.SetCameraToAllChildren(gameObject, oobUICamera.Instance.camera);
		GetComponent<EZScreenPlacement>().PositionOnScreenRecursively();
    }

	/// <summary>
	/// Adds one race per frame because of the yield, so N races take N frames. It accepts the
	/// texture array object under either its plain name or its "(Clone)" name.
	/// </summary>
	private IEnumerator FillInRaceListItems(List<oobUISinglePlayerRaceInfo> raceInfoList, bool isChallenge = false) {		
		GameObject garage = GameObject.Find("RaceTextureArray");
		if(garage == null) {
			garage = GameObject.Find("RaceTextureArray(Clone)");
		}
		if (garage != null) {
			oobUIRacelistItem raceToGoTo = null;
			RaceTextureArray raceTextureArray = garage.GetComponent<RaceTextureArray>();
			
			foreach (oobUISinglePlayerRaceInfo raceInfo in raceInfoList) {
				Texture2D previewImage = raceTextureArray.GetTexture("UI_oob_Race_" + raceInfo.race.assetName);
				oobUIRacelistItem newListItem;

				if (previewImage != null) {
					newListItem = raceSelectList.AddRace(raceInfo, previewImage, null);
				} else {
					newListItem = raceSelectList.AddRace(raceInfo, raceTextureArray.GetTexture("UI_oob_Race_Tutorial_race_1"), null);
				}

				// An item that is otherwise unlocked is locked when the race has rfg set, the
				// player lacks the full game, and the race either has no invite cost or costs more
				// than the last crew unlock count. For example, cost 5 with count 3 locks the
				// item, while count 5 leaves it open with goals shown.
				if (!newListItem.locked) {
					if (raceInfo.race.rfg && !pData.CurrentPlayer.GetHasFullGame() &&
						(!raceInfo.race.HasInviteCost || raceInfo.race.inviteCost > pData.GetLastCrewUnlockCount())) {
						newListItem.locked = true;
						newListItem.FillInLockedNumber(raceInfo);
					} else if (!isChallenge) {
						newListItem.FillInRaceGoals(raceInfo);
					}
				} else {
					newListItem.FillInLockedNumber(raceInfo);
				}				
				
				// Remembers the item the profile asked to show; if several match, the last one
				// wins.
				if (raceInfo.GetRaceUpgradeId() == pData.idOfRaceToShowInRaceList) {
					raceToGoTo = newListItem;
				}
				
				// The first item is selected at once, so selectedRaceItem is valid while the
				// remaining items load.
				if (firstRace == null) {
					firstRace = newListItem;
					RaceSelected(firstRace);
				}
				
				yield return null;
			}					
			
			// so race list only shows activated again when there's at least one race in list (so check if firstRace is set)
			if (firstRace != null) {
				// Falls back to the first race when the requested race is not in the list.
				if (raceToGoTo == null) {
					raceToGoTo = firstRace;
				}
				raceSelectList.EnableTouchScroll();
				raceSelectList.itemIsExpanded = false;
				raceSelectList.RaceSelectedNew(raceToGoTo);
				RaceSelected(raceToGoTo);
			}
		}
	}
        
    private void RaceDeselected(oobUIRacelistItem deselectedItem) {
        RaceSelected(null);
    }
        
	/// <summary>
	/// Places the tooltip at the button's screen position, 60 units higher, and shows the button's
	/// SimpleHoverButton description in the tooltip's first child SpriteText.
	/// </summary>
	public void OpenToolTipAtPosition(GameObject button)	{
		EZScreenPlacement buttonScreenPlacement = button.GetComponent<EZScreenPlacement>();		
		EZScreenPlacement tipScreenPlacement = toolTip.gameObject.GetComponent<EZScreenPlacement>();
		
		tipScreenPlacement.screenPos.x = buttonScreenPlacement.screenPos.x;
		tipScreenPlacement.screenPos.y = buttonScreenPlacement.screenPos.y + 60; // +60 centers with the icon
		
		tipScreenPlacement.PositionOnScreen(tipScreenPlacement.screenPos);
	    tipScreenPlacement.relativeObject = buttonScreenPlacement.relativeObject;
	    
		toolTip.Hide(false);
		toolTip.enabled = true;
		
		toolTip.transform.GetChild(0).GetComponent<SpriteText>().TextRaw = button.GetComponent<SimpleHoverButton>().description;
	}
	
	public void CloseToolTip() {
		if (toolTip != null) {		
			toolTip.Hide(true);
			toolTip.enabled = false;
		}
	}
	
	/// <summary>
	/// MOVE reopens and repositions the tooltip on every move; MOVE_OFF, TAP, RELEASE and
	/// RELEASE_OFF close it, and other events leave it as it is.
	/// </summary>
	public void HoverDelegate(ref POINTER_INFO ptr)	{   
		GameObject button = (GameObject) ptr.targetObj.gameObject;
		
	    if (ptr.evt == POINTER_INFO.INPUT_EVENT.MOVE) {
			OpenToolTipAtPosition(button);
	    }
        else if (ptr.evt == POINTER_INFO.INPUT_EVENT.MOVE_OFF ||
				 ptr.evt == POINTER_INFO.INPUT_EVENT.TAP ||
				 ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE_OFF ||
				 ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE) {
			CloseToolTip();
        }
	}
	
	/// <summary>
	/// Acts only when the goal appears among unlocked upgrades, otherwise the button is left
	/// untouched. A purchased goal shows the child check mark in green on dark blue; otherwise the
	/// check is hidden and the button is dark blue for the race's first goal and light blue for any
	/// other.
	/// </summary>
	private void SetButtonColorForGoal(oobUISinglePlayerRaceInfo raceInfo, Upgrade g, UIButton b) {
		UnlockedUpgrade unlockedGoal = pData.FindInUnlockedUpgrades(g.id);
		if (unlockedGoal != null) {
			UIButton goalDone = (UIButton)b.transform.GetChild(0).GetComponent<UIButton>();
			if (unlockedGoal.isPurchased) {
				goalDone.Hide(false);
				goalDone.enabled = true;
				goalDone.SetColor(Color.green);
				b.SetColor(darkBlue);
			} else {
				goalDone.Hide(true);
				goalDone.enabled = false;
				goalDone.SetColor(Color.white);
				
				if (raceInfo.goals[0] != null && g.id == raceInfo.goals[0].id) {
					b.SetColor(darkBlue);
				} else {
					b.SetColor(lightBlue);
				}
			}
		}
	}
    
    /// <summary>
    /// Writes into the item's own text fields, not into the panel's raceNameText and
    /// raceDescriptionText.
    /// </summary>
    private void FillInRaceDescriptions(oobUIRacelistItem selectedItem) {
		oobUISinglePlayerRaceInfo raceInfo = (oobUISinglePlayerRaceInfo) selectedItem.Data;
		
		if (selectedItem.raceNameText != null) {
			selectedItem.raceNameText.Text = raceInfo.race.name;
		}
		
		if (selectedItem.raceDescriptionText != null) {
			selectedItem.raceDescriptionText.Text = raceInfo.race.description;
		}
    }
    
    /// <summary>
    /// Replaces the selection only when the asset name differs, so choosing another item with the
    /// same asset name keeps the earlier race info; null clears both fields.
    /// </summary>
    private void RaceSelected(oobUIRacelistItem selectedItem) {
		if (selectedItem != null) {
			oobUISinglePlayerRaceInfo raceInfo = (oobUISinglePlayerRaceInfo) selectedItem.Data;
			string raceName = raceInfo.race.assetName;
			if (currentRace == null || !currentRace.Equals(raceName)) {
				currentRace = raceName;
				selectedRaceItem = raceInfo;
			}
		} else {
			currentRace = null;
			selectedRaceItem = null;
		}
    }
    
	/// <summary>
	/// Sets the localized goal text, clears both texts for a completed goal whose description
	/// starts with "Gold", and clears both texts when goal is null.
	/// </summary>
	private void UpdateGoalText(SpriteText name, SpriteText description, Upgrade goal, bool completed, int goalIndex) {
		if (name != null) {
			if (goal != null) {				
				name.Text = oobUIGoalTracker.LocalizeGoalDescription(goal);
				if (description != null && completed) {
					if (goal.description.StartsWith("Gold")) {
						name.Text = string.Empty;
						description.Text = string.Empty;
					}
				}
			} else {
				name.Text = string.Empty;
				description.Text = string.Empty;
			}
		}
	}

    public void FillInPersonalBest(LeaderboardData.LeaderboardTimeList leaderboardTimeList, object data)
    {
        if (leaderboardTimeList != null && leaderboardTimeList.times.Length > 0)
        {
        }
    }
    
    /// <summary>
    /// Starts a race only when one is selected and its asset name is not null.
    /// </summary>
    public virtual void PlayButtonPressed() {
		if (selectedRaceItem != null) {
			string raceAssetName = selectedRaceItem.GetRaceAssetName();
			if (raceAssetName != null) {
				SinglePlayer.StartSinglePlayerRaceByRaceInfo(selectedRaceItem);
			}
		}
    }
    
    /// <summary>
    /// Rebuilds the list in the last used mode without replaying the bring-in transition.
    /// </summary>
    private void NewRacesAvailable() {
		PopulateAndBringInForward(challengeMode, false);
    }
} // class oobUISinglePlayerPanel
