// Stand-in only (no engine counterpart): the host's handle on the engine stand-in: the player loop, level building, settings and log.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class EngineHost
	{
		// Level name -> what builds the objects that scene would hold.
		public static Dictionary<string, Action> SceneBuilders = new Dictionary<string, Action>();
		// The build's level names; the index is the level number.
		public static List<string> Levels = new List<string>();
		public static bool QuitRequested;
		public static string DataPath = Environment.GetEnvironmentVariable("GAME_DATA_PATH") ?? Path.Combine(Path.GetTempPath(), "GameData");
		public static Action<string> LogSink = Console.WriteLine;
		// Host name -> "127.0.0.1:port", from GAME_HOST_MAP ("host=127.0.0.1:port;host2=...").
		public static Dictionary<string, string> HostMap = ParseHostMap(Environment.GetEnvironmentVariable("GAME_HOST_MAP"));

		internal sealed class Invocation { public MonoBehaviour m_owner; public string m_method; public float m_due; }
		internal sealed class LevelLoad { public string m_name; public bool m_additive; public AsyncOperation m_op; }

		internal static readonly List<GameObject> s_gameObjects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
		internal static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
		internal static readonly List<Invocation> s_invokes = new List<Invocation>();
		internal static readonly List<KeyValuePair<Object, float>> s_pendingDestroy = new List<KeyValuePair<Object, float>>();
		internal static readonly List<LevelLoad> s_loads = new List<LevelLoad>();
		internal static int s_prefabDepth;
		static readonly Dictionary<(Type, string, bool), MethodInfo> s_methods = new Dictionary<(Type, string, bool), MethodInfo>();

		public static void Frame(float deltaTime)
		{
			Time.Advance(deltaTime);
			RunStarts();
			Physics.StepTriggers();
			CallAll("Update");
			RunInvokes();
			RunCoroutines(false);
			CallAll("LateUpdate");
			GUILayout.BeginPass();
			CallAll("OnGUI");
			GUILayout.EndPass();
			RunCoroutines(true);
			RunDestroys();
			RunLoads();
			Input.EndFrame();
		}

		public static void Run(float seconds, float deltaTime = 1f / 30f)
		{
			int frames = Math.Max(1, (int)Math.Round(seconds / deltaTime));
			for (int i = 0; i < frames; i++) Frame(deltaTime);
		}

		// Destroys every object (with their OnDisable/OnDestroy) and clears the loop, time, loaded level, scene builders, input and registries.
		public static void Reset()
		{
			for (int pass = 0; pass < 10 && s_gameObjects.Count > 0; pass++)
				foreach (GameObject go in s_gameObjects.ToArray())
					if (go.m_transform.m_parent == null) go.DestroyNow();
			foreach (GameObject go in s_gameObjects) go.m_destroyed = true;
			s_gameObjects.Clear();
			s_behaviours.Clear();
			s_coroutines.Clear();
			s_invokes.Clear();
			s_pendingDestroy.Clear();
			s_loads.Clear();
			Object.ForgetAssets();
			Time.Reset();
			Application.s_loadedLevelName = "";
			QuitRequested = false;
			SceneBuilders.Clear();
			Physics.Reset();
			Input.Reset();
			GUILayout.Reset();
			Resources.Reset();
			PlayerPrefs.Reset();
		}

		// Sends OnApplicationPause(paused) to every script, as when the app goes to or leaves the background.
		public static void PauseApp(bool paused) { SendToAll("OnApplicationPause", paused, true); }

		// Objects made inside build are prefabs: outside the scene, never woken or found, for Instantiate to copy.
		public static GameObject BuildPrefab(Func<GameObject> build)
		{
			s_prefabDepth++;
			try { return build(); }
			finally { s_prefabDepth--; }
		}

		internal static void Log(string text) { if (LogSink != null) LogSink(text); }

		internal static void LogException(Exception e) { Log("Exception: " + e); }

		internal static void SendToAll(string message, object value, bool withValue)
		{
			foreach (MonoBehaviour mb in s_behaviours.ToArray())
				if (mb.m_awoken && !mb.m_destroyed && mb.m_go.m_active) mb.Message(message, value, withValue, out _);
		}

		// The script's method of that name, its own or inherited, of any access; one taking a value is preferred when one is passed.
		internal static MethodInfo FindMethod(Type type, string name, bool preferValue)
		{
			var key = (type, name, preferValue);
			if (s_methods.TryGetValue(key, out MethodInfo found)) return found;
			for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.Where(m => m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1)
					.OrderBy(m => (m.GetParameters().Length == 1) == preferValue ? 0 : 1).FirstOrDefault();
			s_methods[key] = found;
			return found;
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string name)
		{
			if (routine == null) return null;
			if (!owner.m_go.m_active)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine(owner, routine, name);
			s_coroutines.Add(c);
			c.Step();
			return c;
		}

		internal static void StopCoroutines(MonoBehaviour owner, string name)
		{
			foreach (Coroutine c in s_coroutines)
				if (ReferenceEquals(c.m_owner, owner) && (name == null || c.m_name == name)) c.m_done = true;
		}

		internal static AsyncOperation QueueLoad(string name, bool additive)
		{
			AsyncOperation op = new AsyncOperation { m_done = false };
			s_loads.Add(new LevelLoad { m_name = name, m_additive = additive, m_op = op });
			return op;
		}

		static void RunStarts()
		{
			for (bool any = true; any; )
			{
				any = false;
				foreach (MonoBehaviour mb in s_behaviours.ToArray())
				{
					if (mb.m_started || !mb.m_enableCalled) continue;
					mb.m_started = any = true;
					if (mb.Message("Start", null, false, out object r) && r is IEnumerator) StartCoroutine(mb, (IEnumerator)r, "Start");
				}
			}
		}

		static void CallAll(string message)
		{
			foreach (MonoBehaviour mb in s_behaviours.ToArray())
				if (mb.m_started && mb.m_enableCalled) mb.Message(message, null, false, out _);
		}

		static void RunInvokes()
		{
			foreach (Invocation inv in s_invokes.ToArray())
			{
				if (Time.time < inv.m_due || !s_invokes.Remove(inv) || !inv.m_owner) continue;
				if (!inv.m_owner.Message(inv.m_method, null, false, out _))
					Debug.LogError("Trying to Invoke method: " + inv.m_owner.GetType().Name + "." + inv.m_method + " couldn't be called.");
			}
		}

		static void RunCoroutines(bool endOfFrame)
		{
			foreach (Coroutine c in s_coroutines.ToArray())
			{
				if (c.m_done) continue;
				if (!c.m_owner || !c.m_owner.m_go.m_active) c.m_done = true;
				else if (c.Ready(endOfFrame)) c.Step();
			}
			s_coroutines.RemoveAll(c => c.m_done);
		}

		static void RunDestroys()
		{
			for (int i; (i = s_pendingDestroy.FindIndex(p => Time.time >= p.Value)) >= 0; )
			{
				Object obj = s_pendingDestroy[i].Key;
				s_pendingDestroy.RemoveAt(i);
				obj.DestroyNow();
			}
		}

		// A load replaces every root object not kept by DontDestroyOnLoad or DontSave; an additive one only adds.
		static void RunLoads()
		{
			while (s_loads.Count > 0)
			{
				LevelLoad load = s_loads[0];
				int index = Levels.IndexOf(load.m_name);
				if (!load.m_additive)
				{
					foreach (GameObject go in s_gameObjects.ToArray())
						if (go.m_transform.m_parent == null && !go.m_keep && (go.hideFlags & HideFlags.DontSave) == 0) go.DestroyNow();
					Application.s_loadedLevelName = load.m_name;
				}
				Action build;
				if (SceneBuilders.TryGetValue(load.m_name, out build))
				{
					try { build(); }
					catch (Exception e) { LogException(e); }
				}
				s_loads.RemoveAt(0);
				load.m_op.m_done = true;
				if (!load.m_additive) SendToAll("OnLevelWasLoaded", index, true);
			}
		}

		static Dictionary<string, string> ParseHostMap(string spec)
		{
			Dictionary<string, string> map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			foreach (string entry in (spec ?? "").Split(';'))
			{
				int eq = entry.IndexOf('=');
				if (eq > 0) map[entry.Substring(0, eq).Trim()] = entry.Substring(eq + 1).Trim();
			}
			return map;
		}
	}
}
