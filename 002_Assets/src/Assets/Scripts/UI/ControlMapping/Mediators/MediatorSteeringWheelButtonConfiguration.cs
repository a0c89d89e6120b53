/*
 * Runs the steering wheel button configuration sub-panel. It reflects the modes and LED colors of
 * the selected wheel controls in the UI and writes user changes back to the current wheel. Init
 * wires every UI control, and once per new wheel it rebuilds the wheel button selector and reloads
 * colors, latched states and clutch panels from the device. Button, rotary and paddle modes, LED
 * colors and clutch bite points are sent through the wheel's communication service or LED data
 * holder, then saved to the wheel's current profile. State is shared through the selector handler
 * stored in wheelButtonSelectorHandler and the active color mode, so the selector must exist
 * before any selection callback runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MenuHandling.DialogBoxes;
using Mediators;
using Mediators.LedRendering;
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.MelteNo.Devices.SteeringWheel;
using Race_Hub_Scripts.MelteNo.Devices.Wheel;
using Race_Hub_Scripts.MelteNo.DataObjects;
using Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects;
using Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects.DataTypes;

using TMPro;
using UI;
using UI.WheelButtonSelector;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

[Serializable]
public class MediatorSteeringWheelButtonConfiguration : SubPanelMediatorBase
{
    /// <summary>
    /// Source of the current wheel's HIO device and callback lists. It also starts profile saves,
    /// and new-wheel and input-changed callbacks are registered on it.
    /// </summary>
    [SerializeField] private MediatorSteeringWheelMaster mediatorSteeringWheelMaster;
    /// <summary>
    /// Not serialized: the handler is assigned both when a new wheel spawns a selector and when the
    /// instantiator reports a selector change. Most methods read its selection lists without a null
    /// check.
    /// </summary>
    private WheelButtonSelectorHandler wheelButtonSelectorHandler;
    [SerializeField] private WheelButtonSelectorInstantiator wheelButtonSelectorInstantiator;


    /// <summary>
    /// Main bite point bar, used when the paddle mode is Continuously. It has two areas, below and
    /// above the bite point, and raises drag events.
    /// </summary>
    [SerializeField] private CalibrationBarHandler calibrationBarHandler;
    /// <summary>
    /// Right and left bars shown in Split mode. Each one displays the raw input of one paddle, with
    /// no value text or marker.
    /// </summary>
    [SerializeField] private CalibrationBarHandler calibrationBarHandlerSplitR;
    [SerializeField] private CalibrationBarHandler calibrationBarHandlerSplitL;
    /// <summary>
    /// Upper bound passed to NormalizationUtil when the normalized bite point is turned into the
    /// number printed on the main bar.
    /// </summary>
    [SerializeField] private float calibrationBarValueMaxScale;
    /// <summary>
    /// Suffix appended to the printed bite point number.
    /// </summary>
    [SerializeField] private string calibrationBarValueEndString;
    /// <summary>
    /// Lower bound handed to NormalizationUtil together with 1 when the brightness slider value is
    /// converted for LedMediatorSteeringWheel.
    /// </summary>
    [SerializeField] private float brightnessMinFactor = 0.3f;
    /// <summary>
    /// Range the dragged bite point is clamped into before it is sent. For example, a drag to 0.02
    /// is stored as 0.05 and a drag to 0.99 as 0.95.
    /// </summary>
    [SerializeField] private float bitepointMin = 0.05f;
    [SerializeField] private float bitepointMax = 0.95f;

    [SerializeField] private ToggleButtonHandler calibrationPaddleButtonToggleGraphicsL;

    [SerializeField] private ToggleButtonHandler calibrationPaddleButtonToggleGraphicsR;

    [SerializeField] private RadioButtonGroup radioButtonButtons;
    [SerializeField] private RadioButtonGroup radioButtonRotaries;
    [SerializeField] private RadioButtonGroup radioButtonPaddles;


    /// <summary>
    /// Color pickers: unpressed colors for buttons and rocker switches, pressed colors for the
    /// same, and a single color for rotaries. All three use the palette in defaultGroupColors.
    /// </summary>
    [SerializeField] private LEDSelectorGroup LEDGroupButtons;
    [SerializeField] private LEDSelectorGroup LEDGroupButtonsPressed;
    [SerializeField] private LEDSelectorGroup LEDGroupRotaries;

    [SerializeField] private Button deselectButton;

    [SerializeField] private SliderHandler sliderBrightness;

    [SerializeField] private List<Color> defaultGroupColors;

    [SerializeField] private ToggleGroupHandler toggleGroupHandler;

    /// <summary>
    /// Shows the settings panel that belongs to the selected control type; a second selector
    /// switches the calibration panel per paddle mode.
    /// </summary>
    [SerializeField] private SubPanelSelector<WheelButtonType> subPanelSelector;
    [SerializeField] private SubPanelSelector<PaddleMode> subPanelSelectorPaddleCalibration;

    /// <summary>
    /// Chooses which paddle calibration objects are visible, based on which of the two clutch
    /// paddles is connected.
    /// </summary>
    [SerializeField] private GenericToggleGameobjectsWithIdentifier<SteeringWheelClutchSetupVariations> paddleCalibrationGameObjectStates;
    /// <summary>
    /// Decides whether selectors preview pressed or unpressed colors, and which way SwapColorMode
    /// flips.
    /// </summary>
    private SteeringWheelColorMode currentColorMode;

    [SerializeField] private TextMeshProUGUI buttonColorModeText;
    [SerializeField] private LocalizedString colorModePressedString;
    [SerializeField] private LocalizedString colorModeUnpressedString;
    [SerializeField] private Button buttonColorModeSwap;

    [SerializeField] private Button inGameAdjustmentsButton;
    [SerializeField] private LocalizedString inGameAdjustmentsDialogTitle;
    [SerializeField] private LocalizedString inGameAdjustmentsDialogText;
    [SerializeField] private List<string> inGameAdjustmentsDialogInfoList;
    /// <summary>
    /// Wires every UI control once. It also registers callbacks that rebuild or reload the panel
    /// whenever the wheel or its selector changes.
    /// </summary>
    public override void Init()
    {
        // Areas are added to the bars before the calibration bar subscription clears the main
        // bar's areas. Keep this order if either step moves.
        InitCalibrationBarHandlers();
        SubscribeToGroupSelectionAction();
        SubscribeToCalibrationBarActions();
        SubscribeToRadioButtonActions();
        SetLEDSelectorGroupDefaultColors();
        SubscribeToLEDSelectorGroupActions();
        SubscribeToDeselectButtonEvent();
        SubscribeToSliderBrightness();
        SubscribeToColorModeButtons();
        inGameAdjustmentsButton.onClick.AddListener(SpawnInGameAdjustmentsDialog);
        // Registered in this order, a selector change first resubscribes the handler, which resets
        // its selection and colors, and then reloads the saved colors onto it.
        wheelButtonSelectorInstantiator.AddWheelButtonSelectorChangedAction(SubscribeToGroupSelectionAction);
        wheelButtonSelectorInstantiator.AddWheelButtonSelectorChangedAction(OnWheelButtonSelectorChanged);
        // Order matters: GenerateNewWheelButtonSelector must create the handler before
        // GetSavedSettings iterates its selector buttons.
        mediatorSteeringWheelMaster.AddNewSteeringWheelAction(GenerateNewWheelButtonSelector);
        mediatorSteeringWheelMaster.AddNewSteeringWheelAction(GetSavedSettings);
        // Visibility of the configuration panel is driven by a bool data state on the UI bus
        // rather than by Unity enable events.
        UIBus.SubscribeToDataStateChange(new ControlWrapperInfo(UIIdentifier.SteeringWheelMenuButtonConfiguration), state =>
        {
            if (state.GetState<bool>()) OnSubPanelEnable();
            else OnSubPanelDisable();
        });
    }


    /// <summary>
    /// Per-refresh redraw of the calibration bar. It is skipped when the graphics optimization flag
    /// says nothing changed.
    /// </summary>
    public void OnRefresh()
    {
        if (Optimization.GraphicsOptimization.graphicsUpdateNotNeeded)
        {
            return;
        }
        // Passes true so the frequent refresh never starts a profile save.
        UpdateCalibrationBar(true);

    }

    /// <summary>
    /// Moves the slider without triggering its callbacks, which judging by the flags passed avoids
    /// a feedback loop from brightness changes made elsewhere.
    /// </summary>
    public void SetSliderBrightness(float value)
    {
        sliderBrightness.SetSliderValue(value, false, false);
    }
    /// <summary>
    /// Handles the two color mode toggles, identified by instance ID. Toggle 0 selects unpressed
    /// and toggle 1 selects pressed. A toggle switching off does nothing, and the non-short-circuit
    /// &amp; still evaluates both operands.
    /// </summary>
    private void ToggleSelectedColorMode(bool toggleState, int id)
    {
        if (id == toggleGroupHandler.toggleButtonHandlers[0].GetInstanceID() & toggleState)
        {
            toggleGroupHandler.SetToggleState(false, true);
            SelectColorMode(SteeringWheelColorMode.Unpressed);
        }
        else if (id == toggleGroupHandler.toggleButtonHandlers[1].GetInstanceID() & toggleState)
        {
            toggleGroupHandler.SetToggleState(true, true);
            SelectColorMode(SteeringWheelColorMode.Pressed);
        }
    }

    /// <summary>
    /// The brightness slider is synced first, so it updates even when no selector or wheel exists
    /// yet. Only with both present does the panel push the device's current input to the selector
    /// and start per-frame status polling.
    /// </summary>
    public override void OnSubPanelEnable()
    {
        sliderBrightness.SetSliderValue(LedMediatorSteeringWheel.brightnessButtonLeds, true, false);
       if(wheelButtonSelectorHandler == null)
        {
            return;
        }

        if(MediatorSteeringWheelMaster.GetCurrentRenroTorSteeringWheel() == null)
        {
            return;
        }

        wheelButtonSelectorHandler.OnHIODeviceInputChanged(MediatorSteeringWheelMaster.GetCurrentRenroTorSteeringWheel().HIODevice);

        MediatorSteeringWheelMaster.GetStatusEveryFrameCoroutine();

    }

    /// <summary>
    /// Stops the per-frame status polling that OnSubPanelEnable started.
    /// </summary>
    public override void OnSubPanelDisable()
    {
        MediatorSteeringWheelMaster.SetStopStatusUpdateState(true);
    }

    private void OnNewSteeringWheel()
    {
        GetSavedSettings();
    }

    /// <summary>
    /// Registered on the instantiator, so a fresh selector immediately shows the device's stored
    /// colors and latched states.
    /// </summary>
    public void OnWheelButtonSelectorChanged()
    {
        GetSavedSettings();
    }
    /// <summary>
    /// Builds the selector that matches the current wheel's class, manufacturer, type and display
    /// flag. It assumes a current wheel exists, because the identifier is read without a null
    /// check.
    /// </summary>
    private void GenerateNewWheelButtonSelector()
    {
        var steeringWheelIdentifier = (RenroTorSteeringWheelIdentifier)MediatorSteeringWheelMaster.GetCurrentRenroTorSteeringWheel().GetDeviceIdentifier();
      
        // The old handler's input callback is removed before replacing it, so a discarded selector
        // stops receiving device input.
        if (wheelButtonSelectorHandler != null)
        {
            mediatorSteeringWheelMaster.RemoveHIODeviceInputChangedAction(wheelButtonSelectorHandler.OnHIODeviceInputChanged);
        }
        wheelButtonSelectorHandler = wheelButtonSelectorInstantiator.InstantiateWheelButtonSelector(steeringWheelIdentifier.DeviceClass, steeringWheelIdentifier.DeviceManufacturer, steeringWheelIdentifier.SteeringWheelType, steeringWheelIdentifier.HasDisplay);
        mediatorSteeringWheelMaster.AddHIODeviceInputChangedAction(wheelButtonSelectorHandler.OnHIODeviceInputChanged);

        // Pushes the device's present state at once, rather than waiting for the next input
        // change, so the new selector is not blank.
        wheelButtonSelectorHandler.OnHIODeviceInputChanged(MediatorSteeringWheelMaster.GetCurrentRenroTorSteeringWheel().HIODevice);
        
    }

    /// <summary>
    /// Copies the device's stored colors into the selector. Each selector's buttonIndex indexes the
    /// color array of its own type. The method then refreshes latched markers and, when the wheel
    /// has clutches, the paddle availability and calibration bars.
    /// </summary>
    public override void GetSavedSettings()
    {
        var wheel = MediatorSteeringWheelMaster.GetCurrentRenroTorSteeringWheel();
        if (wheel == null)
        {
            return;
        }
        var device = wheel.HIODevice;
        // Arrays are built in device order, so selector.buttonIndex must match the position of its
        // control in the matching device list.
        Color[] buttonColors = device.Buttons.Select(x => x.ColorDefault).ToArray();
        Color[] buttonColorsPressed = device.Buttons.Select(x => x.ColorPressed).ToArray();

        Color[] switchColors = device.RockerSwitches.Select(x => x.ColorDefault).ToArray();
        Color[] switchColorsPressed = device.RockerSwitches.Select(x => x.ColorPressed).ToArray();

        Color[] rotaryEncoderColors = device.AbsoluteEncoders.Select(x => x.ColorDefault).ToArray();
        foreach (SelectorButtonHandler selector in wheelButtonSelectorHandler.SelectorButtons)
        {
            // Selectors flagged noColor and inactive selectors are left untouched.
            if (selector.noColor)
            {
                continue;
            }
            else
            {
                if (selector.gameObject.activeSelf == true)
                {

                    switch (selector.selectorType)
                    {
                        case WheelButtonType.BUTTON:
                            selector.SetButtonColor(buttonColors[selector.buttonIndex], buttonColorsPressed[selector.buttonIndex]);
                            break;
                        // Rotaries have a single LED color, so the default color is used for both
                        // the pressed and unpressed preview.
                        case WheelButtonType.ROTARY:
                            selector.SetButtonColor(rotaryEncoderColors[selector.buttonIndex], rotaryEncoderColors[selector.buttonIndex]);
                            break;
                        // Paddle selectors have no case here and keep their current colors.
                        case WheelButtonType.ROCKERSWITCH:
                            selector.SetButtonColor(switchColors[selector.buttonIndex], switchColorsPressed[selector.buttonIndex]);
                            break;
                    }
                }
            }

        }

        UpdateAllLatchedButtonStates();
        // Wheels without clutch paddles skip clutch availability and bar setup entirely.
        if(device.Clutches.Count == 0)
        {
            return;
        }
        CheckClutchAvailability();
        SetupCalibrationBars();
    }
    private void InitCalibrationBarHandlers()
    {
        calibrationBarHandler.AddArea(ColorStyleNames.PRIMARYBACKGROUND);
        calibrationBarHandlerSplitL.AddArea(ColorStyleNames.PRIMARYBACKGROUND);
        calibrationBarHandlerSplitR.AddArea(ColorStyleNames.PRIMARYBACKGROUND);
    }

    /// <summary>
    /// The swap button flips the color mode. Each toggle is bound to its own index, so
    /// ToggleSelectedColorMode can tell by instance ID which one fired.
    /// </summary>
    private void SubscribeToColorModeButtons()
    {
        buttonColorModeSwap.onClick.AddListener((() => SwapColorMode()));
        for (int i = 0; i < toggleGroupHandler.toggleButtonHandlers.Count; i++)
        {
            int btnNr = i; // needs a reference to i as local variables that can be updated
            toggleGroupHandler.toggleButtonHandlers[i].toggleButton.onValueChanged.AddListener(
                (toggleState) => { ToggleSelectedColorMode(toggleState, toggleGroupHandler.toggleButtonHandlers[btnNr].GetInstanceID()); });
        }
    }

    /// <summary>
    /// Called at Init and on every selector change. It does nothing until the instantiator is ready
    /// and has a current selector.
    /// </summary>
    private void SubscribeToGroupSelectionAction()
    {

        if (wheelButtonSelectorInstantiator.Ready() == false)
        {
            return;
        }
        wheelButtonSelectorHandler = wheelButtonSelectorInstantiator.GetCurrentWheelButtonSelector();
        if (wheelButtonSelectorHandler == null)
        {
            return;
        }
        // Remove before add, so repeated calls never register WheelButtonGroupSelection twice on
        // the same handler.
        wheelButtonSelectorHandler.RemoveGroupSelectionAction(WheelButtonGroupSelection);
        wheelButtonSelectorHandler.AddGroupSelectionAction(WheelButtonGroupSelection);
        // A new or changed selector starts with nothing selected and all colors cleared; the
        // following GetSavedSettings callback repaints them.
        wheelButtonSelectorHandler.SelectGroupNone();
        wheelButtonSelectorHandler.ClearAllSelectorColors();
    }


    /// <summary>
    /// Dragging calls PaddleCalibrationValueChanged continuously, and releasing calls
    /// PaddleCalibrationDragEnd, which also saves.
    /// </summary>
    private void SubscribeToCalibrationBarActions()
    {

        calibrationBarHandler.AddCalibrationBarOnDragEndAction(PaddleCalibrationDragEnd);
        calibrationBarHandler.AddCalibrationBarChangedAction(PaddleCalibrationValueChanged);
        calibrationBarHandler.ClearAreas();
    }
    private void SubscribeToRadioButtonActions()
    {
        radioButtonButtons.AddRadioButtonOnAction(RadioButtonButtonOn);
        radioButtonRotaries.AddRadioButtonOnAction(RadioButtonRotaryOn);
        radioButtonPaddles.AddRadioButtonOnAction(RadioButtonPaddleOn);
    }

    /// <summary>
    /// Each button pick applies the color in its own mode and switches the preview to that mode. It
    /// then clears the group and reselects only the picked swatch. Setting the toggle's isOn raises
    /// its onValueChanged when the value changes, which re-enters ToggleSelectedColorMode.
    /// </summary>
    private void SubscribeToLEDSelectorGroupActions()
    {
        LEDGroupButtons.AddSelectorActionToGroup((color, index) => { ButtonLEDColorSet(color, index, SteeringWheelColorMode.Unpressed); SelectColorMode(SteeringWheelColorMode.Unpressed); LEDGroupButtons.DeselectAllSelectors(); toggleGroupHandler.toggleButtonHandlers[0].toggleButton.isOn = true; LEDGroupButtons.SelectLEDSelectorWithIndex(index, true); });
        LEDGroupButtonsPressed.AddSelectorActionToGroup((color, index) => { ButtonLEDColorSet(color, index, SteeringWheelColorMode.Pressed); SelectColorMode(SteeringWheelColorMode.Pressed); LEDGroupButtonsPressed.DeselectAllSelectors(); toggleGroupHandler.toggleButtonHandlers[1].toggleButton.isOn = true; LEDGroupButtonsPressed.SelectLEDSelectorWithIndex(index, true); });
        LEDGroupRotaries.AddSelectorActionToGroup(RotaryLEDColorSet);
    }

    /// <summary>
    /// While dragging, only the brightness value is updated. On release,
    /// LedMediatorMaster.ProfilesUpdated is also called. Both delegates return null to satisfy the
    /// slider's delegate signature.
    /// </summary>
    private void SubscribeToSliderBrightness()
    {
        sliderBrightness.AddToSliderDelegateDragEnd((float val) => { OnSliderBrightnessChanged(); LedMediatorMaster.ProfilesUpdated(); return null; });
        sliderBrightness.AddToSliderDelegate((float val) => { OnSliderBrightnessChanged(); return null; });
    }
    private void SubscribeToDeselectButtonEvent()
    {
        deselectButton.onClick.AddListener(OnDeselectButton);
    }

    /// <summary>
    /// Starts a save of the current wheel's settings under its current profile GUID. Without a
    /// wheel, the call is skipped.
    /// </summary>
    private void SaveToCurrentProfile()
    {

        var wheel = MediatorSteeringWheelMaster.GetCurrentRenroTorSteeringWheel();
        if (wheel == null)
        {
            return;
        }
        mediatorSteeringWheelMaster.StartSaveRoutine(wheel.currentProfileGuid);
    }

    /// <summary>
    /// Writes the converted slider value into the static button LED brightness on
    /// LedMediatorSteeringWheel. It does nothing while no wheel is connected.
    /// </summary>
    private void OnSliderBrightnessChanged()
    {
        if (MediatorSteeringWheelMaster.GetCurrentRenroTorSteeringWheel() == null)
        {
            return;
        }
        LedMediatorSteeringWheel.brightnessButtonLeds =
        NormalizationUtil.GetRawValue(sliderBrightness.sliderValue, brightnessMinFactor, 1);
    }

    /// <summary>
    /// For each selected control, starts from its current pressed and unpressed colors and replaces
    /// only the one matching mode. For example, picking red in Pressed mode on a button with blue
    /// and green gives pressed red and unpressed green. Both are sent to the LED data holder for
    /// buttons and rocker switches, and every selected control gets the UI color. One save follows
    /// the loop.
    /// </summary>
    private void ButtonLEDColorSet(Color color, int index, SteeringWheelColorMode mode)
    {
        var currentWheel = MediatorSteeringWheelMaster.GetCurrentRenroTorSteeringWheel();
        foreach (var handler in wheelButtonSelectorHandler.SelectorButtonsSelected)
        {
            Color tempPressed = handler.GetColorPressed();
            Color tempUnpressed = handler.GetColorUnpressed();
            if (mode == SteeringWheelColorMode.Pressed)
            {
                tempPressed = color;
            }
            else
            {
                tempUnpressed = color;
            }

            // Other selected types, such as rotaries, only have their preview recolored here and
            // are not written to the wheel.
            if (handler.selectorType == WheelButtonType.BUTTON)
            {
                currentWheel.LedDataHolder.SetPushButtonLedColor(handler.buttonIndex, tempPressed, tempUnpressed);

            }
            else if (handler.selectorType == WheelButtonType.ROCKERSWITCH)
            {
                currentWheel.LedDataHolder.SetSwitchLedColor(handler.buttonIndex, tempPressed, tempUnpressed);
            }
            SetWheelButtonColor(handler, tempUnpressed, tempPressed);
        }

        SaveToCurrentProfile();
    }

    /// <summary>
    /// Split mode shows raw paddle travel only, so the split bars hide their value text and marker
    /// graphics.
    /// </summary>
    private void SetupCalibrationBars()
    {
        calibrationBarHandlerSplitL.SetValueTextActive(false);
        calibrationBarHandlerSplitR.SetValueTextActive(false);


        calibrationBarHandlerSplitL.SetValueGraphicsActive(false);
        calibrationBarHandlerSplitR.SetValueGraphicsActive(false);


    }
    /// <summary>
    /// Sends one color to every selected rotary's encoder LEDs and saves. It then paints all
    /// selected selectors with that color for both states and highlights only the picked swatch.
    /// </summary>
    private void RotaryLEDColorSet(Color color, int index)
    {
        var currentWheel = MediatorSteeringWheelMaster.GetCurrentRenroTorSteeringWheel();
        LedColor colorLED = new LedColor();
        colorLED.color = color;

        foreach (var handler in wheelButtonSelectorHandler.SelectorButtonsSelected)
        {
            if (handler.selectorType == WheelButtonType.ROTARY)
            {
                currentWheel.LedDataHolder.SetAbsoluteEncoderLedsColor(handler.buttonIndex, colorLED);
            }
        }
        SaveToCurrentProfile();

        SetSelectedWheelButtonsColor(color, color);
        LEDGroupRotaries.DeselectAllSelectors();
        LEDGroupRotaries.SelectLEDSelectorWithIndex(index, true);
    }

    /// <summary>
    /// Selectors are rebuilt before the palette is applied, so all three groups show the same
    /// default colors in list order.
    /// </summary>
    private void SetLEDSelectorGroupDefaultColors()
    {
        LEDGroupButtons.RebuildSelectors();
        LEDGroupButtonsPressed.RebuildSelectors();
        LEDGroupRotaries.RebuildSelectors();
        LEDGroupButtons.SetMultipleLEDSelectorColorsWithColorList(defaultGroupColors);
        LEDGroupButtonsPressed.SetMultipleLEDSelectorColorsWithColorList(defaultGroupColors);
        LEDGroupRotaries.SetMultipleLEDSelectorColorsWithColorList(defaultGroupColors);
    }

    /// <summary>
    /// The radio index is cast straight to SteeringWheelButtonModes and from there to ButtonMode.
    /// The radio buttons' order must therefore follow those enums' numeric values. Each selected
    /// button or rocker switch is sent the mode, and its latched marker is set when the mode is
    /// Constant.
    /// </summary>
    private void RadioButtonButtonOn(int index)
    {
        if (wheelButtonSelectorInstantiator.GetCurrentWheelButtonSelector() == null)
        {
            ErrorInformer.AddErrorMessage("Attempted to change steering wheel button mode, but there was no wheel button selector." +
                "Is the Steering wheel button configuration UI enabled? Is there a wheel connected?");
            return;
        }

        var currentWheelMode = (SteeringWheelButtonModes)index;
        var currentWheel = MediatorSteeringWheelMaster.GetCurrentRenroTorSteeringWheel();
        foreach (var handler in wheelButtonSelectorHandler.SelectorButtonsSelected)
        {
            var mode = (ButtonMode)currentWheelMode;
            if (handler.selectorType == WheelButtonType.BUTTON)
            {
                // Device lists are indexed by the selector's buttonIndex, just as in
                // GetSavedSettings.
                HIO_Button button = currentWheel.HIODevice.Buttons[handler.buttonIndex];
                currentWheel.CommunicationService.SetPushButtonModeWithAction(button, mode);
                bool latched = currentWheelMode == SteeringWheelButtonModes.Constant ? true : false;
                handler.SetLatchedMode(latched);
            }
            else if (handler.selectorType == WheelButtonType.ROCKERSWITCH)
            {
                var button = currentWheel.HIODevice.RockerSwitches[handler.buttonIndex];
                currentWheel.CommunicationService.SetRockerSwitchModeWithAction(button, mode);
                bool latched = currentWheelMode == SteeringWheelButtonModes.Constant ? true : false;
                handler.SetLatchedMode(latched);
            }
            else
            {
                ErrorInformer.AddErrorWithTrace(string.Format("Attempted to set Steering Wheel button configuration button enum to an invalid index: {0}", index));
            }

        }
        SaveToCurrentProfile();
        // Logs the new mode and the selected indexes, joined by semicolons.
        ErrorInformer.AddMessage(string.Format("Steering Wheel Button mode changed to {0} for indexes:", currentWheelMode) +
            string.Join(";", wheelButtonSelectorInstantiator.GetCurrentWheelButtonSelector().GetCurrentlySelectedIndexes()));
    }
    /// <summary>
    /// Enum.TryParse receives the index's numeric text, so radio position N selects the
    /// AbsoluteEncoderMode with value N. Each selected selector's index is then sent as a rotary
    /// mode, followed by one save.
    /// </summary>
    private void RadioButtonRotaryOn(int index)
    {
        if (wheelButtonSelectorInstantiator.GetCurrentWheelButtonSelector() == null)
        {
            ErrorInformer.AddErrorMessage("Attempted to change steering wheel rotary mode, but there was no wheel button selector." +
                "Is the Steering wheel button configuration UI enabled? Is there a wheel connected?");
            return;
        }
        bool res = Enum.TryParse(index.ToString(), out AbsoluteEncoderMode mode);
        var currentWheel = MediatorSteeringWheelMaster.GetCurrentRenroTorSteeringWheel();
        if (res == true)
        {
            foreach (var handler in wheelButtonSelectorHandler.SelectorButtonsSelected)
            {
                currentWheel.CommunicationService.SetAbsoluteRotaryModeWithAction(handler.buttonIndex, mode);
            }
            SaveToCurrentProfile();
        }
        else
        {
            ErrorInformer.AddErrorWithTrace(string.Format("Attempted to set Steering Wheel button configuration rotary enum to an invalid index: {0}", index));
        }
        ErrorInformer.AddMessage(string.Format("Steering Wheel Rotary mode changed to {0} for indexes:", mode) +
            string.Join(";", wheelButtonSelectorInstantiator.GetCurrentWheelButtonSelector().GetCurrentlySelectedIndexes()));
    }

    /// <summary>
    /// Paddle mode applies to every clutch on the wheel, not just the selected ones. The
    /// calibration panel switches before the wheel check, so the UI follows the choice even with no
    /// wheel.
    /// </summary>
    private void RadioButtonPaddleOn(int index)
    {
        if (wheelButtonSelectorInstantiator.GetCurrentWheelButtonSelector() == null)
        {
            ErrorInformer.AddErrorMessage("Attempted to change steering wheel paddle mode, but there was no wheel button selector." +
                "Is the Steering wheel button configuration UI enabled? Is there a wheel connected?");
            return;
        }
        var boolResult = Enum.TryParse(index.ToString(), out PaddleMode mode);
        subPanelSelectorPaddleCalibration.SetPanelActive(mode);
        var currentWheel = MediatorSteeringWheelMaster.GetCurrentRenroTorSteeringWheel();
        if(currentWheel == null)
        {
            return;
        }

        if (boolResult == false)
        {
            ErrorInformer.AddErrorWithTrace("Attempted to set Steering Wheel paddle mode to an invalid index: " + index);
        }

        var clutches = currentWheel.HIODevice.Clutches;
        // Each clutch keeps its connection state and raw bite point and gets only the new mode. A
        // save is started once per clutch.
        for(int i = 0; i < clutches.Count; i++)
        {
            var clutch = clutches[i];
            currentWheel.CommunicationService.SetClutchSettingsWithAction(i, clutch.ConnectionState, mode, (byte)clutch.BitePointRaw);
            SaveToCurrentProfile();
        }
        ErrorInformer.AddMessage("Steering Wheel Paddle mode changed to " + mode.ToString() + " for indexes:" +
            string.Join(";", wheelButtonSelectorInstantiator.GetCurrentWheelButtonSelector().GetCurrentlySelectedIndexes()));
    }

    /// <summary>
    /// Drag release sends the final bite point and saves the profile.
    /// </summary>
    private void PaddleCalibrationDragEnd(float value)
    {
        SetBitepointsOnSteeringWheel(value);
        SaveToCurrentProfile();
    }

    /// <summary>
    /// Passes false, so each intermediate drag value also starts a profile save through
    /// UpdateCalibrationBar.
    /// </summary>
    private void PaddleCalibrationValueChanged(float value)
    {
        SetBitepointsOnSteeringWheel(value);
        UpdateCalibrationBar(false);
    }

    /// <summary>
    /// Clamps the bar value into the bite point range and shows the clamped value on the bar. It
    /// then converts the value with bounds 0 and 100, stores the byte on every clutch, and sends it
    /// with each clutch's existing connection state and mode.
    /// </summary>
    private void SetBitepointsOnSteeringWheel(float value)
    {
        var currentWheel = MediatorSteeringWheelMaster.GetCurrentRenroTorSteeringWheel();
        if (currentWheel == null)
        {
            return;
        }
        float clampedValue = Mathf.Clamp(value, bitepointMin, bitepointMax);

        calibrationBarHandler.SetValue(clampedValue);
        byte bitePointRaw = (byte)NormalizationUtil.GetRawValue(clampedValue, 0f, 100f, true);
        var clutches = currentWheel.HIODevice.Clutches;
        for(int i = 0;i< clutches.Count; i++)
        {
            var clutch = clutches[i];  
            clutch.SetBitePointRaw(bitePointRaw);
            currentWheel.CommunicationService.SetClutchSettingsWithAction(i, clutch.ConnectionState, clutch.Mode, bitePointRaw);
        }
    }
    /// <summary>
    /// Redraws the bars from the first clutch's bite point and mode, plus the live paddle input.
    /// The noSave flag suppresses the save for refresh-driven calls.
    /// </summary>
    private void UpdateCalibrationBar(bool noSave = false)
    {
        var currentWheel = MediatorSteeringWheelMaster.GetCurrentRenroTorSteeringWheel();
        if(currentWheel == null)
        {
            return;
        }
        var clutches = currentWheel.HIODevice.Clutches;
        
        if (clutches.Count == 0)
        {
            return;
        }

        // The first clutch stands in for all of them, since bite point changes are written to
        // every clutch alike.
        var clutch = clutches[0];
        calibrationBarHandler.SetValue(clutch.BitePointNorm);
        if (noSave == false)
        {
            SaveToCurrentProfile();
        }

        float bitePoint = clutch.BitePointNorm;
        PaddleMode clutchType = clutch.Mode;
        Vector2 wheelInput = GetWheelInputClutch();

        // Area 0 fills from 0 up to the input, capped at the bite point. Area 1 fills from the
        // bite point up to the input. For example, with bite point 0.4 and input 0.7, the areas
        // are 0 to 0.4 and 0.4 to 0.7. With input 0.2 they are 0 to 0.2, and area 1 collapses to
        // 0.4 to 0.4.
        if (clutchType == PaddleMode.Continuously)
        {
            calibrationBarHandler.SetArea(0, 0f, Mathf.Clamp(wheelInput.x, 0f, bitePoint));
            calibrationBarHandler.SetArea(1, bitePoint, Mathf.Clamp(wheelInput.x, bitePoint, 1f));

            float value = 0;
            value = NormalizationUtil.GetRawValue(bitePoint, 0f, calibrationBarValueMaxScale, true);
            string textValue = value.ToString() + calibrationBarValueEndString;
            calibrationBarHandler.SetValueString(textValue, false);
        }
        else if (clutchType == PaddleMode.Split)
        {
            calibrationBarHandlerSplitL.SetArea(0, 0f, wheelInput.x);
            calibrationBarHandlerSplitL.SetArea(1, 0f, 0f);

            calibrationBarHandlerSplitR.SetArea(0, 0f, wheelInput.y);
            calibrationBarHandlerSplitR.SetArea(1, 0f, 0f);


        }
        else if (clutchType == PaddleMode.Button)
        {
            calibrationPaddleButtonToggleGraphicsL.SetButtonState(clutches[0].Pressed);
            calibrationPaddleButtonToggleGraphicsR.SetButtonState(clutches[1].Pressed);



        }
    }

    /// <summary>
    /// Returns paddle 0's value as x and paddle 1's as y. Any clutch count other than exactly two
    /// logs a traced error and yields (0, 0).
    /// </summary>
    private Vector2 GetWheelInputClutch()
    {

        List<HIO_PaddleClutch> clutches = mediatorSteeringWheelMaster.GetHioDevice().Clutches;
        if (clutches.Count != 2)
        {
            ErrorInformer.AddErrorWithTrace("Get Wheel Input failed because the amount of clutch paddles was incorrect: " + clutches.Count);
            return Vector2.zero;
        }
        return new Vector2(clutches[0].Value, clutches[1].Value);

    }

    /// <summary>
    /// Runs on every selection change. It shows the type's panel, enables the deselect button
    /// unless nothing is selected, and presets the radio buttons from the device. When the selected
    /// controls disagree, -1 is passed instead of a mode index. The LED pickers are synced last.
    /// </summary>
    private void WheelButtonGroupSelection(WheelButtonType type)
    {
        subPanelSelector.SetPanelActive(type);
        if (type == WheelButtonType.NONE)
        {
            deselectButton.interactable = false;
        }
        else
        {
            deselectButton.interactable = true;
        }
        var currentWheel = MediatorSteeringWheelMaster.GetCurrentRenroTorSteeringWheel();
        if (currentWheel == null)
        {
            return;
        }
        // Takes the first selected rotary's mode as reference and stops at the first mismatch.
        if (type == WheelButtonType.ROTARY)
        {
            int index = wheelButtonSelectorHandler.SelectorButtonsSelected[0].buttonIndex;
            bool mixedValues = false;
            var encoders = currentWheel.HIODevice.AbsoluteEncoders;
            AbsoluteEncoderMode encoderMode = encoders[index].Mode;
            foreach (var button in wheelButtonSelectorHandler.SelectorButtonsSelected)
            {
                if (encoders[button.buttonIndex].Mode != encoderMode)
                {
                    mixedValues = true;
                    break;
                }
            }
            if (mixedValues == true)
            {
                radioButtonRotaries.RadioButtonSelectWithIndex(-1);
            }
            else
            {
                var mode = encoders[index].Mode;
                // The enum value doubles as the radio index, matching how RadioButtonRotaryOn
                // parses it back.
                radioButtonRotaries.RadioButtonSelectWithIndex((byte)mode);

            }
        }
        // Paddles show the first clutch's mode, calibration panel and bite point, in line with how
        // paddle changes apply to all clutches.
        if (type == WheelButtonType.PADDLE)
        {
            var paddle = currentWheel.HIODevice.Clutches[0];
            var mode = paddle.Mode;
            radioButtonPaddles.RadioButtonSelectWithIndex((byte)mode);
            subPanelSelectorPaddleCalibration.SetPanelActive(mode);
            calibrationBarHandler.SetValue(paddle.BitePointNorm);
        }
        // A mixed selection of buttons and rocker switches is compared against the first selected
        // control's mode, looked up in its own device list.
        if (type == WheelButtonType.BUTTON || type == WheelButtonType.ROCKERSWITCH)
        {
            var sHandler = wheelButtonSelectorHandler.SelectorButtonsSelected[0];
            var buttons = currentWheel.HIODevice.Buttons;
            var switches = currentWheel.HIODevice.RockerSwitches;
            ButtonMode mode;
            if (sHandler.selectorType == WheelButtonType.BUTTON)
            {
                mode = buttons[sHandler.buttonIndex].Mode;
            }
            else
            {
                mode = switches[sHandler.buttonIndex].Mode;

            }
            bool mixedValues = false;
            foreach (var handler in wheelButtonSelectorHandler.SelectorButtonsSelected)
            {
                if (handler.selectorType == WheelButtonType.BUTTON)
                {
                    if (buttons[handler.buttonIndex].Mode != mode)
                    {
                        mixedValues = true;
                        break;
                    }
                }
                else if (handler.selectorType == WheelButtonType.ROCKERSWITCH)
                {
                    if (switches[handler.buttonIndex].Mode != mode)
                    {
                        mixedValues = true;
                        break;
                    }
                }
            }
            if (mixedValues == true)
            {
                radioButtonButtons.RadioButtonSelectWithIndex(-1);
            }
            else
            {
                radioButtonButtons.RadioButtonSelectWithIndex((byte)mode);

            }
        }
        CheckAndSelectRelevantLEDColorsInUI();
    }
    /// <summary>
    /// Highlights a swatch only when all selected controls share a color. A shared pressed color
    /// selects it in the pressed group, and a shared unpressed color selects it in both the button
    /// and rotary groups. Otherwise the groups stay cleared.
    /// </summary>
    private void CheckAndSelectRelevantLEDColorsInUI()
    {
        bool equalPressed, equalUnPressed;
        List<Color> listOfColorsPressed = new List<Color>();
        List<Color> listOfColorsUnpressed = new List<Color>();

        foreach (var handler in wheelButtonSelectorHandler.SelectorButtonsSelected)
        {

            listOfColorsPressed.Add(handler.GetColorPressed());
            listOfColorsUnpressed.Add(handler.GetColorUnpressed());
        }
        equalPressed = ColorCompareUtil.CheckColorListEqual(listOfColorsPressed);
        equalUnPressed = ColorCompareUtil.CheckColorListEqual(listOfColorsUnpressed);

        // With nothing selected, the method returns before clearing, so the pickers keep their
        // previous highlights.
        if (wheelButtonSelectorHandler.SelectorButtonsSelected.Count == 0)
        {
            return;
        }
        LEDGroupButtonsPressed.DeselectAllSelectors();
        LEDGroupButtons.DeselectAllSelectors();
        LEDGroupRotaries.DeselectAllSelectors();
        if (equalPressed == true)
        {
            var color = wheelButtonSelectorHandler.SelectorButtonsSelected[0].GetColorPressed();

            LEDGroupButtonsPressed.SelectLEDSelectorsWithColor(color);
        }

        if (equalUnPressed == true)
        {
            var color = wheelButtonSelectorHandler.SelectorButtonsSelected[0].GetColorUnpressed();

            LEDGroupButtons.SelectLEDSelectorsWithColor(color);
            LEDGroupRotaries.SelectLEDSelectorsWithColor(color);
        }




    }

    /// <summary>
    /// Sets the latched marker on every active button and rocker switch, true exactly when the
    /// device reports Toggle mode. Other selector types are left as they are.
    /// </summary>
    private void UpdateAllLatchedButtonStates()
    {
        var currentWheel = MediatorSteeringWheelMaster.GetCurrentRenroTorSteeringWheel();
        if (currentWheel == null)
        {
            return;
        }
        var buttons = currentWheel.HIODevice.Buttons;
        var switches = currentWheel.HIODevice.RockerSwitches;
        foreach (var selector in wheelButtonSelectorHandler.SelectorButtons)
        {
            if (selector.gameObject.activeSelf)
            {
                bool devicelacksMode = true;
                ButtonMode mode = ButtonMode.Push;
                if (selector.selectorType == WheelButtonType.BUTTON)
                {
                    mode = buttons[selector.buttonIndex].Mode;
                    devicelacksMode = false;
                }
                else if (selector.selectorType == WheelButtonType.ROCKERSWITCH)
                {
                    mode = switches[selector.buttonIndex].Mode;
                    devicelacksMode = false;
                }
                if (devicelacksMode == false)
                {
                    bool latched = mode == ButtonMode.Toggle;
                    selector.SetLatchedMode(latched);
                }
            }
        }
    }
    private void SetWheelButtonColor(int index, Color color, Color colorPressed)
    {
        wheelButtonSelectorHandler.SetSelectorColor(index, color, colorPressed);
    }

    private void SetWheelButtonColor(SelectorButtonHandler selector, Color color, Color colorPressed)
    {
        wheelButtonSelectorHandler.SetSelectorColor(selector, color, colorPressed);
    }

    private void SetSelectedWheelButtonsColor(Color color, Color colorPressed)
    {
        wheelButtonSelectorHandler.SetSelectorColorOnSelectedIndexes(color, colorPressed);
    }

    private void SetColorsOnWheelButtons(List<Color> colors, List<Color> colorsPressed)
    {
        wheelButtonSelectorHandler.SetAllSelectorColorWithColorList(colors, colorsPressed);
    }

    private void SetColorOnAllWheelButtons(Color color, Color colorPressed)
    {
        wheelButtonSelectorHandler.SetAllSelectorsToOneColor(color, colorPressed);
    }

    /// <summary>
    /// Deselects every selector; the second flag is passed on to the handler as is.
    /// </summary>
    public void OnDeselectButton()
    {
        wheelButtonSelectorHandler.SetAllSelectorsToState(false, true);
    }
    /// <summary>
    /// Sets the paddle panel state and radio preset, then enables paddle selector N only while
    /// clutch N reports CONNECTED.
    /// </summary>
    public void CheckClutchAvailability()
    {
        var currentWheel = MediatorSteeringWheelMaster.GetCurrentRenroTorSteeringWheel();
        if (currentWheel == null)
        {
            return;
        }
        var clutches = currentWheel.HIODevice.Clutches;

        UpdateClutchPaddleUIState(clutches);
        for (int clutchNr = 0; clutchNr < clutches.Count; clutchNr++)
        {
            var clutch = clutches[clutchNr];
            SetClutchAvailability(clutch.ConnectionState == ANALOG_CONNECTION.CONNECTED, clutchNr);
        }

    }

    public void SetClutchAvailability(bool availability, int index)
    {
        {
            wheelButtonSelectorInstantiator.GetCurrentWheelButtonSelector().SetSelectorOfTypeActive(WheelButtonType.PADDLE, availability, index);
        }
    }

    /// <summary>
    /// Paddle 0 is treated as left and paddle 1 as right, so at least two clutches must exist. The
    /// connected pair maps to None, Left, Right or Both, and that value picks the visible
    /// calibration objects.
    /// </summary>
    void UpdateClutchPaddleUIState(List<HIO_PaddleClutch> clutchPaddles)
    {
        bool left = false, right = false;
        SteeringWheelClutchSetupVariations state = SteeringWheelClutchSetupVariations.None;

        if (clutchPaddles[0].ConnectionState == ANALOG_CONNECTION.CONNECTED)
        {
            left = true;

        }
        if (clutchPaddles[1].ConnectionState == ANALOG_CONNECTION.CONNECTED)
        {
            right = true;
        }


        if (right && left)
        {
            state = SteeringWheelClutchSetupVariations.Both;
        }
        else if (right)
        {
            state = SteeringWheelClutchSetupVariations.Right;
        }
        else if (left)
        {
            state = SteeringWheelClutchSetupVariations.Left;
        }

        // Without both paddles, a Continuously mode is shown as radio index 1 instead. With both,
        // the radio shows paddle 0's mode. The false argument is passed through to the radio group
        // in both calls.
        if (state != SteeringWheelClutchSetupVariations.Both)
        {
            if (clutchPaddles[0].Mode == PaddleMode.Continuously)
            {
                radioButtonPaddles.RadioButtonSelectWithIndex(1,false);
            }
        }
        else
        {
            radioButtonPaddles.RadioButtonSelectWithIndex((byte)clutchPaddles[0].Mode, false);
        }
        paddleCalibrationGameObjectStates.SetActiveWithIdentifier(state);
    }
    /// <summary>
    /// Switches every selector's preview between pressed and unpressed colors, updates the
    /// localized label and stores the mode for SwapColorMode.
    /// </summary>
    private void SelectColorMode(SteeringWheelColorMode mode)
    {
        CheckColorPressedStateOnSelectorHandler(mode);
        switch (mode)
        {
            case SteeringWheelColorMode.Unpressed:
                buttonColorModeText.text = colorModeUnpressedString.GetLocalizedString();
                break;
            case SteeringWheelColorMode.Pressed:
                buttonColorModeText.text = colorModePressedString.GetLocalizedString();
                break;
        }

        currentColorMode = mode;
    }

    private void CheckColorPressedStateOnSelectorHandler(SteeringWheelColorMode mode)
    {
        if (mode == SteeringWheelColorMode.Pressed)
        {
            wheelButtonSelectorHandler.SetShowPressedOnAll(true);
        }
        else
        {
            wheelButtonSelectorHandler.SetShowPressedOnAll(false);
        }
    }

    public void SwapColorMode()
    {

        if (currentColorMode == SteeringWheelColorMode.Unpressed)
        {
            SelectColorMode(SteeringWheelColorMode.Pressed);
        }
        else
        {
            SelectColorMode(SteeringWheelColorMode.Unpressed);
        }
    }

    /// <summary>
    /// Shows a numbered list dialog with the localized title and text and the configured info
    /// entries. It has an "Ok" confirm label and no confirm callback.
    /// </summary>
    private void SpawnInGameAdjustmentsDialog()
    {
        DialogBoxHandler.SpawnNumberedListConfirmationDialog(inGameAdjustmentsDialogTitle.GetLocalizedString(), inGameAdjustmentsDialogInfoList,
            inGameAdjustmentsDialogText.GetLocalizedString(), "", true, "Ok", null);
    }

}
