using UnityEngine;

public static class ColorExtensions
{
    //Same red, green and blue, whatever the alpha
    public static bool CompareRGB(this Color color, Color other)
    {
        return Mathf.Approximately(color.r, other.r) && Mathf.Approximately(color.g, other.g) && Mathf.Approximately(color.b, other.b);
    }

    //Same hue and saturation at full brightness, fully opaque (how an LED's colour is shown in the UI)
    public static Color GetOpaqueColorWithFullValue(this Color color)
    {
        Color.RGBToHSV(color, out float hue, out float saturation, out _);
        return Color.HSVToRGB(hue, saturation, 1f);
    }
}
