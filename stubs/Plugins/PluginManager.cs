// Stand-in plumbing shared by the plug-ins' event halves (Etcetera, Facebook, in-app billing, Tapjoy): the live manager takes the device's answers.
using System;
using System.Collections;
using UnityEngine;

public abstract class PluginManager<T> : MonoBehaviour where T : PluginManager<T>
{
	static T ms_live;

	void Awake()
	{
		ms_live = (T)this;
	}

	// the plug-in's listeners go with its manager (an engine reset)
	void OnDestroy()
	{
		if (ms_live != this)
			return;
		ms_live = null;
		ClearEvents();
	}

	protected abstract void ClearEvents();

	// The answer reaches the live manager a frame after the question, or at once.
	internal static void Send(Action<T> message, bool nextFrame = true)
	{
		if (ms_live == null)
			UnityEngine.Debug.Log("no " + typeof(T).Name + ", the answer is lost");
		else if (nextFrame)
			ms_live.StartCoroutine(NextFrame(message));
		else
			message(ms_live);
	}

	static IEnumerator NextFrame(Action<T> message)
	{
		yield return null;
		if (ms_live != null)
			message(ms_live);
	}
}
