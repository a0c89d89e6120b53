/*
 * Describes the La Prima Formula wheel through static descriptors handed out by its overridden
 * getters. Its HID and CAN constructors are forwarded unchanged to RenroTorSteeringWheel. It adds
 * no behaviour, so everything beyond these descriptors, including firmware behaviour flags, comes
 * from the base class.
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
	public class RenroTorSteeringWheelLaPrimaFormula : RenroTorSteeringWheel
	{
        private static string Name => "La Prima Formula Wheel";
        private static string UiName => "La Prima Formula";
        private static SimDeviceType SimDeviceType => DeviceIdentifier.DeviceType;
        private static SimDeviceClass SimDeviceClass => DeviceIdentifier.DeviceClass;
        /// <summary>
        /// Created once for the type. It shares SimDeviceClass.LaPrima with the La Prima button box
        /// and differs from it by the Formula wheel type and the hardware ID.
        /// </summary>
        private static RenroTorSteeringWheelIdentifier DeviceIdentifier { get; } = new RenroTorSteeringWheelIdentifier(
            SimDeviceType.SteeringWheel,
            SimDeviceClass.LaPrima,
            SimDeviceManufacturer.Calvelin,
            SimDeviceWheelType.Formula,
            false,
            RenroTorWheelHardwareId.LaPrima
        );
        
        /// <summary>
        /// Lists only the device type, and the one list object is returned to every caller.
        /// </summary>
        private static List<Enum> FirmwareIdentifiers { get; } = new List<Enum>()
        {
            SimDeviceType.SteeringWheel,
        };
        
        /// <summary>
        /// A single wired ID, built into a new array on each access.
        /// </summary>
        public static HidPidVidHolder[] DeviceIds => new[] {
            new HidPidVidHolder(9267, 61955), // USB / Wired
        };

		/// <summary>
		/// 64 is passed as the base constructor's fourth argument, and the gamepad handle map is
		/// optional.
		/// </summary>
		public RenroTorSteeringWheelLaPrimaFormula(string USBPath, SafeFileHandle writeHandle, SafeFileHandle readHandle, Dictionary<int, SafeFileHandle>? gamepadSafeFileHandles = null) : base(
			USBPath,
			writeHandle,
			readHandle,
			64,
            gamepadSafeFileHandles
        ) { }
        
        /// <summary>
        /// CAN path: the holder and communicator replace the file handles.
        /// </summary>
        public RenroTorSteeringWheelLaPrimaFormula(string usbPath, CanPidVidHolder pidVidHolder, DeviceUsbCommunicatorAsync deviceUsbCommunicatorCanHost) : base(usbPath, pidVidHolder, deviceUsbCommunicatorCanHost) {}

		public override SimDeviceType GetSupportedDeviceType() => SimDeviceType;
		public override string GetDeviceName() => Name;
        
		public override string GetDeviceUiName() => UiName;

        public override RenroTorDeviceIdentifier GetDeviceIdentifier() => DeviceIdentifier;
        
        public override List<Enum> GetFirmwareIdentifiers() => FirmwareIdentifiers;

        /// <summary>
        /// Returns the same object as GetDeviceIdentifier, typed as the steering-wheel identifier.
        /// </summary>
        public override RenroTorSteeringWheelIdentifier GetSteeringWheelIdentifier() => DeviceIdentifier;
	}
}
