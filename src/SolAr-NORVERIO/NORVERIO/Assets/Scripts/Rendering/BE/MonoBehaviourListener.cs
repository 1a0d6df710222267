using UnityEngine;

// Listener abstract base class
public abstract class MonoBehaviourListener : MonoBehaviour
{
    // Callback methods that derived classes must implement
    public abstract void OnRender();
}
