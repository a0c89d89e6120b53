using System;
using Race_Hub_Scripts.MelteNo.DataObjects.FirmwareVersions;
using Race_Hub_Scripts.Services.SoftwareUpdate;
using Xunit;

namespace RaceHub.Tests.Devices
{
    // A device's firmware against the newest one: older is out of date, the same is official, newer is a beta.
    public class FirmwareVersionRulesTests
    {
        [Theory]
        [InlineData("1.10.0", UpdateState.OutDated)] // numbers, not text: 8 < 10
        [InlineData("1.8.3", UpdateState.Official)]
        [InlineData("1.8.2", UpdateState.Beta)]
        public void VersionAgainstTheNewestGivesItsUpdateState(string newest, UpdateState expected)
        {
            // One device at 1.8.3 compared with each newest version.
            var device = new VersionBasedFirmwareVersion(1, 8, 3);

            // The comparison both returns the state and stores it on the device.
            Assert.Equal(expected, device.CompareAndSetUpdateState(VersionBasedFirmwareVersion.FromOnlineString(newest)));
            Assert.Equal(expected, device.UpdateState);
        }

        [Fact]
        public void DebugBuildBitIsTakenOffTheBuildAndSortsAfterTheRelease()
        {
            // The high bit marks a debug build; without it 0x15 is build 21.
            var debug = new VersionBasedFirmwareVersion(2, 4, 0x80000015);
            var release = new VersionBasedFirmwareVersion(2, 4, 21);

            Assert.True(debug.IsDebugVersion);
            Assert.Equal(new Version(2, 4, 21), debug.Version);
            // A debug build sorts after the release with its numbers, yet against that release it
            // is official, not beta.
            Assert.True(debug.CompareTo(release) > 0);
            Assert.Equal(UpdateState.Official, debug.CompareAndSetUpdateState(release));
        }

        [Fact]
        public void DateOfTheFirmwareBuildMacroAgainstTheOnlineDate()
        {
            // the firmware's __DATE__ __TIME__, joined as C joins literals; __DATE__ pads a one-digit day with a space
            var device = DateBasedFirmwareVersion.FromSTMDateTimeMacro("Aug  5 202113:04:59");

            // "Aug  5 2021" and "13:04:59", read as UTC.
            Assert.Equal(new DateTime(2021, 8, 5, 13, 4, 59, DateTimeKind.Utc), device.Date);
            // The online file gives only a date: 25 Aug is newer, so out of date.
            Assert.Equal(UpdateState.OutDated, device.CompareAndSetUpdateState(DateBasedFirmwareVersion.FromOnlineFile("2021-08-25")));
            // A device built on the online day itself is beta, not official.
            Assert.Equal(UpdateState.Beta, device.CompareAndSetUpdateState(DateBasedFirmwareVersion.FromOnlineFile("2021-08-05")));
        }
    }
}
