/*
 * Checks that the R3E reader turns raw shared-memory snapshots into GlobalSimData values. Map
 * fills an R3E_Shared.Shared struct with fixed session fields plus the lap, sector and car values
 * a test varies, then serializes it to bytes. The test feeds three snapshots in order to Read and
 * checks the results in the shared static state.
 */
using System.Text;
using Assets.Race_Hub_Scripts.Services.SimData.GameClasses;
using Assets.Race_Hub_Scripts.Services.SimData.SharedMemoryFile.R3E;
using Race_Hub_Scripts.Services.SimData;
using Xunit;

namespace RaceHub.Tests.SimData
{
    /// <summary>
    /// RaceRoom over its shared memory $R3E: named maps do not exist off Windows, so the reader (started with no game running,
    /// it stops at once) is fed the bytes of its map as the game lays them out (R3E_Shared), a lap apart.
    /// </summary>
    [Collection("GlobalSimData")]
    public class R3EReaderTests
    {
        /// <summary>
        /// The name fields are 64-byte buffers: the UTF-8 bytes go at the start and the rest stays
        /// zero. A string over 64 bytes makes CopyTo throw.
        /// </summary>
        private static byte[] Text(string s)
        {
            var b = new byte[64];
            Encoding.UTF8.GetBytes(s).CopyTo(b, 0);
            return b;
        }

        private static byte[] Map(int completedLaps, float previousLap, int sector, float speed, int gear, float rps, float tyreLeft)
        {
            var m = new R3E_Shared.Shared
            {
                VersionMajor = R3E_Shared.VersionMajor, TrackName = Text("Zandvoort"), LayoutName = Text("Grand Prix"), LayoutLength = 4200,
                SessionType = 2, SessionPhase = 5, SessionIteration = 1, NumberOfLaps = 10, SessionTimeRemaining = -1,
                Position = 3, PositionClass = 2, CompletedLaps = completedLaps, CurrentLapValid = 1, TrackSector = sector, LapDistanceFraction = 0.4f,
                LapTimePreviousSelf = previousLap, SectorTimesPreviousSelf = new R3E_Shared.SectorsF32 { Sector1 = 30, Sector2 = 61 },
                SectorTimesCurrentSelf = new R3E_Shared.SectorsF32 { Sector1 = 31, Sector2 = -1 }, LapTimeCurrentSelf = 40,
                VehicleInfo = new R3E_Shared.DriverInfo { Name = Text("Audi R8 LMS"), ClassId = 1703 }, PlayerName = Text("Player"),
                CarSpeed = speed, Gear = gear, NumGears = 6, EngineRps = rps, MaxEngineRps = 900, FuelLeft = 50, FuelCapacity = 100,
                TireWear = new R3E_Shared.TireF32 { FrontLeft = tyreLeft, FrontRight = tyreLeft, RearLeft = tyreLeft, RearRight = tyreLeft },
                DriverData = new R3E_Shared.DriverData[128],
            };
            // new DriverData[128] leaves every Name null, so each entry gets a zeroed 64-byte
            // buffer before serialization.
            for (int i = 0; i < m.DriverData.Length; i++) m.DriverData[i].DriverInfo.Name = new byte[64];
            return StructUtil.Serialize(m);
        }

        [Fact]
        public void TheReaderTurnsTheMapIntoLapsAndCarValues()
        {
            GlobalSimData.SetSimID(Sim_ID.R3E);
            var reader = new R3E(GlobalData.GetProcessNames(Sim_ID.R3E));

            // Two snapshots on lap 0 (sector 1, then sector 2), then one with lap 1 completed in
            // 92.5 s and tyre wear at 0.9.
            reader.Read(Map(0, -1, 1, 20, 2, 500, 1f));
            reader.Read(Map(0, -1, 2, 50, 4, 700, 1f));
            reader.Read(Map(1, 92.5f, 1, 55, 5, 750, 0.9f));

            Assert.Equal(1, GlobalSimData.GetPlayerID());
            // 92.5 s becomes 92500 ms.
            Assert.Equal(92500, GlobalSimData.GetPlayerBestLaptime().totalTimeInMS);
            // CarSpeed 55 m/s × 3.6 = 198 km/h.
            Assert.Equal(198, ((CustomDouble)GlobalSimData.GetValue_DataDictionary(KeyShort.SPD)).val, 1);
            // EngineRps 750 × 60 / 2π ≈ 7161.97, so either rounding is accepted.
            Assert.InRange(((CustomInt)GlobalSimData.GetValue_DataDictionary(KeyShort.RPM)).val, 7161, 7162);
            Assert.Equal(3, ((CustomInt)GlobalSimData.GetValue_DataDictionary(KeyShort.Pos)).val);
            // The last snapshot's wear of 0.9 shows as 90 percent.
            Assert.Equal(90, ((CustomInt)GlobalSimData.GetValue_DataDictionary(KeyShort.Wear_FL)).val);
            // The track name and layout name are joined with a space.
            Assert.Equal("Zandvoort Grand Prix", GlobalSimData.GetValue_DataDictionary(KeyShort.Track));
        }
    }
}
