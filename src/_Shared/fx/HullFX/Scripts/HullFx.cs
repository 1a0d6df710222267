/*
 * Builds a copy of a car's mesh as a child "HullFx" object and draws status effects on it.
 * CreateGenericStatusHull must run first: it copies the geometry and creates a hidden renderer
 * plus a disabled RenderCallback whose listener is this component. CreateCharredHull or
 * CreatePhasedHull then choose the effect, assign an FxManager material, and enable both renderer
 * and callback. Each Update clamps the effect amounts and keeps the hull on the car's transform,
 * while OnRender nudges it toward the active camera and pushes per-effect shader values.
 * RemoveStatus only hides the hull; RemoveHullFx and OnDestroy tear it down.
 */
using System;
using UnityEngine;

public class CarHullGeometry {
	public Vector3	pos;
	public Vector3	normal;
	public Vector4	tangent;
	public float	time;
	public Vector3	posL;	// left vert
	public Vector3	posR;	// right vert
	public int		lastIndex; // last index used as you walk the hull verts
}

public class HullFx : MonoBehaviourListener{

	// Where's the car?
	Vector3			m_carLocation;
	Quaternion		m_carRotation;

	// The hull to be fancified
	public GameObject			m_hullObject;
	public MeshFilter			m_hullMesh;
	public MeshRenderer			m_hullRenderer;
	public Material				m_hullMaterial;
	public Material[]			m_hullMaterials;

	// Hull effects
	public float				m_pullMin = 0;
	public float				m_pullMax = 100;
	public float				m_pullAmount = 0.002f;

	/// <summary>
	/// MAX_FX_TYPES doubles as the "no effect" value: Update hides the renderer and OnRender skips
	/// all shader work while it is set.
	/// </summary>
	public enum FxType {
		CHARRED,
		PHASED,
		GARAGE_OUTLINE,
		FUR,
		MAX_FX_TYPES,
	}
	public FxType				m_fxType;
	public float				m_charredAmount;
	public float				m_oobAmount;

	// Other effect values
	public float				m_invFurLayers;

	// rendering info	
	private	Mesh				m_copiedMesh;
	
	// calculations
	public Boolean m_setup = false;
	
	// callback for this hull
	RenderCallback m_callback;
 
	/// <summary>
	/// Only clears references and m_setup; it destroys nothing, so any hull object already built is
	/// left in the scene.
	/// </summary>
	public void Init(){
		m_setup = false;
		m_hullObject = null;
		m_hullMesh = null;
		m_hullRenderer = null;
		m_hullMaterial = null;
		m_hullMaterials = null;
	}
		
	public void CreateGenericStatusHull( Mesh sourceMesh, int subIndex ){
		// Guarded by m_setup so a second call keeps the existing hull; m_setup is only cleared
		// again by Init or DestroyRenderObjects.
		if( m_setup ) return;
		m_fxType = FxType.MAX_FX_TYPES; // so that there's no fur but something can be toggled on/off
		// Takes a single copy of submesh subIndex; the hull stays hidden until a CreateCharredHull
		// or CreatePhasedHull call assigns a material.
		m_copiedMesh = CopyGeometry(sourceMesh, subIndex, 1);
		// Set up render stuff
		SetupHullRenderObjects(m_copiedMesh);
	}
	
	void AllowCallback() {
		if (m_callback != null)
			m_callback.enabled = true;
	}

	void DisableCallback() {
		if (m_callback != null)		
			m_callback.enabled = false;
	}
	
	public void RemoveStatus() {
		// Hides the hull without destroying it, so a later CreateCharredHull or CreatePhasedHull
		// can reuse the same object.
		m_fxType = FxType.MAX_FX_TYPES;
		if( m_hullRenderer != null ){
			m_hullRenderer.receiveShadows = false;
			m_hullRenderer.enabled = false;
		}
		DisableCallback();
	}
	
	public void CreateCharredHull() {
		m_fxType = FxType.CHARRED;
		m_charredAmount = 1.0f;
		FxManager fxm = FxManager.GetInstance();
		// Relies on SetupHullRenderObjects having run: with no renderer SetHullMaterial does
		// nothing, and with no m_callback AllowCallback is skipped.
		if( fxm ) SetHullMaterial(null, fxm.m_hullCharredMaterial, false);
		AllowCallback();
	}

	public void CreatePhasedHull() {
		m_fxType = FxType.PHASED;
		m_oobAmount = 1.0f;
		FxManager fxm = FxManager.GetInstance();
		if( fxm ) SetHullMaterial(null, fxm.m_hullPhasedMaterial, false);
		AllowCallback();
	}

	public void CreateFurHull( Mesh sourceMesh, int subIndex ){
	}
	
	public void RemoveHullFx() {
		m_fxType = FxType.MAX_FX_TYPES;
		DestroyRenderObjects();
	}

	public void SetCharredAmount( float amount ){
		m_charredAmount = OOB.saturate(amount);
	}
	
	public void SetOOBAmount( float amount ){
		m_oobAmount = amount;
	}
	
	/// <summary>
	/// Does nothing without a renderer; otherwise it switches the renderer on, and a non-null
	/// materialSet takes precedence over singleMaterial.
	/// </summary>
	void SetHullMaterial( Material[] materialSet, Material singleMaterial, bool receiveShadows = false ){
		if( m_hullRenderer ) {
			if( m_hullRenderer != null ){
				m_hullRenderer.enabled = true;
			}
			if( materialSet != null ) m_hullRenderer.materials = materialSet;
			else m_hullRenderer.material = singleMaterial;
			m_hullRenderer.receiveShadows = receiveShadows;
		}
	}
	
	void SetupHullRenderObjects( Mesh mesh ) {
		// Create the hull effects object
		m_hullObject = new GameObject();
		m_hullObject.name = "HullFx";
		m_hullObject.transform.parent = gameObject.transform;
		m_hullObject.transform.localScale = Vector3.one;
		if(m_hullObject.collider!=null)
			m_hullObject.collider.enabled = false;
		
		// create the objects we'll need
		if( m_hullObject.GetComponent(typeof(MeshFilter)) == null ) {
			m_hullMesh = m_hullObject.AddComponent(typeof(MeshFilter)) as MeshFilter;
			m_hullMesh.mesh = mesh;
		}
		
		if( m_hullObject.GetComponent(typeof(MeshRenderer)) == null ) {
			
			m_hullRenderer = m_hullObject.AddComponent(typeof(MeshRenderer)) as MeshRenderer;
			if( m_hullRenderer != null ){
				m_hullRenderer.material = null;
				m_hullRenderer.castShadows = false;
				m_hullRenderer.receiveShadows = false;
				m_hullRenderer.enabled = false;
			}
		}
		// setup callback for this hull
		m_callback = m_hullObject.AddComponent<RenderCallback>();
		if(m_callback!=null) {
			m_callback.m_Listener = this;
			m_callback.enabled = false;
		}
		
		m_setup = true;
	}
	
	void OnDestroy(){
		DestroyRenderObjects();
	}

	/// <summary>
	/// Clears the mesh data, destroys the filter, renderer and hull object, and resets m_setup so
	/// CreateGenericStatusHull can build a new hull.
	/// </summary>
	void DestroyRenderObjects(){
		if( m_hullMesh != null ){
			if( m_hullMesh.mesh != null ){
				m_hullMesh.mesh.Clear();
			}
			Destroy(m_hullMesh);
			m_hullMesh = null;
		}
		if( m_hullRenderer != null ){
			m_hullRenderer.enabled = false;
			Destroy(m_hullRenderer);
			m_hullRenderer = null;
		}
		if( m_hullMaterial != null){
			m_hullMaterial = null;
		}
		if( m_hullMaterials != null){
			for( int i = 0; i < m_hullMaterials.Length; ++i ) {
				m_hullMaterials[i] = null;
			}
			m_hullMaterials = null;
		}
		
		if(m_hullObject){
			Destroy(m_hullObject);
			m_hullObject = null;
		}
		m_setup = false;
	}

	/// <summary>
	/// Keeps the full vertex, tangent, normal and uv arrays of the source but only the triangles of
	/// submesh subIndex, written into numCopies submeshes.
	/// </summary>
	Mesh CopyGeometry( Mesh sourceMesh, int subIndex, int numCopies ) {
		
		int numSourceVertices = sourceMesh.vertices.Length;
		int numSourceTriangles = sourceMesh.triangles.Length;
		
		// Check we have some verts and triangles
		if(	numSourceVertices < 1 ||
			numSourceTriangles < 1 ) 
		{
			Debug.LogError("HullFx: a car has no mesh");
			return null;
		}
		
		Mesh copiedMesh = new Mesh();
		
		int[] triangles = sourceMesh.GetTriangles( subIndex );
		Vector3[] vertices = sourceMesh.vertices;
		Vector4[] tangents = sourceMesh.tangents;
		Vector3[] normals = sourceMesh.normals;
		Vector2[] uvs = sourceMesh.uv;
		
		copiedMesh.Clear();
		copiedMesh.vertices = vertices;
		copiedMesh.tangents = tangents;
		copiedMesh.normals = normals;
		copiedMesh.uv = uvs;
		for( int i = 0; i < numCopies; ++i) {
			copiedMesh.SetTriangles( triangles, i );
		}
		
		return copiedMesh;
	}	
		
	// Update is called once per frame
	void Update () {
		if (!m_setup)
			return;

		if( m_fxType == FxType.MAX_FX_TYPES ) {
			m_hullRenderer.enabled = false;
		}
		
		m_carLocation = gameObject.transform.position;
		m_carRotation = gameObject.transform.rotation;
		// Clamping here with OOB.saturate also covers values written straight to the public
		// fields, before OnRender hands them to the shaders.
		m_charredAmount = OOB.saturate(m_charredAmount);
		m_oobAmount = OOB.saturate(m_oobAmount);
		
		// move the fur with the car
		m_hullObject.transform.position = m_carLocation;
		m_hullObject.transform.rotation = m_carRotation;
		
	}// update
	
	// setup all the shader params in here
	public override void OnRender() 
	{	
		if (!m_setup)
			return;
		// Bail if the effect has been removed or turned off
		if( m_fxType == FxType.MAX_FX_TYPES ) 
			return;
		// Bail if the hull has been destroyed
		if( m_hullObject == null )
			return;
		// Bail now if the fx mgr is unavailable
		FxManager	fxm = FxManager.GetInstance();
		if( fxm == null )
			return;
		Camera	activeCamera = PortalFx.GetActiveCamera();
		if( activeCamera == null )
			return;
			
		// Pull the hull towards the camera to remove z-fighting 
		Vector3 posToCamera = activeCamera.transform.position - gameObject.transform.position;
		float distance = posToCamera.magnitude;
		// The offset is at most m_pullAmount, scaled by one minus OOB.Smoothstep(m_pullMin,
		// m_pullMax, distance); with the defaults that is 0.002 times that factor.
		float pullAmount = (1.0f - OOB.Smoothstep(m_pullMin, m_pullMax, distance)) * m_pullAmount;
		// Starts from m_carLocation stored by the last Update, then moves along the direction to
		// the camera.
		m_hullObject.transform.position = m_carLocation + (posToCamera.normalized * pullAmount);
		m_hullObject.transform.rotation = m_carRotation;
		
		switch( m_fxType ) {
			
		case FxType.CHARRED:
			for( int i = 0; i < m_hullRenderer.materials.Length; ++i ) {
				m_hullRenderer.materials[i].SetTexture("_CharredTex", fxm.m_charredDissolveTex);
				m_hullRenderer.materials[i].SetFloat("_CharAmount", m_charredAmount);
			}
			break;
			
		case FxType.PHASED:
			for( int i = 0; i < m_hullRenderer.materials.Length; ++i ) {
				m_hullRenderer.materials[i].SetFloat("_PhaseAmount", m_oobAmount);
			}
			break;
			
		// Each material is one fur layer: layer i gets length 1.0 + 0.01·i and depth
		// m_invFurLayers·i, so layer 3 with m_invFurLayers 0.25 gets (1.03, 0.75); the fur texture
		// goes into the _CharredTex slot.
		case FxType.FUR:
			float start = 1.0f;
			float interval = 0.01f;
			for( int i = 0; i < m_hullRenderer.materials.Length; ++i ) {
				float length = start + interval * i;
				float layerDepth = m_invFurLayers * i;
				Vector4 furParms = new Vector4( length, layerDepth, 0.0f, 0.0f );
				m_hullRenderer.materials[i].SetTexture( "_CharredTex", fxm.m_furTex );
				m_hullRenderer.materials[i].SetVector( "_FurParms", furParms );
			}
			break;
		}
		
	}// end OnRender
}
