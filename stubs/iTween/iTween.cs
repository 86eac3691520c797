// Stand-in for the iTween tweening library: moves and scales objects over time in the player loop.
using System;
using System.Collections;
using UnityEngine;

// One running tween, added to the object it moves; it removes itself when done.
public class iTween : MonoBehaviour
{
	public enum EaseType
	{
		easeInQuad,
		easeOutCubic,
		easeInOutCubic,
		easeOutExpo,
		easeInElastic,
	}

	enum Kind { MoveTo, ScaleFrom, ScaleAdd }

	Kind m_kind;
	Hashtable m_args;
	float m_elapsed;
	bool m_started;
	Vector3 m_from;
	Vector3 m_to;
	Vector3[] m_path;

	// Arguments as name/value pairs: Hash("time", 1f, "delay", 0.5f, ...).
	public static Hashtable Hash(params object[] args)
	{
		Hashtable table = new Hashtable(args.Length / 2);
		for (int i = 0; i + 1 < args.Length; i += 2)
		{
			table[args[i]] = args[i + 1];
		}
		return table;
	}

	// "position" (or "path", an array of points passed through in turn), "islocal", "orienttopath".
	public static void MoveTo(GameObject target, Hashtable args) { Launch(target, args, Kind.MoveTo); }

	// Jumps to "scale" and tweens back to the current scale.
	public static void ScaleFrom(GameObject target, Hashtable args) { Launch(target, args, Kind.ScaleFrom); }

	public static void ScaleAdd(GameObject target, Vector3 amount, float time)
	{
		Launch(target, Hash("amount", amount, "time", time), Kind.ScaleAdd);
	}

	static void Launch(GameObject target, Hashtable args, Kind kind)
	{
		// Argument names are not case sensitive ("easeType" and "easetype").
		Hashtable lowered = new Hashtable();
		foreach (DictionaryEntry e in args)
		{
			lowered[e.Key.ToString().ToLowerInvariant()] = e.Value;
		}
		iTween tween = target.AddComponent<iTween>();
		tween.m_kind = kind;
		tween.m_args = lowered;
	}

	float Number(string name, float fallback)
	{
		return m_args.Contains(name) ? Convert.ToSingle(m_args[name]) : fallback;
	}

	bool Flag(string name)
	{
		return m_args.Contains(name) && Convert.ToBoolean(m_args[name]);
	}

	void Update()
	{
		m_elapsed += Time.deltaTime;
		float delay = Number("delay", 0f);
		if (m_elapsed < delay)
		{
			return;
		}
		if (!m_started)
		{
			Begin();
			m_started = true;
		}
		float time = Number("time", 1f);
		float t = time > 0f ? Mathf.Clamp01((m_elapsed - delay) / time) : 1f;
		Apply(Ease(t));
		if (t >= 1f)
		{
			Complete();
		}
	}

	void Begin()
	{
		switch (m_kind)
		{
			case Kind.MoveTo:
				m_from = Flag("islocal") ? transform.localPosition : transform.position;
				m_to = m_args.Contains("position") ? (Vector3)m_args["position"] : m_from;
				Vector3[] path = m_args["path"] as Vector3[];
				if (path != null && path.Length > 0)
				{
					m_path = new Vector3[path.Length + 1];
					m_path[0] = m_from;
					path.CopyTo(m_path, 1);
				}
				break;
			case Kind.ScaleFrom:
				m_to = transform.localScale;
				m_from = (Vector3)m_args["scale"];
				transform.localScale = m_from;
				break;
			case Kind.ScaleAdd:
				m_from = transform.localScale;
				m_to = m_from + (Vector3)m_args["amount"];
				break;
		}
	}

	void Apply(float e)
	{
		Vector3 value = m_path != null ? PointOnPath(Mathf.Clamp01(e)) : m_from + (m_to - m_from) * e;
		if (m_kind != Kind.MoveTo)
		{
			transform.localScale = value;
			return;
		}
		Vector3 previous = Flag("islocal") ? transform.localPosition : transform.position;
		if (Flag("orienttopath") && (value - previous).sqrMagnitude > 0f)
		{
			transform.rotation = Quaternion.LookRotation(value - previous);
		}
		if (Flag("islocal"))
		{
			transform.localPosition = value;
		}
		else
		{
			transform.position = value;
		}
	}

	// The point at fraction f of the path's length, along straight segments.
	Vector3 PointOnPath(float f)
	{
		float total = 0f;
		for (int i = 1; i < m_path.Length; i++)
		{
			total += (m_path[i] - m_path[i - 1]).magnitude;
		}
		float left = f * total;
		for (int i = 1; i < m_path.Length; i++)
		{
			float len = (m_path[i] - m_path[i - 1]).magnitude;
			if (left <= len && len > 0f)
			{
				return m_path[i - 1] + (m_path[i] - m_path[i - 1]) * (left / len);
			}
			left -= len;
		}
		return m_path[m_path.Length - 1];
	}

	float Ease(float t)
	{
		object ease = m_args["easetype"];
		switch (ease is EaseType ? (EaseType)ease : EaseType.easeOutExpo)
		{
			case EaseType.easeInQuad: return t * t;
			case EaseType.easeOutCubic: return 1f + Mathf.Pow(t - 1f, 3f);
			case EaseType.easeInOutCubic: return t < 0.5f ? 4f * t * t * t : 1f + 4f * Mathf.Pow(t - 1f, 3f);
			case EaseType.easeInElastic:
				if (t <= 0f || t >= 1f) return t;
				return -Mathf.Pow(2f, 10f * (t - 1f)) * Mathf.Sin((t - 1.075f) * 2f * Mathf.PI / 0.3f);
			default: return t >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * t);
		}
	}

	// Calls "oncomplete" by name on "oncompletetarget" (or the moved object), with "oncompleteparams".
	void Complete()
	{
		Destroy(this);
		string method = m_args["oncomplete"] as string;
		if (method == null)
		{
			return;
		}
		GameObject receiver = m_args["oncompletetarget"] as GameObject;
		if (receiver == null)
		{
			receiver = gameObject;
		}
		receiver.SendMessage(method, m_args["oncompleteparams"], SendMessageOptions.DontRequireReceiver);
	}
}
