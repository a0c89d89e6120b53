using System;
using System.Collections.Generic;
using Mediators;
using Race_Hub_Scripts.Services.SimData;
using Race_Hub_Scripts.Services.SimData.UDP;
using TMPro;
using UI;
using UI.GameSettingItem;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;
using static RaceHub.Start.RaceHubStart;
using static RaceHub.Start.DevicePagesScene;

namespace RaceHub.Start
{
    /// <summary>
    /// The main scene's game settings page, the settings page's game tab: the game setting mediator with its game handler, which
    /// makes an item of the item prefab for each supported game (its port fields, plugin, drive file and patch buttons, 360 Hz
    /// toggle and state icons), and the supported game data service that an item's supported effects button asks. The handler,
    /// the text of the game detected and the warning icon are on the tab's panel; the mediator is on an object of its own, always
    /// active (its coroutines build the items and follow the game played while the tab is closed). The string tables are not in
    /// the commit: each localized string is its own key (an enum localizer holds each value under its name); the games the scene
    /// lists as legacy mode or guide override are none; art is blank.
    /// </summary>
    public static class GameSettingsScene
    {
        public static void Build(GameObject panel)
        {
            On<GameDataSupportedService>(m =>
            {
                EngineHost.SetField(m, "dialogTitle", Text("Supported effects in "));
                EngineHost.SetField(m, "dialogText", Text("Game data used by the LED effects and display layouts"));
            });
            On<GameSettingMediator>(m =>
            {
                var games = Child<GameSettingGameHandler>(panel, "Games");
                EngineHost.SetField(games, "gameSettingItemParent", Child(games.gameObject, "Detected").transform);
                EngineHost.SetField(games, "gameSettingItemParentInactive", Child(games.gameObject, "NotDetected").transform);
                EngineHost.SetField(games, "gameSettingItemPrefab", ItemPrefab());
                EngineHost.SetField(m, "gameHandler", games);
                EngineHost.SetField(m, "gameDetectedText", Child<TextMeshProUGUI>(panel, "GameDetected"));
                EngineHost.SetField(m, "RHSettingsWarningIcon", Child<Image>(panel, "SettingsWarning"));
                EngineHost.SetField(m, "gameDetectedlocalizedStr", Text("detected"));
                EngineHost.SetField(m, "gameDetectedStatuslocalizedStr", Text("Status:"));
                EngineHost.SetField(m, "pluginResultLocalizer", AppServicesScene.Localizer<is_enabled>("GameSettings"));
                EngineHost.SetField(m, "pluginUninstallResultLocalizer", AppServicesScene.Localizer<is_enabled>("GameSettings"));
                EngineHost.SetField(m, "portResultLocalizer", AppServicesScene.Localizer<PortResult>("GameSettings"));
                EngineHost.SetField(m, "connectionStateLocalizer", AppServicesScene.Localizer<ConnectionState>("GameSettings"));
            });
        }

        /// <summary>A game's item: its title, a sub-panel for each setting type, the buttons, toggles, port fields and state icons.</summary>
        private static GameObject ItemPrefab() => EngineHost.Prefab("GameSettingItem", root =>
        {
            var item = root.AddComponent<GameSettingItemHandler>();
            EngineHost.SetField(item, "title", Child<TextMeshProUGUI>(root, "Title"));
            EngineHost.SetField(item, "noSetupText", Child<TextMeshProUGUI>(root, "NoSetup"));
            var panels = new List<SubPanelHandler<GameSettingType>>();
            foreach (GameSettingType type in Enum.GetValues(typeof(GameSettingType)))
            {
                var panel = new SubPanelHandler<GameSettingType>();
                EngineHost.SetField(panel, "subPanelObject", Child(root, type + "Panel"));
                EngineHost.SetField(panel, "subPanelIdentifier", type);
                EngineHost.SetField(panel, "name", Text(type.ToString()));
                panels.Add(panel);
            }
            var selector = new SubPanelSelector<GameSettingType>();
            EngineHost.SetField(selector, "panels", panels);
            EngineHost.SetField(item, "subPanelSelector", selector);
            foreach (var button in new[] { "buttonFindFolder", "buttonSaveConfig", "buttonOpenGuide", "buttonAdd", "ButtonRemove", "buttonInstallPlugin",
                         "buttonUninstallPlugin", "buttonPatch", "buttonDriveSetupEnable", "buttonDriveSetupDisable", "buttonSupportedEffects" })
                EngineHost.SetField(item, button, Child<Button>(root, button));
            item.button360Hz = Toggle(root, "360Hz");
            item.toggleButtonDeleteCSV = Toggle(root, "DeleteCSV");
            item.text360HzGroup = Child(root, "360HzGroup");
            item.text360HzActive = Child<TextMeshProUGUI>(item.text360HzGroup, "Active");
            item.text360HzInactive = Child<TextMeshProUGUI>(item.text360HzGroup, "Inactive");
            item.check = Child<Image>(root, "Check");
            item.checkGray = Child<Image>(root, "CheckGray");
            item.unknown = Child<Image>(root, "Unknown");
            item.info = Child<Image>(root, "Info");
            item.warning = Child<Image>(root, "Warning");
            item.FFBwarning = Child<Image>(root, "FFBWarning");
            item.legacyMode = Child<TextMeshProUGUI>(root, "LegacyMode");
            item.inputFieldPortIn = Child<TMP_InputField>(root, "PortIn");
            item.inputFieldPortOut = Child<TMP_InputField>(root, "PortOut");
        });

        internal static LocalizedString Text(string key) => new LocalizedString("GameSettings", key);
    }
}
