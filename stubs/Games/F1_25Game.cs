// Stand-in for the game F1 25 (Codemasters/EA): sends its UDP telemetry in the packet format the program sets it to
// (2026), laid out as the published F1 25 specification, built from the program's own packet structs (F12024UDPFormat,
// F12025UDPFormat, and F12023UDPFormat for the packets F1 25 keeps), to 127.0.0.1.
using System;
using System.Text;
using Assets.Race_Hub_Scripts.Services.SimData.SimClasses;
using static Assets.Race_Hub_Scripts.Services.SimData.GameClasses.F12023UDPFormat;
using static Assets.Race_Hub_Scripts.Services.SimData.SimClasses.F12024UDPFormat;
using static Assets.Race_Hub_Scripts.Services.SimData.SimClasses.F12025UDPFormat;

namespace RaceHub.Stubs.Games
{
    public sealed class F1_25Game : GameSender
    {
        /// <summary>
        /// F1 25 writes 2025 here for its own format; this stub puts 2026 in every header,
        /// Header23's copy included.
        /// </summary>
        private const ushort PacketFormat = 2026;
        private const ushort IdleRpm = 4000, MaxRpm = 12500;
        private readonly ulong sessionUid = (ulong)Environment.TickCount64;
        private uint frame;

        public float LapSeconds { get; set; } = 90f;
        public ushort TrackLength { get; set; } = 5300;

        /// <summary>Index of the player's car in the packets' arrays.</summary>
        public byte PlayerIndex { get; set; }

        /// <summary>Front left tyre wear (percent) the car damage packet carries.</summary>
        public float TyreWear { get; set; } = 12f;

        public F1_25Game(int port) : base(port)
        {
        }

        /// <summary>One frame: lap data, telemetry and car status each frame; the session, participants and car damage every half second.</summary>
        public override void SendAt(float sessionTime)
        {
            frame++;
            int lap = (int)(sessionTime / LapSeconds);
            float inLap = sessionTime - lap * LapSeconds;
            // The game sends the session twice a second, participants every five seconds and car
            // damage ten times a second; here the three go together on frames 1, 31, 61 and so on,
            // and other F1 25 packets such as motion and event never go out.
            if (frame % 30 == 1)
            {
                Send(Session(sessionTime));
                Send(Participants(sessionTime));
                Send(Damage(sessionTime));
            }
            Send(LapData(sessionTime, lap, inLap));
            Send(Telemetry(sessionTime, inLap));
            Send(Status(sessionTime));
        }

        private PacketHeader24 Header(PacketType24 id, float t) => new PacketHeader24
        {
            m_packetFormat = PacketFormat, m_gameYear = 25, m_gameMajorVersion = 1, m_packetVersion = 1, m_packetId = id,
            m_sessionUID = sessionUid, m_sessionTime = t, m_frameIdentifier = frame, m_overallFrameIdentifier = frame,
            m_playerCarIndex = PlayerIndex, m_secondaryPlayerCarIndex = 255,
        };

        // the packets F1 25 keeps from F1 23 carry F1 23's header struct, of the same layout
        private PacketHeader23 Header23(PacketType24 id, float t)
        {
            PacketHeader24 h = Header(id, t);
            return new PacketHeader23
            {
                m_packetFormat = h.m_packetFormat, m_gameYear = h.m_gameYear, m_gameMajorVersion = h.m_gameMajorVersion,
                m_packetVersion = h.m_packetVersion, m_packetId = (PacketType23)id, m_sessionUID = h.m_sessionUID, m_sessionTime = t,
                m_frameIdentifier = frame, m_overallFrameIdentifier = frame, m_playerCarIndex = PlayerIndex, m_secondaryPlayerCarIndex = 255,
            };
        }

        private PacketSessionData24 Session(float t) => new PacketSessionData24
        {
            m_header = Header(PacketType24.Session, t), m_trackTemperature = 31, m_airTemperature = 24, m_totalLaps = 5,
            m_trackLength = TrackLength, m_sessionType = SessionType24.Race, m_trackId = 0, m_formula = 0, m_sessionDuration = 7200,
            m_sessionTimeLeft = (ushort)Math.Max(0, 7200 - t), m_pitSpeedLimit = 80,
            m_marshalZones = new MarshalZone23[21], m_weatherForecastSamples = new WeatherForecastSample23[64],
            m_ruleSettings = new byte[24], m_weekendStructure = new byte[12],
        };

        private PacketParticipantsData25 Participants(float t)
        {
            // One active car, whose entry alone is filled and named Player; the game lists each
            // car in the session.
            var p = new PacketParticipantsData25 { m_header = Header(PacketType24.Participants, t), m_numActiveCars = 1, m_participants = new ParticipantData25[22] };
            for (int i = 0; i < p.m_participants.Length; i++)
            {
                p.m_participants[i] = new ParticipantData25 { m_name = new byte[32], m_liveryColours = new LiveryColour[4] };
            }
            p.m_participants[PlayerIndex].m_teamId = 1;
            p.m_participants[PlayerIndex].m_driverId = 255;
            Encoding.UTF8.GetBytes("Player").CopyTo(p.m_participants[PlayerIndex].m_name, 0);
            return p;
        }

        private PacketCarDamageData25 Damage(float t)
        {
            var p = new PacketCarDamageData25 { m_header = Header(PacketType24.Car_Damage, t), m_carDamageData = new CarDamageData25[22] };
            for (int i = 0; i < p.m_carDamageData.Length; i++)
            {
                p.m_carDamageData[i] = new CarDamageData25
                {
                    m_tyresWear = new float[4], m_tyresDamage = new byte[4], m_brakesDamage = new byte[4], m_tyreBlisters = new byte[4],
                };
            }
            // Front left wear is the only damage value set; the game reports wear and damage for
            // each wheel.
            p.m_carDamageData[PlayerIndex].m_tyresWear[(int)Wheels24.FrontLeft] = TyreWear;
            return p;
        }

        private PacketLapData24 LapData(float t, int lap, float inLap)
        {
            var p = new PacketLapData24 { m_header = Header(PacketType24.Lap_Data, t), m_lapData = new LapData24[22] };
            float third = LapSeconds / 3f;
            int sector = Math.Min(2, (int)(inLap / third));
            p.m_lapData[PlayerIndex] = new LapData24
            {
                m_lastLapTimeInMS = lap > 0 ? (uint)(LapSeconds * 1000) : 0,
                m_currentLapTimeInMS = (uint)(inLap * 1000),
                m_sector1TimeInMS = sector >= 1 ? (ushort)(third * 1000) : (ushort)0,
                m_sector2TimeInMS = sector >= 2 ? (ushort)(third * 1000) : (ushort)0,
                m_lapDistance = inLap / LapSeconds * TrackLength,
                m_totalDistance = (lap + inLap / LapSeconds) * TrackLength,
                m_carPosition = 1, m_currentLapNum = (byte)(lap + 1), m_sector = (byte)sector,
                m_driverStatus = 4, m_resultStatus = (byte)ResultStatus24.Active, m_gridPosition = 1,
            };
            return p;
        }

        private PacketCarTelemetryData23 Telemetry(float t, float inLap)
        {
            var p = new PacketCarTelemetryData23 { m_header = Header23(PacketType24.Car_Telemetry, t), m_carTelemetryData = new CarTelemetryData23[22] };
            for (int i = 0; i < p.m_carTelemetryData.Length; i++)
            {
                p.m_carTelemetryData[i] = new CarTelemetryData23
                {
                    m_brakesTemperature = new ushort[4], m_tyresSurfaceTemperature = new byte[4], m_tyresInnerTemperature = new byte[4],
                    m_tyresPressure = new float[4], m_surfaceType = new byte[4],
                };
            }
            double phase = inLap / LapSeconds * 2 * Math.PI * 4;
            // Speed, revs, gear, throttle and brake are sine waves of the lap fraction, not
            // driving: a sixteenth into a lap the phase is π/2, giving speed 290, gear 7, full
            // throttle and no brake.
            ref var car = ref p.m_carTelemetryData[PlayerIndex];
            car.m_speed = (ushort)(200 + 90 * Math.Sin(phase));
            car.m_engineRPM = (ushort)(9000 + 2500 * Math.Sin(phase * 3));
            // the rev lights as the game shows them: the revs' share of the range from idle to the car's highest revs
            car.m_revLightsPercent = (byte)(100 * (car.m_engineRPM - IdleRpm) / (MaxRpm - IdleRpm));
            car.m_gear = (sbyte)(4 + (int)(3 * Math.Sin(phase)));
            car.m_throttle = (float)(0.5 + 0.5 * Math.Sin(phase));
            car.m_brake = (float)Math.Max(0, -Math.Sin(phase));
            for (int w = 0; w < 4; w++) { car.m_tyresInnerTemperature[w] = 95; car.m_tyresPressure[w] = 23.5f; car.m_brakesTemperature[w] = 450; }
            return p;
        }

        private PacketCarStatusData23 Status(float t)
        {
            var p = new PacketCarStatusData23 { m_header = Header23(PacketType24.Car_Status, t), m_carStatusData = new CarStatusData23[22] };
            p.m_carStatusData[PlayerIndex] = new CarStatusData23
            {
                m_tractionControl = 1, m_fuelMix = 1, m_frontBrakeBias = 56, m_fuelInTank = 40f - t / 100f, m_fuelCapacity = 110f,
                m_fuelRemainingLaps = 20f, m_maxRPM = MaxRpm, m_idleRPM = IdleRpm, m_maxGears = 8, m_visualTyreCompound = 16,
                m_actualTyreCompound = 22, m_ersStoreEnergy = 2_000_000f, m_ersDeployMode = 1,
            };
            return p;
        }
    }
}
