/*
 * Defines a base pedal class and three subclasses that share its constructors and behaviour and
 * differ only in identity data. That data is USB IDs, display names, the fourth identifier
 * argument and the hardware id. Each class keeps its data in private static properties, which bind
 * in the declaring class, so each subclass overrides every getter meant to return its own values.
 * None of the subclasses override GetFirmwareIdentifiers, so all report the base list with the
 * device type alone. The two Thorp2 classes reuse the display names of their counterparts and are
 * told apart only by product id and hardware id.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32.SafeHandles;
using Race_Hub_Scripts.Services.DeviceCommunication;
using Race_Hub_Scripts.MelteNo.DataObjects;

namespace Race_Hub_Scripts.MelteNo.Devices.Pedals
{
    public class RenroTorPedalInvicta : RenroTorPedal
    {
        private static string Name => "Invicta Pedals";

        private static string UiName => "Invicta";

        private static SimDeviceType SimDeviceType => DeviceIdentifier.DeviceType;

        private static SimDeviceClass SimDeviceClass => DeviceIdentifier.DeviceClass;

        /// <summary>
        /// Expression-bodied, so each read returns a new array. Both entries have the same vendor
        /// and product ids and differ only in UsbRevisionType, matching the hid and usb device path
        /// forms in the trailing comments.
        /// </summary>
        public static HidPidVidHolder[] DeviceIds => new[]
        {
            new HidPidVidHolder(0x243B, 0xF100, 0x1388, 0x002, UsbRevisionType.USB2_0), //"\\\\?\\hid#vid_243b&pid_f100"
            new HidPidVidHolder(0x243B, 0xF100, 0x1388, 0x002, UsbRevisionType.USB2_0_Old), //"\\\\?\\usb#vid_243b&pid_f100"
        };

        /// <summary>
        /// The C# rule for a member named like its type lets SimDeviceType.Pedal and
        /// SimDeviceClass.Invicta resolve to enum members despite the same-named properties above.
        /// </summary>
        private static RenroTorPedalIdentifier DeviceIdentifier { get; } = new( SimDeviceType.Pedal, SimDeviceClass.Invicta, SimDeviceManufacturer.Calvelin, false, RenroTorPedalHardwareId.Invicta);

        /// <summary>
        /// This one list instance is returned to every caller, including every subclass instance.
        /// </summary>
        private static List<System.Enum> FirmwareIdentifiers { get; } = new List<System.Enum>
        {
            SimDeviceType.Pedal,
        }.ToList();

        /// <summary>
        /// The named argument skips the base constructor's buffer size parameter, leaving it at its
        /// default.
        /// </summary>
        public RenroTorPedalInvicta(string USBPath, SafeFileHandle writeHandle, SafeFileHandle readHandle, Dictionary<int, SafeFileHandle> gamepadSafeFileHandles = null)
            : base(USBPath, writeHandle, readHandle, gamepadSafeFileHandles: gamepadSafeFileHandles)
        {
        }

        public RenroTorPedalInvicta(string usbPath, CanPidVidHolder pidVidHolder, DeviceUsbCommunicatorAsync deviceUsbCommunicatorCanHost) : base(usbPath, pidVidHolder, deviceUsbCommunicatorCanHost)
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
    /// Inherits firmware identifiers and the constructor forwarding; passes true as the
    /// identifier's fourth argument, where the base passes false.
    /// </summary>
    public class RenroTorPedalInvictaSingles : RenroTorPedalInvicta
    {
        private static string Name => "Invicta S Pedals";

        private static string UiName => "Invicta S";

        private static SimDeviceType SimDeviceType => DeviceIdentifier.DeviceType;

        private static SimDeviceClass SimDeviceClass => DeviceIdentifier.DeviceClass;

        public static HidPidVidHolder[] DeviceIds => new[]
        {
            new HidPidVidHolder(0x243B, 0xF104, 0x1388, 0x002, UsbRevisionType.USB2_0), //"\\\\?\\hid#vid_243b&pid_f104"
        };

        private static RenroTorPedalIdentifier DeviceIdentifier { get; } = new( SimDeviceType.Pedal, SimDeviceClass.Invicta, SimDeviceManufacturer.Calvelin, true, RenroTorPedalHardwareId.InvictaS);

        /// <summary>
        /// Positional passing fits because the parent constructor's fourth parameter is the gamepad
        /// handle dictionary.
        /// </summary>
        public RenroTorPedalInvictaSingles(string USBPath, SafeFileHandle writeHandle, SafeFileHandle readHandle, Dictionary<int, SafeFileHandle> gamepadSafeFileHandles = null)
            : base(USBPath, writeHandle, readHandle, gamepadSafeFileHandles)
        {
        }
        
        public RenroTorPedalInvictaSingles(string usbPath, CanPidVidHolder pidVidHolder, DeviceUsbCommunicatorAsync deviceUsbCommunicatorCanHost) : base(usbPath, pidVidHolder, deviceUsbCommunicatorCanHost)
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

    /// <summary>
    /// Same display names as RenroTorPedalInvictaSingles but product id 0xF10A, false as the fourth
    /// identifier argument and its own hardware id. It does not override GetSupportedDeviceType, so
    /// the parent's version runs and reads the parent's identifier, which also holds the Pedal
    /// device type.
    /// </summary>
    public class RenroTorPedalInvictaSinglesThorp2 : RenroTorPedalInvicta
    {
        private static string Name => "Invicta S Pedals";

        private static string UiName => "Invicta S";

        private static SimDeviceType SimDeviceType => DeviceIdentifier.DeviceType;

        private static SimDeviceClass SimDeviceClass => DeviceIdentifier.DeviceClass;

        public static HidPidVidHolder[] DeviceIds => new[]
        {
            new HidPidVidHolder(0x243B, 0xF10A, 0x1388, 0x002, UsbRevisionType.USB2_0), //"\\\\?\\hid#vid_243b&pid_f10a"
        };

        private static RenroTorPedalIdentifier DeviceIdentifier { get; } = new( SimDeviceType.Pedal, SimDeviceClass.Invicta, SimDeviceManufacturer.Calvelin, false, RenroTorPedalHardwareId.InvictaSThorp2);

        public RenroTorPedalInvictaSinglesThorp2(string USBPath, SafeFileHandle writeHandle, SafeFileHandle readHandle, Dictionary<int, SafeFileHandle> gamepadSafeFileHandles = null)
            : base(USBPath, writeHandle, readHandle, gamepadSafeFileHandles)
        {
        }

        public RenroTorPedalInvictaSinglesThorp2(string usbPath, CanPidVidHolder pidVidHolder, DeviceUsbCommunicatorAsync deviceUsbCommunicatorCanHost) : base(usbPath, pidVidHolder, deviceUsbCommunicatorCanHost)
        {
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

    /// <summary>
    /// Same display names as the parent; only product id 0xF109 and the InvictaThorp2 hardware id
    /// set it apart. Like the other Thorp2 class, it inherits GetSupportedDeviceType from the
    /// parent.
    /// </summary>
    public class RenroTorPedalInvictaThorp2 : RenroTorPedalInvicta
    {
        private static string Name => "Invicta Pedals";

        private static string UiName => "Invicta";

        private static SimDeviceType SimDeviceType => DeviceIdentifier.DeviceType;

        private static SimDeviceClass SimDeviceClass => DeviceIdentifier.DeviceClass;

        public static HidPidVidHolder[] DeviceIds => new[]
        {
            new HidPidVidHolder(0x243B, 0xF109, 0x1388, 0x002, UsbRevisionType.USB2_0), //"\\\\?\\hid#vid_243b&pid_f109"
        };

        private static RenroTorPedalIdentifier DeviceIdentifier { get; } = new( SimDeviceType.Pedal, SimDeviceClass.Invicta, SimDeviceManufacturer.Calvelin, false, RenroTorPedalHardwareId.InvictaThorp2);

        public RenroTorPedalInvictaThorp2(string USBPath, SafeFileHandle writeHandle, SafeFileHandle readHandle, Dictionary<int, SafeFileHandle> gamepadSafeFileHandles = null)
            : base(USBPath, writeHandle, readHandle, gamepadSafeFileHandles)
        {
        }

        public RenroTorPedalInvictaThorp2(string usbPath, CanPidVidHolder pidVidHolder, DeviceUsbCommunicatorAsync deviceUsbCommunicatorCanHost) : base(usbPath, pidVidHolder, deviceUsbCommunicatorCanHost)
        {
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
