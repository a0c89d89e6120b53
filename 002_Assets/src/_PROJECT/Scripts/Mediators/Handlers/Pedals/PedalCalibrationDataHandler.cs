/*
 * Keeps one pedal's calibration and deadzone values as normalized 0–1 floats and drives a
 * CalibrationBarHandler UI from them. Init must run first: it stores the pin, prepares the value
 * dictionary, creates the deadzone bar areas and subscribes to the bar's slider and button events.
 * Those events update the dictionary and pass the pin and a rounded value to the action lists that
 * callers register through the Add...Action methods. SetInputData receives live pedal readings.
 * Between EnterCalibrationMode and StopCalibrationMode it sends them to the calibration tracker,
 * which widens the observed min/max; otherwise it sends them to the regular area display.
 * GetFirmwareData, GetUIData and GetFirmwareDeadzoneData turn stored values back into ushort or
 * percent.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Assets.Race_Hub_Scripts.Utils;
using Mediators.Pedals;
using MyBox;
using Race_Hub_Scripts.MelteNo.DataObjects;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Mediators.Handlers.Pedals
{
	[Serializable]
	public class PedalCalibrationDataHandler
	{
		/// <summary>
		/// Values per PedalCalibration key, all normalized: deadzones as a fraction of 100,
		/// calibration and sensor values as a fraction of 65535. Reads use the indexer, which
		/// throws on an absent key, so Init runs PopulateMissingEnumEntriesWithDefault before
		/// anything reads it.
		/// </summary>
		private Dictionary<PedalCalibration, float> _normalizedCalibrationDict = new Dictionary<PedalCalibration, float>();
		/// <summary>
		/// Called on every deadzone slider move with the deadzone key, the pin and the
		/// whole-percent value.
		/// </summary>
		private List<Action<PedalCalibration, PedalPin, ushort>> _deadzoneSliderChangedActionList = new List<Action<PedalCalibration, PedalPin, ushort>>();
		/// <summary>
		/// Same arguments as the changed list, but called only when a slider drag ends.
		/// </summary>
		private List<Action<PedalCalibration, PedalPin, ushort>> _deadzoneSliderDragEndActionList = new List<Action<PedalCalibration, PedalPin, ushort>>();
		private List<Action<PedalPin>> _calibrationButtonOnClickActionList = new List<Action<PedalPin>>();
		private List<Action<PedalPin>> _cancelButtonOnClickActionList = new List<Action<PedalPin>>();
		/// <summary>
		/// Bar area index per input area. Primary is fixed at 0; the two deadzone areas use the
		/// indices returned by AddArea.
		/// </summary>
		private Dictionary<PedalInputArea, int> dictInputAreaIndex = new Dictionary<PedalInputArea, int>();

		[SerializeField] private CalibrationBarHandler calibrationBarHandler;
		private bool initialized;

		private PedalPin pedalPin;

		/// <summary>
		/// Normalized bounds of the observed input. In calibration mode they only widen, and
		/// GetInputValueString uses the minimum to shift the brake display range.
		/// </summary>
		private float _calibrationRangeMin;
		private float _calibrationRangeMax;
		private float _calibrationRangeMinForExtendedArea;
		/// <summary>
		/// Normalized minimum travel (MaxCalibration − MinCalibration) that enables the calibration
		/// button.
		/// </summary>
		private float _calibrationRangeNeeded;
		private bool _isCalibrating;
		private bool _extendedAnalogValues;
		private int _inputThousandsPercentage;
		private float _inputTempPercentage;
		private string _inputString;
		/// <summary>
		/// −1 is below any normalized value, so the first brake update after a reset always
		/// refreshes the current-max text.
		/// </summary>
		private float _lastValueNorm = -1;

		public void Init(PedalPin pin)
		{
			pedalPin = pin;
			_normalizedCalibrationDict.PopulateMissingEnumEntriesWithDefault();
			initialized = true;

			// Primary is not added, so index 0 refers to an area the bar already has.
			dictInputAreaIndex[PedalInputArea.Primary] = 0;
			dictInputAreaIndex[PedalInputArea.DeadzoneLow] = calibrationBarHandler.AddArea(ColorStyleNames.PRIMARYBACKGROUND);
			dictInputAreaIndex[PedalInputArea.DeadzoneHigh] = calibrationBarHandler.AddArea(ColorStyleNames.PRIMARYBACKGROUND);

			// Collapses every area to zero width so nothing is drawn before the first input
			// arrives.
			foreach (KeyValuePair<PedalInputArea, int> kvp in dictInputAreaIndex)
			{
				calibrationBarHandler.SetArea(kvp.Value, 0f, 0f);
			}

			// Subscribing last means callbacks can only arrive after pedalPin and the area indices
			// exist.
			SubscribeToCalibrationBarHandlerEvents();
		}

		public void SetPedalCalibrationValues(AnalogPin pin)
		{
			// Padding widens the stored min/max beyond the pin's calibration. For example,
			// CalibrationMin 6553 gives a range minimum of about 0.1, and the padding value is
			// subtracted before normalizing.
			var rangeInfo = MediatorPedalsMaster.GetPedalPinRangeInfo(pedalPin);
			_calibrationRangeMin = NormalizationUtil.GetNormalizedValue(pin.CalibrationMin, 0, 65535);
			_calibrationRangeMax = NormalizationUtil.GetNormalizedValue(pin.CalibrationMax, 0, 65535);
			_normalizedCalibrationDict[PedalCalibration.MinCalibration] = NormalizationUtil.GetNormalizedValue(pin.CalibrationMin - rangeInfo.CalibrationPaddingMinVal, 0, 65535, true);
			_normalizedCalibrationDict[PedalCalibration.MaxCalibration] = NormalizationUtil.GetNormalizedValue(pin.CalibrationMax + rangeInfo.CalibrationPaddingMaxVal, 0, 65535, true);
		}

		private void SubscribeToCalibrationBarHandlerEvents()
		{
			calibrationBarHandler.AddCalibrationBarChangedAction(OnDeadzoneLowSliderChanged);
			calibrationBarHandler.AddCalibrationBarTopChangedAction(OnDeadzoneHighSliderChanged);
			calibrationBarHandler.AddCalibrationBarOnDragEndAction(OnDeadzoneLowSliderDragEnd);
			calibrationBarHandler.AddCalibrationBarTopOnDragEndAction(OnDeadzoneHighSliderDragEnd);
			calibrationBarHandler.AddButtonCalibrationClickedAction(OnCalibrationButtonOnClick);
			calibrationBarHandler.AddButtonCancelClickedAction(OnCancelButtonOnClick);
			// These two registrations also reset _lastValueNorm whenever calibration starts or is
			// cancelled, so the brake max text starts fresh.
			calibrationBarHandler.AddButtonCalibrationClickedAction(ResetCurrentCalibrationMaxValue);
			calibrationBarHandler.AddButtonCancelClickedAction(ResetCurrentCalibrationMaxValue);
		}

		/// <summary>
		/// The low (bottom) slider controls the inner deadzone and the top slider controls the
		/// outer one. The changed and drag-end handlers store the value the same way and differ
		/// only in which subscriber list they notify.
		/// </summary>
		private void OnDeadzoneLowSliderChanged(float value)
		{
			_normalizedCalibrationDict[PedalCalibration.InnerDeadzone] = value;
			_deadzoneSliderChangedActionList.RunActionListWithArguments(PedalCalibration.InnerDeadzone, pedalPin, GetFirmwareDeadzoneData(PedalCalibration.InnerDeadzone));
		}

		private void OnDeadzoneHighSliderChanged(float value)
		{
			_normalizedCalibrationDict[PedalCalibration.OuterDeadzone] = value;
			_deadzoneSliderChangedActionList.RunActionListWithArguments(PedalCalibration.OuterDeadzone, pedalPin, GetFirmwareDeadzoneData(PedalCalibration.OuterDeadzone));
		}

		private void OnDeadzoneLowSliderDragEnd(float value)
		{
			_normalizedCalibrationDict[PedalCalibration.InnerDeadzone] = value;
			_deadzoneSliderDragEndActionList.RunActionListWithArguments(PedalCalibration.InnerDeadzone, pedalPin, GetFirmwareDeadzoneData(PedalCalibration.InnerDeadzone));
		}

		private void OnDeadzoneHighSliderDragEnd(float value)
		{
			_normalizedCalibrationDict[PedalCalibration.OuterDeadzone] = value;
			_deadzoneSliderDragEndActionList.RunActionListWithArguments(PedalCalibration.OuterDeadzone, pedalPin, GetFirmwareDeadzoneData(PedalCalibration.OuterDeadzone));
		}

		/// <summary>
		/// Notifies subscribers first, then shows the warning and title; SetCalibrationData hides
		/// the warning again once enough travel is seen.
		/// </summary>
		private void OnCalibrationButtonOnClick()
		{
			_calibrationButtonOnClickActionList.RunActionListWithArguments(pedalPin);
			SetWarningMessageActive(true);
			SetTitleMessageActive(true);
		}

		private void OnCancelButtonOnClick()
		{
			_cancelButtonOnClickActionList.RunActionListWithArguments(pedalPin);
			SetWarningMessageActive(false);
		}

		/// <summary>
		/// value is a whole percent: 5 becomes 0.05. The value is stored before the switch, so even
		/// a key that throws has already been written. Min/Max calibration keys are stored without
		/// moving any slider.
		/// </summary>
		public void SetDeadzoneInUI(PedalCalibration type, ushort value)
		{
			var outValue = NormalizationUtil.GetNormalizedValue(value, 0, 100);
			_normalizedCalibrationDict[type] = outValue;
			switch (type)
			{
				case PedalCalibration.InnerDeadzone:
					// The third argument picks the slider: false for the low (inner) slider, true
					// for the top (outer) one.
					calibrationBarHandler.SetValue(outValue, true, false);
					break;

				case PedalCalibration.OuterDeadzone:
					calibrationBarHandler.SetValue(outValue, true, true);
					break;

				case PedalCalibration.MinCalibration:
				case PedalCalibration.MaxCalibration:
					break;

				default:
					throw new ArgumentOutOfRangeException(nameof(type), type, null);
			}
		}

		public void EnterCalibrationMode(PedalCalibrationRangeInfo rangeInfo, bool extendedAnalogValues, PedalInputHolder pedalInputHolder)
		{
			_extendedAnalogValues = extendedAnalogValues;
			// Extended analog uses the filtered reading, otherwise the raw one. This must match
			// the choice in SetCalibrationData so the start point and the tracked values share a
			// scale.
			var convertedValue = NormalizationUtil.GetNormalizedValue(_extendedAnalogValues ? pedalInputHolder.filtered : pedalInputHolder.raw, 0, ushort.MaxValue);
		
			_calibrationRangeNeeded = NormalizationUtil.GetNormalizedValue(rangeInfo.CalibrationRangeNeeded, 0, ushort.MaxValue);
			_calibrationRangeMin = convertedValue;
			// Example: a reading of 0.2, needed 0.1 and scale 0.5 give a range max of 0.25.
			_calibrationRangeMax = _calibrationRangeMin + (_calibrationRangeNeeded * rangeInfo.CalibrationStartRangeScale);
			// MinCalibration starts at the range max and MaxCalibration at 0, so the first
			// readings overwrite both. With the example above, any reading under 0.25 becomes the
			// new minimum.
			_normalizedCalibrationDict[PedalCalibration.MinCalibration] = _calibrationRangeMax;
			_normalizedCalibrationDict[PedalCalibration.MaxCalibration] = 0;

			// With the example above this is 0.3, the start plus the full required travel.
			_calibrationRangeMinForExtendedArea = _calibrationRangeMin + _calibrationRangeNeeded;
			_isCalibrating = true;
		}

		public void StopCalibrationMode()
		{
			calibrationBarHandler.SetExtendedAreaFactor(0f);
			_isCalibrating = false;
		}

		/// <summary>
		/// Every reading goes to exactly one path, chosen by the flag that EnterCalibrationMode
		/// sets and StopCalibrationMode clears.
		/// </summary>
		public void SetInputData(PedalInputHolder pedalInputHolder)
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

		private void SetRegularInput(PedalInputHolder pedalInputHolder)
		{
			//this is designed to set the graph to match the input area
			//of the firmware.
			float normGamepadValue = NormalizationUtil.GetNormalizedValue(pedalInputHolder.gamepad, 0, ushort.MaxValue);
			// Top of the usable span: with an outer deadzone of 0.1 the span ends at 0.9.
			float area2Max = 1 - _normalizedCalibrationDict[PedalCalibration.OuterDeadzone];
			float area1Max = normGamepadValue;
			// At zero output, area1Max stays 0; otherwise GetRawValue maps the output back into
			// the span between the inner deadzone and area2Max.
			if (normGamepadValue > 0)
			{
				area1Max = NormalizationUtil.GetRawValue(normGamepadValue, _normalizedCalibrationDict[PedalCalibration.InnerDeadzone], area2Max);
			}
			// Mathf.Max keeps the Primary end from falling below its start at the inner deadzone.
			calibrationBarHandler.SetArea(dictInputAreaIndex[PedalInputArea.Primary], _normalizedCalibrationDict[PedalCalibration.InnerDeadzone], Mathf.Max(area1Max, _normalizedCalibrationDict[PedalCalibration.InnerDeadzone]));

			float calibratedValueInput = NormalizationUtil.GetNormalizedValue(pedalInputHolder.calibrated, 0, ushort.MaxValue);
			// The low deadzone area fills with the calibrated input but never extends past the
			// inner deadzone.
			calibrationBarHandler.SetArea(dictInputAreaIndex[PedalInputArea.DeadzoneLow], 0, Mathf.Min(_normalizedCalibrationDict[PedalCalibration.InnerDeadzone], calibratedValueInput));
			// The high deadzone area grows only once the output is saturated at 1; otherwise it
			// has zero width at area2Max.
			if (normGamepadValue >= 1)
			{
				calibrationBarHandler.SetArea(dictInputAreaIndex[PedalInputArea.DeadzoneHigh], area2Max, Mathf.Max(area2Max, calibratedValueInput));
			}
			else
			{
				calibrationBarHandler.SetArea(dictInputAreaIndex[PedalInputArea.DeadzoneHigh], area2Max, area2Max);
			}

			SetInputTextString(GetInputPercentageText(normGamepadValue));
		}

		/// <summary>
		/// Shows one decimal only just inside 0% and 100%, and truncates to a whole percent
		/// elsewhere. For example, 0.9955 gives "99.5%", 0.004 gives "0.4%" and 0.5 gives "50%".
		/// </summary>
		private string GetInputPercentageText(float percentage)
		{
			_inputTempPercentage = percentage * 100;
			_inputThousandsPercentage = (int)(percentage * 1000);

			if ((_inputTempPercentage > 99f && _inputTempPercentage < 100f) ||
			    (_inputTempPercentage < 1f && _inputTempPercentage > 0f))
			{
				//Allow some leeway for the 99.9% and 0.1% range before switching to show it as individual numbers per percentage
				if (_inputThousandsPercentage == 0)
				{
					//If 0.5%, add one more to make it 0.6
					_inputThousandsPercentage++;
				}

				// InvariantCulture keeps a dot as the decimal separator whatever the system
				// locale.
				_inputString = ((float)_inputThousandsPercentage / 10).ToString(CultureInfo.InvariantCulture) + "%";
			}
			else
			{
				_inputString = ((int)_inputTempPercentage).ToString() + "%";
			}

			return _inputString;
		}

		public void SetCalibrationData(PedalInputHolder pedalInputHolder)
		{
			if (_extendedAnalogValues)
			{
				//PC analog does not have a response curve applied to it and has a range from 0-65535 unlike ProMini and Leonardo
				//which can have response curves that affect the input rate
				CheckSensorValuesForCalibration(pedalInputHolder);
			}

			// Readings are normalized over 0..65535 whatever the pedal type.
			var convertedValue = NormalizationUtil.GetNormalizedValue(_extendedAnalogValues ? pedalInputHolder.filtered : pedalInputHolder.raw, 0, ushort.MaxValue);
			if (convertedValue < _calibrationRangeMin)
			{
				_calibrationRangeMin = convertedValue;
			}

			if (convertedValue > _calibrationRangeMax)
			{
				_calibrationRangeMax = convertedValue;
			}

			if (convertedValue < _normalizedCalibrationDict[PedalCalibration.MinCalibration])
			{
				_normalizedCalibrationDict[PedalCalibration.MinCalibration] = convertedValue;
			}

			if (convertedValue > _normalizedCalibrationDict[PedalCalibration.MaxCalibration])
			{
				_normalizedCalibrationDict[PedalCalibration.MaxCalibration] = convertedValue;
			}

			// Nothing here disables the button again, so once the travel is reached the button
			// stays interactable for this session.
			if (_normalizedCalibrationDict[PedalCalibration.MaxCalibration] - _normalizedCalibrationDict[PedalCalibration.MinCalibration] >= _calibrationRangeNeeded)
			{
				//The bar was moved enough, enable the start button
				SetButtonInteractable(true);
				SetWarningMessageActive(false);
			}

			// valueNorm is the current reading's position between MinCalibration and the range
			// max; circleNorm is the same position for the highest reading so far.
			var valueNorm = NormalizationUtil.GetNormalizedValue(convertedValue,
			                                                      _normalizedCalibrationDict[PedalCalibration.MinCalibration],
			                                                      _calibrationRangeMax, true);
			var circleNorm = NormalizationUtil.GetNormalizedValue(_normalizedCalibrationDict[PedalCalibration.MaxCalibration],
			                                                       _normalizedCalibrationDict[PedalCalibration.MinCalibration],
			                                                       _calibrationRangeMax, true);
			// During calibration, Primary shows the reached span and both deadzone areas are
			// collapsed.
			calibrationBarHandler.SetArea(dictInputAreaIndex[PedalInputArea.Primary], 0, circleNorm);
			calibrationBarHandler.SetArea(dictInputAreaIndex[PedalInputArea.DeadzoneLow], 0, 0);
			calibrationBarHandler.SetArea(dictInputAreaIndex[PedalInputArea.DeadzoneHigh], 0, 0);

			// While the input sits less than the required travel above the extended-area minimum,
			// that minimum follows the range max.
			if (NormalizationUtil.GetNormalizedValue(convertedValue, _calibrationRangeMinForExtendedArea, 1, true) < _calibrationRangeNeeded)
			{
				//If the input (throttle) is still close to the minimum when calibrating then also set the upper
				//boundary the the calibration range, so it starts all at the end when this it true
				_calibrationRangeMinForExtendedArea = _calibrationRangeMax;
			}

			SetCalibrationInputSliderValue(valueNorm);
			SetCalibrationInputSliderTextRangeValue(valueNorm, circleNorm);

			if (pedalPin == PedalPin.Brake)
			{
				//Only the brake gets the vaue text and current MaxCalibration values
				SetBrakePressureText(convertedValue);

				// Refreshes only when the recorded max rises above the last shown value, when
				// circleNorm passes it, or when circleNorm drops below MinCalibration.
				// _lastValueNorm is then set to the shown max.
				if (_lastValueNorm < _normalizedCalibrationDict[PedalCalibration.MaxCalibration] || _lastValueNorm < circleNorm
				    || circleNorm < _normalizedCalibrationDict[PedalCalibration.MinCalibration])
				{
					//Set MaxCalibration
					//If MaxCalibration is set then the bars just yo-yo back and forth and show incorrect
					//MaxCalibration, so only update the current MaxCalibration text as long as it goes up, or see when
					//circle is either below the MaxCalibration value, or resets
					SetCurrentMaxCalibrationText(_normalizedCalibrationDict[PedalCalibration.MaxCalibration]);
					SetCurrentCalibrationMaxValue(circleNorm);
					_lastValueNorm = _normalizedCalibrationDict[PedalCalibration.MaxCalibration];
				}
			}
		}

		/// <summary>
		/// The sensor limits are compared as exact floats. A change in sensorMax resets
		/// MaxCalibration to 0 and a change in sensorMin resets MinCalibration to 1, so the next
		/// readings rebuild that end of the range.
		/// </summary>
		private void CheckSensorValuesForCalibration(PedalInputHolder pedalInputHolder)
		{
			//if the max/min sensor value has changed then reset the minrange value to get the new range
			float sensorMaxNormValue = NormalizationUtil.GetNormalizedValue(pedalInputHolder.sensorMax, 0, ushort.MaxValue);
			if (_normalizedCalibrationDict[PedalCalibration.SensorMax] != sensorMaxNormValue)
			{
				_normalizedCalibrationDict[PedalCalibration.SensorMax] = sensorMaxNormValue;
				_normalizedCalibrationDict[PedalCalibration.MaxCalibration] = 0; //Reset max value as Min value
				//not being reset when moving the input down
			}

			float sensorMinNormValue = NormalizationUtil.GetNormalizedValue(pedalInputHolder.sensorMin, 0, ushort.MaxValue);
			if (_normalizedCalibrationDict[PedalCalibration.SensorMin] != sensorMinNormValue)
			{
				_normalizedCalibrationDict[PedalCalibration.SensorMin] = sensorMinNormValue;
				_normalizedCalibrationDict[PedalCalibration.MinCalibration] = 1.0f; //Reset min value, as Max
				//may be stuck on last value
			}
		}

		public void SetMaxCalibrationSubTitleText(bool init = false)
		{
			// Shows the recorded MaxCalibration in brake display units (see GetInputValueString).
			var valueNorm = _normalizedCalibrationDict[PedalCalibration.MaxCalibration];
			var currentText = GetInputValueString(valueNorm);

			calibrationBarHandler.subTitleInputText.text = currentText;
		}


		public void SetDimnessMaxCalibrationSubTitleText(bool dim)
		{
			calibrationBarHandler.subTitleInputText.color = dim ? ColorStyleUtil.GetColorFromStyle(ColorStyleNames.TEXTSUBTLE) : ColorStyleUtil.GetColorFromStyle(ColorStyleNames.TEXTNORMAL);
		}


		public void SetSubTitleTextEnabled(bool state)
		{
			calibrationBarHandler.subTitleInputText.enabled = state;
		}


		private float GetMaxCalibration()
		{
			// First throws if the current pedal has no analog pin with pinNumber 1.
			return NormalizationUtil.GetNormalizedValue(MediatorPedalsMaster.CurrentPedal.AnalogSettings.AnalogPins.First(x => x.pinNumber == 1).CalibrationMax, 0, 65535);
		}

		private float GetMinCalibration()
		{
			return NormalizationUtil.GetNormalizedValue(MediatorPedalsMaster.CurrentPedal.AnalogSettings.AnalogPins.First(x => x.pinNumber == 1).CalibrationMin, 0, 65535);
		}

		public void SetBrakePressureText(float normalizedInput)
		{
			calibrationBarHandler.valueInputSliderText.text = GetInputValueString(normalizedInput);
		}


		/// <summary>
		/// Same as for Text function above, but with different Argument in
		/// order to only record the current MaxCalibration value, and not as
		/// a text in the middle of the slider
		/// </summary>
		/// <param name="normalizedInput"></param>
		public void SetCurrentMaxCalibrationText(float normalizedInput)
		{
			calibrationBarHandler.currentMaxCalibrationText.text = GetInputValueString(normalizedInput);
		}

		/// <summary>
		/// Maps the input linearly onto 0–100 across the range and adds 0.5 so the int cast rounds.
		/// Negative results are clamped to 0, with no upper clamp. Example: range 0.1–0.9 and input
		/// 0.5 give 50.5, which becomes 50.
		/// </summary>
		private int GetNormalizedValueOfRange(float normalizedInput, PedalPin pin, PedalCalibrationRangeInfo rangeInfo = null)
		{
			rangeInfo ??= MediatorPedalsMaster.GetPedalPinRangeInfo(pin);
			var valueTemp = ((normalizedInput - rangeInfo.CalibrationRangeMin) / (rangeInfo.CalibrationRangeMax - rangeInfo.CalibrationRangeMin)) * 100f + 0.5f;
			if (valueTemp < 0)
				valueTemp = 0;
			return (int)(valueTemp);
		}

		private string GetInputValueString(float normalizedInput)
		{
			// Always uses the brake's range, whichever pin this handler serves.
			var originalRangeInfo = MediatorPedalsMaster.GetPedalPinRangeInfo(PedalPin.Brake);
			var shift = 0f;
			//For fresh calibration, the lower bound seems not to be 0, but something higher?
			if (_calibrationRangeMin < originalRangeInfo.CalibrationRangeMin)
			{
				shift = originalRangeInfo.CalibrationRangeMin - _calibrationRangeMin;
				originalRangeInfo.CalibrationRangeMin = _calibrationRangeMin;
			}

			originalRangeInfo.CalibrationRangeMax -= shift;
			// A null CurrentPedal gives no " bar" suffix.
			bool usesBarMode = MediatorPedalsMaster.CurrentPedal?.UsesBar() ?? false;

			//normalizedInput is an input from 0.0 to 1.0, so that means a range of 0-100
			//so that 0.1 = % 10. And % 100 is 1.0
			//in order to retrieve the actual int value, the returned float value of GetNormalizedValueOfRange has to be causted to integer
			int outputValue = GetNormalizedValueOfRange(normalizedInput, PedalPin.Brake, originalRangeInfo);
			return string.Format("{0}", outputValue) + (usesBarMode ? " bar" : "");
		}

		public void CheckPedalMapWarning(int pedalPin)
		{
			// pedalPin is used directly as an index into AnalogPins.
			var hasCustomResponseCurve = MediatorPedalsMaster.CurrentPedal.AnalogSettings.AnalogPins[pedalPin].ResponseCurveActive;
			var responseCurve = MediatorPedalsMaster.CurrentPedal.AnalogSettings.AnalogPins[pedalPin].ResponseCurve;
			//Closes at 65535 * 1 = same value as ushort.max, to be able to compare the value as ushort
			ushort activation = responseCurve.Last();
			if (hasCustomResponseCurve && activation < ushort.MaxValue)
			{
				//Since the value can be set by the user through the editor
				//this has to be checked against the current response curve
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
			_lastValueNorm = -1f;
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
			if (pedalPin == PedalPin.Brake)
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
			if (pedalPin == PedalPin.Brake)
			{
				calibrationBarHandler.SetInputSliderTextActive(state);
			}
		}

		/// <summary>
		/// The message body appears only for the brake, and the bar unit only for a brake on a
		/// pedal that uses bar. The &amp;&amp; short-circuit means UsesBar is called only when both
		/// earlier conditions hold.
		/// </summary>
		public void SetWarningMessageActive(bool state)
		{
			calibrationBarHandler.calibrationMessageHandler.gameObject.SetActive(state);
			calibrationBarHandler.calibrationMessageHandler.SetShowMessageBody(state && pedalPin == PedalPin.Brake);
			calibrationBarHandler.calibrationMessageHandler.SetUsesBar(state && pedalPin == PedalPin.Brake && MediatorPedalsMaster.CurrentPedal.UsesBar());
		}

		public void SetTitleMessageActive(bool state)
		{
			// Uses the same message object as the warning, so hiding the title here also hides any
			// warning shown with it.
			calibrationBarHandler.calibrationMessageHandler.gameObject.SetActive(state);

			//Show or hide the title together with the message
			if (state)
			{
				calibrationBarHandler.calibrationMessageHandler.titleText.gameObject.SetActive(true);
			}
			else
			{
				calibrationBarHandler.calibrationMessageHandler.titleText.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Example: an inner deadzone of 0.126 gives 13.1, which truncates to 13. Keys other than
		/// the deadzones give 0.
		/// </summary>
		private ushort GetFirmwareDeadzoneData(PedalCalibration type)
		{
			if (type is PedalCalibration.InnerDeadzone or PedalCalibration.OuterDeadzone)
			{
				//Round to the nearest whole percentage
				return (ushort)(_normalizedCalibrationDict[type] * 100 + 0.5f);
			}

			return 0;
		}

		public ushort GetFirmwareData(PedalCalibration type)
		{
			// Rounds to the nearest step of 65535: 0.5 becomes 32768.
			return (ushort)(_normalizedCalibrationDict[type] * ushort.MaxValue + 0.5f);
		}

		public int GetUIData(PedalCalibration type)
		{
			// Truncates rather than rounds: 0.129 gives 12.
			return (int)(_normalizedCalibrationDict[type] * 100);
		}

		public void SetCalibrationBarGameObjectActive(bool state)
		{
			calibrationBarHandler.gameObject.SetActive(state);
		}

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
