/*
 * Defines a pedal device derived from RenroTorPedalForte with its own USB product id, display
 * names and identifier. It inherits the parent's firmware identifier list and constructor
 * forwarding. It redeclares the private static data and overrides every getter meant to return it,
 * since the parent's getters read the parent's statics. Its feature setup writes only the LED
 * entry.
 */
using Microsoft.Win32.SafeHandles;
using Race_Hub_Scripts.MelteNo.DataObjects;
using Race_Hub_Scripts.MelteNo.DataObjects.Pedals;
using Race_Hub_Scripts.Services.DeviceCommunication;
using System.Collections.Generic;

namespace Race_Hub_Scripts.MelteNo.Devices.Pedals
{
    public class RenroTorPedalLaPrima : RenroTorPedalForte
    {
        private static string Name => "La Prima Pedals";

        private static string UiName => "La Prima";

        private static SimDeviceType SimDeviceType => DeviceIdentifier.DeviceType;

        private static SimDeviceClass SimDeviceClass => DeviceIdentifier.DeviceClass;

        /// <summary>
        /// Expression-bodied, so each read builds a new single-entry array; the first two values
        /// match the vendor and product ids in the trailing path comment.
        /// </summary>
        public static HidPidVidHolder[] DeviceIds => new[]
        {
            new HidPidVidHolder(0x243B, 0xF103, 0x1388, 0x002, UsbRevisionType.USB2_0), //"\\\\?\\hid#vid_243b&pid_f103"
        };

        /// <summary>
        /// Device class LaPrima with false as the fourth argument and the LaPrima hardware id.
        /// </summary>
        private static RenroTorPedalIdentifier DeviceIdentifier { get; } = new( SimDeviceType.Pedal, SimDeviceClass.LaPrima, SimDeviceManufacturer.Calvelin, false, RenroTorPedalHardwareId.LaPrima);

        public RenroTorPedalLaPrima(string USBPath, SafeFileHandle writeHandle, SafeFileHandle readHandle, Dictionary<int, SafeFileHandle> gamepadSafeFileHandles = null)
            : base(USBPath, writeHandle, readHandle, gamepadSafeFileHandles)
        {
        }
        public RenroTorPedalLaPrima(string usbPath, CanPidVidHolder pidVidHolder, DeviceUsbCommunicatorAsync deviceUsbCommunicatorCanHost) : base(usbPath, pidVidHolder, deviceUsbCommunicatorCanHost)
        {
        }

        /// <summary>
        /// Does not call base, so this class writes only the Leds entry, setting it to false.
        /// </summary>
        protected override void SetSupportedFeatures()
        {
            SupportedFeatures[PedalFeatureType.Leds] = false;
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

        public override RenroTorPedalIdentifier GetPedalIdentifier()
        {
            return DeviceIdentifier;
        }
    }
}
