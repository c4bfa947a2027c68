/*
 * Writes integers and floats into a byte array at a given offset and reads them back through
 * BitConverter. Every Put method ends in WriteDataLittleEndian. Signed values are first cast to
 * their unsigned twin, which keeps the bit pattern. Floats and doubles are bit-copied into a ulong
 * through static scratch arrays that every PutFloat and PutDouble call shares.
 */
using System;

namespace Calrorel
{
    public static class BufferUtility
    {
        static float[] floatHelper = new float[1];  // For single-precision float
        static double[] doubleHelper = new double[1];  // For double-precision float
        static ulong[] ulongHelper = new ulong[1];   // Used for (single-and double-precision float)

        //*************************************Int**********************************
        public static void PutInt(byte[] buffer, int offset, int value)
        {
            // The cast keeps the two's-complement bits, so -1 becomes 0xFFFFFFFF and is stored as
            // FF FF FF FF.
            PutUInt(buffer, offset, (uint)value);
        }

        public static int GetInt(byte[] buffer, int offset)
        {
            // Reads in host byte order, which is the order the Put methods write in; offset + 4
            // must fit inside the buffer or BitConverter throws.
            return BitConverter.ToInt32(buffer, offset);
        }

        //*************************************UInt**********************************
        public static void PutUInt(byte[] buffer, int offset, uint value)
        {
            WriteDataLittleEndian(buffer, offset, 4, value);
        }

        public static uint GetUInt(byte[] buffer, int offset)
        {
            return BitConverter.ToUInt32(buffer, offset);
        }

        //*************************************Short**********************************
        public static void PutShort(byte[] buffer, int offset, short value)
        {
            PutUShort(buffer, offset, (ushort)value);
        }

        public static short GetShort(byte[] buffer, int offset)
        {
            return BitConverter.ToInt16(buffer, offset);
        }

        //*************************************UShort**********************************
        public static void PutUShort(byte[] buffer, int offset, ushort value)
        {
            WriteDataLittleEndian(buffer, offset, 2, value);
        }

        public static ushort GetUShort(byte[] buffer, int offset)
        {
            return BitConverter.ToUInt16(buffer, offset);
        }

        //*************************************Long**********************************
        public static void PutLong(byte[] buffer, int offset, long value)
        {
            PutULong(buffer, offset, (ulong)value);
        }

        public static long GetLong(byte[] buffer, int offset)
        {
            return BitConverter.ToInt64(buffer, offset);
        }

        //*************************************ULong**********************************
        public static void PutULong(byte[] buffer, int offset, ulong value)
        {
            WriteDataLittleEndian(buffer, offset, 8, value);
        }

        public static ulong GetULong(byte[] buffer, int offset)
        {
            return BitConverter.ToUInt64(buffer, offset);
        }

        //*************************************Single**********************************
        public static void PutFloat(byte[] buffer, int offset, float value)
        {
            floatHelper[0] = value;
            // BlockCopy moves the float's raw bytes without numeric conversion, so 1.0f arrives as
            // the bits 0x3F800000.
            Buffer.BlockCopy(floatHelper, 0, ulongHelper, 0, 4);
            // Only four bytes are shifted out, so on a little-endian host the high half of
            // ulongHelper, left over from an earlier PutDouble, never reaches the buffer.
            WriteDataLittleEndian(buffer, offset, 4, ulongHelper[0]);
        }

        public static float GetFloat(byte[] buffer, int offset)
        {
            return BitConverter.ToSingle(buffer, offset);
        }

        //*************************************Double**********************************
        public static void PutDouble(byte[] buffer, int offset, double value)
        {
            doubleHelper[0] = value;
            Buffer.BlockCopy(doubleHelper, 0, ulongHelper, 0, 8);
            WriteDataLittleEndian(buffer, offset, 8, ulongHelper[0]);
        }

        public static double GetDouble(byte[] buffer, int offset)
        {
            return BitConverter.ToDouble(buffer, offset);
        }

        /// <summary>
        /// Writes the low count bytes of value in the host's byte order, so the BitConverter reads
        /// in the Get methods return the same number. For 0x12345678 with count 4, a little-endian
        /// host gets 78 56 34 12 and a big-endian host gets 12 34 56 78. Indices offset through
        /// offset + count - 1 must exist, or indexing throws.
        /// </summary>
        private static void WriteDataLittleEndian(byte[] buffer, int offset, int count, ulong value)
        {
            if (BitConverter.IsLittleEndian)
            {
                for (int i = offset; i < offset + count; i++)
                    buffer[i] = (byte)(value >> ((i - offset) * 8));
            }
            else
            {
                // Byte k of value (k = i - offset) goes to the mirrored slot, so the most
                // significant byte comes first.
                for (int i = offset; i < offset + count; i++)
                    buffer[offset + count - 1 - (i - offset)] = (byte)(value >> ((i - offset) * 8));
            }
        }

    }
}
