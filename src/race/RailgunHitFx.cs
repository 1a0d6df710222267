using UnityEngine;

// Fx on a car hit by the railgun
public struct RailgunHitFx
{
    public GameObject glow;
    public GameObject lightning;
    public GameObject sparks;
    public GameObject sparkle;
    public GameObject smoke;
    public float timeout;
    public float smokeout;
    public float sparkTimer;
    public bool active;
}
