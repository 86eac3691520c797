// What a level's scenes and the unit prefabs would hold (scenes are not written): the mission level "Town_1" (LevelSetup,
// the main and HUD cameras, "_Level" with the placement object and the HUD, emitters and their schedule, VIPs, units
// already placed), its base level "Town" (the nav mesh under "_Environment"), the Resources prefabs the level reads
// (GameConfig with its Missions table, InfectedObjectCatalogue, IconManager) and unit prefabs with their inspector
// values. A test sets what it needs, calls Load(), and the game's own code does the rest as frames run.
using System;
using System.Collections.Generic;
using UnityEngine;

public class LevelScene
{
	public const string Mission = "Town_1", Base = "Town", Results = "GameOverSP";
	public const string Sprite = "Units/Sprite";   // the units' visual in the asset registry: a sprite with their animations

	// The nav mesh: an L of three 20 x 20 squares on the ground, walls all round. Each poly lists its corners clockwise
	// seen from above (x right, z up): P0 x 0..20 z 0..20, P1 x 20..40 z 0..20, P2 x 20..40 z 20..40.
	public static readonly Vector3[] NavVerts = {
		new Vector3(0, 0, 0), new Vector3(20, 0, 0), new Vector3(40, 0, 0), new Vector3(0, 0, 20),
		new Vector3(20, 0, 20), new Vector3(40, 0, 20), new Vector3(20, 0, 40), new Vector3(40, 0, 40) };
	public static readonly int[][] NavPolys = { new[] { 0, 3, 4, 1 }, new[] { 1, 4, 5, 2 }, new[] { 4, 6, 7, 5 } };

	public class Wave { public Vector3 at; public GameObject prefab; public float time, delay; public int count = 1; }

	// LevelSetup's inspector values and what the scene holds
	public float TimeToInvasion = 5f, TimeToSurvive = 60f, TimeToSummary = 1f;
	public int StartingCash = 500;
	public List<GameObject> HumanTypes = new List<GameObject>();
	public List<Vector3> VipSpots = new List<Vector3> { new Vector3(30, 0, 35) };
	public List<Wave> Waves = new List<Wave>();
	public List<KeyValuePair<GameObject, Vector3>> Placed = new List<KeyValuePair<GameObject, Vector3>>();
	public float VipHealth = 50f;
	public string MissionsTable = "Mission\tzombie multiplier\texp\r\nTown\t1\t250\r\n";
	public Action BuildMissionExtras, BuildResults;
	public Action<LevelSetup> Configure;                          // more of LevelSetup's inspector values
	public Type LevelType = typeof(LevelSetup);                   // or LevelSetup_Survival

	// what was built
	public LevelSetup Level;
	public HumanPlacement Placement;
	public HUDManager Hud;
	public NavMesh Nav;
	public Camera Cam, HudCam;
	public ScheduleCreeps Schedule;
	public List<EmitCreeps> Emitters = new List<EmitCreeps>();
	public List<HumanVIP> Vips = new List<HumanVIP>();
	public List<HumanBase> Units = new List<HumanBase>();
	public UIButton[] UnitButtons;
	public UIButton SellButton, UpgradeButton, RepairButton, LightButton;
	public bool ResultsLoaded;

	// Loads the mission and runs frames until the base level and the nav mesh stand.
	public LevelScene Load()
	{
		Backend.BackendServer server = TestBackend.Server;  // the config asks the store for offers
		Screen.width = 480;                                 // the device the positions below are worked out for
		Screen.height = 320;
		UnityEngine.Random.seed = 8;                        // the same wandering and spots each run
		EngineHost.Levels.Clear();
		EngineHost.Levels.AddRange(new[] { "empty", Mission, Base, Results });
		StoreScene.Config("Missions", MissionsTable);
		StoreScene.RegisterCatalogue(cat => cat.m_units = HumanTypes.ConvertAll(t => StoreScene.Unit(t.GetComponent<HumanBase>(), 0, 0, 0)).ToArray());
		Resources.Register(Sprite, Prefab("sprite", go => go.AddComponent<PackedSprite>().animations = new[] {
			Anim("idle", -1), Anim("walk", -1), Anim("run", -1), Anim("fire_i", 0), Anim("attack_i", 0), Anim("hurt_i", 0), Anim("melee", 0), Anim("explode", 0) }));
		EngineHost.SceneBuilders[Mission] = BuildMission;
		EngineHost.SceneBuilders[Base] = BuildBase;
		EngineHost.SceneBuilders[Results] = () => { ResultsLoaded = true; if (BuildResults != null) BuildResults(); };
		Application.LoadLevel(Mission);
		for (int i = 0; i < 10 && (Nav == null || Nav.PolyTree == null); i++) EngineHost.Frame(1f / 30f);
		return this;
	}

	// The HUD's pause menu, when a test asks for it: the panels for a single and a multiplayer game, the pause button, the
	// single player panel's buttons and the multiplayer panel's surrender.
	public PauseHandler Pause;
	public UIButton PauseButton;
	public UIButton[] PauseButtons;   // resume, restart, menu, quit

	public LevelScene PauseMenu()
	{
		BuildMissionExtras += () =>
		{
			Pause = Ui.Add<PauseHandler>("PauseMenu", Hud);
			Pause.m_panelMgr = Ui.Panels(Ui.Go("PausePanels", Pause), 0, "Pause", "MPPause");
			Pause.m_pausePanel = (UIPanel)Ui.Panel(Pause.m_panelMgr, "Pause");
			Pause.m_mpPausePanel = (UIPanel)Ui.Panel(Pause.m_panelMgr, "MPPause");
			PauseButton = Ui.Button("PauseButton", Hud, "OnPausePressed", Hud);
			string[] methods = { "OnResumeButton", "OnRestartLevel", "OnMenuButton", "OnQuitButton" };
			PauseButtons = Array.ConvertAll(methods, m => Ui.Button(m, Pause, m, Pause.m_pausePanel));
			Ui.Button("OnSurrenderButton", Pause, "OnSurrenderButton", Pause.m_mpPausePanel);
		};
		return this;
	}

	public Vector3 ScreenOf(Vector3 world) { return Cam.WorldToScreenPoint(world); }

	public Vector3 ButtonScreen { get { return HudCam.WorldToScreenPoint(UnitButtons[0].transform.position); } }

	/// An instance of a prefab standing at a point of the level.
	public static T Spawn<T>(GameObject prefab, Vector3 at) where T : Component
	{
		return ((GameObject)UnityEngine.Object.Instantiate(prefab, at, Quaternion.identity)).GetComponent<T>();
	}

	public static List<T> All<T>() where T : UnityEngine.Object
	{
		return new List<T>((T[])UnityEngine.Object.FindObjectsOfType(typeof(T)));
	}

	// ---- the player's finger ----

	/// A finger on the screen at a point, in a phase, for some frames.
	public static void Touch(TouchPhase phase, Vector3 screen, int frames = 1)
	{
		Input.SetTouches(new Touch { phase = phase, position = screen });
		for (int i = 0; i < frames; i++) EngineHost.Frame(1f / 30f);
	}

	/// A finger pressing a unit button, dragging the new unit out and letting go over the ground.
	public void DragOut(int button, Vector3 to)
	{
		Touch(TouchPhase.Began, ButtonScreen);
		UnitButtons[button].OnInput(new POINTER_INFO { evt = POINTER_INFO.INPUT_EVENT.PRESS });
		Touch(TouchPhase.Moved, ScreenOf(to), 3);
		Touch(TouchPhase.Ended, ScreenOf(to));
	}

	// ---- prefabs ----

	public static GameObject Prefab(string name, Action<GameObject> fill)
	{
		return EngineHost.BuildPrefab(() => { GameObject go = new GameObject(name); fill(go); return go; });
	}

	static T Trigger<T>(GameObject go, float radius, bool body) where T : Collider
	{
		T c = go.AddComponent<T>();
		c.isTrigger = true;
		SphereCollider s = c as SphereCollider;
		if (s != null) s.radius = radius;
		if (body) go.AddComponent<Rigidbody>().isKinematic = true;
		return c;
	}

	static UVAnimation Anim(string name, int loops)
	{
		return new UVAnimation { name = name, frameCount = 4, framerate = 10f, loopCycles = loops };
	}

	// A human unit on the human layer with a trigger sphere, a kinematic body and a nav target the infected seek.
	public static GameObject Human<T>(string name, int cost, float health, Action<GameObject, T> fill) where T : HumanBase
	{
		return Prefab(name, go =>
		{
			go.layer = HumanBase.HUMAN_LAYER_IDX;
			Trigger<SphereCollider>(go, 1f, true);
			T unit = go.AddComponent<T>();
			unit.m_assetRegistryID = Sprite;
			unit.m_cost = cost;
			unit.m_Health = health;
			unit.m_TurnSpeed = 50f;
			NavTarget target = go.AddComponent<NavTarget>();
			target.m_radius = 15f;
			target.m_attackSpotDistance = 1.5f;
			if (fill != null) fill(go, unit);
		});
	}

	public static GameObject Gunner(int cost = 100, float damage = 10f, float range = 8f)
	{
		return Human<HumanBase>("Gunner", cost, 100f, (go, h) =>
		{
			HumanFirearm gun = go.AddComponent<HumanFirearm>();
			gun.m_attackRadius = range;
			gun.m_damageDealt = damage;
			gun.m_shotCooldown = 0.25f;
			gun.m_upgradedDamageHealthRange = new[] { new HumanFirearm.UpgradeInfo(damage * 2, 150f, range + 2), new HumanFirearm.UpgradeInfo(damage * 3, 200f, range + 4) };
			h.m_upgradeCostsTime = new[] { new HumanBase.UpgradeCostsTime(60, 1f), new HumanBase.UpgradeCostsTime(120, 1f) };
		});
	}

	public static GameObject Blockade(int cost = 80)
	{
		return Prefab("Blockade", go =>
		{
			go.layer = HumanBase.HUMAN_LAYER_IDX;
			BoxCollider box = Trigger<BoxCollider>(go, 0f, true);
			box.size = new Vector3(6f, 2f, 1f);
			HumanBlockade b = go.AddComponent<HumanBlockade>();
			b.m_cost = cost;
			b.m_Health = 200f;
			b.m_repairCost = 100;
			b.m_minRepairCost = 20;
			b.m_litBlockadeFX = Prefab("fire logs", f => { });
			b.m_litUnitDefaultFX = Prefab("flames", f => { });
			NavBlocker blocker = go.AddComponent<NavBlocker>();
			blocker.m_blockerType = NavBlocker.BlockerType.RECT;
			blocker.m_blocking = 1;
			blocker.m_override = true;
			blocker.m_overrideMin = new Vector3(-3f, -1f, -0.5f);
			blocker.m_overrideMax = new Vector3(3f, 1f, 0.5f);
			NavTarget target = go.AddComponent<NavTarget>();
			target.m_targetType = NavTarget.TargetType.BLOCKADE;
			target.m_hasAttackSpots = false;
		});
	}

	public GameObject Vip()
	{
		return Human<HumanVIP>("VIP", 0, VipHealth, (go, vip) =>
		{
			vip.m_moveWidgetPrefab = Prefab("move widget", w => { });
			go.GetComponent<NavTarget>().m_targetType = NavTarget.TargetType.VIP;
		});
	}

	// A walker on the nav mesh: a trigger sphere without a body, a nav follower and a circle blocker in the overlap database.
	public static GameObject Walker(string name, float speed, int layer, Action<GameObject> fill)
	{
		return Prefab(name, go =>
		{
			go.layer = layer;
			Trigger<SphereCollider>(go, 0.5f, false);
			NavFollower follower = go.AddComponent<NavFollower>();
			follower.m_speed = speed;
			follower.m_nearness = 0.6f;
			NavBlocker blocker = go.AddComponent<NavBlocker>();
			blocker.m_blockerType = NavBlocker.BlockerType.CIRCLE;
			blocker.m_blocking = 1;
			blocker.m_override = true;
			blocker.m_overrideMin = -0.5f * Vector3.one;
			blocker.m_overrideMax = 0.5f * Vector3.one;
			if (fill != null) fill(go);
		});
	}

	// An infected unit walking (10 the infected layer, 15 the giants'), worth 10 when killed.
	public static GameObject Infected<T>(string name, float health, float speed, int layer, Action<GameObject, T> fill) where T : InfectedBase
	{
		return Walker(name, speed, layer, go =>
		{
			T unit = go.AddComponent<T>();
			unit.m_assetRegistryID = Sprite;
			unit.m_Health = health;
			unit.m_CashValue = 10;
			if (fill != null) fill(go, unit);
		});
	}

	public static GameObject Zombie(float health = 20f, float speed = 6f, float dps = 10f)
	{
		return Infected<InfectedZombie>("Zombie", health, speed, 10, (go, z) =>
		{
			z.m_DamagePerSecond = dps;
			z.m_deathPersistTime = 0.1f;
			z.m_deathFadeOutTime = 0.1f;
		});
	}

	// ---- the scenes ----

	void BuildBase()
	{
		GameObject env = new GameObject("_Environment");
		GameObject navObj = Ui.Go("NavMesh", env.transform);
		Mesh mesh = new Mesh();
		Vector3[] meshVerts = new Vector3[NavVerts.Length];
		for (int i = 0; i < NavVerts.Length; i++) meshVerts[i] = new Vector3(NavVerts[i].x, -NavVerts[i].z, 0f);  // as imported: the placement object turns it flat
		mesh.vertices = meshVerts;
		navObj.AddComponent<MeshFilter>().sharedMesh = mesh;
		Nav = navObj.AddComponent<NavMesh>();
		FillNavMesh(Nav);
	}

	// The nav mesh's imported lists: edges (a shared one goes from its first poly to the next), each poly's edges in
	// winding order, and the first edge to cross from each poly towards each other one.
	public static void FillNavMesh(NavMesh nav)
	{
		nav.m_meshVerts = new List<Vector3>(NavVerts);
		nav.m_meshEdges = new List<NavMesh.MeshEdge>();
		nav.m_meshPolyEdgeIndices = new List<int>();
		nav.m_meshPolyEdgeCounts = new List<int>();
		int n = NavPolys.Length;
		for (int p = 0; p < n; p++)
		{
			int[] poly = NavPolys[p];
			for (int j = 0; j < poly.Length; j++)
			{
				int a = poly[j], b = poly[(j + 1) % poly.Length];
				int e = nav.m_meshEdges.FindIndex(x => x.m_fromVert == b && x.m_toVert == a);
				if (e >= 0) nav.m_meshEdges[e].m_toPoly = p;
				else
				{
					e = nav.m_meshEdges.Count;
					nav.m_meshEdges.Add(new NavMesh.MeshEdge { m_fromVert = a, m_toVert = b, m_fromPoly = p, m_toPoly = -1, m_distance = (NavVerts[b] - NavVerts[a]).magnitude });
				}
				nav.m_meshPolyEdgeIndices.Add(e);
			}
			nav.m_meshPolyEdgeCounts.Add(poly.Length);
		}
		nav.m_firstMoveIndices = new List<int>(new int[n * n]);
		for (int start = 0; start < n; start++)
		{
			// breadth first from start, remembering the first edge taken
			int[] first = new int[n];
			for (int i = 0; i < n; i++) first[i] = -2;
			first[start] = -1;
			Queue<int> open = new Queue<int>();
			open.Enqueue(start);
			while (open.Count > 0)
			{
				int p = open.Dequeue();
				for (int e = 0; e < nav.m_meshEdges.Count; e++)
				{
					NavMesh.MeshEdge me = nav.m_meshEdges[e];
					int other = me.m_fromPoly == p ? me.m_toPoly : me.m_toPoly == p ? me.m_fromPoly : -1;
					if (other < 0 || first[other] != -2) continue;
					first[other] = p == start ? e : first[p];
					open.Enqueue(other);
				}
			}
			for (int end = 0; end < n; end++) nav.m_firstMoveIndices[start * n + end] = first[end];
		}
	}

	void BuildMission()
	{
		GameObject camObj = new GameObject("Main Camera") { tag = "MainCamera" };
		camObj.transform.position = new Vector3(20, 60, 20);
		camObj.transform.rotation = Quaternion.Euler(90, 0, 0);
		Cam = camObj.AddComponent<Camera>();
		Cam.orthographic = true;
		Cam.orthographicSize = 25f;
		camObj.AddComponent<SkyCam>();

		GameObject hudCamObj = new GameObject("HUD Camera") { tag = "HUDCamera" };
		hudCamObj.transform.position = new Vector3(0, 0, -50);
		HudCam = hudCamObj.AddComponent<Camera>();
		HudCam.orthographic = true;
		HudCam.orthographicSize = 100f;

		Level = ((GameObject)UnityEngine.Object.Instantiate(LevelSetupPrefab())).GetComponent<LevelSetup>();

		GameObject root = new GameObject("_Level");
		GameObject hudObj = Ui.Go("HUD", root.transform);
		Hud = hudObj.AddComponent<HUDManager>();
		GameObject placeObj = Ui.Go("Placement", root.transform);
		placeObj.layer = 8;
		Placement = placeObj.AddComponent<HumanPlacement>();
		BuildHud(hudObj);
		BuildPlacement(placeObj, hudObj);

		GameObject scheduleObj = new GameObject("Schedule");
		Schedule = scheduleObj.AddComponent<ScheduleCreeps>();
		for (int i = 0; i < Waves.Count; i++)
		{
			GameObject emitObj = new GameObject("Emitter " + i);
			emitObj.transform.position = Waves[i].at;
			EmitCreeps emitter = emitObj.AddComponent<EmitCreeps>();
			emitter.m_creepPrefab = Waves[i].prefab;
			Emitters.Add(emitter);
			Schedule.m_creepEmitters.Add(emitter);
			Schedule.m_creepPrefabs.Add(Waves[i].prefab);
			Schedule.m_creepRequests.Add(new ScheduleCreeps._CreepRequest(Waves[i].time, Waves[i].delay, Waves[i].count));
		}

		GameObject vip = Vip();
		foreach (Vector3 spot in VipSpots)
			Vips.Add(Spawn<HumanVIP>(vip, spot));
		foreach (KeyValuePair<GameObject, Vector3> placed in Placed)
			Units.Add(Spawn<HumanBase>(placed.Key, placed.Value));
		if (BuildMissionExtras != null) BuildMissionExtras();
	}

	GameObject LevelSetupPrefab()
	{
		return Prefab("LevelSetup", go =>
		{
			go.AddComponent<AudioSource>();
			LevelSetup level = (LevelSetup)go.AddComponent(LevelType);
			level.m_timeToInvasion = TimeToInvasion;
			level.m_timeToSurvive = TimeToSurvive;
			level.m_timeToSummary = TimeToSummary;
			level.m_humanStartingCash = StartingCash;
			if (Configure != null) Configure(level);
			level.m_humanTypes = HumanTypes.ToArray();
			level.m_camMin = level.m_camMax = new Vector3(20, 0, 20);
			level.m_CamsnapFarHeight = level.m_CamMaxHeight = 60f;
			level.m_CamsnapCloseHeight = 30f;
			level.m_VOPlayer = Ui.Add<AudioSource>("VO", go.transform);
			GameObject music = Ui.Go("Music", go.transform);
			music.AddComponent<AudioSource>();
			music.AddComponent<AudioSourceExtras>();
			level.m_musicPlayer = music.AddComponent<MusicControl>();
			level.m_musicPlayer.m_music = new[] { new AudioClip { name = "track", length = 600f } };
			level.m_heliPrefab = Prefab("Heli", h =>
			{
				Trigger<SphereCollider>(h, 10f, true);
				h.AddComponent<PackedSprite>();
				h.AddComponent<AttackHeli>();
				Ui.Go("blades", h.transform);
			});
			level.m_prefabsToInstantiate = new[] { Prefab("CiviliansManager", c =>
			{
				CiviliansManager civ = c.AddComponent<CiviliansManager>();
				civ.m_bFakeFriendsOnly = true;
				civ.m_levelStats = new[] { new CivilianIdentity.LevelStats { m_health = VipHealth, m_zollarsValue = 500 } };
				civ.m_fakeFriends = new[] { new CiviliansManager.FakeFriends { m_name = new LocalizedString("Ann") }, new CiviliansManager.FakeFriends { m_name = new LocalizedString("Bob") } };
				civ.m_defaultFriendIcons = Prefab("faces", f => f.AddComponent<PackedSprite>()).GetComponent<PackedSprite>();
			}) };
		});
	}

	void BuildHud(GameObject hudObj)
	{
		Hud.m_iconSpritePrefab = Prefab("icon holder", go => { });
		Hud.m_overheadSpritePrefab = Prefab("overhead", go => go.AddComponent<PackedSprite>());
		Hud.m_upgradeTextPrefab = Prefab("upgrade text", go => go.AddComponent<SpriteText>());
		Hud.m_radarBlipPrefab = Prefab("radar blip", go => { });
		Hud.m_radarBlipSfxPrefab = Prefab("radar blip sfx", go => { });
		GameObject countdown = Ui.Go("Countdown", hudObj.transform);
		Hud.m_HUDCountdownText = Ui.Label("CountdownText", countdown.transform);
		Hud.m_HUDCountdownTime = Ui.Label("CountdownTime", countdown.transform);
		Hud.m_HUDCountdownButton = Ui.Button("Ready", Hud, "OnReadyPressed", countdown.transform);
		Hud.m_HUDMPDisconnected = Ui.Label("Message", hudObj.transform);
		Hud.m_InGameMsgPanelObj = Ui.Go("InGameMessages", hudObj.transform);
		Hud.m_InGameMsgPanelObj.AddComponent<UIPanelManager>();

		// the unit buttons act on press, so the finger that pressed one drags the new unit out; the panel blocks input to
		// the ground under it (bottom middle of the screen, over world x 26..34, z 0..5)
		GameObject units = Ui.Go("UnitsPanel", hudObj.transform);
		units.transform.localPosition = new Vector3(40, -70, 0);
		GameInputUIBlocker blocker = units.AddComponent<GameInputUIBlocker>();
		blocker.m_blockingArea = new Vector2(30, 20);
		blocker.m_camera = HudCam;
		UnitButtons = new UIButton[6];
		for (int i = 0; i < UnitButtons.Length; i++)
		{
			UnitButtons[i] = Ui.Add<UIButton>("Unit " + i + " button", units.transform);
			UnitButtons[i].m_clickResponder = Placement;
			UnitButtons[i].whenToInvoke = POINTER_INFO.INPUT_EVENT.PRESS;
			Ui.Go("buymore_text", UnitButtons[i]);
		}
	}

	void BuildPlacement(GameObject placeObj, GameObject hudObj)
	{
		PlacementMesh mesh = placeObj.AddComponent<PlacementMesh>();
		mesh.m_vipLayerBaseMat = new Material(Shader.Find("Diffuse"));
		mesh.m_vipProjectorPrefab = Prefab("vip projector", go => go.AddComponent<Projector>());
		Placement.cameras = new[] { Cam.gameObject };
		Placement.m_HUDFunds = Ui.Label("Funds", hudObj.transform);
		Placement.m_HUDSpecialFunds = Ui.Label("SpecialFunds", hudObj.transform);
		Placement.m_cntUnitsText = Ui.Label("UnitCount", hudObj.transform);
		Placement.m_radiusRing = Prefab("radius ring", go => go.AddComponent<MeshRenderer>().material.SetColor("_TintColor", Color.green));
		Placement.m_blockerRing = Prefab("blocker ring", go => { });
		Placement.m_PauseSelectedPanelObj = Ui.Go("SelectedPanels", hudObj.transform);
		Placement.m_PauseSelectedPanelObj.AddComponent<UIPanelManager>();
		UIPanel panel = Ui.Add<UIPanel>("SelectedUnitPanel", Placement.m_PauseSelectedPanelObj.transform);
		Placement.m_HUDSelectedUnitPanel = panel;
		SellButton = Ui.Button("Sell Button", Placement, "SellSelected", panel);
		UpgradeButton = Ui.Button("Upgrade Button", Placement, "UpgradeSelected", panel);
		RepairButton = Ui.Button("Repair Button", Placement, "RepairSelected", panel);
		LightButton = Ui.Button("Light Button", Placement, "LightSelectedOnFire", panel);
		Ui.Label("UnitName", panel);
	}
}
