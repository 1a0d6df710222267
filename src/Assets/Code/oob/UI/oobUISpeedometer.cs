/*
 * HUD text that, each frame while racerPlayer is set, shows the racer's speed scaled by a fixed
 * factor.
 */
using UnityEngine;

public class oobUISpeedometer : SpriteText
{
	protected string currentSpeedString;
	public RacerPlayer racerPlayer;

	public void Destroy() {
		Destroy(GameObject.Find("oobUIHUD/oobUISpeedometer"));
	}
	
	public virtual void setSpeed(float speed)
	{
		// Formats with at least two digits and rounds, so 7.6 shows as 08.
		currentSpeedString = string.Format("{0:00}",speed);
		Text = currentSpeedString;
	}
	
	public void Update()
	{
		if(racerPlayer)
		{
			setSpeed(racerPlayer.Velocity.magnitude * 2.2369363f);
		}
	}
}
