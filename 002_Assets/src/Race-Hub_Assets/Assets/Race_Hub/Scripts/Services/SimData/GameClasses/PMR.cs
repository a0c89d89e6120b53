/*
 * Reads packets from the sim's UDP feed and turns them into the shared GlobalSimData model of
 * session, drivers, laps, sectors, positions and the player's dashboard values. The first byte of
 * each packet selects a RaceInfo, a ParticipantRaceState or a VehicleTelemetry payload. Race
 * states and telemetry are only buffered per vehicle id in pMR_DriversDict. Each RaceInfo packet
 * then drives a full pass: reset checks, player lookup, a one-time session setup, driver
 * registration, draining every buffer, and publishing. Race states are dropped until a RaceInfo
 * has been seen, and telemetry is dropped for any vehicle that has no buffered race state entry
 * yet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading;
using Race_Hub_Scripts.Services.Helpers;
using Race_Hub_Scripts.Services.SimData;
using Assets.Race_Hub_Scripts.Services.SimData.SimClasses;
using static Race_Hub_Scripts.Services.Helpers.CoordinateSystem;
using static Assets.Race_Hub_Scripts.Services.SimData.SimClasses.PMR_UDPFormat;

using UDP = Race_Hub_Scripts.Services.SimData.UDP;

namespace Assets.Race_Hub_Scripts.Services.SimData.GameClasses
{
    /// <summary>
    /// Runs its whole receive loop inside the constructor, so creating an instance blocks the
    /// calling thread until SimConnect.SimRunning reports that the sim has stopped.
    /// </summary>
    public class PMR
    {
        #region names
        /// <summary>
        /// Passed to SimConnect.SimRunning and sent as the sim name in CarTrackSessionChange.
        /// </summary>
        Sim_ID simID = Sim_ID.PMR;
        #endregion

        #region globals
        /// <summary>
        /// Newest decoded RaceInfo. It is null until the first one arrives, and AddRaceState sets
        /// it back to null when the player changes, which makes both Add methods drop packets until
        /// the next RaceInfo.
        /// </summary>
        RaceInfo packetRaceInfo = null;
        /// <summary>
        /// RaceInfo from the previous pass, compared field by field with the new one to detect a
        /// different session. Reset_All_Data sets it to null.
        /// </summary>
        RaceInfo lastPacketRaceInfo = null;
        /// <summary>
        /// Per vehicle id buffers filled between RaceInfo packets and drained by ProcessDrivers. An
        /// entry only exists once a race state for that id has been accepted.
        /// </summary>
        Dictionary<int, PMR_Driver> pMR_DriversDict;
        /// <summary>
        /// Race positions reported by the game for finished, disqualified or not-yet-started cars.
        /// It is rebuilt on every ProcessDrivers pass and handed to UpdatePositionsRaceStyle.
        /// </summary>
        Dictionary<int, int> posDictionary = null;
        /// <summary>
        /// Vehicle id mapped to the lap index that was added with GlobalSimData's running time and
        /// still waits for the game's best lap time to confirm or replace it.
        /// </summary>
        Dictionary<int, int> lapTimesToConfirm;
        /// <summary>
        /// Player only: the index of the sector just entered, kept until the game's sector array
        /// has a value there, so that the finished sector's time can be sent.
        /// </summary>
        Dictionary<int, int> sectorTimesToAdd;
        /// <summary>
        /// Extra time added to a car's first race lap and first sector. It holds the highest
        /// current lap time among the other cars at the moment this car crossed from negative to
        /// non-negative lap progress.
        /// </summary>
        Dictionary<int, float> firstLapTimeAdd;
        /// <summary>
        /// Best lap time recorded once lap progress passes 0.8. If the game's best differs from it
        /// after the line, the finished lap is taken to be the new best and is stored with that
        /// time.
        /// </summary>
        Dictionary<int, float> previousBestLaptime;
        /// <summary>
        /// Lap number a car fell back to when its lap count went down. Later states with a lap
        /// number at or below it are skipped.
        /// </summary>
        Dictionary<int, int> removedLapTime;
        /// <summary>
        /// Sector and lap progress to keep reporting after a car jumped forward within a lap during
        /// a race. The entry is cleared when that lap is completed.
        /// </summary>
        Dictionary<int, JumpStruct> jumpedForward;
        /// <summary>
        /// Vehicle id of the player's car, or -1 until a race state with m_isPlayer has been
        /// buffered.
        /// </summary>
        int playerIndex = -1;
        /// <summary>
        /// Makes Reset_All_Data do nothing when nothing has been accepted since the last reset.
        /// AddRaceState, AddVehicleTelemetry and SetSession set it back to false.
        /// </summary>
        bool isReset = false;
        /// <summary>
        /// Set by SetSession. Until it is true, each RaceInfo pass stops before any driver is
        /// processed.
        /// </summary>
        bool isSessionSet = false;
        /// <summary>
        /// Set by ProcessDrivers when any driver had new data. ProcessPacketRaceInfo then publishes
        /// temperatures and raises OnSimDataUpdated, and clears it afterwards.
        /// </summary>
        bool refreshLCD = false;

        // Track
        String Session = "";
        /// <summary>
        /// Track is taken from RaceInfo in SetSession. Both strings read "Unknown" after a reset,
        /// so comparisons of Session with "race" are false until the session is set.
        /// </summary>
        String Track = "";
        /// <summary>
        /// Layout length from RaceInfo. It is multiplied by a lap-progress difference to get the
        /// distance of a jump, and is passed to GlobalSimData.AddDriver.
        /// </summary>
        double TrackSize;
        /// <summary>
        /// Number of sectors, taken from the player's sector time list at session setup and at
        /// least 1. A player state with a different non-zero count forces a reset.
        /// </summary>
        int sectorCount = 1;

        // Ban
        LastValues lastValues;

        // Status
        bool isPaused = true;
        #endregion

        #region helping classes
        /// <summary>
        /// Buffers for one vehicle. The lists hold packets received since the last pass and are
        /// cleared at its end. The last* fields keep the newest packets across passes.
        /// </summary>
        private class PMR_Driver
        {
            // Values
            public List<ParticipantRaceState> raceStateList = new List<ParticipantRaceState>();
            /// <summary>
            /// Only its last element and whether it is empty are read during a pass.
            /// </summary>
            public List<VehicleTelemetry> vehicleTelemetryList = new List<VehicleTelemetry>();
            /// <summary>
            /// Newest race state from an earlier pass. It is compared with each new state to detect
            /// line crossings, lap count drops and forward jumps, and it stands in for empty
            /// buffers in GetHighestCurrLaptimeFromOthers.
            /// </summary>
            public ParticipantRaceState lastRaceState;
            /// <summary>
            /// Newest telemetry seen for the car. It feeds the player's dashboard values and the
            /// position and heading used for the left and right checks.
            /// </summary>
            public VehicleTelemetry lastTelemetry;
        }


        /// <summary>
        /// Read-only pair holding the sector reported by GlobalSimData and the lap progress before
        /// a jump. It is reported in place of the game's values until the lap completes.
        /// </summary>
        private struct JumpStruct
        {
            public JumpStruct(int sect, float progress)
            {
                sector = sect;
                lapProgress = progress;
            }

            public int sector { get; }
            public float lapProgress { get; }
        }


        /// <summary>
        /// Player's brake bias, ABS and TC as last published. A change raises the matching change
        /// event. It is null after a reset, so the first values are published without raising
        /// events.
        /// </summary>
        private class LastValues
        {
            public float BBias;
            public byte ABS;
            public byte TC;
        }

        /// <summary>
        /// Bit masks tested with HasFlag on m_flags cast to this enum. Only Yellow, White and Blue
        /// are read, each into its own FIA flag.
        /// </summary>
        [Flags]
        enum FlagEnum
        {
            None = 0,
            Yellow = 2,
            White = 4,
            Blue = 8
        }
        #endregion

        #region Tick rate stuffs
        /// <summary>
        /// Its NewTickSleep call at the top of each loop turn sets the pace of polling.
        /// </summary>
        SimTickUtil simTickUtil = new SimTickUtil();
        #endregion

        /// <summary>
        /// Loops until the sim process stops. It drains UDP batches, feeds ProcessPacket, keeps the
        /// connection state in step with isPaused, and clears the displays on exit.
        /// </summary>
        public PMR(List<string> ProcessNames)
        {

            isReset = false;
            refreshLCD = false;
            isPaused = true;
            // isReset is set to false first so that this reset is not skipped and every dictionary
            // exists before the first packet.
            Reset_All_Data();

            // Tick of the last received packet, used to detect silence on the feed.
            int currTick = System.Environment.TickCount;
            while (SimConnect.SimRunning(ProcessNames, simID))
            {
                simTickUtil.NewTickSleep();

                try
                {
                    // Returns a batch of raw packets, or null when nothing has arrived.
                    var packets = UDP.Receive.GetData();

                    // While running, more than 2000 ms with no packets switches to Paused. For
                    // example, a last packet at tick 10000 and no data until 12001 pauses the
                    // connection.
                    if (packets == null)
                    {
                        // no packets, check pause time
                        if (!isPaused && currTick + 2000 < System.Environment.TickCount)
                        {
                            isPaused = true;
                            if (GlobalData.ConnectionInfo != ConnectionState.Paused) { GlobalData.SetConnectionState(ConnectionState.Paused); }
                        }

                        // Short sleep before polling again, so an empty feed does not spin the
                        // loop.
                        Thread.Sleep(1);
                        continue;
                    }


                    // Connection state follows isPaused after every packet. isPaused itself only
                    // changes on RaceInfo passes.
                    foreach (var packet in packets)
                    {
                        ProcessPacket(packet);

                        if (isPaused)
                        {
                            if (GlobalData.ConnectionInfo != ConnectionState.Paused) { GlobalData.SetConnectionState(ConnectionState.Paused); }
                        }
                        else
                        {
                            if (GlobalData.ConnectionInfo != ConnectionState.Connected) { GlobalData.SetConnectionState(ConnectionState.Connected); }
                        }
                        // Any packet restarts the silence timer, including packets that
                        // ProcessPacket ignores.
                        currTick = System.Environment.TickCount;
                    }

                }
                catch (Exception ex)
                {
                    // A failing batch is recorded and the loop keeps running, so one bad packet
                    // does not end the session.
                    GlobalSimData.AddException(ex);
                }

            }


            // Code to remove all data from the LCD's
            GlobalSimData.Clear(1, false);
        }

        /// <summary>
        /// The first byte is the packet type and the payload is decoded from offset 1. Unknown
        /// types are ignored.
        /// </summary>
        private void ProcessPacket(byte[] receiveBytes)
        {
            if (receiveBytes == null) { return; }

            try
            {
                switch (receiveBytes[0])
                {
                    case 0: // RaceInfo
                        // Only RaceInfo starts processing. The other two types are buffered until
                        // the next RaceInfo arrives.
                        packetRaceInfo = RaceInfo.decode(ref receiveBytes, 1);
                        ProcessPacketRaceInfo();
                        break;
                    case 1: // ParticipantRaceState
                        AddRaceState(ParticipantRaceState.decode(ref receiveBytes, 1));
                        break;
                    case 2: // VehicleTelemetry
                        AddVehicleTelemetry(VehicleTelemetry.decode(ref receiveBytes, 1));
                        break;
                }
            }
            catch (Exception ex)
            {
                // A decode failure drops only this packet.
                GlobalSimData.AddException(ex);
            }
        }

        /// <summary>
        /// Runs in this order: reset checks, storing the packet, finding the player, a one-time
        /// session setup, registering drivers, processing buffers, and publishing. Each early
        /// return marks the feed as paused.
        /// </summary>
        private void ProcessPacketRaceInfo()
        {
            // Check Resets
            if (lastPacketRaceInfo is null) { Reset_All_Data(); }
            else if (
                (lastPacketRaceInfo.m_track != packetRaceInfo.m_track ||
                lastPacketRaceInfo.m_layout != packetRaceInfo.m_layout ||
                lastPacketRaceInfo.m_season != packetRaceInfo.m_season ||
                lastPacketRaceInfo.m_session != packetRaceInfo.m_session ||
                lastPacketRaceInfo.m_gameMode != packetRaceInfo.m_gameMode ||
                lastPacketRaceInfo.m_layoutLength != packetRaceInfo.m_layoutLength ||
                lastPacketRaceInfo.m_duration != packetRaceInfo.m_duration ||
                lastPacketRaceInfo.m_overtime != packetRaceInfo.m_overtime ||
                lastPacketRaceInfo.m_isLaps != packetRaceInfo.m_isLaps
                ))
            {
                // Any change in track, layout, season, session, mode, length, duration, overtime
                // or lap-based flag means a new session, so all buffered and derived data is
                // dropped.
                Reset_All_Data();
            }

            // A state value lower than the previous one, for example 3 after 4, means the session
            // went back, so data is reset as well. Reset_All_Data skips itself when nothing was
            // added since the last reset.
            if (lastPacketRaceInfo != null && packetRaceInfo.m_state < lastPacketRaceInfo.m_state)
            {
                Reset_All_Data();
            }

            // Stored before the early returns, so the next packet is always compared with this
            // one.
            lastPacketRaceInfo = packetRaceInfo;

            // A reset empties the dictionary, so the first RaceInfo of a new session only pauses.
            // States arriving after it fill the buffers for the next RaceInfo.
            if (pMR_DriversDict.Count <= 0) { isPaused = true; return; }

            // Scans the buffered states for m_isPlayer. If several ids claim it, the last one
            // scanned wins.
            if (playerIndex < 0)
            {
                foreach (var item in pMR_DriversDict)
                {
                    foreach (ParticipantRaceState raceState in item.Value.raceStateList)
                    {
                        if (raceState.m_isPlayer)
                        {
                            playerIndex = item.Key;
                        }
                    }
                }
            }

            if (playerIndex < 0) { isPaused = true; return; }

            // Setup needs the player's first buffered race state and first telemetry, so it waits
            // until both kinds have arrived in the same window.
            if (!isSessionSet && pMR_DriversDict.ContainsKey(playerIndex) && pMR_DriversDict[playerIndex].raceStateList.Count > 0 && pMR_DriversDict[playerIndex].vehicleTelemetryList.Count > 0)
            {
                SetSession(pMR_DriversDict[playerIndex].raceStateList[0], pMR_DriversDict[playerIndex].vehicleTelemetryList[0]);
            }

            if (!isSessionSet) { isPaused = true; return; }

            // AddDriver must run first, because ProcessDrivers only walks ids that GlobalSimData
            // already knows.
            AddDriver();
            ProcessDrivers();

            // refreshLCD is only true when ProcessDrivers found new data in this pass.
            if (refreshLCD)
            {
                // Air Temp
                GlobalSimData.UpdateTemperatureCelsius(KeyShort.AirTemp, packetRaceInfo.m_ambientTemperature);
                GlobalSimData.UpdateTemperatureCelsius(KeyShort.TrackTemp, packetRaceInfo.m_trackTemperature);

                GlobalSimData.OnSimDataUpdated();
            }

            // Cleared every time, so temperatures are only pushed on passes that carried data.
            refreshLCD = false;
        }

        /// <summary>
        /// Sets up GlobalSimData for a new session from the current RaceInfo and the player's first
        /// race state and telemetry. It finishes by marking the session set.
        /// </summary>
        private void SetSession(ParticipantRaceState raceState, VehicleTelemetry vehicleTelemetry)
        {
            // Session data
            if (!String.IsNullOrEmpty(packetRaceInfo.m_session))
            {
                // An empty session string keeps the previous value, which is "Unknown" after a
                // reset.
                Session = packetRaceInfo.m_session;
            }

            // Track data
            if (!String.IsNullOrEmpty(packetRaceInfo.m_track))
            {
                // An empty track keeps the previous value. The layout is appended below, for
                // example track A with layout B gives A_B.
                Track = packetRaceInfo.m_track;
            }
            // The length is taken as sent, with no check for zero.
            TrackSize = packetRaceInfo.m_layoutLength;

            String trackLayout = Track;
            if (!String.IsNullOrEmpty(packetRaceInfo.m_layout)) { trackLayout = trackLayout + "_" + packetRaceInfo.m_layout; }

            // Set Sector Count
            sectorCount = raceState.m_sectorTimes.Count;
            // A player state without sector times still gives one sector.
            if (sectorCount < 1) { sectorCount = 1; }

            // Clears the global model with the sector count just found, before anything for the
            // session is added.
            GlobalSimData.Clear(sectorCount, true);

            // Set Unit
            GlobalSimData.SetOriginalFuelUnit(Unit_Fuel.Liters, 0.75);

            // Set Car Track Session Change
            if (Session == "race")
            {
                // The game's "race" is published as "Race". Any other session string is passed on
                // unchanged.
                GlobalSimData.CarTrackSessionChange(simID.ToString(), raceState.m_vehicleName.ToString(), trackLayout, "Race");
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Session, "Race");
            }
            else
            {
                GlobalSimData.CarTrackSessionChange(simID.ToString(), raceState.m_vehicleName.ToString(), trackLayout, Session);
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Session, Session);
            }

            // Set Track
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Track, trackLayout);

            // Driver and car data
            GlobalSimData.AddDriver(playerIndex, raceState.m_currentLap - 1, TrackSize, raceState.m_vehicleClass);
            // Name and car are stored under the player's vehicle id. The player is registered here
            // so that AddDriver later skips it.
            GlobalSimData.AddorUpdate_Drivers_InfoDict(playerIndex, KeyShort.Name, raceState.m_driverName);
            GlobalSimData.AddorUpdate_Drivers_InfoDict(playerIndex, KeyShort.Car, raceState.m_vehicleName);
            // Set after the driver exists, so the player id refers to a registered driver.
            GlobalSimData.SetPlayerID(playerIndex);

            // Race Length
            if (packetRaceInfo.m_session == "race" && packetRaceInfo.m_isLaps)
            {
                // A lap-based race passes its duration as a lap count. Every other session passes
                // the duration as a time.
                GlobalSimData.SetRaceLength(new RaceLength(Convert.ToInt32(packetRaceInfo.m_duration)));
            }
            else
            {
                GlobalSimData.SetRaceLength(new RaceLength(new CustomTimes(packetRaceInfo.m_duration)));
            }


            // Max RPM and Gear
            float rpm = 1000f;
            // Max RPM starts at 1000 and takes the largest of the engine maximum and every gear's
            // upshift RPM. For example, a 7500 maximum with 7200 upshifts gives 7500. The gear
            // count is the largest of 1, the forward gear constant and the gears list length.
            if (vehicleTelemetry.m_constant.m_engineMaxRPM > rpm) { rpm = vehicleTelemetry.m_constant.m_engineMaxRPM; }
            int gear = 1;
            if (vehicleTelemetry.m_constant.m_numberOfForwardGears > gear) { gear = vehicleTelemetry.m_constant.m_numberOfForwardGears; }
            if (vehicleTelemetry.m_drivetrain.m_gears != null)
            {
                foreach (var item in vehicleTelemetry.m_drivetrain.m_gears)
                {
                    if (item.m_upshiftRPM > rpm) { rpm = item.m_upshiftRPM; }
                }
                if(vehicleTelemetry.m_drivetrain.m_gears.Count > gear) { gear = vehicleTelemetry.m_drivetrain.m_gears.Count; }
            }
            // The cast truncates, so 7499.9 becomes 7499.
            GlobalSimData.SetMaxRPM((int)rpm);
            GlobalSimData.SetMaxGear(gear);


            isReset = false;
            // Cleared here because this setup has filled the global model.
            isSessionSet = true;
        }

        /// <summary>
        /// Registers every buffered vehicle that GlobalSimData does not yet know, using its first
        /// buffered state. Ids with only telemetry, or with an empty buffer, are skipped.
        /// </summary>
        private void AddDriver()
        {
            ICollection<int> driverIndex = GlobalSimData.GetDriverIDs();

            foreach (int key in pMR_DriversDict.Keys)
            {
                if (driverIndex.Contains(key) || pMR_DriversDict[key].raceStateList.Count <= 0) { continue; }
                // The lap passed is the current lap minus one, so a car still on lap 1 starts with
                // 0 completed laps.
                GlobalSimData.AddDriver(key, pMR_DriversDict[key].raceStateList[0].m_currentLap - 1, TrackSize, pMR_DriversDict[key].raceStateList[0].m_vehicleClass);
                GlobalSimData.AddorUpdate_Drivers_InfoDict(key, KeyShort.Name, pMR_DriversDict[key].raceStateList[0].m_driverName);
                GlobalSimData.AddorUpdate_Drivers_InfoDict(key, KeyShort.Car, pMR_DriversDict[key].raceStateList[0].m_vehicleName);
            }
        }

        /// <summary>
        /// Returns the highest current lap time among the other cars, or 0 if none is known. For
        /// example, others at 3.2 and 4.1 give 4.1. Cars already handled in this pass have empty
        /// buffers, so their lastRaceState is used instead.
        /// </summary>
        float GetHighestCurrLaptimeFromOthers(int originalIndex)
        {
            float ret = 0f;
            foreach (var item in pMR_DriversDict)
            {
                if (originalIndex == item.Key) { continue; }
                int id = item.Value.raceStateList.Count - 1;

                if (id < 0) 
                {
                    if (item.Value.lastRaceState != null)
                    {
                        if (ret < item.Value.lastRaceState.m_currentLapTime)
                        {
                            ret = item.Value.lastRaceState.m_currentLapTime;
                        }
                    }
                    continue; 
                }

                if (ret < item.Value.raceStateList[id].m_currentLapTime) { ret = item.Value.raceStateList[id].m_currentLapTime; }
            }

            return ret;
        }

        /// <summary>
        /// Walks every registered driver's buffered race states in arrival order. It handles
        /// finishes, lap count drops, jumps, line crossings, pending lap confirmations, completed
        /// laps, sectors and current times, then the player's telemetry. After that it clears the
        /// buffers and publishes relative positions, race positions and gaps.
        /// </summary>
        private void ProcessDrivers()
        {
            // Positions are collected fresh each pass, so cars that report nothing this time are
            // left out of the dictionary.
            posDictionary.Clear();
            bool sendDataToSimDataManager = false;
            // Only ids GlobalSimData knows are walked, so a vehicle that AddDriver skipped keeps
            // its buffers until a later pass registers it.
            foreach (int key in GlobalSimData.GetDriverIDs())
            {
                
                if (pMR_DriversDict.ContainsKey(key))
                {
                    bool raceStatePresent = false;
                    bool vehicleTelemetryPresent = false;

                    foreach (ParticipantRaceState raceState in pMR_DriversDict[key].raceStateList)
                    {
                        // Set true as soon as any buffered state exists for this car.
                        raceStatePresent = true;

                        // A finished or disqualified car first settles any pending lap, then is
                        // marked once, then has a final lap added if the count lags.
                        if (raceState.m_sessionFinished || raceState.m_dq)
                        {
                            // Make sure lap is added
                            if (lapTimesToConfirm.ContainsKey(key))
                            {
                                // The best lap changed since it was recorded near the end of the
                                // lap, so the pending lap is replaced with the game's best lap
                                // time.
                                if (previousBestLaptime.ContainsKey(key) && raceState.m_bestLapTime != previousBestLaptime[key])
                                {
                                    bool addRegular = true;
                                    // add Final Sector to complete lap
                                    if (firstLapTimeAdd.ContainsKey(key))
                                    {
                                        // Current lap 2 in a race means the first lap just ended,
                                        // so that lap also gets the pre-line time offset.
                                        if (packetRaceInfo.m_session == "race" && raceState.m_currentLap == 2)
                                        {
                                            GlobalSimData.iRacingReplaceLap(key, new CustomTimes(raceState.m_bestLapTime + firstLapTimeAdd[key]), lapTimesToConfirm[key]);
                                            addRegular = false;
                                        }
                                        firstLapTimeAdd.Remove(key);
                                    }
                                    if (addRegular)
                                    {
                                        GlobalSimData.iRacingReplaceLap(key, new CustomTimes(raceState.m_bestLapTime), lapTimesToConfirm[key]);
                                    }
                                    // Both entries are removed so the next lap starts with no
                                    // pending state.
                                    lapTimesToConfirm.Remove(key);
                                    previousBestLaptime.Remove(key);
                                }
                                else
                                {
                                    // just update anyway since has been done
                                    CustomTimes driversLapTime = GlobalSimData.GetDriversLapTime(key, lapTimesToConfirm[key]);
                                    // The pending lap keeps GlobalSimData's own time. It is marked
                                    // invalid when it is shorter than the stored best, when the
                                    // best is zero or less, or when the best is itself invalid.
                                    CustomTimes bestLaptimeTime = GlobalSimData.GetBestLaptime(key);
                                    if (driversLapTime.totalTimeInMS < bestLaptimeTime.totalTimeInMS || bestLaptimeTime.totalTimeInMS <= 0 || bestLaptimeTime.inValid)
                                    {
                                        driversLapTime.inValid = true;
                                    }
                                    GlobalSimData.iRacingReplaceLap(key, driversLapTime, lapTimesToConfirm[key]);
                                    lapTimesToConfirm.Remove(key);
                                    if (firstLapTimeAdd.ContainsKey(key)) { firstLapTimeAdd.Remove(key); }
                                }
                            }

                            // Set Finished
                            if (!GlobalSimData.GetDriversFinishedState(key))
                            {
                                // Done once per driver. Outside a race, a disqualification shows
                                // only the top row.
                                string screenText = "Fin";
                                bool onlyTopRow = false;

                                if (raceState.m_dq)
                                {
                                    screenText = "DSQ";

                                    if (Session != "race")
                                    {
                                        onlyTopRow = true;
                                    }
                                }

                                GlobalSimData.SetDriversFinishedState(key, screenText, onlyTopRow);

                            }

                            // set to last lap upon finished or DQ event
                            if (GlobalSimData.GetDriversLapCount(key) < raceState.m_currentLap)
                            {
                                // The lap count is behind the game, so the finished lap is added
                                // using the time GlobalSimData returns for index 0 and queued for
                                // confirmation.
                                CustomTimes driversLapTime = GlobalSimData.GetDriversLapTime(key, 0);
                                GlobalSimData.AddLap(key, driversLapTime, raceState.m_currentLap - 1);
                                lapTimesToConfirm[key] = raceState.m_currentLap - 1;
                            }

                            // Finished and disqualified cars keep the game's reported position.
                            posDictionary[key] = raceState.m_racePos;
                        }
                        else
                        {
                            // Remove last Lap upon removal event
                            if (pMR_DriversDict[key].lastRaceState != null)
                            {
                                // On lap 0 with negative progress in a race the car has not
                                // reached the start line, so the game's position is used.
                                if (packetRaceInfo.m_session == "race" && raceState.m_currentLap == 0 && raceState.m_lapProgress < 0f)
                                {
                                    posDictionary[key] = raceState.m_racePos;
                                }

                                // The lap count went down. For example, going from lap 5 to lap 4
                                // calls RemoveLaps with 4 if a lap was pending, records 4, then
                                // calls RemoveLaps with 5 and puts the car back in sector 1.
                                if (pMR_DriversDict[key].lastRaceState.m_currentLap > raceState.m_currentLap)
                                {
                                    if (lapTimesToConfirm.ContainsKey(key))
                                    {
                                        GlobalSimData.RemoveLaps(key, raceState.m_currentLap);
                                        GlobalSimData.UpdateSector(key, 1);
                                        lapTimesToConfirm.Remove(key);
                                    }

                                    if (raceState.m_currentLap > 0)
                                    {
                                        removedLapTime[key] = raceState.m_currentLap;
                                        //update lap
                                        GlobalSimData.RemoveLaps(key, raceState.m_currentLap + 1);
                                        GlobalSimData.UpdateSector(key, 1);
                                    }
                                }
                                else if (
                                    packetRaceInfo.m_session == "race" && !jumpedForward.ContainsKey(key) &&
                                    pMR_DriversDict[key].lastRaceState.m_currentLap == raceState.m_currentLap &&
                                    (raceState.m_lapProgress - pMR_DriversDict[key].lastRaceState.m_lapProgress) * TrackSize > 110
                                    )
                                {
                                    // They skipped forward a sector, so save that
                                    jumpedForward.Add(key, new JumpStruct(GlobalSimData.GetDriversInSector(key), pMR_DriversDict[key].lastRaceState.m_lapProgress));
                                }

                                // don't use this key if removal event is true
                                if (removedLapTime.ContainsKey(key))
                                {
                                    // States at or below the removed lap are ignored. The first
                                    // later lap clears the marker and is processed.
                                    if (raceState.m_currentLap <= removedLapTime[key])
                                    {
                                        continue;
                                    }
                                    
                                    removedLapTime.Remove(key);
                                }

                                // Update Sector to First sector upon start line cross

                                if (pMR_DriversDict[key].lastRaceState.m_currentLap == 0 && raceState.m_currentLap > 0)
                                {
                                    // The lap counter just left 0. In a race this is the start,
                                    // and elsewhere the car is put back in sector 1.
                                    if (packetRaceInfo.m_session == "race")
                                    {
                                        // Fix race just starts
                                        if (raceState.m_currentLap == 1 && pMR_DriversDict[key].lastRaceState.m_lapProgress < 0 && raceState.m_lapProgress >= 0)
                                        {
                                            // The car crossed from behind the line on lap 1, so
                                            // the time the others have already run is kept as its
                                            // first-lap offset.
                                            float tmp = GetHighestCurrLaptimeFromOthers(key);
                                            if (tmp > 0) { firstLapTimeAdd[key] = tmp; }
                                        }

                                        // update start, if not player
                                        if (key == playerIndex)
                                        {
                                            // The player's crossing starts the race in
                                            // GlobalSimData instead of just moving the sector.
                                            GlobalSimData.RaceStart();
                                        }
                                        else
                                        {
                                            GlobalSimData.UpdateSector(key, 1);
                                        }
                                        
                                    }
                                    else
                                    {
                                        GlobalSimData.UpdateSector(key, 1);
                                    }
                                }
                                else if (pMR_DriversDict[key].lastRaceState.m_currentLap == raceState.m_currentLap && pMR_DriversDict[key].lastRaceState.m_lapProgress < 0 && raceState.m_lapProgress >= 0)
                                {
                                    // The counter already read 1 while progress crossed from
                                    // negative to non-negative, so the offset is taken here too.
                                    if(packetRaceInfo.m_session == "race" && raceState.m_currentLap == 1)
                                    {
                                        float tmp = GetHighestCurrLaptimeFromOthers(key);
                                        if (tmp > 0) { firstLapTimeAdd[key] = tmp; }
                                    }
                                    GlobalSimData.UpdateSector(key, 1);
                                }
                            }


                            // Make sure lap is added
                            if (lapTimesToConfirm.ContainsKey(key))
                            {
                                // Same confirmation as in the finished branch: a changed best lap
                                // replaces the pending lap, with the first-lap offset added on lap
                                // 2 of a race.
                                if (previousBestLaptime.ContainsKey(key) && raceState.m_bestLapTime != previousBestLaptime[key])
                                {
                                    bool addRegular = true;
                                    // add Final Sector to complete lap
                                    if (firstLapTimeAdd.ContainsKey(key))
                                    {
                                        if (packetRaceInfo.m_session == "race" && raceState.m_currentLap == 2)
                                        {
                                            GlobalSimData.iRacingReplaceLap(key, new CustomTimes(raceState.m_bestLapTime + firstLapTimeAdd[key]), lapTimesToConfirm[key]);
                                            addRegular = false;
                                        }
                                        firstLapTimeAdd.Remove(key);
                                    }
                                    if (addRegular)
                                    {
                                        GlobalSimData.iRacingReplaceLap(key, new CustomTimes(raceState.m_bestLapTime), lapTimesToConfirm[key]);
                                    }
                                    lapTimesToConfirm.Remove(key);
                                    previousBestLaptime.Remove(key);
                                }
                                else if (raceState.m_currentLapTime > 1 && raceState.m_lapProgress < 0.5)
                                {
                                    // just update anyway since has been done
                                    CustomTimes driversLapTime = GlobalSimData.GetDriversLapTime(key, lapTimesToConfirm[key]);
                                    // Without a best-lap change, the pending lap keeps its running
                                    // time once the car is past 1 into the new lap and under
                                    // half-way, for example a lap time of 1.5 at progress 0.2.
                                    // Before that it keeps waiting for a possible best-lap change.
                                    CustomTimes bestLaptimeTime = GlobalSimData.GetBestLaptime(key);
                                    if (driversLapTime.totalTimeInMS < bestLaptimeTime.totalTimeInMS || bestLaptimeTime.totalTimeInMS <= 0 || bestLaptimeTime.inValid)
                                    {
                                        driversLapTime.inValid = true;
                                    }
                                    GlobalSimData.iRacingReplaceLap(key, driversLapTime, lapTimesToConfirm[key]);
                                    lapTimesToConfirm.Remove(key);
                                    if (firstLapTimeAdd.ContainsKey(key)) { firstLapTimeAdd.Remove(key); }
                                }

                            }

                            // Lap Completion for cars that don't send state
                            if (GlobalSimData.GetDriversLapCount(key) < raceState.m_currentLap)
                            {
                                // GlobalSimData is behind the game's lap count, so a lap has
                                // ended. Any jump and any older pending lap end with it.
                                if (jumpedForward.ContainsKey(key)) { jumpedForward.Remove(key); }
                                if (lapTimesToConfirm.ContainsKey(key)) { lapTimesToConfirm.Remove(key); }

                                // The lap counts as confirmed when the best lap differs from the
                                // value recorded near the end of the lap, or from the previous
                                // state's best.
                                Confirmed confirmed = Confirmed.Unconfirmed;
                                if (previousBestLaptime.ContainsKey(key) && raceState.m_bestLapTime != previousBestLaptime[key])
                                {
                                    confirmed = Confirmed.LapAndFinalSectorConfirmed;
                                    previousBestLaptime.Remove(key);
                                }
                                else if (pMR_DriversDict[key].lastRaceState != null && raceState.m_bestLapTime != pMR_DriversDict[key].lastRaceState.m_bestLapTime)
                                {
                                    confirmed = Confirmed.LapAndFinalSectorConfirmed;
                                }

                                if (confirmed == Confirmed.Unconfirmed)
                                {
                                    // Without confirmation, the running time is added as an
                                    // unconfirmed lap and queued for a later replacement.
                                    CustomTimes driversLapTime = GlobalSimData.GetDriversLapTime(key, 0);
                                    GlobalSimData.AddLap(key, driversLapTime, raceState.m_currentLap - 1, confirmed);
                                    lapTimesToConfirm[key] = raceState.m_currentLap - 1;
                                }
                                else
                                {
                                    bool addRegular = true;
                                    // add Final Sector to complete lap
                                    if (firstLapTimeAdd.ContainsKey(key))
                                    {
                                        if (packetRaceInfo.m_session == "race" && raceState.m_currentLap == 2)
                                        {
                                            // First lap of a race: the game's best plus the
                                            // pre-line offset.
                                            GlobalSimData.AddLap(key, new CustomTimes(raceState.m_bestLapTime + firstLapTimeAdd[key]), raceState.m_currentLap - 1, confirmed);
                                            addRegular = false;
                                        }
                                        firstLapTimeAdd.Remove(key);
                                    }
                                    if (addRegular)
                                    {
                                        GlobalSimData.AddLap(key, new CustomTimes(raceState.m_bestLapTime), raceState.m_currentLap - 1, confirmed);
                                    }
                                }

                                // With progress above 0.9 or lap time above 5, this state still
                                // looks like the end of the previous lap, so no sector or time
                                // update is made from it.
                                if (raceState.m_lapProgress > 0.9 || raceState.m_currentLapTime > 5) { continue; }
                            }

                            // A pending lap near the end of a lap, or with more than 5 of lap
                            // time, skips sector and time updates for this state.
                            if (lapTimesToConfirm.ContainsKey(key) && (raceState.m_lapProgress > 0.9 || raceState.m_currentLapTime > 5))
                            {
                                // dont use Lap or Sector updates, just update anyway but not confirmed, because this means the lap is close to be done
                            }
                            else
                            {
                                // Recorded once per lap after 80% progress. It is the value
                                // compared with the best lap after the line.
                                if (!previousBestLaptime.ContainsKey(key) && raceState.m_lapProgress > 0.8)
                                {
                                    previousBestLaptime[key] = raceState.m_bestLapTime;
                                }

                                // GlobalSimData's current sector for this car, which is compared
                                // with the game's sector below.
                                int driversSector = GlobalSimData.GetDriversInSector(key);
                                // The game counts sectors from 0 and GlobalSimData from 1, so game
                                // sector 0 is sent as 1. A recorded jump overrides it.
                                int setSector = raceState.m_currentSector + 1;
                                if (jumpedForward.ContainsKey(key))
                                {
                                    setSector = jumpedForward[key].sector;
                                }

                                // Do we add new lap time?
                                if (setSector != driversSector && key == playerIndex && raceState.m_currentSector > 0 && raceState.m_currentSector < raceState.m_sectorTimes.Count)
                                {
                                    // Player only: on entering a sector other than the first, its
                                    // index is stored. For example, entering index 2 stores 2.
                                    sectorTimesToAdd.Add(key, raceState.m_currentSector);
                                }

                                // The time is sent once the game's entry at the stored index is
                                // above zero, and it is taken from the entry before that index.
                                // For a stored 2, the time at index 1 is sent.
                                if (sectorTimesToAdd.ContainsKey(key) && raceState.m_sectorTimes[sectorTimesToAdd[key]] > 0)
                                {
                                    CustomTimes SectorTime = new CustomTimes(raceState.m_sectorTimes[sectorTimesToAdd[key] - 1]);
                                    if (sectorTimesToAdd[key] == 1 && firstLapTimeAdd.ContainsKey(key) && packetRaceInfo.m_session == "race" && raceState.m_currentLap == 1)
                                    {
                                        // The first sector of the first race lap includes the
                                        // pre-line offset.
                                        SectorTime = new CustomTimes(raceState.m_sectorTimes[0] + firstLapTimeAdd[key]);
                                    }
                                    GlobalSimData.AddCurrentSector(key, SectorTime, raceState.m_currentSector);
                                    sectorTimesToAdd.Remove(key);
                                }

                                // pit state
                                PitState pitState = PitState.None;
                                // The pit flag is reported as FastLane. Every other case is None.
                                if (raceState.m_inPits) { pitState = PitState.FastLane; }

                                bool addTime = true;
                                // Lap time of current sector
                                if (firstLapTimeAdd.ContainsKey(key) && packetRaceInfo.m_session == "race" && raceState.m_currentLap == 1)
                                {
                                    // On the first race lap the current time includes the pre-line
                                    // offset. After a jump, the stored sector and progress are
                                    // sent. The last argument is true for every car but the
                                    // player.
                                    if (jumpedForward.ContainsKey(key))
                                    {
                                        GlobalSimData.UpdateCurrentLapTime(key, new CustomTimes(raceState.m_currentLapTime + firstLapTimeAdd[key]), jumpedForward[key].sector, jumpedForward[key].lapProgress, pitState, !(key == playerIndex));
                                    }
                                    else
                                    {
                                        GlobalSimData.UpdateCurrentLapTime(key, new CustomTimes(raceState.m_currentLapTime + firstLapTimeAdd[key]), setSector, raceState.m_lapProgress, pitState, !(key == playerIndex));
                                    }
                                    addTime = false;
                                }
                                
                                // The regular path covers every case that did not add the offset.
                                if (addTime)
                                {
                                    if (jumpedForward.ContainsKey(key))
                                    {
                                        GlobalSimData.UpdateCurrentLapTime(key, new CustomTimes(raceState.m_currentLapTime), jumpedForward[key].sector, jumpedForward[key].lapProgress, pitState, !(key == playerIndex));
                                    }
                                    else
                                    {
                                        GlobalSimData.UpdateCurrentLapTime(key, new CustomTimes(raceState.m_currentLapTime), setSector, raceState.m_lapProgress, pitState, !(key == playerIndex));
                                    } 
                                }

                                if (key == playerIndex)
                                {
                                    // The flag byte is read as bit masks, so several flags can be
                                    // active at once.
                                    FlagEnum flagEnum = (FlagEnum)raceState.m_flags;

                                    // Yellow - FIA Yellow Flag
                                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.YellowFlag, flagEnum.HasFlag(FlagEnum.Yellow));

                                    // Blue - FIA Blue Flag
                                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlueFlag, flagEnum.HasFlag(FlagEnum.Blue));

                                    // White - FIA White Flag
                                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.WhiteFlag, flagEnum.HasFlag(FlagEnum.White));
                                }
                            }
                        }
                    }

                    // The newest buffered state becomes the reference for the next pass, even when
                    // the loop skipped it.
                    if (raceStatePresent)
                    {
                        pMR_DriversDict[key].lastRaceState = pMR_DriversDict[key].raceStateList[pMR_DriversDict[key].raceStateList.Count - 1];
                    }

                    // The loop only tests whether the telemetry list has any entry.
                    foreach (VehicleTelemetry add in pMR_DriversDict[key].vehicleTelemetryList)
                    {
                        vehicleTelemetryPresent = true;
                        break;
                    }

                    if (vehicleTelemetryPresent)
                    {
                        pMR_DriversDict[key].lastTelemetry = pMR_DriversDict[key].vehicleTelemetryList[pMR_DriversDict[key].vehicleTelemetryList.Count - 1];
                    }

                    // Only Player Data
                    if (key == playerIndex)
                    {
                        // Dashboard values need a race state in this pass and any telemetry so
                        // far. Telemetry may come from an earlier pass.
                        if (raceStatePresent && pMR_DriversDict[key].lastTelemetry != null)
                        {
                            // lastSector
                            ParticipantRaceState lastRaceState = pMR_DriversDict[key].lastRaceState;
                            VehicleTelemetry lastTelemetry = pMR_DriversDict[key].lastTelemetry;

                            // Fuel in Liters
                            if (jumpedForward.ContainsKey(key))
                            {
                                // After a jump, fuel use is tied to the progress recorded before
                                // the jump.
                                GlobalSimData.UpdateFuel(lastTelemetry.m_drivetrain.m_fuelRemaining, lastRaceState.m_currentLap, jumpedForward[key].lapProgress, true);
                            }
                            else
                            {
                                GlobalSimData.UpdateFuel(lastTelemetry.m_drivetrain.m_fuelRemaining, lastRaceState.m_currentLap, lastRaceState.m_lapProgress, true);
                            }

                            // Speed in meters/second
                            GlobalSimData.UpdateSpeedMeterPerSecond(lastTelemetry.m_chassis.m_forwardSpeed);

                            // Gear
                            GlobalSimData.UpdateGear(lastTelemetry.m_input.m_gear, "");

                            // RPM
                            GlobalSimData.UpdateRPM(lastTelemetry.m_drivetrain.m_engineRPM);

                            // Pit
                            GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.PitLimiter, lastTelemetry.m_drivetrain.m_speedLimiterEnabled);

                            // Rev Lights - Add rpm if calc takes over total time to complete
                            int onGear = lastTelemetry.m_input.m_gear < 1 ? 0 : lastTelemetry.m_input.m_gear - 1;
                            // Neutral or reverse, meaning a gear below 1, reads the first gear's
                            // upshift. Gear n reads entry n-1.
                            float rpm = lastTelemetry.m_drivetrain.m_engineRPM;
                            // The rev range starts at 80.5% of the upshift RPM.
                            float min = lastTelemetry.m_drivetrain.m_gears[onGear].m_upshiftRPM * 0.805f;
                            float max = lastTelemetry.m_drivetrain.m_gears[onGear].m_upshiftRPM;
                            float revPercent;

                            // For example, an upshift of 8000 gives a minimum of 6440 and a range
                            // of 1560. At 7220 rpm this gives (7220-6440)/1560 = 0.5. Below 6440
                            // it is 0, and above 8000 it is 1.
                            if (max < min || rpm < min)
                            {
                                revPercent = 0f;
                            }
                            else if (rpm > max)
                            {
                                revPercent = 1f;
                            }
                            else
                            {
                                float diffMax = max - min;
                                diffMax = Math.Abs(diffMax);
                                rpm = rpm - min;
                                revPercent = rpm / diffMax;
                            }

                            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.OrigRevPercent, new CustomDouble(revPercent, false, 0));
                            // The shift light is on only when revPercent is exactly 1, which means
                            // at or above the upshift RPM.
                            GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.OSP, revPercent == 1f);

                            // Events
                            GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.TC_Active, lastTelemetry.m_drivetrain.m_tractionControlActive);
                            // ABS active comes from the general block, while TC active comes from
                            // the drivetrain.
                            GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.ABS_Active, lastTelemetry.m_general.m_absActive);

                            // Water Temp in Celsius
                            GlobalSimData.UpdateTemperatureCelsius(KeyShort.WaterTemp, lastTelemetry.m_drivetrain.m_engineCoolantTemperature);

                            // Oil Temp in Celsius
                            GlobalSimData.UpdateTemperatureCelsius(KeyShort.OilTemp, lastTelemetry.m_drivetrain.m_engineOilTemperature);

                            // Oil Pres in kPa
                            if (lastTelemetry.m_drivetrain.m_engineOilPressure != 0)
                            {
                                // A zero oil pressure is not published, so the display keeps its
                                // last value.
                                GlobalSimData.UpdatePressure(KeyShort.OilPress, Unit_Pressure.kPa, lastTelemetry.m_drivetrain.m_engineOilPressure);
                            }

                            // Hybrid Data
                            if (lastTelemetry.m_constant.m_isHybrid && lastTelemetry.m_constant.m_batteryCapacity > 0)
                            {
                                // Battery level as a fraction. For example, 2.0 of 4.0 gives 0.5,
                                // which is published as 50 with 2 decimals and as a 0.5 bar.
                                float per = lastTelemetry.m_drivetrain.m_batteryRemaining / lastTelemetry.m_constant.m_batteryCapacity;
                                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Bat_Lvl, new CustomDouble(per * 100, false, 2));
                                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Bat_Lvl_Bar, per);
                                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_DeployMode, new CustomDouble(lastTelemetry.m_setup.m_deployLimit, false, 0));
                                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_HarvestMode, new CustomDouble(lastTelemetry.m_setup.m_regenLimit, false, 0));
                            }

                            // Setup
                            if (lastValues != null)
                            {
                                // BB
                                if (lastValues.BBias != lastTelemetry.m_setup.m_brakeBias)
                                {
                                    // Brake bias is published times 100 with one decimal. The
                                    // change event fires only when both the old and new values are
                                    // non-zero.
                                    float currBias = lastValues.BBias;
                                    lastValues.BBias = lastTelemetry.m_setup.m_brakeBias;
                                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.BBias, new CustomDouble(lastValues.BBias * 100, false, 1));
                                    if (currBias != 0 && lastValues.BBias != 0) { GlobalSimData.BrakeBiasChange(); }
                                }

                                //ABS
                                if (lastValues.ABS != lastTelemetry.m_setup.m_absLevel)
                                {
                                    // Any ABS level change publishes the new level and raises
                                    // ABSChange.
                                    lastValues.ABS = lastTelemetry.m_setup.m_absLevel;
                                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.ABS, new CustomInt(lastValues.ABS));
                                    GlobalSimData.ABSChange();
                                }

                                //TC
                                if (lastValues.TC != lastTelemetry.m_setup.m_tcsLevel)
                                {
                                    // Any TC level change publishes the new level and raises
                                    // TCChange.
                                    lastValues.TC = lastTelemetry.m_setup.m_tcsLevel;
                                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.TC, new CustomInt(lastValues.TC));
                                    GlobalSimData.TCChange();
                                }
                            }
                            else
                            {
                                // First telemetry after a reset: values are published without
                                // raising change events.
                                lastValues = new LastValues();
                                lastValues.BBias = lastTelemetry.m_setup.m_brakeBias;
                                lastValues.ABS = lastTelemetry.m_setup.m_absLevel;
                                lastValues.TC = lastTelemetry.m_setup.m_tcsLevel;

                                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.BBias, new CustomDouble(lastValues.BBias * 100, false, 1));
                                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.ABS, new CustomInt(lastValues.ABS));
                                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.TC, new CustomInt(lastValues.TC));
                            }

                            // Throttle (0 to 1)
                            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Throttle_Bar, lastTelemetry.m_input.m_accelerator);

                            // Brakes (0 to 1)
                            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Brake_Bar, lastTelemetry.m_input.m_brake);

                            // Clutch (0 to 1)
                            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Clutch_Bar, lastTelemetry.m_input.m_clutch);

                            // Wheel Angle
                            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Steering_D_Bar, lastTelemetry.m_input.m_steering);

                            // Brake Temp
                            for (int i = 0; i < lastTelemetry.m_wheels.Count; i++)
                            {
                                // Limit to 4 and assuming alphebetical order
                                if(i > 3) { break; }

                                // Brake in Celsius
                                GlobalSimData.UpdateTemperatureCelsius((KeyShort)(Convert.ToInt32(KeyShort.LbtempFL) + i), lastTelemetry.m_wheels[i].m_brake);

                                // Tread in Celsius
                                GlobalSimData.UpdateTemperatureCelsius((KeyShort)(Convert.ToInt32(KeyShort.LTtempFL) + i), ((int)lastTelemetry.m_wheels[i].m_tread.x + (int)lastTelemetry.m_wheels[i].m_tread.y + (int)lastTelemetry.m_wheels[i].m_tread.z) / 3);

                                // Pressure
                                GlobalSimData.UpdatePressure((KeyShort)(Convert.ToInt32(KeyShort.LpsiFL) + i), Unit_Pressure.kPa, lastTelemetry.m_wheels[i].m_pressure / 1000f);
                            }

                            // Random Checks
                            if (lastTelemetry.m_wheels.Count == 4)
                            {
                                // Wheel Locking Control
                                GlobalSimData.WheelLockups(
                                    lastTelemetry.m_chassis.m_forwardSpeed,
                                    lastTelemetry.m_wheels[0].m_linearSpeed,
                                    lastTelemetry.m_wheels[1].m_linearSpeed,
                                    lastTelemetry.m_wheels[2].m_linearSpeed,
                                    lastTelemetry.m_wheels[3].m_linearSpeed);
                            }
                        }
                    }

                    // update positional data, not set in state
                    if (raceStatePresent || vehicleTelemetryPresent)
                    {
                        // Any packet for any driver makes this pass count as live data.
                        sendDataToSimDataManager = true;
                    }

                    // Clear List
                    pMR_DriversDict[key].raceStateList.Clear();
                    // Buffers are cleared after each driver, and lastRaceState and lastTelemetry
                    // keep the newest values.
                    pMR_DriversDict[key].vehicleTelemetryList.Clear();
                }
            }

            // update angle of car to player, if player found and its not anonymous and it send valid data
            if (sendDataToSimDataManager && pMR_DriversDict.ContainsKey(playerIndex) && pMR_DriversDict[playerIndex].lastTelemetry != null)
            {
                // angle
                CarCoordinates othercar;
                // The player's world position is passed as x, z, y in that order.
                CarCoordinates player = new CarCoordinates(pMR_DriversDict[playerIndex].lastTelemetry.m_chassis.m_posWS.x, pMR_DriversDict[playerIndex].lastTelemetry.m_chassis.m_posWS.z, pMR_DriversDict[playerIndex].lastTelemetry.m_chassis.m_posWS.y);
                Vector2 angleForwardVector = CoordinateSystem.Get2DForwardVectorFromQuat(pMR_DriversDict[playerIndex].lastTelemetry.m_chassis.m_quat);
                // Heading is the angle of the line from the car's X,Y to that point plus the 2D
                // forward vector taken from the chassis quaternion.
                player.Angle = CoordinateSystem.GetAngleOfLineBetweenTwoPoints(player.X, player.Y, player.X + angleForwardVector.X, player.Y + angleForwardVector.Y);
                List<CarCoordinates> OtherCars = new List<CarCoordinates>();

                foreach (int key in pMR_DriversDict.Keys)
                {
                    // Every car with stored telemetry is included, even if it sent nothing this
                    // pass.
                    if (key == playerIndex || pMR_DriversDict[key].lastTelemetry == null) { continue; }
                    othercar = new CarCoordinates(pMR_DriversDict[key].lastTelemetry.m_chassis.m_posWS.x, pMR_DriversDict[key].lastTelemetry.m_chassis.m_posWS.z, pMR_DriversDict[key].lastTelemetry.m_chassis.m_posWS.y);
                    angleForwardVector = CoordinateSystem.Get2DForwardVectorFromQuat(pMR_DriversDict[key].lastTelemetry.m_chassis.m_quat);
                    othercar.Angle = CoordinateSystem.GetAngleOfLineBetweenTwoPoints(othercar.X, othercar.Y, othercar.X + angleForwardVector.X, othercar.Y + angleForwardVector.Y);
                    OtherCars.Add(othercar);
                }

                // Compares the player with all other cars to set the left and right proximity
                // data.
                CoordinateSystem.CheckCarLeftAndRight(player, OtherCars);
            }
            
            // if not blank the process the positions and center'ish screen
            if (sendDataToSimDataManager)
            {
                // update positional data, not set in state
                if(packetRaceInfo.m_session == "race")
                {
                    // Race positions come from the game only for entries in posDictionary.
                    // Qualifying-style positions are computed inside GlobalSimData.
                    GlobalSimData.UpdatePositionsRaceStyle(posDictionary);
                    GlobalSimData.UpdateGapsRaceStyle();
                }
                else
                {
                    GlobalSimData.UpdatePositionsQualyStyle();
                    GlobalSimData.UpdateGapsQualyStyle();
                }
                // Live data clears the pause and asks ProcessPacketRaceInfo to publish.
                isPaused = false;
                refreshLCD = true;
            }
        }

        /// <summary>
        /// Buffers a race state after checks. It needs a prior RaceInfo, a non-negative vehicle id
        /// and participants. A change of player or sector count resets everything. With session
        /// state 0, only states that show no progress yet are accepted.
        /// </summary>
        private void AddRaceState(ParticipantRaceState packetParticipantRaceState)
        {
            // Continue only if other packets have been seen
            if (packetRaceInfo == null) { return; }

            // No player present
            if (packetParticipantRaceState.m_vehicleId < 0) { return; }

            // Number of Participants None
            if (packetRaceInfo.m_numParticipants <= 0) { return; }


            // Anonymous Play
            if (packetParticipantRaceState.m_isPlayer)
            {
                // A player state is only checked once the player is known. Before that, any car
                // may be accepted as the player.
                if (playerIndex >= 0)
                {
                    if (playerIndex != packetParticipantRaceState.m_vehicleId)
                    {
                        // Another id now claims to be the player. After the reset, packetRaceInfo
                        // is cleared so nothing is buffered until the next RaceInfo.
                        Reset_All_Data();
                        packetRaceInfo = null;
                        return;
                    }
                    else if(
                        (packetParticipantRaceState.m_bestSectorTimes.Count > 0 && packetParticipantRaceState.m_bestSectorTimes.Count != sectorCount) ||
                        (packetParticipantRaceState.m_sectorTimes.Count > 0 && packetParticipantRaceState.m_sectorTimes.Count != sectorCount))
                    {
                        // A player sector count that differs from the session's, while being
                        // non-zero, means a different layout, so the same reset applies.
                        Reset_All_Data();
                        packetRaceInfo = null;
                        return;
                    }
                }
            }
            else if(playerIndex == packetParticipantRaceState.m_vehicleId)
            {
                // The known player id now arrives as a non-player, so the same reset applies.
                Reset_All_Data();
                packetRaceInfo = null;
                return;
            }

            // With state 0, states showing a finish, a DQ, a lap above 1, a sector above 0 or any
            // lap time are dropped.
            if (packetRaceInfo.m_state == 0) // Invalid
            {
                if (packetParticipantRaceState.m_sessionFinished ||
                    packetParticipantRaceState.m_dq ||
                    packetParticipantRaceState.m_currentLap > 1 ||
                    packetParticipantRaceState.m_currentSector > 0 ||
                    packetParticipantRaceState.m_currentLapTime > 0 ||
                    packetParticipantRaceState.m_bestLapTime > 0)
                {
                    return;
                }
            }

            int key = packetParticipantRaceState.m_vehicleId;

            if (!pMR_DriversDict.ContainsKey(key))
            {
                // The entry is created on the first accepted state, and telemetry is only stored
                // after that.
                pMR_DriversDict.Add(key, new PMR_Driver());
            }

            // Buffered until the next RaceInfo pass processes it.
            pMR_DriversDict[key].raceStateList.Add(packetParticipantRaceState);

            // made it here, not reset
            isReset = false;
        }

        /// <summary>
        /// Buffers telemetry for a vehicle that already has an entry. Packets arriving before any
        /// RaceInfo, or before that car's first race state, are dropped.
        /// </summary>
        private void AddVehicleTelemetry(VehicleTelemetry packetVehicleTelemetry)
        {
            // Continue only if other packets have been seen
            if (packetRaceInfo == null) { return; }

            // Number of Participants None
            if (packetRaceInfo.m_numParticipants <= 0) { return; }

            // No player present
            if (packetVehicleTelemetry.m_vehicleId < 0) { return; }

            int key = packetVehicleTelemetry.m_vehicleId;

            if (!pMR_DriversDict.ContainsKey(key))
            {
                // Expectation > ParticipantRaceStates
                return;
            }

            // Several telemetry packets may pile up between passes, and only the newest is used.
            pMR_DriversDict[key].vehicleTelemetryList.Add(packetVehicleTelemetry);

            // made it here, not reset
            isReset = false;
        }

        /// <summary>
        /// Clears the global model and every piece of per-session state. After that, playerIndex,
        /// Session, Track, sector count and setup values must all be found again.
        /// </summary>
        private void Reset_All_Data()
        {
            // Repeated resets with no accepted packets in between are skipped, and this also
            // leaves lastPacketRaceInfo as it was.
            if (isReset) { return; }

            // Starts with one sector until SetSession learns the real count.
            GlobalSimData.Clear(1, true);
            GlobalSimData.SetOriginalFuelUnit(Unit_Fuel.Liters, 0.75);

            sectorCount = 1;
            lastPacketRaceInfo = null;
            // New dictionaries drop every buffered packet and every pending lap, sector, offset,
            // jump and removal marker.
            pMR_DriversDict = new Dictionary<int, PMR_Driver>();
            lapTimesToConfirm = new Dictionary<int, int>();
            sectorTimesToAdd = new Dictionary<int, int>();
            firstLapTimeAdd = new Dictionary<int, float>();
            previousBestLaptime = new Dictionary<int, float>();
            removedLapTime = new Dictionary<int, int>();
            jumpedForward = new Dictionary<int, JumpStruct>();
            posDictionary = new Dictionary<int, int>();
            // With -1, the next pass searches the buffers for the player again.
            playerIndex = -1;
            Session = "Unknown";
            Track = "Unknown";
            // Null makes the next telemetry publish brake bias, ABS and TC without raising change
            // events.
            lastValues = null;
            isSessionSet = false;
            // Marks the state as reset so that repeated calls do nothing until new data is
            // accepted.
            isReset = true;
        }
    }
}
