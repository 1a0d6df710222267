/*
 * Supplies one shared UI camera. On first access it finds an object named "oobUICamera" or
 * instantiates one from a resource, then caches that component until it is destroyed. Before
 * rendering, it copies the main camera's target texture to the screen whenever that texture is
 * set.
 */
using UnityEngine;
using System;

[RequireComponent(typeof(ResolutionWatcher))]
public class oobUICamera : oobUIComponent
{
    static 	oobUICamera instance = null;
	

    // We can't move to Awake because the instance get is
    // called by separate scripts in their Awakes :(
    public static oobUICamera Instance
    {
        get
        {
            if( instance == null )
			{
                Load();
            }
            return instance;
        }
    }

    public static oobUICamera Load()
    {
        if( instance == null )
        {
            if (GameObject.Find("oobUICamera") == null)
            {
                UnityEngine.Object oobCameraResource = SystemAssets.Load( "UI/Common/oobUICamera" );
                GameObject obj = Instantiate(
                    oobCameraResource,
                    // Far far away
			        new Vector3(0f, 0f, -50f),
                    Quaternion.identity
                ) as GameObject;
                obj.name = "oobUICamera";

                instance = obj.GetComponent< oobUICamera >();
            }
            else
            {
                instance = GameObject.Find("oobUICamera").GetComponent< oobUICamera >();
            }
        }

        return instance;
    }

    void Awake()
    {
        // Half the screen height, so the view spans Screen.height units, one unit per pixel.
        camera.orthographicSize = ( Screen.height ) * 0.5f;
    }

    void OnDestroy()
    {
        // Clears the cache so the next access finds or loads a camera again.
        instance = null;
    }

    void OnPreRender()
    {
        bool doEffect = true;

        if( doEffect && Camera.mainCamera != null && Camera.mainCamera.targetTexture != null )
        {
            Graphics.Blit( Camera.mainCamera.targetTexture, null as RenderTexture );
        }
    }
}
