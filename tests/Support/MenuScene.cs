// Small builders for what the menu scenes hold (objects with the game's components, EZ GUI panels, buttons and lists) and a tap on a control.
// The other scene builders here, and the multiplayer peer, build with them too.
using UnityEngine;

public static class Ui
{
	/// An object of the scene, laid out at its parent's origin (or the given offset from it), as a scene holds a child.
	public static GameObject Go(string name, Component parent = null, Vector3 localPosition = default(Vector3))
	{
		GameObject go = new GameObject(name);
		if (parent != null) go.transform.parent = parent.transform;
		go.transform.localPosition = localPosition;
		return go;
	}

	public static T Add<T>(string name, Component parent = null, Vector3 localPosition = default(Vector3)) where T : Component
	{
		return Go(name, parent, localPosition).AddComponent<T>();
	}

	/// An object built as a prefab and instantiated, so its Awake sees the inspector values (a disabled script wakes, but doesn't start).
	public static T Instance<T>(System.Func<T> build) where T : Component
	{
		return ((GameObject)Object.Instantiate(EngineHost.BuildPrefab(() => build().gameObject))).GetComponent<T>();
	}

	/// A text label as the library makes it: the text on a mesh renderer.
	public static SpriteText Label(string name, Component parent = null)
	{
		SpriteText text = Add<SpriteText>(name, parent);
		text.gameObject.AddComponent<MeshRenderer>();
		return text;
	}

	/// A button calling the script's method when tapped, as the inspector wires it.
	public static T Button<T>(string name, MonoBehaviour script, string method, Component parent = null) where T : AutoSpriteControlBase
	{
		T button = Add<T>(name, parent);
		button.scriptWithMethodToInvoke = script;
		button.methodToInvoke = method;
		return button;
	}

	public static UIButton Button(string name, MonoBehaviour script, string method, Component parent = null)
	{
		return Button<UIButton>(name, script, method, parent);
	}

	public static void Tap(IUIObject control)
	{
		control.OnInput(new POINTER_INFO { evt = POINTER_INFO.INPUT_EVENT.TAP });
	}

	/// A panel manager with its panels, indexed in order from the first index given.
	public static UIPanelManager Panels(string name, int firstIndex, params string[] panels)
	{
		return Panels(new GameObject(name), firstIndex, panels);
	}

	/// The same on an object of the scene (beside the script that drives the panels).
	public static UIPanelManager Panels(GameObject owner, int firstIndex, params string[] panels)
	{
		UIPanelManager manager = owner.AddComponent<UIPanelManager>();
		for (int i = 0; i < panels.Length; i++) Add<UIPanel>(panels[i], manager).index = firstIndex + i;
		return manager;
	}

	public static UIPanelBase Panel(UIPanelManager manager, string name)
	{
		return manager.transform.Find(name).GetComponent<UIPanelBase>();
	}

	/// A list item prefab: the item with a label beneath it (and a toggle, or a picture, when asked).
	public static GameObject ItemPrefab<T>(bool withToggle = false, bool withPicture = false) where T : Component
	{
		return EngineHost.BuildPrefab(() =>
		{
			T item = Add<T>("Item");
			Label("label", item);
			if (withToggle) Add<UIStateToggleBtn>("check", item);
			if (withPicture) Add<WWWTexture>("picture", item).enabled = false;
			return item.gameObject;
		});
	}
}
