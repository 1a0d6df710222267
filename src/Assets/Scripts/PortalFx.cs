using UnityEngine;

public class PortalFx : MonoBehaviour
{	
	public Color m_dyingColor = Color.white;

	public float m_cullDistance = 200f;

	public GameObject m_portalModel = null; // Leave this null if using built-in static portal
	public GameObject m_entrancePortal = null;
	public GameObject m_exitPortal = null;
	public bool m_exitIsACave = false;

	// Dynamic Portals
	private GameObject m_portalCameraGo = null;
	public Camera m_portalCamera = null;

	private bool m_active;
	private float m_entrancePortalSize;
	private float m_fadeIn;
	private float m_zoomIn;
	private float m_pushDown;
	private GameObject m_portalModelPtr = null;
	private Vector3 m_fullSize;
	private bool m_staticPortal = false;
	private GameObject m_staticPortalFx = null;
	private bool m_allFxLoaded = false;
	
	private CameraManager cameraManager;

	// used for AudioFilter that uses the Portal script.  Top of Update function.
	private float checkcount = 0.10f;

	private static bool sm_inPortal = false;
	
	protected void Awake ()
	{
		m_entrancePortalSize = m_entrancePortal.transform.localScale.magnitude;
		if(m_entrancePortal.collider != null)
		{
			m_entrancePortalSize *= m_entrancePortal.collider.transform.localScale.magnitude;
		}

		m_fadeIn = 0;
		m_active = true;
		m_zoomIn = 0;
		m_pushDown = 0;
		
		m_portalCamera = null;
		m_portalCameraGo = null;
		
		// Determine if the portal is static or dynamic
		if (m_portalModel)
		{
			// Source Portal - Dynamic
			m_portalModelPtr = m_portalModel;
		}
		else
		{
			// Destination Portal - Static
			m_portalModelPtr = gameObject;
			m_staticPortal = true;
		}
		
		// store the model to determine how to show and talk to it
		m_fullSize = m_portalModelPtr.renderer.transform.localScale;

		// Assume we are in the main world, not through the portal world.
		sm_inPortal = false;
	}
	
	void Start ()
	{
		// Add portal to list of active portals this frame
		PortalManager pm = PortalManager.GetInstance();
		
		// FPS should be doing this step, or else this fx is broken and useless.
		if(pm && m_portalModelPtr != null && m_entrancePortal != null && m_exitPortal != null)
		{
			pm.Register(this);
		}
	}
	
	private void AddStaticPortalFx()
	{
		FxManager fxManager;
	}
	
	public void ShowPortal(bool visible)
	{
		// Adjust visibilty of the renderer (lets keep scripts around to keep the count the same)
		m_portalModelPtr.renderer.enabled = visible;
	}

	public void SizePortal(float t)
	{
		m_portalModelPtr.renderer.transform.localScale = m_fullSize * t;
	}
	
	private void DestroyPIPCamera()
	{
		if(m_portalCameraGo)
		{
			// Destroy the camera creted if one exists.
			if(m_portalCamera)
			{
				m_portalCamera.enabled = false;
			}
			Destroy(m_portalCameraGo);
			m_portalCameraGo = null;
		}
	}

	protected void OnDestroy()
	{
		DestroyPIPCamera();

		// Remove portal to list of active portals this frame
		PortalManager pm = PortalManager.GetInstance();
		if(pm)
		{
			pm.Unregister(this);
		}


		if(m_staticPortalFx!=null){
			Destroy(m_staticPortalFx);
		}

	}

	// This function is where the main part of the work happens
	public void SetRenderPortal( bool active, ref Camera sourceCam )
	{
		m_active = active;

		if( !active )
		{
			DestroyPIPCamera();
		}
		else
		{
			// Generate the Camera
			CreateRenderObjects();
			
			// Set the Rendertarget using our Camera second class static function
			SetupCamera(sourceCam, m_portalCamera);
		}
		SetShaderVars();
	}

	public void OnDisable()
	{
		DestroyPIPCamera();
	}

	private void CreateRenderObjects()
	{
		if( !m_portalCamera )
		{
			// Create the Camera under the Portal
			GameObject go = new GameObject("Portal Camera ID" + GetInstanceID(), typeof(Camera), typeof(Skybox), typeof(OcclusionCamera));
			m_portalCameraGo = go;
			m_portalCamera = go.camera;

			// Make sure cameras are disabled, till we have a RT assigned
			m_portalCamera.enabled = false;

			// Make sure the Camera is closeish to the source camera
			m_portalCamera.transform.position = transform.position;
			m_portalCamera.transform.rotation = transform.rotation;

			// Must be lower than the main camera.
			m_portalCamera.depth = -2f;

			int ignoreMask = 0;
			ignoreMask = 1 << LayerMask.NameToLayer( "UI");					// ignore the UI layer
			ignoreMask |= 1 << (LayerMask.NameToLayer("Particles") & 31);	// ignore Particles
			ignoreMask |= 1 << ( LayerMask.NameToLayer("Portal") & 31 );	// ignore Portal
			m_portalCamera.cullingMask = m_portalCamera.cullingMask & ~ignoreMask;

			Camera cameraSrc = GetCamera();
			CameraManager manager = cameraSrc.GetComponent<CameraManager>();
			if(manager)
			{
				manager.SetCameraPerLayerCullDistances(m_portalCamera);
			}

			CameraTinter tinter = m_portalCameraGo.AddComponent<CameraTinter>();
			tinter.SetTintColor(Color.white);
		}
	}

	private void SetupCamera( Camera src, Camera dest )
	{
		if(dest == null || src == null || m_exitPortal == null || m_entrancePortal == null)
		{
			print("Portal Fx script not set up for " + transform.parent.name);
			return;
		}

		// Just copy everything for now
		dest.clearFlags = src.clearFlags;
		dest.backgroundColor = src.backgroundColor;
		if (src.clearFlags == CameraClearFlags.Skybox)
		{
			// Copy skybox from source to destination
			Skybox srcSkybox = src.GetComponent(typeof(Skybox)) as Skybox;
			Skybox destSkybox = dest.GetComponent(typeof(Skybox)) as Skybox;
			if (!srcSkybox || !srcSkybox.material)
			{
				destSkybox.enabled = false;
			}
			else
			{
				destSkybox.enabled = true;
				destSkybox.material = srcSkybox.material;
			}
		}
		dest.farClipPlane = src.farClipPlane;
		dest.nearClipPlane = src.nearClipPlane;
		dest.orthographic = src.orthographic;
		dest.fieldOfView = src.fieldOfView;
		dest.aspect = src.aspect;
		dest.orthographicSize = src.orthographicSize;

		Quaternion rotDiff = m_exitPortal.transform.rotation * Quaternion.Inverse(m_entrancePortal.transform.rotation);
		Vector3 posDiff = rotDiff * (src.transform.position - m_entrancePortal.transform.position);

		// Use the transform of the portals to setup the new camera transform
		dest.transform.position = m_exitPortal.transform.position + posDiff;
		dest.transform.rotation = rotDiff * src.transform.rotation;

		// The near clip plane is set by this function rather than the camera manager
		// so it doesn't have to get set for every new camera.  Otherwise, as you approached
		// the portal, the near clip plane was set too close, so it was like you
		// were looking through paper to view the inside.
		
		// The PIP camera is being drawn incorrectly when set to zero.  It appears to be regarding it
		//  as a point so nothing is visible except the skybox.  0.0001 doesn't have this issue.
		if( m_exitIsACave || m_entrancePortal.collider == null )
		{
			// Set it how it was by the camera manager.
			dest.nearClipPlane = src.nearClipPlane;
		}
		else
		{

			float fExtraRange = 10.0f;
			float fCameraToSurfaceDot = 1.0f - Mathf.Abs(Vector3.Dot(src.transform.forward, m_entrancePortal.transform.forward));
			float ncp = Mathf.Max(0.0f, posDiff.magnitude - fExtraRange - m_portalModelPtr.renderer.bounds.extents.magnitude * fCameraToSurfaceDot);
			dest.nearClipPlane = Mathf.Max(src.nearClipPlane, ncp);
		}

		sm_activeCamera = dest;
	}

	// The amount of Zoom is not calculated within this function
	// does not push either, address by (m_pushDown)
	// Scale value should be between (1 - 2)
	public void ZoomInThisPortal( float scale )
	{
		m_zoomIn = scale;
	}

	// WILL BE SLOWISH (OK==TRUE)
	private Camera GetCamera()
	{
		// Call a manual search for the mesh one time to get the camera
		PortalManager pm = PortalManager.GetInstance();
		Camera srcCam = pm.GetMainCamera();		
		
		return srcCam;
	}

	private static Camera sm_activeCamera = null;
	public static Camera GetActiveCamera()
	{
		PortalManager pm = PortalManager.GetInstance();
		if(pm == null)
		{
			return null;
		}

		Camera cam = pm.GetMainCamera();


		if(sm_inPortal)
		{
			return sm_activeCamera;
		}
		else
		{
			return cam;
		}
	}

	private void SetShaderVars()
	{
		Camera cam = GetCamera();
		if( !cam )
		{
			return;
		}				

		PortalManager pm = PortalManager.GetInstance();
		if(!pm)
		{
			return;
		}
			
		RenderTexture newRT = pm.GetPortalRT();
		if( m_active )
		{				
			// Get the RT just made for this portal and assign it to the camera taking the picture
			m_portalCamera.targetTexture = newRT;
			
			// Enable the camera for use if its our first pass
			m_portalCamera.enabled = true;
		}
		else
		{
			m_fadeIn = 0.0f;
		}
		
		// Start of the Over-Exposure Effect		
		// First derive the distance to the portal from the center of the entrance portal
		float dist = Vector3.Magnitude(m_entrancePortal.transform.position - cam.transform.position);
		dist -= m_entrancePortalSize * 0.5f;
		
		// Now get a "danger level" from 1.0 (high) to 0.0 - 1.0f(low) based on the distance to the portal
		float safety = 1.0f - OOB.saturate((dist - 10.0f) * 0.1f);

		// Derive the Over-exposure from a previous fadein
		float fade = OOB.saturate(m_fadeIn + m_fadeIn * safety);
			
		Color c = Vector4.Lerp(m_dyingColor, Color.white, safety);
		c.a = 1.0f;

		for (int i=0; i<m_portalModelPtr.renderer.materials.Length; i++)
		{
			m_portalModelPtr.renderer.materials[i].SetFloat("_FadeIn", fade );
			m_portalModelPtr.renderer.materials[i].SetTexture("_PortalSeeThroughTex", newRT );
			m_portalModelPtr.renderer.materials[i].SetColor("_DyingColor", c);
		}

		float fadeTime = 2.0f;
		m_fadeIn = OOB.saturate(m_fadeIn + Time.deltaTime * fadeTime);
	}
	
	void Update ()
	{
		checkcount -= Time.deltaTime;
		if(checkcount <= 0){
			checkcount += 0.05f;  // update every 50 millisec.  (not needed every frame.)
			if(Camera.mainCamera != null){
				float dist = (Camera.mainCamera.transform.position - transform.position).magnitude;

				DratanoAudioFilter jAF = Camera.main.GetComponent<DratanoAudioFilter>();
				if(jAF!=null){
					if(dist <= jAF.Range){
						dist = jAF.Range - dist;  // the closer dist is to the range, closer it is to the filter
						dist = dist / jAF.Range;  // the closer, the louder the distortion
						if(dist > jAF.FilterValue){  // we don't want the distortion to cycle back down.  
							jAF.FilterFromTo(dist,0.0f,0.2f);
						}
					}
				}
			}
		}

		// Add a static portal effect to the portal
		if( m_staticPortal )
		{
			AddStaticPortalFx();
		}
	}
	
	void OnBecameInvisible() 
	{
		if(m_portalCamera)
		{
			m_portalCamera.enabled = false;
		}
	}
}
