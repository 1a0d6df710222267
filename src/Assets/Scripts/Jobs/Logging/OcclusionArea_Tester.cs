using UnityEngine;

public class OcclusionArea_Tester : MonoBehaviour
{	
	// Use this for initialization
	void Awake()
	{		
	}
	
}
