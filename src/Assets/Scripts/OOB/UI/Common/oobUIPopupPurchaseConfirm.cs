/*
 * A plain class, not a component, that checks whether the player can afford an upgrade. If so, it
 * reports the purchase at once; if not, it opens a popup offering more cash, or shows the garage's
 * not-enough dialog. The fields hold one flow's state and CloseBox clears them.
 */
using UnityEngine;

public class oobUIPopupPurchaseConfirm : IOobUIPopup
{
    public delegate void PurchaseConfirmedDelegate( Upgrade upgrade, bool cashPurchase);
	
	
	private oobUIPopup popupBox;
	private Upgrade upgrade;
	private PurchaseConfirmedDelegate purchaseConfirmedDelegate;
	private bool cashPurchase;
	
	/// <summary>
	/// Compares cash with hardCashCost for cash purchases and coins with purchaseCost otherwise.
	/// For example, cash 100 against a cost of 80 invokes the delegate at once with no popup. A
	/// cash shortfall on a zero hardCashCost falls through to the garage dialog.
	/// </summary>
	public void CashPurchaseConfirmationPopupFlow( PlayerProfileData playerProfileData,  
												   Upgrade upgrade, 
												   bool cashPurchase,
												   PurchaseConfirmedDelegate purchasePostConfirmationDelegate )
	{
		// Closes any popup left from an earlier flow before new state is stored.
		CloseBox();
		
		this.upgrade = upgrade;
		this.purchaseConfirmedDelegate = purchasePostConfirmationDelegate;
		this.cashPurchase = cashPurchase;
		
		if((cashPurchase && playerProfileData.CurrentPlayer.GetCash() >= upgrade.hardCashCost)
			|| (!cashPurchase && playerProfileData.CurrentPlayer.GetCoins() >= upgrade.purchaseCost))
		{
			if(purchasePostConfirmationDelegate != null)
			{
				purchasePostConfirmationDelegate( upgrade, cashPurchase );
			}
		}
		else
		{
			if ( cashPurchase && (upgrade.hardCashCost > 0) )
			{
				popupBox = MakePopup(true);
				popupBox.SetTitle("CASH");
				popupBox.SetText("You do not have enough CASH to buy this item.  Would you like to get some more CASH?");
				popupBox.SetButton2Label("NO THANKS");	
				popupBox.SetButton2Action(CloseBox);
				popupBox.SetButton1Label("YES PLEASE");
				popupBox.SetButton1Action(AcceptMoreCashPopup);
			}
			else
			{
				oobUIGarage.ShowNotEnoughMoolahDialog();
			}
		}
	}
	
	
	/// <summary>
	/// cashPurchase is not reset here and keeps its last value.
	/// </summary>
	public void CloseBox()
	{
		if(popupBox)
		{
			popupBox.CloseBox();
		}
		
		popupBox = null;
		upgrade = null;
		purchaseConfirmedDelegate = null;
	}
	
	
	
	/// <summary>
	/// The delegate runs before CloseBox because CloseBox clears the stored upgrade and delegate.
	/// </summary>
	private void PurchaseUnlockedItemPostConfirmation()
	{
		if(purchaseConfirmedDelegate != null)
		{
			purchaseConfirmedDelegate(upgrade, cashPurchase);
		}
		
		CloseBox();
	}


	private void AcceptMoreCoinsPopup()
	{
		CloseBox();		
		GameObject.Find( "CurrencyPanel" ).GetComponent<oobUICurrency>().ShowCashToCoinsPopup();
	}
	
	
	/// <summary>
	/// Closes this popup first, then finds the currency panel by the GameObject name
	/// "CurrencyPanel".
	/// </summary>
	private void AcceptMoreCashPopup()
	{
		CloseBox();
		GameObject.Find( "CurrencyPanel" ).GetComponent<oobUICurrency>().ShowPurchaseCashPopup();
	}

	/// <summary>
	/// Instantiates the prefab at the origin and runs SetupComponents with the default bring-in
	/// transition.
	/// </summary>
	private oobUIPopup MakePopup( bool twoButtonPopup )
	{
		// Pop up popup box
		Object popupPrefab = SystemAssets.Load("UI/Common/oobUIPopup");
		GameObject popupObj = Object.Instantiate( popupPrefab, new Vector3(0,0,0), Quaternion.identity ) as GameObject;
        
		popupObj.name = "oobUIPopup";
		
		oobUIPopup popup = popupObj.GetComponent<oobUIPopup>();
		
		popup.SetupComponents(( twoButtonPopup ? oobUIPopup.BUTTON_CONFIG.TWO_BUTTONS : oobUIPopup.BUTTON_CONFIG.ONE_BUTTON ));
		
		return popup;
	}
}
