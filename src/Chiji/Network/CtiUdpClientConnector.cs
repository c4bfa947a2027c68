/*
 * Client connector for Packet over UDP that runs a handshake before reporting the connection and
 * encodes packets as FlatBuffers messages. ConnectInternal sets the waiting state. Once the
 * transport connects, OnInternalConnected sends an empty message 37, and Update resends it every
 * five seconds, up to ten times. A reply on channel 38 grants access and fires the connected
 * event. Outgoing packets carry the host token until access is granted, and frames start with a
 * control byte followed by a sparse-array-compressed payload, which incoming frames may also gzip.
 */
using System;
using Google.FlatBuffers;
using io.dranonix.common_protocol;
using Calrorel.Network;
using UnityEngine;
// "Utility" is Chiji.Util.CtiUtility for every file (global using in Chiji/Util/CtiUtility.Codec.cs).

namespace Chiji.Network
{
    public class CtiUdpClientConnector : Calrorel.Network.UdpClientConnector<Packet>
    {
        protected enum EAuthState {
            E_AUTH_DENIED = 0,
            E_AUTH_WAIT_INTERNAL_CONNECTED = 1,  // Only be used in this class

            E_AUTH_CHECK = 2,
            E_AUTH_GRANTED = 3,
        }

        /// <summary>
        /// Signed copy of hostInfo.token for the FlatBuffers token vector, reused while the token
        /// length stays the same.
        /// </summary>
        protected sbyte[] _tokenSwapBuffer;
        /// <summary>
        /// Holds the outgoing frame; DefaultSerialize returns this very array, so its contents stay
        /// valid only until the next serialize call.
        /// </summary>
        protected byte[] _sendSwapBuffer = new byte[1024*4];
        protected byte[] _receiveSwapBuffer = new byte[1024*4];
        protected float _wait_auth_ticks;
        protected const float kAuthTimeout = 5.0f;
        protected const int kAuthRetryCount = 10;
        protected const byte kCustomUncompressedPacketControlCodeReq = 160;
        protected const byte kCustomUncompressedPacketControlCodeAck = 161;
        protected const byte kCustomGzipPacketControlCodeAck = 162;
        protected EAuthState _authSt;
        protected int _auth_retry_times;

        protected override void OnInternalConnected() {
            Packet pkt = Packet.Empty(37);
            
            byte[] serialized_data = null;
            int length = Serialize(pkt, out serialized_data);
            // A non-positive length means nothing was serialized; either failure closes the
            // connection instead of waiting for a reply to a message that was never sent.
            if (length <= 0 || !Send(serialized_data, length, null)) {
                _authSt = EAuthState.E_AUTH_DENIED;
                Debug.LogWarning("CtiUdpClientConnector: Failed to send auth");
                Close();
            }
            else {
                _authSt = EAuthState.E_AUTH_CHECK;
                Debug.LogWarning("CtiUdpClientConnector: peer connected, still waiting for auth.");
            }

            pkt.Release();
        }

        protected override void OnInternalClosed() {
            _authSt = EAuthState.E_AUTH_DENIED;
            _wait_auth_ticks = 0;
            _auth_retry_times = 0;
            base.OnInternalClosed();
        }

        /// <summary>
        /// Decodes frames with control code 161 (plain) or 162 (gzip); any other code gives
        /// protocol -1 and false. During the check, a channel 38 message only grants access and
        /// raises the connected event, still returning false. Once granted, the channel becomes the
        /// protocol and the data a new Packet. In the waiting and denied states decoded messages
        /// are dropped.
        /// </summary>
        protected override bool OnHookReceivedDataInternal(DataWrapper raw, out int protocol, out Packet packet) {
            int control_code = raw.command;
            int data_length = raw.length;
            protocol = -1;
            packet = null;

            if (control_code == kCustomUncompressedPacketControlCodeAck || control_code == kCustomGzipPacketControlCodeAck) {
                byte[] real_received_data = null;
                if (control_code == kCustomGzipPacketControlCodeAck) {
                    // For gzip frames the length used from here on is the decompressed length, not
                    // raw.length.
                    data_length = Utility.Gzip_DecompressData(raw.data, out real_received_data);
                }
                else {
                    real_received_data = raw.data;
                }

                // Handle compressed data
                if (_receiveSwapBuffer.Length < data_length * 2) {
                    // The decompression target is kept at least twice the payload length: the
                    // default 4096 bytes serves payloads up to 2048, and a 2049-byte payload makes
                    // a new, larger buffer.
                    _receiveSwapBuffer = new byte[Utility.NextPowerOfTwo(data_length * 2)];
                }

                Utility.SparseArray_Decompress(real_received_data, data_length, ref _receiveSwapBuffer);
                NetMessageO netMsg = NetMessageO.GetRootAsNetMessageO(new FlatBuffers.ByteBuffer(_receiveSwapBuffer));
                if (_authSt == EAuthState.E_AUTH_CHECK) {
                    if (netMsg.Channel == 38) {
                        _authSt = EAuthState.E_AUTH_GRANTED;
                        Debug.LogWarning("CtiUdpClientConnector: auth granted.");
                        InvokeEvent_OnConnected();
                    }
                }
                else if (_authSt == EAuthState.E_AUTH_GRANTED) {
                    protocol = netMsg.Channel;
                    ArraySegment<byte>? msg_data = netMsg.GetDataBytes();
                    // A message without data produces no packet, so the method returns false even
                    // though protocol was already set.
                    if (msg_data != null && netMsg.DataLength > 0) {
                        packet = Packet.New((ushort)protocol, msg_data.Value.Array, msg_data.Value.Offset, netMsg.DataLength);
                    }
                }
            }

            return packet != null;
        }

        /// <summary>
        /// Builds a NetMessageI from the message id, an IdentifyI (token, session id,
        /// Packet.messageSeq) and the packet data, compresses it and puts control byte 160 in
        /// front. The returned length counts that byte: a 40-byte compressed body gives 41. A null
        /// packet returns 0 with data null.
        /// </summary>
        protected override int DefaultSerialize(Packet msg, out byte[] data) {
            Packet pkt = msg as Packet;
            data = null;
            int length = 0;

            // Prepare the data buffer to send
            if (pkt != null) {
                // Fetch builder from pool
                var swapBuilderHandle = FlatBuffers.FlatBufferBuilderPool.instance.Fetch();
                var sender = swapBuilderHandle.Value;
                Offset<NetMessageI> netMsg;

                // Create the data buffer in FlatBuffer's way
                VectorOffset dataVecOffset = new VectorOffset();
                if (pkt.dataLength > 0) {
                    byte[] dataBytes = pkt.data;
                    sender.StartVector(sizeof(byte), pkt.dataLength, sizeof(byte));
                    // FlatBuffers builds vectors from the end backwards, so bytes are added last
                    // to first to keep their original order.
                    for (int i = pkt.dataLength - 1; i >= 0; --i) {
                        sender.AddByte(dataBytes[i]);
                    }
                    dataVecOffset = sender.EndVector();
                }

                VectorOffset tokenVecOffset = new VectorOffset();
                // The token is sent only until access is granted; afterwards the vector offset
                // stays default and the token field is left unset.
                if (_authSt != EAuthState.E_AUTH_GRANTED) {
                    if (hostInfo != null && hostInfo.token != null && hostInfo.token.Length > 0) {
                        if (_tokenSwapBuffer == null || _tokenSwapBuffer.Length != hostInfo.token.Length) {
                            _tokenSwapBuffer = new sbyte[hostInfo.token.Length];
                        }

                        for (int i = 0; i < hostInfo.token.Length; ++i) {
                            _tokenSwapBuffer[i] = (sbyte) hostInfo.token[i];
                        }
                    }

                    // If hostInfo has no token now but an earlier call filled _tokenSwapBuffer,
                    // that earlier token is still sent.
                    tokenVecOffset = _tokenSwapBuffer != null ? IdentifyI.CreateTokenVector(sender, _tokenSwapBuffer) : new VectorOffset();
                }
                Offset<IdentifyI> identify = IdentifyI.CreateIdentifyI(sender, tokenVecOffset, (int)pkt.sessionUid, Packet.messageSeq);

                netMsg = NetMessageI.CreateNetMessageI(sender,
                    (short) pkt.msgID, identify,
                    dataVecOffset);

                sender.Finish(netMsg.Value);

                // Prepare send buffer
                if (_sendSwapBuffer.Length < sender.SizedArrayLength) {
                    _sendSwapBuffer = new byte[Utility.NextPowerOfTwo(sender.SizedArrayLength)];
                }

                sender.SizedByteArray(ref _sendSwapBuffer,0);

                // Create temporary buffer to swap data
                SharedBuffer shared_buf_to_send = Utility.FetchSharedBuffer(sender.SizedArrayLength * 2 + 1);

                length = Utility.SparseArray_Compress(_sendSwapBuffer, sender.SizedArrayLength, ref shared_buf_to_send.buffer);
                Buffer.BlockCopy(shared_buf_to_send.buffer, 0, _sendSwapBuffer, 1, length);
                shared_buf_to_send.Release();

                swapBuilderHandle.Release();

                _sendSwapBuffer[0] = kCustomUncompressedPacketControlCodeReq;
                data = _sendSwapBuffer;
                length++;
            }

            return length;
        }

        protected override bool ConnectInternal(HostInfo hostInfo) {
            if (base.ConnectInternal(hostInfo)) {
                // Update ignores this state, so no handshake timeout runs until
                // OnInternalConnected has sent the first message and moved to the check state.
                _authSt = EAuthState.E_AUTH_WAIT_INTERNAL_CONNECTED;
                _wait_auth_ticks = 0;
                return true;
            }

            return false;
        }

        public override void Update() {
            base.Update();

            // After the first send, each time more than five seconds pass without a reply the
            // message is resent, up to ten times; the next timeout closes the connection, so a
            // silent peer is dropped after more than 55 seconds.
            if (_authSt == EAuthState.E_AUTH_CHECK) {
                _wait_auth_ticks += Time.deltaTime;
                if (_wait_auth_ticks > kAuthTimeout) {
                    if (_auth_retry_times < kAuthRetryCount) {
                        Debug.LogWarning("CtiUdpClientConnector: resend auth");
                        Packet pkt = Packet.Empty(37);

                        byte[] serialized_data = null;
                        int length = Serialize(pkt, out serialized_data);
                        if (length <= 0 || !Send(serialized_data, length, null)) {
                            _authSt = EAuthState.E_AUTH_DENIED;
                            Debug.LogWarning("CtiUdpClientConnector: Failed to send auth");
                            Close();
                        }
                        else {
                            ++_auth_retry_times;
                            _wait_auth_ticks = 0.0f;
                        }
                    }
                    else {
                        _authSt = EAuthState.E_AUTH_DENIED;
                        Debug.LogWarning("CtiUdpClientConnector: Wait auth reply time out");
                        Close();
                    }
                }
            }
        }
    }
}
