// Stand-in for the EZ GUI library's input types: the pointer event, the control interfaces and the
// drag-and-drop event, as the game's scripts use them.
using UnityEngine;

public struct POINTER_INFO
{
	public enum INPUT_EVENT { NO_CHANGE, PRESS, RELEASE, TAP, MOVE, DRAG, RELEASE_OFF }

	public INPUT_EVENT evt;
	// Ray from the camera through the pointer; a drag moves the dragged control along it.
	public Ray ray;
}

public delegate void EZInputDelegate(ref POINTER_INFO ptr);
public delegate void EZValueChangedDelegate(IUIObject obj);

public enum EZDragDropEvent { Begin, Update, OnCursorUp, DROP, Cancelled }

public class EZDragDropParams
{
	public EZDragDropEvent evt;
	public IUIObject dragObj;
	public POINTER_INFO ptr;

	public EZDragDropParams(EZDragDropEvent e, IUIObject obj, POINTER_INFO p)
	{
		evt = e;
		dragObj = obj;
		ptr = p;
	}
}

public interface IEZDragDrop
{
	object Data { get; set; }
}

public interface IUIObject : IEZDragDrop
{
	GameObject gameObject { get; }
	Transform transform { get; }
	string name { get; set; }
	IUIContainer Container { get; set; }
	void OnInput(POINTER_INFO ptr);
}

public interface IUIContainer
{
	void RemoveChild(GameObject go);
}

public interface IUIListObject : IUIObject
{
	string Text { get; set; }
}
