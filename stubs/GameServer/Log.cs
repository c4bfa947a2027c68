// Stand-in for the game's servers: the console log.
using System;

namespace Chiji.GameServer
{
    public static class Log
    {
        static readonly object s_lock = new object();

        public static void Info(string text)
        {
            Write("info", text);
        }

        public static void Warn(string text)
        {
            Write("warn", text);
        }

        static void Write(string level, string text)
        {
            lock (s_lock)
            {
                Console.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " [" + level + "] " + text);
            }
        }
    }
}
