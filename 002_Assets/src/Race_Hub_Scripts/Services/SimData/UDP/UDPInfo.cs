using System.Collections.Generic;
using System.Net;

namespace Race_Hub_Scripts.Services.SimData.UDP
{
    /// <summary>
    /// Inside this namespace, this name takes precedence over System.Net.EndPoint.
    /// </summary>
    public struct EndPoint
    {
        public IPEndPoint IpEndPoint { get; set; }
        public bool Active { get; set; }
        public string Format { get; set; }
    }
    
    public class UDPInfo
    {
        public int Standard_UDP_Port = 0;
        //Can be 0 when the sim is not active to get the correct port assigned via GlobalData.UDP_Port, do not use if-conditions around this
        public int UDP_Port = 0;
        public string receiveDataFormat;
        /// <summary>
        /// Starts empty rather than null, so it can be iterated without a null check.
        /// </summary>
        public List<string> forwardDataFormat = new List<string>();
    }

    public class UDPForwarding
    {
        public string IP_Str;
        public int port;
        public string format;
        public bool active;
        public PortResult result;
    }
}
