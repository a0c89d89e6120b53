/*
 * Describes the Forte Formula Pro wheel as a variant of RenroTorSteeringWheelInvictaFormula. It
 * keeps all inherited display behaviour and only replaces the static descriptors that the
 * overridden getters return. Constructors are not inherited and only a HID constructor is
 * declared, so this wheel cannot be built through the CAN host path.
 */
using Microsoft.Win32.SafeHandles;
using Race_Hub_Scripts.MelteNo.DataObjects;
using Race_Hub_Scripts.MelteNo.Enums;
using System;
using System.Collections.Generic;

namespace Race_Hub_Scripts.MelteNo.Devices.SteeringWheel
{
	public class RenroTorSteeringWheelForteFormulaDisplay : RenroTorSteeringWheelInvictaFormula
    {
        private static string Name => "Forte Formula Pro Wheel";
        private static string UiName => "Forte Formula Pro";
        private static SimDeviceType SimDeviceType => DeviceIdentifier.DeviceType;
        private static SimDeviceClass SimDeviceClass => DeviceIdentifier.DeviceClass;
        /// <summary>
        /// Uses the same class and wheel type as the plain Forte Formula wheel. The true fifth
        /// argument and the ForteDisplay hardware ID tell the two apart.
        /// </summary>
        private static RenroTorSteeringWheelIdentifier DeviceIdentifier { get; } = new RenroTorSteeringWheelIdentifier(
            SimDeviceType.SteeringWheel,
            SimDeviceClass.Forte,
            SimDeviceManufacturer.Calvelin,
            SimDeviceWheelType.Formula,
            true,
            RenroTorWheelHardwareId.ForteDisplay
        );
        
        /// <summary>
        /// Has the same entries as the Invicta list, so the class listed is SimDeviceClass.Invicta,
        /// not Forte.
        /// </summary>
        private static List<Enum> FirmwareIdentifiers { get; } = new List<Enum>()
        {
            SimDeviceType.SteeringWheel,
            SimDeviceType.Display,
            SimDeviceClass.Invicta,
        };
        
        /// <summary>
        /// Both entries carry the same two values and differ only by usbNum 1. This static array
        /// hides the base class's DeviceIds rather than overriding it, so the result depends on
        /// which type the caller names.
        /// </summary>
        public static HidPidVidHolder[] DeviceIds => new [] {
            new HidPidVidHolder(9267, 62466), // USB / Wired
            new HidPidVidHolder(9267, 62466, usbNum: 1) // USB / Wireless
        };
        
        /// <summary>
        /// Passes no buffer size, because RenroTorSteeringWheelInvictaFormula's constructor
        /// supplies 64 itself.
        /// </summary>
        public RenroTorSteeringWheelForteFormulaDisplay(string USBPath, SafeFileHandle writeHandle, SafeFileHandle readHandle, Dictionary<int, SafeFileHandle>? gamepadSafeFileHandles = null) : base(
	        USBPath,
            writeHandle,
	        readHandle,
            gamepadSafeFileHandles
        ) { }

        public override SimDeviceType GetSupportedDeviceType() => SimDeviceType;
        public override string GetDeviceName() => Name;
        public override string GetDeviceUiName() => UiName;

        public override RenroTorDeviceIdentifier GetDeviceIdentifier() => DeviceIdentifier;

        public override List<Enum> GetFirmwareIdentifiers() => FirmwareIdentifiers;
        
        public override RenroTorSteeringWheelIdentifier GetSteeringWheelIdentifier() => DeviceIdentifier;
        
    }
}
