/*
 * Reads telemetry packets from a UDP receiver and feeds them into the shared GlobalSimData store
 * for a single player. The DirtR constructor keeps looping while the sim process is running and
 * pulls byte arrays from Receive.GetData. ProcessPacket turns each array into a
 * CodeMasterExtended. ProcessData then validates it, decides whether the session restarted, and on
 * the first valid packet after a reset identifies the car, track and session from hard-coded
 * tables. State carried between packets (previous lap time, lap count, elapsed time, tick count,
 * track length and isReset) decides when Reset_All_Data runs. AddCars and AddTracks run before the
 * loop because detection reads their dictionaries.
 */
using IniParser;
using Race_Hub_Scripts.Services.Helpers;
using Race_Hub_Scripts.Services.SimData;
using Race_Hub_Scripts.Services.SimData.UDP;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;

namespace Assets.Race_Hub_Scripts.Services.SimData.GameClasses
{
    /// <summary>
    /// Per-session state lives in instance fields, so one instance serves one sim connection for as
    /// long as its constructor keeps running.
    /// </summary>
    public class DirtR
    {
        /// <summary>
        /// Every field is a float, including counters such as gear, laps, position and sector.
        /// ProcessData converts these with Convert.ToInt32, which rounds to the nearest integer
        /// rather than truncating. ProcessPacket fills one of these structs from each packet
        /// through GetStructure.
        /// </summary>
        public struct CodeMasterExtended
        {
            /// <summary>
            /// Must be above zero for ProcessData to accept the packet. A value below the previous
            /// packet's value is one of the restart signals.
            /// </summary>
            public float timeElapsed;
            /// <summary>
            /// If it falls while LapsCompleted stays the same, a partial reset follows. It also
            /// feeds the under-11 check that tells two stages apart, and every lap and sector time
            /// calculation.
            /// </summary>
            public float lapTimeCurrent;
            /// <summary>
            /// When no track table matches, its sign picks the session: below -50 gives Hillclimb,
            /// and from -50 up to 0 gives Rally. A value of zero or less also allows the restart
            /// check on a backwards elapsed time.
            /// </summary>
            public float Meter;
            /// <summary>
            /// Subtracting LapsCompleted from it gives the lap fraction passed to
            /// UpdateCurrentLapTime.
            /// </summary>
            public float distance;
            public float x;
            public float z;
            /// <summary>
            /// When y and z are both below -200 early in a lap, detection picks the second of two
            /// stages that report the same Tracksize.
            /// </summary>
            public float y;
            /// <summary>
            /// Passed to UpdateSpeedMeterPerSecond, and to WheelLockups as the reference value for
            /// the four wheel speeds.
            /// </summary>
            public float speed;
            public float xv;
            public float yv;
            public float zv;
            public float xr;
            public float yr;
            public float zr;
            public float xd;
            public float yd;
            public float zd;

            /*Dirt Rally extended*/
            public float susp_pos_bl;
            public float susp_pos_br;
            public float susp_pos_fl;
            public float susp_pos_fr;
            public float susp_vel_bl;
            public float susp_vel_br;
            public float susp_vel_fl;
            public float susp_vel_fr;
            /// <summary>
            /// The four wheel speeds go to WheelLockups in front-left, front-right, rear-left,
            /// rear-right order.
            /// </summary>
            public float wheel_speed_bl;
            public float wheel_speed_br;
            public float wheel_speed_fl;
            public float wheel_speed_fr;
            public float throttle;
            public float steer;
            public float brake;
            public float clutch;
            /// <summary>
            /// A value of 10 is passed on as gear -1. Any other value is rounded to an int.
            /// </summary>
            public float gear;
            public float gforce_lat;
            public float gforce_lon;
            /// <summary>
            /// Copied into oldLaps after each accepted packet and by Reset_All_Data.
            /// </summary>
            public float laps;
            /// <summary>
            /// Multiplied by 10 before UpdateRPM, just as maxEngineRPM is multiplied by 10 before
            /// SetMaxRPM.
            /// </summary>
            public float rpm;
            public float m_sli_pro_native_support; // SLI Pro support 0 = off, 1 = on.  Unused in DiRT Rally, but kept for compatibility.

            //Positions
            public float position;   //Vehicle position
            public float KERS;
            public float maxKers;
            public float drs;
            public float m_traction_control;   //Traction level
            public float m_anti_lock_brakes;   //anti-lock brake status

            //Car specs
            public float Fuel;  //Vehicle fuel
            public float maxFuel; //Vehicle  max fuel amount
            public float Pitstop;  //Vehicle pit stop status


            //Track Length and sector time
            public float sector;
            /// <summary>
            /// Recorded as sector 1's time when the packet's sector index becomes 1, but only if it
            /// is not greater than lapTimeCurrent.
            /// </summary>
            public float currS1;
            /// <summary>
            /// Recorded as sector 2's time when the packet's sector index becomes 2, with the same
            /// not-greater-than-lapTimeCurrent condition.
            /// </summary>
            public float currS2;

            /// <summary>
            /// The bl and br brake temperatures are published as the rear-left and rear-right
            /// values, in Celsius.
            /// </summary>
            public float BrakeTemps_bl;
            public float BrakeTemps_br;
            public float BrakeTemps_fl;
            public float BrakeTemps_fr;

            public float Pressure_FL;
            public float Pressure_FR;
            public float Pressure_RL;
            public float Pressure_RR;
            /* -------------- */

            public float LapsCompleted;
            /// <summary>
            /// Must be above zero. A value above 1 marks the session as Rallycross, and the value
            /// is also sent as the race length in laps.
            /// </summary>
            public float LapsTotal;
            /// <summary>
            /// Must be above zero. Converted to double and formatted with the invariant culture, it
            /// becomes the key into the three track dictionaries. Once a length is stored, a
            /// different value forces a full reset.
            /// </summary>
            public float Tracksize;

            /// <summary>
            /// Logged as the finished lap's time whenever GlobalSimData holds fewer laps than
            /// LapsCompleted + 1.
            /// </summary>
            public float LastLapTime;

            /// <summary>
            /// Together with m_idle_rpm and maxGear this value identifies the car. A change in any
            /// of the three forces a full reset.
            /// </summary>
            public float maxEngineRPM;
            public float m_idle_rpm;
            public float maxGear;


        }

        /// <summary>
        /// Main car table keyed by ids from 1 up. ProcessData compares each entry's max RPM, idle
        /// RPM and max gear with the packet and stops at the first hit in insertion order. If
        /// nothing matches, the id stays 0.
        /// </summary>
        private Dictionary<int, car> carsDict;
        /// <summary>
        /// Holds only key 1, which replaces the car taken from carsDict id 1 once the session is
        /// known to be Rally.
        /// </summary>
        private Dictionary<int, car> rallyCarsDict;
        /// <summary>
        /// Holds only key 1, which replaces the car taken from carsDict id 1 once the session is
        /// known to be Hillclimb.
        /// </summary>
        private Dictionary<int, car> hillclimbCarsDict;

        /// <summary>
        /// RPM values are stored as text and compared with the invariant-culture string of the
        /// packet value converted to double. A table entry must therefore match that formatting
        /// digit for digit.
        /// </summary>
        private struct car
        {
            public string maxRPM;
            public string idleRPM;
            public int maxGear;
            public string name;
            public string carClass;
        }

        FileIniDataParser parser = new FileIniDataParser();

        /// <summary>
        /// Passed to SimRunning and, as a string, to CarTrackSessionChange.
        /// </summary>
        private Sim_ID simID = Sim_ID.DirtR;

        /// <summary>
        /// The latest decoded packet, overwritten for each packet. Reset_All_Data also reads its
        /// laps field, so a reset triggered inside ProcessData sees the packet currently being
        /// processed.
        /// </summary>
        private CodeMasterExtended data;


        /// <summary>
        /// Blocks for as long as SimRunning reports the listed processes as active, so the calling
        /// thread is held until the sim stops. The tables are built and a reset is done first, so
        /// the first valid packet goes through car and track detection.
        /// </summary>
        public DirtR(List<string> ProcessNames)
        {
            AddCars();
            AddTracks();

            Reset_All_Data(true);
            // Blank until detection sets a session name.
            this.Session = "";

            bool didTimeOut = true;
            // Tick count of the last successful receive, compared against a 2000 ms window when no
            // data arrives.
            int oldTime = Environment.TickCount;

            while (SimConnect.SimRunning(ProcessNames, simID))
            {
                try
                {
                    // GetData yields null when nothing is waiting. Otherwise each byte array in
                    // the list is processed in order.
                    List<byte[]> receiveBytesList = Receive.GetData();
                    if (receiveBytesList != null)
                    {
                        foreach(byte[] receiveBytes in receiveBytesList)
                        {
                            ProcessPacket(receiveBytes);
                            oldTime = Environment.TickCount;
                            didTimeOut = false;
                        }
                    }
                    else
                    {
                        if (!didTimeOut)
                        {
                            if (oldTime + 2000 < Environment.TickCount)
                            {
                                didTimeOut = true;
                            }
                        }

                        // The loop sleeps 15 ms only when the receiver had nothing, so it still
                        // polls often without spinning.
                        Thread.Sleep(15);
                    }
                }
                catch(Exception ex)
                {
                    // Any exception is recorded and the loop carries on with the next poll, so one
                    // failing packet does not end the session.
                    GlobalSimData.AddException(ex);
                }
            }

            // Runs only after the sim has stopped: the track tables are released and GlobalSimData
            // is cleared.
            rallyTracks = null;
            hillclimbTracks = null;
            rallycrossTracks = null;
            GlobalSimData.Clear(1, false, null);
        }

        /// <summary>
        /// Decodes one packet and runs ProcessData. OnSimDataUpdated is raised only when
        /// ProcessData set refreshLCD, and the flag is cleared afterwards, so a packet that
        /// ProcessData rejects raises no update.
        /// </summary>
        private void ProcessPacket(byte[] receiveBytes)
        {
            if (receiveBytes != null)
            {
                try
                {
                    data = receiveBytes.GetStructure<CodeMasterExtended>();
                    ProcessData();

                    if (refreshLCD) { GlobalSimData.OnSimDataUpdated(); }
                    refreshLCD = false;
                }
                catch (Exception ex)
                {
                    // Errors from decoding or processing are recorded here and not rethrown, so
                    // the receive loop keeps going.
                    GlobalSimData.AddException(ex);
                }
            }
        }

        /// <summary>
        /// True from Reset_All_Data until the next valid packet has finished car, track and session
        /// detection.
        /// </summary>
        bool isReset;
        /// <summary>
        /// Set by ProcessData after publishing values and consumed by ProcessPacket.
        /// </summary>
        bool refreshLCD;

        /// <summary>
        /// Elapsed time of the last accepted packet. A smaller value in a new packet is treated as
        /// a possible restart.
        /// </summary>
        float oldElapsedTime;
        /// <summary>
        /// Tick count of the last accepted packet. It tells a quick restart (partial reset) from
        /// one more than 20000 ms later (full reset).
        /// </summary>
        int Oldticks;
        // References to past events
        float oldLaps;
        /// <summary>
        /// Lap time of the last accepted packet, used to spot a lap timer that went back without a
        /// change in LapsCompleted.
        /// </summary>
        float oldCurrentLaptime;

        string CarName;
        string CarClass;
        string TrackName;
        /// <summary>
        /// Zero after every reset, which turns off the track-change check until detection stores a
        /// length again.
        /// </summary>
        double TrackLength;
        int MaxGear;

        /// <summary>
        /// Both start at 0, so the first valid packet with a nonzero idle or max RPM forces a full
        /// reset.
        /// </summary>
        double maxRPM_double;
        double idleRPM_double;
        string Session;

        /// <summary>
        /// Keys are Tracksize values formatted with the invariant culture; values are display
        /// names.
        /// </summary>
        Dictionary<string, string> rallyTracks;
        Dictionary<string, string> hillclimbTracks;
        Dictionary<string, string> rallycrossTracks;


        /// <summary>
        /// Runs on every decoded packet. It rejects invalid packets, applies the reset rules in
        /// order, runs detection once per reset, then pushes lap, sector, input and engine values
        /// into GlobalSimData. The reset checks come before detection, so the packet that triggers
        /// a reset is also the one used to detect the new car and track.
        /// </summary>
        public void ProcessData()
        {
            // bad data
            if (data.timeElapsed <= 0 ||
                data.LapsTotal <= 0 ||
                data.Tracksize <= 0)
            {
                // A rejected packet returns before the old* references are updated, so the next
                // valid packet is compared with the last valid one.
                return;
            }

            // reset if timeout
            if (oldElapsedTime > data.timeElapsed)
            {
                // A backwards elapsed time only counts as a restart while distance or Meter is
                // zero or less. Example: previous elapsed 300, new 5, Meter -3 and last accepted
                // packet 25 s ago gives Reset_All_Data(true); if only 3 s had passed, it gives
                // Reset_All_Data(false).
                if (data.distance <= 0 ||
                    data.Meter <= 0)
                {
                    if (Environment.TickCount > Oldticks + 20000)
                    {
                        Reset_All_Data(true);
                    }
                    else
                    {
                        Reset_All_Data(false);
                    }
                }
            }

            // reset if current lap is a number below previous number,
            if (data.LapsCompleted < oldLaps)
            {
                // LapsCompleted is compared with oldLaps, which is copied from the laps field.
                Reset_All_Data(false);
            }

            // reset if laptimecurrent is lower than its previous time and laps are identical.
            // Sometimes LC doesnt reset properly for the first time.
            if (data.lapTimeCurrent < oldCurrentLaptime && data.LapsCompleted == oldLaps)
            {
                // Example: oldLaps 0 and oldCurrentLaptime 42.1, then a packet with lapTimeCurrent
                // 0.3 and LapsCompleted still 0, triggers a partial reset.
                Reset_All_Data(false);
            }

            // reset if track length changes.
            double track = Convert.ToDouble(data.Tracksize);
            // TrackLength is 0 right after a reset, so this check only fires once detection has
            // stored a length. The one pair skipped is a stored 5176.91015625 against a reported
            // 5175.91015625. Detection adds 1 to the reported value for one stage, so every later
            // packet on that stage would otherwise look like a track change.
            if (TrackLength != track && TrackLength != 0)
            {
                // oberstein and hammerstein
                if (TrackLength == 5176.91015625 && track == 5175.91015625) { } else { Reset_All_Data(true); }
            }

            // Ind RPM and track length check reset
            if (idleRPM_double != Convert.ToDouble(data.m_idle_rpm) || maxRPM_double != Convert.ToDouble(data.maxEngineRPM) || MaxGear != data.maxGear)
            {
                // Storing the fingerprint during detection below is what keeps this check from
                // firing again on the following packets of the same car.
                Reset_All_Data(true);
            }

            // Do averything here
            if (data.timeElapsed > 0)
            {
                // Only one driver is tracked, always with id 1.
                int playerID = 1;
                if (isReset)
                {
                    // detect car
                    idleRPM_double = Convert.ToDouble(data.m_idle_rpm);
                    maxRPM_double = Convert.ToDouble(data.maxEngineRPM);
                    MaxGear = Convert.ToInt32(data.maxGear);
                    string idleRPM_Str = idleRPM_double.ToString(CultureInfo.InvariantCulture);
                    string maxRPM_Str = maxRPM_double.ToString(CultureInfo.InvariantCulture);
                    int carid = 0;

                    foreach (KeyValuePair<int, car> carInfo in carsDict)
                    {
                        // Example: a packet whose values format as 890.117919921875 max,
                        // 104.719741821289 idle and 5 gears matches id 17. Without any match,
                        // carid stays 0.
                        if (carInfo.Value.maxRPM == maxRPM_Str && carInfo.Value.idleRPM == idleRPM_Str && carInfo.Value.maxGear == MaxGear)
                        {
                            CarName = carInfo.Value.name;
                            CarClass = carInfo.Value.carClass;
                            carid = carInfo.Key;
                            break;
                        }
                    }

                    // car not identified
                    if (carid == 0)
                    {
                        // Both names fall back to Unknown. A later rally or hillclimb substitution
                        // cannot replace them, because carid is 0.
                        CarClass = "Unknown";
                        CarName = "Unknown";
                    }

                    // TrackName starts as the formatted length and keeps that text if no table
                    // holds it.
                    TrackLength = Convert.ToDouble(data.Tracksize);
                    TrackName = TrackLength.ToString(CultureInfo.InvariantCulture);
                    Session = "Unknown";
                    // More than one lap in total means Rallycross, whether or not the length is in
                    // rallycrossTracks. Otherwise the length is looked up as a rally stage first,
                    // then as a hillclimb.
                    if (data.LapsTotal > 1.0f)
                    {
                        // rallycross
                        Session = "Rallycross";
                        if (rallycrossTracks.ContainsKey(TrackName))
                        {
                            TrackName = rallycrossTracks[TrackName];
                        }
                    }
                    else
                    {
                        // check oberstein and hammerstein
                        if (TrackLength == 5175.91015625)
                        {
                            // The reported 5175.91015625 is shared by two stage entries. While
                            // lapTimeCurrent is under 11, y and z both below -200 select the entry
                            // one higher, 5176.91015625. Past that point, the reported length is
                            // kept.
                            if (data.lapTimeCurrent < 11)
                            {
                                if (data.y < -200 && data.z < -200)
                                {
                                    TrackLength += 1;
                                    TrackName = TrackLength.ToString(CultureInfo.InvariantCulture);
                                }
                            }
                            else
                            {
                                TrackLength = Convert.ToDouble(data.Tracksize);
                                TrackName = TrackLength.ToString(CultureInfo.InvariantCulture);
                            }
                        }

                        // rally
                        if (rallyTracks.ContainsKey(TrackName))
                        {
                            Session = "Rally";
                            TrackName = rallyTracks[TrackName];
                            // Only carsDict id 1 has a rally or hillclimb variant, so carid must
                            // be exactly 1 for the lookup. Any other id keeps the name taken from
                            // carsDict.
                            if (carid > 0 && carid < 2)
                            {
                                CarName = rallyCarsDict[carid].name;
                                CarClass = rallyCarsDict[carid].carClass;
                            }
                        }
                        // hillclimb
                        else if (hillclimbTracks.ContainsKey(TrackName))
                        {
                            Session = "Hillclimb";
                            TrackName = hillclimbTracks[TrackName];
                            if (carid > 0 && carid < 2)
                            {
                                CarName = hillclimbCarsDict[carid].name;
                                CarClass = hillclimbCarsDict[carid].carClass;
                            }
                        }
                    }

                    // cant determine session just yet
                    if (Session == "Unknown")
                    {
                        // With no track match, Meter decides the session: below -50 gives
                        // Hillclimb, from -50 up to 0 gives Rally, and 0 or above leaves Unknown.
                        // Example: Meter -12 gives Rally, while -80 gives Hillclimb.
                        if (data.Meter < -50)
                        {
                            Session = "Hillclimb";
                            if (carid > 0 && carid < 2)
                            {
                                CarName = hillclimbCarsDict[carid].name;
                                CarClass = hillclimbCarsDict[carid].carClass;
                            }
                        }
                        else if (data.Meter < 0) 
                        {
                            Session = "Rally";
                            if (carid > 0 && carid < 2)
                            {
                                CarName = rallyCarsDict[carid].name;
                                CarClass = rallyCarsDict[carid].carClass;
                            }
                        }
                    }

                    // Publishes the detection results. The sector count starts at data.sector + 1
                    // and is raised later if a higher sector appears.
                    GlobalSimData.Clear(Convert.ToInt32(data.sector + 1), false);
                    // Receives the formatted track length rather than the track name, and the car
                    // class rather than the car name.
                    GlobalSimData.CarTrackSessionChange(simID.ToString(), CarClass, TrackLength.ToString(CultureInfo.InvariantCulture), Session, "", true);
                    GlobalSimData.AddDriver(playerID, Convert.ToInt32(data.LapsCompleted), data.Tracksize, PersonalBestData.Unit.meters, 5);
                    GlobalSimData.SetPlayerID(playerID);

                    GlobalSimData.SetRaceLength(new RaceLength(Convert.ToInt32(data.LapsTotal)));
                    GlobalSimData.SetMaxGear(Convert.ToInt32(data.maxGear));
                    // Max RPM is scaled by 10, matching the scaling applied to each rpm value sent
                    // to UpdateRPM.
                    GlobalSimData.SetMaxRPM(data.maxEngineRPM * 10d);
                    GlobalSimData.SetSessionName(Session);
                    GlobalSimData.SetTrackName(TrackName);
                    GlobalSimData.SetCarName(CarName);
                    GlobalSimData.SetCarClassName(CarClass);

                    // Clearing the flag here is what limits detection to one run per reset.
                    isReset = false;
                }

                CustomTimes currentLapTime = new CustomTimes(data.lapTimeCurrent);
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Elapsedtime, new CustomTimes(data.timeElapsed));

                int driversLapNum = GlobalSimData.GetDriversLapCount(playerID);
                // Adds the lap that just finished when GlobalSimData holds fewer than
                // LapsCompleted + 1 laps. Example: LapsCompleted 2 with a stored count of 2 adds
                // lap 2, using LastLapTime as its time.
                if (driversLapNum < data.LapsCompleted + 1)
                {
                    GlobalSimData.AddLap(playerID, new CustomTimes(data.LastLapTime, false, 3), Convert.ToInt32(data.LapsCompleted), Confirmed.LapAndFinalSectorConfirmed, false);
                }


                int lastLoggedSector;
                lastLoggedSector = GlobalSimData.GetDriversInSector(playerID);
                // Sector work runs only when the 1-based sector from the packet differs from the
                // sector GlobalSimData last logged for the driver.
                if (lastLoggedSector != Convert.ToInt32(data.sector + 1))
                {
                    if (Convert.ToInt32(data.sector + 1) > GlobalSimData.GetSectorCount())
                    {
                        GlobalSimData.ChangeSectorCount(Convert.ToInt32(data.sector + 1));
                    }

                    // data.sector is the 0-based index of the sector just entered, which equals
                    // the 1-based number of the sector just finished. An index of 0 records
                    // nothing here.
                    int currentSector = Convert.ToInt32(data.sector);
                    if (currentSector > 0)
                    {
                        if (data.currS1 <= data.lapTimeCurrent && currentSector == 1)
                        {
                            CustomTimes sectorTime = new CustomTimes(data.currS1, false, 3);
                            GlobalSimData.AddCurrentSector(playerID, sectorTime, 1, true);
                        }
                        else if (data.currS2 <= data.lapTimeCurrent && currentSector == 2)
                        {
                            CustomTimes sectorTime = new CustomTimes(data.currS2, false, 3);
                            GlobalSimData.AddCurrentSector(playerID, sectorTime, 2, true);
                        }
                        else
                        {
                            // Otherwise the sector time is derived by subtracting the combined
                            // time that GlobalSimData returns for currentSector - 1 from the
                            // running lap time. Example: a lap time of 95.000 s and a combined
                            // time of 60.000 s give 35.000 s. If the combined time is not smaller
                            // than the lap time, the whole lap time is stored.
                            CustomTimes sectorTime = GlobalSimData.GetCombinedSectorTime(playerID, currentSector - 1, 0);
                            if (currentLapTime.totalTimeInMS > sectorTime.totalTimeInMS)
                            {
                                CustomTimes newSectorTime = new CustomTimes(currentLapTime.totalTimeInMS - sectorTime.totalTimeInMS, false, 3);
                                GlobalSimData.AddCurrentSector(playerID, newSectorTime, currentSector, true);
                            }
                            else
                            {
                                GlobalSimData.AddCurrentSector(playerID, currentLapTime, currentSector, true);
                            }
                        }
                    }
                }

                // Lap fraction is distance minus completed laps, clamped at 0. Example: distance
                // 2.35 with LapsCompleted 2 gives 0.35, and a negative difference becomes 0.
                double perc = data.distance - data.LapsCompleted;
                if (perc < 0) { perc = 0; }
                GlobalSimData.UpdateCurrentLapTime(playerID, currentLapTime, Convert.ToInt32(data.sector + 1), perc, PitState.None, false);

                // Position is rounded to an int. The four pedal and steering values are passed on
                // unchanged.
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Pos, new CustomInt(Convert.ToInt32(data.position)));
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Throttle_Bar, data.throttle);
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Brake_Bar, data.brake);
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Clutch_Bar, data.clutch);
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Steering_D_Bar, data.steer);

                // Gear
                if (data.gear == 10)
                {
                    // Gear value 10 is the only one translated, and it becomes -1.
                    GlobalSimData.UpdateGear(-1, "");
                }
                else
                {
                    GlobalSimData.UpdateGear(Convert.ToInt32(data.gear), "");
                }

                // RPM
                GlobalSimData.UpdateRPM(data.rpm * 10d, true);

                // track speed
                GlobalSimData.UpdateSpeedMeterPerSecond(data.speed);

                // Calculate tyre/brake lockups
                {
                    // The packet's bl and br suffixes map to the RL and RR keys.
                    GlobalSimData.UpdateTemperatureCelsius(KeyShort.FLBrakeTemp, data.BrakeTemps_fl);
                    GlobalSimData.UpdateTemperatureCelsius(KeyShort.FRBrakeTemp, data.BrakeTemps_fr);
                    GlobalSimData.UpdateTemperatureCelsius(KeyShort.RLBrakeTemp, data.BrakeTemps_bl);
                    GlobalSimData.UpdateTemperatureCelsius(KeyShort.RRBrakeTemp, data.BrakeTemps_br);

                    // Compares the car speed with each wheel speed, in front-left, front-right,
                    // rear-left, rear-right order.
                    GlobalSimData.WheelLockups(data.speed, data.wheel_speed_fl, data.wheel_speed_fr, data.wheel_speed_bl, data.wheel_speed_br);
                }

                // Set only on this path, so ProcessPacket raises an update only after values were
                // published.
                refreshLCD = true;
            }

            // These references are saved only for packets that passed the validity check. oldLaps
            // is taken from the laps field.
            oldCurrentLaptime = data.lapTimeCurrent;
            oldLaps = data.laps;
            Oldticks = Environment.TickCount;
            oldElapsedTime = data.timeElapsed;
        }


        /// <summary>
        /// Clears GlobalSimData and the stored track length, then sets isReset, so the next valid
        /// packet repeats car, track and session detection.
        /// </summary>
        private void Reset_All_Data(bool full)
        {
            GlobalSimData.Clear(1, false);

            TrackLength = 0;
            // oldLaps is re-based on the current packet's laps value.
            oldLaps = data.laps;

            Session = "Unknown";
            if (full) { Session = "Unknown"; }

            isReset = true;
        }

        /// <summary>
        /// Builds the three car tables. The main table reuses one car variable for every entry; car
        /// is a struct, so each Add stores a copy and later assignments leave earlier entries
        /// unchanged. Dictionary.Add throws on a repeated id, which would abort the constructor.
        /// </summary>
        private void AddCars()
        {
            {
                hillclimbCarsDict = new Dictionary<int, car>();
                car carInfo;

                carInfo.maxRPM = "837.758056640625";
                carInfo.idleRPM = "209.439392089844";
                carInfo.maxGear = 5;
                carInfo.name = "Peugeot 205 T16 Pikes Peak";
                carInfo.carClass = "Hillclimb";
                hillclimbCarsDict.Add(1, carInfo);
            }
            {
                rallyCarsDict = new Dictionary<int, car>();
                car carInfo;

                carInfo.maxRPM = "837.758056640625";
                carInfo.idleRPM = "209.439392089844";
                carInfo.maxGear = 5;
                carInfo.name = "Peugeot 205 T16 Evo 2";
                carInfo.carClass = "Group B [4WD]";
                rallyCarsDict.Add(1, carInfo);
            }
            {
                // Id 1 shares its fingerprint with the single rally and hillclimb entries. Its
                // combined name is kept only when the session comes out as neither Rally nor
                // Hillclimb.
                carsDict = new Dictionary<int, car>();
                car carInfo;
                carInfo.maxRPM = "837.758056640625";
                carInfo.idleRPM = "209.439392089844";
                carInfo.maxGear = 5;
                carInfo.name = "Peugeot 205 T16 Evo 2 / Peugeot 205 T16 Pikes Peak";
                carInfo.carClass = "Group B [4WD] + Hillclimb";
                carsDict.Add(1, carInfo);
            }
            {
                car carInfo;

                carInfo.maxRPM = "890.117919921875";
                carInfo.idleRPM = "125.663711547852";
                carInfo.maxGear = 5;
                // When an entry lists several cars, detection reports the whole combined string as
                // the car name.
                carInfo.name = "Lancia 037 Evo 2 / Ford RS 200";
                carInfo.carClass = "Group B [RWD]";
                carsDict.Add(2, carInfo);
                carInfo.maxRPM = "733.038330078125";
                carInfo.idleRPM = "209.439392089844";
                carInfo.maxGear = 6;
                carInfo.name = "Ford Focus RS Rally 2007 / Hyundai Rally / Citroen C4 Rally 2010";
                carInfo.carClass = "2000s + 2010s";
                carsDict.Add(3, carInfo);
                carInfo.maxRPM = "968.657775878906";
                carInfo.idleRPM = "198.967544555664";
                carInfo.maxGear = 6;
                carInfo.name = "Opel Corsa Super 1600 / Renault Clio S1600 / Peugeot 207 S1600";
                carInfo.carClass = "Rallycross 1600s";
                carsDict.Add(4, carInfo);
                carInfo.maxRPM = "733.038330078125";
                carInfo.idleRPM = "104.719741821289";
                carInfo.maxGear = 4;
                carInfo.name = "MINI Cooper S";
                carInfo.carClass = "60ies";
                carsDict.Add(5, carInfo);
                carInfo.maxRPM = "783.303771972656";
                carInfo.idleRPM = "98.4365692138672";
                carInfo.maxGear = 4;
                carInfo.name = "Lancia Fulvia HF";
                carInfo.carClass = "60ies";
                carsDict.Add(6, carInfo);
                carInfo.maxRPM = "785.398193359375";
                carInfo.idleRPM = "167.551605224609";
                carInfo.maxGear = 5;
                carInfo.name = "Renault Alpine A110";
                carInfo.carClass = "60ies";
                carsDict.Add(7, carInfo);
                carInfo.maxRPM = "869.174011230469";
                carInfo.idleRPM = "125.663711547852";
                carInfo.maxGear = 5;
                carInfo.name = "Opel Kadett GT/E 16v";
                carInfo.carClass = "70ies";
                carsDict.Add(8, carInfo);
                carInfo.maxRPM = "884.881958007813";
                carInfo.idleRPM = "150.796447753906";
                carInfo.maxGear = 5;
                carInfo.name = "Fiat 131 Abarth";
                carInfo.carClass = "70ies";
                carsDict.Add(9, carInfo);
                carInfo.maxRPM = "942.477844238281";
                carInfo.idleRPM = "104.719741821289";
                carInfo.maxGear = 5;
                carInfo.name = "Ford Escort Mk II";
                carInfo.carClass = "70ies";
                carsDict.Add(10, carInfo);
                carInfo.maxRPM = "837.758056640625";
                carInfo.idleRPM = "167.551605224609";
                carInfo.maxGear = 5;
                carInfo.name = "Lancia Stratos";
                carInfo.carClass = "70ies";
                carsDict.Add(11, carInfo);
                carInfo.maxRPM = "942.477844238281";
                carInfo.idleRPM = "125.663711547852";
                carInfo.maxGear = 5;
                carInfo.name = "BMW E30 M3 Evo Rally";
                carInfo.carClass = "80ies";
                carsDict.Add(12, carInfo);
                carInfo.maxRPM = "785.398193359375";
                carInfo.idleRPM = "172.787506103516";
                carInfo.maxGear = 5;
                carInfo.name = "Ford Sierra Cosworth RS500";
                carInfo.carClass = "80ies";
                carsDict.Add(13, carInfo);
                carInfo.maxRPM = "806.342163085938";
                carInfo.idleRPM = "130.899703979492";
                carInfo.maxGear = 5;
                carInfo.name = "Renault 5 Turbo";
                carInfo.carClass = "80ies";
                carsDict.Add(14, carInfo);
                //group B 4WD
                carInfo.maxRPM = "1099.55737304688";
                carInfo.idleRPM = "157.079635620117";
                carInfo.maxGear = 5;
                carInfo.name = "MG Metro 6R4";
                carInfo.carClass = "Group B [4WD]";
                carsDict.Add(15, carInfo);
                carInfo.maxRPM = "733.038330078125";
                carInfo.idleRPM = "115.19172668457";
                carInfo.maxGear = 5;
                carInfo.name = "Audi Sport quattro Rallye";
                carInfo.carClass = "Group B [4WD]";
                carsDict.Add(16, carInfo);
                carInfo.maxRPM = "890.117919921875";
                carInfo.idleRPM = "104.719741821289";
                carInfo.maxGear = 5;
                carInfo.name = "Lancia Delta S4";
                carInfo.carClass = "Group B [4WD]";
                carsDict.Add(17, carInfo);
                //group B RWD
                carInfo.maxRPM = "837.758056640625";
                carInfo.idleRPM = "146.607147216797";
                carInfo.maxGear = 5;
                carInfo.name = "Opel Manta 400";
                carInfo.carClass = "Group B [RWD]";
                carsDict.Add(18, carInfo);
                //Group A
                carInfo.maxRPM = "785.398193359375";
                carInfo.idleRPM = "178.023590087891";
                // Entries 19, 25 and 26 share both RPM strings and are told apart only by max
                // gear: 7, 5 and 6.
                carInfo.maxGear = 7;
                carInfo.name = "Ford Escort RS Cosworth";
                carInfo.carClass = "Group A";
                carsDict.Add(19, carInfo);
                carInfo.maxRPM = "785.398193359375";
                carInfo.idleRPM = "204.203521728516";
                carInfo.maxGear = 5;
                carInfo.name = "Subaru Impreza 1995";
                carInfo.carClass = "Group A";
                carsDict.Add(20, carInfo);
                carInfo.maxRPM = "785.398193359375";
                carInfo.idleRPM = "183.259567260742";
                carInfo.maxGear = 6;
                carInfo.name = "Lancia Delta HF Integrale";
                carInfo.carClass = "Group A";
                carsDict.Add(21, carInfo);
                //F2 Kit Car
                carInfo.maxRPM = "942.477844238281";
                carInfo.idleRPM = "136.135681152344";
                carInfo.maxGear = 6;
                carInfo.name = "Seat Ibiza Kitcar";
                carInfo.carClass = "F2 Kit Car";
                carsDict.Add(22, carInfo);
                carInfo.maxRPM = "1151.91735839844";
                carInfo.idleRPM = "146.607147216797";
                carInfo.maxGear = 6;
                carInfo.name = "Peugeot 306 Maxi";
                carInfo.carClass = "F2 Kit Car";
                carsDict.Add(23, carInfo);
                //Group R4
                carInfo.maxRPM = "774.926208496094";
                carInfo.idleRPM = "167.551605224609";
                carInfo.maxGear = 6;
                carInfo.name = "Subaru Impreza WRX STI 2011";
                carInfo.carClass = "R4";
                carsDict.Add(24, carInfo);
                carInfo.maxRPM = "785.398193359375";
                carInfo.idleRPM = "178.023590087891";
                carInfo.maxGear = 5;
                carInfo.name = "Mitsubishi Lancer Evolution X";
                carInfo.carClass = "R4";
                carsDict.Add(25, carInfo);
                //2000s
                carInfo.maxRPM = "785.398193359375";
                carInfo.idleRPM = "178.023590087891";
                carInfo.maxGear = 6;
                carInfo.name = "Ford Focus RS Rally 2001";
                carInfo.carClass = "2000s";
                carsDict.Add(26, carInfo);
                carInfo.maxRPM = "785.398193359375";
                carInfo.idleRPM = "157.079635620117";
                carInfo.maxGear = 6;
                carInfo.name = "Subaru Impreza 2001";
                carInfo.carClass = "2000s";
                carsDict.Add(27, carInfo);
                //2010s
                carInfo.maxRPM = "785.398193359375";
                carInfo.idleRPM = "167.551605224609";
                carInfo.maxGear = 6;
                carInfo.name = "MINI Countryman Rally Edition";
                carInfo.carClass = "2010s";
                carsDict.Add(28, carInfo);
                carInfo.maxRPM = "785.398193359375";
                carInfo.idleRPM = "146.607147216797";
                carInfo.maxGear = 6;
                carInfo.name = "Ford Fiesta RS Rally";
                carInfo.carClass = "2010s";
                carsDict.Add(29, carInfo);
                carInfo.maxRPM = "733.038330078125";
                carInfo.idleRPM = "198.967544555664";
                carInfo.maxGear = 6;
                carInfo.name = "VW Polo Rally";
                carInfo.carClass = "2010s";
                carsDict.Add(30, carInfo);
                //Modern Hillclimb
                carInfo.maxRPM = "816.81396484375";
                carInfo.idleRPM = "188.495559692383";
                carInfo.maxGear = 6;
                carInfo.name = "Peugeut 208 T16 Pikes Peak";
                carInfo.carClass = "Modern Hillclimb";
                carsDict.Add(31, carInfo);
                //Historic Hillclimb
                carInfo.maxRPM = "863.93798828125";
                carInfo.idleRPM = "141.371673583984";
                carInfo.maxGear = 6;
                carInfo.name = "Audi Sport quattro S1 PP";
                carInfo.carClass = "Hillclimb";
                carsDict.Add(32, carInfo);
                carInfo.maxRPM = "837.758056640625";
                carInfo.idleRPM = "157.079635620117";
                carInfo.maxGear = 6;
                carInfo.name = "Peugeot 405 T16 Pikes Peak";
                carInfo.carClass = "Hillclimb";
                carsDict.Add(33, carInfo);
                //Rallycross Classic
                carInfo.maxRPM = "733.038330078125";
                carInfo.idleRPM = "146.607147216797";
                carInfo.maxGear = 4;
                carInfo.name = "Mini Classic Rallycross";
                carInfo.carClass = "Rallycross Classic";
                carsDict.Add(34, carInfo);
                //Rallycross Supercars
                carInfo.maxRPM = "911.061889648438";
                carInfo.idleRPM = "141.371673583984";
                carInfo.maxGear = 6;
                carInfo.name = "DS3";
                carInfo.carClass = "RX Supercars";
                carsDict.Add(35, carInfo);
                carInfo.maxRPM = "785.398193359375";
                carInfo.idleRPM = "172.787506103516";
                carInfo.maxGear = 6;
                carInfo.name = "Ford Fiesta Rallycross";
                carInfo.carClass = "RX Supercars";
                carsDict.Add(36, carInfo);
                carInfo.maxRPM = "785.398193359375";
                carInfo.idleRPM = "261.799407958984";
                carInfo.maxGear = 6;
                carInfo.name = "VW Polo Rallycross";
                carInfo.carClass = "RX Supercars";
                carsDict.Add(37, carInfo);
                carInfo.maxRPM = "837.758056640625";
                carInfo.idleRPM = "188.495559692383";
                carInfo.maxGear = 6;
                carInfo.name = "MINI CM RC / Peugeot 208 WRX";
                carInfo.carClass = "RX Supercars";
                carsDict.Add(38, carInfo);
                carInfo.maxRPM = "785.398193359375";
                carInfo.idleRPM = "209.439392089844";
                carInfo.maxGear = 6;
                carInfo.name = "Subaru WRX STI";
                carInfo.carClass = "RX Supercars";
                carsDict.Add(39, carInfo);

            }
        }
        /// <summary>
        /// Builds the three track tables keyed by the invariant-culture text of Tracksize converted
        /// to double. A key differing in any digit is never matched. Near-identical lengths, such
        /// as the two 11435.5 entries, are separate keys.
        /// </summary>
        private void AddTracks()
        {
            {
                rallyTracks = new Dictionary<string, string>();
                rallyTracks.Add("9666.5", "Anadou Farmakas");
                rallyTracks.Add("9665.990234375", "Kathodo Leontiou");
                rallyTracks.Add("5086.830078125", "Pomona Ekrixi");
                rallyTracks.Add("4860.1904296875", "Ampelonas Ormi");
                rallyTracks.Add("4582.009765625", "Korify Dafni");
                rallyTracks.Add("4515.39990234375", "Fourketa Kourva");
                rallyTracks.Add("10688.08984375", "Perasma Platani");
                rallyTracks.Add("10357.8798828125", "Tsiristra Thea");
                rallyTracks.Add("5739.099609375", "Ourea Spevsi");
                rallyTracks.Add("5383.009765625", "Ypsona tou Tasos");
                rallyTracks.Add("7089.41015625", "Abies Koilada");
                rallyTracks.Add("6595.31005859375", "Pedines Epidaxi");
                rallyTracks.Add("9944.8701171875", "Sweet Lamb");
                rallyTracks.Add("10063.58984375", "Geufron Forest");
                rallyTracks.Add("4788.669921875", "Pant Mawr");
                rallyTracks.Add("4821.64990234375", "Pant Mawr Reverse");
                rallyTracks.Add("4993.259765625", "Bidno Moorland");
                rallyTracks.Add("5165.9501953125", "Bidno Moorland Reverse");
                rallyTracks.Add("11435.5107421875", "River Severn Valley");
                rallyTracks.Add("11435.55078125", "Bronfelen");
                rallyTracks.Add("5717.39990234375", "Fferm Wynt");
                rallyTracks.Add("5717.3896484375", "Fferm Wynt Reverse");
                rallyTracks.Add("5718.099609375", "Dyffryn Afon");
                rallyTracks.Add("5718.10009765625", "Dyffryn Afon Reverse");
                rallyTracks.Add("10866.8603515625", "Vallee descendante");
                rallyTracks.Add("10805.220703125", "Route de Turini");
                rallyTracks.Add("6846.830078125", "Col de Turini - Depart en descente");
                rallyTracks.Add("6843.3203125", "Route de Turini Montee");
                rallyTracks.Add("4015.35986328125", "Route de Turini Descente");
                rallyTracks.Add("3952.15014648438", "Approche du Col de Turini - Montee");
                rallyTracks.Add("9831.4501953125", "Pra d'Alart");
                rallyTracks.Add("9831.970703125", "Col de Turini - Depart");
                // This key and the next differ by exactly 1. ProcessData's position check adds 1
                // to this one to reach the next.
                rallyTracks.Add("5175.91015625", "Col de Turini - Descente");
                rallyTracks.Add("5176.91015625", "Gordolon - Courte montee");
                rallyTracks.Add("4729.5400390625", "Col De Turini - Sprint en Montee");
                rallyTracks.Add("4730.02001953125", "Col De Turini - Sprint en descente");
                rallyTracks.Add("11684.169921875", "Oberstein");
                rallyTracks.Add("10805.2392578125", "Hammerstein");
                rallyTracks.Add("11684.220703125", "Frauenberg");
                rallyTracks.Add("5393.2197265625", "Waldaufstieg");
                rallyTracks.Add("6015.07958984375", "Waldabstieg");
                rallyTracks.Add("6318.7099609375", "Kreuzungsring");
                rallyTracks.Add("5685.27978515625", "Kreuzungsring Reverse");
                rallyTracks.Add("10699.9599609375", "Ruschberg");
                rallyTracks.Add("5855.68017578125", "Verbundsring");
                rallyTracks.Add("5550.85986328125", "Verbundsring Reverse");
                rallyTracks.Add("4937.85009765625", "Flugzeugring");
                rallyTracks.Add("5129.0400390625", "Flugzeugring Reverse");
                rallyTracks.Add("15041.48046875", "Kontinjärvi");
                rallyTracks.Add("14954.6796875", "Hämelahti");
                rallyTracks.Add("7509.3798828125", "Kailajärvi");
                rallyTracks.Add("7553.4599609375", "Paskuri");
                rallyTracks.Add("7427.68994140625", "Naarajärvi");
                rallyTracks.Add("7337.35986328125", "Jyrkysjärvi");
                rallyTracks.Add("16205.1904296875", "Kakaristo");
                rallyTracks.Add("16205.259765625", "Pitkäjärvi");
                rallyTracks.Add("8042.5205078125", "Iso Oksjärvi");
                rallyTracks.Add("8057.52978515625", "Oksala");
                rallyTracks.Add("8147.560546875", "Kotajärvi");
                rallyTracks.Add("8147.419921875", "Järvenkylä");
                rallyTracks.Add("11920.2802734375", "Ransbysäter");
                rallyTracks.Add("12122.2001953125", "Hamra");
                rallyTracks.Add("12122.009765625", "Lysvik");
                rallyTracks.Add("11500.720703125", "Norraskoga");
                rallyTracks.Add("5247.4599609375", "Älgsjön Sprint");
                rallyTracks.Add("7057.25", "Elgsjön");
                rallyTracks.Add("4802.4599609375", "Skogsrallyt");
                rallyTracks.Add("7054.830078125", "Älgsjön");
                rallyTracks.Add("4911.22998046875", "Östra Hinnsjön");
                rallyTracks.Add("6666.27978515625", "Stor-jangen Sprint");
                rallyTracks.Add("6692.23974609375", "Stor-jangen Sprint Reverse");
                rallyTracks.Add("4932.33984375", "Björklangen");
            }
            {
                // hillclimb
                hillclimbTracks = new Dictionary<string, string>();
                // 19476.46875 and 19476.5 are separate keys, as are the lengths in each pair of
                // stage entries that follow.
                hillclimbTracks.Add("19476.46875", "Pikes Peak");
                hillclimbTracks.Add("6327.68994140625", "Pikes Peak [S1]");
                hillclimbTracks.Add("6456.3603515625", "Pikes Peak [S2]");
                hillclimbTracks.Add("7077.2001953125", "Pikes Peak [S3]");

                hillclimbTracks.Add("19476.5", "Pikes Peak [Gravel/Mixed Surface]");
                hillclimbTracks.Add("6327.7001953125", "Pikes Peak [Gravel/Mixed Surface][S1]");
                hillclimbTracks.Add("6456.3701171875", "Pikes Peak [Gravel/Mixed Surface][S2]");
                hillclimbTracks.Add("7077.2099609375", "Pikes Peak [Gravel/Mixed Surface][S3]");
            }
   
            {
                // Looked up only when LapsTotal is above 1. If the length is not found, it stays
                // as the track name.
                rallycrossTracks = new Dictionary<string, string>();
                rallycrossTracks.Add("1348.85400390625", "Lydden Hill [Full]");
                rallycrossTracks.Add("989.755187988281", "Lydden Hill [Clubman]");
                rallycrossTracks.Add("575.174621582031", "Lydden Hill [Junior]");
                rallycrossTracks.Add("1036.09704589844", "Hell [Full]");
                rallycrossTracks.Add("985.949890136719", "Hell [Clubman]");
                rallycrossTracks.Add("1207.18798828125", "Höljes [Full]");
                rallycrossTracks.Add("936.910827636719", "Höljes [Clubman]");
                rallycrossTracks.Add("682.932312011719", "Höljes [Junior]");

            }
        }

    }
}
