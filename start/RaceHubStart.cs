using System;
using System.Globalization;
using System.Linq;
using Race_Hub_Scripts.Services;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace RaceHub.Start
{
    /// <summary>
    /// The program's start: does what the Unity player does with RaceHub's two scenes. The boot scene holds BootUpUI with
    /// its window handler, version text and blackout object; BootUpUI's scene load brings up the main scene with the
    /// managers. Runs for --frames N or --seconds S (3 seconds if neither is given), then quits as a closed window does.
    /// </summary>
    public static class RaceHubStart
    {
        public const string BootSceneName = "BootUp";
        public const string MainSceneName = "Main";

        public static int Main(string[] args)
        {
            int? frames = null;
            float seconds = 3f;
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--frames") frames = int.Parse(args[i + 1], CultureInfo.InvariantCulture);
                if (args[i] == "--seconds") seconds = float.Parse(args[i + 1], CultureInfo.InvariantCulture);
            }

            Boot();
            if (frames.HasValue) EngineHost.Step(frames.Value);
            else EngineHost.RunFor(seconds);
            Debug.Log($"Ran {Time.frameCount} frames, {Time.time:F1} s; scene '{SceneManager.GetActiveScene().name}'. Quitting");
            EngineHost.Shutdown(10f);
            return EngineHost.ExitCode;
        }

        /// <summary>Registers the two scenes and starts the player with the boot scene.</summary>
        public static void Boot()
        {
            EngineHost.AddScene(BootSceneName, BuildBootScene);
            EngineHost.AddScene(MainSceneName, BuildMainScene);
            SceneManager.sceneLoaded += (scene, mode) => Debug.Log($"Scene '{scene.name}' loaded: " + string.Join(", ",
                scene.GetRootGameObjects().Select(g => g.name + " [" + string.Join(" ", g.GetComponents<MonoBehaviour>().Select(c => c.GetType().Name)) + "]")));
            EngineHost.Start();
        }

        private static void BuildBootScene()
        {
            var boot = new GameObject("BootUp");
            boot.AddComponent<SingleInstanceCheck>();
            var windowHandler = boot.AddComponent<RaceHubWindowHandler>();
            var version = new GameObject("Version").AddComponent<TextMeshProUGUI>();
            version.transform.SetParent(boot.transform);
            var blackout = new GameObject("Blackout");
            blackout.transform.SetParent(boot.transform);
            blackout.SetActive(false);

            var bootUpUI = boot.AddComponent<BootUpUI>();
            bootUpUI.mainSceneName = MainSceneName;
            bootUpUI.loadingSceneName = BootSceneName;
            bootUpUI.windowHandler = windowHandler;
            bootUpUI.version = version;
            EngineHost.SetField(bootUpUI, "blackoutObject", blackout);
        }

        private static void BuildMainScene()
        {
            var managers = new GameObject("Managers");
            managers.AddComponent<ResolutionChangeUtil>();
            managers.AddComponent<PostReadyUtil>();
        }
    }
}
