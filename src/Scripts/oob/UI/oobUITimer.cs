/*
 * A HUD race clock. setTime stores the time and shows it formatted to hundredths by
 * SinglePlayer.RaceTimeToString, and Start clears the started flag, the current time and the end
 * time.
 */
using UnityEngine;

public class oobUITimer : SpriteText
{
	public bool bIsStarted = false;
	public float currentTime = 0;
	public int endTime = 0;
	public string currentTimeString;
	public string componentName;
	
	public void Destroy() {
		Destroy(GameObject.Find("oobUIHUD/oobUIRaceTimer"));
	}
	
	public override void Start()
	{
		base.Start();
		bIsStarted = false;
		currentTime = 0;
		endTime = 0;
	}
	
	private string getTimeString(int ms)
	{		
		// Splits milliseconds into minutes, seconds and a remainder, each followed by a colon when
		// non-zero, so 61500 gives 1:1:500:.
		int minutes = ms/60000; 
		ms %= 60000;
		
		int seconds = ms/1000; 
		ms %= 1000;
		
		if(minutes>=1)
			currentTimeString = minutes.ToString()+":";
		else
			currentTimeString = "00:";
		
		if(seconds>=1)
			currentTimeString = currentTimeString + seconds.ToString()+":";
		else
			currentTimeString = currentTimeString + "00:";
		
		if(ms>=1)
			currentTimeString = currentTimeString + ms.ToString()+":";
		else
			currentTimeString = currentTimeString + "00";
		
		return currentTimeString;
	}
	
	public virtual void setTime(float time)
	{
		currentTime = time;
		currentTimeString = SinglePlayer.RaceTimeToString(time, SinglePlayer.RaceTimeToStringPrecision.Hundredths, false); 
		
		Text = currentTimeString;
	}
}
