/*
 * Shows an upgrade level as a partly filled bar with a localized label. Awake looks up three
 * optional children. BringIn(percentage) shows the panel, resizes the inner bar and moves it so it
 * lines up with the background bar, then writes the text.
 */
using UnityEngine;

public class garsavelUIVehicleUpgradeBar : UIPanel
{
    private const float innerBarMinWidth = 56;

    private ButtonScalingHelper innerBar;
    private EZScreenPlacement backgroundBarPlacement;
    private SpriteText upgradeAmountText;

    private float innerBarFullWidth;

    void Awake()
    {
        Transform child = transform.FindChild("UpgradeBar");
        if (child != null)
        {
            innerBar = child.GetComponent<ButtonScalingHelper>();
            innerBarFullWidth = innerBar.widthPixels;
        }

        child = transform.FindChild("Text");
        if (child != null)
        {
            upgradeAmountText = child.GetComponent<SpriteText>();
        }

        child = transform.FindChild("UpgradeBarBackground");
        if (child != null)
        {
            backgroundBarPlacement = child.GetComponent<EZScreenPlacement>();
        }
    }

    public void BringIn(float percentage)
    {
        BringIn();
        // The width is the given share of the full width read in Awake; for example, 50 percent of
        // 200 pixels gives 100.
        float width = percentage * innerBarFullWidth * 0.01f;

        // At zero or below, the inner bar is hidden and not resized.
        if (percentage <= 0)
        {
            innerBar.gameObject.SetActiveRecursively(false);
        }
        else
        {
            innerBar.gameObject.SetActiveRecursively(true);
            innerBar.Resize(width);
            // Shifting left by half the missing width keeps the left edge where the full-width
            // bar's left edge would be; with a full width of 200 and a width of 100, x becomes the
            // background x minus 50.
            innerBar.GetComponent<EZScreenPlacement>().screenPos.x = backgroundBarPlacement.screenPos.x - (innerBarFullWidth - width) * 0.5f;
            innerBar.GetComponent<EZScreenPlacement>().PositionOnScreen();
        }

        if (upgradeAmountText != null)
        {
            // The int cast truncates the label value, so 49.9 shows as 49%.
            upgradeAmountText.TextRaw = Language.Get("Upgraded") + " : " + (int)percentage + "%";
        }
    }
}
