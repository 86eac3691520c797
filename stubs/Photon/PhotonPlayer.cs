// Stand-in for Photon's PhotonPlayer and Room: the players of the joined room (one object each while in it) and the rooms of the lobby.
using System.Collections.Generic;

public class PhotonPlayer
{
	// the actor id in the room; -1 outside one
	public int ID { get; internal set; }
	public string name { get; internal set; }

	internal PhotonPlayer(int id, string name)
	{
		ID = id;
		this.name = name;
	}

	public override string ToString() { return "#" + ID + " '" + name + "'"; }
}

// PhotonNetwork.playerList: the game reads its Length in some places and its Count in others.
public class PhotonPlayerList : List<PhotonPlayer>
{
	public int Length { get { return Count; } }
}

// A room of the lobby's list, or the one joined: setting open or visible on that one tells the relay (and so the lobby and the others).
public class Room
{
	internal bool m_open, m_visible;
	readonly int m_playerCount;
	readonly bool m_joined;

	public string name { get; private set; }
	public byte maxPlayers { get; private set; }
	public int playerCount { get { return m_joined ? PhotonNetwork.PlayerCount : m_playerCount; } }

	public bool open
	{
		get { return m_open; }
		set { m_open = value; PhotonNetwork.RoomChanged(this); }
	}

	public bool visible
	{
		get { return m_visible; }
		set { m_visible = value; PhotonNetwork.RoomChanged(this); }
	}

	internal Room(string name, bool open, bool visible, int playerCount, byte maxPlayers, bool joined)
	{
		this.name = name;
		m_open = open;
		m_visible = visible;
		m_playerCount = playerCount;
		this.maxPlayers = maxPlayers;
		m_joined = joined;
	}
}
