/*
 * Byte-sized shifter mode: HPattern is 0, Sequential is 1.
 */
namespace Mediators.Shifter
{
    public enum ShifterInputModes : byte
    {
        HPattern,
        Sequential
    }
}
