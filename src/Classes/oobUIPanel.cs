/*
 * Adds OnOver and OnOut hooks to UIInteractivePanel by comparing the panel state before and after
 * base input handling, firing only on changes between NORMAL and OVER.
 */
using UnityEngine;


public class oobUIPanel : UIInteractivePanel
{
	public override void OnInput (POINTER_INFO ptr)
	{
		UIInteractivePanel.STATE oldState = m_panelState;

		base.OnInput(ptr);

		if (oldState == STATE.OVER && m_panelState == STATE.NORMAL)
			OnOut(ptr);
		else if (oldState == STATE.NORMAL && m_panelState == STATE.OVER)
			OnOver(ptr);
	}

	protected virtual void OnOut(POINTER_INFO ptr)
	{
	}

	protected virtual void OnOver(POINTER_INFO ptr)
	{
	}
}
