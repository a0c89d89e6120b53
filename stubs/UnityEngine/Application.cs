// Stands in for the Unity engine: Application. Its folders lie under one folder of this machine
// (EngineHost.DataFolder, set by RACEHUB_HOME); Quit asks the frame loop to stop.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform { WindowsPlayer = 2, LinuxPlayer = 13, OSXPlayer = 1 }
    public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static event Func<bool> wantsToQuit;
        public static event Action quitting;

        static string Dir(string sub) { var d = Path.Combine(EngineHost.DataFolder, sub); Directory.CreateDirectory(d); return d; }
        public static string dataPath => Dir("Data");
        public static string streamingAssetsPath => Dir(Path.Combine("Data", "StreamingAssets"));
        public static string persistentDataPath => Dir("Persistent");
        public static string temporaryCachePath => Dir("Cache");

        public static string version => EngineHost.Version;
        public static string productName => EngineHost.ProductName;
        public static string unityVersion => "stand-in";
        public static RuntimePlatform platform =>
            OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
        public static bool isEditor => false;
        public static bool isPlaying => EngineHost.Running;
        /// <summary>
        /// Fixed at true in this stub. Unity reports whether the player window has focus.
        /// </summary>
        public static bool isFocused => true;
        public static bool runInBackground { get; set; } = true;
        public static int targetFrameRate { get; set; } = -1;
        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.Normal;

        /// <summary>
        /// Only prints the URL to the console. Unity opens it with the system's handler.
        /// </summary>
        public static void OpenURL(string url) => Console.WriteLine("OpenURL: " + url);
        public static void Quit() => Quit(0);
        public static void Quit(int exitCode)
        {
            if (wantsToQuit != null)
                foreach (Func<bool> f in wantsToQuit.GetInvocationList()) if (!f()) return;
            EngineHost.QuitRequested = true;
            EngineHost.ExitCode = exitCode;
        }

        internal static void RaiseLog(string condition, string trace, LogType type) => logMessageReceived?.Invoke(condition, trace, type);
        internal static void RaiseQuitting() => quitting?.Invoke();
        internal static void Reset() { logMessageReceived = null; wantsToQuit = null; quitting = null; targetFrameRate = -1; }
    }
}
