using UnityEngine;

public static class ColorStyleNamesExtensions
{
    //The color of the style in the current theme
    public static Color GetColorFromStyle(this ColorStyleNames style, ColorStyleOffsets offset = ColorStyleOffsets.NONE)
    {
        return ColorStyleUtil.GetColorFromStyle(style, offset);
    }
}
