using Assets.Race_Hub_Scripts.Services.SimData.GameClasses;
using Race_Hub_Scripts.Services.Helpers;
using Race_Hub_Scripts.Services.SimData;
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
            // The stage is named from Tracksize, and one lap total makes the session "Rally". An
            // rpm of 520, sent in tens, is read as 5200.
            var data = new DR2.CodeMasterExtended
            {
                timeElapsed = 12.5f, lapTimeCurrent = 12.5f, Meter = 150, distance = 150, LapsTotal = 1, Tracksize = 8256.86f,
                gear = 3, rpm = 520, maxEngineRPM = 785.398193359375f, m_idle_rpm = 178.0236f, maxGear = 6, speed = 20,
            };
            // The struct's raw bytes are the packet as the game sends it.
            byte[] packet = ByteCaster.GetBytes(data);

            using var game = UdpGame.Start(Sim_ID.DR2, 20700, names => new DR2(names));
            // An RPM of 5200 shows that this packet has been read.
            game.SendUntil(() => GlobalSimData.GetValue_DataDictionary(KeyShort.RPM) is CustomInt { val: 5200 }, packet);

            Assert.Equal("Las Juntas", GlobalSimData.GetValue_DataDictionary(KeyShort.Track));
            Assert.Equal("Rally", GlobalSimData.GetValue_DataDictionary(KeyShort.Session));
            Assert.Equal(3, GlobalSimData.GetGear());
            Assert.Equal(6, GlobalSimData.GetMaxGear());
            Assert.Equal(5200, ((CustomInt)GlobalSimData.GetValue_DataDictionary(KeyShort.RPM)).val);
        }
    }
}
