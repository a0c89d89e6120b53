/*
 * Polls a racing simulator's three named shared-memory blocks (graphics, physics and static data)
 * from inside the constructor, no more often than once per 10 ms. Each block is parsed into a
 * struct by walking byte offsets, and the results are pushed into GlobalSimData as laps, sectors,
 * flags, fuel, driver aids, temperatures and LED states. Each tick casts the graphics block first;
 * only when its status is live does it cast the static and physics blocks and call ProcessPassiv,
 * ProcessPhysic and ProcessGrafic, in that order. The shared reset flag ties the three together:
 * the first two raise it on car, track, sector or packet-counter changes, and ProcessGrafic
 * consumes it by clearing GlobalSimData and reinitialising session state. Side paths record raw
 * frames to binary files or replay them instead of live memory, and the highest gear seen per car
 * is kept in an INI file.
 */
using IniParser;
using IniParser.Model;
using Race_Hub_Scripts.Services.Helpers;
using Race_Hub_Scripts.Services.SimData;
using Race_Hub_Scripts.Services.SimData.SimClasses.AC.Udp;
using ServicesAndManagers;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;
using System.Threading;
using IXNENORManager.RaceHub.SimData.SimClasses.AcdFile;
using static IXNENORManager.RaceHub.SimData.SimClasses.AcdFile.AcdMain;

namespace Assets.Race_Hub_Scripts.Services.SimData.GameClasses
{
    /// <summary>
    /// Constructing an instance blocks the calling thread inside the polling loop. By the time the
    /// constructor returns, polling has ended, the views are closed and the connection state is
    /// Off. All fields below live only for the duration of that loop.
    /// </summary>
    public class AC
    {
        //reset triggers
        private int Old_Pack_physic = 0;
        /// <summary>
        /// Last graphics packet id handled by ProcessGrafic; Old_Pack_physic above is the physics
        /// counterpart. An equal id means nothing new arrived, so the method returns early. A
        /// smaller id means the counter restarted, which raises reset. Both are set to -1 at the
        /// end of a reset so the next packet is processed whatever its id.
        /// </summary>
        private int Old_Pack_Grafic = 0;
        /// <summary>
        /// Set by the reset block from numberOfLaps: a count of zero or less makes it true, and
        /// then no lap-based race length is published.
        /// </summary>
        private bool Unlimited_Laps = false;
        /// <summary>
        /// Set true by the reset block in race sessions, where timing is followed through
        /// StartingState instead. In other sessions it is false, and TimeLeft is pushed to
        /// GlobalSimData on every processed graphics packet.
        /// </summary>
        private bool Unlimited_Time = false;
        /// <summary>
        /// Only meaningful while SessionID is 2 (AC_RACE). It moves from WaitingForCoutndown or
        /// countDown to Started once sessionTimeLeft turns negative. RaceStart is fired only on
        /// that transition into Started.
        /// </summary>
        private RaceState StartingState = RaceState.None;
        /// <summary>
        /// Seconds left on the session clock when the reset block last ran, or 0 if the race had
        /// already started. Elapsedtime is always derived as TLeftAtStart minus the current
        /// TimeLeft.
        /// </summary>
        private double TLeftAtStart = 0;

        /// <summary>
        /// Completed-lap count from the last processed graphics packet. A later packet with fewer
        /// completed laps means the session restarted, and ProcessGrafic raises reset.
        /// </summary>
        private float oldLaps = 0;
        /// <summary>
        /// Seconds since the session clock was captured into TLeftAtStart. Example: TLeftAtStart
        /// 600 and TimeLeft 540 give 60. A drop of more than one second between packets is treated
        /// as a restart.
        /// </summary>
        public double Elapsedtime = 0;
        /// <summary>
        /// Seconds remaining on the session clock, converted from the millisecond value in the
        /// graphics block. Example: sessionTimeLeft 125000 gives 125.
        /// </summary>
        public double TimeLeft = 0;

        /// <summary>
        /// Raw AC_SESSION_TYPE value of the current session; 2 is AC_RACE, which is what every
        /// race-specific branch tests. Session holds the readable name mapped from it in
        /// ProcessGrafic.
        /// </summary>
        public int SessionID;
        public string Session;


        //Flags
        public bool Finished = false;
        /// <summary>
        /// Outside race sessions, true only while the driver is neither on an in-lap or out-lap nor
        /// finished. In a race it is set true when the start is detected. It is passed to
        /// UpdateFuel on every processed packet.
        /// </summary>
        public bool HotLap= false;
        /// <summary>
        /// Cleared by resets and by the race countdown branch. No other assignment exists in this
        /// class, so they stay false once the reset block completes.
        /// </summary>
        private bool inLap= false;
        private bool OutLap= false;
        /// <summary>
        /// Latched when the penalty flag appears and released once penaltyTime is no longer
        /// positive; cleared by every reset.
        /// </summary>
        private bool Penalty_Pending = false;

        /// <summary>
        /// The three shared-memory readers. Their CastData methods fill the Data and Header structs
        /// that the Process methods read, so each tick must cast before it processes.
        /// </summary>
        private SMMF_AC_Grafic Grafic = new SMMF_AC_Grafic();
        private SMMF_AC_Physic Physic = new SMMF_AC_Physic();
        private SMMF_AC_Static Passive = new SMMF_AC_Static();

        /// <summary>
        /// Starts true so the first valid frame runs the full initialisation in ProcessGrafic. Any
        /// of the three Process methods can raise it, and only ProcessGrafic's reset block clears
        /// it.
        /// </summary>
        private bool reset = true;

        /// <summary>
        /// Previous aid and ERS values used for change detection. Null means the next physics
        /// packet publishes every value without firing change events. Resets set both back to null.
        /// </summary>
        private LastValues lastValues;
        private LastERSValues lastERSValues;

        /// <summary>
        /// Set by ProcessGrafic after it publishes a new packet and cleared by the main loop once
        /// it has reported the update. While it stays false, the loop counts down to the pause
        /// timeout.
        /// </summary>
        private bool refreshLCD = false;
        //fileName
        string CarName = "";
        /// <summary>
        /// CarName is the car model string from the static block. TrackName is the track name
        /// joined with its layout. A change in either raises reset, and CarName is also the key
        /// under which the highest gear is stored in the INI file.
        /// </summary>
        string TrackName = "";

        //recording and playback vars
        private bool Recording = false;
        /// <summary>
        /// When true, frames come from the recorded files through PhysX_GFX_Read instead of the
        /// live shared memory, and the views are neither opened nor closed by the loop.
        /// </summary>
        private bool Playback = false;
        /// <summary>
        /// Byte position of the next record in the playback frame file. It advances by one
        /// physics-plus-graphics record per successful read and is set back to 0 when the loop
        /// ends.
        /// </summary>
        private long OffsetPlayback = 0;
        /// <summary>
        /// Paths of the two files read in playback: one holding the length-prefixed static block,
        /// the other holding consecutive length-prefixed physics and graphics records.
        /// </summary>
        private string PlaybackStaticFile = "";
        private string PlaybackPhsXGfxFile = "";

        /// <summary>
        /// Marks that the static block has been handled, either written once while recording or
        /// loaded once during playback. The two paths share this single flag.
        /// </summary>
        private bool isWrittenStatic = false;
        /// <summary>
        /// Environment.TickCount deadline in milliseconds. Recording writes a frame only after it
        /// passes, then pushes it 25 ms ahead. Playback reads the next frame only after it passes,
        /// then pushes it 5 ms ahead.
        /// </summary>
        private int RecordTicks = 0;
        /// <summary>
        /// Recording output folder; PhysX_GFX_2_File creates it when absent and appends the
        /// timestamp and file suffix directly to this path.
        /// </summary>
        private string RecordFolder = @"D:\SMM Recording\AC\";
        /// <summary>
        /// Timestamp captured when the constructor starts, so both recording files of one run share
        /// the same name prefix.
        /// </summary>
        private string datestring_Rec;

        /// <summary>
        /// Set false only when ProcessGrafic publishes a packet. Set true whenever the loop sees
        /// non-live status, invalid data or closed views.
        /// </summary>
        public bool isPaused = true;

        /// <summary>
        /// Highest gear index reported to GlobalSimData. It comes from the car data when that gives
        /// a positive value, otherwise from the INI file. It rises whenever a higher gear is seen
        /// while driving.
        /// </summary>
        private int maxGear;

        /// <summary>
        /// Car data looked up by model name. ProcessPhysic reads its TC/ABS step tables and tyre
        /// temperature windows, and ProcessGrafic and ProcessPassiv read its names, fuel capacity
        /// and gear count.
        /// </summary>
        private AcdCarData acdCarData;

        private Sim_ID simID = Sim_ID.AC;

        /// <summary>
        /// Secondary UDP listener, set up only after the shared memory has marked the connection
        /// Connected. It is stopped when the loop ends if it was listening.
        /// </summary>
        private ACUdpHandler udpHandler = new ACUdpHandler();

        /// <summary>
        /// Time of the last failed UDP setup in UTC. The initial MinValue lets the first attempt
        /// run immediately. Later attempts wait at least 10 seconds after a failure.
        /// </summary>
        private DateTime lastUdpHandlerSetupFailedAttempt = DateTime.MinValue;

        /// <summary>
        /// Time the last packet was published. The loop compares it with GlobalData.pauseTimeOut to
        /// switch the connection to Paused when data stops changing.
        /// </summary>
        private DateTime lastReceivedDate;

        /// <summary>
        /// Runs the entire session. It seeds empty TC and ABS tables, then loops while SimConnect
        /// reports the process running and the application is not quitting. Each pass throttles to
        /// 10 ms, retries UDP setup, opens or replays the data, and processes it when live.
        /// Exceptions inside a pass are logged and the loop continues. On exit it stops UDP, closes
        /// the views and reports Off.
        /// </summary>
        public AC(List<string> ProcessNames)
        {
            //init Recording timer date
            datestring_Rec = DateTime.Now.ToString("yyyy-MM-dd_[HH-mm-ss]");

            refreshLCD = false;
            CarName = "";
            TrackName = "";
            isPaused = true;

            // The empty TC and ABS dictionaries let ProcessPhysic index TcAbsDict[KeyShort.TC] and
            // [KeyShort.ABS] before any car data has been loaded, without a missing-key exception.
            acdCarData = new AcdCarData();
            acdCarData.TcAbsDict = new Dictionary<KeyShort, Dictionary<decimal, int>>();
            acdCarData.TcAbsDict[KeyShort.TC] = new Dictionary<decimal, int>();
            acdCarData.TcAbsDict[KeyShort.ABS] = new Dictionary<decimal, int>();

            // Validity of the last cast of each block. In playback they stay at whatever the last
            // successful PhysX_GFX_Read set, because the live casts are skipped.
            bool PhysValid = false, GrafValid = false, StaticValid = false;
            lastReceivedDate = DateTime.Now;

            GlobalData.SetConnectionState(ConnectionState.Initializing);

            // starttime marks the start of each pass and waittime is the minimum pass length in
            // milliseconds.
            DateTime starttime = DateTime.Now;
            float waittime = 10;

            //start main loop;
            while (SimConnect.SimRunning(ProcessNames, simID) && !ApplicationQuitManager.IsQuitting)
            {
                try
                {
                    // Sleeps off the rest of the 10 ms window. Example: if the previous pass
                    // started 3 ms ago, the thread sleeps 7 ms. A pass that took 10 ms or more is
                    // followed immediately by the next one.
                    double elapsedms = (DateTime.Now - starttime).TotalMilliseconds;
                    if (elapsedms < waittime)
                    {
                        Thread.Sleep((int)(waittime - elapsedms));
                    }

                    starttime = DateTime.Now;

                    // UDP setup is tried only once shared memory has produced data (state
                    // Connected), only until it succeeds, and no sooner than 10 seconds after a
                    // failed attempt.
                    if (GlobalData.ConnectionInfo == ConnectionState.Connected && !udpHandler.SetupComplete && DateTime.UtcNow - lastUdpHandlerSetupFailedAttempt > TimeSpan.FromSeconds(10))
                    {
                        if (udpHandler.TrySetup())
                        {
                            udpHandler.StartListening();
                        }
                        else
                        {
                            lastUdpHandlerSetupFailedAttempt = DateTime.UtcNow;
                        }
                    }

                    //do mmf setup
                    if (!Playback)
                    {
                        // Reopens any view that is closed, covering both first start and the
                        // simulator recreating its memory. A failed Open leaves isOpen false,
                        // which sends this pass to the Initializing branch below.
                        if (!Grafic.isOpen)
                            Grafic.Open();

                        if (!Physic.isOpen)
                            Physic.Open();

                        if (!Passive.isOpen)
                            Passive.Open();
                    }
                    else 
                    {
                        // In playback, the next recorded frame is loaded once RecordTicks has
                        // passed. A successful read marks all three blocks valid; a failed one,
                        // such as end of file, leaves the flags as they were.
                        if (RecordTicks < Environment.TickCount)
                        {
                            if (PhysX_GFX_Read())
                            {
                                PhysValid = true;
                                GrafValid = true;
                                StaticValid = true;
                            }
                        }
                        else 
                        {
                            // Not yet time for the next recorded frame: wait 1 ms and skip
                            // processing entirely for this pass.
                            Thread.Sleep(1);
                            continue;
                        }
                    }

                    //do actual game logic
                    if (Grafic.isOpen && Passive.isOpen && Physic.isOpen)
                    {
                        if (!Playback)
                        {
                            // Graphics is cast before the others because its header status decides
                            // whether the physics and static blocks are read at all. CastData also
                            // returns false when the status is not live.
                            GrafValid = Grafic.CastData();
                        }
                        
                        // The non-short-circuit & still evaluates both operands, but since both
                        // are bool the result is the same as &&. A status other than live pauses
                        // the connection.
                        if (Grafic.Header.AC_STATUS == AC_STATUS.AC_LIVE & GrafValid)//green flag
                        {
                            if (!Playback)
                            {
                                // Static and physics are cast only while the graphics status is
                                // live; in playback the bytes were already cast by PhysX_GFX_Read.
                                StaticValid = Passive.CastData();
                                PhysValid = Physic.CastData();
                            }

                            if (StaticValid & PhysValid & GrafValid)
                            {
                                // The order matters. ProcessPassiv may load new car data and raise
                                // reset. ProcessPhysic reloads maxGear when reset is set and may
                                // raise it itself. ProcessGrafic then consumes reset and clears
                                // it, so running it earlier would leave the other two seeing a
                                // reset that is already gone.
                                ProcessPassiv();
                                ProcessPhysic();
                                ProcessGrafic();

                                //check if asynced with plugin
                                if (refreshLCD)
                                {
                                    // A new graphics packet was published this pass, so the
                                    // connection counts as live. Listeners are notified once per
                                    // published packet.
                                    GlobalData.SetConnectionState(ConnectionState.Connected);
                                    lastReceivedDate = DateTime.Now;
                                    GlobalSimData.OnSimDataUpdated();
                                  
                                    refreshLCD = false;
                                }
                                else if (GlobalData.ConnectionInfo != ConnectionState.Paused && DateTime.Now - lastReceivedDate > GlobalData.pauseTimeOut)
                                {
                                    // No new graphics packet for longer than pauseTimeOut, for
                                    // example with the simulator paused while still reporting live
                                    // status, switches the state to Paused once.
                                    GlobalData.SetConnectionState(ConnectionState.Paused);
                                }

                                //write Recording file
                                if (Recording)
                                    PhysX_GFX_2_File();
                            }
                            else
                            {
                                // Live status but at least one block failed its cast or
                                // consistency check; nothing is processed this pass.
                                isPaused = true;
                                GlobalData.SetConnectionState(ConnectionState.Paused);
                            }
                        }
                        else
                        {
                            // Graphics not live or its cast failed (replay, pause, menu, or
                            // unstable reads).
                            isPaused = true;
                            GlobalData.SetConnectionState(ConnectionState.Paused);
                            
                        }
                    }
                    else
                    {
                        // At least one of the views is not open yet, so the simulator's shared
                        // memory is not fully available.
                        isPaused = true;
                        GlobalData.SetConnectionState(ConnectionState.Initializing);
                    }
                }
                catch (Exception e)
                {
                    // Any exception in a pass is recorded and the loop keeps running, so one bad
                    // frame does not end the session.
                    GlobalSimData.AddException(e);
                }
            }

            // Stopped only if setup had succeeded and the listener is running.
            if (udpHandler.SetupComplete && udpHandler.IsListening)
            {
                udpHandler.StopListening();
            }


            //close MMF on close app
            if (!Playback)
            {
                // Live views are closed only when they were opened by this loop, since playback
                // never opens them.
                if (Grafic.isOpen)
                    Grafic.Close();

                if (Physic.isOpen)
                    Physic.Close();

                if (Passive.isOpen)
                    Passive.Close();
            }
            else
            {
                // Rewinds playback so that a later run would begin at the first recorded frame.
                OffsetPlayback = 0;
            }

            // Reported once the loop has exited, whichever condition ended it.
            GlobalData.SetConnectionState(ConnectionState.Off);
        }

        /// <summary>
        /// Turns the graphics block into session, lap, sector, flag, fuel and timing updates. It
        /// returns early for a repeated packet id. It raises reset on counter, lap, clock or
        /// session-type changes. When reset is set, it reinitialises GlobalSimData and this
        /// object's session state instead of publishing normal data. Otherwise it publishes the
        /// frame and sets refreshLCD so the main loop reports the update.
        /// </summary>
        private void ProcessGrafic()
        {
            try
            {
                // Same packet as last time: nothing has changed, and refreshLCD stays false so the
                // pause timeout keeps running.
                if (Old_Pack_Grafic == Grafic.Header.packetId)
                    return;

                // A smaller packet id or fewer completed laps than before both mean the session
                // restarted.
                if (Old_Pack_Grafic > Grafic.Header.packetId)
                    reset = true;
                if (oldLaps > Grafic.Data.completedLaps)
                    reset = true;

                // The graphics block uses infinity for a session without an available timer. All
                // clock logic is skipped then, except the race check below.
                if (!Double.IsInfinity(Grafic.Data.sessionTimeLeft))
                {
                    // Milliseconds to seconds, e.g. 90500 gives 90.5.
                    TimeLeft = Convert.ToDouble(Grafic.Data.sessionTimeLeft/ 1000.0);
                    //update StartingState
                    if (SessionID == 2)
                    {
                        // In a race, a negative clock means the start has happened. Example: -250
                        // ms left marks the race Started and fires RaceStart once. A positive
                        // value means the pre-race countdown is still running.
                        if (Grafic.Data.sessionTimeLeft < 0)
                        {
                            if (StartingState != RaceState.Started)
                            {
                                // Guarded by the Started check so that RaceStart fires once per
                                // race, not on every packet after the start.
                                HotLap = true;
                                StartingState = RaceState.Started;
                                GlobalSimData.RaceStart();
                            }
                        }
                        else
                        {
                            // During the countdown the lap flags are cleared and the remaining
                            // seconds are published with the countdown formatting.
                            StartingState = RaceState.countDown;
                            inLap = false;
                            OutLap = false;
                            GlobalSimData.UpdateTimeLeft(new CustomTimes(TimeLeft,false, 1, false, TimeType.Seconds));
                        }
                    }

                    //reset elapstime if negative
                    if (Elapsedtime > TLeftAtStart - TimeLeft)
                    {
                        // The new elapsed time is more than one second below the previous one,
                        // i.e. the clock jumped backwards, so the session is treated as restarted.
                        // Example: Elapsedtime 60 and a new value of 58.5 triggers a reset; 59.5
                        // does not.
                        if (Elapsedtime - 1 > TLeftAtStart - TimeLeft)
                        {
                            reset = true;
                        }
                    }
                    // Recomputed on each processed packet. Example: TLeftAtStart 600 s and
                    // TimeLeft 480 s give 120 s elapsed.
                    Elapsedtime = TLeftAtStart - TimeLeft;
                }
                else if (SessionID == 2 && StartingState > RaceState.WaitingForCoutndown)
                {
                    // A race that had a clock, or was counting down or started, and now reports
                    // infinity has left that session, so everything is reset.
                    reset = true;
                }

                // SessionID still holds the previous packet's type here, so this comparison
                // detects a session change before the new value is stored.
                if (SessionID != (int)Grafic.Header.AC_SESSION_TYPE)
                {
                    reset = true;
                }
                SessionID = (int)Grafic.Header.AC_SESSION_TYPE;

                // Type 0 is AC_PRACTICE. Types outside the enum, including AC_UNKNOWN, fall
                // through to Unknown.
                if (Grafic.Header.AC_SESSION_TYPE == 0)
                    Session = "Practice";
                else if (Grafic.Header.AC_SESSION_TYPE == AC_SESSION_TYPE.AC_QUALIFY)
                    Session = "Qualy";
                else if (Grafic.Header.AC_SESSION_TYPE == AC_SESSION_TYPE.AC_RACE)
                    Session = "Race";
                else if (Grafic.Header.AC_SESSION_TYPE == AC_SESSION_TYPE.AC_HOTLAP)
                    Session = "Hotlap";
                else if (Grafic.Header.AC_SESSION_TYPE == AC_SESSION_TYPE.AC_TIME_ATTACK)
                    Session = "TimeAttack";
                else if (Grafic.Header.AC_SESSION_TYPE == AC_SESSION_TYPE.AC_DRIFT)
                    Session = "Drift";
                else if (Grafic.Header.AC_SESSION_TYPE == AC_SESSION_TYPE.AC_DRAG)
                    Session = "Drag";
                else
                    Session = "Unknown";

                // Full reinitialisation. GlobalSimData is cleared and refilled with car, track,
                // session, driver and race length, and the local timing and lap state is rebuilt
                // from the current packet. No normal frame data is published on this pass, and
                // refreshLCD stays false.
                if (reset)
                {
                    inLap = false;
                    OutLap = true;
                    // A non-positive sector count from the static block is treated as one sector,
                    // the same guard ProcessPassiv applies.
                    int SectorCount = Passive.Data.sectorCount;
                    if (SectorCount <= 0)
                        SectorCount = 1;

                    // Clears again with the current sector count. ProcessPassiv may already have
                    // cleared in this pass, but resets raised by ProcessPhysic or by this method
                    // reach only this call.
                    GlobalSimData.Clear(SectorCount);

                    // Fuel unit and factor are fixed values passed straight to GlobalSimData; the
                    // max gear set by ProcessPhysic or ProcessPassiv is re-applied after the
                    // clear.
                    GlobalSimData.SetOriginalFuelUnit(Unit_Fuel.Liters, 0.75);
                    GlobalSimData.SetMaxGear(maxGear);

                    //resetting everything

                    refreshLCD = false;

                    // The raw car model string is passed here, while the display name below
                    // prefers the short name from car data, then its screen name, then the raw
                    // model string.
                    GlobalSimData.CarTrackSessionChange(simID.ToString(), CarName, TrackName, Session);
                    GlobalSimData.SetSessionName(Session);
                    GlobalSimData.SetTrackName(TrackName);

                    // An empty string in car data counts as missing, so the next candidate name is
                    // used.
                    if (acdCarData.carData.carShortName != "")
                        GlobalSimData.SetCarName(acdCarData.carData.carShortName);
                    else if (acdCarData.carData.carScreenName != "")
                        GlobalSimData.SetCarName(acdCarData.carData.carScreenName);
                    else
                        GlobalSimData.SetCarName(CarName);

                    // Registers the single tracked driver with id 1 and the current completed-lap
                    // count; every later call in this class uses driver id 1.
                    GlobalSimData.AddDriver(1, Grafic.Data.completedLaps, 125 * 8.0,  PersonalBestData.Unit.perMille, 1);
                    GlobalSimData.SetPlayerID(1);
                   
                    // Local timing starts from zero and is refilled below from the current clock.
                    TimeLeft = 0;
                    Elapsedtime = 0;
                    Penalty_Pending = false;

                    // Race: the session clock is handled through StartingState, so the time-based
                    // race length is not published. A positive clock is a countdown whose starting
                    // value becomes TLeftAtStart. Zero or negative means the race already started
                    // and elapsed time counts from 0.
                    if (SessionID == 2)
                    {
                        Unlimited_Time = true;
                                               //if timeleft is negative then session doesn't have a timer (HOTLAP) or it already start (PRACTICE).
                                               //if timeleft is  infinity then timer isn't available
                        if (double.IsInfinity(Grafic.Data.sessionTimeLeft))
                            StartingState = RaceState.WaitingForCoutndown;
                        else if (Grafic.Data.sessionTimeLeft > 0)
                        {
                            // Example: 30000 ms left on the countdown gives TLeftAtStart 30 and
                            // state countDown.
                            StartingState = RaceState.countDown;
                            TLeftAtStart = Convert.ToDouble(Grafic.Data.sessionTimeLeft / 1000.0);
                        }
                        else
                        {
                            // Already started: TLeftAtStart 0 makes Elapsedtime the negation of a
                            // negative TimeLeft. The flag fired by the start branch above stays at
                            // Started.
                            StartingState = RaceState.Started;
                            TLeftAtStart = 0;
                        }
                    }
                    else
                    {
                        // Non-race sessions use the clock directly: with 1800000 ms left,
                        // TLeftAtStart and TimeLeft both become 1800. They stay at 0 when the
                        // clock is infinite.
                        Unlimited_Time = false;
                        StartingState = RaceState.None;
                        //overwrite TLeftAtStart if time isn't inifinity
                        if (!Double.IsInfinity(Grafic.Data.sessionTimeLeft))
                        {
                            TLeftAtStart = Convert.ToDouble(Grafic.Data.sessionTimeLeft / 1000.0);
                            TimeLeft = Convert.ToDouble(Grafic.Data.sessionTimeLeft / 1000.0);
                        }
                    }

                    // A positive lap count marks a lap-limited session; zero or negative means
                    // there is no lap limit.
                    if (Grafic.Data.numberOfLaps > 0)
                        Unlimited_Laps = false;
                    else
                        Unlimited_Laps = true;

                    if (!Unlimited_Time)
                    {
                        if (!double.IsInfinity(Grafic.Data.sessionTimeLeft))
                        {
                            // Race length by time, in seconds (the millisecond clock divided by
                            // 1000), published only for non-race sessions with a finite clock.
                            GlobalSimData.SetRaceLength(new RaceLength( new CustomTimes((Grafic.Data.sessionTimeLeft / 1000f), false, 3))); // race length by time
                        }
                    }

                    if (!Unlimited_Laps)
                    {
                        // When both apply, the lap-based length is set after the time-based one.
                        GlobalSimData.SetRaceLength(new RaceLength(Grafic.Data.numberOfLaps)); // race length by laps
                    }

                    // Lap and finish state restart. The last assignments leave both inLap and
                    // OutLap false, so HotLap will turn true on the next non-race packet.
                    oldLaps = 0;
                    inLap = false;
                    OutLap = false;
                    Finished = false;
                    HotLap = false;

                    // -1 never equals a real packet id, so the next packet of both kinds is
                    // processed even if its id did not change. Nulling the last-value holders
                    // makes ProcessPhysic republish all aid and ERS values.
                    Old_Pack_Grafic = -1;
                    Old_Pack_physic = -1;
                    lastValues = null;
                    lastERSValues = null;
                    reset = false;
                }
                else
                {
                    #region Flags

                    //global flags
                    if (Grafic.Data.flag == AC_FLAG_TYPE.AC_BLACK_FLAG)
                    {
                        // Each flag type maps to exactly one FIA flag entry. Every entry is
                        // written on every packet, so at most one of these five is true and the
                        // others are reset to false.
                        GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlackFlag, true);
                    }
                    else
                    {
                        GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlackFlag, false);
                    }

                    if (Grafic.Data.flag == AC_FLAG_TYPE.AC_BLUE_FLAG)
                    {
                        GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlueFlag, true);
                    }
                    else
                    {
                        GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlueFlag, false);
                    }

                    if (Grafic.Data.flag == AC_FLAG_TYPE.AC_CHECKERED_FLAG)
                    {
                        GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.ChequeredFlag, true);
                    }
                    else
                    {
                        GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.ChequeredFlag, false);
                    }

                    if (Grafic.Data.flag == AC_FLAG_TYPE.AC_WHITE_FLAG)
                    {
                        GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.WhiteFlag, true);
                    }
                    else
                    {
                        GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.WhiteFlag, false);
                    }

                    if (Grafic.Data.flag == AC_FLAG_TYPE.AC_YELLOW_FLAG)
                    {
                        GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.YellowFlag, true);
                    }
                    else
                    {
                        GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.YellowFlag, false);
                    }

                    // The penalty flag only latches Penalty_Pending; it is released below once the
                    // remaining penalty time is zero or less.
                    if (Grafic.Data.flag == AC_FLAG_TYPE.AC_PENALTY_FLAG && !Penalty_Pending)
                    {
                        Penalty_Pending = true;
                    }

                    if (Penalty_Pending && !(Grafic.Data.penaltyTime > 0))
                    {
                        Penalty_Pending = false;
                    }
                    #endregion

                    // In races HotLap is driven by the start detection instead; elsewhere it is
                    // true only on a lap that is neither in-lap, out-lap nor after the finish.
                    if (SessionID != 2)
                    {
                        if (!inLap && !OutLap && !Finished)
                        {
                            HotLap = true;
                        }
                        else
                        {
                            HotLap = false;
                        }
                    }

                    #region Laps
                    // The lap currently being driven, as a 1-based number. Example: 3 completed
                    // laps means lap 4 is running.
                    int lapCount = Grafic.Data.completedLaps + 1;
                    int driverID = 1;

                    // Fires once per lap crossing, when GlobalSimData still holds fewer laps than
                    // the current one. It records the lap just finished with its lap time and
                    // final sector time.
                    if (GlobalSimData.GetDriversLapCount(driverID) < lapCount)
                    {
                        // Finished is set only when completed laps exceed the lap count. Example:
                        // with 10 laps it becomes true at completedLaps 11.
                        if (Grafic.Data.numberOfLaps > 0 && Grafic.Data.completedLaps > Grafic.Data.numberOfLaps)
                            Finished = true;

                        GlobalSimData.AddLap(driverID, new CustomTimes(Grafic.Data.iLastTime, false, 3), new CustomTimes(Grafic.Data.lastSectorTime, false, 3), Grafic.Data.completedLaps, Confirmed.LapAndFinalSectorConfirmed);
                    }

                    /// updating Sectors events
                    if (GlobalSimData.GetDriversInSector(driverID) != Grafic.Data.currentSectorIndex + 1)
                    {
                        // currentSectorIndex is zero-based while GlobalSimData counts sectors from
                        // 1. Entering index 1 or 2 records the sector just left using
                        // lastSectorTime. Entering index 0 is skipped because that final sector is
                        // recorded together with the lap by AddLap above.
                        int currentSector = Grafic.Data.currentSectorIndex;
                        if (currentSector > 0)
                        {
                            GlobalSimData.AddCurrentSector(driverID, new CustomTimes(Grafic.Data.lastSectorTime, false, 3), currentSector, true);
                        }
                    }

                    //update current lap time
                    PitState pit;
                    // Being in the pit box takes precedence over being in the pit lane.
                    if (Grafic.Data.isInPit > 0)
                    {
                        pit = PitState.Box;
                    }
                    else if (Grafic.Data.isInPitLane > 0)
                    {
                        pit = PitState.FastLane;
                    }
                    else
                    {
                        pit = PitState.None;
                    }
                    // Current lap time, 1-based sector, track progress from 0 to 1, and pit state
                    // are pushed on every processed packet.
                    GlobalSimData.UpdateCurrentLapTime(driverID, new CustomTimes(Grafic.Data.iCurrentTime, false, 1), Grafic.Data.currentSectorIndex + 1, Grafic.Data.normalizedCarPosition, pit, false);
                    #endregion

                    // Capacity from car data is preferred; the static block's maxFuel is used when
                    // car data has none.
                    if (acdCarData.carData.MaxFuel > 0)
                    {
                        GlobalSimData.UpdateFuel(Physic.Data.fuel, acdCarData.carData.MaxFuel, Grafic.Data.completedLaps, Grafic.Data.normalizedCarPosition, HotLap);
                    }
                    else
                    {
                        //old data
                        GlobalSimData.UpdateFuel(Physic.Data.fuel, Passive.Data.maxFuel, Grafic.Data.completedLaps, Grafic.Data.normalizedCarPosition, HotLap);
                    }

                    // The pit limiter LED follows the graphics pit-lane flag, so any non-zero
                    // value lights it.
                    GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.PitLimiter, Convert.ToBoolean(Grafic.Data.isInPitLane));


                    // Standing and elapsed time are pushed on every processed packet; time left
                    // only when the session clock is not handled as a race.
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Pos, new CustomInt(Grafic.Data.position, false));
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Elapsedtime, new CustomTimes(Elapsedtime, false, 3));
                    if (!Unlimited_Time)
                    {
                        GlobalSimData.UpdateTimeLeft(new CustomTimes(TimeLeft, false, 3));
                    }
                    // The compound name is also the key ProcessPhysic uses into the tyre
                    // temperature windows.
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Compound, Grafic.Data.Compound_char_x33);
                    // Recording the packet id, lap count and refreshLCD last means a frame that
                    // throws part way through is retried on the next pass and is not reported as
                    // published.
                    Old_Pack_Grafic = Grafic.Header.packetId;
                    isPaused = false;
                    oldLaps = Grafic.Data.completedLaps;
                    refreshLCD = true;
                }
            }
            catch (Exception e)
            {
                GlobalSimData.AddException(e);
            }
        }

        /// <summary>
        /// Publishes physics-derived values: ERS/KERS energy, aid levels with change events, speed,
        /// RPM, gear, pedals, temperatures, wear, pressures, normalized tyre temperatures, DRS and
        /// wheel lockup. Repeated packet ids are skipped. On reset it reloads maxGear before
        /// ProcessGrafic clears the flag in the same pass.
        /// </summary>
        private void ProcessPhysic()
        {
            try
            {
                // Unchanged packet id: nothing new to publish this pass.
                if (Old_Pack_physic == Physic.Data.packetId)
                {
                    return;
                }
                // A smaller id means the physics counter restarted; the reset is carried out later
                // in this pass by ProcessGrafic.
                if (Old_Pack_physic > Physic.Data.packetId)
                {
                    reset = true;
                }

                #region KERS
                // Energy values are published only for cars whose static block declares KERS or
                // ERS. Charge goes out as a percentage and as a 0–1 bar value.
                if (Passive.Data.hasKERS > 0 || Passive.Data.hasERS > 0)
                {
                    //KERS
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Bat_Lvl, new CustomDouble(Physic.Data.kersCharge* 100,false));
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Bat_Lvl_Bar, new CustomDouble(Physic.Data.kersCharge, false));
                    // Deploy and harvest modes fire their change events only when they differ from
                    // the last seen value. The first packet after a reset just records and
                    // publishes them.
                    if (lastERSValues != null)
                    {
                        if (lastERSValues.E_DeployMode != Physic.Data.ersPowerLevel)
                        {
                            lastERSValues.E_DeployMode = Physic.Data.ersPowerLevel;
                            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_DeployMode, new CustomInt(lastERSValues.E_DeployMode, false));

                            GlobalSimData.ERSDeployModeChange();
                        }
                        if (lastERSValues.E_HarvestMode != Physic.Data.ersRecoveryLevel)
                        {
                            lastERSValues.E_HarvestMode = Physic.Data.ersRecoveryLevel;
                            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_HarvestMode, new CustomInt(lastERSValues.E_HarvestMode, false));
                            GlobalSimData.ERSHarvestModeChange();
                        }
                    }
                    else
                    {
                        lastERSValues = new LastERSValues();
                        lastERSValues.E_DeployMode = Physic.Data.ersPowerLevel;
                        lastERSValues.E_HarvestMode = Physic.Data.ersRecoveryLevel;
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_DeployMode, new CustomInt(lastERSValues.E_DeployMode, false));
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_HarvestMode, new CustomInt(lastERSValues.E_HarvestMode, false));
                    }

                    if (Passive.Data.hasKERS > 0)
                    {
                        // For KERS the stored maximum is in joules, so dividing by 1000 gives kJ.
                        // Example: kersMaxJ 400000 and kersCurrentKJ 150 give 250 kJ for E_LapUsed
                        // and a bar value of 250 / 400 = 0.625.
                        CustomDouble E_LapUsed = new CustomDouble(Passive.Data.kersMaxJ / 1000.0 - Physic.Data.kersCurrentKJ, false);
                        double ersKERS = E_LapUsed.val / (Passive.Data.kersMaxJ / 1000.0);

                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Kers, E_LapUsed);
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_LapUsed, new CustomDouble(Physic.Data.kersCurrentKJ, false));

                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_LapLeft, E_LapUsed);

                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Kers_Bar, ersKERS);
                        // The used bar is current kJ over capacity kJ; with the numbers above, 150
                        // / 400 = 0.375.
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_LapUsed_Bar, (Physic.Data.kersCurrentKJ / (Passive.Data.kersMaxJ / 1000.0)));
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_LapLeft_Bar, ersKERS);
                    }
                    else if (Passive.Data.hasERS > 0)
                    {


                        // ERS cars publish input as a percentage and energy values divided by 10.
                        // Example: ersMaxJ 4000000 (4000 kJ) with kersCurrentKJ 1000 gives 100
                        // used and 300 left.
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Kers, new CustomDouble(Physic.Data.kersInput* 100.0, false));
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_LapUsed, new CustomDouble((Physic.Data.kersCurrentKJ / 10.0), false));
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_LapLeft, new CustomDouble(((Passive.Data.ersMaxJ) / 1000.0 - Physic.Data.kersCurrentKJ) / 10.0, false));
                        // Fraction of capacity from the same numbers: 1000 / 4000 = 0.25,
                        // published to both bars.
                        double Addition = (Physic.Data.kersCurrentKJ) / (Passive.Data.ersMaxJ / 1000.0);
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Kers_Bar, new CustomDouble(Physic.Data.kersInput, false));
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_LapUsed_Bar, Addition);
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_LapLeft_Bar, Addition);
                    }
                }

                #endregion


                // With previous values present, each aid is republished and its change event fired
                // only when the new value differs.
                if (lastValues != null)
                {
                    #region Abs

                    if (lastValues.ABS != Physic.Data.abs)
                    {

                        lastValues.ABS = Physic.Data.abs;


                        // The float level is looked up as a decimal key in the car's ABS step
                        // table. Convert.ToDecimal on a float keeps at most 7 significant digits,
                        // so a key must match that form. On a hit the step number is published,
                        // otherwise the level as a percentage, e.g. 0.35 becomes 35.
                        decimal floatValue = Convert.ToDecimal(lastValues.ABS);
                        if (acdCarData.TcAbsDict[KeyShort.ABS].ContainsKey(floatValue))
                        {
                            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.ABS, new CustomInt(acdCarData.TcAbsDict[KeyShort.ABS][floatValue], false));
                        }
                        else
                        {
                            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.ABS, new CustomDouble(lastValues.ABS* 100, false ));
                        }

                        GlobalSimData.ABSChange();
                    }
                    #endregion

                    #region BrakeBias
                    // Brake bias is published as a percentage on every change, e.g. 0.58 becomes
                    // 58.
                    if (lastValues.BBias != Physic.Data.BrakeBias)//BrakeBias
                    {
                        float old = lastValues.BBias;

                        lastValues.BBias = Physic.Data.BrakeBias;

                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.BBias, new CustomDouble(lastValues.BBias* 100, false ));

                        // The change event is skipped when either the old or new value is 0, which
                        // covers the first reading after a car loads and any frame reporting no
                        // bias.
                        if ((old != 0 && lastValues.BBias != 0))
                        {
                            GlobalSimData.BrakeBiasChange();
                        }
                    }
                    #endregion

                    #region StabilityControl
                    // Stability assist comes from the static block, so its change is detected here
                    // alongside the physics-based aids.
                    if (lastValues.StbltyAss != Passive.Data.aidStability) //StabilityControl
                    {

                        lastValues.StbltyAss = Passive.Data.aidStability;
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.StbltyAss, new CustomDouble(lastValues.StbltyAss* 100, false));
                        GlobalSimData.StabilityAssistChange();
                    }
                    #endregion

                    #region TC
                    // TC follows the same lookup as ABS: a step number when the car's TC table has
                    // the level, otherwise a percentage.
                    if (lastValues.TC != Physic.Data.tc)//TC
                    {
                        lastValues.TC = Physic.Data.tc;


                        decimal floatValue = Convert.ToDecimal(lastValues.TC);
                        if (acdCarData.TcAbsDict[KeyShort.TC].ContainsKey(floatValue))
                        {
                            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.TC, new CustomInt(acdCarData.TcAbsDict[KeyShort.TC][floatValue], false));
                        }
                        else
                        {
                            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.TC, new CustomDouble(lastValues.TC* 100, false ));
                        }

                        GlobalSimData.TCChange();
                    }
                    #endregion
                }
                else
                {
                    // First packet after a reset or at start: record every aid value and publish
                    // it without firing any change event.
                    lastValues = new LastValues();

                    lastValues.ABS = Physic.Data.abs;
                    lastValues.BBias = Physic.Data.BrakeBias;
                    lastValues.StbltyAss = Passive.Data.aidStability;
                    lastValues.TC = Physic.Data.tc;

                    decimal floatValue = Convert.ToDecimal(lastValues.ABS);
                    if (acdCarData.TcAbsDict[KeyShort.ABS].ContainsKey(floatValue))
                    {
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.ABS, new CustomInt(acdCarData.TcAbsDict[KeyShort.ABS][floatValue], false));
                    }
                    else
                    {
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.ABS, new CustomDouble(lastValues.ABS * 100, false ));
                    }

                    floatValue = Convert.ToDecimal(lastValues.TC);
                    if (acdCarData.TcAbsDict[KeyShort.TC].ContainsKey(floatValue))
                    {
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.TC, new CustomInt(acdCarData.TcAbsDict[KeyShort.TC][floatValue], false));
                    }
                    else
                    {
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.TC, new CustomDouble(lastValues.TC * 100, false ));
                    }

                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.BBias, new CustomDouble(lastValues.BBias * 100, false));
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.StbltyAss, new CustomDouble(lastValues.StbltyAss, false, 2));
                }

                #region speed
                // Speed is passed on in km/h, the unit the physics block reports.
                GlobalSimData.UpdateSpeedKPH(Physic.Data.speedKmh);
                #endregion

                #region Рrm
                // The integer max RPM is compared so that fractional changes do not trigger an
                // update. This runs after ProcessPassiv in the same pass, so when this value
                // differs from the static maxRpm it is the one applied last.
                if (GlobalSimData.GetMaxRPM() != Convert.ToInt32(Physic.Data.currentMaxRpm))
                {
                    GlobalSimData.SetMaxRPM(Physic.Data.currentMaxRpm);
                }

                // RPM is pushed on every processed physics packet.
                GlobalSimData.UpdateRPM(Physic.Data.rpms,true);
                // On a reset the gear count is reloaded, preferring car data and then the INI
                // file, so a new car does not inherit the previous car's value.
                if (reset)
                {
                    ///loaddefault value maxgear
                    if (acdCarData.gearMax > 0)
                    {
                        maxGear = acdCarData.gearMax;
                    }
                    else
                    {
                        maxGear = Load_MaxGear();
                    }
                    GlobalSimData.SetMaxGear(maxGear);
                }
                #endregion

                #region Gears
                // The physics gear value is shifted down by one before use. Example: raw 0 becomes
                // -1, raw 1 becomes 0 and raw 4 becomes 3.
                int currGear = Physic.Data.gear - 1;
                // A gear above the known maximum raises the maximum and stores it under CarName in
                // the INI file, so the next session with this car starts from it.
                if (currGear > maxGear)
                {
                    maxGear = currGear;
                    Save_MaxGear(maxGear);
                    GlobalSimData.SetMaxGear(maxGear);
                }
                GlobalSimData.UpdateGear(currGear);
                #endregion

                #region BarsandValues
                // Pedal and steering values are passed through unscaled as bar values.
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Throttle_Bar, Physic.Data.gas);
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Brake_Bar, Physic.Data.brake);
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Clutch_Bar, Physic.Data.Clutch);
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Steering_D_Bar, Physic.Data.steerAngle);
                #endregion

                #region Temperatures
                // Air and track temperature followed by the middle tread temperature of each tyre,
                // all in Celsius.
                GlobalSimData.UpdateTemperatureCelsius(KeyShort.AirTemp, Physic.Data.airTemp);
                GlobalSimData.UpdateTemperatureCelsius(KeyShort.TrackTemp, Physic.Data.roadTemp);

                GlobalSimData.UpdateTemperatureCelsius(KeyShort.FLTyretemp, Physic.Data.TireTemp_Center.FrontLeft);
                GlobalSimData.UpdateTemperatureCelsius(KeyShort.FRTyretemp, Physic.Data.TireTemp_Center.FrontRight);
                GlobalSimData.UpdateTemperatureCelsius(KeyShort.RLTyretemp, Physic.Data.TireTemp_Center.RearLeft);
                GlobalSimData.UpdateTemperatureCelsius(KeyShort.RRTyretemp, Physic.Data.TireTemp_Center.RearRight);

                // For left-side wheels the inside value comes from TireTemp_Right, for right-side
                // wheels from TireTemp_Left.
                GlobalSimData.UpdateTemperatureCelsius(KeyShort.FL_TyreTemp_Inside, Physic.Data.TireTemp_Right.FrontLeft);
                GlobalSimData.UpdateTemperatureCelsius(KeyShort.FR_TyreTemp_Inside, Physic.Data.TireTemp_Left.FrontRight);
                GlobalSimData.UpdateTemperatureCelsius(KeyShort.RL_TyreTemp_Inside, Physic.Data.TireTemp_Right.RearLeft);
                GlobalSimData.UpdateTemperatureCelsius(KeyShort.RR_TyreTemp_Inside, Physic.Data.TireTemp_Left.RearRight);

                // The outside edge uses the opposite arrays to the inside mapping above.
                GlobalSimData.UpdateTemperatureCelsius(KeyShort.FL_TyreTemp_Outside, Physic.Data.TireTemp_Left.FrontLeft);
                GlobalSimData.UpdateTemperatureCelsius(KeyShort.FR_TyreTemp_Outside, Physic.Data.TireTemp_Right.FrontRight);
                GlobalSimData.UpdateTemperatureCelsius(KeyShort.RL_TyreTemp_Outside, Physic.Data.TireTemp_Left.RearLeft);
                GlobalSimData.UpdateTemperatureCelsius(KeyShort.RR_TyreTemp_Outside, Physic.Data.TireTemp_Right.RearRight);
                #endregion

                #region tire wear
                // Wear is rescaled so that a raw 88 reads 0 and a raw 100 reads 100. Example: raw
                // 94 gives (94 - 88) / 0.12 = 50.
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_FL, new CustomDouble(((Physic.Data.tyreWear_x4.FrontLeft - 88) / 0.12), false, 1 ));
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_FR, new CustomDouble(((Physic.Data.tyreWear_x4.FrontRight - 88) / 0.12), false, 1 ));
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_RL, new CustomDouble(((Physic.Data.tyreWear_x4.RearLeft - 88) / 0.12), false, 1 ));
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_RR, new CustomDouble(((Physic.Data.tyreWear_x4.RearRight - 88) / 0.12), false, 1));

                // Same scaling as a 0–1 bar value: raw 94 gives (94 - 88) / 12 = 0.5.
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_FL_Bar, ((Physic.Data.tyreWear_x4.FrontLeft - 88) / 12.0));
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_FR_Bar, ((Physic.Data.tyreWear_x4.FrontRight - 88) / 12.0));
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_RL_Bar, ((Physic.Data.tyreWear_x4.RearLeft - 88) / 12.0));
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_RR_Bar, ((Physic.Data.tyreWear_x4.RearRight - 88) / 12.0));
                #endregion

                #region Pressures
                // Tyre pressures are passed on tagged as PSI.
                GlobalSimData.UpdatePressure(KeyShort.FLTyrePress, Unit_Pressure.PSI,Physic.Data.wheelsPressure_x4.FrontLeft);
                GlobalSimData.UpdatePressure(KeyShort.FRTyrePress, Unit_Pressure.PSI, Physic.Data.wheelsPressure_x4.FrontRight);
                GlobalSimData.UpdatePressure(KeyShort.RLTyrePress, Unit_Pressure.PSI, Physic.Data.wheelsPressure_x4.RearLeft);
                GlobalSimData.UpdatePressure(KeyShort.RRTyrePress, Unit_Pressure.PSI, Physic.Data.wheelsPressure_x4.RearRight);
                #endregion


                #region UpdateNormlizedTemps
                // Normalized temperature is published only when the car data has a temperature
                // window for the current compound on that axle. Front and rear are checked
                // separately because their windows may differ.
                if (acdCarData.TireDataDict[Axle.Front].ContainsKey(Grafic.Data.Compound_char_x33) && acdCarData.TireDataDict[Axle.Front][Grafic.Data.Compound_char_x33].optimalTemperature != null)
                {
                    // The input is the average of the core temperature and the mean of the three
                    // tread readings. Example: core 80 with tread 70, 75 and 80 gives (80 + 75) /
                    // 2 = 77.5.
                    object NTempFL = GetNormalizedTemp((Physic.Data.tyreCoreTemperature_x4.FrontLeft + (Physic.Data.TireTemp_Center.FrontLeft + Physic.Data.TireTemp_Left.FrontLeft + Physic.Data.TireTemp_Right.FrontLeft) / 3) / 2, acdCarData.TireDataDict[Axle.Front][Grafic.Data.Compound_char_x33].optimalTemperature);
                    if (NTempFL != null) { GlobalSimData.AddorUpdate_DataDictionary(KeyShort.FLNormalizedTyretemp, NTempFL); }

                    object NTempFR = GetNormalizedTemp((Physic.Data.tyreCoreTemperature_x4.FrontRight + (Physic.Data.TireTemp_Center.FrontRight + Physic.Data.TireTemp_Left.FrontRight + Physic.Data.TireTemp_Right.FrontRight) / 3) / 2, acdCarData.TireDataDict[Axle.Front][Grafic.Data.Compound_char_x33].optimalTemperature);
                    if (NTempFR != null) { GlobalSimData.AddorUpdate_DataDictionary(KeyShort.FRNormalizedTyretemp, NTempFR); }
                }
                if (acdCarData.TireDataDict[Axle.Rear].ContainsKey(Grafic.Data.Compound_char_x33) && acdCarData.TireDataDict[Axle.Rear][Grafic.Data.Compound_char_x33].optimalTemperature != null)
                {
                    object NTempRL = GetNormalizedTemp((Physic.Data.tyreCoreTemperature_x4.RearLeft + (Physic.Data.TireTemp_Center.RearLeft + Physic.Data.TireTemp_Left.RearLeft + Physic.Data.TireTemp_Right.RearLeft) / 3) / 2, acdCarData.TireDataDict[Axle.Rear][Grafic.Data.Compound_char_x33].optimalTemperature);
                    if (NTempRL != null) { GlobalSimData.AddorUpdate_DataDictionary(KeyShort.RLNormalizedTyretemp, NTempRL); }

                    object NTempRR = GetNormalizedTemp((Physic.Data.tyreCoreTemperature_x4.RearRight + (Physic.Data.TireTemp_Center.RearRight + Physic.Data.TireTemp_Left.RearRight + Physic.Data.TireTemp_Right.RearRight) / 3) / 2, acdCarData.TireDataDict[Axle.Rear][Grafic.Data.Compound_char_x33].optimalTemperature);
                    if (NTempRR != null) { GlobalSimData.AddorUpdate_DataDictionary(KeyShort.RRNormalizedTyretemp, NTempRR); }
                }
                #endregion

                #region DRS

                // DRS LEDs and values are published only for cars whose static block declares DRS.
                if (Passive.Data.hasDRS > 0)
                {
                    GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.DRS_Allowed, Convert.ToBoolean(Physic.Data.drsAvailable));
                    GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.DRS_Active, Convert.ToBoolean(Physic.Data.drsEnabled));

                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.DrsAllowed, Convert.ToBoolean(Physic.Data.drsAvailable));
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.DRS, Convert.ToBoolean(Physic.Data.drsEnabled));
                }
                #endregion



                #region lockup
                ACPhysics_New phys = Physic.Data; //this is a structure/strut so it will be copied over
                // Lockup is only checked while ABS is off, the brake is pressed and the car moves
                // faster than 1 km/h. Otherwise all four lockup LEDs are cleared.
                if (phys.abs == 0 && phys.brake > 0 && phys.speedKmh > 1)
                {
                    // A wheel counts as locked when it is slipping but its angular speed is
                    // exactly zero.
                    if (Physic.Data.wheelSlip_x4.FrontLeft > 0 && Physic.Data.wheelAngularSpeed_x4.FrontLeft == 0)
                        GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.LockUp_FL, true);
                    else
                        GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.LockUp_FL, false);

                    if (Physic.Data.wheelSlip_x4.FrontRight > 0 && Physic.Data.wheelAngularSpeed_x4.FrontRight == 0)
                        GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.LockUp_FR, true);
                    else
                        GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.LockUp_FR, false);

                    if (Physic.Data.wheelSlip_x4.RearLeft > 0 && Physic.Data.wheelAngularSpeed_x4.RearLeft == 0)
                        GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.LockUp_RL, true);
                    else
                        GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.LockUp_RL, false);

                    if (Physic.Data.wheelSlip_x4.RearRight > 0 && Physic.Data.wheelAngularSpeed_x4.RearRight == 0)
                        GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.LockUp_RR, true);
                    else
                        GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.LockUp_RR, false);
                }
                else
                {
                    // Outside the lockup conditions every LED is explicitly switched off so none
                    // stays lit from an earlier frame.
                    GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.LockUp_FL, false);
                    GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.LockUp_FR, false);
                    GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.LockUp_RL, false);
                    GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.LockUp_RR, false);
                }

                #endregion
                // Stored last, so a packet that throws part way through is processed again on the
                // next pass.
                Old_Pack_physic = Physic.Data.packetId;
            }
            catch (Exception e)
            {
                GlobalSimData.AddException(e);
            }
        }

        /// <summary>
        /// Maps a temperature onto a -2 to 2 scale using the car's window, or returns null when
        /// there is no window or its bounds are not strictly increasing. Example with min 50,
        /// lowOptimal 70, optimal 80, highOptimal 90, max 110: 40 gives -2, 60 gives -1.5, 75 gives
        /// -0.5, 85 gives 0.5, 100 gives 1.5, and 120 gives 2.
        /// </summary>
        private CustomDouble? GetNormalizedTemp(float temp, OptimalWindow optimalTemperature )
        {

            if (optimalTemperature == null)
            {
                return null;
            }

            double? normTemp = null;
            // Each bound must be strictly greater than the one before; equal bounds would make a
            // zero denominator in one of the segments below.
            if (optimalTemperature.lowOptimal <= optimalTemperature.min ||
                optimalTemperature.optimal <= optimalTemperature.lowOptimal ||
                optimalTemperature.highOptimal <= optimalTemperature.optimal ||
                optimalTemperature.max <= optimalTemperature.highOptimal)
            {
                return null;
            }

            // Below the window's minimum the value is fixed at -2.
            if (temp < (double)optimalTemperature.min)
            {
                normTemp = -2;

            }
            else if (temp < (double)optimalTemperature.lowOptimal)
            {
                double nom = temp - (double)optimalTemperature.min;
                double denom = optimalTemperature.lowOptimal - (double)optimalTemperature.min;

                // Between min and lowOptimal: -2 at min rising linearly to -1 at lowOptimal.
                normTemp = (nom / denom) - 2;
            }
            else if (temp < (double)optimalTemperature.highOptimal)
            {
                double nom = temp - (double)optimalTemperature.lowOptimal;
                double denom = optimalTemperature.optimal - (double)optimalTemperature.lowOptimal;

                // From lowOptimal up to highOptimal the scale is measured against the
                // lowOptimal-to-optimal span: -1 at lowOptimal and 0 at optimal. With the example
                // window, 90 would give (20 / 10) - 1 = 1.
                normTemp = (nom / denom) - 1;

            }
            else if (temp < (double)optimalTemperature.max)
            {
                double nom = temp - (double)optimalTemperature.highOptimal;
                double denom = optimalTemperature.max - (double)optimalTemperature.highOptimal;

                // Between highOptimal and max: +1 at highOptimal rising to +2 at max; at or above
                // max the value is fixed at 2.
                normTemp = (nom / denom) + 1;
            }
            else
            {
                normTemp = 2;
            }

            // Published with the flag set to true and 2 decimal places.
            return new CustomDouble(normTemp.Value, true, 2);
        }


        /// <summary>
        /// Handles the static block. A new car model reloads car data and the gear count. A changed
        /// track or layout and a changed sector count raise reset, and GlobalSimData is cleared
        /// when reset is set. It also applies the static max RPM. It runs first in each pass, so
        /// its reset is seen by ProcessPhysic and consumed by ProcessGrafic.
        /// </summary>
        private void ProcessPassiv()
        {
            try
            {


                // A new model name also matches on the first pass, because CarName starts empty.
                if (CarName != Passive.Data.carModel_char_x33)
                {
                    CarName = Passive.Data.carModel_char_x33;
                    //loaddefault value maxgear  
                    acdCarData = AcdMain.GetAcdCarData(Passive.Data.carModel_char_x33);


                    // Car data may lack TC or ABS tables. Adding empty ones keeps ProcessPhysic's
                    // direct indexing into TcAbsDict from throwing.
                    if (!acdCarData.TcAbsDict.ContainsKey(KeyShort.TC))
                    {
                        acdCarData.TcAbsDict[KeyShort.TC] = new Dictionary<decimal, int>();
                    }

                    if (!acdCarData.TcAbsDict.ContainsKey(KeyShort.ABS))
                    {
                        acdCarData.TcAbsDict[KeyShort.ABS] = new Dictionary<decimal, int>();
                    }



                    // A positive gear count from the car data wins; otherwise the value saved in
                    // the INI file is used, which defaults to 3.
                    if (acdCarData.gearMax > 0)
                    {
                        maxGear = acdCarData.gearMax;
                    }
                    else
                    {
                        maxGear = Load_MaxGear();
                    }
                    reset = true;
                }

                //geting trackname
                string fulltrack = Passive.Data.track_char_x33;
                try
                {
                    // A non-empty layout is appended with an underscore. Example: track "trackA"
                    // with layout "layoutB" becomes "trackA_layoutB". A failure here is logged and
                    // the bare track name is kept.
                    string layout = Passive.Data.trackConfiguration_char_x33;
                    if (layout != "")
                        fulltrack += "_" + layout;
                }
                catch (Exception e)
                {
                    GlobalSimData.AddException(e);
                }
                // A changed track string, including a changed layout, restarts the session.
                if (TrackName != fulltrack)
                {
                    TrackName = fulltrack;
                    reset = true;
                }

                //geting sectors
                int SectorCount = Passive.Data.sectorCount;
                // A reported sector count of 0 or less is treated as one sector.
                if (SectorCount <= 0)
                    SectorCount = 1;

                // A sector count different from the one GlobalSimData was last cleared with forces
                // a reset.
                if (GlobalSimData.GetSectorCount() != SectorCount)
                {
                    reset = true;
                }

                if (reset)
                {
                    // Clears as soon as a reset is known, with the new sector count; ProcessGrafic
                    // clears again when it handles the same reset.
                    GlobalSimData.Clear(SectorCount);
                }

                //maxRPM check. not all cars will trigger reset
                if (GlobalSimData.GetMaxRPM() != Passive.Data.maxRpm)
                {
                    // Applied whenever GlobalSimData's value differs, so a car whose physics
                    // reports a different current max RPM sees both values applied in turn each
                    // pass.
                    GlobalSimData.SetMaxRPM(Passive.Data.maxRpm);
                }
            }
            catch (Exception e)
            {
                GlobalSimData.AddException(e);
            }
        }


        /// <summary>
        /// Reads the stored gear count for CarName from the MaxGear section of MaxGear.ini under
        /// the car-data path. It returns 3 when the file, section or key is absent, and 4 when the
        /// file cannot be read or the stored value is not an integer.
        /// </summary>
        private int Load_MaxGear()
        {
            FileIniDataParser ini = new FileIniDataParser();
            string datadir = GlobalSimData.GetCarDataPath() + @"AC\";
            string Filename = Path.Combine(datadir, "MaxGear.ini");
            
            // Default when nothing is stored for this car.
            int Gear = 3;
            if (File.Exists(Filename))
                try
                {
                    IniData data = ini.ReadFile(Filename);
                    string Section = "MaxGear";

                    if (data.Sections.ContainsSection(Section))
                    {
                        if (data.Sections[Section].ContainsKey(CarName))
                        {
                            try
                            {
                                // Parsed with the invariant culture so the stored number reads the
                                // same on every system locale.
                                Gear = Convert.ToInt32(data.Sections[Section][CarName], CultureInfo.InvariantCulture);

                            }
                            catch
                            {
                                // A stored value that cannot be converted falls back to 4.
                                Gear = 4;

                            }
                        }
                    }
                }
                catch
                {
                    // A file that exists but cannot be parsed also falls back to 4.
                    Gear = 4;
                }

            return Gear;
        }

        /// <summary>
        /// Stores mGear under CarName in the MaxGear section of MaxGear.ini, creating the folder
        /// and file when needed. It returns silently if the folder cannot be created. Exceptions
        /// from reading or writing the file propagate to the caller, where ProcessPhysic's catch
        /// records them.
        /// </summary>
        private void Save_MaxGear(int mGear)
        {

            FileIniDataParser ini = new FileIniDataParser();
            string datadir = GlobalSimData.GetCarDataPath() + @"AC\";
            string Filename = Path.Combine(datadir, "MaxGear.ini");
            
            IniData data;
            // An existing file is read first so that entries for other cars are kept when this one
            // is written back.
            if (File.Exists(Filename))
                data = ini.ReadFile(Filename);
            else
            {
                if (!Directory.Exists(datadir))
                {
                    try
                    {
                        // Directory creation failures end the save without an exception.
                        Directory.CreateDirectory(datadir);
                    }
                    catch
                    {
                        return;
                    }
                }

                // Checked again because creation may report success without the folder being
                // present.
                if (!Directory.Exists(datadir))
                    return;

                // writing Inidata
                data = new IniData();
            }

            string Section = "MaxGear";
            if (!data.Sections.ContainsSection(Section))
            {
                data.Sections.AddSection(Section);
            }
            // An existing entry for this car is overwritten, so the file holds one value per car
            // name.
            data.Sections[Section][CarName] = mGear.ToString();
            // The whole INI data is rewritten on each save.
            ini.WriteFile(Filename, data);
        }

        #region Recording

        /// <summary>
        /// Appends the current raw blocks to the two recording files. The static block is written
        /// once per run. Physics and graphics pairs are written at most once per 25 ms, controlled
        /// by RecordTicks. Each block is stored as an int32 length followed by its bytes, which is
        /// the layout PhysX_GFX_Read expects.
        /// </summary>
        private void PhysX_GFX_2_File()
        {
            //check and create directory
            if (!Directory.Exists(RecordFolder))
            {
                Directory.CreateDirectory(RecordFolder);
            }

            //write passiv
            if (!isWrittenStatic)
            {
                // The byte counts read for the recording match the ones each CastData reads by
                // default (686 static, 592 physics, 304 graphics), so a replayed block parses the
                // same way as a live one.
                byte[] staticbyte = Passive.ReadFile_2_Buffer(686);
              
                // Append mode with the run's timestamp prefix keeps writing to the same file for
                // one run and never overwrites an earlier run.
                using (var file = File.Open(RecordFolder + datestring_Rec + "_static.bin", FileMode.Append))
                {
                    using (var writer = new BinaryWriter(file))
                    {
                        writer.Write(staticbyte.Length);
                        writer.Write(staticbyte);
                    }
                    isWrittenStatic = true;
                }
            }

            //25 ms delay
            if (RecordTicks < Environment.TickCount)
            {
                // Each record is physics first and graphics second; reading them back in any other
                // order would mis-parse the file.
                byte[] physicbyte = Physic.ReadFile_2_Buffer(592);
                byte[] gfxbyte = Grafic.ReadFile_2_Buffer(304);
                using (var file = File.Open(RecordFolder + datestring_Rec + "_PhysX_GFX.bin", FileMode.Append))
                {
                    using (var writer = new BinaryWriter(file))
                    {
                        writer.Write(physicbyte.Length);
                        writer.Write(physicbyte);
                        writer.Write(gfxbyte.Length);
                        writer.Write(gfxbyte);
                    }

                    // Next frame no sooner than 25 ms after this one.
                    RecordTicks = Environment.TickCount + 25;
                }
            }
        }
        /// <summary>
        /// Loads one recorded frame into the three readers. The static block is read once per run.
        /// Each later call reopens the frame file, seeks to OffsetPlayback, reads one physics and
        /// one graphics record and advances the offset. It returns true only when a frame was read
        /// and the static block is loaded, and false at end of file.
        /// </summary>
        private bool PhysX_GFX_Read()
        {
            if (!isWrittenStatic)
            {
                byte[] staticbyte = null;
                // The static file holds a single length-prefixed block, read only the first time.
                using (var file = File.Open(PlaybackStaticFile, FileMode.Open))
                {
                    using (var reader = new BinaryReader(file))
                    {
                        int staticlength = reader.ReadInt32();
                        staticbyte = reader.ReadBytes(staticlength);
                    }

                    if (staticbyte != null)
                    {
                        // isOpen is set by hand because the playback path never opens the views,
                        // and CastData refuses to parse while isOpen is false.
                        Passive.isOpen = true;
                        Passive.CastData(staticbyte);
                        isWrittenStatic = true;
                    }
                }
            }

            byte[] physicbyte = null;
            byte[] gfxbyte = null;


            // The file is reopened on every frame, so only OffsetPlayback carries the position
            // from one call to the next.
            using (var file = File.Open(PlaybackPhsXGfxFile, FileMode.Open))
            {
                using (var reader = new BinaryReader(file))
                {
                    // End of the recording: no more frames, so the caller's validity flags are
                    // left unchanged.
                    if (OffsetPlayback >= reader.BaseStream.Length)
                        return false;

                    // Records are read back in the same order they were written: physics length
                    // and bytes, then graphics length and bytes.
                    reader.BaseStream.Position = OffsetPlayback;
                    int physiclength = reader.ReadInt32();
                    physicbyte = reader.ReadBytes(physiclength);
                    int graficlength = reader.ReadInt32();
                    gfxbyte = reader.ReadBytes(graficlength);

                    // The stream position now sits at the start of the next record.
                    OffsetPlayback = reader.BaseStream.Position;
                }
            }

            if (physicbyte != null && gfxbyte != null)
            {
                Physic.isOpen = true;
                Physic.CastData(physicbyte);
                Grafic.isOpen = true;
                Grafic.CastData(gfxbyte);
                // Replayed frames are spaced at least 5 ms apart by the main loop's RecordTicks
                // check.
                RecordTicks = Environment.TickCount + 5;

                // A frame is only reported usable once the static block has been loaded as well.
                if (isWrittenStatic)
                    return true;
            }

            return false;
        }
        #endregion

        #region Sharememory Grafic
        /// <summary>
        /// Reader for the graphics block "Local\\acpmf_graphics". Open maps it, ReadFile_2_Buffer
        /// takes a consistent copy of the first bytes, and CastData parses that copy or a supplied
        /// buffer into Header and Data. The main loop calls Open while closed and CastData once per
        /// pass.
        /// </summary>
        class SMMF_AC_Grafic
        {
            public bool isOpen;
            public ACGraphic_New Data;
            public AC_Header Header;

            string smName = "Local\\acpmf_graphics";
            long smSize;
            MemoryMappedFile mmf;
            MemoryMappedViewAccessor accessor;
            MemoryMappedViewStream ViewStr;

            private byte[] reusableReadBuffer;
            private byte[] reusableValidationBuffer;


            /// <summary>
            /// Time of the first Open attempt; any value other than MinValue makes every later
            /// attempt wait one second first.
            /// </summary>
            DateTime timeAtExceptionLog = DateTime.MinValue;

            public SMMF_AC_Grafic()
            {
               
            }

            /// <summary>
            /// Maps the existing block and creates a stream and an accessor over it. It returns
            /// false when the block does not exist yet, e.g. before the simulator starts. Every
            /// call after the first sleeps one second first, which slows the main loop to about one
            /// pass per second while the block is missing.
            /// </summary>
            public bool Open()
            {
                bool hasAlreadyLogged = timeAtExceptionLog != DateTime.MinValue;
                if(!hasAlreadyLogged)
                    timeAtExceptionLog = DateTime.Now;

                try
                {
                    // The one-second wait happens on the polling thread, so every retry after the
                    // first delays the whole loop by that much.
                    if (hasAlreadyLogged)
                    {
                        Thread.Sleep(1000);
                    }
                   
                    // OpenExisting throws while the simulator has not created the block, which
                    // ends up in the catch and returns false.
                    mmf = MemoryMappedFile.OpenExisting(smName);
                    ViewStr = mmf.CreateViewStream();
                    smSize = ViewStr.Capacity;
                    accessor = mmf.CreateViewAccessor();
                    isOpen = true;
                }
                catch
                {
                    return false;
                }

                return true;
            }

            /// <summary>
            /// isOpen is cleared first so callers stop reading; the view objects are then released.
            /// </summary>
            public void Close()
            {
                isOpen = false;
                ViewStr.Dispose();
                accessor.Dispose();
                mmf.Dispose();
            }

            /// <summary>
            /// Returns a copy of the first byteLength bytes that was read twice with identical
            /// results, retrying up to 10 times with a 1 ms pause. It returns null when the view
            /// cannot be opened, is too short, reports a first value below 2, or never reads
            /// stably. The returned array is reused by the next call, so it must be parsed before
            /// calling again.
            /// </summary>
            public byte[] ReadFile_2_Buffer(int byteLength )
            {
                //logic for reopening data after game is closed
                if (!isOpen)
                {
                    bool canContinue = Open();
                    if (!canContinue)
                    return null;
                }

                //basic  length checks that data is good before any read operations happen.
                //stream length need to be the same as the sizeoption.
                //if not it would mean the sharedmemory file was created with different sizes and no look up would know how to cast as good
                if (!(ViewStr.Length >= byteLength && byteLength > 0 && isOpen))
                {
                    return null;
                }

                // Create Buffer number 1
                if (reusableReadBuffer == null || reusableReadBuffer.Length != byteLength)
                {
                    // Buffers are reused between calls and reallocated only when a different
                    // length is requested.
                    reusableReadBuffer = new byte[byteLength];
                }
               
                // Create Buffer number 2
                if (reusableValidationBuffer == null || reusableValidationBuffer.Length != byteLength)
                {
                    reusableValidationBuffer = new byte[byteLength];
                }

                // Ten attempts with 1 ms sleeps bound a failed read to roughly 10 ms plus the
                // copying time.
                int tries = 10;

                while(tries > 0)
                {
                    // The value checked is the first int32 of the block, which CastData parses as
                    // packetId. A value below 2 returns null without copying anything.
                    int isRunning = accessor.ReadInt32(0*4);
                    if (isRunning < 2) //game isn't running, so no need to spend resources reading
                    {
                        return null;
                    }

                    //Read Buffer number 1, moves the stream to the end.
                    ViewStr.Position = 0;
                    // Two back-to-back copies of the same range: if the simulator writes between
                    // them they differ, and the read is retried.
                    int read1 = ViewStr.Read(reusableReadBuffer, 0, byteLength);

                    //change to 0 position and read Buffer number 2
                    ViewStr.Position = 0;
                    int read2 = ViewStr.Read(reusableValidationBuffer, 0, byteLength);

                    //if lengths don't match something went wrong, so just early break out with null since no read operations should be done after this function call
                    if (!(read1 == byteLength && read2 == byteLength))
                        return null;

                    // 1 and 2 are exact same, which mean it's good as nothing changed within the same milliseconds
                    //if not it have to try again or null in few tries
                    if (!ByteCaster.BuffersEqual(reusableReadBuffer, reusableValidationBuffer, byteLength))
                    {
                        // The copies differed, so the data changed mid-read; wait and try again.
                        Thread.Sleep(1);
                        tries--;
                        continue;
                    }
                    else 
                    {
                        //all good
                        return reusableReadBuffer;
                    }
                }

                // All ten attempts saw changing data.
                return null;
            }

            /// <summary>
            /// Parses the graphics layout at fixed offsets, from the live block when no buffer is
            /// given or from a recorded buffer. The header is always filled. The method returns
            /// false before reading the rest when the status is not live. Fields are read strictly
            /// in memory order, so any added or removed field shifts every field after it.
            /// </summary>
            public bool CastData(byte[] Buffer = null)
            {
                if (!isOpen)
                {
                    return false;
                }

                // 304 bytes cover every field parsed below.
                if(Buffer == null)
                   Buffer = ReadFile_2_Buffer(304);

                if (Buffer == null)
                    return false;
                
                // Offsets advance by the size of each field read or skipped; the header takes the
                // first 12 bytes.
                int LocalOffset = 0;
                
                //get header data 0-2
                Header.packetId = BitConverter.ToInt32(Buffer, LocalOffset);
                LocalOffset += sizeof(Int32);

                // Status and session type are stored even for non-live frames, so the caller can
                // still see why the frame was rejected.
                Header.AC_STATUS = (AC_STATUS)BitConverter.ToInt32(Buffer, LocalOffset); // live pause replay etc
                LocalOffset += sizeof(Int32);

                Header.AC_SESSION_TYPE = (AC_SESSION_TYPE)BitConverter.ToInt32(Buffer, LocalOffset);
                LocalOffset += sizeof(Int32);

                //abort if nor race is live
                if (Header.AC_STATUS != AC_STATUS.AC_LIVE)
                {
                    // Non-live frames stop here, leaving Data as it was from the previous live
                    // frame.
                    return false;
                }

                // time strings, skipped
                LocalOffset += sizeof(Int32) * 30;


                //get data
                Data.completedLaps = BitConverter.ToInt32(Buffer, LocalOffset);
                // completedLaps sits at byte 132: 12 header bytes plus the 120 skipped bytes,
                // which are four 15-character UTF-16 strings (4 × 15 × 2).
                LocalOffset += sizeof(Int32);

                Data.position = BitConverter.ToInt32(Buffer, LocalOffset);
                LocalOffset += sizeof(Int32);

                Data.iCurrentTime = BitConverter.ToInt32(Buffer, LocalOffset);
                LocalOffset += sizeof(Int32);

                Data.iLastTime = BitConverter.ToInt32(Buffer, LocalOffset);
                LocalOffset += sizeof(Int32);

                Data.iBestTime = BitConverter.ToInt32(Buffer, LocalOffset);
                LocalOffset += sizeof(Int32);

                // The session clock is a float in milliseconds, so it can carry infinity, which
                // ProcessGrafic checks for.
                Data.sessionTimeLeft = BitConverter.ToSingle(Buffer, LocalOffset);
                LocalOffset += sizeof(Single);

                Data.distanceTraveled = BitConverter.ToSingle(Buffer, LocalOffset);
                LocalOffset += sizeof(Single);

                Data.isInPit = BitConverter.ToInt32(Buffer, LocalOffset);
                LocalOffset += sizeof(Int32);

                Data.currentSectorIndex = BitConverter.ToInt32(Buffer, LocalOffset);
                LocalOffset += sizeof(Int32);

                Data.lastSectorTime = BitConverter.ToInt32(Buffer, LocalOffset);
                LocalOffset += sizeof(Int32);

                Data.numberOfLaps = BitConverter.ToInt32(Buffer, LocalOffset);
                LocalOffset += sizeof(Int32);

                // The compound name is 33 UTF-16 characters, i.e. 66 bytes.
                Data.Compound_char_x33 = Misc.Unicode_Array_2_String(Buffer, LocalOffset, 33);
                LocalOffset += sizeof(char) * 33;

                // 66 bytes plus 2 bytes of padding is 68, which keeps the following floats on
                // 4-byte boundaries.
                LocalOffset += sizeof(Int16); //align => packing 4bytes chunks

                Data.replayTimeMultiplier = BitConverter.ToSingle(Buffer, LocalOffset);
                LocalOffset += sizeof(Single);

                Data.normalizedCarPosition = BitConverter.ToSingle(Buffer, LocalOffset);
                LocalOffset += sizeof(Single);

                // The 12 bytes of car coordinates are skipped; carCoordinates_x3 stays at its
                // default.
                LocalOffset += sizeof(Single) * 3; //vec3 car coords;

                Data.penaltyTime = BitConverter.ToSingle(Buffer, LocalOffset);
                LocalOffset += sizeof(Single);

                Data.flag = (AC_FLAG_TYPE)BitConverter.ToInt32(Buffer, LocalOffset);
                LocalOffset += sizeof(Int32);

                Data.idealLineOn = BitConverter.ToInt32(Buffer, LocalOffset);
                LocalOffset += sizeof(Int32);

                Data.isInPitLane = BitConverter.ToInt32(Buffer, LocalOffset);
                LocalOffset += sizeof(Int32);

                Data.surfaceGrip = BitConverter.ToSingle(Buffer, LocalOffset);
                LocalOffset += sizeof(Single);

                Data.MandatoryPitDone = BitConverter.ToInt32(Buffer, LocalOffset);
                LocalOffset += sizeof(Int32);

                Data.windSpeed = BitConverter.ToSingle(Buffer, LocalOffset);
                LocalOffset += sizeof(Single);

                Data.windDirection = BitConverter.ToSingle(Buffer, LocalOffset);
                LocalOffset += sizeof(Single);

                Data.isSetupMenuVisible = BitConverter.ToInt32(Buffer, LocalOffset);
                LocalOffset += sizeof(Int32);

                Data.MainDisplayIndex = BitConverter.ToInt32(Buffer, LocalOffset);
                LocalOffset += sizeof(Int32);

                // The main display index is the last field parsed; bytes after it are not read.
                return true;
            }
        }

        /// <summary>
        /// Parsed graphics data. The four time strings and carCoordinates_x3 are skipped by
        /// CastData and keep their default values.
        /// </summary>
        private struct ACGraphic_New
        {
            public string currTime_char_x15;
            public string lastTime_char_x15;
            public string bestTime_char_x15;
            public string split_char_x15;
            public int completedLaps;
            public int position;
            public int iCurrentTime;
            public int iLastTime;
            public int iBestTime;
            public float sessionTimeLeft;
            public float distanceTraveled;
            public int isInPit;
            /// <summary>
            /// starts at 0 in the first sector
            /// </summary>
            public int currentSectorIndex;
            public int lastSectorTime;
            public int numberOfLaps;
            public string Compound_char_x33;
            public float replayTimeMultiplier;
            public float normalizedCarPosition;  // 0.0 at start and 1 after 1 lap
            public threeFloats carCoordinates_x3;
            public float penaltyTime;
            public AC_FLAG_TYPE flag;
            public int idealLineOn;
            public int isInPitLane;
            public float surfaceGrip;
            public int MandatoryPitDone;
            public float windSpeed;
            public float windDirection;
            public int isSetupMenuVisible;
            public int MainDisplayIndex;
        }
        #endregion

        #region Sharememory Physic
        /// <summary>
        /// Reader for the physics block "Local\\acpmf_physics". It works the same way as the
        /// graphics reader but opens a read-only accessor and never waits between open attempts.
        /// Its CastData also rejects packets whose id is below 1.
        /// </summary>
        class SMMF_AC_Physic
        {
            public bool isOpen;
            public ACPhysics_New Data;

            string smName = "Local\\acpmf_physics";
            long smSize;
            MemoryMappedFile mmf;
            MemoryMappedViewAccessor accessor;
            MemoryMappedViewStream ViewStr;

            private byte[] reusableReadBuffer;
            private byte[] reusableValidationBuffer;

            public SMMF_AC_Physic()
            {

            }

            /// <summary>
            /// The accessor spans the whole mapped view read-only. CastData also uses it directly
            /// for the tyre core temperatures.
            /// </summary>
            public bool Open()
            {
                try
                {
                    mmf = MemoryMappedFile.OpenExisting(smName);
                    ViewStr = mmf.CreateViewStream();
                    smSize = ViewStr.Capacity;
                    accessor = mmf.CreateViewAccessor(0, smSize, MemoryMappedFileAccess.Read);
                    isOpen = true;
                }
                catch
                {
                    return false;
                }
                return true;
            }

            public void Close()
            {
                isOpen = false;
                ViewStr.Dispose();
                accessor.Dispose();
                mmf.Dispose();
            }

            /// <summary>
            /// Same double-read consistency check as the graphics reader. Here the first int32
            /// checked is the physics packet id.
            /// </summary>
            public byte[] ReadFile_2_Buffer(int byteLength)
            {
                //logic for reopening data after game is closed
                if (!isOpen)
                {
                    bool canContinue = Open();
                    if (!canContinue)
                        return null;
                }

                //basic  length checks that data is good before any read operations happen.
                //stream length need to be the same as the sizeoption.
                //if not it would mean the sharedmemory file was created with different sizes and no look up would know how to cast as good
                if (!(ViewStr.Length >= byteLength && byteLength > 0 && isOpen))
                {
                    return null;
                }

                // Create Buffer number 1
                if (reusableReadBuffer == null || reusableReadBuffer.Length != byteLength)
                {
                    reusableReadBuffer = new byte[byteLength];
                }

                // Create Buffer number 2
                if (reusableValidationBuffer == null || reusableValidationBuffer.Length != byteLength)
                {
                    reusableValidationBuffer = new byte[byteLength];
                }

                int tries = 10;

                while (tries > 0)
                {
                    int isRunning = accessor.ReadInt32(0 * 4);
                    if (isRunning < 2) //game isn't running, so no need to spend resources reading
                    {
                        return null;
                    }

                    //Read Buffer number 1, moves the stream to the end.
                    ViewStr.Position = 0;
                    int read1 = ViewStr.Read(reusableReadBuffer, 0, byteLength);

                    //change to 0 position and read Buffer number 2
                    ViewStr.Position = 0;
                    int read2 = ViewStr.Read(reusableValidationBuffer, 0, byteLength);

                    //if lengths don't match something went wrong, so just early break out with null since no read operations should be done after this function call
                    if (!(read1 == byteLength && read2 == byteLength))
                        return null;

                    // 1 and 2 are exact same, which mean it's good as nothing changed within the same milliseconds
                    //if not it have to try again or null in few tries
                    if (!ByteCaster.BuffersEqual(reusableReadBuffer, reusableValidationBuffer, byteLength))
                    {
                        Thread.Sleep(1);
                        tries--;
                        continue;
                    }
                    else
                    {
                        //all good
                        return reusableReadBuffer;
                    }
                }

                return null;
            }

            /// <summary>
            /// Parses the physics layout at fixed offsets from the live block or a recorded buffer.
            /// It returns false for a missing buffer or a packet id below 1, leaving Data
            /// unchanged. Skipped regions keep their struct fields at default values.
            /// </summary>
            public bool CastData(byte[] Buffer = null)
            {
                if (!isOpen)
                {
                    return false;
                }

                if (Buffer == null)
                    Buffer = ReadFile_2_Buffer(592);

                if (Buffer == null)
                    return false;

                //cast from the After readfile setup
                int Offset = 0;
                //a packet id below 1 means there is no valid data
                int TestPackID = BitConverter.ToInt32(Buffer, Offset);
                Offset += sizeof(Int32);
                // Packet ids below 1 mean the simulator has not written physics data yet.
                if (TestPackID < 1)
                {
                    return false;
                }
                Data.packetId = TestPackID;

                Data.gas = BitConverter.ToSingle(Buffer, Offset);
                Offset += sizeof(Single);

                Data.brake = BitConverter.ToSingle(Buffer, Offset);
                Offset += sizeof(Single);

                Data.fuel = BitConverter.ToSingle(Buffer, Offset);
                Offset += sizeof(Single);

                Data.gear = BitConverter.ToInt32(Buffer, Offset);
                Offset += sizeof(Int32);

                Data.rpms = BitConverter.ToInt32(Buffer, Offset);
                Offset += sizeof(Int32);

                Data.steerAngle = BitConverter.ToSingle(Buffer, Offset);
                Offset += sizeof(Single);

                Data.speedKmh = BitConverter.ToSingle(Buffer, Offset);
                Offset += sizeof(Single);

                Data.velocity_x3.one = BitConverter.ToSingle(Buffer, Offset);
                Offset += sizeof(Single);

                Data.velocity_x3.two = BitConverter.ToSingle(Buffer, Offset);
                Offset += sizeof(Single);

                Data.velocity_x3.three = BitConverter.ToSingle(Buffer, Offset);
                Offset += sizeof(Single);

                Data.accG_x3.one = BitConverter.ToSingle(Buffer, Offset);
                Offset += sizeof(Single);

                Data.accG_x3.two = BitConverter.ToSingle(Buffer, Offset);
                Offset += sizeof(Single);

                Data.accG_x3.three = BitConverter.ToSingle(Buffer, Offset);
                Offset += sizeof(Single);

                Data.wheelSlip_x4.FrontLeft = BitConverter.ToSingle(Buffer, Offset);
                Offset += sizeof(Single);

                Data.wheelSlip_x4.FrontRight = BitConverter.ToSingle(Buffer, Offset);
                Offset += sizeof(Single);

                Data.wheelSlip_x4.RearLeft = BitConverter.ToSingle(Buffer, Offset);
                Offset += sizeof(Single);

                Data.wheelSlip_x4.RearRight = BitConverter.ToSingle(Buffer, Offset);
                Offset += sizeof(Single);

                Data.wheelLoad_x4.FrontLeft = BitConverter.ToSingle(Buffer, Offset);
                Offset += sizeof(Single);

                Data.wheelLoad_x4.FrontRight = BitConverter.ToSingle(Buffer, Offset);
                Offset += sizeof(Single);

                Data.wheelLoad_x4.RearLeft = BitConverter.ToSingle(Buffer, Offset);
                Offset += sizeof(Single);

                Data.wheelLoad_x4.RearRight = BitConverter.ToSingle(Buffer, Offset);
                Offset += sizeof(Single);

                Data.wheelsPressure_x4.FrontLeft = BitConverter.ToSingle(Buffer, Offset);
                Offset += sizeof(Single);

                Data.wheelsPressure_x4.FrontRight = BitConverter.ToSingle(Buffer, Offset);
                Offset += sizeof(Single);

                Data.wheelsPressure_x4.RearLeft = BitConverter.ToSingle(Buffer, Offset);
                Offset += sizeof(Single);

                Data.wheelsPressure_x4.RearRight = BitConverter.ToSingle(Buffer, Offset);
                Offset += sizeof(Single);

                Data.wheelAngularSpeed_x4.FrontLeft = BitConverter.ToSingle(Buffer, Offset);
                Offset += sizeof(Single);

                Data.wheelAngularSpeed_x4.FrontRight = BitConverter.ToSingle(Buffer, Offset);
                Offset += sizeof(Single);

                Data.wheelAngularSpeed_x4.RearLeft = BitConverter.ToSingle(Buffer, Offset);
                Offset += sizeof(Single);

                Data.wheelAngularSpeed_x4.RearRight = BitConverter.ToSingle(Buffer, Offset);
                Offset += sizeof(Single);

                Data.tyreWear_x4.FrontLeft = BitConverter.ToSingle(Buffer, Offset);
                Offset += sizeof(Single);

                Data.tyreWear_x4.FrontRight = BitConverter.ToSingle(Buffer, Offset);
                Offset += sizeof(Single);

                Data.tyreWear_x4.RearLeft = BitConverter.ToSingle(Buffer, Offset);
                Offset += sizeof(Single);

                Data.tyreWear_x4.RearRight = BitConverter.ToSingle(Buffer, Offset);
                Offset += sizeof(Single);

                // Four tyre dirt values (16 bytes) are skipped; tyreDirtyLevel_x4 stays at its
                // default.
                Offset += (sizeof(Single) * 4);// tyre dirty level, skipped

                // These four values are read from the mapped view at the same offsets rather than
                // from Buffer. They therefore reflect the shared memory at the moment of the call,
                // not the copied snapshot.
                Data.tyreCoreTemperature_x4.FrontLeft = accessor.ReadSingle(Offset);
                Offset += sizeof(Single);

                Data.tyreCoreTemperature_x4.FrontRight = accessor.ReadSingle(Offset);
                Offset += sizeof(Single);

                Data.tyreCoreTemperature_x4.RearLeft = accessor.ReadSingle(Offset);
                Offset += sizeof(Single);

                Data.tyreCoreTemperature_x4.RearRight = accessor.ReadSingle(Offset);
                Offset += sizeof(Single);

                // Camber and suspension travel, 4 floats each (32 bytes), are skipped.
                Offset += (sizeof(Single) * 8);// camber and suspension travel, skipped

                Data.drs = BitConverter.ToSingle(Buffer, Offset);
                Offset += sizeof(Single);

                Data.tc = BitConverter.ToSingle(Buffer, Offset);
                Offset += sizeof(Single);

                Data.heading = BitConverter.ToSingle(Buffer, Offset);
                Offset += sizeof(Single);

                Data.pitch = BitConverter.ToSingle(Buffer, Offset);
                Offset += sizeof(Single);

                Data.roll = BitConverter.ToSingle(Buffer, Offset);
                Offset += sizeof(Single);

                Data.cgHeight = BitConverter.ToSingle(Buffer, Offset);
                Offset += sizeof(Single);

                Data.carDamage_x5.A = BitConverter.ToSingle(Buffer, Offset);
                Offset += sizeof(Single);

                Data.carDamage_x5.B = BitConverter.ToSingle(Buffer, Offset);
                Offset += sizeof(Single);

                Data.carDamage_x5.C = BitConverter.ToSingle(Buffer, Offset);
                Offset += sizeof(Single);

                Data.carDamage_x5.D = BitConverter.ToSingle(Buffer, Offset);
                Offset += sizeof(Single);

                Data.carDamage_x5.E = BitConverter.ToSingle(Buffer, Offset);
                Offset += sizeof(Single);

                Data.numberOfTyresOut = BitConverter.ToInt32(Buffer, Offset);
                Offset += sizeof(Int32);

                Data.pitLimiterOn = BitConverter.ToInt32(Buffer, Offset);
                Offset += sizeof(Int32);

                Data.abs = BitConverter.ToSingle(Buffer, Offset);
                Offset += sizeof(Single);

                Data.kersCharge = BitConverter.ToSingle(Buffer, Offset);
                Offset += sizeof(Single);

                Data.kersInput = BitConverter.ToSingle(Buffer, Offset);
                Offset += sizeof(Single);

                Data.autoShifterOn = BitConverter.ToInt32(Buffer, Offset);
                Offset += sizeof(Int32);

                Data.rideHeight_1 = BitConverter.ToSingle(Buffer, Offset);
                Offset += sizeof(Single);

                Data.rideHeight_2 = BitConverter.ToSingle(Buffer, Offset);
                Offset += sizeof(Single);

                Data.turboBoost = BitConverter.ToSingle(Buffer, Offset);
                Offset += sizeof(Single);

                Data.ballast = BitConverter.ToSingle(Buffer, Offset);
                Offset += sizeof(Single);

                Data.airDensity = BitConverter.ToSingle(Buffer, Offset);
                Offset += sizeof(Single);

                Data.airTemp = BitConverter.ToSingle(Buffer, Offset);
                Offset += sizeof(Single);

                Data.roadTemp = BitConverter.ToSingle(Buffer, Offset);
                Offset += sizeof(Single);

                Offset += (sizeof(Single) * 3); //local angular velocity, skipped

                Data.finalFF = BitConverter.ToSingle(Buffer, Offset);
                Offset += sizeof(Single);

                Data.performanceMeter = BitConverter.ToSingle(Buffer, Offset);
                Offset += sizeof(Single);

                Data.engineBrake = BitConverter.ToInt32(Buffer, Offset);
                Offset += sizeof(Int32);

                Data.ersRecoveryLevel = BitConverter.ToInt32(Buffer, Offset);
                Offset += sizeof(Int32);

                Data.ersPowerLevel = BitConverter.ToInt32(Buffer, Offset);
                Offset += sizeof(Int32);

                Data.ersHeatCharging = BitConverter.ToInt32(Buffer, Offset);
                Offset += sizeof(Int32);

                Data.ersIsCharging = BitConverter.ToInt32(Buffer, Offset);
                Offset += sizeof(Int32);

                Data.kersCurrentKJ = BitConverter.ToSingle(Buffer, Offset);
                Offset += sizeof(Single);

                Data.drsAvailable = BitConverter.ToInt32(Buffer, Offset);
                Offset += sizeof(Int32);

                Data.drsEnabled = BitConverter.ToInt32(Buffer, Offset);
                Offset += sizeof(Int32);

                Data.brakeTemp.FrontLeft = BitConverter.ToSingle(Buffer, Offset);
                Offset += sizeof(Single);

                Data.brakeTemp.FrontRight = BitConverter.ToSingle(Buffer, Offset);
                Offset += sizeof(Single);

                Data.brakeTemp.RearLeft = BitConverter.ToSingle(Buffer, Offset);
                Offset += sizeof(Single);

                Data.brakeTemp.RearRight = BitConverter.ToSingle(Buffer, Offset);
                Offset += sizeof(Single);

                Data.Clutch = BitConverter.ToSingle(Buffer, Offset);
                Offset += sizeof(Single);

                Data.TireTemp_Left.FrontLeft = BitConverter.ToSingle(Buffer, Offset);
                Offset += sizeof(Single);

                Data.TireTemp_Left.FrontRight = BitConverter.ToSingle(Buffer, Offset);
                Offset += sizeof(Single);

                Data.TireTemp_Left.RearLeft = BitConverter.ToSingle(Buffer, Offset);
                Offset += sizeof(Single);

                Data.TireTemp_Left.RearRight = BitConverter.ToSingle(Buffer, Offset);
                Offset += sizeof(Single);

                Data.TireTemp_Center.FrontLeft = BitConverter.ToSingle(Buffer, Offset);
                Offset += sizeof(Single);

                Data.TireTemp_Center.FrontRight = BitConverter.ToSingle(Buffer, Offset);
                Offset += sizeof(Single);

                Data.TireTemp_Center.RearLeft = BitConverter.ToSingle(Buffer, Offset);
                Offset += sizeof(Single);

                Data.TireTemp_Center.RearRight = BitConverter.ToSingle(Buffer, Offset);
                Offset += sizeof(Single);

                Data.TireTemp_Right.FrontLeft = BitConverter.ToSingle(Buffer, Offset);
                Offset += sizeof(Single);

                Data.TireTemp_Right.FrontRight = BitConverter.ToSingle(Buffer, Offset);
                Offset += sizeof(Single);

                Data.TireTemp_Right.RearLeft = BitConverter.ToSingle(Buffer, Offset);
                Offset += sizeof(Single);

                Data.TireTemp_Right.RearRight = BitConverter.ToSingle(Buffer, Offset);
                Offset += sizeof(Single);

                Data.isAicontrolled = BitConverter.ToInt32(Buffer, Offset);
                Offset += sizeof(Int32);

                // Three per-wheel vec3 arrays (contact point, normal and heading) make 3 × 4 × 3 =
                // 36 floats, i.e. 144 bytes, all skipped.
                Offset += sizeof(Single) * 36; //tyre contact points, normals and headings, skipped

                Data.BrakeBias = BitConverter.ToSingle(Buffer, Offset);
                Offset += sizeof(Single);

                Data.loaclVelocity.one = BitConverter.ToSingle(Buffer, Offset);
                Offset += sizeof(Single);

                Data.loaclVelocity.two = BitConverter.ToSingle(Buffer, Offset);
                Offset += sizeof(Single);

                Data.loaclVelocity.three = BitConverter.ToSingle(Buffer, Offset);
                Offset += sizeof(Single);

                Data.P2P_Activation = BitConverter.ToInt32(Buffer, Offset);
                Offset += sizeof(Int32);

                Data.P2P_Status = BitConverter.ToInt32(Buffer, Offset);
                Offset += sizeof(Int32);

                // The max RPM is read as a 16-bit value, but the offset still advances a full 4
                // bytes to cover the padding after it.
                Data.currentMaxRpm = BitConverter.ToUInt16(Buffer, Offset);
                Offset += sizeof(Int32);// int16 + 2 bytes in padding 

                return true;
            }
        }

        /// <summary>
        /// Parsed physics data in memory order. The tyre dirt, camber, suspension, angular velocity
        /// and contact-point fields are skipped by CastData and keep their defaults.
        /// </summary>
        private struct ACPhysics_New
        {
            public int packetId;
            public float gas;
            public float brake;
            public float fuel;
            public int gear;
            public int rpms;
            public float steerAngle;
            public float speedKmh;
            public threeFloats velocity_x3;
            public threeFloats accG_x3;

            public Wheel wheelSlip_x4;
            public Wheel wheelLoad_x4;
            public Wheel wheelsPressure_x4;
            public Wheel wheelAngularSpeed_x4;
            public Wheel tyreWear_x4;
            public Wheel tyreDirtyLevel_x4;
            public Wheel tyreCoreTemperature_x4;
            public Wheel camberRAD_x4;
            public Wheel suspensionTravel_x4;

            public float drs;
            public float tc;

            public float heading;
            public float pitch;
            public float roll;
            public float cgHeight;

            public fiveFloats carDamage_x5;
            public int numberOfTyresOut;
            public int pitLimiterOn;
            public float abs;
            public float kersCharge;
            public float kersInput;
            public int autoShifterOn;
            public float rideHeight_1;
            public float rideHeight_2;
            public float turboBoost;
            public float ballast;
            public float airDensity;
            public float airTemp;
            public float roadTemp;
            public threeFloats localAngularVel;

            public float finalFF;
            public float performanceMeter;
            public int engineBrake;

            public int ersRecoveryLevel;
            public int ersPowerLevel;
            public int ersHeatCharging;
            public int ersIsCharging;

            public float kersCurrentKJ;
            public int drsAvailable;
            public int drsEnabled;

            public Wheel brakeTemp;
            public float Clutch;

            public Wheel TireTemp_Left;
            public Wheel TireTemp_Center;
            public Wheel TireTemp_Right;

            public int isAicontrolled;
            public Wheel_threeFloats TirecontactPoint;
            public Wheel_threeFloats TirecontactPoint_Normal;
            public Wheel_threeFloats TirecontactPoint_Heading;

            public float BrakeBias;
            public threeFloats loaclVelocity;


            public int P2P_Activation;
            public int P2P_Status;

            public float currentMaxRpm;
        }
        #endregion

        #region SharedMemory static
        /// <summary>
        /// Reader for the static block with the same open, close and double-read pattern as the
        /// other two. It has no running-state check, so it returns data whenever the view is
        /// readable. CastData is called once per live pass and feeds car, track, sector, aid and
        /// energy-capacity data to ProcessPassiv and ProcessPhysic.
        /// </summary>
        class SMMF_AC_Static // Live static shared memory, path is "Local\\acpmf_static"
        {
            public bool isOpen;
            public ACStatic_New Data;

            string smName = "Local\\acpmf_static";
            long smSize;
            MemoryMappedFile mmf;
            MemoryMappedViewAccessor accessor;
            MemoryMappedViewStream ViewStr;

            private byte[] reusableReadBuffer;
            private byte[] reusableValidationBuffer;

            public SMMF_AC_Static()
            {

            }

            public bool Open()
            {
                try
                {
                    mmf = MemoryMappedFile.OpenExisting(smName);
                    ViewStr = mmf.CreateViewStream();
                    smSize = ViewStr.Capacity;
                    accessor = mmf.CreateViewAccessor(0, smSize, MemoryMappedFileAccess.Read);
                    isOpen = true;
                }
                catch
                {
                    return false;
                }
                return true;
            }

            public void Close()
            {
                isOpen = false;
                ViewStr.Dispose();
                accessor.Dispose();
                mmf.Dispose();
            }

            /// <summary>
            /// The double-read check is still applied, though this block is only read while the
            /// graphics status is live.
            /// </summary>
            public byte[] ReadFile_2_Buffer(int byteLength)
            {
                //logic for reopening data after game is closed
                if (!isOpen)
                {
                    bool canContinue = Open();
                    if (!canContinue)
                        return null;
                }

                //basic  length checks that data is good before any read operations happen.
                //stream length need to be the same as the sizeoption.
                //if not it would mean the sharedmemory file was created with different sizes and no look up would know how to cast as good
                if (!(ViewStr.Length >= byteLength && byteLength > 0 && isOpen))
                {
                    return null;
                }

                // Create Buffer number 1
                if (reusableReadBuffer == null || reusableReadBuffer.Length != byteLength)
                {
                    reusableReadBuffer = new byte[byteLength];
                }

                // Create Buffer number 2
                if (reusableValidationBuffer == null || reusableValidationBuffer.Length != byteLength)
                {
                    reusableValidationBuffer = new byte[byteLength];
                }

                int tries = 10;
                while (tries > 0)
                {
                    //this is always running data, no need to even try read data at 0 postion

                    //Read Buffer number 1, moves the stream to the end.
                    ViewStr.Position = 0;
                    int read1 = ViewStr.Read(reusableReadBuffer, 0, byteLength);

                    //change to 0 position and read Buffer number 2
                    ViewStr.Position = 0;
                    int read2 = ViewStr.Read(reusableValidationBuffer, 0, byteLength);

                    //if lengths don't match something went wrong, so just early break out with null since no read operations should be done after this function call
                    if (!(read1 == byteLength && read2 == byteLength))
                        return null;

                    // 1 and 2 are exact same, which mean it's good as nothing changed within the same milliseconds
                    //if not it have to try again or null in few tries
                    if (!ByteCaster.BuffersEqual(reusableReadBuffer, reusableValidationBuffer, byteLength))
                    {
                        Thread.Sleep(1);
                        tries--;
                        continue;
                    }
                    else
                    {
                        //all good
                        return reusableReadBuffer;
                    }
                }

                return null;
            }

            /// <summary>
            /// Parses the static layout at fixed offsets from the live block or a recorded buffer.
            /// Every string is a fixed-width UTF-16 field, so a change in any string width shifts
            /// every field after it.
            /// </summary>
            public bool CastData(byte[] buffer = null)
            {
                if (!isOpen)
                {
                    return false;
                }

                //this function need to be able to takein bytearray so can be use in playback of saved data.
                if (buffer == null)
                    buffer = ReadFile_2_Buffer(686);

                if (buffer == null)
                    return false;
                
                int LocalOffset = 0;

                // Two 15-character version strings take 60 bytes; with the two ints after them the
                // car model starts at byte 68.
                Data.smVersion_char_x15 = Misc.Unicode_Array_2_String(buffer, LocalOffset, 15);
                LocalOffset += sizeof(char) * 15;

                Data.acVersion_char_x15 = Misc.Unicode_Array_2_String(buffer, LocalOffset, 15);
                LocalOffset += sizeof(char) * 15;

                /// session no;   Legacy and never worked
                Data.numberOfSessions = BitConverter.ToInt32(buffer, LocalOffset);
                LocalOffset += sizeof(Int32);

                /// numCars;      Legacy and never worked
                Data.numCars = BitConverter.ToInt32(buffer, LocalOffset);
                LocalOffset += sizeof(Int32);

                /// Game Location
                Data.carModel_char_x33 = Misc.Unicode_Array_2_String(buffer, LocalOffset, 33);
                LocalOffset += sizeof(char) * 33;

                Data.track_char_x33 = Misc.Unicode_Array_2_String(buffer, LocalOffset, 33);
                LocalOffset += sizeof(char) * 33;

                //Playerinfo none of theme work, empty strings
                Data.playerName_char_x33 = Misc.Unicode_Array_2_String(buffer, LocalOffset, 33);
                LocalOffset += sizeof(char) * 33;

                Data.playerSurname_char_x33 = Misc.Unicode_Array_2_String(buffer, LocalOffset, 33);
                LocalOffset += sizeof(char) * 33;

                Data.playerNick_char_x33 = Misc.Unicode_Array_2_String(buffer, LocalOffset, 33);
                LocalOffset += sizeof(char) * 33;

                // Five 33-character strings (330 bytes) plus these 2 padding bytes put sectorCount
                // at byte 400, on a 4-byte boundary.
                LocalOffset += sizeof(Int16); //align => packing 4bytes chunks

                ///
                Data.sectorCount = BitConverter.ToInt32(buffer, LocalOffset);
                LocalOffset += sizeof(Int32);

                //car specific data, Never filled in. BHP and etc is in fuelCalc
                Data.maxTorque = BitConverter.ToSingle(buffer, LocalOffset);
                LocalOffset += sizeof(Single);

                Data.maxPower = BitConverter.ToSingle(buffer, LocalOffset);
                LocalOffset += sizeof(Single);

                // useable, use this for setting max rpm
                Data.maxRpm = BitConverter.ToInt32(buffer, LocalOffset);
                LocalOffset += sizeof(Int32);

                //only useable fuel data
                Data.maxFuel = BitConverter.ToSingle(buffer, LocalOffset);
                LocalOffset += sizeof(Single);

                // suspension max travel and tyre radius, skipped
                LocalOffset += sizeof(Single) * 8;

                Data.maxTurboBoost = BitConverter.ToSingle(buffer, LocalOffset);
                LocalOffset += sizeof(Single);

                // deprecated, set in settings
                Data.airTemp_deprecated = BitConverter.ToSingle(buffer, LocalOffset);
                LocalOffset += sizeof(Single);

                // deprecated, set in settings
                Data.roadTemp_deprecated = BitConverter.ToSingle(buffer, LocalOffset);
                LocalOffset += sizeof(Single);

                Data.penaltiesEnabled = BitConverter.ToInt32(buffer, LocalOffset);
                LocalOffset += sizeof(Int32);

                Data.aidFuelRate = BitConverter.ToSingle(buffer, LocalOffset);
                LocalOffset += sizeof(Single);

                Data.aidTireRate = BitConverter.ToSingle(buffer, LocalOffset);
                LocalOffset += sizeof(Single);

                Data.aidMechanicalDamage = BitConverter.ToSingle(buffer, LocalOffset);
                LocalOffset += sizeof(Single);

                Data.aidAllowTyreBlankets = BitConverter.ToSingle(buffer, LocalOffset);
                LocalOffset += sizeof(Single);

                Data.aidStability = BitConverter.ToSingle(buffer, LocalOffset);
                LocalOffset += sizeof(Single);

                Data.aidAutoClutch = BitConverter.ToInt32(buffer, LocalOffset);
                LocalOffset += sizeof(Int32);

                Data.aidAutoBlip = BitConverter.ToInt32(buffer, LocalOffset);
                LocalOffset += sizeof(Int32);

                ///flags
                Data.hasDRS =  BitConverter.ToInt32(buffer, LocalOffset);
                LocalOffset += sizeof(Int32);

                Data.hasERS = BitConverter.ToInt32(buffer, LocalOffset);
                LocalOffset += sizeof(Int32);

                Data.hasKERS = BitConverter.ToInt32(buffer, LocalOffset);
                LocalOffset += sizeof(Int32);

                Data.kersMaxJ = BitConverter.ToSingle(buffer, LocalOffset);
                LocalOffset += sizeof(Single);

                Data.engineBrakeSettingsCount = BitConverter.ToInt32(buffer, LocalOffset);
                LocalOffset += sizeof(Int32);

                Data.ersPowerControllerCount = BitConverter.ToInt32(buffer, LocalOffset);
                LocalOffset += sizeof(Int32);

                Data.trackSPlineLength = BitConverter.ToSingle(buffer, LocalOffset);
                LocalOffset += sizeof(Single);

                Data.trackConfiguration_char_x33 = Misc.Unicode_Array_2_String(buffer, LocalOffset, 33);
                LocalOffset += sizeof(char) * 33;

                // Same 2-byte padding after a 33-character string as after the compound name in
                // the graphics block.
                LocalOffset += sizeof(Int16); //align => packing 4bytes chunks

                Data.ersMaxJ = BitConverter.ToSingle(buffer, LocalOffset);
                LocalOffset += sizeof(Single);

                ///flags
                Data.isTimedRace = BitConverter.ToInt32(buffer, LocalOffset);
                LocalOffset += sizeof(Int32);

                Data.hasExtraLap = BitConverter.ToInt32(buffer, LocalOffset);
                LocalOffset += sizeof(Int32);

                Data.carSkin_char_x33 = Misc.Unicode_Array_2_String(buffer, LocalOffset, 33);
                LocalOffset += sizeof(char) * 33;

                Data.reversedGridPositions = BitConverter.ToInt32(buffer, LocalOffset);
                LocalOffset += sizeof(Int32);

                Data.PitWindowStart = BitConverter.ToInt32(buffer, LocalOffset);
                LocalOffset += sizeof(Int32);

                Data.PitWindowEnd = BitConverter.ToInt32(buffer, LocalOffset);
                LocalOffset += sizeof(Int32);

                Data.isOnline = BitConverter.ToInt32(buffer, LocalOffset);
                LocalOffset += sizeof(Int32);

                // The online flag is the last field parsed; bytes after it are not read.
                return true;
            }
        }

        /// <summary>
        /// Parsed static data. The suspension travel and tyre radius fields are skipped by CastData
        /// and keep their defaults.
        /// </summary>
        private struct ACStatic_New
        {
            //Game Version smVersion
            public string smVersion_char_x15;
            //game version acVersion
            public string acVersion_char_x15;
            //no longer working
            //numberOfSessions 
            public int numberOfSessions;
            //numCars 
            public int numCars;
            //Game Location
            public string carModel_char_x33;
            //track 
            public string track_char_x33;
            //Playerinfo none of theme work, empty strings
            public string playerName_char_x33;
            public string playerSurname_char_x33;
            public string playerNick_char_x33;
            public int sectorCount;
            //car specific data, Never filled in. BHP and etc is in fuelCalc
            public float maxTorque;
            public float maxPower;
            public int maxRpm;
            public float maxFuel;
            public Wheel suspensionMaxTravel_x4;
            public Wheel tyreRadius_x4;
            public float maxTurboBoost;
            public float airTemp_deprecated;
            public float roadTemp_deprecated;
            public int penaltiesEnabled;
            public float aidFuelRate;
            public float aidTireRate;
            public float aidMechanicalDamage;
            public float aidAllowTyreBlankets;
            public float aidStability;
            public int aidAutoClutch;
            public int aidAutoBlip;
            public int hasDRS;
            public int hasERS;
            public int hasKERS;
            public float kersMaxJ;
            public int engineBrakeSettingsCount;
            public int ersPowerControllerCount;
            public float trackSPlineLength;

            public string trackConfiguration_char_x33;

            public float ersMaxJ;

            public int isTimedRace;
            public int hasExtraLap;

            public string carSkin_char_x33;
            public int reversedGridPositions;
            public int PitWindowStart;
            public int PitWindowEnd;
            public int isOnline;
        }
        #endregion

        #region Structures
        /// <summary>
        /// Values run 0 to 3 in declaration order; only AC_LIVE lets a frame through.
        /// </summary>
        private enum AC_STATUS : Int32
        {
            AC_OFF,
            AC_REPLAY,
            AC_LIVE,
            AC_PAUSE
        }

        /// <summary>
        /// The first three int32 values of the graphics block, filled even for frames that are
        /// rejected as not live.
        /// </summary>
        private struct AC_Header
        {
            public int packetId;
            public AC_STATUS AC_STATUS;
            public AC_SESSION_TYPE AC_SESSION_TYPE;
        }

        /// <summary>
        /// The explicit values mirror the raw integers in the block; SessionID 2 in ProcessGrafic
        /// is AC_RACE.
        /// </summary>
        private enum AC_SESSION_TYPE : Int32
        {
            AC_UNKNOWN = -1,
            AC_PRACTICE = 0,
            AC_QUALIFY = 1,
            AC_RACE = 2,
            AC_HOTLAP = 3,
            AC_TIME_ATTACK = 4,
            AC_DRIFT = 5,
            AC_DRAG = 6
        }

        /// <summary>
        /// Raw flag codes from the graphics block; each maps to one FIA flag in ProcessGrafic, with
        /// the penalty code only latching Penalty_Pending.
        /// </summary>
        private enum AC_FLAG_TYPE : Int32
        {

            AC_NO_FLAG = 0,
            AC_BLUE_FLAG = 1,
            AC_YELLOW_FLAG = 2,
            AC_BLACK_FLAG = 3,
            AC_WHITE_FLAG = 4,
            AC_CHECKERED_FLAG = 5,
            AC_PENALTY_FLAG = 6,

        }

        #region Naming Strut Memmory

        /// <summary>
        /// Four per-wheel floats in front-left, front-right, rear-left, rear-right order, the same
        /// order CastData reads them.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct Wheel
        {
            public float FrontLeft;
            public float FrontRight;
            public float RearLeft;
            public float RearRight;
        }

        /// <summary>
        /// A three-float value per wheel, in the same wheel order as Wheel.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct Wheel_threeFloats
        {

            public float FrontLeft_A;
            public float FrontLeft_B;
            public float FrontLeft_C;

            public float FrontRight_A;
            public float FrontRight_B;
            public float FrontRight_C;

            public float RearLeft_A;
            public float RearLeft_B;
            public float RearLeft_C;

            public float RearRight_A;
            public float RearRight_B;
            public float RearRight_C;

        }

        /// <summary>
        /// Three consecutive floats, used for vectors read from the physics block.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct threeFloats
        {
            public float one;
            public float two;
            public float three;
        }

        /// <summary>
        /// Five consecutive floats holding the damage values in the order they are read.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct fiveFloats
        {
            public float A;
            public float B;
            public float C;
            public float D;
            public float E;
        }
        #endregion

        #endregion

        #region RaceState
        /// <summary>
        /// Declaration order matters: ProcessGrafic tests StartingState greater than
        /// WaitingForCoutndown, so countDown and Started count as a race whose clock was seen.
        /// </summary>
        private enum RaceState
        {
            None,
            WaitingForCoutndown,
            countDown,
            Started
        }
        #endregion

        #region LastValues
        /// <summary>
        /// Aid levels from the previous physics packet, used to publish and fire change events only
        /// on a change.
        /// </summary>
        class LastValues
        {
            public float ABS;
            public float BBias;
            public float StbltyAss;
            public float TC;
        }
        /// <summary>
        /// Deploy and harvest modes from the previous physics packet, compared the same way for ERS
        /// mode change events.
        /// </summary>
        class LastERSValues
        {
            public int E_DeployMode;
            public int E_HarvestMode;
        }
        #endregion
    }
}
