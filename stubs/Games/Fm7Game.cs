// Stand-in for the game Forza Motorsport 7 (Turn 10): sends its "Data Out" UDP telemetry in the Car Dash format (Sled
// followed by Car Dash, 311 bytes), built from the program's own structs (FMS_7), to 127.0.0.1.
using System;
using Assets.Race_Hub_Scripts.Services.SimData.GameClasses;

namespace RaceHub.Stubs.Games
{
    public sealed class Fm7Game : GameSender
    {

        public float LapSeconds { get; set; } = 80f;
        public float TrackLength { get; set; } = 4000f;

        public Fm7Game(int port) : base(port)
        {
        }

        /// <summary>One packet at the race time t (s): the car laps the track once each LapSeconds.</summary>
        public override void SendAt(float t)
        {
            int lap = (int)(t / LapSeconds);
            float inLap = t - lap * LapSeconds;
            double phase = inLap / LapSeconds * 2 * Math.PI * 3;
            float speed = (float)(45 + 15 * Math.Sin(phase));                // m/s
            var sled = new FMS_7.ForzaSledDataStruct
            {
                IsRaceOn = 1, TimestampMS = (uint)(t * 1000) + 1, EngineMaxRpm = 8500, EngineIdleRpm = 900,
                CurrentEngineRpm = (float)(6000 + 1500 * Math.Sin(phase * 2)), CarOrdinal = 2345, CarClass = 4,
                WheelRotationSpeedFrontLeft = speed / 0.33f, WheelRotationSpeedFrontRight = speed / 0.33f,
                WheelRotationSpeedRearLeft = speed / 0.33f, WheelRotationSpeedRearRight = speed / 0.33f,
            };
            var dash = new FMS_7.ForzaCarDashDataStruct
            {
                Speed = speed, Fuel = 1f - t / 3600f, DistanceTraveled = (lap + inLap / LapSeconds) * TrackLength + 0.1f,
                LastLap = lap > 0 ? LapSeconds : 0, BestLap = lap > 0 ? LapSeconds : 0, CurrentLap = inLap, CurrentRaceTime = t,
                LapNumber = (ushort)lap, RacePosition = 1, Accel = 200, Gear = (byte)(3 + (int)(2 * Math.Sin(phase))),
                TireTempFrontLeft = 180, TireTempFrontRight = 181, TireTempRearLeft = 175, TireTempRearRight = 176,
            };
            byte[] a = StructUtil.Serialize(sled), b = StructUtil.Serialize(dash);
            var packet = new byte[a.Length + b.Length];
            a.CopyTo(packet, 0);
            b.CopyTo(packet, a.Length);
            Send(packet);
        }
    }
}
