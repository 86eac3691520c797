// Stand-in for Photon's NetworkingPeer: the client's socket to the relay, and the frames that arrived on it, read by a background thread.
using System.Collections.Concurrent;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using PhotonRelay;

public class NetworkingPeer
{
	readonly ConcurrentQueue<(int link, byte[] frame)> m_incoming = new ConcurrentQueue<(int, byte[])>();
	TcpClient m_tcp;
	Stream m_stream;
	int m_link;   // numbers the connections: what a closed one still delivers is dropped

	// frames the client posts to itself
	internal const byte Lost = 100, ConnectFailed = 101, Disconnected = 102;

	public ConnectionState PeerState { get; internal set; }

	// Connects to "127.0.0.1:port"; false if nothing answers there.
	internal bool Open(string address)
	{
		int colon = address.LastIndexOf(':');
		int port;
		if (colon < 0 || !int.TryParse(address.Substring(colon + 1), out port)) return false;
		TcpClient tcp = new TcpClient { NoDelay = true };
		try { tcp.Connect(address.Substring(0, colon), port); }
		catch (SocketException e)
		{
			UnityEngine.Debug.LogWarning("Photon: can't connect to " + address + ": " + e.Message);
			tcp.Dispose();
			return false;
		}
		m_tcp = tcp;
		m_stream = tcp.GetStream();
		int link = ++m_link;
		Stream stream = m_stream;
		new Thread(() => Read(stream, link)) { IsBackground = true, Name = "photon client" }.Start();
		PeerState = ConnectionState.Connecting;
		return true;
	}

	internal void Close()
	{
		m_link++;
		if (m_tcp != null) m_tcp.Close();
		m_tcp = null;
		m_stream = null;
		PeerState = ConnectionState.Disconnected;
	}

	internal void Send(byte[] frame)
	{
		if (m_stream == null) return;
		// a failed write shows as the reader's end of stream
		try { m_stream.Write(frame, 0, frame.Length); }
		catch (IOException) { }
		catch (System.ObjectDisposedException) { }
	}

	// A frame of this client's own (a connection failure or disconnection), delivered in turn with the others.
	internal void Post(byte op) { m_incoming.Enqueue((0, new[] { op })); }

	internal bool TryNext(out byte[] frame)
	{
		(int link, byte[] frame) item;
		while (m_incoming.TryDequeue(out item))
		{
			if (item.link != 0 && item.link != m_link) continue;
			frame = item.frame;
			return true;
		}
		frame = null;
		return false;
	}

	internal void Clear() { m_incoming.Clear(); }

	void Read(Stream stream, int link)
	{
		try
		{
			byte[] frame;
			while ((frame = RelayProtocol.ReadFrame(stream)) != null) m_incoming.Enqueue((link, frame));
		}
		catch (IOException) { }
		catch (System.ObjectDisposedException) { }
		m_incoming.Enqueue((link, new[] { Lost }));
	}
}
