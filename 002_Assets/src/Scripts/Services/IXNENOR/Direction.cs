/*
 * The four compass directions, listed clockwise from North to West.
 */
namespace Race_Hub_Scripts.Services.IXNENOR
{
    public enum Direction
    {
        North,
        East,
        South,
        West
    }
}
