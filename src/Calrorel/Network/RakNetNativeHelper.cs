/*
 * Forwards every networking call to the object held in gNativeHelper, so the actual transport is
 * whatever implementation of IRakNetWrapper gets assigned there. Each method checks that field
 * first. While it is null, void methods do nothing and value-returning methods hand back a fixed
 * fallback such as -1, 0, IntPtr.Zero, 1000 or a failure or not-connected code. Callers therefore
 * cannot tell a missing helper from a real failure unless they check gNativeHelper themselves.
 */
using System;
using RakNet;


namespace Calrorel.Network
{
	public static class RakNetNativeHelper
	{
		/// <summary>
		/// Shared by every method in this class and read fresh on each call; until something
		/// assigns it, all calls are no-ops that return their fallback.
		/// </summary>
		public static IRakNetWrapper gNativeHelper = null;

		public static void RkN_Initialize()
		{
			if (gNativeHelper != null) gNativeHelper.RkN_Initialize();
		}

		public static void RkN_Initialize2(IntPtr pSettings)
		{
			if (gNativeHelper != null) gNativeHelper.RkN_Initialize2(pSettings);
		}

		/// <summary>
		/// Returns -1 with no helper, so callers should treat negative handles as unusable before
		/// passing them to Startup, Connect or Send.
		/// </summary>
		public static int RkN_CreatePeer()
		{
			if (gNativeHelper != null) return gNativeHelper.RkN_CreatePeer();
			else return -1;
		}

		/// <summary>
		/// With no helper the result is STARTUP_OTHER_FAILURE as an int, the same type the wrapper
		/// returns.
		/// </summary>
		public static int RkN_Startup(int handle, string ip, ushort port, uint maxConnections)
		{
			if (gNativeHelper != null) return gNativeHelper.RkN_Startup(handle, ip, port, maxConnections);
			else return (int) StartupResult.STARTUP_OTHER_FAILURE;
		}

		public static void RkN_ReleaseClient(int handle)
		{
			if (gNativeHelper != null) gNativeHelper.RkN_ReleaseClient(handle);
		}

		public static IntPtr RkN_Receive(int handle)
		{
			if (gNativeHelper != null) return gNativeHelper.RkN_Receive(handle);
			else return IntPtr.Zero;
		}

		/// <summary>
		/// Returns 0 when no helper is set; forceReceiptNumber defaults to 0 and is passed through
		/// unchanged along with all other arguments.
		/// </summary>
		public static uint RkN_Send(int handle, byte[] data, int length,
			int priority, int reliability, sbyte orderingChannel, ulong guid, 
			bool broadcast, int forceReceiptNumber = 0)
		{
			if (gNativeHelper != null)
				return gNativeHelper.RkN_Send(handle, data, length, 
					priority, reliability, orderingChannel, 
					guid, broadcast, forceReceiptNumber);
			else
				return 0;
		}

		/// <summary>
		/// Defaults are a zero block duration, ordering channel 0 and LOW_PRIORITY, cast to int for
		/// the wrapper.
		/// </summary>
		public static void RkN_Shutdown(int handle, int blockDuration = 0, byte orderingChannel = 0,
			int disconnectionNotificationPriority = (int) PacketPriority.LOW_PRIORITY)
		{
			if (gNativeHelper != null) gNativeHelper.RkN_Shutdown(handle, blockDuration, orderingChannel, disconnectionNotificationPriority);
		}

		public static void RkN_CloseConnection(int handle, ulong guid, bool sendDisconnectionNotification = true,
			byte orderingChannel = 0, int disconnectionNotificationPriority = (int)PacketPriority.LOW_PRIORITY)
		{
			if (gNativeHelper != null) gNativeHelper.RkN_CloseConnection(handle, guid, sendDisconnectionNotification, orderingChannel, disconnectionNotificationPriority);
		}

		public static void RkN_SetMaximumIncomingConnections(int handle, ushort numberAllowed)
		{
			if (gNativeHelper != null) gNativeHelper.RkN_SetMaximumIncomingConnections(handle, numberAllowed);
		}

		/// <summary>
		/// Defaults are 6 connection attempts 1000 ms apart and a timeout of 0; with no helper the
		/// result is INVALID_PARAMETER as an int.
		/// </summary>
		public static int RkN_Connect(int handle, string host, ushort port, uint sendConnectionAttemptCount = 6, 
		                              uint timeBetweenSendConnectionAttemptsMS = 1000,
		                              uint timeoutTime = 0)
		{
			if (gNativeHelper != null)
				return gNativeHelper.RkN_Connect(handle, host, port, sendConnectionAttemptCount, timeBetweenSendConnectionAttemptsMS, timeoutTime);
			else
				return (int) ConnectionAttemptResult.INVALID_PARAMETER;
		}

		/// <summary>
		/// Unlike Send, this returns nothing, so a missing helper gives the caller no sign that the
		/// data was dropped.
		/// </summary>
		public static void RkN_Broadcast(int handle, byte[] data, int length,
			int priority, int reliability, sbyte orderingChannel, IntPtr pGUIDList, int amount, int forceReceiptNumber = 0)
		{
			if (gNativeHelper != null)
				gNativeHelper.RkN_Broadcast(handle, data, length, priority, reliability, orderingChannel, pGUIDList, amount, forceReceiptNumber);
		}

		/// <summary>
		/// Falls back to 1000 with no helper, a value that reads like a slow ping rather than an
		/// error.
		/// </summary>
		public static int RkN_GetAveragePing(int handle, ulong guid)
		{
			if (gNativeHelper != null)
				return gNativeHelper.RkN_GetAveragePing(handle, guid);
			else
				return 1000;
		}

		/// <summary>
		/// packetRetrieveLimit defaults to -1 and is forwarded as is; IntPtr.Zero is the fallback,
		/// so callers must check for it before reading.
		/// </summary>
		public static IntPtr RkN_ReceiveCycle(int handle, int packetRetrieveLimit = -1)
		{
			if (gNativeHelper != null)
				return gNativeHelper.RkN_ReceiveCycle(handle, packetRetrieveLimit);
			else
				return IntPtr.Zero;
		}

		public static IntPtr RkN_ReceiveCycle2(int handle, int packetRetrieveLimit = -1)
		{
			if (gNativeHelper != null)
				return gNativeHelper.RkN_ReceiveCycle2(handle, packetRetrieveLimit);
			else
				return IntPtr.Zero;
		}

		/// <summary>
		/// Does nothing without a helper, so a list returned while a helper was set is not released
		/// if the field is cleared before this call.
		/// </summary>
		public static void RkN_ReleasePacketList(IntPtr packetList)
		{
			if (gNativeHelper != null)
				gNativeHelper.RkN_ReleasePacketList(packetList);
		}

		public static void RkN_Uninitialize()
		{
			if (gNativeHelper != null)
				gNativeHelper.RkN_Uninitialize();
		}

		/// <summary>
		/// With no helper, every peer reports IS_NOT_CONNECTED.
		/// </summary>
		public static int RkN_GetConnectionState(int handle, ulong guid)
		{
			if (gNativeHelper != null)
				return gNativeHelper.RkN_GetConnectionState(handle, guid);
			else
				return (int) ConnectionState.IS_NOT_CONNECTED;
		}

		/// <summary>
		/// Reports 0 bytes when no helper is present.
		/// </summary>
		public static uint RkN_GetNativeMemoryUsage()
		{
			if (gNativeHelper != null)
				return gNativeHelper.RkN_GetNativeMemoryUsage();
			else
				return 0;
		}
	}


}
