/*
 * Keeps one persistent record per player in a Photon multiplayer match and drives the match
 * through RPCs: registration, lobby readiness, level loading, invasion start, funds reporting,
 * interruptions, deaths and game over. The master client is the authority. It assigns player
 * numbers, relays new registrations, decides when everyone is loaded or ready, and picks the
 * winner, while other clients send it notifications. Shared state is the m_players list of
 * PlayerRec objects plus the m_bLevelLoadStart, m_bLevelReady and m_bGameEnded flags, which gate
 * most handlers. Game start and game end are reported to a backend through an EvvolorTransaction
 * component added to this object.
 */
using System.Collections.Generic;
using UnityEngine;
using JALVANEXJson;

[RequireComponent(typeof(PhotonView))]
public class NetPlayer : Photon.MonoBehaviour
{
	/// <summary>
	/// Seconds an interrupted player may stay away before the master closes their connection and
	/// kills them; also the base of GetWaitingTimeLeft.
	/// </summary>
	private const float			m_interruptedWaitTime = 20.0f;
	/// <summary>
	/// Set by SurrenderGame; stops HandleLeaveGame from showing the disconnect alert and makes
	/// InterruptReceive ignore interrupts.
	/// </summary>
	private bool				m_bSurrendered = false;
	public GameObject			m_NetUnitsDataObj;
	/// <summary>
	/// True while some player has a positive timeInterrupted; CheckForInterrupted clears it and
	/// unpauses once none remain.
	/// </summary>
	public bool					m_bWaitingInterrupted = false;
	public LocalizedString		m_disconnectedTitle = new LocalizedString("Disconnected");
	public LocalizedString		m_disconnectedMsg = new LocalizedString("You were disconnected from the server, possibly due to network issues.  Please try joining another match.");
	public LocalizedString		m_disconnectedOK = new LocalizedString("OK");
	/// <summary>
	/// The single live instance; Awake replaces any earlier one and TearDownPlayers destroys it.
	/// </summary>
	public  static NetPlayer	LocalPlayer 							{ get; private set; }

	/// <summary>
	/// This code only ever sets the flag to true, on each change to the player list.
	/// </summary>
	[HideInInspector]
	public bool					m_bPlayersDirty = false;

	/// <summary>
	/// Stays -1 until OnCreatedRoom sets 0 for the room creator or VerifyRegistration applies the
	/// master-assigned number; HandleLeaveGame resets it to -1.
	/// </summary>
	private int					m_playerNum = -1;
	private long				m_hostId = -1;
	private List<PlayerRec>		m_players;
	/// <summary>
	/// PIDs of players who dropped after level loading began and before game end; created on first
	/// drop and appended to the game-over payload.
	/// </summary>
	private List<long>			m_droppedPIDs;
	/// <summary>
	/// Last whole-second time sent by ServerUpdateTime, so each second is broadcast only once.
	/// </summary>
	private int					m_lastTime = 0;
	public bool					m_bGameEnded = false;
	/// <summary>
	/// Set once all living players have loaded; gates AllReceiveNotifyLost and CheckLoaded, and
	/// decides whether an app pause interrupts or disconnects.
	/// </summary>
	private bool				m_bLevelReady = false;
	/// <summary>
	/// Set by OnNetworkLoadingBegin; separates lobby disconnects, where the record is removed, from
	/// in-game drops, where the record is kept and marked dead.
	/// </summary>
	private bool				m_bLevelLoadStart = false;
	private string				m_gameId;
	private bool				m_bAttemptedSurrender = false;
	/// <summary>
	/// Winner's player number from GameOver; -1 after a voluntary disconnect in SurrenderGame.
	/// </summary>
	public  int 				m_winner = -1;

	/// <summary>
	/// Counts down from the most recent interruption start across all players, so a new pause
	/// restarts the wait. Example: limit 20, latest interruption at 100s, now 112s, result 8; after
	/// 120s it clamps to 0.
	/// </summary>
	public float GetWaitingTimeLeft()
	{
		float latestTime = 0.0f;
		
		foreach (PlayerRec rec in m_players)
		{
			if (rec.timeInterrupted > latestTime)
			{
				latestTime = rec.timeInterrupted;
			}
		}
		
		return Mathf.Max(0.0f, m_interruptedWaitTime - (JALVANEXTime.realtimeSinceStartup - latestTime));
	}

	/// <summary>
	/// Destroys the local instance's GameObject and clears the static reference.
	/// </summary>
	public static void TearDownPlayers()
	{
		if (LocalPlayer)
		{
			Destroy(LocalPlayer.gameObject);
		}
		LocalPlayer = null;
	}

	// Use this for initialization
	void Awake()
	{
		// A second instance tears down the first before registering itself, so LocalPlayer never
		// points at two objects.
		if (LocalPlayer != null)
		{
			OnscreenLog.Log("*** WHUT!  there are 2 local netplayers??");
			TearDownPlayers();
		}

		m_players = new List<PlayerRec>();
		LocalPlayer = this;
		// Survives scene loads, so records made in the lobby carry into the level.
		DontDestroyOnLoad(this);
	}

	void Start()
	{
	}

	/// <summary>
	/// Remote copies get "Remote" appended to their object name; the local copy keeps its name.
	/// </summary>
	void OnPhotonInstantiate(PhotonMessageInfo msg)
	{
		if (photonView.isMine)
		{
			// local
		}
		else
		{
			name += "Remote";
		}
	}

	#region server-controlled state

	/// <summary>
	/// AddPlayer and RemovePlayer both mark m_bPlayersDirty on every list change.
	/// </summary>
	void AddPlayer(PlayerRec p)
	{
		m_players.Add(p);
		m_bPlayersDirty = true;
	}

	public void RemovePlayer(PlayerRec p)
	{
		m_players.Remove(p);
		m_bPlayersDirty = true;
	}

	[RPC]
	void GameOver(int winnerPlayerNum)
	{
		if (m_bGameEnded)
		{
			OnscreenLog.Log("ERR: multiple game over received, winner: " + winnerPlayerNum);
			return; // dupes
		}
		m_bGameEnded = true;
		LevelSetup.theLevel.MPGameOver();
		OnscreenLog.Log(" Player " + winnerPlayerNum + " won!");

		// send stats to evvolor
		PlayerRec winnerRec = GetPlayerFromNumber(winnerPlayerNum);
		string losers = string.Empty;
		List<long> nonwinners = new List<long>();
		foreach (PlayerRec nwrec in m_players)
		{
			if (nwrec != null && nwrec.number != winnerPlayerNum)
			{
				nonwinners.Add(nwrec.pid);
			}
		}
		nonwinners.Sort();
		for (int idx = 0; idx < nonwinners.Count; ++idx)
		{
			if (idx > 0)
			{
				losers += ",";
			}
			losers += nonwinners[idx].ToString();
		}
		string payload = "winner=" + winnerRec.pid + ";losers=" + losers;
		if (m_droppedPIDs != null && m_droppedPIDs.Count > 0)
		{
			m_droppedPIDs.Sort();

			payload += ";disconnects=";
			for (int idx = 0; idx < m_droppedPIDs.Count; ++idx)
			{
				if (idx > 0)
				{
					payload += ",";
				}
				payload += m_droppedPIDs[idx].ToString();
			}
		}

		OnscreenLog.Log("Telling evvolor about game end, with payload: ");
		OnscreenLog.Log(payload);

		// Each report adds a new transaction component to this GameObject, marking the game
		// complete with the host, player count and payload.
		EvvolorTransaction trans = gameObject.AddComponent<EvvolorTransaction>();
        trans.Method = "infected.game.reportGame";
        trans.SetParameter("gameId", m_gameId);
        trans.SetParameter("token", PlayerUser.Instance.Token);
        trans.SetParameter("hostId", m_hostId);
        trans.SetParameter("players", m_players.Count);
        trans.SetParameter("complete", 1);
        trans.SetParameter("payload", payload);
        trans.Call();

		m_winner = winnerPlayerNum;
		LevelSetup.theLevel.KillWorld();
	}

	/// <summary>
	/// Only the master decides, and only before game end. FindWinner(false) returns -1 while more
	/// than one player lives; otherwise GameOver goes to all clients, this one included.
	/// </summary>
	void CheckDeads()
	{
		if (m_bGameEnded)
		{
			return;
		}

		if (!PhotonNetwork.isMasterClient)
		{
			return;
		}

		int winner = FindWinner(false);
		if (winner < 0)
		{
			return;					// not done yet
		}
		photonView.RPC("GameOver", PhotonTargets.All, winner);
	}

	#endregion

	#region Player Local State reporting
	/// <summary>
	/// The master marks its own record and checks at once. Other clients broadcast to Others, so
	/// the master and every other client run AllReceiveNotifyLost for this sender.
	/// </summary>
	public void LocalNotifyLost()
	{
		OnscreenLog.Log("Net: LocalNotifyLost");
		if (PhotonNetwork.isMasterClient)
		{
			PlayerRec playerRec = GetPlayerFromNumber(GetMyPlayerNumber());
			playerRec.bDead = true;
			CheckDeads();
		}
		else
		{
			photonView.RPC("AllReceiveNotifyLost", PhotonTargets.Others);
		}
	}

	[RPC]
	void AllReceiveNotifyLost(PhotonMessageInfo msg)
	{
		if (!m_bLevelReady)
		{
			Debug.LogError("ERR: AllReceiveNotifyLost received before level was ready");
			return;
		}
		if (msg.sender == null)
		{
			Debug.LogError("ERR: AllReceiveNotifyLost, msg has no sender");
			return;
		}
		PlayerRec lostPlayerRec = GetPlayerFromPhotonPlayer(msg.sender);
		if (lostPlayerRec == null)
		{
			Debug.LogError("ERR: AllReceiveNotifyLost, no Player record found for lost player");
			return;
		}
		lostPlayerRec.bDead = true;
		lostPlayerRec.unitRecords.numDeadVIPs = LevelSetup.theLevel.GetVIPCount();
		OnscreenLog.Log("Player " + lostPlayerRec.number + ", " + lostPlayerRec.name + " was killed");
		CheckDeads();
	}

	[RPC]
	void ClientUpdateTime(int newTime)
	{
		LevelSetup.theLevel.UpdateTime(newTime);
	}

	/// <summary>
	/// Among living players, fewest dead VIPs wins and higher funds break ties; equal VIPs and
	/// funds with the leader sets bTieFound. Because leastdead starts at 10, a player with 10 or
	/// more dead VIPs is never chosen. Example: A 1 dead/500 funds, B 1 dead/700 funds gives B; a C
	/// with 0 dead beats both.
	/// </summary>
	private int FindWinner(bool bTimeUp)
	{
		if (!PhotonNetwork.isMasterClient)
		{
			return -1;
		}
		int highscore = -999999999;
		int leastdead = 10;
		int curMax = -1;
		bool bTieFound = false;
		int numAlive = 0;

		OnscreenLog.Log("Checking for win in CheckDeads()...");
		foreach (PlayerRec playerRec in m_players)
		{
			if (playerRec != null)
			{
				if (!playerRec.bDead)
				{
					++numAlive;
					int vipDeaths = playerRec.unitRecords.numDeadVIPs;
					if (vipDeaths < leastdead)
					{
						highscore = playerRec.funds;
						leastdead = vipDeaths;
						curMax = playerRec.number;
						bTieFound = false;
					}
					else if (vipDeaths == leastdead)
					{
						int funds = playerRec.funds;
						if (funds > highscore)
						{
							highscore = funds;
							leastdead = vipDeaths;
							curMax = playerRec.number;
							bTieFound = false;
						}
						else if (funds == highscore)
						{
							bTieFound = true;
						}
					}
				}
				else
				{
					OnscreenLog.Log("dead: " + playerRec.name);
				}
			}
		}
		// A tie, or more than one survivor before time is up, keeps the game going only while the
		// room holds more than one Photon player; a lone client gets curMax, which is -1 if nobody
		// is alive.
		if (bTieFound || ((!bTimeUp) && numAlive > 1))
		{
			if (PhotonNetwork.playerList.Length > 1)
			{
				return -1; // game is not over
			}
		}
		return curMax;
	}

	/// <summary>
	/// Called with the remaining time. Each new whole second goes to the other clients. At zero or
	/// below the time-up rules pick a winner; a tie returns without ending, so the check repeats on
	/// the next call. Otherwise, while an interruption is pending, players away past the limit are
	/// dropped.
	/// </summary>
	public void ServerUpdateTime(float currTime)
	{
		if (m_bGameEnded)
		{
			return;
		}

		int iTime = (int)currTime;
		if (iTime != m_lastTime)
		{
			// send you time to players ...
			photonView.RPC("ClientUpdateTime", PhotonTargets.Others, iTime);
			m_lastTime = iTime;
		}
		if (currTime <= 0.0f)
		{
			// time is up, check for winners
			int winner = FindWinner(true);
			if (winner < 0)
			{
				// tied, "goto modifier"
				Debug.Log("** MP TIE FUDGE!");
				currTime = 0.5f;
				return;
			}
			photonView.RPC("GameOver", PhotonTargets.All, winner);
		}
		// server time checks
		else if (m_bWaitingInterrupted)
		{
			foreach (PlayerRec rec in m_players)
			{
				// See if anyone waited too long and just kill his ass
				if (rec != null && rec.timeInterrupted > 0.0f && !rec.bDead)
				{
					if (JALVANEXTime.realtimeSinceStartup - rec.timeInterrupted > m_interruptedWaitTime)
					{
						PhotonNetwork.CloseConnection(rec.connection);
						KillPlayer(rec);
						// Setting -1 keeps this player from being processed again and lets
						// CheckForInterrupted end the wait.
						rec.timeInterrupted = -1.0f;
					}
				}
			}
			
			CheckForInterrupted();
		}
	}

	/// <summary>
	/// Only the master broadcasts a kill, and it reaches every client, the master included.
	/// </summary>
	private void KillPlayer(PlayerRec rec)
	{
		if (PhotonNetwork.isMasterClient && rec != null)
		{
			photonView.RPC("ClientRcvKillPlayer", PhotonTargets.All, rec.number);
		}
	}

	[RPC]
	void ClientRcvKillPlayer(int playerNum)
	{
		if (playerNum == GetMyPlayerNumber())
		{
			LocalNotifyLost();
		}
		else
		{
			PlayerRec killedRec = GetPlayerFromNumber(playerNum);
			if (killedRec != null)
			{
				killedRec.bDead = true;
				killedRec.unitRecords.numDeadVIPs = LevelSetup.theLevel.GetVIPCount();
				killedRec.timeInterrupted = -1.0f;
			}
		}

		if (m_bWaitingInterrupted)
		{
			CheckForInterrupted();
		}

		CheckDeads();
	}
	#endregion

	#region State accessors
	public string GetPlayerName()																				{ return GetPlayerFromNumber(m_playerNum).name; }
	public int GetMyPlayerNumber()																				{ return m_playerNum; }
	/// <summary>
	/// Lookups scan the list and return the first match, or null.
	/// </summary>
	public PlayerRec GetPlayerFromPhotonPlayer(PhotonPlayer networkPlayer) { foreach (PlayerRec rec in m_players) { if (rec.connection == networkPlayer) { return rec; } }  return null; }
	public PlayerRec GetPlayerRecordFromPID(long pid) { foreach (PlayerRec rec in m_players) { if (rec.pid == pid) { return rec; } }  return null; }
	/// <summary>
	/// Returns null when idx is at or past the list's end.
	/// </summary>
	public PlayerRec GetPlayerRecordIdx(int idx) { if (idx < m_players.Count) return m_players[idx];  return null; }
	public PlayerRec GetPlayerFromNumber(int playerNum)															{ foreach (PlayerRec rec in m_players) { if (rec.number == playerNum) { return rec; } }	return null; }
	public int GetNumPlayersAlive() { int numAlive = 0; foreach (PlayerRec rec in m_players) { if (!rec.bDead) { ++numAlive; } } return numAlive; }
	public int GetNumPlayers() { return m_players.Count; }

	/// <summary>
	/// Creates unitRecords on first request, so a known player always gets a record; an unknown
	/// number gives null.
	/// </summary>
	public NetUnitsData.UnitRecords GetPlayerUnitRecords(int playerNum)
	{
		PlayerRec player = GetPlayerFromNumber(playerNum);
		if (player != null)
		{
			if (player.unitRecords == null)
			{
				player.unitRecords = new NetUnitsData.UnitRecords();
			}
			return player.unitRecords;
		}
		return null;
	}
	
	#endregion

	#region Connection and Registration
	/// <summary>
	/// The room creator becomes player 0 and the host. It registers itself locally without an RPC
	/// because it is the master, then fetches a game id.
	/// </summary>
	void OnCreatedRoom()
	{
		OnscreenLog.Log("Started server, i am player 0");
		m_playerNum = 0;
		m_hostId = PlayerUser.Instance.PID;
		LocalRegisterPlayer(PlayerUser.Instance.PlayerData["name"].AsString());

		GetGameID();
	}

	/// <summary>
	/// Success and failure both end in GameIdBroadcast, so the master always ends up with some id.
	/// </summary>
	private void GetGameID()
	{
		EvvolorTransaction trans = gameObject.AddComponent<EvvolorTransaction>();
        trans.Method = "infected.game.newGame";
        trans.CallbackSuccess = this.GetGameIdResponse;
        trans.CallbackFailure = this.GetGameIdFailure;
        trans.Call();
	}

	private void GetGameIdResponse(EvvolorTransaction trans)
	{
		m_gameId = trans.ResponseData["id"].AsString();
		GameIdBroadcast();
	}

	private void GetGameIdFailure(EvvolorTransaction trans)
	{
		// generate a random alphanumeric id
		const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ1234567890";
		// Fallback id of 32 characters drawn at random from the 36-symbol set.
		char[] newId = new char[32];
		for (int idx = 0; idx < 32; ++idx)
		{
			newId[idx] = chars[UnityEngine.Random.Range(0, chars.Length)];
		}
		m_gameId = new string(newId);
		GameIdBroadcast();
	}

	/// <summary>
	/// Goes to Others only; players joining later get the id from RegisterPlayer or RequestGameID.
	/// </summary>
	private void GameIdBroadcast()
	{
		m_hostId = PlayerUser.Instance.PID;
		photonView.RPC("ClientReceiveGameId", PhotonTargets.Others, m_gameId, m_hostId);
	}

	[RPC]
	void ClientReceiveGameId(string token, long hostId)
	{
		Debug.Log("Received game id: " + token);
		m_gameId = token;

		Debug.Log("Received host id: " + hostId);
		m_hostId = hostId;
	}

	void OnLeftRoom()
	{
		OnscreenLog.Log("NetPlayer - Left room");
		HandleLeaveGame();
	}

	void OnDisconnectedFromPhoton()
	{
		OnscreenLog.Log("NetPlayer - Disconnected from Photon");
		HandleLeaveGame();
	}

	/// <summary>
	/// Clears all records and the player number. The alert and return to the main menu happen only
	/// for an unexpected exit: loading had started, the game had not ended and the player had not
	/// surrendered.
	/// </summary>
	private void HandleLeaveGame()
	{
		m_playerNum = -1;
		m_players = new List<PlayerRec>();
		m_bPlayersDirty = true;

		if (!m_bGameEnded && !m_bSurrendered && m_bLevelLoadStart)
		{
			AutoCreatedSingleton<JALVANEXEtcetera>.Instance.ShowAlertWithTitleMessageOneButton(
				m_disconnectedTitle,
				m_disconnectedMsg,
				m_disconnectedOK);
			LoadingHelpers.ReturnToMain();
		}
	}

	/// <summary>
	/// Before level loading the record is removed. During play it is kept but marked dead, with all
	/// VIPs dead, zero funds and ready set, so loaded, ready and winner checks stop waiting on it.
	/// After game end the drop is only logged.
	/// </summary>
	void OnPhotonPlayerDisconnected(PhotonPlayer player)
	{
		PlayerRec playerRec = GetPlayerFromPhotonPlayer(player);
		if (playerRec == null)
		{
			OnscreenLog.Log("WTF?!  player disconnected that we know nothing about?!  " + player.name);
			return;
		}

		// if a player was interrupted when he left, clear that
		if (playerRec.timeInterrupted > 0.0f)
		{
			playerRec.timeInterrupted = -1.0f;
			CheckForInterrupted();
		}

		if (!m_bLevelLoadStart)
		{
			// disconned in a pre-login UI state
			RemovePlayer(playerRec);
		}
		else if (!m_bGameEnded)
		{
			if (m_droppedPIDs == null)
			{
				m_droppedPIDs = new List<long>();
			}
			// Each PID is recorded once, so a repeated disconnect does not rerun the death checks.
			if (m_droppedPIDs.Contains(playerRec.pid))
			{
				OnscreenLog.Log("duplicate disconnected player? " + playerRec.pid);
				return;
			}

			if (playerRec != null)
			{
				m_droppedPIDs.Add(playerRec.pid);
				playerRec.bDead = true;
				if (playerRec.unitRecords != null)
				{
					playerRec.unitRecords.numDeadVIPs = LevelSetup.theLevel.GetVIPCount();
				}
				playerRec.funds = 0;
				playerRec.bReady = true;
			}

			CheckDeads();
			// CheckLoaded counts dead players as loaded, so loading completes if the dropped
			// player was the last one pending.
			CheckLoaded();		// if a player loads and then leaves...
		}

		if (playerRec != null)
		{
			OnscreenLog.Log(playerRec.name + " left the game");
		}
		else
		{
			OnscreenLog.Log("Player disconnected: " + player.name + " NULL REC!!!");

		}
	}

	/// <summary>
	/// A new master that had no number takes a free one from 0 to 3 and writes it into its own
	/// record, makes sure a game id exists or rebroadcasts it before loading, and reruns the
	/// loaded, death and ready checks the old master left pending. Others that loaded before the
	/// level was ready resend AllNotifyLoaded so the new master counts them.
	/// </summary>
	void OnMasterClientSwitched(PhotonPlayer newMaster)
	{
		OnscreenLog.Log("MasterClient switched to: " + newMaster.name);
		if (newMaster == PhotonNetwork.player)
		{
			OnscreenLog.Log("Its supposed to be me.  Am I master? " + PhotonNetwork.isMasterClient);
			if (GetMyPlayerNumber() < 0)
			{
				// assign a random player number that is not taken
				for (int idx = 0; idx < 4; ++idx)
				{
					bool bTaken = false;
					foreach (PlayerRec rec in m_players)
					{
						if (rec.number == idx)
						{
							bTaken = true;
							break;
						}
					}
					if (!bTaken)
					{
						m_playerNum = idx;
						break;
					}
				}

				foreach (PlayerRec rec in m_players)
				{
					if (rec.connection == PhotonNetwork.player)
					{
						rec.number = m_playerNum;
					}
				}
			} // end if this is a minder as well as the new master
			
			if (m_gameId == null || m_gameId.Length == 0)
			{
				GetGameID();
			}
			else if (!m_bLevelLoadStart)
			{
				GameIdBroadcast();
			}
			
			if (m_players.Count > 0)
			{
				CheckLoaded();
				CheckDeads();
				if (m_bLevelReady)
				{
					CheckReady();
				}
			}
		}
		else if (!m_bLevelReady && GetPlayerFromPhotonPlayer(PhotonNetwork.player) != null && GetPlayerFromPhotonPlayer(PhotonNetwork.player).bLoaded)
		{
			// it is someone else's turn to be queen bitch.  Re-tell him that I'm loaded
			photonView.RPC("AllNotifyLoaded", PhotonTargets.All);
		}
	}

	/// <summary>
	/// A non-master adds its own record with number -1 and sends its profile to the master, which
	/// replies with VerifyRegistration; the creator registers in OnCreatedRoom instead.
	/// </summary>
	void OnJoinedRoom()
	{
		OnscreenLog.Log("JOINED ROOM: am i master? " + PhotonNetwork.isMasterClient);

		if (!PhotonNetwork.isMasterClient)
		{
			PlayerRec myRec = LocalRegisterPlayer(PlayerUser.Instance.PlayerData["name"].AsString());
			OnscreenLog.Log("Sending my name to server" + myRec.name + " PID:" + PlayerUser.Instance.PID + "plat:" + OnlineUtility.Platform);

			OnscreenLog.Log(" TEMPSKIN SEND MY: " + myRec.customZombieString);

			float lat, lng;
			PlayerUser.GetLocation(out lat, out lng);


			photonView.RPC("RegisterPlayer", PhotonTargets.MasterClient, myRec.name, PlayerUser.Instance.PID, lat, lng, myRec.numInfected, myRec.numCarried, myRec.level, (int)(OnlineUtility.Platform), GetPlayerFromNumber(GetMyPlayerNumber()).customZombieString);
		}
	}

	/// <summary>
	/// Fills a record from the local profile and Photon player. Its number is m_playerNum: 0 for
	/// the creator, -1 for a joiner until verified.
	/// </summary>
	private PlayerRec LocalRegisterPlayer(string name)
	{
		PlayerRec pRec = new PlayerRec();
		pRec.name = name;
		pRec.pid = PlayerUser.Instance.PID;
		pRec.number = m_playerNum;
		pRec.connection = PhotonNetwork.player;
		pRec.clientType = (int)(OnlineUtility.Platform);
		
		pRec.customZombieString = MktZombieSave.GetMktZombieNetworkString();
		pRec.numInfected = PlayerUser.Instance.PlayerData["infected"].AsInt();
		pRec.numCarried = PlayerUser.Instance.PlayerData["carrying"].AsInt();
		pRec.level = PlayerUser.Instance.PlayerData["level"].AsInt();
		PlayerUser.GetLocation(out pRec.lat, out pRec.lng);
		
		OnscreenLog.Log("TEMPSKIN: " + pRec.customZombieString);
		OnscreenLog.Log("NetPlayer created " + name + "plat:" + pRec.clientType);
		
		AddPlayer(pRec);
		return pRec;
	}

	[RPC]
	void RegisterPlayer(string name, long pid, float lat, float lng, int infected, int carrying, int level, int clientType, string customZombieString, PhotonMessageInfo info)
	{
		PlayerRec pRec = new PlayerRec();
		pRec.name = name;
		pRec.pid = pid;
		pRec.clientType = clientType;
		pRec.connection = info.sender;
		pRec.customZombieString = customZombieString;
		pRec.numInfected = infected;
		pRec.numCarried = carrying;
		pRec.lat = lat;
		pRec.lng = lng;
		pRec.level = level;

		pRec.number = -1;
		int curMatch = 0;
		while (pRec.number < 0)
		{
			bool bFound = false;
			foreach (PlayerRec rec in m_players)
			{
				if (rec.number == curMatch)
				{
					bFound = true;
					break;
				}
			}
			if (!bFound)
			{
				pRec.number = curMatch;
			}
			++curMatch;
		}

		OnscreenLog.Log("OPP TEMPSKIN: " + pRec.customZombieString);

		AddPlayer(pRec);
		OnscreenLog.Log("Registered player " + name + " plat:" + clientType);
		OnscreenLog.Log("Num players i know about: " + m_players.Count);
		if (PhotonNetwork.isMasterClient)
		{
			photonView.RPC("VerifyRegistration", info.sender, pRec.number);
			if (m_gameId != null)
			{
				photonView.RPC("ClientReceiveGameId", info.sender, m_gameId, PlayerUser.Instance.PID);
			}
			
			// broadcast this player...
			foreach (PlayerRec rec in m_players)
			{
				if (rec != null && rec.number != pRec.number)
				{
					// The master skips itself, having already added the newcomer above.
					if (rec.number != GetMyPlayerNumber())
					{
						OnscreenLog.Log("Sending new player " + pRec.name + "(PID " + pRec.pid + " t:" + rec.clientType + ") to player " + rec.number);
						photonView.RPC("RegisterPlayerWNumber", rec.connection, pRec.name, pRec.number, pRec.pid, pRec.connection.ID, pRec.lat, pRec.lng, pRec.numInfected, pRec.numCarried, pRec.level, false, pRec.clientType, pRec.customZombieString);
					}
					
					OnscreenLog.Log("Sending old player " + rec.name + "(PID " + rec.pid + " t:" + rec.clientType + ") to player " + pRec.number);
					photonView.RPC("RegisterPlayerWNumber", info.sender, rec.name, rec.number, rec.pid, rec.connection.ID, rec.lat, rec.lng, rec.numInfected, rec.numCarried, rec.level, rec.bLobbyReady, rec.clientType, rec.customZombieString);
				}
			}
		}
	}

	[RPC]
	void RegisterPlayerWNumber(string name, int num, long PID, int netplayerID, float lat, float lng, int infected, int carrying, int level, bool bLobbyReady, int clientType, string customZombieString, PhotonMessageInfo info)
	{
		PlayerRec pRec = new PlayerRec();
		pRec.name = name;
		pRec.pid = PID;
		pRec.number = num;
		pRec.clientType = clientType;
		pRec.bLobbyReady = bLobbyReady;
		foreach (PhotonPlayer photonPlayer in PhotonNetwork.playerList)
		{
			if (photonPlayer.ID == netplayerID)
			{
				pRec.connection = photonPlayer;
				break;
			}
		}
		pRec.customZombieString = customZombieString;
		pRec.numInfected = infected;
		pRec.numCarried = carrying;
		pRec.lat = lat;
		pRec.lng = lng;
		pRec.level = level;

		OnscreenLog.Log("OPP TEMPSKIN2: " + pRec.customZombieString);

		AddPlayer(pRec);
		OnscreenLog.Log("Registered player received from server" + name + "(" + PID + ") " + num);
		OnscreenLog.Log("Num players i know about: " + m_players.Count);
	}

	[RPC]
	void VerifyRegistration(int playerNum)
	{
		PlayerRec pRec = GetPlayerFromNumber(GetMyPlayerNumber());
		OnscreenLog.Log("Verified " + GetPlayerName() + " as player " + playerNum);
		m_playerNum = playerNum;
		pRec.number = playerNum;
	}
	#endregion

	#region Misc. Game play

	/// <summary>
	/// A first surrender with two or fewer players alive marks all VIPs dead, zeroes funds and
	/// calls LoseGame, so the player ranks last. With more than two alive, or on a second call, it
	/// disconnects and sets m_winner to -1. m_bSurrendered suppresses the disconnect alert either
	/// way.
	/// </summary>
	public void SurrenderGame()
	{
		m_bSurrendered = true;

		// last 2 players surrending, or we're dead
		if (LocalPlayer.GetNumPlayersAlive() > 2 || m_bAttemptedSurrender)
		{
			PhotonNetwork.Disconnect();
			m_winner = -1; // affirmative disconnection
			LevelSetup.theLevel.KillWorld();
		}
		else
		{
			// honorably lose so we can get on winlosestreak board ... who decided this?
			m_bAttemptedSurrender = true;
			PlayerRec pRec = GetPlayerFromNumber(GetMyPlayerNumber());
			pRec.unitRecords.numDeadVIPs = LevelSetup.theLevel.GetVIPCount();
			pRec.funds = 0;
			LevelSetup.theLevel.LoseGame();
		}
	}

	/// <summary>
	/// Sends straight to the target's connection; the receiver passes t and the sender's record to
	/// MPAttacks.HandleAttack.
	/// </summary>
	public void AttackPlayerSend(int t, int playerNum)
	{
		OnscreenLog.Log("sending attack " + t + " to " + playerNum);
		PlayerRec pRec = GetPlayerFromNumber(playerNum);
		photonView.RPC("AttackPlayerReceive", pRec.connection, t);
	}

	[RPC]
	void AttackPlayerReceive(int t, PhotonMessageInfo info)
	{
		OnscreenLog.Log("Received attack " + t);
		PlayerRec enemyPlayer = GetPlayerFromPhotonPlayer(info.sender);
		MPAttacks.inst.HandleAttack(t, enemyPlayer);
	}

	[RPC]
	public void RequestGameID(PhotonMessageInfo info)
	{
		if (PhotonNetwork.isMasterClient)
		{
			if(m_gameId == null || m_gameId.Length == 0)
			{
				GetGameID();
				return;
			}

			photonView.RPC("ClientReceiveGameId", info.sender, m_gameId, PlayerUser.Instance.PID);
		}
	}

	/// <summary>
	/// Needs at least two players, all lobby-ready.
	/// </summary>
	public bool CheckLobbyReady()
	{
		if (m_players.Count < 2)
		{
			return false;
		}
		
		foreach (PlayerRec rec in m_players)
		{
			if (!rec.bLobbyReady)
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Without a game id this only asks the master and returns, so the caller must call again once
	/// the id arrives. Others are notified only on the first successful call.
	/// </summary>
	public void SetLobbyReady()
	{
		if (m_gameId == null || m_gameId.Length == 0)
		{
			// make sure I have a game id before I start this process
			photonView.RPC("RequestGameID", PhotonTargets.MasterClient);
			return;
		}

		PlayerRec pRec = GetPlayerFromNumber(m_playerNum);
		if (pRec.bLobbyReady)
		{
			return; // no dupes
		}
		pRec.bLobbyReady = true;
		photonView.RPC("NotifyOthersSetLobbyReady", PhotonTargets.Others);
	}

	[RPC]
	void NotifyOthersSetLobbyReady(PhotonMessageInfo info)
	{
		PlayerRec pRec = GetPlayerFromPhotonPlayer(info.sender);
		if (pRec != null)
		{
			pRec.bLobbyReady = true;
		}
	}

	/// <summary>
	/// Master only: starts the invasion once every living player is ready, and never twice.
	/// </summary>
	private void CheckReady()
	{
		if (LevelSetup.theLevel.InvasionStarted)
		{
			return;
		}

		if (PhotonNetwork.isMasterClient)
		{
			foreach (PlayerRec rec in m_players)
			{
				if (!rec.bDead && !rec.bReady)
				{
					return;
				}
			}
			LevelSetup.theLevel.StartInvasion();
		}
	}

	/// <summary>
	/// Master only, until the level is ready; dead players count as loaded. Completion sets
	/// m_bLevelReady and broadcasts ClientNotifyAllLoaded to every client, the master included.
	/// </summary>
	private void CheckLoaded()
	{
		if (m_bLevelReady)
		{
			return;
		}

		if (PhotonNetwork.isMasterClient)
		{
			foreach (PlayerRec rec in m_players)
			{
				OnscreenLog.Log("CheckLoaded: " + rec.name + " loaded: " + rec.bLoaded + " dead: " + rec.bDead);
				if (!rec.bLoaded && !rec.bDead)
				{
					return;
				}
			}
			m_bLevelReady = true;
			photonView.RPC("ClientNotifyAllLoaded", PhotonTargets.All);
		}
	}

	/// <summary>
	/// The master marks itself directly. Others broadcast to All, so their own copy also marks
	/// them, but CheckReady acts only on the master.
	/// </summary>
	public void SetReady()
	{
		if (PhotonNetwork.isMasterClient)
		{
			PlayerRec pRec = GetPlayerFromPhotonPlayer(PhotonNetwork.player);
			if (pRec != null)
			{
				pRec.bReady = true;
			}
			CheckReady();
		}
		else
		{
			photonView.RPC("SetReadyReceive", PhotonTargets.All);
		}
	}	
	
	[RPC]
	void SetReadyReceive(PhotonMessageInfo info)
	{
		PlayerRec pRec = GetPlayerFromPhotonPlayer(info.sender);
		if (pRec != null)
		{
			pRec.bReady = true;
		}
		CheckReady();
	}

	[RPC]
	void AllNotifyLoaded(PhotonMessageInfo info)
	{
		OnscreenLog.Log("NETWORK: player " + info.sender.name + " is done loading.");
		PlayerRec pRec = GetPlayerFromPhotonPlayer(info.sender);
		if (pRec != null)
		{
			pRec.bLoaded = true;
		}
		CheckLoaded();
	}

	[RPC]
	void ClientNotifyAllLoaded()
	{
		m_bLevelReady = true;
		PhotonNetwork.Instantiate(m_NetUnitsDataObj, Vector3.zero, Quaternion.identity, 0);
		LevelSetup.theLevel.MPReady();
		ReportFunds(SingletonPhotonBehavior<HumanPlacement>.Instance.Funds);

		// tell evvolor that game is started
		OnscreenLog.Log("Telling evvolor about game start");
		string payload = "winner=0;losers=0";

		// send stats to evvolor
		EvvolorTransaction trans = gameObject.AddComponent<EvvolorTransaction>();
        trans.Method = "infected.game.reportGame";
        trans.SetParameter("gameId", m_gameId);
        trans.SetParameter("token", PlayerUser.Instance.Token);
        trans.SetParameter("hostId", m_hostId);
        trans.SetParameter("players", m_players.Count);
        trans.SetParameter("complete", 0);
        trans.SetParameter("payload", payload); // hijack this field for informational purposes
        trans.Call();
	}

	/// <summary>
	/// Marks that level loading began; from here on, disconnects keep records and may trigger the
	/// alert.
	/// </summary>
	void OnNetworkLoadingBegin()
	{
		OnscreenLog.Log("Level Load started");
		m_bLevelLoadStart = true;
	}

	/// <summary>
	/// The loaded notice goes to All so the master counts itself. The tutorial scene loads
	/// additively when the profile's tutorial count is below 1 or the debug preference is set.
	/// </summary>
	void OnNetworkLoadedLevel()
	{
		if (!PhotonNetwork.connected)
		{
			return;
		}
		
		// My local state is done loading the map
		photonView.RPC("AllNotifyLoaded", PhotonTargets.All);

		if (PlayerUser.Instance.PlayerData["extra"]["IGMPTut"].AsInt() < 1 || PlayerPrefs.GetInt("DEBUG_MPTutorial", 0) > 0)
		{
			Application.LoadLevelAdditiveAsync("MP_Tutorial");
		}
	}

	[RPC]
	void ReportFundsRemote(int playerNumber, int funds)
	{
		PlayerRec pRec = GetPlayerFromNumber(playerNumber);
		if (pRec == null)
		{
			return;
		}
		pRec.funds = funds;
		if (PhotonNetwork.isMasterClient)
		{
			photonView.RPC("ReportFundsRemote", PhotonTargets.Others, playerNumber, funds);
		}
	}

	/// <summary>
	/// Skipped until a player number is assigned. The master broadcasts; others send to the master,
	/// which relays.
	/// </summary>
	public void ReportFunds(int funds)
	{
		if (m_playerNum < 0)
		{
			return;
		}
		
		PlayerRec pRec = GetPlayerFromNumber(m_playerNum);
		pRec.funds = funds;
		if (PhotonNetwork.isMasterClient)
		{
			photonView.RPC("ReportFundsRemote", PhotonTargets.Others, pRec.number, funds);
		}
		else
		{
			photonView.RPC("ReportFundsRemote", PhotonTargets.MasterClient, pRec.number, funds);
		}
	}

	[RPC]
	void InterruptReceive(PhotonMessageInfo info)
	{
		OnscreenLog.Log("*** client interrupted: " + info.sender.name);
		if (m_bGameEnded || m_bSurrendered)
		{
			return;
		}
		
		PlayerRec rec = GetPlayerFromPhotonPlayer(info.sender);
		if (rec.bDead)
		{
			photonView.RPC("ClientRcvKillPlayer", info.sender, rec.number);
		}
		else
		{
			rec.timeInterrupted = JALVANEXTime.realtimeSinceStartup;
			m_bWaitingInterrupted = true;
			PauseHandler.PauseGameNoMenu();
		}
	}

	[RPC]
	void InterruptRetReceive(PhotonMessageInfo info)
	{
		OnscreenLog.Log("*** client returned: " + info.sender.name);
		PlayerRec rec = GetPlayerFromPhotonPlayer(info.sender);
		if (rec.bDead)
		{
			photonView.RPC("ClientRcvKillPlayer", info.sender, rec.number);
		}
		else
		{
			rec.timeInterrupted = -1.0f;
			CheckForInterrupted();
		}
	}
	
	/// <summary>
	/// A positive timeInterrupted means still away, while -1 or 0 means not. Once none remain, the
	/// disconnected HUD is hidden and the game unpaused.
	/// </summary>
	private void CheckForInterrupted()
	{
		foreach (PlayerRec rec in m_players)
		{
			if (rec.timeInterrupted > 0.0f)
			{
				return;
			}
		}
		
		m_bWaitingInterrupted = false;
		
		HUDManager.Hud.m_HUDMPDisconnected.gameObject.active = false;
		PauseHandler.UnpauseGame();
	}

	#endregion

	#region OS level device Pausing

	/// <summary>
	/// In a ready level, pausing sends InterruptReceive and flushes at once so the message leaves
	/// before the app suspends; resuming sends InterruptRetReceive. Before the level is ready, any
	/// pause change while connected disconnects.
	/// </summary>
	void OnApplicationPause(bool paused)
	{
		if (PhotonNetwork.connected)
		{
			if (m_bLevelReady)
			{
				if (paused)
				{
					photonView.RPC("InterruptReceive", PhotonTargets.Others);
					PhotonNetwork.SendOutgoingCommands();
				}
				else
				{
					//NOTE: server takes care of handling going back...
					photonView.RPC("InterruptRetReceive", PhotonTargets.Others);
				}
			}
			else
			{
				PhotonNetwork.Disconnect();
			}
		}
	}
	#endregion

	#region Nested Types

	/// <summary>
	/// One player's match state as every client holds it; the master's copy is the one used to
	/// decide loading, readiness and the winner.
	/// </summary>
	public class PlayerRec
	{
		public bool bLobbyReady = false;
		public string name;
		public int number;
		public long pid;
		public PhotonPlayer connection;
		public int funds;
		public bool bReady = false;
		public bool bLoaded = false;
		public bool bDead = false;
		/// <summary>
		/// Realtime when the player paused; -1 once cleared by return, timeout, kill or disconnect.
		/// </summary>
		public float timeInterrupted;
		public int clientType;
		public string customZombieString;
		public float lng;
		public float lat;
		public int numInfected;
		public int numCarried;
		public int level;
		public NetUnitsData.UnitRecords unitRecords;
	}

	#endregion
}
