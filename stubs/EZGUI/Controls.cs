// Stand-in for EZ GUI controls (AutoSpriteControlBase, UIButton, UIRadioBtn, UIStateToggleBtn, UIPanelTab, UIProgressBar, UISlider): keep state and values and call the game's handlers as EZ GUI does; draw nothing.
using System.Reflection;
using UnityEngine;

public class AutoSpriteControlBase : AutoSpriteBase, IUIObject
{
	public SpriteText spriteText;
	public MonoBehaviour scriptWithMethodToInvoke;
	public string methodToInvoke = "";
	public POINTER_INFO.INPUT_EVENT whenToInvoke = POINTER_INFO.INPUT_EVENT.TAP;
	public float delay;
	public bool customCollider;

	protected bool m_controlIsEnabled = true;
	protected object m_data;
	protected string m_text = "";
	protected EZInputDelegate inputDelegate;
	protected EZValueChangedDelegate changeDelegate;

	public virtual string Text
	{
		get { return spriteText != null ? spriteText.Text : m_text; }
		set
		{
			m_text = value ?? "";
			if (spriteText != null)
				spriteText.Text = m_text;
		}
	}

	public virtual string TextRaw
	{
		get { return spriteText != null ? spriteText.TextRaw : m_text; }
		set
		{
			m_text = value ?? "";
			if (spriteText != null)
				spriteText.TextRaw = m_text;
		}
	}

	public virtual bool controlIsEnabled
	{
		get { return m_controlIsEnabled; }
		set { m_controlIsEnabled = value; }
	}

	public virtual object Data
	{
		get { return m_data; }
		set { m_data = value; }
	}

	public override void Hide(bool tf)
	{
		base.Hide(tf);
		if (spriteText != null)
			spriteText.Hide(tf);
	}

	public override void SetCamera(Camera c)
	{
		base.SetCamera(c);
		if (spriteText != null)
			spriteText.SetCamera(c);
	}

	public void OverrideCustomColliderFlag(bool tf)
	{
		customCollider = tf;
	}

	public void AddInputDelegate(EZInputDelegate del)
	{
		inputDelegate += del;
	}

	public void SetValueChangedDelegate(EZValueChangedDelegate del)
	{
		changeDelegate = del;
	}

	public void AddValueChangedDelegate(EZValueChangedDelegate del)
	{
		changeDelegate += del;
	}

	// For the host and tests: a press and release over the control (PRESS, then TAP), as a click does.
	// Returns false (and does nothing) when the control would get no input: disabled, hidden or inactive.
	public bool Press()
	{
		if (!m_controlIsEnabled || IsHidden() || !enabled || !gameObject.activeInHierarchy)
			return false;
		SendInput(POINTER_INFO.INPUT_EVENT.PRESS);
		SendInput(POINTER_INFO.INPUT_EVENT.TAP);
		return true;
	}

	// For the host and tests: one pointer event on this control, as UIManager would deliver it.
	public void SendInput(POINTER_INFO.INPUT_EVENT evt)
	{
		POINTER_INFO ptr = new POINTER_INFO();
		ptr.evt = evt;
		ptr.targetObj = this;
		ptr.camera = renderCamera;
		ptr.active = evt == POINTER_INFO.INPUT_EVENT.PRESS || evt == POINTER_INFO.INPUT_EVENT.DRAG;
		ptr.isTap = evt == POINTER_INFO.INPUT_EVENT.TAP;
		OnInput(ptr);
	}

	public virtual void OnInput(ref POINTER_INFO ptr)
	{
		OnInput(ptr);
	}

	public virtual void OnInput(POINTER_INFO ptr)
	{
		if (!m_controlIsEnabled || IsHidden())
			return;
		if (inputDelegate != null)
			inputDelegate(ref ptr);
		if (ptr.evt == whenToInvoke)
			Activated();
	}

	// What the control does when its invoke event comes (a tap by default).
	protected virtual void Activated()
	{
		InvokeMethod();
		ValueChanged();
	}

	protected void ValueChanged()
	{
		if (changeDelegate != null)
			changeDelegate(this);
	}

	protected void InvokeMethod()
	{
		if (scriptWithMethodToInvoke == null || string.IsNullOrEmpty(methodToInvoke))
			return;
		if (delay > 0f)
		{
			scriptWithMethodToInvoke.Invoke(methodToInvoke, delay);
			return;
		}
		MethodInfo method = null;
		for (System.Type t = scriptWithMethodToInvoke.GetType(); t != null && method == null; t = t.BaseType)
			method = t.GetMethod(methodToInvoke, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, System.Type.EmptyTypes, null);
		if (method != null)
		{
			try
			{
				method.Invoke(scriptWithMethodToInvoke, null);
			}
			catch (TargetInvocationException e)
			{
				throw e.InnerException ?? e;
			}
		}
		else
			scriptWithMethodToInvoke.SendMessage(methodToInvoke, SendMessageOptions.DontRequireReceiver);
	}
}

public class UIButton : AutoSpriteControlBase
{
	public AudioSource soundOnOver;
	public AudioSource soundOnClick;

	public enum CONTROL_STATE
	{
		NORMAL,
		OVER,
		ACTIVE,
		DISABLED,
		HIDDEN,
		HIGHLIGHTED,
		ACTIVE_PRESSED
	}

	protected CONTROL_STATE m_ctrlState = CONTROL_STATE.NORMAL;

	public CONTROL_STATE controlState
	{
		get { return m_ctrlState; }
	}

	public override bool controlIsEnabled
	{
		get { return m_controlIsEnabled; }
		set
		{
			m_controlIsEnabled = value;
			if (!value)
				SetControlState(CONTROL_STATE.DISABLED);
			else if (m_ctrlState == CONTROL_STATE.DISABLED)
				SetControlState(CONTROL_STATE.NORMAL);
		}
	}

	public void SetControlState(CONTROL_STATE s)
	{
		SetControlState(s, false);
	}

	/// <summary>
	/// Only stores the state and the enabled flag. suppressTransitions is ignored, and no sprite or
	/// transition changes. In EZ GUI, each control state shows its own animation and can run
	/// transitions.
	/// </summary>
	public virtual void SetControlState(CONTROL_STATE s, bool suppressTransitions)
	{
		m_ctrlState = s;
		m_controlIsEnabled = s != CONTROL_STATE.DISABLED;
	}

	/// <summary>
	/// No sound plays on hover or click here. soundOnOver and soundOnClick are never used, unlike
	/// EZ GUI's UIButton.
	/// </summary>
	public override void OnInput(POINTER_INFO ptr)
	{
		if (!m_controlIsEnabled || IsHidden())
			return;
		switch (ptr.evt)
		{
			case POINTER_INFO.INPUT_EVENT.PRESS:
			case POINTER_INFO.INPUT_EVENT.DRAG:
				SetControlState(CONTROL_STATE.ACTIVE);
				break;
			case POINTER_INFO.INPUT_EVENT.MOVE:
			case POINTER_INFO.INPUT_EVENT.RELEASE:
			case POINTER_INFO.INPUT_EVENT.TAP:
				SetControlState(CONTROL_STATE.OVER);
				break;
			case POINTER_INFO.INPUT_EVENT.MOVE_OFF:
			case POINTER_INFO.INPUT_EVENT.RELEASE_OFF:
				SetControlState(CONTROL_STATE.NORMAL);
				break;
		}
		base.OnInput(ptr);
	}
}

public class UIRadioBtn : AutoSpriteControlBase
{
	public int radioGroup;
	protected bool m_value;

	public virtual bool Value
	{
		get { return m_value; }
		set
		{
			bool changed = m_value != value;
			m_value = value;
			if (value && transform.parent != null)
			{
				foreach (UIRadioBtn other in transform.parent.GetComponentsInChildren<UIRadioBtn>())
					if (other != this && other.radioGroup == radioGroup && other.transform.parent == transform.parent)
						other.m_value = false;
			}
			if (changed)
				ValueChanged();
		}
	}

	protected override void Activated()
	{
		bool was = m_value;
		m_value = true;
		if (transform.parent != null)
		{
			foreach (UIRadioBtn other in transform.parent.GetComponentsInChildren<UIRadioBtn>())
				if (other != this && other.radioGroup == radioGroup && other.transform.parent == transform.parent)
					other.m_value = false;
		}
		InvokeMethod();
		if (!was)
			ValueChanged();
	}
}

public class UIPanelTab : UIRadioBtn
{
	public UIPanelBase panel;

	public override bool Value
	{
		get { return base.Value; }
		set
		{
			base.Value = value;
			if (value && panel != null)
				panel.BringIn();
		}
	}

	protected override void Activated()
	{
		base.Activated();
		if (panel != null)
			panel.BringIn();
	}
}

public class UIStateToggleBtn : AutoSpriteControlBase
{
	public int stateCount = 2;
	protected int m_stateNum;

	public int StateNum
	{
		get { return m_stateNum; }
	}

	/// <summary>
	/// Stores s as given and shows nothing for it. In EZ GUI, the toggle state also selects the
	/// state's sprite animation.
	/// </summary>
	public void SetToggleState(int s)
	{
		m_stateNum = s;
	}

	/// <summary>
	/// Cycles through states, for example stateCount 3 goes 0, 1, 2, 0. A tap from state 2 gives (2
	/// + 1) % 3 = 0.
	/// </summary>
	protected override void Activated()
	{
		m_stateNum = stateCount > 0 ? (m_stateNum + 1) % stateCount : 0;
		InvokeMethod();
		ValueChanged();
	}
}

public class UIProgressBar : AutoSpriteControlBase
{
	protected float m_value;
	protected int m_type;

	public float Value
	{
		get { return m_value; }
		set
		{
			float v = Mathf.Clamp01(value);
			bool changed = v != m_value;
			m_value = v;
			if (changed)
				ValueChanged();
		}
	}

	public void SetType(int type)
	{
		m_type = type;
	}
}

public class UISlider : AutoSpriteControlBase
{
	protected float m_value;

	public float Value
	{
		get { return m_value; }
		set
		{
			float v = Mathf.Clamp01(value);
			bool changed = v != m_value;
			m_value = v;
			if (changed)
			{
				InvokeMethod();
				ValueChanged();
			}
		}
	}

	/// <summary>
	/// Input never moves this slider. Only setting Value changes it and calls the handlers. In EZ
	/// GUI, dragging the knob sets the value.
	/// </summary>
	protected override void Activated()
	{
	}
}
