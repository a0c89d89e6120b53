/*
 * Keeps the shared race state for a driving sim: session and per-class best laps, per-driver and
 * overall best lookups, personal bests loaded on a car, track or session change, pit and
 * race-start flags, wheel-lockup LEDs and the publishing of changed values. Best-lap records are
 * lists whose first entry is the current holder, and older holders stay below it. Lookups check
 * every index and return -1, an empty CustomTimes or null instead of throwing. The shared
 * dictionaries are driversDictionary (per-driver laps and colours), dataDictionary (current
 * display values), colorDictionary, deltaDictionary, lastChangedDictionary and dataChangedDict.
 * Setters write a value into dataDictionary and queue it in dataChangedDict, and OnSimDataUpdated
 * later hands the queued values to subscribers in one event and empties the queue.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using static Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper.GameDataMediator;


namespace Race_Hub_Scripts.Services.SimData
{
    public static partial class GlobalSimData
    {
        #region Session Best
        /// <summary>
        /// Decides whether the driver's best lap, found by GetBestLapNum, beats the current session
        /// best, and records and publishes it if so. Returns true only when a new session best was
        /// stored.
        /// </summary>
        public static bool CheckSessionBestLap(int driverID)
        {
            bool newSessionBest = false;


            // Without opponent data there is nothing to compare across drivers, so no session best
            // is ever set.
            if (!hasOpponentsData)
            {
                return newSessionBest;
            }


            // GetBestLapNum returns -1 for an unknown driver or a driver with no best lap at index
            // 1 or higher. Past this check driverID is in driversDictionary, and the unchecked
            // indexing below depends on that.
            int driversBestLapNum = GetBestLapNum(driverID);
            if (driversBestLapNum < 0)
            {
                return newSessionBest;
            }

            // GetSessionBestLapObject gives null when there is no record yet, or when the stored
            // record points at an unknown driver or a lap index that no longer exists.
            SessionBestObject sessionBest = GetSessionBestLapObject();

            if (sessionBest != null)
            {
                // The previous holder's laps can't be read here, so the candidate only has to be a
                // valid lap with a positive time.
                if (!driversDictionary.ContainsKey(sessionBest.driverID))
                {
                    AddKeyNotFount("driversDictionary", sessionBest.driverID.ToString() + "] @ 7002");
                    if (driversDictionary[driverID].laps[driversBestLapNum].time.inValid)
                    {
                        return newSessionBest;
                    }
                    if (driversDictionary[driverID].laps[driversBestLapNum].time.totalTimeInMS <= 0)
                    {
                        return newSessionBest;
                    }
                    newSessionBest = true;
                }
                else
                {
                    // isBetterTime receives the candidate first and the current holder's lap
                    // second, and its result alone decides the outcome.
                    newSessionBest = isBetterTime(driversDictionary[driverID].laps[driversBestLapNum].time, driversDictionary[sessionBest.driverID].laps[sessionBest.lapNum].time);
                }
            }
            else
            {
                // This is the first best of the session, so any valid lap with a positive time
                // becomes it.
                if (driversDictionary[driverID].laps[driversBestLapNum].time.inValid)
                {
                    return newSessionBest;
                }
                if (driversDictionary[driverID].laps[driversBestLapNum].time.totalTimeInMS <= 0)
                {
                    return newSessionBest;
                }
                newSessionBest = true;
            }

            if (newSessionBest)
            {
                // The new record goes to index 0, above the earlier holders. The local sessionBest
                // still points at the previous holder, and the delta and recolouring below rely on
                // that.
                SessionBestObject lapSessionBest = new SessionBestObject();
                lapSessionBest.driverID = driverID;
                lapSessionBest.lapNum = driversBestLapNum;
                sessionBestLapObj.Insert(0, lapSessionBest);

                // The same key is set in four places: the display value, its purple colour, the
                // time of change, and a pending entry that OnSimDataUpdated will publish.
                dataDictionary[KeyShort.SBlpt] = driversDictionary[driverID].laps[driversBestLapNum].time;
                colorDictionary[KeyShort.SBlpt] = ColorStyleNamesDisplay.BESTOFALL_PURPLE;
                lastChangedDictionary[KeyShort.SBlpt] = DateTime.Now;
                dataChangedDict[KeyShort.SBlpt] = driversDictionary[driverID].laps[driversBestLapNum].time;



                if (sessionBest != null)
                {
                    if (!driversDictionary.ContainsKey(sessionBest.driverID))
                    {
                        AddKeyNotFount("driversDictionary", sessionBest.driverID.ToString() + "] @ 7040");
                    }
                    else
                    {
                        // The delta is the new time minus the previous holder's time in ms, so an
                        // improvement is negative. For example, 90,500 - 91,200 gives -700. When
                        // the same driver beats their own record, the delta is taken against their
                        // own earlier best.
                        deltaDictionary[KeyShort.SBlpt] = new CustomTimes((driversDictionary[driverID].laps[driversBestLapNum].time.totalTimeInMS - driversDictionary[sessionBest.driverID].laps[sessionBest.lapNum].time.totalTimeInMS), driversDictionary[driverID].laps[driversBestLapNum].time.inValid, 3, true);

                        // Recolouring happens only when the record moves to another driver. The
                        // previous holder's lap then loses its purple, and GetLapColor works out
                        // its colour again.
                        if (driverID != sessionBest.driverID)
                        {
                            driversDictionary[sessionBest.driverID].lapsColor[sessionBest.lapNum].time = GetLapColor(sessionBest.driverID, sessionBest.lapNum);

                            // That driver's BestLpt colour follows only if the recoloured lap is
                            // still their first best-lap entry.
                            if (driversDictionary[sessionBest.driverID].bestLapNums.Count > 0)
                            {
                                if (driversDictionary[sessionBest.driverID].bestLapNums[0] == sessionBest.lapNum)
                                {
                                    driversDictionary[sessionBest.driverID].colorDictionary[KeyShort.BestLpt] = driversDictionary[sessionBest.driverID].lapsColor[sessionBest.lapNum].time;
                                }
                            }
                            // Only lap index 0 (shown as CurLpt) and the final lap index (shown as
                            // LastLpt) have display keys updated here. Any other index changes
                            // only in lapsColor.
                            if (sessionBest.lapNum == 0)
                            {
                                driversDictionary[sessionBest.driverID].colorDictionary[KeyShort.CurLpt] = driversDictionary[sessionBest.driverID].lapsColor[sessionBest.lapNum].time;
                            }
                            else if (sessionBest.lapNum == driversDictionary[sessionBest.driverID].laps.Count - 1)
                            {
                                driversDictionary[sessionBest.driverID].colorDictionary[KeyShort.LastLpt] = driversDictionary[sessionBest.driverID].lapsColor[sessionBest.lapNum].time;
                            }
                        }
                    }
                }


                // For the player the event is raised with -1 as the id, and for anyone else with
                // their driver id.
                if (playerID == driverID)
                {
                    Translation_Objects.GameDataWrapper.GameDataMediator.OnGameDataEvent(KeyShort.SBlpt, -1);
                }
                else
                {
                    Translation_Objects.GameDataWrapper.GameDataMediator.OnGameDataEvent(KeyShort.SBlpt, driverID);
                }
            }

            return newSessionBest;
        }

        /// <summary>
        /// Works like CheckSessionBestLap, but per car class: records go into the class's list in
        /// classBestLapObjDictionary. A driver whose class name is null or empty never sets a class
        /// best.
        /// </summary>
        public static bool CheckClassBestLap(int driverID)
        {
            bool newClassBest = false;

            if (!hasOpponentsData)
            {
                return newClassBest;
            }


            // The class name is read before GetBestLapNum runs, so driver presence has to be
            // checked here first.
            if (!driversDictionary.ContainsKey(driverID))
            {
                return newClassBest;
            }


            if (driversDictionary[driverID].carClassName == null || driversDictionary[driverID].carClassName == "")
            {
                return newClassBest;
            }

            int driversBestLapNum = GetBestLapNum(driverID);
            if (driversBestLapNum < 0)
            {
                return newClassBest;
            }


            // GetClassBestLapObject returns null when the class has no list, its list is empty, or
            // its head points at an unknown driver or lap.
            SessionBestObject classBest = GetClassBestLapObject(driversDictionary[driverID].carClassName);

            if (classBest != null)
            {
                if (!driversDictionary.ContainsKey(classBest.driverID))
                {
                    AddKeyNotFount("driversDictionary", classBest.driverID.ToString() + "] @ 7130");
                    if (driversDictionary[driverID].laps[driversBestLapNum].time.inValid)
                    {
                        return newClassBest;
                    }
                    if (driversDictionary[driverID].laps[driversBestLapNum].time.totalTimeInMS <= 0)
                    {
                        return newClassBest;
                    }
                    newClassBest = true;
                }
                else
                {
                    newClassBest = isBetterTime(driversDictionary[driverID].laps[driversBestLapNum].time, driversDictionary[classBest.driverID].laps[classBest.lapNum].time);
                }
            }
            else
            {
                if (driversDictionary[driverID].laps[driversBestLapNum].time.inValid)
                {
                    return newClassBest;
                }
                if (driversDictionary[driverID].laps[driversBestLapNum].time.totalTimeInMS <= 0)
                {
                    return newClassBest;
                }
                newClassBest = true;
            }


            if (newClassBest)
            {
                SessionBestObject lapSessionBest = new SessionBestObject();
                lapSessionBest.driverID = driverID;
                lapSessionBest.lapNum = driversBestLapNum;

                // The first class best for a class creates that class's list on demand, so a
                // missing key is logged and then handled.
                if (!classBestLapObjDictionary.ContainsKey(driversDictionary[driverID].carClassName))
                {
                    AddKeyNotFount("classBestLapObjDictionary", driversDictionary[driverID].carClassName + "] @ 7161 (Fixed)");
                    classBestLapObjDictionary[driversDictionary[driverID].carClassName] = new List<SessionBestObject>();
                }

                classBestLapObjDictionary[driversDictionary[driverID].carClassName].Insert(0, lapSessionBest);


                // The ClassBestLaptime display key belongs to the player's class only. A best in
                // another class is recorded in its list but leaves dataDictionary untouched. With
                // no player, nothing is displayed.
                if (playerID != null)
                {
                    if (!driversDictionary.ContainsKey((int)playerID))
                    {
                        AddKeyNotFount("driversDictionary", playerID.ToString() + "] @ 7172");
                    }
                    else if (driversDictionary[driverID].carClassName == driversDictionary[(int)playerID].carClassName)
                    {
                        dataDictionary[KeyShort.ClassBestLaptime] = driversDictionary[driverID].laps[driversBestLapNum].time;
                        dataChangedDict[KeyShort.ClassBestLaptime] = driversDictionary[driverID].laps[driversBestLapNum].time;
                        lastChangedDictionary[KeyShort.ClassBestLaptime] = DateTime.Now;

                        if (classBest != null)
                        {
                            if (!driversDictionary.ContainsKey(classBest.driverID))
                            {
                                AddKeyNotFount("driversDictionary", classBest.driverID.ToString() + "] @ 7183");
                            }
                            else
                            {
                                // New minus old time in ms, as in the session delta. Here the
                                // invalid flag is always false and no fourth argument is passed.
                                deltaDictionary[KeyShort.ClassBestLaptime] = new CustomTimes((driversDictionary[driverID].laps[driversBestLapNum].time.totalTimeInMS - driversDictionary[classBest.driverID].laps[classBest.lapNum].time.totalTimeInMS), false, 3);
                            }
                        }
                    }


                }

                // The previous class holder is recoloured whatever the player's class is, using
                // the same rules as for the session best.
                if (classBest != null)
                {
                    if (driverID != classBest.driverID)
                    {
                        if (!driversDictionary.ContainsKey(classBest.driverID))
                        {
                            AddKeyNotFount("driversDictionary", classBest.driverID.ToString() + "] @ 7202");
                        }
                        else
                        {
                            driversDictionary[classBest.driverID].lapsColor[classBest.lapNum].time = GetLapColor(classBest.driverID, classBest.lapNum);

                            if (driversDictionary[classBest.driverID].bestLapNums.Count > 0)
                            {
                                if (driversDictionary[classBest.driverID].bestLapNums[0] == classBest.lapNum)
                                {
                                    driversDictionary[classBest.driverID].colorDictionary[KeyShort.BestLpt] = driversDictionary[classBest.driverID].lapsColor[classBest.lapNum].time;
                                }
                            }
                            if (classBest.lapNum == 0)
                            {
                                driversDictionary[classBest.driverID].colorDictionary[KeyShort.CurLpt] = driversDictionary[classBest.driverID].lapsColor[classBest.lapNum].time;
                            }
                            else if (classBest.lapNum == driversDictionary[classBest.driverID].laps.Count - 1)
                            {
                                driversDictionary[classBest.driverID].colorDictionary[KeyShort.LastLpt] = driversDictionary[classBest.driverID].lapsColor[classBest.lapNum].time;
                            }
                        }

                    }
                }
            }

            return newClassBest;
        }
        #endregion

        #region Driver Bests
        /// <summary>
        /// Returns -1 when no player is known.
        /// </summary>
        public static int GetPlayerBestSectorLapNum(int sector)
        {
            if (playerID == null)
            {
                return -1;
            }

            return GetBestSectorLapNum((int)playerID, sector);
        }
        /// <summary>
        /// Sector is 1-based. Returns the lap index of the driver's best time in that sector, or -1
        /// when any bound fails. Unlike GetBestLapNum, lap 0 is accepted here.
        /// </summary>
        public static int GetBestSectorLapNum(int driverID, int sector)
        {
            int sectorBestLapNum = -1;

            if (sector < 1)
            {
                return sectorBestLapNum;
            }

            if (!driversDictionary.ContainsKey(driverID))
            {
                return sectorBestLapNum;
            }


            int index = sector - 1;

            // bestSectorsLapNums holds one list per sector, and entry 0 of each list is the best
            // lap for that sector.
            if (driversDictionary[driverID].bestSectorsLapNums.Length <= index)
            {
                return sectorBestLapNum;
            }

            if (driversDictionary[driverID].bestSectorsLapNums[index].Count == 0)
            {
                return sectorBestLapNum;
            }

            int lapNum = driversDictionary[driverID].bestSectorsLapNums[index][0];
            if (lapNum < 0)
            {
                return sectorBestLapNum;
            }

            if (driversDictionary[driverID].laps.Count <= lapNum)
            {
                return sectorBestLapNum;
            }

            if (driversDictionary[driverID].laps[lapNum].sectors.Length <= index)
            {
                return sectorBestLapNum;
            }

            // A zero or negative sector time means the sector was not timed, so it does not count
            // as a best.
            if (driversDictionary[driverID].laps[lapNum].sectors[index].totalTimeInMS <= 0)
            {
                return sectorBestLapNum;
            }

            return lapNum;
        }
        /// <summary>
        /// Returns an empty CustomTimes when no player is known.
        /// </summary>
        public static CustomTimes GetPlayerBestSectorTime(int sector)
        {
            if (playerID == null)
            {
                return new CustomTimes();
            }

            return GetBestSectortime((int)playerID, sector);
        }
        public static CustomTimes GetBestSectortime(int driverID, int sector)
        {
            // GetBestSectorLapNum has already checked the driver, the lap and the sector index, so
            // the direct indexing below stays in range.
            int lapNum = GetBestSectorLapNum(driverID, sector);

            if (lapNum >= 0)
            {
                return driversDictionary[driverID].laps[lapNum].sectors[sector - 1];
            }

            return new CustomTimes();
        }
        /// <summary>
        /// Reads one sector of any lap, with sector 1-based. Any out-of-range input gives an empty
        /// CustomTimes. Unlike the best-sector lookup, the time is not required to be positive.
        /// </summary>
        public static CustomTimes GetSectortime(int driverID, int lapNum, int sector)
        {
            if (lapNum < 0)
            {
                return new CustomTimes();
            }

            if (sector < 1)
            {
                return new CustomTimes();
            }

            if (!driversDictionary.ContainsKey(driverID))
            {
                return new CustomTimes();
            }


            if (driversDictionary[driverID].laps == null)
            {
                return new CustomTimes();
            }

            if (driversDictionary[driverID].laps.Count <= lapNum)
            {
                return new CustomTimes();
            }


            if (driversDictionary[driverID].laps[lapNum].sectors == null)
            {
                return new CustomTimes();
            }

            // A sector equal to Length is the last valid one: with 3 sectors, sector 3 reads index
            // 2.
            if (driversDictionary[driverID].laps[lapNum].sectors.Length < sector)
            {
                return new CustomTimes();
            }

            return driversDictionary[driverID].laps[lapNum].sectors[sector - 1];
        }

        public static int GetPlayerBestLapNum()
        {
            if (playerID == null)
            {
                return -1;
            }

            return GetBestLapNum((int)playerID);
        }
        /// <summary>
        /// Returns the driver's first bestLapNums entry when it is at least 1 and inside laps.
        /// Index 0 is never returned, so callers treat -1 as meaning no best lap.
        /// </summary>
        public static int GetBestLapNum(int driverID)
        {
            int driversBestLapNum = -1;
            if (!driversDictionary.ContainsKey(driverID))
            {
                return driversBestLapNum;
            }

            if (driversDictionary[driverID].bestLapNums.Count < 1)
            {
                return driversBestLapNum;
            }

            if (driversDictionary[driverID].bestLapNums[0] < 1)
            {
                return driversBestLapNum;
            }

            if (driversDictionary[driverID].laps.Count <= driversDictionary[driverID].bestLapNums[0])
            {
                return driversBestLapNum;
            }


            return driversDictionary[driverID].bestLapNums[0];
        }
        public static CustomTimes GetPlayerBestLaptime()
        {
            if (playerID == null)
            {
                return new CustomTimes();
            }

            return GetBestLaptime((int)playerID);
        }
        /// <summary>
        /// The check is &gt; 0, which agrees with GetBestLapNum never returning 0.
        /// </summary>
        public static CustomTimes GetBestLaptime(int driverID)
        {
            int driversBestLapNum = GetBestLapNum(driverID);
            if (driversBestLapNum > 0)
            {
                return driversDictionary[driverID].laps[driversBestLapNum].time;
            }
            return new CustomTimes();
        }
        /// <summary>
        /// lapNum defaults to 0. The lap time comes back as stored, without checking that it is
        /// valid or positive.
        /// </summary>
        public static CustomTimes GetDriversLapTime(int driverID, int lapNum = 0)
        {
            if (lapNum < 0)
            {
                return new CustomTimes();
            }

            if (!driversDictionary.ContainsKey(driverID))
            {
                return new CustomTimes();
            }


            if (driversDictionary[driverID].laps == null)
            {
                return new CustomTimes();
            }

            if (driversDictionary[driverID].laps.Count <= lapNum)
            {
                return new CustomTimes();
            }

            return driversDictionary[driverID].laps[lapNum].time;
        }
        #endregion

        #region Overall Bests
        /// <summary>
        /// Returns the head of sessionBestLapObj only while it still refers to a known driver and
        /// an existing lap. Otherwise returns null, which callers treat as no session best.
        /// </summary>
        public static SessionBestObject GetSessionBestLapObject()
        {
            if (sessionBestLapObj.Count < 1)
            {
                return null;
            }

            if (sessionBestLapObj[0].lapNum < 0)
            {
                return null;
            }

            if (!driversDictionary.ContainsKey(sessionBestLapObj[0].driverID))
            {
                return null;
            }

            int driverId = sessionBestLapObj[0].driverID;
            int lapNum = sessionBestLapObj[0].lapNum;
            if (driversDictionary[driverId].laps.Count <= lapNum)
            {
                return null;
            }


            return sessionBestLapObj[0];
        }
        /// <summary>
        /// Returns an empty CustomTimes when there is no session best.
        /// </summary>
        public static CustomTimes GetSessionBestLapTime()
        {
            SessionBestObject obj = GetSessionBestLapObject();
            if (obj != null)
            {
                return driversDictionary[obj.driverID].laps[obj.lapNum].time;
            }

            return new CustomTimes();
        }

        /// <summary>
        /// The per-sector form of GetSessionBestLapObject. sessionBestSectorsObj holds one list per
        /// sector, and the lap must also still have that sector.
        /// </summary>
        public static SessionBestObject GetSessionBestSectorObject(int sector)
        {
            if (sector < 1)
            {
                return null;
            }
            int index = sector - 1;

            if (sessionBestSectorsObj.Length <= index)
            {
                return null;
            }

            if (sessionBestSectorsObj[index].Count < 1)
            {
                return null;
            }

            if (sessionBestSectorsObj[index][0].lapNum < 0)
            {
                return null;
            }

            if (!driversDictionary.ContainsKey(sessionBestSectorsObj[index][0].driverID))
            {
                return null;
            }

            int driverId = sessionBestSectorsObj[index][0].driverID;
            int lapNum = sessionBestSectorsObj[index][0].lapNum;
            if (driversDictionary[driverId].laps.Count <= lapNum)
            {
                return null;
            }
            if (driversDictionary[driverId].laps[lapNum].sectors.Length < sector)
            {
                return null;
            }

            return sessionBestSectorsObj[index][0];
        }
        public static CustomTimes GetSessionBestSectorTime(int sector)
        {
            SessionBestObject obj = GetSessionBestSectorObject(sector);
            if (obj != null)
            {
                return driversDictionary[obj.driverID].laps[obj.lapNum].sectors[sector - 1];
            }

            return new CustomTimes();
        }

        /// <summary>
        /// The per-class, per-sector form. classBestSectorsObjDictionary maps a class name to an
        /// array with one list per sector, each headed by its current best.
        /// </summary>
        public static SessionBestObject GetClassBestSectorObject(int sector, string className)
        {
            if (className == null || className == "")
            {
                return null;
            }

            if(!classBestSectorsObjDictionary.ContainsKey(className))
            {
                return null;
            }

            if (sector < 1)
            {
                return null;
            }

            int index = sector - 1;

            if (classBestSectorsObjDictionary[className].Length <= index)
            {
                return null;
            }

            if (classBestSectorsObjDictionary[className][index].Count < 1)
            {
                return null;
            }

            if (classBestSectorsObjDictionary[className][index][0].lapNum < 0)
            {
                return null;
            }

            if (!driversDictionary.ContainsKey(classBestSectorsObjDictionary[className][index][0].driverID))
            {
                return null;
            }

            int driverId = classBestSectorsObjDictionary[className][index][0].driverID;
            int lapNum = classBestSectorsObjDictionary[className][index][0].lapNum;
            if (driversDictionary[driverId].laps.Count <= lapNum)
            {
                return null;
            }
            if (driversDictionary[driverId].laps[lapNum].sectors.Length < sector)
            {
                return null;
            }


            return classBestSectorsObjDictionary[className][index][0];
        }
        /// <summary>
        /// Returns null when there is no record, unlike the session lookups, which return an empty
        /// CustomTimes. Callers must handle null.
        /// </summary>
        public static CustomTimes? GetClassBestSectorTime(int sector, string className)
        {
            SessionBestObject obj = GetClassBestSectorObject(sector, className);
            if (obj != null)
            {
                return driversDictionary[obj.driverID].laps[obj.lapNum].sectors[sector - 1];
            }

            return null;
        }

        /// <summary>
        /// Checks the class name, the class list, the head entry, the driver and the lap index in
        /// turn, and returns null at the first failure.
        /// </summary>
        public static SessionBestObject GetClassBestLapObject(string carClass)
        {
            if (carClass == null || carClass == "")
            {
                return null;
            }

            if (!classBestLapObjDictionary.ContainsKey(carClass))
            {
                return null;
            }

            if (classBestLapObjDictionary[carClass].Count < 1)
            {
                return null;
            }

            if (classBestLapObjDictionary[carClass][0].lapNum < 0)
            {
                return null;
            }

            if (!driversDictionary.ContainsKey(classBestLapObjDictionary[carClass][0].driverID))
            {
                return null;
            }

            int driverId = classBestLapObjDictionary[carClass][0].driverID;
            int lapNum = classBestLapObjDictionary[carClass][0].lapNum;
            if (driversDictionary[driverId].laps.Count <= lapNum)
            {
                return null;
            }

            return classBestLapObjDictionary[carClass][0];
        }
        /// <summary>
        /// Returns null when the class has no usable best lap.
        /// </summary>
        public static CustomTimes? GetClassBestLapTime(string carClass)
        {
            SessionBestObject obj = GetClassBestLapObject(carClass);
            if (obj != null)
            {
                return driversDictionary[obj.driverID].laps[obj.lapNum].time;
            }
            else
            {
                return null;
            }
        }
        #endregion

        /// <summary>
        /// Gives the time from the start of the lap to the end of the given sector by summing the
        /// first `sector` sectors. The result is flagged invalid when the sector is clamped or any
        /// summed sector is not positive. Bad driver, sector or lap input returns zero and is not
        /// flagged invalid.
        /// </summary>
        public static CustomTimes GetCombinedSectorTime(int driverID, int sector, int lapNum = 0)
        {
            if (!driversDictionary.ContainsKey(driverID))
            {
                return new CustomTimes(0, false);
            }
            if (sector < 1)
            {
                return new CustomTimes(0, false);
            }


            if (driversDictionary[driverID].laps.Count - 1 < lapNum || lapNum < 0)
            {
                return new CustomTimes(0, false);
            }

            bool inValid = false;

            // Asking past the last sector sums the whole lap and flags it. For example, sector 5
            // on a 3-sector lap sums 3 sectors, marked invalid.
            if (sector > driversDictionary[driverID].laps[lapNum].sectors.Length)
            {
                inValid = true;
                sector = driversDictionary[driverID].laps[lapNum].sectors.Length;
            }


            int combinedSectorTime = 0;
            // For example, sectors of 30,000, 0 and 35,000 ms with sector 3 give 65,000 ms, marked
            // invalid because the zero sector is skipped.
            for (int i = 0; i < sector; i++)
            {
                if (driversDictionary[driverID].laps[lapNum].sectors[i].totalTimeInMS > 0)
                {
                    combinedSectorTime += driversDictionary[driverID].laps[lapNum].sectors[i].totalTimeInMS;
                }
                else
                {
                    inValid = true;
                }
            }


            return new CustomTimes(combinedSectorTime, inValid);
        }

        /// <summary>
        /// Sets one lockup LED per wheel. The car counts as moving when chassisSpeed is outside ±3,
        /// and a wheel counts as locked when its speed is within ±2, bounds included. For example,
        /// chassis 40 and FL 1.5 light FL, while FR 38 clears it.
        /// </summary>
        public static void WheelLockups(double chassisSpeed, double wheelSpeedFL, double wheelSpeedFR, double wheelSpeedRL, double wheelSpeedRR)
        {
            if (chassisSpeed < -3 || chassisSpeed > 3)
            {
                if (wheelSpeedFL < -2 || wheelSpeedFL > 2)
                {
                    AddorUpdate_LedDictionary(LED_EventNew.LockUp_FL, false);
                }
                else
                {
                    AddorUpdate_LedDictionary(LED_EventNew.LockUp_FL, true);
                }

                if (wheelSpeedFR < -2 || wheelSpeedFR > 2)
                {
                    AddorUpdate_LedDictionary(LED_EventNew.LockUp_FR, false);
                }
                else
                {
                    AddorUpdate_LedDictionary(LED_EventNew.LockUp_FR, true);
                }
                if (wheelSpeedRL < -2 || wheelSpeedRL > 2)
                {
                    AddorUpdate_LedDictionary(LED_EventNew.LockUp_RL, false);
                }
                else
                {
                    AddorUpdate_LedDictionary(LED_EventNew.LockUp_RL, true);
                }
                if (wheelSpeedRR < -2 || wheelSpeedRR > 2)
                {
                    AddorUpdate_LedDictionary(LED_EventNew.LockUp_RR, false);
                }
                else
                {
                    AddorUpdate_LedDictionary(LED_EventNew.LockUp_RR, true);
                }
            }
            else
            {
                // When the car is near standstill, every wheel's LED is cleared, so no lockup
                // stays lit.
                AddorUpdate_LedDictionary(LED_EventNew.LockUp_FL, false);
                AddorUpdate_LedDictionary(LED_EventNew.LockUp_FR, false);
                AddorUpdate_LedDictionary(LED_EventNew.LockUp_RL, false);
                AddorUpdate_LedDictionary(LED_EventNew.LockUp_RR, false);
            }
        }

        /// <summary>
        /// Switches to a new car, track or session. It saves the context, builds the personal-best
        /// folder, loads the stored personal best and resizes it to sectorCount, then publishes the
        /// PB lap and sector values.
        /// </summary>
        public static void CarTrackSessionChange(string formName, string carID, string trackID, string sessionType, string subFolders = "", bool overrideSectorCount = false)
        {
            // The normalised ids are used both in the folder path and in the personal-best lookup.
            carIDLocal = Helpers.Misc.CustomReplaceCharacter(carID, false);
            trackIDLocal = Helpers.Misc.CustomReplaceCharacter(trackID, false);

            if (trackIDLocal != string.Empty)
            {
                ErrorInformer.AddMessage("TrackName: " + trackIDLocal);
            }


            // The path is the telemetry root + profile + formName, then an optional subFolders
            // level, then carID, each ending in a backslash. For example, with subFolders "S" it
            // is root + profile\formName\S\carID\.
            string dirPath = GetTelemetryPath() + profile + "\\" + formName + "\\";
            if (subFolders != "")
            {
                dirPath += subFolders + "\\";
            }
            dirPath += carIDLocal + "\\";
            dirPathLocal = dirPath;
            formNameLocal = formName;
            sessionTypeLocal = sessionType;
            subFoldersLocal = subFolders;

            if (sessionTypeLocal != string.Empty)
            {
                ErrorInformer.AddMessage("SessionType: " + sessionTypeLocal);
            }

            // Every part of the loading object is checked for null below before it is used, and
            // each missing part falls back to an empty default.
            Helpers.PersonalBestData.PB_LoadingObject loadingObj = Helpers.PersonalBestData.LoadPersonalBest(dirPath, trackIDLocal, sessionType);
            




            bool loadSectors = false;
            if (loadingObj.sectors != null)
            {
                if (loadingObj.sectors.sectors != null)
                {
                    loadSectors = true;
                }
            }

            if (loadSectors)
            {
                // The override only ever raises the count: ChangeSectorCount is called only when
                // the stored count is at least the current sectorCount.
                if (overrideSectorCount)
                {
                    if (loadingObj.sectors.sectors.Length >= sectorCount)
                    {
                        ChangeSectorCount(loadingObj.sectors.sectors.Length);
                    }
                }


                // Shorter arrays are padded to sectorCount; for example, 3 stored sectors with a
                // sectorCount of 4 leave the fourth slot at its default. A longer array is kept as
                // it is, so personalBestSectors can end up longer than sectorCount.
                if (loadingObj.sectors.sectors.Length <= sectorCount)
                {
                    CustomTimes[] sectors = new CustomTimes[sectorCount];
                    for (int i = 0; i < loadingObj.sectors.sectors.Length; i++)
                    {
                        sectors[i] = loadingObj.sectors.sectors[i];
                    }
                    personalBestSectors = sectors;
                }
                else
                {
                    personalBestSectors = loadingObj.sectors.sectors;
                }

                // If sectorsDataObject is null while sectors were loaded, personalBestSectorsData
                // keeps whatever value it had before this call.
                if (loadingObj.sectorsDataObject != null)
                {
                    if (loadingObj.sectorsDataObject.Length <= sectorCount)
                    {
                        Helpers.PersonalBestData.PB_SectorDataObject[] dataObj = new Helpers.PersonalBestData.PB_SectorDataObject[sectorCount];
                        for (int i = 0; i < loadingObj.sectorsDataObject.Length; i++)
                        {
                            dataObj[i] = loadingObj.sectorsDataObject[i];
                        }
                        personalBestSectorsData = dataObj;
                    }
                    else
                    {
                        personalBestSectorsData = loadingObj.sectorsDataObject;
                    }
                }
            }
            else
            {
                personalBestSectors = new CustomTimes[sectorCount];
                personalBestSectorsData = new Helpers.PersonalBestData.PB_SectorDataObject[sectorCount];
            }


            bool loadLap = false;
            bool loadData = false;
            if (loadingObj.LapDataObject != null)
            {
                if (loadingObj.LapDataObject.lapObjectNoHeader != null)
                {
                    if (loadingObj.LapDataObject.lapObjectNoHeader.lap != null)
                    {
                        loadLap = true;
                    }
                }
                if (loadingObj.LapDataObject.dataObjectNoHeader != null)
                {
                    loadData = true;
                }
            }

            if (loadLap)
            {
                // The lap's sectors are padded the same way, and a new Lap is built from the
                // stored lap time and the padded array.
                if (loadingObj.LapDataObject.lapObjectNoHeader.lap.sectors.Length <= sectorCount)
                {
                    CustomTimes[] sectors = new CustomTimes[sectorCount];
                    for (int i = 0; i < loadingObj.LapDataObject.lapObjectNoHeader.lap.sectors.Length; i++)
                    {
                        sectors[i] = loadingObj.LapDataObject.lapObjectNoHeader.lap.sectors[i];
                    }
                    personalBestLap = new Lap(loadingObj.LapDataObject.lapObjectNoHeader.lap.time, sectors);
                }
                else
                {
                    personalBestLap = loadingObj.LapDataObject.lapObjectNoHeader.lap;
                }
            }
            else
            {
                // With no stored lap, an empty Lap sized to sectorCount is used, so the display
                // code below always has a lap to read.
                personalBestLap = new Lap(sectorCount);
            }

            if (loadData)
            {
                personalBestData = loadingObj.LapDataObject.dataObjectNoHeader;
            }
            else
            {
                personalBestData = null;
            }

            // The PB values go only into dataDictionary and colorDictionary, not into
            // dataChangedDict, so they are not part of the next SimDataUpdatedEvent.
            dataDictionary[KeyShort.PBlpt] = personalBestLap.time;
            
            colorDictionary[KeyShort.PBlpt] = ColorStyleNamesDisplay.PITLIMITER_BLUE;


            // This relies on PBs1, PBs2 and so on being consecutive KeyShort values; for example,
            // i = 2 writes PBs1 + 2. The loop runs over the full array, so a longer stored array
            // writes more keys.
            for (int i = 0; i < personalBestSectors.Length; i++)
            {
                dataDictionary[(KeyShort)((int)KeyShort.PBs1 + i)] = personalBestSectors[i];

                colorDictionary[(KeyShort)((int)KeyShort.PBs1 + i)] = ColorStyleNamesDisplay.PITLIMITER_BLUE;
            }
        }

        /// <summary>
        /// Treats every driver as starting a hot lap, and clears lap 0's sector times and colours.
        /// Every driver is expected to have entries at laps[0] and lapsColor[0].
        /// </summary>
        public static void RaceStart()
        {
            foreach (int driverID in driversDictionary.Keys)
            {
                driversDictionary[driverID].inLap = false;
                driversDictionary[driverID].outLap = false;

                driversDictionary[driverID].hotLap = true;

                for (int i = 0; i < driversDictionary[driverID].laps[0].sectors.Length; i++)
                {
                    driversDictionary[driverID].laps[0].sectors[i] = new CustomTimes();

                    driversDictionary[driverID].lapsColor[0].sectors[i] = ColorStyleNamesDisplay.NORMAL_OFFWHITE;
                }

            }
            ResetFuel(false);

            // TimeLeft only means something in a time-based race, so it is blanked for a lap-based
            // one.
            if (!raceLength.timeBased)
            {
                dataDictionary[KeyShort.TimeLeft] = string.Empty;
            }


            // The player's lap or duration text is refreshed because the race state has just
            // changed.
            if (playerID != null)
            {
                SetLapDurationString((int)playerID);
            }
        }

        /// <summary>
        /// Stores the race length and refreshes the same TimeLeft and lap-duration display as
        /// RaceStart.
        /// </summary>
        public static void SetRaceLength(RaceLength rLength)
        {
            raceLength = rLength;

            if (!raceLength.timeBased)
            {
                dataDictionary[KeyShort.TimeLeft] = string.Empty;
            }


            if (playerID != null)
            {
                SetLapDurationString((int)playerID);
            }
        }

        /// <summary>
        /// Acts only when the pit state actually changes. A state above 0 means entering the pits
        /// (in-lap); anything else means leaving them (out-lap). Both directions clear hotLap. The
        /// new state is stored last, so calling again with the same state does nothing.
        /// </summary>
        public static void UpdatePitState(int driverID, PitState pitState)
        {
            if (!driversDictionary.ContainsKey(driverID))
            {
                return;
            }

            if (driversDictionary[driverID].PitState != pitState)
            {
                if (pitState > 0)
                {
                    driversDictionary[driverID].inLap = true;

                    driversDictionary[driverID].hotLap = false;
                       

                     if (playerID != null)
                     {
                        if ((int)playerID == driverID)
                        {
                            EnterPitLane();
                        }
                     }
                }
                else
                {
                    driversDictionary[driverID].inLap = false;
                    driversDictionary[driverID].outLap = true;

                    driversDictionary[driverID].hotLap = false;


                    if (playerID != null)
                    {
                        if ((int)playerID == driverID)
                        {
                            ExitPitLane();
                        }
                    }
                }
                driversDictionary[driverID].PitState = pitState;
            }
        }

        /// <summary>
        /// Stamps the system time, then publishes every queued change in one event.
        /// </summary>
        public static void OnSimDataUpdated()
        {
            AddorUpdate_DataDictionary(KeyShort.SysTime, new CustomTimes(DateTime.Now));


            // The event is raised only if something is queued at this point.
            if (dataChangedDict.Keys.Count > 0)
            {
                // Subscribers get a copy, so writes made after this call can't change what they
                // see, and the emptied queue starts collecting for the next flush. The event is
                // raised with a null sender.
                ConcurrentDictionary<Enum, object> dataChangedDictCopy = new ConcurrentDictionary<Enum, object>(dataChangedDict);
                dataChangedDict.Clear();

                SimDataUpdatedEvent?.Invoke(null, dataChangedDictCopy);
            }
        }
        /// <summary>
        /// The event data maps each changed key to the value it had when queued since the last
        /// flush.
        /// </summary>
        public static event EventHandler<ConcurrentDictionary<Enum, object>> SimDataUpdatedEvent;

        /// <summary>
        /// Keeps currentMaxGear, its display value and its queued change in step.
        /// </summary>
        private static void OnMaxGearChangedEvent(int e)
        {
            currentMaxGear = e;
            dataDictionary[KeyShort.MaxGear] = currentMaxGear;
            dataChangedDict[KeyShort.MaxGear] = currentMaxGear;
        }
        private static void EnterPitLane()
        {

        }

        private static void ExitPitLane()
        {

        }

        /// <summary>
        /// Raised by SetCarName after the display dictionaries have been updated.
        /// </summary>
        public static event EventHandler<string> CarNameChangedEvent;
        /// <summary>
        /// Set carname
        /// </summary>
        /// <param name="carDisplayName"></param>
        public static void SetCarName(string carDisplayName)
        {
            // dataDictionary holds the current value, and dataChangedDict queues it for the next
            // OnSimDataUpdated. The setters below follow the same pattern.
            dataDictionary[KeyShort.Car] = carDisplayName;
            dataChangedDict[KeyShort.Car] = carDisplayName;
            ErrorInformer.AddMessage("CarName: " + carDisplayName);

            CarNameChangedEvent?.Invoke(null, carDisplayName);
        }

        /// <summary>
        /// Set carClass
        /// </summary>
        /// <param name="carClassDisplayName"></param>
        public static void SetCarClassName(string carClassDisplayName)
        {
            dataDictionary[KeyShort.CarClass] = carClassDisplayName;
            dataChangedDict[KeyShort.CarClass] = carClassDisplayName;
        }

        /// <summary>
        /// Set Track
        /// </summary>
        /// <param name="trackName"></param>
        public static void SetTrackName(string trackName)
        {
            dataDictionary[KeyShort.Track] = trackName;
            dataChangedDict[KeyShort.Track] = trackName;
        }

        /// <summary>
        /// Set sessionName
        /// </summary>
        /// <param name="sessionType"></param>
        public static void SetSessionName(string sessionType)
        {
            dataDictionary[KeyShort.Session] = sessionType;
            dataChangedDict[KeyShort.Session] = sessionType;
        }

        /// <summary>
        /// The setter raises CarAssistChangedEvent on every assignment, even when the value does
        /// not change.
        /// </summary>
        public static KeyShort CarAssistChanged
        {
            get { return _carAssistChanged; }
            set
            {
                _carAssistChanged = value;
                OnCarAssistChangedEvent(_carAssistChanged);
            }
        }
        public static event EventHandler<KeyShort> CarAssistChangedEvent;
        private static void OnCarAssistChangedEvent(KeyShort e)
        {
            CarAssistChangedEvent?.Invoke(null, e);
        }
        /// <summary>
        /// Each of these assist methods copies the value already in dataDictionary into the queue
        /// and raises CarAssistChangedEvent with its key. The new value must therefore be written
        /// to dataDictionary before the method is called.
        /// </summary>
        public static void BrakeBiasChange()
        {
            dataChangedDict[KeyShort.BBias] = GetValue_DataDictionary(KeyShort.BBias);
            OnCarAssistChangedEvent(KeyShort.BBias);
        }
        public static void ABSChange()
        {
            dataChangedDict[KeyShort.ABS] = GetValue_DataDictionary(KeyShort.ABS);
            OnCarAssistChangedEvent(KeyShort.ABS);
        }
        public static void TCChange()
        {
            dataChangedDict[KeyShort.TC] = GetValue_DataDictionary(KeyShort.TC);
            OnCarAssistChangedEvent(KeyShort.TC);
        }
        public static void StabilityAssistChange()
        {
            dataChangedDict[KeyShort.StbltyAss] = GetValue_DataDictionary(KeyShort.StbltyAss);
            OnCarAssistChangedEvent(KeyShort.StbltyAss);
        }
        public static void EngineModeChange()
        {
            dataChangedDict[KeyShort.EngineMode] = GetValue_DataDictionary(KeyShort.EngineMode);
            OnCarAssistChangedEvent(KeyShort.EngineMode);
        }
        public static void FuelModeChange()
        {
            dataChangedDict[KeyShort.FuelMap] = GetValue_DataDictionary(KeyShort.FuelMap);
            OnCarAssistChangedEvent(KeyShort.FuelMap);

        }
        /// <summary>
        /// This only queues the value. No assist event is raised, and the same holds for
        /// FrontWingChange and TireChange.
        /// </summary>
        public static void FuelAddChange()
        {
            dataChangedDict[KeyShort.FuelAdd] = GetValue_DataDictionary(KeyShort.FuelAdd);

        }
        public static void ERSDeployModeChange()
        {
            dataChangedDict[KeyShort.E_DeployMode] = GetValue_DataDictionary(KeyShort.E_DeployMode);
            OnCarAssistChangedEvent(KeyShort.E_DeployMode);

        }
        public static void ERSHarvestModeChange()
        {
            dataChangedDict[KeyShort.E_HarvestMode] = GetValue_DataDictionary(KeyShort.E_HarvestMode);
            OnCarAssistChangedEvent(KeyShort.E_HarvestMode);

        }
        public static void FrontWingChange()
        {
            dataChangedDict[KeyShort.Adj_F_Wing] = GetValue_DataDictionary(KeyShort.Adj_F_Wing);
        }
        /// <summary>
        /// The caller picks the tyre key, and whatever dataDictionary holds for it is queued.
        /// </summary>
        public static void TireChange(KeyShort key)
        {
            dataChangedDict[key] = GetValue_DataDictionary(key);
        }
    }
}
