/*
 * Sends hand-built Forza Data Out packets over UDP through UdpGame and checks what the FMS and
 * FH_6 readers put into GlobalSimData. Packet writes the Sled, Car Dash and FMSNewData structs
 * back to back, while HorizonPacket puts 12 zero bytes between Sled and Car Dash. SendUntil keeps
 * calling the send action until the test's condition on GlobalSimData holds.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Assets.Race_Hub_Scripts.Services.SimData.GameClasses;
using Race_Hub_Scripts.Services.SimData;
using Xunit;

namespace RaceHub.Tests.SimData
{
    /// <summary>
    /// Forza Motorsport over its "Data Out" UDP: with Forza the sim that runs (as SimConnect finds it), the receiver
    /// listens on the port the program's setting names and the Forza reader turns the game's 331-byte packets
    /// (Sled, Car Dash, tyre wear and track), sent to 127.0.0.1, into GlobalSimData laps and car values.
    /// </summary>
    [Collection("GlobalSimData")]
    public class ForzaReaderTests
    {
        /// <summary>
        /// The array is Marshal.SizeOf&lt;T&gt; bytes long; MemoryMarshal.Write copies the struct's
        /// bytes into it in the host's byte order.
        /// </summary>
        private static byte[] Bytes<T>(T value) where T : struct
        {
            var b = new byte[Marshal.SizeOf<T>()];
            MemoryMarshal.Write(b, in value);
            return b;
        }

        private static byte[] Packet(uint ms, ushort lap, float lastLap, float inLap)
        {
            var sled = new FMS_7.ForzaSledDataStruct { IsRaceOn = 1, TimestampMS = ms, EngineMaxRpm = 8000, CurrentEngineRpm = 6500 };
            // DistanceTraveled grows with lap and lap progress: lap 2 at 0.5 gives 1 + 8000 + 20 =
            // 8021.
            var dash = new FMS_7.ForzaCarDashDataStruct
            {
                Speed = 50, DistanceTraveled = 1 + lap * 4000 + inLap * 40, LapNumber = lap, LastLap = lastLap, CurrentLap = inLap,
                CurrentRaceTime = ms / 1000f, RacePosition = 2, Gear = 3, TireTempFrontLeft = 180
            };
            var packet = new MemoryStream();
            packet.Write(Bytes(sled));
            packet.Write(Bytes(dash));
            packet.Write(Bytes(new FMS.FMSNewData { TireWearFrontLeft = 0.25f, TireWearRearLeft = 0.25f, TrackOrdinal = 7 }));
            return packet.ToArray();
        }

        // Forza Horizon's Data Out: the same Sled and Car Dash, 12 bytes apart.
        private static byte[] HorizonPacket(uint ms)
        {
            var packet = new MemoryStream();
            packet.Write(Bytes(new FMS_7.ForzaSledDataStruct { IsRaceOn = 1, TimestampMS = ms, EngineMaxRpm = 8000, CurrentEngineRpm = 6100 }));
            packet.Write(new byte[12]);
            packet.Write(Bytes(new FMS_7.ForzaCarDashDataStruct { Speed = 50, DistanceTraveled = 1, Gear = 3, TireTempFrontLeft = 180 }));
            return packet.ToArray();
        }

        [Fact]
        public void TheReaderTurnsDataOutPacketsIntoLapsAndCarValues()
        {
            using var game = UdpGame.Start(Sim_ID.FMS, 20300, names => new FMS(names), sectors: 0);
            float[] laps = { 91.5f, 90.25f, 92f };
            uint ms = 0;
            game.SendUntil(() => GlobalSimData.GetDriversLapCount(1) >= 4, () =>
            {
                // Each send moves time on by 50 ms. The lap number rises every 1000 ms and stops
                // at 3, and LastLap holds the lap just ended: at ms 2350 the packet says lap 2,
                // last lap 90.25, current lap 0.35.
                ms += 50;
                int lap = Math.Min((int)(ms / 1000), 3);
                game.Send(Packet(ms, (ushort)lap, lap > 0 ? laps[lap - 1] : 0, ms % 1000 / 1000f));
            }, 5);

            Assert.Equal(ConnectionState.Connected, GlobalData.ConnectionInfo);
            Assert.Equal(1, GlobalSimData.GetPlayerID());
            // Three ended laps, with the lap number capped at 3, plus the lap being driven.
            Assert.Equal(4, GlobalSimData.GetDriversLapCount(1));
            // Lap 2's 90.25 is the fastest of 91.5, 90.25 and 92.
            Assert.Equal(2, GlobalSimData.GetPlayerBestLapNum());
            Assert.Equal(90250, GlobalSimData.GetPlayerBestLaptime().totalTimeInMS);
            Assert.Equal(6500, ((CustomInt)GlobalSimData.GetValue_DataDictionary(KeyShort.RPM)).val);
        }

        [Fact]
        public void TheRearTyreWearIsShownAsTheGameSendsItLikeTheFrontWear()
        {
            using var game = UdpGame.Start(Sim_ID.FMS, 20300, names => new FMS(names), sectors: 0);
            uint ms = 0;
            // The wait ends once the rear-right wear key holds a float; every packet carries 0.25
            // front-left and rear-left wear.
            game.SendUntil(() => GlobalSimData.GetValue_DataDictionary(KeyShort.Wear_RR) is float, () => game.Send(Packet(ms += 50, 0, 0, 0.1f)), 5);

            Assert.Equal(0.25f, GlobalSimData.GetValue_DataDictionary(KeyShort.Wear_FL));
            Assert.Equal(0.25f, GlobalSimData.GetValue_DataDictionary(KeyShort.Wear_RL));
        }

        [Fact]
        public void ForzaHorizon6IsASimWhosePacketsAreRead()
        {
            using var game = UdpGame.Start(Sim_ID.FH_6, 20350, names => new FH_6(names), sectors: 0);
            uint ms = 0;
            // 6100 appears only in the Horizon packet's Sled (the FMS packet uses 6500), so the
            // wait ends only on a value the FH_6 reader took from these packets.
            game.SendUntil(() => GlobalSimData.GetValue_DataDictionary(KeyShort.RPM) is CustomInt { val: 6100 }, () => game.Send(HorizonPacket(ms += 50)), 5);

            Assert.Equal(6100, ((CustomInt)GlobalSimData.GetValue_DataDictionary(KeyShort.RPM)).val);
        }
    }
}
