using System.Runtime.InteropServices;

// Wreckfest 2 UDP telemetry, laid out from the reader WF_2
namespace Assets.Race_Hub_Scripts.Services.SimData.SimClasses.WF_2UDPFormat
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Engine
    {
        public float rpm;
        public float rpmMax;
        public float rpmRedline;
        public float tempWater;                   // kelvin
        public float pressureOil;                 // kPa
    }
}
