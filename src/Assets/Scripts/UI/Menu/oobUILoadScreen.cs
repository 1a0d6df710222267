/*
 * Draws a splash screen with a logo, its shadow and a legal image through OnGUI, survives scene
 * changes, and destroys itself once a fade-out completes. Static flags link it to other code:
 * exists lets WaitForLoadScreen decide whether to set requestFadeOut, and Update acts on that
 * request only after minimumRunTime seconds. Update also tracks loading progress as a percentage
 * of the largest remaining-asset amount seen so far. Fading runs in two stages, a general fade and
 * then the logo alpha, and fadedOut becomes true only when both are zero.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class oobUILoadScreen : MonoBehaviour
{
	private const int BORDER = 32;
	
	public Texture logoTexture;
	public Texture logoShadow;
	public Texture legalTexture;
	public float legalPosition;	
	
	private float startTime;
	
	private int logoWidth;
	private int logoHeight;
	private int legalWidth;
	private int legalHeight;
	private float legalScale;
	private int shadowWidth;
	private int shadowHeight;
	public float logoPosition;
	public float shadowOffsetX;
	public float shadowOffsetY;
	private float logoAlpha;
	private float fade;
	
	public float topBorderFadeHeight = 64f;
	public float bottomBorderFadeHeight = 64f;
	
	public float minimumRunTime = 4.0f;
	public bool showLogoAndLoadbar = true;
	
	public static bool exists = false;
	public static bool requestFadeOut = false;
	public static bool fadedOut = true;
	public static bool logoFadedIn = false;
	
	//Remaining asset loading info
	private float initialAssetsAmountRemaining = 0.0f;
	private float percentageLoaded = 0.0f;
	
	private void Awake()
	{
		OOB.SetGamma();

		// fadedOut is cleared here because its static default is true; otherwise the first Update
		// would destroy the screen.
		exists = true;
		fadedOut = false;
		logoFadedIn = false;
		
		logoWidth = logoTexture.width;
		logoHeight = logoTexture.height;
		legalWidth = legalTexture.width;
		legalHeight = legalTexture.height;
		shadowWidth = logoShadow.width + 350;
		shadowHeight = logoShadow.height + 50;
			
		startTime = Time.time;		
		
		//Make it so this object doesn't get deleted through changing scens
		gameObject.AddComponent<DontDestroyOnLoad>();

		initialAssetsAmountRemaining = SystemAssets.GetAmountToRemainingToLoad();
		percentageLoaded = 0.0f;
		
		float width = Screen.width;
		float height = Screen.height;

		// The logo is square, at 60% of the screen width capped at 700 pixels; a 1920-wide screen
		// gives 1152, which is capped to 700, and a 1000-wide screen gives 600.
		float logoSize = Mathf.Min(width * 0.6f, 700);
		float logoSizeY = logoSize;
		
		legalScale = 0.5f;

		logoWidth = (int)logoSize;
		logoHeight = (int)logoSizeY;		
		
		// The shadow is 20% wider than the logo and flattened by a fixed ratio, and it is offset
		// by 5% of the logo size on each axis.
		shadowWidth = (int)(logoSize * 1.2f);
		shadowHeight = (int)(logoSizeY * 1.2f * 0.40843022f);			
		
		shadowOffsetX = logoSize * 0.05f;
		shadowOffsetY = logoSizeY * 0.05f;
		
		logoPosition = height * 0.3f;

		InitGFX();		

		// Outside Steam builds, every other camera found in the scene apart from the main camera
		// is destroyed.
		if (!PlayerProfileData.steam)
		{
			UnityEngine.Object[] cameras = FindSceneObjectsOfType(typeof(Camera));
			foreach (UnityEngine.Object cameraObj in cameras)
			{
				Camera cam = cameraObj as Camera;
				if (cam != null && cam != Camera.mainCamera)
				{
					Destroy(cam.gameObject);
				}
			}
		}
	}

	void OnDestroy()
	{
		exists = false;
	}

	/// <summary>
	/// Doesn't wait for the fade: when a load screen exists it only raises requestFadeOut and ends,
	/// and otherwise it yields once.
	/// </summary>
	public static IEnumerator WaitForLoadScreen()
	{
		if (exists)
		{		
			requestFadeOut = true;
		} 
		else
		{
			yield return null;		
		}
	}
	
	
	private void InitGFX()
	{
	}

	private void Update()
	{
		//==============================================================
		//Keep up to date with the amount of assets that have to be loaded
		float amountToRemainingToLoad = SystemAssets.GetAmountToRemainingToLoad();
		
		// The baseline only grows, so assets queued after startup raise the total instead of
		// pushing the percentage below zero; for example, a baseline of 40 with 10 left gives 100
		// - 25 = 75%.
		if(amountToRemainingToLoad > initialAssetsAmountRemaining)
		{
			initialAssetsAmountRemaining = amountToRemainingToLoad;
		}
		
		if(initialAssetsAmountRemaining > 0.0f)
		{
			percentageLoaded = 100.0f - (100.0f * amountToRemainingToLoad / initialAssetsAmountRemaining);
		}
		else
		{
			percentageLoaded = 0.0f;
		}
		

		//==================
		//Fading all in/out
		bool fadeOut = requestFadeOut;
		// A fade-out request is held back until minimumRunTime seconds have passed since Awake.
		if(Time.time < (startTime + minimumRunTime))
		{
			fadeOut = false;
		}
		
		if(!fadeOut)
		{
			// The general fade takes about one second, then the logo fades in over about another
			// second and sets logoFadedIn when full; with showLogoAndLoadbar off, the logo fades
			// out four times as fast instead.
			if (fade < 1.0f)
			{
				fade += Time.deltaTime;			
				
				if (fade > 1.0f)
				{
					fade = 1.0f;
				}
			} 
			else
			{
				if (showLogoAndLoadbar)
				{
					if (logoAlpha < 1.0f)
					{
						logoAlpha += Time.deltaTime;
						
						if (logoAlpha > 1.0f)
						{
							logoAlpha = 1.0f;
							logoFadedIn = true;							
						}
					}
				} 
				else
				{
					if (logoAlpha > 0)
					{
						logoAlpha -= Time.deltaTime * 4;
						
						if (logoAlpha < 0)
						{
							logoAlpha = 0;
						}
					}
				}
			}
		}
		else
		{
			// Fading out runs at double speed, so from full it takes about half a second.
			fade -= Time.deltaTime * 2;
			logoAlpha -= Time.deltaTime * 2;
			
			if (fade < 0)
			{
				fade = 0;
			}

			if (logoAlpha < 0)
			{
				logoAlpha = 0;
			}			
			
			if (fade == 0 && logoAlpha == 0)
			{
				fadedOut = true;				
			}
		}
		
		if (fadedOut)
		{
			Destroy(gameObject);
		}
	}
	
	void OnLevelWasLoaded()
	{
	}
	
	void DrawQuad(float x0, float y0, float x1, float y1, float u0=0, float v0=0, float u1=1, float v1=1)
	{		
        GL.Begin(GL.QUADS);
        GL.TexCoord2( u0, v0  ); GL.Vertex3( x0, y0, 0 );
        GL.TexCoord2( u1, v0  ); GL.Vertex3( x1, y0, 0 );
        GL.TexCoord2( u1, v1 ); GL.Vertex3( x1, y1, 0 );
        GL.TexCoord2( u0, v1 ); GL.Vertex3( x0, y1, 0 );       
		GL.End();
	}
	
	void DrawTexture(float x0, float y0, float x1, float y1, Material mat, Texture texture, float u0=0, float v0=0, float u1=1, float v1=1)
	{		
		mat.SetTexture("_MainTex", texture);
	    // LoadOrtho sets up a 0 to 1 coordinate space, so the corners passed in are fractions of
	    // the screen, not pixels.
	    GL.PushMatrix();
	    GL.LoadOrtho();
		mat.SetPass(0);
		DrawQuad(x0, y0, x1, y1, u0, v0, u1, v1);
	    GL.PopMatrix();		
	}
	
	void OnGUI()
	{	
		int center = Screen.width / 2;
		
		// The shadow's alpha is the square of the logo's, so it lags behind: at a logo alpha of
		// 0.5 the shadow is at 0.25.
		float power = logoAlpha * logoAlpha;
		GUI.color = new Color(1,1,1,power);
		GUI.DrawTexture(new Rect(center - shadowWidth / 2 + shadowOffsetX, logoPosition + shadowOffsetY, shadowWidth, shadowHeight), logoShadow);
		GUI.color = new Color(1,1,1,logoAlpha);
		GUI.DrawTexture(new Rect(center - logoWidth / 2, logoPosition, logoWidth, logoHeight), logoTexture);
		GUI.color = new Color(1, 0.7f, 0.7f, logoAlpha);
		// The legal image is drawn at half size and centred, with its top legalPosition times 0.5
		// pixels above the bottom of the screen, tinted by reduced green and blue.
		GUI.DrawTexture(new Rect(center - legalScale * legalWidth / 2, Screen.height - legalScale * legalPosition, legalScale * legalWidth, legalScale * legalHeight), legalTexture);
		
		GUI.color = new Color(0,0,0,logoAlpha);
	}
}
