/*
 * Supplies the RBR availability tables through three static factory methods, each building and
 * returning a new dictionary keyed by KeyShort data fields, LED_EventNew events or FIA_Flags. The
 * methods share no state and can be called in any order. Every entry present maps to
 * availableNew.On.
 */
using Race_Hub_Scripts.Services.SimData.TemporaryObjects;
using Race_Hub_Scripts.Services.SimData;
using System.Collections.Generic;

namespace Assets.Race_Hub_Scripts.Services.Helpers.AvailableDataBySim
{
    public static class RBR_Available
    { 
        /// <summary>
        /// Each call builds a new dictionary, so a caller that edits the result does not change
        /// what later calls return. KeyShort members not listed, such as Fuel or the Wear_ entries,
        /// are absent from the dictionary rather than mapped to another value.
        /// </summary>
        public static Dictionary<KeyShort, availableNew> GetDataDictionary()
        {
            // The indexer initializer assigns through the setter, so a repeated key silently keeps
            // its last value instead of throwing as Add would. Sector timing covers S1 through S3
            // for the current, last, best and PB sets.
            return new Dictionary<KeyShort, availableNew>
            {
                [KeyShort.SPD] = availableNew.On,
                [KeyShort.Gear] = availableNew.On,
                [KeyShort.RPM] = availableNew.On,
                [KeyShort.Sect] = availableNew.On,
                [KeyShort.Laps] = availableNew.On,
                [KeyShort.RPM_Bar] = availableNew.On,
                [KeyShort.DffLast] = availableNew.On,
                [KeyShort.DffBest] = availableNew.On,
                [KeyShort.DffPB] = availableNew.On,
                [KeyShort.DffBest_D_Bar] = availableNew.On,
                [KeyShort.DffPB_D_Bar] = availableNew.On,
                [KeyShort.CurLpt] = availableNew.On,
                [KeyShort.LastLpt] = availableNew.On,
                [KeyShort.BestLpt] = availableNew.On,
                [KeyShort.PBlpt] = availableNew.On,
                [KeyShort.CurS1] = availableNew.On,
                [KeyShort.CurS2] = availableNew.On,
                [KeyShort.CurS3] = availableNew.On,
                [KeyShort.LastS1] = availableNew.On,
                [KeyShort.LastS2] = availableNew.On,
                [KeyShort.LastS3] = availableNew.On,
                [KeyShort.BestS1] = availableNew.On,
                [KeyShort.BestS2] = availableNew.On,
                [KeyShort.BestS3] = availableNew.On,
                [KeyShort.PBS1] = availableNew.On,
                [KeyShort.PBS2] = availableNew.On,
                [KeyShort.PBS3] = availableNew.On,
                [KeyShort.RaceTime] = availableNew.On,
                [KeyShort.SysTime] = availableNew.On,
                [KeyShort.Unit_Temp] = availableNew.On,
                [KeyShort.Unit_SPD] = availableNew.On,
                [KeyShort.Car] = availableNew.On,
                [KeyShort.Name] = availableNew.On,
                [KeyShort.Track] = availableNew.On,
                [KeyShort.LpsOnTrk] = availableNew.On,
                [KeyShort.LpsInGame] = availableNew.On,
                [KeyShort.WaterTemp] = availableNew.On,
                [KeyShort.Throttle_Bar] = availableNew.On,
                [KeyShort.Brake_Bar] = availableNew.On,
                [KeyShort.Clutch_Bar] = availableNew.On,
                [KeyShort.Steering_D_Bar] = availableNew.On,

            };

        }

        /// <summary>
        /// Returns an empty dictionary, so a lookup for any LED event finds no entry and
        /// TryGetValue returns false.
        /// </summary>
        public static Dictionary<LED_EventNew, availableNew> GetLEDDictionary()
        {
            return new Dictionary<LED_EventNew, availableNew>
            {

            };

        }
        /// <summary>
        /// Also returns a fresh, empty dictionary, so no FIA flag is listed as available for RBR.
        /// </summary>
        public static Dictionary<FIA_Flags, availableNew> GetFlagDictionary()
        {
            return new Dictionary<FIA_Flags, availableNew>
            {

            };

        }
    }
}
