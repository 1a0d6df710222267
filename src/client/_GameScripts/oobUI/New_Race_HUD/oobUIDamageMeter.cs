/*
 * A HUD meter that mirrors a racer's damage value. Load creates the prefab under the oobUIHUD
 * object and binds it to a camera. Once a racer is set, the bar follows that racer's damage each
 * frame.
 */
using UnityEngine;

public class oobUIDamageMeter : oobUIPanel
{
	public UIProgressBar meterUI;
	public float _currentValue = 0.0f;

	private RacerPlayer racerPlayer;

	public static void Load(Camera camera)
	{
		Object assetResource = SystemAssets.Load("UI/UIRace/oobUIDamageMeter");
		GameObject damageMeter = (Instantiate(assetResource) as GameObject);
		damageMeter.name = ("oobUIDamageMeter");
		// An object named oobUIHUD must exist, or the parenting below throws.
		var hudParent = GameObject.Find("oobUIHUD");
		damageMeter.transform.parent = hudParent.transform;

		var damageMeterComponent = damageMeter.GetComponent<oobUIDamageMeter>();
		damageMeterComponent.meterUI = damageMeterComponent.GetComponentInChildren<UIProgressBar>();
		
		EZScreenPlacement screenPlacement = damageMeter.GetComponent<EZScreenPlacement>() as EZScreenPlacement;
		screenPlacement.renderCamera = camera;
	}

	protected void SetRacerPlayer(object racerObj)
	{
		racerPlayer = (RacerPlayer)racerObj;
	}

	void Reset()
	{
		this.StartTransition("Bring In Back");
	}
	
	void Update ()
	{
		// The bar is left unchanged until SetRacerPlayer has supplied a racer.
		if (meterUI != null && racerPlayer != null)
			meterUI.Value = racerPlayer.damage;
	}

	public void show()
	{
	}

	public void hide()
	{
	}
}
