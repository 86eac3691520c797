// Stands in for Unity's legacy animation: which clips play and how far they are, advancing with Time; no pose is computed.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum WrapMode
	{
		Default = 0,
		Once = 1,
		Clamp = 1,
		Loop = 2,
		PingPong = 4,
		ClampForever = 8
	}

	// a clip's name and length in seconds; missing art is a placeholder
	public class AnimationClip : Object
	{
		public float length { get; set; }
	}

	public class AnimationEvent
	{
		public float floatParameter;
		public string stringParameter = string.Empty;
		public Object objectReferenceParameter;
	}

	public class AnimationState
	{
		readonly Animation m_owner;
		float m_time;
		bool m_enabled;

		public readonly AnimationClip clip;
		public string name;
		public float speed = 1f;
		public WrapMode wrapMode;

		internal AnimationState(Animation owner, AnimationClip clip, string name)
		{
			m_owner = owner;
			this.clip = clip;
			this.name = name;
		}

		public float length
		{
			get { return clip != null ? clip.length : 0f; }
		}

		public float time
		{
			get { m_owner.Sync(); return m_time; }
			set { m_owner.Sync(); m_time = value; }
		}

		public float normalizedTime
		{
			get { return length > 0f ? time / length : 0f; }
			set { time = value * length; }
		}

		internal bool Playing
		{
			get { return m_enabled; }
		}

		internal void Start()
		{
			m_enabled = true;
		}

		internal void Halt()
		{
			m_enabled = false;
			m_time = 0f;
		}

		// a clip that plays once ends when its time passes its length
		internal void Advance(float dt)
		{
			if (!m_enabled)
				return;
			float step = dt * speed;
			m_time += step;
			if ((wrapMode == WrapMode.Default || wrapMode == WrapMode.Once) && step > 0f && m_time >= length)
				Halt();
		}
	}

	// Play and CrossFade stop the other clips (no blending is computed); queued clips start once nothing else plays.
	public class Animation : Behaviour, IEnumerable
	{
		readonly List<AnimationState> m_states = new List<AnimationState>();
		readonly Queue<string> m_queued = new Queue<string>();
		float m_lastSync = -1f;

		// brings every state up to the current Time
		internal void Sync()
		{
			float now = Time.time;
			float dt = m_lastSync < 0f ? 0f : Mathf.Max(0f, now - m_lastSync);
			m_lastSync = now;
			if (dt <= 0f)
				return;
			foreach (AnimationState s in m_states)
				s.Advance(dt);
			if (m_queued.Count > 0 && !AnyPlaying())
			{
				AnimationState next = Find(m_queued.Dequeue());
				if (next != null)
				{
					next.Halt();
					next.Start();
				}
			}
		}

		bool AnyPlaying()
		{
			foreach (AnimationState s in m_states)
			{
				if (s.Playing)
					return true;
			}
			return false;
		}

		AnimationState Find(string name)
		{
			foreach (AnimationState s in m_states)
			{
				if (s.name == name)
					return s;
			}
			return null;
		}

		public AnimationState this[string name]
		{
			get { Sync(); return Find(name); }
		}

		public void AddClip(AnimationClip clip, string newName)
		{
			Sync();
			m_states.RemoveAll(s => s.name == newName);
			m_states.Add(new AnimationState(this, clip, newName));
		}

		public bool isPlaying
		{
			get { Sync(); return AnyPlaying(); }
		}

		public bool IsPlaying(string name)
		{
			AnimationState s = this[name];
			return s != null && s.Playing;
		}

		// an already playing clip goes on from where it is
		public bool Play(string name)
		{
			AnimationState state = this[name];
			if (state == null)
			{
				Debug.LogWarning("The animation state " + name + " could not be played because it couldn't be found!");
				return false;
			}
			m_queued.Clear();
			foreach (AnimationState s in m_states)
			{
				if (s != state)
					s.Halt();
			}
			state.Start();
			return true;
		}

		public void CrossFade(string name)
		{
			Play(name);
		}

		public AnimationState CrossFadeQueued(string name, float fadeLength)
		{
			AnimationState state = this[name];
			if (state == null)
				return null;
			if (AnyPlaying())
				m_queued.Enqueue(name);
			else
				Play(name);
			return state;
		}

		public void Stop()
		{
			Sync();
			m_queued.Clear();
			foreach (AnimationState s in m_states)
				s.Halt();
		}

		public IEnumerator GetEnumerator()
		{
			Sync();
			return new List<AnimationState>(m_states).GetEnumerator();
		}
	}
}
