/*
 * Links one panel to another: when this object's UIPanel starts a transition whose name begins
 * with "Bring In" while it is active, panelToBringIn is brought in or dismissed.
 */
using UnityEngine;

[AddComponentMenu("milaVel/GUI/PanelEnable")]
public class oobUIPanelEnable : MonoBehaviour
{
	public bool activateOnBringIn = true;
	public UIPanel panelToBringIn;

	public bool deactivateOnBringIn;

	private UIPanel siblingPanel;

	private void Awake()
	{
		siblingPanel = GetComponent<UIPanel>();
	}

	private void Start()
	{
		siblingPanel.AddTempStartTransitionDelegate(SiblingTransitionComplete);
	}

	private void SiblingTransitionComplete(UIPanelBase panel, EZTransition transition)
	{
		if (panel.gameObject.active == true && transition.name.StartsWith("Bring In"))
		{
			if (activateOnBringIn == true && panelToBringIn != null)
				panelToBringIn.BringIn();
			else if (deactivateOnBringIn == true && panelToBringIn != null)
				panelToBringIn.Dismiss();
		}
		
		// Registered again on each call, so the handler also runs for later transitions.
		siblingPanel.AddTempStartTransitionDelegate(SiblingTransitionComplete);
	}
}
