/*
 * Rolls back or corrects a driver's recorded lap and sector times and keeps the ranked best-time
 * lists and display dictionaries consistent afterwards. Each driver's laps list uses index 0 for
 * the lap in progress and indices 1 and up for completed laps. The parallel lapsColor and lapsData
 * lists share those indices, and per-driver lists of best lap and best sector lap numbers are read
 * at index 0 as the current best. Session-wide and per-class best lists hold entries tagged with a
 * driverID and lapNum, are shared by all drivers, and their head entries feed the global
 * dataDictionary and colorDictionary. The removal methods follow one order: prune entries that
 * point at removed data, blank the displays whose head was removed, change the lap data, then
 * recolor and refill displays from the new heads or rescan drivers with the Find helpers.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Race_Hub_Scripts.Services.SimData
{
    public static partial class GlobalSimData
    {

        /// <summary>
        /// Clears the sectors of one lap, from the 1-based fromSector through the last sector, and
        /// unwinds every best-time entry that pointed at them. lapNum is an index into the driver's
        /// laps, so 0 means the lap in progress. For example, with three sectors, fromSector 2 and
        /// lapNum 0, it clears indices 1 and 2 of the current lap and then puts the driver back in
        /// sector 2 with one sector completed.
        /// </summary>
        public static void RemoveSector(int driverID, int fromSector, int lapNum = 0)   //fromSector from 1 to all sectors count
        {
            // A fromSector of 0 or less would start the sector loop at a negative index, so it is
            // rejected before any state changes.
            if (fromSector < 1)
            {
                return;
            }

            // An unknown driver is logged through AddKeyNotFount and nothing is changed.
            if (!driversDictionary.ContainsKey(driverID))
            {
                AddKeyNotFount("driversDictionary", driverID + "] @ 5467");
                return;
            }

            if (driversDictionary[driverID].laps.Count < 1)
            {
                return;
            }

            // lapNum must be an existing index into laps; 0 is accepted and targets the lap in
            // progress.
            if (lapNum < 0 || lapNum >= driversDictionary[driverID].laps.Count)
            {
                return;
            }

            // A fromSector beyond the lap's sector count leaves nothing to clear.
            if (driversDictionary[driverID].laps[lapNum].sectors.Length < fromSector)
            {
                return;
            }

            string className = driversDictionary[driverID].carClassName;

            // An empty class name is handled like no class, so the class-best lists are skipped
            // below.
            if (className == "")
            {
                className = null;
            }

            // These collect 0-based sectors whose head entry was removed. They are refreshed only
            // after the loop has cleared every sector, so new heads and colors are read from the
            // fully pruned lists.
            List<int> driverSectorsToUpdate = new List<int>();
            List<int> sessionSectorsToUpdate = new List<int>();
            List<int> classSectorsToUpdate = new List<int>();

            // s is 0-based, so fromSector 1 starts at index 0 and every sector of the lap is
            // cleared.
            for (int s = fromSector - 1; s < driversDictionary[driverID].laps[lapNum].sectors.Length; s++)
            {
                // The driver's own best list for this sector is pruned of every entry naming this
                // lap.
                if (driversDictionary[driverID].bestSectorsLapNums[s].Count > 0)
                {
                    // The loop walks backwards so that RemoveAt does not shift entries that are
                    // still to be visited. The head at index 0 is checked last.
                    for (int k = driversDictionary[driverID].bestSectorsLapNums[s].Count - 1; k >= 0; k--)
                    {
                        if (driversDictionary[driverID].bestSectorsLapNums[s][k] == lapNum)
                        {
                            driversDictionary[driverID].bestSectorsLapNums[s].RemoveAt(k);

                            // Index 0 is the driver's fastest lap for this sector. Losing it
                            // blanks the Fastest display until a new head is read after the loop.
                            if (k == 0)
                            {
                                driverSectorsToUpdate.Add(s);

                                // Display keys are formed by adding the 1-based sector number s +
                                // 1 to the base KeyShort value; the same scheme is used for every
                                // per-sector key below.
                                driversDictionary[driverID].infoDictionary[KeyShort.FastestS1 + s + 1] = new CustomTimes();
                                driversDictionary[driverID].colorDictionary[KeyShort.FastestS1 + s + 1] = ColorStyleNamesDisplay.NORMAL_OFFWHITE;
                            }
                        }
                    }
                }

                // Class entries come from all drivers of the class, so an entry matches only if
                // both the lap number and this driver's ID agree.
                if (className != null && classBestSectorsObjDictionary.ContainsKey(className))
                {
                    for (int k = classBestSectorsObjDictionary[className][s].Count - 1; k >= 0; k--)
                    {
                        if (classBestSectorsObjDictionary[className][s][k].lapNum == lapNum
                            && classBestSectorsObjDictionary[className][s][k].driverID == driverID)
                        {
                            classBestSectorsObjDictionary[className][s].RemoveAt(k);

                            if (k == 0)
                            {
                                classSectorsToUpdate.Add(s);
                            }

                            // The global class-fastest display belongs to the player's class, so
                            // it is blanked only when the affected class is the player's class and
                            // the player is known.
                            if (k == 0 && playerID != null)
                            {
                                if (!driversDictionary.ContainsKey((int)playerID))
                                {
                                    AddKeyNotFount("driversDictionary", playerID + "] @ 5297");
                                }
                                else
                                {
                                    if (className == driversDictionary[(int)playerID].carClassName)
                                    {
                                        dataDictionary[KeyShort.ClassFastestS1 + s + 1] = new CustomTimes();
                                        colorDictionary[KeyShort.ClassFastestS1 + s + 1] = ColorStyleNamesDisplay.NORMAL_OFFWHITE;
                                    }
                                }
                            }
                        }
                    }
                }

                // Session entries come from every driver. Only this driver's entry for this lap is
                // removed, and a removed head blanks the session-best display for the sector.
                for (int k = sessionBestSectorsObj[s].Count - 1; k >= 0; k--)
                {
                    if (sessionBestSectorsObj[s][k].lapNum == lapNum && sessionBestSectorsObj[s][k].driverID == driverID)
                    {
                        sessionBestSectorsObj[s].RemoveAt(k);

                        if (k == 0)
                        {
                            sessionSectorsToUpdate.Add(s);

                            dataDictionary[KeyShort.SBs1 + s + 1] = new CustomTimes();
                            colorDictionary[KeyShort.SBs1 + s + 1] = ColorStyleNamesDisplay.NORMAL_OFFWHITE;
                        }
                    }
                }

                // The sector itself is reset to an empty time with the neutral color.
                driversDictionary[driverID].laps[lapNum].sectors[s] = new CustomTimes();
                driversDictionary[driverID].lapsColor[lapNum].sectors[s] = ColorStyleNamesDisplay.NORMAL_OFFWHITE;

                // Picks which per-driver display mirrors this sector. Lap 0 uses the
                // current-sector keys and the latest completed lap uses the last-sector keys. Any
                // other lap has no mirrored display, so infoKey stays None.
                KeyShort infoKey = KeyShort.None;
                if (lapNum == 0)
                {
                    infoKey = KeyShort.CurrentS1 + s + 1;
                    // Stores the invalid flag of the sector that was just reset, so the
                    // current-sector flag matches the empty time.
                    driversDictionary[driverID].infoDictionary[KeyShort.CurrentS1InValid + s + 1] = driversDictionary[driverID].laps[lapNum].sectors[s].inValid;
                }
                else
                {
                    if (lapNum == driversDictionary[driverID].laps.Count - 1)
                    {
                        infoKey = KeyShort.LastS1 + s + 1;

                        KeyShort infoKeyLastS1InValid = KeyShort.LastS1InValid + s + 1;
                        // The last-sector invalid flag is refreshed for the same reason when the
                        // latest completed lap is edited.
                        driversDictionary[driverID].infoDictionary[infoKeyLastS1InValid] = driversDictionary[driverID].laps[lapNum].sectors[s].inValid;
                    }
                }

                if (infoKey != KeyShort.None)
                {
                    // Copies the now empty sector and its neutral color into the mirrored display.
                    driversDictionary[driverID].infoDictionary[infoKey] = driversDictionary[driverID].laps[lapNum].sectors[s];
                    driversDictionary[driverID].colorDictionary[infoKey] = driversDictionary[driverID].lapsColor[lapNum].sectors[s];
                }
            }
            // For each sector whose personal best was lost, GetSectorColor recolors every
            // completed lap from index 1 after the pruning. Lap 0 is not recolored here.
            foreach (int s in driverSectorsToUpdate)
            {
                for (int l = 1; l < driversDictionary[driverID].lapsColor.Count; l++)
                {
                    driversDictionary[driverID].lapsColor[l].sectors[s] = GetSectorColor(driverID, l, s + 1);
                }

                // If an older best remains, its lap becomes the new Fastest display. Otherwise the
                // blank written inside the loop stays.
                if (driversDictionary[driverID].bestSectorsLapNums[s].Count > 0)
                {
                    KeyShort key = KeyShort.FastestS1 + s + 1;

                    // The head is a lap index, so the time and color are read straight from that
                    // lap.
                    int lapNum2 = driversDictionary[driverID].bestSectorsLapNums[s][0];

                    driversDictionary[driverID].infoDictionary[key] = driversDictionary[driverID].laps[lapNum2].sectors[s];
                    driversDictionary[driverID].colorDictionary[key] = driversDictionary[driverID].lapsColor[lapNum2].sectors[s];
                }

                // With at least one completed lap, the last-sector display takes the recomputed
                // color of the latest lap. Its time is left as it was.
                if (driversDictionary[driverID].laps.Count > 1)
                {
                    int lastLap = driversDictionary[driverID].laps.Count - 1;
                    driversDictionary[driverID].colorDictionary[KeyShort.LastS1 + s + 1] = driversDictionary[driverID].lapsColor[lastLap].sectors[s];
                }
            }
            // The new session head may belong to another driver. That lap's sector is recolored
            // and shown as session best, and the owner's Fastest and Last colors are updated when
            // they show the same lap.
            foreach (int s in sessionSectorsToUpdate)
            {
                if (sessionBestSectorsObj[s].Count > 0)
                {
                    int driverID2 = sessionBestSectorsObj[s][0].driverID;
                    int bestLapNum = sessionBestSectorsObj[s][0].lapNum;

                    // A head whose driver has disappeared is logged, and the session display stays
                    // blank for this sector.
                    if (!driversDictionary.ContainsKey(driverID2))
                    {
                        AddKeyNotFount("driversDictionary", driverID2 + "] @ 5406");
                    }
                    else
                    {
                        driversDictionary[driverID2].lapsColor[bestLapNum].sectors[s]
                                = GetSectorColor(driverID2, bestLapNum, s + 1);

                        dataDictionary[KeyShort.SBs1 + s + 1]
                                = driversDictionary[driverID2].laps[bestLapNum].sectors[s];

                        colorDictionary[KeyShort.SBs1 + s + 1]
                                = driversDictionary[driverID2].lapsColor[bestLapNum].sectors[s];

                        // The owner's Fastest color is replaced only when that driver's own best
                        // for the sector is this same lap.
                        if (driversDictionary[driverID2].bestSectorsLapNums[s].Count > 0
                            && driversDictionary[driverID2].bestSectorsLapNums[s][0] == bestLapNum)
                        {
                            driversDictionary[driverID2].colorDictionary[KeyShort.FastestS1 + s + 1]
                                = driversDictionary[driverID2].lapsColor[bestLapNum].sectors[s];
                        }

                        if (bestLapNum == driversDictionary[driverID2].laps.Count - 1)
                        {
                            driversDictionary[driverID2].colorDictionary[KeyShort.LastS1 + s + 1]
                                    = driversDictionary[driverID2].lapsColor[bestLapNum].sectors[s];
                        }
                    }
                }
            }

            // The new class head is read with GetClassBestSectorTime for the player's display,
            // only when the player is in this class. FindClassBestSector then rescans every driver
            // of the class for this 1-based sector.
            foreach (int s in classSectorsToUpdate)
            {
                CustomTimes? classBest = GetClassBestSectorTime(s + 1, className);
                if (classBest != null && playerID != null && driversDictionary.ContainsKey((int)playerID) && className == driversDictionary[(int)playerID].carClassName)
                {
                    dataDictionary[KeyShort.ClassFastestS1 + s + 1] = classBest.Value;
                }

                FindClassBestSector(s + 1, className);
            }

            // Clearing sectors of the current lap rewinds the driver's progress. For example,
            // fromSector 3 gives sectorCompleted 2, inSector 3, and the Sect display shows 3.
            if (lapNum == 0)
            {
                driversDictionary[driverID].sectorCompleted = fromSector - 1;
                driversDictionary[driverID].inSector = fromSector;

                driversDictionary[driverID].infoDictionary[KeyShort.Sect]
                                           = new CustomInt(driversDictionary[driverID].inSector, false);

                driversDictionary[driverID].currentLapIdxWritten = 0;
            }
        }

        /// <summary>
        /// Drops completed laps from index fromLapNumber through the last one and moves the sectors
        /// the driver has already passed from the latest lap into the lap in progress. It then
        /// rebuilds the best-time lists and displays. inSector is the 1-based sector the driver is
        /// now in. Example: with laps 0 to 5, fromLapNumber 4 and inSector 3, laps 4 and 5 go,
        /// sectors 1 and 2 of lap 5 become those of lap 0, and lap 3 becomes the last completed
        /// lap.
        /// </summary>
        public static void RemoveLaps(int driverID, int fromLapNumber, int inSector = -1, bool updateCompletedLapTime = true)  //fromLapNumber from 1 to lap max idx + 1
        {
            // Lap 0 is the lap in progress and is kept, so fromLapNumber must be at least 1.
            if (fromLapNumber < 1)
            {
                return;
            }

            if (!driversDictionary.ContainsKey(driverID))
            {
                AddKeyNotFount("driversDictionary", driverID + "] @ 5688");
                return;
            }

            // At least one lap at or after fromLapNumber must exist. With four laps (indices 0 to
            // 3), fromLapNumber may be 1, 2 or 3.
            if (driversDictionary[driverID].laps.Count <= fromLapNumber)
            {
                return;
            }

            string className = driversDictionary[driverID].carClassName;

            if (className == "")
            {
                className = null;
            }

            // Set when the head of the driver's best-lap list is removed, so lap colors and
            // BestLpt are refreshed once the laps are gone.
            bool update = false;

            // driver best lap
            for (int i = driversDictionary[driverID].bestLapNums.Count - 1; i >= 0; i--)
            {
                // Any best-lap entry at or after fromLapNumber points to a lap that is about to be
                // removed. Walking backwards keeps RemoveAt from skipping entries.
                if (driversDictionary[driverID].bestLapNums[i] >= fromLapNumber)
                {
                    driversDictionary[driverID].bestLapNums.RemoveAt(i);

                    if (i == 0)
                    {
                        update = true;

                        driversDictionary[driverID].infoDictionary[KeyShort.BestLpt] = new CustomTimes();
                        driversDictionary[driverID].colorDictionary[KeyShort.BestLpt] = ColorStyleNamesDisplay.NORMAL_OFFWHITE;
                    }
                }
            }

            // Only this driver's session-best entries at or after fromLapNumber are dropped. A
            // removed head blanks SBlpt until the new head is shown near the end of the method.
            bool updateSessionBestLap = false;
            for (int i = sessionBestLapObj.Count - 1; i >= 0; i--)
            {
                if (sessionBestLapObj[i].lapNum >= fromLapNumber && sessionBestLapObj[i].driverID == driverID)
                {
                    sessionBestLapObj.RemoveAt(i);

                    if (i == 0)
                    {
                        updateSessionBestLap = true;

                        dataDictionary[KeyShort.SBlpt] = new CustomTimes();
                        colorDictionary[KeyShort.SBlpt] = ColorStyleNamesDisplay.NORMAL_OFFWHITE;
                    }
                }
            }

            bool updateClassBestLap = false;

            // class best lap
            if (className != null && classBestLapObjDictionary.ContainsKey(className))
            {
                for (int i = classBestLapObjDictionary[className].Count - 1; i >= 0; i--)
                {
                    if (classBestLapObjDictionary[className][i].lapNum >= fromLapNumber
                        && classBestLapObjDictionary[className][i].driverID == driverID)
                    {
                        classBestLapObjDictionary[className].RemoveAt(i);

                        if (i == 0)
                        {
                            updateClassBestLap = true;
                        }

                        if (i == 0 && playerID != null)
                        {
                            if (!driversDictionary.ContainsKey((int)playerID))
                            {
                                AddKeyNotFount("driversDictionary", playerID + "] @ 5535");
                            }
                            else
                            {
                                if (className == driversDictionary[(int)playerID].carClassName)
                                {
                                    dataDictionary[KeyShort.ClassBestLaptime] = new CustomTimes();
                                    colorDictionary[KeyShort.ClassBestLaptime] = ColorStyleNamesDisplay.NORMAL_OFFWHITE;
                                }
                            }
                        }
                    }
                }
            }

            // These are taken before RemoveRange. lastLap is the latest completed lap before
            // removal, and completedLapIdx is the one that will be latest afterwards; with 6 laps
            // and fromLapNumber 4 they are 5 and 3, and lapsToRemove is 2.
            int lapsToRemove = driversDictionary[driverID].laps.Count - fromLapNumber;
            int lastLap = driversDictionary[driverID].laps.Count - 1;
            int completedLapIdx = fromLapNumber - 1;

            // Lap 0 is replaced by a fresh lap with the same sector count, and its sectors are
            // filled from the loop below.
            Lap curr_lap = new Lap(driversDictionary[driverID].laps[0].sectors.Length);
            driversDictionary[driverID].laps[0] = curr_lap;

            driversDictionary[driverID].lapsColor[0].time = ColorStyleNamesDisplay.NORMAL_OFFWHITE;

            // The lap in progress takes the lapsData of the latest lap, which is removed further
            // down.
            driversDictionary[driverID].lapsData[0] = driversDictionary[driverID].lapsData[lastLap];

            driversDictionary[driverID].currentLapIdxWritten = 0;

            // store sectors
            for (int i = 0; i < driversDictionary[driverID].laps[0].sectors.Length; i++)
            {
                // Sectors before inSector were already driven in the lap in progress, so they are
                // copied from the latest lap. With the default inSector of -1, no sector is copied
                // and every sector is cleared.
                if (i < inSector - 1)
                {
                    driversDictionary[driverID].laps[0].sectors[i] = driversDictionary[driverID].laps[lastLap].sectors[i];
                    driversDictionary[driverID].lapsColor[0].sectors[i] = driversDictionary[driverID].lapsColor[lastLap].sectors[i];

                    // If a copied sector was a head entry for the driver, class or session, it is
                    // relabeled to lap 0. This lets it survive the pruning below, which removes
                    // every entry at or after fromLapNumber, a range that always contains lastLap.
                    // Only head entries are relabeled, so other entries naming lastLap are still
                    // pruned.
                    if (driversDictionary[driverID].bestSectorsLapNums[i].Count > 0
                        && driversDictionary[driverID].bestSectorsLapNums[i][0] == lastLap)
                    {
                        driversDictionary[driverID].bestSectorsLapNums[i][0] = 0;
                    }

                    if (className != null && classBestSectorsObjDictionary.ContainsKey(className)
                        && classBestSectorsObjDictionary[className][i].Count > 0
                        && classBestSectorsObjDictionary[className][i][0].lapNum == lastLap
                        && classBestSectorsObjDictionary[className][i][0].driverID == driverID)
                    {
                        classBestSectorsObjDictionary[className][i][0].lapNum = 0;
                    }

                    if (sessionBestSectorsObj[i].Count > 0
                        && sessionBestSectorsObj[i][0].lapNum == lastLap
                        && sessionBestSectorsObj[i][0].driverID == driverID)
                    {
                        sessionBestSectorsObj[i][0].lapNum = 0;
                    }
                }
                else
                {
                    driversDictionary[driverID].laps[0].sectors[i] = new CustomTimes();
                    driversDictionary[driverID].lapsColor[0].sectors[i] = ColorStyleNamesDisplay.NORMAL_OFFWHITE;
                }

                // The current-sector displays and invalid flags always mirror lap 0, whether the
                // sector was copied or cleared.
                driversDictionary[driverID].infoDictionary[KeyShort.CurrentS1 + i + 1]
                                                    = driversDictionary[driverID].laps[0].sectors[i];

                driversDictionary[driverID].colorDictionary[KeyShort.CurrentS1 + i + 1]
                                                    = driversDictionary[driverID].lapsColor[0].sectors[i];

                driversDictionary[driverID].infoDictionary[KeyShort.CurrentS1InValid + i + 1]
                                                    = driversDictionary[driverID].laps[0].sectors[i].inValid;
            }

            // driver best session sector
            List<int> sectorsToCheckDriverBest = new List<int>();
            // Sectors whose personal or session head was pruned. Their displays and colors are
            // refreshed after the laps are removed from the lists.
            List<int> sectorsToCheckSession = new List<int>();

            // Every sector gets the same backwards pruning of entries at or after fromLapNumber
            // across the driver, class and session lists. Entries relabeled to lap 0 above are
            // kept.
            for (int k = 0; k < driversDictionary[driverID].bestSectorsLapNums.Length; k++)
            {
                if (driversDictionary[driverID].bestSectorsLapNums[k].Count > 0)
                {
                    for (int l = driversDictionary[driverID].bestSectorsLapNums[k].Count - 1; l >= 0; l--)
                    {
                        if (driversDictionary[driverID].bestSectorsLapNums[k][l] >= fromLapNumber)
                        {
                            driversDictionary[driverID].bestSectorsLapNums[k].RemoveAt(l);

                            if (l == 0)
                            {
                                sectorsToCheckDriverBest.Add(k);

                                driversDictionary[driverID].infoDictionary[KeyShort.FastestS1 + k + 1] = new CustomTimes();
                                driversDictionary[driverID].colorDictionary[KeyShort.FastestS1 + k + 1] = ColorStyleNamesDisplay.NORMAL_OFFWHITE;
                            }
                        }
                    }
                }

                // class best sector
                if (className != null && classBestSectorsObjDictionary.ContainsKey(className))
                {
                    // Class sector entries for this driver on removed laps are dropped. A removed
                    // head blanks the player's class-fastest display when the class is the
                    // player's.
                    for (int l = classBestSectorsObjDictionary[className][k].Count - 1; l >= 0; l--)
                    {
                        if (classBestSectorsObjDictionary[className][k][l].lapNum >= fromLapNumber
                            && classBestSectorsObjDictionary[className][k][l].driverID == driverID)
                        {
                            classBestSectorsObjDictionary[className][k].RemoveAt(l);

                            if (l == 0 && playerID != null)
                            {
                                if (!driversDictionary.ContainsKey((int)playerID))
                                {
                                    AddKeyNotFount("driversDictionary", playerID + "] @ 5681");
                                }
                                else
                                {
                                    if (className == driversDictionary[(int)playerID].carClassName)
                                    {
                                        dataDictionary[KeyShort.ClassFastestS1 + k + 1] = new CustomTimes();
                                        colorDictionary[KeyShort.ClassFastestS1 + k + 1] = ColorStyleNamesDisplay.NORMAL_OFFWHITE;
                                    }
                                }
                            }
                        }
                    }
                }

                // session best sector
                for (int l = sessionBestSectorsObj[k].Count - 1; l >= 0; l--)
                {
                    // A removed session head blanks the session-best sector display and queues the
                    // sector for a refresh from the new head.
                    if (sessionBestSectorsObj[k][l].lapNum >= fromLapNumber && sessionBestSectorsObj[k][l].driverID == driverID)
                    {
                        sessionBestSectorsObj[k].RemoveAt(l);

                        if (l == 0)
                        {
                            sectorsToCheckSession.Add(k);

                            dataDictionary[KeyShort.SBs1 + k + 1] = new CustomTimes();
                            colorDictionary[KeyShort.SBs1 + k + 1] = ColorStyleNamesDisplay.NORMAL_OFFWHITE;
                        }
                    }
                }

            }
            // remove laps and colors from known laps
            driversDictionary[driverID].laps.RemoveRange(fromLapNumber, lapsToRemove);
            // lapsColor and lapsData are trimmed by the same count as laps so that the three lists
            // stay index-aligned.
            driversDictionary[driverID].lapsColor.RemoveRange(fromLapNumber, lapsToRemove);
            driversDictionary[driverID].lapsData.RemoveRange(fromLapNumber, lapsToRemove);

            // update driver best lap
            if (update)
            {
                // Once the best-lap head is gone, every remaining completed lap is recolored with
                // GetLapColor, and BestLpt shows the new head if one remains.
                for (int l = 1; l < driversDictionary[driverID].lapsColor.Count; l++)
                {
                    driversDictionary[driverID].lapsColor[l].time = GetLapColor(driverID, l);
                }

                if (driversDictionary[driverID].bestLapNums.Count > 0)
                {
                    int lapNum = driversDictionary[driverID].bestLapNums[0];

                    driversDictionary[driverID].infoDictionary[KeyShort.BestLpt] = driversDictionary[driverID].laps[lapNum].time;
                    driversDictionary[driverID].colorDictionary[KeyShort.BestLpt] = driversDictionary[driverID].lapsColor[lapNum].time;
                }
            }

            // update driver best sector
            foreach (int s in sectorsToCheckDriverBest)
            {
                // Completed laps are recolored for each sector whose personal head was pruned.
                for (int l = 1; l < driversDictionary[driverID].lapsColor.Count; l++)
                {
                    driversDictionary[driverID].lapsColor[l].sectors[s] = GetSectorColor(driverID, l, s + 1);
                }

                // Lap 0 is recolored for this sector only when the sector was copied from the
                // removed latest lap, since a cleared sector already holds the neutral color.
                if (s < inSector - 1)
                {
                    driversDictionary[driverID].lapsColor[0].sectors[s] = GetSectorColor(driverID, 0, s + 1);
                }

                // If an older best remains for the sector, the Fastest display takes its time and
                // color.
                if (driversDictionary[driverID].bestSectorsLapNums[s].Count > 0)
                {
                    KeyShort key = KeyShort.FastestS1 + s + 1;

                    int lapNum = driversDictionary[driverID].bestSectorsLapNums[s][0];

                    driversDictionary[driverID].infoDictionary[key] = driversDictionary[driverID].laps[lapNum].sectors[s];
                    driversDictionary[driverID].colorDictionary[key] = driversDictionary[driverID].lapsColor[lapNum].sectors[s];
                }
            }

            // update the last lap
            if (completedLapIdx > 0)
            {
                // A completedLapIdx above 0 means completed laps remain, and the last-lap time and
                // sector displays show that lap. With fromLapNumber 4, lap 3 is shown.
                driversDictionary[driverID].infoDictionary[KeyShort.LastLpt] = driversDictionary[driverID].laps[completedLapIdx].time;
                driversDictionary[driverID].colorDictionary[KeyShort.LastLpt] = driversDictionary[driverID].lapsColor[completedLapIdx].time;

                for (int i = 0; i < driversDictionary[driverID].laps[completedLapIdx].sectors.Length; i++)
                {
                    KeyShort key = KeyShort.LastS1 + i + 1;

                    driversDictionary[driverID].infoDictionary[key] = driversDictionary[driverID].laps[completedLapIdx].sectors[i];
                    driversDictionary[driverID].colorDictionary[key] = driversDictionary[driverID].lapsColor[completedLapIdx].sectors[i];
                }
            }
            else        // no valid lap completed, remove old values
            {
                // With fromLapNumber 1 only lap 0 remains, so the last-lap time, invalid flags and
                // sector displays are blanked. completedLapIdx is 0 here, so the loop takes its
                // sector count from lap 0.
                driversDictionary[driverID].infoDictionary[KeyShort.LastLpt] = new CustomTimes();
                driversDictionary[driverID].colorDictionary[KeyShort.LastLpt] = ColorStyleNamesDisplay.NORMAL_OFFWHITE;

                driversDictionary[driverID].infoDictionary[KeyShort.InvalidLastLap] = false;

                for (int i = 0; i < driversDictionary[driverID].laps[completedLapIdx].sectors.Length; i++)
                {
                    KeyShort key = KeyShort.LastS1 + i + 1;

                    driversDictionary[driverID].infoDictionary[key] = new CustomTimes();
                    driversDictionary[driverID].colorDictionary[key] = ColorStyleNamesDisplay.NORMAL_OFFWHITE;

                    KeyShort key2 = KeyShort.LastS1InValid + i + 1;

                    driversDictionary[driverID].infoDictionary[key2] = false;
                }
            }

            if (updateClassBestLap)
            {
                // The new class head is read for the player's display when the player is in this
                // class, and FindClassBestLap then rescans every driver of the class.
                CustomTimes? classBest = GetClassBestLapTime(className);
                if (classBest != null && playerID != null && driversDictionary.ContainsKey((int)playerID) && className == driversDictionary[(int)playerID].carClassName)
                {
                    dataDictionary[KeyShort.ClassBestLaptime] = classBest.Value;
                }

                FindClassBestLap(className);
            }

            // update session best lap
            if (updateSessionBestLap && sessionBestLapObj.Count > 0)
            {
                // The new session-best head may belong to another driver. That lap is recolored
                // and shown in SBlpt, and the owner's BestLpt and LastLpt colors follow when they
                // show the same lap. If no entry remains, SBlpt stays blank.
                int driverID2 = sessionBestLapObj[0].driverID;
                int lapNum = sessionBestLapObj[0].lapNum;

                if (!driversDictionary.ContainsKey(driverID2))
                {
                    AddKeyNotFount("driversDictionary", driverID2 + "] @ 5812");
                }
                else
                {
                    driversDictionary[driverID2].lapsColor[lapNum].time = GetLapColor(driverID2, lapNum);

                    dataDictionary[KeyShort.SBlpt] = driversDictionary[driverID2].laps[lapNum].time;
                    colorDictionary[KeyShort.SBlpt] = driversDictionary[driverID2].lapsColor[lapNum].time;

                    if (driversDictionary[driverID2].bestLapNums.Count > 0
                                && driversDictionary[driverID2].bestLapNums[0] == lapNum)
                    {
                        driversDictionary[driverID2].colorDictionary[KeyShort.BestLpt]
                                = driversDictionary[driverID2].lapsColor[lapNum].time;
                    }

                    if (lapNum == driversDictionary[driverID2].laps.Count - 1)
                    {
                        driversDictionary[driverID2].colorDictionary[KeyShort.LastLpt]
                                = driversDictionary[driverID2].lapsColor[lapNum].time;
                    }
                }
            }

            // update session best sector
            foreach (int s in sectorsToCheckSession)
            {
                // Refreshes session-best sectors in the same way as RemoveSector, reading each new
                // head after the laps have been removed.
                if (sessionBestSectorsObj[s].Count > 0)
                {
                    int driverID2 = sessionBestSectorsObj[s][0].driverID;
                    int lapNum = sessionBestSectorsObj[s][0].lapNum;

                    if (!driversDictionary.ContainsKey(driverID2))
                    {
                        AddKeyNotFount("driversDictionary", driverID2 + "] @ 5850");
                    }
                    else
                    {
                        driversDictionary[driverID2].lapsColor[lapNum].sectors[s]
                                = GetSectorColor(driverID2, lapNum, s + 1);

                        dataDictionary[KeyShort.SBs1 + s + 1]
                                = driversDictionary[driverID2].laps[lapNum].sectors[s];

                        colorDictionary[KeyShort.SBs1 + s + 1]
                                = driversDictionary[driverID2].lapsColor[lapNum].sectors[s];

                        if (driversDictionary[driverID2].bestSectorsLapNums[s].Count > 0
                            && driversDictionary[driverID2].bestSectorsLapNums[s][0] == lapNum)
                        {
                            driversDictionary[driverID2].colorDictionary[KeyShort.FastestS1 + s + 1]
                                = driversDictionary[driverID2].lapsColor[lapNum].sectors[s];
                        }

                        if (lapNum == driversDictionary[driverID2].laps.Count - 1)
                        {
                            driversDictionary[driverID2].colorDictionary[KeyShort.LastS1 + s + 1]
                                    = driversDictionary[driverID2].lapsColor[lapNum].sectors[s];
                        }
                    }
                }
            }

            // A positive inSector sets the driver's progress within lap 0; for example, inSector 3
            // gives two completed sectors and the Sect display shows 3. Otherwise the
            // completed-sector count goes back to 0 and inSector is left unchanged.
            if (inSector > 0)
            {
                driversDictionary[driverID].sectorCompleted = inSector - 1;
                driversDictionary[driverID].inSector = inSector;

                driversDictionary[driverID].infoDictionary[KeyShort.Sect]
                                           = new CustomInt(driversDictionary[driverID].inSector, false);
            }
            else
            {
                driversDictionary[driverID].sectorCompleted = 0;
            }

            // The total completed-lap time is recomputed only when asked. SetLapDurationString
            // runs on every call that gets past the initial checks.
            if (updateCompletedLapTime)
            {
                UpdateTotalLapsCompletedTime(driverID);
            }

            SetLapDurationString(driverID);
        }

        /// <summary>
        /// Removes a driver from every class and session best list, marks all of the driver's laps
        /// and sectors invalid, and rebuilds the driver's personal bests from those laps. It then
        /// rescans the class and session bests. An unknown driver returns without logging.
        /// </summary>
        private static void InvalidateLapsOnDSQ(int driverID)
        {
            if (!driversDictionary.ContainsKey(driverID))
            {
                return;
            }

            string className = driversDictionary[driverID].carClassName;
            if (className == "")
            {
                className = null;
            }

            // Set when this driver held the head of the class best-lap list, so the class best lap
            // is rescanned at the end.
            bool update = false;

            // class best lap
            List<int> sectorsToCheckClass = new List<int>();

            if (className != null)
            {
                if (classBestLapObjDictionary.ContainsKey(className))
                {
                    // Every entry of this driver is removed, whatever its lap number.
                    for (int k = classBestLapObjDictionary[className].Count - 1; k >= 0; k--)
                    {
                        if (classBestLapObjDictionary[className][k].driverID == driverID)
                        {
                            classBestLapObjDictionary[className].RemoveAt(k);

                            if (k == 0)
                            {
                                update = true;

                                // Only the player's class display value is blanked here, and only
                                // when the player is in the same class.
                                if (playerID != null && driversDictionary.ContainsKey((int)playerID) && className == driversDictionary[(int)playerID].carClassName)
                                {
                                    dataDictionary[KeyShort.ClassBestLaptime] = new CustomTimes();
                                }
                            }
                        }
                    }
                }

                if (classBestSectorsObjDictionary.ContainsKey(className))
                {
                    // Every class sector list is pruned of this driver. Sectors where the driver
                    // held the head are queued for a rescan.
                    for (int s = 0; s < classBestSectorsObjDictionary[className].Length; s++)
                    {
                        for (int k = classBestSectorsObjDictionary[className][s].Count - 1; k >= 0; k--)
                        {
                            if (classBestSectorsObjDictionary[className][s][k].driverID == driverID)
                            {
                                classBestSectorsObjDictionary[className][s].RemoveAt(k);

                                if (k == 0)
                                {
                                    sectorsToCheckClass.Add(s);

                                    if (playerID != null && driversDictionary.ContainsKey((int)playerID) && className == driversDictionary[(int)playerID].carClassName)
                                    {
                                        dataDictionary[KeyShort.ClassFastestS1 + s + 1] = new CustomTimes();
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // session best lap
            bool updateSessionBestLap = false;
            // Session best-lap entries of this driver are dropped. A removed head blanks SBlpt and
            // triggers FindSessionBestLap later.
            for (int k = sessionBestLapObj.Count - 1; k >= 0; k--)
            {
                if (sessionBestLapObj[k].driverID == driverID)
                {
                    sessionBestLapObj.RemoveAt(k);

                    if (k == 0)
                    {
                        updateSessionBestLap = true;

                        dataDictionary[KeyShort.SBlpt] = new CustomTimes();
                        colorDictionary[KeyShort.SBlpt] = ColorStyleNamesDisplay.NORMAL_OFFWHITE;
                    }
                }
            }

            // session best sector
            List<int> sectorsToCheckSession = new List<int>();
            // Session best-sector entries of this driver are dropped in the same way, one list per
            // sector.
            for (int s = 0; s < sessionBestSectorsObj.Length; s++)
            {
                for (int k = sessionBestSectorsObj[s].Count - 1; k >= 0; k--)
                {
                    if (sessionBestSectorsObj[s][k].driverID == driverID)
                    {
                        sessionBestSectorsObj[s].RemoveAt(k);

                        if (k == 0)
                        {
                            sectorsToCheckSession.Add(s);

                            dataDictionary[KeyShort.SBs1 + s + 1] = new CustomTimes();
                            colorDictionary[KeyShort.SBs1 + s + 1] = ColorStyleNamesDisplay.NORMAL_OFFWHITE;
                        }
                    }
                }
            }

            // The personal best lists are replaced with empty ones sized by sectorCount, and the
            // Fastest and BestLpt displays are blanked. The checks below can then fill them again
            // from scratch.
            driversDictionary[driverID].bestLapNums = new List<int>();
            driversDictionary[driverID].bestSectorsLapNums = new List<int>[sectorCount];

            for (int s = 0; s < sectorCount; s++)
            {
                driversDictionary[driverID].bestSectorsLapNums[s] = new List<int>();

                KeyShort key = KeyShort.FastestS1 + s + 1;

                driversDictionary[driverID].infoDictionary[key] = new CustomTimes();
                driversDictionary[driverID].colorDictionary[key] = ColorStyleNamesDisplay.NORMAL_OFFWHITE;
            }

            driversDictionary[driverID].infoDictionary[KeyShort.BestLpt] = new CustomTimes();
            driversDictionary[driverID].colorDictionary[KeyShort.BestLpt] = ColorStyleNamesDisplay.NORMAL_OFFWHITE;

            // Every lap, including lap 0, and every sector is flagged invalid before any best-time
            // check runs.
            for (int i = 0; i < driversDictionary[driverID].laps.Count; i++)
            {
                driversDictionary[driverID].laps[i].time.inValid = true;

                for (int s = 0; s < driversDictionary[driverID].laps[i].sectors.Length; s++)
                {
                    driversDictionary[driverID].laps[i].sectors[s].inValid = true;
                }
            }

            // Completed laps from index 1 are rechecked sector by sector, using 1-based sector
            // numbers, and then as whole laps. This rebuilds the personal lists from the
            // invalidated times.
            for (int i = 1; i < driversDictionary[driverID].laps.Count; i++)
            {
                for (int s = 0; s < driversDictionary[driverID].laps[i].sectors.Length; s++)
                {
                    CheckBestSector(driverID, i, s + 1);
                }

                CheckBestLap(driverID, i);
            }

            // For lap 0 only the sectors already completed are rechecked; with sectorCompleted 2,
            // these are sectors 1 and 2.
            for (int s = 0; s < driversDictionary[driverID].sectorCompleted; s++)
            {
                CheckBestSector(driverID, 0, s + 1);
            }

            // Class and session rescans run after this driver's data has been invalidated and
            // rechecked.
            if (update)
            {
                FindClassBestLap(className);
            }

            // Class sector rescans run in ascending sector order, once for each queued sector. The
            // list is non-empty only when className is set.
            if (sectorsToCheckClass.Count > 0 && classBestSectorsObjDictionary.ContainsKey(className))
            {
                for (int s = 0; s < classBestSectorsObjDictionary[className].Length; s++)
                {
                    if (sectorsToCheckClass.Contains(s))
                    {
                        FindClassBestSector(s + 1, className);
                    }
                }
            }

            if (updateSessionBestLap)
            {
                FindSessionBestLap();
            }

            // Session sector rescans run the same way, taking 1-based sector numbers.
            if (sectorsToCheckSession.Count > 0)
            {
                for (int s = 0; s < sessionBestSectorsObj.Length; s++)
                {
                    if (sectorsToCheckSession.Contains(s))
                    {
                        FindSessionBestSector(s + 1);
                    }
                }
            }
        }

        /// <summary>
        /// Overwrites the final sector of a completed lap with a newly confirmed time. When that
        /// lap is the latest, it also refreshes the last-sector display. lapNumber must be an
        /// existing completed lap index, from 1 to laps.Count - 1.
        /// </summary>
        public static void ReplaceUnconfirmedSector(int driverID, CustomTimes sectortime, int lapNumber)
        {
            if (lapNumber < 1)
            {
                return;
            }

            if (!driversDictionary.ContainsKey(driverID))
            {
                AddKeyNotFount("driversDictionary", driverID + "] @ 6153");
                return;
            }

            if (driversDictionary[driverID].laps.Count <= lapNumber)
            {
                return;
            }

            // Only the last sector is replaced. sectorCount is a count, so sectorIDX is the last
            // 0-based index; with three sectors it is 2.
            int sectorIDX = sectorCount - 1;

            // A time of 0 or less leaves the stored sector and the best lists as they were.
            if (sectortime.totalTimeInMS > 0)
            {
                // An invalid lap makes the new sector invalid too. A valid lap does not clear an
                // invalid flag that sectortime already carries.
                if (driversDictionary[driverID].laps[lapNumber].time.inValid)
                {
                    sectortime.inValid = true;
                }

                driversDictionary[driverID].laps[lapNumber].sectors[sectorIDX] = sectortime;

                // CheckBestSector takes the 1-based sector number, which for the last sector
                // equals sectorCount.
                CheckBestSector(driverID, lapNumber, sectorCount);
            }

            // The last-sector display is refreshed whenever the lap is the latest completed one,
            // even when no new time was stored. It takes the lap's existing sector color and
            // invalid flag.
            if (driversDictionary[driverID].laps.Count - 1 == lapNumber)
            {
                KeyShort key = KeyShort.LastS1 + sectorIDX + 1;

                driversDictionary[driverID].infoDictionary[key] = driversDictionary[driverID].laps[lapNumber].sectors[sectorIDX];
                driversDictionary[driverID].colorDictionary[key] = driversDictionary[driverID].lapsColor[lapNumber].sectors[sectorIDX];

                KeyShort key2 = KeyShort.LastS1InValid + sectorIDX + 1;

                driversDictionary[driverID].infoDictionary[key2] = driversDictionary[driverID].laps[lapNumber].sectors[sectorIDX].inValid;
            }
        }

        /// <summary>
        /// Swaps a completed lap for a new Lap object and reruns the best-sector and best-lap
        /// checks for it. Its sector and time colors are then recomputed, and every last-lap
        /// display is refreshed when it is the latest completed lap. Lap 0, a null lap, an unknown
        /// driver and an out-of-range index are all ignored.
        /// </summary>
        public static void ReplaceLap(int driverID, Lap lap, int lapNumber)
        {
            if (lapNumber < 1)
            {
                return;
            }

            if (lap == null)
            {
                return;
            }

            if (!driversDictionary.ContainsKey(driverID))
            {
                AddKeyNotFount("driversDictionary", driverID + "] @ 6200");
                return;
            }

            if (driversDictionary[driverID].laps.Count <= lapNumber)
            {
                return;
            }

            // The lap is stored before the checks run, so CheckBestSectors and CheckBestLap read
            // the new times.
            driversDictionary[driverID].laps[lapNumber] = lap;

            CheckBestSectors(driverID, lapNumber);
            CheckBestLap(driverID, lapNumber);

            // Colors are recomputed only after the best-time checks for this lap have run.
            for (int s = 0; s < driversDictionary[driverID].laps[lapNumber].sectors.Length; s++)
            {
                driversDictionary[driverID].lapsColor[lapNumber].sectors[s] = GetSectorColor(driverID, lapNumber, s + 1);
            }

            driversDictionary[driverID].lapsColor[lapNumber].time = GetLapColor(driverID, lapNumber);

            // When the replaced lap is the latest completed one, the LastLpt time, color and
            // invalid flag and each last-sector display are copied from it.
            if (driversDictionary[driverID].laps.Count - 1 == lapNumber)
            {
                driversDictionary[driverID].infoDictionary[KeyShort.LastLpt] = driversDictionary[driverID].laps[lapNumber].time;
                driversDictionary[driverID].colorDictionary[KeyShort.LastLpt] = driversDictionary[driverID].lapsColor[lapNumber].time;

                driversDictionary[driverID].infoDictionary[KeyShort.InvalidLastLap] = driversDictionary[driverID].laps[lapNumber].time.inValid;

                for (int i = 0; i < driversDictionary[driverID].laps[lapNumber].sectors.Length; i++)
                {
                    KeyShort key = KeyShort.LastS1 + i + 1;

                    driversDictionary[driverID].infoDictionary[key] = driversDictionary[driverID].laps[lapNumber].sectors[i];
                    driversDictionary[driverID].colorDictionary[key] = driversDictionary[driverID].lapsColor[lapNumber].sectors[i];

                    KeyShort key2 = KeyShort.LastS1InValid + i + 1;

                    driversDictionary[driverID].infoDictionary[key2] = driversDictionary[driverID].laps[lapNumber].sectors[i].inValid;
                }
            }
        }

        /// <summary>
        /// Offers every driver whose carClassName equals className to CheckClassBestLap, so the
        /// class best lap is rebuilt from all drivers of that class. A null or empty class is
        /// ignored.
        /// </summary>
        private static void FindClassBestLap(string className)
        {
            if (className == null || className == "")
            {
                return;
            }

            foreach (int driverID in driversDictionary.Keys)
            {
                if (className != driversDictionary[driverID].carClassName)
                {
                    continue;
                }

                CheckClassBestLap(driverID);
            }
        }

        /// <summary>
        /// Offers every driver of the class to CheckClassBestSector for one 1-based sector. A null
        /// or empty class and a sector below 1 are ignored.
        /// </summary>
        private static void FindClassBestSector(int sector, string className)
        {
            if (className == null || className == "")
            {
                return;
            }

            if (sector < 1)
            {
                return;
            }

            foreach (int driverID in driversDictionary.Keys)
            {
                if (className != driversDictionary[driverID].carClassName)
                {
                    continue;
                }

                CheckClassBestSector(driverID, sector, className);
            }
        }

        /// <summary>
        /// Offers every driver to CheckSessionBestLap. For each driver where it returns true and
        /// GetBestLapNum is above 0, that best lap is recolored with GetLapColor. Its color is then
        /// copied to BestLpt, and also to LastLpt when the best lap is the driver's latest
        /// completed lap.
        /// </summary>
        private static void FindSessionBestLap()
        {
            foreach (int driverID in driversDictionary.Keys)
            {
                if (CheckSessionBestLap(driverID))
                {
                    int bestLapNum = GetBestLapNum(driverID);

                    if (bestLapNum > 0)
                    {
                        if (!driversDictionary.ContainsKey(driverID))
                        {
                            AddKeyNotFount("driversDictionary", driverID + "] @ 6076");
                        }
                        else
                        {
                            driversDictionary[driverID].lapsColor[bestLapNum].time = GetLapColor(driverID, bestLapNum);

                            driversDictionary[driverID].colorDictionary[KeyShort.BestLpt]
                                    = driversDictionary[driverID].lapsColor[bestLapNum].time;

                            if (bestLapNum == driversDictionary[driverID].laps.Count - 1)
                            {
                                driversDictionary[driverID].colorDictionary[KeyShort.LastLpt]
                                        = driversDictionary[driverID].lapsColor[bestLapNum].time;
                            }
                        }
                    }
                }
            }
        }
    }
}
