using System.Runtime.InteropServices;
using Assets.Race_Hub_Scripts.Services.SimData.GameClasses;

namespace Assets.Race_Hub_Scripts.Services.SimData.SimClasses.Forza_UdpFormat
{
    // Forza Horizon "Data Out": Sled (232 bytes), 12 bytes unknown to the public spec, Car Dash (79 bytes), 1 byte, 324 bytes a packet
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Horizon_DataStruct
    {
        public FMS_7.ForzaSledDataStruct Sled;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
        public byte[] HorizonUnknown;
        public FMS_7.ForzaCarDashDataStruct CarDash;
    }
}
