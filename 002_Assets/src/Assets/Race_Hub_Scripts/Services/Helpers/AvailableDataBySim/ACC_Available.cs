/*
 * Builds three lookup tables that say, for telemetry keys, LED events and flags, whether each item
 * is available outright (On) or only under the condition named by its availableNew value
 * (TrackDepending, SessionDepending or CarDepending). Each method builds a new Dictionary from a
 * collection initializer and returns it. Nothing is cached or shared between calls, so the methods
 * can be called in any order and any number of times. A key left out of a table has no entry at
 * all; it is not given some other availableNew value.
 */
using Assets.Race_Hub_Scripts.Services.SimData.SharedMemoryFile;
using Race_Hub_Scripts.Services.SimData;
using Race_Hub_Scripts.Services.SimData.TemporaryObjects;
using System.Collections.Generic;

namespace Assets.Race_Hub_Scripts.Services.Helpers.AvailableDataBySim
{
    /// <summary>
    /// Static and stateless. All the data sits in the initializers below, so changing what is
    /// reported as available means editing those entries directly.
    /// </summary>
    public static class ACC_Available
    {
        /// <summary>
        /// Returns the availability of each listed KeyShort. For a KeyShort value that is not
        /// listed, TryGetValue returns false and the indexer throws KeyNotFoundException.
        /// </summary>
        public static Dictionary<KeyShort, availableNew> GetDataDictionary()
        {
            // A collection initializer calls Add for each pair, so listing a key twice compiles
            // but throws ArgumentException every time the method runs. Entries are grouped by
            // value: On first, then mostly TrackDepending for the sector 2 and 3 items,
            // SessionDepending for the class items, and CarDepending for EngineMode only. Families
            // are not uniform. BestS1 is On while BestS2 is TrackDepending, and ClassBestS1 is
            // SessionDepending while ClassBestS2 and ClassBestS3 are TrackDepending.
            Dictionary<KeyShort, availableNew> dictionary = new Dictionary<KeyShort, availableNew>()
            {
                { KeyShort.SBlpt, availableNew.On },
                { KeyShort.SBS1, availableNew.On },
                { KeyShort.DffSB, availableNew.On },
                { KeyShort.DffSB_D_Bar, availableNew.On },
                { KeyShort.DeltaSBestSector, availableNew.On },
                { KeyShort.InvalidCurrentLap, availableNew.On },
                { KeyShort.InvalidCurrentS1, availableNew.On },
                { KeyShort.InvalidLastLap, availableNew.On },
                { KeyShort.InvalidLastS1, availableNew.On },
                { KeyShort.RTDLead, availableNew.On },
                { KeyShort.RTDAhead, availableNew.On },
                { KeyShort.RTDBehind, availableNew.On },
                { KeyShort.RTDPlayer, availableNew.On },
                { KeyShort.SPD, availableNew.On },
                { KeyShort.Gear, availableNew.On },
                { KeyShort.RPM, availableNew.On },
                { KeyShort.Pos, availableNew.On },
                { KeyShort.Sect, availableNew.On },
                { KeyShort.Laps, availableNew.On },
                { KeyShort.ABS, availableNew.On },
                { KeyShort.BBias, availableNew.On },
                { KeyShort.TC, availableNew.On },
                { KeyShort.StbltyAss, availableNew.On },
                { KeyShort.TC_Cut, availableNew.On },
                { KeyShort.RPM_Bar, availableNew.On },
                { KeyShort.Fuel, availableNew.On },
                { KeyShort.FlConsAVG, availableNew.On },
                { KeyShort.FlLpsLeft, availableNew.On },
                { KeyShort.FlLpsDelt, availableNew.On },
                { KeyShort.Fuel_Bar, availableNew.On },
                { KeyShort.FlLpsD_D_Bar, availableNew.On },
                { KeyShort.FlAmountDelt, availableNew.On },
                { KeyShort.DffLast, availableNew.On },
                { KeyShort.DffBest, availableNew.On },
                { KeyShort.DffPB, availableNew.On },
                { KeyShort.DffBest_D_Bar, availableNew.On },
                { KeyShort.DffPB_D_Bar, availableNew.On },
                { KeyShort.CurLpt, availableNew.On },
                { KeyShort.LastLpt, availableNew.On },
                { KeyShort.BestLpt, availableNew.On },
                { KeyShort.PBlpt, availableNew.On },
                { KeyShort.CurS1, availableNew.On },
                { KeyShort.LastS1, availableNew.On },
                { KeyShort.BestS1, availableNew.On },
                { KeyShort.PBS1, availableNew.On },
                { KeyShort.RaceTime, availableNew.On },
                { KeyShort.Elapsedtime, availableNew.On },
                { KeyShort.TimeLeft, availableNew.On },
                { KeyShort.SysTime, availableNew.On },
                { KeyShort.Session, availableNew.On },
                { KeyShort.Track, availableNew.On },
                { KeyShort.Car, availableNew.On },
                { KeyShort.Name, availableNew.On },
                { KeyShort.CarClass, availableNew.On },
                { KeyShort.LpsOnTrk, availableNew.On },
                { KeyShort.LpsInGame, availableNew.On },
                { KeyShort.Compound, availableNew.On },
                { KeyShort.FLTyretemp, availableNew.On },
                { KeyShort.FRTyretemp, availableNew.On },
                { KeyShort.RLTyretemp, availableNew.On },
                { KeyShort.RRTyretemp, availableNew.On },
                { KeyShort.FLBrakeTemp, availableNew.On },
                { KeyShort.FRBrakeTemp, availableNew.On },
                { KeyShort.RLBrakeTemp, availableNew.On },
                { KeyShort.RRBrakeTemp, availableNew.On },
                { KeyShort.WaterTemp, availableNew.On },
                { KeyShort.AirTemp, availableNew.On },
                { KeyShort.TrackTemp, availableNew.On },
                { KeyShort.Unit_Temp, availableNew.On },
                { KeyShort.Unit_SPD, availableNew.On },
                { KeyShort.Unit_Press, availableNew.On },
                { KeyShort.FLTyrePress, availableNew.On },
                { KeyShort.FRTyrePress, availableNew.On },
                { KeyShort.RLTyrePress, availableNew.On },
                { KeyShort.RRTyrePress, availableNew.On },
                { KeyShort.FuelAdd, availableNew.On },
                { KeyShort.Throttle_Bar, availableNew.On },
                { KeyShort.Brake_Bar, availableNew.On },
                { KeyShort.Clutch_Bar, availableNew.On },
                { KeyShort.Steering_D_Bar, availableNew.On },
                { KeyShort.SBS2, availableNew.TrackDepending },
                { KeyShort.SBS3, availableNew.TrackDepending },
                { KeyShort.InvalidCurrentS2, availableNew.TrackDepending },
                { KeyShort.InvalidCurrentS3, availableNew.TrackDepending },
                { KeyShort.InvalidLastS2, availableNew.TrackDepending },
                { KeyShort.InvalidLastS3, availableNew.TrackDepending },
                { KeyShort.ClassPos, availableNew.SessionDepending },
                { KeyShort.ClassBestLaptime, availableNew.SessionDepending },
                { KeyShort.DeltaClassBest, availableNew.SessionDepending },
                { KeyShort.DeltaClassBestSector, availableNew.SessionDepending },
                { KeyShort.ClassRTDLead, availableNew.SessionDepending },
                { KeyShort.ClassRTDAhead, availableNew.SessionDepending },
                { KeyShort.ClassRTDBehind, availableNew.SessionDepending },
                { KeyShort.ClassBestS1, availableNew.SessionDepending },
                { KeyShort.ClassBestS2, availableNew.TrackDepending },
                { KeyShort.ClassBestS3, availableNew.TrackDepending },
                { KeyShort.EngineMode, availableNew.CarDepending },
                { KeyShort.CurS2, availableNew.TrackDepending },
                { KeyShort.LastS2, availableNew.TrackDepending },
                { KeyShort.BestS2, availableNew.TrackDepending },
                { KeyShort.PBS2, availableNew.TrackDepending },
                { KeyShort.CurS3, availableNew.TrackDepending },
                { KeyShort.LastS3, availableNew.TrackDepending },
                { KeyShort.BestS3, availableNew.TrackDepending },
                { KeyShort.PBS3, availableNew.TrackDepending },
                { KeyShort.FlTargDelt, availableNew.SessionDepending },
                { KeyShort.FlTargD_D_Bar, availableNew.SessionDepending },
            };
            // A fresh instance on every call, so a caller that adds, removes or changes entries in
            // its copy does not affect what later calls return.
            return dictionary;
        }

        /// <summary>
        /// Returns availability per LED event. All fifteen listed LED_EventNew values, including
        /// the four per-wheel lock-up events, map to On, so nothing here depends on track, session
        /// or car.
        /// </summary>
        public static Dictionary<LED_EventNew, availableNew> GetLEDDictionary()
        {
            // The same rule applies as for the key table: a duplicated LED_EventNew key throws
            // ArgumentException at runtime when this initializer runs.
            Dictionary<LED_EventNew, availableNew> dictionary = new Dictionary<LED_EventNew, availableNew>()
            {
                { LED_EventNew.PitLimiter, availableNew.On },
                { LED_EventNew.LockUp_FL, availableNew.On },
                { LED_EventNew.LockUp_FR, availableNew.On },
                { LED_EventNew.LockUp_RL, availableNew.On },
                { LED_EventNew.LockUp_RR, availableNew.On },
                { LED_EventNew.ABS_Active, availableNew.On },
                { LED_EventNew.TC_Active, availableNew.On },
                { LED_EventNew.Ignition_Off, availableNew.On },
                { LED_EventNew.Engine_Off, availableNew.On },
                { LED_EventNew.Left_Indicator, availableNew.On },
                { LED_EventNew.Right_Indicator, availableNew.On },
                { LED_EventNew.LowBeam, availableNew.On },
                { LED_EventNew.HighBeam, availableNew.On },
                { LED_EventNew.Car_Left, availableNew.On },
                { LED_EventNew.Car_Right, availableNew.On },
            };
            // Built anew on each call, like the other two tables.
            return dictionary;
        }

        /// <summary>
        /// Returns availability per flag. Each of the seven listed FIA_Flags values maps to On.
        /// </summary>
        public static Dictionary<FIA_Flags, availableNew> GetFlagDictionary()
        {
            // A flag added to FIA_Flags but not listed here gets no entry, so lookups for it
            // behave as described for the key table.
            Dictionary<FIA_Flags, availableNew> dictionary = new Dictionary<FIA_Flags, availableNew>()
            {
                { FIA_Flags.BlueFlag, availableNew.On },
                { FIA_Flags.YellowFlag, availableNew.On },
                { FIA_Flags.RedFlag, availableNew.On },
                { FIA_Flags.BlackFlag, availableNew.On },
                { FIA_Flags.WhiteFlag, availableNew.On },
                { FIA_Flags.ChequeredFlag, availableNew.On },
                { FIA_Flags.GreenFlag, availableNew.On },
            };
            return dictionary;
        }
    }
}
