/*
 * Keeps the menu's profile header in step with the player's profile. It reads tickets, coins,
 * cash, name and goal progress from the PlayerProfileData object and writes them into child UI
 * elements found by name. Awake caches children, and Start runs the first refresh, then adapts the
 * UI for the platform and ticket settings. Player data change events rerun the same refresh.
 * Button handlers open the cash-to-coins popup or an experience info popup, whose reference is
 * held in popupBox until it is closed.
 */
using UnityEngine;

public class oobUICurrency : MonoBehaviour
{
	oobUICashToCoinsPopup cashToCoinsPopup;
	garsavelUIPurchaseCashPopup purchaseCashPopup;
	oobUIPopup popupBox;
	
	private SpriteText playerTitle;
	private SpriteText playerName;
	private SpriteText playerLevel;
	
	public UIProgressBar xpBar;
	
	private UIButton buyCashButton;
	private PlatformProfileImage playerImage;
    public SpriteText goalCountText;

	private void Awake()
	{
		// Reused as a scratch holder for each child found by name below.
		GameObject currencyPanel = null;
		
		// Get the Currency Panel object for use later
		Transform currencyTransform = transform.Find("CurrencyPanel");
		if ( currencyTransform )
		{
			currencyPanel = currencyTransform.gameObject;
			UIButton currencyButton = currencyPanel.GetComponent<UIButton>();
			if( currencyButton )
			{
				// Stretches the currency panel's button across the full screen width.
				currencyButton.width = Screen.width;
			}
		}
		// Get the Cash->Coins Panel object for use later
		currencyTransform = transform.Find("CashToCoinsPopup");
		if ( currencyTransform )
		{
			currencyPanel = currencyTransform.gameObject;
			if(currencyPanel != null)
			{
				cashToCoinsPopup = currencyPanel.GetComponent<oobUICashToCoinsPopup>();
			}
		}
		
		// PlayerTitle and PlayerName are looked up without a null check, so both children must
		// exist or Awake throws.
		playerTitle = transform.Find("PlayerTitle").gameObject.GetComponent<SpriteText>();
		playerName = transform.Find("PlayerName").gameObject.GetComponent<SpriteText>();
	}
	
	// Use this for initialization
	void Start ()
	{
		// The first refresh runs before the ticket objects may be removed below;
		// UpdateCurrencyValues checks for Tickets, so later refreshes simply skip it once it is
		// gone.
		UpdateCurrencyValues();

		if ( PlayerProfileData.steam )
		{
			// When PlayerProfileData.steam is set, the buy-cash button is turned into a Quit
			// button, wired by method name to QuitButtonPressed on this component.
			GameObject buyMoneyButton = GameObject.Find("MainMenuButtons/ProfilePanel/CurrencyPanel/oobUIBuyCashButton");
			if (buyMoneyButton != null && buyMoneyButton.GetComponent<UIButton>() != null )
			{
				UIButton myUIButton = buyMoneyButton.GetComponent<UIButton>();
				myUIButton.Text = "Quit";
				myUIButton.methodToInvoke = "QuitButtonPressed";
				myUIButton.scriptWithMethodToInvoke = this;
			}
		}
		// Get rid of the ticket UI if we need to
		if ( !PlayerProfileData.requireTickets )
		{
			Transform t = transform.Find("Tickets");
			if ( t )
				DestroyImmediate(t.gameObject);

			t = transform.Find("TicketText");
			if ( t )
				DestroyImmediate(t.gameObject);
		}
	}
	
	// Display the Cash to Coins Popup
	public void ShowCashToCoinsPopup()
	{
		cashToCoinsPopup.Show();
	}
	
	
	public void ShowPurchaseCashPopup()
	{
	}
	
	/// <summary>
	/// Only personal data or upgrade changes refresh the display; other changes are ignored.
	/// </summary>
	void onPlayerDataChanged(OnPlayerDataChangedParams dataChangedParam)
	{
		// See if there was a change to player currency or upgrades
		if(dataChangedParam.playerPersonalDataChanged || dataChangedParam.upgradesChanged)
		{
			UpdateCurrencyValues();
		}
	}
	
	public void UpdatePlayerXPBar(PlayerProfileData ppd)
	{
        if (ppd)
        {
            // Thresholds are treated as running totals: levelXP is the previous level's threshold
            // (index clamped to 0) and goalXP is the span up to the current level's threshold;
            // with thresholds 100, 250, 450 at level 2, levelXP is 250 and goalXP is 450 - 250 =
            // 200.
            int currentLevel = ppd.CurrentPlayer.GetXpLevel();
            float levelXP = 0f;
            if (ppd.experienceLevels != null)
            {
                levelXP = (float)ppd.experienceLevels[currentLevel > 0 ? currentLevel-1 : 0].experience;
            }
            
            float currentXP = ppd.GetCurrentExperience();
            // At level 0 the clamped lookup would read the first threshold, so the base is forced
            // to zero and the span becomes the whole first threshold.
            if (currentLevel == 0) 
            {
				levelXP = 0f;
            }
            
            // Find out how many points have gone towards the next level
            float goalXP = 0f;
            if (ppd.experienceLevels != null)
            {
                goalXP = ((float)ppd.experienceLevels[ppd.CurrentPlayer.GetXpLevel()].experience - levelXP);
            }

            // Progress is capped at the span so it never exceeds one full level.
            if (currentXP > goalXP)
            {
                currentXP = goalXP;
            }
        }
	}
	
	public void UpdateCurrencyValues()
	{
		// Find the player profile data object
		GameObject player = GameObject.Find("PlayerProfileData");
		if (player != null)
		{
			PlayerProfileData ppd = player.GetComponent<PlayerProfileData>();
			if (ppd != null && ppd.CurrentPlayer != null)
			{
                // Tickets may already be destroyed by Start, so it is optional here; Coins and
                // Cash are not checked and must exist or the refresh throws.
                Transform t = transform.Find("Tickets");
                GameObject currencyPanel = null;

                if (t)
                {
                    currencyPanel = t.gameObject;
                    if (currencyPanel)
                    {
                        int numTickets = ppd.CurrentPlayer.GetTickets();
                        UIButton textCurrency = null;
                        textCurrency = currencyPanel.GetComponent<UIButton>();
                        textCurrency.Text = numTickets.ToString();

                        currencyPanel.GetComponent<oobUIRaceTicketCounter>().SetTicketValueImmediate(numTickets);
                    }
                }
                
					currencyPanel = transform.Find("Coins").gameObject;
					if (currencyPanel)
					{
						int numCoins = ppd.CurrentPlayer.GetCoins();
						oobUICounter coinCounter = currencyPanel.GetComponent<oobUICounter>();
						// On the first refresh the counter is created and set straight to the
						// total; later refreshes count up toward the new total instead of jumping.
						if (coinCounter == null)
						{
							coinCounter = currencyPanel.AddComponent<oobUICounter>();
							coinCounter.SetStartValue(numCoins);
						}
						else
						{
							coinCounter.SetTargetCountup(numCoins, 2.0f);
						}
					}

					currencyPanel = transform.Find("Cash").gameObject;
					if (currencyPanel)
					{
						int numCash = ppd.CurrentPlayer.GetCash();
						UIButton textCurrency = currencyPanel.GetComponent<UIButton>();
						textCurrency.Text = numCash.ToString();
					}
                // The BuyMoolah child, if present, is hidden on every refresh.
                UIButton buyMoolah = OOB.FindComponent<UIButton>(this.gameObject, "BuyMoolah");
				if ( buyMoolah )
				{
					buyMoolah.gameObject.SetActive(false);
				}
				playerName.TextRaw = ppd.PrimaryUserName;
				
				UpdatePlayerXPBar(ppd);
				SetFacebookId(ppd.PrimaryUserId);
                FillInTotalGoalsCompleted(ppd);
			}
		}
	}

    private void FillInTotalGoalsCompleted(PlayerProfileData ppd)
    {
        if (goalCountText != null)
        {
            // Shows completed goals over a fixed total of 105, for example 42/105.
            goalCountText.TextRaw = ppd.CountGoalsCompleted().ToString() + "/" + 105.ToString();
        }
    }
	
	public void SetFacebookId(string facebookId)
	{
	}
	
	private string FormatGoalXP(float goalXP)
	{
	

		// Shortens by the length of the default string: six characters keep the first three plus
		// K, so 250000 becomes 250K; seven keep four; any other length is returned unchanged.
		switch(goalXP.ToString().Length)
		{
			case 6 :
			{
				return goalXP.ToString().Substring(0,3) + "K";
			}
			case 7 :
			{
				return goalXP.ToString().Substring(0,4) + "K";
			}
			default :
			{
				return goalXP.ToString();
			}
		}
	}

	protected void CashButtonPressed()
	{
			purchaseCashPopup.Show(false);
	}

	protected void CoinsButtonPressed()
	{
		ShowCashToCoinsPopup();
	}
	
	protected void ExperienceButtonPressed()
	{
		Object asset = SystemAssets.Load("UI/Common/oobUIPopup");
		// The popup is placed at the world origin and kept in popupBox so ClosePopup can close it
		// later.
		GameObject popup = (GameObject)Instantiate(asset, new Vector3(0, 0, 0), Quaternion.identity);
		popup.name = ("oobUIPopup");
		popupBox = popup.GetComponent<oobUIPopup>();
		popupBox.SetupComponents(oobUIPopup.BUTTON_CONFIG.TWO_BUTTONS, true);

        popupBox.SetTitle("EXPERIENCE POINTS");
		popupBox.SetText("Finish races to earn experience points.  Experience points can then be used to unlock vehicle and weapon upgrades in the shop.  View the shop?");
		popupBox.SetButton1Label("YES PLEASE");
		popupBox.SetButton1Action(AcceptGotoShopPopup);
		popupBox.SetButton2Label("NO THANKS");
		popupBox.SetButton2Action(ClosePopup);
	}
	
	public void QuitButtonPressed()
	{
		// Quit only acts when the steam flag is set, the same case in which Start swapped in the
		// Quit button.
		if (PlayerProfileData.steam)
		{
			Application.Quit();

		}
	}

	private void AcceptGotoShopPopup()
	{
        ClosePopup();
    }

	/// <summary>
	/// Needs an open popup from ExperienceButtonPressed; the reference is cleared after closing.
	/// </summary>
	private void ClosePopup()
	{
		popupBox.CloseBox();
		popupBox = null;
	}
}
