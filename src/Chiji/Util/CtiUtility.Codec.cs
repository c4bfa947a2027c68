// The code calls these helpers as "Utility" (two files spelled the alias out): one class for all.
global using Utility = Chiji.Util.CtiUtility;

using System;
using System.IO;
using System.IO.Compression;


namespace Chiji.Util
{
    /// <summary>
    /// Buffer and packing helpers shared by the connectors and the static data.
    ///
    /// Sparse-array packing (SparseArray_Compress / SparseArray_Decompress), for data with many zero bytes
    /// such as FlatBuffers:
    ///   a non-zero byte stands for itself;
    ///   a zero byte is followed by a count byte n (1..255) and stands for n zero bytes.
    /// A packed array is at most 2 * length bytes long (isolated zeros), so a buffer of 2 * length + 1 always
    /// holds it.
    /// </summary>
    public static partial class CtiUtility
    {
        /// <summary>The smallest power of two that is at least <paramref name="v"/> (1 for v &lt;= 1).</summary>
        public static int NextPowerOfTwo(int v)
        {
            if (v <= 1)
            {
                return 1;
            }
            v--;
            v |= v >> 1;
            v |= v >> 2;
            v |= v >> 4;
            v |= v >> 8;
            v |= v >> 16;
            return v + 1;
        }

        /// <summary>
        /// Packs the first <paramref name="length"/> bytes of <paramref name="src"/> into <paramref name="dst"/>
        /// (made larger when it cannot hold the worst case); returns the packed length.
        /// </summary>
        public static int SparseArray_Compress(byte[] src, int length, ref byte[] dst)
        {
            if (src == null || length < 0 || length > src.Length)
            {
                throw new ArgumentException("SparseArray_Compress: length out of the source array");
            }
            int worst = length * 2;
            if (dst == null || dst.Length < worst)
            {
                dst = new byte[NextPowerOfTwo(Math.Max(worst, 1))];
            }

            int o = 0;
            int i = 0;
            while (i < length)
            {
                byte b = src[i];
                if (b != 0)
                {
                    dst[o++] = b;
                    ++i;
                    continue;
                }
                int run = 1;
                while (run < 255 && i + run < length && src[i + run] == 0)
                {
                    ++run;
                }
                dst[o++] = 0;
                dst[o++] = (byte)run;
                i += run;
            }
            return o;
        }

        /// <summary>
        /// Unpacks the first <paramref name="length"/> bytes of <paramref name="src"/> into <paramref name="dst"/>;
        /// returns the unpacked length. Never writes beyond the end of <paramref name="dst"/>: data that would
        /// unpack to more than dst.Length bytes, or that ends inside a zero run, is refused with InvalidDataException.
        /// </summary>
        public static int SparseArray_Decompress(byte[] src, int length, ref byte[] dst)
        {
            if (src == null || length < 0 || length > src.Length)
            {
                throw new ArgumentException("SparseArray_Decompress: length out of the source array");
            }
            if (dst == null)
            {
                throw new ArgumentNullException("dst");
            }

            int limit = dst.Length;
            int o = 0;
            int i = 0;
            while (i < length)
            {
                byte b = src[i++];
                if (b != 0)
                {
                    if (o >= limit)
                    {
                        throw new InvalidDataException("SparseArray_Decompress: output larger than the buffer of " + limit + " bytes");
                    }
                    dst[o++] = b;
                    continue;
                }
                if (i >= length)
                {
                    throw new InvalidDataException("SparseArray_Decompress: data ends inside a zero run");
                }
                int run = src[i++];
                if (run == 0)
                {
                    throw new InvalidDataException("SparseArray_Decompress: empty zero run");
                }
                if (o + run > limit)
                {
                    throw new InvalidDataException("SparseArray_Decompress: output larger than the buffer of " + limit + " bytes");
                }
                Array.Clear(dst, o, run);
                o += run;
            }
            return o;
        }

        /// <summary>Unpacks a gzip stream; returns its length and the bytes in <paramref name="result"/>.</summary>
        public static int Gzip_DecompressData(byte[] data, out byte[] result)
        {
            using (MemoryStream input = new MemoryStream(data, false))
            using (GZipStream gzip = new GZipStream(input, CompressionMode.Decompress))
            using (MemoryStream output = new MemoryStream())
            {
                gzip.CopyTo(output);
                result = output.ToArray();
            }
            return result.Length;
        }

        /// <summary>CRC-32 (IEEE 802.3, the zip/png checksum).</summary>
        public static class CRC32
        {
            private static readonly uint[] s_table = MakeTable();

            private static uint[] MakeTable()
            {
                uint[] table = new uint[256];
                for (uint n = 0; n < 256; ++n)
                {
                    uint c = n;
                    for (int k = 0; k < 8; ++k)
                    {
                        c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    }
                    table[n] = c;
                }
                return table;
            }

            /// <summary>Checksum of the first <paramref name="count"/> bytes of <paramref name="data"/>.</summary>
            public static uint Crc32(byte[] data, int count)
            {
                uint crc = 0xFFFFFFFFu;
                for (int i = 0; i < count; ++i)
                {
                    crc = s_table[(crc ^ data[i]) & 0xFF] ^ (crc >> 8);
                }
                return crc ^ 0xFFFFFFFFu;
            }
        }
    }
}
