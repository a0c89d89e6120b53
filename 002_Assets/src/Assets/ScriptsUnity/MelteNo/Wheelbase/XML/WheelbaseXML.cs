/*
 * XML form of a wheelbase profile. The constructors copy the name, settings, raw byte store,
 * device identity and version strings from a live or stored profile, and XmlSerializer writes the
 * result. After one is read back, ValidateValues and ToWheelbaseProfile rebuild a
 * WheelbaseProfile. The first 16 bytes of the byte store carry the profile GUID, which is mirrored
 * in the guid property: read from the bytes on creation and written back to them on validation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using Race_Hub_Scripts.MelteNo.DataObjects.FirmwareVersions;
using Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase;
using Race_Hub_Scripts.MelteNo.Devices.Wheelbase;
using Race_Hub_Scripts.MelteNo.XML.Wheelbase;
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.Utils;
using UnityEngine;

namespace Race_Hub_Scripts.MelteNo.XML.Wheelbase
{
    [Serializable]
    [XmlRoot("RaceHubWheelbasePreset")]
    public class WheelbaseProfileXML : IRenroTorDeviceProfileXMLWithClass
    {
        [XmlElement("Name")]
        public string name;
        /// <summary>
        /// The settings dictionary is stored as a list of pairs, because XmlSerializer cannot
        /// serialize dictionaries.
        /// </summary>
        [XmlArray("ProfileSettings"), XmlArrayItem("Setting")]
        public List<SerializableKeyValuePair<WheelbaseProfileSettings, int>> settings;

        /// <summary>
        /// Each byte becomes its own Data element.
        /// </summary>
        [XmlArray("ExtraData"), XmlArrayItem("Data")]
        public byte[] byteStore;
        
        [XmlIgnore]
        public string DefaultFileName { get; set; }
        
        /// <summary>
        /// Get-only, so XmlSerializer does not write it.
        /// </summary>
        public Type ProfileType => this.GetType();
        public SimDeviceClass DeviceClass { get; set; }
        public SimDeviceManufacturer DeviceManufacturer { get; set; }

        public Guid guid { get; set; }
        
        public string RaceHubVersion { get; set; }
        
        public string FirmwareVersion { get; set; }

        public WheelbaseProfileXML() { }

        /// <summary>
        /// Intended for serializing a live profile. Meant for use before serialization.
        /// </summary>
        public WheelbaseProfileXML(int profileIndex, RenroTorWheelbase wheelbase)
        {
            if (!wheelbase.Profiles.TryGetValue(profileIndex, out var profile))
            {
                // The reported maximum counts profiles whose ProfileIndexFw is below 91. On this
                // branch every field keeps its default value.
                ErrorInformer.AddMessageWithTrace($"Incorrect profile index: {profileIndex} | Max is " + 
                                                  $"{wheelbase.Profiles.Count(x => x.Value.ProfileIndexFw < 91)}", Environment.StackTrace);
                return;
            }
            CreateGUIDIfMissing(profile);

            SetSettingsFromProfile(profile, wheelbase);
        }

        /// <summary>
        /// Intended for serializing a stored profile. Meant for use before serialization.
        /// </summary>
        public WheelbaseProfileXML(WheelbaseProfile profile, RenroTorWheelbase wheelbase)
        {
            CreateGUIDIfMissing(profile);

            SetSettingsFromProfile(profile, wheelbase);
        }

        /// <summary>
        /// Reads the GUID from the first 16 bytes, so the byte store must hold at least 16 bytes.
        /// Guid.Empty is replaced by a fresh GUID, and the bytes themselves are left unchanged.
        /// </summary>
        private void CreateGUIDIfMissing(WheelbaseProfile profile)
        {
            Guid profileGUID = new Guid(profile.ByteStore[..16]);
            guid = profileGUID.Equals(Guid.Empty) ?
                System.Guid.NewGuid() : profileGUID;
        }

        public void SetSettingsFromProfile(WheelbaseProfile profile, RenroTorWheelbase wheelbase)
        {
            var deviceIdentifier = wheelbase.GetDeviceIdentifier();
            
            DefaultFileName = $"Wheelbase Preset - {profile.Name}";
            DeviceClass = deviceIdentifier.DeviceClass;
            DeviceManufacturer = deviceIdentifier.DeviceManufacturer;

            name = profile.Name;
            // Assigns the same array, so ValidateValues writing the GUID later also changes the
            // source profile's bytes.
            byteStore = profile.ByteStore;
            RaceHubVersion = Application.version;
            // The cast throws InvalidCastException if the firmware version is of another kind.
            FirmwareVersion = ((VersionBasedFirmwareVersion)wheelbase.FirmwareVersion).Version.ToString();
            // Settings are copied into a new list, so later changes to the profile's dictionary do
            // not show up here.
            settings = SerializableKeyValuePair<WheelbaseProfileSettings, int>.ListFromDictionary(profile.Settings);
        }

        /// <summary>
        /// If guid differs from the GUID in the first 16 bytes, guid's 16 bytes are written into
        /// byteStore through ArrayUtil.Set. It returns true in every case.
        /// </summary>
        public bool ValidateValues(string path = null)
        {
            Guid profileGUID = new Guid(byteStore[..16]);
            if (!guid.Equals(profileGUID))
            {
                ArrayUtil.Set(byteStore, guid.ToByteArray());
            }
            
            return true;
        }

        public WheelbaseProfile ToWheelbaseProfile()
        {
            // Settings are applied one by one through SetSetting. The byte array is shared with
            // this object, and hasNewGuid and Dirty are set to false.
            var profile = new WheelbaseProfile(65535);
            
            foreach (var setting in settings)
            {
                profile.SetSetting(setting.Key, setting.Value);
            }

            profile.ByteStore = byteStore;
            profile.guid = guid;
            profile.hasNewGuid = false;
            profile.Name = name;
            profile.Dirty = false;
            
            return profile;
        }
    }
}
