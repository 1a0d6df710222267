using UnityEngine;

// Flame spray out of the flamethrower nozzle
public struct FlamethrowerFx
{
    public BlendableParticle flamethrowerBase;
    public BlendableParticle flamethrowerFirePuffs;
    public BlendableParticle fireBall;
    public BlendableParticle fireEmbers;
    public GameObject glow;
}
