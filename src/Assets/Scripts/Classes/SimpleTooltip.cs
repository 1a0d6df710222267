/*
 * Shows a localized tooltip once the pointer has hovered over this UI object for more than a
 * second. Start hooks myDelegate into the object's input and loads the tooltip with its background
 * and text children. The delegate turns hovering on for MOVE events from the UI camera; leave, tap
 * or release events turn it off, reset the timer and close the tooltip. Update adds up hover time
 * and, past the threshold, opens the tooltip at the owner's screen placement.
 */
using UnityEngine;

public class SimpleTooltip : MonoBehaviour
{
    public int yOffset = 190;    
    public int xOffset = 0;
    private bool disabled = false;

    public string description = null;
    private GameObject parentObject = null;
    private SpriteText toolTipText = null;
    private ButtonScalingHelper toolTipBKG = null;
    public Tooltip toolTip = null;
    private float hoverTimer;
    private bool isMouseOver;
    private bool isShowing;

    private Camera unityCamera;
    
    void Awake()
    {

    }

    void Start()
    {
        IUIObject uiobject = (IUIObject)GetComponent(typeof(IUIObject));
        uiobject.AddInputDelegate(this.myDelegate);
        parentObject = gameObject;
        unityCamera = oobUICamera.Instance.camera;
        
        // If this returns null, the child lookups are skipped and OpenToolTipAtPosition later
        // returns early.
        toolTip = Tooltip.Load(unityCamera);

        if (toolTip != null)
        {
            Transform transform = toolTip.transform.FindChild("Tooltip_Center");
            toolTipBKG = transform.GetComponent<ButtonScalingHelper>();
            transform = toolTip.transform.FindChild("control_text");
            toolTipText = transform.GetComponent<SpriteText>();
        }
        isMouseOver = false;
        isShowing = false;
    }

    public void SetDelegate(EZInputDelegate myCBDelegate)
    {
        IUIObject uiobject = (IUIObject)GetComponent(typeof(IUIObject));
        uiobject.AddInputDelegate(myCBDelegate);
    }

    //this MY function that is called when
    //ever the input delegate is called
    private void myDelegate(ref POINTER_INFO ptr)
    {
        // Events from other cameras are ignored, so only pointers seen through the UI camera drive
        // hovering.
        if ((!disabled) && (ptr.camera == unityCamera))
        {
            if (ptr.evt == POINTER_INFO.INPUT_EVENT.MOVE)
            {
                isMouseOver = true;
            }
            else if (ptr.evt == POINTER_INFO.INPUT_EVENT.MOVE_OFF || ptr.evt == POINTER_INFO.INPUT_EVENT.TAP || ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE_OFF || ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE)
            {
                isMouseOver = false;
                isShowing = false;
                hoverTimer = 0;
                CloseToolTip();
            }
        }
    }

    

    public void OpenToolTipAtPosition(GameObject button)
    {
        if(button == null){
            return;
        }

        if(toolTip == null){
            return;
        }

        if(toolTipText == null){
            return;
        }
        
        EZScreenPlacement placement = button.GetComponent<EZScreenPlacement>();

        // A button without its own placement uses its parent's; with neither, no tooltip is shown.
        if( placement == null )
        {
            placement = button.transform.parent.GetComponent<EZScreenPlacement>();
            if( placement == null )
                return;
        }

        EZScreenPlacement toolTipPlacement = toolTip.gameObject.GetComponent<EZScreenPlacement>();
        // Takes the button's screen position shifted by xOffset and yOffset (0 and 190 by default)
        // and shares its relative object, so the tooltip follows the button's layout.
        toolTipPlacement.screenPos.x = placement.screenPos.x + xOffset;
        toolTipPlacement.screenPos.y = placement.screenPos.y + yOffset;
        toolTipPlacement.relativeObject = placement.relativeObject;
        toolTipPlacement.PositionOnScreen(toolTipPlacement.screenPos);
        toolTip.gameObject.SetActive(true);
        toolTipText.Hide(false);
        toolTipBKG.Hide(false);
        toolTipText.TextRaw = Language.Get(description);

		// Only single-line text resizes the background. Width is converted from pixels by the UI
		// scale: 600 pixels at scale 2 gives 300, which is over 250, so the width becomes 400; 200
		// gives the minimum of 350. Multi-line text keeps the previous size.
		if (toolTipText.GetDisplayLineCount() == 1) {
			float txtWidth = toolTipText.TotalWidth/UIManager.UIScaleFactor;//Some old calcs were based on text width in pixels, and need conversion

	        if (txtWidth > 250) {
	            toolTipBKG.Resize(txtWidth + 100);
	        }
	        else {
	            toolTipBKG.Resize(350);
	        }
		}
    }

    public void CloseToolTip()
    {
        // toolTipBKG stays null when no tooltip was loaded, so this guard makes closing do nothing
        // in that case.
        if (toolTipBKG != null){
            toolTipText.Hide(true);
            toolTipBKG.Hide(true);
            toolTip.gameObject.SetActive(false);
        }
    }

    public void RestoreButton()
    {
    }

    private  void Update()
    {
        if (isMouseOver)
        {
            hoverTimer += Time.deltaTime;
            // Past one second this calls OpenToolTipAtPosition on every frame of the hover, not
            // only once, until a leave event resets the timer.
            if (hoverTimer > 1f)
            {
                isShowing = true;
                OpenToolTipAtPosition(parentObject);
            }
        }
    }
}
