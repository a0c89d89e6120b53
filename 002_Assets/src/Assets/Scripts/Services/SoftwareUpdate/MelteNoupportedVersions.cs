/*
 * Classifies a firmware version against optional inclusive bounds, and the interface overload
 * unwraps only the exact version-based type before delegating to the Version comparison.
 */
using System;
using Race_Hub_Scripts.MelteNo;
using Race_Hub_Scripts.MelteNo.DataObjects.FirmwareVersions;

namespace Race_Hub_Scripts.Services.SoftwareUpdate {

public class MelteNoupportedVersions {
    public Version lowest;
    public Version highest;

    public MelteNoupportedVersions() {
    }

    public MelteNoupportedVersions( Version lowest, Version highest ) {
        this.lowest  = lowest;
        this.highest = highest;
    }

    public UpdateState CompareWithFirmwareVersion( IFirmwareVersion version ) {
        // The type check is exact, so subclasses and other implementations return Unknown.
        if ( version.GetType() == typeof( VersionBasedFirmwareVersion ) ) {
            return CompareWithFirmwareVersion( ( ( VersionBasedFirmwareVersion ) version ).Version );
        }

        return UpdateState.Unknown;
    }

    public UpdateState CompareWithFirmwareVersion( Version version ) {
        // A null bound leaves that side open: with only lowest 1.2 set, 1.1 is too old and 9.0 is
        // Official.
        if ( lowest == null && highest == null ) {
            return UpdateState.Unknown;
        }

        // Both bounds are inclusive, so a version equal to a bound compares as 0 and passes.
        if ( lowest != null && version.CompareTo( lowest ) < 0 ) {
            return UpdateState.UnsupportedTooOld;
        }
        if ( highest != null && version.CompareTo( highest ) > 0 ) {
            return UpdateState.UnsupportedTooNew;
        }

        return UpdateState.Official;
    }
}

}
