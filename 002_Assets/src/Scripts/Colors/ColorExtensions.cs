using UnityEngine;

public static class ColorExtensions
{
    //Same red, green and blue, whatever the alpha
    public static bool CompareRGB(this Color color, Color other)
    {
        return Mathf.Approximately(color.r, other.r) && Mathf.Approximately(color.g, other.g) && Mathf.Approximately(color.b, other.b);
    }
}
