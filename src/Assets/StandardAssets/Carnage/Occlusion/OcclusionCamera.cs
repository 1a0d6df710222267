/*
 * Before each render, works out which occlusion cell of each section this camera is in and enables
 * only the renderers those cells list as visible. Enable state is shared across cameras through a
 * render count on each OcclusionRenderableReference. A renderer is switched on when its count goes
 * from 0 to 1 and switched off when it falls back to 0. The first camera to start switches
 * everything on and claims one count on each renderer. A camera that is in no cell claims every
 * known occludee, and OnRaceCleanup resets all counts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class OcclusionCamera : MonoBehaviour
{
	/// <summary>
	/// Static, so it counts live cameras across all instances; OnRaceCleanup also uses it as the
	/// starting render count.
	/// </summary>
	private static int instanceCount = 0;

	public int debugNumSections;
	public string debugSectionName;
	public int debugSectionCellIdx;
	public int debugLocalRendered;
	public int debugRendered;
	public int debugOccluded;
	public int debugError;
	public int debugTotalRenderables;

	/// <summary>
	/// The starting value of -1 (set for every camera after the first) can never equal a found cell
	/// count, so the first OnPreRender always rebuilds. The first camera starts at 0, so finding no
	/// cells matches, returns early, and leaves everything enabled.
	/// </summary>
	private int numCellsToRender = 0;
	/// <summary>
	/// Each of these arrays has one slot per section, since a section gives at most one cell per
	/// frame.
	/// </summary>
	private OcclusionDataCell[] cellsToRender;
	private OcclusionDataCell[] newCellsToRender;
	private OcclusionDataSection[] newSectionsToRender;

	private OcclusionDataSection[] sections;

	private Dictionary<GameObject, OcclusionRenderableReference> allKnownOccludees;
	/// <summary>
	/// Holds the references this camera currently holds a count on; each count here must be
	/// released exactly once, on OnDestroy or when the reference drops out of view.
	/// </summary>
	private Dictionary<GameObject, OcclusionRenderableReference> renderedForThisCam;
	/// <summary>
	/// Scratch set rebuilt on each change and swapped with renderedForThisCam, so no new dictionary
	/// is made per frame.
	/// </summary>
	private Dictionary<GameObject, OcclusionRenderableReference> renderedThisCamNew;

	private void Start()
	{
		FindOcclusionDataSections();

		cellsToRender = new OcclusionDataCell[sections.Length];
		newCellsToRender = new OcclusionDataCell[sections.Length];
		newSectionsToRender = new OcclusionDataSection[sections.Length];
		renderedForThisCam = new Dictionary<GameObject, OcclusionRenderableReference>();
		renderedThisCamNew = new Dictionary<GameObject, OcclusionRenderableReference>();
		FindAllKnowOccludees();

		instanceCount++;

		if (instanceCount == 1)
		{
			foreach (var kvp in allKnownOccludees.Values)
			{
				kvp.renderCount = 1;
				kvp.external.renderer.enabled = true;
				renderedForThisCam.Add(kvp.external, kvp);
			}
			numCellsToRender = 0;
		}
		else
		{
			numCellsToRender = -1;
		}

		debugTotalRenderables = allKnownOccludees.Count;
	}

	private void OnDestroy()
	{
		instanceCount--;

		// Counts are released only in play mode; when a count reaches 0 the renderer is disabled.
		if (Application.isPlaying)
		{
			foreach (var kvp in renderedForThisCam.Values)
			{
				if (kvp != null)
				{
					kvp.renderCount--;
					if (kvp.renderCount == 0 && kvp.external != null && kvp.external.renderer != null)
					{
						kvp.external.renderer.enabled = false;
					}
				}
			}
			renderedForThisCam.Clear();
		}
	}

	private static bool cleanupAnyObviousIssues_pass1 = false;

	public void OnRaceCleanup()
	{
		// The first cleanup call after an OnPreRender restarts the count at 1, and later calls in
		// the same frame add one each. With two cameras, the first call sets every count to 1 and
		// the second sets them to 2, matching the two claims.
		if (!cleanupAnyObviousIssues_pass1)
		{
			cleanupAnyObviousIssues_pass1 = true;
			instanceCount = 1;
		}
		else
		{
			instanceCount++;
		}

		//reset everything
		renderedForThisCam.Clear();
		foreach (var kvp in allKnownOccludees.Values)
		{
			kvp.external.renderer.enabled = true;
			kvp.renderCount = instanceCount;
			renderedForThisCam.Add(kvp.external, kvp);
		}
		numCellsToRender = 0;
	}

	private void FindOcclusionDataSections()
	{
		sections = (OcclusionDataSection[])FindSceneObjectsOfType(typeof(OcclusionDataSection));
	}

	private void FindAllKnowOccludees()
	{
		// Keyed by GameObject, so when sections share an object the reference from the first
		// section found is kept. Only sections with an occludees list are scanned.
		allKnownOccludees = new Dictionary<GameObject, OcclusionRenderableReference>();
		foreach (var dataSection in sections)
		{
			if (dataSection.occludees != null)
			{
				foreach (var external in dataSection.externalReferences)
				{
					if (external.external != null && !allKnownOccludees.ContainsKey(external.external))
					{
						allKnownOccludees.Add(external.external, external);
					}
				}
			}
		}
	}

	private void OnPreRender()
	{
		if (sections != null)
		{
			if (cleanupAnyObviousIssues_pass1)
			{
				// Ends the current cleanup round, so the next OnRaceCleanup starts counting from 1
				// again.
				cleanupAnyObviousIssues_pass1 = false;
			}

			debugNumSections = 0;
			debugSectionName = String.Empty;
			debugSectionCellIdx = -1;

			int cellIdx = 0;
			foreach (var section in sections)
			{
				if (section.occludees != null)
				{
					// Returns null when the camera is outside this section's grid or the cell
					// fails the height test.
					OcclusionDataCell cell = section.GetCameraCell(transform.position);
					if (cell != null)
					{
						newSectionsToRender[cellIdx] = section;
						newCellsToRender[cellIdx++] = cell;
					}
				}
			}

			// Compares the new cell list with the previous one, in order, while copying it over.
			// Any change in count or in any slot forces a rebuild.
			bool cellsMatch = true;
			if (cellIdx != numCellsToRender)
			{
				cellsMatch = false;
			}
			for (int idx = 0; idx < cellIdx; idx++)
			{
				if (idx >= numCellsToRender)
				{
					cellsMatch = false;
				}
				else if (newCellsToRender[idx] != cellsToRender[idx])
				{
					cellsMatch = false;
				}
				cellsToRender[idx] = newCellsToRender[idx];
			}
			numCellsToRender = cellIdx;

			if (cellsMatch)
			{
				return;
			}

			// The new visible set is the union of all current cells' indices, each resolved
			// through its own section's externalReferences and de-duplicated by GameObject.
			if (numCellsToRender > 0)
			{
				renderedThisCamNew.Clear();
				for (int idx = 0; idx < cellIdx; idx++)
				{
					var cell = newCellsToRender[idx];
					var section = newSectionsToRender[idx];

					foreach (var reference in cell.visable)
					{
						var external = section.externalReferences[reference];
						if (external != null && external.external != null && !renderedThisCamNew.ContainsKey(external.external))
						{
							renderedThisCamNew.Add(external.external, external);
						}
					}
				}

				// Only references new to this camera gain a count; one already held keeps its
				// count unchanged.
				foreach (var kvp in renderedThisCamNew.Values)
				{
					if (!renderedForThisCam.ContainsKey(kvp.external))
					{
						if (kvp.renderCount == 0)
						{
							kvp.external.renderer.enabled = true;
						}
						kvp.renderCount++;
					}
				}

				// References this camera no longer sees give up their count, and those reaching 0
				// are hidden.
				foreach (var kvp in renderedForThisCam.Values)
				{
					if (!renderedThisCamNew.ContainsKey(kvp.external))
					{
						kvp.renderCount--;
						if (kvp.renderCount == 0)
						{
							kvp.external.renderer.enabled = false;
						}
					}
				}

				var tempdic = renderedForThisCam;
				renderedForThisCam = renderedThisCamNew;
				renderedThisCamNew = tempdic;
			}
			else
			{
				// No cell found: every known occludee this camera does not yet hold gets a count.
				// The ContainsKey check means later passes over other sections add nothing.
				foreach (var section in sections)
				{
					if (section.occludees != null)
					{
						foreach (var kvp in allKnownOccludees.Values)
						{
							if (!renderedForThisCam.ContainsKey(kvp.external))
							{
								renderedForThisCam.Add(kvp.external, kvp);
								if (kvp.renderCount == 0)
								{
									kvp.external.renderer.enabled = true;
								}
								kvp.renderCount++;
							}
						}
					}
				}
			}
		}
	}

	private IEnumerator OnPostRender()
	{
		yield return new WaitForEndOfFrame();
	}
}
