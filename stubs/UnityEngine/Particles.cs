// Stands in for Unity's legacy particles: how many particles live, from the emission rate and their energy over Time; none are drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	// While emit is on it makes minEmission..maxEmission particles a second, each living minEnergy..maxEnergy seconds.
	public class ParticleEmitter : Component
	{
		public float minEmission = 50f;
		public float maxEmission = 50f;
		public float minEnergy = 3f;
		public float maxEnergy = 3f;

		bool m_emit = true;
		float m_last = -1f;
		float m_carry;
		readonly List<float> m_deaths = new List<float>();

		public bool emit
		{
			get { return m_emit; }
			set { Sync(); m_emit = value; }
		}

		public int particleCount
		{
			get { Sync(); return m_deaths.Count; }
		}

		void Sync()
		{
			float now = Time.time;
			float dt = now - m_last;
			if (m_last < 0f || dt < 0f)
			{
				m_last = now;
				return;
			}
			if (m_emit && dt > 0f)
			{
				// only particles born within the longest life can still be alive
				float from = Mathf.Max(m_last, now - maxEnergy);
				float span = now - from;
				float n = m_carry + Random.Range(minEmission, maxEmission) * span;
				int count = Mathf.FloorToInt(n);
				m_carry = n - count;
				for (int i = 0; i < count; ++i)
				{
					float death = from + span * (i + 1) / count + Random.Range(minEnergy, maxEnergy);
					if (death > now)
						m_deaths.Add(death);
				}
			}
			m_last = now;
			m_deaths.RemoveAll(d => d <= now);
		}
	}

	// autodestruct is kept as state
	public class ParticleAnimator : Component
	{
		public bool autodestruct;
	}

	public class ParticleRenderer : Renderer
	{
	}
}
