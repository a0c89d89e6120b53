/*
 * Maps RaceRoom's "$R3E" shared-memory block onto C# structs, so that the block can be marshalled
 * into a single Shared value. The small vector, per-tire and per-sector structs are building
 * blocks nested in the larger ones. Shared lists every field in the block's order and ends with a
 * fixed array of 128 DriverData entries. Every struct is sequential with Pack = 1, so no padding
 * is added and each field's offset is the sum of the sizes before it. Names are fixed 64-byte
 * UTF-8 arrays, which a reader decodes itself.
 */
using System.Runtime.InteropServices;

namespace Assets.Race_Hub_Scripts.Services.SimData.SharedMemoryFile.R3E
{
    /// <summary>
    /// RaceRoom's shared memory "$R3E" (major version 2, minor 14), as the game's published API (r3e-api) lays it out:
    /// packed, little-endian; float is a 32-bit float, int a 32-bit integer.
    /// </summary>
    public class R3E_Shared
    {
        /// <summary>
        /// The name under which the game maps the block.
        /// </summary>
        public const string SharedMemoryName = "$R3E";
        /// <summary>
        /// Major layout version these structs follow; Shared.VersionMajor at the start of the block
        /// reports the game's version, and a different value means the offsets below no longer
        /// apply.
        /// </summary>
        public const int VersionMajor = 2;

        /// <summary>
        /// 24 bytes each, used for the player's high-precision data.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)] public struct Vec3F64 { public double X, Y, Z; }
        /// <summary>
        /// 12 bytes each, used for per-driver positions and orientations and for the player's car
        /// vectors.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)] public struct Vec3F32 { public float X, Y, Z; }
        /// <summary>
        /// Per-tire values run front-left, front-right, rear-left, rear-right, unlike the
        /// rear-first F1 wheel arrays.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)] public struct TireF64 { public double FrontLeft, FrontRight, RearLeft, RearRight; }
        [StructLayout(LayoutKind.Sequential, Pack = 1)] public struct TireF32 { public float FrontLeft, FrontRight, RearLeft, RearRight; }
        [StructLayout(LayoutKind.Sequential, Pack = 1)] public struct TireI32 { public int FrontLeft, FrontRight, RearLeft, RearRight; }
        /// <summary>
        /// Three consecutive values, also reused in Shared for triples that are not sectors.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)] public struct SectorsF32 { public float Sector1, Sector2, Sector3; }
        [StructLayout(LayoutKind.Sequential, Pack = 1)] public struct SectorsI32 { public int Sector1, Sector2, Sector3; }

        /// <summary>High precision data of the player's car</summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PlayerData
        {
            /// <summary>
            /// With Pack = 1 the double after this int starts at offset 4, not 8; any padding would
            /// shift every later field and make it misread.
            /// </summary>
            public int GameSimulationTicks;
            public double GameSimulationTime;
            /// <summary>
            /// Seven 24-byte vectors, so this line alone spans 168 bytes.
            /// </summary>
            public Vec3F64 Position, Velocity, LocalVelocity, Acceleration, LocalAcceleration, Orientation, Rotation;
            public Vec3F64 AngularAcceleration, AngularVelocity, LocalAngularVelocity, LocalGforce;
            public double SteeringForce, SteeringForcePercentage, EngineTorque, CurrentDownforce;
            public double Voltage, ErsLevel, PowerMguH, PowerMguK, TorqueMguK;
            public TireF64 SuspensionDeflection, SuspensionVelocity, Camber, RideHeight;
            public double FrontWingHeight, FrontRollAngle, RearRollAngle;
            public double ThirdSpringSuspensionDeflectionFront, ThirdSpringSuspensionVelocityFront;
            public double ThirdSpringSuspensionDeflectionRear, ThirdSpringSuspensionVelocityRear;
            /// <summary>
            /// Kept so that the Shared fields after Player stay at their offsets.
            /// </summary>
            public double Unused1;
        }

        /// <summary>Each flag: -1 no data, 0 not active, 1 active</summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Flags
        {
            /// <summary>
            /// Test for 1 rather than for non-zero, since -1 also marks missing data.
            /// </summary>
            public int Yellow, YellowCausedIt, YellowOvertake, YellowPositionsGained;
            public SectorsI32 SectorYellow;
            public float ClosestYellowDistanceIntoTrack;
            public int Blue, Black, Green, Checkered, White, BlackAndWhite;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CarDamage { public float Engine, Transmission, Aerodynamics, Suspension, Unused1, Unused2; }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PitMenuState { public int Preset, Penalty, Driverchange, Fuel, FrontTires, RearTires, FrontWing, RearWing, Suspension, ButtonTop, ButtonBottom; }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CutTrackPenalties { public int DriveThrough, StopAndGo, PitStop, TimeDeduction, SlowDown; }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Drs { public int Equipped, Available, NumActivationsLeft, Engaged; }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PushToPass { public int Available, Engaged, AmountLeft; public float EngagedTimeLeft, WaitTimeLeft; }

        /// <summary>Current temperature across the tread (left, center, right), then optimal, cold and hot; Celsius</summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct TireTempInformation { public float Left, Center, Right, OptimalTemp, ColdTemp, HotTemp; }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct TireTemps { public TireTempInformation FrontLeft, FrontRight, RearLeft, RearRight; }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct BrakeTemp { public float CurrentTemp, OptimalTemp, ColdTemp, HotTemp; }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct BrakeTemps { public BrakeTemp FrontLeft, FrontRight, RearLeft, RearRight; }

        /// <summary>Each aid: -1 N/A, 0 off, 1 (or a level) on, 5 currently active</summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct AidSettings { public int Abs, Tc, Esp, Countersteer, Cornering; }

        /// <summary>
        /// 112 bytes: the 64-byte name, ten ints and two floats.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct DriverInfo
        {
            /// <summary>
            /// Always 64 bytes whatever the name's length; the marshaller allocates a new 64-byte
            /// array on every read, and the reader has to find where the text ends.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public byte[] Name;                       // UTF-8
            public int CarNumber, ClassId, ModelId, TeamId, LiveryId, ManufacturerId, UserId, SlotId, ClassPerformanceIndex, EngineType;
            public float CarWidth, CarLength;
        }

        /// <summary>
        /// 292 bytes per entry with Pack = 1, so the 128 entries at the end of Shared take 37376
        /// bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct DriverData
        {
            public DriverInfo DriverInfo;
            public int FinishStatus, Place, PlaceClass;
            public float LapDistance;
            public Vec3F32 Position;
            public int TrackSector, CompletedLaps, CurrentLapValid;
            public float LapTimeCurrentSelf;
            public SectorsF32 SectorTimeCurrentSelf, SectorTimePreviousSelf, SectorTimeBestSelf;
            public float TimeDeltaFront, TimeDeltaBehind;
            public int PitStopStatus, InPitlane, NumPitstops;
            public CutTrackPenalties Penalties;
            public float CarSpeed;
            public int TireTypeFront, TireTypeRear, TireSubtypeFront, TireSubtypeRear;
            public float BasePenaltyWeight, AidPenaltyWeight;
            public int DrsState, PtpState, PenaltyType, PenaltyReason, EngineState;
            public Vec3F32 Orientation;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Shared
        {
            // version
            public int VersionMajor, VersionMinor, AllDriversOffset, DriverDataSize;
            // game state
            public int GamePaused, GameInMenus, GameInReplay, GameUsingVr, GameUnused1;
            /// <summary>
            /// Placed right after the game-state ints, so the 168-byte vector line and the rest of
            /// PlayerData follow at fixed offsets.
            /// </summary>
            public PlayerData Player;
            // event and session
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public byte[] TrackName;                  // UTF-8
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public byte[] LayoutName;                 // UTF-8
            public int TrackId, LayoutId;
            public float LayoutLength;                // m
            public SectorsF32 SectorStartFactors;
            /// <summary>
            /// A sector triple here holds three race-session values, not sector data.
            /// </summary>
            public SectorsI32 RaceSessionLaps, RaceSessionMinutes;
            public int EventIndex;
            public int SessionType;                   // -1 N/A, 0 practice, 1 qualify, 2 race, 3 warmup
            public int SessionIteration, SessionLengthFormat;
            public float SessionPitSpeedLimit;
            public int SessionPhase;                  // 1 garage, 2 gridwalk, 3 formation, 4 countdown, 5 green, 6 checkered
            public int StartLights, TireWearActive, FuelUseActive, NumberOfLaps;
            public float SessionTimeDuration, SessionTimeRemaining;
            public int MaxIncidentPoints;
            public float EventUnused2;
            // pit
            public int PitWindowStatus, PitWindowStart, PitWindowEnd, InPitlane, PitMenuSelection;
            public PitMenuState PitMenuState;
            public int PitState;
            public float PitTotalDuration, PitElapsedTime;
            public int PitAction, NumPitstopsPerformed;
            public float PitMinDurationTotal, PitMinDurationLeft;
            // scoring and timings (seconds, -1 = none)
            public Flags Flags;
            public int Position, PositionClass, FinishStatus, CutTrackWarnings;
            public CutTrackPenalties Penalties;
            public int NumPenalties, CompletedLaps, CurrentLapValid, TrackSector;
            public float LapDistance, LapDistanceFraction, LapTimeBestLeader, LapTimeBestLeaderClass;
            public SectorsF32 SectorTimesSessionBestLap;
            /// <summary>
            /// Example: before any timed lap this reads -1, so negative times are treated as empty
            /// rather than as a lap.
            /// </summary>
            public float LapTimeBestSelf;
            public SectorsF32 SectorTimesBestSelf;
            public float LapTimePreviousSelf;
            public SectorsF32 SectorTimesPreviousSelf;
            public float LapTimeCurrentSelf;
            public SectorsF32 SectorTimesCurrentSelf;
            public float LapTimeDeltaLeader, LapTimeDeltaLeaderClass, TimeDeltaFront, TimeDeltaBehind, TimeDeltaBestSelf;
            public SectorsF32 BestIndividualSectorTimeSelf, BestIndividualSectorTimeLeader, BestIndividualSectorTimeLeaderClass;
            public int IncidentPoints, LapValidState;
            public float ScoreUnused1, ScoreUnused2;
            // vehicle information
            public DriverInfo VehicleInfo;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public byte[] PlayerName;                 // UTF-8
            // vehicle state
            public int ControlType;
            public float CarSpeed;                    // m/s
            /// <summary>
            /// Example: an EngineRps of 700 rad/s is 700 × 60 / (2π) ≈ 6685 rpm; MaxEngineRps and
            /// UpshiftRps convert the same way.
            /// </summary>
            public float EngineRps, MaxEngineRps, UpshiftRps;   // rad/s
            /// <summary>
            /// Forward gears therefore start at 1.
            /// </summary>
            public int Gear;                          // -2 N/A, -1 reverse, 0 neutral
            public int NumGears;
            public Vec3F32 CarCgLocation, CarOrientation, LocalAcceleration;
            public float TotalMass, FuelLeft, FuelCapacity, FuelPerLap;
            public float EngineWaterTemp, EngineOilTemp, FuelPressure, EngineOilPressure, TurboPressure;
            public float Throttle, ThrottleRaw, Brake, BrakeRaw, Clutch, ClutchRaw, SteerInputRaw;
            public int SteerLockDegrees, SteerWheelRangeDegrees;
            public AidSettings AidSettings;
            public Drs Drs;
            public int PitLimiter;
            public PushToPass PushToPass;
            public float BrakeBias;                   // towards the back wheels
            public int DrsNumActivationsTotal, PtpNumActivationsTotal;
            public float BatterySoC, WaterLeft;
            public Vec3F32 VehicleUnused1;
            // tires
            public int TireType;
            public TireF32 TireRps, TireSpeed, TireGrip, TireWear;
            public TireI32 TireFlatspot;
            public TireF32 TirePressure, TireDirt;    // kPa
            /// <summary>
            /// Each TireTempInformation is 24 bytes, so the four tires take 96.
            /// </summary>
            public TireTemps TireTemp;
            public int TireTypeFront, TireTypeRear, TireSubtypeFront, TireSubtypeRear;
            /// <summary>
            /// Four 16-byte BrakeTemp entries, 64 bytes, each with its own optimal, cold and hot
            /// limits next to the current value.
            /// </summary>
            public BrakeTemps BrakeTemp;
            public TireF32 BrakePressure;
            public int TractionControlSetting, EngineMapSetting, EngineBrakeSetting;
            public float TractionControlPercent;
            public TireI32 TireOnMtrl;
            public TireF32 TireLoad;
            // damage
            public CarDamage CarDamage;
            // drivers, in place order
            public int NumCars;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
            public DriverData[] DriverData;
        }
    }
}
