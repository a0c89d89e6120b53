/*
 * Declares what a holder of device data for a firmware update provides: reading, exporting and
 * reapplying a device's data, and comparing ids and data with a device. The two CO_ methods return
 * IEnumerator, so their work advances only as the caller steps through them.
 */
using System;
using System.Collections;
using Race_Hub_Scripts.MelteNo.DataObjects.FirmwareVersions;
using Race_Hub_Scripts.MelteNo.Devices;

namespace Race_Hub_Scripts.MelteNo.DataObjects.FirmwareUpdateDeviceDataHolders
{
    public interface IFirmwareUpdateDeviceData
    {
        void SetOldFirmwareVersion(IFirmwareVersion version);
        void GetDataFromDevice(RenroTorDevice device);
        void ExportDeviceData(RenroTorDevice device);
        /// <summary>
        /// The result reaches the caller only through successCallback, since the enumerator returns
        /// no value.
        /// </summary>
        IEnumerator CO_ApplyDataToDevice(RenroTorDevice device, string inputLockerText, string errorDialogTitle, string errorDialogText, Action<bool> successCallback);
        IEnumerator CO_ReactOrConvertFromOldFirmware(RenroTorDevice device);
        bool DeviceIdsMatch(RenroTorDevice device, bool suppressWarnings = false);
        bool DeviceDataIsDifferent(RenroTorDevice device);
    }
}
