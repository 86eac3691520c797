// Stands in for the Flurry analytics plug-in: sessions and events are only logged.
using System.Collections.Generic;

public static class FlurryAndroid
{
	public static void onStartSession(string apiKey)
	{
		UnityEngine.Debug.Log("Flurry: session started");
	}

	public static void onEndSession()
	{
		UnityEngine.Debug.Log("Flurry: session ended");
	}

	public static void logEvent(string eventName, bool isTimed)
	{
		UnityEngine.Debug.Log("Flurry: event " + eventName + (isTimed ? " (timed)" : string.Empty));
	}

	public static void logEvent(string eventName, Dictionary<string, string> parameters, bool isTimed)
	{
		List<string> pairs = new List<string>();
		if (parameters != null)
			foreach (KeyValuePair<string, string> p in parameters)
				pairs.Add(p.Key + "=" + p.Value);
		UnityEngine.Debug.Log("Flurry: event " + eventName + " {" + string.Join(", ", pairs) + "}" + (isTimed ? " (timed)" : string.Empty));
	}

	public static void endTimedEvent(string eventName)
	{
		UnityEngine.Debug.Log("Flurry: timed event ended " + eventName);
	}
}
