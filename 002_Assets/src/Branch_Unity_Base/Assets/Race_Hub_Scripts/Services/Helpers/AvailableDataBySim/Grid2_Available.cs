/*
 * Supplies the same three hard-coded tables as the other classes in this namespace, but its data
 * table lists only SPD, Gear, RPM, RPM_Bar, SysTime and the throttle, brake, clutch and steering
 * bars, each as On. Each method builds a new dictionary per call, so nothing is shared between
 * callers.
 */
using Race_Hub_Scripts.Services.SimData;
using TemporaryObjects = Race_Hub_Scripts.Services.SimData.TemporaryObjects;
using System.Collections.Generic;

namespace Assets.Race_Hub_Scripts.Services.Helpers.AvailableDataBySim
{
    public static class Grid2_Available
    {
        /// <summary>
        /// No lap, sector, position or temperature keys are present, so those KeyShort values are
        /// missing from this table rather than set to another availableNew value.
        /// </summary>
        public static Dictionary<KeyShort, TemporaryObjects.availableNew> GetDataDictionary()
        {
            Dictionary<KeyShort, TemporaryObjects.availableNew> _data = new()
            {
                {KeyShort.SPD, TemporaryObjects.availableNew.On},
                {KeyShort.Gear, TemporaryObjects.availableNew.On},
                {KeyShort.RPM, TemporaryObjects.availableNew.On},
                {KeyShort.RPM_Bar, TemporaryObjects.availableNew.On},
                {KeyShort.SysTime, TemporaryObjects.availableNew.On},
                {KeyShort.Throttle_Bar, TemporaryObjects.availableNew.On},
                {KeyShort.Brake_Bar, TemporaryObjects.availableNew.On},
                {KeyShort.Clutch_Bar, TemporaryObjects.availableNew.On},
                {KeyShort.Steering_D_Bar, TemporaryObjects.availableNew.On}

            };

            return _data;
        }
        public static Dictionary<LED_EventNew, TemporaryObjects.availableNew> GetLEDDictionary()
        {
            Dictionary<LED_EventNew, TemporaryObjects.availableNew> _data = new()
            {
                {LED_EventNew.LockUp_FL, TemporaryObjects.availableNew.On},
                {LED_EventNew.LockUp_FR, TemporaryObjects.availableNew.On},
                {LED_EventNew.LockUp_RL, TemporaryObjects.availableNew.On},
                {LED_EventNew.LockUp_RR, TemporaryObjects.availableNew.On},
            };
            return _data;

        }
        public static Dictionary<FIA_Flags, TemporaryObjects.availableNew> GetFlagDictionary()
        {
            // Left empty, so the flag table has no entries.
            Dictionary<FIA_Flags, TemporaryObjects.availableNew> _data = new()
            {
            };
            return _data;

        }
    }
}
