using Assets.Race_Hub_Scripts.Services.SimData.GameClasses;
using Race_Hub_Scripts.Services.SimData;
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
            using var udp = UdpGame.Start(Sim_ID.F1_2023, 20100, names => new F1_2023(names), sectors: 0);
            // Laps of 3 s give the best lap of 3000 ms asserted below.
            using var game = new F1_23Game(udp.Port) { LapSeconds = 3f };
            float t = 0;
            // Each call sends the game's state at time t and then advances t by one sixtieth of a
            // second.
            udp.SendUntil(() => GlobalSimData.GetDriversLapCount(0) >= 3, () =>
            {
                game.SendAt(t);
                t += 1f / 60f;
            }, 2);

            Assert.Equal(ConnectionState.Connected, GlobalData.ConnectionInfo);
            // The player is car 0 here.
            Assert.Equal(0, GlobalSimData.GetPlayerID());
            Assert.True(GlobalSimData.GetDriversLapCount(0) >= 3);
            Assert.Equal(3000, GlobalSimData.GetPlayerBestLaptime().totalTimeInMS);
            Assert.NotNull(GlobalSimData.GetValue_DataDictionary(KeyShort.RPM));
        }
    }
}
