// Stand-in for EZ GUI panels (UIPanelBase, UIPanel, UIInteractivePanel, UIPanelManager, EZTransition, EZTransitionList): transitions show/hide the panel object and end with their callbacks on the next frame; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

public class AnimParams
{
	public Vector3 vec;
	public Vector3 vec2;
	public Color color = Color.white;
	public float floatVal;
	public bool restartOnRepeat;
}

public class EZTransition
{
	public string name;
	public AnimParams[] animParams = new AnimParams[] { new AnimParams() };
	internal bool m_running;

	public EZTransition(string transitionName)
	{
		name = transitionName;
	}

	public bool IsRunning()
	{
		return m_running;
	}

	public bool IsRunningAtAll()
	{
		return m_running;
	}

	public void End()
	{
		m_running = false;
	}
}

public class EZTransitionList
{
	public EZTransition[] list;

	public EZTransitionList(string[] names)
	{
		list = new EZTransition[names.Length];
		for (int i = 0; i < names.Length; i++)
			list[i] = new EZTransition(names[i]);
	}

	public EZTransition GetTransition(string transName)
	{
		foreach (EZTransition t in list)
			if (string.Equals(t.name, transName, System.StringComparison.OrdinalIgnoreCase))
				return t;
		return null;
	}
}

public class UIPanelBase : MonoBehaviour
{
	public delegate void TransitionCompleteDelegate(UIPanelBase panel, EZTransition transition);

	public static readonly string[] TransitionNames = { "Bring In Forward", "Bring In Back", "Dismiss Forward", "Dismiss Back" };

	public bool deactivateAllOnDismiss;
	public int index;

	protected bool m_started;
	protected EZTransitionList m_transitions;
	private UIPanelBase m_transitionsOwner;
	protected EZTransition m_prevTransition;
	protected TransitionCompleteDelegate tempTransCompleteDel;
	protected TransitionCompleteDelegate tempTransStartDel;
	protected TransitionCompleteDelegate transCompleteDel;
	private int m_transitionSerial;

	public EZTransitionList Transitions
	{
		get
		{
			// In this stub the four transitions are built here from TransitionNames, each with one
			// blank AnimParams and nothing to animate, unlike EZ GUI, where a panel's transitions
			// are set up in the Inspector.
			if (m_transitions == null || !ReferenceEquals(m_transitionsOwner, this))
			{
				m_transitions = new EZTransitionList(TransitionNames);
				m_transitionsOwner = this;
			}
			return m_transitions;
		}
	}

	public bool IsTransitioning
	{
		get { return m_prevTransition != null && m_prevTransition.m_running; }
	}

	public virtual void Start()
	{
		m_started = true;
	}

	public EZTransition GetTransition(string transName)
	{
		return Transitions.GetTransition(transName);
	}

	public EZTransition GetTransition(UIPanelManager.SHOW_MODE mode)
	{
		int i = (int)mode;
		return i < Transitions.list.Length ? Transitions.list[i] : Transitions.list[0];
	}

	public void BringIn()
	{
		StartTransition(UIPanelManager.SHOW_MODE.BringInForward);
	}

	public void Dismiss()
	{
		StartTransition(UIPanelManager.SHOW_MODE.DismissForward);
	}

	public void StartTransition(string transName)
	{
		for (int i = 0; i < TransitionNames.Length; i++)
		{
			if (string.Equals(TransitionNames[i], transName, System.StringComparison.OrdinalIgnoreCase))
			{
				StartTransition((UIPanelManager.SHOW_MODE)i);
				return;
			}
		}
		EZTransition t = GetTransition(transName);
		if (t != null)
			RunTransition(t, false);
	}

	public virtual void StartTransition(UIPanelManager.SHOW_MODE mode)
	{
		bool dismiss = mode == UIPanelManager.SHOW_MODE.DismissForward || mode == UIPanelManager.SHOW_MODE.DismissBack;
		if (!dismiss && !gameObject.activeSelf)
			gameObject.SetActiveRecursively(true);
		RunTransition(GetTransition(mode), dismiss);
	}

	private void RunTransition(EZTransition trans, bool dismiss)
	{
		if (m_prevTransition != null)
			m_prevTransition.m_running = false;
		m_prevTransition = trans;
		trans.m_running = true;
		int serial = ++m_transitionSerial;

		if (tempTransStartDel != null)
		{
			TransitionCompleteDelegate startDel = tempTransStartDel;
			tempTransStartDel = null;
			startDel(this, trans);
		}

		// Ends the transition through EZAnimator.Later without playing anything, unlike EZ GUI,
		// which ends a transition only after its animations finish.
		EZAnimator.instance.Later(this, delegate
		{
			if (serial != m_transitionSerial || !trans.m_running)
				return;
			trans.m_running = false;
			if (dismiss && deactivateAllOnDismiss)
				gameObject.SetActiveRecursively(false);
			if (transCompleteDel != null)
				transCompleteDel(this, trans);
			if (tempTransCompleteDel != null)
			{
				TransitionCompleteDelegate del = tempTransCompleteDel;
				tempTransCompleteDel = null;
				del(this, trans);
			}
		});
	}

	public void AddTempTransitionDelegate(TransitionCompleteDelegate del)
	{
		tempTransCompleteDel += del;
	}

	public void AddTempStartTransitionDelegate(TransitionCompleteDelegate del)
	{
		tempTransStartDel += del;
	}

	public void AddTransitionEndDelegate(TransitionCompleteDelegate del)
	{
		transCompleteDel += del;
	}

	public void RemoveTransitionEndDelegate(TransitionCompleteDelegate del)
	{
		transCompleteDel -= del;
	}
}

public class UIPanel : UIPanelBase
{
}

public class UIInteractivePanel : UIPanelBase, IUIObject
{
	public enum STATE
	{
		NORMAL,
		OVER
	}

	public bool draggable;
	public bool constrainDragArea;
	public Vector3 dragBoundaryMin;
	public Vector3 dragBoundaryMax;

	protected STATE m_panelState = STATE.NORMAL;
	protected bool m_controlIsEnabled = true;
	protected object m_data;
	protected EZInputDelegate inputDelegate;
	protected EZValueChangedDelegate changeDelegate;

	public STATE State
	{
		get { return m_panelState; }
	}

	public bool controlIsEnabled
	{
		get { return m_controlIsEnabled; }
		set { m_controlIsEnabled = value; }
	}

	public object Data
	{
		get { return m_data; }
		set { m_data = value; }
	}

	public void SetPanelState(STATE s)
	{
		m_panelState = s;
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

	// For the host and tests: one pointer event on this panel, as UIManager would deliver it.
	public void SendInput(POINTER_INFO.INPUT_EVENT evt)
	{
		SendInput(evt, Vector3.zero);
	}

	public void SendInput(POINTER_INFO.INPUT_EVENT evt, Vector3 inputDelta)
	{
		POINTER_INFO ptr = new POINTER_INFO();
		ptr.evt = evt;
		ptr.targetObj = this;
		ptr.inputDelta = inputDelta;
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
		if (!m_controlIsEnabled)
			return;
		switch (ptr.evt)
		{
			case POINTER_INFO.INPUT_EVENT.MOVE:
			case POINTER_INFO.INPUT_EVENT.PRESS:
				m_panelState = STATE.OVER;
				break;
			case POINTER_INFO.INPUT_EVENT.DRAG:
				m_panelState = STATE.OVER;
				if (draggable)
				{
					Vector3 p = transform.localPosition + ptr.inputDelta;
					if (constrainDragArea)
						p = new Vector3(Mathf.Clamp(p.x, dragBoundaryMin.x, dragBoundaryMax.x), Mathf.Clamp(p.y, dragBoundaryMin.y, dragBoundaryMax.y), Mathf.Clamp(p.z, dragBoundaryMin.z, dragBoundaryMax.z));
					transform.localPosition = p;
				}
				break;
			case POINTER_INFO.INPUT_EVENT.MOVE_OFF:
			case POINTER_INFO.INPUT_EVENT.RELEASE_OFF:
				m_panelState = STATE.NORMAL;
				break;
		}
		if (inputDelegate != null)
			inputDelegate(ref ptr);
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP && changeDelegate != null)
			changeDelegate(this);
	}
}

public class UIPanelManager : MonoBehaviour
{
	public enum SHOW_MODE
	{
		BringInForward,
		BringInBack,
		DismissForward,
		DismissBack,
		HIDE_FOR_CUSTOMIZATION,
		SHOW_FOR_MAIN_MENU
	}

	protected UIPanelBase curPanel;

	public UIPanelBase CurrentPanel
	{
		get { return curPanel; }
	}

	private UIPanelBase FindPanel(string panelName)
	{
		foreach (UIPanelBase p in GetComponentsInChildren<UIPanelBase>(true))
			if (p.name == panelName)
				return p;
		return null;
	}

	public void BringIn(string panelName)
	{
		UIPanelBase panel = FindPanel(panelName);
		if (panel == null)
			return;
		if (curPanel != null && curPanel != panel)
			curPanel.StartTransition(SHOW_MODE.DismissForward);
		curPanel = panel;
		panel.StartTransition(SHOW_MODE.BringInForward);
	}

	public void BringInImmediate(string panelName)
	{
		UIPanelBase panel = FindPanel(panelName);
		if (panel == null)
			return;
		if (curPanel != null && curPanel != panel)
			curPanel.gameObject.SetActiveRecursively(false);
		curPanel = panel;
		panel.gameObject.SetActiveRecursively(true);
	}

	public void Dismiss()
	{
		if (curPanel != null)
			curPanel.StartTransition(SHOW_MODE.DismissForward);
		curPanel = null;
	}
}
