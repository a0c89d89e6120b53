/*
 * Supplies the Rennsport availability tables through three static factory methods that return new
 * dictionaries keyed by KeyShort, LED_EventNew and FIA_Flags, each entry mapped to
 * availableNew.On. Nothing is cached or shared, so the methods can be called in any order and each
 * result is independent. Compared with the RBR table, this data set adds fuel, tyre wear and
 * pressure, ABS, TC and BBias entries. It lists sector timing only for S1.
 */
using Race_Hub_Scripts.Services.SimData.TemporaryObjects;
using System.Collections.Generic;
using Race_Hub_Scripts.Services.SimData;

namespace Assets.Race_Hub_Scripts.Services.Helpers.AvailableDataBySim
{
    public static class Rennsport_Available
    {
        /// <summary>
        /// A new dictionary is allocated on every call, so one caller's changes never show up in
        /// another call's result. Any KeyShort member left out, such as Name, WaterTemp or the
        /// Throttle_Bar input bar, is simply absent.
        /// </summary>
        public static Dictionary<KeyShort, availableNew> GetDataDictionary()
        {
            // This uses indexer syntax, so a key written twice overwrites the earlier value
            // instead of throwing. Only CurS1, LastS1, BestS1 and PBS1 appear, so S2 and S3
            // lookups find nothing.
            return new Dictionary<KeyShort, availableNew>
            {
                [KeyShort.BBias] = availableNew.On,
                [KeyShort.SPD] = availableNew.On,
                [KeyShort.Gear] = availableNew.On,
                [KeyShort.RPM] = availableNew.On,
                [KeyShort.Sect] = availableNew.On,
                [KeyShort.Laps] = availableNew.On,
                [KeyShort.RPM_Bar] = availableNew.On,
                [KeyShort.Fuel] = availableNew.On,
                [KeyShort.FlConsAVG] = availableNew.On,
                [KeyShort.FlLpsLeft] = availableNew.On,
                [KeyShort.FlLpsDelt] = availableNew.On,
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
                [KeyShort.LastS1] = availableNew.On,
                [KeyShort.BestS1] = availableNew.On,
                [KeyShort.PBS1] = availableNew.On,
                [KeyShort.RaceTime] = availableNew.On,
                [KeyShort.Elapsedtime] = availableNew.On,
                [KeyShort.SysTime] = availableNew.On,
                [KeyShort.Unit_Temp] = availableNew.On,
                [KeyShort.Unit_SPD] = availableNew.On,
                [KeyShort.Car] = availableNew.On,
                [KeyShort.Track] = availableNew.On,
                [KeyShort.Session] = availableNew.On,
                [KeyShort.LpsOnTrk] = availableNew.On,
                [KeyShort.LpsInGame] = availableNew.On,
                [KeyShort.Wear_FL] = availableNew.On,
                [KeyShort.Wear_FR] = availableNew.On,
                [KeyShort.Wear_RL] = availableNew.On,
                [KeyShort.Wear_RR] = availableNew.On,
                [KeyShort.Wear_FL_Bar] = availableNew.On,
                [KeyShort.Wear_FR_Bar] = availableNew.On,
                [KeyShort.Wear_RL_Bar] = availableNew.On,
                [KeyShort.Wear_RR_Bar] = availableNew.On,
                [KeyShort.FLTyrePress] = availableNew.On,
                [KeyShort.FRTyrePress] = availableNew.On,
                [KeyShort.RLTyrePress] = availableNew.On,
                [KeyShort.RRTyrePress] = availableNew.On,
                [KeyShort.ABS] = availableNew.On,
                [KeyShort.TC] = availableNew.On,

            };

        }

        /// <summary>
        /// Lists three LED events, PitLimiter, ABS_Active and TC_Active, each marked On. Any other
        /// LED_EventNew member is absent from the returned dictionary.
        /// </summary>
        public static Dictionary<LED_EventNew, availableNew> GetLEDDictionary()
        {
            return new Dictionary<LED_EventNew, availableNew>
            {
                [LED_EventNew.PitLimiter] = availableNew.On,
                [LED_EventNew.ABS_Active] = availableNew.On,
                [LED_EventNew.TC_Active] = availableNew.On

            };

        }
        /// <summary>
        /// Returns a new, empty flag dictionary, so no FIA_Flags member is present for Rennsport
        /// and every lookup finds nothing.
        /// </summary>
        public static Dictionary<FIA_Flags, availableNew> GetFlagDictionary()
        {
            return new Dictionary<FIA_Flags, availableNew>
            {


            };

        }
    }
}
