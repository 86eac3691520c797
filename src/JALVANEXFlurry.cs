using System.Collections.Generic;

// Analytics through the Flurry plug-in. A session ends while the app is paused and starts again when it comes back.
public static class JALVANEXFlurry
{
	private static string ms_apiKey;

	public static void StartSession(string apiKey)
	{
		ms_apiKey = apiKey;
		FlurryAndroid.onStartSession(apiKey);
	}

	public static void LogEvent(string eventName, bool timed = false)
	{
		FlurryAndroid.logEvent(eventName, timed);
	}

	public static void LogEventWithParameters(string eventName, Dictionary<string, string> parameters, bool timed)
	{
		FlurryAndroid.logEvent(eventName, parameters, timed);
	}

	public static void EndTimedEvent(string eventName)
	{
		FlurryAndroid.endTimedEvent(eventName);
	}

	public static void HandleApplicationPause(bool paused)
	{
		if (ms_apiKey == null)
			return;

		if (paused)
			FlurryAndroid.onEndSession();
		else
			FlurryAndroid.onStartSession(ms_apiKey);
	}
}
