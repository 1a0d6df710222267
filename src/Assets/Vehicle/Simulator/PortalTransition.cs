using UnityEngine;

// The ghost copy of the car that shows it going through a portal.
public class PortalTransition : MonoBehaviour
{
	public GameObject ghost;

	public void HideGhost()
	{
		if (ghost)
		{
			ghost.SetActive(false);
		}
	}
}
