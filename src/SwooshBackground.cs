/*
 * Draws a screen backdrop from one mesh of four quads (16 vertices) split over three submeshes:
 * the background in quad 0, the swoosh in quads 1 and 2 (strips above and below it), and the
 * vignette in quad 3. Start builds the index lists and assigns one material per submesh. Each
 * frame, Update rewrites every quad's positions and both UV sets through UpdateVertices. It also
 * sets texture scales from the screen size, so textures map to screen pixels.
 */
using UnityEngine;

// placed as a child to the streamer camera.
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class SwooshBackground : MonoBehaviour
{
	public Camera renderCamera;
	public float zDepth;
	public Texture backgroundTexture;
	public Texture topFadeTexture;
	public Texture m_vignetteTexture;
	public Texture screenshotTexture;



	public Material m_swooshMaterial;
	public Material m_bgMaterial;
	public Material m_bgScreenshotMaterial;

	
	public Shader m_vignetteShader;
	Material m_vignetteMaterial;
	public float m_vignetteAlpha;

	#region "MeshData"
	Vector3[] newVertices;
	Vector2[] newUV;
	Vector2[] newUV2;
	Mesh myMesh;
	MeshFilter myMeshFilter;
	MeshRenderer myMeshRenderer;
	#endregion

	/// <summary>
	/// InitGFX runs in Awake so the vignette material already exists when Start puts it in the
	/// renderer's material array.
	/// </summary>
	void Awake()
	{
		InitGFX();
	}


	void InitGFX()
	{
		// HideAndDontSave keeps this runtime-created material out of the hierarchy and out of
		// saved scenes.
		m_vignetteMaterial = new Material(m_vignetteShader);
		m_vignetteMaterial.hideFlags = HideFlags.HideAndDontSave;
	}



	// Use this for initialization
	void Start () {
		//Create the Mesh:

		//Create a new instance of the mesh, this is what we will modify each update:
		myMesh = new Mesh();

		//Get the component reference once, instead of having to call it each update();
		myMeshFilter = gameObject.GetComponent<MeshFilter>();

		//Create and set our new Mesh: 
		myMeshFilter.mesh = myMesh;

		//Get the renderer and make sure it has been assigned:
		myMeshRenderer = gameObject.GetComponent<MeshRenderer>();

		//create 4 quads of 4 vertices
		newVertices = new Vector3[4 * 4];
		newUV = new Vector2[4 * 4];
		newUV2 = new Vector2[4 * 4];

		//Create 3 submeshes, for the background, the swoosh and the vignette:
		myMesh.subMeshCount = 3; // SubMeshCount(1, 2, or 3);
		// Assigning the zeroed arrays gives the mesh its 16 vertices up front, so the indices up
		// to 15 used below are in range.
		myMesh.vertices = newVertices;
		myMesh.uv = newUV;
		myMesh.uv2 = newUV2;

		// Read as triangles (0,1,2) and (3,0,2), these six indices cover one quad whose corners
		// UpdateVertices writes in order.
		int[] newTriangles = {
								0,1,2,3,
								0,2,
							 };
		myMesh.SetTriangles(newTriangles, 0);
		
		// The swoosh submesh holds two quads, starting at vertex 4 (the top strip) and vertex 8
		// (the bottom strip).
		int[] newTriangles2 = {
								0+4,1+4,2+4,3+4,
								0+4,2+4,
								0+8,1+8,2+8,3+8,
								0+8,2+8,
							};
		myMesh.SetTriangles(newTriangles2, 1);

		int[] newTriangles3 = {
								0+12,1+12,2+12,3+12,
								0+12,2+12,
							 };
		myMesh.SetTriangles(newTriangles3, 2);

		// When a screenshot background material is set, it replaces m_bgMaterial on submesh 0.
		if(m_bgScreenshotMaterial != null)
			myMeshRenderer.materials = new Material[3]{m_bgScreenshotMaterial, m_swooshMaterial, m_vignetteMaterial };
		else
			myMeshRenderer.materials = new Material[3]{m_bgMaterial, m_swooshMaterial, m_vignetteMaterial };

		if(m_vignetteMaterial != null && m_vignetteTexture != null)
			m_vignetteMaterial.SetTexture("_MainTex", m_vignetteTexture);

	}

	void UpdateVertices(int offset,
		float x0, float y0, float x1, float y1, float z,
		float u0 = 0, float v0 = 0, float u1 = 1, float v1 = 1,
		float u20 = 0, float v20 = 0, float u21 = 1, float v21 = 1
	)
	{
		// Mesh.vertices, uv and uv2 return copies, so each array is edited and then assigned back
		// for the change to reach the mesh.
		Vector3[] myNewVertices = myMesh.vertices;
		myNewVertices[offset + 0] = new Vector3(x0, y0, z);
		myNewVertices[offset + 1] = new Vector3(x1, y0, z);
		myNewVertices[offset + 2] = new Vector3(x1, y1, z);
		myNewVertices[offset + 3] = new Vector3(x0, y1, z);
		myMesh.vertices = myNewVertices;

		
		Vector2[] newUV = myMesh.uv;
		newUV[offset + 0] = new Vector2(u0, v0);
		newUV[offset + 1] = new Vector2(u1, v0);
		newUV[offset + 2] = new Vector2(u1, v1);
		newUV[offset + 3] = new Vector2(u0, v1);
		myMesh.uv = newUV;

		Vector2[] newUV2 = myMesh.uv2;
		newUV2[offset + 0] = new Vector2(u20, v20);
		newUV2[offset + 1] = new Vector2(u21, v20);
		newUV2[offset + 2] = new Vector2(u21, v21);
		newUV2[offset + 3] = new Vector2(u20, v21);
		myMesh.uv2 = newUV2;
	}

	// Update is called once per frame
	void Update () {
		// The rect spans -0.5 to 0.5, so height / 4 is 0.25. The middle quad's uv2 therefore runs
		// from -0.25 to 0.25, and each strip's uv2 runs out to ±0.5.
		Rect rect = new Rect(-0.5f, -0.5f, 1.0f, 1.0f);

		if(screenshotTexture != null)
			UpdateVertices(0, -1.0f, -0.5f, 1.0f, 0.5f, zDepth, 0, 0, 0, 0, rect.xMin, rect.yMin + rect.height / 4, rect.xMax, rect.yMax - rect.height / 4);
		else
			UpdateVertices(0, -1.0f, -0.5f, 1.0f, 0.5f, zDepth, 0, 0, 0, 0, rect.xMin, rect.yMin + rect.height / 4, rect.xMax, rect.yMax - rect.height / 4);

		// top fade image
		UpdateVertices(4, -1.0f, 0.5f, 1.0f, 1.0f, zDepth, 0, 0.01f, 1, 1, rect.xMin, rect.yMax-rect.height/4,rect.xMax,rect.yMax );
		// Here y1 is -1, below y0, so this strip is laid out upside down relative to the top one:
		// its uv2 v goes from -0.25 at the inner edge to -0.5 at the outer edge.
		UpdateVertices(8, -1.0f, -0.5f, 1.0f, -1.0f, zDepth, 0, 0.01f, 1, 1, rect.xMin, rect.yMin +rect.height/4,rect.xMax,rect.yMin );


		m_vignetteMaterial.SetFloat("_Strength", m_vignetteAlpha);

		UpdateVertices(12, -1.0f, -1.0f, 1.0f, 1.0f, zDepth, 0, 0, 1, 1, 0, 0, 1, 1);

		// Scale is screen size over texture size. For example, a 1920x1080 screen with a 512x512
		// texture gives (3.75, 2.11), so the texture repeats at one texel per pixel.
		Vector2 backgroundScaleBase = new Vector2(Screen.width / (float)backgroundTexture.width, Screen.height / (float)backgroundTexture.height);
		
		m_bgMaterial.SetTextureScale("_MainTex", backgroundScaleBase);
		
		m_swooshMaterial.SetTextureScale("_MainTexBg", backgroundScaleBase );

		if(screenshotTexture != null)
		{
			Vector2 screenshotScaleBase = new Vector2(Screen.width / (float)screenshotTexture.width, Screen.height / (float)screenshotTexture.height);
			// Dividing by y makes y exactly 1 while keeping the aspect ratio. For example,
			// 1920x1080 over 1024x512 gives (1.875, 2.11), which becomes (0.889, 1).
			screenshotScaleBase *= 1.0f / screenshotScaleBase.y;
			m_swooshMaterial.SetTextureScale("_MainTexScreen", screenshotScaleBase );
			m_swooshMaterial.SetTextureOffset("_MainTexScreen", Vector2.one * 0.5f);

			if(m_bgScreenshotMaterial != null)
			{
				m_bgScreenshotMaterial.SetTextureScale("_MainTexScreen", screenshotScaleBase );
				m_bgScreenshotMaterial.SetTextureOffset("_MainTexScreen", Vector2.one * 0.5f);
			}
		}

		if(m_bgScreenshotMaterial != null)
			m_bgScreenshotMaterial.SetTextureScale("_MainTexBg", backgroundScaleBase );
	}
}
