/*
 * Follows Rennsport's CSV telemetry log while the game process runs and pushes each new row into
 * GlobalSimData for display. The constructor runs the whole polling loop. GetData picks the newest
 * telemetry file through GetCSV and parses its metadata and channel list with GetHeader.
 * ProcessData then handles only the rows appended since the last poll, which GetLines finds by
 * keeping a byte offset in the shared Header. Both readers work on a temporary copy of the file,
 * and a change of car, track, session or timeline calls Reset so the next row registers the driver
 * again.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using global::Race_Hub_Scripts.Services.Helpers;
using System.IO;
using global::Race_Hub_Scripts.Services;
using System.Text;
using global::Race_Hub_Scripts.Services.SimData;
using System.Globalization;

namespace Assets.Race_Hub_Scripts.Services.SimData.GameClasses
{
    public class Rennsport
    {
        /// <summary>
        /// Set when a lap is booked. While it is set, rows still above 90% lap distance count as
        /// the tail of the finished lap and are skipped.
        /// </summary>
        private bool lapAdded = false;
        /// <summary>
        /// True from Reset until the first row is processed. That row registers the driver and the
        /// car, track and session names again.
        /// </summary>
        private bool isReset = false;

        /// <summary>
        /// Set by ProcessData when a row touched displayed data. The constructor then fires
        /// OnSimDataUpdated and clears it.
        /// </summary>
        bool refreshLCD = false;

        /// <summary>
        /// Metadata of one telemetry CSV, plus the read position and lap timing state that GetLines
        /// and ProcessData keep for that file.
        /// </summary>
        class Header
        {
            public DateTime startDateTime;

            public string eventName;
            public string sessionName;
            public string driverName;
            public int driverNumber;
            public string CarName;
            public double CarWeight;
            public string trackName;
            public double trackSize;

            /// <summary>
            /// Byte offset of the next unread row. GetHeader sets it just past the channel line,
            /// and GetLines moves it past each complete line it returns.
            /// </summary>
            public long streamPosition;
            /// <summary>
            /// Channel names in column order. ProcessData uses a row only if it splits into exactly
            /// this many fields.
            /// </summary>
            public string[] varNames;
            /// <summary>
            /// Column index per LED event, filled by GetHeader from the channel names.
            /// </summary>
            public Dictionary<LED_EventNew, int> indexDictLED;
            /// <summary>
            /// Column index per data key. ProcessData indexes it directly, so a key missing here
            /// throws KeyNotFoundException there.
            /// </summary>
            public Dictionary<KeyShort, int> indexDictData;
            public int lpDistMeterIndex;
            public int lpDistPercentIndex;
            public int lpValidIndex;
            public int simTimeIndex;
            public int elapsedTimeTimeIndex;
            /// <summary>
            /// Elapsed time at which the current lap began. Lap and running times are elapsedTime
            /// minus this.
            /// </summary>
            public double lpStart;
            /// <summary>
            /// First set from the first data frame in GetHeader, then from every processed row.
            /// CompareSession uses this and elapsedTime to tell a continuation from a restart.
            /// </summary>
            public double simTime;
            public double elapsedTime;
        }

        string saveNameSession;
        string saveNameCar;
        string saveNameTrack;
        string formName;

        private Sim_ID simID = Sim_ID.Rennsport;

        /// <summary>
        /// Time of the last poll that refreshed the display. The pause timeout is measured from it.
        /// </summary>
        private DateTime lastReceivedDate;
        /// <summary>
        /// Write time of lastFilePath when that path was first picked. GetCSV withholds the path
        /// until the file's write time differs from this.
        /// </summary>
        private DateTime lastFileUpdate;
        private string lastFilePath;

        private SimTickUtil simTickUtil = new SimTickUtil();

        /// <summary>
        /// Single fixed driver slot used for every GlobalSimData call.
        /// </summary>
        private int playerID = 1;

        private Header header;
        private string csvFullPath;

        /// <summary>
        /// Write time of csvFullPath taken just before the last successful read. GetData skips the
        /// file while its write time still equals this.
        /// </summary>
        DateTime lastUpdate;

        /// <summary>
        /// Counts rows whose field count differs from the channel count. The empty piece after the
        /// final line break is not counted.
        /// </summary>
        int dataStrErrorCount;

        /// <summary>
        /// GetLines trims text to end on \r\n, so when Environment.NewLine is \r\n the split ends
        /// with one empty element.
        /// </summary>
        string[] seperatorNewLine = { Environment.NewLine };
        char[] seperatorField = { ';' };
        /// <summary>
        /// Incremented in GetLines whenever the unread block had to be realigned at its start or
        /// its end.
        /// </summary>
        int wrongStartOffsetCount;
        int wrongendOffsetCount;

        /// <summary>
        /// Blocks for as long as SimConnect reports the game process running, polling once per
        /// tick. Connection state goes from Initializing to Connected or Paused, then to Off when
        /// the loop ends.
        /// </summary>
        public Rennsport(List<string> ProcessNames)
        {
            GlobalData.SetConnectionState(ConnectionState.Initializing);

            // Tyre pressures arrive in kPa and are passed to UpdatePressure with that unit; Bar is
            // the unit chosen here.
            GlobalSimData.ChangePressureUnit(Unit_Pressure.Bar);

            lastReceivedDate = DateTime.Now;

            // Clears GlobalSimData and sets isReset, so the first row read registers the driver.
            Reset();

            while (SimConnect.SimRunning(ProcessNames, simID))
            {
                // Paces the loop through SimTickUtil before each read attempt.
                simTickUtil.NewTickSleep();

                if (GetData())
                {
                    if (refreshLCD)
                    {
                        if (GlobalData.ConnectionInfo != ConnectionState.Connected)
                        {
                            GlobalData.SetConnectionState(ConnectionState.Connected);
                        }

                        // Only polls that produced a refresh reset the pause timer.
                        lastReceivedDate = DateTime.Now;

                        GlobalSimData.OnSimDataUpdated();
                        refreshLCD = false;

                    }
                    else if (GlobalData.ConnectionInfo != ConnectionState.Paused && DateTime.Now - lastReceivedDate > GlobalData.pauseTimeOut)
                    {
                        GlobalData.SetConnectionState(ConnectionState.Paused);
                    }
                }
                else
                {
                    // With no new rows for longer than GlobalData.pauseTimeOut, the state drops to
                    // Paused once. The next refreshing poll sets Connected again.
                    if (GlobalData.ConnectionInfo != ConnectionState.Paused && DateTime.Now - lastReceivedDate > GlobalData.pauseTimeOut)
                    {
                        GlobalData.SetConnectionState(ConnectionState.Paused);
                    }
                    // Extra 15 ms back-off on top of the tick sleep while the file has nothing
                    // new.
                    System.Threading.Thread.Sleep(15);
                }
            }

            GlobalData.SetConnectionState(ConnectionState.Off);
            // The csv folders are removed only if a second SimRunning check also reports the game
            // gone.
            if (!SimConnect.SimRunning(ProcessNames, simID))
            {
                DeleteCSVs();
            }
        }

        /// <summary>
        /// Returns the csv\Telemetry.csv path in the telemetry subfolder with the newest last-write
        /// time. It returns null when the telemetry directory is missing or the file has not been
        /// written since its path was first picked. On the poll where a new folder first wins, its
        /// write time goes into lastFileUpdate, the comparison matches, and null is returned. After
        /// the game writes again, the times differ and the path is returned on that poll and every
        /// later one. lastFileUpdate is only refreshed when the path changes.
        /// </summary>
        private string GetCSV()
        {
            string dirPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Rennsport\Saved\Telemetry\";
            string csvSubDir = @"\csv\Telemetry.csv";
            if (!Directory.Exists(dirPath)) return null;

            string[] subDirs = Directory.GetDirectories(dirPath, "*", SearchOption.TopDirectoryOnly);
            // The default DateTime is the minimum, so the first existing folder always wins the
            // first comparison. On a tie, the folder met earlier is kept.
            DateTime lastCreationTime = new DateTime();
            string lastSubDir = "";
            foreach (var subDir in subDirs)
            {
                DateTime time = Directory.GetLastWriteTime(subDir);
                if (lastCreationTime < time)
                {
                    lastCreationTime = time;
                    lastSubDir = subDir;
                }
            }

            // GetDirectories returns paths without a trailing separator, which is why csvSubDir
            // starts with a backslash.
            string fullPath = lastSubDir + csvSubDir;

            if (lastFilePath != fullPath)
            {
                lastFileUpdate = File.GetLastWriteTime(fullPath);
                lastFilePath = fullPath;
            }

            if (lastFileUpdate == File.GetLastWriteTime(fullPath))
            {
                return null;
            }
            else
            {
                return fullPath;
            }
        }

        /// <summary>
        /// Deletes the csv folder inside each telemetry subfolder, recursively, and only when
        /// auto-delete is enabled for this sim. A folder that cannot be deleted, for example one
        /// still in use, is skipped silently and the loop moves on.
        /// </summary>
        void DeleteCSVs()
        {
            if (GlobalData.GetAutoDeleteState(simID) != is_enabled.Enabled)
            {
                ErrorInformer.AddMessageWithTrace(simID.ToString() + ", Auto Delete CSVs is Off ", "Rennsport @ 164");
                return;
            }
            ErrorInformer.AddMessageWithTrace(simID.ToString() + ", start Deleting CSVs ", "Rennsport @ 168");

            string dirPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Rennsport\Saved\Telemetry\";
            string csvSubDir = @"csv\";
            if (!Directory.Exists(dirPath)) return;

            string[] subDirs = Directory.GetDirectories(dirPath, "*", SearchOption.TopDirectoryOnly);
            foreach (var subDir in subDirs)
            {
                var fullPath = Misc.AddDirSlash(subDir) + csvSubDir;

                if (Directory.Exists(fullPath))
                {
                    try
                    {
                        Directory.Delete(fullPath, true);
                    }
                    catch { }
                }
            }

            ErrorInformer.AddMessageWithTrace(simID.ToString() + ", finished Deleting CSVs ", "Rennsport @ 186");
        }

        /// <summary>
        /// Returns true only when ProcessData applied at least one row. A changed path first has
        /// its header parsed, and the old file's pending rows are flushed with the old header. The
        /// new header then replaces the old one, or starts a fresh session through Reset when
        /// CompareSession says the files differ.
        /// </summary>
        private bool GetData()
        {
            string fullpath = GetCSV();
            if (fullpath == null) return false;

            // Any path other than the one being followed is treated as a new log file.
            if (fullpath != csvFullPath)
            {
                Header newHeader = GetHeader(fullpath);
                // A file without a Channels line yet gives no header. The path is tried again on
                // later polls, because csvFullPath is still the old one.
                if (newHeader == null) return false;

                if (header != null)
                {
                    // This must run before header and csvFullPath are replaced. ProcessData reads
                    // through both, so the rows left in the old file are applied with the old
                    // column layout.
                    if (lastUpdate != File.GetLastWriteTime(csvFullPath))
                    {
                        ProcessData(); //lets process old one 
                    }
                    // Reset sets header to null, which is why the assignment below has to follow
                    // it.
                    if (!CompareSession(newHeader, header))
                    {
                        Reset();
                    }
                }

                header = newHeader;
                csvFullPath = fullpath;

            }
            if (header == null && GetHeader(csvFullPath) != null) return false;

            // Nothing new since the last read. lastUpdate is the default after Reset, so a fresh
            // file always passes here.
            if (lastUpdate == File.GetLastWriteTime(csvFullPath)) return false;


            return ProcessData();
        }

        /// <summary>
        /// Applies every complete row from GetLines in file order and returns whether any row
        /// refreshed the display. A row where the lap number changes only books the lap. Any other
        /// row updates lap time, fuel, gear, RPM, speed, aids, tyres and LEDs. Numbers are parsed
        /// with the invariant culture. A malformed field throws from Convert, and no code in this
        /// class catches it.
        /// </summary>
        private bool ProcessData()
        {

            string[] dataStrLines = GetLines();
            if (dataStrLines == null)
            {
                return false;
            }
            else if (dataStrLines.Length == 0)
            {
                return false;
            }

            refreshLCD = false;

            for (int j = 0; j < dataStrLines.Length; j++)
            {
                string[] dataLine = dataStrLines[j].Split(seperatorField);

                if (dataLine.Length != header.varNames.Length)
                {
                    // The empty string after the final \r\n splits into a single field, so it is
                    // skipped without counting as an error.
                    if (dataLine.Length > 1)//Not only last new line char
                    {
                        dataStrErrorCount++;
                    }

                    continue;
                }

                if (lapAdded)
                {
                    // After crossing the line, rows at, say, 0.97 still belong to the old lap and
                    // are skipped. The first row at 0.9 or below clears lapAdded and is processed.
                    if (Convert.ToDouble(dataLine[header.lpDistPercentIndex], CultureInfo.InvariantCulture) > 0.9)
                    {
                        refreshLCD = true;
                        continue;
                    }
                    else
                    {
                        lapAdded = false;
                    }
                }

                // Lap Number is parsed with the current culture, unlike the other columns.
                int lapNr = Convert.ToInt32(dataLine[header.indexDictData[KeyShort.Laps]]);


                // Runs once after each Reset, using the first usable row. The driver is added with
                // lapNr - 1 as the lap index and the track length in meters from the header.
                if (isReset)
                {
                    ErrorInformer.AddMessageWithTrace("isReset: " + isReset, "Rennsport @285");

                    saveNameCar = Misc.CustomReplaceCharacter(header.CarName, false, "_", true, false);
                    saveNameTrack = Misc.CustomReplaceCharacter(header.trackName, false, "_", true, false);
                    saveNameSession = Misc.CustomReplaceCharacter(header.sessionName, false, "_", true, false);

                    GlobalSimData.CarTrackSessionChange(formName, saveNameCar, saveNameTrack, saveNameSession);
                    GlobalSimData.AddDriver(playerID, Convert.ToInt32(dataLine[header.indexDictData[KeyShort.Laps]]) - 1, header.trackSize, PersonalBestData.Unit.meters);
                    GlobalSimData.SetPlayerID(playerID);
                    GlobalSimData.SetCarName(header.CarName);
                    GlobalSimData.SetSessionName(header.sessionName);
                    GlobalSimData.SetTrackName(header.trackName);

                    isReset = false;
                }
                // The stored lap count is compared with the file's lap number to detect a lap
                // change.
                int currentLapNr = GlobalSimData.GetDriversLapCount(playerID);

                header.elapsedTime = Convert.ToDouble(dataLine[header.indexDictData[KeyShort.Elapsedtime]], CultureInfo.InvariantCulture);
                header.simTime = Convert.ToDouble(dataLine[header.simTimeIndex], CultureInfo.InvariantCulture);

                // Any difference books a lap, including a lower lap number. The row that triggers
                // it updates no other telemetry.
                if (lapNr != currentLapNr)
                {
                    // For example, lpStart 120.5 and elapsed time 212.25 give a lap time of 91.75
                    // s, kept to 3 decimals.
                    CustomTimes lapTime = new CustomTimes(header.elapsedTime - header.lpStart, false, 3);


                    GlobalSimData.AddLap(playerID, lapTime, lapNr - 1, Confirmed.LapAndFinalSectorConfirmed, false);
                    // The new lap is timed from this row's elapsed time.
                    header.lpStart = header.elapsedTime;

                    // Makes the following rows above 90% distance count as the tail of this lap.
                    lapAdded = true;
                    refreshLCD = true;
                }
                else
                {

                    // Convert.ToBoolean accepts only "True" or "False" text, ignoring case.
                    // Anything else throws FormatException.
                    bool lp_isValid = Convert.ToBoolean(dataLine[header.lpValidIndex]);
                    double distPercent = Convert.ToDouble(dataLine[header.lpDistPercentIndex], CultureInfo.InvariantCulture);



                    // Running time since lpStart. The lap's validity flag is passed inverted.
                    CustomTimes elapsedTime = new CustomTimes(header.elapsedTime - header.lpStart, !lp_isValid);

                    // Also carries the fraction of the lap completed.
                    GlobalSimData.UpdateCurrentLapTime(playerID, elapsedTime, 1, distPercent);

                    // Fuel is in liters, matching the unit set in Reset, and is tied to the
                    // current lap index and lap fraction.
                    GlobalSimData.UpdateFuel(Convert.ToDouble(dataLine[header.indexDictData[KeyShort.Fuel]], CultureInfo.InvariantCulture), lapNr - 1, distPercent);

                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Elapsedtime, new CustomTimes(header.elapsedTime));

                    GlobalSimData.UpdateGear(Convert.ToInt32(dataLine[header.indexDictData[KeyShort.Gear]], CultureInfo.InvariantCulture), "");
                    GlobalSimData.UpdateRPM(Convert.ToDouble(dataLine[header.indexDictData[KeyShort.RPM]], CultureInfo.InvariantCulture));
                    GlobalSimData.UpdateSpeedMeterPerSecond(Convert.ToDouble(dataLine[header.indexDictData[KeyShort.SPD]], CultureInfo.InvariantCulture));

                    // Brake Bias arrives as a fraction. For example, 0.56 is stored as 56.0 with
                    // one decimal.
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.BBias, new CustomDouble(Convert.ToDouble(dataLine[header.indexDictData[KeyShort.BBias]], CultureInfo.InvariantCulture) * 100, false, 1));

                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.ABS, new CustomInt(Convert.ToInt32(dataLine[header.indexDictData[KeyShort.ABS]], CultureInfo.InvariantCulture), false));
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.TC, new CustomInt(Convert.ToInt32(dataLine[header.indexDictData[KeyShort.TC]], CultureInfo.InvariantCulture), false));

                    // Pressures go in as kPa, and UpdatePressure gets the unit with each value.
                    GlobalSimData.UpdatePressure(KeyShort.FLTyrePress, Unit_Pressure.kPa, Convert.ToDouble(dataLine[header.indexDictData[KeyShort.FLTyrePress]], CultureInfo.InvariantCulture));
                    GlobalSimData.UpdatePressure(KeyShort.FRTyrePress, Unit_Pressure.kPa, Convert.ToDouble(dataLine[header.indexDictData[KeyShort.FRTyrePress]], CultureInfo.InvariantCulture));
                    GlobalSimData.UpdatePressure(KeyShort.RLTyrePress, Unit_Pressure.kPa, Convert.ToDouble(dataLine[header.indexDictData[KeyShort.RLTyrePress]], CultureInfo.InvariantCulture));
                    GlobalSimData.UpdatePressure(KeyShort.RRTyrePress, Unit_Pressure.kPa, Convert.ToDouble(dataLine[header.indexDictData[KeyShort.RRTyrePress]], CultureInfo.InvariantCulture));

                    // Middle tread wear per corner, taken as read. These feed the bar entries with
                    // 0 decimals.
                    CustomDouble wFL = new CustomDouble(Convert.ToDouble(dataLine[header.indexDictData[KeyShort.Wear_FL]], CultureInfo.InvariantCulture), false, 0);
                    CustomDouble wFR = new CustomDouble(Convert.ToDouble(dataLine[header.indexDictData[KeyShort.Wear_FR]], CultureInfo.InvariantCulture), false, 0);
                    CustomDouble wRL = new CustomDouble(Convert.ToDouble(dataLine[header.indexDictData[KeyShort.Wear_RL]], CultureInfo.InvariantCulture), false, 0);
                    CustomDouble wRR = new CustomDouble(Convert.ToDouble(dataLine[header.indexDictData[KeyShort.Wear_RR]], CultureInfo.InvariantCulture), false, 0);

                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_FL_Bar, wFL);
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_FR_Bar, wFR);
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_RL_Bar, wRL);
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_RR_Bar, wRR);


                    // The same wear scaled by 100 for the numeric entries. For example, 0.87
                    // becomes 87.
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_FL, new CustomInt(wFL.val * 100));
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_FR, new CustomInt(wFR.val * 100));
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_RL, new CustomInt(wRL.val * 100));
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_RR, new CustomInt(wRR.val * 100));


                    // LED states come from boolean text columns, located through indexDictLED.
                    GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.PitLimiter, Convert.ToBoolean(dataLine[header.indexDictLED[LED_EventNew.PitLimiter]]));
                    GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.ABS_Active, Convert.ToBoolean(dataLine[header.indexDictLED[LED_EventNew.ABS_Active]]));
                    GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.TC_Active, Convert.ToBoolean(dataLine[header.indexDictLED[LED_EventNew.TC_Active]]));


                    refreshLCD = true;
                }

            }

            // True if any row refreshed data or was skipped as a lap-tail row.
            return refreshLCD;
        }

        /// <summary>
        /// Returns the complete lines from header.streamPosition to the last \r\n in the file, or
        /// null when there is nothing to read. The read uses a copy named csvFullPath plus
        /// "_bak.csv". A partly written final line is left for the next poll. On success,
        /// streamPosition moves past the returned text and lastUpdate takes the write time read
        /// before the copy.
        /// </summary>
        private string[] GetLines()
        {
            if (header == null) return null;
            if (!File.Exists(csvFullPath)) return null;

            DateTime time;
            string tempDataFilePath = csvFullPath + "_bak.csv";
            try
            {
                // The write time is read before copying. A write that lands between the two calls
                // then ends up in the copy while lastUpdate keeps the older time, so the next poll
                // reads again and finds only what streamPosition has not passed.
                time = File.GetLastWriteTime(csvFullPath);
                File.Copy(csvFullPath, tempDataFilePath, true);
            }
            catch
            {
                // The copy can fail while the game holds the file. The poll then counts as having
                // no data.
                return null;
            }

            string[] dataStrLines;
            using (BinaryReader b = new BinaryReader(File.Open(tempDataFilePath, FileMode.Open, FileAccess.Read, FileShare.Read)))
            {
                // Nothing new to read. This returns before lastUpdate is set and before the copy
                // is deleted.
                if (header.streamPosition >= b.BaseStream.Length)
                {
                    return null;
                }

                // streamPosition should sit just after a line break, so the two bytes before it
                // must be \r\n.
                b.BaseStream.Position = header.streamPosition - 2;
                byte[] bytes = b.ReadBytes(2);
                string text = Encoding.UTF8.GetString(bytes, 0, bytes.Length);

                if (text != "\r\n")
                {
                    wrongStartOffsetCount++;
                    // Realigns to the last \r\n in the up to 1000 bytes before the offset. For
                    // example, with streamPosition 5000 the window starts at 4000. If the last
                    // \r\n is found at index 940, the offset becomes 4000 + 942 = 4942.
                    long numBytesToRead = Math.Min(header.streamPosition, 1000);
                    long seekTo = header.streamPosition - numBytesToRead;


                    b.BaseStream.Position = seekTo;
                    bytes = b.ReadBytes((int)(numBytesToRead));
                    text = Encoding.UTF8.GetString(bytes, 0, bytes.Length);


                    int lastIdx = text.LastIndexOf("\r\n");
                    // With no \r\n found, or one only at index 0, the offset is left as it was.
                    if (lastIdx > 0)
                    {
                        string fixed_text = text.Substring(0, lastIdx + 2);

                        long fixerStreamPos = seekTo + fixed_text.Length;

                        header.streamPosition = fixerStreamPos;
                    }

                }


                b.BaseStream.Position = header.streamPosition;
                bytes = b.ReadBytes((int)(b.BaseStream.Length - b.BaseStream.Position));
                text = Encoding.UTF8.GetString(bytes, 0, bytes.Length);
                // An unread block that does not end in \r\n has a final line still being written,
                // so it is cut back to the last complete line.
                if (bytes.Length < 2 || Encoding.UTF8.GetString(bytes, bytes.Length - 2, 2) != "\r\n")
                {
                    wrongendOffsetCount++;
                    int lastIdx = text.LastIndexOf("\r\n");
                    if (lastIdx > 0)
                    {
                        string fixed_text = text.Substring(0, lastIdx + 2);

                        text = fixed_text;
                    }
                    else
                    {
                        // No complete line yet. streamPosition is unchanged, so the partial line
                        // is read again on a later poll.
                        return null;
                    }
                }

                dataStrLines = text.Split(seperatorNewLine, StringSplitOptions.None);
                // Advanced past the kept text only, so the next read starts at the trimmed-off
                // partial line.
                long temp = header.streamPosition + text.Length;
                header.streamPosition = temp;
            }

            lastUpdate = time;

            try
            {
                // A failed delete is ignored, and the next File.Copy overwrites the temporary
                // file.
                File.Delete(tempDataFilePath);
            }
            catch { }

            return dataStrLines;
        }

        /// <summary>
        /// Treats the new file as the same session only when every identity field matches and its
        /// first frame's sim time, elapsed time and start date all come later than the old header's
        /// values. Any mismatch, or a null header, returns false and leads to Reset.
        /// </summary>
        private bool CompareSession(Header headerNew, Header headerOld)
        {
            if (headerNew == null || headerOld == null) return false;

            if (headerNew.CarName != headerOld.CarName) return false;

            if (headerNew.CarWeight != headerOld.CarWeight) return false;

            if (headerNew.driverName != headerOld.driverName) return false;

            if (headerNew.driverNumber != headerOld.driverNumber) return false;

            if (headerNew.eventName != headerOld.eventName) return false;

            if (headerNew.sessionName != headerOld.sessionName) return false;

            if (headerNew.trackName != headerOld.trackName) return false;

            if (headerNew.trackSize != headerOld.trackSize) return false;

            // The old header's simTime is the last processed row's value. For example, a new file
            // starting at 300 s after an old file that reached 450 s counts as a restart.
            if (headerNew.simTime <= headerOld.simTime) return false;

            if (headerNew.elapsedTime <= headerOld.elapsedTime) return false;

            if (headerNew.startDateTime <= headerOld.startDateTime) return false;

            return true;
        }

        /// <summary>
        /// Parses a copy of the file for its metadata, column layout, data start offset and first
        /// frame. It returns null when the file is missing, the copy fails, or no Channels line
        /// exists yet. Key/value lines before the channel line fill the session fields. The channel
        /// names map to column indices, and the first frame sets the starting times.
        /// </summary>
        private Header GetHeader(string fullFilePath)
        {
            if (!File.Exists(fullFilePath)) return null;

            string tempDataFilePath = fullFilePath + "_bak.csv";

            try
            {
                File.Copy(fullFilePath, tempDataFilePath, true);
            }
            catch
            { return null; }
            Header header = new Header();


            string session_dateString = "01/01/2000";
            string session_timeString = "00:00:00";
            long streamPos = 0;
            using (FileStream fs = File.OpenRead(tempDataFilePath))
            {
                // A UTF-8 byte order mark is 3 bytes that ReadLine does not return, so it is added
                // to the offset here.
                if (fs.Length >= 3 && fs.ReadByte() == 0xEF && fs.ReadByte() == 0xBB && fs.ReadByte() == 0xBF)
                {
                    streamPos = 3;
                }
            }
            string lineChannelNames = null;
            string lineLastFrame = null;

            using (TextReader reader = File.OpenText(tempDataFilePath))
            {
                string text;
                while ((text = reader.ReadLine()) != null)
                {
                    // The offset is counted in UTF-8 bytes, plus 2 for a \r\n ending on each line.
                    streamPos += Encoding.UTF8.GetByteCount(text) + 2;
                    string[] splittedStr = Misc.CustomSplitString(text, seperatorField, true);
                    if (splittedStr.Length < 1)
                    {
                        //Should not happen
                        continue;
                    }
                    else if (splittedStr.Length == 1)
                    {
                        // A lone "Channels:" line marks the end of the metadata. The next line
                        // holds the column names, and the one after it is the first data frame.
                        if (splittedStr[0] == "Channels:")
                        {
                            lineChannelNames = reader.ReadLine();
                            streamPos += Encoding.UTF8.GetByteCount(lineChannelNames) + 2;

                            // This frame is not added to streamPos, so GetLines returns it again
                            // as its first row.
                            lineLastFrame = reader.ReadLine();
                            break;
                        }

                        continue;
                    }

                    switch (splittedStr[0])
                    {
                        case "Channels:":
                            continue;
                        case "Event date:":
                            session_dateString = splittedStr[1].Trim();
                            continue;
                        case "Event time:":
                            session_timeString = splittedStr[1].Trim();
                            continue;
                        case "Event name:":
                            header.eventName = splittedStr[1].Trim();
                            continue;
                        case "Session name:":
                            header.sessionName = splittedStr[1].Trim();
                            continue;
                        case "Driver:":
                            header.driverName = splittedStr[1].Trim();
                            continue;
                        case "Number:":
                            header.driverNumber = Convert.ToInt32(splittedStr[1]);
                            continue;
                        case "Vehicle:":
                            // For example, "Car X (1250 kg)" gives CarName "Car X" and CarWeight
                            // 1250. A parenthesis at index 0 leaves both fields unset.
                            int ind1 = splittedStr[1].LastIndexOf("(");
                            int ind2 = splittedStr[1].LastIndexOf(")");
                            if (ind1 > 0)
                            {
                                header.CarName = splittedStr[1].Substring(0, ind1).Trim();
                                if (ind2 > ind1)
                                {
                                    string[] temp = splittedStr[1].Substring(ind1 + 1, ind2 - ind1 - 1).Split(' ');
                                    header.CarWeight = Convert.ToDouble(temp[0], CultureInfo.InvariantCulture);
                                    //is in kg
                                }
                            }
                            continue;
                        case "Track:":
                            // For example, "Track Y (5800 m)" gives trackName "Track Y" and
                            // trackSize 5800.
                            string[] splTrack = Misc.CustomSplitString(splittedStr[1], new char[] { '(' }, true);

                            header.trackName = splTrack[0].Trim();
                            header.trackSize = Convert.ToDouble(splTrack[1].Split(' ')[0], CultureInfo.InvariantCulture); //is in meters
                            continue;
                        default:
                            continue;
                    }
                }
            }

            // Without the channel line, the layout is unknown and the header is rejected.
            if (lineChannelNames == null)
            {
                return null;
            }

            header.streamPosition = streamPos;



            header.varNames = lineChannelNames.Split(seperatorField);
            header.indexDictData = new Dictionary<KeyShort, int>();
            header.indexDictLED = new Dictionary<LED_EventNew, int>();

            // A channel that is absent leaves its plain index at 0, so that column is read
            // instead. Its dictionary key stays missing instead. Add throws ArgumentException if a
            // channel name appears twice, except for ABS Active.
            for (int i = 0; i < header.varNames.Length; i++)
            {
                switch (header.varNames[i])
                {
                    case "Current Lap Distance (m)":
                        header.lpDistMeterIndex = i;
                        continue;
                    case "Current Lap Distance Pct":
                        header.lpDistPercentIndex = i;
                        continue;
                    case "Is lap valid":
                        header.lpValidIndex = i;
                        continue;
                    case "Time (s)":
                        header.simTimeIndex = i;
                        continue;
                    case "Server Time (s)":
                        header.elapsedTimeTimeIndex = i;
                        header.indexDictData.Add(KeyShort.Elapsedtime, i);
                        continue;
                    case "Speed (m/s)":
                        header.indexDictData.Add(KeyShort.SPD, i);
                        continue;
                    case "Gear Index":
                        header.indexDictData.Add(KeyShort.Gear, i);
                        continue;
                    case "Lap Number":
                        header.indexDictData.Add(KeyShort.Laps, i);
                        continue;
                    case "Best Lap Time (s)":
                        header.indexDictData.Add(KeyShort.BestLpt, i);
                        continue;
                    case "LF Pressure (kPa)":
                        header.indexDictData.Add(KeyShort.FLTyrePress, i);
                        continue;
                    case "LF Wear Middle":
                        header.indexDictData.Add(KeyShort.Wear_FL, i);
                        continue;
                    case "RF Pressure (kPa)":
                        header.indexDictData.Add(KeyShort.FRTyrePress, i);
                        continue;
                    case "RF Wear Middle":
                        header.indexDictData.Add(KeyShort.Wear_FR, i);
                        continue;
                    case "LR Pressure (kPa)":
                        header.indexDictData.Add(KeyShort.RLTyrePress, i);
                        continue;
                    case "LR Wear Middle":
                        header.indexDictData.Add(KeyShort.Wear_RL, i);
                        continue;
                    case "RR Pressure (kPa)":
                        header.indexDictData.Add(KeyShort.RRTyrePress, i);
                        continue;
                    case "RR Wear Middle":
                        header.indexDictData.Add(KeyShort.Wear_RR, i);
                        continue;
                    case "Engine Revolituions Per Minute":
                        header.indexDictData.Add(KeyShort.RPM, i);
                        continue;
                    case "Fuel Level (l)":
                        header.indexDictData.Add(KeyShort.Fuel, i);
                        continue;

                    case "ABS Level":
                        header.indexDictData.Add(KeyShort.ABS, i);
                        continue;
                    case "Brake Bias":
                        header.indexDictData.Add(KeyShort.BBias, i);
                        continue;
                    case "Traction Control Level":
                        header.indexDictData.Add(KeyShort.TC, i);
                        continue;
                    case "ABS Active":
                        // Only the first ABS Active column is kept.
                        if (!header.indexDictLED.ContainsKey(LED_EventNew.ABS_Active))
                        {
                            header.indexDictLED.Add(LED_EventNew.ABS_Active, i);
                        }
                        continue;
                    case "Traction Control Active":
                        header.indexDictLED.Add(LED_EventNew.TC_Active, i);
                        continue;
                    case "Speed Limiter On":
                        header.indexDictLED.Add(LED_EventNew.PitLimiter, i);
                        continue;
                    default:
                        continue;
                }
            }
            // A missing date or time line falls back to the defaults set at the start of this
            // method.
            header.startDateTime = DateTime.Parse(session_dateString + " " + session_timeString, CultureInfo.InvariantCulture);


            // Without a complete first frame, simTime, elapsedTime and lpStart stay 0.
            if (lineLastFrame == null) return header;

            string[] dataLineHeader = lineLastFrame.Split(seperatorField, StringSplitOptions.None);

            if (dataLineHeader.Length != header.varNames.Length) return header;

            header.simTime = Convert.ToDouble(dataLineHeader[header.simTimeIndex], CultureInfo.InvariantCulture);
            header.elapsedTime = Convert.ToDouble(dataLineHeader[header.elapsedTimeTimeIndex], CultureInfo.InvariantCulture);

            // The first lap is timed from the file's first frame.
            header.lpStart = header.elapsedTime;

            return header;

        }

        /// <summary>
        /// Clears all shared sim data and per-file state so the next file is read from scratch.
        /// Repeated calls before a row has been processed do nothing, because isReset is still set.
        /// </summary>
        private void Reset()
        {
            if (isReset) return;

            // Clears GlobalSimData, then sets fuel to liters to match the Fuel Level (l) column.
            GlobalSimData.Clear();
            GlobalSimData.SetOriginalFuelUnit(Unit_Fuel.Liters, 0.75f);

            // A null header makes GetLines return null until GetData assigns a new header.
            header = null;

            // The default time differs from any real write time, so the next file is read in
            // GetData.
            lastUpdate = new DateTime();

            lapAdded = false;

            isReset = true;
        }
    }
}
