using System;
using Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects.DataTypes;
using UnityEngine;

namespace Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects
{
    public class HIO_HIDAxis : HumanInterfaceInput
    {
        /// <summary>
        /// Normalized axis state, after normalization using <see cref="AxisRange"/>
        /// </summary>
        public float ValueNorm { get; private set; }
        
        /// <summary>
        /// Raw state of the axis without any normalization
        /// </summary>
        public int ValueRaw { get; private set; }

        /// <summary>
        /// Range type the axis HID value will use
        /// </summary>
        public HIDInputRangeType AxisRange { get; }

        private readonly int presetNormalizationRangeMin;
        private readonly int presetNormalizationRangeMax;

        /// <summary>
        /// Always mapped as an Axis input; the given index is the position among axes.
        /// </summary>
        public HIO_HIDAxis(float orientation, Vector3 position, int hidMappingIndex, HIDInputRangeType axisRange, int compositeIndex) : base(orientation, position, new HIDInputMapping(HIDInputType.Axis, hidMappingIndex), compositeIndex)
        {
            AxisRange = axisRange;

            // Get preset ranges to use for normalization
            PresetNormalizationRange presetNormalizationRange = ConverterUtil.ConvertHIDInputRangeToPresetNormalizationRange(axisRange);
            // Resolved once here. The int cast drops any fractional part of the preset bounds.
            presetNormalizationRangeMin = (int)NormalizationUtil.GetPresetNormalizationRangeMin(presetNormalizationRange);
            presetNormalizationRangeMax = (int)NormalizationUtil.GetPresetNormalizationRangeMax(presetNormalizationRange);
        }

        /// <summary>
        /// Set the raw value from the HID report
        /// We will convert the raw value to normalized float using the provided ranges
        /// Not this function is very computationally heavy, so if we set the value from normalized, don't use this
        /// </summary>
        public bool SetValueRaw(int value)
        {
            // The change check is on the raw value. When it is unchanged, this returns false and
            // skips normalization.
            if (value == ValueRaw)
                return false;
            
            ValueRaw = value;
            ValueNorm = NormalizationUtil.GetNormalizedValue(value, presetNormalizationRangeMin, presetNormalizationRangeMax, true, false);

            return true;
        }
        
        /// <summary>
        /// Set the axis value from a normalized value
        /// We convert the value to raw value, using the same range as with <see cref="SetValueRaw"/>, but there is restriction
        /// that input raw value has to fit into the set range
        /// This is done to restrict perfodance issue of constantly transforming normalized input, into bound raw input
        /// </summary>
        public bool SetValueNorm(float value)
        {
            // Exact float comparison. Both setters keep ValueRaw and ValueNorm in step, but the
            // int cast truncates, so going from norm to raw and back may not give the same value.
            if (value == ValueNorm)
                return false;
            
            ValueNorm = value;
            ValueRaw = (int)NormalizationUtil.GetRawValue(value, presetNormalizationRangeMin, presetNormalizationRangeMax, true);
            return true;
        }
    }
}
