using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.Services.SimData;
using Race_Hub_Scripts.MelteNo.Manager;
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using ServicesAndManagers;
using ServicesAndManagers.FeatureManagement;
using ServicesAndManagers.ProfileManagers;
using Race_Hub_Scripts.MelteNo.XML;
using Mediators.Shifter;
using UI;
using UnityEngine.UI;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Localization;
using GameDataIdentifier = Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper.GameDataIdentifier;

namespace RaceHub.Start
{
    /// <summary>
    /// The program's start: does what the Unity player does with RaceHub's two scenes. The boot scene holds BootUpUI with
    /// its window handler, version text and blackout object; BootUpUI's scene load brings up the main scene with the
    /// managers and services that come up without the scene's assets (SingletonManager creates the singletons they call
    /// that the scene does not hold). Runs for --frames N or --seconds S (3 seconds if neither is given), prints the
    /// program's log, the devices found and the game played (--game SIM_ID), then quits as a closed window does.
    /// </summary>
    public static class RaceHubStart
    {
        public const string BootSceneName = "BootUp";
        public const string MainSceneName = "Main";

        public static int Main(string[] args)
        {
            int? frames = null;
            float seconds = 3f;
            Sim_ID game = Sim_ID.None;
            for (int i = 0; i + 1 < args.Length; i++)
            {
                // a value that cannot be read: one line saying which argument and what it takes, and a non-zero exit
                string takes = null;
                if (args[i] == "--frames") { if (int.TryParse(args[i + 1], CultureInfo.InvariantCulture, out int n)) frames = n; else takes = "a whole number of frames"; }
                if (args[i] == "--seconds") { if (float.TryParse(args[i + 1], CultureInfo.InvariantCulture, out float s)) seconds = s; else takes = "a number of seconds (e.g. 3 or 2.5)"; }
                if (args[i] == "--game") { if (Enum.TryParse(args[i + 1], out Sim_ID g)) game = g; else takes = "a Sim_ID name (e.g. F1_2023, F1_2025, FMS_7, WRC)"; }
                if (takes == null) continue;
                Console.Error.WriteLine($"RaceHub: cannot read {args[i]} {args[i + 1]}: it takes {takes}");
                return 2;
            }
            // --game stands in for the maker's service reporting that the game runs: the program's own way to name a played sim
            if (game != Sim_ID.None) SceneManager.sceneLoaded += (scene, _) => { if (scene.name == MainSceneName) GlobalData.playBackSim = game; };

            // the player's version (its settings, which the commit does not hold): past 4.0.3, the last version whose steering wheel
            // profiles the program converts when it reads them, as it takes the profiles it writes for its own
            EngineHost.Version = "4.0.4";
            DialogsScene.ReadAnswers(Console.In);
            Boot();
            if (frames.HasValue) EngineHost.Step(frames.Value);
            else EngineHost.RunFor(seconds);
            Debug.Log($"Ran {Time.frameCount} frames, {Time.time:F1} s; scene '{SceneManager.GetActiveScene().name}'");
            // a program that quits before its main scene (a second RaceHub) has started no services to print
            if (SceneManager.GetActiveScene().name == MainSceneName) PrintState();
            Debug.Log("Quitting");
            float quitStart = Time.realtimeSinceStartup;
            EngineHost.Shutdown(10f);
            Debug.Log($"Quit after {Time.realtimeSinceStartup - quitStart:F1} s");
            // the player ends the process when it quits: threads the program left running (device readers) end with it
            Environment.Exit(EngineHost.ExitCode);
            return EngineHost.ExitCode;
        }

        /// <summary>The program's servers are settings; those not set point at this machine, where nothing answers unless a
        /// stand-in is started there (the Azure blob store at azurite's own address).</summary>
        private static void PointServersAtThisMachine()
        {
            foreach (var (setting, local) in new[]
            {
                ("RACEHUB_DOWNLOAD_SERVER", "http://127.0.0.1:9/"),
                ("RACEHUB_LCD_UPDATE_SERVER", "http://127.0.0.1:9/"),
                ("RACEHUB_AZURE_CONNECTION_STRING", "UseDevelopmentStorage=true"),
            })
            {
                if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable(setting))) Environment.SetEnvironmentVariable(setting, local);
                Debug.Log($"{setting}={Environment.GetEnvironmentVariable(setting)}");
            }
        }

        /// <summary>Prints the program's own log (ErrorInformer's queue, which a scene object of the first commit does not read) and
        /// the devices it found.</summary>
        private static void PrintState()
        {
            while (ErrorInformer.ErrorInfoContainers.TryDequeue(out var info))
                Console.WriteLine($"ErrorInformer {info.Type}: {info.Info}");
            try
            {
                Debug.Log($"Devices: {GlobalDeviceManager.ConnectedMelteNo.Count} connected, {GlobalDeviceManager.InitializingMelteNo.Count} initializing, "
                    + $"{GlobalDeviceManager.BootloaderDevices.Count} in bootloader. Connected: "
                    + string.Join(", ", GlobalDeviceManager.ConnectedMelteNo.Values.Select(d => d.GetDeviceName() + " " + d.SerialNumber)));
            }
            catch (TypeInitializationException e)
            {
                var why = (e.InnerException?.Message ?? "").Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Distinct();
                Debug.Log("Devices: none, GlobalDeviceManager did not start: " + string.Join(" ", why));
            }
            Debug.Log($"Game: {GlobalData.SimRunning}, {GlobalData.ConnectionInfo}, speed {GameDataMediator.GetGameDataFloat(GameDataIdentifier.Speed)}, "
                + $"gear {GameDataMediator.GetGameDataString(GameDataIdentifier.Gear)}, RPM {GlobalSimData.GetValue_DataDictionary(KeyShort.RPM)}, "
                + $"lap {GlobalSimData.GetValue_Player_InfoDict(KeyShort.Laps)}");
        }

        /// <summary>Registers the two scenes and starts the player with the boot scene.</summary>
        public static void Boot()
        {
            PointServersAtThisMachine();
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

        /// <summary>The main scene: the managers and services on their GameObjects, with their serialized fields as the scene holds them.</summary>
        private static void BuildMainScene()
        {
            var managers = new GameObject("Managers");
            managers.AddComponent<ResolutionChangeUtil>();
            managers.AddComponent<PostReadyUtil>();

            On<SingletonManager>();
            On<ThreadService>();
            On<LogFileManager>();
            On<DebugManager>();
            On<GetSWVersion>(m =>
            {
                m.versionLabel = Child<TextMeshProUGUI>(m.gameObject, "Version");
                m.versionType = SWVersionType.RELEASE;
            });
            On<SettingsManager>(m =>
            {
                // the scene holds every setting, as the editor writes them when it saves the scene
                EngineHost.SetField(m, "settingsContainer", new SettingsContainer());
                m.OnBeforeSerialize();
            });
            On<UIBus>();
            On<FeatureManagementService>();
            On<FeatureManagerHandler>(MainMenuScene.DeviceFeatures);
            On<StartUpHandler>(m =>
            {
                var blackout = new GameObject("Blackout");
                blackout.transform.SetParent(m.transform);
                blackout.SetActive(false);
                EngineHost.SetField(m, "blackOutObject", blackout);
            });
            On<ApplicationQuitManager>();
            On<ServiceStartupManager>();
            On<DeviceChangedManager>();
            On<GameDataManager>(m => m.enableGameData = true);
            On<GameDataMediator>(m =>
            {
                // the game data names are data of the scene file, which the commit does not hold: the green flag's, which
                // names the steering wheel's green flag lights (LedScene), as its localised string
                EngineHost.SetField(m, "listGameDataNames", new List<SerializableKeyValuePair<GameDataIdentifier, LocalizedString>>
                {
                    new() { Key = GameDataIdentifier.FlagGreen, Value = new LocalizedString("GameData", "Green flag") },
                });
            });
            On<HIODeviceFactory>();
            On<WheelbaseProfileManager>(m => EngineHost.SetField(m, "_autoImport", true));
            On<PedalProfileManager>(m =>
            {
                EngineHost.SetField(m, "_autoImport", true);
                // the default pedal profiles are data of the scene file, which the commit does not hold: the pedal page's
                EngineHost.SetField(m, "_defaultProfiles", DevicePagesScene.PedalDefaultProfiles());
            });
            On<XMLImportExportService>();
            On<DialogBoxManager>();
            On<InternetConnectionService>(m => EngineHost.SetField(m, "addressToPing", "127.0.0.1"));
            On<MediatorShifterMaster>();
            // the scene's colour styles: the warning styles that the wheelbase page's warning shows its warning types in (it
            // publishes a warning only in a colour other than the last one's; without them SingletonManager makes it empty: every
            // style clear); the commit holds no palette: white, yellow and red
            On<ColorStyleUtil>(m =>
            {
                m.colorStyles = new[]
                {
                    new ColorStyle { colorStyle = ColorStyleNames.INFONORMAL, color = Color.white },
                    new ColorStyle { colorStyle = ColorStyleNames.INFOERRORMINOR, color = Color.yellow },
                    new ColorStyle { colorStyle = ColorStyleNames.INFOERRORSEVERE, color = Color.red },
                };
                m.colorStylesDisplay = new ColorStyleDisplay[0];
                m.colorStyleOffsets = new ColorStyleOffset[0];
                EngineHost.SetField(m, "themes", new ColorStyleTheme[0]);
            });
            ProductGraphicsScene.Build();
            var wheelbasePage = WheelbasePageScene.Build();
            var ledPage = LedScene.Build();
            var (pedalPage, handbrakePage) = DevicePagesScene.Build();
            var shifterPage = ShifterPageScene.Build();
            var steeringWheelPage = SteeringWheelScene.Build();
            DialogsScene.Build();
            AppServicesScene.Build();
            MainMenuScene.Build((UIIdentifier.DisplayMenu, DisplayLayoutScene.Build(), RaceHubFeatureType.None),
                (UIIdentifier.PedalMenu, pedalPage, RaceHubFeatureType.DevicePedals), (UIIdentifier.WheelbaseMenu, wheelbasePage, RaceHubFeatureType.DeviceWheelbase),
                (UIIdentifier.SteeringWheelMenu, steeringWheelPage, RaceHubFeatureType.DeviceSteeringWheel), (UIIdentifier.LEDMenu, ledPage, RaceHubFeatureType.DeviceLED),
                (UIIdentifier.ShifterMenu, shifterPage, RaceHubFeatureType.DeviceShifter), (UIIdentifier.HandbrakeMenu, handbrakePage, RaceHubFeatureType.DeviceHandbrake),
                (UIIdentifier.SettingsMenu, SettingsScene.Build(), RaceHubFeatureType.None));
            GameDataScene.Build();
            On<InputLockerManager>(m =>
            {
                // the input locker overlay: off until something locks the input
                var locker = new GameObject("InputLocker");
                locker.transform.SetParent(m.transform);
                locker.SetActive(false);
                var spinner = new GameObject("Spinner");
                spinner.transform.SetParent(locker.transform);
                var message = Child<RandomStringInText>(locker, "Message");
                message.text = message.gameObject.AddComponent<TextMeshProUGUI>();
                message.strings.Add("Please wait");
                var loadingBar = Child<LoadingBarHandler>(locker, "LoadingBar");
                EngineHost.SetField(loadingBar, "loadingBar", Child<Image>(loadingBar.gameObject, "Bar"));
                EngineHost.SetField(m, "inputLocker", locker);
                EngineHost.SetField(m, "spinner", spinner);
                EngineHost.SetField(m, "title", Child<TextMeshProUGUI>(locker, "Title"));
                EngineHost.SetField(m, "messageText", message);
                EngineHost.SetField(m, "loadingBarHandler", loadingBar);
            });
        }

        /// <summary>A manager on a GameObject of its own, its serialized fields set by set.</summary>
        internal static T On<T>(Action<T> set = null) where T : MonoBehaviour
        {
            var manager = new GameObject(typeof(T).Name).AddComponent<T>();
            set?.Invoke(manager);
            return manager;
        }

        internal static T Child<T>(GameObject parent, string name) where T : Component => Child(parent, name).AddComponent<T>();

        /// <summary>A serialized field of a scene object that is not public (a sub-mediator, a list the scene fills).</summary>
        internal static T Field<T>(object owner, string field) =>
            (T)owner.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(owner);

        internal static GameObject Child(GameObject parent, string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform);
            return go;
        }
    }
}
