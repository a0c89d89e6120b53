/*
 * Tracks each driver's progress through the current lap and turns it into displayable times,
 * sector splits and deltas, all held in static shared dictionaries of a partial class.
 * UpdateTimeLeft turns the session clock into remaining and total laps for a timed race.
 * UpdateCurrentLapTime is the per-sample hub: it checks and normalises a feed sample, moves the
 * driver's sector state, writes the lap and sector times, and records elapsed time into a per-lap
 * trace indexed by lap distance. It then asks GetDeltaSector, GetDeltaSectorPB, GetDeltaBest,
 * GetDeltaSessionBest and GetDeltaClassBest to compare that trace with reference traces at the
 * same slot. All of them treat laps[0] and lapsData[0] as the lap in progress and share
 * sectorStartIndex, which only UpdateCurrentLapTime fills.
 */
using Race_Hub_Scripts.Services.Helpers;
using Race_Hub_Scripts.Services.SimData;
using System;
using System.Collections.Concurrent;
using UnityEngine;
using static Race_Hub_Scripts.Services.Helpers.PersonalBestData;

namespace Race_Hub_Scripts.Services.SimData
{
    public static partial class GlobalSimData
    {
        /// <summary>
        /// Rewrites the lap count of a timed (not lap-based) race from the time left, then always
        /// stores the time left under KeyShort.TimeLeft. Lap figures change only when the player's
        /// entry exists, the session type is "Race", and both the average lap time and the time
        /// left are positive.
        /// </summary>
        public static void UpdateTimeLeft(CustomTimes timeLeft)
        {
            if (playerID != null && driversDictionary.ContainsKey((int)playerID) && raceLength.timeBased && !raceLength.lapBased && sessionTypeLocal == "Race" && averageLapTimeinMS > 0 && timeLeft.totalTimeInMS > 0)
            {
                // The time still needed to finish the player's current lap is taken off first,
                // then whole average laps are rounded up. Example: 300000 ms left, 90000 ms
                // average, player at 0.4 of the lap: 90000 * 0.6 = 54000, (300000 - 54000) / 90000
                // = 2.73, so 3 laps.
                int lapsByTimeLeft = (int)Math.Ceiling((timeLeft.totalTimeInMS - averageLapTimeinMS * (1.0 - driversDictionary[(int)playerID].lapDistanceInPercent)) / averageLapTimeinMS);
                // Only a changed, non-negative count is written, so SetLapDurationString runs only
                // when the figure moves.
                if (remainingLaps != lapsByTimeLeft && lapsByTimeLeft >= 0)
                {
                    remainingLaps = lapsByTimeLeft;

                    if (playerID != null)
                    {
                        // The total is the number of lap entries the player already has plus the
                        // laps still expected by time.
                        totalLaps = driversDictionary[(int)playerID].laps.Count + lapsByTimeLeft;
                        SetLapDurationString((int)playerID);

                    }
                }
            }

            // The stored time-left value always has dec set to 0, whatever the caller passed in.
            if (timeLeft.dec != 0)
            {
                timeLeft.dec = 0;
            }

            dataDictionary[KeyShort.TimeLeft] = timeLeft;
        }

        /// <summary>
        /// Clears the invalid flag on the driver's lap in progress and on every sector slot of that
        /// lap. Nothing happens for an unknown driver, a null or empty lap list, or a lap that is
        /// not flagged invalid.
        /// </summary>
        public static void RemoveInvalidation(int driverID)
        {
            if (!driversDictionary.ContainsKey(driverID))
            {
                return;
            }
            if (driversDictionary[driverID].laps == null)
            {
                return;
            }
            if (driversDictionary[driverID].laps.Count < 1)
            {
                return;
            }
            if (driversDictionary[driverID].laps[0].time.inValid)
            {
                driversDictionary[driverID].laps[0].time.inValid = false;
                for (int i = 0; i < driversDictionary[driverID].laps[0].sectors.Length; i++)
                {
                    driversDictionary[driverID].laps[0].sectors[i].inValid = false;
                }
            }
        }

        /// <summary>
        /// Takes one feed sample (lap time, sector, lap distance, pit state) for a driver and
        /// updates all of that driver's live lap state. Returns false when the sample is rejected
        /// or changes nothing, and true once state has been written. Sector is 1-based. Distance is
        /// a fraction of the lap, where a negative value means just past the line. Most later steps
        /// depend on what earlier steps left behind, so reorder them with care.
        /// </summary>
        public static bool UpdateCurrentLapTime(int driverID, CustomTimes currentLapTime, int sector, double lapDistanceInPercent, PitState pitState = PitState.None, bool addSector = false)
        {
            // An unknown driver or a driver with no lap entry is logged through AddKeyNotFount or
            // AddIndexOutofRange and rejected without touching state.
            if (!driversDictionary.ContainsKey(driverID))
            {
                AddKeyNotFount("driversDictionary", driverID + "] @ " + 2426);
                return false;
            }

            if (driversDictionary[driverID].laps.Count < 1)
            {
                AddIndexOutofRange("driversDictionary[" + driverID + "].laps", driversDictionary[driverID].laps.Count, 1, "@ " + 2432);
                return false;
            }
            // A sector equal to the sector count is accepted, because sector is 1-based. Only a
            // larger value is rejected.
            if (sector > driversDictionary[driverID].laps[0].sectors.Length)
            {
                AddIndexOutofRange("driversDictionary[" + driverID + "].laps[0].sectors", driversDictionary[driverID].laps[0].sectors.Length, sector, "@ " + 2438);
                return false;
            }

            // addToSectorStart decides whether entering this sector may record where it starts in
            // sectorStartIndex. Sector 1 has nothing to record. A sector past the end of
            // sectorStartIndex would index out of range. Sector 0 is treated as sector 1 so later
            // sector - 1 lookups stay at index 0 or above.
            bool addToSectorStart = true;
            if (sector < 2)
            {
                //Idx will break because this is the first sector
                addToSectorStart = false;
                if (sector < 1)
                {
                    sector = 1;
                }
            }
            else if (sector > sectorStartIndex.Length)
            {
                //Idx will break because this is the last sector
                addToSectorStart = false;
            }

            // The value -1 means the first-lap start time is unset. It is captured once, for the
            // player only, in a time-based race, while the player is on the first lap entry and
            // between 0 and 0.2 of the lap. A negative lap time is stored as 0.
            if (timeAtFirstLapStartinMS == -1)
            {
                //Has the car moved from pitbox?
                if (driverID == playerID && lapDistanceInPercent > 0 && lapDistanceInPercent < 0.2 && driversDictionary[playerID ?? 0].laps.Count == 1 && raceLength.timeBased && !raceLength.lapBased)
                {
                    if (currentLapTime.totalTimeInMS >= 0)
                    {
                        timeAtFirstLapStartinMS = currentLapTime.totalTimeInMS;
                    }
                    else
                    {
                        timeAtFirstLapStartinMS = 0;
                    }
                }
            }          

            // A negative distance is wrapped into the previous lap, so -0.02 becomes 0.98. A value
            // above 1 is clamped to 1. Neither sample may set a sector start, because its position
            // is unreliable.
            if (lapDistanceInPercent < 0)
            {
                //Start/Finish line
                addToSectorStart = false;
                lapDistanceInPercent++;
            }
            else if (lapDistanceInPercent > 1)
            {
                addToSectorStart = false;
                lapDistanceInPercent = 1;
            }

            // Every lap time stored below carries dec = 1.
            if (currentLapTime.dec != 1)
            {
                currentLapTime.dec = 1;
            }

            // Pit state and sector changes run inside a try, so an exception there is logged
            // through AddException and counted in catchCount. The rest of the sample is still
            // processed.
            try
            {
                if (driversDictionary[driverID].PitState != pitState)
                {
                    UpdatePitState(driverID, pitState);
                }

                if (driversDictionary[driverID].inSector != sector)
                {
                    // A sector start is learned only when the driver moves exactly one sector
                    // forward. The slot is the share of the trace length: 1000 slots at 0.334
                    // gives 334. An unset (negative) entry is replaced, and otherwise the smallest
                    // slot seen is kept.
                    if (addToSectorStart && driversDictionary[driverID].inSector == sector - 1)
                    {
                        int tmpIdx = (int)(driversDictionary[driverID].lapsData[0].Length * lapDistanceInPercent);

                        if (tmpIdx > 0)
                        {
                            if (sectorStartIndex[sector - 1] < 0 || sectorStartIndex[sector - 1] > tmpIdx)
                            {
                                sectorStartIndex[sector - 1] = tmpIdx;
                            }
                        }
                    }

                    // With addSector set and a one-sector step forward, the time of the sector
                    // just left is the lap time minus what GetCombinedSectorTime returns for index
                    // sector - 2. It is added through AddCurrentSector with the feed's or that
                    // sector's invalid flag. If that difference is not positive, the normal
                    // UpdateSector path is used instead.
                    if (driversDictionary[driverID].inSector == sector - 1 && sector > 1 && addSector)
                    {
                        //Got to next sector without finding the sector finish, but atleast it was in the middle of the sector so it can calculat but the driver will be seen as breaking the sector PB of get added to it... 
                        CustomTimes endOfPrevSect = GetCombinedSectorTime(driverID, sector - 2, 0);
                        if (currentLapTime.totalTimeInMS > endOfPrevSect.totalTimeInMS)
                        {
                            int tmpTimeMS = currentLapTime.totalTimeInMS - endOfPrevSect.totalTimeInMS; 
                            bool tmpInValid = currentLapTime.inValid || driversDictionary[driverID].laps[0].sectors[sector - 2].inValid;
                            AddCurrentSector(driverID, new CustomTimes(tmpTimeMS, tmpInValid, 3), sector - 1, true);
                        }
                        else
                        {
                            UpdateSector(driverID, sector);
                        }
                    }
                    else
                    {
                        UpdateSector(driverID, sector);
                    }                    
                }

            }
            catch (Exception e)
            {
                AddException(e);
                catchCount++;
            }

            //Skip any updates on start/finish line
            if (lapDistanceInPercent <= 0 && currentLapTime.totalTimeInMS <= 0)
            {
                if (currentLapTime.inValid)
                {
                    driversDictionary[driverID].laps[0].time.inValid = true;
                    driversDictionary[driverID].laps[0].sectors[sector - 1].inValid = true;
                }
                return false;
            }


            // A sample with the same distance and the same lap time as the stored one is dropped,
            // so repeated feed frames cost nothing.
            if (driversDictionary[driverID].lapDistanceInPercent == lapDistanceInPercent)
            {
                if (driversDictionary[driverID].laps[0].time.totalTimeInMS == currentLapTime.totalTimeInMS)
                {
                    //Skip rest if no updates are needed.
                    return false;
                }
            }

            bool inValidFeed;

            if (driversDictionary[driverID].laps.Count < 1)
            {
                return false;
            }

            // The distance is capped at 0.999 so the trace slot taken from it stays below the
            // array length: 1000 slots * 0.999 gives 999.
            if (lapDistanceInPercent >= 1)
            {
                lapDistanceInPercent = 0.999;
            }
            else if (lapDistanceInPercent < 0)
            {
                lapDistanceInPercent = 0.0;
            }

            // A negative lap time becomes 0. It is marked invalid if the feed was invalid or the
            // driver is on an in lap or out lap.
            if (currentLapTime.totalTimeInMS < 0)
            {
                currentLapTime = new CustomTimes(0, currentLapTime.inValid || driversDictionary[driverID].inLap || driversDictionary[driverID].outLap);
            }

            driversDictionary[driverID].lapDistanceInPercent = lapDistanceInPercent;
            // Total distance is completed lap entries plus the fraction, so 5 lap entries at 0.4
            // gives 4.4.
            driversDictionary[driverID].totalDistanceInPercent = driversDictionary[driverID].laps.Count - 1 + lapDistanceInPercent;
            driversDictionary[driverID].laps[0].time = currentLapTime;

            driversDictionary[driverID].infoDictionary[KeyShort.CurLpt] = currentLapTime;
            driversDictionary[driverID].infoDictionary[KeyShort.InvalidCurrentLap] = currentLapTime.inValid;



            // Race time is the sum of completed laps plus the running lap. It is invalid if either
            // part is invalid.
            inValidFeed = driversDictionary[driverID].totalLapsCompletedTime.inValid || currentLapTime.inValid;

            driversDictionary[driverID].infoDictionary[KeyShort.RaceTime] = new CustomTimes(driversDictionary[driverID].totalLapsCompletedTime.totalTimeInMS + currentLapTime.totalTimeInMS, inValidFeed);

            // Both keys are found by offsetting from the sector-1 member by inSector, so the
            // KeyShort members for each sector must be consecutive. inSector is read after
            // UpdateSector or AddCurrentSector may have changed it.
            KeyShort timeDictionaryKey = (KeyShort)((int)KeyShort.Sect1lpt - 1 + driversDictionary[driverID].inSector);
            KeyShort sectorMoment = (KeyShort)((int)(KeyShort.inSect1 - 1 + driversDictionary[driverID].inSector));

            if (driversDictionary[driverID].laps[0].sectors.Length >= driversDictionary[driverID].inSector && driversDictionary[driverID].inSector > 0)
            {
                inValidFeed = currentLapTime.inValid || driversDictionary[driverID].laps[0].sectors[driversDictionary[driverID].inSector - 1].inValid;

                // In sector 1 the sector time is simply the lap time so far. An out lap makes it
                // invalid.
                if (driversDictionary[driverID].inSector == 1)
                {
                    inValidFeed = inValidFeed || driversDictionary[driverID].outLap;

                    driversDictionary[driverID].laps[0].sectors[0] = new CustomTimes(currentLapTime.totalTimeInMS, inValidFeed);
                }
                else
                {
                    // In a later sector, its time is the lap time minus the positive times of the
                    // earlier sectors. Example: 65000 ms lap time with 30000 and 28000 before
                    // gives 7000 ms. The last sector is also invalid on an in lap. A result that
                    // is not positive is not written.
                    int totalTimesBefore = 0;

                    for (int i = 1; i < driversDictionary[driverID].inSector; i++)
                    {
                        if (driversDictionary[driverID].laps[0].sectors[i - 1].totalTimeInMS > 0)
                        {
                            totalTimesBefore += driversDictionary[driverID].laps[0].sectors[i - 1].totalTimeInMS;
                        }
                    }

                    if (driversDictionary[driverID].inSector == driversDictionary[driverID].laps[0].sectors.Length)
                    {
                        inValidFeed = inValidFeed || driversDictionary[driverID].inLap;
                    }

                    if (currentLapTime.totalTimeInMS > totalTimesBefore)
                    {
                        driversDictionary[driverID].laps[0].sectors[driversDictionary[driverID].inSector - 1] = new CustomTimes(currentLapTime.totalTimeInMS - totalTimesBefore, inValidFeed);
                    }
                }

                // The current sector's time and its invalid flag are published under the
                // per-sector keys worked out above.
                driversDictionary[driverID].infoDictionary[timeDictionaryKey] = driversDictionary[driverID].laps[0].sectors[driversDictionary[driverID].inSector - 1];
                driversDictionary[driverID].infoDictionary[sectorMoment] = driversDictionary[driverID].laps[0].sectors[driversDictionary[driverID].inSector - 1].inValid;

                if (driversDictionary[driverID].laps[0].sectors[driversDictionary[driverID].inSector - 1].inValid)
                {
                    driversDictionary[driverID].colorDictionary[timeDictionaryKey] = ColorStyleNamesDisplay.NORMAL_OFFWHITE;
                }
                else
                {
                    driversDictionary[driverID].colorDictionary[timeDictionaryKey] = ColorStyleNamesDisplay.NORMAL_OFFWHITE;
                }
            }
            else if (driversDictionary[driverID].inSector == 1)
            {
                inValidFeed = driversDictionary[driverID].outLap || currentLapTime.inValid || driversDictionary[driverID].laps[0].sectors[driversDictionary[driverID].inSector - 1].inValid;

                driversDictionary[driverID].laps[0].sectors[driversDictionary[driverID].inSector - 1] = new CustomTimes(currentLapTime.totalTimeInMS, inValidFeed);
            }


            // From here on, invalidity covers the whole lap: an in lap, an out lap or an invalid
            // feed.
            inValidFeed = driversDictionary[driverID].inLap || driversDictionary[driverID].outLap || currentLapTime.inValid;

            // Without a trace for the lap in progress, only the current-lap colour is set and no
            // deltas are computed. The sample still counts as applied.
            if (driversDictionary[driverID].lapsData.Count == 0)
            {
                if (inValidFeed)
                {
                    driversDictionary[driverID].colorDictionary[KeyShort.CurLpt] = ColorStyleNamesDisplay.NORMAL_OFFWHITE;
                }
                else
                {
                    driversDictionary[driverID].colorDictionary[KeyShort.CurLpt] = ColorStyleNamesDisplay.NORMAL_OFFWHITE;
                }
                return true;
            }
            if (driversDictionary[driverID].lapsData[0] == null)
            {
                if (inValidFeed)
                {
                    driversDictionary[driverID].colorDictionary[KeyShort.CurLpt] = ColorStyleNamesDisplay.NORMAL_OFFWHITE;
                }
                else
                {
                    driversDictionary[driverID].colorDictionary[KeyShort.CurLpt] = ColorStyleNamesDisplay.NORMAL_OFFWHITE;
                }
                return true;
            }

            // The trace slot for this sample uses the same length-times-distance mapping as the
            // sector start indices, so both share one scale.
            int timeIdx = (int)(driversDictionary[driverID].lapsData[0].Length * lapDistanceInPercent);

            // At slot 0 the trace start is forced to 0 ms, which the delta code relies on as the
            // lap's origin.
            if (timeIdx <= 0)
            {
                driversDictionary[driverID].lapsData[0][0] = 0;
                return true;
            }

            // A repeat hit on the last written slot is skipped unless time has moved at least 100
            // ms past the stored value. Example: stored 45050, new 45100: 45050 > 45000, so skip.
            if (timeIdx == driversDictionary[driverID].currentLapIdxWritten)
            {
                if (driversDictionary[driverID].lapsData[0][timeIdx] > currentLapTime.totalTimeInMS - 100)
                {
                    return true;
                }
            }

            if (currentLapTime.totalTimeInMS > 0)
            {
                // Jumps of 2 to 99 slots are filled by linear steps so later lookups between
                // samples find a value. Example: slot 200 held 20000, now slot 204 at 20400: step
                // 100, slots 201 to 203 get 20100, 20200 and 20300. Integer division drops any
                // remainder. A backward or huge jump gets no fill.
                int times = timeIdx - driversDictionary[driverID].currentLapIdxWritten;
                if (times < 100 && times > 1)
                {
                    int inc = (currentLapTime.totalTimeInMS - driversDictionary[driverID].lapsData[0][driversDictionary[driverID].currentLapIdxWritten]) / times;

                    int tmp = driversDictionary[driverID].lapsData[0][driversDictionary[driverID].currentLapIdxWritten];

                    for (int i = 1; i < times; i++)
                    {
                        tmp += inc;
                        driversDictionary[driverID].lapsData[0][driversDictionary[driverID].currentLapIdxWritten + i] = tmp;
                    }
                }

                driversDictionary[driverID].lapsData[0][timeIdx] = currentLapTime.totalTimeInMS;
                driversDictionary[driverID].currentLapIdxWritten = timeIdx;
            }


            if (currentLapTime.totalTimeInMS > 0)
            {
                // Per-sector deltas are built only for the player. Each one goes into
                // deltaDictionary at the reference key plus sector, so those KeyShort members must
                // be consecutive too. Its invalid flag is merged with the lap's.
                if (driverID == playerID)
                {
                    KeyShort deltaType = KeyShort.LastLpt;
                    CustomTimes? deltaSectorTime = GetDeltaSector(driverID, sector, timeIdx, deltaType);
                    if (deltaSectorTime != null)
                    {
                        CustomTimes deltaTimes = (CustomTimes)deltaSectorTime;
                        deltaTimes.inValid = deltaTimes.inValid || inValidFeed;
                        driversDictionary[driverID].deltaDictionary[(KeyShort)((int)deltaType + sector)] = deltaTimes;
                        driversDictionary[driverID].infoDictionary[KeyShort.DeltaLastSector] = deltaTimes;
                        driversDictionary[driverID].colorDictionary[KeyShort.DeltaLastSector] = GetDeltaColor(deltaTimes);
                    }

                    deltaType = KeyShort.BestLpt;
                    deltaSectorTime = GetDeltaSector(driverID, sector, timeIdx, deltaType);
                    KeyShort deltaColorType = KeyShort.DeltaBestLaptime;
                    if (deltaSectorTime != null)
                    {
                        CustomTimes deltaTimes = (CustomTimes)deltaSectorTime;
                        deltaTimes.inValid = deltaTimes.inValid || inValidFeed;
                        driversDictionary[driverID].deltaDictionary[(KeyShort)((int)deltaType + sector)] = deltaTimes;
                        driversDictionary[driverID].colorDictionary[(KeyShort)((int)deltaColorType + sector)] = GetDeltaColor(deltaTimes);
                        driversDictionary[driverID].infoDictionary[KeyShort.DeltaBestSector] = deltaTimes;
                        driversDictionary[driverID].colorDictionary[KeyShort.DeltaBestSector] = GetDeltaColor(deltaTimes);
                    }
                    else
                    {
                        // With no best-lap sector comparison, that sector's colour is reset rather
                        // than left from an earlier value.
                        driversDictionary[driverID].colorDictionary[(KeyShort)((int)deltaColorType + sector)] = ColorStyleNamesDisplay.NORMAL_OFFWHITE;
                    }

                    deltaType = KeyShort.ClassBestLaptime;
                    deltaSectorTime = GetDeltaSector(driverID, sector, timeIdx, deltaType);
                    if (deltaSectorTime != null)
                    {
                        CustomTimes deltaTimes = (CustomTimes)deltaSectorTime;
                        deltaTimes.inValid = deltaTimes.inValid || inValidFeed;
                        driversDictionary[driverID].deltaDictionary[(KeyShort)((int)deltaType + sector)] = deltaTimes;
                        driversDictionary[driverID].infoDictionary[KeyShort.DeltaClassBestSector] = deltaTimes;
                        driversDictionary[driverID].colorDictionary[KeyShort.DeltaClassBestSector] = GetDeltaColor(deltaTimes);
                    }

                    deltaType = KeyShort.SBlpt;
                    deltaSectorTime = GetDeltaSector(driverID, sector, timeIdx, deltaType);
                    if (deltaSectorTime != null)
                    {
                        CustomTimes deltaTimes = (CustomTimes)deltaSectorTime;
                        deltaTimes.inValid = deltaTimes.inValid || inValidFeed;
                        driversDictionary[driverID].deltaDictionary[(KeyShort)((int)deltaType + sector)] = deltaTimes;
                        driversDictionary[driverID].infoDictionary[KeyShort.DeltaSBestSector] = deltaTimes;
                        driversDictionary[driverID].colorDictionary[KeyShort.DeltaSBestSector] = GetDeltaColor(deltaTimes);
                    }

                    // The personal-best sector delta comes from personalBestSectorsData rather
                    // than a driver's traces. It is stored from DeltaPBestSect1 counting sector 1
                    // as that member.
                    deltaSectorTime = GetDeltaSectorPB(sector, timeIdx);
                    if (deltaSectorTime != null)
                    {
                        CustomTimes deltaTimes = (CustomTimes)deltaSectorTime;
                        deltaTimes.inValid = deltaTimes.inValid || inValidFeed;
                        driversDictionary[driverID].deltaDictionary[(KeyShort)((int)KeyShort.DeltaPBestSect1 - 1 + sector)] = deltaTimes;
                        driversDictionary[driverID].infoDictionary[KeyShort.DeltaPBestSector] = deltaTimes;
                        driversDictionary[driverID].colorDictionary[KeyShort.DeltaPBestSector] = GetDeltaColor(deltaTimes);
                    }
                }
            }

            //Sets deltas as they use to much CPU to be updated all the time 
            bool updateDifferenceBest = true;
            bool updateDifferenceClassBest = true;
            bool updateDifferenceSessionBest = true;
            bool updateDifferenceLast = true;
            bool updateDifferencePB = true;
            bool updatDeltaBestSector = false;
            bool updatDeltaClassBestSector = false;
            bool updatDeltaSessionBestSector = false;
            bool updatDeltaLastSector = false;
            bool updatDeltaPBSector = false;

            //Update on new lap
            if (currentLapTime.totalTimeInMS < 3000)
            {
                updatDeltaBestSector = true;
                updatDeltaClassBestSector = true;
                updatDeltaSessionBestSector = true;
                if (driverID == playerID)
                {
                    updatDeltaLastSector = true;
                    updatDeltaPBSector = true;
                }
            }
            else
            {
                // Later in the lap a stored value is used only if
                // GetValue_Drivers_LastChangedDictionary reports its reference time changed within
                // the last 3 seconds.
                DateTime? lastChanged;

                if (driverID == playerID)
                {
                    lastChanged = GetValue_Drivers_LastChangedDictionary(driverID, KeyShort.LastLpt);
                    if (lastChanged != null && DateTime.Now - lastChanged <= TimeSpan.FromSeconds(3))
                    {
                        updatDeltaLastSector = true;
                    }
                }

                lastChanged = GetValue_Drivers_LastChangedDictionary(driverID, KeyShort.BestLpt);
                if (lastChanged != null && DateTime.Now - lastChanged <= TimeSpan.FromSeconds(3))
                {
                    updatDeltaBestSector = true;
                }

                lastChanged = GetValue_Drivers_LastChangedDictionary(driverID, KeyShort.ClassBestLaptime);
                if (lastChanged != null && DateTime.Now - lastChanged <= TimeSpan.FromSeconds(3))
                {
                    updatDeltaClassBestSector = true;
                }

                lastChanged = GetValue_Drivers_LastChangedDictionary(driverID, KeyShort.SBlpt);
                if (lastChanged != null && DateTime.Now - lastChanged <= TimeSpan.FromSeconds(3))
                {
                    updatDeltaSessionBestSector = true;
                }

                if (driverID == playerID)
                {
                    lastChanged = GetValue_Drivers_LastChangedDictionary(driverID, KeyShort.PBlpt);
                    if (lastChanged != null && DateTime.Now - lastChanged <= TimeSpan.FromSeconds(3))
                    {
                        updatDeltaPBSector = true;
                    }
                }
            }

            if (updatDeltaBestSector)
            {
                // A found snapshot is published in place of the live value, and the live update
                // for that reference is switched off.
                CustomTimes? df = GetValue_Drivers_DeltaDictionary(driverID, KeyShort.BestLpt);
                if (df != null)
                {
                    driversDictionary[driverID].infoDictionary[KeyShort.DffBest] = df;
                    updateDifferenceBest = false;
                }
            }

            if (updatDeltaClassBestSector)
            {
                CustomTimes? df = GetValue_Drivers_DeltaDictionary(driverID, KeyShort.ClassBestLaptime);
                if (df != null)
                {
                    driversDictionary[driverID].infoDictionary[KeyShort.DeltaClassBest] = df;
                    updateDifferenceClassBest = false;
                }
            }

            if (updatDeltaSessionBestSector)
            {
                CustomTimes? df = GetValue_Drivers_DeltaDictionary(driverID, KeyShort.SBlpt);
                if (df != null)
                {
                    driversDictionary[driverID].infoDictionary[KeyShort.DffSB] = df;
                    updateDifferenceSessionBest = false;
                }
            }

            if (updatDeltaLastSector)
            {
                CustomTimes? df = GetValue_Drivers_DeltaDictionary(driverID, KeyShort.LastLpt);
                if (df != null)
                {
                    // The last-lap and personal-best values are session-wide, so they go to
                    // dataDictionary rather than the driver's infoDictionary.
                    dataDictionary[KeyShort.DffLast] = df;
                    updateDifferenceLast = false;
                }
            }

            if (updatDeltaPBSector)
            {
                // Unlike the others, the personal-best snapshot is read through
                // GetValue_DeltaDictionary, which takes no driver.
                CustomTimes? df = GetValue_DeltaDictionary(KeyShort.PBlpt);
                if (df != null)
                {
                    dataDictionary[KeyShort.DffPB] = df;
                    updateDifferencePB = false;
                }
            }

            // Live whole-lap deltas are computed only once the lap clock runs. Both
            // always-returned results take the lap's invalidity, replacing whatever flag they came
            // back with.
            if (currentLapTime.totalTimeInMS > 0)
            {
                //Main work loop for deltas
                CustomTimes differenceBest = GetDeltaBest(driverID, currentLapTime, timeIdx);
                CustomTimes differenceSessionBest = GetDeltaSessionBest(currentLapTime, timeIdx);

                differenceBest.inValid = inValidFeed;
                differenceSessionBest.inValid = inValidFeed;

                if (updateDifferenceBest)
                {
                    driversDictionary[driverID].infoDictionary[KeyShort.DffBest] = differenceBest;
                    driversDictionary[driverID].colorDictionary[KeyShort.DffBest] = GetDeltaColor(differenceBest);
                }

                // Class-best and session-best deltas are published only when opponents' data is
                // available. A null class-best result leaves the previous value in place.
                if (hasOpponentsData)
                {
                    if (updateDifferenceClassBest)
                    {
                        CustomTimes? differenceClassBest = GetDeltaClassBest(currentLapTime, timeIdx, driversDictionary[driverID].carClassName);

                        if (differenceClassBest != null)
                        {
                            CustomTimes tmpTimes = (CustomTimes)differenceClassBest;
                            tmpTimes.inValid = inValidFeed;
                            driversDictionary[driverID].infoDictionary[KeyShort.DeltaClassBest] = tmpTimes;
                            driversDictionary[driverID].colorDictionary[KeyShort.DeltaClassBest] = GetDeltaColor(tmpTimes);
                        }
                    }

                    if (updateDifferenceSessionBest)
                    {
                        driversDictionary[driverID].infoDictionary[KeyShort.DffSB] = differenceSessionBest;
                        driversDictionary[driverID].colorDictionary[KeyShort.DffSB] = GetDeltaColor(differenceSessionBest);
                    }
                }

                // The player also gets last-lap and personal-best deltas in dataDictionary and
                // colorDictionary, plus bar values.
                if (driverID == playerID)
                {
                    CustomTimes differenceLast;

                    CustomTimes differencePB;

                    if (updateDifferenceLast)
                    {
                        differenceLast = GetDeltaLast(driverID, currentLapTime, timeIdx);
                        differenceLast.inValid = inValidFeed;
                        dataDictionary[KeyShort.DffLast] = differenceLast;
                        colorDictionary[KeyShort.DffLast] = GetDeltaColor(differenceLast);
                    }

                    if (updateDifferencePB)
                    {
                        differencePB = GetDeltaPersonalBest(currentLapTime, timeIdx);
                        differencePB.inValid = inValidFeed;
                        colorDictionary[KeyShort.DffPB] = GetDeltaColor(differencePB);
                        dataDictionary[KeyShort.DffPB] = differencePB;
                        // The bar value is the delta in units of 2000 ms: +500 ms gives 0.25 and
                        // -3000 ms gives -1.5. No clamping is done here.
                        dataDictionary[KeyShort.DffPB_D_Bar] = differencePB.totalTimeInMS / 2000d;
                    }
                    else
                    {
                        // When the personal-best delta was not refreshed, a default CustomTimes
                        // stands in. Its totalTimeInMS is what feeds the current-lap colour.
                        differencePB = new CustomTimes();
                    }

                    if (hasOpponentsData)
                    {
                        if (updateDifferenceSessionBest)
                        {
                            dataDictionary[KeyShort.DffSB_D_Bar] = differenceSessionBest.totalTimeInMS / 2000d;
                        }
                    }

                    if (updateDifferenceBest)
                    {
                        dataDictionary[KeyShort.DffBest_D_Bar] = differenceBest.totalTimeInMS / 2000d;
                    }

                    // The current-lap colour weighs the best, session-best and personal-best
                    // deltas. Other drivers pass 0 for the personal-best part and are coloured
                    // only when opponents' data is available.
                    driversDictionary[driverID].colorDictionary[KeyShort.CurLpt] = GetCurrentLapColor(differenceBest, differenceSessionBest, differencePB.totalTimeInMS);
                }
                else if (hasOpponentsData)
                {
                    driversDictionary[driverID].colorDictionary[KeyShort.CurLpt] = GetCurrentLapColor(differenceBest, differenceSessionBest, 0);
                }
            }

            return true;
        }

        /// <summary>
        /// Compares the player's time since the start of the given sector with the personal-best
        /// sector trace over the same distance. Returns null whenever any input is missing, unset
        /// or out of range. A null result means no comparison is shown, not an error.
        /// </summary>
        private static CustomTimes? GetDeltaSectorPB(int sector, int endIndex)
        {
            CustomTimes? deltaSector;
            deltaSector = null;

            int tmpSector = sector - 1;

            // tmpSector is the 0-based sector and must index both sectorStartIndex and
            // personalBestSectorsData.
            if (tmpSector < 0 || tmpSector >= sectorStartIndex.Length || tmpSector >= personalBestSectorsData.Length)
            {
                return deltaSector;
            }

            if (playerID == null)
            {
                return deltaSector;
            }

            int id = (int)playerID;

            if (!driversDictionary.ContainsKey(id))
            {
                return deltaSector;
            }

            if (driversDictionary[id].laps[0].sectors == null)
            {
                return deltaSector;
            }

            if (driversDictionary[id].laps[0].sectors.Length < tmpSector)
            {
                return deltaSector;
            }

            // A sector with no positive time yet has nothing to compare.
            if (driversDictionary[id].laps[0].sectors[tmpSector].totalTimeInMS <= 0)
            {
                return deltaSector;
            }

            if (driversDictionary[id].lapsData == null)
            {
                return deltaSector;
            }

            if (driversDictionary[id].lapsData.Count < 1)
            {
                return deltaSector;
            }

            if (driversDictionary[id].lapsData[0] == null)
            {
                return deltaSector;
            }

            // A negative sectorStartIndex entry means the start of this sector has not been
            // learned yet.
            if (sectorStartIndex[tmpSector] < 0)
            {
                //If the sector is not comleted can't compare
                return deltaSector;
            }

            // The sample must lie after the sector start, otherwise no distance has been covered
            // in the sector.
            if (sectorStartIndex[tmpSector] >= endIndex)
            {
                return deltaSector;
            }

            if (personalBestSectorsData[tmpSector] == null)
            {
                //Having no comparison is not considered an error 
                return deltaSector;
            }

            // The stored personal-best entry must belong to this exact sector number.
            if (personalBestSectorsData[tmpSector].sector != sector)
            {
                return deltaSector;
            }

            // The personal-best data starts at its own startIdx, so the current sector start is
            // shifted into its indices. Example: sector starts at slot 334, the entry's startIdx
            // is 330: from index 4. With endIndex 400, the end index is 400 - 334 + 4 = 70. Both
            // must fall inside timesInMS.
            int fromdPBIdx = sectorStartIndex[tmpSector] - personalBestSectorsData[tmpSector].startIdx;
            if (fromdPBIdx < 0 || fromdPBIdx >= personalBestSectorsData[tmpSector].sectorData.timesInMS.Length)
            {
                return deltaSector;
            }

            int endPBIdx = endIndex - sectorStartIndex[tmpSector] + fromdPBIdx;
            if (endPBIdx < 0 || endPBIdx >= personalBestSectorsData[tmpSector].sectorData.timesInMS.Length)
            {
                return deltaSector;
            }

            if (fromdPBIdx >= endPBIdx)
            {
                return deltaSector;
            }

            // Outside sector 1 both start values must be positive. Sector 1 starts at the lap
            // origin, where 0 is valid.
            if (tmpSector != 0)
            {
                if (driversDictionary[id].lapsData[0][sectorStartIndex[tmpSector]] <= 0 || personalBestSectorsData[tmpSector].sectorData.timesInMS[fromdPBIdx] <= 0)
                {
                    return deltaSector;
                }
            }

            // Both elapsed times must be positive, so gaps or resets in either trace yield no
            // delta rather than a wild value.
            int driversTimeChange = driversDictionary[id].lapsData[0][endIndex] - driversDictionary[id].lapsData[0][sectorStartIndex[tmpSector]];

            if (driversTimeChange <= 0)
            {
                return deltaSector;
            }

            int pbTimeChange = personalBestSectorsData[tmpSector].sectorData.timesInMS[endPBIdx] - personalBestSectorsData[tmpSector].sectorData.timesInMS[fromdPBIdx];

            if (pbTimeChange <= 0)
            {
                return deltaSector;
            }


            // The delta is the player's time minus the personal-best time, so positive means
            // slower over the covered part of the sector. It carries the sector's invalid flag.
            return new CustomTimes(driversTimeChange - pbTimeChange, driversDictionary[id].laps[0].sectors[tmpSector].inValid, 3, true);

        }

        /// <summary>
        /// Compares a driver's time since the start of the given sector with a reference lap's
        /// trace over the same slots. The reference is the last lap, the driver's best lap for that
        /// sector, the class-best sector lap or the session-best sector lap. Any other key, or any
        /// missing or unset input, gives null.
        /// </summary>
        private static CustomTimes? GetDeltaSector(int driverID, int sector, int endIndex, KeyShort deltaToType)
        {
            CustomTimes? deltaSector;
            deltaSector = null;

            switch (deltaToType)
            {
                case KeyShort.LastLpt:
                case KeyShort.BestLpt:
                case KeyShort.ClassBestLaptime:
                case KeyShort.SBlpt:
                    break;
                default:
                    return deltaSector;
            }
          

            // sectorStartIndex is shared by all drivers, so every driver's sector start is
            // measured at the same slot.
            int tmpSector = sector - 1;

            if (tmpSector < 0 || tmpSector >= sectorStartIndex.Length)
            {
                return deltaSector;
            }

            if (sectorStartIndex[tmpSector] < 0)
            {
                //If the sector is not comleted can't compare
                return deltaSector;
            }

            if (sectorStartIndex[tmpSector] >= endIndex)
            {
                return deltaSector;
            }

            if (!driversDictionary.ContainsKey(driverID))
            {
                return deltaSector;
            }

            if (driversDictionary[driverID].laps[0].sectors == null)
            {
                return deltaSector;
            }

            if (driversDictionary[driverID].laps[0].sectors.Length < tmpSector)
            {
                return deltaSector;
            }

            if (driversDictionary[driverID].laps[0].sectors[tmpSector].totalTimeInMS <= 0)
            {
                return deltaSector;
            }

            if (driversDictionary[driverID].lapsData == null)
            {
                return deltaSector;
            }

            if (driversDictionary[driverID].lapsData.Count < 1)
            {
                return deltaSector;
            }

            if (driversDictionary[driverID].lapsData[0] == null)
            {
                return deltaSector;
            }

            int[] toComp;
            switch (deltaToType)
            {
                case KeyShort.LastLpt:
                    // The last-lap reference needs at least two lap entries. Its trace is the one
                    // at index laps.Count - 1.
                    if (driversDictionary[driverID].laps.Count < 2)
                    {
                        return deltaSector;
                    }

                    int lastlapIdx = driversDictionary[driverID].laps.Count - 1;

                    toComp = driversDictionary[driverID].lapsData[lastlapIdx];

                    break;
                case KeyShort.BestLpt:

                    // A negative lap number from GetBestSectorLapNum means the driver has no best
                    // for this sector.
                    int bIdx = GetBestSectorLapNum(driverID, sector);

                    if (bIdx < 0)
                    {
                        return deltaSector;
                    }

                    toComp = driversDictionary[driverID].lapsData[bIdx];

                    break;
                case KeyShort.ClassBestLaptime:

                    // Class-best and session-best references can belong to another driver. A
                    // holder missing from driversDictionary is logged and gives null.
                    SessionBestObject cBestObj = GetClassBestSectorObject(sector, driversDictionary[driverID].carClassName);

                    if (cBestObj == null)
                    {
                        return deltaSector;
                    }

                    if (!driversDictionary.ContainsKey(cBestObj.driverID))
                    {
                        AddKeyNotFount("driversDictionary", cBestObj.driverID + "] @ " + 2833);
                        return deltaSector;
                    }

                    toComp = driversDictionary[cBestObj.driverID].lapsData[cBestObj.lapNum];

                    break;
                case KeyShort.SBlpt:

                    SessionBestObject sBestObj = GetSessionBestSectorObject(sector);

                    if (sBestObj == null)
                    {
                        return deltaSector;
                    }

                    if (!driversDictionary.ContainsKey(sBestObj.driverID))
                    {
                        AddKeyNotFount("driversDictionary", sBestObj.driverID + "] @ " + 2851);
                        return deltaSector;
                    }

                    toComp = driversDictionary[sBestObj.driverID].lapsData[sBestObj.lapNum];
                    break;
                default:
                    toComp = null;
                    break;
            }

            if (toComp == null)
            {
                return deltaSector;
            }

            // The reference trace must reach the current slot.
            if (endIndex >= toComp.Length)
            {
                return deltaSector;
            }

            // Outside sector 1 both start values must be positive, because sector 1 begins at the
            // lap origin of 0.
            if (tmpSector != 0)
            {
                if (driversDictionary[driverID].lapsData[0][sectorStartIndex[tmpSector]] <= 0 || toComp[sectorStartIndex[tmpSector]] <= 0)
                {
                    return deltaSector;
                }
            }

            // Delta equals the driver's elapsed sector time minus the reference's elapsed time
            // over the same slots. Positive means slower. Both must be positive or null is
            // returned.
            int driversTimeChange = driversDictionary[driverID].lapsData[0][endIndex] - driversDictionary[driverID].lapsData[0][sectorStartIndex[tmpSector]];

            if (driversTimeChange <= 0)
            {
                return deltaSector;
            }

            int toCompChange = toComp[endIndex] - toComp[sectorStartIndex[tmpSector]];

            if (toCompChange <= 0)
            {
                return deltaSector;
            }


            return new CustomTimes(driversTimeChange - toCompChange, driversDictionary[driverID].laps[0].sectors[tmpSector].inValid, 3, true);

        }

        /// <summary>
        /// Gives the whole-lap delta to the best lap of the car class at trace slot idx, or null
        /// without opponents' data, class name, class entry or holder.
        /// </summary>
        private static CustomTimes? GetDeltaClassBest(CustomTimes lpTime, int idx, string carClass)
        {
            if (hasOpponentsData)
            {
                if (carClass == null || carClass == "")
                {
                    return null;
                }

                if (!classBestLapObjDictionary.ContainsKey(carClass))
                            {
                    return null;
                }

                if (classBestLapObjDictionary[carClass].Count > 0)
                {
                    // If the class-best lap is also the holder's own best lap, GetDeltaBest is
                    // reused, with its checks and its fallback value. Otherwise the holder's trace
                    // for that lap is read directly, when it has that lap and reaches idx.
                    if (GetBestLapNum(classBestLapObjDictionary[carClass][0].driverID) == classBestLapObjDictionary[carClass][0].lapNum)
                    {
                        return GetDeltaBest(classBestLapObjDictionary[carClass][0].driverID, lpTime, idx);
                    }
                    else
                    {
                        if (!driversDictionary.ContainsKey(classBestLapObjDictionary[carClass][0].driverID))
                        {
                            // A holder missing from driversDictionary is logged, and the method
                            // falls through to null.
                            AddKeyNotFount("driversDictionary", classBestLapObjDictionary[carClass][0].driverID + "] @ " + 2933);
                        }
                        else if (driversDictionary[classBestLapObjDictionary[carClass][0].driverID].lapsData.Count > classBestLapObjDictionary[carClass][0].lapNum && driversDictionary[classBestLapObjDictionary[carClass][0].driverID].lapsData[classBestLapObjDictionary[carClass][0].lapNum].Length > idx)
                        {
                            return new CustomTimes(lpTime.totalTimeInMS - driversDictionary[classBestLapObjDictionary[carClass][0].driverID].lapsData[classBestLapObjDictionary[carClass][0].lapNum][idx], lpTime.inValid, 3, true);
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Same comparison as GetDeltaClassBest but against the first session-best lap entry. It
        /// never returns null: without opponents' data or a usable trace it returns an empty Delta
        /// value, so callers can always publish it.
        /// </summary>
        private static CustomTimes GetDeltaSessionBest(CustomTimes lpTime, int idx)
        {
            if (hasOpponentsData)
            {
                if (sessionBestLapObj.Count > 0)
                {
                    if (GetBestLapNum(sessionBestLapObj[0].driverID) == sessionBestLapObj[0].lapNum)
                    {
                        return GetDeltaBest(sessionBestLapObj[0].driverID, lpTime, idx);
                    }
                    else
                    {
                        if (!driversDictionary.ContainsKey(sessionBestLapObj[0].driverID))
                        {
                            AddKeyNotFount("driversDictionary", sessionBestLapObj[0].driverID + "] @ " + 2960);
                        }
                        else if (driversDictionary[sessionBestLapObj[0].driverID].lapsData.Count > sessionBestLapObj[0].lapNum && driversDictionary[sessionBestLapObj[0].driverID].lapsData[sessionBestLapObj[0].lapNum].Length > idx)
                        {
                            // Delta is the running lap time minus the session-best trace at the
                            // same slot, with the running lap's invalid flag.
                            return new CustomTimes(lpTime.totalTimeInMS - driversDictionary[sessionBestLapObj[0].driverID].lapsData[sessionBestLapObj[0].lapNum][idx], lpTime.inValid, 3, true, TimeType.Delta);
                        }
                    }
                }
            }

            return new CustomTimes(TimeType.Delta, 3);
        }

        /// <summary>
        /// Gives the running lap time minus the driver's own best lap trace at slot idx. Example:
        /// 45200 ms now against 45000 ms stored gives +200 ms, meaning behind. The best lap is
        /// bestLapNums[0].
        /// </summary>
        private static CustomTimes GetDeltaBest(int driverID, CustomTimes lpTime, int idx)
        {
            if (!driversDictionary.ContainsKey(driverID))
            {
                return new CustomTimes(TimeType.Delta, 3);
            }

            // Slot 0 is the lap origin and says nothing about pace, so only slots from 1 are
            // compared.
            if (idx < 1)
            {
                return new CustomTimes(TimeType.Delta, 3);
            }

            if (driversDictionary[driverID].bestLapNums.Count == 0)
            {
                return new CustomTimes(TimeType.Delta, 3);
            }

            int bestLap = driversDictionary[driverID].bestLapNums[0];

            if (driversDictionary[driverID].lapsData.Count <= bestLap)
            {
                return new CustomTimes(TimeType.Delta, 3);
            }

            if (driversDictionary[driverID].lapsData[bestLap] == null)
            {
                return new CustomTimes(TimeType.Delta, 3);
            }

            if (driversDictionary[driverID].lapsData[bestLap].Length <= idx)
            {
                return new CustomTimes(TimeType.Delta, 3);
            }

            // Both the reference value and the running time must be positive. Otherwise the empty
            // Delta value is returned, as for every other failed check here.
            if (driversDictionary[driverID].lapsData[bestLap][idx] <= 0 || lpTime.totalTimeInMS <= 0)
            {
                return new CustomTimes(TimeType.Delta, 3);
            }

            return new CustomTimes(lpTime.totalTimeInMS - driversDictionary[driverID].lapsData[bestLap][idx], lpTime.inValid, 3, true, TimeType.Delta);
        }
    }
}
