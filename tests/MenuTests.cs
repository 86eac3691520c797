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

	// The config's Resources prefab: the instabuy table with the map's viral costs.
	static void Config()
	{
		Backend.BackendServer server = TestBackend.Server;   // the config asks the store for offers
		TextAsset instabuys = new TextAsset("Name\tZiomonds\r\nVIRAL_makestronger\t5\r\nVIRAL_clearvirus\t3\r\n") { name = "Instabuys" };
		Resources.Register("GameConfig", EngineHost.BuildPrefab(() => { GameConfig c = Ui.Add<GameConfig>("GameConfig"); c.m_configs = new[] { instabuys }; return c.gameObject; }));
	}

	// The build's levels; a loading screen holds its "Loading" object, the main menu its menu and two sub-menu scenes.
	static List<string> Scenes()
	{
		List<string> loaded = new List<string>();
		Config();
		EngineHost.Levels.Clear();
		EngineHost.Levels.AddRange(new[] { "empty", "MainMenu", "MenuScreenStore", "MenuScreenWorldMap", "Town_1", "challengeEdit", "challengePlay", "FX_map_transition" });
		for (int i = 0; i < 11; i++)
		{
			string name = "GenericLoading" + i;
			EngineHost.Levels.Add(name);
			EngineHost.SceneBuilders[name] = () => { loaded.Add(name); Ui.Add<LoadScreen>("LoadScreen").gameObject.tag = "Loading"; };
		}
		foreach (string level in EngineHost.Levels)
		{
			string name = level;
			if (!EngineHost.SceneBuilders.ContainsKey(name)) EngineHost.SceneBuilders[name] = () => loaded.Add(name);
		}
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

		// the map's transition scene: its machine is told the level, then loads it through empty and is told it is done
		EngineHost.SceneBuilders["FX_map_transition"] = () =>
		{
			PlayMakerFSM fsm = Ui.Add<PlayMakerFSM>("Transition");
			fsm.gameObject.tag = "Loading";
			fsm.FsmVariables.m_strings.Add(new HutongGames.PlayMaker.FsmString("levelName"));
			fsm.gameObject.AddComponent<LoadingHelpers>();
			Object.DontDestroyOnLoad(fsm.gameObject);
		};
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
}
