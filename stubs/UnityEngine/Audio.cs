// Stands in for Unity's audio: sources keep what is playing and for how long; no sound is made.
namespace UnityEngine
{
	// a clip's name and length in seconds; missing art is a silent placeholder
	public class AudioClip : Object
	{
		public float length { get; set; }
	}

	// Playback runs on real time (Time.realtimeSinceStartup), as sound ignores the time scale: a clip that does
	// not loop ends after its length, a one-shot counts as playing until its clip's length has passed.
	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public bool loop;

		bool m_playing;
		bool m_paused;
		float m_started;
		float m_playedBefore;
		float m_oneShotsEnd = -1f;

		static float Now
		{
			get { return Time.realtimeSinceStartup; }
		}

		float Elapsed
		{
			get { return m_playedBefore + (m_paused ? 0f : Mathf.Max(0f, Now - m_started)); }
		}

		public bool isPlaying
		{
			get
			{
				if (m_playing && !m_paused && !loop && (clip == null || Elapsed > clip.length))
					m_playing = false;
				return (m_playing && !m_paused) || Now < m_oneShotsEnd;
			}
		}

		// plays the clip from the start, or on from where Pause left it
		public void Play()
		{
			Play(0UL);
		}

		// after a delay given in samples at 44.1 kHz
		public void Play(ulong delay)
		{
			if (!m_paused)
				m_playedBefore = 0f;
			m_playing = true;
			m_paused = false;
			m_started = Now + delay / 44100f;
		}

		public void Pause()
		{
			if (m_playing && !m_paused)
			{
				m_playedBefore = Elapsed;
				m_paused = true;
			}
		}

		public void Stop()
		{
			m_playing = false;
			m_paused = false;
			m_playedBefore = 0f;
			m_oneShotsEnd = -1f;
		}

		public void PlayOneShot(AudioClip clip)
		{
			if (clip != null)
				m_oneShotsEnd = Mathf.Max(m_oneShotsEnd, Now + clip.length);
		}
	}
}
