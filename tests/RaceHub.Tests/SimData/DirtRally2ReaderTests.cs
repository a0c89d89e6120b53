using System;
using System.Net.Sockets;
using System.Threading;
using Assets.Race_Hub_Scripts.Services.SimData.GameClasses;
using Race_Hub_Scripts.Services.Helpers;
using Race_Hub_Scripts.Services.SimData;
using Race_Hub_Scripts.Services.SimData.UDP;
using Xunit;

namespace RaceHub.Tests.SimData
{
    /// <summary>
    /// Codemasters DiRT Rally 2.0 over its "extradata 3" UDP: with DR2 the sim that runs, the receiver listens on the port
    /// the program's setting names and the DR2 reader, fed the game's packets on 127.0.0.1, names the stage by its length
    /// (a rally: one lap) and reads gear and RPM (sent in tens).
    /// </summary>
    [Collection("GlobalSimData")]
    public class DirtRally2ReaderTests
    {
        [Fact]
        public void TheReaderNamesTheStageByItsLengthAndReadsGearAndRpm()
        {
            var data = new DR2.CodeMasterExtended
            {
                timeElapsed = 12.5f, lapTimeCurrent = 12.5f, Meter = 150, distance = 150, LapsTotal = 1, Tracksize = 8256.86f,
                gear = 3, rpm = 520, maxEngineRPM = 785.398193359375f, m_idle_rpm = 178.0236f, maxGear = 6, speed = 20,
            };
            byte[] packet = ByteCaster.GetBytes(data);

            int port = 20700;
            while (!Network.TestLocalReceivePort(port)) port++;
            Assert.Contains(GlobalData.SetUDPReceivePort(Sim_ID.DR2, port), new[] { PortResult.Success, PortResult.AlreadySet });
            GlobalSimData.SetSimID(Sim_ID.DR2);
            GlobalSimData.Clear(1, false);
            GlobalData.SimRunning = Sim_ID.DR2;
            GlobalData.playBackSim = Sim_ID.DR2;
            var reader = new Thread(() => new DR2(GlobalData.GetProcessNames(Sim_ID.DR2))) { IsBackground = true };
            reader.Start();
            try
            {
                using var game = new UdpClient();
                var deadline = DateTime.UtcNow.AddSeconds(10);
                while (DateTime.UtcNow < deadline && !(GlobalSimData.GetValue_DataDictionary(KeyShort.RPM) is CustomInt { val: 5200 }))
                {
                    Receive.Start();
                    game.Send(packet, packet.Length, "127.0.0.1", port);
                    Thread.Sleep(20);
                }

                Assert.Equal("Las Juntas", GlobalSimData.GetValue_DataDictionary(KeyShort.Track));
                Assert.Equal("Rally", GlobalSimData.GetValue_DataDictionary(KeyShort.Session));
                Assert.Equal(3, GlobalSimData.GetGear());
                Assert.Equal(6, GlobalSimData.GetMaxGear());
                Assert.Equal(5200, ((CustomInt)GlobalSimData.GetValue_DataDictionary(KeyShort.RPM)).val);
            }
            finally
            {
                GlobalData.playBackSim = Sim_ID.None;
                reader.Join(2000);
                Receive.Stop();
                GlobalData.SimRunning = Sim_ID.None;
            }
        }
    }
}
