using System.Runtime.InteropServices;

// Wreckfest 2 UDP telemetry, laid out from the reader WF_2
namespace Assets.Race_Hub_Scripts.Services.SimData.SimClasses.WF_2UDPFormat
{
    /// <summary>
    /// Header of every packet
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Header
    {
        public int signature;                     // 1869769584
        public PacketType packetType;
        public GameStatusFlags statusFlags;
        public int sessionTime;                   // ms
        public int raceTime;                      // ms
    }
}
