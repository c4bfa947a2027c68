/*
 * Wraps a Packet message handler so that reconnect settings can be pushed down to its connection
 * through write-only setters. Each setter does nothing when there is no connection yet. The
 * timeout and attempt count take effect only when the connection is a UdpClientConnector.
 */
using UnityEngine;
using Calrorel.Util;
using Calrorel.Network;
using Chiji.Util;

namespace Chiji.Network {
    public class CtiMessageHandler : AbstractMessageHandler<Packet> {
        public CtiMessageHandler(IMHInitializer<Packet> initializer) : base(initializer) {
        }

        public bool autoReconnect {
            set {
                if ( conn != null ) {
                    conn.autoReconnect = value;
                }
            }
        }

        public float reconnectTimeout {
            set {
                if ( conn != null && conn is UdpClientConnector<Packet> ) {
                    ( (UdpClientConnector<Packet>)conn ).reconnectWaitTime = value;
                }
            }
        }

        public int reconnectAttemptTimes {
            set {
                if ( conn != null && conn is UdpClientConnector<Packet> ) {
                    ( (UdpClientConnector<Packet>)conn ).reconnectAttemptTimes = value;
                }
            }
        }

        /// <summary>
        /// Left empty, so this handler adds no work of its own on each update.
        /// </summary>
        protected override void OnUpdate() {

        }
    }
}
