/*
 * Defines one pedal model on top of the Invicta pedal class, supplying its name strings, an LED
 * color override, a static pedal identifier that carries a hardware ID, and the single HID ID
 * entry used to match it. Both constructors pass their arguments straight to the base. The device
 * and pedal identifier overrides return the same static instance, and the type and class
 * properties read from it, so all of them stay consistent.
 */
using System.Collections.Generic;
using System.Drawing;
using Microsoft.Win32.SafeHandles;
using Race_Hub_Scripts.Services.DeviceCommunication;
using Race_Hub_Scripts.MelteNo.DataObjects;

namespace Race_Hub_Scripts.MelteNo.Devices.Pedals
{
    public class RenroTorPedalTellazaInvicta : RenroTorPedalInvicta
    {
        private static string Name => "Mellanix R Sim Racing Pedals";

        private static string UiName => "Sim Racing Pedals";

        /// <summary>
        /// Replaces the inherited DefaultSolidColor with this model's RGB value.
        /// </summary>
        public override Color DefaultSolidColor => Color.FromArgb(255, 185, 0);

        private static SimDeviceType SimDeviceType => RenroTorPedalTellazaInvicta.DeviceIdentifier.DeviceType;

        private static SimDeviceClass SimDeviceClass => RenroTorPedalTellazaInvicta.DeviceIdentifier.DeviceClass;

        /// <summary>
        /// Single static instance returned by both GetDeviceIdentifier and GetPedalIdentifier.
        /// </summary>
        private static RenroTorPedalIdentifier DeviceIdentifier { get; } = new RenroTorPedalIdentifier(SimDeviceType.Pedal, SimDeviceClass.Invicta, SimDeviceManufacturer.Tellaza, false, RenroTorPedalHardwareId.Tellaza);

        /// <summary>
        /// Each access builds a new one-entry array.
        /// </summary>
        public static HidPidVidHolder[] DeviceIds => new HidPidVidHolder[1]
        {
            new HidPidVidHolder(9267, 61698, 5000u, 2, UsbRevisionType.USB2_0, -1, default)
        };

        public RenroTorPedalTellazaInvicta(string USBPath, SafeFileHandle writeHandle, SafeFileHandle readHandle, Dictionary<int, SafeFileHandle> gamepadSafeFileHandles = null) : base(USBPath, writeHandle, readHandle, gamepadSafeFileHandles)
        {
        }

        public RenroTorPedalTellazaInvicta(string usbPath, CanPidVidHolder pidVidHolder, DeviceUsbCommunicatorAsync deviceUsbCommunicatorCanHost) : base(usbPath, pidVidHolder, deviceUsbCommunicatorCanHost)
        {
        }

        public override SimDeviceType GetSupportedDeviceType() => RenroTorPedalTellazaInvicta.SimDeviceType;

        public override string GetDeviceName() => RenroTorPedalTellazaInvicta.Name;

        public override string GetDeviceUiName() => RenroTorPedalTellazaInvicta.UiName;

        public override RenroTorDeviceIdentifier GetDeviceIdentifier() => RenroTorPedalTellazaInvicta.DeviceIdentifier;

        public override RenroTorPedalIdentifier GetPedalIdentifier() => RenroTorPedalTellazaInvicta.DeviceIdentifier;
    }
}
