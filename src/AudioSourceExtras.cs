using UnityEngine;

// Tags an AudioSource with its sound type and keeps the volume it plays at when not muted,
// so AudioManager can mute, restore and pause sources by type.
public class AudioSourceExtras : MonoBehaviour
{
	// order fixed by AudioManager.MUTE_FLAGS
	public enum eType
	{
		MUSIC = 0,
		SFX = 1,
		SFX_RESULTS = 2
	};

	public eType m_SoundType = eType.SFX;
	[HideInInspector] public float m_originalVolume = 1.0f;

	void Awake()
	{
		if (audio != null)
		{
			m_originalVolume = audio.volume;
		}
	}

	void Start()
	{
		// the type may be set just after this is added, so the saved mute is applied here
		if (audio != null && AudioManager.Instance.GetTypeMuted(m_SoundType))
		{
			audio.volume = 0.0f;
		}
	}
}
