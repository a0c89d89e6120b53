/*
 * Keeps the registry of pedal profiles in memory, keyed by profile Guid, and writes them back to
 * XML files. Profiles enter through AddProfile, or come from inspector-assigned defaults that are
 * exported to disk and registered the first time a pedal asks for its default. Every static member
 * reaches the data through Instance, which Awake sets, so Awake must have run on a live component
 * first. Saves requested off the main thread are parked in two fields and carried out by the next
 * Update on the main thread.
 */
namespace ServicesAndManagers.ProfileManagers
{
    using Race_Hub_Scripts.Services;
    using Race_Hub_Scripts.MelteNo;
    using Race_Hub_Scripts.MelteNo.Devices.Pedals;
    using Race_Hub_Scripts.MelteNo.XML;
    using Race_Hub_Scripts.MelteNo.XML.Pedals;
    using System;
    using System.Collections.Concurrent;
    using System.Linq;
    using MyBox;
    using UnityEngine;

    public class PedalProfileManager : MonoBehaviour, IDeviceProfileManager, ISerializationCallbackReceiver
    {
        /// <summary>
        /// AddProfile raises this with a null sender and the stored profile when triggerEvent is
        /// true; registering a default profile does not raise it.
        /// </summary>
        public static event EventHandler<RenroTorPedalProfileXML> profileAddedEvent;

        /// <summary>
        /// Static members use this without a null check, so each of them throws a
        /// NullReferenceException until an Awake has assigned it.
        /// </summary>
        private static PedalProfileManager Instance;

        [SerializeField]
        private bool _autoImport;

        public bool AutoImport => _autoImport;

        public bool AutoImportComplete { get; private set; }

        public static readonly System.Guid DefaultProfileGuid;
        public static readonly string DefaultProfileFileName = "Default Pedal Profile.xml";

        public static readonly System.Guid GuidProductionTester = new System.Guid("af5ea08f-077f-494f-9d4d-84af06df826b");

        /// <summary>
        /// Text copy of GuidProductionTester, shown read-only in the inspector.
        /// </summary>
        [MyBox.ReadOnly]
        public string guidProductionTester = GuidProductionTester.ToString();

        /// <summary>
        /// Inspector-assigned defaults; a pedal is matched to the first entry whose Identifier
        /// equals its pedal identifier.
        /// </summary>
        [SerializeField]
        private PedalDefaultProfileXmlContainer[] _defaultProfiles;

        /// <summary>
        /// Concurrent map from profile guid to the profile plus the file path it saves to; only
        /// entries here are saved by SaveProfileStatic or listed by GetAllProfilesGeneric.
        /// </summary>
        private readonly ConcurrentDictionary<System.Guid, DeviceProfileXmlContainer<RenroTorPedalProfileXML>> _profiles =
            new ConcurrentDictionary<System.Guid, DeviceProfileXmlContainer<RenroTorPedalProfileXML>>();

        /// <summary>
        /// Read in Awake, so it only has effect if set before Awake runs; when true the object is
        /// destroyed and Instance keeps whatever it held before.
        /// </summary>
        public bool DestroyOnAwake { get; set; }

        /// <summary>
        /// Single pending-save slot: a second off-thread request before the next Update overwrites
        /// the first, so only the latest guid and pedal are saved.
        /// </summary>
        private System.Guid guidToSaveFromAsync;
        private RenroTorPedal pedalToSaveFromFromAsync = null;
        private string appVersion;
        private void Awake()
        {
            if (DestroyOnAwake)
                Destroy(gameObject);
            else
                Instance = this;
            // Stamped as RaceHubVersion on default profiles before they are exported.
            appVersion = Application.unityVersion;
        }

        private void Start()
        {
            // AutoImportComplete becomes true only after the import call returns, and stays false
            // when auto import is off.
            if (_autoImport)
            {
                XMLImportExportService.ImportAllProfilesFromDeviceDirectory(SimDeviceType.Pedal, XmlImportExportType.Profile);
                AutoImportComplete = true;
            }
        }

        private void Update()
        {
            // Update runs on the main thread, so calling SetSettingsToProfileAndSave here takes
            // its saving branch; clearing the pedal afterwards makes each parked request run once.
            if (pedalToSaveFromFromAsync != null)
            {
                SetSettingsToProfileAndSave(guidToSaveFromAsync, pedalToSaveFromFromAsync);
                pedalToSaveFromFromAsync = null;
            }
        }

        public static IDeviceProfileManager GetInstance()
        {
            return Instance;
        }

        public static RenroTorPedalProfileXML GetDefaultProfileForPedal(RenroTorPedal pedal)
        {
            var profileContainer = Instance._defaultProfiles.FirstOrDefault(x => x.Identifier.Equals(pedal.GetPedalIdentifier()));
            if (profileContainer == null)
            {
                Debug.LogError("No default profile found for pedal with identifier:" + pedal.GetPedalIdentifier());
                return null;
            }
            
            // With auto import off, this pedal's default file is imported on demand so that an
            // existing saved copy is registered before the lookup below.
            if (!Instance._autoImport)//files will already have been imported
                XMLImportExportService.ImportFromPath(XMLImportExportService.GetDefaultDirectoryForDeviceType(SimDeviceType.Pedal) + $"\\{profileContainer.GetDefaultFileName(pedal)}",
                    false, false, true, XmlImportExportType.Profile);

            // An unparseable guidStr, an empty one included, is replaced by a new random guid, so
            // after this step guidStr always parses.
            if (!Guid.TryParse(profileContainer.guidStr, out var guid))
                profileContainer.guidStr = Guid.NewGuid().ToString();
            
            // Because guidStr now always parses, this test comes down to whether the guid is
            // registered; if it is not and creating the default fails, the caller gets null.
            if (string.IsNullOrEmpty(profileContainer.guidStr) || !Instance._profiles.ContainsKey(profileContainer.Guid))
                if (!Instance.CreateDefaultProfileIfMissing(pedal))
                    return null;

            // CreateDefaultProfileIfMissing registers under ProfileXML.guid, so this lookup by the
            // container's Guid relies on both holding the same value.
            var pedalSettings = Instance._profiles[profileContainer.Guid];

            var profile = pedalSettings.ProfileXML;
            
            profile.ValidateValues(null);
            
            return profile;
        }

        /// <summary>
        /// Returns true only when the default was exported and registered; returns false when no
        /// default matches the pedal, when its guid is already registered, or when the export
        /// fails, reporting the first and last cases through ErrorInformer.
        /// </summary>
        private bool CreateDefaultProfileIfMissing(RenroTorPedal pedal)
        {
            var pedalIdentifier = pedal.GetPedalIdentifier();
            // Handle Default Profile Registration
            var profileContainer =
                _defaultProfiles.FirstOrDefault(x => x.Identifier.Equals(pedalIdentifier));
            if (profileContainer == null)
            {
                ErrorInformer.AddErrorMessage("No default profile found for pedal with identifier:" + pedalIdentifier);
                return false;
            }

            if(Instance._profiles.ContainsKey(profileContainer.Guid))
                return false;
            //if the guid is not set or the profile does not exist yet, export xml to drive and add to profile dictionary
            if (!Guid.TryParse(profileContainer.guidStr, out var guid))
                profileContainer.guidStr = Guid.NewGuid().ToString();

            profileContainer.ProfileXML.ValidateValues(null);
            // Set before the export so the written file carries the version.
            profileContainer.ProfileXML.RaceHubVersion = appVersion;

            // The path is the pedal base directory, a backslash, then the container's default file
            // name for this pedal.
            string exportPath = XMLImportExportService.GetDefaultBaseDirectoryForDeviceType(SimDeviceType.Pedal) + $"\\{profileContainer.GetDefaultFileName(pedal)}";
            if (XMLImportExportService.ExportXmlToPath(profileContainer.ProfileXML, exportPath, false, XmlImportExportType.Profile))
            {
                var container =
                    new DeviceProfileXmlContainer<RenroTorPedalProfileXML>(profileContainer.ProfileXML, exportPath);
                // Any existing entry under this guid is replaced by the new container.
                Instance._profiles.AddOrUpdate(container.ProfileXML.guid, container, ((guid, xmlContainer) => container));
            }
            else
            {
                ErrorInformer.AddErrorMessage("Unable to export default profile for pedal with identifier:" + pedalIdentifier);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Interface entry point: only an exact RenroTorPedalProfileXML is accepted; any other
        /// type, subclasses included, is dropped without a message.
        /// </summary>
        public void AddProfile(IRenroTorDeviceProfileXML profile, string path, bool triggerEvent = true)
        {
            if (profile.GetType() != typeof(RenroTorPedalProfileXML))
                return;
            AddProfile((RenroTorPedalProfileXML)profile, path, triggerEvent);
        }

        /// <summary>
        /// Validates against the source path, then stores the profile; an existing entry with the
        /// same guid is replaced, so re-adding a profile rebinds its save path to the new file.
        /// Both factories return a new container, so the event fires whenever triggerEvent is true.
        /// </summary>
        public static void AddProfile(RenroTorPedalProfileXML profile, string path, bool triggerEvent = true)
        {
            profile.ValidateValues(path);
            var profileContainer =
            Instance._profiles.AddOrUpdate(profile.guid, new DeviceProfileXmlContainer<RenroTorPedalProfileXML>(profile, path),
                (guid, container) => {
                    container = new DeviceProfileXmlContainer<RenroTorPedalProfileXML>(profile, path);
                    return container;
                });
            if (triggerEvent && profileContainer != null)
                OnProfileAddedEvent(profileContainer.ProfileXML);
        }

        /// <summary>
        /// Off the main thread the request is only parked for Update and the method returns without
        /// saving; on the main thread the pedal's settings are copied into the registered profile
        /// and written to its path.
        /// </summary>
        public static void SetSettingsToProfileAndSave(Guid profileId, RenroTorPedal pedal)
        {
            if (!ThreadService.IsCallerMainThread())
            {
                Instance.guidToSaveFromAsync = profileId;
                Instance.pedalToSaveFromFromAsync = pedal;
                return;

            }
            // An unknown guid is reported with the current stack trace and nothing is written.
            if (!Instance._profiles.TryGetValue(profileId, out var profileContainer))
            {
                ErrorInformer.AddMessageWithTrace(
                    $"No profile with guid: {profileId}, was found",
                    Environment.StackTrace);
                return;
            }

            profileContainer.ProfileXML.SetSettingsFromPedal(pedal);
            SaveProfileStatic(profileId);
        }

        /// <summary>
        /// Logs and returns Guid.Empty when no default entry matches the pedal; the returned guid
        /// does not have to be registered yet.
        /// </summary>
        public static Guid GetGuidForDefaultProfile(RenroTorPedal pedal)
        {
            var defaultProfile = GetDefaultProfile(pedal);
            if (defaultProfile == null)
            {
                Debug.LogError("No default profile found for pedal with identifier:" + pedal.GetPedalIdentifier());
                return Guid.Empty;
            }
            return defaultProfile.Guid;
        }

        private static PedalDefaultProfileXmlContainer GetDefaultProfile(RenroTorPedal pedal)
        {
            return Instance._defaultProfiles.FirstOrDefault(x => x.Identifier.Equals(pedal.GetPedalIdentifier()));
        }

        /// <summary>
        /// Registered profiles win; otherwise the default entries are searched by guid, which can
        /// return a profile that is not in the registry and so cannot be saved by guid. Null when
        /// neither has it.
        /// </summary>
        public static RenroTorPedalProfileXML GetProfile(Guid guid)
        {
            if (Instance._profiles.TryGetValue(guid, out var container))
                return container.ProfileXML;
            foreach (var defaultProfile in Instance._defaultProfiles)
                if (defaultProfile.ProfileXML.guid == guid)
                    return defaultProfile.ProfileXML;
            return null;
        }

        /// <summary>
        /// Writes the profile to the path it was registered with.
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
            // Lazy projection over the live dictionary, so enumerating it later reflects profiles
            // added or replaced in between.
            return _profiles.Values.Select(item => item.ProfileXML);
        }

        private static void OnProfileAddedEvent(RenroTorPedalProfileXML e)
        {
            profileAddedEvent?.Invoke(null, e);
        }

        /// <summary>
        /// Gives every default entry a parseable guid before Unity serializes the component, so the
        /// generated guids are stored with it rather than regenerated.
        /// </summary>
        public void OnBeforeSerialize()
        {
            foreach (var profileContainer in _defaultProfiles)
            {
                if (!Guid.TryParse(profileContainer.guidStr, out var guid))
                    profileContainer.guidStr = Guid.NewGuid().ToString();
            }
        }

        public void OnAfterDeserialize()
        {
            
        }

        /// <summary>
        /// Static form of AutoImportComplete, read through Instance.
        /// </summary>
        public static bool GetAutoImportComplete()
        {
            return Instance.AutoImportComplete;
        }
    }
}
