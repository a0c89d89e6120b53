/*
 * Tests for device rules that need no device plugged in. They check that wheel identifiers compare
 * by hardware id and that each USB vendor/product id leads to exactly one device or bootloader
 * class in `GlobalDeviceManager`'s id tables. They also check that a wheelbase profile becomes
 * dirty only when a setting actually changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Race_Hub_Scripts.MelteNo;
using Race_Hub_Scripts.MelteNo.DataObjects;
using Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase;
using Race_Hub_Scripts.MelteNo.Devices.SteeringWheel;
using Race_Hub_Scripts.MelteNo.Manager;
using Xunit;

namespace RaceHub.Tests.Devices
{
    public class DeviceRulesTests
    {
        /// <summary>
        /// The two identifiers differ only in hardware id. They must be unequal, and an identical
        /// rebuild must be equal.
        /// </summary>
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
            // A base `RenroTorDeviceIdentifier` with the same type, class and manufacturer must
            // not equal the wheel identifier.
            Assert.NotEqual<RenroTorDeviceIdentifier>(forteGt,
                new RenroTorDeviceIdentifier(SimDeviceType.SteeringWheel, SimDeviceClass.Forte, SimDeviceManufacturer.Calvelin));
        }

        /// <summary>The device classes, and the bootloader classes, with the USB ids GlobalDeviceManager read from them.</summary>
        private static IEnumerable<(int vid, int pid, Type type)> UsbIds() =>
            GlobalDeviceManager.RenroTorDeviceIdsDict.SelectMany(p => p.Value.deviceIds.Select(id => (id.Vid, id.Pid, p.Key)))
                .Concat(GlobalDeviceManager.BootloaderDeviceIdsDict.SelectMany(p => p.Value.BootloaderIds.Select(id => (id.Vid, id.Pid, p.Key))));

        /// <summary>
        /// Each row's ids must lead to one class, found by name. `Distinct().Single()` fails on no
        /// match and on a clash.
        /// </summary>
        [Theory]
        [InlineData(0x2433, 0xF207, "RenroTorSteeringWheelForteGT")]
        [InlineData(0x2433, 0xF301, "RenroTorWheelbaseForte")]
        [InlineData(0x243B, 0xF101, "RenroTorPedalForte")]
        [InlineData(0x2433, 0xB200, "RenroTorBootloaderSteeringWheel")]
        [InlineData(0x2433, 0xB100, "RenroTorBootloaderPedal")]
        public void UsbIdsNameTheirDeviceClass(int vid, int pid, string deviceClass)
        {
            Assert.Equal(deviceClass, UsbIds().Where(x => x.vid == vid && x.pid == pid).Select(x => x.type.Name).Distinct().Single());
        }

        /// <summary>
        /// Pairs are grouped by vid and pid. Any group with more than one distinct class is
        /// reported as its key.
        /// </summary>
        [Fact]
        public void NoTwoDeviceClassesShareUsbIds()
        {
            // the USB check makes the first class whose ids match: two would make either
            Assert.Empty(UsbIds().GroupBy(x => (x.vid, x.pid)).Where(g => g.Select(x => x.type).Distinct().Count() > 1).Select(g => g.Key));
        }

        /// <summary>
        /// A new profile has 3 as its constructor argument and starts clean, with max angle 0.
        /// </summary>
        [Fact]
        public void WheelbaseProfileStartsCleanAndTurnsDirtyOnlyOnChange()
        {
            var profile = new WheelbaseProfile(3);

            Assert.False(profile.Dirty);
            Assert.Equal(0, profile.Settings[WheelbaseProfileSettings.addr_max_angle]);
            // Writing the value already stored returns false and leaves the profile clean.
            Assert.False(profile.SetSetting(WheelbaseProfileSettings.addr_max_angle, 0));
            Assert.False(profile.Dirty);
            // A real change returns true and marks the profile dirty. It also makes it unequal to
            // a new profile, which still has 0.
            Assert.True(profile.SetSetting(WheelbaseProfileSettings.addr_max_angle, 900));
            Assert.True(profile.Dirty);
            Assert.False(profile.SettingsAreEqual(new WheelbaseProfile(3)));
        }
    }
}
