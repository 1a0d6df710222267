/*
 * Extends the UI manager with cursor auto-hiding, a UI scale based on screen size, and swapping of
 * "Scaled" textures for "Retina" ones. Start registers MouseIdleListener for pointer events; it
 * hides the cursor after five seconds with no movement and shows it again on any other event.
 * OnApplicationFocus shows a hidden cursor when the window loses focus, and lostFocus keeps the
 * listener from hiding it again until focus returns. Load instantiates the manager prefab only
 * when no UIManager exists and points its first UI camera at the given camera.
 */
using UnityEngine;
using System;

public class oobUIManager : UIManager 
{
	private const float MouseIdleBeforeHideTime = 5.0f;
	
	private static bool mouseCursorHidden = false;
	private static bool lostFocus = false;
	
	private float mouseTimeLastMoved = 0.0f;
	
	protected override void Start()
	{
		base.Start();
		
		// Matches the flag to the real cursor state so that the first hide or show decision is
		// correct.
		mouseCursorHidden = !Screen.showCursor;
		
		AddMouseTouchPtrListener(MouseIdleListener);
	}

    private void OnApplicationFocus(bool focus)
    {
		if (!focus)
		{
			if (mouseCursorHidden)
			{
				Screen.showCursor = true;
				
				mouseCursorHidden = false;
				lostFocus = true;
			}
		}
		else
		{
			lostFocus = false;
		}
    }
	
	protected override void Awake()
	{
		base.Awake();
		
		UIManager.textureRemapper = RemapTexturesForRetina;
	}
	
	public static void Load(Camera camera)
	{		
		if(!UIManager.Exists())
		{
			UnityEngine.Object prefab = SystemAssets.Load( "UI/Common/oobUIManager" );
         	GameObject go = (GameObject)GameObject.Instantiate( prefab, new Vector3( 0, 0, -50 ), Quaternion.identity );
		    go.name = "oobUIManager";
			
			oobUIManager newUIManager = go.GetComponent<oobUIManager>();
			
			newUIManager.uiCameras[0].camera = camera;
		}
	}
	
	public void ScreenResized()
	{
		UIManager.UIScaleFactor = DetermineUIScaleFactor();
	}
	
	protected override float DetermineUIScaleFactor()
	{
		float returnValue = 1.0f;

		// The scale is the smaller of width/2048 and height/1536, clamped to 0.25 to 1; 1024x768
		// gives 0.5, while 4096x2160 gives 1.406 and is clamped to 1.
		returnValue = Mathf.Clamp(Mathf.Min((float)Screen.width / 2048.0f, (float)Screen.height / 1536.0f), 0.25f, 1.0f);
			
		return returnValue;
	}
	
	private string AnalyseType(Type type)
	{
		int totalSizeOfType = 0;
		int biggestInstanceSize = 0;
		string biggestInstanceName = string.Empty;
		
		// Builds a summary of the object count, the total runtime memory in bytes, and the largest
		// instance's name and size for all loaded objects of the type.
		UnityEngine.Object[] things = Resources.FindObjectsOfTypeAll(type);
		foreach (UnityEngine.Object thing in things)
		{			
			int thisSize = Profiler.GetRuntimeMemorySize(thing);
			totalSizeOfType += thisSize;
			if (thisSize > biggestInstanceSize)
			{
				biggestInstanceSize = thisSize;
				biggestInstanceName = thing.name;
			}
		}
		return things.Length + ", " + totalSizeOfType + " bytes,  biggest " + biggestInstanceName + " " + biggestInstanceSize; 	
	}
	
	int ObjArraySize(UnityEngine.Object[] objects)
	{
		int totalSize = 0;
		foreach(UnityEngine.Object thisObj in objects)
		{
			totalSize += Profiler.GetRuntimeMemorySize(thisObj);	
		}
		return totalSize;
	}


	public static bool RemapTexturesForRetina(Material sharedMaterial)
	{		
		// Returns true when no remap was needed or the swap worked, and false only when a "Scaled"
		// texture has no "Retina" counterpart in Resources.
		bool processed = true;
		
		if(sharedMaterial.mainTexture != null)
		{
			string textureName = sharedMaterial.mainTexture.name;
			
			if(textureName.Contains("Scaled"))
			{
				// A name such as ButtonsScaled becomes ButtonsRetina, and that texture is looked
				// up in Resources.
				string retinaTextureName = sharedMaterial.mainTexture.name.Replace("Scaled", "Retina");
				
				Texture2D retinaTexture = (Texture2D)Resources.Load(retinaTextureName, typeof(Texture2D));
				
				if(retinaTexture != null)
				{
					sharedMaterial.mainTexture = retinaTexture;
					
					processed = true;
				}
				else
				{
					processed = false;
				}
			}
		}
		
		return processed;
	}
	
	private void MouseIdleListener(POINTER_INFO ptr)
	{
		if(ptr.evt == POINTER_INFO.INPUT_EVENT.NO_CHANGE && !lostFocus)
		{
			// The idle time is measured from the last pointer event that was not NO_CHANGE.
			if(!mouseCursorHidden && (mouseTimeLastMoved + MouseIdleBeforeHideTime < Time.time))
			{
				Screen.showCursor = false;
				
				mouseCursorHidden = true;
			}
		}
		else
		{
			if(mouseCursorHidden)
			{
				Screen.showCursor = true;
				
				mouseCursorHidden = false;
			}
			mouseTimeLastMoved = Time.time;
		}
	}
}
