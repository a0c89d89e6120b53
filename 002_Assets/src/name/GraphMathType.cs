/*
 * Three enum values, numbered 0, 1 and 2 in declaration order.
 */
namespace UtilsGeneric
{
    public enum GraphMathType
    {
        Linear,
        Exponential,
        ExponentialInverse
    }
}
