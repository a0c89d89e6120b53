using Assets.Race_Hub_Scripts.Services.SimData.GameClasses;
using Race_Hub_Scripts.Services.SimData;
using RaceHub.Stubs.Games;
using Xunit;

namespace RaceHub.Tests.SimData
{
    /// <summary>
    /// F1 25 over UDP: with F1 25 the sim that runs, its reader turns the packets of the game stand-in (format 2026, laid out
    /// as F1 25's specification: participants with 32-byte names, car damage with tyre blisters; the player's car not the first), sent to 127.0.0.1, into
    /// GlobalSimData values.
    /// </summary>
    [Collection("GlobalSimData")]
    public class F1_25ReaderTests
    {
        [Fact]
        public void TheReaderTurnsTheGamesPacketsIntoCarValues()
        {
            using var udp = UdpGame.Start(Sim_ID.F1_2025, 20400, names => new F1_2025_edition_2026(names), sectors: 0);
            // Tyre wear of 12 is read as 88 for Wear_FL. The player sits at index 5, so the reader
            // must take the player's index from the packets and not assume the first car.
            using var game = new F1_25Game(udp.Port) { LapSeconds = 3f, TyreWear = 12f, PlayerIndex = 5 };
            float t = 0;
            // Wear, compound and the player's name come in different packets, so the loop waits
            // for all three.
            udp.SendUntil(() => GlobalSimData.GetValue_DataDictionary(KeyShort.Wear_FL) != null && GlobalSimData.GetValue_DataDictionary(KeyShort.Compound) != null
                && "Player".Equals(GlobalSimData.GetValue_Drivers_InfoDict(5, KeyShort.Name)), () =>
            {
                game.SendAt(t);
                t += 1f / 60f;
            }, 2);

            Assert.Equal(5, GlobalSimData.GetPlayerID());
            Assert.Equal(88, ((CustomInt)GlobalSimData.GetValue_DataDictionary(KeyShort.Wear_FL)).val);
            Assert.Equal("Soft (C6)", GlobalSimData.GetValue_DataDictionary(KeyShort.Compound));
            // Ranges, because speed and RPM depend on the moment of the lap that was reached.
            Assert.InRange(((CustomDouble)GlobalSimData.GetValue_DataDictionary(KeyShort.SPD)).val, 110, 290);
            Assert.InRange(((CustomInt)GlobalSimData.GetValue_DataDictionary(KeyShort.RPM)).val, 6500, 11500);
        }
    }
}
