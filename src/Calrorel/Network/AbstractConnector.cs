/*
 * Provides the shared base for connectors: it keeps a table of per-message-ID callbacks and a list
 * of message plugins, serializes outgoing packets through the plugins, and sends them either at
 * once or through a fixed ring of pending wrappers that Flush drains. Incoming packets go through
 * the plugins first and then to the dispatcher registered for their message ID, either at once or,
 * in delay mode, a few per Update call. Update also drives a timed reconnect when auto-reconnect
 * is on and a retry has been requested while the connector is unconnected. Subclasses supply the
 * transport through ConnectInternal, Send, Close, Reconnect and optionally DefaultSerialize and
 * OnHookReceivedDataInternal.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using Chiji.Util;

namespace Calrorel.Network
{
    /// <summary>
    /// T must be a pooled packet type, since received and sent packets are handed back to the pool
    /// through PoolHandleExtension.Release.
    /// </summary>
    public abstract class AbstractConnector<T> : IConnector<T>
        where T : AbstractSmartObj, IPacket, new()
    {
        protected IPacketStatistic _pktStat = null;
        protected ICustomDataHooker<T> _customDataHooker = null;
        protected EDispatchMode _dispatchMode;
        protected HostInfo _hostInfo = null;

        //reconnect parameters
        protected int _packetsProcessPerTick = 3;
        protected float _reconnect_wait_time = 5.0f;
        protected int _reconnect_attempt_times = 10;
        /// <summary>
        /// Counts reconnect attempts made by Update; Connect and Shutdown reset it to zero.
        /// </summary>
        protected int _connectAttemptTimesPassed = 0;
        /// <summary>
        /// Must be set to true by a subclass for Update to start counting toward a reconnect;
        /// Update clears it before calling Reconnect so each request yields one attempt.
        /// </summary>
        protected bool _tryReconnect = false;
        /// <summary>
        /// Seconds accumulated from Time.deltaTime while waiting for a reconnect, compared against
        /// _reconnect_wait_time.
        /// </summary>
        protected float _tryReconnectWaitTicks = 0.0f;

        /// <summary>
        /// Plugins are consulted in insertion order, and the first one that handles a packet stops
        /// the rest.
        /// </summary>
        protected List<IMessagePlugin<T>> _pluginList = new List<IMessagePlugin<T>>();

        //sharedbuffer for sending
        private byte[] _sharedSendBuffer = new byte[8192];

        protected const int kMaxPacketsOnWire = 32;
        /// <summary>
        /// Modulus used to map put and get counters onto the pending window; it is only changed in
        /// Flush after the window is drained, so queued packets keep the slot they were put in.
        /// </summary>
        protected int _current_packets_on_wire = kMaxPacketsOnWire;
        protected int _new_wire_size = kMaxPacketsOnWire;

        //callback list
        protected Dictionary<int, PacketReceivedCallback<T>> m_dispatchersTbl = new Dictionary<int, PacketReceivedCallback<T>>();
        protected List<T> m_receivedPacketList = new List<T>();
        /// <summary>
        /// Ring of packets queued by SendMsg with immediate set to false; slots are filled by
        /// PutRawPacket and emptied by Flush.
        /// </summary>
        private DataWrapper[] _pendingPacketsWindow = new DataWrapper[kMaxPacketsOnWire];
        /// <summary>
        /// Starts at -1 so an untouched window makes Flush's loop condition false; PutRawPacket
        /// lifts it to 0 before the first write.
        /// </summary>
        private int _packetsPutIndex = -1;
        private int _packetsGetIndex = 0;

        // events
        protected event VoidCallback evt_OnTimeout;
        protected event VoidCallback evt_OnConnected;
        protected event VoidCallback evt_OnClosed;
        protected event DataWrapperCallback evt_OnDataReceived;
        protected event PacketReceivedCallback<T> evt_OnPostNotifyPacket;

        protected bool _auto_reconnect = false;
        /// <summary>
        /// Message IDs kept unique by AddNonblockMessage.
        /// </summary>
        protected List<ushort> _nonblock_packetList = new List<ushort>();

        #region IConnector implement

        public IPacketStatistic pktStat
        { get { return _pktStat; } set { _pktStat = value; } }

        public ICustomDataHooker<T> customDataHooker
        { get { return _customDataHooker; } set { _customDataHooker = value; } }

        public virtual EConnectorState state { get; protected set; }

        public EDispatchMode dispatchMode
        { get { return _dispatchMode; } set { _dispatchMode = value; } }

        public bool IsConnected
        {
            get
            {
                return state == EConnectorState.E_CON_ST_CONNECTED;
            }
        }

        /// <summary>
        /// The setter keeps one HostInfo instance per connector, creating it on first use and then
        /// updating it through Set.
        /// </summary>
        public HostInfo hostInfo
        {
            get { return _hostInfo; }
            set
            {
                if (_hostInfo == null)
                {
                    _hostInfo = new HostInfo();
                }
                _hostInfo.Set(value);
            }
        }

        /// <summary>
        /// The base class has no ping measurement and reports -1.
        /// </summary>
        public virtual int pingTime
        { get { return -1; } }

        public int packetsProcessPerTick
        {
            get { return _packetsProcessPerTick; }
            set { _packetsProcessPerTick = Math.Max(value, 1); }
        }

        public float reconnectWaitTime
        {
            get { return _reconnect_wait_time; }
            // Clamped to at least one second of waiting before a reconnect.
            set { _reconnect_wait_time = Math.Max(value, 1.0f); }
        }

        public int reconnectAttemptTimes
        {
            get { return _reconnect_attempt_times; }
            set { _reconnect_attempt_times = Math.Max(value, 0); }
        }

        public bool autoReconnect
        {
            get { return _auto_reconnect; }
            set
            {
                _auto_reconnect = value;
                // Turning auto-reconnect off also cancels a retry that Update has not fired yet.
                if (!value)
                {
                    _tryReconnect = false;
                }
            }
        }

        public void AddNonblockMessage(ushort msgID)
        {
            if (!_nonblock_packetList.Contains(msgID))
            {
                _nonblock_packetList.Add(msgID);
            }
        }

        public void RemoveNonblockMessage(ushort msgID)
        {
            _nonblock_packetList.Remove(msgID);
        }

        /// <summary>
        /// Several callbacks for one protocol are combined into one multicast delegate, so all of
        /// them run for each packet with that ID.
        /// </summary>
        public void RegisterDispatcher(int protocol, PacketReceivedCallback<T> cb)
        {
            if (cb != null)
            {
                if (m_dispatchersTbl.ContainsKey(protocol))
                {
                    m_dispatchersTbl[protocol] += cb;
                }
                else
                {
                    m_dispatchersTbl.Add(protocol, cb);
                }
            }
        }

        /// <summary>
        /// Removing the last callback leaves the key with a null value; NotifyPacket checks for
        /// null before calling it.
        /// </summary>
        public void DeregisterDispatcher(int protocol, PacketReceivedCallback<T> cb)
        {
            if (cb != null && m_dispatchersTbl.ContainsKey(protocol))
            {
                m_dispatchersTbl[protocol] -= cb;
            }
        }

        /// <summary>
        /// Replaces the target's whole dispatcher table with this connector's entries; the argument
        /// must be an AbstractConnector of the same T or the cast throws. Because delegates are
        /// immutable, later registrations on either connector do not show up in the other.
        /// </summary>
        public void CopyDispatcher(IConnector<T> conn)
        {
            if (conn != null)
            {
                AbstractConnector<T> destConn = (AbstractConnector<T>)conn;
                if (destConn != null)
                {
                    destConn.m_dispatchersTbl.Clear();
                    var Enumerator = m_dispatchersTbl.GetEnumerator();
                    while (Enumerator.MoveNext())
                    {
                        destConn.m_dispatchersTbl.Add(Enumerator.Current.Key, Enumerator.Current.Value);
                    }
                }
            }
        }

        public void DeregisterAllDispatchers()
        {
            m_dispatchersTbl.Clear();
        }

        /// <summary>
        /// Keeps the key but clears its callbacks; a later RegisterDispatcher for the same protocol
        /// combines onto null and so simply stores the new callback.
        /// </summary>
        public void DeregisterAllDispatchers(int protocol)
        {
            if (m_dispatchersTbl.ContainsKey(protocol))
            {
                m_dispatchersTbl[protocol] = null;
            }
        }

        public void AddCallback_OnConnected(VoidCallback cb)
        {
            if (cb != null)
            {
                evt_OnConnected += cb;
            }
        }

        public void AddCallback_OnClosed(VoidCallback cb)
        {
            if (cb != null)
            {
                evt_OnClosed += cb;
            }
        }

        public void AddCallback_OnTimeout(VoidCallback cb)
        {
            if (cb != null)
            {
                evt_OnTimeout += cb;
            }
        }

        public void AddCallback_OnDataReceived(DataWrapperCallback cb)
        {
            if (cb != null)
            {
                evt_OnDataReceived += cb;
            }
        }

        public void AddCallback_OnPostNotifyPacket(PacketReceivedCallback<T> cb)
        {
            if (cb != null)
            {
                evt_OnPostNotifyPacket += cb;
            }
        }

        public void RemoveCallback_OnConnected(VoidCallback cb)
        {
            if (cb != null)
            {
                evt_OnConnected -= cb;
            }
        }

        public void RemoveCallback_OnClosed(VoidCallback cb)
        {
            if (cb != null)
            {
                evt_OnClosed -= cb;
            }
        }

        public void RemoveCallback_OnTimeout(VoidCallback cb)
        {
            if (cb != null)
            {
                evt_OnTimeout -= cb;
            }
        }

        public void RemoveCallback_OnDataReceived(DataWrapperCallback cb)
        {
            if (cb != null)
            {
                evt_OnDataReceived -= cb;
            }
        }

        public void RemoveCallback_OnPostNotifyPacket(PacketReceivedCallback<T> cb)
        {
            if (cb != null)
            {
                evt_OnPostNotifyPacket -= cb;
            }
        }

        protected void InvokeEvent_OnConnected()
        {
            if (evt_OnConnected != null)
            {
                evt_OnConnected();
            }
        }

        protected void InvokeEvent_OnClosed()
        {
            if (evt_OnClosed != null)
            {
                evt_OnClosed();
            }
        }

        protected void InvokeEvent_OnTimeout()
        {
            if (evt_OnTimeout != null)
            {
                evt_OnTimeout();
            }
        }

        protected void InvokeEvent_OnDataReceived(DataWrapper wrapper)
        {
            if (evt_OnDataReceived != null)
            {
                evt_OnDataReceived(wrapper);
            }
        }

        /// <summary>
        /// Stops any pending reconnect and resets the attempt count; subclasses override this to
        /// close their transport.
        /// </summary>
        public virtual void Shutdown()
        {
            _tryReconnect = false;
            _tryReconnectWaitTicks = 0.0f;
            _connectAttemptTimesPassed = 0;
        }
        #endregion

        #region helper
        public abstract void Close();

        public abstract void Reconnect();

        /// <summary>
        /// Unlike the reconnect path in Update, which increments the attempt count, an explicit
        /// Connect starts counting from zero again.
        /// </summary>
        public bool Connect(HostInfo hostInfo)
        {
            _connectAttemptTimesPassed = 0;
            _tryReconnectWaitTicks = 0.0f;
            return ConnectInternal(hostInfo);
        }

        public bool Connect(string ip, int port, string origin = "", string protocol = "", int uid = 0, byte[] token = null)
        {
            HostInfo info = new HostInfo();
            {
                info.ip = ip;
                info.port = port;
                info.origin = origin;
                info.protocol = protocol;
                info.token = token;
                info.uid = uid;
            }
            return Connect(info);
        }

        protected abstract bool ConnectInternal(HostInfo hostInfo);

        protected virtual bool CheckDataWrapperExpired(DataWrapper wrapper)
        {
            return false;
        }

        /// <summary>
        /// Drains the pending window in put order: each slot between the get and put counters is
        /// sent unless CheckDataWrapperExpired rejects it, and its wrapper is released either way.
        /// For example, after three queued sends put is 3 and get is 0, so slots 0, 1 and 2 are
        /// sent and get ends at 3.
        /// </summary>
        public void Flush()
        {
            while (_packetsGetIndex < _packetsPutIndex)
            {
                int index = _packetsGetIndex % _current_packets_on_wire;
                DataWrapper wrapper = _pendingPacketsWindow[index];
                if (wrapper != null)
                {
                    if (!CheckDataWrapperExpired(wrapper))
                    {
                        // Only sends that the transport reports as successful are counted in the
                        // statistics.
                        if (wrapper.length > 0 && Send(wrapper.data, wrapper.length, wrapper.userdata as Hashtable) == true)
                        {
                            AddStatisticOfSentPacket(wrapper.packetObj, wrapper.length);
                        }
                    }
                    PoolHandleExtension.Release(wrapper);
                }

                // The slot is cleared even when it already held null, so a later PutRawPacket into
                // it does not release anything.
                _pendingPacketsWindow[index] = null;
                _packetsGetIndex++;
            }

            // Setup new packets on wire size
            if (_new_wire_size != _current_packets_on_wire)
            {
                _current_packets_on_wire = _new_wire_size;
            }
        }

        protected abstract bool Send(byte[] data, int len, Hashtable args);

        /// <summary>
        /// Should be called once per frame, since the reconnect timer advances by Time.deltaTime.
        /// </summary>
        public virtual void Update()
        {
            // The wait only runs while the state is unconnected; a connecting or connected state
            // pauses it without resetting the accumulated time.
            if (_auto_reconnect && _tryReconnect && state == EConnectorState.E_CON_ST_UNCONNECT) 
            {
                _tryReconnectWaitTicks += Time.deltaTime;
                if (_tryReconnectWaitTicks > _reconnect_wait_time)
                {
                    _connectAttemptTimesPassed++;
                    _tryReconnect = false;
                    _tryReconnectWaitTicks = 0.0f;
                    Reconnect();
                }  
            }

            // In delay mode packets are handled from the front of the list, at most
            // _packetsProcessPerTick per call. For example, with 5 queued and a limit of 3,
            // packets 0 to 2 are notified and removed and 2 remain for the next Update; with 2
            // queued both are handled and the list is cleared.
            if(_dispatchMode == EDispatchMode.E_MODE_DELAY)
            { 
                if(m_receivedPacketList.Count > 0)
                {
                    int n = 0;
                    do
                    {
                        T packet = (n < m_receivedPacketList.Count) ? m_receivedPacketList[n] : null;
                        if (packet != null)
                        { 
                            // autoRelease is false here so the packet stays alive for the
                            // post-notify event and is released just after it.
                            NotifyPacket(packet, false);
                        }
                        if (evt_OnPostNotifyPacket != null)
                        {
                            evt_OnPostNotifyPacket(packet);
                        }
                        if(packet != null)
                        {
                            PoolHandleExtension.Release(packet);
                        }
                        
                        n++;
                    }
                    while (n < m_receivedPacketList.Count && n < _packetsProcessPerTick);

                    if (m_receivedPacketList.Count < _packetsProcessPerTick)
                    {
                        m_receivedPacketList.Clear();
                    }
                    else
                    {
                        m_receivedPacketList.RemoveRange(0, _packetsProcessPerTick);
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Does nothing unless connected. The byte count comes from Serialize; when that returns a
        /// negative count, the len argument is used if positive, otherwise the whole length of the
        /// returned array, or zero when there is none.
        /// </summary>
        public virtual void SendMsg(T msg, int len = -1, bool immediate =true, Hashtable args = null)
        {
            if (state == EConnectorState.E_CON_ST_CONNECTED)
            {
                byte[] data = null;
                int byteLen = Serialize(msg, out data);
                if (byteLen < 0)
                {
                    byteLen = (len > 0) ? len : ((data != null) ? data.Length : 0);
                }

                if (immediate)
                {
                    // Immediate sends go straight to the transport from the serializer's buffer,
                    // which may be the shared send buffer reused by the next call.
                    if (data != null && byteLen > 0 && Send(data, byteLen, args))
                    {
                        AddStatisticOfSentPacket(msg, byteLen);
                    }
                }
                else
                {
                    // Queued sends copy the bytes into a separately fetched shared buffer, because
                    // the serializer's output array can be overwritten by the next SendMsg before
                    // Flush runs.
                    DataWrapper smartObj = Singleton<SmartReferencePool>.instance.Fetch<DataWrapper>(kMaxPacketsOnWire, 4);
                    SharedBuffer buf = CtiUtility.FetchSharedBuffer(byteLen);
                    Buffer.BlockCopy(data, 0, buf.buffer, 0, byteLen);
                    smartObj.data = buf.buffer;
                    smartObj.length = byteLen;
                    smartObj.userdata = args;
                    smartObj.packetObj = msg;
                    smartObj.sharedBuffer = buf;
                    PutRawPacket(smartObj);
                }
            }
        }

        /// <summary>
        /// Stores a wrapper at the slot for the current put counter. If more packets are queued
        /// than the window holds before a Flush, the wrapper still in that slot is released and
        /// replaced, so it is never sent.
        /// </summary>
        private void PutRawPacket(DataWrapper pkt)
        {
            if (_packetsPutIndex < 0)
            {
                _packetsPutIndex = 0;
            }

            int index = _packetsPutIndex % _current_packets_on_wire;
            if (_pendingPacketsWindow[index] != null)
            {
                PoolHandleExtension.Release(_pendingPacketsWindow[index]);
                _pendingPacketsWindow[index] = null;
            }
            _pendingPacketsWindow[index] = pkt;

            _packetsPutIndex++;
        }

        /// <summary>
        /// At most one plugin per concrete type is added, since an existing instance found by
        /// FindPlugin is kept; the new plugin gets this connector as its conn before it is listed.
        /// </summary>
        public void AddPlugin<TPlugin>() where TPlugin : IMessagePlugin<T>, new()
        {
            TPlugin plugin = FindPlugin<TPlugin>();
            if (plugin == null)
            {
                plugin = new TPlugin();
                plugin.conn = this;
                _pluginList.Add(plugin);
            }
        }

        public void RemovePlugin<TPlugin>() where TPlugin : IMessagePlugin<T>
        {
            TPlugin plugin = FindPlugin<TPlugin>();
            if (plugin != null)
            {
                _pluginList.Remove(plugin);
            }
        }

        /// <summary>
        /// Matches with an is test, so a plugin derived from TPlugin also matches; the first match
        /// in list order wins, and default(TPlugin) is returned when none does.
        /// </summary>
        public TPlugin FindPlugin<TPlugin>() where TPlugin: IMessagePlugin<T>
        {
            for (int i = 0; i < _pluginList.Count; i++)
            {
                if (_pluginList[i] is TPlugin)
                {
                    return (TPlugin)_pluginList[i];
                }
            }

            return default(TPlugin);
        }

        /// <summary>
        /// The first plugin whose ProcessBeforeSent returns true supplies the bytes and count, read
        /// from the possibly replaced shared buffer. If no plugin claims the message, the message
        /// is null, or a plugin throws (which is logged), DefaultSerialize is used instead.
        /// </summary>
        protected int Serialize(T msg, out byte[] data)
        {
            int bytesCount = 0;
            data = _sharedSendBuffer;
            try
            {
                if (msg != null)
                {
                    for (int i = 0; i < _pluginList.Count; i++)
                    {
                        if (_pluginList[i].ProcessBeforeSent(msg, ref _sharedSendBuffer, out bytesCount))
                        {
                            data = _sharedSendBuffer;
                            return bytesCount;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Debug.LogError(String.Format("BaseConnector::Serialize: Plugin::ProcessBeforeSent failed - {0}", exception.Message));
            }

            return DefaultSerialize(msg, out data);
        }

        /// <summary>
        /// The base returns -1 with no data, which SendMsg treats as nothing to send unless a
        /// subclass overrides this.
        /// </summary>
        protected virtual int DefaultSerialize(T msg, out byte[] data)
        {
            data = null;
            return -1;
        }

        private static DataWrapper s_reserved_DataWrapper = new DataWrapper();

        /// <summary>
        /// The custom hooker gets the raw data first; only when there is none or it returns false
        /// does OnHookReceivedDataInternal decode it. When the hooker returns true, the caller
        /// receives false with protocol -1 and a null packet.
        /// </summary>
        protected bool HookReceivedData(DataWrapper raw, out int protocol, out T packet)
        {
            if (_customDataHooker == null ||
                _customDataHooker != null && _customDataHooker.HookReceivedData(raw, out protocol, out packet) == false)
            {
                return OnHookReceivedDataInternal(raw, out protocol, out packet);
            }

            protocol = -1;
            packet = null;
            return false;
        }

        /// <summary>
        /// Base decoding yields nothing; subclasses override this to turn raw data into a protocol
        /// ID and packet.
        /// </summary>
        protected virtual bool OnHookReceivedDataInternal(DataWrapper raw, out int protocol, out T packet)
        {
            protocol = -1;
            packet = null;
            return false;
        }

        protected virtual void AddStatisticOfSentPacket(object msg, int len)
        {
            if (_pktStat != null)
            {
                _pktStat.AddStatisticOfSentPacket(msg, len);
            }
        }

        protected virtual void AddStatisticOfReceivedPacket(object msg, int len)
        {
            if (_pktStat != null)
            {
                _pktStat.AddStatisticOfReceivedPacket(msg, len);
            }
        }

        /// <summary>
        /// Plugins see the packet first through Process, and the first to return true consumes it,
        /// so no dispatcher runs; otherwise the callback registered for its msgID is called. With
        /// autoRelease true the packet goes back to the pool on either path, so callbacks must not
        /// keep it.
        /// </summary>
        public void NotifyPacket(T packet, bool autoRelease = true)
        {
            IPacket pkt = packet as IPacket;
            if (pkt != null)
            {
                for (int i = 0; i < _pluginList.Count; i++)
                {
                    if (_pluginList[i].Process(packet, packet.userdata))
                    {
                        if (autoRelease)
                        {
                            PoolHandleExtension.Release(packet);
                        }
                        return;
                    }
                }

                PacketReceivedCallback<T> cb = null;
                if (m_dispatchersTbl.TryGetValue(pkt.msgID, out cb) && cb != null)
                {
                    cb(packet);
                }
            }

            if(autoRelease)
            {
                PoolHandleExtension.Release(packet);
            }
        }
    }
}
