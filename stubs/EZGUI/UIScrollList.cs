// Stand-in for the EZ GUI library's UIScrollList and UIListItemContainer: the list's items, its
// selection, last clicked control and scroll position (0 to 1), kept as state; no layout.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIScrollList : MonoBehaviour
{
	public bool positionItemsImmediately = true;
	public bool touchScroll = true;
	// The game's addition to its copy of the library: called after the items are positioned.
	[NonSerialized] public Action m_onRepositionItems;

	readonly List<IUIListObject> m_items = new List<IUIListObject>();
	float m_scrollPos;

	public int Count { get { return m_items.Count; } }
	public IUIListObject SelectedItem { get; set; }
	public IUIObject LastClickedControl { get; private set; }

	public float ScrollPosition
	{
		get { return m_scrollPos; }
		set { m_scrollPos = Mathf.Clamp01(value); }
	}

	public IUIListObject GetItem(int index)
	{
		return index >= 0 && index < m_items.Count ? m_items[index] : null;
	}

	public IUIListObject CreateItem(GameObject prefab, string text)
	{
		GameObject go = (GameObject)Instantiate(prefab);
		IUIListObject item = (IUIListObject)go.GetComponent(typeof(IUIListObject));
		if (item == null) return null;
		if (text != null) item.Text = text;
		AddItem(item);
		return item;
	}

	public void AddItem(GameObject go) { AddItem((IUIListObject)go.GetComponent(typeof(IUIListObject))); }

	public void AddItem(IUIListObject item)
	{
		if (item == null) return;
		m_items.Add(item);
		SetList(item, this);
		item.transform.parent = transform;
		if (positionItemsImmediately) RepositionItems();
	}

	public void ClearList(bool destroy)
	{
		foreach (IUIListObject item in m_items)
		{
			SetList(item, null);
			if (destroy && item.gameObject != null) Destroy(item.gameObject);
		}
		m_items.Clear();
		SelectedItem = null;
		LastClickedControl = null;
		m_scrollPos = 0f;
	}

	public void SetSelectedItem(int index) { SelectedItem = GetItem(index); }

	public void ScrollListTo(float pos) { ScrollPosition = pos; }

	public void ScrollToItem(IUIListObject item, float scrollTime) { ScrollToItem(m_items.IndexOf(item), scrollTime); }

	public void ScrollToItem(int index, float scrollTime)
	{
		if (index >= 0 && index < m_items.Count) ScrollPosition = m_items.Count > 1 ? (float)index / (m_items.Count - 1) : 0f;
	}

	public void RepositionItems()
	{
		if (m_onRepositionItems != null) m_onRepositionItems();
	}

	public void PositionNewItems() { RepositionItems(); }

	internal void DidClick(IUIObject control, IUIListObject item)
	{
		LastClickedControl = control;
		if (item != null) SelectedItem = item;
	}

	static void SetList(IUIListObject item, UIScrollList list)
	{
		if (item is UIListItemContainer) ((UIListItemContainer)item).m_list = list;
		else if (item is AutoSpriteControlBase) ((AutoSpriteControlBase)item).m_list = list;
	}
}

// A list item made of the controls beneath it; they name it as their Container.
public class UIListItemContainer : MonoBehaviour, IUIListObject, IUIContainer
{
	[NonSerialized] public object data;
	// The game's addition to its copy of the library: how many grid cells the item takes.
	public int gridConsume = 1;
	public SpriteText spriteText;

	internal UIScrollList m_list;

	public object Data { get { return data; } set { data = value; } }
	public IUIContainer Container { get; set; }

	public string Text
	{
		get
		{
			if (spriteText == null) spriteText = GetComponentInChildren<SpriteText>();
			return spriteText != null ? spriteText.Text : "";
		}
		set
		{
			if (spriteText == null) spriteText = GetComponentInChildren<SpriteText>();
			if (spriteText != null) spriteText.Text = value;
		}
	}

	void Awake()
	{
		foreach (AutoSpriteControlBase c in GetComponentsInChildren<AutoSpriteControlBase>(true))
			AddChild(c.gameObject);
	}

	public void AddChild(GameObject go)
	{
		foreach (AutoSpriteControlBase c in go.GetComponents<AutoSpriteControlBase>()) c.Container = this;
	}

	public void RemoveChild(GameObject go)
	{
		foreach (AutoSpriteControlBase c in go.GetComponents<AutoSpriteControlBase>())
			if (c.Container == (IUIContainer)this) c.Container = null;
	}

	public void OnInput(POINTER_INFO ptr) { }
}
