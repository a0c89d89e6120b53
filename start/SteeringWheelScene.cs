using System.Collections.Generic;
using System.Linq;
using CameraRendering;
using Mediators.LedRendering;
using Mediators.SteeringWheel;
using Race_Hub_Scripts.MelteNo;
using Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects.DataTypes;
using Race_Hub_Scripts.MelteNo.XML;
using Race_Hub_Scripts.MelteNo.XML.SteeringWheel;
using TMPro;
using UI;
using UI.WheelButtonSelector;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;
using static RaceHub.Start.RaceHubStart;

namespace RaceHub.Start
{
    /// <summary>
    /// The main scene's steering wheel part: the wheel's PCB layout in the player's Resources, the steering wheel page (its
    /// master with the button configuration and shift light sub-panels, their serialized controls), the wheel's profile manager,
    /// the shift light presets, and the wheel's LED mediator with the wheel's render camera. The page is active at the scene's
    /// load, handed back for the main menu, which closes it; nothing is drawn. The scene's lists of choices (shift light dropdown
    /// items, radio buttons, colour mode tabs, sub-panel and paddle set-up objects) and the wheel's button selector buttons are
    /// data of assets the commit does not hold: the dropdowns and radio groups hold no item, the selector of the Forte GT no
    /// button (its layout has no inputs).
    /// </summary>
    public static class SteeringWheelScene
    {
        public static GameObject Build()
        {
            ForteGtPcbLayout.AddToResources();
            On<SteeringWheelProfileManager>(m => EngineHost.SetField(m, "_autoImport", true));
            // the presets of the wheel's shift lights (sim control): lit from 80 % of the revs to 95 %, flashing at 97 %
            On<ShiftLightPresetService>(m =>
            {
                var preset = new ShiftLightPresetLinear();
                EngineHost.SetField(preset, "minVal", 0.8f);
                EngineHost.SetField(preset, "maxVal", 0.95f);
                EngineHost.SetField(preset, "blinkVal", 0.97f);
                EngineHost.SetField(m, "defaultPresetLinear", preset);
            });
            WheelCamera();
            On<LedMediatorSteeringWheel>(m =>
            {
                EngineHost.SetField(m, "materialrenderVizualization", new Material(Shader.Find("Unlit/Texture")));
                // the Forte GT's LED map is made from its layout (an empty map)
                EngineHost.SetField(m, "WheelLedMaps", new[]
                {
                    new SteeringWheelLayoutAndLedMap
                    {
                        wheelLayoutType = SimDeviceWheelType.GT, wheelTypes = new List<SimDeviceClass> { SimDeviceClass.Forte },
                        wheelLedMap = new Vector2Int[0], flagLedSimHubMap = new List<int>()
                    }
                });
            });

            var page = new GameObject("SteeringWheelPage"); // active, as at the scene's load (the main menu closes it)
            var master = new GameObject(nameof(MediatorSteeringWheelMaster));
            master.SetActive(false); // woken with its fields set
            var mediator = master.AddComponent<MediatorSteeringWheelMaster>();
            EngineHost.SetField(mediator, "panelMenuText", Child<Text>(page, "Title"));
            EngineHost.SetField(mediator, "panelMenuFirmwareVersionText", Child<TextMeshProUGUI>(page, "FirmwareVersion"));
            EngineHost.SetField(mediator, "panelMenuFirmwareVersionTitleText", Child<TextMeshProUGUI>(page, "FirmwareVersionTitle"));
            EngineHost.SetField(mediator, "panelMenuFirmwareVersionButton", Child<Button>(page, "FirmwareVersionButton"));
            EngineHost.SetField(mediator, "FlagLightsMenuButton", Child(page, "FlagLightsMenuButton"));
            EngineHost.SetField(mediator, "infoBoxWarningArea", Child(page, "InfoBoxWarningArea"));
            EngineHost.SetField(mediator, "wheelButtonModeToggle", DevicePagesScene.Toggle(page, "WheelButtonMode"));
            DevicePagesScene.ExtrasMenu(mediator, "contextMenuSetup", UIIdentifier.SteeringWheelExtraMenuDropdownMenuItem);
            ButtonConfiguration(mediator, Child(page, "ButtonConfigurationPanel"));
            ShiftLights(mediator, Child(page, "ShiftLightsPanel"));
            master.SetActive(true);
            return page;
        }

        /// <summary>The wheel's render camera, whose texture the wheel's LED mediator reads its LED colours from (its size and its
        /// LED map); the render texture is an asset of the scene: a small blank one.</summary>
        private static void WheelCamera()
        {
            var camera = new CameraRendererCamera { renderTexture = new RenderTexture(64, 16, 0), identifier = CameraRendererCameraIdentifier.RTTWheel };
            EngineHost.SetField(camera, "camera", Child<Camera>(Object.FindObjectOfType<CameraRenderer>(true).gameObject, "WheelCamera"));
            LedScene.AddRenderCamera(camera);
        }

        /// <summary>The button configuration sub-panel: the wheel button selector, the paddle calibration bars and toggles, the
        /// mode radio groups, the LED colour selector groups, the brightness slider and the colour mode and dialog buttons.</summary>
        private static void ButtonConfiguration(MediatorSteeringWheelMaster master, GameObject panel)
        {
            var sub = Field<MediatorSteeringWheelButtonConfiguration>(master, "mediatorButtonConfiguration");
            sub.subPanel = panel;
            EngineHost.SetField(sub, "mediatorSteeringWheelMaster", master);
            var selector = Child<WheelButtonSelectorInstantiator>(panel, "WheelButtonSelector");
            var variant = new WheelButtonSelectorVariant();
            EngineHost.SetField(variant, "WheelButtonVariant", EngineHost.Prefab("ForteGtButtonSelector", root => root.AddComponent<WheelButtonSelectorHandler>()));
            EngineHost.SetField(variant, "wheelClass", SimDeviceClass.Forte);
            EngineHost.SetField(variant, "manufacturer", SimDeviceManufacturer.Calvelin);
            EngineHost.SetField(variant, "wheelType", SimDeviceWheelType.GT);
            EngineHost.SetField(selector, "wheelButtonSelectorVariants", new[] { variant });
            EngineHost.SetField(sub, "wheelButtonSelectorInstantiator", selector);
            EngineHost.SetField(sub, "calibrationBarHandler", DevicePagesScene.CalibrationBar(panel, "Paddles"));
            EngineHost.SetField(sub, "calibrationBarHandlerSplitL", DevicePagesScene.CalibrationBar(panel, "PaddleLeft"));
            EngineHost.SetField(sub, "calibrationBarHandlerSplitR", DevicePagesScene.CalibrationBar(panel, "PaddleRight"));
            EngineHost.SetField(sub, "calibrationBarValueMaxScale", 100f);
            EngineHost.SetField(sub, "calibrationBarValueEndString", "%");
            EngineHost.SetField(sub, "calibrationPaddleButtonToggleGraphicsL", DevicePagesScene.Toggle(panel, "PaddleButtonLeft"));
            EngineHost.SetField(sub, "calibrationPaddleButtonToggleGraphicsR", DevicePagesScene.Toggle(panel, "PaddleButtonRight"));
            EngineHost.SetField(sub, "radioButtonButtons", Child<RadioButtonGroup>(panel, "ButtonModes"));
            EngineHost.SetField(sub, "radioButtonRotaries", Child<RadioButtonGroup>(panel, "RotaryModes"));
            EngineHost.SetField(sub, "radioButtonPaddles", Child<RadioButtonGroup>(panel, "PaddleModes"));
            EngineHost.SetField(sub, "LEDGroupButtons", LedSelectors(panel, "ButtonColors"));
            EngineHost.SetField(sub, "LEDGroupButtonsPressed", LedSelectors(panel, "ButtonColorsPressed"));
            EngineHost.SetField(sub, "LEDGroupRotaries", LedSelectors(panel, "RotaryColors"));
            EngineHost.SetField(sub, "deselectButton", Child<Button>(panel, "Deselect"));
            EngineHost.SetField(sub, "sliderBrightness", LedScene.Slider(panel, "Brightness"));
            EngineHost.SetField(sub, "toggleGroupHandler", Child<ToggleGroupHandler>(panel, "ColorModes"));
            EngineHost.SetField(sub, "buttonColorModeText", Child<TextMeshProUGUI>(panel, "ColorMode"));
            EngineHost.SetField(sub, "buttonColorModeSwap", Child<Button>(panel, "ColorModeSwap"));
            EngineHost.SetField(sub, "inGameAdjustmentsButton", Child<Button>(panel, "InGameAdjustments"));
            EngineHost.SetField(sub, "subPanelSelector", SubPanels<WheelButtonType>());
            EngineHost.SetField(sub, "subPanelSelectorPaddleCalibration", SubPanels<PaddleMode>());
        }

        /// <summary>The shift lights sub-panel: the shift light mode dropdown, the brightness, blink and sound sliders, the
        /// colour selector groups with their colour handlers, the toggles, the rev slider group and the buttons.</summary>
        private static void ShiftLights(MediatorSteeringWheelMaster master, GameObject panel)
        {
            var sub = Field<MediatorSteeringWheelShiftLights>(master, "mediatorShiftLights");
            sub.subPanel = panel;
            EngineHost.SetField(sub, "masterMediator", master);
            EngineHost.SetField(sub, "panelGameObject", panel);
            EngineHost.SetField(sub, "dropdownMenu", LedScene.Dropdown(panel, "ShiftLightMode"));
            EngineHost.SetField(sub, "dropDownItemNames", new List<SerializableKeyValuePair<LocalizedString, LocalizedString>>());
            EngineHost.SetField(sub, "ledBrightnessSlider", LedScene.Slider(panel, "Brightness"));
            EngineHost.SetField(sub, "ledSelectorGroup", LedSelectors(panel, "Colors"));
            EngineHost.SetField(sub, "ledSelectorGroupOSPFlash", LedSelectors(panel, "FlashColors"));
            EngineHost.SetField(sub, "ledSelectorGroupOSPFlashColor", LedSelectors(panel, "FlashLeds"));
            EngineHost.SetField(sub, "ledSelectorGroupRPM", LedSelectors(panel, "RpmLeds"));
            EngineHost.SetField(sub, "manualRpmSetupToggle", DevicePagesScene.Toggle(panel, "ManualRpmSetup"));
            EngineHost.SetField(sub, "togglePitlimiterEnable", DevicePagesScene.Toggle(panel, "PitLimiter"));
            EngineHost.SetField(sub, "smoothModeToggle", DevicePagesScene.Toggle(panel, "SmoothMode"));
            EngineHost.SetField(sub, "_radioButtonGroupOSP", Child<RadioButtonGroup>(panel, "FlashModes"));
            var revSliders = Child<SliderGroupHandler>(panel, "RevSliders");
            EngineHost.SetField(revSliders, "sliderPrefab", EngineHost.Prefab("RevSlider", root => root.AddComponent<Slider>()).GetComponent<Slider>());
            EngineHost.SetField(sub, "revLightSliderGroup", revSliders);
            EngineHost.SetField(sub, "blinkValueSliderHandler", LedScene.Slider(panel, "BlinkValue"));
            EngineHost.SetField(sub, "blinkValueLine", Child(panel, "BlinkValueLine"));
            foreach (var button in new[] { "deselectAllButton", "linearizeButton", "exponentialButton", "exponentialInverseButton" })
                EngineHost.SetField(sub, button, Child<Button>(panel, button));
            EngineHost.SetField(sub, "canvasGroupBlinkSlider", Child<CanvasGroup>(panel, "BlinkSlider"));
            EngineHost.SetField(sub, "canvasGroupSimHubMode", Child<CanvasGroup>(panel, "SimHubMode"));
            // the shift lights' colour handler: one colour a shift light of the layout
            EngineHost.SetField(Field<LedLightColorHandler>(sub, "ledLightColorHandler"), "ledLightColorIndexOverrides", Enumerable.Range(0, ForteGtPcbLayout.RpmLeds).ToList());
            EngineHost.SetField(Field<LedLightColorHandler>(sub, "ledLightColorHandlerForOSPBlink"), "ledLightColorIndexOverrides", Enumerable.Range(0, ForteGtPcbLayout.RpmLeds).ToList());
            EngineHost.SetField(sub, "sliderOSPSound", LedScene.Slider(panel, "FlashSound"));
            EngineHost.SetField(sub, "dropdownOSPSoundSelector", LedScene.Dropdown(panel, "FlashSoundSelector"));
        }

        /// <summary>A group of LED colour selectors, made from its selector prefab (an LED image, its fill, a button whose
        /// colours it sets) in a grid.</summary>
        private static LEDSelectorGroup LedSelectors(GameObject parent, string name)
        {
            var go = Child(parent, name);
            go.SetActive(false); // woken with its fields set
            var group = go.AddComponent<LEDSelectorGroup>();
            EngineHost.SetField(group, "layoutGroup", go.AddComponent<GridLayoutGroup>());
            EngineHost.SetField(group, "selectorHandlerPrefab", EngineHost.Prefab("LEDSelector", root =>
            {
                var selector = root.AddComponent<LEDSelectorHandler>();
                var button = root.AddComponent<Button>();
                EngineHost.SetField(selector, "button", button);
                EngineHost.SetField(selector, "LEDSelectorImage", Child<Image>(root, "LED"));
                EngineHost.SetField(selector, "LEDSelectorFillImage", Child<Image>(root, "Fill"));
                EngineHost.SetField(selector, "LEDSelectorContent", root.transform);
                Field<ColorButton>(selector, "colorButtonNormal").button = button;
                Field<ColorButton>(selector, "colorButtonSelected").button = button;
            }));
            go.SetActive(true);
            return group;
        }

        /// <summary>A sub-panel selector of the page, without sub-panels (the button, rotary and paddle settings panels).</summary>
        private static SubPanelSelector<T> SubPanels<T>() where T : System.Enum
        {
            var selector = new SubPanelSelector<T>();
            EngineHost.SetField(selector, "panels", new List<SubPanelHandler<T>>());
            return selector;
        }
    }
}
