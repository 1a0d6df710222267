/*
 * Init creates one instance under the given parent, and Awake gives it a copy of the loaded
 * reticle asset. Other code sets Racer and turns the reticle on or off. LateUpdate shows the
 * reticle above that racer only while both are set.
 */
using UnityEngine;

/*
 The target reticle shown over the racer the local player's railgun would hit.
 */
public class PowerupRailgunTargeting : MonoBehaviour
{
	private const float RETICLE_HEIGHT = 3.0f;

	public static PowerupRailgunTargeting instance = null;

	public Racer Racer;

	private GameObject m_reticle;
	private bool m_reticleEnabled = false;

	public static void Init(GameObject parent)
	{
		// Does nothing if an instance exists. AddComponent runs Awake right away, which sets
		// instance.
		if (instance == null)
		{
			GameObject go = new GameObject("PowerupRailgunTargeting");
			go.AddComponent(typeof(PowerupRailgunTargeting));
			go.transform.parent = parent.transform;
		}
	}

	void Awake()
	{
		instance = this;

		GameObject reticleAsset = SystemAssets.Load("powerup/PowerupRailgun/RailgunTargetReticle") as GameObject;
		if (reticleAsset != null)
		{
			m_reticle = Instantiate(reticleAsset) as GameObject;
			m_reticle.transform.parent = gameObject.transform;
			m_reticle.SetActive(false);
		}
	}

	void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	public void EnableTargetReticle()
	{
		m_reticleEnabled = true;
	}

	public void DisableTargetReticle()
	{
		m_reticleEnabled = false;
		// Clearing the racer keeps a stale target from showing when the reticle is enabled again.
		Racer = null;
	}

	void LateUpdate()
	{
		bool show = m_reticleEnabled && Racer != null;
		if (m_reticle != null)
		{
			m_reticle.SetActive(show);
			if (show)
			{
				// Runs in LateUpdate so the reticle follows the racer's position after it moved
				// this frame, 3 units above it.
				m_reticle.transform.position = Racer.Position + Vector3.up * RETICLE_HEIGHT;
			}
		}
	}
}
