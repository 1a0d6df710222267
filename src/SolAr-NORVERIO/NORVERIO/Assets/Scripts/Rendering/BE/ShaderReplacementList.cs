/*
 * Maps shaders to replacement shaders by the incoming shader's name, using a list stored on a
 * prefab chosen by the device's graphics level. Load finds an existing object named
 * ShaderReplacementList. On the first call it instead instantiates the matching prefab from
 * Resources, or makes an empty object if the level has no file, and names it so later calls find
 * it. The name-keyed dictionary is built in Awake, or lazily in ReplaceShader if it is still
 * missing.
 */
using UnityEngine;

using System.Collections.Generic;

public class ShaderReplacementList : MonoBehaviour
{
	[System.Serializable]
	public class ShaderSwap
	{
		public Shader shaderIn;
		public Shader shaderOut;
	}
	
	public ShaderSwap[]	m_ReplacementList;

	Dictionary<string, Shader> m_workingList;

	private OOB.DeviceGfxPerformance m_deviceGfxPerformance;

	private static string GetReplacementList( OOB.DeviceGfxPerformance devicePerformance )
	{
		string fileName = null;
        // Levels Q0 through Q4 all load the Q0 list, the PC level loads its own list, and any
        // other level returns null.
        switch (devicePerformance)
        {
            case OOB.DeviceGfxPerformance.Q0_Low_NonRetina:
                Debug.Log("Q0 - iPhone 4!");
                fileName = "Shaders/ShaderReplacementList_Q0";
                break;
            case OOB.DeviceGfxPerformance.Q1_Medium_NonRetina:
            case OOB.DeviceGfxPerformance.Q2_Medium_Retina:
            case OOB.DeviceGfxPerformance.Q3_High_Retina:
			case OOB.DeviceGfxPerformance.Q4_High_NonRetina:
                Debug.Log(">= Q1 - iPad 2, iPad 4 etc!");
                fileName = "Shaders/ShaderReplacementList_Q0";
                break;

            case OOB.DeviceGfxPerformance.Q5_PC:
                Debug.Log("Q5 - PC!");
                fileName = "Shaders/ShaderReplacementList_Steam";
                break;

            default:
                break;
        }

		return fileName;
	}


	public static ShaderReplacementList Load()
	{
		GameObject go = GameObject.Find("ShaderReplacementList");

		// haven't been here before
		if( go == null ) 
		{
			OOB.DeviceGfxPerformance devicePerformance = OOB.GetDeviceGfxPerformance();
			string listFile = GetReplacementList(devicePerformance);
			if( listFile != null )
			{
				go = (GameObject)Resources.Load(listFile);
				go = (GameObject)Instantiate(go);
			}
			else
			{
				go = new GameObject("ShaderReplacementList", typeof(ShaderReplacementList));
			}
			
			// Instantiate gives the copy a (Clone) suffix, so this rename is what lets the
			// GameObject.Find above succeed on later calls.
			go.name = "ShaderReplacementList";
		}
		
		ShaderReplacementList	shaderReplacementList = go.GetComponent<ShaderReplacementList>();

		return shaderReplacementList;
	}
	
	
	public Shader 	ReplaceThisShader( Shader shaderIn )
	{
		Shader newShader = ReplaceShader( shaderIn );
		
		return newShader;
	}
	
	private Shader ReplaceShader( Shader shaderIn )
	{		
		if( m_workingList == null && m_ReplacementList != null )
		{
			if (m_ReplacementList != null && m_ReplacementList.Length > 0)
			{
				m_workingList = MakeDictionary(m_ReplacementList);
			}
			
			// Reached when the list exists but is empty: an error is logged and null is returned.
			if (m_workingList == null)
			{
				Debug.Log("ERROR: ShaderReplacementList - working list is NULL, we can't do anything here!");
				return null;
			}
		}
		
		Shader newShader;
		if (m_workingList != null && m_workingList.TryGetValue(shaderIn.name, out newShader))
		{
			return newShader;
		}
		
		// Null means no replacement is listed for this shader's name.
		return null; 
	}
	
	
	Dictionary<string, Shader>  MakeDictionary(ShaderSwap[] list)
	{
		// Create Dictionary
		Dictionary<string, Shader> dict = new Dictionary<string, Shader>();
		
		// populate
		foreach(ShaderSwap p in list)
		{
		    // Dictionary.Add throws on a duplicate name, so each input shader may appear only once
		    // in the list.
		    dict.Add(p.shaderIn.name, p.shaderOut);
		}
		return dict;
	}
	
	
	void Awake()
	{
		if (m_ReplacementList != null && m_ReplacementList.Length > 0)
		{
			m_workingList = MakeDictionary(m_ReplacementList);
		}
	}
	
	
};
