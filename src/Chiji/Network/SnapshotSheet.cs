/**============================================================
 * 
 * File Name: "SnapshotSheet.cs"
 * ---------------------------------------------------
 * Information: 用于快照和恢复的数据块 SmartObj
 * 数据是二进制流
 * ---------------------------------------------------
 *
 * ============================================================**/
using System;
using System.Text;
using System.IO;
using Calrorel;
using Chiji.Util;
using UnityEngine;

namespace Chiji.Network
{
	/// <summary>
	/// A fixed 2048-byte buffer with one cursor, m_pos, that both writes and reads advance. Callers
	/// write fields in order, call Rewind or copy or deserialize the sheet, and then read the same
	/// fields back in the same order. No length or type markers are stored, so reads must mirror
	/// writes exactly.
	/// </summary>
	public class SnapshotSheet : AbstractSmartObj
	{
		/// <summary>
		/// Serialize, Deserialize and CopyTo always move all 2048 bytes, however far the cursor has
		/// advanced.
		/// </summary>
		private const int kSnapshotSheetSize = 2048;
		/// <summary>
		/// Read and write position shared by every method. OnRelease, Rewind and Deserialize reset
		/// it to 0, and so does CopyTo on the target sheet.
		/// </summary>
		private int m_pos = 0;
		private byte[] m_data = new byte[kSnapshotSheetSize];

		public SnapshotSheet()
		{
		}

		public override void OnRelease()
		{
			// Only the cursor is reset; the old bytes stay in m_data until they are overwritten.
			m_pos = 0;
		}

		public void CopyTo(ref SnapshotSheet sheet)
		{
			// The whole buffer is copied and the target's cursor is set to 0 so it can be read
			// from the start. This sheet's own cursor is left as it was.
			Buffer.BlockCopy(m_data, 0, sheet.m_data, 0, kSnapshotSheetSize);
			sheet.m_pos = 0;
		}

		public void Write(byte value)
		{
			// A write that does not fit is silently dropped and the cursor does not move, so the
			// caller gets no signal.
			if (m_pos < m_data.Length)
				m_data[m_pos++] = (byte)value;
		}

		public void Write(sbyte value)
		{
			if (m_pos < m_data.Length)
				m_data[m_pos++] = (byte)value;
		}

		public void Write(short value)
		{
			// A value is written only if all its bytes fit. For example, at m_pos 2046 a short
			// fits (2046 + 2 <= 2048) but an int is dropped, while a later byte write still
			// succeeds.
			if (m_pos + sizeof(short) <= m_data.Length)
			{
				BufferUtility.PutShort(m_data, m_pos, (short)value);
				m_pos += sizeof(short);
			}
		}

		public void Write(ushort value)
		{
			if (m_pos + sizeof(ushort) <= m_data.Length)
			{
				BufferUtility.PutUShort(m_data, m_pos, (ushort)value);
				m_pos += sizeof(ushort);
			}
		}

		public void Write(int value)
		{
			if (m_pos + sizeof(int) <= m_data.Length)
			{
				BufferUtility.PutInt(m_data, m_pos, (int)value);
				m_pos += sizeof(int);
			}
		}

		public void Write(uint value)
		{
			if (m_pos + sizeof(uint) <= m_data.Length)
			{
				BufferUtility.PutUInt(m_data, m_pos, (uint)value);
				m_pos += sizeof(uint);
			}
		}

		public void Write(long value)
		{
			if (m_pos + sizeof(long) <= m_data.Length)
			{
				BufferUtility.PutLong(m_data, m_pos, (long)value);
				m_pos += sizeof(long);
			}
		}

		public void Write(ulong value)
		{
			if (m_pos + sizeof(ulong) <= m_data.Length)
			{
				BufferUtility.PutULong(m_data, m_pos, (ulong)value);
				m_pos += sizeof(ulong);
			}
		}

		public void Write(float value)
		{
			if (m_pos + sizeof(float) <= m_data.Length)
			{
				BufferUtility.PutFloat(m_data, m_pos, (float)value);
				m_pos += sizeof(float);
			}
		}

		public void Write(double value)
		{
			if (m_pos + sizeof(double) <= m_data.Length)
			{
				BufferUtility.PutDouble(m_data, m_pos, (double)value);
				m_pos += sizeof(double);
			}
		}

		public void Write(Vector3 vec)
		{
			// The vector is clamped by CtiUtility and then stored as three floats (x, y, z), 12
			// bytes in all. ReadVector3 reads them in the same order and does no clamping.
			vec = CtiUtility.ClampVector3(vec);
			Write(vec.x);
			Write(vec.y);
			Write(vec.z);
		}

		public void Write(byte[] data, int offset, int length)
		{
			// The block is copied only if the whole length fits; a partial block is never written.
			if (data != null && (m_pos + length) <= m_data.Length) {
				Buffer.BlockCopy(data, offset, m_data, m_pos, length);
				m_pos += length;
			}
		}

		public byte ReadByte()
		{
			// Reading past the end returns 0 without moving the cursor, so it cannot be told apart
			// from a stored zero.
			if (m_pos < m_data.Length)
				return m_data[m_pos++];
			else
				return 0;
		}

		public sbyte ReadSByte()
		{
			if (m_pos < m_data.Length)
				return (sbyte)m_data[m_pos++];
			else
				return 0;
		}

		public short ReadShort()
		{
			if ((m_pos + sizeof(short)) <= m_data.Length)
			{
				short result = BufferUtility.GetShort(m_data, m_pos);
				m_pos += sizeof(short);
				return result;
			}
			else
				return 0;
		}

		public ushort ReadUShort()
		{
			if ((m_pos + sizeof(ushort)) <= m_data.Length)
			{
				ushort result = BufferUtility.GetUShort(m_data, m_pos);
				m_pos += sizeof(ushort);
				return result;
			}
			else
				return 0;
		}

		public int ReadInt() {
			if ((m_pos + sizeof(int)) <= m_data.Length) {
				int result = BufferUtility.GetInt(m_data, m_pos);
				m_pos += sizeof(int);
				return result;
			}
			else
				return 0;
		}

		public uint ReadUInt() {
			if ((m_pos + sizeof(uint)) <= m_data.Length) {
				uint result = BufferUtility.GetUInt (m_data, m_pos);
				m_pos += sizeof(uint);
				return result;
			}
			else
				return 0;
		}

		public long ReadLong()
		{
			if ((m_pos + sizeof(long)) <= m_data.Length)
			{
				long result = BufferUtility.GetLong(m_data, m_pos);
				m_pos += sizeof(long);
				return result;
			}
			else
				return 0;
		}

		public ulong ReadULong()
		{
			if ((m_pos + sizeof(ulong)) <= m_data.Length)
			{
				ulong result = BufferUtility.GetULong(m_data, m_pos);
				m_pos += sizeof(ulong);
				return result;
			}
			else
				return 0;
		}

		public float ReadFloat()
		{
			if ((m_pos + sizeof(float)) <= m_data.Length)
			{
				float result = BufferUtility.GetFloat(m_data, m_pos);
				m_pos += sizeof(float);
				return result;
			}
			else
				return 0;
		}

		public double ReadDouble()
		{
			if ((m_pos + sizeof(double)) <= m_data.Length)
			{
				double result = BufferUtility.GetDouble(m_data, m_pos);
				m_pos += sizeof(double);
				return result;
			}
			else
				return 0;
		}

		public Vector3 ReadVector3()
		{
			Vector3 v = new Vector3();
			v.x = ReadFloat();
			v.y = ReadFloat();
			v.z = ReadFloat();
			return v;
		}

		/// <summary>
		/// The copy is cut down to the bytes that remain, and the count actually copied is
		/// returned. For example, at m_pos 2040 with length 16, size becomes 8, 8 bytes are copied
		/// and 8 is returned; at m_pos 2048 nothing is copied and 0 is returned.
		/// </summary>
		public int ReadBytes(ref byte[] data, int offset, int length)
		{
			int size = length;
			if ((m_pos + length) > m_data.Length)
				size = (m_data.Length - m_pos);
			if (size > 0)
			{
				Buffer.BlockCopy(m_data, m_pos, data, offset, size);
				m_pos += (size);
			}
			return size;
		}

		public string ReadString()
		{
			// A string is stored as a 4-byte length followed by that many UTF-8 bytes. If fewer
			// bytes remain than the length, the result is null, but the cursor has still moved
			// past the partial bytes.
			int read_size = ReadInt();
			string result = null;

			// A pooled scratch buffer holds the raw bytes and is released after decoding.
			// GetString builds a new string, so the result does not depend on the pooled buffer.
			SharedBuffer sb = CtiUtility.FetchSharedBuffer(read_size);
			int ret = ReadBytes(ref sb.buffer, 0, read_size);
			if (ret == read_size)
				result = Encoding.UTF8.GetString(sb.buffer, 0, read_size);
			PoolHandleExtension.Release(sb);
			return result;
		}

		public void Serialize(Stream ar)
		{
			if (ar != null)
				ar.Write(m_data, 0, kSnapshotSheetSize);
		}

		public void Deserialize(Stream ar)
		{
			if (ar != null)
			{
				int total = 0, n;
				// Stream.Read can return fewer bytes than asked for, so reads repeat until 2048
				// bytes arrive or the stream ends. If it ends early, the rest of m_data keeps its
				// previous contents.
				while (total < kSnapshotSheetSize && (n = ar.Read(m_data, total, kSnapshotSheetSize - total)) > 0)
					total += n;
				// The cursor is reset so the loaded data is read from the start.
				m_pos = 0;
			}
		}

		public void Rewind()
		{
			m_pos = 0;
		}
	}
}
