/*
 * Tracks, for each driver and each sector, which lap holds the best time, and compares that time
 * with the driver's own best, the class best, the session best and the player's stored personal
 * best. CheckBestLap and CheckBestSector test a lap with isBetterTime and put new best lap numbers
 * at the front of per-driver lists. They then run the class, personal (player only) and session
 * checks, which put entries at the front of shared best lists and write times, deltas, colors and
 * timestamps into per-driver and global dictionaries. When a nested check reports a new best, the
 * caller skips its own delta update for that scope. Personal bests are saved through
 * PersonalBestData, and changes are announced through GameDataMediator.OnGameDataEvent, which gets
 * -1 for the player and the driver ID for anyone else.
 */
using Race_Hub_Scripts.Services.Helpers;
using GameDataWrapper = Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using System;
using System.Collections.Generic;

namespace Race_Hub_Scripts.Services.SimData
{
    public static partial class GlobalSimData
    {
        /// <summary>
        /// Rechecks one sector's session best for every driver. When CheckSessionBestSector reports
        /// that a driver now holds it, that driver's best lap for the sector is recolored and the
        /// color is copied into its color keys. The key is always 91+sector, plus 59+sector when
        /// that lap is lap 0, or 75+sector when it is the last lap. For example, sector 2 on lap 0
        /// writes keys 93 and 61.
        /// </summary>
        private static void FindSessionBestSector(int sector)
        {
            // Sectors are 1-based here and converted to a 0-based index below, so zero or negative
            // values return without changes.
            if (sector < 1)
            {
                return;
            }

            foreach (int driverID in driversDictionary.Keys)
            {
                // CheckSessionBestSector puts a new holder at the front of the shared list when
                // this driver wins, so later drivers in the loop are compared against the updated
                // holder.
                if (CheckSessionBestSector(driverID, sector))
                {
                    int lapNumber = GetBestSectorLapNum(driverID, sector);
                    // A negative lap number means the driver has no best lap for this sector yet,
                    // so there is nothing to recolor.
                    if (lapNumber >= 0)
                    {
                        int s = sector - 1;
                        if (!driversDictionary.ContainsKey(driverID))
                        {
                            AddKeyNotFount(nameof(driversDictionary), $"{driverID}] @ 6109");
                            continue;
                        }
                        driversDictionary[driverID].lapsColor[lapNumber].sectors[s] = GetSectorColor(driverID, lapNumber, sector);
                        driversDictionary[driverID].colorDictionary[(KeyShort)(91 + sector)] = driversDictionary[driverID].lapsColor[lapNumber].sectors[s];

                        // Lap 0 and the newest lap have their own color keys, so those keys are
                        // refreshed too when they hold the best.
                        if (lapNumber == 0)
                        {
                            driversDictionary[driverID].colorDictionary[(KeyShort)(59 + sector)] = driversDictionary[driverID].lapsColor[lapNumber].sectors[s];
                        }
                        else if (lapNumber == driversDictionary[driverID].laps.Count - 1)
                        {
                            driversDictionary[driverID].colorDictionary[(KeyShort)(75 + sector)] = driversDictionary[driverID].lapsColor[lapNumber].sectors[s];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Decides whether timeNew should replace timeOld as a best. Non-positive new times never
        /// win. A non-positive old time loses to any positive new time. With equal validity, only a
        /// strictly lower time wins, so a tie keeps the old best. With mixed validity, a valid time
        /// beats an invalid one whatever the milliseconds. For example, valid 32000 beats invalid
        /// 31000, and invalid 30000 never beats valid 31000.
        /// </summary>
        public static bool isBetterTime(CustomTimes timeNew, CustomTimes timeOld, bool allowInvalidTime = true)
        {
            if (timeNew.inValid == true && !allowInvalidTime)
            {
                return false;//invalid time not be allowed
            }
            if (timeNew.totalTimeInMS <= 0)
            {
                return false;//lower than 0 should never be accepted as a time
            }
            // An old time of zero or less means no best has been stored yet. This holds even for
            // an invalid new time when allowInvalidTime is true.
            if (timeOld.totalTimeInMS <= 0)
            {
                return true;//any time is better than 0
            }
            if (timeNew.inValid == timeOld.inValid)
            {
                if (timeNew.totalTimeInMS < timeOld.totalTimeInMS)
                {
                    return true;//is faster
                }
            }
            else
            {
                // Only the valid-over-invalid case wins here; invalid over valid falls through to
                // false.
                if (timeNew.inValid == false && timeOld.inValid == true)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Runs CheckBestSector for every sector of one lap, passing 1-based sector numbers. Lap 0
        /// and laps past the end of the driver's list are ignored. The sector count comes from that
        /// lap's sectors array.
        /// </summary>
        public static void CheckBestSectors(int driverID, int lapNumber)
        {
            if (lapNumber < 1)
            {
                return;
            }
            if (!driversDictionary.ContainsKey(driverID))
            {
                return;
            }
            if (driversDictionary[driverID].laps.Count <= lapNumber)
            {
                return;
            }
            // For a lap with three sectors, this calls CheckBestSector with sectors 1, 2 and 3.
            for (int s = 0; s < driversDictionary[driverID].laps[lapNumber].sectors.Length; s++)
            {
                CheckBestSector(driverID, lapNumber, s + 1);
            }
        }

        /// <summary>
        /// Tests one sector of one lap against the driver's own best lap for that sector and
        /// updates that driver's colors, info and deltas. On a valid new best it runs the class,
        /// personal and session checks. It returns true only when the lap beats the driver's own
        /// previous best for the sector.
        /// </summary>
        public static bool CheckBestSector(int driverID, int lapNumber, int sector)
        {
            bool newBest = false;
            if (sector < 1)
            {
                return newBest;
            }
            int s = sector - 1;
            if (!driversDictionary.ContainsKey(driverID))
            {
                return newBest;
            }
            if (driversDictionary[driverID].laps.Count <= lapNumber)
            {
                return newBest;
            }
            if (driversDictionary[driverID].laps[lapNumber].sectors.Length <= s)
            {
                return newBest;
            }
            // Compares against the lap that held the best before this call. If the driver has no
            // best yet, any positive sector time counts as a new best.
            int bestLap = GetBestSectorLapNum(driverID, sector);
            if (bestLap >= 0)
            {
                newBest = isBetterTime(driversDictionary[driverID].laps[lapNumber].sectors[s], driversDictionary[driverID].laps[bestLap].sectors[s]);
            }
            else
            {
                if (driversDictionary[driverID].laps[lapNumber].sectors[s].totalTimeInMS > 0)
                {
                    newBest = true;
                }
            }
            // Each flag becomes true when the matching nested check reports a new best, and then
            // the delta block for that scope further down is skipped.
            bool skipClassCheck = false;
            bool skipPersonalCheck = false;
            bool skipSessionCheck = false;
            // Base key for this sector's own best. For sector 1 it is (KeyShort)92; the same key
            // is used for info, color, timestamp and delta below.
            KeyShort keyType = (KeyShort)(91 + sector);
            if (newBest == true)
            {
                // The newest best goes to the front of the list. Other code, such as the session
                // check, reads element 0 as the driver's current best lap for the sector.
                driversDictionary[driverID].bestSectorsLapNums[s].Insert(0, lapNumber);
                driversDictionary[driverID].infoDictionary[keyType] = driversDictionary[driverID].laps[lapNumber].sectors[s];
                //player best here
                if (!driversDictionary[driverID].laps[lapNumber].sectors[s].inValid)
                {
                    // Invalid sectors never enter the class, personal or session checks. Each of
                    // those checks looks up the driver's best lap through GetBestSectorLapNum
                    // instead of using lapNumber, and these calls come after the insert above.
                    skipClassCheck = CheckClassBestSector(driverID, sector, driversDictionary[driverID].carClassName);
                    if (driverID == playerID)
                    {
                        dataChangedDict[keyType] = driversDictionary[driverID].laps[lapNumber].sectors[s];
                        // Personal bests exist only for the player. A driver ID that differs from
                        // a null or different playerID skips this.
                        skipPersonalCheck = CheckPersonalBestSector(sector);
                    }
                    skipSessionCheck = CheckSessionBestSector(driverID, sector);
                }

                //update delta for driver colors
                for (int i = 1; i < driversDictionary[driverID].laps.Count; i++)
                {
                    driversDictionary[driverID].lapsColor[i].sectors[s] = GetSectorColor(driverID, i, sector);
                }
                // The newest lap's color is copied into its key only when more than one lap
                // exists.
                if (driversDictionary[driverID].laps.Count > 1)
                {
                    driversDictionary[driverID].colorDictionary[(KeyShort)(75 + sector)] = driversDictionary[driverID].lapsColor[driversDictionary[driverID].laps.Count - 1].sectors[s];
                }
                if (lapNumber == 0)
                {
                    driversDictionary[driverID].lapsColor[lapNumber].sectors[s] = GetSectorColor(driverID, lapNumber, sector);
                }
                driversDictionary[driverID].colorDictionary[keyType] = driversDictionary[driverID].lapsColor[lapNumber].sectors[s];
            }
            else
            {
                // When the lap is not a new best, only this lap's own color is recalculated.
                driversDictionary[driverID].lapsColor[lapNumber].sectors[s] = GetSectorColor(driverID, lapNumber, sector);
            }
            // The timestamp is set on every call, whether or not a new best was found.
            driversDictionary[driverID].lastChangedDictionary[keyType] = DateTime.Now;

            //driver color delta
            if (bestLap >= 0)
            {
                // The gap to the best that existed before this call. For example, 28400 against
                // 28900 gives -500 on a new best, and 29300 against 28900 gives +400 on a slower
                // lap. It is marked invalid when this sector is invalid.
                CustomTimes colorTime = new CustomTimes(driversDictionary[driverID].laps[lapNumber].sectors[s].totalTimeInMS - driversDictionary[driverID].laps[bestLap].sectors[s].totalTimeInMS, driversDictionary[driverID].laps[lapNumber].sectors[s].inValid);
                driversDictionary[driverID].deltaDictionary[keyType] = colorTime;
                driversDictionary[driverID].colorDictionary[(KeyShort)(350 + sector)] = GetDeltaColor(colorTime);
            }

            // When the class check did not report a new best, this stores the gap to the current
            // class holder under 217+sector. That needs a class holder and a positive sector time,
            // and the gap is mirrored into the global dictionaries for the player.
            if (!skipClassCheck)
            {
                SessionBestObject classBestSectorObject = GetClassBestSectorObject(sector, driversDictionary[driverID].carClassName);
                //class best
                if (classBestSectorObject != null && driversDictionary[driverID].laps[lapNumber].sectors[s].totalTimeInMS > 0)
                {
                    keyType = (KeyShort)(217 + sector);
                    if (!driversDictionary.ContainsKey(classBestSectorObject.driverID))
                    {
                        AddKeyNotFount(nameof(driversDictionary), $"{classBestSectorObject.driverID}] @ 6284");
                    }
                    else
                    {
                        // The holder's time is read from the holder's own lap, using the same
                        // 0-based sector index.
                        driversDictionary[driverID].deltaDictionary[keyType] = new CustomTimes(driversDictionary[driverID].laps[lapNumber].sectors[s].totalTimeInMS - driversDictionary[classBestSectorObject.driverID].laps[classBestSectorObject.lapNum].sectors[s].totalTimeInMS, driversDictionary[driverID].laps[lapNumber].sectors[s].inValid);
                        driversDictionary[driverID].lastChangedDictionary[keyType] = DateTime.Now;
                        if (driverID == playerID)
                        {
                            deltaDictionary[keyType] = new CustomTimes(driversDictionary[driverID].laps[lapNumber].sectors[s].totalTimeInMS - driversDictionary[classBestSectorObject.driverID].laps[classBestSectorObject.lapNum].sectors[s].totalTimeInMS, driversDictionary[driverID].laps[lapNumber].sectors[s].inValid);
                            lastChangedDictionary[keyType] = DateTime.Now;
                        }
                    }
                }
            }

            // For the player, when CheckPersonalBestSector again reports no new personal best, the
            // gap to the stored personal best goes under 123+sector. Both times must be positive;
            // for example, 29100 against a personal best of 28800 gives +300.
            if (!skipPersonalCheck)
            {
                //player class best current delta
                if (driverID == playerID)
                {
                    if (!CheckPersonalBestSector(sector))
                    {
                        keyType = (KeyShort)(123 + sector);
                        if (personalBestSectors[s].totalTimeInMS > 0 && driversDictionary[driverID].laps[lapNumber].sectors[s].totalTimeInMS > 0)
                        {
                            deltaDictionary[keyType] = new CustomTimes(driversDictionary[driverID].laps[lapNumber].sectors[s].totalTimeInMS - personalBestSectors[s].totalTimeInMS, driversDictionary[driverID].laps[lapNumber].sectors[s].inValid);
                            lastChangedDictionary[keyType] = DateTime.Now;
                        }
                    }
                }
            }

            // When the session check did not report a new best, this stores the gap to the session
            // holder under 107+sector. That is the key CheckSessionBestSector uses for the session
            // best itself.
            if (!skipSessionCheck)
            {
                //best of all
                SessionBestObject SessionBestSectorObject = GetSessionBestSectorObject(sector);
                if (SessionBestSectorObject != null && driversDictionary[driverID].laps[lapNumber].sectors[s].totalTimeInMS > 0)
                {
                    keyType = (KeyShort)(107 + sector);
                    if (!driversDictionary.ContainsKey(SessionBestSectorObject.driverID))
                    {
                        AddKeyNotFount(nameof(driversDictionary), $"{SessionBestSectorObject.driverID}] @ 6332");
                    }
                    else
                    {
                        driversDictionary[driverID].deltaDictionary[keyType] = new CustomTimes(driversDictionary[driverID].laps[lapNumber].sectors[s].totalTimeInMS - driversDictionary[SessionBestSectorObject.driverID].laps[SessionBestSectorObject.lapNum].sectors[s].totalTimeInMS, driversDictionary[driverID].laps[lapNumber].sectors[s].inValid);
                        driversDictionary[driverID].lastChangedDictionary[keyType] = DateTime.Now;
                        if (driverID == playerID)
                        {
                            deltaDictionary[keyType] = new CustomTimes(driversDictionary[driverID].laps[lapNumber].sectors[s].totalTimeInMS - driversDictionary[SessionBestSectorObject.driverID].laps[SessionBestSectorObject.lapNum].sectors[s].totalTimeInMS, driversDictionary[driverID].laps[lapNumber].sectors[s].inValid);
                            lastChangedDictionary[keyType] = DateTime.Now;
                        }
                    }
                }
            }
            return newBest;
        }
        /// <summary>
        /// Compares the player's best lap for this sector with the stored personal best, and
        /// invalid sector times are never accepted. On a new best it updates the global
        /// dictionaries, fires an event, cuts the matching slice of lap samples and saves the time
        /// and slice through PersonalBestData. The caller must have set playerID, because its Value
        /// is read without a check.
        /// </summary>
        public static bool CheckPersonalBestSector(int sector)
        {
            bool newBest = false;
            int s = sector - 1;
            if (personalBestSectors == null) return newBest;
            if (personalBestSectors.Length <= s) return newBest;

            // Uses the player's own best lap for the sector, not the lap just completed.
            int bestElap = GetPlayerBestSectorLapNum(sector);
            if (bestElap < 0) return newBest;

            int playerIDActual = playerID.Value;
            newBest = isBetterTime(driversDictionary[playerIDActual].laps[bestElap].sectors[s], personalBestSectors[s], false);
            if (newBest == true)
            {
                KeyShort keyType = (KeyShort)(123 + sector);
                // A delta is written only when a previous personal best exists. For example, 28500
                // against 28800 gives -300.
                if (personalBestSectors[s].totalTimeInMS > 0)
                {
                    deltaDictionary[keyType] = new CustomTimes(driversDictionary[playerIDActual].laps[bestElap].sectors[s].totalTimeInMS - personalBestSectors[s].totalTimeInMS, false, 3, false);
                }
                personalBestSectors[s] = driversDictionary[playerIDActual].laps[bestElap].sectors[s];
                dataDictionary[keyType] = personalBestSectors[s];
                lastChangedDictionary[keyType] = DateTime.Now;
                personalBestSectorsLapNum[s] = bestElap;
                colorDictionary[keyType] = ColorStyleNamesDisplay.PITLIMITER_BLUE;
                dataChangedDict[keyType] = personalBestSectors[s];
                // The -1 driver argument marks the event as belonging to the player.
                GameDataWrapper.GameDataMediator.OnGameDataEvent(keyType, -1);

                PersonalBestData.PB_SectorDataObject personalBestSectorData = null;
                // sectorStartIndex holds the sample index in the lap data where each sector
                // starts, and a negative value means the start is unknown. Without a known start,
                // no slice is taken and null is stored and saved.
                if (sectorStartIndex.Length > s && sectorStartIndex[s] >= 0)
                {
                    if (driversDictionary[playerIDActual].lapsData.Count > bestElap)
                    {
                        int startSectorIdx;
                        // The slice starts 10 samples before the sector start, clamped at 0. For
                        // example, a start of 250 gives 240, and a start of 7 gives 0.
                        if (sectorStartIndex[s] <= 10)
                        {
                            startSectorIdx = 0;
                        }
                        else
                        {
                            startSectorIdx = sectorStartIndex[s] - 10;
                        }
                        int endSectorIdx;
                        // For the last sector, where sector equals the array length, the slice
                        // runs to the end of the lap's samples.
                        if (sectorStartIndex.Length == sector)
                        {
                            endSectorIdx = driversDictionary[playerIDActual].lapsData[bestElap].Length;
                        }
                        else
                        {
                            // If the next sector's start is still unknown, it is set to one past
                            // the current write position. This only happens when that position is
                            // more than 10 samples past this sector's start and lap 0 holds a
                            // positive sample there. The result is written into the shared
                            // sectorStartIndex.
                            if (sectorStartIndex[sector] < 0)
                            {
                                var currentLapIdxWritten = driversDictionary[playerIDActual].currentLapIdxWritten;
                                if (currentLapIdxWritten > sectorStartIndex[s] + 10 && driversDictionary[playerIDActual].lapsData[0][currentLapIdxWritten] > 0)
                                {
                                    sectorStartIndex[sector] = driversDictionary[playerIDActual].currentLapIdxWritten + 1;
                                }
                            }
                            endSectorIdx = sectorStartIndex[sector];
                            // The end is clamped to the sample count. If the next start is still
                            // negative, endSectorIdx stays negative and the length check below
                            // rejects the slice.
                            if (endSectorIdx >= driversDictionary[playerIDActual].lapsData[bestElap].Length)
                            {
                                endSectorIdx = driversDictionary[playerIDActual].lapsData[bestElap].Length;
                            }
                        }
                        // More than 10 samples are needed. For example, start 240 and end 520 copy
                        // 280 values.
                        if (endSectorIdx > startSectorIdx + 10)
                        {
                            personalBestSectorData = new PersonalBestData.PB_SectorDataObject();
                            personalBestSectorData.sector = (byte)sector;
                            personalBestSectorData.startIdx = startSectorIdx;
                            personalBestSectorData.sectorData = new PersonalBestData.DataObjectNoHeader();
                            personalBestSectorData.sectorData.unit = driversDictionary[playerIDActual].lapsDataUnit;
                            personalBestSectorData.sectorData.resolution = driversDictionary[playerIDActual].lapsDataResolution;
                            personalBestSectorData.sectorData.timesInMS = new int[endSectorIdx - startSectorIdx];
                            Array.Copy(driversDictionary[playerIDActual].lapsData[bestElap], startSectorIdx, personalBestSectorData.sectorData.timesInMS, 0, personalBestSectorData.sectorData.timesInMS.Length);
                        }
                    }
                }

                // The slice is stored even when it is null, so a new personal best without usable
                // samples replaces any earlier slice for this sector.
                personalBestSectorsData[s] = personalBestSectorData;
                PersonalBestData.SavePBestSector(dirPathLocal, trackIDLocal, sessionTypeLocal, personalBestSectors[s], sector, personalBestSectorData);
            }
            return newBest;
        }
        /// <summary>
        /// Decides whether a driver's best lap for a sector beats the session-wide best, and does
        /// nothing without opponent data. A new holder goes to the front of the shared session list
        /// and is shown in purple under 107+sector. When a previous holder existed, the new
        /// holder's gap to it is stored, the previous holder's lap is recolored, and an event
        /// fires.
        /// </summary>
        public static bool CheckSessionBestSector(int driverID, int sector)
        {
            bool newBest = false;
            if (!hasOpponentsData)
                return newBest;
            if (sector < 1)
            {
                return newBest;
            }
            int s = sector - 1;
            if (sessionBestSectorsObj.Length <= s)
            {
                return newBest;
            }

            // The driver's best lap for the sector is compared, not necessarily the lap just
            // driven. With no best lap, nothing can be compared.
            int lapNumberDriver = GetBestSectorLapNum(driverID, sector);
            if (lapNumberDriver < 0)
            {
                return newBest;
            }
            SessionBestObject SessionBestSectorObject = GetSessionBestSectorObject(sector);
            if (SessionBestSectorObject != null)
            {
                // If the stored holder is no longer in driversDictionary, it is treated like
                // having no holder, and any valid positive time takes the session best.
                if (!driversDictionary.ContainsKey(SessionBestSectorObject.driverID))
                {
                    AddKeyNotFount(nameof(driversDictionary), $"{SessionBestSectorObject.driverID}] @ 6477");
                    if (driversDictionary[driverID].laps[lapNumberDriver].sectors[s].inValid)
                    {
                        return newBest; //not invalid
                    }
                    if (driversDictionary[driverID].laps[lapNumberDriver].sectors[s].totalTimeInMS <= 0)
                    {
                        return newBest; //higher than 0
                    }
                    newBest = true;
                }
                else
                {
                    // Invalid times are rejected here, and a tie keeps the existing holder.
                    newBest = isBetterTime(driversDictionary[driverID].laps[lapNumberDriver].sectors[s], driversDictionary[SessionBestSectorObject.driverID].laps[SessionBestSectorObject.lapNum].sectors[s], false);
                }
            }
            else
            {
                if (driversDictionary[driverID].laps[lapNumberDriver].sectors[s].inValid)
                {
                    return newBest; //not invalid
                }
                if (driversDictionary[driverID].laps[lapNumberDriver].sectors[s].totalTimeInMS <= 0)
                {
                    return newBest; //higher than 0
                }
                newBest = true;
            }
            if (newBest)
            {
                KeyShort keyType = (KeyShort)(107 + sector);
                SessionBestObject SessionBestSper = new SessionBestObject();
                SessionBestSper.driverID = driverID;
                SessionBestSper.lapNum = lapNumberDriver;
                // Element 0 of the session list is taken as the current holder; older holders stay
                // behind it.
                sessionBestSectorsObj[s].Insert(0, SessionBestSper);
                dataDictionary[keyType] = driversDictionary[driverID].laps[lapNumberDriver].sectors[s];
                dataChangedDict[keyType] = driversDictionary[driverID].laps[lapNumberDriver].sectors[s];
                lastChangedDictionary[keyType] = DateTime.Now;
                colorDictionary[keyType] = ColorStyleNamesDisplay.BESTOFALL_PURPLE;
                if (SessionBestSectorObject != null)
                {
                    if (!driversDictionary.ContainsKey(SessionBestSectorObject.driverID))
                    {
                        AddKeyNotFount(nameof(driversDictionary), $"{SessionBestSectorObject.driverID}] @ 6521");
                    }
                    else
                    {
                        // The gap to the previous holder. For example, 28200 against 28500 gives
                        // -300.
                        deltaDictionary[keyType] = new CustomTimes(driversDictionary[driverID].laps[lapNumberDriver].sectors[s].totalTimeInMS - driversDictionary[SessionBestSectorObject.driverID].laps[SessionBestSectorObject.lapNum].sectors[s].totalTimeInMS, false, 3, false);
                        // The previous holder loses the purple status, so its lap is recolored.
                        // Its color keys are refreshed where that lap is its own current best
                        // (element 0), its lap 0 or its newest lap.
                        if (driverID != SessionBestSectorObject.driverID)
                        {
                            driversDictionary[SessionBestSectorObject.driverID].lapsColor[SessionBestSectorObject.lapNum].sectors[s] = GetSectorColor(SessionBestSectorObject.driverID, SessionBestSectorObject.lapNum, sector);
                            if (driversDictionary[SessionBestSectorObject.driverID].bestSectorsLapNums[s].Count > 0 && driversDictionary[SessionBestSectorObject.driverID].bestSectorsLapNums[s][0] == SessionBestSectorObject.lapNum)
                            {
                                driversDictionary[SessionBestSectorObject.driverID].colorDictionary[(KeyShort)(91 + sector)] = driversDictionary[SessionBestSectorObject.driverID].lapsColor[SessionBestSectorObject.lapNum].sectors[s];
                            }
                            if (SessionBestSectorObject.lapNum == 0)
                            {
                                driversDictionary[SessionBestSectorObject.driverID].colorDictionary[(KeyShort)(59 + sector)] = driversDictionary[SessionBestSectorObject.driverID].lapsColor[SessionBestSectorObject.lapNum].sectors[s];
                            }
                            else if (SessionBestSectorObject.lapNum == driversDictionary[SessionBestSectorObject.driverID].laps.Count - 1)
                            {
                                driversDictionary[SessionBestSectorObject.driverID].colorDictionary[(KeyShort)(75 + sector)] = driversDictionary[SessionBestSectorObject.driverID].lapsColor[SessionBestSectorObject.lapNum].sectors[s];
                            }
                        }
                    }
                    // The event fires only when a previous holder existed; the first session best
                    // for a sector fires none here.
                    if (playerID == driverID)
                    {
                        GameDataWrapper.GameDataMediator.OnGameDataEvent(keyType, -1);
                    }
                    else
                    {
                        GameDataWrapper.GameDataMediator.OnGameDataEvent(keyType, driverID);
                    }
                }
            }
            return newBest;
        }
        /// <summary>
        /// Same scheme as the session check, but against one car class's best list. It returns
        /// without changes when there is no opponent data, the class is null, or the class has no
        /// entry. The global data and delta keys (217+sector) are written only when the driver is
        /// in the player's class, and no event is fired.
        /// </summary>
        public static bool CheckClassBestSector(int driverID, int sector, string className)
        {
            bool newBest = false;
            if (!hasOpponentsData)
                return newBest;
            if (sector < 1)
            {
                return newBest;
            }
            if (className == null)
            {
                return newBest;
            }
            if (!classBestSectorsObjDictionary.ContainsKey(className))
            {
                return newBest;
            }
            int s = sector - 1;
            if (classBestSectorsObjDictionary[className].Length <= s)
            {
                return newBest;
            }

            int lapNumberDriver = GetBestSectorLapNum(driverID, sector);
            if (lapNumberDriver < 0)
            {
                return newBest;
            }
            SessionBestObject classBestSectorObject = GetClassBestSectorObject(sector, className);
            if (classBestSectorObject != null)
            {
                if (!driversDictionary.ContainsKey(classBestSectorObject.driverID))
                {
                    AddKeyNotFount(nameof(driversDictionary), $"{classBestSectorObject.driverID}] @ 6598");
                    if (driversDictionary[driverID].laps[lapNumberDriver].sectors[s].inValid)
                    {
                        return newBest; //not invalid
                    }
                    if (driversDictionary[driverID].laps[lapNumberDriver].sectors[s].totalTimeInMS <= 0)
                    {
                        return newBest; //higher than 0
                    }
                    newBest = true;
                }
                else
                {
                    newBest = isBetterTime(driversDictionary[driverID].laps[lapNumberDriver].sectors[s], driversDictionary[classBestSectorObject.driverID].laps[classBestSectorObject.lapNum].sectors[s], false);
                }
            }
            else
            {
                if (driversDictionary[driverID].laps[lapNumberDriver].sectors[s].inValid)
                {
                    return newBest; //not invalid
                }
                if (driversDictionary[driverID].laps[lapNumberDriver].sectors[s].totalTimeInMS <= 0)
                {
                    return newBest; //higher than 0
                }
                newBest = true;
            }

            if (newBest)
            {
                KeyShort keyType = (KeyShort)(217 + sector);
                SessionBestObject classBestSper = new SessionBestObject();
                classBestSper.driverID = driverID;
                classBestSper.lapNum = lapNumberDriver;
                // This branch rebuilds the class entry with one empty list per sector (sectorCount
                // lists) before the insert.
                if (!classBestSectorsObjDictionary.ContainsKey(className))//this should not happen
                {
                    AddKeyNotFount(nameof(classBestSectorsObjDictionary), $"{className}] @ 6629 (fixed)");
                    classBestSectorsObjDictionary[className] = new List<SessionBestObject>[sectorCount];
                    for (int i = 0; i < classBestSectorsObjDictionary[className].Length; i++)
                    {
                        classBestSectorsObjDictionary[className][i] = new List<SessionBestObject>();
                    }
                }
                classBestSectorsObjDictionary[className][s].Insert(0, classBestSper);

                // Global class-best values are shown only for the player's own class, so a faster
                // car in another class does not change them.
                if (playerID != null)
                {
                    if (!driversDictionary.ContainsKey(playerID.Value))
                    {
                        AddKeyNotFount(nameof(driversDictionary), $"{playerID.Value}] @ 6644");
                    }
                    else
                    {
                        if (driversDictionary[driverID].carClassName == driversDictionary[playerID.Value].carClassName)
                        {
                            dataDictionary[keyType] = driversDictionary[driverID].laps[lapNumberDriver].sectors[s];
                            dataChangedDict[keyType] = driversDictionary[driverID].laps[lapNumberDriver].sectors[s];
                            lastChangedDictionary[keyType] = DateTime.Now;
                        }
                    }
                }



                // The gap to the previous class holder is stored only when the player and that
                // holder are both known and the driver shares the player's class.
                if (classBestSectorObject != null && playerID != null)
                {
                    if (driversDictionary.ContainsKey(playerID.Value) && driversDictionary.ContainsKey(classBestSectorObject.driverID))
                    {
                        if (driversDictionary[driverID].carClassName == driversDictionary[playerID.Value].carClassName)
                        {
                            deltaDictionary[keyType] = new CustomTimes(driversDictionary[driverID].laps[lapNumberDriver].sectors[s].totalTimeInMS - driversDictionary[classBestSectorObject.driverID].laps[classBestSectorObject.lapNum].sectors[s].totalTimeInMS, false, 3, false);
                        }
                    }
                    else
                    {
                        if (!driversDictionary.ContainsKey(playerID.Value))
                        {
                            AddKeyNotFount(nameof(driversDictionary), $"{playerID.Value}] @ 6671");
                        }
                        if (!driversDictionary.ContainsKey(classBestSectorObject.driverID))
                        {
                            AddKeyNotFount(nameof(driversDictionary), $"{classBestSectorObject.driverID}] @ 6676");
                        }
                    }
                }
            }
            return newBest;
        }
        
        /// <summary>
        /// Lap-time version of CheckBestSector. It compares the lap with the driver's own best lap
        /// and, on a valid new best, runs the class, personal and session lap checks. It then
        /// stores the gaps to the driver, class, personal and session bests under BestLpt,
        /// ClassBestLaptime, PBlpt and SBlpt. Unlike the sector path, lap 0 is not excluded here.
        /// </summary>
        public static bool CheckBestLap(int driverID, int lapNumber)
        {
            bool newBest = false;

            if (!driversDictionary.ContainsKey(driverID))
            {
                return newBest;
            }
            if (driversDictionary[driverID].laps.Count <= lapNumber)
            {
                return newBest;
            }
            int bestLap = GetBestLapNum(driverID);

            if (bestLap >= 0)
            {
                // Invalid times are allowed here, so an invalid lap can become the driver's own
                // best until a valid one replaces it.
                newBest = isBetterTime(driversDictionary[driverID].laps[lapNumber].time, driversDictionary[driverID].laps[bestLap].time);
            }
            else
            {
                if (driversDictionary[driverID].laps[lapNumber].time.totalTimeInMS > 0)
                {
                    newBest = true;
                }
            }

            bool skipClassCheck = false;
            bool skipPersonalCheck = false;
            bool skipSessionCheck = false;
            if (newBest == true)
            {
                // The newest best lap goes to the front, as with the sector lists.
                driversDictionary[driverID].bestLapNums.Insert(0, lapNumber);
                driversDictionary[driverID].infoDictionary[KeyShort.BestLpt] = driversDictionary[driverID].laps[lapNumber].time;
                if (bestLap >= 0)
                {
                    driversDictionary[driverID].deltaDictionary[KeyShort.BestLpt] = new CustomTimes(driversDictionary[driverID].laps[lapNumber].time.totalTimeInMS - driversDictionary[driverID].laps[bestLap].time.totalTimeInMS, driversDictionary[driverID].laps[lapNumber].time.inValid);
                    driversDictionary[driverID].lastChangedDictionary[KeyShort.BestLpt] = DateTime.Now;
                }
                //player best here
                if (!driversDictionary[driverID].laps[lapNumber].time.inValid)
                {
                    // Only valid laps can take the class, personal or session best, and a true
                    // result skips the matching delta block below.
                    skipClassCheck = CheckClassBestLap(driverID);
                    if (driverID == playerID)
                    {
                        dataChangedDict[KeyShort.BestLpt] = driversDictionary[driverID].laps[lapNumber].time;
                        skipPersonalCheck = CheckPersonalBestLap();
                    }
                    skipSessionCheck = CheckSessionBestLap(driverID);
                }
                // A new best changes every lap's relative color, so laps from 1 onward are
                // recolored.
                for (int i = 1; i < driversDictionary[driverID].laps.Count; i++)
                {
                    driversDictionary[driverID].lapsColor[i].time = GetLapColor(driverID, i);
                }
                driversDictionary[driverID].colorDictionary[KeyShort.BestLpt] = driversDictionary[driverID].lapsColor[lapNumber].time;
                // An event fires on every new driver best, with -1 when the driver is the player.
                if (playerID == driverID)
                {
                    GameDataWrapper.GameDataMediator.OnGameDataEvent(KeyShort.BestLpt, -1);
                }
                else
                {
                    GameDataWrapper.GameDataMediator.OnGameDataEvent(KeyShort.BestLpt, driverID);
                }
            }
            else
            {
                // When the lap is not a new best, only this lap's color is recalculated.
                driversDictionary[driverID].lapsColor[lapNumber].time = GetLapColor(driverID, lapNumber);
            }

            // Written on every call while a previous best exists, so a slower lap shows its gap.
            // For example, 92500 against 91800 gives +700.
            if (bestLap >= 0)
            {
                driversDictionary[driverID].deltaDictionary[KeyShort.BestLpt] = new CustomTimes(driversDictionary[driverID].laps[lapNumber].time.totalTimeInMS - driversDictionary[driverID].laps[bestLap].time.totalTimeInMS, driversDictionary[driverID].laps[lapNumber].time.inValid);
            }
            //class best
            if (!skipClassCheck)
            {
                // Class gap under ClassBestLaptime: per driver for everyone, and globally when the
                // driver is the player. It needs a class holder and a positive lap time.
                SessionBestObject classBestLapObject = GetClassBestLapObject(driversDictionary[driverID].carClassName);
                if (classBestLapObject != null && driversDictionary[driverID].laps[lapNumber].time.totalTimeInMS > 0)
                {
                    if (!driversDictionary.ContainsKey(classBestLapObject.driverID))
                    {
                        AddKeyNotFount(nameof(driversDictionary), $"{classBestLapObject.driverID}] @ 6821");
                    }
                    else
                    {
                        driversDictionary[driverID].deltaDictionary[KeyShort.ClassBestLaptime] = new CustomTimes(driversDictionary[driverID].laps[lapNumber].time.totalTimeInMS - driversDictionary[classBestLapObject.driverID].laps[classBestLapObject.lapNum].time.totalTimeInMS, driversDictionary[driverID].laps[lapNumber].time.inValid);
                        driversDictionary[driverID].lastChangedDictionary[KeyShort.ClassBestLaptime] = DateTime.Now;
                    }

                    if (playerID != null)
                    {
                        if (driverID == playerID)
                        {
                            if (!driversDictionary.ContainsKey(classBestLapObject.driverID))
                            {
                                AddKeyNotFount(nameof(driversDictionary), $"{classBestLapObject.driverID}] @ 6835");
                            }
                            else
                            {
                                deltaDictionary[KeyShort.ClassBestLaptime] = new CustomTimes(driversDictionary[driverID].laps[lapNumber].time.totalTimeInMS - driversDictionary[classBestLapObject.driverID].laps[classBestLapObject.lapNum].time.totalTimeInMS, driversDictionary[driverID].laps[lapNumber].time.inValid);
                                lastChangedDictionary[KeyShort.ClassBestLaptime] = DateTime.Now;
                            }
                        }
                    }
                }
            }

            //player class best current delta
            if (!skipPersonalCheck)
            {
                if (playerID != null)
                {
                    if (driverID == playerID)
                    {
                        // Both the stored personal best and this lap must be positive, otherwise
                        // no personal gap is shown.
                        if (personalBestLap.time.totalTimeInMS > 0 && driversDictionary[driverID].laps[lapNumber].time.totalTimeInMS > 0)
                        {
                            deltaDictionary[KeyShort.PBlpt] = new CustomTimes(driversDictionary[driverID].laps[lapNumber].time.totalTimeInMS - personalBestLap.time.totalTimeInMS, driversDictionary[driverID].laps[lapNumber].time.inValid);
                            lastChangedDictionary[KeyShort.PBlpt] = DateTime.Now;
                        }
                    }
                }
            }

            // Session gap under SBlpt: per driver, and globally for the player. It needs a session
            // holder and a positive lap time.
            if (!skipSessionCheck)
            {
                //best of all
                SessionBestObject sessionBestLapObject = GetSessionBestLapObject();
                if (sessionBestLapObject != null && driversDictionary[driverID].laps[lapNumber].time.totalTimeInMS > 0)
                {
                    if (!driversDictionary.ContainsKey(sessionBestLapObject.driverID))
                    {
                        AddKeyNotFount(nameof(driversDictionary), $"{sessionBestLapObject.driverID}] @ 6871");
                    }
                    else
                    {
                        driversDictionary[driverID].deltaDictionary[KeyShort.SBlpt] = new CustomTimes(driversDictionary[driverID].laps[lapNumber].time.totalTimeInMS - driversDictionary[sessionBestLapObject.driverID].laps[sessionBestLapObject.lapNum].time.totalTimeInMS, driversDictionary[driverID].laps[lapNumber].time.inValid);
                        driversDictionary[driverID].lastChangedDictionary[KeyShort.SBlpt] = DateTime.Now;
                    }

                    if (driverID == playerID)
                    {
                        if (!driversDictionary.ContainsKey(sessionBestLapObject.driverID))
                        {
                            AddKeyNotFount(nameof(driversDictionary), $"{sessionBestLapObject.driverID}] @ 6883");
                        }
                        else
                        {
                            deltaDictionary[KeyShort.SBlpt] = new CustomTimes(driversDictionary[driverID].laps[lapNumber].time.totalTimeInMS - driversDictionary[sessionBestLapObject.driverID].laps[sessionBestLapObject.lapNum].time.totalTimeInMS, driversDictionary[driverID].laps[lapNumber].time.inValid);
                            lastChangedDictionary[KeyShort.SBlpt] = DateTime.Now;
                        }
                    }
                }
            }
            return newBest;
        }
        /// <summary>
        /// Compares the player's best lap with the stored personal best lap, and invalid times are
        /// never accepted. On a new best it stores the lap and its sector times, attaches the lap's
        /// samples when they exist, updates the global dictionaries, fires a player event and saves
        /// through PersonalBestData. A best lap index below 1 returns false, so lap 0 never becomes
        /// a personal best.
        /// </summary>
        public static bool CheckPersonalBestLap()
        {
            bool newBest = false;
            int bestElap = GetPlayerBestLapNum();
            if (bestElap < 1) return newBest;
            
            int playerIDActual = playerID.Value;
            // Any exception while reading the player's lap or the stored personal best makes this
            // report no new best.
            try
            {
                newBest = isBetterTime(driversDictionary[playerIDActual].laps[bestElap].time, personalBestLap.time, false);
            }
            catch
            {
                return false;
            }
            if (newBest == true)
            {
                if (personalBestLap.time.totalTimeInMS > 0) {
                    // The gap to the previous personal best, written only when one existed. For
                    // example, 91200 against 91800 gives -600.
                    deltaDictionary[KeyShort.PBlpt] = new CustomTimes(driversDictionary[playerIDActual].laps[bestElap].time.totalTimeInMS - personalBestLap.time.totalTimeInMS, driversDictionary[playerIDActual].laps[bestElap].time.inValid);
                }
                // A new Lap is built from the best lap's time and sectors, and it becomes the
                // stored personal best.
                personalBestLap = new Lap(driversDictionary[playerIDActual].laps[bestElap].time, driversDictionary[playerIDActual].laps[bestElap].sectors);
                dataChangedDict[KeyShort.PBlpt] = personalBestLap.time;
                // Samples are attached only when the lap data list reaches this lap; otherwise the
                // personal best is saved with null data.
                if (driversDictionary[playerIDActual].lapsData.Count > bestElap)
                {
                    personalBestData = new PersonalBestData.DataObjectNoHeader();
                    personalBestData.resolution = driversDictionary[playerIDActual].lapsDataResolution;
                    personalBestData.unit = driversDictionary[playerIDActual].lapsDataUnit;
                    personalBestData.timesInMS = driversDictionary[playerIDActual].lapsData[bestElap];
                }
                else
                {
                    personalBestData = null; //data not available
                }
                dataDictionary[KeyShort.PBlpt] = personalBestLap.time;
                lastChangedDictionary[KeyShort.PBlpt] = DateTime.Now;
                colorDictionary[KeyShort.PBlpt] = ColorStyleNamesDisplay.PITLIMITER_BLUE;
                GameDataWrapper.GameDataMediator.OnGameDataEvent(KeyShort.PBlpt, -1);

                PersonalBestData.SavePBestLapData(dirPathLocal, trackIDLocal, sessionTypeLocal, personalBestLap, personalBestData);
            }
            return newBest;
        }
    }
}
