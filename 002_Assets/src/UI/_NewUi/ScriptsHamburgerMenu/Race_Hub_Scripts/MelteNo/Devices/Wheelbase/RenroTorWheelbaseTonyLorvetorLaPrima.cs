/*
 * Reuses the La Prima wheelbase except for its identity. It has its own names, device id entry, a
 * DeviceIdentifier with the same LaPrima class but a different manufacturer value, and its own
 * pair of hardware types. Upgrade detection, the slew limits and the torque limit all come from
 * RenroTorWheelbaseLaPrima.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32.SafeHandles;
using Race_Hub_Scripts.MelteNo.DataObjects;

namespace Race_Hub_Scripts.MelteNo.Devices.Wheelbase
{
    public sealed class RenroTorWheelbaseTonyLorvetorLaPrima : RenroTorWheelbaseLaPrima
    {
        private static string Name => "Tony Lorvetor Wheelbase";
        private static string UiName => "Tony Lorvetor";

        private static SimDeviceType SimDeviceType => DeviceIdentifier.DeviceType;

        private static SimDeviceClass SimDeviceClass => DeviceIdentifier.DeviceClass;

        public static HidPidVidHolder[] DeviceIds => new[]
        {
            new HidPidVidHolder(9267, 62214, (uint) 10000.0D, ushort.MinValue, UsbRevisionType.USB2_0, -1, Guid.Empty),
        };

        /// <summary>
        /// Private static members are bound in the class that declares them, so the getters below
        /// must be overridden here; without them, the inherited methods would return the La Prima
        /// name and identifier.
        /// </summary>
        private static RenroTorDeviceIdentifier DeviceIdentifier { get; } = new RenroTorDeviceIdentifier(SimDeviceType.Wheelbase, SimDeviceClass.LaPrima, SimDeviceManufacturer.TonyLorvetor);

        /// <summary>
        /// Either La Prima constructor gives the same 61-byte buffer.
        /// </summary>
        public RenroTorWheelbaseTonyLorvetorLaPrima(string USBPath, SafeFileHandle writeHandle, SafeFileHandle readHandle, Dictionary<int, SafeFileHandle> gamepadSafeFileHandles = null) : base(USBPath, writeHandle, readHandle, gamepadSafeFileHandles)
        {
        }

        public override string GetDeviceName()
        {
            return Name;
        }

        public override string GetDeviceUiName()
        {
            return UiName;
        }

        public override RenroTorDeviceIdentifier GetDeviceIdentifier()
        {
            return DeviceIdentifier;
        }

        public override SimDeviceType GetSupportedDeviceType()
        {
            return SimDeviceType;
        }
        
        public override WheelbaseHardwareType GetWheelbaseHardwareType(bool originalType = false)
        {
            // Uses the same inclusive 16000 upgrade threshold as La Prima.
            if (!IsUpgraded() || originalType)
                return WheelbaseHardwareType.TonyLorvetor;
            
            return WheelbaseHardwareType.TonyLorvetorPlus;
        }
    }
}
