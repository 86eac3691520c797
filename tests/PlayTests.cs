// Playing a level (J26 to J31): powers, HUD, pause, results, survival and tutorials through the game's own classes.
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class PlayTests : GameTest
{
	public override void Dispose()
	{
		while (PauseHandler.bIsPaused) PauseHandler.UnpauseGameNoMenu();   // the pause count is the game's static
		base.Dispose();
	}

	static PlayScene Level(params Power_Base[] powers)
	{
		PlayScene play = new PlayScene();
		play.Scene.TimeToSurvive = 600f;
		play.Instabuys(powers);
		return play;
	}

	[Fact]
	public void LevelOffersAPowerFreeThreeTimesThenItCosts()
	{
		Power_HealAll heal = PlayScene.Power<Power_HealAll>("Heal All", 2, p => { p.m_offersPerLevel = 9; p.m_healFX = LevelScene.Prefab("heal fx", go => { }); });
		PlayScene play = Level(heal);
		play.Scene.Load();
		PlayerUser.Instance.SetCurrency(1000, 0);
		HumanVIP vip = play.Scene.Vips[0];
		vip.m_currHealth = 20f;
		Ui.Tap(play.Scene.Hud.m_HUDCountdownButton);

		UIPanelManager msgs = play.Scene.Hud.m_InGameMsgPanelObj.GetComponent<UIPanelManager>();
		for (int use = 1; use <= 4; use++)
		{
			RunUntil(() => msgs.CurrentPanel == play.Offer.m_myPanel, 5f, 0.25f);
			play.Offer.gameObject.SendMessage("OnPanelEnable");      // as the panel does when it comes in
			Assert.Equal(use <= 3 ? "FREE!" : "100", play.Offer.m_instabuyCost.Text);
			Ui.Tap(play.BuyButton);
			Assert.Null(play.Scene.Level.m_currInstabuy);
			Assert.Equal(use <= 3 ? 1000 : 900, PlayerUser.Instance.PlayerData["zollars"].AsInt());
			if (use == 1) Assert.Equal(20f + vip.m_Health * 0.5f, vip.m_currHealth);    // healed by half its full health
			Frames(2);
			Assert.Null(msgs.CurrentPanel);
		}
	}

	// Waits for the level's offer of its power and buys it on the offer panel.
	static void BuyOffered(PlayScene play)
	{
		UIPanelManager msgs = play.Scene.Hud.m_InGameMsgPanelObj.GetComponent<UIPanelManager>();
		RunUntil(() => msgs.CurrentPanel == play.Offer.m_myPanel, 5f, 0.25f);
		Ui.Tap(play.BuyButton);
		Frames(2);
	}

	// A finger down, dragging and up at a point of the ground, as the touch screen gives it.
	static void Place(PlayScene play, Vector3 world)
	{
		foreach (TouchPhase phase in new[] { TouchPhase.Began, TouchPhase.Moved, TouchPhase.Ended })
			LevelScene.Touch(phase, play.Scene.ScreenOf(world));
	}

	[Fact]
	public void ArtilleryExplodesWherePlaced()
	{
		Power_Artillery artillery = PlayScene.Power<Power_Artillery>("Artillery", 0, p =>
		{
			p.gameObject.AddComponent<LineRenderer>();
			p.m_bombardmentDelay = 1f; p.m_damage = 100f; p.m_radius = 5f;
			p.m_shellFX = LevelScene.Prefab("shell", go => { });
		});
		PlayScene play = Level(artillery);
		play.Scene.Load();
		InfectedBase near = LevelScene.Spawn<InfectedBase>(LevelScene.Zombie(speed: 0f), new Vector3(10, 0, 10));
		InfectedBase far = LevelScene.Spawn<InfectedBase>(LevelScene.Zombie(speed: 0f), new Vector3(10, 0, 20));
		Ui.Tap(play.Scene.Hud.m_HUDCountdownButton);
		BuyOffered(play);
		Place(play, new Vector3(10, 0, 7));                   // the marker sits a little ahead of the finger
		Power_PlacementProxy proxy = (Power_PlacementProxy)Object.FindObjectOfType(typeof(Power_PlacementProxy));
		Assert.True((proxy.transform.position - new Vector3(10, 0, 10)).magnitude < 0.01f);
		Frames(20);
		Assert.Equal(20f, near.m_currHealth);                  // the shell is still on its way
		Frames(20);
		Assert.True(near.m_currHealth <= 0f);
		Assert.Equal(20f, far.m_currHealth);
		Assert.True(proxy == null && Object.FindObjectOfType(typeof(Power_Artillery)) == null);
	}

	[Fact]
	public void BaconBeaconLuresTheInfected()
	{
		Power_BaconBeacon beacon = PlayScene.Power<Power_BaconBeacon>("Beacon", 1, p => p.m_beaconTime = 6f);
		PlayScene play = Level(beacon);
		play.Scene.Waves.Add(new LevelScene.Wave { at = new Vector3(15, 0, 5), prefab = LevelScene.Zombie(speed: 2f), time = 14f });
		play.Scene.Load();
		Ui.Tap(play.Scene.Hud.m_HUDCountdownButton);
		BuyOffered(play);
		Place(play, new Vector3(5, 0, 2));
		Power_PlacementProxy proxy = (Power_PlacementProxy)Object.FindObjectOfType(typeof(Power_PlacementProxy));
		Assert.Same(proxy.gameObject, play.Scene.Emitters[0].CurrTarget);
		Frames(120);
		GameObject zombie = GameObject.FindGameObjectsWithTag("Infected")[0];
		Assert.True((zombie.transform.position - proxy.transform.position).magnitude < 5f);   // walked to the beacon, not the VIP
		Frames(60);
		Assert.True(proxy == null);
	}

	[Fact]
	public void RallyPointMovesTheVIPs()
	{
		Power_Rallypoint rally = PlayScene.Power<Power_Rallypoint>("Rally", 3, p =>
		{
			p.m_speed = 6f; p.m_speedMod = 1f; p.m_nearness = 0.6f; p.m_completionDistance = 1f; p.m_averageDirFactor = 0.5f; p.m_maxFacingDelta = 10f;
		});
		PlayScene play = Level(rally);
		play.Scene.Load();
		Ui.Tap(play.Scene.Hud.m_HUDCountdownButton);
		BuyOffered(play);
		Place(play, new Vector3(20, 0, 12));
		HumanVIP vip = play.Scene.Vips[0];
		Assert.NotNull(vip.GetComponent<NavFollower>());
		Frames(150);
		Assert.True((vip.transform.position - new Vector3(20, 0, 15)).magnitude < 2f);
		Assert.Null(vip.GetComponent<NavFollower>());
		Assert.True(Object.FindObjectOfType(typeof(Power_PlacementProxy)) == null && Object.FindObjectOfType(typeof(Power_Rallypoint)) == null);
	}

	[Fact]
	public void ChopperFliesAndKills()
	{
		Power_Chopper chopper = PlayScene.Power<Power_Chopper>("Chopper", 4, p => p.m_heliDeploymentTime = 20f);
		PlayScene play = Level(chopper);
		play.Scene.Waves.Add(new LevelScene.Wave { at = new Vector3(30, 0, 30), prefab = LevelScene.Zombie(), time = 999f });
		HeliPad pad = null;
		play.Scene.BuildMissionExtras += () =>
		{
			pad = new GameObject("Helipad").AddComponent<HeliPad>();
			pad.transform.position = new Vector3(5, 0, 5);
			pad.m_heliPrefab = play.Scene.Level.m_heliPrefab;
			pad.m_heliPrefab.GetComponent<AttackHeli>().m_maxSpeed = 8f;    // turns within the small town
		};
		play.Scene.Load();
		List<InfectedBase> infected = new List<InfectedBase>();
		for (int i = 0; i < 3; i++)
			infected.Add(LevelScene.Spawn<InfectedBase>(LevelScene.Zombie(speed: 0f, dps: 0f), new Vector3(28 + i * 2, 0, 32)));
		Ui.Tap(play.Scene.Hud.m_HUDCountdownButton);
		BuyOffered(play);
		Assert.True(pad.IsHeliActive);
		Frames(180);
		Assert.All(infected, z => Assert.True(z == null || z.m_currHealth <= 0f));
	}

	[Fact]
	public void ScorchedEarthBurnsTheInfected()
	{
		Power_ScorchedEarth scorch = PlayScene.Power<Power_ScorchedEarth>("Scorch", 5, p =>
		{
			p.m_numFires = 1; p.m_burnTime = 2f;
			FireComponent fire = p.gameObject.AddComponent<FireComponent>();
			fire.m_radius = 3f; fire.m_damagePerSecond = 5f;
			fire.m_litUnitDefaultFX = LevelScene.Prefab("flames", go => { });
			fire.m_burningFX = LevelScene.Prefab("burning", go => go.AddComponent<ParticleEmitter>());
		});
		PlayScene play = Level(scorch);
		play.Scene.Load();
		InfectedBase zombie = LevelScene.Spawn<InfectedBase>(LevelScene.Zombie(health: 100f, speed: 0f), new Vector3(10, 0, 10));
		Ui.Tap(play.Scene.Hud.m_HUDCountdownButton);
		BuyOffered(play);
		Power_ScorchedEarth fireAt = (Power_ScorchedEarth)Object.FindObjectOfType(typeof(Power_ScorchedEarth));
		Assert.Equal(zombie.transform.position, fireAt.transform.position);
		Frames(30);
		Assert.NotNull(zombie.IsOnFire);
		Assert.True(zombie.m_currHealth < 100f);
		Frames(60);
		Assert.False(fireAt.enabled);                          // burnt out
	}

	[Fact]
	public void SlowTimeSlowsAndRestores()
	{
		Power_SlowTime slow = PlayScene.Power<Power_SlowTime>("Slow", 6, p => { p.m_timeScale = 0.25f; p.m_duration = 1f; p.m_timeLerpFactor = 15f; });
		PlayScene play = Level(slow);
		play.Scene.Load();
		Ui.Tap(play.Scene.Hud.m_HUDCountdownButton);
		BuyOffered(play);
		Frames(10);
		Assert.Equal(0.25f, Time.timeScale);
		Frames(150);
		Assert.Equal(1f, Time.timeScale);
		Assert.True(Object.FindObjectOfType(typeof(Power_SlowTime)) == null);
	}

	[Fact]
	public void UpgradeBoostUpgradesAndReverts()
	{
		Power_UpgradeBoost boost = PlayScene.Power<Power_UpgradeBoost>("Boost", 7, p => { p.m_duration = 2f; p.m_upgradeFX = LevelScene.Prefab("fx", go => { }); });
		PlayScene play = Level(boost);
		play.Scene.Placed.Add(new KeyValuePair<GameObject, Vector3>(LevelScene.Human<HumanBase>("Guard", 50, 100f,
			(go, h) => h.m_upgradeCostsTime = new[] { new HumanBase.UpgradeCostsTime(60, 1f) }), new Vector3(10, 0, 10)));
		play.Scene.Load();
		HumanBase guard = play.Scene.Units[0];
		Ui.Tap(play.Scene.Hud.m_HUDCountdownButton);
		BuyOffered(play);
		Assert.Equal(1, guard.UpgradeLevel);
		Frames(70);
		Assert.Equal(0, guard.UpgradeLevel);
	}

	[Fact]
	public void HudShowsTheLevelAndItsReadyButtonStartsTheInvasion()
	{
		PlayScene play = Level().VipPanel(2);
		play.Scene.TimeToSurvive = 60f;
		play.Scene.Placed.Add(new KeyValuePair<GameObject, Vector3>(LevelScene.Human<HumanBase>("Guard", 50, 100f,
			(go, h) => h.m_healthBarPrefab = PlayScene.HealthBar()), new Vector3(10, 0, 10)));
		play.Scene.Waves.Add(new LevelScene.Wave { at = new Vector3(5, 0, 5), prefab = LevelScene.Zombie(speed: 0f), time = 1f });
		play.Scene.Load();
		Frames(3);
		HumanBase guard = play.Scene.Units[0];
		HumanVIP vip = play.Scene.Vips[0];
		int icons = 0;                                                                              // overhead icons, one a unit
		for (int i = 0; i < play.Scene.Hud.transform.childCount; i++)
			if (play.Scene.Hud.transform.GetChild(i).Find("overhead(Clone)") != null) icons++;
		Assert.Equal(2, icons);
		Assert.Same(play.VipButtons[0].transform, vip.m_civilianID.m_IconSprite.transform.parent); // the VIP's face on its button
		Assert.False(play.VipButtons[1].gameObject.active);                                         // no second VIP
		Assert.Equal("0:04", play.Scene.Hud.m_HUDCountdownTime.Text);

		Ui.Tap(play.Scene.Hud.m_HUDCountdownButton);
		Frames(40);
		Assert.True(play.Scene.Level.InvasionStarted);
		Assert.False(play.Scene.Hud.m_HUDCountdownButton.gameObject.active);
		Assert.Equal("0:58", play.Scene.Hud.m_HUDCountdownTime.Text);
		Assert.NotNull(play.Scene.Hud.transform.Find("radar blip(Clone)"));                       // the first creep of a wave

		vip.TakeDamage(10f, null);
		Frames(1);
		Assert.True(play.VipButtons[0].transform.Find("VIPStatusIcon").GetComponent<PackedSprite>().IsPlayingAnim("attacked"));
		guard.TakeDamage(50f, null);
		Frames(3);
		HUDHealthBar bar = (HUDHealthBar)Object.FindObjectOfType(typeof(HUDHealthBar));
		Assert.Same(guard, bar.m_unit);
		Assert.Equal(0.5f, bar.m_healthBar.Value);

		Ui.Tap(play.VipButtons[0].GetComponent<UIButton>());                                  // the camera goes to the VIP
		Assert.Equal(new Vector3(vip.transform.position.x, 30f, vip.transform.position.z), play.Scene.Cam.GetComponent<SkyCam>().TargetPosition);

		play.Scene.Hud.DisplayMessage("Hold on", 1f);
		Assert.Equal("Hold on", play.Scene.Hud.m_HUDMPDisconnected.Text);
		Assert.True(play.Scene.Hud.m_HUDMPDisconnected.gameObject.active);
		Frames(40);
		Assert.False(play.Scene.Hud.m_HUDMPDisconnected.gameObject.active);
	}

	[Fact]
	public void PauseStopsTheLevelAndResumeGoesOn()
	{
		PlayScene play = Level();
		play.Scene.PauseMenu().Load();
		Ui.Tap(play.Scene.Hud.m_HUDCountdownButton);
		Frames(2);
		Ui.Tap(play.Scene.PauseButton);
		float timer = play.Scene.Level.m_LevelTimer;
		Frames(10);
		Assert.True(PauseHandler.bIsPaused);
		Assert.Equal(0f, Time.timeScale);
		Assert.Same(play.Scene.Pause.m_pausePanel, play.Scene.Pause.m_panelMgr.CurrentPanel);
		Assert.Equal(timer, play.Scene.Level.m_LevelTimer);

		Ui.Tap(play.Scene.PauseButtons[0]);                       // resume
		Frames(10);
		Assert.False(PauseHandler.bIsPaused);
		Assert.Equal(1f, Time.timeScale);
		Assert.Null(play.Scene.Pause.m_panelMgr.CurrentPanel);
		Assert.True(play.Scene.Level.m_LevelTimer < timer);

		Input.SetKey(KeyCode.Escape, true); Frames(1); Input.SetKey(KeyCode.Escape, false); Frames(1);   // the back key pauses
		Assert.True(PauseHandler.bIsPaused);
		Ui.Tap(play.Scene.PauseButtons[3]);                       // quit
		Assert.False(PauseHandler.bIsPaused);
		Assert.True(EngineHost.QuitRequested);
	}

	[Fact]
	public void PauseMenuRestartsTheMissionOrGoesBackToTheMenu()
	{
		PlayScene play = Level().Campaign();
		play.Scene.PauseMenu().Load();
		LevelSetup first = play.Scene.Level;
		Ui.Tap(play.Scene.Hud.m_HUDCountdownButton);
		Ui.Tap(play.Scene.PauseButton);
		Ui.Tap(play.Scene.PauseButtons[1]);                       // restart
		RunUntil(() => first == null && LevelSetup.theLevel != null && Application.loadedLevelName == LevelScene.Mission);
		Frames(2);
		Assert.False(LevelSetup.theLevel.InvasionStarted);
		Assert.Equal(1f, Time.timeScale);

		Ui.Tap(play.Scene.PauseButton);
		Ui.Tap(play.Scene.PauseButtons[2]);                       // back to the menu
		RunUntil(() => Application.loadedLevelName == "MainMenu");
		Assert.False(PauseHandler.bIsPaused);
	}

	// A short mission with its results scene; the one unit type costs zollars and unlocks at level 2.
	static PlayScene Mission()
	{
		PlayScene play = Level().Campaign().ResultsScene();
		play.Scene.TimeToSurvive = 2f;
		play.Scene.TimeToSummary = 0.5f;
		play.Scene.HumanTypes.Add(LevelScene.Gunner());
		play.Scene.BuildMissionExtras += () =>
		{
			InfectedObjectCatalogue.UnitInfo gunner = SingletonResource<InfectedObjectCatalogue>.Instance.m_units[0];
			gunner.unlockedAtLevel = 2;
			gunner.costZollars = 200;
		};
		return play;
	}

	[Fact]
	public void WonMissionPaysExpLevelsUpAndOffersTheUnlockedUnit()
	{
		PlayScene play = Mission();
		play.Scene.Load();
		int zollars = PlayerUser.Instance.PlayerData["zollars"].AsInt();
		GlobalSettings.Instance.SetValue("NewGoalUnlocks", "FirstBlood");   // as the goal left it when it unlocked
		Ui.Tap(play.Scene.Hud.m_HUDCountdownButton);
		RunUntil(() => play.ResultsFsm != null && play.ResultsFsm.Fsm.m_sentEvents.Contains("POST_VIPS_NEXT"));
		Frames(2);
		EvvolorNode pd = PlayerUser.Instance.PlayerData;
		Assert.Equal("Winner", play.Results.m_panels.CurrentPanel.name);
		Assert.Equal(zollars + 50 + 500, pd["zollars"].AsInt());    // a tenth of the funds left, and the saved VIP's worth
		Assert.Equal(2, pd["level"].AsInt());
		Assert.Equal(250, pd["exp"].AsInt());
		Assert.Equal("+250", play.Results.m_gainedExp.Text);
		Assert.True(UISinglePlayerMission.GetCurrentMission().IsMissionCompleted());
		Assert.True(play.ResultsFsm.Fsm.GetFsmBool("bUnlockedStuff").Value);
		UIBuyItem offer = System.Array.Find((UIBuyItem[])Object.FindObjectsOfType(typeof(UIBuyItem)), b => b.transform.parent == null);
		Assert.Same(play.Scene.HumanTypes[0].GetComponent<HumanBase>(), offer.GetItem());

		play.Results.StartExpBarUpdate();                        // as the results' state machine goes on
		Frames(60);
		Assert.Equal("2", play.Results.m_currLevel.Text);
		play.Results.EnableGoalsStuff();
		Assert.Equal(1, play.Results.m_goalList.Count);
		play.Results.OnShowButtons();
		Assert.True(play.Results.m_missionButtons.active);
		play.Results.OnNextLevel();                              // the next mission, through its inventory
		Assert.Equal("Town_2", UISinglePlayerMission.GetCurrentMission().name);
		Assert.Equal("Town_2", NextMissionInventory.ms_nextMissionId.m_sceneName);
		RunUntil(() => Application.loadedLevelName == "NextMissionInventory");
	}

	[Fact]
	public void LostMissionSuggestsTheUnitThatBeatsItsInfected()
	{
		PlayScene play = Mission();
		play.Scene.TimeToSurvive = 60f;
		GameObject zombie = LevelScene.Zombie(dps: 100f);
		zombie.GetComponent<InfectedBase>().m_recommendedDefense = play.Scene.HumanTypes[0].GetComponent<HumanBase>();
		play.Scene.Waves.Add(new LevelScene.Wave { at = new Vector3(30, 0, 30), prefab = zombie, time = 0.5f });
		play.Scene.Load();
		PlayerUser.Instance.PlayerData["level"].SetValue(5);
		int zollars = PlayerUser.Instance.PlayerData["zollars"].AsInt();
		Ui.Tap(play.Scene.Hud.m_HUDCountdownButton);
		RunUntil(() => play.Results != null && play.Results.m_panels.CurrentPanel != null);
		Frames(2);
		Assert.False(play.Scene.Level.GameWon);
		Assert.Equal("Loser", play.Results.m_panels.CurrentPanel.name);
		Assert.False(play.Scene.Placement);                              // no more placing once lost
		Assert.Same(play.Scene.HumanTypes[0].GetComponent<HumanBase>(), play.Results.m_failOffers.GetComponent<UIBuyItem>().GetItem());
		Assert.Equal(zollars, PlayerUser.Instance.PlayerData["zollars"].AsInt());
		Assert.False(UISinglePlayerMission.GetCurrentMission().IsMissionCompleted());
	}

	[Fact]
	public void MissionTutorialStepsThroughItsStepsAsThePlayerDoesThem()
	{
		PlayScene play = Level();
		play.Scene.HumanTypes.Add(LevelScene.Human<HumanBase>("Guard", 50, 100f, null));
		MissionTutorial tut = null;
		play.Scene.BuildMissionExtras += () => tut = PlayScene.Tutorial("Tutorial", "Drag a guard out", "Press Ready when you are set");
		play.Scene.Load();
		PlayMakerFSM fsm = tut.GetComponent<PlayMakerFSM>();
		UIPanelManager panels = tut.GetComponent<UIPanelManager>();
		Frames(2);
		Assert.Same(play.Scene.Cam.gameObject, fsm.Fsm.GetFsmGameObject("GameCamera").Value);   // the graph gets the camera, then runs

		// step 0, as the graph calls it: point at the unit button, show the text, hold the clock
		tut.PointAtObject(play.Scene.UnitButtons[0].gameObject);
		tut.SetTutorialText(0);
		tut.PauseGameTimer();
		Frames(2);
		Assert.Equal("Drag a guard out", tut.m_tutorialTextObjects[0].Text);
		Assert.Equal("Short", panels.CurrentPanel.name);
		Assert.True(tut.GetComponentInChildren<LineRenderer>().enabled);
		tut.CheckPlacedAttacker();
		Assert.Empty(fsm.Fsm.m_sentEvents);
		play.Scene.DragOut(0, new Vector3(25, 0, 12));
		tut.CheckPlacedAttacker();
		Assert.Equal(new[] { "NEXT_TUTORIAL" }, fsm.Fsm.m_sentEvents);
		Assert.Equal(1, PlayerUser.Instance.PlayerData["extra"]["sawIntro"].AsInt());
		Frames(2);
		Assert.Null(panels.CurrentPanel);

		// step 1: the clock runs again and Ready ends the setup
		tut.SetTutorialText(1);
		Assert.Equal("Press Ready when you are set", tut.m_tutorialTextObjects[0].Text);
		tut.UpauseGameTimer();
		tut.CheckForSetupDone();
		Assert.Single(fsm.Fsm.m_sentEvents);
		Ui.Tap(play.Scene.Hud.m_HUDCountdownButton);
		tut.CheckForSetupDone();
		Assert.Equal(2, fsm.Fsm.m_sentEvents.Count);
	}

	[Fact]
	public void MenuTutorialTakesItsRequestAndStepsOnButtonsAndChecks()
	{
		PlayerUser.Instance.PlayerData["extra"]["MPTut"].SetValue(2);      // the multiplayer tutorial is due
		MissionTutorial tut = PlayScene.Tutorial("MenuTutorial", "Tap the map", "Slide to zoom");
		tut.m_bIgnoreSkycam = true;
		tut.gameObject.tag = "MenuTutorial";
		MenuTutorialManager menu = tut.gameObject.AddComponent<MenuTutorialManager>();
		menu.m_tutorial = tut;
		menu.m_tutorialFSM = tut.GetComponent<PlayMakerFSM>();
		menu.m_slider = Ui.Add<UISlider>("zoom");
		UIButton next = Ui.Add<UIButton>("next", tut);
		next.m_clickResponder = menu;
		next.m_buttonId = 1;
		Frames(2);
		HutongGames.PlayMaker.Fsm fsm = menu.m_tutorialFSM.Fsm;
		Assert.Equal("TUTORIAL_MP", fsm.GetFsmString("RequestedTutorialEvent").Value);

		tut.SetTutorialText(0);
		Frames(2);
		Ui.Tap(next);
		Assert.Equal(new[] { "OnButton1" }, fsm.m_sentEvents);
		Frames(2);
		Assert.Null(tut.GetComponent<UIPanelManager>().CurrentPanel);

		tut.SetTutorialText(1);
		menu.CheckSliderChanged();
		menu.m_slider.Value = 0.1f;
		menu.CheckSliderChanged();
		Assert.Single(fsm.m_sentEvents);
		menu.m_slider.Value = 0.6f;
		menu.CheckSliderChanged();
		Assert.Equal("NEXT_TUTORIAL", fsm.m_sentEvents[1]);
		menu.SetMPTutorialDone();
		Assert.Equal(3, PlayerUser.Instance.PlayerData["extra"]["MPTut"].AsInt());

		MenuTutorialManager.RequestTutorial("TUTORIAL_TAXI");             // another screen asks for a tutorial
		Assert.Equal("TUTORIAL_TAXI", fsm.GetFsmString("RequestedTutorialEvent").Value);
		Assert.Equal("NEW_TUTORIAL", fsm.m_sentEvents[2]);
		MenuTutorialManager.ClearRequestedTutorial();
		Assert.False(PlayerPrefs.HasKey("Debug_reqMenuTut"));
	}

	[Fact]
	public void SurvivalWavesComeAgainTougherAndTheBestWaveIsKept()
	{
		PlayScene play = Mission();
		play.Scene.LevelType = typeof(LevelSetup_Survival);
		play.Scene.Waves.Add(new LevelScene.Wave { at = new Vector3(5, 0, 5), prefab = LevelScene.Zombie(speed: 0f), time = 0.5f, delay = 0.5f, count = 2 });
		play.Scene.Load();
		PlayerUser.Instance.PlayerData["extra"]["maxwave"].SetValue(2);
		PlayerUser.Instance.PlayerData["level"].SetValue(5);
		LevelSetup_Survival level = (LevelSetup_Survival)play.Scene.Level;
		Ui.Tap(play.Scene.Hud.m_HUDCountdownButton);
		float health = 0f;
		for (int wave = 1; wave <= 3; wave++)
		{
			RunUntil(() => GameObject.FindGameObjectsWithTag("Infected").Length == 2);
			Assert.Equal(wave, level.m_wave);
			float h = GameObject.FindGameObjectsWithTag("Infected")[0].GetComponent<InfectedBase>().m_Health;
			if (wave == 1) health = h;
			Assert.Equal(health * (1f + 0.15f * (wave - 1)), h, 3);     // tougher each wave
			foreach (GameObject z in GameObject.FindGameObjectsWithTag("Infected")) z.GetComponent<InfectedBase>().TakeDamage(1000f, null);   // as the defenders do
			Frames(20);
		}
		Assert.False(play.Scene.Hud.m_HUDCountdownTime.transform.parent.gameObject.active);   // no clock to outlast
		Frames(60, 0.1f);
		Assert.False(level.GameOver);                            // the level's time runs out, the game goes on

		play.Scene.Vips[0].TakeDamage(1000f, null);
		RunUntil(() => play.Results != null && play.Results.m_panels.CurrentPanel != null);
		Assert.Equal("Wave 4", play.Results.m_missionNameText.Text);
		Assert.Equal(4, PlayerUser.Instance.PlayerData["extra"]["maxwave"].AsInt());
		PlayerUser.Instance.PlayerData["extra"]["maxwave"].SetValue(9);
		play.Results.ReportScore(false);                         // a better run before stays the best
		Frames(3);
		Assert.Equal(9, PlayerUser.Instance.PlayerData["extra"]["maxwave"].AsInt());
	}

	// ---- the rules these rest on ----

	[Fact]
	public void PowerIsOfferedOnlyWhenItsTriggersPass()
	{
		Power_HealAll heal = PlayScene.Power<Power_HealAll>("Heal All", 2, null);
		PlayScene play = Level(heal);
		play.Scene.Load();
		LevelSetup level = play.Scene.Level;
		System.Func<Power_Base.TriggerType, float, float, bool> offers = (type, min, max) =>
		{
			heal.m_triggers = new[] { new Power_Base.Trigger { m_type = type, min = min, max = max } };
			return heal.OfferPower;
		};
		level.m_TotalInfected = 3;
		Assert.False(offers(Power_Base.TriggerType.ZOMBIE_COUNT, 5, 10));
		level.m_TotalInfected = 7;
		Assert.True(offers(Power_Base.TriggerType.ZOMBIE_COUNT, 5, 10));
		level.DebugSetLevelTimer(level.m_timeToSurvive * 0.25f);
		Assert.False(offers(Power_Base.TriggerType.TIME_LEFT, 0.5f, 1f));
		level.DebugSetLevelTimer(level.m_timeToSurvive * 0.75f);
		Assert.True(offers(Power_Base.TriggerType.TIME_LEFT, 0.5f, 1f));
		Assert.False(offers(Power_Base.TriggerType.UPGRADED_PERCENT, 0f, 1f));   // no humans placed
		Assert.False(offers(Power_Base.TriggerType.RAGE_MODE, 0f, 0f));
		level.m_infectedCap = 1;
		level.IncrInfected();
		Assert.True(offers(Power_Base.TriggerType.RAGE_MODE, 0f, 0f));
		heal.m_likelihood = 0f;
		Assert.False(heal.OfferPower);
	}

	[Fact]
	public void PowerShortOfMoneyOpensTheZollarShopPausedAndIsNotUsed()
	{
		Power_HealAll heal = PlayScene.Power<Power_HealAll>("Heal All", 2, null);
		PlayScene play = Level(heal);
		play.Scene.Load();
		UIZollarManager shop = StoreScene.Zollars();
		PlayerUser.Instance.PlayerData["extra"]["power2"].SetValue(3);       // the free uses are gone
		PlayerUser.Instance.SetCurrency(99, 0);
		Ui.Tap(play.Scene.Hud.m_HUDCountdownButton);
		BuyOffered(play);
		Assert.True(PauseHandler.bIsPaused);
		Assert.Equal("ZollarsPanel", shop.GetComponent<UIPanelManager>().CurrentPanel.name);
		Assert.Same(heal, play.Scene.Level.m_currInstabuy);
		Assert.Equal(99, PlayerUser.Instance.PlayerData["zollars"].AsInt());
		shop.AnnounceCloseZollars();                                          // the shop closes
		Assert.False(PauseHandler.bIsPaused);
	}

	[Fact]
	public void UnboughtOfferGoesAfterItsTimeAndComesOnlySoManyTimesALevel()
	{
		Power_HealAll heal = PlayScene.Power<Power_HealAll>("Heal All", 2, p => { p.m_offerTime = 2f; p.m_offersPerLevel = 1; });
		PlayScene play = Level(heal);
		play.Scene.Load();
		UIPanelManager msgs = play.Scene.Hud.m_InGameMsgPanelObj.GetComponent<UIPanelManager>();
		Ui.Tap(play.Scene.Hud.m_HUDCountdownButton);
		RunUntil(() => msgs.CurrentPanel != null, 5f, 0.25f);
		play.Offer.gameObject.SendMessage("OnPanelEnable");
		Assert.Equal("2.00", play.Offer.m_instabuyTime.Text);
		Frames(70);
		Assert.Null(play.Scene.Level.m_currInstabuy);
		Assert.Null(msgs.CurrentPanel);
		Frames(120, 0.5f);
		Assert.Null(play.Scene.Level.m_currInstabuy);                         // offered once this level
	}

	[Fact]
	public void PausesNestAndTheLastResumeRestoresTheTimeScale()
	{
		Time.timeScale = 0.5f;                                   // slowed by a power
		PauseHandler.PauseGameNoMenu();
		PauseHandler.PauseGameNoMenu();                          // the zollar shop over the pause menu
		PauseHandler.UnpauseGameNoMenu();
		Assert.True(PauseHandler.bIsPaused);
		Assert.Equal(0f, Time.timeScale);
		PauseHandler.UnpauseGameNoMenu();
		Assert.False(PauseHandler.bIsPaused);
		Assert.Equal(0.5f, Time.timeScale);
		Time.timeScale = 1f;
		PauseHandler.UnpauseGameNoMenu();                        // one resume too many changes nothing
		Assert.False(PauseHandler.bIsPaused);
		Assert.Equal(1f, Time.timeScale);
	}

	[Fact]
	public void DeadVipsButtonShowsItDeadAndTurnsOff()
	{
		PlayScene play = Level().VipPanel(2);
		play.Scene.VipSpots.Add(new Vector3(25, 0, 35));
		play.Scene.Load();
		Frames(2);
		play.Scene.Vips[1].TakeDamage(1000f, null);
		Frames(3);
		HUDVIPSelector button = play.VipButtons[1];
		Assert.False(button.enabled);
		Assert.False(button.GetComponent<UIButton>().controlIsEnabled);
		Assert.False(button.transform.Find("VIPStatusIcon").GetComponent<PackedSprite>().IsHidden());
		Assert.True(play.VipButtons[0].enabled);
		Assert.False(play.Scene.Level.GameOver);                 // one VIP still stands
	}

	[Fact]
	public void ReplayedMissionPaysLessExpAndADeadVipCostsItsReward()
	{
		PlayScene play = Mission();
		play.Scene.VipSpots.Add(new Vector3(25, 0, 35));
		play.Scene.Load();
		UISinglePlayerMission.GetCurrentMission().SetCompleted(true);
		int zollars = PlayerUser.Instance.PlayerData["zollars"].AsInt();
		Frames(2);
		play.Scene.Vips[1].TakeDamage(1000f, null);
		Ui.Tap(play.Scene.Hud.m_HUDCountdownButton);
		RunUntil(() => play.ResultsFsm != null && play.ResultsFsm.Fsm.m_sentEvents.Contains("POST_VIPS_NEXT"));
		Frames(2);
		Assert.Equal("+87", play.Results.m_gainedExp.Text);     // a third of the mission's 250
		Assert.Equal(1, PlayerUser.Instance.PlayerData["level"].AsInt());
		Assert.Equal(zollars, PlayerUser.Instance.PlayerData["zollars"].AsInt());   // the dead VIP's 5000 outweighs the rest
		Assert.Equal(2, play.Results.m_savedVIPs.transform.childCount);
	}

	[Fact]
	public void TutorialWindowFitsItsTextAndWaitsForTheLastToGo()
	{
		MissionTutorial tut = PlayScene.Tutorial("Tutorial", "Short", new string('x', 90), "Short", "Short");
		tut.m_bIgnoreSkycam = true;
		tut.m_tutorials[2].m_bOKButton = true;
		tut.m_tutorials[3].m_bEnormous = true;
		UIPanelManager panels = tut.GetComponent<UIPanelManager>();
		Frames(1);
		string[] expected = { "Short", "Long", "OK", "Enormous" };
		for (int i = 0; i < expected.Length; i++)
		{
			tut.SetTutorialText(i);                              // over the one showing: that one goes first
			Frames(2);
			Assert.Equal(expected[i], panels.CurrentPanel.name);
			Assert.Equal(tut.m_tutorials[i].m_tutorialString.ToString(), tut.m_tutorialTextObjects[0].Text);
		}
	}

	[Fact]
	public void TutorialTakesOverTheVipAndReadyButtonsAndGivesThemBack()
	{
		PlayScene play = Level().VipPanel(1);
		MissionTutorial tut = null;
		play.Scene.BuildMissionExtras += () => tut = PlayScene.Tutorial("Tutorial", "Tap your VIP");
		play.Scene.Load();
		Frames(2);
		UIButton vipButton = play.VipButtons[0].GetComponent<UIButton>();
		tut.HijaackVIPPanel();
		tut.DisableReadyButton();
		Ui.Tap(play.Scene.Hud.m_HUDCountdownButton);
		Assert.False(play.Scene.Level.InvasionStarted);
		Assert.NotEqual(30f, play.Scene.Cam.GetComponent<SkyCam>().TargetPosition.y);
		Ui.Tap(vipButton);
		Assert.Equal(new[] { "NEXT_TUTORIAL" }, tut.GetComponent<PlayMakerFSM>().Fsm.m_sentEvents);
		Assert.Equal(30f, play.Scene.Cam.GetComponent<SkyCam>().TargetPosition.y);   // and the press did what it does
		Assert.Same(play.VipButtons[0], vipButton.scriptWithMethodToInvoke);
		tut.EnableReadyButton();
		Ui.Tap(play.Scene.Hud.m_HUDCountdownButton);
		Assert.True(play.Scene.Level.InvasionStarted);
	}
}
