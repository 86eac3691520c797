// J43 the debug tools: the launch scene's login by id, the test menu's cheats, the in-level overlay and the FPS counter.
using UnityEngine;
using Xunit;

public class DebugTests : GameTest
{
	public override void Dispose()
	{
		InfectedDebug.m_bUnlockAllUnits = InfectedDebug.m_bAllUnitsAvailable = InfectedDebug.m_bDebugShowFPS = false;
		InfectedDebug.m_bDebugInfiniteMoney = InfectedDebug.m_bDebugCantLose = false;
		base.Dispose();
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
		UIButton login = Ui.Button("loginButton", launch, "GoLogin");
		Frames(2);

		Ui.Tap(login);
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

		InfectedObjectCatalogue.UnitInfo sniper = StoreScene.Unit(StoreScene.Unit<HumanBase>("Sniper"), 10, 0, 0);
		Assert.False(sniper.IsUnlocked());
		Ui.Tap(Ui.Button("unlockUnits", menu, "OnUnlockAllUnits"));
		Assert.True(sniper.IsUnlocked());

		Ui.Tap(Ui.Button("enableMP", menu, "OnEnableMP"));
		Assert.Equal((int)PlayerMarketTransaction.TutorialResult.ACCEPTED, PlayerUser.Instance.PlayerData["extra"]["MPTut"].AsInt());

		Ui.Tap(Ui.Button("logout", menu, "OnLogoutButtonPressed"));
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
