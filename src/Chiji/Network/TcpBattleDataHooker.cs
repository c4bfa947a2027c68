/*
 * Receive hook for Packet frames that decodes the same frame format as the UDP connector's receive
 * side, but without any handshake gate. Frames with control code 161 are decoded directly, and
 * frames with 162 are gunzipped first. The payload is sparse-array decompressed into a reusable
 * buffer, read as a FlatBuffers NetMessageO, and turned into a Packet keyed by its channel.
 */
using System;
using Calrorel.Network;
using UnityEngine;
using io.dranonix.common_protocol;
// "Utility" is Chiji.Util.CtiUtility for every file (global using in Chiji/Util/CtiUtility.Codec.cs).

namespace Chiji.Network
{
    public class TcpBattleDataHooker : ICustomDataHooker<Packet>
    {
        protected const byte kCustomUncompressedPacketControlCodeReq = 160;
        protected const byte kCustomUncompressedPacketControlCodeAck = 161;
        protected const byte kCustomGzipPacketControlCodeAck = 162;
        protected byte[] _receiveSwapBuffer = new byte[1024 * 4];

        /// <summary>
        /// Returns false for other control codes (protocol -1) and for messages without data
        /// (protocol already set to the channel). The swap buffer grows only when it is smaller
        /// than twice the payload length, so it is reused across calls.
        /// </summary>
        public bool HookReceivedData(DataWrapper raw, out int protocol, out Packet packet) {
            int control_code = raw.command;
            int data_length = raw.length;
            protocol = -1;
            packet = null;

            if (control_code == kCustomUncompressedPacketControlCodeAck || control_code == kCustomGzipPacketControlCodeAck) {
                byte[] real_received_data = null;
                if (control_code == kCustomGzipPacketControlCodeAck) {
                    data_length = Utility.Gzip_DecompressData(raw.data, out real_received_data);
                }
                else {
                    real_received_data = raw.data;
                }

                // Handle compressed data
                if (_receiveSwapBuffer.Length < data_length * 2) {
                    _receiveSwapBuffer = new byte[Utility.NextPowerOfTwo(data_length * 2)];
                }

                Utility.SparseArray_Decompress(real_received_data, data_length, ref _receiveSwapBuffer);
                NetMessageO netMsg = NetMessageO.GetRootAsNetMessageO(new FlatBuffers.ByteBuffer(_receiveSwapBuffer));

                protocol = netMsg.Channel;
                ArraySegment<byte>? msg_data = netMsg.GetDataBytes();
                if (msg_data != null && netMsg.DataLength > 0) {
                    packet = Packet.New((ushort) protocol, msg_data.Value.Array, msg_data.Value.Offset, netMsg.DataLength);
                }
            }

            return packet != null;
        }
    }
}
