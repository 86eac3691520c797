/*
 * Plays background music from a queue that Start fills in random order. While the level has time
 * left before the invasion, it first loops the start-game music. Update does nothing until
 * PlayNextTrack sets m_bPlaying. After that it waits m_silentTime seconds of silence between
 * tracks, and at game over it fades out into looping end music.
 */
using UnityEngine;
using System.Collections.Generic;

public class MusicControl : MonoBehaviour
{
	public AudioClip[] m_music;
	public AudioClip m_startGameMusic;
	public AudioClip m_endMusic;
	public float m_silentTime;
	public float m_timeToEndMusic;
	
	private float m_timer;
	private float m_endTimer;
	private bool m_bPlaying;

	Queue<AudioClip> m_trackList = new Queue<AudioClip>();
	
	void Start ()
	{
		gameObject.GetComponent<AudioSourceExtras>().m_SoundType = AudioSourceExtras.eType.MUSIC;

		// set up track list
		for( int i = 0; i < m_music.Length; ++i )
		{
			// Each picked slot is nulled, and a pick that lands on a null slot steps forward
			// cyclically. For example, with length 3 and slot 2 taken, a pick of 2 moves to slot
			// 0. m_music is left all null afterwards.
			if( !System.Array.Exists( m_music, c => c != null ) )
				break;
			int pick = Random.Range( 0, m_music.Length );
			while( m_music[ pick ] == null )
				pick = ( pick + 1 ) % m_music.Length;

			m_trackList.Enqueue( m_music[ pick ] );
			m_music[ pick ] = null;
		}
		
		MusicSettingChanged();
		
		// if playing, start with start game music
		if( LevelSetup.theLevel != null && LevelSetup.theLevel.RemainingTimeToInvasion > 0.0f )
		{
			PlayClip( m_startGameMusic );
			audio.loop = true;
		}
	}
	
	void PlayClip( AudioClip clip )
	{
		audio.clip = clip;
		
		// Because each played clip is requeued, PlayNextTrack rotates through the tracks, and the
		// start music joins that rotation.
		m_trackList.Enqueue( clip );
		audio.volume = AudioManager.Instance.GetMusicMuted() ? 0.0f : gameObject.GetComponent<AudioSourceExtras>().m_originalVolume;
		Debug.Log( "music volume " + audio.volume ); 
		audio.Play();
	}
	
	public void PlayNextTrack()
	{
		AudioClip clip = m_trackList.Dequeue();
		PlayClip( clip );

		audio.loop = false;
		m_timer = 0.0f;
		m_bPlaying = true;
	}
	
	public void MusicSettingChanged()
	{}
	
	void OnEnable()
	{}
	
	void OnDisable()
	{}
	
	void Update ()
	{
		if( m_bPlaying == false )
			return;
		
		// game over
		if( LevelSetup.theLevel != null && LevelSetup.theLevel.GameOver )
		{
			// fade out
			if( audio.isPlaying && m_endTimer == 0.0f )
			{
				// Volume drops one unit per second, so fading from 1.0 takes about a second.
				// Reaching zero stamps m_endTimer, which starts the m_timeToEndMusic wait.
				audio.volume = audio.volume - Time.deltaTime * 1;
				if( audio.volume <= 0.0f )
				{
					m_endTimer = JALVANEXTime.realtimeSinceStartup;
					audio.Stop();
				}
			}
			
			// start end music
			else if( JALVANEXTime.realtimeSinceStartup - m_endTimer > m_timeToEndMusic )
			{
				audio.volume = AudioManager.Instance.GetMusicMuted() ? 0.0f : gameObject.GetComponent<AudioSourceExtras>().m_originalVolume;
				audio.clip = m_endMusic;
				audio.loop = true;
				audio.Play();
				
				enabled = false;
			}
			return;
		}

		if( !audio.isPlaying )
		{
			m_timer += Time.deltaTime;
			if( m_timer >= m_silentTime )
				PlayNextTrack();
		}
	}
}
