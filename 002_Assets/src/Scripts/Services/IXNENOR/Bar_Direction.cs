namespace Race_Hub_Scripts.Services.IXNENOR
{
    /// <summary>
    /// Values from 2 on are delta bars (see BarDrawingFunctions.Send_Bar_Item_NEW)
    /// </summary>
    public enum Bar_Direction
    {
        Forward,
        Reverse,
        Delta
    }
}
