using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Mediators.Handlers.Pedals;
using Mediators.Pedals;
using Race_Hub_Scripts.MelteNo;
using Race_Hub_Scripts.MelteNo.DataObjects;
using Race_Hub_Scripts.MelteNo.Devices.Pedals;
using Race_Hub_Scripts.MelteNo.Manager;
using Race_Hub_Scripts.MelteNo.XML;
using Race_Hub_Scripts.Services.Analog;
using RaceHub.Tests.Devices;
using ServicesAndManagers;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;
using Xunit;
using static RaceHub.Tests.UI.SceneObjects;

namespace RaceHub.Tests.UI
{
    // A deadzone slider of the pedal page moved by the user: the slider's value goes through the calibration bar, the pin's
    // calibration data handler and the calibration mediator of the pedal master (which found the pedals through
    // GlobalDeviceManager) to the pedals' analog service, and reaches the pedals (the stand-in).
    [Collection("Engine")]
    public class PedalDeadzoneSliderTests
    {
        private static T Child<T>(GameObject parent, string name) where T : Component
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform);
            return go.AddComponent<T>();
        }

        private static GameObject Child(GameObject parent, string name) => Child<Transform>(parent, name).gameObject;

        /// <summary>A toggle of the pedal page (calibration mode, pedal maps) without its own texts.</summary>
        private static ToggleButtonHandler Toggle(GameObject parent, string name)
        {
            var button = Child<Button>(parent, name);
            var toggle = button.gameObject.AddComponent<ToggleButtonHandler>();
            toggle.useText = false;
            toggle.button = button;
            toggle.toggleGraphicsOn = Child(button.gameObject, "On");
            toggle.toggleGraphicsOff = Child(button.gameObject, "Off");
            return toggle;
        }

        /// <summary>One pedal's calibration bar as the pedal page holds it: the two deadzone sliders (low and top), the input
        /// and max calibration sliders, the value texts, the areas, the calibrate and cancel buttons and the message. The parent is
        /// inactive while it is built: the bar wakes once the parent is activated.</summary>
        internal static (CalibrationBarHandler bar, Slider low, TextMeshProUGUI lowText, TextMeshProUGUI input) CalibrationBar(GameObject parent, PedalPin pin)
        {
            var go = new GameObject("CalibrationBar" + pin);
            go.transform.SetParent(parent.transform);
            var bar = go.AddComponent<CalibrationBarHandler>();
            var low = Child<Slider>(go, "SliderDeadzoneLow");
            var top = Child<Slider>(go, "SliderDeadzoneTop");
            foreach (var deadzoneSlider in new[] { low, top })
            {
                // in whole percents, as the bar sets them (rounded)
                deadzoneSlider.maxValue = 100;
                deadzoneSlider.wholeNumbers = true;
            }
            var lowText = Child<TextMeshProUGUI>(low.gameObject, "Value");
            EngineHost.SetField(bar, "slider", low);
            EngineHost.SetField(bar, "sliderTop", top);
            EngineHost.SetField(bar, "sliderInput", Child<Slider>(go, "SliderInput"));
            EngineHost.SetField(bar, "sliderCurrentMaxCalibration", Child<Slider>(go, "SliderCurrentMaxCalibration"));
            EngineHost.SetField(bar, "valueText", lowText);
            EngineHost.SetField(bar, "valueTextTop", Child<TextMeshProUGUI>(top.gameObject, "Value"));
            var input = Child<TextMeshProUGUI>(go, "InputValue");
            EngineHost.SetField(bar, "valueTextInput", input);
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
            return (bar, low, lowText, input);
        }

        /// <summary>The pedal page's extras menu (import, export, firmware status) as the master holds it: one dropdown item each.</summary>
        private static void ExtrasMenu(MediatorPedalsMaster master)
        {
            var field = typeof(MediatorPedalsMaster).GetField("contextMenuSetup", BindingFlags.Instance | BindingFlags.NonPublic);
            var setup = Activator.CreateInstance(field.FieldType);
            var buttons = field.FieldType.GetGenericArguments()[1];
            var pairType = typeof(SerializableKeyValuePair<,>).MakeGenericType(buttons, typeof(UIButtonGroupHandlerButtonInfo));
            var list = (IList)field.FieldType.GetField("buttonsToSpawnWithEnum").GetValue(setup);
            foreach (var button in Enum.GetValues(buttons))
            {
                var pair = Activator.CreateInstance(pairType);
                pairType.GetField("Key").SetValue(pair, button);
                pairType.GetField("Value").SetValue(pair, new UIButtonGroupHandlerButtonInfo
                    { buttonText = new LocalizedString(), identifier = UIIdentifier.PedalMenuExtrasTopDropdownMenuItem });
                list.Add(pair);
            }
            field.SetValue(master, setup);
        }

        private static T SubPanel<T>(MediatorPedalsMaster master, string field) =>
            (T)typeof(MediatorPedalsMaster).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(master);

        [Theory]
        [InlineData(20, 20)]
        [InlineData(60, 45)] // above 45 %: 45 % is sent and the slider goes back to it
        public void MovingTheBrakeDeadzoneSliderSetsThePedalsDeadzone(int moved, int deadzone)
        {
            EngineHost.Start();
            var fixture = new DeviceFixture();
            try
            {
                var pedals = GlobalDeviceManager.GetAllDevicesOfType<RenroTorPedal>().Single();
                Live<FeatureManagementService>(_ => { });

                // the pedal page: its calibration sub-panel with a bar per pedal, and the pedal master mediator
                var page = new GameObject("PedalPage");
                page.SetActive(false);
                var calibrationPanel = Child(page, "CalibrationPanel");
                var mapsPanel = Child(page, "PedalMapsPanel");
                var bars = new[] { PedalPin.Throttle, PedalPin.Brake, PedalPin.Clutch }.Select(pin => CalibrationBar(calibrationPanel, pin)).ToArray();
                var calibrationMode = Toggle(calibrationPanel, "ToggleCalibrationMode");
                var pedalMapsToggle = Toggle(mapsPanel, "TogglePedalMaps");
                var master = page.AddComponent<MediatorPedalsMaster>();
                EngineHost.SetField(master, "pedalTitle", Child<Text>(page, "Title"));
                var calibration = SubPanel<MediatorPedalsCalibration>(master, "mediatorPedalsCalibration");
                calibration.subPanel = calibrationPanel;
                EngineHost.SetField(calibration, "listCalibrationHandlers", bars.Select((b, i) =>
                {
                    var handler = new PedalCalibrationDataHandler();
                    EngineHost.SetField(handler, "calibrationBarHandler", b.bar);
                    return new SerializableKeyValuePair<PedalPin, PedalCalibrationDataHandler> { Key = (PedalPin)i, Value = handler };
                }).ToList());
                EngineHost.SetField(calibration, "calibrationBarValueEndString", "%");
                // no calibration values for the variants: the default range
                EngineHost.SetField(calibration, "BrakeVariantCalibrationValuesPairs", new List<SerializableKeyValuePair<PedalBrakeVariant, CalibrationValuesContainer>>());
                EngineHost.SetField(calibration, "ThrottleVariantCalibrationValuesPairs", new List<SerializableKeyValuePair<PedalThrottleVariant, CalibrationValuesContainer>>());
                EngineHost.SetField(calibration, "ClutchVariantCalibrationValuesPairs", new List<SerializableKeyValuePair<PedalClutchVariant, CalibrationValuesContainer>>());
                EngineHost.SetField(calibration, "toggleCalibrationMode", calibrationMode);
                EngineHost.SetField(calibration, "autoCalSaveTimerDebug", Child<TextMeshProUGUI>(calibrationPanel, "AutoCalTimer"));
                var maps = SubPanel<MediatorPedalMaps>(master, "mediatorPedalMaps");
                maps.subPanel = mapsPanel;
                EngineHost.SetField(maps, "toggleButton", pedalMapsToggle);
                // the pedal map graphs are not built here (their graph editor): the maps sub-panel only has its toggle
                EngineHost.SetField(maps, "listPedalMaps", new List<SerializableKeyValuePair<PedalPin, PedalMapDataHandler>>());
                ExtrasMenu(master);
                SetInstance(master);
                page.SetActive(true);

                var brake = bars[(int)PedalPin.Brake];
                Assert.True(DeviceFixture.RunUntil(() => MediatorPedalsMaster.CurrentPedal == pedals && brake.lowText.text != ""));

                brake.low.value = moved; // the user drags the brake's low deadzone slider

                // the stand-in has it, and the program sets its own copy on its device thread
                Assert.True(DeviceFixture.RunUntil(() => fixture.Pedals.Pins[(int)PedalPin.Brake].DeadzoneMin == deadzone
                    && pedals.AnalogSettings.AnalogPins[(int)PedalPin.Brake].DeadzoneMin == deadzone));
                Assert.Equal(deadzone + "%", brake.lowText.text);
                Assert.Equal(deadzone, brake.low.value);
            }
            finally
            {
                fixture.Dispose();
                EngineHost.Reset();
            }
        }
    }
}
