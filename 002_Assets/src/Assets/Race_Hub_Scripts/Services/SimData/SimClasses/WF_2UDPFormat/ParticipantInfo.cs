/*
 * Identity of one Wreckfest 2 participant: a signed index followed by three fixed-width text
 * fields.
 */
using System.Runtime.InteropServices;

// Wreckfest 2 UDP telemetry, laid out from the reader WF_2
namespace Assets.Race_Hub_Scripts.Services.SimData.SimClasses.WF_2UDPFormat
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ParticipantInfo
    {
        public short participantIndex;
        /// <summary>
        /// Under the default ANSI layout each string takes SizeConst bytes, so carName starts at
        /// offset 66 and playerName at 130.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string carId;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string carName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string playerName;
    }
}
