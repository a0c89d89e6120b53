/*
 * Drives a vertical calibration bar made of a main slider, an optional top slider, an input
 * slider, a current-maximum slider, coloured range areas, and calibration and cancel buttons.
 * Callers register callbacks through the Add...Action methods. Start hooks the sliders and buttons
 * to the Run... methods, which pass each slider value through NormalizationUtil before invoking
 * every callback in registration order. The value setters go the other way, turning a normalized
 * value into the slider's own range. Init must run before areas are added, so both Awake and
 * AddArea call it when needed, and the initialized flag limits it to one run.
 */
using System.Collections.Generic;
using Race_Hub_Scripts.Services;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization;
using UnityEngine.UI;

public class CalibrationBarHandler : MonoBehaviour
{
    [SerializeField] Slider slider;
    [SerializeField] Slider sliderTop;
    [SerializeField] Slider sliderInput;
    [SerializeField] Slider sliderCurrentMaxCalibration;
    [SerializeField] TextMeshProUGUI valueText, valueTextTop, valueTextInput;
    /// <summary>
    /// These are the window, as fractions, over which valueInputSliderText fades out.
    /// SetInputSliderValueTextFadeRange shifts both ends down by 1 minus maxRange.
    /// </summary>
    [SerializeField] float fadeValueInputSliderFactorMin = 0.9f;
    [SerializeField] float fadeValueInputSliderFactorMax = 0.95f;
    public TextMeshProUGUI valueInputSliderText;
    [SerializeField] bool fadeValueInputSliderText;
    public TextMeshProUGUI subTitleInputText;
    public TextMeshProUGUI currentMaxCalibrationText;
    [SerializeField] RectTransform primaryArea, contentArea;
    [SerializeField] Image extendedArea;
    [SerializeField] RectTransform sliderHandle, sliderHandleTop;
    [SerializeField] GameObject templateArea;
    [SerializeField] List<RectTransform> listAreas;
    [SerializeField] Button buttonCalibration;
    [SerializeField] Button buttonCancel;
    [SerializeField] CanvasGroup canvasGroup;

    /// <summary>
    /// Alpha limits for extendedArea in 0-255 byte units. SetExtendedAreaFactor divides them by
    /// 255, so the defaults become about 0.008 and 0.392.
    /// </summary>
    [SerializeField] byte extendedAreaMinAlpha = 2;
    [SerializeField] byte extendedAreaMaxAlpha = 100;
    [SerializeField] float extendedAreaAlphaBlendFactor = 4f;

    /// <summary>
    /// Callback lists are filled by the Add...Action methods and walked by the matching Run...
    /// methods. Nothing removes entries, so a callback added twice runs twice.
    /// </summary>
    private List<UnityAction<float>> _calibrationBarChangedActions = new List<UnityAction<float>>();
    private List<UnityAction<float>> _calibrationBarOnDragEndActions = new List<UnityAction<float>>();
    
    private List<UnityAction<float>> _calibrationBarTopChangedActions =  new List<UnityAction<float>>();
    private List<UnityAction<float>> _calibrationBarTopOnDragEndActions = new List<UnityAction<float>>();

    private List<UnityAction> _buttonCalibrationClickedActions = new List<UnityAction>();
    private List<UnityAction> _buttonCancelClickedActions = new List<UnityAction>();

    public bool enableButtonsOnInit;

    public bool enableSecondSliderOnInit;
    public bool enableInputSliderOnInit;

    private ButtonSerializedValues _buttonCalibrationSerializedValues;
    private ButtonSerializedValues _buttonCancelSerializedValues;

    /// <summary>
    /// Last slider values reported on pointer-up, in the slider's raw range. The value -1 means
    /// nothing has been reported yet, so the first pointer-up fires unless the slider sits at -1.
    /// SetValue also updates these values.
    /// </summary>
    private float sliderValueDragLast = -1;
    private float sliderTopValueDragLast = -1;

    public bool useSliderToolTip = false;
    public LocalizedString toolTipStringSlider;
    public GameObject toolTipSlider;
    public GameObject toolTipSliderText;

    public LocalizedString toolTipStringSliderTop;
    public GameObject toolTipSliderTop;
    public GameObject toolTipSliderTopText;

    public LocalizedString toolTipTitle;
    public GameObject toolTipTitleText;

    public GameObject pedalMapsWarning;

    public CalibrationWarningMessageHandler calibrationMessageHandler;

    /// <summary>
    /// Initializes only if AddArea has not already done so, because AddArea can be called earlier,
    /// while the object is still inactive and Awake has not run.
    /// </summary>
    private void Awake()
    {
        if (!initialized)
        {
            Init();
        }
    }

    /// <summary>
    /// Listeners are added here, after Init, so slider and button events reach the callback lists
    /// only once the object has started. The extended area starts at factor 0, which makes it fully
    /// transparent.
    /// </summary>
    void Start()
    {
        slider.onValueChanged.AddListener(RunCalibrationBarChangedActions);
        sliderTop.onValueChanged.AddListener(RunCalibrationBarTopChangedActions);
        SetExtendedAreaFactor(0);

        if (buttonCalibration != null)
        {
            buttonCalibration.onClick.AddListener(RunButtonCalibrationClickedActions);
        }

        if (buttonCancel != null)
        {
            buttonCancel.onClick.AddListener(RunButtonCancelClickedActions);
        }

        SetupTooltip();
    }

    private bool initialized = false;

    /// <summary>
    /// Disables the canvas group and appends primaryArea to listAreas, where it gets index 0 if the
    /// serialized list is empty. It then hides the parts that the enable...OnInit flags leave off.
    /// </summary>
    private void Init()
    {
        canvasGroup.enabled = false;
        listAreas.Add(primaryArea);

        if (!enableSecondSliderOnInit)
        {
            sliderTop.gameObject.SetActive(false);
        }

        if (!enableInputSliderOnInit && sliderInput != null) 
        {
            sliderInput.gameObject.SetActive(false);
        }

        // When either button is missing, the button serialized values stay unset, so SetButtonText
        // needs both buttons assigned.
        if (buttonCalibration == null || buttonCancel == null)
        {
            initialized = true;
            return;
        }

        if (!enableButtonsOnInit)
        {
            buttonCalibration.gameObject.SetActive(false);
            buttonCancel.gameObject.SetActive(false);
        }

        // Each button's ButtonSerializedValues supplies the text that SetButtonText writes to.
        _buttonCalibrationSerializedValues = buttonCalibration.GetComponent<ButtonSerializedValues>();
        _buttonCancelSerializedValues = buttonCancel.GetComponent<ButtonSerializedValues>();

        initialized = true;
    }

    /// <summary>
    /// Every tooltip object must be assigned even when tooltips are off, because both branches call
    /// SetActive on them. When tooltips are on, each object's ToolTipInstantiator gets its
    /// localized string.
    /// </summary>
    private void SetupTooltip()
    {
        if (!useSliderToolTip)
        {
            toolTipSlider.SetActive(false);
            toolTipSliderText.SetActive(false);
            toolTipSliderTop.SetActive(false);
            toolTipSliderTopText.SetActive(false);
            toolTipTitleText.SetActive(false);

            return;
        }

        toolTipSlider.SetActive(true);
        toolTipSliderText.SetActive(true);
        toolTipSlider.GetComponent<ToolTipInstantiator>().toolTipLocalizedString = toolTipStringSlider;
        toolTipSliderText.GetComponent<ToolTipInstantiator>().toolTipLocalizedString = toolTipStringSlider;

        toolTipSliderTop.SetActive(true);
        toolTipSliderTopText.SetActive(true);
        toolTipSliderTop.GetComponent<ToolTipInstantiator>().toolTipLocalizedString = toolTipStringSliderTop;
        toolTipSliderTopText.GetComponent<ToolTipInstantiator>().toolTipLocalizedString = toolTipStringSliderTop;

        toolTipTitleText.SetActive(true);
        toolTipTitleText.GetComponent<ToolTipInstantiator>().toolTipLocalizedString = toolTipTitle;
    }

    #region TriggerPairCalibration
    public void AddCalibrationBarChangedAction(UnityAction<float> action)
    {
        _calibrationBarChangedActions.Add(action);
    }

    public void AddCalibrationBarOnDragEndAction(UnityAction<float> action)
    {
        _calibrationBarOnDragEndActions.Add(action);
    }

    /// <summary>
    /// Normalization is redone for each callback, against the main slider's current minValue and
    /// maxValue.
    /// </summary>
    private void RunCalibrationBarChangedActions(float value)
    {
        foreach (UnityAction<float> action in _calibrationBarChangedActions)
        {
            action.Invoke(GetNormalizedSliderValue(value));
        }
    }

    private void RunCalibrationBarOnDragEndActions(float value)
    {
        foreach (UnityAction<float> action in _calibrationBarOnDragEndActions)
        {
            action.Invoke(GetNormalizedSliderValue(value));
        }
    }

    private float GetNormalizedSliderValue(float value)
    {
        return NormalizationUtil.GetNormalizedValue(value, slider.minValue, slider.maxValue, false, false);
    }

    /// <summary>
    /// Unlike OnSliderPointerUp, this neither checks nor updates sliderValueDragLast, so it reports
    /// on every call.
    /// </summary>
    public void OnSliderDragEnd()
    {
        RunCalibrationBarOnDragEndActions(slider.value);
    }

    /// <summary>
    /// Reports the value on release only when it differs from the last reported or set value. A
    /// click that leaves the slider where it was fires nothing.
    /// </summary>
    public void OnSliderPointerUp()
    {
        if (sliderValueDragLast == slider.value)
        {
            return;
        }

        sliderValueDragLast = slider.value;
        RunCalibrationBarOnDragEndActions(slider.value);
    }
    
    /// <summary>
    /// Top-slider twin of OnSliderPointerUp, using sliderTopValueDragLast.
    /// </summary>
    public void OnSliderTopPointerUp()
    {
        if (sliderTopValueDragLast == sliderTop.value)
        {
            return;
        }

        sliderTopValueDragLast = sliderTop.value;
        RunCalibrationBarTopOnDragEndActions(sliderTop.value);
    }
    #endregion TriggerPairCalibration
    
    #region SingleCalibration
    public void AddCalibrationBarTopChangedAction(UnityAction<float> action)
    {
        _calibrationBarTopChangedActions.Add(action);
    }

    public void AddCalibrationBarTopOnDragEndAction(UnityAction<float> action)
    {
        _calibrationBarTopOnDragEndActions.Add(action);
    }

    public void AddButtonCalibrationClickedAction(UnityAction action)
    {
        _buttonCalibrationClickedActions.Add(action);
    }

    public void AddButtonCancelClickedAction(UnityAction action)
    {
        _buttonCancelClickedActions.Add(action);
    }

    private void RunCalibrationBarTopChangedActions(float value)
    {
        foreach (UnityAction<float> action in _calibrationBarTopChangedActions)
        {
            action.Invoke(GetNormalizedSliderTopValue(value));
        }
    }

    private void RunCalibrationBarTopOnDragEndActions(float value)
    {
        foreach (UnityAction<float> action in _calibrationBarTopOnDragEndActions)
        {
            action.Invoke(GetNormalizedSliderTopValue(value));
        }
    }

    private float GetNormalizedSliderTopValue(float value)
    {
        return NormalizationUtil.GetNormalizedValue(value, sliderTop.minValue, sliderTop.maxValue, false, false);
    }

    public void OnSliderTopDragEnd()
    {
        RunCalibrationBarTopOnDragEndActions(sliderTop.value);
    }

    private void RunButtonCalibrationClickedActions()
    {
        foreach (UnityAction action in _buttonCalibrationClickedActions)
        {
            action.Invoke();
        }
    }

    private void RunButtonCancelClickedActions()
    {
        foreach (UnityAction action in _buttonCancelClickedActions)
        {
            action.Invoke();
        }
    }
    #endregion SingleCalibration

    #region Calibration Bar Values Settings

    /// <summary>
    /// Clones templateArea under contentArea, colours it and returns its index for SetArea. If the
    /// serialized list starts empty, the primary area holds index 0 and the first added area gets
    /// 1.
    /// </summary>
    public int AddArea(ColorStyleNames colorStyleName = ColorStyleNames.PRIMARY)
    {
        if (!initialized)
        {
            Init();
        }

        GameObject instance = Instantiate(templateArea, contentArea);
        instance.SetActive(true);
        instance.GetComponentInChildren<UIColorObjectSetGenericImageSingle>().SetColor(colorStyleName);

        listAreas.Add(instance.GetComponent<RectTransform>());

        return listAreas.Count-1;
    }

    public void SetArea(int areaIndex, float low, float high)
    {
        // An index past the end is reported through ErrorInformer, and the call does nothing.
        if (areaIndex >= listAreas.Count)
        {
            ErrorInformer.AddMessage($"Area index of {areaIndex} is greater than max index of {listAreas.Count - 1}");
            return;
        }
        
        SetArea(listAreas[areaIndex], low, high);
    }

    /// <summary>
    /// Collapses every area, the primary one included, to zero height at the bottom. A low and high
    /// of 0 give a top inset of the full height and a bottom inset of 0.
    /// </summary>
    public void ClearAreas()
    {
        foreach (RectTransform rect in listAreas)
        {
            SetArea(rect, 0, 0);
        }
    }

    /// <summary>
    /// low and high are fractions of contentArea's height, clamped into 0..1, and high is raised to
    /// low if it falls below it. Example: height 200, low 0.25 and high 0.75 give topPadding 200 -
    /// 150 = 50 and botPadding 50. So offsetMax.y becomes -50 and offsetMin.y becomes 50, insetting
    /// the rect by 50 from its top and bottom anchors.
    /// </summary>
    private void SetArea(RectTransform rect, float low, float high)
    {
        low = CheckValueBoundaries(0, 1, low);
        high = CheckValueBoundaries(0, 1, high);

        if (high < low)
        {
            ErrorInformer.AddErrorMessage($"High Value is lower than low value when setting calibration bar area. This is not allowed.");
            high = low;
        }

        if (low > high)
        {
            ErrorInformer.AddErrorMessage($"Low Value is lower than high value when setting calibration bar area. This is not allowed.");
            low = high;
        }

        float height = contentArea.rect.height;

        float topPadding = height - height * high;
        float botPadding = height * low;

        rect.offsetMax = new Vector2(rect.offsetMax.x, -topPadding);
        rect.offsetMin = new Vector2(rect.offsetMin.x, botPadding);
    }

    /// <summary>
    /// Clamps factor to 0..1 and pins extendedArea's anchors to the top centre of its parent. It
    /// then moves the pivot's y to -factor divided by the y scale and sets the world y position to
    /// 0.
    /// </summary>
    public void SetExtendedAreaFactor(float factor)
    {
        factor = Mathf.Clamp(factor, 0, 1);

        extendedArea.rectTransform.anchorMin = new Vector2(0.5f, 1);
        extendedArea.rectTransform.anchorMax = new Vector2(0.5f, 1);
        extendedArea.rectTransform.pivot = new Vector2(extendedArea.rectTransform.pivot.x, (-factor) / extendedArea.rectTransform.localScale.y);
        extendedArea.rectTransform.position = new Vector2(extendedArea.rectTransform.position.x, 0);

        float alpha = 0;

        // A factor of 0 keeps alpha at 0, fully transparent. Any positive factor is scaled by
        // extendedAreaAlphaBlendFactor, mapped through NormalizationUtil and clamped, so alpha
        // never leaves the byte limits divided by 255.
        if (factor > 0)
        {
            float minAlphaNormalized = (1f / 255) * extendedAreaMinAlpha;
            float maxAlphaNormalized = (1f / 255) * extendedAreaMaxAlpha;

            alpha = NormalizationUtil.GetRawValue(factor * extendedAreaAlphaBlendFactor, minAlphaNormalized, maxAlphaNormalized, false);
            alpha = Mathf.Clamp(alpha, minAlphaNormalized, maxAlphaNormalized);
        }

        // Only the alpha changes; the RGB of the current colour is kept.
        Color newColor = new Color(extendedArea.color.r, extendedArea.color.g, extendedArea.color.b, alpha);
        extendedArea.color = newColor;
    }

    /// <summary>
    /// Checks if value is in the allowed min and max boundaries. If not: clamps into boundary value and presents non game crashing error message.
    /// </summary>
    /// <param name="minValue"> Minimum value to compare with </param>
    /// <param name="maxValue"> Maximum value to compare with </param>
    /// <param name="value"> Value to check </param>
    private float CheckValueBoundaries(float minValue, float maxValue, float value)
    {
        // Example: with min 0 and max 1, a value of 1.2 logs an error and returns 1, -0.1 returns
        // 0, and 0.5 passes through unchanged.
        if (value > maxValue)
        {
            ErrorInformer.AddErrorMessage($"Value for rect position calculation is more than " + maxValue + ". This is not allowed.");
            value = maxValue;
        }
        else if (value < minValue)
        {
            ErrorInformer.AddErrorMessage($"Value for rect position calculation is less than " + minValue + ". This is not allowed.");
            value = minValue;
        }
        
        return value;
    }

    public void SetValueString(string s, bool topSlider = false)
    {
        if (topSlider)
        {
            valueTextTop.text = s;
        }
        else
        {
            valueText.text = s;
        }
    }

    public void SetInputValueString(string s) 
    {
        valueTextInput.text = s;
    }

    /// <summary>
    /// Returns the chosen slider's value normalized against its own min and max, the same form the
    /// callbacks receive.
    /// </summary>
    public float GetValue(bool topSlider = false)
    {
        if (topSlider)
        {
            return GetNormalizedSliderTopValue(sliderTop.value);
        }

        return GetNormalizedSliderValue(slider.value);
    }

    /// <summary>
    /// value is expected in normalized form and is turned back into the slider's range by
    /// NormalizationUtil. With noActions, SetValueWithoutNotify is used, so onValueChanged and the
    /// changed callbacks do not fire. Otherwise, assigning value fires them when the value differs.
    /// </summary>
    public void SetValue(float value, bool noActions = false, bool topSlider = false)
    {
        Slider slider = topSlider ? sliderTop : this.slider;
        float newValue = NormalizationUtil.GetRawValue(value, slider.minValue, slider.maxValue, true);

        if (noActions)
        {
            slider.SetValueWithoutNotify(newValue);
        }
        else
        {
            slider.value = newValue;
        }

        // Recording the set value as the last dragged one stops the next pointer-up at the same
        // spot from being reported as a drag end.
        if (topSlider)
        {
            sliderTopValueDragLast = newValue;
        }
        else
        {
            sliderValueDragLast = newValue;
        }
    }

    /// <summary>
    /// Sets the input slider silently, with value in the slider's own range rather than normalized.
    /// </summary>
    public void SetInputSliderValue(float value) 
    {
        sliderInput.SetValueWithoutNotify(value);
    }

    /// <summary>
    /// Fades valueInputSliderText only when fadeValueInputSliderText is on. Both window ends drop
    /// by 1 - maxRange, so with the defaults and maxRange 0.8 the window runs from 0.7 to 0.75.
    /// Alpha is 1 minus value's normalized position in that window, so it drops as value moves up
    /// through it.
    /// </summary>
    public void SetInputSliderValueTextFadeRange(float value, float maxRange) 
    {
        if (fadeValueInputSliderText) 
        {
            float offsetMin = fadeValueInputSliderFactorMin - (1f - maxRange);
            float offsetMax = fadeValueInputSliderFactorMax - (1f - maxRange);
            float normalizedValueInputSliderTransparency = 1f - NormalizationUtil.GetNormalizedValue(value, offsetMin, offsetMax, true, false);
            valueInputSliderText.color = new Color(valueInputSliderText.color.r, valueInputSliderText.color.g, valueInputSliderText.color.b, normalizedValueInputSliderTransparency);
        }
    }

    /// <summary>
    /// Takes a raw slider value and sets it without firing onValueChanged.
    /// </summary>
    public void SetCurrentMaxCalibrationSliderValue(float value)
    {
        sliderCurrentMaxCalibration.SetValueWithoutNotify(value);
    }

    public void SetValueTextActive(bool active, bool topSlider = false)
    {
        TextMeshProUGUI text = topSlider ? valueTextTop : valueText;
        text.gameObject.SetActive(active);
    }

    public void SetInputValueTextActive(bool state)
    {
        valueTextInput.gameObject.SetActive(state);
    }
    
    public void SetCurrentMaxCalibrationTextActive(bool state)
    {
        currentMaxCalibrationText.gameObject.SetActive(state);
    }

    public void SetValueGraphicsActive(bool active, bool topSlider = false)
    {
        RectTransform sliderHandle = topSlider ? sliderHandleTop : this.sliderHandle;
        sliderHandle.gameObject.SetActive(active);
    }

    public void SetSliderActive(bool state, bool topSlider = false)
    {
        Slider slider = topSlider ? sliderTop : this.slider;
        slider.gameObject.SetActive(state);
    }

    public void SetInputSliderActive(bool state)
    {
        sliderInput.gameObject.SetActive(state);
    }

    public void SetInputSliderTextActive(bool state) 
    {
        valueInputSliderText.gameObject.SetActive(state);
    }

    public void SetButtonActive(bool state, bool cancelButton = false)
    {
        Button button = cancelButton ? buttonCancel : buttonCalibration;
        button.gameObject.SetActive(state);
    }
    
    public void SetPedalMapsWarningActive(bool state)
    {
        pedalMapsWarning.SetActive(state);
    }

    /// <summary>
    /// Uses the ButtonSerializedValues fetched in Init, so it needs both buttons assigned and Init
    /// to have run.
    /// </summary>
    public void SetButtonText(string text, bool cancelButton = false)
    {
        ButtonSerializedValues buttonSerValues = cancelButton ? _buttonCancelSerializedValues : _buttonCalibrationSerializedValues;
        buttonSerValues.buttonText.text = text;
    }

    public void SetButtonInteractable(bool state, bool cancelButton = false)
    {
        Button button = cancelButton ? buttonCancel : buttonCalibration;
        button.interactable = state;
    }

    /// <summary>
    /// Toggles the CanvasGroup component itself, which Init turns off. Its alpha and interaction
    /// settings take effect only while it is enabled.
    /// </summary>
    public void SetCanvasGroupState(bool state)
    {
        canvasGroup.enabled = state;
    }

    #endregion
}
