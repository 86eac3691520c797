// Stands in for the Facebook plug-in for Android: no one is logged in, so a login, a graph request or a dialog is answered as failed, next frame, through its events.
using System;
using System.Collections.Generic;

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
public class FacebookAndroidManager : PluginManager<FacebookAndroidManager>
{
	public static event Action loginSucceededEvent;
	public static event Action<string> loginFailedEvent;
	public static event Action<string, object> graphRequestCompletedEvent;
	public static event Action<string, string> graphRequestFailedEvent;
	public static event Action dialogCompletedEvent;
	public static event Action<string> dialogFailedEvent;

	protected override void ClearEvents()
	{
		loginSucceededEvent = null;
		loginFailedEvent = null;
		graphRequestCompletedEvent = null;
		graphRequestFailedEvent = null;
		dialogCompletedEvent = null;
		dialogFailedEvent = null;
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
