using UnityEngine;

public class oobUIMessageBox : MonoBehaviour
{

	public SpriteText message;

	string currentText= null;

	float messageTimer = 0.0f;


	public static  oobUIMessageBox Load()
	{		
		Object pmDialogBoxPrefab  = SystemAssets.Load( "UI/Common/oobUIMessageBox" );
		GameObject dialogGameObject = Instantiate(pmDialogBoxPrefab, new Vector3(0,0,0), Quaternion.identity) as GameObject;
		return dialogGameObject.GetComponent<oobUIMessageBox>();
	}

	/*secondsBeforeRepeat is 0.0 by default, indicating there is no repeat. If a positive value is passed in,
	 * the box will vanish, and then return again every after the specified number of seconds*/
	public void Display(string msgStringKey, float maxSecondsToShowMsg, float secondsBeforeRepeat = 0.0f)
	{		
		bool showMessage = true;
		if(currentText != msgStringKey)
		{		
			message.Text = msgStringKey;	
			messageTimer = 0f;
			currentText = msgStringKey;			
		}
		else
		{
			messageTimer += Time.deltaTime;
			if(messageTimer > maxSecondsToShowMsg)
			{
				if(secondsBeforeRepeat > 0.0f)
				{
					if(messageTimer < (maxSecondsToShowMsg+secondsBeforeRepeat))
					{
						showMessage = false;
						
					}
					else
					{
						messageTimer = 0.0f;   //restart the repeat logic
					}
				}
				else
				{
					showMessage = false;
				}
			}
		}
		
		if(showMessage)
		{			
			if(!gameObject.active)
			{
				gameObject.SetActive(true);
				OOB.SetCameraToAllChildren(gameObject, oobUICamera.Instance.camera);
			}
		}
		else
		{
			if(gameObject.active)
			{
				gameObject.SetActive(false);
			}
		}
	}

	public void Hide()
	{
		gameObject.SetActive(false);
		messageTimer = 0f;
		currentText = null;
		
	}	
}
