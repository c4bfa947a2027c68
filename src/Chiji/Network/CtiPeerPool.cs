/*
 * Keeps a fixed table of four message handlers and uses each slot index as the handle. createPeer
 * searches round-robin from the slot after the last allocation, getPeer reads a slot by handle,
 * and releasePeer closes the handler and frees its slot.
 */
namespace Chiji.Network
{
    public static class CtiPeerPool
    {
        const int kMaxPeerCount=4;
        static CtiMessageHandler[] s_peers = new CtiMessageHandler[kMaxPeerCount];
        static int s_alloc_index = 0;
        
        public static CtiMessageHandler createPeer(int index, out int handleUid)
        {
            // The loop moves the cursor at most kMaxPeerCount times, so when slots 0..3 are all
            // filled it ends back on its start slot, the check below finds it occupied, and the
            // call returns null with handleUid -1.
            for ( int i = 0; i < kMaxPeerCount && null != s_peers[s_alloc_index]; ++i )
                s_alloc_index = ( s_alloc_index + 1 ) % kMaxPeerCount;
            if ( null == s_peers[s_alloc_index] ) {
                CtiMessageHandler handler = new CtiMessageHandler(CtiMHFactory.GetInitializer(index));
                s_peers[s_alloc_index] = handler;
                handleUid = s_alloc_index;
                s_alloc_index = ( s_alloc_index + 1 ) % kMaxPeerCount;
                return handler;
            }
            else
            {
                handleUid = -1;
                return null;
            }
        }

        public static CtiMessageHandler getPeer(int handleUid)
        {
            if ( handleUid >= 0 && handleUid < kMaxPeerCount ) {
                return s_peers[handleUid];
            } else {
                return null;
            }
        }

        public static void releasePeer(int handleUid)
        {
            if ( handleUid >= 0 && handleUid < kMaxPeerCount )
            {
                s_peers[handleUid].Close(true);
                s_peers[handleUid] = null;
            }
        }
    }
}
