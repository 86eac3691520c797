/*
 * Counts nested pause requests, so the game pauses on the first request and resumes on the last.
 * The NoMenu pair freezes Time.timeScale and pauses audio only when offline or when the local
 * player's waiting was interrupted, and restores the stored scale later. PauseGame and UnpauseGame
 * wrap them to bring in the single- or multiplayer pause panel and dismiss it. Button handlers
 * unpause before loading, quitting or surrendering, so the count and time scale are restored
 * first.
 */
using UnityEngine;

public class PauseHandler : MonoBehaviour {
	
	public static PauseHandler Instance { get; private set; }
	
	public UIPanelManager m_panelMgr;
	public UIPanel m_pausePanel;
	public UIPanel m_mpPausePanel;
	
	private static float m_storedTimeScale;
	
	private static bool m_bTimeScaleStored;
	
	private static int m_pauseCount;
	
	// Use this for initialization
	void Start () 
	{
		Instance = this;
	}
	
	public static bool bIsPaused { get { return m_pauseCount > 0; } }
	
	public static void PauseGameNoMenu()
	{
		Debug.Log("PauseGameNoMenu m_pauseCount= " + m_pauseCount + " m_storedTimeScale=" + m_storedTimeScale + " Time.timeScale=" + Time.timeScale );
		// Only the change from 0 to 1 touches time and audio, and later calls just raise the
		// count. Online and not interrupted, only the count changes and time keeps running.
		if ( m_pauseCount == 0 )
		{
			if ( PhotonNetwork.PeerState.Disconnected == PhotonNetwork.connectionState
			    || NetPlayer.LocalPlayer.m_bWaitingInterrupted  )
			{
				m_storedTimeScale = Time.timeScale;
				m_bTimeScaleStored = true;
				Time.timeScale = 0;
				AudioManager.Instance.PauseType(AudioSourceExtras.eType.SFX);
				AudioManager.Instance.PauseType(AudioSourceExtras.eType.MUSIC);
			}
		}
		++m_pauseCount;
	}
	
	public static void PauseGameNoPH(){
		if (m_pauseCount == 0){
			Instance.m_panelMgr.BringIn(Instance.m_pausePanel);
		}
		PauseGameNoMenu();
	}
	
	public static void PauseGame()
	{
		if ( m_pauseCount == 0 )
		{
			if ( PhotonNetwork.connected )
			{
				Instance.m_panelMgr.BringIn( Instance.m_mpPausePanel );
			}
			else
			{
				Instance.m_panelMgr.BringIn( Instance.m_pausePanel );
			}
		}
		
		PauseGameNoMenu();
	}
	
	public static void UnpauseGameNoMenu()
	{
		if (m_pauseCount > 0)
		{
			--m_pauseCount;
			
			if ( m_pauseCount <= 0 )
			{
				AudioManager.Instance.ResumeType(AudioSourceExtras.eType.SFX);
				AudioManager.Instance.ResumeType(AudioSourceExtras.eType.MUSIC);
				
				// The stored scale comes back only when offline or while time is still frozen at
				// 0, so a scale changed elsewhere while connected is kept.
				if ( m_bTimeScaleStored && ( PhotonNetwork.PeerState.Disconnected == PhotonNetwork.connectionState || Time.timeScale == 0 ) )
					Time.timeScale = m_storedTimeScale;
				m_bTimeScaleStored = false;
			}
		}
	}
	
	public static void UnpauseGame()
	{
		if (m_pauseCount > 0)
		{
			UnpauseGameNoMenu();
			// The panel is dismissed only when the last pause is released.
			if ( m_pauseCount <= 0 )
				Instance.m_panelMgr.Dismiss();
		}
	}
	
	public void OnResumeButton()
	{
		UnpauseGame();
	}

	public void OnQuitButton()
	{
		Util_GameObject.FlurryEventWithPlayerLevel("SP_quitmission");
		UnpauseGame();
		Application.Quit();
	}
	
	// Survival info is different from the rest
	public void OnRestartLevel()
	{
		if(LevelSetup.theLevel is LevelSetup_Survival){
			Util_GameObject.FlurryEventWithPlayerLevel("SP_Survival_retry_frompause");
			UnpauseGame();
			LoadingHelpers.LoadWithLoadScreen(Application.loadedLevelName);
		}else{
			Util_GameObject.FlurryEventWithPlayerLevel("SP_restartmission");
			UnpauseGame();
			UISinglePlayerMission mission = UISinglePlayerMission.GetCurrentMission();
			mission.StartMissionThroughEmptyLevel();
		}
	}
	
	public void OnMenuButton()
	{
		Util_GameObject.FlurryEventWithPlayerLevel("SP_quitmission");
		UnpauseGame();
		LoadingHelpers.ReturnToMain();
	}
	
	public void OnSurrenderButton()
	{
		Util_GameObject.FlurryEventWithPlayerLevel("MP_quit");
		UnpauseGame();
		if ( null != NetPlayer.LocalPlayer )
		{
			NetPlayer.LocalPlayer.SurrenderGame();
		}
	}
}
