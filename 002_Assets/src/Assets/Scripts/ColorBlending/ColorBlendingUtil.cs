using UnityEngine;

/// <summary>
/// Util class to calculate a blended color over time with two colors
/// </summary>
public static class ColorBlendingUtil
{
    /// <summary>
    /// Calculate the blended color over HSV over time
    /// </summary>
    /// <param name="color1">color to start of with</param>
    /// <param name="color2">color to end to</param>
    /// <param name="t">amount to blends the colors. Should be between 0-1 as it will constrain it between these values</param>
    /// <returns>The blended color over the amount of time of T</returns>
    public static Color BlendHsv(Color color1, Color color2, float t)
    {
        float h1, s1, v1, h2, s2, v2;

        // Convert the colors to HSV
        Color.RGBToHSV(color1, out h1, out s1, out v1);
        Color.RGBToHSV(color2, out h2, out s2, out v2);

        // Clamp time to [0, 1] to prevent reverse gradient
        t = Mathf.Clamp01(t);

        // Calculate hue difference and ensure the shortest path
        float dH = h2 - h1;
        // Wrap the hue gap into [-0.5, 0.5] to go the short way round the wheel: from 0.9 to 0.1
        // the gap of -0.8 becomes 0.2, passing through red rather than cyan. The double modulo
        // below turns negative results back into range, so -0.1 becomes 0.9.
        if (dH > 0.5f) dH -= 1f;
        else if (dH < -0.5f) dH += 1f;

        // Interpolate hue with clamped values, ensuring hue is within [0, 1]
        float hBlended = ((h1 + t * dH) % 1f + 1f) % 1f;

        // Interpolate saturation and brightness
        float sBlended = Mathf.Lerp(s1, s2, t);
        float vBlended = Mathf.Lerp(v1, v2, t);

        // Convert HSV back to RGB
        Color blendedColor = Color.HSVToRGB(hBlended, sBlended, vBlended);
        // Alpha is not part of HSV and HSVToRGB returns it as 1, so it is blended on its own.
        blendedColor.a = Mathf.Lerp(color1.a, color2.a, t); // Interpolate alpha directly

        return blendedColor;
    }

    /// <summary>
    /// calculate blended color in linear rgb space
    /// Likely best to use Linear as default
    /// </summary>
    /// <param name="baseColor"></param>
    /// <param name="blendColor"></param>
    /// <param name="t">percentage 0-1 to blend with</param>
    /// <returns></returns>
    public static Color BlendLinear(Color baseColor, Color blendColor, float t)
    {
        // Ensure blending amount is within [0, 1]
        t = Mathf.Clamp01(t);

        // Perform linear interpolation for color and opacity
        return Color.Lerp(baseColor, blendColor, t);
    }
}
