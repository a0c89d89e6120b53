/*
 * Builds this sim's availability tables with the same three static methods and the same return
 * types as the ACEVO table, so callers can treat both the same way. Each call returns a new
 * dictionary. Every entry present is On, and no CarDepending or SessionDepending values are used.
 * The tables are smaller, the flag table is empty, and any field or event not listed has no key.
 */
using System.Collections.Generic;
using Race_Hub_Scripts.Services.SimData;
using Race_Hub_Scripts.Services.SimData.TemporaryObjects;

namespace Assets.Race_Hub_Scripts.Services.Helpers.AvailableDataBySim
{
    public static class ACR_Available
    {
        /// <summary>
        /// Covers speed, gear, RPM, sector, laps, brake bias, units, session info, tyre and brake
        /// temperatures, tyre pressures and input bars. For timing it lists only the current lap,
        /// current sector 1, personal best and the delta to that best. No key is repeated, so
        /// switching the initializer to { key, value } form would not throw.
        /// </summary>
        public static Dictionary<KeyShort, availableNew> GetDataDictionary()
        {
            return new Dictionary<KeyShort, availableNew>
            {
                //Basic data
                [KeyShort.SPD] = availableNew.On,
                [KeyShort.Gear] = availableNew.On,
                [KeyShort.RPM] = availableNew.On,
                [KeyShort.Sect] = availableNew.On,
                [KeyShort.Laps] = availableNew.On,
                [KeyShort.BBias] = availableNew.On,

                [KeyShort.RPM_Bar] = availableNew.On,

                [KeyShort.DffPB] = availableNew.On,
                [KeyShort.DffPB_D_Bar] = availableNew.On,

                [KeyShort.CurLpt] = availableNew.On,
                [KeyShort.PBlpt] = availableNew.On,
                [KeyShort.CurS1] = availableNew.On,

                [KeyShort.SysTime] = availableNew.On,

                [KeyShort.Unit_Temp] = availableNew.On,
                [KeyShort.Unit_SPD] = availableNew.On,
                [KeyShort.Unit_Press] = availableNew.On,

                [KeyShort.Session] = availableNew.On,
                [KeyShort.Track] = availableNew.On,
                [KeyShort.Car] = availableNew.On,

                [KeyShort.LpsOnTrk] = availableNew.On,
                [KeyShort.LpsInGame] = availableNew.On,

                [KeyShort.FLTyretemp] = availableNew.On,
                [KeyShort.FRTyretemp] = availableNew.On,
                [KeyShort.RLTyretemp] = availableNew.On,
                [KeyShort.RRTyretemp] = availableNew.On,

                [KeyShort.FLBrakeTemp] = availableNew.On,
                [KeyShort.FRBrakeTemp] = availableNew.On,
                [KeyShort.RLBrakeTemp] = availableNew.On,
                [KeyShort.RRBrakeTemp] = availableNew.On,
                [KeyShort.WaterTemp] = availableNew.On,
                [KeyShort.AirTemp] = availableNew.On,
                [KeyShort.TrackTemp] = availableNew.On,

                //Assist Data
                [KeyShort.FLTyrePress] = availableNew.On,
                [KeyShort.FRTyrePress] = availableNew.On,
                [KeyShort.RLTyrePress] = availableNew.On,
                [KeyShort.RRTyrePress] = availableNew.On,

                [KeyShort.Throttle_Bar] = availableNew.On,
                [KeyShort.Brake_Bar] = availableNew.On,
                [KeyShort.Clutch_Bar] = availableNew.On,
                [KeyShort.Steering_D_Bar] = availableNew.On
            };
        }

        /// <summary>
        /// Returns six LED events: the four wheel lock-ups plus ABS and TC activity.
        /// </summary>
        public static Dictionary<LED_EventNew, availableNew> GetLEDDictionary()
        {
            return new Dictionary<LED_EventNew, availableNew>
            {
                [LED_EventNew.LockUp_FL] = availableNew.On,
                [LED_EventNew.LockUp_FR] = availableNew.On,
                [LED_EventNew.LockUp_RL] = availableNew.On,
                [LED_EventNew.LockUp_RR] = availableNew.On,
                [LED_EventNew.ABS_Active] = availableNew.On,
                [LED_EventNew.TC_Active] = availableNew.On
            };
        }

        public static Dictionary<FIA_Flags, availableNew> GetFlagDictionary()
        {
            // Returns an empty dictionary rather than null, so Count is 0, a foreach over it does
            // nothing, and indexer lookups for any flag throw KeyNotFoundException.
            return new Dictionary<FIA_Flags, availableNew>();
        }
    }
}
