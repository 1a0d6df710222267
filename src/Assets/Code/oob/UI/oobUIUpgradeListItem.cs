/*
 * One entry in an upgrade list. It shows an upgrade's image, a locked overlay, a buy-full-game
 * button and the number of goals still needed. Assigning vehicleUpgrade and then setting locked,
 * or enabling the object, runs CheckIfUpgradeIsLocked, which reads PlayerProfileData to set those
 * controls. Expand and Retract record the wanted state and finish through the matching callback,
 * which chains to the opposite request if one arrived meanwhile.
 */
using UnityEngine;

public class oobUIUpgradeListItem : MonoBehaviour
{
	public UISpriteButton upgradeImage;
	public UIButton upgradeImageButton;
	public UIButton upgradeLockedButton;
	public UIButton upgradeInstalledButton;
	public UIButton buyFullGameButton;
	public SpriteText numberOfGoalToUnlock;
	
	private oobUIHorizontalUpgradeList parentUpgradelist = null; 
	
	public Upgrade vehicleUpgrade {get;set;}
	
	private bool m_locked = false;
	
	public bool locked {
		get {
			return m_locked;
		}
		set {
			m_locked = value;
			CheckIfUpgradeIsLocked();
		}
	}

	public bool Expanded { get; protected set; }
	public bool Animating { get; protected set; }
	/// <summary>
	/// The latest requested state; the callbacks compare against it to undo a request that was
	/// overtaken.
	/// </summary>
	protected bool targetStateExpanded;
	
	public void Expand(RequestDoneDelegate expandDoneDelegate) {
		targetStateExpanded = true;
		// This is stored before the Animating check, so a second Expand during an animation
		// replaces the first caller's delegate and only the latest one is invoked.
		this.expandDoneDelegate = expandDoneDelegate;
		
		if (Animating) {
			return;
		}
		
		if (Expanded) {
			if (expandDoneDelegate != null) {
				expandDoneDelegate();
			}
			this.expandDoneDelegate = null;
			return;
		}
		
		Animating = true;
		
		// No animation is started. The callback runs synchronously with null, so Animating is set
		// and cleared within this call.
		ExpandedCallback(null);
	}
	
	public void Retract(RequestDoneDelegate retractDoneDelegate) {
		targetStateExpanded = false;
		this.retractDoneDelegate = retractDoneDelegate;
		
		if (Animating) {
			return;
		}
		
		if (!Expanded) {
			if (retractDoneDelegate != null) {
				retractDoneDelegate();
			}
			this.retractDoneDelegate = null;
			return;
		}
		
		Animating = true;

		RetractedCallback(null);
	}
	
	public delegate void RequestDoneDelegate();
	private RequestDoneDelegate expandDoneDelegate;
	private RequestDoneDelegate retractDoneDelegate;
	
	private void RetractedCallback(EZAnimation anim) {
		Animating = false;
		Expanded = false;
		
		if (retractDoneDelegate != null) {
			retractDoneDelegate();
		}
		retractDoneDelegate = null;
		
		// If Expand was called while retracting, expansion starts now with the delegate that call
		// left.
		if (targetStateExpanded) {
			Expand(expandDoneDelegate);
		}
	}
	
	private void ExpandedCallback(EZAnimation anim) {
		Animating = false;
		Expanded = true;
		
		if (expandDoneDelegate != null) {
			expandDoneDelegate();
		}
		expandDoneDelegate = null;
		
		if (!targetStateExpanded) {
			Retract(retractDoneDelegate);
		}
	}
	
	private void ExpandedCallback2(UIPanelBase panel, EZTransition trans) {
		ExpandedCallback(null);
	}
	
	public void SetTexture(Texture2D texture) 
	{
		upgradeImage.multipleFramesInImage = false;
		upgradeImage.SetTexture(texture);
	}
	
	void OnEnable() 
	{
		CheckIfUpgradeIsLocked();
	}
	
	private PlayerProfileData ppd = null;
	
	/// <summary>
	/// Looks up the PlayerProfileData object once and caches it in ppd.
	/// </summary>
	private PlayerProfileData GetPlayerProfileData()
	{
		if (ppd == null)
		{
			// find ppd
			ppd = GameObject.Find("PlayerProfileData").GetComponent<PlayerProfileData>();
		}
		
		return ppd;
	}
	
	public void CheckIfUpgradeIsLocked() 
	{
		// Nothing is updated until an upgrade is assigned, so OnEnable or setting locked before
		// then does nothing.
		if (vehicleUpgrade == null)
		{
			return;
		}
		
		ppd = GetPlayerProfileData();
		
		if (m_locked)
		{
			if (upgradeLockedButton != null)
			{
				upgradeLockedButton.GetComponent<UIPanel>().BringIn();
			}
		}
		else
		{
			if (upgradeLockedButton != null)
			{
				upgradeLockedButton.GetComponent<UIPanel>().Dismiss();
			}
		}
			
		// When the full game is owned or the upgrade's rfg flag is false, the locked button is
		// disabled, and the buy button is hidden once potential goals exceed the cost.
		if (ppd.CurrentPlayer.GetHasFullGame() || (vehicleUpgrade != null && !vehicleUpgrade.rfg)) 
		{
			if (buyFullGameButton && ppd.CalculateNumberPotentialGoals() > vehicleUpgrade.goalCost)
			{
				buyFullGameButton.gameObject.SetActive(false);
			}
			//it's already unlocked, cool beans
			upgradeLockedButton.SetControlState(UIButton.CONTROL_STATE.DISABLED);
		}
		else 
		{
			// Otherwise the locked button is enabled, with a goal counter, only when potential
			// goals exceed goalCost, for example 12 potential against a cost of 10. With 10 or
			// fewer, the button stays disabled and the counter hidden.
			if (buyFullGameButton && ppd.CalculateNumberPotentialGoals() > vehicleUpgrade.goalCost)
			{
				buyFullGameButton.gameObject.SetActive(false);
				
				upgradeLockedButton.SetControlState(UIButton.CONTROL_STATE.NORMAL);
				numberOfGoalToUnlock.gameObject.SetActive(true);
			}
			else 
			{
				upgradeLockedButton.SetControlState(UIButton.CONTROL_STATE.DISABLED);
				numberOfGoalToUnlock.gameObject.SetActive(false);
			}
		}
		
		if (numberOfGoalToUnlock != null && vehicleUpgrade != null)
		{
			int cost = vehicleUpgrade.goalCost;
			int numberCompleted = ppd.totalGoalsCompleted;
			// For example, a cost of 10 with 4 completed shows 6. With 10 or more completed the
			// counter is hidden, though its text is still set.
			int totalLeft = cost - numberCompleted;
			
			if (totalLeft <= 0 || ppd.CurrentPlayer.GetHasFullGame())
			{
				numberOfGoalToUnlock.gameObject.SetActive(false);
			}
			
			numberOfGoalToUnlock.TextRaw = totalLeft.ToString();
		}
		else
		{
			// the upgrade is probably null, this shouldn't crash on you
			Debug.Log("upgrade is null for some reason");
		}
		
		if (buyFullGameButton)
		{
			// Wires the buy button to BuyGamePressed on the profile object, then places it on
			// screen again.
			buyFullGameButton.methodToInvoke = "BuyGamePressed";
			buyFullGameButton.scriptWithMethodToInvoke = ppd;
			buyFullGameButton.GetComponent<EZScreenPlacement>().PositionOnScreenRecursively();
		}
			
	}
	
	// quickie method to dismiss dynamically
	public void Purchased() 
	{
		locked = false;
		CheckIfUpgradeIsLocked();
		AudioSource audio = base.gameObject.GetComponent<AudioSource>();
		if (audio)
		{
			audio.Play();
		}
		
	}
}
