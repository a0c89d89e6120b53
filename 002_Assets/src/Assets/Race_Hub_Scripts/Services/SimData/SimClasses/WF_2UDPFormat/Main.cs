using System.Runtime.InteropServices;

// Wreckfest 2 UDP telemetry, laid out from the reader WF_2
namespace Assets.Race_Hub_Scripts.Services.SimData.SimClasses.WF_2UDPFormat
{
    /// <summary>
    /// Main packet: the session and the player's car
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Main
    {
        public Header header;
        public PlayerStatusFlags playerStatusFlags;
        public MarshalFlags marshalFlagsPlayer;
        public Session session;
        public ParticipantInfo participantPlayerInfo;
        public ParticipantLeaderboard participantPlayerLeaderboard;
        public CarPlayer carPlayer;
    }
}
