/*
 * Shows short text messages on a fixed pool of HUD panels that stack upward as new ones arrive.
 * Awake creates the lists and registers the instance, FillInPanels then wraps each UIPanel found
 * under the HUD message area in a DisplayMessage and puts it in freeMsg, so it must run before any
 * push. PushOnMessage moves one message from freeMsg to usedMsg and raises every shown message one
 * level, each level placing it higher on screen. UpdateMessageTimers returns messages whose
 * countdown ran out or that reached the top level to freeMsg and dismisses their panels.
 */
using UnityEngine;
using System.Collections.Generic;


/// <summary>
/// Pairs one HUD panel with its text plus a display level and a countdown in seconds; level -1
/// means not yet shown, and 0 to 3 are rising stack slots.
/// </summary>
public class DisplayMessage
{
	public GameObject go;
    public UIPanel panel;
    public SpriteText txt;      
    public int level;    
	public float timer;
	
	public DisplayMessage()
	{
		// This object and its SpriteText are replaced by FillInPanels, which overwrites txt and
		// sets panel to the HUD ones.
		go = new GameObject("DisplayMessage");                
        txt = go.AddComponent<SpriteText>();
		timer = 0;
        level = 0;
	}
    
}

public class oobUIMessageQueue : MonoBehaviour {

    public enum MessageImageType
    {        
        UI_MESSAGE_PORTAL,
        UI_MESSAGE_ROCKET,
        UI_MESSAGE_TIMEBOMB,
        UI_MESSAGE_FLAMETHROWER,
        UI_MESSAGE_RAILGUN,
        UI_MESSAGE_NONE
    };
	
	
    public enum DisplayMessagePriority
	{
		DISPLAY_MESSAGE_PRIORITY_TOP,
		DISPLAY_MESSAGE_PRIORITY_HIGH,
		DISPLAY_MESSAGE_PRIORITY_MID,
		DISPLAY_MESSAGE_PRIORITY_LOW,
		DISPLAY_MESSAGE_PRIORITY_NONE
	}
	
	public enum eLogMessage
	{
			NO,
			YES
	}

	public float pixelsToMoveText = 15;
	
	/// <summary>
	/// Sizes the panel and text arrays, so the MsgPanels object may hold at most five UIPanel
	/// components, its own included, or FillInPanels indexes past the end.
	/// </summary>
	private const int NUMBER_OF_MESSAGES = 5;
	private const float DISPLAY_DURATION = 5f;
	
	private UIPanel[] msgPanels = new UIPanel[NUMBER_OF_MESSAGES];
    private SpriteText[] msgText = new SpriteText[NUMBER_OF_MESSAGES];
	
	/// <summary>
	/// Pool of idle messages, taken from the front and refilled at the end.
	/// </summary>
	private List<DisplayMessage> freeMsg;
	/// <summary>
	/// Shown messages in push order, oldest first.
	/// </summary>
	private List<DisplayMessage> usedMsg;
		
	private float displayTimer = 0f;

    private oobUIMessageQueueGUI messageGUI;
	
    /// <summary>
    /// Set by Awake, so it stays null until an instance has woken and then points at the latest
    /// one.
    /// </summary>
    static oobUIMessageQueue sm_Instance = null;
    public static oobUIMessageQueue GetInstance()
    {
	    return sm_Instance;
    }
	
	protected void Awake()
    {
        sm_Instance = this;
		freeMsg = new List<DisplayMessage>(NUMBER_OF_MESSAGES);
        usedMsg = new List<DisplayMessage>(NUMBER_OF_MESSAGES);
	}	
	
	void OnStartMoving(EZAnimation anim)
	{		
		
	}
	
	
	void OnFinishedMoving(EZAnimation anim)
	{		
		
	}
	
	//for now, pop it off the first list
	void PushOnMessage( string msgText )
	{                
		// With the pool empty the text is dropped and only a log line is printed.
		if (freeMsg.Count == 0)
		{
			print("bailing out since we are out of messages");
			return;
		}
		
        DisplayMessage msg = freeMsg[0];
        freeMsg.RemoveAt(0);

        msg.txt.Text = msgText;
		msg.timer = DISPLAY_DURATION;
		//a level of -1 marks a message that is shown for the first time
		msg.level = -1;
        usedMsg.Add(msg);
		
		
		// Every push advances each shown message: a new one (-1) is brought in at level 0, and
		// levels 0, 1 and 2 move to y 75, 90 and 105 pixels. Example: after four pushes the first
		// message is at level 3 and y 105.
		foreach (DisplayMessage disMsg in usedMsg)
		{	
			
			float yPixel = 0f;
			// The tween keeps the panel's x and z and changes only y, so each panel needs an
			// EZScreenPlacement.
			EZScreenPlacement ep = disMsg.panel.gameObject.GetComponent<EZScreenPlacement>();
			if(disMsg.level == -1)
			{		
				// A new message gets no position tween, since at level 0 both animation branches
				// below are skipped.
				disMsg.panel.BringIn();
				disMsg.level = 0;
			}
			else if(disMsg.level == 0)
			{
				yPixel = 15f*5;
				disMsg.level = 1;
			}
			else if(disMsg.level == 1)
			{
				yPixel = 15f*6;
				disMsg.level = 2;
				
			}
			else if(disMsg.level == 2)
			{
				yPixel = 15f*7;
				disMsg.level = 3;
				
			}
			// A message still at level 3 keeps that level, and with yPixel left at 0 it is tweened
			// to y 0.
			if(disMsg.level == 3)
			{				
    			AnimateScreenPosition.Do(disMsg.txt.transform.parent.gameObject, EZAnimation.ANIM_MODE.To, new Vector3(ep.screenPos.x, yPixel, ep.screenPos.z), EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.Linear), 0.15f, 0.0f, new EZAnimation.CompletionDelegate(this.OnStartMoving), new EZAnimation.CompletionDelegate(this.OnFinishedMoving) );
			}
			else if(disMsg.level > 0)
			{
				AnimateScreenPosition.Do(disMsg.txt.transform.parent.gameObject, EZAnimation.ANIM_MODE.To, new Vector3(ep.screenPos.x, yPixel, ep.screenPos.z), EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.Linear), 0.15f, 0.0f, new EZAnimation.CompletionDelegate(this.OnStartMoving), null);
			}
		}
	}

	void UpdateMessageTimers()
	{
		for(int i = 0; i < usedMsg.Count; i++)
		{
			usedMsg[i].timer -= Time.deltaTime;
			// A message is freed once its 5-second countdown goes below zero or once it has
			// reached level 3.
			if(usedMsg[i].timer < 0 || usedMsg[i].level == 3)
			{
				DisplayMessage msg = usedMsg[i];
				usedMsg.RemoveAt(i);
                // A message still at level 0 is the newest, since any later push would have raised
                // it, so the icon is cleared only then.
                if (msg.level == 0)
                {
                    //sigh, we have to do this hack as well
                    SetMessageImage(MessageImageType.UI_MESSAGE_NONE);
                }
                msg.txt.transform.parent.gameObject.GetComponent<UIPanel>().Dismiss();
                freeMsg.Add(msg);
			}
		}
		
	}

    public void AddMessage(string msgText, DisplayMessagePriority level, MessageImageType imageType = MessageImageType.UI_MESSAGE_NONE, eLogMessage logIt = eLogMessage.YES)
    {
        
    }

    void SetMessageImage(MessageImageType imageType)
    {
        // The GUI is looked up once by HUD path and cached; the path must exist and be active.
        if (messageGUI == null)
        {
            GameObject toFind = GameObject.Find("oobUIHUD/BottomPanel/MsgPanels/messageBackground");
            messageGUI = toFind.GetComponent<oobUIMessageQueueGUI>();

        }

        // UI_MESSAGE_NONE keeps "null", which oobUIMessageQueueGUI.SetTexture takes as no texture
        // and hides the image.
        string textureName = "null";
        switch (imageType)
        {
            case MessageImageType.UI_MESSAGE_ROCKET:
                textureName = "UI_oob_MessageIcon_Missile";
                break;
            case MessageImageType.UI_MESSAGE_PORTAL:
                textureName = "UI_oob_MessageIcon_Portal";
                break;
            case MessageImageType.UI_MESSAGE_TIMEBOMB:
                textureName = "UI_oob_MessageIcon_TimeBomb";
                break;
            case MessageImageType.UI_MESSAGE_FLAMETHROWER:
                textureName = "UI_oob_MessageIcon_FlameThrower";
                break;
            case MessageImageType.UI_MESSAGE_RAILGUN:
                textureName = "UI_oob_MessageIcon_RailGun";
                break;
        }

        messageGUI.SetTexture(textureName);

    }
	
	
	/*no worries about what happens in partial mode because the background panel will never initially come up for partial players*/
	void FillInPanels()
	{
		// Fills only once: after the first call that finds panels, msgPanels[0] is set.
		if(msgPanels[0] == null)
		{									
            GameObject newPanel = GameObject.Find("oobUIHUD/BottomPanel/MsgPanels");
            UIPanel[] panels = newPanel.GetComponentsInChildren<UIPanel>();
            int i = 0;
            foreach (UIPanel panel in panels)
            {
                msgPanels[i] = panel;
                msgText[i] = panel.GetComponentInChildren<SpriteText>();
                i++;
            }
            
            // The pool holds exactly one DisplayMessage per panel found.
            int panelCount = i;
			for(i=0; i<panelCount; i++)
			{		
				DisplayMessage newMsg = new DisplayMessage();
                newMsg.txt = msgText[i];
                newMsg.panel = msgPanels[i];
                
				freeMsg.Add(newMsg);				
				
				print("just added a new display msg");
			}						
		}
	}
		
    void Update()
    {
		
    }
	
	public bool IsQueueEmpty()
	{
		return true;
	}
	
}
