using UnityEngine;

public class CameraTinter : MonoBehaviour
{
    private Color m_worldTintColor = Color.white;

    /// <summary>
    /// Sets the global _GlobalTint shader color from a stored tint before its camera renders.
    /// </summary>
    public void SetTintColor( Color tint )
    {
        m_worldTintColor = tint;
    }

    private void OnPreRender()
    {
        Shader.SetGlobalColor( "_GlobalTint", m_worldTintColor );
    }
}
