// Stand-in for the game F1 23 (Codemasters/EA): sends its UDP telemetry (packet format 2023) as the game does,
// built from the program's own packet structs (F12023UDPFormat), to 127.0.0.1.
using System;
using static Assets.Race_Hub_Scripts.Services.SimData.GameClasses.F12023UDPFormat;

namespace RaceHub.Stubs.Games
{
    public sealed class F1_23Game : GameSender
    {
        private readonly ulong sessionUid = (ulong)Environment.TickCount64;
        private uint frame;

        public float LapSeconds { get; set; } = 90f;
        public ushort TrackLength { get; set; } = 5300;
        public byte TotalLaps { get; set; } = 5;
        private const ushort IdleRpm = 4000, MaxRpm = 12500;

        public F1_23Game(int port) : base(port)
        {
        }

        /// <summary>
        /// The game times and fills its packets from what happens on track; here one call sends one
        /// frame built from sessionTime alone, so every lap lasts exactly LapSeconds and each
        /// sector a third of it.
        /// </summary>
        public override void SendAt(float sessionTime)
        {
            frame++;
            int lap = (int)(sessionTime / LapSeconds);
            float inLap = sessionTime - lap * LapSeconds;
            // Only session, lap data, telemetry and status packets go out; F1 23 also sends
            // motion, event, participants, car damage and other packets.
            if (frame % 30 == 1) Send(Session(sessionTime));
            Send(LapData(sessionTime, lap, inLap));
            Send(Telemetry(sessionTime, inLap));
            Send(Status(sessionTime));
        }

        private PacketHeader23 Header(PacketType23 id, float sessionTime) => new PacketHeader23
        {
            m_packetFormat = 2023, m_gameYear = 23, m_gameMajorVersion = 1, m_gameMinorVersion = 0, m_packetVersion = 1,
            m_packetId = id, m_sessionUID = sessionUid, m_sessionTime = sessionTime, m_frameIdentifier = frame,
            m_overallFrameIdentifier = frame, m_playerCarIndex = 0, m_secondaryPlayerCarIndex = 255,
        };

        private PacketSessionData23 Session(float t)
        {
            var p = new PacketSessionData23
            {
                m_header = Header(PacketType23.Session, t), m_trackTemperature = 31, m_airTemperature = 24, m_totalLaps = TotalLaps,
                m_trackLength = TrackLength, m_sessionType = SessionType23.Race, m_trackId = 0, m_sessionDuration = 7200,
                m_sessionTimeLeft = (ushort)Math.Max(0, 7200 - t), m_pitSpeedLimit = 80,
                m_marshalZones = new MarshalZone23[21], m_weatherForecastSamples = new WeatherForecastSample23[56],
            };
            return p;
        }

        private PacketLapData23 LapData(float t, int lap, float inLap)
        {
            var p = new PacketLapData23 { m_header = Header(PacketType23.Lap_Data, t), m_lapData = new LapData23[22] };
            float third = LapSeconds / 3f;
            int sector = Math.Min(2, (int)(inLap / third));
            // Only car 0 gets lap data, as it gets telemetry and status below; the game fills an
            // entry for each car in the session.
            p.m_lapData[0] = new LapData23
            {
                m_lastLapTimeInMS = lap > 0 ? (uint)(LapSeconds * 1000) : 0,
                m_currentLapTimeInMS = (uint)(inLap * 1000),
                m_sector1TimeInMS = sector >= 1 ? (ushort)(third * 1000) : (ushort)0,
                m_sector2TimeInMS = sector >= 2 ? (ushort)(third * 1000) : (ushort)0,
                m_lapDistance = inLap / LapSeconds * TrackLength,
                m_totalDistance = (lap + inLap / LapSeconds) * TrackLength,
                m_carPosition = 1, m_currentLapNum = (byte)(lap + 1), m_sector = (byte)sector,
                m_driverStatus = 4, m_resultStatus = 2, m_gridPosition = 1,
            };
            return p;
        }

        private PacketCarTelemetryData23 Telemetry(float t, float inLap)
        {
            var p = new PacketCarTelemetryData23 { m_header = Header(PacketType23.Car_Telemetry, t), m_carTelemetryData = new CarTelemetryData23[22] };
            for (int i = 0; i < p.m_carTelemetryData.Length; i++)
            {
                p.m_carTelemetryData[i] = new CarTelemetryData23
                {
                    m_brakesTemperature = new ushort[4], m_tyresSurfaceTemperature = new byte[4], m_tyresInnerTemperature = new byte[4],
                    m_tyresPressure = new float[4], m_surfaceType = new byte[4],
                };
            }
            double phase = inLap / LapSeconds * 2 * Math.PI * 4;
            ref var car = ref p.m_carTelemetryData[0];
            car.m_speed = (ushort)(200 + 90 * Math.Sin(phase));
            car.m_engineRPM = (ushort)(9000 + 2500 * Math.Sin(phase * 3));
            // the rev lights as the game shows them: the revs' share of the range from idle to the car's highest revs
            car.m_revLightsPercent = (byte)(100 * (car.m_engineRPM - IdleRpm) / (MaxRpm - IdleRpm));
            car.m_gear = (sbyte)(4 + (int)(3 * Math.Sin(phase)));
            car.m_throttle = (float)(0.5 + 0.5 * Math.Sin(phase));
            car.m_brake = (float)Math.Max(0, -Math.Sin(phase));
            for (int w = 0; w < 4; w++) { car.m_tyresInnerTemperature[w] = 95; car.m_tyresPressure[w] = 23.5f; car.m_brakesTemperature[w] = 450; }
            p.m_suggestedGear = 0;
            return p;
        }

        private PacketCarStatusData23 Status(float t)
        {
            var p = new PacketCarStatusData23 { m_header = Header(PacketType23.Car_Status, t), m_carStatusData = new CarStatusData23[22] };
            p.m_carStatusData[0] = new CarStatusData23
            {
                m_tractionControl = 1, m_antiLockBrakes = 0, m_fuelMix = 1, m_frontBrakeBias = 56, m_fuelInTank = 40f - t / 100f,
                m_fuelCapacity = 110f, m_fuelRemainingLaps = 20f, m_maxRPM = MaxRpm, m_idleRPM = IdleRpm, m_maxGears = 8,
                m_visualTyreCompound = 16, m_actualTyreCompound = 16, m_ersStoreEnergy = 2_000_000f, m_ersDeployMode = 1,
            };
            return p;
        }
    }
}
