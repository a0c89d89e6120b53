using System;
using System.Collections.Generic;
using Race_Hub_Scripts.Services;
using UnityEngine;
using UnityEngine.Serialization;

namespace Mediators.Handlers
{
    /// <summary>
    /// A wrapper class for the type of data the slider is used for.
    /// Handles storing raw ranges and triggering the return actions.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    [Serializable]
    public class SliderDataHandlerMulti<T> where T : Enum
    {
        //Hack: Remove the necessity to add to serialize fields by creating a custom serialize field.
        
        //The enum of the type of data the slider is representing.
        public T backEndEnum;
        
        //The raw range min that the slider will use to calculate the raw number value.
        public float rawRangeMinCustom;
        
        //The raw range max that the slider will use to calculate the raw number value.
        public float rawRangeMaxCustom;
        
        //If we should present specific preset options instead of the number range
        public bool usePresetArray;
        
        //An array to store the prest options, is used if usePresetArray is true
        public int[] presets;
        
        //An action to return the raw value, also returns the backEndEnum for the corrsponding UI look-ups
        private List<Action<int, T>> rawSliderNumberReturnActions = new List<Action<int, T>>();
        
        private List<Action<float>> SliderValueChangedReturnActions = new List<Action<float>>();

        /// <summary>
        /// The method invoked at the end of a slider drag.
        /// Calulates and invokes the raw value in the rawSliderNumberReturnActions.
        /// </summary>
        /// <param name="value"></param>
        public void OnSliderDragEndNormalizedToRaw(float value)
        {
            int rawValue;
            if (usePresetArray)
            {
                int normalizedValue = (int)NormalizationUtil.GetRawValue(value, 0, presets.Length - 1, true);
                rawValue = presets[normalizedValue];
            } else{
                rawValue = (int)NormalizationUtil.GetRawValue(value, rawRangeMinCustom, rawRangeMaxCustom, true);
            }
            foreach (Action<int, T> action in rawSliderNumberReturnActions)
            {
                action.Invoke(rawValue, backEndEnum);
            }
        }

        /// <summary>
        /// Adds an action to the rawSliderNumberReturnActions, which is triggered when a slider drag ends.
        /// </summary>
        /// <param name="action"></param>
        public void AddRawRangeReturnAction(Action<int, T> action)
        {
            rawSliderNumberReturnActions.Add(action);
        }

        /// <summary>
        /// Converts the normalized float into a raw number, using the raw range settings (or the presets) of the dataHandler.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public int GetRawValue(float value)
        {
            if (usePresetArray)
            {
                return presets[(int)NormalizationUtil.GetRawValue(value, 0, presets.Length - 1, true)];
            }
            return (int)NormalizationUtil.GetRawValue(value, rawRangeMinCustom, rawRangeMaxCustom, true);
        }

        /// <summary>
        /// Converts an int of raw values into a float between 0 and 1. Used when the UI is an input field, since we try not to have
        /// raw values going to the UI (as the UI might be using multiple sliders or something else entirely).
        /// </summary>
        /// <param name="rawValue"></param>
        /// <returns></returns>
        public float GetNormalizeValue(int rawValue)
        {
            if (usePresetArray)
            {
                return NormalizationUtil.GetNormalizedValue(Array.IndexOf(presets, rawValue), 0, presets.Length - 1, false, false);
            }
            return NormalizationUtil.GetNormalizedValue(rawValue, rawRangeMinCustom, rawRangeMaxCustom, false, false);
        }
    }
}
