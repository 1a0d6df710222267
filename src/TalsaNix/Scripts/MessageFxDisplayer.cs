/*
 * Places one particle-based screen message near a racer and drives its lifetime from repeated
 * per-frame calls to TurnOnScreenMessage. A shared timer decides whether the effect keeps
 * emitting, stops, or restarts after a pause. Asking for a different effect first tears down the
 * current one through TurnOffScreenMessage. The position is either in front of the main camera or
 * derived from the racer's heading and the race spline tangent.
 */
using UnityEngine;


public class MessageFxDisplayer
{
    /// <summary>
    /// Turns the spline offset around and shrinks it to a quarter when the car faces the wrong way.
    /// </summary>
    private const float wrongWayCoefficient = -0.25f;
    private GameObject m_ScreenMessage;
    private GameObject m_CurrentMsgFx;
	private GameObject m_MainCamera;
    private float m_CurrentMsgFxTimer;
    protected Racer m_Racer;
    public bool ignoreRacerDirection;
    public bool ignoreSplineDirection;
    public bool mainCameraAligned;

    // Constants to adjust message position
    public float yOffset = 4; //This controls the height above the ground
    public float zDistIntoScreen = 15; //This controls the message distance from the camera

    public MessageFxDisplayer(Racer racerToFollow)
    {
        Racer = racerToFollow;
    }

    public static GameObject LoadFx(string fxName)
    {
		return SystemAssets.Load( fxName ) as GameObject;
    }

    public void TurnOnScreenMessage(GameObject msgFx, float maxSecondsToShowMsg, float secondsBeforeRepeat = 0)
    {
        if (Racer == null || Racer.inputNotAllowed)
			return;
		
        if(msgFx != m_CurrentMsgFx && m_CurrentMsgFx != null)
        {
            TurnOffScreenMessage();
        }
        else
        {
            // Time.deltaTime is added on each call, so the timing only holds if this is called
            // once per frame.
            m_CurrentMsgFxTimer += Time.deltaTime;

            if (m_CurrentMsgFxTimer > maxSecondsToShowMsg)
            {
                // With no repeat delay the effect is destroyed after its time is up, and later
                // calls keep returning until TurnOffScreenMessage resets the timer. Example with a
                // repeat delay: max 2 and repeat 3 stop emission at 2 s and restart it at 5 s.
                if (secondsBeforeRepeat <= 0)
                {
                    if (m_ScreenMessage != null)
                    {
                        m_ScreenMessage.particleEmitter.emit = false;
                        GameObject.Destroy(m_ScreenMessage);
                        m_ScreenMessage = null;
                    }
                    return;
                }
                else if (m_CurrentMsgFxTimer >= maxSecondsToShowMsg + secondsBeforeRepeat)
                {
                    m_CurrentMsgFxTimer = 0;
                }
            }
        }

        FxManager fx = FxManager.GetInstance();

        if (fx != null)
        {
            Vector3 msgPosition;
			
			if ( mainCameraAligned ) {
				if ( !m_MainCamera ) {
					m_MainCamera = GameObject.Find( "Main Camera" );
				}
				
				if ( !m_MainCamera ) {
					return;
				}
				
				// With the default distances this is 15 units along the camera's forward and 4
				// units up from the racer.
				msgPosition = Racer.Position + (m_MainCamera.transform.forward*this.zDistIntoScreen) + new Vector3( 0, this.yOffset, 0 );
			} else {
				if (Racer.VehicleInstance == null || Racer.VehicleInstance.Vehicle == null)
					return;
				
				CarSim sim = Racer.VehicleInstance.Vehicle.GetComponent<CarSim>();

				if (sim == null)
					return;

				float positionOnRaceSpline = Racer.raceSplineT;
				
				Vector3 racerSplineDir = Racer.raceSpline != null
					? Vector3.Normalize( Racer.raceSpline.GetTangentToSpline( positionOnRaceSpline ) )
					: Vector3.zero;
				
				if (sim.facingWrongWay)
					racerSplineDir *= wrongWayCoefficient;
				
				Vector3 racerDir = ignoreRacerDirection ? Vector3.zero : Racer.Direction;
				Vector3 racerSpeedDir = ignoreSplineDirection ? Vector3.zero : racerSplineDir;
				
				// With zDistIntoScreen 15, the heading adds about 2.5 units and the spline tangent
				// 7.5 units (or -1.875 when facing the wrong way), plus 4 units of height.
				msgPosition = Racer.Position + ( racerDir * 0.333f * zDistIntoScreen * 0.5f ) + ( racerSpeedDir * zDistIntoScreen * 0.5f ) + new Vector3( 0, this.yOffset, 0 );
			}

            if (m_ScreenMessage == null)
                m_ScreenMessage = fx.RequestUIFx(msgFx);

            if (m_ScreenMessage != null)
            {
                m_CurrentMsgFx = msgFx;

                // Detached from any parent and reset, so the effect sits at the computed world
                // position and faces world +Z.
                m_ScreenMessage.transform.parent = null;
                m_ScreenMessage.transform.localPosition = Vector3.zero;
                m_ScreenMessage.transform.position = msgPosition;
                m_ScreenMessage.transform.forward = new Vector3(0f, 0f, 1f);

                // Emission stays on only while the timer is within the show window, which pauses
                // the message during a repeat delay.
                m_ScreenMessage.particleEmitter.emit = m_CurrentMsgFxTimer <= maxSecondsToShowMsg;
            }
        }
    }

    public void TurnOffScreenMessage()
    {
        if (m_ScreenMessage != null)
        {
            m_ScreenMessage.particleEmitter.emit = false;
            GameObject.Destroy(m_ScreenMessage);
            m_ScreenMessage = null;

            m_CurrentMsgFx = null;
            // Resetting here lets the next call start the show window from zero.
            m_CurrentMsgFxTimer = 0;
        }
    }

    public Racer Racer
    {
        get
        {
            return m_Racer;
        }

        set
        {
            m_Racer = value;
        }
    }
}
