using System;
using System.Threading;
using Assets.Race_Hub_Scripts.Services.SimData.GameClasses;
using Race_Hub_Scripts.Services.Helpers;
using Race_Hub_Scripts.Services.SimData;
using Race_Hub_Scripts.Services.SimData.UDP;
using RaceHub.Stubs.Games;
using Xunit;

namespace RaceHub.Tests.SimData
{
    /// <summary>
    /// Codemasters F1 over UDP: with F1 23 the sim that runs (as SimConnect finds it), the receiver listens on the port
    /// the program's setting names and the F1 23 reader turns the game's packets, sent by the game stand-in to
    /// 127.0.0.1, into GlobalSimData values.
    /// </summary>
    [Collection("GlobalSimData")]
    public class F1_23ReaderTests
    {
        [Fact]
        public void TheReaderTurnsTheGamesPacketsIntoLapsAndCarValues()
        {
            GlobalData.Initialize();
            int port = 20100;
            while (!Network.TestLocalReceivePort(port)) port++;
            Assert.Contains(GlobalData.SetUDPReceivePort(Sim_ID.F1_2023, port), new[] { PortResult.Success, PortResult.AlreadySet });

            GlobalSimData.SetSimID(Sim_ID.F1_2023);
            GlobalSimData.Clear(0, false);
            GlobalData.SimRunning = Sim_ID.F1_2023;
            GlobalData.playBackSim = Sim_ID.F1_2023;
            Receive.Start();
            var reader = new Thread(() => new F1_2023(GlobalData.GetProcessNames(Sim_ID.F1_2023))) { IsBackground = true };
            reader.Start();
            try
            {
                using var game = new F1_23Game(port) { LapSeconds = 3f };
                var deadline = DateTime.UtcNow.AddSeconds(10);
                float t = 0;
                while (DateTime.UtcNow < deadline && GlobalSimData.GetDriversLapCount(0) < 3)
                {
                    game.SendAt(t);
                    t += 1f / 60f;
                    Thread.Sleep(2);
                }

                Assert.Equal(ConnectionState.Connected, GlobalData.ConnectionInfo);
                Assert.Equal(0, GlobalSimData.GetPlayerID());
                Assert.True(GlobalSimData.GetDriversLapCount(0) >= 3);
                Assert.Equal(3000, GlobalSimData.GetPlayerBestLaptime().totalTimeInMS);
                Assert.NotNull(GlobalSimData.GetValue_DataDictionary(KeyShort.RPM));
            }
            finally
            {
                GlobalData.playBackSim = Sim_ID.None;
                reader.Join(2000);
                Receive.Stop();
            }
        }
    }
}
