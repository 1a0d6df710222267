using UnityEngine;

public class oobUIEnterUpgradesPopup : oobUIPopup
{
    void Awake()
    {
        base.Awake();
    }

	protected override void ButtonOneClicked()
    {
        base.ButtonOneClicked();
    }

	public void DoTheSetup()
	{
		// setting up the title
		SetTitle("Upgrade Your Vehicle");

		// setting up the text
		SetText ("It looks like you have some Moolah to spend! Head into the shops to upgrade your vehicle and weapons now!");

		// deciding button config
		SetupComponents(BUTTON_CONFIG.ONE_BUTTON);
		SetButton1Label("OK");
		SetButton1Action(CloseBox);
	}
}
