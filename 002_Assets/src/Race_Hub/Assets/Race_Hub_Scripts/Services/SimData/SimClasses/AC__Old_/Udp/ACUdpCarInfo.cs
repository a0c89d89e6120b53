using System.Runtime.InteropServices;

namespace Race_Hub_Scripts.Services.SimData.SimClasses.AC.Udp
{
    // Assetto Corsa remote telemetry: the car info the game sends on each physics step once subscribed, 328 bytes
    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Ansi)]
    public struct ACUdpCarInfo
    {
        public char Identifier;                   // 'a'
        public int Size;
        public float SpeedKmh;
        public float SpeedMph;
        public float SpeedMs;
        [MarshalAs(UnmanagedType.U1)] public bool IsAbsEnabled;
        [MarshalAs(UnmanagedType.U1)] public bool IsAbsInAction;
        [MarshalAs(UnmanagedType.U1)] public bool IsTcInAction;
        [MarshalAs(UnmanagedType.U1)] public bool IsTcEnabled;
        [MarshalAs(UnmanagedType.U1)] public bool IsInPit;
        [MarshalAs(UnmanagedType.U1)] public bool IsEngineLimiterOn;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)] public float[] AccG;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public int[] LapTimes;   // lapTime, lastLap, bestLap, lapCount
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)] public float[] Inputs;   // gas, brake, clutch, engineRPM, steer
        public int Gear;
        public float CgHeight;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 56)] public float[] Wheels;  // 14 values of 4 wheels each
        public float CarPositionNormalized;
        public float CarSlope;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)] public float[] CarCoordinates;
    }
}
