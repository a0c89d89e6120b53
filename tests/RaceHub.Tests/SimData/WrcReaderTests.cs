using Assets.Race_Hub_Scripts.Services.SimData.GameClasses;
using Race_Hub_Scripts.Services.SimData;
using RaceHub.Stubs.Games;
using Xunit;

namespace RaceHub.Tests.SimData
{
    /// <summary>
    /// EA SPORTS WRC over UDP: the WRC reader turns the game stand-in's session_update packets of the structure "wrc", sent to
    /// 127.0.0.1, into the stage's car values and, at the stage's end, its time.
    /// </summary>
    [Collection("GlobalSimData")]
    public class WrcReaderTests
    {
        [Fact]
        public void TheReaderTurnsSessionUpdatesIntoCarValuesAndTheStageTime()
        {
            // sectors: 0 clears GlobalSimData for a stage with no sectors.
            using var udp = UdpGame.Start(Sim_ID.WRC, 20600, names => new WRC(names), sectors: 0);
            using var game = new WrcGame(udp.Port) { StageSeconds = 2f, StageLength = 1000 };
            float t = 0;
            // The stage time shows as the best lap, so a time above 0 means the stage has ended.
            udp.SendUntil(() => GlobalSimData.GetPlayerBestLaptime().totalTimeInMS > 0, () =>
            {
                game.SendAt(t);
                // Stage time goes on 0.05 s per round with rounds 5 ms apart, so the 2 s stage
                // ends after some 40 rounds.
                t += 0.05f;
            }, 5);

            // StageSeconds 2 gives 2000 ms.
            Assert.Equal(2000, GlobalSimData.GetPlayerBestLaptime().totalTimeInMS);
            Assert.Equal("7500_6_1000", GlobalSimData.GetValue_DataDictionary(KeyShort.CarClass));
            // The track shows as the StageLength given WrcGame, 1000.
            Assert.Equal("1000", GlobalSimData.GetValue_DataDictionary(KeyShort.Track));
            Assert.NotNull(GlobalSimData.GetValue_DataDictionary(KeyShort.SPD));
        }
    }
}
