/*
 * Defines the load cell handbrake model: fixed name strings, a static identifier with the
 * handbrake type and Forte class, the single HID ID entry used to match it, and the firmware
 * identifiers passed to the base's update checks. Both constructors hand off to the handbrake
 * base, and the HID one fixes the buffer size at 64.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32.SafeHandles;
using Race_Hub_Scripts.Services.DeviceCommunication;
using Race_Hub_Scripts.MelteNo.DataObjects;

namespace Race_Hub_Scripts.MelteNo.Devices.Handbrake
{
    public class RenroTorHandBrakeForte : RenroTorHandbrake
    {
        private static string Name => "Load Cell Handbrake";
        private static string UiName => "Forte";
        /// <summary>
        /// Type and class are read from DeviceIdentifier on each get, so they always match it.
        /// </summary>
        private static SimDeviceType SimDeviceType => DeviceIdentifier.DeviceType;

        private static SimDeviceClass SimDeviceClass => DeviceIdentifier.DeviceClass;
        
        private static RenroTorDeviceIdentifier DeviceIdentifier { get; } = new RenroTorDeviceIdentifier(SimDeviceType.Handbrake, SimDeviceClass.Forte, SimDeviceManufacturer.Calvelin);
       
        /// <summary>
        /// Each access builds a new one-entry array.
        /// </summary>
        public static HidPidVidHolder[] DeviceIds => new HidPidVidHolder[1]
        {
            new HidPidVidHolder(9267, 62721, 5000u, 2, UsbRevisionType.USB2_0, -1, default)
        };
        
        /// <summary>
        /// CheckFirmwareVersionState in the base passes this list, holding both the gear shifter
        /// and handbrake types, to the online version checks.
        /// </summary>
        private static List<Enum> FirmwareIdentifiers { get; } = new List<Enum>
        {
            SimDeviceType.GearShifter,
            SimDeviceType.Handbrake,
        };

        public RenroTorHandBrakeForte(string USBPath, SafeFileHandle writeHandle, SafeFileHandle readHandle, Dictionary<int, SafeFileHandle> gamepadCollectionHandles = null) : base(USBPath, writeHandle, readHandle, 64u, gamepadCollectionHandles)
        {
        }

        public RenroTorHandBrakeForte(string usbPath, CanPidVidHolder pidVidHolder, DeviceUsbCommunicatorAsync deviceUsbCommunicatorCanHost) : base(usbPath, pidVidHolder, deviceUsbCommunicatorCanHost)
        {

        }

        public override SimDeviceType GetSupportedDeviceType() => SimDeviceType;
        public override string GetDeviceName() => Name;

        public override RenroTorDeviceIdentifier GetDeviceIdentifier() => DeviceIdentifier;
        
        public override List<Enum> GetFirmwareIdentifiers() => FirmwareIdentifiers;

        public override string GetDeviceUiName() => UiName;
    }
}
