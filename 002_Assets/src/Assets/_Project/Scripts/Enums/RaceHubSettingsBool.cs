/*
 * Keys for boolean settings; the implicit values run from 0 to 15 in the order listed.
 */
using UnityEngine;

public enum RaceHubSettingsBool{
    WheelbaseAutoEnableHighTorque,
    DeviceLedIdleMode,
    HideWhenMinimized,
    StartWithWindows,
    StartMinimized,
    /// <summary>
    /// Kept in place, because removing it would shift every later key down by one, e.g.
    /// DeviceLedIdleModeUseRotational from 6 to 5.
    /// </summary>
    ResolutionUp,//Deprecated
    DeviceLedIdleModeUseRotational,
    WheelRevLightSmoothMode,
    PhotosensitivityWarningAccepted,
    PhotosensitivityWarningDontShowAgain,
    LowSpecRenderingMode,
    DisableOptimizations,
    DisableLEDCommunication,
    iRacing360Hz,
    DownloadPresetsAfterUpgradePressed,
    VoucherDontShowAgain,
    /// <summary>
    /// Pinned at 999, so keys appended above it leave its value unchanged.
    /// </summary>
    TestDontShowDialogBool = 999,
}
