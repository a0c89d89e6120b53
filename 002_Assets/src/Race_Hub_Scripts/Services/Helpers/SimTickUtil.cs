using System.Diagnostics;
using System.Threading;

namespace Race_Hub_Scripts.Services.Helpers
{
    /// <summary>
    /// Paces a reader loop: each call to NewTickSleep waits until the next tick of a fixed length has begun,
    /// so that a loop polls once a tick however long its work took.
    /// </summary>
    public class SimTickUtil
    {
        private readonly Stopwatch watch = Stopwatch.StartNew();
        private readonly double tickMs;
        private double nextTickMs;

        public SimTickUtil(double tickMs = 1d)
        {
            this.tickMs = tickMs;
        }

        public void NewTickSleep()
        {
            double now = watch.Elapsed.TotalMilliseconds;
            if (nextTickMs > now)
            {
                Thread.Sleep((int)System.Math.Ceiling(nextTickMs - now));
                now = watch.Elapsed.TotalMilliseconds;
            }
            nextTickMs = (System.Math.Floor(now / tickMs) + 1) * tickMs;
        }
    }
}
