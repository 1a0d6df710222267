using UnityEngine;

// The race warp of the weapons tutorial: once the lesson is done it leads to a second exit and spline.
public class PortalStaticWeaponTutorial : PortalStatic
{
	public GameObject secondExitPortal;
	public Spline secondTransferSpline;

	private GameObject m_originalExitPortal;
	private Spline m_originalTransferSpline;

	void Awake()
	{
		m_originalExitPortal = exitPortal;
		m_originalTransferSpline = transferSpline;
	}

	public void SwitchToSecondExitAndSpline()
	{
		exitPortal = secondExitPortal;
		transferSpline = secondTransferSpline;
	}

	public void SwitchToOrginalExitAndSpline()
	{
		exitPortal = m_originalExitPortal;
		transferSpline = m_originalTransferSpline;
	}
}
