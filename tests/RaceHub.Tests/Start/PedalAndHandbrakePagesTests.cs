using System;
using System.Linq;
using System.Reflection;
using AwesomeCharts;
using Mediators.Handbrake;
using Mediators.Handlers.Pedals;
using Race_Hub_Scripts.MelteNo.Devices;
using Race_Hub_Scripts.MelteNo.Devices.Handbrake;
using Race_Hub_Scripts.MelteNo.Devices.Pedals;
using Race_Hub_Scripts.MelteNo.Manager;
using RaceHub.Stubs.Devices;
using RaceHub.Tests.Devices;
using Race_Hub_Scripts.MelteNo.XML;
using ServicesAndManagers;
using ServicesAndManagers.ProfileManagers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Optimization;
using Xunit;
using Object = UnityEngine.Object;

namespace RaceHub.Tests.Start
{
    // The start with every stand-in device: the pedal and handbrake pages opened through the main menu's buttons show their
    // device's default profile in their maps, a point of the brake's map moved on the page gives the stand-in pedals the
    // curve drawn, and the handbrake's calibration ends when the user completes it. A second set of pedals or a second
    // handbrake plugged in leaves each page handling the events of its one device once.
    [Collection("Engine")]
    public class PedalAndHandbrakePagesTests : EveryStandInDevicePlugged
    {
        public PedalAndHandbrakePagesTests(StartFixture fixture) : base(fixture)
        {
        }

        /// <summary>Opens a page through the main menu's button, once its device's page has taken the device (its feature on).</summary>
        private static void Open(string page, RaceHubFeatureType feature)
        {
            Assert.True(DeviceFixture.RunUntil(() => FeatureManagementService.GetSetting(feature)));
            Click(page.Replace("Page", "Menu") + "Button");
            Assert.NotNull(GameObject.Find(page));
        }

        /// <summary>Clicks a button of the open pages by its name, as the user does.</summary>
        private static void Click(string button)
        {
            GameObject.Find(button).GetComponent<Button>().OnPointerClick(new PointerEventData(null) { button = PointerEventData.InputButton.Left });
            EngineHost.Step(2);
        }

        /// <summary>The line chart of the points the user moves, of the page's map of the given name.</summary>
        private static LineChart MapPoints(string map) =>
            Object.FindObjectsOfType<PedalMapDataHandler>().Single(m => m.name == map).GetComponentInChildren<GraphEditorComponentPoint>().GetComponent<LineChart>();

        private static (float, float)[] Points(System.Collections.Generic.List<LineEntry> entries) => entries.Select(e => (e.Position, e.Value)).ToArray();

        /// <summary>How often the device's property events reach the given handler of a page.</summary>
        // the handlers of this boot's page: the pages of earlier boots in this process stay on the devices' events
        private static int Handlers<TPage>(RenroTorDevice device, string handler) where TPage : Object =>
            ((Delegate)typeof(RenroTorDevice).GetField(nameof(RenroTorDevice.PropertyChangedEvent), BindingFlags.Instance | BindingFlags.NonPublic).GetValue(device))
                ?.GetInvocationList().Count(d => d.Method.Name == handler && d.Target == (object)Object.FindObjectOfType<TPage>()) ?? 0;

        [Fact]
        public void APointOfTheBrakesMapMovedOnThePageGivesThePedalsTheCurveDrawn()
        {
            Fixture.BootToMainScene();
            var standIn = Plugged.Devices.OfType<StandInPedals>().Single(d => d.GetType() == typeof(StandInPedals));
            Assert.True(DeviceFixture.RunUntil(() => GlobalDeviceManager.GetAllDevicesOfType<RenroTorPedal>().Contains(MediatorPedalsMaster.CurrentPedal), 5f));
            var pedals = MediatorPedalsMaster.CurrentPedal;
            var profile = PedalProfileManager.GetDefaultProfileForPedal(pedals);
            Assert.True(DeviceFixture.RunUntil(() => pedals.currentProfileGuid == profile.guid)); // the pedals run their default profile

            Open("PedalPage", RaceHubFeatureType.DevicePedals);
            // the brake's map shows the brake map of the pedals' default profile; the user turns the maps on
            var map = Object.FindObjectsOfType<PedalMapDataHandler>().Single(m => m.name == "PedalMap" + PedalPin.Brake);
            var points = MapPoints(map.name);
            Assert.Equal(Points(profile.brakeMapData.GetLineEntries()), Points(points.data.DataSets[0].Entries));
            Click("TogglePedalMaps");

            // the user drags the map's second point (at a tenth of the travel) to the bottom (the chart's wrapper sets it on the
            // chart and tells the chart), then lets it go
            points.data.DataSets[0].Entries[1].Value = 0f;
            points.OnConfigChanged();
            points.GetComponent<LineChartWrapper>().InteractionEndedActions.RunActionList();
            Assert.Equal(0f, map.GetYValueFromUI(0.1f));

            // the brake pressed halfway from the moved point to the next, then to the moved point: the pedals give the output drawn
            // there (to the percent that they keep a curve in), which the page reads from them while the window has the focus
            Assert.True(DeviceFixture.RunUntil(() => GraphicsOptimization.currentFocus, 6f));
            foreach (var travel in new[] { 0.15f, 0.1f })
            {
                standIn.Raw[(int)PedalPin.Brake] = (ushort)(travel * ushort.MaxValue + 0.5f);
                Assert.True(DeviceFixture.RunUntil(() => Math.Abs(pedals.GetPedalInputHolder(PedalPin.Brake).responseCurve / 65535f - map.GetYValueFromUI(travel)) < 0.005f));
            }
        }

        [Fact]
        public void TheHandbrakePageOpensOnTheHandbrakeWithItsDefaultProfile()
        {
            Fixture.BootToMainScene();
            var standIn = Plugged.Devices.OfType<StandInHandbrake>().Single(d => d.GetType() == typeof(StandInHandbrake));
            Assert.True(DeviceFixture.RunUntil(() => GlobalDeviceManager.GetAllDevicesOfType<RenroTorHandbrake>().Contains(MediatorHandbrakeMaster.CurrentHandbrake), 5f));
            var handbrake = MediatorHandbrakeMaster.CurrentHandbrake;
            // the handbrake runs its default profile: the program gave the handbrake its id
            var profile = HandbrakeProfileManager.GetDefaultProfileForHandbrake(handbrake);
            Assert.NotNull(profile);
            Assert.True(DeviceFixture.RunUntil(() => handbrake.currentProfileGuid == profile.guid && standIn.GameProfileId == profile.guid));

            Open("HandbrakePage", RaceHubFeatureType.DeviceHandbrake);

            // the page shows the profile's map
            Assert.Equal(Points(profile.brakeMapData.GetLineEntries()), Points(MapPoints("HandbrakeMap").data.DataSets[0].Entries));
        }

        [Fact]
        public void APedalPluggedAndUnpluggedBesideTheFirstLeavesThePedalPageHandlingItsEventsOnce()
        {
            Fixture.BootToMainScene();
            Assert.True(DeviceFixture.RunUntil(() => GlobalDeviceManager.GetAllDevicesOfType<RenroTorPedal>().Contains(MediatorPedalsMaster.CurrentPedal), 5f));

            // a second set of pedals plugged in, and the set the page did not take unplugged again: the page looks for its pedals twice
            var first = Plugged.Devices.OfType<StandInPedals>().Single(d => d.GetType() == typeof(StandInPedals));
            var second = Plugged.Plug(new StandInPedals { Serial = "PD00067891" });
            Assert.True(DeviceFixture.RunUntil(() => GlobalDeviceManager.GetAllDevicesOfType<RenroTorPedal>().Count == 2, 5f));
            EngineHost.Step(10);
            Plugged.Unplug(MediatorPedalsMaster.CurrentPedal.GetDeviceUSBPath() == second.Interfaces[0].DevicePath ? first : second);
            Assert.True(DeviceFixture.RunUntil(() => GlobalDeviceManager.GetAllDevicesOfType<RenroTorPedal>().Count == 1, 5f));
            Assert.True(DeviceFixture.RunUntil(() => GlobalDeviceManager.GetAllDevicesOfType<RenroTorPedal>().Contains(MediatorPedalsMaster.CurrentPedal), 5f));
            EngineHost.Step(10);

            Assert.Equal(1, Handlers<MediatorPedalsMaster>(MediatorPedalsMaster.CurrentPedal, "OnPedalPropertyChangedEvent"));
        }

        [Fact]
        public void AHandbrakePluggedBesideTheFirstLeavesTheHandbrakePageHandlingTheEventsOfOneHandbrakeOnce()
        {
            Fixture.BootToMainScene();
            Assert.True(DeviceFixture.RunUntil(() => GlobalDeviceManager.GetAllDevicesOfType<RenroTorHandbrake>().Contains(MediatorHandbrakeMaster.CurrentHandbrake), 5f));
            // the pages of earlier boots in this process, which share the current handbrake, are taken off the device changes
            var changed = typeof(GlobalDeviceManager).GetField(nameof(GlobalDeviceManager.DeviceChangedEvent), BindingFlags.Static | BindingFlags.NonPublic);
            changed.SetValue(null, ((Delegate)changed.GetValue(null)).GetInvocationList()
                .Where(d => d.Target is not MediatorHandbrakeMaster page || page == Object.FindObjectOfType<MediatorHandbrakeMaster>()).Aggregate((Delegate)null, (all, d) => Delegate.Combine(all, d)));

            // a second handbrake plugged in: the page looks for its handbrake again
            Plugged.Plug(new StandInHandbrake { Serial = "HB00024681" });
            Assert.True(DeviceFixture.RunUntil(() => GlobalDeviceManager.GetAllDevicesOfType<RenroTorHandbrake>().Count == 2, 5f));
            var handbrakes = GlobalDeviceManager.GetAllDevicesOfType<RenroTorHandbrake>();
            EngineHost.Step(10);

            Assert.Equal(1, handbrakes.Sum(h => Handlers<MediatorHandbrakeMaster>(h, "OnHandbrakePropertyChangedEvent")));
        }

        // The user calibrates the handbrake on its page: a click on the calibration button starts it, the handbrake pulled through
        // its travel lets the user complete it, and a click on the complete button ends it, the cancel button hidden again.
        [Fact]
        public void CompletingTheHandbrakesCalibrationEndsTheCalibration()
        {
            Fixture.BootToMainScene();
            var standIn = Plugged.Devices.OfType<StandInHandbrake>().Single(d => d.GetType() == typeof(StandInHandbrake));
            Assert.True(DeviceFixture.RunUntil(() => GlobalDeviceManager.GetAllDevicesOfType<RenroTorHandbrake>().Contains(MediatorHandbrakeMaster.CurrentHandbrake), 5f));
            Open("HandbrakePage", RaceHubFeatureType.DeviceHandbrake);
            var calibration = typeof(MediatorHandbrakeMaster).GetField("mediatorHandbrakeCalibration", BindingFlags.Instance | BindingFlags.NonPublic)
                .GetValue(Object.FindObjectOfType<MediatorHandbrakeMaster>());
            var isCalibrating = typeof(MediatorHandbrakeCalibration).GetField("_isCalibrating", BindingFlags.Instance | BindingFlags.NonPublic);
            var bar = Object.FindObjectsOfType<CalibrationBarHandler>().Single(b => b.name == "CalibrationBarHandbrake");
            var complete = (Button)typeof(CalibrationBarHandler).GetField("buttonCalibration", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(bar);
            var cancel = ((Button)typeof(CalibrationBarHandler).GetField("buttonCancel", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(bar)).gameObject;
            complete.gameObject.SetActive(true); // the page's calibration button, which the start's calibration bar keeps hidden

            Click("buttonCalibration");
            Assert.True(DeviceFixture.RunUntil(() => (bool)isCalibrating.GetValue(calibration), 5f));
            Assert.True(cancel.activeSelf);
            standIn.Raw[(int)PedalPin.Throttle] = 0;
            EngineHost.Step(10);
            standIn.Raw[(int)PedalPin.Throttle] = ushort.MaxValue;
            Assert.True(DeviceFixture.RunUntil(() => complete.interactable, 6f));

            Click("buttonCalibration");
            Assert.True(DeviceFixture.RunUntil(() => !(bool)isCalibrating.GetValue(calibration), 5f));
            Assert.False(cancel.activeSelf);
        }
    }
}
