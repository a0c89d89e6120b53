/*
 * Holds a color-style name for each button state and paints one Image with the style that matches
 * a given state. Highlighted and pressed also pass an offset to ColorStyleUtil; the other states
 * use the plain style. The setters change only the stored names, so a new color shows up on the
 * next ApplyColor call.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class ButtonColorImage
{
    public ColorStyleNames colorNormal;

    public ColorStyleNames colorHighlighted;

    public ColorStyleOffsets colorHighlightedOffset;

    public ColorStyleNames colorPressed;

    public ColorStyleOffsets colorPressedOffset;

    public ColorStyleNames colorSelected;
    public ColorStyleNames colorDisabled;

    public Image image;


    public bool ApplyColor(ButtonState buttonState)
    {
        if (image == null)
        {
            // With no image assigned nothing is painted, and false reports that.
            return false;
        }

        switch (buttonState)
        {
            case ButtonState.NORMAL:
                image.color = ColorStyleUtil.GetColorFromStyle(colorNormal);
                break;
            case ButtonState.PRESSED:
                // The pressed offset is applied on top of the pressed style, letting it differ
                // from the base color without needing a separate style name.
                image.color = ColorStyleUtil.GetColorFromStyle(colorPressed, colorPressedOffset);
                break;
            case ButtonState.DISABLED:
                image.color = ColorStyleUtil.GetColorFromStyle(colorDisabled);
                break;
            case ButtonState.SELECTED:
                image.color = ColorStyleUtil.GetColorFromStyle(colorSelected);
                break;
            case ButtonState.HIGHLIGHTED:
                image.color = ColorStyleUtil.GetColorFromStyle(colorHighlighted, colorHighlightedOffset);
                break;
        }

        return true;
    }

    public void SetColorStyleNameNormal(ColorStyleNames colorStyleName)
    {
        colorNormal = colorStyleName;
    }

    public void SetColorStyleNameHighlighted(ColorStyleNames colorStyleName)
    {
        colorHighlighted = colorStyleName;
    }

    public void SetColorStyleNamePressed(ColorStyleNames colorStyleName)
    {
        colorPressed = colorStyleName;
    }

    public void SetColorStyleNameSelected(ColorStyleNames colorStyleName)
    {
        colorSelected = colorStyleName;
    }

    public void SetColorStyleNameDisabled(ColorStyleNames colorStyleName)
    {
        colorDisabled = colorStyleName;
    }

    /// <summary>
    /// Replacing the image does not paint it; call ApplyColor afterwards to color the new image.
    /// </summary>
    public void SetResource(Image imageToSet)
    {
        image = imageToSet;
    }
}
