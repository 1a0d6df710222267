/*
 * Renders the scene from this object's position into a cube render texture and publishes it as the
 * global shader texture _DynamicEnvMap. It renders either all six faces every frame or one face
 * per frame. A hidden, disabled camera and the texture are created on first use and destroyed on
 * disable, so the next update rebuilds them. Environment shadows are switched off and the maximum
 * LOD level is forced to 1 for the render, then both are restored.
 */
using UnityEngine;

[ExecuteInEditMode]
class CubemapMaker : MonoBehaviour
{
    RenderTexture rtex;
    public int cubemapSize = 128;
    public float nearClip = 0.01f;
    public float farClip = 500f;
    public LayerMask layerMask = -1;
    public bool oneFacePerFrame = false;

	GameObject cameraGo;
	Camera cam;

    /// <summary>
    /// Returns true only for quality levels 2, 3 and 4; any other level gives false.
    /// </summary>
    public static bool IsQualitySufficient()
    {
        int qualLevel = QualitySettings.GetQualityLevel();
        bool ret = false;
        switch(qualLevel)
        {
            case 2:
                ret = true;
                break;
            case 3:
                ret = true;
                break;
            case 4:
                ret = true;
                break;
        }
        return ret;
    }
    
	void Start()
	{
        // Mask 63 sets all six face bits, so the first render fills the whole cubemap.
        UpdateCubemap(63);
	}
    
	void LateUpdate()
	{
		if (oneFacePerFrame) {
            // Cycles through faces 0 to 5: frame 8 gives face 2 and mask 4, so every face
            // refreshes once every six frames.
            int faceToRender = Time.frameCount % 6;
            int faceMask = 1 << faceToRender;
            UpdateCubemap(faceMask);
		}
		else {
            UpdateCubemap(63);
        }
	}

    void UpdateCubemap (int faceMask)
	{
		if (!cam) {
			cameraGo = new GameObject("CubemapCamera", typeof(Camera));
            cameraGo.hideFlags = HideFlags.DontSave;
			cameraGo.transform.position = transform.position;
			cameraGo.transform.rotation = Quaternion.identity;
			cam = cameraGo.camera;
			cam.cullingMask = layerMask;
			cam.nearClipPlane = nearClip;
            cam.farClipPlane = farClip;
			// Kept disabled so it renders only through RenderToCubemap. The layer mask and clip
			// planes are read only here, so later field changes apply only once the camera is
			// recreated.
			cam.enabled = false;
		}
        
		if (!rtex) {
			rtex = new RenderTexture( cubemapSize, cubemapSize, 16);
            rtex.isPowerOfTwo = true;
			rtex.isCubemap = true;
            rtex.hideFlags = HideFlags.DontSave;
		}

        // disable envmap shadows when rendering it
        bool shadowsWereEnabled = EnvironmentLighting.GetInstance() != null;
        if( shadowsWereEnabled )
        {
            EnvironmentLighting.GetInstance().DisableShadows();
        }
                
        cam.transform.position = transform.position;
        int origLodLevel = QualitySettings.maximumLODLevel;
        QualitySettings.maximumLODLevel = 1;
        
		cam.RenderToCubemap (rtex, faceMask);

        QualitySettings.maximumLODLevel = origLodLevel;
		
		Shader.SetGlobalTexture ("_DynamicEnvMap", rtex);

        if( shadowsWereEnabled )
        {
            EnvironmentLighting.GetInstance().RestoreShadows();
        }
	}

	void OnDisable()
	{
        DestroyImmediate (rtex);
        DestroyImmediate (cam);
        DestroyImmediate (cameraGo);
	}
}
