// Stand-in only (no Photon counterpart): the frames that the Photon client stand-in and its loopback relay exchange; both compile this file.
using System;
using System.Buffers.Binary;
using System.IO;
using System.Text;

namespace PhotonRelay
{
	// A frame is its length (4 bytes, little-endian), an op code byte, then the op's fields as BinaryWriter writes them
	// (numbers little-endian, strings length-prefixed UTF-8).
	internal static class RelayProtocol
	{
		// client -> relay
		public const byte CreateRoom = 1;       // name, visible, open, maxPlayers (byte), player name
		public const byte JoinRoom = 2;         // name, player name
		public const byte LeaveRoom = 3;        // -
		public const byte SetRoom = 4;          // open, visible
		public const byte Send = 5;             // target (TargetOthers, TargetMaster or an actor id), event code (byte), the event's fields to the end
		public const byte CloseConnection = 6;  // actor id (only the master client's is carried out)
		// relay -> client
		public const byte Welcome = 20;         // relay time (seconds, double)
		public const byte RoomList = 21;        // count, then name, open, playerCount, maxPlayers (byte) of each visible room
		public const byte Joined = 22;          // name, open, visible, maxPlayers, created, own actor id, master actor id, count, then actor id, name of each
		public const byte CreateFailed = 23;    // reason
		public const byte JoinFailed = 24;      // reason
		public const byte PlayerJoined = 25;    // actor id, name
		public const byte PlayerLeft = 26;      // actor id, master actor id
		public const byte RoomChanged = 27;     // open, visible
		public const byte Left = 28;            // -
		public const byte Event = 29;           // event code, sender actor id, relay time, the event's fields to the end

		public const int TargetOthers = -1, TargetMaster = -2;
		const int MaxFrame = 1 << 24;

		public static byte[] Frame(byte op, Action<BinaryWriter> fields = null)
		{
			MemoryStream ms = new MemoryStream();
			BinaryWriter w = new BinaryWriter(ms, Encoding.UTF8);
			w.Write(0);
			w.Write(op);
			if (fields != null) fields(w);
			w.Flush();
			byte[] frame = ms.ToArray();
			BinaryPrimitives.WriteInt32LittleEndian(frame, frame.Length - 4);
			return frame;
		}

		// The next frame's op code and fields (without the length), or null where the stream ends.
		public static byte[] ReadFrame(Stream stream)
		{
			byte[] head = new byte[4];
			if (!ReadAll(stream, head)) return null;
			int length = BinaryPrimitives.ReadInt32LittleEndian(head);
			if (length < 1 || length > MaxFrame) throw new InvalidDataException("bad frame length " + length);
			byte[] body = new byte[length];
			return ReadAll(stream, body) ? body : null;
		}

		// A reader of the frame's fields; op gets its op code.
		public static BinaryReader Open(byte[] body, out byte op)
		{
			op = body[0];
			return new BinaryReader(new MemoryStream(body, 1, body.Length - 1), Encoding.UTF8);
		}

		public static byte[] Rest(BinaryReader r)
		{
			return r.ReadBytes((int)(r.BaseStream.Length - r.BaseStream.Position));
		}

		static bool ReadAll(Stream stream, byte[] buffer)
		{
			for (int got = 0, n; got < buffer.Length; got += n)
				if ((n = stream.Read(buffer, got, buffer.Length - got)) <= 0) return false;
			return true;
		}
	}
}
