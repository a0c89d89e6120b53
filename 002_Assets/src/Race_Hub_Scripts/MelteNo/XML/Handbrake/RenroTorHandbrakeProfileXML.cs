/*
 * Holds a handbrake's settings in a form XmlSerializer can write and read as a profile file. The
 * device constructor fills the fields from a connected handbrake through SetSettingsFromHandbrake,
 * and XmlSerializer uses the parameterless constructor. A loaded profile then goes through
 * ValidateValues, which fills a missing guid or brake map and builds DictPedalMapData, which is
 * never serialized. When a path is given and something was repaired, or the stored firmware is
 * older than 1.7.24, the profile is written back to that path.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Serialization;
using Race_Hub_Scripts.MelteNo.DataObjects;
using Race_Hub_Scripts.MelteNo.DataObjects.FirmwareVersions;
using Race_Hub_Scripts.MelteNo.Devices.Handbrake;
using Race_Hub_Scripts.Utils;
using UnityEngine;
using Race_Hub_Scripts.MelteNo.XML.Pedals;
using Race_Hub_Scripts.Services;
using Version = System.Version;

namespace Race_Hub_Scripts.MelteNo.XML.Handbrake
{
    [Serializable, XmlRoot("RaceHubHandbrakeProfile")]
    public class RenroTorHandbrakeProfileXML : IRenroTorDeviceProfileXMLWithClass
    {
        [XmlElement("Brake")]
        public PedalAxisXML brake;
        [XmlElement("PedalMapsUIDataBrake")]
        public PedalMapDataXML brakeMapData;
        [XmlElement("PedalMapToggle")]
        public bool pedalMapToggleState;
        [XmlElement("inputMode")]
        public HandbrakeInputModes inputMode;
        /// <summary>
        /// Defaults to the top of the ushort range, so a file without this element loads with
        /// 65535.
        /// </summary>
        [XmlElement("BrakeCalibrationMax")] public ushort brakeCalibrationMax = UInt16.MaxValue;
        

        /// <summary>
        /// Rebuilt by ValidateValues on every call; null until then, and never written to XML.
        /// </summary>
        [XmlIgnore]
        public Dictionary<PedalPin, PedalMapDataXML> DictPedalMapData;

        /// <summary>
        /// Get-only, so XmlSerializer skips it; only the device constructor sets it, so it is null
        /// on a loaded profile.
        /// </summary>
        public string DefaultFileName { get; }

        public Type ProfileType => this.GetType();
        [XmlElement("HandbrakeClass")]
        public SimDeviceClass DeviceClass { get; set; }
        public SimDeviceManufacturer DeviceManufacturer { get; set; }
        public Guid guid { get; set; }

        public string RaceHubVersion { get; set; }

        public string FirmwareVersion { get; set; }

        public RenroTorHandbrakeProfileXML() { }

        //Constructor to create a new profile from the current plugged in device
        public RenroTorHandbrakeProfileXML(RenroTorHandbrake handbrake)
        {

            DefaultFileName = $"{handbrake.GetDeviceName()} Profile";
            guid = Guid.NewGuid();
            SetSettingsFromHandbrake(handbrake);
        }


        public void SetSettingsFromHandbrake(RenroTorHandbrake handbrake)
        {
            DeviceClass = handbrake.GetDeviceIdentifier().DeviceClass;
            DeviceManufacturer = handbrake.GetDeviceIdentifier().DeviceManufacturer;
            RaceHubVersion = Application.version;
            // Compares exact types, so a subclass of either firmware type matches neither branch
            // and FirmwareVersion keeps its previous value.
            if (handbrake.FirmwareVersion.GetType() == typeof(DateBasedFirmwareVersion))
            {
                FirmwareVersion = ((DateBasedFirmwareVersion)handbrake.FirmwareVersion).Date
                    .ToString(CultureInfo.InvariantCulture);
            }
            else if (handbrake.FirmwareVersion.GetType() == typeof(VersionBasedFirmwareVersion))
            {
                FirmwareVersion = ((VersionBasedFirmwareVersion)handbrake.FirmwareVersion).Version.ToString();
            }

            AnalogSettings aS = handbrake.analogSettings;
            // The handbrake's single axis is read from index 0 of the analog pins.
            AnalogPin brakePin = aS.AnalogPins[0];

            brake = new PedalAxisXML(brakePin);
            brakeCalibrationMax = brakePin.CalibrationMax;

            pedalMapToggleState = brakePin.ResponseCurveActive;
            inputMode = handbrake.InputMode;
                
            brakeMapData = new PedalMapDataXML(brakePin.responseCurveUiData);
        }

        public bool ValidateValues(string path = null)
        {
            bool changed = false;
            // A file without a guid element deserializes to Guid.Empty; such a profile gets a
            // fresh guid and its manufacturer is set to a fixed value.
            if (guid == Guid.Empty)
            {
                guid = Guid.NewGuid();
                changed = true;
                DeviceManufacturer = SimDeviceManufacturer.Calvelin;
            }
            
            if (SetMapDataIfNull())
            {
                changed = true;
            }
            // Rebuilt on every call so the entry points at the current brakeMapData, including one
            // SetMapDataIfNull just created.
            DictPedalMapData = new Dictionary<PedalPin, PedalMapDataXML>()
            {
                { PedalPin.Brake, brakeMapData }
            };
            if (changed && path!=null)
            {
                RaceHubVersion = Application.version;
                XMLImportExportService.ExportXmlToPath(this, path, false, XmlImportExportType.Profile);
            }

            try
            {
                // Example: a stored "1.7.10" parses and is below 1.7.24, so changed becomes true
                // and the profile is re-exported with the current RaceHubVersion. A string that
                // Version.TryParse rejects, such as a date, leaves changed as it was.
                Version legacyFirmwareMinVersion = new(1, 7, 24);

                if (Version.TryParse(FirmwareVersion, out Version currentVersion) && currentVersion < legacyFirmwareMinVersion)
                {
                    changed = true;
                }
            }
            catch (Exception)
            {
                ErrorInformer.AddErrorMessage($"Error parsing firmware version from Handbrake profile at \"{path}\"");
            }

            if (changed && path!=null)
            {
                RaceHubVersion = Application.version;
                XMLImportExportService.ExportXmlToPath(this, path, false, XmlImportExportType.Profile);
            }
            // Returns true on every path, so a repair shows up only through the export to path.
            return true;
        }

        private bool SetMapDataIfNull()
        {
            bool changed = false;

            // Only a missing map is replaced, with the default response curve; an existing map is
            // left untouched.
            if (brakeMapData == null)
            {
                brakeMapData =
                    new PedalMapDataXML(AnalogPin.DefaultResponseCurveEntries);
                changed = true;
            }

            return changed;
        }
    }
}
