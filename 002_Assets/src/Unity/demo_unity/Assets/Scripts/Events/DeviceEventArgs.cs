/*
 * Plain data carriers for three kinds of notification. The first reports a device change with its
 * kind, identifier, id, name, serial number, firmware and bootloader versions and firmware
 * identifiers. The second reports a device's update state tagged with a hash id. The third pairs a
 * setting key with an untyped value. None of them hold logic; constructors only copy their
 * arguments into fields.
 */
using Race_Hub_Scripts.MelteNo.DataObjects;
using System.Collections.Generic;
using System;
using Race_Hub_Scripts.MelteNo.Devices;
using Race_Hub_Scripts.Services.SoftwareUpdate;
using Race_Hub_Scripts.Utils;
using FirmwareVersions = Race_Hub_Scripts.MelteNo.DataObjects.FirmwareVersions;

namespace Race_Hub_Scripts.Events
{
    /// <summary>
    /// Derives from EventArgs so it can travel through standard EventHandler delegates; its fields
    /// are public and writable, so every receiver shares whatever the sender or another receiver
    /// later assigns.
    /// </summary>
    public class DeviceChangedEventArgs : EventArgs
    {
        public DeviceChangedEventType eventType;
        public RenroTorDeviceIdentifier deviceIdentifier;
        public List<Enum> firmwareIdentifiers;
        public int deviceId;
        public string deviceName;
        public string serialNumber;

        public FirmwareVersions.IFirmwareVersion firmwareVersion;
        public FirmwareVersions.IFirmwareVersion bootloaderVersion;

        /// <summary>
        /// Leaves every field at its default (null references, deviceId 0) for callers that fill
        /// the fields one by one.
        /// </summary>
        public DeviceChangedEventArgs()
        {
        }

        /// <summary>
        /// Argument order differs from field order, with firmwareIdentifiers last; the list is
        /// stored by reference, so later changes to the caller's list show through this object.
        /// </summary>
        public DeviceChangedEventArgs(DeviceChangedEventType eventType, RenroTorDeviceIdentifier deviceIdentifier, int deviceId, 
            string deviceName, string serialNumber, FirmwareVersions.IFirmwareVersion firmwareVersion, FirmwareVersions.IFirmwareVersion bootloaderVersion, 
            List<Enum> firmwareIdentifiers)
        {
            this.eventType = eventType;
            this.deviceIdentifier = deviceIdentifier;
            this.deviceId = deviceId;
            this.deviceName = deviceName;
            this.serialNumber = serialNumber;
            this.firmwareVersion = firmwareVersion;
            this.firmwareIdentifiers = firmwareIdentifiers;
            this.bootloaderVersion = bootloaderVersion;
            
        }
    }

    /// <summary>
    /// Unlike DeviceChangedEventArgs, this does not derive from EventArgs and its fields are
    /// readonly, so the values are fixed once constructed.
    /// </summary>
    public class DeviceFirmwareUpdateStateChangedArgs
    {
        public readonly RenroTorDeviceIdentifier DeviceIdentifier;
        public readonly UpdateState UpdateState;
        public readonly int hashId;
        public DeviceFirmwareUpdateStateChangedArgs(RenroTorDeviceIdentifier deviceIdentifier, UpdateState updateState, int hashId)
        {
            DeviceIdentifier = deviceIdentifier;
            UpdateState = updateState;
            this.hashId = hashId;
        }
        
        

        
    }
    
}

namespace Race_Hub_Scripts.Events
{
    /// <summary>
    /// Setting is typed as the base Enum, so a member of any enum can name the setting, and Value
    /// is object, so receivers must cast it to the type that setting expects; value types stored
    /// here are boxed.
    /// </summary>
    public class RaceHubSettingChangedEventArgs
    {
        public Enum Setting;
        public object Value;
    }
}
