/*
 * Turns TCP data into Packets and back. Incoming bytes are gzip-decompressed and read as a
 * FlatBuffers NetMessageO, whose channel becomes the protocol and whose data becomes the Packet.
 * Outgoing Packets are built into a NetMessageI with a pooled builder. The result is copied into a
 * send buffer that every call reuses.
 */
using System;
using Calrorel.Network;
using Google.FlatBuffers;
using UnityEngine;
using io.dranonix.common_protocol;

namespace Chiji.Network {
    public class CtiTcpClientConnector : TcpClientConnector<Packet> {
        public CtiTcpClientConnector() : base() {
        }

        protected override bool OnHookReceivedDataInternal(DataWrapper raw, out int protocol, out Packet packet ) {
            //the specific data converting from Bytes to Packet are written for concrete object
            int sessionUid = raw.command;
            int dataLen = raw.length;
            protocol = -1;
            packet   = null;

            byte[] tempBuf = null;
            try {
                // dataLen now holds the decompressed length. If decompression throws, the error is
                // logged and false is returned with protocol left at -1.
                dataLen = Utility.Gzip_DecompressData(raw.data, out tempBuf);
            } catch ( Exception ex ) {
                Debug.LogErrorFormat("{0}\n{1}",ex.Message,ex.StackTrace);
                packet = null;
                return false;
            }
            ByteBuffer bb = new ByteBuffer(tempBuf);
            NetMessageO netMsg = io.dranonix.common_protocol.NetMessageO.GetRootAsNetMessageO( bb );
            protocol = (int)netMsg.Channel;
            ArraySegment<byte>? data = netMsg.GetDataBytes();
            // A message with no data bytes still sets protocol, but packet stays null, so the
            // method reports failure.
            if( data != null && netMsg.DataLength > 0 ) {
                packet = Packet.New( (UInt16)protocol,data.Value.Array,data.Value.Offset,netMsg.DataLength );
            }
            return packet!=null;
        }

        protected sbyte[] _tokenSwapBuffer;
        protected int    _expired_cmd1;
		protected int    _total_cmd1;
        protected byte[] _sendSwapBuffer = new byte[4096];
        protected override int DefaultSerialize(Packet msg, out byte[] data )
        {
            Packet packet = msg as Packet;
            data = null;
            int datalen = 0;
            if ( packet != null ) {
                var builderHandle = FlatBufferBuilderPool.instance.Fetch();
                var builder = builderHandle.Value;
                VectorOffset dataVec = new VectorOffset();
                if ( packet.dataLength > 0 ) {
                    builder.StartVector( sizeof( byte ), packet.dataLength, sizeof( byte ) );
                    // FlatBuffers builds from the end backwards, so bytes are added last to first
                    // to keep their original order.
                    for ( int i = packet.dataLength - 1; i >= 0; --i ) { builder.AddByte( packet.data[i] ); }
                    dataVec = builder.EndVector();
                }
                // The identify carries an empty vector, the session id cast to int, and the shared
                // Packet.messageSeq.
                Offset<IdentifyI> identify = IdentifyI.CreateIdentifyI( builder, new VectorOffset(), (int)packet.sessionUid, Packet.messageSeq );
                builder.Finish( NetMessageI.CreateNetMessageI( builder, (short)packet.msgID, identify, dataVec ).Value );
                datalen = builder.SizedArrayLength;
                // The buffer only grows and is never shrunk, so later calls reuse the larger
                // array.
                if( _sendSwapBuffer.Length < datalen ) {
                    _sendSwapBuffer = new byte[Utility.NextPowerOfTwo( datalen )];
                }
                // The copy must happen before Release, because the builder goes back to the pool
                // after that. Callers may read only the first datalen bytes of data, and the next
                // call overwrites them.
                builder.SizedByteArray( ref _sendSwapBuffer, 0 );
                builderHandle.Release();
                data    = _sendSwapBuffer;
            }
            // Returns 0 with data null when msg is null.
            return datalen;
        }

        protected override bool CheckDataWrapperExpired( DataWrapper wrapper ) {
            // Always returns false, so no wrapper is ever dropped as expired.
            return false;
        }
    }
}
