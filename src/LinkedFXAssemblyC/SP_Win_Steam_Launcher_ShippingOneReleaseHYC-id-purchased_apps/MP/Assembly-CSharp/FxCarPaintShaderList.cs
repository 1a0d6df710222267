/*
 * Supplies car paint finish shaders and materials as two arrays indexed by finish. Awake copies
 * the eight inspector fields into those arrays in a fixed order. Load returns the component from
 * an existing root object, or otherwise instantiates a prefab chosen by the device graphics tier,
 * and instantiating it runs Awake on the new copy.
 */
using UnityEngine;

public class FxCarPaintShaderList : MonoBehaviour
{
    public Shader matte;
    public Shader pearlescent;
    public Shader chrome;
    public Shader metallic;
    public Shader gloss;
    public Shader fadeFrontToBack;
    public Shader fadeLeftToRight;
	public Shader fadeTopToBottom;
	
	public Material mat_matte;
    public Material mat_pearlescent;
    public Material mat_chrome;
    public Material mat_metallic;
    public Material mat_gloss;
    public Material mat_fadeFrontToBack;
    public Material mat_fadeLeftToRight;
	public Material mat_fadeTopToBottom;
	
	/// <summary>
	/// Not serialized, so Awake rebuilds it: index 0 is matte, 1 pearlescent, 2 chrome, 3 metallic,
	/// 4 gloss, and 5 to 7 are the front-to-back, left-to-right and top-to-bottom fades.
	/// </summary>
	[System.NonSerialized]
	public Shader[] m_paintFinishShaders = new Shader[ 8 ];
	
	[System.NonSerialized]
	public Material[] m_paintFinishMats = new Material[ 8 ];

    private void Awake()
    {
        m_paintFinishShaders[0] = matte;
        m_paintFinishShaders[1] = pearlescent;
        m_paintFinishShaders[2] = chrome;
        m_paintFinishShaders[3] = metallic;
        m_paintFinishShaders[4] = gloss;
        m_paintFinishShaders[5] = fadeFrontToBack;
        m_paintFinishShaders[6] = fadeLeftToRight;
        m_paintFinishShaders[7] = fadeTopToBottom;
        
        // The material slots follow the same index order as the shaders.
        m_paintFinishMats[0] = mat_matte;
        m_paintFinishMats[1] = mat_pearlescent;
        m_paintFinishMats[2] = mat_chrome;
        m_paintFinishMats[3] = mat_metallic;
        m_paintFinishMats[4] = mat_gloss;
        m_paintFinishMats[5] = mat_fadeFrontToBack;
        m_paintFinishMats[6] = mat_fadeLeftToRight;
        m_paintFinishMats[7] = mat_fadeTopToBottom;        
    }
    public static FxCarPaintShaderList Load()
    {    
        // The leading slash limits the search to a root object of that name.
        GameObject         shaderListGO   = GameObject.Find("/CarPaintShaderList");
        FxCarPaintShaderList Fx			  = null;
        
        if(shaderListGO != null)
        {
            Fx = shaderListGO.GetComponent<FxCarPaintShaderList>();
        }
        else
        {  
            OOB.DeviceGfxPerformance perfSetting = OOB.GetDeviceGfxPerformance();
            switch(perfSetting)
            {
                // Q5_PC and any tier not listed load the desktop prefab, while Q0 to Q4 load the
                // iOS prefab.
                default:
                case OOB.DeviceGfxPerformance.Q5_PC:
                    shaderListGO = (GameObject)SystemAssets.Load("Shaders/Finishes/CarPaintShaderList");
                    if(shaderListGO)
                    {        
                        shaderListGO = (GameObject) GameObject.Instantiate(shaderListGO);
                        Fx = shaderListGO.GetComponent<FxCarPaintShaderList>();
                    }
                    break;
                
               	case OOB.DeviceGfxPerformance.Q0_Low_NonRetina:
                case OOB.DeviceGfxPerformance.Q1_Medium_NonRetina:
                case OOB.DeviceGfxPerformance.Q2_Medium_Retina:
                case OOB.DeviceGfxPerformance.Q3_High_Retina:
                case OOB.DeviceGfxPerformance.Q4_High_NonRetina:   
                    shaderListGO = (GameObject)SystemAssets.Load("Shaders/iOS/Finishes/CarPaintShaderList_IOS");
                    if(shaderListGO)
                    {        
                        shaderListGO = (GameObject) GameObject.Instantiate(shaderListGO);
                        // This branch renames the copy to the name the Find call above looks for.
                        shaderListGO.name = "CarPaintShaderList";
                        Fx = shaderListGO.GetComponent<FxCarPaintShaderList>();
                    }
                    break;
                
            }
        }
        // Null if the prefab failed to load or has no such component.
        return Fx;
    }
}
