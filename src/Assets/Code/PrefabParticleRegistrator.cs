/*
 * Registers each direct child that has a particle emitter with FxManager as a persistent prefab
 * effect on Awake, and on destroy (or on request) unregisters those children and destroys them.
 * Nothing happens when no FxManager exists.
 */
using UnityEngine;

public class PrefabParticleRegistrator : MonoBehaviour
{
    void Awake()
    {
        FxManager fxMgr = FxManager.GetInstance();
        if( fxMgr == null )
            return;

        // Iterating a Transform visits only direct children, not deeper descendants.
        foreach( Transform t in this.gameObject.transform )
        {
            if( t.particleEmitter != null )
            {
                fxMgr.RequestPersistentPrefabFx( t.gameObject );
            }
        }   
    }

    void OnDestroy()
    {
        RemoveAllEffects();
    }
    
    public void RemoveAllEffects()
    {
        FxManager fxMgr = FxManager.GetInstance();
        if (fxMgr == null)
            return;

        foreach (Transform t in this.gameObject.transform)
        {
            if (t.particleEmitter != null)
            {
                fxMgr.DestroyPersistentPrefabFx(t.gameObject);
                // Destroy is deferred to the end of the frame, so the child enumeration is not
                // disturbed.
                Destroy(t.gameObject);
            }
        }
    }
}
