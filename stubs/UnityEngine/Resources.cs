// Stands in for Unity's Resources folder: assets a host or test registers, text assets from files, blank placeholders for art.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		readonly byte[] m_bytes;

		public TextAsset(string text)
		{
			m_bytes = Encoding.UTF8.GetBytes(text ?? string.Empty);
		}

		internal TextAsset(byte[] bytes)
		{
			m_bytes = bytes;
		}

		public string text
		{
			get { return Encoding.UTF8.GetString(m_bytes); }
		}
	}

	// Load looks first at what was registered under the path, then for a text file under FolderPath
	// (env GAME_RESOURCES_PATH), then gives a blank placeholder when art is asked for; else null.
	// A path loads as the same object each time, as in Unity.
	public static class Resources
	{
		static readonly string[] ms_textExtensions = { ".txt", ".csv", ".bytes", ".xml", ".json" };
		static readonly Dictionary<string, Object> ms_registered = new Dictionary<string, Object>();
		static readonly Dictionary<string, Object> ms_loaded = new Dictionary<string, Object>();

		public static string FolderPath = Environment.GetEnvironmentVariable("GAME_RESOURCES_PATH");

		// what the project's Resources folder would hold under this path (without extension)
		public static void Register(string path, Object asset)
		{
			ms_registered[path] = asset;
		}

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			Object found;
			if (ms_registered.TryGetValue(path, out found) && found != null && systemTypeInstance.IsInstanceOfType(found))
				return found;
			string key = systemTypeInstance.FullName + ":" + path;
			if (ms_loaded.TryGetValue(key, out found) && found != null)
				return found;
			found = LoadText(path, systemTypeInstance) ?? Placeholder(systemTypeInstance);
			if (found != null)
			{
				found.name = Path.GetFileName(path);
				ms_loaded[key] = found;
			}
			return found;
		}

		static Object LoadText(string path, Type type)
		{
			if (string.IsNullOrEmpty(FolderPath) || !type.IsAssignableFrom(typeof(TextAsset)))
				return null;
			foreach (string ext in ms_textExtensions)
			{
				string file = Path.Combine(FolderPath, path + ext);
				if (File.Exists(file))
					return new TextAsset(File.ReadAllBytes(file));
			}
			return null;
		}

		static Object Placeholder(Type type)
		{
			if (type == typeof(Texture2D) || type == typeof(Texture))
				return new Texture2D(1, 1);
			if (type == typeof(Material))
				return new Material(Shader.Find("Diffuse"));
			if (type == typeof(AudioClip))
				return new AudioClip();
			return null;
		}

		// every live object of the type, active or not, and what was registered or loaded
		public static Object[] FindObjectsOfTypeAll(Type type)
		{
			List<Object> all = new List<Object>();
			foreach (Object o in Object.FindObjectsOfTypeIncludingAssets(type))
				all.Add(o);
			foreach (Object o in ms_registered.Values.Concat(ms_loaded.Values))
			{
				if (o != null && type.IsInstanceOfType(o) && !all.Contains(o))
					all.Add(o);
			}
			Object[] result = (Object[])Array.CreateInstance(type, all.Count);
			all.CopyTo(result);
			return result;
		}

		// nothing is held that could be freed
		public static AsyncOperation UnloadUnusedAssets()
		{
			return new AsyncOperation();
		}

		// EngineHost.Reset: forget what was registered and loaded
		internal static void Reset()
		{
			ms_registered.Clear();
			ms_loaded.Clear();
		}
	}
}
