/*
 * Builds and holds three lookup tables, keyed by Sim_ID, that give each supported simulator's
 * availability entries for telemetry keys (KeyShort), LED events (LED_EventNew) and flags
 * (FIA_Flags). Each per-sim helper class supplies its own three inner dictionaries. All three
 * outer tables are filled together by one private initializer, the first time any of the three
 * public getters is called. The shared isInitialized flag makes later calls skip the build, so
 * callers don't need to call anything first.
 */
using Assets.Race_Hub_Scripts.Services.Helpers.AvailableDataBySim;
using Race_Hub_Scripts.Services.SimData;
using Race_Hub_Scripts.Services.SimData.TemporaryObjects;
using System.Collections.Generic;

namespace Race_Hub_Scripts.Services.Helpers
{
    public static class AvailableData
    {
        /// <summary>
        /// Per-sim availability of KeyShort entries. It stays null until the first getter call
        /// builds it.
        /// </summary>
        private static Dictionary<Sim_ID, Dictionary<KeyShort, availableNew>> dataDict;
        /// <summary>
        /// Per-sim availability of LED_EventNew entries. It is built in the same pass as dataDict,
        /// so all three tables always hold the same set of Sim_ID keys.
        /// </summary>
        private static Dictionary<Sim_ID, Dictionary<LED_EventNew, availableNew>> LED_Dict;
        /// <summary>
        /// Per-sim availability of FIA_Flags entries. It is filled alongside the other two tables.
        /// </summary>
        private static Dictionary<Sim_ID, Dictionary<FIA_Flags, availableNew>> Flag_Dict;
        /// <summary>
        /// Returns the stored outer dictionary itself, not a copy. Any entry a caller adds, removes
        /// or changes is therefore seen by every later caller of this getter.
        /// </summary>
        public static Dictionary<Sim_ID, Dictionary<KeyShort, availableNew>> GetDictionary()
        {
            if (!isInitialized)
            {
                initializeDictionary();
            }

            return dataDict;
        }
        /// <summary>
        /// Works like GetDictionary, but returns the LED table. The first call to any of the three
        /// getters builds all three tables, so calling this one first also prepares the data and
        /// flag tables.
        /// </summary>
        public static Dictionary<Sim_ID, Dictionary<LED_EventNew, availableNew>> GetLEDDictionary()
        {
            if (!isInitialized)
            {
                initializeDictionary();
            }

            return LED_Dict;
        }
        /// <summary>
        /// Works like the other two getters, but returns the flag table. It checks the same shared
        /// isInitialized flag.
        /// </summary>
        public static Dictionary<Sim_ID, Dictionary<FIA_Flags, availableNew>> GetFlagDictionary()
        {
            if (!isInitialized)
            {
                initializeDictionary();
            }

            return Flag_Dict;
        }
        /// <summary>
        /// Shared by all three getters. It turns true only after every Add in initializeDictionary
        /// has finished.
        /// </summary>
        static bool isInitialized = false;
        /// <summary>
        /// Fills all three tables in one pass, one block of three Adds per simulator.
        /// Dictionary.Add throws ArgumentException on a key that is already present, so each Sim_ID
        /// may appear only once in each table. A new simulator needs one new block with its own
        /// key, added to all three tables so they keep matching key sets.
        /// </summary>
        private static void initializeDictionary()
        {
            // Fresh instances are created at the start of each build. If a helper throws partway,
            // isInitialized stays false, and the next getter call starts again from empty tables
            // instead of failing on keys that were already added.
            dataDict = new();
            LED_Dict = new();
            Flag_Dict = new();
            
            // Each block asks the sim's helper class for its three inner dictionaries and stores
            // them under that sim's key. The helper decides which keys, events or flags are listed
            // and what availableNew value each one gets.
            dataDict.Add(Sim_ID.AC, AC_Available.GetDataDictionary());
            LED_Dict.Add(Sim_ID.AC, AC_Available.GetLEDDictionary());
            Flag_Dict.Add(Sim_ID.AC, AC_Available.GetFlagDictionary());

            dataDict.Add(Sim_ID.ACC, ACC_Available.GetDataDictionary());
            LED_Dict.Add(Sim_ID.ACC, ACC_Available.GetLEDDictionary());
            Flag_Dict.Add(Sim_ID.ACC, ACC_Available.GetFlagDictionary());

            dataDict.Add(Sim_ID.ACEVO, ACEVO_Available.GetDataDictionary());
            LED_Dict.Add(Sim_ID.ACEVO, ACEVO_Available.GetLEDDictionary());
            Flag_Dict.Add(Sim_ID.ACEVO, ACEVO_Available.GetFlagDictionary());
            
            dataDict.Add(Sim_ID.ACR, ACR_Available.GetDataDictionary());
            LED_Dict.Add(Sim_ID.ACR, ACR_Available.GetLEDDictionary());
            Flag_Dict.Add(Sim_ID.ACR, ACR_Available.GetFlagDictionary());

            dataDict.Add(Sim_ID.AMS, AMS_Available.GetDataDictionary());
            LED_Dict.Add(Sim_ID.AMS, AMS_Available.GetLEDDictionary());
            Flag_Dict.Add(Sim_ID.AMS, AMS_Available.GetFlagDictionary());

            dataDict.Add(Sim_ID.AMS_2, AMS_2_Available.GetDataDictionary());
            LED_Dict.Add(Sim_ID.AMS_2, AMS_2_Available.GetLEDDictionary());
            Flag_Dict.Add(Sim_ID.AMS_2, AMS_2_Available.GetFlagDictionary());

            // ATS and ETS2 are two separate Sim_ID keys filled from the same ETS_2_ATS helper.
            // Both keys therefore get whatever that helper returns for each of its three calls.
            dataDict.Add(Sim_ID.ATS, ETS_2_ATS.GetDataDictionary());
            LED_Dict.Add(Sim_ID.ATS, ETS_2_ATS.GetLEDDictionary());
            Flag_Dict.Add(Sim_ID.ATS, ETS_2_ATS.GetFlagDictionary());

            dataDict.Add(Sim_ID.ETS2, ETS_2_ATS.GetDataDictionary());
            LED_Dict.Add(Sim_ID.ETS2, ETS_2_ATS.GetLEDDictionary());
            Flag_Dict.Add(Sim_ID.ETS2, ETS_2_ATS.GetFlagDictionary());

            // Lookup by Sim_ID does not depend on the order of these Adds. The sequence only
            // matters for which Add throws first if a key is ever repeated.
            dataDict.Add(Sim_ID.BeamNG, BeamNG_Available.GetDataDictionary());
            LED_Dict.Add(Sim_ID.BeamNG, BeamNG_Available.GetLEDDictionary());
            Flag_Dict.Add(Sim_ID.BeamNG, BeamNG_Available.GetFlagDictionary());

            dataDict.Add(Sim_ID.Dirt4, Dirt4_Available.GetDataDictionary());
            LED_Dict.Add(Sim_ID.Dirt4, Dirt4_Available.GetLEDDictionary());
            Flag_Dict.Add(Sim_ID.Dirt4, Dirt4_Available.GetFlagDictionary());

            dataDict.Add(Sim_ID.DirtR, DirtR_Available.GetDataDictionary());
            LED_Dict.Add(Sim_ID.DirtR, DirtR_Available.GetLEDDictionary());
            Flag_Dict.Add(Sim_ID.DirtR, DirtR_Available.GetFlagDictionary());

            dataDict.Add(Sim_ID.DR2, DR2_Available.GetDataDictionary());
            LED_Dict.Add(Sim_ID.DR2, DR2_Available.GetLEDDictionary());
            Flag_Dict.Add(Sim_ID.DR2, DR2_Available.GetFlagDictionary());

            dataDict.Add(Sim_ID.F1_2019, F1_2019_Available.GetDataDictionary());
            LED_Dict.Add(Sim_ID.F1_2019, F1_2019_Available.GetLEDDictionary());
            Flag_Dict.Add(Sim_ID.F1_2019, F1_2019_Available.GetFlagDictionary());

            dataDict.Add(Sim_ID.F1_2020, F1_2020_Available.GetDataDictionary());
            LED_Dict.Add(Sim_ID.F1_2020, F1_2020_Available.GetLEDDictionary());
            Flag_Dict.Add(Sim_ID.F1_2020, F1_2020_Available.GetFlagDictionary());

            dataDict.Add(Sim_ID.F1_2021, F1_2021_Available.GetDataDictionary());
            LED_Dict.Add(Sim_ID.F1_2021, F1_2021_Available.GetLEDDictionary());
            Flag_Dict.Add(Sim_ID.F1_2021, F1_2021_Available.GetFlagDictionary());

            dataDict.Add(Sim_ID.F1_2022, F1_2022_Available.GetDataDictionary());
            LED_Dict.Add(Sim_ID.F1_2022, F1_2022_Available.GetLEDDictionary());
            Flag_Dict.Add(Sim_ID.F1_2022, F1_2022_Available.GetFlagDictionary());

            dataDict.Add(Sim_ID.F1_2023, F1_2023_Available.GetDataDictionary());
            LED_Dict.Add(Sim_ID.F1_2023, F1_2023_Available.GetLEDDictionary());
            Flag_Dict.Add(Sim_ID.F1_2023, F1_2023_Available.GetFlagDictionary());

            dataDict.Add(Sim_ID.F1_2024, F1_2024_Available.GetDataDictionary());
            LED_Dict.Add(Sim_ID.F1_2024, F1_2024_Available.GetLEDDictionary());
            Flag_Dict.Add(Sim_ID.F1_2024, F1_2024_Available.GetFlagDictionary());

            dataDict.Add(Sim_ID.F1_2025, F1_2025_Available.GetDataDictionary());
            LED_Dict.Add(Sim_ID.F1_2025, F1_2025_Available.GetLEDDictionary());
            Flag_Dict.Add(Sim_ID.F1_2025, F1_2025_Available.GetFlagDictionary());

            dataDict.Add(Sim_ID.FMS, FMS_Available.GetDataDictionary());
            LED_Dict.Add(Sim_ID.FMS, FMS_Available.GetLEDDictionary());
            Flag_Dict.Add(Sim_ID.FMS, FMS_Available.GetFlagDictionary());

            // FH_6 sits between FMS and FMS_7. As with every other block, it still needs an entry
            // in all three tables.
            dataDict.Add(Sim_ID.FH_6, FH_6_Available.GetDataDictionary());
            LED_Dict.Add(Sim_ID.FH_6, FH_6_Available.GetLEDDictionary());
            Flag_Dict.Add(Sim_ID.FH_6, FH_6_Available.GetFlagDictionary());

            dataDict.Add(Sim_ID.FMS_7, FMS_7_Available.GetDataDictionary());
            LED_Dict.Add(Sim_ID.FMS_7, FMS_7_Available.GetLEDDictionary());
            Flag_Dict.Add(Sim_ID.FMS_7, FMS_7_Available.GetFlagDictionary());

            dataDict.Add(Sim_ID.GRID19, GRID19_Available.GetDataDictionary());
            LED_Dict.Add(Sim_ID.GRID19, GRID19_Available.GetLEDDictionary());
            Flag_Dict.Add(Sim_ID.GRID19, GRID19_Available.GetFlagDictionary());

            dataDict.Add(Sim_ID.Grid2, Grid2_Available.GetDataDictionary());
            LED_Dict.Add(Sim_ID.Grid2, Grid2_Available.GetLEDDictionary());
            Flag_Dict.Add(Sim_ID.Grid2, Grid2_Available.GetFlagDictionary());

            dataDict.Add(Sim_ID.GridA, GridA_Available.GetDataDictionary());
            LED_Dict.Add(Sim_ID.GridA, GridA_Available.GetLEDDictionary());
            Flag_Dict.Add(Sim_ID.GridA, GridA_Available.GetFlagDictionary());

            dataDict.Add(Sim_ID.GridL, GridL_Available.GetDataDictionary());
            LED_Dict.Add(Sim_ID.GridL, GridL_Available.GetLEDDictionary());
            Flag_Dict.Add(Sim_ID.GridL, GridL_Available.GetFlagDictionary());

            // A Sim_ID value that is never added in this method has no entry in any of the three
            // tables.
            dataDict.Add(Sim_ID.iRace, iRace_Available.GetDataDictionary());
            LED_Dict.Add(Sim_ID.iRace, iRace_Available.GetLEDDictionary());
            Flag_Dict.Add(Sim_ID.iRace, iRace_Available.GetFlagDictionary());

            dataDict.Add(Sim_ID.KartK, KartK_Available.GetDataDictionary());
            LED_Dict.Add(Sim_ID.KartK, KartK_Available.GetLEDDictionary());
            Flag_Dict.Add(Sim_ID.KartK, KartK_Available.GetFlagDictionary());

            dataDict.Add(Sim_ID.LMU, LMU_Available.GetDataDictionary());
            LED_Dict.Add(Sim_ID.LMU, LMU_Available.GetLEDDictionary());
            Flag_Dict.Add(Sim_ID.LMU, LMU_Available.GetFlagDictionary());

            dataDict.Add(Sim_ID.pCARS, pCARS_Available.GetDataDictionary());
            LED_Dict.Add(Sim_ID.pCARS, pCARS_Available.GetLEDDictionary());
            Flag_Dict.Add(Sim_ID.pCARS, pCARS_Available.GetFlagDictionary());

            dataDict.Add(Sim_ID.pCARS_2, pCARS_2_Available.GetDataDictionary());
            LED_Dict.Add(Sim_ID.pCARS_2, pCARS_2_Available.GetLEDDictionary());
            Flag_Dict.Add(Sim_ID.pCARS_2, pCARS_2_Available.GetFlagDictionary());

            dataDict.Add(Sim_ID.pCARS_3, pCARS_3_Available.GetDataDictionary());
            LED_Dict.Add(Sim_ID.pCARS_3, pCARS_3_Available.GetLEDDictionary());
            Flag_Dict.Add(Sim_ID.pCARS_3, pCARS_3_Available.GetFlagDictionary());

            dataDict.Add(Sim_ID.PMR, PMR_Available.GetDataDictionary());
            LED_Dict.Add(Sim_ID.PMR, PMR_Available.GetLEDDictionary());
            Flag_Dict.Add(Sim_ID.PMR, PMR_Available.GetFlagDictionary());

            dataDict.Add(Sim_ID.rF2, rF2_Available.GetDataDictionary());
            LED_Dict.Add(Sim_ID.rF2, rF2_Available.GetLEDDictionary());
            Flag_Dict.Add(Sim_ID.rF2, rF2_Available.GetFlagDictionary());

            dataDict.Add(Sim_ID.rFactor, rFactor_Available.GetDataDictionary());
            LED_Dict.Add(Sim_ID.rFactor, rFactor_Available.GetLEDDictionary());
            Flag_Dict.Add(Sim_ID.rFactor, rFactor_Available.GetFlagDictionary());

            // rFactor_Demo uses the same rFactor_Available helper as rFactor. Both keys get the
            // helper's data, LED and flag dictionaries.
            dataDict.Add(Sim_ID.rFactor_Demo, rFactor_Available.GetDataDictionary());
            LED_Dict.Add(Sim_ID.rFactor_Demo, rFactor_Available.GetLEDDictionary());
            Flag_Dict.Add(Sim_ID.rFactor_Demo, rFactor_Available.GetFlagDictionary());

            // rFactor_Steam is a third key backed by rFactor_Available, so all three rFactor keys
            // are filled from the same source.
            dataDict.Add(Sim_ID.rFactor_Steam, rFactor_Available.GetDataDictionary());
            LED_Dict.Add(Sim_ID.rFactor_Steam, rFactor_Available.GetLEDDictionary());
            Flag_Dict.Add(Sim_ID.rFactor_Steam, rFactor_Available.GetFlagDictionary());

            dataDict.Add(Sim_ID.R3E, R3E_Available.GetDataDictionary());
            LED_Dict.Add(Sim_ID.R3E, R3E_Available.GetLEDDictionary());
            Flag_Dict.Add(Sim_ID.R3E, R3E_Available.GetFlagDictionary());

            dataDict.Add(Sim_ID.RBR, RBR_Available.GetDataDictionary());
            LED_Dict.Add(Sim_ID.RBR, RBR_Available.GetLEDDictionary());
            Flag_Dict.Add(Sim_ID.RBR, RBR_Available.GetFlagDictionary());

            dataDict.Add(Sim_ID.Rennsport, Rennsport_Available.GetDataDictionary());
            LED_Dict.Add(Sim_ID.Rennsport, Rennsport_Available.GetLEDDictionary());
            Flag_Dict.Add(Sim_ID.Rennsport, Rennsport_Available.GetFlagDictionary());

            dataDict.Add(Sim_ID.WF_2, WF_2_Available.GetDataDictionary());
            LED_Dict.Add(Sim_ID.WF_2, WF_2_Available.GetLEDDictionary());
            Flag_Dict.Add(Sim_ID.WF_2, WF_2_Available.GetFlagDictionary());

            dataDict.Add(Sim_ID.WRC, WRC_Available.GetDataDictionary());
            LED_Dict.Add(Sim_ID.WRC, WRC_Available.GetLEDDictionary());
            Flag_Dict.Add(Sim_ID.WRC, WRC_Available.GetFlagDictionary());

            // WRC_G is the last block. Any simulator added after it must still come before the
            // isInitialized assignment, or it would be missing until a rebuild that never happens.
            dataDict.Add(Sim_ID.WRC_G, WRC_G_Available.GetDataDictionary());
            LED_Dict.Add(Sim_ID.WRC_G, WRC_G_Available.GetLEDDictionary());
            Flag_Dict.Add(Sim_ID.WRC_G, WRC_G_Available.GetFlagDictionary());

            // The flag is set only after the last Add succeeds. An exception in any helper or Add
            // therefore leaves it false, and the next getter call rebuilds everything.
            isInitialized = true;
        }

    }
}
