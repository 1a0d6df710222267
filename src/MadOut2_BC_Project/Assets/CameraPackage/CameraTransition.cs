/*
 * Cubic easing curves that map elapsed time t over duration to a value moving from b by c, plus an
 * empty CameraTransition component with no behavior.
 */
using UnityEngine;
		

public class Cubic {
	
	public static float EaseIn (float t, float b, float c, float duration) {
		return c*(t/=duration)*t*t + b;
	}
	public static float EaseOut (float t, float b, float c, float duration) {
		return c*((t=t/duration-1)*t*t + 1) + b;
	}
	public static float EaseInOut (float t, float b, float c, float duration) {
		if ((t/=duration/2) < 1) return c/2*t*t*t + b;
		return c/2*((t-=2)*t*t + 2) + b;
	}
}

public class CameraTransition : MonoBehaviour
{
	void Awake()
	{
	}

	void Update()
	{
	}
}
