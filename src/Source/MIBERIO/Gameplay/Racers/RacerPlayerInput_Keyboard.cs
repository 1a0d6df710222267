/*
 * Translates Unity input-manager axes and buttons into a VehicleInput each frame, and keeps
 * on-screen button rectangles as fractions of the screen. Update writes throttle, brake, steering
 * and fire flags. It then runs one hold timer, shared by the fire button and the debug number
 * keys, so that holding past half a second raises a one-frame drop-behind flag. After a drop, a
 * short lockout stops the release of that same button from also counting as a fire. The
 * Set*ButtonPosition methods turn a UIButton's center-relative position and pixel size into 0..1
 * screen fractions, which DrawDebugBoxes can outline.
 */
using UnityEngine;

public class RacerPlayerInput_KeyBoard : RacerPlayerInput
{
	private const float timeToDropPowerup = 0.5f;

	/// <summary>
	/// Seconds the currently held button has been down. Fire1 and every debug key share this timer,
	/// and it is zeroed whenever a drop triggers or nothing is held.
	/// </summary>
	private float dropTimer;

	/// <summary>
	/// Set when a hold triggers a drop. While it is true, releasing Fire1 does not count as a fire,
	/// until dropShootDelayTimer passes 0.25 seconds.
	/// </summary>
	private bool justDroppedPowerup;

	private float dropShootDelayTimer;

	private bool drawDebugPositions;

	/// <summary>
	/// Rectangles are min/max fractions of screen width and height. The defaults put the portal box
	/// at x 0.87–1, y 0–0.325 and the weapon box at x 0.625–0.86, y 0–0.2, until the Set methods
	/// overwrite them.
	/// </summary>
	protected float portalXMin = 0.87f;

	protected float portalXMax = 1f;

	protected float portalYMax = 0.325f;

	protected float portalYMin;

	protected float weaponXMin = 0.625f;

	protected float weaponXMax = 0.86f;

	protected float weaponYMax = 0.2f;

	protected float weaponYMin;

	/// <summary>
	/// The gas box stays all zero until SetButtonPosition is called with type 0, while the brake
	/// box defaults to the left half of the screen at full height.
	/// </summary>
	protected float gasXMin;

	protected float gasXMax;

	protected float gasYMin;

	protected float gasYMax;

	protected float brakeXMin;

	protected float brakeXMax = 0.5f;

	protected float brakeYMin;

	protected float brakeYMax = 1f;

	private bool dropPowerup;

	public void Reset()
	{
	}

	public void ConfigControls(Racer ourRacer)
	{
	}

	public void Update(VehicleInput inputs)
	{
		// Steering and braking inputs 
		float brake = UnityEngine.Input.GetAxisRaw("AccelBrake");
		// you can only move up or down, you can't do both at the same time
		if (brake >0f) // acceleration
		{
			// One axis carries both pedals: a positive value goes to Accelerator, and a zero or
			// negative value becomes Brake with its sign flipped, e.g. -0.6 gives Brake 0.6 and
			// Accelerator 0.
			inputs.Accelerator = brake;
			inputs.Brake = 0f;
		}
		else
		{
			inputs.Brake = -brake;
			inputs.Accelerator = 0f; // brake
		}
		// Steering takes the smoothed axis value, while SteerRaw takes the unsmoothed one.
		inputs.Steering = UnityEngine.Input.GetAxis("Steer");
		inputs.SteerRaw = UnityEngine.Input.GetAxisRaw("Steer");
		// Fire triggers on release rather than press, so a long hold can become a drop instead.
		// justDroppedPowerup still holds the previous frame's state here because the hold logic
		// runs below.
		inputs.Fire = (UnityEngine.Input.GetButtonUp("Fire1") && justDroppedPowerup==false);
		inputs.FireAbility = UnityEngine.Input.GetButtonUp("Fire2");
		// The number-key debug powerups are read only when OOB.environment casts to 0, and each
		// key fires on its release.
		if ((int)OOB.environment == 0)
		{
			inputs.DebugPortalPowerupFire = Input.GetKeyUp(KeyCode.Alpha2); // 2
			inputs.DebugRocketPowerupFire = Input.GetKeyUp(KeyCode.Alpha3); // 3
			inputs.DebugTimeBombPowerupFire = Input.GetKeyUp(KeyCode.Alpha4); // 4
			inputs.DebugFlameThrowerPowerupFire = Input.GetKeyUp(KeyCode.Alpha5); // 5
			inputs.DebugRailGunPowerupFire = Input.GetKeyUp(KeyCode.Alpha6); // 6
			inputs.DebugDissipatorPowerupFire = Input.GetKeyUp(KeyCode.Alpha7);  // 7
			inputs.DebugShortcutBoostFire = Input.GetKeyUp(KeyCode.Alpha1); // 1
			inputs.DebugUpgradePowerUp = Input.GetKeyDown(KeyCode.LeftShift);
		}


		// Only one branch runs per frame, with Fire1 taking priority over keys 2 to 7 in that
		// order, so the shared dropTimer measures whichever of them is held.
		if (UnityEngine.Input.GetButton("Fire1"))
		{
			dropTimer += Time.deltaTime;
			// At 60 frames per second this passes on about the 31st held frame. Because the timer
			// then resets, continued holding drops again every half second, and DropBehind is true
			// only on that frame.
			if (dropTimer > 0.5f)
			{
				inputs.DropBehind = true;
				dropTimer=0f;
				// Restarts the post-drop fire lockout from zero.
				dropShootDelayTimer = 0;
				justDroppedPowerup = true;
			}
			else
			{
				inputs.DropBehind = false;
			}
		}
		else if ((int)OOB.environment == 0 && UnityEngine.Input.GetKey(KeyCode.Alpha2))
		{
			dropTimer += Time.deltaTime;
			if (dropTimer > 0.5f)
			{
				inputs.DebugPortalPowerupDropBehind = true;
				dropTimer = 0f;
			}
			else
			{
				inputs.DebugPortalPowerupDropBehind = false;
			}
		}
		else if ((int)OOB.environment == 0 && UnityEngine.Input.GetKey(KeyCode.Alpha3))
		{
			dropTimer += Time.deltaTime;
			if (dropTimer > 0.5f)
			{
				inputs.DebugRocketPowerupBehind = true;
				dropTimer=0f;
			}
			else
			{
				inputs.DebugRocketPowerupBehind = false;
			}
		}
		else if ((int)OOB.environment == 0 && UnityEngine.Input.GetKey(KeyCode.Alpha4))
		{
			dropTimer += Time.deltaTime;
			if (dropTimer > 0.5f)
			{
				inputs.DebugTimeBombPowerupBehind = true;
				dropTimer=0f;
			}
			else
			{
				inputs.DebugTimeBombPowerupBehind = false;
			}
		}
		else if ((int)OOB.environment == 0 && UnityEngine.Input.GetKey(KeyCode.Alpha5))
		{
			dropTimer += Time.deltaTime;
			if (dropTimer > 0.5f)
			{
				inputs.DebugFlameThrowerPowerupBehind = true;
				dropTimer=0f;
			}
			else
			{
				inputs.DebugFlameThrowerPowerupBehind = false;
			}
		}
		else if ((int)OOB.environment == 0 && UnityEngine.Input.GetKey(KeyCode.Alpha6))
		{
			dropTimer += Time.deltaTime;
			if (dropTimer > 0.5f)
			{
				inputs.DebugRailGunPowerupBehind = true;
				dropTimer=0f;
			}
			else
			{
				inputs.DebugRailGunPowerupBehind = false;
			}
		}
		else if ((int)OOB.environment == 0 && UnityEngine.Input.GetKey(KeyCode.Alpha7))
		{
			dropTimer += Time.deltaTime;
			if (dropTimer > 0.5f)
			{
				inputs.DebugDissipatorPowerupBehind = true;
				dropTimer=0f;
			}
			else
			{
				inputs.DebugDissipatorPowerupBehind = false;
			}
		}
		else
		{
			// Nothing relevant is held: clear every drop flag and restart the hold timer, so a
			// fresh press must be held the full half second.
			inputs.DebugPortalPowerupDropBehind = false;
			inputs.DebugRocketPowerupBehind = false;
			inputs.DebugTimeBombPowerupBehind = false;
			inputs.DebugFlameThrowerPowerupBehind = false;
			inputs.DebugRailGunPowerupBehind = false;
			inputs.DebugDissipatorPowerupBehind = false;
			inputs.DropBehind = false;
			dropTimer = 0f;
		}

		// The lockout lasts just over 0.25 seconds of frame time after a drop, covering the Fire1
		// release that ends the hold.
		if (justDroppedPowerup)
		{
			dropShootDelayTimer += Time.deltaTime;
			if (dropShootDelayTimer > 0.25f)
			{
				justDroppedPowerup = false;
			}
		}

		// debug draw input areas
		DrawDebugBoxes(gasXMin, gasXMax, gasYMin, gasYMax, UnityEngine.Color.green);
		DrawDebugBoxes(brakeXMin, brakeXMax, brakeYMin, brakeYMax, UnityEngine.Color.red);
		DrawDebugBoxes(portalXMin, portalXMax, portalYMin, portalYMax, UnityEngine.Color.blue);
		DrawDebugBoxes(weaponXMin, weaponXMax, weaponYMin, weaponYMax, UnityEngine.Color.white);
	}

	/// <summary>
	/// Outlines a rectangle only when drawDebugPositions is set and a PostFXCameraScript instance
	/// exists. DrawBox receives the bounds in the order xmin, ymin, xmax, ymax.
	/// </summary>
	private void DrawDebugBoxes(float xmin, float xmax, float ymin, float ymax, UnityEngine.Color c)
	{
		if (!drawDebugPositions)
		{
			return;
		}
		PostFXCameraScript instance = PostFXCameraScript.GetInstance();
		if (instance)
		{
			instance.DrawBox(xmin, ymin, xmax, ymax, c);
		}
	}

	public void SetButtonPosition(UIButton b, int type)
	{
		// Treats transform.position as an offset from screen center and adds the integer half of
		// the screen size to get pixels. Example: with width 1000, x 300 and button width 100,
		// pixel x is 800, so leftSide is 0.75 and rightSide is 0.85.
		UnityEngine.Vector3 localPosition = b.transform.position;
		localPosition.x += (float)(UnityEngine.Screen.width / 2);
		localPosition.y += (float)(UnityEngine.Screen.height / 2);
		float leftSide = (localPosition.x - (float)b.width / 2f) / (float)UnityEngine.Screen.width;
		float rightSide = (localPosition.x + (float)b.width / 2f) / (float)UnityEngine.Screen.width;
		float topSide = (localPosition.y - (float)b.height / 2f) / (float)UnityEngine.Screen.height;
		float bottomSide = (localPosition.y + (float)b.height / 2f) / (float)UnityEngine.Screen.height;
		// Type 0 sets gas and type 1 sets brake. Any other type computes the edges but stores
		// nothing.
		if (type == 0)
		{
			gasXMin = leftSide;
			gasXMax = rightSide;
			gasYMin = topSide;
			gasYMax = bottomSide;
		}
		if (type == 1)
		{
			brakeXMin = leftSide;
			brakeXMax = rightSide;
			brakeYMin = topSide;
			brakeYMax = bottomSide;
		}
	}

	/// <summary>
	/// Same center-to-fraction conversion as SetButtonPosition, written into the weapon rectangle.
	/// </summary>
	public void SetWeaponButtonPosition(UIButton b)
	{
		UnityEngine.Vector3 localPosition = b.transform.position;
		localPosition.x += (float)(UnityEngine.Screen.width / 2);
		localPosition.y += (float)(UnityEngine.Screen.height / 2);
		weaponXMin = (localPosition.x - (float)b.width / 2f) / (float)UnityEngine.Screen.width;
		weaponXMax = (localPosition.x + (float)b.width / 2f) / (float)UnityEngine.Screen.width;
		weaponYMin = (localPosition.y - (float)b.height / 2f) / (float)UnityEngine.Screen.height;
		weaponYMax = (localPosition.y + (float)b.height / 2f) / (float)UnityEngine.Screen.height;
	}

	/// <summary>
	/// Same conversion again, replacing the portal rectangle's defaults.
	/// </summary>
	public void SetAbilityButtonPosition(UIButton b)
	{
		UnityEngine.Vector3 localPosition = b.transform.position;
		localPosition.x += (float)(UnityEngine.Screen.width / 2);
		localPosition.y += (float)(UnityEngine.Screen.height / 2);
		portalXMin = (localPosition.x - (float)b.width / 2f) / (float)UnityEngine.Screen.width;
		portalXMax = (localPosition.x + (float)b.width / 2f) / (float)UnityEngine.Screen.width;
		portalYMin = (localPosition.y - (float)b.height / 2f) / (float)UnityEngine.Screen.height;
		portalYMax = (localPosition.y + (float)b.height / 2f) / (float)UnityEngine.Screen.height;
	}
}
