/*
 * Latches a UIButton in its ACTIVE or DISABLED state: SetControlState ignores NORMAL and OVER
 * requests while in either state, so only the public methods below, which call the base directly,
 * can leave it.
 */
using UnityEngine;

public class UIButtonSticky : UIButton
{
	private bool forceActive = false;
	
	public override void SetControlState (CONTROL_STATE s, bool suppressTransitions)
	{
		// if we're active or disabled, don't pay attention to deactivate
		if(m_ctrlState == CONTROL_STATE.ACTIVE || m_ctrlState == CONTROL_STATE.DISABLED) {
			if(s==CONTROL_STATE.NORMAL || s==CONTROL_STATE.OVER) {
				return;
			}
		}
		
		base.SetControlState (s, suppressTransitions);
	}
	
	public void Deactivate() {
		base.SetControlState(CONTROL_STATE.NORMAL, false);
		forceActive = false;
	}
	
	public void Activate() {
		base.SetControlState(CONTROL_STATE.ACTIVE, false);
		forceActive = true;
	}
	
	public void Disabled() {
		base.SetControlState(CONTROL_STATE.DISABLED, false);
		forceActive = false;
	}
	
	void Update() {
		// Puts ACTIVE back every frame after Activate, until Deactivate or Disabled clears the
		// flag.
		if(forceActive) {
			base.SetControlState(CONTROL_STATE.ACTIVE, false);
		}
	}
}
