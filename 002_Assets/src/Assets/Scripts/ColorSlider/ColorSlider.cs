using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This class takes in an UI Slider and a required color which HAS to be specified in the colorpalette csv file.
/// It applies those colors onto the slider.
/// It performs a maximum of 1 series of reflection calls per IColor Interface implementing class
/// </summary>
[Serializable]
public class ColorSlider : ColorResource
{
    public ColorStyleNames colorNormal;
    public ColorStyleNames colorHighlighted;
    public ColorStyleNames colorPressed;
    public ColorStyleNames colorSelected;
    public ColorStyleNames colorDisabled;
    public ColorStyleOffsets colorHighlightedOffset;
    public ColorStyleOffsets colorPressedOffset;

    public Slider slider;
    /// <summary>
    /// The struct is kept between calls. Fields not set in ApplyColor, such as fadeDuration, stay
    /// at their default of zero.
    /// </summary>
    private ColorBlock colors;

    /// <summary>
    /// Returns false and changes nothing while no slider is assigned. Each call rebuilds the whole
    /// block from the style fields, so it can run again after a theme change.
    /// </summary>
    public override bool ApplyColor()
    {
        if (slider == null)
        {
            return false;
        }

        colors.normalColor = ColorStyleUtil.GetColorFromStyle(colorNormal);
        colors.highlightedColor = ColorStyleUtil.GetColorFromStyle(colorHighlighted, colorHighlightedOffset);
        colors.pressedColor = ColorStyleUtil.GetColorFromStyle(colorPressed, colorPressedOffset);
        colors.selectedColor = ColorStyleUtil.GetColorFromStyle(colorSelected);
        colors.disabledColor = ColorStyleUtil.GetColorFromStyle(colorDisabled);
        // A multiplier of 1 leaves the style colours unscaled.
        colors.colorMultiplier = 1;

        // ColorBlock is a struct, so the slider only sees the new colours once the block is
        // assigned back.
        slider.colors = colors;

        return true;
    }

    /// <summary>
    /// Each setter reapplies at once, so changing one state rewrites all five colours.
    /// </summary>
    public void SetColorStyleNameNormal(ColorStyleNames colorStyleName)
    {
        colorNormal = colorStyleName;
        ApplyColor();
    }

    public void SetColorStyleNameHighlighted(ColorStyleNames colorStyleName)
    {
        colorHighlighted = colorStyleName;
        ApplyColor();
    }

    public void SetColorStyleNamePressed(ColorStyleNames colorStyleName)
    {
        colorPressed = colorStyleName;
        ApplyColor();
    }

    public void SetColorStyleNameSelected(ColorStyleNames colorStyleName)
    {
        colorSelected = colorStyleName;
        ApplyColor();
    }

    public void SetColorStyleNameDisabled(ColorStyleNames colorStyleName)
    {
        colorDisabled = colorStyleName;
        ApplyColor();
    }

    public void SetResource(Slider sliderToSet)
    {
        slider = sliderToSet;
        ApplyColor();
    }
}
