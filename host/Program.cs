// The start: does the Unity player's part and no more. It loads the first scene ("intro_login"), whose one object
// is Login_Object, and runs the player loop in real time for the seconds given (default 10), stopping at Application.Quit.
// The game's online server is the stand-in of stubs/Backend, started here on a free loopback port unless
// GAME_HOST_MAP already points the game's server hosts somewhere.
using System;
using System.Diagnostics;
using System.Threading;
using UnityEngine;

public static class Program
{
	const string FirstLevel = "intro_login";
	static readonly string[] ServerHosts = { "svc.evvolor-host.example", "debugsvc.evvolor-host.example" };

	public static int Main(string[] args)
	{
		float seconds = args.Length > 0 ? float.Parse(args[0], System.Globalization.CultureInfo.InvariantCulture) : 10f;
		Backend.BackendServer backend = null;
		if (!EngineHost.HostMap.ContainsKey(ServerHosts[0]))
		{
			backend = new Backend.BackendServer();
			int port = backend.Start(0);
			foreach (string host in ServerHosts) EngineHost.HostMap[host] = "127.0.0.1:" + port;
		}

		EngineHost.Levels.Add(FirstLevel);
		EngineHost.SceneBuilders[FirstLevel] = () => new GameObject("Login_Object").AddComponent<Login_Object>();
		Application.LoadLevel(FirstLevel);

		const float frameTime = 1f / 30f;
		Stopwatch clock = Stopwatch.StartNew();
		int frames = 0;
		while (!EngineHost.QuitRequested && clock.Elapsed.TotalSeconds < seconds)
		{
			EngineHost.Frame(frameTime);
			frames++;
			double wait = frames * frameTime - clock.Elapsed.TotalSeconds;
			if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
		}
		Console.WriteLine("[host] stopped after " + frames + " frames" + (EngineHost.QuitRequested ? " (Application.Quit)" : ""));
		EvvolorNode player = PlayerUser.Instance.PlayerData;
		Console.WriteLine("[host] player id " + player["id"].AsString() + ", level " + player["level"].AsString()
			+ (PlayerUser.Instance.Token.Length > 0 ? ", logged in" : ", not logged in"));
		if (backend != null) backend.Stop();
		return 0;
	}
}
