/*
 * Bootloader-mode pedal device that, unlike the plain subclasses, checks the connected bootloader
 * before it registers. Initialize runs CheckBootloader and then the base registration on a
 * thread-pool task. The device therefore appears in GlobalDeviceManager only after UnsafeFlag is
 * settled, and the flag then reaches the update service through UpdateFirmware.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MadWizard.WinUSBNet;
using Race_Hub_Scripts.Services.DeviceCommunication;
using Race_Hub_Scripts.Services.SoftwareUpdate;
using Race_Hub_Scripts.MelteNo.DataObjects;


namespace Race_Hub_Scripts.MelteNo.Devices.BootloaderDevices
{
    public class RenroTorBootloaderPedal : RenroTorBootloaderDevice
    {    
        private static string Name => "Pedals";
        /// <summary>
        /// Two bootloader id entries; CheckBootloader accepts the 9267/45312 pair directly without
        /// opening the device.
        /// </summary>
        public static PidVidHolder[] BootloaderIds => new PidVidHolder[]
            { new(9267, 45312, 10000),new(1155, 57105, 10000) };
        private static ulong AddressFirmwareStart => 134250496;
        private static List<string> IncompatiblePathIdentifierStrings => new();

        public RenroTorBootloaderPedal(USBDeviceInfo usbDeviceInfo, PidVidHolder pidVidHolder) : base(usbDeviceInfo, pidVidHolder)
        {
            
        }

        public RenroTorBootloaderPedal(CanPidVidHolder canPidVidHolder, DeviceUsbCommunicator canHostCommunicator): base(canPidVidHolder, canHostCommunicator)
        {
            
        }

        public override void Initialize()
        {
            // Runs off the caller's thread because CheckBootloader may open the USB device and
            // read its descriptors; Initialize returns before registration happens.
            Task.Run(() =>
            {
                CheckBootloader();
                base.Initialize();
            });
        }
        
        private void CheckBootloader()
        {
            // CAN devices and the 9267/45312 USB bootloader are marked safe without opening
            // anything; for CAN devices PidVidHolder is unset, and the short-circuit || keeps it
            // from being read.
            if (CanPidVidHolder != null || (PidVidHolder.Vid == 9267 && PidVidHolder.Pid == 45312))
            {
                UnsafeFlag = false; // Can or H503
                return;
            }
            // Every other USB bootloader is opened so its product and manufacturer strings can be
            // read; `using` closes it when the method returns.
            using var usbDevice = new USBDevice(UsbDeviceInfo);
            const string wheelBootloaderProdName = "Pedals - DFU";
            const string wheelBootloader2ProdName = "Invicta Pedals - DFU";
            string currentProd = usbDevice.Descriptor.Product;
            string currentMan =  usbDevice.Descriptor.Manufacturer;
            // Either product string is accepted, but the manufacturer must also match exactly
            // (ordinal, case-sensitive); a mismatch in either sets UnsafeFlag to true.
            if ((currentProd.Equals(wheelBootloader2ProdName) || currentProd.Equals(wheelBootloaderProdName)) && currentMan.Equals(@"Calvelin RenroTor"))
            {
                UnsafeFlag = false;
                return;
            }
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
        
        private static RenroTorDeviceIdentifier DeviceIdentifier { get; } = new(SimDeviceType.Pedal, SimDeviceClass.Invicta, SimDeviceManufacturer.Calvelin);
        private static List<Enum> FirmwareIdentifiers { get; } = new() { SimDeviceType.Pedal };
    }
}
