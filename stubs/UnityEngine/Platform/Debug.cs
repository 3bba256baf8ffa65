// Stand-in for the Unity engine: console logging (Debug, LogType).
using System;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Debug
    {
        public static event Action<string, LogType> Logged;

        public static void Log(object message) => Write(Text(message), LogType.Log, null);
        public static void Log(object message, Object context) => Write(Text(message), LogType.Log, context);
        public static void LogWarning(object message) => Write(Text(message), LogType.Warning, null);
        public static void LogWarning(object message, Object context) => Write(Text(message), LogType.Warning, context);
        public static void LogError(object message) => Write(Text(message), LogType.Error, null);
        public static void LogError(object message, Object context) => Write(Text(message), LogType.Error, context);
        public static void LogException(Exception exception) => Write(Text(exception), LogType.Exception, null);
        public static void LogException(Exception exception, Object context) => Write(Text(exception), LogType.Exception, context);

        static string Text(object message) => message == null ? "Null" : message.ToString();

        static void Write(string text, LogType type, Object context)
        {
            // Types other than Log get a prefix such as "Warning: ", and the context's name is
            // added to the line; Unity puts neither into the message text.
            string prefix = type == LogType.Log ? "" : type + ": ";
            string line = prefix + text;
            if ((object)context != null) line += " (" + context.name + ")";
            if (type == LogType.Error || type == LogType.Exception || type == LogType.Assert) Console.Error.WriteLine(line);
            else Console.WriteLine(line);
            Logged?.Invoke(text, type);
        }
    }
}
