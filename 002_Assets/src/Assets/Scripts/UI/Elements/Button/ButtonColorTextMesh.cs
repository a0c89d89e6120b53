/*
 * Holds one colour style name per button state for a TextMeshPro text and paints that text when a
 * state is applied. Two ApplyColor overloads take either a ButtonState or a UIInteractionState and
 * map each to its style, with HOVER using the highlighted style and SELECTEDNORMAL the selected
 * one. Only the pressed and highlighted styles pass their offsets to ColorStyleUtil; the others
 * pass ColorStyleOffsets.NONE. The setters swap style names at runtime, and SetResource chooses
 * which text later ApplyColor calls paint.
 */
using TMPro;
using UnityEngine;

[System.Serializable]
public class ButtonColorTextMesh
{
    public ColorStyleNames colorNormal;
    public ColorStyleNames colorHighlighted;
    public ColorStyleNames colorPressed;
    public ColorStyleNames colorSelected;
    public ColorStyleNames colorDisabled;
    public ColorStyleOffsets colorHighlightedOffset;
    public ColorStyleOffsets colorPressedOffset;
    public TextMeshProUGUI textMesh;

    /// <summary>
    /// Returns false without touching anything when no text is assigned; otherwise resolves the
    /// state's style through ColorStyleUtil and returns true. A state with no case below leaves the
    /// colour unchanged but still returns true.
    /// </summary>
    public bool ApplyColor(ButtonState buttonState)
    {
        if (textMesh == null)
        {
            return false;
        }

        switch (buttonState)
        {
            case ButtonState.NORMAL:
                textMesh.color = ColorStyleUtil.GetColorFromStyle(colorNormal, ColorStyleOffsets.NONE);
                break;

            case ButtonState.PRESSED:
                textMesh.color = ColorStyleUtil.GetColorFromStyle(colorPressed, colorPressedOffset);
                break;

            case ButtonState.DISABLED:
                textMesh.color = ColorStyleUtil.GetColorFromStyle(colorDisabled, ColorStyleOffsets.NONE);
                break;

            case ButtonState.SELECTED:
                textMesh.color = ColorStyleUtil.GetColorFromStyle(colorSelected, ColorStyleOffsets.NONE);
                break;

            case ButtonState.HIGHLIGHTED:
                textMesh.color = ColorStyleUtil.GetColorFromStyle(colorHighlighted, colorHighlightedOffset);
                break;
        }

        return true;
    }

    /// <summary>
    /// Same contract as the ButtonState overload, for UIInteractionState: false with no text, true
    /// otherwise, and the colour changes only when a case matches.
    /// </summary>
    public bool ApplyColor(UIInteractionState UIState)
    {
        if (textMesh == null)
        {
            return false;
        }

        switch (UIState)
        {
            case UIInteractionState.NORMAL:
                textMesh.color = ColorStyleUtil.GetColorFromStyle(colorNormal, ColorStyleOffsets.NONE);
                break;

            case UIInteractionState.PRESSED:
                textMesh.color = ColorStyleUtil.GetColorFromStyle(colorPressed, colorPressedOffset);
                break;

            case UIInteractionState.HOVER:
                textMesh.color = ColorStyleUtil.GetColorFromStyle(colorHighlighted, colorHighlightedOffset);
                break;
            
            case UIInteractionState.DISABLED:
                textMesh.color = ColorStyleUtil.GetColorFromStyle(colorDisabled, ColorStyleOffsets.NONE);
                break;

            case UIInteractionState.SELECTEDNORMAL:
                textMesh.color = ColorStyleUtil.GetColorFromStyle(colorSelected, ColorStyleOffsets.NONE);
                break;
        }

        return true;
    }

    /// <summary>
    /// The setters only store the style name; the text keeps its current colour until ApplyColor
    /// runs again.
    /// </summary>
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

    public void SetResource(TextMeshProUGUI textToSet)
    {
        textMesh = textToSet;
    }
}
