using System.Collections.Generic;
using Mediators.SteeringWheel;

/// <summary>
/// The rule that keeps the values of a group of sliders (e.g. the RPM limits of the shift lights) in order when one
/// of them is moved, and converts the values between the ruleset's order and plain left to right.
/// </summary>
public abstract class SliderGroupRuleset
{
    //The ruleset of the shift lights when Race Hub drives them (mirrored from the sides to the center); none for SimHub
    public static SliderGroupRuleset GetRulesetFromShiftLightSetting(ShiftLightDropdownSettings setting)
    {
        switch (setting)
        {
            case ShiftLightDropdownSettings.RACEHUB:
                return new SliderGroupRulesetSideToCenterMirrored();
            default:
                return null;
        }
    }

    public abstract List<float> ValidateValues(List<float> values, int changedIndex);

    public abstract List<float> ConvertValuesToLeftToRight(List<float> values);

    public abstract List<float> ConvertValuesFromLeftToRightToRuleset(List<float> values);

    //The value, but no bigger than the value that was changed
    protected float CheckValueIsSmaller(float changedValue, float value)
    {
        return value > changedValue ? changedValue : value;
    }

    //The value, but no smaller than the value that was changed
    protected float CheckValueIsBigger(float changedValue, float value)
    {
        return value < changedValue ? changedValue : value;
    }
}
