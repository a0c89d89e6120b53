using System;
using System.Collections.Generic;
using System.Linq;
using Michsky.UI.ModernUIPack;
using UnityEngine;
using Race_Hub_Scripts.Services;

/// <summary>
/// Keeps one LEDLightColor per LED selector across all registered groups. Each gets an index taken
/// from ledLightColorIndexOverrides, in the order the groups were added and their selectors are
/// listed.
/// </summary>
[System.Serializable]
public class LedLightColorHandler
{
    [SerializeField] private ColorStyleNames defaultColor;

    [SerializeField] List<int> ledLightColorIndexOverrides;

    private List<LEDLightColor> ledLightColors = new List<LEDLightColor>();

    private List<LEDSelectorGroup> ledSelectorGroups = new List<LEDSelectorGroup>();

    public void AddNewLightColor(LEDSelectorHandler selector, int indexOverride)
    {
        var lightColor = new LEDLightColor();
        lightColor.SetLEDSelector(selector);
        lightColor.SetColor(ColorStyleUtil.GetColorFromStyle(defaultColor, ColorStyleOffsets.NONE), true);
        lightColor.index = indexOverride;
        ledLightColors.Add(lightColor);
    }

    /// <summary>
    /// Result depends on when its called.
    /// If its called inside OnEnable from the LEDSelectorGroupHandler, the output is a reset state (after connectionbutton press, no colors should be green anymore until contact has been established again).
    /// After acknowledging that things work, this function writes the read from file colors to the ledselectors
    /// </summary>
    public void RepopulateLightColors()
    {
        // The list is cleared and rebuilt, so click and change actions added through this handler
        // are not carried over to the new entries. Add them again after any group is added or
        // removed.
        ledLightColors.Clear();

        int currentIndex = 0;

        foreach (var ledselectorgroup in ledSelectorGroups)
        {
            foreach (var ledselector in ledselectorgroup.GetLEDSelectorHandlers())
            {
                // Overrides are used one per selector across all groups, so two groups of four
                // selectors need eight entries. When they run out, the remaining selectors get no
                // entry at all.
                if (currentIndex >= ledLightColorIndexOverrides.Count)
                {
                    ErrorInformer.AddErrorMessage("Led Light Color Handler - There aren't enough color index overrides for the amount of LED selectors. Not all selectors will have overridden indexes.");
                    return;
                }
                
                AddNewLightColor(ledselector, ledLightColorIndexOverrides[currentIndex]);
                currentIndex++;
            }
        }
    }
    
    //These were used to accommodate changes to the led selector on the fly. Now, the index that the led selector has does not change on the fly, for legacy code support.
    public void AddLEDSelectorGroup(LEDSelectorGroup group)
    {
        // Adding the same group twice would create two entries for each of its selectors.
        if (ledSelectorGroups.Contains(group))
        {
            ErrorInformer.AddErrorMessage("Led Light Color Handler - You're trying to add the same group multiple times. This is not allowed.");
            return;
        }
        
        ledSelectorGroups.Add(group);
        RepopulateLightColors();
    }

    public void RemoveLEDSelectorGroup(LEDSelectorGroup group)
    {
        if (!ledSelectorGroups.Contains(group))
        {
            ErrorInformer.AddErrorMessage("Led Light Color Handler - You're trying to remove a group that doesn't exist. This is not allowed.");
            return;
        }
        
        ledSelectorGroups.Remove(group);
        RepopulateLightColors();
    }

    /// <summary>
    /// Returns the live list. It is cleared and refilled whenever a group is added or removed.
    /// </summary>
    public List<LEDLightColor> GetLEDLightColors()
    {
        return ledLightColors;
    }

    public void ApplyColorsOnLEDLightColors()
    {
        foreach (var ledschema in ledLightColors)
        {
            ledschema.ApplyColorToLEDSelector(false);
        }
    }

    public void AddLEDLightColorClickAction(Action<Color, int> action)
    {
        foreach (var ledschema in ledLightColors)
        {
            ledschema.AddLEDLightColorClickAction(action);
        }
    }
    
    public void RemoveLEDLightColorClickAction(Action<Color, int> action)
    {
        foreach (var ledschema in ledLightColors)
        {
            ledschema.RemoveLEDLightColorClickAction(action);
        }
    }
    
    public void AddLEDLightColorChangeAction(Action<Color, int> action)
    {
        foreach (var ledschema in ledLightColors)
        {
            ledschema.AddLEDLightColorChangedAction(action);
        }
    }
    
    public void RemoveLEDLightColorChangeAction(Action<Color, int> action)
    {
        foreach (var ledschema in ledLightColors)
        {
            ledschema.RemoveLEDLightColorChangedAction(action);
        }
    }
}
