// Playing a level: its flow from countdown to results (J21), placing, moving, selling and upgrading units through the
// touch and mouse input (J22), and the navigation the infected walk by (J25).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class LevelTests : GameTest
{
	static readonly Vector3 Field = new Vector3(25, 0, 12);   // open ground in the nav mesh's P1

	static void Tap(Vector3 screen)
	{
		LevelScene.Touch(TouchPhase.Began, screen);
		LevelScene.Touch(TouchPhase.Ended, screen);
	}

	[Fact]
	public void TheLevelCountsDownEmitsItsWavesAndSurvivingWinsThenKillWorldShowsTheResults()
	{
		LevelScene scene = new LevelScene { TimeToInvasion = 2f, TimeToSurvive = 3f };
		scene.Waves.Add(new LevelScene.Wave { at = new Vector3(5, 0, 5), prefab = LevelScene.Zombie(speed: 1f), time = 0.5f, delay = 0.5f, count = 2 });
		scene.Load();

		EngineHost.Run(0.5f);
		Assert.False(scene.Level.InvasionStarted);
		Assert.Empty(LevelScene.All<InfectedZombie>());
		Assert.Equal("0:01", scene.Hud.m_HUDCountdownTime.Text);

		EngineHost.Run(2.6f);                                      // invasion at 2 s, the wave at 2.5 s and 3 s
		Assert.True(scene.Level.InvasionStarted);
		List<InfectedZombie> zombies = LevelScene.All<InfectedZombie>();
		Assert.Equal(2, zombies.Count);
		Assert.All(zombies, z => Assert.Same(scene.Emitters[0], z.GetComponent<NavFollower>().Emitter));
		Assert.NotNull(GameObject.Find("radar blip(Clone)"));
		Assert.Equal(2, scene.Level.m_TotalInfected);

		EngineHost.Run(2.5f);                                      // the clock runs out at 5 s
		Assert.True(scene.Level.GameWon && scene.Level.GameOver);
		Assert.Equal(250, scene.Level.m_levelExpGained);
		Assert.Single(LevelScene.All<AttackHeli>());                          // a helicopter comes in over the emitter
		Assert.False(scene.ResultsLoaded);

		EngineHost.Run(1.5f);                                      // the summary a second later
		Assert.True(scene.ResultsLoaded);
		Assert.Null(GameObject.Find("_Environment"));
		Assert.All(LevelScene.All<InfectedZombie>(), z => Assert.False(z.enabled));
	}

	[Fact]
	public void ZombiesWalkTheirPathsToTheVipAndItsDeathLosesTheLevel()
	{
		LevelScene scene = new LevelScene { TimeToInvasion = 0.5f, VipHealth = 30f };
		scene.Waves.Add(new LevelScene.Wave { at = new Vector3(5, 0, 5), prefab = LevelScene.Zombie(dps: 10f), time = 0.1f, delay = 0.3f, count = 2 });
		scene.Load();
		HumanVIP vip = scene.Vips[0];
		Assert.Equal(30f, vip.m_currHealth);

		RunUntil(() => vip.m_currHealth < 30f);
		InfectedZombie biter = LevelScene.All<InfectedZombie>().Find(z => z.m_attackingHuman == vip);
		Assert.True(biter.m_follower.m_bPause);                    // stopped on a claimed attack spot beside the VIP
		Assert.InRange((biter.transform.position - vip.transform.position).magnitude, 1f, 2f);
		Assert.Contains(biter.gameObject, vip.GetComponent<NavTarget>().GetSurroundingAttackers());

		RunUntil(() => scene.Level.GameOver);
		Assert.False(scene.Level.GameWon);
		Assert.True(vip == null);
		RunUntil(() => scene.ResultsLoaded);
	}

	[Fact]
	public void DraggingAUnitOutOfItsButtonPlacesItAndChargesItsCostSellingRefundsIt()
	{
		LevelScene scene = new LevelScene { StartingCash = 300 };
		scene.HumanTypes.Add(LevelScene.Gunner(cost: 100));
		scene.Load();
		Assert.Equal(300, scene.Placement.Funds);
		Assert.Equal("100", scene.UnitButtons[0].Text);

		scene.DragOut(0, Field);
		HumanBase gunner = LevelScene.All<HumanBase>().Find(h => h.name == "A Gunner");
		Assert.True(gunner.m_bPlacementCommitted && gunner.enabled);
		Assert.Equal(0f, (Field + new Vector3(0, 0, 3) - gunner.transform.position).magnitude, 3);   // held a little ahead of the finger
		Assert.Equal(200, scene.Placement.Funds);
		Assert.Equal("200", scene.Placement.m_HUDFunds.Text);
		Assert.Equal(1, scene.Level.m_TotalHumans);

		// before the invasion a placed unit is picked up and moved, then sold for all it cost
		Vector3 at = scene.ScreenOf(gunner.transform.position);
		LevelScene.Touch(TouchPhase.Began, at);
		LevelScene.Touch(TouchPhase.Moved, at + new Vector3(30, 0, 0), 2);
		LevelScene.Touch(TouchPhase.Ended, at + new Vector3(30, 0, 0));
		Assert.True(gunner.transform.position.x > Field.x + 3f);
		Assert.Equal(HumanPlacement.PlacementMode.Selected, scene.Placement.Mode);
		Ui.Tap(scene.SellButton);
		Frames(1);
		Assert.True(gunner == null);
		Assert.Equal(300, scene.Placement.Funds);
	}

	[Fact]
	public void APlacementOffTheNavMeshOrUnderTheUiIsRefusedAndCostsNothing()
	{
		LevelScene scene = new LevelScene { StartingCash = 300 };
		scene.HumanTypes.Add(LevelScene.Gunner(cost: 100));
		scene.Load();

		scene.DragOut(0, new Vector3(5, 0, 32));                  // in the L's missing square
		LevelScene.Touch(TouchPhase.Began, scene.ButtonScreen);               // let go over the unit panel
		scene.UnitButtons[0].OnInput(new POINTER_INFO { evt = POINTER_INFO.INPUT_EVENT.PRESS });
		LevelScene.Touch(TouchPhase.Moved, scene.ButtonScreen + new Vector3(5, 5, 0), 3);
		Assert.Equal(HumanBase.SelectState.Invalid, scene.Placement.GetSelectedUnit().m_bSelected);
		LevelScene.Touch(TouchPhase.Ended, scene.ButtonScreen);
		Frames(1);

		Assert.Empty(LevelScene.All<HumanBase>().FindAll(h => !(h is HumanVIP)));
		Assert.Equal(300, scene.Placement.Funds);
	}

	[Fact]
	public void UpgradingChargesItsCostAndSellingAfterTheInvasionGivesPartOfWhatWasSpent()
	{
		LevelScene scene = new LevelScene { StartingCash = 300, TimeToInvasion = 0.2f };
		GameObject gunnerType = LevelScene.Gunner(cost: 100);
		scene.HumanTypes.Add(gunnerType);
		scene.Placed.Add(new KeyValuePair<GameObject, Vector3>(gunnerType, Field));
		scene.Load();
		HumanBase gunner = scene.Units[0];
		EngineHost.Run(0.5f);
		Assert.True(scene.Level.InvasionStarted && gunner.m_bPlacementCommitted);

		Tap(scene.ScreenOf(Field));
		Assert.Same(gunner, scene.Placement.GetSelectedUnit());
		Assert.Equal(0f, (Field - gunner.transform.position).magnitude, 3);   // no moving once the infected come
		Assert.Equal("60", scene.UpgradeButton.Text);
		Ui.Tap(scene.UpgradeButton);
		Assert.Equal(240, scene.Placement.Funds);
		Assert.True(gunner.IsUpgrading);
		EngineHost.Run(1.2f);
		Assert.Equal(1, gunner.UpgradeLevel);
		Assert.Equal(20f, gunner.GetComponent<HumanFirearm>().m_damageDealt);
		Assert.Equal(150f, gunner.m_Health);
		Assert.Equal(1, scene.Level.m_TotalHumansUpgraded);

		Tap(scene.ScreenOf(new Vector3(35, 0, 10)));              // a tap on open ground lets go of it, one on it takes it again
		Tap(scene.ScreenOf(Field));
		Assert.Equal("+71", scene.SellButton.Text);  // half the cost, 35% of the upgrade
		Ui.Tap(scene.SellButton);
		Assert.Equal(311, scene.Placement.Funds);
	}

	[Fact]
	public void ABlockadeIsTurnedBeforeItIsSetDownThenRepairedAndSetOnFire()
	{
		LevelScene scene = new LevelScene { StartingCash = 300, TimeToInvasion = 3f };
		scene.HumanTypes.Add(LevelScene.Blockade(cost: 80));
		scene.Load();

		scene.DragOut(0, new Vector3(30, 0, 10));
		HumanBlockade blockade = (HumanBlockade)scene.Placement.GetSelectedUnit();
		Assert.Equal(300, scene.Placement.Funds);                  // a blockade waits to be turned before it is set down
		Vector3 at = blockade.transform.position;
		LevelScene.Touch(TouchPhase.Began, scene.ScreenOf(at + new Vector3(8, 0, 0)));   // inside the ring: turning
		Assert.Equal(HumanPlacement.PlacementMode.Rotating, scene.Placement.Mode);
		LevelScene.Touch(TouchPhase.Moved, scene.ScreenOf(at + new Vector3(0, 0, 8)), 2);
		LevelScene.Touch(TouchPhase.Ended, scene.ScreenOf(at + new Vector3(0, 0, 8)));
		Assert.Equal(0f, (blockade.transform.forward - new Vector3(-1, 0, 0)).magnitude, 3);
		Tap(scene.ScreenOf(new Vector3(5, 0, 5)));                 // outside the ring: set down
		Assert.True(blockade.m_bPlacementCommitted);
		Assert.Equal(220, scene.Placement.Funds);

		EngineHost.Run(3f);
		blockade.TakeDamage(100f, null);
		Tap(scene.ScreenOf(at));
		Frames(1);
		Assert.Equal("50", scene.RepairButton.Text);               // what is missing of its repair cost
		Ui.Tap(scene.RepairButton);
		Assert.Equal(170, scene.Placement.Funds);
		EngineHost.Run(1f);
		Assert.Equal(200f, blockade.m_currHealth);

		Tap(scene.ScreenOf(new Vector3(5, 0, 5)));
		Tap(scene.ScreenOf(at));
		Ui.Tap(scene.LightButton);
		Assert.True(blockade.IsBlockadeOnFire);
		EngineHost.Run(1f);
		Assert.InRange(blockade.m_currHealth, 197.5f, 198.5f);     // burning itself at 2 a second
	}

	[Fact]
	public void OnAComputerAKeyMakesAUnitAndAClickSetsItDown()
	{
		LevelScene scene = new LevelScene { StartingCash = 300 };
		scene.HumanTypes.Add(LevelScene.Gunner(cost: 100));
		// a scene's own input object names its level, or it goes when the level loads
		scene.BuildMissionExtras = () => new GameObject("Mouse input").AddComponent<GameInput_Puter>().m_levelCreated = LevelScene.Mission;
		scene.Load();

		Input.SetButton("Create1", true);
		Frames(1);
		Input.SetButton("Create1", false);
		Input.SetMouse(scene.ScreenOf(Field));
		Frames(2);
		Input.SetButton("Select", true);
		Frames(1);
		Input.SetButton("Select", false);
		Frames(1);

		HumanBase gunner = LevelScene.All<HumanBase>().Find(h => h.name == "A Gunner");
		Assert.True(gunner.m_bPlacementCommitted);
		Assert.Equal(0f, (Field + new Vector3(0, 0, 3) - gunner.transform.position).magnitude, 3);
		Assert.Equal(200, scene.Placement.Funds);
	}

	[Fact]
	public void TheNavMeshAnswersPointQueriesAndPathsTurnAtItsCorners()
	{
		NavMesh nav = new LevelScene().Load().Nav;
		Assert.Equal(new[] { 0, 1, 2, -1, -1 }, new[] { new Vector3(10, 0, 10), new Vector3(30, 0, 10), new Vector3(30, 0, 30), new Vector3(10, 0, 30), new Vector3(50, 0, 10) }.Select(p => nav.FindMeshPoly(p)));
		NavMesh.MeshEdge first = nav.m_meshEdges[nav.FindMoveFrom(0, 2)];
		Assert.Equal(new[] { 0, 1 }, new[] { first.m_fromPoly, first.m_toPoly });
		Assert.Equal(new Vector3(40, 0, 10), nav.ClosestOnMesh(new Vector3(45, 0, 10)));
		Assert.True(nav.LosIntersect(new Vector3(10, 0, 15), new Vector3(25, 0, 35)));   // across the missing square
		Assert.False(nav.LosIntersect(new Vector3(5, 0, 10), new Vector3(35, 0, 15)));

		NavPath path = new NavPath();
		path.Prep(nav, new Vector3(10, 0, 10));
		path.SetDest(new Vector3(30, 0, 35));
		Assert.Equal(2, path.m_destPolyIdx);
		Vector3 dir = path.GetDir(new Vector3(10, 0, 10));             // for the corner, not straight at the VIP
		Assert.Equal(0.707f, dir.x, 2);
		Assert.Equal(0.707f, dir.z, 2);
		path = new NavPath();
		path.Prep(nav, new Vector3(30, 0, 10));
		path.SetDest(new Vector3(30, 0, 35));
		Assert.Equal(1f, path.GetDir(new Vector3(30, 0, 10)).z, 2);    // in sight: straight
		Assert.False(path.PathComplete(new Vector3(30, 0, 10), 0.5f));
		Assert.True(path.PathComplete(new Vector3(30, 0, 34.8f), 0.5f));

		GameObject moved = new GameObject("moved nav");                 // the same mesh, set 100 along x
		moved.transform.position = new Vector3(100, 0, 0);
		NavMesh far = moved.AddComponent<NavMesh>();
		LevelScene.FillNavMesh(far);
		Frames(1);
		Assert.Equal(new Vector3(140, 0, 10), far.ClosestOnMesh(new Vector3(145, 0, 10)));
		GameObject box = new GameObject("box");
		box.transform.position = new Vector3(110, 0, 10);
		BoxCollider boxCollider = box.AddComponent<BoxCollider>();
		Assert.True(far.ColliderInside(boxCollider));
		box.transform.position = new Vector3(100.2f, 0, 10);            // over the wall at the mesh's edge
		Assert.False(far.ColliderInside(boxCollider));
	}

	[Fact]
	public void FollowersSlideAlongABlockadeKeepApartAndReachTheirGoal()
	{
		LevelScene scene = new LevelScene { VipSpots = new List<Vector3>() };
		scene.Placed.Add(new KeyValuePair<GameObject, Vector3>(LevelScene.Blockade(), new Vector3(25, 0, 28)));  // x 22..28, z 27.5..28.5
		scene.Load();
		GameObject goal = new GameObject("goal");
		goal.transform.position = new Vector3(30, 0, 35);
		GameObject walkerType = LevelScene.Walker("walker", 6f, 10, null);
		List<NavFollower> walkers = new List<NavFollower>();
		foreach (Vector3 start in new[] { new Vector3(5, 0, 5), new Vector3(5, 0, 6) })
		{
			NavFollower w = LevelScene.Spawn<NavFollower>(walkerType, start);
			w.PrepNav(scene.Nav);
			w.Seek(new NavTargetQuery { Target = goal });
			walkers.Add(w);
		}
		Frames(2);
		Assert.Same(walkers[1].gameObject, walkers[0].NearestFollower);     // neighbours through their deflector areas

		bool slid = false;
		for (int i = 0; i < 300; i++)
		{
			Frames(1);
			Vector3 p = walkers[0].transform.position;
			slid |= walkers[0].Obstruction == scene.Units[0].gameObject;
			Vector2 out_ = new Vector2(Mathf.Max(Mathf.Abs(p.x - 25f) - 3f, 0f), Mathf.Max(Mathf.Abs(p.z - 28f) - 0.5f, 0f));
			Assert.True(out_.magnitude > 0.45f, "walked into the blockade at " + p);   // its circle stays out
		}
		Assert.True(slid);
		foreach (NavFollower w in walkers)
			Assert.InRange((w.transform.position - goal.transform.position).magnitude, 0f, 1.5f);
		Assert.True((walkers[0].transform.position - walkers[1].transform.position).magnitude > 0.9f);
	}

	[Fact]
	public void TheGridTheTreeAndTheOverlapDatabaseFindWhatTheyHold()
	{
		HGrid2D<string> grid = new HGrid2D<string>(Vector2.zero, 4f);
		Region<string> small = new Region<string>(new Bounds2D(new Vector2(1, 1), new Vector2(2, 2)), "small");
		Region<string> big = new Region<string>(new Bounds2D(new Vector2(20, 0), new Vector2(30, 10)), "big");
		Region<string> far = new Region<string>(new Bounds2D(new Vector2(-50, -50), new Vector2(1, 1)), "far");
		Assert.Equal(new[] { 0, 3, 0 }, new[] { grid.Add(small), grid.Add(big), grid.Add(far) });   // filed by size
		List<Region<string>> found = new List<Region<string>>();
		grid.Find(found, new Vector2(6, 1));                        // big's edge, a cell away from its middle
		Assert.Contains(big, found);
		Assert.DoesNotContain(far, found);
		grid.Remove(small);
		found.Clear();
		grid.Find(found, new Vector2(1.5f, 0.5f));
		Assert.DoesNotContain(small, found);

		List<Region<int>> cells = new List<Region<int>>();
		for (int i = 0; i < 16; i++) cells.Add(new Region<int>(new Bounds2D(new Vector2(i % 4 * 10 + 5, i / 4 * 10 + 5), new Vector2(10, 10)), i));
		KDTree2D<int> tree = new KDTree2D<int>();
		tree.Create(cells);
		List<Region<int>> hits = new List<Region<int>>();
		tree.Find(hits, new Vector2(32, 17));
		Assert.Contains(cells[7], hits);
		Assert.True(hits.Count < 16);

		GameObject[] spots = { new GameObject("a"), new GameObject("b"), new GameObject("c") };
		spots[1].transform.position = new Vector3(3, 0, 0);
		spots[2].transform.position = new Vector3(20, 0, 20);
		OverlapDatabase<NavTarget.Marker> db = new OverlapDatabase<NavTarget.Marker>(Vector2.zero, 4f);
		List<NavTarget.Marker> markers = new List<NavTarget.Marker>();
		List<OverlapDatabase<NavTarget.Marker>.Token> tokens = new List<OverlapDatabase<NavTarget.Marker>.Token>();
		foreach (GameObject spot in spots)
		{
			markers.Add(new NavTarget.Marker(spot.AddComponent<NavTarget>(), 2f));
			tokens.Add(db.Add(markers[markers.Count - 1], new Vector2(spot.transform.position.x, spot.transform.position.z), 0));
		}
		Frames(3);
		db.UpdateOverlaps();
		Assert.Equal(new[] { markers[1] }, tokens[0].Overlaps.Keys);
		Assert.Equal(new[] { markers[0] }, tokens[1].Overlaps.Keys);
		List<NavTarget.Marker> near = new List<NavTarget.Marker>();
		db.Find(near, new Vector2(1, 0));
		Assert.Equal(2, near.Count);
		db.Move(tokens[1], new Vector2(30, 0));
		db.Remove(tokens[2]);
		Frames(2);
		db.UpdateOverlaps();
		Assert.Empty(tokens[0].Overlaps);
		near.Clear();
		db.Find(near, new Vector2(20, 20));
		Assert.Empty(near);
	}
}
