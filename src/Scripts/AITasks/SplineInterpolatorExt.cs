/*
 * Derives from SplineInterpolator and declares no members of its own.
 */
using UnityEngine;

public class SplineInterpolatorExt : SplineInterpolator
{
}
