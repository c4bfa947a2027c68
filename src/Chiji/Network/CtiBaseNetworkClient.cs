/*
 * Wraps one CtiMessageHandler (m_peer) in a lazily created MonoBehaviour singleton and forwards
 * connect, send, dispatcher and callback calls to it, with a null peer treated as not connected.
 * The base class never assigns m_peer; a subclass sets it, as CtiLobbyClient does in Init. Each
 * FixedUpdate ticks the ping monitor, pumps the peer, completes any pending deferred shutdown,
 * runs the subclass tick and then flushes the peer. Shutdown either closes the peer and renews it
 * at once, or records a mode that FixedUpdate finishes once the peer reports it is disconnected.
 * While a shutdown is pending, Send drops packets.
 */
using Calrorel.Network;
using System.Collections;
using UnityEngine;

namespace Chiji.Network
{
    /// <summary>
    /// Chiji Tcg CtiBaseNetworkClient
    /// </summary>
    public abstract class CtiBaseNetworkClient<T> : MonoBehaviour where T:CtiBaseNetworkClient<T>, INetworkClient
    {
        /// <summary>
        /// Preferred ping source for the ping property. It is null until a subclass creates one,
        /// and PreFixedTick updates it every fixed step.
        /// </summary>
        protected IPingMonitor m_pingMon;
        /// <summary>
        /// Handle Id
        /// </summary>
        protected int m_peerHandle = -1;
        /// <summary>
        /// singleton instance
        /// </summary>
        private static T s_instance = default(T);
        /// <summary>
        /// message hanlde object
        /// </summary>
        protected CtiMessageHandler m_peer;

        /// <summary>
        /// The setter of blockIncomingMessage mirrors this value into m_peer.mode.
        /// </summary>
        protected bool m_blockIncomingMessage = false;
        /// <summary>
        /// Set while a deferred Shutdown waits for the peer to disconnect. FixedUpdate resets it to
        /// E_NONE after closing the peer.
        /// </summary>
        protected EShutdownMode m_shutdownMode = EShutdownMode.E_NONE;

        /// <summary>
        /// E_NONE means nothing is pending, E_SHUTDOWN closes the peer, and E_SHUTDOWN_AND_RENEW
        /// also calls RenewConnection after the forced close.
        /// </summary>
        public enum EShutdownMode
        {
            E_NONE,
            E_SHUTDOWN,
            E_SHUTDOWN_AND_RENEW,
        }

        protected CtiBaseNetworkClient(){}

        //=============================
        // 获取临时Id
        //=============================
        public int peerHandle
        {
            get { return m_peerHandle; }
        }

        /// <summary>
        /// the only way to  instance
        /// </summary>
        public static T instance
        {
            // Reading instance creates the object on demand, so a read after DestroyInstance
            // brings up a fresh client. Use hasInstance to test for one without creating it.
            get {
                CreateInstance();
                return s_instance;
            }
        }

        /// <summary>
        /// check exsits instance
        /// </summary>
        public static bool hasInstance
        {
            get { return null != s_instance; }
        }

        /// <summary>
        /// create instance if not created
        /// </summary>
        public static void CreateInstance()
        {
            // s_instance is assigned before Init runs, so code inside Init that reads instance
            // gets this object rather than entering CreateInstance again.
            if ( null == s_instance ) {
                GameObject netObj = new GameObject( "network_client" );
                s_instance = netObj.AddComponent<T>();
                s_instance.Init();

                // The object survives scene loads, so it ends only through DestroyInstance or an
                // explicit Destroy.
                DontDestroyOnLoad( netObj );
            }
        }

        /// <summary>
        /// destroy instance if exsits
        /// </summary>
        public static void DestroyInstance()
        {
            if ( s_instance != null ) {
                Destroy( s_instance.gameObject );
                s_instance = default(T);
            }
        }

        private void OnDestroy()
        {
            // UnInit runs only when the destroyed component is still the one registered in
            // s_instance.
            if ( s_instance == this ) {
                UnInit();
                s_instance = default( T );
            }
        }

        /// <summary>
        /// 初始化
        /// </summary>
        protected virtual void Init()
        {

        }

        /// <summary>
        /// 反初始化
        /// </summary>
        protected virtual void UnInit()
        {
        }

        public bool blockIncomingMessage
        {
            get { return m_blockIncomingMessage;  }
            set {
                // Without a peer the value is not even stored, so the getter keeps returning the
                // old flag.
                if ( m_peer == null ) {
                    return;
                }

                m_blockIncomingMessage = value;
                m_peer.mode = ( m_blockIncomingMessage ? EDispatchMode.E_DPM_BLOCK :  EDispatchMode.E_DPM_NORMAL);
            }
        }

        /// <summary>
        /// 获取Ping值
        /// </summary>
        public int ping
        {
            get {
                // Lookup order: the ping monitor first, then the peer's pingTime while it is
                // connected, and 0 otherwise.
                if ( m_pingMon != null ) {
                    return m_pingMon.ping;
                } else if ( m_peer != null && m_peer.IsConnected() ) {
                    return m_peer.pingTime;
                } else {
                    return 0;
                }
            }
        }

        /// <summary>
        /// 发送数据包
        /// </summary>
        /// <param name="pkt"></param>
        /// <param name="imidiate"></param>
        public virtual void Send( Packet pkt, bool immediate = true, Hashtable args = null )
        {
            // On this path the packet is released here instead of being sent. That happens with no
            // peer, with no connection, or with a shutdown pending, so the caller should not touch
            // pkt afterwards.
            if ( m_peer != null && m_peer.IsConnected() && m_shutdownMode == EShutdownMode.E_NONE ) {
                m_peer.Send( pkt, immediate, args );
            } else {
                pkt.Release();
            }
        }

        private void FixedUpdate()
        {
            // The flush comes last so that packets queued by the peer update or by OnFixedTick go
            // out in the same fixed step.
            PreFixedTick();

            if ( m_peer != null ) {
                m_peer.Update();

                // A deferred shutdown completes only after the peer's own Update reports it is
                // disconnected. The peer is then force-closed, optionally renewed, and the mode is
                // cleared.
                if ( m_shutdownMode != EShutdownMode.E_NONE && !m_peer.IsConnected() ) {
                    m_peer.Close( true );

                    if ( m_shutdownMode == EShutdownMode.E_SHUTDOWN_AND_RENEW ) {
                        m_peer.RenewConnection();
                    }

                    m_shutdownMode = EShutdownMode.E_NONE;
                }
            }

            OnFixedTick();

            if ( m_peer != null ) {
                m_peer.Flush();
            }
        }

        protected virtual void PreFixedTick()
        {
            if(m_pingMon != null) {
                m_pingMon.Update();
            }
       }

        protected virtual void OnFixedTick()
        {
        }

        /// <summary>
        /// 停止网络
        /// </summary>
        public void Close()
        {
            // Closes the peer without touching m_shutdownMode, so Send still works once the peer
            // reconnects.
            if ( m_peer != null ) {
                m_peer.Close();
            }
        }

        public void Shutdown( EShutdownMode mode = EShutdownMode.E_SHUTDOWN, bool immediate = false )
        {
            // E_NONE cannot cancel a pending shutdown, and repeating the pending mode is ignored.
            // For example, two calls of Shutdown(E_SHUTDOWN) close once, while a later
            // E_SHUTDOWN_AND_RENEW closes again and switches the pending mode.
            if ( mode != EShutdownMode.E_NONE && mode != m_shutdownMode ) {
                if ( m_peer != null ) {
                    m_peer.Close();
                }

                if ( !immediate ) {
                    m_shutdownMode = mode;
                } else {
                    if ( m_peer != null ) {
                        // The immediate path force-closes and renews now instead of waiting for
                        // FixedUpdate to see the disconnect.
                        m_peer.Close( true );

                        if ( mode == EShutdownMode.E_SHUTDOWN_AND_RENEW ) {
                            m_peer.RenewConnection();
                        }
                    }

                    m_shutdownMode = EShutdownMode.E_NONE;
                }
            }
        }

        #region interface INetworkClient

        /// <summary>
        /// These forwarders silently drop the call while m_peer is null, so a registration made
        /// before the subclass creates its peer is lost.
        /// </summary>
        public void AddDelegateOnConnected( VoidCallback cb )
        {
            if ( m_peer != null )
                m_peer.AddDelegateOnConnected( cb );
        }

        public void AddDelegateOnClosed( VoidCallback cb )
        {
            if ( m_peer != null )
                m_peer.AddDelegateOnClosed( cb );
        }

        public void RemoveDelegateOnConnected( VoidCallback cb )
        {
            if ( m_peer != null )
                m_peer.RemoveDelegateOnConnected( cb );
        }

        public void RemoveDelegateOnClosed( VoidCallback cb )
        {
            if ( m_peer != null )
                m_peer.RemoveDelegateOnClosed( cb );
        }

        public void RegisterDispatcher( int protocol, PacketReceivedCallback<Packet> cb )
        {
            if ( m_peer != null )
                m_peer.RegisterDispatcher( protocol, cb );
        }

        public void DeregisterDispatcher( int protocol, PacketReceivedCallback<Packet> cb )
        {
            if ( m_peer != null )
                m_peer.DeregisterDispatcher( protocol, cb );
        }

        public void DeregisterAllDispatchers()
        {
            if ( m_peer != null )
                m_peer.DeregisterAllDispatchers();
        }

        public bool Connect( string ip, ushort port )
        {
            return ( m_peer != null && m_peer.Connect( ip, port ) );
        }

        public bool Connect( HostInfo hostInfo )
        {
            return ( m_peer != null && m_peer.Connect( hostInfo ) );
        }

        /// <summary>
        /// 确定当前是否处于Connected状态,即加密成功后并执行过Dispatcher回调后的状态
        /// </summary>
        /// <returns></returns>
        public bool IsConnected()
        {
            return m_peer != null ? m_peer.IsConnected() : false;
        }

        public bool IsConnecting()
        {
            return m_peer != null ? m_peer.IsConnecting() : false;
        }

        /// <summary>
        /// Compares ip and port against the connector's hostInfo only. It does not check whether
        /// that connection is currently up.
        /// </summary>
        public bool HasConnectedHost( HostInfo info )
        {
            if ( info != null && m_peer != null && m_peer.conn != null ) {
                return info.ip == m_peer.conn.hostInfo.ip && info.port == m_peer.conn.hostInfo.port;
            } else {
                return false;
            }
        }

        #endregion

        /// <summary>
        /// force to reconnect to Hostinfo without change any listeners
        /// </summary>
        public void Reconnect()
        {
            if ( m_peer != null ) {
                m_peer.Reconnect();
            }
        }

        /// <summary>
        /// Requires m_peer to be non-null, since it is dereferenced directly. Connectors that are
        /// not TcpClientConnector are left alone.
        /// </summary>
        public void CleanupWildSockets()
        {
            TcpClientConnector<Packet> conn = m_peer.conn as TcpClientConnector<Packet>;
            if(conn != null) {
                conn.CleanupWildSockets();
            }
        }

        public abstract void CreatePeer(int index, int handleUid = -1);
    }//end.class.CtiBaseNetworkClient
}
