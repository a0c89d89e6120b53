/*
 * Polls the game's shared memory map while its process runs, copying only three regions into a
 * zero-filled buffer of the map's full size, each at its own offset: the scoring block, the four
 * header bytes of the telemetry block, and the player's telemetry entry. Because each region keeps
 * its own offset, the fixed offsets below index the buffer directly. Read finds the player's
 * scoring entry and calls Reset when the car, track, session code or lap count shows a new
 * session. It then passes session data and then the player's car to GlobalSimData. The fields map,
 * telem and vehicle are set by Read before any helper runs, and completedLaps, sector and started
 * carry progress from one read to the next. When the process check fails, the loop ends, the
 * connection shows Off and the data is cleared.
 */
using Assets.Race_Hub_Scripts.Services.SimData.SharedMemoryFile;
using Race_Hub_Scripts.Services.Helpers;
using Race_Hub_Scripts.Services.SimData;
using System;
using System.Collections.Generic;
using System.Threading;

namespace Assets.Race_Hub_Scripts.Services.SimData.GameClasses
{
    // Le Mans Ultimate, the game's own shared memory "LMU_Data" (its published shared memory interface: the generic block,
    // the paths, the scoring block of ScoringInfoV01 and VehicleScoringInfoV01, the telemetry block of TelemInfoV01),
    // read field by field at the interface's offsets as rF2_LMU reads the rFactor 2 structs
    public class LMU_SMF
    {
        public const string SharedMemoryName = "LMU_Data";
        // offsets in the map (SharedMemoryObjectOut) and sizes of its structs
        public const int MapSize = 324824;
        public const int ScoringOffset = 1632;                 // ScoringInfoV01, 548 bytes
        /// <summary>
        /// The vehicle array starts 560 bytes after ScoringOffset, so the constructor's first read
        /// is 560 + 104 × 584 = 61296 bytes long and ends at 62928.
        /// </summary>
        public const int VehicleScoringOffset = 1632 + 560;    // VehicleScoringInfoV01[104], 584 bytes each
        public const int VehicleScoringSize = 584;
        public const int TelemetryOffset = 128464;             // activeVehicles, playerVehicleIdx, playerHasVehicle, then TelemInfoV01[104]
        /// <summary>
        /// Skips the four header bytes; Read and the constructor use header byte +1 as the player's
        /// slot index and byte +2 as the flag that a player car exists.
        /// </summary>
        public const int TelemInfoOffset = TelemetryOffset + 4;
        public const int TelemInfoSize = 1888;
        /// <summary>
        /// Wheel(index) adds these to telem: index 2 starts at telem + 848 + 520.
        /// </summary>
        public const int WheelOffset = 848;                    // TelemWheelV01[4] (FL, FR, RL, RR) in TelemInfoV01, 260 bytes each
        public const int WheelSize = 260;
        const int maxVehicles = 104;
        /// <summary>
        /// Subtracted from each wheel temperature, so 353.15 K is reported as 80 °C.
        /// </summary>
        const double Kelvin = 273.15;

        Sim_ID simID = Sim_ID.LMU;
        /// <summary>
        /// The only driver registered in GlobalSimData; every lap, split and lap time is filed
        /// under it.
        /// </summary>
        const int playerID = 1;
        /// <summary>
        /// The buffer handed to Read; Int, Double and Text read from it, so it must be set before
        /// any of them runs.
        /// </summary>
        byte[] map;
        /// <summary>
        /// Byte offsets into map: scoring is always ScoringOffset, vehicle is the player's scoring
        /// entry (-1 when none is found), and telem is the player's telemetry entry.
        /// </summary>
        int scoring, vehicle, telem;
        /// <summary>
        /// Set only at the end of ProcessPlayer and cleared at the end of every Read, so
        /// OnSimDataUpdated fires only for reads that processed the whole car.
        /// </summary>
        bool refreshLCD;
        string CarName = "";
        string TrackName = "";
        string Session = "";
        /// <summary>
        /// The session code and lap count last seen; both start at -1 and take the game's values on
        /// each Reset.
        /// </summary>
        int session = -1;
        int completedLaps = -1;
        /// <summary>
        /// The last sector reached in the current lap (1-3); ProcessPlayer reports a split each
        /// time the game's sector rises above it.
        /// </summary>
        int sector = 1;
        /// <summary>
        /// Latches on the first green-flag read of a session, so RaceStart fires at most once per
        /// session.
        /// </summary>
        bool started;

        public LMU_SMF(List<string> ProcessNames)
        {
            GlobalData.SetConnectionState(ConnectionState.Initializing);
            // The buffer is reused on every pass and only the regions read are overwritten, so
            // bytes outside them stay zero.
            byte[] copy = new byte[MapSize];
            using (GenericSMF smf = new GenericSMF(SharedMemoryName))
            {
                while (SimConnect.SimRunning(ProcessNames, simID)) // always checks processNames so that it can be interrupted
                {
                    // The 10 ms pause caps polling at about 100 passes a second.
                    Thread.Sleep(10);
                    try
                    {
                        // the scoring block up to the last vehicle, and the telemetry block up to the player's car
                        byte[] part = smf.ReadFile_2_Buffer(VehicleScoringOffset - ScoringOffset + maxVehicles * VehicleScoringSize, ScoringOffset);
                        // When the scoring read returns null, the connection shows Initializing
                        // and the loop waits a further 500 ms before retrying.
                        if (part == null)
                        {
                            GlobalData.SetConnectionState(ConnectionState.Initializing);
                            Thread.Sleep(500);
                            continue;
                        }
                        part.CopyTo(copy, ScoringOffset);
                        // The header bytes give the player's slot, which is needed before the
                        // telemetry entry can be located.
                        part = smf.ReadFile_2_Buffer(4, TelemetryOffset);
                        if (part == null)
                        {
                            // The later reads just retry on the next pass without the long wait;
                            // the scoring already copied stays in the buffer.
                            continue;
                        }
                        part.CopyTo(copy, TelemetryOffset);
                        // The slot is one byte capped at 103, so the entry read below stays inside
                        // the map; for example, slot 5 reads 1888 bytes from 128468 + 9440 =
                        // 137908.
                        int player = Math.Min((int)copy[TelemetryOffset + 1], maxVehicles - 1);
                        part = smf.ReadFile_2_Buffer(TelemInfoSize, TelemInfoOffset + player * TelemInfoSize);
                        if (part == null)
                        {
                            continue;
                        }
                        part.CopyTo(copy, TelemInfoOffset + player * TelemInfoSize);
                        Read(copy);
                    }
                    catch (Exception ex)
                    {
                        // Any exception is recorded and the loop goes on with the next pass.
                        GlobalSimData.AddException(ex);
                    }
                }
            }
            // Reached once the process check fails.
            GlobalData.SetConnectionState(ConnectionState.Off);
            GlobalSimData.Clear(1);
        }

        /// <summary>
        /// These helpers read at an absolute offset in map; callers add a base such as scoring,
        /// vehicle or telem to the field's offset.
        /// </summary>
        int Int(int offset) => BitConverter.ToInt32(map, offset);
        double Double(int offset) => BitConverter.ToDouble(map, offset);
        string Text(int offset, int length) => Misc.UTF8_Array_2_String(map, offset, length);

        /// <summary>
        /// Reads one copy of the map (SharedMemoryObjectOut): the session from the scoring block, the player's car from its
        /// scoring entry and its telemetry
        /// </summary>
        public void Read(byte[] bytes)
        {
            // Keeps the buffer for the helpers; scoring is set back to the fixed block start each
            // time.
            map = bytes;
            scoring = ScoringOffset;
            // the player's car: its telemetry, and its scoring entry (mIsPlayer)
            if (map[TelemetryOffset + 2] == 0)
            {
                // With no player car, nothing is updated and refreshLCD stays false.
                return;
            }
            // Recomputed from the header on each read, because the player's slot can change; it
            // uses the same cap as the constructor.
            telem = TelemInfoOffset + Math.Min((int)map[TelemetryOffset + 1], maxVehicles - 1) * TelemInfoSize;
            // The vehicle count is clamped to 0-104 so the scan stays inside the array; with 0, no
            // entry is checked and Read returns below.
            int vehicles = Math.Clamp(Int(scoring + 104), 0, maxVehicles);
            vehicle = -1;
            for (int i = 0; i < vehicles; i++)
            {
                // The first entry whose byte +196 is non-zero is taken as the player's; later
                // entries are not checked.
                if (map[VehicleScoringOffset + i * VehicleScoringSize + 196] != 0)
                {
                    vehicle = VehicleScoringOffset + i * VehicleScoringSize;
                    break;
                }
            }
            if (vehicle < 0)
            {
                return;
            }

            string car = Text(telem + 32, 64);
            string track = Text(scoring, 64);
            // A new session is assumed when the car name, track name or session code differs, or
            // when the lap count falls below the stored one (for example 7 stored and 0 read after
            // a restart).
            if (car != CarName || track != TrackName || Int(scoring + 64) != session || BitConverter.ToInt16(map, vehicle + 100) < completedLaps)
            {
                CarName = car;
                TrackName = track;
                session = Int(scoring + 64);
                // Runs before ProcessSession and ProcessPlayer, so they compare against the new
                // session's completedLaps, sector and started.
                Reset();
            }
            ProcessSession();
            ProcessPlayer();

            // Only a read that reached the end of ProcessPlayer notifies listeners and marks the
            // connection Connected.
            if (refreshLCD)
            {
                GlobalSimData.OnSimDataUpdated();
                GlobalData.SetConnectionState(ConnectionState.Connected);
            }
            refreshLCD = false;
        }

        private void Reset()
        {
            // mSession: 0 test day, 1-4 practice, 5-8 qualifying, 9 warmup, 10-13 race
            Session = session >= 10 ? "Race" : session == 9 ? "Warmup" : session >= 5 ? "Qualy" : "Practice";
            double trackLength = Double(scoring + 88);
            GlobalSimData.Clear(3);
            GlobalSimData.SetOriginalFuelUnit(Unit_Fuel.Liters);
            GlobalSimData.SetMaxRPM(Double(telem + 532));
            GlobalSimData.SetMaxGear(map[telem + 605]);
            string carClass = Text(vehicle + 200, 32);
            GlobalSimData.CarTrackSessionChange(simID.ToString(), CarName, TrackName, Session, "");
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Session, Session);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Track, TrackName);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Car, CarName);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.CarClass, carClass);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Name, Text(vehicle + 4, 32));
            // Storing the game's current count keeps ProcessPlayer from reporting laps that were
            // finished before this reset.
            completedLaps = BitConverter.ToInt16(map, vehicle + 100);
            GlobalSimData.AddDriver(playerID, completedLaps, trackLength);
            GlobalSimData.SetPlayerID(playerID);
            int maxLaps = Int(scoring + 84);
            double endET = Double(scoring + 76);
            // A limit from 1 to 9999 makes a lap race; 0, negatives or 10000 and more give a timed
            // race of endET seconds, with negatives clamped to 0.
            if (maxLaps > 0 && maxLaps < 10000)
            {
                GlobalSimData.SetRaceLength(new RaceLength(maxLaps));
            }
            else
            {
                GlobalSimData.SetRaceLength(new RaceLength(new CustomTimes(Math.Max(0, endET))));
            }
            // Lets the new session report sectors from 1 and fire RaceStart again.
            sector = 1;
            started = false;
        }

        private void ProcessSession()
        {
            // mGamePhase 5: green flag; 6: full course yellow; 8: session over
            byte gamePhase = map[scoring + 108];
            // The latch is set in every session on the first read in phase 5, but RaceStart is
            // called only when Session is Race.
            if (!started && gamePhase == 5)
            {
                if (Session == "Race")
                {
                    GlobalSimData.RaceStart();
                }
                started = true;
            }
            double endET = Double(scoring + 76);
            // Time left is endET minus the current time at scoring + 68, never below 0: 3600 and
            // 3540.25 give 59.75 s. With endET at 0 or less, no time is sent.
            if (endET > 0)
            {
                GlobalSimData.UpdateTimeLeft(new CustomTimes(Math.Max(0, endET - Double(scoring + 68)), false, 1));
            }
            // the player's mFlag (6 = blue) and mUnderYellow; the full course yellow of the game phase
            bool underYellow = map[vehicle + 505] != 0;
            GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlueFlag, map[vehicle + 504] == 6);
            GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.YellowFlag, underYellow);
            GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.SafetyCar, gamePhase == 6);
            // Green needs phase 5 and the player not under yellow, so a yellow for the player
            // clears the green flag.
            GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.GreenFlag, gamePhase == 5 && !underYellow);
            // Set on a race's last lap: 9 laps done with a limit of 10 gives 9 + 1 == 10.
            GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.WhiteFlag, Session == "Race" && BitConverter.ToInt16(map, vehicle + 100) + 1 == Int(scoring + 84));
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.AirTemp, Double(scoring + 228));
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.TrackTemp, Double(scoring + 236));
        }

        private void ProcessPlayer()
        {
            // scoring: laps, sector (0 = sector 3), lap distance, times (seconds, negative = none)
            int laps = BitConverter.ToInt16(map, vehicle + 100);
            int scoringSector = (sbyte)map[vehicle + 102];
            // The game's 0 becomes 3; 1 and 2 stay as they are.
            int currentSector = scoringSector == 0 ? 3 : scoringSector;
            double trackLength = Double(scoring + 88);
            // 2500 m into a 5000 m lap gives 0.5, clamped to 0-1; a track length of 0 or less
            // gives 0 instead of dividing by it.
            double fraction = trackLength > 0 ? Math.Clamp(Double(vehicle + 104) / trackLength, 0, 1) : 0;
            // A higher count than stored means the line was crossed; this check runs before the
            // sector check, so sector is back at 1 for the new lap.
            if (laps > completedLaps)
            {
                completedLaps = laps;
                double lastLap = Double(vehicle + 168);
                if (lastLap > 0)
                {
                    // The last sector is the lap time minus the value at +160: 95.0 − 63.4 = 31.6
                    // s. A lap whose time is 0 or negative is counted but not reported.
                    GlobalSimData.AddLap(playerID, new CustomTimes(lastLap), new CustomTimes(lastLap - Double(vehicle + 160)), completedLaps);
                }
                sector = 1;
            }
            // Each split is sent once as the sector number rises. Entering 2 sends the value at
            // +176; entering 3 sends +184 minus +176 (66.0 − 31.0 = 35.0 s). The index is the
            // sector just finished, and a jump from 1 straight to 3 sends only the second split.
            if (currentSector > sector)
            {
                double split = currentSector == 2 ? Double(vehicle + 176) : Double(vehicle + 184) - Double(vehicle + 176);
                GlobalSimData.AddCurrentSector(playerID, new CustomTimes(split), currentSector - 1);
                sector = currentSector;
            }
            // mInPits, mPitState 3 = stopped
            PitState pitState = map[vehicle + 457] == 3 ? PitState.Box : map[vehicle + 198] != 0 ? PitState.FastLane : PitState.None;
            GlobalSimData.UpdateCurrentLapTime(playerID, new CustomTimes(Math.Max(0, Double(vehicle + 464)), false, 1), currentSector, fraction, pitState);
            GlobalSimData.UpdateFuel(Double(telem + 524), Double(telem + 608), completedLaps, fraction);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Pos, new CustomInt(map[vehicle + 199], false));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Elapsedtime, new CustomTimes(Double(scoring + 68), false, 1));

            // the car: velocity in the car's local space (m/s)
            double vx = Double(telem + 184), vy = Double(telem + 192), vz = Double(telem + 200);
            // The length of the velocity vector: (3, 0, 40) m/s gives about 40.11 m/s.
            double speed = Math.Sqrt(vx * vx + vy * vy + vz * vz);
            GlobalSimData.UpdateSpeedMeterPerSecond(speed);
            GlobalSimData.UpdateRPM(Double(telem + 356), true);
            GlobalSimData.UpdateGear(Int(telem + 352));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Throttle_Bar, Double(telem + 388));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Brake_Bar, Double(telem + 396));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Clutch_Bar, Double(telem + 412));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Steering_D_Bar, Double(telem + 404));
            GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.PitLimiter, map[telem + 604] != 0);
            GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.DRS_Active, map[telem + 617] != 0);
            GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.DRS_Allowed, map[telem + 618] == 2);
            // Shown as (1 − value) × 100 with one decimal: 0.44 gives 56.0.
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.BBias, new CustomDouble((1.0 - Double(telem + 664)) * 100.0, false, 1));
            double battery = Double(telem + 704);
            // Sent only when above 0, as a percent and as the 0-1 bar value: 0.8 gives 80 and 0.8.
            if (battery > 0)
            {
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Bat_Lvl, new CustomDouble(battery * 100));
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Bat_Lvl_Bar, battery);
            }
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.WaterTemp, Double(telem + 364));
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.OilTemp, Double(telem + 372));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Compound, Text(telem + 620, 18));

            // the wheels (FL, FR, RL, RR): temperatures in Kelvin across the tread (left, centre, right), pressure in kPa,
            // wear as the fraction left
            Wheel(0, KeyShort.FLTyretemp, KeyShort.FL_TyreTemp_Outside, KeyShort.FL_TyreTemp_Inside, KeyShort.FLBrakeTemp, KeyShort.FLTyrePress, KeyShort.Wear_FL, KeyShort.Wear_FL_Bar, false);
            Wheel(1, KeyShort.FRTyretemp, KeyShort.FR_TyreTemp_Outside, KeyShort.FR_TyreTemp_Inside, KeyShort.FRBrakeTemp, KeyShort.FRTyrePress, KeyShort.Wear_FR, KeyShort.Wear_FR_Bar, true);
            Wheel(2, KeyShort.RLTyretemp, KeyShort.RL_TyreTemp_Outside, KeyShort.RL_TyreTemp_Inside, KeyShort.RLBrakeTemp, KeyShort.RLTyrePress, KeyShort.Wear_RL, KeyShort.Wear_RL_Bar, false);
            Wheel(3, KeyShort.RRTyretemp, KeyShort.RR_TyreTemp_Outside, KeyShort.RR_TyreTemp_Inside, KeyShort.RRBrakeTemp, KeyShort.RRTyrePress, KeyShort.Wear_RR, KeyShort.Wear_RR_Bar, true);
            double radius = 0.33; // rotation (rad/s) to speed at the tread
            // Each wheel's rotation at +40, taken as an absolute value and multiplied by 0.33 m,
            // is compared with the car's speed: 100 rad/s gives 33 m/s.
            GlobalSimData.WheelLockups(speed, Math.Abs(Double(Wheel(0) + 40)) * radius, Math.Abs(Double(Wheel(1) + 40)) * radius,
                Math.Abs(Double(Wheel(2) + 40)) * radius, Math.Abs(Double(Wheel(3) + 40)) * radius);

            refreshLCD = true;
        }

        /// <summary>
        /// Byte offset of wheel 0-3 in the player's telemetry entry; index 3 starts at telem + 848
        /// + 780.
        /// </summary>
        int Wheel(int index) => telem + WheelOffset + index * WheelSize;

        /// <summary>
        /// Converts one wheel's Kelvin readings to Celsius. Outside is the edge at +128 on left
        /// wheels and +144 on right ones, and inside is the other edge. Wear is sent as a percent
        /// rounded by Convert.ToInt32, which rounds halves to even: 0.875 gives 88 and 0.625 gives
        /// 62.
        /// </summary>
        private void Wheel(int index, KeyShort temp, KeyShort outside, KeyShort inside, KeyShort brake, KeyShort pressure, KeyShort wear, KeyShort wearBar, bool rightSide)
        {
            int w = Wheel(index);
            GlobalSimData.UpdateTemperatureCelsius(temp, Double(w + 136) - Kelvin);
            GlobalSimData.UpdateTemperatureCelsius(outside, Double(w + (rightSide ? 144 : 128)) - Kelvin);
            GlobalSimData.UpdateTemperatureCelsius(inside, Double(w + (rightSide ? 128 : 144)) - Kelvin);
            GlobalSimData.UpdateTemperatureCelsius(brake, Double(w + 24) - Kelvin);
            GlobalSimData.UpdatePressure(pressure, Unit_Pressure.kPa, Double(w + 120));
            GlobalSimData.AddorUpdate_DataDictionary(wear, new CustomInt(Convert.ToInt32(Double(w + 152) * 100)));
            GlobalSimData.AddorUpdate_DataDictionary(wearBar, new CustomDouble(Double(w + 152)));
        }
    }
}
