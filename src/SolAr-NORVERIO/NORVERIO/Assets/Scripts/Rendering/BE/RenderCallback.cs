using UnityEngine;

/// <summary>
/// A simple class that informs observers of Unity's OnWillRenderObject messages.
/// </summary>
public class RenderCallback : MonoBehaviour
{
	public MonoBehaviourListener m_Listener;
	
    void OnWillRenderObject()
    {
		if (m_Listener)
			m_Listener.OnRender();
    }
}
