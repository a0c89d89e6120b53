/*
 * Defines another pedal model, this one derived from the LaPrima pedal class. It supplies name
 * strings, its own LED color override, a static pedal identifier with the LaPrima class and a
 * matching hardware ID, and one HID ID entry used to recognize it. Both constructors forward
 * unchanged to the base, the HID one with the optional gamepad handles. The device and pedal
 * identifier overrides return the same static object, so type, class and hardware ID always agree.
 */
using System.Collections.Generic;
using System.Drawing;
using Microsoft.Win32.SafeHandles;
using Race_Hub_Scripts.Services.DeviceCommunication;
using Race_Hub_Scripts.MelteNo.DataObjects;

namespace Race_Hub_Scripts.MelteNo.Devices.Pedals
{
    public class RenroTorPedalTonyLorvetorLaPrima : RenroTorPedalLaPrima
    {
        private static string Name => "Tony Lorvetor Pedals";

        private static string UiName => "Tony Lorvetor";

        /// <summary>
        /// Overrides the inherited DefaultSolidColor with this model's RGB value.
        /// </summary>
        public override Color DefaultSolidColor => Color.FromArgb(255, 191, 0);
        private static SimDeviceType SimDeviceType => RenroTorPedalTonyLorvetorLaPrima.DeviceIdentifier.DeviceType;

        private static SimDeviceClass SimDeviceClass => RenroTorPedalTonyLorvetorLaPrima.DeviceIdentifier.DeviceClass;

        /// <summary>
        /// Both identifier overrides and the type and class properties read this one static
        /// instance.
        /// </summary>
        private static RenroTorPedalIdentifier DeviceIdentifier { get; } = new RenroTorPedalIdentifier(SimDeviceType.Pedal, SimDeviceClass.LaPrima, SimDeviceManufacturer.TonyLorvetor, false, RenroTorPedalHardwareId.TonyLorvetor);

        /// <summary>
        /// Each access returns a freshly built one-entry array.
        /// </summary>
        public static HidPidVidHolder[] DeviceIds => new HidPidVidHolder[1]
        {
            new HidPidVidHolder(9267, 61702, 5000u, 2, UsbRevisionType.USB2_0, -1, default)
        };

        public RenroTorPedalTonyLorvetorLaPrima(string USBPath, SafeFileHandle writeHandle, SafeFileHandle readHandle, Dictionary<int, SafeFileHandle> gamepadSafeFileHandles = null) : base(USBPath, writeHandle, readHandle, gamepadSafeFileHandles)
        {
        }

        public RenroTorPedalTonyLorvetorLaPrima(string usbPath, CanPidVidHolder pidVidHolder, DeviceUsbCommunicatorAsync deviceUsbCommunicatorCanHost) : base(usbPath, pidVidHolder, deviceUsbCommunicatorCanHost)
        {
        }

        public override SimDeviceType GetSupportedDeviceType() => RenroTorPedalTonyLorvetorLaPrima.SimDeviceType;

        public override string GetDeviceName() => RenroTorPedalTonyLorvetorLaPrima.Name;

        public override string GetDeviceUiName() => RenroTorPedalTonyLorvetorLaPrima.UiName;

        public override RenroTorDeviceIdentifier GetDeviceIdentifier() => RenroTorPedalTonyLorvetorLaPrima.DeviceIdentifier;

        public override RenroTorPedalIdentifier GetPedalIdentifier() => RenroTorPedalTonyLorvetorLaPrima.DeviceIdentifier;
    }
}
