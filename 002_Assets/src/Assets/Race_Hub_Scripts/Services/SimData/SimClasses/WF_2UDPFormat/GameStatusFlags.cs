using System;

// Wreckfest 2 UDP telemetry, laid out from the reader WF_2
namespace Assets.Race_Hub_Scripts.Services.SimData.SimClasses.WF_2UDPFormat
{
    [Flags]
    public enum GameStatusFlags : byte
    {
        GAME_STATUS_PAUSED = 1,
        GAME_STATUS_REPLAY = 2,
        GAME_STATUS_SPECTATE = 4,
        GAME_STATUS_MULTIPLAYER_CLIENT = 8,
        GAME_STATUS_MULTIPLAYER_SERVER = 16,
        GAME_STATUS_IN_RACE = 32,
    }
}
