using UnityEngine;

public class LoggerGUIHelper : MonoBehaviour 
{
	public Logger loggerInst;
	
	/// <summary>
	/// From http://unity3d.com/support/documentation/ScriptReference/MonoBehaviour.OnGUI.html
	/// Implement OnGUI to display error and warning counters
	/// </summary>
	void OnGUI()
	{
		if(loggerInst)
			loggerInst.DrawOnScreenMessages();
	}

}
