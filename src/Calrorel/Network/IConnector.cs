using System.Collections;

namespace Calrorel.Network
{
    /// <summary>
    /// Connection state of a connector.
    /// </summary>
    public enum EConnectorState
    {
        E_CON_ST_UNCONNECT = 0,
        E_CON_ST_CONNECTING,
        E_CON_ST_CONNECTED,
        E_CON_ST_CLOSING,
        E_CON_ST_CLOSED,
    }

    /// <summary>
    /// How a connector hands received packets to their dispatchers.
    /// Received packets are queued and dispatched in Update() while the mode is E_MODE_DELAY
    /// (the normal mode, and the default); any other mode holds them in the queue.
    /// The network clients speak of the same two modes as "normal" and "block".
    /// </summary>
    public enum EDispatchMode
    {
        E_MODE_DELAY = 0,
        E_MODE_AT_ONCE = 1,
        E_DPM_BLOCK = 2,

        E_DPM_NORMAL = E_MODE_DELAY,
    }

    public delegate void DataWrapperCallback(DataWrapper wrapper);
    public delegate void PacketReceivedCallback<T>(T packet);
    public delegate void NetworkMsgErrorCallback(int errCode);

    /// <summary>
    /// A packet that travels through a connector: it has a message id.
    /// </summary>
    public interface IPacket
    {
        ushort msgID { get; set; }
        object userdata { get; set; }
    }

    /// <summary>
    /// Counts the packets and bytes that a connector sends and receives.
    /// </summary>
    public interface IPacketStatistic
    {
        void AddStatisticOfSentPacket(object msg, int len);
        void AddStatisticOfReceivedPacket(object msg, int len);
    }

    /// <summary>
    /// Turns raw received data into a packet before the connector's own decoding.
    /// Returns true when it produced the packet.
    /// </summary>
    public interface ICustomDataHooker<T>
    {
        bool HookReceivedData(DataWrapper raw, out int protocol, out T packet);
    }

    /// <summary>
    /// A plugin of a connector: it may take a received packet before the dispatchers (Process returns true),
    /// or serialise a packet before the connector does (ProcessBeforeSent returns true).
    /// </summary>
    public interface IMessagePlugin<T>
    {
        IConnector<T> conn { get; set; }
        bool Process(T packet, object userdata = null);
        bool ProcessBeforeSent(T packet, ref byte[] buffer, out int bytesCount);
    }

    /// <summary>
    /// A plugin that takes nothing; subclasses override what they handle.
    /// </summary>
    public abstract class MessagePluginBase<T> : IMessagePlugin<T>
    {
        public IConnector<T> conn { get; set; }

        public virtual bool Process(T packet, object userdata = null)
        {
            return false;
        }

        public virtual bool ProcessBeforeSent(T packet, ref byte[] buffer, out int bytesCount)
        {
            bytesCount = 0;
            return false;
        }
    }

    /// <summary>
    /// A monitor attached to a message handler (ticked by it, active while connected).
    /// </summary>
    public interface IMonitor
    {
        bool Activate { get; set; }
        void SetObserver(IPacketStatistic observer);
        void Update(float deltaTime);
    }

    /// <summary>
    /// Measures the round-trip time of a connection by time-sync packets.
    /// </summary>
    public interface IPingMonitor
    {
        int ping { get; }
        int intervalTime { get; set; }
        void Update();
        void Reset();
        void Release();
    }

    /// <summary>
    /// Builds the connector and the monitors of a message handler, and renews the connector.
    /// </summary>
    public interface IMHInitializer<T>
    {
        IConnector<T> CreateConnector();
        IMonitor[] CreateMonitors();
        IConnector<T> RenewConnector(IConnector<T> currentConn);
    }

    /// <summary>
    /// A message handler: the owner of a connector.
    /// </summary>
    public interface IMessageHandler<T>
    {
    }

    /// <summary>
    /// Traffic counters of a message handler.
    /// </summary>
    public class NetworkStatistic
    {
        public ulong totalSentPacketNum;
        public ulong totalSentBytes;
        public ulong totalReceivedPacketNum;
        public ulong totalReceivedBytes;
        public float sentPPS;
        public float receivePPS;
    }

    /// <summary>
    /// One transport connection: connects to a host, sends serialised packets, receives and dispatches packets.
    /// </summary>
    public interface IConnector<T>
    {
        IPacketStatistic pktStat { get; set; }
        ICustomDataHooker<T> customDataHooker { get; set; }
        EConnectorState state { get; }
        EDispatchMode dispatchMode { get; set; }
        bool IsConnected { get; }
        HostInfo hostInfo { get; set; }
        int pingTime { get; }
        bool autoReconnect { get; set; }

        bool Connect(HostInfo hostInfo);
        bool Connect(string ip, int port, string origin = "", string protocol = "", int uid = 0, byte[] token = null);
        void Reconnect();
        void Close();
        void Shutdown();
        void Update();
        void Flush();
        void SendMsg(T msg, int len = -1, bool immediate = true, Hashtable args = null);
        void NotifyPacket(T packet, bool autoRelease = true);

        void AddNonblockMessage(ushort msgID);
        void RemoveNonblockMessage(ushort msgID);

        void RegisterDispatcher(int protocol, PacketReceivedCallback<T> cb);
        void DeregisterDispatcher(int protocol, PacketReceivedCallback<T> cb);
        void CopyDispatcher(IConnector<T> conn);
        void DeregisterAllDispatchers();
        void DeregisterAllDispatchers(int protocol);

        void AddCallback_OnConnected(VoidCallback cb);
        void AddCallback_OnClosed(VoidCallback cb);
        void AddCallback_OnTimeout(VoidCallback cb);
        void AddCallback_OnDataReceived(DataWrapperCallback cb);
        void AddCallback_OnPostNotifyPacket(PacketReceivedCallback<T> cb);
        void RemoveCallback_OnConnected(VoidCallback cb);
        void RemoveCallback_OnClosed(VoidCallback cb);
        void RemoveCallback_OnTimeout(VoidCallback cb);
        void RemoveCallback_OnDataReceived(DataWrapperCallback cb);
        void RemoveCallback_OnPostNotifyPacket(PacketReceivedCallback<T> cb);

        void AddPlugin<TPlugin>() where TPlugin : IMessagePlugin<T>, new();
        void RemovePlugin<TPlugin>() where TPlugin : IMessagePlugin<T>;
        TPlugin FindPlugin<TPlugin>() where TPlugin : IMessagePlugin<T>;
    }
}
