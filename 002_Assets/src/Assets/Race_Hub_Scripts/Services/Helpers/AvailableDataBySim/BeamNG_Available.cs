/*
 * Gives the same three lookup tables as AMS_Available, mapping KeyShort, LED_EventNew and
 * FIA_Flags values to availableNew, but with different keys and states. The methods keep no state,
 * build a fresh Dictionary on every call and can be called in any order.
 */
using Race_Hub_Scripts.Services.SimData;
using Race_Hub_Scripts.Services.SimData.TemporaryObjects;
using System.Collections.Generic;


namespace Assets.Race_Hub_Scripts.Services.Helpers.AvailableDataBySim
{
    public static class BeamNG_Available
    {
        /// <summary>
        /// Most entries are availableNew.On; the four corner BrakeTemp keys are the only ones set
        /// to availableNew.CarDepending. Keys present in the AMS_Available table, such as Pos,
        /// Laps, Sect and the Wear keys, have no entry here.
        /// </summary>
        public static Dictionary<KeyShort, availableNew> GetDataDictionary()
        {
            return new Dictionary<KeyShort, availableNew>
            {
                [KeyShort.SPD] = availableNew.On,
                [KeyShort.Gear] = availableNew.On,
                [KeyShort.RPM] = availableNew.On,
                [KeyShort.RPM_Bar] = availableNew.On,
                [KeyShort.Fuel] = availableNew.On,
                [KeyShort.Fuel_Bar] = availableNew.On,
                [KeyShort.SysTime] = availableNew.On,
                [KeyShort.Unit_Temp] = availableNew.On,
                [KeyShort.Unit_SPD] = availableNew.On,
                [KeyShort.Unit_Fuel] = availableNew.On,
                [KeyShort.Unit_Press] = availableNew.On,

                [KeyShort.WaterTemp] = availableNew.On,
                [KeyShort.OilTemp] = availableNew.On,
                [KeyShort.OilPress] = availableNew.On,
                [KeyShort.FLTyrePress] = availableNew.On,
                [KeyShort.FRTyrePress] = availableNew.On,
                [KeyShort.RLTyrePress] = availableNew.On,
                [KeyShort.RRTyrePress] = availableNew.On,

                [KeyShort.Throttle_Bar] = availableNew.On,
                [KeyShort.Brake_Bar] = availableNew.On,
                [KeyShort.Clutch_Bar] = availableNew.On,
                [KeyShort.Steering_D_Bar] = availableNew.On,

                [KeyShort.FLBrakeTemp] = availableNew.CarDepending,
                [KeyShort.FRBrakeTemp] = availableNew.CarDepending,
                [KeyShort.RLBrakeTemp] = availableNew.CarDepending,
                [KeyShort.RRBrakeTemp] = availableNew.CarDepending,
            };
        }
        /// <summary>
        /// Returns sixteen LED_EventNew entries, all availableNew.On; Car_Left and Car_Right, which
        /// the AMS_Available table holds, are absent here.
        /// </summary>
        public static Dictionary<LED_EventNew, availableNew> GetLEDDictionary()
        {
            return new Dictionary<LED_EventNew, availableNew>
            {
                [LED_EventNew.OSP] = availableNew.On,
                [LED_EventNew.LockUp_FL] = availableNew.On,
                [LED_EventNew.LockUp_FR] = availableNew.On,
                [LED_EventNew.LockUp_RL] = availableNew.On,
                [LED_EventNew.LockUp_RR] = availableNew.On,
                [LED_EventNew.Ignition_Off] = availableNew.On,
                [LED_EventNew.Engine_Off] = availableNew.On,
                [LED_EventNew.Lowfuel] = availableNew.On,
                [LED_EventNew.HandBrake] = availableNew.On,
                [LED_EventNew.ParkingLights] = availableNew.On,
                [LED_EventNew.LowBeam] = availableNew.On,
                [LED_EventNew.HighBeam] = availableNew.On,
                [LED_EventNew.ESP_Active] = availableNew.On,
                [LED_EventNew.ABS_Active] = availableNew.On,
                [LED_EventNew.Left_Indicator] = availableNew.On,
                [LED_EventNew.Right_Indicator] = availableNew.On,
            };
        }

        /// <summary>
        /// Returns an empty dictionary, not null: its Count is 0, so a lookup for any FIA_Flags
        /// value finds no entry while the caller can still enumerate the table safely as zero
        /// items.
        /// </summary>
        public static Dictionary<FIA_Flags, availableNew> GetFlagDictionary()
        {
            return new Dictionary<FIA_Flags, availableNew>
            {

            };
        }
    }
}
