using UnityEngine;

// Exhaust fire of one exhaust pipe
public struct ExhaustFireFx
{
    public BlendableParticle firePuffs;
    public BlendableParticle flames;
    public BlendableParticle glow;
}
