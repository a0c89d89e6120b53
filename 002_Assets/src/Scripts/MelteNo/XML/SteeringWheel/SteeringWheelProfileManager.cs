/*
 * Keeps the loaded steering wheel profiles in memory, keyed by guid, in one component whose Awake
 * publishes it as the static instance the static methods use. Start optionally imports the wheel
 * profile folder, after which AutoImportComplete turns true. A wheel's default profile is found by
 * its file path; when none is held, one is built from the wheel, written to disk and cached.
 * Settings go from a wheel into a held profile and are written back to the path that profile was
 * added with.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.MelteNo;
using Race_Hub_Scripts.MelteNo.Devices.SteeringWheel;
using Race_Hub_Scripts.MelteNo.XML;
using ServicesAndManagers.ProfileManagers;
using UnityEngine;

namespace Race_Hub_Scripts.MelteNo.XML.SteeringWheel
{
    /// <summary>
    /// Steering wheel profiles (XML): imports them from the wheel profile folder, hands out each wheel's
    /// default profile ("Base {wheel} Profile.xml", written from the wheel when missing) and saves the wheel's settings into a profile.
    /// </summary>
    public class SteeringWheelProfileManager : MonoBehaviour, IDeviceProfileManager
    {
        /// <summary>
        /// Set by Awake; the static add, get and save methods dereference it, so they need Awake to
        /// have run first.
        /// </summary>
        private static SteeringWheelProfileManager Instance;
        [SerializeField] private bool _autoImport;

        public bool AutoImport => _autoImport;
        public static bool AutoImportComplete { get; private set; }
        bool IDeviceProfileManager.AutoImportComplete => AutoImportComplete;
        public bool DestroyOnAwake { get; set; }

        /// <summary>
        /// Keyed by profile guid; adding a profile whose guid is already held replaces the entry,
        /// path included.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, DeviceProfileXmlContainer<RenroTorSteeringWheelProfileXML>> _profiles =
            new ConcurrentDictionary<Guid, DeviceProfileXmlContainer<RenroTorSteeringWheelProfileXML>>();

        public static event EventHandler<RenroTorSteeringWheelProfileXML> profileAddedEvent;

        private void Awake()
        {
            // A manager flagged before Awake removes its own object and leaves any earlier
            // Instance in place.
            if (DestroyOnAwake)
            {
                Destroy(gameObject);
            }
            else
            {
                Instance = this;
            }
        }

        private void Start()
        {
            if (_autoImport)
            {
                XMLImportExportService.ImportAllProfilesFromDeviceDirectory(SimDeviceType.SteeringWheel, XmlImportExportType.Profile);
                // Set only after the import call returns; stays false when auto import is off.
                AutoImportComplete = true;
            }
        }

        public static IDeviceProfileManager GetInstance()
        {
            return Instance;
        }

        public static bool GetAutoImport()
        {
            // False both when no manager is awake and when auto import is off.
            return Instance != null && Instance._autoImport;
        }

        private static string GetDefaultFileName(RenroTorSteeringWheel steeringWheel)
        {
            // A wheel named X gives "Base X Profile.xml".
            return "Base " + steeringWheel.GetDeviceName() + " Profile.xml";
        }

        private static string GetDefaultPath(RenroTorSteeringWheel steeringWheel)
        {
            return XMLImportExportService.GetDefaultBaseDirectoryForDeviceType(SimDeviceType.SteeringWheel) + "\\" + GetDefaultFileName(steeringWheel);
        }

        public static RenroTorSteeringWheelProfileXML GetDefaultProfileForSteeringWheel(RenroTorSteeringWheel steeringWheel)
        {
            if (Instance == null)
            {
                return null;
            }

            string path = GetDefaultPath(steeringWheel);
            // Matched by exact path string, so the default is whichever held profile was added
            // with this same path, whatever its guid.
            var container = Instance._profiles.Values.FirstOrDefault(x => x.ProfilePath == path);
            if (container == null)
            {
                var profile = new RenroTorSteeringWheelProfileXML(steeringWheel);
                profile.ValidateValues();
                // On a failed write nothing is cached, so the next call tries to build and write
                // it again.
                if (!XMLImportExportService.ExportXmlToPath(profile, path, false, XmlImportExportType.Profile))
                {
                    ErrorInformer.AddErrorMessage("Unable to export default profile for steering wheel: " + steeringWheel.GetDeviceName());
                    return null;
                }

                container = new DeviceProfileXmlContainer<RenroTorSteeringWheelProfileXML>(profile, path);
                // No profileAddedEvent is raised for a default made here.
                Instance._profiles.AddOrUpdate(profile.guid, container, (guid, xmlContainer) => container);
            }

            // Validated on every return, also when the profile came from the cache.
            container.ProfileXML.ValidateValues();
            return container.ProfileXML;
        }

        public static Guid GetGuidForDefaultProfile(RenroTorSteeringWheel steeringWheel)
        {
            var profile = GetDefaultProfileForSteeringWheel(steeringWheel);
            // Guid.Empty when no default could be had, as with no manager or a failed write.
            return profile?.guid ?? Guid.Empty;
        }

        public void AddProfile(IRenroTorDeviceProfileXML profile, string path, bool triggerEvent = true)
        {
            // Profiles of other device types are ignored without a message.
            if (profile is RenroTorSteeringWheelProfileXML steeringWheelProfile)
            {
                AddProfile(steeringWheelProfile, path, triggerEvent);
            }
        }

        public static void AddProfile(RenroTorSteeringWheelProfileXML profile, string path, bool triggerEvent = true)
        {
            profile.ValidateValues(path);
            var container = new DeviceProfileXmlContainer<RenroTorSteeringWheelProfileXML>(profile, path);
            Instance._profiles.AddOrUpdate(profile.guid, container, (guid, xmlContainer) => container);
            if (triggerEvent)
            {
                // Raised with a null sender, since the event is static.
                profileAddedEvent?.Invoke(null, profile);
            }
        }

        public static RenroTorSteeringWheelProfileXML GetProfile(Guid guid)
        {
            return Instance._profiles.TryGetValue(guid, out var container) ? container.ProfileXML : null;
        }

        public static void SetSettingsToProfileAndSave(Guid profileId, RenroTorSteeringWheel steeringWheel)
        {
            if (!Instance._profiles.TryGetValue(profileId, out var container))
            {
                // An unknown guid only logs with the stack trace; nothing is written.
                ErrorInformer.AddMessageWithTrace($"No profile with guid: {profileId}, was found", Environment.StackTrace);
                return;
            }

            container.ProfileXML.SetSettingsFromSteeringWheel(steeringWheel);
            Instance.SaveProfile(profileId);
        }

        public void SaveProfile(Guid profileId)
        {
            if (!_profiles.TryGetValue(profileId, out var container))
            {
                ErrorInformer.AddMessageWithTrace($"No profile with guid: {profileId}, was found", Environment.StackTrace);
                return;
            }

            // Writes to the path the profile was added or created with.
            XMLImportExportService.ExportXmlToPath(container.ProfileXML, container.ProfilePath, false, XmlImportExportType.Profile);
        }

        public IRenroTorDeviceProfileXML GetProfileGeneric(Guid guid)
        {
            return GetProfile(guid);
        }

        public IEnumerable<IRenroTorDeviceProfileXML> GetAllProfilesGeneric()
        {
            // Enumerates the values held when called, in no set order.
            return _profiles.Values.Select(item => item.ProfileXML);
        }
    }
}
