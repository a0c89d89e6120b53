/*
 * Keeps the pedal profile table: loaded profiles keyed by GUID with their save paths. AddProfile
 * fills it, and on first request a default is created and exported from a serialized template. All
 * static methods go through the Instance set in Awake. SetSettingsToProfileAndSave copies pedal
 * settings and saves on the calling thread, with no deferral to Update.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using MyBox;
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.MelteNo;
using Race_Hub_Scripts.MelteNo.DataObjects;
using Race_Hub_Scripts.MelteNo.Devices.Pedal;
using Race_Hub_Scripts.MelteNo.XML;
using Race_Hub_Scripts.MelteNo.XML.Pedals;
using UnityEngine;
using Application = UnityEngine.Device.Application;

namespace ServicesAndManagers.ProfileManagers
{
    public partial class PedalProfileManager : MonoBehaviour, IDeviceProfileManager, ISerializationCallbackReceiver
    {
        /// <summary>
        /// Set in Awake unless DestroyOnAwake is set; static members throw if used before that.
        /// </summary>
        private static PedalProfileManager Instance;
        /// <summary>
        /// When true, Start imports all pedal profiles and GetDefaultProfileForPedal uses the
        /// in-memory table instead of re-reading the default file.
        /// </summary>
        [SerializeField] private bool _autoImport;
        
        public bool AutoImport => _autoImport;

        public static readonly string DefaultProfileFileName = "Default Pedal Profile.xml";
        public static readonly Guid DefaultProfileGuid = Guid.Parse("cb0ac7fb-0aba-4033-a9cf-d05aa75d5ac7");
        
        public static Guid GuidProductionTester = new Guid("cb0ac7fb-0aba-4033-a9cf-d05aa75d5ac7");
        /// <summary>
        /// Shown read-only in the inspector; the constructor fills it from DefaultProfileGuid.
        /// </summary>
        [ReadOnly] public string guidProductionTester;
    
        /// <summary>
        /// Templates per pedal identifier; lookups take the first match.
        /// </summary>
        [SerializeField] private PedalDefaultProfileXmlContainer[] _defaultProfiles;
        /// <summary>
        /// Created in the constructor, so it exists before Awake.
        /// </summary>
        private ConcurrentDictionary<Guid, DeviceProfileXmlContainer<RenroTorPedalProfileXML>> _profiles;

        /// <summary>
        /// Raised with a null sender after each AddProfile with triggerEvent set, for new and
        /// replaced GUIDs alike.
        /// </summary>
        public static event EventHandler<RenroTorPedalProfileXML> profileAddedEvent;

        /// <summary>
        /// Set only after the Start import returns.
        /// </summary>
        public bool AutoImportComplete { get; private set; }
        public bool DestroyOnAwake { get; set; }

        public PedalProfileManager()
        {
            guidProductionTester = DefaultProfileGuid.ToString();
            _profiles = new ConcurrentDictionary<Guid, DeviceProfileXmlContainer<RenroTorPedalProfileXML>>();
        }

        private void Awake()
        {
            if (DestroyOnAwake)
            {
                Destroy(gameObject);
            }
            else
            {
                Instance = this;
            }
            // Version stamped into default profiles when they are written.
            appVersion = UnityEngine.Application.unityVersion;
        }
        
        private void Start()
        {
            if (_autoImport)
            {
                XMLImportExportService.ImportAllProfilesFromDeviceDirectory(SimDeviceType.Pedal,
                    XmlImportExportType.Profile);
                AutoImportComplete = true;
            }
        }

        public static IDeviceProfileManager GetInstance()
        {
            return Instance;
        }

        /// <summary>
        /// Returns the stored default profile for the pedal, creating and exporting it from its
        /// template when the table lacks it; returns null if no template matches or creation fails.
        /// </summary>
        public static RenroTorPedalProfileXML GetDefaultProfileForPedal(RenroTorPedal pedal)
        {
            var pedalProfile = Instance._defaultProfiles.FirstOrDefault(x => x.Identifier.Equals(pedal.GetDeviceIdentifier()));
            if(pedalProfile == null)
            {
                Debug.LogError("No default profile found for pedal with identifier:" + pedal.GetDeviceIdentifier());
                return null;
            }
            
            if (false == Instance._autoImport)
            {
                //the one we have in memory is not reliable, so we need to import again
                var filename = XMLImportExportService.GetDefaultDirectoryForDeviceType(SimDeviceType.Pedal) + "\\" + pedalProfile.GetDefaultFileName(pedal);
                XMLImportExportService.ImportFromPath(filename);
            }

            // Ensures the template carries a parseable GUID before it is used as a lookup key.
            if(false == Guid.TryParse(pedalProfile.guidStr, out _))
            {
                pedalProfile.guidStr = Guid.NewGuid().ToString();
            }

            if(string.IsNullOrEmpty(pedalProfile.guidStr) || false == Instance._profiles.ContainsKey(pedalProfile.Guid))
            {
                if(Instance.CreateDefaultProfileIfMissing(pedal) == false)
                {
                    return null;
                }
            }

            // Validated on every fetch, including profiles that were already loaded.
            var ret = Instance._profiles[pedalProfile.Guid].ProfileXML;
            ret.ValidateValues();
            return ret;
        }
        
        
        /// <summary>
        /// True only when this call exported the template and stored it; false for no template, a
        /// GUID already present, or an export failure.
        /// </summary>
        private bool CreateDefaultProfileIfMissing(RenroTorPedal pedal)
        {
            var pedalIdentifier = pedal.GetDeviceIdentifier();
            var defaultProfile = _defaultProfiles.FirstOrDefault(x => x.Identifier.Equals(pedalIdentifier));
            if(defaultProfile == null)
            {
                ErrorInformer.AddErrorMessage("No default profile found for pedal with identifier:" + pedalIdentifier);
                return false;
            }

            // A GUID already present is treated as failure without an error message.
            if (Instance._profiles.ContainsKey(defaultProfile.Guid))
            {
                return false;
            }

            if(false == Guid.TryParse(defaultProfile.guidStr, out _))
            {
                defaultProfile.guidStr = Guid.NewGuid().ToString();
            }
            
            defaultProfile.ProfileXML.ValidateValues();
            defaultProfile.ProfileXML.RaceHubVersion = appVersion;
            string path = XMLImportExportService.GetDefaultBaseDirectoryForDeviceType(SimDeviceType.Pedal) + "\\" + defaultProfile.GetDefaultFileName(pedal);
            var success = XMLImportExportService.ExportXmlToPath(defaultProfile.ProfileXML, path, false, XmlImportExportType.Profile);
            if(success)
            {
                DeviceProfileXmlContainer<RenroTorPedalProfileXML> container = new DeviceProfileXmlContainer<RenroTorPedalProfileXML>(defaultProfile.ProfileXML, path);
                // Overwrites any entry under the same GUID with the new container.
                Instance._profiles.AddOrUpdate(container.ProfileXML.guid, container, (guid, xmlContainer) => container);
            }
            else
            {
                ErrorInformer.AddErrorMessage("Unable to export default profile for pedal with identifier:" + pedalIdentifier);
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Exact runtime type match only; anything else is dropped without error.
        /// </summary>
        public void AddProfile(IRenroTorDeviceProfileXML profile, string path, bool triggerEvent = true)
        {
            if(profile.GetType() != typeof(RenroTorPedalProfileXML))
            {
                return;
            }
            
            AddProfile((RenroTorPedalProfileXML) profile, path, triggerEvent);
        }
        
        public static void AddProfile(RenroTorPedalProfileXML profile, string path, bool triggerEvent = true)
        {
            // Validates with the source path before storing; an existing entry with the same GUID
            // is replaced by a fresh container.
            profile.ValidateValues(path);
            DeviceProfileXmlContainer<RenroTorPedalProfileXML> container = Instance._profiles.AddOrUpdate(profile.guid, new DeviceProfileXmlContainer<RenroTorPedalProfileXML>(profile, path),
                (guid, container) =>
                {
                    container = new DeviceProfileXmlContainer<RenroTorPedalProfileXML>(profile, path);
                    return container;
                });
            
            if(triggerEvent && container != null)
            {
                OnProfileAddedEvent(container.ProfileXML);
            }
        }

        /// <summary>
        /// Copies the pedal's settings into the stored profile and exports it to its recorded path.
        /// An unknown GUID logs a traced error and nothing is written.
        /// </summary>
        public static void SetSettingsToProfileAndSave(Guid profileId, RenroTorPedal pedal)
        {
            if(Instance._profiles.ContainsKey(profileId) == false)
            {
                ErrorInformer.AddMessageWithTrace($"No profile with guid: {profileId}, was found", Environment.StackTrace);
                return;
            }
            Instance._profiles[profileId].ProfileXML.SetSettingsFromRenroTorPedal(pedal);
            SaveProfileStatic(profileId);
        }

        /// <summary>
        /// Guid.Empty means no template matches the pedal.
        /// </summary>
        public static Guid GetGuidForDefaultProfile(RenroTorPedal pedal)
        {
            var defaultProfile = GetDefaultProfile(pedal);
            if(defaultProfile == null)
            {
                Debug.LogError("No default profile found for pedal with identifier:" + pedal.GetDeviceIdentifier());
                return Guid.Empty;
            }
            return defaultProfile.Guid;
        }

        private static PedalDefaultProfileXmlContainer GetDefaultProfile(RenroTorPedal pedal)
        {
            return Instance._defaultProfiles.FirstOrDefault(x => x.Identifier.Equals(pedal.GetDeviceIdentifier()));
        }

        /// <summary>
        /// Loaded profiles win over templates with the same GUID; returns null when neither has it.
        /// </summary>
        public static RenroTorPedalProfileXML GetProfile(Guid guid)
        {
            if(Instance._profiles.TryGetValue(guid, out var container))
            {
                return container.ProfileXML;
            }

            foreach (var defaultProfile in Instance._defaultProfiles)
            {
                if(defaultProfile.ProfileXML.guid == guid)
                {
                    return defaultProfile.ProfileXML;
                }
            }

            return null;
        }

        /// <summary>
        /// Writes to the path recorded when the profile was added or created as a default.
        /// </summary>
        public static void SaveProfileStatic(Guid profileId)
        {
            if(false == Instance._profiles.ContainsKey(profileId))
            {
                ErrorInformer.AddMessageWithTrace($"No profile with guid: {profileId}, was found", Environment.StackTrace);
                return;
            }
            
            DeviceProfileXmlContainer<RenroTorPedalProfileXML> container = Instance._profiles[profileId];
            XMLImportExportService.ExportXmlToPath(container.ProfileXML, container.ProfilePath, false, XmlImportExportType.Profile);
        }
        public void SaveProfile(Guid profileId)
        {
            SaveProfileStatic(profileId);
        }

        private static void OnProfileAddedEvent(RenroTorPedalProfileXML e)
        {
            profileAddedEvent?.Invoke(null, e);
        }

        /// <summary>
        /// Serialized with the component, but Awake replaces it with the running Unity version.
        /// </summary>
        [SerializeField] private string appVersion;
        /// <summary>
        /// Before Unity serializes, templates lacking a parseable guidStr receive a new random GUID
        /// that is then stored with them.
        /// </summary>
        public void OnBeforeSerialize()
        {
            foreach (var defaultProfile in _defaultProfiles)
            {
                if (false == Guid.TryParse(defaultProfile.guidStr, out _))
                {
                    defaultProfile.guidStr = Guid.NewGuid().ToString();
                }
            }
        }

        public void OnAfterDeserialize()
        {
        }

        /// <summary>
        /// Throws when no instance has awoken, since it reads Instance directly.
        /// </summary>
        public static bool GetAutoImportComplete()
        {
            return Instance.AutoImportComplete;
        }
    }
}
