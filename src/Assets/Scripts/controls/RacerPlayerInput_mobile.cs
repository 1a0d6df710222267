/*
 * Turns touch and accelerometer input into a VehicleInput every frame for a mobile racer. Update
 * rotates the accelerometer reading to match the landscape orientation and scales each touch to a
 * 0..1 screen fraction. It then tests each touch against the rectangular zones inherited from the
 * base class for brake, gas, portal, weapon and air buttons. On the ground it sets accelerator,
 * brake and steering from tilt or the virtual joystick; while the CarSim reports airborne,
 * UpdateInAirControls drives pitch, steering and barrel rolls instead. ConfigControls reads the
 * profile's control index to choose tilt or joystick steering and auto or manual gas, and sets the
 * inverse screen sizes that the touch scaling needs. UpdateJoyStickButtons calls ConfigControls
 * whenever configDone is false, and RefreshMobileButtons clears that flag.
 */
using UnityEngine;

public class RacerPlayerInput_mobile : RacerPlayerInput_mobileBasic
{
	private CarSim sim;

	private const float accelLerpTime = 1f;

	private PlayerProfileData ppd;

	private CarCamera vehicleCamera;

	private const float doubleTapLimit = 1.5f;

	/// <summary>
	/// Time.time of the last frame with full gas; the accelerator ramp-down in Update is measured
	/// from here.
	/// </summary>
	private float lerpTimeStart;

	private UIButton gasButton;

	private UIButton brakeButton;

	private UIButton airTrickUpButton;

	private UIButton airTrickRightButton;

	private UIButton airTrickDownButton;

	private UIButton airTrickLeftButton;

	/// <summary>
	/// Stays false until ConfigControls finishes, so UpdateJoyStickButtons keeps retrying the
	/// configuration each frame until then.
	/// </summary>
	private bool configDone;

	/// <summary>
	/// In the air, set once tilt passes 0.25 to the left (or right, for righttilt); having both set
	/// triggers a barrel roll, and the grounded branch of Update clears them.
	/// </summary>
	private bool lefttilt;

	private bool righttilt;

	/// <summary>
	/// Records which side crossed the threshold most recently and decides the roll direction.
	/// </summary>
	private bool rollLeft;

	/// <summary>
	/// Time.time of the first tap in the current double-tap window; -1 means no window is open.
	/// </summary>
	private float doubleTapTimer;

	private int leftTapCounter;

	private int rightTapCounter;

	/// <summary>
	/// Bounds are exclusive and in screen fractions. This only ever sets the flag, and Update
	/// clears it each frame, so any one touch in the zone brakes.
	/// </summary>
	private void CheckIfWeAreBraking(Vector2 pos)
	{
		if (pos.x > brakeXMin && pos.x < brakeXMax && pos.y > brakeYMin && pos.y < brakeYMax)
		{
			brakeActive = true;
		}
	}

	public void RefreshMobileButtons()
	{
		configDone = false;
	}

	/// <summary>
	/// With autoGas on, the gas zone is ignored.
	/// </summary>
	private void CheckIfWeAreAccelerating(Vector2 pos)
	{
		if (!autoGas && pos.x > gasXMin && pos.x < gasXMax && pos.y > gasYMin && pos.y < gasYMax)
		{
			gasActive = true;
		}
	}

	/// <summary>
	/// Each Began touch overwrites FireAbility, so if several touches begin in the same frame the
	/// last one decides.
	/// </summary>
	private void CheckIfShouldPortal(Vector2 pos, VehicleInput inputs)
	{
		if (pos.x > portalXMin && pos.x < portalXMax && pos.y > portalYMin && pos.y < portalYMax)
		{
			inputs.FireAbility = true;
		}
		else
		{
			inputs.FireAbility = false;
		}
	}

	private bool CheckIfShouldFire(Vector2 pos)
	{
		if (pos.x > weaponXMin && pos.x < weaponXMax && pos.y > weaponYMin && pos.y < weaponYMax)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Outlines a zone through PostFXCameraScript when one exists; Update calls it for every zone
	/// each frame.
	/// </summary>
	private void DrawDebugBoxes(float xmin, float xmax, float ymin, float ymax, Color c)
	{
		PostFXCameraScript instance = PostFXCameraScript.GetInstance();
		if ((bool)instance)
		{
			instance.DrawBox(xmin, ymin, xmax, ymax, c);
		}
	}

	/// <summary>
	/// Writes only x and y of the placement's screenPos, keeps z, and applies the new position at
	/// once.
	/// </summary>
	public void PositionElementOnScreen(UIButton button, float x, float y)
	{
		EZScreenPlacement component = button.GetComponent<EZScreenPlacement>();
		component.screenPos.x = x;
		component.screenPos.y = y;
		component.PositionOnScreen(component.screenPos);
	}

	/// <summary>
	/// Only runs for control index 2. Each arrow stays null and is searched for again every frame
	/// until its object exists, then it is cached.
	/// </summary>
	private void FindAirTrickButtons()
	{
		if (!ppd || ppd.CurrentPlayer.GetControlIndex() != 2)
		{
			return;
		}
		if (airTrickUpButton == null)
		{
			GameObject gameObject = GameObject.Find("ArrowParent/ArrowUp");
			if ((bool)gameObject)
			{
				airTrickUpButton = gameObject.GetComponent<UIButton>();
			}
		}
		if (airTrickRightButton == null)
		{
			GameObject gameObject2 = GameObject.Find("ArrowParent/ArrowRight");
			if ((bool)gameObject2)
			{
				airTrickRightButton = gameObject2.GetComponent<UIButton>();
			}
		}
		if (airTrickDownButton == null)
		{
			GameObject gameObject3 = GameObject.Find("ArrowParent/ArrowDown");
			if ((bool)gameObject3)
			{
				airTrickDownButton = gameObject3.GetComponent<UIButton>();
			}
		}
		if (airTrickLeftButton == null)
		{
			GameObject gameObject4 = GameObject.Find("ArrowParent/ArrowLeft");
			if ((bool)gameObject4)
			{
				airTrickLeftButton = gameObject4.GetComponent<UIButton>();
			}
		}
	}

	/// <summary>
	/// Each reference is looked up by object name only while it is still null.
	/// </summary>
	public void FindHudButtons()
	{
		if (gasButton == null)
		{
			GameObject gameObject = GameObject.Find("gasPedal");
			if ((bool)gameObject)
			{
				gasButton = gameObject.GetComponent<UIButton>();
			}
		}
		if (brakeButton == null)
		{
			GameObject gameObject2 = GameObject.Find("brakePedal");
			if ((bool)gameObject2)
			{
				brakeButton = gameObject2.GetComponent<UIButton>();
			}
		}
		if (vehicleCamera == null)
		{
			GameObject gameObject3 = GameObject.Find("VehicleCamera");
			if ((bool)gameObject3)
			{
				vehicleCamera = gameObject3.GetComponent<CarCamera>();
			}
		}
	}

	public override void Update(VehicleInput inputs)
	{
		// Rotates the device acceleration by ±90° about z so its axes follow the landscape screen:
		// LandscapeRight maps (x, y) to (y, -x), and every other orientation maps it to (-y, x).
		accelerationInput = Input.acceleration;
		if (Screen.orientation == ScreenOrientation.LandscapeRight)
		{
			Quaternion rotation = Quaternion.AngleAxis(-90f, Vector3.forward);
			accelerationInput = rotation * accelerationInput;
		}
		else
		{
			Quaternion rotation2 = Quaternion.AngleAxis(90f, Vector3.forward);
			accelerationInput = rotation2 * accelerationInput;
		}
		// Configuration runs here, before the touch loop, because it sets m_invScreenWidth/Height,
		// which the loop uses to scale touches.
		FindAirTrickButtons();
		UpdateJoyStickButtons();
		if (sim == null && (bool)racer.VehicleInstance && (bool)racer.VehicleInstance.Vehicle)
		{
			sim = racer.VehicleInstance.Vehicle.GetComponent<CarSim>();
		}
		// Per-frame flags are cleared because the touch checks below can only set them.
		brakeActive = false;
		gasActive = false;
		fireButtonDown = false;
		fireButtonUp = false;
		inputs.FireAbility = false;
		DrawDebugBoxes(gasXMin, gasXMax, gasYMin, gasYMax, Color.green);
		DrawDebugBoxes(brakeXMin, brakeXMax, brakeYMin, brakeYMax, Color.red);
		DrawDebugBoxes(weaponXMin, weaponXMax, weaponYMin, weaponYMax, Color.white);
		DrawDebugBoxes(topButtonMinX, topButtonMaxX, topButtonMinY, topButtonMaxY, Color.black);
		DrawDebugBoxes(bottomButtonMinX, bottomButtonMaxX, bottomButtonMinY, bottomButtonMaxY, Color.black);
		DrawDebugBoxes(leftButtonMinX, leftButtonMaxX, leftButtonMinY, leftButtonMaxY, Color.black);
		DrawDebugBoxes(rightButtonMinX, rightButtonMaxX, rightButtonMinY, rightButtonMaxY, Color.black);
		DrawDebugBoxes(portalXMin, portalXMax, portalYMin, portalYMax, Color.blue);
		Touch[] touches = Input.touches;
		foreach (Touch touch in touches)
		{
			// Scales pixels to screen fractions, e.g. x=960 on a 1920-wide screen gives 0.5.
			Vector2 vector = new Vector2((float)touch.position.x * m_invScreenWidth, (float)touch.position.y * m_invScreenHeight);
			CheckIfWeAreBraking(vector);
			CheckIfWeAreAccelerating(vector);
			// Brake and gas are tested in every phase, including Ended. Portal is tested only on
			// Began, fire-hold on Moved or Stationary, and fire-release on Ended, where a later
			// ended touch overwrites an earlier one.
			switch (touch.phase)
			{
			case TouchPhase.Began:
				CheckIfShouldPortal(vector, inputs);
				break;
			case TouchPhase.Moved:
			case TouchPhase.Stationary:
				fireButtonDown |= CheckIfShouldFire(vector);
				break;
			case TouchPhase.Ended:
				fireButtonUp = CheckIfShouldFire(vector);
				break;
			}
		}
		inputs.Fire = fireButtonUp && !justDroppedPowerup;
		// Holding fire for more than 0.5 s of summed frame time sets DropBehind for one frame,
		// restarts the hold timer and starts a 0.25 s lockout on Fire. Holding on drops again
		// every 0.5 s.
		if (fireButtonDown)
		{
			dropTimer += Time.deltaTime;
			if ((double)dropTimer > 0.5)
			{
				inputs.DropBehind = true;
				dropTimer = 0f;
				justDroppedPowerup = true;
				dropShootDelayTimer = 0f;
			}
			else
			{
				inputs.DropBehind = false;
			}
		}
		else
		{
			dropTimer = 0f;
			inputs.DropBehind = false;
		}
		if (sim != null && sim.isAirborne)
		{
			UpdateInAirControls(inputs);
			if ((bool)VirtualJoystickRegion.GetInstance())
			{
				VirtualJoystickRegion.GetInstance().EnterAirState();
			}
		}
		else
		{
			if ((bool)VirtualJoystickRegion.GetInstance())
			{
				VirtualJoystickRegion.GetInstance().ResetDoubleTap();
				VirtualJoystickRegion.GetInstance().LeaveAirState();
			}
			// Brake takes priority over gas and zeroes the accelerator.
			if (brakeActive)
			{
				inputs.Accelerator = 0f;
				inputs.Brake = 1f;
			}
			else
			{
				inputs.Brake = 0f;
				// Full gas restarts the ramp clock. Once released, the accelerator falls linearly
				// from 1 to 0 over 1 s, e.g. 0.25 s after release it is 0.75, and Lerp clamps it
				// at 0 afterwards.
				if (autoGas || gasActive)
				{
					inputs.Accelerator = 1f;
					lerpTimeStart = Time.time;
				}
				else
				{
					float t = (Time.time - lerpTimeStart) / 1f;
					inputs.Accelerator = Mathf.Lerp(1f, 0f, t);
				}
			}
			float num = 0f;
			if (tiltControls)
			{
				// Tilt steering is y×2.5 clamped to [-1, 1], e.g. y=0.2 gives 0.5 and y=0.5 gives
				// 1. The camera receives the raw x.
				num = accelerationInput.y * 2.5f;
				if (num < -1f)
				{
					num = -1f;
				}
				else if (num > 1f)
				{
					num = 1f;
				}
				if ((bool)vehicleCamera)
				{
					vehicleCamera.SetTilt(accelerationInput.x);
				}
			}
			else
			{
				// Joystick steering has a ±0.2 dead zone and is scaled by 1.25 without clamping,
				// e.g. 0.8 gives 1.0 and 0.15 gives 0.
				if (VirtualJoystickRegion.VJRnormals.x > 0.2f || VirtualJoystickRegion.VJRnormals.x < -0.2f)
				{
					num = VirtualJoystickRegion.VJRnormals.x * 1.25f;
				}
				if ((bool)vehicleCamera)
				{
					vehicleCamera.SetTilt(0f);
				}
			}
			inputs.Steering = num;
			// Clearing on the ground means a tilt roll needs both sides to be crossed within a
			// single airborne stretch.
			lefttilt = false;
			righttilt = false;
		}
		if (justDroppedPowerup)
		{
			// Counts down the Fire lockout started by a drop; Fire is allowed again once 0.25 s
			// has passed.
			dropShootDelayTimer += Time.deltaTime;
			if ((double)dropShootDelayTimer > 0.25)
			{
				justDroppedPowerup = false;
			}
		}
	}

	private void ClearOutBarrelRollFlags()
	{
		// Closes the double-tap window and resets both tap counts.
		doubleTapTimer = -1f;
		leftTapCounter = 0;
		rightTapCounter = 0;
	}

	private void UpdateInAirControls(VehicleInput inputs)
	{
		// The caller only enters this method while sim is non-null and airborne.
		if (!ppd)
		{
			return;
		}
		if (tiltControls)
		{
			// Compares the current acceleration with sim.mobileAirStartPoint through a cross
			// product. The negated x component is roll and the negated y component is pitch.
			Vector3 vector = Vector3.Cross(accelerationInput, sim.mobileAirStartPoint);
			float num = 0f;
			num = 0f - vector.x;
			// Crossing ±0.25 latches a side, but steering only uses values beyond ±0.3. For
			// example, -0.28 sets lefttilt while steering stays 0.
			if (num < -0.25f)
			{
				rollLeft = true;
				lefttilt = true;
			}
			else if (num > 0.25f)
			{
				rollLeft = false;
				righttilt = true;
			}
			inputs.Steering = ((num > 0.3f || num < -0.3f) ? num : 0f);
			// Once both sides have latched, the roll goes toward the side crossed last, and both
			// latches are cleared.
			if (lefttilt && righttilt)
			{
				if (rollLeft)
				{
					sim.forceBarrelrollLeft = true;
				}
				else
				{
					sim.forceBarrelrollRight = true;
				}
				lefttilt = false;
				righttilt = false;
			}
			float num2 = 0f;
			num2 = 0f - vector.y;
			sim.inAirFlipButtonReleased = true;
			// Pitch beyond ±0.3 becomes an accelerator of -1 or 1; otherwise it is 0.
			if (num2 < -0.3f)
			{
				inputs.Accelerator = -1f;
			}
			else if (num2 > 0.3f)
			{
				inputs.Accelerator = 1f;
			}
			else
			{
				inputs.Accelerator = 0f;
			}
		}
		else
		{
			// In button mode the axes start at 0, and the touches below set them; later touches
			// overwrite earlier ones.
			inputs.Steering = 0f;
			inputs.Accelerator = 0f;
			// Closes the window 1.5 s after its first tap. With no window open (-1) it only resets
			// counters that are already zero.
			if (Time.time - doubleTapTimer > 1.5f)
			{
				ClearOutBarrelRollFlags();
			}
			Touch[] touches = Input.touches;
			foreach (Touch touch in touches)
			{
				Vector2 pos = new Vector2((float)touch.position.x * m_invScreenWidth, (float)touch.position.y * m_invScreenHeight);
				CheckTopButtonPressed(pos, inputs);
				CheckBottomButtonPressed(pos, inputs);
				CheckLeftButtonPressed(pos, inputs, touch.phase);
				CheckrightButtonPressed(pos, inputs, touch.phase);
				// Checked after each touch, so two Began taps on the same side within the window
				// roll that way, even in one frame. Left wins a tie, and taps on opposite sides do
				// not combine.
				if (leftTapCounter >= 2)
				{
					ClearOutBarrelRollFlags();
					sim.forceBarrelrollLeft = true;
				}
				else if (rightTapCounter >= 2)
				{
					ClearOutBarrelRollFlags();
					sim.forceBarrelrollRight = true;
				}
			}
		}
	}

	/// <summary>
	/// The top zone pitches forward with +1 and the bottom zone backward with -1.
	/// </summary>
	protected void CheckTopButtonPressed(Vector2 pos, VehicleInput inputs)
	{
		if (pos.x > topButtonMinX && pos.x < topButtonMaxX && pos.y > topButtonMinY && pos.y < topButtonMaxY)
		{
			inputs.Accelerator = 1f;
		}
	}

	protected void CheckBottomButtonPressed(Vector2 pos, VehicleInput inputs)
	{
		if (pos.x > bottomButtonMinX && pos.x < bottomButtonMaxX && pos.y > bottomButtonMinY && pos.y < bottomButtonMaxY)
		{
			inputs.Accelerator = -1f;
		}
	}

	/// <summary>
	/// Steers fully left. A Began touch counts a tap, and the first tap opens the double-tap
	/// window.
	/// </summary>
	protected void CheckLeftButtonPressed(Vector2 pos, VehicleInput inputs, TouchPhase phase)
	{
		if (pos.x > leftButtonMinX && pos.x < leftButtonMaxX && pos.y > leftButtonMinY && pos.y < leftButtonMaxY)
		{
			inputs.Steering = -1f;
			if (phase == TouchPhase.Began)
			{
				leftTapCounter++;
				if (doubleTapTimer == -1f)
				{
					doubleTapTimer = Time.time;
				}
			}
		}
	}

	protected void CheckrightButtonPressed(Vector2 pos, VehicleInput inputs, TouchPhase phase)
	{
		if (pos.x > rightButtonMinX && pos.x < rightButtonMaxX && pos.y > rightButtonMinY && pos.y < rightButtonMaxY)
		{
			inputs.Steering = 1f;
			if (phase == TouchPhase.Began)
			{
				rightTapCounter++;
				if (doubleTapTimer == -1f)
				{
					doubleTapTimer = Time.time;
				}
			}
		}
	}

	/// <summary>
	/// Placement from the profile comes first, then SetButtonPosition with slot 1 for brake and 0
	/// for gas; the air arrows use slots 2–5.
	/// </summary>
	public void PositionAllMobileButtons()
	{
		MoveGasButtonBasedOnConfig();
		MoveBrakeButtonBasedOnConfig();
		MoveAirButtonsBasedOnConfig();
		SetButtonPosition(brakeButton, 1);
		SetButtonPosition(gasButton, 0);
	}

	/// <summary>
	/// Needs a VirtualJoystickRegion, otherwise nothing is configured or placed this frame. A dirty
	/// control flag in the profile triggers a full re-placement and is then cleared. Air buttons
	/// are re-placed every frame.
	/// </summary>
	private void UpdateJoyStickButtons()
	{
		if (VirtualJoystickRegion.GetInstance() == null)
		{
			return;
		}
		if (!configDone)
		{
			ConfigControls(racer);
			PositionAllMobileButtons();
		}
		Vector2 origin = VirtualJoystickRegion.GetInstance().origin;
		float num = origin.x * m_invScreenWidth / UIManager.UIScaleFactor;
		float num2 = origin.y * m_invScreenHeight / UIManager.UIScaleFactor;
		if ((bool)ppd && ppd.IsControlDirty())
		{
			PositionAllMobileButtons();
			ppd.SetControlDirty(false);
		}
		MoveAirButtonsBasedOnConfig();
	}

	private void MoveAirButtonsBasedOnConfig()
	{
		SetButtonPosition(airTrickUpButton, 2);
		SetButtonPosition(airTrickRightButton, 3);
		SetButtonPosition(airTrickDownButton, 4);
		SetButtonPosition(airTrickLeftButton, 5);
	}

	/// <summary>
	/// Anchors brake to the right screen edge. Indices 0 and 1 share one position and 2 raises y;
	/// any other index reapplies the current screenPos unchanged.
	/// </summary>
	private void MoveBrakeButtonBasedOnConfig()
	{
		if (!(brakeButton == null))
		{
			if (ppd == null)
			{
				GameObject gameObject = GameObject.Find("PlayerProfileData");
				if ((bool)gameObject)
				{
					ppd = gameObject.GetComponent<PlayerProfileData>();
				}
			}
			if ((bool)ppd)
			{
				EZScreenPlacement component = brakeButton.gameObject.GetComponent<EZScreenPlacement>();
				Vector3 screenPos = component.screenPos;
				switch (ppd.CurrentPlayer.GetControlIndex())
				{
				case 0:
					if (component != null)
					{
						component.relativeTo.horizontal = EZScreenPlacement.HORIZONTAL_ALIGN.SCREEN_RIGHT;
						screenPos.x = -190f;
						screenPos.y = 224f;
					}
					break;
				case 1:
					if (component != null)
					{
						component.relativeTo.horizontal = EZScreenPlacement.HORIZONTAL_ALIGN.SCREEN_RIGHT;
						screenPos.x = -190f;
						screenPos.y = 224f;
					}
					break;
				case 2:
					if (component != null)
					{
						component.relativeTo.horizontal = EZScreenPlacement.HORIZONTAL_ALIGN.SCREEN_RIGHT;
						screenPos.x = -190f;
						screenPos.y = 830f;
					}
					break;
				}
				component.screenPos = screenPos;
				component.PositionOnScreenRecursively();
			}
		}
	}

	/// <summary>
	/// Indices 0 and 2 share the same coordinates, and 1 puts gas at the brake's x but higher. The
	/// profile is looked up lazily as for the brake.
	/// </summary>
	private void MoveGasButtonBasedOnConfig()
	{
		if (!(gasButton == null))
		{
			if (ppd == null)
			{
				GameObject gameObject = GameObject.Find("PlayerProfileData");
				if ((bool)gameObject)
				{
					ppd = gameObject.GetComponent<PlayerProfileData>();
				}
			}
			if ((bool)ppd)
			{
				EZScreenPlacement component = gasButton.gameObject.GetComponent<EZScreenPlacement>();
				Vector3 screenPos = component.screenPos;
				switch (ppd.CurrentPlayer.GetControlIndex())
				{
				case 0:
					if (component != null)
					{
						component.relativeTo.horizontal = EZScreenPlacement.HORIZONTAL_ALIGN.SCREEN_RIGHT;
						screenPos.x = 17350f;
						screenPos.y = 2240f;
					}
					break;
				case 1:
					if (component != null)
					{
						component.relativeTo.horizontal = EZScreenPlacement.HORIZONTAL_ALIGN.SCREEN_RIGHT;
						screenPos.x = -190f;
						screenPos.y = 560f;
					}
					break;
				case 2:
					if (component != null)
					{
						component.relativeTo.horizontal = EZScreenPlacement.HORIZONTAL_ALIGN.SCREEN_RIGHT;
						screenPos.x = 17350f;
						screenPos.y = 2240f;
					}
					break;
				}
				component.screenPos = screenPos;
				component.PositionOnScreenRecursively();
			}
		}
	}

	/// <summary>
	/// Every min here is above its max, so the strict comparisons in CheckIfWeAreAccelerating can
	/// match no touch.
	/// </summary>
	private void CleanGasPosition()
	{
		gasXMin = -0.828f;
		gasXMax = -1f;
		gasYMin = -0.35f;
		gasYMax = -0.6f;
	}

	/// <summary>
	/// With no joystick region it returns before setting configDone, so UpdateJoyStickButtons
	/// retries next frame. Without a profile the type stays TILT_AUTO. The control index is cast
	/// straight to the enum, and values outside the three cases keep the previous tilt and gas
	/// settings.
	/// </summary>
	public override void ConfigControls(Racer ourRacer)
	{
		racer = ourRacer;
		if (VirtualJoystickRegion.GetInstance() == null)
		{
			return;
		}
		VirtualJoystickRegion.GetInstance().thePlayer = racer;
		oobUISettingsMenu.CONTROL_TYPES controlType = oobUISettingsMenu.CONTROL_TYPES.TILT_AUTO;
		GameObject gameObject = GameObject.Find("PlayerProfileData");
		if ((bool)gameObject)
		{
			ppd = gameObject.GetComponent<PlayerProfileData>();
			if ((bool)ppd)
			{
				controlType = (oobUISettingsMenu.CONTROL_TYPES)ppd.CurrentPlayer.GetControlIndex();
			}
		}
		switch (controlType)
		{
		case oobUISettingsMenu.CONTROL_TYPES.TILT_AUTO:
			CleanGasPosition();
			tiltControls = true;
			autoGas = true;
			if ((bool)VirtualJoystickRegion.GetInstance())
			{
				VirtualJoystickRegion.GetInstance().DisableJoystick();
			}
			if ((bool)gasButton)
			{
				gasButton.Hide(true);
				gasButton.enabled = false;
			}
			break;
		case oobUISettingsMenu.CONTROL_TYPES.TILT_MANUAL:
			if ((bool)gasButton)
			{
				gasButton.Hide(false);
				gasButton.enabled = true;
			}
			tiltControls = true;
			autoGas = false;
			if ((bool)VirtualJoystickRegion.GetInstance())
			{
				VirtualJoystickRegion.GetInstance().DisableJoystick();
			}
			break;
		case oobUISettingsMenu.CONTROL_TYPES.STEER_AUTO:
			if ((bool)gasButton)
			{
				gasButton.Hide(true);
				gasButton.enabled = false;
			}
			CleanGasPosition();
			fixedJoystick = true;
			tiltControls = false;
			autoGas = true;
			if ((bool)VirtualJoystickRegion.GetInstance())
			{
				VirtualJoystickRegion.GetInstance().SetUpJoyStickControls();
			}
			break;
		}
		// The inverse sizes are only computed here, so a later resolution change needs a
		// reconfigure to take effect.
		m_invScreenWidth = 1f / (float)Screen.width;
		m_invScreenHeight = 1f / (float)Screen.height;
		configDone = true;
		Debug.Log("Touch controls configured!");
	}
}
