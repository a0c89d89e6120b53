/*
 * Keeps the pedal calibration sub-panel in step with the current pedal. It shows live input,
 * deadzone sliders and calibration limits for each pedal pin, and sends deadzone,
 * calibration-limit and mode changes to the pedal's analog service. MediatorPedalsMaster supplies
 * the current pedal and raises panel, new-pedal, input and device-property events, which this
 * class turns into calls on one PedalCalibrationDataHandler per pin. Manual calibration is a
 * two-step flow: enter, then complete or cancel; on pedals with an in-progress state, each step
 * first waits for the device to confirm through a queued dummy command. ResetUiState is the shared
 * rebuild path, and a toggle switches between manual and automatic calibration, which dims buttons
 * and hides deadzone sliders.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DebugScripts;
using Mediators.Handlers.Pedals;
using MyBox;
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.Services.Analog;
using Race_Hub_Scripts.MelteNo.DataObjects;
using Race_Hub_Scripts.MelteNo.DataObjects.Pedals;
using Race_Hub_Scripts.MelteNo.Devices.Pedals;
using Race_Hub_Scripts.MelteNo.XML;
using ServicesAndManagers;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;

namespace Mediators.Pedals
{
    [Serializable]
    public class MediatorPedalsCalibration : SubPanelMediatorBase
    {
        /// <summary>
        /// One handler per pedal pin. Besides lookups by key, several methods index this list by
        /// the integer value of PedalPin or pair entry i with AnalogPins[i], so the serialized
        /// order has to follow the PedalPin order.
        /// </summary>
        [SerializeField]
        private List<SerializableKeyValuePair<PedalPin, PedalCalibrationDataHandler>> listCalibrationHandlers = null;

        /// <summary>
        /// Calibration ranges per mechanical variant (this and the next two lists);
        /// GetPedalCalibrationRangeInfo takes the first entry whose key matches the pedal's variant
        /// and whose PedalPosition matches the pin's.
        /// </summary>
        [SerializeField]
        private List<SerializableKeyValuePair<PedalBrakeVariant, CalibrationValuesContainer>> BrakeVariantCalibrationValuesPairs = null;

        [SerializeField]
        private List<SerializableKeyValuePair<PedalThrottleVariant, CalibrationValuesContainer>> ThrottleVariantCalibrationValuesPairs = null;

        [SerializeField]
        private List<SerializableKeyValuePair<PedalClutchVariant, CalibrationValuesContainer>> ClutchVariantCalibrationValuesPairs = null;

        /// <summary>
        /// Suffix appended to deadzone numbers on slider labels, so a deadzone of 12 is shown as 12
        /// followed by this string.
        /// </summary>
        [SerializeField]
        private string calibrationBarValueEndString = null;

        /// <summary>
        /// Label of the start button; the next two label the complete and cancel buttons while a
        /// pin is being calibrated.
        /// </summary>
        [SerializeField]
        private LocalizedString stringCalibration = null;

        [SerializeField]
        private LocalizedString stringComplete = null;

        [SerializeField]
        private LocalizedString stringCancel = null;

        /// <summary>
        /// Manual/automatic switch; its state decides in several methods whether deadzone sliders
        /// are shown and calibration buttons usable.
        /// </summary>
        [SerializeField] 
        private ToggleButtonHandler toggleCalibrationMode = null;

        [SerializeField]
        private List<CanvasGroup> calibrationCanvasGroups = null;

        /// <summary>
        /// Set to 0.2 alpha and made non-interactive while automatic mode is on.
        /// </summary>
        [SerializeField]
        private List<CanvasGroup> calibrationButtonCanvasGroups = null;
        
        /// <summary>
        /// Debug indicators matched by position with the auto-calibration records; each must carry
        /// a PedalAutoCalDebugObjectHandler component.
        /// </summary>
        [SerializeField] 
        private List<GameObject> autoCalDebugObjects = null;
        
        /// <summary>
        /// Shows the pedal's auto-calibration timer, only while debugging.
        /// </summary>
        [SerializeField] 
        private TMP_Text autoCalSaveTimerDebug = null;

        /// <summary>
        /// Default-constructed input holder fed to pins that are not being calibrated, so only the
        /// active pedal shows live movement.
        /// </summary>
        private readonly PedalInputHolder _pedalInputHolderZero = new PedalInputHolder();
        /// <summary>
        /// Snapshot of each pin's calibration and deadzone, refreshed by CopyCurrentPedalAnalogPins
        /// on reset and on sub-panel disable.
        /// </summary>
        private Dictionary<PedalPin, ReadOnlyAnalogPin> _analogPinsDict = new Dictionary<PedalPin, ReadOnlyAnalogPin>();

        /// <summary>
        /// Pin in calibration; only meaningful while _isCalibrating is true.
        /// </summary>
        private PedalPin _pedalBeingCalibrated;

        /// <summary>
        /// Set in SetCalibrationModeInUi and cleared only in UnSetCalibrationModeInUi; while true,
        /// other pins are blanked and the calibrate button completes instead of starting.
        /// </summary>
        private bool _isCalibrating;

        /// <summary>
        /// Registers for panel enable/disable and new-pedal events with MediatorPedalsMaster before
        /// wiring the per-pin handlers.
        /// </summary>
        public override void Init()
        {
            MediatorPedalsMaster.AddPanelEnableAction(OnPanelEnable);
            MediatorPedalsMaster.AddPanelDisableAction(OnPanelDisable);
            MediatorPedalsMaster.AddNewPedalAction(OnNewPedals);

            InitAndSubscribeToCalibrationDataHandlers();
        }

        private void InitAndSubscribeToCalibrationDataHandlers()
        {
            // Assign listeners to change the deadzones of each axis. The values are saved in the back-end whilst the values are on the screen
            foreach (var listCalibrationHandler in this.listCalibrationHandlers)
            {
                PedalCalibrationDataHandler pedalCalibrationDataHandler = listCalibrationHandler.Value;
                // Unassigned handler slots are skipped, so a pin can be left without UI.
                if (pedalCalibrationDataHandler == null)
                {
                    continue;
                }

                PedalPin pedalPin = listCalibrationHandler.Key;
                // The handler learns its pin first, so its later callbacks report that pin back
                // here.
                pedalCalibrationDataHandler.Init(pedalPin);

                // Each slider change goes to the device straight away; the drag-end callback
                // additionally persists settings once.
                pedalCalibrationDataHandler.AddOnDeadzoneChangedAction(SetDeadzoneDataInBackend);
                pedalCalibrationDataHandler.AddOnDeadzoneDragEndAction(OnDeadzoneSliderDragEnd);
                
                pedalCalibrationDataHandler.AddCalibrationButtonOnClickAction(OnCalibrationButtonClick);
                pedalCalibrationDataHandler.AddCancelButtonOnClickAction(OnCancelCalibrationButtonClick);
            }

            // A pedal may already be connected when this mediator initialises, so the UI is
            // populated for it now.
            if (MediatorPedalsMaster.CurrentPedal != null)
            {
                OnNewPedals();
            }

            // Attached after the reset above, so the toggle state set during that reset is applied
            // before OnToggleCalibrationMode is subscribed.
            toggleCalibrationMode.AddToToggleButtonDelegate(OnToggleCalibrationMode);
        }

        public void OnPanelEnable()
        {
            // Input and device-property events are handled only while the panel is enabled;
            // OnPanelDisable removes the same delegates, so enable and disable calls must stay
            // paired.
            MediatorPedalsMaster.AddInputHolderChangedAction(OnNewPedalInputEvent);
            MediatorPedalsMaster.AddDeviceArgsChangedAction(OnDevicePropertyChangedEvent);
            // Reapplies dimming and slider visibility for the toggle's current state.
            UpdateCalibrationInteractable(toggleCalibrationMode.GetButtonState());
        }

        public void OnPanelDisable()
        {
            MediatorPedalsMaster.RemoveInputHolderChangedAction(OnNewPedalInputEvent);
            MediatorPedalsMaster.RemoveDeviceArgsChangedAction(OnDevicePropertyChangedEvent);
        }

        public override void OnSubPanelEnable()
        {
        }

        public override void OnSubPanelDisable()
        {
            // Skipped when no pedal is found, since the reset reads CurrentPedal.
            if (!MediatorPedalsMaster.pedalFound)
            {
                return;
            }
            
            // Restores deadzone UI and clutch bar from the pedal's analog settings and
            // re-snapshots the pins; unlike ResetUiState it neither refreshes handler calibration
            // values nor cancels an active calibration.
            ResetOnDisable();
        }
        
        public override void GetSavedSettings()
        {
            if (!MediatorPedalsMaster.pedalFound)
            {
                return;
            }

            // Debug widgets follow DebugManager.IsDebugging each time settings are loaded.
            autoCalSaveTimerDebug.gameObject.SetActive(DebugManager.IsDebugging);
            foreach (var debugObject in autoCalDebugObjects)
            {
                debugObject.SetActive(DebugManager.IsDebugging);
            }
            
            RenroTorPedalH503 pedal = MediatorPedalsMaster.CurrentPedal as RenroTorPedalH503;
            // Seeds the baseline that HandleAutoCalibrationChange compares against; for other
            // pedal classes the cast gives null and the baseline stays as it was. The copied array
            // must fit in the three slots of pedalAutoCalData.
            pedal?.AutoCalData.CopyTo(pedalAutoCalData, 0);
            ResetUiState();
        }

        private void SetBrakeCalibrationSubTitle()
        {
            // First throws when the list has no Brake entry.
            var brakeCalibrationHandler = listCalibrationHandlers.First(x => x.Key == PedalPin.Brake);
            
            // The brake subtitle with its max-calibration text shows when the pedal cannot
            // auto-calibrate or its CalibrationMode is 0, and is hidden otherwise.
            if (!MediatorPedalsMaster.CurrentPedal.SupportedFeatures[PedalFeatureType.CalibrationModeAutomatic] || MediatorPedalsMaster.CurrentPedal.CalibrationMode == 0)
            {
                brakeCalibrationHandler.Value.SetSubTitleTextEnabled(true);
                brakeCalibrationHandler.Value.SetMaxCalibrationSubTitleText(true);
                return;
            }
            
            brakeCalibrationHandler.Value.SetSubTitleTextEnabled(false);
        }

        private void OnNewPedals()
        {
            ResetUiState();
        }

        private void ResetCalibrationHandlers()
        {
            var pedal = MediatorPedalsMaster.CurrentPedal;
            foreach (var kvp in listCalibrationHandlers)
            {
                PedalCalibrationDataHandler pedalCalibrationDataHandler = kvp.Value;
                if (pedalCalibrationDataHandler == null)
                {
                    continue;
                }

                // Pushes each pin's AnalogPin settings into its handler, indexing AnalogPins by
                // the pin's integer value.
                pedalCalibrationDataHandler.SetPedalCalibrationValues(pedal.analogSettings.AnalogPins[(int)kvp.Key]);
            }
        }

        private void ResetUiState()
        {
            // Handlers get fresh pin values before the deadzones are drawn from the same settings.
            ResetCalibrationHandlers();
            SetAllDeadzonesInUI();
            // Leaves any calibration; the pin argument does not matter because
            // UnSetCalibrationModeInUi resets every handler. On pedals with an in-progress state
            // this runs through a coroutine, so the UI leaves calibration mode only after the
            // device answers, possibly after the steps below.
            OnCancelCalibrationButtonClick(PedalPin.Throttle);
            SetUiClutchState(MediatorPedalsMaster.CurrentPedal.ClutchConnected);
            CopyCurrentPedalAnalogPins();
            // Also runs UpdateCalibrationInteractable for the resulting toggle state.
            SetToggleCalibrationModeState();
            SetBrakeCalibrationSubTitle();
        }

        private void ResetOnDisable()
        {
            SetAllDeadzonesInUI();
            SetUiClutchState(MediatorPedalsMaster.CurrentPedal.ClutchConnected);
            CopyCurrentPedalAnalogPins();
        }

        private void CopyCurrentPedalAnalogPins()
        {
            var pins = MediatorPedalsMaster.CurrentPedal.analogSettings.AnalogPins;
            // Iterates every PedalPin value, so AnalogPins needs an entry at each value's integer
            // index.
            foreach (PedalPin pedalPin in Enum.GetValues(typeof(PedalPin)))
            {
                _analogPinsDict[pedalPin] = pins[(int)pedalPin].GetCalibrationsAndDeadzone();
            }
        }

        private void SetUiClutchState(bool state)
        {
            // The clutch bar is shown only while a clutch is reported connected.
            var clutchCalibrationHandler = listCalibrationHandlers.First(x => x.Key == PedalPin.Clutch);
            clutchCalibrationHandler.Value.SetCalibrationBarGameObjectActive(state);
        }

        private void HandleAutoCalibrationChange(DevicePropertyEventArgs args)
        {
            // Debug only; outside debugging the baseline is not updated either.
            if (!DebugManager.IsDebugging)
            {
                return;
            }
            
            // The payload is a tuple of records and a header. Records are read up to
            // autoCalDebugObjects.Count, so at least that many must arrive, and the copy at the
            // end needs no more than three.
            var recPedalAutoCalData = ((PedalAutoCalData[] pedalAutoCalData, ushort header)) args.value;
            for (int i = 0; i < autoCalDebugObjects.Count; i++)
            {
                PedalAutoCalDebugObjectHandler autoCalDebugObjectHandler = autoCalDebugObjects[i].GetComponent<PedalAutoCalDebugObjectHandler>();

                var recData = recPedalAutoCalData.pedalAutoCalData[i];
                // A changed end-stop counter flashes its indicator: a positive counter going from
                // 4 to 5 since the last message flashes endstopDetectPositive once.
                if (recData.endStopDetectCounterPos != pedalAutoCalData[i].endStopDetectCounterPos)
                {
                    CoroutineHandler.StartCoroutineExternalWithAction(CO_BlipPedalAutoCalDebugObject(autoCalDebugObjectHandler.endstopDetectPositive), null);
                }

                if (recData.endStopDetectCounterNeg != pedalAutoCalData[i].endStopDetectCounterNeg)
                {
                    CoroutineHandler.StartCoroutineExternalWithAction(CO_BlipPedalAutoCalDebugObject(autoCalDebugObjectHandler.endstopDetectNegative), null);
                }

                // Save-pending indicators are on only when the flag is exactly 1.
                autoCalDebugObjectHandler.endstopSavePendingPositive.SetActive(recData.savePendingPos == 1);
                autoCalDebugObjectHandler.endstopSavePendingNegative.SetActive(recData.savePendingNeg == 1);
            }

            RenroTorPedalH503 pedal = MediatorPedalsMaster.CurrentPedal as RenroTorPedalH503;
            if (pedal != null)
            {
                autoCalSaveTimerDebug.text = pedal.AutoCalTimer.ToString();
            }

            // This message becomes the baseline for the next comparison.
            recPedalAutoCalData.pedalAutoCalData.CopyTo(pedalAutoCalData, 0);
        }

        /// <summary>
        /// Flashes the object for 0.1 s; overlapping flashes are not coordinated.
        /// </summary>
        private IEnumerator CO_BlipPedalAutoCalDebugObject(GameObject debugObject)
        {
            debugObject.SetActive(true);
            yield return new WaitForSeconds(0.1f);
            debugObject.SetActive(false);
        }

        private void OnDeadzoneSliderDragEnd(PedalCalibration type, PedalPin pedalPin, ushort value)
        {
            // Applies the final slider value first, which may itself set the change flag.
            SetDeadzoneDataInBackend(type, pedalPin, value);
            
            // Saves only if some value actually changed since the last save, so a drag that ends
            // where it started writes nothing.
            if (!deadzoneValueChangedDuringDrag)
            {
                return;
            }
            
            deadzoneValueChangedDuringDrag = false;
            MediatorPedalsMaster.SaveSettingsToCurrentPedalAfterDummyCommand();
        }

        /// <summary>
        /// Set by SetDeadzoneDataInBackend whenever a command is sent; cleared when
        /// OnDeadzoneSliderDragEnd saves.
        /// </summary>
        bool deadzoneValueChangedDuringDrag = false;
        /// <summary>
        /// Called on every slider change and at drag end; calls without a pedal or with a
        /// non-deadzone type do nothing.
        /// </summary>
        public void SetDeadzoneDataInBackend(PedalCalibration type, PedalPin pedalPin, ushort value)
        {
            RenroTorPedal pedal = MediatorPedalsMaster.CurrentPedal;
            if (pedal == null)
            {
                return;
            }

            if (type != PedalCalibration.InnerDeadzone && type != PedalCalibration.OuterDeadzone)
            {
                return;
            }

            // Values above 45 are clamped: 60 becomes 45, and the slider is pushed back to 45 so
            // the UI matches what is sent. 45 itself passes unchanged.
            bool valueTooHigh = CheckIfDeadzoneValueTooHigh(value);
            if (valueTooHigh)
            {
                value = 45;
            }

            if (valueTooHigh)
            {
                SetDeadzoneValueInUi(pedalPin, value, type);
            }
            
            switch (type)
            {
                case PedalCalibration.InnerDeadzone:
                    // Sends only when the value differs from the pedal's current percentage, so
                    // repeated drag events with the same value send no commands.
                    if (pedal.analogSettings.AnalogPins[(int) pedalPin].DeadzoneMinPercent != value)
                    {
                        deadzoneValueChangedDuringDrag = true;
                        pedal.analogService.SetDeadzoneMin((int) pedalPin, value);
                    }

                    break;
                case PedalCalibration.OuterDeadzone:
                    if (pedal.analogSettings.AnalogPins[(int) pedalPin].DeadzoneMaxPercent != value)
                    {
                        deadzoneValueChangedDuringDrag = true;
                        pedal.analogService.SetDeadzoneMax((int) pedalPin, value);
                    }

                    break;
            }

            // Indexes the list by the pin's integer value; the label shows the clamped value.
            SetDeadzoneTextOnPedalCalibrationDataHandler(listCalibrationHandlers[(int) pedalPin].Value, value, type);
        }

        private bool CheckIfDeadzoneValueTooHigh(ushort value)
        {
            return value > 45;
        }

        private void OnNewPedalInputEvent(PedalInputHolder[] inputHolders)
        {
            for (int i = 0; i < inputHolders.Length; i++)
            {
                var inputHolder = inputHolders[i];

                // Stops at the first input holder without a matching handler.
                if (listCalibrationHandlers.Count <= i)
                {
                    return;
                }

                // While calibrating, the other pins get the default holder so only the active
                // pedal moves.
                if (_isCalibrating && i != (int) _pedalBeingCalibrated)
                {
                    listCalibrationHandlers[i].Value.SetInputData(_pedalInputHolderZero);
                }
                else
                {
                    listCalibrationHandlers[i].Value.SetInputData(inputHolder);
                }
                
                // The map warning is rechecked for every pin on every input update.
                listCalibrationHandlers[i].Value.CheckPedalMapWarning(i);
            }
        }

        private void OnDevicePropertyChangedEvent(DevicePropertyEventArgs args)
        {
            switch (args.property)
            {
                // A new calibration maximum or a mode change rebuilds the whole UI, which also
                // leaves calibration mode.
                case DevicePropertyEventType.CalibrationMax:
                {
                    ResetUiState();
                    break;
                }
                case DevicePropertyEventType.ClutchConnection:
                {
                    // For this property the value is a bool.
                    SetUiClutchState((bool) args.value);
                    break;
                }
                case DevicePropertyEventType.AutoCalibration:
                {
                    HandleAutoCalibrationChange(args);
                    break;
                }
                case DevicePropertyEventType.Mode:
                {
                    ResetUiState();
                    break;
                }
            }
        }

        private void SetDeadzoneValueInUi(PedalPin pedalPin, ushort value, PedalCalibration type)
        {
            var calibrationHandler = listCalibrationHandlers.First(x => x.Key == pedalPin);
            calibrationHandler.Value.SetDeadzoneInUI(type, value);
        }
        
        public void SetAllDeadzonesInUI()
        {
            // i serves both as list index and AnalogPins index.
            for (int i = 0; i < listCalibrationHandlers.Count; i++)
            {
                PedalCalibrationDataHandler pedalCalibrationDataHandler = listCalibrationHandlers[i].Value;
                if (pedalCalibrationDataHandler == null)
                {
                    continue;
                }

                AnalogPin analogPin = MediatorPedalsMaster.CurrentPedal.analogSettings.AnalogPins[i];
                
                // Slider positions are written only in manual mode; in automatic mode
                // UpdateCalibrationInteractable shows them at 0, while the labels below always
                // show the stored percentages.
                if (!toggleCalibrationMode.GetButtonState())
                {
                    pedalCalibrationDataHandler.SetDeadzoneInUI(PedalCalibration.InnerDeadzone,
                        (ushort) analogPin.DeadzoneMinPercent);
                    pedalCalibrationDataHandler.SetDeadzoneInUI(PedalCalibration.OuterDeadzone,
                        (ushort) analogPin.DeadzoneMaxPercent);
                }

                SetDeadzoneTextOnPedalCalibrationDataHandler(pedalCalibrationDataHandler, analogPin.DeadzoneMinPercent,
                    PedalCalibration.InnerDeadzone);
                SetDeadzoneTextOnPedalCalibrationDataHandler(pedalCalibrationDataHandler, analogPin.DeadzoneMaxPercent,
                    PedalCalibration.OuterDeadzone);
            }
        }

        private void SetDeadzoneTextOnPedalCalibrationDataHandler(
            PedalCalibrationDataHandler pedalCalibrationDataHandler, int deadzone, PedalCalibration type)
        {
            // The boolean selects the outer deadzone label rather than the inner one.
            pedalCalibrationDataHandler.SetDeadzoneSliderText(deadzone + calibrationBarValueEndString,
                type == PedalCalibration.OuterDeadzone);
        }

        private void OnCalibrationButtonClick(PedalPin pin)
        {
            // The same button starts and completes calibration. Pedals with an in-progress state
            // go through a device handshake; others switch the UI directly or run completion.
            if (MediatorPedalsMaster.CurrentPedal.SupportedFeatures[PedalFeatureType.CalibrationInProgressState])
            {
                CoroutineHandler.StartCoroutineExternalWithAction(CO_SetCalibrationMode(pin));
                return;
            }
            
            if (!_isCalibrating)
            {
                SetCalibrationModeInUi(pin);
            }
            else
            {
                CoroutineHandler.StartCoroutineExternalWithAction(CO_HandleCompletedCalibration(pin));
            }
        }

        private IEnumerator CO_SetCalibrationMode(PedalPin pin)
        {
            RenroTorPedal pedal = MediatorPedalsMaster.CurrentPedal;
            if (!_isCalibrating)
            {
                // Waits until the queued commands are processed or the pedal disconnects.
                yield return CO_SetCalibrationInProgressStateOnPedal(true);
                
                if (pedal == null)
                {
                    yield break;
                }
            
                // The pedal did not confirm the in-progress state, so the error is reported and
                // the UI stays out of calibration mode.
                if (!pedal.CalibrationInProgress)
                {
                    ErrorInformer.AddErrorMessage("Failed to set pedals calibration in progress");
                    yield break;
                }

                // Brief 50 ms pause before switching the UI.
                yield return new WaitForSeconds(0.05f);
                SetCalibrationModeInUi(pin);
            }
            else
            {
                yield return CO_HandleCompletedCalibration(pin);
            }
        }

        private IEnumerator CO_SetCalibrationInProgressStateOnPedal(bool state)
        {
            var pedal = MediatorPedalsMaster.CurrentPedal;
            bool calibrationInProgressSet = false;
            // Queues the state change and an input read, then a dummy command whose callback marks
            // the sequence as done.
            pedal.analogService.SetPedalCalibrationInProgressWithAction(state);
            pedal.analogService.GetAnalogInputsWithAction();
            pedal.analogService.AddDummyCommandToQueue(() =>
            {
                calibrationInProgressSet = true;
            });
            
            WaitForEndOfFrame waitForEndOfFrame = new WaitForEndOfFrame();
            // Also ends if the pedal is gone or disconnected, so a lost device does not keep this
            // coroutine waiting.
            while (!calibrationInProgressSet && pedal != null && pedal.connected)
            {
                yield return waitForEndOfFrame;
            }
        }
        
        private void SetCalibrationModeInUi(PedalPin pin)
        {
            // Recorded first, so input events from here on blank the other pins.
            _isCalibrating = true;
            _pedalBeingCalibrated = pin;
            var pedal = MediatorPedalsMaster.CurrentPedal;

            toggleCalibrationMode.gameObject.SetActive(false);
            
            foreach (var kvp in listCalibrationHandlers)
            {
                PedalCalibrationDataHandler pedalCalibrationDataHandler = kvp.Value;

                if (kvp.Key == pin)
                {
                    // The active pin gets its range info, the extended-values flag and its live
                    // input holder.
                    pedalCalibrationDataHandler.EnterCalibrationMode(GetPedalCalibrationRangeInfo(pin, pedal), pedal.SupportedFeatures[PedalFeatureType.AnalogValuesExtended], pedal.GetPedalInputHolder(kvp.Key));
                    pedalCalibrationDataHandler.SetCanvasGroupState(false);
                    
                    pedalCalibrationDataHandler.SetButtonActive(true, true);
                    // Calls with false act on the button labelled Complete, calls with true on the
                    // one labelled Cancel; Complete starts non-interactable here.
                    pedalCalibrationDataHandler.SetButtonInteractable(false, false);
                    pedalCalibrationDataHandler.SetButtonText(stringComplete.GetLocalizedString(), false);
                    pedalCalibrationDataHandler.SetButtonText(stringCancel.GetLocalizedString(), true);
                    
                    // Deadzone sliders are hidden while calibrating.
                    pedalCalibrationDataHandler.SetDeadzoneSliderActive(false, false);
                    pedalCalibrationDataHandler.SetDeadzoneSliderActive(false, true);

                    pedalCalibrationDataHandler.SetCalibrationInputSliderActive(true);
                    pedalCalibrationDataHandler.SetInputTextActive(false);
                    pedalCalibrationDataHandler.SetCurrentMaxValueTextActive(true);
                    pedalCalibrationDataHandler.SetCalibrationInputSliderTextActive(true);
                    pedalCalibrationDataHandler.SetDimnessMaxCalibrationSubTitleText(true);
                }
                else
                {
                    // Other pins keep the calibrate label and have their input zeroed.
                    pedalCalibrationDataHandler.SetCanvasGroupState(true);
                    pedalCalibrationDataHandler.SetButtonText(stringCalibration.GetLocalizedString(), false);

                    pedalCalibrationDataHandler.SetInputData(_pedalInputHolderZero);
                }
            }
        }
        
        /// <summary>
        /// Takes the calibration min and max positions returned by the lower sensor threshold, and exclusion region
        /// around max calibration value, and sets calibration to narrower range if needed as to make calculations simpler 
        /// </summary>
        /// <param name="pin">Pedal to calibrate</param>
        /// <returns></returns>
        private IEnumerator CO_HandleCompletedCalibration(PedalPin pin)
        {
            //When calibration mode is completed
            toggleCalibrationMode.gameObject.SetActive(true);
            
            // The toggle is shown again before the pedal is checked, even if completion stops
            // early.
            var pedal = MediatorPedalsMaster.CurrentPedal;
            if (pedal == null)
            {
                yield break;
            }
            
            var pedalCalibrationDataHandler = listCalibrationHandlers.First(x => x.Key == pin).Value;
            var calibrationRangeInfo = GetPedalCalibrationRangeInfo(pin, pedal);
            // The captured limits are narrowed by the padding: with the default 65, a captured
            // range of 1000 to 30000 is stored as 1065 to 29935.
            ushort calMinVal = (ushort) (pedalCalibrationDataHandler.GetFirmwareData(PedalCalibration.MinCalibration) + calibrationRangeInfo.CalibrationPaddingMinVal);
            ushort calMaxVal = (ushort) (pedalCalibrationDataHandler.GetFirmwareData(PedalCalibration.MaxCalibration) - calibrationRangeInfo.CalibrationPaddingMaxVal);
            pedal.analogService.SetCalibrationMin((int) pin, calMinVal);
            pedal.analogService.SetCalibrationMax((int) pin, calMaxVal);
            
            // Leaves the in-progress state before saving. _isCalibrating is not cleared here; that
            // happens only in UnSetCalibrationModeInUi, reached for example through ResetUiState
            // on a CalibrationMax event.
            yield return CO_SetCalibrationInProgressStateOnPedal(false);
            MediatorPedalsMaster.SaveSettingsToCurrentPedalAfterDummyCommand();
        }
        
        private void OnCancelCalibrationButtonClick(PedalPin pin)
        {
            // Mirrors the calibrate button: handshake first on pedals with an in-progress state,
            // otherwise a direct UI reset.
            if (MediatorPedalsMaster.CurrentPedal.SupportedFeatures[PedalFeatureType.CalibrationInProgressState])
            {
                CoroutineHandler.StartCoroutineExternalWithAction(CO_UnSetCalibrationMode(pin));
                return;
            }
            
            UnSetCalibrationModeInUi(pin);
        }
        
        private IEnumerator CO_UnSetCalibrationMode(PedalPin pin)
        {
            var pedal = MediatorPedalsMaster.CurrentPedal;
            bool calibrationInProgressSet = false;
            pedal.analogService.SetPedalCalibrationInProgressWithAction(false);
            pedal.analogService.AddDummyCommandToQueue(() =>
            {
                calibrationInProgressSet = true;
            });

            // No connection check here, so the wait ends only when the dummy command's callback
            // runs.
            while (!calibrationInProgressSet)
            {
                yield return new WaitForEndOfFrame();
            }
            
            // If the pedal still reports calibration in progress, the error is reported and the UI
            // stays in calibration mode.
            if (pedal.CalibrationInProgress)
            {
                ErrorInformer.AddErrorMessage("Failed to set pedals calibration in progress");
                yield break;
            }
            
            UnSetCalibrationModeInUi(pin);
        }

        private void UnSetCalibrationModeInUi(PedalPin pin)
        {
            // Resets every handler, whatever pin is passed.
            _isCalibrating = false;

            toggleCalibrationMode.gameObject.SetActive(true);
            
            foreach (var kvp in listCalibrationHandlers)
            {
                PedalCalibrationDataHandler pedalCalibrationDataHandler = kvp.Value;
                
                pedalCalibrationDataHandler.StopCalibrationMode();
                pedalCalibrationDataHandler.SetCanvasGroupState(false);
                
                pedalCalibrationDataHandler.SetButtonInteractable(true, false);
                pedalCalibrationDataHandler.SetButtonText(stringCalibration.GetLocalizedString(), false);
                pedalCalibrationDataHandler.SetButtonText(stringCancel.GetLocalizedString(), true);
                pedalCalibrationDataHandler.SetButtonActive(false, true);
                
                pedalCalibrationDataHandler.SetCalibrationInputSliderActive(false);
                pedalCalibrationDataHandler.SetInputTextActive(true);
                
                pedalCalibrationDataHandler.SetCurrentMaxValueTextActive(false);
                pedalCalibrationDataHandler.SetCalibrationInputSliderTextActive(false);
                pedalCalibrationDataHandler.SetTitleMessageActive(false);
                pedalCalibrationDataHandler.SetDimnessMaxCalibrationSubTitleText(false);
                
                // Deadzone sliders come back only in manual mode.
                if (!toggleCalibrationMode.GetButtonState())
                {
                    pedalCalibrationDataHandler.SetDeadzoneSliderActive(true, false);
                    pedalCalibrationDataHandler.SetDeadzoneSliderActive(true, true);
                }
            }
        }

        public PedalCalibrationRangeInfo GetPedalCalibrationRangeInfo(PedalPin pin, RenroTorPedal pedal)
        {
            CalibrationValuesContainer calibrationValuesContainer = null;
            AnalogPin analogPin = pedal.analogSettings.AnalogPins[(int)pin];
            switch (pin)
            {
                case PedalPin.Clutch:
                    // A match needs both the pedal's variant and the same PedalPosition as the
                    // pin's analog settings.
                    calibrationValuesContainer = ClutchVariantCalibrationValuesPairs
                        .FirstOrDefault(x => x.Key == pedal.ActualMechLayout.ClutchVariant && x.Value.PedalPosition == analogPin.PedalPosition)?.Value;
                    break;
                case PedalPin.Throttle:
                    calibrationValuesContainer = ThrottleVariantCalibrationValuesPairs
                        .FirstOrDefault(x => x.Key == pedal.ActualMechLayout.ThrottleVariant && x.Value.PedalPosition == analogPin.PedalPosition)?.Value;
                    break;
                case PedalPin.Brake:
                    calibrationValuesContainer = BrakeVariantCalibrationValuesPairs
                        .FirstOrDefault(x => x.Key == pedal.ActualMechLayout.BrakeVariant && x.Value.PedalPosition == analogPin.PedalPosition)?.Value;
                    break;
            }

            // No match, or a pin outside these three cases, falls back to default data with an
            // error message.
            if (calibrationValuesContainer == null)
            {
                ErrorInformer.AddErrorMessage(
                    $"Pedal variant {pin} not found in cal data. Using default data. {pedal.ActualMechLayout}");
                return DefaultPedalRangeInfo();
            }

            return new PedalCalibrationRangeInfo(calibrationValuesContainer);
        }

        private PedalCalibrationRangeInfo DefaultPedalRangeInfo()
        {
            // Full 0 to 1 range, 100 needed, and 65 padding on each end.
            return new PedalCalibrationRangeInfo
            {
                CalibrationRangeMax = 1f,
                CalibrationRangeMin = 0f,
                CalibrationRangeNeeded = 1f * 100,
                CalibrationPaddingMaxVal = 65,
                CalibrationPaddingMinVal = 65
            };
        }

        private void OnToggleCalibrationMode(bool state)
        {
            var calMode = state
                ? PedalCalibrationModeType.Automatic
                : PedalCalibrationModeType.Manual;
            // Sends the chosen mode to the pedal, persists settings, then updates the UI.
            MediatorPedalsMaster.CurrentPedal.analogService.SetPedalCalibrationModeWithAction(calMode);
            
            MediatorPedalsMaster.SaveSettingsToCurrentPedal(-1);
            UpdateCalibrationInteractable(state);
        }

        private void SetToggleCalibrationModeState()
        {
            var pedal = MediatorPedalsMaster.CurrentPedal;
            bool debugToggleIsOn = FeatureManagementService.GetSetting(RaceHubFeatureType.PedalAutocalibrationMode);
            // Shown only when the pedal supports automatic calibration and the feature setting is
            // on.
            bool showToggle = pedal.SupportedFeatures[PedalFeatureType.CalibrationModeAutomatic] && debugToggleIsOn;
            toggleCalibrationMode.SetVisibility(showToggle);
            if (showToggle)
            {
                // The toggle takes the pedal's current mode.
                toggleCalibrationMode.SetButtonState(pedal.CalibrationMode == PedalCalibrationModeType.Automatic, true);
            }

            // Applied even when the toggle is hidden, using whatever state it holds.
            UpdateCalibrationInteractable(toggleCalibrationMode.GetButtonState());
        }

        private void UpdateCalibrationInteractable(bool toggleState)
        {
            var pedal = MediatorPedalsMaster.CurrentPedal;
            // Pedals without calibration-mode support are always shown as manual.
            if (pedal != null && !pedal.SupportedFeatures[PedalFeatureType.CalibrationModes])
            {
                toggleState = false;
            }

            // Calibration buttons and min/max are disabled during automatic calibration
            int index = 0;
            foreach (var calibrationButtonCanvasGroup in calibrationButtonCanvasGroups)
            {
                if (!toggleState)
                {
                    calibrationButtonCanvasGroup.alpha = 1;
                }
                else
                {
                    calibrationButtonCanvasGroup.alpha = 0.2f;
                }

                calibrationButtonCanvasGroup.interactable = !toggleState;
                calibrationButtonCanvasGroup.blocksRaycasts = !toggleState;
            }

            // When we select auto calibration, we disable the deadzone sliders. When disabling, they appear at a 100% value so we want to make it look like they are 0%.
            foreach (var kvp in listCalibrationHandlers)
            {
                if (!toggleState)
                {
                    // Reset deadzone sliders when disabling auto calibration
                    if (pedal != null)
                    {
                        // index pairs this handler with the same position in AnalogPins.
                        AnalogPin analogPin = pedal.analogSettings.AnalogPins[index];
                        kvp.Value.SetDeadzoneInUI(PedalCalibration.InnerDeadzone,
                            (ushort)analogPin.DeadzoneMinPercent);
                        kvp.Value.SetDeadzoneInUI(PedalCalibration.OuterDeadzone,
                            (ushort)analogPin.DeadzoneMaxPercent);
                    }
                    kvp.Value.SetDeadzoneSliderActive(true, false);
                    kvp.Value.SetDeadzoneSliderActive(true, true);
                }
                else
                {
                    // Display 0% for deadzone sliders when auto calibration is enabled
                    kvp.Value.SetDeadzoneInUI(PedalCalibration.InnerDeadzone, 0);
                    kvp.Value.SetDeadzoneInUI(PedalCalibration.OuterDeadzone, 0);
                    kvp.Value.SetDeadzoneSliderActive(false, false);
                    kvp.Value.SetDeadzoneSliderActive(false, true);
                }
                index++;
            }
        }

        private PedalAutoCalData[] pedalAutoCalData = new PedalAutoCalData[3];
    }
}
