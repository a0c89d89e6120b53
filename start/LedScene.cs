using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CameraRendering;
using LEDHandling;
using Mediators.Handlers;
using Mediators.LedRendering;
using Optimization;
using ProfileManagement;
using Race_Hub_Scripts.MelteNo;
using Race_Hub_Scripts.MelteNo.XML;
using ServicesAndManagers;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;
using Michsky.UI.ModernUIPack;
using Display;
using UI.LEDConfiguration;
using static RaceHub.Start.RaceHubStart;
using GameDataIdentifier = Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper.GameDataIdentifier;

namespace RaceHub.Start
{
    /// <summary>
    /// The main scene's LED part: the LED master with its four sub-panel mediators and the objects it calls (the LED effect
    /// service, the profile managers, the frame rate target, the device rendering director, the camera renderer with the device
    /// LEDs' cameras and render textures, the pedal camera's checker, the device LED mediators and the steering wheel's green
    /// flag lights), their serialized fields as the scene holds them; the controls are the UI components, of which nothing is
    /// drawn, and the render textures stay blank.
    /// </summary>
    public static class LedScene
    {
        public static GameObject Build()
        {
            On<SliderHandleUtil>(m => EngineHost.SetField(m, "sliderHandles", HandleStyles()));
            On<FPSTarget>(m => EngineHost.SetField(m, "debugMenu", Child(m.gameObject, "DebugMenu")));
            On<DeviceRenderingDirector>();
            On<CameraRenderer>(m => EngineHost.SetField(m, "cameras", new List<CameraRendererCamera>
            {
                // the device LEDs' cameras and render textures: a row each for the pedals, the handbrake and the shifter (the
                // pedals' strip is the widest), a strip's row for each side of the wheelbase
                RenderCamera(m.gameObject, CameraRendererCameraIdentifier.RTTPedals, 33, 3),
                RenderCamera(m.gameObject, CameraRendererCameraIdentifier.RTTWheelbaseLeft, 26, 1),
                RenderCamera(m.gameObject, CameraRendererCameraIdentifier.RTTWheelbaseRight, 26, 1),
                RenderCamera(m.gameObject, CameraRendererCameraIdentifier.RTTWheelbaseTop, 26, 1),
            }));
            On<CameraRendererCheckerPedalShifterHandbrake>();
            On<RTT3DCameraUtil>(m =>
            {
                // the product views' 3D camera and its effects camera, off until something renders a frame
                m.RTT3DCamera = Child(m.gameObject, "RTT3DCamera");
                m.RTT3DCamera.AddComponent<Camera>();
                m.RTT3DCamera.SetActive(false);
                m.RTT3DCameraEffects = Child(m.gameObject, "RTT3DCameraEffects");
                m.RTT3DCameraEffects.SetActive(false);
                m.RTT3DLayers = new GameObject[0];
            });
            var effects = On<LEDEffectService>();
            var displayLayouts = On<DisplayLayoutService>();
            On<ProfileManagerHandler>(m =>
            {
                ProfileManager(m, "_LED", "LED");
                ProfileManager(m, "_display", "Display");
                EngineHost.SetField(m, "_profileBuilderLED", effects);
                EngineHost.SetField(m, "_profileBuilderDisplay", displayLayouts);
            });

            WheelFlagLights();
            On<LedPrefabFactory>(m => EngineHost.SetField(m, "LEDMenuItemPrefab", LedMenuItemPrefab()));
            DeviceLedMediators();

            var menu = new GameObject("LedMenu");
            menu.SetActive(false); // the LED page, closed until the user opens it
            On<LedMediatorMaster>(m =>
            {
                EngineHost.SetField(m, "ledMediatorBase", BaseMediator(menu));
                EngineHost.SetField(m, "ledMediatorBrightness", BrightnessMediator(menu));
                EngineHost.SetField(m, "ledMediatorCarAssists", CarAssistsMediator(menu));
                EngineHost.SetField(m, "ledMediatorIdleMode", IdleModeMediator(menu));
                EngineHost.SetField(m, "useLEDRenderingInBuild", true);
                EngineHost.SetField(m, "idleEffects", IdleEffects(m.gameObject));
                EngineHost.SetField(m, "idleModeBrightnessSlider", Slider(menu, "IdleModeBrightness"));
                // LED effects allowed for every device class
                EngineHost.SetField(m, "deviceClassesLedAllowed", new List<SimDeviceClass>((SimDeviceClass[])Enum.GetValues(typeof(SimDeviceClass))));
                EngineHost.SetField(m, "ledRenderCameras", new List<CameraRendererCameraIdentifier>
                {
                    CameraRendererCameraIdentifier.RTTPedals, CameraRendererCameraIdentifier.RTTWheelbaseLeft,
                    CameraRendererCameraIdentifier.RTTWheelbaseRight, CameraRendererCameraIdentifier.RTTWheelbaseTop,
                });
            });
            return menu;
        }

        /// <summary>The idle effects, an LED layout each, off until the idle mode runs one. What their layouts draw the commit does
        /// not hold (assets): each is an empty layout, one for each idle mode, named as it.</summary>
        private static List<SerializableKeyValuePair<DeviceIdleModeEffect, GameObjectAndName>> IdleEffects(GameObject parent)
        {
            var effects = new List<SerializableKeyValuePair<DeviceIdleModeEffect, GameObjectAndName>>();
            foreach (DeviceIdleModeEffect effect in Enum.GetValues(typeof(DeviceIdleModeEffect)))
            {
                var layout = Child(parent, "IdleEffect" + effect);
                layout.SetActive(false);
                effects.Add(new SerializableKeyValuePair<DeviceIdleModeEffect, GameObjectAndName>
                {
                    Key = effect, Value = new GameObjectAndName { gameObject = layout, displayName = effect.ToString() },
                });
            }

            return effects;
        }

        /// <summary>The LED menu item prefab: its title, button, tooltip, the LED selectors of its colours and a toggle for each
        /// device type (None the one for all devices).</summary>
        private static GameObject LedMenuItemPrefab()
        {
            var selectorPrefab = EngineHost.Prefab("LEDSelector", root =>
            {
                var selector = root.AddComponent<LEDSelectorHandler>();
                EngineHost.SetField(selector, "LEDSelectorImage", Child<Image>(root, "Image"));
                EngineHost.SetField(selector, "LEDSelectorFillImage", Child<Image>(root, "Fill"));
                EngineHost.SetField(selector, "LEDSelectorContent", Child(root, "Content").transform);
                EngineHost.SetField(selector, "variants", new List<LEDSelectorVariant>());
                var button = root.AddComponent<Button>();
                EngineHost.SetField(selector, "button", button);
                EngineHost.SetField(selector, "colorButtonSelected", new ColorButton { button = button });
                EngineHost.SetField(selector, "colorButtonNormal", new ColorButton { button = button });
            });
            return EngineHost.Prefab("LedMenuItem", root =>
            {
                var item = root.AddComponent<LedMenuItemHandler>();
                item.menuItemTitle = Child<TextMeshProUGUI>(root, "Title");
                item.ledMenuItemBtn = root.AddComponent<Button>();
                item.ToolTipInstantiator = Child<ToolTipInstantiator>(root, "ToolTip");
                item.ToolTipInstantiator.toolTipInstantiatorImage = item.ToolTipInstantiator.gameObject.AddComponent<Image>();
                item.ledSelectorGroup = Child<LEDSelectorGroup>(root, "LedSelectors");
                EngineHost.SetField(item.ledSelectorGroup, "selectorHandlerPrefab", selectorPrefab);
                EngineHost.SetField(item.ledSelectorGroup, "layoutGroup", item.ledSelectorGroup.gameObject.AddComponent<GridLayoutGroup>());
                item.listOfToggles = new List<SerializableKeyValuePair<SimDeviceType, ToggleButtonHandler>>();
                foreach (SimDeviceType type in Enum.GetValues(typeof(SimDeviceType)))
                {
                    item.listOfToggles.Add(new SerializableKeyValuePair<SimDeviceType, ToggleButtonHandler>
                    {
                        Key = type, Value = DevicePagesScene.Toggle(root, type + "Toggle"),
                    });
                }
            });
        }

        /// <summary>The steering wheel's LED layout, of which the LED menu's brightness and flag pages use the green flag lights
        /// effect (the wheel's flag light demo); it registers itself with the LED effect service. Which element kind the scene
        /// uses for it the commit does not say: an active state element (lights on while the flag is out) stands for it.</summary>
        private static void WheelFlagLights()
        {
            var layout = new GameObject("SteeringWheelLedLayout");
            var green = Child(layout, "FlagGreen").AddComponent<DisplayLayoutElementActiveState>();
            EngineHost.SetField(green, "DisplayLayoutElementType", DisplayLayoutElementType.LEDFLAGLIGHTS);
            EngineHost.SetField(green, "data", new List<GameDataIdentifier> { GameDataIdentifier.FlagGreen });
            EngineHost.SetField(green, "simDeviceType", SimDeviceType.SteeringWheel);
            EngineHost.SetField(green, "objectsToSetStateOn", new List<GameObject> { Child(green.gameObject, "Lights") });
        }

        /// <summary>Adds the camera of another page (the wheel's, the display's) to the camera renderer's cameras.</summary>
        internal static void AddRenderCamera(CameraRendererCamera camera) =>
            Field<List<CameraRendererCamera>>(UnityEngine.Object.FindObjectOfType<CameraRenderer>(true), "cameras").Add(camera);

        /// <summary>A render camera of the camera renderer with its render texture (blank: nothing draws into it here), rendered on
        /// the rendering director's tick.</summary>
        private static CameraRendererCamera RenderCamera(GameObject parent, CameraRendererCameraIdentifier identifier, int width, int height)
        {
            var camera = new CameraRendererCamera { identifier = identifier, renderTexture = new RenderTexture(width, height, 0), renderMode = RenderMethod.TICK };
            EngineHost.SetField(camera, "camera", Child<Camera>(parent, identifier.ToString()));
            return camera;
        }

        /// <summary>The LED mediators of the pedals, the wheelbase, the shifter and the handbrake, each with the device's colour
        /// picker, LED toggle and default colour button on the LED page, and the materials of its LED view (blank). Which LEDs
        /// the shifter's gear patterns light the commit does not say: all nine in both.</summary>
        private static void DeviceLedMediators()
        {
            DeviceLedMediator<LedMediatorPedals>(m => Materials(m, "materialrenderVizualization", "materialrenderVizualizationClutch"));
            DeviceLedMediator<LedMediatorWheelbase>(m =>
                Materials(m, "materialrenderVizualizationLeft", "materialrenderVizualizationTop", "materialrenderVizualizationRight"));
            DeviceLedMediator<LedMediatorHandbrake>(m => Materials(m, "materialrenderVizualization", "materialrenderVizualizationClutch"));
            DeviceLedMediator<LedMediatorShifter>(m =>
            {
                Materials(m, "materialrenderVizualization", "materialrenderVizualizationClutch");
                EngineHost.SetField(m, "ledShifterHPattern", Enumerable.Repeat(true, 9).ToList());
                EngineHost.SetField(m, "ledShifterSequential", Enumerable.Repeat(true, 9).ToList());
            });
        }

        private static void DeviceLedMediator<T>(Action<T> set) where T : MonoBehaviour
        {
            On<T>(m =>
            {
                // the device's panel of the LED page, on a canvas
                var panel = Child(m.gameObject, "LedPanel");
                panel.AddComponent<Canvas>();
                EngineHost.SetField(m, "_colorPickerHSV", ColorPicker(panel));
                EngineHost.SetField(m, "_ColorPickerCanvasGroup", panel.AddComponent<CanvasGroup>());
                EngineHost.SetField(m, "_BrightnessSliderCanvasGroup", Child<CanvasGroup>(panel, "Brightness"));
                EngineHost.SetField(m, "_toggleButtonHandler", DevicePagesScene.Toggle(panel, "LedToggle"));
                EngineHost.SetField(m, "_defaultColorButton", Child<Button>(panel, "DefaultColor"));
                if (m.GetType().GetField("pedalLEDRenderer", BindingFlags.Instance | BindingFlags.NonPublic) != null)
                {
                    EngineHost.SetField(m, "pedalLEDRenderer", new MeshRenderer[0]);
                    EngineHost.SetField(m, "pedalLEDGlow", new MeshRenderer[0]);
                }
                set(m);
            });
        }

        private static void Materials(MonoBehaviour mediator, params string[] fields)
        {
            foreach (string field in fields) EngineHost.SetField(mediator, field, new Material(Shader.Find("Unlit/Texture")));
        }

        /// <summary>A colour picker of the LED page: its frame, cursor, black circle and brightness slider.</summary>
        private static LEDColorPickerHSV ColorPicker(GameObject parent)
        {
            var go = Child(parent, "ColorPicker");
            go.SetActive(false); // woken with its fields set
            var picker = go.AddComponent<LEDColorPickerHSV>();
            // its size on the page and the cursor's range (a tenth to a half of its width) are scene data the commit does not hold
            ((RectTransform)go.transform).sizeDelta = new Vector2(200, 200);
            picker.minDistanceCompensationPercentage = 0.1f;
            picker.maxDistanceCompensationPercentage = 0.5f;
            picker.frame = Child(go, "Frame");
            picker.pickerObj = Child(go, "Picker");
            picker.gameObjectBlackCircle = Child(go, "BlackCircle");
            picker.brightnessSliderHandler = Slider(go, "Brightness");
            picker.brightnessSlider = picker.brightnessSliderHandler.slider;
            go.SetActive(true);
            return picker;
        }

        /// <summary>The slider handle styles, one for each handle type; their sprites are assets the commit does not hold.</summary>
        private static List<SliderHandle> HandleStyles()
        {
            var handles = new List<SliderHandle>();
            foreach (SliderHandleType type in Enum.GetValues(typeof(SliderHandleType)))
            {
                var handle = new SliderHandle();
                EngineHost.SetField(handle, "handleType", type);
                handles.Add(handle);
            }
            return handles;
        }

        /// <summary>A profile manager of the handler as the scene holds it: its sub folder named, an empty list of profiles and a
        /// profile info (the editor serializes both as empty objects).</summary>
        private static void ProfileManager(ProfileManagerHandler handler, string field, string subFolder)
        {
            var manager = typeof(ProfileManagerHandler).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(handler);
            var type = manager.GetType();
            EngineHost.SetField(manager, "_profileSubFolderName", subFolder);
            EngineHost.SetField(manager, "_profileInfo", new ProfileInfo());
            EngineHost.SetField(manager, "profiles", Activator.CreateInstance(type.GetField("profiles", BindingFlags.Instance | BindingFlags.NonPublic).FieldType));
        }

        /// <summary>The device tabs of the LED page (wheelbase, pedals, shifter, handbrake) and their panels.</summary>
        private static LedMediatorBase BaseMediator(GameObject menu)
        {
            var panel = Child(menu, "StaticPanel");
            var types = new[] { SimDeviceType.Wheelbase, SimDeviceType.Pedal, SimDeviceType.GearShifter, SimDeviceType.Handbrake };
            var group = TabGroup(panel, "DeviceTabs", types.Select(type => type.ToString()));
            var tabs = new List<SerializableKeyValuePair<SimDeviceType, GameObject>>();
            var panels = new List<SerializableKeyValuePair<SimDeviceType, GameObject>>();
            foreach (var type in types)
            {
                tabs.Add(new SerializableKeyValuePair<SimDeviceType, GameObject> { Key = type, Value = Child(panel, type + "Button") });
                panels.Add(new SerializableKeyValuePair<SimDeviceType, GameObject> { Key = type, Value = Child(panel, type + "Panel") });
            }
            var mediator = new LedMediatorBase { subPanel = panel };
            EngineHost.SetField(mediator, "_toggleGroupHandler", group);
            EngineHost.SetField(mediator, "toggleButtonHandlers", tabs);
            EngineHost.SetField(mediator, "objectHandlers", panels);
            return mediator;
        }

        /// <summary>The brightness page: a slider under a setting explainer for each brightness zone.</summary>
        private static LedMediatorBrightness BrightnessMediator(GameObject menu)
        {
            var panel = Child(menu, "BrightnessPanel");
            var explainers = new List<SerializableKeyValuePair<BrightnessZone, SettingExplainerHandler>>();
            foreach (BrightnessZone zone in Enum.GetValues(typeof(BrightnessZone)))
            {
                var explainer = Child(panel, zone.ToString()).AddComponent<SettingExplainerHandler>();
                explainer.sliderObject = Slider(explainer.gameObject, "Slider").gameObject;
                explainers.Add(new SerializableKeyValuePair<BrightnessZone, SettingExplainerHandler> { Key = zone, Value = explainer });
            }
            var mediator = new LedMediatorBrightness { subPanel = panel };
            EngineHost.SetField(mediator, "settingExplainerHandlers", explainers);
            EngineHost.SetField(mediator, "InitiumWheelButtonTitle", new LocalizedString());
            EngineHost.SetField(mediator, "WheelButtonTitle", new LocalizedString());
            return mediator;
        }

        /// <summary>The car assists and flags pages: the parents of their LED menu items, the flag mode radio buttons, the flags
        /// fold-out and the "edit not connected" toggle.</summary>
        private static LedMediatorCarAssists CarAssistsMediator(GameObject menu)
        {
            var panel = Child(menu, "CarAssistsPanel");
            var radioButtons = Child(panel, "FlagModes").AddComponent<RadioButtonGroup>();
            var foldout = new FoldoutMenuButton();
            var foldoutButton = Child(panel, "FlagsFoldout").AddComponent<Button>();
            Child(foldoutButton.gameObject, "Arrow").AddComponent<Image>();
            Child(foldoutButton.gameObject, "Text").AddComponent<TextMeshProUGUI>();
            EngineHost.SetField(foldout, "mainButton", foldoutButton);
            EngineHost.SetField(foldout, "radioButton", radioButtons);
            var editNotConnected = Child(panel, "EditNotConnected").AddComponent<ToggleButtonHandler>();
            editNotConnected.useText = false;
            editNotConnected.button = editNotConnected.gameObject.AddComponent<Button>();
            editNotConnected.toggleGraphicsOn = Child(editNotConnected.gameObject, "On");
            editNotConnected.toggleGraphicsOff = Child(editNotConnected.gameObject, "Off");

            var mediator = new LedMediatorCarAssists { subPanel = panel };
            EngineHost.SetField(mediator, "carAssistParentLedMenuItem", Child(panel, "CarAssists").transform);
            EngineHost.SetField(mediator, "flagsParentLedMenuItem", Child(panel, "Flags").transform);
            EngineHost.SetField(mediator, "ledFlagsRadioButtonGroup", radioButtons);
            EngineHost.SetField(mediator, "ledFlagsRadioButtonCanvasGroup", radioButtons.gameObject.AddComponent<CanvasGroup>());
            EngineHost.SetField(mediator, "ledPrefabDataHandler", new LedPrefabDataHandler
            {
                LedMenuItemsList = new List<SerializableKeyValuePair<DisplayLayoutElementType, List<LedMenuItemHandler>>>(),
                LedMenuItemHandlerMaster = new List<SerializableKeyValuePair<DisplayLayoutElementType, LedMenuItemHandler>>(),
            });
            EngineHost.SetField(mediator, "flagPageFoldoutMenuButton", foldout);
            EngineHost.SetField(mediator, "_toolTipsInBottom", new List<ToolTipInstantiator>());
            EngineHost.SetField(mediator, "editNonConnectedToggle", editNotConnected);
            EngineHost.SetField(mediator, "ledMenuItemTooltips", new List<SerializableKeyValuePair<GameDataIdentifier, LocalizedString>>());
            return mediator;
        }

        /// <summary>The idle mode page: the idle effect dropdown under its setting explainer, the idle menu button and the SimHub warning.</summary>
        private static LedMediatorIdleMode IdleModeMediator(GameObject menu)
        {
            var panel = Child(menu, "IdleModePanel");
            var explainer = Child(panel, "IdleEffect").AddComponent<SettingExplainerHandler>();
            explainer.dropdownObject = Dropdown(explainer.gameObject, "Dropdown");
            var mediator = new LedMediatorIdleMode { subPanel = panel };
            EngineHost.SetField(mediator, "idlePanelSettingsExplainer", explainer);
            mediator.idleMenuButton = Dropdown(menu, "IdleMenuButton");
            // the page's opening makes it interactable while a connected device has LEDs, through its canvas group
            mediator.idleMenuButton.dropdownCanvasGroup = mediator.idleMenuButton.gameObject.AddComponent<CanvasGroup>();
            EngineHost.SetField(mediator, "simHubEnabledWarning", Child(panel, "SimHubWarning"));
            return mediator;
        }

        /// <summary>A slider of the LED page: the UI slider under its handler, its handle and fill gradient, its value texts.</summary>
        internal static SliderHandler Slider(GameObject parent, string name)
        {
            var go = Child(parent, name);
            go.SetActive(false); // woken with its fields set
            var handler = go.AddComponent<SliderHandler>();
            handler.slider = Child(go, "Slider").AddComponent<Slider>();
            handler.fillUiGradient = Child(handler.slider.gameObject, "Fill").AddComponent<UIGradient>();
            handler.handle = Child(handler.slider.gameObject, "Handle").AddComponent<Image>();
            handler.handleShadow = Child(handler.slider.gameObject, "HandleShadow").AddComponent<Image>();
            handler.valueHolder = Child(go, "ValueHolder");
            handler.sliderValueText = Child(handler.valueHolder, "Value").AddComponent<TextMeshProUGUI>();
            handler.sliderValueTextTop = Child(handler.valueHolder, "ValueTop").AddComponent<TextMeshProUGUI>();
            handler.sliderTitle = Child(go, "Title").AddComponent<TextMeshProUGUI>();
            handler.sliderImages = Child(go, "Images");
            handler.sliderCanvasGroup = go.AddComponent<CanvasGroup>();
            go.SetActive(true);
            return handler;
        }

        /// <summary>A dropdown of a page: its item selector with the scroll view of its items, current item text, title, logo and
        /// buttons, and the prefab of its items. How many items it shows and holds is scene data the commit does not hold: ten
        /// shown, twenty at most.</summary>
        internal static DropDownMenuHandler Dropdown(GameObject parent, string name)
        {
            var go = Child(parent, name);
            go.SetActive(false); // woken with its fields set
            var dropdown = go.AddComponent<DropDownMenuHandler>();
            dropdown.dropDownItemSelector = (RectTransform)Child(go, "ItemSelector").transform;
            dropdown.dropDownScrollView = (RectTransform)Child(dropdown.dropDownItemSelector.gameObject, "ScrollView").transform;
            dropdown.dropDownScrollViewContent = (RectTransform)Child(dropdown.dropDownScrollView.gameObject, "Content").transform;
            dropdown.dropDownMenuItemPrefab = (RectTransform)DropdownItemPrefab().transform;
            dropdown.maxMenuItems = 10;
            dropdown.maxMenuItemsAllowedInScroll = 20;
            dropdown.editedString = new LocalizedString();
            dropdown.clickOutsideAreaObjects = new GameObject[0];
            dropdown.currentMenuItemText = Child(go, "CurrentItem").AddComponent<TextMeshProUGUI>();
            dropdown.title = Child(go, "Title").AddComponent<TextMeshProUGUI>();
            dropdown.miniLogo = Child(go, "MiniLogo");
            dropdown.dropDownAddButton = Child(go, "Add").AddComponent<Button>();
            dropdown.dropDownEditButton = Child(go, "Edit").AddComponent<Button>();
            dropdown.dropDownTrashButton = Child(go, "Trash").AddComponent<Button>();
            dropdown.toolTipClickArea = Child(go, "ToolTipClickArea");
            dropdown.toolTipIconTrash = Child(go, "ToolTipTrash");
            dropdown.toolTipIconEdit = Child(go, "ToolTipEdit");
            dropdown.toolTipButtonAdd = Child(go, "ToolTipAdd");
            dropdown.disableAddButton = dropdown.disableEditButton = dropdown.disableTrashButton = true;
            go.SetActive(true);
            return dropdown;
        }

        /// <summary>The prefab of a dropdown's item: its text, trash and edit icons, logo, background, button and side line.</summary>
        internal static GameObject DropdownItemPrefab(Action<DropDownMenuItem> more = null) => EngineHost.Prefab("DropDownMenuItem", root =>
        {
            var item = root.AddComponent<DropDownMenuItem>();
            item.rectTransform = (RectTransform)root.transform;
            item.menuItemText = Child<TextMeshProUGUI>(root, "Text");
            item.menuItemTrash = Child(root, "Trash");
            item.menuItemEdit = Child(root, "Edit");
            item.menuItemLogo = Child(root, "Logo");
            item.background = Child(root, "Background");
            item.button = root.AddComponent<Button>();
            item.leftSideLine = Child<Image>(root, "LeftSideLine");
            more?.Invoke(item);
        });

        /// <summary>A group of tabs (toggles), one a name, in that order.</summary>
        internal static ToggleGroupHandler TabGroup(GameObject parent, string name, IEnumerable<string> tabNames)
        {
            var group = Child(parent, name).AddComponent<ToggleGroupHandler>();
            group.toggleGrp = group.gameObject.AddComponent<ToggleGroup>();
            foreach (string tabName in tabNames)
            {
                var tab = Child(group.gameObject, tabName + "Tab").AddComponent<ToggleButtonBigHandlerV2>();
                tab.toggleButton = tab.gameObject.AddComponent<Toggle>();
                tab.toggleButton.group = group.toggleGrp;
                tab.textField = Child(tab.gameObject, "Text").AddComponent<TextMeshProUGUI>();
                tab.toggleHighlighter = Highlighter(tab.gameObject, tab.toggleButton, tab.textField);
                group.toggleButtonHandlers.Add(tab);
            }

            return group;
        }

        /// <summary>The highlight of a device tab: its text coloured by style, its selection line.</summary>
        private static ToggleHighlighter Highlighter(GameObject tab, Toggle toggle, TextMeshProUGUI text)
        {
            var highlighter = Child(tab, "Highlighter").AddComponent<ToggleHighlighter>();
            highlighter.toggleBtn = toggle;
            highlighter.textField = text;
            highlighter.uIColor = text.gameObject.AddComponent<UIColorObjectSetGenericTextSingle>();
            EngineHost.SetField(highlighter.uIColor, "text", text);
            highlighter.selectionLineImage = Child(tab, "SelectionLine").AddComponent<Image>();
            return highlighter;
        }
    }
}
