// Stand-in for UnityEngine's coroutine types: Coroutine, YieldInstruction, WaitForSeconds, WaitForEndOfFrame and AsyncOperation.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_seconds;
		public WaitForSeconds(float seconds) { m_seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	// Done at once unless the engine made it for a load still to come.
	public class AsyncOperation : YieldInstruction
	{
		internal bool m_done = true;
		public bool isDone { get { return m_done; } }
	}

	// A routine run by its MonoBehaviour, resumed by the player loop; yielded enumerators (a WWW too) run nested.
	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour m_owner;
		internal readonly string m_name;
		internal bool m_done;
		readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
		object m_wait;
		int m_frame;
		float m_resumeAt;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine, string name)
		{
			m_owner = owner;
			m_name = name;
			m_stack.Push(routine);
		}

		// Runs the routine up to its next yield.
		internal void Step()
		{
			while (!m_done)
			{
				IEnumerator top = m_stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { EngineHost.LogException(e); m_done = true; return; }
				if (!more)
				{
					m_stack.Pop();
					m_done = m_stack.Count == 0;
					if (m_done) ResumeWaiters();
					continue;
				}
				object yielded = top.Current;
				if (yielded is IEnumerator) { m_stack.Push((IEnumerator)yielded); continue; }
				m_wait = yielded;
				m_frame = Time.frameCount;
				if (yielded is WaitForSeconds) m_resumeAt = Time.time + ((WaitForSeconds)yielded).m_seconds;
				return;
			}
		}

		// A routine waiting on this one goes on at once, in the same frame, as the engine does.
		void ResumeWaiters()
		{
			foreach (Coroutine c in EngineHost.s_coroutines.ToArray())
				if (!c.m_done && c.m_wait == this && c.m_owner && c.m_owner.m_go.m_active) c.Step();
		}

		// Anything but end-of-frame waits at least until the next frame; null or any other value, one frame.
		internal bool Ready(bool endOfFrame)
		{
			if (m_wait is WaitForEndOfFrame) return endOfFrame;
			if (endOfFrame || Time.frameCount <= m_frame) return false;
			if (m_wait is WaitForSeconds) return Time.time >= m_resumeAt;
			if (m_wait is Coroutine) return ((Coroutine)m_wait).m_done;
			if (m_wait is AsyncOperation) return ((AsyncOperation)m_wait).isDone;
			return true;
		}
	}
}
