/*
 * Display mounted in a steering wheel. It fixes the name, identifiers and the two HID id entries
 * used to recognize it, and it sets RequiresWheel so that the base Initialize waits for a paired
 * wheel before marking it ready.
 */
using System.Collections.Generic;
using MadWizard.WinUSBNet;
using Microsoft.Win32.SafeHandles;
using Race_Hub_Scripts.MelteNo.DataObjects;


namespace Race_Hub_Scripts.MelteNo.Devices.Display
{
    public class RenroTorDisplayInWheel : RenroTorDisplay
    {
        private static string Name => "Wheel Display";
        /// <summary>
        /// Typed as a RenroTorDisplayIdentifier, so this one instance serves both
        /// GetDeviceIdentifier and GetDisplayIdentifier.
        /// </summary>
        private static readonly RenroTorDisplayIdentifier DeviceIdentifier =
            new(SimDeviceType.Display, SimDeviceClass.Invicta,
                SimDeviceManufacturer.Calvelin, false);

        /// <summary>
        /// Includes SteeringWheel alongside Display and the device class.
        /// </summary>
        private static List<System.Enum> FirmwareIdentifiers { get; } = new()
        {
            SimDeviceType.SteeringWheel,
            SimDeviceType.Display,
            SimDeviceClass.Invicta
        };

        private static string UiName => "Wheel Display";
        /// <summary>
        /// Derived from DeviceIdentifier, so changing the identifier also changes what
        /// GetSupportedDeviceType reports.
        /// </summary>
        private static SimDeviceType SimDeviceType => DeviceIdentifier.DeviceType;
        private static SimDeviceClass SimDeviceClass => DeviceIdentifier.DeviceClass;
        public RenroTorDisplayInWheel(string USBPath, SafeFileHandle writeHandle,
            SafeFileHandle readHandle, uint bufferSize = 64,
            Dictionary<int, SafeFileHandle>
                gamepadCollectionHandles = null) : base(USBPath, writeHandle, readHandle,
            bufferSize, gamepadCollectionHandles)
        {
        }

        public RenroTorDisplayInWheel(USBDevice usbDevice, PidVidHolder pidVidHolder,
            string usbPath) : base(usbDevice, pidVidHolder, usbPath)
        {
        }
        

 
        private static readonly System.Guid DeviceGuid = new("4a98fe50-36ce-47f7-8428-84c54c72425f");
        /// <summary>
        /// `new static` hides the base PidVidHolders; each read builds a fresh array whose two
        /// entries share DeviceGuid.
        /// </summary>
        public new static HidPidVidHolder[] PidVidHolders =>
            new HidPidVidHolder[]
            {
                new(9267, 62464,1000, DeviceGuid),
                new(9267, 62466,1000, DeviceGuid)
            };
        

        public override bool RequiresWheel => true;

        public override SimDeviceType GetSupportedDeviceType()
        {
            return SimDeviceType;
        }
        

        public override bool HasLeds()
        {
            // A null Leds list makes the lifted comparison false rather than throwing.
            return Leds?.Count > 0;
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


        public override RenroTorDisplayIdentifier GetDisplayIdentifier()
        {
            return DeviceIdentifier;
        }



    }
}
