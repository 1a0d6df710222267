using UnityEngine;
using System;

// This struct defines a "light zone."  For each light zone, you can define
// the light parameters (color, intensity, type, shadows, etc.), the transform EG
// the bounding volume for the zone.  The light zone can also contain a lightmap/envmap pair

public struct LightZone
{
	public UnityEngine.Light	light;
	public Transform			transform;
	public float				fadeIn;
	public Cubemap	 		    envMap;
}

// This class manages the light for diffuse and specular objects.  It does NOT handle shadows, that is
// managed by ShadowManager. This prevents chewing memory through using multiple shadow buffers, because shadow buffers are re-rendered when the shadow camera changes.

// At a high level, what this class does is emulate existing inherent codebox lighting by querying light zones based on the
// object's world position and to a lesser extent its bounding box
public class LightManager : MonoBehaviour
{
	private const int MAX_LIGHT_ZONES = 10;
	
	private static LightManager sm_Instance;
	
	private	UnityEngine.Light			m_sun;
	private LightZone[] 				m_lightZone = new LightZone[MAX_LIGHT_ZONES];
	private int 						m_numLightZones;
	private int							m_numRequestedLightZones;
	private GameObject					m_mixingLight;
	private Vector3 					m_lastLocation;
	private LightShadows  				m_lastShadows;

	// Getting fancier: the first light zone that an object enters can set the env-map for that
	// object that overriddes both the sun's env map and the FxManager's
	public Cubemap		m_activeEnvMap;
	public float		m_activeEnvMapStrength;

	public static LightManager GetInstance() {
		return sm_Instance;
	}

	void OnDestroy() {
		sm_Instance = null;
	}

	public static void Init( GameObject parent ) {
		LightManager[] managers = FindObjectsOfType( typeof(LightManager) ) as LightManager[];
		if (managers == null || managers.Length == 0) {
			GameObject managerObject = new GameObject( "LightManager" );
			managerObject.AddComponent( "LightManager" );
			managerObject.transform.parent = parent.transform;
		}
	}
	
	// Use this for initialization
	protected void Start () {
		sm_Instance = this;
		
		// reset cubemap references, they'll be set when a light zone is found
		m_activeEnvMap = null;
		m_activeEnvMapStrength = 1.0f;
		
		// Create a bunch of lights used to emulate light zones
		Initialize();
	}

	// add a lighting zone from a given light.
	// a "lighting zone" is defined by a bounding box and other information
	// where this light's parameters can be used to light an object
	// We can only query on a bounding sphere (for a point light) or a cone (spot light),
	// of which we really want to use the parent DIRECTIONAL zone if we can, because POINT and SPOT
	// lights are more expensive.
	void AddLightZone( UnityEngine.Light light, Cubemap envMap, Transform transform, float fadeIn ) {
		if (m_numLightZones < MAX_LIGHT_ZONES) {
			// fill in new data here
			m_lightZone[m_numLightZones].light = light;
			m_lightZone[m_numLightZones].transform = transform;
			m_lightZone[m_numLightZones].fadeIn = fadeIn;
			m_lightZone[m_numLightZones].envMap = envMap;
			m_numLightZones++;
		} else {
			Debug.LogError("Too many light zones!  Increase the size of MAX_LIGHT_ZONES");
		}
	}

	void CopyLight(UnityEngine.Light source, UnityEngine.Light dest) {
		if (source == null || dest == null)
			return;
		dest.type = source.type;
		dest.color = source.color;
		dest.intensity = source.intensity;
		dest.shadows = source.shadows;
		dest.shadowStrength = source.shadowStrength;
		dest.shadowBias = source.shadowBias;
		dest.shadowSoftness = source.shadowSoftness;
		dest.range = source.range;
		dest.spotAngle = source.spotAngle;
		dest.cookie = source.cookie;
		dest.flare = source.flare;
		dest.renderMode = source.renderMode;
		dest.cullingMask = source.cullingMask;
		CopyLightTransform(source, dest);
	}

	void CopyLightTransform(UnityEngine.Light source, UnityEngine.Light dest) {
		dest.transform.position = source.transform.position;
		dest.transform.rotation = source.transform.rotation;
		dest.transform.localScale = source.transform.localScale;
	}
	
	void Initialize() {
		m_numLightZones = 0;
		m_numRequestedLightZones = 0;
		m_mixingLight = new GameObject("Main Light");
		m_mixingLight.AddComponent(typeof(Light));
		m_mixingLight.light.enabled = false;
		FindAllLights();
	}
	
	void FindAllLights()
	{
		// Do the directional lights first, so that the regionless search can ignore them.
		foreach( AreaLight light in FindObjectsOfType(typeof(AreaLight)) )
		{
			m_numRequestedLightZones++;
			// need to deactivate all children lights of each AreaLight object
			Light childLight = light.targetLight;
			if (childLight != null && childLight.type == LightType.Directional) {
				childLight.enabled = false;
				if (light.collider != null)
					light.collider.enabled = false;
			}
			light.gameObject.active = false;
		}
			
		// Next: find the sun.
		foreach( UnityEngine.Light light in FindObjectsOfType(typeof(UnityEngine.Light)) )
		{
			if (!light.enabled)
				continue;
			if (light.type == LightType.Directional) {
				if (String.Compare(light.name, "Sun", true) == 0) {
					// Zone 0 is always the Sole Defining Light (SDL?) i.e. the sun
					m_sun = light;
					
					// copy sun parameters to the mixing light
					CopyLight(m_sun, m_mixingLight.light);
					if (m_numLightZones > 0)
						m_sun.enabled = false;
				}
				
				// turn on soft shadows, should be cheap
				light.shadowSoftness      = 8;
				light.shadowSoftnessFade  = 0.6f;
				light.shadows = LightShadows.Soft;
			}
		}
		m_lastShadows = m_mixingLight.light.shadows;
	}
	
	public Vector3 LastQueryPoint() {
		return m_lastLocation;
	}
	
	public Cubemap GetCarEnvmap() {
		if (m_activeEnvMap == null) {
			EnvironmentLighting envLight = EnvironmentLighting.GetInstance();
			return envLight.m_environmentMap;
		} else {
			return m_activeEnvMap;
		}
	}
	
	public float GetCarEnvmapStrength() {
		if (m_activeEnvMap == null) {
			EnvironmentLighting envLight = EnvironmentLighting.GetInstance();
			return envLight.m_environmentMapStrength;
		} else {
			return m_activeEnvMapStrength;
		}
	}
	
	public void PickMainLight( Vector3 location ) {
		
		// bail if there is no sun
		if (m_sun == null)
			return;
		
		m_lastLocation = location;
	}
	
	public void DisableShadows() {
		if (m_mixingLight != null) {
			m_lastShadows = m_mixingLight.light.shadows;
			m_mixingLight.light.shadows = LightShadows.None;
		}
	}
	
	public void EnableShadows() {
		if (m_mixingLight != null) {
			m_mixingLight.light.shadows = m_lastShadows;
		}
	}
	
	void Update() {		
		// or make the shadow bias as high as possible so that it doesn't appear much at all
		// because our shadows are strongly colored towards deep red, any hints of shadow appear strongly on
		// the car body
		int qualityLevel = QualitySettings.GetQualityLevel();
		if (qualityLevel >= 3 && m_sun != null) {
			m_mixingLight.light.shadowBias = m_sun.shadowBias;
		} else {
			m_mixingLight.light.shadowBias = 0.5f;
		}
	}

}
