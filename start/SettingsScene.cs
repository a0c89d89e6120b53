using System.Collections.Generic;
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
    /// The settings page: its menu (a tab each for general settings and info, whose panels the page's menu handler opens), the general settings
    /// as toggles made from the setting explainer prefab, and the info page with the connected devices' names, firmware and
    /// serial numbers and Race Hub's version. Which settings the general page lists is scene data the commit does not hold:
    /// the bool settings of the program's window and rendering. The page's game setup and upgrade panels are not built here.
    /// </summary>
    public static class SettingsScene
    {
        /// <summary>The settings page with its menu; it hands the page back for the main menu.</summary>
        public static GameObject Build()
        {
            var page = new GameObject("SettingsPage");
            var general = GeneralPanel(page);
            var info = InfoPanel(page);
            MainMenuScene.MenuButton(page, UIIdentifier.SettingsMenuGeneral);
            MainMenuScene.MenuButton(page, UIIdentifier.SettingsMenuInfo);
            var menu = page.AddComponent<UIMenuHandler>();
            EngineHost.SetField(menu, "_parentMenuIdentifier", UIIdentifier.SettingsMenu);
            EngineHost.SetField(menu, "menus", new List<UIMenuHandlerMenuInfo>
            {
                new() { identifier = UIIdentifier.SettingsMenuGeneral, menuGameObject = general, featureType = new ControlFeatureInfoHandler() },
                new() { identifier = UIIdentifier.SettingsMenuInfo, menuGameObject = info, featureType = new ControlFeatureInfoHandler() },
            });
            return page;
        }

        private static GameObject GeneralPanel(GameObject page)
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
            EngineHost.SetField(settings, "SettingsExplainerPrefab", EngineHost.Prefab("SettingExplainer", go =>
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
            }));
            return panel;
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
