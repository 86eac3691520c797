// Stand-in for the EZ GUI library's controls (buttons, radio buttons, toggles, list buttons and
// items, panel tabs, progress bars, sliders, text fields): state only. A press reaches a control
// through OnInput, as the library's UIManager hands pointer events to it.
using System;
using System.Reflection;
using UnityEngine;

public abstract class AutoSpriteControlBase : AutoSpriteBase, IUIObject
{
	[NonSerialized] public object data;
	public bool isDraggable;
	public MonoBehaviour scriptWithMethodToInvoke;
	public string methodToInvoke = "";
	public POINTER_INFO.INPUT_EVENT whenToInvoke = POINTER_INFO.INPUT_EVENT.TAP;
	public SpriteText spriteText;

	public string text = "";
	bool m_controlIsEnabled = true;
	bool m_dragging;
	Vector3 m_dragStart;
	GameObject m_dropTarget;
	EZValueChangedDelegate m_changeDelegate;
	EZInputDelegate m_inputDelegate;
	internal UIScrollList m_list;

	public object Data { get { return data; } set { data = value; } }
	public IUIContainer Container { get; set; }

	public virtual bool controlIsEnabled
	{
		get { return m_controlIsEnabled; }
		set { m_controlIsEnabled = value; }
	}

	public virtual string Text
	{
		get { return spriteText != null ? spriteText.Text : text; }
		set
		{
			text = value ?? "";
			if (spriteText == null) spriteText = GetComponentInChildren<SpriteText>();
			if (spriteText != null) spriteText.Text = text;
		}
	}

	public void SetValueChangedDelegate(EZValueChangedDelegate del) { m_changeDelegate = del; }
	public void AddValueChangedDelegate(EZValueChangedDelegate del) { m_changeDelegate += del; }
	public void RemoveValueChangedDelegate(EZValueChangedDelegate del) { m_changeDelegate -= del; }
	public void SetInputDelegate(EZInputDelegate del) { m_inputDelegate = del; }

	// A pointer event on this control. The event named by whenToInvoke (a tap: press and release
	// over the control) is a press: the control's value changes, its list learns of the click, then
	// the hooked method, the value-changed delegates, the input delegate and the click responder run.
	public virtual void OnInput(POINTER_INFO ptr)
	{
		if (!controlIsEnabled || m_hidden || !enabled || !gameObject.active || UIManager.InputBlocked) return;
		if (isDraggable && (m_dragging || ptr.evt == POINTER_INFO.INPUT_EVENT.DRAG))
		{
			Drag(ptr);
			return;
		}
		bool press = ptr.evt == whenToInvoke;
		if (press)
		{
			ChangeValue();
			IUIListObject item = this as IUIListObject ?? Container as IUIListObject;
			UIScrollList list = item is UIListItemContainer ? ((UIListItemContainer)item).m_list : m_list;
			if (list != null) list.DidClick(this, item);
			InvokeMethod();
			if (m_changeDelegate != null) m_changeDelegate(this);
		}
		if (m_inputDelegate != null) m_inputDelegate(ref ptr);
		if (press) Respond();
	}

	protected virtual void ChangeValue() { }

	protected virtual void Respond() { }

	void InvokeMethod()
	{
		if (scriptWithMethodToInvoke == null || string.IsNullOrEmpty(methodToInvoke)) return;
		for (Type t = scriptWithMethodToInvoke.GetType(); t != null; t = t.BaseType)
		{
			MethodInfo m = t.GetMethod(methodToInvoke, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
			if (m == null) continue;
			m.Invoke(scriptWithMethodToInvoke, null);
			return;
		}
	}

	// Dragging moves the control to where the pointer's ray meets its plane and takes the collider
	// hit along the ray as the drop target. On release the target gets OnEZDragDrop with OnCursorUp,
	// then with DROP; the control then goes back where the drag began.
	void Drag(POINTER_INFO ptr)
	{
		if (!m_dragging)
		{
			m_dragging = true;
			m_dragStart = transform.position;
		}
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.DRAG)
		{
			Vector3 dir = ptr.ray.direction;
			if (dir.z == 0f) return;
			Vector3 pos = ptr.ray.origin + dir * ((m_dragStart.z - ptr.ray.origin.z) / dir.z);
			transform.position = pos;
			Collider[] own = GetComponentsInChildren<Collider>(true);
			bool[] was = new bool[own.Length];
			for (int i = 0; i < own.Length; i++) { was[i] = own[i].enabled; own[i].enabled = false; }
			RaycastHit hit;
			m_dropTarget = Physics.Raycast(ptr.ray, out hit) ? hit.collider.gameObject : null;
			for (int i = 0; i < own.Length; i++) own[i].enabled = was[i];
			return;
		}
		if (ptr.evt != POINTER_INFO.INPUT_EVENT.RELEASE && ptr.evt != POINTER_INFO.INPUT_EVENT.RELEASE_OFF && ptr.evt != POINTER_INFO.INPUT_EVENT.TAP) return;
		m_dragging = false;
		GameObject target = m_dropTarget;
		m_dropTarget = null;
		if (target != null)
		{
			target.SendMessage("OnEZDragDrop", new EZDragDropParams(EZDragDropEvent.OnCursorUp, this, ptr), SendMessageOptions.DontRequireReceiver);
			if (target != null)
				target.SendMessage("OnEZDragDrop", new EZDragDropParams(EZDragDropEvent.DROP, this, ptr), SendMessageOptions.DontRequireReceiver);
		}
		if (this != null) transform.position = m_dragStart;
	}
}

public class UIButton : AutoSpriteControlBase
{
	public enum CONTROL_STATE { NORMAL, OVER, ACTIVE, DISABLED }

	// The game's addition to its copy of the library: a press calls
	// m_clickResponder.OnUIButtonPressed(m_buttonId).
	public int m_buttonId;
	public IUIButtonResponder m_clickResponder;

	CONTROL_STATE m_state = CONTROL_STATE.NORMAL;

	public void SetControlState(CONTROL_STATE s) { m_state = s; }

	public override bool controlIsEnabled
	{
		get { return m_state != CONTROL_STATE.DISABLED; }
		set { m_state = value ? CONTROL_STATE.NORMAL : CONTROL_STATE.DISABLED; }
	}

	protected override void Respond()
	{
		if (m_clickResponder != null) m_clickResponder.OnUIButtonPressed(m_buttonId);
	}
}

public class UIListButton : UIButton
{
}

public class UIListItem : UIButton, IUIListObject
{
}

public class UIStateToggleBtn : UIButton
{
	public string[] stateNames = { "On", "Off" };
	int m_state;

	public int StateNum { get { return m_state; } }
	public string StateName { get { return stateNames[m_state]; } }

	public void SetToggleState(string stateName, bool suppressTransition)
	{
		int i = Array.IndexOf(stateNames, stateName);
		if (i >= 0) m_state = i;
	}

	protected override void ChangeValue() { m_state = (m_state + 1) % stateNames.Length; }
}

// Radio buttons under one parent form a group: setting one true clears the others.
public class UIRadioBtn : AutoSpriteControlBase
{
	// The game's addition to its copy of the library, as on UIButton.
	public int m_buttonId;
	public IUIButtonResponder m_clickResponder;

	bool m_value;

	public virtual bool Value
	{
		get { return m_value; }
		set
		{
			m_value = value;
			if (!value || transform.parent == null) return;
			foreach (Transform sibling in transform.parent)
			{
				UIRadioBtn other = sibling.GetComponent<UIRadioBtn>();
				if (other != null && other != this) other.m_value = false;
			}
		}
	}

	protected override void ChangeValue() { Value = true; }

	protected override void Respond()
	{
		if (m_clickResponder != null) m_clickResponder.OnUIButtonPressed(m_buttonId);
	}
}

// A radio button that brings in its panel on its panel manager when it is set.
public class UIPanelTab : UIRadioBtn
{
	public UIPanelManager panelManager;
	public UIPanelBase panel;

	public override bool Value
	{
		get { return base.Value; }
		set
		{
			base.Value = value;
			if (value && panelManager != null && panel != null && panelManager.CurrentPanel != panel) panelManager.BringIn(panel);
		}
	}
}

public class UIProgressBar : AutoSpriteControlBase
{
	float m_value;

	public float Value
	{
		get { return m_value; }
		set { m_value = Mathf.Clamp01(value); }
	}
}

public class UISlider : AutoSpriteControlBase
{
	float m_value;

	public float Value
	{
		get { return m_value; }
		set { m_value = Mathf.Clamp01(value); }
	}
}

public class UITextField : AutoSpriteControlBase
{
}
