/*
 * Shows an invite overlay with the inviter's picture, name and a message from Language.Get, then
 * shrinks or hides it on timers. Instantiate builds it from a prefab. Show fills it, brings it in
 * and records the real-time timestamp and the optional delays that Update checks every frame.
 * Minimize and Expand move the panel between a narrow left-docked form and a wide centered one,
 * guarded by the minimized flag, and DismissPanel uses the dismissed flag so the overlay is
 * dismissed and destroyed once.
 */
using UnityEngine;

public class oobUIInviteOverlay : MonoBehaviour
{
    public UIPanel    panel;
    public SpriteText message;
    public SpriteText playerName;
    public PlatformProfileImage profileImage;

    public delegate void AcceptInviteDelegate();
    protected AcceptInviteDelegate inviteAcceptedDelegate = null;

    protected bool  dismissed = false;
    protected bool  minimized = false;
    protected float timestampShown = 0.0f;
    protected float? autoHideDelay = null;
    protected float? minimizeDelay = null;

    // Final Once Created
    // Public Functions
    public static oobUIInviteOverlay Instantiate()
    {
        //load the prefab
        Object prefab = SystemAssets.Load("UI/Common/oobUIInviteOverlay");
        //construct a copy       
        GameObject instance = Instantiate(prefab, new Vector3(0,0,0), Quaternion.identity) as GameObject;
        instance.name = "oobUIInviteOverlay";

        OOB.SetCameraToAllChildren(instance, oobUICamera.Instance.camera);
        
        return instance.GetComponent<oobUIInviteOverlay>();
    }

    public void Show(ref InviteManager.InviteInfo invite, AcceptInviteDelegate onInviteAccepted, float? autoHideDelay = null, float? minimizeDelay = null)
    {
        profileImage.Load(invite.inviter.facebookId, FacebookProfileImage.CachePolicy.CachePermanent);

        message.TextRaw = Language.Get("FRIEND_INVITE_INRACE_MESSAGE");
        playerName.TextRaw = invite.inviter.name;

        inviteAcceptedDelegate = onInviteAccepted;

        panel.BringIn();
        // realtimeSinceStartup ignores Time.timeScale, so the timers keep running while the game
        // is paused or slowed.
        timestampShown = Time.realtimeSinceStartup;
        this.autoHideDelay = autoHideDelay;
        this.minimizeDelay = minimizeDelay;
    }

    public void Dismiss()
    {
        DismissPanel(panel, null);
    }

    // Final Once Created
    // Protected Functions
    protected void DismissPanel(UIPanelBase panel, EZTransition trans)
    {
        // Repeat calls, such as Update's timeout after a manual Dismiss, do nothing instead of
        // registering a second destroy callback.
        if (!dismissed)
        {
            dismissed = true;
            panel.Dismiss();
            // When the dismiss transition completes, PostTransitionDestroy destroys the whole
            // overlay object.
            panel.AddTempTransitionDelegate(new UIPanelBase.TransitionCompleteDelegate(this.PostTransitionDestroy));
        }
    }

    protected void PostTransitionDestroy(UIPanelBase panel, EZTransition trans)
    {
        Destroy(gameObject);
    }

    protected void AcceptInvite()
    {
        if (inviteAcceptedDelegate != null)
        {
            inviteAcceptedDelegate();
        }
        Dismiss();
    }

    private void AttachToScreenLeft()
    {
        EZScreenPlacement placement = panel.GetComponent<EZScreenPlacement>();
        // Only the horizontal anchor changes; the current vertical alignment is kept.
        placement.ChangeParenting(EZScreenPlacement.HORIZONTAL_ALIGN.SCREEN_LEFT, placement.relativeTo.vertical);
    }

    private void AttachToScreenCenter()
    {
        EZScreenPlacement placement = panel.GetComponent<EZScreenPlacement>();
        placement.ChangeParenting(EZScreenPlacement.HORIZONTAL_ALIGN.SCREEN_CENTER, placement.relativeTo.vertical);
    }

    private void Minimize()
    {
        if (minimized)
            return;
        minimized = true;
    
        ButtonScalingHelper buttonHelper = OOB.FindComponent<ButtonScalingHelper>(panel.gameObject, "BSPanel");
        // The BSPanel child narrows to 394 over 0.25 seconds while both texts fade out over 0.1
        // seconds.
        buttonHelper.Resize(394f, true, 0, 0.25f, null);

        Color color = message.Color;
        color.a = 0;
        FadeText.Do(message, EZAnimation.ANIM_MODE.To, color, new EZAnimation.Interpolator(EZAnimation.linear), 0.1f, 0, null, null);

        color = playerName.Color;
        color.a = 0;
        FadeText.Do(playerName, EZAnimation.ANIM_MODE.To, color, new EZAnimation.Interpolator(EZAnimation.linear), 0.1f, 0, null, null);

        // This is called directly rather than when the fades complete, so the slide starts
        // together with the fades.
        MinimizePhase2(null);
    }

    private void MinimizePhase2(EZAnimation anim)
    {
        AttachToScreenLeft();

        Vector3 newPos = panel.GetComponent<EZScreenPlacement>().screenPos;
        // x = 920 is measured from the left-edge anchor just set, and the slide takes 0.25
        // seconds.
        newPos.x = 920f;

        AnimateScreenPosition.Do(panel.gameObject, EZAnimation.ANIM_MODE.To, newPos, new EZAnimation.Interpolator(EZAnimation.linear), 0.25f, 0, null, null);
    }

    private void Expand()
    {
        if (!minimized)
            return;
        minimized = false;

        AttachToScreenCenter();

        ButtonScalingHelper buttonHelper = OOB.FindComponent<ButtonScalingHelper>(panel.gameObject, "BSPanel");
        buttonHelper.Resize(1300f, true, 0, 0.25f, null);

        Color color = message.Color;
        color.a = 1;
        // The fade-in waits 0.2 seconds, so the text returns while the panel regrows toward 1300.
        FadeText.Do(message, EZAnimation.ANIM_MODE.To, color, new EZAnimation.Interpolator(EZAnimation.linear), 0.15f, 0.2f, null, null);

        color = playerName.Color;
        color.a = 1;
        FadeText.Do(playerName, EZAnimation.ANIM_MODE.To, color, new EZAnimation.Interpolator(EZAnimation.linear), 0.15f, 0.2f, null, null);

        Vector3 newPos = panel.GetComponent<EZScreenPlacement>().screenPos;
        newPos.x = 0f;

        AnimateScreenPosition.Do(panel.gameObject, EZAnimation.ANIM_MODE.To, newPos, new EZAnimation.Interpolator(EZAnimation.linear), 0.25f, 0, null, null);
    }
  
    // Called Every Frame
    // Update is called once per frame
    private void Update()
    {
        // Example: shown at 10.0 with minimizeDelay 2 and autoHideDelay 5, the overlay minimizes
        // on the first frame at or after 12.0 and dismisses on the first frame at or after 15.0; a
        // null delay skips its check.
        float timeSinceShown = Time.realtimeSinceStartup - timestampShown;

        if (autoHideDelay != null && timeSinceShown >= autoHideDelay && !dismissed)
        {
            print("invite timed out");
            Dismiss();
        }

        if (minimizeDelay != null && timeSinceShown >= minimizeDelay && !minimized && !dismissed)
        {
            Minimize();
        }
    }
}
