/*
 * Extension that compares two System.Drawing colors channel by channel, alpha included, and
 * reports a match only when every channel differs by at most the tolerance. With tolerance 4, R
 * values 100 and 104 pass but 100 and 105 fail; a negative tolerance never matches.
 */
using System;
using System.Drawing;

namespace Race_Hub_Scripts.Utils
{
    public static class CompareUtil
    {
        public static bool EqualsWithTolerance(this Color color, Color other, int tolerance)
        {
            if (Math.Abs(color.A - other.A) > tolerance) return false;
            if (Math.Abs(color.R - other.R) > tolerance) return false;
            if (Math.Abs(color.G - other.G) > tolerance) return false;
            if (Math.Abs(color.B - other.B) > tolerance) return false;
            return true;
        }
    }
}
