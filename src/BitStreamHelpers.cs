/*
 * Packs unsigned integers of any bit width into 32-bit words sent through a PhotonStream, and
 * BitRead unpacks them in the same order. BitWrite fills its word from the lowest bit up and sends
 * it when full, before a float, or on Finish. BitRead fetches a new word whenever its cursor
 * reaches 32. Both sides must make the same calls with the same widths, because nothing in the
 * stream marks where values begin or end.
 */
using UnityEngine;

internal class BitWrite
{
	private PhotonStream 	m_stream;
	private int 			m_bitCur;
	private uint 			m_byte;
	
	public BitWrite(PhotonStream stream)
	{
		m_stream = stream;
		m_bitCur = 0;
		m_byte = 0;
	}
	
	public void WriteUInt(uint val, int numBits)
	{
		int written = 0;
		while (written < numBits)
		{
			if (m_bitCur >= 32)
			{
				FlushByte();
			}
			
			int bits = System.Math.Min(32 - m_bitCur, numBits - written);
			// C# masks shift counts to five bits, so 1u << 32 would give 1, and a full 32-bit
			// chunk needs the explicit all-ones mask. Example: with the cursor at 28, writing 8
			// bits of 0xAB puts 0xB into bits 28-31, flushes that word, and then puts 0xA into
			// bits 0-3 of the next one.
			uint mask = (bits == 32) ? 0xFFFFFFFFu : (((1u << bits) - 1u) << written);
			uint chunk = (val & mask) >> written;
			m_byte += chunk << m_bitCur;
			m_bitCur += bits;
			written += bits;
		}
	}
	
	public void WriteFloat(float val)
	{
		// Floats always start on a word boundary, so any pending bits are sent first.
		if (m_bitCur > 0)
		{
			FlushByte();
		}
		m_stream.Serialize(ref val);
	}
	
	public void FlushByte()
	{
		int data = (int)m_byte;
		m_stream.Serialize(ref data);
		m_byte = 0;
		m_bitCur = 0;
	}
	
	/// <summary>
	/// Call this after the last write, or the bits of a partly filled word never reach the stream.
	/// </summary>
	public void Finish()
	{
		if (m_bitCur > 0)
		{
			FlushByte();
		}
	}
}

internal class BitRead
{
	private PhotonStream 	m_stream;
	private int 			m_bitCur;
	private uint 			m_byte;
	
	public BitRead(PhotonStream stream)
	{
		m_stream = stream;
		// Starting at 32 makes the first ReadUInt fetch a word before reading.
		m_bitCur = 32;
		m_byte = 0;
	}
	
	public uint ReadUInt(int numBits)
	{
		int read = 0;
		uint result = 0;
		while (read < numBits)
		{
			if (m_bitCur >= 32)
			{
				PrepByte();
			}
			
			int bits = System.Math.Min(32 - m_bitCur, numBits - read);
			uint mask = ((bits == 32) ? 0xFFFFFFFFu : ((1u << bits) - 1u)) << m_bitCur;
			uint chunk = (m_byte & mask) >> m_bitCur;
			result += chunk << read;
			m_bitCur += bits;
			read += bits;
		}
		return result;
	}
	
	public float ReadFloat()
	{
		// Throws away the unread rest of the current word, which matches the flush in WriteFloat,
		// so the next ReadUInt fetches a fresh word.
		m_bitCur = 32;
		float val = 0;
		m_stream.Serialize(ref val);
		return val;
	}
	
	private void PrepByte()
	{
		int data = 0;
		m_stream.Serialize(ref data);
		m_byte = (uint)data;
		m_bitCur = 0;
	}
}
