/*
 * Runs quick-match over Photon. StartQuickMatch connects and sets SEARCHING. While the player is
 * connected and outside a room, Update tries each frame to join the best-ranked listed room. If
 * m_searchTimeout seconds pass without a join, it creates its own room instead. SearchState is
 * read and advanced by Update, the public calls and the Photon callbacks. Join failures, create
 * failures and disconnects during a search all loop back into StartQuickMatch.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ConnectQuickMatch : Photon.MonoBehaviour
{
	public const int MAX_PLAYERS = 4;
	public delegate string MatchMakeSetInfoDelegate();
	public delegate float MatchMakeRankingDelegate(string matchInfo);	
	/// <summary>
	/// Declaration order matters: OnDisconnectedFromPhoton treats every state from SEARCHING
	/// onward, including DISCONNECTED and INVALID, as a search to restart.
	/// </summary>
	public enum eSearchState {NONE, SEARCHING, FOUND, CONNECTING, CONNECTED, DISCONNECTED, INVALID};
	private string _gamePrefix = "v0.12";
	string serverName = "app.exitgamescloud.com";
	string appID = "YOUR_PHOTON_APP_ID";
	int serverPort = 5055;
	public MatchMakeSetInfoDelegate m_setInfoDelegate;
	public MatchMakeRankingDelegate m_matchMakeRankingDelegate;
	public bool bWaitForConfirmation = false;
	
	private string gamePrefix
	{
		// Rooms only match among players with the same prefix. A test build gets testv0.12, and
		// its rooms never pass the StartsWith check of a build using v0.12. The cheater flag is
		// checked first and wins over the test check.
		get {
			if (PlayerUser.Instance.PlayerData["extra"]["cheater"].AsInt() > 0) {
				return "chtr" + _gamePrefix;
			}
			// 0.x games are test games (until we store that someplace better)
			string ver = GlobalSettings.GetApplicationVersion();
			if(ver.StartsWith("0.") || ver == "[editor]")
			{
				return "test" + _gamePrefix;
			}
			else
			{
				return _gamePrefix;
			}
		}
	}
	
	// Accessors
	public eSearchState SearchState
	{
		get;
		private set;
	}
	
	HashSet<string> m_skippedSessions = new HashSet<string>();
	HashSet<string> m_failedHosts = new HashSet<string>();
	
	//--
	HostData m_selectedHost = null;
	float lastHostListRequest = 0.0f;
	public float hostListRefreshTimeout;

	float m_searchTimer;	
	public float m_searchTimeout = 3.5f; // how long before we go from searching as client -> server

	bool m_bErrorFindAgainRequested;
	
	// Use this for initialization
	void Awake()
	{
	}
	
	// Update is called once per frame
	void Update()
	{				
		// Force find everytime our last hostlist request was the error.
		if(m_bErrorFindAgainRequested)
		{
			// FindAgain goes through StartQuickMatch, which can overwrite lastHostListRequest. The
			// old value is saved and then moved forward by half of hostListRefreshTimeout.
			float backup = lastHostListRequest;
			FindAgain();
			lastHostListRequest = backup + hostListRefreshTimeout*0.5f;
			m_bErrorFindAgainRequested = false;
		}
			
		// While DISCONNECTED, each frame only drops any live connection and does no matching.
		if(SearchState == eSearchState.DISCONNECTED)
		{
			if(PhotonNetwork.connected)
			{
				PhotonNetwork.Disconnect();	
			}
			
			return;
		}
		
		if(PhotonNetwork.connected &&
			SearchState == eSearchState.SEARCHING)
		{
			if(PhotonNetwork.room == null)
			{
				// Search time counts only frames spent connected and outside a room. With the
				// default 3.5 s and 60 fps, that allows up to about 210 join attempts before
				// StartServer takes over.
				m_searchTimer += Time.deltaTime;
				if (m_searchTimer >= m_searchTimeout)
				{
					StartServer();
				}
				else
				{
                    JoinRandomRoom();
				} 
			}
			else
			{
				NetPlayer player = NetPlayer.LocalPlayer;
				if (player != null)
				{
					int numPlayers = player.GetNumPlayers();
					if(numPlayers > 1)
						SearchState = eSearchState.CONNECTED;
				}
			}
		}
	}
	
	public void StartQuickMatch()
	{
		if(!PhotonNetwork.connected)
		{
			OnscreenLog.Log("Starting quickmatch");
			
			// Connect to a Photon server on the default port
			
			Util_GameObject.FlurryEventWithPlayerLevel("menu_quickmatch");
			PhotonNetwork.sendRateOnSerialize = 7;
			PhotonNetwork.Connect(serverName, serverPort, appID);
			PhotonNetwork.playerName = PlayerUser.Instance.PlayerData["name"].AsString();
			lastHostListRequest = JALVANEXTime.realtimeSinceStartup;
		}
		else
		{
			// Calling this while connected acts as a restart. StopQuickMatch disconnects, and when
			// OnDisconnectedFromPhoton then sees SEARCHING or later, RestartQuickmatch reconnects
			// after two seconds.
			StopQuickMatch();
		}
		
		SearchState = eSearchState.SEARCHING;
		m_searchTimer = 0;
	}
	
	public void NotifyStartGame()
	{
		m_selectedHost = null;
		SearchState = eSearchState.NONE;
		
		// Needs a current room. Closing and hiding it stops further joins. With state NONE,
		// OnPhotonPlayerDisconnected no longer reopens it.
		PhotonNetwork.room.open = false;
		PhotonNetwork.room.visible = false;
	}
	
	public void StopQuickMatch()
	{
		OnscreenLog.Log("Stopping quickmatch");

		// Cancels any pending RestartQuickmatch, so a stopped search is not restarted.
		StopAllCoroutines();
		if(PhotonNetwork.connected)
		{
			if(PhotonNetwork.room != null)
			{
				PhotonNetwork.LeaveRoom();
			}
			PhotonNetwork.Disconnect();
		}

		m_selectedHost = null;
		SearchState = eSearchState.NONE;
	}

	public void JoinSelectedGame()
	{
		if(m_selectedHost != null)
		{
			SearchState = eSearchState.CONNECTING;
		}
	}
	
	public void FindAgain()
	{
		Debug.Log("QM: FIND AGAIN", "MP");
		// If we choose to skip the current, add it to the list of skipped
		if(m_selectedHost != null)
		{
			m_skippedSessions.Add(GetHostCompareString(m_selectedHost));
		}
		
		StartQuickMatch();
		
		// Wait until callbacks to determine what to do next.
	}
	
	string GetHostCompareString(HostData host)
	{
		// A null host maps to the fixed key INVALID. Otherwise the key is the first IP string
		// followed by the comment.
		if(host == null) return "INVALID";
		
		string otherstr = host.ip[0] + host.comment;
		return otherstr;
	}
	
	// start server, called upon timeout of quick match
	void StartServer()
	{
		if(PhotonNetwork.room == null)
		{
			OnscreenLog.Log("Starting server");
			
			string infoStr = string.Empty;
			if(m_setInfoDelegate != null)
			{
				infoStr = m_setInfoDelegate();
			}
			// The name has the form prefix|info|PID_random. JoinRandomRoom filters on the prefix,
			// ranks by the second field and uses the third to skip the player's own rooms. The
			// random value keeps successive rooms by one player distinct.
			PhotonNetwork.CreateRoom(gamePrefix + "|" + infoStr + "|" + PlayerUser.Instance.PID.ToString() + "_" + UnityEngine.Random.value, 
									true, true, (byte)MAX_PLAYERS);
			// CONNECTING ends Update's search loop. OnCreatedRoom then sets CONNECTED, while
			// OnPhotonCreateGameFailed restarts the search.
			SearchState = eSearchState.CONNECTING;
		}
	}
	
	void JoinRandomRoom()
	{
		Room[] rooms = PhotonNetwork.GetRoomList();
		
		// A candidate must match the prefix, have a free slot and never have failed a join. The
		// lowest non-negative score wins. With a ranking delegate, the player's own rooms score -1
		// and are dropped.
		Room bestRoom = null;
		float bestScore = 0;
		
		Debug.Log("ROOMS:", "MP");
		foreach(Room room in rooms)
		{
			Debug.Log("  ROOM: " + room.name + ", " + room.open + ", " + room.visible, "MP");
			if(room.name.StartsWith(gamePrefix))
			{
				if(room.playerCount < room.maxPlayers)
				{
					if(!m_failedHosts.Contains(room.name))
					{
						// determine the score for each match
						float myScore = 0;
						if(m_matchMakeRankingDelegate != null)
						{
							// Split the name into its info and numbers
							string[] name = room.name.Split('|');
							// A name with fewer than three fields keeps a score of 0 and stays a
							// candidate.
							if(name.Length >= 3)
							{
								string guid = name[2];
								if(guid.StartsWith(PlayerUser.Instance.PID.ToString() + "_"))
								{
									myScore = -1;
								}
								else
								{
									myScore = m_matchMakeRankingDelegate(name[1]);
								}
							}
						}
						else
						{
							myScore = UnityEngine.Random.Range(0f, 1f);
						}
						
						if(myScore >= 0)
						{
							// The null check admits the first candidate even though bestScore
							// starts at 0. After that, only a strictly lower score replaces it.
							// For example, scores 0.4, 0.2 and -1 pick the 0.2 room.
							if(bestRoom == null ||
								bestScore > myScore)
							{
								bestScore = myScore;
								bestRoom = room;
							}
						}
					}
				}
			}
		}
		
		if(bestRoom != null)
		{
			Dictionary<string, string> parameters = new Dictionary<string, string>();
			parameters.Add("room", bestRoom.name);
			parameters.Add("matchRank", bestScore.ToString());
			JALVANEXFlurry.LogEventWithParameters("MP_JoinRoom", parameters, false);
			// The name is kept so OnPhotonJoinGameFailed can add it to m_failedHosts, which
			// excludes that room from every later ranking.
			m_pendingRoom = bestRoom.name;
			PhotonNetwork.JoinRoom(bestRoom.name);
			SearchState = eSearchState.CONNECTING;
		}
	}
	
	private IEnumerator RestartQuickmatch()
	{
		yield return new WaitForSeconds(2);
		
		StartQuickMatch();
	}
	
	void OnDisconnectedFromPhoton()
	{
		OnscreenLog.Log("Disconnected from photon");
		// A state of SEARCHING or later means the drop happened mid-search, so a reconnect follows
		// after two seconds. From NONE, only an event is logged.
		if(SearchState >= eSearchState.SEARCHING)
		{
			OnscreenLog.Log("Post disconnect attempting new connect");
			StartCoroutine(RestartQuickmatch());
		}
		else
		{
			Util_GameObject.FlurryEventWithPlayerLevel("MP_dropped");
		}
	}
	
	string m_pendingRoom;
		
	void OnPhotonJoinGameFailed()
	{
		m_failedHosts.Add(m_pendingRoom);
		m_pendingRoom = null;
		
		OnscreenLog.Log("FAILED to join game, retrying");
		Util_GameObject.FlurryEventWithPlayerLevel("MP_connect_failed");
		
		// If still connected, only this room failed, so searching resumes with a fresh timer.
		// Otherwise the whole connection is redone.
		if(PhotonNetwork.connected)
		{
			SearchState = eSearchState.SEARCHING;
			m_searchTimer = 0;
		}
		else
		{
			StartQuickMatch();
		}
	}
	
	void OnFailedToConnectToPhoton()
	{
		OnscreenLog.Log("FAILED to connect to photon");
		Util_GameObject.FlurryEventWithPlayerLevel("MP_connect_photon_failed");
		AutoCreatedSingleton<JALVANEXEtcetera>.Instance.ShowAlertWithTitleMessageOneButton("Error", "Failed to connect to server.  Please try again in a bit.", "OK");
	}
	
	void OnConnectedToPhoton()
	{
		OnscreenLog.Log("Connect to photon successful");
		// Any room reported right after connecting is left, so Update's search starts outside a
		// room.
		if(PhotonNetwork.room != null)
		{
			OnscreenLog.Log("WTF: just connected photon, i'm in a room?");
			PhotonNetwork.LeaveRoom();
			Debug.Log("connectionStateDetailed: " + PhotonNetwork.connectionStateDetailed + " networkingPeer.PeerState: " + PhotonNetwork.networkingPeer.PeerState, "MP");
		}
	}
	
	void OnCreatedRoom()
	{
		OnscreenLog.Log("Create room successful");
		SearchState = eSearchState.CONNECTED;
	}
	
	void OnPhotonCreateGameFailed()
	{
		OnscreenLog.Log("FAILED to create room.  retrying connect");
		Util_GameObject.FlurryEventWithPlayerLevel("MP_CreateFailed");
		
		StartQuickMatch();
	}
	
	void OnPhotonPlayerConnected(PhotonPlayer player)
	{
		OnscreenLog.Log("New player connected: " + player.name + " am i master?" + PhotonNetwork.isMasterClient);
		// Only the master client changes visibility. At MAX_PLAYERS (4), the room is closed and
		// hidden so the lobby stops offering it.
		if(PhotonNetwork.isMasterClient && PhotonNetwork.playerList.Count >= MAX_PLAYERS)
		{
			OnscreenLog.Log("Changing room to be closed");
			PhotonNetwork.room.visible = false;
			PhotonNetwork.room.open = false;
		}
	}
	
	void OnPhotonPlayerDisconnected(PhotonPlayer player)
	{
		OnscreenLog.Log("player disconnected: " + player.name + " am i master?" + PhotonNetwork.isMasterClient);
		// A leaving player reopens the room, except in state NONE, as after NotifyStartGame or
		// StopQuickMatch.
		if(PhotonNetwork.isMasterClient && SearchState != eSearchState.NONE)
		{
			OnscreenLog.Log("Changing room to be open again: " + PhotonNetwork.playerList.Count);
			PhotonNetwork.room.visible = true;
			PhotonNetwork.room.open = true;
		}
	}
	
	void OnJoinedRoom()
	{
		OnscreenLog.Log("Joined Room am i master?" + PhotonNetwork.isMasterClient);
	}
	
	void OnJoinedLobby()
	{
		OnscreenLog.Log("Joined Lobby");
	}
	
	void OnLeftLobby()
	{
		OnscreenLog.Log("Left lobby");
	}
	
	void OnLeftRoom()
	{
		OnscreenLog.Log("Left Room");
	}
}
