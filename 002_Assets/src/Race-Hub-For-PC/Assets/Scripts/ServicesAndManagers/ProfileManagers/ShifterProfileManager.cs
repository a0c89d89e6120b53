/*
 * Keeps the registry of gear shifter profiles in memory, keyed by profile Guid, and saves them as
 * XML files. Profiles arrive through AddProfile, or come from inspector-assigned defaults that are
 * exported and registered the first time a shifter asks for its default. The static API goes
 * through Instance, set in Awake, so it needs a live component that has been awakened. When a save
 * is requested from another thread, the guid and shifter are stored in two fields and the next
 * Update performs the save on the main thread.
 */
namespace ServicesAndManagers.ProfileManagers
{
    using Race_Hub_Scripts.Services;
    using Race_Hub_Scripts.MelteNo;
    using Race_Hub_Scripts.MelteNo.Devices.Shifter;
    using Race_Hub_Scripts.MelteNo.XML;
    using Race_Hub_Scripts.MelteNo.XML.Shifter;
    using System;
    using System.Collections.Concurrent;
    using System.Linq;
    using MyBox;
    using UnityEngine;

    public class ShifterProfileManager : MonoBehaviour, IDeviceProfileManager, ISerializationCallbackReceiver
    {
        /// <summary>
        /// Raised by AddProfile, with a null sender and the stored profile, when triggerEvent is
        /// true; default-profile registration does not raise it.
        /// </summary>
        public static event EventHandler<RenroTorShifterProfileXML> profileAddedEvent;

        /// <summary>
        /// Assigned in Awake; static members read it unchecked, so calling them before any Awake
        /// throws a NullReferenceException.
        /// </summary>
        private static ShifterProfileManager Instance;

        [SerializeField]
        private bool _autoImport;

        public bool AutoImport => _autoImport;

        public bool AutoImportComplete { get; private set; }

        public static readonly System.Guid DefaultProfileGuid;
        public static readonly string DefaultProfileFileName = "Default Shifter Profile.xml";

        public static readonly System.Guid GuidProductionTester = new System.Guid("cb0ac7fb-0aba-4033-a9cf-d05aa75d5ac7");

        /// <summary>
        /// Inspector-visible, read-only text form of GuidProductionTester.
        /// </summary>
        [MyBox.ReadOnly]
        public string guidProductionTester = GuidProductionTester.ToString();

        /// <summary>
        /// Inspector-assigned defaults; the first entry whose Identifier equals the shifter's
        /// device identifier is used.
        /// </summary>
        [SerializeField]
        private ShifterDefaultProfileXmlContainer[] _defaultProfiles;

        /// <summary>
        /// Concurrent map from profile guid to the profile and its save path; SaveProfileStatic and
        /// GetAllProfilesGeneric see only entries stored here.
        /// </summary>
        private readonly ConcurrentDictionary<System.Guid, DeviceProfileXmlContainer<RenroTorShifterProfileXML>> _profiles =
            new ConcurrentDictionary<System.Guid, DeviceProfileXmlContainer<RenroTorShifterProfileXML>>();

        /// <summary>
        /// Only checked in Awake, so it must be set before Awake; when true the object is destroyed
        /// and Instance is left unchanged.
        /// </summary>
        public bool DestroyOnAwake { get; set; }

        /// <summary>
        /// One pending save only: a second off-thread request before the next Update replaces the
        /// first.
        /// </summary>
        private System.Guid guidToSaveFromAsync;
        private RenroTorShifter shifterToSaveFromFromAsync = null;
        private string appVersion;
        private void Awake()
        {
            if (DestroyOnAwake)
                Destroy(gameObject);
            else
                Instance = this;
            // Written as RaceHubVersion into default profiles just before they are exported.
            appVersion = Application.unityVersion;
        }

        private void Start()
        {
            // AutoImportComplete is set only after the import returns and stays false when auto
            // import is off.
            if (_autoImport)
            {
                XMLImportExportService.ImportAllProfilesFromDeviceDirectory(SimDeviceType.GearShifter, XmlImportExportType.Profile);
                AutoImportComplete = true;
            }
        }
        

        private void Update()
        {
            // Running on the main thread, this re-entry of SetSettingsToProfileAndSave saves
            // immediately; the shifter is cleared afterwards so the parked request runs once.
            if (shifterToSaveFromFromAsync != null)
            {
                SetSettingsToProfileAndSave(guidToSaveFromAsync, shifterToSaveFromFromAsync);
                shifterToSaveFromFromAsync = null;
            }
        }

        public static IDeviceProfileManager GetInstance()
        {
            return Instance;
        }

        public static RenroTorShifterProfileXML GetDefaultProfileForShifter(RenroTorShifter shifter)
        {
            var profileContainer = Instance._defaultProfiles.FirstOrDefault(x => x.Identifier.Equals(shifter.GetDeviceIdentifier()));
            if (profileContainer == null)
            {
                Debug.LogError("No default profile found for pedal with identifier:" + shifter.GetDeviceIdentifier());
                return null;
            }
            
            // Without auto import, this shifter's default file is imported now so a saved copy on
            // disk is registered before the lookup below.
            if (!Instance._autoImport)//files will already have been imported
                XMLImportExportService.ImportFromPath(XMLImportExportService.GetDefaultDirectoryForDeviceType(SimDeviceType.GearShifter) + $"\\{profileContainer.GetDefaultFileName(shifter)}",
                    false, false, true, XmlImportExportType.Profile);

            // An unparseable or empty guidStr gets a new random guid, so from here on guidStr
            // parses.
            if (!Guid.TryParse(profileContainer.guidStr, out var guid))
                profileContainer.guidStr = Guid.NewGuid().ToString();
            
            // With guidStr always parseable, the real test is whether the guid is registered; a
            // failed creation makes the method return null.
            if (string.IsNullOrEmpty(profileContainer.guidStr) || !Instance._profiles.ContainsKey(profileContainer.Guid))
                if (!Instance.CreateDefaultProfileIfMissing(shifter))
                    return null;

            // The default is registered under ProfileXML.guid, so this lookup by the container's
            // Guid depends on those two values being equal.
            var shifterSettings = Instance._profiles[profileContainer.Guid];

            var profile = shifterSettings.ProfileXML;
            
            profile.ValidateValues(null);
            
            return profile;
        }

        /// <summary>
        /// True only when the default was exported and added to the registry; false when no default
        /// matches, when its guid is already registered, or when the export fails, the first and
        /// last being reported through ErrorInformer.
        /// </summary>
        private bool CreateDefaultProfileIfMissing(RenroTorShifter shifter)
        {
            var shifterIdentifier = shifter.GetDeviceIdentifier();
            // Handle Default Profile Registration
            var profileContainer =
                _defaultProfiles.FirstOrDefault(x => x.Identifier.Equals(shifterIdentifier));
            if (profileContainer == null)
            {
                ErrorInformer.AddErrorMessage("No default profile found for pedal with identifier:" + shifterIdentifier);
                return false;
            }

            if(Instance._profiles.ContainsKey(profileContainer.Guid))
                return false;
            //if the guid is not set or the profile does not exist yet, export xml to drive and add to profile dictionary
            if (!Guid.TryParse(profileContainer.guidStr, out var guid))
                profileContainer.guidStr = Guid.NewGuid().ToString();

            profileContainer.ProfileXML.ValidateValues(null);
            // Set first so the exported file records the version.
            profileContainer.ProfileXML.RaceHubVersion = appVersion;
            
            // Export path: the shifter base directory, a backslash, then the container's default
            // file name for this shifter.
            string exportPath = XMLImportExportService.GetDefaultBaseDirectoryForDeviceType(SimDeviceType.GearShifter) + $"\\{profileContainer.GetDefaultFileName(shifter)}";
            if (XMLImportExportService.ExportXmlToPath(profileContainer.ProfileXML, exportPath, false, XmlImportExportType.Profile))
            {
                var container =
                    new DeviceProfileXmlContainer<RenroTorShifterProfileXML>(profileContainer.ProfileXML, exportPath);
                // Replaces any existing entry under the same guid.
                Instance._profiles.AddOrUpdate(container.ProfileXML.guid, container, ((guid, xmlContainer) => container));
            }
            else
            {
                ErrorInformer.AddErrorMessage("Unable to export default profile for pedal with identifier:" + shifterIdentifier);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Interface entry point: anything that is not exactly RenroTorShifterProfileXML,
        /// subclasses included, is ignored silently.
        /// </summary>
        public void AddProfile(IRenroTorDeviceProfileXML profile, string path, bool triggerEvent = true)
        {
            if (profile.GetType() != typeof(RenroTorShifterProfileXML))
                return;
            AddProfile((RenroTorShifterProfileXML)profile, path, triggerEvent);
        }

        /// <summary>
        /// Validates against the source path, then stores the profile, replacing any entry with the
        /// same guid so the save path follows the latest file. Both factories build a new
        /// container, so the event fires whenever triggerEvent is true.
        /// </summary>
        public static void AddProfile(RenroTorShifterProfileXML profile, string path, bool triggerEvent = true)
        {
            profile.ValidateValues(path);
            var profileContainer =
                Instance._profiles.AddOrUpdate(profile.guid, new DeviceProfileXmlContainer<RenroTorShifterProfileXML>(profile, path),
                    (guid, container) => {
                        container = new DeviceProfileXmlContainer<RenroTorShifterProfileXML>(profile, path);
                        return container;
                    });
            if (triggerEvent && profileContainer != null)
                OnProfileAddedEvent(profileContainer.ProfileXML);
        }

        /// <summary>
        /// From another thread this only parks the request for Update and returns; on the main
        /// thread it copies the shifter's settings into the registered profile and writes it to its
        /// path.
        /// </summary>
        public static void SetSettingsToProfileAndSave(Guid profileId, RenroTorShifter shifter)
        {
            if (!ThreadService.IsCallerMainThread())
            {
                Instance.guidToSaveFromAsync = profileId;
                Instance.shifterToSaveFromFromAsync = shifter;
                return;

            }
            // An unregistered guid is reported with the stack trace and no file is written.
            if (!Instance._profiles.TryGetValue(profileId, out var profileContainer))
            {
                ErrorInformer.AddMessageWithTrace(
                    $"No profile with guid: {profileId}, was found",
                    Environment.StackTrace);
                return;
            }

            profileContainer.ProfileXML.SetSettingsFromShifter(shifter);
            SaveProfileStatic(profileId);
        }

        /// <summary>
        /// Logs and returns Guid.Empty when no default entry matches; a returned guid may not be
        /// registered yet.
        /// </summary>
        public static Guid GetGuidForDefaultProfile(RenroTorShifter shifter)
        {
            var defaultProfile = GetDefaultProfile(shifter);
            if (defaultProfile == null)
            {
                Debug.LogError("No default profile found for Shifter with identifier:" + shifter.GetDeviceIdentifier());
                return Guid.Empty;
            }
            return defaultProfile.Guid;
        }

        private static ShifterDefaultProfileXmlContainer GetDefaultProfile(RenroTorShifter shifter)
        {
            return Instance._defaultProfiles.FirstOrDefault(x => x.Identifier.Equals(shifter.GetDeviceIdentifier()));
        }

        /// <summary>
        /// Checks the registry first, then the default entries by guid; a default found this way
        /// may be unregistered and therefore not savable by guid. Returns null when neither holds
        /// it.
        /// </summary>
        public static RenroTorShifterProfileXML GetProfile(Guid guid)
        {
            if (Instance._profiles.TryGetValue(guid, out var container))
                return container.ProfileXML;
            foreach (var defaultProfile in Instance._defaultProfiles)
                if (defaultProfile.ProfileXML.guid == guid)
                    return defaultProfile.ProfileXML;
            return null;
        }

        /// <summary>
        /// Exports the profile to the path it was registered with.
        /// </summary>
        public static void SaveProfileStatic(Guid profileId)
        {
            if (!Instance._profiles.ContainsKey(profileId))
            {
                ErrorInformer.AddMessageWithTrace(
                    $"No profile with guid: {profileId}, was found",
                    Environment.StackTrace);
                return;
            }

            var profileContainer = Instance._profiles[profileId];
            XMLImportExportService.ExportXmlToPath(profileContainer.ProfileXML, profileContainer.ProfilePath, false,
                XmlImportExportType.Profile);
        }

        public void SaveProfile(Guid profileId)
        {
            SaveProfileStatic(profileId);
        }

        public IRenroTorDeviceProfileXML GetProfileGeneric(Guid guid)
        {
            return GetProfile(guid);
        }

        public System.Collections.Generic.IEnumerable<IRenroTorDeviceProfileXML> GetAllProfilesGeneric()
        {
            // Deferred projection of the live dictionary, so later enumeration sees profiles added
            // or replaced meanwhile.
            return _profiles.Values.Select(item => item.ProfileXML);
        }

        private static void OnProfileAddedEvent(RenroTorShifterProfileXML e)
        {
            profileAddedEvent?.Invoke(null, e);
        }

        /// <summary>
        /// Ensures each default entry has a parseable guid before Unity serializes the component,
        /// so generated guids are saved with it.
        /// </summary>
        public void OnBeforeSerialize()
        {
            foreach (var profileContainer in _defaultProfiles)
            {
                if (!Guid.TryParse(profileContainer.guidStr, out var guid))
                    profileContainer.guidStr = Guid.NewGuid().ToString();
            }
        }

        /// <summary>
        /// Nothing is restored after deserialization; guids are fixed up before serializing
        /// instead.
        /// </summary>
        public void OnAfterDeserialize()
        {
            
        }
    }
}
