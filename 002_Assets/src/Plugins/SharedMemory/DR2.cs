/*
 * Turns a stream of telemetry packets into the shared race state held by GlobalSimData, for the
 * sim identified as Sim_ID.DR2. The constructor builds lookup tables of cars and stages, then
 * blocks in a polling loop that runs while SimConnect.SimRunning reports the sim's process, and
 * passes every received byte array to ProcessPacket. ProcessPacket casts each array into a
 * CodeMasterExtended struct held in the data field. ProcessData then compares that struct with
 * values kept from the previous packet to decide whether a new session began. After a reset, the
 * first valid packet identifies car, stage and session from engine figures and track length and
 * publishes them. Every valid packet then updates laps, sectors, inputs, gear, rpm, speed and
 * brake temperatures. The instance fields carry state from one packet to the next, so packets have
 * to be processed in arrival order.
 */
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
    /// Holds the per-packet comparison state and the lookup tables for one connection; constructing
    /// an instance does the whole job, since the constructor returns only after the sim process
    /// stops.
    /// </summary>
    public class DR2
    {
        /// <summary>
        /// Full car table keyed 1 to 66; each entry pairs the engine maximum rpm and idle rpm,
        /// stored as invariant-culture strings, with a gear count, and ProcessData picks the first
        /// entry whose three values equal the packet's. Keys 1 to 5 carry combined names that
        /// rallyCarsDict or rallycrossCarsDict replace once the session type is known.
        /// </summary>
        private Dictionary<int, car> carsDict;
        /// <summary>
        /// Rally names for the shared keys 1 to 5 of carsDict, used only when the stage length is
        /// found in rallyTracks.
        /// </summary>
        private Dictionary<int, car> rallyCarsDict;
        /// <summary>
        /// Rallycross names for the same keys 1 to 5, used when the packet reports more than one
        /// total lap.
        /// </summary>
        private Dictionary<int, car> rallycrossCarsDict;
        /// <summary>
        /// Most recent packet, replaced by ProcessPacket before each ProcessData call; until the
        /// first packet arrives it is the default struct with every field zero, which is what
        /// Reset_All_Data reads during construction.
        /// </summary>
        private CodeMasterExtended data;
        /// <summary>
        /// Stage names keyed by the reported track length written with the invariant culture; set
        /// to null once the polling loop ends.
        /// </summary>
        private Dictionary<string, string> rallyTracks;
        /// <summary>
        /// Rallycross circuit names keyed the same way; consulted whenever LapsTotal is above 1.
        /// </summary>
        private Dictionary<string, string> rallycrossTracks;
        /// <summary>
        /// Free-roam area names, consulted only when the length matches no rally stage.
        /// </summary>
        private Dictionary<string, string> freeRoamTracks;

        /// <summary>
        /// Elapsed time from the previous valid packet; a smaller value in the next packet is the
        /// first hint of a restarted session.
        /// </summary>
        private float oldElapsedTime;
        /// <summary>
        /// Environment.TickCount when the previous valid packet finished; a session restart
        /// detected more than 20000 ms later calls the reset with true instead of false.
        /// </summary>
        private int Oldticks;
        /// <summary>
        /// True after Reset_All_Data until the next valid packet re-identifies car, stage and
        /// session; while it is true, further reset calls return immediately, so several triggers
        /// in one packet clear GlobalSimData only once.
        /// </summary>
        private bool isReset;
        /// <summary>
        /// Set at the end of a valid ProcessData pass and consumed by ProcessPacket, which raises
        /// OnSimDataUpdated and clears it; packets rejected by ProcessData's opening guard raise
        /// nothing.
        /// </summary>
        private bool refreshLCD;
        /// <summary>
        /// Resolved at identification; "Unknown" when no car entry matches the engine figures.
        /// </summary>
        private string CarName;
        private string CarClass;
        /// <summary>
        /// Starts as the invariant-culture track length and is replaced by the stage or circuit
        /// name when a table contains that text.
        /// </summary>
        private string TrackName;
        /// <summary>
        /// Zero right after a reset, which keeps the length-change check in ProcessData from firing
        /// until the first identification stores a length.
        /// </summary>
        private double TrackLength;
        private int MaxRPM;
        private int MaxGear;
        /// <summary>
        /// Engine figures from the packet at the last identification; a change in either of them,
        /// or in MaxGear, is treated as a car change and forces a full reset.
        /// </summary>
        private double maxRPM_double;
        private double idleRPM_double;
        /// <summary>
        /// Holds the laps field of the previous packet and is compared against LapsCompleted to
        /// spot a lap count going backwards.
        /// </summary>
        private float oldLaps;
        /// <summary>
        /// Current lap time of the previous packet; if it drops while the lap count stays equal,
        /// the lap was restarted and a partial reset follows.
        /// </summary>
        private float oldCurrentLaptime;
        /// <summary>
        /// Session label published to GlobalSimData: "Rally", "Rallycross", "FreeRoam" or
        /// "Unknown".
        /// </summary>
        private string Session;

        /// <summary>
        /// Identifies this sim to SimConnect.SimRunning and, in its string form, in
        /// CarTrackSessionChange.
        /// </summary>
        private Sim_ID simID = Sim_ID.DR2;
        /// <summary>
        /// Builds the tables, marks the state as reset, then blocks. Each pass of the loop asks
        /// SimConnect.SimRunning whether one of ProcessNames is running for this sim and drains
        /// whatever Receive.GetData has queued. Only when that check fails does it drop the track
        /// tables, clear GlobalSimData and return, so the caller needs to run this constructor on a
        /// thread it can afford to block.
        /// </summary>
        public DR2(List<string> ProcessNames)
        {
            // Tables are filled before the first reset so the first packet can be identified.
            AddCars();
            AddTracks();
            // With isReset still false, this call clears GlobalSimData to one sector and sets
            // isReset, so the first valid packet runs the identification branch of ProcessData.
            Reset_All_Data(true);
            Session = "";

            bool waitcheck = true;
            // Tick stamp of the last processed packet.
            int ticks = Environment.TickCount;

            while (SimConnect.SimRunning(ProcessNames, simID))
            {
                try
                {
                    // Null means nothing arrived; otherwise the list may hold several packets,
                    // processed in order.
                    List<byte[]> bytes = Receive.GetData();
                    if (bytes == null)
                    {
                        if (!waitcheck && ticks + 2000 < Environment.TickCount)
                        {
                            waitcheck = true;
                        }
                        // Sleeping 1 ms keeps the empty-queue case from spinning a core while
                        // still polling often.
                        Thread.Sleep(1);
                    }
                    else
                    {
                        foreach (byte[] result in bytes)
                        {
                            // ProcessPacket catches its own exceptions, so one bad packet does not
                            // stop the rest of the batch.
                            ProcessPacket(result);
                            ticks = Environment.TickCount;
                            waitcheck = false;
                        }
                    }
                }
                catch (Exception e)
                {
                    // Exceptions from receiving are recorded and the loop continues, so the loop
                    // ends only when SimRunning returns false.
                    GlobalSimData.AddException(e);
                }
            }
            // Track tables are released once the sim has stopped.
            rallyTracks = null;
            freeRoamTracks = null;
            rallycrossTracks = null;

            // Leaves the shared state empty with a single sector for whatever runs next.
            GlobalSimData.Clear(1, false);
        }

        /// <summary>
        /// Returns early on null, casts the bytes into data, runs ProcessData, and notifies
        /// listeners only when ProcessData reached its update block.
        /// </summary>
        private void ProcessPacket(byte[] receiveBytes)
        {
            if (receiveBytes is null) return;
            try
            {
                // Overwrites data for every packet; ProcessData always works on the newest one and
                // compares it with the old values it stored itself.
                data = ByteCaster.GetStructure<CodeMasterExtended>(receiveBytes);
                ProcessData();

                if (refreshLCD)
                {
                    // The notification goes out only after every update for this packet has been
                    // applied.
                    GlobalSimData.OnSimDataUpdated();
                }
                // Cleared after each packet so the next one must set it again to trigger a
                // notification.
                refreshLCD = false;
            }
            catch (Exception e)
            {
                GlobalSimData.AddException(e);
            }
        }

        /// <summary>
        /// Compares the packet with the values kept from the previous one to detect a new session,
        /// re-identifies car, stage and session after any reset, then pushes the live values to
        /// GlobalSimData. It is public, but it reads the data field, so ProcessPacket has to fill
        /// that field first.
        /// </summary>
        public void ProcessData()
        {
            // Packets with no elapsed time, no total laps or no track size are dropped before any
            // state is touched, including the old values stored at the end; the next valid packet
            // is then compared with the last valid one.
            if (data.timeElapsed <= 0 || data.LapsTotal <= 0 || data.Tracksize <= 0) return;

            // Elapsed time going backwards is not enough on its own; the reset also needs distance
            // or Meter at or below zero.
            if (oldElapsedTime > data.timeElapsed) //new session?
            {
                if (data.distance <= 0 || data.Meter <= 0) //lets call it a new session
                {
                    // Example: if the last valid packet finished at tick 100000 and this one
                    // arrives at 125000, then 125000 > 120000, so the reset is called with true.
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
            // A LapsCompleted lower than the previous packet's laps value points to a restart.
            if (data.LapsCompleted < oldLaps) //new session?
            {
                Reset_All_Data(false);
            }
            // The lap time dropping while the completed count stays the same means the same lap
            // started over.
            if (data.lapTimeCurrent < oldCurrentLaptime && data.LapsCompleted == oldLaps) //new session?
            {
                Reset_All_Data(false);
            }
            // The float is converted to double so it can be compared with the stored TrackLength
            // and formatted into a table key.
            double tracklength = Convert.ToDouble(data.Tracksize);
            // TrackLength is zero after a reset, so only a change against an already identified
            // stage triggers here.
            if (TrackLength != tracklength && TrackLength != 0) //new session?
            {
                // This pair is exempt because identification can store 5176.91015625 by adding 1
                // to a reported 5175.91015625. The packet then keeps reporting the lower value
                // while the stored one is higher, and that must not count as a stage change.
                if (!((TrackLength == 5176.91015625 && tracklength == 5175.91015625)))
                {
                    Reset_All_Data(true);
                }
            }

            // Idle rpm, maximum rpm or gear count differing from the last identification counts as
            // a car change. Before the first identification the stored values are zero, but
            // Reset_All_Data then returns at once because isReset is already true.
            if ((idleRPM_double != Convert.ToDouble(data.m_idle_rpm) || maxRPM_double != Convert.ToDouble(data.maxEngineRPM) || MaxGear != data.maxGear))
            {
                Reset_All_Data(true);
            }

            if (data.timeElapsed > 0)
            {
                // The packet describes only the player's car, so that car is published as driver
                // 1.
                int playerID = 1;

                // Identification runs on the first valid packet after any reset and then clears
                // isReset.
                if (isReset)
                {
                    maxRPM_double = Convert.ToDouble(data.maxEngineRPM);
                    idleRPM_double = Convert.ToDouble(data.m_idle_rpm);
                    MaxGear = Convert.ToInt32(data.maxGear);
                    // Engine figures are matched as invariant-culture strings, so the comparison
                    // does not depend on the machine's decimal separator.
                    string maxRpm = maxRPM_double.ToString(CultureInfo.InvariantCulture);
                    string idleRpm = idleRPM_double.ToString(CultureInfo.InvariantCulture);
                    int key = 0;
                    // Takes the first entry whose maximum rpm, idle rpm and gear count all equal
                    // the packet's. Example: the strings "837.758056640625" and "178.023590087891"
                    // with 5 gears match key 1.
                    foreach (KeyValuePair<int, car> car in carsDict)
                    {
                        if (car.Value.maxRPM == maxRpm && car.Value.idleRPM == idleRpm && car.Value.maxGear == MaxGear)
                        {
                            CarName = car.Value.name;
                            CarClass = car.Value.carClass;
                            key = car.Key;
                            break;
                        }
                    }
                    // Table keys start at 1, so key 0 means no entry matched.
                    if (key == 0)
                    {
                        CarClass = "Unknown";
                        CarName = "Unknown";
                    }
                    TrackLength = Convert.ToDouble(data.Tracksize);
                    // Until a table lookup replaces it, the name is the length text itself, which
                    // is also the key format of all three track tables.
                    TrackName = TrackLength.ToString(CultureInfo.InvariantCulture);
                    Session = "Unknown";
                    // A lap total above 1 is the only rallycross test; any positive total up to 1
                    // takes the rally and free-roam path.
                    if (data.LapsTotal > 1)
                    {
                        Session = "Rallycross";
                        if (rallycrossTracks.ContainsKey(TrackName)) TrackName = rallycrossTracks[TrackName];
                        // Keys 1 to 5 of carsDict are shared with the rallycross table, whose
                        // entries replace the combined name and class.
                        if (key > 0 && key < 6)
                        {
                            CarName = rallycrossCarsDict[key].name;
                            CarClass = rallycrossCarsDict[key].carClass;
                        }
                    }
                    else
                    {
                        // A reported 5175.91015625 can stand for either of two rallyTracks
                        // entries, 5175.91015625 and 5176.91015625, and the code tells them apart
                        // by the car's position early in the run.
                        if (TrackLength == 5175.91015625)
                        {
                            // While lapTimeCurrent is below 11, y and z both below -200 select the
                            // second entry: the length becomes 5176.91015625 and its text finds
                            // that key. In any other position the reported length stays as it is.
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
                                // Later in the run the reported length is used unchanged, so any
                                // identification that happens at a lap time of 11 or more lands on
                                // the 5175.91015625 entry.
                                TrackLength = Convert.ToDouble(data.Tracksize);
                                TrackName = TrackLength.ToString(CultureInfo.InvariantCulture);
                            }
                        }
                        // A length found in neither the rally table nor the free-roam table leaves
                        // Session as "Unknown" and keeps the numeric name.
                        if (rallyTracks.ContainsKey(TrackName))
                        {
                            Session = "Rally";
                            TrackName = rallyTracks[TrackName];
                            if (key > 0 && key < 6)
                            {
                                CarName = rallyCarsDict[key].name;
                                CarClass = rallyCarsDict[key].carClass;
                            }
                        }
                        else if (freeRoamTracks.ContainsKey(TrackName))
                        {
                            Session = "FreeRoam";
                            TrackName = freeRoamTracks[TrackName];
                        }
                    }
                    // The packet's sector is zero-based, so the current sector plus one is the
                    // starting sector count; ChangeSectorCount below grows it as higher sectors
                    // appear.
                    int sectors = Convert.ToInt32(data.sector + 1);
                    // Clearing again here sizes the shared state for the sector the car is
                    // currently in.
                    GlobalSimData.Clear(sectors, false);
                    // The track argument is the length text rather than the resolved name, and the
                    // sim is named by its Sim_ID string.
                    GlobalSimData.CarTrackSessionChange(simID.ToString(), CarClass, TrackLength.ToString(CultureInfo.InvariantCulture), Session);
                    // Registers the player with the laps already completed and the track size in
                    // meters.
                    GlobalSimData.AddDriver(playerID, Convert.ToInt32(data.LapsCompleted), Convert.ToDouble(data.Tracksize), PersonalBestData.Unit.meters);
                    GlobalSimData.SetPlayerID(playerID);
                    // Engine rpm values from the packet are scaled by 10 wherever they are stored
                    // or published.
                    MaxRPM = Convert.ToInt32(data.maxEngineRPM * 10);
                    // Race length is published in laps, taken from the packet's total.
                    GlobalSimData.SetRaceLength(new RaceLength(Convert.ToInt32(data.LapsTotal)));
                    GlobalSimData.SetMaxGear(Convert.ToInt32(data.maxGear));
                    GlobalSimData.SetMaxRPM(data.maxEngineRPM * 10d);
                    // Session, track, car and class go out as resolved above, with "Unknown"
                    // wherever no table matched.
                    GlobalSimData.SetSessionName(Session);
                    GlobalSimData.SetTrackName(TrackName);
                    GlobalSimData.SetCarName(CarName);
                    GlobalSimData.SetCarClassName(CarClass);
                    // Clearing the flag ends identification, and from now on resets can run again.
                    isReset = false;
                }
                // The current lap time is wrapped once and reused for the sector arithmetic and
                // the lap-time update below.
                CustomTimes c_time = new CustomTimes(data.lapTimeCurrent, false);
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Elapsedtime, new CustomTimes(data.timeElapsed, false));
                int driver_laps = GlobalSimData.GetDriversLapCount(playerID);

                // Adds a lap whenever the stored count is below LapsCompleted + 1. Example:
                // LapsCompleted 2 with a stored count of 2 gives 2 < 3, so LastLapTime is recorded
                // with lap number 2 and its final sector confirmed.
                if (driver_laps < data.LapsCompleted + 1)
                {
                    GlobalSimData.AddLap(playerID, new CustomTimes(data.LastLapTime, false, 3), Convert.ToInt32(data.LapsCompleted), Confirmed.LapAndFinalSectorConfirmed);
                }

                // One-based sector the car is in now; the work below happens only on the first
                // packet whose sector differs from the stored one.
                int secstoset = Convert.ToInt32(data.sector + 1);
                int driversector = GlobalSimData.GetDriversInSector(playerID);
                if (driversector != secstoset)
                {
                    // A sector number beyond the current count extends the count rather than being
                    // dropped.
                    if (secstoset > GlobalSimData.GetSectorCount())
                    {
                        GlobalSimData.ChangeSectorCount(secstoset);
                    }
                    // The zero-based index of the current sector is also the one-based number of
                    // the sector just finished. Index 0 means a new lap has begun, and nothing is
                    // stored for it here.
                    int currsector = Convert.ToInt32(data.sector);
                    if (currsector > 0)
                    {
                        // On entering the second sector, the packet's currS1 is stored as sector
                        // 1, provided it does not exceed the current lap time.
                        if (data.currS1 <= data.lapTimeCurrent && currsector == 1)
                        {
                            CustomTimes cts = new CustomTimes(data.currS1, false, 3);
                            GlobalSimData.AddCurrentSector(playerID, cts, 1, true);
                        }
                        else if (data.currS2 <= data.lapTimeCurrent && currsector == 2)
                        {
                            // On entering the third sector, the packet's currS2 is stored as
                            // sector 2 under the same check.
                            CustomTimes cts = new CustomTimes(data.currS2, false, 3);
                            GlobalSimData.AddCurrentSector(playerID, cts, 2, true);
                        }
                        else
                        {
                            // In all other cases, the sector time is the current lap time minus
                            // the combined time of the earlier sectors. Example: 95000 ms into the
                            // lap with 60000 ms combined stores 35000 ms. If the lap time is not
                            // larger, the whole lap time is stored instead.
                            CustomTimes sec_time = GlobalSimData.GetCombinedSectorTime(playerID, currsector - 1);
                            if (c_time.totalTimeInMS > sec_time.totalTimeInMS)
                            {
                                CustomTimes cts = new CustomTimes(c_time.totalTimeInMS - sec_time.totalTimeInMS, false, 3);
                                GlobalSimData.AddCurrentSector(playerID, cts, currsector, true);
                            }
                            else
                            {
                                GlobalSimData.AddCurrentSector(playerID, c_time, currsector, true);
                            }
                        }
                    }
                }

                if (data.LapsTotal > 0)
                {
                    // The progress passed on is distance minus completed laps, floored at zero.
                    double progress = data.distance - data.LapsCompleted;
                    if (progress < 0) progress = 0;
                    // The one-based sector and the clamped progress accompany the current lap
                    // time.
                    GlobalSimData.UpdateCurrentLapTime(playerID, c_time, Convert.ToInt32(data.sector + 1), progress);
                }
                // Position arrives as a float and is rounded to an integer.
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Pos, new CustomInt(Convert.ToInt32(data.position), false));
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Throttle_Bar, data.throttle); //Demonstration of how to update custom data dictionary fields
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Brake_Bar, data.brake);
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Clutch_Bar, data.clutch);
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Steering_D_Bar, data.steer);
                // A gear value of 10 is published as -1; any other value is passed through as an
                // integer.
                if (data.gear == 10) GlobalSimData.UpdateGear(-1);
                else GlobalSimData.UpdateGear(Convert.ToInt32(data.gear));
                // Scaled by 10 like the published maximum rpm, so both stay on the same scale.
                GlobalSimData.UpdateRPM(data.rpm * 10d);
                GlobalSimData.UpdateSpeedMeterPerSecond(data.speed);

                // Brake temperatures are passed as Celsius; the packet's bl and br corners feed
                // the rear-left and rear-right keys.
                GlobalSimData.UpdateTemperatureCelsius(KeyShort.FLBrakeTemp, data.BrakeTemps_fl);
                GlobalSimData.UpdateTemperatureCelsius(KeyShort.FRBrakeTemp, data.BrakeTemps_fr);
                GlobalSimData.UpdateTemperatureCelsius(KeyShort.RLBrakeTemp, data.BrakeTemps_bl);
                GlobalSimData.UpdateTemperatureCelsius(KeyShort.RRBrakeTemp, data.BrakeTemps_br);
                // The car speed and all four wheel speeds are passed unchanged to the lockup
                // check.
                GlobalSimData.WheelLockups(data.speed, data.wheel_speed_fl, data.wheel_speed_fr, data.wheel_speed_bl, data.wheel_speed_br);

                // Reached only for valid packets, so only those raise OnSimDataUpdated in
                // ProcessPacket.
                refreshLCD = true;
            }


            // These values are updated only on packets that pass the opening guard, so the next
            // packet's restart checks compare against the last valid packet.
            oldCurrentLaptime = data.lapTimeCurrent;
            oldLaps = data.laps;
            Oldticks = Environment.TickCount;
            oldElapsedTime = data.timeElapsed;
        }
        /// <summary>
        /// Clears shared state to a single sector and zeroes TrackLength so the next valid packet
        /// re-identifies everything. The first call after an identification does the work; later
        /// calls return at once until ProcessData clears isReset.
        /// </summary>
        private void Reset_All_Data(bool full)
        {
            if (isReset) return;
            GlobalSimData.Clear(1, false);
            TrackLength = 0;
            // Resyncs the lap baseline to the current packet so the lap-count check does not fire
            // again immediately.
            oldLaps = data.laps;
            Session = "Unknown";
            if (full)
            {
                Session = "Unknown";
            }
            isReset = true;
        }

        /// <summary>
        /// Table entry; the engine figures are stored as text in the form ProcessData produces with
        /// the invariant culture, so matching is exact string equality.
        /// </summary>
        private struct car
        {
            public string maxRPM;
            public string idleRPM;
            public int maxGear;
            public string name;
            public string carClass;
        }

        /// <summary>
        /// Fills the three track tables keyed by reported length text. Dictionary.Add throws on a
        /// duplicate key, so every length within a table must be distinct. Lengths that differ only
        /// in late digits, such as 5717.39990234375 and 5717.3896484375, are separate stages.
        /// </summary>
        private void AddTracks()
        {
            rallyTracks = new Dictionary<string, string>();   //(name top, new name down)
            rallyTracks.Add("8256.8603515625", "Las Juntas");
            rallyTracks.Add("8265.9501953125", "Camino a La Puerta");
            rallyTracks.Add("5303.7900390625", "Camino de acantilados y rocas");
            rallyTracks.Add("2845.6298828125", "El Rodeo");
            rallyTracks.Add("2779.48999023438", "La Merced");
            rallyTracks.Add("5294.81982421875", "Camino de acantilados y rocas inverso");
            rallyTracks.Add("7667.31982421875", "Valle de los puentes");
            rallyTracks.Add("7929.18994140625", "Valle de los puentes a la inversa");
            rallyTracks.Add("3353.0400390625", "Miraflores");
            rallyTracks.Add("4171.5", "San Isidro");
            rallyTracks.Add("4082.2998046875", "Camino a Coneta");
            rallyTracks.Add("3494.01000976563", "Huillaprima");
            rallyTracks.Add("13304.1201171875", "Mount Kaye Pass");
            rallyTracks.Add("13301.109375", "Mount Kaye Pass Reverse");
            rallyTracks.Add("6951.15966796875", "Rockton Plains");
            rallyTracks.Add("6221.490234375", "Yambulla Mountain Descent");
            rallyTracks.Add("6398.90966796875", "Yambulla Mountain Ascent");
            rallyTracks.Add("7116.14990234375", "Rockton Plains Reverse");
            rallyTracks.Add("12341.25", "Chandlers Creek");
            rallyTracks.Add("12305.0400390625", "Chandlers Creek Reverse");
            rallyTracks.Add("5277.02978515625", "Noorinbee Ridge Ascent");
            rallyTracks.Add("7007.02001953125", "Taylor Farm Sprint");
            rallyTracks.Add("7052.2998046875", "Bondi Forest");
            rallyTracks.Add("5236.91015625", "Noorinbee Ridge Descent");
            rallyTracks.Add("11507.4404296875", "Te Awanga Forward");
            rallyTracks.Add("11437.0703125", "Ocean Beach");
            rallyTracks.Add("4799.84033203125", "Te Awanga Sprint Forward");
            rallyTracks.Add("6624.0302734375", "Ocean Beach Sprint Forward");
            rallyTracks.Add("6584.10009765625", "Ocean Beach Sprint Reverse");
            rallyTracks.Add("4688.52978515625", "Te Awanga Sprint Reverse");
            rallyTracks.Add("16057.8505859375", "Waimarama Point Forward");
            rallyTracks.Add("15844.529296875", "Waimarama Point Reverse");
            rallyTracks.Add("7137.81005859375", "Elsthorpe Sprint Forward");
            rallyTracks.Add("8807.490234375", "Waimarama Sprint Forward");
            rallyTracks.Add("8733.98046875", "Waimarama Sprint Reverse");
            rallyTracks.Add("6643.490234375", "Elsthorpe Sprint Reverse");
            rallyTracks.Add("16475.009765625", "Zarobka");
            rallyTracks.Add("16615", "Zagorze");
            rallyTracks.Add("7840.1796875", "Kopina");
            rallyTracks.Add("9254.900390625", "Marynka");
            rallyTracks.Add("9194.3203125", "Borysik");
            rallyTracks.Add("8159.81982421875", "Jozefin");
            rallyTracks.Add("13295.6796875", "Jezioro Rotcze");
            rallyTracks.Add("13180.3798828125", "Zienki");
            rallyTracks.Add("6622.080078125", "Czarny Las");
            rallyTracks.Add("6698.81005859375", "Lejno");
            rallyTracks.Add("6655.5400390625", "Jagodno");
            rallyTracks.Add("6437.80029296875", "Jezioro Lukie");
            rallyTracks.Add("14348.3603515625", "Comienzo De Bellriu");
            rallyTracks.Add("13164.330078125", "Final de Bellriu");
            rallyTracks.Add("7005.68994140625", "Ascenso por valle el Gualet");
            rallyTracks.Add("6815.4501953125", "Vinedos dentro del valle Parra");
            rallyTracks.Add("7297.27001953125", "Ascenso bosque Montverd");
            rallyTracks.Add("6143.5703125", "Salida desde Montverd");
            rallyTracks.Add("10568.4296875", "Centenera");
            rallyTracks.Add("10584.6796875", "Camino a Centenera");
            rallyTracks.Add("4562.80029296875", "Descenso por carretera");
            rallyTracks.Add("6547.39990234375", "Vinedos Dardenya");
            rallyTracks.Add("6194.7099609375", "Vinedos Dardenya inversa");
            rallyTracks.Add("4380.740234375", "Subida por carretera");
            rallyTracks.Add("12228.830078125", "North Fork Pass");
            rallyTracks.Add("12276.1201171875", "North Fork Pass Reverse");
            rallyTracks.Add("6701.61962890625", "Hancock Creek Burst");
            rallyTracks.Add("6488.330078125", "Fuller Mountain Descent");
            rallyTracks.Add("6468.2998046875", "Fuller Mountain Ascent");
            rallyTracks.Add("6681.60986328125", "Fury Lake Depart");
            rallyTracks.Add("12856.66015625", "Beaver Creek Trail Forward");
            rallyTracks.Add("12765.919921875", "Beaver Creek Trail Reverse");
            rallyTracks.Add("6229.10986328125", "Hancock Hill Sprint Forward");
            rallyTracks.Add("6604.0302734375", "Tolt Valley Sprint Reverse");
            rallyTracks.Add("6575.8701171875", "Tolt Valley Sprint Forward");
            rallyTracks.Add("6109.5400390625", "Hancock Hill Sprint Reverse");
            rallyTracks.Add("14929.7998046875", "Kontinjärvi");
            rallyTracks.Add("14866.08984375", "Hämelahti");
            rallyTracks.Add("7515.40966796875", "Kailajärvi");
            rallyTracks.Add("7340.3798828125", "Jyrkysjärvi");
            rallyTracks.Add("7310.5400390625", "Naarajärvi");
            rallyTracks.Add("7461.65966796875", "Paskuri");
            rallyTracks.Add("16205.1904296875", "Kakaristo");
            rallyTracks.Add("16205.259765625", "Pitkäjärvi");
            rallyTracks.Add("8042.5205078125", "Iso Oksjärvi");
            rallyTracks.Add("8147.419921875", "Järvenkylä");
            rallyTracks.Add("8147.560546875", "Kotajärvi");
            rallyTracks.Add("8057.52978515625", "Oksala");
            rallyTracks.Add("11487.189453125", "Oberstein");
            rallyTracks.Add("11551.16015625", "Frauenberg");
            rallyTracks.Add("5361.90966796875", "Waldaufstieg");
            rallyTracks.Add("5666.25", "Kreuzungsring reverse");
            rallyTracks.Add("6121.8701171875", "Kreuzungsring");
            rallyTracks.Add("5882.1796875", "Waldabstieg");
            rallyTracks.Add("10805.23046875", "Hammerstein");
            rallyTracks.Add("10699.9599609375", "Ruschberg");
            rallyTracks.Add("5855.6796875", "Verbundsring");
            rallyTracks.Add("5129.0400390625", "Innerer Feld-Sprint");
            rallyTracks.Add("4937.85009765625", "Innerer Feld-Sprint (umgekehrt)");
            rallyTracks.Add("5550.85009765625", "Verbundsring Reverse");
            rallyTracks.Add("9666.5", "Anodou Farmakas");
            rallyTracks.Add("9665.990234375", "Kathodo Leontiou");
            rallyTracks.Add("5086.830078125", "Pomona Erixi");
            rallyTracks.Add("4515.39990234375", "Fourketa Kourva");
            rallyTracks.Add("4582.009765625", "Koryfi Dafni");
            rallyTracks.Add("4860.1904296875", "Ampelonas Ormi");
            rallyTracks.Add("10487.060546875", "Perasma Platani");
            rallyTracks.Add("10357.8798828125", "Tsiristra Thea");
            rallyTracks.Add("5739.099609375", "Ourea Spevsi");
            rallyTracks.Add("6595.31005859375", "Pedines Epidaxi");
            rallyTracks.Add("6888.39990234375", "Abies Koilada");
            rallyTracks.Add("5383.009765625", "Ypsona tou Dasos");
            rallyTracks.Add("9831.4501953125", "Pra d’Alart");
            rallyTracks.Add("9832.0205078125", "Col de Turini Depart");
            // This pair differs by exactly 1 and is resolved by the position check in ProcessData.
            rallyTracks.Add("5175.91015625", "Col de Turini - Descente");
            rallyTracks.Add("5176.91015625", "Gordolon - Courte montee");
            rallyTracks.Add("4730.02001953125", "Col de Turini - Sprint en descente");
            rallyTracks.Add("4729.5400390625", "Col de Turini sprint en montee");
            rallyTracks.Add("10866.8603515625", "Vallee descendante");
            rallyTracks.Add("10805.220703125", "Route de Turini");
            rallyTracks.Add("6846.830078125", "Col de Turini - Depart en descente");
            rallyTracks.Add("3952.15014648438", "Approche du Col de Turini - Montee");
            rallyTracks.Add("4015.35986328125", "Route de Turini Descente");
            rallyTracks.Add("6843.3203125", "Route de Turini Montee");
            rallyTracks.Add("11922.6201171875", "Ransbysäter");
            rallyTracks.Add("11503.490234375", "Norraskoga");
            rallyTracks.Add("5248.35986328125", "Älgsjön Sprint");
            rallyTracks.Add("6693.43994140625", "Stor-jangen Sprint Reverse");
            rallyTracks.Add("6666.89013671875", "Stor-jangen Sprint");
            rallyTracks.Add("4804.0302734375", "Skogsrallyt");
            rallyTracks.Add("12123.740234375", "Hamra");
            rallyTracks.Add("12123.5908203125", "Lysvik");
            rallyTracks.Add("7058.47998046875", "Elgsjön");
            rallyTracks.Add("4931.990234375", "Björklangen");
            rallyTracks.Add("4911.68017578125", "Östra Hinnsjön");
            rallyTracks.Add("7055.9501953125", "Älgsjön");
            rallyTracks.Add("9911.66015625", "Sweet Lamb");
            rallyTracks.Add("10063.6005859375", "Geufron Forest");
            rallyTracks.Add("4788.669921875", "Pant Mawr");
            rallyTracks.Add("5165.96044921875", "Bidno Moorland Reverse");
            rallyTracks.Add("4960.06005859375", "Bidno Moorland");
            rallyTracks.Add("4821.64990234375", "Pant Mawr Reverse");
            rallyTracks.Add("11435.5107421875", "River Severn Valley");
            rallyTracks.Add("11435.5400390625", "Bronfelen");
            rallyTracks.Add("5717.39990234375", "Fferm Wynt");
            rallyTracks.Add("5718.10009765625", "Dyffryn Afon Reverse");
            rallyTracks.Add("5718.099609375", "Dyffryn Afon");
            rallyTracks.Add("5717.3896484375", "Fferm Wynt Reverse");
            rallyTracks.Add("12583.41015625", "South Morningside");
            rallyTracks.Add("12670.58984375", "South Morningside Reverse");
            rallyTracks.Add("5822.77001953125", "Old Butterstone Muir");
            rallyTracks.Add("7144.69970703125", "Rosebank Farm");
            rallyTracks.Add("6967.89990234375", "Rosebank Farm Reverse");
            rallyTracks.Add("5659.8203125", "Old Butterstone Muir Reverse");
            rallyTracks.Add("12857.0703125", "Newhouse Bridge");
            rallyTracks.Add("12969.2109375", "Newhouse Bridge Reverse");
            rallyTracks.Add("5245.4501953125", "Glencastle Farm");
            rallyTracks.Add("7703.72021484375", "Annbank Station");
            rallyTracks.Add("7587.64013671875", "Annbank Station Reverse");
            rallyTracks.Add("5238.43994140625", "Glencastle Farm Reverse");
            // Rallycross keys are looked up only when LapsTotal is above 1, so a rallycross length
            // equal to a stage length would still resolve by lap count.
            rallycrossTracks = new Dictionary<string, string>();   //(name top, new name down)
            rallycrossTracks.Add("1075.09899902344", "Mettet");
            rallycrossTracks.Add("1400.07702636719", "Trois-Rivieres");
            rallycrossTracks.Add("1348.85400390625", "Lydden Hill");
            rallycrossTracks.Add("991.116027832031", "Silverstone");
            rallycrossTracks.Add("1064.97998046875", "Loheac");
            rallycrossTracks.Add("1036.09704589844", "Hell");
            rallycrossTracks.Add("1026.75903320313", "Montalegre");
            rallycrossTracks.Add("1119.35900878906", "Circuit de Barcelona-Catalunya");
            rallycrossTracks.Add("1207.18798828125", "Höljes");
            rallycrossTracks.Add("951.51171875", "Estering");
            rallycrossTracks.Add("1287.43298339844", "Biķernieki");
            rallycrossTracks.Add("1064.62097167969", "Killarney International Raceway");
            rallycrossTracks.Add("1194.22900390625", "Yas Marina Circuit");
            // Checked only after rallyTracks has no match.
            freeRoamTracks = new Dictionary<string, string>();   //(name top, new name down)
            freeRoamTracks.Add("3601.22998046875", "DirtFish");
        }

        /// <summary>
        /// Fills the three car tables. Keys 1 to 5 of rallyCarsDict and rallycrossCarsDict hold the
        /// same engine figures as keys 1 to 5 of carsDict. Only carsDict is searched, and the other
        /// two supply names by key.
        /// </summary>
        private void AddCars()
        {
            rallyCarsDict = new Dictionary<int, car>();
            // One variable is reused for every entry; because car is a struct, Add stores a copy,
            // so reassigning c afterwards leaves the stored entries unchanged.
            car c;
            c = new car();
            c.maxRPM = "837.758056640625";
            c.idleRPM = "178.023590087891";
            c.maxGear = 5;
            c.name = "Fiat 131 Abarth / Subaru WRX STI NR4";
            c.carClass = "H2 (RWD) + NR4R4";
            rallyCarsDict.Add(1, c);
            c = new car();
            c.maxRPM = "890.117980957031";
            c.idleRPM = "167.551605224609";
            c.maxGear = 5;
            c.name = "Peugeot 208 R2 / Lancia Delta S4";
            c.carClass = "R2 + Group B (4WD)";
            rallyCarsDict.Add(2, c);
            c = new car();
            c.maxRPM = "774.926208496094";
            c.idleRPM = "178.023590087891";
            c.maxGear = 6;
            c.name = "Skoda Fabia Rally 2005";
            c.carClass = "Up to 2000cc";
            rallyCarsDict.Add(3, c);
            c = new car();
            c.maxRPM = "785.398193359375";
            c.idleRPM = "178.023590087891";
            c.maxGear = 6;
            c.name = "Ford Focus RS Rally 2001";
            c.carClass = "Up to 2000cc";
            rallyCarsDict.Add(4, c);
            c = new car();
            c.maxRPM = "837.758056640625";
            c.idleRPM = "209.439514160156";
            c.maxGear = 5;
            c.name = "Peugeot 205 T16 Evo 2";
            c.carClass = "Group B (4WD)";
            rallyCarsDict.Add(5, c);


            rallycrossCarsDict = new Dictionary<int, car>();
            c = new car();
            c.maxRPM = "837.758056640625";
            c.idleRPM = "178.023590087891";
            c.maxGear = 5;
            c.name = "Renault Megane RS RX";
            c.carClass = "RX Supercars 2019";
            rallycrossCarsDict.Add(1, c);
            c = new car();
            c.maxRPM = "890.117980957031";
            c.idleRPM = "167.551605224609";
            c.maxGear = 5;
            c.name = "Lancia Delta S4 RX";
            c.carClass = "Group B (RX)";
            rallycrossCarsDict.Add(2, c);
            c = new car();
            c.maxRPM = "774.926208496094";
            c.idleRPM = "178.023590087891";
            c.maxGear = 6;
            c.name = "Subaru WRX STI RX";
            c.carClass = "RX Supercars";
            rallycrossCarsDict.Add(3, c);
            c = new car();
            c.maxRPM = "785.398193359375";
            c.idleRPM = "178.023590087891";
            c.maxGear = 6;
            c.name = "Seat Ibiza RX";
            c.carClass = "RX Supercars 2019";
            rallycrossCarsDict.Add(4, c);
            c = new car();
            c.maxRPM = "837.758056640625";
            c.idleRPM = "209.439514160156";
            c.maxGear = 5;
            c.name = "Peugeot 205 T16 RX";
            c.carClass = "Group B (RX)";
            rallycrossCarsDict.Add(5, c);


            // Searched in enumeration order, so if two entries ever shared all three figures, only
            // the earlier match would be reported.
            carsDict = new Dictionary<int, car>();
            c = new car();
            c.maxRPM = "837.758056640625";
            c.idleRPM = "178.023590087891";
            c.maxGear = 5;
            c.name = "Fiat 131 Abarth / Subaru WRX STI NR4 / Renault Megane RS RX";
            c.carClass = "H2 (RWD) + NR4R4 + RX Supercars 2019";
            carsDict.Add(1, c);
            c = new car();
            c.maxRPM = "890.117980957031";
            c.idleRPM = "167.551605224609";
            c.maxGear = 5;
            c.name = "Peugeot 208 R2 / Lancia Delta S4 / Lancia Delta S4 RX";
            c.carClass = "R2 + Group B (4WD) + Group B (RX)";
            carsDict.Add(2, c);
            c = new car();
            c.maxRPM = "774.926208496094";
            c.idleRPM = "178.023590087891";
            c.maxGear = 6;
            c.name = "Skoda Fabia Rally 2005 / Subaru WRX STI RX";
            c.carClass = "Up to 2000cc + RX Supercars";
            carsDict.Add(3, c);
            c = new car();
            c.maxRPM = "785.398193359375";
            c.idleRPM = "178.023590087891";
            c.maxGear = 6;
            c.name = "Ford Focus RS Rally 2001 / Seat Ibiza RX";
            c.carClass = "Up to 2000cc + RX Supercars 2019";
            carsDict.Add(4, c);
            c = new car();
            c.maxRPM = "837.758056640625";
            c.idleRPM = "209.439514160156";
            c.maxGear = 5;
            c.name = "Peugeot 205 T16 Evo 2 / Peugeot 205 T16 RX";
            c.carClass = "Group B (4WD) + Group B (RX)";
            carsDict.Add(5, c);
            c = new car();
            c.maxRPM = "785.398193359375";
            c.idleRPM = "178.023590087891";
            c.maxGear = 5;
            c.name = "Peugeot 208 R5 T16 / Mitsubishi Lancer Evolution X";
            c.carClass = "R5 + NR4R4";
            carsDict.Add(6, c);
            c = new car();
            c.maxRPM = "774.926208496094";
            c.idleRPM = "178.023590087891";
            c.maxGear = 5;
            c.name = "VW Polo GTI R5 + SKODA Fabia R5";
            c.carClass = "R5";
            carsDict.Add(7, c);
            c = new car();
            c.maxRPM = "733.038269042969";
            c.idleRPM = "146.607666015625";
            c.maxGear = 6;
            c.name = "BMW M2 Competition + Mitsubishi Lancer Evolution VI";
            c.carClass = "Rally GT + Group A";
            carsDict.Add(8, c);
            c = new car();
            c.maxRPM = "837.758056640625";
            c.idleRPM = "178.023590087891";
            c.maxGear = 6;
            c.name = "Peugeot 208 WRX / Peugeot 208 WRX / Renault Clio R.S. RX";
            c.carClass = "RX Supercars + RX Supercars 2019 + RX Supercars 2019";
            carsDict.Add(9, c);
            c = new car();
            c.maxRPM = "874.409973144531";
            c.idleRPM = "209.439514160156";
            c.maxGear = 6;
            c.name = "VW Polo R Supercar + Audi S1 EKS RX quattro + Audi S1 EKS RX quattro";
            c.carClass = "RX Supercars + RX Supercars 2019";
            carsDict.Add(10, c);
            c = new car();
            c.maxRPM = "811.578125";
            c.idleRPM = "188.495559692383";
            c.maxGear = 6;
            c.name = "Ford Fiesta Rallycross MK8 / Ford Fiesta Rallycross (Mk8)";
            c.carClass = "RX Supercars + RX Supercars 2019";
            carsDict.Add(11, c);
            c = new car();
            c.maxRPM = "837.758056640625";
            c.idleRPM = "188.495559692383";
            c.maxGear = 6;
            c.name = "Ford Fiesta RXS Evo 5 / Ford Fiesta Rallycross (STARD)";
            c.carClass = "RX Supercars 2019";
            carsDict.Add(12, c);
            c = new car();
            c.maxRPM = "733.038269042969";
            c.idleRPM = "83.7758026123047";
            c.maxGear = 4;
            c.name = "Mini Cooper S";
            c.carClass = "H1 (FWD)";
            carsDict.Add(13, c);
            c = new car();
            c.maxRPM = "680.678466796875";
            c.idleRPM = "99.483772277832";
            c.maxGear = 4;
            c.name = "Lancia Fulvia HF";
            c.carClass = "H1 (FWD)";
            carsDict.Add(14, c);
            c = new car();
            c.maxRPM = "628.318542480469";
            c.idleRPM = "104.719757080078";
            c.maxGear = 4;
            c.name = "DS 21";
            c.carClass = "H1 (FWD)";
            carsDict.Add(15, c);
            c = new car();
            c.maxRPM = "785.398193359375";
            c.idleRPM = "94.2477798461914";
            c.maxGear = 5;
            c.name = "VW Golf GTI 16v";
            c.carClass = "H2 (FWD)";
            carsDict.Add(16, c);
            c = new car();
            c.maxRPM = "733.038269042969";
            c.idleRPM = "125.663711547852";
            c.maxGear = 5;
            c.name = "Peugeot 205 GTI";
            c.carClass = "H2 (FWD)";
            carsDict.Add(17, c);
            c = new car();
            c.maxRPM = "994.837707519531";
            c.idleRPM = "125.663711547852";
            c.maxGear = 5;
            c.name = "Ford Escort MKII";
            c.carClass = "H2 (RWD)";
            carsDict.Add(18, c);
            c = new car();
            c.maxRPM = "837.758056640625";
            c.idleRPM = "167.551605224609";
            c.maxGear = 5;
            c.name = "Alpine Renault A110 1600 S";
            c.carClass = "H2 (RWD)";
            carsDict.Add(19, c);
            c = new car();
            c.maxRPM = "942.477783203125";
            c.idleRPM = "157.079635620117";
            c.maxGear = 5;
            c.name = "Opel Kadett C GT/E";
            c.carClass = "H2 (RWD)";
            carsDict.Add(20, c);
            c = new car();
            c.maxRPM = "932.005859375";
            c.idleRPM = "115.191734313965";
            c.maxGear = 6;
            c.name = "BMW E30 M3 Evo Rally";
            c.carClass = "H3 (RWD)";
            carsDict.Add(21, c);
            c = new car();
            c.maxRPM = "785.398193359375";
            c.idleRPM = "136.135681152344";
            c.maxGear = 5;
            c.name = "Opel Ascona 400";
            c.carClass = "H3 (RWD)";
            carsDict.Add(22, c);
            c = new car();
            c.maxRPM = "890.117980957031";
            c.idleRPM = "104.719757080078";
            c.maxGear = 5;
            c.name = "Lancia Stratos";
            c.carClass = "H3 (RWD)";
            carsDict.Add(23, c);
            c = new car();
            c.maxRPM = "779.743286132813";
            c.idleRPM = "80.4247741699219";
            c.maxGear = 5;
            c.name = "Datsun 240Z";
            c.carClass = "H3 (RWD)";
            carsDict.Add(24, c);
            c = new car();
            c.maxRPM = "837.758056640625";
            c.idleRPM = "151.843658447266";
            c.maxGear = 5;
            c.name = "Renault 5 Turbo";
            c.carClass = "H3 (RWD)";
            carsDict.Add(25, c);
            c = new car();
            c.maxRPM = "785.398193359375";
            c.idleRPM = "115.191734313965";
            c.maxGear = 5;
            c.name = "Ford Sierra Cosworth RS500";
            c.carClass = "H3 (RWD)";
            carsDict.Add(26, c);
            c = new car();
            c.maxRPM = "942.477783203125";
            c.idleRPM = "136.135681152344";
            c.maxGear = 5;
            c.name = "Audi Sport quattro S1 E2";
            c.carClass = "Group B (4WD)";
            carsDict.Add(27, c);
            c = new car();
            c.maxRPM = "942.477783203125";
            c.idleRPM = "125.663711547852";
            c.maxGear = 5;
            c.name = "Ford RS200";
            c.carClass = "Group B (4WD)";
            carsDict.Add(28, c);
            c = new car();
            c.maxRPM = "994.837707519531";
            c.idleRPM = "109.955741882324";
            c.maxGear = 5;
            c.name = "MG Metro 6R4";
            c.carClass = "Group B (4WD)";
            carsDict.Add(29, c);
            c = new car();
            c.maxRPM = "816.814147949219";
            c.idleRPM = "157.079635620117";
            c.maxGear = 5;
            c.name = "Ford Fiesta R2";
            c.carClass = "R2";
            carsDict.Add(30, c);
            c = new car();
            c.maxRPM = "905.825927734375";
            c.idleRPM = "178.023590087891";
            c.maxGear = 5;
            c.name = "Opel Adam R2";
            c.carClass = "R2";
            carsDict.Add(31, c);
            c = new car();
            c.maxRPM = "733.038269042969";
            c.idleRPM = "115.191734313965";
            c.maxGear = 6;
            c.name = "Subaru Impreza 1995";
            c.carClass = "Group A";
            carsDict.Add(32, c);
            c = new car();
            c.maxRPM = "785.398193359375";
            c.idleRPM = "104.719757080078";
            c.maxGear = 6;
            c.name = "Lancia Delta HF Integrale";
            c.carClass = "Group A";
            carsDict.Add(33, c);
            c = new car();
            c.maxRPM = "733.038269042969";
            c.idleRPM = "146.607666015625";
            c.maxGear = 7;
            c.name = "Ford Escort RS Cosworth";
            c.carClass = "Group A";
            carsDict.Add(34, c);
            c = new car();
            c.maxRPM = "791.157775878906";
            c.idleRPM = "202.423294067383";
            c.maxGear = 6;
            c.name = "Subaru Legacy RS";
            c.carClass = "Group A";
            carsDict.Add(35, c);
            c = new car();
            c.maxRPM = "774.926208496094";
            c.idleRPM = "188.495559692383";
            c.maxGear = 5;
            c.name = "Ford Fiesta R5";
            c.carClass = "R5";
            carsDict.Add(36, c);
            c = new car();
            c.maxRPM = "837.758056640625";
            c.idleRPM = "219.911483764648";
            c.maxGear = 5;
            c.name = "Mitsubishi Space Star R5";
            c.carClass = "R5";
            carsDict.Add(37, c);
            c = new car();
            c.maxRPM = "743.510314941406";
            c.idleRPM = "185.877578735352";
            c.maxGear = 5;
            c.name = "Citroen C3 R5";
            c.carClass = "R5";
            carsDict.Add(38, c);
            c = new car();
            c.maxRPM = "774.926208496094";
            c.idleRPM = "183.259567260742";
            c.maxGear = 5;
            c.name = "Ford Fiesta R5 MKII";
            c.carClass = "R5";
            carsDict.Add(39, c);
            c = new car();
            c.maxRPM = "759.218200683594";
            c.idleRPM = "178.023590087891";
            c.maxGear = 6;
            c.name = "Chevrolet Camaro GT4-R";
            c.carClass = "Rally GT";
            carsDict.Add(40, c);
            c = new car();
            c.maxRPM = "942.477783203125";
            c.idleRPM = "188.495559692383";
            c.maxGear = 6;
            c.name = "Porsche 911 RGT Rally Spec";
            c.carClass = "Rally GT";
            carsDict.Add(41, c);
            c = new car();
            c.maxRPM = "863.938049316406";
            c.idleRPM = "146.607666015625";
            c.maxGear = 6;
            c.name = "Ford Mustang GT4";
            c.carClass = "Rally GT";
            carsDict.Add(42, c);
            c = new car();
            c.maxRPM = "733.038269042969";
            c.idleRPM = "104.719757080078";
            c.maxGear = 6;
            c.name = "Aston Martin V8 Vantage GT4";
            c.carClass = "Rally GT";
            carsDict.Add(43, c);
            c = new car();
            c.maxRPM = "994.837707519531";
            c.idleRPM = "188.495559692383";
            c.maxGear = 6;
            c.name = "VW Polo S1600";
            c.carClass = "RX Super 1600S";
            carsDict.Add(44, c);
            c = new car();
            c.maxRPM = "968.657775878906";
            c.idleRPM = "198.967544555664";
            c.maxGear = 6;
            c.name = "Renault Clio R.S. S1600";
            c.carClass = "RX Super 1600S";
            carsDict.Add(45, c);
            c = new car();
            c.maxRPM = "994.837707519531";
            c.idleRPM = "198.967544555664";
            c.maxGear = 6;
            c.name = "Opel Corsa Super 1600";
            c.carClass = "RX Super 1600S";
            carsDict.Add(46, c);
            c = new car();
            c.maxRPM = "1598.54711914063";
            c.idleRPM = "161.268417358398";
            c.maxGear = 6;
            c.name = "Speedcar Xtrem";
            c.carClass = "Crosskart";
            carsDict.Add(47, c);
            c = new car();
            c.maxRPM = "837.758056640625";
            c.idleRPM = "167.551605224609";
            c.maxGear = 6;
            c.name = "Ford Fiesta OMSE SuperCar Lite";
            c.carClass = "RX2";
            carsDict.Add(48, c);
            c = new car();
            c.maxRPM = "816.814147949219";
            c.idleRPM = "172.78759765625";
            c.maxGear = 5;
            c.name = "Renault Megane RS RX";
            c.carClass = "RX Supercars";
            carsDict.Add(49, c);
            c = new car();
            c.maxRPM = "785.398193359375";
            c.idleRPM = "172.78759765625";
            c.maxGear = 6;
            c.name = "Ford Fiesta Rallycross MK7";
            c.carClass = "RX Supercars";
            carsDict.Add(50, c);
            c = new car();
            c.maxRPM = "890.117980957031";
            c.idleRPM = "125.663711547852";
            c.maxGear = 5;
            c.name = "Lancia 037 Evo 2";
            c.carClass = "Group B (RWD)";
            carsDict.Add(51, c);
            c = new car();
            c.maxRPM = "816.814147949219";
            c.idleRPM = "146.607666015625";
            c.maxGear = 5;
            c.name = "Opel Manta 400";
            c.carClass = "Group B (RWD)";
            carsDict.Add(52, c);
            c = new car();
            c.maxRPM = "968.657775878906";
            c.idleRPM = "157.079635620117";
            c.maxGear = 5;
            c.name = "BMW M1 Procar";
            c.carClass = "Group B (RWD)";
            carsDict.Add(53, c);
            c = new car();
            c.maxRPM = "837.758056640625";
            c.idleRPM = "136.135681152344";
            c.maxGear = 5;
            c.name = "Porsche 911 SC RS";
            c.carClass = "Group B (RWD)";
            carsDict.Add(54, c);
            c = new car();
            c.maxRPM = "1151.91735839844";
            c.idleRPM = "198.967544555664";
            c.maxGear = 6;
            c.name = "Peugeot 306 Maxi";
            c.carClass = "F2 Kitcar";
            carsDict.Add(55, c);
            c = new car();
            c.maxRPM = "942.477783203125";
            c.idleRPM = "136.135681152344";
            c.maxGear = 6;
            c.name = "SEAT Ibiza Kitcar";
            c.carClass = "F2 Kitcar";
            carsDict.Add(56, c);
            c = new car();
            c.maxRPM = "942.477783203125";
            c.idleRPM = "125.663711547852";
            c.maxGear = 6;
            c.name = "VW Golf Kitcar";
            c.carClass = "F2 Kitcar";
            carsDict.Add(57, c);
            c = new car();
            c.maxRPM = "774.926208496094";
            c.idleRPM = "188.495559692383";
            c.maxGear = 6;
            c.name = "Citroen C4 Rally";
            c.carClass = "Up to 2000cc";
            carsDict.Add(58, c);
            c = new car();
            c.maxRPM = "816.814147949219";
            c.idleRPM = "207.345123291016";
            c.maxGear = 6;
            c.name = "Subaru Impreza S4 Rally";
            c.carClass = "Up to 2000cc";
            carsDict.Add(59, c);
            c = new car();
            c.maxRPM = "837.758056640625";
            c.idleRPM = "204.203536987305";
            c.maxGear = 6;
            c.name = "Subaru Impreza (2001)";
            c.carClass = "Up to 2000cc";
            carsDict.Add(60, c);
            c = new car();
            c.maxRPM = "769.690246582031";
            c.idleRPM = "186.924774169922";
            c.maxGear = 5;
            c.name = "Ford Focus RS Rally 2007";
            c.carClass = "Up to 2000cc";
            carsDict.Add(61, c);
            c = new car();
            c.maxRPM = "785.398193359375";
            c.idleRPM = "219.911483764648";
            c.maxGear = 6;
            c.name = "Subaru Impreza";
            c.carClass = "Up to 2000cc";
            carsDict.Add(62, c);
            c = new car();
            c.maxRPM = "680.678466796875";
            c.idleRPM = "157.079635620117";
            c.maxGear = 5;
            c.name = "Peugeot 206 Rally";
            c.carClass = "Up to 2000cc";
            carsDict.Add(63, c);
            c = new car();
            c.maxRPM = "942.477783203125";
            c.idleRPM = "167.551605224609";
            c.maxGear = 5;
            c.name = "Ford RS200 Evolution";
            c.carClass = "Group B (RX)";
            carsDict.Add(64, c);
            c = new car();
            c.maxRPM = "994.837707519531";
            c.idleRPM = "115.191734313965";
            c.maxGear = 5;
            c.name = "MG Metro 6R4 RX";
            c.carClass = "Group B (RX)";
            carsDict.Add(65, c);
            c = new car();
            c.maxRPM = "785.398193359375";
            c.idleRPM = "261.799407958984";
            c.maxGear = 6;
            c.name = "Mini Cooper SX1";
            c.carClass = "RX Supercars 2019";
            carsDict.Add(66, c);
        }

        /// <summary>
        /// Packet layout filled by ByteCaster.GetStructure. Every field is a float, including
        /// counts such as gear, laps and sector, which the code converts with Convert.ToInt32,
        /// rounding to the nearest integer with halves to even. The declared order is the struct's
        /// sequential layout, so reordering, adding or removing fields shifts every later value.
        /// </summary>
        public struct CodeMasterExtended
        {
            public float timeElapsed;
            public float lapTimeCurrent;
            public float Meter;
            public float distance;
            public float x;
            /// <summary>
            /// z is declared before y; ProcessData's position check reads them by these names.
            /// </summary>
            public float z;
            public float y;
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
            public float susp_pos_bl;
            public float susp_pos_br;
            public float susp_pos_fl;
            public float susp_pos_fr;
            public float susp_vel_bl;
            public float susp_vel_br;
            public float susp_vel_fl;
            public float susp_vel_fr;
            public float wheel_speed_bl;
            public float wheel_speed_br;
            public float wheel_speed_fl;
            public float wheel_speed_fr;
            public float throttle;
            public float steer;
            public float brake;
            public float clutch;
            /// <summary>
            /// A value of 10 is mapped to -1 when published.
            /// </summary>
            public float gear;
            public float gforce_lat;
            public float gforce_lon;
            public float laps;
            public float rpm;
            public float m_sli_pro_native_support;
            public float position;
            public float KERS;
            public float maxKers;
            public float drs;
            public float m_traction_control;
            public float m_anti_lock_brakes;
            public float Fuel;
            public float maxFuel;
            public float Pitstop;
            /// <summary>
            /// Zero-based sector index.
            /// </summary>
            public float sector;
            public float currS1;
            public float currS2;
            public float BrakeTemps_bl;
            public float BrakeTemps_br;
            public float BrakeTemps_fl;
            public float BrakeTemps_fr;
            public float Pressure_FL;
            public float Pressure_FR;
            public float Pressure_RL;
            public float Pressure_RR;
            /// <summary>
            /// LapsCompleted, LapsTotal and Tracksize must all be positive for ProcessData to use a
            /// packet.
            /// </summary>
            public float LapsCompleted;
            public float LapsTotal;
            public float Tracksize;
            public float LastLapTime;
            /// <summary>
            /// Engine limits that, together with maxGear, serve as the car's fingerprint for the
            /// table lookup and the car-change check.
            /// </summary>
            public float maxEngineRPM;
            public float m_idle_rpm;
            public float maxGear;
        };

    }
}
