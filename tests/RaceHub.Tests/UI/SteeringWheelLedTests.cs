using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CameraRendering;
using Mediators.LedRendering;
using Mediators.SteeringWheel;
using ProfileManagement;
using Race_Hub_Scripts.MelteNo;
using Race_Hub_Scripts.MelteNo.Devices.SteeringWheel;
using Race_Hub_Scripts.MelteNo.Manager;
using Race_Hub_Scripts.MelteNo.XML;
using Race_Hub_Scripts.Services.SimData;
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using Race_Hub_Scripts.Services.USBHandler;
using RaceHub.Start;
using RaceHub.Stubs.Devices;
using ServicesAndManagers;
using UnityEngine;
using Xunit;
using static RaceHub.Tests.UI.SceneObjects;

namespace RaceHub.Tests.UI
{
    // The steering wheel's LED mediator lights the shift lights and the flag light from the game's data, frame by frame,
    // and the colours reach the wheel (the stand-in) in its LED sequence command.
    [Collection("Engine")]
    public class SteeringWheelLedTests : IDisposable
    {
        private const int RpmLeds = ForteGtPcbLayout.RpmLeds;
        private const int FlagLed = ForteGtPcbLayout.FlagLed;
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "racehub-leds-" + Guid.NewGuid().ToString("N")[..8]);
        private readonly DeviceFolder _devices;
        private readonly string _previousSetting = Environment.GetEnvironmentVariable(Win32Native.DeviceFolderSetting);

        public SteeringWheelLedTests()
        {
            Environment.SetEnvironmentVariable(Win32Native.DeviceFolderSetting, _folder);
            _devices = new DeviceFolder(_folder);
        }

        public void Dispose()
        {
            _devices.Dispose();
            Directory.Delete(_folder, true);
            Environment.SetEnvironmentVariable(Win32Native.DeviceFolderSetting, _previousSetting);
        }

        /// <summary>The colours (bytes) of the LEDs in the latest LED sequence the wheel received, once it shows the expected
        /// ones (frames run meanwhile), or the last one after a second.</summary>
        private static List<(byte r, byte g, byte b)> SentColours(StandInSteeringWheel wheel, List<(byte, byte, byte)> expected)
        {
            List<(byte r, byte g, byte b)> sent = null;
            var deadline = DateTime.UtcNow.AddSeconds(1);
            while (DateTime.UtcNow < deadline)
            {
                EngineHost.Frame();
                byte[] report;
                lock (wheel.LedSequences) report = wheel.LedSequences.LastOrDefault(x => x[3] >> 1 == 0);
                if (report == null) continue;
                sent = Enumerable.Range(0, FlagLed + 1).Select(i => (report[4 + 3 * i], report[5 + 3 * i], report[6 + 3 * i])).ToList();
                if (sent.SequenceEqual(expected)) break;
            }
            return sent;
        }

        [Fact]
        public void ShiftLightsAndTheFlagLightFollowTheGameAndReachTheWheel()
        {
            DisplayLayoutElementTextTests.GameDataScene(new Dictionary<GameDataIdentifier, KeyShort>
                { [GameDataIdentifier.RpmOriginalNormalized] = KeyShort.OrigRevPercent },
                new Dictionary<GameDataIdentifier, FIA_Flags> { [GameDataIdentifier.FlagGreen] = FIA_Flags.GreenFlag });
            Holder<SettingsManager>(s => EngineHost.SetField(s, "settingsContainer", new SettingsContainer
            {
                BoolSettings = { new SerializableKeyValuePair<RaceHubSettingsBool, bool>(RaceHubSettingsBool.PhotosensitivityWarningAccepted, true) }
            }));
            Holder<ProfileManagerHandler>();
            Holder<MediatorSteeringWheelMaster>();
            Holder<CameraRenderer>(c =>
            {
                var wheelCamera = new CameraRendererCamera { renderTexture = new RenderTexture(64, 16, 0), identifier = CameraRendererCameraIdentifier.RTTWheel };
                EngineHost.SetField(wheelCamera, "camera", c.gameObject.AddComponent<Camera>());
                EngineHost.SetField(c, "cameras", new List<CameraRendererCamera> { wheelCamera });
            });
            Holder<LedMediatorMaster>(m => EngineHost.SetField(m, "_mediatorStateCurrent", LedMediatorState.Game));
            ForteGtPcbLayout.AddToResources();
            Live<HIODeviceFactory>(_ => { });
            Live<LedMediatorSteeringWheel>(m =>
            {
                EngineHost.SetField(m, "materialrenderVizualization", new Material(Shader.Find("Unlit/Texture")));
                EngineHost.SetField(m, "WheelLedMaps", new[]
                {
                    new SteeringWheelLayoutAndLedMap
                    {
                        wheelLayoutType = SimDeviceWheelType.GT, wheelTypes = new List<SimDeviceClass> { SimDeviceClass.Forte },
                        wheelLedMap = new Vector2Int[0], flagLedSimHubMap = new List<int>()
                    }
                });
            });
            EngineHost.Start();
            DebugManager.IsPlaying = true; // as the scene's DebugManager sets it on Awake
            // the LED profile's brightness of the shift and flag lights: full (a start run before leaves its own profile's)
            LedMediatorSteeringWheel.brightnessRpmLeds = LedMediatorSteeringWheel.brightnessFlagLeds = 1f;
            var standIn = _devices.Plug(new StandInSteeringWheel());
            string path = Win32Native.ReadDeviceFolder().Single().DevicePath;
            // opened as USBDevicesService opens a found wheel, and made by GlobalDeviceManager
            var writeHandle = Win32Native.CreateFile(path, Win32Native.GenericWrite, Win32Native.FileShareRead | Win32Native.FileShareWrite,
                IntPtr.Zero, Win32Native.OpenExisting, 0, IntPtr.Zero);
            var readHandle = Win32Native.CreateFile(path, Win32Native.GenericRead, Win32Native.FileShareRead | Win32Native.FileShareWrite,
                IntPtr.Zero, Win32Native.OpenExisting, 0, IntPtr.Zero);
            RenroTorSteeringWheel wheel = null;
            try
            {
                wheel = (RenroTorSteeringWheel)GlobalDeviceManager.CreateRenroTorDevice(typeof(RenroTorSteeringWheelForteGT), path,
                    writeHandle, readHandle, new Dictionary<int, Microsoft.Win32.SafeHandles.SafeFileHandle>());
                EngineHost.Frame(); // the mediators start
                LedMediatorSteeringWheel.SetUpForNewWheel(wheel); // as it does when the wheel is added
                GlobalData.SimRunning = Sim_ID.Test;
                GlobalData.SetConnectionState(ConnectionState.Connected);
                // the shift-light page's colours: green on the sides, blue, red in the middle; the flag light page's red flag colours
                var colours = new[] { Color.green, Color.blue, Color.red, Color.blue, Color.green };
                for (int i = 0; i < RpmLeds; i++) wheel.LedDataHolder.SetRpmLedColor(i, colours[i]);
                LedMediatorSteeringWheel.SetFlagLedPriority(FIA_Flags.RedFlag, Enumerable.Repeat(Color.magenta, 6).ToList(), 50);
                LedMediatorSteeringWheel.SetFlagLedPriority(FIA_Flags.GreenFlag, Enumerable.Repeat(new Color(0f, 1f, 1f), 6).ToList(), 10);

                (byte, byte, byte) green = (0, 255, 0), red = (255, 0, 0), blue = (0, 0, 255), magenta = (255, 0, 255), cyan = (0, 255, 255),
                    off = (0, 0, 0);

                // the game's revs near the shift point: the shift lights fill from the sides to the middle (the game's steps
                // 0.2 .. 1 laid out by the mirrored ruleset: 0.2 on the sides, 0.6 next, 1 in the middle), the middle one not yet
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.OrigRevPercent, new CustomDouble(0.8, false, 3));
                var nearShift = new List<(byte, byte, byte)> { green, blue, off, blue, green, off };
                Assert.Equal(nearShift, SentColours(standIn, nearShift));

                // at the shift point all are lit
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.OrigRevPercent, new CustomDouble(1.0, false, 3));
                var atShift = new List<(byte, byte, byte)> { green, blue, red, blue, green, off };
                Assert.Equal(atShift, SentColours(standIn, atShift));

                // the game shows the red flag: the flag light takes the red flag's colour, the shift lights stay
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.RedFlag, true);
                var redFlag = new List<(byte, byte, byte)> { green, blue, red, blue, green, magenta };
                Assert.Equal(redFlag, SentColours(standIn, redFlag));

                // the green flag as well: the red flag's higher priority keeps the light; once the red flag is gone, green shows
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.GreenFlag, true);
                EngineHost.Step(5);
                Assert.Equal(redFlag, SentColours(standIn, redFlag));
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.RedFlag, false);
                var greenFlag = new List<(byte, byte, byte)> { green, blue, red, blue, green, cyan };
                Assert.Equal(greenFlag, SentColours(standIn, greenFlag));
                Assert.Equal(LED_OVERALL_STATE_TYPE.LED_EXTERNAL_CONTROL, standIn.LedOverallState);
            }
            finally
            {
                GlobalData.SetConnectionState(ConnectionState.Off);
                GlobalData.SimRunning = Sim_ID.None;
                wheel?.Dispose();
                DebugManager.OnQuit();
                EngineHost.Reset();
            }
        }

        // The camera renderer that renders the wheel's LEDs leaves the engine's render events when it goes with its scene.
        [Fact]
        public void ACameraRendererGoneWithItsSceneRunsNoMoreRenderDoneActions()
        {
            EngineHost.Reset();
            Holder<DeviceRenderingDirector>();
            var camera = new GameObject("WheelCamera").AddComponent<Camera>();
            var renderer = Live<CameraRenderer>(c =>
            {
                var wheelCamera = new CameraRendererCamera { renderTexture = new RenderTexture(64, 16, 0), identifier = CameraRendererCameraIdentifier.RTTWheel };
                EngineHost.SetField(wheelCamera, "camera", camera);
                EngineHost.SetField(c, "cameras", new List<CameraRendererCamera> { wheelCamera });
                EngineHost.SetField(c, "renderWithDirector", false);
            });
            try
            {
                EngineHost.Frame(); // the renderer starts
                var runs = 0;
                CameraRenderer.AddRenderDoneActionSync(() => runs++);
                camera.Render();
                Assert.Equal(1, runs);

                UnityEngine.Object.Destroy(renderer.gameObject);
                EngineHost.Frame();
                camera.Render();
                Assert.Equal(1, runs);
            }
            finally
            {
                EngineHost.Reset();
            }
        }
    }
}
