/*
 * Base for touch-style racer input: it holds drop and fire timing state, tilt and gas options, the
 * racer reference, and 0..1 screen rectangles for the gas, brake, weapon, ability and four
 * directional buttons. Update and ConfigControls are empty virtual hooks, so any per-frame reading
 * of input belongs to subclasses, which use the rectangles filled in here. The Set*ButtonPosition
 * methods convert a UIButton's center-relative position and pixel size into screen fractions,
 * writing one rectangle per call.
 */
using UnityEngine;

public class RacerPlayerInput_mobileBasic : RacerPlayerInput
{
	protected const float timeToDropPowerup = 0.5f;
	protected bool drawDebugPositions = false;

	/// <summary>
	/// Hold-to-drop timing and post-drop fire lockout state, kept for subclasses to drive from
	/// Update.
	/// </summary>
	protected float dropTimer;

	protected bool justDroppedPowerup;

	protected float dropShootDelayTimer;

	/// <summary>
	/// Defaults: portal x 0.87–1, y 0–0.325; weapon x 0.625–0.86, y 0–0.2; brake covers the left
	/// half at full height. The gas and directional boxes start at zero until SetButtonPosition
	/// fills them.
	/// </summary>
	protected float portalXMin = 0.87f;

	protected float portalXMax = 1f;

	protected float portalYMax = 0.325f;

	protected float portalYMin;

	protected float weaponXMin = 0.625f;

	protected float weaponXMax = 0.86f;

	protected float weaponYMax = 0.2f;

	protected float weaponYMin;

	protected float gasXMin;

	protected float gasXMax;

	protected float gasYMin;

	protected float gasYMax;

	protected float brakeXMin;

	protected float brakeXMax = 0.5f;

	protected float brakeYMin;

	protected float brakeYMax = 1f;

	public bool brakeActive;

	public bool gasActive;

	protected bool fireButtonDown;

	protected bool fireButtonUp;

	protected bool autoGas;

	protected bool fixedJoystick;

	protected bool tiltControls = true;

	protected Racer racer;

	protected float m_invScreenWidth;

	protected float m_invScreenHeight;

	protected float topButtonMinX;

	protected float topButtonMaxX;

	protected float topButtonMinY;

	protected float topButtonMaxY;

	protected float leftButtonMinX;

	protected float leftButtonMaxX;

	protected float leftButtonMinY;

	protected float leftButtonMaxY;

	protected float rightButtonMinX;

	protected float rightButtonMaxX;

	protected float rightButtonMinY;

	protected float rightButtonMaxY;

	protected float bottomButtonMinX;

	protected float bottomButtonMaxX;

	protected float bottomButtonMinY;

	protected float bottomButtonMaxY;

	protected UnityEngine.Vector3 accelerationInput;

	public void Reset()
	{
	}

	public virtual void Update(VehicleInput inputs)
	{
	}

	public virtual void ConfigControls(Racer ourRacer)
	{
	}

	public void SetButtonPosition(UIButton b, int type)
	{
		// A null button leaves every rectangle unchanged.
		if (b == null)
		{
			return;
		}
		// Adding the integer half of the screen size turns a center-relative position into pixels.
		// For example, with height 600, y -200 and button height 80, pixel y is 100 and the
		// fractions run from 0.1 to about 0.233.
		UnityEngine.Vector3 position = b.transform.position;
		position.x += (float)(UnityEngine.Screen.width / 2);
		position.y += (float)(UnityEngine.Screen.height / 2);
		float num = (position.x - (float)b.width / 2f) / (float)UnityEngine.Screen.width;
		float num2 = (position.x + (float)b.width / 2f) / (float)UnityEngine.Screen.width;
		float num3 = (position.y - (float)b.height / 2f) / (float)UnityEngine.Screen.height;
		float num4 = (position.y + (float)b.height / 2f) / (float)UnityEngine.Screen.height;
		// Type selects the rectangle: 0 gas, 1 brake, 2 top, 3 right, 4 bottom, 5 left. Any other
		// value stores nothing.
		if (type == 0)
		{
			this.gasXMin = num;
			this.gasXMax = num2;
			this.gasYMin = num3;
			this.gasYMax = num4;
		}
		if (type == 1)
		{
			this.brakeXMin = num;
			this.brakeXMax = num2;
			this.brakeYMin = num3;
			this.brakeYMax = num4;
		}
		if (type == 2)
		{
			this.topButtonMinX = num;
			this.topButtonMaxX = num2;
			this.topButtonMinY = num3;
			this.topButtonMaxY = num4;
		}
		if (type == 3)
		{
			this.rightButtonMinX = num;
			this.rightButtonMaxX = num2;
			this.rightButtonMinY = num3;
			this.rightButtonMaxY = num4;
		}
		if (type == 4)
		{
			this.bottomButtonMinX = num;
			this.bottomButtonMaxX = num2;
			this.bottomButtonMinY = num3;
			this.bottomButtonMaxY = num4;
		}
		if (type == 5)
		{
			this.leftButtonMinX = num;
			this.leftButtonMaxX = num2;
			this.leftButtonMinY = num3;
			this.leftButtonMaxY = num4;
		}
	}

	/// <summary>
	/// Same conversion as SetButtonPosition, written straight into the weapon rectangle.
	/// </summary>
	public void SetWeaponButtonPosition(UIButton b)
	{
		UnityEngine.Vector3 position = b.transform.position;
		position.x += (float)(UnityEngine.Screen.width / 2);
		position.y += (float)(UnityEngine.Screen.height / 2);
		this.weaponXMin = (position.x - (float)b.width / 2f) / (float)UnityEngine.Screen.width;
		this.weaponXMax = (position.x + (float)b.width / 2f) / (float)UnityEngine.Screen.width;
		this.weaponYMin = (position.y - (float)b.height / 2f) / (float)UnityEngine.Screen.height;
		this.weaponYMax = (position.y + (float)b.height / 2f) / (float)UnityEngine.Screen.height;
	}

	/// <summary>
	/// Same conversion again, replacing the portal rectangle's defaults.
	/// </summary>
	public void SetAbilityButtonPosition(UIButton b)
	{
		UnityEngine.Vector3 position = b.transform.position;
		position.x += (float)(UnityEngine.Screen.width / 2);
		position.y += (float)(UnityEngine.Screen.height / 2);
		this.portalXMin = (position.x - (float)b.width / 2f) / (float)UnityEngine.Screen.width;
		this.portalXMax = (position.x + (float)b.width / 2f) / (float)UnityEngine.Screen.width;
		this.portalYMin = (position.y - (float)b.height / 2f) / (float)UnityEngine.Screen.height;
		this.portalYMax = (position.y + (float)b.height / 2f) / (float)UnityEngine.Screen.height;
	}
}
