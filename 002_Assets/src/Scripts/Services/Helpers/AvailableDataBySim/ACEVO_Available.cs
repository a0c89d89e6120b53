/*
 * Builds the fixed availability tables for one sim: each of the three static methods constructs
 * and returns a new dictionary that maps telemetry fields, LED events or FIA flags to an
 * availableNew state. Nothing is cached or shared, so every call yields an independent dictionary
 * that a caller may modify without affecting later calls. Most entries are On, while CarDepending
 * and SessionDepending mark the fields whose presence varies. A key left out of a table has no
 * entry at all, so reading it with the indexer throws KeyNotFoundException; TryGetValue or
 * ContainsKey avoids that.
 */
using System.Collections.Generic;
using Race_Hub_Scripts.Services.SimData;
using Race_Hub_Scripts.Services.SimData.TemporaryObjects;

namespace Assets.Race_Hub_Scripts.Services.Helpers.AvailableDataBySim
{
    /// <summary>
    /// Holds no fields, so the three methods are independent and can be called in any order or
    /// repeatedly.
    /// </summary>
    public static class ACEVO_Available
    {
        /// <summary>
        /// Returns the telemetry-field table, with On for the basic, assist, info, timing and fuel
        /// fields, CarDepending for the engine, battery, energy, ABS, TC, stability and DRS fields,
        /// and SessionDepending only for the two fuel-target entries.
        /// </summary>
        public static Dictionary<KeyShort, availableNew> GetDataDictionary()
        {
            // The initializer uses the index form, so each line runs the dictionary's indexer
            // setter and a repeated key overwrites the earlier value instead of throwing. Session
            // and SysTime each appear twice, both as On, so each ends up as a single On entry.
            // Rewriting this as { key, value } pairs would call Add and throw ArgumentException on
            // those duplicates.
            return new Dictionary<KeyShort, availableNew>
            {
                //Basic data
                [KeyShort.SPD] = availableNew.On,
                [KeyShort.Gear] = availableNew.On,
                [KeyShort.RPM] = availableNew.On,
                [KeyShort.BBias] = availableNew.On,
                [KeyShort.RPM_Bar] = availableNew.On,
                [KeyShort.Fuel] = availableNew.On,
                [KeyShort.SysTime] = availableNew.On,
                [KeyShort.Unit_Temp] = availableNew.On,
                [KeyShort.Unit_SPD] = availableNew.On,
                [KeyShort.Unit_Press] = availableNew.On,
                [KeyShort.Session] = availableNew.On,
                [KeyShort.FLTyretemp] = availableNew.On,
                [KeyShort.FRTyretemp] = availableNew.On,
                [KeyShort.RLTyretemp] = availableNew.On,
                [KeyShort.RRTyretemp] = availableNew.On,
                [KeyShort.FL_TyreTemp_Outside] = availableNew.On,
                [KeyShort.FR_TyreTemp_Outside] = availableNew.On,
                [KeyShort.RL_TyreTemp_Outside] = availableNew.On,
                [KeyShort.RR_TyreTemp_Outside] = availableNew.On,
                [KeyShort.FL_TyreTemp_Inside] = availableNew.On,
                [KeyShort.FR_TyreTemp_Inside] = availableNew.On,
                [KeyShort.RL_TyreTemp_Inside] = availableNew.On,
                [KeyShort.RR_TyreTemp_Inside] = availableNew.On,
                [KeyShort.FLBrakeTemp] = availableNew.On,
                [KeyShort.FRBrakeTemp] = availableNew.On,
                [KeyShort.RLBrakeTemp] = availableNew.On,
                [KeyShort.RRBrakeTemp] = availableNew.On,
                [KeyShort.WaterTemp] = availableNew.On,
                [KeyShort.AirTemp] = availableNew.On,
                [KeyShort.TrackTemp] = availableNew.On,

                //Assist Data
                [KeyShort.FLTyrePress] = availableNew.On,
                [KeyShort.FRTyrePress] = availableNew.On,
                [KeyShort.RLTyrePress] = availableNew.On,
                [KeyShort.RRTyrePress] = availableNew.On,

                [KeyShort.Throttle_Bar] = availableNew.On,
                [KeyShort.Brake_Bar] = availableNew.On,
                [KeyShort.Clutch_Bar] = availableNew.On,
                [KeyShort.Steering_D_Bar] = availableNew.On,

                [KeyShort.Pos] = availableNew.On,
                [KeyShort.Sect] = availableNew.On,
                [KeyShort.Laps] = availableNew.On,

                //Info
                [KeyShort.Car] = availableNew.On,
                [KeyShort.Session] = availableNew.On,
                [KeyShort.Track] = availableNew.On,
                [KeyShort.LpsOnTrk] = availableNew.On,
                [KeyShort.LpsInGame] = availableNew.On,
                [KeyShort.Compound] = availableNew.On,

                [KeyShort.DffLast] = availableNew.On,
                [KeyShort.DffBest] = availableNew.On,
                [KeyShort.DffPB] = availableNew.On,
                [KeyShort.DffBest_D_Bar] = availableNew.On,
                [KeyShort.DffPB_D_Bar] = availableNew.On,
                [KeyShort.CurLpt] = availableNew.On,
                [KeyShort.LastLpt] = availableNew.On,
                [KeyShort.BestLpt] = availableNew.On,
                [KeyShort.PBlpt] = availableNew.On,
                [KeyShort.CurS1] = availableNew.On,
                [KeyShort.LastS1] = availableNew.On,
                [KeyShort.BestS1] = availableNew.On,
                [KeyShort.PBS1] = availableNew.On,

                [KeyShort.RaceTime] = availableNew.On,
                [KeyShort.TimeLeft] = availableNew.On,
                [KeyShort.SysTime] = availableNew.On,

                [KeyShort.FlConsAVG] = availableNew.On,
                [KeyShort.FlLpsLeft] = availableNew.On,
                [KeyShort.FlLpsDelt] = availableNew.On,
                [KeyShort.Fuel_Bar] = availableNew.On,
                [KeyShort.FlLpsD_D_Bar] = availableNew.On,

                //New RSC & ABS
                [KeyShort.EngineMode] = availableNew.CarDepending,
                [KeyShort.Bat_Lvl] = availableNew.CarDepending,
                [KeyShort.Bat_Lvl_Bar] = availableNew.CarDepending,
                [KeyShort.E_DeployMode] = availableNew.CarDepending,
                [KeyShort.E_HarvestMode] = availableNew.CarDepending,
                [KeyShort.ABS] = availableNew.CarDepending,
                [KeyShort.TC] = availableNew.CarDepending,
                [KeyShort.TC_Cut] = availableNew.CarDepending,

                [KeyShort.StbltyAss] = availableNew.CarDepending,

                [KeyShort.DrsAllowed] = availableNew.CarDepending,
                [KeyShort.DRS] = availableNew.CarDepending,

                [KeyShort.FlTargDelt] = availableNew.SessionDepending,
                [KeyShort.FlTargD_D_Bar] = availableNew.SessionDepending
            };
        }

        /// <summary>
        /// Returns twelve LED events, all On: pit limiter, four wheel lock-ups, ABS, TC and ESP
        /// activity, cars to the left and right, and both DRS events. The DRS LEDs are On here,
        /// while the DrsAllowed and DRS fields in the data table are CarDepending.
        /// </summary>
        public static Dictionary<LED_EventNew, availableNew> GetLEDDictionary()
        {
            return new Dictionary<LED_EventNew, availableNew>
            {
                [LED_EventNew.PitLimiter] = availableNew.On,
                [LED_EventNew.LockUp_FL] = availableNew.On,
                [LED_EventNew.LockUp_FR] = availableNew.On,
                [LED_EventNew.LockUp_RL] = availableNew.On,
                [LED_EventNew.LockUp_RR] = availableNew.On,
                [LED_EventNew.ABS_Active] = availableNew.On,
                [LED_EventNew.TC_Active] = availableNew.On,
                [LED_EventNew.ESP_Active] = availableNew.On,
                [LED_EventNew.Car_Left] = availableNew.On,
                [LED_EventNew.Car_Right] = availableNew.On,
                [LED_EventNew.DRS_Allowed] = availableNew.On,
                [LED_EventNew.DRS_Active] = availableNew.On
            };
        }

        /// <summary>
        /// Lists only the black, blue and yellow flags, all On; any other FIA_Flags member has no
        /// entry in the returned dictionary.
        /// </summary>
        public static Dictionary<FIA_Flags, availableNew> GetFlagDictionary()
        {
            return new Dictionary<FIA_Flags, availableNew>
            {
                [FIA_Flags.BlackFlag] = availableNew.On,
                [FIA_Flags.BlueFlag] = availableNew.On,
                [FIA_Flags.YellowFlag] = availableNew.On
            };
        }
    }
}
