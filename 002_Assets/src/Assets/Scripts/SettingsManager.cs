/*
 * Loads, migrates, checks and saves the app's settings as a JSON file under the user's Documents
 * folder, and offers typed static getters and setters for them. On Awake, the serialized inspector
 * container becomes the default template. An older XML file of bool settings is imported once and
 * then deleted. The JSON file is then either written from the defaults or read back and checked so
 * that each enum value has exactly one entry. Setters write into the singleton's container, raise
 * RaceHubSettingChangedEvent and rewrite the whole file. The static fields link the static load
 * paths to the single scene instance.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using MenuHandling.DialogBoxes;
using Newtonsoft.Json;
using Race_Hub_Scripts.Events;
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.MelteNo.XML;
using Race_Hub_Scripts.Utils;
using ServicesAndManagers;
using TMPro;
using UnityEngine;
using UnityEngine.UIElements;
using Object = UnityEngine.Object;
using Color = UnityEngine.Color;
using Debug = UnityEngine.Debug;

[Serializable]
public class SettingsManager : SingletonMonoBehaviour<SettingsManager>, ISerializationCallbackReceiver
{
    #region Editor Debug
    /// <summary>
    /// Ticked in the inspector to force one save on the next Update; Update clears it again.
    /// </summary>
    public bool saveTest;
    #endregion

    /// <summary>
    /// The trailing separator lets the file names below be joined by plain string concatenation.
    /// </summary>
    private static readonly string defaultDirectoryPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.Create), "Calvelin RenroTor", "RaceHub", "Settings") + Path.DirectorySeparatorChar;
    private static readonly string fileNameRaceHubSettings = "RaceHub Settings.xml";
    private static readonly string fileNameRaceHubSettingsJson = "RaceHub Settings.json";
    private const string SettingsXMLRootName = "RaceHubSettings";
    private const string SettingsBoolRootName = "BoolSettings";
    private const string AppVersionRootName = "LastRaceHubVersion";
    public static bool SettingsInitialized { get; private set; }
    /// <summary>
    /// Template taken from the serialized inspector container. It fills in missing entries and is
    /// written out when no JSON file exists yet.
    /// </summary>
    private static SettingsContainer _defaultSettingsContainer;
    /// <summary>
    /// Pretty-printed snapshot of the defaults, used only to compare line counts with the file on
    /// disk.
    /// </summary>
    private static string _defaultSettingsContainerJson;
    [SerializeField] private SettingsContainer settingsContainer;
    private bool settingsManagerReady;
    /// <summary>
    /// Filled only by the XML import, as a staging area before the values are copied into the
    /// container.
    /// </summary>
    private static ConcurrentDictionary<RaceHubSettingsBool, bool> _settingsBoolDictionary = new ConcurrentDictionary<RaceHubSettingsBool, bool>();
    public static event EventHandler<RaceHubSettingChangedEventArgs> RaceHubSettingChangedEvent;

    private void Awake()
    {
        bool alteredSettings = false;
        // The defaults must be captured before any load, because loading replaces
        // settingsContainer with the values read from disk.
        _defaultSettingsContainer = settingsContainer;
        _defaultSettingsContainerJson = JsonUtility.ToJson(_defaultSettingsContainer, true);
        // The directory must exist before File.WriteAllText in SaveSettings can create the file.
        CreateDefaultDirectoriesIfTheyDontExist();
        // Set before any load because SaveSettings refuses to run until this flag is true, and the
        // XML import saves at its end.
        settingsManagerReady = true;
        
        // The XML import runs first. On success it writes the JSON file, so the branch below then
        // finds that file and reads it back.
        if (File.Exists(defaultDirectoryPath + fileNameRaceHubSettings))
        {
            LoadExistingOldSettings();
        }

        if (!File.Exists(defaultDirectoryPath + fileNameRaceHubSettingsJson))
        {
            CreateSettingsFileFromDefaultValues();
        }
        else
        {
            alteredSettings = LoadExistingSettings();
        }

        // A freshly created file already holds the defaults, so a rewrite happens only when the
        // load reported changes.
        if (alteredSettings)
        {
            SaveSettings();
        }
    }

    // Editor Debug Only
    void Update()
    {
        // Application.isEditor keeps this debug toggle from doing anything in a built player.
        if (saveTest && Application.isEditor)
        {
            saveTest = false;
            SaveSettings();
        }
    }

    private static void OnRaceHubSettingChangedEvent(Enum setting, object value)
    {
        // The sender is null because the event is static and raised from static setters.
        RaceHubSettingChangedEvent?.Invoke(null, new RaceHubSettingChangedEventArgs()
        {
            Setting = setting,
            Value = value
        });
    }

    private static bool LoadExistingSettings()
    {
        SettingsContainer settingsContainerRead;
        bool changedSettings = false;
        try
        {
            // check if the default json and the single file json have the same number of lines - mark the settings as changed if not
            string jsonFile = File.ReadAllText(defaultDirectoryPath + fileNameRaceHubSettingsJson);
            // Example: if the defaults serialize to 40 lines and the file has 38 because a setting
            // was added since it was written, the flag forces a rewrite that adds the new entry to
            // disk.
            if (StringUtil.CountLines(jsonFile) != StringUtil.CountLines(_defaultSettingsContainerJson))
            {
                changedSettings = true;
            }

            // load the settings file - missing fields will be populated with default values, unknown fields will be discarded.
            settingsContainerRead = JsonUtility.FromJson<SettingsContainer>(jsonFile);

            // check if app version has changed since last run
            if (settingsContainerRead.RaceHubVersion != Application.version)
            {
                HandleNewVersion(settingsContainerRead);
                changedSettings = true;
            }

            // The read container replaces the instance's one and is then checked against the
            // enums; any entries added or removed there also set the flag.
            RunActionWhenInstanceExists(() =>
            {
               Instance.settingsContainer = settingsContainerRead;

               // check for missing / new settings
               if (Instance.CheckForAndAddMissingSettings())
               {
                   changedSettings = true;
               }
            });
            
        }
        catch (Exception e)
        {
            // Read and parse failures are reported and not rethrown, so Awake goes on with
            // whatever container the instance currently holds.
            ErrorInformer.AddErrorMessage("Unable to parse JSON settings");
            ErrorInformer.AddException(e);
        }

        return changedSettings;
    }

    private static void LoadExistingOldSettings()
    {
        // initialize the RaceHub Settings
        try
        {
            using TextReader tstream = StreamReaderWrapper.GetStreamReader<string>(path => new StreamReader(path), defaultDirectoryPath + fileNameRaceHubSettings, out Exception exception, true);
            // The wrapper reports failure through the out parameter. Rethrowing sends it to the
            // outer catch, which leaves the XML file in place so the import is tried again next
            // launch.
            if (exception != null) throw exception;
            
            // If the root or BoolSettings element is missing, the result is null and no values are
            // imported, but the lists are still checked and the file is still deleted.
            XElement dataRaceHubSettings = XDocument.Load(tstream).Element(SettingsXMLRootName)?.Element(SettingsBoolRootName);

            if (dataRaceHubSettings != null)
            {
                // A fresh dictionary keeps values from any earlier import from mixing in.
                _settingsBoolDictionary = new ConcurrentDictionary<RaceHubSettingsBool, bool>();
                foreach (var settingElement in dataRaceHubSettings.Elements())
                {
                    try
                    {
                       // Element names must match enum member names exactly. Enum.Parse throws
                       // ArgumentException for unknown names, and Convert.ToBoolean throws
                       // FormatException for text other than true/false. TryAdd keeps the first
                       // value when a name repeats.
                       RaceHubSettingsBool key = (RaceHubSettingsBool)Enum.Parse(typeof(RaceHubSettingsBool), settingElement.Name.LocalName);
                       _settingsBoolDictionary.TryAdd(key, Convert.ToBoolean(settingElement.Value));
                    }
                    catch (Exception e) when (e is ArgumentException or FormatException)
                    {
                        ErrorInformer.AddMessage("Found unsupported enum '" + settingElement.Name.LocalName + ":" + settingElement.Value + "' in settings file - skipping this element");
                    }
                }

                // re-add values in case we added any new enums that did not have a value
                KeyValuePair<RaceHubSettingsBool, bool>[] array = _settingsBoolDictionary.ToArray();
                
                // The bool list is replaced outright by the imported values. Enum values absent
                // from the XML are added back from the defaults by the check below.
                Instance.settingsContainer.BoolSettings.Clear();
                foreach (var keyValuePair in array)
                {
                    SerializableKeyValuePair<RaceHubSettingsBool, bool> result = new SerializableKeyValuePair<RaceHubSettingsBool, bool>(keyValuePair);
                    Instance.settingsContainer.BoolSettings.Add(result);                   
                }
            }
            
            // This also brings the other typed lists into line, not only the bools.
            Instance.CheckForAndAddMissingSettings();
            
            tstream.Close();
            tstream.Dispose();
            // Deleting the file makes the import run only once. This line is reached only when
            // nothing above threw.
            File.Delete(defaultDirectoryPath + fileNameRaceHubSettings);
        }
        catch (Exception exception)
        {
            ErrorInformer.AddException(exception);
            DialogBoxHandler.AddToNotificationQueueError("Failed to import old settings file. The file may be corrupt");
            return;
        }

        SaveSettings();
    }

    private bool CheckForAndAddMissingSettings()
    {
        // The non-short-circuit | makes every list get checked even after an earlier one reports a
        // change; || would skip the rest.
        return AddMissingAndRemoveUnknownSettings(settingsContainer.BoolSettings, _defaultSettingsContainer.BoolSettings) |
               AddMissingAndRemoveUnknownSettings(settingsContainer.EnumSettings, _defaultSettingsContainer.EnumSettings) |
               AddMissingAndRemoveUnknownSettings(settingsContainer.FloatSettings, _defaultSettingsContainer.FloatSettings) |
               AddMissingAndRemoveUnknownSettings(settingsContainer.IntSettings, _defaultSettingsContainer.IntSettings) |
               AddMissingAndRemoveUnknownSettings(settingsContainer.StringSettings, _defaultSettingsContainer.StringSettings) |
               AddMissingAndRemoveUnknownSettings(settingsContainer.VectorSettings, _defaultSettingsContainer.VectorSettings);
    }
    
    /// <summary>
    /// Example with enum {A,B,C} and list [A,A,D]: the second A is removed, and B and C are added
    /// from the defaults, giving [A,D,B,C]. The count 4 is not 3, so D is removed as unknown, and
    /// the method returns true.
    /// </summary>
    private static bool AddMissingAndRemoveUnknownSettings<T, K>(IList<SerializableKeyValuePair<T, K>> settingsList, IList<SerializableKeyValuePair<T, K>> defaultSettingsList)
    where T : Enum
    {
        T[] enumValues = (T[])Enum.GetValues(typeof(T));
        bool modifiedSettings = false;
        
        foreach (var enumVal in enumValues)
        {
            // identify missing settings
            int count = settingsList.Count(e => e.Key.Equals(enumVal));
            // A count of 0 means the setting is missing; a count above 1 means it is duplicated.
            // Both mark the list as modified.
            if (count != 1)
            {
                modifiedSettings = true;
                
                if (count < 1)
                {
                    // add any missing settings from the default settings
                    if (defaultSettingsList.Any(e => e.Key.Equals(enumVal)))
                    {
                        settingsList.Add(defaultSettingsList.First(e => e.Key.Equals(enumVal)));
                    }
                    else
                    {
                        // we should not get here, but just to be sure we always have all settings in both lists.
                        settingsList.Add(new SerializableKeyValuePair<T, K>(new KeyValuePair<T, K>(enumVal, default)));
                    }
                }

                if (count > 1)
                {
                    var itemsToRemove = settingsList.Where(e => e.Key.Equals(enumVal)).ToList();
                    // The first occurrence is kept; only the later duplicates are removed.
                    itemsToRemove.Remove(itemsToRemove.First());
                    foreach (var itemToRemove in itemsToRemove)
                    {
                        settingsList.Remove(itemToRemove);
                    }
                }
            }
        }

        // identify unknown settings
        List<SerializableKeyValuePair<T, K>> unknownSettingList = new List<SerializableKeyValuePair<T, K>>();
        // After the loop each enum value appears once, so any surplus entries must have keys
        // outside the enum.
        if (settingsList.Count != enumValues.Length)
        {
            modifiedSettings = true;
            foreach (var boolSetting in settingsList)
            {
                if (!enumValues.Contains(boolSetting.Key))
                {
                    unknownSettingList.Add(boolSetting);
                }
            }

            // remove the unknown settings
            foreach (var unknownSetting in unknownSettingList)
            {
                settingsList.Remove(unknownSetting);
            }
        }

        return modifiedSettings;
    }

    private static void HandleNewVersion(SettingsContainer settingsContainer)
    {
        // The loaded container takes the version held by the instance's serialized container, so
        // the next save records that version rather than the one read from disk.
        settingsContainer.RaceHubVersion = Instance.settingsContainer.RaceHubVersion;
        ResetSettingsOnNewVersion(settingsContainer);
        ErrorInformer.AddMessage("RaceHub version changed");
    }

    private static void ResetSettingsOnNewVersion(SettingsContainer settingsContainer)
    {
        try
        {
            // First throws InvalidOperationException when a key is absent; that is caught below,
            // and the later check restores the entry from the defaults. Both photosensitivity
            // flags are cleared on every version change.
            settingsContainer.BoolSettings.First(x => x.Key == RaceHubSettingsBool.PhotosensitivityWarningDontShowAgain).Value = false;
            settingsContainer.BoolSettings.First(x => x.Key == RaceHubSettingsBool.PhotosensitivityWarningAccepted).Value = false;
        }
        catch
        {
            ErrorInformer.AddMessage("RaceHub Settings not found - they will be restored");
        }
    }
    
    private static void SaveSettings(bool useDefaults = false)
    {
        // This guards against any path that reaches a save before Awake has captured the defaults
        // and set the flag.
        if (!Instance.settingsManagerReady)
        {
            ErrorInformer.AddErrorMessage("Trying to save settings before Settings Manager has been initialized. This is very wrong.");
            return;
        }
        
        // Each save serializes and overwrites the whole file, pretty-printed.
        var jsonSettings = JsonUtility.ToJson(useDefaults ? _defaultSettingsContainer : Instance.settingsContainer, true);
        File.WriteAllText(defaultDirectoryPath + fileNameRaceHubSettingsJson, jsonSettings);
    }

    public void OnBeforeSerialize()
    {
        // Unity calls this before serializing the object. It stamps the current app version, makes
        // this container the default template and checks it, so the serialized data keeps one
        // entry per enum value.
        settingsContainer.RaceHubVersion = Application.version;
        _defaultSettingsContainer = settingsContainer;
        CheckForAndAddMissingSettings();
    }

    public void OnAfterDeserialize()
    {
        
    }

    static void CreateDefaultDirectoriesIfTheyDontExist()
    {
        if (!Directory.Exists(defaultDirectoryPath))
        {
            Directory.CreateDirectory(defaultDirectoryPath);
        }
    }

    static void CreateSettingsFileFromDefaultValues()
    {
        // This guard stops an existing user file from being overwritten by the defaults.
        if (File.Exists(defaultDirectoryPath + fileNameRaceHubSettingsJson))
        {
            ErrorInformer.AddMessageWithTrace("Settings file already exists. You shouldn't be trying to create a new one from here", Environment.StackTrace);
            return;
        }
        
        SaveSettings(true);
    }

    public static bool GetBoolSetting(RaceHubSettingsBool setting)
    {
        // A linear scan that returns false when the key is absent, whereas the other getters throw
        // through First.
        foreach (var boolSetting in Instance.settingsContainer.BoolSettings)
        {
            if (boolSetting.Key == setting) return boolSetting.Value;
        }

        return false;
    }
    
    public static void SetBoolSetting(RaceHubSettingsBool setting, bool value)
    {
        // The change is deferred through PostReadyUtil, and the main-thread check runs inside the
        // deferred action. Calls that end up off the main thread are dropped without an error.
        PostReadyUtil.AddPostReadyAction(() =>
        {
            if (!ThreadService.IsCallerMainThread(false)) return;
            
            Instance.settingsContainer.BoolSettings.First(x => x.Key == setting).Value = value;
            OnRaceHubSettingChangedEvent(setting, value);
            SaveSettings();
        });
    }

    public static float GetFloatSetting(RaceHubSettingsFloat setting)
    {
        // First throws if the key is absent; the checks during load are what keep every enum key
        // present.
        return Instance.settingsContainer.FloatSettings.First(x => x.Key == setting).Value;
    }
    
    public static void SetFloatSetting(RaceHubSettingsFloat setting, float value)
    {
        // A call from another thread returns silently, with no change, no event and no save.
        if (!ThreadService.IsCallerMainThread(false)) return;
            
        Instance.settingsContainer.FloatSettings.First(x => x.Key == setting).Value = value;
        OnRaceHubSettingChangedEvent(setting, value);
        SaveSettings();
    }
    
    public static string GetStringSetting(RaceHubSettingsString setting)
    {
        return Instance.settingsContainer.StringSettings.First(x => x.Key == setting).Value;
    }
    
    public static void SetStringSetting(RaceHubSettingsString setting, string value)
    {
        if (!ThreadService.IsCallerMainThread(false)) return;
            
        Instance.settingsContainer.StringSettings.First(x => x.Key == setting).Value = value;
        OnRaceHubSettingChangedEvent(setting, value);
        SaveSettings();
    }
    
    public static int GetIntSetting(RaceHubSettingsInt setting)
    {
        return Instance.settingsContainer.IntSettings.First(x => x.Key == setting).Value;
    }
    
    public static void SetIntSetting(RaceHubSettingsInt setting, int value)
    {
        if (!ThreadService.IsCallerMainThread(false)) return;
            
        Instance.settingsContainer.IntSettings.First(x => x.Key == setting).Value = value;
        OnRaceHubSettingChangedEvent(setting, value);
        SaveSettings();
    }
    
    public static T GetEnumSetting<T>(RaceHubSettingsEnum setting)
    where T : struct, Enum
    {
        int enumValue = Instance.settingsContainer.EnumSettings.First(x => x.Key == setting).Value;
        // Enum values are stored as ints and turned back through their decimal text. A stored 2
        // becomes "2" and then (T)2, even when 2 is not a named member of T.
        return (T)Enum.Parse(typeof(T), enumValue.ToString());
    }
    
    public static void SetEnumSetting(RaceHubSettingsEnum setting, Enum value)
    {
        if (!ThreadService.IsCallerMainThread(false)) return;
            
        // Convert.ToInt32 turns the boxed enum into its underlying number. The event still carries
        // the original Enum value, not the int.
        int intValue = Convert.ToInt32(value);
        Instance.settingsContainer.EnumSettings.First(x => x.Key == setting).Value = intValue;
        OnRaceHubSettingChangedEvent(setting, value);
        SaveSettings();
    }
    
    public static Color GetColor(RaceHubSettingsVector4 setting)
    {
        // Vector4 converts implicitly to Color, so x, y, z and w become r, g, b and a.
        return Instance.settingsContainer.VectorSettings.First(x => x.Key == setting).Value;
    }
    
    public static Vector4 GetVector4(RaceHubSettingsVector4 setting)
    {
        return Instance.settingsContainer.VectorSettings.First(x => x.Key == setting).Value;
    }
    
    public static void SetColorSetting(RaceHubSettingsVector4 setting, Color value)
    {
        if (!ThreadService.IsCallerMainThread(false)) return;
            
        // The Color is stored through its implicit conversion to Vector4, so a colour and a vector
        // can share the same list.
        Instance.settingsContainer.VectorSettings.First(x => x.Key == setting).Value = value;
        OnRaceHubSettingChangedEvent(setting, value);
        SaveSettings();
    }
    
    public static void SetVectorSetting(RaceHubSettingsVector4 setting, Vector4 value)
    {
        if (!ThreadService.IsCallerMainThread(false)) return;
            
        Instance.settingsContainer.VectorSettings.First(x => x.Key == setting).Value = value;
        OnRaceHubSettingChangedEvent(setting, value);
        SaveSettings();
    }
}
