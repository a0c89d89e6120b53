/*
 * Describes the Invicta Formula wheel, a display wheel built on RenroTorSteeringWheelWithDisplay,
 * through static descriptors returned by its overridden getters.
 * RenroTorSteeringWheelForteFormulaDisplay overrides these getters again and chains through this
 * class's only constructor, which is HID-only.
 */
using Microsoft.Win32.SafeHandles;
using Race_Hub_Scripts.MelteNo.DataObjects;
using Race_Hub_Scripts.MelteNo.Enums;
using System;
using System.Collections.Generic;

namespace Race_Hub_Scripts.MelteNo.Devices.SteeringWheel
{
	public class RenroTorSteeringWheelInvictaFormula : RenroTorSteeringWheelWithDisplay
	{
		private static string Name => "Invicta Formula Wheel";
		private static string UiName => "Invicta Formula";
		private static SimDeviceType SimDeviceType => DeviceIdentifier.DeviceType;
		private static SimDeviceClass SimDeviceClass => DeviceIdentifier.DeviceClass;
		/// <summary>
		/// Shared across instances. The true fifth argument appears here and in the Forte Formula
		/// Pro identifier, while the other wheels pass false.
		/// </summary>
		private static RenroTorSteeringWheelIdentifier DeviceIdentifier { get; } = new RenroTorSteeringWheelIdentifier(
			SimDeviceType.SteeringWheel,
			SimDeviceClass.Invicta,
			SimDeviceManufacturer.Calvelin,
			SimDeviceWheelType.Formula,
			true,
			RenroTorWheelHardwareId.Invicta
		);
        
		/// <summary>
		/// Lists both the steering wheel and display device types, plus the Invicta class.
		/// </summary>
		private static List<Enum> FirmwareIdentifiers { get; } = new List<Enum>()
		{
			SimDeviceType.SteeringWheel,
			SimDeviceType.Display,
			SimDeviceClass.Invicta,
		};
        
        /// <summary>
        /// Both entries share the same two values, and usbNum 1 marks the one commented as
        /// wireless. A new array is built on each access.
        /// </summary>
        public static HidPidVidHolder[] DeviceIds => new[] {
            new HidPidVidHolder(9267, 62464), // USB / Wired
            new HidPidVidHolder(9267, 62464, usbNum: 1) // USB / Wireless
        };

		/// <summary>
		/// Supplies 64 to the base itself, so subclasses that chain here need not pass a buffer
		/// size.
		/// </summary>
		public RenroTorSteeringWheelInvictaFormula(string USBPath, SafeFileHandle writeHandle, SafeFileHandle readHandle, Dictionary<int, SafeFileHandle>? gamepadSafeFileHandles = null) : base(USBPath, writeHandle, readHandle, 64, gamepadSafeFileHandles) { }
        
		public override SimDeviceType GetSupportedDeviceType() => SimDeviceType;
		public override string GetDeviceName() => Name;
        public override string GetDeviceUiName() => UiName;

        public override RenroTorDeviceIdentifier GetDeviceIdentifier() => DeviceIdentifier;

        public override List<Enum> GetFirmwareIdentifiers() => FirmwareIdentifiers;
       
        public override RenroTorSteeringWheelIdentifier GetSteeringWheelIdentifier() => DeviceIdentifier;
    }
}
