/*
 * Connects a response-curve graph editor to pedal firmware data and to live pedal bars. Init must
 * run first: it stores the pin, starts the component handler, registers the edit callbacks and
 * wires the preset buttons to linear, exponential and logarithmic tweens. On a graph edit the
 * curve is sampled at 101 evenly spaced inputs into a shared buffer, converted to 0..65535 values
 * and passed with the pin to the edited listeners. An edit end also calls the edit-end listeners.
 * Presets rewrite the curve, and edits update which preset button is lit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Race_Hub_Scripts.Services.Analog;
using UI.Button;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;
using UtilsGeneric;
using Mediators;

namespace Mediators.Handlers.Pedals
{
    [Serializable]
    public class PedalMapDataHandler : MonoBehaviour
    {
        [SerializeField] private PedalMapComponentHandler componentHandler;
        [SerializeField] private GameObject pedalMapWarning;

        private PedalPin _pedalPin;
        [SerializeField] private List<ButtonPedalMapPresetHandler> _presetHandlers;

        [SerializeField] private RectTransform inputBarRect;
        [SerializeField] private RectTransform outputBarRect;
        [SerializeField] private RectTransform arrowRect;
        public RectTransform barParentRect;
        
        public ToggleButtonHandler toggleBtn;
        private Vector3 inputLocalPos;
        private Vector3 outputLocalPos;

        /// <summary>
        /// This is the shared sample buffer: index i holds the curve output at input i / 100, so
        /// 101 entries cover 0% to 100% in 1% steps.
        /// </summary>
        private float[] _normalizedOutput = new float[101];
        private List<Action<ushort[], PedalPin>> _actionList = new List<Action<ushort[], PedalPin>>();
        private List<Action<ushort[], PedalPin>> _onPresetPressedActionList = new List<Action<ushort[], PedalPin>>();

        private List<Action<PedalPin>> _actionEditEndList = new List<Action<PedalPin>>();

        /// <summary>
        /// This is filled by SetupPresetTweenPairs, so Init must run only once per instance, since
        /// Dictionary.Add throws on a repeated key.
        /// </summary>
        private Dictionary<PedalMapPreset, TweenBase> _presetToTweenPair =
            new Dictionary<PedalMapPreset, TweenBase>();

        public void Init(PedalPin pin)
        {
            _pedalPin = pin;
            componentHandler.Init();
            componentHandler.AddOnGraphEditedAction(OnGraphEdited);

            // UpdateDataLines uses these start positions as the bar origins, so bar updates need
            // Init to have run.
            inputLocalPos = inputBarRect.localPosition;
            outputLocalPos = outputBarRect.localPosition;

            foreach (ButtonPedalMapPresetHandler handler in _presetHandlers)
            {
                handler.AddButtonAction(OnPresetClicked);
            }

            SetupPresetTweenPairs();
            componentHandler.AddOnGraphEditedAction(ValidateDataAgainstTween);
            componentHandler.AddOnGraphEditedEndAction(OnGraphEditedEnd);
        }

        private void SetupPresetTweenPairs()
        {
            _presetToTweenPair.Add(PedalMapPreset.LINEAR, TweenBase.CreateNewTween(TweenType.LINEAR));
            _presetToTweenPair.Add(PedalMapPreset.EXPONENTIAL, TweenBase.CreateNewTween(TweenType.EXPONENTIAL));
            _presetToTweenPair.Add(PedalMapPreset.LOGARITHMIC, TweenBase.CreateNewTween(TweenType.LOGARITHMIC));
        }

        /// <summary>
        /// Finds the first preset whose tween, scaled by the last entry's value, lies within the
        /// 0.009 tolerance of every entry. For example, with a last value of 0.8 and tween value t
        /// at an entry's position, that entry must be near 0.8·t. Each pass sets all buttons and
        /// lights only the matching preset; returning on a match keeps that state, and with no
        /// match every button ends up off. Last throws on an empty entry list.
        /// </summary>
        private void ValidateDataAgainstTween()
        {
            List<AwesomeCharts.LineEntry> lineEntries = componentHandler.GetLineChartEntries();
            float lastValue = lineEntries.Last().Value;
            foreach (KeyValuePair<PedalMapPreset, TweenBase> keyVal in _presetToTweenPair)
            {
                bool match = true;
                foreach (AwesomeCharts.LineEntry entry in lineEntries)
                {
                    match = FloatMathUtil.FloatEqualTo(entry.Value, keyVal.Value.TweenValue(entry.Position) * lastValue,
                        0.009f);
                    if (!match)
                        break;
                }

                foreach (ButtonPedalMapPresetHandler handler in _presetHandlers)
                {
                    handler.SetActiveState(match && handler.GetPresetEnum() == keyVal.Key);
                }

                if (match)
                    return;
            }
        }

        /// <summary>
        /// Reshapes the curve to the chosen tween while keeping its final height: each entry
        /// becomes the tween value times the last entry's value. The minimum-point setting is
        /// applied before the entries are read, and again afterwards if the count is not six.
        /// </summary>
        private void OnPresetClicked(PedalMapPreset preset)
        {
            componentHandler.SetMinDataPointsForGraph();
            List<AwesomeCharts.LineEntry> lineEntries = componentHandler.GetLineChartEntries();
            TweenBase tween = _presetToTweenPair[preset];
            float lastValue = lineEntries.Last().Value;
            foreach (AwesomeCharts.LineEntry entry in lineEntries)
            {
                entry.Value = tween.TweenValue(entry.Position) * lastValue;
            }

            SetLineChartEntries(lineEntries);
            ValidateGraphEditorValues();

            if (lineEntries.Count != 6)
            {
                componentHandler.SetMinDataPointsForGraph();
            }
            
            // Pushes the reshaped curve to the edited listeners, then calls the edit-end
            // listeners.
            OnGraphEditedEnd();
        }

        public void SetResponseCurveInBackend()
        {
            // Resampling here means listeners receive the curve as currently drawn, not a stale
            // buffer.
            FillNormalizedOutput();
            ushort[] data = GetFirmwareData();
            ActionUtil.RunActionListWithArguments(_actionList, data, _pedalPin);
        }

        private void OnGraphEdited()
        {
            SetResponseCurveInBackend();
            // The last sample is the output at full input. If it is below 1.0, the curve never
            // reaches full output, so the warning is shown.
            SetPedalMapWarningState(_normalizedOutput.Last() < 1.0f);
        }

        private void OnGraphEditedEnd()
        {
            // The edited listeners get the final curve before the edit-end listeners are called.
            OnGraphEdited();
            ActionUtil.RunActionListWithArguments(_actionEditEndList, _pedalPin);
        }

        private void SetPedalMapWarningState(bool state)
        {
            pedalMapWarning.gameObject.SetActive(state);
        }

        private void FillNormalizedOutput()
        {
            FillNormalizedOutput(_normalizedOutput);
        }

        public void FillNormalizedOutput(float[] buffer)
        {
            if (buffer == null)
            {
                buffer = new float[_normalizedOutput.Length];
            }

            for (int i = 0; i < buffer.Length; i++)
            {
                // The formula x = i / (length − 1) spreads samples from 0 to 1 inclusive; with 101
                // entries, i = 50 samples x = 0.5.
                buffer[i] = GetYValueFromUI(i / (float)(buffer.Length - 1));
            }
        }

        public float GetYValueFromUI(float x)
        {
            return componentHandler.GetGraphYValue(x);
        }

        private ushort[] GetFirmwareData(float[] buffer = null)
        {
            if (buffer == null)
            {
                buffer = _normalizedOutput;
            }

            ushort[] output = new ushort[buffer.Length];
            for (int i = 0; i < buffer.Length; i++)
            {
                // Adding 0.5 makes the truncating cast round to nearest: 0.5 gives 32767.5 + 0.5 =
                // 32768.
                output[i] = (ushort)(buffer[i] * 65535 + 0.5f);
            }

            return output;
        }

        /// <summary>
        /// Inverts GetFirmwareData and rounds to two decimals, so 32768 / 65535 ≈ 0.50001 becomes
        /// 0.5. Only the first 101 inputs are read, and the result is the shared buffer, which
        /// later edits overwrite.
        /// </summary>
        public float[] GetUIData(ushort[] outputBytes)
        {
            for (int i = 0; i < _normalizedOutput.Length; i++)
            {
                float rawValue = outputBytes[i] == 0 ? 0 : outputBytes[i] / 65535f;
                _normalizedOutput[i] = (float)Math.Round(rawValue, 2);
            }
            
            return _normalizedOutput;
        }

        /// <summary>
        /// Samples the given entry list through the component handler at firmwareDataPoints evenly
        /// spaced inputs, without touching the shared buffer.
        /// </summary>
        public ushort[] GetFirmwareDataFromUiData(List<AwesomeCharts.LineEntry> lineEntries, int firmwareDataPoints = 101)
        {
            float[] positions = new float[firmwareDataPoints];
            
            for (int i = 0; i < positions.Length; i++)
            {
                positions[i] = i / (float) (positions.Length - 1);
            }
            
            float[] normalizedPositions = componentHandler.GetYValuesFromExternalEntries(positions, lineEntries);
            return GetFirmwareData(normalizedPositions);
        }

        public void AddPedalEditedAction(Action<ushort[], PedalPin> action)
        {
            _actionList.Add(action);
        }

        public void AddPedalEditedEndAction(Action<PedalPin> action)
        {
            _actionEditEndList.Add(action);
        }

        /// <summary>
        /// Normalizes both raw values against the 0..65535 range, then moves the bars.
        /// </summary>
        public void SetInputData(int xValue, int yValue)
        {
            float x = NormalizationUtil.GetNormalizedValue(xValue, 0, 65535, false, false);
            float y = NormalizationUtil.GetNormalizedValue(yValue, 0, 65535, false, false);

            UpdateDataLines(x, y);
        }

        public void UpdateDataLines(float xValue, float yValue)
        {
            // With the toggle on, the input bar and arrow move right by width·x (width 200 and x
            // 0.25 give 50 units) and the input bar fills to y. The output bar fills to x and sits
            // at width·x, height·y from its start. With the toggle off, each bar returns to its
            // start with zero fill.
            if (toggleBtn.GetButtonState())
            {
                inputBarRect.GetComponent<Image>().fillAmount = yValue;
                inputBarRect.localPosition = new Vector3((barParentRect.rect.width * xValue) + inputLocalPos.x, inputLocalPos.y);
                arrowRect.localPosition = new Vector3((barParentRect.rect.width * xValue) + inputLocalPos.x, arrowRect.localPosition.y);

                outputBarRect.GetComponent<Image>().fillAmount = xValue;
                outputBarRect.localPosition =
                    new Vector3((barParentRect.rect.width * xValue) + outputLocalPos.x,
                        (barParentRect.rect.height * yValue) + outputLocalPos.y);
            }
            else
            {
                inputBarRect.GetComponent<Image>().fillAmount = 0;
                inputBarRect.localPosition = new Vector3((barParentRect.rect.width * 0) + inputLocalPos.x, inputLocalPos.y);
                arrowRect.localPosition = new Vector3((barParentRect.rect.width * 0) + inputLocalPos.x, arrowRect.localPosition.y);

                outputBarRect.GetComponent<Image>().fillAmount = 0;
                outputBarRect.localPosition =
                    new Vector3((barParentRect.rect.width * 0) + outputLocalPos.x, outputBarRect.localPosition.y * 0 + outputLocalPos.y);
            }
            
        }

        public void ShowDataLines(bool state)
        {
            // For the bars only the Image components are toggled; for the arrow its whole
            // GameObject is toggled.
            inputBarRect.GetComponent<Image>().enabled = state;
            outputBarRect.GetComponent<Image>().enabled = state;
            arrowRect.gameObject.SetActive(state);
        }

        public void SetInputDataBarActive(bool state)
        {
            ShowDataLines(state);
        }

        public List<AwesomeCharts.LineEntry> GetLineChartEntries()
        {
            return componentHandler.GetLineChartEntries();
        }

        public void SetLineChartEntries(List<AwesomeCharts.LineEntry> entries)
        {
            componentHandler.SetLineChartEntries(entries);
        }

        public void SetPedalMapEnabledState(bool state)
        {
            // When disabling, a zero input is fed to the bars before the graph editor is turned
            // off.
            if (!state)
            {
                SetInputData(0, 0);
            }

            componentHandler.SetGraphEditorEnabledState(state);
        }

        public void ValidateGraphEditorValues()
        {
            componentHandler.ValidateGraphEditorValues();
        }

        public void SetButtonColorHandlerInGraphEditor(ButtonColorHandler buttonColorHandler)
        {
            componentHandler.SetButtonColorHandlerInGraphEditor(buttonColorHandler);
        }
    }
}
