// Stand-in for UnityEngine.Application: a device (not editor) build; level loading through EngineHost's loop, paths under EngineHost.DataPath.
using System.IO;

namespace UnityEngine
{
	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

	public static class Application
	{
		internal static string s_loadedLevelName = "";

		public static bool isEditor { get { return false; } }

		public static string loadedLevelName { get { return s_loadedLevelName; } }

		// A load asked for runs at the end of the frame; until then the level is loading.
		public static bool isLoadingLevel { get { return EngineHost.s_loads.Count > 0; } }

		public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }

		public static string persistentDataPath
		{
			get
			{
				string path = Path.Combine(EngineHost.DataPath, "files");
				Directory.CreateDirectory(path);
				return path;
			}
		}

		public static void LoadLevel(string name) { EngineHost.QueueLoad(name, false); }
		public static void LoadLevelAdditive(string name) { EngineHost.QueueLoad(name, true); }
		public static AsyncOperation LoadLevelAsync(string levelName) { return EngineHost.QueueLoad(levelName, false); }
		public static AsyncOperation LoadLevelAdditiveAsync(string levelName) { return EngineHost.QueueLoad(levelName, true); }

		public static void Quit()
		{
			EngineHost.QuitRequested = true;
			EngineHost.SendToAll("OnApplicationQuit", null, false);
		}

		public static void OpenURL(string url) { EngineHost.Log("OpenURL: " + url); }
	}
}
