using System;
using System.Globalization;

/// <summary>
/// Shows a number with the decimals asked for; ROUNDED rounds to them, NOTROUNDED cuts the other decimals off.
/// </summary>
public static class NumberToStringUtil
{
    public static string GetStringFromNumber(float number, NumberToStringBehavior behavior, NumberToStringRounded rounded)
    {
        int decimals;
        switch (behavior)
        {
            case NumberToStringBehavior.NODECIMALS: decimals = 0; break;
            case NumberToStringBehavior.ONEDECIMAL: decimals = 1; break;
            case NumberToStringBehavior.TWODECIMALS: decimals = 2; break;
            default: return number.ToString(CultureInfo.InvariantCulture);
        }

        double scale = Math.Pow(10, decimals);
        double value = rounded == NumberToStringRounded.ROUNDED
            ? Math.Round(number * scale, MidpointRounding.AwayFromZero) / scale
            : Math.Truncate(number * scale) / scale;
        return value.ToString("F" + decimals, CultureInfo.InvariantCulture);
    }
}
