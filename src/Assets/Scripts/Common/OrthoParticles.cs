using UnityEngine;

public class OrthoParticles : MonoBehaviour {

	GameObject m_mainCamera;

	// Sets up the projection matrix for the GUI camera.

	void OnPreRender () {
		Debug.Log("OnPreRender");
		GL.PushMatrix ();
		GL.LoadOrtho ();
	}

	// Kills the projection matrix after the GUI camera has rendered.

	void OnPostRender () {
		Debug.Log("OnPostrender");
		GL.PopMatrix ();
	}
	
    // Use this for initialization
    void Start() {
		Debug.Log("Ortho particles starting");
	}

    // Update is called once per frame
    void Update() {
		if (m_mainCamera == null) m_mainCamera = GameObject.Find("Main Camera");
	}
	
	void OnWillRenderObject() {
	}
	
	void OnRenderObject() {
	}
}
