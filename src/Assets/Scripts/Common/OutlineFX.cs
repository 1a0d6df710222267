/*
 * Full-screen image effect. Start finds the "Custom/OutlineFX shader" and builds a hidden material
 * that is not saved. OnRenderImage binds the source frame as _MainTex and draws it into dest with
 * pass 0 on an orthographic quad.
 */
using UnityEngine;

[ExecuteInEditMode]
public class OutlineFX : MonoBehaviour {
	
  Material m_material;
  public Shader m_shader;
  
  // Use this for initialization
  void Start () {
		m_shader = Shader.Find("Custom/OutlineFX shader");
     	m_material = new Material(m_shader);
        m_material.hideFlags = HideFlags.HideAndDontSave;
  }
  
  public void OnRenderImage (RenderTexture source, RenderTexture dest) {
  
  	RenderTexture.active = dest;

	
	m_material.SetTexture("_MainTex", source);
	
    GL.PushMatrix ();
    GL.LoadOrtho ();
	
	m_material.SetPass(0);
	ImageEffectsPostFx.DrawQuad();
	
    GL.PopMatrix ();

  }
}
