// Stand-in for a racing game's telemetry output: the UDP socket that sends to 127.0.0.1 and the loop that sends the
// game's packets 60 times a second; each game's stand-in builds its own packets.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace RaceHub.Stubs.Games
{
    public abstract class GameSender : IDisposable
    {
        private readonly UdpClient udp = new UdpClient(AddressFamily.InterNetwork);
        private readonly IPEndPoint target;

        protected GameSender(int port)
        {
            target = new IPEndPoint(IPAddress.Loopback, port);
        }

        /// <summary>Drives the player's car for the given time, sending the game's packets 60 times a second.</summary>
        public void Drive(double seconds)
        {
            var start = DateTime.UtcNow;
            double next = 0;
            while (true)
            {
                double t = (DateTime.UtcNow - start).TotalSeconds;
                if (t > seconds) break;
                if (t >= next)
                {
                    SendAt((float)t);
                    next += 1d / 60d;
                }
                Thread.Sleep(1);
            }
        }

        /// <summary>The game's packets at the time t (s) since the car set off.</summary>
        public abstract void SendAt(float t);

        protected void Send(byte[] packet) => udp.Send(packet, packet.Length, target);

        protected void Send<T>(T packet) where T : struct => Send(StructUtil.Serialize(packet));

        public void Dispose() => udp.Dispose();
    }
}
