using System.Collections.Concurrent;
using Race_Hub_Scripts.Events;

namespace DebugScripts
{
    /// <summary>
    /// Keeps the property events of the connected pedals while debugging, newest last.
    /// </summary>
    public static class PedalDebugHandler
    {
        public static readonly ConcurrentQueue<DevicePropertyEventArgs> Events = new ConcurrentQueue<DevicePropertyEventArgs>();

        public static void AddEvent(DevicePropertyEventArgs args)
        {
            Events.Enqueue(args);
        }
    }
}
