/*
 * Reads telemetry and scoring snapshots that another process publishes in two named memory-mapped
 * blocks, decodes them byte by byte into mirror classes, and pushes the results into GlobalSimData
 * for dashboards and timing. The constructor is itself the polling loop. About every 10 ms it
 * casts both blocks, or recorded buffers during playback, and compares each header packet count
 * with the last one handled. It then calls ProcessTelData, ProcessScoreData or Reset, which share
 * state through isReset, originalCarDataDict and the packet counters. The nested RecordClass and
 * PlaybackClass copy raw blocks to and from binary files.
 */
using System;
using System.IO.MemoryMappedFiles;
using System.Threading;
using System.Runtime.InteropServices;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Race_Hub_Scripts.Services.SimData;
using Race_Hub_Scripts.Services.Helpers;

namespace Assets.Race_Hub_Scripts.Services.SimData.GameClasses
{
    /// <summary>
    /// Constructing an instance for AMS or rFactor blocks the calling thread for as long as the
    /// game runs, so it is meant to be created on a dedicated thread; all further work happens
    /// inside that constructor call.
    /// </summary>
    public class rFactor_AMS
    {
        /// <summary>
        /// Set only for the AMS and rFactor IDs; its ToString() text is passed to
        /// CarTrackSessionChange as the sim name when a session is set up.
        /// </summary>
        Sim_ID simID;

        #region SM structs *****************************************************

        /// <summary>
        /// Three-float vector. Being a struct, it is stored inline in the mirror classes, so
        /// CastData can assign .x, .y and .z directly on their fields without creating objects.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct TelemVect3 // Vector3f
        {
            public float x;
            public float y;
            public float z;
        }

        /// <summary>
        /// Mirror of the 22-byte header at the start of both shared blocks (4+4+1+1+8+4 bytes);
        /// Cast_Header fills it by hand at the offsets noted per field. packetCount at offset 10
        /// doubles as the change marker and write-in-progress marker that ReadFile_2_Buffer and
        /// RecordClass read straight from the raw bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct Header
        {
            public Version plugInVersion;               										// 4 bytes, 0   - 03
            public Version backwardsCompatibleVersion;  										// 4 bytes, 4   - 07       
            public byte sessionState;               		                                    // 1 byte,  8   - 08
            public byte realTimeState;               		                                    // 1 byte,  9   - 09
            public UInt64 packetCount;  									                    // 8 byte,  10  - 17
            public int packetSize;  									                        // 4 byte,  18  - 21
        }

        //Holds data that is related to the wheels
        [StructLayout(LayoutKind.Sequential)]
        private class TelemWheel
        {
            public float mRotation;				// radians/sec
            public float mSuspensionDeflection; // meters
            public float mRideHeight;			// meters
            public float mTireLoad;				// Newtons
            public float mLateralForce;			// Newtons
            public float mGripFract;			// an approximation of what fraction of the contact patch is sliding
            public float mBrakeTemp;			// Celsius
            public float mPressure;				// kPa
            /// <summary>
            /// CastData reads the three slots in order. ProcessTelData sends slot 1 as the main
            /// tyre temperature; slot 0 goes to the outside key on left wheels and the inside key
            /// on right wheels, and slot 2 the other way round.
            /// </summary>
            public float[] mTemperature = new float[3];   // Celsius	
        }

        /// <summary>
        /// Per-wheel block as laid out in the telemetry buffer: the TelemWheel floats, wear, a
        /// 16-byte terrain name, three single-byte values, one stepped-over byte and 32 expansion
        /// bytes, which is 100 bytes per wheel in CastData.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private class TelemWheelV2
        {
            public TelemWheel telemWheel = new TelemWheel();
            public float mWear;					// wear (0.0-1.0, 1.0 = max)
            public string mTerrainName;			// the material prefix from the TDF file
            public byte mSurfaceType;			//material type applied to tire
            public bool mFlat;					// whether tire is flat
            public bool mDetached;				// whether wheel is detached
            public byte[] mExpansion = new byte[32];   // for future use
        }

        /// <summary>
        /// Vehicle-state part of the telemetry block. CastData reads it directly after the header,
        /// from offset 22 up to offset 298, in the order the fields are declared here.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private class TelemInfoBase
        {
            public float mDeltaTime;          // time since last update (seconds)
            public int mLapNumber;          // current lap number
            public float mLapStartET;         // time this lap was started
            public string mVehicleName;         // current vehicle name
            public string mTrackName;           // current track name
            public TelemVect3 mPos;             // world position in meters
            public TelemVect3 mLocalVel;        // velocity (meters/sec) in local vehicle coordinates
            public TelemVect3 mLocalAccel;      // acceleration (meters/sec^2) in local vehicle coordinates
            public TelemVect3 mOriX;            // rows of orientation matrix
            public TelemVect3 mOriY;            // can get local Z with cross product of other two
            public TelemVect3 mOriZ;
            public TelemVect3 mLocalRot;        // rotation (radians/sec) in local vehicle coordinates
            public TelemVect3 mLocalRotAccel;   // rotational acceleration (radians/sec^2) in local vehicle coordinates
            public int mGear;                   // -1=reverse, 0=neutral, 1+=forward
            public float mEngineRPM;              // engine RPM
            public float mEngineWaterTemp;        // Celsius
            public float mEngineOilTemp;          // Celsius
            public float mClutchRPM;              // clutch RPM
            public float mUnfilteredThrottle;     // ranges  0.0-1.0
            public float mUnfilteredBrake;        // ranges  0.0-1.0
            public float mUnfilteredSteering;     // ranges -1.0-1.0 (left to right)
            public float mUnfilteredClutch;       // ranges  0.0-1.0

            // Expanded for v2.
            public float mSteeringArmForce;       // force on steering arm
        }
        /// <summary>
        /// Decoded telemetry packet held by SMF_rFactor_Telemetry.data and read by ProcessTelData.
        /// Its header is assigned only at the end of a successful CastData, so header.packetCount
        /// reflects the last complete decode. The four mWheel entries start null and are created by
        /// the first successful CastData. ProcessTelData only runs once header.packetCount is above
        /// 1, so the wheels exist by then.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private class TelemInfoV2
        {
            public Header header;
            public TelemInfoBase telemInfoBase = new TelemInfoBase();          // Common to both versions
            /// <summary>
            /// Passed unchanged to GlobalSimData.UpdateFuel by ProcessScoreData, together with the
            /// player's completed laps and lap fraction; Reset declares liters as the original fuel
            /// unit.
            /// </summary>
            public float mFuel;                    // amount of fuel (liters)

            // Expanded for v2.
            public float mEngineMaxRPM;            // maximum RPMs
            public byte mScheduledStops;          // number of scheduled pitstops, missing in 1.0
            public bool mOverheating;              // whether overheating icon is shown, missing in 1.0
            public bool mDetached;                 // whether any parts (besides wheels) have been detached
            public byte[] mDentSeverity = new byte[8];    // dent severity at 8 locations around the car (0=none, 1=some, 2=more)
            public float mLastImpactET;            // time of last impact
            public float mLastImpactMagnitude;     // magnitude of last impact
            public TelemVect3 mLastImpactPos;      // position of last impact
            public byte[] mExpansion = new byte[64];      // for future use

            // car Wheels
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public TelemWheelV2[] mWheel = new TelemWheelV2[4];   // wheel info (front left, front right, rear left, rear right)
        }

        /// <summary>
        /// Per-car timing part of a scoring entry. The sector-2 values are cumulative and include
        /// sector 1, so ProcessScoreData subtracts split 1 from split 2 for the second sector and
        /// split 2 from the lap time for the third.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private class VehicleScoringInfo
        {
            public string mDriverName;					// Driver name
            public string mVehicleName;					// Vehicle name
            public short mTotalLaps;                    // Laps completed
            public sbyte mSector;                       // 0=sector3, 1=sector1, 2=sector2
            public sbyte mFinishStatus;                       // 0=none, 1=finished, 2=dnf, 3=dq
            public float mLapDist;                      // current distance around track
            public float mPathLateral;					// Lateral position with respect to *very* approximate "center" path
            public float mTrackEdge;                    // Track edge (w.r.t. "center" path) on same side of track as vehicle
            public float mBestSector1;                  // best sector 1
            public float mBestSector2;                  // best sector 2 (plus sector 1)
            public float mBestLapTime;                  // best lap time
            public float mLastSector1;                  // last sector 1
            public float mLastSector2;                  // last sector 2 (plus sector 1)
            public float mLastLapTime;                  // last lap time
            public float mCurSector1;                   // current sector 1 if valid
            public float mCurSector2;                   // current sector 2 (plus sector 1) if valid
                                                       // no current laptime because it instantly becomes "last"
            public short mNumPitstops;					// Number of pitstops made
            public short mNumPenalties;					// Number of outstanding penalties
        }

        /// <summary>
        /// One entry of the scoring vehicle list. CastData consumes 428 bytes per entry in field
        /// order and reads the entries back to back, starting at byte 522 of the scoring buffer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private class VehicleScoringInfoV2
        {
            public VehicleScoringInfo vehicleScoringInfo = new VehicleScoringInfo();
            /// <summary>
            /// Checked only when a car is first added to originalCarDataDict; the key it gets there
            /// becomes originalPlayerIndex and is used for the player from then on.
            /// </summary>
            public bool mIsPlayer;                  // is this the player's vehicle
            public sbyte mControl;                    // who's in control
            public bool mInPits;                    // between pit entrance and pit exit (not counting pit lane limiter)
            public byte mPlace;                    // 1-based position
            public string mVehicleClass;                // vehicle class
                                                    // Dash Indicators
            public float mTimeBehindNext;               // time behind vehicle in next higher place
            public int mLapsBehindNext;               // laps behind vehicle in next higher place
            public float mTimeBehindLeader;             // time behind leader
            public int mLapsBehindLeader;             // laps behind leader
            /// <summary>
            /// Subtracted from mCurrentET to give the running lap time. A value of 0 or below, or
            /// one not earlier than the current time, makes ProcessScoreData report 0 instead.
            /// </summary>
            public float mLapStartET;                   // time this laps was started

            // Position and derivatives
            public TelemVect3 mPos;                // world position in meters
            public TelemVect3 mLocalVel;           // velocity (meters/sec) in local vehicle coordinates
            public TelemVect3 mLocalAccel;         // acceleration (meters/sec^2) in local vehicle coordinates

            // Orientation and derivatives
            public TelemVect3 mOriX;               // Used to make car rotation
            public TelemVect3 mOriY;
            public TelemVect3 mOriZ;
            public TelemVect3 mLocalRot;           // rotation (radians/sec) in local vehicle coordinates
            public TelemVect3 mLocalRotAccel;      // rotational acceleration (radians/sec^2) in local vehicle coordinates

            public byte[] mExpansion = new byte[128];    // for future use
        }

        /// <summary>
        /// Session-wide values from the scoring block. ProcessScoreData treats mEndET below 0 as
        /// unlimited time and mMaxLaps above 100000 as unlimited laps; mLapDist is the lap length
        /// that each car's own mLapDist is divided by to get lap progress.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private class ScoringInfoBase
        {
            public string mTrackName;                     // current track name
            public int mSession;                        // current session (0=testday 1-4=practice 5=qual 6=warmup 7=race)
            public float mCurrentET;                  	// current time
            public float mEndET;                        // ending time
            public int mMaxLaps;                        // maximum laps
            public float mLapDist;                   		// distance around track
            public int mResultsStreamOriginalPointer;
            public int mNumVehicles;                    // current number of vehicles
        }

        /// <summary>
        /// Decoded scoring packet held by SMF_rFactor_Score.data. VehArray has room for 60 entries,
        /// and CastData creates them lazily for the first currVehicleCount slots. Slots beyond that
        /// count keep whatever an earlier packet left in them.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private class ScoringInfoV2
        {
            // Header pointers on top most level
            public Header header;
            /// <summary>
            /// Number of entries CastData decodes. It also bounds the other-car loop used for
            /// side-by-side checks, while the identity matching in ProcessScoreData uses
            /// scoringInfoBase.mNumVehicles.
            /// </summary>
            public int currVehicleCount;
            /// <summary>
            /// Used only to locate the result stream: CastData moves 60 times this size past the
            /// vehicle area to find resultStreamLength. A value of 0 or below makes CastData reject
            /// the whole packet.
            /// </summary>
            public int VehicleScoringInfoSize;    // Size of one vehicle entry

            // Scoring info
            public ScoringInfoBase scoringInfoBase = new ScoringInfoBase();         
                                                                                // Expanded for v2 -----------------------------
            public byte mGamePhase;               // Count down, Red lights, etc
            /// <summary>
            /// ProcessScoreData raises the white flag only when this equals 5 and clears it for
            /// every other value.
            /// </summary>
            public sbyte mYellowFlagState;          // see YellowFlagState in ScoringInfoV2
            /// <summary>
            /// ProcessScoreData reads two of these three entries, chosen from the player's sector,
            /// and treats a value of 1 as blue and 2 as yellow.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public sbyte[] mSectorFlag = new sbyte[3];    // whether there are any local yellows at the moment in each sector
            public byte mStartLight;             // start light frame (number depends on track)
            public byte mNumRedLights;           // number of red lights in start sequence
            public bool mInRealtime;              // in realtime as opposed to at the monitor
            public string mPlayerName;            // your driver name
            public string mPlrFileName;           // your vehicle's filename
                                                 // weather
            public float mDarkCloud;              // cloud darkness? 0.0-1.0
            public float mRaining;                // raining severity 0.0-1.0
            public float mAmbientTemp;            // temperature (Celsius)
            public float mTrackTemp;              // temperature (Celsius)
            public TelemVect3 mWind;              // wind speed
            public float mOnPathWetness;          // on main path
            public float mOffPathWetness;         // off main path

            // Vehicle information
            public int mVehicleOriginalPointer;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 60)]
            public VehicleScoringInfoV2[] VehArray = new VehicleScoringInfoV2[60];   // the vehicle list

            public byte[] mExpansion = new byte[256];   // for future use

            // Results Stream
            public int resultStreamLength;
            /// <summary>
            /// Decoded as resultStreamLength bytes at the position derived from packetSize and
            /// VehicleScoringInfoSize, or empty when that length is 0 or below. During playback it
            /// is appended to ResultStream.xml.
            /// </summary>
            public string resultStream = "";
        }

        [StructLayout(LayoutKind.Sequential)]
        private class LastValues
        {
            public byte ABS;
            public byte StbltyAss;
            public byte TC;
        }

        [StructLayout(LayoutKind.Sequential)]
        private class LastBBValue
        {
            public double BBias;
        }

        /// <summary>
        /// Identity of one car in originalCarDataDict. Driver name, vehicle name and class must all
        /// match a scoring entry for it to count as the same car. currentIndex records where that
        /// car sits in VehArray for the packet being processed.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private class CarData
        {
            public string mName;
            public string mCarName;
            public string mVehicleClass;
            public int currentIndex;
        }
        #endregion

        // Declare Class Private variables ===========================================================================================================
        private bool isReset = false;
        /// <summary>
        /// Set by either Process method once it has pushed new data. The loop then records the
        /// time, marks the connection Connected, raises OnSimDataUpdated once and clears the flag;
        /// when it is false the loop checks for a pause timeout instead.
        /// </summary>
        private bool refreshLCD = false;

        /// <summary>
        /// Class and track names with '/' replaced by '_', passed to CarTrackSessionChange when a
        /// session is set up.
        /// </summary>
        private string saveNameCarClass;
        private string saveNameTrack;

        /// <summary>
        /// Readers for the two live shared blocks. Their data objects are also filled from recorded
        /// buffers during playback, so both sources go through the same decode and processing.
        /// </summary>
        SMF_rFactor_Telemetry telemetry = new SMF_rFactor_Telemetry();
        SMF_rFactor_Score score = new SMF_rFactor_Score();

        // Used to end detect new data for Basic SD
        private string CarName;
        private string CarClass;
        private string TrackName;

        private int MaxRPM;

        private int SessionID;
        /// <summary>
        /// Session label chosen when isReset is cleared. "Race" selects race-style positions and
        /// gaps, and it keeps the DSQ flag false for disqualified cars.
        /// </summary>
        private string Session;

        private bool Finished = false;
        /// <summary>
        /// Last game phase seen, kept as a float and compared with the byte mGamePhase so that only
        /// phase changes are acted on; Reset sets it back to 0.
        /// </summary>
        private float OldGamePhase = 0;
        private bool Unlimited_Time = false;
        private bool Unlimited_Laps = false;
        /// <summary>
        /// Becomes true when the game phase first changes to 5 or above. While false, the race
        /// length is re-evaluated on each score packet; while true, a change to a phase below 5
        /// triggers Reset.
        /// </summary>
        private bool started = false;

        /// <summary>
        /// Maps a stable driver key, also used as the GlobalSimData driver ID, to a car's identity
        /// and its current VehArray index. Keys stay fixed while array positions can change between
        /// packets; Reset replaces the whole dictionary.
        /// </summary>
        private Dictionary<int, CarData> originalCarDataDict;

        /// <summary>
        /// VehArray index of the player in the current packet, looked up through
        /// originalPlayerIndex, which holds the player's stable key.
        /// </summary>
        int currentPlayerIndex;
        int originalPlayerIndex;

        /// <summary>
        /// Optional recorder and player. Both are checked for null on each pass, so the loop runs
        /// on live data alone when they are not set.
        /// </summary>
        private RecordClass recClass;
        private PlaybackClass playbackClass;
        /// <summary>
        /// Time the last refresh was pushed; CheckPaused compares the time passed since then with
        /// GlobalData.pauseTimeOut.
        /// </summary>
        private DateTime lastReceivedDate;
        public double lastTime;


        // rFactor_AMS Private Start ==================================================================================================================
        public rFactor_AMS(System.Collections.Generic.List<string> ProcessNames, Sim_ID ID)
        {
            switch (ID)
            {
                case Sim_ID.AMS:
                case Sim_ID.rFactor:

                    simID = ID;

                    // Calling Reset before the loop creates the car dictionary and sets isReset,
                    // so the first accepted score packet sets up the car, track and session.
                    Reset();

                    refreshLCD = false;
                    CarName = "";
                    TrackName = "";
                    lastReceivedDate = DateTime.Now;

                    // -------------------------------------------------------------------------------------------------------------------------
                    // This is a class level function that will read the sharedmemory and call the different functions when neccesary

                    GlobalData.SetConnectionState(ConnectionState.Initializing);

                    // Target length of one pass. Example: if the previous pass started 3 ms ago,
                    // the loop sleeps 7 ms; if it started 12 ms ago, it does not sleep at all.
                    float sleepMS = 10.0f;

                    DateTime lastSleeped = DateTime.Now;

                    // While the sim is running
                    while (SimConnect.SimRunning(ProcessNames, simID))
                    {
                        // We handle the rate at 0.01 (10ms)
                        double elapsedTime = (DateTime.Now - lastSleeped).TotalMilliseconds;
                        if (elapsedTime < sleepMS)
                        {
                            Thread.Sleep((int)(sleepMS - elapsedTime));
                        }
                        lastSleeped = DateTime.Now;

                        //--------------------------------------------------------------------
                        // Refresh Data and See if we have New Data
                        try
                        {
                            // Becomes false while playback is active, which skips both the live
                            // cast and the open check below so that recorded buffers are the only
                            // source.
                            bool isReal = true;
                            if (playbackClass != null && playbackClass.isPlayback())
                            {
                                // STOP REAL TIME
                                isReal = false;
                                // A null list means the sync file has no more complete entries or
                                // playback was stopped; breaking out runs the normal shutdown
                                // after the loop.
                                var byteRefreshes = playbackClass.Get_Tel_Score_Physx_Buffer();
                                if (byteRefreshes == null)
                                {
                                    break; // its over
                                }

                                // The recorded bytes are cast directly. CastData returns false for
                                // a packet count it already holds, so a repeated buffer leaves the
                                // data unchanged.
                                telemetry.CastData(byteRefreshes[0]);
                                score.CastData(byteRefreshes[1]);

                                // You can then write out the ResultStream seperately
                                playbackClass.WriteReseultStream(score.data.resultStream, score.data.resultStreamLength);
                            }

                            // While recording, each pass only copies the raw blocks to files and
                            // then skips decoding, processing and the refresh below.
                            if (recClass != null && recClass.isRecording())
                            {
                                recClass.Tel_Score_Physx_to_File();
                                continue;
                            }

                            if (isReal)
                            {
                                // Live cast. A failed read or an unchanged packet leaves the
                                // previous data in place, and the packet-count comparison below
                                // then finds nothing new.
                                telemetry.CastData();
                                score.CastData();

                                // Can we retreive the data from the AMS ShareMemory?
                                if (telemetry.isOpen == false || score.isOpen == false)
                                {
                                    // If either block could not be opened, the publisher is not
                                    // available yet. The loop reports Initializing and waits half
                                    // a second before it tries again.
                                    GlobalData.SetConnectionState(ConnectionState.Initializing);
                                    Thread.Sleep(500);
                                    continue;
                                }
                            }

                            // We got data, we do stuffs
                            if (telemetry.data.header.packetCount > 1 && score.data.header.packetCount > 1)
                            {
                                // Each stream is handled on its own. A count above the last
                                // handled one means new data; a lower one means the publisher
                                // restarted, so everything is cleared. Example: last 480, now 6
                                // leads to Reset, which sets the remembered count to 1, so packet
                                // 6 is handled on the next pass.
                                if (telemetry.data.header.packetCount > lastTelPacketCount) // PacketCount, if restarted game will be 1 because we deleted it
                                {
                                    ProcessTelData();
                                }
                                else if (telemetry.data.header.packetCount < lastTelPacketCount) // Detect reset
                                {
                                    Reset();
                                }

                                // Same comparison for the scoring stream. If the telemetry branch
                                // above just reset, lastScorePacketCount is already 1, so a
                                // current score packet is processed in this same pass.
                                if (score.data.header.packetCount > lastScorePacketCount)
                                {
                                    ProcessScoreData();
                                }
                                else if (score.data.header.packetCount < lastScorePacketCount)
                                {
                                    Reset();
                                }
                            }

                            if (refreshLCD == true)
                            {
                                // Save off the last packet date
                                lastReceivedDate = DateTime.Now;

                                // Update global status
                                GlobalData.SetConnectionState(ConnectionState.Connected);

                                // Update Dash lights + LCD
                                GlobalSimData.OnSimDataUpdated();
                                refreshLCD = false;
                            }
                            else
                                CheckPaused();
                        }
                        catch (Exception e)
                        {
                            // Any exception during a pass is logged and treated like a pass
                            // without new data, so the loop keeps running and can still move to
                            // Paused.
                            GlobalSimData.AddException(e);
                            CheckPaused();
                        }
                    }

                    // Reached when the game stops running or playback has no more entries.
                    telemetry.Close();
                    score.Close();

                    if (recClass != null)
                        recClass.Shutdown();

                    // As we left the loop, we are closing connection
                    if (playbackClass != null)
                        playbackClass.StopPlayback();

                    GlobalData.SetConnectionState(ConnectionState.Off);
                    break;
            }
        }

        /// <summary>
        /// Moves the connection to Paused once no refresh has been pushed for longer than
        /// GlobalData.pauseTimeOut. It does nothing if the state is already Paused, and the next
        /// refresh sets Connected again.
        /// </summary>
        private void CheckPaused()
        {
            // If state is not paused and enough time has passed, pause the system
            if (GlobalData.ConnectionInfo != ConnectionState.Paused)
            {
                if (DateTime.Now - lastReceivedDate > GlobalData.pauseTimeOut)
                    GlobalData.SetConnectionState(ConnectionState.Paused);
            }
        }

        /// <summary>
        /// Pushes the player's telemetry into GlobalSimData and marks the packet as handled. While
        /// isReset is true it only refreshes max RPM and returns without setting refreshLCD or
        /// lastTelPacketCount. Telemetry therefore waits until a score packet has set up the
        /// session, and the same packet is offered again on each pass.
        /// </summary>
        private void ProcessTelData()
        {
            if (isReset)
            {
                GlobalSimData.SetMaxRPM(telemetry.data.mEngineMaxRPM);
                return;
            }
            //#################################################################################################################

            try
            {
                // Max RPM values of 500 or below are ignored; otherwise the value is rounded to an
                // int and pushed only when it differs from the stored one. Any exception, such as
                // Convert.ToInt32 overflowing on a huge value, is ignored.
                if (telemetry.data.mEngineMaxRPM > 500)
                {
                    if (Convert.ToInt32(telemetry.data.mEngineMaxRPM) != GlobalSimData.GetMaxRPM())
                        GlobalSimData.SetMaxRPM(telemetry.data.mEngineMaxRPM);
                }
            }
            catch { }

            // Speed from the local velocity vector
            double speedMeterPerSecond = (double)Math.Sqrt((telemetry.data.telemInfoBase.mLocalVel.x * telemetry.data.telemInfoBase.mLocalVel.x) + (telemetry.data.telemInfoBase.mLocalVel.y * telemetry.data.telemInfoBase.mLocalVel.y) + (telemetry.data.telemInfoBase.mLocalVel.z * telemetry.data.telemInfoBase.mLocalVel.z));
            // Speed is the length of the local velocity vector, so direction plays no part.
            // Example: a velocity of (3, 0, 4) m/s gives 5 m/s.
            GlobalSimData.UpdateSpeedMeterPerSecond(speedMeterPerSecond);
            GlobalSimData.UpdateRPM(telemetry.data.telemInfoBase.mEngineRPM, true);
            // The gear is passed as given: -1 reverse, 0 neutral, 1 and up forward, with no label
            // text.
            GlobalSimData.UpdateGear(telemetry.data.telemInfoBase.mGear, "");

            //#################################################################################################################
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Throttle_Bar, telemetry.data.telemInfoBase.mUnfilteredThrottle);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Brake_Bar, telemetry.data.telemInfoBase.mUnfilteredBrake);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Clutch_Bar, telemetry.data.telemInfoBase.mUnfilteredClutch);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Steering_D_Bar, telemetry.data.telemInfoBase.mUnfilteredSteering);
            //#################################################################################################################
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.OilTemp, telemetry.data.telemInfoBase.mEngineOilTemp);
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.WaterTemp, telemetry.data.telemInfoBase.mEngineWaterTemp);

            // Wheel index order is front left, front right, rear left, rear right, matching the
            // order in which CastData reads the four wheel blocks.
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.FLBrakeTemp, telemetry.data.mWheel[0].telemWheel.mBrakeTemp);
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.FRBrakeTemp, telemetry.data.mWheel[1].telemWheel.mBrakeTemp);
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.RLBrakeTemp, telemetry.data.mWheel[2].telemWheel.mBrakeTemp);
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.RRBrakeTemp, telemetry.data.mWheel[3].telemWheel.mBrakeTemp);
            //#################################################################################################################
            GlobalSimData.UpdatePressure(KeyShort.FLTyrePress, Unit_Pressure.kPa, telemetry.data.mWheel[0].telemWheel.mPressure);
            GlobalSimData.UpdatePressure(KeyShort.FRTyrePress, Unit_Pressure.kPa, telemetry.data.mWheel[1].telemWheel.mPressure);
            GlobalSimData.UpdatePressure(KeyShort.RLTyrePress, Unit_Pressure.kPa, telemetry.data.mWheel[2].telemWheel.mPressure);
            GlobalSimData.UpdatePressure(KeyShort.RRTyrePress, Unit_Pressure.kPa, telemetry.data.mWheel[3].telemWheel.mPressure);
            //#################################################################################################################
            GlobalSimData.UpdateTemperatureKelvin(KeyShort.FL_TyreTemp_Outside, telemetry.data.mWheel[0].telemWheel.mTemperature[0]);
            // Slot 0 of a left wheel is sent as its outside temperature and slot 0 of a right
            // wheel as its inside temperature; slot 2 below follows the opposite pattern.
            GlobalSimData.UpdateTemperatureKelvin(KeyShort.FR_TyreTemp_Inside, telemetry.data.mWheel[1].telemWheel.mTemperature[0]);
            GlobalSimData.UpdateTemperatureKelvin(KeyShort.RL_TyreTemp_Outside, telemetry.data.mWheel[2].telemWheel.mTemperature[0]);
            GlobalSimData.UpdateTemperatureKelvin(KeyShort.RR_TyreTemp_Inside, telemetry.data.mWheel[3].telemWheel.mTemperature[0]);

            // Slot 1 is sent as each tyre's main temperature.
            GlobalSimData.UpdateTemperatureKelvin(KeyShort.FLTyretemp, telemetry.data.mWheel[0].telemWheel.mTemperature[1]);
            GlobalSimData.UpdateTemperatureKelvin(KeyShort.FRTyretemp, telemetry.data.mWheel[1].telemWheel.mTemperature[1]);
            GlobalSimData.UpdateTemperatureKelvin(KeyShort.RLTyretemp, telemetry.data.mWheel[2].telemWheel.mTemperature[1]);
            GlobalSimData.UpdateTemperatureKelvin(KeyShort.RRTyretemp, telemetry.data.mWheel[3].telemWheel.mTemperature[1]);

            GlobalSimData.UpdateTemperatureKelvin(KeyShort.FL_TyreTemp_Inside, telemetry.data.mWheel[0].telemWheel.mTemperature[2]);
            GlobalSimData.UpdateTemperatureKelvin(KeyShort.FR_TyreTemp_Outside, telemetry.data.mWheel[1].telemWheel.mTemperature[2]);
            GlobalSimData.UpdateTemperatureKelvin(KeyShort.RL_TyreTemp_Inside, telemetry.data.mWheel[2].telemWheel.mTemperature[2]);
            GlobalSimData.UpdateTemperatureKelvin(KeyShort.RR_TyreTemp_Outside, telemetry.data.mWheel[3].telemWheel.mTemperature[2]);
            //#################################################################################################################

            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_FL_Bar, new CustomDouble(telemetry.data.mWheel[0].mWear, false, 0));
            // Wear is sent twice: as the raw fraction for the bar keys and multiplied by 100 for
            // the numeric keys. Example: 0.37 is stored as 0.37 and as 37.
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_FR_Bar, new CustomDouble(telemetry.data.mWheel[1].mWear, false, 0));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_RL_Bar, new CustomDouble(telemetry.data.mWheel[2].mWear, false, 0));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_RR_Bar, new CustomDouble(telemetry.data.mWheel[3].mWear, false, 0));

            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_FL, new CustomDouble(telemetry.data.mWheel[0].mWear * 100d, false, 0));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_FR, new CustomDouble(telemetry.data.mWheel[1].mWear * 100d, false, 0));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_RL, new CustomDouble(telemetry.data.mWheel[2].mWear * 100d, false, 0));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_RR, new CustomDouble(telemetry.data.mWheel[3].mWear * 100d, false, 0));

            // Lock-up detection gets the vehicle speed computed above and each wheel's rotation in
            // the same wheel order.
            GlobalSimData.WheelLockups(speedMeterPerSecond, telemetry.data.mWheel[0].telemWheel.mRotation, telemetry.data.mWheel[1].telemWheel.mRotation, telemetry.data.mWheel[2].telemWheel.mRotation, telemetry.data.mWheel[3].telemWheel.mRotation);

            //#################################################################################################################

            refreshLCD = true;
            // The handled count is recorded after all pushes, so the loop skips this packet from
            // now on and only offers a higher count.
            lastTelPacketCount = telemetry.data.header.packetCount;
        }

        /// <summary>
        /// Handles one scoring packet in a fixed order. It reconciles car identities, sets up the
        /// session once after a Reset and computes headings for side-by-side detection. It then
        /// updates race length and game phase, and finally laps, sectors, finish states, positions,
        /// fuel and flags. It returns early without marking the packet handled when the player key
        /// is missing or when a phase drop triggers Reset.
        /// </summary>
        private void ProcessScoreData()
        {
            List<int> carIDsThatAreGone = new List<int>();
            TelemVect3 carRotation;
            CoordinateSystem.CarCoordinates playerCar;
            List<CoordinateSystem.CarCoordinates> otherCars;


            // First pass: each known car is searched for in this packet by its three identity
            // strings, and its currentIndex is updated. Cars that match no entry are collected and
            // dropped afterwards, because the dictionary cannot be changed while it is being
            // enumerated.
            foreach (KeyValuePair<int, CarData> currentCar in originalCarDataDict)
            {
                bool found = false;

                for (int i = 0; i < score.data.scoringInfoBase.mNumVehicles; i++)
                {
                    if (currentCar.Value.mName == score.data.VehArray[i].vehicleScoringInfo.mDriverName && currentCar.Value.mCarName == score.data.VehArray[i].vehicleScoringInfo.mVehicleName && currentCar.Value.mVehicleClass == score.data.VehArray[i].mVehicleClass)
                    {
                        currentCar.Value.currentIndex = i;
                        found = true;
                        break;
                    }
                }

                if (found == false)
                    carIDsThatAreGone.Add(currentCar.Key);
            }

            // Each dropped car is removed from GlobalSimData under the same key it was added with,
            // then from the dictionary.
            foreach (int carID in carIDsThatAreGone)
            {
                GlobalSimData.RemoveDriver(carID);
                originalCarDataDict.Remove(carID);
            }

            // Second pass: any array index not claimed by a known car belongs to a new car. Its
            // key is the index itself when that key is free, else the lowest free key from 0 to
            // 59. With all 60 keys taken, the key stays -1 and the car is not added. Example: a
            // new car at index 4, while key 4 belongs to a car now at index 7, gets key 0 if 0 is
            // free.
            for (int i = 0; i < score.data.scoringInfoBase.mNumVehicles; i++)
            {
                bool isFound = false;
                foreach (KeyValuePair<int, CarData> currentCar in originalCarDataDict)
                {
                    if (currentCar.Value.currentIndex == i)
                    {
                        isFound = true;
                        break;
                    }
                }

                if (isFound == false)
                {
                    // We have a car that is new to us, do we have room for it?
                    int key = -1;

                    if (originalCarDataDict.ContainsKey(i) == false)
                    {
                        key = i;
                    }
                    else
                    {
                        for (int j = 0; j < 60; j++)
                        {
                            if (originalCarDataDict.ContainsKey(j) == false)
                            {
                                key = j;
                                break;
                            }
                        }
                    }

                    if (key >= 0)
                    {
                        CarData carData = new CarData();

                        carData.currentIndex = i;
                        carData.mName = score.data.VehArray[i].vehicleScoringInfo.mDriverName;
                        carData.mCarName = score.data.VehArray[i].vehicleScoringInfo.mVehicleName;
                        carData.mVehicleClass = score.data.VehArray[i].mVehicleClass;
                        originalCarDataDict.Add(key, carData);

                        GlobalSimData.AddDriver(key, score.data.VehArray[i].vehicleScoringInfo.mTotalLaps, 1000, PersonalBestData.Unit.perMille, 1, score.data.VehArray[i].mVehicleClass);

                        // The player's stable key is kept as originalPlayerIndex so the player can
                        // be found again after the array is reordered.
                        if (score.data.VehArray[i].mIsPlayer)
                        {
                            originalPlayerIndex = key;
                            GlobalSimData.SetPlayerID(key);
                        }

                        GlobalSimData.AddorUpdate_Drivers_InfoDict(key, KeyShort.Name, score.data.VehArray[i].vehicleScoringInfo.mDriverName);
                        GlobalSimData.AddorUpdate_Drivers_InfoDict(key, KeyShort.Car, score.data.VehArray[i].vehicleScoringInfo.mVehicleName);
                        GlobalSimData.AddorUpdate_Drivers_InfoDict(key, KeyShort.CarClass, score.data.VehArray[i].mVehicleClass);

                        // To make sure positions is not screwed up, and the driver we receive is the driver already in a lap
                        if (score.data.VehArray[i].vehicleScoringInfo.mTotalLaps > 0)
                        {
                            // For a car that joins with laps already done, its best lap is rebuilt
                            // from the cumulative best splits. Example: best split 1 of 30.1,
                            // split 2 of 62.4 and best lap of 95.0 give sectors 30.1, 32.3 and
                            // 32.6. A sector that cannot be derived stays null, and without a
                            // positive best lap nothing is stored.
                            CustomTimes[] times = new CustomTimes[3];
                            if (score.data.VehArray[i].vehicleScoringInfo.mBestSector1 > 0)
                            {
                                times[0] = new CustomTimes(score.data.VehArray[i].vehicleScoringInfo.mBestSector1);

                                if (score.data.VehArray[i].vehicleScoringInfo.mBestSector2 > score.data.VehArray[i].vehicleScoringInfo.mBestSector1)
                                { times[1] = new CustomTimes((double)(score.data.VehArray[i].vehicleScoringInfo.mBestSector2 - score.data.VehArray[i].vehicleScoringInfo.mBestSector1)); }
                            }

                            if (score.data.VehArray[i].vehicleScoringInfo.mBestLapTime > 0)
                            {
                                if (score.data.VehArray[i].vehicleScoringInfo.mBestSector2 > score.data.VehArray[i].vehicleScoringInfo.mBestSector1 && score.data.VehArray[i].vehicleScoringInfo.mBestSector1 > 0)
                                {
                                    float S3 = score.data.VehArray[i].vehicleScoringInfo.mBestLapTime - score.data.VehArray[i].vehicleScoringInfo.mBestSector2;

                                    if (S3 > 0)
                                    {
                                        times[2] = new CustomTimes((double)S3);
                                    }
                                }

                                GlobalSimData.ReplaceLap(key, new Lap(new CustomTimes(score.data.VehArray[i].vehicleScoringInfo.mBestLapTime), times), 1);
                            }
                        }
                    }
                }
            }

            // Without the player's key nothing further can be computed. The packet is left
            // unhandled, so the loop offers it again on the next pass.
            if (originalCarDataDict.ContainsKey(originalPlayerIndex) == false)
            {
                return; // Not likely gonna happend, we assume gonna allways start in pits.
            }

            // Sets the player ID again if GlobalSimData currently holds a different one.
            if (GlobalSimData.GetPlayerID() != originalPlayerIndex)
                GlobalSimData.SetPlayerID(originalPlayerIndex);

            currentPlayerIndex = originalCarDataDict[originalPlayerIndex].currentIndex;

            // Detect the session/track change
            if (isReset)
            {
                // Runs once after each Reset. It captures the player's car, class and track, maps
                // the session number to a label and pushes all of them. Clearing isReset at the
                // end is what lets ProcessTelData resume full processing.
                CarName = score.data.VehArray[currentPlayerIndex].vehicleScoringInfo.mVehicleName;
                CarClass = score.data.VehArray[currentPlayerIndex].mVehicleClass;
                TrackName = score.data.scoringInfoBase.mTrackName;

                saveNameCarClass = CarClass.Replace("/", "_");
                saveNameTrack = TrackName.Replace("/", "_");

                // Session mapping: 0 is Unknown, any other value below 5 (negatives included) is
                // Practice, 5 is Qualy, 6 is Warmup, 7 is Race and anything above 7 is Unknown.
                if (score.data.scoringInfoBase.mSession == 0)
                    Session = "Unknown";
                else if (score.data.scoringInfoBase.mSession < 5)
                    Session = "Practice";
                else if (score.data.scoringInfoBase.mSession == 5)
                    Session = "Qualy";
                else if (score.data.scoringInfoBase.mSession == 6)
                    Session = "Warmup";
                else if (score.data.scoringInfoBase.mSession == 7)
                    Session = "Race";
                else
                    Session = "Unknown";

                GlobalSimData.CarTrackSessionChange(simID.ToString(), saveNameCarClass, saveNameTrack, Session, "", false);

                // Fill our labels and telemetry settings cuz they are not going to change until a session change
                GlobalSimData.SetCarName(CarName);
                GlobalSimData.SetCarClassName(CarClass);
                GlobalSimData.SetSessionName(Session);
                GlobalSimData.SetTrackName(TrackName);
                // Max RPM is pushed here without the 500 threshold that ProcessTelData applies.
                GlobalSimData.SetMaxRPM(telemetry.data.mEngineMaxRPM);

                // Set coordinate system car dimensions.
                float xMultiplier = 1.8f;
                float yMultiplier = 3.8f;

                // The car footprint used for side-by-side checks is set from two fixed
                // multipliers, x then y.
                CoordinateSystem.SetCarDimensions(xMultiplier, yMultiplier);

                isReset = false;
            }

            // -----------------------------------------------------
            // Calculate headings using Orientation Matrix and positional vector data.

            carRotation = new TelemVect3();
            // The heading uses the negated Z components of the three orientation rows. The world
            // position is passed to CarCoordinates as (z, x, y). The angle is that of the line
            // from the car to the point shifted by (rotation.z, rotation.x), plus 90.
            carRotation.x = -score.data.VehArray[currentPlayerIndex].mOriX.z;

            carRotation.y = -score.data.VehArray[currentPlayerIndex].mOriY.z;

            carRotation.z = -score.data.VehArray[currentPlayerIndex].mOriZ.z;

            playerCar = new CoordinateSystem.CarCoordinates(score.data.VehArray[currentPlayerIndex].mPos.z, score.data.VehArray[currentPlayerIndex].mPos.x, score.data.VehArray[currentPlayerIndex].mPos.y); // Set x y and z

            playerCar.Angle = CoordinateSystem.GetAngleOfLineBetweenTwoPoints(playerCar.X, playerCar.Y, playerCar.X + carRotation.z, playerCar.Y + carRotation.x) + 90;

            otherCars = new List<CoordinateSystem.CarCoordinates>();

            // Other cars are every decoded entry except the player's array index. Each gets the
            // same heading calculation, and the list is then checked against the player for cars
            // alongside.
            for (int i = 0; i < score.data.currVehicleCount; i++)
            {
                if (i != currentPlayerIndex)
                {
                    carRotation = new TelemVect3();
                    carRotation.x = -score.data.VehArray[i].mOriX.z;

                    carRotation.y = -score.data.VehArray[i].mOriY.z;

                    carRotation.z = -score.data.VehArray[i].mOriZ.z;
                    CoordinateSystem.CarCoordinates otherCar = new CoordinateSystem.CarCoordinates(score.data.VehArray[i].mPos.z, score.data.VehArray[i].mPos.x, score.data.VehArray[i].mPos.y); // Set x y and z

                    otherCar.Angle = CoordinateSystem.GetAngleOfLineBetweenTwoPoints(otherCar.X, otherCar.Y, otherCar.X + carRotation.z, otherCar.Y + carRotation.x) + 90;

                    otherCars.Add(otherCar);
                }
            }

            CoordinateSystem.CheckCarLeftAndRight(playerCar, otherCars);

            // ---

            if (started == false)
            {
                // Before the start, race length is re-evaluated on every packet but pushed only
                // when the unlimited-time or unlimited-laps state changes, or after Reset has set
                // setLength. With both limits present both are sent; with one unlimited only the
                // other is sent. With both unlimited no branch matches and nothing is sent, though
                // setLength is still cleared.
                if (score.data.scoringInfoBase.mEndET < 0)
                {
                    if (Unlimited_Time == false)
                    {
                        Unlimited_Time = true;
                        setLength = true;
                    }
                }
                else
                {
                    if (Unlimited_Time == true)
                    {
                        Unlimited_Time = false;
                        setLength = true;
                    }
                }

                if (score.data.scoringInfoBase.mMaxLaps > 100000)
                {
                    if (Unlimited_Laps == false)
                    {
                        Unlimited_Laps = true;
                        setLength = true;
                    }
                }
                else
                {
                    if (Unlimited_Laps == true)
                    {
                        Unlimited_Laps = false;
                        setLength = true;
                    }
                }

                if (setLength == true)
                {
                    if (Unlimited_Time == false && Unlimited_Laps == false)
                        GlobalSimData.SetRaceLength(new RaceLength(score.data.scoringInfoBase.mMaxLaps, new CustomTimes(score.data.scoringInfoBase.mEndET)));
                    else if (Unlimited_Laps == true && Unlimited_Time == false)
                        GlobalSimData.SetRaceLength(new RaceLength(new CustomTimes(score.data.scoringInfoBase.mEndET)));
                    else if (Unlimited_Laps == false && Unlimited_Time == true)
                        GlobalSimData.SetRaceLength(new RaceLength(score.data.scoringInfoBase.mMaxLaps));

                    setLength = false;
                }
            }

            // Only phase changes count. Once running, a change to a phase below 5 is treated as
            // stopped, so everything is cleared and this packet goes no further. Before that, a
            // change to 5 or more marks the start, which stops the race-length updates above.
            if (OldGamePhase != score.data.mGamePhase)
            {
                // Are we currently running
                if (started)
                {
                    // Are we now stopped/finished
                    if (score.data.mGamePhase < 5)
                    {
                        Reset();
                        return;
                    }
                }
                else // No we are not running
                {
                    // Are we now started
                    if (score.data.mGamePhase >= 5)
                    {
                        started = true;
                    }
                    
                }
                OldGamePhase = score.data.mGamePhase;
            }

            // Time left is end time minus current time, skipped when the session has no time
            // limit. Example: end 3600 and current 1250.5 give 2349.5.
            if (Unlimited_Time == false)
            {
                GlobalSimData.UpdateTimeLeft(new CustomTimes(score.data.scoringInfoBase.mEndET - score.data.scoringInfoBase.mCurrentET, false, 1));
            }

            // Update the time
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Elapsedtime, new CustomTimes(score.data.scoringInfoBase.mCurrentET));

            // Set when any driver gains a lap or UpdateCurrentLapTime reports a change; it
            // triggers the position and gap recalculation after the loop.
            bool lapsChanged = false;

            // Driver IDs from GlobalSimData are the same keys as in originalCarDataDict. An ID
            // missing from the dictionary is logged and skipped, and drivers already marked
            // finished are left untouched.
            foreach (int driverID in GlobalSimData.GetDriverIDs())
            {
                if (originalCarDataDict.ContainsKey(driverID) == false)
                {
                    GlobalSimData.AddKeyNotFount("originalCarDataDict", (driverID + "] @ 2540"));
                    continue;
                }

                if (GlobalSimData.GetDriversFinishedState(driverID) == true)
                    continue;

                int arrayPos = originalCarDataDict[driverID].currentIndex;

                int NewLaps = GlobalSimData.GetDriversLapCount(driverID);

                // A lap is added when the stored lap count is below mTotalLaps + 1, using
                // mLastLapTime as its time. Example: a stored count of 3 with mTotalLaps 3 gives 3
                // < 4, so a lap numbered 3 is added.
                if (NewLaps < score.data.VehArray[arrayPos].vehicleScoringInfo.mTotalLaps + 1)
                {
                    CustomTimes currentLapTime = new CustomTimes(score.data.VehArray[arrayPos].vehicleScoringInfo.mLastLapTime);

                    lapsChanged = true;

                    GlobalSimData.AddLap(driverID, currentLapTime, score.data.VehArray[arrayPos].vehicleScoringInfo.mTotalLaps, Confirmed.LapAndFinalSectorConfirmed);

                }

                // A non-zero finish status is recorded once: 2 becomes DNF, 3 becomes DSQ and any
                // other value Fin. The DSQ flag passed along is true only for status 3 outside a
                // race session.
                if (score.data.VehArray[arrayPos].vehicleScoringInfo.mFinishStatus != 0)
                {
                    if (GlobalSimData.GetDriversFinishedState(driverID) == false)
                    {
                        // Determin finish status 
                        string finStatus;
                        bool DSQ = false;
                        if (score.data.VehArray[arrayPos].vehicleScoringInfo.mFinishStatus == 2)
                            finStatus = "DNF";
                        else if (score.data.VehArray[arrayPos].vehicleScoringInfo.mFinishStatus == 3)
                        {
                            finStatus = "DSQ";
                            if (Session != "Race")
                                DSQ = true;
                        }
                        else
                            finStatus = "Fin";

                        GlobalSimData.SetDriversFinishedState(driverID, finStatus, DSQ);
                    }
                }
                else
                {
                    // Did I find a new sector?
                    sbyte newSector = score.data.VehArray[arrayPos].vehicleScoringInfo.mSector;
                    // Sector 3 arrives as 0; remapping it gives 1, 2, 3 in lap order for the
                    // comparisons below.
                    if (newSector == 0)
                        newSector = 3;

                    // If we are in sector 2 or 3 add the time for a new sector
                    if (GlobalSimData.GetDriversInSector(driverID) != newSector)
                    {
                        // On entering sector 2 the sector time is the current split 1. On entering
                        // sector 3 it is split 2 minus split 1, or an empty time when either is
                        // unusable. Example: splits 31.2 and 64.0 give 32.8. Entering sector 1
                        // adds nothing here, since the lap added above closes sector 3. The sector
                        // number passed is zero-based.
                        if (newSector > 1)
                        {
                            CustomTimes sectorTime;
                            if (newSector == 2)
                                sectorTime = new CustomTimes(score.data.VehArray[arrayPos].vehicleScoringInfo.mCurSector1);
                            else if (score.data.VehArray[arrayPos].vehicleScoringInfo.mCurSector2 > score.data.VehArray[arrayPos].vehicleScoringInfo.mCurSector1 && score.data.VehArray[arrayPos].vehicleScoringInfo.mCurSector1 > 0)
                                sectorTime = new CustomTimes(score.data.VehArray[arrayPos].vehicleScoringInfo.mCurSector2 - score.data.VehArray[arrayPos].vehicleScoringInfo.mCurSector1);
                            else
                                sectorTime = new CustomTimes();

                            GlobalSimData.AddCurrentSector(driverID, sectorTime, newSector - 1, true); // I do -1 so all sectors can be predicted to be correct if they are zero to two
                        }
                    }

                    PitState state;
                    // Being anywhere in the pits is reported as FastLane; no other pit state is
                    // produced here.
                    if (score.data.VehArray[arrayPos].mInPits == true)
                        state = PitState.FastLane;
                    else
                        state = PitState.None;

                    // Add the current time to the current sector
                    CustomTimes currentLapElapsed;
                    // Elapsed time within the current lap. Example: current time 412.0 and lap
                    // start 380.5 give 31.5.
                    if (score.data.scoringInfoBase.mCurrentET > score.data.VehArray[arrayPos].mLapStartET && score.data.VehArray[arrayPos].mLapStartET > 0)
                        currentLapElapsed = new CustomTimes(score.data.scoringInfoBase.mCurrentET - score.data.VehArray[arrayPos].mLapStartET, false, 1);
                    else
                        currentLapElapsed = new CustomTimes(0, false, 1);

                    // Fraction of the lap done, clamped at 0 but not at 1. Example: 1800 m into a
                    // 4500 m lap gives 0.4.
                    double progress = (score.data.VehArray[arrayPos].vehicleScoringInfo.mLapDist / score.data.scoringInfoBase.mLapDist);

                    if (progress < 0)
                        progress = 0;

                    // We update the totalTime and let the system create the lap it self when there is a change.
                    if (GlobalSimData.UpdateCurrentLapTime(driverID, currentLapElapsed, newSector, progress, state) == true)
                        lapsChanged = true;
                }
            }

            // Positions and gaps are recomputed only when the car count differs from
            // GlobalSimData's or a lap changed: race style in a race session, qualifying style
            // otherwise.
            if (GlobalSimData.GetPosCount() != score.data.scoringInfoBase.mNumVehicles || lapsChanged)
            {
                if (Session == "Race") // Race
                {
                    GlobalSimData.UpdatePositionsRaceStyle(null);
                    GlobalSimData.UpdateGapsRaceStyle(1); // not really worth passing the speed
                }
                else
                {
                    GlobalSimData.UpdatePositionsQualyStyle();
                    GlobalSimData.UpdateGapsQualyStyle();
                }
            }

            // Fuel gets the player's completed laps and the same lap fraction as the progress
            // above, without the clamp.
            GlobalSimData.UpdateFuel(telemetry.data.mFuel, score.data.VehArray[currentPlayerIndex].vehicleScoringInfo.mTotalLaps, (double)(score.data.VehArray[currentPlayerIndex].vehicleScoringInfo.mLapDist / score.data.scoringInfoBase.mLapDist));

            // Local Flags
            if (score.data.mGamePhase == 6)
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.SafetyCar, true);
            else
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.SafetyCar, false);

            // Two sector-flag indices are checked for the player: mSector - 1 (or 2 when mSector
            // is 0 or below) and mSector itself. Example: mSector 1 checks indices 0 and 1, and
            // mSector 0 checks 2 and 0. Both zero clears yellow and blue. Otherwise a 1 in either
            // sets blue, else a 2 sets yellow, and neither flag is cleared in those branches.
            int sector;
            if (score.data.VehArray[currentPlayerIndex].vehicleScoringInfo.mSector <= 0)
                sector = 2;
            else
                sector = score.data.VehArray[currentPlayerIndex].vehicleScoringInfo.mSector - 1;

            if (score.data.mSectorFlag[sector] == 0 && score.data.mSectorFlag[score.data.VehArray[currentPlayerIndex].vehicleScoringInfo.mSector] == 0)
            {
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.YellowFlag, false);
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlueFlag, false);
            }
            else if (score.data.mSectorFlag[sector] == 1 || score.data.mSectorFlag[score.data.VehArray[currentPlayerIndex].vehicleScoringInfo.mSector] == 1)
            {
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlueFlag, true);
            }
            else if (score.data.mSectorFlag[sector] == 2 || score.data.mSectorFlag[score.data.VehArray[currentPlayerIndex].vehicleScoringInfo.mSector] == 2)
            {
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.YellowFlag, true);
            }

            if (score.data.mYellowFlagState == 5)
            {
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.WhiteFlag, true);
            }
            else
            {
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.WhiteFlag, false);
            }

            // The packet is marked handled only after every update, so an early return above
            // leaves it to be offered again.
            refreshLCD = true;
            lastScorePacketCount = score.data.header.packetCount;

        }

        /// <summary>
        /// Clears all per-session state once. The isReset guard turns repeated calls into no-ops
        /// until ProcessScoreData finishes setup and clears the flag. Remembered packet counts drop
        /// to 1, so any current packet, whose count is above 1, is processed again. Race length and
        /// start detection also start over.
        /// </summary>
        private void Reset()
        {
            if (isReset == true)
                return;

            originalCarDataDict = new Dictionary<int, CarData>();

            GlobalSimData.Clear(3, true, null);
            // As we are not saving or loading in this game, lets just use a static fuel weight.
            GlobalSimData.SetOriginalFuelUnit(Unit_Fuel.Liters, 0.75);

            // Reset IDs so we detect if a reset has happend
            lastTelPacketCount = 1;
            lastScorePacketCount = 1;
            setLength = true;
            started = false;
            OldGamePhase = 0;

            // Set variable
            isReset = true;
        }
        #region Record and Playback

        /// <summary>
        /// Copies raw telemetry and scoring blocks into three binary files per recording, using
        /// shared-memory readers of its own. telemetry.bin and score.bin hold packets back to back
        /// at fixed sizes. sync.bin starts with the two sizes, then holds one 24-byte entry per
        /// pass that wrote anything: the pass number and the index of the latest packet in each
        /// file.
        /// </summary>
        private class RecordClass
        {
            private string RecordMainFolder = "D:\\SMM Recording\\";
            // Variables to record
            private int telSize = 802;
            /// <summary>
            /// The fixed block sizes are the ones CastData reads, and PlaybackClass gets them back
            /// from sync.bin, so packet index n sits at byte n times size in its file.
            /// </summary>
            private int scoreSize = 28250;
            private bool Recording = false;
            private string RecordFolder;
            private string recFileSync;
            private string recFileTelem;
            private string recFileScore;

            private SMF_rFactor_Telemetry telemetry = new SMF_rFactor_Telemetry();
            private SMF_rFactor_Score score = new SMF_rFactor_Score();

            private bool writeSyncfile = false;
            private long writeCount;
            private long telPacketwriteCount;
            private long scorePacketwriteCount;
            private ulong lastTelPacketCount;
            private ulong lastScorePacketCount;

            public bool isRecording()
            {
                return Recording;
            }

            public void StopRecording()
            {
                Recording = false;
            }

            /// <summary>
            /// Stops recording and closes this recorder's own shared-memory views.
            /// </summary>
            public void Shutdown()
            {
                if (Recording)
                    StopRecording();

                telemetry.Close();
                score.Close();
            }

            /// <summary>
            /// Creates a folder named from the form name and the current time to the second, writes
            /// the two block sizes as the first 8 bytes of sync.bin, and resets the counters.
            /// Packet indices start at -1, so the first write of each stream becomes index 0. A
            /// sync entry written before a stream's first packet carries -1 for that stream.
            /// </summary>
            public void StartRecording(string formName)
            {
                // Set System up
                RecordFolder = RecordMainFolder + "\\" + formName + "\\" + DateTime.Now.ToString("yyyy-MM-dd_[HH-mm-ss]") + "\\";

                // Create folder if not there
                if (!Directory.Exists(RecordFolder))
                    Directory.CreateDirectory(RecordFolder);

                recFileSync = RecordFolder + "sync.bin";
                recFileTelem = RecordFolder + "telemetry.bin";
                recFileScore = RecordFolder + "score.bin";

                // Save first content in sync
                using (FileStream fs = File.Open(recFileSync, FileMode.Append))
                using (BinaryWriter bw = new BinaryWriter(fs))
                {
                    bw.Write(telSize);
                    bw.Write(scoreSize);
                }

                writeCount = 0;
                telPacketwriteCount = -1;
                scorePacketwriteCount = -1;
                lastTelPacketCount = 0;
                lastScorePacketCount = 0;
                Recording = true;
            }

            /// <summary>
            /// Reads both blocks and appends each one whose packet count differs from the last one
            /// written. Example: telemetry counts of 40, 40 and 42 over three passes, with scoring
            /// unchanged, append two telemetry packets (indices 0 and 1) and two sync entries.
            /// </summary>
            public void Tel_Score_Physx_to_File()
            {
                if (!Recording)
                    return;

                // A null or short buffer, for instance when a block is not published, skips that
                // stream for this pass while the other can still be written.
                byte[] telBuffer = telemetry.ReadFile_2_Buffer(telSize);
                byte[] scoreBuffer = score.ReadFile_2_Buffer(scoreSize);

                // Telemetry and its syncc
                if (telBuffer != null && telBuffer.Length == telSize)
                {
                    // Packet count taken from offset 10 of the raw block, the same field that
                    // Header.packetCount holds.
                    ulong packet = BitConverter.ToUInt64(telBuffer, 10);

                    if (packet != lastTelPacketCount)
                    {
                        using (FileStream fs = File.Open(recFileTelem, FileMode.Append))
                        using (BinaryWriter bw = new BinaryWriter(fs))
                        {
                            bw.Write(telBuffer);
                            lastTelPacketCount = packet;
                            telPacketwriteCount++;
                            writeSyncfile = true;
                        }
                    }
                }

                //Score and its sync
                if (scoreBuffer != null && scoreBuffer.Length == scoreSize)
                {
                    ulong packet = BitConverter.ToUInt64(scoreBuffer, 10);

                    if (packet != lastScorePacketCount)
                    {
                        using (FileStream fs = File.Open(recFileScore, FileMode.Append))
                        using (BinaryWriter bw = new BinaryWriter(fs))
                        {
                            bw.Write(scoreBuffer);
                            lastScorePacketCount = packet;
                            scorePacketwriteCount++;
                            writeSyncfile = true;
                        }
                    }
                }

                // Only save to file if there is a new message
                if (writeSyncfile == true)
                {
                    // Each sync entry pairs the pass number with the latest packet index of both
                    // streams. This lets playback match every telemetry packet with the scoring
                    // packet that was current at the same time.
                    using (FileStream fs = File.Open(recFileSync, FileMode.Append))
                    using (BinaryWriter bw = new BinaryWriter(fs))
                    {
                        bw.Write(writeCount); // count
                        bw.Write(telPacketwriteCount); // telemetry packet count
                        bw.Write(scorePacketwriteCount); // score packet count
                        writeCount++;
                        writeSyncfile = false;
                    }
                }
            }
        }

        /// <summary>
        /// Replays a recording by walking sync.bin entry by entry and loading the packets it names
        /// into two reusable buffers, which the main loop casts in place of live shared memory.
        /// Each call to Get_Tel_Score_Physx_Buffer opens and closes the files, and a stream's
        /// buffer is reread only when its packet index changes.
        /// </summary>
        private class PlaybackClass
        {
            // Variables for playback
            private bool Playback = false;
            private string playbackFileSync;
            private string playbackFileTelem;
            private string playbackFileScore;
            private string playbackFileResultStream;

            private int telSize;
            private int scoreSize;

            /// <summary>
            /// Element 0 holds telemetry bytes and element 1 scoring bytes. The same list and
            /// arrays are returned on every call, so their content is only valid until the next
            /// call.
            /// </summary>
            private List<byte[]> byteArrayList;

            private long PlaybackCount;
            private long currentTelPacketCount;
            private long currentScorePacketCount;

            private long lastTelPacketCount;
            private long lastScorePacketCount;

            /// <summary>
            /// Last result stream written, compared against the next one so repeats are not
            /// appended.
            /// </summary>
            private string lastLineNew = "";

            public bool isPlayback()
            {
                return Playback;
            }

            public void StopPlayback()
            {
                Playback = false;
                PlaybackCount = 0;
            }

            public void Shutdown()
            {
                if (Playback)
                    StopPlayback();
            }

            /// <summary>
            /// Does nothing unless the folder and all three recording files exist. It reads the
            /// block sizes from the start of sync.bin and sizes the two buffers from them. The last
            /// packet indices are set to -1, so the first entry with real indices loads both
            /// buffers.
            /// </summary>
            public void StartPlayback(string playBackFolderFullPath)
            {
                // Path does not exist
                playBackFolderFullPath = Misc.AddDirSlash(playBackFolderFullPath);
                if (!Directory.Exists(playBackFolderFullPath))
                    return;

                playbackFileSync = playBackFolderFullPath + "sync.bin";
                playbackFileTelem = playBackFolderFullPath + "telemetry.bin";
                playbackFileScore = playBackFolderFullPath + "score.bin";
                playbackFileResultStream = playBackFolderFullPath + "ResultStream.xml";

                // File does not exist
                if (!File.Exists(playbackFileSync) || !File.Exists(playbackFileTelem) || !File.Exists(playbackFileScore))
                    return;

                using (FileStream fs = File.Open(playbackFileSync, FileMode.Open))
                using (BinaryReader br = new BinaryReader(fs))
                {
                    telSize = br.ReadInt32();
                    scoreSize = br.ReadInt32();
                }

                PlaybackCount = 0;
                lastTelPacketCount = -1;
                lastScorePacketCount = -1;

                byteArrayList = new List<byte[]>();
                byteArrayList.Add(new byte[telSize]);
                byteArrayList.Add(new byte[scoreSize]);

                Playback = true;
            }

            /// <summary>
            /// Returns null when playback is off, or when sync.bin has no complete entry at the
            /// current position, which also stops playback.
            /// </summary>
            public List<byte[]> Get_Tel_Score_Physx_Buffer()
            {
                if (Playback == false)
                    return null;

                using (FileStream fs = File.Open(playbackFileSync, FileMode.Open))
                using (BinaryReader br = new BinaryReader(fs))
                {
                    // Entry n starts after the 8-byte size header, at 8 + 24n. Example: entry 3
                    // starts at byte 80 and needs a file at least 104 bytes long.
                    long dataStart = 8 + (PlaybackCount * 24);

                    // End of file, stop
                    if (fs.Length < dataStart + 24)
                    {
                        StopPlayback();
                        return null;
                    }

                    fs.Position = dataStart;

                    // Verify that the entry is the expected one
                    long pr = br.ReadInt64();

                    // The cursor advances only when the stored pass number equals the expected
                    // one; otherwise the same entry is read again on the next call.
                    if (pr == PlaybackCount)
                        PlaybackCount++;

                    currentTelPacketCount = br.ReadInt64();
                    currentScorePacketCount = br.ReadInt64();
                }

                // Reloaded only when the entry names a different packet, so consecutive entries
                // that share a telemetry packet reuse the bytes already in the buffer.
                if (currentTelPacketCount != lastTelPacketCount)
                {
                    using (FileStream fs = File.Open(playbackFileTelem, FileMode.Open))
                    using (BinaryReader br = new BinaryReader(fs))
                    {
                        // Packet index times block size gives the offset. Example: index 5 with an
                        // 802-byte block starts at byte 4010.
                        long dataStart = (currentTelPacketCount * telSize);

                        if (fs.Length >= dataStart + telSize)
                        {
                            // Read the data
                            fs.Position = dataStart;
                        }

                        fs.Position = dataStart;
                        fs.Read(byteArrayList[0], 0, byteArrayList[0].Length);
                    }

                    lastTelPacketCount = currentTelPacketCount;
                }

                if (currentScorePacketCount != lastScorePacketCount)
                {
                    using (FileStream fs = File.Open(playbackFileScore, FileMode.Open))
                    using (BinaryReader br = new BinaryReader(fs))
                    {
                        long dataStart = (currentScorePacketCount * scoreSize);

                        if (fs.Length >= dataStart + scoreSize)
                        {
                            // Read the data
                            fs.Position = dataStart;
                        }

                        fs.Position = dataStart;
                        fs.Read(byteArrayList[1], 0, byteArrayList[1].Length);
                    }

                    lastScorePacketCount = currentScorePacketCount;
                }

                return byteArrayList;
            }

            /// <summary>
            /// Appends the result stream to ResultStream.xml in the playback folder when its length
            /// field is positive, the text is non-empty and it differs from the last one written.
            /// Text that does not end with a newline is wrapped in " Start Too Long " and " End Too
            /// Long " markers. File errors at each step are ignored.
            /// </summary>
            public void WriteReseultStream(string resultStream, int resultStreamLength)
            {
                if (resultStreamLength > 0)
                {
                    bool write = true;
                    if (resultStream.Length == 0)
                        write = false;

                    if (lastLineNew == resultStream)
                        write = false;

                    if (write == true)
                    {
                        // Too long strings will not start with the start <Results
                        if (resultStream.EndsWith("\n") == false)
                        {
                            try
                            {
                                using (System.IO.StreamWriter file = System.IO.File.AppendText(playbackFileResultStream))
                                {
                                    file.Write(" ");
                                    file.Write("Start Too Long");
                                    file.Write(" ");
                                }
                            }
                            catch { }
                        }

                        try
                        {
                            using (System.IO.StreamWriter file = System.IO.File.AppendText(playbackFileResultStream))
                            {
                                file.Write(resultStream);
                            }
                        }
                        catch { }

                        // Too long but has a start, let the decoder know first
                        if (resultStream.EndsWith("\n") == false)
                        {
                            try
                            {
                                using (System.IO.StreamWriter file = System.IO.File.AppendText(playbackFileResultStream))
                                {
                                    file.Write(" ");
                                    file.Write("End Too Long");
                                    file.Write(" ");
                                }
                            }
                            catch { }
                        }

                        lastLineNew = resultStream;
                    }
                }
            }
        }
        #endregion


        #region SM Plugin class

        /// <summary>
        /// Opens the telemetry shared block on demand, copies a consistent snapshot of it and
        /// decodes that snapshot into data. ReadFile_2_Buffer calls Open itself whenever the block
        /// is not open, so a later read after Close or after a failed open reopens it.
        /// </summary>
        class SMF_rFactor_Telemetry
        {
            Version readVersion = new Version(1, 0, 0, 1);  // How the plugin should read these buffers.

            // Local
            public bool isOpen = false;
            /// <summary>
            /// Scratch header that Cast_Header fills on every attempt, including packets rejected
            /// later; it is copied into data.header only when decoding completes.
            /// </summary>
            Header header = new Header();

            long smSize;
            MemoryMappedFile mmf;
            MemoryMappedViewAccessor accessor;
            MemoryMappedViewStream ViewStr;

            // Share Memory name
            string smName = "Local\\RaceHub_SMF_rFactor_Telemetry";

            // Struct
            public TelemInfoV2 data = new TelemInfoV2();

            /// <summary>
            /// Any failure, including the block not existing yet, leaves isOpen false, so the next
            /// read tries again.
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
            /// Does nothing unless open; disposes the view stream, the accessor and then the mapped
            /// file.
            /// </summary>
            public void Close()
            {
                if (isOpen)
                {
                    isOpen = false;
                    ViewStr.Dispose();
                    accessor.Dispose();
                    mmf.Dispose();
                }
            }

            // Read the whole block (header and data) into an array
            public byte[] ReadFile_2_Buffer(int byteLength)
            {
                // Copies the first byteLength bytes of the block, using the packet count at offset
                // 10 as a write marker. A count of 0 means nothing has been published yet. An odd
                // count above 1 means a write is in progress, and a count that differs after the
                // copy means the data changed during the read. Each of the last two costs a 1 ms
                // sleep and one of 10 tries; after 10 tries null is returned.
                if ((isOpen == false) && (Open() == false))
                    return null;

                // Make sure total size is there
                if (ViewStr.Length < byteLength || byteLength <= 0 || isOpen == false)
                    return null;

                byte[] buffer;
                int maxShortsLive = 10;
                while (maxShortsLive > 0) // Retry at most 10 times
                {
                    UInt64 packetPos = accessor.ReadUInt64(10);        // Packet at Pos 10

                    // Nothing written yet
                    if (packetPos == 0)
                        return null;

                    // If odd number, a write is in progress, wait
                    if ((packetPos % 2) != 0)
                    {
                        // A count of exactly 1 is odd but is read as if it were even.
                        if (packetPos > 1)
                        {
                            Thread.Sleep(1);
                            maxShortsLive--;
                            continue;
                        }
                    }

                    buffer = new byte[byteLength];
                    ViewStr.Position = 0;                   // version packetBegin
                    int read = ViewStr.Read(buffer, 0, byteLength);      // header.packetEnd
                    UInt64 packetPos2 = accessor.ReadUInt64(10);       //  if the value isnt the same, the data changed while reading.

                    // Data changed while reading, try again
                    if (packetPos != packetPos2)
                    {
                        Thread.Sleep(1);
                        maxShortsLive--;
                        continue;
                    }

                    // A short read returns null without retrying. A new array is allocated on each
                    // attempt, so a returned buffer is never changed by later reads.
                    if (read != byteLength)
                        return null; // Buffer ErrorOccurred

                    return buffer;
                }

                return null;
            }

            // We make a cast Header only and if there is do the cast
            public bool Cast_Header(byte[] buffer)
            {
                // Needs all 22 header bytes. It decodes them at the offsets given in Header, with
                // each version taken as four single bytes, then applies the version window check.
                if (buffer == null)
                    return false;

                // We cant do anything yet if not right size
                if (buffer.Length < 22)
                    return false;

                int countR = 0;
                header.plugInVersion = new Version(buffer[countR], buffer[countR + 1], buffer[countR + 2], buffer[countR + 3]);
                countR = countR + 4;
                header.backwardsCompatibleVersion = new Version(buffer[countR], buffer[countR + 1], buffer[countR + 2], buffer[countR + 3]);
                countR = countR + 4;
                header.sessionState = buffer[countR];
                countR = countR + 1;
                header.realTimeState = buffer[countR];
                countR = countR + 1;
                header.packetCount = BitConverter.ToUInt64(buffer, countR);
                countR = countR + 8;
                header.packetSize = BitConverter.ToInt32(buffer, countR);
                countR = countR + 4;

                // Old plugin with new game or new plugin with old game
                if (readVersion < header.backwardsCompatibleVersion)
                    return false;

                // New plugin with old game
                if (readVersion > header.plugInVersion)
                    return false;

                return true;
            }

            // If No Buffer Specified, we just read one. Notice though if it faults for any reason the header will not be filled.
            public bool CastData(byte[] buffer = null)
            {
                // With no buffer given, a fresh 802-byte snapshot is read; playback passes its own
                // buffer instead. Returns false and leaves data untouched when there is no buffer,
                // the buffer is short, the header check fails, the count is below 2 or the count
                // has already been decoded.
                if (buffer == null)
                    buffer = ReadFile_2_Buffer(802);

                if (buffer == null)
                    return false;

                // We cant do anything yet if not right size
                if (buffer.Length < 802)
                    return false;

                if (!Cast_Header(buffer))
                    return false;

                // The game is just starting server, we can back out.
                if (header.packetCount < 2)
                    return false;

                // Dont bother if we already have the data
                if (data.header.packetCount == header.packetCount)
                    return false;


                // Decoding runs strictly in field order, with countR advanced by each field's
                // width, and the offsets total exactly 802. The vehicle part ends at 298, the car
                // part at 402 and four 100-byte wheel blocks at 802. Adding or resizing a field
                // shifts every later offset.
                int countR = 22;                   // We have already read the header since we are here

                // ------------------------------------------------------
                // TelemInfoBase
                data.telemInfoBase.mDeltaTime = BitConverter.ToSingle(buffer, countR);
                countR = countR + 4;
                data.telemInfoBase.mLapNumber = BitConverter.ToInt32(buffer, countR);
                countR = countR + 4;
                data.telemInfoBase.mLapStartET = BitConverter.ToSingle(buffer, countR);
                countR = countR + 4;
                // Fixed 64-byte UTF-8 name fields, converted by Misc.UTF8_Array_2_String; the full
                // width is skipped whatever the text length.
                data.telemInfoBase.mVehicleName = Misc.UTF8_Array_2_String(buffer, countR, 64);
                countR = countR + 64;
                data.telemInfoBase.mTrackName = Misc.UTF8_Array_2_String(buffer, countR, 64);
                countR = countR + 64;
                data.telemInfoBase.mPos.x = BitConverter.ToSingle(buffer, countR);
                countR = countR + 4;
                data.telemInfoBase.mPos.y = BitConverter.ToSingle(buffer, countR);
                countR = countR + 4;
                data.telemInfoBase.mPos.z = BitConverter.ToSingle(buffer, countR);
                countR = countR + 4;
                data.telemInfoBase.mLocalVel.x = BitConverter.ToSingle(buffer, countR);
                countR = countR + 4;
                data.telemInfoBase.mLocalVel.y = BitConverter.ToSingle(buffer, countR);
                countR = countR + 4;
                data.telemInfoBase.mLocalVel.z = BitConverter.ToSingle(buffer, countR);
                countR = countR + 4;
                data.telemInfoBase.mLocalAccel.x = BitConverter.ToSingle(buffer, countR);
                countR = countR + 4;
                data.telemInfoBase.mLocalAccel.y = BitConverter.ToSingle(buffer, countR);
                countR = countR + 4;
                data.telemInfoBase.mLocalAccel.z = BitConverter.ToSingle(buffer, countR);
                countR = countR + 4;
                data.telemInfoBase.mOriX.x = BitConverter.ToSingle(buffer, countR);
                countR = countR + 4;
                data.telemInfoBase.mOriX.y = BitConverter.ToSingle(buffer, countR);
                countR = countR + 4;
                data.telemInfoBase.mOriX.z = BitConverter.ToSingle(buffer, countR);
                countR = countR + 4;
                data.telemInfoBase.mOriY.x = BitConverter.ToSingle(buffer, countR);
                countR = countR + 4;
                data.telemInfoBase.mOriY.y = BitConverter.ToSingle(buffer, countR);
                countR = countR + 4;
                data.telemInfoBase.mOriY.z = BitConverter.ToSingle(buffer, countR);
                countR = countR + 4;
                data.telemInfoBase.mOriZ.x = BitConverter.ToSingle(buffer, countR);
                countR = countR + 4;
                data.telemInfoBase.mOriZ.y = BitConverter.ToSingle(buffer, countR);
                countR = countR + 4;
                data.telemInfoBase.mOriZ.z = BitConverter.ToSingle(buffer, countR);
                countR = countR + 4;
                data.telemInfoBase.mLocalRot.x = BitConverter.ToSingle(buffer, countR);
                countR = countR + 4;
                data.telemInfoBase.mLocalRot.y = BitConverter.ToSingle(buffer, countR);
                countR = countR + 4;
                data.telemInfoBase.mLocalRot.z = BitConverter.ToSingle(buffer, countR);
                countR = countR + 4;
                data.telemInfoBase.mLocalRotAccel.x = BitConverter.ToSingle(buffer, countR);
                countR = countR + 4;
                data.telemInfoBase.mLocalRotAccel.y = BitConverter.ToSingle(buffer, countR);
                countR = countR + 4;
                data.telemInfoBase.mLocalRotAccel.z = BitConverter.ToSingle(buffer, countR);
                countR = countR + 4;
                data.telemInfoBase.mGear = BitConverter.ToInt32(buffer, countR);
                countR = countR + 4;
                data.telemInfoBase.mEngineRPM = BitConverter.ToSingle(buffer, countR);
                countR = countR + 4;
                data.telemInfoBase.mEngineWaterTemp = BitConverter.ToSingle(buffer, countR);
                countR = countR + 4;
                data.telemInfoBase.mEngineOilTemp = BitConverter.ToSingle(buffer, countR);
                countR = countR + 4;
                data.telemInfoBase.mClutchRPM = BitConverter.ToSingle(buffer, countR);
                countR = countR + 4;
                data.telemInfoBase.mUnfilteredThrottle = BitConverter.ToSingle(buffer, countR);
                countR = countR + 4;
                data.telemInfoBase.mUnfilteredBrake = BitConverter.ToSingle(buffer, countR);
                countR = countR + 4;
                data.telemInfoBase.mUnfilteredSteering = BitConverter.ToSingle(buffer, countR);
                countR = countR + 4;
                data.telemInfoBase.mUnfilteredClutch = BitConverter.ToSingle(buffer, countR);
                countR = countR + 4;
                data.telemInfoBase.mSteeringArmForce = BitConverter.ToSingle(buffer, countR);
                countR = countR + 4;

                //---------------------------------------------------------
                // TelemInfoV2
                data.mFuel = BitConverter.ToSingle(buffer, countR);
                countR = countR + 4;
                data.mEngineMaxRPM = BitConverter.ToSingle(buffer, countR);
                countR = countR + 4;
                data.mScheduledStops = buffer[countR];
                countR = countR + 1;
                data.mOverheating = BitConverter.ToBoolean(buffer, countR);
                countR = countR + 1;
                data.mDetached = BitConverter.ToBoolean(buffer, countR);
                countR = countR + 1;
                Array.Copy(buffer, countR, data.mDentSeverity, 0, data.mDentSeverity.Length);
                countR = countR + data.mDentSeverity.Length;

                // The byte after the dent array is stepped over (countR advances by 1) before the
                // impact fields are read.
                byte mWheel0_mDetached = buffer[countR];
                byte mWheel0_mExpansion = buffer[countR + 1];
                countR = countR + 1;

                data.mLastImpactET = BitConverter.ToSingle(buffer, countR);
                countR = countR + 4;
                data.mLastImpactMagnitude = BitConverter.ToSingle(buffer, countR);
                countR = countR + 4;
                data.mLastImpactPos.x = BitConverter.ToSingle(buffer, countR);
                countR = countR + 4;
                data.mLastImpactPos.y = BitConverter.ToSingle(buffer, countR);
                countR = countR + 4;
                data.mLastImpactPos.z = BitConverter.ToSingle(buffer, countR);
                countR = countR + 4;
                Array.Copy(buffer, countR, data.mExpansion, 0, data.mExpansion.Length);
                countR = countR + data.mExpansion.Length;

                // We copy wheel from left to right, first front then rear.
                for (int i = 0; i < 4; i++)
                {
                    // Wheel entries are created on first use and reused afterwards, in the order
                    // front left, front right, rear left, rear right.
                    if (data.mWheel[i] == null)
                        data.mWheel[i] = new TelemWheelV2();

                    data.mWheel[i].telemWheel.mRotation = BitConverter.ToSingle(buffer, countR);
                    countR = countR + 4;
                    data.mWheel[i].telemWheel.mSuspensionDeflection = BitConverter.ToSingle(buffer, countR);
                    countR = countR + 4;
                    data.mWheel[i].telemWheel.mRideHeight = BitConverter.ToSingle(buffer, countR);
                    countR = countR + 4;
                    data.mWheel[i].telemWheel.mTireLoad = BitConverter.ToSingle(buffer, countR);
                    countR = countR + 4;
                    data.mWheel[i].telemWheel.mLateralForce = BitConverter.ToSingle(buffer, countR);
                    countR = countR + 4;
                    data.mWheel[i].telemWheel.mGripFract = BitConverter.ToSingle(buffer, countR);
                    countR = countR + 4;
                    data.mWheel[i].telemWheel.mBrakeTemp = BitConverter.ToSingle(buffer, countR);
                    countR = countR + 4;
                    data.mWheel[i].telemWheel.mPressure = BitConverter.ToSingle(buffer, countR);
                    countR = countR + 4;
                    data.mWheel[i].telemWheel.mTemperature[0] = BitConverter.ToSingle(buffer, countR);
                    countR = countR + 4;
                    data.mWheel[i].telemWheel.mTemperature[1] = BitConverter.ToSingle(buffer, countR);
                    countR = countR + 4;
                    data.mWheel[i].telemWheel.mTemperature[2] = BitConverter.ToSingle(buffer, countR);
                    countR = countR + 4;
                    data.mWheel[i].mWear = BitConverter.ToSingle(buffer, countR);
                    countR = countR + 4;
                    data.mWheel[i].mTerrainName = Misc.UTF8_Array_2_String(buffer, countR, 16);
                    countR = countR + 16;
                    data.mWheel[i].mSurfaceType = buffer[countR];
                    countR = countR + 1;
                    data.mWheel[i].mFlat = BitConverter.ToBoolean(buffer, countR);
                    countR = countR + 1;
                    data.mWheel[i].mDetached = BitConverter.ToBoolean(buffer, countR);
                    countR = countR + 1;

                    // One more byte is stepped over before each wheel's 32 expansion bytes.
                    byte mWheel_mExpansion = buffer[countR + 1];
                    countR = countR + 1;

                    Array.Copy(buffer, countR, data.mWheel[i].mExpansion, 0, data.mWheel[i].mExpansion.Length);
                    countR = countR + data.mWheel[i].mExpansion.Length;
                }

                // Assigning the header last means data.header.packetCount changes only after a
                // full decode. Header is a struct, so this copies it, and later Cast_Header calls
                // do not alter data.header.
                data.header = header;

                return true;
            }
        }

        /// <summary>
        /// Same open, snapshot and version handling as the telemetry reader, for the 28250-byte
        /// scoring block. Two things differ: the read buffer is reused between calls, and the
        /// vehicle list and result stream sit at positions that depend on header values.
        /// </summary>
        class SMF_rFactor_Score
        {
            Version readVersion = new Version(1, 0, 0, 1);  // How the plugin should read these buffers.

            public bool isOpen = false;
            private Header header = new Header();

            // Local
            long smSize;
            MemoryMappedFile mmf;
            MemoryMappedViewAccessor accessor;
            MemoryMappedViewStream ViewStr;
            /// <summary>
            /// Returned to the caller directly, so its content is overwritten by the next read.
            /// RecordClass writes it to disk, and CastData decodes it, before any further read.
            /// </summary>
            byte[] reusableReadBuffer;

            // Share Memory name
            string smName = "Local\\RaceHub_SMF_rFactor_Score";

            // Struct
            public ScoringInfoV2 data = new ScoringInfoV2();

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
                if (isOpen)
                {
                    isOpen = false;
                    ViewStr.Dispose();
                    accessor.Dispose();
                    mmf.Dispose();
                }
            }

            // Read the whole block (header and data) into an array
            public byte[] ReadFile_2_Buffer(int byteLength)
            {
                // Same marker protocol as the telemetry reader: 0 means nothing yet, an odd count
                // above 1 means a write is in progress, and a count that changes during the copy
                // means a retry, up to 10 tries 1 ms apart.
                if ((isOpen == false) && (Open() == false))
                    return null;

                // Make sure total size is there
                if (ViewStr.Length < byteLength || byteLength <= 0 || isOpen == false)
                    return null;

                // Reallocated only when a different length is requested than last time.
                if (reusableReadBuffer == null || reusableReadBuffer.Length != byteLength)
                {
                    reusableReadBuffer = new byte[byteLength];
                }

                int maxShortsLive = 10;
                while (maxShortsLive > 0) // Retry at most 10 times
                {
                    UInt64 packetPos = accessor.ReadUInt64(10);        // Packet at Pos 10

                    // Nothing written yet
                    if (packetPos == 0)
                        return null;

                    // If odd number, a write is in progress, wait
                    if ((packetPos % 2) != 0 && packetPos > 1)
                    {
                        Thread.Sleep(1);
                        maxShortsLive--;
                        continue;
                    }

                    ViewStr.Position = 0;                   // version packetBegin
                    int read = ViewStr.Read(reusableReadBuffer, 0, byteLength);      // header.packetEnd
                    UInt64 packetPos2 = accessor.ReadUInt64(10);       //  if the value isnt the same, the data changed while reading.

                    // Data changed while reading, try again
                    if (packetPos != packetPos2)
                    {
                        Thread.Sleep(1);
                        maxShortsLive--;
                        continue;
                    }

                    if (read != byteLength)
                        return null; // Buffer ErrorOccurred

                    return reusableReadBuffer;
                }

                return null;
            }

            // We make a cast Header only and if there is do the cast
            public bool Cast_Header(byte[] buffer)
            {
                // Identical to the telemetry header decode, including the version window check.
                if (buffer == null)
                    return false;

                // We cant do anything yet if not right size
                if (buffer.Length < 22)
                    return false;

                int countR = 0;
                header.plugInVersion = new Version(buffer[countR], buffer[countR + 1], buffer[countR + 2], buffer[countR + 3]);
                countR = countR + 4;
                header.backwardsCompatibleVersion = new Version(buffer[countR], buffer[countR + 1], buffer[countR + 2], buffer[countR + 3]);
                countR = countR + 4;
                header.sessionState = buffer[countR];
                countR = countR + 1;
                header.realTimeState = buffer[countR];
                countR = countR + 1;
                header.packetCount = BitConverter.ToUInt64(buffer, countR);
                countR = countR + 8;
                header.packetSize = BitConverter.ToInt32(buffer, countR);
                countR = countR + 4;

                // Old plugin with new game or new plugin with old game
                if (readVersion < header.backwardsCompatibleVersion)
                    return false;

                // New plugin with old game
                if (readVersion > header.plugInVersion)
                    return false;

                return true;
            }

            // If No Buffer Specified, we just read one. Notice though if it faults for any reason the header will not be filled.
            public bool CastData(byte[] buffer = null)
            {
                // Reads a 28250-byte snapshot when no buffer is given; the rejection rules match
                // the telemetry CastData.
                if (buffer == null)
                    buffer = ReadFile_2_Buffer(28250);

                if (buffer == null)
                    return false;

                // We cant do anything yet if not right size
                if (buffer.Length < 28250)
                    return false;

                if (!Cast_Header(buffer))
                    return false;

                // The game is just starting server, we can back out.
                if (header.packetCount < 2)
                    return false;

                // Dont bother if we already have the data
                if (data.header.packetCount == header.packetCount)
                    return false;

                // Two counts follow the header, so the scoring section begins at offset 30. A
                // packetSize or VehicleScoringInfoSize of 0 or below rejects the packet, and a
                // vehicle count of 0 or below is taken to mean no track is loaded yet.
                int countR = 22;                   // We have already read the header since we are here

                // ------------------------------------------------------
                // ScoringInf.V2
                data.currVehicleCount = BitConverter.ToInt32(buffer, countR);
                countR = countR + 4;
                data.VehicleScoringInfoSize = BitConverter.ToInt32(buffer, countR);
                countR = countR + 4;

                // Corrupt file
                if (header.packetSize <= 0 || data.VehicleScoringInfoSize <= 0)
                    return false;

                // Track not locked yet
                if (data.currVehicleCount <= 0)
                    return false;

                // Byte position of the result stream length, after the fixed size vehicle array
                int scoringInfoPos = countR + header.packetSize;
                // The result stream length sits packetSize bytes past offset 30, followed by a
                // full 60-slot vehicle area. Example: a packetSize of 500 and an entry size of 400
                // put it at 30 + 500 + 24000 = 24530.
                int maxVehicles = (data.VehicleScoringInfoSize * 60);
                int resultStreamLengthPos = scoringInfoPos + maxVehicles;

                // Scoring Info
                data.scoringInfoBase.mTrackName = Misc.UTF8_Array_2_String(buffer, countR, 64);
                countR = countR + 64;
                data.scoringInfoBase.mSession = BitConverter.ToInt32(buffer, countR);
                countR = countR + 4;
                data.scoringInfoBase.mCurrentET = BitConverter.ToSingle(buffer, countR);
                countR = countR + 4;
                data.scoringInfoBase.mEndET = BitConverter.ToSingle(buffer, countR);
                countR = countR + 4;
                data.scoringInfoBase.mMaxLaps = BitConverter.ToInt32(buffer, countR);
                countR = countR + 4;
                data.scoringInfoBase.mLapDist = BitConverter.ToSingle(buffer, countR);
                countR = countR + 4;
                data.scoringInfoBase.mResultsStreamOriginalPointer = BitConverter.ToInt32(buffer, countR);
                countR = countR + 4;
                data.scoringInfoBase.mNumVehicles = BitConverter.ToInt32(buffer, countR);
                countR = countR + 4;

                // Expanded for v2 -----------------------------
                data.mGamePhase = buffer[countR];
                countR = countR + 1;
                // Signed single-byte fields are cast from the raw byte, so a stored 0xFF reads as
                // -1.
                data.mYellowFlagState = (sbyte)buffer[countR];
                countR = countR + 1;
                data.mSectorFlag[0] = (sbyte)buffer[countR];
                countR = countR + 1;
                data.mSectorFlag[1] = (sbyte)buffer[countR];
                countR = countR + 1;
                data.mSectorFlag[2] = (sbyte)buffer[countR];
                countR = countR + 1;
                data.mStartLight = buffer[countR];
                countR = countR + 1;
                data.mNumRedLights = buffer[countR];
                countR = countR + 1;
                data.mInRealtime = BitConverter.ToBoolean(buffer, countR);
                countR = countR + 1;
                data.mPlayerName = Misc.UTF8_Array_2_String(buffer, countR, 32);
                countR = countR + 32;
                data.mPlrFileName = Misc.UTF8_Array_2_String(buffer, countR, 64);
                countR = countR + 64;

                // weather
                data.mDarkCloud = BitConverter.ToSingle(buffer, countR);
                countR = countR + 4;
                data.mRaining = BitConverter.ToSingle(buffer, countR);
                countR = countR + 4;
                data.mAmbientTemp = BitConverter.ToSingle(buffer, countR);
                countR = countR + 4;
                data.mTrackTemp = BitConverter.ToSingle(buffer, countR);
                countR = countR + 4;
                data.mWind.x = BitConverter.ToSingle(buffer, countR);
                countR = countR + 4;
                data.mWind.y = BitConverter.ToSingle(buffer, countR);
                countR = countR + 4;
                data.mWind.z = BitConverter.ToSingle(buffer, countR);
                countR = countR + 4;
                data.mOnPathWetness = BitConverter.ToSingle(buffer, countR);
                countR = countR + 4;
                data.mOffPathWetness = BitConverter.ToSingle(buffer, countR);
                countR = countR + 4;
                Array.Copy(buffer, countR, data.mExpansion, 0, data.mExpansion.Length);
                countR = countR + data.mExpansion.Length;

                // Vehicle information
                data.mVehicleOriginalPointer = BitConverter.ToInt32(buffer, countR);
                countR = countR + 4;

                // Entries are read back to back from offset 522, 428 bytes each as decoded here
                // and independent of VehicleScoringInfoSize; only the first currVehicleCount slots
                // are filled.
                for (int i = 0; i < data.currVehicleCount; i++)
                {
                    if (data.VehArray[i] == null)
                        data.VehArray[i] = new VehicleScoringInfoV2();

                    data.VehArray[i].vehicleScoringInfo.mDriverName = Misc.UTF8_Array_2_String(buffer, countR, 32); // Normal
                    countR = countR + 32;
                    data.VehArray[i].vehicleScoringInfo.mVehicleName = Misc.UTF8_Array_2_String(buffer, countR, 64);
                    countR = countR + 64;
                    data.VehArray[i].vehicleScoringInfo.mTotalLaps = BitConverter.ToInt16(buffer, countR);
                    countR = countR + 2;
                    data.VehArray[i].vehicleScoringInfo.mSector = (sbyte)buffer[countR];
                    countR = countR + 1;
                    data.VehArray[i].vehicleScoringInfo.mFinishStatus = (sbyte)buffer[countR];
                    countR = countR + 1;
                    data.VehArray[i].vehicleScoringInfo.mLapDist = BitConverter.ToSingle(buffer, countR);
                    countR = countR + 4;
                    data.VehArray[i].vehicleScoringInfo.mPathLateral = BitConverter.ToSingle(buffer, countR);
                    countR = countR + 4;
                    data.VehArray[i].vehicleScoringInfo.mTrackEdge = BitConverter.ToSingle(buffer, countR);
                    countR = countR + 4;
                    data.VehArray[i].vehicleScoringInfo.mBestSector1 = BitConverter.ToSingle(buffer, countR);
                    countR = countR + 4;
                    data.VehArray[i].vehicleScoringInfo.mBestSector2 = BitConverter.ToSingle(buffer, countR);
                    countR = countR + 4;
                    data.VehArray[i].vehicleScoringInfo.mBestLapTime = BitConverter.ToSingle(buffer, countR);
                    countR = countR + 4;
                    data.VehArray[i].vehicleScoringInfo.mLastSector1 = BitConverter.ToSingle(buffer, countR);
                    countR = countR + 4;
                    data.VehArray[i].vehicleScoringInfo.mLastSector2 = BitConverter.ToSingle(buffer, countR);
                    countR = countR + 4;
                    data.VehArray[i].vehicleScoringInfo.mLastLapTime = BitConverter.ToSingle(buffer, countR);
                    countR = countR + 4;
                    data.VehArray[i].vehicleScoringInfo.mCurSector1 = BitConverter.ToSingle(buffer, countR);
                    countR = countR + 4;
                    data.VehArray[i].vehicleScoringInfo.mCurSector2 = BitConverter.ToSingle(buffer, countR);
                    countR = countR + 4;
                    data.VehArray[i].vehicleScoringInfo.mNumPitstops = BitConverter.ToInt16(buffer, countR);
                    countR = countR + 2;
                    data.VehArray[i].vehicleScoringInfo.mNumPenalties = BitConverter.ToInt16(buffer, countR);
                    countR = countR + 2;

                    data.VehArray[i].mIsPlayer = BitConverter.ToBoolean(buffer, countR);
                    countR = countR + 1;
                    data.VehArray[i].mControl = (sbyte)buffer[countR];
                    countR = countR + 1;

                    data.VehArray[i].mInPits = BitConverter.ToBoolean(buffer, countR);
                    countR = countR + 1;
                    data.VehArray[i].mPlace = buffer[countR];
                    countR = countR + 1;
                    data.VehArray[i].mVehicleClass = Misc.UTF8_Array_2_String(buffer, countR, 32);
                    countR = countR + 32;

                    // Dash Indicators
                    data.VehArray[i].mTimeBehindNext = BitConverter.ToSingle(buffer, countR);
                    countR = countR + 4;
                    data.VehArray[i].mLapsBehindNext = BitConverter.ToInt32(buffer, countR);
                    countR = countR + 4;
                    data.VehArray[i].mTimeBehindLeader = BitConverter.ToSingle(buffer, countR);
                    countR = countR + 4;
                    data.VehArray[i].mLapsBehindLeader = BitConverter.ToInt32(buffer, countR);
                    countR = countR + 4;
                    data.VehArray[i].mLapStartET = BitConverter.ToSingle(buffer, countR);
                    countR = countR + 4;

                    // Position and derivatives
                    data.VehArray[i].mPos.x = BitConverter.ToSingle(buffer, countR);
                    countR = countR + 4;
                    data.VehArray[i].mPos.y = BitConverter.ToSingle(buffer, countR);
                    countR = countR + 4;
                    data.VehArray[i].mPos.z = BitConverter.ToSingle(buffer, countR);
                    countR = countR + 4;
                    data.VehArray[i].mLocalVel.x = BitConverter.ToSingle(buffer, countR);
                    countR = countR + 4;
                    data.VehArray[i].mLocalVel.y = BitConverter.ToSingle(buffer, countR);
                    countR = countR + 4;
                    data.VehArray[i].mLocalVel.z = BitConverter.ToSingle(buffer, countR);
                    countR = countR + 4;
                    data.VehArray[i].mLocalAccel.x = BitConverter.ToSingle(buffer, countR);
                    countR = countR + 4;
                    data.VehArray[i].mLocalAccel.y = BitConverter.ToSingle(buffer, countR);
                    countR = countR + 4;
                    data.VehArray[i].mLocalAccel.z = BitConverter.ToSingle(buffer, countR);
                    countR = countR + 4;

                    // Orientation and derivatives
                    data.VehArray[i].mOriX.x = BitConverter.ToSingle(buffer, countR);
                    countR = countR + 4;
                    data.VehArray[i].mOriX.y = BitConverter.ToSingle(buffer, countR);
                    countR = countR + 4;
                    data.VehArray[i].mOriX.z = BitConverter.ToSingle(buffer, countR);
                    countR = countR + 4;
                    data.VehArray[i].mOriY.x = BitConverter.ToSingle(buffer, countR);
                    countR = countR + 4;
                    data.VehArray[i].mOriY.y = BitConverter.ToSingle(buffer, countR);
                    countR = countR + 4;
                    data.VehArray[i].mOriY.z = BitConverter.ToSingle(buffer, countR);
                    countR = countR + 4;
                    data.VehArray[i].mOriZ.x = BitConverter.ToSingle(buffer, countR);
                    countR = countR + 4;
                    data.VehArray[i].mOriZ.y = BitConverter.ToSingle(buffer, countR);
                    countR = countR + 4;
                    data.VehArray[i].mOriZ.z = BitConverter.ToSingle(buffer, countR);
                    countR = countR + 4;
                    data.VehArray[i].mLocalRot.x = BitConverter.ToSingle(buffer, countR);
                    countR = countR + 4;
                    data.VehArray[i].mLocalRot.y = BitConverter.ToSingle(buffer, countR);
                    countR = countR + 4;
                    data.VehArray[i].mLocalRot.z = BitConverter.ToSingle(buffer, countR);
                    countR = countR + 4;
                    data.VehArray[i].mLocalRotAccel.x = BitConverter.ToSingle(buffer, countR);
                    countR = countR + 4;
                    data.VehArray[i].mLocalRotAccel.y = BitConverter.ToSingle(buffer, countR);
                    countR = countR + 4;
                    data.VehArray[i].mLocalRotAccel.z = BitConverter.ToSingle(buffer, countR);
                    countR = countR + 4;


                    Array.Copy(buffer, countR, data.VehArray[i].mExpansion, 0, data.VehArray[i].mExpansion.Length);
                    countR = countR + data.VehArray[i].mExpansion.Length;

                }

                // Continue reading after the full vehicle array
                int newReadPointer = resultStreamLengthPos;

                // Recreate ResultStreamLength
                data.resultStreamLength = BitConverter.ToInt32(buffer, newReadPointer);
                newReadPointer = newReadPointer + 4;

                // Results Stream
                if (data.resultStreamLength > 0)
                {
                    // The stream is taken as resultStreamLength bytes of UTF-8 starting right
                    // after the 4-byte length field.
                    data.resultStream = Misc.UTF8_Array_2_String(buffer, newReadPointer, data.resultStreamLength);
                }
                else
                {
                    data.resultStream = "";
                }

                // As with telemetry, the header is copied last, so a packet that throws part way
                // through is decoded again on the next pass.
                data.header = header;

                return true;
            }
        }

        #endregion

        // Declare Class Private variables ===========================================================================================================
        private ulong lastTelPacketCount = 1;
        /// <summary>
        /// Both counts start at 1, and Reset sets them back to 1. Because the loop only compares
        /// counts above 1, the first accepted packet of each stream is always treated as new.
        /// </summary>
        private ulong lastScorePacketCount = 1;

        /// <summary>
        /// True after Reset, so the first packet before the start pushes the race length even when
        /// the unlimited flags have not changed.
        /// </summary>
        private bool setLength = true;

    }
}
