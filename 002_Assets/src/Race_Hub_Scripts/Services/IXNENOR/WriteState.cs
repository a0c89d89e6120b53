/*
 * Write status of a partition section. isOk is zero, the default value.
 */
namespace Race_Hub_Scripts.Services.IXNENOR
{
    public enum WriteState : byte
    {
        isOk = 0
    }
}
