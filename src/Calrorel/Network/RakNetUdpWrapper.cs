/*
 * Implements the native RakNet entry points in managed code. Each integer handle maps to a Peer
 * with its own non-blocking socket, its connection list and its queue of received packets. Every
 * public call takes _lock, finds the peer and usually calls Pump. Pump drains the socket through
 * HandleFrame and then runs each connection's timers. HandleFrame turns frames into connection
 * state changes and into _Packet_t entries on the received queue. The receive calls copy those
 * entries into unmanaged memory tracked in _allocations, which the next receive call or
 * RkN_ReleasePacketList frees.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using RakNet;

namespace Calrorel.Network
{
    /// <summary>
    /// The IRakNetWrapper behind RakNetNativeHelper.gNativeHelper: RakNet-style peers over plain UDP sockets.
    ///
    /// Every peer owns one UDP socket. The network work (reading datagrams, acknowledging, resending,
    /// pinging, timing out) is done whenever the peer is called (send, receive, ping ...), so a peer that is
    /// polled every frame keeps its connections alive.
    ///
    /// Wire format, one UDP datagram = one frame, integers little-endian:
    ///   [1] CONNECT_REQUEST  : u8 1, u32 nonce              client -> server, resent until accepted
    ///   [2] CONNECT_ACCEPT   : u8 2, u32 nonce              server -> client
    ///   [3] CONNECT_REFUSED  : u8 3, u32 nonce              server -> client (no free incoming connection)
    ///   [4] DATA_UNRELIABLE  : u8 4, payload                sent once
    ///   [5] DATA_RELIABLE    : u8 5, u8 channel, u32 seq, u8 flags, payload
    ///                          seq counts per ordering channel from 0; flags bit 0 = "more fragments follow"
    ///                          (messages longer than kMaxFragment bytes go as consecutive fragments);
    ///                          resent every kResendMS until acknowledged, delivered once and in order per channel
    ///   [6] ACK              : u8 6, u8 channel, u32 seq
    ///   [7] DISCONNECT       : u8 7
    ///   [8] PING             : u8 8, i64 sender's clock (ms)
    ///   [9] PONG             : u8 9, i64 the ping's clock value echoed
    /// A user message's first byte is its message id: it is reported as the packet's control_cmd, the rest as its data.
    /// Connection events are packets without data whose control_cmd is one of the ids RakNetPeer reacts to.
    /// Received packets stay allocated until the next receive call on the same peer (RkN_Receive, RkN_ReceiveCycle)
    /// or until RkN_ReleasePacketList (RkN_ReceiveCycle2).
    /// </summary>
    public class RakNetUdpWrapper : IRakNetWrapper
    {
        // connection events reported as control_cmd
        const int ID_CONNECTION_REQUEST_ACCEPTED = 16;
        /// <summary>
        /// Queued when an outgoing attempt runs out of attempts and time, or when the server
        /// answers with CONNECT_REFUSED.
        /// </summary>
        const int ID_CONNECTION_ATTEMPT_FAILED = 17;
        /// <summary>
        /// Queued on the accepting side as soon as a new CONNECT_REQUEST is accepted.
        /// </summary>
        const int ID_NEW_INCOMING_CONNECTION = 19;
        /// <summary>
        /// Queued when the remote sends DISCONNECT, or when RkN_CloseConnection closes a connection
        /// that was already connected.
        /// </summary>
        const int ID_DISCONNECTION_NOTIFICATION = 21;
        /// <summary>
        /// Queued when a connected remote is silent for kConnectionTimeoutMS, or when it sends a
        /// new request with a different nonce.
        /// </summary>
        const int ID_CONNECTION_LOST = 22;

        // frame types
        const byte kFrameConnectRequest = 1;
        const byte kFrameConnectAccept = 2;
        const byte kFrameConnectRefused = 3;
        const byte kFrameUnreliable = 4;
        const byte kFrameReliable = 5;
        const byte kFrameAck = 6;
        const byte kFrameDisconnect = 7;
        const byte kFramePing = 8;
        const byte kFramePong = 9;

        /// <summary>
        /// One type byte, one channel byte, a four-byte sequence number and one flags byte. The
        /// payload starts at offset 7.
        /// </summary>
        const int kReliableHeader = 7;          // type, channel, seq, flags
        /// <summary>
        /// Example: a 3000-byte message goes as three fragments of 1200, 1200 and 600 bytes, with
        /// consecutive sequence numbers and flags 1, 1, 0.
        /// </summary>
        const int kMaxFragment = 1200;
        /// <summary>
        /// This is the largest UDP payload over IPv4: 65535 minus the 20-byte IP header and the
        /// 8-byte UDP header.
        /// </summary>
        const int kMaxDatagram = 65507;
        /// <summary>
        /// This is only the lower bound. Pump resends after max(100, 2 × ping) ms.
        /// </summary>
        const long kResendMS = 100;
        const long kPingIntervalMS = 1000;
        /// <summary>
        /// Pings go out every second and each pong refreshes lastHeard, so only a remote that stops
        /// answering reaches this limit.
        /// </summary>
        const long kConnectionTimeoutMS = 10000;
        /// <summary>
        /// Returned by RkN_GetAveragePing for an unknown peer or connection, or before any pong has
        /// been measured.
        /// </summary>
        const int kDefaultPing = 1000;

        /// <summary>
        /// Only outgoing connections pass through Connecting. Accepted incoming connections start
        /// as Connected.
        /// </summary>
        enum EConnState
        {
            Connecting,
            Connected,
        }

        class OutgoingFragment
        {
            /// <summary>
            /// The complete frame, header included, is kept so that a resend repeats it byte for
            /// byte.
            /// </summary>
            public byte[] frame;
            public long lastSent;
        }

        class Channel
        {
            /// <summary>
            /// Each fragment takes one sequence number, so one message may advance this by several.
            /// </summary>
            public uint nextSendSeq;
            /// <summary>
            /// Fragments sent but not yet acknowledged, keyed by sequence number. An ACK removes
            /// its entry, and Pump resends whatever is left.
            /// </summary>
            public SortedDictionary<uint, OutgoingFragment> unacked = new SortedDictionary<uint, OutgoingFragment>();
            /// <summary>
            /// The lowest sequence number not yet delivered. Anything below it is a duplicate.
            /// </summary>
            public uint nextDeliverSeq;
            /// <summary>
            /// Fragments that arrived ahead of nextDeliverSeq, keyed by sequence number and holding
            /// their flags byte and payload.
            /// </summary>
            public Dictionary<uint, KeyValuePair<byte, byte[]>> held = new Dictionary<uint, KeyValuePair<byte, byte[]>>();
            /// <summary>
            /// Payload bytes of a fragmented message, collected until a fragment with flag bit 0
            /// clear completes it.
            /// </summary>
            public List<byte> assembly = new List<byte>();
        }

        class Conn
        {
            /// <summary>
            /// A local identifier taken from _nextGuid. It never goes on the wire; frames are
            /// matched to connections by remote endpoint.
            /// </summary>
            public ulong guid;
            public IPEndPoint remote;
            public EConnState state;
            /// <summary>
            /// For outgoing connections, a random value sent in each request. For incoming ones,
            /// the value copied from the request. Accept, refuse and repeated-request frames are
            /// matched against it.
            /// </summary>
            public uint nonce;
            public bool incoming;
            /// <summary>
            /// Channels are created on first use by GetChannel, on either the sending or the
            /// receiving side.
            /// </summary>
            public Dictionary<byte, Channel> channels = new Dictionary<byte, Channel>();
            public long lastHeard;
            public long lastPing;
            /// <summary>
            /// A value of -1 means no pong has been received yet. After the first pong this holds
            /// the smoothed round-trip time in ms.
            /// </summary>
            public int ping = -1;
            // connecting side
            public uint attemptsLeft;
            public long attemptInterval;
            public long lastAttempt;
            /// <summary>
            /// Once every attempt is sent, the connection fails at this clock value unless an
            /// accept has arrived.
            /// </summary>
            public long attemptDeadline;

            public Channel GetChannel(byte ch)
            {
                Channel c;
                if (!channels.TryGetValue(ch, out c))
                {
                    c = new Channel();
                    channels.Add(ch, c);
                }
                return c;
            }
        }

        class Peer
        {
            /// <summary>
            /// Null until RkN_Startup succeeds, and null again after ShutdownPeer. Most calls do
            /// nothing while it is null.
            /// </summary>
            public Socket socket;
            /// <summary>
            /// Defaults to 0, which refuses every CONNECT_REQUEST until
            /// RkN_SetMaximumIncomingConnections raises it.
            /// </summary>
            public ushort maxIncoming;
            public uint maxConnections;
            public List<Conn> conns = new List<Conn>();
            /// <summary>
            /// Packets waiting for a receive call. Message data is already in unmanaged memory from
            /// Alloc; connection events have no data.
            /// </summary>
            public Queue<_Packet_t> received = new Queue<_Packet_t>();
            /// <summary>
            /// Packets handed out by RkN_Receive and RkN_ReceiveCycle, freed at the start of the
            /// next receive call on this peer.
            /// </summary>
            public List<IntPtr> lastHandedOut = new List<IntPtr>();
            public IntPtr lastList = IntPtr.Zero;
            /// <summary>
            /// Reused for every ReceiveFrom. Each datagram is copied out to its own array before
            /// HandleFrame sees it.
            /// </summary>
            public byte[] recvBuffer = new byte[kMaxDatagram + 1];
        }

        /// <summary>
        /// Guards every field below. Every public method locks it, and the private helpers run only
        /// inside such a lock.
        /// </summary>
        readonly object _lock = new object();
        readonly Dictionary<int, Peer> _peers = new Dictionary<int, Peer>();
        /// <summary>
        /// Every pointer from Alloc with its requested size. Free releases only pointers listed
        /// here, and RkN_GetNativeMemoryUsage sums the sizes.
        /// </summary>
        readonly Dictionary<IntPtr, int> _allocations = new Dictionary<IntPtr, int>();
        /// <summary>
        /// A monotonic millisecond clock for all timers and ping timestamps. It is not wall-clock
        /// time.
        /// </summary>
        readonly Stopwatch _clock = Stopwatch.StartNew();
        readonly Random _random = new Random();
        /// <summary>
        /// Only ever incremented, so a released handle is not handed out again.
        /// </summary>
        int _nextHandle = 0;
        ulong _nextGuid = 1;
        uint _sendReceipt = 0;
        /// <summary>
        /// Default peer limit, replaced by a non-zero maxNumberOfPeers passed to RkN_Initialize2.
        /// </summary>
        uint _maxPeers = 128;

        long Now { get { return _clock.ElapsedMilliseconds; } }

        #region IRakNetWrapper

        public void RkN_Initialize()
        {
        }

        public void RkN_Initialize2(IntPtr pSettings)
        {
            // A null settings pointer leaves the current limit unchanged.
            if (pSettings != IntPtr.Zero)
            {
                _Rak_Settings_t settings = (_Rak_Settings_t)Marshal.PtrToStructure(pSettings, typeof(_Rak_Settings_t));
                if (settings.maxNumberOfPeers > 0)
                {
                    _maxPeers = settings.maxNumberOfPeers;
                }
            }
        }

        public void RkN_Uninitialize()
        {
            lock (_lock)
            {
                // Iterates over a copy of the keys because ReleasePeer removes entries from
                // _peers.
                foreach (int handle in new List<int>(_peers.Keys))
                {
                    ReleasePeer(handle);
                }
            }
        }

        public int RkN_CreatePeer()
        {
            lock (_lock)
            {
                // Returns -1 once the peer count reaches _maxPeers. The handle counter does not
                // advance in that case.
                if (_peers.Count >= _maxPeers)
                {
                    return -1;
                }
                int handle = _nextHandle++;
                _peers.Add(handle, new Peer());
                return handle;
            }
        }

        public void RkN_ReleaseClient(int handle)
        {
            lock (_lock)
            {
                ReleasePeer(handle);
            }
        }

        public int RkN_Startup(int handle, string ip, ushort port, uint maxConnections)
        {
            lock (_lock)
            {
                Peer p;
                if (!_peers.TryGetValue(handle, out p))
                {
                    return (int)StartupResult.STARTUP_OTHER_FAILURE;
                }
                if (p.socket != null)
                {
                    return (int)StartupResult.RAKNET_ALREADY_STARTED;
                }

                try
                {
                    // An empty or null ip binds to every local interface. Otherwise Resolve turns
                    // the ip into an IPv4 address.
                    IPAddress address = IPAddress.Any;
                    if (!string.IsNullOrEmpty(ip))
                    {
                        address = Resolve(ip);
                    }
                    // IPv4 only, matching Resolve, which returns only InterNetwork addresses.
                    Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                    // Non-blocking, so that Pump can poll for datagrams without stalling the
                    // calling thread.
                    socket.Blocking = false;
                    socket.Bind(new IPEndPoint(address, port));
                    p.socket = socket;
                    // Caps how many connections, in both directions, the peer may hold. A value of
                    // 0 is raised to 1.
                    p.maxConnections = Math.Max(1u, maxConnections);
                    return (int)StartupResult.RAKNET_STARTED;
                }
                catch (Exception)
                {
                    // Any failure while resolving, creating or binding is reported the same way.
                    // p.socket stays null, so Startup can be tried again.
                    return (int)StartupResult.STARTUP_OTHER_FAILURE;
                }
            }
        }

        public void RkN_SetMaximumIncomingConnections(int handle, ushort numberAllowed)
        {
            lock (_lock)
            {
                Peer p;
                if (_peers.TryGetValue(handle, out p))
                {
                    p.maxIncoming = numberAllowed;
                }
            }
        }

        public int RkN_Connect(int handle, string host, ushort port, uint sendConnectionAttemptCount, uint timeBetweenSendConnectionAttemptsMS, uint timeoutTime)
        {
            lock (_lock)
            {
                Peer p;
                // An unknown handle, a peer that was never started, an empty host and port 0 all
                // give INVALID_PARAMETER.
                if (!_peers.TryGetValue(handle, out p) || p.socket == null || string.IsNullOrEmpty(host) || port == 0)
                {
                    return (int)ConnectionAttemptResult.INVALID_PARAMETER;
                }

                IPEndPoint remote;
                try
                {
                    remote = new IPEndPoint(Resolve(host), port);
                }
                catch (Exception)
                {
                    return (int)ConnectionAttemptResult.INVALID_PARAMETER;
                }

                // A connection to the same endpoint, in either direction, is removed without an
                // event before the new attempt starts.
                Conn old = Find(p, remote);
                if (old != null)
                {
                    DropConnection(p, old, false, -1);
                }

                long now = Now;
                Conn c = new Conn();
                c.guid = _nextGuid++;
                c.remote = remote;
                c.state = EConnState.Connecting;
                c.nonce = (uint)_random.Next();
                c.incoming = false;
                // At least one attempt and at least 1 ms between attempts, so zero arguments still
                // give a working attempt.
                c.attemptsLeft = Math.Max(1u, sendConnectionAttemptCount);
                c.attemptInterval = Math.Max(1u, timeBetweenSendConnectionAttemptsMS);
                // Placed far in the past so that the first Pump sends a request at once. Halving
                // keeps now - lastAttempt from overflowing.
                c.lastAttempt = long.MinValue / 2;
                // Example: 3 attempts, 500 ms apart, with a timeoutTime of 2000 give a deadline of
                // now + 3500.
                c.attemptDeadline = now + c.attemptInterval * c.attemptsLeft + timeoutTime;
                c.lastHeard = now;
                p.conns.Add(c);

                // Sends the first CONNECT_REQUEST right away instead of waiting for the next poll.
                Pump(p);
                return (int)ConnectionAttemptResult.CONNECTION_ATTEMPT_STARTED;
            }
        }

        public uint RkN_Send(int handle, byte[] data, int length, int priority, int reliability, sbyte orderingChannel, ulong guid, bool broadcast, int forceReceiptNumber)
        {
            lock (_lock)
            {
                Peer p;
                if (!_peers.TryGetValue(handle, out p) || p.socket == null || data == null || length <= 0 || length > data.Length)
                {
                    return 0;
                }

                bool sent = false;
                for (int i = 0; i < p.conns.Count; i++)
                {
                    Conn c = p.conns[i];
                    // With broadcast set, every connection except guid is a target. Otherwise only
                    // guid is. Connections still connecting are always skipped.
                    bool target = broadcast ? (c.guid != guid) : (c.guid == guid);
                    if (target && c.state == EConnState.Connected)
                    {
                        sent |= SendMessage(p, c, data, 0, length, reliability, (byte)orderingChannel);
                    }
                }
                Pump(p);
                // A receipt is returned only if at least one connection took the message.
                // Otherwise the result is 0.
                return sent ? NextReceipt(forceReceiptNumber) : 0u;
            }
        }

        public void RkN_Broadcast(int handle, byte[] data, int length, int priority, int reliability, sbyte orderingChannel, IntPtr pGUIDList, int amount, int forceReceiptNumber)
        {
            lock (_lock)
            {
                Peer p;
                if (!_peers.TryGetValue(handle, out p) || p.socket == null || data == null || length <= 0 || length > data.Length || pGUIDList == IntPtr.Zero)
                {
                    return;
                }

                for (int n = 0; n < amount; n++)
                {
                    // pGUIDList is read as amount consecutive 64-bit guids. Unknown guids and
                    // connections that are not connected are skipped.
                    ulong guid = (ulong)Marshal.ReadInt64(pGUIDList, n * sizeof(ulong));
                    Conn c = Find(p, guid);
                    if (c != null && c.state == EConnState.Connected)
                    {
                        SendMessage(p, c, data, 0, length, reliability, (byte)orderingChannel);
                    }
                }
                Pump(p);
            }
        }

        public uint RkN_CloseConnection(int handle, ulong guid, bool sendDisconnectionNotification, byte orderingChannel, int disconnectionNotificationPriority)
        {
            lock (_lock)
            {
                Peer p;
                if (!_peers.TryGetValue(handle, out p))
                {
                    return 0;
                }
                Conn c = Find(p, guid);
                if (c == null)
                {
                    return 0;
                }
                if (sendDisconnectionNotification && c.state == EConnState.Connected)
                {
                    // The DISCONNECT frame is sent once, without acknowledgement, before the local
                    // state is removed.
                    SendFrame(p, c.remote, new byte[] { kFrameDisconnect });
                }
                // Only a connected connection produces ID_DISCONNECTION_NOTIFICATION. A pending
                // outgoing attempt is removed silently.
                DropConnection(p, c, c.state == EConnState.Connected, ID_DISCONNECTION_NOTIFICATION);
                return 1;
            }
        }

        public uint RkN_Shutdown(int handle, int blockDuration, byte orderingChannel, int disconnectionNotificationPriority)
        {
            lock (_lock)
            {
                Peer p;
                if (!_peers.TryGetValue(handle, out p) || p.socket == null)
                {
                    return 0;
                }
                // The handle stays in _peers, so the same peer can be started again with
                // RkN_Startup.
                ShutdownPeer(p);
                return 1;
            }
        }

        public IntPtr RkN_Receive(int handle)
        {
            lock (_lock)
            {
                Peer p;
                if (!_peers.TryGetValue(handle, out p))
                {
                    return IntPtr.Zero;
                }
                // Packets from the previous receive call are freed here, so pointers returned
                // earlier stop being valid.
                FreeHandedOut(p);
                Pump(p);
                if (p.received.Count == 0)
                {
                    return IntPtr.Zero;
                }
                // Hands out one packet per call. It stays valid until the next receive call on
                // this peer.
                IntPtr pkt = AllocPacket(p.received.Dequeue());
                p.lastHandedOut.Add(pkt);
                return pkt;
            }
        }

        public IntPtr RkN_ReceiveCycle(int handle, int packetRetrieveLimit)
        {
            lock (_lock)
            {
                Peer p;
                if (!_peers.TryGetValue(handle, out p))
                {
                    return IntPtr.Zero;
                }
                FreeHandedOut(p);
                Pump(p);
                if (p.received.Count == 0)
                {
                    return IntPtr.Zero;
                }

                // Capped by the fixed array size. Example: with 300 packets queued and a limit of
                // 0, 256 are returned and 44 wait for the next call.
                int limit = _Packet_List_t.kMaxPackets;
                if (packetRetrieveLimit > 0)
                {
                    limit = Math.Min(limit, packetRetrieveLimit);
                }

                _Packet_List_t list = new _Packet_List_t();
                // The array has to be exactly SizeConst long for StructureToPtr to marshal the
                // ByValArray.
                list.ppPktList = new IntPtr[_Packet_List_t.kMaxPackets];
                while (list.amount < limit && p.received.Count > 0)
                {
                    IntPtr pkt = AllocPacket(p.received.Dequeue());
                    p.lastHandedOut.Add(pkt);
                    list.ppPktList[list.amount++] = pkt;
                }

                IntPtr pList = Alloc(Marshal.SizeOf(typeof(_Packet_List_t)));
                Marshal.StructureToPtr(list, pList, false);
                // The list block itself is recorded so that FreeHandedOut releases it at the next
                // receive call.
                p.lastList = pList;
                return pList;
            }
        }

        public IntPtr RkN_ReceiveCycle2(int handle, int packetRetrieveLimit)
        {
            lock (_lock)
            {
                Peer p;
                if (!_peers.TryGetValue(handle, out p))
                {
                    return IntPtr.Zero;
                }
                FreeHandedOut(p);
                Pump(p);
                if (p.received.Count == 0)
                {
                    return IntPtr.Zero;
                }

                // Unlike RkN_ReceiveCycle, this list has no 256 cap; a limit of 0 or less takes
                // the whole queue.
                int limit = packetRetrieveLimit > 0 ? packetRetrieveLimit : int.MaxValue;
                int nodeSize = Marshal.SizeOf(typeof(_Packet_Node_t));
                IntPtr head = IntPtr.Zero;
                IntPtr tail = IntPtr.Zero;
                int count = 0;
                while (count < limit && p.received.Count > 0)
                {
                    _Packet_Node_t node = new _Packet_Node_t();
                    // These packets and nodes are not added to lastHandedOut. They belong to the
                    // caller until RkN_ReleasePacketList.
                    node.pPacket = AllocPacket(p.received.Dequeue());
                    node.pNext = IntPtr.Zero;
                    IntPtr pNode = Alloc(nodeSize);
                    Marshal.StructureToPtr(node, pNode, false);
                    if (tail != IntPtr.Zero)
                    {
                        // The previous node lives in unmanaged memory, so it is read back, linked
                        // to the new node and written again.
                        _Packet_Node_t prev = (_Packet_Node_t)Marshal.PtrToStructure(tail, typeof(_Packet_Node_t));
                        prev.pNext = pNode;
                        Marshal.StructureToPtr(prev, tail, false);
                    }
                    else
                    {
                        head = pNode;
                    }
                    tail = pNode;
                    count++;
                }
                return head;
            }
        }

        public void RkN_ReleasePacketList(IntPtr packetList)
        {
            lock (_lock)
            {
                IntPtr pNode = packetList;
                while (pNode != IntPtr.Zero)
                {
                    // The node is copied out before it is freed, so pNext can still be followed
                    // afterwards.
                    _Packet_Node_t node = (_Packet_Node_t)Marshal.PtrToStructure(pNode, typeof(_Packet_Node_t));
                    FreePacket(node.pPacket);
                    Free(pNode);
                    pNode = node.pNext;
                }
            }
        }

        public int RkN_GetAveragePing(int handle, ulong guid)
        {
            lock (_lock)
            {
                Peer p;
                if (!_peers.TryGetValue(handle, out p))
                {
                    return kDefaultPing;
                }
                // Pump runs first, so any pong already waiting updates the value returned.
                Pump(p);
                Conn c = Find(p, guid);
                return (c != null && c.ping >= 0) ? c.ping : kDefaultPing;
            }
        }

        public int RkN_GetConnectionState(int handle, ulong guid)
        {
            lock (_lock)
            {
                Peer p;
                if (!_peers.TryGetValue(handle, out p))
                {
                    return (int)ConnectionState.IS_NOT_CONNECTED;
                }
                Conn c = Find(p, guid);
                if (c == null)
                {
                    return (int)ConnectionState.IS_NOT_CONNECTED;
                }
                // Only pending outgoing attempts report IS_CONNECTING, because incoming
                // connections are created already connected.
                return (int)(c.state == EConnState.Connected ? ConnectionState.IS_CONNECTED : ConnectionState.IS_CONNECTING);
            }
        }

        public uint RkN_GetNativeMemoryUsage()
        {
            lock (_lock)
            {
                long total = 0;
                foreach (int size in _allocations.Values)
                {
                    total += size;
                }
                // Clamped so that a total above uint.MaxValue cannot wrap around.
                return (uint)Math.Min(total, uint.MaxValue);
            }
        }

        #endregion

        #region peers and connections

        void ReleasePeer(int handle)
        {
            Peer p;
            if (_peers.TryGetValue(handle, out p))
            {
                // Shutdown closes the socket and frees queued data, FreeHandedOut frees the last
                // packets handed out, and only then is the handle removed.
                ShutdownPeer(p);
                FreeHandedOut(p);
                _peers.Remove(handle);
            }
        }

        void ShutdownPeer(Peer p)
        {
            if (p.socket != null)
            {
                // Connected remotes get one DISCONNECT frame before the socket closes. Pending
                // attempts get nothing.
                for (int i = 0; i < p.conns.Count; i++)
                {
                    if (p.conns[i].state == EConnState.Connected)
                    {
                        SendFrame(p, p.conns[i].remote, new byte[] { kFrameDisconnect });
                    }
                }
                try
                {
                    p.socket.Close();
                }
                catch (Exception)
                {
                }
                p.socket = null;
            }
            // Connections are dropped here without queueing any event, and the queue is emptied
            // just after.
            p.conns.Clear();
            while (p.received.Count > 0)
            {
                // Queued packets were never handed out, so their message data is freed here.
                Free(p.received.Dequeue().data);
            }
        }

        static Conn Find(Peer p, ulong guid)
        {
            for (int i = 0; i < p.conns.Count; i++)
            {
                if (p.conns[i].guid == guid)
                {
                    return p.conns[i];
                }
            }
            return null;
        }

        static Conn Find(Peer p, IPEndPoint remote)
        {
            for (int i = 0; i < p.conns.Count; i++)
            {
                // IPEndPoint equality compares address and port, so two sockets on the same host
                // count as different remotes.
                if (p.conns[i].remote.Equals(remote))
                {
                    return p.conns[i];
                }
            }
            return null;
        }

        void DropConnection(Peer p, Conn c, bool report, int eventId)
        {
            p.conns.Remove(c);
            // RkN_Connect passes false with -1 to replace an old connection silently. Otherwise
            // the event is queued with the dropped connection's guid.
            if (report && eventId >= 0)
            {
                QueueEvent(p, eventId, c.guid);
            }
        }

        void QueueEvent(Peer p, int eventId, ulong guid)
        {
            _Packet_t pkt = new _Packet_t();
            pkt.control_cmd = eventId;
            pkt.guid = guid;
            pkt.length = 0;
            pkt.data = IntPtr.Zero;
            p.received.Enqueue(pkt);
        }

        void QueueMessage(Peer p, Conn c, byte[] msg)
        {
            // A message without even an id byte is dropped.
            if (msg.Length == 0)
            {
                return;
            }
            _Packet_t pkt = new _Packet_t();
            // Example: the bytes [134, 1, 2, 3] become control_cmd 134 with 3 bytes of data. A
            // one-byte message gets length 0 and no data pointer.
            pkt.control_cmd = msg[0];
            pkt.guid = c.guid;
            pkt.length = (uint)(msg.Length - 1);
            pkt.data = IntPtr.Zero;
            if (pkt.length > 0)
            {
                pkt.data = Alloc((int)pkt.length);
                Marshal.Copy(msg, 1, pkt.data, (int)pkt.length);
            }
            p.received.Enqueue(pkt);
        }

        uint NextReceipt(int forced)
        {
            // A positive forced number is returned as it is. Otherwise the counter goes up,
            // skipping 0, because 0 means "not sent" in RkN_Send.
            if (forced > 0)
            {
                return (uint)forced;
            }
            if (++_sendReceipt == 0)
            {
                _sendReceipt = 1;
            }
            return _sendReceipt;
        }

        static IPAddress Resolve(string host)
        {
            IPAddress address;
            // A literal address is used directly. Otherwise DNS is asked and the first IPv4 answer
            // is taken. The exception is caught by both callers.
            if (IPAddress.TryParse(host, out address))
            {
                return address;
            }
            foreach (IPAddress a in Dns.GetHostAddresses(host))
            {
                if (a.AddressFamily == AddressFamily.InterNetwork)
                {
                    return a;
                }
            }
            throw new ArgumentException("cannot resolve " + host);
        }

        #endregion

        #region sending

        bool SendMessage(Peer p, Conn c, byte[] data, int offset, int length, int reliability, byte channel)
        {
            // UNRELIABLE is the only value that takes this path. Every other reliability value is
            // sent reliable and ordered on its channel.
            if (reliability == (int)PacketReliability.UNRELIABLE)
            {
                // Unreliable messages are never fragmented, so one that does not fit a single
                // datagram is not sent and false is returned.
                if (length + 1 > kMaxDatagram)
                {
                    return false;
                }
                byte[] frame = new byte[length + 1];
                frame[0] = kFrameUnreliable;
                Buffer.BlockCopy(data, offset, frame, 1, length);
                return SendFrame(p, c.remote, frame);
            }

            // reliable, ordered per channel, split into fragments
            Channel ch = c.GetChannel(channel);
            long now = Now;
            int pos = 0;
            // Callers pass a length above zero, so the loop makes at least one fragment, each with
            // its own sequence number.
            do
            {
                int chunk = Math.Min(kMaxFragment, length - pos);
                bool more = pos + chunk < length;
                byte[] frame = new byte[kReliableHeader + chunk];
                frame[0] = kFrameReliable;
                frame[1] = channel;
                WriteUInt(frame, 2, ch.nextSendSeq);
                frame[6] = (byte)(more ? 1 : 0);
                Buffer.BlockCopy(data, offset + pos, frame, kReliableHeader, chunk);

                OutgoingFragment fragment = new OutgoingFragment();
                fragment.frame = frame;
                fragment.lastSent = now;
                // The fragment is stored before its first send, so even a failed SendTo is covered
                // by Pump's resends.
                ch.unacked.Add(ch.nextSendSeq, fragment);
                ch.nextSendSeq++;
                SendFrame(p, c.remote, frame);
                pos += chunk;
            }
            while (pos < length);
            // The reliable path reports success even if a SendTo failed, since the stored
            // fragments will be resent.
            return true;
        }

        static bool SendFrame(Peer p, IPEndPoint remote, byte[] frame)
        {
            if (p.socket == null)
            {
                return false;
            }
            try
            {
                p.socket.SendTo(frame, 0, frame.Length, SocketFlags.None, remote);
                return true;
            }
            catch (SocketException)
            {
                // A socket error counts as a failed send. Reliable data is resent later
                // regardless.
                return false;
            }
        }

        static void WriteUInt(byte[] b, int at, uint v)
        {
            // Little-endian: 0x01020304 is written as the bytes 04 03 02 01. ReadUInt reverses it.
            b[at] = (byte)v;
            b[at + 1] = (byte)(v >> 8);
            b[at + 2] = (byte)(v >> 16);
            b[at + 3] = (byte)(v >> 24);
        }

        static uint ReadUInt(byte[] b, int at)
        {
            return (uint)(b[at] | (b[at + 1] << 8) | (b[at + 2] << 16) | (b[at + 3] << 24));
        }

        /// <summary>
        /// A five-byte frame of type plus nonce, used for CONNECT_REQUEST, CONNECT_ACCEPT and
        /// CONNECT_REFUSED.
        /// </summary>
        static byte[] Frame(byte type, uint value)
        {
            byte[] frame = new byte[5];
            frame[0] = type;
            WriteUInt(frame, 1, value);
            return frame;
        }

        /// <summary>
        /// A nine-byte frame carrying a clock value in little-endian order, used for PING and PONG.
        /// </summary>
        static byte[] LongFrame(byte type, long value)
        {
            byte[] frame = new byte[9];
            frame[0] = type;
            for (int i = 0; i < 8; i++)
            {
                frame[1 + i] = (byte)(value >> (8 * i));
            }
            return frame;
        }

        static long ReadLong(byte[] b, int at)
        {
            long v = 0;
            for (int i = 0; i < 8; i++)
            {
                v |= (long)b[at + i] << (8 * i);
            }
            return v;
        }

        #endregion

        #region the network work

        void Pump(Peer p)
        {
            if (p.socket == null)
            {
                return;
            }

            // read every waiting datagram
            for (int guard = 0; guard < 4096; guard++)
            {
                int n;
                EndPoint from = new IPEndPoint(IPAddress.Any, 0);
                try
                {
                    // Available is checked first because ReceiveFrom on a non-blocking socket with
                    // nothing waiting would throw.
                    if (p.socket.Available <= 0)
                    {
                        break;
                    }
                    n = p.socket.ReceiveFrom(p.recvBuffer, 0, p.recvBuffer.Length, SocketFlags.None, ref from);
                }
                catch (SocketException)
                {
                    // e.g. an ICMP "port unreachable" for an earlier datagram: nothing to read now
                    continue;
                }
                catch (ObjectDisposedException)
                {
                    // The socket was closed meanwhile, so neither the reads nor the timers run.
                    return;
                }
                if (n > 0)
                {
                    // The datagram is copied out because recvBuffer is overwritten by the next
                    // read.
                    byte[] frame = new byte[n];
                    Buffer.BlockCopy(p.recvBuffer, 0, frame, 0, n);
                    HandleFrame(p, (IPEndPoint)from, frame);
                }
            }

            // timers: connection attempts, resends, pings, time-outs
            long now = Now;
            // The loop runs backwards because DropConnection removes the current entry from
            // p.conns.
            for (int i = p.conns.Count - 1; i >= 0; i--)
            {
                if (i >= p.conns.Count)
                {
                    continue;
                }
                Conn c = p.conns[i];
                if (c.state == EConnState.Connecting)
                {
                    if (c.incoming)
                    {
                        continue;
                    }
                    // The first request goes out at once, then one request every attemptInterval
                    // until attemptsLeft reaches 0.
                    if (c.attemptsLeft > 0 && now - c.lastAttempt >= c.attemptInterval)
                    {
                        c.attemptsLeft--;
                        c.lastAttempt = now;
                        SendFrame(p, c.remote, Frame(kFrameConnectRequest, c.nonce));
                    }
                    else if (c.attemptsLeft == 0 && now >= c.attemptDeadline)
                    {
                        DropConnection(p, c, true, ID_CONNECTION_ATTEMPT_FAILED);
                    }
                    continue;
                }

                // Any accepted frame refreshes lastHeard in HandleFrame, so this fires only after
                // 10 s of silence.
                if (now - c.lastHeard > kConnectionTimeoutMS)
                {
                    DropConnection(p, c, true, ID_CONNECTION_LOST);
                    continue;
                }

                foreach (Channel ch in c.channels.Values)
                {
                    // Example: a ping of 30 gives max(100, 60) = 100 ms, and a ping of 250 gives
                    // 500 ms. An unmeasured ping gives 100.
                    long resendAfter = Math.Max(kResendMS, c.ping >= 0 ? c.ping * 2L : kResendMS);
                    // Resends have no retry limit. A fragment is repeated until it is acknowledged
                    // or the connection times out.
                    foreach (OutgoingFragment fragment in ch.unacked.Values)
                    {
                        if (now - fragment.lastSent >= resendAfter)
                        {
                            fragment.lastSent = now;
                            SendFrame(p, c.remote, fragment.frame);
                        }
                    }
                }

                if (now - c.lastPing >= kPingIntervalMS)
                {
                    c.lastPing = now;
                    // The frame carries this side's clock. The remote echoes it in a PONG, and
                    // HandleFrame subtracts it from the clock at arrival.
                    SendFrame(p, c.remote, LongFrame(kFramePing, now));
                }
            }
        }

        void HandleFrame(Peer p, IPEndPoint from, byte[] frame)
        {
            long now = Now;
            byte type = frame[0];
            // The connection is looked up by sender endpoint, since no guid travels in frames.
            Conn c = Find(p, from);

            switch (type)
            {
                case kFrameConnectRequest:
                    {
                        if (frame.Length < 5)
                        {
                            return;
                        }
                        uint nonce = ReadUInt(frame, 1);
                        // The same nonce from the same endpoint means the earlier accept was lost,
                        // so the accept is simply sent again.
                        if (c != null && c.incoming && c.nonce == nonce)
                        {
                            // a repeated request: the accept was lost
                            c.lastHeard = now;
                            SendFrame(p, from, Frame(kFrameConnectAccept, nonce));
                            return;
                        }
                        if (c != null)
                        {
                            // the remote started over
                            DropConnection(p, c, c.state == EConnState.Connected, ID_CONNECTION_LOST);
                        }
                        int incoming = 0;
                        for (int i = 0; i < p.conns.Count; i++)
                        {
                            if (p.conns[i].incoming)
                            {
                                incoming++;
                            }
                        }
                        // maxIncoming limits incoming connections and maxConnections limits all of
                        // them. Example: with maxIncoming 4 and four incoming connections, a fifth
                        // is refused.
                        if (incoming >= p.maxIncoming || p.conns.Count >= p.maxConnections)
                        {
                            SendFrame(p, from, Frame(kFrameConnectRefused, nonce));
                            return;
                        }
                        Conn nc = new Conn();
                        nc.guid = _nextGuid++;
                        nc.remote = from;
                        nc.incoming = true;
                        nc.nonce = nonce;
                        // There is no third handshake step. The accepting side counts the
                        // connection as connected as soon as it sends the accept.
                        nc.state = EConnState.Connected;
                        nc.lastHeard = now;
                        // The first ping to this remote goes out one interval later.
                        nc.lastPing = now;
                        p.conns.Add(nc);
                        SendFrame(p, from, Frame(kFrameConnectAccept, nonce));
                        QueueEvent(p, ID_NEW_INCOMING_CONNECTION, nc.guid);
                        return;
                    }
                case kFrameConnectAccept:
                    {
                        // An accept counts only for an outgoing attempt still pending with the
                        // same nonce. Late or foreign accepts are ignored.
                        if (c != null && !c.incoming && c.state == EConnState.Connecting && frame.Length >= 5 && ReadUInt(frame, 1) == c.nonce)
                        {
                            c.state = EConnState.Connected;
                            c.lastHeard = now;
                            // lastPing is set one interval back so that the next Pump pings at
                            // once and a ping value is available early.
                            c.lastPing = now - kPingIntervalMS;
                            QueueEvent(p, ID_CONNECTION_REQUEST_ACCEPTED, c.guid);
                        }
                        return;
                    }
                case kFrameConnectRefused:
                    {
                        if (c != null && !c.incoming && c.state == EConnState.Connecting && frame.Length >= 5 && ReadUInt(frame, 1) == c.nonce)
                        {
                            DropConnection(p, c, true, ID_CONNECTION_ATTEMPT_FAILED);
                        }
                        return;
                    }
            }

            // Data, ACK, DISCONNECT and ping frames count only from a connected remote. Anything
            // else is dropped without refreshing lastHeard.
            if (c == null || c.state != EConnState.Connected)
            {
                return;
            }
            c.lastHeard = now;

            switch (type)
            {
                case kFrameUnreliable:
                    {
                        // The rest of the frame is delivered at once, in arrival order. A frame
                        // holding only the type byte yields an empty message that QueueMessage
                        // drops.
                        byte[] msg = new byte[frame.Length - 1];
                        Buffer.BlockCopy(frame, 1, msg, 0, msg.Length);
                        QueueMessage(p, c, msg);
                        break;
                    }
                case kFrameReliable:
                    {
                        if (frame.Length < kReliableHeader)
                        {
                            return;
                        }
                        byte channel = frame[1];
                        uint seq = ReadUInt(frame, 2);
                        byte flags = frame[6];
                        // Every reliable frame is acknowledged, duplicates too, so a lost ACK is
                        // made good when the sender resends.
                        byte[] ack = new byte[6];
                        ack[0] = kFrameAck;
                        ack[1] = channel;
                        WriteUInt(ack, 2, seq);
                        SendFrame(p, from, ack);

                        Channel ch = c.GetChannel(channel);
                        // A sequence number already delivered or already held is a duplicate. Its
                        // ACK has gone out, so nothing more is done.
                        if (seq < ch.nextDeliverSeq || ch.held.ContainsKey(seq))
                        {
                            return; // a resend of what we already have
                        }
                        byte[] payload = new byte[frame.Length - kReliableHeader];
                        Buffer.BlockCopy(frame, kReliableHeader, payload, 0, payload.Length);
                        ch.held.Add(seq, new KeyValuePair<byte, byte[]>(flags, payload));

                        KeyValuePair<byte, byte[]> next;
                        // Delivers the run of consecutive sequence numbers now complete. Example:
                        // with nextDeliverSeq 5 and 6 and 7 held, the arrival of 5 delivers 5, 6
                        // and 7 in order.
                        while (ch.held.TryGetValue(ch.nextDeliverSeq, out next))
                        {
                            ch.held.Remove(ch.nextDeliverSeq);
                            ch.nextDeliverSeq++;
                            ch.assembly.AddRange(next.Value);
                            // A fragment with flag bit 0 clear ends its message, so the assembled
                            // bytes are queued as one message and the buffer starts empty again.
                            if ((next.Key & 1) == 0)
                            {
                                QueueMessage(p, c, ch.assembly.ToArray());
                                ch.assembly.Clear();
                            }
                        }
                        break;
                    }
                case kFrameAck:
                    {
                        if (frame.Length >= 6)
                        {
                            Channel ch;
                            if (c.channels.TryGetValue(frame[1], out ch))
                            {
                                // An ACK for a sequence number no longer pending changes nothing.
                                ch.unacked.Remove(ReadUInt(frame, 2));
                            }
                        }
                        break;
                    }
                case kFrameDisconnect:
                    DropConnection(p, c, true, ID_DISCONNECTION_NOTIFICATION);
                    break;
                case kFramePing:
                    if (frame.Length >= 9)
                    {
                        // The sender's clock value is echoed unchanged. Only the sender can
                        // interpret it.
                        SendFrame(p, from, LongFrame(kFramePong, ReadLong(frame, 1)));
                    }
                    break;
                case kFramePong:
                    if (frame.Length >= 9)
                    {
                        // The round-trip time is clamped at 0.
                        int rtt = (int)Math.Max(0, now - ReadLong(frame, 1));
                        // The first sample is taken as it is, then each new one weighs a quarter.
                        // Example: a ping of 100 and a sample of 200 give (300 + 200) / 4 = 125.
                        c.ping = c.ping < 0 ? rtt : (c.ping * 3 + rtt) / 4;
                    }
                    break;
            }
        }

        #endregion

        #region unmanaged packets

        IntPtr Alloc(int size)
        {
            // At least one byte is allocated so a zero size still yields a distinct pointer. The
            // recorded size is the one requested.
            IntPtr ptr = Marshal.AllocHGlobal(Math.Max(1, size));
            _allocations[ptr] = size;
            return ptr;
        }

        void Free(IntPtr ptr)
        {
            // Zero and untracked pointers are ignored, so freeing the same pointer twice does
            // nothing.
            if (ptr != IntPtr.Zero && _allocations.Remove(ptr))
            {
                Marshal.FreeHGlobal(ptr);
            }
        }

        IntPtr AllocPacket(_Packet_t pkt)
        {
            IntPtr ptr = Alloc(Marshal.SizeOf(typeof(_Packet_t)));
            Marshal.StructureToPtr(pkt, ptr, false);
            return ptr;
        }

        void FreePacket(IntPtr ptr)
        {
            if (ptr == IntPtr.Zero)
            {
                return;
            }
            // The packet is read back to find its data pointer, then both blocks are freed.
            _Packet_t pkt = (_Packet_t)Marshal.PtrToStructure(ptr, typeof(_Packet_t));
            Free(pkt.data);
            Free(ptr);
        }

        void FreeHandedOut(Peer p)
        {
            for (int i = 0; i < p.lastHandedOut.Count; i++)
            {
                FreePacket(p.lastHandedOut[i]);
            }
            p.lastHandedOut.Clear();
            if (p.lastList != IntPtr.Zero)
            {
                // Only the list block is freed here. Its packets were released through
                // lastHandedOut just above.
                Free(p.lastList);
                p.lastList = IntPtr.Zero;
            }
        }

        #endregion
    }
}
