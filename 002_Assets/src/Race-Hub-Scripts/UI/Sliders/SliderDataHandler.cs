/*
 * Wraps a SliderHandler so its 0..1 position can be shown as text and set from raw integers.
 * ConvertValueToHumanFriendlyString picks the first format that applies: a pip-indexed string
 * array, the raw value from normalizationRange, a plain scaled value, or
 * NormalizationUtil.GetRawValue with a minimum. SetSliderValue goes the other way, normalizing a
 * raw int through the same range preset. The drag-end and value-changed registrations run the
 * caller's action and then return freshly converted text.
 */
using System;
using Race_Hub_Scripts.Services;
using UnityEngine;

// Serializable class to encapsulate the behavior of a slider.
[Serializable]
public class SliderDataHandler<T> where T : Enum
{
    public SliderHandler slider;
    public T backEndEnum;
    public bool roundConversion;
    public float humanFriendlyConversionFactorMinVal;
    public bool useHumanFriendlyArray, useRawValueAsHumanFriendlyValue;
    public string[] humanFriendlyStringArray;
    public string humanFriendlyStringStart = "";
    public string humanFriendlyStringEnd = "";
    public string format = "0.0";
    public bool sliderValueSettingNotAllowed;
    public PresetNormalizationRange normalizationRange = PresetNormalizationRange._0TO100;
    public float humanFriendlyConversionFactor = 1;
    public bool invertValue = false;

    public float GetSliderValueNormalized()
    {
        // With invertValue the reading is mirrored, so a slider at 0.25 reports 0.75.
        // SetSliderValue applies the same mirror.
        if (invertValue)
        {
            return 1 - slider.sliderValue;
        }
        else
        {
            return slider.SliderValue;
        }
    }
 
    public string SliderValueUpdated()
    {
        return ConvertValueToHumanFriendlyString();
    }

    public string ConvertValueToHumanFriendlyString()
    {
        var value = slider.sliderValue;
        if (useHumanFriendlyArray)
        {
            // Maps the value onto pip positions. With 5 pips, 0.6 * 4 = 2.4 rounds to index 2, so
            // the array needs at least pipCount entries.
            var pipIndexValue = value * (slider.pipCount - 1);
            pipIndexValue = Mathf.Round(pipIndexValue);
            return humanFriendlyStringArray[(int)pipIndexValue];
        }
        else if (useRawValueAsHumanFriendlyValue)
        {
            return humanFriendlyStringStart + NormalizationUtil.GetRawValueWithRangeEnum(value, normalizationRange).ToString() +
                   humanFriendlyStringEnd;
        }
        else if (humanFriendlyConversionFactorMinVal == 0)
        {
            // A zero minimum uses plain scaling with the configurable format. For example, 0.5
            // with factor 200 and format "0.0" gives "100.0".
            return humanFriendlyStringStart + (value * humanFriendlyConversionFactor).ToString(format) +
                   humanFriendlyStringEnd;
        }
        // Any other minimum goes through NormalizationUtil.GetRawValue. This path always formats
        // with "0.0" and adds only humanFriendlyStringEnd, not the start string.
        return NormalizationUtil
            .GetRawValue(value, humanFriendlyConversionFactorMinVal, humanFriendlyConversionFactor, roundConversion)
            .ToString("0.0") + humanFriendlyStringEnd;
    }

    public void SetSliderValue(int rawValue)
    {
        if (sliderValueSettingNotAllowed)
        {
            ErrorInformer.AddMessage("Slider value setting not allowed for this sliderdatahandler, returning.");
            return;
        }
        // The raw int is normalized with the range preset before any inversion is applied.
        var value = NormalizationUtil.GetNormalizedValueWithRangeEnum(rawValue, normalizationRange);
        if (invertValue)
        {
            slider.SetSliderValue(1 - value);
        }
        else
        {
            slider.SetSliderValue(value);
        }
    }

    public void AddSliderDragEndAction(Action action)
    {
        // The registered delegate returns the display string, recomputed after the caller's action
        // has run.
        slider.AddToSliderDelegateDragEnd(value =>
        {
            action.Invoke();
            return ConvertValueToHumanFriendlyString();
        });
    }
    
    public void AddSliderValueChangedAction(Action action)
    {
        slider.AddToSliderDelegate(value =>
        {
            action.Invoke();
            return ConvertValueToHumanFriendlyString();
        });
    }

    public void AddSliderValueChangedDummyAction()
    {
        // A no-op action still makes every value change return refreshed display text.
        AddSliderValueChangedAction(() => { });
    }
}
