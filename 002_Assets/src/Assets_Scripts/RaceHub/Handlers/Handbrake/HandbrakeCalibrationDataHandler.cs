/*
 * Drives a handbrake's calibration bar UI from live input, keeping normalized calibration and
 * deadzone values in a dictionary keyed by PedalCalibration. Init must run first: it registers the
 * bar areas and hooks the bar's slider and button events, which write into the dictionary and pass
 * the pin and a rounded deadzone percentage to listeners registered through the Add…Action
 * methods. SetInputData is the per-sample entry point. Between EnterCalibrationMode and
 * StopCalibrationMode it widens the observed range and enables the button once the span is wide
 * enough; otherwise it draws gamepad output against the deadzones.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Assets.Race_Hub_Scripts.Utils;
using Mediators.Handbrake;
using Mediators.Pedals;
using Race_Hub_Scripts.MelteNo.DataObjects;
using UnityEngine;
using UnityEngine.Events;
using static Mediators.Handbrake.MediatorHandbrakeMaster;

namespace Handlers.Handbrake
{
    [Serializable]
    public class HandbrakeCalibrationDataHandler
    {
        [SerializeField] private CalibrationBarHandler calibrationBarHandler;

        /// <summary>
        /// Holds every calibration value as a fraction, filled by Init, the sliders,
        /// SetDeadzoneInUI and calibration samples; the indexer throws KeyNotFoundException if a
        /// key is read before it has an entry.
        /// </summary>
        private Dictionary<PedalCalibration, float> _normalizedCalibrationDict = new Dictionary<PedalCalibration, float>();

        private bool initialized;
        private PedalPin pedalPin;

        /// <summary>
        /// Lowest and highest readings seen in the current calibration pass; they only widen while
        /// samples arrive.
        /// </summary>
        private float _calibrationRangeMin;
        private float _calibrationRangeMax;
        /// <summary>
        /// Moving threshold compared against each calibration sample; it starts one required span
        /// above the starting reading.
        /// </summary>
        private float _calibrationRangeMinForExtendedArea;
        /// <summary>
        /// Minimum span that MaxCalibration minus MinCalibration must reach before the calibration
        /// button becomes interactable.
        /// </summary>
        private float _calibrationRangeNeeded;

        private bool _isCalibrating;
        private bool _extendedAnalogValues;

        private List<Action<PedalCalibration, PedalPin, ushort>> _deadzoneSliderChangedActionList = new List<Action<PedalCalibration, PedalPin, ushort>>();
        private List<Action<PedalCalibration, PedalPin, ushort>> _deadzoneSliderDragEndActionList = new List<Action<PedalCalibration, PedalPin, ushort>>();
        private List<Action<PedalPin>> _calibrationButtonOnClickActionList = new List<Action<PedalPin>>();
        private List<Action<PedalPin>> _cancelButtonOnClickActionList = new List<Action<PedalPin>>();

        /// <summary>
        /// Maps each logical bar area to the index the bar handler uses; every SetArea call looks
        /// up its index here.
        /// </summary>
        private Dictionary<PedalInputArea, int> dictInputAreaIndex = new Dictionary<PedalInputArea, int>();

        private int _inputThousandsPercentage;
        private float _inputTempPercentage;
        private string _inputString;

        /// <summary>
        /// Last MaxCalibration written to the throttle readout; -1 is below any stored fraction, so
        /// the next throttle sample always refreshes the readout.
        /// </summary>
        private float _lastValueNorm = -1;

        public void Init(PedalPin pin)
        {
            pedalPin = pin;

            // Fills in default entries for the enum keys before anything reads the dictionary,
            // since the sliders and SetDeadzoneInUI only ever write some of them.
            DictionaryUtil.PopulateMissingEnumEntriesWithDefault<PedalCalibration, float>(_normalizedCalibrationDict);
            initialized = true;

            // Primary uses index 0, the area the bar handler already has; the two deadzone areas
            // get the indexes AddArea returns.
            dictInputAreaIndex[PedalInputArea.Primary] = 0;
            dictInputAreaIndex[PedalInputArea.DeadzoneLow] = calibrationBarHandler.AddArea(ColorStyleNames.PRIMARYBACKGROUND);
            dictInputAreaIndex[PedalInputArea.DeadzoneHigh] = calibrationBarHandler.AddArea(ColorStyleNames.PRIMARYBACKGROUND);

            // Collapses all three areas to zero width so nothing is drawn until the first sample
            // arrives.
            foreach (KeyValuePair<PedalInputArea, int> pair in dictInputAreaIndex)
            {
                calibrationBarHandler.SetArea(pair.Value, 0, 0);
            }

            SubscribeToCalibrationBarHandlerEvents();
        }

        public void SetHandbrakeCalibrationValues(AnalogPin pin)
        {
            //analog pin
            PedalCalibrationRangeInfo rangeInfo = MediatorHandbrakeMaster.GetHandbrakePinRangeInfo(pedalPin);

            // Readings are ushort values, so every one is normalized against 0..ushort.MaxValue,
            // matching the scale GetFirmwareData uses to convert back.
            _calibrationRangeMin = NormalizationUtil.GetNormalizedValue(pin.CalibrationMin, 0, ushort.MaxValue);
            _calibrationRangeMax = NormalizationUtil.GetNormalizedValue(pin.CalibrationMax, 0, ushort.MaxValue);

            // The stored min and max calibration sit outside the pin's calibrated range by the
            // padding values from the range info.
            _normalizedCalibrationDict[PedalCalibration.MinCalibration] = NormalizationUtil.GetNormalizedValue(pin.CalibrationMin - rangeInfo.CalibrationPaddingMinVal, 0, ushort.MaxValue);
            _normalizedCalibrationDict[PedalCalibration.MaxCalibration] = NormalizationUtil.GetNormalizedValue(pin.CalibrationMax + rangeInfo.CalibrationPaddingMaxVal, 0, ushort.MaxValue);
        }

        private void SubscribeToCalibrationBarHandlerEvents()
        {
            // The lower slider edits InnerDeadzone and the top slider edits OuterDeadzone; change
            // and drag-end events feed separate listener lists.
            calibrationBarHandler.AddCalibrationBarChangedAction(OnDeadzoneLowSliderChanged);
            calibrationBarHandler.AddCalibrationBarTopChangedAction(OnDeadzoneHighSliderChanged);

            calibrationBarHandler.AddCalibrationBarOnDragEndAction(OnDeadzoneLowSliderDragEnd);
            calibrationBarHandler.AddCalibrationBarTopOnDragEndAction(OnDeadzoneHighSliderDragEnd);

            calibrationBarHandler.AddButtonCalibrationClickedAction(OnCalibrationButtonOnClick);
            calibrationBarHandler.AddButtonCancelClickedAction(OnCancelButtonOnClick);

            // Both buttons also reset _lastValueNorm, so the next throttle calibration sample
            // rewrites the current-max readout.
            calibrationBarHandler.AddButtonCalibrationClickedAction(ResetCurrentCalibrationMaxValue);
            calibrationBarHandler.AddButtonCancelClickedAction(ResetCurrentCalibrationMaxValue);
        }

        /// <summary>
        /// Slider events store the fraction and then notify listeners with a whole-percent value
        /// from GetFirmwareDeadzoneData, so listeners see the updated value.
        /// </summary>
        private void OnDeadzoneLowSliderChanged(float value)
        {
            _normalizedCalibrationDict[PedalCalibration.InnerDeadzone] = value;
            ActionUtil.RunActionListWithArguments(_deadzoneSliderChangedActionList, PedalCalibration.InnerDeadzone, pedalPin, GetFirmwareDeadzoneData(PedalCalibration.InnerDeadzone));
        }

        private void OnDeadzoneHighSliderChanged(float value)
        {
            _normalizedCalibrationDict[PedalCalibration.OuterDeadzone] = value;
            ActionUtil.RunActionListWithArguments(_deadzoneSliderChangedActionList, PedalCalibration.OuterDeadzone, pedalPin, GetFirmwareDeadzoneData(PedalCalibration.OuterDeadzone));
        }

        private void OnDeadzoneLowSliderDragEnd(float value)
        {
            _normalizedCalibrationDict[PedalCalibration.InnerDeadzone] = value;
            ActionUtil.RunActionListWithArguments(_deadzoneSliderDragEndActionList, PedalCalibration.InnerDeadzone, pedalPin, GetFirmwareDeadzoneData(PedalCalibration.InnerDeadzone));
        }

        private void OnDeadzoneHighSliderDragEnd(float value)
        {
            _normalizedCalibrationDict[PedalCalibration.OuterDeadzone] = value;
            ActionUtil.RunActionListWithArguments(_deadzoneSliderDragEndActionList, PedalCalibration.OuterDeadzone, pedalPin, GetFirmwareDeadzoneData(PedalCalibration.OuterDeadzone));
        }

        private void OnCalibrationButtonOnClick()
        {
            // Listeners run first, then the warning and title messages are shown until the span
            // check in SetCalibrationData hides the warning.
            ActionUtil.RunActionListWithArguments(_calibrationButtonOnClickActionList, pedalPin);
            SetWarningMessageActive(true);
            SetTitleMessageActive(true);
        }

        private void OnCancelButtonOnClick()
        {
            ActionUtil.RunActionListWithArguments(_cancelButtonOnClickActionList,  pedalPin);
            SetWarningMessageActive(false);
        }

        /// <summary>
        /// Takes a deadzone percent and stores it as a fraction; for example, 10 gives 0.1 and
        /// moves the lower slider. Min/Max calibration are stored without moving a slider, and any
        /// other key throws.
        /// </summary>
        public void SetDeadzoneInUI(PedalCalibration type, ushort value)
        {
            float newValue = NormalizationUtil.GetNormalizedValue(value, 0, 100);
            _normalizedCalibrationDict[type] = newValue;
            switch (type)
            {
                case PedalCalibration.InnerDeadzone:
                    calibrationBarHandler.SetValue(newValue, true);
                    break;
                case PedalCalibration.OuterDeadzone:
                    calibrationBarHandler.SetValue(newValue, true, true);
                    break;
                case PedalCalibration.MinCalibration:
                case PedalCalibration.MaxCalibration:
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }

        }

        /// <summary>
        /// Starts a calibration pass at the current reading, using the filtered reading when
        /// extended analog values are on and the raw one otherwise.
        /// </summary>
        public void EnterCalibrationMode(PedalCalibrationRangeInfo rangeInfo, bool extendedAnalogValues, HandbrakeInputHolder pedalInputHolder)
        {
            _extendedAnalogValues = extendedAnalogValues;

            float normalizedAnalogValue = NormalizationUtil.GetNormalizedValue(_extendedAnalogValues ? pedalInputHolder.filtered : pedalInputHolder.raw, 0, ushort.MaxValue);

            _calibrationRangeNeeded = NormalizationUtil.GetNormalizedValue(rangeInfo.CalibrationRangeNeeded, 0, ushort.MaxValue);

            _calibrationRangeMin = normalizedAnalogValue;
            // The starting range is one required span scaled by CalibrationStartRangeScale above
            // the current reading.
            _calibrationRangeMax = _calibrationRangeMin + (_calibrationRangeNeeded * rangeInfo.CalibrationStartRangeScale);

            // MinCalibration is set above the reading and MaxCalibration to 0, so the first sample
            // pulls both to the reading and the span starts near zero.
            _normalizedCalibrationDict[PedalCalibration.MinCalibration] = _calibrationRangeMax;
            _normalizedCalibrationDict[PedalCalibration.MaxCalibration] = 0f;

            _calibrationRangeMinForExtendedArea = _calibrationRangeMin + _calibrationRangeNeeded;

            _isCalibrating = true;
        }

        public void StopCalibrationMode()
        {
            // Resets the extended-area factor; clearing _isCalibrating sends later samples to
            // SetRegularInput.
            calibrationBarHandler.SetExtendedAreaFactor(0);

            _isCalibrating = false;
        }

        public void SetInputData(HandbrakeInputHolder pedalInputHolder)
        {
            if (_isCalibrating)
            {
                SetCalibrationData(pedalInputHolder);
            }
            else
            {
                SetRegularInput(pedalInputHolder);
            }
        }

        private void SetRegularInput(HandbrakeInputHolder pedalInputHolder)
        {
            float normalizedInputGamepad = NormalizationUtil.GetNormalizedValue(pedalInputHolder.gamepad, 0, ushort.MaxValue);
            // Upper deadzone boundary measured from the bottom; for example, OuterDeadzone 0.1
            // gives 0.9.
            float gamepadUpperDeadzone = 1 - _normalizedCalibrationDict[PedalCalibration.OuterDeadzone];
            float primaryAreaTopEnd = normalizedInputGamepad;
            // A zero gamepad value skips GetRawValue and stays 0, which the Mathf.Max below turns
            // into a zero-width primary area at the inner deadzone.
            if (normalizedInputGamepad > 0)
            {
                primaryAreaTopEnd = NormalizationUtil.GetRawValue(normalizedInputGamepad, _normalizedCalibrationDict[PedalCalibration.InnerDeadzone], gamepadUpperDeadzone);
            }
            // The primary area runs from the inner deadzone up to the mapped gamepad position and
            // never drops below its start.
            calibrationBarHandler.SetArea(dictInputAreaIndex[PedalInputArea.Primary],
                _normalizedCalibrationDict[PedalCalibration.InnerDeadzone],
                Mathf.Max(primaryAreaTopEnd, _normalizedCalibrationDict[PedalCalibration.InnerDeadzone]));

            float normalizedInputCalibration = NormalizationUtil.GetNormalizedValue(pedalInputHolder.calibrated, 0, ushort.MaxValue);
            // The low deadzone area fills with the calibrated input until it reaches the inner
            // deadzone; for example, inner 0.1 and input 0.04 gives 0..0.04.
            calibrationBarHandler.SetArea(dictInputAreaIndex[PedalInputArea.DeadzoneLow],
                0,
                Mathf.Min(_normalizedCalibrationDict[PedalCalibration.InnerDeadzone], normalizedInputCalibration));

            // The high deadzone area only grows once gamepad output is saturated at 1; otherwise
            // it stays zero-width at the upper boundary.
            if (normalizedInputGamepad >= 1)
            {
                calibrationBarHandler.SetArea(dictInputAreaIndex[PedalInputArea.DeadzoneHigh],
                    gamepadUpperDeadzone,
                    Mathf.Max(gamepadUpperDeadzone, normalizedInputCalibration));
            }
            else
            {
                calibrationBarHandler.SetArea(dictInputAreaIndex[PedalInputArea.DeadzoneHigh], gamepadUpperDeadzone, gamepadUpperDeadzone);
            }

            SetInputTextString(GetInputPercentageText(normalizedInputGamepad));
        }

        /// <summary>
        /// Shows one decimal only just above 0 or just below 100. For example, 0.9955 gives 99.5%,
        /// 0.0004 gives thousandths 0, which is bumped to 1 and shows 0.1%, and 0.5 shows 50%.
        /// </summary>
        private string GetInputPercentageText(float percentage)
        {
            _inputTempPercentage = percentage * 100;
            _inputThousandsPercentage = (int)(percentage * 1000);

            bool shouldShowDecimal = (_inputTempPercentage is > 99f and < 100f) || (_inputTempPercentage is < 1 and > 0);
            if (shouldShowDecimal)
            {
                // Keeps a tiny nonzero input from showing 0%, which would look the same as no
                // input.
                if (_inputThousandsPercentage == 0)
                {
                    _inputThousandsPercentage++;
                }

                // InvariantCulture keeps a dot as the decimal separator whatever the system locale
                // is.
                _inputString = (_inputThousandsPercentage / 10f).ToString(CultureInfo.InvariantCulture) + "%";
            }
            else
            {
                _inputString = ((int)_inputTempPercentage) + "%";
            }

            return _inputString;
        }

        public void SetCalibrationData(HandbrakeInputHolder pedalInputHolder)
        {
            // With extended values, a change in the reported sensor limits first resets the stored
            // min or max so they rebuild from new readings.
            if (_extendedAnalogValues)
            {
                CheckSensorValuesForCalibration(pedalInputHolder);
            }

            float normalizedInput = NormalizationUtil.GetNormalizedValue(_extendedAnalogValues ? pedalInputHolder.filtered : pedalInputHolder.raw, 0, ushort.MaxValue);
            // All four bounds only ever widen within a pass; a reading outside them replaces the
            // old limit.
            if (normalizedInput < _calibrationRangeMin)
            {
                _calibrationRangeMin = normalizedInput;
            }

            if (normalizedInput > _calibrationRangeMax)
            {
                _calibrationRangeMax = normalizedInput;
            }

            if (normalizedInput < _normalizedCalibrationDict[PedalCalibration.MinCalibration])
            {
                _normalizedCalibrationDict[PedalCalibration.MinCalibration] = normalizedInput;
            }

            if (normalizedInput > _normalizedCalibrationDict[PedalCalibration.MaxCalibration])
            {
                _normalizedCalibrationDict[PedalCalibration.MaxCalibration] = normalizedInput;
            }

            // Once the observed span is wide enough, the button is enabled and the warning hidden;
            // nothing here disables them again during the pass.
            if (_normalizedCalibrationDict[PedalCalibration.MaxCalibration] - _normalizedCalibrationDict[PedalCalibration.MinCalibration] >= _calibrationRangeNeeded)
            {
                SetButtonInteractable(true);
                SetWarningMessageActive(false);
            }

            // Both the current reading and the stored max are expressed as positions between
            // MinCalibration and _calibrationRangeMax for the input slider and the primary area.
            float calibratedPercent = NormalizationUtil.GetNormalizedValue(normalizedInput, _normalizedCalibrationDict[PedalCalibration.MinCalibration], _calibrationRangeMax, true);
            float calibratedPercentRange = NormalizationUtil.GetNormalizedValue(_normalizedCalibrationDict[PedalCalibration.MaxCalibration], _normalizedCalibrationDict[PedalCalibration.MinCalibration], _calibrationRangeMax, true);

            calibrationBarHandler.SetArea(dictInputAreaIndex[PedalInputArea.Primary],
                0,
                calibratedPercentRange);

            // Deadzone areas are hidden while calibrating, so the bar shows only the captured
            // range.
            calibrationBarHandler.SetArea(dictInputAreaIndex[PedalInputArea.DeadzoneLow], 0, 0);
            calibrationBarHandler.SetArea(dictInputAreaIndex[PedalInputArea.DeadzoneHigh], 0, 0);

            // If the sample's position above the threshold, rescaled to the 0–1 span, is below the
            // required span, the threshold moves up to the current range max.
            if (NormalizationUtil.GetNormalizedValue(normalizedInput, _calibrationRangeMinForExtendedArea, 1.0f, true) < _calibrationRangeNeeded)
            {
                _calibrationRangeMinForExtendedArea = _calibrationRangeMax;
            }

            SetCalibrationInputSliderValue(calibratedPercent);
            SetCalibrationInputSliderTextRangeValue(calibratedPercent, calibratedPercentRange);

            // Pressure and current-max readouts exist only for the Throttle pin.
            if (pedalPin == PedalPin.Throttle)
            {
                SetBrakePressureText(normalizedInput);

                // The readout is refreshed when the stored max has grown past the last value
                // shown, after a reset sets _lastValueNorm to -1, or when the range position falls
                // below MinCalibration.
                if (_lastValueNorm < _normalizedCalibrationDict[PedalCalibration.MaxCalibration] || _lastValueNorm < calibratedPercentRange || calibratedPercentRange < _normalizedCalibrationDict[PedalCalibration.MinCalibration])
                {
                    SetCurrentMaxCalibrationText(_normalizedCalibrationDict[PedalCalibration.MaxCalibration]);
                    SetCurrentCalibrationMaxValue(calibratedPercentRange);
                    _lastValueNorm = _normalizedCalibrationDict[PedalCalibration.MaxCalibration];
                }
            }
        }

        private void CheckSensorValuesForCalibration(HandbrakeInputHolder pedalInputHolder)
        {
            float normalizedSensorMaxInput = NormalizationUtil.GetNormalizedValue(pedalInputHolder.sensorMax, 0, ushort.MaxValue);
            // Exact float comparison detects any change in the reported sensor max; on change,
            // MaxCalibration drops to 0 so the next sample sets it.
            if (_normalizedCalibrationDict[PedalCalibration.SensorMax] != normalizedSensorMaxInput)
            {
                _normalizedCalibrationDict[PedalCalibration.SensorMax] = normalizedSensorMaxInput;
                _normalizedCalibrationDict[PedalCalibration.MaxCalibration] = 0;
            }

            float normalizedSensorMinInput = NormalizationUtil.GetNormalizedValue(pedalInputHolder.sensorMin, 0, ushort.MaxValue);
            if (_normalizedCalibrationDict[PedalCalibration.SensorMin] != normalizedSensorMinInput)
            {
                _normalizedCalibrationDict[PedalCalibration.SensorMin] = normalizedSensorMinInput;
                // On a sensor min change, MinCalibration resets to 1, the top of the scale, so the
                // next sample lowers it to the reading.
                _normalizedCalibrationDict[PedalCalibration.MinCalibration] = 1;
            }
        }

        public void SetMaxCalibrationSubTitleText(bool init = false)
        {
            float normalizedInput = _normalizedCalibrationDict[PedalCalibration.MaxCalibration];
            string s = GetInputValueString(normalizedInput);
            calibrationBarHandler.subTitleInputText.text = s;
        }

        public void SetDimnessMaxCalibrationSubTitleText(bool dim)
        {
            calibrationBarHandler.subTitleInputText.color = dim ? ColorStyleUtil.GetColorFromStyle(ColorStyleNames.TEXTSUBTLE) : ColorStyleUtil.GetColorFromStyle(ColorStyleNames.TEXTNORMAL);
        }

        private float GetMaxCalibration()
        {
            // First throws InvalidOperationException if the current handbrake has no analog pin
            // whose number matches Throttle.
            return NormalizationUtil.GetNormalizedValue(MediatorHandbrakeMaster.CurrentHandbrake.AnalogSettings.AnalogPins.First(x => x.pinNumber == (int)PedalPin.Throttle).CalibrationMax, 0, ushort.MaxValue);
        }

        private float GetMinCalibration()
        {
            return NormalizationUtil.GetNormalizedValue(MediatorHandbrakeMaster.CurrentHandbrake.AnalogSettings.AnalogPins.First(x => x.pinNumber == (int)PedalPin.Throttle).CalibrationMin, 0, ushort.MaxValue);
        }

        public void SetBrakePressureText(float normalizedInput)
        {
            calibrationBarHandler.valueInputSliderText.text = GetInputValueString(normalizedInput);
        }

        public void SetCurrentMaxCalibrationText(float normalizedInput)
        {
            calibrationBarHandler.currentMaxCalibrationText.text = GetInputValueString(normalizedInput);
        }

        /// <summary>
        /// Scales a fraction to a whole 0-based value within the pin's calibration range, rounding
        /// half up and clamping below at 0. For example, with range 0.1..0.9 and input 0.5,
        /// 0.4/0.8*100+0.5 gives 50.
        /// </summary>
        private int GetNormalizedValueOfRange(float normalizedInput, PedalPin pin, PedalCalibrationRangeInfo rangeInfo = null)
        {
            if (rangeInfo == null)
            {
                rangeInfo = MediatorHandbrakeMaster.GetHandbrakePinRangeInfo(pin);
            }

            float range = ((normalizedInput - rangeInfo.CalibrationRangeMin) / (rangeInfo.CalibrationRangeMax - rangeInfo.CalibrationRangeMin) * 100) + 0.5f;
            if (range < 0)
            {
                range = 0;
            }

            return (int)range;
        }

        private string GetInputValueString(float normalizedInput)
        {
            // When the observed minimum is below the range info's minimum, both ends shift down by
            // the same offset so the width is kept. For example, with min 0.2 and observed 0.15, a
            // max of 0.9 becomes 0.85.
            PedalCalibrationRangeInfo rangeInfo = MediatorHandbrakeMaster.GetHandbrakePinRangeInfo(PedalPin.Throttle);
            float offset = 0;
            if (_calibrationRangeMin < rangeInfo.CalibrationRangeMin)
            {
                offset = rangeInfo.CalibrationRangeMin - _calibrationRangeMin;
                rangeInfo.CalibrationRangeMin = _calibrationRangeMin;
            }

            rangeInfo.CalibrationRangeMax -= offset;

            // A null current handbrake counts as not using bar, so the value is shown without a
            // unit.
            bool usesBar = CurrentHandbrake?.UsesBar() ?? false;

            int normalized = GetNormalizedValueOfRange(normalizedInput, PedalPin.Throttle, rangeInfo);
            return $"{normalized}" + (usesBar ? " bar" : "");
        }

        public void CheckPedalMapWarning(int pedalPin)
        {
            if (MediatorHandbrakeMaster.CurrentHandbrake == null)
            {
                return;
            }

            // The pin number indexes AnalogPins directly, and Last() throws on an empty response
            // curve.
            bool curveIsActive = MediatorHandbrakeMaster.CurrentHandbrake.AnalogSettings.AnalogPins[pedalPin].ResponseCurveActive;
            ushort topValue = MediatorHandbrakeMaster.CurrentHandbrake.AnalogSettings.AnalogPins[pedalPin].ResponseCurve.Last();
            // Shows the warning when an active response curve's final point is below
            // ushort.MaxValue, so mapped output cannot reach full scale.
            if (curveIsActive && topValue < ushort.MaxValue)
            {
                SetPedalMapsWarningActive(true);
            }
            else
            {
                SetPedalMapsWarningActive(false);
            }
        }

        private void SetPedalMapsWarningActive(bool state)
        {
            calibrationBarHandler.SetPedalMapsWarningActive(state);
        }

        private void SetCalibrationInputSliderValue(float value)
        {
            calibrationBarHandler.SetInputSliderValue(value);
        }

        private void SetCalibrationInputSliderTextRangeValue(float value, float maxRange)
        {
            calibrationBarHandler.SetInputSliderValueTextFadeRange(value, maxRange);
        }

        private void ResetCurrentCalibrationMaxValue()
        {
            _lastValueNorm = -1;
        }

        private void SetCurrentCalibrationMaxValue(float value)
        {
            calibrationBarHandler.SetCurrentMaxCalibrationSliderValue(value);
        }

        public void SetCanvasGroupState(bool state)
        {
            calibrationBarHandler.SetCanvasGroupState(state);
        }

        public void SetButtonText(string text, bool cancelButton = false)
        {
            calibrationBarHandler.SetButtonText(text, cancelButton);
        }

        public void SetInputTextActive(bool state)
        {
            calibrationBarHandler.SetInputValueTextActive(state);
        }

        public void SetCurrentMaxValueTextActive(bool state)
        {
            if (pedalPin == PedalPin.Throttle)
            {
                calibrationBarHandler.SetCurrentMaxCalibrationTextActive(state);
            }
        }

        private void SetInputTextString(string s)
        {
            calibrationBarHandler.SetInputValueString(s);
        }

        public void SetButtonActive(bool state, bool cancelButton = false)
        {
            calibrationBarHandler.SetButtonActive(state, cancelButton);
        }

        public void SetButtonInteractable(bool state, bool cancelButton = false)
        {
            calibrationBarHandler.SetButtonInteractable(state, cancelButton);
        }

        public void SetDeadzoneSliderText(string str, bool deadzoneMaxSlider = false)
        {
            calibrationBarHandler.SetValueString(str, deadzoneMaxSlider);
        }

        public void SetDeadzoneSliderActive(bool state, bool deadzoneMaxSlider = false)
        {
            calibrationBarHandler.SetSliderActive(state, deadzoneMaxSlider);
        }

        public void SetCalibrationInputSliderActive(bool state)
        {
            calibrationBarHandler.SetInputSliderActive(state);
        }

        public void SetCalibrationInputSliderTextActive(bool state)
        {
            if (pedalPin == PedalPin.Throttle)
            {
                calibrationBarHandler.SetInputSliderTextActive(state);
            }
        }

        public void SetWarningMessageActive(bool state)
        {
            calibrationBarHandler.calibrationMessageHandler.gameObject.SetActive(state);
            // The message body and the bar unit are shown only for the Throttle pin; UsesBar is
            // called only when the earlier conditions are true.
            calibrationBarHandler.calibrationMessageHandler.SetShowMessageBody(state && pedalPin == PedalPin.Throttle);
            calibrationBarHandler.calibrationMessageHandler.SetUsesBar(state && pedalPin == PedalPin.Throttle && CurrentHandbrake.UsesBar());
        }

        public void SetTitleMessageActive(bool state)
        {
            // This also toggles the whole message object, so passing false hides any visible
            // warning too.
            calibrationBarHandler.calibrationMessageHandler.gameObject.SetActive(state);
            if (state)
            {
                calibrationBarHandler.calibrationMessageHandler.titleText.gameObject.SetActive(true);
            }
            else
            {
                calibrationBarHandler.calibrationMessageHandler.titleText.gameObject.SetActive(false);
            }
        }

        private ushort GetFirmwareDeadzoneData(PedalCalibration type)
        {
            if (type != PedalCalibration.InnerDeadzone && type != PedalCalibration.OuterDeadzone)
            {
                return 0;
            }

            // Deadzones go to firmware as whole percents rounded half up; for example, 0.123 gives
            // 12.3 + 0.5 = 12.8, which becomes 12. Other keys return 0.
            return (ushort)((_normalizedCalibrationDict[type] * 100) + 0.5f);
        }

        public ushort GetFirmwareData(PedalCalibration type)
        {
            // Converts a fraction back to the ushort scale with rounding; for example, 0.25*65535
            // + 0.5 = 16384.25, which becomes 16384.
            return (ushort)((_normalizedCalibrationDict[type] * ushort.MaxValue) + 0.5f);
        }

        public int GetUIData(PedalCalibration type)
        {
            // Unlike the firmware conversions this truncates, so 0.129 gives 12, not 13.
            return (int)(_normalizedCalibrationDict[type] * 100);
        }

        public void SetCalibrationBarGameObjectActive(bool state)
        {
            calibrationBarHandler.gameObject.SetActive(state);
        }

        /// <summary>
        /// Listeners are appended with no duplicate check, so an action added twice runs twice per
        /// event.
        /// </summary>
        public void AddOnDeadzoneChangedAction(Action<PedalCalibration, PedalPin, ushort> action)
        {
            _deadzoneSliderChangedActionList.Add(action);
        }

        public void AddOnDeadzoneDragEndAction(Action<PedalCalibration, PedalPin, ushort> action)
        {
            _deadzoneSliderDragEndActionList.Add(action);
        }

        public void AddCalibrationButtonOnClickAction(Action<PedalPin> action)
        {
            _calibrationButtonOnClickActionList.Add(action);
        }

        public void AddCancelButtonOnClickAction(Action<PedalPin> action)
        {
            _cancelButtonOnClickActionList.Add(action);
        }
    }
}
