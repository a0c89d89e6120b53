/*
 * Polls the game's shared memory while its process runs, reading the structure's full size each
 * pass and marshalling it into data. Read skips copies with another major version, or taken in
 * menus, while paused or with a negative session type. It compares car, track with layout, session
 * type, iteration and lap count with stored values to decide whether Reset must run.
 * ProcessSession and ProcessPlayer then push flags, timing, car state, settings and tyre data into
 * GlobalSimData for the single player driver. completedLaps, trackSector, lapInvalid and the last*
 * setting values carry state between reads, and Reset returns them to their starting values.
 */
using Assets.Race_Hub_Scripts.Services.SimData.SharedMemoryFile;
using Assets.Race_Hub_Scripts.Services.SimData.SharedMemoryFile.R3E;
using Race_Hub_Scripts.Services.Helpers;
using Race_Hub_Scripts.Services.SimData;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace Assets.Race_Hub_Scripts.Services.SimData.GameClasses
{
    // RaceRoom Racing Experience, shared memory $R3E (R3E_Shared): the player's car, as ACEVO_EarlyAccess reads its game
    public class R3E
    {
        Sim_ID simID = Sim_ID.R3E;
        const int playerID = 1;
        /// <summary>
        /// 60 / (2π) ≈ 9.549 turns radians per second into revolutions per minute: 800 gives about
        /// 7639.
        /// </summary>
        const double RpsToRpm = 60.0 / (2.0 * Math.PI);
        /// <summary>
        /// The latest marshalled copy; every Process method reads it, so Read must set it first.
        /// </summary>
        R3E_Shared.Shared data;
        /// <summary>
        /// Starts true so the first valid read runs Reset; it is cleared only when Reset completes.
        /// </summary>
        bool reset = true;
        bool refreshLCD;
        string CarName = "";
        string TrackName = "";
        string Session = "";
        /// <summary>
        /// Start at -2; Read returns early on any negative SessionType, so the first processed read
        /// always differs and resets.
        /// </summary>
        int sessionType = -2;
        int sessionIteration = -2;
        /// <summary>
        /// Laps done and the sector reached in the current lap, compared against the game's values
        /// to report each lap and split once.
        /// </summary>
        int completedLaps;
        int trackSector;
        bool started;
        /// <summary>
        /// The current lap's validity as seen on the previous read; it is used to mark a lap when
        /// that lap completes.
        /// </summary>
        bool lapInvalid;
        /// <summary>
        /// -2 means no value seen yet; the first value read is stored without firing a change
        /// event.
        /// </summary>
        int lastABS = -2, lastTC = -2, lastEngineMap = -2;
        float lastBBias = -2;

        public R3E(List<string> ProcessNames)
        {
            GlobalData.SetConnectionState(ConnectionState.Initializing);
            // The structure's marshalled size, so each pass copies the whole structure in one
            // read.
            int size = Marshal.SizeOf<R3E_Shared.Shared>();
            using (GenericSMF map = new GenericSMF(R3E_Shared.SharedMemoryName))
            {
                while (SimConnect.SimRunning(ProcessNames, simID)) // always checks processNames so that it can be interrupted
                {
                    Thread.Sleep(10);
                    try
                    {
                        byte[] bytes = map.ReadFile_2_Buffer(size);
                        // A null read shows Initializing and waits a further 500 ms before
                        // retrying.
                        if (bytes == null)
                        {
                            GlobalData.SetConnectionState(ConnectionState.Initializing);
                            Thread.Sleep(500);
                            continue;
                        }
                        Read(bytes);
                    }
                    catch (Exception ex)
                    {
                        // Any exception is recorded and polling goes on.
                        GlobalSimData.AddException(ex);
                    }
                }
            }
            // Reached once the process check fails.
            GlobalData.SetConnectionState(ConnectionState.Off);
            GlobalSimData.Clear(1);
        }

        /// <summary>
        /// Reads one copy of the map: the session, then the player's car
        /// </summary>
        public void Read(byte[] map)
        {
            data = ByteCaster.GetStructure<R3E_Shared.Shared>(map);
            // Copies taken in menus, while paused, with a negative session type or with another
            // major version update nothing.
            if (data.VersionMajor != R3E_Shared.VersionMajor || data.GameInMenus == 1 || data.GamePaused == 1 || data.SessionType < 0)
            {
                return;
            }
            string car = Misc.UTF8_Array_2_String(data.VehicleInfo.Name, 0, data.VehicleInfo.Name.Length);
            // The layout is joined to the track name with a space, so a layout change alone starts
            // a new session.
            string track = Misc.UTF8_Array_2_String(data.TrackName, 0, data.TrackName.Length) + " " + Misc.UTF8_Array_2_String(data.LayoutName, 0, data.LayoutName.Length);
            // A change of car, track, session type or iteration, or a lap count below the stored
            // one (for example 6 stored and 0 read), marks a reset.
            if (car != CarName || track != TrackName || data.SessionType != sessionType || data.SessionIteration != sessionIteration || data.CompletedLaps < completedLaps)
            {
                CarName = car;
                TrackName = track;
                sessionType = data.SessionType;
                sessionIteration = data.SessionIteration;
                reset = true;
            }
            if (reset)
            {
                Reset();
            }
            ProcessSession();
            ProcessPlayer();

            if (refreshLCD)
            {
                GlobalSimData.OnSimDataUpdated();
                GlobalData.SetConnectionState(ConnectionState.Connected);
            }
            refreshLCD = false;
        }

        private void Reset()
        {
            // Types 0, 1 and 2 give Practice, Qualy and Race; any other non-negative type is named
            // Warmup.
            Session = data.SessionType == 0 ? "Practice" : data.SessionType == 1 ? "Qualy" : data.SessionType == 2 ? "Race" : "Warmup";
            GlobalSimData.Clear(3);
            GlobalSimData.SetOriginalFuelUnit(Unit_Fuel.Liters);
            GlobalSimData.SetMaxRPM(data.MaxEngineRps * RpsToRpm);
            GlobalSimData.SetMaxGear(data.NumGears);
            GlobalSimData.CarTrackSessionChange(simID.ToString(), CarName, TrackName, Session, "");
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Session, Session);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Track, TrackName);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Car, CarName);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.CarClass, data.VehicleInfo.ClassId.ToString());
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Name, Misc.UTF8_Array_2_String(data.PlayerName, 0, data.PlayerName.Length));
            // A negative lap count from the game is taken as 0, here and in completedLaps.
            GlobalSimData.AddDriver(playerID, Math.Max(0, data.CompletedLaps), data.LayoutLength);
            GlobalSimData.SetPlayerID(playerID);
            // Positive NumberOfLaps makes a lap race; otherwise the race is timed at
            // SessionTimeDuration seconds, with negatives clamped to 0.
            if (data.NumberOfLaps > 0)
            {
                GlobalSimData.SetRaceLength(new RaceLength(data.NumberOfLaps));
            }
            else
            {
                GlobalSimData.SetRaceLength(new RaceLength(new CustomTimes((double)Math.Max(0, data.SessionTimeDuration))));
            }
            completedLaps = Math.Max(0, data.CompletedLaps);
            trackSector = 1;
            started = false;
            // The sentinels go back to -2 so the new session's first settings are recorded without
            // firing change events.
            lastABS = lastTC = lastEngineMap = -2;
            lastBBias = -2;
            // Cleared last, so an exception earlier in Reset leaves reset true and the next read
            // runs Reset again.
            reset = false;
        }

        private void ProcessSession()
        {
            // green flag of a race: the start
            if (!started && data.SessionPhase == 5)
            {
                // Only race sessions (type 2) call RaceStart, but started latches in every
                // session.
                if (data.SessionType == 2)
                {
                    GlobalSimData.RaceStart();
                }
                started = true;
            }
            // A negative remaining time is not sent.
            if (data.SessionTimeRemaining >= 0)
            {
                GlobalSimData.UpdateTimeLeft(new CustomTimes(data.SessionTimeRemaining, false, 1));
            }
            // Each flag is on only when the game's field is exactly 1.
            GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.GreenFlag, data.Flags.Green == 1);
            GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.YellowFlag, data.Flags.Yellow == 1);
            GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlueFlag, data.Flags.Blue == 1);
            GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlackFlag, data.Flags.Black == 1);
            GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.WhiteFlag, data.Flags.White == 1);
            GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.ChequeredFlag, data.Flags.Checkered == 1);
        }

        private void ProcessPlayer()
        {
            // A CurrentLapValid of 0 marks this read's lap time and splits as invalid.
            bool invalid = data.CurrentLapValid == 0;
            double fraction = data.LapDistanceFraction >= 0 ? data.LapDistanceFraction : 0;

            // a lap done: its time, its last sector the rest of the lap after the second (the sector times are splits)
            if (data.CompletedLaps > completedLaps)
            {
                completedLaps = data.CompletedLaps;
                if (data.LapTimePreviousSelf > 0)
                {
                    // lapInvalid still holds the previous read's validity, since it is overwritten
                    // only below, so the finished lap keeps the state last seen while it was
                    // driven. Its last sector is the lap minus the cumulative Sector2 time: 92.4 −
                    // 61.0 = 31.4 s.
                    var lapTime = new CustomTimes(data.LapTimePreviousSelf, lapInvalid);
                    var lastSector = new CustomTimes((double)(data.LapTimePreviousSelf - data.SectorTimesPreviousSelf.Sector2), lapInvalid);
                    GlobalSimData.AddLap(playerID, lapTime, lastSector, completedLaps);
                }
                trackSector = 1;
            }
            lapInvalid = invalid;
            // sector 1 or 2 done
            if (data.TrackSector > trackSector && data.TrackSector <= 3)
            {
                // Sector times are cumulative: entering 2 sends Sector1, and entering 3 sends
                // Sector2 − Sector1 (59.3 − 28.1 = 31.2 s). A TrackSector above 3 is ignored.
                float split = data.TrackSector == 2 ? data.SectorTimesCurrentSelf.Sector1 : data.SectorTimesCurrentSelf.Sector2 - data.SectorTimesCurrentSelf.Sector1;
                GlobalSimData.AddCurrentSector(playerID, new CustomTimes((double)split, invalid), data.TrackSector - 1);
                trackSector = data.TrackSector;
            }
            PitState pitState = data.PitState == 3 ? PitState.Box : data.InPitlane == 1 ? PitState.FastLane : PitState.None;
            // A sector of 0 or less is shown as 1, and a negative lap time as 0.
            GlobalSimData.UpdateCurrentLapTime(playerID, new CustomTimes((double)Math.Max(0, data.LapTimeCurrentSelf), invalid, 1), Math.Max(1, data.TrackSector), fraction, pitState);

            GlobalSimData.UpdateFuel(data.FuelLeft, data.FuelCapacity, completedLaps, fraction);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Pos, new CustomInt(data.Position, false));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.ClassPos, new CustomInt(data.PositionClass, false));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Elapsedtime, new CustomTimes(data.Player.GameSimulationTime, false, 1));

            // the car
            GlobalSimData.UpdateSpeedMeterPerSecond(data.CarSpeed);
            GlobalSimData.UpdateRPM(data.EngineRps * RpsToRpm);
            // Gear values below -1 are not sent.
            if (data.Gear >= -1)
            {
                GlobalSimData.UpdateGear(data.Gear);
            }
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Throttle_Bar, data.Throttle);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Brake_Bar, data.Brake);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Clutch_Bar, data.Clutch);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Steering_D_Bar, data.SteerInputRaw);
            GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.PitLimiter, data.PitLimiter == 1);
            // The shift light comes on when a positive upshift point exists and the engine has
            // reached it.
            GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.OSP, data.UpshiftRps > 0 && data.EngineRps >= data.UpshiftRps);
            // An aid value of 5 is read as the aid acting; ProcessSettings does not store that
            // value as the ABS level.
            GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.ABS_Active, data.AidSettings.Abs == 5);
            GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.TC_Active, data.AidSettings.Tc == 5);
            GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.ESP_Active, data.AidSettings.Esp == 5);
            GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.DRS_Active, data.Drs.Engaged == 1);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.DRS, data.Drs.Engaged == 1);
            // Push-to-pass and battery are sent only when their fields are non-negative; a battery
            // of 75 gives 75 and 0.75 on the bar.
            if (data.PushToPass.Available >= 0)
            {
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Push2Pass, new CustomInt(data.PushToPass.AmountLeft));
            }
            if (data.BatterySoC >= 0)
            {
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Bat_Lvl, new CustomDouble(data.BatterySoC));
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Bat_Lvl_Bar, data.BatterySoC / 100.0);
            }
            ProcessSettings();

            // engine, tyres and brakes
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.WaterTemp, data.EngineWaterTemp);
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.OilTemp, data.EngineOilTemp);
            GlobalSimData.UpdatePressure(KeyShort.OilPress, Unit_Pressure.kPa, data.EngineOilPressure);
            GlobalSimData.UpdatePressure(KeyShort.FuelPress, Unit_Pressure.kPa, data.FuelPressure);
            Tyre(KeyShort.FLTyretemp, KeyShort.FL_TyreTemp_Outside, KeyShort.FL_TyreTemp_Inside, KeyShort.FLNormalizedTyretemp, data.TireTemp.FrontLeft, false);
            Tyre(KeyShort.FRTyretemp, KeyShort.FR_TyreTemp_Outside, KeyShort.FR_TyreTemp_Inside, KeyShort.FRNormalizedTyretemp, data.TireTemp.FrontRight, true);
            Tyre(KeyShort.RLTyretemp, KeyShort.RL_TyreTemp_Outside, KeyShort.RL_TyreTemp_Inside, KeyShort.RLNormalizedTyretemp, data.TireTemp.RearLeft, false);
            Tyre(KeyShort.RRTyretemp, KeyShort.RR_TyreTemp_Outside, KeyShort.RR_TyreTemp_Inside, KeyShort.RRNormalizedTyretemp, data.TireTemp.RearRight, true);
            Brake(KeyShort.FLBrakeTemp, KeyShort.FLNormalizedBraketemp, data.BrakeTemp.FrontLeft);
            Brake(KeyShort.FRBrakeTemp, KeyShort.FRNormalizedBraketemp, data.BrakeTemp.FrontRight);
            Brake(KeyShort.RLBrakeTemp, KeyShort.RLNormalizedBraketemp, data.BrakeTemp.RearLeft);
            Brake(KeyShort.RRBrakeTemp, KeyShort.RRNormalizedBraketemp, data.BrakeTemp.RearRight);
            GlobalSimData.UpdatePressure(KeyShort.FLTyrePress, Unit_Pressure.kPa, data.TirePressure.FrontLeft);
            GlobalSimData.UpdatePressure(KeyShort.FRTyrePress, Unit_Pressure.kPa, data.TirePressure.FrontRight);
            GlobalSimData.UpdatePressure(KeyShort.RLTyrePress, Unit_Pressure.kPa, data.TirePressure.RearLeft);
            GlobalSimData.UpdatePressure(KeyShort.RRTyrePress, Unit_Pressure.kPa, data.TirePressure.RearRight);
            // Only the front left value is checked before all four wheels are sent.
            if (data.TireWear.FrontLeft >= 0)
            {
                Wear(KeyShort.Wear_FL, KeyShort.Wear_FL_Bar, data.TireWear.FrontLeft);
                Wear(KeyShort.Wear_FR, KeyShort.Wear_FR_Bar, data.TireWear.FrontRight);
                Wear(KeyShort.Wear_RL, KeyShort.Wear_RL_Bar, data.TireWear.RearLeft);
                Wear(KeyShort.Wear_RR, KeyShort.Wear_RR_Bar, data.TireWear.RearRight);
            }
            // The front subtype indexes these five names; values outside 0-4 send nothing.
            string[] subtypes = { "Primary", "Alternate", "Soft", "Medium", "Hard" };
            if (data.TireSubtypeFront >= 0 && data.TireSubtypeFront < subtypes.Length)
            {
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Compound, subtypes[data.TireSubtypeFront]);
            }
            // The car speed and the four tyre speeds are passed as they are.
            GlobalSimData.WheelLockups(data.CarSpeed, data.TireSpeed.FrontLeft, data.TireSpeed.FrontRight, data.TireSpeed.RearLeft, data.TireSpeed.RearRight);

            refreshLCD = true;
        }

        // ABS, TC, engine map and brake bias, each announced when it changes
        private void ProcessSettings()
        {
            // Each block stores a new value and fires its change event only if the old value was
            // not -2. An ABS value of 5 is skipped, so the aid acting neither replaces the level
            // nor counts as a change.
            if (data.AidSettings.Abs != 5 && data.AidSettings.Abs != lastABS)
            {
                bool change = lastABS != -2;
                lastABS = data.AidSettings.Abs;
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.ABS, new CustomInt(lastABS));
                if (change) GlobalSimData.ABSChange();
            }
            if (data.TractionControlSetting != lastTC)
            {
                bool change = lastTC != -2;
                lastTC = data.TractionControlSetting;
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.TC, new CustomInt(lastTC));
                if (change) GlobalSimData.TCChange();
            }
            if (data.EngineMapSetting != lastEngineMap)
            {
                bool change = lastEngineMap != -2;
                lastEngineMap = data.EngineMapSetting;
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.EngineMode, new CustomInt(lastEngineMap));
                if (change) GlobalSimData.EngineModeChange();
            }
            // A negative bias is ignored; otherwise it is shown as (1 − bias) × 100 with one
            // decimal, so 0.42 gives 58.0.
            if (data.BrakeBias >= 0 && data.BrakeBias != lastBBias)
            {
                bool change = lastBBias != -2;
                lastBBias = data.BrakeBias;
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.BBias, new CustomDouble((1.0 - lastBBias) * 100.0, false, 1));
                if (change) GlobalSimData.BrakeBiasChange();
            }
        }

        // the tread's centre as the tyre's temperature; outside is the tread's side away from the car
        private void Tyre(KeyShort center, KeyShort outside, KeyShort inside, KeyShort normalized, R3E_Shared.TireTempInformation t, bool rightSide)
        {
            GlobalSimData.UpdateTemperatureCelsius(center, t.Center);
            // On right wheels the Right edge is outside; on left wheels the Left edge is.
            GlobalSimData.UpdateTemperatureCelsius(outside, rightSide ? t.Right : t.Left);
            GlobalSimData.UpdateTemperatureCelsius(inside, rightSide ? t.Left : t.Right);
            // Places the centre between cold and hot, clamped to 0-1: cold 70, hot 100 and centre
            // 85 give 0.5. It is skipped unless hot exceeds cold, which also avoids dividing by
            // zero.
            if (t.HotTemp > t.ColdTemp)
            {
                GlobalSimData.AddorUpdate_DataDictionary(normalized, Math.Clamp((t.Center - t.ColdTemp) / (t.HotTemp - t.ColdTemp), 0.0, 1.0));
            }
        }

        private void Brake(KeyShort key, KeyShort normalized, R3E_Shared.BrakeTemp t)
        {
            GlobalSimData.UpdateTemperatureCelsius(key, t.CurrentTemp);
            // Same scale as the tyres: cold 200, hot 600 and current 500 give 0.75.
            if (t.HotTemp > t.ColdTemp)
            {
                GlobalSimData.AddorUpdate_DataDictionary(normalized, Math.Clamp((t.CurrentTemp - t.ColdTemp) / (t.HotTemp - t.ColdTemp), 0.0, 1.0));
            }
        }

        // the game's wear is what is left of the tyre, 0.0 - 1.0
        private void Wear(KeyShort key, KeyShort bar, float left)
        {
            // 0.6 gives 60; Convert.ToInt32 rounds halves to even, so 0.625 gives 62.
            GlobalSimData.AddorUpdate_DataDictionary(key, new CustomInt(Convert.ToInt32(left * 100)));
            GlobalSimData.AddorUpdate_DataDictionary(bar, new CustomDouble(left));
        }
    }
}
