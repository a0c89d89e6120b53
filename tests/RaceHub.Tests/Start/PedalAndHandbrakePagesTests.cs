using System.Linq;
using AwesomeCharts;
using Mediators.Handbrake;
using Mediators.Handlers.Pedals;
using Race_Hub_Scripts.MelteNo.Devices.Handbrake;
using Race_Hub_Scripts.MelteNo.Devices.Pedals;
using Race_Hub_Scripts.MelteNo.Manager;
using RaceHub.Stubs.Devices;
using RaceHub.Tests.Devices;
using ServicesAndManagers.ProfileManagers;
using UnityEngine;
using Xunit;

namespace RaceHub.Tests.Start
{
    // The start with every stand-in device: the pedal and handbrake pages opened as the main menu opens them (their menu's state
    // on the UI bus) show their device's default profile in their maps, and a point of a map moved on the page reaches the device.
    [Collection("Engine")]
    public class PedalAndHandbrakePagesTests : EveryStandInDevicePlugged
    {
        public PedalAndHandbrakePagesTests(StartFixture fixture) : base(fixture)
        {
        }

        /// <summary>The line chart of the points the user moves, of the page's map of the given name.</summary>
        private static LineChart MapPoints(string map) =>
            Object.FindObjectsOfType<PedalMapDataHandler>().Single(m => m.name == map).GetComponentInChildren<GraphEditorComponentPoint>().GetComponent<LineChart>();

        private static (float, float)[] Points(System.Collections.Generic.List<LineEntry> entries) => entries.Select(e => (e.Position, e.Value)).ToArray();

        [Fact]
        public void APointOfTheBrakesMapMovedOnThePageReachesThePedalsResponseCurve()
        {
            Fixture.BootToMainScene();
            var standIn = Plugged.Devices.OfType<StandInPedals>().Single(d => d.GetType() == typeof(StandInPedals));
            Assert.True(DeviceFixture.RunUntil(() => GlobalDeviceManager.GetAllDevicesOfType<RenroTorPedal>().Contains(MediatorPedalsMaster.CurrentPedal), 5f));
            var pedals = MediatorPedalsMaster.CurrentPedal;
            var profile = PedalProfileManager.GetDefaultProfileForPedal(pedals);
            Assert.True(DeviceFixture.RunUntil(() => pedals.currentProfileGuid == profile.guid)); // the pedals run their default profile

            UIBus.PublishControlValue(UIIdentifier.PedalMenu, true); // the main menu opens the pedal page

            // the brake's map shows the brake map of the pedals' default profile, and the page has sent it to the pedals as their curve
            var points = MapPoints("PedalMap" + PedalPin.Brake);
            Assert.Equal(Points(profile.brakeMapData.GetLineEntries()), Points(points.data.DataSets[0].Entries));
            var brake = standIn.Pins[(int)PedalPin.Brake];
            Assert.True(DeviceFixture.RunUntil(() => brake.ResponseCurveActive, 3f));
            var brakeBefore = brake.ResponseCurve.ToArray();
            var throttleBefore = standIn.Pins[(int)PedalPin.Throttle].ResponseCurve.ToArray();

            // the user drags the map's second point to the bottom (the chart's wrapper sets it on the chart and tells the chart),
            // then lets it go
            points.data.DataSets[0].Entries[1].Value = 0f;
            points.OnConfigChanged();
            points.GetComponent<LineChartWrapper>().InteractionEndedActions.RunActionList();

            // the brake's new curve is on the pedals as the program holds it; the throttle's is as it was
            var programsBrake = pedals.AnalogSettings.AnalogPins[(int)PedalPin.Brake];
            Assert.True(DeviceFixture.RunUntil(() => !brake.ResponseCurve.SequenceEqual(brakeBefore) && brake.ResponseCurve.SequenceEqual(programsBrake.ResponseCurve), 3f));
            Assert.Equal(throttleBefore, standIn.Pins[(int)PedalPin.Throttle].ResponseCurve);
            Assert.Equal(0f, programsBrake.responseCurveUiData[1].Value);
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

            UIBus.PublishControlValue(UIIdentifier.HandbrakeMenu, true); // the main menu opens the handbrake page

            // the page shows the profile's map
            Assert.Equal(Points(profile.brakeMapData.GetLineEntries()), Points(MapPoints("HandbrakeMap").data.DataSets[0].Entries));
        }
    }
}
