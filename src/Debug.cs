using System.Collections.Generic;
using UnityEngine;

// The game's log. It stands before UnityEngine.Debug for every script and forwards to it:
// Log and LogWarning only in a debug build, and a message of a channel only once that channel is enabled.
public static class Debug
{
	private static bool ms_isDebugBuild = UnityEngine.Debug.isDebugBuild;
	private static HashSet<string> ms_enabledChannels = new HashSet<string>();

	public static bool isDebugBuild
	{
		get { return ms_isDebugBuild; }
		set { ms_isDebugBuild = value; }
	}

	public static void EnableChannel(string channel, bool enable)
	{
		if (enable)
			ms_enabledChannels.Add(channel);
		else
			ms_enabledChannels.Remove(channel);
	}

	private static bool ChannelOn(string channel)
	{
		return ms_isDebugBuild && (channel == null || ms_enabledChannels.Contains(channel));
	}

	public static void Log(object message)
	{
		Log(message, null);
	}

	public static void Log(object message, string channel)
	{
		if (ChannelOn(channel))
			UnityEngine.Debug.Log(message);
	}

	public static void LogWarning(object message)
	{
		LogWarning(message, null);
	}

	public static void LogWarning(object message, string channel)
	{
		if (ChannelOn(channel))
			UnityEngine.Debug.LogWarning(message);
	}

	public static void LogError(object message)
	{
		UnityEngine.Debug.LogError(message);
	}

	public static void DrawLine(Vector3 start, Vector3 end, Color color)
	{
		UnityEngine.Debug.DrawLine(start, end, color);
	}
}
