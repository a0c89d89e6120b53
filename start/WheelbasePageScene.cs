using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Mediators.Handlers;
using Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase;
using Race_Hub_Scripts.MelteNo.XML;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;
using static RaceHub.Start.RaceHubStart;

namespace RaceHub.Start
{
    /// <summary>
    /// The main scene's wheelbase page: its mediator with the high torque, advanced torque (simple or advanced tabs) and
    /// notification toggles, the custom profile dropdown, the save, copy, reset, default preset and presets download buttons,
    /// the slider panels, the range indicator, the center calibration's wheel graphics (none) and the extras menu. The texts
    /// are empty localised strings (the string tables are assets). Which sliders the page holds the commit does not say: none.
    /// Which warnings it holds it does not say either: one for each motor fault and SMP fault of the wheelbase, its text the
    /// fault's name as a string key.
    /// </summary>
    public static class WheelbasePageScene
    {
        public static GameObject Build()
        {
            var page = new GameObject("WheelbasePage");
            On<WheelbaseDataMediator>(m =>
            {
                foreach (var field in typeof(WheelbaseDataMediator).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (field.FieldType == typeof(LocalizedString)) field.SetValue(m, new LocalizedString());
                }

                m.toggleButtonHighTorque = Toggle(page, "HighTorque");
                m.toggleButtonAdvancedTorque = LedScene.TabGroup(page, "AdvancedTorque", new[] { "Simple", "Advanced" });
                m.toggleButtonNotificationDeviceStart = Toggle(page, "NotificationDeviceStart");
                m.toggleButtonNotificationTorqueClipping = Toggle(page, "NotificationTorqueClipping");
                m.toggleButtonNotificationResonanceReduction = Toggle(page, "NotificationResonanceReduction");
                m.toggleButtonNotificationAll = Toggle(page, "NotificationAll");
                m.toggleButtonNotificationLed = Toggle(page, "NotificationLed");
                m.torqueCanvasGroups = new List<CanvasGroup> { Child<CanvasGroup>(page, "Torque") };
                m.buttonSaveChanges = Child<Button>(page, "SaveChanges");
                m.buttonSaveChangesNew = Child<Button>(page, "SaveChangesNew");
                m.buttonSaveAsNew = Child<Button>(page, "SaveAsNew");
                m.buttonCopy = Child<Button>(page, "Copy");
                m.buttonReset = Child<Button>(page, "Reset");
                m.buttonDownloadPresets = Child<Button>(page, "DownloadPresets");
                m.buttonDefaultPreset = Child<Button>(page, "DefaultPreset");
                m.radioButtonDefaultPreset = RadioButtons(page, "DefaultPresetRadio", "Default");
                m.infoIconButtonPresetAfterUpgrade = Child(page, "InfoPresetAfterUpgrade");
                m.infoWarningPresetUnsaved = Child(page, "WarningPresetUnsaved");
                m.slidersNormalPanel = Child(page, "SlidersNormal");
                m.slidersAdvancedPanel = Child(page, "SlidersAdvanced");
                EngineHost.SetField(m.dropDownDataHandler, "dropDownMenuHandler", LedScene.Dropdown(page, "Profiles"));
                m.sliderDataHandlersProfile = new SliderDataHandler<WheelbaseProfileSettings>[0];
                m.sliderDataHandlersMultiProfile = new SliderDataHandlerMultiHolder<WheelbaseProfileSettings>[0];
                m.sliderDataHandlersMultiProfileSimple = new SliderDataHandlerMultiHolderWithIdenfication<WheelbaseProfileSettings, WheelbaseProfile.SimpleUISetting>[0];
                EngineHost.SetField(m, "sliderDataHandlerSafetySettings", new SliderDataHandlerMultiHolder<SafetySliderSetting>[0]);
                m.sliderDataHandlersOverallForce = new SliderDataHandlerMultiHolder<WheelbaseProfileSettings>[0];
                m.warningMotorFaults = FaultWarnings<WheelbaseMotorFaultBits>();
                m.warningSMPFaults = FaultWarnings<WheelbaseSMPFaults>();
                m.warningSystemFaults = new List<WarningUIObject<WheelbaseSystemStatus>>();
                m.warningStatusBits = new List<WarningUIObject<WheelbaseSimucubeStatusBits>>();
                m.warningStatusBitsHighTorque = new List<WarningUIObject<WheelbaseSimucubeStatusBits>>();
                Warnings(page);
                EngineHost.SetField(m, "rangeIndicator", RangeIndicator(page));
                EngineHost.SetField(m.centerCalibrationHandler, "wheelGraphics", new Image[0]);
                EngineHost.SetField(m.centerCalibrationHandler, "rotationObjects", new List<WheelbaseRotationObject>());
                EngineHost.SetField(m.centerCalibrationHandler, "degreesTexts", new TextMeshProUGUI[0]);
                EngineHost.SetField(m.centerCalibrationHandler, "degreesTextsEnd", new TextMeshProUGUI[0]);
                EngineHost.SetField(m.centerCalibrationHandler, "degreesTextsStart", new TextMeshProUGUI[0]);
                DevicePagesScene.ExtrasMenu(m, "contextMenuSetup", UIIdentifier.WheelbaseMenuExtrasTopDropdownMenuItem);
            });
            return page;
        }

        /// <summary>A warning of the page for each fault of a fault enum: an error, its text the fault's name as a string key.
        /// (The status bits, standby, high torque and unsaved settings, are states that the page shows otherwise: no warning.)</summary>
        private static List<WarningUIObject<T>> FaultWarnings<T>() where T : Enum =>
            Enum.GetValues(typeof(T)).Cast<T>().Select(fault => new WarningUIObject<T>
            {
                warningIdentifier = fault, warningtype = WarningType.Error, warningMessage = new LocalizedString("Wheelbase", fault.ToString()),
                warningSubText = new LocalizedString(), errorIdsToIgnore = new List<uint>(),
            }).ToList();

        /// <summary>The page's warning (WarningUIHandlerGen2) with the colour style of each warning type, as the dialog box handler
        /// colours its notifications (the scene's colour styles hold them: RaceHubStart), and the start's printer of the warning
        /// it shows.</summary>
        private static void Warnings(GameObject page)
        {
            var warning = Child(page, "Warning");
            EngineHost.SetField(warning.AddComponent<WarningUIHandlerGen2>(), "warningColors", new List<SerializableKeyValuePair<WarningType, ColorStyleNames>>
            {
                new() { Key = WarningType.Info, Value = ColorStyleNames.INFONORMAL },
                new() { Key = WarningType.Warning, Value = ColorStyleNames.INFOERRORMINOR },
                new() { Key = WarningType.Error, Value = ColorStyleNames.INFOERRORSEVERE },
            });
            warning.AddComponent<WarningPrinter>().identifier = UIIdentifier.WheelbaseMenuExtrasTopDropdownMenuWarning;
        }

        private static ToggleButtonDataHandler Toggle(GameObject page, string name)
        {
            var toggle = new ToggleButtonDataHandler();
            EngineHost.SetField(toggle, "toggleButton", DevicePagesScene.Toggle(page, name));
            return toggle;
        }

        /// <summary>A radio button group with a button a name, each with its on indicator.</summary>
        private static RadioButtonGroup RadioButtons(GameObject page, string name, params string[] buttons)
        {
            var group = Child(page, name);
            group.SetActive(false); // woken with its buttons
            var radio = group.AddComponent<RadioButtonGroup>();
            foreach (string button in buttons)
            {
                var handler = Child<RadioButtonHandler>(group, button);
                handler.button = handler.gameObject.AddComponent<Button>();
                EngineHost.SetField(handler, "onIndicator", Child(handler.gameObject, "On"));
                radio.radioButtons.Add(handler);
            }

            group.SetActive(true);
            return radio;
        }

        /// <summary>The wheel's range indicator: its areas and texts.</summary>
        private static UI.RangeIndicator RangeIndicator(GameObject page)
        {
            var indicator = Child<UI.RangeIndicator>(page, "RangeIndicator");
            foreach (string area in new[] { "rangeArea", "range", "rangeInput", "rangeEffective" })
                EngineHost.SetField(indicator, area, (RectTransform)Child(indicator.gameObject, area).transform);
            foreach (string text in new[] { "textEffectiveR", "textEffectiveL", "textEffectiveLMinus", "textActual" })
                EngineHost.SetField(indicator, text, Child<TextMeshProUGUI>(indicator.gameObject, text));
            return indicator;
        }
    }
}
