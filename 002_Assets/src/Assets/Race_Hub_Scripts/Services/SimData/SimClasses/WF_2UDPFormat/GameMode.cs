
// Wreckfest 2 UDP telemetry, laid out from the reader WF_2
namespace Assets.Race_Hub_Scripts.Services.SimData.SimClasses.WF_2UDPFormat
{
    public enum GameMode : byte
    {
        GAME_MODE_BANGER = 0,
        GAME_MODE_DEATHMATCH = 1,
        GAME_MODE_LAST_MAN_STANDING = 2,
        GAME_MODE_OTHER = 3,
    }
}
