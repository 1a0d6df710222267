/*
 * Drives one offer row in the purchase popup. Awake caches the child text parts; currency and
 * bonusDescription are optional, so SetValues skips whichever is missing. Start hooks the "buy"
 * child so a press calls buttonPressedDelegate with offerIndex. The owning popup must set both
 * before any press.
 */
using UnityEngine;

public class garsavelUIPurchaseCashPopupLine : MonoBehaviour {
	private UIButton ingame;
	private SpriteText price;
	private SpriteText currency;
	private SpriteText bonusDescription;
	
	
	
	public int offerIndex
	{
		protected get; set;
	}
	
	public ButtonPressedDelegate buttonPressedDelegate
	{
		protected get; set;
	}

	void Awake() {
		ingame = transform.FindChild("amt").GetComponent<UIButton>();
		Transform t = transform.FindChild("currency");
		if( t != null )
		{
			currency = t.GetComponent<SpriteText>();
		}
		price = transform.FindChild("price").GetComponent<SpriteText>();
		Transform descTransform = transform.Find("bonusDescription");
		if (descTransform)
		{
			bonusDescription = descTransform.gameObject.GetComponent<SpriteText>();
		}
	}

	// Use this for initialization
	void Start() {
		UIButton button = transform.FindChild("buy").GetComponent<UIButton>();
		button.Data = this;
		button.AddValueChangedDelegate(BuyCashButtonPressed);
	}
	
	public void SetValues(string ingameReward, string currencyName, string price, string bonusString)
	{
		ingame.Text = ingameReward;
		if( currency != null )
		{
			currency.Text = currencyName;
		}
		this.price.Text = price;
		if (bonusDescription != null)
		{
			bonusDescription.Text = bonusString;
		}
	}
	
	/// <summary>
	/// Passes back only the index, so the owner looks up the offer in its own array.
	/// </summary>
	void BuyCashButtonPressed(IUIObject obj) {
		buttonPressedDelegate(offerIndex);
	}

	public delegate void ButtonPressedDelegate(int offerIndex);
}
