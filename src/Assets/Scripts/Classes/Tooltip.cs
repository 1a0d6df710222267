/*
 * Returns the shared Tooltip, either found as the scene object "Tooltip" or made from the
 * UI/Common/Tooltip prefab, set to the given camera and hidden; it stays cached until destroyed.
 */
using UnityEngine;

// The one tooltip box of the menus ("Tooltip_Center" background and "control_text" text), shared by every SimpleTooltip.
public class Tooltip : MonoBehaviour
{
	private static Tooltip instance = null;

	public static Tooltip Load(Camera camera)
	{
		if (instance == null)
		{
			GameObject tooltipObject = GameObject.Find("Tooltip");
			if (tooltipObject == null)
			{
				Object prefab = Resources.Load("UI/Common/Tooltip", typeof(GameObject));
				if (prefab == null)
				{
					// Nothing is cached here, so the next call tries again.
					return null;
				}
				tooltipObject = (GameObject)Instantiate(prefab);
				tooltipObject.name = "Tooltip";
			}

			instance = tooltipObject.GetComponent<Tooltip>();
			if (instance == null)
			{
				instance = tooltipObject.AddComponent<Tooltip>();
			}

			OOB.SetCameraToAllChildren(tooltipObject, camera);
			tooltipObject.SetActive(false);
		}
		return instance;
	}

	void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}
}
