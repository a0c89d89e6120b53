/*
 * Names Race Hub features: developer mode, LED, idle and static LED support, upgrades, showrooms
 * and device kinds, with None for no feature.
 */
namespace Race_Hub_Scripts.MelteNo.XML
{
    public enum RaceHubFeatureType
    {
        None,
        DevMode,
        DeviceLED,
        DeviceLEDIdleSupport,
        DeviceLEDStaticSupport,
        DeviceUpgradeSupport,
        DevicePedalsShowroom,
        DeviceSteeringWheelLEDRotaryLEDShowActiveIndex,
        DeviceWheelbaseXboxSupport,
        PedalAutocalibrationMode,
        DeviceWheelbase,
        DevicePedals,
        DeviceHandbrake,
        DeviceShifter,
        DeviceSteeringWheel,
    }
}
