/*
 * Bootloader-mode steering wheel that marks itself unsafe when its USB device path contains any
 * listed marker string. Initialize runs that check and then the base registration on a thread-pool
 * task, so registration waits until UnsafeFlag is settled. CAN-attached wheels skip the path check
 * entirely.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MadWizard.WinUSBNet;
using Race_Hub_Scripts.Services.DeviceCommunication;
using Race_Hub_Scripts.Services.SoftwareUpdate;
using Race_Hub_Scripts.MelteNo.DataObjects;

namespace Race_Hub_Scripts.MelteNo.Devices.BootloaderDevices
{
    public class RenroTorBootloaderSteeringWheel : RenroTorBootloaderDevice
    {   
        private static string Name => "Steering Wheel";
        private static RenroTorDeviceIdentifier DeviceIdentifier { get; } = new(SimDeviceType.SteeringWheel, SimDeviceClass.Invicta, SimDeviceManufacturer.Calvelin);

        private static List<Enum> FirmwareIdentifiers { get; } = new(){ SimDeviceType.SteeringWheel};

        
      public static PidVidHolder[] BootloaderIds => new PidVidHolder[]
            { new(9267, 45568, 10000) };
        
        private static ulong AddressFirmwareStart => 134250496;
        
        /// <summary>
        /// Each entry is matched as a substring of the lower-cased device path, so entries must be
        /// written in lower case to match.
        /// </summary>
        private static List<string> IncompatiblePathIdentifierStrings => new(){ "ccvi" };


        public RenroTorBootloaderSteeringWheel(USBDeviceInfo usbDeviceInfo, PidVidHolder pidVidHolder) : base(usbDeviceInfo, pidVidHolder)
        {
            
        }

        public RenroTorBootloaderSteeringWheel(CanPidVidHolder canPidVidHolder, DeviceUsbCommunicator canHostCommunicator): base(canPidVidHolder, canHostCommunicator)
        {
            
        }

        public override void Initialize()
        {
            Task.Run(() =>
            {
                CheckBootloader();
                base.Initialize();
            });
        }
        
        
        private void CheckBootloader()
        {
            // CAN devices have no USB device path, so they are marked safe and the path check is
            // skipped.
            if (CanPidVidHolder != null)
            {
                UnsafeFlag = false;
                return;
            }
            // This only ever sets the flag to true; with no match, UnsafeFlag keeps its earlier
            // value, false by default. Example: a path containing "CCVI" is lower-cased, matches
            // "ccvi" and the device becomes unsafe.
            if (IncompatiblePathIdentifierStrings.Any(identifierString => UsbDeviceInfo.DevicePath.ToLowerInvariant().Contains(identifierString)))
                UnsafeFlag = true;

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
