using System.Runtime.InteropServices;

// Wreckfest 2 UDP telemetry, laid out from the reader WF_2
namespace Assets.Race_Hub_Scripts.Services.SimData.SimClasses.WF_2UDPFormat
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ParticipantsTiming
    {
        public Header header;
        public uint participantVisibility;       // bit a participant
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)] public ParticipantTiming[] participantsTiming;
    }
}
