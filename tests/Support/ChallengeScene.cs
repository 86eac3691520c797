// The challenge editor's scenes as the project held them: a base level ("Downtown": a square nav mesh), "challengeEdit" and
// "challengePlay" (the level's systems: LevelSetup, HumanPlacement with its placement mesh and camera, civilians, creep
// schedule), "challengeGUI" (ChallengeEditUi with its tool buttons, timeline, spawn palette, number and blocker panels),
// and the catalogue's prefabs a challenge names.
using System.Collections.Generic;
using UnityEngine;

public class ChallengeScene
{
	public const string Level = "Downtown_1", Map = "MainMenu";
	public GameObject Gunner, EmitterGizmo, Emitter, Vip, Taxi, Zombie;

	public static ChallengeScene Register()
	{
		ChallengeScene scene = new ChallengeScene();
		scene.MakeCatalogue();
		EngineHost.SceneBuilders[Level] = BuildLevel;
		EngineHost.SceneBuilders["challengeEdit"] = () => BuildSystems(true);
		EngineHost.SceneBuilders["challengePlay"] = () => BuildSystems(false);
		EngineHost.SceneBuilders["challengeGUI"] = () => scene.BuildGUI();
		EngineHost.SceneBuilders[Map] = BuildMap;
		Screen.width = 960; Screen.height = 640;
		return scene;
	}

	void MakeCatalogue()
	{
		Gunner = LevelScene.Prefab("Gunner", go => go.AddComponent<HumanBase>());
		EmitterGizmo = LevelScene.Prefab("EmitterGizmoPrefab", go => { go.AddComponent<SphereCollider>().radius = 1f; go.AddComponent<EmitCreepsGizmo>(); });
		Emitter = LevelScene.Prefab("EmitterPrefab", go => go.AddComponent<EmitCreeps>());
		Zombie = LevelScene.Prefab("Zombie", go => go.AddComponent<SphereCollider>());
		GameObject widget = LevelScene.Prefab("moveWidget", go => { });
		Vip = LevelScene.Prefab("VIP", go =>
		{
			go.AddComponent<SphereCollider>().radius = 1f;
			go.AddComponent<HumanVIP>().m_moveWidgetPrefab = widget;
		});
		Taxi = LevelScene.Prefab("Taxi", go => { go.AddComponent<BoxCollider>().size = new Vector3(2, 2, 4); go.AddComponent<HumanBlockade>(); });
		StoreScene.RegisterCatalogue(cat =>
		{
			cat.m_infectedUnits = new[] { Zombie };
			cat.m_otherObjects = new[] { Gunner, EmitterGizmo, Emitter, Vip, Taxi };
		});
		StoreScene.Config("Missions", "Mission\texp\r\n");
	}

	// The base level: a 100 by 100 walkable square around the origin, its mesh (lying in the mesh's XY plane) for the placement collider.
	static void BuildLevel()
	{
		NavMesh nav = (NavMesh)UnityEngine.Object.Instantiate(LevelScene.Prefab("_NavMesh", go =>
		{
			NavMesh nm = go.AddComponent<NavMesh>();
			nm.m_meshVerts = new List<Vector3> { new Vector3(-50, 0, -50), new Vector3(-50, 0, 50), new Vector3(50, 0, 50), new Vector3(50, 0, -50) };
			nm.m_meshEdges = new List<NavMesh.MeshEdge>();
			for (int i = 0; i < 4; i++)
				nm.m_meshEdges.Add(new NavMesh.MeshEdge { m_fromVert = i, m_toVert = (i + 1) % 4, m_fromPoly = 0, m_toPoly = -1 });
			nm.m_meshPolyEdgeIndices = new List<int> { 0, 1, 2, 3 };
			nm.m_meshPolyEdgeCounts = new List<int> { 4 };
			go.AddComponent<MeshFilter>().sharedMesh = new Mesh { vertices = new[] { new Vector3(-50, -50, -0.1f), new Vector3(50, 50, 0.1f) } };
		}).GetComponent<NavMesh>());
		nav.name = "_NavMesh";
	}

	// What challengeEdit and challengePlay hold: the level's systems, the editor's set to edit (its GUI comes with it).
	static void BuildSystems(bool edit)
	{
		GameObject cam = new GameObject("Main Camera");
		cam.tag = "MainCamera";
		cam.AddComponent<Camera>();
		cam.transform.position = new Vector3(0, 60, 0);
		cam.transform.rotation = Quaternion.Euler(90, 0, 0);

		UnityEngine.Object.Instantiate(LevelScene.Prefab("LevelSetup", go =>
		{
			go.AddComponent<AudioSource>();
			go.AddComponent<AudioSourceExtras>();
			LevelSetup level = go.AddComponent<LevelSetup>();
			level.m_bChallengeEdit = edit;
			level.m_bChallengeLoad = true;
			level.m_timeToInvasion = 10;
			level.m_timeToSurvive = 60;
			level.m_VOPlayer = go.GetComponent<AudioSource>();
			level.m_musicPlayer = go.AddComponent<MusicControl>();
		}));

		GameObject ring = LevelScene.Prefab("ring", go => go.AddComponent<MeshRenderer>());
		GameObject projector = LevelScene.Prefab("vipProjector", go => go.AddComponent<Projector>());
		GameObject root = (GameObject)UnityEngine.Object.Instantiate(LevelScene.Prefab("GameRoot", go =>
		{
			HumanPlacement hp = Ui.Add<HumanPlacement>("HumanPlacement", go.transform);
			hp.gameObject.layer = 8;
			hp.gameObject.AddComponent<PlacementMesh>().m_vipProjectorPrefab = projector;
			hp.m_radiusRing = hp.m_blockerRing = ring;
			hp.m_HUDFunds = Ui.Label("funds", go.transform);
		}));
		root.GetComponentInChildren<HumanPlacement>().cameras = new[] { cam };

		CiviliansManager civilians = new GameObject("CiviliansManager").AddComponent<CiviliansManager>();
		civilians.m_bFakeFriendsOnly = true;
		civilians.m_fakeFriends = new[] { new CiviliansManager.FakeFriends { m_name = new LocalizedString("Pat") } };
		civilians.m_levelStats = new[] { new CivilianIdentity.LevelStats { m_health = 100, m_zollarsValue = 500 } };
		civilians.m_defaultFriendIcons = LevelScene.Prefab("friendIcons", go => go.AddComponent<PackedSprite>()).GetComponent<PackedSprite>();
		new GameObject("ScheduleCreeps").AddComponent<ScheduleCreeps>();
	}

	static UIButton ToolButton(GameObject parent, string name, int id, ChallengeEditUi ui)
	{
		UIButton b = Ui.Add<UIButton>(name, parent.transform);
		b.m_buttonId = id;
		b.m_clickResponder = ui;
		return b;
	}

	static UIPanelManager PanelManager(GameObject parent, string name, string panel, out GameObject panelObj)
	{
		UIPanelManager mgr = Ui.Panels(Ui.Go(name, parent.transform), 0, panel);
		panelObj = Ui.Panel(mgr, panel).gameObject;
		return mgr;
	}

	// Timeline spawn: the spawn, its coloured background; and the draggable button it sits on, with its count.
	public GameObject SpawnPrefab, SpawnButtonPrefab;

	// The editor's screen: the timeline 5 units a second from x 0 at (0, -200, 10); the palette and popups above it.
	void BuildGUI()
	{
		GameObject gui = new GameObject("challengeGUI");
		ChallengeEditUi ui = gui.AddComponent<ChallengeEditUi>();
		ui.m_prefabEmitterGizmo = EmitterGizmo;
		ui.m_prefabEmitter = Emitter;
		ui.m_prefabVip = Vip;
		ui.m_prefabTaxi = Taxi;
		foreach (string[] field in new[] { new[] { "time1Button", "30" }, new[] { "time2Button", "120" }, new[] { "cashButton", "500" } })
			Ui.Add<UITextField>(field[0], gui.transform).Text = field[1];
		ToolButton(gui, "addSpawnButton", 10, ui);
		ToolButton(gui, "addCiviButton", 11, ui);
		ToolButton(gui, "deleteButton", 14, ui);
		ToolButton(gui, "saveButton", 40, ui);
		ToolButton(gui, "testButton", 50, ui);
		ToolButton(gui, "exitButton", 60, ui);
		ToolButton(gui, "uploadButton", 80, ui);

		GameObject panel;
		ui.m_blockerPanelManager = PanelManager(gui, "blockerPanelManager", "blockerPanel", out panel);
		UIButton addBlocker = ToolButton(gui, "addBlockerButton", -1, null);
		addBlocker.scriptWithMethodToInvoke = ui.m_blockerPanelManager;
		addBlocker.methodToInvoke = "BringIn";
		blockerSelectedController blockers = panel.AddComponent<blockerSelectedController>();
		blockers.blockerPanelManager = ui.m_blockerPanelManager;
		blockers.blockerHighlightIcon = Ui.Add<MeshRenderer>("highlight", panel.transform).gameObject;
		Ui.Add<MeshRenderer>("HL1", blockers.blockerHighlightIcon.transform);
		blockers.placeUnitText = Ui.Label("placeUnitText", panel.transform);
		UIButton taxi = ToolButton(panel, "taxiButton", 20, ui);
		taxi.scriptWithMethodToInvoke = blockers;
		taxi.methodToInvoke = "SpawnTaxi";

		ui.m_timelinePanel = new GameObject("timelinePanel");
		ui.m_timelinePanel.transform.position = new Vector3(0, -200, 10);
		ui.m_timelinePanel.AddComponent<UIListItemContainer>();
		ui.m_timelinePanel.AddComponent<ChallengeTimelineDropTarget>();
		BoxCollider strip = ui.m_timelinePanel.AddComponent<BoxCollider>();
		strip.center = new Vector3(1000, 0, 0);
		strip.size = new Vector3(2400, 400, 1);
		Ui.Go("timeMeasure0", ui.m_timelinePanel.transform);
		Ui.Go("timeMeasure60", ui.m_timelinePanel.transform, new Vector3(300, 0, 0));
		Ui.Go("timeTextAttachPoint", ui.m_timelinePanel.transform, new Vector3(0, -40, 0));
		ui.m_timelineTextPrefab = LevelScene.Prefab("timeText", go => go.AddComponent<SpriteText>());

		SpawnPrefab = LevelScene.Prefab("zombieSpawn", go =>
		{
			go.AddComponent<ChallengeTimelineSpawn>().m_prefabZombie = Zombie;
			Ui.Add<PackedSprite>("bg", go.transform);
		});
		ui.m_prefabSpawns = new[] { SpawnPrefab };
		SpawnButtonPrefab = LevelScene.Prefab("timelineSpawnButton", go =>
		{
			go.AddComponent<BoxCollider>().size = new Vector3(10, 10, 1);
			ChallengeButtonTimelineSpawn cbts = go.AddComponent<ChallengeButtonTimelineSpawn>();
			cbts.m_numberText = Ui.Label("count", go.transform);
			UIButton b = go.AddComponent<UIButton>();
			b.isDraggable = true;
			b.scriptWithMethodToInvoke = cbts;
			b.methodToInvoke = "OnClick";
		});
		ui.m_prefabButtonTimelineSpawn = SpawnButtonPrefab;

		// the spawn palette that pops up beside a selected emitter: one zombie group to drag onto the timeline
		PanelManager(gui, "spawnOptionPanelManager", "spawnPopupPanel", out panel);
		GameObject palette = Ui.Add<UIButton>("paletteZombie", panel.transform, new Vector3(0, 100, 10)).gameObject;
		palette.GetComponent<UIButton>().isDraggable = true;
		palette.AddComponent<BoxCollider>().size = new Vector3(10, 10, 1);
		GameObject paletteSpawn = (GameObject)UnityEngine.Object.Instantiate(SpawnPrefab);
		paletteSpawn.transform.parent = palette.transform;
		paletteSpawn.transform.localPosition = Vector3.zero;

		// the count picker: labels 1, 5 and 10, each with the button that passes its number on
		PanelManager(gui, "popupPanelManager", "zombieNumberPanel", out panel);
		foreach (string n in new[] { "1", "5", "10" })
		{
			SpriteText label = Ui.Label("number" + n, panel.transform);
			label.Text = n;
			UIButton pick = Ui.Add<UIButton>("button", label);
			pick.scriptWithMethodToInvoke = pick.gameObject.AddComponent<zombieNumberSelect>();
			pick.methodToInvoke = "passOnNumber";
		}
		new GameObject("zombieSelectedManager").AddComponent<zombieSelectedManager>();

		// the bin a timeline spawn is dropped in to remove it
		GameObject bin = new GameObject("spawnBin");
		bin.transform.position = new Vector3(-100, 100, 10);
		bin.AddComponent<BoxCollider>().size = new Vector3(20, 20, 1);
		bin.AddComponent<ChallengeTimelineDropTarget>().m_bSpawnEat = true;

		// the scrolling timeline's slot at (0, 300) with its count and button, and a zombie group to drag into it
		UIListItemContainer slotBG = Ui.Add<UIListItemContainer>("slotBG", Ui.Add<UIScrollList>("scrollingTimeline", gui.transform), new Vector3(0, 300, 10));
		timelineDropTarget slot = Ui.Add<timelineDropTarget>("slot0", slotBG);
		slot.gameObject.AddComponent<BoxCollider>().size = new Vector3(20, 20, 1);
		slot.targetNumber = Ui.Label("number", slot);
		UIButton slotButton = Ui.Add<UIButton>("zombieButton", slot);
		slotButton.scriptWithMethodToInvoke = slotButton.gameObject.AddComponent<zombieButtonController>();
		slotButton.methodToInvoke = "ZombieButtonPressed";
		UIButton group = Ui.Add<UIButton>("zombieGroup", gui.transform, new Vector3(100, 300, 10));
		group.isDraggable = true;
		group.gameObject.AddComponent<BoxCollider>().size = new Vector3(20, 20, 1);
		Ui.Add<zombieIcon>("zombieIcon", group).zombieType = "Zombie";
	}

	// The world map's challenge part: its challenges button and list panel, the panel of a picked challenge (challenger,
	// leaderboard, play button), a dot prefab for each challenge. The map's own round (Start, Update) is another job's: it
	// stays switched off here.
	static void BuildMap()
	{
		GameObject cam = new GameObject("mapCamera");
		cam.AddComponent<Camera>();
		SkyCam sky = cam.AddComponent<SkyCam>();
		sky.enabled = false;
		GameObject map = (GameObject)UnityEngine.Object.Instantiate(LevelScene.Prefab("UIMapManager", go =>
		{
			UIMapManager mgr = go.AddComponent<UIMapManager>();
			mgr.m_camera = sky;
			mgr.m_challengeIcon = LevelScene.Prefab("challengeDot", dot => dot.AddComponent<UIButton>());
			GameObject panel;
			mgr.m_panelMgr = PanelManager(go, "mapPanels", "ChallengePanel", out panel);
			panel = Ui.Add<UIPanel>("SelectChallengePanel", mgr.m_panelMgr).gameObject;
			Ui.Label("ValLabel_Challenger", panel.transform);
			UIScrollList board = Ui.Add<UIScrollList>("leaderboardList", panel.transform);
			for (int i = 0; i < 10; i++)
			{
				UIListItemContainer row = Ui.Add<UIListItemContainer>("row" + i, board);
				Ui.Label("playerName", row);
				Ui.Label("Score", row);
			}
			foreach (string[] b in new[] { new[] { "challengeButton", "OnPressChallengeButton" }, new[] { "playChallengeButton", "OnPlayChallenge" } })
			{
				UIButton button = Ui.Add<UIButton>(b[0], go.transform);
				button.scriptWithMethodToInvoke = mgr;
				button.methodToInvoke = b[1];
			}
		}));
		UIScrollList list = map.GetComponentInChildren<UIScrollList>();
		foreach (UIListItemContainer row in list.GetComponentsInChildren<UIListItemContainer>()) list.AddItem(row);
		map.GetComponent<UIMapManager>().enabled = false;
	}
}
