using System;

// Wreckfest 2 UDP telemetry, laid out from the reader WF_2
namespace Assets.Race_Hub_Scripts.Services.SimData.SimClasses.WF_2UDPFormat
{
    [Flags]
    public enum PlayerStatusFlags : byte
    {
        PLAYER_STATUS_PHYSICS_RUNNING = 1,
        PLAYER_STATUS_IN_RACE = 2,
    }
}
