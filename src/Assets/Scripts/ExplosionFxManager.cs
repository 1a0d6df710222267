/*
 * Spawns explosion, portal-splash and spark effects, and keeps short-lived debris and spark
 * objects alive until they time out. Start assigns every prefab and raises m_fxLoaded; the Create
 * methods then combine FxManager particle effects, physics debris, ground-material bursts, a
 * sound, a point light and scorch decals at one spot. Debris and sparks live in fixed arrays whose
 * first m_numDebris or m_numSparks entries are live; Update expires them by endTime, and a full
 * array evicts its oldest entry before adding. Spawned debris, sparks and sounds are parented
 * under one container made in Awake.
 */
using UnityEngine;
using System.Collections;

public class ExplosionFxManager : MonoBehaviour {
	
	private const int DEBRIS_TYPES = 3;
	/// <summary>
	/// Capacity of m_activeDebris; adding a piece while 150 are live first evicts the oldest one.
	/// </summary>
	private const int MAX_DEBRIS = 150;
	private const float DEBRIS_TIMEOUT = 2.0f;
	/// <summary>
	/// Set in Awake and cleared in OnDestroy, so GetInstance returns null before Awake or after
	/// destruction.
	/// </summary>
	static private ExplosionFxManager sm_Instance = null;
	/// <summary>
	/// Turns true only after Start has assigned every prefab; Create calls before that find
	/// unassigned prefab fields.
	/// </summary>
	public bool m_fxLoaded { get; protected set; }
	
	/// <summary>
	/// Index 0 holds the variant for level 0 and index 1 the variant for any level above 0, as
	/// picked in CreateExplosionHelper.
	/// </summary>
	private GameObject[] m_FxExplosionFire = new GameObject[2];
	private GameObject[] m_FxExplosionDots = new GameObject[2];
	public GameObject[] m_FxExplosionSparks = new GameObject[2];
	private GameObject[] m_FxExplosionGlow = new GameObject[2];
	
	private GameObject[] m_debrisPrefab = new GameObject[DEBRIS_TYPES];
	private GameObject sfx_Explosion_Land_0;
	private GameObject sfx_Explosion_Land_Big;
	private GameObject sfx_Explosion_Water;
	private GameObject m_FxPortalNucleus;
	private GameObject m_FxPortalBubbles;
	
	public static ExplosionFxManager GetInstance ()
	{
		return sm_Instance;
	}
	
	/// <summary>
	/// Bookkeeping for one live debris object: startTime finds the oldest entry, endTime decides
	/// expiry.
	/// </summary>
	struct DebrisFx 
	{
		public GameObject gameObject; // instantiated game object
		public float startTime; // Time.time
		public float endTime; // startTime + duration
	}
	/// <summary>
	/// Live entries occupy indexes 0 to m_numDebris-1 with no gaps, because removal swaps the last
	/// live entry into the freed slot.
	/// </summary>
	private DebrisFx[] m_activeDebris = new DebrisFx[MAX_DEBRIS];
	private int m_numDebris = 0;
	private GameObject m_debrisGroup = null; // Container under which the debris effects are instantiated.
	
	private const int SPARKS_TYPES = 2;
	private const int MAX_SPARKS = 200;
	private const float SPARKS_TIMEOUT = 1f;
	private GameObject[] m_sparksPrefab = new GameObject[SPARKS_TYPES];

	struct SparksFx 
	{
		public GameObject gameObject; // instantiated game object
		public float startTime; // Time.time
		public float endTime; // startTime + duration
	}
	/// <summary>
	/// Packed the same way as m_activeDebris, with m_numSparks live entries at the front.
	/// </summary>
	private SparksFx[] m_activeSparks = new SparksFx[MAX_SPARKS];
	private int m_numSparks = 0;
	
	private GameObject m_scorchMarkPrefab;
	
	/// <summary>
	/// Registers the singleton and builds the container before any Start runs; every debris, spark
	/// and sound object is later parented to that container.
	/// </summary>
	protected void Awake ()
	{
		sm_Instance = this;
		m_fxLoaded = false;
		m_debrisGroup = new GameObject ("Debris"); // Container under which the debris effects are instantiated.
		
		for (int i = 0; i < MAX_DEBRIS; ++i) {
			m_activeDebris[i] = new DebrisFx();
		}
		for (int i = 0; i < MAX_SPARKS; ++i) {
			m_activeSparks[i] = new SparksFx();
		}
	}
	
	protected void OnDestroy ()
	{
		sm_Instance = null;
	}
	
	/// <summary>
	/// Runs as a coroutine but only yields at its end, so all prefabs are assigned in one call
	/// before m_fxLoaded is set.
	/// </summary>
	IEnumerator Start()
	{
		m_FxExplosionFire[0] = OOB.PreloadAsset("Particles/Steam/fx_Explosion_Fire_Steam_0");
		m_FxExplosionDots[0] = OOB.PreloadAsset("Particles/Steam/fx_Explosion_Dots_Steam_0");
		m_FxExplosionSparks[0] = OOB.PreloadAsset("Particles/Steam/fx_Explosion_Sparks_Steam_0");
		m_FxExplosionGlow[0] = OOB.PreloadAsset("Particles/Steam/fx_Explosion_Glow_Steam_0");
		
		m_FxExplosionFire[1] = OOB.PreloadAsset("Particles/Steam/fx_Explosion_Fire_Steam_1");
		m_FxExplosionDots[1] = OOB.PreloadAsset("Particles/Steam/fx_Explosion_Dots_Steam_1");
		m_FxExplosionSparks[1] = OOB.PreloadAsset("Particles/Steam/fx_Explosion_Sparks_Steam_1");
		m_FxExplosionGlow[1] = OOB.PreloadAsset("Particles/Steam/fx_Explosion_Glow_Steam_1");

		m_FxPortalNucleus = OOB.PreloadAsset("Particles/fx_PortalFizz_Nucleus");
		m_FxPortalBubbles = OOB.PreloadAsset("Particles/fx_PortalFizz_Bubbles");
		
		sfx_Explosion_Land_0 = SystemAssets.Load("Audio/sfx_Explosion_Land_0") as GameObject;
		sfx_Explosion_Land_Big = OOB.PreloadAsset("Audio/sfx_Explosion_Land_Big");
		sfx_Explosion_Water = SystemAssets.Load("Audio/sfx_Explosion_Water") as GameObject;

		m_debrisPrefab[0] = OOB.PreloadAsset("Debris/oob_Debris01");
		m_debrisPrefab[1] = OOB.PreloadAsset("Debris/oob_Debris02");
		m_debrisPrefab[2] = OOB.PreloadAsset("Debris/oob_Debris03");
		
		m_sparksPrefab[0] = OOB.PreloadAsset("Sparks/oob_Spark01");
		m_sparksPrefab[1] = OOB.PreloadAsset("Sparks/oob_Spark02");
		m_scorchMarkPrefab = OOB.PreloadAsset("ScorchMarks/ScorchMark");

		m_fxLoaded = true;
		yield break;
	}
	
	/// <summary>
	/// Expires debris and sparks whose endTime has passed; nothing is checked while timeScale is
	/// zero.
	/// </summary>
	void Update()
	{
		if (Time.timeScale > 0.0f)
		{
			for (int i = 0; i < m_numDebris; ++i)
			{
				if (Time.time > m_activeDebris[i].endTime)
				{
					RemoveDebris(i);
					// RemoveDebris moved the last live entry into slot i, so stepping back makes
					// the loop test that moved entry too; if i was the last slot the count now
					// equals i and the loop just ends.
					if (i < m_numDebris)
						i--;
				} 
			}
			
			for (int i = 0; i < m_numSparks; ++i)
			{
				if (Time.time > m_activeSparks[i].endTime)
				{
					RemoveSpark(i);
					if (i < m_numSparks)
						i--;
				} 
			}
		}
	}
	
	/// <summary>
	/// Spawns pieces independent debris objects with identical parameters; zero or a negative count
	/// spawns nothing.
	/// </summary>
	public void CreateDebris (int pieces, Vector3 position, float duration, int level = 0, float minSize = 1.0f, float maxSize = 3.0f, float maxSpawnRadius = 2.0f, float forceMag = 15.0f, float upwardBias = 2.0f)
	{
		for (int i = 0; i < pieces; ++i)
		{
			CreateDebris(position, duration, level, minSize, maxSize, maxSpawnRadius, forceMag, upwardBias);
		}
	}
	
	void CreateDebris (Vector3 position, float duration, int level = 0, float minSize = 1.0f, float maxSize = 3.0f, float maxSpawnRadius = 2.0f, float forceMag = 15.0f, float upwardBias = 2.0f)
	{
		// Evicting first keeps m_numDebris below MAX_DEBRIS, so the new entry always fits at index
		// m_numDebris.
		if (m_numDebris == MAX_DEBRIS)
		{
			KillOldestDebris();
		}
		
		// Moves the spawn point in a random direction by 0.1 to maxSpawnRadius units, e.g. 0.1 to
		// 2 with the default radius.
		float spawnRadius = UnityEngine.Random.Range(0.1f, maxSpawnRadius);
		Vector3 offset = new Vector3(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f));
		offset.Normalize();
		offset *= spawnRadius;
		position += offset;
		
		// Integer Random.Range excludes its maximum, so this yields 0, 1 or 2.
		int debrisType = UnityEngine.Random.Range(0, DEBRIS_TYPES);
		
		m_activeDebris[m_numDebris].startTime = Time.time;
		m_activeDebris[m_numDebris].endTime = Time.time + duration;
		
		// A prefab is instantiated only when the slot holds no object, so the random type matters
		// only then.
		if (m_activeDebris[m_numDebris].gameObject == null)
		{
			m_activeDebris[m_numDebris].gameObject = Instantiate(m_debrisPrefab[debrisType]) as GameObject;
		}
		m_activeDebris[m_numDebris].gameObject.active = true;
		m_activeDebris[m_numDebris].gameObject.transform.position = position;
		m_activeDebris[m_numDebris].gameObject.transform.localPosition = position;
		m_activeDebris[m_numDebris].gameObject.transform.forward = new Vector3(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f));
		m_activeDebris[m_numDebris].gameObject.transform.forward.Normalize();
		m_activeDebris[m_numDebris].gameObject.transform.parent = m_debrisGroup.transform;
		Rigidbody pieceRb = m_activeDebris[m_numDebris].gameObject.GetComponent<Rigidbody>();
		if (pieceRb != null)
		{
			// Collisions are switched off and the BoxCollider removed, so the piece moves on its
			// velocity and spin without hitting the world.
			pieceRb.detectCollisions = false;
		}
		
		BoxCollider pieceBc = m_activeDebris[m_numDebris].gameObject.GetComponent<BoxCollider>();
		if (pieceBc != null)
		{
			Destroy(pieceBc);
		}
		
		// A level above 0 multiplies the random size by level+1: a roll of 2 at level 2 gives a
		// scale of 6.
		float scale = UnityEngine.Random.Range(minSize, maxSize);
		if (level > 0)
		{
			scale *= level+1;
		}
		
		m_activeDebris[m_numDebris].gameObject.transform.localScale = new Vector3(scale, scale, scale); 
		
		// Up to upwardBias is added to y before normalising, tilting throws upward; after
		// normalising the speed equals forceMag, 15 by default.
		Vector3 ejectVelocity = new Vector3(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f));
		ejectVelocity.y += UnityEngine.Random.Range(0f, upwardBias);
		ejectVelocity.Normalize();
		ejectVelocity *= forceMag;
		
		m_activeDebris[m_numDebris].gameObject.rigidbody.velocity = ejectVelocity; 
		
		float tumbleRate = 100.0f; 
		// Each axis spins at a random -100 to 100 radians per second.
		Vector3 tumble = new Vector3(UnityEngine.Random.Range(-tumbleRate, tumbleRate), UnityEngine.Random.Range(-tumbleRate, tumbleRate), UnityEngine.Random.Range(-tumbleRate, tumbleRate));
		m_activeDebris[m_numDebris].gameObject.rigidbody.angularVelocity = tumble;
		
		// Level 1 burns with a 50% chance, since Range(0,2) returns 0 or 1; level 2 and above
		// always burns; level 0 never does.
		if (level > 0)
		{
			bool onFire = false;
			if (level == 1)
			{
				onFire = UnityEngine.Random.Range(0, 2) == 0 ? true : false;
			}
			else
			{
				onFire = true;
			}
			
			if (onFire)
			{
				FxManager fxManager = FxManager.GetInstance();
				if (fxManager != null)
				{
					// Fire and smoke are parented to the piece at its local origin so they travel
					// with it and go when the piece is destroyed.
					GameObject fireObj = fxManager.RequestPersistentFx(fxManager.m_debrisFire);
					if (fireObj != null)
					{
						Vector3 firePos = new Vector3(0,0,0);
						fireObj.transform.parent = m_activeDebris[m_numDebris].gameObject.transform;					
						fireObj.transform.position = new Vector3(0,0,0);
						fireObj.transform.localPosition = firePos;
					}
	
					GameObject smokeObj = fxManager.RequestPersistentFx(fxManager.m_debrisSmoke);
					if (smokeObj != null)
					{
						Vector3 smokePos = new Vector3(0,0,0);
						smokeObj.transform.parent = m_activeDebris[m_numDebris].gameObject.transform;					
						smokeObj.transform.position = new Vector3(0,0,0);
						smokeObj.transform.localPosition = smokePos;					
					}
				}
			}
		}
		
		// Only now does the new entry fall inside the live range.
		++m_numDebris;
	}

	/// <summary>
	/// Spawns pieces sparks with identical parameters; velocity is the emitter's motion, used both
	/// to advance and to push each spark.
	/// </summary>
	public void CreateSparks (int pieces, Vector3 position, float duration, float spread, Vector3 velocity, float upwardBias = 5.0f)
	{
		for (int i = 0; i < pieces; ++i)
		{
			CreateSparks(position, duration, spread, velocity, upwardBias);
		}
	}
	
	void CreateSparks (Vector3 position, float duration, float spread, Vector3 velocity, float upwardBias)
	{
		// Same eviction rule as debris, keeping m_numSparks below MAX_SPARKS.
		if (m_numSparks == MAX_SPARKS)
		{
			KillOldestSpark();
		}
		
		float spawnRadius = 0.2f;
		float spawnDistance = UnityEngine.Random.Range (0.5f, spawnRadius);
		Vector3 offset = Vector3.zero;
		offset.Normalize();
		offset *= spawnDistance;
		position += offset;
		
		int sparkType = 0;
		// Rolls under 0.2 pick type 0, about one spark in five; the rest use type 1.
		float randSparkType = UnityEngine.Random.Range (0f, 1f);
		if (randSparkType < 0.2f)
		{
			sparkType = 0; 
		}
		else
		{
			sparkType = 1; 
		}
		
		m_activeSparks[m_numSparks].startTime = Time.time;
		m_activeSparks[m_numSparks].endTime = Time.time + duration;
		
		// Unlike debris, any object still held by the slot is destroyed and a fresh spark is
		// instantiated every time.
		if (m_activeSparks[m_numSparks].gameObject != null)
		{
			Destroy(m_activeSparks[m_numSparks].gameObject);
		}
		m_activeSparks[m_numSparks].gameObject = Instantiate(m_sparksPrefab[sparkType]) as GameObject;
		m_activeSparks[m_numSparks].gameObject.transform.localPosition = position;
		m_activeSparks[m_numSparks].gameObject.transform.forward = new Vector3(0,0,1);
		m_activeSparks[m_numSparks].gameObject.transform.position = position;
		m_activeSparks[m_numSparks].gameObject.active = true;
		
		float movementMul = UnityEngine.Random.Range (1f, 3f);
		// Advances the spark by one to three frames of emitter travel: velocity (0,0,10), a 0.02 s
		// frame and multiplier 2 put it 0.4 units ahead.
		m_activeSparks[m_numSparks].gameObject.transform.position = position + velocity * Time.deltaTime * movementMul;
		m_activeSparks[m_numSparks].gameObject.transform.parent = m_debrisGroup.transform;
		
		// Random unit direction scaled to 0.5+spread, then upwardBias added straight to y: spread
		// 0.5 and bias 5 give a speed-1 scatter plus 5 upward.
		float size = 0.5f + spread;
		Vector3 ejectVelocity = new Vector3(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f));
		ejectVelocity.Normalize();
		ejectVelocity *= size;
		ejectVelocity.y += upwardBias;
		
		// Subtracting 4.5 times the emitter velocity throws sparks backward relative to its
		// motion: velocity (0,0,10) adds (0,0,-45).
		m_activeSparks[m_numSparks].gameObject.rigidbody.velocity = ejectVelocity - (velocity * 4.5f); 

		++m_numSparks;
	}
	
	/// <summary>
	/// Scans live entries for the smallest startTime; ties keep the lowest index since the test is
	/// strict. 255 means none found and lies above every valid index, as MAX_DEBRIS is 150.
	/// </summary>
	void KillOldestDebris()
	{
		if (m_numDebris > 0)
		{
			int oldestIndex = 255;
			float oldestTime = 1000000000000000.0f; // something large
			for (int i = 0; i < m_numDebris; ++i)
			{
				if (m_activeDebris[i].startTime < oldestTime)
				{
					oldestIndex = i;
					oldestTime = m_activeDebris[i].startTime;
				}
			}
			
			if (oldestIndex != 255)
			{
				RemoveDebris(oldestIndex);
			}
		}
	}
	
	/// <summary>
	/// Same scan over sparks; 255 still exceeds the highest spark index, 199.
	/// </summary>
	void KillOldestSpark()
	{
		if (m_numSparks > 0)
		{
			int oldestIndex = 255;
			float oldestTime = 1000000000000000.0f; // something large
			for (int i = 0; i < m_numSparks; ++i)
			{
				if (m_activeSparks[i].startTime < oldestTime)
				{
					oldestIndex = i;
					oldestTime = m_activeSparks[i].startTime;
				}
			}
			
			if (oldestIndex != 255)
			{
				RemoveSpark(oldestIndex);
			}
		}
	}
	
	/// <summary>
	/// Deactivates and destroys the object, then swaps the emptied slot with the last live one and
	/// shrinks the count, keeping entries packed. The emptied entry ends just past the live range
	/// with a null object and huge startTime. Indexes outside the live range are ignored.
	/// </summary>
	void RemoveDebris(int idx)
	{
		if (m_numDebris > 0 && idx < m_numDebris)
		{
			m_activeDebris[idx].gameObject.active = false;
			m_activeDebris[idx].startTime = 1000000000000000.0f;
		
			Destroy(m_activeDebris[idx].gameObject);
			m_activeDebris[idx].gameObject = null;
			
			if (idx < m_numDebris-1)
			{
				DebrisFx temp = m_activeDebris[idx];
				m_activeDebris[idx] = m_activeDebris[m_numDebris-1];
				m_activeDebris[m_numDebris-1] = temp;
			}
			--m_numDebris;
		}
	}
	
	/// <summary>
	/// Same swap-with-last removal as RemoveDebris, applied to the spark array.
	/// </summary>
	void RemoveSpark(int idx)
	{
		if (m_numSparks > 0 && idx < m_numSparks)
		{
			m_activeSparks[idx].gameObject.active = false;
			m_activeSparks[idx].startTime = 1000000000000000.0f;
		
			Destroy(m_activeSparks[idx].gameObject);
			m_activeSparks[idx].gameObject = null;
			
			if (idx < m_numSparks-1)
			{
				SparksFx temp = m_activeSparks[idx];
				m_activeSparks[idx] = m_activeSparks[m_numSparks-1];
				m_activeSparks[m_numSparks-1] = temp;
			}
			--m_numSparks;
		}
	}
	
	/// <summary>
	/// Puts an effect at position in both local and world space and points it along +Z; Unity's
	/// object truth test skips null or destroyed objects, and for a parented object the later world
	/// position wins.
	/// </summary>
	void SetParticlePosition (GameObject effect, Vector3 position)
	{
		if(effect)
		{
			effect.transform.localPosition = position;
			effect.transform.position = position;
			effect.transform.forward = new Vector3(0,0,1);
		}
	}
	
	public void CreatePortalFizz(Vector3 location)
	{
		FxManager fxManager = FxManager.GetInstance ();
		// Both fizz layers are requested at location and then repositioned there.
		GameObject nucleus = fxManager.RequestFx(m_FxPortalNucleus, location);
		GameObject bubbles = fxManager.RequestFx(m_FxPortalBubbles, location);
	
		SetParticlePosition(nucleus, location);
		SetParticlePosition(bubbles, location);
	}
	
	public void CreatePortalSplash (Vector3 location, Vector3 forward)
	{
		// The origin moves 3 units back along forward; the splash then sits 2 units forward and 1
		// up from that, netting 1 unit behind the given location and 1 unit up.
		location -= forward * 3.0f;
		FxManager fxManager = FxManager.GetInstance ();
		GameObject fireballSplash = fxManager.RequestFx(fxManager.m_warpgunSplashFx, location);
		GameObject fireballSplashGlow = fxManager.RequestFx(fxManager.m_warpgunSplashFxGlow, location);

		Vector3 splashLocation = location + forward * 2.0f + new Vector3(0.0f, 1.0f, 0.0f);
		if (fireballSplash != null)
		{
			SetParticlePosition(fireballSplash, location);

			fireballSplash.transform.forward = forward;
			fireballSplash.transform.localPosition = splashLocation;
			fireballSplash.transform.position = splashLocation;
		}
		SetParticlePosition(fireballSplashGlow, splashLocation);		
	}

	/// <summary>
	/// Builds a whole explosion at an already raised point: four particle layers with the variant
	/// picked by level, debris, a ground burst whose material also picks the sound, and a light
	/// flash.
	/// </summary>
	void CreateExplosionHelper(Vector3 location, int level=0)
	{
		FxManager fxManager = FxManager.GetInstance ();
		int index = level > 0 ? 1 : 0;

		GameObject fire  = fxManager.RequestFx(m_FxExplosionFire[index], location);
		GameObject dots  = fxManager.RequestFx(m_FxExplosionDots[index], location);
		GameObject sparks = fxManager.RequestFx(m_FxExplosionSparks[index], location);
		GameObject glow = fxManager.RequestFx(m_FxExplosionGlow[index], location);

		SetParticlePosition(fire, location);
		SetParticlePosition(dots, location);
		SetParticlePosition(sparks, location);
		SetParticlePosition(glow, location);
		
		// Integer range excluding 13, so 8 to 12 pieces, each lasting 3 seconds.
		int debrisPieces = UnityEngine.Random.Range(8, 13);
		float debrisDuration = 3.0f;
		
		CreateDebris(debrisPieces, location, debrisDuration, level);
		// The returned material only steers the sound; MAX_GROUND_MATERIALS stands for no
		// recognised ground.
		GROUND_MATERIAL mat = CreateGroundParticles(location);

		CreateExplosionSfx(location, level, mat);
		
		CreateLight( location, level );
	}

	/// <summary>
	/// Level 0 maps to the small flash, 1 to medium, and 2 or any other value, negatives included,
	/// to the big flash.
	/// </summary>
	void CreateLight(Vector3 location, int level)
	{
		PointLightManager lightManager = PointLightManager.GetInstance();
		if (lightManager != null)
		{
			PointLightManager.PointLightType eFlashType;
			switch (level)
			{
				case 0:
					eFlashType = PointLightManager.PointLightType.EXPLOSION_SMALL;
					break;

				case 1:
					eFlashType = PointLightManager.PointLightType.EXPLOSION_MED;
					break;

				case 2:
				default:
					eFlashType = PointLightManager.PointLightType.EXPLOSION_BIG;
					break;
			}
			lightManager.CreatePointLight(eFlashType, location);
		}
	}
	
	/// <summary>
	/// Level 2 and up always uses the big land sound, even over water; below that, water ground
	/// picks the water sound and anything else the default land sound.
	/// </summary>
	void CreateExplosionSfx(Vector3 location, int level, GROUND_MATERIAL mat)
	{
		GameObject sfx = sfx_Explosion_Land_0; 
		
		if (level >= 2)
		{
			sfx = sfx_Explosion_Land_Big;
		}
		else if (mat == GROUND_MATERIAL.WATER)
		{
			sfx = sfx_Explosion_Water;
		}
		
		GameObject fx = (GameObject)Object.Instantiate (sfx, location, Quaternion.identity);
		fx.transform.parent = m_debrisGroup.transform;
	}
	
	/// <summary>
	/// Builds a raycast mask with the Default and DrivableSurface layer bits; the &amp; 31 keeps
	/// that shift count between 0 and 31.
	/// </summary>
	private int LayerMaskWorld()
	{
		int layerMask = 0;
		
		layerMask = 1 << LayerMask.NameToLayer( "Default" );
		layerMask |= 1 << (LayerMask.NameToLayer( "DrivableSurface" ) & 31);
		
		return layerMask;
	}
	
	/// <summary>
	/// Casts 6 units straight down against world layers; on sand, water or dirt it spawns the
	/// matching ground burst and returns that material. A missing FxManager or GroundFxManager, no
	/// hit, or another material returns MAX_GROUND_MATERIALS and spawns nothing.
	/// </summary>
	GROUND_MATERIAL CreateGroundParticles(Vector3 location)
	{
		float rayLength = 6.0f;
		
		RaycastHit hit;
		FxManager fxManager = FxManager.GetInstance();
		if (fxManager == null)
		{
			return GROUND_MATERIAL.MAX_GROUND_MATERIALS;
		}
		
		GroundFxManager gfxManager = GroundFxManager.GetInstance();
		if (gfxManager == null)
		{
			return GROUND_MATERIAL.MAX_GROUND_MATERIALS;
		}
		
		int layerMask = LayerMaskWorld();  
		if( Physics.Raycast( location, Vector3.down, out hit, rayLength, layerMask) )
		{
			Collider col = hit.collider;
			GROUND_MATERIAL matId = gfxManager.GetGroundMatID(col.material);
			GameObject fx = null;
			
			switch (matId)
			{
				case GROUND_MATERIAL.SAND:
					fx = fxManager.m_groundExplosionSand;
					break;
				case GROUND_MATERIAL.WATER:
					fx = fxManager.m_groundExplosionWater;
					break;
				case GROUND_MATERIAL.DIRT:
					fx = fxManager.m_groundExplosionDirt;
					break;
				default:
					return GROUND_MATERIAL.MAX_GROUND_MATERIALS;
			}
			
			GameObject obj = fxManager.RequestFx(fx, location);
			SetParticlePosition(obj, location);
			return matId;
		} // end if raycast hit
		return GROUND_MATERIAL.MAX_GROUND_MATERIALS;
	}
	
	/// <summary>
	/// Projects scorch decals onto surfaces within 6 units, with count and orientation set by the
	/// device graphics class. The default orientation turns the prefab's forward downward; Q1 and
	/// Q2 use identity instead, Q0 makes none, and Q5 casts five rays.
	/// </summary>
	void MakeScorchMark(Vector3 location, float fireDuration = 0.0f)
	{
		int numGeneratedScorchMarks = 1;
		
		Quaternion surfaceOrientation = Quaternion.FromToRotation(Vector3.forward, -Vector3.up);
		OOB.DeviceGfxPerformance gfxClass = OOB.GetDeviceGfxPerformance();
		switch (gfxClass)
		{
			case OOB.DeviceGfxPerformance.Q0_Low_NonRetina:	// no scorch marks for this class
				return;
				
			case OOB.DeviceGfxPerformance.Q1_Medium_NonRetina:
			case OOB.DeviceGfxPerformance.Q2_Medium_Retina:
				surfaceOrientation = Quaternion.identity;
				break;
				
			case OOB.DeviceGfxPerformance.Q3_High_Retina:
			case OOB.DeviceGfxPerformance.Q4_High_NonRetina:
				break;
				
			case OOB.DeviceGfxPerformance.Q5_PC:
				numGeneratedScorchMarks = 5;
				break;
		}

		float rayLength = 6f;
		
		RaycastHit hit;

		int layerMask = LayerMaskWorld();
			
		// Ray i maps to a direction: 0 down, 1 right, 2 left, 3 forward, 4 back, so classes below
		// Q5 cast only the downward ray.
		for (int i=0; i<numGeneratedScorchMarks; i++)
		{
			Vector3 rayDirection;
			switch (i)
			{
				case 0:
					rayDirection = Vector3.down;
					break;
				case 1:
					rayDirection = Vector3.right;
					break;
				case 2:
					rayDirection = Vector3.left;
					break;
				case 3:
					rayDirection = Vector3.forward;
					break;
				case 4:
				default:
					rayDirection = Vector3.back;
					break;
			}
			
			if( Physics.Raycast( location, rayDirection, out hit, rayLength, layerMask) )
			{
				ScorchMarkManager scorchMarkManager = ScorchMarkManager.GetInstance();
				if (scorchMarkManager != null)
				{
					// The manager is asked with the explosion location, not the hit point; a
					// refusal skips this ray entirely.
					if (scorchMarkManager.RequestScorchMark(location))
					{
						bool bDecalGenerated = false;
						// The decal object starts at the hit point and gets the struck object, the
						// collider's material and a size of 8 so GenerateDecal can fit it; a
						// failed decal leads to its destruction below.
						GameObject scorchMarkObj = Instantiate(m_scorchMarkPrefab, hit.point, surfaceOrientation) as GameObject;
						if (scorchMarkObj != null)
						{
							ScorchMarks scorchMarkComponent = scorchMarkObj.gameObject.GetComponent<ScorchMarks>();
							if (scorchMarkComponent)
							{
								Collider col = hit.collider;
								GameObject otherGuy = col.gameObject;
								float scorchMarkScale = 8f; // decal size
								scorchMarkComponent.otherGuy = otherGuy;
								
								GroundFxManager gfxManager = GroundFxManager.GetInstance();
								GROUND_MATERIAL matId = GROUND_MATERIAL.MAX_GROUND_MATERIALS;
								if (gfxManager != null)
								{
									matId = gfxManager.GetGroundMatID(col.material);
								}
								
								bDecalGenerated = scorchMarkComponent.GenerateDecal(matId, otherGuy, scorchMarkScale, gfxClass, hit.normal);
								
								if (fireDuration > 0.0f)
								{
									// The fire's forward follows the surface normal at the hit.
									Quaternion fireOrientation = Quaternion.FromToRotation(Vector3.forward, hit.normal);
									scorchMarkComponent.SetOnFire(fireDuration, fireOrientation);
								}
							}
							else
							{
								Debug.Log("Scorch mark gameObject missing ScorchMarks component (check prefab)");
							}
						}
						
						if (!bDecalGenerated && scorchMarkObj != null)
						{
							Destroy(scorchMarkObj); // decal failed to be created on surface (don't need gameObject in scene - clear it up)
						}
					}
				}
				else
				{
					Debug.Log("Scorch mark manager isn't alive");
				}
			} // end if raycast hit
		}
	}
	
	
	/// <summary>
	/// Raises the point 1 unit first, so the 6-unit ground rays reach 5 units below the given
	/// location; these scorch marks carry no fire.
	/// </summary>
	public void CreateExplosion(Vector3 location, int level = 0)
	{
		location.y++;
		CreateExplosionHelper(location, level);
		MakeScorchMark(location);
	}
	
	/// <summary>
	/// Always uses level-0 effects and sets the scorch marks burning for fireDuration; 0 or less
	/// leaves them unlit.
	/// </summary>
	public void CreateExplosionWithFire (Vector3 location, float fireDuration)
	{
		location.y++;
		CreateExplosionHelper(location, 0);
		MakeScorchMark(location, fireDuration);		
	}
}
