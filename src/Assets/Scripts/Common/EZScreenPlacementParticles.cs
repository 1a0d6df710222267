using UnityEngine;

// Screen placement for a particle effect shown over the UI: the effect takes its place on screen when it starts,
// after its creator has set the position, alignment and camera.
public class EZScreenPlacementParticles : EZScreenPlacement
{
	void Start()
	{
		PositionOnScreen();
	}
}
