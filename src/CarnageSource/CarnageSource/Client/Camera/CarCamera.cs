/*
 * Drives a follow camera behind a car from LateUpdate, which reads the Rigidbody and CarSim on the
 * target's root each frame. UpdateDamping picks a velocity damping from the skid amount, and
 * UpdateVelocity uses it to smooth a flattened velocity kept in prevVelocity. LateUpdate then sets
 * distance and field of view from speed, smooths an up vector with roll, and limits height and
 * distance with ray and sphere casts. It adds speed shake and, during a teleport, maps the result
 * back through exitToEntranceTransform. Reset clears the smoothed state, and cameraCollisionTimer
 * carries collision results across frames.
 */
using System;
using UnityEngine;

public class CarCamera : VehicleCameraBase
{
	private const float kCameraSphereSize = 0.5f;

	protected const float POSITION_SMOOTH_TIME = 0.5f;
	private const float TILT_SMOOTH_SPEED = 5f;
	[System.NonSerialized]
	public bool stuckCamera;
    public bool isFovBoostOn;
    public float fovBoostIncrease;
    public float fovBoostTarget;
    private float cameraCollisionTimer;
	private bool doCameraCollisions;
	private RaycastHit hit = default(RaycastHit);
	private LayerMask raycastLayers = -1;
	public float height = 2.75f;
	public float positionDamping = 3f;
	public float velocityDampingMin = 5f;
	public float velocityDampingMax = 0.3f;
	public float velocityDampingMaxSkid = 0.5f;
	public float carDirectionBiasDefault = 15f;
	private float carDirectionBias;
	public float fastDistance = 10f;
	public float slowDistance = 8f;
	public float slowCamFOV = 55f;
	public float fastCamFOV = 72f;
	public float fastCamFovSpeed = 50f;
	public bool enableShake = true;
	public float shakeScale = 0.5f;
	public float shakeRandomnessScale = 10f;
	public float shakeStartSpeed = 0.8f;
	public float shakeFullSpeed = 1f;
	private float shakeX;
	private float shakeY;
	public float rollSmoothSpeed = 35f;
	private float velocityDamping = 3f;
	private Vector3 prevVelocity;
	private bool prevVelocityTeleported;
	private Vector3 currentVelocity;
	private Vector3 targetUpSmooth = Vector3.up;
	private Vector3 targetUpSmoothVelocity;
	protected float smoothTime;
	protected float invSmoothTime;
	protected Vector3 lastPosition;
	protected bool smoothingPosition;
	private PostFXCameraScript postFX;
	private float m_tiltTarget;
	private float m_tilt;
	private float m_tiltVel;
	private Vector3 debugCameraRotation;

	protected override void Start()
	{
		base.Start();
		// Camera collision casts are turned on only for devices above the lowest graphics tier.
		doCameraCollisions = OOB.GetDeviceGfxPerformance() > OOB.DeviceGfxPerformance.Q0_Low_NonRetina;
		raycastLayers = 0;
		int defaultLayer = LayerMask.NameToLayer("Default");
		if (defaultLayer >= 0)
		{
			// The & 0x1f keeps the shift inside the 0–31 bits of an int mask.
			raycastLayers |= 1 << (defaultLayer & 0x1f);
		}
		int drivableSurfaceLayer = LayerMask.NameToLayer("DrivableSurface");
		if (drivableSurfaceLayer >= 0)
		{
			raycastLayers |= 1 << (drivableSurfaceLayer & 0x1f);
		}
		// If neither named layer exists, the mask falls back to 0xff, layers 0 to 7.
		if (raycastLayers == 0)
		{
			raycastLayers = 0xff;
		}
		// This overrides any inspector value, so the up-vector SmoothDamp uses a smoothing time of
		// 1.
		rollSmoothSpeed = 1f;
		smoothingPosition = false;
		// With a 0.5 second smoothing window, multiplying the time left by 2 maps the window onto
		// 1 down to 0. For example, 0.25 s left gives 0.5.
		invSmoothTime = 2f;
	}

	/// <summary>
	/// The next LateUpdate starts from zero velocity, a world-up vector, minimum damping and the
	/// default direction bias.
	/// </summary>
	public override void Reset()
	{
		base.Reset();

		currentVelocity = Vector3.zero;
		targetUpSmooth = Vector3.up;
		prevVelocity = Vector3.zero;
		prevVelocityTeleported = false;
		velocityDamping = velocityDampingMin;
		carDirectionBias = carDirectionBiasDefault;
	}

	public void SetTilt(float tilt)
	{
		// The input is scaled to degrees and clamped to ±90, then a 5-degree dead zone is removed
		// and the rest rescaled by 18/17 so ±90 still maps to ±90. For example, 0.5 gives 45, then
		// 40, then about 42.35.
		tilt = Mathf.Clamp(tilt * 90f, -90f, 90f);

		if (tilt > 0f)
		{
			tilt -= TILT_SMOOTH_SPEED;
			if (tilt < 0f)
			{
				tilt = 0f;
			}
			else
			{
				tilt *= (18f / 17f);
			}
		}
		else
		{
			tilt += TILT_SMOOTH_SPEED;
			if (tilt > 0f)
			{
				tilt = 0f;
			}
			else
			{
				tilt *= (18f / 17f);
			}
		}
		
		m_tiltTarget = tilt;
		float dTilt = (m_tiltTarget - m_tilt);
		// m_tilt moves toward the target by a deltaTime × 5 fraction of the gap on each call.
		m_tilt += dTilt * Time.deltaTime * TILT_SMOOTH_SPEED;
	}

	private void UpdateDamping(CarSim carSim)
	{
		if (!carSim)
		{
			return;
		}

		// For example, a skid of 0.25 with velocityDampingMaxSkid 0.5 gives 0.5, so damping goes
		// halfway from 5 to 0.3, about 2.65, and the camera direction lags more while skidding.
		float amount = Mathf.Clamp01(carSim.currentSkidAmount / velocityDampingMaxSkid);
		velocityDamping = Mathf.Lerp(velocityDampingMin, velocityDampingMax, amount);

		carDirectionBias = carSim.ignoreCameraDirectionBias ? 0 : carDirectionBiasDefault;
	}

	private void UpdateVelocity(Rigidbody targetRigidBody)
	{
		if (!targetRigidBody)
		{
			return;
		}

		// The remap into exit space runs once per teleport, so prevVelocity, targetUpSmooth and
		// lastPosition stay continuous. The flag is cleared in LateUpdate once teleporting ends.
		if (teleporting && !prevVelocityTeleported)
		{
			prevVelocity = entranceToExitTransform.MultiplyVector(prevVelocity);
			targetUpSmooth = entranceToExitTransform.MultiplyVector(targetUpSmooth);
			lastPosition = entranceToExitTransform.MultiplyPoint(lastPosition);

			if (!m_dontSmooth)
			{
				smoothingPosition = true;
				smoothTime = Time.time + POSITION_SMOOTH_TIME;
			}
			prevVelocityTeleported = true;
		}

		// The clamp stops the blend from overshooting on long frames. For example, damping 5 at
		// 0.02 s moves 10% toward the rigidbody velocity.
		float clampedVelocityDamping = Mathf.Clamp01(velocityDamping * Time.deltaTime);
		Vector3 rigidBodVelocity = targetRigidBody.velocity;
		currentVelocity = Vector3.Lerp(prevVelocity, rigidBodVelocity, clampedVelocityDamping);

        if (!postFX)
        {
            postFX = PostFXCameraScript.GetInstance();
        }

        if (postFX)
        {
            postFX.SetCameraVelocity(rigidBodVelocity);
        }

		currentVelocity.y = 0; // keep flat

		// Above 0.1 the new velocity is kept. At exactly zero the history becomes the car's
		// forward, while currentVelocity stays zero. Small nonzero speeds reuse the last stored
		// velocity.
		if (currentVelocity.magnitude > 0.1f)
		{
			prevVelocity = currentVelocity;
		}
		else if (currentVelocity.magnitude == 0)
		{
			prevVelocity = this.target.transform.forward; // if no speed, just
															// look straight
															// ahead
		}
		else
		{
			currentVelocity = prevVelocity; // keep last speed
		}
	}

	/// <summary>
	/// Without a target, only the post-effect velocity is zeroed.
	/// </summary>
	private void LateUpdate()
	{
		if (!target)
		{
            if (postFX)
            {
                postFX.SetCameraVelocity(Vector3.zero);
            }
            return;
        }

        // The boost eases toward its target while the target decays by 2 per second. Once the
        // target drops below 0, both values reset and the boost ends, so a target of 4 lasts about
        // 2 seconds.
        if (isFovBoostOn)
        {
            fovBoostIncrease = fovBoostIncrease + ((fovBoostTarget - fovBoostIncrease) * Time.deltaTime * TILT_SMOOTH_SPEED);
            fovBoostTarget -= Time.deltaTime * 2;
            if (fovBoostTarget < 0)
            {
                fovBoostIncrease = 0;
                fovBoostTarget = 0;
                isFovBoostOn = false;
            }
        }

		Rigidbody rigidBody = target.root.GetComponent<Rigidbody>();
		CarSim carSim = target.root.GetComponent<CarSim>();

		UpdateDamping(carSim);
		UpdateVelocity(rigidBody);

		var rigidBodyVelocity = rigidBody != null ? rigidBody.velocity : Vector3.zero;

		// velocityMag stays unclamped for the shake test below. For example, 25 m/s over 50 gives
		// 0.5, which means a distance of 9 and a field of view of 63.5 with no boost.
		float velocityMag = rigidBodyVelocity.magnitude / fastCamFovSpeed;
		float velocityMagClampped = Mathf.Clamp01(velocityMag);
		float distance = Mathf.Lerp(slowDistance, fastDistance, velocityMagClampped);

		fieldOfView = Mathf.Lerp(slowCamFOV, fastCamFOV + fovBoostIncrease, velocityMagClampped);

		// Hack: sort of abusing scale in a shader param
		transform.localScale = new Vector3(fieldOfView, 1, 1);

		bool doReverseFix = false;
		bool noWhammmies = false;
		Vector3 upVec = Vector3.up;

		// With three or more wheels down, up follows the car body. It rolls up to 10 degrees
		// toward the sideways part of the velocity, and reverse motion is flagged. Otherwise the
		// overhead raycast is allowed.
		if (carSim != null && carSim.wheelsOnGround >= 3 && rigidBody != null)
		{
			upVec = rigidBody.transform.up;
			doReverseFix = Vector3.Dot(rigidBodyVelocity, target.forward) < 0;

			if (velocityMagClampped > 0.1f)
			{
				Vector3 localVelocity = rigidBody != null ? rigidBody.transform.InverseTransformDirection(rigidBodyVelocity) : Vector3.zero;
				float roll = localVelocity.normalized.x * 10f;
				Quaternion rollQuat = Quaternion.AngleAxis(roll, Vector3.forward);
				upVec = rollQuat * upVec;
			}
		}
		else
		{
			noWhammmies = true;
		}

		// After any collision hit, the overhead raycast stays allowed for 2 seconds.
		if (cameraCollisionTimer > 0f)
		{
			cameraCollisionTimer -= Time.deltaTime;
			noWhammmies = true;
		}

		targetUpSmooth = Vector3.SmoothDamp(targetUpSmooth, upVec, ref targetUpSmoothVelocity, rollSmoothSpeed);

		float h = height;

		RaycastHit upHit;
		if (doCameraCollisions && noWhammmies && Physics.Raycast(target.position, targetUpSmooth, out upHit, h, raycastLayers))
		{
			float normalUpVectorDist = targetUpSmooth.magnitude;
			if (normalUpVectorDist > 0.01f)
			{
				// Dividing by the up vector's length makes targetUpSmooth × h end at the hit point
				// even when SmoothDamp leaves it non-unit.
				h = upHit.distance / normalUpVectorDist;
			}
			else
			{
				h = 0f;
			}

			cameraCollisionTimer = 2f;
		}

		Vector3 targetForward = this.target.forward;
		Vector3 position = this.target.position;

		if (smoothingPosition)
		{
			if (Time.time > smoothTime)
			{
				smoothingPosition = false;
			}
			else
			{
				// Right after a teleport, the position and rotation fudge offsets shrink to zero
				// over the window with a smoothstep curve.
				float timeLeft = smoothTime - Time.time;
				float smoothPercent = timeLeft * invSmoothTime;
				smoothPercent = OOB.Smoothstep(0f, 1f, smoothPercent);
				Vector3 delta = m_positionFudge * smoothPercent;
				position = this.target.position + delta;
				var q = Quaternion.Lerp(Quaternion.identity, m_rotationFudge, smoothPercent);
				targetForward = q * this.target.forward;
			}
		}

		// Adding forward × bias to the velocity before normalizing leans the camera direction
		// toward the car's heading. When reversing or stuck, only the heading is used, so the
		// camera stays behind the car.
		Vector3 biasedDirection = targetForward * carDirectionBias;
		if (doReverseFix || stuckCamera)
		{
			currentVelocity = Vector3.Normalize(biasedDirection);
		}
		else
		{
			currentVelocity = Vector3.Normalize(currentVelocity + biasedDirection);
		}

		Vector3 diVec = currentVelocity;
		Vector3 targetPos = position + targetUpSmooth * h;

		var targetCameraPosition = targetPos - diVec * distance;

		if (OOB.environment != OOB.Environment.PROD || CarnageConfig.MARKETING_BUILD_SCREENSHOT_MODE)
		{
			// The rotation is built before the mouse input is added, so a drag takes effect one
			// frame later.
			Quaternion r = Quaternion.Euler(debugCameraRotation);
			if (Input.GetMouseButton(0))
			{
				debugCameraRotation.y += Input.GetAxis("Mouse X") * 2;
				debugCameraRotation.x += Input.GetAxis("Mouse Y");
			}

			targetCameraPosition = targetPos - r * (diVec * distance);
		}

		Vector3 dv = targetCameraPosition - targetPos;
		dv.Normalize();

		if (doCameraCollisions)
		{
			// A 0.5-radius sphere is cast from the pivot toward the camera. On a hit, the camera
			// is pulled in to the hit distance along the cast direction.
			if (Physics.SphereCast(targetPos, kCameraSphereSize, dv, out hit, distance, raycastLayers))
			{
				targetCameraPosition = hit.point;
				float dist = Vector3.Dot(dv, hit.point - targetPos);
				targetCameraPosition = targetPos + dv * dist;
				cameraCollisionTimer = 2f;
			}
		}

		if (enableShake && velocityMag > shakeStartSpeed)
		{
			// Shake ramps from 0 at 0.8 to full at 1.0 of velocityMag, so 0.9 gives half. Each
			// phase random-walks and wraps at ±π.
			float shakeAmount = Mathf.Clamp01((velocityMag - shakeStartSpeed) / (shakeFullSpeed - shakeStartSpeed));
			float shakeNoiseAmount = shakeRandomnessScale * Time.deltaTime;
			shakeX += UnityEngine.Random.Range(-shakeNoiseAmount, shakeNoiseAmount);
			shakeY += UnityEngine.Random.Range(-shakeNoiseAmount, shakeNoiseAmount);

			const float kShakeLimit = Mathf.PI;
			shakeX = (shakeX > kShakeLimit) ? -kShakeLimit : (shakeX < -kShakeLimit) ? kShakeLimit : shakeX;
			shakeY = (shakeY > kShakeLimit) ? -kShakeLimit : (shakeY < -kShakeLimit) ? kShakeLimit : shakeY;

			Vector3 shakeDir = new Vector3(Mathf.Sin(shakeX), Mathf.Sin(shakeY), 0);
			targetCameraPosition += shakeDir * shakeScale * shakeAmount;
		}

		// While teleporting, the camera and its look target are placed back on the entrance side.
		// The once-per-teleport flag is cleared only after teleporting ends.
		if (teleporting)
		{
			Vector3 transformedCamPos = exitToEntranceTransform.MultiplyPoint(targetCameraPosition);
			Vector3 transformedTargetPos = exitToEntranceTransform.MultiplyPoint(targetPos);
			Vector3 transformedUp = exitToEntranceTransform.MultiplyVector(targetUpSmooth);
			transform.position = transformedCamPos;
			transform.LookAt(transformedTargetPos, transformedUp);
		}
		else
		{
			transform.position = targetCameraPosition;
			transform.LookAt(targetPos, targetUpSmooth);

			prevVelocityTeleported = false;
		}
	}

	/// <summary>
	/// Copies only the tuning fields, not the shake, tilt, collision or smoothing state.
	/// </summary>
	public void DeepCopy(CarCamera c1)
	{
		height = c1.height;
		positionDamping = c1.positionDamping;
		velocityDampingMin = c1.velocityDampingMin;
		velocityDampingMax = c1.velocityDampingMax;
		velocityDampingMaxSkid = c1.velocityDampingMaxSkid;
		carDirectionBiasDefault = c1.carDirectionBiasDefault;
		fastDistance = c1.fastDistance;
		slowDistance = c1.slowDistance;
		slowCamFOV = c1.slowCamFOV;
		fastCamFOV = c1.fastCamFOV;
		fastCamFovSpeed = c1.fastCamFovSpeed;
	}
}
