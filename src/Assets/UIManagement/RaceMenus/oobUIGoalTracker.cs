/*
 * Finds the goal tracker on the race panel in Load, which keeps it as the static instance, records
 * whether the race is networked and points its screen placement at the given camera. show and hide
 * switch every SpriteRoot and SpriteText below it, and network mode keeps it hidden whatever show
 * is asked. LocalizeGoalDescription is a standalone helper that puts a goal's number into its
 * translated text.
 */
using System.Text.RegularExpressions;
using UnityEngine;

// The race's goals shown on the race panel ("oobUIHUD/oobUIRacePanel/GoalTracker"); hidden in network races,
// tutorials and challenges.
public class oobUIGoalTracker : MonoBehaviour
{
	private static oobUIGoalTracker instance = null;

	private bool networkMode = false;

	public static void Load(Camera camera, bool isNetworkMode)
	{
		GameObject trackerObject = GameObject.Find("oobUIHUD/oobUIRacePanel/GoalTracker");
		// When the tracker is not in the scene, Load does nothing and instance keeps its earlier
		// value.
		if (trackerObject == null)
		{
			return;
		}

		instance = trackerObject.GetComponent<oobUIGoalTracker>();
		instance.networkMode = isNetworkMode;

		EZScreenPlacement placement = trackerObject.GetComponent<EZScreenPlacement>();
		if (placement)
		{
			placement.renderCamera = camera;
		}

		if (isNetworkMode)
		{
			instance.hide();
		}
	}

	public void show(bool hideGoalTracker)
	{
		// Network mode wins over the caller, so show(false) still hides the tracker in a network
		// race.
		if (hideGoalTracker || networkMode)
		{
			hide();
			return;
		}
		ShowElements(true);
	}

	public void hide()
	{
		ShowElements(false);
	}

	private void ShowElements(bool visible)
	{
		foreach (SpriteRoot sprite in GetComponentsInChildren<SpriteRoot>())
		{
			sprite.Hide(!visible);
		}
		foreach (SpriteText text in GetComponentsInChildren<SpriteText>())
		{
			text.Hide(!visible);
		}
	}

	// The goal's text from the string table, with the goal's value ("place=3" -> 3) in place of {1}.
	public static string LocalizeGoalDescription(Upgrade goal)
	{
		string text = Language.Get(goal.description);
		// The regex takes everything after the first '=' to the end: "place=3" gives "3". A name
		// without '=' leaves {1} in the text, and a null assetName is matched as empty.
		Match value = Regex.Match(goal.assetName ?? string.Empty, "=(.*)$");
		if (value.Success)
		{
			text = text.Replace("{1}", value.Groups[1].Value);
		}
		return text;
	}

	void OnDestroy()
	{
		// Clears the static only while it still points at this object, so a newer tracker set by
		// Load is kept.
		if (instance == this)
		{
			instance = null;
		}
	}
}
