// Stand-in for the EZ GUI library's panels (UIPanelBase, UIPanel, UIPanelManager, EZTransition):
// which panel is brought in, the manager's history, and transitions that end on the next frame,
// when the panel's temporary transition delegates run.
using System.Collections.Generic;
using UnityEngine;

public class EZTransition
{
}

public class UIPanelBase : MonoBehaviour
{
	public delegate void TransitionCompleteDelegate(UIPanelBase panel, EZTransition transition);

	public int index;

	TransitionCompleteDelegate m_tempDelegates;
	EZTransition m_transition;
	int m_transitionFrame;

	public bool IsTransitioning { get { return m_transition != null; } }

	// Runs once, when the panel's current (or next) transition ends.
	public void AddTempTransitionDelegate(TransitionCompleteDelegate del) { m_tempDelegates += del; }

	// A new transition replaces one still running; the delegates wait for the new one.
	internal void StartTransition()
	{
		m_transition = new EZTransition();
		m_transitionFrame = Time.frameCount;
	}

	internal void EndTransition()
	{
		EZTransition t = m_transition;
		if (t == null) return;
		m_transition = null;
		TransitionCompleteDelegate del = m_tempDelegates;
		m_tempDelegates = null;
		if (del != null) del(this, t);
	}

	internal void Tick()
	{
		if (m_transition != null && Time.frameCount > m_transitionFrame) EndTransition();
	}

	void Update() { Tick(); }
}

public class UIPanel : UIPanelBase
{
}

// Manages the panels that are its children: one is current at a time. A panel brought in over
// another, or dismissed, goes on the history that MoveBack returns through.
public class UIPanelManager : MonoBehaviour
{
	public enum MENU_DIRECTION { Auto, Forwards, Backwards, DONT_SET }

	// The game's addition to its copy of the library: panel indices by name.
	public static class AvailablePanels
	{
		public const int ExitConfirm = 8;
	}

	UIPanelBase m_current;
	readonly List<UIPanelBase> m_history = new List<UIPanelBase>();

	public UIPanelBase CurrentPanel { get { return m_current; } }

	public int TransitioningPanelCount
	{
		get
		{
			int n = 0;
			foreach (UIPanelBase p in Panels()) if (p.IsTransitioning) n++;
			return n;
		}
	}

	List<UIPanelBase> Panels()
	{
		List<UIPanelBase> panels = new List<UIPanelBase>();
		for (int i = 0; i < transform.childCount; i++)
		{
			UIPanelBase p = transform.GetChild(i).GetComponent<UIPanelBase>();
			if (p != null) panels.Add(p);
		}
		return panels;
	}

	public UIPanelBase GetPanelByIndex(int index)
	{
		foreach (UIPanelBase p in Panels()) if (p.index == index) return p;
		return null;
	}

	// Brings in the first panel.
	public void BringIn()
	{
		UIPanelBase first = null;
		foreach (UIPanelBase p in Panels()) if (first == null || p.index < first.index) first = p;
		BringIn(first);
	}

	public void BringIn(string panelName) { BringIn(panelName, MENU_DIRECTION.Auto); }

	public void BringIn(string panelName, MENU_DIRECTION dir)
	{
		foreach (UIPanelBase p in Panels())
			if (p.name == panelName)
			{
				BringIn(p, dir);
				return;
			}
	}

	public void BringIn(int panelIndex) { BringIn(GetPanelByIndex(panelIndex), MENU_DIRECTION.Auto); }

	public void BringIn(int panelIndex, MENU_DIRECTION dir) { BringIn(GetPanelByIndex(panelIndex), dir); }

	public void BringIn(UIPanelBase panel) { BringIn(panel, MENU_DIRECTION.Auto); }

	public void BringIn(UIPanelBase panel, MENU_DIRECTION dir)
	{
		if (panel == null) return;
		if (m_current != null && m_current != panel)
		{
			m_current.StartTransition();
			Remember(m_current);
		}
		m_current = panel;
		panel.StartTransition();
	}

	public void Dismiss() { Dismiss(MENU_DIRECTION.Auto); }

	public void Dismiss(MENU_DIRECTION dir)
	{
		if (m_current == null) return;
		m_current.StartTransition();
		Remember(m_current);
		m_current = null;
	}

	public void DismissImmediate()
	{
		UIPanelBase panel = m_current;
		Dismiss();
		if (panel != null) panel.EndTransition();
	}

	// Dismisses the current panel and brings back the one before it, if any.
	public void MoveBack()
	{
		UIPanelBase prev = null;
		while (prev == null && m_history.Count > 0)
		{
			prev = m_history[m_history.Count - 1];
			m_history.RemoveAt(m_history.Count - 1);
			if (prev == m_current) prev = null;
		}
		if (m_current != null) m_current.StartTransition();
		m_current = prev;
		if (prev != null) prev.StartTransition();
	}

	void Remember(UIPanelBase panel)
	{
		if (m_history.Count == 0 || m_history[m_history.Count - 1] != panel) m_history.Add(panel);
	}

	void Update()
	{
		foreach (UIPanelBase p in Panels()) p.Tick();
	}
}
