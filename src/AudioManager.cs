/*
 * Tracks mute state for three audio types, combining a flag saved in PlayerPrefs with a
 * session-only flag, and applies it to every AudioSource in the scene by matching each source's
 * AudioSourceExtras type. Set calls update the flags and then rescan sources to set volumes, while
 * PauseType records the sources it paused so ResumeType can replay exactly those. All per-type
 * arrays are indexed by the integer value of AudioSourceExtras.eType.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class AudioManager  {
    /// <summary>
    /// Created lazily on the first Instance access and shared afterwards.
    /// </summary>
    private static AudioManager _instance;
    /// <summary>
    /// Entry order must match the eType integer values; a stored value of 1 means muted.
    /// </summary>
    public static string[] MUTE_FLAGS = new string[] { "OptionsMusicMuted", "OptionsSoundMuted", "OptionsSoundResultsMuted" };
    /// <summary>
    /// Session-only mutes that are never written to PlayerPrefs and are ORed with the saved flag.
    /// </summary>
    public bool[] m_tempMuted = new bool[3] { false, false, false };
    /// <summary>
    /// Holds the sources PauseType paused for each type; it stays null when no pause is pending.
    /// </summary>
    private List<AudioSource>[] m_pausedSourcesMap = new List<AudioSource>[3];
    
    public static AudioManager Instance {
        get {
            if (_instance == null) {
                _instance = new AudioManager ();
            }
            return _instance;
        }
    }

    void Start () {

    }

    void Update () {
    }

    public bool GetTypeMuted(AudioSourceExtras.eType audioType) {
        return( m_tempMuted[ (int)audioType ] || GetTypeSavedMuted(audioType) ); 
    }

    public bool GetTypeSavedMuted(AudioSourceExtras.eType audioType) {
        // A missing key reads as 0, so types start unmuted.
        return( PlayerPrefs.GetInt(MUTE_FLAGS[(int)audioType], 0) == 1 );
    }

    public void SetTypeMuted(AudioSourceExtras.eType audioType, bool val) {
        PlayerPrefs.SetInt(MUTE_FLAGS[(int)audioType], val?1:0);

        //sound FX for results muted flag follows sound FX muted flag (for now)
        if ( audioType == AudioSourceExtras.eType.SFX ) {
            // The recursion stops after one level because SFX_RESULTS is not SFX.
            SetTypeMuted(AudioSourceExtras.eType.SFX_RESULTS, val);
        }

        UpdateExistingAudios(audioType);
    }

    public void SetTypeTempMuted(AudioSourceExtras.eType audioType, bool val)    {
        m_tempMuted[(int)audioType] = val;
        UpdateExistingAudios(audioType);
    }

    public void UpdateExistingAudios(AudioSourceExtras.eType audioType)
    {
        // Computed once before the scan because every matching source gets the same answer.
        bool bPlayingAllowed = !GetTypeMuted(audioType);

        AudioSource[] sources = (AudioSource[]) GameObject.FindObjectsOfType(typeof(AudioSource));
        foreach (AudioSource audioSource in sources)
        {
            AudioSourceExtras extraComp = audioSource.GetComponent<AudioSourceExtras>();
            if ( extraComp == null )
            {
                Debug.LogWarning("AudioSource needs AudioSourceExtras Component " + audioSource.name);
                continue;
            }

            if ( extraComp.m_SoundType != audioType ) continue;

            if ( bPlayingAllowed ){
                audioSource.volume = extraComp.m_originalVolume;
            } else {
                // Volume is zeroed instead of stopping playback, so unmuting restores
                // m_originalVolume while the sound keeps playing.
                audioSource.volume = 0;
            }
        }     
    }

    public float GetVolumeForType(AudioSourceExtras.eType audioType)    {      
        bool bMuted = GetTypeMuted(audioType); 
        // Convert.ToSingle maps true to 1 and false to 0, so an unmuted type gives 1 and a muted
        // one gives 0.
        return Convert.ToSingle(!bMuted); 
    }

    public bool GetSfxMuted() {
        return GetTypeMuted(AudioSourceExtras.eType.SFX);
    }

    public bool GetMusicMuted() {
        return GetTypeMuted(AudioSourceExtras.eType.MUSIC);
    }

    public float GetSfxVolume() {
        return GetVolumeForType(AudioSourceExtras.eType.SFX);
    }

    public float GetMusicVolume() {
        return GetVolumeForType(AudioSourceExtras.eType.MUSIC);
    }

    public void PlayRandomSoundOneShot( GameObject go, AudioClip[] clips )
    {   
        if (clips == null || clips.Length == 0)
            return;
        
        // The int overload of Random.Range excludes the maximum, so three clips give an index of
        // 0, 1 or 2.
        go.audio.PlayOneShot( clips[UnityEngine.Random.Range(0, clips.Length)] );
    }
   
    public void PauseType(AudioSourceExtras.eType eAudioType) {
        int iAudioTypeIndex = (int)eAudioType;
        if (m_pausedSourcesMap[iAudioTypeIndex] == null) m_pausedSourcesMap[iAudioTypeIndex] = new List<AudioSource>(); 
        AudioSource[] sources = (AudioSource[]) GameObject.FindObjectsOfType(typeof(AudioSource)); 
        foreach(AudioSource audioSource in sources) {             
            AudioSourceExtras extraComp = audioSource.GetComponent<AudioSourceExtras>();
            if (extraComp == null) {
                continue;
            }
             
            if(extraComp.m_SoundType != eAudioType) {
                continue; //not of asked type
            }
                        
            // Sources that are already paused are skipped, so a second PauseType before ResumeType
            // does not add them twice.
            if(audioSource.isPlaying == false)
            {
                continue;
            }
            
            audioSource.Pause();
            m_pausedSourcesMap[iAudioTypeIndex].Add(audioSource);                     
        }
    }
    
    public void ResumeType(AudioSourceExtras.eType eAudioType) {
        int iAudioTypeIndex = (int)eAudioType;
        
        if(m_pausedSourcesMap[iAudioTypeIndex] == null) {
            return;
        }
        
        foreach(AudioSource audioSource in m_pausedSourcesMap[iAudioTypeIndex]) {
            // Destroyed sources compare equal to null in Unity and are skipped.
            if(audioSource == null) {
                continue;
            }
        
            audioSource.Play();
        }
        // Clearing the list lets the next PauseType start a fresh one.
        m_pausedSourcesMap[iAudioTypeIndex] = null;
    }
}
