/*
 * Runs a popup that sells in-game cash for real currency, converts cash into coins and shows the
 * race-ticket count. Awake builds one row per configured offer by reusing or cloning a template
 * line, and points each row back to BuyCashButtonPressed or ConvertCashButtonPressed with its
 * index. OnEnable fills those rows once profile data is ready. Show pauses a non-network race,
 * sets the texts and can start a two-step first-time ticket message that keeps buy buttons
 * disabled until PressNext has run twice. CloseBox undoes the pause and dismisses the panel, which
 * stays in the scene so GetInstance can find it again.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(UIPanel))]
public class garsavelUIPurchaseCashPopup : MonoBehaviour 
{
	private UIButton blocker;
	private PlayerProfileData playerProfileData;
	private int amountCashToConvert;
	private oobUIPopup confirmPopup;
	public CashOffer[] cashOffers;
	public ConvertOffer[] convertOffers;
	private garsavelUIPurchaseCashPopupLine[] cashOfferGuiAmounts;
	private garsavelUIPurchaseCashPopupLine[] convertOfferGuiAmounts;
	private oobUIRaceTicketCounter ticketCounter;
	public GameObject cancelGO;
	private bool shownSecondMessage = false;
	private bool shiftedForLike = false;
	
	/// <summary>
	/// Finds the popup under a scene object named garsavelUIBuyRaceTicketsParent, or creates that
	/// parent and instantiates the prefab under it, so later calls reuse the same instance.
	/// </summary>
	public static garsavelUIPurchaseCashPopup GetInstance()
	{
		GameObject sceneGO = GameObject.Find("garsavelUIBuyRaceTicketsParent");
		garsavelUIPurchaseCashPopup retInstance = null;
		
		if(sceneGO)
		{
			retInstance = OOB.FindComponent<garsavelUIPurchaseCashPopup>(sceneGO, null);
		}
		else
		{
			sceneGO = new GameObject("garsavelUIBuyRaceTicketsParent");
			GameObject instGO = Instantiate(SystemAssets.Load("UI/Common/garsavelUIBuyRaceTickets")) as GameObject;
			if(instGO && retInstance == null)
			{
				instGO.transform.parent = sceneGO.transform;
				retInstance = instGO.GetComponent<garsavelUIPurchaseCashPopup>();
			}
		}
		
		return retInstance;
	}
	
	public void Show(bool outOfTickets)
	{
		// Scales the blocker to the full screen size so it covers everything behind the popup.
		if (blocker != null) 
		{
			blocker.transform.localScale = new Vector3(Screen.width, Screen.height, 1f);
		}

		//put camera on UI components
		Camera sceneCamera = GameObject.Find("oobUICamera").GetComponent<Camera>();
		Component[] colEZScreenPlacement = base.GetComponentsInChildren(typeof(EZScreenPlacement), true);
		
		foreach(EZScreenPlacement currScreenPlacement in colEZScreenPlacement)
		{
			currScreenPlacement.renderCamera = sceneCamera;
		}
		
		UIPanel panelRef = this.GetComponent<UIPanel>();
		panelRef.StartTransition(UIPanelManager.SHOW_MODE.BringInForward);


		GameObject arrow = gameObject.transform.Find("MostPopularArrow").gameObject;
		if (arrow)
		{
			UIPanel panel = arrow.GetComponent<UIPanel>();
			panel.BringIn();
			SpriteText text = arrow.GetComponentInChildren<SpriteText>();
			if (text)
			{
				text.Text = "MOST_POPULAR";
			}
		}

		arrow = gameObject.transform.Find("BestOfferArrow").gameObject;
		if (arrow)
		{
			UIPanel panel = arrow.GetComponent<UIPanel>();
			panel.BringIn();
			SpriteText text = arrow.GetComponentInChildren<SpriteText>();
			if (text)
			{
				text.Text = "BEST_OFFER";
			}
		}

		GameObject desc = gameObject.transform.Find("TabManager/CashPanel/TopDesc").gameObject;
		SpriteText spriteDesc = null;
		if (desc)
		{
			spriteDesc = desc.GetComponent<SpriteText>();
		}

		if (outOfTickets)
		{
			if (spriteDesc)
			{
				spriteDesc.Text = "BUY_TICKETS_NO_MORE"; 
			}
		}
		else
		{
			if (spriteDesc)
			{
				spriteDesc.Text = "BUY_TICKETS_GET_MORE";
			}
		}
		
		HandleOptionsBarOpen();

		if(oobUIHUD.Instance)
		{
			oobUIHUD.Instance.HideRaceUI();
		}
		
		// Start may not have run yet when Show follows GetInstance in the same frame, so the
		// profile is looked up here as well; the ticket code below needs it.
		if(playerProfileData == null) 
		{
			GameObject currGO = GameObject.Find("PlayerProfileData");
			if(currGO)
			{
				playerProfileData = currGO.GetComponent<PlayerProfileData>();
			}
		}

		desc = gameObject.transform.Find("RaceTickets").gameObject;
		if (desc != null)
		{
			ticketCounter = desc.GetComponent<oobUIRaceTicketCounter>();
			if (ticketCounter)
			{
				ticketCounter.SetTicketValueImmediate(playerProfileData.CurrentPlayer.GetTickets());
			}

			// The first-time panel's Next button calls PressNext by method name.
			GameObject nextButton = GameObject.Find("FirstTimePanel/FirstTimePopUp/Next");
			if (nextButton)
			{
				UIButton button = nextButton.GetComponent<UIButton>();
				button.scriptWithMethodToInvoke = this;
				button.methodToInvoke = "PressNext";
			}
		}
		// The first-time flow is only considered when the player has zero tickets.
		CheckIfFirstTimeOpen(playerProfileData.CurrentPlayer.GetTickets() == 0);

		// Runs once per instance: the like offer is hidden and the invite row and every offer row
		// move by 50 in screenPos.y to fill the gap. Without shiftedForLike, a second Show would
		// move them another 50 (100 in total).
		if(playerProfileData.CurrentPlayer.GetLiked() && !shiftedForLike)
		{
			GameObject likeOffer = gameObject.transform.Find("TabManager/CashPanel/PressLike").gameObject;
			if(likeOffer)
			{
				likeOffer.SetActiveRecursively(false);
			}
			GameObject inviteFriend = gameObject.transform.Find("TabManager/CashPanel/InviteFriends").gameObject;
			if(inviteFriend)
			{
				inviteFriend.GetComponent<EZScreenPlacement>().screenPos.y += 50;
			}
			
			garsavelUIPurchaseCashPopupLine[] buttons = gameObject.GetComponentsInChildren<garsavelUIPurchaseCashPopupLine>();
			foreach (garsavelUIPurchaseCashPopupLine button in buttons)
			{
				 button.gameObject.GetComponent<EZScreenPlacement>().screenPos.y += 50;
			}
			
			// Placement values changed, so the UI camera is reapplied to all children.
			OOB.SetCameraToAllChildren(gameObject, oobUICamera.Instance.camera);
			shiftedForLike = true;
		}
	}
	
	/// <summary>
	/// Pauses the game only in a local race; network races keep running while the popup is open.
	/// </summary>
	void HandleOptionsBarOpen()
	{
		GameObject currGO = GameObject.Find("Race");
		if(currGO)
		{
			RaceLogic rl = currGO.GetComponent<RaceLogic>();
			if(!rl.isNetworkRace)
			{
				rl.GetComponent<PauseGame>().Pause();
			}
		}
	}
	
	/// <summary>
	/// Starts the first-time flow when the player is out of tickets and the "ticketrefresh" upgrade
	/// is missing or not purchased. Cancel and the bottom text are hidden and every button named
	/// "buy" on the cash panel is disabled, so the player has to go through PressNext. In every
	/// other case the first-time panel is hidden and the invite button is wired instead.
	/// </summary>
	void CheckIfFirstTimeOpen(bool outoftickets)
	{
		UnlockedUpgrade unlockedRaceTickets = playerProfileData.FindInUnlockedUpgradesByAssetName("ticketrefresh");
		if((unlockedRaceTickets == null || !unlockedRaceTickets.isPurchased) && outoftickets) 
		{
			if(cancelGO)
			{
				cancelGO.SetActiveRecursively(false);
			}

			GameObject bottomDesc = gameObject.transform.Find("TabManager/CashPanel/BottomDesc").gameObject;
			if (bottomDesc)
			{
				bottomDesc.active = false;
			}
			
			GameObject firstWarning = gameObject.transform.Find("FirstTimePanel/FirstTimePopUp/control_text").gameObject;
			if (firstWarning)
			{
				firstWarning.GetComponent<SpriteText>().Text = "FIRST_TIME_TICKET_1";
			}

			GameObject cashPanel = gameObject.transform.Find("TabManager/CashPanel").gameObject;
			if (cashPanel)
			{
				UIButton[] buttons = cashPanel.GetComponentsInChildren<UIButton>();
				foreach (UIButton button in buttons)
				{
					if (button.name =="buy")
					{
						button.SetControlState(UIButton.CONTROL_STATE.DISABLED);
					}
				}
			}
		}
		else
		{
			GameObject firstTime = GameObject.Find("FirstTimePanel");
			if (firstTime)
			{
				firstTime.SetActiveRecursively(false); 
			}
			
			GameObject inviteFriendsGO = gameObject.transform.Find("TabManager/CashPanel/InviteFriends").gameObject;
			if(inviteFriendsGO)
			{
				GameObject inviteFriendsButtonGO = inviteFriendsGO.transform.Find("invite").gameObject;
				if(inviteFriendsButtonGO)
				{
					UIButton button = inviteFriendsButtonGO.GetComponent<UIButton>();
					if(button)
					{
						button.scriptWithMethodToInvoke = this;
						button.methodToInvoke = "InviteFriendPopup";
					}
				}
			}
		}
	}
	
	private void Awake()
	{
		// The cancel button reaches CancelClicked by method name.
		UIButton cancelButton = transform.Find("cancel").GetComponent<UIButton>();
		cancelButton.scriptWithMethodToInvoke = this;
		cancelButton.methodToInvoke = "CancelClicked";
		
		// Row arrays are sized from the inspector-set offer arrays; these indices are the
		// offerIndex values passed back by the rows.
		cashOfferGuiAmounts = new garsavelUIPurchaseCashPopupLine[cashOffers.Length];
		Transform guiContent = transform.Find("TabManager/CashPanel");
		if(guiContent != null) 
		{
			Transform guiTemplateLine = guiContent.Find("CashLine");
			int yPosition = 0;
			for(int i = 0; i < cashOffers.Length; i++) 
			{
				GameObject currGuiLine;
				// The first offer uses the template line itself; every later offer gets a clone of
				// it.
				if(i == 0) 
				{
					currGuiLine = guiTemplateLine.gameObject;
				}
				else
				{
					currGuiLine = (GameObject)(Instantiate(guiTemplateLine.gameObject));
				}
				currGuiLine.transform.parent = guiContent;
				EZScreenPlacement placement = currGuiLine.GetComponent<EZScreenPlacement>();
				// Rows stack from the template's own y position downward in steps of 48. Example:
				// a template at y=200 gives rows at 200, 152 and 104.
				if(i == 0)
				{
					yPosition = (int)placement.screenPos.y;
				}
				else
				{
					yPosition -= 48;
				}

				placement.PositionOnScreen(0, yPosition, 2.8f);
				cashOfferGuiAmounts[i] = currGuiLine.GetComponent<garsavelUIPurchaseCashPopupLine>();
				cashOfferGuiAmounts[i].buttonPressedDelegate = BuyCashButtonPressed;
				cashOfferGuiAmounts[i].offerIndex = i;
			}
			
			// Runs after cloning, so the clones keep their icons; Instantiate names clones
			// "CashLine(Clone)", which means only the template row (the first offer) loses its
			// bonus icon.
			DestroyImmediate(guiContent.Find("CashLine/bonusDescriptionIcon").gameObject);
		}
		
		convertOfferGuiAmounts = new garsavelUIPurchaseCashPopupLine[convertOffers.Length];
		Transform convertContent = transform.Find("TabManager/ConvertPanel");
		if(convertContent != null) 
		{
			Transform guiTemplateLine = convertContent.Find("ConvertLine");
			int yPosition = 0;
			for(int i = 0; i < convertOffers.Length; i++) 
			{
				GameObject currGuiLine;
				if(i == 0) 
				{
					currGuiLine = guiTemplateLine.gameObject;
				}
				else
				{
					currGuiLine = (GameObject)(Instantiate(guiTemplateLine.gameObject));
				}
				currGuiLine.transform.parent = convertContent;
				EZScreenPlacement placement = currGuiLine.GetComponent<EZScreenPlacement>();
				if(i == 0)
				{
					yPosition = (int)placement.screenPos.y;
				}
				else
				{
					yPosition -= 48;
				}
				placement.PositionOnScreen(0, yPosition, 2.8f);
				convertOfferGuiAmounts[i] = currGuiLine.GetComponent<garsavelUIPurchaseCashPopupLine>();
				convertOfferGuiAmounts[i].buttonPressedDelegate = ConvertCashButtonPressed;
				convertOfferGuiAmounts[i].offerIndex = i;
			}
		}

		blocker = transform.Find("blocker").GetComponent<UIButton>();	
		
		// The like shift has not been applied to freshly built rows.
		shiftedForLike = false;
	}
	
	// Use this for initialization
	void Start() 
	{
		GameObject playerDataGO = GameObject.Find("PlayerProfileData");
		if(playerDataGO)
		{
			playerProfileData = playerDataGO.GetComponent<PlayerProfileData>();
		}

		UIPanel panelRef = this.GetComponent<UIPanel>();
		// Starts the panel dismissed, so it stays hidden until Show brings it in.
		panelRef.StartTransition(UIPanelManager.SHOW_MODE.DismissForward);
	}
	
	void OnEnable() 
	{
		// On the first enable, right after Awake, playerProfileData is still null, so the rows are
		// filled only on later enables.
		if(playerProfileData != null && playerProfileData.isDataReady) 
		{
			// Update the amounts to be in the correct currency
			string currencyName = playerProfileData.facebookCurrencyName;
			float exchangeRateInv = playerProfileData.facebookCurrencyExchangeInv;
			int offset = playerProfileData.facebookCurrencyOffset;
			// The offset is a power of ten, and its log gives the number of decimal digits.
			int decimals = (int)Mathf.Log10(offset);
			int i = 0;
            foreach(CashOffer currOffer in cashOffers) {
				// The price is computed in hundredths (or whatever unit offset sets) and then
				// split. Example: offset 100, exchangeRateInv 0.1 and cost 50 give 500, shown as
				// "5.00"; with offset 1, decimals is 0 and the plain integer is shown.
				int costInCurrency = (int)(offset * exchangeRateInv * currOffer.facebookCreditsCost);
				string costInString = decimals <= 0 ? costInCurrency.ToString() : (costInCurrency/offset).ToString() + "." + (costInCurrency%offset).ToString("D" + decimals);
				cashOfferGuiAmounts[i].SetValues(currOffer.ingameCash.ToString(), currencyName, costInString, cashOffers[i].bonusOffer);
				i++;
			}

			i = 0;
			foreach(ConvertOffer currOffer in convertOffers)
			{
				// Convert rows show coins in the price slot and have no currency name or bonus
				// text.
				convertOfferGuiAmounts[i].SetValues(currOffer.cash.ToString(), null, currOffer.coins.ToString(), string.Empty);
				i++;
			}

			playerProfileData.SendPlayerActionToServer("InApp","Shown");
		}
	}

	/// <summary>
	/// Item names starting with "subscription" go to the page's purchaseSubscription function with
	/// a URL built from oobGraphUrl plus the name plus ".html". Every other name goes to
	/// purchaseItem as it is. ExternalCall invokes JavaScript in the hosting web page.
	/// </summary>
	void BuyCashButtonPressed(int offerIndex) 
	{
		string offerItemName = cashOffers[offerIndex].itemName;
		bool subSale = offerItemName.StartsWith("subscription");
		if(subSale)
		{
			Application.ExternalCall("purchaseSubscription", PlayerProfileData.oobGraphUrl + offerItemName + ".html");
		}
		else 
		{
			Application.ExternalCall("purchaseItem", offerItemName);
		}
		
		//we leave fullscreen to enable highest chances of the purchase popup window to load.
		ResolutionWatcher rw = GameObject.Find("oobUICamera").GetComponent<ResolutionWatcher>();
		rw.ExitFullScreen();
		
		if(playerProfileData)
		{
			if(subSale)
			{
				playerProfileData.SendPlayerActionToServer("InApp","Subscription");
			}
			else
			{
				playerProfileData.SendPlayerActionToServer("InApp","BuyItemPressed");
			}
		}
		
	}

    void ConvertCashButtonPressed(int offerIndex)
	{
		ShowConfirmPopup(convertOffers[offerIndex].cash, convertOffers[offerIndex].coins);
	}

	/// <summary>
	/// Stores the cash amount for AcceptConfirmPopup and builds a two-button popup. The comparison
	/// is strict: with 100 cash and an offer costing 100, the "not enough cash" branch is taken.
	/// </summary>
	void ShowConfirmPopup(int cash, int coins)
	{
		UnityEngine.Object prefab = SystemAssets.Load("UI/Common/garsavelUIPopup");
		amountCashToConvert = cash;
		GameObject copy = (Instantiate(prefab, new Vector3(0,0,0), Quaternion.identity)) as GameObject;
		copy.name = "garsavelUIPopup";
		confirmPopup = (oobUIPopup) copy.GetComponent<oobUIPopup>();

		confirmPopup.SetupComponents(oobUIPopup.BUTTON_CONFIG.TWO_BUTTONS, true);
		int cashAvailable = 0;

		GameObject prefab2 = GameObject.Find("PlayerProfileData");
		if(prefab2 != null) 
		{
			cashAvailable = prefab2.GetComponent<PlayerProfileData>().CurrentPlayer.GetCash();
		}

		if(cash < cashAvailable)
		{
			confirmPopup.SetTitle("CASH TO COINS?");
			confirmPopup.SetText("Do you want to convert " + cash + " cash to " + coins + " coins?\n" + "Coins cannot be converted back to cash once you have done this.");
			confirmPopup.SetButton1Label("YES PLEASE");
			confirmPopup.SetButton1Action(AcceptConfirmPopup);
			confirmPopup.SetButton2Label("NO THANKS");
			confirmPopup.SetButton2Action(DeclineConfirmPopup);
		}
		else
		{
			confirmPopup.SetTitle("NOT ENOUGH CASH");
			confirmPopup.SetText("You don't have enough cash to do that.  Would you like to get some more cash?");
			confirmPopup.SetButton1Label("YES PLEASE");
			confirmPopup.SetButton1Action(AcceptMoreCashPopup);
			confirmPopup.SetButton2Label("NO THANKS");
			confirmPopup.SetButton2Action(DeclineConfirmPopup);
		}
	}

	//Did they say Yes
	void AcceptConfirmPopup()
	{
		confirmPopup.CloseBox();
		GameObject prefab = GameObject.Find("PlayerProfileData");
		if(prefab != null) 
		{
			prefab.GetComponent<PlayerProfileData>().ConvertCashToCoins(amountCashToConvert);
		}
	}

	//Did they say No
	void DeclineConfirmPopup() 
	{
		confirmPopup.CloseBox();
	}
	
	//Did they say yes to buy more cash
	void AcceptMoreCashPopup()
	{
		confirmPopup.CloseBox();
		UIPanelTab tab = transform.FindChild("TabManager/CashButton").GetComponent<UIPanelTab>();
		tab.Value = true;
	}
	
	/// <summary>
	/// Mirrors HandleOptionsBarOpen by unpausing only local races. The race HUD comes back only
	/// while the race is in its main loop. The panel is dismissed but not destroyed.
	/// </summary>
	public void CloseBox()
	{
		GameObject currGO = GameObject.Find("Race");
		if(currGO)
		{
			RaceLogic raceRef = currGO.GetComponent<RaceLogic>();
			if(!raceRef.isNetworkRace)
			{
				raceRef.GetComponent<PauseGame>().Unpause(true);
			}
			
			if( oobUIHUD.Instance && (raceRef.currentState == RACESTATE.MAINRACELOOP))
			{
				oobUIHUD.Instance.ShowRaceUI();
			}	
		}
		
		UIPanel panelRef = this.gameObject.GetComponent<UIPanel>();
		panelRef.StartTransition(UIPanelManager.SHOW_MODE.DismissForward);
	}
	
	void CancelClicked()
	{
		CloseBox();
	}
	
	void LateUpdate()
	{
		// Reapplied every frame after other updates so the blocker keeps the popup colour.
		oobUIPopup.OverrideBlockerColor(blocker);
	}

	public void InviteFriendPopup()
	{
		Application.ExternalCall("goToInviteFriend", "");
		//we leave fullscreen to enable highest chances of the purchase popup window to load.
		ResolutionWatcher rw = GameObject.Find("oobUICamera").GetComponent<ResolutionWatcher>();
		rw.ExitFullScreen();
	}

	/// <summary>
	/// Two-step first-time message. The first press swaps in the second text and sets
	/// shownSecondMessage. The second press hides the panel, requests a ticket refill with
	/// RewardTickets as the callback, and restores cancel, the bottom text and the buy buttons that
	/// CheckIfFirstTimeOpen disabled.
	/// </summary>
	void PressNext()
	{
		if (shownSecondMessage)
		{
			GameObject firstWarning =  GameObject.Find("FirstTimePanel");
			if(firstWarning)
			{
				firstWarning.SetActiveRecursively(false);
			}
			playerProfileData.RequestTicketReplenish(RewardTickets);

			if(cancelGO)
			{
				cancelGO.SetActiveRecursively(true);

				UIPanel panelRef = cancelGO.GetComponent<UIPanel>();
				panelRef.BringIn();
			}

			GameObject bottomDesc = gameObject.transform.Find("TabManager/CashPanel/BottomDesc").gameObject;
			if (bottomDesc)
			{
				bottomDesc.active = true;

				UIPanel panelRef = bottomDesc.GetComponent<UIPanel>();
				panelRef.BringIn();
			}

			GameObject cashPanel = gameObject.transform.Find("TabManager/CashPanel").gameObject;
			if (cashPanel)
			{
				UIButton[] buttons = cashPanel.GetComponentsInChildren<UIButton>();
				foreach (UIButton button in buttons)
				{
					if (button.name =="buy")
					{
						button.SetControlState(UIButton.CONTROL_STATE.NORMAL);
					}
				}
			}
		}
		else
		{
			GameObject firstWarning = gameObject.transform.Find("FirstTimePanel/FirstTimePopUp/control_text").gameObject;
			if (firstWarning)
			{
				firstWarning.GetComponent<SpriteText>().Text = "FIRST_TIME_TICKET_2";
			}

			shownSecondMessage = true;
		}

	}

	/// <summary>
	/// Broadcasts UpdateTicketCount so ticket displays refresh after the refill.
	/// </summary>
	public void RewardTickets()
	{
		OOB.BroadcastAll("UpdateTicketCount", null);
	}

	[Serializable]
	public class CashOffer
	{
		public int ingameCash;
		public int facebookCreditsCost;
		public string itemName;
		public string bonusOffer;
	}
	
	[Serializable]
    public class ConvertOffer
	{
		public int cash;
		public int coins;
	}

}
