/*
 * Builds three fixed lookup tables: one maps KeyShort data keys to an availableNew level, one does
 * the same for LED_EventNew events and one for FIA_Flags values. Each method fills a new
 * Dictionary from a collection initializer and returns it. The class holds no state and needs no
 * setup, so its methods may be called in any order and any number of times. A key left out of a
 * table is simply absent. What that absence means is decided by the code that reads the returned
 * dictionary, not here.
 */
using Race_Hub_Scripts.Services.SimData;
using Race_Hub_Scripts.Services.SimData.TemporaryObjects;
using System.Collections.Generic;

namespace Assets.Race_Hub_Scripts.Services.Helpers.AvailableDataBySim
{
    /// <summary>
    /// Static and without fields, so there is nothing to initialise or reset, and each method is a
    /// pure factory. To support a new key, event or flag, add one line to the matching initializer.
    /// To change a level, edit the value next to the key. Each of the three tables is built on its
    /// own, so an entry added to one table has no effect on the other two.
    /// </summary>
    public static class pCARS_2_Available
    {
        /// <summary>
        /// This is useful to NOT send unwanted data and 
        /// without this you wont be able to select certain keys like empty or airtemp etc.
        /// </summary>
        public static Dictionary<KeyShort, availableNew> GetDataDictionary()
        {
            // The initializer calls Add for each pair, so listing the same KeyShort twice throws
            // ArgumentException at runtime, the first time this method runs, not at compile time.
            // Three levels appear. Most entries are availableNew.On. Nine car-related entries,
            // Kers through E_LapUsed_Bar, use CarDepending. Eleven entries, from FlTargDelt
            // through ClassBestS3, use SessionDepending. Every call returns a new dictionary, so a
            // caller may change its copy without affecting later callers. Each call also allocates
            // a full table of well over a hundred entries, so caching the result avoids rebuilding
            // it.
            return new Dictionary<KeyShort, availableNew>()
            {
                { KeyShort.SPD,                          availableNew.On },
                { KeyShort.Gear,                         availableNew.On },
                { KeyShort.RPM,                          availableNew.On },
                { KeyShort.Pos,                          availableNew.On },
                { KeyShort.Sect,                         availableNew.On },
                { KeyShort.Laps,                         availableNew.On },
                { KeyShort.BBias,                        availableNew.On },

                { KeyShort.RPM_Bar,                      availableNew.On },

                { KeyShort.Fuel,                         availableNew.On },
                { KeyShort.FlConsAVG,                    availableNew.On },
                { KeyShort.FlLpsLeft,                    availableNew.On },
                { KeyShort.FlLpsDelt,                    availableNew.On },

                { KeyShort.Fuel_Bar,                     availableNew.On },
                { KeyShort.FlLpsD_D_Bar,                 availableNew.On },

                { KeyShort.DffLast,                      availableNew.On },
                { KeyShort.DffBest,                      availableNew.On },
                { KeyShort.DffPB,                        availableNew.On },

                { KeyShort.RTDLead,                      availableNew.On },
                { KeyShort.RTDAhead,                     availableNew.On },
                { KeyShort.RTDBehind,                    availableNew.On },
                { KeyShort.RTDPlayer,                    availableNew.On },

                { KeyShort.DffBest_D_Bar,                availableNew.On },
                { KeyShort.DffPB_D_Bar,                  availableNew.On },
                { KeyShort.DffSB,                        availableNew.On },
                { KeyShort.DffSB_D_Bar,                  availableNew.On },

                { KeyShort.CurLpt,                       availableNew.On },
                { KeyShort.LastLpt,                      availableNew.On },
                { KeyShort.BestLpt,                      availableNew.On },
                { KeyShort.SBlpt,                        availableNew.On },
                { KeyShort.PBlpt,                        availableNew.On },

                { KeyShort.CurS1,                        availableNew.On },
                { KeyShort.CurS2,                        availableNew.On },
                { KeyShort.CurS3,                        availableNew.On },
                { KeyShort.LastS1,                       availableNew.On },
                { KeyShort.LastS2,                       availableNew.On },
                { KeyShort.LastS3,                       availableNew.On },
                { KeyShort.BestS1,                       availableNew.On },
                { KeyShort.BestS2,                       availableNew.On },
                { KeyShort.BestS3,                       availableNew.On },
                { KeyShort.SBS1,                         availableNew.On },
                { KeyShort.SBS2,                         availableNew.On },
                { KeyShort.SBS3,                         availableNew.On },
                { KeyShort.PBS1,                         availableNew.On },
                { KeyShort.PBS2,                         availableNew.On },
                { KeyShort.PBS3,                         availableNew.On },

                { KeyShort.RaceTime,                     availableNew.On },
                { KeyShort.Elapsedtime,                  availableNew.On },
                { KeyShort.TimeLeft,                     availableNew.On },
                { KeyShort.SysTime,                      availableNew.On },

                { KeyShort.Unit_Temp,                    availableNew.On },
                { KeyShort.Unit_SPD,                     availableNew.On },

                { KeyShort.Car,                          availableNew.On },
                { KeyShort.Name,                         availableNew.On },
                { KeyShort.CarClass,                     availableNew.On },
                { KeyShort.Track,                        availableNew.On },
                { KeyShort.Session,                      availableNew.On },

                { KeyShort.LpsOnTrk,                     availableNew.On },
                { KeyShort.LpsInGame,                    availableNew.On },

                { KeyShort.Compound,                     availableNew.On },
                { KeyShort.Wear_FL,                      availableNew.On },
                { KeyShort.Wear_FR,                      availableNew.On },
                { KeyShort.Wear_RL,                      availableNew.On },
                { KeyShort.Wear_RR,                      availableNew.On },

                { KeyShort.Wear_FL_Bar,                  availableNew.On },
                { KeyShort.Wear_FR_Bar,                  availableNew.On },
                { KeyShort.Wear_RL_Bar,                  availableNew.On },
                { KeyShort.Wear_RR_Bar,                  availableNew.On },

                { KeyShort.FLTyretemp,                   availableNew.On },
                { KeyShort.FRTyretemp,                   availableNew.On },
                { KeyShort.RLTyretemp,                   availableNew.On },
                { KeyShort.RRTyretemp,                   availableNew.On },

                { KeyShort.FLBrakeTemp,                  availableNew.On },
                { KeyShort.FRBrakeTemp,                  availableNew.On },
                { KeyShort.RLBrakeTemp,                  availableNew.On },
                { KeyShort.RRBrakeTemp,                  availableNew.On },

                { KeyShort.WaterTemp,                    availableNew.On },
                { KeyShort.OilTemp,                      availableNew.On },
                { KeyShort.AirTemp,                      availableNew.On },
                { KeyShort.TrackTemp,                    availableNew.On },

                { KeyShort.FLTyrePress,                  availableNew.On },
                { KeyShort.FRTyrePress,                  availableNew.On },
                { KeyShort.RLTyrePress,                  availableNew.On },
                { KeyShort.RRTyrePress,                  availableNew.On },
                { KeyShort.FuelPress,                    availableNew.On },
                { KeyShort.OilPress,                     availableNew.On },
                { KeyShort.WaterPress,                   availableNew.On },

                { KeyShort.Throttle_Bar,                 availableNew.On },
                { KeyShort.Brake_Bar,                    availableNew.On },
                { KeyShort.Clutch_Bar,                   availableNew.On },
                { KeyShort.Steering_D_Bar,               availableNew.On },

                { KeyShort.InvalidCurrentLap,            availableNew.On },
                { KeyShort.InvalidCurrentS1,             availableNew.On },
                { KeyShort.InvalidCurrentS2,             availableNew.On },
                { KeyShort.InvalidCurrentS3,             availableNew.On },

                { KeyShort.InvalidLastLap,               availableNew.On },
                { KeyShort.InvalidLastS1,                availableNew.On },
                { KeyShort.InvalidLastS2,                availableNew.On },
                { KeyShort.InvalidLastS3,                availableNew.On },

                { KeyShort.Kers ,                        availableNew.CarDepending },
                { KeyShort.Kers_Bar,                     availableNew.CarDepending },

                { KeyShort.Push2Pass,                    availableNew.CarDepending },

                { KeyShort.E_LapLeft ,                   availableNew.CarDepending },
                { KeyShort.E_LapUsed ,                   availableNew.CarDepending },
                { KeyShort.Bat_Lvl ,                     availableNew.CarDepending },
                { KeyShort.Bat_Lvl_Bar,                  availableNew.CarDepending },
                { KeyShort.E_LapLeft_Bar,                availableNew.CarDepending },
                { KeyShort.E_LapUsed_Bar,                availableNew.CarDepending },

                { KeyShort.FlTargDelt,                   availableNew.SessionDepending },
                { KeyShort.FlTargD_D_Bar,                availableNew.SessionDepending },

                { KeyShort.ClassPos,                     availableNew.SessionDepending },    
                { KeyShort.DeltaClassBest,               availableNew.SessionDepending },           
                { KeyShort.ClassBestLaptime,             availableNew.SessionDepending },       

                { KeyShort.ClassRTDLead,                 availableNew.SessionDepending },            
                { KeyShort.ClassRTDAhead,                availableNew.SessionDepending },           
                { KeyShort.ClassRTDBehind,               availableNew.SessionDepending },             

                { KeyShort.ClassBestS1,                  availableNew.SessionDepending },              
                { KeyShort.ClassBestS2,                  availableNew.SessionDepending },              
                { KeyShort.ClassBestS3,                  availableNew.SessionDepending },              
            };
        }

        /// <summary>
        /// Maps the seven LED_EventNew values listed here to availableNew.On. No event in this
        /// table uses CarDepending or SessionDepending. Reading a missing event through the
        /// dictionary indexer throws KeyNotFoundException, while TryGetValue returns false. Callers
        /// that may ask for events not listed here therefore need TryGetValue or ContainsKey.
        /// </summary>
        public static Dictionary<LED_EventNew, availableNew> GetLEDDictionary()
        {
            // The table holds one lock-up entry for each wheel (FL, FR, RL, RR), a single
            // ABS_Active entry, and the two entries Car_Left and Car_Right. As with the data
            // table, a repeated key makes Add throw when this method runs. Any LED_EventNew value
            // not listed here is absent from the result, not present with an Off-style level.
            return new Dictionary<LED_EventNew, availableNew>()
            {
                { LED_EventNew.LockUp_FL,   availableNew.On },                        
                { LED_EventNew.LockUp_FR,   availableNew.On },                       
                { LED_EventNew.LockUp_RL,   availableNew.On },                       
                { LED_EventNew.LockUp_RR,   availableNew.On },                       

                { LED_EventNew.ABS_Active,  availableNew.On },                  

                { LED_EventNew.Car_Left,    availableNew.On },                    
                { LED_EventNew.Car_Right,   availableNew.On },               
            };
        }

        /// <summary>
        /// Returns the availability of eight FIA_Flags values, all marked availableNew.On, so no
        /// flag in this table depends on the car or the session. Like the other two methods, it
        /// allocates a new dictionary on every call and keeps nothing between calls.
        /// </summary>
        public static Dictionary<FIA_Flags, availableNew> GetFlagDictionary()
        {
            // The entries run from GreenFlag to ChequeredFlag. DoubleYellow is a key of its own,
            // separate from YellowFlag, so a lookup of one says nothing about the other and each
            // must be checked separately. Any FIA_Flags member not listed here is missing from the
            // result, and reading it with the indexer throws KeyNotFoundException, as in the other
            // tables.
            return new Dictionary<FIA_Flags, availableNew>()
            {
                { FIA_Flags.GreenFlag,      availableNew.On },                  
                { FIA_Flags.BlueFlag,       availableNew.On },                 
                { FIA_Flags.YellowFlag,     availableNew.On },                 
                { FIA_Flags.DoubleYellow,   availableNew.On },                 
                { FIA_Flags.RedFlag,        availableNew.On },                 
                { FIA_Flags.BlackFlag,      availableNew.On },                 
                { FIA_Flags.WhiteFlag,      availableNew.On },                 
                { FIA_Flags.ChequeredFlag,  availableNew.On },              
            };
        }
    }
}
