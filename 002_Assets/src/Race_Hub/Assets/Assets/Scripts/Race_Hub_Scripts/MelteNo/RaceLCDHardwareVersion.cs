/*
 * Six hardware variants, numbered 0 to 5 in declared order.
 */
namespace Race_Hub_Scripts.MelteNo
{
    public enum RaceLCDHardwareVersion
    {
        RaceLCDv1,
        RaceLCDv2,
        RaceLCDv2RGB,
        CSX1,
        CSX2,
        GTX
    }
}
