using System;
using System.IO;
using System.Threading;

namespace Race_Hub_Scripts.Services
{
    /// <summary>
    /// Opens a reader without throwing: the exception, if any, is handed back. A file that a game still holds
    /// open can be tried again a few times before giving up.
    /// </summary>
    public static class StreamReaderWrapper
    {
        private const int RetryCount = 5;
        private const int RetryDelayMs = 20;

        public static StreamReader GetStreamReader<T>(Func<T, StreamReader> open, T source, out Exception exception, bool retryWhenLocked = false)
        {
            exception = null;
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    return open(source);
                }
                catch (IOException e) when (retryWhenLocked && attempt < RetryCount && !(e is FileNotFoundException) && !(e is DirectoryNotFoundException))
                {
                    Thread.Sleep(RetryDelayMs);
                }
                catch (Exception e)
                {
                    exception = e;
                    return null;
                }
            }
        }
    }
}
