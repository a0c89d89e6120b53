/*
 * Session details carried in the Wreckfest 2 main packet: track identity and length, game mode,
 * lap and event length, and the sector split values.
 */
using System.Runtime.InteropServices;

// Wreckfest 2 UDP telemetry, laid out from the reader WF_2
namespace Assets.Race_Hub_Scripts.Services.SimData.SimClasses.WF_2UDPFormat
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Session
    {
        /// <summary>
        /// With Pack = 1 there is no padding, so trackName starts at byte 64, trackLength at 160
        /// and sectorFract2 at 176. The struct is 180 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string trackId;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 96)] public string trackName;
        public float trackLength;                 // metres
        public GameMode gameMode;
        public ushort laps;
        public int eventLength;                   // seconds
        public byte sectorCount;
        public float sectorFract1;
        public float sectorFract2;
    }
}
