/*
 * Buffers client events raised locally and replays them per simulation frame. Callers submit
 * events with SubmitLocalEvent during a frame, and PushLocalEvents(frameNo) moves that batch into
 * a 256-slot ring indexed by frame number. ApplyLocalEvents and ParseLocalEvents2NetworkCmds then
 * read the batch for the same frame, feeding it to the host player and to the user-command
 * generator. A batch stays in its slot, and its events stay unreleased, until a frame 256 later
 * reuses the slot.
 */
using System.Collections.Generic;
using Chiji.Game.Entity;
using Chiji.Game.Player;
using Chiji.Network;

namespace Chiji.Game
{
    public static class CtiLocalEventService
    {
        /// <summary>
        /// One ring slot: the frame number its events belong to, and the events themselves.
        /// </summary>
        private class CtiClientEventWrap
        {
            public int                                          frameID;
            public List<CtiClientEvent>                         eventList = new List<CtiClientEvent>(32);

            public CtiClientEventWrap()
            {
            }

            /// <summary>
            /// Returns every held event to the pool before the slot is refilled, so a slot never
            /// mixes events from an older frame with new ones.
            /// </summary>
            public void Release()
            {
                for (int i = 0; i < eventList.Count; ++i)
                {
                    PoolHandleExtension.Release(eventList[i]);
                }
                eventList.Clear();
            }
        }

        private const int                                           c_window_size   = 256;
    
        private static List<CtiClientEvent>                         s_eventCollectList = new List<CtiClientEvent>();
        private static CtiClientEventWrap[]                         s_eventWindow = new CtiClientEventWrap[c_window_size];

        /// <summary>
        /// Drops events that were submitted but not yet pushed and returns them to the pool;
        /// batches already in the ring are left untouched.
        /// </summary>
        public static void Clear()
        {
            for (int index = 0; index < s_eventCollectList.Count; ++index)
            {
                PoolHandleExtension.Release(s_eventCollectList[index]);
            }
            s_eventCollectList.Clear();
        }

        public static void SubmitLocalEvent( CtiClientEvent e )
        {
            if (null != e)
            {
                // Null events and events already queued are ignored, so repeating a submit cannot
                // put the same event into a batch twice.
                if (false == s_eventCollectList.Contains(e))
                    s_eventCollectList.Add(e);
            }
        }

        public static void ApplyLocalEvents(int frameNo)
        {
            // Frames 44 and 300 map to the same slot (300 % 256 = 44); the frameID check below
            // keeps a stale batch from frame 44 from being applied at frame 300.
            int index = frameNo % c_window_size;
            CtiClientEventWrap ewrap = s_eventWindow[index];
            if (null != ewrap)
            {
                if (ewrap.frameID == frameNo)
                {
                    List<CtiClientEvent> eventList = ewrap.eventList;
                    CtiAbstractPlayer player = Singleton<CtiPlayerManager>.instance.HostPlayer.playerEntity;
                    for (int count = 0; count < eventList.Count; ++count)
                    {
                        player.ProcessEvent(eventList[count]);
                    }
                }
            }
        }

        public static void ParseLocalEvents2NetworkCmds(int frameNo)
        {
            int index = frameNo % c_window_size;
            CtiClientEventWrap ewrap = s_eventWindow[index];
            if (null != ewrap)
            {
                if (ewrap.frameID == frameNo)
                {
                    List<CtiClientEvent> eventList = ewrap.eventList;
                    for (int count = 0; count < eventList.Count; ++count)
                    {
                        Singleton<CtiUsercmdGenerator>.instance.ParseCmdFromClientEvent(eventList[count]);
                    }
                }
            }
        }

        public static void PushLocalEvents( int frameNo )
        {
            int index = frameNo % c_window_size;
            CtiClientEventWrap ewrap = s_eventWindow[index];
            // Reusing a slot releases the batch it held from 256 frames earlier; a slot object is
            // allocated only the first time its index is used.
            if (null != ewrap)
            {
                ewrap.Release();
            }
            else
            {
                ewrap = new CtiClientEventWrap();
                s_eventWindow[index] = ewrap;
            }

            ewrap.frameID = frameNo;
            for (int index2 = 0; index2 < s_eventCollectList.Count; ++index2)
            {
                ewrap.eventList.Add(s_eventCollectList[index2]);
            }
            // The list is cleared without releasing its events, because the slot now owns them and
            // releases them when it is reused.
            s_eventCollectList.Clear();
        }
    }
}
