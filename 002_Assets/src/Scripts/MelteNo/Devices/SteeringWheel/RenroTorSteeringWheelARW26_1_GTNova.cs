/*
 * Describes the GT Nova wheel through a set of static descriptors: names, one shared identifier, a
 * firmware identifier list and the HID IDs it is matched by. The overridden getters hand these
 * out, while the two constructors only forward to RenroTorSteeringWheelH523. Because it derives
 * from the H523 base, it also inherits that base's firmware behaviour flags, including
 * ButtonCount128.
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
    public class RenroTorSteeringWheelARW26_1_GTNova : RenroTorSteeringWheelH523
    {
        private static string Name => "GT Nova Wheel";
        private static string UiName => "GT Nova";
        private static SimDeviceType SimDeviceType => DeviceIdentifier.DeviceType;
        private static SimDeviceClass SimDeviceClass => DeviceIdentifier.DeviceClass;
        /// <summary>
        /// Built once for the type and shared by every instance. SimDeviceType and SimDeviceClass
        /// above read from it on each access, so they always agree with it. The same object comes
        /// back from both GetDeviceIdentifier and GetSteeringWheelIdentifier.
        /// </summary>
        private static RenroTorSteeringWheelIdentifier DeviceIdentifier { get; } = new RenroTorSteeringWheelIdentifier(
            SimDeviceType.SteeringWheel,
            SimDeviceClass.ARW26_1,
            SimDeviceManufacturer.Calvelin,
            SimDeviceWheelType.GT,
            false,
            RenroTorWheelHardwareId.ARW26_1
        );
        
        /// <summary>
        /// Mixes values of two enum types, boxed as Enum, including the hardware platform. This one
        /// list object is returned to every caller of GetFirmwareIdentifiers.
        /// </summary>
        private static List<Enum> FirmwareIdentifiers { get; } = new List<Enum>()
        {
            SimDeviceType.SteeringWheel,
            SimDeviceHwPlatform.STM32H523,
        };
        
        /// <summary>
        /// Builds a new array on each access. Both entries share the first value and differ only in
        /// the second.
        /// </summary>
        public static HidPidVidHolder[] DeviceIds => new[] {
            new HidPidVidHolder(9267, 61963), // USB / Wired
            new HidPidVidHolder(9267, 61964) // USB / Wired
        };

        /// <summary>
        /// HID path: the fourth argument, 64, is passed as the H523 bufferSize, which matches that
        /// parameter's default.
        /// </summary>
        public RenroTorSteeringWheelARW26_1_GTNova(string USBPath, SafeFileHandle writeHandle, SafeFileHandle readHandle, Dictionary<int, SafeFileHandle>? gamepadSafeFileHandles = null) : base(
            USBPath,
            writeHandle,
            readHandle,
            64,
            gamepadSafeFileHandles
        ) { }

        /// <summary>
        /// CAN path: takes no handles or buffer size, and communication goes through the given
        /// DeviceUsbCommunicatorAsync.
        /// </summary>
        public RenroTorSteeringWheelARW26_1_GTNova(string usbPath, CanPidVidHolder pidVidHolder, DeviceUsbCommunicatorAsync deviceUsbCommunicatorCanHost) : base(usbPath, pidVidHolder, deviceUsbCommunicatorCanHost) {}

        public override SimDeviceType GetSupportedDeviceType() => SimDeviceType;
        public override string GetDeviceName() => Name;
        
        public override string GetDeviceUiName() => UiName;

        public override RenroTorDeviceIdentifier GetDeviceIdentifier() => DeviceIdentifier;

        public override List<Enum> GetFirmwareIdentifiers() => FirmwareIdentifiers;
        
        public override RenroTorSteeringWheelIdentifier GetSteeringWheelIdentifier() => DeviceIdentifier;
        
    }
}
