/*
 * Describes the La Prima wheelbase as a variant of RenroTorWheelbaseForte. It overrides identity,
 * the LED strip count, a 12 Nm torque limit and the slew limits. Upgrade state comes from the
 * addr_max_motor_current setting, read through the base indexer and tested against 16000;
 * GetSlewRateMax and GetWheelbaseHardwareType both branch on that test. The class is not sealed,
 * and a subclass reuses all of this logic under its own identity.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32.SafeHandles;
using Race_Hub_Scripts.MelteNo.DataObjects;
using Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase;

namespace Race_Hub_Scripts.MelteNo.Devices.Wheelbase
{
    public class RenroTorWheelbaseLaPrima : RenroTorWheelbaseForte
    {
        private static string Name => "La Prima Wheelbase";
        private static string UiName => "La Prima";

        private static SimDeviceType SimDeviceType => DeviceIdentifier.DeviceType;

        private static SimDeviceClass SimDeviceClass => DeviceIdentifier.DeviceClass;

        public override int LedStripCount => 0;

        public override int LedStripLength => 0;

        public static HidPidVidHolder[] DeviceIds => new[]
        {
            new HidPidVidHolder(9267, 62211, (uint) 10000.0D, ushort.MinValue, UsbRevisionType.USB2_0, -1, Guid.Empty),
        };

        private static RenroTorDeviceIdentifier DeviceIdentifier { get; } = new RenroTorDeviceIdentifier(SimDeviceType.Wheelbase, SimDeviceClass.LaPrima, SimDeviceManufacturer.Calvelin);

        public override float MaxTorqueNm => 12.0f;
        protected override float MaxSlewRateNmS => 4000f;
        /// <summary>
        /// Not an override; only GetSlewRateMax reads it.
        /// </summary>
        protected float MaxSlewRateNmSUpgraded => 6700f;

        /// <summary>
        /// The Forte constructor takes the gamepad handles before the buffer size, and both
        /// constructors here default that buffer to 61 bytes.
        /// </summary>
        public RenroTorWheelbaseLaPrima(string USBPath, SafeFileHandle writeHandle, SafeFileHandle readHandle, Dictionary<int, SafeFileHandle> gamepadSafeFileHandles = null) : base(USBPath, writeHandle, readHandle, gamepadSafeFileHandles, 61)
        {
        }

        public RenroTorWheelbaseLaPrima(string USBPath, SafeFileHandle writeHandle, SafeFileHandle readHandle, Dictionary<int, SafeFileHandle> gamepadSafeFileHandles = null, uint bufferSize = 61) : base(USBPath, writeHandle, readHandle, gamepadSafeFileHandles, bufferSize)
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

        public override bool IsUpgraded()
        {
            // The threshold is inclusive. For example, 15999 gives 4000 Nm/s and LaPrima, while
            // 16000 gives 6700 Nm/s and LaPrimaPlus.
            return this[WheelbaseHardwareSettings.addr_max_motor_current] >= 16000;
        }

        public override float GetSlewRateMax()
        {
            if (!IsUpgraded())
                return MaxSlewRateNmS;

            return MaxSlewRateNmSUpgraded;
        }

        public override WheelbaseHardwareType GetWheelbaseHardwareType(bool originalType = false)
        {
            // With originalType true, the result is LaPrima even on an upgraded unit.
            if (!IsUpgraded() || originalType)
                return WheelbaseHardwareType.LaPrima;
            return WheelbaseHardwareType.LaPrimaPlus;
        }
    }
}
