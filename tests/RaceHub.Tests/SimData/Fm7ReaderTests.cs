using Assets.Race_Hub_Scripts.Services.SimData.GameClasses;
using Race_Hub_Scripts.Services.SimData;
using RaceHub.Stubs.Games;
using Xunit;

namespace RaceHub.Tests.SimData
{
    /// <summary>
    /// Forza Motorsport 7 over its "Data Out" UDP: the FM7 reader turns the game stand-in's Car Dash packets (Sled and Car
    /// Dash, 311 bytes), sent to 127.0.0.1, into GlobalSimData laps and car values.
    /// </summary>
    [Collection("GlobalSimData")]
    public class Fm7ReaderTests
    {
        [Fact]
        public void TheReaderTurnsCarDashPacketsIntoLapsAndCarValues()
        {
            using var udp = UdpGame.Start(Sim_ID.FMS_7, 20500, names => new FMS_7(names), sectors: 0);
            // Laps of 1 s give the best lap of 1000 ms. With t advancing 0.05 per packet, that is
            // 20 packets per lap.
            using var game = new Fm7Game(udp.Port) { LapSeconds = 1f };
            float t = 0;
            udp.SendUntil(() => GlobalSimData.GetDriversLapCount(1) >= 3, () =>
            {
                game.SendAt(t);
                t += 0.05f;
            }, 5);

            // This reader counts the player as driver 1, which is also why laps are counted for
            // driver 1.
            Assert.Equal(1, GlobalSimData.GetPlayerID());
            Assert.True(GlobalSimData.GetDriversLapCount(1) >= 3);
            Assert.Equal(1000, GlobalSimData.GetPlayerBestLaptime().totalTimeInMS);
            // Ranges, because speed and RPM depend on the moment of the lap that was reached.
            Assert.InRange(((CustomDouble)GlobalSimData.GetValue_DataDictionary(KeyShort.SPD)).val, 100, 220);
            Assert.InRange(((CustomInt)GlobalSimData.GetValue_DataDictionary(KeyShort.RPM)).val, 4500, 7500);
        }
    }
}
