/*
 * One occlusion area: lists of occludees, occluders and colliders, a grid of cells, and a table of
 * OcclusionRenderableReference that cells point into by index. At runtime, Awake turns the
 * serialized internalReferencesList into a dictionary keyed by instance ID and marks each entry
 * patched. Start then pairs this section with every section, itself included, through
 * PatchUpMissing. That swaps unpatched external references for another section's matching internal
 * reference, so sections share one reference object and its render count. GetCameraCell maps a
 * camera position to a cell for OcclusionCamera.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class OcclusionDataSection : MonoBehaviour
{
	public List<MeshRenderer> occludees;
	public List<MeshRenderer> occluders;
	public List<MeshCollider> colliders;

	public List<OcclusionRenderableReference> externalReferences;
	[NonSerialized]
	public Dictionary<int, OcclusionRenderableReference> internalReferences;
	public List<OcclusionRenderableReference> internalReferencesList;

	public long lastFinishedTime;
	private OcclusionRenderHijacker[] hijackers;

	[NonSerialized]
	public int selectedCellIdx = -1;

	public OcclusionDataGrid grid = new OcclusionDataGrid();
	public int sectionIdx = -1;

	public void Awake()
	{
		if(Application.isPlaying)
		{
			// The list is set to null once the dictionary is built, so Awake can build it only
			// once per object.
			internalReferences = new Dictionary<int, OcclusionRenderableReference>(internalReferencesList.Count * 2);
			foreach(var kvp in internalReferencesList)
			{
				kvp.patched = true;
				internalReferences.Add(kvp.instanceID, kvp);
			}
			internalReferencesList = null;
		}
	}

	public void Start()
	{
		if (Application.isPlaying)
		{
			OcclusionDataSection[] sections = (OcclusionDataSection[])FindSceneObjectsOfType(typeof(OcclusionDataSection));
			if (sections != null)
			{
				foreach (var section in sections)
				{
					// Patches both ways, so whichever section starts first, each pair gets linked.
					section.PatchUpMissing(this);
					PatchUpMissing(section);
				}
			}
		}
	}

	private void PatchUpMissing(OcclusionDataSection newSection)
	{
		if (newSection.externalReferences == null)
		{
			return;
		}

		// Each unpatched external reference is looked up by instance ID in the other section's
		// internal table and replaced in place when found.
		for (int idx = 0; idx < externalReferences.Count; idx++)
		{
			var reference = externalReferences[idx];
			if (!reference.patched)
			{
				OcclusionRenderableReference newReference;
				if (newSection.internalReferences.TryGetValue(reference.instanceID, out newReference))
				{
					externalReferences[idx] = newReference;
					reference.patched = true;
				}
			}
		}
	}

	public static void PatchUpAllMissingFallback()
	{
	}

	public void SetModelHijackers(OcclusionRenderHijacker[] hijackers)
	{
		this.hijackers = hijackers;
	}

	public OcclusionRenderHijacker GetModelHijacker(int rendererIdx)
	{
		// Hijacker indices are shifted by one: 0 or less means none, and index 3 reads
		// hijackers[2].
		if (rendererIdx > 0)
		{
			return hijackers[rendererIdx-1];
		}
		return null;
	}

	public OcclusionRenderableReference GetRenderableReference(MeshRenderer meshRenderer, out int referenceIndex)
	{
		if (meshRenderer == null)
		{
			referenceIndex = -1;
			return null;
		}

		if (externalReferences == null)
		{
			externalReferences = new List<OcclusionRenderableReference>();
		}

		// Finds an existing entry by matching the entry object's renderer against meshRenderer.
		referenceIndex = externalReferences.FindIndex(e => e.external.renderer == meshRenderer);

		if (referenceIndex >= 0)
		{
			return externalReferences[referenceIndex];
		}

		// A new entry goes at the end, so with four entries the new index is 4.
		referenceIndex = externalReferences.Count;

		OcclusionRenderableReference retValue = OcclusionRenderableReference.Create();
		retValue.external = meshRenderer.gameObject;
		retValue.instanceID = meshRenderer.gameObject.GetInstanceID();
		retValue.name = meshRenderer.gameObject.name;

		externalReferences.Add(retValue);
		return retValue;
	}
	
	private void OnDrawGizmos()
    {
		if (!CarnageConfig.SHOW_OCCLUSION_DATA_SECTION_GRID)
		{
			return;
		}
		Vector3 camera = Camera.current.transform.position;
		
		//draw extents
		float startX = grid.cellStartX * grid.cellSize;
		float startZ = grid.cellStartZ * grid.cellSize;
		float Y = grid.maxY;
		// Adds 1 because cellEndX and cellEndZ are inclusive cells.
		float endX = (grid.cellEndX + 1) * grid.cellSize;
		float endZ = (grid.cellEndZ + 1) * grid.cellSize;
		float sizeX = grid.cellSize;
		float sizeZ = grid.cellSize;
		
		if( grid.cellSize > 1 && grid.cells != null)
		{
			//generate x axis
			for(float z = startZ; z < endZ; z += sizeZ)
			{
				Gizmos.DrawLine(new Vector3(startX, Y, z), new Vector3(endX, Y, z));
			}
			
			//generate z axis
			for(float x = startX; x < endX; x += sizeX)
			{
				Gizmos.DrawLine(new Vector3(x, Y, startZ), new Vector3(x, Y, endZ));
			}

			//draw grid
			for(int z = grid.cellStartZ; z <= grid.cellEndZ; z ++)
			{
				for(int x = grid.cellStartX; x <= grid.cellEndX; x ++)
				{
					OcclusionDataCell cell = grid.GetCellWorld(x, z);
					if(cell != null && cell.valid)
					{
						// Each valid cell is marked with a diagonal across it.
						Gizmos.DrawLine(new Vector3(sizeX*x, Y, sizeZ*z), new Vector3(sizeX + sizeX*x, Y, sizeZ + sizeZ*z));
					}
				}
			}
		}
		
		//draw selected cell
		if(selectedCellIdx != -1)
		{
			Gizmos.color = Color.green;
			Gizmos.DrawWireCube(grid.GetCellWorldCenterPosition(selectedCellIdx), new Vector3(0.5f,0.5f,0.5f));
			Gizmos.DrawCube(grid.GetCellWorldCenterPosition(selectedCellIdx), new Vector3(0.5f,0.5f,0.5f));
		}
	}
	
	public int GetCameraCellIdx(Vector3 position)
	{
		// Floors to cell coordinates, so x = -10 with size 50 gives cell -1.
		int x = Mathf.FloorToInt(position.x / grid.cellSize);
		int z = Mathf.FloorToInt(position.z / grid.cellSize);
					
		// Both axes are checked here because the grid's flat index check alone would let an
		// out-of-row x wrap.
		if (x >= grid.cellStartX && x <= grid.cellEndX && z >= grid.cellStartZ && z <= grid.cellEndZ)
		{
			return grid.GetCellWorldIdx(x, z);
		}		
		return -1;
	}

	public OcclusionDataCell GetCameraCell(Vector3 position)
	{
		int x = Mathf.FloorToInt(position.x / grid.cellSize);
		int z = Mathf.FloorToInt(position.z / grid.cellSize);

		if (x >= grid.cellStartX && x <= grid.cellEndX && z >= grid.cellStartZ && z <= grid.cellEndZ)
		{
			// Passes the camera height so the cell's height test can reject it.
			return grid.GetCellWorld(x, z, position.y);
		}		
		return null;
	}
}
