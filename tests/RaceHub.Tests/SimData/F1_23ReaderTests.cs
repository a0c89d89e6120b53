using Assets.Race_Hub_Scripts.Services.SimData.GameClasses;
using Assets.Race_Hub_Scripts.Services.SimData.SimClasses;
using Race_Hub_Scripts.Services.SimData;
using RaceHub.Stubs.Games;
using Xunit;

namespace RaceHub.Tests.SimData
{
    /// <summary>
    /// Codemasters F1 over UDP: with F1 23 the sim that runs (as SimConnect finds it), the receiver listens on the port
    /// the program's setting names and the F1 23 reader turns the game's packets, sent by the game stand-in to
    /// 127.0.0.1, into GlobalSimData values; the F1 24 reader takes a driver's lap history from its packets.
    /// </summary>
    [Collection("GlobalSimData")]
    public class F1_23ReaderTests
    {
        [Fact]
        public void TheReaderTurnsTheGamesPacketsIntoLapsAndCarValues()
        {
            using var udp = UdpGame.Start(Sim_ID.F1_2023, 20100, names => new F1_2023(names), sectors: 0);
            // A lap of 3 game seconds is what gives the 3000 ms best lap asserted below.
            using var game = new F1_23Game(udp.Port) { LapSeconds = 3f };
            // t is the game time handed to each send and is never reset during the test.
            float t = 0;
            udp.SendUntil(() => GlobalSimData.GetDriversLapCount(0) >= 3, () =>
            {
                game.SendAt(t);
                // Each step adds one sixtieth of a second, so a 3-second lap takes 180 sends and
                // three laps take about 540.
                t += 1f / 60f;
            }, 2);

            Assert.Equal(ConnectionState.Connected, GlobalData.ConnectionInfo);
            Assert.Equal(0, GlobalSimData.GetPlayerID());
            Assert.True(GlobalSimData.GetDriversLapCount(0) >= 3);
            // The value is 3 seconds times 1000: the LapSeconds set above, in milliseconds.
            Assert.Equal(3000, GlobalSimData.GetPlayerBestLaptime().totalTimeInMS);
            Assert.NotNull(GlobalSimData.GetValue_DataDictionary(KeyShort.RPM));
        }

        [Fact]
        public void F1_24LapHistoryIsTakenAgainAfterTheGameCountedNoLaps()
        {
            using var udp = UdpGame.Start(Sim_ID.F1_2024, 20140, names => new F1_2024(names), sectors: 0);
            // Every packet built here shares the same session id and format, so the reader takes
            // them as one session.
            F12024UDPFormat.PacketHeader24 Header(F12024UDPFormat.PacketType24 id) => new F12024UDPFormat.PacketHeader24
            {
                m_packetFormat = 2024, m_gameYear = 24, m_packetId = id, m_sessionUID = 24, m_secondaryPlayerCarIndex = 255
            };
            byte[] session = StructUtil.Serialize(new F12024UDPFormat.PacketSessionData24
            {
                m_header = Header(F12024UDPFormat.PacketType24.Session), m_sessionType = F12024UDPFormat.SessionType24.Race,
                m_trackLength = 5300, m_marshalZones = new F12023UDPFormat.MarshalZone23[21],
                m_weatherForecastSamples = new F12023UDPFormat.WeatherForecastSample23[64], m_ruleSettings = new byte[24], m_weekendStructure = new byte[12]
            });
            var lapData = new F12024UDPFormat.PacketLapData24
            {
                m_header = Header(F12024UDPFormat.PacketType24.Lap_Data), m_lapData = new F12024UDPFormat.LapData24[22]
            };
            // Only car 0 gets lap data, with current lap 1 and result status 2; the other 21
            // entries keep their default values.
            lapData.m_lapData[0] = new F12024UDPFormat.LapData24 { m_currentLapNum = 1, m_resultStatus = 2 };
            // Only m_numLaps changes between calls, and the first history entry always holds the
            // same 91234 ms lap.
            byte[] History(byte numLaps)
            {
                var history = new F12023UDPFormat.PacketSessionHistoryData23
                {
                    m_header = new F12023UDPFormat.PacketHeader23
                    {
                        m_packetFormat = 2024, m_gameYear = 24, m_packetId = F12023UDPFormat.PacketType23.Session_History, m_sessionUID = 24,
                        m_secondaryPlayerCarIndex = 255
                    },
                    m_numLaps = numLaps, m_lapHistoryData = new F12023UDPFormat.LapHistoryData23[100],
                    m_tyreStintsHistoryData = new F12023UDPFormat.TyreStintHistoryData23[8]
                };
                // The three sectors add up to the lap time: 30000 + 30000 + 31234 = 91234.
                history.m_lapHistoryData[0] = new F12023UDPFormat.LapHistoryData23
                {
                    m_lapTimeInMS = 91234, m_sector1TimeInMS = 30000, m_sector2TimeInMS = 30000, m_sector3TimeInMS = 31234, m_lapValidBitFlags = 0x0F
                };
                return StructUtil.Serialize(history);
            }

            // The session and lap packets are sent until driver 0 appears, so the histories below
            // reach a known driver.
            udp.SendUntil(() => GlobalSimData.GetDriverIDs().Contains(0), session, StructUtil.Serialize(lapData));
            // the game's history of no laps, then of the first lap done and the second begun
            udp.SendUntil(() => GlobalSimData.GetDriversLapCount(0) >= 2, History(0), History(2));

            // No lap was driven live, so the best lap can only come from the history entry.
            Assert.Equal(91234, GlobalSimData.GetPlayerBestLaptime().totalTimeInMS);
        }
    }
}
