using UnityEngine;

/*
 Moves a projectile down its spline. At the end of a spline the projectile goes on along the spline the last node hands on to.
 */
public class PowerupProjectileSplineInterpolator : SplineInterpolator
{
	public PowerupProjectile projectile;

	protected override Spline ShouldTakeBranch(Transform branchingNode)
	{
		SplineNodeAdvanced node = branchingNode.gameObject.GetComponent<SplineNodeAdvanced>();
		if (node != null && NodeIndex == spline.splineNodes.Length - 1)
		{
			return node.branchSpline;
		}
		return base.ShouldTakeBranch(branchingNode);
	}
}
