/*
 * A full-screen popup component that finds its own child widgets by name, routes their clicks,
 * shows only the buttons a chosen layout needs, and removes itself after a dismiss transition.
 * Awake caches the widgets and parents the popup under one of two shared static root objects.
 * Callers then run SetupComponents and fill in title, text, labels and actions in any order. A
 * click runs the button's delegate, or the virtual fallback when none is set, and may then call
 * CloseBox. CloseBox plays the dismiss transition, whose completion runs the dismiss callback and
 * destroys the object, while LateUpdate caps the blocker's opacity every frame.
 */
using UnityEngine;

// Generic full-screen popup with some buttons

[AddComponentMenu("milaVel/GUI/Popup")]
public class oobUIPopup : MonoBehaviour, IOobUIPopup
{
	/// <summary>
	/// Set to true by the default ButtonOneClicked and ButtonTwoClicked handlers, which run only
	/// when no button delegate is set.
	/// </summary>
	public bool shouldCloseBox;
 	public bool unpauseWhenClosed;
    /// <summary>
    /// The inspector value is applied in Awake through SetDestroyOnLoad, which picks the static
    /// root this popup is parented under.
    /// </summary>
    public bool destroyOnLoad;
	
	/// <summary>
	/// Kept out of serialization so each instance starts closed. SetupComponents sets it true, and
	/// Awake and CloseBox set it false.
	/// </summary>
	[System.NonSerialized]
	public bool boxIsOpen = false;

	private UIButton background;
	private UIButton button1;
	private UIButton button1Foreground;
    private UIButton button2;
    private UIButton button2Foreground;
	private UIButton continueButton;
	/// <summary>
	/// Assigned in the inspector rather than found by name; CacheComponents points its
	/// scriptWithMethodToInvoke at this popup.
	/// </summary>
	public UIButton closeXButton;
	public SpriteText message2;
	public EZScreenPlacement imageEZSP;
	/// <summary>
	/// Looked up by name on every CacheComponents run, scaled to the screen in SetupComponents, and
	/// its opacity is capped each LateUpdate.
	/// </summary>
	protected UIButton blocker;
	private UIButton titleIcon;
	private UIButton button1Icon;
	public enum BUTTON_CONFIG { NO_BUTTONS, X_BUTTON, ONE_BUTTON, TWO_BUTTONS };
	/// <summary>
	/// Horizontal shift given to the title text when an icon takes the title's place.
	/// </summary>
	private int titleXOffset;
	
	public delegate void PopupButtonDelegate();
	
	private SpriteText title;
	private SpriteText message;
	private UIButton messageIcon;
	
	/// <summary>
	/// A set button delegate replaces the virtual fallback for that button. The dismiss delegate
	/// runs once the dismiss transition ends, just before the object is destroyed.
	/// </summary>
	private PopupButtonDelegate button1Delegate;
	private PopupButtonDelegate button2Delegate;
	private PopupButtonDelegate onDismissDelegate;
	
	/// <summary>
	/// When true, every button click calls CloseBox after its handler has run.
	/// </summary>
	public bool closeWhenClicked;
	
	public SpriteText resprayCostText;
	
    /// <summary>
    /// Shared by all instances. The "Popups" root gets a DontDestroyOnLoad component and the
    /// "PopupsDestroyOnLoad" root does not; each is created lazily by SetDestroyOnLoad.
    /// </summary>
    private static GameObject PopupParent;
    private static GameObject PopupParentDestroyOnLoad;

	/// <summary>
	/// Normal, hover and pressed colours for OK and Cancel buttons and for their labels, handed to
	/// ButtonStateWatcher components.
	/// </summary>
	private static Color buttonColorCancel = new Color32( 239, 81,  35,  255 );// '#ef5123';
    private static Color buttonColorCancelOver = new Color32( 243, 122, 32,  255 );// '#f37a20';
    private static Color buttonColorCancelOn  = new Color32( 222, 45,  37,  255 );// '#de2d25';
	private static Color buttonColorOK = new Color32( 155, 202, 59, 255 );// '#9bca3b';
    private static Color buttonColorOKOver = new Color32( 204, 219, 41, 255 );// '#ccdb29';
    private static Color buttonColorOKOn = new Color32( 120, 165, 64, 255 );// '#78a540';
	private static Color buttonTextColor = new Color32( 254, 252, 226, 255 ); // '#fefce2';
    private static Color buttonTextColorOver = new Color32( 251, 223, 164, 255 ); // '#fbdfa4';
    private static Color buttonTextColorOn = new Color32( 253, 188, 50, 255 ); // '#fdbc32';

    /// <summary>
    /// Upper limit on the blocker's opacity, enforced by OverrideBlockerColor.
    /// </summary>
    protected static Color blockerColor = new Color( 0, 0, 0, 0.8627451f );

    /// <summary>
    /// Counts popup components under both roots. GetComponentsInChildren without includeInactive
    /// skips inactive objects, so only active popups count, whatever their boxIsOpen value.
    /// </summary>
    public static bool AnyPopupsOpen()
    {
        int popupsOpen = 0;
        if (PopupParent != null)
        {
            oobUIPopup[] instances = PopupParent.transform.GetComponentsInChildren<oobUIPopup>();
            if (instances != null)
                popupsOpen += instances.Length;
        }
        if (PopupParentDestroyOnLoad != null)
        {
            oobUIPopup[] instances = PopupParentDestroyOnLoad.transform.GetComponentsInChildren<oobUIPopup>();
            if (instances != null)
                popupsOpen += instances.Length;
        }
        return (popupsOpen > 0);
    }
    
    /// <summary>
    /// Passes true so inactive popups are found too. Destroy takes effect at the end of the frame,
    /// and it skips the dismiss transition, so no onDismissDelegate is called.
    /// </summary>
    public static void DestroyAllPopups()
    {
        if (PopupParent != null)
        {
            oobUIPopup[] instances = PopupParent.transform.GetComponentsInChildren<oobUIPopup>(true);
            foreach (oobUIPopup instance in instances)
            {
                // The log names the popup by its title text when a title was cached, otherwise by
                // its GameObject name.
                MonoBehaviour.print("CloseAllPopups: Destroying " + (instance.title != null ? instance.title.Text : instance.gameObject.name));
                Destroy(instance.gameObject);
            }
        }
        if (PopupParentDestroyOnLoad != null)
        {
            oobUIPopup[] instances = PopupParentDestroyOnLoad.transform.GetComponentsInChildren<oobUIPopup>(true);
            foreach (oobUIPopup instance in instances)
            {
                MonoBehaviour.print("CloseAllPopups: Destroying " + (instance.title != null ? instance.title.Text : instance.gameObject.name));
                Destroy(instance.gameObject);
            }
        }
    }
    
	
	/// <summary>
	/// Guards CacheComponents so the calls from Awake and SetupComponents register click handlers
	/// only once.
	/// </summary>
	protected bool cachedComponents = false;
	
	/// <summary>
	/// Title, message, the two buttons and the continue button are searched for only while still
	/// null, so values already held are kept. The blocker and the two foreground buttons are looked
	/// up again on every uncached run. Each button and its foreground layer share one click
	/// handler.
	/// </summary>
	protected virtual void CacheComponents()
	{
		
		if (cachedComponents) // If we have already cached our components, no need to do so again!
			return;
		
		
		if (title == null) title = OOB.FindComponent<SpriteText>(gameObject, "title");
		
		if (message == null) message = OOB.FindComponent<SpriteText>(gameObject, "message");
		
		blocker = OOB.FindComponent<UIButton>(gameObject, "blocker");
		
		if (button1 == null) button1 = OOB.FindComponent<UIButton>(gameObject, "button1");
		button1Foreground = OOB.FindComponent<UIButton>(gameObject, "button1_foreground");
		if(button1) button1.SetValueChangedDelegate(ButtonOneClicked);
        if (button1Foreground) button1Foreground.SetValueChangedDelegate(ButtonOneClicked);

		if (button2 == null) button2 = OOB.FindComponent<UIButton>(gameObject, "button2");
		button2Foreground = OOB.FindComponent<UIButton>(gameObject, "button2_foreground");
		if(button2) button2.SetValueChangedDelegate(ButtonTwoClicked);
        if(button2Foreground) button2Foreground.SetValueChangedDelegate(ButtonTwoClicked);
        
		if (continueButton == null) continueButton = OOB.FindComponent<UIButton>(gameObject, "continueButton");
		// The continue button uses button two's handler, so a click on it runs button2Delegate.
		if(continueButton) continueButton.SetValueChangedDelegate(ButtonTwoClicked);
		
		if(closeXButton)
			closeXButton.scriptWithMethodToInvoke = this;
		
		
		cachedComponents = true; // Finally, we set our boolean, so we will no longer run through this logic.
	}
	
	/// <summary>
	/// Caching here lets setters called right after Instantiate reach the widgets before
	/// SetupComponents runs.
	/// </summary>
	protected void Awake()
	{
		
		CacheComponents();
		
		boxIsOpen = false;
        
        SetDestroyOnLoad(destroyOnLoad);
	}
	
	
	/// <summary>
	/// Only 1 and 2 are recognised; any other value does nothing.
	/// </summary>
	public void EnableDisableButton(int button, bool setEnabled)
	{
		if(button == 1)
		{
			OOB.EnableGameObjectAndChildren(button1.gameObject, setEnabled);
		}
		else if(button == 2)
		{
			OOB.EnableGameObjectAndChildren(button2.gameObject, setEnabled);
		}
	}

	
	/// <summary>
	/// Places the icon, anchored middle-left, at the title's screen position and moves the title
	/// right by xOffset. For example, a title at x=100 with xOffset 40 leaves the icon at 100 and
	/// the text at 140. An icon under another parent is moved beside the title and repositioned
	/// relative to the title's parent.
	/// </summary>
	public void SetTitleIcon(UIButton titleIcon, int xOffset)
	{
		if(titleIcon)
		{
			this.titleIcon = titleIcon;
			titleXOffset = xOffset;
			
			titleIcon.anchor = SpriteRoot.ANCHOR_METHOD.MIDDLE_LEFT;
			titleIcon.GetComponent<EZScreenPlacement>().PositionOnScreen( title.GetComponent<EZScreenPlacement>().screenPos );
			
			Vector3 pos = title.GetComponent<EZScreenPlacement>().screenPos;
			pos.x += titleXOffset;
			title.GetComponent<EZScreenPlacement>().PositionOnScreen(pos);
			
			OOB.EnableGameObjectAndChildren(titleIcon.gameObject, true);
			
			if(titleIcon.transform.parent != title.transform.parent)
			{
				titleIcon.transform.parent = title.transform.parent;
				titleIcon.GetComponent<EZScreenPlacement>().relativeObject = title.transform.parent;
				titleIcon.GetComponent<EZScreenPlacement>().relativeTo.horizontal = EZScreenPlacement.HORIZONTAL_ALIGN.OBJECT;
				titleIcon.GetComponent<EZScreenPlacement>().relativeTo.vertical = EZScreenPlacement.VERTICAL_ALIGN.OBJECT;
				titleIcon.GetComponent<EZScreenPlacement>().PositionOnScreen();
			}
		}
	}

	/// <summary>
	/// The icon takes the message's original position and the text moves by the offset. For
	/// example, message at (0,50,0) with offset (30,0,0) puts the text at (30,50,0) and the icon at
	/// (0,50,0). Placement comes after reparenting so it uses the new relative object.
	/// </summary>
	public void SetTextIcon(UIButton icon, Vector3 textPositionOffset)
	{
		if(icon)
		{
			messageIcon = icon;
			
			Vector3 textPos = message.GetComponent<EZScreenPlacement>().screenPos;
			Vector3 imageOffset = textPos;
			textPos += textPositionOffset;
			
			message.GetComponent<EZScreenPlacement>().PositionOnScreen(textPos);
			
			OOB.EnableGameObjectAndChildren(messageIcon.gameObject, true);
			
			Transform newParent = message.transform.parent;
			if(messageIcon.transform.parent != newParent)
			{
				messageIcon.transform.parent = newParent;
				messageIcon.GetComponent<EZScreenPlacement>().relativeObject = title.transform.parent;
				messageIcon.GetComponent<EZScreenPlacement>().relativeTo.horizontal = EZScreenPlacement.HORIZONTAL_ALIGN.OBJECT;
				messageIcon.GetComponent<EZScreenPlacement>().relativeTo.vertical = EZScreenPlacement.VERTICAL_ALIGN.OBJECT;
			}
			
			messageIcon.GetComponent<EZScreenPlacement>().PositionOnScreen( imageOffset );			
		}
	}

	/// <summary>
	/// Main opening step. It ensures a UIManager exists using the oobUICamera camera (null when
	/// there is no instance), assigns that camera to all children, and toggles buttons for the
	/// chosen layout. It then optionally starts the "Bring In Forward" transition, stretches the
	/// blocker and marks the box open. Button colours are reset at the end, so colour setters must
	/// be called afterwards.
	/// </summary>
	public void SetupComponents(BUTTON_CONFIG buttonConfig, bool startBringInTrans = true)
	{
		CacheComponents();
		
		oobUICamera oobUICam = oobUICamera.Instance;
		Camera camera = (oobUICam != null ? oobUICam.GetComponent<Camera>() : (Camera)null);
		
		if (!UIManager.Exists())
	        oobUIManager.Load( camera );
		
		OOB.SetCameraToAllChildren(gameObject, camera);
		
		
		switch(buttonConfig)
		{
			case BUTTON_CONFIG.X_BUTTON:
				if(button1)
					OOB.EnableGameObjectAndChildren(button1.gameObject, false);
				if(button2) 
					OOB.EnableGameObjectAndChildren(button2.gameObject, false);
				if(continueButton)
					OOB.EnableGameObjectAndChildren(continueButton.gameObject, false);
				if(closeXButton)
					OOB.EnableGameObjectAndChildren(closeXButton.gameObject, true);
				break;

			case BUTTON_CONFIG.NO_BUTTONS:
				if(button1) 
					OOB.EnableGameObjectAndChildren(button1.gameObject, false);
				if(button2) 
					OOB.EnableGameObjectAndChildren(button2.gameObject, false);
				if(continueButton)
					OOB.EnableGameObjectAndChildren(continueButton.gameObject, false);
				if(closeXButton)
					OOB.EnableGameObjectAndChildren(closeXButton.gameObject, false);
				break;

			// A continue button, when present, is shown in place of button one.
			case BUTTON_CONFIG.ONE_BUTTON:
				if(button2) 
					OOB.EnableGameObjectAndChildren(button2.gameObject, false);
				if(continueButton)
				{
					OOB.EnableGameObjectAndChildren(continueButton.gameObject, true);
					if(button1)
						OOB.EnableGameObjectAndChildren(button1.gameObject, false);
				}
				else
				{
					if(button1) 
						OOB.EnableGameObjectAndChildren(button1.gameObject, true);
				}
				if(closeXButton)
					OOB.EnableGameObjectAndChildren(closeXButton.gameObject, false);
				break;
			// Leaves the close-X button in whatever state it already had.
			case BUTTON_CONFIG.TWO_BUTTONS:
				OOB.EnableGameObjectAndChildren(button1.gameObject, true);
				OOB.EnableGameObjectAndChildren(button2.gameObject, true);
				if(continueButton)
					OOB.EnableGameObjectAndChildren(continueButton.gameObject, false);
				break;
		}
		
		OOB.SetCameraToAllChildren(gameObject, camera);
		
		if (startBringInTrans)
		{
			UIPanel panel = GetComponent<UIPanel>();
	        panel.StartTransition("Bring In Forward");
		}

		if (blocker != null)
		{
			// Scales the blocker by the screen's pixel size, so a 1280x720 screen gives
			// (1280,720,1).
			blocker.transform.localScale = new Vector3( Screen.width, Screen.height, 1 );
		}

        boxIsOpen = true;
		
		// Button one always starts with OK colours and button two with Cancel colours.
		SetButton1Colors_OK();
		SetButton2Colors_Cancel();
		SetButtonTextColors(button1);
		SetButtonTextColors(button2);
		SetButtonTextColors(continueButton);
	}


	/// <summary>
	/// Plays the bring-in only when the title carries its own UIPanel.
	/// </summary>
	public void AnimateTitle()
	{
		if(title)
		{
			UIPanel panel = title.GetComponent<UIPanel>();
			if(panel)
			{
				panel.BringIn();
			}
		}
	}

    public void SetTextBaseColor(Color baseColor)
    {
        message.Color = baseColor;
    }
	
	public void SetText(string msg)
	{
		message.TextRaw = msg;
	}

    public void SetTextFromKey(string stringKey)
    {
		message.TextRaw = Language.Get(stringKey);
    }

	/// <summary>
	/// Does nothing when no "title" child was found.
	/// </summary>
	public void SetTitle(string title)
	{
		if(this.title)
		{
			this.title.TextRaw = title;
		}
	}		

	public void SetTitleFromKey(string stringKey)
	{
		if(this.title)
		{
			title.TextRaw = Language.Get(stringKey);
		}
	}		

	public void SetButton1Action(PopupButtonDelegate method)
	{
		button1Delegate = method;
	}
	
	/// <summary>
	/// Changing the label reapplies the text colour watcher.
	/// </summary>
	public void SetButton1Label(string label)
	{
		if(button1)
		{
			button1.TextRaw = label;
			SetButtonTextColors(button1);
		}
	}

	public void SetButton1LabelFromKey(string stringKey)
	{
		if(button1)
		{
			button1.TextRaw = Language.Get(stringKey);
			SetButtonTextColors(button1);
		}
	}

	/// <summary>
	/// Reuses an existing ButtonStateWatcher or adds one, so repeated calls only change colours and
	/// never stack components.
	/// </summary>
	public void SetButton1Colors_OK()
	{
		if(button1 == null)
			return;
	    
	    ButtonStateWatcher watcher = button1.GetComponent<ButtonStateWatcher>();
	    if(watcher == null)
	    {
	        watcher = button1.gameObject.AddComponent<ButtonStateWatcher>();
	        watcher.watchedButton = button1;
	    }
	    watcher.normalColor   = buttonColorOK;
	    watcher.overColor     = buttonColorOKOver;
	    watcher.activeColor   = buttonColorOKOn;
	}

	/// <summary>
	/// Static so other UI code can give any button the cancel palette.
	/// </summary>
	public static void ApplyCancelColorsToButton(UIButton button)
	{
		if(button == null)
			return;
	    
	    ButtonStateWatcher watcher = button.GetComponent<ButtonStateWatcher>();
	    if(watcher == null)
	    {
	        watcher = button.gameObject.AddComponent<ButtonStateWatcher>();
	        watcher.watchedButton = button;
	    }
	    watcher.normalColor   = buttonColorCancel;
	    watcher.overColor     = buttonColorCancelOver;
	    watcher.activeColor   = buttonColorCancelOn;
	}

	public void SetButton1Colors_Cancel()
	{
		ApplyCancelColorsToButton(button1);
	}

	public void SetButton2Colors_Cancel()
	{
		ApplyCancelColorsToButton(button2);
	}

	/// <summary>
	/// The watcher sits on the label's GameObject but watches the parent button, so the text colour
	/// follows the button's hover and pressed state.
	/// </summary>
	protected void SetButtonTextColors(UIButton button)
	{
		if(button != null && button.spriteText != null)
		{
		    	ButtonStateWatcher watcher = button.spriteText.GetComponent<ButtonStateWatcher>();
		    	if(watcher == null)
		    	{
		        	watcher = button.spriteText.gameObject.AddComponent<ButtonStateWatcher>();
		        	watcher.watchedButton = button;
		    	}
		    	watcher.normalColor = buttonTextColor;
		    	watcher.overColor = buttonTextColorOver;
		    	watcher.activeColor = buttonTextColorOn;
		}
	}

	/// <summary>
	/// Parents the icon to button one and places it 0.01 in front of the button, or of its
	/// foreground layer when present. For example, foreground z=-1 with offset (5,0,0) gives
	/// (5,0,-1.01).
	/// </summary>
	public void SetButton1Icon(UIButton button1Icon, Vector3 screenPositionOffset, string label)
	{
		if(button1Icon)
		{
			this.button1Icon = button1Icon;
			button1Icon.anchor = SpriteRoot.ANCHOR_METHOD.TEXTURE_OFFSET;
			
			Transform newParent = button1.transform;
			if(button1Icon.transform.parent != newParent)
			{
				button1Icon.transform.parent = newParent;
				button1Icon.GetComponent<EZScreenPlacement>().relativeObject = newParent;
				button1Icon.GetComponent<EZScreenPlacement>().relativeTo.horizontal = EZScreenPlacement.HORIZONTAL_ALIGN.OBJECT;
				button1Icon.GetComponent<EZScreenPlacement>().relativeTo.vertical = EZScreenPlacement.VERTICAL_ALIGN.OBJECT;
			}
			
			OOB.EnableGameObjectAndChildren(button1Icon.gameObject, true);
			
			float depth = button1.GetComponent<EZScreenPlacement>().screenPos.z;
			if(button1Foreground != null)
			{
				depth = button1Foreground.GetComponent<EZScreenPlacement>().screenPos.z;
			}
			
			button1Icon.GetComponent<EZScreenPlacement>().PositionOnScreen( screenPositionOffset + new Vector3( 0f, 0f, depth - 0.01f ) );
			button1Icon.Text = label;
		}
	}

	
	public void SetButton2Action(PopupButtonDelegate method)
	{
		button2Delegate = method;
	}
	
	public void SetButton2Label(string label)
	{
		if(button2)
		{
			button2.TextRaw = label;
			SetButtonTextColors(button2);
		}
	}

	public void SetButton2LabelFromKey(string stringKey)
	{
		if(button2)
		{
			button2.TextRaw = Language.Get(stringKey);
			SetButtonTextColors(button2);
		}
	}

	public void SetOnDismissDelegate(PopupButtonDelegate method)
	{
		onDismissDelegate = method;
	}

	/// <summary>
	/// Unity's overloaded null check returns early once this component has been destroyed. Without
	/// a UIPanel no transition starts, so the object is only marked closed and not destroyed.
	/// </summary>
	public void CloseBox()
	{
		if(this == null)
		{
			return;
		}

		if(GetComponent<UIPanel>() != null)
		{
	        GetComponent<UIPanel>().StartTransition("Dismiss Forward");
			GetComponent<UIPanel>().AddTempTransitionDelegate(DestroyOnDismissDelegate);
		}
		boxIsOpen = false;
	}
	
	
	/// <summary>
	/// Matches the transition delegate signature. The dismiss callback runs before the object is
	/// destroyed.
	/// </summary>
	protected void DestroyOnDismissDelegate(UIPanelBase panel, EZTransition transition)
	{
		if(onDismissDelegate != null)
		{
			onDismissDelegate();
		}

		if(gameObject)
			Destroy(gameObject);
	}
	
	/// <summary>
	/// A set delegate takes precedence over the virtual fallback. closeWhenClicked then closes the
	/// popup either way.
	/// </summary>
	private void ButtonOneClicked(IUIObject caller)
	{
		if(button1Delegate != null)
		{
			button1Delegate();
		}
		else
		{
			ButtonOneClicked();
		}
		
		if(closeWhenClicked)
		{
			CloseBox();
		}
	}
	
	private void ButtonTwoClicked(IUIObject caller)
	{
		if(button2Delegate != null)
		{
			button2Delegate();
		}
		else
		{
			ButtonTwoClicked();
		}
		
		if(closeWhenClicked)
		{
			CloseBox();
		}
	}
	
    /// <summary>
    /// Default handler that subclasses override when no delegate is set.
    /// </summary>
    protected virtual void ButtonOneClicked()
    {
        // POPUP NEEDS TO BE CLOSED
        shouldCloseBox = true;
    }
    
    protected virtual void ButtonTwoClicked() 
    {
        // POPUP NEEDS TO BE CLOSED
        shouldCloseBox = true;
    }

	/// <summary>
	/// Only lowers the blocker when it is more opaque than blockerColor, so a fade below the cap is
	/// left alone. When it does apply, the whole colour, RGB included, is replaced.
	/// </summary>
	public static void OverrideBlockerColor( UIButton blocker )
	{
		if(blocker != null)
		{
            if (blocker.Color.a > blockerColor.a)
            {
                blocker.Color = blockerColor;
            }
		}
	}

	/// <summary>
	/// Sets the colour unconditionally, whatever the current opacity.
	/// </summary>
	public static void OverrideBlockerColorNoFade( UIButton blocker )
	{
		if(blocker != null)
		{
			blocker.Color = blockerColor;
		}
	}
	
    // Lateupdate so we can set color after colorFader has faded the color out
    void LateUpdate()
    {
        OverrideBlockerColor(blocker);
    }
	
	/// <summary>
	/// Shows the cost as a plain integer, so 250 becomes "250".
	/// </summary>
	public void SetResprayCost(int cost)
	{
		if(resprayCostText != null)
		{
			resprayCostText.TextRaw = cost.ToString();
		}
	}
    
    /// <summary>
    /// Creates the chosen root on first use and reparents this popup under it. Awake calls it with
    /// the inspector value, and a later call moves the popup to the other root.
    /// </summary>
    public void SetDestroyOnLoad(bool destroyOnLoad)
    {
        this.destroyOnLoad = destroyOnLoad;
        if (destroyOnLoad)
        {
            if (PopupParentDestroyOnLoad == null)
                PopupParentDestroyOnLoad = new GameObject("PopupsDestroyOnLoad");
            transform.parent = PopupParentDestroyOnLoad.transform;
        }
        else
        {
            if (PopupParent == null)
            {
                PopupParent = new GameObject("Popups");
                PopupParent.AddComponent<DontDestroyOnLoad>();
            }
            transform.parent = PopupParent.transform;
        }
    }
}
