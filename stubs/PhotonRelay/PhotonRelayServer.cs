// Stand-in for the Photon cloud server: a relay on 127.0.0.1 where the clients of the Photon stand-in list, create, join and leave rooms and pass each other events (RPCs, serialized views, instantiations).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace PhotonRelay
{
	public class PhotonRelayServer
	{
		sealed class Client
		{
			public TcpClient m_tcp;
			public Stream m_stream;
			public Room m_room;
			public int m_actor;
			public string m_name = "";
		}

		sealed class Room
		{
			public string m_name;
			public bool m_open, m_visible;
			public byte m_maxPlayers;
			public int m_nextActor = 1;
			public readonly List<Client> m_players = new List<Client>();
			// the master client is the player with the lowest actor id
			public int Master { get { return m_players.Min(p => p.m_actor); } }
		}

		public Action<string> Log = Console.WriteLine;

		readonly object m_lock = new object();
		readonly List<Client> m_clients = new List<Client>();
		readonly Dictionary<string, Room> m_rooms = new Dictionary<string, Room>();
		readonly Stopwatch m_clock = Stopwatch.StartNew();
		TcpListener m_listener;

		/// <summary>Listens on 127.0.0.1:port (0 = a free port) and returns the bound port.</summary>
		public int Start(int port)
		{
			m_listener = new TcpListener(IPAddress.Loopback, port);
			m_listener.Start();
			TcpListener listener = m_listener;
			new Thread(() => Accept(listener)) { IsBackground = true, Name = "relay accept" }.Start();
			return ((IPEndPoint)listener.LocalEndpoint).Port;
		}

		public void Stop()
		{
			lock (m_lock)
			{
				if (m_listener == null) return;
				m_listener.Stop();
				m_listener = null;
				foreach (Client c in m_clients.ToArray()) c.m_tcp.Close();
			}
		}

		void Accept(TcpListener listener)
		{
			while (true)
			{
				TcpClient tcp;
				try { tcp = listener.AcceptTcpClient(); }
				catch (Exception) { return; }
				tcp.NoDelay = true;
				Client c = new Client { m_tcp = tcp, m_stream = tcp.GetStream() };
				lock (m_lock)
				{
					m_clients.Add(c);
					Send(c, RelayProtocol.Frame(RelayProtocol.Welcome, w => w.Write(Now)));
					SendRoomList(c);
				}
				new Thread(() => Serve(c)) { IsBackground = true, Name = "relay client" }.Start();
			}
		}

		void Serve(Client c)
		{
			try
			{
				byte[] frame;
				while ((frame = RelayProtocol.ReadFrame(c.m_stream)) != null)
				{
					byte op;
					BinaryReader r = RelayProtocol.Open(frame, out op);
					lock (m_lock) Handle(c, op, r);
				}
			}
			catch (Exception e)
			{
				if (!(e is IOException || e is ObjectDisposedException)) Log("[relay] dropping " + c.m_name + ": " + e.Message);
			}
			lock (m_lock)
			{
				c.m_tcp.Close();
				m_clients.Remove(c);
				if (c.m_room != null)
				{
					LeaveRoom(c);
					BroadcastRoomList();
				}
			}
		}

		double Now { get { return m_clock.Elapsed.TotalSeconds; } }

		void Handle(Client c, byte op, BinaryReader r)
		{
			switch (op)
			{
				case RelayProtocol.CreateRoom:
				{
					Room room = new Room { m_name = r.ReadString(), m_visible = r.ReadBoolean(), m_open = r.ReadBoolean(), m_maxPlayers = r.ReadByte() };
					string playerName = r.ReadString();
					if (c.m_room != null || m_rooms.ContainsKey(room.m_name))
					{
						Send(c, RelayProtocol.Frame(RelayProtocol.CreateFailed, w => w.Write(c.m_room != null ? "already in a room" : "a room of that name exists")));
						return;
					}
					m_rooms[room.m_name] = room;
					EnterRoom(c, room, playerName, true);
					return;
				}
				case RelayProtocol.JoinRoom:
				{
					string name = r.ReadString(), playerName = r.ReadString();
					Room room;
					m_rooms.TryGetValue(name, out room);
					string refused = c.m_room != null ? "already in a room" : room == null ? "no such room" : !room.m_open ? "the room is closed"
						: room.m_maxPlayers > 0 && room.m_players.Count >= room.m_maxPlayers ? "the room is full" : null;
					if (refused != null) Send(c, RelayProtocol.Frame(RelayProtocol.JoinFailed, w => w.Write(refused)));
					else EnterRoom(c, room, playerName, false);
					return;
				}
				case RelayProtocol.LeaveRoom:
					if (c.m_room == null) return;
					LeaveRoom(c);
					Send(c, RelayProtocol.Frame(RelayProtocol.Left));
					BroadcastRoomList();
					return;
				case RelayProtocol.SetRoom:
				{
					bool open = r.ReadBoolean(), visible = r.ReadBoolean();
					Room room = c.m_room;
					if (room == null) return;
					room.m_open = open;
					room.m_visible = visible;
					SendToOthers(c, RelayProtocol.Frame(RelayProtocol.RoomChanged, w => { w.Write(open); w.Write(visible); }));
					BroadcastRoomList();
					return;
				}
				case RelayProtocol.Send:
				{
					int target = r.ReadInt32();
					byte code = r.ReadByte();
					byte[] fields = RelayProtocol.Rest(r);
					Room room = c.m_room;
					if (room == null) return;
					byte[] ev = RelayProtocol.Frame(RelayProtocol.Event, w => { w.Write(code); w.Write(c.m_actor); w.Write(Now); w.Write(fields); });
					int master = room.Master;
					foreach (Client other in room.m_players)
						if (target == RelayProtocol.TargetOthers ? other != c : other.m_actor == (target == RelayProtocol.TargetMaster ? master : target))
							Send(other, ev);
					return;
				}
				case RelayProtocol.CloseConnection:
				{
					int actor = r.ReadInt32();
					Room room = c.m_room;
					if (room == null || room.Master != c.m_actor) return;
					Client kicked = room.m_players.FirstOrDefault(p => p.m_actor == actor && p != c);
					if (kicked == null) return;
					Log("[relay] " + c.m_name + " closes the connection of " + kicked.m_name + " in " + room.m_name);
					kicked.m_tcp.Close();   // its reader ends and takes it out of the room
					return;
				}
				default:
					Log("[relay] unknown op " + op);
					return;
			}
		}

		void EnterRoom(Client c, Room room, string playerName, bool created)
		{
			c.m_name = playerName;
			c.m_actor = room.m_nextActor++;
			c.m_room = room;
			room.m_players.Add(c);
			Log("[relay] " + playerName + " " + (created ? "created" : "joined") + " " + room.m_name + " as actor " + c.m_actor);
			Send(c, RelayProtocol.Frame(RelayProtocol.Joined, w =>
			{
				w.Write(room.m_name);
				w.Write(room.m_open);
				w.Write(room.m_visible);
				w.Write(room.m_maxPlayers);
				w.Write(created);
				w.Write(c.m_actor);
				w.Write(room.Master);
				w.Write(room.m_players.Count);
				foreach (Client p in room.m_players)
				{
					w.Write(p.m_actor);
					w.Write(p.m_name);
				}
			}));
			SendToOthers(c, RelayProtocol.Frame(RelayProtocol.PlayerJoined, w => { w.Write(c.m_actor); w.Write(c.m_name); }));
			BroadcastRoomList();
		}

		// Takes the client out of its room; the others learn who left and who is master now. The last one out closes the room.
		void LeaveRoom(Client c)
		{
			Room room = c.m_room;
			room.m_players.Remove(c);
			c.m_room = null;
			Log("[relay] " + c.m_name + " left " + room.m_name);
			if (room.m_players.Count == 0)
			{
				m_rooms.Remove(room.m_name);
				return;
			}
			byte[] left = RelayProtocol.Frame(RelayProtocol.PlayerLeft, w => { w.Write(c.m_actor); w.Write(room.Master); });
			foreach (Client other in room.m_players) Send(other, left);
		}

		// Clients outside a room are in the lobby, and see its list change.
		void BroadcastRoomList()
		{
			foreach (Client c in m_clients)
				if (c.m_room == null) SendRoomList(c);
		}

		void SendRoomList(Client c)
		{
			List<Room> listed = m_rooms.Values.Where(room => room.m_visible).ToList();
			Send(c, RelayProtocol.Frame(RelayProtocol.RoomList, w =>
			{
				w.Write(listed.Count);
				foreach (Room room in listed)
				{
					w.Write(room.m_name);
					w.Write(room.m_open);
					w.Write(room.m_players.Count);
					w.Write(room.m_maxPlayers);
				}
			}));
		}

		// to everyone else in the client's room
		static void SendToOthers(Client c, byte[] frame)
		{
			foreach (Client other in c.m_room.m_players)
				if (other != c) Send(other, frame);
		}

		// A client that can't be written to is closed; its reader then takes it out.
		static void Send(Client c, byte[] frame)
		{
			try { c.m_stream.Write(frame, 0, frame.Length); }
			catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidOperationException) { c.m_tcp.Close(); }
		}
	}
}
