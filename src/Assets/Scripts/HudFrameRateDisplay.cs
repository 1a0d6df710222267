using UnityEngine;

// put this on the main camera to see the overall job frame rate
// put it on each camera to see the individual camera frame rate
// this is how i can see if my RSX changes are working or not (only for tweaking job priorities)
public class HudFrameRateDisplay : MonoBehaviour {
	public	float		updateInterval	= 1.0f;
	
	private float		accum			= 0;
	private int			frames			= 0;	// frames
	private float		timeleft;				// Left time for current interval
	private static GameObject Instance			= null;
	
	public static GameObject Create() {
		if(Instance == null) {
			Instance = new GameObject("HudFpsMonitor");
			Instance.AddComponent<GUIText>();
			Instance.AddComponent<HudFrameRateDisplay>();
			Instance.transform.position = new Vector3(0.95f, 0.99f, 0);
			Instance.AddComponent<DontDestroyOnLoad>();
		}
		return Instance;
	}
	
	void Start() {
		if (!guiText) {
			Debug.Log("HudFrameRateDisplay needs a GUIText component!");
			enabled = false;
			return;
		}
		
		guiText.text = string.Empty;
		timeleft = updateInterval;
	}
	
	void Update() {
		if(OOB.environment == OOB.Environment.DEV) {
			timeleft -= Time.deltaTime;
			// timeScale normalization is so that sliding the millis slider doesn't alter the calculation
			accum += Time.timeScale/Time.deltaTime;
			++frames;
			
			if(timeleft <= 0.0) {
				float fps = accum/frames;
				string format = string.Format("{0:F2} FPS",fps);
				guiText.text = format;
				
				if(fps < 10)
					guiText.material.color = Color.red;
				else if (fps < 30)
					guiText.material.color = Color.yellow;
				else
					guiText.material.color = Color.green;
				
				timeleft = updateInterval;
				accum = 0.0f;
				frames = 0;
			}
		}
	}
}
