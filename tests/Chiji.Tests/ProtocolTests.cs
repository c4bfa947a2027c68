/*
 * Runs the connectors' framing on hand-built bytes, with no socket. A lobby push is wrapped as the
 * lobby sends it, protobuf inside a NetMessageO on channel 2, then gzipped, and the TCP
 * connector's receive hook must return the same message. A packet framed by the UDP connector is
 * taken apart by hand: control byte, sparse-array decompression, then NetMessageI with the session
 * uid and token.
 */
using System.IO;
using System.IO.Compression;
using Calrorel.Network;
using Chiji.Network;
using Chiji.Util;
using Google.FlatBuffers;
using Google.Protobuf;
using io.dranonix.common_protocol;
using Io.Dranonix.CommonProtocol.Pb;
using Xunit;

namespace Chiji.Tests
{
    // The generated protocol code as the connectors frame it: a lobby push coming down, the battle envelope going up.
    public class ProtocolTests
    {
        // The connectors' framing is protected: these subclasses only open it to the tests.
        class LobbyConnector : CtiTcpClientConnector
        {
            /// <summary>
            /// Returns whether the bytes decoded; protocol is the envelope's channel, and packet
            /// holds its data.
            /// </summary>
            public bool Receive(DataWrapper raw, out int protocol, out Packet packet) { return OnHookReceivedDataInternal(raw, out protocol, out packet); }
        }

        class BattleConnector : CtiUdpClientConnector
        {
            /// <summary>
            /// The token set here is what the framing writes into the envelope's identity.
            /// </summary>
            public BattleConnector(byte[] token) { hostInfo = new HostInfo { token = token }; }
            /// <summary>
            /// Only the first returned-length bytes of data are the frame.
            /// </summary>
            public int Frame(Packet packet, out byte[] data) { return DefaultSerialize(packet, out data); }
        }

        [Fact]
        public void LobbyPush_WithNestedData_RoundTripsThroughTheLobbyEnvelope()
        {
            // A PMValueDTO can hold sub-fields in its Data, so field 20026 carries a nested pair
            // of values.
            var task = new PMPackDTO.Types.PMValueDTO();
            task.Data.Add(new PMPackDTO.Types.PMDTO { FieldIndex = 20027, Value = new PMPackDTO.Types.PMValueDTO { VInt = 7 } });
            task.Data.Add(new PMPackDTO.Types.PMDTO { FieldIndex = 20028, Value = new PMPackDTO.Types.PMValueDTO { VInt = 3 } });
            var push = new PMPackDTO { CacheId = 20001 };
            push.Data.Add(new PMPackDTO.Types.PMDTO { FieldIndex = 20003, Value = new PMPackDTO.Types.PMValueDTO { VString = "Ann" } });
            push.Data.Add(new PMPackDTO.Types.PMDTO { FieldIndex = 20026, Value = task });

            // as the lobby sends it: NetMessageO on channel 2, gzipped
            var builder = new FlatBufferBuilder(256);
            VectorOffset data = NetMessageO.CreateDataVector(builder, push.ToByteArray());
            builder.Finish(NetMessageO.CreateNetMessageO(builder, 2, data).Value);
            var zipped = new MemoryStream();
            // Disposing the GZipStream writes its trailer before the bytes are taken out of the
            // stream.
            using (var gzip = new GZipStream(zipped, CompressionMode.Compress)) gzip.Write(builder.SizedByteArray());
            byte[] wire = zipped.ToArray();

            Assert.True(new LobbyConnector().Receive(new DataWrapper { data = wire, length = wire.Length }, out int protocol, out Packet packet));
            Assert.Equal(2, protocol);
            // Protobuf messages compare by value, so the nested fields must survive the round trip
            // intact.
            Assert.Equal(push, packet.GetPbObject<PMPackDTO>());
        }

        [Fact]
        public void BattleEnvelope_CarriesIdentityAndPayload()
        {
            byte[] token = { 1, 2, 250 };
            var connector = new BattleConnector(token);
            Packet packet = Packet.New(44, new byte[] { 9, 0, 0, 8 });
            packet.sessionUid = 1234;

            int length = connector.Frame(packet, out byte[] wire);

            Assert.Equal(160, wire[0]);   // the uncompressed-packet control code, then the sparse-packed envelope
            // Everything after the control byte, up to the returned length, is the packed
            // envelope.
            byte[] packed = new byte[length - 1];
            System.Buffer.BlockCopy(wire, 1, packed, 0, packed.Length);
            // The decompressed envelope is written into this buffer; 4096 bytes is room enough for
            // this small one.
            byte[] envelope = new byte[4096];
            CtiUtility.SparseArray_Decompress(packed, packed.Length, ref envelope);
            NetMessageI message = NetMessageI.GetRootAsNetMessageI(new ByteBuffer(envelope));
            Assert.Equal(44, message.Channel);
            Assert.Equal(new byte[] { 9, 0, 0, 8 }, message.GetDataArray());
            IdentifyI identity = message.Identify.Value;
            Assert.Equal(1234, identity.SessionUid);
            // The token is read back signed: 250 becomes 250 - 256 = -6.
            Assert.Equal(new sbyte[] { 1, 2, -6 }, identity.GetTokenArray());
        }
    }
}
