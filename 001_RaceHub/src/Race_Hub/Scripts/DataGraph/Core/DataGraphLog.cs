using System;

namespace Race_Hub_Scripts.DataGraph
{
    /// <summary>
    /// Routes DataGraph's own logging through whatever sink the host
    /// provides.
    ///
    /// DataGraph has no logging system of its own, so every message is
    /// forwarded to the handlers rather than written here. When no handler
    /// is set, the message is dropped.
    /// </summary>
    public static class DataGraphLog
    {
        /// <summary>
        /// Public static fields the host assigns. A null handler drops that level. Messages are
        /// never queued or replayed.
        /// </summary>
        public static Action<string> MessageHandler;
        public static Action<string> WarningHandler;
        public static Action<string> ErrorHandler;
        public static Action<Exception> ExceptionHandler;

        internal static void Message(string message)
        {
            // The prefix marks DataGraph lines in a shared host log.
            MessageHandler?.Invoke("[DataGraph] " + message);
        }

        internal static void Warning(string message)
        {
            WarningHandler?.Invoke("[DataGraph] " + message);
        }

        internal static void Error(string message)
        {
            ErrorHandler?.Invoke("[DataGraph] " + message);
        }

        internal static void Exception(Exception ex)
        {
            // Passed on unwrapped and without a prefix, so the handler receives the original
            // exception and its stack trace.
            ExceptionHandler?.Invoke(ex);
        }
    }
}
