/*
 * Links the handbrake calibration sub-panel to the current handbrake device. Device events from
 * MediatorHandbrakeMaster flow in as live input and property changes and are fanned out to one
 * HandbrakeCalibrationDataHandler per pedal pin. UI actions flow back out as analog-service
 * commands, and each command sequence ends with a settings save. Calibration is a two-click cycle:
 * the first click enters calibration mode, and a second click either completes it (writing padded
 * min/max and a button threshold) or cancels it. On devices that report a calibration-in-progress
 * feature, each step first waits for the device to acknowledge a queued command. The
 * _isCalibrating and _pedalBeingCalibrated fields are shared across these paths and decide which
 * handlers receive real input.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Handlers.Handbrake;
using Mediators.Pedals;
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.Services.Analog;
using Race_Hub_Scripts.MelteNo.DataObjects;
using Race_Hub_Scripts.MelteNo.DataObjects.Pedals;
using Race_Hub_Scripts.MelteNo.Devices.Handbrake;
using Race_Hub_Scripts.MelteNo.Devices.Pedals;
using Race_Hub_Scripts.MelteNo.XML;
using ServicesAndManagers;
using UnityEngine;
using UnityEngine.Localization;
using ProfileManagement;


namespace Mediators.Handbrake
{
    [System.Serializable]
    public class MediatorHandbrakeCalibration : SubPanelMediatorBase
    {
        /// <summary>
        /// The list position of each entry must equal the integer value of its PedalPin key,
        /// because several methods index this list, the device's AnalogPins array and the incoming
        /// input holders by that same integer.
        /// </summary>
        [SerializeField] private List<SerializableKeyValuePair<PedalPin, HandbrakeCalibrationDataHandler>> listCalibrationHandlers;
        [SerializeField] private List<SerializableKeyValuePair<PedalBrakeVariant, CalibrationValuesContainer>> BrakeVariantCalibrationValuesPairs;
        [SerializeField] private List<SerializableKeyValuePair<PedalThrottleVariant, CalibrationValuesContainer>> ThrottleVariantCalibrationValuesPairs;
        [SerializeField] private List<SerializableKeyValuePair<PedalClutchVariant, CalibrationValuesContainer>> ClutchVariantCalibrationValuesPairs;
        /// <summary>
        /// Appended directly after the numeric deadzone value to build slider text, e.g. 12
        /// followed by this suffix.
        /// </summary>
        [SerializeField] private string calibrationBarValueEndString;
        [SerializeField] private HandbrakeButtonDataHandler buttonDataHandler;

        [SerializeField] private LocalizedString stringCalibration;
        [SerializeField] private LocalizedString stringComplete;
        [SerializeField] private LocalizedString stringCancel;


        [SerializeField] private List<CanvasGroup> calibrationCanvasGroups;
        [SerializeField] private List<CanvasGroup> calibrationButtonCanvasGroups;

        [SerializeField] private RadioButtonGroup radioInputModes;
        [SerializeField] private GameObject analogInputObjects;
        [SerializeField] private GameObject buttonInputObjects;

        [SerializeField] private ToggleButtonHandler toggleHandbrakeInput;

        /// <summary>
        /// An input holder left at its defaults, fed to handlers whose pin is not being calibrated
        /// so their bars show no movement.
        /// </summary>
        private readonly HandbrakeInputHolder _pedalInputHolderZero = new HandbrakeInputHolder();
        /// <summary>
        /// Only meaningful while _isCalibrating is true; it selects the one pin that keeps
        /// receiving real input.
        /// </summary>
        private PedalPin _pedalBeingCalibrated = PedalPin.Throttle;
        private bool _isCalibrating;
        /// <summary>
        /// Snapshot of calibration and deadzone data keyed by pin; only the throttle entry is
        /// written in this class.
        /// </summary>
        private Dictionary<PedalPin, ReadOnlyAnalogPin> _analogPinsDict = new Dictionary<PedalPin, ReadOnlyAnalogPin>();


        /// <summary>
        /// Mode changes are subscribed here for the panel's whole lifetime, while live input is
        /// subscribed only between panel enable and disable.
        /// </summary>
        public override void Init()
        {
            MediatorHandbrakeMaster.AddPanelEnableAction(OnPanelEnable);
            MediatorHandbrakeMaster.AddPanelDisableAction(OnPanelDisable);

            MediatorHandbrakeMaster.AddNewHandbrakeAction(OnNewHandbrake);
            MediatorHandbrakeMaster.AddDevicePropertyChangedAction(OnDevicePropertyChanged);

            toggleHandbrakeInput.AddToToggleButtonDelegate(OnToggleHandbrakeInput);
            InitAndSubscribeToCalibrationDataHandlers();
        }

        /// <summary>
        /// Each handler is bound to its pin and wired to this class's deadzone and calibration
        /// callbacks; null entries in the serialized list are skipped. If a handbrake is already
        /// present, its analog pins are pushed into the handlers straight away.
        /// </summary>
        private void InitAndSubscribeToCalibrationDataHandlers()
        {
            foreach (var calibrationHandler in listCalibrationHandlers)
            {
                var calibrationDataHandlerTemp = calibrationHandler.Value;
                if (calibrationDataHandlerTemp == null)
                {
                    continue;
                }

                var pin = calibrationHandler.Key;
                calibrationDataHandlerTemp.Init(pin);
                calibrationDataHandlerTemp.AddOnDeadzoneChangedAction(SetDeadzoneDataInBackend);
                calibrationDataHandlerTemp.AddOnDeadzoneDragEndAction(OnDeadzoneSliderDragEnd);
                calibrationDataHandlerTemp.AddCalibrationButtonOnClickAction(OnCalibrationButtonClick);
                calibrationDataHandlerTemp.AddCancelButtonOnClickAction(OnCancelCalibrationButtonClick);
            }

            if (MediatorHandbrakeMaster.CurrentHandbrake != null)
            {
                OnNewHandbrake();
            }

            radioInputModes.AddRadioButtonOnAction(OnRadioAnalogButtonToggle);
        }



        /// <summary>
        /// Live input and connection/clutch events are only needed while the panel is visible, so
        /// they are attached here and detached in OnPanelDisable.
        /// </summary>
        public void OnPanelEnable()
        {
            MediatorHandbrakeMaster.AddInputHolderChangedAction(OnNewPedalInputEvent);
            MediatorHandbrakeMaster.AddDevicePropertyChangedAction(OnNewDeviceArgsEvent);
        }

        public void OnPanelDisable()
        {
            MediatorHandbrakeMaster.RemoveInputHolderChangedAction(OnNewPedalInputEvent);
            MediatorHandbrakeMaster.RemoveDevicePropertyChangedAction(OnNewDeviceArgsEvent);
        }

        public override void OnSubPanelEnable()
        {
        }

        /// <summary>
        /// On leaving the sub-panel, the deadzone sliders are reloaded from the device values, so a
        /// slider position that was never written to the device does not persist in the UI.
        /// </summary>
        public override void OnSubPanelDisable()
        {
            if (!MediatorHandbrakeMaster.HandbrakeFound)
            {
                return;
            }
            ResetOnDisable();
        }

        /// <summary>
        /// The radio index is cast directly to HandbrakeInputModes, so the button order must match
        /// the enum order. Nothing is sent when the chosen mode already equals the device mode;
        /// otherwise the mode is sent, settings are saved, the matching input objects are shown,
        /// and any calibration in progress is cancelled.
        /// </summary>
        private void OnRadioAnalogButtonToggle(int index)
        {
            HandbrakeInputModes mode = (HandbrakeInputModes)index;
            RenroTorHandbrake handbrake = MediatorHandbrakeMaster.CurrentHandbrake;
            if (mode == handbrake.InputMode)
            {
                return;
            }

            handbrake.HandbrakeGeneralFunctions.SetHandbrakeInputModeWithAction(mode);

            HandleHandbrakeModeChanged(mode);
            OnCancelCalibrationButtonClick(PedalPin.Throttle);
        }

        /// <summary>
        /// Stores the toggle state in the current LED profile under the handbrake-input key and
        /// writes the profile back.
        /// </summary>
        private void OnToggleHandbrakeInput(bool state)
        {
            var currentProfile = ProfileManagement.ProfileManagerHandler.LED.GetCurrentProfile();
            var toggleState = state;
            currentProfile.AddOrUpdateBoolKey(handbrakeLEDStates.HANDBRAKEINPUT, toggleState);

            ProfileManagerHandler.LED.UpdateOrAddProfile(currentProfile);
        }

        /// <summary>
        /// Used when the device reports the mode change, so the radio selection is moved to match
        /// before the same save and visibility update as a user change.
        /// </summary>
        private void HandleHandbrakeModePropertyChanged(HandbrakeInputModes mode)
        {
            radioInputModes.RadioButtonSelectWithIndex((int)mode);
            HandleHandbrakeModeChanged(mode);
        }

        /// <summary>
        /// The save is requested after a queued dummy command, so the mode command sent just before
        /// is processed first.
        /// </summary>
        private void HandleHandbrakeModeChanged(HandbrakeInputModes mode)
        {
            MediatorHandbrakeMaster.SaveSettingsToCurrentHandbrakeAfterDummyCommand();
            UpdateInputModeObjects(mode);
        }

        /// <summary>
        /// Exactly one of the two object groups is active for the Analog and Button modes; any
        /// other mode hides both.
        /// </summary>
        private void UpdateInputModeObjects(HandbrakeInputModes mode)
        {
            analogInputObjects.SetActive(mode == HandbrakeInputModes.Analog);
            buttonInputObjects.SetActive(mode == HandbrakeInputModes.Button);
        }

        /// <summary>
        /// The LED toggle defaults to on when the profile has no stored value. The remaining UI
        /// reset needs a connected handbrake, so it is skipped when none is found.
        /// </summary>
        public override void GetSavedSettings()
        {
            ResetCalibrationHandlers();
            listCalibrationHandlers.First(x => x.Key == PedalPin.Throttle).Value.SetMaxCalibrationSubTitleText(true);
            
            bool toggleLedState = ProfileManagerHandler.LED.GetCurrentProfile().GetBoolKey(handbrakeLEDStates.HANDBRAKEINPUT, defaultValue: true);
            toggleHandbrakeInput.SetButtonState(toggleLedState, true);
            if (!MediatorHandbrakeMaster.HandbrakeFound)
            {
                return;
            }

            ResetUiState();
        }

        private void OnNewHandbrake()
        {
            ResetCalibrationHandlers();
        }

        /// <summary>
        /// Only Mode events are handled. If the radio already shows the reported mode, nothing
        /// happens, which avoids re-saving a change that came from this panel.
        /// </summary>
        private void OnDevicePropertyChanged(DevicePropertyEventArgs args)
        {
            if (args.property != DevicePropertyEventType.Mode)
            {
                return;
            }

            int index = radioInputModes.GetCurrentIndex();
            HandbrakeInputModes propertyMode = (HandbrakeInputModes)args.value;
            if (index == (int)propertyMode)
            {
                return;
            }

            HandleHandbrakeModePropertyChanged(propertyMode);
        }
        /// <summary>
        /// Each handler receives the device analog pin at the index of its PedalPin key; null
        /// handlers are passed over by the null-conditional call.
        /// </summary>
        private void ResetCalibrationHandlers()
        {
            RenroTorHandbrake handbrake = MediatorHandbrakeMaster.CurrentHandbrake;
            foreach (var calibrationHandler in listCalibrationHandlers)
            {
                calibrationHandler.Value?.SetHandbrakeCalibrationValues(handbrake.analogSettings.AnalogPins[(int)calibrationHandler.Key]);
            }
        }

        /// <summary>
        /// Cancelling calibration for Throttle resets every handler, because
        /// UnSetCalibrationModeInUi loops over all of them regardless of the pin passed in.
        /// </summary>
        private void ResetUiState()
        {
            SetAllDeadzonesInUI();
            OnCancelCalibrationButtonClick(PedalPin.Throttle);
            CopyCurrentHandbrakeAnalogPins();
            SetToggleCalibrationModeState();
            SetInputModeState();
        }

        private void ResetOnDisable()
        {
            SetAllDeadzonesInUI();
            CopyCurrentHandbrakeAnalogPins();
        }

        /// <summary>
        /// Only the throttle pin is copied, through GetCalibrationsAndDeadzone, into the snapshot
        /// dictionary.
        /// </summary>
        private void CopyCurrentHandbrakeAnalogPins()
        {
            AnalogPin[] pins = MediatorHandbrakeMaster.CurrentHandbrake.analogSettings.AnalogPins;
            _analogPinsDict[PedalPin.Throttle] = pins[(int)PedalPin.Throttle].GetCalibrationsAndDeadzone();
        }

        private void SetUiClutchState(bool state)
        {
            listCalibrationHandlers.First(x => x.Key == PedalPin.Clutch).Value.SetCalibrationBarGameObjectActive(state);
        }

        /// <summary>
        /// The final drag value is applied first. A save is then issued only if some value during
        /// this drag differed from the device, so one drag causes at most one save and the flag is
        /// cleared for the next drag.
        /// </summary>
        private void OnDeadzoneSliderDragEnd(PedalCalibration type, PedalPin pedalPin, ushort value)
        {
            SetDeadzoneDataInBackend(type, pedalPin, value);

            if (!deadzoneValueChangedDuringDrag)
            {
                return;
            }

            deadzoneValueChangedDuringDrag = false;

            MediatorHandbrakeMaster.SaveSettingsToCurrentHandbrakeAfterDummyCommand();
        }

        /// <summary>
        /// Set by SetDeadzoneDataInBackend whenever a deadzone command is actually sent, and
        /// consumed by OnDeadzoneSliderDragEnd.
        /// </summary>
        private bool deadzoneValueChangedDuringDrag = false;

        /// <summary>
        /// Called on every slider change as well as at drag end. Non-deadzone calibration types and
        /// a missing handbrake are ignored. Values above 45 are clamped and the slider is moved
        /// back, e.g. 60 becomes 45 and the UI shows 45. A command is sent only when the value
        /// differs from the device's current percent.
        /// </summary>
        public void SetDeadzoneDataInBackend(PedalCalibration type, PedalPin pedalPin, ushort value)
        {
            RenroTorHandbrake handbrake = MediatorHandbrakeMaster.CurrentHandbrake;
            if (handbrake == null)
            {
                return;
            }

            if (type != PedalCalibration.InnerDeadzone && type != PedalCalibration.OuterDeadzone)
            {
                return;
            }

            bool isTooHigh = CheckIfDeadzoneValueTooHigh(value);
            if (isTooHigh)
            {
                value = 45;
            }

            if (isTooHigh)
            {
                SetDeadzoneValueInUi(pedalPin, value, type);
            }

            switch (type)
            {
                case PedalCalibration.InnerDeadzone:
                    if (handbrake.analogSettings.AnalogPins[(int)pedalPin].DeadzoneMinPercent != value)
                    {
                        deadzoneValueChangedDuringDrag = true;
                        handbrake.analogService.SetDeadzoneMin((int)pedalPin, value);
                    }
                    break;
                case PedalCalibration.OuterDeadzone:
                    if (handbrake.analogSettings.AnalogPins[(int)pedalPin].DeadzoneMaxPercent != value)
                    {
                        deadzoneValueChangedDuringDrag = true;
                        handbrake.analogService.SetDeadzoneMax((int)pedalPin, value);
                    }
                    break;
                default:
                    break;
            }

            // Indexes the handler list by the pin's integer value, relying on the list order
            // matching PedalPin.
            SetDeadzoneTextOnHandbrakeCalibrationDataHandler(listCalibrationHandlers[(int)pedalPin].Value, value, type);
        }
        /// <summary>
        /// 45 itself passes; only 46 and above count as too high.
        /// </summary>
        private bool CheckIfDeadzoneValueTooHigh(ushort value)
        {
            return value > 45;
        }

        /// <summary>
        /// Holders are matched to handlers by index, and the loop stops once the holders outnumber
        /// the handlers. While calibrating, every pin except the one being calibrated gets the zero
        /// holder. The button handler is given each holder that is not muted, so the last such
        /// holder in the array is the one it keeps.
        /// </summary>
        private void OnNewPedalInputEvent(HandbrakeInputHolder[] inputHolders)
        {
            for (int i = 0; i < inputHolders.Length; i++)
            {
                HandbrakeInputHolder inputHolder = inputHolders[i];
                if (listCalibrationHandlers.Count <= i)
                {
                    return;
                }

                if (_isCalibrating && i != (int)_pedalBeingCalibrated)
                {
                    listCalibrationHandlers[i].Value.SetInputData(_pedalInputHolderZero);
                }
                else
                {
                    listCalibrationHandlers[i].Value.SetInputData(inputHolder);
                    buttonDataHandler.SetInputData(inputHolder);
                }

                listCalibrationHandlers[i].Value.CheckPedalMapWarning(i);
            }
        }

        /// <summary>
        /// A connection change rebuilds the whole UI state from the device, while a clutch
        /// connection event only shows or hides the clutch calibration bar using the boolean
        /// carried in the event value.
        /// </summary>
        private void OnNewDeviceArgsEvent(DevicePropertyEventArgs args)
        {
            switch (args.property)
            {
                case DevicePropertyEventType.ConnectedStatusChanged:
                    ResetUiState();
                    break;
                case DevicePropertyEventType.ClutchConnection:
                    SetUiClutchState((bool)args.value);
                    break;
            }
        }

        private void SetDeadzoneValueInUi(PedalPin pedalPin, ushort value, PedalCalibration type)
        {
            listCalibrationHandlers.First(x => x.Key == pedalPin).Value.SetDeadzoneInUI(type, value);
        }

        /// <summary>
        /// Handler i reads device pin i, so both the slider positions and the text come from the
        /// device's stored min and max deadzone percents.
        /// </summary>
        public void SetAllDeadzonesInUI()
        {
            for (int i = 0; i < listCalibrationHandlers.Count; i++)
            {
                var handler = listCalibrationHandlers[i].Value;
                if (handler == null)
                {
                    continue;
                }

                AnalogPin pin = MediatorHandbrakeMaster.CurrentHandbrake.analogSettings.AnalogPins[i];
                handler.SetDeadzoneInUI(PedalCalibration.InnerDeadzone, (ushort)pin.DeadzoneMinPercent);
                handler.SetDeadzoneInUI(PedalCalibration.OuterDeadzone, (ushort)pin.DeadzoneMaxPercent);
                SetDeadzoneTextOnHandbrakeCalibrationDataHandler(handler, pin.DeadzoneMinPercent, PedalCalibration.InnerDeadzone);
                SetDeadzoneTextOnHandbrakeCalibrationDataHandler(handler, pin.DeadzoneMaxPercent, PedalCalibration.OuterDeadzone);
            }
        }

        /// <summary>
        /// The boolean tells the handler whether the text belongs to the outer deadzone slider
        /// rather than the inner one.
        /// </summary>
        private void SetDeadzoneTextOnHandbrakeCalibrationDataHandler(HandbrakeCalibrationDataHandler HandbrakeCalibrationDataHandler, int deadzone, PedalCalibration type)
        {
            HandbrakeCalibrationDataHandler.SetDeadzoneSliderText(deadzone + calibrationBarValueEndString, type == PedalCalibration.OuterDeadzone);
        }

        /// <summary>
        /// The same button both starts and completes calibration. Devices with the
        /// calibration-in-progress feature are routed through a coroutine that first talks to the
        /// device. Other devices switch the UI on the first click and complete on the second click.
        /// </summary>
        private void OnCalibrationButtonClick(PedalPin pin)
        {
            if (MediatorHandbrakeMaster.CurrentHandbrake.SupportedFeatures[PedalFeatureType.CalibrationInProgressState])
            {
                CoroutineHandler.StartCoroutineExternalWithAction(CO_SetCalibrationMode(pin), null, null);
                return;
            }

            if (!_isCalibrating)
            {
                SetCalibrationModeInUi(pin);
                return;
            }

            CoroutineHandler.StartCoroutineExternalWithAction(CO_HandleCompletedCalibration(pin), null, null);
        }

        /// <summary>
        /// When starting, the device must confirm that calibration is in progress; otherwise an
        /// error is reported and the UI stays unchanged. After confirmation a 0.05 second wait runs
        /// before the UI enters calibration mode.
        /// </summary>
        private IEnumerator CO_SetCalibrationMode(PedalPin pin)
        {
            RenroTorHandbrake handbrake = MediatorHandbrakeMaster.CurrentHandbrake;
            if (!_isCalibrating)
            {
                yield return CO_SetCalibrationInProgressStateOnPedal(true);
                if (handbrake == null)
                {
                    yield break;
                }

                if (!handbrake.CalibrationInProgress)
                {
                    ErrorInformer.AddErrorMessage("Failed to set handbrake calibration in progress");
                    yield break;
                }

                yield return new WaitForSeconds(0.05f);
                SetCalibrationModeInUi(pin);
            }
            else
            {
                yield return CO_HandleCompletedCalibration(pin);
            }
        }

        /// <summary>
        /// The state command, an analog read and a dummy command are queued in that order. The
        /// dummy's callback raises the flag, and the loop treats that as the point where the
        /// earlier commands have been handled. The loop polls once per frame and also ends if the
        /// handbrake disconnects.
        /// </summary>
        private IEnumerator CO_SetCalibrationInProgressStateOnPedal(bool state)
        {
            RenroTorHandbrake handbrake = MediatorHandbrakeMaster.CurrentHandbrake;
            bool calibrationInProgressSet = false;
            handbrake.analogService.SetPedalCalibrationInProgressWithAction(state);
            handbrake.analogService.GetAnalogInputsWithAction();
            handbrake.analogService.AddDummyCommandToQueue(() => calibrationInProgressSet = true);

            var waitForEndOfFrame = new WaitForEndOfFrame();
            while (!calibrationInProgressSet && handbrake != null && handbrake.connected)
            {
                yield return waitForEndOfFrame;
            }
        }

        /// <summary>
        /// The flags are set before the UI changes so that input events arriving meanwhile are
        /// already routed to the calibrated pin only. The calibrated handler gets range info, the
        /// extended-values flag and the live input holder. Its Complete button starts
        /// non-interactable, a second button reads Cancel, and its deadzone sliders are hidden. All
        /// other handlers get the opposite canvas-group state and zeroed input.
        /// </summary>
        private void SetCalibrationModeInUi(PedalPin pin)
        {
            _isCalibrating = true;
            _pedalBeingCalibrated = pin;

            RenroTorHandbrake handbrake = MediatorHandbrakeMaster.CurrentHandbrake;
            foreach (var calibrationHandler in listCalibrationHandlers)
            {
                var handlerTemp = calibrationHandler.Value;
                if (calibrationHandler.Key == pin)
                {
                    handlerTemp.EnterCalibrationMode(GetPedalCalibrationRangeInfo(pin, handbrake),
                        handbrake.SupportedFeatures[PedalFeatureType.AnalogValuesExtended],
                        handbrake.GetHandbrakeInputHolder(calibrationHandler.Key));

                    handlerTemp.SetCanvasGroupState(false);
                    handlerTemp.SetButtonActive(true, true);
                    handlerTemp.SetButtonInteractable(false);
                    handlerTemp.SetButtonText(stringComplete.GetLocalizedString());
                    handlerTemp.SetButtonText(stringCancel.GetLocalizedString(), true);
                    handlerTemp.SetDeadzoneSliderActive(false);
                    handlerTemp.SetDeadzoneSliderActive(false, true);
                    handlerTemp.SetCalibrationInputSliderActive(true);
                    handlerTemp.SetInputTextActive(false);
                    handlerTemp.SetCurrentMaxValueTextActive(true);
                    handlerTemp.SetCalibrationInputSliderTextActive(true);
                    handlerTemp.SetDimnessMaxCalibrationSubTitleText(true);
                }
                else
                {
                    handlerTemp.SetCanvasGroupState(true);
                    handlerTemp.SetButtonText(stringCalibration.GetLocalizedString());
                    handlerTemp.SetInputData(_pedalInputHolderZero);
                }
            }
        }

        /// <summary>
        /// The raw min and max captured by the handler are narrowed by the padding, e.g. with the
        /// default padding of 65, a min of 500 and a max of 4000 become 565 and 3935. The button
        /// threshold is the padded min plus 10% of the padded range, giving 565 + 337 = 902 here
        /// (337 is 3370 × 0.1). The device is told that calibration is no longer in progress before
        /// the UI is reset, and the save comes last.
        /// </summary>
        private IEnumerator CO_HandleCompletedCalibration(PedalPin pin)
        {
            RenroTorHandbrake handbrake = MediatorHandbrakeMaster.CurrentHandbrake;
            if (handbrake == null)
            {
                yield break;
            }

            var handbrakeHandler = listCalibrationHandlers.First(x => x.Key == pin).Value;

            PedalCalibrationRangeInfo rangeInfo = GetPedalCalibrationRangeInfo(pin, handbrake);
            ushort min = (ushort)(handbrakeHandler.GetFirmwareData(PedalCalibration.MinCalibration) + rangeInfo.CalibrationPaddingMinVal);
            ushort max = (ushort)(handbrakeHandler.GetFirmwareData(PedalCalibration.MaxCalibration) - rangeInfo.CalibrationPaddingMaxVal);

            handbrake.analogService.SetCalibrationMin((int)pin, min);
            handbrake.analogService.SetCalibrationMax((int)pin, max);

            ushort buttonRatio = System.Convert.ToUInt16(((max - min)) * 0.1f);
            handbrake.HandbrakeGeneralFunctions.SetHandbrakeButtonThresholdWithAction((ushort)(min + buttonRatio));

            handbrakeHandler.SetMaxCalibrationSubTitleText(false);
            handbrakeHandler.SetDeadzoneSliderActive(true);
            handbrakeHandler.SetDeadzoneSliderActive(true, true);

            yield return CO_SetCalibrationInProgressStateOnPedal(false);
            UnSetCalibrationModeInUi(pin);

            MediatorHandbrakeMaster.SaveSettingsToCurrentHandbrakeAfterDummyCommand();
        }

        /// <summary>
        /// Devices with the calibration-in-progress feature must acknowledge the end of calibration
        /// before the UI is reset; other devices reset immediately.
        /// </summary>
        private void OnCancelCalibrationButtonClick(PedalPin pin)
        {
            if (MediatorHandbrakeMaster.CurrentHandbrake.SupportedFeatures[PedalFeatureType.CalibrationInProgressState])
            {
                CoroutineHandler.StartCoroutineExternalWithAction(CO_UnSetCalibrationMode(pin), null, null);
                return;
            }

            UnSetCalibrationModeInUi(pin);
        }

        /// <summary>
        /// Waits frame by frame until the dummy command's callback runs. If the device still
        /// reports calibration in progress, an error is shown and the UI stays in calibration mode.
        /// </summary>
        private IEnumerator CO_UnSetCalibrationMode(PedalPin pin)
        {
            RenroTorHandbrake handbrake = MediatorHandbrakeMaster.CurrentHandbrake;
            bool calibrationInProgressSet = false;
            handbrake.analogService.SetPedalCalibrationInProgressWithAction(false);
            handbrake.analogService.AddDummyCommandToQueue(() => calibrationInProgressSet = true);

            while (!calibrationInProgressSet)
            {
                yield return new WaitForEndOfFrame();
            }

            if (handbrake.CalibrationInProgress)
            {
                ErrorInformer.AddErrorMessage("Failed to set pedals calibration in progress");
                yield break;
            }

            UnSetCalibrationModeInUi(pin);
        }

        /// <summary>
        /// Applies to every handler, not just the given pin: calibration views are stopped, the
        /// main button is re-enabled with the Calibration label, the secondary button is hidden,
        /// and the normal input text is restored.
        /// </summary>
        private void UnSetCalibrationModeInUi(PedalPin pin)
        {
            _isCalibrating = false;

            foreach (var calibrationHandler in listCalibrationHandlers)
            {
                var handlerTemp = calibrationHandler.Value;
                handlerTemp.StopCalibrationMode();

                handlerTemp.SetCanvasGroupState(false);
                handlerTemp.SetButtonInteractable(true);
                handlerTemp.SetButtonText(stringCalibration.GetLocalizedString());
                handlerTemp.SetButtonText(stringCancel.GetLocalizedString(), true);
                handlerTemp.SetButtonActive(false, true);

                handlerTemp.SetCalibrationInputSliderActive(false);
                handlerTemp.SetInputTextActive(true);
                handlerTemp.SetCurrentMaxValueTextActive(false);
                handlerTemp.SetCalibrationInputSliderTextActive(false);
                handlerTemp.SetTitleMessageActive(false);
                handlerTemp.SetDimnessMaxCalibrationSubTitleText(false);
            }
        }

        /// <summary>
        /// The range always comes from the first brake-variant entry, whatever the pin. If that
        /// list is empty or null, an error naming the pin is reported and the defaults are
        /// returned.
        /// </summary>
        public PedalCalibrationRangeInfo GetPedalCalibrationRangeInfo(PedalPin pin, RenroTorHandbrake handbrake)
        {

            CalibrationValuesContainer calValueContainer = BrakeVariantCalibrationValuesPairs?.FirstOrDefault()?.Value;

            if (calValueContainer == null)
            {
                ErrorInformer.AddErrorMessage($"Handbrake variant {pin} not found in cal data. Using default data.");
                return DefaultPedalRangeInfo();
            }

            return new PedalCalibrationRangeInfo(calValueContainer);
        }

        /// <summary>
        /// Defaults used when no calibration container is configured; the 65 paddings are the
        /// amounts added to the raw min and subtracted from the raw max on completion.
        /// </summary>
        private PedalCalibrationRangeInfo DefaultPedalRangeInfo()
        {
            return new PedalCalibrationRangeInfo
            {
                CalibrationRangeMax = 1f,
                CalibrationRangeMin = 0f,
                CalibrationRangeNeeded = 100f,
                CalibrationPaddingMaxVal = 65,
                CalibrationPaddingMinVal = 65
            };
        }

        /// <summary>
        /// A true state selects Automatic calibration and false selects Manual. The mode is sent,
        /// settings are saved, and the calibration controls are locked or unlocked to match.
        /// </summary>
        private void OnToggleCalibrationMode(bool state)
        {
            PedalCalibrationModeType mode = state ? PedalCalibrationModeType.Automatic : PedalCalibrationModeType.Manual;
            MediatorHandbrakeMaster.CurrentHandbrake.analogService.SetPedalCalibrationModeWithAction(mode);
            MediatorHandbrakeMaster.SaveSettingsToCurrentHandbrake();

            UpdateCalibrationInteractable(state);
        }

        private void SetToggleCalibrationModeState()
        {
            RenroTorHandbrake handbrake = MediatorHandbrakeMaster.CurrentHandbrake;
            bool calibrationModeToggle = FeatureManagementService.GetSetting(RaceHubFeatureType.PedalAutocalibrationMode);
            if (!handbrake.SupportedFeatures[PedalFeatureType.CalibrationModeAutomatic])
            {
                return;
            }
        }

        /// <summary>
        /// The visible input objects are updated first, then the radio selection is set with the
        /// extra false argument so that it matches the device's current mode.
        /// </summary>
        private void SetInputModeState()
        {
            UpdateInputModeObjects(MediatorHandbrakeMaster.CurrentHandbrake.InputMode);
            radioInputModes.RadioButtonSelectWithIndex((int)MediatorHandbrakeMaster.CurrentHandbrake.InputMode, false);
        }

        /// <summary>
        /// In automatic mode (true), every calibration button group is dimmed to 0.2 alpha and
        /// stops receiving clicks, and all deadzone sliders are zeroed and hidden. In manual mode
        /// (false), the buttons are restored to full alpha and the sliders are refilled from the
        /// device pins, with a running index pairing handler i with pin i.
        /// </summary>
        private void UpdateCalibrationInteractable(bool toggleState)
        {
            int index = 0;
            foreach (var button in calibrationButtonCanvasGroups)
            {
                if (toggleState == false)
                    button.alpha = 1;
                else
                    button.alpha = 0.2f;

                button.interactable = !toggleState;
                button.blocksRaycasts = !toggleState;
            }

            foreach (var handler in listCalibrationHandlers)
            {
                if (toggleState == false)
                {
                    AnalogPin pin = MediatorHandbrakeMaster.CurrentHandbrake.analogSettings.AnalogPins[index];
                    handler.Value.SetDeadzoneInUI(PedalCalibration.InnerDeadzone, (ushort)pin.DeadzoneMinPercent);
                    handler.Value.SetDeadzoneInUI(PedalCalibration.OuterDeadzone, (ushort)pin.DeadzoneMaxPercent);
                    handler.Value.SetDeadzoneSliderActive(true);
                    handler.Value.SetDeadzoneSliderActive(true, true);
                }
                else
                {
                    handler.Value.SetDeadzoneInUI(PedalCalibration.InnerDeadzone, 0);
                    handler.Value.SetDeadzoneInUI(PedalCalibration.OuterDeadzone, 0);
                    handler.Value.SetDeadzoneSliderActive(false);
                    handler.Value.SetDeadzoneSliderActive(false, true);
                }

                index++;
            }
        }
    }
}
