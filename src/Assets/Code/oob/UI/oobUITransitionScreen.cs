/*
 * A loading-screen component. On Start, when both uiCamera and loadingSpinner are assigned, it
 * points every child of the spinner at the UI camera and shows the spinner. The public static fade
 * fields can be read and set without holding a reference to the component.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class oobUITransitionScreen : MonoBehaviour
{
	private const int BORDER = 32;
	
	public float topBorderFadeHeight = 64;
	public float bottomBorderFadeHeight = 64;
	public float swooshAlpha = 0.66f;
	public float legalPosition;
	private float startTime;
	private float logoAlpha;
	public static float fade;
	private static bool exists = false;
	public static bool fadedOut = true;
	public static bool requestFadeOut = false;
	private float minimumRunTime = 0.5f;
	private float initialAssetsAmountRemaining;
	private float percentageLoaded;
		
	public Texture m_bgTexture;
	public Texture m_progressBarEmpty;
	public Texture m_progressBarFull;
	private float m_screenWidth;
	private float m_screenHeight;
	private float m_progressBarWidth;
	private float m_progressBarHeight;
	public bool showLogoAndLoadbar = true;
	
	public LoadingSpinner loadingSpinner;
	public Camera uiCamera;
	
	void Awake()
	{		
	}
	
	void Start()
	{
		if (uiCamera != null && loadingSpinner != null)
		{
			OOB.SetCameraToAllChildren(loadingSpinner.gameObject, uiCamera);
			loadingSpinner.Show(true);
		}
	}
		
	/// <summary>
	/// A coroutine that yields a single frame in either case; when exists is set, it first raises
	/// requestFadeOut.
	/// </summary>
	public static System.Collections.IEnumerator WaitForLoadScreen()
    {
		if (exists) 
		{
			requestFadeOut = true;
			yield return null;			
        }
        else 
		{
            yield return null;
        }
    }

    void OnLevelWasLoaded()
    {
		
    }
	
	void OnDestroy()
	{
	}
}
