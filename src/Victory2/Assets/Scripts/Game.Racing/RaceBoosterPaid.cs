using UnityEngine;

// A boost field that works only for players who have the "boost20" upgrade (RaceLogic.EnableRacer switches it).
public class RaceBoosterPaid : RaceBooster
{
	private bool m_paidBoostEnabled = false;

	protected override bool IsBoostActive()
	{
		return enabled && m_paidBoostEnabled;
	}

	public void EnablePaidRaceBooster(bool activate)
	{
		m_paidBoostEnabled = activate;
		if (renderer)
		{
			renderer.enabled = activate;
		}
	}
}
