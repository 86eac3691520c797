// Stand-in for UnityEngine.GameObject: a named node holding components, with Unity 3 activation (each object's own flag), tags, layers and messages.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_components = new List<Component>();
		internal readonly Transform m_transform;
		internal bool m_active = true;
		internal bool m_keep;   // DontDestroyOnLoad
		internal bool m_asset;  // built by EngineHost.BuildPrefab: outside the scene, never woken

		public GameObject() : this("New Game Object") { }

		public GameObject(string name)
		{
			m_name = name;
			m_asset = EngineHost.s_prefabDepth > 0;
			m_transform = new Transform();
			m_transform.m_go = this;
			m_components.Add(m_transform);
			if (!m_asset) EngineHost.s_gameObjects.Add(this);
		}

		public Transform transform { get { return m_transform; } }
		public GameObject gameObject { get { return this; } }
		public int layer { get; set; }
		public string tag { get; set; } = "Untagged";

		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Animation animation { get { return GetComponent<Animation>(); } }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public Light light { get { return GetComponent<Light>(); } }
		public ParticleEmitter particleEmitter { get { return GetComponent<ParticleEmitter>(); } }

		// Unity 3: only this object's own flag; children keep theirs.
		public bool active
		{
			get { return m_active; }
			set
			{
				if (m_active == value) return;
				m_active = value;
				if (m_asset) return;
				foreach (Component c in m_components.ToArray())
				{
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb == null) continue;
					if (value && !mb.m_awoken) mb.Wake(); else mb.UpdateEnabled();
					if (!value) EngineHost.StopCoroutines(mb, null);
				}
			}
		}

		public void SetActiveRecursively(bool state)
		{
			active = state;
			foreach (Transform child in m_transform.m_children.ToArray()) child.m_go.SetActiveRecursively(state);
		}

		public static GameObject Find(string name)
		{
			foreach (GameObject go in EngineHost.s_gameObjects)
				if (go.m_active && go.m_name == name) return go;
			return null;
		}

		public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }

		public static GameObject FindGameObjectWithTag(string tag)
		{
			foreach (GameObject go in EngineHost.s_gameObjects)
				if (go.m_active && go.tag == tag) return go;
			return null;
		}

		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			return EngineHost.s_gameObjects.Where(go => go.m_active && go.tag == tag).ToArray();
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(string className)
		{
			Type type = typeof(GameObject).Assembly.GetType("UnityEngine." + className) ?? typeof(GameObject).Assembly.GetType(className);
			if (type == null) { Debug.LogError("AddComponent: no component class named " + className); return null; }
			return AddComponent(type);
		}

		public Component AddComponent(Type componentType)
		{
			foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
				if (GetComponent(req.RequiredType) == null) AddComponent(req.RequiredType);
			return AddComponentInternal(componentType, true);
		}

		internal Component AddComponentInternal(Type type, bool wake)
		{
			Component c = (Component)Activator.CreateInstance(type, true);
			if (c is MonoBehaviour) Object.FillSerialized(c, type, 0);
			c.m_go = this;
			m_components.Add(c);
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null && !m_asset)
			{
				EngineHost.s_behaviours.Add(mb);
				if (wake) mb.Wake();
			}
			return c;
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in m_components)
				if (type.IsInstanceOfType(c)) return c;
			return null;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

		public T[] GetComponents<T>() { return m_components.OfType<T>().ToArray(); }

		public Component GetComponentInChildren(Type type)
		{
			List<Component> found = new List<Component>();
			Collect(type, false, found);
			return found.Count > 0 ? found[0] : null;
		}

		public T GetComponentInChildren<T>() { return (T)(object)GetComponentInChildren(typeof(T)); }

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			List<Component> found = new List<Component>();
			Collect(typeof(T), includeInactive, found);
			return found.Cast<T>().ToArray();
		}

		// Depth first, this object first; an inactive object's components are skipped, its children still searched.
		void Collect(Type type, bool includeInactive, List<Component> found)
		{
			if (m_active || includeInactive)
				foreach (Component c in m_components)
					if (type.IsInstanceOfType(c)) found.Add(c);
			foreach (Transform child in m_transform.m_children) child.m_go.Collect(type, includeInactive, found);
		}

		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			if (!Send(methodName, value, value != null) && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		// Calls the method on every script of this active object that has it, enabled or not; true if one had it.
		internal bool Send(string methodName, object value, bool withValue)
		{
			if (!m_active || m_asset) return false;
			bool received = false;
			foreach (Component c in m_components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null && mb.m_awoken && !mb.m_destroyed) received |= mb.Message(methodName, value, withValue, out _);
			}
			return received;
		}

		internal override void DestroyNow()
		{
			if (m_destroyed || m_dying) return;
			m_dying = true;
			foreach (Component c in m_components.ToArray())
				if (!(c is Transform)) c.DestroyNow();
			foreach (Transform child in m_transform.m_children.ToArray()) child.m_go.DestroyNow();
			if (m_transform.m_parent != null) m_transform.m_parent.m_children.Remove(m_transform);
			EngineHost.s_gameObjects.Remove(this);
			m_transform.m_destroyed = true;
			m_destroyed = true;
		}
	}
}
