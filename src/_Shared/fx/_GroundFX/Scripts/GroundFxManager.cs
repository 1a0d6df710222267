/*
 * Maps physics materials to ground surface types by name and hands out the particle prefabs for
 * each type. Start loads the ground and collision prefabs listed in m_MaterialMapping and then
 * sets m_fxLoaded. GetGroundMatID trims the material name, looks it up in the name table and
 * caches the result per PhysicMaterial; GetGroundFx and GetCollisionFx turn that type into a
 * prefab, returning null for the sentinel or for slots with no path.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public enum GROUND_MATERIAL
{
	DIRT = 0,
	SAND,
	GRASS,
	WATER,
	WALL,
	ROAD,
	METAL,
	WOOD,
	MAX_GROUND_MATERIALS,
	/// <summary>
	/// NONE and OOB_GMAT_AIRBORNE sit after MAX_GROUND_MATERIALS, so they fall outside the
	/// per-material arrays and the Get...Fx methods return null for them.
	/// </summary>
	NONE, OOB_GMAT_AIRBORNE	// not ground: no surface yet, and in the air
}


public class GroundFxManager : MonoBehaviour
{
	private const int MAX_CACHED_MATERIALS = 80;
	
	private static GroundFxManager sm_Instance;
	
	// Map texture names to ground material types
	private static Dictionary<string, GROUND_MATERIAL> m_NameTable_b = new Dictionary<string, GROUND_MATERIAL>(System.StringComparer.CurrentCultureIgnoreCase) {
		{ "PMat_Dirt",     GROUND_MATERIAL.DIRT},
		{ "PMat_Sand",     GROUND_MATERIAL.SAND},
		{ "PMat_Grass",    GROUND_MATERIAL.GRASS},
		{ "PMat_Water",    GROUND_MATERIAL.WATER},
		{ "PMat_Wall",     GROUND_MATERIAL.WALL},
		{ "PMat_Road",     GROUND_MATERIAL.ROAD},
		{ "PMat_Asphalt",  GROUND_MATERIAL.ROAD},
		{ "PMat_Barrier",  GROUND_MATERIAL.METAL},
		{ "PMat_Metal",    GROUND_MATERIAL.METAL},
		{ "PMat_Wood",     GROUND_MATERIAL.WOOD},
	};

	// Map ground material types to asset paths
	private static string[,] m_MaterialMapping = new string[(int)GROUND_MATERIAL.MAX_GROUND_MATERIALS, 2] {
		{ "Particles/fx_Ground_Dirt",  null },   // DIRT
		{"Particles/fx_Ground_Sand",   null },   // SAND
		{ "Particles/fx_Ground_Grass", null },   // GRASS
		{ "Particles/fx_Ground_Water", null },   // WATER
		{ null,					   "Particles/fx_Collision_Dirt" },
		{ null,					   null },
		{ null,					   null },
		{ null,					   null },
	};

	// MEMBERS

	private Dictionary<PhysicMaterial, GROUND_MATERIAL> m_materialCache
		= new Dictionary<PhysicMaterial, GROUND_MATERIAL>( MAX_CACHED_MATERIALS );

	/// <summary>
	/// Indexed by GROUND_MATERIAL and filled by Start; column 0 of m_MaterialMapping feeds this
	/// array and column 1 feeds m_collisionFxResources, so slots with a null path stay null.
	/// </summary>
	GameObject[]			m_groundFxResources = new GameObject[(int)GROUND_MATERIAL.MAX_GROUND_MATERIALS];
	GameObject[]			m_collisionFxResources = new GameObject[(int)GROUND_MATERIAL.MAX_GROUND_MATERIALS ];
	
	
	// Construct
	void Awake() {
		sm_Instance = this;
		m_fxLoaded = false;
	}


	// Destruct
	void OnDestroy() {
		sm_Instance = null;
	}


	/// <summary>
	/// Loads every prefab in one pass and yields nothing, so m_fxLoaded is already true when the
	/// coroutine ends on its first step.
	/// </summary>
	IEnumerator Start() {
		for (int i = 0; i < (int) GROUND_MATERIAL.MAX_GROUND_MATERIALS; ++i) {
			string	groundFxName = m_MaterialMapping[i,0];
			if (groundFxName != null)
				m_groundFxResources[i] = SystemAssets.Load(groundFxName) as GameObject;
			string	collisionFxName = m_MaterialMapping[i,1];
			if (collisionFxName != null)
				m_collisionFxResources[i] = SystemAssets.Load(collisionFxName) as GameObject;
		}
		m_fxLoaded = true;

		yield break;
	}
	

	// Singleton access
	public static GroundFxManager GetInstance() {
		return sm_Instance;
	}


	public GROUND_MATERIAL GetGroundMatID(PhysicMaterial physMaterial) {
		if( !physMaterial )
		{
			// MAX_GROUND_MATERIALS is the "unknown" result, used for a missing material, an
			// unmapped name or a full cache.
			return GROUND_MATERIAL.MAX_GROUND_MATERIALS;
		}
		
		GROUND_MATERIAL cachedType = GROUND_MATERIAL.MAX_GROUND_MATERIALS;		
		if( m_materialCache.TryGetValue( physMaterial, out cachedType ) ) {
			// We know it already!
			return cachedType;
		}

		string	materialName = physMaterial.name;
		// Keeps the text before the first '(' or space, so "PMat_Dirt (Instance)" becomes
		// "PMat_Dirt"; the table lookup then ignores case.
		materialName = materialName.Split( new char[] { '(', ' ' }, 2 )[0];
		bool	found = m_NameTable_b.TryGetValue( materialName, out cachedType );
		// Unknown names are not cached, so they are split and looked up again on every call.
		if (!found)
			return GROUND_MATERIAL.MAX_GROUND_MATERIALS;
		// Once 80 entries are cached, new materials return MAX_GROUND_MATERIALS even when their
		// name was recognised.
		if( m_materialCache.Count < MAX_CACHED_MATERIALS )
		{
			// Room in the cache, cache it up
			m_materialCache.Add( physMaterial, cachedType );
			return cachedType;
		}
		else
		{
			Debug.LogWarning( "Tell Morgan to increase the size of GroundFxManager's MAX_CACHED_MATERIALS!" );
			return GROUND_MATERIAL.MAX_GROUND_MATERIALS;
		}
	}
	
	public GameObject GetGroundFx(PhysicMaterial physMaterial) {
		GROUND_MATERIAL	matID = GetGroundMatID(physMaterial);
		return GetGroundFx( matID );
	}
	
	public GameObject GetGroundFx( GROUND_MATERIAL matID ) {
		// The enum comparison rejects the sentinel and the values after it before they can index
		// the array.
		return (matID) < GROUND_MATERIAL.MAX_GROUND_MATERIALS ? m_groundFxResources[(int) matID] : null;
	}
	
	public GameObject GetCollisionFx( PhysicMaterial physMaterial ) {
		GROUND_MATERIAL	matID = GetGroundMatID(physMaterial);
		return GetCollisionFx(matID);
	}
	
	public GameObject GetCollisionFx( GROUND_MATERIAL matID ) {
		return (matID) < GROUND_MATERIAL.MAX_GROUND_MATERIALS ? m_collisionFxResources[(int) matID] : null;
	}
	public bool m_fxLoaded
	{
		get;
		protected set;
	}
}
