/*
 * Checks that ProfileManagerHandler saves and reloads display profiles, that a broken profile file
 * is skipped, that an unreadable old XML settings file leaves the JSON settings alone, and that a
 * profile's keys survive a JSON round trip. Start builds the handler on an inactive object and
 * sets its two managers and layout service through EngineHost.SetField. It then activates the
 * object, so Awake loads the profiles; a second Start on the same folder stands for the next
 * program start. Each disk test destroys the live handler object in finally and deletes its "
 * Display" and " LED" folders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Display.Profile;
using ProfileManagement;
using ServicesAndManagers;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace RaceHub.Tests.Services
{
    /// <summary>
    /// xUnit never runs tests of one collection in parallel; these share the handler reached
    /// through the static ProfileManagerHandler.Display.
    /// </summary>
    [Collection("Engine")]
    public class ProfileManagerTests
    {
        /// <summary>
        /// Sets three non-public fields by name: the subfolder name, a new ProfileInfo and an empty
        /// profile list. The manager so starts with no profiles in memory and saves under the
        /// test's own folder.
        /// </summary>
        private static ProfileManager<T, K> Manager<T, K>(string folder) where T : class where K : class
        {
            var manager = new ProfileManager<T, K>();
            EngineHost.SetField(manager, "_profileSubFolderName", folder);
            EngineHost.SetField(manager, "_profileInfo", new ProfileInfo());
            EngineHost.SetField(manager, "profiles", new List<ProfileManagerProfile<T, K>>());
            return manager;
        }

        /// <summary>The scene's ProfileManagerHandler as the scene holds it: its two profile managers with their folders, and the
        /// display layout service that builds display profiles. Its Awake loads the profiles.</summary>
        private static GameObject Start(string folder)
        {
            var go = new GameObject("Profiles");
            // Deactivating first keeps Unity from running the handler's Awake during AddComponent,
            // before its fields are set; Awake runs on SetActive(true) below.
            go.SetActive(false);
            var handler = go.AddComponent<ProfileManagerHandler>();
            // The two folders differ only in their " LED" and " Display" endings, which the
            // cleanup relies on to find the LED folder from the display one.
            EngineHost.SetField(handler, "_LED", Manager<DisplayLayoutElementIdentifierSerializables, DefaultLEDSerializables>(folder + " LED"));
            EngineHost.SetField(handler, "_display", Manager<DisplayLayoutIdentifier, DefaultDisplaySerializables>(folder + " Display"));
            EngineHost.SetField(handler, "_profileBuilderDisplay", go.AddComponent<DisplayLayoutService>());
            RaceHub.Tests.UI.SceneObjects.SetInstance(handler);
            go.SetActive(true);
            return go;
        }

        [Fact]
        public void ADisplayProfileMadeTheDefault_IsSavedInItsFolderAndLoadedAsTheCurrentOneOnTheNextStart()
        {
            using var scene = new ServicesScene(SWVersionType.DEVTEST);
            // The "N" format is 32 hex digits with no hyphens; the first eight give names such as
            // "Test 3f9a1c0b", so runs do not read each other's files.
            string folder = "Test " + Guid.NewGuid().ToString("N")[..8];
            var first = Start(folder);
            // Read before try so that finally can delete the folder even when an assertion fails.
            string saved = ProfileManagerHandler.Display.defaultSavePath;
            try
            {
                var display = ProfileManagerHandler.Display;
                Assert.Equal("Default", display.GetCurrentProfile().id); // made on the first start
                var night = new ProfileManagerProfile<DisplayLayoutIdentifier, DefaultDisplaySerializables> { name = "Night" };
                night.ReplaceSerializables(new List<DisplayLayoutIdentifier>());
                night.ReplaceSerializablesSingle(new DefaultDisplaySerializables { layoutName = "Rally", displayBrightness = 0.25f });
                display.UpdateOrAddProfile(night);
                // Index 1 is the new profile, after "Default" at index 0; it is made current and
                // then default, which the next start should pick up.
                display.SetCurrentProfile(1);
                display.SetDefaultProfileToCurrent();
                Object.DestroyImmediate(first);

                Start(folder);

                var loaded = ProfileManagerHandler.Display.GetCurrentProfile();
                // The id is the one the saved profile already held, so the loaded profile is that
                // profile and not a new one with the same name.
                Assert.Equal((night.id, "Night"), (loaded.id, loaded.name));
                Assert.Equal(("Rally", 0.25f), (loaded.GetSerializablesSingle().layoutName, loaded.GetSerializablesSingle().displayBrightness));
                // Exactly two files, one per profile and named after it, sorted so the order
                // GetFiles returns does not matter.
                Assert.Equal(new[] { "Default.json", "Night.json" }, Directory.GetFiles(saved, "*.json").Select(Path.GetFileName).OrderBy(n => n));
            }
            finally
            {
                // The second Start's object is not kept in a variable, so it is found by type; the
                // null-conditional lets the cleanup go on when no handler is left.
                Object.DestroyImmediate(Object.FindObjectOfType<ProfileManagerHandler>()?.gameObject);
                Directory.Delete(saved, true);
                Directory.Delete(saved.Replace(" Display", " LED"), true);
            }
        }
    
        [Fact]
        public void AProfileFileThatIsNotAProfileIsLeftOutOnTheNextStart()
        {
            using var scene = new ServicesScene(SWVersionType.DEVTEST);
            string folder = "Test " + Guid.NewGuid().ToString("N")[..8];
            // Started and destroyed at once, only to create the folders with the Default profile
            // and learn the save path.
            Object.DestroyImmediate(Start(folder));
            string saved = ProfileManagerHandler.Display.defaultSavePath;
            try
            {
                File.WriteAllText(Path.Combine(saved, "Broken.json"), "{ \"id\": ");

                Start(folder);

                var display = ProfileManagerHandler.Display;
                display.SetCurrentProfile(1); // there is no second profile
                // Had the broken file loaded as a second profile, index 1 would exist; the current
                // profile stays "Default" at 0.
                Assert.Equal(("Default", 0), (display.GetCurrentProfile().id, display.GetCurrentProfileIndex()));
            }
            finally
            {
                Object.DestroyImmediate(Object.FindObjectOfType<ProfileManagerHandler>()?.gameObject);
                Directory.Delete(saved, true);
                Directory.Delete(saved.Replace(" Display", " LED"), true);
            }
        }

        // The settings of the old XML form that cannot be read are not imported: the user's JSON settings stay as saved.
        [Fact]
        public void AnOldSettingsFileThatCannotBeReadLeavesTheSavedSettings()
        {
            using var scene = new ServicesScene(SWVersionType.DEVTEST, typeof(UIBuilderSerializedVars));
            // Reflection reads the private static directory SettingsManager itself uses, so the
            // real settings files are written there; the earlier JSON text is kept in before and
            // restored in finally.
            string folder = (string)typeof(SettingsManager).GetField("defaultDirectoryPath", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            string json = folder + "RaceHub Settings.json", xml = folder + "RaceHub Settings.xml";
            string before = File.Exists(json) ? File.ReadAllText(json) : null;
            var saved = new SettingsContainer { RaceHubVersion = Application.version };
            saved.BoolSettings.Add(new(RaceHubSettingsBool.StartWithWindows, true));
            Directory.CreateDirectory(folder);
            File.WriteAllText(json, JsonUtility.ToJson(saved, true));
            // An XML file cut off after its opening elements, so it cannot be parsed.
            File.WriteAllText(xml, "<RaceHubSettings><BoolSettings>");
            try
            {
                // The live SettingsManager gets an empty container, so no value already in memory
                // can satisfy the assertion.
                RaceHub.Tests.UI.SceneObjects.Live<SettingsManager>(s => EngineHost.SetField(s, "settingsContainer", new SettingsContainer()));

                Assert.True(SettingsManager.GetBoolSetting(RaceHubSettingsBool.StartWithWindows));
            }
            finally
            {
                Object.DestroyImmediate(Object.FindObjectOfType<SettingsManager>()?.gameObject);
                File.Delete(xml);
                if (before == null) File.Delete(json); else File.WriteAllText(json, before);
            }
        }

        [Fact]
        public void KeysSetOnANewProfileAreKeptOnceWhenItIsSavedAndLoaded()
        {
            var profile = new ProfileManagerProfile<DisplayLayoutIdentifier, DefaultDisplaySerializables> { name = "Night" };
            profile.AddOrUpdateBoolKey(RaceHubSettingsBool.StartWithWindows, true);
            profile.AddOrUpdateIntKey(RaceHubSettingsBool.StartWithWindows, 3);
            profile.AddOrUpdateStringKey(RaceHubSettingsBool.StartWithWindows, "Rally");

            // as the profile manager saves a profile and reads it back
            var loaded = JsonUtility.FromJson<ProfileManagerProfile<DisplayLayoutIdentifier, DefaultDisplaySerializables>>(profile.ToJson());

            Assert.Equal((true, 3, "Rally"), (loaded.GetBoolKey(RaceHubSettingsBool.StartWithWindows), loaded.TryGetIntKey(RaceHubSettingsBool.StartWithWindows),
                loaded.TryGetStringKey(RaceHubSettingsBool.StartWithWindows)));
            // One entry in each list after ToJson and FromJson: the round trip neither drops the
            // keys nor adds copies of them.
            Assert.Equal((1, 1, 1), (loaded.boolKeys.Count, loaded.intKeys.Count, loaded.stringKeys.Count));
        }
    }
}
