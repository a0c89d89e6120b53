/*
 * Imports and exports device profiles as XML files. Static entry points either open file dialogs
 * or take paths directly. On import, each file is matched against one serializer per profile type,
 * and parsed profiles are staged in that type's container with their source path.
 * HandleDeserializedSettings then hands them to the matching profile manager and reports
 * unrecognized files. Staged profiles and unknown paths live in static lists, so each parsing pass
 * is followed by HandleDeserializedSettings to drain them. Localized texts and coroutines come
 * from the single MonoBehaviour kept in _instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using JetBrains.Annotations;
using MenuHandling.DialogBoxes;
using Race_Hub_Scripts.MelteNo.XML.Handbrake;
using Race_Hub_Scripts.MelteNo.XML.Pedals;
using Race_Hub_Scripts.MelteNo.XML.Shifter;
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.MelteNo.XML.SteeringWheel;
using Race_Hub_Scripts.MelteNo.XML.Wheelbase;
using Race_Hub_Scripts.Utils;
using ServicesAndManagers;
using ServicesAndManagers.ProfileManagers;
using SFB; //Simple File Browser
using UnityEngine;
using UnityEngine.Localization;

namespace Race_Hub_Scripts.MelteNo.XML
{
    /// <summary>
    /// Bundle for one profile type: the serializer, built once and reused; the staging list of
    /// parsed profiles, each with the file path it came from; and the manager that receives them,
    /// which may be null until assigned.
    /// </summary>
    public class DeviceXmlInfoContainer
    {
        public System.Type XmlProfileType;
        public XmlSerializer Serializer;

        public List<(IRenroTorDeviceProfileXML, string)> profileList;

        public IDeviceProfileManager DeviceProfileManager;

        public DeviceXmlInfoContainer(System.Type xmlProfileType, IDeviceProfileManager deviceProfileManager)
        {
            XmlProfileType = xmlProfileType;
            Serializer = new XmlSerializer(XmlProfileType);
            profileList = new List<(IRenroTorDeviceProfileXML, string)>();
            DeviceProfileManager = deviceProfileManager;
        }
    }

    public class XMLImportExportService : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake. Static methods read localized texts and start coroutines through it, so
        /// those methods hit a NullReferenceException if no instance has run Awake yet.
        /// </summary>
        private static XMLImportExportService _instance;
        
        private static readonly string DefaultPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "\\RaceHub Profiles";
        
        private static string DefaultTempPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Calvelin RenroTor\\RaceHub\\Temp Profiles";
        
        private static string DefaultBaseProfilePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Calvelin RenroTor\\RaceHub\\Base Profiles";
        
        /// <summary>
        /// Subfolder suffix per device type, appended to each of the three root folders; a type
        /// missing here falls back to the bare root folder.
        /// </summary>
        private static readonly Dictionary<SimDeviceType, string> DefaultDevicePaths = new Dictionary<SimDeviceType, string>()
        {
            {SimDeviceType.Pedal, "\\Pedals"},
            {SimDeviceType.SteeringWheel, "\\Steering Wheel"},
            {SimDeviceType.Wheelbase, "\\Wheelbase"},
            {SimDeviceType.Handbrake, "\\Handbrake"},
            {SimDeviceType.GearShifter, "\\Shifter"}
        };
        private static readonly ExtensionFilter[] Extensions = {
            new ExtensionFilter("Settings", "xml")
        };

        /// <summary>
        /// Keyed by the exact XML profile type. Managers start as null and are filled in by
        /// SetDeviceProfileManagersInInfoContainers.
        /// </summary>
        private static readonly Dictionary<Type, DeviceXmlInfoContainer> DeviceXmlInfoContainers = new Dictionary<Type, DeviceXmlInfoContainer>()
        {
            {typeof(RenroTorPedalProfileXML), new DeviceXmlInfoContainer(typeof(RenroTorPedalProfileXML), null)},
            {typeof(RenroTorSteeringWheelProfileXML), new DeviceXmlInfoContainer(typeof(RenroTorSteeringWheelProfileXML), null)},
            {typeof(WheelbaseProfileXML), new DeviceXmlInfoContainer(typeof(WheelbaseProfileXML), null)},
            {typeof(RenroTorHandbrakeProfileXML), new DeviceXmlInfoContainer(typeof(RenroTorHandbrakeProfileXML), null)},
            {typeof(RenroTorShifterProfileXML), new DeviceXmlInfoContainer(typeof(RenroTorShifterProfileXML), null)}
        };

        /// <summary>
        /// Paths that no serializer accepted or that threw while parsing. IdentifyXmlDocTypes fills
        /// this list, and HandleDeserializedSettings reports it and clears it.
        /// </summary>
        private static readonly List<string> UnknownFilePaths = new List<string>();
        
        /// <summary>
        /// corruptOrUnknownFileText is formatted with the file name as its only argument.
        /// </summary>
        public LocalizedString corruptOrUnknownFileText;
        public LocalizedString exportErrorFileText;
        public LocalizedString fileBrowserImportTitleText;
        public LocalizedString fileBrowserExportTitleText;
        public LocalizedString userDialogAskCancelText;
        public LocalizedString userDialogAskAcceptText;
        public LocalizedString userDialogAskWarningText;

        
        /// <summary>
        /// Success messages per XmlImportExportType: fileExportTexts is used after an export and
        /// fileImportTexts after an import.
        /// </summary>
        public EnumLocalizer<XmlImportExportType> fileExportTexts;

        public EnumLocalizer<XmlImportExportType> fileImportTexts;
        
        private void Awake()
        {
            SingletonInstanceCheck();
        }

        /// <summary>
        /// Keeps the first instance. A later one destroys its own GameObject and leaves _instance
        /// unchanged.
        /// </summary>
        private void SingletonInstanceCheck()
        {
            if (_instance != null && _instance != this)
            {
                Destroy(gameObject);
                return;
            }

            _instance = this;
        }

        /// <summary>
        /// Runs once before any static member is first used. The field initializers above run
        /// before this body, so the paths and containers already exist when it creates folders and
        /// fetches managers.
        /// </summary>
        static XMLImportExportService()
        {
            CreateProfileDirectoriesIfMissing();
            SetDeviceProfileManagersInInfoContainers();
        }

        /// <summary>
        /// Overwrites each container's manager with the current GetInstance result.
        /// HandleDeserializedSettings calls this again whenever a manager is still null, so a null
        /// result here is retried later.
        /// </summary>
        private static void SetDeviceProfileManagersInInfoContainers()
        {
            DeviceXmlInfoContainers[typeof(RenroTorSteeringWheelProfileXML)].DeviceProfileManager = SteeringWheelProfileManager.GetInstance();
            DeviceXmlInfoContainers[typeof(WheelbaseProfileXML)].DeviceProfileManager = ServicesAndManagers.ProfileManagers.WheelbaseProfileManager.GetInstance();
            DeviceXmlInfoContainers[typeof(RenroTorPedalProfileXML)].DeviceProfileManager = ServicesAndManagers.ProfileManagers.PedalProfileManager.GetInstance();
            DeviceXmlInfoContainers[typeof(RenroTorHandbrakeProfileXML)].DeviceProfileManager = ServicesAndManagers.ProfileManagers.HandbrakeProfileManager.GetInstance();
            DeviceXmlInfoContainers[typeof(RenroTorShifterProfileXML)].DeviceProfileManager = ServicesAndManagers.ProfileManagers.ShifterProfileManager.GetInstance();
        }

        /// <summary>
        /// Creates the three root folders and, under each, the five device subfolders from
        /// DefaultDevicePaths. It is called again before the dialogs and the directory import, so
        /// folders removed while running are recreated.
        /// </summary>
        private static void CreateProfileDirectoriesIfMissing()
        {
            //Create Profile Path if missing
            if (!Directory.Exists(DefaultPath))
            {
                Directory.CreateDirectory(DefaultPath);
            }
            //Create Device subdirectories in main profile folder
            foreach (string path in DefaultDevicePaths.Values)
            {
                string deviceProfilePath = DefaultPath + path;
                
                if (!Directory.Exists(deviceProfilePath))
                {
                    Directory.CreateDirectory(deviceProfilePath);
                }
            }
            
            //Create Temp Path if missing
            if (!Directory.Exists(DefaultTempPath))
            {
                Directory.CreateDirectory(DefaultTempPath);
            }
            //Create Device subdirectories in Temp profile folder
            foreach (string path in DefaultDevicePaths.Values)
            {
                string deviceProfilePath = DefaultTempPath + path;
                
                if (!Directory.Exists(deviceProfilePath))
                {
                    Directory.CreateDirectory(deviceProfilePath);
                }
            }
            
            //Create Base Temp Path if missing
            if (!Directory.Exists(DefaultBaseProfilePath))
            {
                Directory.CreateDirectory(DefaultBaseProfilePath);
            }
            //Create Device subdirectories in Base Temp profile folder
            foreach (string path in DefaultDevicePaths.Values)
            {
                string deviceProfilePath = DefaultBaseProfilePath + path;
                
                if (!Directory.Exists(deviceProfilePath))
                {
                    Directory.CreateDirectory(deviceProfilePath);
                }
            }
        }

        /// <summary>
        /// Null or an unmapped type gives the root folder; for example, SimDeviceType.Pedal gives
        /// DefaultPath followed by \\Pedals. The two methods below apply the same rule to the temp
        /// and base roots.
        /// </summary>
        public static string GetDefaultDirectoryForDeviceType(SimDeviceType? deviceType)
        {
            return deviceType != null && DefaultDevicePaths.ContainsKey((SimDeviceType) deviceType)
                ? DefaultPath + DefaultDevicePaths[(SimDeviceType) deviceType]
                : DefaultPath;
        }
        
        public static string GetDefaultTempDirectoryForDeviceType(SimDeviceType? deviceType)
        {
            return deviceType != null && DefaultDevicePaths.ContainsKey((SimDeviceType) deviceType)
                ? DefaultTempPath + DefaultDevicePaths[(SimDeviceType) deviceType]
                : DefaultTempPath;
        }
        
        public static string GetDefaultBaseDirectoryForDeviceType(SimDeviceType? deviceType)
        {
            return deviceType != null && DefaultDevicePaths.ContainsKey((SimDeviceType) deviceType)
                ? DefaultBaseProfilePath + DefaultDevicePaths[(SimDeviceType) deviceType]
                : DefaultBaseProfilePath;
        }

        /// <summary>
        /// Single-file import. The dialog callback parses the chosen file with notifications on,
        /// then drains the results to the managers. An empty selection makes parsing return at
        /// once, so only the drain runs.
        /// </summary>
        public static void ImportXML(SimDeviceType? deviceType = null, XmlImportExportType xmlImportExportType = XmlImportExportType.Profile)
        {
            string path = GetDefaultDirectoryForDeviceType(deviceType);

            CreateProfileDirectoriesIfMissing();
            
            FileSelectWrapper.OpenFilePanelWithAction(_instance.fileBrowserImportTitleText.GetLocalizedString(), path, Extensions , false, delegate(string[] paths)
            {
                IdentifyXmlDocTypes(paths, true, xmlImportExportType);

                HandleDeserializedSettings();
            });
        }

        /// <summary>
        /// Synchronous import of one file; it returns string.Empty on every path through the code.
        /// </summary>
        [CanBeNull]
        public static string ImportFromPath(string path, bool spawnNotifications = true, bool triggerEvents = true, bool autoSerialize = true, XmlImportExportType xmlImportExportType = XmlImportExportType.Profile)
        {
            IdentifyXmlDocTypes(spawnNotifications, xmlImportExportType, new string[]{path});
            
            HandleDeserializedSettings(triggerEvents);

            return string.Empty;
        }

        /// <summary>
        /// Overload with the paths last as params, so one path can be passed after the flags; it
        /// only forwards to the main overload.
        /// </summary>
        private static void IdentifyXmlDocTypes(bool spawnNotifications = true, XmlImportExportType xmlImportExportType = XmlImportExportType.Profile, params string[] paths)
        {
            IdentifyXmlDocTypes(paths, spawnNotifications, xmlImportExportType);
        }

        /// <summary>
        /// Loads every *.xml file directly in the user device folder, then in the base folder for
        /// that type, with no notifications or events. Both batches are staged before a single
        /// drain, so all of them reach the managers in one pass.
        /// </summary>
        public static void ImportAllProfilesFromDeviceDirectory(SimDeviceType deviceType, XmlImportExportType xmlImportExportType = XmlImportExportType.Profile)
        {
            string path = GetDefaultDirectoryForDeviceType(deviceType);

            CreateProfileDirectoriesIfMissing();

            // EnumerateFiles with this pattern does not search subfolders.
            IEnumerable<string> paths = Directory.EnumerateFiles(path, "*.xml");
            IEnumerable<string> basePaths = Directory.EnumerateFiles(GetDefaultBaseDirectoryForDeviceType(deviceType), "*.xml");

            IdentifyXmlDocTypes(paths, false, xmlImportExportType);
            IdentifyXmlDocTypes(basePaths, false, xmlImportExportType);

            HandleDeserializedSettings(false);
        }

        /// <summary>
        /// The save dialog opens in the device folder, prefilled with the profile's
        /// DefaultFileName. The callback writes to the chosen path, and an empty path makes
        /// HandleFileExport return false without writing.
        /// </summary>
        public static void ExportXml(IRenroTorDeviceProfileXML profileXML, SimDeviceType? deviceType = null, bool spawnNotifications = true, XmlImportExportType xmlImportExportType = XmlImportExportType.Profile)
        {
            string path = GetDefaultDirectoryForDeviceType(deviceType);

            CreateProfileDirectoriesIfMissing();

            FileSelectWrapper.SaveFilePanelAsync(_instance.fileBrowserExportTitleText.GetLocalizedString(), path, profileXML.DefaultFileName, Extensions, delegate(string path)
            {
                HandleFileExport(path, profileXML, true, xmlImportExportType);
            });
        }

        /// <summary>
        /// Creates the target file's folder first, because StreamWriter does not create missing
        /// folders. Returns HandleFileExport's result.
        /// </summary>
        public static bool ExportXmlToPath(IRenroTorDeviceProfileXML profileXML, string path, bool spawnNotifications = true, XmlImportExportType xmlImportExportType = XmlImportExportType.Profile)
        {
            string directoryPath = FileUtil.GetDirectoryPathFromFilename(path);
            
            if (!Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }

            return HandleFileExport(path, profileXML, spawnNotifications, xmlImportExportType);
        }

        /// <summary>
        /// Writes into the temp folder for the device type, using the GUID as the file name with no
        /// extension: for a wheelbase, the temp Wheelbase folder plus the 36-character GUID string.
        /// No notifications are shown here.
        /// </summary>
        public static bool ExportXmlToDefaultTempPath(IRenroTorDeviceProfileXML profileXML, Guid profileGuid, SimDeviceType deviceType, bool spawnNotifications = true, XmlImportExportType xmlImportExportType = XmlImportExportType.Profile)
        {
            string path = GetDefaultTempDirectoryForDeviceType(deviceType);

            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            return HandleFileExport(path + "\\" + profileGuid, profileXML, false, xmlImportExportType);
        }

        private static void IdentifyXmlDocTypes(IEnumerable<string> paths, bool spawnNotifications = true, XmlImportExportType xmlImportExportType = XmlImportExportType.Profile)
        {
            // No paths means nothing is parsed and neither static list is touched.
            if (!paths.Any())
            {
                return;
            }
            
            foreach (var path in paths)
            {
                // The wrapper reports open failures through exception. Rethrowing it aborts the
                // remaining paths, and profiles already staged stay in the containers until the
                // next drain.
                using (var streamReader = StreamReaderWrapper.GetStreamReader((string param) => new StreamReader(param), path, out Exception exception))
                {
                    if (exception != null)
                    {
                        throw exception;
                    }
                    
                    using (XmlReader xmlReader = XmlReader.Create(streamReader))
                    {
                        bool foundImportType = false;
                        
                        try
                        {
                            foreach ((System.Type importType, DeviceXmlInfoContainer containerValue) in DeviceXmlInfoContainers)
                            {
                                DeviceXmlInfoContainer container = containerValue;

                                XmlSerializer serializer = container.Serializer;

                                // CanDeserialize checks whether the reader's root element matches
                                // this serializer's root. The first container that matches takes
                                // the file, and the loop stops.
                                if (serializer.CanDeserialize(xmlReader))
                                {
                                    // Stages the parsed profile together with its path;
                                    // HandleDeserializedSettings later passes both to AddProfile.
                                    container.profileList.Add(((IRenroTorDeviceProfileXML) serializer.Deserialize(xmlReader), path));

                                    if (spawnNotifications)
                                    {
                                        _instance.StartCoroutine(_instance.CO_SpawnImportedFileNotification(path, xmlImportExportType));
                                    }
                                    
                                    foundImportType = true;
                                    break;
                                }
                            }

                            // A match skips the unknown-file line below; no match falls through to
                            // it.
                            if (foundImportType)
                                continue;
                        }
                        catch (Exception e)
                        {
                            // A parse error is logged and the file is counted as unknown, so the
                            // rest of the batch still runs.
                            ErrorInformer.AddException(e);
                            UnknownFilePaths.Add(path);
                            continue;
                        }
                        
                        UnknownFilePaths.Add(path);
                    }
                }
            }
        }

        /// <summary>
        /// Waits half a second before queueing the message. WaitForSeconds follows Time.timeScale,
        /// so a time scale of zero holds the message back until time resumes.
        /// </summary>
        private IEnumerator CO_SpawnImportedFileNotification(string path, XmlImportExportType xmlImportExportType = XmlImportExportType.Profile)
        {
            yield return new WaitForSeconds(0.5f);
            SpawnImportedFileNotification(path, xmlImportExportType);
        }

        /// <summary>
        /// Queues a five-second success message picked from fileImportTexts by the import type.
        /// </summary>
        private static void SpawnImportedFileNotification(string path, XmlImportExportType xmlImportExportType = XmlImportExportType.Profile)
        {
            FileUtil.GetFileNameFromPath(path); 
            DialogBoxHandler.AddToNotificationQueueSuccess(_instance.fileImportTexts.GetLocalizedStringToString(xmlImportExportType), 5f); //get localized value
        }

        /// <summary>
        /// Drains the staging lists. Each container's profiles go to its manager through AddProfile
        /// with triggerEvents passed on, and then that list is cleared. A container whose manager
        /// is still null after one retry is skipped and keeps its staged profiles for a later call.
        /// Afterwards, one error notification is queued per unknown path, and that list is emptied.
        /// </summary>
        private static void HandleDeserializedSettings(bool triggerEvents = true)
        {
            foreach ((System.Type importType, DeviceXmlInfoContainer container) in DeviceXmlInfoContainers) {
                if (container.DeviceProfileManager == null)
                {
                    SetDeviceProfileManagersInInfoContainers();
                    
                    if (container.DeviceProfileManager == null)
                        continue;
                }
                    
                foreach ((IRenroTorDeviceProfileXML XML, string path) tuple in container.profileList)
                {
                    container.DeviceProfileManager?.AddProfile(tuple.XML, tuple.path, triggerEvents);
                }

                container.profileList.Clear();
            }

            if (UnknownFilePaths.Count == 0)
            {
                return;
            }
            
            foreach (var path in UnknownFilePaths)
            { 
                string name = FileUtil.GetFileNameFromPath(path);
                _instance.corruptOrUnknownFileText.Clear();
                // Arguments is created if null and reset on each pass, so each message carries
                // only the current file name as its sole argument.
                _instance.corruptOrUnknownFileText.Arguments ??= new List<object>();
                _instance.corruptOrUnknownFileText.Arguments.Clear();
                _instance.corruptOrUnknownFileText.Arguments.Add(name);
                DialogBoxHandler.AddToNotificationQueueError(_instance.corruptOrUnknownFileText.GetLocalizedString(), 5f);
            }

            UnknownFilePaths.Clear();
        }

        /// <summary>
        /// Returns false for an empty path, an unknown profile type or a serialization error, and
        /// true after a successful write. Failures to open the file are rethrown rather than
        /// returned.
        /// </summary>
        private static bool HandleFileExport(string path, IRenroTorDeviceProfileXML profileXML, bool spawnNotifications = true, XmlImportExportType xmlImportExportType = XmlImportExportType.Profile)
        {
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }

            // StreamWriter(path) creates the file or truncates an existing one.
            TextWriter writer = StreamWriterWrapper.GetStreamWriter((string param) => new StreamWriter(param), path, out var exception);

            if (exception != null)
            {
                throw exception;
            }
            
            XmlSerializer serializer = null;

            // Lookup uses the exact runtime type; for example, a WheelbaseProfileXML uses the
            // serializer created for WheelbaseProfileXML.
            if (DeviceXmlInfoContainers.TryGetValue(profileXML.GetType(), out DeviceXmlInfoContainer container))
            {
                serializer = container.Serializer;
            }

            if (serializer == null)
            {
                ErrorInformer.AddMessageWithTrace("Unknown type - cannot serialize", Environment.StackTrace);
                return false;
            }
            
            try
            {
                serializer.Serialize(writer, profileXML);

                // UI notifications are queued only from the main thread. On other threads the file
                // is still written and true is returned.
                if (spawnNotifications && ThreadService.IsCallerMainThread())
                {
                    DialogBoxHandler.AddToNotificationQueueSuccess(_instance.fileExportTexts.GetLocalizedStringToString(xmlImportExportType), 5f); //get localized value
                }

                writer.Close();
            }
            catch (Exception e)
            {
                // Logs the exception's own stack trace; the error dialog is likewise shown only on
                // the main thread.
                ErrorInformer.AddMessageWithTrace("Error while exporting profile", e.StackTrace);
                
                if (ThreadService.IsCallerMainThread())
                {
                    DialogBoxHandler.AddToNotificationQueueError(_instance.exportErrorFileText.GetLocalizedString(), 5f); //get localized value
                }

                return false;
            }

            return true;
        }
    }
}
