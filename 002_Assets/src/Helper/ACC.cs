/*
 * Reads the simulator's graphics, physics and static shared-memory blocks plus a UDP broadcasting
 * feed, and turns them into flags, laps, sectors, telemetry and a driver list in GlobalSimData.
 * The constructor blocks in a polling loop until SimConnect reports the simulator gone, casting
 * each block into structs and calling ProcessPassiv, ProcessPhysic and ProcessGrafic in that
 * order. Any of the three can raise the shared reset flag, after which ProcessGrafic clears
 * per-session state and rebuilds it on a later packet. Learned sector starts and top gears are
 * saved per track and car, and raw frames can be recorded to disk and replayed through the same
 * casting code.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.IO.MemoryMappedFiles;
using System.Linq;
using Assets.Race_Hub_Scripts.Services.SimData;
using IniParser;
using Newtonsoft.Json;
using IniParser.Model;
using Race_Hub_Scripts.Services.SimData;
using Race_Hub_Scripts.Services.SimData.Tools;
using System.Security.Cryptography;
using Race_Hub_Scripts.Services.Helpers;
using ksBroadcastingNetwork;
using System.Threading;
using static Race_Hub_Scripts.Services.Helpers.CoordinateSystem;
using ksBroadcastingNetwork.Structs;
using MyBox;

namespace Assets.Race_Hub_Scripts.Services.SimData.GameClasses
{
    /// <summary>
    /// One instance lives for one whole simulator run, because the constructor itself runs the
    /// polling loop and returns only after shutdown; every field below is state carried from one
    /// tick to the next.
    /// </summary>
    public class ACC
    {
        #region private variables
        /// <summary>
        /// Parses the raw UDP datagrams into the entry list, realtime update, track data and event
        /// list that ProcessGrafic reads; it is cleared on reset so cars from an earlier session do
        /// not carry over.
        /// </summary>
        private ksBroadcastingNetwork.BroadcastingNetworkProtocolProcessing messageProcessingHandler = new BroadcastingNetworkProtocolProcessing();
        /// <summary>
        /// Both timestamps are stamped with the current time whenever CreateFreshClient builds a
        /// new UDP client.
        /// </summary>
        private DateTime lastClientClosedAt = DateTime.MinValue;
        private DateTime lastClientCreatedAt = DateTime.MinValue;

        /// <summary>
        /// Passed to SimConnect.SimRunning to keep the loop alive and, as a string, to
        /// CarTrackSessionChange as the simulator name.
        /// </summary>
        private Sim_ID simID = Sim_ID.ACC;

        /// <summary>
        /// Last processed physics packet id; an equal id means no new frame, a lower id means the
        /// counter restarted and raises reset, and reset stores -1 so the next real packet always
        /// counts as new.
        /// </summary>
        private int Old_Pack_physic = 0;
        /// <summary>
        /// Last processed graphics packet id, with the same rules as the physics one; it is written
        /// only at the very end of a fully processed graphics frame.
        /// </summary>
        private int Old_Pack_Grafic = 0;
        /// <summary>
        /// On reset laps are marked unlimited and time limited, so the race length is taken from
        /// the time left and never from the lap count.
        /// </summary>
        bool Unlimited_Laps = false;
        bool Unlimited_Time = false;
        /// <summary>
        /// Moves from None to Started at most once per race session, when the player's lap timer
        /// runs near the line; it gates the RaceStart call and the last argument passed to
        /// UpdateFuel.
        /// </summary>
        private RaceState StartingState = RaceState.None;

        /// <summary>
        /// Stamped each time the UDP entry list is found valid for the player car.
        /// </summary>
        private DateTime lastEntryListValidTime = DateTime.MinValue;

        /// <summary>
        /// Cars from the UDP entry list, re-fetched from the message handler on each processed
        /// graphics frame.
        /// </summary>
        private List<CarInfo> entrylist = new List<CarInfo>();
        /// <summary>
        /// Session phase of the previous realtime update; a step to a lower phase value raises
        /// reset, a step up is only recorded.
        /// </summary>
        private ksBroadcastingNetwork.SessionPhase Phase;
        /// <summary>
        /// Car ids that were added with their id number as the name because both driver names were
        /// empty; each tick they are retried until a name arrives or the car leaves.
        /// </summary>
        private List<int> namesToCheck = new List<int>();
        /// <summary>
        /// Car id to session time in milliseconds at which a line crossing was first noticed but
        /// not yet matched by the UDP lap data; it drives the 500 ms grace window in ProcessGrafic.
        /// </summary>
        private Dictionary<int, int> waitingDriversDict = new Dictionary<int, int>();
        /// <summary>
        /// Positions of every car but the player's, rebuilt each frame and handed to the left/right
        /// proximity check.
        /// </summary>
        private List<CarCoordinates> mapDatasOpponents = new List<CarCoordinates>();
        /// <summary>
        /// Ids seen in this frame's entry list; any id GlobalSimData knows that is not in here is
        /// treated as a car that left.
        /// </summary>
        private List<int> currentDriverIDs = new List<int>();
        /// <summary>
        /// Car id to session time in milliseconds at which its current lap began; -1 means the
        /// start is unknown and the current lap time is reported as 0.
        /// </summary>
        private Dictionary<int, int> startedLapDict = new Dictionary<int, int>();
        /// <summary>
        /// completedLaps of the previous graphics frame; a lower value in a new frame means a
        /// restart and raises reset.
        /// </summary>
        private float oldLaps = 0f;
        /// <summary>
        /// Graphics sessionIndex of the previous frame; any change raises reset.
        /// </summary>
        private int old_session_idx = 0;

        /// <summary>
        /// Readers for the three memory blocks; each keeps its own map handles and the last decoded
        /// struct.
        /// </summary>
        private SMMF_ACC_Grafic Grafic = new SMMF_ACC_Grafic();
        private SMMF_ACC_Physic Physic = new SMMF_ACC_Physic();
        private SMMF_ACC_Static Passive = new SMMF_ACC_Static();
        /// <summary>
        /// Starts true so the very first usable graphics packet runs the full session setup instead
        /// of normal processing.
        /// </summary>
        private bool reset = true;
        /// <summary>
        /// One-based sector the player was in on the previous graphics frame, or -2 before any
        /// frame, used to spot the frame on which a new sector begins.
        /// </summary>
        private int oldSector = -2;
        /// <summary>
        /// When set, the loop only appends raw frames to disk and skips all processing.
        /// </summary>
        private bool Recording = false;
        /// <summary>
        /// When set, frames come from the recorded files instead of shared memory, and the maps are
        /// never opened or closed.
        /// </summary>
        private bool Playback = false;
        private string PlaybackStaticFile = "";
        private string PlaybackPhsXGfxFile = "";
        /// <summary>
        /// Byte position of the next record in the playback file, advanced after each record and
        /// rewound to 0 at shutdown.
        /// </summary>
        private long OffsetPlayback = 0;
        /// <summary>
        /// Folder that recordings are appended into; it is created on first use.
        /// </summary>
        private string RecordFolder = "E:\\SMM Recording\\ACC\\";
        /// <summary>
        /// Environment.TickCount deadline: recording writes only once it has passed and then pushes
        /// it 10 ms ahead, playback waits for it and pushes it 20 ms ahead, which paces both modes.
        /// </summary>
        private int RecordTicks = 0;
        /// <summary>
        /// Timestamp prefix fixed at construction, so all frames of one run append to the same two
        /// recording files.
        /// </summary>
        private string datestring_Rec = "";
        /// <summary>
        /// True once the static block has been written (recording) or loaded (playback); both
        /// happen only once per run.
        /// </summary>
        private bool isWrittenStatic = false;
        /// <summary>
        /// Previous ABS, brake bias, stability and TC values, so change events fire only on a real
        /// change; null after reset, which makes the next physics frame re-seed them without firing
        /// events.
        /// </summary>
        ACC.LastValues lastValues = null;
        /// <summary>
        /// Session time left, first taken from the graphics block on reset and later from the UDP
        /// session end time.
        /// </summary>
        private CustomTimes timeLeftNew;
        /// <summary>
        /// Set at the end of a fully processed graphics frame; the loop then publishes the update,
        /// marks the connection live and clears it.
        /// </summary>
        private bool refreshLCD = false;

        /// <summary>
        /// Car model type id to CarModel, loaded from CarModels.json; used for class, display name,
        /// brake-bias correction and fallback top gear.
        /// </summary>
        private Dictionary<int, CarModel> modelType_Dict = null;
        /// <summary>
        /// Reverse lookup from a car's safe name to its model type id; when two models share a safe
        /// name the first one read wins.
        /// </summary>
        private Dictionary<string, int> safeName_modelType_dict = null;
        /// <summary>
        /// Learned top gear per safe car name from the ini file, also kept up to date in memory by
        /// Save_MaxGear.
        /// </summary>
        private Dictionary<string, int> MaxGears = null;
        private string Current_Safe_CarName = "";
        /// <summary>
        /// Added to the brake bias percentage before it is published, taken from the current car's
        /// model entry or 0 when the car is unknown.
        /// </summary>
        private double Current_BBias_Correction = 0;
        /// <summary>
        /// Track name with its layout appended; it keys the sector-start file and a change raises
        /// reset.
        /// </summary>
        private string TrackName = "";
        /// <summary>
        /// Numeric session type of the last graphics frame; -1 before the first frame so the first
        /// frame always raises reset, and the value 2 is the race type.
        /// </summary>
        public int SessionID = -1;
        public string Session = "";
        /// <summary>
        /// Top gear published to GlobalSimData, starting at 4 until a car is matched or a higher
        /// gear is seen.
        /// </summary>
        private int maxGear = 4;
        public bool Finished = false;
        public bool leaderFinished = false;
        /// <summary>
        /// Sector count from the static block, forced to at least 1.
        /// </summary>
        private int sectorcount = 1;
        /// <summary>
        /// Lap fraction at which each sector starts; index 0 is always 0 and -1 marks a start not
        /// learned yet.
        /// </summary>
        private float[] sectorStartPercent = null;

        /// <summary>
        /// UDP connection settings; while null, CreateFreshClient builds no client and the entry
        /// list never becomes valid.
        /// </summary>
        private DataOutputConfig.ConfigACC configACC = null;
        public ksBroadcastingNetwork.SessionPhase lastSessionPhase;
        /// <summary>
        /// True until a full graphics frame has been processed, and set again in replay or pause
        /// status, which lets the loop switch the connection state to Paused.
        /// </summary>
        public bool isPaused = true;
        /// <summary>
        /// Update interval in milliseconds requested from the UDP server when a client is created.
        /// </summary>
        private const int updateIntervalMS = 16;
        /// <summary>
        /// The UDP client in use; replaced clients are parked in oldClientList rather than closed
        /// at once.
        /// </summary>
        private ACCUdpRemoteClient currClient = null;
        /// <summary>
        /// Last batch of datagrams pulled from the client; in playback the same batch is passed to
        /// the message handler again each frame.
        /// </summary>
        private List<byte[]> udpData = null;

        /// <summary>
        /// Time of the last published update; if it falls further behind than
        /// GlobalData.pauseTimeOut, the connection is shown as Paused.
        /// </summary>
        private DateTime lastReceivedDate;
        #endregion
        #region variables UDP
        /// <summary>
        /// UDP broadcast events of the last processed frame.
        /// </summary>
        private List<BroadcastingEvent> eventlist = new List<BroadcastingEvent>();
        private TrackData TrackData;
        /// <summary>
        /// Latest realtime update; the previous one is kept briefly in ProcessGrafic to detect
        /// session, event, time and phase jumps.
        /// </summary>
        private ksBroadcastingNetwork.Structs.RealtimeUpdate RealtimeUpdate;
        /// <summary>
        /// Ids GlobalSimData already knew at the start of this frame's car loop.
        /// </summary>
        private ICollection<int> driverIDs;
        /// <summary>
        /// Player position for the proximity check; null when the player car is not in the entry
        /// list this frame.
        /// </summary>
        private CarCoordinates playerMapPosition = null;
        /// <summary>
        /// Clients replaced by CreateFreshClient, closed in bulk by CloseOldClients or at shutdown.
        /// </summary>
        private List<ACCUdpRemoteClient> oldClientList = new List<ACCUdpRemoteClient>();
        #endregion
        /// <summary>
        /// Runs the whole session: loads config and car data, then loops until SimRunning is false,
        /// and finally closes clients and maps and sets the connection to Off.
        /// </summary>
        public ACC(List<string> ProcessNames)
        {
            // Config is read before anything else because CreateFreshClient depends on it for port
            // and passwords.
            this.configACC = DataOutputConfig.GetAccConfig();
            Load_BB_CarModels();
            // Fixes the recording file name prefix for this run.
            this.datestring_Rec = DateTime.Now.ToString("yyyy-MM-dd_[HH-mm-ss]");
            this.RecordTicks = Environment.TickCount;
            this.reset = true;
            this.refreshLCD = false;
            this.TrackName = "";
            this.isPaused = true;

            // These flags live outside the loop; in live mode they are reassigned from each
            // CastData, while in playback they stay true once the first full frame has been
            // loaded.
            bool UpDatePhsX = false;
            bool UpDateFX = false;
            bool UpDateStatic = false;
            lastReceivedDate = DateTime.Now;

            // Shown as Initializing until the first fully processed graphics frame switches it to
            // Connected.
            GlobalData.SetConnectionState(ConnectionState.Initializing);
            DateTime prevTimeStamp = DateTime.Now;
            // Each iteration sleeps for whatever is left of 10 ms; for example, if the previous
            // iteration started 3 ms ago the loop sleeps 7 ms.
            float loopTime = 10;
            while (SimConnect.SimRunning(ProcessNames, simID))
            {
                try
                {
                    // Despite its name this is the time elapsed since the previous iteration
                    // started.
                    double remaining = (DateTime.Now - prevTimeStamp).TotalMilliseconds;
                    if (remaining < loopTime)
                    {
                        Thread.Sleep((int)(loopTime - remaining));
                    }
                    prevTimeStamp = DateTime.Now;
                    if (!this.Playback)
                    {
                        // Open fails quietly while the simulator has not created the blocks, so
                        // each missing map is simply tried again on the next iteration.
                        if (!this.Grafic.isOpen)
                        {
                            this.Grafic.Open();
                        }
                        if (!this.Physic.isOpen)
                        {
                            this.Physic.Open();
                        }
                        if (!this.Passive.isOpen)
                        {
                            this.Passive.Open();
                        }
                    }
                    else
                    {
                        // Waits in 1 ms steps until the pacing deadline set by the last played
                        // frame has passed.
                        if (this.RecordTicks >= Environment.TickCount)
                        {
                            System.Threading.Thread.Sleep(1);
                            continue;
                        }
                        //Playback
                        if (this.PhysX_GFX_Read())
                        {
                            // A loaded playback frame stands in for all three live reads at once.
                            UpDatePhsX = true;
                            UpDateFX = true;
                            UpDateStatic = true;
                        }
                    }
                    // Nothing is processed until all three blocks are available, since the
                    // processing steps read from all of them.
                    if (this.Grafic.isOpen && this.Passive.isOpen && this.Physic.isOpen)
                    {
                        if (!this.Playback)
                        {
                            // False when the read fails or the status is outside the range the
                            // cast accepts, and then no processing happens this iteration.
                            UpDateFX = this.Grafic.CastData();
                        }

                        // Recording skips the refresh and pause handling below as well, so nothing
                        // is published while recording.
                        if (this.Recording)
                        {
                            this.PhysX_GFX_2_File();
                            continue;
                        }
                        else if (UpDateFX)
                        {
                            // Static and physics blocks are only read while the graphics status is
                            // live, so replay and pause cost only the graphics read.
                            if (this.Grafic.Header.ACC_STATUS == ACC.ACC_STATUS.ACC_LIVE)
                            {
                                if (!this.Playback)
                                {
                                    // The static block is cast every live tick, so a change of car
                                    // or track is noticed by ProcessPassiv without delay.
                                    UpDateStatic = this.Passive.CastData();
                                    UpDatePhsX = this.Physic.CastData();
                                }
                                // The order matters: ProcessPassiv may set reset and the sector
                                // count, ProcessPhysic may reload the top gear on reset, and
                                // ProcessGrafic finally acts on reset and clears it.
                                if (UpDateStatic && UpDatePhsX && UpDateFX)
                                {
                                    ProcessPassiv();
                                    ProcessPhysic();
                                    ProcessGrafic();
                                }

                            }
                            else if (this.Grafic.Header.ACC_STATUS == ACC.ACC_STATUS.ACC_REPLAY)
                            {
                                // Drains queued datagrams during replay so they do not pile up,
                                // and marks the session paused.
                                this.currClient?.GetUdpData();
                                this.isPaused = true;
                            }
                            else if (this.Grafic.Header.ACC_STATUS == ACC.ACC_STATUS.ACC_PAUSE)
                            {
                                this.isPaused = true;
                            }
                        }
                    }


                    // A processed frame publishes at once and refreshes the timeout clock.
                    if (this.refreshLCD)
                    {
                        if (GlobalData.ConnectionInfo != ConnectionState.Connected)
                        {
                            GlobalData.SetConnectionState(ConnectionState.Connected);
                        }
                        lastReceivedDate = DateTime.Now;
                        GlobalSimData.OnSimDataUpdated();
                        this.refreshLCD = false;
                    }
                    else if (GlobalData.ConnectionInfo != ConnectionState.Paused)
                    {
                        // Without a new frame the connection becomes Paused after the timeout or
                        // as soon as isPaused is set; the check is skipped once it is already
                        // Paused.
                        if (DateTime.Now - lastReceivedDate > GlobalData.pauseTimeOut || this.isPaused)
                        {
                            GlobalData.SetConnectionState(ConnectionState.Paused);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception in one iteration is logged and the loop carries on with the
                    // next one.
                    GlobalSimData.AddException(ex);
                }
            }

            //program shut down
            this.CloseAllClients();
            // Maps are only closed in live mode, because playback never opened them.
            if (!this.Playback)
            {
                if (this.Grafic.isOpen)
                {
                    this.Grafic.Close();
                }
                if (this.Physic.isOpen)
                {
                    this.Physic.Close();
                }
                if (this.Passive.isOpen)
                {
                    this.Passive.Close();
                }
            }
            else
            {
                // Rewinds playback so a later run would start from the first record.
                this.OffsetPlayback = 0;
            }
            GlobalData.SetConnectionState(ConnectionState.Off);
        }
        /// <summary>
        /// Turns one new graphics packet plus the latest UDP data into session, flag, lap, sector,
        /// driver and position updates; on reset it rebuilds the session instead and returns.
        /// </summary>
        private void ProcessGrafic()
        {
            // The same packet id means the simulator has not written a new frame since the last
            // one processed.
            if (this.Old_Pack_Grafic == this.Grafic.Header.packetId)
            {
                return;
            }
            // Packet ids below 1 mean the block holds no valid data yet.
            if (this.Grafic.Header.packetId < 1)
            {
                return;
            }
            // A packet id lower than the last processed one means the simulator restarted its
            // counter.
            if (this.Old_Pack_Grafic > this.Grafic.Header.packetId)
            {
                this.reset = true;
            }
            // Fewer completed laps than before means the session was restarted.
            if (this.oldLaps > this.Grafic.Data.completedLaps)
            {
                this.reset = true;
            }
            if (this.old_session_idx != this.Grafic.Data.sessionIndex)
            {
                this.reset = true;
            }
            if (this.SessionID != (int)this.Grafic.Header.ACC_SESSION_TYPE)
            {
                this.reset = true;
            }
            // Stored before the session name mapping, so later checks for the value 2 see the
            // current type.
            this.SessionID = (int)this.Grafic.Header.ACC_SESSION_TYPE;
            // Maps each session type to the display name handed to GlobalSimData, with anything
            // unlisted shown as Unknown.
            if (Grafic.Header.ACC_SESSION_TYPE == (int)ACC_SESSION_TYPE.ACC_PRACTICE)
            {
                this.Session = "Practice";
            }
            else if (this.Grafic.Header.ACC_SESSION_TYPE == ACC_SESSION_TYPE.ACC_QUALIFY)
            {
                this.Session = "Qualy";
            }
            else if (this.Grafic.Header.ACC_SESSION_TYPE == ACC_SESSION_TYPE.ACC_RACE)
            {
                this.Session = "Race";
            }
            else if (this.Grafic.Header.ACC_SESSION_TYPE == ACC_SESSION_TYPE.ACC_HOTLAP)
            {
                this.Session = "Hotlap";
            }
            else if (this.Grafic.Header.ACC_SESSION_TYPE == ACC_SESSION_TYPE.ACC_TIME_ATTACK)
            {
                this.Session = "TimeAttack";
            }
            else if (this.Grafic.Header.ACC_SESSION_TYPE == ACC_SESSION_TYPE.ACC_DRIFT)
            {
                this.Session = "Drift";
            }
            else if (this.Grafic.Header.ACC_SESSION_TYPE == ACC_SESSION_TYPE.ACC_DRAG)
            {
                this.Session = "Drag";
            }
            else if (this.Grafic.Header.ACC_SESSION_TYPE == ACC_SESSION_TYPE.ACC_HOTSTINT)
            {
                this.Session = "HotStint";
            }
            else if (this.Grafic.Header.ACC_SESSION_TYPE == ACC_SESSION_TYPE.ACC_HOTSTINTSUPERPOLE)
            {
                this.Session = "HotStintSuperPole";
            }
            else
            {
                this.Session = "Unknown";
            }
            // Full session rebuild: clears lap tracking and UDP state, re-clears GlobalSimData
            // with the sector layout and units, sets race length and returns, so normal processing
            // only starts with the next new packet.
            if (this.reset)
            {
                this.waitingDriversDict.Clear();
                this.namesToCheck.Clear();
                this.startedLapDict.Clear();
                // An existing client is cleared in place, while without one a fresh client is
                // built and the handler cleared first.
                if (this.currClient != null)
                {
                    this.messageProcessingHandler.Clear();
                    this.currClient.Clear(true);
                }
                else
                {
                    this.CreateFreshClient(true);
                }
                // Sets the car width and length used by the left/right proximity check.
                CoordinateSystem.SetCarDimensions(2.0f, 4.4f);


                // Forgets the last sector so no sector start is learned from a frame before the
                // reset.
                this.oldSector = -2;
                this.StartingState = ACC.RaceState.None;
                this.sectorcount = this.Passive.Data.sectorCount;
                if (this.sectorcount <= 0)
                {
                    this.sectorcount = 1;
                }
                // The learned sector starts are turned into per-mille values; for example starts
                // of 0, 0.33 and unknown become 0, 330 and -1.
                this.sectorStartPercent = this.LoadSectorStart(this.sectorcount);
                if (sectorStartPercent.Length == this.sectorcount)
                {
                    int[] sectorR = new int[this.sectorStartPercent.Length];
                    sectorR[0] = 0;
                    for (int i = 1; i < this.sectorStartPercent.Length; i++)
                    {
                        if (this.sectorStartPercent[i] > 0f)
                        {
                            sectorR[i] = Convert.ToInt32(1000f * this.sectorStartPercent[i]);
                        }
                        else
                        {
                            sectorR[i] = -1;
                        }
                    }
                    GlobalSimData.Clear(this.sectorcount, true, sectorR);
                }
                else
                {
                    GlobalSimData.Clear(this.sectorcount, true);
                }
                // Fuel is given in liters with a factor of 0.75, pressures in PSI and temperatures
                // in Celsius.
                GlobalSimData.SetOriginalFuelUnit(Unit_Fuel.Liters, 0.75);
                GlobalSimData.ChangePressureUnit(Unit_Pressure.PSI);
                GlobalSimData.ChangeTemperatureUnit(Unit_Temperature.Celsius);
                GlobalSimData.SetMaxGear(this.maxGear);
                this.refreshLCD = false;
                // Announces the car, track and session for this simulator, with an empty fourth
                // text argument and false as the last one.
                GlobalSimData.CarTrackSessionChange(this.simID.ToString(), this.Current_Safe_CarName, TrackName, this.Session, "", false);
                GlobalSimData.SetSessionName(this.Session);
                GlobalSimData.SetTrackName(this.TrackName);
                // With laps unlimited and time limited, only the time-left branch below sets the
                // race length.
                this.Unlimited_Laps = true;
                this.Unlimited_Time = false;
                // An infinite time left cannot be turned into an int, so an empty time value is
                // used instead.
                if (!double.IsInfinity(this.Grafic.Data.sessionTimeLeft))
                {
                    this.timeLeftNew = new CustomTimes((int)this.Grafic.Data.sessionTimeLeft, invalidated: false, 1);
                }
                else
                {
                    this.timeLeftNew = default(CustomTimes);
                }
                if (!this.Unlimited_Time)
                {
                    GlobalSimData.SetRaceLength(new RaceLength(this.timeLeftNew));
                }
                if (!this.Unlimited_Laps)
                {
                    GlobalSimData.SetRaceLength(new RaceLength(this.Grafic.Data.numberOfLaps));
                }
                this.oldLaps = 0;
                this.Finished = false;
                this.leaderFinished = false;
                // Set to -1 so that the next packet with any positive id is taken as new.
                this.Old_Pack_Grafic = -1;
                this.Old_Pack_physic = -1;
                this.lastValues = null;
                this.reset = false;
                // Remembered here so the session index check does not raise reset again on the
                // next frame.
                old_session_idx = this.Grafic.Data.sessionIndex;
                return;
            }
            // Indicator LEDs follow the graphics block's left and right direction lights directly.
            GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.Left_Indicator, Convert.ToBoolean(this.Grafic.Data.directionLightsLeft));
            GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.Right_Indicator, Convert.ToBoolean(this.Grafic.Data.directionLightsRight));
            // lightsStage 2 or more turns on both beams, 1 only low beam, 0 neither.
            if (this.Grafic.Data.lightsStage > 1)
            {
                GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.LowBeam, true);
                GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.HighBeam, true);
            }
            else if (this.Grafic.Data.lightsStage > 0)
            {
                GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.LowBeam, true);
                GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.HighBeam, false);
            }
            else
            {
                GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.LowBeam, false);
                GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.HighBeam, false);
            }
            // Each flag is written true or false on every frame so that a flag the game has
            // cleared also clears here.
            if (this.Grafic.Data.flag == ACC_FLAG_TYPE.AC_BLACK_FLAG)
            {
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlackFlag, true);
            }
            else
            {
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlackFlag, false);
            }
            if (this.Grafic.Data.flag == ACC_FLAG_TYPE.AC_BLUE_FLAG)
            {
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlueFlag, true);
            }
            else
            {
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlueFlag, false);
            }
            if (this.Grafic.Data.flag == ACC_FLAG_TYPE.AC_CHECKERED_FLAG)
            {
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.ChequeredFlag, true);
            }
            else
            {
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.ChequeredFlag, false);
            }
            if (this.Grafic.Data.flag == ACC_FLAG_TYPE.AC_WHITE_FLAG)
            {
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.WhiteFlag, true);
            }
            else
            {
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.WhiteFlag, false);
            }
            // Yellow is raised by the player's own flag, a global yellow, or a sector yellow for
            // the sector the player is in, with currentSectorIndex counting from 0.
            if (this.Grafic.Data.flag == ACC_FLAG_TYPE.AC_YELLOW_FLAG
                || this.Grafic.Data.GlobalYellow > 0
                || (this.Grafic.Data.GlobalYellow_s1 > 0 && this.Grafic.Data.currentSectorIndex == 0)
                || (this.Grafic.Data.GlobalYellow_s2 > 0 && this.Grafic.Data.currentSectorIndex == 1)
                || (this.Grafic.Data.GlobalYellow_s3 > 0 && this.Grafic.Data.currentSectorIndex == 2))
            {
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.YellowFlag, true);
            }
            else
            {
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.YellowFlag, false);
            }
            // Red comes only from the global red value, not from the player's flag field.
            if (this.Grafic.Data.GlobalRed > 0)
            {
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.RedFlag, true);
            }
            else
            {
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.RedFlag, false);
            }
            if (this.Grafic.Data.flag == ACC_FLAG_TYPE.ACC_GREEN_FLAG)
            {
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.GreenFlag, true);
            }
            else
            {
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.GreenFlag, false);
            }

            // Learns a sector start on the frame the player moves into the next sector: oldSector
            // is one-based, so it equals the new zero-based index right after a crossing; for
            // example index 0 then 1 gives 1 == 1, and CheckSector records the position for sector
            // 2.
            if (this.Grafic.Data.currentSectorIndex > 0)
            {
                if (this.oldSector == this.Grafic.Data.currentSectorIndex)
                {
                    int num = this.Grafic.Data.currentSectorIndex + 1;
                    this.CheckSector(this.Grafic.Data.normalizedCarPosition, num);
                }
            }
            // Stored one-based, which the comparison above depends on.
            this.oldSector = this.Grafic.Data.currentSectorIndex + 1;

            // UDP and graphics use the same car id, so this links the player to its entry in the
            // entry list.
            int playerCarID = this.Grafic.Data.playerCarID;
            // Until the UDP entry list is valid for the player car the frame is dropped; the
            // packet id is not stored, so later packets keep trying.
            if (!CheckEntryListValid(playerCarID))
            {
                return;
            }

            // A count that differs from the graphics active car count means cars joined or left,
            // so a new entry list is requested while this one is still used.
            this.entrylist = this.messageProcessingHandler.GetEntryList();
            if (this.entrylist.Count != this.Grafic.Data.activeCars)
            {
                this.currClient.MessageHandler.RequestEntryList();
            }

            //remove old clients
            this.CloseOldClients();

            // The previous update is kept only to compare it with the new one below.
            ksBroadcastingNetwork.Structs.RealtimeUpdate lastRealtimeUpdate = this.RealtimeUpdate;
            this.RealtimeUpdate = this.messageProcessingHandler.GetRealtimeUpdate();
            // During a replay the update describes the replay, so nothing in it is used.
            if (this.RealtimeUpdate.IsReplayPlaying)
            {
                //no data from game, exit
                return;
            }
            // A new session index returns at once with reset set, so nothing from the new session
            // is mixed into the old one.
            if (lastRealtimeUpdate.SessionIndex != this.RealtimeUpdate.SessionIndex)
            {
                this.reset = true;
                return;
            }
            // A new event index also forces a rebuild, but this frame is still processed first.
            if (lastRealtimeUpdate.EventIndex != this.RealtimeUpdate.EventIndex)
            {
                this.reset = true;
            }
            // A session time that runs backwards means a restart; the check needs the previous
            // time to be positive so the empty first update does not count.
            if (lastRealtimeUpdate.SessionTime.TotalSeconds > 0d && lastRealtimeUpdate.SessionTime > this.RealtimeUpdate.SessionTime)
            {
                this.reset = true;
            }
            // A phase stepping back (for example from a later phase to Session) means a restart
            // and returns at once; a phase stepping forward is simply stored.
            if (this.Phase != this.RealtimeUpdate.Phase)
            {
                if ((int)this.Phase > (int)this.RealtimeUpdate.Phase)
                {
                    this.Phase = this.RealtimeUpdate.Phase;
                    this.reset = true;
                    return;
                }
                this.Phase = this.RealtimeUpdate.Phase;
            }
            this.TrackData = this.messageProcessingHandler.GetTrackData();

            this.eventlist = this.messageProcessingHandler.GetEventList();



            // Fires RaceStart once per race session when the player's lap timer is running within
            // the first 20% of the lap.
            if (this.SessionID == 2 && this.StartingState < ACC.RaceState.Started && this.Grafic.Data.iCurrentTime > 0 && this.Grafic.Data.normalizedCarPosition < 0.2)
            {
                GlobalSimData.RaceStart();
                this.StartingState = RaceState.Started;
            }

            // A positive session end time replaces the time left taken from the graphics block on
            // reset.
            if (this.RealtimeUpdate.SessionEndTime > TimeSpan.Zero)
            {
                this.timeLeftNew = new CustomTimes(this.RealtimeUpdate.SessionEndTime.TotalSeconds, invalidated: false, 0);
            }
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Timestamp, new CustomTimes(this.RealtimeUpdate.SessionTime.TotalSeconds, invalidated: false, 0));
            if (!this.Unlimited_Time)
            {
                GlobalSimData.UpdateTimeLeft(this.timeLeftNew);
            }
            // Taken before the car loop so it can later be compared with the ids seen this frame.
            this.driverIDs = GlobalSimData.GetDriverIDs();
            this.playerMapPosition = null;
            this.mapDatasOpponents.Clear();
            this.currentDriverIDs.Clear();
            // Each car is registered if new, has its name retried, its map position stored, and
            // its lap and current lap time handled, unless it is already marked finished.
            foreach (CarInfo carinfoNew in this.entrylist)
            {
                // Cars without update or drivers are skipped before they reach currentDriverIDs,
                // so a car GlobalSimData already knows is removed below if it comes back this way.
                if (carinfoNew.carUpdate == null || carinfoNew.Drivers == null || carinfoNew.Drivers.Count < 1)
                {
                    continue;
                }

                int carID = carinfoNew.CarId;
                // New car: builds its name and class, registers it, seeds its best and last laps
                // from UDP and marks the sector it is in.
                if (!this.driverIDs.Contains(carID))
                {
                    // Names are shortened to an initial and last name; if both are empty the car
                    // id stands in as the name and the car is retried on later frames.
                    string text = this.GetName(carinfoNew.Drivers[carinfoNew.CurrentDriverIndex].FirstName);
                    string text2 = this.GetCombinedName(text, this.GetName(carinfoNew.Drivers[carinfoNew.CurrentDriverIndex].LastName));
                    if (text2 == null)
                    {
                        namesToCheck.Add(carID);
                        text2 = carID.ToString();
                    }
                    string carCategory;
                    string carName;
                    // The secondary class is preferred when the model has one; an unknown model
                    // type gets Unknown for both class and car name.
                    if (modelType_Dict.ContainsKey(carinfoNew.CarModelType))
                    {
                        if (modelType_Dict[carinfoNew.CarModelType].secondaryClass != null)
                        {
                            carCategory = modelType_Dict[carinfoNew.CarModelType].secondaryClass;
                        }
                        else
                        {
                            carCategory = modelType_Dict[carinfoNew.CarModelType].primaryClass;
                        }
                        carName = modelType_Dict[carinfoNew.CarModelType].displayName;
                    }
                    else
                    {
                        carCategory = "Unknown";
                        carName = "Unknown";
                    }
                    // Registered with lap distance in per-mille out of 1000, matching the
                    // per-mille sector starts given to Clear.
                    GlobalSimData.AddDriver(carID, carinfoNew.carUpdate.Laps, 1000, PersonalBestData.Unit.perMille, 1, carCategory);
                    GlobalSimData.AddorUpdate_Drivers_InfoDict(carID, KeyShort.Name, text2);
                    GlobalSimData.AddorUpdate_Drivers_InfoDict(carID, KeyShort.CarClass, carCategory);
                    GlobalSimData.AddorUpdate_Drivers_InfoDict(carID, KeyShort.Car, carName);
                    // Outside races, or when a race car already has laps, the lap start is
                    // unknown, so its current lap time shows 0 until the next crossing sets a real
                    // start.
                    if (this.Grafic.Header.ACC_SESSION_TYPE != ACC.ACC_SESSION_TYPE.ACC_RACE || carinfoNew.carUpdate.Laps > 0)
                    {
                        this.startedLapDict[carID] = -1;
                    }
                    if (carID == playerCarID)
                    {
                        GlobalSimData.SetPlayerID(playerCarID);
                    }
                    // A car that joins with laps done gets its best lap (slot 0) and last lap
                    // (slot 1) seeded from the UDP data.
                    if (carinfoNew.carUpdate.Laps > 0)
                    {
                        Lap[] laps = new Lap[2];
                        for (int i = 0; i < 2; i++)
                        {
                            LapInfo lapinfo;
                            if (i == 0)
                            {
                                lapinfo = carinfoNew.carUpdate.BestSessionLap;
                            }
                            else
                            {
                                lapinfo = carinfoNew.carUpdate.LastLap;
                            }

                            // Only laps with a positive time are used; sector splits beyond the
                            // sector count are ignored and missing ones stay default.
                            if (lapinfo is LapInfo lap && lap.LaptimeMS.HasValue && lap.LaptimeMS > 0)
                            {
                                CustomTimes[] sectors = new CustomTimes[this.sectorcount];
                                if (lap.Splits != null)
                                {
                                    for (int s = 0; s < sectors.Length; s++)
                                    {
                                        if (s >= lap.Splits.Count)
                                            break;
                                        sectors[s] = new CustomTimes(lap.Splits[s].GetValueOrDefault(), lap.IsInvalid, 3);
                                    }
                                }

                                laps[i] = new Lap(new CustomTimes(lap.LaptimeMS.GetValueOrDefault(), lap.IsInvalid, 3), sectors);
                            }
                        }
                        // Picks lap numbers for the two seeded laps; for example with 5 laps done
                        // and different times the best goes to lap 4 and the last to lap 5, and
                        // with equal times only lap 5 gets the best lap.
                        int index1 = -1;
                        int index2 = -1;
                        if (laps[0] != null && laps[1] != null)
                        {
                            if (laps[0].time.totalTimeInMS == laps[1].time.totalTimeInMS)
                            {
                                index1 = carinfoNew.carUpdate.Laps;//should be atleast 1
                                index2 = -1;
                            }
                            else if (carinfoNew.carUpdate.Laps > 1)
                            {
                                index1 = carinfoNew.carUpdate.Laps - 1;
                                index2 = carinfoNew.carUpdate.Laps;
                            }
                            else
                            {
                                index1 = carinfoNew.carUpdate.Laps;
                            }
                        }
                        else if (laps[0] != null)
                        {
                            index1 = carinfoNew.carUpdate.Laps;
                        }
                        else if (laps[1] != null)
                        {
                            index2 = carinfoNew.carUpdate.Laps;
                        }
                        // Index values of 0 or less mean that slot is not placed.
                        if (index1 > 0)
                        {
                            GlobalSimData.ReplaceLap(carID, laps[0], index1);
                        }
                        if (index2 > 0)
                        {
                            GlobalSimData.ReplaceLap(carID, laps[1], index2);
                        }
                    }

                    // Marks the sector before the current one as completed, at least sector 1; for
                    // example a spline of 0.5 with starts 0, 0.33 and 0.66 gives sector 2 and so
                    // completed sector 1.
                    int sector = this.GetSector(carinfoNew.carUpdate.SplinePosition) - 1;
                    if (sector < 1)
                    {
                        sector = 1;
                    }
                    GlobalSimData.SetSectorCompleted(carID, sector);
                }
                else if (this.namesToCheck.Contains(carID))
                {
                    // Retries the name of a car that was registered under its id number, and stops
                    // retrying once a name is found.
                    string text = this.GetName(carinfoNew.Drivers[carinfoNew.CurrentDriverIndex].FirstName);
                    string text2 = this.GetCombinedName(text, this.GetName(carinfoNew.Drivers[carinfoNew.CurrentDriverIndex].LastName));
                    if (text2 != null)
                    {
                        GlobalSimData.AddorUpdate_Drivers_InfoDict(carID, KeyShort.Name, text2);
                        this.namesToCheck.Remove(carID);
                    }
                }

                // Only cars that got this far count as present this frame.
                this.currentDriverIDs.Add(carID);
                if (playerCarID == carID)
                {
                    // Yaw is converted from radians to degrees (the factor is 180/π) and turned by
                    // 180 degrees for the map position.
                    this.playerMapPosition = new CarCoordinates(carinfoNew.carUpdate.WorldPosX, carinfoNew.carUpdate.WorldPosY, 0, (float)(carinfoNew.carUpdate.Yaw * 57.29577951308232) + 180f);
                }
                else
                {
                    CarCoordinates carCoordinates = new CarCoordinates(carinfoNew.carUpdate.WorldPosX, carinfoNew.carUpdate.WorldPosY, 0, (float)(carinfoNew.carUpdate.Yaw * 57.29577951308232) + 180f);
                    this.mapDatasOpponents.Add(carCoordinates);
                }
                PitState pitState;
                // Any car whose location is the pit lane is reported with the FastLane pit state.
                if (carinfoNew.carUpdate.CarLocation == CarLocationEnum.Pitlane)
                {
                    pitState = PitState.FastLane;
                }
                else
                {
                    pitState = PitState.None;
                }

                // Cars already marked finished get no further lap or timing updates.
                if (!GlobalSimData.GetDriversFinishedState(carID))
                {
                    // Disqualification is only known for the player, taken from the graphics
                    // penalty field, and is marked DSQ with true as the last argument outside
                    // races.
                    if (playerCarID == carinfoNew.CarId && (this.Grafic.Data.penalty == ACC_PENALTY_TYPE.ACC_Disqualified_Wrongway_2
                        || this.Grafic.Data.penalty == ACC_PENALTY_TYPE.ACC_Disqualified_Wrongway
                        || this.Grafic.Data.penalty == ACC_PENALTY_TYPE.ACC_Disqualified_PitExit
                        || this.Grafic.Data.penalty == ACC_PENALTY_TYPE.ACC_Disqualified_PitEntry
                        || this.Grafic.Data.penalty == ACC_PENALTY_TYPE.ACC_Disqualified_Trolling
                        || this.Grafic.Data.penalty == ACC_PENALTY_TYPE.ACC_Disqualified_PitSpeeding
                        || this.Grafic.Data.penalty == ACC_PENALTY_TYPE.ACC_Disqualified_PitSpeeding
                        || this.Grafic.Data.penalty == ACC_PENALTY_TYPE.ACC_Disqualified_PitSpeeding))
                    {
                        GlobalSimData.SetDriversFinishedState(playerCarID, "DSQ", this.Grafic.Header.ACC_SESSION_TYPE != ACC.ACC_SESSION_TYPE.ACC_RACE);
                    }
                    else
                    {
                        double driversLapDistanceInPercent = GlobalSimData.GetDriversLapDistanceInPercent(carID);
                        GlobalSimData.GetDriversInSector(carID);

                        // Number of the lap the car is now driving; for example with 3 laps done
                        // it is lap 4.
                        int num2 = carinfoNew.carUpdate.Laps + 1;
                        // If GlobalSimData holds fewer laps than the lap now being driven, the
                        // crossing has not been recorded yet and is handled below.
                        int driversLapCount = GlobalSimData.GetDriversLapCount(carID);
                        int realSector = GetSector(carinfoNew.carUpdate.SplinePosition);

                        if (driversLapCount < num2)
                        {
                            // With a last lap time from UDP the completed lap can be added at
                            // once.
                            if (carinfoNew.carUpdate.LastLap.LaptimeMS != null)
                            {
                                // If the current lap already shows more than 2 s, the crossing
                                // happened earlier, so the lap start is dated back to the waiting
                                // time or else to now; otherwise the start is dropped and the UDP
                                // lap time is used.
                                if (carinfoNew.carUpdate.CurrentLap.LaptimeMS > 2000)
                                {
                                    if (this.waitingDriversDict.ContainsKey(carID))
                                    {
                                        this.startedLapDict[carID] = this.waitingDriversDict[carID];
                                    }
                                    else
                                    {
                                        this.startedLapDict[carID] = (int)this.RealtimeUpdate.SessionTime.TotalMilliseconds;
                                    }
                                }
                                else if (this.startedLapDict.ContainsKey(carID))
                                {
                                    this.startedLapDict.Remove(carID);
                                }
                                int num3;
                                CustomTimes customTimes;
                                // The first completed race lap is timed as the whole session time,
                                // since the car crossed the line well after the session clock
                                // began.
                                if (num2 == 2 && this.Grafic.Header.ACC_SESSION_TYPE == ACC_SESSION_TYPE.ACC_RACE)
                                {
                                    num3 = 2;
                                    customTimes = new CustomTimes((int)this.RealtimeUpdate.SessionTime.TotalMilliseconds, carinfoNew.carUpdate.LastLap.IsInvalid, 3);
                                    bool flag = false;
                                    //transit laps. split1 is split2.
                                    if (carinfoNew.carUpdate.LastLap.Splits != null &&
                                        carinfoNew.carUpdate.LastLap.Splits.Count == this.sectorcount)
                                    {
                                        int num4 = 0;
                                        for (int i = 1; i < this.sectorcount; i++)
                                        {
                                            if (carinfoNew.carUpdate.LastLap.Splits[i].GetValueOrDefault() <= 0)
                                            {
                                                num4 = 0;
                                                break;
                                            }
                                            num4 += carinfoNew.carUpdate.LastLap.Splits[i].Value;
                                        }
                                        if (num4 > 0)
                                        {
                                            bool flag2 = true;
                                            CustomTimes customTimes2 = new CustomTimes(customTimes.totalTimeInMS - num4, flag2, 3);
                                            GlobalSimData.ConfirmCurrentSector(carID, customTimes2, 1, true);
                                            flag = true;
                                        }
                                    }
                                    // Without usable splits, the current first-sector value is
                                    // confirmed again but marked invalid.
                                    if (!flag)
                                    {
                                        CustomTimes t = (CustomTimes)GlobalSimData.GetValue_Drivers_InfoDict(carID, KeyShort.CurS1);
                                        t.inValid = true;
                                        GlobalSimData.ConfirmCurrentSector(carID, t, 1, true);
                                    }
                                }
                                else
                                {
                                    // Any other lap takes its time straight from the UDP last lap.
                                    num3 = 1;
                                    int? laptimeMS = carinfoNew.carUpdate.LastLap.LaptimeMS;
                                    customTimes = new CustomTimes(laptimeMS.Value, carinfoNew.carUpdate.LastLap.IsInvalid, 3);
                                }
                                // Confirms each positive split as a one-based sector, skipping the
                                // first sector on the first race lap; the split of the last sector
                                // is kept and passed to AddLap with the lap.
                                if (carinfoNew.carUpdate.LastLap.Splits != null)
                                {
                                    CustomTimes? customTimes3 = null;
                                    for (int i2 = num3 - 1; i2 < this.sectorcount; i2++)
                                    {
                                        if (i2 >= this.sectorcount)
                                            break;
                                        if (i2 >= carinfoNew.carUpdate.LastLap.Splits.Count) break;
                                        if (carinfoNew.carUpdate.LastLap.Splits[i2] == null) continue;
                                        int? num5 = carinfoNew.carUpdate.LastLap.Splits[i2];
                                        if ((num5.GetValueOrDefault() > 0 & num5 != null))
                                        {
                                            if (i2 == this.sectorcount - 1)
                                            {
                                                customTimes3 = new CustomTimes(num5.Value, carinfoNew.carUpdate.LastLap.IsInvalid, 3);
                                                break;
                                            }
                                            else
                                            {
                                                GlobalSimData.ConfirmCurrentSector(carID, new CustomTimes(num5.Value, invalidated: false, 3), i2 + 1, true);
                                            }
                                        }
                                    }
                                    // With the final sector known the lap and final sector are
                                    // confirmed together, otherwise only the lap time.
                                    if (customTimes3 != null)
                                    {
                                        GlobalSimData.AddLap(carID, customTimes, customTimes3.Value, carinfoNew.carUpdate.Laps, Confirmed.LapAndFinalSectorConfirmed);
                                    }
                                    else
                                    {
                                        GlobalSimData.AddLap(carID, customTimes, carinfoNew.carUpdate.Laps, Confirmed.LapTimeConfirmed, false);
                                    }
                                }
                                else
                                {
                                    GlobalSimData.AddLap(carID, customTimes, carinfoNew.carUpdate.Laps, Confirmed.LapTimeConfirmed, false);
                                }
                                // The crossing is now handled, so the grace window ends.
                                if (this.waitingDriversDict.ContainsKey(carID))
                                {
                                    this.waitingDriversDict.Remove(carID);
                                }
                            }
                            else if (this.waitingDriversDict.ContainsKey(carID))
                            {
                                // Within 500 ms of noticing the crossing the car is skipped
                                // entirely for this frame, giving UDP time to deliver the last
                                // lap.
                                if ((int)this.RealtimeUpdate.SessionTime.TotalMilliseconds - this.waitingDriversDict[carID] <= 500)
                                {
                                    continue;
                                }
                                // After 500 ms without a UDP last lap, the running lap time from
                                // GlobalSimData is used as the lap time instead.
                                CustomTimes lapTime = GlobalSimData.GetDriversLapTime(carID, 0);
                                GlobalSimData.AddLap(carID, lapTime, carinfoNew.carUpdate.Laps, Confirmed.LapTimeConfirmed, false);
                                this.waitingDriversDict.Remove(carID);
                            }
                            else
                            {
                                // First frame of a crossing without lap data: the wait starts now
                                // and the car is skipped.
                                this.waitingDriversDict[carID] = (int)this.RealtimeUpdate.SessionTime.TotalMilliseconds;
                                continue;
                            }

                            // After the Session phase in a race, the car in position 1 that
                            // completes a lap finishes, and from then on every car that completes
                            // a lap finishes too.
                            if (this.Phase > ksBroadcastingNetwork.SessionPhase.Session && this.Grafic.Header.ACC_SESSION_TYPE == ACC_SESSION_TYPE.ACC_RACE)
                            {
                                if (carinfoNew.carUpdate.Position == 1)
                                {
                                    this.leaderFinished = true;
                                    GlobalSimData.SetDriversFinishedState(carID, "Fin", false);
                                    continue;
                                }
                                else if (this.leaderFinished)
                                {
                                    GlobalSimData.SetDriversFinishedState(carID, "Fin", false);
                                    continue;
                                }
                            }

                        }
                        // Read again because AddLap above may have changed the lap distance.
                        GlobalSimData.GetDriversInSector(carID);
                        driversLapDistanceInPercent = GlobalSimData.GetDriversLapDistanceInPercent(carID);

                        // Current lap time is only updated while the spline position is below 1.
                        if (!(carinfoNew.carUpdate.SplinePosition >= 1f))
                        {
                            CustomTimes customTimes4;
                            // On the first race lap the current lap time is the session time,
                            // matching how that lap is timed when it completes.
                            if (num2 == 1 && this.Grafic.Header.ACC_SESSION_TYPE == ACC_SESSION_TYPE.ACC_RACE)
                            {
                                customTimes4 = new CustomTimes((int)this.RealtimeUpdate.SessionTime.TotalMilliseconds, carinfoNew.carUpdate.CurrentLap.IsInvalid, 3);
                            }
                            else if (this.startedLapDict.ContainsKey(carID))
                            {
                                // A start of -1 shows 0; a known start gives now minus start, for
                                // example 125000 - 60000 = 65000 ms.
                                if (this.startedLapDict[carID] < 0)
                                {
                                    customTimes4 = new CustomTimes(0, carinfoNew.carUpdate.CurrentLap.IsInvalid, 3);
                                }
                                else
                                {
                                    customTimes4 = new CustomTimes((int)this.RealtimeUpdate.SessionTime.TotalMilliseconds - this.startedLapDict[carID], carinfoNew.carUpdate.CurrentLap.IsInvalid, 3);
                                }
                            }
                            else if (carinfoNew.carUpdate.CurrentLap.LaptimeMS != null)
                            {
                                // With no stored start, the UDP current lap time is used, or 0 if
                                // UDP has none.
                                customTimes4 = new CustomTimes(carinfoNew.carUpdate.CurrentLap.LaptimeMS.Value, carinfoNew.carUpdate.CurrentLap.IsInvalid, 3);
                            }
                            else
                            {
                                customTimes4 = new CustomTimes(0, carinfoNew.carUpdate.CurrentLap.IsInvalid, 3);
                            }

                            // Holds back current lap updates for 500 ms after a crossing, then
                            // settles the lap start the same way as above and resumes.
                            if (this.waitingDriversDict.ContainsKey(carID))
                            {
                                if ((int)this.RealtimeUpdate.SessionTime.TotalMilliseconds - this.waitingDriversDict[carID] > 500)
                                {
                                    if (carinfoNew.carUpdate.CurrentLap.LaptimeMS > 2000)
                                    {
                                        this.startedLapDict[carID] = this.waitingDriversDict[carID];
                                    }
                                    else if (carinfoNew.carUpdate.CurrentLap.LaptimeMS > 0 && this.startedLapDict.ContainsKey(carID))
                                    {
                                        this.startedLapDict.Remove(carID);
                                    }
                                    this.waitingDriversDict.Remove(carID);
                                    GlobalSimData.UpdateCurrentLapTime(carID, customTimes4, realSector, carinfoNew.carUpdate.SplinePosition, pitState);
                                }
                            }
                            else if (driversLapDistanceInPercent > 0.9 && carinfoNew.carUpdate.SplinePosition < 0.1)
                            {
                                // A jump from above 0.9 to below 0.1 (for example 0.97 to 0.02)
                                // means the line was crossed before the lap count changed, so the
                                // wait starts and this update is held back.
                                this.waitingDriversDict[carID] = (int)this.RealtimeUpdate.SessionTime.TotalMilliseconds;
                            }
                            else
                            {
                                // Normal case: publishes the current lap time, sector, spline
                                // position and pit state.
                                GlobalSimData.UpdateCurrentLapTime(carID, customTimes4, realSector, carinfoNew.carUpdate.SplinePosition, pitState);
                            }
                        }
                    }
                }
            }

            //Check for drivers which left
            foreach (var driverID in this.driverIDs)
            {
                // A known driver missing from this frame has left; its waiting, lap-start and
                // name-retry entries are cleared before it is removed.
                if (!this.currentDriverIDs.Contains(driverID))
                {
                    //driver left the game
                    if (this.waitingDriversDict.ContainsKey(driverID))
                    {
                        this.waitingDriversDict.Remove(driverID);
                    }

                    if (this.startedLapDict.ContainsKey(driverID))
                    {
                        this.startedLapDict.Remove(driverID);
                    }
                    if (this.namesToCheck.Contains(driverID))
                    {
                        this.namesToCheck.Remove(driverID);
                    }
                    GlobalSimData.RemoveDriver(driverID);
                }
            }

            // Runs the left/right proximity check only when the player car was in the entry list
            // this frame.
            if (this.playerMapPosition != null)
            {
                CoordinateSystem.CheckCarLeftAndRight(this.playerMapPosition, this.mapDatasOpponents);
            }
            if (GlobalSimData.GetPlayerID() != playerCarID)
            {
                GlobalSimData.SetPlayerID(playerCarID);
            }

            // Races order cars by race progress, all other sessions by the qualifying-style
            // ordering.
            if (this.Grafic.Header.ACC_SESSION_TYPE == ACC_SESSION_TYPE.ACC_RACE)
            {
                GlobalSimData.UpdatePositionsRaceStyle();
                GlobalSimData.UpdateGapsRaceStyle();
            }
            else
            {
                GlobalSimData.UpdatePositionsQualyStyle();
                GlobalSimData.UpdateGapsQualyStyle();
            }


            // In a race before the start the last UpdateFuel argument is false, and true at any
            // other time.
            if (this.SessionID == 2 && this.StartingState != ACC.RaceState.Started)
            {
                GlobalSimData.UpdateFuel(this.Physic.Data.fuel, this.Passive.Data.maxFuel, this.Grafic.Data.completedLaps, this.Grafic.Data.normalizedCarPosition, false);
            }
            else
            {
                GlobalSimData.UpdateFuel(this.Physic.Data.fuel, this.Passive.Data.maxFuel, this.Grafic.Data.completedLaps, this.Grafic.Data.normalizedCarPosition, true);
            }
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Compound, this.Grafic.Data.Compound_char_x33);
            // Reached only after a full frame, so the packet id, pause state, refresh flag, lap
            // count and session index move on together.
            this.Old_Pack_Grafic = this.Grafic.Header.packetId;
            this.isPaused = false;
            this.refreshLCD = true;
            this.oldLaps = this.Grafic.Data.completedLaps;
            this.old_session_idx = this.Grafic.Data.sessionIndex;
        }
        /// <summary>
        /// Publishes one new physics packet: driver aids with change events, speed, gear, RPM,
        /// pedals, temperatures, pressures, wheel lockups and status LEDs.
        /// </summary>
        private void ProcessPhysic()
        {
            // The same or a zero packet id means there is nothing new to publish.
            if (this.Old_Pack_physic == this.Physic.Data.packetId)
            {
                return;
            }
            if (this.Physic.Data.packetId < 1)
            {
                return;
            }
            // A lower packet id means the counter restarted, so the whole session is rebuilt by
            // ProcessGrafic later in the same tick.
            if (this.Old_Pack_physic > this.Physic.Data.packetId)
            {
                this.reset = true;
            }
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.TC_Cut, new CustomDouble(this.Grafic.Data.TCCut, false, 0));
            // The engine map is published one higher than the raw value, so a raw 0 shows as 1.
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.EngineMode, new CustomInt(this.Grafic.Data.EngineMap + 1, false));
            // With stored values, each aid setting is compared and a change is published together
            // with its change event.
            if (this.lastValues != null)
            {
                if (this.lastValues.ABS != this.Grafic.Data.ABS_Level)
                {
                    this.lastValues.ABS = this.Grafic.Data.ABS_Level;
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.ABS, new CustomDouble(this.lastValues.ABS, false, 0));
                    GlobalSimData.ABSChange();
                }
                // Brake bias is stored as a fraction and published as a percentage plus the car
                // correction; for example 0.58 with a correction of -7 gives 51.
                if (this.lastValues.BBias != this.Physic.Data.BrakeBias)
                {
                    double bBias = this.lastValues.BBias;
                    this.lastValues.BBias = this.Physic.Data.BrakeBias;
                    if (this.lastValues.BBias != 0d)
                    {
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.BBias, new CustomDouble(Convert.ToDouble((this.lastValues.BBias * 100d)) + this.Current_BBias_Correction, false, 1));
                    }
                    // The change event fires only when both old and new values are non-zero, so
                    // the first reading after a car loads does not count as a change.
                    if (bBias != 0d && this.lastValues.BBias != 0d)
                    {
                        GlobalSimData.BrakeBiasChange();
                    }
                }
                if (this.lastValues.StbltyAss != this.Passive.Data.aidStability)
                {
                    this.lastValues.StbltyAss = this.Passive.Data.aidStability;
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.StbltyAss, new CustomDouble(this.lastValues.StbltyAss, false, 2));
                    GlobalSimData.StabilityAssistChange();
                }
                if (this.lastValues.TC != this.Grafic.Data.TC_Level)
                {
                    this.lastValues.TC = this.Grafic.Data.TC_Level;
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.TC, new CustomDouble(this.lastValues.TC, false, 0));
                    GlobalSimData.TCChange();
                }
            }
            else
            {
                // After reset the values are seeded and published without any change events.
                this.lastValues = new ACC.LastValues();
                if (this.Physic.Data.BrakeBias != 0f)
                {
                    this.lastValues.BBias = this.Physic.Data.BrakeBias;
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.BBias, new CustomDouble(Convert.ToDouble((this.Physic.Data.BrakeBias * 100f)) + this.Current_BBias_Correction, false, 1));
                }
                this.lastValues.ABS = this.Grafic.Data.ABS_Level;
                this.lastValues.StbltyAss = this.Passive.Data.aidStability;
                this.lastValues.TC = this.Grafic.Data.TC_Level;
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.ABS, new CustomDouble(this.lastValues.ABS, false, 0));
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.StbltyAss, new CustomDouble(this.lastValues.StbltyAss, false, 2));
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.TC, new CustomDouble(this.lastValues.TC, false, 0));
            }
            GlobalSimData.UpdateSpeedKPH(this.Physic.Data.speedKmh);
            // Reloads the stored top gear for the current car when reset is pending, before
            // ProcessGrafic clears the flag.
            if (this.reset)
            {
                this.maxGear = this.Load_MaxGear();
            }
            // The raw gear is shifted down by one before it is published; for example raw 3
            // becomes 2.
            int num = this.Physic.Data.gear - 1;

            //check and correct max gear
            if (num > this.maxGear)
            {
                // A gear above the known top gear raises it, saves it for this car and republishes
                // it, so the top gear learns itself over time.
                this.maxGear = num;
                this.Save_MaxGear(this.maxGear);
                GlobalSimData.SetMaxGear(this.maxGear);
            }

            GlobalSimData.UpdateGear(num);

            GlobalSimData.UpdateRPM(this.Physic.Data.rpms);
            GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.PitLimiter, Convert.ToBoolean(this.Physic.Data.pitLimiterOn));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Throttle_Bar, this.Physic.Data.gas);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Brake_Bar, this.Physic.Data.brake);
            // The clutch bar is published inverted, as 1 minus the raw value.
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Clutch_Bar, 1f - this.Physic.Data.Clutch);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Steering_D_Bar, this.Physic.Data.steerAngle);
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.AirTemp, this.Physic.Data.airTemp);
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.TrackTemp, this.Physic.Data.roadTemp);
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.WaterTemp, this.Physic.Data.waterTemp);
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.FLTyretemp, this.Physic.Data.tyreCoreTemperature_x4.FrontLeft);
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.FRTyretemp, this.Physic.Data.tyreCoreTemperature_x4.FrontRight);
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.RLTyretemp, this.Physic.Data.tyreCoreTemperature_x4.RearLeft);
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.RRTyretemp, this.Physic.Data.tyreCoreTemperature_x4.RearRight);
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.FLBrakeTemp, this.Physic.Data.brakeTemp_x4.FrontLeft);
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.FRBrakeTemp, this.Physic.Data.brakeTemp_x4.FrontRight);
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.RLBrakeTemp, this.Physic.Data.brakeTemp_x4.RearLeft);
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.RRBrakeTemp, this.Physic.Data.brakeTemp_x4.RearRight);
            GlobalSimData.UpdatePressure(KeyShort.FLTyrePress, Unit_Pressure.PSI, this.Physic.Data.wheelsPressure_x4.FrontLeft);
            GlobalSimData.UpdatePressure(KeyShort.FRTyrePress, Unit_Pressure.PSI, this.Physic.Data.wheelsPressure_x4.FrontRight);
            GlobalSimData.UpdatePressure(KeyShort.RLTyrePress, Unit_Pressure.PSI, this.Physic.Data.wheelsPressure_x4.RearLeft);
            GlobalSimData.UpdatePressure(KeyShort.RRTyrePress, Unit_Pressure.PSI, this.Physic.Data.wheelsPressure_x4.RearRight);
            // Speed is converted from km/h to m/s and compared with the four wheel angular speeds
            // to detect lockups.
            GlobalSimData.WheelLockups(this.Physic.Data.speedKmh / 3.6,
                                        this.Physic.Data.wheelAngularSpeed_x4.FrontLeft, this.Physic.Data.wheelAngularSpeed_x4.FrontRight,
                                        this.Physic.Data.wheelAngularSpeed_x4.RearLeft, this.Physic.Data.wheelAngularSpeed_x4.RearRight);
            // Ignition and engine LEDs are lit when the raw flags are off, ABS and TC LEDs when
            // the raw values are non-zero.
            GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.Ignition_Off, !Convert.ToBoolean(this.Physic.Data.ignitionOn));
            GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.Engine_Off, !Convert.ToBoolean(this.Physic.Data.isEngineRunning));
            GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.ABS_Active, Convert.ToBoolean(this.Physic.Data.abs_inAction_New));
            GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.TC_Active, Convert.ToBoolean(this.Physic.Data.tc_inAction_New));
            this.Old_Pack_physic = this.Physic.Data.packetId;
        }
        /// <summary>
        /// Applies the static block: detects car, track and sector-count changes, raising reset and
        /// reloading the sector layout when needed, and keeps the max RPM in step.
        /// </summary>
        private void ProcessPassiv()
        {
            // A car change updates top gear and brake-bias correction and raises reset.
            this.UpdateIfCarChanged(this.Passive.Data.carModel_char_x33);

            //handle track name
            string track = this.Passive.Data.track_char_x33;
            // The layout name is appended with an underscore unless it is empty or the placeholder
            // text, and any failure keeps the bare track name.
            try
            {
                string track_config = this.Passive.Data.trackConfiguration_x33_NA;
                if (track_config != "" && track_config != "track config")
                {
                    track = track + "_" + track_config;
                }
            }
            catch
            {
            }
            // A different track raises reset, and the new name also keys the sector-start file
            // loaded below.
            if (this.TrackName != track)
            {
                this.TrackName = track;
                this.reset = true;
            }

            //sector count
            this.sectorcount = this.Passive.Data.sectorCount;
            // The sector count never goes below 1, which GetSector and the sector arrays rely on.
            if (this.sectorcount <= 0)
            {
                this.sectorcount = 1;
            }
            // A sector count that differs from what GlobalSimData holds forces a rebuild.
            if (GlobalSimData.GetSectorCount() != this.sectorcount)
            {
                this.reset = true;
            }

            if (this.reset)
            {
                // Reloads the sector starts for the new track and clears GlobalSimData with them,
                // the same conversion to per-mille as in ProcessGrafic.
                this.sectorStartPercent = this.LoadSectorStart(this.sectorcount);
                if (sectorStartPercent.Length == this.sectorcount)
                {
                    int[] sectorR = new int[this.sectorStartPercent.Length];
                    sectorR[0] = 0;
                    for (int i = 1; i < this.sectorStartPercent.Length; i++)
                    {
                        if (this.sectorStartPercent[i] > 0f)
                        {
                            sectorR[i] = Convert.ToInt32(1000f * this.sectorStartPercent[i]);
                        }
                        else
                        {
                            sectorR[i] = -1;
                        }
                    }
                    GlobalSimData.Clear(this.sectorcount, true, sectorR);
                }
                else
                {
                    GlobalSimData.Clear(this.sectorcount, true);
                }
            }

            //max rpm
            if (GlobalSimData.GetMaxRPM() != this.Passive.Data.maxRpm)
            {
                // Max RPM is only written when it differs from the published value.
                GlobalSimData.SetMaxRPM(this.Passive.Data.maxRpm);
            }
        }
        /// <summary>
        /// Builds a new UDP client with the configured port, passwords and update interval; the
        /// previous client is parked in oldClientList instead of being closed here.
        /// </summary>
        private void CreateFreshClient(bool clear = false)
        {
            // Without config nothing happens, and the caller keeps its current client or none.
            if (this.configACC != null)
            {
                if (clear)
                {
                    this.messageProcessingHandler.Clear();
                }
                if (this.currClient != null)
                {
                    this.oldClientList.Add(currClient);
                }
                this.currClient = new ACCUdpRemoteClient("127.0.0.1", configACC.updListenerPort, "Calvelin_RaceHub", configACC.connectionPassword, configACC.commandPassword, updateIntervalMS);
                this.lastClientCreatedAt = DateTime.Now;
                this.lastClientClosedAt = DateTime.Now;
            }
        }

        /// <summary>
        /// Closes parked clients once three or more have built up, keeping only the newest; for
        /// example with three parked it closes indexes 1 and 0 and keeps index 2.
        /// </summary>
        private void CloseOldClients()
        {
            if (oldClientList.Count < 3)
            {
                return;
            }
            for (int i = this.oldClientList.Count - 2; i >= 0; i--)
            {
                ACCUdpRemoteClient client = this.oldClientList[i];
                client.Shutdown();
                client.Dispose();
                this.oldClientList.RemoveAt(i);
            }
        }

        /// <summary>
        /// Shuts down the current and every parked client, waiting 500 ms after each, and empties
        /// the list.
        /// </summary>
        private void CloseAllClients()
        {
            if (this.currClient != null)
            {
                this.currClient.Shutdown();
                this.currClient.Dispose();
                this.currClient = null;
                Thread.Sleep(500);
            }
            foreach (var client in this.oldClientList)
            {
                if (client != null)
                {
                    client.Shutdown();
                    client.Dispose();
                    Thread.Sleep(500);
                }
            }
            this.oldClientList.Clear();
        }

        /// <summary>
        /// Returns true only when the message handler's entry list is valid for the player car,
        /// feeding it new datagrams first and recovering the client when it stays invalid.
        /// </summary>
        private bool CheckEntryListValid(int playerCarID)
        {
            // Playback has no client, so the last stored datagram batch is processed again.
            if (this.Playback)
            {
                if ((DateTime.Now - this.lastEntryListValidTime).TotalSeconds > 2)
                {
                    this.lastEntryListValidTime = DateTime.Now;
                }
                this.messageProcessingHandler.ProcessMessage(this.udpData);
                if (this.messageProcessingHandler.EntryListValid(playerCarID))
                {
                    this.lastEntryListValidTime = DateTime.Now;
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                // With no client one is created and this frame fails, so data only flows from a
                // later frame.
                if (this.currClient == null)
                {
                    this.CreateFreshClient(false);
                    return false;
                }
                else
                {
                    this.udpData = this.currClient.GetUdpData();
                    this.messageProcessingHandler.ProcessMessage(this.udpData);
                    if (this.messageProcessingHandler.EntryListValid(playerCarID))
                    {
                        this.lastEntryListValidTime = DateTime.Now;
                        return true;
                    }
                    else
                    {
                        // If more than one entry-list request has already gone out without
                        // success, the client is replaced; otherwise one more request is sent.
                        if (this.currClient.MessageHandler.countEntrylistRequest > 1)
                        {
                            CreateFreshClient();
                        }
                        else
                        {
                            this.currClient.MessageHandler.RequestEntryList();
                        }
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Trims a name and returns an empty string for null, blank or all question marks; for
        /// example "???" gives "".
        /// </summary>
        private string GetName(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return "";
            }
            string hostname = value.Trim();
            if (hostname.All(c => c == '?'))
            {
                return "";
            }
            return hostname;
        }
        /// <summary>
        /// Joins names as initial plus last name; for example "Ab" and "Cd" give "A. Cd", only a
        /// last name is used alone, only a first name is used alone, and two empty names give null.
        /// </summary>
        private string GetCombinedName(string firstName, string lastName)
        {
            if (lastName.Length > 0)
            {
                if (firstName.Length > 0)
                {
                    return firstName.Substring(0, 1) + ". " + lastName;
                }
                return lastName;
            }
            else
            {
                if (firstName.Length > 0)
                {
                    return firstName;
                }
                return null;
            }
        }



        /// <summary>
        /// Loads car model data and the learned top gears; without the JSON file the model tables
        /// stay empty, so every car falls back to defaults.
        /// </summary>
        private void Load_BB_CarModels()
        {
            //initialize values
            this.Current_Safe_CarName = "";
            // Reset here so the first static read is always seen as a car change.
            this.Current_BBias_Correction = 0;

            string compPath = GlobalSimData.GetCarDataPath() + "ACC\\";
            string BBPath = compPath + "CarModels.json";
            string MGPath = compPath + "MaxGearNew.ini";
            if (File.Exists(BBPath))
            {
                string contents = File.ReadAllText(BBPath);
                modelType_Dict = JsonConvert.DeserializeObject<Dictionary<int, CarModel>>(contents);
            }
            else
            {
                modelType_Dict = new Dictionary<int, CarModel>();
            }

            this.safeName_modelType_dict = new Dictionary<string, int>();
            // Builds the safe-name lookup, keeping the first model type for any repeated safe
            // name.
            foreach (var item in modelType_Dict)
            {
                if (!this.safeName_modelType_dict.ContainsKey(item.Value.safeName))
                {
                    this.safeName_modelType_dict.Add(item.Value.safeName, item.Key);
                }
            }

            MaxGears = IniToDictionary.GetStringIntDictFromIni(MGPath);
        }

        /// <summary>
        /// Switches car settings when the static block names a different car: the top gear comes
        /// from the ini cache, else the model entry, else 4, and the brake-bias correction from the
        /// model entry or 0.
        /// </summary>
        private void UpdateIfCarChanged(string safeName)
        {
            safeName = safeName.Trim();
            // An empty car name means no car is loaded, so the current settings stay.
            if (string.IsNullOrWhiteSpace(safeName))
            {
                //no car loaded or change
                return;
            }
            if (this.Current_Safe_CarName == safeName)
            {
                return;
            }
            bool Max_Gear_found = false;
            if (MaxGears.ContainsKey(safeName))
            {
                this.maxGear = MaxGears[safeName];
                Max_Gear_found = true;
            }
            bool isFound_BBias = false;
            if (safeName_modelType_dict.ContainsKey(safeName))
            {
                int carModelType = this.safeName_modelType_dict[safeName];
                if (modelType_Dict.ContainsKey(carModelType))
                {
                    this.Current_BBias_Correction = this.modelType_Dict[carModelType].brakeBias;
                    if (!Max_Gear_found)
                    {
                        this.maxGear = this.modelType_Dict[carModelType].maxGear;
                    }
                    isFound_BBias = true;
                }
            }
            if (!isFound_BBias)
            {
                this.Current_BBias_Correction = 0;
                if (!Max_Gear_found)
                {
                    this.maxGear = 4;
                }
            }
            this.Current_Safe_CarName = safeName;
            // The new car name is stored before reset is raised, so Load_MaxGear finds the right
            // entry when ProcessPhysic sees the reset.
            this.reset = true;
        }

        /// <summary>
        /// Same lookup order as UpdateIfCarChanged: learned ini value, then model entry, then 4.
        /// </summary>
        private int Load_MaxGear()
        {
            if (MaxGears.ContainsKey(this.Current_Safe_CarName))
            {
                return MaxGears[this.Current_Safe_CarName];
            }
            else if (this.safeName_modelType_dict.ContainsKey(this.Current_Safe_CarName))
            {
                int carModelType = this.safeName_modelType_dict[this.Current_Safe_CarName];
                if (modelType_Dict.ContainsKey(carModelType))
                {
                    return modelType_Dict[carModelType].maxGear;
                }
            }
            return 4;
        }

        /// <summary>
        /// Stores a learned top gear: the in-memory cache is updated first, then the ini file is
        /// read or started fresh and rewritten under the car's key.
        /// </summary>
        private void Save_MaxGear(int mGear)
        {
            FileIniDataParser iniParser = new FileIniDataParser();
            string compPath = GlobalSimData.GetCarDataPath() + "ACC\\";
            string carFile = compPath + "MaxGearNew.ini";
            //note it is in cache! No need to read from file again or update variable
            MaxGears[this.Current_Safe_CarName] = mGear;

            //check modifications
            IniData data;
            // A file that cannot be read is replaced by empty data, so the rewrite below drops its
            // earlier contents.
            if (File.Exists(carFile))
            {
                try
                {
                    data = iniParser.ReadFile(carFile);
                }
                catch
                {
                    data = new IniData();
                }
            }
            else
            {
                try
                {
                    // If the folder cannot be created the method returns, leaving the new gear
                    // only in the cache.
                    Directory.CreateDirectory(compPath);
                }
                catch
                {
                    return;
                }
                data = new IniData();
            }

            // Writing is skipped when the stored value already equals the current top gear; a
            // value that cannot be parsed leaves writing on.
            bool writeFile = true;
            string section = "BrakeBias";
            if (data.Sections.ContainsSection(section))
            {
                if (data.Sections[section].ContainsKey(this.Current_Safe_CarName))
                {
                    //check if same, skip writing
                    try
                    {
                        if (Convert.ToInt32(data.Sections[section][this.Current_Safe_CarName]) == this.maxGear)
                        {
                            writeFile = false;
                        }
                    }
                    catch { }
                }
            }
            else
            {
                data.Sections.AddSection(section);
            }
            data.Sections[section][this.Current_Safe_CarName] = mGear.ToString();

            //save the file
            if (writeFile)
            {
                // Writes the whole data set back, including entries for other cars read above.
                iniParser.WriteFile(carFile, data);
            }
        }

        /// <summary>
        /// Returns sector starts for the current track: defaults of 0 then -1 for each other
        /// sector, overwritten by the saved file when its version byte, name length and name all
        /// match; the result is also stored in the field.
        /// </summary>
        private float[] LoadSectorStart(int sectorCount)
        {
            if (sectorCount < 1)
            {
                sectorCount = 1;
            }
            this.sectorStartPercent = new float[sectorCount];
            this.sectorStartPercent[0] = 0f;
            for (int i = 1; i < this.sectorStartPercent.Length; i++)
            {
                this.sectorStartPercent[i] = -1f;
            }

            // Without a track name, or with no file, the defaults are used, for example 0, -1, -1
            // for three sectors.
            if (string.IsNullOrEmpty(this.TrackName))
            {
                return this.sectorStartPercent;
            }
            string path = GlobalSimData.GetTrackDataPath() + "ACC\\" + this.TrackName + "_SSP.bin";
            if (!File.Exists(path))
            {
                return this.sectorStartPercent;
            }
            using (FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                using (BinaryReader binaryReader = new BinaryReader(fileStream))
                {
                    // Files of 2 bytes or less are too short to hold a header.
                    if (binaryReader.BaseStream.Length <= 2L)
                    {
                        return this.sectorStartPercent;
                    }
                    // The file layout is a version byte of 1, a name-length byte, the
                    // length-prefixed name, an int count and that many floats, the same layout
                    // SaveSectorStart writes.
                    byte b = binaryReader.ReadByte();
                    if (b != 1)
                    {
                        return this.sectorStartPercent;
                    }
                    byte b2 = binaryReader.ReadByte();
                    if (b2 != this.TrackName.Length)
                    {
                        return this.sectorStartPercent;
                    }
                    string track = binaryReader.ReadString();
                    if (track != this.TrackName)
                    {
                        return this.sectorStartPercent;
                    }
                    // Reads no more values than the array holds, and stops short of a float that
                    // would run past the file end.
                    int num = Math.Min(binaryReader.ReadInt32(), this.sectorStartPercent.Length);
                    for (int i = 0; i < num; i++)
                    {
                        if (binaryReader.BaseStream.Position + 4L <= binaryReader.BaseStream.Length)
                        {
                            this.sectorStartPercent[i] = binaryReader.ReadSingle();
                        }
                    }
                }
            }
            // Index 0 is forced back to 0 whatever the file held.
            this.sectorStartPercent[0] = 0f;
            return this.sectorStartPercent;
        }

        /// <summary>
        /// Returns the one-based sector as the highest known start below the position; for example
        /// starts 0, 0.35, -1 and a position of 0.7 give sector 2, and a position of exactly 0
        /// gives sector 1.
        /// </summary>
        private int GetSector(float lpdistPercent)
        {
            for (int i = this.sectorStartPercent.Length - 1; i >= 0; i--)
            {
                if (this.sectorStartPercent[i] >= 0f && lpdistPercent > this.sectorStartPercent[i])
                {
                    return i + 1;
                }
            }
            return 1;
        }
        /// <summary>
        /// Records the smallest position seen for the start of a one-based sector and saves it;
        /// sector 1 and sectors past the array are ignored.
        /// </summary>
        private void CheckSector(float lpdistPercent, int sector)
        {
            int num = sector - 1;
            if (num < 1)
            {
                return;
            }
            if (num >= this.sectorStartPercent.Length)
            {
                return;
            }
            // A position lower than the stored start, or a start not learned yet, replaces the
            // stored value and rewrites the file.
            if (lpdistPercent < this.sectorStartPercent[num] || this.sectorStartPercent[num] < 0f)
            {
                this.sectorStartPercent[num] = lpdistPercent;
                this.SaveSectorStart();
            }
        }
        /// <summary>
        /// Writes the sector starts in the layout LoadSectorStart expects, replacing any existing
        /// file; nothing is written without a track name or with fewer than 2 sectors.
        /// </summary>
        private void SaveSectorStart()
        {
            if (string.IsNullOrEmpty(this.TrackName))
            {
                return;
            }
            if (this.sectorStartPercent.Length < 2)
            {
                return;
            }
            if (this.sectorStartPercent[0] != 0f)
            {
                this.sectorStartPercent[0] = 0f;
            }
            string folderPath = GlobalSimData.GetTrackDataPath() + "ACC\\";
            string path = folderPath + this.TrackName + "_SSP.bin";

            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }

            byte b = 1;
            // The name-length byte only fits names up to 255 characters, and LoadSectorStart
            // rejects files whose byte does not match.
            byte b2 = (byte)this.TrackName.Length;

            using (FileStream fileStream = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                using (BinaryWriter binaryWriter = new BinaryWriter(fileStream))
                {
                    binaryWriter.Write(b);
                    binaryWriter.Write(b2);
                    binaryWriter.Write(this.TrackName);
                    binaryWriter.Write(this.sectorStartPercent.Length);
                    for (int i = 0; i < this.sectorStartPercent.Length; i++)
                    {
                        binaryWriter.Write(this.sectorStartPercent[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Appends raw blocks to two recording files: the static block once per run, and a physics
        /// plus graphics pair whenever the 10 ms pacing deadline has passed.
        /// </summary>
        private void PhysX_GFX_2_File()
        {
            if (!Directory.Exists(RecordFolder))
            {
                Directory.CreateDirectory(RecordFolder);
            }
            if (!this.isWrittenStatic)
            {
                byte[] inputBuffer = this.Passive.ReadFile_2_Buffer(820);
                using (FileStream fileStream = File.Open(RecordFolder + this.datestring_Rec + "_static.bin", FileMode.Append))
                {
                    using (BinaryWriter binaryWriter = new BinaryWriter(fileStream))
                    {
                        // Each block is written as an int length followed by its bytes, so
                        // playback can read it back with ReadInt32 and ReadBytes.
                        binaryWriter.Write(inputBuffer.Length);
                        binaryWriter.Write(inputBuffer);
                    }
                    this.isWrittenStatic = true;
                }
            }
            if (this.RecordTicks < Environment.TickCount)
            {
                byte[] inputBuffer2 = this.Physic.ReadFile_2_Buffer_New(800);
                byte[] inputBuffer3 = this.Grafic.ReadFile_2_Buffer_New(1588);
                using (FileStream fileStream2 = File.Open(RecordFolder + this.datestring_Rec + "_PhysX_GFX.bin", FileMode.Append))
                {
                    using (BinaryWriter binaryWriter2 = new BinaryWriter(fileStream2))
                    {
                        binaryWriter2.Write(inputBuffer2.Length);
                        binaryWriter2.Write(inputBuffer2);
                        binaryWriter2.Write(inputBuffer3.Length);
                        binaryWriter2.Write(inputBuffer3);
                    }
                    // Sets the next recording deadline 10 ms ahead.
                    this.RecordTicks = Environment.TickCount + 10;
                }
            }
        }

        /// <summary>
        /// Loads the static block once and then the next physics and graphics pair from the
        /// recording, returning true only when a pair was loaded after the static block.
        /// </summary>
        private bool PhysX_GFX_Read()
        {
            if (!this.isWrittenStatic)
            {
                byte[] array = null;
                using (FileStream fileStream = File.Open(this.PlaybackStaticFile, FileMode.Open))
                {
                    using (BinaryReader binaryReader = new BinaryReader(fileStream))
                    {
                        int count = binaryReader.ReadInt32();
                        array = binaryReader.ReadBytes(count);
                    }
                }
                if (array != null)
                {
                    // Marking the reader open lets its CastData run on the recorded bytes without
                    // a shared-memory map.
                    this.Passive.isOpen = true;
                    this.Passive.CastData(array);
                    this.isWrittenStatic = true;
                }
            }
            byte[] array2;
            byte[] array3;
            using (FileStream fileStream2 = File.Open(this.PlaybackPhsXGfxFile, FileMode.Open))
            {
                using (BinaryReader binaryReader2 = new BinaryReader(fileStream2))
                {
                    // At the end of the file no frame is loaded and false is returned, so the loop
                    // goes on without processing.
                    if (this.OffsetPlayback >= binaryReader2.BaseStream.Length)
                    {
                        return false;
                    }
                    binaryReader2.BaseStream.Position = this.OffsetPlayback;
                    int count2 = binaryReader2.ReadInt32();
                    array2 = binaryReader2.ReadBytes(count2);
                    int count3 = binaryReader2.ReadInt32();
                    array3 = binaryReader2.ReadBytes(count3);
                    // Stored so the next call continues with the next record.
                    this.OffsetPlayback = binaryReader2.BaseStream.Position;
                }
            }
            if (array2 != null && array3 != null)
            {
                this.Physic.isOpen = true;
                this.Physic.CastData(array2);
                this.Grafic.isOpen = true;
                this.Grafic.CastData(array3);
                // Sets the playback pacing deadline 20 ms ahead.
                this.RecordTicks = Environment.TickCount + 20;
                if (this.isWrittenStatic)
                {
                    return true;
                }
            }
            return false;
        }

        #region Shared Memory
        /// <summary>
        /// Maps the graphics block and decodes it into Header and Data; the header's status and
        /// session type drive the main loop and ProcessGrafic.
        /// </summary>
        private class SMMF_ACC_Grafic
        {
            public bool isOpen;
            public ACC_Graphic_New Data;
            public ACC_Header Header;
            private long smSize;
            private MemoryMappedFile mmf;
            private MemoryMappedViewAccessor accessor;
            private MemoryMappedViewStream ViewStr;
            private byte[] reusableReadBuffer;
            private string smName = "Local\\acpmf_graphics";
            /// <summary>
            /// MinValue before the first Open call; after that every later call waits one second
            /// before trying, which slows retries while the block is missing.
            /// </summary>
            private DateTime timeAtExceptionLog = DateTime.MinValue;

            public bool Open()
            {
                bool isRetry = this.timeAtExceptionLog != DateTime.MinValue;
                if (!isRetry)
                {
                    this.timeAtExceptionLog = DateTime.Now;
                }
                try
                {
                    if (isRetry)
                    {
                        Thread.Sleep(1000);
                    }
                    // OpenExisting fails while the simulator has not created the block, and Open
                    // then returns false.
                    this.mmf = MemoryMappedFile.OpenExisting(this.smName);
                    this.ViewStr = this.mmf.CreateViewStream();
                    this.smSize = this.ViewStr.Capacity;
                    this.accessor = this.mmf.CreateViewAccessor();
                    this.isOpen = true;
                }
                catch
                {
                    return false;
                }
                return true;
            }

            public void Close()
            {
                this.isOpen = false;
                this.ViewStr.Dispose();
                this.accessor.Dispose();
                this.mmf.Dispose();
            }

            /// <summary>
            /// Returns a consistent copy of the block: the packet id is read before and after
            /// copying and the copy is only accepted when its id is even and equals the id read
            /// afterwards; odd or changed ids are retried up to 20 times, 1 ms apart.
            /// </summary>
            public byte[] ReadFile_2_Buffer_New(int byteLength)
            {
                if (!this.isOpen && !this.Open())
                {
                    return null;
                }
                if (this.ViewStr.Length < byteLength || byteLength <= 0 || !this.isOpen)
                {
                    return null;
                }
                // The same array is reused and returned on each call, so its contents are only
                // good until the next read.
                if (this.reusableReadBuffer == null || this.reusableReadBuffer.Length != byteLength)
                {
                    this.reusableReadBuffer = new byte[byteLength];
                }
                int attemptsLeft = 20;
                while (attemptsLeft > 0)
                {
                    // A packet id of 0 or less means the block holds no data, which returns null
                    // without retrying.
                    if (this.accessor.ReadInt32(0L) <= 0)
                    {
                        return null;
                    }
                    this.ViewStr.Position = 0L;
                    int bytesRead = this.ViewStr.Read(this.reusableReadBuffer, 0, byteLength);
                    int packetAfterRead = this.accessor.ReadInt32(0L);
                    if (bytesRead != byteLength)
                    {
                        return null;
                    }
                    int packetInBuffer = BitConverter.ToInt32(this.reusableReadBuffer, 0);
                    if (packetInBuffer <= 0)
                    {
                        return null;
                    }
                    if (packetInBuffer % 2 != 0 || packetInBuffer != packetAfterRead)
                    {
                        Thread.Sleep(1);
                        attemptsLeft--;
                    }
                    else
                    {
                        return this.reusableReadBuffer;
                    }
                }
                return null;
            }

            /// <summary>
            /// Decodes the buffer field by field in fixed order, skipping text fields by byte
            /// count; with no buffer it reads 1588 bytes from the map.
            /// </summary>
            public bool CastData(byte[] Buffer = null)
            {
                if (!this.isOpen)
                {
                    return false;
                }
                if (Buffer == null)
                {
                    Buffer = this.ReadFile_2_Buffer_New(1588);
                }
                if (Buffer == null)
                {
                    return false;
                }
                int offset = 0;
                int ReadInt()
                {
                    int value = BitConverter.ToInt32(Buffer, offset);
                    offset += 4;
                    return value;
                }
                float ReadFloat()
                {
                    float value = BitConverter.ToSingle(Buffer, offset);
                    offset += 4;
                    return value;
                }

                this.Header.packetId = ReadInt();
                this.Header.ACC_STATUS = (ACC.ACC_STATUS)ReadInt();
                this.Header.ACC_SESSION_TYPE = (ACC.ACC_SESSION_TYPE)ReadInt();
                // Header fields are stored even when the status is out of range and false is
                // returned.
                if (this.Header.ACC_STATUS <= ACC.ACC_STATUS.ACC_OFF || this.Header.ACC_STATUS > ACC.ACC_STATUS.ACC_PAUSE)
                {
                    return false;
                }
                //four time strings of 15 wide chars
                offset += 120;
                // Reading resumes after 120 skipped bytes, 4 strings of 15 two-byte characters.
                this.Data.completedLaps = ReadInt();
                this.Data.position = ReadInt();
                this.Data.iCurrentTime = ReadInt();
                this.Data.iLastTime = ReadInt();
                this.Data.iBestTime = ReadInt();
                this.Data.sessionTimeLeft = ReadFloat();
                this.Data.distanceTraveled = ReadFloat();
                this.Data.isInPit = ReadInt();
                this.Data.currentSectorIndex = ReadInt();
                this.Data.lastSectorTime = ReadInt();
                this.Data.numberOfLaps = ReadInt();
                this.Data.Compound_char_x33 = Misc.Unicode_Array_2_String(Buffer, offset, 66);
                // Advances 68 bytes past the compound text, 2 more than its 33 two-byte
                // characters.
                offset += 68;
                this.Data.replayTimeMultiplier_NA = ReadFloat();
                this.Data.normalizedCarPosition = ReadFloat();
                this.Data.activeCars = ReadInt();
                // The arrays are allocated once and refilled on every cast.
                if (this.Data.carCoordinates_x60 == null)
                {
                    this.Data.carCoordinates_x60 = new threeFloats[60];
                }
                // Each of the 60 car slots takes 12 bytes, three floats.
                for (int car = 0; car < 60; car++)
                {
                    this.Data.carCoordinates_x60[car].one = ReadFloat();
                    this.Data.carCoordinates_x60[car].two = ReadFloat();
                    this.Data.carCoordinates_x60[car].three = ReadFloat();
                }
                if (this.Data.CarID_x60 == null)
                {
                    this.Data.CarID_x60 = new int[60];
                }
                for (int car = 0; car < 60; car++)
                {
                    this.Data.CarID_x60[car] = ReadInt();
                }
                this.Data.playerCarID = ReadInt();
                this.Data.penaltyTime = ReadFloat();
                this.Data.flag = (ACC_FLAG_TYPE)ReadInt();
                this.Data.penalty = (ACC_PENALTY_TYPE)ReadInt();
                this.Data.idealLineOn = ReadInt();
                this.Data.isInPitLane = ReadInt();
                this.Data.surfaceGrip = ReadFloat();
                this.Data.MandatoryPitDone = ReadInt();
                this.Data.windSpeed = ReadFloat();
                this.Data.windDirection = ReadFloat();
                this.Data.isSetupMenuVisible = ReadInt();
                this.Data.MainDisplayIndex = ReadInt();
                this.Data.secondaryDisplayIndex = ReadInt();
                this.Data.TC_Level = ReadInt();
                this.Data.TCCut = ReadInt();
                this.Data.EngineMap = ReadInt();
                this.Data.ABS_Level = ReadInt();
                this.Data.AVG_Fuel_consum_perLap = ReadFloat();
                this.Data.rainLights = ReadInt();
                this.Data.flashingLights = ReadInt();
                this.Data.lightsStage = ReadInt();
                this.Data.exhaustTemperature = ReadFloat();
                this.Data.wiperL_V = ReadInt();
                this.Data.driverStintTotalTimeLeft = ReadInt();
                this.Data.driverStintTimeLeft = ReadInt();
                this.Data.rainTires = ReadInt();
                this.Data.sessionIndex = ReadInt();
                this.Data.usedFuel = ReadFloat();
                //delta lap time string
                offset += 32;
                this.Data.iDeltaLapTime = ReadInt();
                //estimated lap time string
                offset += 32;
                this.Data.iEstimatedLapTime = ReadInt();
                this.Data.isDeltaPositive = ReadInt();
                this.Data.iSplit = ReadInt();
                this.Data.isValidLap = ReadInt();
                this.Data.fuelEstimatedLapsLeft = ReadFloat();
                this.Data.TrackStatus_x33 = Misc.Unicode_Array_2_String(Buffer, offset, 33);
                offset += 68;
                this.Data.missingMandatoryPits = ReadInt();
                this.Data.Clock = ReadFloat();
                this.Data.directionLightsLeft = ReadInt();
                this.Data.directionLightsRight = ReadInt();
                this.Data.GlobalYellow = ReadInt();
                this.Data.GlobalYellow_s1 = ReadInt();
                this.Data.GlobalYellow_s2 = ReadInt();
                this.Data.GlobalYellow_s3 = ReadInt();
                this.Data.GlobalWhite = ReadInt();
                this.Data.GlobalGreen = ReadInt();
                this.Data.GlobalChequered = ReadInt();
                this.Data.GlobalRed = ReadInt();
                // The selected tyre set is stored one higher than the raw value.
                this.Data.mfdTyreSet = ReadInt() + 1;
                this.Data.mfdFuelToAdd = ReadFloat();
                this.Data.mfdTyrePressure.FrontLeft = ReadFloat();
                this.Data.mfdTyrePressure.FrontRight = ReadFloat();
                this.Data.mfdTyrePressure.RearLeft = ReadFloat();
                this.Data.mfdTyrePressure.RearRight = ReadFloat();
                this.Data.trackGripStatus = (ACC_TRACK_GRIP_STATUS)ReadInt();
                this.Data.rainIntensity = (ACC_RAIN_INTENSITY)ReadInt();
                this.Data.rainIntensityIn10min = (ACC_RAIN_INTENSITY)ReadInt();
                this.Data.rainIntensityIn30min = (ACC_RAIN_INTENSITY)ReadInt();
                this.Data.currentTyreSet = ReadInt();
                this.Data.strategyTyreSet = ReadInt();
                this.Data.gapAhead = ReadInt();
                this.Data.gapBehind = ReadInt();
                return true;
            }
        }

        /// <summary>
        /// Maps the physics block and decodes it into Data; it uses the same consistency-checked
        /// read as the graphics reader.
        /// </summary>
        private class SMMF_ACC_Physic
        {
            public bool isOpen;
            public ACC_Physics_New Data;
            private long smSize;
            private MemoryMappedFile mmf;
            private MemoryMappedViewAccessor accessor;
            private MemoryMappedViewStream ViewStr;
            private byte[] reusableReadBuffer;
            private string smName = "Local\\acpmf_physics";

            public bool Open()
            {
                try
                {
                    this.mmf = MemoryMappedFile.OpenExisting(this.smName);
                    this.ViewStr = this.mmf.CreateViewStream();
                    this.smSize = this.ViewStr.Capacity;
                    // The accessor is opened read-only over the full view capacity.
                    this.accessor = this.mmf.CreateViewAccessor(0L, this.smSize, MemoryMappedFileAccess.Read);
                    this.isOpen = true;
                }
                catch
                {
                    return false;
                }
                return true;
            }

            public void Close()
            {
                this.isOpen = false;
                this.ViewStr.Dispose();
                this.accessor.Dispose();
                this.mmf.Dispose();
            }

            /// <summary>
            /// Same consistent read as the graphics reader: even packet id that does not change
            /// during the copy, up to 20 tries, and a shared buffer returned.
            /// </summary>
            public byte[] ReadFile_2_Buffer_New(int byteLength)
            {
                if (!this.isOpen && !this.Open())
                {
                    return null;
                }
                if (this.ViewStr.Length < byteLength || byteLength <= 0 || !this.isOpen)
                {
                    return null;
                }
                if (this.reusableReadBuffer == null || this.reusableReadBuffer.Length != byteLength)
                {
                    this.reusableReadBuffer = new byte[byteLength];
                }
                int attemptsLeft = 20;
                while (attemptsLeft > 0)
                {
                    if (this.accessor.ReadInt32(0L) <= 0)
                    {
                        return null;
                    }
                    this.ViewStr.Position = 0L;
                    int bytesRead = this.ViewStr.Read(this.reusableReadBuffer, 0, byteLength);
                    int packetAfterRead = this.accessor.ReadInt32(0L);
                    if (bytesRead != byteLength)
                    {
                        return null;
                    }
                    int packetInBuffer = BitConverter.ToInt32(this.reusableReadBuffer, 0);
                    if (packetInBuffer <= 0)
                    {
                        return null;
                    }
                    if (packetInBuffer % 2 != 0 || packetInBuffer != packetAfterRead)
                    {
                        Thread.Sleep(1);
                        attemptsLeft--;
                    }
                    else
                    {
                        return this.reusableReadBuffer;
                    }
                }
                return null;
            }

            /// <summary>
            /// Decodes the physics buffer in fixed order, reading 800 bytes from the map when no
            /// buffer is given.
            /// </summary>
            public bool CastData(byte[] Buffer = null)
            {
                if (!this.isOpen)
                {
                    return false;
                }
                if (Buffer == null)
                {
                    Buffer = this.ReadFile_2_Buffer_New(800);
                }
                if (Buffer == null)
                {
                    return false;
                }
                int offset = 0;
                int ReadInt()
                {
                    int value = BitConverter.ToInt32(Buffer, offset);
                    offset += 4;
                    return value;
                }
                float ReadFloat()
                {
                    float value = BitConverter.ToSingle(Buffer, offset);
                    offset += 4;
                    return value;
                }

                int packetId = ReadInt();
                // A packet id below 1 returns false before any field of Data is changed.
                if (packetId < 1)
                {
                    return false;
                }
                this.Data.packetId = packetId;
                this.Data.gas = ReadFloat();
                this.Data.brake = ReadFloat();
                this.Data.fuel = ReadFloat();
                this.Data.gear = ReadInt();
                this.Data.rpms = ReadInt();
                this.Data.steerAngle = ReadFloat();
                this.Data.speedKmh = ReadFloat();
                //velocity, accG, wheel slip, wheel load
                offset += 56;
                // Reading resumes after 56 skipped bytes, 14 floats.
                this.Data.wheelsPressure_x4.FrontLeft = ReadFloat();
                this.Data.wheelsPressure_x4.FrontRight = ReadFloat();
                this.Data.wheelsPressure_x4.RearLeft = ReadFloat();
                this.Data.wheelsPressure_x4.RearRight = ReadFloat();
                this.Data.wheelAngularSpeed_x4.FrontLeft = ReadFloat();
                this.Data.wheelAngularSpeed_x4.FrontRight = ReadFloat();
                this.Data.wheelAngularSpeed_x4.RearLeft = ReadFloat();
                this.Data.wheelAngularSpeed_x4.RearRight = ReadFloat();
                //tyre wear, tyre dirt
                offset += 32;
                this.Data.tyreCoreTemperature_x4.FrontLeft = ReadFloat();
                this.Data.tyreCoreTemperature_x4.FrontRight = ReadFloat();
                this.Data.tyreCoreTemperature_x4.RearLeft = ReadFloat();
                this.Data.tyreCoreTemperature_x4.RearRight = ReadFloat();
                //camber, suspension travel
                offset += 32;
                this.Data.drs_NA = ReadFloat();
                this.Data.tc_inAction_New = ReadFloat();
                this.Data.heading = ReadFloat();
                this.Data.pitch = ReadFloat();
                this.Data.roll = ReadFloat();
                this.Data.cgHeight_NA = ReadFloat();
                this.Data.carDamage_x5.A = ReadFloat();
                this.Data.carDamage_x5.B = ReadFloat();
                this.Data.carDamage_x5.C = ReadFloat();
                this.Data.carDamage_x5.D = ReadFloat();
                this.Data.carDamage_x5.E = ReadFloat();
                this.Data.numberOfTyresOut_NA = ReadInt();
                this.Data.pitLimiterOn = ReadInt();
                this.Data.abs_inAction_New = ReadFloat();
                this.Data.kersCharge_NA = ReadFloat();
                this.Data.kersInput_NA = ReadFloat();
                this.Data.autoShifterOn = ReadInt();
                this.Data.rideHeight_1_NA = ReadFloat();
                this.Data.rideHeight_2_NA = ReadFloat();
                this.Data.turboBoost = ReadFloat();
                this.Data.ballast_NA = ReadFloat();
                this.Data.airDensity_NA = ReadFloat();
                this.Data.airTemp = ReadFloat();
                this.Data.roadTemp = ReadFloat();
                //local angular velocity
                offset += 12;
                this.Data.finalFF = ReadFloat();
                this.Data.performanceMeter_NA = ReadFloat();
                //engine brake, ERS and DRS values
                offset += 32;
                this.Data.brakeTemp_x4.FrontLeft = ReadFloat();
                this.Data.brakeTemp_x4.FrontRight = ReadFloat();
                this.Data.brakeTemp_x4.RearLeft = ReadFloat();
                this.Data.brakeTemp_x4.RearRight = ReadFloat();
                this.Data.Clutch = ReadFloat();
                //tyre temperatures inner, middle, outer
                offset += 48;
                this.Data.isAicontrolled = ReadInt();
                //tyre contact points, normals and headings
                offset += 144;
                this.Data.BrakeBias = ReadFloat();
                //local velocity, P2P values
                offset += 20;
                // Reads only the low 2 bytes of a 4-byte field, then steps past the full 4 bytes.
                this.Data.currentMaxRpm_NA = BitConverter.ToUInt16(Buffer, offset);
                offset += 4;
                // Skips 120 bytes, 30 values of 4 bytes, up to the water temperature.
                offset += 120;
                this.Data.waterTemp = ReadFloat();
                this.Data.BreakPressure_x4.FrontLeft = ReadFloat();
                this.Data.BreakPressure_x4.FrontRight = ReadFloat();
                this.Data.BreakPressure_x4.RearLeft = ReadFloat();
                this.Data.BreakPressure_x4.RearRight = ReadFloat();
                this.Data.frontBrakeCompound = ReadInt();
                this.Data.rearBrakeCompound = ReadInt();
                this.Data.padLife.FrontLeft = ReadFloat();
                this.Data.padLife.FrontRight = ReadFloat();
                this.Data.padLife.RearLeft = ReadFloat();
                this.Data.padLife.RearRight = ReadFloat();
                this.Data.discLife.FrontLeft = ReadFloat();
                this.Data.discLife.FrontRight = ReadFloat();
                this.Data.discLife.RearLeft = ReadFloat();
                this.Data.discLife.RearRight = ReadFloat();
                this.Data.ignitionOn = ReadInt();
                this.Data.starterEngineOn = ReadInt();
                this.Data.isEngineRunning = ReadInt();
                this.Data.kerbVibration = ReadFloat();
                this.Data.slipVibrations = ReadFloat();
                this.Data.gVibrations = ReadFloat();
                this.Data.absVibrations = ReadFloat();
                return true;
            }
        }

        /// <summary>
        /// Maps the static block and decodes it into Data; ProcessPassiv takes car, track, sector
        /// count, max RPM, max fuel and stability aid from it.
        /// </summary>
        private class SMMF_ACC_Static
        {
            public bool isOpen;
            public ACStatic_New Data;
            private long smSize;
            private MemoryMappedFile mmf;
            private MemoryMappedViewAccessor accessor;
            private MemoryMappedViewStream ViewStr;
            private string smName = "Local\\acpmf_static";

            public bool Open()
            {
                try
                {
                    this.mmf = MemoryMappedFile.OpenExisting(this.smName);
                    this.ViewStr = this.mmf.CreateViewStream();
                    this.smSize = this.ViewStr.Capacity;
                    this.accessor = this.mmf.CreateViewAccessor(0L, this.smSize, MemoryMappedFileAccess.Read);
                    this.isOpen = true;
                }
                catch
                {
                    return false;
                }
                return true;
            }

            public void Close()
            {
                this.isOpen = false;
                this.ViewStr.Dispose();
                this.accessor.Dispose();
                this.mmf.Dispose();
            }

            /// <summary>
            /// Unlike the other two readers this copies the block without a packet-id check and
            /// returns a new array each call.
            /// </summary>
            public byte[] ReadFile_2_Buffer(int ByteLength)
            {
                if (this.ViewStr.Length < ByteLength)
                {
                    return null;
                }
                byte[] buffer = new byte[ByteLength];
                this.ViewStr.Position = 0L;
                if (this.ViewStr.Read(buffer, 0, ByteLength) != ByteLength)
                {
                    return null;
                }
                return buffer;
            }

            /// <summary>
            /// Decodes the static buffer in fixed order, reading 820 bytes from the map when no
            /// buffer is given.
            /// </summary>
            public bool CastData(byte[] Buffer = null)
            {
                if (!this.isOpen)
                {
                    return false;
                }
                if (Buffer == null)
                {
                    Buffer = this.ReadFile_2_Buffer(820);
                }
                if (Buffer == null)
                {
                    return false;
                }
                int offset = 0;
                int ReadInt()
                {
                    int value = BitConverter.ToInt32(Buffer, offset);
                    offset += 4;
                    return value;
                }
                float ReadFloat()
                {
                    float value = BitConverter.ToSingle(Buffer, offset);
                    offset += 4;
                    return value;
                }

                this.Data.smVersion_char_x15 = Misc.Unicode_Array_2_String(Buffer, offset, 15);
                // Each 15-character text field takes 30 bytes.
                offset += 30;
                this.Data.acVersion_char_x15 = Misc.Unicode_Array_2_String(Buffer, offset, 15);
                offset += 30;
                this.Data.numberOfSessions = ReadInt();
                this.Data.numCars = ReadInt();
                this.Data.carModel_char_x33 = Misc.Unicode_Array_2_String(Buffer, offset, 33);
                // Each 33-character field takes 66 bytes, and some are followed by a 68-byte step.
                offset += 66;
                this.Data.track_char_x33 = Misc.Unicode_Array_2_String(Buffer, offset, 66);
                offset += 66;
                this.Data.playerName_char_x33 = Misc.Unicode_Array_2_String(Buffer, offset, 33);
                offset += 66;
                this.Data.playerSurname_char_x33 = Misc.Unicode_Array_2_String(Buffer, offset, 33);
                offset += 66;
                this.Data.playerNick_char_x33 = Misc.Unicode_Array_2_String(Buffer, offset, 33);
                offset += 68;
                this.Data.sectorCount = ReadInt();
                this.Data.maxTorque_NA = ReadFloat();
                this.Data.maxPower_NA = ReadFloat();
                this.Data.maxRpm = ReadInt();
                this.Data.maxFuel = ReadFloat();
                this.Data.suspensionMaxTravel_x4_NA.FrontLeft = ReadFloat();
                this.Data.suspensionMaxTravel_x4_NA.FrontRight = ReadFloat();
                this.Data.suspensionMaxTravel_x4_NA.RearLeft = ReadFloat();
                this.Data.suspensionMaxTravel_x4_NA.RearRight = ReadFloat();
                this.Data.tyreRadius_x4_NA.FrontLeft = ReadFloat();
                this.Data.tyreRadius_x4_NA.FrontRight = ReadFloat();
                this.Data.tyreRadius_x4_NA.RearLeft = ReadFloat();
                this.Data.tyreRadius_x4_NA.RearRight = ReadFloat();
                this.Data.maxTurboBoost_NA = ReadFloat();
                this.Data.airTemp_deprecated_NA = ReadFloat();
                this.Data.roadTemp_deprecated_NA = ReadFloat();
                this.Data.penaltiesEnabled = ReadInt();
                this.Data.aidFuelRate = ReadFloat();
                this.Data.aidTireRate = ReadFloat();
                this.Data.aidMechanicalDamage = ReadFloat();
                this.Data.aidAllowTyreBlankets = ReadFloat();
                this.Data.aidStability = ReadFloat();
                this.Data.aidAutoClutch = ReadInt();
                this.Data.aidAutoBlip = ReadInt();
                this.Data.hasDRS_NA = ReadInt();
                this.Data.hasERS_NA = ReadInt();
                this.Data.hasKERS_NA = ReadInt();
                this.Data.kersMaxJ_NA = ReadFloat();
                this.Data.engineBrakeSettingsCount_NA = ReadInt();
                this.Data.ersPowerControllerCount_NA = ReadInt();
                this.Data.trackSPlineLength_2_NA = ReadFloat();
                this.Data.trackConfiguration_x33_NA = Misc.Unicode_Array_2_String(Buffer, offset, 33);
                offset += 68;
                this.Data.ersMaxJ_NA = ReadFloat();
                this.Data.isTimedRace_NA = ReadInt();
                this.Data.hasExtraLap_NA = ReadInt();
                //car skin
                offset += 68;
                this.Data.reversedGridPositions_NA = ReadInt();
                this.Data.PitWindowStart = ReadInt();
                this.Data.PitWindowEnd = ReadInt();
                this.Data.isOnline = ReadInt();
                this.Data.dryTyresName_x33 = Misc.Unicode_Array_2_String(Buffer, offset, 33);
                offset += 66;
                this.Data.wetTyresName_x33 = Misc.Unicode_Array_2_String(Buffer, offset, 33);
                offset += 66;
                return true;
            }
        }
        #endregion

        #region Data Structs
        /// <summary>
        /// One entry of CarModels.json, keyed by model type id; it supplies the safe name used to
        /// match the static block, the display name and classes for the driver list, the brake-bias
        /// correction and a fallback top gear.
        /// </summary>
        public class CarModel
        {
            public int carModelType { get; }
            public string safeName { get; }
            public string displayName { get; }
            public string primaryClass { get; }
            public string secondaryClass { get; }
            public double brakeBias { get; }
            public int maxGear { get; }
            public CarModel(int carModelType, string safeName, string displayName, string primaryClass, string secondaryClass, double brakeBias, int maxGear)
            {
                this.carModelType = carModelType;
                this.safeName = safeName;
                this.displayName = displayName;
                this.primaryClass = primaryClass;
                this.secondaryClass = secondaryClass;
                this.brakeBias = brakeBias;
                this.maxGear = maxGear;
            }
        }

        /// <summary>
        /// Values are cast straight from ints in the graphics block, so the member order has to
        /// match the numbers written there.
        /// </summary>
        public enum ACC_FLAG_TYPE
        {
            AC_NO_FLAG,        // No flag
            AC_BLUE_FLAG,      // Blue flag shown to inform the driver that they are about to be lapped.
            AC_YELLOW_FLAG,    // Yellow flag indicating a danger on the track ahead.
            AC_BLACK_FLAG,     // Black flag shown to a driver to instruct them to return to the pits.
            AC_WHITE_FLAG,     // White flag shown to inform drivers that a slow moving vehicle is on the track.
            AC_CHECKERED_FLAG, // Checkered flag indicating the end of the session.
            AC_PENALTY_FLAG,   // Black/White Meatball flag
            ACC_GREEN_FLAG,    // Green flag
            ACC_ORANGE_FLAG    // Orange flag - Mechanical failure
        }
        /// <summary>
        /// Cast from the graphics penalty int, so member order decides which number means which
        /// penalty; ProcessGrafic uses it only to mark the player DSQ.
        /// </summary>
        public enum ACC_PENALTY_TYPE
        {
            ACC_None,
            ACC_DriveThrough_Cutting,            //Set by Race Control (Cutting) - Required to drive-through
            ACC_StopAndGo_10_Cutting,            //Set by Race Control (Cutting) - Required to stop for 10 seconds
            ACC_StopAndGo_20_Cutting,            //Set by Race Control (Cutting) - Required to stop for 20 seconds
            ACC_StopAndGo_30_Cutting,            //Set by Race Control (Cutting) - Required to stop for 30 seconds
            ACC_Disqualified_Cutting,            //Set by Race Control (Cutting) - Disqualified
            ACC_RemoveBestLaptime_Cutting,       //Set by Race Control (Cutting)
            ACC_DriveThrough_PitSpeeding,        //Set by Race Control (Pit Speeding) - Required to drive-through
            ACC_StopAndGo_10_PitSpeeding,        //Set by Race Control (Pit Speeding) - Required to stop for 10 seconds
            ACC_StopAndGo_20_PitSpeeding,        //Set by Race Control (Pit Speeding) - Required to stop for 20 seconds
            ACC_StopAndGo_30_PitSpeeding,        //Set by Race Control (Pit Speeding) - Required to stop for 30 seconds
            ACC_Disqualified_PitSpeeding,        //Set by Race Control (Pit Speeding) - Disqualified
            ACC_RemoveBestLaptime_PitSpeeding,   //Set by Race Control (Pit Speeding)
            ACC_Disqualified_IgnoredMandatoryPit,//Set by Race Control (Ignored mandatory pit) - Disqualified
            ACC_PostRaceTime,                    //Set by Race Control
            ACC_Disqualified_Trolling,           //Set by Race Control (Trolling) - Disqualified
            ACC_Disqualified_PitEntry,           //Set by Race Control (Pit Entry) - Disqualified
            ACC_Disqualified_PitExit,            //Set by Race Control (Pit Exit) - Disqualified
            ACC_Disqualified_Wrongway,           //Set by Race Control (Wrong Way) - Disqualified
            ACC_DriveThrough_IgnoredDriverStint, //Set by Race Control (Ignored driver stint) - Required to drive-through
            ACC_Disqualified_IgnoredDriverStint, //Set by Race Control (Ignored driver stint) - Disqualified
            ACC_Disqualified_ExceededDriverStintLimit, //Set by Race Control
            ACC_Disqualified_Wrongway_2
        }
        public enum ACC_RAIN_INTENSITY
        {
            ACC_NO_RAIN,
            ACC_DRIZZLE,
            ACC_LIGHT_RAIN,
            ACC_MEDIUM_RAIN,
            ACC_HEAVY_RAIN,
            ACC_THUNDERSTORM
        }

        /// <summary>
        /// Session numbers from the graphics header; the value 2 for race is also checked as a
        /// plain number through SessionID.
        /// </summary>
        public enum ACC_SESSION_TYPE
        {
            ACC_UNKNOWN = -1,
            ACC_PRACTICE = 0,
            ACC_QUALIFY = 1,
            ACC_RACE = 2,
            ACC_HOTLAP = 3,
            ACC_TIME_ATTACK = 4,
            ACC_DRIFT = 5,
            ACC_DRAG = 6,
            ACC_HOTSTINT = 7,
            ACC_HOTSTINTSUPERPOLE = 8
        }

        /// <summary>
        /// CastData rejects OFF and any value above PAUSE, and the main loop branches on LIVE,
        /// REPLAY and PAUSE.
        /// </summary>
        public enum ACC_STATUS
        {
            ACC_OFF,
            ACC_REPLAY,
            ACC_LIVE,
            ACC_PAUSE
        }

        public enum ACC_TRACK_GRIP_STATUS
        {
            ACC_GREEN,
            ACC_FAST,
            ACC_OPTIMUM,
            ACC_GREASY,
            ACC_DAMP,
            ACC_WET,
            ACC_FLOODED
        }
        /// <summary>
        /// Decoded graphics fields; the text fields skipped by CastData are never filled in.
        /// </summary>
        private struct ACC_Graphic_New
        {
            public String currTime_char_x15;
            public String lastTime_char_x15;
            public String bestTime_char_x15;
            public String split_char_x15;
            public int completedLaps;
            public int position;
            public int iCurrentTime;
            public int iLastTime;
            public int iBestTime;
            public float sessionTimeLeft;
            public float distanceTraveled;
            public int isInPit;
            public int currentSectorIndex;
            public int lastSectorTime;
            public int numberOfLaps;
            public String Compound_char_x33;
            public float replayTimeMultiplier_NA;
            public float normalizedCarPosition;
            public int activeCars;
            public threeFloats[] carCoordinates_x60;
            public int[] CarID_x60;
            public int playerCarID;
            public float penaltyTime;
            public ACC_FLAG_TYPE flag;
            public ACC_PENALTY_TYPE penalty;
            public int idealLineOn;
            public int isInPitLane;
            public float surfaceGrip;
            public int MandatoryPitDone;
            public float windSpeed;
            public float windDirection;
            public int isSetupMenuVisible;
            public int MainDisplayIndex;
            public int secondaryDisplayIndex;
            public int TC_Level;
            public int TCCut;
            public int EngineMap;
            public int ABS_Level;
            public float AVG_Fuel_consum_perLap;
            public int rainLights;
            public int flashingLights;
            public int lightsStage;
            public float exhaustTemperature;
            public int wiperL_V;
            public int driverStintTotalTimeLeft;
            public int driverStintTimeLeft;
            public int rainTires;
            public int sessionIndex;
            public float usedFuel;
            public String deltaLapTime_X15;
            public int iDeltaLapTime;
            public String estimatedLapTime_x15;
            public int iEstimatedLapTime;
            public int isDeltaPositive;
            public int iSplit;
            public int isValidLap;
            public float fuelEstimatedLapsLeft;
            public String TrackStatus_x33;
            public int missingMandatoryPits;
            public float Clock;
            public int directionLightsLeft;
            public int directionLightsRight;
            public int GlobalYellow;
            public int GlobalYellow_s1;
            public int GlobalYellow_s2;
            public int GlobalYellow_s3;
            public int GlobalWhite;
            public int GlobalYellow1;
            public int GlobalGreen;
            public int GlobalChequered;
            public int GlobalRed;
            public int mfdTyreSet;
            public float mfdFuelToAdd;
            public Wheel mfdTyrePressure;
            public ACC_TRACK_GRIP_STATUS trackGripStatus;
            public ACC_RAIN_INTENSITY rainIntensity;
            public ACC_RAIN_INTENSITY rainIntensityIn10min;
            public ACC_RAIN_INTENSITY rainIntensityIn30min;
            public int currentTyreSet;
            public int strategyTyreSet;
            public int gapAhead;
            public int gapBehind;
        }
        /// <summary>
        /// First three ints of the graphics block, read before everything else.
        /// </summary>
        private struct ACC_Header
        {
            public int packetId;
            public ACC_STATUS ACC_STATUS;
            public ACC_SESSION_TYPE ACC_SESSION_TYPE;
        }
        /// <summary>
        /// Decoded physics fields; the blocks CastData skips are never filled in.
        /// </summary>
        private struct ACC_Physics_New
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
            public Wheel wheelLoad_x4_NA;
            public Wheel wheelsPressure_x4;
            public Wheel wheelAngularSpeed_x4;
            public Wheel tyreWear_x4_NA;
            public Wheel tyreDirtyLevel_x4_NA;
            public Wheel tyreCoreTemperature_x4;
            public Wheel camberRAD_x4_NA;
            public Wheel suspensionTravel_x4;
            public float drs_NA;
            public float tc_inAction_New;
            public float heading;
            public float pitch;
            public float roll;
            public float cgHeight_NA;
            public fiveFloats carDamage_x5;
            public int numberOfTyresOut_NA;
            public int pitLimiterOn;
            public float abs_inAction_New;
            public float kersCharge_NA;
            public float kersInput_NA;
            public int autoShifterOn;
            public float rideHeight_1_NA;
            public float rideHeight_2_NA;
            public float turboBoost;
            public float ballast_NA;
            public float airDensity_NA;
            public float airTemp;
            public float roadTemp;
            public threeFloats localAngularVel_x3;
            public float finalFF;
            public float performanceMeter_NA;
            public int engineBrake_NA;
            public int ersRecoveryLevel_NA;
            public int ersPowerLevel_NA;
            public int ersHeatCharging_NA;
            public int ersIsCharging_NA;
            public float kersCurrentKJ_NA;
            public int drsAvailable_NA;
            public int drsEnabled_NA;
            public Wheel brakeTemp_x4;
            public float Clutch;
            public Wheel TireTemp_x4_NA;
            public Wheel TireTemp_M_x4_NA;
            public Wheel TireTemp_O_x4_NA;
            public int isAicontrolled;
            public Wheel_threeFloats TirecontactPoint_x4_x3;
            public Wheel_threeFloats TirecontactPoint_Normal_x4_x3;
            public Wheel_threeFloats TirecontactPoint_Heading_x4_x3;
            public float BrakeBias;
            public threeFloats loaclVelocity_x3;
            public int P2P_Activation_NA;
            public int P2P_Status_NA;
            public float currentMaxRpm_NA;
            public Wheel mz_x4_NA;
            public Wheel fx_x4_NA;
            public Wheel fy_x4_NA;
            public Wheel slipRatio_x4;
            public Wheel slipAngle_x4;
            public int tc_inAction_NA;
            public int ABS_inAction_NA;
            public Wheel suspensionDamage_x4_NA;
            public Wheel TireTemp_2_x4_NA;
            public float waterTemp;
            public Wheel BreakPressure_x4;
            public int frontBrakeCompound;
            public int rearBrakeCompound;
            public Wheel padLife;
            public Wheel discLife;
            public int ignitionOn;
            public int starterEngineOn;
            public int isEngineRunning;
            public float kerbVibration;
            public float slipVibrations;
            public float gVibrations;
            public float absVibrations;
        }
        /// <summary>
        /// Only None and Started are set in ProcessGrafic, and only comparisons against Started are
        /// made.
        /// </summary>
        private enum RaceState
        {
            None,
            WaitingForCoutndown,
            countDown,
            Started
        }



        /// <summary>
        /// Decoded static fields, filled in the order CastData reads them.
        /// </summary>
        private struct ACStatic_New
        {
            public String smVersion_char_x15;
            public String acVersion_char_x15;
            public int numberOfSessions;
            public int numCars;
            public String carModel_char_x33;
            public String track_char_x33;
            public String playerName_char_x33;
            public String playerSurname_char_x33;
            public String playerNick_char_x33;
            public int sectorCount;
            public float maxTorque_NA;
            public float maxPower_NA;
            public int maxRpm;
            public float maxFuel;
            public Wheel suspensionMaxTravel_x4_NA;
            public Wheel tyreRadius_x4_NA;
            public float maxTurboBoost_NA;
            public float airTemp_deprecated_NA;
            public float roadTemp_deprecated_NA;
            public int penaltiesEnabled;
            public float aidFuelRate;
            public float aidTireRate;
            public float aidMechanicalDamage;
            public float aidAllowTyreBlankets;
            public float aidStability;
            public int aidAutoClutch;
            public int aidAutoBlip;
            public int hasDRS_NA;
            public int hasERS_NA;
            public int hasKERS_NA;
            public float kersMaxJ_NA;
            public int engineBrakeSettingsCount_NA;
            public int ersPowerControllerCount_NA;
            public float trackSPlineLength_2_NA;
            public String trackConfiguration_x33_NA;
            public float ersMaxJ_NA;
            public int isTimedRace_NA;
            public int hasExtraLap_NA;
            public String carSkin_x33_NA;
            public int reversedGridPositions_NA;
            public int PitWindowStart;
            public int PitWindowEnd;
            public int isOnline;
            public String dryTyresName_x33;
            public String wetTyresName_x33;
        }

        /// <summary>
        /// Previous aid settings compared by ProcessPhysic to decide when to fire change events.
        /// </summary>
        private class LastValues
        {
            public float ABS;
            public double BBias;
            public float StbltyAss;
            public float TC;
        }
        private class LastERSValues
        {
            public int E_DeployMode;
            public int E_HarvestMode;
        }
        public struct Sixty_Cars_int
        {
            public int Car_1;
            public int Car_2;
            public int Car_3;
            public int Car_4;
            public int Car_5;
            public int Car_6;
            public int Car_7;
            public int Car_8;
            public int Car_9;
            public int Car_10;
            public int Car_11;
            public int Car_12;
            public int Car_13;
            public int Car_14;
            public int Car_15;
            public int Car_16;
            public int Car_17;
            public int Car_18;
            public int Car_19;
            public int Car_20;
            public int Car_21;
            public int Car_22;
            public int Car_23;
            public int Car_24;
            public int Car_25;
            public int Car_26;
            public int Car_27;
            public int Car_28;
            public int Car_29;
            public int Car_30;
            public int Car_31;
            public int Car_32;
            public int Car_33;
            public int Car_34;
            public int Car_35;
            public int Car_36;
            public int Car_37;
            public int Car_38;
            public int Car_39;
            public int Car_40;
            public int Car_41;
            public int Car_42;
            public int Car_43;
            public int Car_44;
            public int Car_45;
            public int Car_46;
            public int Car_47;
            public int Car_48;
            public int Car_49;
            public int Car_50;
            public int Car_51;
            public int Car_52;
            public int Car_53;
            public int Car_54;
            public int Car_55;
            public int Car_56;
            public int Car_57;
            public int Car_58;
            public int Car_59;
            public int Car_60;
        }
        public struct Sixty_Cars_threeFloats
        {
            public threeFloats Car_1;
            public threeFloats Car_2;
            public threeFloats Car_3;
            public threeFloats Car_4;
            public threeFloats Car_5;
            public threeFloats Car_6;
            public threeFloats Car_7;
            public threeFloats Car_8;
            public threeFloats Car_9;
            public threeFloats Car_10;
            public threeFloats Car_11;
            public threeFloats Car_12;
            public threeFloats Car_13;
            public threeFloats Car_14;
            public threeFloats Car_15;
            public threeFloats Car_16;
            public threeFloats Car_17;
            public threeFloats Car_18;
            public threeFloats Car_19;
            public threeFloats Car_20;
            public threeFloats Car_21;
            public threeFloats Car_22;
            public threeFloats Car_23;
            public threeFloats Car_24;
            public threeFloats Car_25;
            public threeFloats Car_26;
            public threeFloats Car_27;
            public threeFloats Car_28;
            public threeFloats Car_29;
            public threeFloats Car_30;
            public threeFloats Car_31;
            public threeFloats Car_32;
            public threeFloats Car_33;
            public threeFloats Car_34;
            public threeFloats Car_35;
            public threeFloats Car_36;
            public threeFloats Car_37;
            public threeFloats Car_38;
            public threeFloats Car_39;
            public threeFloats Car_40;
            public threeFloats Car_41;
            public threeFloats Car_42;
            public threeFloats Car_43;
            public threeFloats Car_44;
            public threeFloats Car_45;
            public threeFloats Car_46;
            public threeFloats Car_47;
            public threeFloats Car_48;
            public threeFloats Car_49;
            public threeFloats Car_50;
            public threeFloats Car_51;
            public threeFloats Car_52;
            public threeFloats Car_53;
            public threeFloats Car_54;
            public threeFloats Car_55;
            public threeFloats Car_56;
            public threeFloats Car_57;
            public threeFloats Car_58;
            public threeFloats Car_59;
            public threeFloats Car_60;
        }
        /// <summary>
        /// Four values, one per corner, used for pressures, temperatures, wheel speeds and similar
        /// per-wheel data.
        /// </summary>
        public struct Wheel
        {
            public float FrontLeft;
            public float FrontRight;
            public float RearLeft;
            public float RearRight;
        }
        public struct Wheel_threeFloats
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
        public struct fiveFloats
        {
            public float A;
            public float B;
            public float C;
            public float D;
            public float E;
        }
        /// <summary>
        /// Three floats, used for the 60 car positions in the graphics block.
        /// </summary>
        public struct threeFloats
        {
            public float one;
            public float two;
            public float three;
        }
        public struct wchar_15
        {
            public ushort a;
            public ushort b;
            public ushort c;
            public ushort d;
            public ushort e;
            public ushort f;
            public ushort g;
            public ushort h;
            public ushort i;
            public ushort j;
            public ushort k;
            public ushort l;
            public ushort m;
            public ushort n;
            public ushort o;
        }
        public struct wchar_33
        {
            public ACC.wchar_15 part_1_wchar_x15;
            public ACC.wchar_15 part_2_wchar_x15;
            public ushort wchar_No_31;
            public ushort wchar_No_32;
            public ushort wchar_No_33;
        }
        #endregion
    }
}
