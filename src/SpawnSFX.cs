using UnityEngine;

public class SpawnSFX : MonoBehaviour
{
    public AudioClip m_sfx;
    public bool m_bLooping;
    public bool m_bWaitForCurrentSfxComplete;
    public float m_volume = 1.0f;

    // Use this for initialization
    void Start()
    {
        GameObject clip = new GameObject();
        clip.transform.position = transform.position;
        AudioSource src = clip.AddComponent<AudioSource>();
        src.clip = m_sfx;
        if (m_bWaitForCurrentSfxComplete)
        {
            // delay by the clip length, assuming 44.1khz
            src.Play((ulong)(44100f * src.clip.length));
        }
        else
        {
            src.Play();
        }
        src.loop = m_bLooping;
        src.volume = m_volume;

        // set it up so we can kill it if multiple of these overlap
        // Do this so we can use AudioSourceExtras to pause all our audiosources while paused, so NGUI knows we expect volume to be zero
        AudioSourceExtras ase = clip.AddComponent<AudioSourceExtras>();
        ase.m_SoundType = AudioSourceExtras.eType.SFX;
        if (!m_bLooping)
        {
            clip.AddComponent<FXKeepAliveWithSound>();
        }
    }
}
