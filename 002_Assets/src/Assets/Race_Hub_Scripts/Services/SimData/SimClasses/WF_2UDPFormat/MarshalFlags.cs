using System;

// Wreckfest 2 UDP telemetry, laid out from the reader WF_2
namespace Assets.Race_Hub_Scripts.Services.SimData.SimClasses.WF_2UDPFormat
{
    [Flags]
    public enum MarshalFlags : ushort
    {
        MARSHAL_FLAGS_GREEN = 1,
        MARSHAL_FLAGS_BLUE = 2,
        MARSHAL_FLAGS_LASTLAP = 4,
        MARSHAL_FLAGS_FINISH = 8,
    }
}
