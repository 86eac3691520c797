// J41 editing a challenge, J42 sharing and playing it; then the rules of the challenge file and of the editor's timeline.
using System.IO;
using UnityEngine;
using Xunit;

public class ChallengeTests : GameTest
{
	public ChallengeTests()
	{
		ChallengeEditUi.m_nextChallengePayload = null;
	}

	static void Tap(string name)
	{
		Ui.Tap(GameObject.Find(name).GetComponent<AutoSpriteControlBase>());
	}

	// A finger put down on the map where the world point shows, and lifted.
	static void TouchMap(Vector3 world)
	{
		Vector3 p = Camera.main.WorldToScreenPoint(world);
		LevelScene.Touch(TouchPhase.Began, p);
		LevelScene.Touch(TouchPhase.Ended, p, 2);
	}

	// A control dragged until the pointer is over the UI point (x, y) and let go.
	static void Drag(AutoSpriteControlBase control, float x, float y)
	{
		Ray ray = new Ray(new Vector3(x, y, -100), Vector3.forward);
		control.OnInput(new POINTER_INFO { evt = POINTER_INFO.INPUT_EVENT.DRAG, ray = ray });
		control.OnInput(new POINTER_INFO { evt = POINTER_INFO.INPUT_EVENT.RELEASE, ray = ray });
	}

	// The time on the timeline (5 units a second from x 0, at y -200) as a point of the UI.
	const float TimelineY = -200f;
	static float TimelineX(float seconds) { return seconds * 5f; }

	// Opens the editor on a level from the challenge level list, as the player picks it.
	static ChallengeScene OpenEditor()
	{
		ChallengeScene scene = ChallengeScene.Register();
		Level_UnitSelection.CreateInstance();
		Level_UnitSelection.Instance.SetUnits(new[] { scene.Gunner });

		GameObject item = EngineHost.BuildPrefab(() =>
		{
			GameObject go = new GameObject("levelItem");
			go.AddComponent<UIListItemContainer>();
			new GameObject("ChallengeLevelText").AddComponent<SpriteText>().transform.parent = go.transform;
			new GameObject("button").AddComponent<UIRadioBtn>().transform.parent = go.transform;
			return go;
		});
		ChallengeLevelManager picker = new GameObject("challengeLevels").AddComponent<ChallengeLevelManager>();
		picker.m_levelsOnList = new[] { "Harbor", ChallengeScene.Level };
		picker.m_LevelTextPrefab = item;
		picker.m_scrollList = new GameObject("levelList").AddComponent<UIScrollList>();
		UIButton open = new GameObject("challengeEditorButton").AddComponent<UIButton>();
		open.scriptWithMethodToInvoke = picker;
		open.methodToInvoke = "CreateList";
		UIButton edit = new GameObject("editButton").AddComponent<UIButton>();
		edit.scriptWithMethodToInvoke = picker;
		edit.methodToInvoke = "LoadChallengeLevel";
		Frames(1);

		Ui.Tap(open);
		Ui.Tap(picker.m_scrollList.GetItem(1).transform.Find("button").GetComponent<UIRadioBtn>());
		Assert.Equal(ChallengeScene.Level, picker.SelectedLevel);
		Ui.Tap(edit);
		Frames(4);
		Assert.Equal(ChallengeScene.Level, Application.loadedLevelName);
		Assert.NotNull(ChallengeEditUi.Instance);
		return scene;
	}

	[Fact]
	public void EditAChallengePlacingEmitterVipAndBlockerWithATimedSpawnThenSave()
	{
		OpenEditor();
		ChallengeEditUi ui = ChallengeEditUi.Instance;

		// an emitter: its spawn palette pops up and a zombie group dragged to 12 s goes to it, then its count is set to 5
		Tap("addSpawnButton");
		TouchMap(new Vector3(20, 0, 10));
		EmitCreepsGizmo gizmo = (EmitCreepsGizmo)Object.FindObjectOfType(typeof(EmitCreepsGizmo));
		Assert.True(Vector3.Distance(new Vector3(20, 0, 13), gizmo.transform.position) < 0.1f);
		Assert.Equal(gizmo, ui.m_selectedEmitterGizmo);
		Assert.Equal("spawnPopupPanel", GameObject.Find("spawnOptionPanelManager").GetComponent<UIPanelManager>().CurrentPanel.name);

		Drag(GameObject.Find("paletteZombie").GetComponent<UIButton>(), TimelineX(12.3f), TimelineY);
		ChallengeTimelineSpawn spawn = Assert.Single(ui.m_spawns);
		Assert.Equal(12f, spawn.m_time);
		Assert.Equal(gizmo, spawn.m_emitterGizmo);
		Assert.Equal(gizmo.m_color, spawn.transform.Find("bg").GetComponent<PackedSprite>().Color);

		Ui.Tap(spawn.transform.parent.GetComponent<UIButton>());
		Assert.Equal("zombieNumberPanel", GameObject.Find("popupPanelManager").GetComponent<UIPanelManager>().CurrentPanel.name);
		Ui.Tap(GameObject.Find("number5").transform.Find("button").GetComponent<UIButton>());
		Assert.Equal(5, spawn.m_count);
		Assert.Equal("5", spawn.transform.parent.GetComponent<ChallengeButtonTimelineSpawn>().m_numberText.Text);

		// a VIP, and a taxi picked from the blocker panel
		Tap("addCiviButton");
		TouchMap(new Vector3(-10, 0, 3));
		Tap("addBlockerButton");
		Tap("taxiButton");
		Assert.Null(ui.m_blockerPanelManager.CurrentPanel);
		Assert.Equal("Place Unit", GameObject.Find("placeUnitText").GetComponent<SpriteText>().Text);
		TouchMap(new Vector3(0, 0, -17));

		Tap("saveButton");
		string path = Path.Combine(Application.persistentDataPath, ChallengeScene.Level + "_challengeData.dat");
		using (BinaryReader r = new BinaryReader(File.OpenRead(path)))
		{
			Assert.Equal(new[] { 4, 30, 120, 500, 1 }, new[] { r.ReadInt32(), r.ReadInt32(), r.ReadInt32(), r.ReadInt32(), r.ReadInt32() });
			Assert.Equal("Gunner", r.ReadString());
			Assert.Equal(3, r.ReadInt32());
			string placed = "";
			for (int i = 0; i < 3; i++)
			{
				string name = r.ReadString();
				placed += string.Format("{0} {1:0} {2:0} {3:0};", name, r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
				r.ReadSingle();
				if (name == "EmitterGizmoPrefab")
					Assert.Equal("1 Zombie 12 5", string.Format("{0} {1} {2} {3}", r.ReadInt32(), r.ReadString(), r.ReadSingle(), r.ReadInt32()));
			}
			Assert.Equal(r.BaseStream.Length, r.BaseStream.Position);
			Assert.Contains("EmitterGizmoPrefab 20 0 13;", placed);
			Assert.Contains("VIP -10 0 6;", placed);
			Assert.Contains("Taxi 0 0 -14;", placed);
		}
	}

	// A challenge record written field by field: ints, floats and strings in the order given.
	static byte[] Record(params object[] fields)
	{
		MemoryStream stream = new MemoryStream();
		BinaryWriter w = new BinaryWriter(stream);
		foreach (object f in fields)
		{
			if (f is int) w.Write((int)f);
			else if (f is float) w.Write((float)f);
			else w.Write((string)f);
		}
		return stream.ToArray();
	}

	// The challenge saved in J42: 45 s to the invasion, 90 to survive, 700 to spend, the gunner; an emitter at (10, 0, 5)
	// sending 3 zombies at 20 s, and a VIP at (-10, 0, 0).
	static readonly byte[] Saved = Record(4, 45, 90, 700, 1, "Gunner", 2,
		"EmitterGizmoPrefab", 10f, 0f, 5f, 90f, 1, "Zombie", 20f, 3,
		"VIP", -10f, 0f, 0f, 0f);

	static string ChallengeFile { get { return Path.Combine(Application.persistentDataPath, ChallengeScene.Level + "_challengeData.dat"); } }

	// The play scene as the saved challenge sets it up.
	static void AssertSetUpAsSaved(ChallengeScene scene)
	{
		Assert.Equal(ChallengeScene.Level, Application.loadedLevelName);
		LevelSetup level = LevelSetup.theLevel;
		Assert.False(level.m_bChallengeEdit);
		Assert.Equal(new[] { 45f, 90f }, new[] { level.m_timeToInvasion, level.m_timeToSurvive });
		Assert.Equal(700, SingletonPhotonBehavior<HumanPlacement>.Instance.Funds);
		Assert.Equal(new[] { "Gunner" }, Level_UnitSelection.Instance.m_unitNames);
		ScheduleCreeps schedule = Singleton<ScheduleCreeps>.Instance;
		EmitCreeps emitter = Assert.Single(schedule.m_creepEmitters);
		Assert.Equal("A EmitterPrefab", emitter.name);
		Assert.Equal(new Vector3(10, 0, 5), emitter.transform.position);
		Assert.Equal(scene.Zombie, schedule.m_creepPrefabs[0]);
		Assert.Equal(20f, schedule.m_creepRequests[0].m_emitTime);
		Assert.Equal(3, schedule.m_creepRequests[0].m_numEmit);
		Assert.Equal(new Vector3(-10, 0, 0), GameObject.Find("A VIP").transform.position);
		Assert.Null(Object.FindObjectOfType(typeof(ChallengeEditUi)));
	}

	[Fact]
	public void ShareAChallengeAndPlayItFromTheFileAndFromTheServersList()
	{
		Backend.BackendServer server = TestBackend.Server;
		Online.Login("id", "77", "Maker");
		File.WriteAllBytes(ChallengeFile, Saved);
		ChallengeScene scene = OpenEditor();
		Assert.Equal(20f, Assert.Single(ChallengeEditUi.Instance.m_spawns).m_time);

		int before = server.State.Challenges.Count;
		Tap("uploadButton");
		RunUntil(() => server.State.Challenges.Count > before);
		Backend.Challenge shared = server.State.Challenges[before];
		Assert.Equal(ChallengeScene.Level, shared.Level);
		Assert.Equal(System.Convert.ToBase64String(File.ReadAllBytes(ChallengeFile)), shared.Payload);

		Tap("testButton");
		Frames(3);
		AssertSetUpAsSaved(scene);

		// from the world map's list, with no file left on this device
		File.Delete(ChallengeFile);
		Application.LoadLevel(ChallengeScene.Map);
		Frames(1);
		Tap("challengeButton");
		RunUntil(() => GameObject.Find("challenges") != null && GameObject.Find("challenges").transform.childCount > 0);
		Ui.Tap(GameObject.Find("challenges").transform.GetChild(0).GetComponent<UIButton>());
		Assert.Equal("Maker", GameObject.Find("ValLabel_Challenger").GetComponent<SpriteText>().Text);
		Tap("playChallengeButton");
		Frames(3);
		AssertSetUpAsSaved(scene);
		Assert.Null(ChallengeEditUi.m_nextChallengePayload);
	}

	// ---- the rules of the file and of the timeline ----

	[Fact]
	public void EditorReadsASavedChallengeBackAndWritesItUnchanged()
	{
		// two emitters, the second with two spawns, so each emitter's block must hold only its own
		byte[] saved = Record(4, 15, 200, 90, 1, "Gunner", 3,
			"EmitterGizmoPrefab", 10f, 0f, 5f, 0f, 1, "Zombie", 20f, 3,
			"EmitterGizmoPrefab", -20f, 0f, 5f, 0f, 2, "Zombie", 5f, 1, "Zombie", 40f, 8,
			"VIP", -10f, 0f, 0f, 0f);
		File.WriteAllBytes(ChallengeFile, saved);
		OpenEditor();
		Assert.Equal("200", GameObject.Find("time2Button").GetComponent<UITextField>().Text);
		Assert.Equal(3, ChallengeEditUi.Instance.m_spawns.Count);
		Tap("saveButton");
		Assert.Equal(saved, File.ReadAllBytes(ChallengeFile));
		GameObject.Find("time1Button").GetComponent<UITextField>().Text = "";   // a cleared timer leaves the saved file as it was
		Tap("saveButton");
		Assert.Equal(saved, File.ReadAllBytes(ChallengeFile));
	}

	[Fact]
	public void LoadersRefuseAnOldVersionAndCountsTheBytesLeftCannotHold()
	{
		File.WriteAllBytes(ChallengeFile, Record(3, 15, 200, 90, 0, 0));
		OpenEditor();
		Assert.True(Logged("Challenge version out of date"));
		Assert.Equal("120", GameObject.Find("time2Button").GetComponent<UITextField>().Text);

		LoadingHelpers.LoadWithChallengePlay(ChallengeScene.Level, System.Convert.ToBase64String(Record(4, 15, 200, 90, 1000, "Gunner")));
		Frames(2);
		Assert.True(Logged("Challenge data is malformed"));
		Assert.Equal(200f, LevelSetup.theLevel.m_timeToSurvive);   // read before the bad count
		Assert.Equal(new[] { "Gunner" }, Level_UnitSelection.Instance.m_unitNames);   // the list from before stays

		Log.Clear();
		ChallengeEditUi.LoadPlay(new MemoryStream(Record(4, 15, 200, 90, 0, -1)));
		Assert.True(Logged("Challenge data is malformed"));
		Log.Clear();
		ChallengeEditUi.LoadPlay(new MemoryStream(Record(4, 15, 200, 90, 0, 1, "EmitterGizmoPrefab", 0f, 0f, 0f, 0f, 2, "Zombie", 5f, 1)));
		Assert.True(Logged("Challenge data is malformed"));
		Assert.Equal(0, Singleton<ScheduleCreeps>.Instance.Count);
	}

	[Fact]
	public void TimelineHoldsOneSpawnASecondAndDropsMoveOrRemoveThem()
	{
		OpenEditor();
		ChallengeEditUi ui = ChallengeEditUi.Instance;
		UIButton palette = GameObject.Find("paletteZombie").GetComponent<UIButton>();
		Drag(palette, TimelineX(12), TimelineY);
		Assert.Empty(ui.m_spawns);                 // no emitter picked yet

		Tap("addSpawnButton");
		TouchMap(Vector3.zero);
		Drag(palette, TimelineX(12.3f), TimelineY);
		Drag(palette, TimelineX(11.6f), TimelineY + 50);
		ChallengeTimelineSpawn spawn = Assert.Single(ui.m_spawns);    // the second replaced the first at 12 s
		Ui.Tap(spawn.transform.parent.GetComponent<UIButton>());
		Ui.Tap(GameObject.Find("number10").transform.Find("button").GetComponent<UIButton>());

		Drag(spawn.transform.parent.GetComponent<UIButton>(), TimelineX(-1.6f), TimelineY);
		ChallengeTimelineSpawn moved = Assert.Single(ui.m_spawns);
		Assert.Equal(new[] { 0f, 10f }, new[] { moved.m_time, moved.m_count });   // clamped at 0, count kept
		Frames(1);
		Assert.True(spawn == null);

		Drag(moved.transform.parent.GetComponent<UIButton>(), TimelineX(30), TimelineY + 100);
		Assert.Empty(ui.m_spawns);                 // dropped above the timeline
		Drag(palette, TimelineX(40), TimelineY);
		Drag(ui.m_spawns[0].transform.parent.GetComponent<UIButton>(), -100, 100);
		Drag(palette, -100, 100);
		Assert.Empty(ui.m_spawns);                 // the bin took the timeline spawn, not the palette's
		Frames(1);
		Assert.True(palette != null);
	}

	[Fact]
	public void ScrollingTimelineSlotTakesOneZombieGroupAndOnlyThenOpensTheCount()
	{
		OpenEditor();
		UIPanelManager popups = GameObject.Find("popupPanelManager").GetComponent<UIPanelManager>();
		GameObject slot = GameObject.Find("slot0");
		Tap("zombieButton");
		Assert.Null(popups.CurrentPanel);

		UIButton group = GameObject.Find("zombieGroup").GetComponent<UIButton>();
		Drag(group, 0, 300);
		Drag(group, 0, 300);
		Frames(1);
		Transform icon = slot.transform.Find("zombieIcon(Clone)");
		Assert.Equal("Zombie", icon.GetComponent<zombieIcon>().zombieType);
		Assert.Equal(3, slot.transform.childCount);   // count, button and one icon
		Assert.Equal("1", slot.GetComponent<timelineDropTarget>().targetNumber.Text);
		Tap("zombieButton");
		Assert.Equal("zombieNumberPanel", popups.CurrentPanel.name);
	}
}
