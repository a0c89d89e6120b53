/*
 * Two bar orientations: Horizontal comes before Vertical.
 */
namespace Race_Hub_Scripts.Services.IXNENOR
{
    public enum Bar_Orientation
    {
        Horizontal,
        Vertical
    }
}
