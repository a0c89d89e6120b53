
// Wreckfest 2 UDP telemetry, laid out from the reader WF_2
namespace Assets.Race_Hub_Scripts.Services.SimData.SimClasses.WF_2UDPFormat
{
    public enum PacketType : byte
    {
        PACKET_TYPE_MAIN = 0,
        PACKET_TYPE_PARTICIPANTS_LEADERBOARD = 1,
        PACKET_TYPE_PARTICIPANTS_TIMING = 2,
        PACKET_TYPE_PARTICIPANTS_TIMING_SECTORS = 3,
        PACKET_TYPE_PARTICIPANTS_MOTION = 4,
        PACKET_TYPE_PARTICIPANTS_INFO = 5,
        PACKET_TYPE_PARTICIPANTS_DAMAGE = 6,
    }
}
