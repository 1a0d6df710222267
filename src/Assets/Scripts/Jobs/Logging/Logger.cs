/*
 * Takes over Unity's log callback to count exceptions, asserts, errors and warnings and to keep a
 * short list of recent on-screen messages. The singleton is made lazily through Instance; Awake
 * destroys any Logger not made by CreateInstance. Log entries and AddMessage calls feed
 * AddOnScreenMessage, which merges repeats and evicts when the list is full. Update expires old
 * messages and cycles the display mode with Delete, while LoggerGUIHelper calls
 * DrawOnScreenMessages from OnGUI. Callbacks given to RegisterLogHandler receive every log after
 * the logger's own handling.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The Logger keeps track of the current status of the game, as well as allowing us to visualize that status.<br/>
/// The Logger must be created first, before anything else (other than TestFlight), since we count Debug errors/warnings in the first frame.<br/>
/// Instance will create a new Logger GameObject if one does not exist.<br/>
/// 
/// * HUD messages duration is controlled by SECONDS_TO_SHOW_MESSAGE<br/>
/// * The amount of time a new message is in "flash" mode (versus steady color) is controlled by SECONDS_TO_FLASH_NEW_MESSAGE<br/>
/// </summary>
public class Logger : MonoBehaviour 
{
	
	/// <summary>
	/// Messages older than this are removed in Update and skipped when drawing.
	/// </summary>
	private const float SECONDS_TO_SHOW_MESSAGE = 10f;
	/// <summary>
	/// A message or counter is drawn in the flashing style while its timestamp is no older than
	/// this.
	/// </summary>
	private const float SECONDS_TO_FLASH_NEW_MESSAGE = 2f;
	/// <summary>
	/// A Delete press only advances the mode when it comes within this window of the previous
	/// press; otherwise it just shows the current mode again.
	/// </summary>
	private const float SECONDS_TO_SHOW_GUI_MODE = 5f;
	/// <summary>
	/// Used as the list's starting capacity; AddOnScreenMessage treats Count == Capacity as full
	/// and removes one entry before adding, so the list never grows past 15.
	/// </summary>
	private const int MAX_MESSAGES = 15;
	
	/// <summary>
	/// Delete cycles OFF, FULL, NO_COUNTERS, then back to OFF; OFF draws only the mode banner,
	/// NO_COUNTERS hides the warning, error and assert counts but still shows exceptions and
	/// messages.
	/// </summary>
	public enum eDebugGuiMode
	{ OFF, FULL, NO_COUNTERS }
	public eDebugGuiMode debugGuiMode = eDebugGuiMode.NO_COUNTERS;
	private int eDebugGuiMode_MinValue = 0;
	/// <summary>
	/// These bounds must match the enum's integer values; a new mode needs this raised.
	/// </summary>
	private int eDebugGuiMode_MaxValue = 2;
	
	/// <summary>
	/// True only while CreateInstance runs, because AddComponent calls Awake before it returns and
	/// Awake uses this flag to reject any other Logger.
	/// </summary>
	private static bool creatingInstance;
	private static Logger _instance;
	
	public static Logger Instance
	{
		get
		{
			if(_instance == null)
			{
				CreateInstance();
			}
			
			return _instance;
		}
	}
	
	private static void CreateInstance()
	{
		// The flag must be set before AddComponent, or the new Logger's Awake would destroy it.
		creatingInstance = true;
		GameObject gameObject = new GameObject("Logger");
		_instance = gameObject.AddComponent<Logger>();
		creatingInstance = false;	
	}
	
	public int ErrorCount{ get; protected set; }
	
	public int ExceptionCount{ get; protected set; }

	public int WarningCount{ get; protected set; }
	
	public int AssertCount{ get; protected set; }
	
	protected float lastErrorTimestamp;
	protected float lastExceptionTimestamp;
	protected float lastWarningTimestamp;
	protected float lastAssertTimestamp;
	protected float guiModeChangeTimestamp;
	/// <summary>
	/// Set in Awake for non-debug builds; then the object is deactivated, no GUI helper is added,
	/// and both message methods return early, though the log callback is still registered and
	/// counts still rise.
	/// </summary>
	protected bool disableScreenLogging;
	
	protected List<Logger_Message> messages = new List<Logger_Message>(MAX_MESSAGES);
	/// <summary>
	/// Invoked in registration order after the switch in LogHandler.
	/// </summary>
	protected List<Application.LogCallback> externalLogHandlers = new List<Application.LogCallback>();
	
	private GUIStyle normalGuiLabelStyle = null;
	private GUIStyle topPriorityGuiLabelStyle = null;
	private GUIStyle flashingGuiLabelStyle = null;
	private GUIStyle dropShadowLabelStyle = null;
	
	public float debugGUIStartY = 80.5f;
	/// <summary>
	/// Height of one text row in pixels; a multi-line message gets this times its line count.
	/// </summary>
	private float lineHeight = 20f;
	
	//given the bright background color in the garage, black text is better for debugging there.
	private Color garageColor = new Color(0f, 0f, 0f, 1f);
	private Color inRaceColor = new Color(1f, 1f, 1f, 1f);

	private Color topPriorityColor = new Color(1f, 0f, 0f, 1f);
	
	private Color flashColorA = new Color(1f, 0f, 0f, 1f);
	private Color flashColorB = new Color(1f, 1f, 1f, 1f);
	
	private Color dropShadowColor = new Color(0f, 0f, 0f, 1f);
	
	private Rect debugGuiLabelRect;
	
	void Awake()
	{
		if(!creatingInstance)
		{
			MonoBehaviour.print("Logger must be created by CreateInstance! This one is not. Will be destroyed.");
			DestroyImmediate(this.gameObject);
			return;
		}
		
		this.gameObject.AddComponent<DontDestroyOnLoad>();
		
		if(!Debug.isDebugBuild)
		{
			MonoBehaviour.print("This is not a debug build, on screen logging is disabled.");
			disableScreenLogging = true;
		}
		
		if(disableScreenLogging)
			this.gameObject.SetActiveRecursively(false);
		
		// Unity holds only one callback set this way, so other code that wants logs must go
		// through RegisterLogHandler.
		Application.RegisterLogCallback(this.LogHandler);
		AddTestFlightMessage("CarnageRacing: Logger started");
	}
	
	// Use this for initialization
	void Start() 
	{
		if(!disableScreenLogging)
		{
			// The helper's OnGUI is what calls DrawOnScreenMessages each GUI event.
			LoggerGUIHelper guiHelper = this.gameObject.AddComponent<LoggerGUIHelper>();
			guiHelper.loggerInst = this;
		}
	}
	
	void Update()
	{
		if(Input.GetKeyDown(KeyCode.Delete))
		{
			// Example: last change at 97 s and Delete at 100 s advances the mode; Delete at 110 s
			// only restarts the five-second banner.
			if( (Time.time - guiModeChangeTimestamp) <= SECONDS_TO_SHOW_GUI_MODE)
			{
			
				int nextMode = (int) debugGuiMode;
				nextMode++;
				
				// Example: NO_COUNTERS is 2, plus one gives 3, which wraps to OFF.
				if(nextMode > eDebugGuiMode_MaxValue)
					nextMode = eDebugGuiMode_MinValue;
			
				debugGuiMode = (eDebugGuiMode) nextMode;
			
				MonoBehaviour.print("Set Logger display to "+debugGuiMode);
			}

			guiModeChangeTimestamp = Time.time;
		}
		
		if(Input.GetKeyDown(KeyCode.Z))
		{
			SpriteFont.PrintAllUnsupportedChars();
			Language.PrintAllMissingStrings();
		}
		
		// Walks backwards so RemoveAt does not shift entries that have not been checked yet.
		for(int i = messages.Count-1; i >= 0; i--)
		{
			float duration = Time.time - messages[i].timestamp;
			if(duration > SECONDS_TO_SHOW_MESSAGE)
				messages.RemoveAt(i);
		}
	}
	
	/// <summary>
	/// Given a string that is stack of an exception,
	/// return a string that strips out the second half of the stack.
	/// </summary>
	private string FormatException(string logString, string stackTrace)
	{
		// Splitting on newlines and '(' separates each frame's method name from its argument and
		// location text; pieces ending in ')' or ') ' are dropped. Example: "A.B ()  (at
		// x.cs:5)\nC.D (int n)" keeps "A.B " and "C.D ".
		char[] delimiterChars = { '\n', '(' };
		
		string[] strings = stackTrace.Split(delimiterChars,System.StringSplitOptions.RemoveEmptyEntries);
		
		string result = "Exception:"+logString;
		int linesPrinted = 0;
		
		foreach(string text in strings)
		{
			if(!text.EndsWith(")") && !text.EndsWith(") "))
			{
				result+="\n   ";
				result+=text;
				
				// Stops after the third kept line, so at most three frames are appended.
				if(++linesPrinted > 2) 
					return result;
			}
		}
		
		return result;
	}
	
	private void LogHandler(string logString, string stackTrace, LogType type)
	{
		switch(type) 
		{
		case LogType.Exception:
			ExceptionCount++;
			AddOnScreenMessage( FormatException(logString,stackTrace), Logger_Message.ePriority.TOP);
			// create the testflight message only if a small number of exceptions
			// at some point, we got 65000 messages in TestFlight
			if(ExceptionCount < 10) AddTestFlightMessage(FormatException(logString,stackTrace));
			break;
		case LogType.Assert:
			AssertCount++;
			AddOnScreenMessage("Assert:"+logString, Logger_Message.ePriority.HIGH);
			if(AssertCount < 10) AddTestFlightMessage("Assert:"+logString);
			break;
		case LogType.Error:
			
			//debug statement FAILMARK, always prints
			if (logString.Contains("FAILMARK"))
				break;
						
			ErrorCount++;
			AddOnScreenMessage("Error:"+logString, Logger_Message.ePriority.MEDIUM);
			AddTestFlightMessage("Error:"+logString);
			break;
		case LogType.Warning:
			WarningCount++;
			AddOnScreenMessage("Warning:"+logString, Logger_Message.ePriority.LOW);
			AddTestFlightMessage("Warning:"+logString);
			break;
		case LogType.Log:
			break;
		}
		
		// Every log type, plain Log included, is forwarded here.
		foreach(Application.LogCallback func in externalLogHandlers)
		{
			func(logString,stackTrace,type);
		}
	}
	
	/// <summary>
	/// Additional handlers forward the call to the log handler wrapped by this class.
	/// </summary>
	/// <param name="handler"></param>
	public void RegisterLogHandler(Application.LogCallback handler)
	{
		// A duplicate registration is ignored, so one handler is not called twice per log.
		if(!externalLogHandlers.Contains(handler))
			externalLogHandlers.Add(handler);
	}
	
	public void UnregisterLogHandler(Application.LogCallback handler)
	{
		externalLogHandlers.Remove(handler);
	}
	
	/// <summary>
	/// Prints the message and adds it to the on screen messages.
	/// </summary>
	/// <param name='message'>
	/// Message.
	/// </param>
	public static void AddMessage(string message, Logger_Message.ePriority priority = Logger_Message.ePriority.MEDIUM, Logger_Message.eRemoteLog remoteLog = Logger_Message.eRemoteLog.NO)
	{
		// Reading Instance creates the Logger when missing, so the first AddMessage can bring it
		// into being.
		if(Instance)
		{
			MonoBehaviour.print(Time.frameCount.ToString()+" SYSTIME: "+Time.realtimeSinceStartup+" "+message);
			Instance.AddOnScreenMessage(message, priority);
		}
	}
	
	public static void AddMessage(string message, Logger_Message.eRemoteLog remoteLog)
	{
		AddMessage(message, Logger_Message.ePriority.MEDIUM, remoteLog);	
	}
	
	public static void AddTestFlightMessage(string message)
	{
	}

	public static void StopHere(string message)
	{ }
	
	protected void AddOnScreenMessage(string message, Logger_Message.ePriority priority)
	{
		if(disableScreenLogging)	
			return;

		// Looks for an entry with the same priority and the same text; its count plus one is
		// carried into the new entry.
		int indexOfSimilarPriority = -1;
		int numCopies = 1;
		
		for (int i = 0; i < messages.Count; i++)
		{
			if (messages[i].priority == priority)
			{
				if (messages[i].message == message)
				{
					indexOfSimilarPriority = i;
					numCopies = messages[i].count + 1;
					break;
				}
			}
		}
		
		// When the list is full and no repeat was found, the entry with the smallest ePriority
		// integer is chosen, the first one on ties.
		if (messages.Count == messages.Capacity && indexOfSimilarPriority < 0)
		{
			indexOfSimilarPriority = 0;
			
			for(int i=1; i < messages.Count; i++)
			{
				if((int)messages[i].priority < (int)messages[indexOfSimilarPriority].priority)
					indexOfSimilarPriority = i;
			}
		}
		
		if(indexOfSimilarPriority >= 0)
		{
			// A new message whose priority integer is below the chosen entry's is dropped. For a
			// repeat the values are equal, so the old copy is removed and re-added at the end,
			// restarting its timer; three identical warnings within ten seconds show as one row
			// with "(3)".
			if((int)priority < (int)messages[indexOfSimilarPriority].priority)
				return;
			else
				messages.RemoveAt(indexOfSimilarPriority);
		}
		
		Logger_Message newMessage;
		newMessage.message = message;
		newMessage.priority = priority;
		newMessage.timestamp = Time.time;
		newMessage.count = numCopies;
		newMessage.numLines = 1;
		
		// numLines is one plus the newline count; an exception with three frames has 4 lines and
		// an 80-pixel row.
		foreach(char c in message)
		{
			if(c == '\n')
				newMessage.numLines++;
		}
		
		messages.Add(newMessage);
	}
	
	public void DrawOnScreenMessages()
	{
		if(disableScreenLogging)	
			return;
		
		// Pass 0 draws every row in the shadow color at x 0; pass 1 draws the colored text over it
		// one pixel right and down.
		for (int pass = 0; pass < 2; pass++)
		{
			debugGuiLabelRect.width = Screen.width;
			debugGuiLabelRect.height = lineHeight;
			debugGuiLabelRect.x = pass;
			debugGuiLabelRect.y = debugGUIStartY + pass;
			
			// Styles are copied from GUI.skin here, on the OnGUI path, and built only on the first
			// call.
			if (normalGuiLabelStyle == null)
			{
				// Only need to do this instantiation once.
				normalGuiLabelStyle = new GUIStyle(GUI.skin.label);
				normalGuiLabelStyle.alignment = TextAnchor.UpperLeft;
				
				topPriorityGuiLabelStyle = new GUIStyle(GUI.skin.label);
				topPriorityGuiLabelStyle.alignment = TextAnchor.UpperLeft;
				topPriorityGuiLabelStyle.normal.textColor = topPriorityColor;
				
				flashingGuiLabelStyle = new GUIStyle(GUI.skin.label);
				flashingGuiLabelStyle.alignment = TextAnchor.UpperLeft;
				
				dropShadowLabelStyle = new GUIStyle(GUI.skin.label);
				dropShadowLabelStyle.alignment = TextAnchor.UpperLeft;
			}
			
			
			bool isRacing = GameObject.Find("Race") != null;
			
			// White text when a "Race" object exists, black otherwise.
			normalGuiLabelStyle.normal.textColor = (isRacing)?inRaceColor:garageColor;
			dropShadowLabelStyle.normal.textColor = dropShadowColor;
			
			//flash between 0 and 1 using a sin curve...(grabbed from example in unity doc)
			float lerp = (Mathf.Sin(5f*Time.realtimeSinceStartup)+1.0f)/2.0f;
			// The sine argument 5t gives a full red-white cycle about every 1.26 seconds.
			flashingGuiLabelStyle.normal.textColor = Color.Lerp(flashColorA, flashColorB, lerp);
			
			string txt = string.Empty;
			GUIStyle style = null;
			
			// For the first 5 seconds after the mode changes, show the mode
			if( (Time.time - guiModeChangeTimestamp) <= SECONDS_TO_SHOW_GUI_MODE)
			{
				txt = "Logger Mode: "+debugGuiMode;
				style = pass == 0 ? dropShadowLabelStyle : flashingGuiLabelStyle;
				GUI.Label(debugGuiLabelRect, txt, style);
				debugGuiLabelRect.y+=debugGuiLabelRect.height;
			}
			
			if(debugGuiMode != eDebugGuiMode.OFF)
			{
				if(debugGuiMode != eDebugGuiMode.NO_COUNTERS)
				{
					if(WarningCount > 0)
					{
						txt = "Warnings="+WarningCount;
						style = pass == 0 ? dropShadowLabelStyle : (Time.time - lastWarningTimestamp) <= SECONDS_TO_FLASH_NEW_MESSAGE ? flashingGuiLabelStyle :  normalGuiLabelStyle;
						GUI.Label(debugGuiLabelRect, txt, style);
						debugGuiLabelRect.y+=debugGuiLabelRect.height;
					}
					
					if(ErrorCount > 0)
					{
						txt = "Errors="+ErrorCount;
						style = pass == 0 ? dropShadowLabelStyle : (Time.time - lastErrorTimestamp) <= SECONDS_TO_FLASH_NEW_MESSAGE ? flashingGuiLabelStyle :  normalGuiLabelStyle;
						GUI.Label(debugGuiLabelRect, txt, style);
						debugGuiLabelRect.y+=debugGuiLabelRect.height;
					}
					
					if(AssertCount > 0)
					{
						txt = "Asserts="+AssertCount;
						style = pass == 0 ? dropShadowLabelStyle : (Time.time - lastAssertTimestamp) <= SECONDS_TO_FLASH_NEW_MESSAGE ? flashingGuiLabelStyle :  normalGuiLabelStyle;
						GUI.Label(debugGuiLabelRect, txt, style);
						debugGuiLabelRect.y+=debugGuiLabelRect.height;
					}
				}

				if(ExceptionCount > 0)
				{
					txt = "Exceptions="+ExceptionCount;
					style = pass == 0 ? dropShadowLabelStyle : (Time.time - lastExceptionTimestamp) <= SECONDS_TO_FLASH_NEW_MESSAGE ? flashingGuiLabelStyle :  normalGuiLabelStyle;
					GUI.Label(debugGuiLabelRect, txt, style);
					debugGuiLabelRect.y+=debugGuiLabelRect.height;
				}

				foreach(Logger_Message message in messages)
				{
					float messageDuration = Time.time - message.timestamp;
					// Age is checked again because Update may not have pruned this frame, and
					// empty texts take no row.
					if(!string.IsNullOrEmpty(message.message) && (Time.time - message.timestamp) <= SECONDS_TO_SHOW_MESSAGE)
					{
						if( pass == 0)
							style = dropShadowLabelStyle;
						else
						{
							if(messageDuration <= SECONDS_TO_FLASH_NEW_MESSAGE)
								style = flashingGuiLabelStyle;
							else if(message.priority == Logger_Message.ePriority.TOP)
								style = topPriorityGuiLabelStyle;
							else
								style = normalGuiLabelStyle;
						}
					
						// The row grows for multi-line text and is set back to one line after
						// drawing.
						debugGuiLabelRect.height = lineHeight * message.numLines;
						
						if(message.count > 1)
							GUI.Label(debugGuiLabelRect, message.message+" ("+message.count+")", style);
						else
							GUI.Label(debugGuiLabelRect, message.message, style);
						
						debugGuiLabelRect.y+=debugGuiLabelRect.height;
						debugGuiLabelRect.height = lineHeight;
					}
				}
			}
		}
	}
}
