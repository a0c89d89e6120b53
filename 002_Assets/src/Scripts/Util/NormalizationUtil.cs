/*
 * Maps raw values onto 0..1 and back by linear interpolation between a min and a max. The
 * PresetNormalizationRange variants look those bounds up from the enum and pass them on, rounding
 * on the raw side. Without clamping or inverting, the two directions undo each other.
 */
using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Converts raw values (device units, profile values, ranges of sliders) to 0..1 and back.
/// </summary>
public static class NormalizationUtil
{
    public static float GetNormalizedValue(float value, float min = 0, float max = ushort.MaxValue, bool clamp = true, bool invert = false)
    {
        // A zero-width range returns 0 instead of dividing by zero; otherwise 300 over 0..1000
        // gives 0.3.
        float normalized = Math.Abs(max - min) < float.Epsilon ? 0 : (value - min) / (max - min);
        // Clamping keeps out-of-range input inside 0..1: 1200 over 0..1000 gives 1, not 1.2.
        if (clamp)
            normalized = Mathf.Clamp01(normalized);
        return invert ? 1 - normalized : normalized;
    }

    public static float GetRawValue(float normalizedValue, float min, float max, bool round = false)
    {
        float raw = min + normalizedValue * (max - min);
        return round ? Mathf.Round(raw) : raw;
    }

    public static float GetNormalizedValueWithRangeEnum(float rawValue, PresetNormalizationRange range)
    {
        return GetNormalizedValue(rawValue, GetPresetNormalizationRangeMin(range), GetPresetNormalizationRangeMax(range));
    }

    public static float GetRawValueWithRangeEnum(float normalizedValue, PresetNormalizationRange range)
    {
        // Preset raw values are rounded: 0.5 over UINT8BIT gives 127.5, which Mathf.Round turns
        // into 128.
        return GetRawValue(normalizedValue, GetPresetNormalizationRangeMin(range), GetPresetNormalizationRangeMax(range), true);
    }

    public static float GetPresetNormalizationRangeMin(PresetNormalizationRange range) => GetPresetRange(range).min;

    public static float GetPresetNormalizationRangeMax(PresetNormalizationRange range) => GetPresetRange(range).max;

    //Ranges are read from the names: UINT8BIT, SINT16BIT ..., or _<min>TO<max> with NEG for a minus
    private static (float min, float max) GetPresetRange(PresetNormalizationRange range)
    {
        switch (range)
        {
            case PresetNormalizationRange.UINT8BIT: return (byte.MinValue, byte.MaxValue);
            case PresetNormalizationRange.UINT16BIT: return (ushort.MinValue, ushort.MaxValue);
            case PresetNormalizationRange.SINT8BIT: return (sbyte.MinValue, sbyte.MaxValue);
            case PresetNormalizationRange.SINT16BIT: return (short.MinValue, short.MaxValue);
        }

        // A name such as _NEG50TO50 becomes NEG50TO50, then -50TO50, and splits at TO into -50 and
        // 50; a name of another form throws here.
        string[] bounds = range.ToString().TrimStart('_').Replace("NEG", "-").Split("TO");
        return (int.Parse(bounds[0], CultureInfo.InvariantCulture), int.Parse(bounds[1], CultureInfo.InvariantCulture));
    }
}
