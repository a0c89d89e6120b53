/*
 * One compatible state and three that name an update or incompatibility.
 */
namespace Race_Hub_Scripts.MelteNo
{
    public enum Compatible
    {
        isCompatible,
        NeedFirmwareUpdate,
        NeedSoftwareUpdate,
        Incompatible
    }
}
