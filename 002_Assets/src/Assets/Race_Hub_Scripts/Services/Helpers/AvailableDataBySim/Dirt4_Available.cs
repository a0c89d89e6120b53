/*
 * Gives nine KeyShort entries, four LED_EventNew lockup entries and an empty flag table, with
 * every present entry set to availableNew.On. Each method returns a new Dictionary per call and no
 * state is shared.
 */
using Race_Hub_Scripts.Services.SimData;
using Race_Hub_Scripts.Services.SimData.TemporaryObjects;
using System.Collections.Generic;


namespace Assets.Race_Hub_Scripts.Services.Helpers.AvailableDataBySim
{
    public static class Dirt4_Available
    {
        /// <summary>
        /// No entry here uses availableNew.CarDepending or SessionDepending; Fuel, Unit_ and
        /// temperature keys are absent, so only the listed keys exist in the result.
        /// </summary>
        public static Dictionary<KeyShort, availableNew> GetDataDictionary()
        {
            return new Dictionary<KeyShort, availableNew>
            {
                [KeyShort.SPD] = availableNew.On,
                [KeyShort.Gear] = availableNew.On,
                [KeyShort.RPM] = availableNew.On,
                [KeyShort.RPM_Bar] = availableNew.On,
                [KeyShort.SysTime] = availableNew.On,

                [KeyShort.Throttle_Bar] = availableNew.On,
                [KeyShort.Brake_Bar] = availableNew.On,
                [KeyShort.Clutch_Bar] = availableNew.On,
                [KeyShort.Steering_D_Bar] = availableNew.On,
            };
        }
        public static Dictionary<LED_EventNew, availableNew> GetLEDDictionary()
        {
            return new Dictionary<LED_EventNew, availableNew>
            {
                [LED_EventNew.LockUp_FL] = availableNew.On,
                [LED_EventNew.LockUp_FR] = availableNew.On,
                [LED_EventNew.LockUp_RL] = availableNew.On,
                [LED_EventNew.LockUp_RR] = availableNew.On,
            };
        }

        /// <summary>
        /// Like the BeamNG_Available flag table, this returns an empty, non-null dictionary.
        /// </summary>
        public static Dictionary<FIA_Flags, availableNew> GetFlagDictionary()
        {
            return new Dictionary<FIA_Flags, availableNew>
            {

            };
        }
    }
}
