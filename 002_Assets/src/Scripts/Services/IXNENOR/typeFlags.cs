using System;

namespace Race_Hub_Scripts.Services.IXNENOR
{
    /// <summary>
    /// Type Flags of a Font_x.dat: Monospaced, Proportional
    /// </summary>
    [Flags]
    public enum typeFlags
    {
        None = 0,
        Monospaced = 1,
        Proportional = 2
    }
}
