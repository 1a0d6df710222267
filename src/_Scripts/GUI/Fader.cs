/*
 * Draws a full-screen black overlay whose alpha ramps over fadeTime seconds after startDelay, then
 * destroys its object.
 */
using UnityEngine;

public class Fader : MonoBehaviour
{
	private float StartTime = -1f;
	public Texture2D theTexture;
	public float fadeTime = 3.0f;
	private float t;
	public bool fadeOut = true;
	public float startDelay = 1.0f;
	// Use this for initialization
	void Start ()
	{
		StartTime = Time.realtimeSinceStartup + startDelay;
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (StartTime >= Time.realtimeSinceStartup){
			t=0.0f;
		}else{
			// Real time ignores timeScale. Example: fadeTime 3, 1.5 s past StartTime gives t 0.5,
			// so alpha 0.5.
			t = (Time.realtimeSinceStartup - StartTime)/fadeTime;
		}
			
		// Before StartTime the elapsed value is negative, so this only triggers after the full
		// fade.
		if ((Time.realtimeSinceStartup-StartTime) >= fadeTime){
			Destroy(this.gameObject);
		}
	}
	
	void OnGUI ()
	{
		float alphaValue;
		if (fadeOut){
			alphaValue = Mathf.Lerp(1.0f,0.0f,t);
		}else{
			alphaValue = Mathf.Lerp(0.0f,1.0f,t);
		}
		GUI.color = new Color(0,0,0,alphaValue);
		GUI.DrawTexture(new Rect(0,0,Screen.width, Screen.height), theTexture);
	}
}
