/*
 * Holds the throttle, brake and clutch settings of a pedal set in a form XmlSerializer can write
 * and read as a profile file. The device constructor copies each axis, its response-curve UI data
 * and the brake variant from a connected pedal set through SetSettingsFromPedal. A loaded profile
 * goes through ValidateValues, which fills a missing guid or map and builds DictPedalMapData. When
 * a path is given and something was repaired, the profile is written back there with the current
 * application version.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Serialization;
using Race_Hub_Scripts.MelteNo.DataObjects;
using Race_Hub_Scripts.MelteNo.DataObjects.FirmwareVersions;
using Race_Hub_Scripts.MelteNo.Devices.Pedals;
using Race_Hub_Scripts.Services.Analog;
using Race_Hub_Scripts.Utils;
using UnityEngine;

namespace Race_Hub_Scripts.MelteNo.XML.Pedals
{
    [Serializable, XmlRoot("RaceHubPedalProfile")]
    public class RenroTorPedalProfileXML : IRenroTorDeviceProfileXMLWithClass
    {
        [XmlElement("Throttle")]
        public PedalAxisXML throttle;
        [XmlElement("Brake")]
        public PedalAxisXML brake;
        [XmlElement("Clutch")]
        public PedalAxisXML clutch;
        [XmlElement("PedalMapsUIDataThrottle")]
        public PedalMapDataXML throttleMapData;
        [XmlElement("PedalMapsUIDataBrake")]
        public PedalMapDataXML brakeMapData;
        [XmlElement("PedalMapsUIDataClutch")]
        public PedalMapDataXML clutchMapData;
        [XmlElement("PedalMapToggle")]
        public bool pedalMapToggleState;
        /// <summary>
        /// Defaults to the top of the ushort range, so a file without this element loads with
        /// 65535.
        /// </summary>
        [XmlElement("BrakeCalibrationMax")] public ushort brakeCalibrationMax = UInt16.MaxValue;
        /// <summary>
        /// A file without this element keeps BrakeVariantUndefined.
        /// </summary>
        [XmlElement("BrakeVariant")]
        public PedalBrakeVariant brakeVariant = PedalBrakeVariant.BrakeVariantUndefined;

        /// <summary>
        /// Keyed by PedalPin for all three axes; built only in ValidateValues and never written to
        /// XML.
        /// </summary>
        [XmlIgnore]
        public Dictionary<PedalPin, PedalMapDataXML> DictPedalMapData;

        /// <summary>
        /// Get-only, so XmlSerializer skips it; only the device constructor sets it, so it is null
        /// on a loaded profile.
        /// </summary>
        public string DefaultFileName { get; }

        public Type ProfileType => this.GetType();
        [XmlElement("PedalClass")]
        public SimDeviceClass DeviceClass { get; set; }
        public SimDeviceManufacturer DeviceManufacturer { get; set; }
        public Guid guid { get; set; }

        public string RaceHubVersion { get; set; }

        public string FirmwareVersion { get; set; }

        public RenroTorPedalProfileXML() { }

        //Constructor to create a new profile from the current plugged in device
        public RenroTorPedalProfileXML(RenroTorPedal pedals)
        {

            DefaultFileName = $"{pedals.GetDeviceName()} Profile";
            guid = Guid.NewGuid();
            SetSettingsFromPedal(pedals);
        }


        public void SetSettingsFromPedal(RenroTorPedal pedals)
        {
            DeviceClass = pedals.GetDeviceIdentifier().DeviceClass;
            DeviceManufacturer = pedals.GetDeviceIdentifier().DeviceManufacturer;
            RaceHubVersion = Application.version;
            // Compares exact types, so a subclass of either firmware type matches neither branch
            // and FirmwareVersion keeps its previous value.
            if (pedals.FirmwareVersion.GetType() == typeof(DateBasedFirmwareVersion))
            {
                FirmwareVersion = ((DateBasedFirmwareVersion)pedals.FirmwareVersion).Date
                    .ToString(CultureInfo.InvariantCulture);
            }
            else if (pedals.FirmwareVersion.GetType() == typeof(VersionBasedFirmwareVersion))
            {
                FirmwareVersion = ((VersionBasedFirmwareVersion)pedals.FirmwareVersion).Version.ToString();
            }

            AnalogSettings aS = pedals.analogSettings;
            // PedalPin values double as indexes into AnalogPins, so the enum order has to match
            // the pin order.
            AnalogPin throttlePin = aS.AnalogPins[(int)PedalPin.Throttle];
            AnalogPin brakePin = aS.AnalogPins[(int)PedalPin.Brake];
            AnalogPin clutchPin = aS.AnalogPins[(int)PedalPin.Clutch];
                
            throttle = new PedalAxisXML(throttlePin);
            brake = new PedalAxisXML(brakePin);
            clutch = new PedalAxisXML(clutchPin);
            brakeCalibrationMax = brakePin.CalibrationMax;
            brakeVariant = pedals.ActualMechLayout.BrakeVariant;

            // One toggle is stored for all three axes, and it is read from the throttle pin only.
            pedalMapToggleState = throttlePin.ResponseCurveActive;
                
            throttleMapData = new PedalMapDataXML(throttlePin.responseCurveUiData);
            brakeMapData = new PedalMapDataXML(brakePin.responseCurveUiData);
            clutchMapData = new PedalMapDataXML(clutchPin.responseCurveUiData);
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
            // Rebuilt on every call so the three entries point at the current map objects,
            // including defaults just created. A later reassignment of a map field is not
            // reflected here until the next call.
            DictPedalMapData = new Dictionary<PedalPin, PedalMapDataXML>()
            {
                { PedalPin.Throttle, throttleMapData },
                { PedalPin.Brake, brakeMapData },
                { PedalPin.Clutch, clutchMapData },
            };
            // Example: a file missing only clutchMapData gets a default clutch map and changed is
            // true. With a non-null path the file is re-exported; with a null path nothing is
            // written and the repair lives only in memory.
            if (changed && path!=null)
            {
                RaceHubVersion = Application.version;
                XMLImportExportService.ExportXmlToPath(this, path, false, XmlImportExportType.Profile);
            }
            // Returns true on every path, so a repair shows up only through the export to path.
            return true;
        }

        /// <summary>
        /// Checks each map on its own, so any subset of missing maps is filled and a fill of any
        /// one of them reports a change.
        /// </summary>
        private bool SetMapDataIfNull()
        {
            bool changed = false;
            if (throttleMapData == null)
            {
                throttleMapData =
                    new PedalMapDataXML(AnalogPin.DefaultResponseCurveEntries);
                changed = true;
            }

            if (brakeMapData == null)
            {
                brakeMapData =
                    new PedalMapDataXML(AnalogPin.DefaultResponseCurveEntries);
                changed = true;
            }

            if (clutchMapData == null)
            {
                clutchMapData =
                    new PedalMapDataXML(AnalogPin.DefaultResponseCurveEntries);
                changed = true;
            }

            return changed;
        }
    }
}
