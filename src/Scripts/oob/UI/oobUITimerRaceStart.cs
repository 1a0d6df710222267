using UnityEngine;
using System.Collections;

/// <summary>
/// A countdown shown before a race. StartTimer displays endTime and then ticks it down once a
/// second, showing GO! at zero; because Start resets endTime to 0, it shows GO! at once unless
/// endTime is set afterwards.
/// </summary>
public class oobUITimerRaceStart : oobUITimer
{
	public override void Start() {
		base.Start();
		bIsStarted = false;
	}
	
	public void StartTimer() {
		bIsStarted = true;
		setTime(endTime);
		StartCoroutine(TimerCoroutine());
	}
	
	public void Destroy() {
		Destroy(GameObject.Find("oobUIHUD/oobUIRaceStartTimer"));
	}
	
	private IEnumerator TimerCoroutine() {
		// With endTime 3 this shows 3, 2, 1 and then GO!, and it ends when the count reaches -1,
		// with no further wait.
		while(currentTime >= 0) {
			setTime(currentTime);
			if(--currentTime >= 0)
				yield return new WaitForSeconds(1);
		}
	}
 	
	public override void setTime(float time)
	{
		currentTime = time;
		if(currentTime <= 0)
			currentTimeString = Language.Get("GO!");
		else
			currentTimeString = string.Format("{0}",currentTime);
		
		Text = currentTimeString;
	}
}
