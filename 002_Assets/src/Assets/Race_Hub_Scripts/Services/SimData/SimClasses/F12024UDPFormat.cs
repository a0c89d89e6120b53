/*
 * Declares the F1 24 UDP packet layouts as packed structs, so a received datagram can be
 * marshalled straight into the matching struct. Every packet struct starts with PacketHeader24,
 * whose m_packetId selects which struct to use. The per-car packets carry fixed arrays of 22
 * entries, one per car slot, which the header's m_playerCarIndex indexes. The session packet's
 * marshal zones and weather samples use the F1 23 element types. The enums name byte values such
 * as the packet id, session type and result status.
 */
using System.Runtime.InteropServices;
using Assets.Race_Hub_Scripts.Services.SimData.GameClasses;

namespace Assets.Race_Hub_Scripts.Services.SimData.SimClasses
{
    /// <summary>
    /// Packets of the F1 24 UDP telemetry (packet format 2024, and the later games that keep its header), as the
    /// game's public specification lays them out.
    /// </summary>
    public partial class F12024UDPFormat
    {
        /// <summary>
        /// The type of the packet sent over UDP (m_packetId of the header)
        /// </summary>
        public enum PacketType24 : byte
        {
            /// <summary>
            /// Values match m_packetId; an id outside this list still marshals, just without a
            /// name.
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
            TimeTrial = 14,
        }

        /// <summary>
        /// Header of every packet, 29 bytes
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PacketHeader24
        {
            /// <summary>
            /// 2 + 5 single bytes + 8 + 4 + 4 + 4 + 2 single bytes make the 29.
            /// </summary>
            public ushort m_packetFormat;             // 2024
            public byte m_gameYear;                   // Game year - last two digits e.g. 24
            public byte m_gameMajorVersion;
            public byte m_gameMinorVersion;
            public byte m_packetVersion;
            /// <summary>
            /// Declared as the byte enum, so the id reads directly as a PacketType24.
            /// </summary>
            public PacketType24 m_packetId;
            /// <summary>
            /// Same for every packet of one session, so a change marks a new session.
            /// </summary>
            public ulong m_sessionUID;
            public float m_sessionTime;
            public uint m_frameIdentifier;
            public uint m_overallFrameIdentifier;
            public byte m_playerCarIndex;
            public byte m_secondaryPlayerCarIndex;    // 255 if no second player
        }
            /// <summary>
        /// Index of a wheel in the wheel arrays (RL, RR, FL, FR)
        /// </summary>
        public enum Wheels24
        {
            RearLeft = 0,
            RearRight = 1,
            FrontLeft = 2,
            FrontRight = 3,
        }

        /// <summary>
        /// m_resultStatus of the lap data
        /// </summary>
        public enum ResultStatus24 : byte
        {
            /// <summary>
            /// m_resultStatus is declared as a plain byte, so it has to be cast to this enum before
            /// comparing.
            /// </summary>
            Invalid = 0,
            Inactive = 1,
            Active = 2,
            Finished = 3,
            DidNotFinish = 4,
            Disqualified = 5,
            NotClassified = 6,
            Retired = 7,
        }

        public enum SessionType24 : byte
        {
            /// <summary>
            /// m_sessionType marshals directly as this enum.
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
            SprintShootout1 = 10,
            SprintShootout2 = 11,
            SprintShootout3 = 12,
            ShortSprintShootout = 13,
            OneShotSprintShootout = 14,
            Race = 15,
            R2 = 16,
            R3 = 17,
            TT = 18,
        }

        public enum SafetyCarType : byte
        {
            NoSafetyCar = 0,
            FullSafetyCar = 1,
            VirtualSafetyCar = 2,
            FormationLap = 3,
        }

        /// <summary>
        /// Session packet, 753 bytes
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PacketSessionData24
        {
            public PacketHeader24 m_header;
            public byte m_weather;
            public sbyte m_trackTemperature;
            public sbyte m_airTemperature;
            public byte m_totalLaps;
            public ushort m_trackLength;
            public SessionType24 m_sessionType;
            public sbyte m_trackId;
            public byte m_formula;
            public ushort m_sessionTimeLeft;
            public ushort m_sessionDuration;
            public byte m_pitSpeedLimit;
            public byte m_gamePaused;
            public byte m_isSpectating;
            public byte m_spectatorCarIndex;
            public byte m_sliProNativeSupport;
            public byte m_numMarshalZones;
            /// <summary>
            /// SizeConst fixes the array lengths at 21 and 64; m_numMarshalZones and
            /// m_numWeatherForecastSamples say how many entries are filled, and all the slots
            /// marshal anyway.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 21)]
            public F12023UDPFormat.MarshalZone23[] m_marshalZones;
            public SafetyCarType m_safetyCarStatus;
            public byte m_networkGame;
            public byte m_numWeatherForecastSamples;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public F12023UDPFormat.WeatherForecastSample23[] m_weatherForecastSamples;
            public byte m_forecastAccuracy;
            public byte m_aiDifficulty;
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
            public uint m_timeOfDay;
            public byte m_sessionLength;
            public byte m_speedUnitsLeadPlayer;
            public byte m_temperatureUnitsLeadPlayer;
            public byte m_speedUnitsSecondaryPlayer;
            public byte m_temperatureUnitsSecondaryPlayer;
            public byte m_numSafetyCarPeriods;
            public byte m_numVirtualSafetyCarPeriods;
            public byte m_numRedFlagPeriods;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)]
            public byte[] m_ruleSettings;             // equal car performance ... affects licence level MP, one byte each
            public byte m_numSessionsInWeekend;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
            public byte[] m_weekendStructure;
            /// <summary>
            /// Lap distances at which sectors 2 and 3 begin, on the same scale as m_lapDistance in
            /// LapData24.
            /// </summary>
            public float m_sector2LapDistanceStart;
            public float m_sector3LapDistanceStart;
        }

        /// <summary>
        /// Lap data of one car, 57 bytes
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct LapData24
        {
            /// <summary>
            /// Full lap times are whole milliseconds in one uint, e.g. 83456 is 1:23.456.
            /// </summary>
            public uint m_lastLapTimeInMS;
            public uint m_currentLapTimeInMS;
            /// <summary>
            /// Sector times are split into a minutes byte and a milliseconds ushort: 1 min 23.456 s
            /// arrives as minutes 1 and 23456 ms, so the full time is minutes × 60000 + ms.
            /// </summary>
            public ushort m_sector1TimeInMS;
            public byte m_sector1TimeMinutes;
            public ushort m_sector2TimeInMS;
            public byte m_sector2TimeMinutes;
            public ushort m_deltaToCarInFrontMSPart;
            public byte m_deltaToCarInFrontMinutesPart;
            public ushort m_deltaToRaceLeaderMSPart;
            public byte m_deltaToRaceLeaderMinutesPart;
            public float m_lapDistance;
            public float m_totalDistance;
            public float m_safetyCarDelta;
            /// <summary>
            /// Fifteen single-byte fields follow with no gaps between them.
            /// </summary>
            public byte m_carPosition;
            public byte m_currentLapNum;
            public byte m_pitStatus;
            public byte m_numPitStops;
            public byte m_sector;
            public byte m_currentLapInvalid;
            public byte m_penalties;
            public byte m_totalWarnings;
            public byte m_cornerCuttingWarnings;
            public byte m_numUnservedDriveThroughPens;
            public byte m_numUnservedStopGoPens;
            public byte m_gridPosition;
            public byte m_driverStatus;
            public byte m_resultStatus;
            public byte m_pitLaneTimerActive;
            public ushort m_pitLaneTimeInLaneInMS;
            public ushort m_pitStopTimerInMS;
            public byte m_pitStopShouldServePen;
            public float m_speedTrapFastestSpeed;
            public byte m_speedTrapFastestLap;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PacketLapData24
        {
            /// <summary>
            /// 29 + 22 × 57 + 2 = 1285 bytes.
            /// </summary>
            public PacketHeader24 m_header;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 22)]
            public LapData24[] m_lapData;
            public byte m_timeTrialPBCarIdx;
            public byte m_timeTrialRivalCarIdx;
        }

        /// <summary>
        /// Extra motion of the player's car, 237 bytes. Wheel arrays are in the order RL, RR, FL, FR
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PacketMotionExData24
        {
            /// <summary>
            /// Only the player's car: a 29-byte header, eight four-float wheel arrays (128 bytes),
            /// eleven floats, one more wheel array and five floats make 237.
            /// </summary>
            public PacketHeader24 m_header;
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
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] m_wheelVertForce;
            public float m_frontAeroHeight;
            public float m_rearAeroHeight;
            public float m_frontRollAngle;
            public float m_rearRollAngle;
            public float m_chassisYaw;
        }

        /// <summary>
        /// 60 bytes, so PacketParticipantsData24 is 29 + 1 + 22 × 60 = 1350.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ParticipantData24
        {
            public byte m_aiControlled;
            public byte m_driverId;
            public byte m_networkId;
            public byte m_teamId;
            public byte m_myTeam;
            public byte m_raceNumber;
            public byte m_nationality;
            /// <summary>
            /// Fixed 48-byte field; the reader finds where the name ends.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 48)]
            public byte[] m_name;
            public byte m_yourTelemetry;
            public byte m_showOnlineNames;
            public ushort m_techLevel;
            public byte m_platform;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PacketParticipantsData24
        {
            public PacketHeader24 m_header;
            /// <summary>
            /// Entries past m_numActiveCars still marshal.
            /// </summary>
            public byte m_numActiveCars;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 22)]
            public ParticipantData24[] m_participants;
        }

        /// <summary>
        /// Setup of one car, 50 bytes: F1 23's with the engine braking after the brake bias
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CarSetupData24
        {
            public byte m_frontWing;
            public byte m_rearWing;
            public byte m_onThrottle;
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
            /// Because this byte sits here, every field after m_brakeBias is one byte later than in
            /// a layout without it.
            /// </summary>
            public byte m_engineBraking;
            /// <summary>
            /// Tyre pressures run rear-left, rear-right, front-left, front-right, the same order as
            /// the wheel arrays.
            /// </summary>
            public float m_rearLeftTyrePressure;
            public float m_rearRightTyrePressure;
            public float m_frontLeftTyrePressure;
            public float m_frontRightTyrePressure;
            public byte m_ballast;
            public float m_fuelLoad;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PacketCarSetupData24
        {
            /// <summary>
            /// 29 + 22 × 50 + 4 = 1133 bytes.
            /// </summary>
            public PacketHeader24 m_header;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 22)]
            public CarSetupData24[] m_carSetups;
            public float m_nextFrontWingValue;
        }

        /// <summary>
        /// 58 bytes, so PacketLobbyInfoData24 is 29 + 1 + 22 × 58 = 1306.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct LobbyInfoData24
        {
            public byte m_aiControlled;
            public byte m_teamId;
            public byte m_nationality;
            public byte m_platform;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 48)]
            public byte[] m_name;
            public byte m_carNumber;
            public byte m_yourTelemetry;
            public byte m_showOnlineNames;
            public ushort m_techLevel;
            public byte m_readyStatus;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PacketLobbyInfoData24
        {
            public PacketHeader24 m_header;
            public byte m_numPlayers;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 22)]
            public LobbyInfoData24[] m_lobbyPlayers;
        }

        /// <summary>
        /// 24 bytes: two id bytes, four uint times in milliseconds and six flag bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct TimeTrialDataSet
        {
            public byte m_carIdx;
            public byte m_teamId;
            public uint m_lapTimeInMS;
            public uint m_sector1TimeInMS;
            public uint m_sector2TimeInMS;
            public uint m_sector3TimeInMS;
            public byte m_tractionControl;
            public byte m_gearboxAssist;
            public byte m_antiLockBrakes;
            public byte m_equalCarPerformance;
            public byte m_customSetup;
            public byte m_valid;
        }

        /// <summary>
        /// Time trial packet, 101 bytes: player session best, personal best, rival
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PacketTimeTrialData
        {
            /// <summary>
            /// The header plus three 24-byte sets make the 101 bytes.
            /// </summary>
            public PacketHeader24 m_header;
            public TimeTrialDataSet m_playerSessionBestDataSet;
            public TimeTrialDataSet m_personalBestDataSet;
            public TimeTrialDataSet m_rivalDataSet;
        }
    }
}
