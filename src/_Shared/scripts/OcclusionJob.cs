/*
 * Abstract base requiring subclasses to accept other OcclusionJob instances and implement Update.
 */
using UnityEngine;

public abstract class OcclusionJob
{
    public abstract void AddJob( OcclusionJob job );

    public abstract void Update();
}
