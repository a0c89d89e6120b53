/*
 * Describes the sealed Invicta wheelbase model to RenroTorWheelbase. It declares a 61-byte buffer,
 * six LED strips of 26 LEDs grouped by side, a fixed torque constant and a 9400 Nm/s slew limit.
 * Nothing here reads hardware settings: IsUpgraded is always false and the hardware type is always
 * Invicta, so every value this class returns is fixed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Win32.SafeHandles;
using Race_Hub_Scripts.MelteNo.DataObjects;
using Mediators.LedRendering;
using Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase;

namespace Race_Hub_Scripts.MelteNo.Devices.Wheelbase
{
    public sealed class RenroTorWheelbaseInvicta : RenroTorWheelbase
    {
        private const uint BufferSize = 61;

        private const float TorqueConstant = 1.333f;

        private static string Name => "Invicta Wheelbase";
        private static string UiName => "Invicta";

        private static SimDeviceType SimDeviceType => DeviceIdentifier.DeviceType;

        private static SimDeviceClass SimDeviceClass => DeviceIdentifier.DeviceClass;

        /// <summary>
        /// There are six strips, and each strip index from 0 to 5 appears under exactly one side in
        /// LedStripIndexesPerSideDict.
        /// </summary>
        public override int LedStripCount => 6;

        public override int LedStripLength => 26;

        public static HidPidVidHolder[] DeviceIds => new[]
        {
            new HidPidVidHolder(9267, 62208, (uint) 10000.0D, ushort.MinValue, UsbRevisionType.USB2_0, -1, Guid.Empty),
        };

        private static RenroTorDeviceIdentifier DeviceIdentifier { get; } = new RenroTorDeviceIdentifier(SimDeviceType.Wheelbase, SimDeviceClass.Invicta, SimDeviceManufacturer.Calvelin);

        protected override float MaxSlewRateNmS => 9400f;

        /// <summary>
        /// Left holds strips 0 and 1, Top holds 2 and 3, and Right holds 4 and 5. Adding a strip
        /// means changing LedStripCount and this map together.
        /// </summary>
        public override ReadOnlyDictionary<WheelbaseLedStripSide, List<int>> LedStripIndexesPerSideDict { get; } =
            new ReadOnlyDictionary<WheelbaseLedStripSide, List<int>>(new Dictionary<WheelbaseLedStripSide, List<int>>
                { { WheelbaseLedStripSide.Left, new List<int>() { 0, 1 } }, { WheelbaseLedStripSide.Top, new List<int>() { 2, 3 } }, { WheelbaseLedStripSide.Right, new List<int>() { 4, 5 } }  });

        public RenroTorWheelbaseInvicta(string USBPath, SafeFileHandle writeHandle, SafeFileHandle readHandle, Dictionary<int, SafeFileHandle> gamepadSafeFileHandles = null) : base(USBPath, writeHandle, readHandle, BufferSize, gamepadSafeFileHandles)
        {
        }

        /// <summary>
        /// Holds only the device type, with no device class entry.
        /// </summary>
        private static List<Enum> FirmwareIdentifiers { get; } = new List<Enum>
        {
            SimDeviceType.Wheelbase,
        };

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

        public override List<Enum> GetFirmwareIdentifiers()
        {
            return FirmwareIdentifiers;
        }

        public override SimDeviceType GetSupportedDeviceType()
        {
            return SimDeviceType;
        }

        /// <summary>
        /// Stays at 1.333 whatever the hardware settings hold.
        /// </summary>
        public override float GetTorqueConstant()
        {
            return TorqueConstant;
        }

        public override uint GetBufferSize()
        {
            return BufferSize;
        }

        /// <summary>
        /// Always false, so any code that branches on upgrades treats this model as stock.
        /// </summary>
        public override bool IsUpgraded()
        {
            return false;
        }

        public override WheelbaseHardwareType GetWheelbaseHardwareType(bool originalType = false)
        {
            // originalType is ignored; both kinds of call return Invicta.
            return WheelbaseHardwareType.Invicta;
        }
    }
}
