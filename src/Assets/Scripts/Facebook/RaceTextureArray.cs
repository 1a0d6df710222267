using UnityEngine;
using System.Collections.Generic;

/**
 * Stores the available textures for track icons.
 * The textures are looked up by their name (i.e., the result of Texture2d.name).
 * 
 **/
public class RaceTextureArray : MonoBehaviour 
{
    public Texture2D[] images;
    Dictionary<string, Texture2D> lookup;
	
	/**
	 * 
	 * @param name
	 * 	The asset name for the design doc.
	 * 	e.g., E1_L1_Forest
	 * 	
	 **/
	public Texture2D GetTexture(string name)
	{
		Texture2D tex = null;
        if (lookup.TryGetValue(name, out tex))
        {
            return tex;
        }
        else
        {
            return null;
        }
	}
	
	void Awake()
	{
        lookup = new Dictionary<string, Texture2D>(images.Length);
        foreach (Texture2D t in images)
        {
            if(t != null)
            {
                lookup.Add(t.name, t);
            }
        }
	}
}
