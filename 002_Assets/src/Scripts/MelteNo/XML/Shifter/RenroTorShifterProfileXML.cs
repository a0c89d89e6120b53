/*
 * Captures a shifter's identity, firmware version and input mode into a serializable profile. The
 * device constructor gives the profile a new GUID and a default file name, then copies settings;
 * SetSettingsFromShifter can be called again later to refresh them. ValidateValues repairs a
 * loaded profile that has no GUID and, when given a path, writes it back.
 */
using System;
using System.Globalization;
using System.Xml.Serialization;
using Mediators.Shifter;
using Race_Hub_Scripts.MelteNo.DataObjects.FirmwareVersions;
using Race_Hub_Scripts.MelteNo.Devices.Shifter;
using Race_Hub_Scripts.Services;
using UnityEngine;

namespace Race_Hub_Scripts.MelteNo.XML.Shifter
{
    [Serializable]
    [XmlRoot("RaceHubShifterProfile")]
    public class RenroTorShifterProfileXML : IRenroTorDeviceProfileXMLWithClass
    {
        [XmlElement("ShifterClass")] public SimDeviceClass DeviceClass { get; set; }

        public SimDeviceManufacturer DeviceManufacturer { get; set; }
        public Guid guid { get; set; }

        public string RaceHubVersion { get; set; }
        public string FirmwareVersion { get; set; }

        /// <summary>
        /// Get-only, so XmlSerializer does not write it; only the device constructor sets it, and
        /// it is null on a profile read from XML.
        /// </summary>
        public string DefaultFileName { get; }

        public Type ProfileType => GetType();

        [XmlElement("inputMode")] public ShifterInputModes inputMode;

        public RenroTorShifterProfileXML()
        {
        }

        public RenroTorShifterProfileXML(RenroTorShifter shifter)
        {
            DefaultFileName = shifter.GetDeviceName() + " Profile";
            guid = Guid.NewGuid();
            SetSettingsFromShifter(shifter);
        }

        public void SetSettingsFromShifter(RenroTorShifter shifter)
        {
            DeviceClass = shifter.GetDeviceIdentifier().DeviceClass;

            DeviceManufacturer = shifter.GetDeviceIdentifier().DeviceManufacturer;
            RaceHubVersion = Application.version;

            // Exact runtime type checks: a date-based version is stored as its invariant-culture
            // date string, a version-based one as its version string, and any other type leaves
            // FirmwareVersion unchanged.
            if (shifter.FirmwareVersion.GetType() == typeof(DateBasedFirmwareVersion))
                FirmwareVersion = ((DateBasedFirmwareVersion) shifter.FirmwareVersion).Date.ToString(CultureInfo.InvariantCulture);
            else if (shifter.FirmwareVersion.GetType() == typeof(VersionBasedFirmwareVersion))
                FirmwareVersion = ((VersionBasedFirmwareVersion) shifter.FirmwareVersion).Version.ToString();

            inputMode = shifter.InputMode;
        }

        public bool ValidateValues(string path = null)
        {
            var doSave = false;

            // A profile read without a GUID element keeps Guid.Empty; it gets a new GUID and a
            // fixed manufacturer value, and is marked for saving.
            if (guid == Guid.Empty)
            {
                guid = Guid.NewGuid();
                doSave = true;
                DeviceManufacturer = SimDeviceManufacturer.Calvelin;
            }

            if (doSave && path != null)
            {
                RaceHubVersion = Application.version;
                XMLImportExportService.ExportXmlToPath(this, path, false, XmlImportExportType.Profile);
            }


            // Always reports the profile as usable, whether or not anything was repaired.
            return true;
        }
    }
}
