using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Mediators.LedRendering;
using Mediators.SteeringWheel;
using ProfileManagement;
using Race_Hub_Scripts.MelteNo.Manager;
using Race_Hub_Scripts.MelteNo.XML;
using Race_Hub_Scripts.Services.USBHandler;
using RaceHub.Start;
using RaceHub.Stubs.Devices;
using RaceHub.Tests.Devices;
using UI.DeviceInfo;
using ServicesAndManagers;
using TMPro;
using UI.Settings;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace RaceHub.Tests.Start
{
    // The main scene's pages as the start builds them: the main menu, the settings page, the display page and a device page.
    [Collection("Engine")]
    public class MainScenePagesTests
    {
        private readonly StartFixture _fixture;

        public MainScenePagesTests(StartFixture fixture) => _fixture = fixture;

        private static GameObject Find(string path)
        {
            var names = path.Split('/');
            var found = SceneManager.GetActiveScene().GetRootGameObjects().First(g => g.name == names[0]).transform;
            foreach (var name in names.Skip(1)) found = found.Find(name);
            return found.gameObject;
        }

        private static void Click(string path)
        {
            Find(path).GetComponent<Button>().OnPointerClick(new PointerEventData(null) { button = PointerEventData.InputButton.Left });
            EngineHost.Step(2);
        }

        /// <summary>Runs a test on the main scene booted with the stand-in wheelbase and pedals plugged into a device folder of
        /// their own; the device folder setting and the player are put back afterwards.</summary>
        private void WithStandInWheelbaseAndPedals(Action<StandInWheelbase, StandInPedals, DeviceFolder> test)
        {
            string folder = Path.Combine(Path.GetTempPath(), "racehub-usb-" + Guid.NewGuid().ToString("N")[..8]);
            string setting = Environment.GetEnvironmentVariable(Win32Native.DeviceFolderSetting);
            Environment.SetEnvironmentVariable(Win32Native.DeviceFolderSetting, folder);
            try
            {
                using var devices = new DeviceFolder(folder);
                var wheelbase = devices.Plug(new StandInWheelbase());
                var pedals = devices.Plug(new StandInPedals());
                _fixture.BootToMainScene();
                test(wheelbase, pedals, devices);
            }
            finally
            {
                Environment.SetEnvironmentVariable(Win32Native.DeviceFolderSetting, setting);
                EngineHost.Reset();
            }
        }

        private static ToggleButtonHandler SettingToggle(RaceHubSettingsBool setting) =>
            Find("SettingsPage/GeneralPanel/Layout").GetComponentsInChildren<SettingExplainerHandler>()
                .Single(s => s.title.TableEntryReference.ToString() == setting + " title").toggleButtonObject.GetComponent<ToggleButtonHandler>();

        // The display page is open at the start; the main menu's settings button opens the settings page (at its first panel) and
        // closes the display page, and the settings page's info tab opens the info panel and closes the general panel.
        [Fact]
        public void AMenuOpenedThroughItsButtonShowsItsPageAndHidesTheOthers()
        {
            _fixture.BootToMainScene();
            EngineHost.Step(3);
            var display = Find("DisplayPage");
            var settings = Find("SettingsPage");
            Assert.True(display.activeSelf);
            Assert.False(settings.activeSelf);

            Click("MainMenu/SettingsMenuButton");
            Assert.True(settings.activeSelf);
            Assert.False(display.activeSelf);
            Assert.True(Find("SettingsPage/GeneralPanel").activeSelf);
            Assert.False(Find("SettingsPage/InfoPanel").activeSelf);

            Click("SettingsPage/SettingsMenuInfoButton");
            Assert.True(Find("SettingsPage/InfoPanel").activeSelf);
            Assert.False(Find("SettingsPage/GeneralPanel").activeSelf);
            Assert.True(settings.activeSelf);
        }

        // With the device stand-in's wheelbase and pedals connected, the settings page's info panel lists each with its name,
        // firmware and bootloader versions and serial number.
        [Fact]
        public void TheInfoPageListsTheConnectedDevicesWithTheirFirmware() => WithStandInWheelbaseAndPedals((wheelbase, pedals, _) =>
        {
            Assert.True(DeviceFixture.RunUntil(() => GlobalDeviceManager.ConnectedMelteNo.Values.Select(d => d.SerialNumber)
                .Intersect(new[] { wheelbase.Serial, pedals.Serial }).Count() == 2, 5f));
            Click("MainMenu/SettingsMenuButton");
            Click("SettingsPage/SettingsMenuInfoButton");

            var rows = Find("SettingsPage/InfoPanel/DeviceInfo/Layout").GetComponentsInChildren<DeviceInfoItem>()
                .Select(r => string.Join(" ", new[] { "deviceType", "deviceVersion", "deviceVersionBootloader", "deviceSerial" }
                    .Select(t => r.transform.Find(t).GetComponent<TextMeshProUGUI>().text))).ToList();
            foreach (var device in GlobalDeviceManager.ConnectedMelteNo.Values)
                Assert.Contains($"{device.GetDeviceName()} {device.FirmwareVersion.PresentableString} {device.BootloaderVersion.PresentableString} {device.SerialNumber}", rows);
            Assert.Contains(rows, r => r.StartsWith("Forte Wheelbase ") && r.EndsWith(" " + wheelbase.Serial));
            Assert.Contains(rows, r => r.StartsWith("Forte Pedals ") && r.EndsWith(" " + pedals.Serial));
            Assert.False(Find("SettingsPage/InfoPanel/DeviceInfo/NoDevice").activeSelf);
        });

        // The stand-in wheelbase and pedals are Forte hardware, for which the scene offers no upgrade: once their pages have them, the
        // settings page's upgrade panel lists neither with an upgrade dropdown, and the upgrade feature stays off.
        [Fact]
        public void TheUpgradePanelListsNoConnectedDeviceWithoutAnUpgrade() => WithStandInWheelbaseAndPedals((wheelbase, pedals, _) =>
        {
            Assert.True(DeviceFixture.RunUntil(() => WheelbaseDataMediator.GetCurrentRenroTorWheelbase()?.SerialNumber == wheelbase.Serial
                && MediatorPedalsMaster.CurrentPedal?.SerialNumber == pedals.Serial && MediatorPedalsMaster.pedalFound, 5f));
            EngineHost.Step(3);

            Assert.Empty(Find("SettingsPage/GeneralPanel/UpgradePanel/Layout").GetComponentsInChildren<SettingExplainerHandler>(true));
            Assert.False(FeatureManagementService.GetSetting(RaceHubFeatureType.DeviceUpgradeSupport));
        });

        // The wheelbase page's menu typed on the console clicks its menu button: typed before the plugged wheelbase is found, it waits
        // for it, then the page opens (its master's OnPanelEnable runs) and the display page closes; once the wheelbase is unplugged
        // its page closes, and the menu is refused.
        [Fact]
        public void ADevicePageOpensThroughItsMenuButtonWhileItsDeviceIsPlugged() => WithStandInWheelbaseAndPedals((wheelbase, _, devices) =>
            WithPrintedLines(printed =>
            {
                DialogsScene.Answers.Enqueue("WheelbaseMenu");
                Assert.True(DeviceFixture.RunUntil(() => printed.Contains("Menu: WheelbaseMenu open"), 5f));
                Assert.True(Find("WheelbasePage").activeSelf);
                Assert.True(WheelbaseDataMediator.WheelbaseUiActive);
                Assert.False(Find("DisplayPage").activeSelf);

                devices.Unplug(wheelbase);
                Assert.True(DeviceFixture.RunUntil(() => !Find("WheelbasePage").activeSelf, 5f));
                DialogsScene.Answers.Enqueue("WheelbaseMenu");
                Assert.True(DeviceFixture.RunUntil(() => printed.Contains("Menu: WheelbaseMenu refused")));
                Assert.False(Find("WheelbasePage").activeSelf);
            }));

        // A menu typed before the main menu is up is taken once the menu handler has set up its pages: without its device, a device
        // page is refused and stays closed.
        [Fact]
        public void ADevicePageMenuTypedBeforeTheMainMenuIsUpIsRefusedWithoutItsDevice()
        {
            _fixture.BootToMainScene(); // the main scene loaded, its objects not yet started
            WithPrintedLines(printed =>
            {
                DialogsScene.Answers.Enqueue("PedalMenu");
                Assert.True(DeviceFixture.RunUntil(() => printed.Any(line => line.StartsWith("Menu: PedalMenu")), 5f));
                Assert.Contains("Menu: PedalMenu refused", printed);
                Assert.False(Find("PedalPage").activeSelf);
            });
        }

        /// <summary>Runs a test of typed lines with the lines the start prints meanwhile; the lines it left untaken are dropped.</summary>
        private static void WithPrintedLines(Action<List<string>> test)
        {
            var printed = new List<string>();
            Application.LogCallback log = (line, _, _) => printed.Add(line);
            Application.logMessageReceived += log;
            try
            {
                test(printed);
            }
            finally
            {
                Application.logMessageReceived -= log;
                DialogsScene.Answers.Clear();
            }
        }

        // A setting turned on with its toggle on the settings page is saved, read on the next start and shown by its toggle there.
        [Fact]
        public void ASettingChangedOnTheSettingsPageIsReadOnTheNextStart()
        {
            _fixture.BootToMainScene();
            EngineHost.Step(3);
            Click("MainMenu/SettingsMenuButton");
            var toggle = SettingToggle(RaceHubSettingsBool.HideWhenMinimized);
            Assert.False(toggle.GetButtonState());
            try
            {
                toggle.flipButtonStateOnClick(); // what the toggle's button calls on a click
                EngineHost.Step(2);
                Assert.True(SettingsManager.GetBoolSetting(RaceHubSettingsBool.HideWhenMinimized));

                _fixture.BootToMainScene();
                EngineHost.Step(3);
                Click("MainMenu/SettingsMenuButton");
                Assert.True(SettingsManager.GetBoolSetting(RaceHubSettingsBool.HideWhenMinimized));
                Assert.True(SettingToggle(RaceHubSettingsBool.HideWhenMinimized).GetButtonState());
            }
            finally
            {
                SettingsManager.SetBoolSetting(RaceHubSettingsBool.HideWhenMinimized, false);
                EngineHost.Step(2);
            }
        }

        // A layout picked in the display page's layout dropdown is made on the display's render canvas in place of the one there,
        // kept in the display profile, and its text element shows the game data it is bound to (none mapped here: its default).
        [Fact]
        public void ADisplayLayoutChosenOnTheDisplayPageIsActive()
        {
            _fixture.BootToMainScene();
            EngineHost.Step(3);
            var render = Find("DisplayCanvas/Render").transform;
            var dropdown = Find("DisplayPage/LayoutPanel/LayoutDropdown").GetComponent<DropDownMenuHandler>();
            dropdown.DropDownSelectorStateToggle(); // what the dropdown's own button calls on a click: the list opens
            var item = dropdown.GetComponentsInChildren<DropDownMenuItem>().Single(i => i.menuItemTextString == "Speed");
            item.button.OnPointerClick(new PointerEventData(null) { button = PointerEventData.InputButton.Left });
            EngineHost.Step(2);

            var layouts = render.GetComponentsInChildren<DisplayLayout>();
            Assert.Equal("Speed", Assert.Single(layouts).LayoutName);
            Assert.Equal("Speed", ProfileManagerHandler.Display.GetCurrentProfile().GetSerializablesSingle().layoutName);
            Assert.Equal("N/A", layouts[0].GetComponentInChildren<TextMeshProUGUI>().text);
        }

        // The shift lights' demo started by a move of the LED menu's shift-light brightness slider stops when the user leaves
        // the brightness page before its five seconds are up, and runs again when the page opens again.
        [Fact]
        public void AShiftLightDemoCutShortByLeavingTheBrightnessPageRunsAgainWhenThePageOpens()
        {
            _fixture.BootToMainScene();
            EngineHost.Step(3);
            var brightness = (LedMediatorBrightness)typeof(LedMediatorMaster).GetField("ledMediatorBrightness", BindingFlags.Instance | BindingFlags.NonPublic)
                .GetValue(UnityEngine.Object.FindObjectOfType<LedMediatorMaster>());
            var shiftLights = MediatorSteeringWheelMaster.GetShiftLightsMediator();
            var stopAutoRpm = typeof(MediatorSteeringWheelShiftLights).GetField("stopAutoRpm", BindingFlags.Instance | BindingFlags.NonPublic);
            brightness.OnSubPanelEnable();
            brightness.UpdateBrightness(BrightnessZone.STEERINGWHEEL_SHIFTLIGHTS, false); // what the slider's move calls
            EngineHost.Step(2); // the demo's timer starts

            brightness.OnSubPanelDisable();
            Assert.True((bool)stopAutoRpm.GetValue(shiftLights));

            brightness.OnSubPanelEnable();
            Assert.False((bool)stopAutoRpm.GetValue(shiftLights));
        }
    }
}
