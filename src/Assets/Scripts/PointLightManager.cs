/*
 * Collects point-light requests made during a frame, keeps the ones closest to the main camera,
 * and publishes them as global shader vectors. Each PointLightObject calls RequestPointLight from
 * its Update. LateUpdate then runs PickNearbyLights, which culls the requests to
 * MAX_GPU_POINT_LIGHTS and empties the request list, and ApplyLights, which writes the kept lights
 * to the _PointLightPos and _PointLightColor slots. Init creates the single instance, whose Awake
 * sets the static accessor, and Start loads one prefab per PointLightType for the CreatePointLight
 * methods.
 */
using UnityEngine;

public class PointLightManager : MonoBehaviour
{
	/// <summary>
	/// Requests beyond this count in one frame are dropped by RequestPointLight.
	/// </summary>
	public const int MAX_POINT_LIGHT_REQUESTS = 20;
	public const int MAX_GPU_POINT_LIGHTS = 4; // Passed to shader, and perhaps culled down further per shader. For now, we cull to 4. This should match NUM_POINT_LIGHTS in shader.

	public enum PointLightType
	{
		EXPLOSION_SMALL = 0,
		EXPLOSION_MED,
		EXPLOSION_BIG,
		ROCKET_SPEED_1,
		ROCKET_SPEED_2,
		ROCKET_SPEED_3,
		TIME_BOMB_FLASH,
		FLAME_TRACKS_BLUE,
		FLAME_TRACKS_RED,
		RAILGUN_BLAST,
		WARPGUN_LAUNCH,
		MAX_POINT_LIGHT_TYPES,
	};

	private int m_numRequests;
	private GameObject[] m_lightAsset = new GameObject[(int) PointLightType.MAX_POINT_LIGHT_TYPES];
	private PointLightObject.FrameValues[] m_Lights = new PointLightObject.FrameValues[MAX_POINT_LIGHT_REQUESTS];

	// culling variables
	private float[] m_bestDistances = new float[MAX_GPU_POINT_LIGHTS];
	/// <summary>
	/// Slots 0 to 3 map one-to-one onto the numbered shader globals in ApplyLights.
	/// </summary>
	private PointLightObject.FrameValues[] m_bestLights = new PointLightObject.FrameValues[MAX_GPU_POINT_LIGHTS];
	
	// SINGLETON GLOBAL ACCESS
	// =======================
	private static PointLightManager sm_Instance = null;
	public static PointLightManager GetInstance()
	{
		return sm_Instance;
	}

	// Static Functions
	// =======================
	public static void Init(GameObject parent)
	{
		// Only the new component's Awake assigns sm_Instance, so calling Init again while an
		// instance exists creates nothing.
		if( sm_Instance == null )
		{
			GameObject go = new GameObject("PointLightManager");
			go.AddComponent(typeof(PointLightManager));
			go.transform.parent = parent.transform;
		}
	}

	// Lifecycle
	// =======================
	void Awake()
	{
		sm_Instance = this;
		ClearLights();
	}

	void Start()
	{
		PreloadAssets();
	}

	void OnDestroy()
	{
		// Zeroing all eight globals keeps shaders from reading the last frame's lights after the
		// manager is gone.
		Vector4 zero = Vector4.zero;
		Vector4 zeroC = Vector4.zero;

		Shader.SetGlobalVector("_PointLightPos0", zero);
		Shader.SetGlobalVector("_PointLightPos1", zero);
		Shader.SetGlobalVector("_PointLightPos2", zero);
		Shader.SetGlobalVector("_PointLightPos3", zero);

		Shader.SetGlobalVector("_PointLightColor0", zeroC);
		Shader.SetGlobalVector("_PointLightColor1", zeroC);
		Shader.SetGlobalVector("_PointLightColor2", zeroC);
		Shader.SetGlobalVector("_PointLightColor3", zeroC);
	}

	// Setup
	// =======================
	private void PreloadAssets()
	{
		// Point light prefabs go here
		m_lightAsset[ (int) PointLightType.EXPLOSION_SMALL] = OOB.PreloadAsset("Lights/ExplosionLightSmall");
		m_lightAsset[ (int) PointLightType.EXPLOSION_MED] = OOB.PreloadAsset("Lights/ExplosionLightMed");
		m_lightAsset[ (int) PointLightType.EXPLOSION_BIG] = OOB.PreloadAsset("Lights/ExplosionLightBig");
		m_lightAsset[ (int) PointLightType.ROCKET_SPEED_1] = OOB.PreloadAsset("Lights/RocketLight1");
		m_lightAsset[ (int) PointLightType.ROCKET_SPEED_2] = OOB.PreloadAsset("Lights/RocketLight2");
		m_lightAsset[ (int) PointLightType.ROCKET_SPEED_3] = OOB.PreloadAsset("Lights/RocketLight3");
		m_lightAsset[ (int) PointLightType.TIME_BOMB_FLASH] = OOB.PreloadAsset("Lights/TimeBombLight");
		m_lightAsset[ (int) PointLightType.FLAME_TRACKS_BLUE] = OOB.PreloadAsset("Lights/FireTracksBlueLight");
		m_lightAsset[ (int) PointLightType.FLAME_TRACKS_RED] = OOB.PreloadAsset("Lights/FireTracksRedLight");
		m_lightAsset[ (int) PointLightType.RAILGUN_BLAST] = OOB.PreloadAsset("Lights/RailgunBlastLight");
		m_lightAsset[ (int) PointLightType.WARPGUN_LAUNCH] = OOB.PreloadAsset("Lights/WarpGunLight");
	}

	public void ClearLights()
	{
		m_numRequests = 0;
	}

	public GameObject CreatePointLight(PointLightType type, Vector3 location)
	{
		GameObject lightPrefab = null;
		// Returns null when the type is out of range or its prefab is not loaded, for example when
		// called before Start has run PreloadAssets.
		if(type < PointLightType.MAX_POINT_LIGHT_TYPES && m_lightAsset[ (int) type] != null)
		{
			GameObject assetLight = m_lightAsset[ (int) type ];
			
			// Move light up 1.0u
			location.y += 1f;
			
			lightPrefab = Instantiate(assetLight, location, Quaternion.identity) as GameObject;
			// The instance is parented to the manager rather than to the caller, so it does not
			// follow any other object.
			lightPrefab.transform.parent = gameObject.transform;
		}
		return lightPrefab;
	}
	
	public GameObject CreatePointLight(PointLightType type, GameObject parent)
	{
		GameObject lightPrefab = null;
		if(type < PointLightType.MAX_POINT_LIGHT_TYPES && m_lightAsset[ (int) type] != null)
		{
			GameObject assetLight = m_lightAsset[ (int) type ];
			
			Vector3 location = Vector3.zero;
			lightPrefab = Instantiate(assetLight, location, Quaternion.identity) as GameObject;
			
			lightPrefab.transform.parent = parent.transform;
			// The light is created at the world origin, then parented and reset to local zero, so
			// it sits at the parent's origin and moves with it.
			lightPrefab.transform.localPosition = location;
		}
		return lightPrefab;
	}
	
	/// <summary>
	/// Copies the struct into the buffer. The request must arrive each frame before LateUpdate,
	/// because PickNearbyLights empties the buffer after reading it.
	/// </summary>
	public void RequestPointLight(ref PointLightObject.FrameValues newLight)
	{
		if(m_numRequests < MAX_POINT_LIGHT_REQUESTS)
		{
			m_Lights[m_numRequests] = newLight;
			m_numRequests++;
		}
	}
	
	private void ClearShaderVars()
	{
		for(int index = 0; index < MAX_GPU_POINT_LIGHTS; index++)
		{
			// Zero out the shader variables in case they are not being used properly
			m_bestLights[index].color = Vector4.zero;
			// Slots not filled this frame keep zero colour and position instead of a previous
			// frame's light.
			m_bestLights[index].posRadius = Vector4.zero;
		}
	}
	
	private void PickNearbyLights()
	{
		int numBest = 0;

		Camera playerCamera = Camera.main;
		GameObject playerGo = playerCamera.gameObject;
		
		ClearShaderVars();

		for( int index = 0; index < m_numRequests; index ++)
		{
			// The conversion from Vector4 to Vector3 drops w, the inverse radius, so only the
			// position feeds the distance.
			Vector3 lightPos = m_Lights[index].posRadius;
			Vector3 vector = lightPos - playerGo.transform.position;
			float dist = vector.magnitude;
			
			if(numBest < MAX_GPU_POINT_LIGHTS)
			{
				//this light belongs in this list
				m_bestDistances[numBest] = dist;
				m_bestLights[numBest] = m_Lights[index];
				
				numBest++;
			}
			else //check if should go in the list
			{
				//check list for larger distance values
				int bestIndex = -1;
				// The new light replaces the farthest kept light that is farther than it. For
				// example, with kept distances 5, 12, 8 and 20, a new light at 10 replaces the 20
				// at index 3, while a new light at 25 replaces nothing.
				float biggestDist = 0;
				for( int bestList = 0; bestList < numBest; bestList++)
				{
					if(dist < m_bestDistances[bestList])
					{
						if(m_bestDistances[bestList] > biggestDist)
						{
							bestIndex = bestList;
							biggestDist = m_bestDistances[bestList];
						}
					}
				}
				
				//replace the farthest value
				if(bestIndex != -1)
				{
					m_bestDistances[bestIndex] = dist;	
					m_bestLights[bestIndex] = m_Lights[index];
				}
			}
		}
		
		//clear for next frame
		ClearLights();
	}

	private void ApplyLights()
	{
		Vector4 zero = Vector4.zero;
		Vector4 zeroC = Vector4.zero;

		Shader.SetGlobalVector("_PointLightPos0", m_bestLights[0].posRadius);
		Shader.SetGlobalVector("_PointLightPos1", m_bestLights[1].posRadius);
		Shader.SetGlobalVector("_PointLightPos2", m_bestLights[2].posRadius);
		Shader.SetGlobalVector("_PointLightPos3", m_bestLights[3].posRadius);
		
		Shader.SetGlobalVector("_PointLightColor0", m_bestLights[0].color);
		Shader.SetGlobalVector("_PointLightColor1", m_bestLights[1].color);
		Shader.SetGlobalVector("_PointLightColor2", m_bestLights[2].color);
		Shader.SetGlobalVector("_PointLightColor3", m_bestLights[3].color);
	}

	// SCRIPT GUTS
	// ===========================
	void LateUpdate()
	{
		// Runs after every Update, so requests made by PointLightObject.Update in the same frame
		// are all counted before the buffer is cleared.
		PickNearbyLights();
		ApplyLights();
	}
}
