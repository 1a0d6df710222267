/*
 * Update tracks one touch that begins on the left half of the screen and takes the point where it
 * went down as origin. Each frame it writes the touch's offset from origin, divided by radius and
 * clamped per axis to -1..1, into the static VJRnormals. That value is zero when no tracked touch
 * is held or the joystick is disabled. The air state calls only show or hide airButtons.
 */
using UnityEngine;

// The on-screen steering region of the mobile controls: a touch inside it steers by its offset from where
// it went down (VJRnormals, -1..1); in the air it shows the air trick buttons.
public class VirtualJoystickRegion : MonoBehaviour
{
	private static VirtualJoystickRegion sm_instance = null;

	/// <summary>
	/// Static, so other code reads it without the instance; it is cleared on destroy, on disable,
	/// on setup and whenever no touch is held.
	/// </summary>
	public static Vector2 VJRnormals = Vector2.zero;

	public Vector2 origin = Vector2.zero;
	public Racer thePlayer = null;
	public float radius = 100.0f;
	public GameObject airButtons = null;

	private bool m_enabled = true;
	private bool m_inAir = false;
	private int m_fingerId = -1;
	private float m_lastTapTime = -1.0f;

	public static VirtualJoystickRegion GetInstance()
	{
		return sm_instance;
	}

	void Awake()
	{
		sm_instance = this;
	}

	void OnDestroy()
	{
		if (sm_instance == this)
		{
			sm_instance = null;
		}
		VJRnormals = Vector2.zero;
	}

	public void SetUpJoyStickControls()
	{
		m_enabled = true;
		m_fingerId = -1;
		VJRnormals = Vector2.zero;
	}

	public void DisableJoystick()
	{
		m_enabled = false;
		m_fingerId = -1;
		VJRnormals = Vector2.zero;
	}

	public void EnterAirState()
	{
		// Guarded so repeated calls while in the air change nothing.
		if (!m_inAir)
		{
			m_inAir = true;
			if (airButtons)
			{
				airButtons.SetActive(true);
			}
		}
	}

	public void LeaveAirState()
	{
		if (m_inAir)
		{
			m_inAir = false;
			DismissAirButtons();
		}
	}

	public void DismissAirButtons()
	{
		if (airButtons)
		{
			airButtons.SetActive(false);
		}
	}

	public void ResetDoubleTap()
	{
		m_lastTapTime = -1.0f;
	}

	void Update()
	{
		if (!m_enabled)
		{
			return;
		}

		Touch[] touches = Input.touches;
		bool held = false;
		foreach (Touch touch in touches)
		{
			// Only one finger is tracked; other touches are ignored until it ends or is canceled.
			if (touch.phase == TouchPhase.Began && m_fingerId < 0 && touch.position.x < Screen.width * 0.5f)
			{
				m_fingerId = touch.fingerId;
				origin = touch.position;
				m_lastTapTime = Time.time;
			}
			if (touch.fingerId == m_fingerId)
			{
				if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
				{
					m_fingerId = -1;
				}
				else
				{
					held = true;
					// Example: with radius 100, a finger 50 right and 150 up from origin gives
					// (0.5, 1).
					Vector2 offset = (touch.position - origin) / radius;
					VJRnormals = new Vector2(Mathf.Clamp(offset.x, -1.0f, 1.0f), Mathf.Clamp(offset.y, -1.0f, 1.0f));
				}
			}
		}
		if (!held)
		{
			VJRnormals = Vector2.zero;
		}
	}
}
