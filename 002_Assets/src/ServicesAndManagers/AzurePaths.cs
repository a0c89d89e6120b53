/*
 * Enumerates two named paths, racehub and firmware, in that order.
 */
namespace ServicesAndManagers
{
    public enum AzurePaths
    {
        racehub,
        firmware
    }
}
