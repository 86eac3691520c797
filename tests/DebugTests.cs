// J43 the debug tools: the launch scene's login by id, the test menu's cheats, the in-level overlay and the FPS counter.
using UnityEngine;
using Xunit;

public class DebugTests : GameTest
{
	public DebugTests()
	{
		InfectedDebug.m_bUnlockAllUnits = InfectedDebug.m_bAllUnitsAvailable = InfectedDebug.m_bDebugShowFPS = false;
		InfectedDebug.m_bDebugInfiniteMoney = InfectedDebug.m_bDebugCantLose = false;
	}

	public override void Dispose()
	{
		InfectedDebug.m_bUnlockAllUnits = InfectedDebug.m_bAllUnitsAvailable = InfectedDebug.m_bDebugShowFPS = false;
		InfectedDebug.m_bDebugInfiniteMoney = InfectedDebug.m_bDebugCantLose = false;
		base.Dispose();
	}

	// A button of the scene that calls a method of a script when tapped.
	static UIButton Button(string name, MonoBehaviour script, string method)
	{
		UIButton button = new GameObject(name).AddComponent<UIButton>();
		button.scriptWithMethodToInvoke = script;
		button.methodToInvoke = method;
		return button;
	}

	static void Tap(AutoSpriteControlBase control)
	{
		control.OnInput(new POINTER_INFO { evt = POINTER_INFO.INPUT_EVENT.TAP });
	}

	[Fact]
	public void DebugLaunchLogsInByIdAndTheTestMenuCheats()
	{
		Backend.BackendServer server = TestBackend.Server;

		// the debug launch scene: the id typed in, the status line and the login button
		DebugLaunch launch = new GameObject("DebugLaunch").AddComponent<DebugLaunch>();
		launch.m_loginStatus = new GameObject("status").AddComponent<SpriteText>();
		launch.m_loginID = new GameObject("loginID").AddComponent<UITextField>();
		launch.m_loginID.Text = "4242";
		UIButton login = Button("loginButton", launch, "GoLogin");
		Frames(2);

		Tap(login);
		RunUntil(() => PlayerUser.Instance.Token.Length > 0);
		Frames(1);
		Assert.Equal(4242, PlayerUser.Instance.PID);
		Assert.True(server.State.Players.ContainsKey(4242));
		Assert.Equal("Infected Player (4242)", launch.m_loginStatus.Text);

		// the test menu panel: its token line and cheat buttons
		Debug_TestFeatures menu = new GameObject("DebugPanel").AddComponent<Debug_TestFeatures>();
		menu.m_tokText = new GameObject("token").AddComponent<SpriteText>();
		menu.gameObject.SendMessage("OnPanelEnable");
		Assert.Equal(PlayerUser.Instance.Token, menu.m_tokText.Text);

		HumanBase sniperPrefab = EngineHost.BuildPrefab(() => new GameObject("Sniper")).AddComponent<HumanBase>();
		InfectedObjectCatalogue.UnitInfo sniper = new InfectedObjectCatalogue.UnitInfo(sniperPrefab)
			{ unlockedAtLevel = 10, unlockedByGoal = "", unlockedByMission = "" };
		Assert.False(sniper.IsUnlocked());
		Tap(Button("unlockUnits", menu, "OnUnlockAllUnits"));
		Assert.True(sniper.IsUnlocked());

		Tap(Button("enableMP", menu, "OnEnableMP"));
		Assert.Equal((int)PlayerMarketTransaction.TutorialResult.ACCEPTED, PlayerUser.Instance.PlayerData["extra"]["MPTut"].AsInt());

		Tap(Button("logout", menu, "OnLogoutButtonPressed"));
		Frames(1);
		Assert.Equal(-1, PlayerUser.Instance.PID);
		Assert.Equal("", PlayerUser.Instance.Token);
		Assert.Equal("intro_login", Application.loadedLevelName);
	}

	[Fact]
	public void InLevelOverlaySwitchesTheFpsCounterAndEndsTheTime()
	{
		ChallengeScene.Register();
		LoadingHelpers.LoadWithChallengePlay(ChallengeScene.Level);
		Frames(2);
		// what the level's scene and HUD hold: the debug overlay and the FPS label
		new GameObject("InfectedDebugObject").AddComponent<InfectedDebugObject>();
		HUDFPS fps = new GameObject("HUDFPS").AddComponent<HUDFPS>();
		fps.m_sprite = new GameObject("fpsText").AddComponent<SpriteText>();
		Frames(2);
		Assert.Contains("Main Camera", GUILayout.Shown);
		Assert.Contains("Num VIPs: 0 (0)", GUILayout.Shown);
		Assert.True(fps.m_sprite.IsHidden());

		GUILayout.Click("Show FPS");
		Frames(300);
		Assert.True(InfectedDebug.m_bDebugShowFPS);
		Assert.False(fps.m_sprite.IsHidden());
		Assert.Equal("30", fps.m_sprite.Text);
		GUILayout.Click("Show FPS");
		Frames(2);
		Assert.True(fps.m_sprite.IsHidden());

		GUILayout.Click("Times up");
		Frames(1);
		Assert.True(LevelSetup.theLevel.InvasionStarted);
		Frames(30);
		Assert.True(LevelSetup.theLevel.GameWon);
	}
}
