/*
 * Declares which dashboard values, LED events and race flags this sim supports, and under what
 * condition, as three lookup tables keyed by enum value. Each static method builds and returns a
 * new dictionary on every call. No state is shared between calls or callers, and the three methods
 * can be called in any order. The tables hold no logic. Every entry is a fixed availableNew value:
 * On, CarDepending or SessionDepending. Anything that needs per-sim availability reads these
 * tables; no computation happens here.
 */
using System.Collections.Generic;
using Race_Hub_Scripts.Services.SimData.TemporaryObjects;
using LED_Event = Race_Hub_Scripts.Services.SimData.LED_EventNew;
using KeyShort = Race_Hub_Scripts.Services.SimData.KeyShort;
using FIA_Flags = Race_Hub_Scripts.Services.SimData.FIA_Flags;

namespace Assets.Race_Hub_Scripts.Services.Helpers.AvailableDataBySim
{
    /// <summary>
    /// A static class with no fields. Its whole content is the three table builders below, so it is
    /// used without an instance and carries nothing from one call to the next.
    /// </summary>
    public static class AMS_2_Available
    {
        /// <summary>
        /// Builds the availability table for dashboard data keys. A KeyShort member missing from
        /// this table has no entry at all: TryGetValue on it returns false and the indexer throws
        /// KeyNotFoundException. Listing a key here is therefore what makes it known to whoever
        /// reads the table.
        /// </summary>
        public static Dictionary<KeyShort, availableNew> GetDataDictionary()
        {
            // The collection initializer calls Add once per pair, in order. A KeyShort listed
            // twice therefore throws ArgumentException when this method runs, not at compile time,
            // so keep each key once when adding entries. Most entries are On. The nine keys from
            // Kers through E_LapUsed_Bar are CarDepending. The eleven keys from FlTargDelt through
            // ClassBestS3 are SessionDepending.
            return new Dictionary<KeyShort, availableNew>
            {
                //DashData
                { KeyShort.SPD, availableNew.On }, //SPD
                { KeyShort.Gear, availableNew.On }, //Gear
                { KeyShort.RPM, availableNew.On },//RPM           
                { KeyShort.Pos, availableNew.On },//Pos
                { KeyShort.Sect, availableNew.On },//Sect
                { KeyShort.Laps, availableNew.On },//Laps
                { KeyShort.BBias, availableNew.On },//BBias
                { KeyShort.RPM_Bar, availableNew.On },//RPM_Bar


                //Delta , AVGcons , Laps to go etc...
                { KeyShort.Fuel, availableNew.On },//Fuel
                { KeyShort.FlConsAVG, availableNew.On },//Fuel_Cons_AVG
                { KeyShort.FlLpsLeft, availableNew.On },//Fuel_Laps_Left
                { KeyShort.FlLpsDelt, availableNew.On },//Fuel_Laps_Delta
                { KeyShort.Fuel_Bar, availableNew.On },//Fuel_Bar
                { KeyShort.FlLpsD_D_Bar, availableNew.On },//Fuel_Laps_Delta_D_Bar


                { KeyShort.DffLast, availableNew.On },//Diff_Last_Lap
                { KeyShort.DffBest, availableNew.On },//Diff_Best_Lap
                { KeyShort.DffPB, availableNew.On },//Diff_PB
                { KeyShort.RTDLead, availableNew.On },//RTD_Leader
                { KeyShort.RTDAhead, availableNew.On },//RTD_Ahead
                { KeyShort.RTDBehind, availableNew.On },//RTD_Behind
                { KeyShort.RTDPlayer, availableNew.On },//RTD_Player
                { KeyShort.DffBest_D_Bar, availableNew.On },//Diff_Best_Lap_D_Bar
                { KeyShort.DffPB_D_Bar, availableNew.On },//Diff_PB_D_Bar
                { KeyShort.DffSB, availableNew.On },//Diff_SB
                { KeyShort.DffSB_D_Bar, availableNew.On },//Diff_SB_D_Bar

                //Cur , last , best Lap Times
                { KeyShort.CurLpt, availableNew.On }, //Cur_Lap
                { KeyShort.LastLpt, availableNew.On }, //Last_Lap
                { KeyShort.BestLpt, availableNew.On }, //Best_Lap
                { KeyShort.SBlpt, availableNew.On }, //SB_Lap
                { KeyShort.PBlpt, availableNew.On }, //PB_Lap

                //Sectors
                { KeyShort.CurS1, availableNew.On }, //Cur_S1
                { KeyShort.CurS2, availableNew.On }, //Cur_S2
                { KeyShort.CurS3, availableNew.On }, //Cur_S3
                { KeyShort.LastS1, availableNew.On }, //Last_S1
                { KeyShort.LastS2, availableNew.On }, //Last_S2
                { KeyShort.LastS3, availableNew.On }, //Last_S3

                { KeyShort.BestS1, availableNew.On }, //Best_S1
                { KeyShort.BestS2, availableNew.On }, //Best_S2
                { KeyShort.BestS3, availableNew.On }, //Best_S3
                { KeyShort.SBS1, availableNew.On }, //SB_S1
                { KeyShort.SBS2, availableNew.On }, //SB_S2
                { KeyShort.SBS3, availableNew.On }, //SB_S3
                { KeyShort.PBS1, availableNew.On }, //PB_S1
                { KeyShort.PBS2, availableNew.On }, //PB_S2
                { KeyShort.PBS3, availableNew.On }, //PB_S3

                //Systems
                { KeyShort.RaceTime, availableNew.On },//RaceTime
                { KeyShort.Elapsedtime, availableNew.On },//Elapsedtime
                { KeyShort.TimeLeft, availableNew.On },//TimeLeft
                { KeyShort.SysTime, availableNew.On },//SysTime

                //Setup Settings
                { KeyShort.Unit_Temp, availableNew.On },//Unit_Temp
                { KeyShort.Unit_SPD, availableNew.On },//Unit_SPD

                //Session Info
                { KeyShort.Car, availableNew.On },//Car
                { KeyShort.Name, availableNew.On },//Drivers Name
                { KeyShort.CarClass, availableNew.On }, //CarClass
                { KeyShort.Track, availableNew.On }, //Track
                { KeyShort.Session, availableNew.On }, //Session

                //Car and Drivers values
                { KeyShort.LpsOnTrk, availableNew.On }, //LapsAllCars On Track
                { KeyShort.LpsInGame, availableNew.On }, //LapsInGame
                { KeyShort.Compound, availableNew.On }, //Tyre Compound

                //Tyre profile
                { KeyShort.Wear_FL, availableNew.On }, //Wear_FL
                { KeyShort.Wear_FR, availableNew.On }, //Wear_FR
                { KeyShort.Wear_RL, availableNew.On }, //Wear_RL
                { KeyShort.Wear_RR, availableNew.On }, //Wear_RR
                { KeyShort.Wear_FL_Bar, availableNew.On }, //Wear_FL_Bar
                { KeyShort.Wear_FR_Bar, availableNew.On }, //Wear_FR_Bar
                { KeyShort.Wear_RL_Bar, availableNew.On }, //Wear_RL_Bar
                { KeyShort.Wear_RR_Bar, availableNew.On }, //Wear_RR_Bar

                //Temps Sensors
                { KeyShort.FLTyretemp, availableNew.On }, //FLTyreTemp
                { KeyShort.FRTyretemp, availableNew.On }, //FRTyreTemp
                { KeyShort.RLTyretemp, availableNew.On }, //RLTyreTemp
                { KeyShort.RRTyretemp, availableNew.On }, //RRTyreTemp
                { KeyShort.FLBrakeTemp, availableNew.On }, //FLBrakeTemp
                { KeyShort.FRBrakeTemp, availableNew.On }, //FRBrakeTemp
                { KeyShort.RLBrakeTemp, availableNew.On }, //RLBrakeTemp
                { KeyShort.RRBrakeTemp, availableNew.On }, //RRBrakeTemp
                { KeyShort.WaterTemp, availableNew.On }, //WaterTemp
                { KeyShort.OilTemp, availableNew.On }, //OilTemp
                { KeyShort.AirTemp, availableNew.On }, //AirTemp
                { KeyShort.TrackTemp, availableNew.On }, //TrackTemp

                //Pressure Sensors
                { KeyShort.FLTyrePress, availableNew.On }, //FLTyrePress
                { KeyShort.FRTyrePress, availableNew.On }, //FRTyrePress
                { KeyShort.RLTyrePress, availableNew.On }, //RLTyrePress
                { KeyShort.RRTyrePress, availableNew.On }, //RRTyrePress
                { KeyShort.FuelPress, availableNew.On }, //FuelPress
                { KeyShort.OilPress, availableNew.On }, //OilPress
                { KeyShort.WaterPress, availableNew.On }, //WaterPress

                //Gamepad Values
                { KeyShort.Throttle_Bar, availableNew.On }, //Throttle_Bar
                { KeyShort.Brake_Bar, availableNew.On }, //Brake_Bar
                { KeyShort.Clutch_Bar, availableNew.On }, //Clutch_Bar

                //SteeringWheelBar
                { KeyShort.Steering_D_Bar, availableNew.On }, //Steering_D_Bar

                //Invalid
                { KeyShort.InvalidCurrentLap, availableNew.On }, //InvalidCurrentLap
                { KeyShort.InvalidCurrentS1, availableNew.On }, //InvalidCurrentS1
                { KeyShort.InvalidCurrentS2, availableNew.On }, //InvalidCurrentS2
                { KeyShort.InvalidCurrentS3, availableNew.On }, //InvalidCurrentS3
                { KeyShort.InvalidLastLap, availableNew.On }, //InvalidLastLap
                { KeyShort.InvalidLastS1, availableNew.On }, //InvalidLastS1
                { KeyShort.InvalidLastS2, availableNew.On }, //InvalidLastS2
                { KeyShort.InvalidLastS3, availableNew.On }, //InvalidLastS3

                //Car Variables
                { KeyShort.Kers, availableNew.CarDepending  }, //Kers
                { KeyShort.Kers_Bar, availableNew.CarDepending }, //Kers_Bar
                { KeyShort.Push2Pass, availableNew.CarDepending }, //Push2Pass           
                { KeyShort.E_LapLeft, availableNew.CarDepending }, //ELapLeft
                { KeyShort.E_LapUsed, availableNew.CarDepending },//EuseSingleLap

                { KeyShort.Bat_Lvl, availableNew.CarDepending },//Bat_Lvl
                { KeyShort.Bat_Lvl_Bar, availableNew.CarDepending },//Bat_Lvl_Bar
                { KeyShort.E_LapLeft_Bar, availableNew.CarDepending }, //ELapLeft_Bar
                { KeyShort.E_LapUsed_Bar, availableNew.CarDepending }, //EuseSingleLap_Bar

                //Session Dependend
                { KeyShort.FlTargDelt, availableNew.SessionDepending }, //FlTargDelt
                { KeyShort.FlTargD_D_Bar, availableNew.SessionDepending }, //FlTargDelt_D_Bar

                //Timing+
                { KeyShort.ClassPos, availableNew.SessionDepending },//ClassPos
                { KeyShort.DeltaClassBest, availableNew.SessionDepending },//DeltaClassBest
                { KeyShort.ClassBestLaptime, availableNew.SessionDepending },//ClassBestLaptime


                { KeyShort.ClassRTDLead, availableNew.SessionDepending },//ClassRTD_Leader
                { KeyShort.ClassRTDAhead, availableNew.SessionDepending },//ClassRTD_Ahead
                { KeyShort.ClassRTDBehind, availableNew.SessionDepending },//ClassRTD_Behind

                { KeyShort.ClassBestS1, availableNew.SessionDepending }, //ClassBestS1
                { KeyShort.ClassBestS2, availableNew.SessionDepending }, //ClassBestS2
                { KeyShort.ClassBestS3, availableNew.SessionDepending }, //ClassBestS3
            };
        }

        /// <summary>
        /// Builds the availability table for LED events. All eight of its entries are On: the pit
        /// limiter, a lock-up event for each of the four wheels, ABS active, and car left and car
        /// right. None of them is marked CarDepending or SessionDepending.
        /// </summary>
        public static Dictionary<LED_Event, availableNew> GetLEDDictionary()
        {
            // LED_Event is the alias declared at the top for LED_EventNew, so these keys are
            // LED_EventNew members. As in the data table, a repeated key would throw
            // ArgumentException at run time, and an event left out has no entry rather than an Off
            // value.
            return new Dictionary<LED_Event, availableNew>
            {
                { LED_Event.PitLimiter, availableNew.On  },
                { LED_Event.LockUp_FL, availableNew.On  },
                { LED_Event.LockUp_FR, availableNew.On  },
                { LED_Event.LockUp_RL, availableNew.On  },
                { LED_Event.LockUp_RR, availableNew.On  },
                { LED_Event.ABS_Active, availableNew.On  },
                { LED_Event.Car_Left, availableNew.On  },
                { LED_Event.Car_Right, availableNew.On  },
            };
        }

        /// <summary>
        /// Builds the availability table for race flags. All eight entries, from GreenFlag through
        /// ChequeredFlag and including DoubleYellow, are On, with no car or session condition
        /// attached to any of them.
        /// </summary>
        public static Dictionary<FIA_Flags, availableNew> GetFlagDictionary()
        {
            // A new dictionary is returned on every call, and it is a plain mutable Dictionary. A
            // caller that removes, adds or changes an entry affects only its own copy, and the
            // next call to this method again yields the full list of eight flags, all On.
            return new Dictionary<FIA_Flags, availableNew>
            {
                { FIA_Flags.GreenFlag, availableNew.On },
                { FIA_Flags.BlueFlag, availableNew.On },
                { FIA_Flags.YellowFlag, availableNew.On },
                { FIA_Flags.DoubleYellow, availableNew.On },
                { FIA_Flags.RedFlag, availableNew.On },
                { FIA_Flags.BlackFlag, availableNew.On },
                { FIA_Flags.WhiteFlag, availableNew.On },
                { FIA_Flags.ChequeredFlag, availableNew.On }
            };
        }
    }
}
