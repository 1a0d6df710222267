/*
 * Copies its renderer's materials, destroys the first LODGroup found under its top-most ancestor,
 * and disables child renderers whose names pass OOB.strstr with "LOD1". Every Update sets
 * _OOBEnabled and tints the materials red, and OnWillRenderObject tints them green when the
 * rendering camera is named "Main Camera", so the color shows whether that camera draws this
 * object.
 */
using UnityEngine;

public class Occludee_Tester : MonoBehaviour
{
	private Material[] m_materials;
	
	// Use this for initialization
	void Awake()
	{
		m_materials = new Material[ renderer.materials.Length ];
		renderer.materials.CopyTo( m_materials, 0 );
		
		GameObject parent = GetTopParent(gameObject);
		LODGroup lodGroup = parent.GetComponentInChildren<LODGroup>();
		if( lodGroup != null )
			Destroy(lodGroup);
		
		Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer>(); 
		foreach (Renderer r in renderers)
		{
			if(OOB.strstr(r.name,"LOD1"))
				r.enabled = false;
		}
		
		ChangeColors(new Color(1f,0f,0f,1f));
	}
	
	private GameObject GetTopParent(GameObject obj)
	{
		if( obj.transform.parent != null )
			return GetTopParent(obj.transform.parent.gameObject);
		else
			return obj;
	}
	
	void ChangeColors(Color color)
	{
		for( int i = 0; i < m_materials.Length; ++i )
		{
			m_materials[i].SetFloat( "_OOBEnabled", 1.0f );

			m_materials[i].SetColor( "_GlobalTint", color );
		}
	}
	
	void Update()
	{
		ChangeColors(new Color(1f,0f,0f,1f));
	}

	void OnWillRenderObject()
	{		
		if(Camera.current.name == "Main Camera")
			ChangeColors(new Color(0f,1f,0f,1f));
	}
}
