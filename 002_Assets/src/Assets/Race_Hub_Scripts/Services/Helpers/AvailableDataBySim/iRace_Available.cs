/*
 * Builds three lookup tables that map KeyShort, LED_EventNew and FIA_Flags values to an
 * availableNew state: On, CarDepending, SessionDepending or TrackDepending. The three static
 * methods share no state and need no call order, and each call allocates and returns a new
 * dictionary. In GetDataDictionary the order of the statements matters. Every write goes through
 * the indexer, so when a key is written more than once the last write decides its value. The
 * trailing loop fills whole numeric ranges of KeyShort rather than named members.
 */
using System.Collections.Generic;
using Race_Hub_Scripts.Services.SimData.TemporaryObjects;
using Race_Hub_Scripts.Services.SimData;

namespace Assets.Race_Hub_Scripts.Services.Helpers.AvailableDataBySim
{
    /// <summary>
    /// The class has no fields, so its methods can be called any number of times in any order. A
    /// caller that edits a returned dictionary does not change what later calls return.
    /// </summary>
    public static class iRace_Available
    {
        /// <summary>
        /// Fills the map with named entries first and then with numeric ranges in a loop. Because
        /// each indexer assignment replaces any earlier value for the same key, the returned state
        /// of a key is whichever write to it comes last in this method.
        /// </summary>
        public static Dictionary<KeyShort, availableNew> GetDataDictionary()
        {
            // Writing through the indexer rather than calling Add is what lets a key be set twice
            // without an ArgumentException.
            var d = new Dictionary<KeyShort, availableNew>();
            d[KeyShort.SPD] = availableNew.On;
            d[KeyShort.Gear] = availableNew.On;
            d[KeyShort.RPM] = availableNew.On;
            d[KeyShort.Pos] = availableNew.On;
            d[KeyShort.Sect] = availableNew.On;
            d[KeyShort.Laps] = availableNew.On;
            d[KeyShort.RPM_Bar] = availableNew.On;
            d[KeyShort.Fuel] = availableNew.On;
            d[KeyShort.FlConsAVG] = availableNew.On;
            d[KeyShort.FlLpsLeft] = availableNew.On;
            d[KeyShort.FlLpsDelt] = availableNew.On;
            d[KeyShort.Fuel_Bar] = availableNew.On;
            d[KeyShort.FlLpsD_D_Bar] = availableNew.On;
            d[KeyShort.DffLast] = availableNew.On;
            d[KeyShort.DffBest] = availableNew.On;
            d[KeyShort.DffPB] = availableNew.On;
            // DffSB is written again further down as SessionDepending, which replaces this On, so
            // the returned map holds SessionDepending for it.
            d[KeyShort.DffSB] = availableNew.On;
            d[KeyShort.RTDLead] = availableNew.On;
            d[KeyShort.RTDAhead] = availableNew.On;
            d[KeyShort.RTDBehind] = availableNew.On;
            d[KeyShort.RTDPlayer] = availableNew.On;
            d[KeyShort.DffBest_D_Bar] = availableNew.On;
            d[KeyShort.DffPB_D_Bar] = availableNew.On;
            // Like DffSB, this key is overwritten further down, and the map returns
            // SessionDepending for it.
            d[KeyShort.DffSB_D_Bar] = availableNew.On;
            d[KeyShort.CurLpt] = availableNew.On;
            d[KeyShort.LastLpt] = availableNew.On;
            d[KeyShort.BestLpt] = availableNew.On;
            d[KeyShort.SBlpt] = availableNew.On;
            d[KeyShort.PBlpt] = availableNew.On;
            d[KeyShort.CurS1] = availableNew.On;
            d[KeyShort.CurS2] = availableNew.On;
            d[KeyShort.LastS1] = availableNew.On;
            d[KeyShort.LastS2] = availableNew.On;
            d[KeyShort.BestS1] = availableNew.On;
            d[KeyShort.BestS2] = availableNew.On;
            d[KeyShort.PBS1] = availableNew.On;
            d[KeyShort.PBS2] = availableNew.On;
            d[KeyShort.RaceTime] = availableNew.On;
            d[KeyShort.Elapsedtime] = availableNew.On;
            d[KeyShort.TimeLeft] = availableNew.On;
            d[KeyShort.SysTime] = availableNew.On;
            d[KeyShort.Session] = availableNew.On;
            d[KeyShort.Track] = availableNew.On;
            d[KeyShort.Car] = availableNew.On;
            d[KeyShort.Name] = availableNew.On;
            d[KeyShort.CarClass] = availableNew.On;
            d[KeyShort.LpsOnTrk] = availableNew.On;
            d[KeyShort.LpsInGame] = availableNew.On;
            d[KeyShort.Wear_FL] = availableNew.On;
            d[KeyShort.Wear_FR] = availableNew.On;
            d[KeyShort.Wear_RL] = availableNew.On;
            d[KeyShort.Wear_RR] = availableNew.On;
            d[KeyShort.Wear_FL_Bar] = availableNew.On;
            d[KeyShort.Wear_FR_Bar] = availableNew.On;
            d[KeyShort.Wear_RL_Bar] = availableNew.On;
            d[KeyShort.Wear_RR_Bar] = availableNew.On;
            d[KeyShort.FLTyretemp] = availableNew.On;
            d[KeyShort.FRTyretemp] = availableNew.On;
            d[KeyShort.RLTyretemp] = availableNew.On;
            d[KeyShort.RRTyretemp] = availableNew.On;
            d[KeyShort.FL_TyreTemp_Outside] = availableNew.On;
            d[KeyShort.FR_TyreTemp_Outside] = availableNew.On;
            d[KeyShort.RL_TyreTemp_Outside] = availableNew.On;
            d[KeyShort.RR_TyreTemp_Outside]= availableNew.On;

            d[KeyShort.FL_TyreTemp_Inside] = availableNew.On;
            d[KeyShort.FR_TyreTemp_Inside] = availableNew.On;
            d[KeyShort.RL_TyreTemp_Inside] = availableNew.On;
            d[KeyShort.RR_TyreTemp_Inside]= availableNew.On;

            d[KeyShort.WaterTemp] = availableNew.On;
            d[KeyShort.OilTemp] = availableNew.On;
            d[KeyShort.AirTemp] = availableNew.On;
            d[KeyShort.TrackTemp] = availableNew.On;
            d[KeyShort.Unit_Temp] = availableNew.On;
            d[KeyShort.Unit_SPD] = availableNew.On;
            d[KeyShort.Unit_Fuel] = availableNew.On;
            d[KeyShort.FLTyrePress] = availableNew.On;
            d[KeyShort.FRTyrePress] = availableNew.On;
            d[KeyShort.RLTyrePress] = availableNew.On;
            d[KeyShort.RRTyrePress] = availableNew.On;
            d[KeyShort.FuelPress] = availableNew.On;
            d[KeyShort.OilPress] = availableNew.On;
            d[KeyShort.FuelAdd] = availableNew.On;
            d[KeyShort.Change_FL] = availableNew.On;
            d[KeyShort.Change_FR] = availableNew.On;
            d[KeyShort.Change_RL] = availableNew.On;
            d[KeyShort.Change_RR] = availableNew.On;
            d[KeyShort.SoF] = availableNew.On;
            d[KeyShort.Incidents] = availableNew.On;
            d[KeyShort.DriverState] = availableNew.On;
            d[KeyShort.Throttle_Bar] = availableNew.On;
            d[KeyShort.Brake_Bar] = availableNew.On;
            d[KeyShort.Clutch_Bar] = availableNew.On;
            d[KeyShort.Steering_D_Bar] = availableNew.On;
            d[KeyShort.InvalidLastLap] = availableNew.On;
            // From here on the entries carry conditional states. A key that is never assigned,
            // either here or in the loop, is simply absent from the map; it is not stored with a
            // default value.
            d[KeyShort.DRS] = availableNew.CarDepending;
            d[KeyShort.DrsAllowed] = availableNew.CarDepending;
            // These two writes replace the On values set earlier for the same keys. Moving them
            // above those lines would make the returned value On again.
            d[KeyShort.DffSB] = availableNew.SessionDepending;
            d[KeyShort.DffSB_D_Bar] = availableNew.SessionDepending;
            d[KeyShort.FlTargDelt] = availableNew.SessionDepending;
            d[KeyShort.FlTargD_D_Bar] = availableNew.SessionDepending;
            d[KeyShort.ABS] = availableNew.CarDepending;
            d[KeyShort.BBias] = availableNew.CarDepending;
            d[KeyShort.TC] = availableNew.CarDepending;
            d[KeyShort.ThrtlShap] = availableNew.CarDepending;
            d[KeyShort.ARB_F] = availableNew.CarDepending;
            d[KeyShort.ARB_R] = availableNew.CarDepending;
            d[KeyShort.WJ_L] = availableNew.CarDepending;
            d[KeyShort.WJ_R] = availableNew.CarDepending;
            d[KeyShort.Diff_1] = availableNew.CarDepending;
            d[KeyShort.Diff_2] = availableNew.CarDepending;
            d[KeyShort.Diff_3] = availableNew.CarDepending;
            d[KeyShort.FuelMap] = availableNew.CarDepending;
            d[KeyShort.EngineMode] = availableNew.CarDepending;
            d[KeyShort.E_DeployMode] = availableNew.CarDepending;
            d[KeyShort.E_HarvestMode] = availableNew.CarDepending;
            d[KeyShort.Bat_Lvl] = availableNew.CarDepending;
            d[KeyShort.Bat_Lvl_Bar] = availableNew.CarDepending;
            d[KeyShort.E_LapUsed] = availableNew.CarDepending;
            d[KeyShort.E_LapUsed_Bar] = availableNew.CarDepending;
            d[KeyShort.E_LapLeft] = availableNew.CarDepending;
            d[KeyShort.E_LapLeft_Bar] = availableNew.CarDepending;
            d[KeyShort.Kers] = availableNew.CarDepending;
            d[KeyShort.Kers_Bar] = availableNew.CarDepending;
            d[KeyShort.Push2Pass] = availableNew.CarDepending;
            d[KeyShort.Adj_F_Wing] = availableNew.CarDepending;
            d[KeyShort.ClassPos] = availableNew.SessionDepending;
            d[KeyShort.DeltaClassBest] = availableNew.SessionDepending;
            d[KeyShort.ClassBestLaptime] = availableNew.SessionDepending;
            d[KeyShort.ClassRTDLead] = availableNew.SessionDepending;
            d[KeyShort.ClassRTDAhead] = availableNew.SessionDepending;
            d[KeyShort.ClassRTDBehind] = availableNew.SessionDepending;

            // Marks seven runs of 15 consecutive KeyShort values as TrackDepending. For i = 0 the
            // keys are the enum values 60, 76, 92, 218, 124, 108 and 371, and for i = 14 they are
            // 74, 90, 106, 232, 138, 122 and 385.
            for (int i = 0; i < 15; i++)
            {
                // Adding an int to a KeyShort yields a KeyShort, so each key is the enum value
                // numbered base + i, whether or not a named member carries that number. The first
                // five bases are 16 apart, so 75, 91, 107 and 123 fall between runs and are not
                // touched. No run overlaps another. Because the loop runs last, any key assigned
                // above whose number lies in one of these ranges ends up TrackDepending.
                var sc = (KeyShort)60 + i;
                d[sc] = availableNew.TrackDepending;
                sc = (KeyShort)76 + i;
                d[sc] = availableNew.TrackDepending;
                sc = (KeyShort)92 + i;
                d[sc] = availableNew.TrackDepending;
                sc = (KeyShort)218 + i;
                d[sc] = availableNew.TrackDepending;
                sc = (KeyShort)124 + i;
                d[sc] = availableNew.TrackDepending;
                sc = (KeyShort)108 + i;
                d[sc] = availableNew.TrackDepending;
                sc = (KeyShort)371 + i;
                d[sc] = availableNew.TrackDepending;
            }

            // No reference to the dictionary is kept, so the caller owns the only copy.
            return d;
        }

        /// <summary>
        /// The index-style initializer also writes through the indexer, so a repeated key would
        /// overwrite rather than throw. Four events are On, and the four ABS and DRS events are
        /// CarDepending. Any LED_EventNew value not listed is absent from the result.
        /// </summary>
        public static Dictionary<LED_EventNew, availableNew> GetLEDDictionary()
        {
            return new Dictionary<LED_EventNew, availableNew>
            {
                [LED_EventNew.PitLimiter] = availableNew.On,
                [LED_EventNew.Car_Left] = availableNew.On,
                [LED_EventNew.Car_Right] = availableNew.On,
                [LED_EventNew.isOverheating] = availableNew.On,
                [LED_EventNew.ABS_Active] = availableNew.CarDepending,
                [LED_EventNew.DRS_Active] = availableNew.CarDepending,
                [LED_EventNew.DRS_Allowed] = availableNew.CarDepending,
                [LED_EventNew.DRS_NextZone] = availableNew.CarDepending,
            };
        }

        /// <summary>
        /// All eight listed flags are On and none is conditional. Any FIA_Flags value not listed is
        /// absent from the returned map, not marked off.
        /// </summary>
        public static Dictionary<FIA_Flags, availableNew> GetFlagDictionary()
        {
            return new Dictionary<FIA_Flags, availableNew>
            {
                [FIA_Flags.BlueFlag] = availableNew.On,
                [FIA_Flags.YellowFlag] = availableNew.On,
                [FIA_Flags.DoubleYellow] = availableNew.On,
                [FIA_Flags.RedFlag] = availableNew.On,
                [FIA_Flags.BlackFlag] = availableNew.On,
                [FIA_Flags.WhiteFlag] = availableNew.On,
                [FIA_Flags.ChequeredFlag] = availableNew.On,
                [FIA_Flags.GreenFlag] = availableNew.On,
            };
        }

    }
}
