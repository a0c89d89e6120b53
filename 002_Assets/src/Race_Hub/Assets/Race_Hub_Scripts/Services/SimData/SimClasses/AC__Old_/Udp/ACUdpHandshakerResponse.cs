/*
 * Maps the game's handshake answer onto a fixed sequential layout for marshalling.
 */
using System.Runtime.InteropServices;

namespace Race_Hub_Scripts.Services.SimData.SimClasses.AC.Udp
{
    // Assetto Corsa remote telemetry: the game's answer to the handshake, 408 bytes
    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Unicode)]
    public struct ACUdpHandshakerResponse
    {
        /// <summary>
        /// Each name is an inline buffer of 50 two-byte chars, 100 bytes; four of them plus two
        /// ints give the 408, and a name keeps at most 49 chars before its terminator.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 50)] public string CarName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 50)] public string DriverName;
        public int Identifier;
        public int Version;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 50)] public string TrackName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 50)] public string TrackConfig;
    }
}
