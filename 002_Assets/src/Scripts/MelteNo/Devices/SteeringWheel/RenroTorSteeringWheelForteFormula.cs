/*
 * Describes the Forte Formula wheel through static descriptors that the overridden getters return.
 * Both construction paths, HID handles or a CAN host communicator, are forwarded straight to
 * RenroTorSteeringWheel without adding behaviour. It derives directly from RenroTorSteeringWheel,
 * so it gets none of the firmware behaviour flags set by the H503 or H523 bases.
 */
using Microsoft.Win32.SafeHandles;
using Race_Hub_Scripts.Services.DeviceCommunication;
using Race_Hub_Scripts.MelteNo.DataObjects;
using Race_Hub_Scripts.MelteNo.Devices.Wheel;
using Race_Hub_Scripts.MelteNo.Enums;
using System;
using System.Collections.Generic;

namespace Race_Hub_Scripts.MelteNo.Devices.SteeringWheel
{
	public class RenroTorSteeringWheelForteFormula : RenroTorSteeringWheel
	{
		private static string Name => "Forte Formula Wheel";
		private static string UiName => "Forte Formula";
        private static SimDeviceType SimDeviceType => DeviceIdentifier.DeviceType;
        private static SimDeviceClass SimDeviceClass => DeviceIdentifier.DeviceClass;
        /// <summary>
        /// One instance for the type, read by SimDeviceType and SimDeviceClass and returned by both
        /// identifier getters. The Formula wheel type, the false fifth argument and the Forte
        /// hardware ID separate it from the Forte Formula Pro identifier, which shares
        /// SimDeviceClass.Forte.
        /// </summary>
        private static RenroTorSteeringWheelIdentifier DeviceIdentifier { get; } = new RenroTorSteeringWheelIdentifier(
            SimDeviceType.SteeringWheel,
            SimDeviceClass.Forte,
            SimDeviceManufacturer.Calvelin,
            SimDeviceWheelType.Formula,
            false,
            RenroTorWheelHardwareId.Forte
        );

        /// <summary>
        /// Holds only the device type, with no class or hardware platform entry. Every instance and
        /// caller share this one list object.
        /// </summary>
        private static List<Enum> FirmwareIdentifiers { get; } = new List<Enum>()
        {
            SimDeviceType.SteeringWheel,
        };
        
        /// <summary>
        /// Builds a fresh array on each access. One entry is commented as wired and the other as
        /// wireless, so either ID maps to this class.
        /// </summary>
        public static HidPidVidHolder[] DeviceIds => new[] {
            new HidPidVidHolder(9267, 61953), // USB / Wired
            new HidPidVidHolder(9267, 61952) // Wireless
        };

		/// <summary>
		/// The fixed 64 is forwarded as the base constructor's fourth argument, and the gamepad
		/// handles default to null.
		/// </summary>
		public RenroTorSteeringWheelForteFormula(string USBPath, SafeFileHandle writeHandle, SafeFileHandle readHandle, Dictionary<int, SafeFileHandle>? gamepadSafeFileHandles = null) : base(
			USBPath,
            writeHandle,
			readHandle,
			64,
            gamepadSafeFileHandles
        ) { }
        /// <summary>
        /// CAN path: the holder and communicator take the place of the read and write handles.
        /// </summary>
        public RenroTorSteeringWheelForteFormula(string usbPath, CanPidVidHolder pidVidHolder, DeviceUsbCommunicatorAsync deviceUsbCommunicatorCanHost) : base(usbPath, pidVidHolder, deviceUsbCommunicatorCanHost) {}

		public override SimDeviceType GetSupportedDeviceType() => SimDeviceType;
		public override string GetDeviceName() => Name;
        
        public override string GetDeviceUiName() => UiName;

        public override RenroTorDeviceIdentifier GetDeviceIdentifier() => DeviceIdentifier;

        public override List<Enum> GetFirmwareIdentifiers() => FirmwareIdentifiers;
        
        public override RenroTorSteeringWheelIdentifier GetSteeringWheelIdentifier() => DeviceIdentifier;
	}
}
