using System;
using Assets.Race_Hub_Scripts.Services.SimData.GameClasses;
using Race_Hub_Scripts.Services.SimData;
using Xunit;

namespace RaceHub.Tests.SimData
{
    /// <summary>
    /// Codemasters Grid 2 over its "extradata 3" UDP (66 floats a packet): with Grid 2 the sim that runs, the receiver
    /// listens on the port the program's setting names and the Grid 2 reader turns the game's packets, sent to
    /// 127.0.0.1, into gear, RPM (sent in tens) and the car's RPM and gear limits.
    /// </summary>
    [Collection("GlobalSimData")]
    public class Grid2ReaderTests
    {
        [Fact]
        public void TheReaderTurnsExtradataPacketsIntoGearAndRpm()
        {
            // 66 floats make a 264-byte packet. The values in tens are multiplied by 10 on
            // reading: 650 gives 6500 and 800 gives 8000.
            var floats = new float[66];
            floats[33] = 4;      // gear
            floats[37] = 650;    // rpm / 10
            floats[63] = 800;    // max engine rpm / 10
            floats[65] = 6;      // max gear
            var packet = new byte[floats.Length * 4];
            // BlockCopy counts in bytes, hence floats.Length * 4.
            Buffer.BlockCopy(floats, 0, packet, 0, packet.Length);

            using var game = UdpGame.Start(Sim_ID.Grid2, 20500, names => new Grid2(names));
            // The same packet is sent again until RPM reads 6500.
            game.SendUntil(() => GlobalSimData.GetValue_DataDictionary(KeyShort.RPM) is CustomInt { val: 6500 }, packet);

            Assert.Equal(4, GlobalSimData.GetGear());
            Assert.Equal(8000, GlobalSimData.GetMaxRPM());
            Assert.Equal(6, GlobalSimData.GetMaxGear());
            Assert.Equal(6500, ((CustomInt)GlobalSimData.GetValue_DataDictionary(KeyShort.RPM)).val);
        }
    }
}
