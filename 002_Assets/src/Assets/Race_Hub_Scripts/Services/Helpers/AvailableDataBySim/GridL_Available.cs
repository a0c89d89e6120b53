/*
 * Builds fresh lookup tables that mark which telemetry fields, LED events and race flags this sim
 * profile exposes, with every listed entry set to On (taken from availableNew through the static
 * using). The three methods share no state. Each call allocates a new dictionary, so a caller can
 * change its copy without affecting later calls.
 */
using Race_Hub_Scripts.Services.SimData;
using Race_Hub_Scripts.Services.SimData.TemporaryObjects;
using TemporaryObjects = Race_Hub_Scripts.Services.SimData.TemporaryObjects;
using System.Collections.Generic;
using static Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew;

namespace Assets.Race_Hub_Scripts.Services.Helpers.AvailableDataBySim
{
    public static class GridL_Available
    {
        /// <summary>
        /// Covers speed, gear, RPM, position, laps, lap and sector times (current, last, best,
        /// personal best), deltas and delta bars, clocks, display units, per-corner brake
        /// temperatures, and the pedal and steering bars. Each key must appear once, because a
        /// collection initializer calls Add, and a duplicate key would throw ArgumentException when
        /// this method runs.
        /// </summary>
        public static Dictionary<KeyShort, availableNew> GetDataDictionary()
        {
            return new Dictionary<KeyShort, availableNew>
            {
                { KeyShort.SPD, On },
                { KeyShort.Gear, On },
                { KeyShort.RPM, On },
                { KeyShort.Pos, On },
                { KeyShort.Sect, On },
                { KeyShort.Laps, On },
                { KeyShort.RPM_Bar, On },
                { KeyShort.DffLast, On },
                { KeyShort.DffBest, On },
                { KeyShort.DffPB, On },
                { KeyShort.DffBest_D_Bar, On },
                { KeyShort.DffPB_D_Bar, On },
                { KeyShort.CurLpt, On },
                { KeyShort.LastLpt, On },
                { KeyShort.BestLpt, On },
                { KeyShort.PBlpt, On },

                { KeyShort.CurS1, On },
                { KeyShort.CurS2, On },
                { KeyShort.CurS3, On },
                { KeyShort.LastS1, On },
                { KeyShort.LastS2, On },
                { KeyShort.LastS3, On },
                { KeyShort.BestS1, On },
                { KeyShort.BestS2, On },
                { KeyShort.BestS3, On },
                { KeyShort.PBS1, On },
                { KeyShort.PBS2, On },
                { KeyShort.PBS3, On },

                { KeyShort.RaceTime, On },
                { KeyShort.Elapsedtime, On },
                { KeyShort.SysTime, On },
                { KeyShort.Unit_Temp, On },
                { KeyShort.Unit_SPD, On },
                { KeyShort.LpsOnTrk, On },
                { KeyShort.LpsInGame, On },
                { KeyShort.FLBrakeTemp, On },
                { KeyShort.FRBrakeTemp, On },
                { KeyShort.RLBrakeTemp, On },
                { KeyShort.RRBrakeTemp, On },

                { KeyShort.Throttle_Bar, On },
                { KeyShort.Brake_Bar, On },
                { KeyShort.Clutch_Bar, On },
                { KeyShort.Steering_D_Bar, On }
            };
        }

        /// <summary>
        /// Lists only the four wheel lock-up events, one per corner.
        /// </summary>
        public static Dictionary<LED_EventNew, availableNew> GetLEDDictionary() 
        { 
            return new Dictionary<LED_EventNew, availableNew>
            {
                { LED_EventNew.LockUp_FL, On },
                { LED_EventNew.LockUp_FR, On },
                { LED_EventNew.LockUp_RL, On },
                { LED_EventNew.LockUp_RR, On },
            };
        }

        /// <summary>
        /// Returns an empty dictionary rather than null, so callers can iterate it or call
        /// TryGetValue without a null check. No flag has an entry.
        /// </summary>
        public static Dictionary<FIA_Flags, availableNew> GetFlagDictionary()
        {
            return new Dictionary<FIA_Flags, availableNew>
            {
            };

        }
    }
}
