using UnityEngine;

// Sits on the camera and hands each rendered image to PostFXCameraScript with the post fx material
public class PostFXCameraRenderer : MonoBehaviour
{
    public PostFXCameraScript m_parent;
    public Shader shader;

    private Material m_material;

    private Material material
    {
        get
        {
            if (m_material == null)
            {
                m_material = new Material(shader);
                m_material.hideFlags = HideFlags.HideAndDontSave;
            }
            return m_material;
        }
    }

    void OnDisable()
    {
        if (m_material)
        {
            DestroyImmediate(m_material);
        }
    }

    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        if (m_parent != null)
        {
            m_parent.RenderCallback(source, destination, material);
        }
    }
}
