/*
 * Shows a six-option currency purchase panel. GetInstance finds it by name or instantiates it,
 * Show attaches the UI camera, positions it and covers the screen with the blocker, and BringIn
 * fills the rows from six profile upgrades. Awake subscribes to Steam's microtransaction
 * authorization callback and OnDestroy removes it. CloseBox dismisses the panel and destroys it
 * once the transition ends, so the next GetInstance builds a new one.
 */
using UnityEngine;
using System;

public class garsavelUIPurchaseMoolah : MonoBehaviour 
{
	UIButton blocker;
	public SpriteText[] itemTitle;
	public SpriteText[] itemAmountGivenText;
	public SpriteText[] itemPriceText;
	public SpriteText[] itemCurrencyCodeText;

	private PlayerProfileData ppd;

	/// <summary>
	/// The new instance sits at the scene root and is renamed to the searched name, so the next
	/// call finds it.
	/// </summary>
	public static garsavelUIPurchaseMoolah GetInstance()
	{
		GameObject sceneGO = GameObject.Find("garsavelUIPurchaseMoolah");
		garsavelUIPurchaseMoolah retInstance = null;
		
		if(sceneGO)
		{
			retInstance = OOB.FindComponent<garsavelUIPurchaseMoolah>(sceneGO, null);
		}
		else
		{
			GameObject instGO = Instantiate(SystemAssets.Load("UI/UIFrontEnd/garsavelUIPurchaseMoolah")) as GameObject;
			instGO.name = "garsavelUIPurchaseMoolah";
			if(instGO && retInstance == null)
			{
				retInstance = instGO.GetComponent<garsavelUIPurchaseMoolah>();
			}
		}
		return retInstance;
	}

	void Awake() 
	{
		Transform t = transform.FindChild("blocker");
		if( t != null )
		{
			blocker = t.GetComponent<UIButton>();
		}

		// Subscribed only when the Steam interface exists; OnDestroy makes the matching removal.
		if ( Steamworks.SteamInterface != null)
		{
			Steamworks.SteamInterface.User.MicroTxnAuthorizationResponse += SteamRecievedMicroTxnAuthorizationResponse;
		}
	}

	void OnDestroy()
	{
		if( Steamworks.SteamInterface != null )
		{
			Steamworks.SteamInterface.User.MicroTxnAuthorizationResponse -= SteamRecievedMicroTxnAuthorizationResponse;
		}
	}


	public void Show()
	{
		EZScreenPlacement placementRef = GetComponent<EZScreenPlacement>();
		OOB.SetCameraToAllChildren(gameObject, oobUICamera.Instance.camera);
		placementRef.PositionOnScreenRecursively();

		// The blocker is unhidden and scaled to the full screen each time the panel is shown.
		if (blocker != null) 
		{
			blocker.Hide(false);
			blocker.transform.localScale = new Vector3(Screen.width, Screen.height, 1f);
		}

		GameObject ppdGO = GameObject.Find("PlayerProfileData");
		if(ppdGO)
		{
			ppd = ppdGO.GetComponent<PlayerProfileData>();
		}

		BringIn();
	}
	
	public void BringIn()
	{
		// Does its own profile lookup instead of using the ppd field, so it also works when called
		// without Show.
		GameObject prefab = GameObject.Find("PlayerProfileData");
		if(prefab != null) 
		{
			PlayerProfileData ppd = prefab.GetComponent<PlayerProfileData>();
			
			// Reads six upgrades by fixed id; their order matches the six rows.
			Upgrade option1 = ppd.GetUpgrade(7000);
			Upgrade option2 = ppd.GetUpgrade(7001);
			Upgrade option3 = ppd.GetUpgrade(7002);
			Upgrade option4 = ppd.GetUpgrade(7003);
			Upgrade option5 = ppd.GetUpgrade(7004);
			Upgrade option6 = ppd.GetUpgrade(7005);
			
			// All or nothing: if any upgrade is missing, the row texts stay as they are in the
			// prefab, but the panel is still brought in.
			if(option1 != null && option2 != null && option3 != null && option4 != null && option5 != null && option6 != null) 
			{
				// Each text array needs at least six entries; entry k belongs to option k+1.
				itemTitle[0].Text = Language.Get(option1.assetName);
				itemTitle[1].Text = Language.Get(option2.assetName);
				itemTitle[2].Text = Language.Get(option3.assetName);
				itemTitle[3].Text = Language.Get(option4.assetName);
				itemTitle[4].Text = Language.Get(option5.assetName);
				itemTitle[5].Text = Language.Get(option6.assetName);
				
				// The amount shown for each row is the upgrade's purchaseCost.
				itemAmountGivenText[0].Text = option1.purchaseCost.ToString();
				itemAmountGivenText[1].Text = option2.purchaseCost.ToString();
				itemAmountGivenText[2].Text = option3.purchaseCost.ToString();
				itemAmountGivenText[3].Text = option4.purchaseCost.ToString();
				itemAmountGivenText[4].Text = option5.purchaseCost.ToString();
				itemAmountGivenText[5].Text = option6.purchaseCost.ToString();
				
				// Prices are fixed text and always shown as USD, whatever the upgrades hold.
				itemPriceText[0].Text = "0.99";
				itemPriceText[1].Text = "1.99";
				itemPriceText[2].Text = "2.99";
				itemPriceText[3].Text = "4.99";
				itemPriceText[4].Text = "9.99";
				itemPriceText[5].Text = "24.99";

				
				foreach(SpriteText t in itemCurrencyCodeText) {
					t.Text = "USD";
				}
			}
		}

		UIPanel panelRef = GetComponent<UIPanel>();
		panelRef.BringIn();
	}
	
	/// <summary>
	/// Each of the six handlers logs and passes its own item name, moolah_01 to moolah_06, to
	/// PurchaseOption.
	/// </summary>
	void PurchaseOption1()
	{
		Debug.Log("we bought option 1");
		PurchaseOption("moolah_01");
	}
	
	void PurchaseOption2()
	{
		Debug.Log("we bought option 2");
		PurchaseOption("moolah_02");
	}
	
	void PurchaseOption3()
	{
		Debug.Log("we bought option 3");
		PurchaseOption("moolah_03");
	}
	
	void PurchaseOption4()
	{
		Debug.Log("we bought option 4");
		PurchaseOption("moolah_04");
	}
	
	void PurchaseOption5()
	{
		Debug.Log("we bought option 5");
		PurchaseOption("moolah_05");
	}
	
	void PurchaseOption6()
	{
		Debug.Log("we bought option 6");
		PurchaseOption("moolah_06");
	}
	
	void PurchaseOption(string name)
	{
    }
	
	/// <summary>
	/// Builds a one-button popup from the female popup prefab that closes on click, with its title,
	/// text and button label taken from keys.
	/// </summary>
	void CreatePurchaseMoolahCompletedPopup()
	{
		UnityEngine.Object prefab = SystemAssets.Load("UI/Common/garsavelUIPopupFemale");
		GameObject copy = (Instantiate(prefab, new Vector3(0,0,0), Quaternion.identity)) as GameObject;
		copy.name = "garsavelUIPurchaseComplete";
		oobUIPopup popup = (oobUIPopup) copy.GetComponent<oobUIPopup>();
		popup.SetupComponents(oobUIPopup.BUTTON_CONFIG.ONE_BUTTON, false);
		
		popup.SetButton1LabelFromKey("Continue");
		popup.closeWhenClicked = true;
		
		popup.SetTitleFromKey("PurchaseComplete_Moolah_Title");
		popup.SetTextFromKey("PurchaseComplete_Moolah_Text");
	}

	void SteamRecievedMicroTxnAuthorizationResponse( ManagedSteam.CallbackStructures.MicroTxnAuthorizationResponse response )
	{
	}
	
	/// <summary>
	/// The panel is destroyed only after the dismiss transition finishes, through a temporary
	/// transition delegate.
	/// </summary>
	void CloseBox() 
	{
		UIPanel panelRef = this.GetComponent<UIPanel>();
		panelRef.Dismiss();
		panelRef.AddTempTransitionDelegate(DestroyAfterTransition);
	}

	void DestroyAfterTransition( UIPanelBase panel, EZTransition trans )
	{
		Destroy(gameObject);
	}

	void LateUpdate()
	{
		// Reapplied every frame after other updates, without a fade, so the blocker keeps the
		// popup colour.
		oobUIPopup.OverrideBlockerColorNoFade(blocker);
	}
}
