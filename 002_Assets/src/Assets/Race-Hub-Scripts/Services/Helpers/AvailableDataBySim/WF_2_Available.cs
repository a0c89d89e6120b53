/*
 * Declares which telemetry values, LED events and race flags are available for WF_2. It does this
 * with three static lookup tables, keyed by KeyShort, LED_EventNew and FIA_Flags, each mapping a
 * key to an availableNew value. Every method builds and returns a new Dictionary on each call, so
 * callers share no state, and a caller that edits its copy changes nothing elsewhere. The three
 * methods do not depend on each other and can be called in any order.
 */
using Race_Hub_Scripts.Services.SimData.TemporaryObjects;
using System.Collections.Generic;
using Race_Hub_Scripts.Services.SimData;

namespace Assets.Race_Hub_Scripts.Services.Helpers.AvailableDataBySim
{
    public static class WF_2_Available
    {
        /// <summary>
        /// Every entry maps to either On or SessionDepending. The first block holds values marked
        /// On, such as speed, gear, pedal bars and session info. The later blocks hold lap-time
        /// deltas, lap times and sector times, all marked SessionDepending.
        /// </summary>
        public static Dictionary<KeyShort, availableNew> GetDataDictionary()
        {
            // This uses the indexer form of initializer, which assigns entries one at a time. A
            // key written twice keeps its last value instead of throwing the ArgumentException
            // that Add would raise. CurLpt, LastLpt, BestLpt, SBlpt and PBlpt each appear twice,
            // both times as SessionDepending, so the dictionary ends up holding each of them once
            // with that value.
            return new Dictionary<KeyShort, availableNew>
            {
                [KeyShort.Bat_Lvl] = availableNew.On,
                [KeyShort.Bat_Lvl_Bar] = availableNew.On,
                [KeyShort.SPD] = availableNew.On,
                [KeyShort.Gear] = availableNew.On,
                [KeyShort.RPM] = availableNew.On,
                [KeyShort.Pos] = availableNew.On,
                [KeyShort.Sect] = availableNew.On,
                [KeyShort.Laps] = availableNew.On,
                [KeyShort.RPM_Bar] = availableNew.On,
                [KeyShort.ABS] = availableNew.On,
                [KeyShort.TC] = availableNew.On,
                [KeyShort.StbltyAss] = availableNew.On,
                [KeyShort.RaceTime] = availableNew.On,
                [KeyShort.Elapsedtime] = availableNew.On,
                [KeyShort.TimeLeft] = availableNew.On,
                [KeyShort.SysTime] = availableNew.On,
                [KeyShort.Unit_Temp] = availableNew.On,
                [KeyShort.Unit_SPD] = availableNew.On,
                [KeyShort.WaterTemp] = availableNew.On,
                [KeyShort.OilPress] = availableNew.On,
                [KeyShort.Session] = availableNew.On,
                [KeyShort.Track] = availableNew.On,
                [KeyShort.Car] = availableNew.On,
                [KeyShort.LpsOnTrk] = availableNew.On,
                [KeyShort.LpsInGame] = availableNew.On,
                [KeyShort.Throttle_Bar] = availableNew.On,
                [KeyShort.Brake_Bar] = availableNew.On,
                [KeyShort.Clutch_Bar] = availableNew.On,
                [KeyShort.Steering_D_Bar] = availableNew.On,

                [KeyShort.DffBest] = availableNew.SessionDepending,
                [KeyShort.DffPB] = availableNew.SessionDepending,
                [KeyShort.RTDLead] = availableNew.SessionDepending,
                [KeyShort.RTDAhead] = availableNew.SessionDepending,
                [KeyShort.RTDBehind] = availableNew.SessionDepending,
                [KeyShort.DffBest_D_Bar] = availableNew.SessionDepending,
                [KeyShort.DffPB_D_Bar] = availableNew.SessionDepending,
                [KeyShort.DffSB] = availableNew.SessionDepending,
                [KeyShort.DffSB_D_Bar] = availableNew.SessionDepending,

                [KeyShort.CurLpt] = availableNew.SessionDepending,
                [KeyShort.LastLpt] = availableNew.SessionDepending,
                [KeyShort.BestLpt] = availableNew.SessionDepending,
                [KeyShort.SBlpt] = availableNew.SessionDepending,
                [KeyShort.PBlpt] = availableNew.SessionDepending,
                [KeyShort.CurLpt] = availableNew.SessionDepending,
                [KeyShort.LastLpt] = availableNew.SessionDepending,
                [KeyShort.BestLpt] = availableNew.SessionDepending,
                [KeyShort.SBlpt] = availableNew.SessionDepending,
                [KeyShort.PBlpt] = availableNew.SessionDepending,

                [KeyShort.CurS1] = availableNew.SessionDepending,
                [KeyShort.CurS2] = availableNew.SessionDepending,
                [KeyShort.CurS3] = availableNew.SessionDepending,
                [KeyShort.LastS1] = availableNew.SessionDepending,
                [KeyShort.LastS2] = availableNew.SessionDepending,
                [KeyShort.LastS3] = availableNew.SessionDepending,
                [KeyShort.BestS1] = availableNew.SessionDepending,
                [KeyShort.BestS2] = availableNew.SessionDepending,
                [KeyShort.BestS3] = availableNew.SessionDepending,
                [KeyShort.SBS1] = availableNew.SessionDepending,
                [KeyShort.SBS2] = availableNew.SessionDepending,
                [KeyShort.SBS3] = availableNew.SessionDepending,
                [KeyShort.PBS1] = availableNew.SessionDepending,
                [KeyShort.PBS2] = availableNew.SessionDepending,
                [KeyShort.PBS3] = availableNew.SessionDepending
            };
        }

        /// <summary>
        /// Returns eight LED events, all marked On: OSP, the ABS, TC and ESP activity events, and a
        /// lock-up event for each of the four wheels.
        /// </summary>
        public static Dictionary<LED_EventNew, availableNew> GetLEDDictionary()
        {
            // Entries here go through Add, so a repeated key would throw ArgumentException when
            // this method runs, not at compile time.
            return new Dictionary<LED_EventNew, availableNew>
            {
                { LED_EventNew.OSP, availableNew.On },
                { LED_EventNew.ABS_Active, availableNew.On },
                { LED_EventNew.TC_Active, availableNew.On },
                { LED_EventNew.ESP_Active, availableNew.On },
                { LED_EventNew.LockUp_FL, availableNew.On },
                { LED_EventNew.LockUp_FR, availableNew.On },
                { LED_EventNew.LockUp_RL, availableNew.On },
                { LED_EventNew.LockUp_RR, availableNew.On }
            };
        }

        /// <summary>
        /// Only green, white and chequered flags are listed. For any other FIA_Flags member, an
        /// indexer lookup throws KeyNotFoundException, while TryGetValue returns false.
        /// </summary>
        public static Dictionary<FIA_Flags, availableNew> GetFlagDictionary()
        {
            return new Dictionary<FIA_Flags, availableNew>
            {
                { FIA_Flags.GreenFlag, availableNew.On },
                { FIA_Flags.WhiteFlag, availableNew.On },
                { FIA_Flags.ChequeredFlag, availableNew.On }
            };
        }
    }
}
