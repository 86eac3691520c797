// Shared base of the tests: a clean engine (objects, loop, time, prefs in a folder of the test's own) before and after each test,
// the game's log kept for reading, and frame stepping that lets the background HTTP of WWW answer.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class GameTest : IDisposable
{
	protected readonly List<string> Log = new List<string>();
	readonly string m_dataPath;

	protected GameTest()
	{
		m_dataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(m_dataPath);
		EngineHost.DataPath = m_dataPath;
		EngineHost.Reset();
		UnityEngine.Random.seed = 1;
		EngineHost.LogSink = line => { lock (Log) Log.Add(line); };
	}

	public virtual void Dispose()
	{
		EngineHost.Reset();
		EngineHost.LogSink = Console.WriteLine;
		try { Directory.Delete(m_dataPath, true); } catch (IOException) { }
	}

	protected static void Frames(int count, float deltaTime = 1f / 30f)
	{
		for (int i = 0; i < count; i++) EngineHost.Frame(deltaTime);
	}

	/// Steps frames until the condition holds, giving the background network a moment between frames; fails after the wall-clock timeout.
	public static void RunUntil(Func<bool> done, float timeoutSeconds = 10f, float deltaTime = 1f / 30f)
	{
		Stopwatch clock = Stopwatch.StartNew();
		while (!done())
		{
			Assert.True(clock.Elapsed.TotalSeconds < timeoutSeconds, "timed out waiting for the game");
			EngineHost.Frame(deltaTime);
			Thread.Sleep(1);
		}
	}

	protected bool Logged(string text)
	{
		lock (Log) return Log.Exists(line => line.Contains(text));
	}
}

/// The backend stand-in on a free loopback port, the game's server hosts pointed at it; one for the whole test run.
public static class TestBackend
{
	static Backend.BackendServer ms_server;

	public static Backend.BackendServer Server
	{
		get
		{
			if (ms_server == null)
			{
				ms_server = new Backend.BackendServer();
				ms_server.Log = line => { };
				int port = ms_server.Start(0);
				EngineHost.HostMap["svc.evvolor-host.example"] = "127.0.0.1:" + port;
				EngineHost.HostMap["debugsvc.evvolor-host.example"] = "127.0.0.1:" + port;
			}
			return ms_server;
		}
	}
}
