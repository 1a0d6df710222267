/*
 * On Awake, if m_killAllFx is set, the GameObject of each ParticleEmitter found in the scene is
 * deactivated and destroyed. ReplaceShaders applies each shader and tag pair in m_ReplacementList,
 * in order, to the Camera on the object named "Main Camera".
 */
using System;

using UnityEngine;

public class ShaderTesting : MonoBehaviour
{
	[Serializable]
	public class ShaderTagPair
	{
		public Shader	shader;
		public string	replacementTag;
	}

	public ShaderTagPair[]	m_ReplacementList;
	public bool				m_killAllFx;

	GameObject				m_mainCameraGO = null;
	Camera					m_mainCamera;

	void KillAllFx()
	{
		ParticleEmitter[] systems = UnityEngine.Object.FindObjectsOfType(typeof(ParticleEmitter)) as ParticleEmitter[];

		if (systems != null && systems.Length > 0)
		{
			for (int i = 0; i < systems.Length; i++)
			{
				// Destroy only takes effect after the current update loop, so deactivating first
				// stops the emitter at once.
				systems[i].gameObject.active = false;
				UnityEngine.Object.Destroy(systems[i].gameObject);
			}
		}
	}

	void ReplaceShaders()
	{
		m_mainCameraGO = GameObject.Find("Main Camera");

		if (m_mainCameraGO)
		{
			m_mainCamera = m_mainCameraGO.GetComponent<Camera>();

			if (m_mainCamera && m_ReplacementList.Length > 0)
			{
				for (int i = 0; i < m_ReplacementList.Length; i++)
					m_mainCamera.SetReplacementShader(m_ReplacementList[i].shader, m_ReplacementList[i].replacementTag);
			}
		}
	}

	void Awake()
	{
		if (m_killAllFx)
		{
			KillAllFx();
		}
	}
}
