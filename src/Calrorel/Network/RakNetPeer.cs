/*
 * Wraps a native RakNet peer behind a managed class, calling static RakNetNativeHelper functions
 * with an integer handle that Create obtains. Each peer is created, started, optionally connected,
 * and then pumped by a receive method, which feeds every packet through ProcessPacket.
 * ProcessPacket keeps _connectionList in step with connect and disconnect messages, raises the
 * notify delegates, and passes payloads on through a pooled buffer. The send, close and ping
 * methods look up connections in that list, by position or by guid. Shutdown closes every listed
 * connection, and Release frees the handle.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using RakNet;



namespace Calrorel.Network
{
	/// <summary>
	/// Native entry points as integer-handle functions; enums travel as Int32 and guids as UInt64.
	/// </summary>
	public interface IRakNetWrapper
	{
		void RkN_Initialize();

		void RkN_Initialize2(IntPtr pSettings);

		Int32 RkN_CreatePeer();

		Int32 RkN_Startup(Int32 handle, string ip, UInt16 port, UInt32 maxConnections);

		void RkN_ReleaseClient(Int32 handle);

		IntPtr RkN_Receive(Int32 handle);

		UInt32 RkN_Send(Int32 handle, byte[] data, Int32 length,
			 Int32 priority, Int32 reliability, 
			sbyte orderingChannel, UInt64 guid, bool broadcast, Int32 forceReceiptNumber);

		UInt32 RkN_Shutdown(Int32 handle, Int32 blockDuration, byte orderingChannel, Int32 disconnectionNotificationPriority);

		UInt32 RkN_CloseConnection(Int32 handle, UInt64 guid, bool sendDisconnectionNotification, 
			byte orderingChannel, Int32 disconnectionNotificationPriority);

		void RkN_SetMaximumIncomingConnections(Int32 handle, UInt16 numberAllowed);

		Int32 RkN_Connect(Int32 handle, string host, UInt16 port, 
			UInt32 sendConnectionAttemptCount, UInt32 timeBetweenSendConnectionAttemptsMS, UInt32 timeoutTime);
		
		void RkN_Broadcast(Int32 handle, byte[] data, Int32 length,
			Int32 priority, Int32 reliability, sbyte orderingChannel, IntPtr pGUIDList, Int32 amount, Int32 forceReceiptNumber);

		Int32 RkN_GetAveragePing(Int32 handle, UInt64 guid);

		IntPtr RkN_ReceiveCycle(Int32 handle, Int32 packetRetrieveLimit);

		IntPtr RkN_ReceiveCycle2(Int32 handle, Int32 packetRetrieveLimit);

		void RkN_ReleasePacketList(IntPtr packetList);

		void RkN_Uninitialize();

		Int32 RkN_GetConnectionState(Int32 handle, UInt64 guid);

		UInt32 RkN_GetNativeMemoryUsage();
	}


	public class RakNetPeer
	{
		/// <summary>
		/// Reason codes passed as the Int32 argument of OnConnectionNotify by ProcessPacket.
		/// </summary>
		public enum E_CONN_NOTIFY_REASON
		{
			eReason_Nothing = 0,
			eReason_ClosedByRemote,			//FORREASON_ClosedByRemote
			eReason_ClosedByOurs,				//FORREASON_ClosedByOurs
			eReason_AlreadyConnected,		//FORREASON_AlreadyConnected
			eReason_ConnectAttemptFailed	//FORREASON_ConnectAttemptFailed
		}

		public delegate void OnConnectionNotify(Connection conn, Int32 reason = 0);
		public delegate void OnPacketReceived(UInt64 guid, int cmd, byte[] data, int length);

		/// <summary>
		/// Message ids compared against _Packet_t.control_cmd in ProcessPacket; only the connect,
		/// close, failed and already-connected ids are acted on.
		/// </summary>
		class _INTERNAL_CMD
		{
			public const Int32 ID_CONNECTED_PING = 0;
			public const Int32 ID_UNCONNECTED_PING = 1;
			public const Int32 ID_CONNECTION_REQUEST_ACCEPTED = 16;
			public const Int32 ID_CONNECTION_ATTEMPT_FAILED = 17;
			public const Int32 ID_ALREADY_CONNECTED = 18;
			public const Int32 ID_NEW_INCOMING_CONNECTION = 19;
			public const Int32 ID_CONNECTION_BANNED = 23;
			public const Int32 ID_INVALID_PASSWORD = 24;
			public const Int32 ID_INCOMPATIBLE_PROTOCOL_VERSION = 25;
			public const Int32 ID_NO_FREE_INCOMING_CONNECTIONS = 20;
			public const Int32 ID_DISCONNECTION_NOTIFICATION = 21;
			public const Int32 ID_CONNECTION_LOST = 22;
		}




		/// <summary>
		/// Stays -1 until Create assigns a native handle, and returns to -1 after Release; Renew
		/// checks it before restarting.
		/// </summary>
		private Int32 _handle = -1;
		/// <summary>
		/// Holds only the last successful Startup arguments, so Renew restarts with those.
		/// </summary>
		private string _host_ip;
		private UInt16 _host_port;
		private UInt32 _max_connections = 1;
		private bool _started = false;

		public class Connection
		{
			public ulong guid;
		}

		/// <summary>
		/// Live connections in arrival order. Removals shift later entries down, so an index passed
		/// to Send, CloseConnection, GetConnectionState or GetAveragePing may name a different
		/// connection after any disconnect.
		/// </summary>
		List<Connection> _connectionList = new List<Connection>();

		public RakNetPeer()
		{
		}

		public OnConnectionNotify evt_OnConnected;
		public OnConnectionNotify evt_OnClosed;
		public OnConnectionNotify evt_OnError;
		public OnPacketReceived evt_OnPacketReceived;


		#region Initialized check
		private static bool is_x64 = false;
		//RakNet 库必须有且仅有一次的初始化.
		private static bool s_initialized = false;

		const uint kMaxPeers = 128;
		const uint kPacketSwapPoolSize = 1024;
		#endregion

		#region connection interface
		/// <summary>
		/// The first call runs the process-wide native initialization with a settings struct of 128
		/// peers and a 1024 swap pool. Every call then creates a peer, and it returns null when the
		/// native handle is negative.
		/// </summary>
		public static RakNetPeer Create()
		{
			if (!s_initialized)
			{
				_Rak_Settings_t settings;
				settings.maxNumberOfPeers = kMaxPeers;
				settings.packetSwapPoolSize = kPacketSwapPoolSize;

				IntPtr addr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(_Rak_Settings_t)));
				Marshal.StructureToPtr(settings, addr, false);
				RakNetNativeHelper.RkN_Initialize2(addr);
				Marshal.DestroyStructure(addr, typeof(_Rak_Settings_t));

				// Records the pointer width so later null checks on native pointers use a matching
				// ToInt64 or ToInt32.
				if (IntPtr.Size == 8) is_x64 = true;
				s_initialized = true;
			}

			RakNetPeer peer = new RakNetPeer();
			peer._handle = RakNetNativeHelper.RkN_CreatePeer();
			if (peer._handle >= 0)
			{
				return peer;
			}
			else return null;
		}


		/// <summary>
		/// Restarts a peer that Shutdown stopped, reusing the stored address, port and connection
		/// limit; it does nothing while started or after Release.
		/// </summary>
		public void Renew()
		{
			if (!_started && _handle != -1)
			{
				Startup(_host_ip, _host_port, _max_connections);
			}
		}

		/// <summary>
		/// A second call while started returns RAKNET_ALREADY_STARTED without touching the native
		/// peer.
		/// </summary>
		public StartupResult Startup(string ip, ushort port, uint maxConnections)
		{
			if (!_started)
			{
				int ret = RakNetNativeHelper.RkN_Startup(_handle, ip, port, maxConnections);
				if ((StartupResult)ret == StartupResult.RAKNET_STARTED)
				{
					_host_ip = ip;
					_host_port = port;
					_max_connections = maxConnections;
					_started = true;
				}
				return (StartupResult)ret;
			}
			else
				return StartupResult.RAKNET_ALREADY_STARTED;
		}

		/// <summary>
		/// An out-of-range index reports IS_NOT_CONNECTED instead of throwing.
		/// </summary>
		public ConnectionState GetConnectionState(int index)
		{
			if (index >= 0 && index < _connectionList.Count)
			{
				Connection conn = _connectionList[index];
				return (ConnectionState)RakNetNativeHelper.RkN_GetConnectionState(_handle, conn.guid);
			}
			return ConnectionState.IS_NOT_CONNECTED;
		}

		public void SetMaximumIncomingConnections(ushort numberAllowed)
		{
			if (_started)
				RakNetNativeHelper.RkN_SetMaximumIncomingConnections(_handle, numberAllowed);
		}

		/// <summary>
		/// Skips null connections and stopped peers, so closing before Startup or after Shutdown is
		/// a no-op.
		/// </summary>
		void InternalClose(Connection conn, bool sendDisconnectionNotification = false,
			byte orderingChannel = 0, PacketPriority priority = PacketPriority.IMMEDIATE_PRIORITY)
		{
			if (conn != null && _started)
			{
				RakNetNativeHelper.RkN_CloseConnection(_handle, conn.guid, sendDisconnectionNotification, orderingChannel, (int)priority);
			}
		}

		/// <summary>
		/// The connection stays in _connectionList here; it is removed only when ProcessPacket
		/// later sees a lost or disconnection message for its guid.
		/// </summary>
		public void CloseConnection(int index = 0, bool sendDisconnectionNotification = false, 
			byte orderingChannel = 0, PacketPriority priority = PacketPriority.IMMEDIATE_PRIORITY)
		{
			if (index >= 0 && index < _connectionList.Count)
			{
				Connection conn = _connectionList[index];
				InternalClose(conn, sendDisconnectionNotification, orderingChannel, priority);
			}
		}

		/// <summary>
		/// Clears all delegates first, so no callbacks fire during the closes or afterwards. It
		/// then closes each listed connection with notification, shuts down the native peer, and
		/// empties the list, while keeping the handle for Renew.
		/// </summary>
		public void Shutdown(int blockDuration = 0, byte orderingChannel = 0, 
			PacketPriority priority = PacketPriority.IMMEDIATE_PRIORITY)
		{
			if (_started)
			{
				evt_OnConnected = null;
				evt_OnClosed = null;
				evt_OnError = null;
				evt_OnPacketReceived = null;

				for (int i = 0; i < _connectionList.Count; i++)
				{
					Connection conn = _connectionList[i];
					InternalClose(conn, true, orderingChannel, priority);
				}
				RakNetNativeHelper.RkN_Shutdown(_handle, blockDuration, orderingChannel, (int)priority);
				_connectionList.Clear();
				_started = false;
			}
		}

		/// <summary>
		/// Frees the native peer whatever the started state, so Shutdown should come first if
		/// connections are open.
		/// </summary>
		public void Release()
		{
			RakNetNativeHelper.RkN_ReleaseClient(_handle);
			_handle = -1;
		}

		/// <summary>
		/// Returns 0 without calling native code when conn is null; otherwise it returns the native
		/// send result.
		/// </summary>
		UInt32 InternalSend(Connection conn, byte[] data, int length, 
			PacketPriority priority = PacketPriority.IMMEDIATE_PRIORITY,
			PacketReliability reliability = PacketReliability.RELIABLE_ORDERED,
			sbyte orderingChannel = 0, 
			bool broadcast = false, int forceReceiptNumber = 0)
		{
			UInt32 sent = 0;
			if (conn != null)
			{
				sent = RakNetNativeHelper.RkN_Send(_handle, data, length, 
					(int) priority, (int) reliability, orderingChannel,
					conn.guid, broadcast, forceReceiptNumber);
			}
		
			return sent;
		}

		/// <summary>
		/// A guid that is not in _connectionList yields a null conn, so nothing is sent and 0 is
		/// returned.
		/// </summary>
		public UInt32 Send(byte[] data, int length, UInt64 guid, PacketPriority priority = PacketPriority.IMMEDIATE_PRIORITY,
			PacketReliability reliability = PacketReliability.RELIABLE_ORDERED, sbyte orderingChannel = 0, bool broadcast = false, int forceReceiptNumber = 0)
		{
			UInt32 sent = 0;
			if (_started)
			{
				Connection conn = _connectionList.Find((raw) => {
					return raw.guid == guid;
				});

				sent = InternalSend(conn, data, length, 
					priority, reliability, orderingChannel, broadcast, forceReceiptNumber);
			}
			return sent;
		}

		/// <summary>
		/// Copies the guids into an unmanaged array of 8-byte values for the native call and frees
		/// it afterwards; a null or empty list sends nothing.
		/// </summary>
		public void Broadcast(byte[] data, int length, UInt64[] guidList, PacketPriority priority = PacketPriority.IMMEDIATE_PRIORITY,
			PacketReliability reliability = PacketReliability.RELIABLE_ORDERED, sbyte orderingChannel = 0, 
			int forceReceiptNumber = 0)
		{
			if (_started)
			{
				if (guidList != null && guidList.Length > 0)
				{
					IntPtr addr = Marshal.AllocHGlobal(sizeof(UInt64) * guidList.Length);

					for (int i = 0; i < guidList.Length; i++)
					{
						Marshal.WriteInt64(addr, i * sizeof(UInt64), (Int64)guidList[i]);
					}

					RakNetNativeHelper.RkN_Broadcast(_handle, data, length,
					(int)priority, (int)reliability, orderingChannel, addr, guidList.Length, forceReceiptNumber);

					Marshal.FreeHGlobal(addr);
				}
			}
		}

		/// <summary>
		/// Sends to the connection at the given list position; 0 is returned when stopped or out of
		/// range.
		/// </summary>
		public UInt32 Send(byte[] data, int length, int index = 0, PacketPriority priority = PacketPriority.IMMEDIATE_PRIORITY,
			PacketReliability reliability = PacketReliability.RELIABLE_ORDERED, sbyte orderingChannel = 0, bool broadcast = false, int forceReceiptNumber = 0)
		{
			UInt32 sent = 0;
			if (_started && index >= 0 && index < _connectionList.Count)
			{
				Connection conn = _connectionList[index];
				sent = InternalSend(conn, data, length, priority,
					reliability, orderingChannel, broadcast, forceReceiptNumber);
			}
			return sent;
		}

		/// <summary>
		/// Defaults give 3 attempts 1000 ms apart with a 5000 ms timeout; before Startup it returns
		/// INVALID_PARAMETER. Success is reported later through ProcessPacket, not by this return
		/// value.
		/// </summary>
		public ConnectionAttemptResult Connect(string host, ushort port, uint sendConnectionAttemptCount = 3,
			uint timeBetweenSendConnectionAttemptsMS = 1000,
			uint timeoutTime = 5000)
		{
			if (_started)
				return (ConnectionAttemptResult) RakNetNativeHelper.RkN_Connect(_handle, host, port, sendConnectionAttemptCount,
					timeBetweenSendConnectionAttemptsMS, timeoutTime);
			else
				return ConnectionAttemptResult.INVALID_PARAMETER;
		}

		/// <summary>
		/// Caps the result at 1000, and also returns 1000 for a bad index or stopped peer. For
		/// example, a native 1500 becomes 1000, while 40 stays 40.
		/// </summary>
		public Int32 GetAveragePing(int index)
		{
			if (_started && index >= 0 && index < _connectionList.Count)
			{
				Connection conn = _connectionList[index];
				return Math.Min(RakNetNativeHelper.RkN_GetAveragePing(_handle, conn.guid), 1000);
			}
			return 1000;
		}

		#endregion

		#region receiver

		/// <summary>
		/// Handles at most one packet per call and returns true when one was processed, so callers
		/// loop until false.
		/// </summary>
		public bool ReceivePacket()
		{
			if (_started)
			{
				IntPtr pktPtr = RakNetNativeHelper.RkN_Receive(_handle);
				bool hasData = is_x64 ? pktPtr.ToInt64() != 0 : pktPtr.ToInt32() != 0;
				object raw = hasData ? Marshal.PtrToStructure(pktPtr, typeof(_Packet_t)) : null;
				if (raw != null)
				{
					_Packet_t pkt = (_Packet_t)raw;
					ProcessPacket(pkt);

					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Each round reads a native list of packet pointers and processes amount of them; the loop
		/// ends on the first round that returns a null list or zero packets.
		/// </summary>
		public void ReceiveCycle()
		{	
			//重复执行直到读不出任何包.
			if (_started)
			{
				IntPtr pPktList = IntPtr.Zero; int amount = 0;
				do
				{
					pPktList = RakNetNativeHelper.RkN_ReceiveCycle(_handle, -1);
					amount = 0;

					if (is_x64 ? pPktList.ToInt64() != 0 : pPktList.ToInt32() != 0)
					{
						_Packet_List_t pktList = (_Packet_List_t)Marshal.PtrToStructure(pPktList, typeof(_Packet_List_t));
						amount = pktList.amount;

						for (int i = 0; i < amount; i++)
						{
							var x = Marshal.PtrToStructure(pktList.ppPktList[i], typeof(_Packet_t));
							_Packet_t pkt = (_Packet_t)x;
							ProcessPacket(pkt);
						}
					}
				}
				while (amount > 0);
			}
		}

		/// <summary>
		/// Walks a native linked list of nodes, skipping nodes whose packet pointer is null. Each
		/// round releases the list after the walk, and rounds repeat until one processes no
		/// packets.
		/// </summary>
		public void ReceiveCycle2()
		{
			//重复执行直到读不出任何包.
			if (_started)
			{
				IntPtr pPktList = IntPtr.Zero; int amount = 0;
				do
				{
					pPktList = RakNetNativeHelper.RkN_ReceiveCycle2(_handle, -1);
					amount = 0;

					if (is_x64 ? pPktList.ToInt64() != 0 : pPktList.ToInt32() != 0)
					{
						_Packet_Node_t listHead = (_Packet_Node_t)Marshal.PtrToStructure(pPktList, typeof(_Packet_Node_t));
						_Packet_Node_t node = listHead;

						bool bHasNext = true;
						while (bHasNext)
						{
							if (is_x64 ? node.pPacket.ToInt64() != 0 : node.pPacket.ToInt32() != 0)
							{
								_Packet_t pkt = (_Packet_t)Marshal.PtrToStructure(node.pPacket, typeof(_Packet_t));
								ProcessPacket(pkt);

								if (is_x64 ? node.pNext.ToInt64() != 0 : node.pNext.ToInt32() != 0)
								{
									node = (_Packet_Node_t)Marshal.PtrToStructure(node.pNext, typeof(_Packet_Node_t));
								}
								else bHasNext = false;

								// Counts only processed packets, so a list holding only empty
								// nodes ends the outer loop.
								amount++;
							}
							else if(is_x64 ? node.pNext.ToInt64() != 0 : node.pNext.ToInt32() != 0)
							{
								node = (_Packet_Node_t)Marshal.PtrToStructure(node.pNext, typeof(_Packet_Node_t));
							}
							else bHasNext = false;

						}

						RakNetNativeHelper.RkN_ReleasePacketList(pPktList);
					}
				}
				while (amount > 0);
			}
		}
		
		/// <summary>
		/// The connect, close and error cases do not return early: those messages also reach
		/// evt_OnPacketReceived below when their length is positive.
		/// </summary>
		void ProcessPacket(_Packet_t pkt)
		{
			if (pkt.control_cmd == _INTERNAL_CMD.ID_CONNECTION_REQUEST_ACCEPTED ||
					pkt.control_cmd == _INTERNAL_CMD.ID_NEW_INCOMING_CONNECTION)
			{
				Connection conn = _connectionList.Find((raw) =>
				{
					return raw.guid == pkt.guid;
				});

				// Duplicate accept or incoming messages for a known guid reuse the existing entry,
				// but evt_OnConnected is still raised again.
				if (conn == null)
				{
					conn = new Connection();
					conn.guid = pkt.guid;

					_connectionList.Add(conn);
				}

				if (evt_OnConnected != null)
				{
					evt_OnConnected(conn);
				}
			}
			else if (pkt.control_cmd == _INTERNAL_CMD.ID_CONNECTION_LOST ||
					pkt.control_cmd == _INTERNAL_CMD.ID_DISCONNECTION_NOTIFICATION)
			{
				Connection conn = _connectionList.Find((raw) =>
				{
					return raw.guid == pkt.guid;
				});

				// Close messages for unknown guids are ignored and raise no event.
				if (conn != null)
				{
					_connectionList.Remove(conn);

					if (evt_OnClosed != null)
					{
						// CONNECTION_LOST maps to eReason_ClosedByRemote;
						// DISCONNECTION_NOTIFICATION maps to eReason_ClosedByOurs.
						evt_OnClosed(conn, pkt.control_cmd == _INTERNAL_CMD.ID_CONNECTION_LOST ? ((int)E_CONN_NOTIFY_REASON.eReason_ClosedByRemote) : (int)E_CONN_NOTIFY_REASON.eReason_ClosedByOurs);
					}
				}

			}
			else if (pkt.control_cmd == _INTERNAL_CMD.ID_CONNECTION_ATTEMPT_FAILED
				|| pkt.control_cmd == _INTERNAL_CMD.ID_ALREADY_CONNECTED)
			{

				if (evt_OnError != null)
				{
					// Connection is null here because a failed attempt has no list entry.
					evt_OnError(null, (pkt.control_cmd == _INTERNAL_CMD.ID_CONNECTION_ATTEMPT_FAILED ? (int)E_CONN_NOTIFY_REASON.eReason_ConnectAttemptFailed : (int)E_CONN_NOTIFY_REASON.eReason_AlreadyConnected));
				}
			}

			if (evt_OnPacketReceived != null &&  pkt.length > 0)
			{
				SharedBuffer shBuffer = Singleton<SmartReferencePool>.instance.Fetch<SharedBuffer>();
				// Grows the pooled array only when it is too small, so it can be longer than the
				// packet and handlers must read length, not buffer.Length.
				if (shBuffer.buffer.Length < pkt.length)
					shBuffer.buffer = new byte[Utility.NextPowerOfTwo((int) pkt.length)];
				byte[] buffer = shBuffer.buffer;
				Marshal.Copy(pkt.data, buffer, 0, (int)pkt.length);

				evt_OnPacketReceived(pkt.guid, pkt.control_cmd, buffer, (int)pkt.length);

				// 释放SharedBuffer
				shBuffer.Release();
			}

		}

		#endregion
	}
}
