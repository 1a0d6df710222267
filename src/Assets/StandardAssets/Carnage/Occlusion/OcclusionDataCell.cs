/*
 * Serializable grid cell holding a height range, a valid flag, and indices into the parent
 * section's externalReferences for the renderers visible from it. Adding a renderer also adds its
 * higher-numbered LOD siblings.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class OcclusionDataCell
{
	public float minY;
	public float maxY;

	public bool valid;

	public List<int> visable;

	public OcclusionDataCell()
	{
		visable = new List<int>();
	}

	public void AddVisableRenderer( OcclusionDataSection parent, MeshRenderer meshRenderer )
	{
		if (meshRenderer == null)
			return;

		int index;
		var reference = parent.GetRenderableReference( meshRenderer, out index );

		if (reference != null && !visable.Contains(index))
		{
			visable.Add(index);

			int lodNumber;
			string name = meshRenderer.name;
			// For a name such as "RockLOD0", the last four characters start with "LOD" and the
			// final digit parses to 0. The method then looks for siblings ending in "LOD1" and
			// recurses from there to LOD2 and beyond. Only single-digit LOD suffixes are
			// recognised.
			if (name.Length >= 4 && name.Substring(name.Length - 4, 3).Equals("LOD") && int.TryParse(name.Substring(name.Length - 1), out lodNumber))
			{
				lodNumber++;

				string nextLOD = "LOD" + lodNumber.ToString();
				foreach (Transform child in meshRenderer.transform.parent)
				{
					if (child.name.EndsWith(nextLOD))
					{
						var renderer = child.GetComponent<MeshRenderer>();
						if (renderer != null)
						{
							AddVisableRenderer(parent, renderer);
						}
					}
				}
			}
		}
	}

	public void ResetVisable()
	{
		visable = new List<int>();
	}
	
}
