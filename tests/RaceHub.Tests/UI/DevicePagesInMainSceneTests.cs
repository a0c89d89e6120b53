using System;
using System.Collections.Generic;
using System.Linq;
using Mediators.LedRendering;
using Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase;
using Race_Hub_Scripts.MelteNo.Devices.Pedals;
using Race_Hub_Scripts.MelteNo.Manager;
using Race_Hub_Scripts.Utils;
using RaceHub.Tests.Devices;
using RaceHub.Stubs.Devices;
using RaceHub.Tests.Start;
using UnityEngine;
using UtilsGeneric;
using Xunit;

namespace RaceHub.Tests.UI
{
    // The main scene of the start with the stand-in devices plugged in: the device LED mediators render the LED cameras' (blank)
    // textures and send their colours to the devices, the wheelbase page's toggles reach the wheelbase and its warning shows the
    // wheelbase's fault.
    [Collection("Engine")]
    public class DevicePagesInMainSceneTests
    {
        private readonly StartFixture _start;

        public DevicePagesInMainSceneTests(StartFixture start) => _start = start;

        /// <summary>Runs the main scene with the devices of a device fixture (found before the scene comes up), then disposes both.</summary>
        private void WithDevicesInMainScene(Action<DeviceFixture> test)
        {
            // The device fixture is made before the boot, so its devices are already plugged in
            // when the scene comes up.
            var devices = new DeviceFixture();
            try
            {
                _start.BootToMainScene();
                // the coroutine handler, which the scene's SingletonManager makes when a process first asks for it: this
                // process made it for the device fixture's scene
                SceneObjects.Live<CoroutineHandler>(_ => { });
                test(devices);
            }
            finally
            {
                // This runs even when the test fails. The devices are disposed first, then the
                // engine is reset for the next test.
                devices.Dispose();
                EngineHost.Reset();
            }
        }

        [Fact]
        public void PedalLedColoursFromTheirMediatorReachThePedals()
        {
            WithDevicesInMainScene(devices =>
            {
                // Single throws unless exactly one pedal device was found.
                var pedals = GlobalDeviceManager.GetAllDevicesOfType<RenroTorPedal>().Single();
                // the user accepts the photosensitivity warning: the device LEDs are rendered from then on
                SettingsManager.SetBoolSetting(RaceHubSettingsBool.PhotosensitivityWarningAccepted, true);

                // every LED of the strip, not only the pedals' one colour (LED 0): the mediator's colours, sent LED by LED
                Assert.True(DeviceFixture.RunUntil(() => { lock (devices.Pedals.LitLeds) return devices.Pedals.LitLeds.Count == pedals.Leds.Count; }, 3f));
                // The expected colour follows the mediator's own path: base colour times LED
                // brightness, through the LED conversion, then into a system colour.
                var colour = ConverterUtil.ConvertUnityColorToSystemColor(
                    ColorUnityColorToLEDConversionUtil.GetLEDColor(LedMediatorPedals.BaseColor * LedMediatorPedals.BrightnessLeds));
                lock (devices.Pedals.LitLeds)
                    Assert.All(devices.Pedals.LitLeds.Values, lit => Assert.Equal((colour.R, colour.G, colour.B), lit));
            });
        }

        [Fact]
        public void AWheelbasePageToggleReachesTheWheelbase()
        {
            WithDevicesInMainScene(devices =>
            {
                Assert.True(DeviceFixture.RunUntil(() => WheelbaseDataMediator.GetCurrentRenroTorWheelbase() != null, 3f));
                // Passing true includes inactive objects. The toggle is found by its exact object
                // name.
                var toggle = UnityEngine.Object.FindObjectsOfType<ToggleButtonHandler>(true).Single(t => t.name == "NotificationResonanceReduction");

                toggle.button.onClick.Invoke(); // the user turns the resonance reduction on

                // The mask holds the single bit at the flag's position, for example 1 << 3 = 8 for
                // position 3.
                const uint flag = 1u << (int)WheelbaseSimucubeOptionFlags.resonanceReductionFlag;
                Assert.True(DeviceFixture.RunUntil(() =>
                {
                    // Until the wheelbase is written to, the parameter is missing and TryGetValue
                    // returns false.
                    lock (devices.Wheelbase.Parameters)
                        return devices.Wheelbase.Parameters.TryGetValue((ushort)WheelbaseHardwareSettings.addr_simucube_options, out int options)
                            && (options & flag) != 0;
                }));
                // The program's model of the wheelbase turns on too, not only the device's
                // parameter.
                Assert.True(WheelbaseDataMediator.GetCurrentRenroTorWheelbase().ResonanceReductionEnabled);
            });
        }

        [Fact]
        public void AFaultOfTheWheelbaseIsShownByTheWheelbasePagesWarning()
        {
            WithDevicesInMainScene(devices =>
            {
                // Null means no warning text has arrived yet. The ?? keeps the last list when a
                // state carries none.
                List<string> shown = null; // the texts of the page's warning, as its control gets them from the UI bus
                UIBus.SubscribeToDataStateChange(new ControlWrapperInfo(UIIdentifier.WheelbaseMenuExtrasTopDropdownMenuWarning),
                    state => shown = state.GetState<List<string>>() ?? shown);
                Assert.True(DeviceFixture.RunUntil(() => WheelbaseDataMediator.GetCurrentRenroTorWheelbase() != null, 3f));
                // The wheelbase plugged in at the start has no fault, so no warning is shown.
                Assert.Null(shown);

                // the wheelbase's status is read as it starts (a Forte's LED updates ask for none): one that overheats is plugged in
                devices.Devices.Unplug(devices.Wheelbase);
                devices.Devices.Plug(new StandInWheelbase { MotorFaults = 1u << (int)WheelbaseMotorFaultBits.FLT_OVERTEMP });

                Assert.True(DeviceFixture.RunUntil(() => shown != null, 5f));
                // The first text is the name of the fault bit.
                Assert.Equal("FLT_OVERTEMP", shown[0]);
            });
        }

        [Fact]
        public void ALaterFaultOfTheSameTypeReplacesTheShownWarning()
        {
            WithDevicesInMainScene(devices =>
            {
                List<string> shown = null;
                UIBus.SubscribeToDataStateChange(new ControlWrapperInfo(UIIdentifier.WheelbaseMenuExtrasTopDropdownMenuWarning),
                    state => shown = state.GetState<List<string>>() ?? shown);
                Assert.True(DeviceFixture.RunUntil(() => WheelbaseDataMediator.GetCurrentRenroTorWheelbase() != null, 3f));
                devices.Devices.Unplug(devices.Wheelbase);
                // The reference is kept so this exact wheelbase can be unplugged below.
                var overheating = devices.Devices.Plug(new StandInWheelbase { MotorFaults = 1u << (int)WheelbaseMotorFaultBits.FLT_OVERTEMP });
                Assert.True(DeviceFixture.RunUntil(() => shown != null, 5f));

                // then one with an encoder fault, an error too (the same colour): its text replaces the first one's
                devices.Devices.Unplug(overheating);
                devices.Devices.Plug(new StandInWheelbase { MotorFaults = 1u << (int)WheelbaseMotorFaultBits.FLT_ENCODER });

                // shown is already non-null here, and the ?? above keeps it so, so shown[0] can be
                // read without a check.
                Assert.True(DeviceFixture.RunUntil(() => shown[0] == "FLT_ENCODER", 5f));
            });
        }
    }
}
