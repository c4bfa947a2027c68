/*
 * Measures round-trip latency with a three-message exchange on channels the caller supplies. Every
 * interval milliseconds, Update sends an empty start packet. The packet that comes back on the
 * sync channel is echoed with the same Ticks value, and the packet on the end channel carries the
 * ping value that gets stored. If a new start goes out before the previous exchange reached its
 * end packet, it counts as lost, which feeds pingLossRatio. Setting intervalTime above zero
 * registers the handlers and starts timing, while zero or below, or Release, removes them.
 */
using UnityEngine;
using Calrorel.Network;
using Io.Dranonix.ChijiProtocol.Pb;
using Chiji.Util;

namespace Chiji.Network
{
    /// <summary>
    /// PingMonitor
    /// </summary>
    public class PingMonitor : IPingMonitor
    {
        /// <summary>
        /// NONE means no exchange is in flight, START means the start packet was sent, and REPLAY
        /// means the echo was sent and the end packet is awaited.
        /// </summary>
        enum ETimeSyncStage
        {
            E_TSS_NONE,
            E_TSS_START,
            E_TSS_REPLAY
        };
        CtiStopWatch m_timer;
        /// <summary>
        /// Milliseconds gathered since the last start packet. Update compares it with m_interval.
        /// </summary>
        int m_elaspedTime;
        int m_chnStartSyncTime;
        int m_chnSyncTime;
        int m_chnEndSyncTime;

        ETimeSyncStage m_stage;
        /// <summary>
        /// Every start packet adds to pingSendCount. pingLossCount grows only when the previous
        /// exchange had not returned to NONE.
        /// </summary>
        int pingLossCount = 0;
        int pingSendCount = 0;

        int m_ping;
        int m_interval;

        CtiMessageHandler m_networkHandler;

        public PingMonitor( CtiMessageHandler netHandle, int channelStartSyncTime, int channelSyncTime, int channelEndSyncTime )
        {
            m_networkHandler = netHandle;
            m_chnStartSyncTime = channelStartSyncTime;
            m_chnSyncTime = channelSyncTime;
            m_chnEndSyncTime = channelEndSyncTime;
        }

        public float pingLossRatio
        {
            get {
                if ( pingSendCount > 0 ) {
                    // For example, 2 lost out of 10 sent gives 0.2. Before the first send it
                    // returns 0, so it never divides by zero.
                    return ( pingLossCount * 1.0f / pingSendCount );
                } else {
                    return 0;
                }
            }
        }

        public int ping
        {
            get { return m_ping; }
        }

        public int intervalTime
        {
            set {
                // Has no effect without a handler or when the value is unchanged, so repeating the
                // same interval does not register the handlers twice.
                if ( m_networkHandler != null && m_interval != value ) {
                    m_interval = value;

                    if ( m_interval > 0 ) {
                        m_networkHandler.RegisterDispatcher( m_chnSyncTime, OnStartSyncTime );
                        m_networkHandler.RegisterDispatcher( m_chnEndSyncTime, OnEndSyncTime );
                        // Ping reads 1000 until the first end packet arrives.
                        m_ping = 1000;

                        m_elaspedTime = 0;
                        m_timer.Start();
                    } else {
                        m_networkHandler.DeregisterDispatcher( m_chnSyncTime, OnStartSyncTime );
                        m_networkHandler.DeregisterDispatcher( m_chnEndSyncTime, OnEndSyncTime );

                        m_timer.Stop();
                    }
                }
            }
            get { return m_interval; }
        }

        /// <summary>
        /// Bound to the sync channel, not the start channel. The Ticks value is echoed back on that
        /// same channel.
        /// </summary>
        void OnStartSyncTime( Packet pkt )
        {
            TimeSyncDTO dto = pkt.GetPbObject<TimeSyncDTO>();
            if ( dto != null ) {
                TimeSyncDTO syncDto = new TimeSyncDTO();
                syncDto.Ticks = dto.Ticks;

                Packet outPkt = Packet.New( (ushort)m_chnSyncTime, syncDto );
                m_networkHandler.Send( outPkt );
            }

            m_stage = ETimeSyncStage.E_TSS_REPLAY;
        }

        void OnEndSyncTime( Packet pkt )
        {
            TimeSyncAckDTO dto = pkt.GetPbObject<TimeSyncAckDTO>();
            if ( dto != null ) {
                m_ping = dto.Ping;
            }

            m_stage = ETimeSyncStage.E_TSS_NONE;
        }

        public void Update()
        {
            if ( m_interval > 0 ) {
                m_elaspedTime += m_timer.UpdateDelta( 100 );
                if ( m_elaspedTime >= m_interval ) {
                    // Reset to 0 rather than reduced by the interval. With an interval of 1000 and
                    // 1040 elapsed, the 40 ms overshoot is dropped.
                    m_elaspedTime = 0;

                    Packet pkt = Packet.Empty( (ushort)m_chnStartSyncTime );
                    m_networkHandler.Send( pkt );

                    ++pingSendCount;
                    if ( m_stage != ETimeSyncStage.E_TSS_NONE ) {
                        ++pingLossCount;
                    }
                    m_stage = ETimeSyncStage.E_TSS_START;
                }
            }
        }

        /// <summary>
        /// Only removes the handlers. The timer and m_interval are left as they are.
        /// </summary>
        public void Release()
        {

            if ( m_networkHandler != null ) {
                m_networkHandler.DeregisterDispatcher( m_chnSyncTime, OnStartSyncTime );
                m_networkHandler.DeregisterDispatcher( m_chnEndSyncTime, OnEndSyncTime );
            }
        }

        /// <summary>
        /// Clears the ping and both counters. The stage and interval stay unchanged.
        /// </summary>
        public void Reset()
        {
            m_ping = 0;
            pingLossCount = 0;
            pingSendCount = 0;
        }
    }//end class PingMonitor
}
