// Stand-in for the Umeng analytics SDK's Unity plugin (Umeng.Analytics): it records the events it is given in
// memory and sends nothing anywhere.
using System.Collections.Generic;

namespace Umeng
{
    public static class Analytics
    {
        // One event as the game reported it: its id and, for the two-argument form, its label.
        public struct Record
        {
            public readonly string eventId;
            public readonly string label;

            public Record(string eventId, string label)
            {
                this.eventId = eventId;
                this.label = label;
            }
        }

        private static readonly object s_Lock = new object();
        private static readonly List<Record> s_Records = new List<Record>();

        // Every event recorded so far, oldest first (a copy).
        public static List<Record> records
        {
            get { lock (s_Lock) return new List<Record>(s_Records); }
        }

        public static void Event(string eventId)
        {
            Event(eventId, null);
        }

        public static void Event(string eventId, string label)
        {
            lock (s_Lock) s_Records.Add(new Record(eventId, label));
        }
    }
}
