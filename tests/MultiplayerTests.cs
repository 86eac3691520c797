// Multiplayer (J38 to J40): two game processes (this one and tests/MPPeer) meet through the Photon relay stand-in and the
// backend stand-in, and play a match through the game's own classes; then the rules the match rests on.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using PhotonRelay;
using UnityEngine;
using Xunit;

public class MultiplayerTests : GameTest
{
	readonly PhotonRelayServer m_relay = new PhotonRelayServer();
	readonly List<string> m_relayLog = new List<string>();
	readonly List<Peer> m_peers = new List<Peer>();

	public MultiplayerTests()
	{
		m_relay.Log = line => { lock (m_relayLog) m_relayLog.Add(line); };
		EngineHost.HostMap[MultiplayerScene.PhotonHost] = "127.0.0.1:" + m_relay.Start(0);
	}

	public override void Dispose()
	{
		foreach (Peer peer in m_peers) peer.Dispose();
		while (PauseHandler.bIsPaused) PauseHandler.UnpauseGameNoMenu();   // the pause count is the game's static
		base.Dispose();
		m_relay.Stop();
		EngineHost.HostMap.Remove(MultiplayerScene.PhotonHost);
	}

	bool RelayLogged(string text)
	{
		lock (m_relayLog) return m_relayLog.Exists(line => line.Contains(text));
	}

	// A second game process logged in as a new backend player with these stats.
	Peer StartPeer(string name, int exp = 0)
	{
		Backend.BackendServer server = TestBackend.Server;
		Backend.Player player;
		lock (server.State) player = server.State.NewPlayer(0, name);
		player["exp"] = exp.ToString();
		Peer peer = new Peer(player.Id);
		m_peers.Add(peer);
		RunUntil(() => peer.Saw("PEER logged in " + player.Id), 30f);
		return peer;
	}

	// This game's player, logged in, on the world map with the quick match started.
	MultiplayerScene JoinMatch(float searchTimeout)
	{
		Online.Login("facebook", "mp-" + Guid.NewGuid().ToString("N"), "Ann");
		MultiplayerScene mp = new MultiplayerScene().Lobby(searchTimeout);
		mp.QuickMatch.StartQuickMatch();
		return mp;
	}

	// Steps this game's frames, playing its scenes' FSMs, until the condition holds.
	void Play(MultiplayerScene mp, Func<bool> done, float timeout = 20f)
	{
		RunUntil(() => { mp.Step(); return done(); }, timeout);
	}

	// The two games meet (one hosts, the other joins its room), get ready in the lobby and load the level together,
	// each with the other's units data.
	MultiplayerScene StartMatch(Peer peer, bool peerHosts = true)
	{
		MultiplayerScene mp;
		if (peerHosts)
		{
			peer.Send("match 0");
			RunUntil(() => RelayLogged("Bob created"));
			mp = JoinMatch(30f);
		}
		else
		{
			mp = JoinMatch(0f);
			RunUntil(() => RelayLogged("Ann created"));
			peer.Send("match 30");
		}
		Play(mp, () => mp.Player.GetNumPlayers() == 2 && (Logged("Received game id") || peer.Saw("Received game id")));
		mp.Player.SetLobbyReady();
		peer.Send("lobbyready");
		Play(mp, () => LevelSetup.theLevel != null && LevelSetup.theLevel.IsMPReady && UnityEngine.Object.FindObjectsOfType(typeof(NetUnitsData)).Length == 2, 30f);
		return mp;
	}

	static string[] Units(NetUnitsData.UnitRecords recs)
	{
		return recs.recs.Take(recs.numUnits).Select(r => r.type + "/" + r.iconID + "@" + Math.Round(r.position.x) + "," + Math.Round(r.position.y)).OrderBy(u => u).ToArray();
	}

	[Fact]
	public void QuickMatchJoinsTheOtherGameAndTheyRegisterByRpc()
	{
		Peer peer = StartPeer("Bob");
		peer.Send("match 0");
		RunUntil(() => RelayLogged("Bob created"));
		MultiplayerScene mp = JoinMatch(30f);
		Play(mp, () => mp.Player.GetMyPlayerNumber() == 1 && mp.Player.GetNumPlayers() == 2 && Logged("Received game id"));

		Assert.StartsWith("v0.12|", PhotonNetwork.room.name);
		NetPlayer.PlayerRec host = mp.Player.GetPlayerFromNumber(0);
		Assert.Equal("Bob", host.name);
		Assert.Equal(peer.Pid, host.pid);
		string[] gameIds;                                              // sent when the server names it and on registering: one game
		lock (Log) gameIds = Log.Where(line => line.StartsWith("Received game id: ")).Select(line => line.Substring(18)).Distinct().ToArray();
		Assert.True(TestBackend.Server.State.Games.ContainsKey(Assert.Single(gameIds)));
		Assert.True(Logged("Received host id: " + peer.Pid));
		RunUntil(() => peer.Saw("Registered player Ann"));
	}

	[Fact]
	public void MatchLoadsTogetherStreamsUnitsTradesAttacksAndEndsWithAWinner()
	{
		Peer peer = StartPeer("Bob");
		MultiplayerScene mp = StartMatch(peer);
		LevelSetup level = LevelSetup.theLevel;
		HUDMPOpponent opp = mp.Opponent;
		Assert.Equal("Bob", opp.m_opponentNameLabel.Text);

		// ready on both sides starts the invasion; the host's clock runs this one's
		Ui.Tap(mp.Level.Hud.m_HUDCountdownButton);
		peer.Send("ready");
		Play(mp, () => level.InvasionStarted && level.m_LevelTimer < level.m_timeToSurvive - 1f);

		// the host's units (two VIPs, two guards, the blockade) stream onto this one's opponent HUD, packed to a byte a coordinate
		NetUnitsData.UnitRecords recs = mp.Player.GetPlayerUnitRecords(0);
		Play(mp, () => recs.numUnits == 5 && opp.GetComponentsInChildren<PackedSprite>().Count(s => s.name.StartsWith("unit icon")) == 5);
		Assert.Equal(new[] { "0/0@10,35", "0/0@30,35", "0/1@10,10", "0/1@20,20", "0/2@30,10" }, Units(recs));
		Assert.Equal(mp.Player.GetPlayerFromNumber(0).funds.ToString(), opp.m_opponentScoreLabel.Text);

		// the host's attacks land here
		foreach (int attack in new[] { MultiplayerScene.BurnVehicles, MultiplayerScene.Focus, MultiplayerScene.Rage, MultiplayerScene.Spawn })
			peer.Send("attack " + attack);
		Play(mp, () => GameObject.Find("MP Spawn") != null);
		Assert.True(mp.Level.Units.OfType<HumanBlockade>().Single().IsBlockadeOnFire);
		Assert.Contains(level.m_overrideInfectedTarget.GetComponent<HumanVIP>(), mp.Level.Vips);
		Assert.True(level.m_bForceRage);
		Assert.Equal("Bob", mp.Level.Hud.m_MPAttackerName.Text);
		// and this one's spawn lands there: an infected joins the host's units
		mp.SendAttack(MultiplayerScene.Spawn);
		Play(mp, () => recs.numUnits == 6 && recs.recs.Take(6).Count(r => r.type == 1) == 1);

		// the host's device is interrupted: this game waits, paused, until it is back
		peer.Send("pause");
		Play(mp, () => Time.timeScale == 0f && mp.Level.Hud.m_HUDMPDisconnected.gameObject.active);
		peer.Send("resume");
		Play(mp, () => Time.timeScale == 1f && !mp.Level.Hud.m_HUDMPDisconnected.gameObject.active);

		// this player surrenders from the pause menu: the host wins, the game's end is reported, the loss shown
		Ui.Tap(mp.Level.PauseButton);
		Ui.Tap(mp.Level.Pause.m_mpPausePanel.GetComponentInChildren<UIButton>());
		Play(mp, () => mp.MPResults != null && mp.LoseObjects.active);
		Assert.Equal(0, mp.Player.m_winner);
		Assert.Equal("Bob", mp.WinnerName.Text);
		Backend.Game game = TestBackend.Server.State.Games.Values.Single(g => g.Host == peer.Pid);
		Assert.True(game.Complete);
		Assert.Equal(peer.Pid, game.Winner);
		Assert.Equal(new[] { PlayerUser.Instance.PID }, game.Losers);
	}

	[Fact]
	public void WhenTheOtherGameDropsThisOneWinsAndShowsTheWin()
	{
		Peer peer = StartPeer("Bob");
		MultiplayerScene mp = StartMatch(peer);
		peer.Send("drop");
		Play(mp, () => mp.MPResults != null && mp.WinObjects.active);

		// the dropped host's objects go, this game takes over and reports the drop
		Assert.Single(UnityEngine.Object.FindObjectsOfType(typeof(NetUnitsData)));
		Backend.Game game = TestBackend.Server.State.Games.Values.Single(g => g.Disconnects.Contains(peer.Pid));
		Assert.Equal(PlayerUser.Instance.PID, game.Winner);
		// the win: counted, goals kept, the beaten player listed and remembered for the map
		Assert.False(mp.LoseObjects.active || mp.QuitObjects.active);
		EvvolorNode extra = PlayerUser.Instance.PlayerData["extra"];
		Assert.Equal(1, extra["mpwins"].AsInt());
		Assert.Equal(1, extra["golInfection"].AsInt());
		Assert.Equal(new[] { peer.Pid }, PlayerUser.Instance.RecentGame.otherPIDs);
		Assert.Equal(1, mp.PlayerList.Count);
	}

	// ---- the rules ----

	[Fact]
	public void QuickMatchJoinsTheRoomOfTheClosestPlayer()
	{
		Peer far = StartPeer("Far", 1000), near = StartPeer("Near", 10);
		far.Send("match 0");
		near.Send("match 0");
		RunUntil(() => RelayLogged("Far created") && RelayLogged("Near created"));
		MultiplayerScene mp = JoinMatch(30f);
		Play(mp, () => PhotonNetwork.room != null);
		Assert.Contains("|" + near.Pid + "_", PhotonNetwork.room.name);
	}

	[Fact]
	public void AtTimeUpFewestDeadVipsWinThenMostFundsAndATiePlaysOn()
	{
		Peer peer = StartPeer("Bob");
		MultiplayerScene mp = StartMatch(peer, false);
		LevelSetup level = LevelSetup.theLevel;
		NetPlayer.PlayerRec me = mp.Player.GetPlayerFromNumber(0), bob = mp.Player.GetPlayerFromNumber(1);

		// this game hosts: time runs out with both alike, so play goes on
		level.DebugSetLevelTimer(0.5f);
		Play(mp, () => level.m_LevelTimer < -0.5f);
		Assert.True(Logged("** MP TIE FUDGE!"));
		Assert.False(mp.Player.m_bGameEnded);

		// with the clock held, the other sells a guard (more funds) and loses a VIP: the fewer dead VIPs win
		level.m_bPauseTimer = true;
		peer.Send("sell");
		peer.Send("killvip");
		Play(mp, () => bob.funds > me.funds && bob.unitRecords.numDeadVIPs == 1);
		level.m_bPauseTimer = false;
		Play(mp, () => mp.Player.m_bGameEnded);
		Assert.Equal(0, mp.Player.m_winner);
	}
}

// The second game process: tests/MPPeer, built with the tests, scripted on its stdin; its log is kept.
public sealed class Peer : IDisposable
{
	static readonly Lazy<string> ms_dll = new Lazy<string>(Locate);
	readonly Process m_process;
	readonly List<string> m_lines = new List<string>();
	readonly string m_dataPath = Path.Combine(Path.GetTempPath(), "game-tests", "peer-" + Guid.NewGuid().ToString("N"));
	public readonly long Pid;

	// Built with the tests (tests/Tests.csproj references it) into tests/bin/MPPeer/<configuration>/<framework>/.
	static string Locate()
	{
		DirectoryInfo framework = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
		DirectoryInfo configuration = framework.Parent;
		string dll = Path.Combine(configuration.Parent.FullName, "MPPeer", configuration.Name, framework.Name, "MPPeer.dll");
		Assert.True(File.Exists(dll), "the peer is not built: " + dll);
		return dll;
	}

	public Peer(long pid)
	{
		Pid = pid;
		ProcessStartInfo start = new ProcessStartInfo("dotnet", "\"" + ms_dll.Value + "\"") { RedirectStandardInput = true, RedirectStandardOutput = true };
		start.Environment["GAME_HOST_MAP"] = string.Join(";", EngineHost.HostMap.Select(e => e.Key + "=" + e.Value));
		start.Environment["GAME_DATA_PATH"] = m_dataPath;
		m_process = Process.Start(start);
		m_process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (m_lines) m_lines.Add(e.Data); };
		m_process.BeginOutputReadLine();
		Send("login " + pid);
	}

	public void Send(string command)
	{
		m_process.StandardInput.WriteLine(command);
		m_process.StandardInput.Flush();
	}

	public bool Saw(string text)
	{
		lock (m_lines) return m_lines.Exists(line => line.Contains(text));
	}

	public void Dispose()
	{
		if (!m_process.HasExited) m_process.Kill();
		m_process.WaitForExit();
		m_process.Dispose();
		try { Directory.Delete(m_dataPath, true); } catch (IOException) { }
	}
}
