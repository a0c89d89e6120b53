using System;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Race_Hub_Scripts.MelteNo;
using Race_Hub_Scripts.MelteNo.Devices.Pedals;
using Race_Hub_Scripts.MelteNo.Devices.SteeringWheel;
using Race_Hub_Scripts.MelteNo.Manager;
using Race_Hub_Scripts.Services.SoftwareUpdate;
using RaceHub.Start;
using RaceHub.Stubs.Devices;
using Race_Hub_Scripts.Services.SimData;
using RaceHub.Stubs.Games;
using RaceHub.Tests.Devices;
using RaceHub.Tests.SimData;
using ServicesAndManagers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace RaceHub.Tests.Start
{
    // The start with every device the stand-in plays plugged in: the wheel made from the start's PCB layout, the devices found
    // after it made too, the steering wheel page taking the wheel when it comes, its shift lights lit from a game's revs, and
    // the page letting the wheel go when it is unplugged.
    [Collection("Engine")]
    public class SteeringWheelPageTests : EveryStandInDevicePlugged
    {
        public SteeringWheelPageTests(StartFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void TheWheelIsMadeFromTheStartsLayoutWithTheDevicesAfterItAndThePageFollowsIt()
        {
            Fixture.BootToMainScene();
            // the program's version as the start's Main sets it (the wheel's profile, which the page's profile manager writes, is
            // then read as its own), before the devices are made; the update service reads the version once a process, at the
            // stand-in's, as its tests expect
            RuntimeHelpers.RunClassConstructor(typeof(SoftwareUpdateService).TypeHandle);
            EngineHost.Version = "4.0.4";
            SettingsManager.SetBoolSetting(RaceHubSettingsBool.PhotosensitivityWarningAccepted, true); // the LEDs may light
            // Single throws if the plugged devices hold no wheel of this type, or more than one.
            var standIn = Plugged.Devices.OfType<StandInSteeringWheel>().Single();

            Assert.True(DeviceFixture.RunUntil(() => MediatorSteeringWheelMaster.GetCurrentRenroTorSteeringWheel() != null, 5f));
            var wheel = Assert.IsType<RenroTorSteeringWheelForteGT>(MediatorSteeringWheelMaster.GetCurrentRenroTorSteeringWheel());
            // The tuple compares both counts at once: all the RPM LEDs and one LED for the flag.
            Assert.Equal((ForteGtPcbLayout.RpmLeds, 1), (wheel.LedCountUsedRev, wheel.LedCountUsedFlag));
            Assert.Equal(standIn.Serial, wheel.SerialNumber);
            // the devices of the same USB check after it: the bootloader (and the wheelbase, pedals, handbrake and shifter beside it)
            Assert.True(DeviceFixture.RunUntil(() => GlobalDeviceManager.BootloaderDevices.Count == 1 && GlobalDeviceManager.ConnectedMelteNo.Count == 5));
            Assert.Single(GlobalDeviceManager.ConnectedMelteNo.Values.OfType<RenroTorWheelbase>());
            Assert.Single(GlobalDeviceManager.ConnectedMelteNo.Values.OfType<RenroTorPedal>());
            // the page shows the wheel, its shift light row has the wheel's shift lights, and its LED mediator lights the wheel
            var master = UnityEngine.Object.FindObjectOfType<MediatorSteeringWheelMaster>();
            // This is a private field found by name. Renaming it breaks the test.
            var title = (Text)typeof(MediatorSteeringWheelMaster).GetField("panelMenuText", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(master);
            Assert.Equal(wheel.GetDeviceUiName(), title.text);
            // Passing true includes inactive objects, since the row's panel may be hidden.
            var rpmRow = UnityEngine.Object.FindObjectsOfType<LEDSelectorGroup>(true).Single(g => g.name == "RpmLeds");
            Assert.Equal(ForteGtPcbLayout.RpmLeds, rpmRow.GetLEDSelectorHandlers().Count);
            // The device writes LitLeds from its own thread. A count of FlagLed + 1 means every
            // index from 0 through the flag LED has been lit.
            Assert.True(DeviceFixture.RunUntil(() => { lock (standIn.LitLeds) return standIn.LitLeds.Count == ForteGtPcbLayout.FlagLed + 1; }));

            // F1 23 plays (its stand-in sending to the program's port for it): the shift lights follow the game's rev lights, lit
            // from the sides to the middle, the two beside the middle at high revs (1.875 s into a lap) and not at low (5.625 s)
            using (var udp = UdpGame.Start(Sim_ID.F1_2023, 20130))
            using (var game = new F1_23Game(udp.Port))
            {
                // The game state is sent again on every check, so the program keeps receiving
                // packets until the LEDs match or 5 s pass.
                bool Shows(float time, params bool[] lit) => DeviceFixture.RunUntil(() =>
                {
                    game.SendAt(time);
                    // Only the first lit.Length LEDs are compared. (0, 0, 0) counts as off.
                    lock (standIn.LitLeds) return lit.Select((on, i) => standIn.LitLeds[i] != (0, 0, 0) == on).All(x => x);
                }, 5f);
                Assert.True(Shows(1.875f, true, true, false, true, true));
                Assert.True(Shows(5.625f, true, false, false, false, true));
            }

            // Unplugging ends the page's hold on the wheel.
            Plugged.Unplug(standIn);

            Assert.True(DeviceFixture.RunUntil(() => MediatorSteeringWheelMaster.GetCurrentRenroTorSteeringWheel() == null, 3f));
            Assert.Empty(GlobalDeviceManager.ConnectedMelteNo.Values.OfType<RenroTorSteeringWheel>());
        }
    }
}
