using Race_Hub_Scripts.MelteNo;
using Race_Hub_Scripts.MelteNo.DataObjects;
using Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase;
using Race_Hub_Scripts.MelteNo.Devices.SteeringWheel;
using Xunit;

namespace RaceHub.Tests.Devices
{
    public class DeviceRulesTests
    {
        [Fact]
        public void WheelIdentifiersDifferByHardwareId()
        {
            var forteGt = new RenroTorSteeringWheelIdentifier(SimDeviceType.SteeringWheel, SimDeviceClass.Forte,
                SimDeviceManufacturer.Calvelin, SimDeviceWheelType.GT, false, RenroTorWheelHardwareId.ForteGt);
            var forte = new RenroTorSteeringWheelIdentifier(SimDeviceType.SteeringWheel, SimDeviceClass.Forte,
                SimDeviceManufacturer.Calvelin, SimDeviceWheelType.GT, false, RenroTorWheelHardwareId.Forte);

            Assert.NotEqual(forteGt, forte);
            Assert.Equal(forteGt, new RenroTorSteeringWheelIdentifier(SimDeviceType.SteeringWheel, SimDeviceClass.Forte,
                SimDeviceManufacturer.Calvelin, SimDeviceWheelType.GT, false, RenroTorWheelHardwareId.ForteGt));
            Assert.NotEqual<RenroTorDeviceIdentifier>(forteGt,
                new RenroTorDeviceIdentifier(SimDeviceType.SteeringWheel, SimDeviceClass.Forte, SimDeviceManufacturer.Calvelin));
        }

        [Fact]
        public void WheelbaseProfileStartsCleanAndTurnsDirtyOnlyOnChange()
        {
            var profile = new WheelbaseProfile(3);

            Assert.False(profile.Dirty);
            Assert.Equal(0, profile.Settings[WheelbaseProfileSettings.addr_max_angle]);
            Assert.False(profile.SetSetting(WheelbaseProfileSettings.addr_max_angle, 0));
            Assert.False(profile.Dirty);
            Assert.True(profile.SetSetting(WheelbaseProfileSettings.addr_max_angle, 900));
            Assert.True(profile.Dirty);
            Assert.False(profile.SettingsAreEqual(new WheelbaseProfile(3)));
        }
    }
}
