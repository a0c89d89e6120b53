/*
 * Drives the colors of other layout elements from game data. Each frame, DataUpdated reads a bool,
 * float or string value, or a backend color key, from the data identifiers and turns it into a
 * color according to mode. That color goes to every element in layoutElements through their
 * SetColor overrides. Bool data switches between two style colors. Floats are normalized between
 * the min and max factors, then thresholded or blended in HSV. Strings are parsed as floats or
 * matched against a matcher. Setup paints color1 first, so the targets start in a known color.
 */
using MyBox;
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.Services.SimData;
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using Race_Hub_Scripts.MelteNo;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;

namespace Display
{
    public class DisplayLayoutElementColor : DisplayLayoutElementBase
    {
        /// <summary>
        /// Targets that receive the computed color; each one must override SetColor and GetColor,
        /// otherwise the base class logs an error on every call.
        /// </summary>
        [SerializeField]
        private List<DisplayLayoutElementBase> layoutElements;

        [SerializeField]
        private DisplayLayoutColorDataType dataType;

        [SerializeField]
        private DisplayLayoutColorInterpType mode;

        [SerializeField]
        private ColorStyleNamesDisplay color1;

        [SerializeField]
        private ColorStyleNamesDisplay color2;

        /// <summary>
        /// Lower bound handed to NormalizationUtil.GetNormalizedValue together with
        /// normalizationFactorMax; the result is the 0.5 threshold input in DEFAULT mode and the
        /// blend factor in NORMALIZEDLINEAR mode.
        /// </summary>
        [SerializeField]
        private float normalizationFactorMin;

        [SerializeField]
        private float normalizationFactorMax;

        [SerializeField]
        private DisplayColorStringMatch stringMatcher;

        [SerializeField]
        private DisplayColorFloatMatch floatMatcher;

        //split so we don't do an update first where we set our color to weird data
        private bool firstUpdateDone = false;

        protected override void DataUpdated()
        {
            // The Float and String cases index data[0] without a check, so those data types need
            // at least one identifier; only BackendControl guards against an empty list.
            switch (dataType)
            {

                case DisplayLayoutColorDataType.Bool:
                    {
                        SetColorWithBool();
                        break;
                    }

                case DisplayLayoutColorDataType.Float:
                    {
                        var data = GameDataMediator.GetGameDataFloat(this.data[0]);
                        Gamedatafloat = data;
                        SetColorWithFloat(data);
                        break;
                    }

                case DisplayLayoutColorDataType.String:
                    {
                        var data = GameDataMediator.GetGameDataString(this.data[0]);
                        Gamedatastring = data;
                        SetColorWithString(data);
                        break;
                    }
                case DisplayLayoutColorDataType.BackendControl:
                    if (!this.data.IsNullOrEmpty())
                    {
                        // A KeyShort.NONE result means the identifier has no backend key, and the
                        // colors are then left as they are.
                        var key = GameDataMediator.GetKeyShortFromGameDataIdentifier(this.data[0]);
                        if (key != KeyShort.NONE)
                        {
                            // The fallback chain is the global color dictionary, then the player
                            // color dictionary, then NORMAL_OFFWHITE, so a known key always
                            // produces some color.
                            var color1Set = GlobalSimData.GetValue_ColorDictionary(key);
                            if (color1Set == ColorStyleNamesDisplay.NONE)
                            {
                                color1Set = GlobalSimData.GetValue_Player_ColorDictionary(key);
                            }
                            if (color1Set == ColorStyleNamesDisplay.NONE)
                            {
                                color1Set = ColorStyleNamesDisplay.NORMAL_OFFWHITE;
                            }
                            SetColors(color1Set);
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        protected override void Setup()
        {
            SetColors(color1);
        }

        private void SetColors(ColorStyleNamesDisplay color)
        {
            var colorN = ColorStyleUtil.GetDisplayColorFromStyle(color);
            foreach (var display in layoutElements)
            {
                display.SetColor(colorN);
            }
        }

        private void SetColorsDirect(Color color)
        {
            foreach (var display in layoutElements)
            {
                display.SetColor(color);
            }
        }

        /// <summary>
        /// Any single true identifier selects color2; all false, or an empty data list, selects
        /// color1.
        /// </summary>
        private void SetColorWithBool()
        {
            var newBool = false;
            foreach (var data in this.data)
            {
                if (GameDataMediator.GetGameDataBool(data))
                {
                    newBool = true;
                    break;
                }
            }
            if (newBool)
            {
                SetColors(color2);
            }
            else
            {
                SetColors(color1);
            }
        }

        /// <summary>
        /// DEFAULT and NORMALIZEDLINEAR parse the text as an invariant-culture float and reuse
        /// SetColorWithFloat. NumberStyles.Float allows no group separators, so "3.5" parses but
        /// "3,5" does not, and a failed parse leaves the colors unchanged.
        /// </summary>
        private void SetColorWithString(string str)
        {
            var converFloat = false;
            switch (mode)
            {
                case DisplayLayoutColorInterpType.DEFAULT:
                    converFloat = true;
                    break;

                case DisplayLayoutColorInterpType.NORMALIZEDLINEAR:
                    converFloat = true;
                    break;

                case DisplayLayoutColorInterpType.COLORSTRINGMATCH:
                    SetColors(stringMatcher.GetMatch(str));
                    break;

                case DisplayLayoutColorInterpType.COLORFLOATMATCH:
                    // A string that does not parse as a float is ignored here as well.
                    if (float.TryParse(str, NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
                        SetColorsDirect(floatMatcher.GetMatch(value));
                    break;
            }

            if (converFloat && float.TryParse(str, NumberStyles.Float, CultureInfo.InvariantCulture, out var floatdata))
            {
                SetColorWithFloat(floatdata);
            }

        }

        private void SetColorWithFloat(float value)
        {
            // Computed for every mode but read only by DEFAULT and NORMALIZEDLINEAR.
            var normalized = NormalizationUtil.GetNormalizedValue(value, normalizationFactorMin, normalizationFactorMax);
            switch (mode)
            {
                case DisplayLayoutColorInterpType.DEFAULT:
                    {
                        // Above 0.5 gives color1 and exactly 0.5 or below gives color2, so in this
                        // mode color1 marks the high end.
                        if (normalized > 0.5f)
                        {
                            SetColors(color1);
                        }
                        else
                        {
                            SetColors(color2);
                        }
                        break;
                    }
                case DisplayLayoutColorInterpType.NORMALIZEDLINEAR:
                    SetColorLerpSmoothWithFloat(value, normalized);
                    break;

                case DisplayLayoutColorInterpType.COLORSTRINGMATCH:
                    // N0 rounds to a whole number with group separators in the current culture,
                    // e.g. 1234.6 becomes "1,235" in a comma-grouping culture, so the string
                    // matcher must use that form.
                    SetColors(stringMatcher.GetMatch(value.ToString("N0")));
                    break;

                case DisplayLayoutColorInterpType.COLORFLOATMATCH:
                    SetColorsDirect(floatMatcher.GetMatch(value));
                    break;
            }
        }

        //color applied if the color elements not already set, to obey the compare
        private Color oldColor = Color.clear;
        /// <summary>
        /// Blends color1 to color2 in HSV space. Hue is interpolated linearly rather than around
        /// the wheel, e.g. hues 0.0 and 0.8 at factor 0.5 give hue 0.4, which passes through green
        /// instead of magenta.
        /// </summary>
        private void SetColorLerpSmoothWithFloat(float value, float lerpFactor)
        {
            var color1 = ColorStyleUtil.GetDisplayColorFromStyle(this.color1);
            var color2 = ColorStyleUtil.GetDisplayColorFromStyle(this.color2);
            // Select is lazy, so GetColor on the targets is only called when the All check below
            // runs, i.e. when the new color differs from oldColor.
            var currentSetColors = layoutElements.Select(x => x.GetColor());

            Color.RGBToHSV(color1, out float h1, out float s1, out float v1);
            Color.RGBToHSV(color2, out float h2, out float s2, out float v2);
            float h = Mathf.Lerp(h1, h2, lerpFactor);
            float s = Mathf.Lerp(s1, s2, lerpFactor);
            float v = Mathf.Lerp(v1, v2, lerpFactor);

            var colorFinal = Color.HSVToRGB(h, s, v);
            // Skips the push when the color matches the last one applied or every target already
            // shows it. All on an empty target list returns true, so with no targets nothing is
            // set.
            if (oldColor.CompareRGB(colorFinal) || currentSetColors.All(x => x.CompareRGB(colorFinal)))
            {
                return;
            }
            oldColor = colorFinal;
            SetColorsDirect(colorFinal);
        }

        /// <summary>
        /// The new matcher is used from the next COLORFLOATMATCH update on.
        /// </summary>
        public void UpdateFloatMatcher(DisplayColorFloatMatch matcher)
        {
            floatMatcher = matcher;
        }
    }
}
