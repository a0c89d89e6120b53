/*
 * Builds predicates that test whether a communication thread's buffer, after its first byte,
 * starts with a given byte sequence. The enum overload turns each enum into a byte and hands the
 * result to the byte overload. Each predicate reads the buffer while holding the thread's
 * BufferLock, so it does not race with code that takes the same lock.
 */
using System;
using System.Linq;
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.Services.DeviceCommunication.DataObjects;

namespace Race_Hub_Scripts.Utils
{
    public static class FuncUtil
    {
        public static Func<CommunicationThread, bool> CreateUsbValidationFunc(params byte[] dataToMatch)
        {
            return thread =>
            {
                // A null pattern accepts every thread, while a null thread or null buffer is
                // rejected.
                if (dataToMatch == null) return true;
                if (thread?.Buffer == null) return false;
                
                lock (thread.BufferLock)
                {
                    // The slice skips byte 0, so the pattern {2, 19} matches when Buffer[1] is 2
                    // and Buffer[2] is 19. The buffer must hold at least the pattern length plus
                    // one bytes.
                    var data = thread.Buffer.AsSpan()[1..(dataToMatch.Length + 1)];
                    if (data == null) return false;

                    try
                    {
                        return data.SequenceEqual(dataToMatch);
                    }
                    catch (Exception e)
                    {
                        ErrorInformer.AddException(e);
                        return false;
                    }
                }
            };
        }
        
        public static Func<CommunicationThread, bool> CreateUsbValidationFunc(params Enum[] dataToMatch)
        {
            // Convert.ToByte throws for an enum whose value lies outside 0 to 255.
            return CreateUsbValidationFunc(dataToMatch.Select(Convert.ToByte).ToArray());
        }
    }
}
