/*
 * Holds only values set in the scene: for each of the psMeterFill, warpReady and weapon hints, a
 * text position and an arrow position with a rotation and a scale. Each has a _wheel variant, and
 * the weapon hint alone also has a _manual variant.
 */
using UnityEngine;

// Where the tutorial HUD text bubbles and their arrows go for each control scheme (set up in the tutorial race scene).
public class TutorialHudArrowData : MonoBehaviour
{
	/// <summary>
	/// The Vector3 fields have no initializer and start at zero, while the rotation fields start at
	/// 0 and the scale fields at 1.
	/// </summary>
	public Vector3 psMeterFillHudText;
	public Vector3 psMeterFillHudTextArrow;
	public float psMeterFillHudTextArrow_rot = 0.0f;
	public float psMeterFillHudTextArrow_scale = 1.0f;
	public Vector3 psMeterFillHudTextArrow_wheel;
	public float psMeterFillHudTextArrow_wheel_rot = 0.0f;
	public float psMeterFillHudTextArrow_wheel_scale = 1.0f;
	public Vector3 psMeterFillHudText_wheel;
	public Vector3 warpReadyHudText;
	public Vector3 warpReadyHudTextArrow;
	public float warpReadyHudTextArrow_rot = 0.0f;
	public float warpReadyHudTextArrow_scale = 1.0f;
	public Vector3 warpReadyHudTextArrow_wheel;
	public float warpReadyHudTextArrow_wheel_rot = 0.0f;
	public float warpReadyHudTextArrow_wheel_scale = 1.0f;
	public Vector3 warpReadyHudText_wheel;
	public Vector3 weaponHudText;
	public Vector3 weaponHudTextArrow;
	public Vector3 weaponHudTextArrow_manual;
	public float weaponHudTextArrow_manual_rot = 0.0f;
	public float weaponHudTextArrow_manual_scale = 1.0f;
	public float weaponHudTextArrow_rot = 0.0f;
	public float weaponHudTextArrow_scale = 1.0f;
	public Vector3 weaponHudTextArrow_wheel;
	public float weaponHudTextArrow_wheel_rot = 0.0f;
	public float weaponHudTextArrow_wheel_scale = 1.0f;
	public Vector3 weaponHudText_manual;
	public Vector3 weaponHudText_wheel;
}
