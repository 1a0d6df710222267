/*
 * Each frame writes _Index from the static laps-left count: 2 gives 0.25, 1 gives 0.5, 0 gives
 * 0.75, otherwise 0.
 */
using UnityEngine;

public class FinishLineFx : MonoBehaviour {

	public static int sm_LapsLeft = 0;
	public Material m_finishlineMaterail;
	
	void Update () 
	{
		if(m_finishlineMaterail != null)
		{
			float currLap = 0;
			switch(sm_LapsLeft)
			{
			case 0:
				currLap = .75f;
				break;
			case 1:
				currLap = .5f;
				break;
			case 2:
				currLap = .25f;
				break;
			case -1:
				currLap = 0.0f;
				break;
			
			}
			
			m_finishlineMaterail.SetFloat("_Index",currLap);
		}
	}
}
