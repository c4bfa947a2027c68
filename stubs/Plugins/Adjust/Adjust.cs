// Stand-in for the Adjust attribution SDK: it records the event tokens it is given in memory and sends nothing
// anywhere.
using System.Collections.Generic;

namespace AdjustSdk
{
    public static class Adjust
    {
        private static readonly object s_Lock = new object();
        private static readonly List<string> s_Tokens = new List<string>();

        // Every event token tracked so far, oldest first (a copy).
        public static List<string> trackedEvents
        {
            get { lock (s_Lock) return new List<string>(s_Tokens); }
        }

        public static void TrackEvent(string eventToken)
        {
            lock (s_Lock) s_Tokens.Add(eventToken);
        }
    }
}
