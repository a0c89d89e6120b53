/*
 * Records which display values, LED events and flags are available for one simulator, as three
 * tables that map enum values to an availability state. Each of the three static methods builds
 * and returns a new dictionary on every call, so they share no state and can be called in any
 * order. Nearly every entry is marked On. The only exceptions are the two fuel-target entries in
 * the data table, which are marked SessionDepending.
 */
using Race_Hub_Scripts.Services.SimData;
using System.Collections.Generic;
using Race_Hub_Scripts.Services.SimData.TemporaryObjects;

namespace Assets.Race_Hub_Scripts.Services.Helpers.AvailableDataBySim
{
    /// <summary>
    /// Static holder with no fields. The tables exist only as literals inside the method bodies, so
    /// changing what is available means editing the entries below.
    /// </summary>
    public static class rFactor_Available
    {
        /// <summary>
        /// Returns the availability table for display values keyed by KeyShort. Each caller gets
        /// its own fresh instance, so adding or removing entries in a returned dictionary does not
        /// affect the result of later calls.
        /// </summary>
        public static Dictionary<KeyShort, availableNew> GetDataDictionary()
        {
            // The collection initializer calls Add for each pair, so listing the same KeyShort
            // twice would throw ArgumentException when this method runs, not at compile time.
            // KeyShort values not listed here are absent from the result, and reading one through
            // the indexer throws KeyNotFoundException, so ContainsKey or TryGetValue is needed to
            // tell them apart from listed keys. FlTargDelt and FlTargD_D_Bar are the two entries
            // marked SessionDepending rather than On.
            return new Dictionary<KeyShort, availableNew>()
            {
                { KeyShort.SPD, availableNew.On },
                { KeyShort.Gear, availableNew.On  },
                { KeyShort.RPM,  availableNew.On  },
                { KeyShort.Pos,  availableNew.On },
                { KeyShort.Sect,  availableNew.On },
                { KeyShort.Laps,  availableNew.On },
                { KeyShort.RPM_Bar,  availableNew.On },
                { KeyShort.Fuel,  availableNew.On },
                { KeyShort.FlConsAVG,  availableNew.On },
                { KeyShort.FlLpsLeft,  availableNew.On },
                { KeyShort.FlLpsDelt,  availableNew.On },
                { KeyShort.FlLpsD_D_Bar,  availableNew.On },
                { KeyShort.DffLast,  availableNew.On },
                { KeyShort.DffBest,  availableNew.On },
                { KeyShort.DffPB,  availableNew.On },
                { KeyShort.RTDLead,  availableNew.On },
                { KeyShort.RTDAhead,  availableNew.On },
                { KeyShort.RTDBehind,  availableNew.On },
                { KeyShort.RTDPlayer,  availableNew.On },
                { KeyShort.DffBest_D_Bar,  availableNew.On },
                { KeyShort.DffPB_D_Bar,  availableNew.On },
                { KeyShort.DffSB,  availableNew.On },
                { KeyShort.DffSB_D_Bar,  availableNew.On },
                { KeyShort.CurLpt,  availableNew.On },
                { KeyShort.LastLpt,  availableNew.On },
                { KeyShort.BestLpt,  availableNew.On },
                { KeyShort.SBlpt,  availableNew.On },
                { KeyShort.PBlpt,  availableNew.On },
                { KeyShort.CurS1,  availableNew.On },
                { KeyShort.CurS2,  availableNew.On },
                { KeyShort.CurS3,  availableNew.On },
                { KeyShort.LastS1,  availableNew.On },
                { KeyShort.LastS2,  availableNew.On },
                { KeyShort.LastS3,  availableNew.On },
                { KeyShort.BestS1,  availableNew.On },
                { KeyShort.BestS2,  availableNew.On },
                { KeyShort.BestS3,  availableNew.On },
                { KeyShort.SBS1,  availableNew.On },
                { KeyShort.SBS2,  availableNew.On },
                { KeyShort.SBS3,  availableNew.On },
                { KeyShort.PBS1,  availableNew.On },
                { KeyShort.PBS2,  availableNew.On },
                { KeyShort.PBS3,  availableNew.On },
                { KeyShort.RaceTime,  availableNew.On },
                { KeyShort.Elapsedtime,  availableNew.On },
                { KeyShort.TimeLeft,  availableNew.On },
                { KeyShort.SysTime,  availableNew.On },
                { KeyShort.Unit_Temp,  availableNew.On },
                { KeyShort.Unit_SPD,  availableNew.On },
                { KeyShort.Session,  availableNew.On },
                { KeyShort.Track,  availableNew.On },
                { KeyShort.Car,  availableNew.On },
                { KeyShort.Name,  availableNew.On },
                { KeyShort.CarClass,  availableNew.On },
                { KeyShort.LpsOnTrk,  availableNew.On },
                { KeyShort.LpsInGame,  availableNew.On },
                { KeyShort.Wear_FL,  availableNew.On },
                { KeyShort.Wear_FR,  availableNew.On },
                { KeyShort.Wear_RL,  availableNew.On },
                { KeyShort.Wear_RR,  availableNew.On },
                { KeyShort.Wear_FL_Bar,  availableNew.On },
                { KeyShort.Wear_FR_Bar,  availableNew.On },
                { KeyShort.Wear_RL_Bar,  availableNew.On },
                { KeyShort.Wear_RR_Bar,  availableNew.On },
                { KeyShort.FLTyretemp,  availableNew.On },
                { KeyShort.FRTyretemp,  availableNew.On },
                { KeyShort.RLTyretemp,  availableNew.On },
                { KeyShort.RRTyretemp,  availableNew.On },
                { KeyShort.FL_TyreTemp_Outside,  availableNew.On },
                { KeyShort.FR_TyreTemp_Outside,  availableNew.On },
                { KeyShort.RL_TyreTemp_Outside,  availableNew.On },
                { KeyShort.RR_TyreTemp_Outside,  availableNew.On },
                { KeyShort.FL_TyreTemp_Inside,  availableNew.On },
                { KeyShort.FR_TyreTemp_Inside,  availableNew.On },
                { KeyShort.RL_TyreTemp_Inside,  availableNew.On },
                { KeyShort.RR_TyreTemp_Inside,  availableNew.On },
                { KeyShort.FLBrakeTemp,  availableNew.On },
                { KeyShort.FRBrakeTemp,  availableNew.On },
                { KeyShort.RLBrakeTemp,  availableNew.On },
                { KeyShort.RRBrakeTemp,  availableNew.On },
                { KeyShort.WaterTemp,  availableNew.On },
                { KeyShort.OilTemp,  availableNew.On },
                { KeyShort.FLTyrePress,  availableNew.On },
                { KeyShort.FRTyrePress,  availableNew.On },
                { KeyShort.RLTyrePress,  availableNew.On },
                { KeyShort.RRTyrePress,  availableNew.On },
                { KeyShort.Throttle_Bar,  availableNew.On },
                { KeyShort.Brake_Bar,  availableNew.On },
                { KeyShort.Clutch_Bar,  availableNew.On },
                { KeyShort.Steering_D_Bar,  availableNew.On },
                { KeyShort.FlTargDelt,  availableNew.SessionDepending },
                { KeyShort.FlTargD_D_Bar,  availableNew.SessionDepending },
            };
        }

        /// <summary>
        /// Returns a new table of the LED events treated as available. It has six entries, all On:
        /// the four per-wheel lock-ups plus the car-left and car-right events.
        /// </summary>
        public static Dictionary<LED_EventNew, availableNew> GetLEDDictionary()
        {
            // As in the data table, a repeated LED_EventNew key here would make Add throw at
            // runtime, and any event left out cannot be read through the indexer.
            return new Dictionary<LED_EventNew, availableNew>()
            {
                { LED_EventNew.LockUp_FL, availableNew.On  },
                { LED_EventNew.LockUp_FR, availableNew.On  },
                { LED_EventNew.LockUp_RL, availableNew.On  },
                { LED_EventNew.LockUp_RR, availableNew.On  },
                { LED_EventNew.Car_Left, availableNew.On  },
                { LED_EventNew.Car_Right, availableNew.On  },
            };
        }

        /// <summary>
        /// Returns a new table of supported FIA flags. Only YellowFlag and SafetyCar are listed,
        /// both On, so every other FIA_Flags value is missing from the result.
        /// </summary>
        public static Dictionary<FIA_Flags, availableNew> GetFlagDictionary()
        {

            // Indexing the returned dictionary with a flag outside these two throws
            // KeyNotFoundException, so lookups of arbitrary flags need TryGetValue or ContainsKey.
            return new Dictionary<FIA_Flags, availableNew>()
            {
                { FIA_Flags.YellowFlag, availableNew.On },
                { FIA_Flags.SafetyCar, availableNew.On },
            };
        }
    }
}
