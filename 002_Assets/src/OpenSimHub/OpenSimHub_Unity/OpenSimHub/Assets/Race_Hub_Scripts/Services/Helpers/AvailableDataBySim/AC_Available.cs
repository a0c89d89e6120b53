/*
 * Declares, for one simulator, which telemetry values, LED events and race flags it can supply and
 * under what condition, as three lookup tables keyed by the enums KeyShort, LED_EventNew and
 * FIA_Flags. Each method builds and returns a new dictionary on every call, so the class keeps no
 * shared state and needs no call order. Every stored value is one of the availableNew members used
 * here: On, TrackDepending, CarDepending or SessionDepending. A key that is not listed has no
 * entry, so a caller using the indexer on it gets a KeyNotFoundException, while TryGetValue
 * returns false.
 */
using System.Collections.Generic;
using Race_Hub_Scripts.Services.SimData;
using Race_Hub_Scripts.Services.SimData.TemporaryObjects;
using UnityEngine;

namespace Assets.Race_Hub_Scripts.Services.Helpers.AvailableDataBySim
{
    /// <summary>
    /// Static and stateless; the three factory methods read no outside input and always return the
    /// same contents.
    /// </summary>
    public static class AC_Available
    {
        /// <summary>
        /// Returns the availability of each display value keyed by KeyShort, with the unconditional
        /// entries first and the conditional ones grouped after them.
        /// </summary>
        public static Dictionary<KeyShort, availableNew> GetDataDictionary()
        {
            // The collection initializer calls Add for each pair, so listing the same KeyShort
            // twice throws ArgumentException when this method runs rather than at compile time.
            // Check for an existing key before adding one. Sector 3 current, last, best and PB
            // times are TrackDepending while sectors 1 and 2 are On. DRS, Kers and the electric
            // energy and battery values are CarDepending, and the two fuel target entries are
            // SessionDepending.
            var dictionary = new Dictionary<KeyShort, availableNew>()
            {
                {KeyShort.SPD, availableNew.On },
                {KeyShort.Gear, availableNew.On },
                {KeyShort.RPM, availableNew.On },
                {KeyShort.Pos, availableNew.On },
                {KeyShort.Sect, availableNew.On },
                {KeyShort.Laps, availableNew.On },
                {KeyShort.ABS, availableNew.On },
                {KeyShort.BBias, availableNew.On },
                {KeyShort.TC, availableNew.On },
                {KeyShort.StbltyAss, availableNew.On },
                {KeyShort.RPM_Bar, availableNew.On },
                {KeyShort.Fuel, availableNew.On },
                {KeyShort.FlConsAVG, availableNew.On },
                {KeyShort.FlLpsLeft, availableNew.On },
                {KeyShort.FlLpsDelt, availableNew.On },
                {KeyShort.Fuel_Bar, availableNew.On },
                {KeyShort.FlLpsD_D_Bar, availableNew.On },
                {KeyShort.FlAmountDelt, availableNew.On },
                {KeyShort.DffLast, availableNew.On },
                {KeyShort.DffBest, availableNew.On },
                {KeyShort.DffPB, availableNew.On },
                {KeyShort.DffBest_D_Bar, availableNew.On },
                {KeyShort.DffPB_D_Bar, availableNew.On },
                {KeyShort.CurLpt, availableNew.On },
                {KeyShort.LastLpt, availableNew.On },
                {KeyShort.BestLpt, availableNew.On },
                {KeyShort.PBlpt, availableNew.On },
                {KeyShort.CurS1, availableNew.On },
                {KeyShort.CurS2, availableNew.On },
                {KeyShort.LastS1, availableNew.On },
                {KeyShort.LastS2, availableNew.On },
                {KeyShort.BestS1, availableNew.On },
                {KeyShort.BestS2, availableNew.On },
                {KeyShort.PBS1, availableNew.On },
                {KeyShort.PBS2, availableNew.On },
                {KeyShort.RaceTime, availableNew.On },
                {KeyShort.Elapsedtime, availableNew.On },
                {KeyShort.TimeLeft, availableNew.On },
                {KeyShort.SysTime, availableNew.On },
                {KeyShort.Unit_Temp, availableNew.On },
                {KeyShort.Unit_SPD, availableNew.On },
                {KeyShort.Unit_Press, availableNew.On },
                {KeyShort.Session, availableNew.On },
                {KeyShort.Track, availableNew.On },
                {KeyShort.Car, availableNew.On },
                {KeyShort.LpsOnTrk, availableNew.On },
                {KeyShort.LpsInGame, availableNew.On },
                {KeyShort.Compound, availableNew.On },
                {KeyShort.Wear_FL, availableNew.On },
                {KeyShort.Wear_FR, availableNew.On },
                {KeyShort.Wear_RL, availableNew.On },
                {KeyShort.Wear_RR, availableNew.On },
                {KeyShort.Wear_FL_Bar, availableNew.On },
                {KeyShort.Wear_FR_Bar, availableNew.On },
                {KeyShort.Wear_RL_Bar, availableNew.On },
                {KeyShort.Wear_RR_Bar, availableNew.On },
                {KeyShort.FLTyretemp, availableNew.On },
                {KeyShort.FRTyretemp, availableNew.On },
                {KeyShort.RLTyretemp, availableNew.On },
                {KeyShort.RRTyretemp, availableNew.On },
                {KeyShort.FL_TyreTemp_Outside, availableNew.On },
                {KeyShort.FR_TyreTemp_Outside, availableNew.On },
                {KeyShort.RL_TyreTemp_Outside, availableNew.On },
                {KeyShort.RR_TyreTemp_Outside, availableNew.On },
                {KeyShort.FL_TyreTemp_Inside, availableNew.On },
                {KeyShort.FR_TyreTemp_Inside, availableNew.On },
                {KeyShort.RL_TyreTemp_Inside, availableNew.On },
                {KeyShort.RR_TyreTemp_Inside, availableNew.On },
                {KeyShort.FLNormalizedTyretemp, availableNew.On },
                {KeyShort.FRNormalizedTyretemp, availableNew.On },
                {KeyShort.RLNormalizedTyretemp, availableNew.On },
                {KeyShort.RRNormalizedTyretemp, availableNew.On },
                {KeyShort.AirTemp, availableNew.On },
                {KeyShort.TrackTemp, availableNew.On },
                {KeyShort.FLTyrePress, availableNew.On },
                {KeyShort.FRTyrePress, availableNew.On },
                {KeyShort.RLTyrePress, availableNew.On },
                {KeyShort.RRTyrePress, availableNew.On },
                {KeyShort.Throttle_Bar, availableNew.On },
                {KeyShort.Brake_Bar, availableNew.On },
                {KeyShort.Clutch_Bar, availableNew.On },
                {KeyShort.Steering_D_Bar, availableNew.On },

                {KeyShort.CurS3, availableNew.TrackDepending },
                {KeyShort.LastS3, availableNew.TrackDepending },
                {KeyShort.BestS3, availableNew.TrackDepending },
                {KeyShort.PBS3, availableNew.TrackDepending },

                {KeyShort.DRS, availableNew.CarDepending },
                {KeyShort.DrsAllowed, availableNew.CarDepending },
                {KeyShort.Kers, availableNew.CarDepending },
                {KeyShort.Kers_Bar, availableNew.CarDepending },
                {KeyShort.E_LapLeft, availableNew.CarDepending },
                {KeyShort.E_LapUsed, availableNew.CarDepending },
                {KeyShort.Bat_Lvl, availableNew.CarDepending },
                {KeyShort.Bat_Lvl_Bar, availableNew.CarDepending },
                {KeyShort.E_LapLeft_Bar, availableNew.CarDepending },
                {KeyShort.E_LapUsed_Bar, availableNew.CarDepending },
                {KeyShort.E_DeployMode, availableNew.CarDepending },
                {KeyShort.E_HarvestMode, availableNew.CarDepending },

                {KeyShort.FlTargDelt, availableNew.SessionDepending },
                {KeyShort.FlTargD_D_Bar, availableNew.SessionDepending },
            };
            // Each caller receives its own new instance, so editing an entry changes only that
            // copy and does not affect later calls.
            return dictionary;
        }

        /// <summary>
        /// Returns the availability of LED events keyed by LED_EventNew: the two DRS events are
        /// CarDepending, while the pit limiter and the four per-wheel lock-up events are On.
        /// </summary>
        public static Dictionary<LED_EventNew, availableNew> GetLEDDictionary()
        {
            // The duplicate-key rule of the data table applies here too; the table holds seven
            // entries.
            var dictionary = new Dictionary<LED_EventNew, availableNew>()
            {
                {LED_EventNew.DRS_Allowed, availableNew.CarDepending },
                {LED_EventNew.DRS_Active, availableNew.CarDepending },
                {LED_EventNew.PitLimiter, availableNew.On },
                {LED_EventNew.LockUp_FL, availableNew.On },
                {LED_EventNew.LockUp_FR, availableNew.On },
                {LED_EventNew.LockUp_RL, availableNew.On },
                {LED_EventNew.LockUp_RR, availableNew.On },

            };

            // A new dictionary is built per call, as with the data table, so callers may modify it
            // freely.
            return dictionary;
        }

        /// <summary>
        /// Returns the availability of race flags keyed by FIA_Flags; all five listed flags are On
        /// and none is conditional.
        /// </summary>
        public static Dictionary<FIA_Flags, availableNew> GetFlagDictionary()
        {
            // Any FIA_Flags member not listed here has no entry at all, so its availability can
            // only be found by a lookup that fails, not from a stored value.
            var dictionary = new Dictionary<FIA_Flags, availableNew>()
            {
                {FIA_Flags.BlueFlag, availableNew.On },
                {FIA_Flags.YellowFlag, availableNew.On },
                {FIA_Flags.BlackFlag, availableNew.On },
                {FIA_Flags.WhiteFlag, availableNew.On },
                {FIA_Flags.ChequeredFlag, availableNew.On },
            };
            // Returns the new instance; as with the other two tables, nothing is cached between
            // calls.
            return dictionary;
        }
    }
}
