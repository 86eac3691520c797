// Stand-in for Photon's PhotonNetwork: the client's connection, lobby, room and players, talking to the loopback relay of stubs/PhotonRelay.
// The relay's address is a setting: Connect(host, port, appId) keeps the code's host name and looks it up in EngineHost.HostMap
// (env GAME_HOST_MAP, e.g. "app.exitgamescloud.com=127.0.0.1:5055"); with no entry the connection fails, as with an unreachable server.
// Traffic runs in the player loop: a hidden kept object polls what arrived each frame and, every 1/sendRateOnSerialize seconds,
// sends the observed scripts of this client's views; both only while isMessageQueueRunning (what arrives meanwhile waits).
// Callbacks go by method name to every script, as Photon sends them.
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using PhotonRelay;
using UnityEngine;

public enum ConnectionState { Disconnected, Connecting, Connected }

// connectionStateDetailed: where the client is between the server, its lobby and a room
public enum PeerState { Disconnected, Connecting, ConnectedToMaster, JoinedLobby, Joining, Joined, Leaving }

public enum PhotonTargets { All, Others, MasterClient }

public static class PhotonNetwork
{
	// The game compares PhotonNetwork.PeerState.Disconnected with connectionState.
	public static class PeerState
	{
		public const ConnectionState Disconnected = ConnectionState.Disconnected;
	}

	// event codes carried by the relay
	const byte EvRpc = 1, EvSerialize = 2, EvInstantiate = 3;

	static readonly PhotonPlayer ms_player = new PhotonPlayer(-1, "");
	static readonly List<PhotonPlayer> ms_players = new List<PhotonPlayer>();
	static readonly List<Room> ms_roomList = new List<Room>();
	static readonly Dictionary<string, GameObject> ms_prefabs = new Dictionary<string, GameObject>();
	static readonly Stopwatch ms_clock = Stopwatch.StartNew();
	static global::PeerState ms_state;
	static Room ms_room;
	static int ms_master, ms_lastViewNumber;
	static double ms_timeOffset;
	static float ms_nextSerialize;
	static PhotonHandler ms_handler;

	public static readonly NetworkingPeer networkingPeer = new NetworkingPeer();
	public static int sendRateOnSerialize = 10;
	public static bool isMessageQueueRunning = true;

	public static ConnectionState connectionState { get { return networkingPeer.PeerState; } }
	public static global::PeerState connectionStateDetailed { get { return ms_state; } }
	public static bool connected { get { return networkingPeer.PeerState == ConnectionState.Connected; } }
	public static Room room { get { return ms_room; } }
	public static PhotonPlayer player { get { return ms_player; } }
	public static bool isMasterClient { get { return ms_room != null && ms_master == ms_player.ID; } }
	public static string playerName { get { return ms_player.name; } set { ms_player.name = value ?? ""; } }

	// Everyone in the room, this client too; a new list each call.
	public static PhotonPlayerList playerList
	{
		get
		{
			PhotonPlayerList list = new PhotonPlayerList();
			list.AddRange(ms_players);
			return list;
		}
	}

	// the relay's clock, in seconds, as this client estimates it
	internal static double time { get { return ms_clock.Elapsed.TotalSeconds + ms_timeOffset; } }

	internal static int PlayerCount { get { return ms_players.Count; } }

	public static void Connect(string serverAddress, int port, string appID)
	{
		if (connectionState != ConnectionState.Disconnected)
		{
			UnityEngine.Debug.LogWarning("PhotonNetwork.Connect: already connected or connecting");
			return;
		}
		if (!ms_handler)
		{
			GameObject go = new GameObject("PhotonMono");
			go.hideFlags = HideFlags.HideAndDontSave;
			Object.DontDestroyOnLoad(go);
			ms_handler = go.AddComponent<PhotonHandler>();
		}
		string address;
		if (!EngineHost.HostMap.TryGetValue(serverAddress, out address))
			UnityEngine.Debug.LogError("PhotonNetwork.Connect: no address is set for " + serverAddress + " (GAME_HOST_MAP)");
		if (address == null || !networkingPeer.Open(address))
		{
			networkingPeer.Post(NetworkingPeer.ConnectFailed);
			return;
		}
		ms_state = global::PeerState.Connecting;
	}

	public static void Disconnect()
	{
		if (connectionState == ConnectionState.Disconnected) return;
		Drop();
		networkingPeer.Post(NetworkingPeer.Disconnected);
	}

	public static Room[] GetRoomList() { return ms_roomList.ToArray(); }

	public static void CreateRoom(string roomName, bool isVisible, bool isOpen, byte maxPlayers)
	{
		if (!CanEnterRoom("CreateRoom")) return;
		ms_state = global::PeerState.Joining;
		networkingPeer.Send(RelayProtocol.Frame(RelayProtocol.CreateRoom, w =>
		{
			w.Write(roomName);
			w.Write(isVisible);
			w.Write(isOpen);
			w.Write(maxPlayers);
			w.Write(playerName);
		}));
	}

	public static void JoinRoom(string roomName)
	{
		if (!CanEnterRoom("JoinRoom")) return;
		ms_state = global::PeerState.Joining;
		networkingPeer.Send(RelayProtocol.Frame(RelayProtocol.JoinRoom, w => { w.Write(roomName); w.Write(playerName); }));
	}

	static bool CanEnterRoom(string call)
	{
		if (connected && ms_room == null && ms_state != global::PeerState.Joining && ms_state != global::PeerState.Leaving) return true;
		UnityEngine.Debug.LogError("PhotonNetwork." + call + ": the client must be connected and in the lobby (state " + ms_state + ")");
		return false;
	}

	public static void LeaveRoom()
	{
		if (ms_room == null || !connected)
		{
			UnityEngine.Debug.LogWarning("PhotonNetwork.LeaveRoom: not in a room");
			return;
		}
		ms_state = global::PeerState.Leaving;
		networkingPeer.Send(RelayProtocol.Frame(RelayProtocol.LeaveRoom));
	}

	// The master client drops a player from the room.
	public static void CloseConnection(PhotonPlayer kickPlayer)
	{
		if (!isMasterClient || kickPlayer == null)
		{
			UnityEngine.Debug.LogError("PhotonNetwork.CloseConnection: only the master client can close another player's connection");
			return;
		}
		networkingPeer.Send(RelayProtocol.Frame(RelayProtocol.CloseConnection, w => w.Write(kickPlayer.ID)));
	}

	// Frames go out as they are made, so nothing waits here to be sent.
	public static void SendOutgoingCommands() { }

	// Instantiates the prefab here and on the others of the room, owned by this client; its views get new ids.
	public static GameObject Instantiate(Object prefab, Vector3 position, Quaternion rotation, int group)
	{
		GameObject go = prefab as GameObject ?? (prefab is Component ? ((Component)prefab).gameObject : null);
		if (go == null || ms_room == null)
		{
			UnityEngine.Debug.LogError("PhotonNetwork.Instantiate: " + (go == null ? "no prefab given" : "the client must be in a room"));
			return null;
		}
		ms_prefabs[go.name] = go;
		GameObject made = (GameObject)Object.Instantiate(go, position, rotation);
		PhotonView[] views = made.GetComponentsInChildren<PhotonView>(true);
		foreach (PhotonView view in views)
		{
			do ms_lastViewNumber = ms_lastViewNumber % 999 + 1;
			while (PhotonView.Find(ms_player.ID * 1000 + ms_lastViewNumber) != null);
			view.viewID = ms_player.ID * 1000 + ms_lastViewNumber;
		}
		SendEvent(RelayProtocol.TargetOthers, EvInstantiate, w =>
		{
			w.Write(go.name);
			w.Write(position.x); w.Write(position.y); w.Write(position.z);
			w.Write(rotation.x); w.Write(rotation.y); w.Write(rotation.z); w.Write(rotation.w);
			w.Write(views.Length);
			foreach (PhotonView view in views) w.Write(view.viewID);
		});
		made.SendMessage("OnPhotonInstantiate", new PhotonMessageInfo(ms_player, time), SendMessageOptions.DontRequireReceiver);
		return made;
	}

	// Destroys here what the player instantiated.
	public static void DestroyPlayerObjects(PhotonPlayer targetPlayer)
	{
		foreach (PhotonView view in PhotonView.All)
			if (view.viewID >= 1000 && view.viewID / 1000 == targetPlayer.ID) Object.Destroy(view.gameObject);
	}

	internal static PhotonPlayer Player(int actor)
	{
		return ms_players.Find(p => p.ID == actor);
	}

	// Sends the room's open and visible flags when the game sets them on the room it is in.
	internal static void RoomChanged(Room changed)
	{
		if (changed != ms_room || !connected) return;
		networkingPeer.Send(RelayProtocol.Frame(RelayProtocol.SetRoom, w => { w.Write(changed.open); w.Write(changed.visible); }));
	}

	internal static void RPC(PhotonView view, string methodName, PhotonTargets target, PhotonPlayer targetPlayer, object[] parameters)
	{
		if (ms_room == null)
		{
			UnityEngine.Debug.LogError("PhotonView.RPC " + methodName + ": the client is not in a room; not sent");
			return;
		}
		if (view.viewID == 0) UnityEngine.Debug.LogError("PhotonView.RPC " + methodName + ": the view on " + view.name + " has no viewID");
		object[] args = parameters ?? new object[0];
		bool here = targetPlayer != null ? targetPlayer == ms_player : target == PhotonTargets.All || (target == PhotonTargets.MasterClient && isMasterClient);
		bool there = targetPlayer != null ? targetPlayer != ms_player : target != PhotonTargets.MasterClient || !isMasterClient;
		if (there)
		{
			int to = targetPlayer != null ? targetPlayer.ID : target == PhotonTargets.MasterClient ? RelayProtocol.TargetMaster : RelayProtocol.TargetOthers;
			SendEvent(to, EvRpc, w => { w.Write(view.viewID); w.Write(methodName); WriteValues(w, args); });
		}
		if (here) ExecuteRpc(view, methodName, args, new PhotonMessageInfo(ms_player, time));
	}

	static void SendEvent(int target, byte code, System.Action<BinaryWriter> fields)
	{
		networkingPeer.Send(RelayProtocol.Frame(RelayProtocol.Send, w => { w.Write(target); w.Write(code); fields(w); }));
	}

	// --- the player loop's part (PhotonHandler.Update) ---

	internal static void Service()
	{
		byte[] frame;
		while (isMessageQueueRunning && networkingPeer.TryNext(out frame))
		{
			try { Dispatch(frame); }
			catch (System.Exception e) when (e is IOException || e is EndOfStreamException) { UnityEngine.Debug.LogError("Photon: bad frame from the relay: " + e.Message); }
		}
		if (!isMessageQueueRunning || ms_room == null || Time.realtimeSinceStartup < ms_nextSerialize) return;
		ms_nextSerialize = Time.realtimeSinceStartup + 1f / Mathf.Max(1, sendRateOnSerialize);
		foreach (PhotonView view in PhotonView.All)
		{
			if (!view.isMine || !view.observed || !view.gameObject.active) continue;
			PhotonStream stream = new PhotonStream(true, new List<object>());
			if (!CallSerializeView(view, stream, new PhotonMessageInfo(ms_player, time)) || stream.m_values.Count == 0) continue;
			SendEvent(RelayProtocol.TargetOthers, EvSerialize, w => { w.Write(view.viewID); WriteValues(w, stream.m_values.ToArray()); });
		}
	}

	// The engine was reset: the connection goes with its loop, without callbacks.
	internal static void Shutdown(PhotonHandler handler)
	{
		if (handler != ms_handler) return;
		Drop();
		networkingPeer.Clear();
		ms_prefabs.Clear();
		isMessageQueueRunning = true;
	}

	static void Dispatch(byte[] frame)
	{
		byte op;
		BinaryReader r = RelayProtocol.Open(frame, out op);
		switch (op)
		{
			case RelayProtocol.Welcome:
				ms_timeOffset = r.ReadDouble() - ms_clock.Elapsed.TotalSeconds;
				networkingPeer.PeerState = ConnectionState.Connected;
				ms_state = global::PeerState.ConnectedToMaster;
				Callback("OnConnectedToPhoton");
				break;
			case RelayProtocol.RoomList:
				ms_roomList.Clear();
				for (int n = r.ReadInt32(); n > 0; n--)
					ms_roomList.Add(new Room(r.ReadString(), r.ReadBoolean(), true, r.ReadInt32(), r.ReadByte(), false));
				if (ms_state == global::PeerState.ConnectedToMaster)
				{
					ms_state = global::PeerState.JoinedLobby;
					Callback("OnJoinedLobby");
				}
				break;
			case RelayProtocol.Joined:
			{
				string name = r.ReadString();
				bool open = r.ReadBoolean(), visible = r.ReadBoolean();
				byte maxPlayers = r.ReadByte();
				bool created = r.ReadBoolean();
				ms_player.ID = r.ReadInt32();
				ms_master = r.ReadInt32();
				ms_players.Clear();
				for (int n = r.ReadInt32(); n > 0; n--)
				{
					int actor = r.ReadInt32();
					string playerName = r.ReadString();
					ms_players.Add(actor == ms_player.ID ? ms_player : new PhotonPlayer(actor, playerName));
				}
				ms_room = new Room(name, open, visible, 0, maxPlayers, true);
				ms_roomList.Clear();
				ms_state = global::PeerState.Joined;
				if (created) Callback("OnCreatedRoom");
				Callback("OnJoinedRoom");
				break;
			}
			case RelayProtocol.CreateFailed:
			case RelayProtocol.JoinFailed:
				ms_state = global::PeerState.JoinedLobby;
				UnityEngine.Debug.LogWarning("Photon: " + (op == RelayProtocol.CreateFailed ? "creating" : "joining") + " the room failed: " + r.ReadString());
				Callback(op == RelayProtocol.CreateFailed ? "OnPhotonCreateGameFailed" : "OnPhotonJoinGameFailed");
				break;
			case RelayProtocol.PlayerJoined:
			{
				PhotonPlayer joined = new PhotonPlayer(r.ReadInt32(), r.ReadString());
				ms_players.Add(joined);
				Callback("OnPhotonPlayerConnected", joined);
				break;
			}
			case RelayProtocol.PlayerLeft:
			{
				PhotonPlayer left = Player(r.ReadInt32());
				int oldMaster = ms_master;
				ms_master = r.ReadInt32();
				ms_players.Remove(left);
				if (left != null) Callback("OnPhotonPlayerDisconnected", left);
				if (ms_master != oldMaster) Callback("OnMasterClientSwitched", Player(ms_master));
				break;
			}
			case RelayProtocol.RoomChanged:
				if (ms_room != null)
				{
					ms_room.m_open = r.ReadBoolean();
					ms_room.m_visible = r.ReadBoolean();
				}
				break;
			case RelayProtocol.Left:
				ForgetRoom();
				ms_state = global::PeerState.ConnectedToMaster;
				Callback("OnLeftRoom");
				break;
			case RelayProtocol.Event:
				ReceiveEvent(r.ReadByte(), Player(r.ReadInt32()), r.ReadDouble(), r);
				break;
			case NetworkingPeer.Lost:
			{
				bool wasConnecting = connectionState == ConnectionState.Connecting;
				Drop();
				Callback(wasConnecting ? "OnFailedToConnectToPhoton" : "OnDisconnectedFromPhoton");
				break;
			}
			case NetworkingPeer.ConnectFailed:
				Callback("OnFailedToConnectToPhoton");
				break;
			case NetworkingPeer.Disconnected:
				Callback("OnDisconnectedFromPhoton");
				break;
		}
	}

	// The connection closes: no room, no lobby.
	static void Drop()
	{
		networkingPeer.Close();
		ForgetRoom();
		ms_roomList.Clear();
		ms_state = global::PeerState.Disconnected;
	}

	static void ForgetRoom()
	{
		ms_room = null;
		ms_players.Clear();
		ms_player.ID = -1;
		ms_master = 0;
	}

	static void ReceiveEvent(byte code, PhotonPlayer sender, double timestamp, BinaryReader r)
	{
		switch (code)
		{
			case EvRpc:
			{
				int viewID = r.ReadInt32();
				string methodName = r.ReadString();
				object[] args = ReadValues(r);
				PhotonView view = PhotonView.Find(viewID);
				if (view == null) UnityEngine.Debug.LogWarning("Photon: RPC " + methodName + " for view " + viewID + ", which is not here");
				else ExecuteRpc(view, methodName, args, new PhotonMessageInfo(sender, timestamp));
				break;
			}
			case EvSerialize:
			{
				PhotonView view = PhotonView.Find(r.ReadInt32());
				object[] values = ReadValues(r);
				if (view != null && view.observed)
					CallSerializeView(view, new PhotonStream(false, new List<object>(values)), new PhotonMessageInfo(sender, timestamp));
				break;
			}
			case EvInstantiate:
			{
				string prefabName = r.ReadString();
				Vector3 position = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
				Quaternion rotation = new Quaternion(r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
				int[] viewIDs = new int[r.ReadInt32()];
				for (int i = 0; i < viewIDs.Length; i++) viewIDs[i] = r.ReadInt32();
				GameObject prefab;
				if (!ms_prefabs.TryGetValue(prefabName, out prefab) || !prefab) prefab = Resources.Load(prefabName, typeof(GameObject)) as GameObject;
				if (prefab == null)
				{
					UnityEngine.Debug.LogError("Photon: no prefab named " + prefabName + " to instantiate here (instantiate it here once, or register it with Resources)");
					break;
				}
				GameObject made = (GameObject)Object.Instantiate(prefab, position, rotation);
				PhotonView[] views = made.GetComponentsInChildren<PhotonView>(true);
				for (int i = 0; i < views.Length && i < viewIDs.Length; i++) views[i].viewID = viewIDs[i];
				made.SendMessage("OnPhotonInstantiate", new PhotonMessageInfo(sender, timestamp), SendMessageOptions.DontRequireReceiver);
				break;
			}
		}
	}

	static void Callback(string methodName, object value = null)
	{
		EngineHost.SendToAll(methodName, value, value != null);
	}

	// Calls the method of that name marked [RPC] on the view's scripts, with the info as a last argument where it takes one.
	static void ExecuteRpc(PhotonView view, string methodName, object[] args, PhotonMessageInfo info)
	{
		bool found = false;
		foreach (UnityEngine.MonoBehaviour script in view.GetComponents<UnityEngine.MonoBehaviour>())
		{
			foreach (MethodInfo method in Methods(script.GetType(), methodName))
			{
				object[] call = method.IsDefined(typeof(RPC), true) ? Arguments(method, args, info) : null;
				if (call == null) continue;
				found = true;
				Invoke(script, method, call);
				break;
			}
		}
		if (!found)
			UnityEngine.Debug.LogError("Photon: no [RPC] method " + methodName + " taking " + args.Length + " such arguments on the view " + view.viewID + " (" + view.name + ")");
	}

	static object[] Arguments(MethodInfo method, object[] args, PhotonMessageInfo info)
	{
		ParameterInfo[] ps = method.GetParameters();
		bool withInfo = ps.Length == args.Length + 1 && ps[args.Length].ParameterType == typeof(PhotonMessageInfo);
		if (ps.Length != args.Length && !withInfo) return null;
		object[] call = new object[ps.Length];
		for (int i = 0; i < args.Length; i++)
		{
			if (args[i] == null ? ps[i].ParameterType.IsValueType : !ps[i].ParameterType.IsInstanceOfType(args[i])) return null;
			call[i] = args[i];
		}
		if (withInfo) call[args.Length] = info;
		return call;
	}

	static bool CallSerializeView(PhotonView view, PhotonStream stream, PhotonMessageInfo info)
	{
		foreach (MethodInfo method in Methods(view.observed.GetType(), "OnPhotonSerializeView"))
		{
			ParameterInfo[] ps = method.GetParameters();
			if (ps.Length != 2 || ps[0].ParameterType != typeof(PhotonStream) || ps[1].ParameterType != typeof(PhotonMessageInfo)) continue;
			Invoke(view.observed, method, new object[] { stream, info });
			return true;
		}
		return false;
	}

	static IEnumerable<MethodInfo> Methods(System.Type type, string name)
	{
		for (System.Type t = type; t != null && t != typeof(UnityEngine.MonoBehaviour); t = t.BaseType)
			foreach (MethodInfo method in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				if (method.Name == name) yield return method;
	}

	static void Invoke(object target, MethodInfo method, object[] args)
	{
		try { method.Invoke(target, args); }
		catch (TargetInvocationException e) { UnityEngine.Debug.LogError("Exception in " + method.DeclaringType.Name + "." + method.Name + ": " + e.InnerException); }
	}

	// --- values of RPCs and streams, each with a type tag ---

	const byte TagNull = 0, TagBool = 1, TagInt = 2, TagLong = 3, TagFloat = 4, TagString = 5;

	static void WriteValues(BinaryWriter w, object[] values)
	{
		w.Write(values.Length);
		foreach (object v in values)
		{
			if (v == null) w.Write(TagNull);
			else if (v is bool) { w.Write(TagBool); w.Write((bool)v); }
			else if (v is int) { w.Write(TagInt); w.Write((int)v); }
			else if (v is long) { w.Write(TagLong); w.Write((long)v); }
			else if (v is float) { w.Write(TagFloat); w.Write((float)v); }
			else if (v is string) { w.Write(TagString); w.Write((string)v); }
			else throw new System.ArgumentException("Photon can't send a value of type " + v.GetType().Name);
		}
	}

	static object[] ReadValues(BinaryReader r)
	{
		object[] values = new object[r.ReadInt32()];
		for (int i = 0; i < values.Length; i++)
		{
			byte tag = r.ReadByte();
			switch (tag)
			{
				case TagNull: break;
				case TagBool: values[i] = r.ReadBoolean(); break;
				case TagInt: values[i] = r.ReadInt32(); break;
				case TagLong: values[i] = r.ReadInt64(); break;
				case TagFloat: values[i] = r.ReadSingle(); break;
				case TagString: values[i] = r.ReadString(); break;
				default: throw new InvalidDataException("unknown value tag " + tag);
			}
		}
		return values;
	}
}

// The hidden kept object whose Update runs the client's network traffic in the player loop.
internal class PhotonHandler : UnityEngine.MonoBehaviour
{
	void Update() { PhotonNetwork.Service(); }

	void OnDestroy() { PhotonNetwork.Shutdown(this); }
}
