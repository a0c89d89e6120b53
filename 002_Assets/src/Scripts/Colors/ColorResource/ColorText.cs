using System;
using UnityEngine.UI;

/// <summary>
/// This class takes in an UI Text and a required color which HAS to be specified in the colorpalette csv file.
/// It applies those colors onto the text.
/// It performs a maximum of 1 series of reflection calls per IColor Interface implementing class
/// </summary>

[Serializable]
public class ColorText : ColorResource
{
    public ColorStyleNames color;
    public Text text;

    /// <summary>
    /// Always returns true, so text must be assigned before this is called.
    /// </summary>
    public override bool ApplyColor()
    {
        text.color = ColorStyleUtil.GetColorFromStyle(color);
        return true;
    }

    /// <summary>
    /// Does not reapply. Call ApplyColor after changing the style.
    /// </summary>
    public void SetColorStyleName(ColorStyleNames colorStyleName)
    {
        color = colorStyleName;
    }

    public void SetResource(Text textToSet)
    {
        text = textToSet;
    }
}
