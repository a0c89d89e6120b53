// Stands in for the Unity engine: Debug, writing to the console and raising Application.logMessageReceived.
using System;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        public static bool isDebugBuild => false; // a release player
        public static void Log(object message) => Write(LogType.Log, message);
        public static void Log(object message, Object context) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogError(object message, Object context) => Write(LogType.Error, message);
        public static void LogException(Exception exception) => Write(LogType.Exception, exception);
        public static void LogException(Exception exception, Object context) => Write(LogType.Exception, exception);

        static void Write(LogType type, object message)
        {
            var text = message is Exception e ? e.GetType().Name + ": " + e.Message : message?.ToString() ?? "Null";
            var trace = message is Exception ex ? ex.StackTrace ?? "" : "";
            var line = type == LogType.Log ? text : $"[{type}] {text}";
            lock (Console.Out)
            {
                if (type == LogType.Log || type == LogType.Warning) Console.Out.WriteLine(line);
                else Console.Error.WriteLine(line + (trace != "" ? "\n" + trace : ""));
            }
            Application.RaiseLog(text, trace, type);
        }
    }
}
