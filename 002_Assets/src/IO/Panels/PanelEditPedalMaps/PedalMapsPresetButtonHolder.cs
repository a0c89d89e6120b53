/*
 * Keeps preset button images together with two named color styles. It recolors one button, chosen
 * by array index, with the normal or the selected style, and ColorStyleUtil turns the style name
 * into a color.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

[Serializable]
public class PedalMapsPresetButtonHolder
{
    public ColorStyleNames colorStateNormal;
    public ColorStyleNames colorStateSelected;
    public PedalMapsPresetButton[] pedalMapsPresetButtons;

    public void ApplyColorNormal(int index)
    {
        pedalMapsPresetButtons[index].ApplyColor(colorStateNormal);
    }
    /// <summary>
    /// The index must be within pedalMapsPresetButtons.
    /// </summary>
    public void ApplyColorSelected(int index)
    {
        pedalMapsPresetButtons[index].ApplyColor(colorStateSelected);
    }
}

[Serializable]
public class PedalMapsPresetButton
{
    public Image buttonImage;

    public void ApplyColor(ColorStyleNames colorStyleName)
    {
        buttonImage.color = ColorStyleUtil.GetColorFromStyle(colorStyleName);
    }
}
