using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using AwesomeCharts;
using Mediators.Display;
using Mediators.Handbrake;
using Handlers.Handbrake;
using Mediators.Handlers.Pedals;
using Mediators.Pedals;
using Race_Hub_Scripts.MelteNo;
using Race_Hub_Scripts.MelteNo.XML;
using Race_Hub_Scripts.MelteNo.DataObjects;
using Race_Hub_Scripts.MelteNo.Devices.Pedals;
using Race_Hub_Scripts.MelteNo.XML.Handbrake;
using Race_Hub_Scripts.MelteNo.XML.Pedals;
using Race_Hub_Scripts.Services.Analog;
using ServicesAndManagers;
using ServicesAndManagers.ProfileManagers;
using TMPro;
using UI.Button;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;
using static RaceHub.Start.RaceHubStart;

namespace RaceHub.Start
{
    /// <summary>
    /// The main scene's device masters that come up without assets: the pedal page (its master with the calibration sub-panel,
    /// a calibration bar per pedal, and the pedal maps sub-panel with its toggle and a map per pedal) and the handbrake page (its
    /// master with the calibration sub-panel, its bar and input mode controls, and the handbrake map with its toggle). A map is
    /// its graph editor on two line charts (the points the user moves, and the curve drawn through them), its preset buttons and
    /// its input and output bars. The pages are handed back for the main menu, which opens and closes them; nothing is drawn. The product pictures are not built. The display master comes up too (without its render camera).
    /// </summary>
    public static class DevicePagesScene
    {
        public static (GameObject pedals, GameObject handbrake) Build()
        {
            PedalPage();
            HandbrakePage();
            // the display master: the display's image comes from its render camera, which the camera renderer does not hold
            // (a render texture); its touch input service as the scene serializes it, with no display yet
            var display = new GameObject(nameof(MediatorDisplayMaster)).AddComponent<MediatorDisplayMaster>();
            EngineHost.SetField(display, "touchInputService", new TouchInputService(null));
            return (GameObject.Find("PedalPage"), GameObject.Find("HandbrakePage"));
        }

        /// <summary>The pedal page with its master, which it hands back.</summary>
        internal static MediatorPedalsMaster PedalPage()
        {
            var page = new GameObject("PedalPage");
            // the canvas scaler above the page (the main canvas's in the scene), from which the map graphs read their scale
            page.AddComponent<CanvasScaler>();
            var calibrationPanel = Child(page, "CalibrationPanel");
            var mapsPanel = Child(page, "PedalMapsPanel");
            var master = new GameObject(nameof(MediatorPedalsMaster)).AddComponent<MediatorPedalsMaster>();
            EngineHost.SetField(master, "pedalTitle", Child<Text>(page, "Title"));
            var calibration = Field<MediatorPedalsCalibration>(master, "mediatorPedalsCalibration");
            calibration.subPanel = calibrationPanel;
            EngineHost.SetField(calibration, "listCalibrationHandlers", new[] { PedalPin.Throttle, PedalPin.Brake, PedalPin.Clutch }.Select(pin =>
            {
                var handler = new PedalCalibrationDataHandler();
                EngineHost.SetField(handler, "calibrationBarHandler", CalibrationBar(calibrationPanel, pin.ToString()));
                return new SerializableKeyValuePair<PedalPin, PedalCalibrationDataHandler> { Key = pin, Value = handler };
            }).ToList());
            EngineHost.SetField(calibration, "calibrationBarValueEndString", "%");
            // no calibration values for the variants: the default range
            EngineHost.SetField(calibration, "BrakeVariantCalibrationValuesPairs", new List<SerializableKeyValuePair<PedalBrakeVariant, CalibrationValuesContainer>>());
            EngineHost.SetField(calibration, "ThrottleVariantCalibrationValuesPairs", new List<SerializableKeyValuePair<PedalThrottleVariant, CalibrationValuesContainer>>());
            EngineHost.SetField(calibration, "ClutchVariantCalibrationValuesPairs", new List<SerializableKeyValuePair<PedalClutchVariant, CalibrationValuesContainer>>());
            EngineHost.SetField(calibration, "toggleCalibrationMode", Toggle(calibrationPanel, "ToggleCalibrationMode"));
            EngineHost.SetField(calibration, "autoCalSaveTimerDebug", Child<TextMeshProUGUI>(calibrationPanel, "AutoCalTimer"));
            var maps = Field<MediatorPedalMaps>(master, "mediatorPedalMaps");
            maps.subPanel = mapsPanel;
            var mapsToggle = Toggle(mapsPanel, "TogglePedalMaps");
            EngineHost.SetField(maps, "toggleButton", mapsToggle);
            EngineHost.SetField(maps, "canvasGroup", mapsPanel.AddComponent<CanvasGroup>());
            // a map for each pin, in the pins' order (the maps are also looked up by the pin's number)
            EngineHost.SetField(maps, "listPedalMaps", new[] { PedalPin.Throttle, PedalPin.Brake, PedalPin.Clutch }.Select(pin =>
                new SerializableKeyValuePair<PedalPin, PedalMapDataHandler> { Key = pin, Value = PedalMap(mapsPanel, "PedalMap" + pin, mapsToggle) }).ToList());
            ExtrasMenu(master, "contextMenuSetup", UIIdentifier.PedalMenuExtrasTopDropdownMenuItem);
            return master;
        }

        private static void HandbrakePage()
        {
            // the handbrake's profiles, imported from its profile folder at the start, and its default profile (scene data the
            // commit does not hold): one for the Forte handbrake, in its plainest form, as for the pedals
            var profiles = new GameObject(nameof(HandbrakeProfileManager)).AddComponent<HandbrakeProfileManager>();
            EngineHost.SetField(profiles, "_autoImport", true);
            var handbrakeDefault = new HandbrakeDefaultProfileXmlContainer { guidStr = "3e83f6f2-a264-4324-9285-dd247fdd4293" };
            EngineHost.SetField(handbrakeDefault, "identifier", new RenroTorPedalIdentifier(SimDeviceType.Handbrake, SimDeviceClass.Forte, SimDeviceManufacturer.Calvelin, false));
            EngineHost.SetField(handbrakeDefault, "profileXML", new RenroTorHandbrakeProfileXML { brake = new PedalAxisXML() });
            EngineHost.SetField(profiles, "_defaultProfiles", new[] { handbrakeDefault });
            var page = new GameObject("HandbrakePage");
            page.AddComponent<CanvasScaler>();
            var calibrationPanel = Child(page, "CalibrationPanel");
            var master = new GameObject(nameof(MediatorHandbrakeMaster)).AddComponent<MediatorHandbrakeMaster>();
            var calibration = Field<MediatorHandbrakeCalibration>(master, "mediatorHandbrakeCalibration");
            calibration.subPanel = calibrationPanel;
            var handler = new HandbrakeCalibrationDataHandler();
            EngineHost.SetField(handler, "calibrationBarHandler", CalibrationBar(calibrationPanel, "Handbrake"));
            EngineHost.SetField(calibration, "listCalibrationHandlers", new List<SerializableKeyValuePair<PedalPin, HandbrakeCalibrationDataHandler>>
            {
                new() { Key = PedalPin.Throttle, Value = handler },
            });
            EngineHost.SetField(calibration, "BrakeVariantCalibrationValuesPairs", new List<SerializableKeyValuePair<PedalBrakeVariant, CalibrationValuesContainer>>());
            EngineHost.SetField(calibration, "ThrottleVariantCalibrationValuesPairs", new List<SerializableKeyValuePair<PedalThrottleVariant, CalibrationValuesContainer>>());
            EngineHost.SetField(calibration, "ClutchVariantCalibrationValuesPairs", new List<SerializableKeyValuePair<PedalClutchVariant, CalibrationValuesContainer>>());
            EngineHost.SetField(calibration, "calibrationBarValueEndString", "%");
            var button = new HandbrakeButtonDataHandler();
            EngineHost.SetField(button, "buttonHandler", Toggle(calibrationPanel, "HandbrakeButton"));
            EngineHost.SetField(calibration, "buttonDataHandler", button);
            EngineHost.SetField(calibration, "calibrationCanvasGroups", new List<CanvasGroup> { calibrationPanel.AddComponent<CanvasGroup>() });
            EngineHost.SetField(calibration, "calibrationButtonCanvasGroups", new List<CanvasGroup>());
            EngineHost.SetField(calibration, "radioInputModes", Child<RadioButtonGroup>(calibrationPanel, "InputModes"));
            EngineHost.SetField(calibration, "analogInputObjects", Child(calibrationPanel, "AnalogInput"));
            EngineHost.SetField(calibration, "buttonInputObjects", Child(calibrationPanel, "ButtonInput"));
            EngineHost.SetField(calibration, "toggleHandbrakeInput", Toggle(calibrationPanel, "ToggleHandbrakeInput"));
            var map = Field<MediatorHandbrakeMap>(master, "mediatorHandbrakeMap");
            map.subPanel = Child(page, "HandbrakeMapPanel");
            var mapToggle = Toggle(map.subPanel, "ToggleHandbrakeMap");
            EngineHost.SetField(map, "handbrakeMapDataHandler", PedalMap(map.subPanel, "HandbrakeMap", mapToggle));
            EngineHost.SetField(map, "toggleButton", mapToggle);
            EngineHost.SetField(map, "canvasGroup", map.subPanel.AddComponent<CanvasGroup>());
            ExtrasMenu(master, "contextMenuSetup", UIIdentifier.HandbrakeMenuExtrasTopDropdownMenuItem);
        }

        /// <summary>The pedals' default profiles (scene data the commit does not hold): one for the Forte pedals, in its plainest
        /// form: a fixed id, no deadzones (each axis at its own defaults) and the profile's own defaults for the rest (the maps
        /// off, with the straight curve that the profile gives a map it does not hold, no brake variant).</summary>
        internal static PedalDefaultProfileXmlContainer[] PedalDefaultProfiles()
        {
            var forte = new PedalDefaultProfileXmlContainer { guidStr = "9b58d80c-e8c0-484e-8fec-ec2162a35d58" };
            EngineHost.SetField(forte, "identifier", new RenroTorPedalIdentifier(SimDeviceType.Pedal, SimDeviceClass.Forte, SimDeviceManufacturer.Calvelin, false, RenroTorPedalHardwareId.Forte));
            EngineHost.SetField(forte, "profileXML", new RenroTorPedalProfileXML { throttle = new PedalAxisXML(), brake = new PedalAxisXML(), clutch = new PedalAxisXML() });
            return new[] { forte };
        }

        /// <summary>A pedal map as the pedal and handbrake pages hold it: its data handler with the input and output bars (shown
        /// while the maps' toggle is on), the warning of a curve that does not reach the top, the three preset buttons, and the
        /// graph: the editor's line chart of the points that the user moves (with its wrapper, the shadow point and the dashed
        /// lines) and the line chart of the curve through them. The data point buttons of the charts are art: none here.</summary>
        internal static PedalMapDataHandler PedalMap(GameObject parent, string name, ToggleButtonHandler mapsToggle)
        {
            var go = Child(parent, name);
            var map = go.AddComponent<PedalMapDataHandler>();
            map.toggleBtn = mapsToggle;
            EngineHost.SetField(map, "pedalMapWarning", Child(go, "PedalMapWarning"));
            EngineHost.SetField(map, "_presetHandlers", Enum.GetValues(typeof(PedalMapPreset)).Cast<PedalMapPreset>().Select(preset =>
            {
                var button = Child<Button>(go, "Preset" + preset);
                var handler = button.gameObject.AddComponent<ButtonPedalMapPresetHandler>();
                EngineHost.SetField(handler, "_button", button);
                EngineHost.SetField(handler, "_activeObject", Child(button.gameObject, "Active"));
                EngineHost.SetField(handler, "_inactiveObject", Child(button.gameObject, "Inactive"));
                EngineHost.SetField(handler, "_presetEnum", preset);
                return handler;
            }).ToList());
            var bars = Child(go, "Bars");
            map.barParentRect = (RectTransform)bars.transform;
            EngineHost.SetField(map, "inputBarRect", Child<Image>(bars, "InputBar").rectTransform);
            EngineHost.SetField(map, "outputBarRect", Child<Image>(bars, "OutputBar").rectTransform);
            EngineHost.SetField(map, "arrowRect", (RectTransform)Child(bars, "Arrow").transform);

            var graph = Child(go, "Graph");
            var componentHandler = graph.AddComponent<PedalMapComponentHandler>();
            EngineHost.SetField(map, "componentHandler", componentHandler);
            var line = Child<LineChart>(graph, "LineChart");
            var lineGraph = line.gameObject.AddComponent<GraphComponentLineChart>();
            EngineHost.SetField(lineGraph, "lineChart", line);
            var points = Child<LineChart>(graph, "GraphEditor");
            var wrapper = points.gameObject.AddComponent<LineChartWrapper>();
            EngineHost.SetField(wrapper, "_lineChartGraph", points);
            EngineHost.SetField(wrapper, "_inputValue", Child<TextMeshProUGUI>(graph, "InputValue"));
            EngineHost.SetField(wrapper, "_outputValue", Child<TextMeshProUGUI>(graph, "OutputValue"));
            var editor = points.gameObject.AddComponent<GraphEditorComponentPoint>();
            EngineHost.SetField(editor, "graphComponent", lineGraph);
            EngineHost.SetField(editor, "lineChart", points);
            EngineHost.SetField(editor, "lineGraph", line);
            EngineHost.SetField(editor, "lineChartWrapper", wrapper);
            // the editor gives the shadow point its button and image, and the dashed lines their buttons
            EngineHost.SetField(editor, "Shadowpoint", Child<LineEntryIdicator>(points.gameObject, "ShadowPoint"));
            foreach (var dashedLine in new[] { "inputDashedLine", "outputDashedLine" })
            {
                var indicator = Child<LineEntryIdicator>(points.gameObject, dashedLine);
                indicator.image = indicator.gameObject.AddComponent<Image>();
                EngineHost.SetField(editor, dashedLine, indicator);
            }
            EngineHost.SetField(componentHandler, "graphEditor", editor);
            return map;
        }

        /// <summary>A toggle of a device page without its own texts; a click on its button flips it, as the scene wires it.</summary>
        internal static ToggleButtonHandler Toggle(GameObject parent, string name)
        {
            var button = Child<Button>(parent, name);
            var toggle = button.gameObject.AddComponent<ToggleButtonHandler>();
            button.onClick.AddListener(toggle.flipButtonStateOnClick);
            toggle.useText = false;
            toggle.button = button;
            toggle.toggleGraphicsOn = Child(button.gameObject, "On");
            toggle.toggleGraphicsOff = Child(button.gameObject, "Off");
            return toggle;
        }

        /// <summary>A calibration bar as a device page holds it: the two deadzone sliders (low and top), the input and max
        /// calibration sliders, the value texts, the areas, the calibrate and cancel buttons and the message.</summary>
        internal static CalibrationBarHandler CalibrationBar(GameObject parent, string name)
        {
            var go = Child(parent, "CalibrationBar" + name);
            var bar = go.AddComponent<CalibrationBarHandler>();
            var low = Child<Slider>(go, "SliderDeadzoneLow");
            var top = Child<Slider>(go, "SliderDeadzoneTop");
            foreach (var deadzoneSlider in new[] { low, top })
            {
                deadzoneSlider.maxValue = 100;
                deadzoneSlider.wholeNumbers = true;
            }
            EngineHost.SetField(bar, "slider", low);
            EngineHost.SetField(bar, "sliderTop", top);
            EngineHost.SetField(bar, "sliderInput", Child<Slider>(go, "SliderInput"));
            EngineHost.SetField(bar, "sliderCurrentMaxCalibration", Child<Slider>(go, "SliderCurrentMaxCalibration"));
            EngineHost.SetField(bar, "valueText", Child<TextMeshProUGUI>(low.gameObject, "Value"));
            EngineHost.SetField(bar, "valueTextTop", Child<TextMeshProUGUI>(top.gameObject, "Value"));
            EngineHost.SetField(bar, "valueTextInput", Child<TextMeshProUGUI>(go, "InputValue"));
            bar.valueInputSliderText = Child<TextMeshProUGUI>(go, "InputSliderValue");
            bar.subTitleInputText = Child<TextMeshProUGUI>(go, "SubTitle");
            bar.currentMaxCalibrationText = Child<TextMeshProUGUI>(go, "CurrentMaxCalibration");
            var content = Child(go, "Content");
            EngineHost.SetField(bar, "contentArea", (RectTransform)content.transform);
            EngineHost.SetField(bar, "primaryArea", (RectTransform)Child(content, "PrimaryArea").transform);
            var template = Child(content, "AreaTemplate");
            Child<Image>(template, "Fill").gameObject.AddComponent<UIColorObjectSetGenericImageSingle>();
            template.SetActive(false);
            EngineHost.SetField(bar, "templateArea", template);
            EngineHost.SetField(bar, "extendedArea", Child<Image>(go, "ExtendedArea"));
            EngineHost.SetField(bar, "sliderHandle", (RectTransform)Child(low.gameObject, "Handle").transform);
            EngineHost.SetField(bar, "sliderHandleTop", (RectTransform)Child(top.gameObject, "Handle").transform);
            foreach (var buttonName in new[] { "buttonCalibration", "buttonCancel" })
            {
                var button = Child<Button>(go, buttonName);
                button.gameObject.AddComponent<ButtonSerializedValues>().buttonText = Child<TextMeshProUGUI>(button.gameObject, "Text");
                EngineHost.SetField(bar, buttonName, button);
            }
            EngineHost.SetField(bar, "canvasGroup", go.AddComponent<CanvasGroup>());
            bar.toolTipSlider = Child(go, "ToolTipSlider");
            bar.toolTipSliderText = Child(go, "ToolTipSliderText");
            bar.toolTipSliderTop = Child(go, "ToolTipSliderTop");
            bar.toolTipSliderTopText = Child(go, "ToolTipSliderTopText");
            bar.toolTipTitleText = Child(go, "ToolTipTitle");
            bar.pedalMapsWarning = Child(go, "PedalMapsWarning");
            var message = Child<CalibrationWarningMessageHandler>(go, "CalibrationMessage");
            message.titleText = Child<TextMeshProUGUI>(message.gameObject, "Title");
            message.messageText = Child<TextMeshProUGUI>(message.gameObject, "Message");
            bar.calibrationMessageHandler = message;
            bar.enableSecondSliderOnInit = true;
            return bar;
        }

        /// <summary>A device page's extras menu (import, export, firmware status) as its master holds it: one dropdown item each.</summary>
        internal static void ExtrasMenu(MonoBehaviour master, string fieldName, UIIdentifier itemIdentifier)
        {
            var field = master.GetType().GetField(fieldName, BindingFlags.Instance | BindingFlags.NonPublic);
            var setup = Activator.CreateInstance(field.FieldType);
            var buttons = field.FieldType.GetGenericArguments()[1];
            var pairType = typeof(SerializableKeyValuePair<,>).MakeGenericType(buttons, typeof(UIButtonGroupHandlerButtonInfo));
            var list = (IList)field.FieldType.GetField("buttonsToSpawnWithEnum").GetValue(setup);
            foreach (var button in Enum.GetValues(buttons))
            {
                var pair = Activator.CreateInstance(pairType);
                pairType.GetField("Key").SetValue(pair, button);
                pairType.GetField("Value").SetValue(pair, new UIButtonGroupHandlerButtonInfo { buttonText = new LocalizedString(), identifier = itemIdentifier });
                list.Add(pair);
            }
            field.SetValue(master, setup);
        }
    }
}
