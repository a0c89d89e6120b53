using System.Runtime.InteropServices;

// Wreckfest 2 UDP telemetry, laid out from the reader WF_2
namespace Assets.Race_Hub_Scripts.Services.SimData.SimClasses.WF_2UDPFormat
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Driveline
    {
        public byte gear;                         // 0 reverse, 1 neutral, 2 first
        public byte gearMax;
        public float speed;                       // m/s
    }
}
