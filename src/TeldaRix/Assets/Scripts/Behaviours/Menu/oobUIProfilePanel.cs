/*
 * Keeps a flag for whether the full profile panel is shown and, at start, sizes the panel's box
 * collider to match the collider on its "PanelBackground" child.
 */
using UnityEngine;

public class oobUIProfilePanel : MonoBehaviour
{
	BoxCollider panelCollider = null;
	bool _showingFullPanel = false;
	public bool showingFullPanel
	{
		get
		{
			return _showingFullPanel;
		}
		set
		{
			_showingFullPanel = value;
		}
	}
	
	private void Awake()
	{
		panelCollider = gameObject.GetComponent<BoxCollider>();
		// Defaults to the full panel until BringIn sets the flag.
		showingFullPanel = true;
	}
	
	private void Start()
	{
		// Size the box collider to match the background that was just sized.
		Transform background = transform.FindChild("PanelBackground");
		if(background != null && panelCollider != null)
		{
			BoxCollider backgroundCollider = background.GetComponent<BoxCollider>();
			if(backgroundCollider != null)
			{
				// Runs in Start, after Awake has cached panelCollider.
				panelCollider.size = backgroundCollider.size;
			}
		}
	}

	public void BringIn(bool showFullPanel)
	{
		showingFullPanel = showFullPanel;
	}
	
	public void Dismiss()
	{

	}

	void onPlayerDataChanged(OnPlayerDataChangedParams dataChangedParam)
	{
		Debug.Log("refreshing friends list ui");
	}

}
