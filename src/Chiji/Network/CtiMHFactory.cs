using Calrorel.Network;
using UnityEngine;

namespace Chiji.Network
{
    /// <summary>
    /// Chiji Tcg CtiMHFactory
    /// </summary>
    public static class CtiMHFactory
    {
        /// <summary>
        /// 网络层实现初始化器索引
        /// </summary>
        public enum EInitializerIndex
        {
            E_INIT_IDX_TCPCLIENT,
            E_INIT_IDX_RAKNET,
            num
        }

        /// <summary>
        /// CtiTcpClientInitializer
        /// </summary>
        public class CtiTcpClientInitializer : IMHInitializer<Packet>
        {
            public CtiTcpClientInitializer()
            {
            }

            /// <summary>
            /// Return a new Connector for Message Handler.
            /// </summary>
            /// <returns></returns>
            public IConnector<Packet> CreateConnector()
            {
                CtiTcpClientConnector conn = new CtiTcpClientConnector();
                conn.AddPlugin<ProxyModelPlugin>();
                return conn;
            }

            /// <summary>
            /// Return an array of Monitors which will be attached to the message handler.
            /// </summary>
            /// <returns></returns>
            public IMonitor[] CreateMonitors()
            {
                return new IMonitor[ 0 ];
            }

            public IConnector<Packet> RenewConnector( IConnector<Packet> currentConn )
            {
                if ( currentConn != null ) {
                    currentConn.Shutdown();
                }
                return CreateConnector();
            }
        }//end.class.CtiTcpClientInitializer

        /// <summary>
        /// CtiRakNetInitializer
        /// </summary>
        public class CtiRakNetInitializer : IMHInitializer<Packet>
        {
            public CtiRakNetInitializer()
            {
            }

            /// <summary>
            /// Return a new Connector for Message Handler.
            /// </summary>
            /// <returns></returns>
            public IConnector<Packet> CreateConnector()
            {
                CtiUdpClientConnector conn = new CtiUdpClientConnector();
                conn.AddPlugin<ProxyModelPlugin>();
                return conn;
            }

            /// <summary>
            /// Return an array of Monitors which will be attached to the message handler.
            /// </summary>
            /// <returns></returns>
            public IMonitor[] CreateMonitors()
            {
                return new IMonitor[ 0 ];
            }

            public IConnector<Packet> RenewConnector( IConnector<Packet> currentConn )
            {
                if ( currentConn != null ) {
                    CtiUdpClientConnector conn = (CtiUdpClientConnector)currentConn;
                    if ( conn.peer != null ) {
                        conn.Close();
                    } else {
                        return CreateConnector();
                    }
                }
                return currentConn;
            }
        }//end.class.CtiRakNetInitializer

        /// <summary>
        /// implementation's initialize lists
        /// </summary>
        static IMHInitializer<Packet>[] s_factories = new IMHInitializer<Packet>[ (int)EInitializerIndex.num ];
        static CtiMHFactory() { Prepare(); }

        /// <summary>
        /// implementation's prepare work
        /// </summary>
        public static void Prepare()
        {
            s_factories[ (int)EInitializerIndex.E_INIT_IDX_TCPCLIENT ] = new CtiTcpClientInitializer();
            s_factories[ (int)EInitializerIndex.E_INIT_IDX_RAKNET ] = new CtiRakNetInitializer();
        }

        /// <summary>
        /// 返回指定的网络层实现初始化器, 如输入的索引无效则返回NULL
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public static IMHInitializer<Packet> GetInitializer( int index )
        {
            if ( index >= 0 && index < s_factories.Length ) {
                return s_factories[ index ];
            } else {
                return null;
            }
        }
    }//end.class.CtiMHFactory
}
