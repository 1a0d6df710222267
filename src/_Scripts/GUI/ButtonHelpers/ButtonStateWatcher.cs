/*
 * Copies another button's control state onto the button on this object and tints that button and
 * its text with the color chosen for the state. Update polls the watched button each frame and
 * reapplies only when its state differs from the last one copied. Start and OnEnable apply it
 * without comparing, so the look is in sync at once.
 */
using UnityEngine;

public class ButtonStateWatcher : MonoBehaviour 
{
	public UIButton watchedButton;
	
	public Color normalColor = Color.black;
	public Color overColor = Color.black;
	public Color activeColor = Color.black;
	public Color disabledColor = Color.black;
	
	private UIButton slaveButton;
	private SpriteText slaveText;
	
	/// <summary>
	/// Last state copied, compared in Update to detect changes.
	/// </summary>
	private UIButton.CONTROL_STATE watchedControlState;
	
	void Awake()
	{
		slaveButton = this.gameObject.GetComponent<UIButton>();
		slaveText = this.gameObject.GetComponent<SpriteText>();
	}
	
	void Start()
	{
		ApplyControlStateChange();
	}
	
	void Update()
	{
		if(watchedButton == null)
		{
			return; 	
		}
		
		if(watchedControlState != watchedButton.controlState)
		{
			ApplyControlStateChange();	
		}
	}
	
	private void ApplyControlStateChange()
	{
		if(watchedButton == null)
		{
			return;
		}
		
		watchedControlState = watchedButton.controlState;
		
		// Either component may be absent; each is updated independently of the other.
		if(slaveButton)
		{	
			slaveButton.SetControlState(watchedControlState);
			
			switch(watchedControlState)
			{
			case UIButton.CONTROL_STATE.NORMAL:
				slaveButton.Color = normalColor;
				break;
				
			case UIButton.CONTROL_STATE.OVER:
				slaveButton.Color = overColor;
				break;
				
			case UIButton.CONTROL_STATE.ACTIVE:
				slaveButton.Color = activeColor;
				break;
				
			case UIButton.CONTROL_STATE.DISABLED:
				slaveButton.Color = disabledColor;
				break;
			}
		}
		
		if(slaveText)
		{			
			switch(watchedControlState)
			{
			case UIButton.CONTROL_STATE.NORMAL:
				slaveText.Color = normalColor;
				break;
				
			case UIButton.CONTROL_STATE.OVER:
				slaveText.Color = overColor;
				break;
				
			case UIButton.CONTROL_STATE.ACTIVE:
				slaveText.Color = activeColor;
				break;
				
			case UIButton.CONTROL_STATE.DISABLED:
				slaveText.Color = disabledColor;
				break;
			}
		}
	}
	
	/// <summary>
	/// Reapplies immediately, since the watched state may have changed while Update wasn't running.
	/// </summary>
	private void OnEnable()
	{
		ApplyControlStateChange();
	}
}
