/*
 * Feature version values, numbered 0 to 5 in declared order.
 */
namespace Race_Hub_Scripts.MelteNo
{
    public enum RaceLCDFeatureVersion
    {
        fv1_0,
        fv2_0,
        fv2_1,
        fv2_2,
        fv2_3,
        fv_Future
    }
}
