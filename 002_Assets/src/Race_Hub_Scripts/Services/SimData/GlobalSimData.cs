using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Race_Hub_Scripts.Services.Helpers;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Race_Hub_Scripts.Services.SimData
{
    public static partial class GlobalSimData
    {
        ////////////////////////////////////////////////////////////////////////////////////
        // Added to address the need to update sector times inbetween new sectors message //
        ////////////////////////////////////////////////////////////////////////////////////
        public static void AddCurrentSector(int driverID, CustomTimes sectorTime, int sector, bool advanceSector = true)
        {
            // Sectors are 1-based, so 0 or less is dropped; sectorIdx is the 0-based array index.
            if (sector < 1)
            {
                return; // sector cannot be a negative number
            }

            int sectorIdx = sector - 1;

            if (!driversDictionary.ContainsKey(driverID))
            {
                AddKeyNotFount("driversDictionary", driverID + "] @ 4528");
                return;
            }

            // Sector times are always shown with 3 decimals.
            if (sectorTime.dec != 3) // ensure decimal length is 3
            {
                sectorTime.dec = 3;
            }

            //check for previous missed sectors
            for (int i = driversDictionary[driverID].sectorCompleted + 1; i < sector; i++)
            {
                // Every sector between the last completed one and this one was skipped, so it is
                // flagged invalid. For example, completed 1 and now 4 flags sectors 2 and 3
                // (indices 1 and 2).
                driversDictionary[driverID].laps[0].sectors[i - 1].inValid = true;
            }

            // Set even when advanceSector is false.
            driversDictionary[driverID].sectorCompleted = sector;

            if (advanceSector) // if false we are getting current sector time but not advancing to new sector
            {
                // populate/compare sector start index, newer values are higher resolution during skips so use them over older ones.
                if (driversDictionary[driverID].inSector == sector && sector < sectorStartIndex.Length)
                {
                    // Expected start index = lap sample count × lap fraction. For example, a
                    // 1000-entry lap array at 0.25 gives 250.
                    int distExpected = (int)(driversDictionary[driverID].lapsData[0].Length * (float)driversDictionary[driverID].lapDistanceInPercent); // track length must have at least 1 value

                    if (distExpected > 0)
                    {
                        // A negative entry counts as unset. Otherwise only a smaller index
                        // replaces the stored one.
                        if (sectorStartIndex[sector] < 0 || sectorStartIndex[sector] > distExpected)
                        {
                            sectorStartIndex[sector] = distExpected;
                        }
                    }
                }

                // inSector moves on only when advancing; a mid-sector update keeps it.
                driversDictionary[driverID].inSector = sector + 1;
            }

            // Published before the early exits below, so the sector number updates even when no
            // time can be stored.
            driversDictionary[driverID].infoDictionary[KeyShort.Sect] = new CustomInt(driversDictionary[driverID].inSector); // only needed when advancing to new sector, and when new lap data is pushed

            if (driversDictionary[driverID].laps.Count < 1)
            {
                //Early exit
                return;
            }

            if (driversDictionary[driverID].laps[0].sectors.Length < sector)
            {
                //Early exit
                return;
            }

            ////////////////////////
            // Sector time update //
            ////////////////////////

            if (sectorTime.totalTimeInMS < 0) // pcars can give negative time to rfactor2
            {
                // A negative time becomes a no-data time.
                sectorTime = new CustomTimes(TimeType.NO_DATA);
            }

            // A flag set earlier on the stored sector, for example by the missed-sector loop
            // above, stays set.
            sectorTime.inValid = sectorTime.inValid || driversDictionary[driverID].laps[0].sectors[sectorIdx].inValid;

            // Checked again because the replacement above is a new value that may not have 3
            // decimals.
            if (sectorTime.dec != 3) // ensure decimal length is 3
            {
                sectorTime.dec = 3;
            }

            // Keys are offsets from the base key by the 1-based sector number.
            KeyShort curSectorKay = KeyShort.CurSpT + sector;
            KeyShort curSectorInvKey = KeyShort.InvalidSpTStart + sector;

            driversDictionary[driverID].infoDictionary[curSectorKay] = sectorTime;
            driversDictionary[driverID].infoDictionary[curSectorInvKey] = sectorTime.inValid;
            driversDictionary[driverID].laps[0].sectors[sectorIdx] = sectorTime; // update current sector time
            // check if already best lap unlikely to be true, but no issue putting it in, its only entered after different sector ctor called.
            CheckBestSector(driverID, 0, sector); // does it beat the class best sector?
            driversDictionary[driverID].colorDictionary[curSectorKay] = driversDictionary[driverID].lapsColor[0].sectors[sectorIdx]; // To drive the sector color
        }

        public static void UpdateSector(int driverID, int sector)
        {
            // Clamped to 1 rather than rejected, unlike AddCurrentSector.
            if (sector < 1)
            {
                sector = 1; // cannot be less than 1.
            }

            if (!driversDictionary.ContainsKey(driverID))
            {
                AddKeyNotFount("driversDictionary", driverID + "] @ 4385");
                return;
            }

            // check sector is valid
            if (driversDictionary[driverID].inSector > sector)
            {
                // Going back to an earlier sector removes the sector times from that sector onward
                // on the current lap.
                RemoveSector(driverID, sector, 0); // check if sector time is zero in which case it was invalid
            }

            if (sector == 1)
            {
                // Sector 1 starts a new lap. The lap, its time samples and the write index must be
                // reset together.
                driversDictionary[driverID].laps[0] = new Lap(driversDictionary[driverID].laps[0].sectors.Length);
                driversDictionary[driverID].inSector = 1;
                driversDictionary[driverID].lapsData[0] = new int[driversDictionary[driverID].lapsData[0].Length];
                driversDictionary[driverID].currentLapIdxWritten = 0; // will confuse data if we reset array but do not reset this.

                // Starting a lap outside the pits makes it a hot lap. Fuel is reset for the player
                // only on the first hot lap after a non-hot one.
                if (driversDictionary[driverID].PitState == PitState.None)
                {
                    driversDictionary[driverID].inLap = false;
                    driversDictionary[driverID].outLap = false;

                    if (playerID.HasValue && driverID == playerID
                     && driversDictionary[driverID].hotLap == false)
                    {
                        ResetFuel(false);
                    }

                    driversDictionary[driverID].hotLap = true;
                }
                else
                {
                    // Starting a lap while in the pits makes it an out lap.
                    driversDictionary[driverID].inLap = false;
                    driversDictionary[driverID].outLap = true;
                    driversDictionary[driverID].hotLap = false;
                }
            }
            else
            {
                if (driversDictionary[driverID].PitState != PitState.None)
                {
                    // Moving into a later sector while in the pits marks an in lap.
                    driversDictionary[driverID].inLap = true; // Right we got old sector start again - so old stuff (in pit) must have been missed
                    driversDictionary[driverID].hotLap = false;
                }

                if (sector > 0)
                {
                    // Entering sector 3 means sector 2 is complete.
                    driversDictionary[driverID].sectorCompleted = sector - 1; // can only be sector (since we are now in new sector)
                }
                else
                {
                    driversDictionary[driverID].sectorCompleted = 0;
                }
            }

            driversDictionary[driverID].inSector = sector;

            driversDictionary[driverID].infoDictionary[KeyShort.Sect] = new CustomInt(driversDictionary[driverID].inSector);

            KeyShort curSectorKey = KeyShort.CurLpt; // light up the lap sector

            // Set CurrentLap colors
            driversDictionary[driverID].colorDictionary[curSectorKey] = driversDictionary[driverID].lapsColor[0].time; // to drive the current lap time

            // Colors are refreshed from the entered sector to the last; earlier sectors keep
            // theirs.
            for (int i = (sector - 1); i < driversDictionary[driverID].lapsColor[0].sectors.Length; i++)
            {
                curSectorKey = KeyShort.CurSpT + i + 1;
                driversDictionary[driverID].colorDictionary[curSectorKey] = driversDictionary[driverID].lapsColor[0].sectors[i]; // To drive the sector color
            }
        }

        public static void ConfirmCurrentSector(int driverID, CustomTimes sectortime, int sector, bool keepInvalid = false)
        {
            if (!driversDictionary.ContainsKey(driverID))
            {
                return;
            }

            if (driversDictionary[driverID].laps.Count < 1)
            {
                //no data, exit early
                return;
            }

            // Sectors above sectorCount or below 1 are ignored.
            if (sector > sectorCount)
            {
                return; // cannot exceed maxSectorCount
            }

            int sectorIdx = sector - 1;

            if (sectorIdx < 0)
            {
                return; // sector cannot be a negative number
            }

            // Only a positive time is stored. Zero or less only flags the stored sector invalid
            // and keeps its old time.
            if (sectortime.totalTimeInMS > 0)
            {
                // The first sector of an out lap and the last sector of an in lap are always
                // invalid.
                if (driversDictionary[driverID].outLap && sector == 1)
                {
                    sectortime.inValid = true;
                }

                if (driversDictionary[driverID].inLap && sector == sectorCount)
                {
                    sectortime.inValid = true;
                }

                // keepInvalid keeps an invalid flag already on the stored sector even if the new
                // time is clean.
                if (keepInvalid)
                {
                    if (driversDictionary[driverID].laps[0].sectors[sectorIdx].inValid)
                    {
                        sectortime.inValid = true;
                    }
                }

                driversDictionary[driverID].laps[0].sectors[sectorIdx] = sectortime;

                // sectorCompleted only ever moves forward.
                if (driversDictionary[driverID].sectorCompleted < sector)
                {
                    driversDictionary[driverID].sectorCompleted = sector; 
                }

                CheckBestSector(driverID, 0, sector);
            }
            else
            {
                //zero time no reason to waste update cycles
                driversDictionary[driverID].laps[0].sectors[sectorIdx].inValid = true;
            }

            KeyShort curSectorKey = KeyShort.CurSpT + sector;

            // Republished from the stored sector, so after a zero time the old value shows with
            // its new invalid flag.
            driversDictionary[driverID].infoDictionary[curSectorKey] = driversDictionary[driverID].laps[0].sectors[sectorIdx]; // idx + 1 so sector zero is curlap time

            driversDictionary[driverID].colorDictionary[curSectorKey] = driversDictionary[driverID].lapsColor[0].sectors[sectorIdx]; // To drive the sector color
        }

        public static void SetSectorCompleted(int driverID, int sector)
        {
            // Only moves forward; lower values are ignored.
            if (driversDictionary[driverID].sectorCompleted < sector)
            {
                driversDictionary[driverID].sectorCompleted = sector; 
            }
        }

        /// <summary>
        /// This method is used to add sector time etc, it is the default method which should normally take care of all cases
        /// This handles if its the final sector time or not.
        /// </summary>
        /// <param name="driverID"></param>
        /// <param name="lapTime"></param>
        /// <param name="lapNumber"></param>
        public static void AddLap(int driverID, CustomTimes lapTime, int lapNumber, Confirmed isConfirmed = Confirmed.LapAndFinalSectorConfirmed, bool allowZeroSectors = false)
        {
            if (lapNumber < 0) // lap number cannot be a negative number
            {
                return;
            }

            if (lapTime.totalTimeInMS < 0) // pcars can give negative time to rfactor2
            {
                // A negative lap time becomes a default time.
                lapTime = new CustomTimes();
            }

            if (!driversDictionary.ContainsKey(driverID))
            {
                AddKeyNotFount("driversDictionary", driverID + "] @ 4688");
                return;
            }

            if (driversDictionary[driverID].laps.Count < 1)
            {
                //Early exit
                return;
            }

            //////////////////////////////////////////////////////////////////////////////////////
            // To handle cases where the official lap data is the sum of rounded sector values //
            // Check if the sectors have been fetched then skip this by making up new accurate //
            // data instead of using the pre-existing rough data, after this block current lap  //
            // sectors will contain the more accurate data as it use wall clock delta and      //
            // rough lap time then sub total laptime for a more accurate final sector          //
            //////////////////////////////////////////////////////////////////////////////////////
            int roughLapTime = 0; // will contain data from rounded sectors i.e. >= +/-0.0005 will be from next sector boundary

            // With more than one sector, the final sector is rebuilt as lap time minus the sum of
            // the earlier positive sectors. For example, 30000 + 40000 with a 100000 lap gives a
            // final sector of 30000. A single-sector lap is left as is.
            if (driversDictionary[driverID].laps[0].sectors.Length > 1)
            {
                for (int i = 1; i < driversDictionary[driverID].laps[0].sectors.Length; i++)
                {
                    if (driversDictionary[driverID].laps[0].sectors[i-1].totalTimeInMS > 0)
                    {
                        roughLapTime += driversDictionary[driverID].laps[0].sectors[i - 1].totalTimeInMS;
                    }
                }

                // If the lap is no longer than the earlier sectors, the final sector cannot be
                // derived and is only flagged invalid.
                if (lapTime.totalTimeInMS > roughLapTime )
                {
                    // assume it is invalid if for some reason last sector has this also set to invalid
                    bool tempInvalid = lapTime.inValid || driversDictionary[driverID].laps[0].sectors[driversDictionary[driverID].laps[0].sectors.Length - 1].inValid || driversDictionary[driverID].inLap;
                    // The final sector is invalid if the lap is, if the stored final sector
                    // already was, or if this is an in lap.
                    driversDictionary[driverID].laps[0].sectors[driversDictionary[driverID].laps[0].sectors.Length - 1] = new CustomTimes(lapTime.totalTimeInMS - roughLapTime, tempInvalid);
                }
                else
                {
                    driversDictionary[driverID].laps[0].sectors[driversDictionary[driverID].laps[0].sectors.Length - 1].inValid = true;
                }
            }

            // An invalid flag set on the current lap earlier carries into the lap time.
            lapTime.inValid = lapTime.inValid || driversDictionary[driverID].laps[0].time.inValid;

            driversDictionary[driverID].laps[0].time = lapTime;

            // Hands over the current lap object itself; the Lap overload then moves it into
            // history and gives laps[0] a fresh one.
            AddLap(driverID, driversDictionary[driverID].laps[0], lapNumber, isConfirmed, allowZeroSectors);
        }

        /// <summary>
        /// This method is not the default method for adding lap data, it doe sthis in the specific case where the final sector time is provided.  
        /// For old games I think this is useless because the final sector time is understimated (because its off by a lot) and as such will not work! 
        /// If its the default method used in this file and then missed sector rubbish data is used 
        /// </summary>
        /// <param name="driverID"></param>
        /// <param name="lapTime"></param>
        /// <param name="finalSectorTime"></param>
        /// <param name="lapNumber"></param>
        public static void AddLap(int driverID, CustomTimes lapTime, CustomTimes finalSectorTime, int lapNumber, Confirmed isConfirmed = Confirmed.LapAndFinalSectorConfirmed)
        {
            if (lapNumber < 0) // lap number cannot be a negative number
            {
                return;
            }

            if (lapTime.totalTimeInMS < 0) // pcars can give negative time to rfactor2
            {
                lapTime = new CustomTimes();
            }

            if (finalSectorTime.totalTimeInMS < 0) // pcars can give negative time to rfactor2
            {
                finalSectorTime = new CustomTimes();
            }

            if (!driversDictionary.ContainsKey(driverID))
            {
                AddKeyNotFount("driversDictionary", driverID + "] @ 4744");
                return;
            }

            if (driversDictionary[driverID].laps.Count < 1)
            {
                //Early exit
                return;
            }

            // The given final sector is stored as it is, not derived. It is invalid if the lap is
            // or if this is an in lap.
            finalSectorTime.inValid = finalSectorTime.inValid || lapTime.inValid || driversDictionary[driverID].inLap;
            lapTime.inValid = lapTime.inValid || driversDictionary[driverID].laps[0].time.inValid;

            driversDictionary[driverID].laps[0].time = lapTime;
            driversDictionary[driverID].laps[0].sectors[driversDictionary[driverID].laps[0].sectors.Length - 1] = finalSectorTime;

            AddLap(driverID, driversDictionary[driverID].laps[0], lapNumber, isConfirmed);
        }

        public static void AddLap(int driverID, Lap lap, int lapNumber, Confirmed isConfirmed = Confirmed.LapAndFinalSectorConfirmed, bool allowZeroSectors = false)
        {
            // Index 0 is the current lap and laps[n] is completed lap n, so only 1 and up are
            // accepted.
            if (lapNumber < 1)
            {
                return; // 0 is the current lap, lapnumber must at least be 1
            }

            if (lap == null)
            {
                return; // just for safety
            }

            if (!driversDictionary.ContainsKey(driverID))
            {
                AddKeyNotFount("driversDictionary", driverID + "] @ 4559");
                return;
            }

            if (lap.time.dec != 3) // ensure decimal length is 3
            {
                lap.time.dec = 3;
            }

            // A zero lap time is flagged invalid; a negative one becomes 0 and invalid.
            if (lap.time.totalTimeInMS <= 0) // CTOR will convert negative inputs to 0 anyway.
            {
                lap.time.inValid = true;

                if (lap.time.totalTimeInMS < 0)
                {
                    lap.time = new CustomTimes(0, true);
                }
            }

            // Sectors not reached before the lap ended are flagged invalid on laps[0]. With 3
            // sectors and sectorCompleted 1, indices 1 and 2 are flagged. When called from the
            // other overloads, laps[0] is the same object as lap.
            if (driversDictionary[driverID].sectorCompleted < (driversDictionary[driverID].laps[0].sectors.Length - 1))
            {
                driversDictionary[driverID].laps[0].sectors[driversDictionary[driverID].laps[0].sectors.Length - 1].inValid = true;
                //check if there are previous sector that should now be flagged invalid
                for (int i = driversDictionary[driverID].sectorCompleted; i < (driversDictionary[driverID].laps[0].sectors.Length - 1); i++)
                {
                    driversDictionary[driverID].laps[0].sectors[i].inValid = true;
                }
            }

            // Zero sectors are always flagged invalid. Unless allowZeroSectors is set, any invalid
            // sector also invalidates the lap.
            for (int i = 0; i < lap.sectors.Length; i++)
            {
                if (lap.sectors[i].totalTimeInMS <= 0) // CTOR will convert negative sanitise input, setting 0 and inValid.
                {
                    lap.sectors[i].inValid = true;

                    if (lap.sectors[i].totalTimeInMS < 0)
                    {
                        lap.sectors[i] = new CustomTimes(0, true);
                    }
                }

                if (!allowZeroSectors)
                {
                    lap.time.inValid = lap.time.inValid || lap.sectors[i].inValid;
                }
            }

            // Need to handle case when overlay opens in middle of real time stream, since we are not realtime recorded here we need to fill in the 
            // gaps to ensure avgLaptimes aren't affected, backshifft time a bit, we assume data misisng so we can just assume the laps as a maximum, if we 
            // are perfectly on time , meaning previous lap is in the past, then we just have a future protection for the sake of the deltas, and zero real downsides.
            while (driversDictionary[driverID].laps.Count < lapNumber)
            {
                // Placeholder laps fill the gap when data starts mid-session. Their lapsData
                // entries are null.
                driversDictionary[driverID].laps.Add(new Lap(lap.sectors.Length)); // add empty placeholder laps
                driversDictionary[driverID].lapsColor.Add(new LapColors(lap.sectors.Length)); // add empty placeholder laps colors
                driversDictionary[driverID].lapsData.Add(null); // add empty placeholder sectors
            }

            // The lap is stored only if laps.Count equals lapNumber after this, so it lands at
            // index lapNumber. Otherwise the method returns without changes.
            if (driversDictionary[driverID].laps.Count > lapNumber) // clean up all laps greater once we get the new laps we need else  if you crash on lap 3 queue to lap 4 it will be in from meter up to you crossing lap line 
            {
                //RemoveAllLaps added more smartness , previous mentioned case we would not remove lap 4 meter up and lap 3, thus we would be stuck with stale data lap 4 then lap 5 in lap_3, sector 2 - fix
                RemoveLaps(driverID, lapNumber);
            }

            if (driversDictionary[driverID].laps.Count == lapNumber)
            {
                // add data to prior last lap, backdate it its wall delta ticks, with step size of wall clock resoltion, it it was new.

                #region Padding Time - START
                if (lap.time.totalTimeInMS > 0)
                {
                    // Fills the unwritten tail of the current lap's samples in even steps up to
                    // the lap time, only when 2 to 99 slots are left. For example, sample 90000 at
                    // index 995 of 1000 with a 95000 lap gives a step of 1000, so indices 996 to
                    // 999 get 91000 to 94000.
                    int timestoInterpolate = (driversDictionary[driverID].lapsData[0].Length - driversDictionary[driverID].currentLapIdxWritten);

                    if (timestoInterpolate < 100 && timestoInterpolate > 1)
                    {
                        int valuesBetween = (lap.time.totalTimeInMS - driversDictionary[driverID].lapsData[0][driversDictionary[driverID].currentLapIdxWritten])/timestoInterpolate;
                        int temporaryTimestamp = driversDictionary[driverID].lapsData[0][driversDictionary[driverID].currentLapIdxWritten];

                        for (int i = 1; i < timestoInterpolate; i++)
                        {
                            temporaryTimestamp += valuesBetween;
                            driversDictionary[driverID].lapsData[0][driversDictionary[driverID].currentLapIdxWritten + i] = temporaryTimestamp;
                        }
                    }
                }
                #endregion


                // Perform lap deep copy
                driversDictionary[driverID].laps.Add(lap);
                // The lap was appended by reference just above, and only then does laps[0] get a
                // new Lap. The order matters because lap may be the old laps[0].
                driversDictionary[driverID].laps[0] = new Lap(driversDictionary[driverID].laps[0].sectors.Length);

                // The sample array moves to history by reference, and the current lap gets a new
                // zeroed array of the same length.
                driversDictionary[driverID].lapsData.Add(driversDictionary[driverID].lapsData[0]);
                driversDictionary[driverID].lapsData[0] = new int[driversDictionary[driverID].lapsData[0].Length];

                // Lap Colors
                driversDictionary[driverID].lapsColor.Add(new LapColors(driversDictionary[driverID].lapsColor[0]));
                // History gets a LapColors built from the current one before the current colors
                // are reset.
                driversDictionary[driverID].lapsColor[0] = new LapColors(driversDictionary[driverID].lapsColor[0].sectors.Length); // clear sector color, but not time color since it will change.
                driversDictionary[driverID].currentLapIdxWritten = 0; // new lap must set this to start copying newest/current lap data

                // Best sector most complex case, since we cannot replicat best lap by sum of best sector, furthermore when we find onyl a final sector is best we cannot get this one without whole lap data, thus have to still refer to all sectors equally
                for (int i = 0; i < driversDictionary[driverID].laps[driversDictionary[driverID].laps.Count - 1].sectors.Length; i++)
                {
                    // Driver specific
                    for (int j = 0; j < driversDictionary[driverID].bestSectorsLapNums[i].Count; j++)
                    {
                        // Best-sector entries recorded during the current lap carry lap number 0;
                        // now they get the real lap number.
                        if (driversDictionary[driverID].bestSectorsLapNums[i][j] == 0)
                        {
                            driversDictionary[driverID].bestSectorsLapNums[i][j] = lapNumber;
                        }
                    }

                    // Personal specific
                    if (playerID.HasValue && driverID == playerID && personalBestSectorsLapNum[i] == 0)
                    {
                        personalBestSectorsLapNum[i] = lapNumber;
                    }

                    // Class specific
                    if (driversDictionary[driverID].carClassName != null && driversDictionary[driverID].carClassName != "")
                    {
                        string driverClass = driversDictionary[driverID].carClassName;

                        if (classBestSectorsObjDictionary.ContainsKey(driverClass))
                        {
                            //while useful for pliting the car colours, it also happens to be per driver, and validate against driver ID not car ,so one foul perpetrator can trigger it.
                            for (int k = 0; k < classBestSectorsObjDictionary[driverClass][i].Count; k++)
                            {
                                // Only this driver's class entries are renumbered.
                                if (classBestSectorsObjDictionary[driverClass][i][k].lapNum == 0 && classBestSectorsObjDictionary[driverClass][i][k].driverID == driverID)
                                {
                                    classBestSectorsObjDictionary[driverClass][i][k].lapNum = lapNumber;
                                }
                            }
                        }
                    }

                    // Session specific
                    for (int k = 0; k < sessionBestSectorsObj[i].Count; k++)
                    {
                        if (sessionBestSectorsObj[i][k].lapNum == 0 && sessionBestSectorsObj[i][k].driverID == driverID)
                        {
                            sessionBestSectorsObj[i][k].lapNum = lapNumber;
                        }
                    }
                }
            }
            else
            {
                return;
            }

            // Which bests are checked depends on isConfirmed; any other value checks neither.
            if (isConfirmed == Confirmed.LapAndFinalSectorConfirmed)
            {
                // Best sector tracking, i.e. this must be done BEFORE colouring
                CheckBestSector(driverID, lapNumber, lap.sectors.Length); // does it beat the class best sector?
                // Best sector tracking, i.e. this must be done BEFORE colouring
                CheckBestLap(driverID, lapNumber); // does it beat the class best lap?
            }
            else if (isConfirmed == Confirmed.LapTimeConfirmed)
            {
                CheckBestLap(driverID, lapNumber); // does it beat the class best lap?
            }
            else if (isConfirmed == Confirmed.FinalSectorConfirmed)
            {
                CheckBestSector(driverID, lapNumber, lap.sectors.Length); // does it beat the class best sector?
            }

            // playerID is nullable, so with no player the comparison is false.
            if (driverID == playerID)
            {
                // Adds one to the lap count stored for the player's current track, car and
                // session.
                Race_Hub_Scripts.Services.Helpers.PersonalBestData.AddOrRemoveLapCount(telemetryPath + profile + "\\", formNameLocal, trackIDLocal, carIDLocal, subFoldersLocal, 1);

                dataChangedDict[KeyShort.LastLpt] = driversDictionary[driverID].laps[lapNumber].time;
            }

            driversDictionary[driverID].infoDictionary[KeyShort.LastLpt] = driversDictionary[driverID].laps[lapNumber].time;
            driversDictionary[driverID].colorDictionary[KeyShort.LastLpt] = driversDictionary[driverID].lapsColor[lapNumber].time;
            driversDictionary[driverID].infoDictionary[KeyShort.InvalidLastLap] = driversDictionary[driverID].laps[lapNumber].time.inValid;
            driversDictionary[driverID].infoDictionary[KeyShort.CurLpt] = driversDictionary[driverID].laps[0].time;
            driversDictionary[driverID].colorDictionary[KeyShort.CurLpt] = driversDictionary[driverID].lapsColor[0].time;
            driversDictionary[driverID].infoDictionary[KeyShort.InvalidCurrentLap] = driversDictionary[driverID].laps[0].time.inValid;

            //////////////////////
            // Sector Time Data //
            //////////////////////
            for (int i = 0; i < driversDictionary[driverID].laps[lapNumber].sectors.Length; i++)
            {
                // Keys are offsets from each base key by the 1-based sector number.
                KeyShort lastSectorKey = KeyShort.LastSpTS + i + 1;
                driversDictionary[driverID].infoDictionary[lastSectorKey] = driversDictionary[driverID].laps[lapNumber].sectors[i];
                driversDictionary[driverID].colorDictionary[lastSectorKey] = driversDictionary[driverID].lapsColor[lapNumber].sectors[i];

                KeyShort invSectorKey = KeyShort.InvalidLastSpTS + i + 1;
                driversDictionary[driverID].infoDictionary[invSectorKey] = driversDictionary[driverID].laps[lapNumber].sectors[i].inValid;

                KeyShort curSectorKey = KeyShort.CurSpT + i + 1;
                driversDictionary[driverID].infoDictionary[curSectorKey] = driversDictionary[driverID].laps[0].sectors[i];
                driversDictionary[driverID].colorDictionary[curSectorKey] = driversDictionary[driverID].lapsColor[0].sectors[i]; // used to colour the boxes in CmpCurrentLap_View

                KeyShort invCurSectorKey = KeyShort.InvalidSpTStart + i + 1;
                driversDictionary[driverID].infoDictionary[invCurSectorKey] = driversDictionary[driverID].laps[0].sectors[i].inValid;
            }

            ///////////////////
            // Fuel Use Logs //
            ///////////////////
            if (driversDictionary[driverID].PitState == PitState.None)
            {
                if (playerID.HasValue && driverID == playerID)
                {
                    if (driversDictionary[driverID].hotLap == false)
                    {
                        ResetFuel(false);
                    }

                    // Average for timed races: new = (old × 2 + lap) / 3, so 90000 and then 93000
                    // give 91000. Out laps are skipped.
                    if (raceLength.timeBased && !raceLength.lapBased
                     && sessionTypeLocal == "Race" && lap.time.totalTimeInMS > 0
                     && !driversDictionary[driverID].outLap)
                    {
                        if (averageLapTimeinMS > 0)
                        {
                            averageLapTimeinMS = (averageLapTimeinMS * 2 + lap.time.totalTimeInMS) / 3;
                        }
                        else if (timeAtFirstLapStartinMS > 0 && lapNumber == 1)
                        {
                            // The first lap of a race has the recorded start offset subtracted.
                            averageLapTimeinMS = lap.time.totalTimeInMS - timeAtFirstLapStartinMS;
                        }
                        else
                        {
                            averageLapTimeinMS = lap.time.totalTimeInMS;
                        }
                    }
                }

                // A lap finished outside the pits makes the next one a hot lap; one finished in
                // the pits makes it an out lap.
                driversDictionary[driverID].hotLap = true;
                driversDictionary[driverID].outLap = false;
            }
            else
            {
                driversDictionary[driverID].outLap = true;
            }

            driversDictionary[driverID].inLap = false;

            UpdateTotalLapsCompletedTime(driverID); // Track Position Data count laps

            // Whole laps completed: laps.Count 4 (current plus 3) gives 3.
            driversDictionary[driverID].totalDistanceInPercent = driversDictionary[driverID].laps.Count - 1;
            driversDictionary[driverID].lapDistanceInPercent = 0;

            // A new lap always starts in sector 1 with none completed.
            driversDictionary[driverID].inSector = 1; // new lap so must be sector 1
            driversDictionary[driverID].sectorCompleted = 0; // new lap for sure resets this
            driversDictionary[driverID].infoDictionary[KeyShort.Sect] = new CustomInt(driversDictionary[driverID].inSector);

            if (lapNumber > 1)
            {
                // Last lap minus the one before it, so a negative value means faster. For example,
                // 91500 − 92000 gives −500.
                driversDictionary[driverID].deltaDictionary[KeyShort.LastLpt] = new CustomTimes(driversDictionary[driverID].laps[lapNumber].time.totalTimeInMS - driversDictionary[driverID].laps[lapNumber - 1].time.totalTimeInMS, driversDictionary[driverID].laps[lapNumber].time.inValid, 3, true); // update lastLapdelta dictionary
                driversDictionary[driverID].lastChangedDictionary[KeyShort.LastLpt] = System.DateTime.Now;
            }

            // Stamped again so lap 1 also gets a change time.
            driversDictionary[driverID].lastChangedDictionary[KeyShort.LastLpt] = System.DateTime.Now;

            SetLapDurationString(driverID);
        }

        public static void AddEmptyLapsCompleted(int driverID, int completedLaps)
        {
            // completedLaps 3 grows laps to 4 entries: the current lap plus 3 placeholders.
            if (completedLaps < 1)
            {
                return; // 0 is the current lap, lapnumber must at least be 1
            }

            if (!driversDictionary.ContainsKey(driverID))
            {
                AddKeyNotFount("driversDictionary", driverID + "] @ 5088");
                return;
            }

            while (driversDictionary[driverID].laps.Count < (completedLaps + 1)) // either +1 so lapNumber has empty place holder ahead of itself, or we already had completed laps, we just add in those that we missed
            {
                // Placeholders are sized by sectorCount, not by the current lap's sector count.
                driversDictionary[driverID].laps.Add(new Lap(sectorCount)); // add empty placeholder laps
                driversDictionary[driverID].lapsColor.Add(new LapColors(sectorCount)); // add empty placeholder laps colors
                driversDictionary[driverID].lapsData.Add(null); // add empty placeholder sectors
            }
        }

        public static void iRacingReplaceLap(int driverID, CustomTimes lapTime, int lapNumber)
        {
            // this is a Gaping hole in data quality which cannot be closed, previous lap is from a prior sector that give us the end of the lap, or we dont have a final sector time every, nor a prev lap time
            // unless we remove the prev lap completely, however this has negative consequences for the project where we sometimes want to see prior lap data, besides it means the egienvity of deltas means // we loose prior data that otherwise was kept, its also unlikley to occur form how the data pushes on iRacing

            if (lapNumber < 1)
            {
                return; // lap number cannot be a negative number
            }

            if (!driversDictionary.ContainsKey(driverID))
            {
                AddKeyNotFount("driversDictionary", driverID + "] @ 5106");
                return;
            }

            // Only laps already stored can be replaced.
            if (lapNumber >= driversDictionary[driverID].laps.Count)
            {
                return; // it should never occur that we would push contested data
            }

            // Only the final sector of the lap is rebuilt.
            int sectorIdx = sectorCount - 1; // final sector, because we replace proper lap end !

            if (sectorIdx < 0)
            {
                return; // sector cannot be a negative number
            }

            if (sectorIdx >= driversDictionary[driverID].laps[lapNumber].sectors.Length)
            {
                return; // it should never occur that we would push bad data
            }

            CustomTimes combinedSector = GetCombinedSectorTime(driverID, sectorIdx, lapNumber);

            // When the lap time exceeds the combined sector time, the final sector becomes the
            // difference and keeps any earlier invalid flag. For example, combined 60000 with a
            // 90000 lap gives a final sector of 30000.
            if (lapTime.totalTimeInMS > combinedSector.totalTimeInMS)
            {
                CustomTimes lastSectorStored = new CustomTimes(lapTime.totalTimeInMS - combinedSector.totalTimeInMS, driversDictionary[driverID].laps[lapNumber].sectors[sectorIdx].inValid || lapTime.inValid);
                driversDictionary[driverID].laps[lapNumber].sectors[sectorIdx] = lastSectorStored;
                driversDictionary[driverID].laps[lapNumber].time = lapTime;

                CheckBestSector(driverID, lapNumber, sectorIdx + 1);
                CheckBestLap(driverID, lapNumber);

                UpdateTotalLapsCompletedTime(driverID);
            }
            else if (lapTime.totalTimeInMS <= 0) // mark as invalid but ensure sectors total equal it
            {
                // A zero or negative lap time marks the lap invalid. The stored time is raised to
                // the combined sectors when those are larger.
                combinedSector = GetCombinedSectorTime(driverID, sectorCount, lapNumber);

                if (combinedSector.totalTimeInMS > driversDictionary[driverID].laps[lapNumber].time.totalTimeInMS)
                {
                    driversDictionary[driverID].laps[lapNumber].time = combinedSector;
                }
                // else we read invalid but have sent valid lap with contains no sector times, done for leader implied, but they also send laptime invalid on field so not really needed.

                driversDictionary[driverID].laps[lapNumber].time.inValid = true;
                driversDictionary[driverID].laps[lapNumber].sectors[sectorIdx].inValid = true;

                CheckBestSector(driverID, lapNumber, sectorIdx + 1);
                CheckBestLap(driverID, lapNumber);

                // Only this branch recomputes the lap and sector colors here.
                driversDictionary[driverID].lapsColor[lapNumber].time = GetLapColor(driverID, lapNumber);
                driversDictionary[driverID].lapsColor[lapNumber].sectors[sectorIdx] = GetSectorColor(driverID, lapNumber, sectorIdx + 1);

                UpdateTotalLapsCompletedTime(driverID);
            }
            else
            {
                // we have a sector 1 case where we replace with none zero lap time, this case we just clear out sectors which it will map to
                RemoveSector(driverID, 1, lapNumber);

                // A positive lap time not above the combined sectors: sectors are cleared from
                // sector 1 and the whole lap time goes into the final sector, marked valid.
                CustomTimes lastSectorStored = new CustomTimes(lapTime.totalTimeInMS, false);
                driversDictionary[driverID].laps[lapNumber].sectors[sectorIdx] = lastSectorStored;
                driversDictionary[driverID].laps[lapNumber].time = lapTime;

                CheckBestSector(driverID, lapNumber, sectorIdx + 1);
                CheckBestLap(driverID, lapNumber);

                UpdateTotalLapsCompletedTime(driverID);
            }

            // Display keys change only when the replaced lap is the latest completed one.
            if ((driversDictionary[driverID].laps.Count - 1) == lapNumber)
            {
                KeyShort curSectorKey = KeyShort.LastSpTS + sectorIdx + 1;
                driversDictionary[driverID].infoDictionary[curSectorKey] = driversDictionary[driverID].laps[lapNumber].sectors[sectorIdx];
                driversDictionary[driverID].colorDictionary[curSectorKey] = driversDictionary[driverID].lapsColor[lapNumber].sectors[sectorIdx];

                KeyShort invSectorKey = KeyShort.InvalidLastSpTS + sectorIdx + 1;
                driversDictionary[driverID].infoDictionary[invSectorKey] = driversDictionary[driverID].laps[lapNumber].sectors[sectorIdx].inValid;

                driversDictionary[driverID].infoDictionary[KeyShort.LastLpt] = driversDictionary[driverID].laps[lapNumber].time;
                driversDictionary[driverID].colorDictionary[KeyShort.LastLpt] = driversDictionary[driverID].lapsColor[lapNumber].time;
                driversDictionary[driverID].infoDictionary[KeyShort.InvalidLastLap] = driversDictionary[driverID].laps[lapNumber].time.inValid;
            }
        }

        public static void RemoveDriver(int driverID)
        {
            if (!driversDictionary.ContainsKey(driverID))
            {
                AddKeyNotFount("driversDictionary", driverID + "] @ 5214");
                return;
            }

            // If they're still in the classy driver class dictionary remove them

            string driverClass = driversDictionary[driverID].carClassName;

            // An empty class name is treated as no class.
            if (driverClass == "")
            {
                driverClass = null;
            }

            #region Class Best Laptimes Processing - START

            bool isLeader = false;

            List<int> sectorsToSearch = new List<int>();

            if (driverClass != null)
            {
                if (classBestLapObjDictionary.ContainsKey(driverClass) && classBestLapObjDictionary[driverClass].Count > 0) // loop backwards to remove all lap times for driver
                {
                    // Walks backwards so RemoveAt does not shift entries not yet visited. Index 0
                    // means the driver held the best time, since the list is sorted.
                    for (int i = classBestLapObjDictionary[driverClass].Count - 1; i >= 0; i--)
                    {
                        if (classBestLapObjDictionary[driverClass][i].driverID == driverID)
                        {
                            classBestLapObjDictionary[driverClass].RemoveAt(i);

                            if (i == 0) // was sorted so we are best so set to default (max) values
                            {
                                isLeader = true;

                                if (playerID.HasValue && driversDictionary.ContainsKey(playerID.Value) && driverClass == driversDictionary[playerID.Value].carClassName)
                                {
                                    dataDictionary[KeyShort.ClassBestLaptime] = new CustomTimes(TimeType.INVALID);
                                }
                            }
                        }
                    }
                }

                if (classBestSectorsObjDictionary.ContainsKey(driverClass))
                {
                    for (int i = 0; i < classBestSectorsObjDictionary[driverClass].Length; i++)
                    {
                        // Walks backwards so RemoveAt does not shift entries not yet visited.
                        for (int ii = classBestSectorsObjDictionary[driverClass][i].Count - 1; ii >= 0; ii--)
                        {
                            if (classBestSectorsObjDictionary[driverClass][i][ii].driverID == driverID)
                            {

                                classBestSectorsObjDictionary[driverClass][i].RemoveAt(ii);

                                // Class best sectors are searched again only when the driver was
                                // best in the player's class.
                                if (ii == 0 && playerID.HasValue && driversDictionary.ContainsKey(playerID.Value) && (driverClass == driversDictionary[playerID.Value].carClassName)) // we are player class best sector times
                                {
                                    sectorsToSearch.Add(i); // we need to search for subsequent bests given removal of us being best
                                    dataDictionary[KeyShort.ClassBestSpeed1 + i + 1] = new CustomTimes();
                                }
                            }
                        }
                    }
                }
            }
            #endregion END

            #region Overall Best Laptimes Processing - START

            bool isOverallLeader = false;

            // set overall best lap time back to max
            for (int i = sessionBestLapObj.Count - 1; i >= 0; i--)
            {
                // Walks backwards so RemoveAt does not shift entries not yet visited.
                if (sessionBestLapObj[i].driverID == driverID)
                {
                    sessionBestLapObj.RemoveAt(i);

                    if (i == 0) // was sorted so we are best so set to default (max) values
                    {
                        isOverallLeader = true;
                        dataDictionary[KeyShort.SBlpt] = new CustomTimes(TimeType.INVALID);
                        colorDictionary[KeyShort.SBlpt] = ColorStyleNamesDisplay.NORMAL_OFFWHITE;
                    }
                }
            }

            // set overall best sector time back to max
            List<int> sectorsToSearchSession = new List<int>();

            for (int i = 0; i < sessionBestSectorsObj.Length; i++)
            {
                for (int ii = sessionBestSectorsObj[i].Count - 1; ii >= 0; ii--)
                {
                    if (sessionBestSectorsObj[i][ii].driverID == driverID)
                    {
                        sessionBestSectorsObj[i].RemoveAt(ii);

                        if (ii == 0)
                        {
                            sectorsToSearchSession.Add(i);
                            dataDictionary[KeyShort.SBsp1 + i + 1] = new CustomTimes();
                            colorDictionary[KeyShort.SBsp1 + i + 1] = ColorStyleNamesDisplay.NORMAL_OFFWHITE;
                        }
                    }
                }
            }
            #endregion END

            #region Remove Position in standings - START

            // Update overall positions
            ConcurrentDictionary<int, int> overallPoses = new ConcurrentDictionary<int, int>();

            // Positions are renumbered from 1 without the driver. Keys are positions and values
            // are driver ids.
            int carOrder = 1;

            foreach (KeyValuePair<int, int> pos in overallPosDictionary)
            {
                if (pos.Value != driverID)
                {
                    overallPoses[carOrder] = pos.Value;
                    carOrder++;
                }
            }

            // The dictionary is swapped for the new one rather than edited in place.
            overallPosDictionary = overallPoses;

            if (driverClass != null)
            {
                // Update class positions
                ConcurrentDictionary<int, int> classPoses = new ConcurrentDictionary<int, int>();

                carOrder = 1;

                foreach (KeyValuePair<int, int> pos in classPosDictionary[driverClass])
                {
                    if (pos.Value != driverID)
                    {
                        classPoses[carOrder] = pos.Value;
                        carOrder++;
                    }
                }

                classPosDictionary[driverClass] = classPoses;
            }

            #endregion END

            #region Remove Driver finally - START

            DriverRH driverDictEntry;

            // TryRemove is tried up to 20 times with 5 ms pauses, about 100 ms at most. If every
            // try fails, the driver stays in the dictionary.
            for (int i = 0; i < 20 ; i++)
            {
                if (driversDictionary.TryRemove(driverID, out driverDictEntry))
                {
                    break;
                }

                Thread.Sleep(5);
            }

            #endregion END

            #region Unblocked Recalculation of Sorted Best Lap Objects - START

            // Bests are searched again only after the driver is removed, so their entries cannot
            // be found again.
            if (isLeader)
            {
                FindClassBestLap(driverClass);
            }

            if (isOverallLeader)
            {
                FindSessionBestLap();
            }

            if (driverClass != null && classBestSectorsObjDictionary.ContainsKey(driverClass))
            {
                for (int i = 0; i < classBestSectorsObjDictionary[driverClass].Length; i++)
                {
                    if (sectorsToSearch.Contains(i))
                    {
                        FindClassBestSector(i + 1,  driverClass);
                    }
                }
            }

            for (int i = 0; i < sessionBestSectorsObj.Length; i++)
            {
                if (sectorsToSearchSession.Contains(i))
                {
                    FindSessionBestSector(i + 1);
                }
            }

            #endregion END
        }
    }
}
