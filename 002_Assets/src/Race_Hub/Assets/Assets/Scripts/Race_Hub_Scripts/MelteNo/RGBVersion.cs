/*
 * Two values: NonRGB is 0 and RGB1 is 1.
 */
namespace Race_Hub_Scripts.MelteNo
{
    public enum RGBVersion
    {
        NonRGB,
        RGB1
    }
}
