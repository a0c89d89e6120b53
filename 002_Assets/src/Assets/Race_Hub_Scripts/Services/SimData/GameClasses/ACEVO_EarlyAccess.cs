/*
 * Polls three shared-memory views of the ACEVO simulator (graphics, physics and static data) and
 * pushes their values into GlobalSimData for the display and LEDs. The constructor runs the whole
 * polling loop and returns only after the simulator process stops. Each pass reads all three
 * views, then calls ProcessPassiv, ProcessPhysic and ProcessGrafic in that order, so track and
 * packet-counter changes raise the shared `reset` flag before ProcessGrafic consumes it.
 * Per-packet change detection relies on the stored packet ids, lap counts and the last published
 * electronics settings. The pause and connection state comes from how long it has been since a new
 * graphics packet arrived.
 */
using static Assets.Race_Hub_Scripts.Services.SimData.SharedMemoryFile.ACEVO.ACEVO_Grafic;
using static Assets.Race_Hub_Scripts.Services.SimData.SharedMemoryFile.ACEVO.ACEVO_Physic;
using static Assets.Race_Hub_Scripts.Services.SimData.SharedMemoryFile.ACEVO.ACEVO_Static;
using Race_Hub_Scripts.Services.SimData;
using static Race_Hub_Scripts.Services.Helpers.CoordinateSystem;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using UnityEngine;

namespace Assets.Race_Hub_Scripts.Services.SimData.GameClasses
{
    /// <summary>
    /// One instance is one connection session: creating it blocks the calling thread until
    /// SimConnect.SimRunning reports the process gone, then closes the mapped files and sets the
    /// connection state to Off.
    /// </summary>
    public class ACEVO_EarlyAccess
    {
        #region Variables

        /// <summary>
        /// Pending-reset flag. ProcessPassiv, ProcessPhysic and the graphics checks set it; only
        /// ProcessGrafic's reset block (or Reset) clears it.
        /// </summary>
        bool reset = true;
        /// <summary>
        /// Starts true and becomes false only at the end of a fully processed graphics packet; the
        /// loop raises it again after 2 s without new graphics data.
        /// </summary>
        public bool isPaused = true;
        Sim_ID simID = Sim_ID.ACEVO;
        ACEVO_SMF_Grafic sMF_Grafic;
        ACEVO_SMF_Physic sMF_Physic;
        ACEVO_SMF_Static sMF_Static;
        /// <summary>
        /// Last processed packet ids. -1 means none yet, so any non-negative id counts as new and
        /// is not taken as a counter going backwards.
        /// </summary>
        int Old_Pack_physic;
        int Old_Pack_Grafic;
        bool Unlimited_Laps;
        bool Unlimited_Time;
        /// <summary>
        /// Only None and Started are ever assigned; the `&lt; Started` comparison treats the other
        /// values as "not started" too.
        /// </summary>
        RaceState StartingState = RaceState.None;
        /// <summary>
        /// Second mark at which a held line crossing is released; -1 means no hold is active.
        /// </summary>
        int waitTimeEnd = -1;
        double TLeftAtStart;
        /// <summary>
        /// Completed-lap count from the previous packet; a smaller count in a later packet triggers
        /// a reset.
        /// </summary>
        float oldLaps;
        float oldDistance;
        public double Elapsedtime;
        public double TimeLeft;
        public ACEVO_Session SessionID;
        public string Session;
        public bool Finished;
        public bool HotLap;
        bool inLap;
        bool OutLap;
        bool Penalty_Pending;
        /// <summary>
        /// Baselines for change detection; null means the next packet captures fresh values without
        /// firing change events.
        /// </summary>
        LastValues lastValues;
        LastERSValues lastERSValues;
        /// <summary>
        /// Set by ProcessGrafic after a full update; the loop publishes only then and clears it
        /// every pass.
        /// </summary>
        bool refreshLCD;
        string CarName;
        string TrackName;
        private float track_length_m;
        int maxGear;
        DateTime lastReceivedDate;
        /// <summary>
        /// Environment.TickCount at the last graphics packet that passed the phase checks, used for
        /// the 2000 ms pause test.
        /// </summary>
        int lastreceiveTicks;
        string phase_name_old;
        CarCoordinates playerMapPosition;
        /// <summary>
        /// Reused every packet: cleared, then refilled with opponent positions.
        /// </summary>
        List<CarCoordinates> mapDatasOpponents = new List<CarCoordinates>();
        bool isReset = false;
        #endregion

        #region Main Update Funtion
        /// <summary>
        /// Sets initial state, then runs the polling loop. CarName and TrackName start empty, so
        /// the first live data differs from them and forces a full reset in ProcessGrafic.
        /// </summary>
        public ACEVO_EarlyAccess(List<string> ProcessNames)
        {
            refreshLCD = false;
            CarName = "";
            TrackName = "";

            isPaused = true;
            lastreceiveTicks = Environment.TickCount;

            sMF_Grafic = new ACEVO_SMF_Grafic();
            sMF_Physic = new ACEVO_SMF_Physic();
            sMF_Static = new ACEVO_SMF_Static();
            lastReceivedDate = DateTime.Now;

            GlobalData.SetConnectionState(ConnectionState.Initializing);
            Reset();

            DateTime start_loop = DateTime.Now;
            float fps = 10;
            // The fps variable is used as a period in milliseconds: if a pass took 3 ms, the loop
            // sleeps the remaining 7 ms before the next one.
            while (SimConnect.SimRunning(ProcessNames, simID))
            {
                double elapsed_ms = (DateTime.Now - start_loop).TotalMilliseconds;
                if (elapsed_ms < fps)
                {
                    Thread.Sleep((int)(fps - elapsed_ms));
                }
                start_loop = DateTime.Now;

                bool GraficSuccess = false;
                bool PhysicSuccess = false;
                try
                {
                    // All three views must be open. Otherwise the sim is treated as paused and the
                    // state is set to Initializing.
                    if (sMF_Grafic.IsOpen() && sMF_Physic.IsOpen() && sMF_Static.IsOpen())
                    {
                        // Physics and static data are read only when the graphics status is LIVE,
                        // so a non-live status skips all processing and marks the sim paused.
                        GraficSuccess = sMF_Grafic.CastData();

                        //-------------------------------------------------------------
                        if (sMF_Grafic.data.AC_STATUS == ACEVO_STATUS.LIVE && GraficSuccess)
                        {
                            PhysicSuccess = sMF_Physic.CastData();
                            bool StaticSuccess = sMF_Static.CastData();

                            if (StaticSuccess && PhysicSuccess && GraficSuccess)
                            {
                                // The order matters. ProcessPassiv and ProcessPhysic can set
                                // `reset`, and ProcessGrafic, which runs last, acts on it in the
                                // same pass.
                                ProcessPassiv();
                                ProcessPhysic();
                                ProcessGrafic();
                                // Subscribers are notified only when ProcessGrafic got through a
                                // whole new packet; early returns leave refreshLCD false.
                                if (refreshLCD)
                                {
                                    GlobalSimData.OnSimDataUpdated();
                                    GlobalData.SetConnectionState(ConnectionState.Connected);
                                    lastReceivedDate = DateTime.Now;
                                }
                                refreshLCD = false;

                                // No graphics packet has passed the checks for more than 2
                                // seconds, for example while the game repeats the same packet id.
                                if (lastreceiveTicks + 2000 < Environment.TickCount)
                                {
                                    isPaused = true;
                                }
                            }
                        }
                        else
                        {
                            isPaused = true;
                        }

                        //Controller State
                        if (isPaused && GlobalData.ConnectionInfo != ConnectionState.Paused && DateTime.Now - lastReceivedDate > GlobalData.pauseTimeOut)
                        {
                            // Paused is set only once: when already paused, when the state is not
                            // already Paused, and when the last publish is older than
                            // GlobalData.pauseTimeOut.
                            GlobalData.SetConnectionState(ConnectionState.Paused);
                        }
                    }
                    else
                    {
                        isPaused = true;
                        GlobalData.SetConnectionState(ConnectionState.Initializing);
                    }
                }
                catch (Exception ex)
                {
                    // Any exception in a pass is recorded and the loop keeps running; the next
                    // pass retries with fresh reads.
                    GlobalSimData.AddException(ex);
                }

            }


            // Reached only after the process stops; the mapped files are released before the state
            // is set to Off.
            if (sMF_Grafic != null)
            {
                sMF_Grafic.Close();
            }
            if (sMF_Physic != null)
            {
                sMF_Physic.Close();
            }
            if (sMF_Static != null)
            {
                sMF_Static.Close();
            }
            GlobalData.SetConnectionState(ConnectionState.Off);
        }

        /// <summary>
        /// Turns a new graphics packet into session, lap, flag, map and car-setting updates. It is
        /// called after ProcessPhysic and takes its fuel, heading and max RPM values from that
        /// view.
        /// </summary>
        private void ProcessGrafic()
        {
            #region Change Checks---------------------------------------
            // Returning here leaves Old_Pack_Grafic, lastreceiveTicks and refreshLCD untouched, so
            // a frozen packet id leads to the 2 s pause.
            if (Old_Pack_Grafic == sMF_Grafic.data.packetId)
                return; //no new Data

            // A smaller packet id or lap count means the game restarted its counters, so
            // everything is rebuilt.
            if (Old_Pack_Grafic > sMF_Grafic.data.packetId)
                reset = true;

            if (oldLaps > sMF_Grafic.data.total_lap_count)
                reset = true;

            #region Check Reset State 
            // Without a phase name nothing is processed, and the packet id is not stored, so the
            // same packet is looked at again next pass.
            if (String.IsNullOrEmpty(sMF_Grafic.data.session_state.phase_name))
                return;

            // The reset is requested but not run while waiting; it stays pending and runs on the
            // first packet in the next phase.
            if (sMF_Grafic.data.session_state.phase_name == "Waiting_For_Start")
            {
                reset = true;
                return;
            }

            if (phase_name_old != sMF_Grafic.data.session_state.phase_name)
            {
                // A phase change into anything other than a Waiting or Ended phase after the race
                // has started counts as a restart.
                if (!sMF_Grafic.data.session_state.phase_name.Contains("Waiting") && !sMF_Grafic.data.session_state.phase_name.Contains("Ended") &&
                    StartingState == RaceState.Started)
                    reset = true;
                phase_name_old = sMF_Grafic.data.session_state.phase_name;
            }
            #endregion

            if (CarName != sMF_Grafic.data.car_model)
            {
                CarName = sMF_Grafic.data.car_model;
                reset = true;
            }

            // The session type is picked only during a reset: the three start phases mean a race,
            // and any other phase falls into the combined non-race session.
            if (reset)
            {
                if (sMF_Grafic.data.session_state.phase_name == "Start_Spawn_On_Position" ||
                    sMF_Grafic.data.session_state.phase_name == "Start_Countdown_Lights_On" ||
                    sMF_Grafic.data.session_state.phase_name == "Start_Countdown_Lights_Off")
                {
                    if (SessionID != ACEVO_Session.RACE)
                    {
                        SessionID = ACEVO_Session.RACE;
                        Session = "Race";
                    }
                }
                else
                {
                    SessionID = ACEVO_Session.PRACT_QUALY_WARMUP_TIMEATTACK;
                    Session = "P_Q_WU_TA"; //dynamic in game, can't be read
                }
            }

            #region Religth Check
            // Runs before the reset block below, which sets StartingState back to None. So on a
            // reset packet this start check is repeated on the next new packet.
            if (StartingState < RaceState.Started)
            {
                if (SessionID == ACEVO_Session.RACE)
                {
                    // The race counts as started once the phase is "Session" or lights_mode is 0
                    // or -1.
                    if (sMF_Grafic.data.session_state.phase_name == "Session" || (sMF_Grafic.data.session_state.lights_mode == 0) || (sMF_Grafic.data.session_state.lights_mode == -1))
                    {
                        // A positive total_lap makes a lap-limited race (time left is then not
                        // shown). Zero or less makes a time-limited race sized from time_left_ms.
                        if (sMF_Grafic.data.session_state.total_lap > 0)
                        {
                            Unlimited_Laps = false;
                            Unlimited_Time = true;
                            GlobalSimData.SetRaceLength(new RaceLength(sMF_Grafic.data.session_state.total_lap));
                        }
                        else
                        {
                            Unlimited_Laps = true;
                            Unlimited_Time = false;
                            GlobalSimData.SetRaceLength(new RaceLength(new CustomTimes(sMF_Grafic.data.session_state.time_left_ms)));
                        }
                        GlobalSimData.RaceStart();
                        StartingState = RaceState.Started;
                    }
                }
                else
                {
                    // Non-race sessions need no light sequence and are marked started at once.
                    StartingState = RaceState.Started;
                }
            }
            #endregion

            #endregion

            // Stamped here, after the phase checks, so packets in waiting phases or without a
            // phase name do not count as received.
            lastreceiveTicks = Environment.TickCount;

            #region Reset
            // A full rebuild: clears the global data, republishes car, track, session and limits,
            // registers the player as driver 1, and then returns. Live values are sent only from
            // the next packet on.
            if (reset)
            {
                StartingState = RaceState.None;
                inLap = false;
                OutLap = true;

                //Clear Lists
                GlobalSimData.Clear();
                // Called after GlobalSimData.Clear so the fuel unit setting survives the clear.
                GlobalSimData.SetOriginalFuelUnit(Unit_Fuel.Liters);

                //Get SIM infos
                maxGear = (int)sMF_Grafic.data.max_gears;

                //Send Reset to LCD
                GlobalSimData.SetMaxRPM(sMF_Physic.data.currentMaxRpm);
                // Uses max_gears from this packet; ProcessPhysic may raise it later if a higher
                // gear appears.
                GlobalSimData.SetMaxGear(maxGear);
                refreshLCD = false;

                //Send Car, Track and Session Infos to LCD
                GlobalSimData.CarTrackSessionChange(simID.ToString(), CarName, TrackName, Session, "");
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Session, Session);
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Track, TrackName);
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Car, CarName);
                // The player is always driver id 1, starting from the current completed-lap count
                // and the track length ProcessPassiv stored.
                GlobalSimData.AddDriver(1, sMF_Grafic.data.total_lap_count, track_length_m);
                GlobalSimData.SetPlayerID(1);


                TimeLeft = 0;
                Elapsedtime = 0;
                Penalty_Pending = false;
                // Non-race sessions are time-limited with no lap limit, sized from time_left_ms.
                if (SessionID != ACEVO_Session.RACE)
                {
                    Unlimited_Time = false;
                    Unlimited_Laps = true;
                    GlobalSimData.SetRaceLength(new RaceLength(new CustomTimes(sMF_Grafic.data.session_state.time_left_ms)));
                }
                oldLaps = 0;
                inLap = false;
                OutLap = false;
                Finished = false;
                HotLap = false;
                // Setting the ids to -1 makes the next packets count as new without triggering the
                // "counter went backwards" reset.
                Old_Pack_Grafic = -1;
                Old_Pack_physic = -1;
                // Clearing the baselines makes the next packet publish the current electronics
                // values without firing change events.
                lastValues = null;
                lastERSValues = null;
                reset = false;
                return;
            }
            #endregion

            #region Map
            // Entry 0 of car_coordinates is the player; entries 1 to active_cars-1 are opponents.
            // X and Z form the map plane and height is passed as 0.
            mapDatasOpponents.Clear();
            // Heading is in radians and is turned into degrees offset by 180: π/2 becomes 90 + 180
            // = 270.
            playerMapPosition = new CarCoordinates(
                sMF_Grafic.data.car_coordinates[0].one_X,
                sMF_Grafic.data.car_coordinates[0].three_Z,
                0,
                Convert.ToSingle(sMF_Physic.data.heading * (180 / Math.PI)) + 180);
            for (int i = 1; i < sMF_Grafic.data.active_cars; i++)
            {
                CarCoordinates carCoordinates = new CarCoordinates(
                sMF_Grafic.data.car_coordinates[i].one_X,
                sMF_Grafic.data.car_coordinates[i].three_Z,
                0,
                0);
                mapDatasOpponents.Add(carCoordinates);
            }
            if (playerMapPosition != null)
                global::Race_Hub_Scripts.Services.Helpers.CoordinateSystem.CheckCarLeftAndRight(playerMapPosition, mapDatasOpponents);
            #endregion

            #region Flag DATA
            // Each of the five flags is written on every packet, true only for the one matching
            // the current flag, so a previous flag is cleared when the flag changes.
            if (sMF_Grafic.data.flag == ACEVO_FLAG_TYPE.BLACK_FLAG)
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlackFlag, true);
            else
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlackFlag, false);

            if (sMF_Grafic.data.flag == ACEVO_FLAG_TYPE.BLUE_FLAG)
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlueFlag, true);
            else
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlueFlag, false);

            if (sMF_Grafic.data.flag == ACEVO_FLAG_TYPE.CHECKERED_FLAG)
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.ChequeredFlag, true);
            else
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.ChequeredFlag, false);

            if (sMF_Grafic.data.flag == ACEVO_FLAG_TYPE.WHITE_FLAG)
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.WhiteFlag, true);
            else
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.WhiteFlag, false);

            if (sMF_Grafic.data.flag == ACEVO_FLAG_TYPE.YELLOW_FLAG)
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.YellowFlag, true);
            else
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.YellowFlag, false);
            #endregion

            #region Lap and Sector Data
            // total_lap_count counts completed laps, so with 3 done the current lap is 4. If fewer
            // than 4 laps are stored for driver 1, the lap just finished is added with
            // last_laptime_ms.
            int mLapCount = sMF_Grafic.data.total_lap_count + 1;
            int playerID = 1;
            if (GlobalSimData.GetDriversLapCount(playerID) < mLapCount)
            {
                waitTimeEnd = -1;
                // In a lap-limited race, completing more laps than total_lap sets Finished, for
                // example lap 11 of a 10-lap race.
                if (sMF_Grafic.data.session_state.total_lap > 0 && sMF_Grafic.data.total_lap_count > sMF_Grafic.data.session_state.total_lap)
                    Finished = true;
                GlobalSimData.AddLap(playerID, new CustomTimes(sMF_Grafic.data.last_laptime_ms, Convert.ToBoolean(sMF_Grafic.data.timing_state.is_invalid)), sMF_Grafic.data.total_lap_count);
            }

            // A stored lap distance above 90% together with a normalised position below 10% means
            // the line was just crossed. The rest of this packet is then held for 2 seconds.
            if (waitTimeEnd < 0 && GlobalSimData.GetDriversLapDistanceInPercent(playerID) > 0.9 && sMF_Grafic.data.normalised_track_pos < 0.1)
            {
                // Counts in seconds within a minute: a reading of 30 gives 32, and values above 59
                // wrap by subtracting 60.
                waitTimeEnd = sMF_Grafic.data.total_of_day_seconds + 2;
                if (waitTimeEnd > 59)
                    waitTimeEnd -= 60;
            }

            // While the hold is active the method returns early, so refreshLCD and Old_Pack_Grafic
            // are not updated. When the reading passes the mark, sector 1 starts and the fuel
            // tracking is reset.
            if (waitTimeEnd >= 0)
            {
                if (waitTimeEnd < sMF_Grafic.data.total_of_day_seconds)
                {
                    GlobalSimData.UpdateSector(playerID, 1);
                    GlobalSimData.ResetFuel();
                    waitTimeEnd = -1;
                }
                else
                    return;
            }

            PitState pitstate;
            // Being in the box wins over being in the pit lane.
            if (sMF_Grafic.data.is_in_pit_box > 0)
                pitstate = PitState.Box;
            else if (sMF_Grafic.data.is_in_pit_lane > 0)
                pitstate = PitState.FastLane;
            else
                pitstate = PitState.None;

            //Lap(s) Elapsed Time
            GlobalSimData.UpdateCurrentLapTime(playerID, new CustomTimes(sMF_Grafic.data.current_lap_time_ms, Convert.ToBoolean(sMF_Grafic.data.timing_state.is_invalid), 1), 1,
                sMF_Grafic.data.normalised_track_pos, pitstate);

            #endregion

            #region Fuel Data

            // Fuel level comes from the physics view and tank capacity from the graphics view,
            // along with the lap count and track position.
            GlobalSimData.UpdateFuel(sMF_Physic.data.fuel, sMF_Grafic.data.max_fuel, sMF_Grafic.data.total_lap_count, sMF_Grafic.data.normalised_track_pos);

            #endregion

            #region Live Data Update

            //Position
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Pos, new CustomInt(sMF_Grafic.data.current_pos + 1, false));

            //Current Lap(s) Elapsed Time
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Elapsedtime, new CustomTimes(Elapsedtime));

            //Session Time Left
            if (!Unlimited_Time)
                GlobalSimData.UpdateTimeLeft(new CustomTimes(sMF_Grafic.data.session_state.time_left_ms, false, 1));

            //Tyre Compound
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Compound, sMF_Grafic.data.tyreStates[3].tyre_compound_rear);

            //Pit Limiter
            GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.PitLimiter, Convert.ToBoolean(sMF_Grafic.data.electronics.is_pitlimiter_on));

            // Battery and ERS values are published only for cars that report KERS. A charge of
            // 0.42 is sent as 42 for the text and 0.42 for the bar.
            if (sMF_Grafic.data.has_kers > 0)
            {
                //BatteryLvl
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Bat_Lvl, new CustomDouble(sMF_Grafic.data.kers_charge_percent * 100));
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Bat_Lvl_Bar, new CustomDouble(sMF_Grafic.data.kers_charge_percent));

                //ERS_DeployMode

                if (lastERSValues != null)
                {

                    // A mode is shown or announced only when its max limit is above 0, so cars
                    // without that adjustment never publish it.
                    if (sMF_Grafic.data.electronics_max_limit.ers_deployment_map > 0 && lastERSValues.E_DeployMode != sMF_Grafic.data.electronics.ers_deployment_map)
                    {
                        lastERSValues.E_DeployMode = sMF_Grafic.data.electronics.ers_deployment_map;
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_DeployMode, new CustomInt(lastERSValues.E_DeployMode));
                        GlobalSimData.ERSDeployModeChange();
                    }
                    if (sMF_Grafic.data.electronics_max_limit.ers_recharge_map > 0)
                    {
                        if (lastERSValues.E_HarvestMode != sMF_Grafic.data.electronics.ers_recharge_map)
                        {

                            lastERSValues.E_HarvestMode = sMF_Grafic.data.electronics.ers_recharge_map;
                            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_DeployMode, new CustomDouble(lastERSValues.E_DeployMode, false, 0));
                            GlobalSimData.ERSHarvestModeChange();
                        }


                        //ERS_HarvestMode
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_HarvestMode, new CustomInt(lastERSValues.E_HarvestMode));
                    }


                }
                else
                {
                    // First packet after a reset: store the current modes as the baseline and
                    // publish them without change events.
                    lastERSValues = new LastERSValues();
                    lastERSValues.E_DeployMode = sMF_Grafic.data.electronics.ers_deployment_map;
                    lastERSValues.E_HarvestMode = sMF_Grafic.data.electronics.ers_recharge_map;
                    if (sMF_Grafic.data.electronics_max_limit.ers_deployment_map > 0)
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_DeployMode, new CustomInt(lastERSValues.E_DeployMode));
                    if (sMF_Grafic.data.electronics_max_limit.ers_recharge_map > 0)
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_HarvestMode, new CustomInt(lastERSValues.E_HarvestMode));
                }

            }

            // Each setting fires its change event only when its max limit is positive and the
            // value differs from the stored one; the stored value is then updated.
            if (lastValues != null)
            {
                //TC, ABS. esc & Balance
                if (sMF_Grafic.data.electronics_max_limit.engine_map_level > 0 && lastValues.engine_map != sMF_Grafic.data.electronics.engine_map_level)
                {
                    lastValues.engine_map = sMF_Grafic.data.electronics.engine_map_level;

                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.EngineMode, new CustomInt(lastValues.engine_map));
                    GlobalSimData.EngineModeChange();
                }
                if (sMF_Grafic.data.electronics_max_limit.abs_level > 0 && lastValues.ABS != sMF_Grafic.data.electronics.abs_level)
                {
                    lastValues.ABS = sMF_Grafic.data.electronics.abs_level;
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.ABS, new CustomInt(lastValues.ABS));
                    GlobalSimData.ABSChange();
                }
                if (sMF_Grafic.data.electronics_max_limit.brake_bias > 0 && lastValues.BBias != sMF_Grafic.data.electronics.brake_bias)
                {
                    // Brake bias is shown ×100 (0.56 becomes 56). The change event is skipped when
                    // the old or the new value is 0.
                    float oldBBias = lastValues.BBias;
                    lastValues.BBias = sMF_Grafic.data.electronics.brake_bias;

                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.BBias, new CustomDouble(lastValues.BBias * 100));
                    if (oldBBias != 0 && lastValues.BBias != 0)
                        GlobalSimData.BrakeBiasChange();
                }
                // TC level and TC cut both raise the same TCChange event.
                if (sMF_Grafic.data.electronics_max_limit.tc_level > 0 && lastValues.TC != sMF_Grafic.data.electronics.tc_level)
                {
                    lastValues.TC = sMF_Grafic.data.electronics.tc_level;
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.TC, new CustomInt(lastValues.TC));
                    GlobalSimData.TCChange();
                }
                if (sMF_Grafic.data.electronics_max_limit.tc_cut_level > 0 && lastValues.TC_Cut != sMF_Grafic.data.electronics.tc_cut_level)
                {
                    lastValues.TC_Cut = sMF_Grafic.data.electronics.tc_cut_level;
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.TC_Cut, new CustomInt(lastValues.TC_Cut));
                    GlobalSimData.TCChange();
                }
                if (sMF_Grafic.data.electronics_max_limit.esc_level > 0 && lastValues.StbltyAss != sMF_Grafic.data.electronics.esc_level)
                {
                    lastValues.StbltyAss = sMF_Grafic.data.electronics.esc_level;
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.StbltyAss, new CustomInt(lastValues.StbltyAss));
                    GlobalSimData.StabilityAssistChange();
                }
            }
            else
            {
                // The baseline is captured on the first packet after a reset, and settings with a
                // positive max limit are published without events.
                lastValues = new LastValues();
                lastValues.ABS = sMF_Grafic.data.electronics.abs_level;
                lastValues.BBias = sMF_Grafic.data.electronics.brake_bias;
                lastValues.StbltyAss = sMF_Grafic.data.electronics.esc_level;
                lastValues.TC = sMF_Grafic.data.electronics.tc_level;
                lastValues.TC_Cut = sMF_Grafic.data.electronics.tc_cut_level;
                lastValues.engine_map = sMF_Grafic.data.electronics.engine_map_level;

                if (sMF_Grafic.data.electronics_max_limit.engine_map_level > 0)
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.EngineMode, new CustomInt(lastValues.engine_map));
                if (sMF_Grafic.data.electronics_max_limit.abs_level > 0)
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.ABS, new CustomInt(lastValues.ABS));
                if (sMF_Grafic.data.electronics_max_limit.tc_level > 0)
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.TC, new CustomInt(lastValues.TC));
                if (sMF_Grafic.data.electronics_max_limit.tc_cut_level > 0)
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.TC_Cut, new CustomInt(lastValues.TC_Cut));
                if (sMF_Grafic.data.electronics_max_limit.brake_bias > 0)
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.BBias, new CustomDouble(lastValues.BBias * 100));
                if (sMF_Grafic.data.electronics_max_limit.esc_level > 0)
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.StbltyAss, new CustomInt(lastValues.StbltyAss));
            }

            //Active mode ABS, TC & ESC Leds
            GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.ABS_Active, Convert.ToBoolean(sMF_Grafic.data.abs_active));
            GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.TC_Active, Convert.ToBoolean(sMF_Grafic.data.tc_active));
            GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.ESP_Active, Convert.ToBoolean(sMF_Grafic.data.esc_active));

            //Drs Leds
            GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.DRS_Allowed, Convert.ToBoolean(sMF_Grafic.data.is_drs_available));
            // Unlike the other LEDs, is_drs_open is passed as it is, without Convert.ToBoolean.
            GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.DRS_Active, sMF_Grafic.data.electronics.is_drs_open);

            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.DRS, sMF_Grafic.data.electronics.is_drs_open);
            // While DRS is open, DrsAllowed reads false; otherwise it follows availability.
            if (sMF_Grafic.data.electronics.is_drs_open)
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.DrsAllowed, false);
            else
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.DrsAllowed, Convert.ToBoolean(sMF_Grafic.data.is_drs_available));

            //Tyre Temperature 
            //Average
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.FLTyretemp, new CustomDouble(sMF_Grafic.data.tyreStates[0].tyre_temperature_AVG_c));
            // tyreStates indices are 0 FL, 1 FR, 2 RL, 3 RR.
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.FRTyretemp, new CustomDouble(sMF_Grafic.data.tyreStates[1].tyre_temperature_AVG_c));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.RLTyretemp, new CustomDouble(sMF_Grafic.data.tyreStates[2].tyre_temperature_AVG_c));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.RRTyretemp, new CustomDouble(sMF_Grafic.data.tyreStates[3].tyre_temperature_AVG_c));
            //Single Core Left
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.FL_TyreTemp_Outside, new CustomDouble(sMF_Grafic.data.tyreStates[0].tyre_temperature_left_c));
            // The left reading is the outside for left-side wheels and the inside for right-side
            // wheels; the right reading below is mapped the opposite way.
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.FR_TyreTemp_Inside, new CustomDouble(sMF_Grafic.data.tyreStates[1].tyre_temperature_left_c));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.RL_TyreTemp_Outside, new CustomDouble(sMF_Grafic.data.tyreStates[2].tyre_temperature_left_c));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.RR_TyreTemp_Inside, new CustomDouble(sMF_Grafic.data.tyreStates[3].tyre_temperature_left_c));

            //Single Core Right
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.FL_TyreTemp_Inside, new CustomDouble(sMF_Grafic.data.tyreStates[0].tyre_temperature_right_c));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.FR_TyreTemp_Outside, new CustomDouble(sMF_Grafic.data.tyreStates[1].tyre_temperature_right_c));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.RL_TyreTemp_Inside, new CustomDouble(sMF_Grafic.data.tyreStates[2].tyre_temperature_right_c));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.RR_TyreTemp_Outside, new CustomDouble(sMF_Grafic.data.tyreStates[3].tyre_temperature_right_c));
            #endregion


            // Reached only when the whole packet was processed. Storing the id here means any
            // early return above leads to the packet being processed again.
            Old_Pack_Grafic = sMF_Grafic.data.packetId;
            isPaused = false;
            refreshLCD = true;
            // Stored for the lap-decrease reset check at the top of the next call.
            oldLaps = sMF_Grafic.data.total_lap_count;
            oldDistance = sMF_Grafic.data.normalised_track_pos;
        }

        /// <summary>
        /// Publishes speed, RPM, gear, inputs, temperatures, wear and pressures for each new
        /// physics packet. It does not check the session phase, so it runs even while ProcessGrafic
        /// is returning early.
        /// </summary>
        private void ProcessPhysic()
        {
            if (Old_Pack_physic == sMF_Physic.data.packetId)
                return; //no new Data

            // This only raises `reset`; ProcessGrafic acts on it later in the same pass.
            if (Old_Pack_physic > sMF_Physic.data.packetId)
                reset = true;

            #region RPM, Speed, Gear
            GlobalSimData.UpdateSpeedKPH(sMF_Physic.data.speedKmh);

            // Max RPM can change while driving, so it is republished only when it differs from the
            // stored value.
            if (GlobalSimData.GetMaxRPM() != sMF_Physic.data.currentMaxRpm)
            {
                GlobalSimData.SetMaxRPM(sMF_Physic.data.currentMaxRpm);
            }

            GlobalSimData.UpdateRPM(sMF_Physic.data.rpms);
            // The raw gear is shifted down by one: raw 1 is published as 0.
            int gear = sMF_Physic.data.gear - 1;
            if (gear > maxGear) //exception for karts 125
            {
                maxGear = gear;
                GlobalSimData.SetMaxGear(maxGear);
            }
            GlobalSimData.UpdateGear(gear);

            #endregion

            #region Inputs Data

            // Throttle and brake go to the bars unchanged.
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Throttle_Bar, sMF_Physic.data.gas);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Brake_Bar, sMF_Physic.data.brake);
            // The clutch is inverted: a raw 0.2 is shown as 0.8.
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Clutch_Bar, 1 - sMF_Physic.data.Clutch);

            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Steering_D_Bar, sMF_Physic.data.steerAngle);
            #endregion

            //Pit Limiter
            GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.PitLimiter, Convert.ToBoolean(sMF_Physic.data.pitLimiterOn));

            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.AirTemp, new CustomDouble(sMF_Physic.data.airTemp));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.TrackTemp, new CustomDouble(sMF_Physic.data.roadTemp));

            //Brake Temp
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.FLBrakeTemp, new CustomDouble(sMF_Physic.data.brakeTemp[0]));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.FRBrakeTemp, new CustomDouble(sMF_Physic.data.brakeTemp[1]));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.RLBrakeTemp, new CustomDouble(sMF_Physic.data.brakeTemp[2]));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.RRBrakeTemp, new CustomDouble(sMF_Physic.data.brakeTemp[3]));

            //Tyre Wear
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_FL, new CustomDouble(sMF_Physic.data.tyreWear_x4[0], false, 1));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_FR, new CustomDouble(sMF_Physic.data.tyreWear_x4[1], false, 1));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_RL, new CustomDouble(sMF_Physic.data.tyreWear_x4[2], false, 1));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_RR, new CustomDouble(sMF_Physic.data.tyreWear_x4[3], false, 1));

            // Wear is a percentage, and the bar gets a fraction: 75 becomes 0.75.
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_FL_Bar, sMF_Physic.data.tyreWear_x4[0] / 100d);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_FR_Bar, sMF_Physic.data.tyreWear_x4[1] / 100d);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_RL_Bar, sMF_Physic.data.tyreWear_x4[2] / 100d);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_RR_Bar, sMF_Physic.data.tyreWear_x4[3] / 100d);

            //Tyre Pressure
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.FLTyrePress, new CustomDouble(sMF_Physic.data.wheelsPressure_x4[0]));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.FRTyrePress, new CustomDouble(sMF_Physic.data.wheelsPressure_x4[1]));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.RLTyrePress, new CustomDouble(sMF_Physic.data.wheelsPressure_x4[2]));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.RRTyrePress, new CustomDouble(sMF_Physic.data.wheelsPressure_x4[3]));

            // Speed is converted to m/s for the lock-up check: 180 km/h becomes 50.
            GlobalSimData.WheelLockups(sMF_Physic.data.speedKmh / 3.6, sMF_Physic.data.wheelAngularSpeed_x4[0], sMF_Physic.data.wheelAngularSpeed_x4[1], sMF_Physic.data.wheelAngularSpeed_x4[2], sMF_Physic.data.wheelAngularSpeed_x4[3]);


            // Stored last, so an exception above leaves the old id and the packet is processed
            // again.
            Old_Pack_physic = sMF_Physic.data.packetId;
        }

        /// <summary>
        /// Compares the static track data with the stored values on every pass, with no packet-id
        /// check, and requests a reset when they change.
        /// </summary>
        private void ProcessPassiv()
        {
            string tmpTrackName = sMF_Static.data.track;
            try
            {
                string configName = sMF_Static.data.track_configuration;
            
                // A non-empty configuration is added with an underscore: track "A" with
                // configuration "B" becomes "A_B".
                if (configName != "")
                    tmpTrackName += "_" + configName;
            }
            catch (Exception e)
            {
                GlobalSimData.AddException(e);
            }

            // The first call after construction always differs from the empty TrackName, so the
            // first live pass resets.
            if (TrackName != tmpTrackName)
            {
                TrackName = tmpTrackName;
                reset = true;
            }

            // A new track length also changes the length given to AddDriver, so it requires a
            // reset.
            if (track_length_m != sMF_Static.data.track_length_m)
            {
                track_length_m = sMF_Static.data.track_length_m;
                reset = true;
            }
        }

        /// <summary>
        /// Sets placeholder values before any live data arrives: 4 gears, 4000 RPM, session
        /// "Unknown" and blank car and track. It clears the pending reset flag.
        /// </summary>
        private void Reset()
        {
            // When isReset is set, this only drops the pending reset and leaves all state as it
            // is.
            if(isReset)
            {
                reset = false;
                return;
            }
            // Called again after GlobalSimData.Clear below so the fuel unit setting survives the
            // clear.
            GlobalSimData.SetOriginalFuelUnit(Unit_Fuel.Liters);


            inLap = false;
            OutLap = true;

            //Clear Lists
            GlobalSimData.Clear();
            GlobalSimData.SetOriginalFuelUnit(Unit_Fuel.Liters);

            //Get SIM infos
            Session = "Unknown";

            //Send Reset to LCD
            maxGear = 4;
            GlobalSimData.SetMaxGear(maxGear);
            GlobalSimData.SetMaxRPM(4000);
            refreshLCD = false;

            //Send Car, Track and Session Infos to LCD
            GlobalSimData.CarTrackSessionChange(simID.ToString(), "", "", Session, "");
            TimeLeft = 0;
            Elapsedtime = 0;
            Penalty_Pending = false;
            oldLaps = 0;
            inLap = false;
            OutLap = false;
            Finished = false;
            HotLap = false;
            // As in ProcessGrafic's reset block, -1 makes the next packets count as new.
            Old_Pack_Grafic = -1;
            Old_Pack_physic = -1;
            lastValues = null;
            lastERSValues = null;
            reset = false;
        }
        #endregion

        #region SubClasses

        /// <summary>
        /// Holds the last published electronics settings, so change events fire only on real
        /// changes and not on every packet.
        /// </summary>
        class LastValues
        {
            public float ABS;
            public float BBias;
            public float StbltyAss;
            public float TC;
            public float TC_Cut;
            public int engine_map;
        }
        /// <summary>
        /// Holds the last published ERS deploy and harvest modes, for the same change detection.
        /// </summary>
        class LastERSValues
        {
            public int E_DeployMode;
            public float E_HarvestMode;
        }

        /// <summary>
        /// Only RACE and PRACT_QUALY_WARMUP_TIMEATTACK are assigned here; the comment on the last
        /// value describes its role.
        /// </summary>
        public enum ACEVO_Session
        {
            UNKNOWN = 0,
            PRACTICE = 1,
            QUALIFY = 2,
            WARMUP = 3,
            RACE = 4,

            //All Sessions on single state
            PRACT_QUALY_WARMUP_TIMEATTACK = 5
        }

        /// <summary>
        /// Start progress; a value below Started keeps ProcessGrafic checking for the race start.
        /// </summary>
        enum RaceState
        {
            None = 0,
            WaitingForCoutndown = 1,
            countDown = 2,
            Started = 3
        }
        #endregion
    }
}
