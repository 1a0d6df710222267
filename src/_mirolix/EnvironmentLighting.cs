/*
 * Pushes fog, environment map, ambient, sun, lightmap and shadow-distance values into global
 * shader properties, and with ExecuteInEditMode it also does so in the editor. Start sets the
 * static instance only when the component is enabled, and in play mode it loads the noise texture,
 * turns off built-in fog and ambient light and sets the skybox. It then looks up the "Sun" light
 * and calls SetVars, which Update repeats every frame so changes in the inspector show at once.
 * DisableShadows and RestoreShadows work as a pair around the sun light's saved shadow mode, and
 * the OOBEnabled flag stops SetVars from reassigning the skybox.
 */
using UnityEngine;

[ExecuteInEditMode]
public class EnvironmentLighting : MonoBehaviour
{
	public Color m_fogColor1;
	public Color m_fogColor2;
	public float m_fogStart = 300;
	public float m_fogMidpoint = 600;
	public float m_fogEnd = 900;
	public Material m_skyBox;
	public Cubemap m_environmentMap;
	public float m_environmentMapStrength = 1.0f;
	public float m_ambientIntensity = 0.2f;

	public float m_lightmapIntensity = 1.0f;

	private Texture2D m_blueSheenTex;
	private Color m_blueSheenColor;

	public Color m_skyColor;

	private GameObject m_sun;
	private Light m_sunLight;
	private LightShadows m_sunLightShadows;

	private bool m_OOBEnabled;  // don't use OOB skybox if OOB colors are on

	//-------------------------------------------------------------
	private static EnvironmentLighting sm_Instance	= null;
	/// <summary>
	/// Returns null until an enabled instance has run Start, and again after any instance is
	/// destroyed.
	/// </summary>
	public static EnvironmentLighting GetInstance()
	{
		return sm_Instance;
	}

	//-------------------------------------------------------------------------
	private void Awake()
	{
		OOB.SetGamma();
	}

	//-------------------------------------------------------------------------
	private void OnDestroy()
	{
		sm_Instance = null;
	}

	//-------------------------------------------------------------------------
	private void Start()
	{
		if (enabled)
		{
			sm_Instance = this;
			if (Application.isPlaying)
			{
				// The texture and color are set only in play mode, so in the editor the color
				// stays at its default of all zeros and no noise texture is bound.
				m_blueSheenTex = SystemAssets.Load("OOB/BlueNoise") as Texture2D;
				m_blueSheenColor = new Color(49.0f / 255.0f, 138.0f / 255, 171.0f / 255, 0.0f);

    			RenderSettings.fog = false;

    			RenderSettings.ambientLight = new Color(0.0f, 0.0f, 0.0f, 0.0f);
    			RenderSettings.skybox = m_skyBox;
			}

			m_OOBEnabled = false;
		}


		// These globals are reset even when the component is disabled.
		Shader.SetGlobalColor("_GlobalTint", Color.white);
		Shader.SetGlobalFloat("_OOBEnabled", 0);
		FindSun();

		OOB.SetGamma();

		SetVars ();

	}

	//-------------------------------------------------------------
	private void FindSun()
	{
		m_sun = GameObject.Find("Sun");
		if (m_sun != null)
		{
			m_sunLight = m_sun.GetComponent(typeof(Light)) as Light;
			if (m_sunLight != null)
			{
				// Records the starting mode so that RestoreShadows has a value even if
				// DisableShadows was never called.
				m_sunLightShadows = m_sunLight.shadows;
			}
		}
	}

	//-------------------------------------------------------------
	public void DisableShadows()
	{
		if (m_sunLight != null)
		{
			// A second call before RestoreShadows would overwrite the saved mode with None, so
			// calls must alternate.
			m_sunLightShadows = m_sunLight.shadows;
			m_sunLight.shadows = LightShadows.None;
		}
	}

	//-------------------------------------------------------------
	public void RestoreShadows()
	{
		if (m_sunLight != null)
		{
			m_sunLight.shadows = m_sunLightShadows;
		}
	}

	//-------------------------------------------------------------
	public void OOBEnabled(bool OOBEnabled)
	{
		m_OOBEnabled = OOBEnabled;
	}

	//-------------------------------------------------------------
	private void SetVars()
	{
		if (enabled)
		{
			Shader.SetGlobalColor("_Fog2", m_fogColor2.linear);
			float fogStart = m_fogStart;
			// Forces start <= midpoint <= end, so start 300, midpoint 200 and end 150 become 300,
			// 300, 300.
			float fogMidpoint = Mathf.Max(fogStart, m_fogMidpoint);
			float fogEnd = Mathf.Max(fogMidpoint, m_fogEnd);
			Shader.SetGlobalVector("_FogParams", new Vector4(fogStart, fogMidpoint, fogEnd, 0));

			if (m_environmentMap != null)
			{
				Shader.SetGlobalTexture("_EnvMap", m_environmentMap);
				// With dynamic reflections off, the static cubemap also fills the dynamic slot.
				if (!RacerPlayer.sm_dynamicReflections)
				{
					Shader.SetGlobalTexture("_DynamicEnvMap", m_environmentMap);
				}
			}

			float envMapStrength = m_environmentMapStrength;
			// Negative strengths become zero, and there is no upper limit.
			if (envMapStrength < 0)
			{
				envMapStrength = 0;
			}
			Shader.SetGlobalFloat("_EnvMapStrength", envMapStrength);
			Shader.SetGlobalFloat("_EnvMapOffset", 0);

			if (m_blueSheenTex != null)
			{
				Shader.SetGlobalTexture("_BlueSheenNoise", m_blueSheenTex);
			}

			Shader.SetGlobalColor("_BlueSheenColor", m_blueSheenColor);

			float ambientIntensity = m_ambientIntensity;
			// A value of 1.5 becomes 1 before the gamma conversion.
			ambientIntensity = Mathf.Clamp(ambientIntensity, 0.0f, 1.0f);
			float ambientIntensityGamma = OOB.LinearToGamma(ambientIntensity);
			Shader.SetGlobalFloat("_AmbientIntensity", ambientIntensityGamma);

			Shader.SetGlobalColor("_SkyColor", m_skyColor);

			if (m_sunLight != null)
			{
				Vector4 sunColor = OOB.LinearToGamma(m_sunLight.color * m_sunLight.intensity);
				Shader.SetGlobalVector("SunColor", sunColor);
			}

			float lmIntensity = Mathf.Max(m_lightmapIntensity, 0.0f);

    		Shader.SetGlobalFloat("_LMIntensity", lmIntensity);


		    bool planarReflections = true;

			Shader.SetGlobalFloat("_UsePlanarReflections", planarReflections ? 1.0f : 0.0f);

			if (!m_OOBEnabled)
			{
				// Assigned only when it differs from the current skybox.
				if (RenderSettings.skybox != m_skyBox)
				{
					RenderSettings.skybox = m_skyBox;
				}
			}

			float shadowDistance = QualitySettings.shadowDistance;
			// A shadow distance of 150 gives the vector (75, 150, 0, 0).
			float shadowDistanceCutOff = shadowDistance * 0.5f;
			Vector4 shadowParms = new Vector4(shadowDistanceCutOff, shadowDistance, 0.0f, 0.0f);
			Shader.SetGlobalVector("_ShadowParms", shadowParms);
		}
	}

	//-------------------------------------------------------------
	private void Update()
	{
		SetVars();
	}
}
