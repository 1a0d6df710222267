using UnityEngine;

[ExecuteInEditMode]
public class AnimationTester : MonoBehaviour
{
	public string anmationToPlay;
	public float goToTime = 10.0f;

	void Update()
	{
		gameObject.animation.Play();
		float time = Mathf.Max(goToTime, 0f);
		
		foreach( AnimationState animState in gameObject.animation )
		{
			// Set the speed to zero so that it doesn't animate on its own
			animState.speed = 0;
	        animState.time = time;
			gameObject.animation.Sample();
		}
	}
}
