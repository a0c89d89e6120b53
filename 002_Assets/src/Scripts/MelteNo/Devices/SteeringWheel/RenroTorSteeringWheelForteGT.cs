/*
 * Describes the Forte button box, a GT-type wheel, through static descriptors returned by its
 * overridden getters. Its HID and CAN constructors are forwarded to RenroTorSteeringWheel
 * unchanged. It shares SimDeviceClass.Forte with the two Forte Formula classes, so only the wheel
 * type, hardware ID and DeviceIds set it apart from them.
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
	public class RenroTorSteeringWheelForteGT : RenroTorSteeringWheel
	{
        private static string Name => "Forte Steering Wheel Button Box";
        private static string UiName => "Forte Button Box";
        private static SimDeviceType SimDeviceType => DeviceIdentifier.DeviceType;
        private static SimDeviceClass SimDeviceClass => DeviceIdentifier.DeviceClass;
        /// <summary>
        /// Created once and shared by every instance. The GT wheel type and the ForteGt hardware ID
        /// are what distinguish it from the Forte Formula identifier.
        /// </summary>
        private static RenroTorSteeringWheelIdentifier DeviceIdentifier { get; } = new RenroTorSteeringWheelIdentifier(
            SimDeviceType.SteeringWheel,
            SimDeviceClass.Forte,
            SimDeviceManufacturer.Calvelin,
            SimDeviceWheelType.GT,
            false,
            RenroTorWheelHardwareId.ForteGt
        );
        
        /// <summary>
        /// Lists only the device type, and the same list object is returned to every caller.
        /// </summary>
        private static List<Enum> FirmwareIdentifiers { get; } = new List<Enum>()
        {
            SimDeviceType.SteeringWheel,
        };
        
        /// <summary>
        /// Holds one ID only, so no wireless entry maps to this class. A new array is built on each
        /// access.
        /// </summary>
        public static HidPidVidHolder[] DeviceIds => new[] {
            new HidPidVidHolder(9267, 61959), // USB / Wired
        };

		/// <summary>
		/// Forwards 64 as the base constructor's fourth argument.
		/// </summary>
		public RenroTorSteeringWheelForteGT(string USBPath, SafeFileHandle writeHandle, SafeFileHandle readHandle, Dictionary<int, SafeFileHandle>? gamepadSafeFileHandles = null) : base(
			USBPath,
			writeHandle,
			readHandle,
			64,
            gamepadSafeFileHandles
        ) { }
        
        /// <summary>
        /// CAN path: the communicator replaces the read and write handles, and no buffer size is
        /// given.
        /// </summary>
        public RenroTorSteeringWheelForteGT(string usbPath, CanPidVidHolder pidVidHolder, DeviceUsbCommunicatorAsync deviceUsbCommunicatorCanHost) : base(usbPath, pidVidHolder, deviceUsbCommunicatorCanHost) {}

		public override SimDeviceType GetSupportedDeviceType() => SimDeviceType;
		public override string GetDeviceName() => Name;
        
		public override string GetDeviceUiName() => UiName;

        public override RenroTorDeviceIdentifier GetDeviceIdentifier() => DeviceIdentifier;
        
        public override List<Enum> GetFirmwareIdentifiers() => FirmwareIdentifiers;
        
        public override RenroTorSteeringWheelIdentifier GetSteeringWheelIdentifier() => DeviceIdentifier;

    }
}
