/*
 * Keeps an in-memory table of handbrake profiles keyed by GUID, each paired with the file path it
 * is exported back to. The static methods reach this table through the single Instance set in
 * Awake. Profiles enter the table through AddProfile. Default profiles are built from serialized
 * per-device templates, written to disk and added when GetDefaultProfileForHandbrake finds them
 * missing. Settings from a handbrake are copied into a stored profile and saved to that profile's
 * own path; a request made off the main thread is parked in two fields and completed by the next
 * Update.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using MyBox;
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.MelteNo;
using Race_Hub_Scripts.MelteNo.DataObjects;
using Race_Hub_Scripts.MelteNo.Devices.Handbrake;
using Race_Hub_Scripts.MelteNo.XML;
using Race_Hub_Scripts.MelteNo.XML.Handbrake;
using UnityEngine;
using Application = UnityEngine.Device.Application;

namespace ServicesAndManagers.ProfileManagers
{
    public partial class HandbrakeProfileManager : MonoBehaviour, IDeviceProfileManager, ISerializationCallbackReceiver
    {
        /// <summary>
        /// Set by Awake unless DestroyOnAwake is set; every static method below dereferences it, so
        /// they only work after a non-destroyed instance has awoken.
        /// </summary>
        private static HandbrakeProfileManager Instance;
        /// <summary>
        /// When true, Start imports every handbrake profile from the device directory, and
        /// GetDefaultProfileForHandbrake skips its re-import of the default file.
        /// </summary>
        [SerializeField] private bool _autoImport;
        
        public bool AutoImport => _autoImport;

        public static readonly string DefaultProfileFileName = "Default Handbrake Profile.xml";
        public static readonly Guid DefaultProfileGuid;
        /// <summary>
        /// Turns true only after the Start import call returns; it stays false when auto import is
        /// off.
        /// </summary>
        public bool AutoImportComplete { get; private set; }
        /// <summary>
        /// Read in Awake, so it must be set before the component awakes to make it destroy its game
        /// object instead of becoming Instance.
        /// </summary>
        public bool DestroyOnAwake { get; set; }

        public static readonly Guid GuidProductionTester = Guid.Parse("cb0ac7fb-0aba-4033-a9cf-d05aa75d5ac7");
        [ReadOnly] public string guidProductionTester;
    
        /// <summary>
        /// Serialized per-device templates matched by device identifier; lookups take the first
        /// entry whose Identifier equals the handbrake's, so later duplicates are never reached.
        /// </summary>
        [SerializeField] private HandbrakeDefaultProfileXmlContainer[] _defaultProfiles;
        /// <summary>
        /// Loaded profiles keyed by profile GUID, each with its save path; created in the
        /// constructor so it exists before Awake or any static call.
        /// </summary>
        private ConcurrentDictionary<Guid, DeviceProfileXmlContainer<RenroTorHandbrakeProfileXML>> _profiles;

        /// <summary>
        /// Raised with a null sender for every AddProfile call that has triggerEvent set, whether
        /// the GUID was new or replaced an existing entry.
        /// </summary>
        public static event EventHandler<RenroTorHandbrakeProfileXML> profileAddedEvent;

        public HandbrakeProfileManager()
        {
            guidProductionTester = GuidProductionTester.ToString();
            _profiles = new ConcurrentDictionary<Guid, DeviceProfileXmlContainer<RenroTorHandbrakeProfileXML>>();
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
            // Stamped into RaceHubVersion of default profiles written by
            // CreateDefaultProfileIfMissing; it is set even on an instance that is being
            // destroyed.
            appVersion = UnityEngine.Application.unityVersion;
        }
        
        private void Start()
        {
            if (_autoImport)
            {
                XMLImportExportService.ImportAllProfilesFromDeviceDirectory(SimDeviceType.Handbrake,
                    XmlImportExportType.Profile);
                AutoImportComplete = true;
            }
        }
        
        private void Update()
        {
            // The handbrake reference doubles as the pending flag: non-null means a deferred save
            // is waiting, and Update runs on the main thread, so the call below completes it
            // directly.
            if (handbrakeToSaveFromFromAsync != null)
            {
                SetSettingsToProfileAndSave(guidToSaveFromAsync, handbrakeToSaveFromFromAsync);
                // Cleared after the save so the same request is not repeated next frame.
                handbrakeToSaveFromFromAsync = null;
            }
        }

        public static IDeviceProfileManager GetInstance()
        {
            return Instance;
        }

        /// <summary>
        /// Finds the template by identifier and re-reads the default file from disk when auto
        /// import is off. It then makes sure the template has a parseable GUID and creates and
        /// exports the default if the table lacks it. It returns the stored copy after validation,
        /// or null when no template matches or creation fails.
        /// </summary>
        public static RenroTorHandbrakeProfileXML GetDefaultProfileForHandbrake(RenroTorHandbrake handbrake)
        {
            var pedalProfile = Instance._defaultProfiles.FirstOrDefault(x => x.Identifier.Equals(handbrake.GetDeviceIdentifier()));
            if(pedalProfile == null)
            {
                Debug.LogError("No default profile found for pedal with identifier:" + handbrake.GetDeviceIdentifier());
                return null;
            }

            if (false == Instance._autoImport)
            {
                //the one we have in memory is not reliable, so we need to import again
                var filename = XMLImportExportService.GetDefaultDirectoryForDeviceType(SimDeviceType.Handbrake) + "\\" + pedalProfile.GetDefaultFileName(handbrake);
                XMLImportExportService.ImportFromPath(filename);
            }
            
            // A template whose guidStr does not parse gets a fresh random GUID, so the check below
            // compares against a valid key.
            if(false == Guid.TryParse(pedalProfile.guidStr, out _))
            {
                pedalProfile.guidStr = Guid.NewGuid().ToString();
            }
            
            if(string.IsNullOrEmpty(pedalProfile.guidStr) || false == Instance._profiles.ContainsKey(pedalProfile.Guid))
            {
                if(Instance.CreateDefaultProfileIfMissing(handbrake) == false)
                {
                    return null;
                }
            }

            // Reached only when the key was present or creation just succeeded; ValidateValues
            // runs on every fetch, not only on creation.
            var ret = Instance._profiles[pedalProfile.Guid].ProfileXML;
            ret.ValidateValues();
            return ret;
        }
        
        
        /// <summary>
        /// Writes the matching template under the device's base directory and stores it in the
        /// table. Returns true only when the export succeeded and the entry was stored. Returns
        /// false when no template matches, the table already holds its GUID, or the export fails;
        /// of these cases, only the one with the GUID already present is not reported through
        /// ErrorInformer.
        /// </summary>
        private bool CreateDefaultProfileIfMissing(RenroTorHandbrake handbrake)
        {
            var handbrakeIdentifier = handbrake.GetDeviceIdentifier();
            var defaultProfile = _defaultProfiles.FirstOrDefault(x => x.Identifier.Equals(handbrakeIdentifier));
            if(defaultProfile == null)
            {
                ErrorInformer.AddErrorMessage("No default profile found for pedal with identifier:" + handbrakeIdentifier);
                return false;
            }

            // An existing entry is left untouched and counted as a failure, so a true result only
            // comes from a profile this call created.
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
            var path = XMLImportExportService.GetDefaultBaseDirectoryForDeviceType(SimDeviceType.Handbrake) + "\\" + defaultProfile.GetDefaultFileName(handbrake);
            var success = XMLImportExportService.ExportXmlToPath(defaultProfile.ProfileXML, path, false, XmlImportExportType.Profile);
            if(success)
            {
                var container =
                    new DeviceProfileXmlContainer<RenroTorHandbrakeProfileXML>(defaultProfile.ProfileXML, path);
                // The update delegate returns the new container, so any entry already under this
                // GUID is replaced.
                Instance._profiles.AddOrUpdate(container.ProfileXML.guid, container, (guid, xmlContainer) => container);
            }
            else
            {
                ErrorInformer.AddErrorMessage("Unable to export default profile for pedal with identifier:" + handbrakeIdentifier);
                return false;
            }

            return true;
        }


        /// <summary>
        /// Accepts only an object whose runtime type is exactly RenroTorHandbrakeProfileXML; other
        /// device profiles and subclasses are ignored without error.
        /// </summary>
        public void AddProfile(IRenroTorDeviceProfileXML profile, string path, bool triggerEvent = true)
        {
            if(profile.GetType() != typeof(RenroTorHandbrakeProfileXML))
            {
                return;
            }
            
            AddProfile((RenroTorHandbrakeProfileXML) profile, path, triggerEvent);
        }
        
        /// <summary>
        /// Validates against the source path, then stores a new container under the profile's GUID,
        /// replacing any earlier one; AddOrUpdate returns the container that ended up stored, and
        /// its profile is what the event reports.
        /// </summary>
        public static void AddProfile(RenroTorHandbrakeProfileXML profile, string path, bool triggerEvent = true)
        {
            profile.ValidateValues(path);
            var container = Instance._profiles.AddOrUpdate(profile.guid, new DeviceProfileXmlContainer<RenroTorHandbrakeProfileXML>(profile, path),
                (guid, container) =>
                {
                    container = new DeviceProfileXmlContainer<RenroTorHandbrakeProfileXML>(profile, path);
                    return container;
                });
            
            if(triggerEvent && container != null)
            {
                OnProfileAddedEvent(container.ProfileXML);
            }
        }

        /// <summary>
        /// Pending deferred save: there is one slot only, so a second request before the next
        /// Update overwrites the first.
        /// </summary>
        private Guid guidToSaveFromAsync;
        private RenroTorHandbrake handbrakeToSaveFromFromAsync;
        /// <summary>
        /// Copies the handbrake's current settings into the stored profile and writes it to its
        /// path. Off the main thread it only records the request for Update to replay. An unknown
        /// GUID logs a traced error and nothing is written.
        /// </summary>
        public static void SetSettingsToProfileAndSave(Guid profileId, RenroTorHandbrake handbrake)
        {
            if (ThreadService.IsCallerMainThread(true) == false)
            {
                Instance.guidToSaveFromAsync = profileId;
                Instance.handbrakeToSaveFromFromAsync = handbrake;
                return;
            }

            if(Instance._profiles.TryGetValue(profileId, out var container) == false)
            {
                ErrorInformer.AddMessageWithTrace($"No profile with guid: {profileId}, was found", Environment.StackTrace);
                return;
            }
            container.ProfileXML.SetSettingsFromHandbrake(handbrake);
            SaveProfileStatic(profileId);
        }

        /// <summary>
        /// Returns Guid.Empty when no template matches the handbrake's identifier.
        /// </summary>
        public static Guid GetGuidForDefaultProfile(RenroTorHandbrake handbrake)
        {
            var defaultProfile = GetDefaultProfile(handbrake);
            if(defaultProfile == null)
            {
                Debug.LogError("No default profile found for pedal with identifier:" + handbrake.GetDeviceIdentifier());
                return Guid.Empty;
            }
            return defaultProfile.Guid;
        }

        private static HandbrakeDefaultProfileXmlContainer GetDefaultProfile(RenroTorHandbrake handbrake)
        {
            return Instance._defaultProfiles.FirstOrDefault(x => x.Identifier.Equals(handbrake.GetDeviceIdentifier()));
        }

        /// <summary>
        /// Checks loaded profiles first and falls back to the in-memory templates, comparing each
        /// template's ProfileXML.guid; returns null when neither holds the GUID.
        /// </summary>
        public static RenroTorHandbrakeProfileXML GetProfile(Guid guid)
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
        /// Exports to the path recorded when the profile was added or created, so each profile
        /// keeps writing to the same file.
        /// </summary>
        public static void SaveProfileStatic(Guid profileId)
        {
            if(false == Instance._profiles.ContainsKey(profileId))
            {
                ErrorInformer.AddMessageWithTrace($"No profile with guid: {profileId}, was found", Environment.StackTrace);
                return;
            }
            
            DeviceProfileXmlContainer<RenroTorHandbrakeProfileXML> container = Instance._profiles[profileId];
            XMLImportExportService.ExportXmlToPath(container.ProfileXML, container.ProfilePath, false, XmlImportExportType.Profile);
        }
        
        //Non static version
        public void SaveProfile(Guid profileId)
        {
            SaveProfileStatic(profileId);
        }

        public IRenroTorDeviceProfileXML GetProfileGeneric(Guid guid)
        {
            return GetProfile(guid);
        }

        /// <summary>
        /// ConcurrentDictionary.Values is a snapshot taken at call time; the Select over it runs
        /// lazily when enumerated.
        /// </summary>
        public System.Collections.Generic.IEnumerable<IRenroTorDeviceProfileXML> GetAllProfilesGeneric()
        {
            return _profiles.Values.Select(item => item.ProfileXML);
        }

        private static void OnProfileAddedEvent(RenroTorHandbrakeProfileXML e)
        {
            profileAddedEvent?.Invoke(null, e);
        }

        private string appVersion;
        /// <summary>
        /// Unity calls this before serializing the component, so every template with an empty or
        /// unparseable guidStr gets a random GUID that is then saved with it.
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
        /// Static shortcut to the flag on Instance; throws a NullReferenceException if no instance
        /// has awoken.
        /// </summary>
        public static bool GetAutoImportComplete()
        {
            return Instance.AutoImportComplete;
        }
    }
}
