using System;

namespace Google.FlatBuffers
{
    /// <summary>
    /// Members the game's FlatBuffers runtime had beyond the served one: the finished buffer of a builder copied into a
    /// caller's (shared) array, and the raw bytes of a ByteBuffer.
    /// </summary>
    public static class FlatBuffersExtensions
    {
        extension(FlatBufferBuilder builder)
        {
            /// <summary>Size of the finished buffer (what SizedByteArray copies).</summary>
            public int SizedArrayLength
            {
                get { return builder.DataBuffer.Length - builder.DataBuffer.Position; }
            }

            /// <summary>Copies the finished buffer into data at offset; data grows when it is too small.</summary>
            public void SizedByteArray(ref byte[] data, int offset = 0)
            {
                int length = builder.SizedArrayLength;
                if (data == null || data.Length < offset + length)
                {
                    Array.Resize(ref data, offset + length);
                }
                ArraySegment<byte> sized = builder.DataBuffer.ToArraySegment(builder.DataBuffer.Position, length);
                Buffer.BlockCopy(sized.Array, sized.Offset, data, offset, length);
            }
        }

        extension(ByteBuffer bb)
        {
            /// <summary>The bytes the buffer reads from.</summary>
            public byte[] Data
            {
                get { return bb.ToFullArray(); }
            }
        }

        extension(ByteBuffer)
        {
            /// <summary>Makes data ready to receive a sized buffer: an array to write into, written from its start.</summary>
            public static void FormalizeData(ref byte[] data, out int offset)
            {
                if (data == null)
                {
                    data = new byte[0];
                }
                offset = 0;
            }
        }
    }
}
