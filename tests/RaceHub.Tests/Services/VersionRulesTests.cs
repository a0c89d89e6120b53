/*
 * Checks MelteNoupportedVersions placing a firmware version against a minimum and maximum. Below
 * the minimum is too old, both bounds count as supported, and above the maximum is too new.
 * Without any bounds, or for a date-based firmware version, the result is Unknown; a missing
 * maximum alone leaves no upper limit.
 */
using System;
using Race_Hub_Scripts.MelteNo.DataObjects.FirmwareVersions;
using Race_Hub_Scripts.Services.SoftwareUpdate;
using Xunit;

namespace RaceHub.Tests.Services
{
    public class VersionRulesTests
    {
        [Fact]
        public void SupportedVersions_PlaceAFirmwareBelowWithinOrAboveTheirRange()
        {
            var supported = new MelteNoupportedVersions(new Version(1, 9, 26), new Version(2, 0, 0));

            Assert.Equal(UpdateState.UnsupportedTooOld, supported.CompareWithFirmwareVersion(new Version(1, 9, 25)));
            // The minimum itself counts as supported, passed here as a VersionBasedFirmwareVersion
            // instead of a plain Version.
            Assert.Equal(UpdateState.Official, supported.CompareWithFirmwareVersion(new VersionBasedFirmwareVersion(new Version(1, 9, 26))));
            Assert.Equal(UpdateState.Official, supported.CompareWithFirmwareVersion(new Version(2, 0, 0)));
            Assert.Equal(UpdateState.UnsupportedTooNew, supported.CompareWithFirmwareVersion(new Version(2, 0, 1)));
        }

        [Fact]
        public void SupportedVersions_WithoutBoundsOrForADateVersion_AreUnknown()
        {
            Assert.Equal(UpdateState.Unknown, new MelteNoupportedVersions(null, null).CompareWithFirmwareVersion(new Version(1, 0)));
            // With only a minimum, 9.0 is still supported.
            Assert.Equal(UpdateState.Official, new MelteNoupportedVersions(new Version(1, 0), null).CompareWithFirmwareVersion(new Version(9, 0)));
            // A date-based firmware version cannot be placed against version bounds and gives
            // Unknown.
            Assert.Equal(UpdateState.Unknown, new MelteNoupportedVersions(new Version(1, 0), null).CompareWithFirmwareVersion(new DateBasedFirmwareVersion(new DateTime(2021, 8, 25))));
        }
    }
}
