using System;

// Wreckfest 2 UDP telemetry, laid out from the reader WF_2
namespace Assets.Race_Hub_Scripts.Services.SimData.SimClasses.WF_2UDPFormat
{
    [Flags]
    public enum AssistFlags : byte
    {
        ASSIST_FLAGS_ABS_ACTIVE = 1,
        ASSIST_FLAGS_TCS_ACTIVE = 2,
        ASSIST_FLAGS_ESC_ACTIVE = 4,
    }
}
