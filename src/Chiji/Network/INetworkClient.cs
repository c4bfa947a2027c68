using Calrorel.Network;

namespace Chiji.Network
{
    /// <summary>
    /// A network client (the lobby link, the battle link) as the reconnection logic drives it.
    /// </summary>
    public interface INetworkClient
    {
        bool Connect(string ip, ushort port);
        bool Connect(HostInfo hostInfo);
        void Reconnect();
        bool IsConnected();
        void Close();
        void AddDelegateOnConnected(VoidCallback cb);
        void AddDelegateOnClosed(VoidCallback cb);
        void RemoveDelegateOnConnected(VoidCallback cb);
        void RemoveDelegateOnClosed(VoidCallback cb);
    }
}
