using UnityEngine;

public class PlayerLineData : MonoBehaviour 
{
	public string fbID;


	private void Awake()
	{
	}
	
	// Use this for initialization
	private void Start () 
	{
	}

	public void RefreshData()
	{
		
	}
}
