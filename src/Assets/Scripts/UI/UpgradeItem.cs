using UnityEngine;

public class UpgradeItem : MonoBehaviour {	
	// *******
	// MAKE SURE THIS IS THE SAME FUNCTION USED BY THE TEST (Test_Garage_UpgradeLogic)
	// *******
	public static void PurchaseItemFinal(Upgrade upgrade, bool cashPurchase){
		//since player has enough of current currency let's to the upgrade stuff
		//data save
		GameObject ppdGO = GameObject.Find("PlayerProfileData");
		PlayerProfileData ppd = ppdGO.GetComponent<PlayerProfileData>();
		ppd.PurchaseUpgrade(upgrade, cashPurchase);
		foreach(CarConfig config in ppd.GetPlayerVehicles()){
			ppd.UpdateCarConfigUpgrades(config);	
			if(ppd.CurrentPlayer.GetCurrentVehicleId() == config.id){
				ppd.SetupPlayerGameData(config);
			}
		}
			
	}
}
