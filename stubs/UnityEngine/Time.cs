// Stands in for the Unity engine: Time, advanced by the frame loop on the clock of this machine.
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        internal static readonly Stopwatch Clock = Stopwatch.StartNew();
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
        public static float realtimeSinceStartup => (float)Clock.Elapsed.TotalSeconds;

        internal static void Reset() { time = deltaTime = unscaledTime = unscaledDeltaTime = 0; frameCount = 0; timeScale = 1f; }
        internal static void Advance()
        {
            var now = realtimeSinceStartup;
            unscaledDeltaTime = frameCount == 0 ? 0 : now - _last;
            _last = now;
            unscaledTime += unscaledDeltaTime;
            // Unity caps deltaTime at Time.maximumDeltaTime, but this stub applies no cap, so a
            // long stall between frames passes in full into deltaTime and time.
            deltaTime = unscaledDeltaTime * timeScale;
            time += deltaTime;
            frameCount++;
        }
        static float _last;
    }
}
