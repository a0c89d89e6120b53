/*
 * Defines two pedal device types that differ only in their fixed identity data: the USB IDs they
 * are matched by, their display names and the pedal identifier they report. Both constructors only
 * forward to the base, either with direct read/write handles or with a CAN host communicator. The
 * data lives in private static properties, which bind inside the class that declares them.
 * RenroTorPedalForteSingles therefore declares its own copies and overrides every getter that
 * should return them. It inherits GetFirmwareIdentifiers, so it reports the base list.
 */
using Microsoft.Win32.SafeHandles;
using System.Collections.Generic;
using System.Linq;
using Race_Hub_Scripts.MelteNo.DataObjects;
using Race_Hub_Scripts.MelteNo.DataObjects.Pedals;
using Race_Hub_Scripts.Services.DeviceCommunication;

namespace Race_Hub_Scripts.MelteNo.Devices.Pedals
{
    public class RenroTorPedalForte : RenroTorPedal
    {
        private static string Name => "Forte Pedals";

        private static string UiName => "Forte";

        /// <summary>
        /// The identifier initializer further down uses SimDeviceType.Pedal. The C# rule for a
        /// member named like its type lets that resolve to the enum member even with this property
        /// in scope.
        /// </summary>
        private static SimDeviceType SimDeviceType => DeviceIdentifier.DeviceType;

        private static SimDeviceClass SimDeviceClass => DeviceIdentifier.DeviceClass;

        /// <summary>
        /// Expression-bodied, so each read builds a new array and callers cannot change the table.
        /// The first two values match the vendor and product ids in the trailing device path
        /// comment.
        /// </summary>
        public static HidPidVidHolder[] DeviceIds => new[]
        {
            new HidPidVidHolder(0x243B, 0xF101, 0x1388, 0x002, UsbRevisionType.USB2_0), //"\\\\?\\hid#vid_243b&pid_f101"
        };

        private static RenroTorPedalIdentifier DeviceIdentifier { get; } = new( SimDeviceType.Pedal, SimDeviceClass.Forte, SimDeviceManufacturer.Calvelin, false, RenroTorPedalHardwareId.Forte);

        /// <summary>
        /// Built once and returned by GetFirmwareIdentifiers as the same instance for every device
        /// object, so a caller that adds to it changes what every instance reports.
        /// </summary>
        private static List<System.Enum> FirmwareIdentifiers { get; } = new List<System.Enum>
        {
            SimDeviceType.Pedal,
        }.ToList();

        /// <summary>
        /// The named argument is needed because the base constructor's fourth parameter is a buffer
        /// size, as the call in RenroTorPedalH503 shows; the buffer size keeps the base default.
        /// </summary>
        public RenroTorPedalForte(string USBPath, SafeFileHandle writeHandle, SafeFileHandle readHandle, Dictionary<int, SafeFileHandle> gamepadSafeFileHandles = null)
            : base(USBPath, writeHandle, readHandle, gamepadSafeFileHandles: gamepadSafeFileHandles)
        {
        }

        /// <summary>
        /// Second construction path: commands go through the shared CAN host communicator instead
        /// of the device's own handles.
        /// </summary>
        public RenroTorPedalForte(string usbPath, CanPidVidHolder pidVidHolder, DeviceUsbCommunicatorAsync deviceUsbCommunicatorCanHost) : base(usbPath, pidVidHolder, deviceUsbCommunicatorCanHost)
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

    /// <summary>
    /// Only the USB product id, names, the fourth identifier argument and the hardware id differ
    /// from the parent.
    /// </summary>
    public class RenroTorPedalForteSingles : RenroTorPedalForte
    {
        private static string Name => "Forte S Pedals";

        private static string UiName => "Forte S";

        private static SimDeviceType SimDeviceType => DeviceIdentifier.DeviceType;

        private static SimDeviceClass SimDeviceClass => DeviceIdentifier.DeviceClass;

        public static HidPidVidHolder[] DeviceIds => new[]
        {
            new HidPidVidHolder(0x243B, 0xF105, 0x1388, 0x002, UsbRevisionType.USB2_0), //"\\\\?\\hid#vid_243b&pid_f105"
        };

        private static RenroTorPedalIdentifier DeviceIdentifier { get; } = new( SimDeviceType.Pedal, SimDeviceClass.Forte, SimDeviceManufacturer.Calvelin, true, RenroTorPedalHardwareId.ForteS);

        /// <summary>
        /// Passing the dictionary by position is fine here, because the parent constructor's fourth
        /// parameter is the gamepad handle dictionary.
        /// </summary>
        public RenroTorPedalForteSingles(string USBPath, SafeFileHandle writeHandle, SafeFileHandle readHandle, Dictionary<int, SafeFileHandle> gamepadSafeFileHandles = null)
            : base(USBPath, writeHandle, readHandle, gamepadSafeFileHandles)
        {
        }

        public RenroTorPedalForteSingles(string usbPath, CanPidVidHolder pidVidHolder, DeviceUsbCommunicatorAsync deviceUsbCommunicatorCanHost) : base(usbPath, pidVidHolder, deviceUsbCommunicatorCanHost)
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
