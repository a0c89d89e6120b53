/*
 * Bootloader-mode steering wheel description for a second hardware variant, supplying a fixed
 * name, identifiers, bootloader id list and firmware start address through the base getters. It
 * has no bootloader check and an empty incompatible-path list. UnsafeFlag therefore stays false,
 * and the base Initialize registers it directly.
 */
using System;
using System.Collections.Generic;
using MadWizard.WinUSBNet;
using Race_Hub_Scripts.Services.DeviceCommunication;
using Race_Hub_Scripts.Services.SoftwareUpdate;
using Race_Hub_Scripts.MelteNo.DataObjects;

namespace Race_Hub_Scripts.MelteNo.Devices.BootloaderDevices
{
    public class RenroTorBootloaderSteeringWheelH503 : RenroTorBootloaderDevice
    {   
        private static string Name => "Steering Wheel";
        private static RenroTorDeviceIdentifier DeviceIdentifier { get; } = new(SimDeviceType.SteeringWheel, SimDeviceClass.Initium, SimDeviceManufacturer.Calvelin);

        /// <summary>
        /// Lists the SimDeviceClass next to the device type, as the pedal class that shares this
        /// start address does.
        /// </summary>
        private static List<Enum> FirmwareIdentifiers { get; } = new(){ SimDeviceType.SteeringWheel, SimDeviceClass.Initium };

        
      public static PidVidHolder[] BootloaderIds => new PidVidHolder[]
            { new(9267, 46592, 10000) };
        
        private static ulong AddressFirmwareStart => 134266880;
        
        /// <summary>
        /// Empty and never read in this class, so no device path marks this variant as unsafe.
        /// </summary>
        private static List<string> IncompatiblePathIdentifierStrings => new();


        public RenroTorBootloaderSteeringWheelH503(USBDeviceInfo usbDeviceInfo, PidVidHolder pidVidHolder) : base(usbDeviceInfo, pidVidHolder)
        {
            
        }

        public RenroTorBootloaderSteeringWheelH503(CanPidVidHolder canPidVidHolder, DeviceUsbCommunicator canHostCommunicator) : base(canPidVidHolder, canHostCommunicator)
        {
            
        }
        
        
        public override RenroTorDeviceIdentifier GetDeviceIdentifier()
        {
            return DeviceIdentifier;
        }
        
        public override List<Enum> GetFirmwareIdentifiers()
        {
            return FirmwareIdentifiers;
        }

        public override string GetDeviceName()
        {
            return Name;
        }
        
        public override ulong GetAddressFirmwareStart()
        {
            return AddressFirmwareStart;
        }
        
        public override PidVidHolder[] GetBootloaderIds()
        {
            return BootloaderIds;
        }
    }
}
