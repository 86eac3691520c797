// The menus: scene flow, campaign, world map, reward panels and sound options, through the game's own classes.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class MenuTests : GameTest
{
	public MenuTests()
	{
		AudioManager.Instance.m_tempMuted = new bool[3];
		GoalsManager.Instance.LoadData();
		GlobalSettings.Instance.ClearValue("FriendInviteSuccessZollarsReceived");
		GlobalSettings.Instance.ClearValue("FriendInviteSuccessSpecialsReceived");
		EtceteraAndroid.Alerts.Clear();
	}

	static AudioSource Source(string name, AudioSourceExtras.eType type, float volume)
	{
		GameObject go = new GameObject(name);
		AudioSource source = go.AddComponent<AudioSource>();
		source.volume = volume;
		go.AddComponent<AudioSourceExtras>().m_SoundType = type;
		return source;
	}

	[Fact]
	public void SoundOptionsMuteSavedAndAppliedAndMusicShuffles()
	{
		AudioSource music = Source("music", AudioSourceExtras.eType.MUSIC, 0.8f);
		AudioSource sfx = Source("sfx", AudioSourceExtras.eType.SFX, 0.5f);
		OptionControls options = Ui.Add<OptionControls>("Options");
		UIStateToggleBtn musicBtn = Ui.Button<UIStateToggleBtn>("musicBtn", options, "OptionsMusicToggle");
		Ui.Button<UIStateToggleBtn>("soundBtn", options, "OptionsSoundToggle");
		Frames(1);

		Ui.Tap(musicBtn);
		Assert.Equal("Off", musicBtn.StateName);
		Assert.Equal(1, PlayerPrefs.GetInt("OptionsMusicMuted"));
		Assert.Equal(0f, music.volume);
		Assert.Equal(0.5f, sfx.volume);
		Ui.Tap(musicBtn);
		Assert.Equal(0.8f, music.volume);
		Ui.Tap(musicBtn);

		// next scene: a tagged source and the option buttons start from the saved mute
		EngineHost.Reset();
		AudioClip[] tracks = { new AudioClip { name = "a", length = 1 }, new AudioClip { name = "b", length = 1 }, new AudioClip { name = "c", length = 1 } };
		GameObject player = EngineHost.BuildPrefab(() =>
		{
			GameObject go = new GameObject("Music");
			go.AddComponent<AudioSource>();
			go.AddComponent<AudioSourceExtras>();
			go.AddComponent<MusicControl>().m_music = (AudioClip[])tracks.Clone();
			return go;
		});
		MusicControl control = ((GameObject)Object.Instantiate(player)).GetComponent<MusicControl>();
		options = Ui.Add<OptionControls>("Options");
		musicBtn = Ui.Button<UIStateToggleBtn>("musicBtn", options, "OptionsMusicToggle");
		Ui.Button<UIStateToggleBtn>("soundBtn", options, "OptionsSoundToggle");
		Frames(1);
		Assert.Equal("Off", musicBtn.StateName);

		// the level starts the music at its invasion: each track once, in a shuffled order, silent while muted
		control.PlayNextTrack();
		List<string> played = new List<string>();
		for (int i = 0; i < 200 && played.Count < 4; i++)
		{
			if (played.Count == 0 || played[played.Count - 1] != control.audio.clip.name) played.Add(control.audio.clip.name);
			Assert.Equal(0f, control.audio.volume);
			Frames(1);
		}
		Assert.Equal(new[] { "a", "b", "c" }, played.GetRange(0, 3).OrderBy(n => n));
		Assert.Equal(played[0], played[3]);
	}

	[Fact]
	public void SoundTypesMuteForAWhileFollowTheirSettingAndPauseTogether()
	{
		AudioSource music = Source("music", AudioSourceExtras.eType.MUSIC, 0.8f);
		AudioSource sfx = Source("sfx", AudioSourceExtras.eType.SFX, 0.5f);
		music.clip = sfx.clip = new AudioClip { length = 100 };
		music.Play();
		sfx.Play();
		AudioManager.Instance.SetTypeTempMuted(AudioSourceExtras.eType.SFX, true);      // as the results screen does
		Assert.Equal(0f, sfx.volume);
		Assert.Equal(0f, AudioManager.Instance.GetSfxVolume());
		Assert.False(AudioManager.Instance.GetTypeSavedMuted(AudioSourceExtras.eType.SFX));
		AudioManager.Instance.SetTypeTempMuted(AudioSourceExtras.eType.SFX, false);
		Assert.Equal(0.5f, sfx.volume);
		AudioManager.Instance.SetTypeMuted(AudioSourceExtras.eType.SFX, true);          // the results' sounds follow the sound setting
		Assert.True(AudioManager.Instance.GetTypeMuted(AudioSourceExtras.eType.SFX_RESULTS));

		AudioManager.Instance.PauseType(AudioSourceExtras.eType.MUSIC);
		Assert.False(music.isPlaying);
		Assert.True(sfx.isPlaying);
		AudioManager.Instance.ResumeType(AudioSourceExtras.eType.MUSIC);
		Assert.True(music.isPlaying);
	}

	// The config's Resources prefab: the instabuy table with the map's viral costs.
	static void Config()
	{
		Backend.BackendServer server = TestBackend.Server;   // the config asks the store for offers
		StoreScene.Config("Instabuys", "Name\tZiomonds\r\nVIRAL_makestronger\t5\r\nVIRAL_clearvirus\t3\r\n");
	}

	// The build's levels; a loading screen holds its "Loading" object, the main menu its menu and two sub-menu scenes.
	static List<string> Scenes()
	{
		List<string> loaded = new List<string>();
		Config();
		EngineHost.Levels.Clear();
		EngineHost.Levels.AddRange(new[] { "empty", "MainMenu", "MenuScreenStore", "MenuScreenWorldMap", "Town_1", "challengeEdit", "challengePlay", "FX_map_transition" });
		PlayScene.LoadingScreens(loaded.Add);
		foreach (string level in EngineHost.Levels)
		{
			string name = level;
			if (!EngineHost.SceneBuilders.ContainsKey(name)) EngineHost.SceneBuilders[name] = () => loaded.Add(name);
		}
		EngineHost.SceneBuilders["FX_map_transition"] = () =>
		{
			PlayMakerFSM fsm = Ui.Add<PlayMakerFSM>("Transition");
			fsm.gameObject.tag = "Loading";
			fsm.FsmVariables.m_strings.Add(new HutongGames.PlayMaker.FsmString("levelName"));
			fsm.gameObject.AddComponent<LoadingHelpers>();
			Object.DontDestroyOnLoad(fsm.gameObject);
		};
		EngineHost.SceneBuilders["MainMenu"] = () =>
		{
			loaded.Add("MainMenu");
			Ui.Add<Camera>("MenuCamera", Ui.Add<MainMenu>("MainMenu")).enabled = false;
		};
		EngineHost.SceneBuilders["MenuScreenStore"] = () =>
		{
			loaded.Add("MenuScreenStore");
			Ui.Add<MainSubMenu>("LabRoot").m_subMenu = MainMenu.eState.STORE;
			Ui.Panels("LabRootPanelManager", 1, "MainPanel").transform.parent = GameObject.Find("LabRoot").transform;
		};
		EngineHost.SceneBuilders["MenuScreenWorldMap"] = () =>
		{
			loaded.Add("MenuScreenWorldMap");
			Ui.Add<MainSubMenu>("MapRoot").m_subMenu = MainMenu.eState.MAP;
		};
		return loaded;
	}

	[Fact]
	public void ReturnToMainGoesThroughEmptyAndALoadingScreenAndTheMenuSwitchesStoreAndMap()
	{
		List<string> loaded = Scenes();
		Application.LoadLevel("Town_1");
		Frames(1);
		GameConfig config = GameConfig.Instance;
		loaded.Clear();

		LoadingHelpers.ReturnToMain();                   // as the pause menu's quit does
		RunUntil(() => Application.loadedLevelName == "MainMenu" && GameObject.Find("LabRoot") != null);
		Assert.Equal("empty", loaded[0]);
		Assert.StartsWith("GenericLoading", loaded[1]);
		Assert.Equal(new[] { "empty", "MainMenu", "MenuScreenStore", "MenuScreenWorldMap" }, loaded.Skip(2));
		Assert.True(config == null);                     // the level's singletons went with it
		Frames(2);
		Assert.Null(GameObject.FindGameObjectWithTag("Loading"));
		Assert.Null(GameObject.Find("__lvlLoader"));

		MainMenu menu = MainMenu.Instance;
		Assert.True(GameObject.Find("MapRoot") != null && GameObject.Find("LabRoot") == null);
		Assert.True(menu.GetComponentInChildren<Camera>().enabled);
		menu.OnLab();
		Frames(2);
		Assert.True(GameObject.Find("MapRoot") == null);
		UIPanelManager lab = GameObject.Find("LabRootPanelManager").GetComponent<UIPanelManager>();
		Assert.Equal("MainPanel", lab.CurrentPanel.name);
		menu.OnWorldMap();
		Frames(2);
		Assert.True(GameObject.Find("MapRoot") != null && GameObject.Find("LabRoot") == null);
		Assert.Null(lab.CurrentPanel);
	}

	[Fact]
	public void ChallengeLoadsFancyTransitionAndTheWayBackToTheLab()
	{
		List<string> loaded = Scenes();
		LoadingHelpers.LoadWithChallengePlay("Town_1", "blob");
		Frames(1);
		Assert.Equal(new[] { "Town_1", "challengePlay" }, loaded);
		Assert.Equal("blob", ChallengeEditUi.m_nextChallengePayload);
		ChallengeEditUi.m_nextChallengePayload = null;
		loaded.Clear();
		LoadingHelpers.LoadWithChallengeEdit("Town_1");
		Frames(1);
		Assert.Equal(new[] { "Town_1", "challengeEdit" }, loaded);

		// the fancy transition from the menu: the music fades, the transition scene's machine is told the level, loads it through empty and is told it is done
		MainMenu menu = Ui.Add<MainMenu>("MainMenu");
		Ui.Add<Camera>("MenuCamera", menu);
		menu.m_music = menu.gameObject.AddComponent<AudioSource>();
		menu.m_music.clip = new AudioClip { length = 100 };
		menu.m_music.Play();
		Frames(1);
		LoadingHelpers.LoadWithFancyTransition("Town_1");
		RunUntil(() => GameObject.Find("Transition") != null && Logged("Looking for loading fsm object"));
		Frames(1);
		PlayMakerFSM machine = GameObject.Find("Transition").GetComponent<PlayMakerFSM>();
		Assert.Equal("Town_1", machine.Fsm.GetFsmString("levelName").Value);
		Assert.Equal("START_LOAD_LEVEL", machine.Fsm.m_sentEvents.Last());
		Assert.True(menu.m_music.volume < 1f);             // the menu music fades out
		loaded.Clear();
		machine.GetComponent<LoadingHelpers>().LoadLevelFromFSM(machine.Fsm.GetFsmString("levelName").Value);
		RunUntil(() => machine.Fsm.m_sentEvents.Last() == "LOAD_FINALIZE");
		Assert.Equal(new[] { "empty", "empty", "Town_1" }, loaded);

		// after a store tutorial the menu comes back to the lab, through the store's own loading screen
		GlobalSettings.Instance.SetValue(MainMenu.kGlobalSettings_MenuToLab, 1);
		loaded.Clear();
		LoadingHelpers.ReturnToMain();
		RunUntil(() => GameObject.Find("LabRoot") != null);
		Assert.Equal("GenericLoading7", loaded[1]);
		Assert.Equal(0, GlobalSettings.Instance.GetInt(MainMenu.kGlobalSettings_MenuToLab));
	}

	// The map's transition scene: its machine, told the level to load, is what a test reads.
	static PlayMakerFSM Transition()
	{
		RunUntil(() => GameObject.Find("Transition") != null);
		Frames(1);
		return GameObject.Find("Transition").GetComponent<PlayMakerFSM>();
	}

	class Campaign
	{
		public UICampaignPanelSelector Selector;
		public UISinglePlayerMap Map;
		public UIPanelManager Main;
		public DistrictInfo[] Infos = new DistrictInfo[5];
		public UIButton Go, Start, Survival;
		public UIButton[] DistrictButtons = new UIButton[5];
		public SpriteText MissionName;
		public Transform CampaignMap;
	}

	// The campaign as its scenes hold it: the catalogue's districts with two missions each (the first unlocks the second,
	// the second the next district), the campaign panels, the district map with its markers, and the buttons.
	static Campaign BuildCampaign()
	{
		Scenes();
		Campaign c = new Campaign();
		string[] names = { "Tutorials", "Bronx", "Queens", "Brooklyn", "Manhattan" };
		UISinglePlayerMission survival = null;
		StoreScene.RegisterCatalogue(cat =>
		{
			for (int i = 4; i >= 0; i--)
			{
				c.Infos[i] = Ui.Add<DistrictInfo>(names[i]);
				c.Infos[i].m_districtName = names[i];
				c.Infos[i].m_initiallyLocked = i > 0;
				c.Infos[i].m_unlocksGoal = i == 2 ? "ClearTheBronx" : "";
				c.Infos[i].m_missions = new UISinglePlayerMission[2];
				for (int j = 1; j >= 0; j--)
				{
					UISinglePlayerMission m = c.Infos[i].m_missions[j] = Ui.Add<UISinglePlayerMission>(names[i] + "_" + (j + 1));
					m.m_levelName = m.name;
					m.m_missionNumber = j + 1;
					m.m_missionName = "Hold " + m.name;
					m.m_unlocksMissions = j == 0 ? new[] { c.Infos[i].m_missions[1] } : new UISinglePlayerMission[0];
					m.m_unlocksDistrict = j == 1 && i < 4 ? c.Infos[i + 1] : null;
				}
			}
			survival = Ui.Add<UISinglePlayerMission>("Survival");
			survival.m_levelName = "Survival_1";
			survival.bNoEndlessVersion = true;
			cat.m_missionDistricts = c.Infos;
		});

		c.Main = Ui.Panels("CampaignPanels", 1, "_RootPanel", "CampaignPanel", "DistrictPanel", "Other", "UnitInventoryPanel");
		UIPanelManager missions = Ui.Panels("MissionPanels", 1, "MissionInfoPanel");
		UIPanelManager districtPanels = Ui.Panels("DistrictPanels", 0, names);
		c.Map = Ui.Add<UISinglePlayerMap>("SPMap");
		c.Map.m_camera = Ui.Add<SkyCam>("MapCamera");
		c.Map.m_camera.enabled = false;
		c.Map.campaign = new GameObject("campaign");
		c.Map.campaignFocusHeight = 50f;
		c.Map.CampaignPanel = new GameObject("CampaignMap");
		c.CampaignMap = c.Map.CampaignPanel.transform;
		c.Map.m_district = new UISinglePlayerDistrict[5];
		Transform nyc = new GameObject("NYC_campaign").transform;
		nyc.parent = c.Map.transform;
		GameObject info = new GameObject("MissionInfo");
		SpriteText desc = Ui.Label("MissionDesc", info.transform);
		Ui.Label("MissionDistrictName", info.transform);
		c.MissionName = Ui.Label("MissionName", info.transform);
		GameObject startLock = new GameObject("StartLock"), lockBar = new GameObject("LockBar");
		c.Selector = Ui.Add<UICampaignPanelSelector>("CampaignSelector");
		for (int i = 0; i < 5; i++)
		{
			UISinglePlayerDistrict d = c.Map.m_district[i] = Ui.Add<UISinglePlayerDistrict>(names[i], nyc);
			d.m_districtInfo = c.Infos[i];
			d.m_levelDescLabel = desc;
			d.m_levelNameLabel = c.MissionName;
			d.StartLock = startLock;
			d.lockBarObj = lockBar;
			d.m_MissionMarkers = new GameObject[2];
			for (int j = 0; j < 2; j++)
			{
				UIRadioBtn marker = Ui.Add<UIRadioBtn>("marker" + j, d);
				marker.m_buttonId = j;
				marker.m_clickResponder = c.Selector;
				new GameObject("lockIcon1").transform.parent = marker.transform;
				d.m_MissionMarkers[j] = marker.gameObject;
			}
			Transform area = new GameObject(names[i]).transform;
			area.parent = c.CampaignMap;
			foreach (string part in new[] { "districtMesh", "districtText", "Lock", "target_Completed", "target_Current", "target_D" }) Ui.Add<MeshRenderer>(part, area);
			area.Find("districtText").gameObject.AddComponent<SpriteText>();
		}
		string[] switches = { "SwitchToTutorialPanel", "SwitchToBronxPanel", "SwitchToQueensPanel", "SwitchToBrooklynPanel", "SwitchToManhattanPanel" };
		for (int i = 0; i < 5; i++) c.DistrictButtons[i] = Ui.Button(names[i] + "Button", c.Selector, switches[i]);
		c.Selector.mainPanelManager = c.Main;
		c.Selector.missionPanelManager = missions.gameObject;
		c.Selector.districtPanelManager = districtPanels.gameObject;
		c.Selector.districts = c.Map.m_district;
		c.Selector.gameSPMap = c.Map.gameObject;
		c.Selector.backButton = new GameObject("Back");
		c.Selector.m_campaignButton = new GameObject("CampaignButton");
		c.Selector.m_mapControl = Ui.Instance(() => { UIMapManager m = Ui.Add<UIMapManager>("MapManager"); m.enabled = false; return m; });   // the world map's, idle here
		c.Selector.m_survivalModeMission = survival;
		c.Go = Ui.Button("Go", c.Selector, "GoButtonPressed");
		c.Start = Ui.Button("Start", c.Map, "MissionStartPressed");
		c.Survival = Ui.Button("SurvivalButton", c.Selector, "OnSurvival");
		c.Main.BringIn("_RootPanel");
		Frames(2);
		return c;
	}

	[Fact]
	public void CampaignStartsAChosenMissionOfAnOpenDistrictAndRefusesALockedOne()
	{
		Campaign c = BuildCampaign();
		c.Infos[1].SetLocked(false);
		foreach (UISinglePlayerMission m in c.Infos[1].m_missions) m.SetLocked(false);

		Ui.Tap(c.Go);                                    // to the campaign map
		Frames(2);
		Assert.Equal("CampaignPanel", c.Main.CurrentPanel.name);
		Assert.True(c.CampaignMap.Find("Queens/Lock").gameObject.active);
		Assert.True(c.CampaignMap.Find("Bronx/target_Current").gameObject.active);

		Ui.Tap(c.DistrictButtons[2]);                    // Queens is locked: the lock flashes, nothing opens
		EngineHost.Run(1f);
		Assert.Equal("CampaignPanel", c.Main.CurrentPanel.name);

		Ui.Tap(c.DistrictButtons[1]);
		EngineHost.Run(1.5f);
		Assert.Equal("DistrictPanel", c.Main.CurrentPanel.name);
		Assert.Equal("Mission 2: Hold Bronx_2", c.MissionName.Text);   // the latest open mission is chosen
		Ui.Tap(c.Map.m_district[1].m_MissionMarkers[0].GetComponent<UIRadioBtn>());
		EngineHost.Run(1f);
		Assert.Equal("Mission 1: Hold Bronx_1", c.MissionName.Text);
		Assert.Equal("Bronx", GlobalSettings.Instance.GetValue(UISinglePlayerMission.SETTING_CURRENT_DISTRICT));
		Assert.Equal(0, GlobalSettings.Instance.GetInt(UISinglePlayerMission.SETTING_CURRENT_MISSION));

		Ui.Tap(c.Go);                                    // to the unit inventory, then start
		Frames(2);
		Assert.Equal("UnitInventoryPanel", c.Main.CurrentPanel.name);
		Ui.Tap(c.Start);
		Assert.Equal("Bronx_1", Transition().Fsm.GetFsmString("levelName").Value);
	}

	[Fact]
	public void ReplaysStartTheEndlessLevelSurvivalItsOwnAndMissionsUnlockOnIntoTheNextDistrict()
	{
		Campaign c = BuildCampaign();
		UISinglePlayerMission[] bronx = c.Infos[1].m_missions;
		c.Infos[1].SetLocked(false);
		bronx[0].SetLocked(false);
		PlayerUser.Instance.PlayerData["extra"]["campaignPlaythrough"].SetValue(1);
		Ui.Tap(c.Go);
		Frames(2);
		Ui.Tap(c.Go);                                    // the campaign button opens the furthest open district
		EngineHost.Run(1.5f);
		Assert.Equal("Mission 1: Hold Bronx_1", c.MissionName.Text);
		Ui.Tap(c.Map.m_district[1].m_MissionMarkers[1].GetComponent<UIRadioBtn>());
		EngineHost.Run(1f);
		Assert.True(c.Map.m_district[1].lockBarObj.active);
		Ui.Tap(c.Go);                                    // a locked mission doesn't go on to the inventory
		Frames(2);
		Assert.Equal("DistrictPanel", c.Main.CurrentPanel.name);

		Ui.Tap(c.Map.m_district[1].m_MissionMarkers[0].GetComponent<UIRadioBtn>());
		EngineHost.Run(1f);
		Ui.Tap(c.Go);
		Ui.Tap(c.Start);
		Assert.Equal("Bronx_1Endless", Transition().Fsm.GetFsmString("levelName").Value);
		Object.Destroy(GameObject.Find("Transition"));
		Ui.Tap(c.Survival);
		Frames(2);
		Assert.Equal("UnitInventoryPanel", c.Main.CurrentPanel.name);
		Ui.Tap(c.Start);
		Assert.Equal("Survival_1", Transition().Fsm.GetFsmString("levelName").Value);

		// won missions unlock the next one, the district's last the next district (and its goal)
		bronx[0].SetCompleted(true);
		Assert.False(bronx[1].IsLocked);
		Assert.True(c.Infos[2].IsLocked());
		bronx[1].SetCompleted(true);
		Assert.False(c.Infos[2].IsLocked() || c.Infos[2].m_missions[0].IsLocked);
		Assert.True(c.Infos[2].m_missions[1].IsLocked);
		Assert.True(GoalsManager.ClearTheBronx.IsUnlocked);
		UIDistrictPanelRefeshLocks refresh = Ui.Add<UIDistrictPanelRefeshLocks>("DistrictRefresh");
		refresh.m_GameSPMap = c.Map;
		refresh.gameObject.SendMessage("OnPanelEnable");            // as the district panel does when it comes in: won missions green, no locks
		Assert.True(c.Map.m_district[1].m_MissionMarkers.All(m => m.GetComponent<UIRadioBtn>().Color == Color.green && !m.transform.Find("lockIcon1").gameObject.active));
		UISinglePlayerMission.AdvancePlaythroughNum();   // a new playthrough locks all but the tutorials and the Bronx's first
		Assert.Equal(2, UISinglePlayerMission.GetPlaythroughNum());
		Assert.True(c.Infos[2].IsLocked() && bronx[1].IsLocked && !bronx[0].IsLocked && !bronx[0].IsMissionCompleted());
		Assert.True(c.Infos[0].m_missions.All(m => m.IsMissionCompleted()));
	}

	class WorldMap
	{
		public UIMapManager Map;
		public UIPanelManager Panels;
		public UITop10 Top10;
		public UIButton Strengthen, Disinfect;
		public UIMapContinentSelect Europe;
		public Camera Cam;
		public Transform Dots { get { return GameObject.Find("dots").transform; } }
	}

	// The world map as its scene holds it: the map level's LevelSetup (its clock not running) with the camera's range,
	// the map camera, the manager with its panels, icons, quick-match parts and buttons, the top-10 panel and Europe.
	static WorldMap BuildWorldMap(System.Action<UIPanelManager> addToPanels = null)
	{
		Config();
		WorldMap w = new WorldMap();
		Screen.width = 960;
		Screen.height = 640;
		Ui.Instance(() =>
		{
			LevelSetup l = Ui.Add<LevelSetup>("MapLevel");
			l.m_bDoNotLoadPlayerSystem = true;
			l.enabled = false;
			l.m_camMin = new Vector3(-200, 0, -100);
			l.m_camMax = new Vector3(200, 0, 100);
			l.m_CamMinHeight = 10f;
			l.m_CamMaxHeight = 200f;
			l.m_CamsnapFarHeight = 150f;
			l.m_CamsnapCloseHeight = 30f;
			return l;
		});
		w.Cam = Ui.Add<Camera>("MapCamera");
		w.Cam.gameObject.tag = "MainCamera";
		w.Cam.transform.rotation = Quaternion.Euler(90, 0, 0);
		SkyCam sky = w.Cam.gameObject.AddComponent<SkyCam>();
		sky.m_ZoomLerpRatio = sky.m_PanLerpRatio = 30f;
		w.Panels = Ui.Panels("MapPanels", 1, "MapPanel", "IntroPanel", "LostPanel", "DailyReturnBonus", "FriendInviteSuccessPanel", "LeaderboardPanel", "Spare", "ExitPanel");
		Ui.Panel(w.Panels, "IntroPanel").gameObject.AddComponent<PlayMakerFSM>().FsmVariables.m_strings.Add(new HutongGames.PlayMaker.FsmString("playerCount"));
		if (addToPanels != null) addToPanels(w.Panels);
		w.Map = Ui.Instance(() =>
		{
			UIMapManager m = Ui.Add<UIMapManager>("MapManager");
			m.m_camera = sky;
			m.m_panelMgr = w.Panels;
			m.m_quickMatcher = Ui.Add<ConnectQuickMatch>("QuickMatch", m);
			m.m_QMControlFSM = m.m_quickMatcher.gameObject.AddComponent<PlayMakerFSM>();
			m.m_QMControlFSM.FsmVariables.m_strings.Add(new HutongGames.PlayMaker.FsmString("QM_State"));
			m.m_dateSlider = Ui.Add<UISlider>("DateSlider", m);
			m.m_dateText = Ui.Label("DateText", m);
			m.m_FBButton = Ui.Add<UIButton>("FBButton", m);
			m.m_MPStartButton = Ui.Add<UIButton>("MPStart", m);
			m.m_MPStartButton.gameObject.AddComponent<PulsateScale>();
			m.m_unitSelectionText = Ui.Label("UnitSelection", m);
			m.m_MPLocalReady = Ui.Label("LocalReady", m);
			m.m_viralEnhanceCostText = Ui.Label("EnhanceCost", m);
			m.m_viralClearCostText = Ui.Label("ClearCost", m);
			m.m_RadarBlip = new GameObject("RadarBlip");
			m.m_RadarBlip.transform.parent = m.transform;
			m.m_playerIcon = new GameObject("PlayerIcon");
			ScaleInOut dot = Ui.Add<ScaleInOut>("InfIcon");
			dot.m_bControlActive = true;                  // a hidden dot is switched off
			m.m_infIcon = dot.gameObject;
			m.m_infIcon.AddComponent<MeshRenderer>();
			return m;
		});
		w.Strengthen = Ui.Button("Strengthen", w.Map, "OnBuyMoreViral");
		w.Disinfect = Ui.Button("Disinfect", w.Map, "OnBuyClearVirus");

		w.Top10 = Ui.Add<UITop10>("Top10", Ui.Panel(w.Panels, "LeaderboardPanel"));
		w.Top10.m_leaderBoardList = Ui.Add<UIScrollList>("List", w.Top10);
		for (int i = 0; i < 10; i++)
		{
			UIListItem row = Ui.Button<UIListItem>("row" + i, null, "OnPlayerSelected");
			foreach (string label in new[] { "playerName", "infCount", "carryCount" }) Ui.Label(label, row);
			w.Top10.m_leaderBoardList.AddItem(row);
		}
		w.Top10.m_allRadioButton = Ui.Button<UIRadioBtn>("All", w.Top10, "OnAllTop10ButtonPress", w.Top10);
		w.Top10.m_FriendRadioButton = Ui.Add<UIRadioBtn>("Friends", w.Top10);
		w.Top10.m_youRadioButton = Ui.Add<UIRadioBtn>("You", w.Top10);
		w.Top10.m_playerInfoArea = new GameObject("PlayerInfo");
		w.Top10.m_leaderboardObjects = new GameObject("LeaderboardObjects");
		w.Top10.m_timeSliderObj = new GameObject("TimeSlider");
		w.Top10.m_nowViewingText = Ui.Label("NowViewing", w.Top10);
		w.Top10.m_playerInfCount = Ui.Label("InfCount", w.Top10);
		w.Top10.m_playerCarryCount = Ui.Label("CarryCount", w.Top10);

		w.Europe = Ui.Instance(() =>
		{
			UIMapContinentSelect europe = Ui.Add<UIMapContinentSelect>("Europe");
			europe.m_focusedY = 60f;
			europe.transform.position = new Vector3(10, 0, 50);
			europe.gameObject.AddComponent<BoxCollider>().size = new Vector3(40, 1, 30);
			Mesh mesh = new Mesh();
			mesh.vertices = new[] { new Vector3(-20, 0, -15), new Vector3(20, 0, 15) };
			europe.gameObject.AddComponent<MeshFilter>().mesh = mesh;
			europe.gameObject.AddComponent<MeshRenderer>();
			return europe;
		});
		return w;
	}

	static Backend.Infection Infect(Backend.Player infector, Backend.Player victim, double lat, double lng, int count, string game = null)
	{
		Backend.BackendState state = TestBackend.Server.State;
		Backend.Infection i = new Backend.Infection { Id = state.Infections.Count + 1, Infector = infector.Id, Victim = victim.Id, Latitude = lat, Longitude = lng, Count = count, Game = game };
		state.Infections.Add(i);
		return i;
	}

	[Fact]
	public void WorldMapShowsTheInfectionsAndOwnCountsThenTheTopTenAndAnotherPlayersMap()
	{
		Backend.BackendState state = TestBackend.Server.State;
		Backend.Player me = state.NewPlayer(0, "Wanda"), xena = state.NewPlayer(0, "Xena"), yuri = state.NewPlayer(0, "Yuri");
		Infect(me, yuri, 40, -74, 3000);
		Infect(me, xena, 51, 0, 1);
		Infect(xena, yuri, -33, 151, 2000);
		Infect(yuri, me, 0, 0, 12);
		Online.Login("id", me.Id.ToString(), "Wanda");
		me["latitude"] = "35";
		me["longitude"] = "139";
		xena["latitude"] = "-20";
		xena["longitude"] = "30";
		WorldMap w = BuildWorldMap();
		RunUntil(() => GameObject.Find("dots") != null && w.Dots.GetComponentsInChildren<ScaleInOut>().Length == 2);
		Assert.Equal(new[] { new Vector3(-74, 0.2f, 40), new Vector3(0, 0.2f, 51) }, w.Dots.GetComponentsInChildren<ScaleInOut>().Select(d => d.transform.localPosition));
		Assert.Equal(3001, PlayerUser.Instance.PlayerData["infected"].AsInt());
		Assert.Equal(12, PlayerUser.Instance.PlayerData["carrying"].AsInt());
		Assert.True(w.Map.PlayerDotPosition == new Vector3(139 * w.Map.m_latScale, 0.6f, 35 * w.Map.m_lngScale));   // the map is scaled

		w.Panels.BringIn("LeaderboardPanel");
		Ui.Tap(w.Top10.m_allRadioButton);
		RunUntil(() => w.Top10.m_leaderBoardList.GetItem(1).transform.Find("playerName").GetComponent<SpriteText>().Text == "Xena");
		Transform first = w.Top10.m_leaderBoardList.GetItem(0).transform;
		Assert.Equal("Wanda 3001 12", first.Find("playerName").GetComponent<SpriteText>().Text + " " + first.Find("infCount").GetComponent<SpriteText>().Text + " " + first.Find("carryCount").GetComponent<SpriteText>().Text);

		Ui.Tap((UIListItem)w.Top10.m_leaderBoardList.GetItem(1));   // Xena's own map
		Assert.Equal("VIEWING: Xena", w.Top10.m_nowViewingText.Text);
		Vector3 onXena = new Vector3(30 * 1.1f - 10f, 150f, -20 * 1.1f);    // the camera goes to her, a little to the side
		RunUntil(() => w.Dots.GetComponentsInChildren<ScaleInOut>().Length == 1 && w.Map.m_camera.TargetPosition == onXena, 4f);
		Assert.Equal(new Vector3(151, 0.2f, -33), w.Dots.GetComponentInChildren<ScaleInOut>().transform.localPosition);
	}

	[Fact]
	public void AfterAWonMatchTheInfectionIsStrengthenedAfterALostOneCleared()
	{
		Backend.BackendState state = TestBackend.Server.State;
		Backend.Player me = state.NewPlayer(0, "Vera"), zed = state.NewPlayer(0, "Zed");
		me["specials"] = "10";
		me.LastWonGame = "g" + me.Id;
		Backend.Infection won = Infect(me, zed, 10, 20, 1, me.LastWonGame);
		Infect(zed, me, 0, 0, 12);
		Online.Login("id", me.Id.ToString(), "Vera");
		PlayerUser.Instance.RecentGame = new PlayerUser.RecentGameRec { bWon = true, otherPIDs = new[] { zed.Id }, otherCoords = new[] { new Vector2(10, 20) } };
		WorldMap w = BuildWorldMap();
		RunUntil(() => w.Panels.CurrentPanel != null && w.Panels.CurrentPanel.name == "IntroPanel");
		Assert.Equal("5", w.Map.m_viralEnhanceCostText.Text);
		Assert.Equal("1", w.Panels.CurrentPanel.GetComponent<PlayMakerFSM>().Fsm.GetFsmString("playerCount").Value);

		Ui.Tap(w.Strengthen);
		RunUntil(() => PlayerUser.Instance.RecentGame == null);
		Assert.Equal(2, won.Count);
		Assert.Equal(5, PlayerUser.Instance.PlayerData["specials"].AsInt());
		Ui.Tap(w.Strengthen);                            // once a match: the server refuses, the player is told
		RunUntil(() => EtceteraAndroid.OpenAlert != null);
		Assert.Equal("An error occurred while trying to fulfill your request.", EtceteraAndroid.OpenAlert.Title);

		// back on the map after a lost match, carrying more than ten: the cure is offered
		PlayerUser.Instance.RecentGame = new PlayerUser.RecentGameRec { bWon = false };
		w.Map.gameObject.active = false;
		w.Map.gameObject.active = true;
		RunUntil(() => w.Panels.CurrentPanel.name == "LostPanel");
		Assert.Equal("3", w.Map.m_viralClearCostText.Text);
		Ui.Tap(w.Disinfect);
		RunUntil(() => PlayerUser.Instance.RecentGame == null);
		Assert.Equal(0, state.Carrying(me));
		Assert.Equal(2, PlayerUser.Instance.PlayerData["specials"].AsInt());
	}

	[Fact]
	public void TappingAContinentZoomsTheMapOntoIt()
	{
		WorldMap w = BuildWorldMap();
		Frames(2);
		Vector2 at = w.Cam.WorldToScreenPoint(w.Europe.transform.position);
		LevelScene.Touch(TouchPhase.Began, at);
		LevelScene.Touch(TouchPhase.Ended, at);
		Input.SetTouches();
		Assert.True(w.Map.m_camera.TargetPosition == new Vector3(10, 60, 50));
		Assert.True(w.Europe.renderer.enabled);          // the continent lights up a moment
		EngineHost.Run(1f);
		Assert.False(w.Europe.renderer.enabled);
		Assert.Equal(60f, w.Cam.transform.position.y, 0);
	}

	[Fact]
	public void DailyBonusThenInviteRewardPanelsGreetTheMap()
	{
		Backend.Player me = TestBackend.Server.State.NewPlayer(0, "Uma");
		me.LastBonusDay = Backend.BackendState.Now / 86400 - 1;   // came back the next day: the third in a row
		me.BonusStreak = 2;
		me.Notifications.Add(new System.Text.Json.Nodes.JsonObject { ["messageid"] = "2", ["tokens"] = "500,5" });   // an invited friend joined
		Online.Login("id", me.Id.ToString(), "Uma");
		DailyReturnController daily = null;
		FriendInviteAcceptedController invite = null;
		WorldMap w = BuildWorldMap(panels =>
		{
			daily = panels.gameObject.AddComponent<DailyReturnController>();
			daily.m_dayObjects = Enumerable.Range(1, 5).Select(day =>
			{
				PackedSprite icon = Ui.Add<PackedSprite>("day" + day, Ui.Panel(panels, "DailyReturnBonus"));
				new GameObject("overlay").transform.parent = icon.transform;
				Ui.Label("amountText", icon);
				return icon.gameObject;
			}).ToArray();
			invite = panels.gameObject.AddComponent<FriendInviteAcceptedController>();
			invite.m_zollarsRewardText = Ui.Label("zollars", panels);
			invite.m_specialsRewardText = Ui.Label("specials", panels);
		});
		Frames(2);
		Assert.Equal("DailyReturnBonus", w.Panels.CurrentPanel.name);
		Assert.Equal(new[] { "100", "200", "300", "2", "5" }, daily.m_dayObjects.Select(d => d.transform.Find("amountText").GetComponent<SpriteText>().Text));
		Assert.Equal(new[] { false, false, true, false, false }, daily.m_dayObjects.Select(d => d.transform.Find("overlay").gameObject.active));
		Assert.True(daily.m_dayObjects[2].transform.localScale.x > daily.m_dayObjects[1].transform.localScale.x);   // today stands out
		Assert.Equal(300, PlayerUser.Instance.PlayerData["zollars"].AsInt());      // the third day's bonus

		Ui.Tap(Ui.Button("Collect", daily, "OnPanelDismissedButtonPress"));
		Frames(2);
		Assert.Equal("FriendInviteSuccessPanel", w.Panels.CurrentPanel.name);
		Assert.Equal("500 Zollars Rewarded!", invite.m_zollarsRewardText.Text);
		Assert.Equal("5 Ziomonds Rewarded!", invite.m_specialsRewardText.Text);
		Ui.Tap(Ui.Button("Close", invite, "OnPanelDismissedButtonPress"));
		Frames(2);
		Assert.Equal("MapPanel", w.Panels.CurrentPanel.name);
		Assert.Equal(0, PlayerUser.Instance.PlayerData["bonus"].AsInt());   // shown once
	}
}
