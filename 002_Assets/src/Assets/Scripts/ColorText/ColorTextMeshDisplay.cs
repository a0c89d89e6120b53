using System;
using TMPro;
using UnityEngine;

/// <summary>
/// This class takes in an TMPro Text and a required color which HAS to be specified in the colorpalette csv file.
/// It applies those colors onto the text.
/// It performs a maximum of 1 series of reflection calls per IColor Interface implementing class
/// </summary>

[Serializable]
public class ColorTextMeshDisplay : ColorResource
{
    public ColorStyleNamesDisplay color;
    public TextMeshProUGUI text;

    public override bool ApplyColor()
    {
        // Looked up once and reused for all four channels.
        var colr = ColorStyleUtil.GetDisplayColorFromStyle(color);
        // Channels are scaled to 0-255 and truncated, not rounded: 0.5 gives 127 and 1 gives 255.
        tempColorR = (int)(colr.r * 255);
        tempColorG = (int)(colr.g * 255);
        tempColorB = (int)(colr.b * 255);
        tempColorA = (int)(colr.a * 255);

        text.color = new UnityEngine.Color32((byte)tempColorR, (byte)tempColorG, (byte)tempColorB, (byte)tempColorA);
        return true;
    }

    public void SetColorStyleName(ColorStyleNamesDisplay colorStyleName)
    {
        color = colorStyleName;
    }

    public void SetResource(TextMeshProUGUI textToSet)
    {
        text = textToSet;
    }

    private int tempColorR;
    private int tempColorG;
    private int tempColorB;
    private int tempColorA;
}
