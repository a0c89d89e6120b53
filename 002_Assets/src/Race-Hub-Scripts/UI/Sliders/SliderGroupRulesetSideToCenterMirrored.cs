using System.Collections.Generic;
using Optimization;
using Race_Hub_Scripts.Services;
using UnityEngine;
using UnityEngine.UIElements;

public class SliderGroupRulesetSideToCenterMirrored : SliderGroupRuleset
{
    /// <summary>
    /// In this case - the changedIndex starts at the middle (0) and goes to the sides (total sliders / 2) - Validate these values so there is no overlap 
    /// </summary>
    public override List<float> ValidateValues(List<float> values, int changedIndex)
    {
        var middleValueIndex = values.Count / 2;

        // -1 means no particular slider changed, so it is treated as the middle one.
        if (changedIndex == -1) changedIndex = middleValueIndex;

        //The changedindex is before the middle index - use code for left to right
        if (changedIndex < middleValueIndex)
        {
            //Change left side
            for (int x = changedIndex; x >= 0; x--)
            {
                values[x] = CheckValueIsSmaller(values[changedIndex], values[x]);
                // Every write is copied to the opposite index. With 5 values, index 1 goes to
                // index 3, so both halves stay identical.
                values[values.Count -1 - x] = values[x];
            }

            //Change right side
            for (int x = changedIndex; x <= middleValueIndex; x++)
            {
                values[x] = CheckValueIsBigger(values[changedIndex], values[x]);
                values[values.Count -1 - x] = values[x];
            }
        }
        else if (changedIndex > middleValueIndex)
        {
            //Change left side
            for (int x = changedIndex; x >= middleValueIndex; x--)
            {
                values[x] = CheckValueIsBigger(values[changedIndex], values[x]);
                values[values.Count -1 - x] = values[x];
            }

            //Change right side
            for (int x = changedIndex; x < values.Count; x++)
            {
                values[x] = CheckValueIsSmaller(values[changedIndex], values[x]);
                values[values.Count -1 - x] = values[x];
            }
        }
        else
        {
            //Change left side
            for (int x = 0; x < values.Count; x++)
            {
                // This branch writes no mirror. Every value is compared directly against the
                // middle one.
                values[x] = CheckValueIsSmaller(values[changedIndex], values[x]);
            }
        }
        
        return values;
    }

    //This is just so 3D looks don't break - which use the left/right ruleset as default
    public override List<float> ConvertValuesToLeftToRight(List<float> values)
    {
        // Expands half a mirrored list into a full left-to-right one. For 5 values [a,b,c,d,e] the
        // result is [a, (a+b)/2, b, (b+c)/2, c].
        var valuesCount = values.Count;
        var middleValueIndex = valuesCount / 2;
        var clonedValues = new List<float>(values);

        for (int x = 0; x <= middleValueIndex; x++)
        {
            if (x < middleValueIndex)
            {
                values[x * 2] = clonedValues[x];
                values[x * 2 + 1] = Mathf.Lerp(clonedValues[x], clonedValues[x + 1], 0.5f);
            }
            else
            {
                values[values.Count-1] = clonedValues[values.Count / 2];
            }
        }
        
        return values;
    }

    public override List<float> ConvertValuesFromLeftToRightToRuleset(List<float> values)
    {
        var valuesCount = values.Count - 1;
        var clonedValues = new List<float>(values);

        for (int x = 0; x <= valuesCount; x++)
        {
            var value = clonedValues[x];

            if (x < valuesCount)
            {
                // Rounds x/2 half up: 1 gives 1, 2 gives 1, 3 gives 2. Later x overwrite earlier
                // ones, so [a,b,c,d,e] becomes [a,c,e,c,a].
                var result = (int)(x / 2f + 0.5f);
                values[result] = value;
                values[valuesCount-result] = value;
            }
            else
            {
                values[values.Count / 2] = value;
            }
        }

        return values;
    }
}
