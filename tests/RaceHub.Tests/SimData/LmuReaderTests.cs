using System;
using System.Text;
using Assets.Race_Hub_Scripts.Services.SimData.GameClasses;
using Race_Hub_Scripts.Services.SimData;
using Xunit;

namespace RaceHub.Tests.SimData
{
    /// <summary>
    /// Le Mans Ultimate over its own shared memory "LMU_Data": named maps do not exist off Windows, so the reader (started with
    /// no game running, it stops at once) is fed the bytes of its map, laid out at the interface's offsets, a lap apart; the
    /// player's car is the third in the scoring and telemetry arrays.
    /// </summary>
    [Collection("GlobalSimData")]
    public class LmuReaderTests
    {
        /// <summary>
        /// Index 2 is the third car in the scoring and telemetry arrays.
        /// </summary>
        private const int Player = 2;

        private static byte[] Map(short laps, double lastLap, sbyte sector, double speed, int gear, double rpm, double wearLeft)
        {
            // Everything not set below stays zero.
            var m = new byte[LMU_SMF.MapSize];
            void D(int at, double v) => BitConverter.GetBytes(v).CopyTo(m, at);
            void I(int at, int v) => BitConverter.GetBytes(v).CopyTo(m, at);
            void S(int at, string v) => Encoding.UTF8.GetBytes(v).CopyTo(m, at);
            // A car's block in an array is at the array's offset plus index times the block size.
            int sc = LMU_SMF.ScoringOffset, v = LMU_SMF.VehicleScoringOffset + Player * LMU_SMF.VehicleScoringSize;
            int t = LMU_SMF.TelemInfoOffset + Player * LMU_SMF.TelemInfoSize;
            S(sc, "Le Mans"); I(sc + 64, 10); D(sc + 68, 600); D(sc + 76, 3600); I(sc + 84, 20); D(sc + 88, 13600); I(sc + 104, 3); m[sc + 108] = 5;
            S(v + 4, "Player"); BitConverter.GetBytes(laps).CopyTo(m, v + 100); m[v + 102] = (byte)sector; D(v + 104, 5000);
            D(v + 160, 150); D(v + 168, lastLap); D(v + 176, 70); m[v + 196] = 1; m[v + 199] = 4; S(v + 200, "Hypercar"); D(v + 464, 80);
            m[LMU_SMF.TelemetryOffset] = 3; m[LMU_SMF.TelemetryOffset + 1] = Player; m[LMU_SMF.TelemetryOffset + 2] = 1;
            S(t + 32, "Hypercar 1"); D(t + 184, speed); I(t + 352, gear); D(t + 356, rpm); D(t + 524, 60); D(t + 532, 9000); D(t + 608, 90); m[t + 605] = 7;
            // All four wheels get the same wear. A wear of 0.93 reads as 93.
            for (int w = 0; w < 4; w++) D(t + LMU_SMF.WheelOffset + w * LMU_SMF.WheelSize + 152, wearLeft);
            return m;
        }

        [Fact]
        public void TheReaderTurnsTheMapIntoLapsAndCarValues()
        {
            GlobalSimData.SetSimID(Sim_ID.LMU);
            var reader = new LMU_SMF(GlobalData.GetProcessNames(Sim_ID.LMU));

            // The first two reads stay on lap 0 with no last lap (-1) and move from sector 1 to 2.
            // The third crosses the line with 215.25 s.
            reader.Read(Map(0, -1, 1, 40, 3, 6000, 1.0));
            reader.Read(Map(0, -1, 2, 60, 5, 7000, 1.0));
            reader.Read(Map(1, 215.25, 1, 65, 6, 7500, 0.93));

            // The player's ID is 1, not the array index 2.
            Assert.Equal(1, GlobalSimData.GetPlayerID());
            Assert.Equal(215250, GlobalSimData.GetPlayerBestLaptime().totalTimeInMS);
            // 65 is m/s: 65 × 3.6 = 234 km/h.
            Assert.Equal(234, ((CustomDouble)GlobalSimData.GetValue_DataDictionary(KeyShort.SPD)).val, 1);
            Assert.Equal(7500, ((CustomInt)GlobalSimData.GetValue_DataDictionary(KeyShort.RPM)).val);
            Assert.Equal(4, ((CustomInt)GlobalSimData.GetValue_DataDictionary(KeyShort.Pos)).val);
            Assert.Equal(93, ((CustomInt)GlobalSimData.GetValue_DataDictionary(KeyShort.Wear_FL)).val);
            Assert.Equal("Le Mans", GlobalSimData.GetValue_DataDictionary(KeyShort.Track));
        }
    }
}
