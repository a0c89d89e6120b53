using System.IO;
using System.Text;
using Assets.Race_Hub_Scripts.Services.SimData.GameClasses;
using Race_Hub_Scripts.Services.SimData;
using Xunit;

namespace RaceHub.Tests.SimData
{
    /// <summary>
    /// Project Motor Racing over UDP (the layout of PMR_UDPFormat): with PMR the sim that runs, the receiver listens on the
    /// port the program's setting names and the PMR reader, fed race info, the cars' race states and their telemetry on
    /// 127.0.0.1, sets up the session with the player's car and the other car, and reads gear and RPM. The reader checks
    /// the cars beside the player's car in CoordinateSystem on each round.
    /// </summary>
    [Collection("GlobalSimData")]
    public class ProjectMotorRacingReaderTests
    {
        /// <summary>
        /// Packet bytes start with the type, then fields follow in BinaryWriter's little-endian
        /// form. Strings and lists carry a one-byte count, so they hold at most 255 entries.
        /// </summary>
        private sealed class Packet
        {
            private readonly MemoryStream _bytes = new MemoryStream();
            private readonly BinaryWriter _w;

            public Packet(byte type)
            {
                _w = new BinaryWriter(_bytes);
                _w.Write(type);
            }

            public Packet B(byte v) { _w.Write(v); return this; }
            public Packet I(int v) { _w.Write(v); return this; }
            public Packet F(params float[] v) { foreach (float f in v) _w.Write(f); return this; }
            public Packet S(string v) { byte[] b = Encoding.UTF8.GetBytes(v); _w.Write((byte)b.Length); _w.Write(b); return this; }
            public Packet L(params float[] v) { _w.Write((byte)v.Length); return F(v); }
            public byte[] Bytes => _bytes.ToArray();
        }

        /// <summary>
        /// Track and layout become "Brands_Indy", and the session "race" reads back as "Race".
        /// </summary>
        private static byte[] RaceInfo() => new Packet(0).S("Brands").S("Indy").S("").S("race").S("")
            .F(1900, 10, 0, 20, 30).B(1).B(2).B(2).Bytes;

        private static byte[] RaceState(int id, bool player, int pos) => new Packet(1).I(id).B(player ? (byte)1 : (byte)0)
            .S(player ? "Player" : "Rival").S("GT3 Car").S("GT3").I(pos).I(1).I(0).F(0.1f, 12f, 0f).L().L().B(0).B(0).B(0).I(0).Bytes;

        private static byte[] Telemetry(int id, float x, sbyte gear) => new Packet(2).I(id)
            .F(x, 0, 0).F(0, 0, 0, 1).F(40).F(7500).B(6).B(0).F(0)
            .F(5200, 50, 0, 90, 100, 400).B(0).B(0).L(7000, 7000, 7000, 7000, 7000, 7000).B(0)
            .F(1, 0, 0, 0).B((byte)gear).F(0.55f).B(0).B(0).F(0, 0).B(0).Bytes;

        [Fact]
        public void TheReaderSetsUpTheSessionWithBothCarsAndReadsGearAndRpm()
        {
            // One round has race info, both cars' race states and both cars' telemetry. The whole
            // round is resent until the player's gear is read and the state is Connected.
            byte[][] round = { RaceInfo(), RaceState(0, true, 1), RaceState(1, false, 2), Telemetry(0, 0, 3), Telemetry(1, -3, 4) };

            using var game = UdpGame.Start(Sim_ID.PMR, 21300, names => new PMR(names));
            game.SendUntil(() => GlobalSimData.GetGear() == 3 && GlobalData.ConnectionInfo == ConnectionState.Connected, round);

            Assert.Equal(ConnectionState.Connected, GlobalData.ConnectionInfo);
            Assert.Equal("Brands_Indy", GlobalSimData.GetValue_DataDictionary(KeyShort.Track));
            Assert.Equal("Race", GlobalSimData.GetValue_DataDictionary(KeyShort.Session));
            // The player is the car sent with id 0 and the player flag set.
            Assert.Equal(0, GlobalSimData.GetPlayerID());
            Assert.Equal(2, GlobalSimData.GetDriversCount());
            Assert.Equal(3, GlobalSimData.GetGear());
            Assert.Equal(6, GlobalSimData.GetMaxGear());
            // 5200 reaches RPM, not the 7500 earlier in the telemetry packet.
            Assert.Equal(5200, ((CustomInt)GlobalSimData.GetValue_DataDictionary(KeyShort.RPM)).val);
        }
    }
}
