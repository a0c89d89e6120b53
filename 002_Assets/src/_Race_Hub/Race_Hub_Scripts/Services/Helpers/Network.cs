/*
 * Finds the machine's local IPv4 address once, in the static constructor, and validates IP
 * strings. It also probes UDP ports in the simulation range by trying to bind them. Ports found
 * busy are cached in unavailableReceivePorts, and TestLocalReceivePort checks that cache first.
 * After a scan, cached ports are reported busy without being rebound until the next
 * GetUnavailableUDPPorts clears the list.
 */
using Race_Hub_Scripts.Services.SimData.UDP;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace Race_Hub_Scripts.Services.Helpers
{
    public static class Network
    {
        public static IPAddress localIP;
        public static string localIP_Str;

        /// <summary>
        /// As used in the scan, Min is inclusive and Max is exclusive.
        /// </summary>
        public static Range simPortRange;
        public static List<int> unavailableReceivePorts;

        /// <summary>
        /// class constructor
        /// </summary>
        static Network()
        {
            unavailableReceivePorts = new List<int>();
            //Default sim port range to 20100-23200
            simPortRange.Min = 20100;//OutGauge,Dirt2
            simPortRange.Max = 23200;//KartKraft
            // try to find local IPv4 in LAN, WAN or Cable-Network
            localIP = GetIP();
            localIP_Str = localIP.ToString();
        }
        /// <summary>
        /// Gets IP
        /// </summary>
        /// <returns></returns>
        public static IPAddress GetIP()
        {
            IPAddress lIP;
            // Try cable connection
            try
            {
                using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, 0))
                {
                    // unreachable IP adress to connect to => connect to cable-access-point
                    socket.Connect("8.8.8.8", 65530);
                    lIP = ((IPEndPoint)socket.LocalEndPoint).Address;
                    socket.Close();
                }
            }
            catch // no valid client-network of network-cable found => loopback
            {
                return IPAddress.Parse("127.0.0.1");
            }
            return lIP;
        }

        public static bool IsValid_IP(string IP_string)
        {
            if (GetValid_IP(IP_string) != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns null when TryParse fails. TryParse also accepts short forms, such as "1", which
        /// is read as 0.0.0.1.
        /// </summary>
        public static IPAddress GetValid_IP(string IP_string)
        {
            IPAddress IP = null;
            IPAddress.TryParse(IP_string, out IP);
            return IP;
        }

        /// <summary>
        /// The list is cleared first so that TestLocalReceivePort does not answer from stale
        /// entries. The scan then binds each port from 20100 to 23199 in turn, which is 3100 ports
        /// with the defaults.
        /// </summary>
        public static void GetUnavailableUDPPorts()
        {
            unavailableReceivePorts.Clear();
            for (int i = simPortRange.Min; i < simPortRange.Max; i++)
            {
                if (!TestLocalReceivePort(i))
                {
                    unavailableReceivePorts.Add(i);
                }
            }
        }
        /// <summary>
        /// check local availability of ReceivePort
        /// </summary>
        /// <param name="port"></param>
        /// <returns></returns>
        public static bool TestLocalReceivePort(int port, int Listening_Milliseconds = 0)
        {
            if (unavailableReceivePorts.Contains(port))
            {
                return false;
            }
            try
            {
                UdpClient Socket = new UdpClient(port);
                if (Listening_Milliseconds > 0)
                {
                    Socket.Client.ReceiveTimeout = Listening_Milliseconds;
                    // The endpoint only fills the ref parameter and is overwritten with the
                    // sender's address if a datagram arrives.
                    IPEndPoint dummyEndpoint = new IPEndPoint(IPAddress.Parse("127.0.0.1"), port);
                    try
                    {
                        Socket.Receive(ref dummyEndpoint);
                    }
                    catch (SocketException e)
                    {
                        Socket.Close();
                        if (e.ErrorCode == 10060)
                        {
                            return true;
                        }
                        return false;
                    }
                }
                Socket.Close();
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
