/*
 * Polls a named memory-mapped telemetry block, decodes each consistent snapshot into one flat
 * struct, and pushes timing, driver, car-state and energy values into GlobalSimData. The
 * constructor itself runs the polling loop and returns only when SimConnect.SimRunning reports the
 * process gone, or at once if the Sim_ID is not one of three accepted values. Each pass reads the
 * header through the nested memory class and uses its game, session and race states to skip, pause
 * or schedule a reset. It then parses the full frame with CastData and hands it to ProcessData.
 * Reset and ProcessData share the class fields as per-session state, so Reset runs first whenever
 * a session boundary is seen.
 */
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.Services.Helpers;
using Race_Hub_Scripts.Services.SimData;
using IniParser;
using IniParser.Model;
using MenuHandling.DialogBoxes;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Threading;

namespace Assets.Race_Hub_Scripts.Services.SimData.GameClasses
{
    /// <summary>
    /// Constructing an instance blocks the calling thread for as long as the sim process runs, so
    /// it has to be created on a thread that can wait that long. All working state lives in
    /// instance fields that ProcessData and Reset read and rewrite on every frame; nothing here is
    /// guarded for use from several threads at once.
    /// </summary>
    public class pCARS_23_AMS_2
    {
        //=================================/Fields/=================================
        #region Fields

        //------------/Settings/-------------
        private const int SHARED_MEMORY_VERSION = 9;
        private const int STRING_LENGTH_MAX = 64;
        /// <summary>
        /// Length of every per-participant array CastData builds, and also the starting byte width
        /// of each fixed-width string field. All 64 participant slots are parsed even when
        /// mNumParticipants is smaller; ProcessData bounds its own loops by mNumParticipants.
        /// </summary>
        private const int STORED_PARTICIPANTS_MAX = 64;
        /// <summary>
        /// Byte width of each of the four tyre compound name fields, which CastData switches to
        /// after the brake bias and turbo values.
        /// </summary>
        private const int TYRE_COMPOUND_NAME_LENGTH_MAX = 40;

        //------------/Globals/-------------
        private Dictionary<int, CarData> originalCarDataDict;
        private Dictionary<int, CarData> currentCarDataDict;
        /// <summary>
        /// Set by the constructor only for accepted IDs; later used as the folder name for the
        /// energy INI, as the sim label in the car/track change message and to enable the pit
        /// limiter LED only for Sim_ID.AMS_2.
        /// </summary>
        private Sim_ID simID;

        //------------/Sim-Data/-------------
        private int MyCar_idx;
        /// <summary>
        /// Most recent decoded frame. Its arrays stay null until CastData completes a full read,
        /// which is why ProcessData checks each array before use; a rejected read leaves the struct
        /// untouched, so the previous frame's values stay in place.
        /// </summary>
        private SlightlyMad_extended data = new SlightlyMad_extended();
        /// <summary>
        /// Latest header read by GetHeader. Its mSequenceNumber is copied at the top of each loop
        /// pass before GetHeader overwrites it, giving the previous frame's counter for the
        /// unchanged-frame test.
        /// </summary>
        private Header header = new Header();
        /// <summary>
        /// Owns the mapping handles for the whole lifetime of the loop; the constructor opens it
        /// lazily and closes it only after the loop ends.
        /// </summary>
        private SharedMemory_New_Test MappedFile = new SharedMemory_New_Test("$pcars2$");
        /// <summary>
        /// Integer form of the SessionState last handled by the session switch in ProcessData.
        /// Reset sets it to 0, which is INVALID, so the next frame always re-enters that switch and
        /// republishes the names.
        /// </summary>
        private int SessionID;
        /// <summary>
        /// Display label sent to GlobalSimData. It is also compared with "Race" to decide whether a
        /// disqualification is flagged as happening outside the race.
        /// </summary>
        private String Session = "";
        /// <summary>
        /// Both start at their MAX members, which no accepted header can carry, so the first valid
        /// frame always counts as a change and schedules a reset.
        /// </summary>
        private SessionState LastValidSessState = SessionState.MAX;
        private RaceState LastValidRaceState = RaceState.RACESTATE_MAX;
        /// <summary>
        /// Null means no brake bias has been seen since the last Reset; ProcessData uses that to
        /// publish the first value without raising a brake bias change event.
        /// </summary>
        private LastValues lastValues;
        private int Last_Received_Tks = Environment.TickCount;

        /// <summary>
        /// Event time remaining captured by Reset. It is zero when that reading fell outside 0 to
        /// 90000, and then Elapsedtime is never derived from it until the next reset.
        /// </summary>
        private float TLeftAtStart;
        /// <summary>
        /// Last event time remaining; ProcessData treats a rise of more than 0.5 above this value
        /// as a restarted clock and resets.
        /// </summary>
        private double TimeLeft;
        private double Elapsedtime;

        private double Kers_percent;
        private double Bat_Lvl;
        private double E_LapUsed;
        private double E_LapUsed_Percent;
        private int E_LapLeft;
        private double E_LapLeft_Percent;
        private double Kers_Avail;
        /// <summary>
        /// Sum of every drop in mBoostAmount since Reset; MaxEnergy minus this sum gives the
        /// available energy published each frame.
        /// </summary>
        private double Kers_Used;
        /// <summary>
        /// Previous boost reading, compared with the current mBoostAmount each frame; its first
        /// value is chosen by the energy check in ProcessData right after a reset.
        /// </summary>
        private double Old_Kers;
        /// <summary>
        /// True from the first drop of a boost phase until the boost rises again, so one boost use
        /// decrements Push2Pass_Left once rather than on every frame of the drop.
        /// </summary>
        private bool Push2Pass_Active;
        /// <summary>
        /// Loaded once per reset by Load_CarEnergy; a MaxEnergy above zero is what selects the
        /// energy branch in ProcessData.
        /// </summary>
        private CarEnergy EnergyObject;

        //------------/Flags/-------------
        private bool isLaodedP_best;
        /// <summary>
        /// Cleared by Reset so the energy configuration is reloaded for whichever car the next
        /// processed frame names.
        /// </summary>
        private bool isKersChecked;
        /// <summary>
        /// Set only on the last line of ProcessData, so any early return leaves it false and the
        /// loop runs CheckPaused instead of publishing the frame.
        /// </summary>
        private bool refreshLCD;
        /// <summary>
        /// Starts true so the first processed frame runs Reset. The loop sets it on session
        /// changes, on selected race-state changes and on a restarting game state; Reset clears it.
        /// </summary>
        private bool reset = true;

        /// <summary>
        /// Has to be filled before Load_CarEnergy runs, because the INI lookup matches its Car key
        /// against this value; ProcessData sets it in the block just ahead of the energy check.
        /// </summary>
        private String CarName;
        private String CarClass;
        private String TrackName;

        //------------/INI/-------------
        private IniParser.FileIniDataParser parser = new IniParser.FileIniDataParser();

        //------------/.NET/-------------
        private DateTime lastReceivedDate;

        #endregion Fields
        //==================================/End/==================================



        //===============================/Constructor/===============================
        #region Constructor

        public pCARS_23_AMS_2(List<String> ProcessNames, Sim_ID ID)
        {
            // Any other Sim_ID leaves the object unconfigured and returns immediately, without
            // touching the connection state or the mapping.
            if (ID != Sim_ID.AMS_2 && ID != Sim_ID.pCARS_2 && ID != Sim_ID.pCARS_3)
                return;

            simID = ID;
            reset = true;
            refreshLCD = false;

            CarName = "";
            TrackName = "";
            // Driver slots are keyed by driver ID; the dictionaries start empty here and are
            // replaced again by every Reset.
            originalCarDataDict = new Dictionary<int, CarData>();
            currentCarDataDict = new Dictionary<int, CarData>();

            Last_Received_Tks = Environment.TickCount;



            bool isRecording = false;
            bool onlyRecording = false;
            string outputFolder = "";
            string fullDataFileName = "";
            string dataFile = "";
            Int32 LastLogTime = 0;
            bool tryToPlayBack = false;
            byte[] readBuffer = new byte[24576]; //BUFFER_SIZE;
            long fPos = 0;


            if (isRecording || onlyRecording)
            {
                DateTime dt = DateTime.Now;
                string fileName = dt.ToString("yyyy-MM-dd_(HH.mm)") + ".bin";
                string folderName = outputFolder;
                fullDataFileName = folderName + fileName;

                if (!Directory.Exists(outputFolder))
                {
                    Directory.CreateDirectory(outputFolder);
                }
            }

            // The moment of the last published frame. CheckPaused measures the pause timeout from
            // here, so starting it now gives the game the full timeout before the state flips to
            // Paused.
            lastReceivedDate = DateTime.Now;
            GlobalData.SetConnectionState(ConnectionState.Initializing);
            DateTime lastLoop = DateTime.Now;
            // Target period of each pass in milliseconds. If a pass starts 4 ms after the previous
            // one, the loop sleeps 6 ms first; a pass that already took 10 ms or more does not
            // sleep at all.
            float estimatedLoopTime = 10F;
            // The loop is the real lifetime of this object: it ends only when
            // SimConnect.SimRunning returns false for the given process names, and the constructor
            // returns right after that.
            while (SimConnect.SimRunning(ProcessNames, simID))
            {
                double differenceLoop = (DateTime.Now - lastLoop).TotalMilliseconds;
                if (differenceLoop < estimatedLoopTime)
                    Thread.Sleep((int)(estimatedLoopTime - differenceLoop));

                lastLoop = DateTime.Now;

                // Any exception thrown while reading or processing one frame is recorded through
                // GlobalSimData and the loop carries on with the next pass, so a single bad frame
                // does not stop polling.
                try
                {
                    // Captured before GetHeader replaces the header, so it holds the previous
                    // frame's sequence value for the unchanged-frame comparison below.
                    uint lastReceivedSequence = header.mSequenceNumber;

                    if (isRecording || onlyRecording)
                    {
                        if (MappedFile.isOpen)
                        {
                            if (LastLogTime + 50 < Environment.TickCount)
                            {
                                test re = MappedFile.ReadFile_2_Buffer(MappedFile.frameSize);
                                if (re != null)
                                {
                                    using (FileStream WriteStream = new FileStream(fullDataFileName, FileMode.Append))
                                        WriteStream.Write(re.buffer, 0, re.buffer.Length);
                                }
                            }
                        }
                        else
                        {
                            MappedFile.Open();
                        }

                        if (onlyRecording)
                        {
                            continue;
                        }
                    }

                    if (tryToPlayBack)
                    {
                        Thread.Sleep(10);
                        using (FileStream WriteStream = new FileStream(dataFile, FileMode.Open))
                        {
                            if (fPos + readBuffer.Length < WriteStream.Length)
                            {
                                WriteStream.Position = fPos;
                                WriteStream.Read(readBuffer, 0, readBuffer.Length);
                                fPos = WriteStream.Position;
                            }
                            else
                            {
                                break;
                            }
                        }
                        MappedFile.CastData(ref data, readBuffer);
                        if (data.mSequenceNumber <= 0)
                            continue;
                        if (lastReceivedSequence == data.mSequenceNumber)
                            continue;
                    }

                    // While the mapping is not open, the else branch retries Open on every pass
                    // and reports Initializing; after the first attempt Open sleeps a second per
                    // try, which slows the loop while the game is absent.
                    if (MappedFile.isOpen || tryToPlayBack)
                    {
                        if (tryToPlayBack)
                            header = data.header;
                        else
                            MappedFile.GetHeader(ref header);

                        //Check if we are connected
                        if (header.mSequenceNumber <= 0)
                        {
                            // A zero counter is taken as no live data yet, so the frame is skipped
                            // and the state shown as Paused.
                            GlobalData.SetConnectionState(ConnectionState.Paused);
                            continue;
                        }

                        // Equal counters mean either nothing new was written or GetHeader rejected
                        // the read and left the header as it was; in both cases only the pause
                        // timeout is checked.
                        if (lastReceivedSequence == header.mSequenceNumber)
                        {
                            CheckPaused();
                            continue;
                        }


                        //Check if session is valid
                        if (header.mSessionState <= SessionState.INVALID || header.mSessionState >= SessionState.MAX ||
                            header.mRaceState <= RaceState.INVALID || header.mRaceState >= RaceState.RACESTATE_MAX ||
                            (header.mGameState != GameState.INGAME_PLAYING && header.mGameState != GameState.INGAME_INMENU_TIME_TICKING))
                        {
                            // Frames whose session or race state lies outside its enum's valid
                            // range, or whose game state is neither playing nor an in-game menu
                            // with time ticking, are skipped as Paused. A restarting game state
                            // additionally schedules a full reset for the next accepted frame.
                            if (header.mGameState == GameState.INGAME_RESTARTING)
                            {
                                reset = true;
                            }
                            GlobalData.SetConnectionState(ConnectionState.Paused);
                            continue;
                        }

                        // Race-state changes that reset are entering NOT_STARTED, or coming back
                        // to RACING from any later state such as FINISHED, which the enum order
                        // places above RACING. Others, for example NOT_STARTED to RACING, only
                        // update LastValidRaceState.
                        if (header.mRaceState != LastValidRaceState)
                        {
                            if (header.mRaceState == RaceState.NOT_STARTED)
                                reset = true;
                            if (LastValidRaceState > RaceState.RACING && header.mRaceState == RaceState.RACING)
                                reset = true;

                            LastValidRaceState = header.mRaceState;
                        }
                        // Every session-state change resets, including the step from FORMATION_LAP
                        // to RACE.
                        if (header.mSessionState != LastValidSessState)
                        {
                            reset = true;
                            LastValidSessState = header.mSessionState;
                        }

                        if (!tryToPlayBack)
                        {
                            // The full frame is parsed only after the header has passed every
                            // check. The reset has to come after this parse so Reset sees the new
                            // frame's sector count, time remaining and viewed participant.
                            MappedFile.CastData(ref data);
                        }

                        if (reset)
                        {
                            // Reset wipes GlobalSimData and the driver dictionaries, so
                            // ProcessData rebuilds every driver from this same frame.
                            Reset();
                        }

                        // ProcessData may return early at several points; only a run to its end
                        // sets refreshLCD.
                        ProcessData(); // Takes 1ms

                        // Only a frame that ran ProcessData to the end is published; the timestamp
                        // set here is what CheckPaused later compares against.
                        if (refreshLCD)
                        {
                            lastReceivedDate = DateTime.Now;
                            GlobalData.SetConnectionState(ConnectionState.Connected);
                            GlobalSimData.OnSimDataUpdated();
                            refreshLCD = false;
                        }
                        else
                        {
                            CheckPaused();
                        }
                    }
                    else
                    {
                        // Reached when the mapping has not been opened yet or an earlier Open
                        // failed; the next pass checks isOpen again.
                        GlobalData.SetConnectionState(ConnectionState.Initializing);
                        MappedFile.Open();
                    }
                }
                catch (Exception ex)
                {
                    GlobalSimData.AddException(ex);
                }
            }

            // Handles are released only on a normal loop exit; Close disposes objects that exist
            // only after a successful Open, hence the isOpen guard.
            if (MappedFile.isOpen)
                MappedFile.Close();

            // Off is set last, after the mapping is closed, once the process is no longer reported
            // as running.
            GlobalData.SetConnectionState(ConnectionState.Off);
        }

        /// <summary>
        /// Switches to Paused only once the time since the last published frame exceeds
        /// GlobalData.pauseTimeOut, so short gaps between frames keep the state Connected; nothing
        /// is set when it is already Paused.
        /// </summary>
        private void CheckPaused()
        {
            if (GlobalData.ConnectionInfo != ConnectionState.Paused && DateTime.Now - lastReceivedDate > GlobalData.pauseTimeOut)
                GlobalData.SetConnectionState(ConnectionState.Paused);
        }

        #endregion Constructor
        //==================================/End/==================================



        //================================/Process/================================
        #region Process

        public void ProcessData()
        {
            // CastData fills every array in one pass, so a null here means no full frame has been
            // decoded yet. Each check logs the missing key, tagged with the current stack frame's
            // location, and stops before any index is touched.
            if (data.mParticipantInfo == null)
            {
                GlobalSimData.AddKeyNotFount("mParticipantInfo", "null] @ " + new System.Diagnostics.StackFrame(0, true).GetFileLineNumber());
                return;
            }
            if (data.mRaceStates == null)
            {
                GlobalSimData.AddKeyNotFount("mRaceStates", "null] @ " + new System.Diagnostics.StackFrame(0, true).GetFileLineNumber());
                return;
            }
            if (data.mCurrentSector1Times == null)
            {
                GlobalSimData.AddKeyNotFount("mCurrentSector1Times", "null] @ " + new System.Diagnostics.StackFrame(0, true).GetFileLineNumber());
                return;
            }
            if (data.mCurrentSector2Times == null)
            {
                GlobalSimData.AddKeyNotFount("mCurrentSector2Times", "null] @ " + new System.Diagnostics.StackFrame(0, true).GetFileLineNumber());
                return;
            }
            if (data.mCurrentSector3Times == null)
            {
                GlobalSimData.AddKeyNotFount("mCurrentSector3Times", "null] @ " + new System.Diagnostics.StackFrame(0, true).GetFileLineNumber());
                return;
            }
            if (data.mFastestSector1Times == null)
            {
                GlobalSimData.AddKeyNotFount("mFastestSector1Times", "null] @ " + new System.Diagnostics.StackFrame(0, true).GetFileLineNumber());
                return;
            }
            if (data.mFastestSector2Times == null)
            {
                GlobalSimData.AddKeyNotFount("mFastestSector2Times", "null] @ " + new System.Diagnostics.StackFrame(0, true).GetFileLineNumber());
                return;
            }
            if (data.mFastestSector3Times == null)
            {
                GlobalSimData.AddKeyNotFount("mFastestSector3Times", "null] @ " + new System.Diagnostics.StackFrame(0, true).GetFileLineNumber());
                return;
            }
            if (data.mFastestLapTimes == null)
            {
                GlobalSimData.AddKeyNotFount("mFastestLapTimes", "null] @ " + new System.Diagnostics.StackFrame(0, true).GetFileLineNumber());
                return;
            }
            if (data.mLastLapTimes == null)
            {
                GlobalSimData.AddKeyNotFount("mLastLapTimes", "null] @ " + new System.Diagnostics.StackFrame(0, true).GetFileLineNumber());
                return;
            }
            if (data.mLapsInvalidated == null)
            {
                GlobalSimData.AddKeyNotFount("mLapsInvalidated", "null] @ " + new System.Diagnostics.StackFrame(0, true).GetFileLineNumber());
                return;
            }
            if (data.mPitModes == null)
            {
                GlobalSimData.AddKeyNotFount("mPitModes", "null] @ " + new System.Diagnostics.StackFrame(0, true).GetFileLineNumber());
                return;
            }
            if (data.mOrientations == null)
            {
                GlobalSimData.AddKeyNotFount("mOrientations", "null] @ " + new System.Diagnostics.StackFrame(0, true).GetFileLineNumber());
                return;
            }
            if (data.mSpeeds == null)
            {
                GlobalSimData.AddKeyNotFount("mSpeeds", "null] @ " + new System.Diagnostics.StackFrame(0, true).GetFileLineNumber());
                return;
            }
            if (data.mCarNames == null)
            {
                GlobalSimData.AddKeyNotFount("mCarNames", "null] @ " + new System.Diagnostics.StackFrame(0, true).GetFileLineNumber());
                return;
            }
            if (data.mCarClassNames == null)
            {
                GlobalSimData.AddKeyNotFount("mCarClassNames", "null] @ " + new System.Diagnostics.StackFrame(0, true).GetFileLineNumber());
                return;
            }
            if (data.mPitSchedules == null)
            {
                GlobalSimData.AddKeyNotFount("mPitSchedules", "null] @ " + new System.Diagnostics.StackFrame(0, true).GetFileLineNumber());
                return;
            }
            if (data.mHighestFlagColours == null)
            {
                GlobalSimData.AddKeyNotFount("mHighestFlagColours", "null] @ " + new System.Diagnostics.StackFrame(0, true).GetFileLineNumber());
                return;
            }
            if (data.mHighestFlagReasons == null)
            {
                GlobalSimData.AddKeyNotFount("mHighestFlagReasons", "null] @ " + new System.Diagnostics.StackFrame(0, true).GetFileLineNumber());
                return;
            }
            if (data.mNationalities == null)
            {
                GlobalSimData.AddKeyNotFount("mNationalities", "null] @ " + new System.Diagnostics.StackFrame(0, true).GetFileLineNumber());
                return;
            }

            #region Vars

            // Time Left

            if (data.mEventTimeRemaining > 0)
            {
                // Time remaining rising by more than half a second is treated as a restarted
                // clock: the method resets and stops for this frame. With TimeLeft 100, a reading
                // of 101 gives 100.5 < 101 and resets; a reading of 100.3 does not.
                if (TimeLeft + 0.5 < data.mEventTimeRemaining)
                {
                    Reset();
                    TimeLeft = data.mEventTimeRemaining;
                    return;
                }
                else
                {
                    TimeLeft = data.mEventTimeRemaining;
                    if (TLeftAtStart > 0)
                    {
                        // Elapsed time counts down from the value captured at Reset: with
                        // TLeftAtStart 600 and TimeLeft 450, Elapsedtime is 150.
                        Elapsedtime = TLeftAtStart - TimeLeft;
                    }
                }
            }
            else
            {
                // A remaining time of zero or less publishes zero for both values.
                TimeLeft = 0;
                Elapsedtime = 0;
            }

            #endregion Vars



            #region Switch Sessions
            // A change is detected against SessionID, except FORMATION_LAP while SessionID already
            // holds RACE. Because FORMATION_LAP is itself stored as RACE, repeated formation-lap
            // frames and the race frames after them do not re-enter this block. Entering it clears
            // isLaodedP_best so names are republished.
            if (SessionID != (int)data.header.mSessionState &&
                !(data.header.mSessionState == SessionState.FORMATION_LAP && SessionID == (int)SessionState.RACE))
            {
                isLaodedP_best = false;
                SessionID = (int)data.header.mSessionState;

                if (SessionID == (int)SessionState.INVALID)
                {
                    Session = "INVALID";
                    // An INVALID session ends processing for this frame without publishing
                    // anything further.
                    return;
                }
                else if (data.header.mSessionState == SessionState.PRACTICE)
                {
                    Session = "Practice";
                }
                else if (data.header.mSessionState == SessionState.TEST)
                {
                    Session = "Test";
                }
                else if (data.header.mSessionState == SessionState.QUALIFY)
                {
                    Session = "Qualy";
                }
                else if (data.header.mSessionState == SessionState.FORMATION_LAP)
                {
                    // The formation lap is labelled and stored as a race, so the rest of the
                    // method treats both the same way except for the position update.
                    Session = "Race";
                    SessionID = (int)SessionState.RACE;
                }
                else if (data.header.mSessionState == SessionState.RACE)
                {
                    Session = "Race";
                }
                else if (data.header.mSessionState == SessionState.TIME_ATTACK)
                {
                    Session = "Time Attack";
                }
                else if (SessionID < (int)SessionState.INVALID || SessionID >= (int)SessionState.MAX)
                {
                    Session = "Unknown";
                }
            }
            #endregion Switch Sessions



            // Clock values are published before the player check below, so they keep updating
            // while the player's slot is still unknown.
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Elapsedtime, new CustomTimes(Elapsedtime, false, 0));
            GlobalSimData.UpdateTimeLeft(new CustomTimes(TimeLeft, false, 0));

            // Only update car names when we hit the track, because the 'mCarIndex' is not known when loading the car
            if (MyCar_idx < 0)
            {
                // The player's slot is taken from the viewed participant index only when that
                // index lies inside the participant count; until then the method returns after the
                // clock values.
                if (data.mViewedParticipantIndex >= 0 && data.mViewedParticipantIndex < data.mNumParticipants)
                {
                    MyCar_idx = data.mViewedParticipantIndex;
                }
                else
                    return;
            }


            #region GlobalSimData


            // Track and Sector count is loaded last time, so check if track is loaded or there is no new track but new Car options are available
            if (data.mNumSectors != GlobalSimData.GetSectorCount())
            {
                // Sector count is pushed to GlobalSimData whenever the frame's count differs from
                // the stored one, before any sector times are added.
                GlobalSimData.ChangeSectorCount(data.mNumSectors);
            }


            // AMS2 fails to load/reset data at first start of an event
            if (!isLaodedP_best)
            {
                // Runs once after each reset or session change. CarName has to be set here before
                // the energy check below, since Load_CarEnergy matches on it. TrackName is built
                // as location plus variation in brackets, e.g. "Circuit [Short]".
                CarName = data.mCarName;
                CarClass = data.mCarClassName;
                TrackName = data.mTrackLocation + " [" + data.mTrackVariation + "]";
                GlobalSimData.CarTrackSessionChange(this.simID.ToString(), CarName, TrackName, Session, "", false);
                isLaodedP_best = true;

                GlobalSimData.SetCarName(CarName);
                GlobalSimData.SetCarClassName(CarClass);
                GlobalSimData.SetSessionName(Session);
                GlobalSimData.SetTrackName(TrackName);
            }



            #region Energy

            // Push2Pass // mHighestFlagReasons // mBoostActive
            // boost (on/off)
            // boost (amount/100)
            if (!isKersChecked)
            {
                // Runs once per reset, after the car name is known. Three cases: configured energy
                // with a Push2Pass budget, configured energy alone, or no configuration but a
                // positive boost reading; otherwise the energy values stay zero.
                Push2Pass_Active = false;
                EnergyObject = Load_CarEnergy();

                if (EnergyObject.MaxEnergy > 0)  // hybrid?
                {
                    if (EnergyObject.hasPush2Pass)  // lmp1?
                    {
                        // With a Push2Pass budget the starting reference is the energy per use:
                        // MaxEnergy 100 with Push2Pass_Max 5 gives 20.
                        Old_Kers = (EnergyObject.MaxEnergy / EnergyObject.Push2Pass_Max);  // per boost = total energy / total Success limit
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Push2Pass, new CustomInt(EnergyObject.Push2Pass_Left));
                    }
                    else
                    {
                        Old_Kers = data.mBoostAmount; // 0-100 scale
                    }
                }
                else if (data.mBoostAmount > 0) // no energy data available but Success is
                {
                    // Prepare for 100 based battery only "hybrid"
                    EnergyObject.MaxEnergy = 100;
                    // With no configured energy but a positive boost reading, MaxEnergy is forced
                    // to 100 so the boost reading itself serves as the energy scale in the energy
                    // section.
                    Old_Kers = data.mBoostAmount; // 0-100 scale
                }

                // Set whichever case applied, so the INI file is read at most once between resets.
                isKersChecked = true;
            }
            #endregion Energy
            #endregion GlobalSimData



            #region Driver Update&Add
            // *** update the list of active drivers ***
            List<int> driverIDsToRemove = new List<int>();

            // do this first for the driverIDsToRemove list
            foreach (KeyValuePair<int, CarData> pair in originalCarDataDict)
            {
                // Each stored driver is matched by name against the active participants below
                // mNumParticipants, and the first match updates its currentIndex, so drivers can
                // move between array positions without counting as new. Unmatched ones are
                // collected and removed after the loop, since the dictionary cannot change while
                // enumerated.
                bool found = false;
                for (int i = 0; i < data.mParticipantInfo.Length; i++)
                {
                    if (i >= data.mNumParticipants)
                        break;
                    if (data.mParticipantInfo[i].mIsActive && pair.Value.mName == data.mParticipantInfo[i].mName)
                    {
                        pair.Value.currentIndex = i;
                        found = true;
                        break;
                    }
                }

                if (!found)
                    driverIDsToRemove.Add(pair.Key);
            }

            foreach (int ID in driverIDsToRemove)
            {
                // The driver is removed from GlobalSimData before the local dictionary; the
                // ContainsKey guard logs a key that is already gone instead of throwing.
                GlobalSimData.RemoveDriver(ID);
                if (!originalCarDataDict.ContainsKey(ID))
                {
                    GlobalSimData.AddKeyNotFount("originalCarDataDict", ID.ToString() + "] @ " + new System.Diagnostics.StackFrame(0, true).GetFileLineNumber());
                    continue;
                }
                originalCarDataDict.Remove(ID);
            }


            // Now look for any new drivers
            for (int i = 0; i < data.mParticipantInfo.Length; i++)
            {
                if (i >= data.mNumParticipants)
                    break;

                // An active participant counts as new when no stored driver points at its array
                // index after the matching pass above.
                if (data.mParticipantInfo[i].mIsActive)
                {
                    bool bFound = false;
                    foreach (KeyValuePair<int, CarData> pair in originalCarDataDict)
                    {
                        if (pair.Value.currentIndex == i)
                        {
                            bFound = true;
                            break;
                        }
                    }
                    if (!bFound)  // new driver, find a new slot for him
                    {
                        //Find Free Slot
                        int droverSlot = -1;
                        // The preferred slot equals the participant index, which keeps the
                        // player's slot equal to the viewed index when that slot is free.
                        // Otherwise the lowest free slot from 0 to 199 is taken: participant 3
                        // with slots 0 to 3 occupied goes to 4. If all 200 are taken the driver is
                        // not added.
                        if (!originalCarDataDict.ContainsKey(i))
                            droverSlot = i;
                        else
                        {
                            for (int driverSlot_2 = 0; driverSlot_2 < 200; driverSlot_2++)
                            {
                                if (!originalCarDataDict.ContainsKey(driverSlot_2))
                                {
                                    droverSlot = driverSlot_2;
                                    break;
                                }
                            }
                        }

                        if (droverSlot >= 0)
                        {
                            // The new entry records the participant index and name used for
                            // matching on later frames, then is registered with GlobalSimData
                            // under the slot ID with its completed laps, track length and class,
                            // followed by name, car and class info.
                            CarData cd = new CarData();
                            cd.currentIndex = i;
                            cd.mName = data.mParticipantInfo[i].mName;
                            cd.mCarName = data.mCarNames[i];
                            originalCarDataDict.Add(droverSlot, cd);

                            GlobalSimData.AddDriver(droverSlot, (int)data.mParticipantInfo[i].mLapsCompleted, data.mTrackLength, data.mCarClassNames[i]);
                            GlobalSimData.AddorUpdate_Drivers_InfoDict(droverSlot, KeyShort.Name, data.mParticipantInfo[i].mName);
                            GlobalSimData.AddorUpdate_Drivers_InfoDict(droverSlot, KeyShort.Car, data.mCarNames[i]);
                            GlobalSimData.AddorUpdate_Drivers_InfoDict(droverSlot, KeyShort.CarClass, data.mCarClassNames[i]);

                            // if there has been a lap completed, add it:
                            if (data.mParticipantInfo[i].mLapsCompleted > 0 && data.mFastestLapTimes[i] > 0)
                            {
                                // A driver joining with a completed, timed lap gets its fastest
                                // lap seeded. The sector array is sized by mNumSectors, only the
                                // first three entries can hold data, and any sector time of zero
                                // or less becomes an empty CustomTimes.
                                CustomTimes[] sectors = new CustomTimes[data.mNumSectors];

                                for (int s = 0; s < sectors.Length; s++)
                                {
                                    float sectime;
                                    if (s == 0)
                                        sectime = data.mFastestSector1Times[i];
                                    else if (s == 1)
                                        sectime = data.mFastestSector2Times[i];
                                    else if (s == 2)
                                        sectime = data.mFastestSector3Times[i];
                                    else
                                        sectime = -1;

                                    if (sectime > 0)
                                        sectors[s] = new CustomTimes(sectime, false, 3);
                                    else
                                        sectors[s] = new CustomTimes();
                                }
                                // The seeded lap is stored under the driver's completed lap count,
                                // so the lap comparison in the update loop starts from the game's
                                // own count.
                                GlobalSimData.ReplaceLap(droverSlot, new Lap(new CustomTimes(data.mFastestLapTimes[i], false, 3), sectors), (int)data.mParticipantInfo[i].mLapsCompleted);
                            }
                        }
                    }
                }
            }
            #endregion


            // Until the player's slot exists in the dictionary nothing driver-specific is
            // processed, and refreshLCD stays false for this frame.
            if (!originalCarDataDict.ContainsKey(MyCar_idx))
            {
                return;
            }



            #region Update Drivers
            // CarIdx is the player's current position in the participant arrays and can differ
            // from the slot key MyCar_idx; every array lookup for the player below uses CarIdx.
            int CarIdx = originalCarDataDict[MyCar_idx].currentIndex;

            // The player ID in GlobalSimData is the slot key, written only when it changes.
            if (MyCar_idx != GlobalSimData.GetPlayerID())
                GlobalSimData.SetPlayerID(MyCar_idx);


            // update all of the drivers:
            bool change = false;
            // Drivers are visited by their GlobalSimData IDs and mapped to array positions through
            // currentIndex; an ID with no local entry is logged and skipped.
            foreach (int driverID in GlobalSimData.GetDriverIDs())
            {
                if (!originalCarDataDict.ContainsKey(driverID))
                {
                    GlobalSimData.AddKeyNotFount("originalCarDataDict", driverID.ToString() + "] @ " + new System.Diagnostics.StackFrame(0, true).GetFileLineNumber());
                    continue;
                }
                int DriverIndex = originalCarDataDict[driverID].currentIndex;

                // Drivers already marked finished are skipped entirely, so their laps, sectors and
                // positions stop updating.
                if (GlobalSimData.GetDriversFinishedState(driverID))
                    continue;


                int lapCount = GlobalSimData.GetDriversLapCount(driverID);

                bool wrongLap;
                // A game lap exactly two above the stored count is flagged, e.g. lapCount 3 with
                // mCurrentLap 5. Such a jump skips the add-lap branch and falls into the trimming
                // branch below.
                if (lapCount + 2 == data.mParticipantInfo[DriverIndex].mCurrentLap)
                    wrongLap = true;
                else
                    wrongLap = false;
                // Any game lap above the stored count, other than exactly two above, adds the lap
                // just ended using mLastLapTimes: lapCount 2 and mCurrentLap 3 adds one lap,
                // passing the game's completed lap count.
                if (lapCount < (int)data.mParticipantInfo[DriverIndex].mCurrentLap && !wrongLap)
                {
                    CustomTimes lastLap;
                    int lapsCompleted = (int)data.mParticipantInfo[DriverIndex].mLapsCompleted;

                    change = true;
                    lastLap = new CustomTimes(data.mLastLapTimes[DriverIndex], false, 3);

                    GlobalSimData.AddLap(driverID, lastLap, lapsCompleted, Confirmed.LapAndFinalSectorConfirmed, false);
                    lapCount = GlobalSimData.GetDriversLapCount(driverID);
                }
                else if (lapCount != data.mParticipantInfo[DriverIndex].mCurrentLap)
                {
                    // Reached when the stored count is above the game lap, for example after a
                    // rewind, or when the game is exactly two ahead; stored laps from
                    // mLapsCompleted + 1 on are removed and the count is read again.
                    change = true;

                    GlobalSimData.RemoveLaps(driverID, (int)data.mParticipantInfo[DriverIndex].mLapsCompleted + 1, -1, true);
                    lapCount = GlobalSimData.GetDriversLapCount(driverID);
                }
                // Any race state after RACING (FINISHED, DISQUALIFIED, RETIRED, DNF) freezes the
                // driver: the state text is set once, and the sector and timing updates for this
                // driver are skipped on every frame.
                if (data.mRaceStates[DriverIndex] > RaceState.RACING)
                {
                    if (!GlobalSimData.GetDriversFinishedState(driverID))
                    {
                        String state;
                        bool isDqAtStartOrEnd = false;
                        if (data.mRaceStates[DriverIndex] == RaceState.DISQUALIFIED)
                        {
                            state = "DSQ";
                            // A disqualification while the session label is not "Race" is passed
                            // with the extra flag set.
                            if (Session != "Race")
                            {
                                isDqAtStartOrEnd = true;
                            }
                        }
                        else if (data.mRaceStates[DriverIndex] == RaceState.DNF || data.mRaceStates[DriverIndex] == RaceState.RETIRED)
                            state = "DNF";
                        else
                            state = "Fin";

                        GlobalSimData.SetDriversFinishedState(driverID, state, isDqAtStartOrEnd);
                    }
                    continue;
                }



                // check if sector has changed:
                int tempSector = GlobalSimData.GetDriversInSector(driverID);
                // tempSector is the stored 1-based sector, while the frame's mCurrentSector is
                // 0-based, hence the + 1 in the comparison; a stored value of 0 or less skips
                // sector handling.
                if (tempSector > 0)
                {
                    if (tempSector != data.mParticipantInfo[DriverIndex].mCurrentSector + 1)
                    {
                        change = true;

                        // Despite its name this is the sector the car is in now. Entering index 1
                        // closes the first sector, entering index 2 or higher closes the second,
                        // and index 0 (a new lap) closes nothing here because the lap branch above
                        // handles the finished lap.
                        int lastSector = data.mParticipantInfo[DriverIndex].mCurrentSector;
                        if (lastSector > 0)
                        {
                            CustomTimes oldSector;

                            if (lastSector == 1)
                                oldSector = new CustomTimes(data.mCurrentSector1Times[DriverIndex], data.mLapsInvalidated[DriverIndex], 3, false);
                            // 0 = Sector 0 Time + Sector 1 Time .... / 1 = Sector0, 2 = Sector1, 3 = Sector2
                            else
                            {
                                // A stored sector of 1 while the car is already past index 1 means
                                // the middle transition was missed, so the first sector is added
                                // before the second; otherwise the first sector is backfilled only
                                // when GlobalSimData holds no positive time for it.
                                if (tempSector == 1)
                                {
                                    oldSector = new CustomTimes(data.mCurrentSector1Times[DriverIndex], data.mLapsInvalidated[DriverIndex], 3, false);
                                    GlobalSimData.AddCurrentSector(driverID, oldSector, 1, true);
                                }
                                else //if no fast forward/rewind was used
                                {
                                    if (GlobalSimData.GetSectortime(driverID, 0, 1).totalTimeInMS <= 0)
                                    {
                                        oldSector = new CustomTimes(data.mCurrentSector1Times[DriverIndex], data.mLapsInvalidated[DriverIndex], 3, false);
                                        GlobalSimData.AddCurrentSector(driverID, oldSector, 1, false);
                                    }
                                }
                                // Example: stored sector 2 and frame index 2 gives 2 != 3, so this
                                // driver's mCurrentSector2Times entry is stored as sector 2.
                                oldSector = new CustomTimes(data.mCurrentSector2Times[DriverIndex], data.mLapsInvalidated[DriverIndex], 3, false); // (S1+S2)
                            }

                            GlobalSimData.AddCurrentSector(driverID, oldSector, lastSector, true);
                        }
                    }
                }


                // update the time and distance travelled
                PitState pitState = PitState.None;
                // The game's pit modes collapse into three states: the two driving modes become
                // FastLane, garage and out-of-garage become Garage, IN_PIT becomes Box, and
                // anything else stays None.
                if (data.mPitModes[DriverIndex] == PitMode.DRIVING_INTO_PITS || data.mPitModes[DriverIndex] == PitMode.DR_OUT_OF_PITS)
                    pitState = PitState.FastLane;
                else if (data.mPitModes[DriverIndex] == PitMode.IN_GARAGE || data.mPitModes[DriverIndex] == PitMode.DR_OUT_OF_GARAGE)
                    pitState = PitState.Garage;
                else if (data.mPitModes[DriverIndex] == PitMode.IN_PIT)
                    pitState = PitState.Box;



                // The running lap time is the sum of the per-sector current times up to the
                // current index: at index 1 with 30.2 and 12.0 reported the value is 42.2. Any
                // index above 2 yields an empty time.
                CustomTimes currentTime; // 0 = start 1 = sector0 2 = sector1, 3=finish

                // 0 = Sector 0 Time + Sector 1 Time .... / 1 = Sector0, 2 = Sector1, 3 = Sector2

                if (data.mParticipantInfo[DriverIndex].mCurrentSector == 0)
                    currentTime = new CustomTimes(data.mCurrentSector1Times[DriverIndex], data.mLapsInvalidated[DriverIndex], 1, false); // (S1+S2)
                else if (data.mParticipantInfo[DriverIndex].mCurrentSector == 1)
                    currentTime = new CustomTimes(data.mCurrentSector1Times[DriverIndex] + data.mCurrentSector2Times[DriverIndex], data.mLapsInvalidated[DriverIndex], 1, false); // (S1+S2)
                else if (data.mParticipantInfo[DriverIndex].mCurrentSector == 2)
                    currentTime = new CustomTimes(data.mCurrentSector1Times[DriverIndex] + data.mCurrentSector2Times[DriverIndex] + data.mCurrentSector3Times[DriverIndex], data.mLapsInvalidated[DriverIndex], 1, false); // (S1+S2+S3)
                else
                    currentTime = new CustomTimes();


                // Lap fraction from the absolute lap distance: 2500 on a 5000 track gives 0.5.
                float distance = Math.Abs(data.mParticipantInfo[DriverIndex].mCurrentLapDistance) / data.mTrackLength;
                if (distance < 0)
                {
                    distance = 0;
                }

                // UpdateCurrentLapTime receives the 1-based sector; a true result also triggers
                // the position update below.
                if (GlobalSimData.UpdateCurrentLapTime(driverID, currentTime, (data.mParticipantInfo[DriverIndex].mCurrentSector + 1), distance, pitState))
                    change = true;
            }


            // update the positions
            int nrOfTrackedDrivers = GlobalSimData.GetPosCount();
            // Positions are recalculated when fewer drivers are tracked than the game reports, or
            // when any lap, sector or timing change happened this frame.
            if (nrOfTrackedDrivers < data.mNumParticipants || change)
            {
                if (data.header.mSessionState == SessionState.RACE)
                {
                    // Race sessions use the race-style ordering with gaps measured to the leader's
                    // position 1.
                    GlobalSimData.UpdatePositionsRaceStyle(null);
                    GlobalSimData.UpdateGapsRaceStyle(1);
                }
                else if (data.header.mSessionState == SessionState.FORMATION_LAP)
                {
                    // During the formation lap the game's own 1-based positions are converted to
                    // 0-based and applied directly: P1 becomes 0, P3 becomes 2.
                    ConcurrentDictionary<int, int> driverPositions = new ConcurrentDictionary<int, int>();
                    foreach (int driverID in GlobalSimData.GetDriverIDs())
                    {
                        if (!originalCarDataDict.ContainsKey(driverID))
                        {
                            GlobalSimData.AddKeyNotFount("originalCarDataDict", driverID.ToString() + "] @ " + new System.Diagnostics.StackFrame(0, true).GetFileLineNumber());
                            continue;
                        }
                        int DriverIndex = originalCarDataDict[driverID].currentIndex;
                        driverPositions[driverID] = ((int)data.mParticipantInfo[DriverIndex].mRacePosition) - 1;
                    }
                    GlobalSimData.UpdatePositionsOverallAbsolut(driverPositions);
                }
                else
                {
                    // Every other session orders drivers and gaps qualifying-style.
                    GlobalSimData.UpdatePositionsQualyStyle();
                    GlobalSimData.UpdateGapsQualyStyle();
                }
            }


            // some variables that requires session state
            if (data.mViewedParticipantIndex == CarIdx)
            {
                // Fuel is updated only when the viewed participant is the player's current index;
                // the amount passed is capacity times level, so 100 times 0.4 gives 40, with the
                // lap fraction computed as above.
                GlobalSimData.UpdateFuel((data.mFuelCapacity * data.mFuelLevel), (int)data.mParticipantInfo[CarIdx].mLapsCompleted, data.mParticipantInfo[CarIdx].mCurrentLapDistance / data.mTrackLength, data.mFuelLevel);
            }



            // update left/right checker
            if (data.mPitModes[CarIdx] != PitMode.IN_GARAGE)
            {
                // Positions go to CarCoordinates in the order three, one, two, and each heading is
                // the orientation's second component in degrees minus 90: pi/2 gives 0. Opponents
                // are all indices below mNumParticipants except the player, active or not. In the
                // garage both side LEDs are cleared instead.
                float y = data.mParticipantInfo[CarIdx].mWorldPosition.three;
                float x = data.mParticipantInfo[CarIdx].mWorldPosition.one;
                float z = data.mParticipantInfo[CarIdx].mWorldPosition.two;
                CoordinateSystem.CarCoordinates playerCoordinates = new CoordinateSystem.CarCoordinates(y, x, z);
                playerCoordinates.Angle = Convert.ToSingle((data.mOrientations[CarIdx].two) * (180 / Math.PI));
                playerCoordinates.Angle -= 90;

                List<CoordinateSystem.CarCoordinates> opponentCoordinates = new List<CoordinateSystem.CarCoordinates>();
                for (int i = 0; i < data.mNumParticipants; i++)
                {
                    if (i == CarIdx)
                        continue;
                    float opengl_y = data.mParticipantInfo[i].mWorldPosition.three;
                    float opengl_x = data.mParticipantInfo[i].mWorldPosition.one;
                    float opengl_z = data.mParticipantInfo[i].mWorldPosition.two;
                    CoordinateSystem.CarCoordinates opponent = new CoordinateSystem.CarCoordinates(opengl_y, opengl_x, opengl_z);
                    opponent.Angle = Convert.ToSingle((data.mOrientations[i].two) * (180 / Math.PI));
                    opponent.Angle -= 90;
                    opponentCoordinates.Add(opponent);
                }
                // The left/right check sets its own outputs; nothing is returned to this method.
                CoordinateSystem.CheckCarLeftAndRight(playerCoordinates, opponentCoordinates);
            }
            else
            {
                // Both side LEDs are forced off while the player's car is in the garage.
                GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.Car_Left, false);
                GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.Car_Right, false);
            }



            #endregion Update Drivers

            #region PedalBars
            // pedalbars
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Throttle_Bar, data.mThrottle);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Brake_Bar, data.mBrake);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Clutch_Bar, data.mClutch);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Steering_D_Bar, data.mSteering);
            #endregion PedalBars



            // rpm
            if (GlobalSimData.GetMaxRPM() != Convert.ToInt32(data.mMaxRPM))
                GlobalSimData.SetMaxRPM(data.mMaxRPM);
            // The max RPM check just above compares rounded integers, so float jitter in mMaxRPM
            // does not reapply the limit each frame.
            GlobalSimData.UpdateRPM(data.mRpm);

            int gear = data.mGear;
            GlobalSimData.UpdateGear(gear);

            // The pit limiter LED is driven from the speed limiter car flag only for Sim_ID.AMS_2;
            // for the other accepted IDs this LED is not updated here.
            if (simID == Sim_ID.AMS_2)
                GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.PitLimiter, data.mCarFlags.HasFlag(CarFlags.SPEED_LIMITER));

            // speedmeter
            GlobalSimData.UpdateSpeedMeterPerSecond(data.mSpeed);



            #region Main Information
            #region Misc

            // pressures
            GlobalSimData.UpdatePressure(KeyShort.OilPress, Unit_Pressure.kPa, data.mOilPressureKPa);
            GlobalSimData.UpdatePressure(KeyShort.FuelPress, Unit_Pressure.kPa, data.mFuelPressureKPa);
            GlobalSimData.UpdatePressure(KeyShort.WaterPress, Unit_Pressure.kPa, data.mWaterPressureKPa);


            // temperatures
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.OilTemp, data.mOilTempCelsius);
            // Temperatures are passed in Celsius as read; the track and air values come from the
            // weather fields of the frame.
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.WaterTemp, data.mWaterTempCelsius);
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.TrackTemp, data.mTrackTemperature);
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.AirTemp, data.mAmbientTemperature);
            #endregion Misc



            #region Brakes
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.FLBrakeTemp, data.mBrakeTempCelsius.FrontLeft);
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.FRBrakeTemp, data.mBrakeTempCelsius.FrontRight);
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.RLBrakeTemp, data.mBrakeTempCelsius.RearLeft);
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.RRBrakeTemp, data.mBrakeTempCelsius.RearRight);
            #endregion Brakes



            #region Tyres

            #region Temperatures
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.FLTyretemp, data.mTyreTemp.FrontLeft);
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.FRTyretemp, data.mTyreTemp.FrontRight);
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.RLTyretemp, data.mTyreTemp.RearLeft);
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.RRTyretemp, data.mTyreTemp.RearRight);
            #endregion Temperatures



            #region Wear
            // tyre wear
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_FL, new CustomDouble(100 - (data.mTyreWear.FrontLeft * 100), false, 0));
            // Wear is inverted into remaining tread: a wear of 0.2 publishes 80 in these percent
            // keys and 0.8 in the bar keys below.
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_FR, new CustomDouble(100 - (data.mTyreWear.FrontRight * 100), false, 0));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_RL, new CustomDouble(100 - (data.mTyreWear.RearLeft * 100), false, 0));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_RR, new CustomDouble(100 - (data.mTyreWear.RearRight * 100), false, 0));

            // tyre wear 0-1
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_FL_Bar, new CustomDouble(1 - data.mTyreWear.FrontLeft, false, 0));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_FR_Bar, new CustomDouble(1 - data.mTyreWear.FrontRight, false, 0));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_RL_Bar, new CustomDouble(1 - data.mTyreWear.RearLeft, false, 0));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_RR_Bar, new CustomDouble(1 - data.mTyreWear.RearRight, false, 0));
            #endregion Wear

            #region Pressure
            // Tyre pressures are divided by 100 and passed as Bar, so a reading of 180 becomes
            // 1.8; the engine pressures above go through as kPa unchanged.
            GlobalSimData.UpdatePressure(KeyShort.FLTyrePress, Unit_Pressure.Bar, data.mAirPressure.FrontLeft / 100);
            GlobalSimData.UpdatePressure(KeyShort.FRTyrePress, Unit_Pressure.Bar, data.mAirPressure.FrontRight / 100);
            GlobalSimData.UpdatePressure(KeyShort.RLTyrePress, Unit_Pressure.Bar, data.mAirPressure.RearLeft / 100);
            GlobalSimData.UpdatePressure(KeyShort.RRTyrePress, Unit_Pressure.Bar, data.mAirPressure.RearRight / 100);
            #endregion Pressure
            #endregion Tyres



            #region Compound
            // Only the rear-right compound name is published as the car's compound.
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Compound, data.mTyreCompound_Rear_Right);
            #endregion Compound



            #region Energy
            // Each drop in boost since the previous frame adds to Kers_Used. With the fallback
            // scale of 100, a reading falling from 80 to 75 adds 5, leaving Kers_Avail 95, used
            // 0.05 and left 0.95.
            if (EnergyObject.MaxEnergy > 0)  // hybrid
            {
                if (Old_Kers > data.mBoostAmount)
                {
                    Kers_Used += (Old_Kers - data.mBoostAmount);

                    // The first drop of a boost phase with Push2Pass configured uses up one count
                    // and shows ON; later drops in the same phase only add energy used.
                    if (EnergyObject.hasPush2Pass && !Push2Pass_Active)
                    {
                        EnergyObject.Push2Pass_Left -= 1;
                        Push2Pass_Active = true;
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Push2Pass, "ON");
                    }
                }
                else if (Old_Kers < data.mBoostAmount && Push2Pass_Active)
                {
                    // A rise in boost ends the active phase, and the remaining count is
                    // republished in place of the ON text.
                    Push2Pass_Active = false;
                    if (EnergyObject.hasPush2Pass)
                    {
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Push2Pass, new CustomInt(EnergyObject.Push2Pass_Left));          // change value before reset
                    }
                }
                // The reference is updated on every frame, so each comparison covers only one
                // frame's change.
                Old_Kers = data.mBoostAmount;

                // parameters from lapused to LapLeft
                Kers_Avail = EnergyObject.MaxEnergy - Kers_Used;
                Kers_percent = Kers_Avail / EnergyObject.MaxEnergy;
                Bat_Lvl = data.mBoostAmount; // 0-100 scale
                E_LapUsed = Kers_Used;
                E_LapUsed_Percent = Kers_Used / EnergyObject.MaxEnergy;
                E_LapLeft = (int)Kers_Avail;
                E_LapLeft_Percent = Kers_Avail / EnergyObject.MaxEnergy;


                // Send bat lvl
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Bat_Lvl, new CustomDouble(Bat_Lvl, false, 2));
                // Battery level is sent as the raw 0-100 reading and as a 0-1 bar; the KERS bar
                // uses that same bar value.
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Bat_Lvl_Bar, new CustomDouble(Bat_Lvl / 100, false, 0));
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Kers_Bar, new CustomDouble(Bat_Lvl / 100, false, 0));


                // Send KERS left in J or Lap left in J to other plugins
                // purpose of broadcasting those in Joule in present:
                // Using Joule looks better in Time/Lap instead of %
                // for example: 2MJ produce 55kW the most powerful class (LMP1) for 30seconds (Lap Time)
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Kers, new CustomInt(Convert.ToInt32(Kers_Avail)));

                // Used and left shares are sent as percentages with two decimals and as raw 0-1
                // values for the bars.
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_LapUsed, new CustomDouble(E_LapUsed_Percent * 100, false, 2));
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_LapLeft, new CustomDouble(E_LapLeft_Percent * 100, false, 2));
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_LapUsed_Bar, E_LapUsed_Percent);
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_LapLeft_Bar, E_LapLeft_Percent);
            }
            else
            {
                // Without energy data every derived value is zeroed locally; no energy keys are
                // published in this branch.
                Kers_percent = 0; // 0-1
                Bat_Lvl = 0; // 0-100
                E_LapUsed = 0;
                E_LapUsed_Percent = 0;
                E_LapLeft = 0;
                E_LapLeft_Percent = 0;
            }
            #endregion Energy
            #endregion Main Information



            #region Last Values
            if (lastValues != null)
            {
                // Brake bias is published as (1 - bias) * 100, so a raw 0.56 gives 44, and only
                // when the raw value changed.
                if (lastValues.BBias != data.mBrakeBias)
                {
                    float oldValue = lastValues.BBias;

                    lastValues.BBias = data.mBrakeBias;
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.BBias, new CustomDouble(Convert.ToDouble((1 - data.mBrakeBias) * 100), false, 0));

                    // The change event fires only when neither the old nor the new raw value is
                    // zero.
                    if (oldValue != 0 && lastValues.BBias != 0) // don't send when its a new session
                        GlobalSimData.BrakeBiasChange();
                }
            }
            else
            {
                // The first frame after a Reset only stores and publishes the value, so a new
                // session's initial bias never raises BrakeBiasChange.
                lastValues = new LastValues();
                lastValues.BBias = data.mBrakeBias;
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.BBias, new CustomDouble(Convert.ToDouble((1 - data.mBrakeBias) * 100), false, 0));
            }
            #endregion Last Values



            #region Flags

            // Exactly one of these flags is true when the highest flag colour is one of the eight
            // mapped colours; other colours such as SLOW_CAR or BLACK_AND_WHITE leave all eight
            // false.
            GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.GreenFlag, data.mHighestFlagColour == FlagColours.GREEN);
            GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.YellowFlag, data.mHighestFlagColour == FlagColours.YELLOW);
            GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.DoubleYellow, data.mHighestFlagColour == FlagColours.DOUBLE_YELLOW);
            GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlueFlag, data.mHighestFlagColour == FlagColours.BLUE);
            GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.RedFlag, data.mHighestFlagColour == FlagColours.RED);
            GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlackFlag, data.mHighestFlagColour == FlagColours.BLACK);
            GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.WhiteFlag, data.mHighestFlagColour == FlagColours.WHITE_FINAL_LAP);
            GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.ChequeredFlag, data.mHighestFlagColour == FlagColours.CHEQUERED);
            #endregion Flags



            #region WheelLockups

            // ABS state comes from the frame's own flag, while lockups are judged by GlobalSimData
            // from car speed against the four wheel rotation rates.
            GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.ABS_Active, data.mAntiLockActive);
            GlobalSimData.WheelLockups(data.mSpeed, data.mTyreRPS.FrontLeft, data.mTyreRPS.FrontRight, data.mTyreRPS.RearLeft, data.mTyreRPS.RearRight);

            #endregion WheelLockups



            // Reaching this line is the only way a frame gets published by the loop.
            refreshLCD = true;
        }

        #endregion Process
        //==================================/End/==================================



        //=================================/Tools/=================================
        #region Tools

        private void Reset()
        {
            // Dropping lastValues and both driver dictionaries makes the next ProcessData treat
            // every participant as a new driver and the brake bias as first seen.
            lastValues = null;
            originalCarDataDict = new Dictionary<int, CarData>();
            currentCarDataDict = new Dictionary<int, CarData>();

            // GlobalSimData is cleared with the frame's sector count, or with 1 when the frame
            // reports none.
            if (data.mNumSectors > 0)
                GlobalSimData.Clear(data.mNumSectors);
            else
                GlobalSimData.Clear(1);
            // The fuel unit with its 0.75 factor and the car dimensions used by the left/right
            // check are fixed values, reapplied on every reset.
            GlobalSimData.SetOriginalFuelUnit(Unit_Fuel.Liters, 0.75);
            CoordinateSystem.SetCarDimensions(2f, 4.4f);

            // Clearing both flags makes the next ProcessData republish names and reload the energy
            // configuration.
            isLaodedP_best = false;
            isKersChecked = false;

            // SessionID 0 is INVALID and differs from any accepted session, so the next
            // ProcessData reruns the session switch. The player slot below is re-derived from the
            // viewed participant index, or set to -1 so ProcessData waits for a valid one.
            SessionID = 0;
            Session = "Unknown";
            TimeLeft = 0;
            Elapsedtime = 0;
            Kers_Used = 0;

            // Find your Index
            if (data.mViewedParticipantIndex >= 0 && data.mViewedParticipantIndex < data.mNumParticipants)
                MyCar_idx = data.mViewedParticipantIndex;
            else
                MyCar_idx = -1;

            // Set length depends on Session Type
            if (data.mEventTimeRemaining >= 0 && data.mEventTimeRemaining <= 90000)
            {
                // A remaining time from 0 to 90000 sets a time-based race length and the
                // elapsed-time origin; outside that range TLeftAtStart is 0 and Elapsedtime stays
                // zero until the next reset.
                TimeLeft = data.mEventTimeRemaining;
                TLeftAtStart = data.mEventTimeRemaining;
                GlobalSimData.SetRaceLength(new RaceLength(new CustomTimes(data.mEventTimeRemaining, false, 3)));
            }
            else
                TLeftAtStart = 0;
            // A positive lap count is applied after the time-based length, so when both are
            // present the lap-based length is the one set last.
            if (data.mLapsInEvent > 0)
                GlobalSimData.SetRaceLength(new RaceLength((int)data.mLapsInEvent));

            // Gear count and max RPM are pushed only when plausible: at least one gear and more
            // than 500 RPM.
            if (data.mNumGears > 0)
                GlobalSimData.SetMaxGear(data.mNumGears);
            if (data.mMaxRPM > 500)
                GlobalSimData.SetMaxRPM(data.mMaxRPM);

            // Clearing the flag here covers both callers: the loop's reset check and the
            // clock-restart path in ProcessData.
            reset = false;
        }

        /// <summary>
        /// Looks up the current car in the Energy.ini under the car data path and Sim_ID folder and
        /// returns its energy settings. A missing file or no matching section returns an untouched
        /// CarEnergy; unparsable values return one with MaxEnergy set to 0.
        /// </summary>
        public CarEnergy Load_CarEnergy()
        {
            string path = GlobalSimData.GetCarDataPath() + simID.ToString() + "\\Energy.ini";
            string test;
            CarEnergy config = new CarEnergy();

            if (System.IO.File.Exists(path))
            {
                IniData parsedData = parser.ReadFile(path);

                foreach (var section in parsedData.Sections)
                {
                    // The first section whose Car key equals CarName exactly wins; sections after
                    // it are not read.
                    if (section.Keys.ContainsKey("Car") && section.Keys["Car"] == this.CarName)
                    {
                        // Example section with Push2Pass 5 and MaxEnergy 100 yields Push2Pass_Max
                        // 5, MaxEnergy 100, hasPush2Pass true and Push2Pass_Left 5. Values parse
                        // with the invariant culture, so decimals need a dot.
                        if (section.Keys.ContainsKey("Push2Pass") && section.Keys.ContainsKey("MaxEnergy"))
                        {
                            try
                            {
                                test = section.Keys["Push2Pass"];
                                config.Push2Pass_Max = Convert.ToInt32(test, CultureInfo.InvariantCulture);  // number of successes
                                test = section.Keys["MaxEnergy"];
                                config.MaxEnergy = Convert.ToDouble(test, CultureInfo.InvariantCulture);

                                // Push2Pass counts only when both numbers are positive; a zero
                                // count with positive energy still returns MaxEnergy and the car
                                // acts as a plain hybrid.
                                if (config.Push2Pass_Max > 0 && config.MaxEnergy > 0) // check for false values
                                {
                                    config.hasPush2Pass = true;
                                    config.Push2Pass_Left = config.Push2Pass_Max;
                                }
                                return config;
                            }
                            catch
                            {
                                // Any parse failure returns a config with no Push2Pass and zero
                                // energy, which ProcessData treats as no energy data.
                                config.hasPush2Pass = false;
                                config.MaxEnergy = 0;
                                config.Push2Pass_Max = 0;
                                return config;
                            }
                        }

                        // A section with MaxEnergy but no Push2Pass key is read as energy without
                        // a boost budget.
                        if (section.Keys.ContainsKey("MaxEnergy"))  // hybrid but not push2pass
                        {
                            try
                            {
                                test = section.Keys["MaxEnergy"];
                                config.MaxEnergy = Convert.ToDouble(test, CultureInfo.InvariantCulture);
                                return config;
                            }
                            catch
                            {
                                config.MaxEnergy = 0;
                                return config;
                            }
                        }
                        // A matching section without a MaxEnergy key returns the config as
                        // created.
                        return config;
                    }
                }
            }
            return config;
        }

        #endregion Tools
        //==================================/End/==================================


        private class SharedMemory_New_Test
        {
            /// <summary>
            /// Wraps one named mapping: Open attaches to it, ReadFile_2_Buffer copies bytes under a
            /// sequence check, GetHeader and CastData decode from that copy, and Close releases the
            /// handles. Callers check isOpen first, since the read methods use the view directly.
            /// </summary>
            private String smName;
            private long smSize;

            private MemoryMappedFile mmf;
            private MemoryMappedViewAccessor accessor;
            /// <summary>
            /// Set only by a successful Open and cleared by Close; the loop uses it to choose
            /// between reading and retrying Open.
            /// </summary>
            public bool isOpen;

            // variables for raw file access
            private MemoryMappedViewStream ViewStr;
            /// <summary>
            /// Reused across reads of the same length and reallocated for a different one.
            /// GetHeader asks for 20 bytes and CastData for frameSize, so alternating calls
            /// allocate a new array each time, and a returned buffer is overwritten by the next
            /// read of equal length.
            /// </summary>
            private byte[] reusableReadBuffer;

            /// <summary>
            /// Ensures the error message and user notification are raised at most once per
            /// instance.
            /// </summary>
            public bool loggedExceptionOnTryOpen;
            /// <summary>
            /// Number of bytes copied per full frame; CastData rejects any buffer shorter than
            /// this.
            /// </summary>
            public int frameSize = 24576;


            public SharedMemory_New_Test(String name)
            {
                this.smName = name;
            }

            /// <summary>
            /// Time of the first Open attempt; MinValue means Open has never been called. It is the
            /// base for both the one-minute error notice and the elapsed seconds in the success
            /// message.
            /// </summary>
            public DateTime timeAtExceptionLog = DateTime.MinValue;

            public Boolean Open()
            {
                // Every call after the first waits one second before trying, which spaces out
                // retries coming from the polling loop.
                bool loggedExceptionOnTryOpenPrior = timeAtExceptionLog != DateTime.MinValue;

                if (!loggedExceptionOnTryOpenPrior)
                {
                    this.timeAtExceptionLog = DateTime.Now;
                }

                try
                {
                    if (loggedExceptionOnTryOpenPrior)
                    {
                        // Wait after exception
                        Thread.Sleep(1000);
                    }

                    // OpenExisting fails until the game has created the mapping; the view stream's
                    // capacity sets smSize, and the accessor covers the same range read-only.
                    mmf = MemoryMappedFile.OpenExisting(smName);
                    ViewStr = mmf.CreateViewStream();
                    smSize = ViewStr.Capacity;
                    accessor = mmf.CreateViewAccessor(0, smSize, MemoryMappedFileAccess.Read);
                    isOpen = true;
                }
                catch (Exception e)
                {
                    // The error and the user notification are raised once, and only on a failure
                    // at least one minute after the first attempt.
                    if (!loggedExceptionOnTryOpen)
                    {
                        double minutesElapsed = (DateTime.Now - this.timeAtExceptionLog).TotalMinutes;
                        if (minutesElapsed >= 1)
                        {
                            loggedExceptionOnTryOpen = true;
                            ErrorInformer.AddMessage("Didn't find shared memory file " + smName + " | User may not have set up game yet.");
                            ErrorInformer.AddException(e);

                            DialogBoxHandler.AddToNotificationQueueError("Couldn't get data from detected game. It may not be set up correctly.\nYou can find a guide in the Game Setup menu.", 15);
                        }
                    }
                    return false;
                }
                // Logs how long it took from the first attempt to a successful open.
                ErrorInformer.AddMessage(string.Format("Found memory mapped file for {0} after {1} seconds", smName, (DateTime.Now - this.timeAtExceptionLog).TotalSeconds));

                return true;
            }

            /// <summary>
            /// Disposes in stream, accessor, mapping order; all three exist only after a successful
            /// Open.
            /// </summary>
            public void Close()
            {
                isOpen = false;
                ViewStr.Dispose();
                accessor.Dispose();
                mmf.Dispose();
            }

            /// <summary>
            /// Decodes the five leading uint32 fields from a 20-byte read (5 x 4 bytes) and takes
            /// mSequenceNumber from the sequence check rather than from those bytes. A rejected
            /// read leaves the header unchanged.
            /// </summary>
            public void GetHeader(ref Header header)
            {
                test re = ReadFile_2_Buffer(20);
                if (re == null)
                    return;

                byte[] readBuffer = re.buffer;
                if (readBuffer == null)
                    return;

                int index = 0;
                header.mVersion = BitConverter.ToUInt32(readBuffer, index);
                index += sizeof(uint);
                header.mBuildVersionNumber = BitConverter.ToUInt32(readBuffer, index);
                index += sizeof(uint);
                header.mGameState = (GameState)BitConverter.ToUInt32(readBuffer, index);
                index += sizeof(uint);
                header.mSessionState = (SessionState)BitConverter.ToUInt32(readBuffer, index);
                index += sizeof(uint);
                header.mRaceState = (RaceState)BitConverter.ToUInt32(readBuffer, index);
                index += sizeof(uint);
                header.mSequenceNumber = re.sequenceNumber;
            }


            /// <summary>
            /// Copies the first byteLength bytes and reads the uint32 at offset 7320 before and
            /// after the copy. A short view, non-positive length, closed mapping, odd first value,
            /// short read or changed value rejects the copy; null means try again on a later pass.
            /// </summary>
            public test ReadFile_2_Buffer(int byteLength)
            {
                if (ViewStr.Length < byteLength || ViewStr.Length < 7320 || byteLength <= 0 || !this.isOpen)
                    return null;
                UInt32 seq1 = accessor.ReadUInt32(7320);
                // An odd value is treated as a write in progress, so the copy is not even
                // attempted.
                if (seq1 % 2 != 0)
                    return null;
                if (reusableReadBuffer == null || reusableReadBuffer.Length != byteLength)
                    reusableReadBuffer = new byte[byteLength];

                ViewStr.Position = 0;

                int bytesRead = ViewStr.Read(reusableReadBuffer, 0, byteLength);
                UInt32 seq2 = accessor.ReadUInt32(7320);
                // Differing values before and after the copy mean the block changed during the
                // read, so the bytes may mix two frames and are discarded.
                if (bytesRead != byteLength || seq1 != seq2)
                    return null;
                return new test() { buffer = reusableReadBuffer, sequenceNumber = seq1 };
            }


            /// <summary>
            /// Decodes a frame field by field at fixed offsets, advancing index by each field's
            /// size, so the read order has to match the layout exactly: adding or removing one read
            /// shifts every later field. Reads from the mapping when no buffer is passed, and
            /// leaves data untouched if that read fails or the buffer is short.
            /// </summary>
            public void CastData(ref SlightlyMad_extended data, byte[] ReadBuffer = null)
            {
                if (ReadBuffer == null)
                {
                    test re = ReadFile_2_Buffer(frameSize);
                    if (re == null)
                        return;
                    ReadBuffer = re.buffer;
                }
                if (ReadBuffer.Length < frameSize)
                    return;

                int index = 0;

                data.header.mVersion = BitConverter.ToUInt32(ReadBuffer, index);
                index += sizeof(uint);

                data.header.mBuildVersionNumber = BitConverter.ToUInt32(ReadBuffer, index);
                index += sizeof(uint);

                data.header.mGameState = (GameState)BitConverter.ToUInt32(ReadBuffer, index);
                index += sizeof(uint);

                data.header.mSessionState = (SessionState)BitConverter.ToUInt32(ReadBuffer, index);
                index += sizeof(uint);

                data.header.mRaceState = (RaceState)BitConverter.ToUInt32(ReadBuffer, index);
                index += sizeof(uint);

                // The two ints after the 20-byte header put the participant records at byte 28.
                data.mViewedParticipantIndex = BitConverter.ToInt32(ReadBuffer, index);
                index += sizeof(int);

                data.mNumParticipants = BitConverter.ToInt32(ReadBuffer, index);
                index += sizeof(int);

                // Each of the 64 participant records takes 100 bytes: 1 flag byte, 64 name bytes,
                // 3 skipped bytes, 16 bytes of position and lap distance, 12 of race position and
                // lap counts, and 4 of sector. The records therefore end at byte 6428.
                data.mParticipantInfo = new ParticipantInfo[STORED_PARTICIPANTS_MAX];
                // One 64-byte scratch array serves every string field; each Array.Copy overwrites
                // it before conversion, and the later 40-byte compound reads use only its first 40
                // bytes.
                byte[] splitArray = new byte[STORED_PARTICIPANTS_MAX];
                int nameLength = STORED_PARTICIPANTS_MAX;
                for (int i = 0; i < STORED_PARTICIPANTS_MAX; i++)
                {
                    data.mParticipantInfo[i] = new ParticipantInfo();

                    data.mParticipantInfo[i].mIsActive = BitConverter.ToBoolean(ReadBuffer, index);
                    index += sizeof(bool);

                    Array.Copy(ReadBuffer, index, splitArray, 0, nameLength);
                    data.mParticipantInfo[i].mName = Misc.UTF8_Array_2_String(splitArray, 0, nameLength);
                    // Advances past the name plus three further bytes before the position floats.
                    index += nameLength + 3;

                    data.mParticipantInfo[i].mWorldPosition.one = BitConverter.ToSingle(ReadBuffer, index);
                    index += sizeof(float);

                    data.mParticipantInfo[i].mWorldPosition.two = BitConverter.ToSingle(ReadBuffer, index);
                    index += sizeof(float);

                    data.mParticipantInfo[i].mWorldPosition.three = BitConverter.ToSingle(ReadBuffer, index);
                    index += sizeof(float);

                    data.mParticipantInfo[i].mCurrentLapDistance = BitConverter.ToSingle(ReadBuffer, index);
                    index += sizeof(float);

                    data.mParticipantInfo[i].mRacePosition = BitConverter.ToUInt32(ReadBuffer, index);
                    index += sizeof(uint);

                    data.mParticipantInfo[i].mLapsCompleted = BitConverter.ToUInt32(ReadBuffer, index);
                    index += sizeof(uint);

                    data.mParticipantInfo[i].mCurrentLap = BitConverter.ToUInt32(ReadBuffer, index);
                    index += sizeof(uint);

                    data.mParticipantInfo[i].mCurrentSector = BitConverter.ToInt32(ReadBuffer, index);
                    index += sizeof(int);
                }

                data.mUnfilteredThrottle = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mUnfilteredBrake = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mUnfilteredSteering = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mUnfilteredClutch = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                // Car name, class, track location and variation are each read as 64-byte strings,
                // with the laps-in-event count between class and location.
                Array.Copy(ReadBuffer, index, splitArray, 0, nameLength);
                data.mCarName = Misc.UTF8_Array_2_String(splitArray, 0, nameLength);
                index += nameLength;

                Array.Copy(ReadBuffer, index, splitArray, 0, nameLength);
                data.mCarClassName = Misc.UTF8_Array_2_String(splitArray, 0, nameLength);
                index += nameLength;

                data.mLapsInEvent = BitConverter.ToUInt32(ReadBuffer, index);
                index += sizeof(uint);

                Array.Copy(ReadBuffer, index, splitArray, 0, nameLength);
                data.mTrackLocation = Misc.UTF8_Array_2_String(splitArray, 0, nameLength);
                index += nameLength;

                Array.Copy(ReadBuffer, index, splitArray, 0, nameLength);
                data.mTrackVariation = Misc.UTF8_Array_2_String(splitArray, 0, nameLength);
                index += nameLength;

                data.mTrackLength = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mNumSectors = BitConverter.ToInt32(ReadBuffer, index);
                index += sizeof(int);

                // This bool, like mAntiLockActive and mBoostActive further on, reads one byte but
                // advances four, while the per-participant mLapsInvalidated array advances one
                // byte per entry.
                data.mLapInvalidated = BitConverter.ToBoolean(ReadBuffer, index);
                index += 4;

                data.mBestLapTime = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mLastLapTime = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mCurrentTime = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mSplitTimeAhead = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mSplitTimeBehind = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mSplitTime = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mEventTimeRemaining = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mPersonalFastestLapTime = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mWorldFastestLapTime = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mCurrentSector1Time = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mCurrentSector2Time = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mCurrentSector3Time = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mFastestSector1Time = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mFastestSector2Time = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mFastestSector3Time = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mPersonalFastestSector1Time = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mPersonalFastestSector2Time = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mPersonalFastestSector3Time = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mWorldFastestSector1Time = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mWorldFastestSector2Time = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mWorldFastestSector3Time = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                // Enum fields are raw uint casts; a value with no named member is kept as its
                // number and simply matches no comparison in ProcessData.
                data.mHighestFlagColour = (FlagColours)BitConverter.ToUInt32(ReadBuffer, index);
                index += sizeof(uint);

                data.mHighestFlagReason = (FlagReason)BitConverter.ToUInt32(ReadBuffer, index);
                index += sizeof(uint);

                data.mPitMode = (PitMode)BitConverter.ToUInt32(ReadBuffer, index);
                index += sizeof(uint);

                data.mPitSchedule = (PitStopSchedule)BitConverter.ToUInt32(ReadBuffer, index);
                index += sizeof(uint);

                data.mCarFlags = (CarFlags)BitConverter.ToUInt32(ReadBuffer, index);
                index += sizeof(uint);

                data.mOilTempCelsius = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mOilPressureKPa = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mWaterTempCelsius = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mWaterPressureKPa = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mFuelPressureKPa = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mFuelLevel = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mFuelCapacity = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mSpeed = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mRpm = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mMaxRPM = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mBrake = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mThrottle = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mClutch = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mSteering = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mGear = BitConverter.ToInt32(ReadBuffer, index);
                index += sizeof(int);

                data.mNumGears = BitConverter.ToInt32(ReadBuffer, index);
                index += sizeof(int);

                data.mOdometerKM = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mAntiLockActive = BitConverter.ToBoolean(ReadBuffer, index);
                index += 4;

                data.mLastOpponentCollisionIndex = BitConverter.ToInt32(ReadBuffer, index);
                index += sizeof(int);

                data.mLastOpponentCollisionMagnitude = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mBoostActive = BitConverter.ToBoolean(ReadBuffer, index);
                index += 4;

                data.mBoostAmount = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mOrientation.one = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mOrientation.two = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mOrientation.three = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mLocalVelocity.one = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mLocalVelocity.two = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mLocalVelocity.three = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mWorldVelocity.one = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mWorldVelocity.two = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mWorldVelocity.three = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mAngularVelocity.one = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mAngularVelocity.two = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mAngularVelocity.three = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mLocalAcceleration.one = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mLocalAcceleration.two = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mLocalAcceleration.three = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mWorldAcceleration.one = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mWorldAcceleration.two = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mWorldAcceleration.three = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mExtentsCentre.one = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mExtentsCentre.two = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mExtentsCentre.three = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mTyreFlagsew_Front_Left = (TyreFlags)BitConverter.ToUInt32(ReadBuffer, index);
                index += sizeof(uint);

                data.mTyreFlagsew_Front_Right = (TyreFlags)BitConverter.ToUInt32(ReadBuffer, index);
                index += sizeof(uint);

                data.mTyreFlagsew_Rear_Left = (TyreFlags)BitConverter.ToUInt32(ReadBuffer, index);
                index += sizeof(uint);

                data.mTyreFlagsew_Rear_Right = (TyreFlags)BitConverter.ToUInt32(ReadBuffer, index);
                index += sizeof(uint);

                data.mTerrain_Front_Left = (TerrainMaterials)BitConverter.ToUInt32(ReadBuffer, index);
                index += sizeof(uint);

                data.mTerrain_Front_Right = (TerrainMaterials)BitConverter.ToUInt32(ReadBuffer, index);
                index += sizeof(uint);

                data.mTerrain_Rear_Left = (TerrainMaterials)BitConverter.ToUInt32(ReadBuffer, index);
                index += sizeof(uint);

                data.mTerrain_Rear_Right = (TerrainMaterials)BitConverter.ToUInt32(ReadBuffer, index);
                index += sizeof(uint);

                data.mTyreY.FrontLeft = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mTyreY.FrontRight = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mTyreY.RearLeft = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mTyreY.RearRight = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mTyreRPS.FrontLeft = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mTyreRPS.FrontRight = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mTyreRPS.RearLeft = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mTyreRPS.RearRight = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mTyreSlipSpeed.FrontLeft = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mTyreSlipSpeed.FrontRight = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mTyreSlipSpeed.RearLeft = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mTyreSlipSpeed.RearRight = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mTyreTemp.FrontLeft = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mTyreTemp.FrontRight = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mTyreTemp.RearLeft = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mTyreTemp.RearRight = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mTyreGrip.FrontLeft = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mTyreGrip.FrontRight = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mTyreGrip.RearLeft = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mTyreGrip.RearRight = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mTyreHeightAboveGround.FrontLeft = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mTyreHeightAboveGround.FrontRight = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mTyreHeightAboveGround.RearLeft = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mTyreHeightAboveGround.RearRight = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mTyreLateralStiffness.FrontLeft = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mTyreLateralStiffness.FrontRight = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mTyreLateralStiffness.RearLeft = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mTyreLateralStiffness.RearRight = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mTyreWear.FrontLeft = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mTyreWear.FrontRight = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mTyreWear.RearLeft = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mTyreWear.RearRight = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mBrakeDamage.FrontLeft = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mBrakeDamage.FrontRight = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mBrakeDamage.RearLeft = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mBrakeDamage.RearRight = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mSuspensionDamage.FrontLeft = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mSuspensionDamage.FrontRight = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mSuspensionDamage.RearLeft = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mSuspensionDamage.RearRight = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mBrakeTempCelsius.FrontLeft = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mBrakeTempCelsius.FrontRight = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mBrakeTempCelsius.RearLeft = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mBrakeTempCelsius.RearRight = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mTyreTreadTemp.FrontLeft = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mTyreTreadTemp.FrontRight = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mTyreTreadTemp.RearLeft = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mTyreTreadTemp.RearRight = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mTyreLayerTemp.FrontLeft = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mTyreLayerTemp.FrontRight = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mTyreLayerTemp.RearLeft = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mTyreLayerTemp.RearRight = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mTyreCarcassTemp.FrontLeft = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mTyreCarcassTemp.FrontRight = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mTyreCarcassTemp.RearLeft = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mTyreCarcassTemp.RearRight = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mTyreRimTemp.FrontLeft = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mTyreRimTemp.FrontRight = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mTyreRimTemp.RearLeft = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mTyreRimTemp.RearRight = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mTyreInternalAirTemp.FrontLeft = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mTyreInternalAirTemp.FrontRight = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mTyreInternalAirTemp.RearLeft = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mTyreInternalAirTemp.RearRight = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mCrashState = (CrashDamageState)BitConverter.ToUInt32(ReadBuffer, index);
                index += sizeof(uint);

                data.mAeroDamage = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mEngineDamage = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mAmbientTemperature = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mTrackTemperature = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mRainDensity = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mWindSpeed = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mWindDirectionX = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mWindDirectionY = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mCloudBrightness = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                // This counter comes from the frame bytes; at the end of decoding it is copied
                // into data.header.
                data.mSequenceNumber = BitConverter.ToUInt32(ReadBuffer, index);
                index += sizeof(uint);

                data.mWheelLocalPositionY.FrontLeft = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mWheelLocalPositionY.FrontRight = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mWheelLocalPositionY.RearLeft = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mWheelLocalPositionY.RearRight = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mSuspensionTravel.FrontLeft = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mSuspensionTravel.FrontRight = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mSuspensionTravel.RearLeft = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mSuspensionTravel.RearRight = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mSuspensionVelocity.FrontLeft = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mSuspensionVelocity.FrontRight = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mSuspensionVelocity.RearLeft = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mSuspensionVelocity.RearRight = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mAirPressure.FrontLeft = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mAirPressure.FrontRight = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mAirPressure.RearLeft = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mAirPressure.RearRight = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mEngineSpeed = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mEngineTorque = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mWingFront = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mWingRear = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mHandBrake = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                // The per-participant arrays are allocated fresh on every decode, each with 64
                // entries in participant-index order; ProcessData indexes them with currentIndex
                // or CarIdx.
                data.mCurrentSector1Times = new float[STORED_PARTICIPANTS_MAX];
                for (int i = 0; i < STORED_PARTICIPANTS_MAX; i++)
                {
                    data.mCurrentSector1Times[i] = BitConverter.ToSingle(ReadBuffer, index);
                    index += sizeof(float);
                }

                data.mCurrentSector2Times = new float[STORED_PARTICIPANTS_MAX];
                for (int i = 0; i < STORED_PARTICIPANTS_MAX; i++)
                {
                    data.mCurrentSector2Times[i] = BitConverter.ToSingle(ReadBuffer, index);
                    index += sizeof(float);
                }

                data.mCurrentSector3Times = new float[STORED_PARTICIPANTS_MAX];
                for (int i = 0; i < STORED_PARTICIPANTS_MAX; i++)
                {
                    data.mCurrentSector3Times[i] = BitConverter.ToSingle(ReadBuffer, index);
                    index += sizeof(float);
                }

                data.mFastestSector1Times = new float[STORED_PARTICIPANTS_MAX];
                for (int i = 0; i < STORED_PARTICIPANTS_MAX; i++)
                {
                    data.mFastestSector1Times[i] = BitConverter.ToSingle(ReadBuffer, index);
                    index += sizeof(float);
                }

                data.mFastestSector2Times = new float[STORED_PARTICIPANTS_MAX];
                for (int i = 0; i < STORED_PARTICIPANTS_MAX; i++)
                {
                    data.mFastestSector2Times[i] = BitConverter.ToSingle(ReadBuffer, index);
                    index += sizeof(float);
                }

                data.mFastestSector3Times = new float[STORED_PARTICIPANTS_MAX];
                for (int i = 0; i < STORED_PARTICIPANTS_MAX; i++)
                {
                    data.mFastestSector3Times[i] = BitConverter.ToSingle(ReadBuffer, index);
                    index += sizeof(float);
                }

                data.mFastestLapTimes = new float[STORED_PARTICIPANTS_MAX];
                for (int i = 0; i < STORED_PARTICIPANTS_MAX; i++)
                {
                    data.mFastestLapTimes[i] = BitConverter.ToSingle(ReadBuffer, index);
                    index += sizeof(float);
                }

                data.mLastLapTimes = new float[STORED_PARTICIPANTS_MAX];
                for (int i = 0; i < STORED_PARTICIPANTS_MAX; i++)
                {
                    data.mLastLapTimes[i] = BitConverter.ToSingle(ReadBuffer, index);
                    index += sizeof(float);
                }

                data.mLapsInvalidated = new bool[STORED_PARTICIPANTS_MAX];
                for (int i = 0; i < STORED_PARTICIPANTS_MAX; i++)
                {
                    data.mLapsInvalidated[i] = BitConverter.ToBoolean(ReadBuffer, index);
                    index += sizeof(bool);
                }

                data.mRaceStates = new RaceState[STORED_PARTICIPANTS_MAX];
                for (int i = 0; i < STORED_PARTICIPANTS_MAX; i++)
                {
                    data.mRaceStates[i] = (RaceState)BitConverter.ToUInt32(ReadBuffer, index);
                    index += sizeof(uint);
                }
                data.mPitModes = new PitMode[STORED_PARTICIPANTS_MAX];
                for (int i = 0; i < STORED_PARTICIPANTS_MAX; i++)
                {
                    data.mPitModes[i] = (PitMode)BitConverter.ToUInt32(ReadBuffer, index);
                    index += sizeof(uint);
                }

                // Each orientation takes three floats; ProcessData uses only the second component
                // as the heading.
                data.mOrientations = new threeFloats[STORED_PARTICIPANTS_MAX];
                for (int i = 0; i < STORED_PARTICIPANTS_MAX; i++)
                {
                    data.mOrientations[i].one = BitConverter.ToSingle(ReadBuffer, index);
                    index += sizeof(float);

                    data.mOrientations[i].two = BitConverter.ToSingle(ReadBuffer, index);
                    index += sizeof(float);

                    data.mOrientations[i].three = BitConverter.ToSingle(ReadBuffer, index);
                    index += sizeof(float);
                }


                data.mSpeeds = new float[STORED_PARTICIPANTS_MAX];
                for (int i = 0; i < STORED_PARTICIPANTS_MAX; i++)
                {
                    data.mSpeeds[i] = BitConverter.ToSingle(ReadBuffer, index);
                    index += sizeof(float);
                }



                // Per-participant car and class names are 64-byte strings each, 64 entries apiece.
                data.mCarNames = new String[STORED_PARTICIPANTS_MAX];
                for (int i = 0; i < STORED_PARTICIPANTS_MAX; i++)
                {
                    Array.Copy(ReadBuffer, index, splitArray, 0, nameLength);
                    data.mCarNames[i] = Misc.UTF8_Array_2_String(splitArray, 0, nameLength);
                    index += nameLength;
                }

                data.mCarClassNames = new String[STORED_PARTICIPANTS_MAX];
                for (int i = 0; i < STORED_PARTICIPANTS_MAX; i++)
                {
                    Array.Copy(ReadBuffer, index, splitArray, 0, nameLength);
                    data.mCarClassNames[i] = Misc.UTF8_Array_2_String(splitArray, 0, nameLength);
                    index += nameLength;
                }

                data.mEnforcedPitStopLap = BitConverter.ToInt32(ReadBuffer, index);
                index += sizeof(int);

                Array.Copy(ReadBuffer, index, splitArray, 0, nameLength);
                data.mTranslatedTrackLocation = Misc.UTF8_Array_2_String(splitArray, 0, nameLength);
                index += nameLength;

                Array.Copy(ReadBuffer, index, splitArray, 0, nameLength);
                data.mTranslatedTrackVariation = Misc.UTF8_Array_2_String(splitArray, 0, nameLength);
                index += nameLength;

                data.mBrakeBias = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                data.mTurboBoostPressure = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                // From here string fields are 40 bytes wide; nameLength is a local, so the next
                // call starts at 64 again.
                nameLength = TYRE_COMPOUND_NAME_LENGTH_MAX;
                Array.Copy(ReadBuffer, index, splitArray, 0, nameLength);
                data.mTyreCompound_Front_Left = Misc.UTF8_Array_2_String(splitArray, 0, nameLength);
                index += nameLength;

                Array.Copy(ReadBuffer, index, splitArray, 0, nameLength);
                data.mTyreCompound_Front_Right = Misc.UTF8_Array_2_String(splitArray, 0, nameLength);
                index += nameLength;

                Array.Copy(ReadBuffer, index, splitArray, 0, nameLength);
                data.mTyreCompound_Rear_Left = Misc.UTF8_Array_2_String(splitArray, 0, nameLength);
                index += nameLength;

                Array.Copy(ReadBuffer, index, splitArray, 0, nameLength);
                data.mTyreCompound_Rear_Right = Misc.UTF8_Array_2_String(splitArray, 0, nameLength);
                index += nameLength;

                data.mPitSchedules = new PitStopSchedule[STORED_PARTICIPANTS_MAX];
                for (int i = 0; i < STORED_PARTICIPANTS_MAX; i++)
                {
                    data.mPitSchedules[i] = (PitStopSchedule)BitConverter.ToUInt32(ReadBuffer, index);
                    index += sizeof(uint);
                }

                data.mHighestFlagColours = new FlagColours[STORED_PARTICIPANTS_MAX];
                for (int i = 0; i < STORED_PARTICIPANTS_MAX; i++)
                {
                    data.mHighestFlagColours[i] = (FlagColours)BitConverter.ToUInt32(ReadBuffer, index);
                    index += sizeof(uint);
                }

                data.mHighestFlagReasons = new FlagReason[STORED_PARTICIPANTS_MAX];
                for (int i = 0; i < STORED_PARTICIPANTS_MAX; i++)
                {
                    data.mHighestFlagReasons[i] = (FlagReason)BitConverter.ToUInt32(ReadBuffer, index);
                    index += sizeof(uint);
                }

                data.mNationalities = new Nationalities[STORED_PARTICIPANTS_MAX];
                for (int i = 0; i < STORED_PARTICIPANTS_MAX; i++)
                {
                    data.mNationalities[i] = (Nationalities)BitConverter.ToUInt32(ReadBuffer, index);
                    index += sizeof(uint);
                }

                data.mSnowDensity = BitConverter.ToSingle(ReadBuffer, index);
                index += sizeof(float);

                // Aligns data.header with the frame's own counter, since data.header was filled
                // from the start of this buffer, not by GetHeader.
                data.header.mSequenceNumber = data.mSequenceNumber;
            }
        }
        /// <summary>
        /// Pairs the copied bytes with the sequence value that validated them; buffer may be the
        /// reader's reusable array, so it is only valid until the next read of the same length.
        /// </summary>
        public class test
        {
            public byte[] buffer;
            public UInt32 sequenceNumber;
        }

        /// <summary>
        /// Per-slot record: mName is the key used to find the driver again after participants
        /// reorder, and currentIndex is the participant array position found on the latest frame;
        /// mCarName is stored when the slot is created.
        /// </summary>
        private class CarData
        {
            public string mName;
            public string mCarName;
            public int currentIndex;
        }

        /// <summary>
        /// Holds the last raw brake bias so ProcessData can publish only changes.
        /// </summary>
        private class LastValues
        {
            public float BBias;
        }




        /// <summary>
        /// One decoded frame. Being a struct, it is passed by ref to CastData so decoding writes
        /// straight into the field; its arrays are references that are replaced, not refilled, on
        /// each decode.
        /// </summary>
        private struct SlightlyMad_extended
        {
            public Header header;

            public int mViewedParticipantIndex;
            public int mNumParticipants;

            /// <summary>
            /// Always 64 entries after a decode; only indices below mNumParticipants are read by
            /// ProcessData.
            /// </summary>
            public ParticipantInfo[] mParticipantInfo;

            public float mUnfilteredThrottle;
            public float mUnfilteredBrake;
            public float mUnfilteredSteering;
            public float mUnfilteredClutch;

            public string mCarName;
            public string mCarClassName;

            public uint mLapsInEvent;

            public string mTrackLocation;
            public string mTrackVariation;

            public float mTrackLength;
            public int mNumSectors;

            //Timings
            public bool mLapInvalidated;
            public float mBestLapTime;
            public float mLastLapTime;
            public float mCurrentTime;
            public float mSplitTimeAhead;
            public float mSplitTimeBehind;
            public float mSplitTime;
            public float mEventTimeRemaining;
            public float mPersonalFastestLapTime;
            public float mWorldFastestLapTime;
            public float mCurrentSector1Time;
            public float mCurrentSector2Time;
            public float mCurrentSector3Time;
            public float mFastestSector1Time;
            public float mFastestSector2Time;
            public float mFastestSector3Time;
            public float mPersonalFastestSector1Time;
            public float mPersonalFastestSector2Time;
            public float mPersonalFastestSector3Time;
            public float mWorldFastestSector1Time;
            public float mWorldFastestSector2Time;
            public float mWorldFastestSector3Time;

            //Flags
            public FlagColours mHighestFlagColour;
            public FlagReason mHighestFlagReason;

            //Pit Info
            public PitMode mPitMode;
            public PitStopSchedule mPitSchedule;

            //Car State
            public CarFlags mCarFlags;
            public float mOilTempCelsius;
            public float mOilPressureKPa;
            public float mWaterTempCelsius;
            public float mWaterPressureKPa;
            public float mFuelPressureKPa;
            public float mFuelLevel;
            public float mFuelCapacity;
            public float mSpeed;
            public float mRpm;
            public float mMaxRPM;
            public float mBrake;
            public float mThrottle;
            public float mClutch;
            public float mSteering;
            public int mGear;
            public int mNumGears;
            public float mOdometerKM;
            public bool mAntiLockActive;
            public int mLastOpponentCollisionIndex;
            public float mLastOpponentCollisionMagnitude;
            public bool mBoostActive;
            public float mBoostAmount;
            public threeFloats mOrientation;
            public threeFloats mLocalVelocity;
            public threeFloats mWorldVelocity;
            public threeFloats mAngularVelocity;
            public threeFloats mLocalAcceleration;
            public threeFloats mWorldAcceleration;
            public threeFloats mExtentsCentre;

            //Wheels / Tyres
            public TyreFlags mTyreFlagsew_Front_Left;
            public TyreFlags mTyreFlagsew_Front_Right;
            public TyreFlags mTyreFlagsew_Rear_Left;
            public TyreFlags mTyreFlagsew_Rear_Right;

            public TerrainMaterials mTerrain_Front_Left;
            public TerrainMaterials mTerrain_Front_Right;
            public TerrainMaterials mTerrain_Rear_Left;
            public TerrainMaterials mTerrain_Rear_Right;

            public Wheel mTyreY;
            public Wheel mTyreRPS;
            public Wheel mTyreSlipSpeed;
            public Wheel mTyreTemp;
            public Wheel mTyreGrip;
            public Wheel mTyreHeightAboveGround;
            public Wheel mTyreLateralStiffness;
            public Wheel mTyreWear;
            public Wheel mBrakeDamage;
            public Wheel mSuspensionDamage;
            public Wheel mBrakeTempCelsius;
            public Wheel mTyreTreadTemp;
            public Wheel mTyreLayerTemp;
            public Wheel mTyreCarcassTemp;
            public Wheel mTyreRimTemp;
            public Wheel mTyreInternalAirTemp;

            //Car Damage
            public CrashDamageState mCrashState;
            public float mAeroDamage;
            public float mEngineDamage;

            //Weather
            public float mAmbientTemperature;
            public float mTrackTemperature;
            public float mRainDensity;
            public float mWindSpeed;
            public float mWindDirectionX;
            public float mWindDirectionY;
            public float mCloudBrightness;

            public volatile uint mSequenceNumber;

            public Wheel mWheelLocalPositionY;
            public Wheel mSuspensionTravel;
            public Wheel mSuspensionVelocity;

            public Wheel mAirPressure;
            public float mEngineSpeed;
            public float mEngineTorque;
            public float mWingFront;
            public float mWingRear;
            public float mHandBrake;
            public float[] mCurrentSector1Times;
            public float[] mCurrentSector2Times;
            public float[] mCurrentSector3Times;
            public float[] mFastestSector1Times;
            public float[] mFastestSector2Times;
            public float[] mFastestSector3Times;
            public float[] mFastestLapTimes;
            public float[] mLastLapTimes;
            public bool[] mLapsInvalidated;
            public RaceState[] mRaceStates;
            public PitMode[] mPitModes;
            public threeFloats[] mOrientations;

            public float[] mSpeeds;
            public string[] mCarNames;
            public string[] mCarClassNames;
            public int mEnforcedPitStopLap;
            public string mTranslatedTrackLocation;
            public string mTranslatedTrackVariation;
            public float mBrakeBias;
            public float mTurboBoostPressure;
            public string mTyreCompound_Front_Left;
            public string mTyreCompound_Front_Right;
            public string mTyreCompound_Rear_Left;
            public string mTyreCompound_Rear_Right;

            public PitStopSchedule[] mPitSchedules;
            public FlagColours[] mHighestFlagColours;
            public FlagReason[] mHighestFlagReasons;
            public Nationalities[] mNationalities;
            public float mSnowDensity;
        }

        /// <summary>
        /// mCurrentSector is used 0-based in ProcessData, which adds 1 before comparing it with
        /// stored sectors or passing it on; mCurrentLap and mLapsCompleted drive lap adding and
        /// trimming.
        /// </summary>
        private struct ParticipantInfo
        {
            public bool mIsActive;
            public string mName;
            public threeFloats mWorldPosition;
            public float mCurrentLapDistance;
            public uint mRacePosition;
            public uint mLapsCompleted;
            public uint mCurrentLap;
            public int mCurrentSector;
        }

        /// <summary>
        /// Four per-wheel values in front-left, front-right, rear-left, rear-right order, read in
        /// that order by CastData.
        /// </summary>
        private struct Wheel
        {
            public float FrontLeft;
            public float FrontRight;
            public float RearLeft;
            public float RearRight;
        }

        /// <summary>
        /// Only None is named; other uint values are still stored by the cast in CastData and keep
        /// their numeric value.
        /// </summary>
        private enum Nationalities
        {
            None = 0
        }

        /// <summary>
        /// Bit flags cast from one uint; ProcessData only tests SPEED_LIMITER.
        /// </summary>
        [Flags]
        private enum CarFlags
        {
            HEADLIGHT = (1 << 0),
            ENGINE_ACTIVE = (1 << 1),
            ENGINE_WARNING = (1 << 2),
            SPEED_LIMITER = (1 << 3),
            ABS = (1 << 4),
            HANDBRAKE = (1 << 5)
        }

        /// <summary>
        /// Generic triple; ProcessData uses component two of each orientation as the heading and
        /// passes positions to CarCoordinates as three, one, two.
        /// </summary>
        private struct threeFloats
        {
            public float one;
            public float two;
            public float three;
        }

        /// <summary>
        /// Members map by position to the uint read from the header; only INGAME_PLAYING and
        /// INGAME_INMENU_TIME_TICKING let a frame through, and INGAME_RESTARTING also schedules a
        /// reset.
        /// </summary>
        private enum GameState
        {
            EXITED,           // Game left front-end (played or quit)
            FRONT_END,      // Waiting on front-end to start
            INGAME_PLAYING,    // Player is actually in control of a driver during gameplay (ie not in the menus, pre-race, post race, etc)
            INGAME_PAUSED,     // Paused
            INGAME_INMENU_TIME_TICKING, // In-game menus which dont pause the game
            INGAME_RESTARTING, // Restarting event
            INGAME_REPLAY,     // All non-player-controlled states, including the time when a player gets knocked out 
            FRONT_END_REPLAY,   //Only if the front end is actually rendering a scene behind it
            MAX
        }


        /// <summary>
        /// Filled by GetHeader into the class field and by CastData into data.header; GetHeader
        /// takes mSequenceNumber from the sequence check, CastData from the frame bytes.
        /// </summary>
        private struct Header
        {
            // Build version number. Increases by one with each new build.
            public uint mVersion;

            // Build version number of this memory mapped file.
            public uint mBuildVersionNumber;

            public GameState mGameState;
            public SessionState mSessionState;
            public RaceState mRaceState;
            public uint mSequenceNumber;
        }

        /// <summary>
        /// Member order matters because values come from a uint cast; ProcessData maps eight of
        /// these colours to FIA flags.
        /// </summary>
        private enum FlagColours
        {
            NONE = 0,    //  Not used for actual flags, only for some query functions          
            GREEN,       //  End of danger zone, or good to go          
            BLUE,        //  Faster car on same lap          
            SLOW_CAR,    //  Slower car on same lap          
            WHITE_FINAL_LAP, //   White          
            RED,         //  Race will be stopped          
            YELLOW,      //  Danger on the racing surface - no overtaking          
            DOUBLE_YELLOW,//  Danger on the racing surface - no overtaking          
            BLACK_AND_WHITE,//  Blue warning flag          
            BLACK_ORANGE_CIRCLE, //   Mechanical failure warning flag          
            BLACK,       //  Disqualified          
            CHEQUERED,//  Chequer - end of race          
            MAX
        }



        /// <summary>
        /// Decoded into the frame but not read by ProcessData.
        /// </summary>
        private enum FlagReason
        {
            FLAG_REASON_NONE = 0,
            FLAG_REASON_SOLO_CRASH,
            FLAG_REASON_VEHICLE_CRASH,
            FLAG_REASON_VEHICLE_OBSTRUCTION,
            FLAG_REASON_MAX
        }


        /// <summary>
        /// Member order matters because values come from a uint cast; ProcessData groups them into
        /// the three pit states described at the pit-state mapping.
        /// </summary>
        private enum PitMode
        {
            NONE,    // Just to query the mode, not for using it
            DRIVING_INTO_PITS, // Not available via SDK
            IN_PIT,  // Sitting in the pit or pit box (not seated behind the wheel)
            DR_OUT_OF_PITS, // Not available via SDK
            IN_GARAGE,   // Either in garage stall or "Waiting to be Signaled" status
            DR_OUT_OF_GARAGE, // Not available via SDK
            MAX
        }


        /// <summary>
        /// Decoded per participant and for the player; ProcessData only checks that the array
        /// exists.
        /// </summary>
        private enum PitStopSchedule
        {
            NONE = 0,
            PLAYER_REQUESTED, //  Stop when the player wants to 
            ENGINEER_REQUESTED,// Crew chief wants to bring you in for a stop and pre-notes it for you 
            DAMAGE_REQUESTED,// Repairs needed, nasty vibration, smoke, imminent engine failure, etc
            MANDATORY,//  Pit stop is required because the rule-book rules against running low on fuel, etc 
            DRIVE_THROUGH,//	Drive-through needed 
            STOP_GO,// Stop-go penalty (stop in your box for a number of seconds) needed 
            PITSPOT_OCCUPIED,// You intended to stop, but another car (including the car behind) may have taken your spot ...so do another lap 
            MAX
        }


        /// <summary>
        /// Order is relied on: greater than RACING means finished, disqualified, retired or DNF,
        /// and a header value at or below INVALID, or at or above RACESTATE_MAX, rejects the frame.
        /// </summary>
        private enum RaceState
        {
            INVALID = 0,
            NOT_STARTED,
            RACING,
            FINISHED,
            DISQUALIFIED,
            RETIRED,
            DNF, // Did Not Finish - failed to finish but not disqualified or retired (perhaps not enough time was taken to complete?)
            RACESTATE_MAX
        }


        /// <summary>
        /// Order is relied on: a header value at or below INVALID or at or above MAX rejects the
        /// frame, and SessionID stores these values as ints.
        /// </summary>
        private enum SessionState
        {
            INVALID = 0,
            PRACTICE,
            TEST,
            QUALIFY,
            FORMATION_LAP,
            RACE,
            TIME_ATTACK,
            MAX
        }


        /// <summary>
        /// Bit flags cast per wheel from one uint each; decoded but not read by ProcessData.
        /// </summary>
        [Flags]
        private enum TyreFlags
        {
            ATTACHED = 1,
            INFLATED = 2,
            IS_ON_GROUND = 4
        }



        /// <summary>
        /// Surface types per wheel, cast from one uint each; decoded but not read by ProcessData.
        /// </summary>
        private enum TerrainMaterials
        {
            TERRAIN_ROAD = 0,
            TERRAIN_LOW_GRIP_ROAD = 1,
            TERRAIN_BUMPY_ROAD1 = 2,
            TERRAIN_BUMPY_ROAD2 = 3,
            TERRAIN_BUMPY_ROAD3 = 4,
            TERRAIN_MARBLES = 5,
            TERRAIN_GRASSY_BERMS = 6,
            TERRAIN_GRASS = 7,
            TERRAIN_GRAVEL = 8,
            TERRAIN_BUMPY_GRAVEL = 9,
            TERRAIN_RUMBLE_STRIPS = 10,
            TERRAIN_DRAINS = 11,
            TERRAIN_TYREWALLS = 12,
            TERRAIN_CEMENTWALLS = 13,
            TERRAIN_GUARDRAILS = 14,
            TERRAIN_SAND = 15,
            TERRAIN_BUMPY_SAND = 16,
            TERRAIN_DIRT = 17,
            TERRAIN_BUMPY_DIRT = 18,
            TERRAIN_DIRT_ROAD = 19,
            TERRAIN_BUMPY_DIRT_ROAD = 20,
            TERRAIN_PAVEMENT = 21,
            TERRAIN_DIRT_BANK = 22,
            TERRAIN_WOOD = 23,
            TERRAIN_DRY_VERGE = 24,
            TERRAIN_EXIT_RUMBLE_STRIPS = 25,
            TERRAIN_GRASSCRETE = 26,
            TERRAIN_LONG_GRASS = 27,
            TERRAIN_SLOPE_GRASS = 28,
            TERRAIN_COBBLES = 29,
            TERRAIN_SAND_ROAD = 30,
            TERRAIN_BAKED_CLAY = 31,
            TERRAIN_ASTROTURF = 32,
            TERRAIN_SNOWHALF = 33,
            TERRAIN_SNOWFULL = 34,
            TERRAIN_DAMAGED_ROAD1 = 35,
            TERRAIN_TRAIN_TRACK_ROAD = 36,
            TERRAIN_BUMPYCOBBLES = 37,
            TERRAIN_ARIES_ONLY = 38,
            TERRAIN_ORION_ONLY = 39,
            TERRAIN_B1RUMBLES = 40,
            TERRAIN_B2RUMBLES = 41,
            TERRAIN_ROUGH_SAND_MEDIUM = 42,
            TERRAIN_ROUGH_SAND_HEAVY = 43,
            TERRAIN_SNOWWALLS = 44,
            TERRAIN_ICE_ROAD = 45,
            TERRAIN_RUNOFF_ROAD = 46,
            TERRAIN_ILLEGAL_STRIP = 47,
            TERRAIN_PAINT_CONCRETE = 48,
            TERRAIN_PAINT_CONCRETE_ILLEGAL = 49,
            TERRAIN_RALLY_TARMAC = 50,
            TERRAIN_MAX = 51
        }

        /// <summary>
        /// Cast from one uint in CastData; decoded but not read by ProcessData.
        /// </summary>
        private enum CrashDamageState
        {
            NONE = 0,     // None         
            OFFTRACK,     // Off the track       
            LARGE_PROP,   // Large Prop - whole wing, half the engine cover, big chunk of cowls/bargeboard, etc.         
            SPINNING,     // Spinning         
            ROLLING,   // Rolling         
            CRASH_MAX
        }


        private enum CurrentSector
        {
            INVALID = 0,
            START,
            S_1,
            S_2,
            FINISH,
            STOP,
            SECTOR_MAX
        }
    }
}
