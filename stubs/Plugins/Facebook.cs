// Stands in for the Facebook plug-in for Android: no one is logged in, so a login, a graph request or a dialog is answered as failed, next frame, through its events.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class FacebookAndroid
{
	const string NO_SESSION = "not logged in";

	static string ms_appId;

	public static void init(string appId)
	{
		ms_appId = appId;
		UnityEngine.Debug.Log("Facebook: init " + appId);
	}

	public static bool isSessionValid()
	{
		return false;
	}

	public static void loginWithRequestedPermissions(string[] permissions)
	{
		UnityEngine.Debug.Log("Facebook: login asked for " + string.Join(",", permissions));
		string error = ms_appId == null ? "not initialized" : "login failed: sign-in is not available";
		FacebookAndroidManager.Send(m => m.loginFailed(error));
	}

	public static void logout()
	{
		UnityEngine.Debug.Log("Facebook: logout");
	}

	public static void graphRequest(string graphPath, string httpMethod, Dictionary<string, string> parameters)
	{
		UnityEngine.Debug.Log("Facebook: graph " + httpMethod + " " + graphPath);
		FacebookAndroidManager.Send(m => m.graphRequestFailed(graphPath, NO_SESSION));
	}

	public static void showDialog(string dialogType, Dictionary<string, string> parameters)
	{
		UnityEngine.Debug.Log("Facebook: dialog " + dialogType);
		FacebookAndroidManager.Send(m => m.dialogFailed(NO_SESSION));
	}
}

// The plug-in's event half: Facebook's answers arrive on this object, a frame after the question.
// A graph answer names the graph path it answers.
public class FacebookAndroidManager : MonoBehaviour
{
	public static event Action loginSucceededEvent;
	public static event Action<string> loginFailedEvent;
	public static event Action<string, object> graphRequestCompletedEvent;
	public static event Action<string, string> graphRequestFailedEvent;
	public static event Action dialogCompletedEvent;
	public static event Action<string> dialogFailedEvent;

	static FacebookAndroidManager ms_live;

	void Awake()
	{
		ms_live = this;
	}

	// the plug-in's listeners go with its manager (an engine reset)
	void OnDestroy()
	{
		if (ms_live != this)
			return;
		ms_live = null;
		loginSucceededEvent = null;
		loginFailedEvent = null;
		graphRequestCompletedEvent = null;
		graphRequestFailedEvent = null;
		dialogCompletedEvent = null;
		dialogFailedEvent = null;
	}

	internal static void Send(Action<FacebookAndroidManager> message)
	{
		if (ms_live == null)
			UnityEngine.Debug.Log("Facebook: no FacebookAndroidManager, the answer is lost");
		else
			ms_live.StartCoroutine(NextFrame(message));
	}

	static IEnumerator NextFrame(Action<FacebookAndroidManager> message)
	{
		yield return null;
		if (ms_live != null)
			message(ms_live);
	}

	public void loginFailed(string error)
	{
		UnityEngine.Debug.Log("Facebook: " + error);
		if (loginFailedEvent != null)
			loginFailedEvent(error);
	}

	public void graphRequestFailed(string graphPath, string error)
	{
		if (graphRequestFailedEvent != null)
			graphRequestFailedEvent(graphPath, error);
	}

	public void dialogFailed(string error)
	{
		if (dialogFailedEvent != null)
			dialogFailedEvent(error);
	}
}
