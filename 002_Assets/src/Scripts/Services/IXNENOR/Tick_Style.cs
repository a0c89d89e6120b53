/*
 * Tick styles: None, Center, Sides, Left, Right, each with an _Inv variant.
 */
namespace Race_Hub_Scripts.Services.IXNENOR
{
    public enum Tick_Style
    {
        None,
        Center,
        Sides,
        Left,
        Right,
        Center_Inv,
        Sides_Inv,
        Left_Inv,
        Right_Inv
    }
}
