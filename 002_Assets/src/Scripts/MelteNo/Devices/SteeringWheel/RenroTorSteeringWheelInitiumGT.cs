/*
 * Describes the Initium GT wheel, built on the H503 base, with static descriptors returned through
 * the overridden getters. The class is sealed and marks itself self-upgradable. Its CAN
 * constructor checks the connected Pid, and for one value it replaces SupportedPlatforms after the
 * base constructor has run, so that assignment wins over anything set during base construction.
 */
using Microsoft.Win32.SafeHandles;
using Race_Hub_Scripts.Services.DeviceCommunication;
using Race_Hub_Scripts.MelteNo.DataObjects;
using Race_Hub_Scripts.MelteNo.Enums;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Race_Hub_Scripts.MelteNo.Devices.SteeringWheel
{
    public sealed class RenroTorSteeringWheelInitiumGT : RenroTorSteeringWheelH503
    {
        private static string Name => "Initium Steering Wheel";
        private static string UiName => "Initium";
        private static SimDeviceType SimDeviceType => DeviceIdentifier.DeviceType;
        private static SimDeviceClass SimDeviceClass => DeviceIdentifier.DeviceClass;
        /// <summary>
        /// Shared across instances, this supplies the Initium class and the InitiumGt hardware ID
        /// to both identifier getters.
        /// </summary>
        private static RenroTorSteeringWheelIdentifier DeviceIdentifier { get; } = new RenroTorSteeringWheelIdentifier(
            SimDeviceType.SteeringWheel,
            SimDeviceClass.Initium,
            SimDeviceManufacturer.Calvelin,
            SimDeviceWheelType.GT,
            false,
            RenroTorWheelHardwareId.InitiumGt
        );
        
        /// <summary>
        /// Unlike the Forte and La Prima lists, this one also names the device class alongside the
        /// device type.
        /// </summary>
        private static List<Enum> FirmwareIdentifiers { get; } = new List<Enum>()
        {
            SimDeviceType.SteeringWheel,
            SimDeviceClass.Initium,
        };
        
        /// <summary>
        /// Fixed to true for every Initium instance, whichever constructor built it.
        /// </summary>
        public override bool SelfUpgradable => true;
        
        /// <summary>
        /// The second entry's 61962 is the same value the CAN constructor compares Pid against.
        /// </summary>
        public static HidPidVidHolder[] DeviceIds => new[] {
            new HidPidVidHolder(9267, 61961), // USB / Wired
            new HidPidVidHolder(9267, 61962) // Plug & Play / PS4, XB1
        };

        /// <summary>
        /// HID path: 64 becomes the H503 bufferSize. No platform check is made here, so
        /// SupportedPlatforms stays as inherited.
        /// </summary>
        public RenroTorSteeringWheelInitiumGT(string USBPath, SafeFileHandle writeHandle, SafeFileHandle readHandle, Dictionary<int, SafeFileHandle>? gamepadSafeFileHandles = null) : base(
            USBPath,
            writeHandle,
            readHandle,
            64,
            gamepadSafeFileHandles
        ) { }
        
        /// <summary>
        /// Runs after the base constructor. When Pid is 61962, the platform map is replaced by a
        /// read-only one with PC and Xbox true and Playstation false. Any other Pid, such as 61961,
        /// leaves the inherited value untouched.
        /// </summary>
        public RenroTorSteeringWheelInitiumGT(string usbPath, CanPidVidHolder pidVidHolder, DeviceUsbCommunicatorAsync deviceUsbCommunicatorCanHost) : base(usbPath, pidVidHolder, deviceUsbCommunicatorCanHost)
        {
            // backward compat for older ps4/xb1 variants
            if (pidVidHolder.Pid == 61962)
                SupportedPlatforms =
                    new ReadOnlyDictionary<PlatformType, bool>(
                        new Dictionary<PlatformType, bool>()
                        {
                            {PlatformType.PC, true},
                            {PlatformType.Xbox, true},
                            {PlatformType.Playstation, false}
                        });
        }

        public override SimDeviceType GetSupportedDeviceType() => SimDeviceType;
        public override string GetDeviceName() => Name;
        
        public override string GetDeviceUiName() => UiName;

        public override RenroTorDeviceIdentifier GetDeviceIdentifier() => DeviceIdentifier;
        
        public override List<Enum> GetFirmwareIdentifiers() => FirmwareIdentifiers;
        
        public override RenroTorSteeringWheelIdentifier GetSteeringWheelIdentifier() => DeviceIdentifier;
        
    }
}
