using System;
using System.Runtime.InteropServices;

namespace Calrorel.Network
{
    // The memory layouts that an IRakNetWrapper hands to RakNetPeer through IntPtr.

    /// <summary>
    /// One received packet: control_cmd is the message id (a connection event, or the first byte of a user message),
    /// data/length the rest of the message.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct _Packet_t
    {
        public int control_cmd;
        public ulong guid;
        public uint length;
        public IntPtr data;
    }

    /// <summary>
    /// The packets of one receive cycle (RkN_ReceiveCycle).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct _Packet_List_t
    {
        public const int kMaxPackets = 256;

        public int amount;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = kMaxPackets)]
        public IntPtr[] ppPktList;
    }

    /// <summary>
    /// A node of the linked packet list of RkN_ReceiveCycle2.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct _Packet_Node_t
    {
        public IntPtr pPacket;
        public IntPtr pNext;
    }

    /// <summary>
    /// Settings given once to RkN_Initialize2.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct _Rak_Settings_t
    {
        public uint maxNumberOfPeers;
        public uint packetSwapPoolSize;
    }
}
