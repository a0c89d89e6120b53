/*
 * Base for a device found in bootloader mode, reached either directly over USB (USBDeviceInfo plus
 * PidVidHolder) or through a CAN host communicator (CanPidVidHolder). IsCanDevice records which
 * constructor ran, and each path leaves the other path's fields unset. Subclasses supply fixed
 * identity data through the abstract getters. UpdateFirmware hands that data to
 * SoftwareUpdateService on the USB path, or hands over the whole instance on the CAN path.
 * Initialize registers the instance with GlobalDeviceManager; subclasses may settle UnsafeFlag
 * first, and UpdateFirmware forwards that flag.
 */
using System;
using System.Collections.Generic;
using MadWizard.WinUSBNet;
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.Services.DeviceCommunication;
using Race_Hub_Scripts.Services.SoftwareUpdate;
using Race_Hub_Scripts.MelteNo.DataObjects;
using Race_Hub_Scripts.MelteNo.Manager;

namespace Race_Hub_Scripts.MelteNo.Devices.BootloaderDevices
{
    public abstract class RenroTorBootloaderDevice : IDisposable
    {
        /// <summary>
        /// Set when Dispose(true) runs, after which any further Dispose call returns at once.
        /// </summary>
        public bool Disposed;

        public readonly USBDeviceInfo UsbDeviceInfo;
        public readonly PidVidHolder PidVidHolder;
        public readonly CanPidVidHolder CanPidVidHolder;

        public readonly DeviceUsbCommunicator CanHostCommunicator;
        /// <summary>
        /// Defaults to false; subclasses set it in their bootloader checks, and only the USB path
        /// of UpdateFirmware passes it on.
        /// </summary>
        protected bool UnsafeFlag;


        public RenroTorBootloaderDevice(USBDeviceInfo usbDeviceInfo, PidVidHolder pidVidHolder)
        {
            UsbDeviceInfo = usbDeviceInfo;
            PidVidHolder = pidVidHolder;
        }

        public RenroTorBootloaderDevice(CanPidVidHolder canPidVidHolder,
            DeviceUsbCommunicator canHostCommunicator)
        {
            CanPidVidHolder = canPidVidHolder;
            CanHostCommunicator = canHostCommunicator;
            // Only this constructor sets the flag, so the USB fields stay unset here and the CAN
            // fields stay unset in the other constructor.
            IsCanDevice = true;
        }

        public bool IsCanDevice { get; }

        private static List<string> IncompatiblePathIdentifierStrings => new();

        public abstract RenroTorDeviceIdentifier GetDeviceIdentifier();
        public abstract List<Enum> GetFirmwareIdentifiers();
        public abstract string GetDeviceName();
        public abstract ulong GetAddressFirmwareStart();
        public abstract PidVidHolder[] GetBootloaderIds();

        public virtual void Initialize()
        {
            GlobalDeviceManager.AddBootloaderDevice(this);
        }


        public bool GetUnsafeFlag()
        {
            return UnsafeFlag;
        }


        /// <summary>
        /// The CAN path hashes the CanPidVidHolder and the USB path hashes the device path string,
        /// so the unset fields of the other path are never read.
        /// </summary>
        public int GetDeviceHashId()
        {
            return IsCanDevice
                ? CanPidVidHolder.GetHashCode()
                : UsbDeviceInfo.DevicePath.GetHashCode();
        }

        public virtual void UpdateFirmware()
        {
            if (!IsCanDevice)
                SoftwareUpdateService.UpdateDeviceTypeInBootloaderModeWithTask(
                    GetBootloaderIds(), GetDeviceIdentifier(), GetFirmwareIdentifiers(),
                    GetAddressFirmwareStart(), GetDeviceName(), GetUnsafeFlag());
            else
                SoftwareUpdateService.UpdateCanDeviceInBootloaderModeWithTask(this);
        }

        public string GetDeviceInfoString()
        {
            if (IsCanDevice)
                return $"{CanPidVidHolder}";

            return
                $"{PidVidHolder} | Path: {UsbDeviceInfo.DevicePath} " +
                $"\nManufacturer: {UsbDeviceInfo.Manufacturer} | Description: {UsbDeviceInfo.DeviceDescription}";
        }

        #region unmanagedmemoryfix

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (Disposed)
                return;

            if (disposing)
                // Free any other managed objects here.
                Disposed = true;

            // Free any unmanaged objects here.
        }

        /// <summary>
        /// The finalizer passes false, so Disposed is not set on this path.
        /// </summary>
        ~RenroTorBootloaderDevice()
        {
            Dispose(false);
        }

        #endregion
    }
}
