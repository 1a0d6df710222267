using UnityEngine;

// Local notifications and the rate-this-app prompt of the mobile builds, as a component on the PlayerProfileData
// object. The Steam build has neither: nothing adds this component there, and its calls do nothing.
public class NotificationManager : MonoBehaviour
{
	// a time trial challenge was posted
	public void CreatedTimeTrial()
	{
	}

	// a single player race was won
	public void RateAppRaceFinished()
	{
	}
}
