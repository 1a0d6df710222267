/*
 * Holds the persistent ground-contact particle effect for one tire. Start requests a new effect
 * from FxManager only when the ground resource changes, and Stop detaches and returns it. Because
 * this is a struct, callers must call these methods on the stored field, not on a copy.
 */
using UnityEngine;

public struct TireGroundFx
{
    public GameObject lastGroundFx;
    public GameObject fx;

    public void Start(GameObject resource)
    {
        FxManager fxMgr = FxManager.GetInstance();

        // The same resource as last time makes the call a no-op.
        if ( lastGroundFx != resource && resource != null && fxMgr != null)
        {
            fx = fxMgr.RequestPersistentFx(resource);
            if ( fx != null )
            {
                // Remembered only on success, so a failed request is retried on the next Start.
                lastGroundFx = resource;
            }
        }
    }

    public void Stop()
    {
        if( fx )
        {
            // Unparented before it is handed back to FxManager.
            fx.particleEmitter.transform.parent = null;

            FxManager fxMgr = FxManager.GetInstance();
            if (fxMgr != null)
            {
                fxMgr.DestroyPersistentFx(ref fx);
            }
            fx = null;
        }
        // Cleared so the next Start with the same resource requests a fresh effect.
        lastGroundFx = null;
    }
}
