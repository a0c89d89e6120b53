/*
 * Polls the sim's shared-memory block, decodes each 8192-byte frame field by field into a struct,
 * and feeds timing, positions, car telemetry and energy figures into GlobalSimData. The
 * constructor runs the polling loop itself, at most once every 10 ms, until SimConnect reports the
 * sim gone, so constructing the object blocks the calling thread for the whole session. Each pass
 * reads the 20-byte header first, rejects frames that are not in play, and flags a Reset when the
 * session or race state changes. It then decodes the full frame into the shared data field and
 * hands it to ProcessData. ProcessData tracks drivers in currentCarDataDict and keeps an
 * accumulated Elapsedtime. It sets refreshLCD only when it runs to its end, and the loop uses that
 * flag to either publish an update or let CheckPaused time the connection out.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Threading;
using Race_Hub_Scripts.Services.Helpers;
using Misc = Race_Hub_Scripts.Services.Helpers.Misc;
using Race_Hub_Scripts.Services.SimData;

namespace Assets.Race_Hub_Scripts.Services.SimData.GameClasses
{
    public class pCARS
    {
        private const int SHARED_MEMORY_VERSION = 5;
        /// <summary>
        /// Byte width of each fixed string field in the frame; CastData copies this many bytes for
        /// every string it decodes, including participant names.
        /// </summary>
        private const int STRING_LENGTH_MAX = 64;
        /// <summary>
        /// Number of participant records present in every frame, whatever mNumParticipants says;
        /// CastData decodes all of them, while ProcessData stops at mNumParticipants.
        /// </summary>
        private const int STORED_PARTICIPANTS_MAX = 64;
        private const int TYRE_COMPOUND_NAME_LENGTH_MAX = 40;

        /// <summary>
        /// Recreated in Reset together with currentCarDataDict and keyed by driver ID like it.
        /// </summary>
        private Dictionary<int, CarData> originalCarDataDict; //int is DriverID
        /// <summary>
        /// Driver ID to tracking record for each car being shown. The keys are the IDs passed to
        /// GlobalSimData.AddDriver and RemoveDriver, so they must stay in step with
        /// GlobalSimData.GetDriverIDs. Each record's currentIndex is the participant slot that
        /// driver occupies in the latest frame, which can change from frame to frame.
        /// </summary>
        private Dictionary<int, CarData> currentCarDataDict; //int is DriverID
        /// <summary>
        /// The player's driver ID, or -1 while unknown. Reset and ProcessData take it from
        /// mViewedParticipantIndex. Because a new car first tries its own slot number as its key,
        /// this value normally serves both as the player's key and, right after a reset, as the
        /// player's slot.
        /// </summary>
        private int MyCar_idx;
        /// <summary>
        /// Latest decoded frame. CastData writes it in the loop, and Reset and ProcessData read it
        /// later in the same pass, so it must be decoded before either of them runs.
        /// </summary>
        private SlightlyMad_extended data;
        /// <summary>
        /// Header read on its own in live mode, used to reject frames before the full decode.
        /// </summary>
        private Header header;
        /// <summary>
        /// Session number that ProcessData has named; it is 0 after Reset, and 5 (the RACE value)
        /// for both formation lap and race.
        /// </summary>
        private int SessionID = (int)SessionState.INVALID;
        /// <summary>
        /// Event time remaining captured at the start of a timed session; outside races Elapsedtime
        /// is this value minus TimeLeft.
        /// </summary>
        private float TLeftAtStart;
        /// <summary>
        /// True when Reset found no usable time limit; ProcessData then looks for one once racing
        /// starts and withholds the time-left output until it has one.
        /// </summary>
        private bool Unlimited_Time;
        private Sim_ID simID = Sim_ID.pCARS;
        /// <summary>
        /// Last in-range event time remaining in seconds, or 0 when there is none; a rise above it
        /// during racing triggers Reset.
        /// </summary>
        private float TimeLeft;
        /// <summary>
        /// Seconds since the session start as measured here; every lap start and lap time is a
        /// difference of this value.
        /// </summary>
        private float Elapsedtime;
        /// <summary>
        /// mCurrentTime from the previous race frame; 0 means the race clock has not started yet.
        /// </summary>
        private float OldLapTime;
        /// <summary>
        /// Elapsedtime step of the last processed frame; half of it is subtracted to place a lap
        /// crossing midway between two frames.
        /// </summary>
        private float UpdateDelta;
        /// <summary>
        /// Energy figures recomputed each frame from Kers_Used and EnergyObject.MaxEnergy when the
        /// car has an energy budget, and zeroed when it has none.
        /// </summary>
        double Kers_percent;
        double Bat_Lvl;
        double E_LapUsed;
        double E_LapUsed_Percent;
        int E_LapLeft;
        double E_LapLeft_Percent;
        double Kers_Avail;
        double Kers_Used;
        /// <summary>
        /// Boost amount from the previous frame; any drop against it is counted as energy used.
        /// </summary>
        private double Old_Kers;
        /// <summary>
        /// True while a push-to-pass activation runs: set on the first boost drop and cleared when
        /// boost rises again.
        /// </summary>
        private bool Push2Pass_Active;
        /// <summary>
        /// Reader for the sim's memory-mapped block, opened by the name given here; the loop
        /// retries Open on every pass while the map is closed.
        /// </summary>
        private SharedMemory_New_Test MappedFile = new SharedMemory_New_Test("$pcars$");
        /// <summary>
        /// Energy budget for the current car from Load_CarEnergy, loaded again after every Reset.
        /// </summary>
        private CarEnergy EnergyObject;
        private IniParser.FileIniDataParser parser = new IniParser.FileIniDataParser();
        /// <summary>
        /// Display name of the current session, published once per session.
        /// </summary>
        private string Session = "";
        /// <summary>
        /// Header states of the last accepted frame; any change against these two is what triggers
        /// a reset.
        /// </summary>
        private SessionState LastValidSessState = SessionState.INVALID;
        private RaceState LastValidRaceState = RaceState.NOT_STARTED;
        /// <summary>
        /// Set when, in a race, the viewed car is not the player's tracked slot; the loop then
        /// skips ProcessData until Reset clears it.
        /// </summary>
        private bool isSimulating;
        /// <summary>
        /// False until the car, class, track and session names have been published for the current
        /// session.
        /// </summary>
        private bool isLaodedP_best;
        /// <summary>
        /// False until Load_CarEnergy has been applied after a reset.
        /// </summary>
        private bool isKersChecked;
        /// <summary>
        /// Set at the end of a full ProcessData pass and cleared by the loop once it has published
        /// the update.
        /// </summary>
        private bool refreshLCD;
        /// <summary>
        /// Starts true, so the first accepted frame always runs Reset before it is processed.
        /// </summary>
        private bool reset = true;


        string CarName;
        string CarClass;
        string TrackName;
        /// <summary>
        /// Time of the last published update; CheckPaused measures the pause timeout from it.
        /// </summary>
        DateTime lastReceivedDate;

        /// <summary>
        /// Runs the whole reader. Constructing the object polls the map until SimConnect.SimRunning
        /// returns false, then closes the map and sets the connection state to Off. ProcessNames is
        /// only passed on to that running check.
        /// </summary>
        public pCARS(List<string> ProcessNames)
        {
            reset = true;
            refreshLCD = false;
            this.CarName = "";
            this.TrackName = "";
            originalCarDataDict = new Dictionary<int, CarData>();
            currentCarDataDict = new Dictionary<int, CarData>();
            #region recordStuff
            // Capture and playback switches. With readUdpData set, each pass only reads a raw
            // frame and, with recordUdpData also set, appends it to filepath. With firstbuffer
            // set, frames are replayed from playBackFile instead of the live map.
            bool recordUdpData = false;
            bool readUdpData = false;
            string recordingsFolder = @"D:\EVRIVO Recording\pCARS\";
            string filepath = "";

            string playBackFile = @"D:\EVRIVO Recording\pCARS\2022-06-08_(11.29).bin";

            DateTime startDate = DateTime.Now;

            // The recording file name is built from the start time to the minute, so runs started
            // in different minutes write to separate files.
            string filename = startDate.ToString("yyyy-MM-dd_(HH.mm)") + ".bin";
            filepath = recordingsFolder + filename;

            int tick = 0;
            int now = Environment.TickCount;
            bool firstbuffer = false;
            // One frame-sized chunk, the same size as SharedMemory_New_Test.frameSize, so replayed
            // chunks decode exactly like live reads.
            byte[] buffer = new byte[8192];
            long position = 0;
            #endregion


            // Counts as the last update, so CheckPaused waits a full timeout before reporting a
            // pause if no frame arrives.
            lastReceivedDate = DateTime.Now;
            GlobalData.SetConnectionState(ConnectionState.Initializing);

            DateTime lastCheck = DateTime.Now;
            // Pacing target per pass. If a pass took 3 ms, the next one sleeps 7 ms, so passes
            // start at most every 10 ms; slower passes are not shortened.
            double maxLoopTime = 10; //time in ms; so 100 Hz update
            while (SimConnect.SimRunning(ProcessNames, this.simID))
            {
                var delta = (DateTime.Now - lastCheck).TotalMilliseconds;
                if (delta < maxLoopTime)
                {
                    Thread.Sleep((int)(maxLoopTime - delta));
                }
                lastCheck = DateTime.Now;

                try
                {
                    // Capture mode: nothing is decoded or published, and the pass ends right after
                    // the read, or after an attempt to open the map.
                    if (readUdpData)
                    {
                        if (MappedFile.isOpen)
                        {
                            if (tick + 50 < Environment.TickCount)
                            {
                                // A full frame is read with the same double-read check used for
                                // live decoding; a null result is not written.
                                test data = MappedFile.ReadFile_2_Buffer(8192);
                                if (recordUdpData && !(data is null))
                                {
                                    // FileMode.Append creates the file on the first write and adds
                                    // each later frame after the last one, so frames sit back to
                                    // back at 8192-byte steps.
                                    using (var fs = new FileStream(filepath, FileMode.Append))
                                    {
                                        fs.Write(data.buffer, 0, data.buffer.Length);
                                    }
                                }
                            }
                        }
                        else
                            MappedFile.Open();
                        continue;
                    }
                    // Playback: each pass reads the next 8192 bytes from the saved position and
                    // decodes them through CastData's buffer overload, at a pace set by the extra
                    // sleep.
                    if (firstbuffer)
                    {
                        System.Threading.Thread.Sleep(10);
                        using (FileStream fs = new FileStream(playBackFile, FileMode.Open))
                        {
                            // The loop ends once another full frame would reach or pass the end of
                            // the file.
                            if (position + buffer.Length < fs.Length)
                            {
                                fs.Position = position;
                                fs.Read(buffer, 0, buffer.Length);
                                position = fs.Position;
                            }
                            else { break; }
                        }
                        MappedFile.CastData(ref data, buffer);
                    }

                    // Playback frames skip the live map entirely and are then processed as if they
                    // had been read from it.
                    if (MappedFile.isOpen || firstbuffer)
                    {
                        if (firstbuffer)
                        {
                            // Playback has already decoded the whole frame, so its header is taken
                            // from that frame rather than read again.
                            header = data.header;
                        }
                        else
                        {
                            // Live mode first reads only the 20-byte header, so frames that are
                            // not in play are rejected without decoding the whole frame. If the
                            // read fails, header keeps its values from the previous pass.
                            MappedFile.GetHeader(ref header);
                        }

                        var versionNumber = header.mVersion;

                        // A frame is processed only when session state and race state each lie
                        // between 1 and 6 and the game is INGAME_PLAYING. Menus, pause, replay and
                        // restart all mark the connection Paused and end the pass.
                        if (header.mSessionState <= 0 || header.mSessionState >= SessionState.MAX ||
                            header.mRaceState <= 0 || header.mRaceState >= RaceState.RACESTATE_MAX ||
                            header.mGameState != GameState.INGAME_PLAYING)
                        {

                            // A restart shows up only as a non-playing frame, so this sets the
                            // reset flag for the next accepted frame.
                            if (header.mGameState == GameState.INGAME_RESTARTING)
                                reset = true;
                            GlobalData.SetConnectionState(ConnectionState.Paused);
                            continue;
                        }

                        // Race-state transitions are checked against the last accepted frame, not
                        // the last frame read.
                        if (header.mRaceState != LastValidRaceState)
                        {
                            // Going back to NOT_STARTED starts a fresh event.
                            if (header.mRaceState == RaceState.NOT_STARTED)
                                reset = true;
                            // Going from FINISHED, DISQUALIFIED, RETIRED or DNF (all above RACING)
                            // back to RACING also starts afresh; a change from NOT_STARTED to
                            // RACING does not.
                            if ((int)LastValidRaceState > (int)RaceState.RACING && header.mRaceState == RaceState.RACING)
                                reset = true;
                            LastValidRaceState = header.mRaceState;
                        }

                        // Any session change resets. This includes the first accepted frame after
                        // start-up, because LastValidSessState still holds INVALID then.
                        if (header.mSessionState != LastValidSessState)
                        {
                            reset = true;
                            LastValidSessState = header.mSessionState;
                        }

                        if (firstbuffer == false)
                        {
                            // Live mode decodes the full frame only after the state checks have
                            // passed; a failed read or a short view ends the pass without touching
                            // data.
                            if (MappedFile.CastData(ref data) == false)
                            {
                                CheckPaused();
                                continue;
                            }
                        }

                        // Reset runs before ProcessData because it reads the just-decoded frame
                        // for the player slot, time limit, gear count and maximum RPM.
                        if (reset)
                        {
                            Reset();
                        }
						// While isSimulating is set nothing is processed, and only Reset clears
						// it.
						if (isSimulating)
                        {
                            CheckPaused();
                            continue;
                        }
                        ProcessData();

                        // refreshLCD is set only when ProcessData reached its end. Early returns,
                        // such as an unknown player, an unchanged race clock or a viewed car that
                        // is not the player's, fall through to CheckPaused instead.
                        if (refreshLCD)
                        {
                            this.lastReceivedDate = DateTime.Now;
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
                        // Map not open yet: the connection shows Initializing and the next pass
                        // tries to open it again.
                        GlobalData.SetConnectionState(ConnectionState.Initializing);
                        MappedFile.Open();
                    }
                }
                catch (Exception ex)
                {
                    // Any exception within a pass is reported, and the loop carries on with the
                    // next pass.
                    GlobalSimData.AddException(ex);
                }
            }

            // The map is closed only if it was open, because Close disposes objects that exist
            // only after a successful Open.
            if (MappedFile.isOpen)
            {
                MappedFile.Close();
            }
            GlobalData.SetConnectionState(ConnectionState.Off);
        }

        /// <summary>
        /// Switches to Paused only after no update has been published for longer than
        /// GlobalData.pauseTimeOut, and only if the state is not already Paused; the next published
        /// update in the loop sets Connected again.
        /// </summary>
        private void CheckPaused()
        {
            if ((GlobalData.ConnectionInfo != ConnectionState.Paused) && (DateTime.Now - this.lastReceivedDate) > GlobalData.pauseTimeOut)
            {
                GlobalData.SetConnectionState(ConnectionState.Paused);
            }
        }

        /// <summary>
        /// Result of ReadFile_2_Buffer: buffer holds the bytes read from offset 0 of the map.
        /// </summary>
        public class test
        {
            public byte[] buffer;
            public uint sequenceNumber;
        }

        /// <summary>
        /// Per-driver tracking record. mName is what ProcessData uses to find the driver's
        /// participant slot again each frame. LapStartET starts at -1, meaning the lap start is
        /// unknown, and lap times stay empty until a start is known.
        /// </summary>
        private class CarData
        {
            public string mName;
            public string mCarName;
            public int currentIndex;
            public float LapStartET = -1f;
        }

        /// <summary>
        /// Reads the named memory-mapped block. Open must succeed before any read, every read
        /// starts at offset 0, and each read is checked by reading the same bytes twice.
        /// </summary>
        private class SharedMemory_New_Test
        {
            private string smName;
            private long smSize;
            private MemoryMappedFile mmf;
            private MemoryMappedViewAccessor accessor;
            public bool isOpen = false;
            private MemoryMappedViewStream ViewStr;
            /// <summary>
            /// Count of reads repeated because the two copies differed; it is only ever incremented
            /// here.
            /// </summary>
            public int retryCount;
            /// <summary>
            /// Full frame size in bytes. Reads are refused while the view is shorter than this, and
            /// CastData needs a buffer at least this long.
            /// </summary>
            public int frameSize = 8192;
            public SharedMemory_New_Test(string name)
            {
                this.smName = name;
            }

			/// <summary>
			/// Opens an existing map by name and never creates one. The view stream's capacity sets
			/// the size of a read-only accessor. On failure the exception is reported, false is
			/// returned and isOpen stays false, so the caller simply tries again on a later pass.
			/// </summary>
			public bool Open()
            {
                try
                {
                    this.mmf = MemoryMappedFile.OpenExisting(this.smName);
                    ViewStr = mmf.CreateViewStream();
                    smSize = ViewStr.Capacity;
                    this.accessor = this.mmf.CreateViewAccessor(0L, smSize, MemoryMappedFileAccess.Read);
                    isOpen = true;
                }
                catch (Exception ex)
                {
                    GlobalSimData.AddException(ex);
                    return false;
                }
                return true;
            }

            /// <summary>
            /// Clears isOpen first, then releases the stream, the accessor and the map. It relies
            /// on Open having set all three.
            /// </summary>
            public void Close()
            {
                this.isOpen = false;
                ViewStr.Dispose();
                this.accessor.Dispose();
                this.mmf.Dispose();
            }


			/// <summary>
			/// Decodes the five 4-byte header fields from the first 20 bytes, in this order:
			/// version, build, game state, session state, race state. A failed read returns early
			/// and leaves the caller's header unchanged.
			/// </summary>
			public void GetHeader(ref Header header)
            {
                const int byteSize = 20;
                var data = ReadFile_2_Buffer(byteSize);
                if (data is null)
                    return;

                var buffer = data.buffer;
                if (buffer is null)
                    return;

                int offset = 0;
                header.mVersion = BitConverter.ToUInt32(buffer, offset); offset += 4;
                header.mBuildVersionNumber = BitConverter.ToUInt32(buffer, offset); offset += 4;
                header.mGameState = (GameState)BitConverter.ToUInt32(buffer, offset); offset += 4;
                header.mSessionState = (SessionState)BitConverter.ToUInt32(buffer, offset); offset += 4;
                header.mRaceState = (RaceState)BitConverter.ToUInt32(buffer, offset); offset += 4;
            }

            /// <summary>
            /// Reads byteLength bytes from offset 0 twice and returns them only if both reads match
            /// byte for byte, so a frame the sim is rewriting mid-read is not used. Returns null
            /// when the map is closed, the view is shorter than byteLength or frameSize, byteLength
            /// is not positive, or a read comes back short.
            /// </summary>
            public test ReadFile_2_Buffer(int byteLength)
            {
                if (ViewStr.Length < byteLength || ViewStr.Length < frameSize || byteLength <= 0 || !isOpen)
                {
                    return null;
                }
                byte[] buffer = new byte[byteLength];
                ViewStr.Position = 0;
                if (ViewStr.Read(buffer, 0, byteLength) != byteLength)
                    return null;

                byte[] buffer2 = new byte[byteLength];
                ViewStr.Position = 0;
                if (ViewStr.Read(buffer2, 0, byteLength) != byteLength)
                    return null;

                // Example: if the first read catches the old speed bytes and the second catches
                // the new ones, the arrays differ there and the whole read is repeated until two
                // consecutive reads agree.
                bool retry = false;
                for (int i = 0; i < buffer.Length; i++)
                {
                    if (buffer[i] != buffer2[i])
                    {
                        retryCount++;
                        retry = true;
                        break;
                    }
                }
                if (retry)
                    return ReadFile_2_Buffer(byteLength);

                test data = new test();
                data.buffer = buffer;
                return data;
            }
            /// <summary>
            /// Decodes a frame into data field by field in a fixed order, using either the given
            /// buffer or a fresh checked 8192-byte read. Returns false without touching data when
            /// no read is possible or the buffer is shorter than a frame. Every offset step must
            /// match the sim's layout exactly, because one wrong step shifts every later field.
            /// </summary>
            public bool CastData(ref SlightlyMad_extended data, byte[] ReadBuffer = null)
            {
                if (ReadBuffer is null)
                {
                    var data2 = ReadFile_2_Buffer(frameSize);
                    if (data2 is null)
                    {
                        return false;
                    }

                    ReadBuffer = data2.buffer;
                }
                if (ReadBuffer.Length < frameSize)
                {
                    return false;
                }

                int offset = 0;
                // BitConverter reads in the machine's byte order; the header fields decoded here
                // repeat what GetHeader reads in live mode.
                data.header.mVersion = BitConverter.ToUInt32(ReadBuffer, offset); offset += 4;
                data.header.mBuildVersionNumber = BitConverter.ToUInt32(ReadBuffer, offset); offset += 4;
                data.header.mGameState = (GameState)BitConverter.ToUInt32(ReadBuffer, offset); offset += 4;
                data.header.mSessionState = (SessionState)BitConverter.ToUInt32(ReadBuffer, offset); offset += 4;
                data.header.mRaceState = (RaceState)BitConverter.ToUInt32(ReadBuffer, offset); offset += 4;

                // The viewed slot and the participant count follow the 20-byte header, so
                // participant records start at byte 28.
                data.mViewedParticipantIndex = BitConverter.ToInt32(ReadBuffer, offset); offset += 4;
                data.mNumParticipants = BitConverter.ToInt32(ReadBuffer, offset); offset += 4;

                // A new array is made on every call, so a frame replaces the previous frame's
                // participant array instead of changing it.
                data.mParticipantInfo = new ParticipantInfo[STORED_PARTICIPANTS_MAX];
                byte[] temp = new byte[STRING_LENGTH_MAX];
                int tempLen = STRING_LENGTH_MAX;
                // Each record is 100 bytes: a 1-byte active flag, a 67-byte step covering the
                // 64-byte name and three more bytes, then eight 4-byte values. The 64 records span
                // bytes 28 to 6427.
                for (int i = 0; i < STORED_PARTICIPANTS_MAX; i++)
                {
                    data.mParticipantInfo[i] = new ParticipantInfo
                    {
                        mIsActive = BitConverter.ToBoolean(ReadBuffer, offset)
                    };
                    offset += 1;
                    // Names go through the shared temp buffer and are decoded by
                    // Misc.UTF8_Array_2_String over the full 64 bytes.
                    Array.Copy(ReadBuffer, offset, temp, 0, tempLen);
                    data.mParticipantInfo[i].mName = Misc.UTF8_Array_2_String(temp, 0, tempLen);
                    offset += 67;

                    data.mParticipantInfo[i].mWorldPosition.one = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                    data.mParticipantInfo[i].mWorldPosition.two = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                    data.mParticipantInfo[i].mWorldPosition.three = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                    data.mParticipantInfo[i].mCurrentLapDistance = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                    data.mParticipantInfo[i].mRacePosition = BitConverter.ToUInt32(ReadBuffer, offset); offset += 4;
                    data.mParticipantInfo[i].mLapsCompleted = BitConverter.ToUInt32(ReadBuffer, offset); offset += 4;
                    data.mParticipantInfo[i].mCurrentLap = BitConverter.ToUInt32(ReadBuffer, offset); offset += 4;
                    data.mParticipantInfo[i].mCurrentSector = BitConverter.ToInt32(ReadBuffer, offset); offset += 4;
                }
                // The four unfiltered inputs start at byte 6428, right after the last participant
                // record.
                data.mUnfilteredThrottle = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mUnfilteredBrake = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mUnfilteredSteering = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mUnfilteredClutch = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;

                // The strings here start at byte 6444, each taking a full 64 bytes. Together with
                // the lap count and track length, this block ends at byte 6708.
                Array.Copy(ReadBuffer, offset, temp, 0, tempLen);
                data.mCarName = Misc.UTF8_Array_2_String(temp, 0, tempLen);
                offset += STRING_LENGTH_MAX;
                Array.Copy(ReadBuffer, offset, temp, 0, tempLen);
                data.mCarClassName = Misc.UTF8_Array_2_String(temp, 0, tempLen);
                offset += STRING_LENGTH_MAX;
                data.mLapsInEvent = BitConverter.ToUInt32(ReadBuffer, offset); offset += 4;

                Array.Copy(ReadBuffer, offset, temp, 0, tempLen);
                data.mTrackLocation = Misc.UTF8_Array_2_String(temp, 0, tempLen);
                offset += STRING_LENGTH_MAX;
                Array.Copy(ReadBuffer, offset, temp, 0, tempLen);
                data.mTrackVariation = Misc.UTF8_Array_2_String(temp, 0, tempLen);
                offset += STRING_LENGTH_MAX;
                data.mTrackLength = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;

                // Boolean fields take four bytes each, but ToBoolean tests only the first of them.
                data.mLapInvalidated = BitConverter.ToBoolean(ReadBuffer, offset); offset += 4;
                data.mBestLapTime = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mLastLapTime = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mCurrentTime = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mSplitTimeAhead = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mSplitTimeBehind = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mSplitTime = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mEventTimeRemaining = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mPersonalFastestLapTime = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mWorldFastestLapTime = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mCurrentSector1Time = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mCurrentSector2Time = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mCurrentSector3Time = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mFastestSector1Time = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mFastestSector2Time = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mFastestSector3Time = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mPersonalFastestSector1Time = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mPersonalFastestSector2Time = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mPersonalFastestSector3Time = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mWorldFastestSector1Time = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mWorldFastestSector2Time = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mWorldFastestSector3Time = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                // Enum fields are cast straight from the 4-byte value, so an unknown number
                // becomes an unnamed enum value instead of failing.
                data.mHighestFlagColour = (FlagColours)BitConverter.ToUInt32(ReadBuffer, offset); offset += 4;
                data.mHighestFlagReason = (FlagReason)BitConverter.ToUInt32(ReadBuffer, offset); offset += 4;
                data.mPitMode = (PitMode)BitConverter.ToUInt32(ReadBuffer, offset); offset += 4;
                data.mPitSchedule = (PitStopSchedule)BitConverter.ToUInt32(ReadBuffer, offset); offset += 4;
                data.mCarFlags = (CarFlags)BitConverter.ToUInt32(ReadBuffer, offset); offset += 4;
                data.mOilTempCelsius = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mOilPressureKPa = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mWaterTempCelsius = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mWaterPressureKPa = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mFuelPressureKPa = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mFuelLevel = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mFuelCapacity = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mSpeed = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mRpm = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mMaxRPM = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;

                data.mBrake = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mThrottle = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mClutch = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mSteering = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mGear = BitConverter.ToInt32(ReadBuffer, offset); offset += 4;
                data.mNumGears = BitConverter.ToInt32(ReadBuffer, offset); offset += 4;
                data.mOdometerKM = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mAntiLockActive = BitConverter.ToBoolean(ReadBuffer, offset); offset += 4;
                data.mLastOpponentCollisionIndex = BitConverter.ToInt32(ReadBuffer, offset); offset += 4;
                data.mLastOpponentCollisionMagnitude = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;


                data.mBoostActive = BitConverter.ToBoolean(ReadBuffer, offset); offset += 4;
                data.mBoostAmount = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;

                // Seven three-float vectors follow, 84 bytes in all, each in component order one,
                // two, three.
                data.mOrientation.one = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mOrientation.two = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mOrientation.three = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mLocalVelocity.one = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mLocalVelocity.two = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mLocalVelocity.three = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mWorldVelocity.one = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mWorldVelocity.two = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mWorldVelocity.three = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;


                data.mAngularVelocity.one = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mAngularVelocity.two = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mAngularVelocity.three = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mLocalAcceleration.one = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mLocalAcceleration.two = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mLocalAcceleration.three = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mWorldAcceleration.one = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mWorldAcceleration.two = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mWorldAcceleration.three = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mExtentsCentre.one = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mExtentsCentre.two = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mExtentsCentre.three = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;


                // Per-wheel flags and terrain take 4 bytes each, in front-left, front-right,
                // rear-left, rear-right order.
                data.mTyreFlagsew_Front_Left = (TyreFlags)BitConverter.ToUInt32(ReadBuffer, offset); offset += 4;
                data.mTyreFlagsew_Front_Right = (TyreFlags)BitConverter.ToUInt32(ReadBuffer, offset); offset += 4;
                data.mTyreFlagsew_Rear_Left = (TyreFlags)BitConverter.ToUInt32(ReadBuffer, offset); offset += 4;
                data.mTyreFlagsew_Rear_Right = (TyreFlags)BitConverter.ToUInt32(ReadBuffer, offset); offset += 4;

                data.mTerrain_Front_Left = (TerrainMaterials)BitConverter.ToUInt32(ReadBuffer, offset); offset += 4;
                data.mTerrain_Front_Right = (TerrainMaterials)BitConverter.ToUInt32(ReadBuffer, offset); offset += 4;
                data.mTerrain_Rear_Left = (TerrainMaterials)BitConverter.ToUInt32(ReadBuffer, offset); offset += 4;
                data.mTerrain_Rear_Right = (TerrainMaterials)BitConverter.ToUInt32(ReadBuffer, offset); offset += 4;


                // Sixteen per-wheel groups follow, each 16 bytes in the same wheel order, from
                // byte 7020 to byte 7275.
                data.mTyreY.FrontLeft = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mTyreY.FrontRight = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mTyreY.RearLeft = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mTyreY.RearRight = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mTyreRPS.FrontLeft = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mTyreRPS.FrontRight = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mTyreRPS.RearLeft = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mTyreRPS.RearRight = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mTyreSlipSpeed.FrontLeft = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mTyreSlipSpeed.FrontRight = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mTyreSlipSpeed.RearLeft = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mTyreSlipSpeed.RearRight = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mTyreTemp.FrontLeft = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mTyreTemp.FrontRight = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mTyreTemp.RearLeft = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mTyreTemp.RearRight = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mTyreGrip.FrontLeft = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mTyreGrip.FrontRight = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mTyreGrip.RearLeft = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mTyreGrip.RearRight = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mTyreHeightAboveGround.FrontLeft = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mTyreHeightAboveGround.FrontRight = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mTyreHeightAboveGround.RearLeft = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mTyreHeightAboveGround.RearRight = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mTyreLateralStiffness.FrontLeft = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mTyreLateralStiffness.FrontRight = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mTyreLateralStiffness.RearLeft = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mTyreLateralStiffness.RearRight = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mTyreWear.FrontLeft = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mTyreWear.FrontRight = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mTyreWear.RearLeft = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mTyreWear.RearRight = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mBrakeDamage.FrontLeft = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mBrakeDamage.FrontRight = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mBrakeDamage.RearLeft = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mBrakeDamage.RearRight = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mSuspensionDamage.FrontLeft = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mSuspensionDamage.FrontRight = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mSuspensionDamage.RearLeft = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mSuspensionDamage.RearRight = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mBrakeTempCelsius.FrontLeft = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mBrakeTempCelsius.FrontRight = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mBrakeTempCelsius.RearLeft = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mBrakeTempCelsius.RearRight = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;

                data.mTyreTreadTemp.FrontLeft = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mTyreTreadTemp.FrontRight = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mTyreTreadTemp.RearLeft = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mTyreTreadTemp.RearRight = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;

                data.mTyreLayerTemp.FrontLeft = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mTyreLayerTemp.FrontRight = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mTyreLayerTemp.RearLeft = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mTyreLayerTemp.RearRight = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;

                data.mTyreCarcassTemp.FrontLeft = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mTyreCarcassTemp.FrontRight = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mTyreCarcassTemp.RearLeft = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mTyreCarcassTemp.RearRight = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;

                data.mTyreRimTemp.FrontLeft = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mTyreRimTemp.FrontRight = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mTyreRimTemp.RearLeft = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mTyreRimTemp.RearRight = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;

                data.mTyreInternalAirTemp.FrontLeft = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mTyreInternalAirTemp.FrontRight = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mTyreInternalAirTemp.RearLeft = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mTyreInternalAirTemp.RearRight = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;

                // The last ten fields end at byte 7316, inside the 8192-byte frame; the bytes
                // after that are not decoded.
                data.mCrashState = (CrashDamageState)BitConverter.ToUInt32(ReadBuffer, offset); offset += 4;
                data.mAeroDamage = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mEngineDamage = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mAmbientTemperature = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mTrackTemperature = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mRainDensity = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mWindSpeed = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mWindDirectionX = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mWindDirectionY = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;
                data.mCloudBrightness = BitConverter.ToSingle(ReadBuffer, offset); offset += 4;

                return true;

            }
        }

        /// <summary>
        /// The first 20 bytes of every frame, as GetHeader and CastData decode them.
        /// </summary>
        private struct Header
        {
            public uint mVersion;
            public uint mBuildVersionNumber;
            public GameState mGameState;
            public SessionState mSessionState;
            public RaceState mRaceState;
        };
        /// <summary>
        /// Values cast from the header's game-state field. The loop processes frames only in
        /// INGAME_PLAYING (2) and arms a reset on INGAME_RESTARTING (4).
        /// </summary>
        private enum GameState
        {
            EXITED = 0,
            FRONT_END,
            INGAME_PLAYING,
            INGAME_PAUSED,
            INGAME_RESTARTING,
            INGAME_REPLAY,
            MAX
        };
        /// <summary>
        /// FORMATION_LAP (4) and RACE (5) are merged by ProcessData into a single session numbered
        /// 5.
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
        };
        /// <summary>
        /// States above RACING (FINISHED onward) end a race; going from any of them back to RACING
        /// triggers a reset.
        /// </summary>
        private enum RaceState
        {
            INVALID = 0,
            NOT_STARTED,
            RACING,
            FINISHED,
            DISQUALIFIED,
            RETIRED,
            DNF,
            RACESTATE_MAX
        };
        /// <summary>
        /// Decoded form of one 100-byte participant record. mCurrentLap is compared with the stored
        /// lap count to detect a finished lap, and ProcessData subtracts 1 from mRacePosition to
        /// get a 0-based order.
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
        };
        private enum Nationalities
        {
            None = 0
        };
        /// <summary>
        /// The decoded frame. Its fields appear in the order CastData reads them, but the byte
        /// layout comes only from CastData's offsets; this struct's own memory layout plays no part
        /// in parsing.
        /// </summary>
        private struct SlightlyMad_extended
        {
            public Header header;
            public int mViewedParticipantIndex;
            public int mNumParticipants;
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
            public FlagColours mHighestFlagColour;
            public FlagReason mHighestFlagReason;
            public PitMode mPitMode;
            public PitStopSchedule mPitSchedule;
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

            public CrashDamageState mCrashState;
            public float mAeroDamage;
            public float mEngineDamage;

            public float mAmbientTemperature;
            public float mTrackTemperature;
            public float mRainDensity;
            public float mWindSpeed;
            public float mWindDirectionX;
            public float mWindDirectionY;
            public float mCloudBrightness;
        };

        #region custom structs for parsing shared memory data

        /// <summary>
        /// Three consecutive floats in frame order. ProcessData passes world positions to
        /// CarCoordinates as (three, one, two) and uses component two of mOrientation as a heading
        /// in radians.
        /// </summary>
        private struct threeFloats
        {
            public float one;
            public float two;
            public float three;
        };

        /// <summary>
        /// Four per-wheel values in frame order: front-left, front-right, rear-left, rear-right.
        /// </summary>
        private struct Wheel
        {
            public float FrontLeft;
            public float FrontRight;
            public float RearLeft;
            public float RearRight;
        }

        /// <summary>
        /// Bit flags tested with HasFlag; ProcessData reads only SPEED_LIMITER, for the pit limiter
        /// LED.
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
        /// Of these values, ProcessData checks only IN_GARAGE, which turns off the left and right
        /// proximity LEDs.
        /// </summary>
        private enum PitMode
        {
            NONE = 0,
            DRIVING_INTO_PITS,
            IN_PIT,
            DR_OUT_OF_PITS,
            IN_GARAGE,
            DR_OUT_OF_GARAGE,
            MAX
        }

        private enum PitStopSchedule
        {
            NONE = 0,
            STANDARD,
            DRIVE_THROUGH,
            STOP_GO,
            MAX
        }

        [Flags]
        private enum TyreFlags
        {
            ATTACHED = (1 << 0),
            INFLATED = (1 << 1),
            IS_ON_GROUND = (1 << 2),
        }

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
            TERRAIN_MAX = 35
        }
        /// <summary>
        /// Each named colour drives one FIA flag output. The frame carries a single colour, so at
        /// most one of the seven flag outputs is true per update.
        /// </summary>
        private enum FlagColours
        {
            NONE = 0,
            GREEN,
            BLUE,
            WHITE_FINAL_LAP,
            YELLOW,
            DOUBLE_YELLOW,
            BLACK,
            CHEQUERED,
            MAX
        }
        private enum FlagReason
        {
            FLAG_REASON_NONE = 0,
            FLAG_REASON_SOLO_CRASH,
            FLAG_REASON_VEHICLE_CRASH,  FLAG_REASON_VEHICLE_OBSTRUCTION,
            FLAG_REASON_MAX
        }
        private enum CrashDamageState
        {
            NONE = 0,
            OFFTRACK,
            LARGE_PROP,
            SPINNING,
            ROLLING,
            CRASH_MAX
        }
        private enum CurrentSector
        {
            INVALID = 0,
            START = 1,
            S_1 = 2,
            S_2 = 3,
            FINISH = 4,
            STOP = 5,
            SECTOR_MAX = 6
        }
        #endregion

        /// <summary>
        /// Turns the decoded frame into GlobalSimData updates in a fixed order: time limit, session
        /// naming, player slot, car and track setup, energy setup, driver list sync, clock,
        /// per-driver laps, positions, then player telemetry. Early returns leave refreshLCD false,
        /// so the loop does not publish that pass. It may call Reset itself when the remaining time
        /// jumps up during a race.
        /// </summary>
        private void ProcessData()
        {
            // During racing, a time limit that Reset did not find is picked up once it appears in
            // range, that is, above 0 and below 90000 seconds.
            if (data.header.mRaceState == RaceState.RACING)
            {
                // When the limit is already known, a remaining time above the last one seen, with
                // a known last one, means the clock went back, for example from 1200 to 1800, so
                // everything resets.
                if (Unlimited_Time == true && data.mEventTimeRemaining > 0 && data.mEventTimeRemaining < 90000)
                {
                    // With a lap count as well, the race length carries both laps and time.
                    if (data.mLapsInEvent > 0)
                        GlobalSimData.SetRaceLength(new RaceLength((int)data.mLapsInEvent, new CustomTimes(data.mEventTimeRemaining, false, 3)));
                    else
                        GlobalSimData.SetRaceLength(new RaceLength(new CustomTimes(data.mEventTimeRemaining, false, 3)));
                    TLeftAtStart = data.mEventTimeRemaining;
                    Unlimited_Time = false;
                }
                else if (TimeLeft < data.mEventTimeRemaining && TimeLeft != 0)
                    Reset();
            }
            // Session names are refreshed after a reset (SessionID 0) or whenever the race state
            // is not RACING, so a frame taken mid-race cannot rename the session.
            if (SessionID == 0 || data.header.mRaceState != RaceState.RACING)
            {
                // Moving from formation lap to race keeps SessionID 5 and the name Race, so the
                // switch does not count as a new session and car and track are not published
                // again.
                if (SessionID != (int)data.header.mSessionState &&
                    !(data.header.mSessionState == SessionState.FORMATION_LAP && SessionID == (int)SessionState.RACE))
                {
                    // Clearing this makes the car, track and session publish below run again for
                    // the new session.
                    isLaodedP_best = false;
                    SessionID = (int)data.header.mSessionState;
                    if (data.header.mSessionState == SessionState.INVALID)
                        this.Session = "INVALID";
                    else if (data.header.mSessionState == SessionState.PRACTICE)
                        this.Session = "Practice";
                    else if (data.header.mSessionState == SessionState.TEST)
                        this.Session = "Test";
                    else if (data.header.mSessionState == SessionState.QUALIFY)
                        this.Session = "Qualy";
                    else if (data.header.mSessionState == SessionState.FORMATION_LAP)
                    {
                        this.Session = "Race";
                        SessionID = 5;
                    }
                    else if (data.header.mSessionState == SessionState.RACE)
                        this.Session = "Race";
                    else if (data.header.mSessionState == SessionState.TIME_ATTACK)
                        this.Session = "Time Attack";
                    else if (SessionID < 0 || SessionID >= (int)SessionState.MAX)
                        this.Session = "Unknown";
                }
            }

            // Until the player is known, the viewed slot is adopted if it lies inside the
            // participant count; otherwise the pass ends early.
            if (MyCar_idx < 0)
            {
                if (data.mViewedParticipantIndex >= 0 && data.mViewedParticipantIndex < data.mNumParticipants)
                {
                    MyCar_idx = data.mViewedParticipantIndex;
                }
                else
                {
                    return;
                }
            }

            // Publishes car, class, track (as location followed by the variation in brackets) and
            // session once per session. CarName must be set here before Load_CarEnergy runs below,
            // because that lookup matches on it.
            if (isLaodedP_best == false)
            {
                this.CarName = data.mCarName; this.CarClass = data.mCarClassName; this.TrackName = data.mTrackLocation + " [" + data.mTrackVariation + "]";
                GlobalSimData.CarTrackSessionChange(this.simID.ToString(), this.CarName, this.TrackName, this.Session, "");
                isLaodedP_best = true;
                GlobalSimData.SetCarName(this.CarName);
                GlobalSimData.SetCarClassName(this.CarClass);
                GlobalSimData.SetSessionName(this.Session);
                GlobalSimData.SetTrackName(this.TrackName);
            }

            // One-time energy setup per reset. Push2Pass_Active is cleared so the first boost drop
            // starts a fresh activation.
            if (isKersChecked == false)
            {
                Push2Pass_Active = false;
                EnergyObject = Load_CarEnergy();

                if (EnergyObject.MaxEnergy > 0)
                {
                    if (EnergyObject.hasPush2Pass == true)
                    {
                        // With push-to-pass the reference starts at MaxEnergy divided by the
                        // number of activations, for example 100 / 10 gives 10, and the full count
                        // is shown.
                        Old_Kers = EnergyObject.MaxEnergy / EnergyObject.Push2Pass_Max;
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Push2Pass, new CustomInt(EnergyObject.Push2Pass_Left, false));
                    }
                    else
                        Old_Kers = data.mBoostAmount;
                }
                else if (data.mBoostAmount > 0)
                {
                    // With no configured budget but a car that reports boost, the budget becomes
                    // 100, matching the /100 scaling of the battery bars below.
                    EnergyObject.MaxEnergy = 100;
                    Old_Kers = data.mBoostAmount;
                }

                isKersChecked = true;
            }

            // Sync step 1: find each stored driver again by name among the active slots below
            // mNumParticipants and update its currentIndex; the first matching slot wins. Drivers
            // not found are collected first and removed afterwards, both here and from
            // GlobalSimData, because a Dictionary cannot be changed while it is being enumerated.
            List<int> OutDrivers = new List<int>();
            foreach (var idData in currentCarDataDict)
            {
                bool found = false;
                for (int i = 0; i < data.mParticipantInfo.Length; i++)
                {
                    if (i >= data.mNumParticipants)
                        break;
                    if (data.mParticipantInfo[i].mIsActive == true && idData.Value.mName == data.mParticipantInfo[i].mName)
                    {
                        idData.Value.currentIndex = i;
                        found = true;
                        break;
                    }
                }
                if (found == false)
                    OutDrivers.Add(idData.Key);
            }
            foreach (var driverID in OutDrivers)
            {
                GlobalSimData.RemoveDriver(driverID);
                currentCarDataDict.Remove(driverID);
            }

            // Sync step 2: every active slot not claimed by a stored driver gets a new driver ID.
            // It takes its own slot number when that ID is free, otherwise the lowest free ID from
            // 0 to 199, and it is skipped if all 200 are taken. Example: slot 3 joins while ID 3
            // belongs to a driver now in slot 5 and IDs 0 to 2 are taken, so it gets ID 4 if that
            // is free.
            for (int i = 0; i < data.mParticipantInfo.Length; i++)    //add more cars if there are any
            {
                if (i >= data.mNumParticipants)
                    break;
                if (data.mParticipantInfo[i].mIsActive == true)
                {
                    bool found = false;
                    foreach (var idData in currentCarDataDict)
                    {
                        if (idData.Value.currentIndex == i)
                        {
                            found = true;
                            break;
                        }
                    }
                    if (found == false)
                    {
                        int newKey = -1;

                        if (currentCarDataDict.ContainsKey(i) == false)
                        {
                            newKey = i;
                        }
                        else
                        {
                            for (int j = 0; j < 200; j++)
                            {
                                if (currentCarDataDict.ContainsKey(j) == false)
                                {
                                    newKey = j;
                                    break;
                                }
                            }
                        }
                        if (newKey >= 0)
                        {
                            CarData originalData = new CarData();
                            originalData.currentIndex = i;
                            originalData.mName = data.mParticipantInfo[originalData.currentIndex].mName;
                            currentCarDataDict.Add(newKey, originalData);

                            // New drivers are registered with their completed laps and the track
                            // length in meters, then given their name.
                            GlobalSimData.AddDriver(newKey, (int)data.mParticipantInfo[originalData.currentIndex].mLapsCompleted, data.mTrackLength, PersonalBestData.Unit.meters, 5);
                            GlobalSimData.AddorUpdate_Drivers_InfoDict(newKey, KeyShort.Name, data.mParticipantInfo[originalData.currentIndex].mName);
                        }
                    }
                }
            }

            // Nothing further is done until the player's driver ID is among the tracked drivers.
            if (!currentCarDataDict.ContainsKey(MyCar_idx))
            {
                return;
            }

            // The player ID is pushed only when it differs from the one GlobalSimData already
            // holds.
            if (GlobalSimData.GetPlayerID() != MyCar_idx)
                GlobalSimData.SetPlayerID(MyCar_idx);
            // currIdx is the player's participant slot in this frame, which can differ from the
            // player's ID once cars have left or joined.
            int currIdx = currentCarDataDict[MyCar_idx].currentIndex;

            // If the viewed car is not the player's slot, the frame is not about the player. In a
            // race session this also sets isSimulating, which stops processing until the next
            // Reset.
            if (data.mViewedParticipantIndex != currIdx)
            {
                if (SessionID == 5)
                {
                    isSimulating = true;
                }
                return;
            }
            // Race clock: Elapsedtime grows by the change in the player's mCurrentTime each frame;
            // for example, 12.40 to 12.45 adds 0.05.
            if (data.header.mSessionState == SessionState.RACE)
            {
                if (data.mCurrentTime > 0)
                {
                    if (data.mCurrentTime > OldLapTime)
                    {
                        // The first rising value marks the race start, so every driver's lap start
                        // is set to 0 and first lap times can be measured.
                        if (OldLapTime == 0.0)
                        {
                            GlobalSimData.RaceStart();
                            foreach (int id in currentCarDataDict.Keys)
                            {
                                currentCarDataDict[id].LapStartET = 0;
                            }
                        }
                        UpdateDelta = (data.mCurrentTime - OldLapTime);
                        Elapsedtime += UpdateDelta;
                        OldLapTime = data.mCurrentTime;
                    }

                    else if (data.mParticipantInfo[currIdx].mLapsCompleted + 1 > GlobalSimData.GetDriversLapCount(MyCar_idx))
                    {
                        // This branch runs when the clock did not rise and a completed lap is not
                        // yet counted. The step is the rest of the old lap plus the new lap's
                        // time: last lap 90.00, old 89.98 and current 0.03 add 0.05.
                        UpdateDelta = (data.mLastLapTime - OldLapTime);
                        UpdateDelta += data.mCurrentTime;
                        Elapsedtime += UpdateDelta;
                        OldLapTime = data.mCurrentTime;
                    }
                    else if (data.mCurrentTime < OldLapTime)
                    {
                        // The same step applies when the clock went back without a change in the
                        // lap count.
                        UpdateDelta = (data.mLastLapTime - OldLapTime);
                        UpdateDelta += data.mCurrentTime;
                        Elapsedtime += UpdateDelta;
                        OldLapTime = data.mCurrentTime;
                    }

                    else if (data.mCurrentTime == OldLapTime)
                    {
                        // An unchanged clock means the frame holds no new data, so returning here
                        // skips publishing for this pass.
                        return;
                    }
                }
            }
            else
            {
                // Outside races the clock comes from the remaining time, which counts only when
                // above 0 and below 600000 seconds. UpdateDelta is the signed change, negative
                // while the clock counts down.
                if (data.mEventTimeRemaining > 0)
                {
                    if (data.mEventTimeRemaining < 600000)
                    {
                        UpdateDelta = (data.mEventTimeRemaining - TimeLeft);
                        TimeLeft = data.mEventTimeRemaining;
                        // Elapsedtime is the drop since TLeftAtStart, so 1800 at the start and
                        // 1500 now gives 300. With no start value captured yet, the first in-range
                        // value becomes the start and Elapsedtime is left as it is.
                        if (TLeftAtStart > 0)
                        {
                            Elapsedtime = TLeftAtStart - TimeLeft;
                        }
                        else
                            TLeftAtStart = TimeLeft;
                    }
                }
                else
                {
                    // With no remaining time left, the clock is zeroed.
                    TimeLeft = 0;
                    Elapsedtime = 0;
                }
            }


            // Per-driver lap and live timing. The dictionary lookups rely on
            // GlobalSimData.GetDriverIDs matching currentCarDataDict's keys, which the sync steps
            // keep in step; a missing key would throw and be caught by the loop.
            bool refreshSingleThings = false;
            foreach (int driverID in GlobalSimData.GetDriverIDs())
            {
                int mPIS_idx = currentCarDataDict[driverID].currentIndex;
                int currDrivLapCount = GlobalSimData.GetDriversLapCount(driverID);
                int currDrivSector = GlobalSimData.GetDriversInSector(driverID);
                // A lap is complete when the participant's current lap number is above the lap
                // count GlobalSimData holds for that driver.
                if (currDrivLapCount < (int)data.mParticipantInfo[mPIS_idx].mCurrentLap)
                {
                    CustomTimes lapTime;
                    // Lap time is the time since the lap start minus half the last frame step,
                    // placing the line crossing midway between frames. Elapsed 95.10, start 5.00
                    // and step 0.04 give 90.08, and the next lap then starts at 95.08. An unknown
                    // start gives an empty time.
                    if (currentCarDataDict[driverID].LapStartET >= 0)
                        lapTime = new CustomTimes(Elapsedtime - currentCarDataDict[driverID].LapStartET - UpdateDelta / 2f, false, 3);
                    else
                        lapTime = new CustomTimes();
                    refreshSingleThings = true;
                    GlobalSimData.AddLap(driverID, lapTime, (int)data.mParticipantInfo[mPIS_idx].mLapsCompleted, Confirmed.LapAndFinalSectorConfirmed);

                    currentCarDataDict[driverID].LapStartET = Elapsedtime - UpdateDelta / 2f;
                }

                // Invalidation applies only to the player and only once the lap distance is
                // positive, so a flag left over from the previous lap does not mark the new lap at
                // the line.
                bool invalidated = false;
                if (driverID == GlobalSimData.GetPlayerID() && data.mParticipantInfo[mPIS_idx].mCurrentLapDistance > 0 && data.mLapInvalidated)
                {
                    invalidated = data.mLapInvalidated;
                }
                CustomTimes time;
                // Live lap time is simply the time since the lap start, empty while that start is
                // unknown.
                if (currentCarDataDict[driverID].LapStartET >= 0)
                    time = new CustomTimes(Elapsedtime - currentCarDataDict[driverID].LapStartET, invalidated, 1);
                else
                    time = new CustomTimes();
                PitState pitState = PitState.None;

                // Lap fraction is the absolute lap distance over the track length; for example,
                // 2500 m on a 5000 m track gives 0.5.
                float Lap_lc = Math.Abs(data.mParticipantInfo[mPIS_idx].mCurrentLapDistance) / data.mTrackLength;
                if (Lap_lc < 0)
                    Lap_lc = 0;

                // Pit state is always None here; a true result from GlobalSimData asks for the
                // position refresh below.
                if (GlobalSimData.UpdateCurrentLapTime(driverID, time, data.mParticipantInfo[mPIS_idx].mCurrentSector /*sector_ID*/, Lap_lc, pitState, true))
                    refreshSingleThings = true;
            }

            // Positions are recomputed when GlobalSimData holds fewer positions than the frame's
            // participant count, or when any driver changed during this pass.
            if (GlobalSimData.GetPosCount() < data.mNumParticipants || refreshSingleThings == true)
            {
                if (data.header.mSessionState == SessionState.RACE)
                {
                    GlobalSimData.UpdatePositionsRaceStyle(null);
                    GlobalSimData.UpdateGapsRaceStyle(1);
                }
                else if (data.header.mSessionState == SessionState.FORMATION_LAP)
                {
                    // During a formation lap the order comes straight from the sim's race
                    // positions, which are 1-based in the frame and 0-based here, so position 1
                    // becomes 0.
                    ConcurrentDictionary<int, int> raceCarIndexes = new ConcurrentDictionary<int, int>();
                    foreach (int driverID in GlobalSimData.GetDriverIDs())
                    {
                        int mPIS_idx = currentCarDataDict[driverID].currentIndex;
                        raceCarIndexes[driverID] = (int)data.mParticipantInfo[mPIS_idx].mRacePosition - 1;
                    }
                    GlobalSimData.UpdatePositionsOverallAbsolut(raceCarIndexes);
                }
                else
                {
                    // All other non-race sessions are ordered and gapped qualifying style.
                    GlobalSimData.UpdatePositionsQualyStyle();
                    GlobalSimData.UpdateGapsQualyStyle();
                }
            }

            // Fuel amount is capacity times the level fraction, for example 100 × 0.45 = 45, sent
            // along with the player's lap number, lap fraction and raw level.
            GlobalSimData.UpdateFuel(data.mFuelCapacity * data.mFuelLevel, (int)data.mParticipantInfo[currIdx].mCurrentLap, data.mParticipantInfo[currIdx].mCurrentLapDistance / data.mTrackLength, data.mFuelLevel);

            // Proximity check against all other cars, skipped while in the garage.
            if (data.mPitMode != PitMode.IN_GARAGE)
            {
                {
                    var map1 = data.mParticipantInfo[currIdx].mWorldPosition.three;
                    var map2 = data.mParticipantInfo[currIdx].mWorldPosition.one;
                    var map3 = data.mParticipantInfo[currIdx].mWorldPosition.two;
                    // CarCoordinates is built from world position components in the order three,
                    // one, two, the same for the player and every other car.
                    CoordinateSystem.CarCoordinates myCar = new CoordinateSystem.CarCoordinates(map1, map2, map3);

                    // Orientation component two is converted from radians to degrees and turned by
                    // -90; for example, 1.5708 rad becomes 90 and then 0.
                    myCar.Angle = Convert.ToSingle(data.mOrientation.two * 57.29577951308232);
                    myCar.Angle -= 90;
                    List<CoordinateSystem.CarCoordinates> carList = new List<CoordinateSystem.CarCoordinates>();
                    // Other cars are taken from every slot below mNumParticipants except the
                    // player's, whether active or not.
                    for (int i = 0; i < data.mNumParticipants; i++)
                    {
                        if (i == currIdx)
                            continue;
                        map1 = data.mParticipantInfo[i].mWorldPosition.three;
                        map2 = data.mParticipantInfo[i].mWorldPosition.one;
                        map3 = data.mParticipantInfo[i].mWorldPosition.two;

                        CoordinateSystem.CarCoordinates next = new CoordinateSystem.CarCoordinates(map1, map2, map3);
                        carList.Add(next);
                    }
                    CoordinateSystem.CheckCarLeftAndRight(myCar, carList);

                }
            }
            else
            {
                // In the garage both side LEDs are forced off.
                GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.Car_Left, false);
                GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.Car_Right, false);
            }

            // Raw pedal and steering values from the frame are published unchanged for the bars.
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Throttle_Bar, data.mThrottle);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Brake_Bar, data.mBrake);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Clutch_Bar, data.mClutch);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Steering_D_Bar, data.mSteering);

            // RPM and gear come straight from the frame.
            GlobalSimData.UpdateRPM(data.mRpm, true);
            GlobalSimData.UpdateGear(data.mGear);

            // The pit limiter LED follows the SPEED_LIMITER bit of the car flags.
            GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.PitLimiter, data.mCarFlags.HasFlag(CarFlags.SPEED_LIMITER));

            // Speed is passed in meters per second for GlobalSimData to convert.
            GlobalSimData.UpdateSpeedMeterPerSecond(data.mSpeed);


            // Pressures are published in kPa, the unit the frame uses.
            GlobalSimData.UpdatePressure(KeyShort.OilPress, Unit_Pressure.kPa, data.mOilPressureKPa);
            GlobalSimData.UpdatePressure(KeyShort.FuelPress, Unit_Pressure.kPa, data.mFuelPressureKPa);
            GlobalSimData.UpdatePressure(KeyShort.WaterPress, Unit_Pressure.kPa, data.mWaterPressureKPa);


            // Temperatures are already in degrees Celsius in the frame.
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.OilTemp, data.mOilTempCelsius);
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.WaterTemp, data.mWaterTempCelsius);
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.TrackTemp, data.mTrackTemperature);
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.AirTemp, data.mAmbientTemperature);

            GlobalSimData.UpdateTemperatureCelsius(KeyShort.FLBrakeTemp, data.mBrakeTempCelsius.FrontLeft);
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.FRBrakeTemp, data.mBrakeTempCelsius.FrontRight);
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.RLBrakeTemp, data.mBrakeTempCelsius.RearLeft);
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.RRBrakeTemp, data.mBrakeTempCelsius.RearRight);

            GlobalSimData.UpdateTemperatureCelsius(KeyShort.FLTyretemp, data.mTyreTemp.FrontLeft);
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.FRTyretemp, data.mTyreTemp.FrontRight);
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.RLTyretemp, data.mTyreTemp.RearLeft);
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.RRTyretemp, data.mTyreTemp.RearRight);

            // Wear is published as 1 minus the frame value: wear 0.2 gives 80 for the number and
            // 0.8 for the bar.
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_FL, new CustomDouble((1 - data.mTyreWear.FrontLeft) * 100));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_FR, new CustomDouble((1 - data.mTyreWear.FrontRight) * 100));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_RL, new CustomDouble((1 - data.mTyreWear.RearLeft) * 100));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_RR, new CustomDouble((1 - data.mTyreWear.RearRight) * 100));

            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_FL_Bar, new CustomDouble(1 - data.mTyreWear.FrontLeft));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_FR_Bar, new CustomDouble(1 - data.mTyreWear.FrontRight));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_RL_Bar, new CustomDouble(1 - data.mTyreWear.RearLeft));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_RR_Bar, new CustomDouble(1 - data.mTyreWear.RearRight));

            // Energy tracking runs only when the car has a positive budget from Energy.ini or from
            // the boost fallback.
            if (EnergyObject.MaxEnergy > 0)
            {
                // A boost drop counts as usage. The first drop while push-to-pass is idle spends
                // one activation and shows ON.
                if (Old_Kers > data.mBoostAmount)
                {
                    Kers_Used += (Old_Kers - data.mBoostAmount);
                    if (EnergyObject.hasPush2Pass == true && Push2Pass_Active == false)
                    {
                        EnergyObject.Push2Pass_Left -= 1;
                        Push2Pass_Active = true;
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Push2Pass, "ON");
                    }
                }
                else if (Old_Kers < data.mBoostAmount && Push2Pass_Active == true)
                {
                    // Boost rising again ends the activation and shows the remaining count.
                    Push2Pass_Active = false;
                    if (EnergyObject.hasPush2Pass == true)
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Push2Pass, new CustomInt(EnergyObject.Push2Pass_Left, false));
                }

                // Available energy is the budget minus all usage since Reset; a budget of 100 with
                // 30 used gives 70 and 0.7.
                Old_Kers = data.mBoostAmount;
                Kers_Avail = EnergyObject.MaxEnergy - Kers_Used;
                Kers_percent = Kers_Avail / EnergyObject.MaxEnergy;


                // The raw boost amount is shown with two decimals, and the bars divide it by 100.
                Bat_Lvl = data.mBoostAmount;
                // Kers_Used is zeroed only in Reset, so these used and left values accumulate from
                // the last reset.
                E_LapUsed = Kers_Used;
                E_LapUsed_Percent = Kers_Used / EnergyObject.MaxEnergy;
                E_LapLeft = (int)Kers_Avail;
                E_LapLeft_Percent = Kers_Avail / EnergyObject.MaxEnergy;

                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Bat_Lvl, new CustomDouble(Bat_Lvl, false, 2));
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Bat_Lvl_Bar, new CustomDouble(Bat_Lvl / 100));
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Kers_Bar, new CustomDouble(Bat_Lvl / 100));
                // The available energy is rounded to a whole number for display.
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Kers, new CustomInt(Convert.ToInt32(Kers_Avail)));
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_LapUsed, new CustomDouble(E_LapUsed_Percent * 100, false, 2));
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_LapLeft, new CustomDouble(E_LapLeft_Percent * 100, false, 2));
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_LapUsed_Bar, E_LapUsed_Percent);
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_LapLeft_Bar, E_LapLeft_Percent);
            }
            else
            {
                // Without a budget, the values are zeroed here and nothing is published.
                Kers_percent = 0;
                Bat_Lvl = 0;
                E_LapUsed = 0;
                E_LapUsed_Percent = 0;
                E_LapLeft = 0;
                E_LapLeft_Percent = 0;
            }


            // Time left counts only above 0 and below 90000 seconds; otherwise it is 0.
            if (data.mEventTimeRemaining > 0 && data.mEventTimeRemaining < 90000)
            {
                TimeLeft = data.mEventTimeRemaining;
            }
            else
            {
                TimeLeft = 0;
            }

            // Elapsed time is always published, while time left is published only once a limit is
            // known.
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Elapsedtime, new CustomTimes(Elapsedtime, false, 1));
            if (Unlimited_Time == false)
                GlobalSimData.UpdateTimeLeft(new CustomTimes(TimeLeft, false, 1));

            // Each flag output is true only when the frame's single colour matches it.
            GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlackFlag, data.mHighestFlagColour == FlagColours.BLACK);
            GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlueFlag, data.mHighestFlagColour == FlagColours.BLUE);
            GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.YellowFlag, data.mHighestFlagColour == FlagColours.YELLOW);
            GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.DoubleYellow, data.mHighestFlagColour == FlagColours.DOUBLE_YELLOW);
            GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.GreenFlag, data.mHighestFlagColour == FlagColours.GREEN);
            GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.WhiteFlag, data.mHighestFlagColour == FlagColours.WHITE_FINAL_LAP);
            GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.ChequeredFlag, data.mHighestFlagColour == FlagColours.CHEQUERED);

            // The ABS LED follows the frame. Wheel lockups are judged from speed and the four
            // wheel rotation rates.
            GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.ABS_Active, data.mAntiLockActive);
            GlobalSimData.WheelLockups(data.mSpeed, data.mTyreRPS.FrontLeft, data.mTyreRPS.FrontRight, data.mTyreRPS.RearLeft, data.mTyreRPS.RearRight);
            // Reaching this line is what lets the loop publish the pass and mark the connection
            // Connected.
            refreshLCD = true;
        }

        /// <summary>
        /// Starts tracking afresh from the current frame. It drops all driver records, clears
        /// GlobalSimData, restores default units and car size, resets session and clock state, and
        /// re-arms the one-time setup in ProcessData. It reads data, so it must run after the frame
        /// has been decoded.
        /// </summary>
        private void Reset()
        {
            originalCarDataDict = new Dictionary<int, CarData>();
            currentCarDataDict = new Dictionary<int, CarData>();
            GlobalSimData.Clear(3, true);
            GlobalSimData.SetOriginalFuelUnit(Unit_Fuel.Liters, 0.75);
            CoordinateSystem.SetCarDimensions(2.0f, 4.4f);
            isSimulating = false;
            isLaodedP_best = false;
            isKersChecked = false;
            SessionID = 0;
            this.Session = "Unknown";
            TimeLeft = 0;
            Elapsedtime = 0;
            OldLapTime = 0;
            Kers_Used = 0;

            // The player slot comes from the viewed index when it lies inside the participant
            // count; otherwise it is -1 and ProcessData waits for a valid one.
            if (data.mViewedParticipantIndex >= 0 && data.mViewedParticipantIndex < data.mNumParticipants)
                MyCar_idx = data.mViewedParticipantIndex;
            else
                MyCar_idx = -1;

            // A remaining time from 0 up to just below 600000 seconds counts as a timed event.
            // Anything else is treated as unlimited, and ProcessData picks up the limit later once
            // racing starts.
            if (data.mEventTimeRemaining >= 0 && data.mEventTimeRemaining < 600000)
            {
                TLeftAtStart = data.mEventTimeRemaining;
                Unlimited_Time = false;
                GlobalSimData.SetRaceLength(new RaceLength(new CustomTimes(data.mEventTimeRemaining, false, 3)));
            }
            else
            {
                TLeftAtStart = 0;
                Unlimited_Time = true;
            }
            // A positive lap count also sets a lap-based race length.
            if (data.mLapsInEvent > 0)
                GlobalSimData.SetRaceLength(new RaceLength((int)data.mLapsInEvent));

            // Gear count and maximum RPM are published only when plausible: more than 0 gears and
            // more than 500 RPM.
            if (data.mNumGears > 0)
            {
                GlobalSimData.SetMaxGear(data.mNumGears);
            }
            if (data.mMaxRPM > 500)
            {
                GlobalSimData.SetMaxRPM(data.mMaxRPM);
            }

            // The flag is cleared last, so a Reset that throws part way runs again on the next
            // pass.
            this.reset = false;
        }

        /// <summary>
        /// Looks up the car's energy budget in Energy.ini under this sim's car data folder. The
        /// first section whose Car key equals CarName decides the result, and a missing file or no
        /// matching section returns a fresh CarEnergy.
        /// </summary>
        private CarEnergy Load_CarEnergy()
        {
            string filename = GlobalSimData.GetCarDataPath() + this.simID.ToString() + @"\Energy.ini";
            string eString;
            CarEnergy energy = new CarEnergy();

            if (File.Exists(filename))
            {
                IniParser.Model.IniData data = parser.ReadFile(filename);
                foreach (var section in data.Sections)
                {
                    if (section.Keys.ContainsKey("Car") && section.Keys["Car"] == this.CarName)
                    {
                        if (section.Keys.ContainsKey("Push2Pass") && section.Keys.ContainsKey("MaxEnergy"))
                        {
                            // When both Push2Pass and MaxEnergy are given, push-to-pass is enabled
                            // only if both parse to positive values, with every activation still
                            // available. A parse failure zeroes the budget and disables
                            // push-to-pass.
                            try
                            {
                                eString = section.Keys["Push2Pass"];
                                // Invariant culture means a value such as 85.5 parses with a
                                // decimal point on any system locale.
                                energy.Push2Pass_Max = Convert.ToInt32(eString, System.Globalization.CultureInfo.InvariantCulture);
                                eString = section.Keys["MaxEnergy"];
                                energy.MaxEnergy = Convert.ToDouble(eString, System.Globalization.CultureInfo.InvariantCulture);

                                if (energy.Push2Pass_Max > 0 && energy.MaxEnergy > 0)
                                {
                                    energy.hasPush2Pass = true;
                                    energy.Push2Pass_Left = energy.Push2Pass_Max;
                                }
                                break;
                            }
                            catch { energy.hasPush2Pass = false; energy.MaxEnergy = 0; energy.Push2Pass_Max = 0; break; }
                        }
                        else if (section.Keys.ContainsKey("MaxEnergy"))
                        {
                            // When only MaxEnergy is given, it is parsed as a whole number, so a
                            // value like 85.5 fails and the budget becomes 0.
                            try
                            {
                                eString = section.Keys["MaxEnergy"];
                                energy.MaxEnergy = Convert.ToInt32(eString, System.Globalization.CultureInfo.InvariantCulture);
                                break;
                            }
                            catch { energy.MaxEnergy = 0; break; }
                        }
                        else
                            break;
                    }
                }
            }
            return energy;
        }
    }
}
