/*
 * Builds three lookup tables that pair telemetry keys, LED events and flag types with an
 * availableNew value. Each table is a new Dictionary created on every call, so callers share no
 * state and there is no required call order. Most keys map to On. A few data keys map to
 * CarDepending or SessionDepending instead, so a consumer can tell a value that is always present
 * from one that only some cars or sessions provide. A key that is left out of a table has no entry
 * at all, which is different from having any availableNew value.
 */
using System.Collections.Generic;
using Race_Hub_Scripts.Services.SimData;
using Race_Hub_Scripts.Services.SimData.TemporaryObjects;

namespace Assets.Race_Hub_Scripts.Services.Helpers.AvailableDataBySim
{
    /// <summary>
    /// Static class with no fields. Its three methods are independent, and each one only builds and
    /// returns its own table. Adding or removing a supported item means editing the matching
    /// initializer below. No other member keeps a copy of the tables.
    /// </summary>
    public static class pCARS_Available
    {
        /// <summary>
        /// Returns the table for numeric and text telemetry keys. Values, bar values (the existing
        /// comments note the 0..1 range) and unit or session labels all map to On. The energy and
        /// hybrid keys, from Kers through E_LapUsed_Bar, map to CarDepending. The two fuel target
        /// keys map to SessionDepending. A KeyShort value that is not listed is absent from the
        /// table. A caller that reads such a key with the indexer gets a KeyNotFoundException,
        /// while TryGetValue returns false.
        /// </summary>
        public static Dictionary<KeyShort, availableNew> GetDataDictionary()
        {
           // The collection initializer calls Add for each pair. If the same KeyShort were listed
           // twice, building the table would throw ArgumentException on every call rather than
           // overwrite the earlier entry. Because a new instance is returned each time, a caller
           // that edits its copy does not change what the next caller receives.
           return new Dictionary<KeyShort, availableNew>()
            {
                //SIM DATA ..TYPE= available or not available or car depending 
                { KeyShort.SPD, availableNew.On },// SPD km/h 
                { KeyShort.Gear,availableNew.On },// gear 
                { KeyShort.RPM, availableNew.On }, // rpm 
                { KeyShort.Pos, availableNew.On },// pos 
                { KeyShort.Sect, availableNew.On},// Sect 
                { KeyShort.Laps,availableNew.On },// lap 
                { KeyShort.RPM_Bar, availableNew.On }, // everything on the 0..1 range
                { KeyShort.Fuel, availableNew.On},// fuel_level
                { KeyShort.FlConsAVG, availableNew.On},//l per 10km
                { KeyShort.FlLpsLeft,availableNew.On},// how many laps with fuel avg left
                { KeyShort.FlLpsDelt, availableNew.On},// delta saving last lap
                { KeyShort.Fuel_Bar, availableNew.On},
                { KeyShort.FlLpsD_D_Bar,availableNew.On},
                { KeyShort.DffLast, availableNew.On},
                { KeyShort.DffBest,availableNew.On},
                { KeyShort.DffPB,availableNew.On},
                { KeyShort.RTDLead,availableNew.On},// How much is the leader in front of the player on track
                { KeyShort.RTDAhead,availableNew.On},// How far is the car in front on track
                { KeyShort.RTDBehind,availableNew.On},// How far behind is the car behind on track
                { KeyShort.RTDPlayer,availableNew.On},// How far is the polayer/spectating player
                { KeyShort.DffBest_D_Bar,availableNew.On},
                { KeyShort.DffPB_D_Bar,availableNew.On},
                { KeyShort.DffSB,availableNew.On},
                { KeyShort.DffSB_D_Bar,availableNew.On},
                { KeyShort.CurLpt,availableNew.On},
                { KeyShort.LastLpt,availableNew.On},
                { KeyShort.BestLpt,availableNew.On},
                { KeyShort.SBlpt,availableNew.On},
                { KeyShort.PBlpt,availableNew.On},
                { KeyShort.CurS1,availableNew.On},
                { KeyShort.CurS2,availableNew.On},
                { KeyShort.CurS3,availableNew.On},
                { KeyShort.LastS1,availableNew.On},
                { KeyShort.LastS2,availableNew.On},
                { KeyShort.LastS3,availableNew.On},
                { KeyShort.BestS1,availableNew.On},
                { KeyShort.BestS2,availableNew.On},
                { KeyShort.BestS3,availableNew.On},
                { KeyShort.SBS1,availableNew.On},
                { KeyShort.SBS2,availableNew.On},
                { KeyShort.SBS3,availableNew.On},
                { KeyShort.PBS1,availableNew.On},
                { KeyShort.PBS2,availableNew.On},
                { KeyShort.PBS3,availableNew.On},// All 3 Personal Best Sectors
                { KeyShort.RaceTime, availableNew.On},// time remaining of race
                { KeyShort.Elapsedtime,availableNew.On},
                { KeyShort.TimeLeft,availableNew.On},
                { KeyShort.SysTime,availableNew.On},
                { KeyShort.Unit_Temp,availableNew.On},//C or F?
                { KeyShort.Unit_SPD,availableNew.On},//Km or miles
                { KeyShort.Session,availableNew.On},//like Quallifying etc
                { KeyShort.Track, availableNew.On},//name
                { KeyShort.Car,availableNew.On},//name
                { KeyShort.Name, availableNew.On},//name
                { KeyShort.CarClass,availableNew.On},
                { KeyShort.LpsOnTrk,availableNew.On},// how many players are on track
                { KeyShort.LpsInGame,availableNew.On},// how many player in the game
                { KeyShort.Wear_FL, availableNew.On}, // wear tyre WITHOUT DECIMALS
                { KeyShort.Wear_FR, availableNew.On},
                { KeyShort.Wear_RL, availableNew.On},
                { KeyShort.Wear_RR, availableNew.On},
                { KeyShort.Wear_FL_Bar,availableNew.On},
                { KeyShort.Wear_FR_Bar,availableNew.On},
                { KeyShort.Wear_RL_Bar, availableNew.On},
                { KeyShort.Wear_RR_Bar, availableNew.On},
                { KeyShort.FLTyretemp, availableNew.On}, //tyretemp
                { KeyShort.FRTyretemp, availableNew.On},
                { KeyShort.RLTyretemp, availableNew.On},
                { KeyShort.RRTyretemp, availableNew.On},
                { KeyShort.FLBrakeTemp, availableNew.On},
                { KeyShort.FRBrakeTemp, availableNew.On},
                { KeyShort.RLBrakeTemp, availableNew.On},
                { KeyShort.RRBrakeTemp,availableNew.On },
                { KeyShort.WaterTemp, availableNew.On},
                { KeyShort.OilTemp,availableNew.On},
                { KeyShort.AirTemp, availableNew.On },
                { KeyShort.TrackTemp, availableNew.On},
                { KeyShort.FLTyrePress, availableNew.On},
                { KeyShort.FRTyrePress, availableNew.On},
                { KeyShort.RLTyrePress, availableNew.On},
                { KeyShort.RRTyrePress, availableNew.On},
                { KeyShort.FuelPress,availableNew.On},
                { KeyShort.OilPress,availableNew.On},
                { KeyShort.WaterPress,availableNew.On},
                { KeyShort.Throttle_Bar,availableNew.On},
                { KeyShort.Brake_Bar,availableNew.On},
                { KeyShort.Clutch_Bar,availableNew.On},
                { KeyShort.Steering_D_Bar,availableNew.On},
                { KeyShort.InvalidCurrentLap,availableNew.On},
                { KeyShort.InvalidCurrentS1,availableNew.On},
                { KeyShort.InvalidCurrentS2,availableNew.On},
                { KeyShort.InvalidCurrentS3,availableNew.On},
                { KeyShort.InvalidLastLap,availableNew.On},
                { KeyShort.InvalidLastS1,availableNew.On},
                { KeyShort.InvalidLastS2,availableNew.On},
                { KeyShort.InvalidLastS3,availableNew.On},
                { KeyShort.Kers,availableNew.CarDepending},
                { KeyShort.Kers_Bar,availableNew.CarDepending},
                { KeyShort.Push2Pass,availableNew.CarDepending},
                { KeyShort.E_LapLeft,availableNew.CarDepending},
                { KeyShort.E_LapUsed,availableNew.CarDepending},
                { KeyShort.Bat_Lvl,availableNew.CarDepending},
                { KeyShort.Bat_Lvl_Bar,availableNew.CarDepending},
                { KeyShort.E_LapLeft_Bar,availableNew.CarDepending},
                { KeyShort.E_LapUsed_Bar,availableNew.CarDepending},
                { KeyShort.FlTargDelt,availableNew.SessionDepending},
                { KeyShort.FlTargD_D_Bar,availableNew.SessionDepending},

            };
        }

        /// <summary>
        /// Returns the table for LED-style events: pit limiter, a lockup for each wheel, ABS
        /// active, and cars to the left or right. Every entry here is On, so no LED event in this
        /// table depends on the car or session. Any LED_EventNew value that is not listed is simply
        /// absent.
        /// </summary>
        public static Dictionary<LED_EventNew, availableNew> GetLEDDictionary()
        {
            // The same rule applies as for the data table: a repeated LED_EventNew key would make
            // Add throw when the table is built.
            return new Dictionary<LED_EventNew, availableNew>()
            {
                { LED_EventNew.PitLimiter, availableNew.On },
                { LED_EventNew.LockUp_FL, availableNew.On },
                { LED_EventNew.LockUp_FR, availableNew.On },
                { LED_EventNew.LockUp_RL, availableNew.On },
                { LED_EventNew.LockUp_RR, availableNew.On },
                { LED_EventNew.ABS_Active, availableNew.On },
                { LED_EventNew.Car_Left, availableNew.On },
                { LED_EventNew.Car_Right, availableNew.On },
            };
        }

        /// <summary>
        /// Returns the table for race flags. Black, blue, yellow, double yellow, green, white and
        /// chequered are listed, and each one is On. Any FIA_Flags value that is not listed has no
        /// entry. A caller should use TryGetValue or ContainsKey when asking about such a flag.
        /// </summary>
        public static Dictionary<FIA_Flags, availableNew> GetFlagDictionary()
        {
            // A new dictionary is built on each call, so a caller may change the result freely. A
            // repeated FIA_Flags key would throw ArgumentException here.
            return new Dictionary<FIA_Flags, availableNew>()
            {
                { FIA_Flags.BlackFlag, availableNew.On },
                { FIA_Flags.BlueFlag, availableNew.On },
                { FIA_Flags.YellowFlag, availableNew.On },
                { FIA_Flags.DoubleYellow, availableNew.On },
                { FIA_Flags.GreenFlag, availableNew.On },
                { FIA_Flags.WhiteFlag, availableNew.On },
                { FIA_Flags.ChequeredFlag, availableNew.On },
            };
        }
    }
}
