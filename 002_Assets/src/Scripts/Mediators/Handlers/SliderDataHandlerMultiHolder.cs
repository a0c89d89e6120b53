using System;
using System.Collections.Generic;
using Race_Hub_Scripts.Services;
using UI.LEDConfiguration;
using UnityEngine;
using UnityEngine.Serialization;
#pragma warning disable 0618

namespace Mediators.Handlers
{
    /// <summary>
    /// A wrapper class for SliderDataHandlerMulti, which is used for representing different datasets with the same input slider.
    /// If you want the input field to display a converted version, e.g. percentages or degress, then this class is used to se that up.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    [Serializable]
    public class SliderDataHandlerMultiHolder<T> where T : Enum
    {
        //The slider reference
        public SliderHandler slider;
        
        /// <summary>
        /// The value used when converting from a normalized value (between 0 and 1)
        /// into a human friendly number (normally between 0 and 100).
        /// </summary>
        [FormerlySerializedAs("normalizedToHumanFriendlyFactor")]
        public float normalizedToHumanFriendlyMaxVal = 100;
        
        /// <summary>
        /// If the humanfriendly number is something like -50% - 50%, then
        /// humanfriendly minimum value should be -50.
        /// </summary>
        public float normalizedToHumanFriendlyMinVal;
        
        /// <summary>
        /// The behaviour used when converting from a normalized float to a string.
        /// </summary>
        public NumberToStringBehavior humanFriendlyNumberBehavior;
        
        /// <summary>
        /// If the normalized float should be rounded when converting to a string, if so, then this behaviour is used.
        /// </summary>
        public NumberToStringRounded roundHumanFriendlyNumber;
        
        /// <summary>
        /// If the slider positions should be shown with the strings of humanFriendlyStringArray.
        /// </summary>
        public bool useHumanFriendlyStringArray;
        
        /// <summary>
        /// The strings shown for each slider position, used if useHumanFriendlyStringArray is true.
        /// </summary>
        public string[] humanFriendlyStringArray;
        
        /// <summary>
        /// A prefix that should always be shown e.g. a "$"
        /// </summary>
        public string humanFriendlyStringStart ="";
        
        /// <summary>
        /// A suffix that should always be shown e.g. a "%"
        /// </summary>
        public string humanFriendlyStringEnd = "%";
        
        //A list of SliderDataHandlerMulti
        public List<SliderDataHandlerMulti<T>> dataHandlers = new List<SliderDataHandlerMulti<T>>();
        
        /// <summary>
        /// Sets up the SliderDragEnd delegate and the slider value changed delegate.
        /// </summary>
        public void Init()
        {
            // Runs on every value change and only updates the displayed string. Raw values are
            // sent only at drag end.
            slider.AddToSliderDelegate((value) => 
            {
                
               return GetHumanFriendlyString(value); 
            });
            // One drag-end delegate per data handler, so a single slider position is converted
            // into each handler's own raw range.
            foreach (var dataHandler in dataHandlers)
            {
                slider.AddToSliderDelegateDragEnd((value) =>
                {
                    dataHandler.OnSliderDragEndNormalizedToRaw(value);
                    return GetHumanFriendlyString(value);
                });   
            }
        }
        
        /// <summary>
        /// Adds a action to every dataHandler in the SliderDataHandlerMultiHolder
        /// </summary>
        /// <param name="action"></param>
        public void AddRawRangeReturnAction(Action<int, T> action)
        {
            foreach (var dataHandler in dataHandlers)
            {
                dataHandler.AddRawRangeReturnAction(action);
            }
        }
        
        /// <summary>
        /// Converts the normalized float value into a humanfriendly string.
        /// </summary>
        /// <param name="value"></param>
        private string GetHumanFriendlyString(float value)
        {
            if (useHumanFriendlyStringArray)
            {
                // why multiply with pipCount? the normalized value is a value between 0-1, needs floats
                float intValue = value * (slider.pipCount-1);
                // round back
                intValue = Mathf.Round(intValue);
                return humanFriendlyStringArray[(int)intValue];
            }

            // Scales into normalizedToHumanFriendlyMinVal to normalizedToHumanFriendlyMaxVal, then
            // adds the prefix and suffix.
            var humanFriendlyValue =
                NumberToStringUtil.GetStringFromNumber(
                    NormalizationUtil.GetRawValue(value, normalizedToHumanFriendlyMinVal, normalizedToHumanFriendlyMaxVal, false),
                    humanFriendlyNumberBehavior, roundHumanFriendlyNumber);
            return humanFriendlyStringStart + humanFriendlyValue + humanFriendlyStringEnd;
        }

        /// <summary>
        /// Returns the raw value for a specific dataType.
        /// </summary>
        public float GetRawValueFromDataHandler(T dataType)
        {
            // If several handlers share a backEndEnum, the last one wins. With no match, this logs
            // an error and returns 0.
            bool found = false;
            float rawValue = 0;
            foreach (var dataHandler in dataHandlers)
            {
                if (dataType.Equals(dataHandler.backEndEnum))
                {
                    rawValue = dataHandler.GetRawValue(slider.sliderValue);
                    found = true;
                }
            }

            if (!found)
            {
                ErrorInformer.AddErrorMessage(
                    "Found no raw value when looking for it with data type. Is the data type serialized?");
            }

            return rawValue;
        }
        
        /// <summary>
        /// Returns the minimum raw range value (in actual raw number, normalizing == false) for a specific dataType.
        /// </summary>
        public float GetRawMinValueFromDataHandler(T dataType)
        {
            // Returns the stored min as is, not normalized. No match gives 0 plus an error.
            bool found = false;
            float rawValue = 0;
            foreach (var dataHandler in dataHandlers)
            {
                if (dataType.Equals(dataHandler.backEndEnum))
                {
                    rawValue = dataHandler.rawRangeMinCustom;
                    found = true;
                }
            }

            if (!found)
            {
                ErrorInformer.AddErrorMessage(
                    "Found no raw value when looking for it with data type. Is the data type serialized?");
            }

            return rawValue;
        }
        
        /// <summary>
        /// Returns the maximum raw range value (in actual raw number, normalizing == false) for a specific dataType.
        /// </summary>
        public float GetRawMaxValueFromDataHandler(T dataType)
        {
            // Returns the stored max as is. No match gives 0 plus an error.
            bool found = false;
            float rawValue = 0;
            foreach (var dataHandler in dataHandlers)
            {
                if (dataType.Equals(dataHandler.backEndEnum))
                {
                    rawValue = dataHandler.rawRangeMaxCustom;
                    found = true;
                }
            }

            if (!found)
            {
                ErrorInformer.AddErrorMessage(
                    "Found no raw value when looking for it with data type. Is the data type serialized?");
            }

            return rawValue;
        }
        
        /// <summary>
        /// Converts the supplied raw value into a normalized value based on the rawmin- and rawmax- values supplied in the specific
        /// dataType. Then adds it to the slider (without notifing).
        /// </summary>
        /// <param name="rawValue"></param>
        /// <param name="dataType"></param>
        public void SetRawValueOnSlider(int rawValue, T dataType)
        {
            // An unmatched dataType logs nothing and moves the slider to 0. A duplicate
            // backEndEnum uses the last match.
            float normalizeValue = 0;
            foreach (var dataHandler in dataHandlers)
            {
                if (dataType.Equals(dataHandler.backEndEnum))
                {
                    normalizeValue = dataHandler.GetNormalizeValue(rawValue);
                }
            }
            slider.SetSliderValue(normalizeValue, false, false);
        }
    }
}
