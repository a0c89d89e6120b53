/*
 * Supplies three lookup tables, one for each kind of key: data fields, LED events and flags. Each
 * table maps a key to an availableNew value. Every call builds and returns a new dictionary, so a
 * caller may add, remove or change entries without affecting what later callers receive. A key
 * that is not listed has no entry at all, so readers should use TryGetValue or ContainsKey,
 * because the indexer throws KeyNotFoundException on a missing key. The three methods share no
 * state and can be called in any order.
 */
using Race_Hub_Scripts.Services.SimData;
using TemporaryObjects = Race_Hub_Scripts.Services.SimData.TemporaryObjects;
using System.Collections.Generic;

namespace Assets.Race_Hub_Scripts.Services.Helpers.AvailableDataBySim
{
    /// <summary>
    /// The class has no fields; every table is rebuilt from literals on each call. Its three tables
    /// match DirtR_Available entry for entry, so a change meant for both must be made in both.
    /// </summary>
    public static class DR2_Available
    {
        /// <summary>
        /// Returns 51 entries, all set to availableNew.On. KeyShort members not named here are left
        /// out rather than given another value, so a lookup for them finds nothing.
        /// </summary>
        public static Dictionary<KeyShort, TemporaryObjects.availableNew> GetDataDictionary()
        {
            // The [key] = value form calls the indexer setter instead of Add, so a key listed
            // twice would quietly keep its last value rather than throw; keep each key to one line
            // so an edit is not masked.
            return new Dictionary<KeyShort, TemporaryObjects.availableNew>()
            {
                [KeyShort.SPD] = TemporaryObjects.availableNew.On,

                [KeyShort.Gear] = TemporaryObjects.availableNew.On,

                [KeyShort.RPM] = TemporaryObjects.availableNew.On,

                [KeyShort.Pos] = TemporaryObjects.availableNew.On,

                [KeyShort.Sect] = TemporaryObjects.availableNew.On,

                [KeyShort.Laps] = TemporaryObjects.availableNew.On,

                [KeyShort.RPM_Bar] = TemporaryObjects.availableNew.On,

                [KeyShort.DffLast] = TemporaryObjects.availableNew.On,

                [KeyShort.DffBest] = TemporaryObjects.availableNew.On,

                [KeyShort.DffPB] = TemporaryObjects.availableNew.On,

                [KeyShort.DffBest_D_Bar] = TemporaryObjects.availableNew.On,

                [KeyShort.DffPB_D_Bar] = TemporaryObjects.availableNew.On,

                [KeyShort.CurLpt] = TemporaryObjects.availableNew.On,

                [KeyShort.LastLpt] = TemporaryObjects.availableNew.On,

                [KeyShort.BestLpt] = TemporaryObjects.availableNew.On,

                [KeyShort.PBlpt] = TemporaryObjects.availableNew.On,

                [KeyShort.CurS1] = TemporaryObjects.availableNew.On,

                [KeyShort.CurS2] = TemporaryObjects.availableNew.On,

                [KeyShort.CurS3] = TemporaryObjects.availableNew.On,

                [KeyShort.CurS4] = TemporaryObjects.availableNew.On,

                [KeyShort.LastS1] = TemporaryObjects.availableNew.On,

                [KeyShort.LastS2] = TemporaryObjects.availableNew.On,

                [KeyShort.LastS3] = TemporaryObjects.availableNew.On,

                [KeyShort.LastS4] = TemporaryObjects.availableNew.On,

                [KeyShort.BestS1] = TemporaryObjects.availableNew.On,

                [KeyShort.BestS2] = TemporaryObjects.availableNew.On,

                [KeyShort.BestS3] = TemporaryObjects.availableNew.On,

                [KeyShort.BestS4] = TemporaryObjects.availableNew.On,

                [KeyShort.PBS1] = TemporaryObjects.availableNew.On,

                [KeyShort.PBS2] = TemporaryObjects.availableNew.On,

                [KeyShort.PBS3] = TemporaryObjects.availableNew.On,

                [KeyShort.PBS4] = TemporaryObjects.availableNew.On,

                [KeyShort.RaceTime] = TemporaryObjects.availableNew.On,

                [KeyShort.Elapsedtime] = TemporaryObjects.availableNew.On,

                [KeyShort.SysTime] = TemporaryObjects.availableNew.On,

                [KeyShort.Unit_Temp] = TemporaryObjects.availableNew.On,

                [KeyShort.Unit_SPD] = TemporaryObjects.availableNew.On,

                [KeyShort.Car] = TemporaryObjects.availableNew.On,

                [KeyShort.CarClass] = TemporaryObjects.availableNew.On,

                [KeyShort.Session] = TemporaryObjects.availableNew.On,

                [KeyShort.Track] = TemporaryObjects.availableNew.On,

                [KeyShort.LpsOnTrk] = TemporaryObjects.availableNew.On,

                [KeyShort.LpsInGame] = TemporaryObjects.availableNew.On,

                [KeyShort.FLBrakeTemp] = TemporaryObjects.availableNew.On,

                [KeyShort.FRBrakeTemp] = TemporaryObjects.availableNew.On,

                [KeyShort.RLBrakeTemp] = TemporaryObjects.availableNew.On,

                [KeyShort.RRBrakeTemp] = TemporaryObjects.availableNew.On,

                [KeyShort.Throttle_Bar] = TemporaryObjects.availableNew.On,

                [KeyShort.Brake_Bar] = TemporaryObjects.availableNew.On,

                [KeyShort.Clutch_Bar] = TemporaryObjects.availableNew.On,

                [KeyShort.Steering_D_Bar] = TemporaryObjects.availableNew.On,
            };
        }
        /// <summary>
        /// Maps the four LockUp events (FL, FR, RL, RR) to On; every other LED_EventNew value is
        /// absent from the result.
        /// </summary>
        public static Dictionary<LED_EventNew, TemporaryObjects.availableNew> GetLEDDictionary()
        {
            return new Dictionary<LED_EventNew, TemporaryObjects.availableNew>()
            {
                [LED_EventNew.LockUp_FL] = TemporaryObjects.availableNew.On,
                [LED_EventNew.LockUp_FR] = TemporaryObjects.availableNew.On,
                [LED_EventNew.LockUp_RL] = TemporaryObjects.availableNew.On,
                [LED_EventNew.LockUp_RR] = TemporaryObjects.availableNew.On

            };
        }

        /// <summary>
        /// Returns an empty dictionary: Count is 0, TryGetValue returns false for every FIA_Flags
        /// value, and the indexer throws for each of them.
        /// </summary>
        public static Dictionary<FIA_Flags, TemporaryObjects.availableNew> GetFlagDictionary()
        {
            // The empty initializer still yields a non-null, writable dictionary, so callers can
            // loop over it or add to it without a null check.
            return new Dictionary<FIA_Flags, TemporaryObjects.availableNew>()
            {


            };
        }

    }
}
