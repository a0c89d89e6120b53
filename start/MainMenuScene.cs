using System;
using System.Collections.Generic;
using System.Linq;
using Race_Hub_Scripts.MelteNo;
using Race_Hub_Scripts.MelteNo.XML;
using Race_Hub_Scripts.MelteNo.Manager;
using ServicesAndManagers;
using ServicesAndManagers.FeatureManagement;
using ServicesAndManagers.FeatureManagement.DataObjects;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static RaceHub.Start.RaceHubStart;

namespace RaceHub.Start
{
    /// <summary>
    /// The main menu: a button for each page and the menu handler that opens the page of the button clicked (or of the menu
    /// asked for through the UI bus, as the tray icon's settings item does) and closes the others; the first page is open at
    /// the start. A device page is gated by its device's feature: it opens while the feature is on and closes when it goes off,
    /// which the feature manager's device part (FeatureManagerHandler) turns on when the device's master takes the device and
    /// off when it lets it go. A menu typed on the console clicks its button.
    /// </summary>
    public static class MainMenuScene
    {
        /// <summary>The main menu with its pages, each gated by the feature given (None: always open to the user).</summary>
        public static void Build(params (UIIdentifier menu, GameObject page, RaceHubFeatureType feature)[] pages)
        {
            var mainMenu = new GameObject("MainMenu");
            mainMenu.SetActive(false); // woken with its fields set
            var menus = new List<UIMenuHandlerMenuInfo>();
            foreach (var (menu, page, feature) in pages)
            {
                var featureType = new ControlFeatureInfoHandler();
                if (feature != RaceHubFeatureType.None) featureType.GetFeatureTypes().Add(new ControlFeatureInfo(feature));
                menus.Add(new UIMenuHandlerMenuInfo { identifier = menu, menuGameObject = page, featureType = featureType });
                MenuButton(mainMenu, menu);
            }
            var handler = mainMenu.AddComponent<UIMenuHandler>();
            EngineHost.SetField(handler, "_parentMenuIdentifier", UIIdentifier.MainMenu);
            EngineHost.SetField(handler, "menus", menus);
            mainMenu.AddComponent<MenuLines>();
            mainMenu.SetActive(true);
        }

        /// <summary>A button that opens a menu: a click tells the UI bus the menu's identifier.</summary>
        internal static Button MenuButton(GameObject parent, UIIdentifier menu)
        {
            var button = Child<Button>(parent, menu + "Button");
            var wrapper = button.gameObject.AddComponent<ButtonWrapper>();
            wrapper._button = button;
            wrapper.Identifier = menu;
            return button;
        }

        /// <summary>The device types with a page, each with its device's feature.</summary>
        private static readonly Dictionary<SimDeviceType, RaceHubFeatureType> DeviceTypeFeatures = new Dictionary<SimDeviceType, RaceHubFeatureType>
        {
            { SimDeviceType.Pedal, RaceHubFeatureType.DevicePedals }, { SimDeviceType.Wheelbase, RaceHubFeatureType.DeviceWheelbase },
            { SimDeviceType.SteeringWheel, RaceHubFeatureType.DeviceSteeringWheel }, { SimDeviceType.GearShifter, RaceHubFeatureType.DeviceShifter },
            { SimDeviceType.Handbrake, RaceHubFeatureType.DeviceHandbrake },
        };

        /// <summary>The feature manager's device part: a pair for each device type with a page, the device's feature and its LED
        /// features. Which features the scene pairs with a device the commit does not hold: the device's own feature; its LED and
        /// idle LED features None (the feature types have no LED feature of a device of its own: the program sets the shared
        /// DeviceLED and DeviceLEDIdleSupport from all devices with LEDs); static colours for the devices that the LED page's
        /// static panel has a tab for (wheelbase, pedals, shifter, handbrake), not the steering wheel.</summary>
        internal static void DeviceFeatures(FeatureManagerHandler handler)
        {
            var deviceAdded = new FeatureManagerDeviceAdded();
            EngineHost.SetField(deviceAdded, "featureTypePair", DeviceTypeFeatures.Select(pair => new SerializableKeyValuePair<FeatureManagerDeviceData, SimDeviceType>
            {
                Key = new FeatureManagerDeviceData
                {
                    device = pair.Value,
                    deviceLEDStaticSupported = pair.Key == SimDeviceType.SteeringWheel ? RaceHubFeatureType.None : RaceHubFeatureType.DeviceLEDStaticSupport,
                },
                Value = pair.Key,
            }).ToList());
            EngineHost.SetField(handler, "featureManagerDeviceAdded", deviceAdded);
        }

        /// <summary>The menus typed on the console (there is no mouse): a line that names a menu of a menu handler (the main menu's
        /// pages, the settings page's tabs) by its identifier clicks that menu's button, and the page opened or refused is printed
        /// (`Menu: PedalMenu open`). Lines are taken in their order: a dialog answer before it waits for its dialog. A menu is taken
        /// once its menu handler has set up its page (a page active in the scene has started and taken its first state, so that the
        /// state printed is the page's after the click) and the devices plugged in are set up, as a user sees them in the window: none is initializing, and the page of each connected one has
        /// taken it (its device feature is on).</summary>
        private class MenuLines : MonoBehaviour
        {
            private void Update()
            {
                if (!DialogsScene.Answers.TryPeek(out string line) || !Enum.TryParse(line, out UIIdentifier menu) || menu.ToString() != line) return;
                var page = FindObjectsOfType<UIMenuHandlerMenu>(true).FirstOrDefault(m => m.Identifier == menu);
                var button = FindObjectsOfType<ButtonWrapper>(true).FirstOrDefault(b => b.Identifier == menu);
                if (page == null || button == null || (!page.Initialized && page.gameObject.activeInHierarchy) || !DevicesSetUp()) return;
                DialogsScene.Answers.TryDequeue(out _);
                try
                {
                    ExecuteEvents.Execute(button.gameObject, new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left }, ExecuteEvents.pointerClickHandler);
                }
                catch (Exception e)
                {
                    Debug.LogException(e); // as the event system logs an exception of a click's handler
                }
                Debug.Log($"Menu: {menu} " + (page.gameObject.activeSelf ? "open" : "refused"));
            }

            /// <summary>Whether the devices plugged in are set up: none initializing, each connected one taken by its page.</summary>
            private static bool DevicesSetUp() => GlobalDeviceManager.InitializingMelteNo.IsEmpty && GlobalDeviceManager.ConnectedMelteNo.Values.All(device =>
                !DeviceTypeFeatures.TryGetValue(device.GetDeviceIdentifier().DeviceType, out var feature) || FeatureManagementService.GetSetting(feature));
        }
    }
}
