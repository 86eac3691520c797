// The second game process of the multiplayer tests: one game client that plays its side through the game's own classes, in
// the scenes MultiplayerScene builds, on the backend and relay the test points it at (GAME_HOST_MAP). The test scripts it on
// stdin, a command a line, between the frames it runs; the game's log goes to stdout. (Compiled only into the peer.)
#if MPPEER
using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;

// LevelScene reaches the backend through this; here it is the test's, at the address GAME_HOST_MAP gives.
public static class TestBackend
{
	public static Backend.BackendServer Server { get { return null; } }
}

public static class Program
{
	public static int Main()
	{
		ConcurrentQueue<string> commands = new ConcurrentQueue<string>();
		new Thread(() =>
		{
			string line;
			while ((line = Console.In.ReadLine()) != null) commands.Enqueue(line);
			commands.Enqueue("quit");
		}) { IsBackground = true }.Start();
		EngineHost.LogSink = Console.WriteLine;
		OnscreenLog.m_bEnableLog = true;   // the debug menu's multiplayer trace, for the test to read
		MultiplayerScene scene = new MultiplayerScene();
		bool loggingIn = false;
		while (true)
		{
			if (loggingIn && !PlayerUser.Instance.AuthInProgress)
			{
				loggingIn = false;
				Console.WriteLine("PEER logged in " + PlayerUser.Instance.PID);
			}
			string command;
			while (commands.TryDequeue(out command))
			{
				string[] w = command.Split(' ');
				Console.WriteLine("PEER> " + command);
				switch (w[0])
				{
					case "login": PlayerUser.Instance.AuthTransaction("id", w[1], "Peer"); loggingIn = true; break;
					case "match": scene.Lobby(float.Parse(w[1])).QuickMatch.StartQuickMatch(); break;
					case "lobbyready": scene.Player.SetLobbyReady(); break;
					case "ready": Ui.Tap(scene.Level.Hud.m_HUDCountdownButton); break;
					case "attack": scene.SendAttack(int.Parse(w[1])); break;
					case "sell": scene.SellGuard(); break;
					case "killvip": scene.Level.Vips[0].TakeDamage(scene.Level.VipHealth * 2f, null); break;
					case "pause": EngineHost.PauseApp(true); break;
					case "resume": EngineHost.PauseApp(false); break;
					case "surrender": Ui.Tap(scene.Level.Pause.m_mpPausePanel.GetComponentInChildren<UIButton>()); break;
					case "drop": Environment.Exit(0); break;
					case "quit": return 0;
				}
			}
			EngineHost.Frame(1f / 30f);
			scene.Step();
			Thread.Sleep(1);
		}
	}
}
#endif
