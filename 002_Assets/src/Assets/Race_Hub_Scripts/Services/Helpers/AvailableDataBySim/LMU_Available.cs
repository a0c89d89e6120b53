/*
 * Describes which data fields, LED events and race flags the sim tagged LMU can supply, as three
 * lookup tables from a key enum to an availableNew value. The values used are On for always
 * present, CarDepending where the car model decides, and SessionDepending where the session type
 * decides. Each method is expression-bodied with a target-typed new, so every call builds and
 * returns a fresh Dictionary. Callers can therefore change the result without affecting later
 * calls or other callers. The methods share no state, keep no cache and need no set-up, so they
 * can be called in any order.
 */
using System.Collections.Generic;
using Race_Hub_Scripts.Services.SimData;
using Race_Hub_Scripts.Services.SimData.TemporaryObjects;

namespace Assets.Race_Hub_Scripts.Services.Helpers.AvailableDataBySim
{
    /// <summary>
    /// Stateless holder for the LMU availability tables, with one public method per key enum.
    /// GetDataDictionary, the first table, marks most telemetry, timing, tyre, temperature and
    /// session fields On. EngineMode, the battery level fields, ABS and the three TC fields are
    /// CarDepending. The fuel target delta fields and every Class standings field are
    /// SessionDepending. The tables use index initializers rather than Add, so a key listed twice
    /// keeps its last value instead of throwing. A key left out of a table throws
    /// KeyNotFoundException if read through the indexer, while TryGetValue returns false for it.
    /// </summary>
    public static class LMU_Available
    {
        // FULL and complete dictionary for the data events and what is available in LMU
        public static Dictionary<KeyShort, availableNew> GetDataDictionary() => new()
        {
            //Telemetry
            [KeyShort.SPD] = availableNew.On,
            [KeyShort.Gear] = availableNew.On,
            [KeyShort.RPM] = availableNew.On,
            //Sector timing
            [KeyShort.Pos] = availableNew.On,
            [KeyShort.Sect] = availableNew.On,
            [KeyShort.Laps] = availableNew.On,
            //Engine Settings
            [KeyShort.EngineMode] = availableNew.CarDepending,
            //Brake Balance
            [KeyShort.BBias] = availableNew.On,
            //Rev Bar
            [KeyShort.RPM_Bar] = availableNew.On,
            //Fuel consumption
            [KeyShort.Fuel] = availableNew.On,
            [KeyShort.FlConsAVG] = availableNew.On,
            [KeyShort.FlLpsLeft] = availableNew.On,
            [KeyShort.FlLpsDelt] = availableNew.On,
            //FuelLap Bar
            [KeyShort.Fuel_Bar] = availableNew.On,
            [KeyShort.FlLpsD_D_Bar] = availableNew.On,
            //Delta to target
            [KeyShort.FlTargDelt] = availableNew.SessionDepending, // Player has no target in some sessions
            [KeyShort.FlTargD_D_Bar] = availableNew.SessionDepending, //Player has no target in some sessions
            //Lap time difference feature
            [KeyShort.DffLast] = availableNew.On,
            [KeyShort.DffBest] = availableNew.On,
            [KeyShort.DffPB] = availableNew.On,
            //RaceTime Gaps 
            [KeyShort.RTDLead] = availableNew.On,
            [KeyShort.RTDAhead] = availableNew.On,
            [KeyShort.RTDBehind] = availableNew.On,
            [KeyShort.RTDPlayer] = availableNew.On,
            //Diffbar
            [KeyShort.DffBest_D_Bar] = availableNew.On,
            [KeyShort.DffPB_D_Bar] = availableNew.On,
            //Session best and lap times
            [KeyShort.DffSB] = availableNew.On,
            [KeyShort.DffSB_D_Bar] = availableNew.On,
            [KeyShort.CurLpt] = availableNew.On,
            [KeyShort.LastLpt] = availableNew.On,
            [KeyShort.BestLpt] = availableNew.On,
            [KeyShort.SBlpt] = availableNew.On,
            [KeyShort.PBlpt] = availableNew.On,
            //Sector times
            [KeyShort.CurS1] = availableNew.On,
            [KeyShort.CurS2] = availableNew.On,
            [KeyShort.CurS3] = availableNew.On,
            //Sector times Last Lap
            [KeyShort.LastS1] = availableNew.On,
            [KeyShort.LastS2] = availableNew.On,
            [KeyShort.LastS3] = availableNew.On,
            //Sector times Best Lap
            [KeyShort.BestS1] = availableNew.On,
            [KeyShort.BestS2] = availableNew.On,
            [KeyShort.BestS3] = availableNew.On,
            //Sector times Session Best
            [KeyShort.SBS1] = availableNew.On,
            [KeyShort.SBS2] = availableNew.On,
            [KeyShort.SBS3] = availableNew.On,
            //Sector times Personal Best
            [KeyShort.PBS1] = availableNew.On,
            [KeyShort.PBS2] = availableNew.On,
            [KeyShort.PBS3] = availableNew.On,
            //Session times
            [KeyShort.RaceTime] = availableNew.On,
            [KeyShort.Elapsedtime] = availableNew.On,
            [KeyShort.TimeLeft] = availableNew.On,
            [KeyShort.SysTime] = availableNew.On,
            //Metrics
            [KeyShort.Unit_Temp] = availableNew.On,
            [KeyShort.Unit_SPD] = availableNew.On,
            //Statics
            [KeyShort.Car] = availableNew.On,
            //Drivername 
            [KeyShort.Name] = availableNew.On,
            //Car class
            [KeyShort.CarClass] = availableNew.On,
            //Session
            [KeyShort.Session] = availableNew.On,
            //Trackname
            [KeyShort.Track] = availableNew.On,
            //Lap on track
            [KeyShort.LpsOnTrk] = availableNew.On,
            //Lap in game
            [KeyShort.LpsInGame] = availableNew.On,
            //tyres
            [KeyShort.Compound] = availableNew.On,
            //Tyre wear
            [KeyShort.Wear_FL] = availableNew.On,
            [KeyShort.Wear_FR] = availableNew.On,
            [KeyShort.Wear_RL] = availableNew.On,
            [KeyShort.Wear_RR] = availableNew.On,
            [KeyShort.Wear_FL_Bar] = availableNew.On,
            [KeyShort.Wear_FR_Bar] = availableNew.On,
            [KeyShort.Wear_RL_Bar] = availableNew.On,
            [KeyShort.Wear_RR_Bar] = availableNew.On,
            //Tyretemp
            [KeyShort.FLTyretemp] = availableNew.On,
            [KeyShort.FRTyretemp] = availableNew.On,
            [KeyShort.RLTyretemp] = availableNew.On,
            [KeyShort.RRTyretemp] = availableNew.On,
            //Tyre Outside
            [KeyShort.FL_TyreTemp_Outside] = availableNew.On,
            [KeyShort.FR_TyreTemp_Outside] = availableNew.On,
            [KeyShort.RL_TyreTemp_Outside] = availableNew.On,
            [KeyShort.RR_TyreTemp_Outside] = availableNew.On,
            //Tyre Inside
            [KeyShort.FL_TyreTemp_Inside] = availableNew.On,
            [KeyShort.FR_TyreTemp_Inside] = availableNew.On,
            [KeyShort.RL_TyreTemp_Inside] = availableNew.On,
            [KeyShort.RR_TyreTemp_Inside] = availableNew.On,
            //Braketemp
            [KeyShort.FLBrakeTemp] = availableNew.On,
            [KeyShort.FRBrakeTemp] = availableNew.On,
            [KeyShort.RLBrakeTemp] = availableNew.On,
            [KeyShort.RRBrakeTemp] = availableNew.On,
            //Engine and weather temps
            [KeyShort.WaterTemp] = availableNew.On,
            [KeyShort.OilTemp] = availableNew.On,
            [KeyShort.AirTemp] = availableNew.On,
            [KeyShort.TrackTemp] = availableNew.On,
            //Tyre pressures
            [KeyShort.FLTyrePress] = availableNew.On,
            [KeyShort.FRTyrePress] = availableNew.On,
            [KeyShort.RLTyrePress] = availableNew.On,
            [KeyShort.RRTyrePress] = availableNew.On,
            //input bars
            [KeyShort.Throttle_Bar] = availableNew.On,
            [KeyShort.Brake_Bar] = availableNew.On,
            [KeyShort.Clutch_Bar] = availableNew.On,
            [KeyShort.Bat_Lvl] = availableNew.CarDepending,
            [KeyShort.Bat_Lvl_Bar] = availableNew.CarDepending,
            [KeyShort.ABS] = availableNew.CarDepending ,
            //TC
            [KeyShort.TC] = availableNew.CarDepending,
            [KeyShort.TC_Cut] = availableNew.CarDepending,
            [KeyShort.TC_Slip] = availableNew.CarDepending,
            //Steering
            [KeyShort.Steering_D_Bar] = availableNew.On,
            //Standings
            [KeyShort.ClassPos] = availableNew.SessionDepending,
            [KeyShort.DeltaClassBest] = availableNew.SessionDepending,
            [KeyShort.ClassBestLaptime] = availableNew.SessionDepending,
            [KeyShort.ClassRTDLead] = availableNew.SessionDepending,
            [KeyShort.ClassRTDAhead] = availableNew.SessionDepending,
            [KeyShort.ClassRTDBehind] = availableNew.SessionDepending,
            [KeyShort.ClassBestS1] = availableNew.SessionDepending,
            [KeyShort.ClassBestS2] = availableNew.SessionDepending,
            [KeyShort.ClassBestS3] = availableNew.SessionDepending
        };




        /// <summary>
        /// Builds the LED event table with 11 entries. Pit limiter, lock-up on each of the four
        /// wheels, and cars alongside on the left or right are always On. ABS_Active, TC_Active,
        /// DRS_Allowed and DRS_Active are CarDepending, which matches how ABS and TC are marked in
        /// the data table. If a consumer reads DRS_Active on a car without DRS, this table cannot
        /// tell it whether the event is merely off or not reported. Like the other methods, it
        /// returns a new dictionary on every call, so a caller that needs a stable reference must
        /// keep its own copy.
        /// </summary>
        public static Dictionary<LED_EventNew, availableNew> GetLEDDictionary() => new()
        {
            //Pit limiter, lock-ups & cars alongside
            [LED_EventNew.PitLimiter] = availableNew.On,
            [LED_EventNew.LockUp_FL] = availableNew.On,
            [LED_EventNew.LockUp_FR] = availableNew.On,
            [LED_EventNew.LockUp_RL] = availableNew.On,
            [LED_EventNew.LockUp_RR] = availableNew.On,
            [LED_EventNew.Car_Left] = availableNew.On,
            [LED_EventNew.Car_Right] = availableNew.On,
            //TC & ABS
            [LED_EventNew.ABS_Active] = availableNew.CarDepending,
            [LED_EventNew.TC_Active] = availableNew.CarDepending,
            //DRS allowed
            [LED_EventNew.DRS_Allowed] = availableNew.CarDepending,
            //DRS Active
            [LED_EventNew.DRS_Active] = availableNew.CarDepending
        };

        /// <summary>
        /// Builds the flag table from five FIA_Flags members: blue, yellow, safety car, white and
        /// green, all marked On. None of them depends on the car or the session, unlike entries in
        /// the other two tables. Any FIA_Flags member not listed here is absent from the result
        /// rather than mapped to an off value. A caller probing with the indexer will throw for
        /// such a member, so TryGetValue or ContainsKey is the way to tell an unsupported flag from
        /// a supported one. Each call allocates a new dictionary, so calling this inside a
        /// per-frame loop creates a fresh one every frame.
        /// </summary>
        public static Dictionary<FIA_Flags, availableNew> GetFlagDictionary() => new()
        {
            [FIA_Flags.BlueFlag] = availableNew.On,
            [FIA_Flags.YellowFlag] = availableNew.On,
            [FIA_Flags.SafetyCar] = availableNew.On,
            [FIA_Flags.WhiteFlag] = availableNew.On,
            [FIA_Flags.GreenFlag] = availableNew.On
        };


        
    }
}
