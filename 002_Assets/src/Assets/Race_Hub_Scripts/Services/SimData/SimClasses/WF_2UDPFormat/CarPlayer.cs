using System.Runtime.InteropServices;

// Wreckfest 2 UDP telemetry, laid out from the reader WF_2
namespace Assets.Race_Hub_Scripts.Services.SimData.SimClasses.WF_2UDPFormat
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CarPlayer
    {
        public Assists assists;
        public Driveline driveline;
        public Engine engine;
        public CarInput input;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public Tire[] tires;
    }
}
