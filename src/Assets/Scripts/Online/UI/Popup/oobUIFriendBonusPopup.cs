/*
 * Shows the daily friend reward: the active crew count replaces {x} in a localized line, and a
 * counter rolls from 0 up to the rewarded moolah over 2 seconds. A currency display is refreshed
 * if one exists, and Continue closes the popup. Above zero crew, a coroutine adds a coin burst as
 * the count-up ends.
 */
using System.Collections;
using UnityEngine;

public class oobUIFriendBonusPopup : oobUIPopup
{
	public oobUICounter facebookMoolahCounter;
	public SpriteText facebookFriendText;
	
	public void Awake()
	{
		base.Awake();
	}
	
	public void DoTheSetup(int numActiveCrew, int rewardedMoolah)
	{
		string desc = Language.Get("daily_friend_reward_friends");
		facebookFriendText.TextRaw = desc.Replace("{x}", numActiveCrew.ToString());
	
		facebookMoolahCounter.SetStartValue(0);
		facebookMoolahCounter.SetTargetCountup(rewardedMoolah, 2f);
		
		if ( numActiveCrew > 0)
		{
			StartCoroutine(CoinExplosion(numActiveCrew));
		}
		
		GameObject uiCurrency = GameObject.Find("oobUICurrency");
		if (uiCurrency){uiCurrency.GetComponent<oobUICurrency>().UpdateCurrencyValues();}
		
		SetupComponents(BUTTON_CONFIG.ONE_BUTTON);
		SetButton1Action(this.CloseBox);
		SetButton1LabelFromKey("Continue");
	}
	
	private IEnumerator CoinExplosion(int crewCount)
	{
		yield return new WaitForSeconds(1.95f);
		
		OnscreenScoreFx onscreenScoreFx = OnscreenScoreFx.GetInstance();
		
		// 20 coins per crew member, capped at 100: 3 crew gives 60, and 6 or more gives 100.
		int fxcoins = Mathf.Clamp(crewCount * 20, 0, 100);
		if ( fxcoins > 0 && facebookMoolahCounter != null )
		{
			onscreenScoreFx.PrizeWheelWinCoins(facebookMoolahCounter.gameObject, fxcoins, 0);	
		}
	}
}
