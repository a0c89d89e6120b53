/*
 * Gives the base shifter class fixed identity data for one dual-mode model: display names, an
 * identifier built from type, class and manufacturer, one HID id entry and a firmware identifier
 * list. The two constructors forward to the base, one for direct HID file handles and one for a
 * CAN host communicator.
 */
#region

using System.Collections.Generic;
using Microsoft.Win32.SafeHandles;
using Race_Hub_Scripts.Services.DeviceCommunication;
using Race_Hub_Scripts.MelteNo.DataObjects;

#endregion

namespace Race_Hub_Scripts.MelteNo.Devices.Shifter
{
    public class RenroTorShifterForte : RenroTorShifter
    {
        private static string Name => "Dual Mode Shifter";
        private static string UiName => "Forte";

        /// <summary>
        /// Both derive from DeviceIdentifier at call time, so changing the identifier also changes
        /// them.
        /// </summary>
        private static SimDeviceType SimDeviceType => DeviceIdentifier.DeviceType;
        private static SimDeviceClass SimDeviceClass => DeviceIdentifier.DeviceClass;

        private static RenroTorDeviceIdentifier DeviceIdentifier { get; } = new(SimDeviceType.GearShifter,
            SimDeviceClass.Forte,
            SimDeviceManufacturer.Calvelin);

        /// <summary>
        /// Hides the base static member instead of overriding it, so lookups through the base type
        /// get the base list; each access builds a new array.
        /// </summary>
        public new static HidPidVidHolder[] DeviceIds => new[]
        {
            new HidPidVidHolder(9267, 62720, 5000)
        };

        /// <summary>
        /// Lists both gear shifter and handbrake, and the getter returns this one shared list to
        /// every instance.
        /// </summary>
        private static List<System.Enum> FirmwareIdentifiers { get; } =
            new() { SimDeviceType.GearShifter, SimDeviceType.Handbrake };

        public RenroTorShifterForte(
            string USBPath,
            SafeFileHandle writeHandle,
            SafeFileHandle readHandle,
            Dictionary<int, SafeFileHandle> gamepadCollectionHandles = null) :
            base(USBPath, writeHandle, readHandle, 64, gamepadCollectionHandles)
        {
        }

        public RenroTorShifterForte(string usbPath, CanPidVidHolder pidVidHolder,
            DeviceUsbCommunicatorAsync deviceUsbCommunicatorCanHost) : base(usbPath, pidVidHolder,
            deviceUsbCommunicatorCanHost)
        {
        }

        public override SimDeviceType GetSupportedDeviceType()
        {
            return SimDeviceType;
        }

        public override string GetDeviceName()
        {
            return Name;
        }

        public override RenroTorDeviceIdentifier GetDeviceIdentifier()
        {
            return DeviceIdentifier;
        }

        public override List<System.Enum> GetFirmwareIdentifiers()
        {
            return FirmwareIdentifiers;
        }

        public override string GetDeviceUiName()
        {
            return UiName;
        }
    }
}
