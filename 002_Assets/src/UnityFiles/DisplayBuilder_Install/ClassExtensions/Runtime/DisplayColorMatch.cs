using Display;
using Race_Hub_Scripts.MelteNo.XML;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Display
{
    /// <summary>
    /// floatMatches must be non-empty and sorted ascending by Key, because GetMatch reads index 0
    /// and the last index as the range ends.
    /// </summary>
    [System.Serializable]
    public class DisplayColorFloatMatch
    {
        [SerializeField] private List<SerializableKeyValuePair<float, ColorStyleNamesDisplay>> floatMatches = new List<SerializableKeyValuePair<float, ColorStyleNamesDisplay>>();
        ColorStyleNamesDisplay lastColor;

        //Same as Display Color Match for floats, but returns a interpolated value for specified limits
        //If the value goes over any of the final defined limits, it just takes that color, no extrapolation going on
        public Color GetMatch(float value) //Every time a float value is compared, return the interpolated color
        {
            int i = 0;
            int j = floatMatches.Count - 1;
            // An empty list throws here, because index 0 is read before any count check.
            if (value <= floatMatches[0].Key) return ColorStyleUtil.GetDisplayColorFromStyle(floatMatches[0].Value); //If the value is lower or equal to the lowest limit, return the color of that limit
            if (value >= floatMatches[j].Key) return ColorStyleUtil.GetDisplayColorFromStyle(floatMatches[j].Value); //If the value is higher or equal to the highest limit, return the color of that limit

            for (int k = 0; k < floatMatches.Count - 1; k++)
            {
                // The ends are handled above, so for a sorted list some pair brackets the value.
                // If no pair does, i stays 0.
                if (value >= floatMatches[k].Key && value < floatMatches[k + 1].Key) //Otherwise, search for the limits the value is between
                {
                    i = k;
                    break;
                }
            }

            if (i >= floatMatches.Count - 1) return ColorStyleUtil.GetDisplayColorFromStyle(floatMatches[i].Value); //If we couldn't find any matches, return the last match

            Color color = ColorStyleUtil.GetDisplayColorFromStyle(floatMatches[i].Value);
            Color color2 = ColorStyleUtil.GetDisplayColorFromStyle(floatMatches[i + 1].Value);

            // Gives 0 at the lower limit and 1 at the upper limit.
            float num = NormalizationUtil.GetNormalizedValue(value, floatMatches[i].Key, floatMatches[i + 1].Key, true, false); //This is the time value for how far between the lowest (0.0f) and highest (1.0f) limit the value currently is

            Color.RGBToHSV(color, out float num2, out float num3, out float num4); //Because we want to blend the color, we need it on the HSV format
            Color.RGBToHSV(color2, out float num5, out float num6, out float num7);

            // Hue is lerped directly and does not wrap. Blending hue 0.9 to hue 0.1 passes through
            // 0.5 (cyan) rather than through red.
            float h = Mathf.Lerp(num2, num5, num);
            float s = Mathf.Lerp(num3, num6, num);
            float v = Mathf.Lerp(num4, num7, num);

            return Color.HSVToRGB(h, s, v);
        }

        /// <summary>
        /// Appends without sorting, so callers must add limits in ascending order.
        /// </summary>
        public void AddMatch(float limit, ColorStyleNamesDisplay color)
        {
            SerializableKeyValuePair<float, ColorStyleNamesDisplay> match = new SerializableKeyValuePair<float, ColorStyleNamesDisplay>();
            match.Key = limit;
            match.Value = color;
            floatMatches.Add(match);
        }
    }

    /// <summary>
    /// The first entry in stringMatches that matches wins, so list order matters.
    /// </summary>
    [System.Serializable]
    public class DisplayColorStringMatch //Changes a color depending on a string
    {
        [SerializeField] private bool containString;
        [SerializeField] private List<SerializableKeyValuePair<string, ColorStyleNamesDisplay>> stringMatches;
        ColorStyleNamesDisplay lastColor;

        //This function will return a color depending on the values given.
        public ColorStyleNamesDisplay GetMatch(string str) //Every time a string value is compared, if it matches, return color
        {
            foreach (SerializableKeyValuePair<string, ColorStyleNamesDisplay> match in stringMatches)
            {
                // With containString, an entry whose key occurs anywhere in str counts as a match.
                if (containString && str.Contains(match.Key)) //If the string must only contain part of the match
                {
                    lastColor = match.Value;
                    return match.Value;
                }
                else if (str == match.Key) //If the string must match the full string
                {
                    lastColor = match.Value;
                    return match.Value;
                }
            }

            // lastColor persists across calls. Before any match it is the enum's default value.
            return lastColor; //If nothing could be matched, return the last color that was asked for
        }
    }
}
