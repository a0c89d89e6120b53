using System;
using UnityEngine.UI;

/// <summary>
/// This class takes in an UI Image and a required color which HAS to be specified in the colorpalette csv file.
/// It applies those colors onto the image.
/// It performs a maximum of 1 series of reflection calls per IColor Interface implementing class
/// </summary>

[Serializable]
public class ColorImageDisplay : ColorResource
{
    public ColorStyleNamesDisplay color;
    public Image image;

    /// <summary>
    /// Reads the display palette, not the normal colour styles, and returns false when no image is
    /// assigned.
    /// </summary>
    public override bool ApplyColor()
    {
        if (image == null)
        {
            return false;
        }

        image.color = ColorStyleUtil.GetDisplayColorFromStyle(color);
        return true;
    }

    /// <summary>
    /// Stores the style only, so ApplyColor must run before the image changes.
    /// </summary>
    public void SetColorStyleName(ColorStyleNamesDisplay colorStyleName)
    {
        color = colorStyleName;
    }

    public void SetResource(Image imageToSet)
    {
        image = imageToSet;
    }
}
