// What the multiplayer scenes and prefabs would hold (scenes are not written), built alike by the tests and by the second game
// process (tests/MPPeer): on the world map the quick matcher and the kept NetPlayer and level loader with their scene views; the
// map transition whose loading FSM loads the level it is given; in the level (LevelScene's mission, with two VIPs, two
// guards and a blockade) the opponents' HUD, the attacks, the pause menu; and the GameOverMP results. Step() plays what the scenes' FSMs do.
using System.Collections.Generic;
using HutongGames.PlayMaker;
using UnityEngine;

public class MultiplayerScene
{
	public const string PhotonHost = "app.exitgamescloud.com", Transition = "FX_map_transition", Results = "GameOverMP";
	public const int BurnVehicles = 1, Focus = 2, Rage = 3, Spawn = 4;

	public readonly LevelScene Level = new LevelScene { TimeToInvasion = 600f, TimeToSurvive = 600f, VipHealth = 5000f };
	public ConnectQuickMatch QuickMatch;
	public NetPlayer Player;
	public NetworkLevelLoad Loader;
	public PlayMakerFSM Loading;
	public MPResults MPResults;
	public GameObject WinObjects, LoseObjects, QuitObjects;   // hidden until the results show one
	public SpriteText WinnerName;
	public UIScrollList PlayerList;
	public Dictionary<int, MPAttackDef> Attacks = new Dictionary<int, MPAttackDef>();
	bool m_levelAsked;

	public MultiplayerScene()
	{
		GameObject guard = LevelScene.Human<HumanBase>("Guard", 100, 100f, null), blockade = LevelScene.Blockade();
		Level.HumanTypes.Add(guard);
		Level.VipSpots.Add(new Vector3(10, 0, 35));
		Level.Placed.Add(new KeyValuePair<GameObject, Vector3>(guard, new Vector3(10, 0, 10)));
		Level.Placed.Add(new KeyValuePair<GameObject, Vector3>(guard, new Vector3(20, 0, 20)));
		Level.Placed.Add(new KeyValuePair<GameObject, Vector3>(blockade, new Vector3(30, 0, 10)));
		Level.Waves.Add(new LevelScene.Wave { at = new Vector3(35, 0, 5), prefab = LevelScene.Zombie(), time = 590f });
		Level.BuildMissionExtras = BuildMatch;
		Level.PauseMenu();
	}

	// The world map's part: the quick matcher (its ranking handed on as UIMapManager.Start does), NetPlayer and the level loader.
	public MultiplayerScene Lobby(float searchTimeout)
	{
		QuickMatch = new GameObject("QuickMatch").AddComponent<ConnectQuickMatch>();
		QuickMatch.m_searchTimeout = searchTimeout;
		QuickMatch.m_matchMakeRankingDelegate = Infected_QM.GetRanking;
		QuickMatch.m_setInfoDelegate = Infected_QM.GetInfoString;
		GameObject unitsData = LevelScene.Prefab("NetUnitsData", go => go.AddComponent<PhotonView>().observed = go.AddComponent<NetUnitsData>());
		Resources.Register(unitsData.name, unitsData);   // Photon instantiates by prefab name from Resources
		Player = View("NetPlayer", 1).AddComponent<NetPlayer>();
		Player.m_NetUnitsDataObj = unitsData;
		Loader = View("LevelLoader", 2).AddComponent<NetworkLevelLoad>();
		EngineHost.SceneBuilders[Transition] = () =>
		{
			Loading = new GameObject("Transition") { tag = "Loading" }.AddComponent<PlayMakerFSM>();
			Loading.FsmVariables.m_strings.Add(new FsmString("levelName"));
		};
		EngineHost.SceneBuilders[Results] = BuildResults;
		return this;
	}

	static GameObject View(string name, int viewID)
	{
		GameObject go = new GameObject(name);
		go.AddComponent<PhotonView>().viewID = viewID;
		return go;
	}

	// Each frame, what the scenes' FSMs do: the master starts the match once all are ready in the lobby (UIMapManager's
	// ExecuteLoadMPLevel, started by the quick-match FSM), and the transition loads the level it was given.
	public void Step()
	{
		if (!m_levelAsked && QuickMatch && PhotonNetwork.isMasterClient && Player.CheckLobbyReady())
		{
			m_levelAsked = true;
			Loader.LoadLevel(LevelScene.Mission);
			QuickMatch.NotifyStartGame();
		}
		if (Loading && Loading.Fsm.m_sentEvents.Contains("START_LOAD_LEVEL") && Loading.FsmVariables.GetFsmString("levelName").Value == LevelScene.Mission)
		{
			Loading = null;
			Level.Load();
		}
	}

	public HUDMPOpponent Opponent { get { return Level.Hud && Level.Hud.m_MPOpponents.Count > 0 ? Level.Hud.m_MPOpponents[0] : null; } }

	// The player drags an attack onto the opponent's HUD: the attack's button picks it, the opponent's button sends it.
	public void SendAttack(int id)
	{
		HUDManager.Hud.MPAttacking(Attacks[id]);
		Ui.Tap(Opponent.m_button);
	}

	// The player sells a guard: selects it and presses the selected-unit panel's sell button.
	public void SellGuard()
	{
		HumanPlacement.Instance.SelectUnit(Level.Units[0], false);
		Ui.Tap(Level.Placement.m_HUDSelectedUnitPanel.transform.Find("Sell Button").GetComponent<UIButton>());
	}

	// ---- the level's multiplayer parts ----

	void BuildMatch()
	{
		HUDManager hud = Level.Hud;
		hud.m_MPOpponentPrefab = LevelScene.Prefab("Opponent", go =>
		{
			HUDMPOpponent opp = go.AddComponent<HUDMPOpponent>();
			opp.m_unitIcon = LevelScene.Prefab("unit icon", i => i.AddComponent<PackedSprite>());
			opp.m_button = Ui.Button("Attack", opp, "SelectedForAttack", go.transform);
			opp.m_opponentNameLabel = Ui.Label("Name", go.transform);
			opp.m_opponentScoreLabel = Ui.Label("Score", go.transform);
			opp.m_frameRenderer = Ui.Add<MeshRenderer>("Frame", go.transform);
			opp.m_vipIcons = new[] { Ui.Add<PackedSprite>("VIP 0", go.transform), Ui.Add<PackedSprite>("VIP 1", go.transform) };
		});
		hud.m_MPAttackDesc = Ui.Label("AttackDesc", hud);
		hud.m_MPAttackerName = Ui.Label("AttackerName", hud);
		hud.m_MPAttackIconLoc = Ui.Go("AttackIcon", hud);
		Ui.Add<UIPanel>("MPAttackedPanel", hud.m_InGameMsgPanelObj.transform);
		new GameObject("MPAttacks").AddComponent<MPAttacks>();

		List<InfectedObjectCatalogue.MPAttackInfo> infos = new List<InfectedObjectCatalogue.MPAttackInfo>();
		Attack<MPAttackDef_BurnVehicles>(BurnVehicles, "Burn", a => { }, infos);
		Attack<MPAttackDef_Focus>(Focus, "Focus", a => { }, infos);
		Attack<MPAttackDef_Rage>(Rage, "Rage", a => { }, infos);
		Attack<MPAttackDef_Spawn>(Spawn, "Spawn", a => a.m_prefab = LevelScene.Zombie(), infos);
		SingletonResource<InfectedObjectCatalogue>.Instance.m_mpAttacks = infos.ToArray();
	}

	void Attack<T>(int id, string name, System.Action<T> fill, List<InfectedObjectCatalogue.MPAttackInfo> infos) where T : MPAttackDef
	{
		T def = null;
		LevelScene.Prefab(name, go => def = go.AddComponent<T>());
		def.m_name = name;
		def.m_attackID = id;
		fill(def);
		infos.Add(StoreScene.Info(new InfectedObjectCatalogue.MPAttackInfo(def), 0, 0, 0));
		Attacks[id] = def;
	}

	// GameOverMP: the results with their panel, the win, lose and quit parts, the list of players and the FSMs it signals.
	void BuildResults()
	{
		GameObject root = new GameObject("MPResults");
		root.AddComponent<PlayMakerFSM>();
		MPResults = root.AddComponent<MPResults>();
		Ui.Add<UIPanel>("ResultsPanel", Ui.Add<UIPanelManager>("Panels", root.transform));
		MPResults.GameOverFSM = root.GetComponent<PlayMakerFSM>();
		MPResults.GameOverFSM.FsmVariables.m_bools.Add(new FsmBool("bGoalsUnlocked"));
		WinObjects = MPResults.m_winObjects = Ui.Go("Win", root.transform);
		LoseObjects = MPResults.m_loseObjects = Ui.Go("Lose", root.transform);
		QuitObjects = MPResults.m_quitObjects = Ui.Go("Quit", root.transform);
		foreach (GameObject shown in new[] { WinObjects, LoseObjects, QuitObjects }) shown.active = false;
		WinnerName = MPResults.m_winnerNameText = Ui.Label("WinnerName", LoseObjects.transform);
		PlayerList = MPResults.m_playerList = Ui.Add<UIScrollList>("Players", WinObjects.transform);
		MPResults.m_playerItemPrefab = LevelScene.Prefab("player item", go => { go.AddComponent<UIListItemContainer>(); Ui.Label("num_text", go.transform); });
		MPResults.m_fbtwButton = Ui.Button("FBTwitter", MPResults, "OnFBTwitter", root.transform);
		MPResults.m_mktZombie = Ui.Add<MktZombie>("Zombie", root.transform);
	}
}
