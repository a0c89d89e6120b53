using System.Collections.Generic;
using Mediators;
using Mediators.DeviceUpgrade;
using Race_Hub_Scripts.MelteNo;
using Race_Hub_Scripts.MelteNo.Devices.Pedals;
using Race_Hub_Scripts.MelteNo.XML;
using ServicesAndManagers;
using ServicesAndManagers.FeatureManagement.DataObjects;
using TMPro;
using UI;
using UI.DeviceInfo;
using UI.Settings;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;
using static RaceHub.Start.RaceHubStart;

namespace RaceHub.Start
{
    /// <summary>
    /// The settings page: its menu (a tab each for general settings, games and info, whose panels the page's menu handler opens),
    /// the general settings as toggles made from the setting explainer prefab, and the info page with the connected devices'
    /// names, firmware and serial numbers and Race Hub's version. Which settings the general page lists is scene data the commit
    /// does not hold: the bool settings of the program's window and rendering. The device upgrade part is in the general panel,
    /// the settings menu entry that the upgrade mediator's code names. The game tab is the game settings page (GameSettingsScene).
    /// </summary>
    public static class SettingsScene
    {
        /// <summary>The settings page with its menu; it hands the page back for the main menu.</summary>
        public static GameObject Build()
        {
            var page = new GameObject("SettingsPage");
            var explainerPrefab = SettingExplainerPrefab();
            var general = GeneralPanel(page, explainerPrefab);
            UpgradePanel(general, explainerPrefab);
            var game = Child(page, "GamePanel");
            GameSettingsScene.Build(game);
            var info = InfoPanel(page);
            MainMenuScene.MenuButton(page, UIIdentifier.SettingsMenuGeneral);
            MainMenuScene.MenuButton(page, UIIdentifier.SettingsMenuGameSetup);
            MainMenuScene.MenuButton(page, UIIdentifier.SettingsMenuInfo);
            var menu = page.AddComponent<UIMenuHandler>();
            EngineHost.SetField(menu, "_parentMenuIdentifier", UIIdentifier.SettingsMenu);
            EngineHost.SetField(menu, "menus", new List<UIMenuHandlerMenuInfo>
            {
                new() { identifier = UIIdentifier.SettingsMenuGeneral, menuGameObject = general, featureType = new ControlFeatureInfoHandler() },
                new() { identifier = UIIdentifier.SettingsMenuGameSetup, menuGameObject = game, featureType = new ControlFeatureInfoHandler() },
                new() { identifier = UIIdentifier.SettingsMenuInfo, menuGameObject = info, featureType = new ControlFeatureInfoHandler() },
            });
            return page;
        }

        private static GameObject GeneralPanel(GameObject page, GameObject explainerPrefab)
        {
            var panel = Child(page, "GeneralPanel");
            var settings = panel.AddComponent<GeneralSettingsHandler>();
            var items = new List<GeneralSettingsItem<RaceHubSettingsBool>>();
            foreach (var setting in new[] { RaceHubSettingsBool.StartWithWindows, RaceHubSettingsBool.StartMinimized, RaceHubSettingsBool.HideWhenMinimized,
                         RaceHubSettingsBool.LowSpecRenderingMode, RaceHubSettingsBool.DisableOptimizations })
            {
                var item = new GeneralSettingsItem<RaceHubSettingsBool>();
                EngineHost.SetField(item, "setting", setting);
                EngineHost.SetField(item, "title", new LocalizedString("Settings", setting + " title"));
                EngineHost.SetField(item, "text", new LocalizedString("Settings", setting + " text"));
                items.Add(item);
            }
            EngineHost.SetField(settings, "settingsListBools", items);
            EngineHost.SetField(settings, "layout", Child(panel, "Layout").transform);
            EngineHost.SetField(settings, "SettingsExplainerPrefab", explainerPrefab);
            return panel;
        }

        /// <summary>A setting with its title, text and its input, a toggle or a dropdown.</summary>
        private static GameObject SettingExplainerPrefab() => EngineHost.Prefab("SettingExplainer", go =>
        {
            var explainer = go.AddComponent<SettingExplainerHandler>();
            EngineHost.SetField(explainer, "titleLabel", Child<TextMeshProUGUI>(go, "Title"));
            EngineHost.SetField(explainer, "textLabel", Child<TextMeshProUGUI>(go, "Text"));
            var toggle = Child<ToggleButtonHandler>(go, "Toggle");
            toggle.useText = false;
            toggle.button = toggle.gameObject.AddComponent<Button>();
            toggle.toggleGraphicsOn = Child(toggle.gameObject, "On");
            toggle.toggleGraphicsOff = Child(toggle.gameObject, "Off");
            explainer.toggleButtonObject = toggle.gameObject;
            explainer.dropdownObject = LedScene.Dropdown(go, "Dropdown");
        });

        /// <summary>The general panel's device upgrade part: the upgrade mediator, whose dropdown handlers (pedals, wheelbases,
        /// steering wheels) make a dropdown from the setting explainer prefab in its content holder for a connected device that
        /// may be upgraded. Which hardware a device may become is scene data the commit does not hold: none, with no upgrade
        /// overrides and no slew rates of upgraded wheelbases. The pedals' and the wheelbases' handlers hold one restriction
        /// each as a new list entry is (the hardware type's default value, no upgrade): a handler without restrictions makes no
        /// dropdown for its connected device, whose update then fails on it; a device of other hardware finds no restriction
        /// and its dropdown is removed. The mediator is on an object of its own, always active (it takes the device changes in
        /// its Update), as the singleton look-up finds it.</summary>
        private static void UpgradePanel(GameObject general, GameObject explainerPrefab)
        {
            On<DeviceUpgradeMediator>(m =>
            {
                m.contentPanel = Child(general, "UpgradePanel");
                EngineHost.SetField(m, "contentHolder", Child(m.contentPanel, "Layout").transform);
                EngineHost.SetField(m, "settingExplainerPrefab", explainerPrefab);
                foreach (var (field, text) in new[] { ("upgradeErrorTitle", "Upgrade failed"), ("upgradeError", "The upgrade failed. Code {0}"),
                             ("upgradeNotificationSuccess", "{0} is upgraded to {1}"), ("upgradeNotificationSuccessRevert", "{0} is back to its hardware"),
                             ("noUpgradeString", "No upgrade") })
                    EngineHost.SetField(m, field, new LocalizedString("DeviceUpgrade", text));
                EngineHost.SetField(m, "upgradablePedals", Upgrades(SimDeviceType.Pedal, RenroTorPedalHardwareId.Default));
                EngineHost.SetField(m, "upgradableWheelbases", Upgrades(SimDeviceType.Wheelbase, WheelbaseHardwareType.None));
                EngineHost.SetField(m, "upgradableSteeringWheels", Upgrades<SimDeviceClass>(SimDeviceType.SteeringWheel));
                EngineHost.SetField(m, "upgradeOverridesPedalDefault", new PedalUpgradeOverride());
                EngineHost.SetField(m, "upgradeOverridesPedal", new List<PedalUpgradeOverride>());
                EngineHost.SetField(m, "upgradeOverridesWheelbase", new List<WheelbaseUpgradeOverride>());
                EngineHost.SetField(m, "upgradedSlewRateValues", new List<SerializableKeyValuePair<WheelbaseHardwareType, float>>());
            });
        }

        /// <summary>A device type's upgrade dropdown handler with its texts and a restriction for each hardware type given, each
        /// offering no upgrade.</summary>
        private static DeviceUpgradeUIHandler<T> Upgrades<T>(SimDeviceType deviceType, params T[] hardware)
        {
            var handler = new DeviceUpgradeUIHandler<T>();
            EngineHost.SetField(handler, "deviceType", deviceType);
            foreach (var field in new[] { "upgradeDescriptionTitle", "upgradeDescription", "upgradeResetWarningTitle", "upgradeResetWarning",
                         "upgradeWarningTitle", "upgradeWarning", "upgradeYesButtonText", "revertYesButtonText" })
                EngineHost.SetField(handler, field, new LocalizedString("DeviceUpgrade", field));
            var restrictions = new List<DeviceUpgradeRestriction<T>>();
            foreach (var type in hardware)
            {
                var restriction = new DeviceUpgradeRestriction<T>();
                EngineHost.SetField(restriction, "deviceEnum", type);
                EngineHost.SetField(restriction, "upgradableTo", new List<T>());
                restrictions.Add(restriction);
            }
            EngineHost.SetField(handler, "deviceUpgradeRestrictions", restrictions);
            return handler;
        }

        /// <summary>The info page: its photosensitivity warning and voucher buttons (the voucher button shown while a voucher is
        /// offered) and the device info list.</summary>
        private static GameObject InfoPanel(GameObject page)
        {
            var panel = Child(page, "InfoPanel");
            var infoPage = panel.AddComponent<InfoPageManager>();
            EngineHost.SetField(infoPage, "_photosensitivityWarningButton", Child<Button>(panel, "PhotosensitivityWarning"));
            var voucher = Child<Button>(panel, "Voucher");
            voucher.gameObject.SetActive(false);
            EngineHost.SetField(infoPage, "_voucherButton", voucher);

            var deviceInfo = Child<DeviceInfoHandler>(panel, "DeviceInfo");
            var list = Child(deviceInfo.gameObject, "Layout");
            EngineHost.SetField(deviceInfo, "deviceInfoItemPrefab", EngineHost.Prefab("DeviceInfoItem", DeviceInfoItem).GetComponent<DeviceInfoItem>());
            var titles = Child(deviceInfo.gameObject, "Titles");
            DeviceInfoItem(titles);
            EngineHost.SetField(deviceInfo, "deviceInfoItemTitles", titles.GetComponent<DeviceInfoItem>());
            EngineHost.SetField(deviceInfo, "layout", list.transform);
            EngineHost.SetField(deviceInfo, "layoutRect", (RectTransform)list.transform);
            EngineHost.SetField(deviceInfo, "parentRect", (RectTransform)deviceInfo.transform);
            foreach (var title in new[] { "deviceNameTitle", "deviceUpgradeTitle", "deviceVersionTitle", "deviceSerialTitle", "deviceNoSerialText" })
                EngineHost.SetField(deviceInfo, title, new LocalizedString("DeviceInfo", title));
            EngineHost.SetField(deviceInfo, "raceHubVersionText", Child<TextMeshProUGUI>(deviceInfo.gameObject, "RaceHubVersion"));
            EngineHost.SetField(deviceInfo, "noDeviceText", Child(deviceInfo.gameObject, "NoDevice"));
            // the names of the hardware an upgraded device has become are scene data the commit does not hold: none
            var names = Child<DeviceNameHandler>(panel, "DeviceNames");
            EngineHost.SetField(names, "pedalNames", new List<HumanFriendlyPedalName>());
            EngineHost.SetField(names, "wheelbaseNames", new List<HumanFriendlyWheelbaseName>());
            return panel;
        }

        /// <summary>A row of the device info list: a text and its title for each of the device's name, upgrade, firmware and
        /// bootloader versions and serial number.</summary>
        private static void DeviceInfoItem(GameObject row)
        {
            var item = row.AddComponent<DeviceInfoItem>();
            foreach (var text in new[] { "deviceType", "deviceUpgrade", "deviceVersion", "deviceVersionBootloader", "deviceSerial" })
            {
                EngineHost.SetField(item, text + "Text", Child<TextMeshProUGUI>(row, text));
                EngineHost.SetField(item, text + "TitleText", Child<TextMeshProUGUI>(row, text + "Title"));
            }
            foreach (var title in new[] { "deviceNameTitle", "deviceUpgradeTitle", "deviceVersionTitle", "deviceVersionBootloaderTitle", "deviceSerialTitle" })
                EngineHost.SetField(item, title, new LocalizedString("DeviceInfo", title));
        }
    }
}
