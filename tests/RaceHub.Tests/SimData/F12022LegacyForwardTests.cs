using System.Net;
using System.Net.Sockets;
using Assets.Race_Hub_Scripts.Services.SimData.GameClasses;
using Race_Hub_Scripts.Services.Helpers;
using Race_Hub_Scripts.Services.SimData;
using Race_Hub_Scripts.Services.SimData.UDP;
using Xunit;

namespace RaceHub.Tests.SimData
{
    /// <summary>
    /// Codemasters F1 2022, forwarded in an older format: with F1 22 the sim that runs, a forwarding in format 2021 set
    /// through GlobalData, the packets the receiver takes on its port go out again through the legacy cast to the
    /// forwarding's 127.0.0.1 port, as 2021 packets with the game's values; so do F1 2021's, forwarded in format 2020.
    /// </summary>
    [Collection("GlobalSimData")]
    public class F12022LegacyForwardTests
    {
        [Fact]
        public void F1_22PacketsAreForwardedAs2021Packets()
        {
            using var game = UdpGame.Start(Sim_ID.F1_2022, 20400);
            // The probe climbs from one above the game's port to the first port that can receive,
            // so the tool never binds the game's port; with the game on 20400 and 20401 busy, the
            // tool gets 20402.
            int toolPort = game.Port + 1;
            while (!Network.TestLocalReceivePort(toolPort)) toolPort++;
            // The socket binds to loopback, the address the forwarding's IP_Str names.
            using var tool = new UdpClient(new IPEndPoint(IPAddress.Loopback, toolPort));
            var forwarding = GlobalData.AddUDPForwarding(Sim_ID.F1_2022,
                new UDPForwarding { IP_Str = "127.0.0.1", port = toolPort, format = "2021", active = true });
            // Anything other than Success means no forwarding was set up, and the rest of the test
            // could only time out.
            Assert.Equal(PortResult.Success, forwarding.result);

            // The header says 2022 while the body uses the 2021 layout; the checks below expect
            // the format rewritten to 2021 and the speed and gear kept.
            var packet = ByteCaster.GetBytes(new F12021UDPFormat.PacketCarTelemetryData
            {
                m_header = new F12021UDPFormat.PacketHeader
                {
                    m_packetFormat = 2022, m_packetId = F12021UDPFormat.PacketType.Car_Telemetry, m_sessionUID = 7, m_sessionTime = 12f
                },
                m_carTelemetryData1 = new F12021UDPFormat.CarTelemetryData { m_speed = 287, m_gear = 7 }
            });
            try
            {
                // received stays null until the condition below has read a datagram.
                byte[] received = null;
                var from = new IPEndPoint(IPAddress.Any, 0);
                // The condition holds only after Receive has returned bytes, and the assignment
                // inside it keeps those bytes for the checks; Receive also fills from with the
                // sender.
                game.SendUntil(() => tool.Available > 0 && (received = tool.Receive(ref from)) != null, packet);

                Assert.NotNull(received);
                // The bytes are decoded with the 2021 structure, the layout the forwarding's
                // format asks for.
                var forwarded = ByteCaster.GetStructure<F12021UDPFormat.PacketCarTelemetryData>(received);
                Assert.Equal(2021, forwarded.m_header.m_packetFormat);
                Assert.Equal(287, forwarded.m_carTelemetryData1.m_speed);
                Assert.Equal(7, forwarded.m_carTelemetryData1.m_gear);
            }
            finally
            {
                // The forwarding is removed even when an assertion fails, so it does not stay in
                // GlobalData for other tests.
                GlobalData.RemoveUDPForwarding(Sim_ID.F1_2022, forwarding);
            }
        }

        [Fact]
        public void F1_21CarStatusForwardedAs2020GivesCars21And22TheirOwnFuel()
        {
            using var game = UdpGame.Start(Sim_ID.F1_2021, 20420);
            int toolPort = game.Port + 1;
            while (!Network.TestLocalReceivePort(toolPort)) toolPort++;
            using var tool = new UdpClient(new IPEndPoint(IPAddress.Loopback, toolPort));
            var forwarding = GlobalData.AddUDPForwarding(Sim_ID.F1_2021,
                new UDPForwarding { IP_Str = "127.0.0.1", port = toolPort, format = "2020", active = true });
            Assert.Equal(PortResult.Success, forwarding.result);

            // Cars 20, 21 and 22 carry fuel values equal to their own numbers, so a car shifted or
            // copied in the 2020 layout shows up as a wrong number.
            var packet = ByteCaster.GetBytes(new F12021UDPFormat.PacketCarStatusData
            {
                m_header = new F12021UDPFormat.PacketHeader
                {
                    m_packetFormat = 2021, m_packetId = F12021UDPFormat.PacketType.Car_Status, m_sessionUID = 8, m_sessionTime = 12f
                },
                m_carStatusData20 = new F12021UDPFormat.CarStatusData { m_fuelintank = 20f },
                m_carStatusData21 = new F12021UDPFormat.CarStatusData { m_fuelintank = 21f },
                m_carStatusData22 = new F12021UDPFormat.CarStatusData { m_fuelintank = 22f }
            });
            try
            {
                byte[] received = null;
                var from = new IPEndPoint(IPAddress.Any, 0);
                game.SendUntil(() => tool.Available > 0 && (received = tool.Receive(ref from)) != null, packet);

                Assert.NotNull(received);
                // The same bytes are read as a 2020 packet, and the format asked for is "2020".
                var forwarded = ByteCaster.GetStructure<F12020UDPFormat.PacketCarStatusData>(received);
                Assert.Equal(2020, forwarded.m_header.m_packetFormat);
                // Car 21 must show 21 and car 22 must show 22, not a neighbour's fuel.
                Assert.Equal(21f, forwarded.m_carStatusData21.m_fuelintank);
                Assert.Equal(22f, forwarded.m_carStatusData22.m_fuelintank);
            }
            finally
            {
                // This removes the forwarding registered above for F1 2021.
                GlobalData.RemoveUDPForwarding(Sim_ID.F1_2021, forwarding);
            }
        }
    }
}
