/*
 * Builds three lookup tables that set telemetry keys, LED events and flags to availableNew.On.
 * Each method returns a new Dictionary on every call. The methods share no state and can be called
 * in any order. A caller that edits a returned table changes only its own copy, and later calls
 * start from the listed entries again.
 */
using Race_Hub_Scripts.Services.SimData;
using System.Collections.Generic;
using Race_Hub_Scripts.Services.SimData.TemporaryObjects;

namespace Assets.Race_Hub_Scripts.Services.Helpers.AvailableDataBySim
{
    public static class FH_6_Available
    {
        /// <summary>
        /// Returns 33 keys, and each one maps to On. The collection initializer calls Add for every
        /// entry, so listing a key twice would compile but throw ArgumentException each time this
        /// method runs.
        /// </summary>
        public static Dictionary<KeyShort, availableNew> GetDataDictionary()
        {
            return new Dictionary<KeyShort, availableNew>
            {
                { KeyShort.SPD, availableNew.On },
                { KeyShort.Gear, availableNew.On },
                { KeyShort.RPM, availableNew.On },
                { KeyShort.Pos, availableNew.On },
                { KeyShort.Laps, availableNew.On },
                { KeyShort.RPM_Bar, availableNew.On },
                { KeyShort.DffLast, availableNew.On },
                { KeyShort.DffBest, availableNew.On },
                { KeyShort.DffPB, availableNew.On },
                { KeyShort.DffBest_D_Bar, availableNew.On },
                { KeyShort.DffPB_D_Bar, availableNew.On },
                { KeyShort.Fuel_Bar, availableNew.On },
                { KeyShort.CurLpt, availableNew.On },
                { KeyShort.LastLpt, availableNew.On },
                { KeyShort.BestLpt, availableNew.On },
                { KeyShort.PBlpt, availableNew.On },
                { KeyShort.RaceTime, availableNew.On },
                { KeyShort.Elapsedtime, availableNew.On },
                { KeyShort.SysTime, availableNew.On },
                { KeyShort.Unit_Temp, availableNew.On },
                { KeyShort.Unit_SPD, availableNew.On },
                { KeyShort.Car, availableNew.On },
                { KeyShort.CarClass, availableNew.On },
                { KeyShort.LpsOnTrk, availableNew.On },
                { KeyShort.LpsInGame, availableNew.On },
                { KeyShort.FLTyretemp, availableNew.On },
                { KeyShort.FRTyretemp, availableNew.On },
                { KeyShort.RLTyretemp, availableNew.On },
                { KeyShort.RRTyretemp, availableNew.On },
                { KeyShort.Throttle_Bar, availableNew.On },
                { KeyShort.Brake_Bar, availableNew.On },
                { KeyShort.Clutch_Bar, availableNew.On },
                { KeyShort.Steering_D_Bar, availableNew.On }
            };
        }

        /// <summary>
        /// Holds the four lockup events, one per wheel, all set to On. The trailing comma after the
        /// last entry is legal C# and adds no element.
        /// </summary>
        public static Dictionary<LED_EventNew, availableNew> GetLEDDictionary()
        {
            return new Dictionary<LED_EventNew, availableNew>
            {
                { LED_EventNew.LockUp_FL, availableNew.On },
                { LED_EventNew.LockUp_FR, availableNew.On },
                { LED_EventNew.LockUp_RL, availableNew.On },
                { LED_EventNew.LockUp_RR, availableNew.On },

            };
        }

        /// <summary>
        /// Returns an empty table rather than null, so Count is 0 and TryGetValue or ContainsKey
        /// find no flag.
        /// </summary>
        public static Dictionary<FIA_Flags, availableNew> GetFlagDictionary()
        {
            return new Dictionary<FIA_Flags, availableNew>
            {
                
            };
        }
    }
}
