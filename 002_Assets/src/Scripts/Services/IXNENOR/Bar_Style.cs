/*
 * Bar styles: None, Frame_1 or Frame_2.
 */
namespace Race_Hub_Scripts.Services.IXNENOR
{
    public enum Bar_Style
    {
        None,
        Frame_1,
        Frame_2
    }
}
