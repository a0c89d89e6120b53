/*
 * Reads a racing simulator's telemetry, scoring and physics-option blocks from three named
 * memory-mapped files, or from recorded files during playback, and pushes the decoded values into
 * GlobalSimData and GlobalData. The constructor holds the whole lifetime: while SimConnect reports
 * the process running, it loops with a target period of about 10 ms. Each cycle, every SMF_ reader
 * copies and parses its block, and ProcessScoreData, ProcessTelData and ProcessPhysOptData run
 * only for blocks whose packet counter has advanced. Score processing runs before telemetry
 * processing because it sets currentPlayerIndex and clears isReset, and telemetry processing
 * depends on both. A counter that goes backwards, or a game phase that drops below 5 after the
 * start, calls Reset, which clears global state so the next score pass republishes car, track and
 * session.
 */
using Race_Hub_Scripts.Services.Helpers;
using Race_Hub_Scripts.Services.SimData;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Threading;


namespace Assets.Race_Hub_Scripts.Services.SimData.GameClasses
{
    /// <summary>
    /// Holds the per-connection state shared by the read loop and the three Process methods. One
    /// instance serves rF2 or LMU, chosen by the Sim_ID passed in, and its constructor does not
    /// return until the simulator stops or playback runs out.
    /// </summary>
    public class rF2_LMU
    {
        /// <summary>
        /// True from Reset until ProcessScoreData finds the player's car. While it is true,
        /// ProcessTelData does nothing, and the next complete score pass republishes car, class,
        /// track and session. Reset returns early when this is already true, so several triggers in
        /// a row clear global data only once.
        /// </summary>
        bool isReset = false;
        /// <summary>
        /// Set at the end of a complete ProcessScoreData pass. The loop then marks the connection
        /// Connected, raises OnSimDataUpdated and clears the flag. A cycle that leaves it false
        /// calls CheckPaused instead, which may switch the state to Paused.
        /// </summary>
        bool refreshLCD = false;
        /// <summary>
        /// Car class and track name with every '/' replaced by '_'. They are passed to
        /// CarTrackSessionChange when the car, track or session is republished after a reset.
        /// </summary>
        string saveNameCarClass;
        string saveNameTrack;
        string CarName;
        string CarClass;
        string TrackName;
        /// <summary>
        /// Holds Testday, Practice, Qualy, Warmup, Race or Unknown, derived from mSession. The
        /// exact text "Race" selects race-style positions and gaps and decides whether a DSQ is
        /// flagged as after qualifying.
        /// </summary>
        string Session;
        /// <summary>
        /// Declared but not assigned in the code below.
        /// </summary>
        bool Finished;
        /// <summary>
        /// mGamePhase from the previous score pass. A different value runs the start and restart
        /// checks in ProcessScoreData, and Reset puts it back to 0.
        /// </summary>
        float OldGamePhase;
        /// <summary>
        /// Static, so every instance shares it. It sets the length of VehArray when a
        /// ScoringInfoV01 is constructed, and SMF_rF2_Score.CastData overwrites it with the vehicle
        /// count read from the block.
        /// </summary>
        private static int maxParticipants = 104;
        /// <summary>
        /// Set when mEndET is negative. Unlimited_Laps is set when mMaxLaps exceeds 100000. A
        /// change in either sets setLength, so the race length is published again before the start.
        /// </summary>
        bool Unlimited_Time;
        bool Unlimited_Laps;
        /// <summary>
        /// Becomes true the first time mGamePhase reaches 5 or more. After that, a phase below 5 is
        /// treated as a session restart and calls Reset.
        /// </summary>
        bool started = false;
        /// <summary>
        /// Cached driver-aid and brake-bias values. Null means nothing has been published yet, so
        /// the next pass publishes the current values without firing change events. Reset sets both
        /// back to null.
        /// </summary>
        LastValues lastValues = null;
        LastBBValue lastBBValue = null;
        /// <summary>
        /// Maps each car's slot mID to its index in score.data.VehArray. It is cleared and rebuilt
        /// at the start of every ProcessScoreData, so it only holds cars present in the latest
        /// score packet.
        /// </summary>
        Dictionary<int, int> currentCarIndexDict;
        /// <summary>
        /// Index in VehArray of the car whose mID equals telemetry.data.mID. Only ProcessScoreData
        /// sets it, and ProcessTelData reads VehArray at this index for the player's class.
        /// </summary>
        int currentPlayerIndex;

        /// <summary>
        /// Each reader owns its own mapping and a parsed data object that CastData overwrites in
        /// place, so these objects always hold the last packet that parsed successfully.
        /// </summary>
        SMF_rF2_Telemetry telemetry = new SMF_rF2_Telemetry();
        SMF_rF2_Score score = new SMF_rF2_Score();
        SMF_rF2_PhysicOptions physOptions = new SMF_rF2_PhysicOptions();

        /// <summary>
        /// Recording and playback hooks. While they are null, the loop reads live shared memory and
        /// writes nothing to disk.
        /// </summary>
        RecordClass recClass = null;
        PlaybackClass playbackClass = null;

        /// <summary>
        /// Counter of the last packet processed for each block. Starting at 1 means a counter of 2
        /// or more counts as new. If the live counter is lower than the stored one, the source is
        /// treated as restarted and Reset is called, which puts these back to 1.
        /// </summary>
        ulong lastTelPacketCount = 1;
        ulong lastScorePacketCount = 1;
        ulong lastPhysPacketCount = 1;

        /// <summary>
        /// Time of the last completed score pass. CheckPaused compares the time since then with
        /// GlobalData.pauseTimeOut.
        /// </summary>
        DateTime lastReceivedDate;

        /// <summary>
        /// Defaults to rF2 and is replaced by the ID passed to the constructor. It chooses the
        /// pit-state rules, the battery branch and the name passed to CarTrackSessionChange.
        /// </summary>
        Sim_ID simID = Sim_ID.rF2;
        /// <summary>
        /// Starts true so the first score pass before the start publishes the race length. It is
        /// cleared once published and set again when a limit flag flips or Reset runs.
        /// </summary>
        bool setLength = true;

        /// <summary>
        /// Runs the entire read loop on the calling thread and returns only when
        /// SimConnect.SimRunning reports false for ProcessNames or when playback ends. For any ID
        /// other than rF2 or LMU the switch matches nothing and the constructor returns at once.
        /// </summary>
        public rF2_LMU(List<string> ProcessNames, Sim_ID ID)
        {
            switch (ID)
            {
                case Sim_ID.rF2:
                case Sim_ID.LMU:
                    {
                        simID = ID;

                        // Clears global simulator data before the first read. isReset is still
                        // false here, so the call does its work and leaves isReset true until the
                        // player's car is found.
                        Reset();
                        refreshLCD = false;
                        CarName = "";
                        TrackName = "";
     
                        // Created once and reused. ProcessScoreData clears it every pass instead
                        // of allocating a new one.
                        currentCarIndexDict = new Dictionary<int, int>();

                        lastReceivedDate = DateTime.Now;
                        // The connection shows Initializing until the first complete score pass
                        // sets Connected.
                        GlobalData.SetConnectionState(ConnectionState.Initializing);
                        DateTime lastTime = DateTime.Now;
                        // Target length of one cycle. The loop sleeps only for whatever part of
                        // this the previous cycle did not use.
                        float timeout = 10f; //milliseconds 10 = 100 times/sec   15 = 66 times/sec

                        while (SimConnect.SimRunning(ProcessNames, simID))
                        {
                            // Example: if the previous cycle took 4 ms, sleepTime is 6 and the
                            // thread sleeps 6 ms. If it took 12 ms, sleepTime is negative and the
                            // next cycle starts at once.
                            TimeSpan elapsed = DateTime.Now - lastTime;
                            double sleepTime = timeout - elapsed.TotalMilliseconds;
                            if (sleepTime > 0) { Thread.Sleep((int)sleepTime); }
                            lastTime = DateTime.Now;

                            try
                            {
                                // Stays true unless playback supplies this cycle's buffers, so
                                // live reads and playback never both feed the parsers in one
                                // cycle.
                                bool Read_from_RF2_memory = true;

                                if (playbackClass != null && playbackClass.isPlayback())
                                {
                                    Read_from_RF2_memory = false;

                                    // Returns the same three reused arrays every time, in the
                                    // order telemetry, score, physics options. A null result means
                                    // playback has stopped; the break then leaves the while loop,
                                    // so the mappings are closed and the connection goes Off.
                                    List<byte[]> byteList = playbackClass.Get_Tel_Score_Physx_Buffer();
                                    if (byteList is null)
                                    {
                                        break;
                                    }
                                    
                                    // Passing a buffer makes CastData skip its own shared-memory
                                    // read. The header, version and packet checks still apply.
                                    telemetry.CastData(byteList[0]);
                                    score.CastData(byteList[1]);
                                    physOptions.CastData(byteList[2]);
                                }

                                // Recording copies the raw blocks through RecordClass's own
                                // readers, separately from what this cycle parsed.
                                if (recClass != null && recClass.isRecording())
                                {
                                    recClass.Tel_Score_Physx_to_File();
                                }

                                if (Read_from_RF2_memory)
                                {
                                    // Each CastData opens its mapping on first use. Its return
                                    // value is ignored; success is judged by isOpen and by the
                                    // packet counters below.
                                    telemetry.CastData();
                                    score.CastData();
                                    physOptions.CastData();
                                    // If any mapping is not available yet, the connection shows
                                    // Initializing and the cycle waits 500 ms before trying again,
                                    // instead of polling every 10 ms.
                                    if (!telemetry.isOpen || !score.isOpen || !physOptions.isOpen)
                                    {
                                        GlobalData.SetConnectionState(ConnectionState.Initializing);
                                        Thread.Sleep(500);
                                        continue;
                                    }
                                }

                                // Nothing is processed until both telemetry and score have
                                // published a real packet, meaning a counter above 1. The
                                // physics-options counter is not part of this gate.
                                if (telemetry.data.header.packetCount > 1 && score.data.header.packetCount > 1)
                                {
                                    // Score runs before telemetry on purpose: ProcessScoreData
                                    // sets currentPlayerIndex and clears isReset, and
                                    // ProcessTelData uses both. A counter lower than the last one
                                    // processed means the source restarted, so all state is reset.
                                    if (score.data.header.packetCount > lastScorePacketCount)
                                    {
                                        ProcessScoreData();
                                    }
                                    else if (score.data.header.packetCount < lastScorePacketCount) { Reset(); }
                                    // Telemetry is processed only after the score check above in
                                    // the same cycle, so the player index it relies on is already
                                    // current.
                                    if (telemetry.data.header.packetCount > lastTelPacketCount)
                                    {
                                        ProcessTelData();
                                    }
                                    else if (telemetry.data.header.packetCount < lastTelPacketCount) { Reset(); }
                                    if (physOptions.data.header.packetCount > lastPhysPacketCount)
                                    {
                                        ProcessPhysOptData();
                                    }
                                    else if (physOptions.data.header.packetCount < lastPhysPacketCount) { Reset(); }
                                }

                                // Only a score pass that reaches its end sets refreshLCD. So the
                                // Connected state and the update event follow score updates, not
                                // telemetry alone.
                                if (refreshLCD)
                                {
                                    lastReceivedDate = DateTime.Now;
                                    GlobalData.SetConnectionState(ConnectionState.Connected);
                                    GlobalSimData.OnSimDataUpdated();
                                    refreshLCD = false;
                                }
                                else { CheckPaused(); }
                            }
                            catch (Exception e)
                            {
                                // Any exception from parsing or processing is logged, and the loop
                                // continues with the next cycle. If failures keep repeating,
                                // CheckPaused eventually shows Paused.
                                GlobalSimData.AddException(e);
                                CheckPaused();
                            }
                        }

                        // Reached when SimRunning reports false or playback ends: the mappings are
                        // released, recording and playback are stopped, and the connection is set
                        // to Off.
                        telemetry.Close();
                        score.Close();
                        physOptions.Close();

                        if (recClass != null)
                        {
                            recClass.Shutdown();
                        }

                        if (playbackClass != null)
                        {
                            playbackClass.StopPlayback();
                        }

                        GlobalData.SetConnectionState(ConnectionState.Off);
                        break;
                    }
            }
        }

        /// <summary>
        /// The 26-byte prefix shared by all three blocks and decoded by each Cast_Header. Its size
        /// is 4 + 4 + 4 + 1 + 1 + 8 + 4 = 26, and the 8-byte packet counter starts at byte 14.
        /// </summary>
        struct Header
        {
            public int rF2version;
            public Version plugInVersion;
            public Version backwardsCompatibleVersion;
            public byte sessionState;
            public byte realTimeState;
            public UInt64 packetCount;
            public int packetSize;
        }

        //Telemetry data
        struct TelemVect3
        {
            public double x; // metres
            public double y; // metres
            public double z; // metres
        }

        /// <summary>
        /// Per-wheel telemetry, filled in the order SMF_rF2_Telemetry.CastData reads it. The arrays
        /// are allocated here and overwritten in place on every parse.
        /// </summary>
        class TelemWheelV01
        {
            public double mSuspensionDeflection;           // meters
            public double mRideHeight;                     // meters
            public double mSuspForce;                      // pushrod load in Newtons
            public double mBrakeTemp;                      // Celsius
            public double mBrakePressure;                  // currently 0.0-1.0, depending on driver input and brake balance; will convert to true brake pressure (kPa) in future
            public double mRotation;                       // radians/sec
            public double mLateralPatchVel;                // lateral velocity at contact patch
            public double mLongitudinalPatchVel;           // longitudinal velocity at contact patch
            public double mLateralGroundVel;               // lateral velocity at contact patch relative to ground
            public double mLongitudinalGroundVel;          // longitudinal velocity at contact patch relative to ground
            public double mCamber;                         // radians (positive is left for left-side wheels, right for right-side wheels)
            public double mLateralForce;                   // Newtons
            public double mLongitudinalForce;              // Newtons
            public double mTireLoad;                       // Newtons
            public double mGripFract;                      // an approximation of what fraction of the contact patch is sliding
            public double mPressure;                       // kPa (tire pressure)
            public double mWear;                           // wear (0.0-1.0, fraction of maximum) ... this is not necessarily proportional with grip loss
            public string mTerrainName;                    // texture name at current contact patch
            public byte mSurfaceType;                      // 0=dry, 1=wet, 2=grass, 3=dirt, 4=gravel, 5=kerb, 6=special
            public bool mFlat;                             // whether tire is flat
            public bool mDetached;                         // whether wheel is detached
            public byte padding_0x21_33;
            public double mVerticalTireDeflection;         // how much is tire deflected from its (speed-sensitive) radius
            public double mWheelYLocation;                 // wheel's y location relative to vehicle y location
            public double mToe;                            // current toe angle w.r.t. the vehicle
            public double mTireCarcassTemperature;         // rough average of temperature samples from carcass (Kelvin)
            public double[] mTemperature = new double[3];  // Kelvin (subtract 273.15 to get Celsius), left/center/right (not to be confused with inside/center/outside!)
            public double[] mTireInnerLayerTemperature = new double[3]; // temperature of the innermost part of the tire carcass, just next to the rim (Kelvin; subtract 273.15 to get Celsius)
            public char[] mExpansion = new char[24];// for future use
            public TelemWheelV01() { mSurfaceType = 0; mFlat = false; mDetached = false; }
        }

        /// <summary>
        /// Decoded telemetry for the player's car. Apart from header, the fields follow the read
        /// order in CastData. header is copied in last, after a successful parse.
        /// </summary>
        class TelemInfoV01
        {
            public Header header;
            // Time
            public int mID;               // slot ID (note that it can be re-used in multiplayer after someone leaves)
            public double mDeltaTime;            // time since last update (seconds)
            public double mElapsedTime;          // game session time
            public int mLapNumber;        // current lap number
            public double mLapStartET;           // time this lap was started
            public string mVehicleName;         // current vehicle name
            public string mTrackName;           // current track name
                                                 // Position and derivatives
            public TelemVect3 mPos;             // world position in meters
            public TelemVect3 mLocalVel;        // velocity (meters/sec) in local vehicle coordinates
            public TelemVect3 mLocalAccel;      // acceleration (meters/sec^2) in local vehicle coordinates
                                                  // Orientation and derivatives
            public TelemVect3[] mOri = new TelemVect3[3]; // rows of orientation matrix
            public TelemVect3 mLocalRot;        // rotation (radians/sec) in local vehicle coordinates
            public TelemVect3 mLocalRotAccel;   // rotational acceleration (radians/sec^2) in local vehicle coordinates
                                                  // Vehicle status
            public int mGear;             // -1=reverse, 0=neutral, 1+=forward gears
            public double mEngineRPM;            // engine RPM
            public double mEngineWaterTemp;      // Celsius
            public double mEngineOilTemp;        // Celsius
            public double mClutchRPM;            // clutch RPM
                                                  // Driver input
            public double mUnfilteredThrottle;   // ranges  0.0-1.0
            public double mUnfilteredBrake;      // ranges  0.0-1.0
            public double mUnfilteredSteering;   // ranges -1.0-1.0 (left to right)
            public double mUnfilteredClutch;     // ranges  0.0-1.0
                                                  // Filtered input (various adjustments for rev or speed limiting, TC, ABS?, speed sensitive steering, clutch work for semi-automatic shifting, etc.)
            public double mFilteredThrottle;     // ranges  0.0-1.0
            public double mFilteredBrake;        // ranges  0.0-1.0
            public double mFilteredSteering;     // ranges -1.0-1.0 (left to right)
            public double mFilteredClutch;       // ranges  0.0-1.0
                                                  // Misc
            public double mSteeringShaftTorque;  // torque around steering shaft (used to be mSteeringArmForce, but that is not necessarily accurate for feedback purposes)
            public double mFront3rdDeflection;   // deflection at front 3rd spring
            public double mRear3rdDeflection;    // deflection at rear 3rd spring
                                                  // Aerodynamics
            public double mFrontWingHeight;      // front wing height
            public double mFrontRideHeight;      // front ride height
            public double mRearRideHeight;       // rear ride height
            public double mDrag;                 // drag
            public double mFrontDownforce;       // front downforce
            public double mRearDownforce;        // rear downforce
                                                  // State/damage info
            public double mFuel;                 // amount of fuel (liters)
            public double mEngineMaxRPM;         // rev limit
            public byte mScheduledStops;       // number of scheduled pitstops
            public bool mOverheating;           // whether overheating icon is shown
            public bool mDetached;              // whether any parts (besides wheels) have been detached
            public bool mHeadlights;            // whether headlights are on
            public byte[] mDentSeverity = new byte[8];        // dent severity at 8 locations around the car (0=none, 1=some, 2=more)
            public double mLastImpactET;         // time of last impact
            public double mLastImpactMagnitude;  // magnitude of last impact
            public TelemVect3 mLastImpactPos;   // location of last impact
                                                    // Expanded
            public double mEngineTorque;         // current engine torque (including additive torque) (used to be mEngineTq, but there's little reason to abbreviate it)
            public uint mCurrentSector;       // the current sector (zero-based) with the pitlane stored in the negatives (in other words, the current sector - 1)
            public byte mSpeedLimiter;         // whether speed limiter is on
            public byte mMaxGears;             // maximum forward gears
            public byte mFrontTireCompoundIndex; // index within brand
            public byte mRearTireCompoundIndex; // index within brand
            public double mFuelCapacity;         // capacity in liters
            public byte mFrontFlapActivated;    // whether front flap is activated
            public byte mRearFlapActivated;     // whether rear flap is activated
            public byte mRearFlapLegalStatus;   // 0=disallowed, 1=criteria detected but not allowed quite yet, 2=allowed
            public byte mIgnitionStarter;       // 0=off 1=ignition 2=ignition+starter
            public string mFrontTireCompoundName; // name of front tire compound
            public string mRearTireCompoundName; // name of rear tire compound
            public byte mSpeedLimiterAvailable; // whether speed limiter is available
            public byte mAntiStallActivated;    // whether (hard) anti-stall is activated
            public byte mUnused_0;
            public byte mUnused_1;
            public float mVisualSteeringWheelRange; // the *visual* steering wheel range
            public double mRearBrakeBias;         // fraction of brakes on rear
            public double mTurboBoostPressure;    // current turbo boost pressure if available
            public float[] mPhysicsToGraphicsOffset = new float[3]; // offset from static CG to graphical center
            public float mPhysicalSteeringWheelRange; // the *physical* steering wheel range
                                                      // expressed in vehicle local space
                                                        // Future use
            public double mBatteryChargeFractionPadding;      // actual moved to the bottom (17922)
            public double mBatteryChargeFraction;  // fraction of charge on battery
            public double mElectricBoostMotorTorque;          // Torque the boost motor is applying to the drivetrain (at the crank?)
            public double mElectricBoostMotorRPM;             // RPM of the electric boost motor (0 at the output of the motor if there is a reduction gear)
            public double mElectricBoostMotorTemperature;     // Temperature of the motor
            public double mElectricBoostWaterTemperature;     // Water temperature of the motor (might be ambient if there's only a heat exchanger)
            public byte mElectricBoostMotorState;         // 0: disabled, 1: propulsion, 2: regeneration (and field names in camelcase)
            public char[] mExpansion = new char[103];    // for future use
            /// <summary>
            /// All four entries start as null. CastData creates them on the first parse and reuses
            /// them after that.
            /// </summary>
            public TelemWheelV01[] mWheel = new TelemWheelV01[4]; // wheel info (front left, front right, rear left, rear right)
            public TelemInfoV01() { mOverheating = false; mDetached = false; mHeadlights = false; mSpeedLimiter = 0; mMaxGears = 0; mAntiStallActivated = 0; }

        }

        /// <summary>
        /// Decoded scoring block. VehArray's length is fixed by maxParticipants when this object is
        /// constructed. Each parse refreshes only the first mNumVehicles entries; entries beyond
        /// that keep whatever an earlier, larger field left in them.
        /// </summary>
        class ScoringInfoV01
        {
            public Header header;
            /// <summary>
            /// Read from the block. Together with VehicleScoringInfoSize it gives the byte size of
            /// the vehicle array, which CastData uses to find where the result stream starts.
            /// </summary>
            public int maxVehicleCount;
            public int VehicleScoringInfoSize;
            public String mTrackName;   // current track name
            public int mSession;        // current session (0=testday 1-4=practice 5-8=qual 9=warmup 10-13=race)
            public double mCurrentET;        // current time
            public double mEndET;            // ending time
            public int mMaxLaps;        // maximum laps
            public double mLapDist;          // distance around track
            // current participants
            public int mNumVehicles;    // current number of vehicles
            public byte mGamePhase;           // 0 = Before session has begun
                                               // 1 = Reconnaissance laps (race only)
                                               // 2 = Grid walk-through (race only)
                                               // 3 = Formation lap (race only)
                                               // 4 = Starting-light countdown has begun (race only)
                                               // 5 = Green flag
                                               // 6 = Full-course yellow / safety car deployed
                                               // 7 = Session stopped
                                               // 8 = Session over
            public byte mYellowFlagState;     // global yellow flag information
            public byte mStartLight;          // start light frame (number depends on track)
            public byte mNumRedLights;        // number of red lights in start sequence

            public bool mInRealtime;            // whether vehicles are in realtime mode
            public string mPlayerName;          // player's name (including possible multiplayer override)
            public string mPlrFileName;         // may be encoded to be a legal filename

            // weather
            public double mDarkCloud;        // cloud darkness? 0.0-1.0
            public double mRaining;          // raining severity 0.0-1.0
            public double mAmbientTemp;      // ambient temperature (Celsius)
            public double mTrackTemp;        // track temperature (Celsius)
            public TelemVect3 mWind;            // wind speed
            public double mMinPathWetness;   // minimum wetness on main path 0.0-1.0
            public double mMaxPathWetness;   // maximum wetness on main path 0.0-1.0

            public byte mGameMode; // 1=Offline, 2=Private online, 3=Official online.
            public bool mIsPasswordProtected;
            public UInt16 mServerPort;
            public UInt32 mServerPublicIP;
            public int mMaxPlayers;
            public String mServerName;
            public float mStartET;
            public double mAvgPathWetness;

            public long vptr_result_stream;
            /// <summary>
            /// resultStream is refreshed only when the buffer is long enough to reach it. Otherwise
            /// it keeps its previous text.
            /// </summary>
            public int resultStreamLength;
            public String resultStream = "";

            public sbyte[] mSectorFlag = new sbyte[3];  // whether there are any local yellows at the moment in each sector (not sent by server)
            // Extended
            public byte[] mExpansion = new byte[200];
            public long vptr_Vehicles;    // array of vehicle scoring info's
            /// <summary>
            /// Entries 0 to mNumVehicles - 1 are valid for the current packet. currentCarIndexDict
            /// maps slot IDs to these indices.
            /// </summary>
            public VehicleScoringInfoV01[] VehArray = new VehicleScoringInfoV01[maxParticipants];//always length according to buffer
        }

        /// <summary>
        /// One car's scoring entry, filled field by field in SMF_rF2_Score.CastData. mBestSector2,
        /// mLastSector2 and mCurSector2 are cumulative, so ProcessScoreData subtracts sector 1 to
        /// get the middle sector.
        /// </summary>
        class VehicleScoringInfoV01
        {
            public int mID;                 // slot ID (note that it can be re-used in multiplayer after someone leaves)
            public string mDriverName;         // driver name
            public string mVehicleName;        // vehicle name
            public short mTotalLaps;            // laps completed
            public byte mSector;              // 0=sector3, 1=sector1, 2=sector2  (don't ask why)
            public byte mFinishStatus;        // 0=none, 1=finished, 2=dnf, 3=dq
            public double mLapDist;            // current distance around track
            public double mPathLateral;        // lateral position with respect to *very approximate* "center" path
            public double mTrackEdge;          // track edge (w.r.t. "center" path) on same side of track as vehicle

            public double mBestSector1;        // best sector 1
            public double mBestSector2;        // best sector 2 (plus sector 1)
            public double mBestLapTime;        // best lap time
            public double mLastSector1;        // last sector 1
            public double mLastSector2;        // last sector 2 (plus sector 1)
                                                  // do not subtract these!  use the stint history if you need that info.
            public double mLastLapTime;        // last lap time
            public double mCurSector1;         // current sector 1 if valid
            public double mCurSector2;         // current sector 2 (plus sector 1) if valid
                                                  // no current laptime because it instantly becomes "last"
            public short mNumPitstops;          // number of pitstops made
            public short mNumPenalties;         // number of outstanding penalties
            public bool mIsPlayer;            // is this the player's vehicle

            public byte mControl;             // who's in control: -1=nobody (shouldn't get this), 0=local player, 1=local AI, 2=remote, 3=replay (shouldn't get this)
            public bool mInPits;              // between pit entrance and pit exit (not always accurate for remote vehicles)
            public byte mPlace;               // 1-based position
            public string mVehicleClass;       // vehicle class

            // Dash Indicators
            public double mTimeBehindNext;     // time behind vehicle in next higher place
            public int mLapsBehindNext;   // laps behind vehicle in next higher place
            public double mTimeBehindLeader;   // time behind leader
            public int mLapsBehindLeader; // laps behind leader
            public double mLapStartET;         // time this lap was started

            // Position and derivatives
            public TelemVect3 mPos;           // world position in meters
            public TelemVect3 mLocalVel;      // velocity (meters/sec) in local vehicle coordinates
            public TelemVect3 mLocalAccel;    // acceleration (meters/sec^2) in local vehicle coordinates

            // Orientation and derivatives
            public TelemVect3[] mOri = new TelemVect3[3];         // rows of orientation matrix (use TelemQuat conversions if desired), also converts local
            public TelemVect3 mLocalRot;      // rotation (radians/sec) in local vehicle coordinates
            public TelemVect3 mLocalRotAccel; // rotational acceleration (radians/sec^2) in local vehicle coordinates

            // Vehicle status
            public byte mHeadlights;          // status of headlights
            public byte mPitState;            // 0=none, 1=request, 2=entering, 3=stopped, 4=exiting (changed order to match new team data)
            public byte mServerScored;        // whether this vehicle is being scored by server (could be off in NPT or photo modes)
            public byte mIndividualPhase;     // game phases (described below) plus 9=after formation, 10=under yellow, 11=under blue (not used)

            public int mQualification;    // 1-based, can be -1 if invalid
            public double mTimeIntoLap;        // estimated time into lap
            public double mEstimatedLapTime;   // estimated laptime used for 'time behind' and photo mode (note: units changed!)
            public string mPitGroup;           // pit group (same as team name unless using share servers)
            public byte mFlag;                // primary flag being shown to vehicle
            public bool mUnderYellow;         // whether this particular vehicle is under yellow flag
            public byte mCountLapFlag;        // 0 = do not count lap or time, 1 = count lap but not time, 2 = count lap and time
            public bool mInGarageStall;       // appears to be within the correct garage stall
            public string mUpgradePack;        // Coded upgrade pack. Four letters representing front wing, rear wing, suspension, and engine. A=Plain, B=Default, C/D=Title defined.
                                                  // Extended
            public char[] mExpansion = new char[60];      // for future use
        }

        /// <summary>
        /// Driver-aid and assist settings. Only traction control, ABS and stability control are
        /// published, by ProcessPhysOptData.
        /// </summary>
        class PhysicsOptionsV01
        {
            public Header header;
            // GUI control state variables
            public byte mTractionControl;      // 0 (off) - 3 (high)
            public byte mAntiLockBrakes;       // 0 (off) - 2 (high)
            public byte mStabilityControl;     // 0-100%
            public byte mAutoShift;            // 0 (off), 1 (upshifts), 2 (downshifts), 3 (all)
            public byte mAutoClutch;           // 0 (off) or 1 (on)
            public byte mInvulnerable;         // 0 (off) or 1 (on)
            public byte mOppositeLock;         // 0 (off) or 1 (on)
            public byte mSteeringHelp;         // 0 (off) - 3 (high)
            public byte mBrakingHelp;          // 0 (off) - 3 (high)
            public byte mSpinRecovery;         // 0 (off) or 1 (on)
            public byte mAutoPit;              // 0 (off) or 1 (on)
            public byte mAutoLift;             // 0 (off) or 1 (on)
            public byte mAutoBlip;             // 0 (off) or 1 (on)
            public byte mFuelMult;             // fuel multiplier (0x-9x)
            public byte mTireMult;             // tire wear multiplier (0x-9x)
            public byte mMechFail;             // mechanical failure setting; 0 (off), 1 (normal), 2 (timescaled)
            public byte mAllowPitcrewPush;     // 0 (off) or 1 (on)
            public byte mRepeatShifts;         // 0 (off) to 10 (high)
            public byte mHoldClutch;           // 0 (off) or 1 (on)
            public byte mAutoReverse;          // 0 (off) or 1 (on)
            public byte mAlternateNeutral;     // 0 (off) or 1 (on)
            public byte mAIControl;            // 0 (off) or 1 (on)
            public byte mUnused1;
            public byte mUnused2;
            public float mManualShiftOverrideTime;   // time before auto-shifting resumes when recent manual shift occurred (in seconds)
            public float mAutoShiftOverrideTime;     // time before manual shifting resumes when recent auto-shift occurred (in seconds)
            public float mSpeedSensitiveSteering;    // 0.0 (off) to 1.0
            public float mSteerRatioSpeed;           // speed (m/s) under which lock gets expanded to full
        }
        /// <summary>
        /// TC, ABS and stability values last published. A change event fires only when a setting
        /// differs from these.
        /// </summary>
        class LastValues
        {
            public byte ABS;
            public byte StbltyAss;
            public byte TC;
        }
        /// <summary>
        /// Rear brake-bias fraction last seen. Used to publish the bias and to announce changes.
        /// </summary>
        class LastBBValue
        {
            public double BBias;
        }

        /// <summary>
        /// Reader for the telemetry mapping. ReadFile_2_Buffer copies a consistent snapshot,
        /// Cast_Header checks the header and version, and CastData decodes the 1914-byte read into
        /// data at fixed offsets.
        /// </summary>
        class SMF_rF2_Telemetry
        {
            /// <summary>
            /// Set by Open and cleared by Close. The main loop treats false as "mapping not
            /// available".
            /// </summary>
            public bool isOpen = false;
            private Header header;
            private long smSize;

            private MemoryMappedFile mmf = null;
            private MemoryMappedViewAccessor accessor = null;
            private MemoryMappedViewStream ViewStr = null;

            public TelemInfoV01 data = new TelemInfoV01();

            /// <summary>
            /// Byte offset of the packet counter inside the header: 4 + 4 + 4 + 1 + 1 = 14.
            /// </summary>
            private int offsetPacketCount = 14;

            private readonly String smName;
            /// <summary>
            /// The version this parser expects. Cast_Header rejects any block whose compatible
            /// range does not include it.
            /// </summary>
            private readonly Version readVersion;

            //memory buffer
            private byte[] reusableReadBuffer = new byte[1914];


            /// <summary>
            /// Fixes the mapping name and the expected version. No mapping is opened until the
            /// first read.
            /// </summary>
            public SMF_rF2_Telemetry()
            {
                readVersion = new Version(1, 0, 0, 8);
                smName = "Local\\RaceHub_SMF_rF2_Telemetry";
            }

            /// <summary>
            /// Opens an existing mapping by name and never creates one, so it fails until the
            /// producer has created the mapping. Any exception is swallowed and reported as false,
            /// and the next read tries again.
            /// </summary>
            public bool Open()
            {
                try
                {
                    mmf = MemoryMappedFile.OpenExisting(smName);

                    ViewStr = mmf.CreateViewStream();
                    smSize = ViewStr.Capacity;

                    accessor = mmf.CreateViewAccessor();
                    isOpen = true;
                }
                catch
                {
                    isOpen = false;
                }
                return isOpen;
            }

            /// <summary>
            /// Disposes the views and the mapping only when open. Calling it twice, or before Open,
            /// does nothing.
            /// </summary>
            public void Close()
            {
                if (isOpen == true)
                {
                    isOpen = false;
                    ViewStr.Dispose();
                    accessor.Dispose();
                    mmf.Dispose();
                }

            }

            /// <summary>
            /// Copies byteLength bytes from the start of the mapping into a buffer kept across
            /// calls, and returns that same array, so the next call overwrites what an earlier
            /// caller received. It returns null if the mapping cannot be opened, is shorter than
            /// byteLength, has a zero counter, or gives no stable copy in 10 attempts.
            /// </summary>
            public byte[] ReadFile_2_Buffer(int byteLength)
            {
                if (!isOpen)
                    if (!Open())
                        return null;

                if (ViewStr.Length < byteLength || byteLength <= 0 || !isOpen) //make sure.
                    return null;

                // The buffer is reallocated only when a different length is requested, so repeated
                // reads of one size allocate nothing.
                if (reusableReadBuffer == null || reusableReadBuffer.Length != byteLength)
                    reusableReadBuffer = new byte[byteLength];

                //read the buffer again until the packet counter is stable.

                int retry = 10;
                // Up to 10 attempts, each failed one followed by a 1 ms sleep, so a busy writer
                // delays a read by roughly 10 ms before null is returned.
                while (retry > 0)
                {
                    UInt64 packetID1 = accessor.ReadUInt64(offsetPacketCount);

                    if (packetID1 == 0) //no data in memory.
                    {
                        return null;
                    }

                    // An odd counter skips the copy for this attempt and waits. Otherwise the
                    // counter is read before and after the copy, and the copy is kept only if both
                    // readings match, so a write that overlapped the copy is discarded and
                    // retried.
                    if (packetID1 % 2 == 0 || packetID1 <= 1) //even,
                    {
                        ViewStr.Position = 0;
                        int siReadCount = ViewStr.Read(reusableReadBuffer, 0, byteLength); // read the file int buffer
                        UInt64 packetID2 = accessor.ReadUInt64(offsetPacketCount);

                        if (packetID1 != packetID2)
                        {
                            Thread.Sleep(1);
                            --retry;
                            continue;
                        }

                        // A short read returns null instead of a partly filled buffer.
                        if (siReadCount != byteLength)
                            return null;

                        return reusableReadBuffer;
                    }

                    Thread.Sleep(1);
                    --retry;
                }

                return null;
            }

            public bool Cast_Header(byte[] buffer)
            {
                if (buffer == null)
                    return false;

                if (buffer.Length < 26)
                    return false;

                int offset = 0;
                header.rF2version = BitConverter.ToInt32(buffer, offset);
                offset += 4;

                // Each version is built from four single bytes, taken as major, minor, build and
                // revision.
                header.plugInVersion = new Version(
                    buffer[offset], buffer[offset + 1], buffer[offset + 2], buffer[offset + 3]);
                offset += 4;

                header.backwardsCompatibleVersion = new Version(
                    buffer[offset], buffer[offset + 1], buffer[offset + 2], buffer[offset + 3]);
                offset += 4;

                header.sessionState = buffer[offset];
                ++offset;

                header.realTimeState = buffer[offset];
                ++offset;

                header.packetCount = BitConverter.ToUInt64(buffer, offset);
                offset += 8;

                header.packetSize = BitConverter.ToInt32(buffer, offset);
                offset += 4;

                if (readVersion < header.backwardsCompatibleVersion) //only care about compat. version
                    return false;

                if (readVersion > header.plugInVersion) //piv: later version than the found one. Game updates.
                    return false;

                return true;
            }

            /// <summary>
            /// Parses into data and returns true only for a new, version-compatible packet whose
            /// counter is 2 or more. Without a buffer it reads the mapping itself; with one, as in
            /// playback, it parses that buffer. Most early exits still copy the latest decoded
            /// header into data.header. A failed version check leaves data.header as it was.
            /// </summary>
            public bool CastData(byte[] buffer = null)
            {

                if (buffer == null)
                    buffer = ReadFile_2_Buffer(1914);

                if (buffer == null)
                {
                    data.header = header;
                    return false;
                }

                if (buffer.Length < 1914)
                {
                    data.header = header;
                    return false;
                }

                if (!Cast_Header(buffer))
                    return false;

                if (header.packetCount < 2)
                {
                    data.header = header;
                    return false;
                }

                // Same counter as the packet already decoded. Nothing has changed, so the body is
                // not parsed again, and the main loop sees no advance.
                if ((data.header.packetCount == header.packetCount))
                {
                    data.header = header;
                    return false;
                }

                // The body starts right after the 26-byte header. Each read advances offset by
                // that field's size, so the statements must follow the producer's layout exactly;
                // adding or removing one read shifts every field after it.
                int offset = 26;

                data.mID = BitConverter.ToInt32(buffer, offset);
                offset += 4;
                data.mDeltaTime = BitConverter.ToDouble(buffer, offset);
                offset += 8;
                data.mElapsedTime = BitConverter.ToDouble(buffer, offset);
                offset += 8;
                data.mLapNumber = BitConverter.ToInt32(buffer, offset);
                offset += 4;
                data.mLapStartET = BitConverter.ToDouble(buffer, offset);
                offset += 8;

                // Fixed-width text fields are converted by Misc.UTF8_Array_2_String, and offset
                // always advances by the full width, whatever the length of the text.
                data.mVehicleName = Misc.UTF8_Array_2_String(buffer, offset, 64);
                offset += 64;
                data.mTrackName = Misc.UTF8_Array_2_String(buffer, offset, 64);
                offset += 64;
                data.mPos.x = BitConverter.ToDouble(buffer, offset);
                offset += 8;
                data.mPos.y = BitConverter.ToDouble(buffer, offset);
                offset += 8;
                data.mPos.z = BitConverter.ToDouble(buffer, offset);
                offset += 8;
                data.mLocalVel.x = BitConverter.ToDouble(buffer, offset);
                offset += 8;
                data.mLocalVel.y = BitConverter.ToDouble(buffer, offset);
                offset += 8;
                data.mLocalVel.z = BitConverter.ToDouble(buffer, offset);
                offset += 8;
                data.mLocalAccel.x = BitConverter.ToDouble(buffer, offset);
                offset += 8;
                data.mLocalAccel.y = BitConverter.ToDouble(buffer, offset);
                offset += 8;
                data.mLocalAccel.z = BitConverter.ToDouble(buffer, offset);
                offset += 8;
                data.mOri[0].x = BitConverter.ToDouble(buffer, offset);
                offset += 8;
                data.mOri[0].y = BitConverter.ToDouble(buffer, offset);
                offset += 8;
                data.mOri[0].z = BitConverter.ToDouble(buffer, offset);
                offset += 8;
                data.mOri[1].x = BitConverter.ToDouble(buffer, offset);
                offset += 8;
                data.mOri[1].y = BitConverter.ToDouble(buffer, offset);
                offset += 8;
                data.mOri[1].z = BitConverter.ToDouble(buffer, offset);
                offset += 8;
                data.mOri[2].x = BitConverter.ToDouble(buffer, offset);
                offset += 8;
                data.mOri[2].y = BitConverter.ToDouble(buffer, offset);
                offset += 8;
                data.mOri[2].z = BitConverter.ToDouble(buffer, offset);
                offset += 8;
                data.mLocalRot.x = BitConverter.ToDouble(buffer, offset);
                offset += 8;
                data.mLocalRot.y = BitConverter.ToDouble(buffer, offset);
                offset += 8;
                data.mLocalRot.z = BitConverter.ToDouble(buffer, offset);
                offset += 8;
                data.mLocalRotAccel.x = BitConverter.ToDouble(buffer, offset);
                offset += 8;
                data.mLocalRotAccel.y = BitConverter.ToDouble(buffer, offset);
                offset += 8;
                data.mLocalRotAccel.z = BitConverter.ToDouble(buffer, offset);
                offset += 8;
                // Gear is a 4-byte integer here, while the surrounding physical values are 8-byte
                // doubles.
                data.mGear = BitConverter.ToInt32(buffer, offset);
                offset += 4;
                data.mEngineRPM = BitConverter.ToDouble(buffer, offset);
                offset += 8;
                data.mEngineWaterTemp = BitConverter.ToDouble(buffer, offset);
                offset += 8;
                data.mEngineOilTemp = BitConverter.ToDouble(buffer, offset);
                offset += 8;
                data.mClutchRPM = BitConverter.ToDouble(buffer, offset);
                offset += 8;
                data.mUnfilteredThrottle = BitConverter.ToDouble(buffer, offset);
                offset += 8;
                data.mUnfilteredBrake = BitConverter.ToDouble(buffer, offset);
                offset += 8;
                data.mUnfilteredSteering = BitConverter.ToDouble(buffer, offset);
                offset += 8;
                data.mUnfilteredClutch = BitConverter.ToDouble(buffer, offset);
                offset += 8;
                data.mFilteredThrottle = BitConverter.ToDouble(buffer, offset);
                offset += 8;
                data.mFilteredBrake = BitConverter.ToDouble(buffer, offset);
                offset += 8;
                data.mFilteredSteering = BitConverter.ToDouble(buffer, offset);
                offset += 8;
                data.mFilteredClutch = BitConverter.ToDouble(buffer, offset);
                offset += 8;
                data.mSteeringShaftTorque = BitConverter.ToDouble(buffer, offset);
                offset += 8;
                data.mFront3rdDeflection = BitConverter.ToDouble(buffer, offset);
                offset += 8;
                data.mRear3rdDeflection = BitConverter.ToDouble(buffer, offset);
                offset += 8;
                data.mFrontWingHeight = BitConverter.ToDouble(buffer, offset);
                offset += 8;
                data.mFrontRideHeight = BitConverter.ToDouble(buffer, offset);
                offset += 8;
                data.mRearRideHeight = BitConverter.ToDouble(buffer, offset);
                offset += 8;
                data.mDrag = BitConverter.ToDouble(buffer, offset);
                offset += 8;
                data.mFrontDownforce = BitConverter.ToDouble(buffer, offset);
                offset += 8;
                data.mRearDownforce = BitConverter.ToDouble(buffer, offset);
                offset += 8;
                data.mFuel = BitConverter.ToDouble(buffer, offset);
                offset += 8;
                data.mEngineMaxRPM = BitConverter.ToDouble(buffer, offset);
                offset += 8;
                // These single bytes are read one after another with no padding between them, so
                // the dent array starts 4 bytes after mEngineMaxRPM.
                data.mScheduledStops = buffer[offset];
                offset += 1;
                data.mOverheating = Convert.ToBoolean(buffer[offset]);
                offset += 1;
                data.mDetached = Convert.ToBoolean(buffer[offset]);
                offset += 1;
                data.mHeadlights = Convert.ToBoolean(buffer[offset]);
                offset += 1;
                // The eight dent bytes are copied unchanged into the preallocated array.
                Array.Copy(buffer, offset, data.mDentSeverity, 0, data.mDentSeverity.Length);
                offset += data.mDentSeverity.Length;
                data.mLastImpactET = BitConverter.ToDouble(buffer, offset);
                offset += 8;
                data.mLastImpactMagnitude = BitConverter.ToDouble(buffer, offset);
                offset += 8;
                data.mLastImpactPos.x = BitConverter.ToDouble(buffer, offset);
                offset += 8;
                data.mLastImpactPos.y = BitConverter.ToDouble(buffer, offset);
                offset += 8;
                data.mLastImpactPos.z = BitConverter.ToDouble(buffer, offset);
                offset += 8;
                data.mEngineTorque = BitConverter.ToDouble(buffer, offset);
                offset += 8;

                
                _ = buffer[offset + 0];
                _ = buffer[offset + 1];
                _ = buffer[offset + 2];
                _ = buffer[offset + 3];
                
                _ = BitConverter.ToInt32(buffer, offset);
                data.mCurrentSector = BitConverter.ToUInt32(buffer, offset);
                offset += 4;

                
                data.mSpeedLimiter = buffer[offset];
                offset += 1;
                data.mMaxGears = buffer[offset];
                offset += 1;
                data.mFrontTireCompoundIndex = buffer[offset];
                offset += 1;
                data.mRearTireCompoundIndex = buffer[offset];
                offset += 1;
                data.mFuelCapacity = BitConverter.ToDouble(buffer, offset);
                offset += 8;
                data.mFrontFlapActivated = buffer[offset];
                offset += 1;
                data.mRearFlapActivated = buffer[offset];
                offset += 1;
                data.mRearFlapLegalStatus = buffer[offset];
                offset += 1;
                data.mIgnitionStarter = buffer[offset];
                offset += 1;

                // Compound names are 18-byte fields. ProcessTelData publishes the rear one as the
                // compound.
                data.mFrontTireCompoundName = Misc.UTF8_Array_2_String(buffer, offset, 18);
                offset += 18;
                data.mRearTireCompoundName = Misc.UTF8_Array_2_String(buffer, offset, 18);
                offset += 18;

                data.mSpeedLimiterAvailable = buffer[offset];
                offset += 1;
                data.mAntiStallActivated = buffer[offset];
                offset += 1;
                data.mUnused_0 = buffer[offset];
                offset += 1;
                data.mUnused_1 = buffer[offset];
                offset += 1;
                // The two steering-wheel ranges and the graphics offset are 4-byte floats, unlike
                // most fields, so each advances offset by 4.
                data.mVisualSteeringWheelRange = BitConverter.ToSingle(buffer, offset);
                offset += 4;
                data.mRearBrakeBias = BitConverter.ToDouble(buffer, offset);
                offset += 8;
                data.mTurboBoostPressure = BitConverter.ToDouble(buffer, offset);
                offset += 8;
                data.mPhysicsToGraphicsOffset[0] = BitConverter.ToSingle(buffer, offset);
                offset += 4;
                data.mPhysicsToGraphicsOffset[1] = BitConverter.ToSingle(buffer, offset);
                offset += 4;
                data.mPhysicsToGraphicsOffset[2] = BitConverter.ToSingle(buffer, offset);
                offset += 4;
                data.mPhysicalSteeringWheelRange = BitConverter.ToSingle(buffer, offset);
                offset += 4;
                data.mBatteryChargeFractionPadding = BitConverter.ToDouble(buffer, offset);
                offset += 8;
                data.mBatteryChargeFraction = BitConverter.ToDouble(buffer, offset);
                offset += 8;
                data.mElectricBoostMotorTorque = BitConverter.ToDouble(buffer, offset);
                offset += 8;
                data.mElectricBoostMotorRPM = BitConverter.ToDouble(buffer, offset);
                offset += 8;
                data.mElectricBoostMotorTemperature = BitConverter.ToDouble(buffer, offset);
                offset += 8;
                data.mElectricBoostWaterTemperature = BitConverter.ToDouble(buffer, offset);
                offset += 8;
                data.mElectricBoostMotorState = buffer[offset];
                offset += 1;
                // mExpansion is copied at its full 103-byte length so that the first wheel block
                // starts at the right offset.
                Array.Copy(buffer, offset, data.mExpansion, 0, data.mExpansion.Length);
                offset += data.mExpansion.Length;


                //loop through the four wheels
                for (int i = 0; i < 4; ++i)
                {
                    // Wheel objects are created on the first parse and reused after that. Wheel i
                    // starts exactly where wheel i - 1 ended, including its 24-byte expansion.
                    if (data.mWheel[i] == null)
                        data.mWheel[i] = new TelemWheelV01();


                    data.mWheel[i].mSuspensionDeflection = BitConverter.ToDouble(buffer, offset);
                    offset += 8;
                    data.mWheel[i].mRideHeight = BitConverter.ToDouble(buffer, offset);
                    offset += 8;
                    data.mWheel[i].mSuspForce = BitConverter.ToDouble(buffer, offset);
                    offset += 8;
                    data.mWheel[i].mBrakeTemp = BitConverter.ToDouble(buffer, offset);
                    offset += 8;
                    data.mWheel[i].mBrakePressure = BitConverter.ToDouble(buffer, offset);
                    offset += 8;
                    data.mWheel[i].mRotation = BitConverter.ToDouble(buffer, offset);
                    offset += 8;
                    data.mWheel[i].mLateralPatchVel = BitConverter.ToDouble(buffer, offset);
                    offset += 8;
                    data.mWheel[i].mLongitudinalPatchVel = BitConverter.ToDouble(buffer, offset);
                    offset += 8;
                    data.mWheel[i].mLateralGroundVel = BitConverter.ToDouble(buffer, offset);
                    offset += 8;
                    data.mWheel[i].mLongitudinalGroundVel = BitConverter.ToDouble(buffer, offset);
                    offset += 8;
                    data.mWheel[i].mCamber = BitConverter.ToDouble(buffer, offset);
                    offset += 8;
                    data.mWheel[i].mLateralForce = BitConverter.ToDouble(buffer, offset);
                    offset += 8;
                    data.mWheel[i].mLongitudinalForce = BitConverter.ToDouble(buffer, offset);
                    offset += 8;
                    data.mWheel[i].mTireLoad = BitConverter.ToDouble(buffer, offset);
                    offset += 8;
                    data.mWheel[i].mGripFract = BitConverter.ToDouble(buffer, offset);
                    offset += 8;
                    data.mWheel[i].mPressure = BitConverter.ToDouble(buffer, offset);
                    offset += 8;
                    // The three tread temperatures come in left, center, right order, not inside
                    // and outside. ProcessTelData maps them according to the side of the car.
                    data.mWheel[i].mTemperature[0] = BitConverter.ToDouble(buffer, offset);
                    offset += 8;
                    data.mWheel[i].mTemperature[1] = BitConverter.ToDouble(buffer, offset);
                    offset += 8;
                    data.mWheel[i].mTemperature[2] = BitConverter.ToDouble(buffer, offset);
                    offset += 8;
                    data.mWheel[i].mWear = BitConverter.ToDouble(buffer, offset);
                    offset += 8;
                    data.mWheel[i].mTerrainName = Misc.UTF8_Array_2_String(buffer, offset, 16);
                    offset += 16;
                    data.mWheel[i].mSurfaceType = buffer[offset];
                    offset += 1;
                    data.mWheel[i].mFlat = Convert.ToBoolean(buffer[offset]);
                    offset += 1;
                    data.mWheel[i].mDetached = Convert.ToBoolean(buffer[offset]);
                    offset += 1;
                    data.mWheel[i].padding_0x21_33 = buffer[offset];
                    offset += 1;
                    data.mWheel[i].mVerticalTireDeflection = BitConverter.ToDouble(buffer, offset);
                    offset += 8;
                    data.mWheel[i].mWheelYLocation = BitConverter.ToDouble(buffer, offset);
                    offset += 8;
                    data.mWheel[i].mToe = BitConverter.ToDouble(buffer, offset);
                    offset += 8;
                    data.mWheel[i].mTireCarcassTemperature = BitConverter.ToDouble(buffer, offset);
                    offset += 8;
                    data.mWheel[i].mTireInnerLayerTemperature[0] = BitConverter.ToDouble(buffer, offset);
                    offset += 8;
                    data.mWheel[i].mTireInnerLayerTemperature[1] = BitConverter.ToDouble(buffer, offset);
                    offset += 8;
                    data.mWheel[i].mTireInnerLayerTemperature[2] = BitConverter.ToDouble(buffer, offset);
                    offset += 8;

                    Array.Copy(buffer, offset, data.mWheel[i].mExpansion, 0, data.mWheel[i].mExpansion.Length);
                    offset += data.mWheel[i].mExpansion.Length;
                }


                // The header is copied into data only after the whole body has parsed. So on a
                // true return, data.header.packetCount matches the fields beside it.
                data.header = header;
                return true;
            }
        }

        /// <summary>
        /// Reader for the scoring mapping. It uses the same open, snapshot and header logic as the
        /// telemetry reader. Its body is a 63370-byte read with variable contents: session fields,
        /// then mNumVehicles vehicle entries, then an optional result stream whose position is
        /// computed from sizes stored in the block itself.
        /// </summary>
        class SMF_rF2_Score
        {
            public bool isOpen = false;
            private Header header;

            private MemoryMappedFile mmf = null;
            private MemoryMappedViewAccessor accessor = null;
            private MemoryMappedViewStream ViewStr = null;

            public ScoringInfoV01 data = new ScoringInfoV01();

            private int offsetPacketCount = 14;

            private readonly String smName;
            private readonly Version readVersion;

            //memory buffer
            byte[] reusableReadBuffer = new byte[63370];


            public SMF_rF2_Score()
            {
                readVersion = new Version(1, 0, 0, 8);
                smName = "Local\\RaceHub_SMF_rF2_Score";
            }

            /// <summary>
            /// Opens the mapping lazily, like the telemetry reader, but does not record its
            /// capacity.
            /// </summary>
            public bool Open()
            {
                try
                {
                    mmf = MemoryMappedFile.OpenExisting(smName);

                    ViewStr = mmf.CreateViewStream();
                    accessor = mmf.CreateViewAccessor();

                    isOpen = true;
                }
                catch
                {
                    isOpen = false;
                }
                return isOpen;
            }

            public void Close()
            {
                if (isOpen == true)
                {
                    isOpen = false;
                    ViewStr.Dispose();
                    accessor.Dispose();
                    mmf.Dispose();
                }
            }

            /// <summary>
            /// The same stable-counter snapshot as the telemetry reader. The returned array belongs
            /// to this reader and is overwritten by its next read.
            /// </summary>
            public byte[] ReadFile_2_Buffer(int byteLength)
            {
                if (!isOpen)
                    if (!Open())
                        return null;

                if (ViewStr.Length < byteLength || byteLength <= 0 || !isOpen) //make sure.
                    return null;

                if (reusableReadBuffer == null || reusableReadBuffer.Length != byteLength)
                    reusableReadBuffer = new byte[byteLength];

                //read the buffer again until the packet counter is stable.

                int retry = 10;
                while (retry > 0)
                {
                    UInt64 packetID1 = accessor.ReadUInt64(offsetPacketCount);

                    if (packetID1 == 0) //no data in memory.
                    {
                        return null;
                    }

                    if (packetID1 % 2 == 0 || packetID1 <= 1) //even,
                    {
                        ViewStr.Position = 0;
                        int siReadCount = ViewStr.Read(reusableReadBuffer, 0, byteLength); // read the file int buffer
                        UInt64 packetID2 = accessor.ReadUInt64(offsetPacketCount);

                        if (packetID1 != packetID2)
                        {
                            Thread.Sleep(1);
                            --retry;
                            continue;
                        }

                        if (siReadCount != byteLength)
                            return null;

                        return reusableReadBuffer;
                    }

                    Thread.Sleep(1);
                    --retry;
                }

                return null;
            }

            public bool Cast_Header(byte[] buffer)
            {
                if (buffer == null)
                    return false;

                if (buffer.Length < 26)
                    return false;

                int offset = 0;
                header.rF2version = BitConverter.ToInt32(buffer, offset);
                offset += 4;

                header.plugInVersion = new Version(
                    buffer[offset], buffer[offset + 1], buffer[offset + 2], buffer[offset + 3]);
                offset += 4;

                header.backwardsCompatibleVersion = new Version(
                    buffer[offset], buffer[offset + 1], buffer[offset + 2], buffer[offset + 3]);
                offset += 4;

                header.sessionState = buffer[offset];
                ++offset;

                header.realTimeState = buffer[offset];
                ++offset;

                header.packetCount = BitConverter.ToUInt64(buffer, offset);
                offset += 8;

                header.packetSize = BitConverter.ToInt32(buffer, offset);
                offset += 4;

                if (readVersion < header.backwardsCompatibleVersion) //only care about compat. version
                    return false;

                if (readVersion > header.plugInVersion) //piv: later version than the found one. Game updates.
                    return false;

                return true;
            }

            /// <summary>
            /// Requests 63370 bytes but accepts any buffer of at least 61318, so a shorter buffer,
            /// such as one loaded from a recording with a different stored size, can still be
            /// parsed up to the vehicle list. The result stream is read only when the buffer
            /// reaches it.
            /// </summary>
            public bool CastData(byte[] buffer = null)
            {
                if (buffer == null)
                    buffer = ReadFile_2_Buffer(63370);

                // Unlike the other readers, a null buffer here leaves data.header untouched.
                if (buffer == null)
                    return false;

                if (buffer.Length < 61318)
                {
                    data.header = header;
                    return false;
                }

                if (!Cast_Header(buffer))
                    return false;

                if (header.packetCount < 2)
                {
                    data.header = header;
                    return false;
                }

                if ((data.header.packetCount == header.packetCount))
                {
                    data.header = header;
                    return false;
                }

                int offset = 26;

                data.maxVehicleCount = BitConverter.ToInt32(buffer, offset);
                offset += 4;

                data.VehicleScoringInfoSize = BitConverter.ToInt32(buffer, offset);
                offset += 4;

                // A zero or negative payload size, vehicle count or entry size rejects the packet
                // before any session field is parsed, and data.header is not updated.
                if (header.packetSize <= 0 || data.maxVehicleCount <= 0 || data.VehicleScoringInfoSize <= 0)
                {
                    return false;
                }

                // The shared static is updated to the block's vehicle count. The VehArray already
                // allocated in data keeps its original length.
                if (maxParticipants != data.maxVehicleCount && data.maxVehicleCount > 0)
                {
                    maxParticipants = data.maxVehicleCount;
                }



                // Worked example with these formulas: offset is 34 here (the 26-byte header plus
                // two ints). With packetSize 1000, maxVehicleCount 100 and VehicleScoringInfoSize
                // 500, offsett is 1034 and offsettt is 1034 + 50000 = 51034.
                int offsett = offset + header.packetSize; //VehicleScoringInfoSize starts after this offset
                int vehicleArraySize = data.VehicleScoringInfoSize * data.maxVehicleCount;
                int offsettt = offsett + vehicleArraySize; //result stream starts after this offset


                // Session fields are read in sequence from offset 34. Their order differs from the
                // ScoringInfoV01 declaration: vptr_result_stream follows mLapDist, and the sector
                // flags follow mYellowFlagState. When changing the layout, follow this read
                // sequence, not the class.
                data.mTrackName = Misc.UTF8_Array_2_String(buffer, offset, 64);
                offset += 64;
                data.mSession = BitConverter.ToInt32(buffer, offset);
                offset += 4;
                data.mCurrentET = BitConverter.ToDouble(buffer, offset);
                offset += 8;
                data.mEndET = BitConverter.ToDouble(buffer, offset);
                offset += 8;
                data.mMaxLaps = BitConverter.ToInt32(buffer, offset);
                offset += 4;
                data.mLapDist = BitConverter.ToDouble(buffer, offset);
                offset += 8;
                data.vptr_result_stream = BitConverter.ToInt64(buffer, offset);
                offset += 8;
                data.mNumVehicles = BitConverter.ToInt32(buffer, offset);
                offset += 4;
                data.mGamePhase = buffer[offset];
                offset += 1;
                data.mYellowFlagState = buffer[offset];
                offset += 1;

                // Convert.ToSByte throws OverflowException for a byte above 127. The exception
                // reaches the main loop, which logs it, and this packet's body is left partly
                // parsed.
                data.mSectorFlag[0] = Convert.ToSByte(buffer[offset]);
                offset += 1;
                data.mSectorFlag[1] = Convert.ToSByte(buffer[offset]);
                offset += 1;
                data.mSectorFlag[2] = Convert.ToSByte(buffer[offset]);
                offset += 1;

                data.mStartLight = buffer[offset];
                offset += 1;
                data.mNumRedLights = buffer[offset];
                offset += 1;
                data.mInRealtime = Convert.ToBoolean(buffer[offset]);
                offset += 1;
                data.mPlayerName = Misc.UTF8_Array_2_String(buffer, offset, 32);
                offset += 32;
                data.mPlrFileName = Misc.UTF8_Array_2_String(buffer, offset, 64);
                offset += 64;
                data.mDarkCloud = BitConverter.ToDouble(buffer, offset);
                offset += 8;
                data.mRaining = BitConverter.ToDouble(buffer, offset);
                offset += 8;
                data.mAmbientTemp = BitConverter.ToDouble(buffer, offset);
                offset += 8;
                data.mTrackTemp = BitConverter.ToDouble(buffer, offset);
                offset += 8;
                data.mWind.x = BitConverter.ToDouble(buffer, offset);
                offset += 8;
                data.mWind.y = BitConverter.ToDouble(buffer, offset);
                offset += 8;
                data.mWind.z = BitConverter.ToDouble(buffer, offset);
                offset += 8;
                data.mMinPathWetness = BitConverter.ToDouble(buffer, offset);
                offset += 8;
                data.mMaxPathWetness = BitConverter.ToDouble(buffer, offset);
                offset += 8;
                data.mGameMode = buffer[offset];
                offset += 1;


                // BitConverter.ToBoolean returns true for any nonzero byte.
                data.mIsPasswordProtected = BitConverter.ToBoolean(buffer, offset);
                offset += 1;
                data.mServerPort = BitConverter.ToUInt16(buffer, offset);
                offset += 2;
                data.mServerPublicIP = BitConverter.ToUInt32(buffer, offset);
                offset += 4;
                data.mMaxPlayers = BitConverter.ToInt32(buffer, offset);
                offset += 4;
                data.mServerName = Misc.UTF8_Array_2_String(buffer, offset, 32);
                offset += 32;
                data.mStartET = BitConverter.ToSingle(buffer, offset);
                offset += 4;
                data.mAvgPathWetness = BitConverter.ToDouble(buffer, offset);
                offset += 8;
                Array.Copy(buffer, offset, data.mExpansion, 0, data.mExpansion.Length);
                offset += data.mExpansion.Length;

                // vptr_Vehicles is the last session field, and the first vehicle entry starts
                // right after it. The vehicle loop continues from this running offset, not from
                // offsett.
                data.vptr_Vehicles = BitConverter.ToInt64(buffer, offset);
                offset += 8;

                // Only mNumVehicles entries are parsed. Each advances offset by the sum of its own
                // reads, which must equal the producer's entry size for the next entry to line up.
                for (int i = 0; i < data.mNumVehicles; ++i)
                {
                    // Entries are created the first time a slot is filled and reused after that,
                    // so their fields persist between packets until they are overwritten.
                    if (data.VehArray[i] == null)
                        data.VehArray[i] = new VehicleScoringInfoV01();



                    data.VehArray[i].mID = BitConverter.ToInt32(buffer, offset);
                    offset += 4;
                    data.VehArray[i].mDriverName = Misc.UTF8_Array_2_String(buffer, offset, 32);
                    offset += 32;
                    data.VehArray[i].mVehicleName = Misc.UTF8_Array_2_String(buffer, offset, 64);
                    offset += 64;
                    // Lap, pitstop and penalty counts are 2-byte integers in this layout.
                    data.VehArray[i].mTotalLaps = BitConverter.ToInt16(buffer, offset);
                    offset += 2;
                    data.VehArray[i].mSector = buffer[offset];
                    offset += 1;
                    data.VehArray[i].mFinishStatus = buffer[offset];
                    offset += 1;
                    data.VehArray[i].mLapDist = BitConverter.ToDouble(buffer, offset);
                    offset += 8;
                    data.VehArray[i].mPathLateral = BitConverter.ToDouble(buffer, offset);
                    offset += 8;
                    data.VehArray[i].mTrackEdge = BitConverter.ToDouble(buffer, offset);
                    offset += 8;
                    data.VehArray[i].mBestSector1 = BitConverter.ToDouble(buffer, offset);
                    offset += 8;

                    data.VehArray[i].mBestSector2 = BitConverter.ToDouble(buffer, offset);
                    offset += 8;
                    data.VehArray[i].mBestLapTime = BitConverter.ToDouble(buffer, offset);
                    offset += 8;
                    data.VehArray[i].mLastSector1 = BitConverter.ToDouble(buffer, offset);
                    offset += 8;
                    data.VehArray[i].mLastSector2 = BitConverter.ToDouble(buffer, offset);
                    offset += 8;
                    data.VehArray[i].mLastLapTime = BitConverter.ToDouble(buffer, offset);
                    offset += 8;
                    data.VehArray[i].mCurSector1 = BitConverter.ToDouble(buffer, offset);
                    offset += 8;
                    data.VehArray[i].mCurSector2 = BitConverter.ToDouble(buffer, offset);
                    offset += 8;
                    data.VehArray[i].mNumPitstops = BitConverter.ToInt16(buffer, offset);
                    offset += 2;
                    data.VehArray[i].mNumPenalties = BitConverter.ToInt16(buffer, offset);
                    offset += 2;
                    data.VehArray[i].mIsPlayer = Convert.ToBoolean(buffer[offset]);
                    offset += 1;
                    data.VehArray[i].mControl = buffer[offset];
                    offset += 1;
                    data.VehArray[i].mInPits = Convert.ToBoolean(buffer[offset]);
                    offset += 1;
                    data.VehArray[i].mPlace = buffer[offset];
                    offset += 1;
                    data.VehArray[i].mVehicleClass = Misc.UTF8_Array_2_String(buffer, offset, 32);
                    offset += 32;
                    data.VehArray[i].mTimeBehindNext = BitConverter.ToDouble(buffer, offset);
                    offset += 8;
                    data.VehArray[i].mLapsBehindNext = BitConverter.ToInt32(buffer, offset);
                    offset += 4;
                    data.VehArray[i].mTimeBehindLeader = BitConverter.ToDouble(buffer, offset);
                    offset += 8;
                    data.VehArray[i].mLapsBehindLeader = BitConverter.ToInt32(buffer, offset);
                    offset += 4;
                    data.VehArray[i].mLapStartET = BitConverter.ToDouble(buffer, offset);
                    offset += 8;
                    data.VehArray[i].mPos.x = BitConverter.ToDouble(buffer, offset);
                    offset += 8;
                    data.VehArray[i].mPos.y = BitConverter.ToDouble(buffer, offset);
                    offset += 8;
                    data.VehArray[i].mPos.z = BitConverter.ToDouble(buffer, offset);
                    offset += 8;
                    data.VehArray[i].mLocalVel.x = BitConverter.ToDouble(buffer, offset);
                    offset += 8;
                    data.VehArray[i].mLocalVel.y = BitConverter.ToDouble(buffer, offset);
                    offset += 8;
                    data.VehArray[i].mLocalVel.z = BitConverter.ToDouble(buffer, offset);
                    offset += 8;
                    data.VehArray[i].mLocalAccel.x = BitConverter.ToDouble(buffer, offset);
                    offset += 8;
                    data.VehArray[i].mLocalAccel.y = BitConverter.ToDouble(buffer, offset);
                    offset += 8;
                    data.VehArray[i].mLocalAccel.z = BitConverter.ToDouble(buffer, offset);
                    offset += 8;
                    data.VehArray[i].mOri[0].x = BitConverter.ToDouble(buffer, offset);
                    offset += 8;
                    data.VehArray[i].mOri[0].y = BitConverter.ToDouble(buffer, offset);
                    offset += 8;
                    data.VehArray[i].mOri[0].z = BitConverter.ToDouble(buffer, offset);
                    offset += 8;
                    data.VehArray[i].mOri[1].x = BitConverter.ToDouble(buffer, offset);
                    offset += 8;
                    data.VehArray[i].mOri[1].y = BitConverter.ToDouble(buffer, offset);
                    offset += 8;
                    data.VehArray[i].mOri[1].z = BitConverter.ToDouble(buffer, offset);
                    offset += 8;
                    data.VehArray[i].mOri[2].x = BitConverter.ToDouble(buffer, offset);
                    offset += 8;
                    data.VehArray[i].mOri[2].y = BitConverter.ToDouble(buffer, offset);
                    offset += 8;
                    data.VehArray[i].mOri[2].z = BitConverter.ToDouble(buffer, offset);
                    offset += 8;
                    data.VehArray[i].mLocalRot.x = BitConverter.ToDouble(buffer, offset);
                    offset += 8;
                    data.VehArray[i].mLocalRot.y = BitConverter.ToDouble(buffer, offset);
                    offset += 8;
                    data.VehArray[i].mLocalRot.z = BitConverter.ToDouble(buffer, offset);
                    offset += 8;
                    data.VehArray[i].mLocalRotAccel.x = BitConverter.ToDouble(buffer, offset);
                    offset += 8;
                    data.VehArray[i].mLocalRotAccel.y = BitConverter.ToDouble(buffer, offset);
                    offset += 8;
                    data.VehArray[i].mLocalRotAccel.z = BitConverter.ToDouble(buffer, offset);
                    offset += 8;
                    data.VehArray[i].mHeadlights = buffer[offset];
                    offset += 1;
                    data.VehArray[i].mPitState = buffer[offset];
                    offset += 1;
                    data.VehArray[i].mServerScored = buffer[offset];
                    offset += 1;
                    data.VehArray[i].mIndividualPhase = buffer[offset];
                    offset += 1;
                    data.VehArray[i].mQualification = BitConverter.ToInt32(buffer, offset);
                    offset += 4;
                    data.VehArray[i].mTimeIntoLap = BitConverter.ToDouble(buffer, offset);
                    offset += 8;
                    data.VehArray[i].mEstimatedLapTime = BitConverter.ToDouble(buffer, offset);
                    offset += 8;
                    data.VehArray[i].mPitGroup = Misc.UTF8_Array_2_String(buffer, offset, 24);
                    offset += 24;
                    data.VehArray[i].mFlag = buffer[offset];
                    offset += 1;

                    data.VehArray[i].mUnderYellow = Convert.ToBoolean(buffer[offset]);
                    offset += 1;
                    data.VehArray[i].mCountLapFlag = buffer[offset];
                    offset += 1;
                    data.VehArray[i].mInGarageStall = Convert.ToBoolean(buffer[offset]);
                    offset += 1;
                    data.VehArray[i].mUpgradePack = Misc.UTF8_Array_2_String(buffer, offset, 16);
                    offset += 16;
                    // The 60-byte expansion is copied so that the next vehicle entry starts at the
                    // right offset.
                    Array.Copy(buffer, offset, data.VehArray[i].mExpansion, 0, data.VehArray[i].mExpansion.Length);
                    offset += data.VehArray[i].mExpansion.Length;
                }

                // If the buffer is too short for the result stream at offsettt, the method still
                // returns true and resultStream keeps its previous value. Example: with offsettt
                // 51034, the buffer must be at least 51034 + 2048 + 4 = 53086 bytes.
                if (buffer.Length < (offsettt + 2048 + 4))
                {
                    data.header = header;
                    return true;
                }



                offset = offsettt;

                // The stream's own length prefix decides how many bytes are converted. Zero or a
                // negative length gives an empty string.
                data.resultStreamLength = BitConverter.ToInt32(buffer, offset);
                offset += 4;
                if (data.resultStreamLength > 0)
                {
                    data.resultStream = Misc.UTF8_Array_2_String(buffer, offset, data.resultStreamLength);
                }
                else { data.resultStream = ""; }

                data.header = header;
                return true;
            }



        }

        /// <summary>
        /// Reader for the physics-options mapping. The whole block is one 66-byte read: the 26-byte
        /// header, 24 single-byte settings and four 4-byte floats, which is 26 + 24 + 16 = 66.
        /// </summary>
        class SMF_rF2_PhysicOptions
        {
            public bool isOpen = false;
            private Header header;

            private long smSize;

            private MemoryMappedFile mmf = null;
            private MemoryMappedViewAccessor accessor = null;
            private MemoryMappedViewStream ViewStr = null;

            public PhysicsOptionsV01 data = new PhysicsOptionsV01();

            private int offsetPacketCount = 14;

            private readonly String smName;
            private readonly Version readVersion;

            //memory buffer
            byte[] reusableReadBuffer = new byte[66];


            public SMF_rF2_PhysicOptions()
            {
                readVersion = new Version(1, 0, 0, 8);
                smName = "Local\\RaceHub_SMF_rF2_PhysicOptions";
            }

            public bool Open()
            {
                try
                {
                    mmf = MemoryMappedFile.OpenExisting(smName);

                    ViewStr = mmf.CreateViewStream();
                    smSize = ViewStr.Capacity;

                    accessor = mmf.CreateViewAccessor();
                    isOpen = true;
                }
                catch
                {
                    isOpen = false;
                }
                return isOpen;
            }

            public void Close()
            {
                if (isOpen == true)
                {
                    isOpen = false;
                    ViewStr.Dispose();
                    accessor.Dispose();
                    mmf.Dispose();
                }
            }

            /// <summary>
            /// The same stable-counter snapshot as the other two readers, with this reader's own
            /// reusable buffer.
            /// </summary>
            public byte[] ReadFile_2_Buffer(int byteLength)
            {
                if (!isOpen)
                    if (!Open())
                        return null;

                if (ViewStr.Length < byteLength || byteLength <= 0 || !isOpen) //make sure.
                    return null;

                if (reusableReadBuffer == null || reusableReadBuffer.Length != byteLength)
                    reusableReadBuffer = new byte[byteLength];

                //read the buffer again until the packet counter is stable.

                int retry = 10;
                while (retry > 0)
                {
                    UInt64 packetID1 = accessor.ReadUInt64(offsetPacketCount);

                    if (packetID1 == 0) //no data in memory.
                    {
                        return null;
                    }

                    if (packetID1 % 2 == 0 || packetID1 <= 1) //even,
                    {
                        ViewStr.Position = 0;
                        int siReadCount = ViewStr.Read(reusableReadBuffer, 0, byteLength); // read the file int buffer
                        UInt64 packetID2 = accessor.ReadUInt64(offsetPacketCount);

                        if (packetID1 != packetID2)
                        {
                            Thread.Sleep(1);
                            --retry;
                            continue;
                        }

                        if (siReadCount != byteLength)
                            return null;

                        return reusableReadBuffer;
                    }

                    Thread.Sleep(1);
                    --retry;
                }

                return null;
            }

            public bool Cast_Header(byte[] buffer)
            {
                if (buffer == null)
                    return false;

                if (buffer.Length < 26)
                    return false;

                int offset = 0;
                header.rF2version = BitConverter.ToInt32(buffer, offset);
                offset += 4;

                header.plugInVersion = new Version(
                    buffer[offset], buffer[offset + 1], buffer[offset + 2], buffer[offset + 3]);
                offset += 4;

                header.backwardsCompatibleVersion = new Version(
                    buffer[offset], buffer[offset + 1], buffer[offset + 2], buffer[offset + 3]);
                offset += 4;

                header.sessionState = buffer[offset];
                ++offset;

                header.realTimeState = buffer[offset];
                ++offset;

                header.packetCount = BitConverter.ToUInt64(buffer, offset);
                offset += 8;

                header.packetSize = BitConverter.ToInt32(buffer, offset);
                offset += 4;

                if (readVersion < header.backwardsCompatibleVersion) //only care about compat. version
                    return false;

                if (readVersion > header.plugInVersion) //piv: later version than the found one. Game updates.
                    return false;

                return true;
            }

            /// <summary>
            /// Same acceptance rules as the other readers. Because the minimum length equals the
            /// whole read, every field is present on a true return.
            /// </summary>
            public bool CastData(byte[] buffer = null)
            {
                if (buffer == null)
                    buffer = ReadFile_2_Buffer(66);

                if (buffer == null)
                    return false;

                if (buffer.Length < 66)
                {
                    data.header = header;
                    return false;
                }

                if (!Cast_Header(buffer))
                    return false;

                if (header.packetCount < 2)
                {
                    data.header = header;
                    return false;
                }

                if ((data.header.packetCount == header.packetCount))
                {
                    data.header = header;
                    return false;
                }

                // Single-byte settings occupy offsets 26 to 49, and the four floats occupy 50 to
                // 65.
                int offset = 26;

                data.mTractionControl = buffer[offset];
                offset += 1;
                data.mAntiLockBrakes = buffer[offset];
                offset += 1;
                data.mStabilityControl = buffer[offset];
                offset += 1;
                data.mAutoShift = buffer[offset];
                offset += 1;
                data.mAutoClutch = buffer[offset];
                offset += 1;
                data.mInvulnerable = buffer[offset];
                offset += 1;
                data.mOppositeLock = buffer[offset];
                offset += 1;
                data.mSteeringHelp = buffer[offset];
                offset += 1;
                data.mBrakingHelp = buffer[offset];
                offset += 1;
                data.mSpinRecovery = buffer[offset];
                offset += 1;
                data.mAutoPit = buffer[offset];
                offset += 1;
                data.mAutoLift = buffer[offset];
                offset += 1;
                data.mAutoBlip = buffer[offset];
                offset += 1;
                data.mFuelMult = buffer[offset];
                offset += 1;
                data.mTireMult = buffer[offset];
                offset += 1;
                data.mMechFail = buffer[offset];
                offset += 1;
                data.mAllowPitcrewPush = buffer[offset];
                offset += 1;
                data.mRepeatShifts = buffer[offset];
                offset += 1;
                data.mHoldClutch = buffer[offset];
                offset += 1;
                data.mAutoReverse = buffer[offset];
                offset += 1;
                data.mAlternateNeutral = buffer[offset];
                offset += 1;
                data.mAIControl = buffer[offset];
                offset += 1;
                data.mUnused1 = buffer[offset];
                offset += 1;
                data.mUnused2 = buffer[offset];
                offset += 1;

                data.mManualShiftOverrideTime = BitConverter.ToSingle(buffer, offset);
                offset += 4;
                data.mAutoShiftOverrideTime = BitConverter.ToSingle(buffer, offset);
                offset += 4;
                data.mSpeedSensitiveSteering = BitConverter.ToSingle(buffer, offset);
                offset += 4;
                data.mSteerRatioSpeed = BitConverter.ToSingle(buffer, offset);
                offset += 4;


                data.header = header;
                return true;
            }



        }

        /// <summary>
        /// Writes the three raw blocks to a new folder whenever their counters change. sync.bin
        /// starts with the three block sizes (12 bytes). It then gains one 32-byte record per cycle
        /// that wrote anything: the cycle number followed by the zero-based index of the latest
        /// telemetry, score and physics record. PlaybackClass reads exactly this layout.
        /// </summary>
        class RecordClass
        {
            bool Recording = false;

            /// <summary>
            /// Recording root. The constructor replaces it with a folder per simulator ID.
            /// </summary>
            string RecordMainFolder = @"D:\SMM Recording\rF2\"; //default
            string RecordFolder;
            string recFileSync;
            string recFileTelem;
            string recFileScore;
            string recFilePhysOpt;

            /// <summary>
            /// Set by any block write in a cycle. It causes one sync record at the end of that
            /// cycle, then is cleared.
            /// </summary>
            bool writeSyncfile = false;

            /// <summary>
            /// writeCount numbers the sync records. The three per-stream counts start at -1, so the
            /// first block written to a stream gets index 0, and a stream with nothing written yet
            /// shows -1 in the sync file.
            /// </summary>
            long writeCount = 0;
            long telPacketwriteCount = -1;
            long scorePacketwriteCount = -1;
            long physPacketwriteCount = -1;

            /// <summary>
            /// Must match the lengths the readers' CastData methods request. They are stored in
            /// sync.bin so that playback allocates buffers of the same sizes.
            /// </summary>
            int telSize = 1914;
            int scoreSize = 63370;
            int physOptSize = 66;

            /// <summary>
            /// Counter of the last block written for each stream, taken from byte 14 of the raw
            /// buffer. They are 0 after StartRecording, so the first nonzero counter is always
            /// written.
            /// </summary>
            ulong lastTelPacketCount = 0;
            ulong lastScorePacketCount = 0;
            ulong lastPhysPacketCount = 0;

            /// <summary>
            /// Separate readers with their own mappings and buffers, so recording never changes the
            /// main loop's parsed data.
            /// </summary>
            SMF_rF2_Telemetry telemetry = new SMF_rF2_Telemetry();
            SMF_rF2_Score score = new SMF_rF2_Score();
            SMF_rF2_PhysicOptions physOptions = new SMF_rF2_PhysicOptions();

            public RecordClass(Sim_ID id)
            {
                // The recording root is a subfolder named after the simulator ID.
                RecordMainFolder = @"F:\SMM Recording\" + id.ToString() + @"\";
            }

            public bool isRecording() { return Recording; }

            public void StopRecording()
            {
                Recording = false;
            }

            /// <summary>
            /// Stops recording and releases this class's three mappings. The main loop calls it
            /// after the loop exits.
            /// </summary>
            public void Shutdown()
            {
                if (Recording)
                {
                    StopRecording();
                }

                telemetry.Close();
                score.Close();
                physOptions.Close();
            }

            /// <summary>
            /// Creates a new folder named from the current local time, overwrites sync.bin with the
            /// three sizes and resets all counters. Tel_Score_Physx_to_File writes nothing until
            /// this has run.
            /// </summary>
            public void StartRecording()
            {
                RecordFolder = RecordMainFolder + DateTime.Now.ToString("yyyy-MM-dd_[HH-mm-ss]") + @"\";
                if (!Directory.Exists(RecordFolder))
                { Directory.CreateDirectory(RecordFolder); }

                recFileSync = RecordFolder + @"sync.bin";
                recFileTelem = RecordFolder + @"telemetry.bin";
                recFileScore = RecordFolder + @"score.bin";
                recFilePhysOpt = RecordFolder + @"physoption.bin";

                //save array sizes for playback.
                using (FileStream fs = File.Open(recFileSync, FileMode.Create))
                {
                    using (BinaryWriter sync = new BinaryWriter(fs))
                    {
                        sync.Write(telSize);//4byte
                        sync.Write(scoreSize);//4byte
                        sync.Write(physOptSize);//4byte
                    }
                }


                writeCount = 0;
                telPacketwriteCount = -1;
                scorePacketwriteCount = -1;
                physPacketwriteCount = -1;
                lastTelPacketCount = 0;
                lastScorePacketCount = 0;
                lastPhysPacketCount = 0;
                Recording = true;
            }
            /// <summary>
            /// Called once per main-loop cycle. A block is appended only when the read succeeded at
            /// full size and its counter differs from the last one written, so repeated reads of
            /// the same packet are not stored twice.
            /// </summary>
            public void Tel_Score_Physx_to_File()
            {
                if (!Recording)
                {
                    return;
                }

                byte[] telBuffer = telemetry.ReadFile_2_Buffer(telSize);
                byte[] scoreBuffer = score.ReadFile_2_Buffer(scoreSize);
                byte[] physOptBuffer = physOptions.ReadFile_2_Buffer(physOptSize);

                if (telBuffer != null && telBuffer.Length == telSize)
                {
                    // Counter taken from the header's fixed offset 14 of the raw bytes, without
                    // parsing the block.
                    UInt64 telPacket = BitConverter.ToUInt64(telBuffer, 14);

                    if ((telPacket != lastTelPacketCount))
                    {
                        // The file is opened in append mode and closed again on every write, so it
                        // is complete on disk after each call.
                        using (FileStream fs = File.Open(recFileTelem, FileMode.Append))
                        {
                            using (BinaryWriter test = new BinaryWriter(fs))
                            {
                                test.Write(telBuffer);

                                lastTelPacketCount = telPacket;
                                telPacketwriteCount += 1;

                                writeSyncfile = true;
                            }
                        }
                    }
                }

                if (scoreBuffer != null && scoreBuffer.Length == scoreSize)
                {
                    UInt64 scorePacket = BitConverter.ToUInt64(scoreBuffer, 14);

                    if ((scorePacket != lastScorePacketCount))
                    {
                        using (FileStream fs = File.Open(recFileScore, FileMode.Append))
                        {
                            using (BinaryWriter test = new BinaryWriter(fs))
                            {
                                test.Write(scoreBuffer);

                                lastScorePacketCount = scorePacket;
                                scorePacketwriteCount += 1;

                                writeSyncfile = true;
                            }
                        }
                    }
                }

                if (physOptBuffer != null && physOptBuffer.Length == physOptSize)
                {
                    UInt64 physPacket = BitConverter.ToUInt64(physOptBuffer, 14);

                    if ((physPacket != lastPhysPacketCount))
                    {
                        using (FileStream fs = File.Open(recFilePhysOpt, FileMode.Append))
                        {
                            using (BinaryWriter test = new BinaryWriter(fs))
                            {
                                test.Write(physOptBuffer);

                                lastPhysPacketCount = physPacket;
                                physPacketwriteCount += 1;

                                writeSyncfile = true;
                            }
                        }
                    }
                }

                // Example: a first cycle that writes all three blocks adds (0, 0, 0, 0). If the
                // next cycle writes only telemetry, it adds (1, 1, 0, 0). Cycles that wrote
                // nothing add no record, so playback steps only through cycles that changed
                // something.
                if (writeSyncfile)
                {
                    //save packet indices for playback.
                    using (FileStream fs = File.Open(recFileSync, FileMode.Append))
                    {
                        using (BinaryWriter sync = new BinaryWriter(fs))
                        {
                            sync.Write(writeCount);//8byte
                            sync.Write(telPacketwriteCount);//8byte
                            sync.Write(scorePacketwriteCount);//8byte
                            sync.Write(physPacketwriteCount);//8byte

                            writeCount += 1;
                            writeSyncfile = false;
                        }
                    }
                }
            }
        }



        /// <summary>
        /// Replays a folder written by RecordClass. Each call reads one sync record, loads only the
        /// blocks whose recorded index changed into three reused arrays, and hands the arrays to
        /// the main loop in the order telemetry, score, physics.
        /// </summary>
        class PlaybackClass
        {
            bool Playback = false;

            string playbackFileSync;
            string playbackFileTelem;
            string playbackFileScore;
            string playbackFilePhysOpt;

            int telSize;
            int scoreSize;
            int physOptSize;

            /// <summary>
            /// Reused on every call. The main loop casts directly from these arrays, so their
            /// contents last until the next call.
            /// </summary>
            List<byte[]> byteArrayList;

            /// <summary>
            /// Index of the next sync record to read. StopPlayback puts it back to 0.
            /// </summary>
            long PlaybackCount = 0;

            long currentTelPacketCount;
            long currentScorePacketCount;
            long currentPhysPacketCount;

            /// <summary>
            /// Index last loaded for each stream. They are -1 after StartPlayback, so the first
            /// record loads all three blocks.
            /// </summary>
            long lastTelPacketCount;
            long lastScorePacketCount;
            long lastPhysPacketCount;

            public bool isPlayback() { return Playback; }
            public void StopPlayback()
            {
                Playback = false;
                PlaybackCount = 0;
            }
            public void Shutdown()
            {
                if (Playback)
                {
                    StopPlayback();
                }
            }

            /// <summary>
            /// Does nothing if the folder or any of the four files is missing. Otherwise it reads
            /// the three sizes from the first 12 bytes of sync.bin and allocates buffers of those
            /// sizes before enabling playback.
            /// </summary>
            public void StartPlayback(string playBackFolderFullPath)
            {
                playBackFolderFullPath = Misc.AddDirSlash(playBackFolderFullPath);

                if (!Directory.Exists(playBackFolderFullPath))
                { return; }

                playbackFileSync = playBackFolderFullPath + @"sync.bin";
                playbackFileTelem = playBackFolderFullPath + @"telemetry.bin";
                playbackFileScore = playBackFolderFullPath + @"score.bin";
                playbackFilePhysOpt = playBackFolderFullPath + @"physoption.bin";

                if(!File.Exists(playbackFileSync) || !File.Exists(playbackFileTelem) || !File.Exists(playbackFileScore) || !File.Exists(playbackFilePhysOpt))
                {
                    return;
                }

                //read array sizes for playback.
                using (FileStream fs = File.Open(playbackFileSync, FileMode.Open))
                {
                    using (BinaryReader sync = new BinaryReader(fs))
                    {
                        telSize = sync.ReadInt32();//4byte
                        scoreSize = sync.ReadInt32();//4byte
                        physOptSize = sync.ReadInt32();//4byte
                    }
                }

                PlaybackCount = 0;

                lastTelPacketCount = -1;
                lastScorePacketCount = -1;
                lastPhysPacketCount = -1;

                byteArrayList = new List<byte[]>();
                byteArrayList.Add(new byte[telSize]);
                byteArrayList.Add(new byte[scoreSize]);
                byteArrayList.Add(new byte[physOptSize]);

                Playback = true;
            }

            /// <summary>
            /// Reads sync record PlaybackCount. If fewer than 32 bytes remain, playback stops and
            /// null is returned, which ends the main loop. Example: PlaybackCount 5 reads from byte
            /// 12 + 5 * 32 = 172.
            /// </summary>
            public List<byte[]> Get_Tel_Score_Physx_Buffer()
            {
                if (!Playback)
                {
                    return null;
                }

                using (FileStream fs = File.Open(playbackFileSync, FileMode.Open))
                {
                    using (BinaryReader sync = new BinaryReader(fs))
                    {
                        long playBackPos = 12 + (PlaybackCount * 32); // (sync(3) * 4) + (PlaybackCount(which packet?) * (bytes per packet) (4*8);

                        if(fs.Length < (playBackPos+32))
                        {
                            StopPlayback();
                            return null;
                        }

                        fs.Position = playBackPos;

                        // The counter advances only when the record's own number matches it, so a
                        // record that does not match is read again on the next call.
                        if (sync.ReadInt64() == PlaybackCount)
                        {
                            PlaybackCount += 1;

                        }

                        currentTelPacketCount = sync.ReadInt64();
                        currentScorePacketCount = sync.ReadInt64();
                        currentPhysPacketCount = sync.ReadInt64();
                    }
                }

                // A block's position is its index times the block size. Example: telemetry index 3
                // with size 1914 starts at byte 5742. A block is re-read only when its index
                // differs from the last one loaded.
                if (currentTelPacketCount != lastTelPacketCount)
                {
                    using (FileStream telemetry = File.Open(playbackFileTelem, FileMode.Open))
                    {
                        using (BinaryReader tel = new BinaryReader(telemetry))
                        {
                            long telNeedPos = currentTelPacketCount * telSize;

                            if (telemetry.Length >= (telNeedPos + telSize)) //do not jump too far ahead;
                            {
                                telemetry.Position = telNeedPos;
                            }

                            telemetry.Position = telNeedPos;
                            int siReadCount = telemetry.Read(byteArrayList[0], 0, byteArrayList[0].Length);

                            lastTelPacketCount = currentTelPacketCount;
                        }
                    }
                }

                if (currentScorePacketCount != lastScorePacketCount)
                {
                    using (FileStream score = File.Open(playbackFileScore, FileMode.Open))
                    {
                        using (BinaryReader sco = new BinaryReader(score))
                        {
                            long scoreNeedPos = currentScorePacketCount * scoreSize;

                            if (score.Length >= (scoreNeedPos + scoreSize)) //do not jump too far ahead;
                            {
                                score.Position = scoreNeedPos;
                            }

                            score.Position = scoreNeedPos;
                            int siReadCount = score.Read(byteArrayList[1], 0, byteArrayList[1].Length);

                            lastScorePacketCount = currentScorePacketCount;
                        }
                    }
                }

                if (currentPhysPacketCount != lastPhysPacketCount)
                {
                    using (FileStream physOp = File.Open(playbackFilePhysOpt, FileMode.Open))
                    {
                        using (BinaryReader php = new BinaryReader(physOp))
                        {
                            long physNeedPos = currentPhysPacketCount * physOptSize;

                            if (physOp.Length >= (physNeedPos + physOptSize)) //do not jump too far ahead;
                            {
                                physOp.Position = physNeedPos;
                            }

                            physOp.Position = physNeedPos;
                            int siReadCount = physOp.Read(byteArrayList[2], 0, byteArrayList[2].Length);
                            lastPhysPacketCount = currentPhysPacketCount;
                        }
                    }
                }

                return byteArrayList;
            }



        }




        #region ProcessData

        /// <summary>
        /// Switches to Paused once no score pass has completed for longer than
        /// GlobalData.pauseTimeOut, unless the state is already Paused. A later completed pass sets
        /// Connected again in the loop.
        /// </summary>
        private void CheckPaused()
        {
            if (GlobalData.ConnectionInfo != ConnectionState.Paused && (DateTime.Now - lastReceivedDate > GlobalData.pauseTimeOut))
            {
                GlobalData.SetConnectionState(ConnectionState.Paused);
            }
        }

        /// <summary>
        /// Publishes the player car's telemetry. It returns at once while isReset is true, because
        /// currentPlayerIndex is valid only after ProcessScoreData has found the player.
        /// lastTelPacketCount is stored at the very end.
        /// </summary>
        private void ProcessTelData()
        {
            if (isReset) { return; }

            // For the class name compared exactly first, or an LMU car whose class contains the
            // second substring, the battery fraction becomes a one-decimal percentage plus a 0..1
            // bar; 0.73 gives 73.0 and 0.73. The broader substring branch uses mFuel as the level
            // instead, so 64 gives 64.0 and a bar of 0.64.
            if (score.data.VehArray[currentPlayerIndex].mVehicleClass == "Formula E Gen3 2023" ||
                (simID == Sim_ID.LMU && score.data.VehArray[currentPlayerIndex].mVehicleClass.Contains("Hyper")))
            {
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Bat_Lvl, new CustomDouble((double)(telemetry.data.mBatteryChargeFraction * 100), false, 1));
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Bat_Lvl_Bar, new CustomDouble(telemetry.data.mBatteryChargeFraction, false, 0));
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Kers, new CustomDouble((double)(telemetry.data.mBatteryChargeFraction * 100), false, 1));
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Kers_Bar, new CustomDouble(telemetry.data.mBatteryChargeFraction, false, 0));
            }
            else if (score.data.VehArray[currentPlayerIndex].mVehicleClass.Contains("Formula E"))
            {
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Bat_Lvl, new CustomDouble(telemetry.data.mFuel, false, 1));
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Bat_Lvl_Bar, new CustomDouble((double)(telemetry.data.mFuel/100), false, 0));
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Kers, new CustomDouble(telemetry.data.mFuel, false, 1));
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Kers_Bar, new CustomDouble((double)(telemetry.data.mFuel / 100), false, 0));
            }

            // The displayed bias is the front share in percent, (1 - rear) * 100, so rear 0.42
            // gives 58.0. After the first value it is republished only when it changes.
            // BrakeBiasChange fires only when both the old and new values are nonzero, so a zero
            // reading does not count as an adjustment.
            if (lastBBValue != null)
            {
                if ((lastBBValue.BBias != telemetry.data.mRearBrakeBias))
                {
                    double oldBB = lastBBValue.BBias;
                    lastBBValue.BBias = telemetry.data.mRearBrakeBias;

                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.BBias, new CustomDouble((double)((1 - telemetry.data.mRearBrakeBias) * 100), false, 1));

                    if (oldBB != 0 && lastBBValue.BBias != 0)
                        GlobalSimData.BrakeBiasChange();
                }
            }
            else
            {
                lastBBValue = new LastBBValue();
                lastBBValue.BBias = telemetry.data.mRearBrakeBias;

                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.BBias, new CustomDouble((double)((1 - telemetry.data.mRearBrakeBias) * 100), false, 1));
            }


            // The true argument and the empty string are passed through to GlobalSimData
            // unchanged.
            GlobalSimData.UpdateRPM(telemetry.data.mEngineRPM, true);
            GlobalSimData.UpdateGear(telemetry.data.mGear, "");

            // Speed is the length of the local velocity vector in m/s. Example: (3, 0, 4) gives 5.
            double speed = Math.Sqrt(telemetry.data.mLocalVel.x * telemetry.data.mLocalVel.x +
                telemetry.data.mLocalVel.y * telemetry.data.mLocalVel.y +
                telemetry.data.mLocalVel.z * telemetry.data.mLocalVel.z);

            GlobalSimData.UpdateSpeedMeterPerSecond(speed);

            // Any nonzero limiter byte turns the pit-limiter LED on.
            if (telemetry.data.mSpeedLimiter > 0)
            {
                GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.PitLimiter, true);
            }
            else
            {
                GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.PitLimiter, false);
            }

            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Elapsedtime, new CustomTimes(telemetry.data.mElapsedTime, false, 3));

            // Filtered inputs are published as plain values; they already include the game's aid
            // and limiter adjustments.
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Throttle_Bar, telemetry.data.mFilteredThrottle);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Brake_Bar, telemetry.data.mFilteredBrake);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Clutch_Bar, telemetry.data.mFilteredClutch);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Steering_D_Bar, telemetry.data.mFilteredSteering);

            GlobalSimData.UpdateTemperatureCelsius(KeyShort.OilTemp, telemetry.data.mEngineOilTemp);
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.WaterTemp, telemetry.data.mEngineWaterTemp);

            // Wheel order is front left, front right, rear left, rear right, matching the mWheel
            // layout.
            GlobalSimData.UpdateTemperatureKelvin(KeyShort.FLBrakeTemp, telemetry.data.mWheel[0].mBrakeTemp);
            GlobalSimData.UpdateTemperatureKelvin(KeyShort.FRBrakeTemp, telemetry.data.mWheel[1].mBrakeTemp);
            GlobalSimData.UpdateTemperatureKelvin(KeyShort.RLBrakeTemp, telemetry.data.mWheel[2].mBrakeTemp);
            GlobalSimData.UpdateTemperatureKelvin(KeyShort.RRBrakeTemp, telemetry.data.mWheel[3].mBrakeTemp);

            GlobalSimData.UpdatePressure(KeyShort.FLTyrePress, Unit_Pressure.kPa, telemetry.data.mWheel[0].mPressure);
            GlobalSimData.UpdatePressure(KeyShort.FRTyrePress, Unit_Pressure.kPa, telemetry.data.mWheel[1].mPressure);
            GlobalSimData.UpdatePressure(KeyShort.RLTyrePress, Unit_Pressure.kPa, telemetry.data.mWheel[2].mPressure);
            GlobalSimData.UpdatePressure(KeyShort.RRTyrePress, Unit_Pressure.kPa, telemetry.data.mWheel[3].mPressure);

            // mTemperature runs left to right across the tread. So index 0 is the outside on left
            // wheels and the inside on right wheels, and index 2 is the reverse.
            GlobalSimData.UpdateTemperatureKelvin(KeyShort.FL_TyreTemp_Outside, telemetry.data.mWheel[0].mTemperature[0]);
            GlobalSimData.UpdateTemperatureKelvin(KeyShort.FR_TyreTemp_Inside, telemetry.data.mWheel[1].mTemperature[0]);

            GlobalSimData.UpdateTemperatureKelvin(KeyShort.RL_TyreTemp_Outside, telemetry.data.mWheel[2].mTemperature[0]);
            GlobalSimData.UpdateTemperatureKelvin(KeyShort.RR_TyreTemp_Inside, telemetry.data.mWheel[3].mTemperature[0]);

            GlobalSimData.UpdateTemperatureKelvin(KeyShort.FLTyretemp, telemetry.data.mWheel[0].mTemperature[1]);
            GlobalSimData.UpdateTemperatureKelvin(KeyShort.FRTyretemp, telemetry.data.mWheel[1].mTemperature[1]);

            GlobalSimData.UpdateTemperatureKelvin(KeyShort.RLTyretemp, telemetry.data.mWheel[2].mTemperature[1]);
            GlobalSimData.UpdateTemperatureKelvin(KeyShort.RRTyretemp, telemetry.data.mWheel[3].mTemperature[1]);

            GlobalSimData.UpdateTemperatureKelvin(KeyShort.FL_TyreTemp_Inside, telemetry.data.mWheel[0].mTemperature[2]);
            GlobalSimData.UpdateTemperatureKelvin(KeyShort.FR_TyreTemp_Outside, telemetry.data.mWheel[1].mTemperature[2]);

            GlobalSimData.UpdateTemperatureKelvin(KeyShort.RL_TyreTemp_Inside, telemetry.data.mWheel[2].mTemperature[2]);
            GlobalSimData.UpdateTemperatureKelvin(KeyShort.RR_TyreTemp_Outside, telemetry.data.mWheel[3].mTemperature[2]);

            // Wear is published as a 0..1 bar and separately as a percentage with no decimals;
            // 0.125 gives 12.5 for the percent key, formatted with zero decimals.
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_FL_Bar, new CustomDouble(telemetry.data.mWheel[0].mWear, false, 0));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_FR_Bar, new CustomDouble(telemetry.data.mWheel[1].mWear, false, 0));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_RL_Bar, new CustomDouble(telemetry.data.mWheel[2].mWear, false, 0));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_RR_Bar, new CustomDouble(telemetry.data.mWheel[3].mWear, false, 0));

            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_FL, new CustomDouble((double)(telemetry.data.mWheel[0].mWear * 100), false, 0));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_FR, new CustomDouble((double)(telemetry.data.mWheel[1].mWear * 100), false, 0));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_RL, new CustomDouble((double)(telemetry.data.mWheel[2].mWear * 100), false, 0));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_RR, new CustomDouble((double)(telemetry.data.mWheel[3].mWear * 100), false, 0));

            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Compound, telemetry.data.mRearTireCompoundName);

            // A rear-flap legal status of 2 sets both the DRS-allowed LED and the data flag. Any
            // other value clears both.
            if (telemetry.data.mRearFlapLegalStatus == 2)
            {
                GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.DRS_Allowed, true);
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.DrsAllowed, true);

            }
            else
            {
                GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.DRS_Allowed, false);
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.DrsAllowed, false);
            }
            GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.DRS_Active, Convert.ToBoolean(telemetry.data.mRearFlapActivated));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.DRS, Convert.ToBoolean(telemetry.data.mRearFlapActivated));

            // Wheel rotation rates and car speed are passed together, so the lockup check can
            // compare wheel spin with road speed.
            GlobalSimData.WheelLockups(speed, telemetry.data.mWheel[0].mRotation, telemetry.data.mWheel[1].mRotation, telemetry.data.mWheel[2].mRotation, telemetry.data.mWheel[3].mRotation);

            // Stored last, so an exception above leaves the old counter, and the same packet is
            // processed again in the next cycle.
            lastTelPacketCount = telemetry.data.header.packetCount;
        }

        /// <summary>
        /// Updates drivers, the player's car, session state, laps, sectors, pit states, positions,
        /// fuel and flags from the scoring block. It returns early when the player's slot is
        /// missing or the game phase signals a restart. Only a pass that reaches the end sets
        /// refreshLCD and stores lastScorePacketCount, so an early return makes the loop process
        /// the same packet again next cycle.
        /// </summary>
        void ProcessScoreData()
        {
            // Rebuilt from scratch every pass. Dictionary.Add throws ArgumentException if two
            // entries share an mID; the main loop catches and logs it.
            currentCarIndexDict.Clear();
            ICollection<int> drivers = GlobalSimData.GetDriverIDs();

            for (int i = 0; i < score.data.mNumVehicles; ++i)
            {
                currentCarIndexDict.Add(score.data.VehArray[i].mID, i);

                // A driver is registered only the first time its slot ID appears. Name, car and
                // class are stored once, and later passes update only laps and live timing.
                if (!drivers.Contains(score.data.VehArray[i].mID))
                {
                    GlobalSimData.AddDriver(score.data.VehArray[i].mID, score.data.VehArray[i].mTotalLaps, score.data.mLapDist, score.data.VehArray[i].mVehicleClass);

                    GlobalSimData.AddorUpdate_Drivers_InfoDict(score.data.VehArray[i].mID, KeyShort.Name, score.data.VehArray[i].mDriverName);
                    GlobalSimData.AddorUpdate_Drivers_InfoDict(score.data.VehArray[i].mID, KeyShort.Car, score.data.VehArray[i].mVehicleName);
                    GlobalSimData.AddorUpdate_Drivers_InfoDict(score.data.VehArray[i].mID, KeyShort.CarClass, score.data.VehArray[i].mVehicleClass);

                    if (score.data.VehArray[i].mTotalLaps > 0)
                    {
                        // Best sectors are cumulative. Example: best S1 30.0, best S2 62.0 and
                        // best lap 95.0 give sectors 30.0, 32.0 and 33.0. A sector is left null
                        // when the inputs do not allow a positive value.
                        CustomTimes[] curSecTimes = new CustomTimes[3];
                        
                        if (score.data.VehArray[i].mBestSector1 > 0)
                        {
                            curSecTimes[0] = new CustomTimes(score.data.VehArray[i].mBestSector1, false, 3);
                            
                            if (score.data.VehArray[i].mBestSector2 > score.data.VehArray[i].mBestSector1)
                            {
                                curSecTimes[1] = new CustomTimes(score.data.VehArray[i].mBestSector2 - score.data.VehArray[i].mBestSector1, false, 3);
                                
                            }
                        }
                        if (score.data.VehArray[i].mBestLapTime > 0)
                        {
                            if (score.data.VehArray[i].mBestSector2 > score.data.VehArray[i].mBestSector1 && score.data.VehArray[i].mBestSector1 > 0)
                            {
                                double lastSec = score.data.VehArray[i].mBestLapTime - score.data.VehArray[i].mBestSector2;
                                if (lastSec > 0)
                                {
                                    curSecTimes[2] = new CustomTimes(lastSec, false, 3);
                                }
                            }
                            // Seeds the driver's history with the best lap and its sectors, so
                            // drivers who join mid-session already have a best time.
                            GlobalSimData.ReplaceLap(score.data.VehArray[i].mID, new Lap(new CustomTimes(score.data.VehArray[i].mBestLapTime, false, 3), curSecTimes), 1);
                        }
                    }


                }

            }

            // Drivers missing from this packet are removed, so the global driver list matches the
            // cars on track.
            foreach (int driver in GlobalSimData.GetDriverIDs())
            {
                if (!currentCarIndexDict.ContainsKey(driver))
                {
                    GlobalSimData.RemoveDriver(driver);
                }
            }

            // If the telemetry car is not in the scoring list, the rest of the pass is skipped.
            // refreshLCD stays false and the counter is not stored, so the packet is retried next
            // cycle.
            if (!currentCarIndexDict.ContainsKey(telemetry.data.mID)) { return; }

            currentPlayerIndex = currentCarIndexDict[telemetry.data.mID];

            // The first complete pass after a reset republishes car, class, track, session, player
            // ID, maximum gear and maximum RPM, then clears isReset. This is what lets
            // ProcessTelData run again.
            if (isReset)
            {
                CarName = score.data.VehArray[currentPlayerIndex].mVehicleName;
                CarClass = score.data.VehArray[currentPlayerIndex].mVehicleClass;

                TrackName = telemetry.data.mTrackName;

                saveNameCarClass = CarClass.Replace("/", "_");
                saveNameTrack = TrackName.Replace("/", "_");


                // mSession ranges: 0 is Testday, 1 to 4 Practice, 5 to 8 Qualy, 9 Warmup, 10 to 13
                // Race, and anything else Unknown. Example: 7 gives Qualy.
                if (score.data.mSession == 0) { Session = "Testday"; }
                else if (score.data.mSession < 5) { Session = "Practice"; }
                else if (score.data.mSession < 9) { Session = "Qualy"; }
                else if (score.data.mSession == 9) { Session = "Warmup"; }
                else if (score.data.mSession < 14) { Session = "Race"; }
                else { Session = "Unknown"; }

                GlobalSimData.CarTrackSessionChange(simID.ToString(), saveNameCarClass, saveNameTrack, Session, "", false);

                GlobalSimData.SetPlayerID(telemetry.data.mID);
                GlobalSimData.SetMaxGear(telemetry.data.mMaxGears);
                GlobalSimData.SetMaxRPM(telemetry.data.mEngineMaxRPM);
                GlobalSimData.SetCarName(CarName);
                GlobalSimData.SetCarClassName(CarClass);
                GlobalSimData.SetSessionName(Session);
                GlobalSimData.SetTrackName(TrackName);

                // Default car footprint in metres for the left/right proximity check. Classes
                // containing the substring tested below use a smaller one.
                float carwidth = 2.0f;
                float carlenght = 4.2f;

                if (CarClass.Contains("Clio"))
                {
                    carwidth = 1.7f;
                    carlenght = 3.8f;
                }

                CoordinateSystem.SetCarDimensions(carwidth, carlenght);

                isReset = false;
            }

            // Keeps the global player ID in step with telemetry, even when a pass does not go
            // through the reset branch.
            if (GlobalSimData.GetPlayerID() != telemetry.data.mID)
            {
                GlobalSimData.SetPlayerID(telemetry.data.mID);
            }

            // While the car is in its garage stall, both proximity LEDs are forced off and no
            // left/right check is done.
            if (score.data.VehArray[currentPlayerIndex].mInGarageStall)
            {
                GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.Car_Left, false);
                GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.Car_Right, false);
                
            }
            else
            {
                //https://gamedev.stackexchange.com/questions/15070/orienting-a-model-to-face-a-target
                TelemVect3 e = new TelemVect3();
                // The forward direction is the negated third column of the orientation matrix,
                // since mOri holds its rows and each row's z is taken.
                e.x = -(score.data.VehArray[currentPlayerIndex].mOri[0].z);
                e.y = -(score.data.VehArray[currentPlayerIndex].mOri[1].z);
                e.z = -(score.data.VehArray[currentPlayerIndex].mOri[2].z);

                // World coordinates are remapped to CarCoordinates as (z, x, y). The same mapping
                // is used for every other car, so angles and positions stay comparable.
                CoordinateSystem.CarCoordinates mPlayer = new CoordinateSystem.CarCoordinates(
                    (float)score.data.VehArray[currentPlayerIndex].mPos.z, (float)score.data.VehArray[currentPlayerIndex].mPos.x, (float)score.data.VehArray[currentPlayerIndex].mPos.y);

                // Heading is the angle of the line from the car to a point one forward vector
                // ahead, plus 90 degrees, in the same axis order as the position.
                mPlayer.Angle = CoordinateSystem.GetAngleOfLineBetweenTwoPoints(mPlayer.X, mPlayer.Y, mPlayer.X + (float)e.z, mPlayer.Y + (float)e.x) +90;

                List<CoordinateSystem.CarCoordinates> players = new List<CoordinateSystem.CarCoordinates>();

                for (int i = 0; i < score.data.mNumVehicles; ++i)
                {
                    if (i != currentPlayerIndex)
                    {
                        e = new TelemVect3();
                        e.x = -(score.data.VehArray[i].mOri[0].z);
                        e.y = -(score.data.VehArray[i].mOri[1].z);
                        e.z = -(score.data.VehArray[i].mOri[2].z);

                        CoordinateSystem.CarCoordinates mPlayer2 = new CoordinateSystem.CarCoordinates(
                            (float)score.data.VehArray[i].mPos.z, (float)score.data.VehArray[i].mPos.x, (float)score.data.VehArray[i].mPos.y);
                        mPlayer2.Angle = CoordinateSystem.GetAngleOfLineBetweenTwoPoints(mPlayer2.X, mPlayer2.Y, mPlayer2.X + (float)e.z, mPlayer2.Y + (float)e.x) +90;

                        players.Add(mPlayer2);
                    }

                }


                // Compares the player with every other car on the scoring list to set the left and
                // right LEDs.
                CoordinateSystem.CheckCarLeftAndRight(mPlayer, players);

            }


            // Before the start, the race length is republished whenever a limit flips. A negative
            // mEndET means no time limit, and mMaxLaps above 100000 means no lap limit. If both
            // are unlimited, nothing is set and setLength is still cleared.
            if (!started) //not start yet
            {
                double endEt = score.data.mEndET;
                if (endEt < 0) { if (!Unlimited_Time) { Unlimited_Time = true; setLength = true; } }
                else { if (Unlimited_Time) { Unlimited_Time = false; setLength = true; } }

                if (score.data.mMaxLaps > 100000) { if (!Unlimited_Laps){ Unlimited_Laps = true; setLength = true; } }
                else { if (Unlimited_Laps) { Unlimited_Laps = false; setLength = true; } }

                if (setLength)
                {
                    if (!Unlimited_Time && !Unlimited_Laps)
                    {
                        GlobalSimData.SetRaceLength(new RaceLength(score.data.mMaxLaps,
                            new CustomTimes(endEt, false, 3)));
                    }
                    else if (!Unlimited_Laps)
                    {
                        GlobalSimData.SetRaceLength(new RaceLength(score.data.mMaxLaps));
                    }
                    else if (!Unlimited_Time)
                    {
                        GlobalSimData.SetRaceLength(new RaceLength(new CustomTimes(endEt, false, 3)));
                    }
                    setLength = false;
                }
            }


            // Example: mEndET 3600 and mCurrentET 1250.5 give 2349.5 seconds left.
            if (!Unlimited_Time)
            {
                double timeLeft = score.data.mEndET - score.data.mCurrentET;
                GlobalSimData.UpdateTimeLeft(new CustomTimes(timeLeft, false, 1));
            }


            // use Game Phase - GREEN instead of time
            if (OldGamePhase != score.data.mGamePhase)
            {
                // After the start, a phase change to anything below 5 is treated as a session
                // restart: Reset clears everything and the pass stops. Before the start, reaching
                // 5 or more marks the start.
                if (started)
                {
                    if (score.data.mGamePhase < 5)
                    {
                        Reset();
                        return;
                    }
                }
                else if (score.data.mGamePhase >= 5)
                {
                    started = true;
                }

                OldGamePhase = score.data.mGamePhase;
            }

            // Set when any driver gains a lap or reports a changed live time. Together with the
            // position count it decides whether positions and gaps are recomputed.
            bool changed = false;

            foreach (int driver in GlobalSimData.GetDriverIDs())
            {

                // A registered driver without a slot in this packet is logged as a missing key and
                // skipped. The removal loop above normally prevents this.
                if (!currentCarIndexDict.ContainsKey(driver))
                {
                    GlobalSimData.AddKeyNotFount("currentCarIndexDict", driver + "] @ 2518");
                    continue;
                }

                if (!GlobalSimData.GetDriversFinishedState(driver))
                {
                    int currentindex = currentCarIndexDict[driver];
                    int LapCount = GlobalSimData.GetDriversLapCount(driver);

                    // Example: a stored lap count of 4 and mTotalLaps 4 gives 4 < 5, so the last
                    // lap time is added as lap 4. Once the count catches up, nothing is added
                    // until mTotalLaps grows.
                    if (LapCount < score.data.VehArray[currentindex].mTotalLaps + 1) //changed to +1
                    {
                        changed = true;
                        GlobalSimData.AddLap(driver, new CustomTimes(score.data.VehArray[currentindex].mLastLapTime, false, 3), score.data.VehArray[currentindex].mTotalLaps, Confirmed.LapAndFinalSectorConfirmed, false);
                    }

                    // A finish status of 2 gives DNF and 3 gives DSQ, with AfterQualy set when the
                    // session is not Race. Any other nonzero value gives Fin. Once a driver is
                    // marked finished, the outer check skips them on later passes.
                    if (score.data.VehArray[currentindex].mFinishStatus != 0) //0=none, 1=finished, 2=dnf, 3=dq
                    {
                        if (!GlobalSimData.GetDriversFinishedState(driver))
                        {
                            string carstate = "";
                            bool AfterQualy = false;
                            if (score.data.VehArray[currentindex].mFinishStatus == 2)
                            {
                                carstate = "DNF";
                            }
                            else if (score.data.VehArray[currentindex].mFinishStatus == 3)
                            {
                                carstate = "DSQ";
                                if (Session != "Race") { AfterQualy = true; }
                            }
                            else carstate = "Fin";

                            GlobalSimData.SetDriversFinishedState(driver, carstate, AfterQualy);
                        }
                    }
                    else
                    {
                        // The game numbers sectors 1, 2, 0. Mapping 0 to 3 gives 1, 2, 3 in track
                        // order.
                        byte sector = score.data.VehArray[currentindex].mSector;

                        if (sector == 0)
                        {
                            sector = 3;
                        }

                        if (GlobalSimData.GetDriversInSector(driver) != sector)
                        {
                            // Entering sector 2 closes sector 1 with mCurSector1. Entering sector
                            // 3 closes sector 2 with mCurSector2 - mCurSector1; for example 65.0 -
                            // 31.2 gives 33.8. Both go in with index sector - 1. Entering sector 1
                            // adds nothing here, because the completed lap is handled by AddLap.
                            if (sector > 1) //switching from sector 1 to sector 2
                            {
                                CustomTimes curSector = default(CustomTimes);

                                if (sector == 2)
                                {
                                    curSector = new CustomTimes(score.data.VehArray[currentindex].mCurSector1, false, 3);
                                }
                                else if ((score.data.VehArray[currentindex].mCurSector2 > score.data.VehArray[currentindex].mCurSector1) &&
                                                score.data.VehArray[currentindex].mCurSector1 > 0)

                                {
                                    curSector = new CustomTimes(score.data.VehArray[currentindex].mCurSector2 - score.data.VehArray[currentindex].mCurSector1, false, 3);
                                }

                                GlobalSimData.AddCurrentSector(driver, curSector, sector - 1, true);
                            }
                        }
                        // For rF2, pit state 2, or 4 when mGameMode is 0, is the fast lane, and 3
                        // is the box. For LMU, pit states are derived only when mGameMode is 0:
                        // the garage first, then in-pits or state 3 as the box, then state 2 as
                        // the fast lane. Every other case stays None.
                        PitState newpitState = PitState.None;

                        if (simID == Sim_ID.rF2)
                        {
                            if (score.data.VehArray[currentindex].mPitState == 2 ||
                            (score.data.VehArray[currentindex].mPitState == 4 && score.data.mGameMode == 0))
                            {
                                newpitState = PitState.FastLane; //formerly DT
                            }
                            else if (score.data.VehArray[currentindex].mPitState == 3)
                            {
                                newpitState = PitState.Box;
                            }
                        }
                        else if (simID == Sim_ID.LMU && score.data.mGameMode == 0)
                        {
                            if (score.data.VehArray[currentindex].mInGarageStall)
                            {
                                newpitState = PitState.Garage;
                            }
                            else if (score.data.VehArray[currentindex].mInPits || score.data.VehArray[currentindex].mPitState == 3)
                            {
                                newpitState = PitState.Box;
                            }
                            else if (score.data.VehArray[currentindex].mPitState == 2)
                            {
                                newpitState = PitState.FastLane; 
                            }
                        }

                        CustomTimes time;

                        // The live lap time counts only when the lap flag allows time and the lap
                        // start is valid. Example: current ET 1250.5 and lap start 1180.0 give
                        // 70.5. Otherwise it is 0.
                        if (score.data.VehArray[currentindex].mCountLapFlag > 1) //0 = do not count lap or time, 1 = count lap but not time, 2 = count lap and time
                        {
                            if (score.data.mCurrentET > score.data.VehArray[currentindex].mLapStartET && 
                                score.data.VehArray[currentindex].mLapStartET > 0)
                            {
                                time = new CustomTimes(score.data.mCurrentET - score.data.VehArray[currentindex].mLapStartET, false, 1);
                            }
                            else
                            {
                                time = new CustomTimes(0, false, 1);
                            }
                        }
                        else //during outlaps - mCountLapFlag = 1
                        {
                            time = new CustomTimes(0, false, 1);
                        }

                        // Fraction of the lap covered; 2500 m on a 5000 m track gives 0.5.
                        // Negative values are clamped to 0.
                        double perc = score.data.VehArray[currentindex].mLapDist / score.data.mLapDist;
                        if(perc < 0) perc = 0;

                        if (GlobalSimData.UpdateCurrentLapTime(driver, time, sector, perc, newpitState))
                        {
                            changed = true;
                        }
                    }
                }
            }


            //update race position unless everyone is correct
            if (GlobalSimData.GetPosCount() != score.data.mNumVehicles || changed)
            {
                // Positions are recomputed only when the count differs from the vehicle count or
                // something changed. The session name picks race-style or qualifying-style
                // ordering and gaps.
                if (Session == "Race")
                {
                    GlobalSimData.UpdatePositionsRaceStyle();
                    GlobalSimData.UpdateGapsRaceStyle();
                }
                else
                {
                    GlobalSimData.UpdatePositionsQualyStyle();
                    GlobalSimData.UpdateGapsQualyStyle();
                }
            }


            // Fuel tracking is skipped for classes matching the broader substring test, because
            // ProcessTelData reads mFuel as the battery level for those classes.
            if (!score.data.VehArray[currentPlayerIndex].mVehicleClass.Contains("Formula E"))
            {
                GlobalSimData.UpdateFuel(telemetry.data.mFuel, telemetry.data.mFuelCapacity, score.data.VehArray[currentPlayerIndex].mTotalLaps,
                    score.data.VehArray[currentPlayerIndex].mLapDist / score.data.mLapDist, true, false);
            }


            // Yellow is raised by the car's own yellow flag, by game phase 6, or by a local yellow
            // in the car's current sector.
            bool YellowFlag = false;
            if (score.data.VehArray[currentPlayerIndex].mUnderYellow)
            {
                YellowFlag = true;
            }

            if (score.data.mGamePhase == 6) // 6 = full-course yellow / safety car deployed
            {
                YellowFlag = true;
            }

            // A global yellow-flag state of 5 turns on the white flag. Any other value clears it.
            if (score.data.mYellowFlagState == 5)
            {
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.WhiteFlag, true);

            }
            else GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.WhiteFlag, false);

            if (score.data.VehArray[currentPlayerIndex].mFlag == 6)// 6= Blue (being lapped / must pit),
            {
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlueFlag, true);
            }
            else
            {
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlueFlag, false);
            }

            // Maps the game's sector byte to an index into mSectorFlag: 1 gives 0, 2 gives 1, and
            // 0 (sector 3) gives -1, which is corrected to 2.
            int curSect = score.data.VehArray[currentPlayerIndex].mSector;
            curSect -= 1;
            if(curSect < 0)
            {
                curSect = 2;
            }

            // A sector flag of 1 marks a local yellow in the player's current sector.
            if (score.data.mSectorFlag[curSect] == 1)
            {
                YellowFlag = true;
            }

            if (YellowFlag)
            {
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.YellowFlag, true);
            }
            else
            {
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.YellowFlag, false);
            }

            if (score.data.mGamePhase == 6)
            {
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.SafetyCar, true);
            }
            else GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.SafetyCar, false);

            // Reached only by a complete pass. The loop then publishes the update, and the stored
            // counter stops this packet from being processed again.
            refreshLCD = true;
            lastScorePacketCount = score.data.header.packetCount;
        }

        /// <summary>
        /// Publishes TC, ABS and stability control. The first call after a reset publishes all
        /// three without events. Later calls publish and fire the matching change event only for a
        /// setting that differs from the cached value.
        /// </summary>
        void ProcessPhysOptData()
        {
            if (lastValues != null)
            {
                if (lastValues.ABS != physOptions.data.mAntiLockBrakes)
                {
                    lastValues.ABS = physOptions.data.mAntiLockBrakes;
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.ABS, new CustomInt(lastValues.ABS));

                    GlobalSimData.ABSChange();
                }

                if (lastValues.TC != physOptions.data.mTractionControl)
                {
                    lastValues.TC = physOptions.data.mTractionControl;
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.TC, new CustomInt(lastValues.TC));

                    GlobalSimData.TCChange();
                }

                if (lastValues.StbltyAss != physOptions.data.mStabilityControl)
                {
                    lastValues.StbltyAss = physOptions.data.mStabilityControl;
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.StbltyAss, new CustomInt(lastValues.StbltyAss));

                    GlobalSimData.StabilityAssistChange();
                }
            }
            else
            {
                lastValues = new LastValues();
                lastValues.ABS = physOptions.data.mAntiLockBrakes;
                lastValues.TC = physOptions.data.mTractionControl;
                lastValues.StbltyAss = physOptions.data.mStabilityControl;

                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.ABS, new CustomInt(lastValues.ABS));

                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.TC, new CustomInt(lastValues.TC));

                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.StbltyAss, new CustomInt(lastValues.StbltyAss));
            }

            lastPhysPacketCount = physOptions.data.header.packetCount;
        }

        /// <summary>
        /// Clears global data and every cached value so that the next complete score pass starts
        /// fresh. It does nothing while isReset is already true. The packet counters go back to 1,
        /// and setLength, started and OldGamePhase return to their pre-start values.
        /// </summary>
        private void Reset()
        {
            if (isReset) { return; }

            // The arguments are passed through to GlobalSimData unchanged. The fuel unit is set
            // again here because the clear comes first.
            GlobalSimData.Clear(3, true);
            GlobalSimData.SetOriginalFuelUnit(Unit_Fuel.Liters, .75);
            lastValues = null;
            lastBBValue = null;
            lastTelPacketCount = 1;
            lastScorePacketCount = 1;
            lastPhysPacketCount = 1;
            setLength = true;
            started = false;
            OldGamePhase = 0;

            isReset = true;
        }

        #endregion
    }
}
