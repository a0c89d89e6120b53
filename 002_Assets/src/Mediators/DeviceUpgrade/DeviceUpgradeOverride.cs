/*
 * Defines serializable records that pair a device class with a hardware enum value of type T.
 * Pedal and wheelbase variants add their own fields: brake variant, brake type, LED layout and ABS
 * and singles flags for pedals, and continuous and peak torque limits and output power for
 * wheelbases.
 */
using Race_Hub_Scripts.MelteNo;
using UnityEngine;

namespace Mediators.DeviceUpgrade
{
    [System.Serializable]
    public class DeviceUpgradeOverride<T>
    {
        public SimDeviceClass DeviceClass;
        public T deviceEnum;
    }

    [System.Serializable]
    public class PedalUpgradeOverride : DeviceUpgradeOverride<Race_Hub_Scripts.MelteNo.Devices.Pedals.RenroTorPedalHardwareId>
    {
        public Race_Hub_Scripts.Services.Analog.PedalBrakeVariant brakeVariant;
        public Race_Hub_Scripts.Services.Analog.PedalBrakeType brakeType;
        public Race_Hub_Scripts.Services.Analog.PedalLedLayoutType LedLayoutType;
        public bool absCapable;
        /// <summary>
        /// Defaults to false when a serialized instance has no stored value for this field.
        /// </summary>
        public bool isSingles = false;
    }

    [System.Serializable]
    public class WheelbaseUpgradeOverride : DeviceUpgradeOverride<WheelbaseHardwareType>
    {
        public int torquelimit_cont;
        public int torquelimit_peak;
        public int max_output_power;
    }
}
