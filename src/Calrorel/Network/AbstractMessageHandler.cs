/*
 * Wraps a connector and its monitors, both built by an initializer, and relays the connector's
 * connect, close, timeout and packet events to subscribers. Connecting, sending, dispatch, plugins
 * and nonblock messages are forwarded to the connector. The constructor registers the handler as
 * the connector's packet-statistics sink, so counters change only through the AddStatisticOf
 * calls. Update must run every frame: it pumps the connector, ticks the monitors, refreshes
 * per-second rates, performs any deferred renewal once the link is down, then calls the subclass
 * hook. Renewal swaps _conn for a connector from the initializer and moves the callbacks onto it.
 */
using System;
using System.Collections;
using UnityEngine;


namespace Calrorel.Network
{
    public abstract class AbstractMessageHandler<T>
        : IPacketStatistic , IDisposable , IMessageHandler<T>
        where T : AbstractSmartObj, IPacket, new()
    {
        /// <summary>
        /// Stays null when the constructor gets no initializer, so nearly every member checks it
        /// and falls back to a no-op, false or a default value.
        /// </summary>
        protected IConnector<T> _conn = null;
        protected IMonitor[] _monitors = null;
        /// <summary>
        /// These per-second counters and the timer below are cleared each time UpdateStat publishes
        /// rates.
        /// </summary>
        private int _receivedPacketsWithinSec = 0;
        private int _sentPacketsWithinSec = 0;
        private float _elapsedTime = 0.0f;
        protected NetworkStatistic _stat = new NetworkStatistic();

        // events
        protected VoidCallback evt_OnConnected;
        protected VoidCallback evt_OnClosed;
        protected VoidCallback evt_OnTimeout;
        protected PacketReceivedCallback<T> evt_OnPostNotifyPacket;
        protected NetworkMsgErrorCallback evt_OnMsgError;

        // reconnect stuff
        protected IMHInitializer<T> _initializer = null;
        protected bool _monitorActiveFlag = false;

        // renew mode
        protected enum E_RENEW_MODE
        {
            NONE,
            RAW,
            STANDARD,
        }
        /// <summary>
        /// A pending renewal requested with immediate set to false; Update performs it and resets
        /// this to NONE.
        /// </summary>
        protected E_RENEW_MODE _renewMode = E_RENEW_MODE.NONE;

        /// <summary>
        /// With a null initializer nothing is created and IsValid stays false. Monitors get this
        /// handler as observer before any connector callbacks are wired.
        /// </summary>
        public AbstractMessageHandler(IMHInitializer<T> initializer)
        {
            if(initializer != null)
            {
                _initializer = initializer;
                _conn = initializer.CreateConnector();
                _monitors = initializer.CreateMonitors();

                for (int i = 0; i < _monitors.Length; i++)
                {
                    if (_monitors[i] != null)
                    {
                        _monitors[i].SetObserver(this);
                    }
                }

                if (_conn != null)
                {
                    _conn.AddCallback_OnConnected(OnConnected);
                    _conn.AddCallback_OnClosed(OnClosed);
                    _conn.AddCallback_OnTimeout(OnTimeout);
                    _conn.AddCallback_OnPostNotifyPacket(OnPostNotifyPacket);
                    // Makes the connector report each sent and received packet back through
                    // AddStatisticOfSentPacket and AddStatisticOfReceivedPacket.
                    _conn.pktStat = this;
                }
            }
        }

        public EDispatchMode mode
        {
            get { return (_conn != null) ? _conn.dispatchMode : EDispatchMode.E_MODE_AT_ONCE; }
            set { if (_conn != null) { _conn.dispatchMode = value; } }
        }

        public NetworkStatistic stat { get { return _stat; } }

        public bool IsValid { get { return _conn != null; } }

        public virtual int pingTime
        {
            // Without a connector a fixed 1000 is reported rather than a measured value.
            get { return (_conn != null) ? _conn.pingTime : 1000; }
        }

        public IConnector<T> conn
        {
            get { return _conn; }
        }

        public bool IsConnected()
        {
            return _conn != null ? _conn.IsConnected : false;
        }

        public bool IsConnecting()
        {
            return _conn != null ? _conn.state == EConnectorState.E_CON_ST_CONNECTING : false;
        }
        public bool Connect(HostInfo hostInfo)
        {
            return _conn != null ? _conn.Connect(hostInfo) : false;
        }

        public bool Connect(string ip, int port, string origin = "", string protocol = "", int uid = 0, byte[] token = null)
        {
            return (_conn != null) ? _conn.Connect(ip, port, origin, protocol, uid, token) : false;
        }

        private void OnConnected()
        {
            // Monitors are activated before subscribers are notified, so handlers of the connected
            // event already see them running.
            EnableMonitors(true);

            if (evt_OnConnected != null)
            {
                evt_OnConnected();
            }
        }

        private void OnClosed()
        {
            if (evt_OnClosed != null)
            {
                evt_OnClosed();
            }
        }

        private void OnTimeout()
        {
            if (evt_OnTimeout != null)
            {
                evt_OnTimeout();
            }
        }

        private void OnPostNotifyPacket(T pkt)
        {
            if(evt_OnPostNotifyPacket != null)
            {
                evt_OnPostNotifyPacket(pkt);
            }
        }

        public void Update()
        {
            if (_conn != null)
            {
                _conn.Update();

                if (_monitors != null)
                {
                    for (int i = 0; i < _monitors.Length; i++)
                    {
                        if (_monitors[i] != null)
                        {
                            // Monitors advance on the smoothed frame time, while UpdateStat uses
                            // the raw Time.deltaTime.
                            _monitors[i].Update(Time.smoothDeltaTime);
                        }
                    }
                }

                UpdateStat();

                // Renew connection
                if (_conn.IsConnected == false)
                {
                    // Only reached when the connector is not connected. A renewal requested while
                    // connected stays pending and runs on a later Update after the link drops. The
                    // mode is then cleared, so each request renews once.
                    if (_renewMode == E_RENEW_MODE.RAW)
                    {
                        RenewRawConnection(true);
                        _renewMode = E_RENEW_MODE.NONE;
                    }
                    else if( _renewMode == E_RENEW_MODE.STANDARD)
                    {
                        RenewConnection(true);
                        _renewMode = E_RENEW_MODE.NONE;
                    }
                }
            }

            // The subclass hook runs even when there is no connector.
            OnUpdate();
        }

        protected abstract void OnUpdate();

        public void Flush()
        {
            if (_conn != null && _conn.IsConnected)
            {
                _conn.Flush();
            }
        }

        /// <summary>
        /// Monitors are deactivated first so they stop acting on a connection that is going away.
        /// With shutdown set, Shutdown is called on the connector instead of Close.
        /// </summary>
        public void Close(bool shutdown = false)
        {
            if (_conn != null)
            {
                EnableMonitors(false);
                if(!shutdown)
                {
                    _conn.Close();
                }
                else
                {
                    _conn.Shutdown();
                }
               
            }
        }

        /// <summary>
        /// Null callbacks are ignored by this and every other Add/Remove delegate method below.
        /// </summary>
        public void AddDelegateOnConnected(VoidCallback cb)
        {
            if (cb != null)
            {
                evt_OnConnected += cb;
            }
        }

        public void AddDelegateOnTimeout(VoidCallback cb)
        {
            if (cb != null)
            {
                evt_OnTimeout += cb;
            }
        }

        public void AddDelegateOnClosed(VoidCallback cb)
        {
            if (cb != null)
            {
                evt_OnClosed += cb;
            }
        }

        public void RemoveDelegateOnConnected(VoidCallback cb)
        {
            if (cb != null)
            {
                evt_OnConnected -= cb;
            }
        }

        public void RemoveDelegateOnTimeout(VoidCallback cb)
        {
            if (cb != null)
            {
                evt_OnTimeout -= cb;
            }
        }

        public void RemoveDelegateOnClosed(VoidCallback cb)
        {
            if (cb != null)
            {
                evt_OnClosed -= cb;
            }
        }

        public void AddDelegateMessageError(NetworkMsgErrorCallback cb)
        {
            if(cb != null)
            {
                evt_OnMsgError += cb;
            }
        }

        public void RemoveDelegateMessageError(NetworkMsgErrorCallback cb)
        {
            if(cb != null)
            {
                evt_OnMsgError -= cb;
            }
        }

        /// <summary>
        /// Public so the connector or monitors can raise message errors that subscribers registered
        /// through AddDelegateMessageError receive.
        /// </summary>
        public void NotifyMessageError(int errCode)
        {
            if(evt_OnMsgError != null)
            {
                evt_OnMsgError(errCode);
            }
        }

        public void AddDelegateOnPostNotifyPacket(PacketReceivedCallback<T> cb)
        {
            if(cb != null)
            {
                evt_OnPostNotifyPacket += cb;
            }
        }

        public void RemoveDelegateOnPostNotifyPacket(PacketReceivedCallback<T> cb)
        {
            if(cb != null)
            {
                evt_OnPostNotifyPacket -= cb;
            }
        }

        /// <summary>
        /// Returns null for a negative or out-of-range index, or when no monitors exist.
        /// </summary>
        public IMonitor GetMonitor(int index)
        { 
            if (_monitors != null && index >= 0 && index < _monitors.Length)
            {
                return _monitors[index];
            }
            return null;
        }

        public void Reconnect()
        {
            if (_conn != null)
            { 
                _conn.Reconnect();
            }
        }

        /// <summary>
        /// Disposes only the monitors that implement IDisposable, then shuts the connector down.
        /// Fields are left set, so later calls still reach the shut-down connector.
        /// </summary>
        public void Dispose()
        {
            if (_monitors != null)
            {
                for (int i = 0; i < _monitors.Length; i++)
                {
                    IDisposable disposable = _monitors[i] as IDisposable;
                    if (disposable != null)
                    {
                        disposable.Dispose();
                    }
                }
            }

            if (_conn != null)
            {
                _conn.Shutdown();
            }
        }

        /// <summary>
        /// Reactivation also re-registers this handler as each monitor's observer.
        /// </summary>
        protected void EnableMonitors(bool flag)
        {
            if (_monitors != null)
            {
                for (int i = 0; i < _monitors.Length; i++)
                {
                    if (_monitors[i] != null)
                    {
                        _monitors[i].Activate = flag;
                        if (flag)
                        {
                            _monitors[i].SetObserver(this);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unhooks all four connector callbacks, packet notification included, and attaches them to
        /// the renewed connector. Unlike RenewConnection, it carries over neither the host info nor
        /// the dispatchers. Monitors stay off until the new connector reports OnConnected.
        /// </summary>
        public void RenewRawConnection(bool immediate = true)
        {
            if (_initializer == null)
            { 
                return;
            }
            if (!immediate)
            {
                _renewMode = E_RENEW_MODE.RAW;
                return;
            }
            // remove all callbacks
            if (_conn != null)
            {
                _conn.RemoveCallback_OnClosed(OnClosed);
                _conn.RemoveCallback_OnConnected(OnConnected);
                _conn.RemoveCallback_OnTimeout(OnTimeout);
                _conn.RemoveCallback_OnPostNotifyPacket(OnPostNotifyPacket);
            }

            EnableMonitors(false);
            // Receives the current connector, which may be null when none was created.
            IConnector<T> conn = _initializer.RenewConnector(_conn);
            conn.AddCallback_OnClosed(OnClosed);
            conn.AddCallback_OnConnected(OnConnected);
            conn.AddCallback_OnTimeout(OnTimeout);
            conn.AddCallback_OnPostNotifyPacket(OnPostNotifyPacket);
            conn.pktStat = this;
            _conn = conn;
        }

        /// <summary>
        /// Renews the connector but keeps the previous host info. PostRenewConnection copies
        /// dispatchers from the old connector to the new one. Only the connected, closed and
        /// timeout callbacks are moved here. The packet-notification hookup is left as it is.
        /// </summary>
        public void RenewConnection(bool immediate = true)
        {
            if (_initializer == null)
            { 
                return;
            }
            if (!immediate)
            {
                _renewMode = E_RENEW_MODE.STANDARD;
                return;
            }

            // Captured before the swap, because _conn is replaced below.
            HostInfo info = null;
            if (_conn != null)
            {
                if (_conn.hostInfo != null)
                {
                    info = _conn.hostInfo;
                }
                _conn.RemoveCallback_OnClosed(OnClosed);
                _conn.RemoveCallback_OnConnected(OnConnected);
                _conn.RemoveCallback_OnTimeout(OnTimeout);
            }

            EnableMonitors(false);
            IConnector<T> conn = _initializer.RenewConnector(_conn);
            conn.AddCallback_OnClosed(OnClosed);
            conn.AddCallback_OnConnected(OnConnected);
            conn.AddCallback_OnTimeout(OnTimeout);

            // If the initializer hands back the same connector, dispatchers are not copied and
            // _conn is left unchanged.
            if (_conn != conn)
            {
                PostRenewConnection(_conn, conn);
                _conn = conn;
            }

            if (info != null)
            {
                conn.hostInfo = info;
            }

            conn.pktStat = this;

            // Monitors are restarted right away only when a host info was carried over. Otherwise
            // they wait for OnConnected.
            if (info != null)
            {
                EnableMonitors(true);
            }
        }

        /// <summary>
        /// Copies the old connector's dispatcher registrations onto the new one. Null or identical
        /// connectors are skipped.
        /// </summary>
        protected void PostRenewConnection(IConnector<T> old_c, IConnector<T> new_c)
        {
            if (old_c != null && new_c != null && old_c != new_c)
            {
                old_c.CopyDispatcher(new_c);
            }
        }

        /// <summary>
        /// Adds one packet and len bytes to the running totals, plus one to the count for the
        /// current second.
        /// </summary>
        public void AddStatisticOfSentPacket(object msg, int len)
        {
            _stat.totalSentPacketNum++;
            _stat.totalSentBytes += (ulong)len;
            _sentPacketsWithinSec++;
        }

        public void AddStatisticOfReceivedPacket(object msg, int len)
        {
            _stat.totalReceivedPacketNum++;
            _stat.totalReceivedBytes += (ulong)len;
            _receivedPacketsWithinSec++;
        }

        /// <summary>
        /// Accumulates frame time only while the connector is in a state other than unconnected.
        /// Once about a second has passed, it publishes packets per second and restarts the window.
        /// Example: 30 packets sent over 1.02 s gives sentPPS of about 29.4.
        /// </summary>
        public void UpdateStat()
        {
            if (_conn != null && _conn.state != EConnectorState.E_CON_ST_UNCONNECT)
            {
                _elapsedTime += Time.deltaTime;
                // The tolerance lets a window close slightly early. An elapsed time of 0.995 s
                // qualifies because it is within 0.01 of 1, while 0.98 s does not.
                if (_elapsedTime > 1.0f || Mathf.Abs(_elapsedTime - 1.0f) < 0.01f)
                {
                    _stat.sentPPS = _sentPacketsWithinSec / _elapsedTime;
                    _stat.receivePPS = _receivedPacketsWithinSec / _elapsedTime;
                    _elapsedTime = 0;
                    _sentPacketsWithinSec = 0;
                    _receivedPacketsWithinSec = 0;
                }
            }
        }

        /// <summary>
        /// Clears the totals and the published rates only. The counts and timer of the current
        /// window continue, so the next published rate still includes packets from before the
        /// reset.
        /// </summary>
        public void ResetStat()
        {
            _stat.totalSentBytes = 0;
            _stat.totalSentPacketNum = 0;
            _stat.totalReceivedBytes = 0;
            _stat.totalReceivedPacketNum = 0;
            _stat.sentPPS = 0;
            _stat.receivePPS = 0;
        }

        // Plugin
        public void AddPlugin<TPlugin>() where TPlugin : IMessagePlugin<T>, new()
        {
            // Plugin and dispatcher registrations live on the connector. After RenewRawConnection
            // they are not carried to the new connector.
            if (_conn != null)
            {
                _conn.AddPlugin<TPlugin>();
            }
        }

        public void RemovePlugin<TPlugin>() where TPlugin : IMessagePlugin<T>
        {
            if (_conn != null)
            {
                _conn.RemovePlugin<TPlugin>();
            }
        }

        public TPlugin FindPlugin<TPlugin>() where TPlugin : IMessagePlugin<T>
        {
            return (_conn != null) ? _conn.FindPlugin<TPlugin>() : default(TPlugin);
        }

        // Dispatcher
        public void RegisterDispatcher(int protocol, PacketReceivedCallback<T> cb)
        {
            if (_conn != null)
            {
                _conn.RegisterDispatcher(protocol, cb);
            }
        }

        public void DeregisterDispatcher(int protocol, PacketReceivedCallback<T> cb)
        {
            if (_conn != null)
            {
                _conn.DeregisterDispatcher(protocol, cb);
            }
        }

        public  void NotifyPacket(T packet)
        {
            if (_conn != null)
            {
                _conn.NotifyPacket(packet);
            }
        }

        public void DeregisterAllDispatchers()
        {
            if (_conn != null)
            {
                _conn.DeregisterAllDispatchers();
            }
        }

        public void DeregisterAllDispatchers(int protocol)
        {
            if(_conn != null)
            {
                _conn.DeregisterAllDispatchers(protocol);
            }
        }

        /// <summary>
        /// A null packet is ignored. The packet is sent only while connected, with -1 as the second
        /// argument.
        /// </summary>
        public void Send(T packet, bool immedate = true, Hashtable args = null)
        {
            if (packet == null)
            {
                return;
            }

            if (_conn != null && _conn.IsConnected)
            {
                _conn.SendMsg(packet, -1, immedate, args);
            }

            // An immediate send returns the packet to the pool even when it was not sent because
            // the link was down. Callers must not reuse it afterwards. A non-immediate packet is
            // not released here.
            if (immedate)
            {
                PoolHandleExtension.Release(packet);
            }
        }

        /// <summary>
        /// Forwards the message ID to the connector. Without a connector the call does nothing.
        /// </summary>
        public void AddNonblockMessage(ushort msgID)
        {
            if (_conn != null)
            {
                _conn.AddNonblockMessage(msgID);
            }
        }

        public void RemoveNonblockMessage(ushort msgID)
        {
            if (_conn != null)
            {
                _conn.RemoveNonblockMessage(msgID);
            }
        }
    }
}
