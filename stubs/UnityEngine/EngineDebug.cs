// Stand-in for UnityEngine.Debug: the engine log, written to EngineHost.LogSink; line drawing shows nothing.
namespace UnityEngine
{
	public static class Debug
	{
		// Runs as a development build, so the game's own log stays on.
		public static bool isDebugBuild { get { return true; } }

		public static void Log(object message, Object context = null) { EngineHost.Log(Text(message)); }
		public static void LogWarning(object message, Object context = null) { EngineHost.Log("Warning: " + Text(message)); }
		public static void LogError(object message, Object context = null) { EngineHost.Log("Error: " + Text(message)); }

		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }

		static string Text(object message) { return message == null ? "Null" : message.ToString(); }
	}
}
