/*
 * Status bits of one byte that combine, e.g. 3 is active and writing.
 */
using System;

namespace Race_Hub_Scripts.Services.IXNENOR
{
    [Flags]
    public enum RF_status_BitFlag : byte
    {
        _1_Active = 1,
        _2_isWriting = 2,
        _4_Moved_2_Recycle_Bin = 4
    }
}
