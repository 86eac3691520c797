using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;


public class LoadingHelpers : Photon.MonoBehaviour {
    //Count the number of loading screen
    //Change it here when a new loading screen is added!!
	private const int NUM_LOADING_SCREENS = 11;
    private const string TOSTORE_LOADING_SCREEN	= "GenericLoading7";

	public delegate void StaticCleanupDelegate();
	public static StaticCleanupDelegate m_staticCleanupDel;
	
    public void LoadLevelFromFSM(string level)
    {
		StartCoroutine(LoadLevelFromFSMImpl(level));
	}

    IEnumerator LoadLevelFromFSMImpl(string level)
    {
        yield return StartCoroutine(LoadThroughEmptyLevel_impl(level));
		GetComponent<PlayMakerFSM>().Fsm.Event("LOAD_FINALIZE");
    }

    public static void ReturnToMain()
    {
		GameConfig.Instance.RefreshOffers(false);
        PhotonNetwork.Disconnect();
        NetPlayer.TearDownPlayers();
		
		if ( GlobalSettings.Instance.GetInt( "MenuToLab" ) > 0 )
		{
	        LoadWithLoadScreen("MainMenu", TOSTORE_LOADING_SCREEN);
		}
		else
		{
			LoadWithLoadScreen("MainMenu");
		}

        Time.timeScale = 1;
    }

    public static void ReturnToLogin()
    {
        PhotonNetwork.Disconnect();
        NetPlayer.TearDownPlayers();
        LoadWithLoadScreen("intro_login");
        Time.timeScale = 1;
    }

    public static void LoadWithChallengeEdit(string lvl)
    {
        Application.LoadLevel(lvl);
        Application.LoadLevelAdditiveAsync("challengeEdit");
    }

    public static void LoadWithChallengePlay(string lvl)
    {
        Application.LoadLevel(lvl);
        Application.LoadLevelAdditiveAsync("challengePlay");
    }

    public static void LoadWithChallengePlay(string lvl, string challengeDataBlob)
    {
        Application.LoadLevel(lvl);
        // Kludge to pass the active challenge to challengePlay via.
        // the ChallengeEditUi static class; only need this once so we're
        // not going to be too fussy.
        ChallengeEditUi.m_nextChallengePayload = challengeDataBlob;
        Application.LoadLevelAdditiveAsync("challengePlay");
    }

    void PrintDestroyedAndUndeletedRoots()
    {
        List<GameObject> rootObjs = new List<GameObject>();
        //types
        object[] candidates = Resources.FindObjectsOfTypeAll(typeof(GameObject));
        List<GameObject> undeletedObjs = new List<GameObject>(candidates as GameObject[]);
        //sort by name
        undeletedObjs.Sort(delegate(GameObject g1, GameObject g2)
        {
            return g1.name.CompareTo(g2.name);
        });


        //which are undeleted objects?
        Debug.Log("PrintDestroyedAndUndeletedRoots " + undeletedObjs.Count);
        int idx = 0;
        foreach (GameObject x in undeletedObjs)
        {
            GameObject root = x;
            //climb up parents
            while (root.transform.parent != null)
            {
                root = root.transform.parent.gameObject;
            }
            //add to roots if not already there
            if (!rootObjs.Contains(root))
            {
                rootObjs.Add(root);
            }
        }

        //which are undeleted roots
        idx = 0;
        foreach (GameObject root in rootObjs)
        {
            Debug.LogWarning("root " + idx++ + " " + root.name);
        }
    }
    void PrintDestroyedAndUndeletedObjects()
    {
        List<GameObject> rootObjs = new List<GameObject>();
        //types
        object[] candidates = Resources.FindObjectsOfTypeAll(typeof(GameObject));
        List<GameObject> undeletedObjs = new List<GameObject>(candidates as GameObject[]);
        //sort by name
        undeletedObjs.Sort(delegate(GameObject g1, GameObject g2)
        {
            return g1.name.CompareTo(g2.name);
        });


        //which are undeleted objects?
        Debug.Log("PrintDestroyedAndUndeletedRoots " + undeletedObjs.Count);
        int idx = 0;
        foreach (GameObject x in undeletedObjs)
        {
            GameObject root = x;
            //add to roots if not already there
            if (!rootObjs.Contains(root))
            {
                rootObjs.Add(root);
            }
        }

        //which are undeleted roots
        idx = 0;
        foreach (GameObject root in rootObjs)
        {
            Debug.LogWarning("root " + idx++ + " " + root.name);
        }
    }


    void PrintAllObjectsOfType(Type t)
    {
        //t
        UnityEngine.Object[] candidates = FindObjectsOfType(t);
        List<UnityEngine.Object> gameObjs = new List<UnityEngine.Object>(candidates);
        //sort by name
        gameObjs.Sort(delegate(UnityEngine.Object g1, UnityEngine.Object g2) {
            return g1.name.CompareTo(g2.name);
        });
        Debug.Log("PrintAllObjectsOfType(" + t + ") " + gameObjs.Count);
        int idx = 0;
        foreach (UnityEngine.Object x in gameObjs)
        {
            Debug.Log(idx++.ToString() +" ##" + x.name + "## type:" + x.GetType());
        }
    }
    void PrintAllGameObjects(){
        //types
        GameObject[] candidates = FindObjectsOfType(typeof(GameObject)) as GameObject[];
        List<GameObject> gameObjs = new List<GameObject>(candidates);
        //sort by name
        gameObjs.Sort(delegate(GameObject g1, GameObject g2) {
            return g1.name.CompareTo(g2.name);
        });
        Debug.Log("PrintAllGameObjects " + gameObjs.Count);
        int idx = 0;
        foreach (GameObject x in gameObjs)
        {
           Debug.Log( idx++.ToString() +" "+ x.name);
        }
    }
    void PrintAllTextures() {
        //types
        Texture[] candidates = FindObjectsOfTypeIncludingAssets(typeof(Texture)) as Texture[];
        Debug.Log("SuperDeleteTextures 1 " + candidates.Length);
        foreach (Texture x in candidates)
        {
            Debug.Log(x.name);
        }

        //types
        object[] candidates2 = FindSceneObjectsOfType(typeof(Texture));
        Debug.Log("SuperDeleteTextures 2 " + candidates2.Length);
    }

    public static void LoadMission(UISinglePlayerMission.MissionId missionId)
    {
        LoadWithLoadScreen(missionId.m_sceneName);
    }


	public static void LoadWithLoadScreen( string lvl, string loadingScreen ) {
        GameObject go = new GameObject("__lvlLoader");
        LoadingHelpers l = go.AddComponent<LoadingHelpers>();
        DontDestroyOnLoad(l);
		l.StartCoroutine(l.LoadWithLoadScreen_impl(lvl, loadingScreen));
	}

    public static void LoadWithLoadScreen(string lvl)
    {
		LoadWithLoadScreen(lvl, String.Empty);
    }

	protected IEnumerator LoadWithLoadScreen_impl(string lvl, string loadingScreen) {
        //start off with empty level
        yield return Application.LoadLevelAsync( "empty" );

		if ( loadingScreen.Length > 0 )
		{
	        yield return Application.LoadLevelAdditiveAsync(loadingScreen);
		}
		else
		{
			// load a random loading screen
			yield return Application.LoadLevelAdditiveAsync("GenericLoading"+UnityEngine.Random.Range(0,NUM_LOADING_SCREENS));
		}
		//make sure the loading screen does not go away
        GameObject loadScreen = GameObject.FindGameObjectWithTag("Loading");
		DontDestroyOnLoad(loadScreen);

        //could be several frames before these are fully destroyed
        yield return 1;//wait a frame
        yield return 1;//wait a frame

        //collect garbage that has been marked for deletion, but not yet deleted
        System.GC.Collect();
		// doing yet another GC to clean up textures, etc.
		System.GC.Collect();

        yield return 1;//wait a frame
        yield return 1;//wait a frame

        //delete all singletons
		SingletonResource<InfectedObjectCatalogue>.StaticDestroy();
        SingletonResource<GameConfig>.StaticDestroy();
        SingletonResource<IconManager>.StaticDestroy();
        SingletonResource<UnitAssetRegistry>.StaticDestroy();
        SingletonPhotonBehavior<UIMapManager>.StaticDestroy();
        SingletonResource<MktItemAssetsManager>.StaticDestroy();
        Singleton<CiviliansManager>.StaticDestroy();
        SingletonPhotonBehavior<HumanPlacement>.StaticDestroy();
        Singleton<NavMesh>.StaticDestroy();
		
		// For anything uncategorized
		if ( m_staticCleanupDel != null )
		{
			m_staticCleanupDel();
			m_staticCleanupDel = null;
		}
		
        System.GC.Collect();
        System.GC.Collect();
        //could be several frames before these are fully destroyed
        yield return 1;//wait a frame
        yield return 1;//wait a frame
        
        //unload everything
        Resources.UnloadUnusedAssets();

        yield return Application.LoadLevelAsync("empty");
		yield return 1;//wait a frame
		yield return 1;//wait a frame
		yield return 1;//wait a frame
		yield return 1;//wait a frame

        System.GC.Collect();
        System.GC.Collect();
        //could be several frames before these are fully destroyed
        yield return 1;//wait a frame
        yield return 1;//wait a frame
        
        //unload everything
        Resources.UnloadUnusedAssets();
        yield return 1;//wait a frame
        yield return 1;//wait a frame

		//load actual level
        yield return Application.LoadLevelAsync(lvl);

		//end everything
		yield return new WaitForEndOfFrame();
		Destroy(loadScreen);
        Destroy(gameObject);
    }

	public static void LoadWithFancyTransition( string lvl ) {
        //Start coroutine
        if (MainMenu.Instance != null)
        {
            MainMenu.Instance.StopMusic();        
        }

        GameObject go = new GameObject("__lvlLoader");
        LoadingHelpers l = go.AddComponent<LoadingHelpers>();
		l.StartCoroutine(l.LoadWithFancyTransition_impl(lvl));
	}
	
	protected IEnumerator LoadWithFancyTransition_impl( string lvl ) {
		
		UnityEngine.AsyncOperation op = Application.LoadLevelAdditiveAsync("FX_map_transition");
		
		if(!op.isDone)
		{
			yield return false;
		}

		GameObject go = null;
		while (go == null)
		{
			yield return false;
			Debug.Log ("Looking for loading fsm object");
			go = GameObject.FindGameObjectWithTag("Loading");
		}
		
		PlayMakerFSM loadFSM = go.GetComponent<PlayMakerFSM>();
		loadFSM.Fsm.GetFsmString("levelName").Value = lvl;
		loadFSM.Fsm.Event("START_LOAD_LEVEL");
	}

	public static void LoadThroughEmptyLevel(string lvl) 
	{
		if ( m_staticCleanupDel != null )
		{
			m_staticCleanupDel();
			m_staticCleanupDel = null;
		}

        //Start coroutine
    	GameObject go = new GameObject("__lvlLoader");
        LoadingHelpers l = go.AddComponent<LoadingHelpers>();
        DontDestroyOnLoad(l);
        l.StartCoroutine(l.LoadThroughEmptyLevel_impl(lvl));

    }

    //Loads a level going through empty to clear out the old game objects
    protected IEnumerator LoadThroughEmptyLevel_impl(string lvl)
    {

        yield return Application.LoadLevelAsync("empty");
        //could be several frames before these are fully destroyed
        yield return 1;//wait a frame
        yield return 1;//wait a frame

        //collect garbage that has been marked for deletion, but not yet deleted
        System.GC.Collect();
        // doing yet another GC to clean up textures, etc.
        System.GC.Collect();

        yield return 1;//wait a frame
        yield return 1;//wait a frame

        //delete all singletons
        SingletonResource<InfectedObjectCatalogue>.StaticDestroy();
        SingletonResource<GameConfig>.StaticDestroy();
        SingletonResource<IconManager>.StaticDestroy();
        SingletonResource<UnitAssetRegistry>.StaticDestroy();
        SingletonPhotonBehavior<UIMapManager>.StaticDestroy();
        SingletonResource<MktItemAssetsManager>.StaticDestroy();
        Singleton<CiviliansManager>.StaticDestroy();
        SingletonPhotonBehavior<HumanPlacement>.StaticDestroy();
        Singleton<NavMesh>.StaticDestroy();

        // For anything uncategorized
        if (m_staticCleanupDel != null)
        {
            m_staticCleanupDel();
            m_staticCleanupDel = null;
        }

        System.GC.Collect();
        System.GC.Collect();
        //could be several frames before these are fully destroyed
        yield return 1;//wait a frame
        yield return 1;//wait a frame

        //unload everything
        Resources.UnloadUnusedAssets();

        yield return Application.LoadLevelAsync("empty");
        yield return 1;//wait a frame
        yield return 1;//wait a frame
        yield return 1;//wait a frame
        yield return 1;//wait a frame

        System.GC.Collect();
        System.GC.Collect();
        //could be several frames before these are fully destroyed
        yield return 1;//wait a frame
        yield return 1;//wait a frame

        //unload everything
        Resources.UnloadUnusedAssets();
        yield return 1;//wait a frame
        yield return 1;//wait a frame

        //load actual level
        yield return Application.LoadLevelAsync(lvl);

        //end everything
        Destroy(gameObject);
    }
}
