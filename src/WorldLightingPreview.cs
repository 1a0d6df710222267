/*
 * Drives global shader preview switches from inspector checkboxes, in the editor as well as in
 * play, since the class runs in edit mode. Each Update writes every flag to a global shader float
 * as 1 or 0 and sets the global shader LOD ceiling from the current quality level; OnDestroy sets
 * every preview float back to 0 so the modes do not stay on after the component is removed.
 */
using UnityEngine;

[ExecuteInEditMode]
public class WorldLightingPreview : MonoBehaviour
{
    /// <summary>
    /// Serializable so each option group shows in the inspector as a nested set of checkboxes.
    /// </summary>
    [System.Serializable]
    public class LevelOptions
    {
        public bool m_previewTexturesOnly;
        public bool m_previewCPVOnly;
        public bool m_previewLightMapOnly;
        public bool m_previewDiffuseOnly;
        public bool m_previewSpecOnly;
        public bool m_previewEnvOnly;
        public bool m_previewShadowsOnly;
        public bool m_previewPointLights;
    }
    [System.Serializable]
    public class OceanOptions
    {
        public bool m_previewCPV_Only;
        public bool m_previewEnvOnly;
        public bool m_previewSpecOnly;
    }
    public LevelOptions m_levelStuff;
    public OceanOptions m_oceanStuff;

    /// <summary>
    /// Globals outlive the component, so without this reset a preview mode left on would keep
    /// affecting every shader.
    /// </summary>
    void OnDestroy ()
    {
        Shader.SetGlobalFloat ("_PreviewTextures", 0);
        Shader.SetGlobalFloat ("_PreviewCPV", 0);
        Shader.SetGlobalFloat ("_PreviewLight", 0);
        Shader.SetGlobalFloat ("_PreviewDiffuse", 0);
        Shader.SetGlobalFloat ("_PreviewSpec", 0);
        Shader.SetGlobalFloat ("_PreviewEnv", 0);
        Shader.SetGlobalFloat ("_PreviewShadows", 0);
        Shader.SetGlobalFloat ("_PreviewPointLights", 0);
        Shader.SetGlobalFloat ("_PreviewOceanCPV", 0);
        Shader.SetGlobalFloat ("_PreviewOceanEnv", 0);
        Shader.SetGlobalFloat ("_PreviewOceanSpec", 0);
    }

    void  Update ()
    {
        Shader.SetGlobalFloat ("_PreviewTextures", m_levelStuff.m_previewTexturesOnly?1:0);
        Shader.SetGlobalFloat ("_PreviewCPV", m_levelStuff.m_previewCPVOnly?1:0);
        Shader.SetGlobalFloat ("_PreviewLight", m_levelStuff.m_previewLightMapOnly?1:0);
        Shader.SetGlobalFloat ("_PreviewDiffuse", m_levelStuff.m_previewDiffuseOnly?1:0);
        Shader.SetGlobalFloat ("_PreviewSpec", m_levelStuff.m_previewSpecOnly?1:0);
        Shader.SetGlobalFloat ("_PreviewEnv", m_levelStuff.m_previewEnvOnly?1:0);
        Shader.SetGlobalFloat ("_PreviewShadows", m_levelStuff.m_previewShadowsOnly?1:0);
        Shader.SetGlobalFloat ("_PreviewPointLights", m_levelStuff.m_previewPointLights?1:0);
        Shader.SetGlobalFloat("_PreviewOceanCPV", m_oceanStuff.m_previewCPV_Only ? 1 : 0);
        Shader.SetGlobalFloat("_PreviewOceanEnv", m_oceanStuff.m_previewEnvOnly ? 1 : 0);
        Shader.SetGlobalFloat("_PreviewOceanSpec", m_oceanStuff.m_previewSpecOnly ? 1 : 0);
        // Each quality level raises the LOD ceiling by 100 from a base of 300; for example level 2
        // gives 500.
        Shader.globalMaximumLOD = QualitySettings.GetQualityLevel()*100 + 300;
    }
}
