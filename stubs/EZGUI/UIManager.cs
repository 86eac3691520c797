// Stand-in for the EZ GUI library's UIManager: the scene's UI singleton with its ray camera and the
// input block that keeps controls from answering presses.
using UnityEngine;

public class UIManager : MonoBehaviour
{
	static UIManager s_instance;

	public Camera rayCamera;
	public bool blockInput;

	public static UIManager instance
	{
		get
		{
			if (s_instance == null) s_instance = (UIManager)FindObjectOfType(typeof(UIManager));
			return s_instance;
		}
	}

	void Awake()
	{
		if (s_instance == null) s_instance = this;
		if (rayCamera == null) rayCamera = camera != null ? camera : Camera.main;
	}

	// Blocks (or unblocks) input on every UI manager but the one given (null: all of them).
	public static void BlockAllBut(UIManager keep, bool block)
	{
		foreach (UIManager m in FindObjectsOfType(typeof(UIManager)))
			if (m != keep) m.blockInput = block;
	}

	internal static bool InputBlocked
	{
		get { return instance != null && instance.blockInput; }
	}
}
