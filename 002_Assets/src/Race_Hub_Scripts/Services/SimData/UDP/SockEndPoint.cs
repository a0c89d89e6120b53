using System.Net;
using System.Net.Sockets;

namespace Race_Hub_Scripts.Services.SimData.UDP
{
    /// <summary>
    /// A destination the received game packets are forwarded to: its socket, its address and the packet format it wants.
    /// </summary>
    public class SockEndPoint
    {
        public Socket sock;
        public IPEndPoint IpEndPoint;
        public string Format;
    }
}
