/*
 * Routes incoming packets to callbacks keyed by message ID while one peer pipe is joined. OnJoin
 * stores the peer and fires the establish callback; OnLeave clears the peer and all handlers, so
 * handlers must be registered again after reconnecting. Several handlers on one ID form one
 * multicast delegate.
 */
using Calrorel.Network;
using System.Collections.Generic;

namespace Chiji.Network
{
	public class CtiLocalNetworkPipe : AbstractNetworkPipe<Packet>
	{
		public VoidCallback onEstablishCallback;
		public VoidCallback onReleaseCallback;

		private AbstractNetworkPipe<Packet> m_conn;
		Dictionary<int, PacketReceivedCallback<Packet>> receiverTable = new Dictionary<int, PacketReceivedCallback<Packet>>();
		public bool IsConnected()
		{
			return !(m_conn == null);
		}

		protected override void OnJoin(IPipe pipe)
		{
			// A pipe of another type makes the cast yield null, so the peer counts as disconnected
			// and the release callback fires instead.
			m_conn = pipe as AbstractNetworkPipe<Packet>;
			if (m_conn != null)
			{
				if (onEstablishCallback != null)
				{
					onEstablishCallback();
				}
			}
			else if (onReleaseCallback != null)
			{
				onReleaseCallback();
			}
		}

		protected override void OnLeave(IPipe pipe)
		{
			// A leave from any pipe other than the stored peer is ignored.
			if (m_conn == pipe)
			{
				m_conn = null;
				receiverTable.Clear();
				if (onReleaseCallback != null)
				{
					onReleaseCallback();
				}
			}
		}

		public override void Receive(AbstractNetworkPipe<Packet> sender, Packet pkt)
		{
			// Packets whose ID has no registered handler are dropped silently.
			if (receiverTable.ContainsKey(pkt.msgID))
			{
				PacketReceivedCallback<Packet> reciver = receiverTable[pkt.msgID];
				if (reciver != null)
				{
					reciver(pkt);
				}
			}
		}

		public void RegisterDispatcher(int protocol, PacketReceivedCallback<Packet> callback)
		{
			if (callback != null)
			{
				if (receiverTable.ContainsKey(protocol))
				{
					receiverTable[protocol] += callback;
				}
				else
				{
					receiverTable.Add(protocol, callback);
				}
			}
		}
		public void DeregisterDispatcher(int protocol, PacketReceivedCallback<Packet> callback)
		{
			if (receiverTable.ContainsKey(protocol) && receiverTable[protocol] != null)
			{
				receiverTable[protocol] -= callback;
			}
		}
	}
}
