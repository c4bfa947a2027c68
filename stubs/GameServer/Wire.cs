// Stand-in for the game's servers: the message envelope both ways, as the client's connectors write and read it.
// Uplink (lobby and fight): a FlatBuffers NetMessageI {channel, identify {token, sessionUid, seq}, data}.
// Downlink: a FlatBuffers NetMessageO {channel, data}; gzip'd on the lobby socket, sparse-packed behind the control
// byte 161 on the fight link.
using System;
using System.IO;
using System.IO.Compression;
using Google.FlatBuffers;
using Google.Protobuf;
using io.dranonix.common_protocol;
using Chiji.Util;

namespace Chiji.GameServer
{
    /// <summary>One uplink message.</summary>
    public class InMessage
    {
        public int channel;
        public int sessionUid;
        public int seq;
        public byte[] token;
        public byte[] data;

        public T Parse<T>(MessageParser<T> parser) where T : IMessage<T>
        {
            return parser.ParseFrom(data ?? new byte[0]);
        }
    }

    public static class Wire
    {
        // control bytes of the fight link (CtiUdpClientConnector)
        public const byte kFightUplink = 160;
        public const byte kFightDownlink = 161;

        public static InMessage ReadNetMessageI(byte[] buffer)
        {
            NetMessageI msg = NetMessageI.GetRootAsNetMessageI(new ByteBuffer(buffer));
            InMessage m = new InMessage();
            m.channel = msg.Channel;
            m.data = msg.GetDataArray() ?? new byte[0];
            IdentifyI? id = msg.Identify;
            if (id.HasValue)
            {
                m.sessionUid = id.Value.SessionUid;
                m.seq = id.Value.Seq;
                sbyte[] token = id.Value.GetTokenArray();
                if (token != null)
                {
                    m.token = new byte[token.Length];
                    Buffer.BlockCopy(token, 0, m.token, 0, token.Length);
                }
            }
            return m;
        }

        public static byte[] BuildNetMessageO(int channel, byte[] payload)
        {
            FlatBufferBuilder builder = new FlatBufferBuilder(64 + (payload == null ? 0 : payload.Length));
            VectorOffset data = new VectorOffset();
            if (payload != null && payload.Length > 0)
            {
                data = NetMessageO.CreateDataVector(builder, payload);
            }
            builder.Finish(NetMessageO.CreateNetMessageO(builder, (short)channel, data).Value);
            return builder.SizedByteArray();
        }

        /// <summary>A lobby downlink frame: gzip(NetMessageO).</summary>
        public static byte[] LobbyFrame(int channel, byte[] payload)
        {
            byte[] raw = BuildNetMessageO(channel, payload);
            using (MemoryStream output = new MemoryStream())
            {
                using (GZipStream gzip = new GZipStream(output, CompressionLevel.Fastest, true))
                {
                    gzip.Write(raw, 0, raw.Length);
                }
                return output.ToArray();
            }
        }

        /// <summary>
        /// A fight downlink message: 161, then the sparse-packed NetMessageO. The client unpacks into a buffer of twice
        /// the received length, so a message whose zero runs pack tighter than that is followed by non-zero filler
        /// bytes (they unpack after the end of the FlatBuffer, where nothing reads them).
        /// </summary>
        public static byte[] FightFrame(int channel, byte[] payload)
        {
            byte[] raw = BuildNetMessageO(channel, payload);
            byte[] packed = null;
            int n = CtiUtility.SparseArray_Compress(raw, raw.Length, ref packed);
            int needed = (raw.Length + 1) / 2;
            int total = Math.Max(n, needed);
            byte[] frame = new byte[1 + total];
            frame[0] = kFightDownlink;
            Buffer.BlockCopy(packed, 0, frame, 1, n);
            for (int i = 1 + n; i < frame.Length; ++i)
            {
                frame[i] = 0xFF;
            }
            return frame;
        }

        /// <summary>The NetMessageI of a fight uplink message (data after the control byte).</summary>
        public static InMessage ReadFightUplink(byte[] data, int offset, int length)
        {
            byte[] packed = new byte[length];
            Buffer.BlockCopy(data, offset, packed, 0, length);
            byte[] raw = new byte[Math.Max(64, length * 8)];
            while (true)
            {
                try
                {
                    int n = CtiUtility.SparseArray_Decompress(packed, length, ref raw);
                    byte[] exact = new byte[n];
                    Buffer.BlockCopy(raw, 0, exact, 0, n);
                    return ReadNetMessageI(exact);
                }
                catch (InvalidDataException)
                {
                    if (raw.Length > length * 256 + 1024)
                    {
                        throw;
                    }
                    raw = new byte[raw.Length * 4];
                }
            }
        }
    }
}
