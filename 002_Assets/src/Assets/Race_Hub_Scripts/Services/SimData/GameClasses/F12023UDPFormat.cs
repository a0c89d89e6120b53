/*
 * Describes the byte layout of each F1 23 UDP packet as C# structs that marshaling can map onto
 * raw bytes. Every struct here is sequential with Pack = 1, so fields sit back to back in declared
 * order with no padding, and fixed-length arrays are placed inline through ByValArray with
 * SizeConst. Every packet struct, and EventData23, starts with the 29-byte PacketHeader23, whose
 * m_packetId is read as a PacketType23. Per-car arrays hold 22 entries; EventData23 is turned into
 * EventDataNew by ToEventDataNew in the other part of this partial class.
 */
using System.Runtime.InteropServices;

namespace Assets.Race_Hub_Scripts.Services.SimData.GameClasses
{
    /// <summary>
    /// Packets of the F1 23 UDP telemetry (packet format 2023), as the game's public specification lays them out.
    /// </summary>
    public partial class F12023UDPFormat
    {
        /// <summary>
        /// The type of the packet sent over UDP (m_packetId of the header)
        /// </summary>
        public enum PacketType23 : byte
        {
            /// <summary>
            /// Backed by byte, so the header's single id byte reads directly as this enum; a byte
            /// with no name here still reads as its plain number, so a switch over it can meet
            /// values outside this list.
            /// </summary>
            Motion = 0,
            Session = 1,
            Lap_Data = 2,
            Event = 3,
            Participants = 4,
            Car_Setups = 5,
            Car_Telemetry = 6,
            Car_Status = 7,
            Final_Classification = 8,
            Lobby_Info = 9,
            Car_Damage = 10,
            Session_History = 11,
            TyreSets = 12,
            MotionEx = 13,
        }

        /// <summary>
        /// Header of every packet, 29 bytes
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PacketHeader23
        {
            /// <summary>
            /// Field sizes add up as 2 + 1 + 1 + 1 + 1 + 1 + 8 + 4 + 4 + 4 + 1 + 1 = 29. With
            /// default packing, m_sessionUID at offset 7 would be pushed to offset 8, shifting
            /// every later field by one byte, which is why Pack = 1 matters here.
            /// </summary>
            public ushort m_packetFormat;             // 2023
            public byte m_gameYear;                   // Game year - last two digits e.g. 23
            public byte m_gameMajorVersion;
            public byte m_gameMinorVersion;
            public byte m_packetVersion;
            /// <summary>
            /// Read straight as PacketType23: for example a byte 6 here marks a Car_Telemetry
            /// packet.
            /// </summary>
            public PacketType23 m_packetId;
            public ulong m_sessionUID;
            public float m_sessionTime;
            public uint m_frameIdentifier;
            public uint m_overallFrameIdentifier;
            /// <summary>
            /// A car index; the per-car arrays hold 22 entries, so only 0 to 21 points into them,
            /// and the 255 used below points at none.
            /// </summary>
            public byte m_playerCarIndex;
            public byte m_secondaryPlayerCarIndex;    // 255 if no second player
        }

        /// <summary>
        /// Type of session (m_sessionType of the session packet)
        /// </summary>
        public enum SessionType23 : byte
        {
            /// <summary>
            /// Backed by byte like PacketType23; it is read both by the session packet and by every
            /// weather forecast sample.
            /// </summary>
            Unknown = 0,
            P1 = 1,
            P2 = 2,
            P3 = 3,
            ShortP = 4,
            Q1 = 5,
            Q2 = 6,
            Q3 = 7,
            ShortQ = 8,
            OneShotQ = 9,
            Race = 10,
            R2 = 11,
            R3 = 12,
            TT = 13,
        }

        /// <summary>
        /// Motion of one car, 60 bytes
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CarMotionData23
        {
            /// <summary>
            /// Positions and velocities are plain floats, while the direction vectors below are
            /// shorts scaled to the signed 16-bit range: 6 × 4 + 6 × 2 + 6 × 4 = 60 bytes.
            /// </summary>
            public float m_worldPositionX;
            public float m_worldPositionY;
            public float m_worldPositionZ;
            public float m_worldVelocityX;
            public float m_worldVelocityY;
            public float m_worldVelocityZ;
            /// <summary>
            /// Example: a raw 16384 gives 16384 / 32767 ≈ 0.5, and -32767 gives -1.
            /// </summary>
            public short m_worldForwardDirX;          // normalised, divide by 32767
            public short m_worldForwardDirY;
            public short m_worldForwardDirZ;
            public short m_worldRightDirX;
            public short m_worldRightDirY;
            public short m_worldRightDirZ;
            public float m_gForceLateral;
            public float m_gForceLongitudinal;
            public float m_gForceVertical;
            /// <summary>
            /// Radians, so multiply by 180 / π for degrees: 1.5708 is about 90°.
            /// </summary>
            public float m_yaw;                       // radians
            public float m_pitch;
            public float m_roll;
        }

        /// <summary>
        /// The whole packet is 29 + 22 × 60 = 1349 bytes; SizeConst fixes the array at 22 cars
        /// inline, so exactly that many entries are read after the header.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PacketMotionData23
        {
            public PacketHeader23 m_header;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 22)]
            public CarMotionData23[] m_carMotionData;
        }

        /// <summary>
        /// Extra motion of the player's car, 217 bytes. Wheel arrays are in the order RL, RR, FL, FR
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PacketMotionExData23
        {
            /// <summary>
            /// 29 header bytes + 8 wheel arrays × 16 + 11 floats × 4 + 16 for m_wheelVertForce
            /// gives the 217 in the summary, which counts the header.
            /// </summary>
            public PacketHeader23 m_header;
            /// <summary>
            /// Each array is 4 floats inline, indexed in the RL, RR, FL, FR order, so index 2 is
            /// front left.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] m_suspensionPosition;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] m_suspensionVelocity;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] m_suspensionAcceleration;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] m_wheelSpeed;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] m_wheelSlipRatio;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] m_wheelSlipAngle;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] m_wheelLatForce;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] m_wheelLongForce;
            public float m_heightOfCOGAboveGround;
            public float m_localVelocityX;
            public float m_localVelocityY;
            public float m_localVelocityZ;
            public float m_angularVelocityX;
            public float m_angularVelocityY;
            public float m_angularVelocityZ;
            public float m_angularAccelerationX;
            public float m_angularAccelerationY;
            public float m_angularAccelerationZ;
            public float m_frontWheelsAngle;
            /// <summary>
            /// Field order is byte order: this array comes last, after the scalars, and declaring
            /// it with the other wheel arrays would misread every field between them.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] m_wheelVertForce;
        }

        /// <summary>
        /// Five bytes per zone: a float start fraction and a signed flag byte.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct MarshalZone23
        {
            /// <summary>
            /// For example 0.25 marks a zone starting a quarter of the way round.
            /// </summary>
            public float m_zoneStart;                 // fraction (0..1) of the way through the lap
            public sbyte m_zoneFlag;                  // -1 invalid, 0 none, 1 green, 2 blue, 3 yellow
        }

        /// <summary>
        /// Eight bytes per sample; the temperatures and their changes are signed bytes, so they can
        /// go below zero.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct WeatherForecastSample23
        {
            public SessionType23 m_sessionType;
            /// <summary>
            /// One byte, so an offset of at most 255 minutes.
            /// </summary>
            public byte m_timeOffset;                 // minutes
            public byte m_weather;
            public sbyte m_trackTemperature;
            public sbyte m_trackTemperatureChange;
            public sbyte m_airTemperature;
            public sbyte m_airTemperatureChange;
            public byte m_rainPercentage;
        }

        /// <summary>
        /// Session packet, 644 bytes
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PacketSessionData23
        {
            /// <summary>
            /// Running total of the 644: 29 header, 19 bytes up to m_numMarshalZones, 21 × 5 = 105
            /// for the zones, 3 bytes, 56 × 8 = 448 for the forecast samples, then 40 more to the
            /// end.
            /// </summary>
            public PacketHeader23 m_header;
            public byte m_weather;
            /// <summary>
            /// Signed byte, so -128 to 127; temperatures below zero read correctly.
            /// </summary>
            public sbyte m_trackTemperature;          // celsius
            public sbyte m_airTemperature;
            public byte m_totalLaps;
            public ushort m_trackLength;              // metres
            public SessionType23 m_sessionType;
            public sbyte m_trackId;                   // -1 for unknown
            public byte m_formula;
            /// <summary>
            /// Seconds as ushort, so at most 65535 s, a little over 18 hours.
            /// </summary>
            public ushort m_sessionTimeLeft;          // seconds
            public ushort m_sessionDuration;
            public byte m_pitSpeedLimit;              // km/h
            public byte m_gamePaused;
            public byte m_isSpectating;
            public byte m_spectatorCarIndex;
            public byte m_sliProNativeSupport;
            public byte m_numMarshalZones;
            /// <summary>
            /// 21 entries inline whatever count the byte before holds, 105 bytes in all.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 21)]
            public MarshalZone23[] m_marshalZones;
            public byte m_safetyCarStatus;            // 0 none, 1 full, 2 virtual, 3 formation lap
            public byte m_networkGame;
            public byte m_numWeatherForecastSamples;
            /// <summary>
            /// 56 samples × 8 bytes = 448 bytes, the largest block in the packet.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 56)]
            public WeatherForecastSample23[] m_weatherForecastSamples;
            public byte m_forecastAccuracy;
            public byte m_aiDifficulty;
            /// <summary>
            /// Three uints, 12 bytes together, starting at offset 606.
            /// </summary>
            public uint m_seasonLinkIdentifier;
            public uint m_weekendLinkIdentifier;
            public uint m_sessionLinkIdentifier;
            public byte m_pitStopWindowIdealLap;
            public byte m_pitStopWindowLatestLap;
            public byte m_pitStopRejoinPosition;
            public byte m_steeringAssist;
            public byte m_brakingAssist;
            public byte m_gearboxAssist;
            public byte m_pitAssist;
            public byte m_pitReleaseAssist;
            public byte m_ERSAssist;
            public byte m_DRSAssist;
            public byte m_dynamicRacingLine;
            public byte m_dynamicRacingLineType;
            public byte m_gameMode;
            public byte m_ruleSet;
            /// <summary>
            /// Example: 870 is 14 × 60 + 30, which is 14:30.
            /// </summary>
            public uint m_timeOfDay;                  // minutes since midnight
            public byte m_sessionLength;
            public byte m_speedUnitsLeadPlayer;
            public byte m_temperatureUnitsLeadPlayer;
            public byte m_speedUnitsSecondaryPlayer;
            public byte m_temperatureUnitsSecondaryPlayer;
            public byte m_numSafetyCarPeriods;
            public byte m_numVirtualSafetyCarPeriods;
            public byte m_numRedFlagPeriods;
        }

        /// <summary>
        /// Lap data of one car, 50 bytes
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct LapData23
        {
            /// <summary>
            /// Full lap times are uints in ms, but sector times are split in two fields because a
            /// ushort tops out at 65535 ms, about 65.5 s.
            /// </summary>
            public uint m_lastLapTimeInMS;
            public uint m_currentLapTimeInMS;
            /// <summary>
            /// Whole sector time = minutes × 60000 + this value: 1 minute and 12345 gives 72345 ms.
            /// </summary>
            public ushort m_sector1TimeInMS;          // milliseconds part
            public byte m_sector1TimeMinutes;         // whole minutes part
            public ushort m_sector2TimeInMS;
            public byte m_sector2TimeMinutes;
            public ushort m_deltaToCarInFrontInMS;
            public ushort m_deltaToRaceLeaderInMS;
            public float m_lapDistance;               // metres, can be negative before the line
            public float m_totalDistance;
            public float m_safetyCarDelta;            // seconds
            /// <summary>
            /// A run of 15 single-byte counters and statuses, bytes 30 to 44 of the 50.
            /// </summary>
            public byte m_carPosition;
            public byte m_currentLapNum;
            public byte m_pitStatus;                  // 0 none, 1 pitting, 2 in pit area
            public byte m_numPitStops;
            public byte m_sector;                     // 0 = sector1, 1 = sector2, 2 = sector3
            public byte m_currentLapInvalid;
            public byte m_penalties;                  // seconds
            public byte m_totalWarnings;
            public byte m_cornerCuttingWarnings;
            public byte m_numUnservedDriveThroughPens;
            public byte m_numUnservedStopGoPens;
            public byte m_gridPosition;
            public byte m_driverStatus;               // 0 garage, 1 flying lap, 2 in lap, 3 out lap, 4 on track
            public byte m_resultStatus;               // 0 invalid, 1 inactive, 2 active, 3 finished, 4 dnf, 5 dsq, 6 not classified, 7 retired
            public byte m_pitLaneTimerActive;
            /// <summary>
            /// Two ushort timers in ms, each capped at 65535 ms, about 65.5 s.
            /// </summary>
            public ushort m_pitLaneTimeInLaneInMS;
            public ushort m_pitStopTimerInMS;
            public byte m_pitStopShouldServePen;
        }

        /// <summary>
        /// 29 + 22 × 50 + 2 = 1131 bytes; the two time-trial indices follow the car array, so they
        /// sit at offsets 1129 and 1130 and are read right only when all 22 entries take their full
        /// 50 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PacketLapData23
        {
            public PacketHeader23 m_header;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 22)]
            public LapData23[] m_lapData;
            public byte m_timeTrialPBCarIdx;
            public byte m_timeTrialRivalCarIdx;
        }

        /// <summary>
        /// 7 single bytes, a 48-byte name and 3 more bytes: 58 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ParticipantData23
        {
            public byte m_aiControlled;
            public byte m_driverId;
            public byte m_networkId;
            public byte m_teamId;
            public byte m_myTeam;
            public byte m_raceNumber;
            public byte m_nationality;
            /// <summary>
            /// Raw bytes, not a string: take the bytes before the first zero and decode them as
            /// UTF-8; 48 bytes can hold fewer than 48 letters, since non-ASCII letters take more
            /// than one byte.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 48)]
            public byte[] m_name;                     // UTF-8, null terminated
            public byte m_yourTelemetry;
            public byte m_showOnlineNames;
            public byte m_platform;
        }

        /// <summary>
        /// 29 + 1 + 22 × 58 = 1306 bytes; the count byte sits between header and array, so the
        /// array starts at offset 30.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PacketParticipantsData23
        {
            public PacketHeader23 m_header;
            public byte m_numActiveCars;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 22)]
            public ParticipantData23[] m_participants;
        }

        /// <summary>
        /// 4 + 16 + 8 + 16 + 1 + 4 = 49 bytes; without Pack = 1, m_fuelLoad at offset 45 would be
        /// padded out to 48.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CarSetupData23
        {
            public byte m_frontWing;
            public byte m_rearWing;
            public byte m_onThrottle;                 // percentage
            public byte m_offThrottle;
            public float m_frontCamber;
            public float m_rearCamber;
            public float m_frontToe;
            public float m_rearToe;
            public byte m_frontSuspension;
            public byte m_rearSuspension;
            public byte m_frontAntiRollBar;
            public byte m_rearAntiRollBar;
            public byte m_frontSuspensionHeight;
            public byte m_rearSuspensionHeight;
            public byte m_brakePressure;
            public byte m_brakeBias;
            /// <summary>
            /// Named per wheel in RL, RR, FL, FR order, the same order the wheel arrays use
            /// elsewhere in this file.
            /// </summary>
            public float m_rearLeftTyrePressure;      // PSI
            public float m_rearRightTyrePressure;
            public float m_frontLeftTyrePressure;
            public float m_frontRightTyrePressure;
            public byte m_ballast;
            public float m_fuelLoad;
        }

        /// <summary>
        /// 29 + 22 × 49 = 1107 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PacketCarSetupData23
        {
            public PacketHeader23 m_header;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 22)]
            public CarSetupData23[] m_carSetups;
        }

        /// <summary>
        /// Telemetry of one car, 60 bytes. Wheel arrays are in the order RL, RR, FL, FR
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CarTelemetryData23
        {
            /// <summary>
            /// Speed is whole km/h, while throttle, steer and brake are 0..1 floats and clutch is a
            /// 0..100 byte, so a shared 0..1 scale needs clutch / 100: 50 gives 0.5.
            /// </summary>
            public ushort m_speed;                    // km/h
            public float m_throttle;                  // 0..1
            public float m_steer;                     // -1..1
            public float m_brake;                     // 0..1
            public byte m_clutch;                     // 0..100
            public sbyte m_gear;                      // 1-8, N = 0, R = -1
            public ushort m_engineRPM;
            public byte m_drs;
            public byte m_revLightsPercent;
            public ushort m_revLightsBitValue;
            /// <summary>
            /// Brake temperatures take 2 bytes per wheel and tyre temperatures 1, so these arrays
            /// differ in element type: 8 + 4 + 4 bytes.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public ushort[] m_brakesTemperature;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public byte[] m_tyresSurfaceTemperature;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public byte[] m_tyresInnerTemperature;
            public ushort m_engineTemperature;
            /// <summary>
            /// Four floats, 16 bytes; with the 4 bytes of m_surfaceType the struct closes at 60.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] m_tyresPressure;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public byte[] m_surfaceType;
        }

        /// <summary>
        /// 29 + 22 × 60 + 3 = 1352 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PacketCarTelemetryData23
        {
            public PacketHeader23 m_header;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 22)]
            public CarTelemetryData23[] m_carTelemetryData;
            public byte m_mfdPanelIndex;
            public byte m_mfdPanelIndexSecondaryPlayer;
            /// <summary>
            /// Signed byte like m_gear.
            /// </summary>
            public sbyte m_suggestedGear;             // 0 if no gear suggested
        }

        /// <summary>
        /// Status of one car, 55 bytes
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CarStatusData23
        {
            /// <summary>
            /// Adds to 55: 5 + 12 + 4 + 2 + 2 + 4 + 12 + 1 + 12 + 1.
            /// </summary>
            public byte m_tractionControl;
            public byte m_antiLockBrakes;
            public byte m_fuelMix;
            public byte m_frontBrakeBias;
            public byte m_pitLimiterStatus;
            public float m_fuelInTank;
            public float m_fuelCapacity;
            public float m_fuelRemainingLaps;
            public ushort m_maxRPM;
            public ushort m_idleRPM;
            public byte m_maxGears;
            public byte m_drsAllowed;
            /// <summary>
            /// A 0 here means no DRS, not activation right at a zero distance.
            /// </summary>
            public ushort m_drsActivationDistance;    // metres, 0 = DRS not available
            public byte m_actualTyreCompound;
            public byte m_visualTyreCompound;
            public byte m_tyresAgeLaps;
            public sbyte m_vehicleFiaFlags;           // -1 invalid, 0 none, 1 green, 2 blue, 3 yellow
            /// <summary>
            /// Watts: 120000 is 120 kW.
            /// </summary>
            public float m_enginePowerICE;            // watts
            public float m_enginePowerMGUK;
            /// <summary>
            /// Joules: 4000000 is 4 MJ.
            /// </summary>
            public float m_ersStoreEnergy;            // joules
            public byte m_ersDeployMode;
            public float m_ersHarvestedThisLapMGUK;
            public float m_ersHarvestedThisLapMGUH;
            public float m_ersDeployedThisLap;
            public byte m_networkPaused;
        }

        /// <summary>
        /// 29 + 22 × 55 = 1239 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PacketCarStatusData23
        {
            public PacketHeader23 m_header;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 22)]
            public CarStatusData23[] m_carStatusData;
        }

        /// <summary>
        /// 6 + 4 + 8 + 3 + 24 = 45 bytes; m_totalRaceTime is the only double in this file, taking 8
        /// bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct FinalClassificationData23
        {
            public byte m_position;
            public byte m_numLaps;
            public byte m_gridPosition;
            public byte m_points;
            public byte m_numPitStops;
            public byte m_resultStatus;
            public uint m_bestLapTimeInMS;
            public double m_totalRaceTime;            // seconds, without penalties
            public byte m_penaltiesTime;
            public byte m_numPenalties;
            public byte m_numTyreStints;
            /// <summary>
            /// Each of the three stint arrays is 8 bytes inline.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)] public byte[] m_tyreStintsActual;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)] public byte[] m_tyreStintsVisual;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)] public byte[] m_tyreStintsEndLaps;
        }

        /// <summary>
        /// 29 + 1 + 22 × 45 = 1020 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PacketFinalClassificationData23
        {
            public PacketHeader23 m_header;
            public byte m_numCars;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 22)]
            public FinalClassificationData23[] m_classificationData;
        }

        /// <summary>
        /// 4 + 48 + 2 = 54 bytes; m_name is raw bytes, as in ParticipantData23.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct LobbyInfoData23
        {
            public byte m_aiControlled;
            public byte m_teamId;
            public byte m_nationality;
            public byte m_platform;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 48)]
            public byte[] m_name;
            public byte m_carNumber;
            public byte m_readyStatus;
        }

        /// <summary>
        /// 29 + 1 + 22 × 54 = 1218 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PacketLobbyInfoData23
        {
            public PacketHeader23 m_header;
            public byte m_numPlayers;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 22)]
            public LobbyInfoData23[] m_lobbyPlayers;
        }

        /// <summary>
        /// Damage of one car, 42 bytes. Wheel arrays are in the order RL, RR, FL, FR
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CarDamageData23
        {
            /// <summary>
            /// 16 bytes of float wear, then 4 + 4 bytes of damage, then 18 single bytes: 42.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] m_tyresWear;   // percentage
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public byte[] m_tyresDamage;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public byte[] m_brakesDamage;
            public byte m_frontLeftWingDamage;
            public byte m_frontRightWingDamage;
            public byte m_rearWingDamage;
            public byte m_floorDamage;
            public byte m_diffuserDamage;
            public byte m_sidepodDamage;
            public byte m_drsFault;
            public byte m_ersFault;
            public byte m_gearBoxDamage;
            public byte m_engineDamage;
            public byte m_engineMGUHWear;
            public byte m_engineESWear;
            public byte m_engineCEWear;
            public byte m_engineICEWear;
            public byte m_engineMGUKWear;
            public byte m_engineTCWear;
            public byte m_engineBlown;
            public byte m_engineSeized;
        }

        /// <summary>
        /// 29 + 22 × 42 = 953 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PacketCarDamageData23
        {
            public PacketHeader23 m_header;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 22)]
            public CarDamageData23[] m_carDamageData;
        }

        /// <summary>
        /// 4 + 3 × 3 + 1 = 14 bytes; each sector is split into ms and minutes as in LapData23.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct LapHistoryData23
        {
            public uint m_lapTimeInMS;
            public ushort m_sector1TimeInMS;
            public byte m_sector1TimeMinutes;
            public ushort m_sector2TimeInMS;
            public byte m_sector2TimeMinutes;
            public ushort m_sector3TimeInMS;
            public byte m_sector3TimeMinutes;
            /// <summary>
            /// Example: 0x0B = 0x01 + 0x02 + 0x08 marks the lap, sector 1 and sector 3 valid, with
            /// sector 2 invalid; test one bit with (flags &amp; 0x04) != 0.
            /// </summary>
            public byte m_lapValidBitFlags;           // 0x01 lap, 0x02 sector 1, 0x04 sector 2, 0x08 sector 3 valid
        }

        /// <summary>
        /// Three bytes per stint.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct TyreStintHistoryData23
        {
            public byte m_endLap;                     // 255 for the current tyre
            public byte m_tyreActualCompound;
            public byte m_tyreVisualCompound;
        }

        /// <summary>
        /// 29 + 7 + 100 × 14 + 8 × 3 = 1460 bytes, covering the single car at m_carIdx rather than
        /// a 22-car array.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PacketSessionHistoryData23
        {
            public PacketHeader23 m_header;
            public byte m_carIdx;
            public byte m_numLaps;
            public byte m_numTyreStints;
            public byte m_bestLapTimeLapNum;
            public byte m_bestSector1LapNum;
            public byte m_bestSector2LapNum;
            public byte m_bestSector3LapNum;
            /// <summary>
            /// 100 laps inline, 1400 bytes, starting at offset 36.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)]
            public LapHistoryData23[] m_lapHistoryData;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public TyreStintHistoryData23[] m_tyreStintsHistoryData;
        }

        /// <summary>
        /// 7 bytes, a short and one more byte: 10 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct TyreSetData23
        {
            public byte m_actualTyreCompound;
            public byte m_visualTyreCompound;
            public byte m_wear;                       // percentage
            public byte m_available;
            public byte m_recommendedSession;
            public byte m_lifeSpan;                   // laps left
            public byte m_usableLife;                 // max number of laps recommended
            /// <summary>
            /// Signed ms, so values run from -32768 to 32767, about 32.8 s either way.
            /// </summary>
            public short m_lapDeltaTime;              // milliseconds compared to the fitted set
            public byte m_fitted;
        }

        /// <summary>
        /// 29 + 1 + 20 × 10 + 1 = 231 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PacketTyreSetsData23
        {
            public PacketHeader23 m_header;
            public byte m_carIdx;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
            public TyreSetData23[] m_tyreSetData;     // 13 dry + 7 wet
            /// <summary>
            /// Comes after the 20 sets, at offset 230.
            /// </summary>
            public byte m_fittedIdx;
        }

        /// <summary>
        /// Event packet, 45 bytes: a four letter code and 12 bytes of details that each event reads its own way
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct EventData23
        {
            public PacketHeader23 m_header;

            /// <summary>
            /// Four raw bytes; ToEventDataNew decodes them as UTF-8 and matches the text against
            /// the codes it knows.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] m_eventStringCode;

            /// <summary>
            /// 12 bytes for every event; of the known codes, only the flashback case in
            /// ToEventDataNew reads this array.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
            public byte[] m_eventDetails;
        }
    }
}
