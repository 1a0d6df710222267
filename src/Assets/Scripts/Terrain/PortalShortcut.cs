using UnityEngine;

// A shortcut place in the level (a portal rock): a racer with a full ability canister near it opens a dynamic portal
// (PortalDynamic) that leads to the exit portal and on along the transfer spline. The rock shines while the player can open it.
public class PortalShortcut : MonoBehaviour
{
	public GameObject exitPortal;
	public float transferPointTValue = 0.0f;
	public Spline transferSpline;
	public float exitVelocity = 0.0f;
	public bool overwritePosition = true;
	public bool overwriteRotation = true;

	private GameObject m_rockFx = null;

	public void LoadPortalRockFx()
	{
		if (m_rockFx != null)
		{
			return;
		}
		FxManager fxManager = FxManager.GetInstance();
		if (fxManager && fxManager.m_portalRockFx)
		{
			m_rockFx = Instantiate(fxManager.m_portalRockFx, transform.position, transform.rotation) as GameObject;
			m_rockFx.transform.parent = transform;
			m_rockFx.SetActive(false);
		}
	}

	public void EnablePortalRockFx(bool enable)
	{
		if (m_rockFx)
		{
			m_rockFx.SetActive(enable);
		}
	}

	public void DeepCopy(PortalShortcut other)
	{
		exitPortal = other.exitPortal;
		transferPointTValue = other.transferPointTValue;
		transferSpline = other.transferSpline;
		exitVelocity = other.exitVelocity;
		overwritePosition = other.overwritePosition;
		overwriteRotation = other.overwriteRotation;
	}
}
