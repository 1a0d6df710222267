/*
 * Holds the scene's occlusion sections and two shaders, and turns off its required Camera on Awake
 * so that camera never renders on its own.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Camera))]
[ExecuteInEditMode]
public class OcclusionDataScene : MonoBehaviour 
{
	public List<OcclusionDataSection> sections;

	public Shader occlusionShader;
	public Shader occlusionTranparencyShader;

	private void Awake()
	{
		if (this.camera != null)
		{
			this.camera.enabled = false;
		}
	}
	
	public static bool renderTransparency = false;
	
	public void AddJob( OcclusionJob job )
	{
	}
}
