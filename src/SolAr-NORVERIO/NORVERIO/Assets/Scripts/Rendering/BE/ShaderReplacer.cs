/*
 * Swaps the shaders on enabled renderers under this object using a shader replacement list, or, in
 * the editor-prepare path, only records which materials would change. Both public methods pick the
 * list the same way: a list passed in wins, otherwise the cached replacementList field, which is
 * loaded once through ShaderReplacementList.Load and reused after that. ReplaceShaders also
 * destroys certain objects at the lowest quality level. At the two lowest levels it removes every
 * particle emitter in the scene. Awake runs ReplaceShaders at Q5_PC only when the application is
 * not playing.
 */
using UnityEngine;
using System.Collections.Generic;

public class ShaderReplacer : MonoBehaviour
{
	/// <summary>
	/// Cache for the loaded list, filled by the first call made without a forced list; later calls
	/// skip the load.
	/// </summary>
	private 	ShaderReplacementList replacementList;

	// controls how existing shaders are replaced.
	public void ReplaceShaders(OOB.DeviceGfxPerformance performance = OOB.DeviceGfxPerformance.Q5_PC, ShaderReplacementList forcedReplaceList = null, Dictionary<string, Shader> shadersReplaceUndoList = null)
	{
		// Get the list that we need to swap from/into.
		ShaderReplacementList replaceList = forcedReplaceList;
		if (replaceList == null)
		{
			// Try find the shader replacement list in the world. 
			if (replacementList == null)
			{
				replacementList = ShaderReplacementList.Load();
			}
			
			replaceList = replacementList;
		}

		// Get all renderers inside the group, so we can swap shaders.
		Renderer[] ren = gameObject.GetComponentsInChildren<Renderer>();
		
		foreach (Renderer r in ren)
		{
			// Skip disabled ones
			if (r.enabled == false) continue;
			
			// When set, the renderer's whole GameObject is destroyed and its materials are left
			// untouched.
			bool kill = false;

            // remove alpha-heavy objects in low quality mode
            if (performance == OOB.DeviceGfxPerformance.Q0_Low_NonRetina)
            {
                // Only checked at Q0_Low_NonRetina. It matches the four flower names exactly, plus
                // any name for which strstr2 returns true with "OceanFoam" or "Alpha".
                if( r.name == "Prp_Flower01" || r.name == "Prp_Flower02" || r.name == "Prp_Flower03" || r.name == "Prp_Flower04" || r.name.strstr2("OceanFoam") || r.name.strstr2("Alpha") )
				{
					kill = true;
				}
            }
			
			// destroy grass if required
			if( kill )
			{
				Debug.LogError("DESTROYING ALPHA " + r.name);
				// DestroyImmediate removes the object at once rather than at the end of the frame,
				// taking every other component on that GameObject with it.
				Object.DestroyImmediate( r.gameObject );
			}
			else
			{
				if( r.sharedMaterials != null )
				{
					// Setting the shader on a shared material changes that material itself, so
					// every renderer using it sees the swap.
					for( int k = 0; k < r.sharedMaterials.Length; ++k )
					{
						if(((Material)(r.sharedMaterials[k])) == null)
						{
							Debug.LogError("ShaderReplacer: null shared material on " + r.name);
						}
						else
						{
							var curShader = r.sharedMaterials[k].shader;
							if( curShader )
							{
								// A null result means the list has no replacement, and the
								// material keeps its current shader.
								Shader newShader = replaceList.ReplaceThisShader( r.sharedMaterials[k].shader );
								if( newShader != null )
								{
									Debug.Log("SWAP SHADER SHADER  " + r.sharedMaterials[k].shader.name + " FOR " + newShader.name);
									r.sharedMaterials[k].shader = newShader;
								}
								else
								{
									Debug.Log("This object is being removed: " + r.name);
								}
							}
						}
					}
				} else if (r.materials != null)
                {
                    Debug.Log("No Shared Materials on " + r.name);
                    // This branch is reached only when sharedMaterials is null. Unity's materials
                    // property hands back per-renderer instances, so swaps here affect only this
                    // renderer.
                    for (int k = 0; k < r.materials.Length; ++k)
                    {
                        var curShader = r.materials[k].shader;
                        if (curShader)
                        {
                            Shader newShader = replaceList.ReplaceThisShader(r.materials[k].shader);
                            if (newShader != null)
                            {
                                Debug.Log("SWAP UNIQUE SHADER  " + r.materials[k].shader.name + " FOR " + newShader.name);
                                r.materials[k].shader = newShader;
                            }
                        }
                    
					}
                }
			}
		}
		
		// Runs after all renderers are processed, for Q0_Low_NonRetina and Q1_Medium_NonRetina
		// only.
		if(performance == OOB.DeviceGfxPerformance.Q0_Low_NonRetina || performance == OOB.DeviceGfxPerformance.Q1_Medium_NonRetina)
        {
            KillAllFx();
        }
	}

    /// <summary>
    /// Mirrors the lookup in ReplaceShaders but changes no shader. It maps each material the list
    /// would alter to the shader that material has now.
    /// </summary>
    public void ReplaceShadersEditorPrepare(ShaderReplacementList forcedReplaceList = null, Dictionary<Material, Shader> shadersReplaceUndoList = null)
    {
        if (shadersReplaceUndoList == null) shadersReplaceUndoList = new Dictionary<Material, Shader>();
        // Get the list that we need to swap from/into.
        ShaderReplacementList replaceList = forcedReplaceList;
        if (replaceList == null)
        {
            // Try find the shader replacement list in the world. 
            if (replacementList == null)
            {
                replacementList = ShaderReplacementList.Load();
            }

            replaceList = replacementList;
        }

        // Get all renderers inside the group, so we can swap shaders.
        Renderer[] ren = gameObject.GetComponentsInChildren<Renderer>();

        foreach (Renderer r in ren)
        {
            // Skip disabled ones
            if (r.enabled == false) continue;

            if (r.sharedMaterials != null)
            {
                for (int k = 0; k < r.sharedMaterials.Length; ++k)
                {
                    if (((Material)(r.sharedMaterials[k])) == null)
                    {
                        Debug.LogError("ShaderReplacer: null shared material on " + r.name);
                        continue;
                    }
                    var curShader = r.sharedMaterials[k].shader;
                    if (curShader)
                    {
                        Shader newShader = replaceList.ReplaceThisShader(r.sharedMaterials[k].shader);
                        if (newShader != null)
                        {
                            // Keeps the first shader recorded for a material and stops Add from
                            // throwing when several renderers share one material or the method is
                            // called again with the same dictionary.
                            if( !shadersReplaceUndoList.ContainsKey( r.sharedMaterials[k] ) )
                            {
                                shadersReplaceUndoList.Add(r.sharedMaterials[k], r.sharedMaterials[k].shader);
                            }
                        }
                    }
                }
            }
            else if (r.materials != null)
            {
                Debug.Log("No Shared Materials on " + r.name);
                for (int k = 0; k < r.materials.Length; ++k)
                {
                    var curShader = r.materials[k].shader;
                    if (curShader)
                    {
                        Shader newShader = replaceList.ReplaceThisShader(r.materials[k].shader);
                        if (newShader != null)
                        {
                            if( !shadersReplaceUndoList.ContainsKey( r.materials[k] ) )
                            {
                                shadersReplaceUndoList.Add(r.materials[k], r.materials[k].shader);
                            }
                        }

                    }

                }
            }
        }
    }

    private void KillAllFx()
    {
        // FindObjectsOfType searches the whole scene, not just this object's children.
        ParticleEmitter[] impFX = FindObjectsOfType(typeof(ParticleEmitter)) as ParticleEmitter[];
        if (impFX != null && impFX.Length > 0)
        {
            for (var a = 0; a < impFX.Length; a++)
            {
                // Deactivating first hides the effect right away, because Destroy only completes
                // at the end of the frame.
                impFX[a].gameObject.SetActive(false);
                Destroy(impFX[a].gameObject);
            }
        }
    }
    
	void Awake ()
	{
        // The replacement pass runs from Awake only outside play mode.
        if (Application.isPlaying == false)
        {
            ReplaceShaders(OOB.DeviceGfxPerformance.Q5_PC);
        }
	}
};
