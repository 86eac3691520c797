// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour: parts of a GameObject, and the scripts the player loop calls by message name.
using System;
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject m_go;

		public GameObject gameObject { get { return m_go; } }
		public Transform transform { get { return m_go.m_transform; } }

		public Renderer renderer { get { return m_go.renderer; } }
		public Collider collider { get { return m_go.collider; } }
		public AudioSource audio { get { return m_go.audio; } }
		public Rigidbody rigidbody { get { return m_go.rigidbody; } }
		public Camera camera { get { return m_go.camera; } }
		public ParticleEmitter particleEmitter { get { return m_go.particleEmitter; } }

		public Component GetComponent(Type type) { return m_go.GetComponent(type); }
		public T GetComponent<T>() { return m_go.GetComponent<T>(); }
		public T[] GetComponents<T>() { return m_go.GetComponents<T>(); }
		public Component GetComponentInChildren(Type type) { return m_go.GetComponentInChildren(type); }
		public T GetComponentInChildren<T>() { return m_go.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return m_go.GetComponentsInChildren<T>(includeInactive); }

		internal override void DestroyNow()
		{
			if (m_destroyed || m_dying) return;
			if (this is Transform) { Debug.LogError("Destroying a Transform is not allowed: destroy its GameObject."); return; }
			m_dying = true;
			MonoBehaviour mb = this as MonoBehaviour;
			if (mb != null)
			{
				mb.UpdateEnabled();
				if (mb.m_awoken) mb.Message("OnDestroy", null, false, out _);
				EngineHost.StopCoroutines(mb, null);
				EngineHost.s_invokes.RemoveAll(i => ReferenceEquals(i.m_owner, mb));
				EngineHost.s_behaviours.Remove(mb);
			}
			m_go.m_components.Remove(this);
			m_destroyed = true;
		}
	}

	public class Behaviour : Component
	{
		internal bool m_enabled = true;

		public bool enabled
		{
			get { return m_enabled; }
			set
			{
				if (m_enabled == value) return;
				m_enabled = value;
				MonoBehaviour mb = this as MonoBehaviour;
				if (mb != null) mb.UpdateEnabled();
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool m_awoken, m_started;
		internal bool m_enableCalled;   // OnEnable sent and OnDisable not yet

		// Awake once, when the object is first active; then OnEnable if enabled.
		internal void Wake()
		{
			if (m_awoken || m_destroyed || m_dying || m_go.m_asset || !m_go.m_active) { UpdateEnabled(); return; }
			m_awoken = true;
			Message("Awake", null, false, out _);
			UpdateEnabled();
		}

		internal void UpdateEnabled()
		{
			bool on = m_awoken && m_enabled && !m_dying && !m_destroyed && m_go.m_active;
			if (on == m_enableCalled) return;
			m_enableCalled = on;
			Message(on ? "OnEnable" : "OnDisable", null, false, out _);
		}

		// Calls the script's method of that name, if it has one; exceptions are logged, as the engine does.
		internal bool Message(string methodName, object value, bool preferValue, out object result)
		{
			result = null;
			MethodInfo method = EngineHost.FindMethod(GetType(), methodName, preferValue);
			if (method == null) return false;
			try { result = method.Invoke(this, method.GetParameters().Length == 0 ? null : new[] { value }); }
			catch (TargetInvocationException e) { EngineHost.LogException(e.InnerException); }
			catch (ArgumentException e) { EngineHost.LogException(e); }
			return true;
		}

		public Coroutine StartCoroutine(IEnumerator routine) { return EngineHost.StartCoroutine(this, routine, null); }

		public Coroutine StartCoroutine(string methodName, object value = null)
		{
			if (!Message(methodName, value, value != null, out object routine) || !(routine is IEnumerator))
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			return EngineHost.StartCoroutine(this, (IEnumerator)routine, methodName);
		}

		public void StopCoroutine(string methodName) { EngineHost.StopCoroutines(this, methodName); }

		public void StopAllCoroutines() { EngineHost.StopCoroutines(this, null); }

		public void Invoke(string methodName, float time)
		{
			EngineHost.s_invokes.Add(new EngineHost.Invocation { m_owner = this, m_method = methodName, m_due = Time.time + time });
		}
	}
}
