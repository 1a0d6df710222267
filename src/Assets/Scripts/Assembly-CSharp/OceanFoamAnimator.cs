/*
 * Finds a foam material on this object's enabled child renderers when it wakes. Each frame it then
 * writes a sine-driven offset into that material's "_MainTex_ST" vector, so the foam texture sways
 * back and forth instead of scrolling on. Awake picks the material; Update does nothing when no
 * name matched.
 */
using System;
using UnityEngine;

public class OceanFoamAnimator : MonoBehaviour
{
	private Material m_matOceanFoam;

	private Vector2 m_scrollDir = new Vector2(0f, -0.2f);

	private float m_scrollSpeed = 0.5f;

	private float m_scrollAmount = 0.1f;

	private float m_cutOff = 0.2f;

	private void Awake()
	{
		Renderer[] componentsInChildren = base.gameObject.GetComponentsInChildren<Renderer>();
		Renderer[] array = componentsInChildren;
		foreach (Renderer renderer in array)
		{
			if (renderer.enabled)
			{
				if (renderer.sharedMaterials != null)
				{
					for (int j = 0; j < renderer.sharedMaterials.Length; j++)
					{
						// When several materials match, the last one found in child and slot order
						// is kept.
						if (renderer.sharedMaterials[j] != null && renderer.sharedMaterials[j].name.Contains("RV_OceanFoam01M"))
						{
							m_matOceanFoam = renderer.sharedMaterials[j];
						}
					}
				}
				else if (renderer.materials != null)
				{
					for (int k = 0; k < renderer.materials.Length; k++)
					{
						if (renderer.materials[k] != null && renderer.materials[k].name.Contains("RV_OceanFoam01M"))
						{
							m_matOceanFoam = renderer.materials[k];
						}
					}
				}
			}
		}
	}

	private void UpdateShoreline()
	{
		if (m_matOceanFoam != null)
		{
			m_cutOff = OOB.saturate(m_cutOff);
			Vector2 vector = default(Vector2);
			// With the defaults, scrollDir.x is 0, so the x offset stays 0. For y, the phase is
			// -0.2 * 0.5 * t * 2π, which swings ±0.1 over a 10 second period.
			vector.x = Mathf.Sin(m_scrollDir.x * (Time.time * m_scrollSpeed) * (float)Math.PI * 2f) * m_scrollAmount;
			vector.y = Mathf.Sin(m_scrollDir.y * (Time.time * m_scrollSpeed) * (float)Math.PI * 2f) * m_scrollAmount;
			// Tiling stays at 1,1 and only the offset part of the vector changes.
			Vector4 value = new Vector4(1f, 1f, vector.x, vector.y);
			m_matOceanFoam.SetVector("_MainTex_ST", value);
		}
	}

	private void Update()
	{
		UpdateShoreline();
	}
}
