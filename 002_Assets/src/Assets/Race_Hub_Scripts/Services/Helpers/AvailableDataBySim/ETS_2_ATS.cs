/*
 * Describes, as three lookup tables, which telemetry values, LED events and flags the ETS_2_ATS
 * source supplies, each marked with an availableNew state. Each of the three static methods builds
 * and returns a new Dictionary on every call, so there is no shared state and no required call
 * order. A caller may add, remove or change entries in its copy without affecting what later calls
 * return.
 */
using System.Collections.Generic;
using Race_Hub_Scripts.Services.SimData;
using Race_Hub_Scripts.Services.SimData.TemporaryObjects;

namespace Assets.Race_Hub_Scripts.Services.Helpers.AvailableDataBySim
{
    public static class ETS_2_ATS
    {
        /// <summary>
        /// Lists the KeyShort values this source supplies, every one marked availableNew.On. A
        /// KeyShort missing from the table has no entry at all: an indexer lookup for it throws
        /// KeyNotFoundException, while TryGetValue returns false.
        /// </summary>
        public static Dictionary<KeyShort, availableNew> GetDataDictionary()
        {
            // The collection initializer calls Add for each pair, so listing the same key twice
            // would compile but throw ArgumentException when this method runs.
            var tempDic = new Dictionary<KeyShort, availableNew>
            {
                { KeyShort.SPD, availableNew.On },
                { KeyShort.Gear, availableNew.On },
                { KeyShort.RPM, availableNew.On },
                { KeyShort.Laps, availableNew.On },
                { KeyShort.RPM_Bar, availableNew.On },
                { KeyShort.Fuel, availableNew.On },
                { KeyShort.Fuel_Bar, availableNew.On },
                { KeyShort.FlConsAVG, availableNew.On },
                { KeyShort.FlLpsLeft, availableNew.On },
                { KeyShort.FlLpsDelt, availableNew.On },
                { KeyShort.FlLpsD_D_Bar, availableNew.On },
                { KeyShort.CurLpt, availableNew.On },
                { KeyShort.LastLpt, availableNew.On },
                { KeyShort.TimeLeft, availableNew.On },
                { KeyShort.SysTime, availableNew.On },
                { KeyShort.Unit_Temp, availableNew.On },
                { KeyShort.Unit_SPD, availableNew.On },
                { KeyShort.Unit_Fuel, availableNew.On },
                { KeyShort.Unit_Press, availableNew.On },
                { KeyShort.Session, availableNew.On },
                { KeyShort.Car, availableNew.On },
                { KeyShort.CarClass, availableNew.On },
                { KeyShort.Wear_FL, availableNew.On },
                { KeyShort.Wear_FR, availableNew.On },
                { KeyShort.Wear_RL, availableNew.On },
                { KeyShort.Wear_RR, availableNew.On },
                { KeyShort.Wear_FL_Bar, availableNew.On },
                { KeyShort.Wear_FR_Bar, availableNew.On },
                { KeyShort.Wear_RL_Bar, availableNew.On },
                { KeyShort.Wear_RR_Bar, availableNew.On },
                { KeyShort.FLBrakeTemp, availableNew.On },
                { KeyShort.FRBrakeTemp, availableNew.On },
                { KeyShort.RLBrakeTemp, availableNew.On },
                { KeyShort.RRBrakeTemp, availableNew.On },
                { KeyShort.WaterTemp, availableNew.On },
                { KeyShort.OilTemp, availableNew.On },
                { KeyShort.OilPress, availableNew.On },
                { KeyShort.Throttle_Bar, availableNew.On },
                { KeyShort.Brake_Bar, availableNew.On },
                { KeyShort.Clutch_Bar, availableNew.On },
                { KeyShort.Steering_D_Bar, availableNew.On }
            };
            return tempDic;
        }

        /// <summary>
        /// Lists the LED_EventNew values this source supplies, all marked availableNew.On. Unlike
        /// the F1 tables in this namespace, it has no CarDepending entries.
        /// </summary>
        public static Dictionary<LED_EventNew, availableNew> GetLEDDictionary()
        {
            var tempDic = new Dictionary<LED_EventNew, availableNew>
            {
                { LED_EventNew.isOverheating, availableNew.On },
                { LED_EventNew.Ignition_Off, availableNew.On },
                { LED_EventNew.Engine_Off, availableNew.On },
                { LED_EventNew.Lowfuel, availableNew.On },
                { LED_EventNew.HandBrake, availableNew.On },
                { LED_EventNew.ParkingLights, availableNew.On },
                { LED_EventNew.LowBeam, availableNew.On },
                { LED_EventNew.HighBeam, availableNew.On },
                { LED_EventNew.HeadLights, availableNew.On },
                { LED_EventNew.Left_Indicator, availableNew.On },
                { LED_EventNew.Right_Indicator, availableNew.On },
            };
            return tempDic;
        }

        /// <summary>
        /// Returns an empty table: no FIA_Flags value is listed, so Count is zero and every lookup
        /// by key finds nothing.
        /// </summary>
        public static Dictionary<FIA_Flags, availableNew> GetFlagDictionary()
        {
            var tempDic = new Dictionary<FIA_Flags, availableNew>()
            {

            };
            // An empty instance is still returned rather than null, so callers can enumerate or
            // query it without first checking for null.
            return tempDic;
        }
    }
}
