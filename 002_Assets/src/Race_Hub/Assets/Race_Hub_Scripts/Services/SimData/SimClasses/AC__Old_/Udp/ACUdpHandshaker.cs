using System.Runtime.InteropServices;

namespace Race_Hub_Scripts.Services.SimData.SimClasses.AC.Udp
{
    // Assetto Corsa remote telemetry (UDP port 9996): the handshake a client sends; operationId 0 handshake,
    // 1 subscribe to car info updates, 2 subscribe to spot, 3 dismiss
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct ACUdpHandshaker
    {
        public int Identifier;
        public int Version;
        public int OperationId;
    }
}
