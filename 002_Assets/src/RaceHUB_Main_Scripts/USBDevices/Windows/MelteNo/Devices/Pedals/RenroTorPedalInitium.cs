/*
 * Defines a pedal device built on the auto-calibration base. It is matched by either of two USB
 * product ids, reports zero-length LED strips and declares itself self-upgradable. For upgrades it
 * picks a hardware id from the mediator's pedal overrides based on the current mechanical brake
 * type and variant. If no override matches, it falls back to the actual hardware id.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32.SafeHandles;
using Race_Hub_Scripts.Services.DeviceCommunication;
using Race_Hub_Scripts.MelteNo.DataObjects;
using Mediators;
using PedalUpgradeOverride = Mediators.DeviceUpgrade.PedalUpgradeOverride;

namespace Race_Hub_Scripts.MelteNo.Devices.Pedals
{
    public class RenroTorPedalInitium : RenroTorPedalH503
    {
        private static string Name => "Initium Pedals";

        private static string UiName => "Initium";

        private static SimDeviceType SimDeviceType => DeviceIdentifier.DeviceType;

        private static SimDeviceClass SimDeviceClass => DeviceIdentifier.DeviceClass;

        public override bool SelfUpgradable => true;

        /// <summary>
        /// Two product ids map to this same class; a device enumerating with either one is built as
        /// this type.
        /// </summary>
        public static HidPidVidHolder[] DeviceIds => new[]
        {
            new HidPidVidHolder(0x243B, 0xF108, 0x1388, 0x002, UsbRevisionType.USB2_0), //"\\\\?\\hid#vid_243b&pid_f108"
            new HidPidVidHolder(0x243B, 0x1001, 0x1388, 0x002, UsbRevisionType.USB2_0), //"\\\\?\\hid#vid_243b&pid_1001"
        };

        private static RenroTorPedalIdentifier DeviceIdentifier { get; } = new( SimDeviceType.Pedal, SimDeviceClass.Initium, SimDeviceManufacturer.Calvelin, false, RenroTorPedalHardwareId.Initium);

        /// <summary>
        /// Unlike the other pedal classes' lists, this one holds the device class as well as the
        /// device type.
        /// </summary>
        private static List<System.Enum> FirmwareIdentifiers { get; } = new List<System.Enum>
        {
            SimDeviceType.Pedal,
            SimDeviceClass.Initium
        }.ToList();

        /// <summary>
        /// Both strip lengths are zero, consistent with the Leds feature set to false in
        /// RenroTorPedalH503.
        /// </summary>
        public override int LedStripLenghtBase => 0;

        public override int LedStripLenghtClutch => 0;

        public RenroTorPedalInitium(string USBPath, SafeFileHandle writeHandle, SafeFileHandle readHandle, Dictionary<int, SafeFileHandle> gamepadSafeFileHandles = null)
            : base(USBPath, writeHandle, readHandle, gamepadSafeFileHandles: gamepadSafeFileHandles)
        {
        }

        public RenroTorPedalInitium(string usbPath, CanPidVidHolder pidVidHolder, DeviceUsbCommunicatorAsync deviceUsbCommunicatorCanHost) : base(usbPath, pidVidHolder, deviceUsbCommunicatorCanHost)
        {
        }

        /// <summary>
        /// The first override in the mediator's order wins. It must have a device class other than
        /// None and match both the current brake type and brake variant. For example, an override
        /// with the current type but a different variant is skipped.
        /// </summary>
        public override RenroTorPedalHardwareId GetUpgradeHardwareId()
        {
            foreach (PedalUpgradeOverride pedalOverride in DeviceUpgradeMediator.GetUpgradeOverridesPedals())
            {
                if (pedalOverride.DeviceClass != SimDeviceClass.None &&
                    MechOverridesContainer.BrakeType == pedalOverride.brakeType &&
                    MechOverridesContainer.BrakeVariant == pedalOverride.brakeVariant)
                {
                    return pedalOverride.deviceEnum;
                }
            }

            return MechOverridesContainer.HwIdActual;
        }

        public override SimDeviceType GetSupportedDeviceType()
        {
            return SimDeviceType;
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

        public override List<System.Enum> GetFirmwareIdentifiers()
        {
            return FirmwareIdentifiers;
        }

        public override RenroTorPedalIdentifier GetPedalIdentifier()
        {
            return DeviceIdentifier;
        }
    }
}
