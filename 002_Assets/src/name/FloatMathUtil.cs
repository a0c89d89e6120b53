/*
 * True when a and b differ by strictly less than margin.
 */
namespace UtilsGeneric
{
    public static class FloatMathUtil
    {
        public static bool FloatEqualTo(float a, float b, float margin)
        {
            return System.Math.Abs(a - b) < margin;
        }
    }
}
