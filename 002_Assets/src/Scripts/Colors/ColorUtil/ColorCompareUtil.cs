using System.Collections.Generic;
using UnityEngine;

public static class ColorCompareUtil
{
    /// <summary>
    /// compare two colors within a certain error factor
    /// </summary>
    /// <param name="color1"></param>
    /// <param name="color2"></param>
    /// <param name="errorFactor"></param>
    /// <returns>Returns true if the colors are similar </returns>
    public static bool CompareColor(Color color1, Color color2, float errorFactor = 0.01f)
    {
        float h1, s1, v1, h2, s2, v2;

        // Convert the colors to HSV
        Color.RGBToHSV(color1, out h1, out s1, out v1);
        Color.RGBToHSV(color2, out h2, out s2, out v2);

        // Hue, saturation and value must each fall within the factor. Alpha is never compared.
        bool valid = true;
        if (!checkCloseToEqual(h1, h2, errorFactor))
        {
            valid = false;
        }

        if (!checkCloseToEqual(s1, s2, errorFactor))
        {
            valid = false;
        }

        if (!checkCloseToEqual(v1, v2, errorFactor))
        {
            valid = false;
        }

        return valid;
    }

    private static bool checkCloseToEqual(float val1, float val2, float errorFactor)
    {
        // The bounds are open: with val2 at 0.5 and factor 0.01, only values strictly between 0.49
        // and 0.51 pass.
        return (val1 > val2 - errorFactor) && (val1 < val2 + errorFactor);
    }


    public static bool CheckColorListEqual(List<Color> colors)
    {
        // Every pair is compared because closeness is not transitive. A list of zero or one colour
        // returns true.
        for (int i = 0; i < colors.Count; i++)
        {
            for (int j = i + 1; j < colors.Count; j++)
            {
                if (!ColorCompareUtil.CompareColor(colors[i], colors[j], 0.01f))
                {
                    return false;
                }
            }
        }

        return true;
    }
}
