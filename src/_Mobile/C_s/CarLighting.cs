/*
 * Resolves a car's paint, stripe, decal, reflection and glass-tint choices from packed preset
 * indices, and pushes them into the shaders of every material under the car's topmost parent. In
 * Start it gathers those materials into m_materials and tags each with a kind ID in the parallel
 * m_materialIDs array. It also picks one paint material's mesh and slot for the hull effect. After
 * that, each Update runs UpdateShaders: dirty flags decide when shaders are swapped
 * (m_changeShaders) and when colors and textures are re-sent (m_changePaintShaderVars,
 * m_changeBrakeLight). Status calls such as SetCharred and SetOOB store timers, and UpdateHullFx
 * turns them into fading amounts on the HullFx component each frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class CarLighting : MonoBehaviour 
{
	/// <summary>
	/// Awake resets this and m_garageCar to false, so callers must set them after Awake and before
	/// Start for SetupHullFx and DestroyHullFx to skip the hull effect.
	/// </summary>
	public  bool				m_cloned;
	public  bool				m_garageCar;

	/// <summary>
	/// Filled by SetupGFX; stays null until then, and UpdateShaders returns early while it is null.
	/// </summary>
	private Material[] 			m_materials;
	private bool				m_braking;
	/// <summary>
	/// Dirty flag for the _Braking value; SetBrake sets it only when the braking state actually
	/// flips.
	/// </summary>
	private bool                m_changeBrakeLight;

#region stored color/lighting settings

	// preset colors
	private int 				m_paintColorPrimaryIdx;
	/// <summary>
	/// The paint, stripe and decal color indices pack an upgrade id in the high bits and a variant
	/// in the low 8 bits, e.g. id 5 with variant 3 is 5 &lt;&lt; 8 | 3 = 1283. The fallback path of
	/// GenerateRandomColors stores plain small numbers instead.
	/// </summary>
	private int					m_paintColorSecondaryIdx;
	private int					m_stripeColorPrimaryIdx;
	private int					m_decalColorIdx;
	private int					m_reflectionColorIdx;
	private int					m_glassTintColorIdx;

	// stripe & decal; not color related but packaged with the confid colors so we'll put them here as well
	private int					m_stripeIdx;
	/// <summary>
	/// Stripe and decal indices use the same packing; DownloadTexture splits them back into upgrade
	/// id and image number, and 0 means no texture.
	/// </summary>
	private int					m_decalIdx;

	// actual color values based on the idxs above
	public  Vector4				m_paintColorPrimary;
	public 	Vector4				m_paintColorSecondary;
	public 	Vector4				m_stripeColorPrimary;
	public	Vector4				m_reflectionColor;
	public  Vector4				m_glassTintColor;
	public  Vector4				m_decalColor;

	private StreamingTexture 	m_stripe;
	private StreamingTexture 	m_decal;

	private bool				m_railgunHit;
	private float				m_railgunHitTimeout;
	private Vector4					m_shockLightPos;
	private Vector4					m_shockLightColor;
	private float				m_shockTimer;
	
	/// <summary>
	/// m_changeShaders makes the next UpdateShaders reassign shaders, and that in turn sets
	/// m_changePaintShaderVars so the colors are re-sent once.
	/// </summary>
	private bool				m_changeShaders;
	private bool				m_changePaintShaderVars;
	/// <summary>
	/// Parallel to m_materials: 3 is a paint material, 0 to 4 index the FxManager default shader
	/// names, and -1 leaves the material untouched.
	/// </summary>
	private int[]				m_materialIDs;
	public  int					m_paintFinishIdx;
	
	private bool				m_charred;
	/// <summary>
	/// Absolute end time plus the inverse duration, so the charred amount falls from 1 to 0
	/// linearly as Time.time reaches the end.
	/// </summary>
	private float				m_charedTimeout;
	private float				m_invCharredTime;
	
	private bool				m_OOBActive;
	private float				m_OOBTimeout;
	private float				m_invOOBTime;
	
	private bool				m_inkOutline;
	private bool				m_inkOutline2;
	public 	float				m_inkOutlineSize = 2.0f;
	public 	Vector4				m_inkOutlineOffset = new Vector4( 0, -0.03f, 0, 0);
	public	Vector4				m_inkColor;
	
	public MeshFilter			m_carMeshFilter;
	/// <summary>
	/// Material slot of the paint material whose mesh feeds the hull effect; -1 means none found
	/// yet.
	/// </summary>
	public  int					m_hullMeshIndex;
	public HullFx				m_hullFx;

	/// <summary>
	/// Only sent to the shader by paint finish 7, as _FadeParms.
	/// </summary>
	public	Vector4				m_TTBfadeParms;
#endregion	

	/// <summary>
	/// Lets RestartRace run SetupGFX itself if it is called before Start.
	/// </summary>
	private bool				m_setupGFX;

	// ---------------------------------------------------------
	// INITIALIZATION

	private void Awake() 
	{
		// Initialize car color/paint/whatnot
		m_railgunHit			= false;

		// Stripe, decal and finish are zeroed first because GenerateRandomColors does not assign
		// every output in every branch, and the fields that remain unset keep these values.
		m_stripeIdx				= 0;
		m_decalIdx				= 0;
		m_inkOutline			= false;
		m_inkOutline2			= false;

		m_paintFinishIdx		= 0;

		// Every car starts with random choices; a later SetCarColorsFromConfig or CopyCarColors
		// overwrites them.
		GenerateRandomColors( ref m_paintColorPrimaryIdx, ref m_paintColorSecondaryIdx, ref m_stripeColorPrimaryIdx, ref m_decalColorIdx, ref m_reflectionColorIdx, ref m_glassTintColorIdx, ref m_stripeIdx, ref m_decalIdx ,ref m_paintFinishIdx);
		ApplyPresetColors();
		
		m_cloned				= false;
		m_garageCar				= false;
		
		m_setupGFX				= false;
		
		// stuff for the hull
		m_hullMeshIndex			= -1;
		// With the -1 hull index, this must hold before FindAllMaterials runs in Start, so the
		// first paint material found can claim the hull.
		m_carMeshFilter 		= null;
	}
	
	private void Start()
	{
		// Material gathering is deferred to Start so flags such as m_cloned, set after the object
		// is created, are already in place.
		SetupGFX();		
	}
	
	private void OnDestroy()
	{
		// DestroyHullFx skips cloned and garage cars, matching SetupHullFx, which never built a
		// hull for them.
		DestroyHullFx();
	}

	/// <summary>
	/// Order matters: FindAllMaterialsTopLevel also chooses m_carMeshFilter and m_hullMeshIndex,
	/// which SetupHullFx then uses.
	/// </summary>
	private void SetupGFX()
	{
		m_materials = FindAllMaterialsTopLevel( gameObject );
		EnumerateMaterials();
		SetupHullFx();
		
		m_setupGFX = true;
	}

	private void SetupHullFx()
	{
		// Cloned and garage cars get no HullFx component at all, so every later hull call sees a
		// null m_hullFx and does nothing.
		if( m_cloned || m_garageCar )
			return;

		// find the material we want to base our hull FX on
		
		if( m_carMeshFilter == null )
		{
			Debug.LogError( "CarLighting: a car is missing a MeshFilter!" );
		}

		// The component is still created without a mesh filter; only the status hull build is
		// skipped in that case.
		CreateHullFxComponent();

		if( m_hullFx != null && m_carMeshFilter != null  )
		{
			// pull the mesh from the material we are going to base our new hull upon
			m_hullFx.CreateGenericStatusHull( m_carMeshFilter.mesh, m_hullMeshIndex );
		}
		
		// Starts with no status effect, and clears the charred and OOB flags.
		EnableHullFx( false );
	}

	/// <summary>
	/// Walks up to the root so that materials on sibling parts of the car are included, whichever
	/// child this component sits on.
	/// </summary>
	private Material[] FindAllMaterialsTopLevel( GameObject obj )
	{
		if( obj == null )
		{
			return( null );
		}
		
		if( obj.transform.parent != null )
		{
			return( FindAllMaterialsTopLevel( obj.transform.parent.gameObject ) );
		}
		
		return( FindAllMaterials( obj ) );		
	}
	
	/// <summary>
	/// Recursive depth-first gather: each node's own renderer materials come first in the result,
	/// followed by its children's arrays in child order.
	/// </summary>
	private Material[] FindAllMaterials( GameObject obj )
	{
		if( obj == null )
		{
			return( null );
		}
		
		Material[]		childmats = null;
		Material[]		materials = null;
		Material[]		allmaterials = null;
		
		// Children are visited before this node's renderer, so a paint material found here runs
		// its hull check after its descendants' checks.
		int nChildren = obj.transform.GetChildCount();
		if( nChildren > 0 )
		{
			Material[][] childMaterials = null;
			int	totalMaterials = 0;
			
			childMaterials = new Material[nChildren][];	
			
			for( int i = 0; i < nChildren; i++ )
			{
				Transform tx = obj.transform.GetChild( i );
				if( tx == null || tx.gameObject == null ) 
					continue;
				
				// Each child's result is kept so the total size is known before one combined array
				// is allocated and filled.
				childMaterials[i] = FindAllMaterials( tx.gameObject );
				if( childMaterials[i] != null )
				{
					totalMaterials += childMaterials[i].Length; 
				}
			}
			
			int index = 0;
			childmats = new Material[totalMaterials];
			for( int i = 0; i < nChildren; i++ )
			{
				if( childMaterials[i] != null )
				{
					childMaterials[i].CopyTo( childmats, index );
					
					index += childMaterials[i].Length;
				}
			}
		}
		
		// Renderer.materials gives this renderer its own material instances, so later shader and
		// color changes affect only this car.
		if( obj.renderer != null )
		{
			obj.renderer.useLightProbes = true;
			materials = obj.renderer.materials;
			for( int i = 0; i < materials.Length; i++ )
			{			
				Shader shader = materials[i].shader;		
				if( shader )
	            {
					int materialID = GetMaterialID( shader.name );
					if( materialID == 3 )
					{
						// hit this one.
						bool bOverwatch = false;
						// The first paint material always claims the hull, but any object whose
						// name contains "LOD0" overrides an earlier claim. The last LOD0 match
						// visited wins.
						if( m_hullMeshIndex == -1 )
						{
							bOverwatch = true;
						}
						if( OOB.strstr( obj.name, "LOD0" ) )
						{
							bOverwatch = true;
						}
						if( bOverwatch )
						{
							m_carMeshFilter = obj.GetComponent<MeshFilter>();
							m_hullMeshIndex = i;
						}
					}
	            }
			}
		}

		// A node with neither a renderer nor materials in its subtree returns null, and its parent
		// drops it from the count.
		if( materials != null && childmats != null )
		{
			
			allmaterials = new Material[materials.Length + childmats.Length];
			materials.CopyTo( allmaterials, 0 );
			childmats.CopyTo( allmaterials, materials.Length );
			
		} else if( materials != null ) 
		{
			
			allmaterials = materials;
			
		} else if( childmats != null ) 
		{
			
			allmaterials = childmats;
			
		} 
		
		return( allmaterials );
	}
	
	private void EnumerateMaterials()
	{
		// A material with a null shader keeps the array default of 0.
		m_materialIDs = new int[m_materials.Length];
		for( int i = 0; i < m_materials.Length; i++ )
		{			
			Shader shader = m_materials[i].shader;			
			if( shader )
            {
				m_materialIDs[i] = GetMaterialID( shader.name );
				
			}
		}
	}
	
	// ---------------------------------------------------------
	// CAR COLORS

	public void RestartRace()
	{
		m_changeShaders 		= true;
		m_OOBActive 			= false;
		m_inkOutline 			= false;
		m_inkOutline2 			= false;
		m_charred 				= false;
		m_railgunHit 			= false;
		m_braking				= false;
		m_changeBrakeLight		= true;

		// Lets a restart come before Start without a null material list.
		if( !m_setupGFX ) SetupGFX();
		EnableHullFx( false );
		
		// Applies the shader swap right away instead of waiting for the next Update.
		UpdateShaders();
	}

	public void CopyCarColors( GameObject car )
	{
		if( car == null )
			return;
		
		// The other car's component may sit on any child, matching how FindAllMaterialsTopLevel
		// spans the whole hierarchy.
		CarLighting cl = car.GetComponentInChildren<CarLighting>();
		if( cl )
		{
			m_paintColorPrimaryIdx 	= cl.m_paintColorPrimaryIdx;
			m_paintColorSecondaryIdx= cl.m_paintColorSecondaryIdx;
			m_stripeColorPrimaryIdx = cl.m_stripeColorPrimaryIdx;
			m_decalColorIdx 		= cl.m_decalColorIdx;
			m_reflectionColorIdx 	= cl.m_reflectionColorIdx;
			m_glassTintColorIdx 	= cl.m_glassTintColorIdx;
			
			m_stripeIdx				= cl.m_stripeIdx;
			m_decalIdx				= cl.m_decalIdx;

			m_paintFinishIdx		= cl.m_paintFinishIdx;			

			// Only indices are copied; the color vectors are rebuilt from them here so both cars
			// resolve through the same preset table.
			ApplyPresetColors();
			
			m_changeShaders 		= true;
		}
	}

	public void SetCarColorsFromConfig (CarConfig config, bool updateShadersImmediately )
	{
		m_paintColorPrimaryIdx 	= config.PaintColorPrimary;
		m_paintColorSecondaryIdx= config.PaintColorSecondary;
		m_stripeColorPrimaryIdx = config.StripeColor;
		m_decalColorIdx 		= config.DecalColor;
		m_reflectionColorIdx 	= config.ReflectionColor;
		m_glassTintColorIdx 	= config.GlassTintColor;
		
		m_stripeIdx				= config.StripeIndex;
		m_decalIdx				= config.DecalIndex;

		m_paintFinishIdx		= config.PaintFinishIndex;

		// Textures are requested from the new stripe and decal indices before the shader refresh
		// that later reads m_stripe and m_decal.
		DownloadStripeTexture();
		DownloadDecalTexture();
		
		ApplyPresetColors();
		
		m_changeShaders 		= true;
		
		// When false, the swap waits for the next Update, which calls UpdateShaders anyway.
		if( updateShadersImmediately )
			UpdateShaders();
	}
	
	public void PopulateConfig( ref CarConfig config )
	{
		config.PaintColorPrimary 	= m_paintColorPrimaryIdx;
		config.PaintColorSecondary 	= m_paintColorSecondaryIdx;
		config.StripeColor			= m_stripeColorPrimaryIdx;
		config.DecalColor 			= m_decalColorIdx;
		config.ReflectionColor 		= m_reflectionColorIdx;
		config.GlassTintColor 		= m_glassTintColorIdx;
		
		config.StripeIndex 			= m_stripeIdx;
		config.DecalIndex 			= m_decalIdx;

		config.PaintFinishIndex		= m_paintFinishIdx;

		// Also forces a shader and color refresh on the next UpdateShaders.
		m_changeShaders = true;
	}
	
	// take this cars lighting and publish it to an object (like a weapon)
	public void CopyCarColorsTo( Renderer weaponRenderer )
	{
		if( weaponRenderer == null )
		{
			return;
		}
		
		// Only paint materials (ID 3) on the weapon are changed, and only their shader and finish
		// variables; the car's color vectors are not copied.
		for( int i = 0; i < weaponRenderer.materials.Length; i++ )
		{			
			Shader shader = weaponRenderer.materials[i].shader;			
			if( shader )
            {
				int materialID = GetMaterialID( shader.name );
				if( materialID == 3 ) // metalish
				{
					
					Shader finishShader = CarPaintFinishTable.SetShader( m_paintFinishIdx );
					if( finishShader )
					{
						weaponRenderer.materials[i].shader = finishShader;
						
						CarPaintFinishTable.FillShaderVars( weaponRenderer.materials[i], m_paintFinishIdx);
					}
						
				}
            }
		}	
	}
	
	// ---------------------------------------------------------
	// DECALS


	private void DownloadStripeTexture()
	{
		// An index of 0 or below means no stripe, which SetStripesAndDecals treats as a zeroed
		// stripe color.
		if( m_stripeIdx > 0 )
			m_stripe = DownloadTexture( m_stripeIdx );
		else
			m_stripe = null;
	}
	
	private void DownloadDecalTexture()
	{
		if( m_decalIdx > 0 )
			m_decal = DownloadTexture( m_decalIdx );
		else
			m_decal = null;
		
	}
	
	/// <summary>
	/// Without the profile object, or with an id of 0 or an unknown upgrade, this returns null, the
	/// same as no texture.
	/// </summary>
	private StreamingTexture DownloadTexture( int decalIdx ) 
	{
		GameObject gameobj = GameObject.Find( "PlayerProfileData" );
		if( gameobj != null )
		{
			PlayerProfileData profile = gameobj.GetComponent<PlayerProfileData>();		

			// Splits the packed index: e.g. 1283 gives upgrade id 1283 >> 8 = 5 and image number
			// 1283 & 0xff = 3, which becomes "03" in the path.
			int dindex	= decalIdx >> 8;
			Upgrade upgrade = dindex > 0 ? profile.GetUpgrade(dindex) : null;
			if( upgrade != null )
			{
				string resourceName = "images/" + upgrade.assetName + "/" + (decalIdx & 0xff).ToString("D2");
				
				
				return DownloadTexture( PlayerProfileData.oobStorageUrl + resourceName + ".png", resourceName );
			}
		}
		return null;
	}

	
	/// <summary>
	/// The returned object may still be unloaded; the download fills it in later, and readers must
	/// check loaded before using texture.
	/// </summary>
	private StreamingTexture DownloadTexture( string url, string resourceName ) 
	{
		StreamingTexture newStreamingTexture = new StreamingTexture();
		
		{
			
			// Three sources in order: the CustomDecal cache by URL, then a bundled asset under the
			// same resource name, then a network download.
			Texture2D cachedTexture = CustomDecal.IsCached( url );
			if( cachedTexture )
			{
				newStreamingTexture.texture = cachedTexture;
				newStreamingTexture.loaded = true;
			} 
			else 
			{
				// first try a default one
				if( resourceName != null )
				{
					Texture2D defaultTexture = SystemAssets.Load( resourceName ) as Texture2D;
					if( defaultTexture != null )
					{
						newStreamingTexture.texture = defaultTexture;
						newStreamingTexture.loaded = true;
					}
				}
				
				if( newStreamingTexture.loaded == false ) 
				{
					// spawn off a WWW decal downloader
					print( "Downloading : " + url );
					CustomDecal newDecal = new CustomDecal( newStreamingTexture );
					// The coroutine runs on this MonoBehaviour, so it stops if the car object is
					// disabled or destroyed first.
					StartCoroutine( newDecal.StartDownload( url ) );
				}
				
			}
		}
		
		
		return( newStreamingTexture );
	}
		
	// ---------------------------------------------------------
	// OOB / Status Effects

	public void SetBrake( bool braking ) 
	{
		// Time.deltaTime is 0 while time is scaled to zero, so braking changes during a pause are
		// ignored.
		if( Time.deltaTime > 0.0f ) 
		{			
			if( m_braking != braking )
			{
				m_changeBrakeLight = true;
			}
			
			m_braking = braking;			
		}
	}


	// ---------------------------------------------------------
	// COLOR PRESET STATIC STUFF

	
	/// <summary>
	/// Generates the random colors.
	/// </summary>
	/// <param name='paintColorPrimary'>
	/// Paint color primary.
	/// </param>
	/// <param name='paintColorSecondary'>
	/// Paint color secondary.
	/// </param>
	/// <param name='stripeColorPrimary'>
	/// Stripe color primary.
	/// </param>
	/// <param name='decalColor'>
	/// Decal color.
	/// </param>
	/// <param name='reflectionColor'>
	/// Reflection color.
	/// </param>
	/// <param name='glassTintColor'>
	/// Glass tint color.
	/// </param>
	
	public static void GenerateRandomColors( ref int paintColorPrimary, ref int paintColorSecondary, ref int stripeColorPrimary, ref int decalColor, ref int reflectionColor, ref int glassTintColor, ref int stripeIndex, ref int decalIndex, ref int paintFinishIdx )
	{
		// randomize some stuff
		
		GameObject gameobj = GameObject.Find( "PlayerProfileData" );
		// With a profile, choices come from owned upgrades; without one, plain preset indices are
		// drawn and config overrides may apply. Reflection and glass tint are assigned only in the
		// fallback branch.
		if( gameobj != null )
		{
			// get the user defined color sets
			PlayerProfileData profile = gameobj.GetComponent<PlayerProfileData>();
			
			// paint
			List<Upgrade> colors = profile.GetUpgradesByType(eUpgradeType.COLOR);
			// Random.Range with ints excludes the maximum, so the variant is 0 to 11, and e.g. id
			// 2, variant 7 packs to 519.
			paintColorPrimary = colors[Random.Range(0, colors.Count)].id << 8 | Random.Range(0,12);
			paintColorSecondary = colors[Random.Range(0, colors.Count)].id << 8 | Random.Range(0,12);		

			// stripes
			if( Random.Range( 0, 80 ) < 10 )
			{
				// Random.Range(0, 80) < 10 gives a stripe color on 10 of the 80 values, one car in
				// eight; decals below use the same odds.
				colors = profile.GetUpgradesByType(eUpgradeType.STRIPE);
				stripeColorPrimary = colors[Random.Range(0, colors.Count)].id << 8 | Random.Range(0,12);
			} 
			else 
			{
				stripeColorPrimary = 0;
			}	
			
			// decal
			if( Random.Range( 0, 80 ) < 10 )
			{
				colors = profile.GetUpgradesByType(eUpgradeType.DECAL);
				decalColor = colors[Random.Range(0, colors.Count)].id << 8 | Random.Range(0,12);
			} 
			else 
			{
				decalColor = 0;
			}
			
			// paint finish
			if( Random.Range( 0, 100 ) < 50 ){ 
				
				// Half the draws get a finish from 0 to 7; the rest keep the basic finish 0.
				colors = profile.GetUpgradesByType(eUpgradeType.FINISH);
				paintFinishIdx		= UnityEngine.Random.Range(0, 8);
			}
			else{
				
				paintFinishIdx		= 0;
			}
		} 
		else 
		{
			// Paint, stripe and decal indices are 0 to 10, and reflection and tint 0 to 4, within
			// the five entries the reflection and tint lookups expect.
			paintColorPrimary		= Random.Range(0, 11 );
			paintColorSecondary		= Random.Range(0, 11 );		
			stripeColorPrimary 		= Random.Range(0, 11 );
			decalColor				= Random.Range(0, 11 );
			reflectionColor			= Random.Range(0, 5 );
			glassTintColor			= Random.Range(0, 5 );
			
			paintFinishIdx			= Random.Range(0, 8);
			
			// patch these options in, if the game is running and the pref files say so. This effectively adds these options to the mix
			if( Application.isPlaying ) 
			{
				// Config values replace the random ones only in play mode; stripe and decal
				// indices come only from here in this branch.
				if( CarnageConfig.forcePaintFinish == true ) 
				{
					paintFinishIdx = CarnageConfig.paintFinishIdx;
				} 
				if( CarnageConfig.forcePaintColors == true ) 
				{
					paintColorPrimary 		= CarnageConfig.paintColorPrimary;
					paintColorSecondary 	= CarnageConfig.paintColorSecondary;		
					stripeColorPrimary 		= CarnageConfig.stripeColorPrimary; 
					decalColor				= CarnageConfig.decalColor; 
					reflectionColor			= CarnageConfig.reflectionColor; 
					glassTintColor			= CarnageConfig.glassTintColor;  
					stripeIndex				= CarnageConfig.stripeIndex;
					decalIndex				= CarnageConfig.decalIndex; 
				}
			}
		}
	}		
	
	// apply preset colors from configuration file.
	public void ApplyPresetColors()
	{
		// Receives the unused secondary lookups for stripe and decal, which pass index 0.
		Vector4 	emptyColor		= Vector4.zero;
		
		LookupColorPreset( m_paintColorPrimaryIdx, m_paintColorSecondaryIdx, ref m_paintColorPrimary, ref m_paintColorSecondary );
		LookupColorPreset( m_stripeColorPrimaryIdx, 0, ref m_stripeColorPrimary, ref emptyColor );
		LookupColorPreset( m_decalColorIdx, 0, 		ref m_decalColor, ref emptyColor );
		
		// for the rest, choose randomly from presets
		LookupReflectionColorPreset( m_reflectionColorIdx, ref m_reflectionColor );
		LookupGlassTintColorPreset( m_glassTintColorIdx, ref m_glassTintColor );
	
	}
	
	private void LookupColorPreset( int primaryIdx, int secondaryIdx, ref Vector4 primaryColor, ref Vector4 secondaryColor  )
	{
		// If no preset table exists, both colors keep their previous values.
		ColorPresetTable presetTable = ColorPresetTable.GetInstance();
		if( presetTable != null )
		{
			primaryColor = presetTable.GetColorPreset( (int) primaryIdx );
			secondaryColor = presetTable.GetColorPreset( (int) secondaryIdx );
		}
	}

	private void LookupReflectionColorPreset( int reflectionIdx, ref Vector4 reflectionColor )
	{
		// Values of 5 or more are only logged; the table is still indexed with them.
		if( reflectionIdx >= 5 )
		{
			Debug.Log("Invalid reflection color ID");
		}
		
		ColorPresetTable presetTable = ColorPresetTable.GetInstance();
		if( presetTable != null )
		{
			reflectionColor = presetTable.m_reflectionColorPresets[reflectionIdx]; 
		}
	}
	
	private void LookupGlassTintColorPreset( int glassTintColorIdx, ref Vector4 glassTintColor )
	{
		if( glassTintColorIdx >= 5 )
		{
			Debug.Log("Invalid glass tint color ID");
		}
		
		ColorPresetTable presetTable = ColorPresetTable.GetInstance();
		if( presetTable != null )
		{
			glassTintColor = presetTable.m_glassTintColorPresets[glassTintColorIdx]; 
		}
	}
	
	private void LookupPaintFinish( CarPaintFinishTable.PaintFinishes finishType, ref Vector4 specParms, 
									ref float fresnel, ref Vector4 primaryColor, ref Vector4 secondColor, ref Vector4 reflectionColor )
	{
		// Only reports values of 8 or more; nothing is written to the ref parameters.
		if( (int)finishType >= 8 )
		{
			Debug.Log("Invalid paint finish " + finishType );
		}
	}
	
	// return the ID to use...
	private int GetMaterialID( string shaderName )
	{
		// Returns -1 before any name check when no FxManager exists, so such materials are never
		// swapped or updated.
		FxManager fxMgr = FxManager.GetInstance();
		if( fxMgr == null ) 
			return( -1 );
		
		// need a better/cheaper way to do this sort of thing.
		if( OOB.strstr( shaderName, "Car paint") )
		{
			// Checked before the default names, so any shader whose name contains "Car paint"
			// counts as paint, even one also in that list.
			return( 3 );
		}
		// Case-insensitive match against the first five names; the position becomes the ID (0 to
		// 4) that indexes m_regularShaders in UpdateShaders.
		for( int i = 0; i < 5; i++ )
		{
			if( string.Compare( shaderName, fxMgr.m_defaultCarShaderNames[i], true ) == 0 )
			{
				return( i );
			}
		}
		
		return( -1 );	
	}
	
	// ---------------------------------------------------------
	// CAR COLORS


	private void UpdateHullFx()
	{

		if( m_charred == true )
		{
			// OOB.saturate presumably clamps to 0..1; e.g. a 4 s timeout set at t = 10 gives end
			// 14 and factor 0.25, so at t = 12 the amount is (14 - 12) * 0.25 = 0.5, and from t =
			// 14 it is 0.
			float charredAmount = OOB.saturate((m_charedTimeout - Time.time) * m_invCharredTime);
			if( m_hullFx != null )
				m_hullFx.SetCharredAmount( charredAmount );
		}
		
		if( m_OOBActive == true )
		{
			// Once the fade ends, EnableHullFx removes the status hull and clears both status
			// flags, including m_charred.
			if( Time.time > m_OOBTimeout )
			{
				m_OOBActive = false;
				EnableHullFx( false );
			}
			else
			{
				float phasedAmount = OOB.saturate((m_OOBTimeout - Time.time ) * m_invOOBTime);
				if( m_hullFx != null )
					m_hullFx.SetOOBAmount( phasedAmount );
			}
		}

	}
	
	private void UpdateShaders()
	{
		// Nothing happens until SetupGFX has gathered the materials.
		if( m_materials == null )
			return;
		
		UpdateHullFx();
		
		// The shader swap and the forced color refresh happen only once per dirty flag, not every
		// frame.
		if( m_changeShaders )
		{
			FxManager fxMgr = FxManager.GetInstance();
			for( int i = 0; i < m_materials.Length; i++ )
			{			
				Shader shader = m_materials[i].shader;		
				if( shader != null && m_materialIDs[i] != -1 )
				{
					// assign a new shader
					if( m_materialIDs[i] == 3 ) // metalish
					{
						// The finish index decides which paint shader is used; if the table
						// returns no shader, the material keeps its current one.
						Shader finishShader = CarPaintFinishTable.SetShader( m_paintFinishIdx );
						if( finishShader )
						{
							m_materials[i].shader = finishShader;
						
							CarPaintFinishTable.FillShaderVars( m_materials[i], m_paintFinishIdx);
						}
						
					} 
					else					
					{
						// Non-paint IDs are 0 to 2 or 4 here, since -1 is filtered above and 3
						// takes the paint branch.
						m_materials[i].shader = fxMgr.m_regularShaders[m_materialIDs[i]];	
					}
				}
			}
			
			// Clearing here means flag changes made during this frame by other calls are handled
			// on the next change only.
			m_changeShaders = false;

			// force paint shader vars to be updated as well
			m_changePaintShaderVars = true;
		}
		
		UpdateShaderVars();
	}	

	// a few common shared environmental stuff
	private void SetEnvMap( Material material )
	{
		Cubemap envMap;
		float envMapStrength ;
		
		// LightManager wins when present; otherwise EnvironmentLighting.GetInstance() is used as
		// it is returned.
		LightManager lm = LightManager.GetInstance();
		if ( lm != null ) 
		{
			envMap = lm.GetCarEnvmap();
			envMapStrength = lm.GetCarEnvmapStrength();
		}
		else
		{
			EnvironmentLighting el = EnvironmentLighting.GetInstance();
			envMap = el.m_environmentMap;
			envMapStrength = el.m_environmentMapStrength;
		}

		material.SetTexture ("_EnvMap",envMap );	
		material.SetFloat("_EnvMapStrength", envMapStrength );

		// The same cubemap also goes to _Cube for shaders that sample that name.
		material.SetTexture ("_Cube",envMap );	
	}	

	// a few common shared decal calculations
	private void SetStripesAndDecals( Material material )
	{
		// handle stripes and decals
		if( m_stripe != null && m_stripe.loaded == true && m_stripe.texture != null )
		{
			// Stripes show only when the streamed texture has finished loading; otherwise the zero
			// color below switches them off.
			material.SetTexture( "_StripeTex", m_stripe.texture );
			material.SetVector( "_StripeColor", m_stripeColorPrimary );
		}
		else
		{
			// nullify the stuff
			material.SetVector( "_StripeColor", new Vector4( 0.0f, 0.0f, 0.0f, 0.0f ) );
		}
		
		// decal
		if( m_decal != null && m_decal.loaded == true &&  m_decal.texture != null )
		{
			material.SetTexture( "_DecalTex", m_decal.texture );
			material.SetVector( "_DecalColor", m_decalColor );
		}
		else
		{
			// nullify the stuff
			material.SetVector( "_DecalColor", Vector4.zero );
		}		
	}

	/// <summary>
	/// Brake, outline and paint values are sent only when their flags are set, so per-frame cost is
	/// small while nothing changes.
	/// </summary>
	private void UpdateShaderVars()
	{
		FxManager fxMgr = FxManager.GetInstance();

		// this is a shared variable too
		// this is tied to global state - so should not have to be updated often
		if( m_changeBrakeLight )
		{
			// Only NoLight materials (ID 1) take the brake value, and the flag clears only once
			// one is found, so a car without one rechecks every frame.
			for( int i = 0; i < m_materials.Length; i++ )
			{			
					
				if( m_materialIDs[i] == 1 ) // NoLight
				{
					m_materials[i].SetFloat( "_Braking", this.m_braking ? 1.0f : 0.0f );
					
					m_changeBrakeLight = false;
				}
	        }
		}
		
		if( m_changePaintShaderVars )
		{
			m_changePaintShaderVars = false;
			for( int i = 0; i < m_materials.Length; i++ )
			{						
				// While either outline is on, every material gets only the outline values,
				// whatever its ID, and the paint, tint and rubber values are skipped.
				if( m_inkOutline || m_inkOutline2 )
				{					
					Vector4 outlineParms = new Vector4( m_inkOutlineOffset.x, m_inkOutlineOffset.y, m_inkOutlineOffset.z, m_inkOutlineSize );
					m_materials[i].SetVector("_CenterScale", outlineParms);
					m_materials[i].SetVector("_Color", m_inkColor );
				} 
				else if( m_materialIDs[i] == 3 ) // Metal
				{
					
					// Each finish feeds its own shader's properties; finish values outside 0 to 7
					// match no case but still get stripes, decals and the environment map.
					switch( m_paintFinishIdx )
					{
					case 0:		// basic
					
						m_materials[i].SetVector("_PrimaryColor", m_paintColorPrimary );
                        m_materials[i].SetVector("_ReflectionColor", m_reflectionColor);
						m_materials[i].SetVector("_Color", m_paintColorPrimary );
						break;
						
					case 1:
					
						m_materials[i].SetVector("_PrimaryColor", m_paintColorPrimary );
						m_materials[i].SetVector("_SecondColor", m_paintColorSecondary );
						m_materials[i].SetVector("_ReflectionColor", m_reflectionColor );
						float PaintScale = 0.2f;	// Paint scale is a constant based on the type of finish... this is banded
                        m_materials[i].SetVector("_Color", m_paintColorPrimary);
                        m_materials[i].SetVector("_SpecColor", m_paintColorSecondary);
                        m_materials[i].SetFloat("_Shininess", PaintScale);
						break;
					
					case 2:
					
						float paintFade = 0.01f;
						// Mostly the primary color with 1% white: e.g. primary (0.5, 0, 0, 1)
						// gives (0.505, 0.01, 0.01, 1).
						Vector4 reflectFade = Vector4.Lerp( m_paintColorPrimary, Vector4.one, paintFade );
						m_materials[i].SetVector("_ReflectionColor", reflectFade );
						m_materials[i].SetVector("_Color", Vector4.zero );
						m_materials[i].SetVector("_ReflectColor", m_reflectionColor );                        
						break;
						
					case 3:
						m_materials[i].SetTexture("_FlakesTex", fxMgr.m_microflakesTex );
						m_materials[i].SetVector("_PrimaryColor", m_paintColorPrimary );
						// Microflake finish uses a fixed mid-grey reflect color, not
						// m_reflectionColor.
						Vector4 f = new Vector4( 0.5f, 0.5f, 0.5f, 1.0f );
						m_materials[i].SetVector("_Color", m_paintColorPrimary );
						m_materials[i].SetVector("_ReflectColor", f );						
						break;
						
					case 4:
						m_materials[i].SetVector("_PrimaryColor", m_paintColorPrimary );
                        m_materials[i].SetVector("_ReflectionColor", m_reflectionColor);
						float sf = 0.8f;	// scale is a constant based on the type of finish... this is banded
						m_materials[i].SetVector("_Color", m_paintColorPrimary );
						m_materials[i].SetVector("_SpecColor", Vector4.one );
						m_materials[i].SetFloat("_Shininess", sf );
						break;
						
					case 5:
						m_materials[i].SetVector("_PrimaryColor", m_paintColorPrimary );
						m_materials[i].SetVector("_SecondColor", m_paintColorSecondary );
						m_materials[i].SetVector("_ReflectionColor", m_reflectionColor );
						m_materials[i].SetVector("_Color", m_paintColorPrimary );
						break;
						
					case 6:
						m_materials[i].SetVector("_PrimaryColor", m_paintColorPrimary );
						m_materials[i].SetVector("_SecondColor", m_paintColorSecondary );
						m_materials[i].SetVector("_ReflectionColor", m_reflectionColor );
						m_materials[i].SetVector("_Color", m_paintColorPrimary );
						break;					


					case 7:
						m_materials[i].SetVector("_PrimaryColor", m_paintColorPrimary );
						m_materials[i].SetVector("_SecondColor", m_paintColorSecondary );
						m_materials[i].SetVector("_ReflectionColor", m_reflectionColor );
						// Finish 7 is the only one that reads m_TTBfadeParms.
						m_materials[i].SetVector("_FadeParms", m_TTBfadeParms );
						m_materials[i].SetVector("_Color", m_paintColorPrimary );
						break;					
					}

					// handle stripes and decals
					SetStripesAndDecals ( m_materials[i] );

					
					// Stripes, decals and the environment map are set for paint materials whatever
					// their finish.
					SetEnvMap( m_materials[i] );							
				}
				else if( m_materialIDs[i] == 2 ) // Tints
				{
					m_materials[i].SetVector("_PrimaryColor", m_paintColorPrimary );
					m_materials[i].SetVector("_SecondColor", m_paintColorSecondary );
					// Vector3.one converts to a Vector4 with w = 0.
					m_materials[i].SetVector("_ReflectionColor", Vector3.one );
					
					SetEnvMap( m_materials[i] );
					
				}
				else if( m_materialIDs[i] == 0 ) // Rubber
				{					
					SetEnvMap( m_materials[i] );				
	      		}
			}
		}
		
	}
	
	// ---------------------------------------------------------

	private void Update()
	{
		// The flag only clears once Time.time passes the end set by RailGunHitLighting.
		if( m_railgunHit == true )
		{
			if( Time.time > m_railgunHitTimeout )
			{
				m_railgunHit = false;
			}
		}

		// Runs every frame; the dirty flags keep most of that work cheap.
		UpdateShaders();
	}
	
	// ---------------------------------------------------------
	// OOB Plasma Hull Effect & Charred Hull

	private void CreateHullFxComponent()
	{
		// Guards against adding a second HullFx if setup runs again.
		if( m_hullFx == null )
		{
			m_hullFx = gameObject.AddComponent<HullFx>(); 
			m_hullFx.Init();
			
		}
	}
	
	private void DestroyHullFx()
	{
		// Matches SetupHullFx, which built nothing for cloned or garage cars.
		if( m_cloned || m_garageCar )
			return;
		
		if( m_hullFx != null )
			m_hullFx.RemoveHullFx();
	}
	
	private void EnableHullFx( bool enable )
	{

		// The enable argument only controls whether the status hull is removed; the flag reset
		// below happens either way.
		if( m_hullFx != null && enable == false ) {
			m_hullFx.RemoveStatus();	
		}
		
		// Callers that turn an effect on set their own flag again after this call, so starting one
		// status clears the other's flag.
		m_charred = false;
		m_OOBActive = false;
	}

    public void SetCharred(bool charred, float timeout)
    {
		// The charred hull is built only on a transition from not charred; repeated calls refresh
		// only the timer below.
		if( charred == true )
		{
			if( m_charred == false ) 
			{
				EnableHullFx( true );
				if( m_hullFx != null ) 
				{
					m_hullFx.CreateCharredHull();
					m_hullFx.SetCharredAmount( 1.0f );
				}
			}
		} 
		else 
		{
			EnableHullFx( false );
			
		}
		
		// Set after EnableHullFx, which would otherwise clear it.
		m_charred					= charred;
		m_changeShaders				= true;
		// E.g. timeout 4 at Time.time 10 stores end 14 and factor 0.25 for UpdateHullFx to fade
		// from.
		m_charedTimeout				= Time.time + timeout;
		m_invCharredTime			= 1.0f/timeout;
	}
	
	/// <summary>
	/// Stores an absolute end time that Update compares against to clear m_railgunHit.
	/// </summary>
	public void RailGunHitLighting( float duration )
	{
		m_railgunHitTimeout=Time.time + duration;
		m_railgunHit = true;
		m_shockTimer = 0.0f;
	}	

	/// <summary>
	/// Turning it off does not clear m_OOBActive; it starts a 2 s fade in UpdateHullFx, which ends
	/// the effect when the time runs out.
	/// </summary>
	public void SetOOB( bool enabled )
	{
		if( enabled == true )
		{
			if( m_OOBActive == false ) 
			{
				EnableHullFx( true );
				if( m_hullFx != null ) 
				{
					m_hullFx.CreatePhasedHull();
					m_hullFx.SetOOBAmount( 1.0f );
				}
			}
			
			m_OOBActive			= enabled;
			// A huge timeout keeps the amount at 1: (1e11) * (1 / 1e11) saturates to full.
			float timeout		= 100000000000.0f;  //forever
			m_OOBTimeout		= Time.time + timeout;
			m_invOOBTime		= 1.0f/timeout;
		}
		else
		{
			// E.g. off at t = 20 gives end 22 and factor 0.5, so at t = 21 the amount is 0.5.
			float timeout		= 2.0f;
			m_OOBTimeout		= Time.time + timeout;
			m_invOOBTime		= 1.0f/timeout;
		}
	}

	/// <summary>
	/// Empty body: calls to it have no effect.
	/// </summary>
	public void SetFur( bool enabled )
	{
	}	
	
	/// <summary>
	/// This and SetInkOutlineInner share the size, offset and color fields, so the last call sets
	/// the values used for both.
	/// </summary>
	public void SetInkOutline( bool enabled, Vector4 color, float size, Vector4 offset )
	{
		m_changeShaders = true;
		m_inkOutline = enabled;
		m_inkOutlineSize = size;
		m_inkOutlineOffset = offset;
		m_inkColor = color;
	}
	
	public void SetInkOutlineInner( bool enabled, Vector4 color, float size, Vector4 offset )
	{
		m_changeShaders = true;
		m_inkOutline2 = enabled;
		m_inkOutlineSize = size;
		m_inkOutlineOffset = offset;
		m_inkColor = color;
	}	
}
