using UnityEngine;

// Smoke behind one tire
public struct TireSmokeFx
{
    public BlendableParticle tireSmoke;
}
