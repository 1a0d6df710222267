/*
 * Plain data holder for a rocket launch glow object, its active flag, and its timeout.
 */
using UnityEngine;

public class RocketLaunchFx
{
    public GameObject glow;
    public bool active;
    public float timeout;
}
