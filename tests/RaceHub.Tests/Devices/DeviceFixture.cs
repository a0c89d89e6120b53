using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using Race_Hub_Scripts.Events;
using Race_Hub_Scripts.MelteNo.Manager;
using Race_Hub_Scripts.MelteNo.XML;
using Race_Hub_Scripts.Services.USBHandler;
using RaceHub.Start;
using RaceHub.Stubs.Devices;
using ServicesAndManagers;
using ServicesAndManagers.ProfileManagers;
using TMPro;
using UnityEngine;

namespace RaceHub.Tests.Devices
{
    /// <summary>
    /// The device stand-in in a temp folder, and the managers of the main scene that start the device side as the scene holds
    /// them: ServiceStartupManager runs the services' static starts (GlobalDeviceManager among them), DeviceChangedManager then
    /// looks for USB devices through USBDeviceService, and again every 0.1 s. Runs the engine until the devices are up.
    /// </summary>
    public sealed class DeviceFixture : IDisposable
    {
        /// <summary>
        /// Each fixture gets its own folder, so leftovers from other runs are never picked up.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "racehub-usb-" + Guid.NewGuid().ToString("N")[..8]);
        /// <summary>
        /// The previous value is restored in Dispose; null means the setting was unset.
        /// </summary>
        private readonly string _previousSetting = Environment.GetEnvironmentVariable(Win32Native.DeviceFolderSetting);
        private readonly GameObject _scene;
        public readonly DeviceFolder Devices;
        public readonly StandInWheelbase Wheelbase;
        public readonly StandInPedals Pedals;
        public readonly StandInSteeringWheel Wheel;
        public readonly StandInHandbrake Handbrake;
        public readonly ConcurrentQueue<DeviceChangedEventArgs> Changes = new ConcurrentQueue<DeviceChangedEventArgs>();
        public readonly ConcurrentQueue<DeviceChangedEventArgs> BootloaderChanges = new ConcurrentQueue<DeviceChangedEventArgs>();

        public DeviceFixture()
        {
            // the player runs (Application.isPlaying, which DebugManager hands on to the device threads), with no scene of its own
            EngineHost.Reset();
            EngineHost.Start();
            // the update check finds no internet here (no InternetConnectionService in this scene); should it look, it stays on this machine
            foreach (string server in new[] { "RACEHUB_DOWNLOAD_SERVER", "RACEHUB_LCD_UPDATE_SERVER" })
                Environment.SetEnvironmentVariable(server, Environment.GetEnvironmentVariable(server) ?? "http://127.0.0.1:9/");
            Environment.SetEnvironmentVariable(Win32Native.DeviceFolderSetting, _folder);
            Devices = new DeviceFolder(_folder);
            Wheelbase = Devices.Plug(new StandInWheelbase());
            Pedals = Devices.Plug(new StandInPedals());
            // The wheel's LED timer count of 25 is read back in
            // FirmwareStatusAndSerialAreReadThroughTheDeviceClasses.
            Wheel = Devices.Plug(new StandInSteeringWheel(gamepad: true) { LedTimerCount = 25 });
            Handbrake = Devices.Plug(new StandInHandbrake());
            // This deadzone of 40 is what the handbrake profile test expects to read back.
            Handbrake.Pins[0].DeadzoneMax = 40;
            // The handlers are subscribed before the scene starts, so the Added events of the
            // first search are caught; the queues keep events from all tests.
            GlobalDeviceManager.DeviceChangedEvent += OnDeviceChanged;
            GlobalDeviceManager.BootloaderDeviceAddedEvent += OnBootloaderChanged;

            _scene = new GameObject("Services");
            // The object stays inactive while components are added, so Awake runs only at
            // SetActive(true), after every field below has been set.
            _scene.SetActive(false);
            SceneSingleton(_scene.AddComponent<LogFileManager>());
            SceneSingleton(_scene.AddComponent<DebugManager>());
            var settings = _scene.AddComponent<SettingsManager>();
            EngineHost.SetField(settings, "settingsContainer", new SettingsContainer());
            SceneSingleton(settings);
            var versionLabel = new GameObject("Version");
            versionLabel.transform.SetParent(_scene.transform);
            SceneSingleton(_scene.AddComponent<GetSWVersion>()).versionLabel = versionLabel.AddComponent<TextMeshProUGUI>();
            SceneSingleton(_scene.AddComponent<ApplicationQuitManager>());
            _scene.AddComponent<CoroutineHandler>();
            ForteGtPcbLayout.AddToResources(); // the wheel's PCB layout, from which HIODeviceFactory builds its inputs and LEDs
            SceneSingleton(_scene.AddComponent<HIODeviceFactory>());
            EngineHost.SetField(_scene.AddComponent<WheelbaseProfileManager>(), "_autoImport", true);
            var pedalProfiles = _scene.AddComponent<PedalProfileManager>();
            EngineHost.SetField(pedalProfiles, "_autoImport", true);
            // no default profiles: applying one turns its pedal maps into curves through the pedal UI (MediatorPedalsMaster)
            EngineHost.SetField(pedalProfiles, "_defaultProfiles", new PedalDefaultProfileXmlContainer[0]);
            // the feature settings and the handbrake's profiles, which the handbrake asks for while it starts (no default profiles)
            SceneSingleton(_scene.AddComponent<FeatureManagementService>());
            var handbrakeProfiles = _scene.AddComponent<HandbrakeProfileManager>();
            EngineHost.SetField(handbrakeProfiles, "_autoImport", true);
            EngineHost.SetField(handbrakeProfiles, "_defaultProfiles", new HandbrakeDefaultProfileXmlContainer[0]);
            _scene.AddComponent<XMLImportExportService>();
            SceneSingleton(_scene.AddComponent<ServiceStartupManager>());
            // The fast recheck lets devices plugged during a test show up within RunUntil's
            // default 1.5 s.
            EngineHost.SetField(SceneSingleton(_scene.AddComponent<DeviceChangedManager>()), "OutOfFocusDeviceCheckWaitTimeSec", 0.1f);

            _scene.SetActive(true);
            // the scene's SingletonManager finds the coroutine handler and runs what waited for it (the update check that
            // ends SoftwareUpdateService's start, which the devices wait for)
            typeof(SingletonMonoBehaviour<CoroutineHandler>).GetMethod("SingletonInstanceCheck", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { false });
            // The wait is up to 3 s for one of each of the four device kinds.
            RunUntil(() => GlobalDeviceManager.GetAllDevicesOfType<Race_Hub_Scripts.MelteNo.RenroTorWheelbase>().Count > 0
                && GlobalDeviceManager.GetAllDevicesOfType<Race_Hub_Scripts.MelteNo.Devices.Pedals.RenroTorPedal>().Count > 0
                && GlobalDeviceManager.GetAllDevicesOfType<Race_Hub_Scripts.MelteNo.Devices.SteeringWheel.RenroTorSteeringWheel>().Count > 0
                && GlobalDeviceManager.GetAllDevicesOfType<Race_Hub_Scripts.MelteNo.Devices.Handbrake.RenroTorHandbrake>().Count > 0, 3f);
        }

        private void OnDeviceChanged(object sender, DeviceChangedEventArgs e) => Changes.Enqueue(e);
        private void OnBootloaderChanged(object sender, DeviceChangedEventArgs e) => BootloaderChanges.Enqueue(e);

        /// <summary>Runs engine frames until the condition holds, at most for the given seconds; tells whether it holds.</summary>
        public static bool RunUntil(Func<bool> condition, float seconds = 1.5f)
        {
            // Wall-clock time is used because engine frames are only stepped by EngineHost.Frame
            // here.
            float end = Time.realtimeSinceStartup + seconds;
            while (!condition() && Time.realtimeSinceStartup < end) EngineHost.Frame();
            // The condition is checked once more, so a condition met on the last frame still
            // counts.
            return condition();
        }

        private static T SceneSingleton<T>(T component) where T : MonoBehaviour
        {
            // The component is set directly as its type's singleton instance rather than waiting
            // for the scene to register it.
            RaceHub.Tests.UI.SceneObjects.SetInstance(component);
            return component;
        }

        public void Dispose()
        {
            // The scene is destroyed first, so DeviceChangedManager stops searching while the
            // devices are unplugged.
            UnityEngine.Object.DestroyImmediate(_scene);
            Devices.Dispose();
            // the devices are gone: one more look lets the program discard them and end their threads
            new USBDeviceService().CheckUSBDeviceChangesAndUpdateDevices();
            // The handlers are removed only after the last search, so its Removed events are still
            // queued.
            GlobalDeviceManager.DeviceChangedEvent -= OnDeviceChanged;
            GlobalDeviceManager.BootloaderDeviceAddedEvent -= OnBootloaderChanged;
            Environment.SetEnvironmentVariable(Win32Native.DeviceFolderSetting, _previousSetting);
            // A file still held open must not fail disposal; the folder is then left behind.
            try { Directory.Delete(_folder, true); } catch (IOException) { }
        }
    }
}
