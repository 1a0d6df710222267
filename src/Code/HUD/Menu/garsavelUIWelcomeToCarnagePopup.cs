/*
 * Shows the first-run welcome popup. DoTheSetup fills in the localized title and text, sets a
 * single OK button and binds it to DoWelcomeBoxClosing, which brings in the start button panel and
 * closes the box.
 */
using UnityEngine;

public class garsavelUIWelcomeToCarnagePopup : oobUIPopup
{
    public void Awake()
    {
        base.Awake();
    }

    protected override void ButtonOneClicked()
    {
        base.ButtonOneClicked();
    }

    public void DoWelcomeBoxClosing()
    {
        // We shouldn't refer to meaningless strings in the scene
        var dismissButton = GameObject.Find("InitialVehicleSelectPanel/Button_StartButton").GetComponent<UIPanel>();
        if (dismissButton)
            dismissButton.StartTransition("Bring In Forward");

        // The box closes even when no start button panel was found.
        CloseBox();
    }

    public void DoTheSetup()
    {
        SetTitleFromKey("Welcome!");
        SetTextFromKey("Begin by selecting your first vehicle and a color. After making your choice, click the START button to get started!");
        // One button is used, so only button 1's label and action are set below.
        SetupComponents(BUTTON_CONFIG.ONE_BUTTON, true);

        SetButton1LabelFromKey("DLG_BUTTON_OK");
        SetButton1Action(DoWelcomeBoxClosing);
    }
}
