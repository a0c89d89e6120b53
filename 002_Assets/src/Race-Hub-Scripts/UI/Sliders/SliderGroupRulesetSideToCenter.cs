using System.Collections.Generic;
using Race_Hub_Scripts.Services;

public class SliderGroupRulesetSideToCenter : SliderGroupRuleset
{
    /// <summary>
    /// In this case - the changedIndex starts at the middle (0) and goes to the sides (total sliders / 2) - Validate these values so there is no overlap
    /// </summary>
    public override List<float> ValidateValues(List<float> values, int changedIndex)
    {
        // With 5 values the middle index is 2. With 4 values it is also 2, the first index of the
        // right half.
        var middleValueIndex = values.Count / 2;
        
        //The changedindex is before the middle index - use code for left to right
        if (changedIndex < middleValueIndex)
        {
            //Change left side
            for (int x = changedIndex; x >= 0; x--)
            {
                // Walks outward from the changed slider to index 0, then inward to the middle,
                // comparing each value against the changed one.
                values[x] = CheckValueIsSmaller(values[changedIndex], values[x]);
            }

            //Change right side
            for (int x = changedIndex; x <= middleValueIndex; x++)
            {
                values[x] = CheckValueIsBigger(values[changedIndex], values[x]);
            }
        }
        else if (changedIndex > middleValueIndex)
        {
            //Change left side
            for (int x = changedIndex; x >= middleValueIndex; x--)
            {
                values[x] = CheckValueIsBigger(values[changedIndex], values[x]);
            }

            //Change right side
            for (int x = changedIndex; x < values.Count; x++)
            {
                values[x] = CheckValueIsSmaller(values[changedIndex], values[x]);
            }
        }
        else
        {
            //Change left side
            for (int x = 0; x < values.Count; x++)
            {
                // When the middle slider changed, every value is compared against it in one pass.
                values[x] = CheckValueIsSmaller(values[changedIndex], values[x]);
            }
        }
        
        return values;
    }

    //This is just so 3D looks don't break - which use the left/right ruleset as default
    public override List<float> ConvertValuesToLeftToRight(List<float> values)
    {
        // Values pass through unchanged, and an error is logged on every call.
        ErrorInformer.AddErrorMessage("VALUE CONVERSION NOT IMPLEMENTED FOR SIDETOCENTER");
        return values;
    }

    public override List<float> ConvertValuesFromLeftToRightToRuleset(List<float> values)
    {
        ErrorInformer.AddErrorMessage("VALUE CONVERSION NOT IMPLEMENTED FOR SIDETOCENTER");
        return values;
    }
}
