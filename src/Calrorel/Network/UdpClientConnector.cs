/*
 * Connects one client to one host over a RakNet UDP peer and turns the peer's callbacks into this
 * connector's state and events. ConnectInternal creates or reuses the peer, hooks its four
 * callbacks and starts a connection attempt. Update pumps the peer with ReceiveCycle2, which is
 * where those callbacks run, before the base update. Each received datagram goes through
 * HookReceivedData and is then handed on raw, dispatched at once, or queued in
 * m_receivedPacketList. Every close, local or from the peer, goes through OnInternalClosed, which
 * sets the state to unconnected so that a later close or error callback from the peer is ignored.
 */
using System.Collections;
using RakNet;
using UnityEngine;

namespace Calrorel.Network
{
    /// <summary>
    /// A connector over a RakNet peer (UDP): one connection to one host.
    /// Each received user datagram (control code = its first byte) is decoded by the subclass's
    /// OnHookReceivedDataInternal; the packets are then dispatched like on any other connector.
    /// The send arguments may carry "packet_reliability" (a PacketReliability); the default is RELIABLE_ORDERED.
    /// </summary>
    public class UdpClientConnector<T> : AbstractConnector<T> where T : AbstractSmartObj, IPacket, new()
    {
        public const string kArgPacketReliability = "packet_reliability";

        /// <summary>
        /// These are passed to the peer's Connect as the attempt count, the interval between
        /// attempts and the timeout, in milliseconds.
        /// </summary>
        protected const uint kConnectAttemptCount = 3;
        protected const uint kConnectAttemptIntervalMS = 1000;
        protected const uint kConnectTimeoutMS = 5000;

        protected RakNetPeer _peer = null;
        /// <summary>
        /// This one wrapper is reused for every received datagram and is emptied after each
        /// dispatch.
        /// </summary>
        private DataWrapper _receivedRaw = new DataWrapper();
        /// <summary>
        /// This is true only while Close runs its own OnInternalClosed, so a close we asked for
        /// never schedules a reconnect.
        /// </summary>
        private bool _closingByUs = false;

        protected UdpClientConnector()
        {
        }

        public RakNetPeer peer
        {
            get { return _peer; }
        }

        public override int pingTime
        {
            // Returns -1 when there is no peer or no connection; otherwise it returns the average
            // ping of connection 0.
            get { return (_peer != null && IsConnected) ? _peer.GetAveragePing(0) : -1; }
        }

        protected override bool ConnectInternal(HostInfo info)
        {
            if (info == null)
            {
                return false;
            }
            hostInfo = info;

            if (_peer == null)
            {
                _peer = RakNetPeer.Create();
                if (_peer == null)
                {
                    Debug.LogError("UdpClientConnector: no RakNet peer could be created.");
                    return false;
                }
            }
            else
            {
                // A reused peer first drops any connection it still holds before it connects
                // again.
                _peer.CloseConnection(0, false);
            }

            // A peer that was already started counts as success, so reconnecting on the same peer
            // does not fail here.
            StartupResult started = _peer.Startup(null, 0, 1);
            if (started != StartupResult.RAKNET_STARTED && started != StartupResult.RAKNET_ALREADY_STARTED)
            {
                Debug.LogError("UdpClientConnector: peer startup failed: " + started);
                return false;
            }

            // Plain assignment replaces any handlers from an earlier connect instead of adding to
            // them.
            _peer.evt_OnConnected = OnPeerConnected;
            _peer.evt_OnClosed = OnPeerClosed;
            _peer.evt_OnError = OnPeerError;
            _peer.evt_OnPacketReceived = OnPeerPacketReceived;

            // the speed-up proxy, when one is given, stands in front of the host
            string ip = string.IsNullOrEmpty(_hostInfo.speedIp) ? _hostInfo.ip : _hostInfo.speedIp;
            // If speedIp is set and speedPort is 0, the connection goes to the proxy's ip but uses
            // the host's own port.
            int port = (string.IsNullOrEmpty(_hostInfo.speedIp) || _hostInfo.speedPort <= 0) ? _hostInfo.port : _hostInfo.speedPort;

            // The port is cast to ushort, so a value above 65535 wraps around.
            ConnectionAttemptResult result = _peer.Connect(ip, (ushort)port, kConnectAttemptCount, kConnectAttemptIntervalMS, kConnectTimeoutMS);
            if (result != ConnectionAttemptResult.CONNECTION_ATTEMPT_STARTED)
            {
                Debug.LogError("UdpClientConnector: connection attempt failed: " + result);
                state = EConnectorState.E_CON_ST_UNCONNECT;
                return false;
            }

            // Only CONNECTING is set here; CONNECTED is set later by OnPeerConnected, during a
            // later Update.
            state = EConnectorState.E_CON_ST_CONNECTING;
            return true;
        }

        /// <summary>
        /// The transport is connected. The default reports the connection at once; a subclass with a handshake
        /// reports it (InvokeEvent_OnConnected) when the handshake is done.
        /// </summary>
        protected virtual void OnInternalConnected()
        {
            InvokeEvent_OnConnected();
        }

        /// <summary>
        /// The transport is closed: report it, and schedule a reconnection when asked to.
        /// </summary>
        protected virtual void OnInternalClosed()
        {
            state = EConnectorState.E_CON_ST_UNCONNECT;
            // The attempt counter is reset to 0 by OnPeerConnected, so each successful connection
            // gets the full reconnect budget again.
            if (!_closingByUs && _auto_reconnect && _connectAttemptTimesPassed < _reconnect_attempt_times)
            {
                _tryReconnect = true;
                _tryReconnectWaitTicks = 0.0f;
            }
            InvokeEvent_OnClosed();
        }

        private void OnPeerConnected(RakNetPeer.Connection conn, int reason)
        {
            _connectAttemptTimesPassed = 0;
            state = EConnectorState.E_CON_ST_CONNECTED;
            OnInternalConnected();
        }

        private void OnPeerClosed(RakNetPeer.Connection conn, int reason)
        {
            // This guard keeps a close that was already handled, for example by Close, from being
            // reported a second time.
            if (state != EConnectorState.E_CON_ST_UNCONNECT)
            {
                OnInternalClosed();
            }
        }

        private void OnPeerError(RakNetPeer.Connection conn, int reason)
        {
            Debug.LogWarning("UdpClientConnector: connection error " + reason);
            if (state != EConnectorState.E_CON_ST_UNCONNECT)
            {
                OnInternalClosed();
            }
        }

        private void OnPeerPacketReceived(ulong guid, int cmd, byte[] data, int length)
        {
            AddStatisticOfReceivedPacket(data, length);

            // the peer's buffer is only valid during this call: decode it now
            _receivedRaw.command = cmd;
            _receivedRaw.data = data;
            _receivedRaw.length = length;

            T packet;
            int protocol;
            // A datagram the hook does not decode is passed on raw; a decoded packet whose msgID
            // is in _nonblock_packetList is notified at once, and any other packet is queued.
            bool hooked = HookReceivedData(_receivedRaw, out protocol, out packet);
            if (!hooked)
            {
                InvokeEvent_OnDataReceived(_receivedRaw);
            }
            else if (_nonblock_packetList.Contains(packet.msgID))
            {
                NotifyPacket(packet);
            }
            else
            {
                m_receivedPacketList.Add(packet);
            }

            // The fields are cleared so the wrapper keeps no reference to the peer's buffer after
            // the call.
            _receivedRaw.command = 0;
            _receivedRaw.data = null;
            _receivedRaw.length = 0;
        }

        protected override bool Send(byte[] data, int len, Hashtable args)
        {
            if (_peer == null || data == null || len <= 0)
            {
                return false;
            }

            PacketReliability reliability = PacketReliability.RELIABLE_ORDERED;
            // The value must be a boxed PacketReliability; a value of any other type, such as an
            // int, is ignored and RELIABLE_ORDERED is used.
            if (args != null && args.ContainsKey(kArgPacketReliability) && args[kArgPacketReliability] is PacketReliability)
            {
                reliability = (PacketReliability)args[kArgPacketReliability];
            }

            // A send counts as successful only when the peer returns a positive value; every send
            // uses IMMEDIATE_PRIORITY.
            return _peer.Send(data, len, 0, PacketPriority.IMMEDIATE_PRIORITY, reliability) > 0;
        }

        public override void Update()
        {
            if (_peer != null)
            {
                _peer.ReceiveCycle2();
            }
            base.Update();
        }

        public override void Close()
        {
            if (_peer != null && state != EConnectorState.E_CON_ST_UNCONNECT)
            {
                // The state ends as UNCONNECT after OnInternalClosed, so the peer's own close
                // callback that follows is skipped.
                state = EConnectorState.E_CON_ST_CLOSING;
                _peer.CloseConnection(0, true);
                _closingByUs = true;
                OnInternalClosed();
                _closingByUs = false;
            }
        }

        public override void Reconnect()
        {
            if (_hostInfo != null)
            {
                if (_peer != null && state == EConnectorState.E_CON_ST_CONNECTED)
                {
                    _peer.CloseConnection(0, true);
                }
                // ConnectInternal keeps the object it is given, so it receives a copy; its return
                // value is ignored here.
                HostInfo info = new HostInfo();
                info.Set(_hostInfo);
                ConnectInternal(info);
            }
        }

        public override void Shutdown()
        {
            // Setting the peer to null below makes the next ConnectInternal create a new peer.
            base.Shutdown();
            if (_peer != null)
            {
                _peer.Shutdown();
                _peer.Release();
                _peer = null;
            }
            state = EConnectorState.E_CON_ST_UNCONNECT;
        }
    }
}
