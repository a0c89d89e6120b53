/*
 * Tells the rest of the program which telemetry values, LED events and flags this sim can supply,
 * as three lookup tables that map each key to an availableNew state. Each getter builds and
 * returns a fresh dictionary on every call, so callers share no state and may edit their copy
 * without affecting anyone else. A key that is left out has no entry at all: a lookup through the
 * indexer throws KeyNotFoundException for it, while TryGetValue returns false. The three methods
 * are independent and can be called in any order.
 */
using System.Collections.Generic;
using Race_Hub_Scripts.Services.SimData;
using static Race_Hub_Scripts.Services.SimData.KeyShort;
using Race_Hub_Scripts.Services.SimData.TemporaryObjects;

namespace Assets.Race_Hub_Scripts.Services.Helpers.AvailableDataBySim
{
    /// <summary>
    /// Has no fields, so what this sim reports can only be changed by editing the initializers
    /// below, and a change shows up in every dictionary built after it.
    /// </summary>
    public static class rF2_Available
    {

        /// <summary>
        /// Maps each displayable data key to its availability. Most keys are On. Only the
        /// fuel-target delta keys and the class position, class delta, class best and class gap
        /// keys at the end are SessionDepending.
        /// </summary>
        public static Dictionary<KeyShort, availableNew> GetDataDictionary()
        {
            // Uses index initializers, which call the indexer setter, so listing a key twice
            // silently keeps the later value instead of throwing as an Add-style initializer
            // would. For example, a second [SPD] = SessionDepending line would override the first
            // and leave no error. The key written as KeyShort.Track is qualified, so it resolves
            // to the KeyShort member whatever other Track names the imported namespaces bring in.
            return new Dictionary<KeyShort, availableNew>
            {
                [SPD] = availableNew.On, // Speed
                [Gear] = availableNew.On,
                [RPM] = availableNew.On,
                [Pos] = availableNew.On,
                [Sect] = availableNew.On,
                [Laps] = availableNew.On, // completed Laps
                [ABS] = availableNew.On, // ABS
                [BBias] = availableNew.On, // BBias
                [TC] = availableNew.On, // TC
                [StbltyAss] = availableNew.On,
                [RPM_Bar] = availableNew.On,
                
                [Fuel] = availableNew.On,
                [FlConsAVG] = availableNew.On, // Av.Consumption
                [FlLpsLeft] = availableNew.On, // Laps left
                [FlLpsDelt] = availableNew.On,
                [Fuel_Bar] = availableNew.On,
                [FlLpsD_D_Bar] = availableNew.On,

                [DffLast] = availableNew.On,
                [DffBest] = availableNew.On,
                [DffPB] = availableNew.On,
                [RTDLead] = availableNew.On,
                [RTDAhead] = availableNew.On,
                [RTDBehind] = availableNew.On,
                [RTDPlayer] = availableNew.On,
                [DffBest_D_Bar] = availableNew.On,
                [DffPB_D_Bar] = availableNew.On,
                
                [DffSB] = availableNew.On,
                [DffSB_D_Bar] = availableNew.On,

                [CurLpt] = availableNew.On,
                [LastLpt] = availableNew.On,
                [BestLpt] = availableNew.On,
                [SBlpt] = availableNew.On,
                [PBlpt] = availableNew.On,

                [CurS1] = availableNew.On,
                [CurS2] = availableNew.On,
                [CurS3] = availableNew.On,
                [LastS1] = availableNew.On,
                [LastS2] = availableNew.On,
                [LastS3] = availableNew.On,
                [BestS1] = availableNew.On,
                [BestS2] = availableNew.On,
                [BestS3] = availableNew.On,

                [SBS1] = availableNew.On,
                [SBS2] = availableNew.On,
                [SBS3] = availableNew.On,
                [PBS1] = availableNew.On,
                [PBS2] = availableNew.On,
                [PBS3] = availableNew.On,
                [RaceTime] = availableNew.On,
                [Elapsedtime] = availableNew.On,
                [TimeLeft] = availableNew.On,
                [SysTime] = availableNew.On,

                [Unit_Temp] = availableNew.On, // Temp Unit
                [Unit_SPD] = availableNew.On, // Unit Speed

                [Car] = availableNew.On, // Car-Name
                [Name] = availableNew.On, // Driver-Name
                [CarClass] = availableNew.On, // Class

                [Session] = availableNew.On, // Session
                [KeyShort.Track] = availableNew.On, // Track

                [LpsOnTrk] = availableNew.On, // Lps on Trk
                [LpsInGame] = availableNew.On, // Lps in Game
               
                [Compound] = availableNew.On,

                [Wear_FL] = availableNew.On,
                [Wear_FR] = availableNew.On,
                [Wear_RL] = availableNew.On,
                [Wear_RR] = availableNew.On,

                [Wear_FL_Bar] = availableNew.On,
                [Wear_FR_Bar] = availableNew.On,
                [Wear_RL_Bar] = availableNew.On,
                [Wear_RR_Bar] = availableNew.On,

                [FLTyretemp] = availableNew.On,
                [FRTyretemp] =availableNew.On,
                [RLTyretemp] = availableNew.On,
                [RRTyretemp] = availableNew.On,
                
                [FL_TyreTemp_Outside] = availableNew.On,
                [FR_TyreTemp_Outside] = availableNew.On,
                [RL_TyreTemp_Outside] = availableNew.On,
                [RR_TyreTemp_Outside] = availableNew.On,
                [FL_TyreTemp_Inside] = availableNew.On,
                [FR_TyreTemp_Inside] = availableNew.On,
                [RL_TyreTemp_Inside] = availableNew.On,
                [RR_TyreTemp_Inside] = availableNew.On,

                [FLBrakeTemp]  = availableNew.On,
                [FRBrakeTemp]  = availableNew.On,
                [RLBrakeTemp]  = availableNew.On,
                [RRBrakeTemp]  = availableNew.On,
                
                [WaterTemp] = availableNew.On,
                [OilTemp] = availableNew.On,
                
                [FLTyrePress] = availableNew.On,
                [FRTyrePress] = availableNew.On,
                [RLTyrePress] = availableNew.On,
                [RRTyrePress] = availableNew.On,
                
                [Throttle_Bar] = availableNew.On,
                [Brake_Bar] = availableNew.On,
                [Clutch_Bar] = availableNew.On,
                [Steering_D_Bar] = availableNew.On,
                
                [FlTargDelt] = availableNew.SessionDepending,
                [FlTargD_D_Bar] = availableNew.SessionDepending,
                [ClassPos] = availableNew.SessionDepending,
                [DeltaClassBest] = availableNew.SessionDepending,
                [ClassBestLaptime] = availableNew.SessionDepending,

                [ClassRTDLead] = availableNew.SessionDepending,
                [ClassRTDAhead] = availableNew.SessionDepending,
                [ClassRTDBehind] = availableNew.SessionDepending,

                [ClassBestS1] = availableNew.SessionDepending,
                [ClassBestS2] = availableNew.SessionDepending,
                [ClassBestS3] = availableNew.SessionDepending,
            };          
        }

        /// <summary>
        /// Maps LED events to availability. Pit limiter, lock-up on each of the four wheels, and
        /// car left or right are On. Both DRS events are CarDepending.
        /// </summary>
        public static Dictionary<LED_EventNew, availableNew> GetLEDDictionary()
        {
            // For example, a TryGetValue on DRS_Active yields CarDepending. An LED event not
            // listed here has no entry, so the caller gets false from TryGetValue and must treat
            // that event as absent.
            return new Dictionary<LED_EventNew, availableNew>
            {
                [LED_EventNew.PitLimiter] = availableNew.On,
                [LED_EventNew.LockUp_FL] = availableNew.On,
                [LED_EventNew.LockUp_FR] = availableNew.On,
                [LED_EventNew.LockUp_RL] = availableNew.On,
                [LED_EventNew.LockUp_RR] = availableNew.On,
                [LED_EventNew.Car_Left] = availableNew.On,
                [LED_EventNew.Car_Right] = availableNew.On,

                [LED_EventNew.DRS_Allowed] = availableNew.CarDepending,
                [LED_EventNew.DRS_Active] = availableNew.CarDepending,
            };
        }
        
        /// <summary>
        /// Maps FIA flags to availability. The five flags listed are all On, and none is marked as
        /// depending on the session or the car.
        /// </summary>
        public static Dictionary<FIA_Flags, availableNew> GetFlagDictionary()
        {
            // The dictionary holds exactly five entries. Any FIA_Flags member not written here
            // gets no entry, so it is reported only through a failed lookup and not as an explicit
            // state.
            return new Dictionary<FIA_Flags, availableNew>
            {
                [FIA_Flags.BlueFlag] = availableNew.On, 
                [FIA_Flags.YellowFlag] = availableNew.On,
                [FIA_Flags.SafetyCar] = availableNew.On,
                [FIA_Flags.WhiteFlag] = availableNew.On,
                [FIA_Flags.GreenFlag] = availableNew.On
            };
        }
    }
}
