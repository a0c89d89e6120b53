/*
 * Holds UDPQuat: four floats laid out in x, y, z, w order with 1-byte packing, so no padding sits
 * between them.
 */
using System.Runtime.InteropServices;

namespace Assets.Race_Hub_Scripts.Services.SimData.SimClasses
{
    public static class PMR_ConversionHelper
    {
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct UDPQuat
        {
            public float x;
            public float y;
            public float z;
            public float w;
        }
    }
}
