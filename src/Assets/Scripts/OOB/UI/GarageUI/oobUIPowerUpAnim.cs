/*
 * Bounces the object upward from its starting position according to the panel's level. Level 1 or
 * lower gives no motion, level 2 uses the level-2 speed and height, and level 3 eases toward the
 * larger values.
 */
using UnityEngine;

public class oobUIPowerUpAnim : MonoBehaviour 
{
	public oobUIPowerUpPanel panel;
	private Vector3 originalPosition;
	private Vector3 offsetPosition;
	
	private float positionBounceSpeed;
	private float positionBounceHeight;
	private float positionBounceAngle;
	private float Level2BounceSpeed = 2.0f;
	private float Level2BounceHeight = 20f;
	private float Level3BounceSpeed = 5.0f;
	private float Level3BounceHeight = 50f;
	
	
	void Awake()
	{
		// Captured once; every frame's offset is added to this position.
		originalPosition = gameObject.transform.position;
		offsetPosition = new Vector3(0,0,0);
		positionBounceHeight = Level2BounceHeight;
		positionBounceSpeed = Level2BounceSpeed;
	}
	
	
	void Update() 
	{
		if(!panel)
		{
			return;
		}
		
		int level = panel.level;
		
		if(level <= 1)
		{
			return;
		}
		
		if(level == 3)
		{
			// Moves a share of 5×deltaTime toward the target each frame. At 60 fps the first frame
			// takes the height from 20 to 22.5. The values are not eased back if the level later
			// drops.
			positionBounceHeight += (Level3BounceHeight - positionBounceHeight) * Time.deltaTime * 5.0f;
			positionBounceSpeed += (Level3BounceSpeed - positionBounceSpeed) * Time.deltaTime * 5.0f;
		}
		
		positionBounceAngle += Time.deltaTime * positionBounceSpeed;
		// The absolute sine keeps the offset between 0 and the height, so the bounce only goes up.
		offsetPosition.y = positionBounceHeight * Mathf.Abs(Mathf.Sin(positionBounceAngle));
		
		gameObject.transform.position = originalPosition + offsetPosition;
	}
}
