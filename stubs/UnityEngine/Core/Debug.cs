// Stand-in for Unity's UnityEngine.Debug and UnityEngine.LogType: messages go to EngineHost.logWriter
// (standard error by default) and to EngineHost.logMessageReceived.
using System;

namespace UnityEngine
{
    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4,
    }

    public static class Debug
    {
        private static readonly object s_Lock = new object();

        private static int Severity(LogType type)
        {
            switch (type)
            {
                case LogType.Log: return 0;
                case LogType.Warning: return 1;
                default: return 2;
            }
        }

        private static void Write(LogType type, string message, string stackTrace)
        {
            EngineHost.RaiseLog(message, stackTrace ?? string.Empty, type);
            var writer = EngineHost.logWriter;
            if (writer == null || Severity(type) < Severity(EngineHost.logLevel)) return;
            string prefix = type == LogType.Log ? "" : "[" + type + "] ";
            lock (s_Lock)
            {
                writer.WriteLine(prefix + message);
                if (!string.IsNullOrEmpty(stackTrace)) writer.WriteLine(stackTrace);
                writer.Flush();
            }
        }

        private static string Text(object message) { return message == null ? "Null" : message.ToString(); }

        public static void Log(object message) { Write(LogType.Log, Text(message), null); }

        /// <summary>
        /// The context argument is ignored here, as it is in every overload that takes one; in
        /// Unity it links the message to that object, so the Editor console can highlight the
        /// object.
        /// </summary>
        public static void Log(object message, Object context) { Write(LogType.Log, Text(message), null); }

        public static void LogFormat(string format, params object[] args) { Write(LogType.Log, string.Format(format, args), null); }

        public static void LogWarning(object message) { Write(LogType.Warning, Text(message), null); }

        public static void LogWarning(object message, Object context) { Write(LogType.Warning, Text(message), null); }

        public static void LogWarningFormat(string format, params object[] args) { Write(LogType.Warning, string.Format(format, args), null); }

        public static void LogError(object message) { Write(LogType.Error, Text(message), null); }

        public static void LogError(object message, Object context) { Write(LogType.Error, Text(message), null); }

        public static void LogErrorFormat(string format, params object[] args) { Write(LogType.Error, string.Format(format, args), null); }

        public static void LogException(Exception exception)
        {
            if (exception == null) return;
            Write(LogType.Exception, exception.GetType().FullName + ": " + exception.Message, exception.StackTrace);
        }

        public static void LogException(Exception exception, Object context) { LogException(exception); }

        public static void Assert(bool condition)
        {
            if (!condition) Write(LogType.Assert, "Assertion failed", null);
        }

        public static void Assert(bool condition, object message)
        {
            if (!condition) Write(LogType.Assert, Text(message), null);
        }
    }
}
