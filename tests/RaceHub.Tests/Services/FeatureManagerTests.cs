/*
 * Builds a small scene of feature services and checks that the wheelbase feature, and a UI control
 * tied to it, turn on when a mediator reports the fixture's wheelbase as added and off when it
 * reports it removed. The handler gets a map from device type to feature; a frame after each
 * device event lets the scene react before the settings are read through
 * FeatureManagementService's static GetSetting. The LED feature follows whether the wheelbase has
 * LEDs.
 */
using System.Collections.Generic;
using System.Linq;
using Race_Hub_Scripts.Events;
using Race_Hub_Scripts.MelteNo;
using Race_Hub_Scripts.MelteNo.Manager;
using Race_Hub_Scripts.MelteNo.XML;
using RaceHub.Tests.Devices;
using ServicesAndManagers;
using ServicesAndManagers.FeatureManagement;
using ServicesAndManagers.FeatureManagement.DataObjects;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace RaceHub.Tests.Services
{
    [Collection("Engine")]
    public class FeatureManagerTests : IClassFixture<DeviceFixture>
    {
        [Fact]
        public void TheWheelbaseFeaturesAreSetWhenItsMediatorTakesTheConnectedWheelbaseAndClearedWhenItLetsGo()
        {
            // Single throws unless the fixture registered exactly one wheelbase.
            var wheelbase = GlobalDeviceManager.GetAllDevicesOfType<RenroTorWheelbase>().Single();
            // the scene's feature managers, as it holds them: wheelbases switch the wheelbase feature
            var scene = new GameObject("Features");
            // Components added to an inactive GameObject are not started by Unity until it is
            // activated, so their private fields can be set first.
            scene.SetActive(false);
            scene.AddComponent<ThreadService>();
            var features = scene.AddComponent<FeatureManagementService>();
            var deviceAdded = new FeatureManagerDeviceAdded();
            // Only one pair is mapped: the wheelbase device type switches the wheelbase feature.
            EngineHost.SetField(deviceAdded, "featureTypePair", new List<SerializableKeyValuePair<FeatureManagerDeviceData, SimDeviceType>>
            {
                new() { Key = new FeatureManagerDeviceData { device = RaceHubFeatureType.DeviceWheelbase }, Value = SimDeviceType.Wheelbase },
            });
            EngineHost.SetField(scene.AddComponent<FeatureManagerHandler>(), "featureManagerDeviceAdded", deviceAdded);
            // Registers this service as the instance the static setting reads use.
            RaceHub.Tests.UI.SceneObjects.SetInstance(features);
            // Activating runs the components' start-up with the fields already in place; their
            // Start comes at the next frame.
            scene.SetActive(true);
            // a control of the UI that shows while a wheelbase is there
            var control = new ControlFeatureInfoHandler();
            // The control is tied only to the wheelbase feature, so its enabled state follows that
            // one setting.
            control.SetInfos(new List<ControlFeatureInfo> { new ControlFeatureInfo(RaceHubFeatureType.DeviceWheelbase) });
            try
            {
                EngineHost.Frame(); // Start: the device features off until a device comes
                Assert.False(FeatureManagementService.GetSetting(RaceHubFeatureType.DeviceWheelbase));

                GlobalDeviceManager.OnMediatorDeviceChangedEvent(wheelbase, DeviceChangedEventType.Added); // as WheelbaseDataMediator does
                // The handler reacts only during a frame, so the settings are read after this.
                EngineHost.Frame();

                Assert.True(FeatureManagementService.GetSetting(RaceHubFeatureType.DeviceWheelbase));
                // The LED feature is not in the handler's map, yet it is expected to follow
                // whether the wheelbase reports LEDs.
                Assert.Equal(wheelbase.HasLeds(), FeatureManagementService.GetSetting(RaceHubFeatureType.DeviceLED));
                Assert.True(control.GetFeatureEnabledState());

                GlobalDeviceManager.OnMediatorDeviceChangedEvent(wheelbase, DeviceChangedEventType.Removed);
                EngineHost.Frame();

                Assert.False(FeatureManagementService.GetSetting(RaceHubFeatureType.DeviceWheelbase));
                Assert.False(control.GetFeatureEnabledState());
            }
            finally
            {
                // In finally, so a failed assertion does not leave the scene and its registered
                // service behind for other tests of the collection.
                Object.DestroyImmediate(scene);
            }
        }
    }
}
