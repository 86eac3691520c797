/*
 * Runs the main menu scene. It picks the store or the world map as the opening section from global
 * settings and the player's tutorial flags, then loads both menu scenes additively. Sub menus
 * register their GameObjects through AddSubMenu, and EnableHelper shows only the objects filed
 * under the current state. OnLab and OnWorldMap only set m_reqState, and Update applies that
 * request once every load in m_asyncloads is done.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MainMenu : MonoBehaviour
{
    public enum eState
    {
		NONE = 0,
		STORE,
		MAP,
		SUPPLIES,
		NUMSTATES
	};
	
    public const string kGlobalSettings_MenuToLab = "MenuToLab";
	
	public AudioSource		m_music; 
	
    private eState 			m_state		= eState.NONE;
	private eState			m_reqState	= eState.NONE;
	/// <summary>
	/// One list per eState index, created on first registration by AddSubMenu; slots nobody
	/// registered stay null and are skipped by EnableHelper and OnDestroy.
	/// </summary>
	private List<GameObject>[] m_subObjects = new List<GameObject>[(int)(eState.NUMSTATES)];
	
	private List<AsyncOperation>	m_asyncloads = new List<AsyncOperation>(3);
	
	public static MainMenu Instance
	{
		get;
		private set;
	}
	
	void Awake()
	{
		
		// Either debug flag sets MenuToLab, so Start opens the store section.
		if (PlayerPrefs.GetInt("DEBUG_MPTutorial", 0) > 0)
		{
			GlobalSettings.Instance.SetValue(kGlobalSettings_MenuToLab, 1);
			PlayerUser.Instance.PlayerData["extra"]["MPTut"].SetValue(1);
			PlayerUser.Instance.PlayerData["extra"]["sawIntro"].SetValue(1);
		}
		if (PlayerPrefs.GetInt("DEBUG_StoreTutorial", 0) > 0)
		{
			GlobalSettings.Instance.SetValue(kGlobalSettings_MenuToLab, 1);
			PlayerUser.Instance.PlayerData["extra"]["_unlock_Taxi_1"].SetValue(2);
			PlayerUser.Instance.PlayerData["extra"]["MPTut"].SetValue(0);
			PlayerUser.Instance.PlayerData["extra"]["sawIntro"].SetValue(0);
			PlayerUser.Instance.PlayerData["extra"]["StoreTut"].SetValue(1);
			PlayerUser.Instance.PlayerData["extra"]["_unlock_Taxi_1"].SetValue(1);
		}

		//after last lvl finished & MPtutorial didn't start yet show conceal MP btn
		if (PlayerUser.Instance.PlayerData["extra"]["_finLvl_Tutorial_8_gameplay"].AsInt() > 0
			&& PlayerUser.Instance.PlayerData["extra"]["MPTut"].AsInt() == 0)
		{
			GlobalSettings.Instance.SetValue("GoToCampaign", 0); 
			Util_GameObject.FlurryEventWithPlayerLevel("mp_tutorial_lost_FIX");
			PlayerUser.Instance.PlayerData["extra"]["MPTut"].SetValue(1);
		}
	}
	
	void Start ()
    {
		Instance = this;
		
        // Any one of these conditions opens the store; MenuToLab is cleared so later visits fall
        // back to the map unless it is set again.
        if (GlobalSettings.Instance.GetInt(kGlobalSettings_MenuToLab) > 0 ||
			PlayerUser.Instance.PlayerData["extra"]["MPTut"].AsInt() == 1 ||
			PlayerUser.Instance.PlayerData["extra"]["StoreTut"].AsInt() == 1)
		{
			m_reqState = eState.STORE;
			GlobalSettings.Instance.ClearValue(kGlobalSettings_MenuToLab);
		}
        else
		{
			m_reqState = eState.MAP;
		}
		
		// Kept off until EnableHelper activates a state that has registered objects.
		GetComponentInChildren<Camera>().enabled = false;
		
		// kick of the 3rd?????
		Application.LoadLevelAdditive("MenuScreenStore");
		Application.LoadLevelAdditive("MenuScreenWorldMap");
		JALVANEXFlurry.LogEvent("MainMenu", true);
    }
	
	void OnDisable()
	{
		JALVANEXFlurry.EndTimedEvent("MainMenu");
	}
	
	void Update()
	{
		// let the async load complete before moving on...
		if (m_asyncloads != null)
		{
			foreach (var load in m_asyncloads)
			{
				if (!load.isDone)
					return;
			}
			
			// Nulling the list skips the load check on every later frame.
			m_asyncloads = null;
		}

		// garbage collect code extouched, every 150 frames will be about 2.5secs in 60fps.
		if (Time.frameCount%150 == 0)
			System.GC.Collect(1, System.GCCollectionMode.Optimized);
		
		// first time time through
		if (m_state != m_reqState)
		{
			// A state change requested by OnLab or OnWorldMap lands here on the next frame that
			// Update reaches this point.
			m_state = m_reqState;
			EnableHelper();
		}
	}
	
    public void AddSubMenu(MainSubMenu menu)
	{
		// don't clear the one we want
		if (m_subObjects[(int)menu.m_subMenu] == null)
			m_subObjects[(int)menu.m_subMenu] = new List<GameObject>();
		
		
		m_subObjects[(int)menu.m_subMenu].Add(menu.gameObject);
		
		// enable what we need
		m_state = eState.NONE;
		// Because m_state is NONE here, this pass hides objects of other states; the next Update
		// sees m_state differ from m_reqState and shows the requested section, including the newly
		// added objects.
		EnableHelper();
	}
	
	void OnDestroy()
	{
		foreach (var all in m_subObjects)
		{
			if (all != null)
			{
				foreach (var obj in all)
				{
					UnityEngine.Object.Destroy(obj);
				}
			}
		}
	}
	
	void EnableHelper()
	{
		for (int i = 0; i < (int) eState.NUMSTATES; i++)
		{
			if (m_subObjects[i] != null)
			{
				// For example, with m_state MAP, objects in the MAP slot become active and those
				// in STORE and SUPPLIES inactive.
				bool act = (i == (int)m_state);
				
				foreach (var obj in m_subObjects[i])
				{
					obj.active = act;
				}
				
				// enable it only when we're ready...
				if (act)
					GetComponentInChildren<Camera>().enabled = true;
			}
		}
	}
	
	// call activating the lab system
	public void OnLab()
	{
		// Runs with the current m_state; the switch to STORE is applied by Update afterwards.
		EnableHelper();
		m_reqState = eState.STORE;
		
		StartCoroutine(DelayedBringInLabPanel());
		JALVANEXFlurry.LogEvent("SwitchToLab", false);
	}
	
	// call activating the world map system
	public void OnWorldMap()
	{
		if(GameObject.Find("LabRootPanelManager") != null){		// if lab was active
			GameObject LabPanelManager = GameObject.Find("LabRootPanelManager");
			LabPanelManager.GetComponent<UIPanelManager>().Dismiss(UIPanelManager.MENU_DIRECTION.Backwards);
		}
		EnableHelper();
		m_reqState = eState.MAP;
		JALVANEXFlurry.LogEvent("SwitchToMap", false);
    }
	
	public void StopMusic()
	{
		StartCoroutine(FadeOutMusic());
	}
	
	public IEnumerator FadeOutMusic()
	{
		while(true)
		{
			float vol = m_music.volume;
			// Volume drops by 0.5 per second, so a fade from 1.0 lasts about two seconds before
			// Stop.
			vol -= Time.deltaTime * 0.5f;
			m_music.volume = vol;
			if(vol <= 0.0f)
			{
				m_music.Stop();
				break;
			}
			yield return 1;
		}
	}
	
	public IEnumerator DelayedBringInLabPanel()
	{
		yield return 1;
		GameObject LabPanelManager = GameObject.Find("LabRootPanelManager");
		LabPanelManager.GetComponent<UIPanelManager>().BringIn("MainPanel");
	}
}
