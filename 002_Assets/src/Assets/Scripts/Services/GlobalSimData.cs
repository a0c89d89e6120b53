/*
 * Turns the shared timing state into what the display needs. It computes checkpoint deltas against
 * a stored lap and against personal-best data, and picks colours for laps, sectors and deltas. It
 * orders cars, either qualifying style by best lap or race style by track distance, and writes
 * each car's position. It rebuilds per-class position tables and computes the lead, ahead, behind
 * and player gaps. All methods read and write static state: driversDictionary,
 * overallPosDictionary, classPosDictionary, dataDictionary and playerID. Distances must be updated
 * first. Position updates refill overallPosDictionary and then class positions. Gap updates read
 * those positions, and class gaps read the player gaps written just before them.
 */
using System.Collections.Generic; 
using System.Collections.Concurrent;
using System;
using Race_Hub_Scripts.Services.Helpers;

namespace Race_Hub_Scripts.Services.SimData {

    public static partial class GlobalSimData
    {

        /// <summary>
        /// Compares lpTime, a time taken at checkpoint idx, with the value stored for the same
        /// checkpoint in lapsData at row laps.Count-1. The result is lpTime minus that stored value
        /// and keeps lpTime's invalid flag. For example, 61200 against a stored 60000 gives +1200.
        /// Unknown drivers, idx below 1, fewer than two laps, a missing row or a row too short for
        /// idx all return a NotValid time.
        /// </summary>
        static CustomTimes GetDeltaLast(int driverID, CustomTimes lpTime, int idx)
        {

            if (!driversDictionary.ContainsKey(driverID))  //checks if the driver exists
            {
                return new CustomTimes(TimeType.NotValid, 3);
            }
            if (idx < 1)  // checks if there is some data
            {
                return new CustomTimes(TimeType.NotValid, 3);
            }
            // This row index needs at least two entries in laps, so a driver still on the first
            // entry gets NotValid.
            int currLap = driversDictionary[driverID].laps.Count -1;
            
            if (currLap < 1)  //needs to be 1 or higher
            {
                return new CustomTimes(TimeType.NotValid, 3);
            }

            if(driversDictionary[driverID].lapsData[currLap] == null)
            {
                return new CustomTimes(TimeType.NotValid, 3);
            }
            if (driversDictionary[driverID].lapsData[currLap].Length <= idx) //checks if there is a value for the index at the prev lap
            {
                return new CustomTimes(TimeType.NotValid, 3);
            }
            
            // A non-positive reading on either side gives a zero-valued time flagged with
            // TimeType.None rather than NotValid, unlike GetDeltaPersonalBest, which returns
            // NotValid in the same case.
            if(driversDictionary[driverID].lapsData[currLap][idx] <= 0 || lpTime.totalTimeInMS <= 0)
            {
                return new CustomTimes(0, lpTime.inValid, 3, true, TimeType.None);
            }
         
             // A negative result means lpTime was reached sooner than the stored reference.
             return new CustomTimes(lpTime.totalTimeInMS - driversDictionary[driverID].lapsData[currLap][idx], lpTime.inValid);
        }
        /// <summary>
        /// Works like GetDeltaLast, but the reference is the single static personalBestData array,
        /// so no driver is involved. For example, lpTime 45000 against a stored 45500 gives -500,
        /// which GetDeltaColor shows green. A null personal-best object, a null array, an index
        /// past its end or a non-positive value on either side each give NotValid.
        /// </summary>
        static CustomTimes GetDeltaPersonalBest(CustomTimes lpTime, int idx)
        {
            if (idx < 1)  // checks if there is some data
            {
                return new CustomTimes(TimeType.NotValid,3);
            }
            if(personalBestData == null)
            {
                return new CustomTimes(TimeType.NotValid, 3);
            }
            if(personalBestData.timesInMS == null)
            {
                return new CustomTimes(TimeType.NotValid, 3);
            }
            if(personalBestData.timesInMS.Length <= idx) //checks if there is a value for the index at the prev lap
            {
                return new CustomTimes(TimeType.NotValid, 3);
            }
            if (lpTime.totalTimeInMS <= 0 || personalBestData.timesInMS[idx] <= 0)
            {
                return new CustomTimes(TimeType.NotValid, 3);
            }
            return new CustomTimes(lpTime.totalTimeInMS - personalBestData.timesInMS[idx], lpTime.inValid);
            
            
        }
        /// <summary>
        /// Maps the sign of a delta to a colour: below zero (faster) is green, exactly zero is
        /// off-white, and above zero is red.
        /// </summary>
        static ColorStyleNamesDisplay GetDeltaColor(CustomTimes deltaTime)
        {
            if (deltaTime.totalTimeInMS < 0)
            {
                return ColorStyleNamesDisplay.POSITIVE_GREEN;
            }
            else if (deltaTime.totalTimeInMS == 0)
            {
                return ColorStyleNamesDisplay.NORMAL_OFFWHITE;
            }
            else
            {
                return ColorStyleNamesDisplay.NEGATIVE_RED;
            }
        }
        /// <summary>
        /// The checks run in order of rank, so a lap that beats several references takes the
        /// highest one. Beating the session best (DffSB) gives purple, then the personal best
        /// (DffPB) gives blue, then the previous lap (DffBest) gives green. DffPB is a plain int
        /// defaulting to 0, so callers that leave it out never get blue.
        /// </summary>
        static ColorStyleNamesDisplay GetCurrentLapColor(CustomTimes DffBest, CustomTimes DffSB, int DffPB = 0)
        {
            if (DffSB.totalTimeInMS < 0) //overall best with vmin restriction
            {
                return ColorStyleNamesDisplay.BESTOFALL_PURPLE;
            }
            if(DffPB < 0)   //personal best
            {
                return ColorStyleNamesDisplay.PITLIMITER_BLUE;
            }
            if (DffBest.totalTimeInMS < 0)  //better then last
            {
                return ColorStyleNamesDisplay.POSITIVE_GREEN;
            }
            // An exact tie with the last lap returns NONE, while a slower lap returns off-white.
            if (DffBest.totalTimeInMS == 0) //same as last
            {
                return ColorStyleNamesDisplay.NONE;
            }
            
              return ColorStyleNamesDisplay.NORMAL_OFFWHITE;
            
        }
        /// <summary>
        /// The sector is 1-based and idx converts it to the 0-based index used by every per-sector
        /// list. Order of checks: purple if this driver and lap hold the first entry of the
        /// session-best list for the sector; blue if this is the player's personal-best sector lap;
        /// green if the lap matches the first entry of the driver's own best-sector lap list.
        /// Otherwise off-white. An empty best list for the driver also gives off-white.
        /// </summary>
        static ColorStyleNamesDisplay GetSectorColor(int driverID, int lapNumber, int sector)
        {
            if (sector < 1)  // checks if there is some data
            {
                return ColorStyleNamesDisplay.NORMAL_OFFWHITE;
            }
            if(lapNumber < 0)
            {
                return ColorStyleNamesDisplay.NORMAL_OFFWHITE;
            }
            int idx = sector - 1;
            
            if (!driversDictionary.ContainsKey(driverID))
            {
                AddKeyNotFount("driversDictionary", driverID.ToString()+"] @ 3138");
                return ColorStyleNamesDisplay.NORMAL_OFFWHITE;
            }
            if (sessionBestSectorsObj[idx].Count > 0 && 
                sessionBestSectorsObj[idx][0].lapNum == lapNumber && 
                sessionBestSectorsObj[idx][0].driverID == driverID)
            {
                return ColorStyleNamesDisplay.BESTOFALL_PURPLE;
            }
            // playerID is nullable, so only the player's own car can get the blue personal-best
            // colour.
            if (playerID != null && playerID == driverID && personalBestSectorsLapNum[idx] == lapNumber)
            {
                return ColorStyleNamesDisplay.PITLIMITER_BLUE;
            }
            
            
            // The first entry of bestSectorsLapNums[idx] is taken as this driver's best lap for
            // the sector.
            if (driversDictionary[driverID].bestSectorsLapNums[idx].Count < 1)
            {
                return ColorStyleNamesDisplay.NORMAL_OFFWHITE;
            }
            int bestLap = driversDictionary[driverID].bestSectorsLapNums[idx][0];
            if (bestLap == lapNumber)
            {
                return ColorStyleNamesDisplay.POSITIVE_GREEN;
            }
            // A best-lap number outside the laps list still counts as green, and this check also
            // keeps the laps[bestLap] access below within range.
            if(bestLap > driversDictionary[driverID].laps.Count-1 || bestLap < 0)
            {
                return ColorStyleNamesDisplay.POSITIVE_GREEN;
            }
            int deltaTime = driversDictionary[driverID].laps[lapNumber].sectors[idx].totalTimeInMS - driversDictionary[driverID].laps[bestLap].sectors[idx].totalTimeInMS;
            return ColorStyleNamesDisplay.NORMAL_OFFWHITE;

        }
        /// <summary>
        /// Uses the same ranking as GetSectorColor for whole laps: session best is purple, the
        /// player's best lap is blue and the driver's own best is green. Unlike the sector version,
        /// lap number 0 is rejected here, and a driver with no best-lap entries gets green instead
        /// of off-white.
        /// </summary>
        static ColorStyleNamesDisplay GetLapColor(int driverID, int lapNumber)
        {
            if (lapNumber < 1)  // checks if there is some data
            {
                return ColorStyleNamesDisplay.NORMAL_OFFWHITE;
            }
        
            if (!driversDictionary.ContainsKey(driverID))
            {
                AddKeyNotFount("driversDictionary", driverID.ToString() + "] @ 3222");
                return ColorStyleNamesDisplay.NORMAL_OFFWHITE;
            }
            if (sessionBestLapObj.Count > 0 && 
                sessionBestLapObj[0].lapNum == lapNumber && 
                sessionBestLapObj[0].driverID == driverID)
            {
                return ColorStyleNamesDisplay.BESTOFALL_PURPLE;
            }
            if (playerID != null && playerID == driverID && personalBestLapNum == lapNumber)
            {
                return ColorStyleNamesDisplay.PITLIMITER_BLUE;
            }
            

            if (driversDictionary[driverID].bestLapNums.Count < 1)
            {
                return ColorStyleNamesDisplay.POSITIVE_GREEN;
            }
            // The first entry of bestLapNums is taken as the driver's best lap.
            int bestLap = driversDictionary[driverID].bestLapNums[0];
            if (bestLap == lapNumber)
            {
                return ColorStyleNamesDisplay.POSITIVE_GREEN;
            }
            if (bestLap > driversDictionary[driverID].laps.Count - 1 || bestLap < 0)
            {
                return ColorStyleNamesDisplay.POSITIVE_GREEN;
            }
            int deltaTime = driversDictionary[driverID].laps[lapNumber].time.totalTimeInMS - driversDictionary[driverID].laps[bestLap].time.totalTimeInMS;
            return ColorStyleNamesDisplay.NORMAL_OFFWHITE;

        }
        /// <summary>
        /// Only a negative delta is red; zero and positive deltas are green.
        /// </summary>
        public static DynamicColors GetSafetyCarDeltaColor(CustomTimes deltaTime)
        {
            if (deltaTime.totalTimeInMS < 0)
            {
                return DynamicColors.Red;
            }
            return DynamicColors.Green;
        }

        
        /// <summary>
        /// Rebuilds classPosDictionary (class name to a position-to-car map) from
        /// overallPosDictionary. It only runs when classPosDictionary already holds at least one
        /// class. With exactly one class, that class gets the overall dictionary object itself, so
        /// both names point at the same map, and no ClassPos values are written.
        /// </summary>
        static void UpdateClassposition()
        {
            if(classPosDictionary.Count < 1)
            {
                return;
            }
            if (classPosDictionary.Count == 1)  //special case single caclass
            {
                foreach (string className in classPosDictionary.Keys)
                {
                    // This is a reference assignment, so later writes to overallPosDictionary also
                    // show up in the single class's table.
                    classPosDictionary[className] = overallPosDictionary;
                    break;
                }
                return;
            }
            // Cars unknown to driversDictionary or with a null or empty class name are left out,
            // so they get no class position. Cars are grouped in the order in which
            // overallPosDictionary enumerates its entries.
            Dictionary<string, List<int>> dictionary = new Dictionary<string, List<int>>(); //string = className - int = carID
            //prepare dictionary
            foreach (var item in overallPosDictionary)
            {
                if (driversDictionary.ContainsKey(item.Value))
                {
                    if (driversDictionary[item.Value].carClassName != null && driversDictionary[item.Value].carClassName != "")
                    {
                        if (!dictionary.ContainsKey(driversDictionary[item.Value].carClassName))
                        {
                            dictionary[driversDictionary[item.Value].carClassName] = new List<int>();
                        }
                        // A car listed under more than one overall position is added only once, at
                        // its first occurrence.
                        if (!dictionary[driversDictionary[item.Value].carClassName].Contains(item.Value))
                        {
                            dictionary[driversDictionary[item.Value].carClassName].Add(item.Value);
                        }
                    }
                }
            }
            //builds new Dictionarys with the classNames
            foreach (string className in dictionary.Keys)
            {
                // Each class found gets a fresh table that replaces its old one. Classes with no
                // car this time keep their previous entry in classPosDictionary.
                ConcurrentDictionary<int, int> posDictionary = new ConcurrentDictionary<int, int>();
                for (int cp = 0; cp < dictionary[className].Count; cp++)
                {
                    // Class positions are 1-based in list order. For example, the list [17, 4, 9]
                    // becomes {1:17, 2:4, 3:9}, and car 4 gets ClassPos 2 in its infoDictionary.
                    posDictionary[cp + 1] = dictionary[className][cp];
                    if (!driversDictionary.ContainsKey(dictionary[className][cp]))
                    {
                        AddKeyNotFount("driversDictionary", dictionary[className][cp].ToString() + "] @ 3434");
                    }
                    else
                    {
                        driversDictionary[dictionary[className][cp]].infoDictionary[KeyShort.ClassPos] = (new CustomInt(cp + 1));
                    }
                }
                classPosDictionary[className] = posDictionary;

            }
        }

        
       /// <summary>
       /// Takes a finished position-to-car map from the caller and stores the reference as the
       /// shared overall table. It writes each known car's Pos into its infoDictionary and then
       /// rebuilds class positions. Later writes by other position methods land in the caller's
       /// object.
       /// </summary>
       public static void UpdatePositionsOverallAbsolut(ConcurrentDictionary<int, int> posDictionary)  //call at 3 Hz call after distance update
            {
            
            overallPosDictionary = posDictionary;
            foreach (var item in overallPosDictionary)
            {
                if (driversDictionary.ContainsKey(item.Value))
                {
                    driversDictionary[item.Value].infoDictionary[KeyShort.Pos] = (new CustomInt(item.Key));
                    
                    
                }

            }
            UpdateClassposition();

        }

        /// <summary>
        /// Updates distances only. For each known car it stores the lap fraction and sets
        /// totalDistanceInPercent to completed laps (laps.Count-1) plus that fraction. For example,
        /// 5 lap entries and 0.42 give 4.42. This total is what race ordering, qualifying
        /// tie-breaks and race gaps compare, so it must run before them.
        /// </summary>
        public static void UpdatePositionsClassAbsolut(ConcurrentDictionary<int, int> posDictionary, ConcurrentDictionary<int, double> lapDistanceInPercentDictionary)  //call at 3 Hz call after distance update
        {
            foreach (int key in lapDistanceInPercentDictionary.Keys)
            {
                if (driversDictionary.ContainsKey(key))
                {
                    driversDictionary[key].lapDistanceInPercent = lapDistanceInPercentDictionary[key];
                    driversDictionary[key].totalDistanceInPercent = driversDictionary[key].laps.Count - 1 + driversDictionary[key].lapDistanceInPercent;
                }

            }
        }

        /// <summary>
        /// Orders every driver by insertion sort. Each driver goes in front of the first listed car
        /// it beats, or at the end if it beats none. Non-disqualified cars beat disqualified ones.
        /// Between cars of equal status, the better best lap by isBetterTime wins, and if neither
        /// has a positive best lap the car with the larger total distance wins. For example, two
        /// cars without times at distances 3.2 and 2.9 are placed in that order.
        /// </summary>
        public static void UpdatePositionsQualyStyle()    //call after distance update                          
        {
            if(driversDictionary == null)
            {
                return;
            }
            if (driversDictionary.Count < 1)
            {
                return;
            }
            List<int> priorityList = new List<int>();  //best car first, starting car ID 1
            int curPosition;
            foreach (int key in driversDictionary.Keys)
            {
               
                bool isQualyEquaivalent = GetDriverIsDisqualified(key);
                bool insertedInList = false;
                for (int i = 0; i < priorityList.Count; i++)
                {
                    bool loopInseret = false;
                    try
                    {
                        // An exception while comparing is counted in catchCount and treated as
                        // "not better", so the driver keeps moving down the list.
                        bool isQualyEquaivalentLoop = GetDriverIsDisqualified(priorityList[i]);
                        // When the statuses differ, the driver is inserted only if the listed car
                        // is the disqualified one, which pushes disqualified cars behind all
                        // others.
                        if (isQualyEquaivalent != isQualyEquaivalentLoop)
                        {
                            if (isQualyEquaivalentLoop)
                            {
                                loopInseret = true;
                            }
                        }
                        else   //may be better if disq or retired isBetter cant be negative but lastLapTme also negative
                        {
                            CustomTimes comparetime = GetBestLaptime(key);
                            CustomTimes comparetimeLoop = GetBestLaptime(priorityList[i]);
                            if (isBetterTime(comparetime, comparetimeLoop, true))
                            {
                                loopInseret = true;
                            }
                            else if (comparetime.totalTimeInMS <= 0 && comparetimeLoop.totalTimeInMS <= 0)   //same lapTimes in priority progress on track
                            {
                                if (driversDictionary[key].totalDistanceInPercent > driversDictionary[priorityList[i]].totalDistanceInPercent)
                                {
                                    loopInseret = true;
                                }
                            }
                        }
                    }
                    catch
                    {
                        catchCount += 1;
                    }

                    if (loopInseret)
                    {

                        priorityList.Insert(i, key);
                        insertedInList = true;
                        break;
                    }
                }
                if (!insertedInList)
                {
                    priorityList.Add(key);  //last item insert at end of list
                }

            }
            // The list index is converted to a 1-based position, so index 0 becomes position 1.
            // Only the player's position is also copied into dataDictionary.
            for (int i = 0; i < priorityList.Count; i++)
            {
                curPosition = i + 1;
                overallPosDictionary[curPosition] = priorityList[i];
                if (!driversDictionary.ContainsKey(priorityList[i]))
                {
                    AddKeyNotFount("driversDictionary", priorityList[i].ToString() + "] @ 3571");
                }
                else
                {
                    driversDictionary[priorityList[i]].infoDictionary[KeyShort.Pos] = (new CustomInt(curPosition));
                }
                if(playerID != null && playerID == priorityList[i])
                {
                    dataDictionary[KeyShort.Pos] = (new CustomInt(curPosition));
                }
                

            }
            UpdateClassposition();
        }
        /// <summary>
        /// Orders cars by totalDistanceInPercent, furthest first. A new car goes before the first
        /// car with a smaller distance, so on equal distance the earlier car stays ahead. Cars
        /// named in absolutPosDict skip the distance sort and are then put at their fixed 1-based
        /// positions.
        /// </summary>
        static List<int> GetcarPosList(Dictionary<int, int> absolutPosDict = null)  //call after distance update                          
        {
            List<int> priorityList = new List<int>();  //best car first, starting car ID 1
            foreach (int key in driversDictionary.Keys)
            {
                if(absolutPosDict != null)
                {
                    if (absolutPosDict.ContainsKey(key))
                    {
                        continue;
                    }
                }
                
                bool insertedInList = false;
                for (int i = 0; i < priorityList.Count; i++)
                {
                    if (!driversDictionary.ContainsKey(priorityList[i]))
                    {
                        AddKeyNotFount("driversDictionary", priorityList[i].ToString() + "] @ 3616");
                        continue;
                    }

                    if (driversDictionary[key].totalDistanceInPercent > driversDictionary[priorityList[i]].totalDistanceInPercent)
                    {
                        priorityList.Insert(i, key);
                        insertedInList = true;
                        break;
                    }
            
                }
                if (!insertedInList)
                {
                    priorityList.Add(key);  //last item insert at end of list
                }

            }
            if (absolutPosDict != null)
            {
                List<int> posList = new List<int>();
                // The fixed cars are first sorted by requested position, ascending, so each insert
                // lands before any later one and does not shift earlier targets. For example,
                // distance order [7,3,5] with fixed {9:1, 2:3} gives [9,7,3,5] and then
                // [9,7,2,3,5].
                foreach (int carID in absolutPosDict.Keys)
                {
                    bool insertedInposList = false;
                    for (int p = 0; p < posList.Count; p++)
                    {
                        if (!absolutPosDict.ContainsKey(posList[p]))
                        {
                            AddKeyNotFount("absolutPosDict", posList[p].ToString() + "] @ 3646");
                            continue;
                        }


                        if (absolutPosDict[carID] < absolutPosDict[posList[p]])
                        {
                            posList.Insert(p, carID);
                            insertedInposList = true;
                            break;
                        }

                    }
                    if (!insertedInposList)
                    {
                        posList.Add(carID);
                    }
                }
                for (int i = 0; i < posList.Count; i++)
                {
                    // List.Insert throws if a requested position minus 1 is greater than the
                    // current list length, so fixed positions must be reachable in ascending
                    // order.
                    priorityList.Insert(absolutPosDict[posList[i]] - 1, posList[i]);
                }
            }
            return priorityList;
            
        }
        /// <summary>
        /// Race-style counterpart of UpdatePositionsQualyStyle. It writes the distance order, with
        /// any fixed positions, into overallPosDictionary and each car's Pos, then rebuilds class
        /// positions. Unlike the qualifying version, it does not copy the player's position into
        /// dataDictionary.
        /// </summary>
        public static void UpdatePositionsRaceStyle(Dictionary<int, int> absolutPosDict = null)    //call after distance update                          
        {
            if(driversDictionary == null)
            {
                return;
            }
            if (driversDictionary.Count < 1)
            {
                return;
            }
            List<int> carPosList = GetcarPosList(absolutPosDict);
            int curPosition;
            for (int c = 0; c < carPosList.Count; c++)
            {
                curPosition = c + 1;
                overallPosDictionary[curPosition] = carPosList[c];
                if (!driversDictionary.ContainsKey(carPosList[c]))
                {
                    AddKeyNotFount("driversDictionary", carPosList[c].ToString() + "] @ 3713");
                }
                else
                {
                    driversDictionary[carPosList[c]].infoDictionary[KeyShort.Pos] = (new CustomInt(curPosition));
                    
                }

            }
            UpdateClassposition();


        }
        
        /// <summary>
        /// Computes gaps from best lap times. Car-side fields in infoDictionary are own lap minus
        /// the other car's lap, while the player's fields in dataDictionary are other lap minus
        /// player lap. For example, with the leader on 90000, P2 on 90400, the player P3 on 90750
        /// and P4 on 91000, the player gets lead -750, ahead -350 and behind +250. A car without a
        /// positive best lap gets none of its gap fields updated.
        /// </summary>
        public static void UpdateGapsQualyStyle()
        {
            if (!overallPosDictionary.ContainsKey(1))
            {
                return;
            }
            if(!driversDictionary.ContainsKey(overallPosDictionary[1]))
            {
                return;
            }
            int carID = overallPosDictionary[1];
            int playerlaptime = GetPlayerBestLaptime().totalTimeInMS;
            int carLaptime = GetBestLaptime(carID).totalTimeInMS;
           
            int deltaTime = 0;
            // The leader's own lead and ahead fields are cleared only when the leader has a valid
            // best lap.
            if (carLaptime > 0)
            {
                driversDictionary[carID].infoDictionary[KeyShort.RTDLead] = new CustomTimes(TimeType.NotValid, 3);
                driversDictionary[carID].infoDictionary[KeyShort.RTDAhead] = new CustomTimes(TimeType.NotValid, 3);


                if (playerlaptime > 0)
                {
                    // If the player is the leader, the player's lead and ahead are cleared and
                    // only the gap to P2 is filled in.
                    if (playerID != null && playerID == carID)
                    {

                        dataDictionary[KeyShort.RTDLead] = new CustomTimes(TimeType.NotValid, 3);
                        dataDictionary[KeyShort.RTDAhead] = new CustomTimes(TimeType.NotValid, 3);
                        //delta to behind
                        if (overallPosDictionary.ContainsKey(2))
                        {
                            int playerAheadLaptimeMS = GetBestLaptime(overallPosDictionary[2]).totalTimeInMS;
                            if (playerAheadLaptimeMS > 0)
                            {
                                int deltatimeAhead = playerAheadLaptimeMS - playerlaptime;
                                dataDictionary[KeyShort.RTDBehind] = new CustomTimes(deltatimeAhead, false, 3);
                            }
                        }

                    }
                    else
                    {
                        deltaTime = carLaptime - playerlaptime;
                        driversDictionary[carID].infoDictionary[KeyShort.RTDPlayer] = new CustomTimes(deltaTime, false, 3);
                        dataDictionary[KeyShort.RTDLead] = new CustomTimes(deltaTime, false, 3);
                    }

                }
            }
            int laptime;
            int pCarID;
            // Walks positions 2 to Count, which assumes positions are numbered without gaps from
            // 1. A missing number is logged and skipped.
            for (int posCount = 2; posCount <= overallPosDictionary.Count; posCount++)
            {
                if (!overallPosDictionary.ContainsKey(posCount))
                {
                    AddKeyNotFount("overallPosDictionary", posCount.ToString() + "] @ 3799");
                    continue;
                }

                carID = overallPosDictionary[posCount];
                if (!driversDictionary.ContainsKey(carID))
                {
                    continue;
                }

                //delta to leader expect leader  
                laptime = GetBestLaptime(carID).totalTimeInMS;
                if (laptime > 0)
                {
                    if (carLaptime > 0)
                    {
                        deltaTime = laptime - carLaptime;
                        driversDictionary[carID].infoDictionary[KeyShort.RTDLead] = new CustomTimes(deltaTime, false, 3);
                    }
                    if (playerlaptime > 0)
                    {
                        deltaTime = laptime - playerlaptime;
                        driversDictionary[carID].infoDictionary[KeyShort.RTDPlayer] = new CustomTimes(deltaTime, false, 3);
                    }
                    //delta to ahead per lap
                    if (overallPosDictionary.ContainsKey(posCount - 1))
                    {
                        pCarID = overallPosDictionary[posCount - 1];
                        int posAheadLaptimeMS = GetBestLaptime(pCarID).totalTimeInMS;
                        if (posAheadLaptimeMS > 0)
                        {
                            int deltatimeAhead = laptime - posAheadLaptimeMS;
                            driversDictionary[carID].infoDictionary[KeyShort.RTDAhead] = new CustomTimes(deltatimeAhead, false, 3);
                            if (playerID != null && carID == playerID)
                            {
                                deltatimeAhead = posAheadLaptimeMS - laptime; //need to overwrite the previousone bevor "earlychecking for -- triggers
                                dataDictionary[KeyShort.RTDAhead] = new CustomTimes(deltatimeAhead, false, 3);
                            }
                        }

                    }

                    // The player's gap to the car behind uses the same other-minus-player sign as
                    // the lead and ahead values.
                    if (playerID != null && carID == playerID && overallPosDictionary.ContainsKey(posCount + 1))
                    {
                        pCarID = overallPosDictionary[posCount + 1];
                        int playerBehindLaptimeMS = GetBestLaptime(pCarID).totalTimeInMS;
                        if (playerBehindLaptimeMS > 0)
                        {
                            int deltatimeAhead = playerBehindLaptimeMS - laptime;
                            dataDictionary[KeyShort.RTDBehind] = new CustomTimes(deltatimeAhead, false, 3);
                        }
                    }


                }


            }
            // Class gaps copy the RTDPlayer values written above, so they are computed last.
            if (playerID != null && driversDictionary.ContainsKey((int)playerID))
            {
                UpdateClassGaps(driversDictionary[(int)playerID].carClassName);
            }
        }
        /// <summary>
        /// Race-style gaps from GetGapRaceSytyle. Each car behind the leader gets its lead and
        /// ahead fields with itself as the first argument. When a player exists, each other car's
        /// RTDPlayer is measured against the player. The player's own lead, ahead and behind in
        /// dataDictionary pass the other car first and the player second. lapStart is passed
        /// through to limit which completed laps are summed.
        /// </summary>
        public static void UpdateGapsRaceStyle(int lapStart = 1)
        {
            if (!overallPosDictionary.ContainsKey(1))
            {
                return;
            }
            if (!driversDictionary.ContainsKey(overallPosDictionary[1]))
            {
                return;
            }
            int leaderID = overallPosDictionary[1];
            // The leader has no car in front, so its lead and ahead fields are always NotValid.
            driversDictionary[leaderID].infoDictionary[KeyShort.RTDAhead] = new CustomTimes(TimeType.NotValid, 3);
            driversDictionary[leaderID].infoDictionary[KeyShort.RTDLead] = new CustomTimes(TimeType.NotValid, 3);
            for (int posCount = 2; posCount <= overallPosDictionary.Count; posCount++)
            {
                if (!overallPosDictionary.ContainsKey(posCount))
                {
                    AddKeyNotFount("overallPosDictionary", posCount.ToString() + "] @ 3908");
                    continue;
                }
                int carID = overallPosDictionary[posCount];
                if (!driversDictionary.ContainsKey(carID))
                {
                    AddKeyNotFount("driversDictionary", carID.ToString() + "] @ 3916");
                    continue;
                }
                driversDictionary[carID].infoDictionary[KeyShort.RTDLead] = GetGapRaceSytyle(carID, leaderID, lapStart);
                if (!overallPosDictionary.ContainsKey(posCount - 1))
                {
                    AddKeyNotFount("overallPosDictionary", (posCount-1).ToString() + "] @ 3925");
                    continue;
                }
                driversDictionary[carID].infoDictionary[KeyShort.RTDAhead] = GetGapRaceSytyle(carID, overallPosDictionary[posCount-1], lapStart);
            }
            if (playerID != null)
            {
                int pID = (int)playerID;

                for (int posCount = 1; posCount <= overallPosDictionary.Count; posCount++)
                {
                    if (!overallPosDictionary.ContainsKey(posCount))
                    {
                        AddKeyNotFount("overallPosDictionary", posCount.ToString() + "] @ 3943");
                        continue;
                    }
                    
                    int carID = overallPosDictionary[posCount];
                    if(!driversDictionary.ContainsKey(carID))
                    {
                        AddKeyNotFount("driversDictionary", carID.ToString() + "] @ 3951");
                        continue;
                    }
                    if (carID == pID)
                    {
                        if (!driversDictionary.ContainsKey(pID))
                        {
                            AddKeyNotFount("driversDictionary", pID.ToString() + "] @ 3960");
                            continue;
                        }
                        // The player's own RTDPlayer field is a gap to itself, so it is cleared.
                        driversDictionary[carID].infoDictionary[KeyShort.RTDPlayer] = new CustomTimes(TimeType.NotValid, 3);

                        if (posCount != 1)
                        {
                            dataDictionary[KeyShort.RTDLead] = GetGapRaceSytyle(leaderID, pID, lapStart);
                            if (overallPosDictionary.ContainsKey(posCount - 1))
                            {
                                dataDictionary[KeyShort.RTDAhead] = GetGapRaceSytyle(overallPosDictionary[posCount - 1], pID, lapStart);
                            }
                            else
                            {
                                dataDictionary[KeyShort.RTDLead] = new CustomTimes(TimeType.NotValid, 3);
                            }
                        }
                        else
                        {
                            dataDictionary[KeyShort.RTDLead] = new CustomTimes(TimeType.NotValid, 3);
                            dataDictionary[KeyShort.RTDAhead] = new CustomTimes(TimeType.NotValid, 3);
                        }
                        if (overallPosDictionary.ContainsKey(posCount + 1))
                        {
                            dataDictionary[KeyShort.RTDBehind] = GetGapRaceSytyle(overallPosDictionary[posCount + 1], pID, lapStart);
                        }
                        else
                        {
                            dataDictionary[KeyShort.RTDBehind] = new CustomTimes(TimeType.NotValid, 3);
                        }
                    }
                    else
                    {
                        driversDictionary[carID].infoDictionary[KeyShort.RTDPlayer] = GetGapRaceSytyle(carID, pID, lapStart);
                    }

                }
            }
            
            if (playerID != null && driversDictionary.ContainsKey((int)playerID)) //must be called after player Gaps
            {
                UpdateClassGaps(driversDictionary[(int)playerID].carClassName);
            }


        }
        /// <summary>
        /// Returns a CustomDouble lap difference when the cars are one lap or more apart, and a
        /// CustomTimes gap in milliseconds otherwise. gapPercent is carTwo's distance minus
        /// carOne's. For example, 12.3 - 10.8 = 1.5 is returned as a lap count. The time gap is
        /// carOne's time minus carTwo's. It is the sum of a current-lap part from lapsData and a
        /// completed-laps part from GetCompletedLapsTotalTime.
        /// </summary>
        public static object GetGapRaceSytyle(int carOneID, int carTwoID, int lapStart)
        {
            if (!driversDictionary.ContainsKey(carOneID))
            {
                AddKeyNotFount("driversDictionary", carOneID.ToString() + "] @ 4058");
                return new CustomTimes(TimeType.NotValid, 2);
            }
            if (!driversDictionary.ContainsKey(carTwoID))
            {
                AddKeyNotFount("driversDictionary", carTwoID.ToString() + "] @ 4064");
                return new CustomTimes(TimeType.NotValid, 2);
            }
            double gapPercent = driversDictionary[carTwoID].totalDistanceInPercent - driversDictionary[carOneID].totalDistanceInPercent;
            
            
            if (gapPercent >= 1 || gapPercent <= -1)
            {
                return new CustomDouble(gapPercent, true, 1);
            }
            int gapTime;
            // minLapCount is the shorter laps list length minus 1. For example, counts 4 and 5
            // give 3.
            int minLapCount = Math.Min(driversDictionary[carOneID].laps.Count, driversDictionary[carTwoID].laps.Count) - 1;  //Shorter LapTable is the MinLapCount with index+
            bool TimeWriteFlag = false;
        
            if (driversDictionary[carOneID].laps.Count == driversDictionary[carTwoID].laps.Count)  //same laps driven
            {
                // With equal lap counts, both cars are compared on row 0 at the smaller written
                // checkpoint index, which both have reached. If either car has written nothing
                // yet, this part is 0.
                if (driversDictionary[carOneID].currentLapIdxWritten == 0 || driversDictionary[carTwoID].currentLapIdxWritten == 0)
                {
                    gapTime = 0;
                }
                else
                {
                    int idx = Math.Min(driversDictionary[carOneID].currentLapIdxWritten, driversDictionary[carTwoID].currentLapIdxWritten);
                    gapTime = driversDictionary[carOneID].lapsData[0][idx] - driversDictionary[carTwoID].lapsData[0][idx];
                    TimeWriteFlag = true;
                }
            }

            else if (driversDictionary[carOneID].laps.Count < driversDictionary[carTwoID].laps.Count)  //carTwoLeads
            {
                // When carTwo has more lap entries, carOne's row 0 is compared with carTwo's row
                // minLapCount+1, both at carOne's latest written index, so the two readings come
                // from the same checkpoint.
                if (driversDictionary[carTwoID].lapsData[(minLapCount + 1)] != null)
                {
                    gapTime = driversDictionary[carOneID].lapsData[0][driversDictionary[carOneID].currentLapIdxWritten]
                        - driversDictionary[carTwoID].lapsData[minLapCount + 1][driversDictionary[carOneID].currentLapIdxWritten];
                    TimeWriteFlag = true;
                }
                else
                {
                    gapTime = 0;
                }

            }
            else if (driversDictionary[carOneID].laps.Count > driversDictionary[carTwoID].laps.Count)   //carOneLeads
            {
                // When carOne has more lap entries, the comparison is mirrored: carOne's row
                // minLapCount+1 is read against carTwo's row 0, both at carTwo's latest written
                // index.
                if (driversDictionary[carOneID].lapsData[(minLapCount + 1)] != null)
                {
                    gapTime = driversDictionary[carOneID].lapsData[minLapCount + 1][driversDictionary[carTwoID].currentLapIdxWritten] //otherwhise inc by one its alway ahead some ms
                        - driversDictionary[carTwoID].lapsData[0][driversDictionary[carTwoID].currentLapIdxWritten];
                    TimeWriteFlag = true;
                }
                else
                {
                    gapTime = 0;
                }

            }

            else   //should nerver happen but jus if not gapTime = 0 to avoid null exeptions
            {
                gapTime = 0;
            }
            // Adds the completed-lap difference from lap lapStart onward. For example, with
            // lapStart 1 and minLapCount 3, laps 1 to 3 are summed for each car, and totals of
            // 272000 and 270500 add +1500.
            if (minLapCount > lapStart - 1)  //add gaptime from laps completed using TotalLapsCompletedTime
            {
                gapTime += GetCompletedLapsTotalTime(carOneID, lapStart, minLapCount - (lapStart - 1)).totalTimeInMS
                    - GetCompletedLapsTotalTime(carTwoID, lapStart, minLapCount - (lapStart - 1)).totalTimeInMS;

                TimeWriteFlag = true;
            }
            // NotValid is returned only when neither the current-lap part nor the completed-laps
            // part produced a value.
            if (TimeWriteFlag)
            {
                return new CustomTimes(gapTime, false, 2);
            }
            else
            {
                return new CustomTimes(TimeType.NotValid, 2);
            }
        }
        /// <summary>
        /// Fills the player's class gaps in dataDictionary by copying the RTDPlayer values of
        /// class-mates at class position 1, position minus 1 and position plus 1. It therefore
        /// depends on the overall gap methods having run first. It also needs ClassPos, which
        /// UpdateClassposition writes only when there is more than one class.
        /// </summary>
        public static void UpdateClassGaps(string className)
        {

            if(className == null || className == "")
            {
                return;
            }
            if (!classPosDictionary.ContainsKey(className))
            {
                return;
            }
            if(playerID == null)
            {
                return;
            }
            int pID = (int)playerID;
            if (!driversDictionary[pID].infoDictionary.ContainsKey(KeyShort.ClassPos))
            {
                return;
            }
            if (!driversDictionary.ContainsKey(pID))
            {
                AddKeyNotFount("driversDictionary", pID.ToString() + "] @ 4164");
                return;
            }
            if(!driversDictionary[pID].infoDictionary.ContainsKey(KeyShort.ClassPos))
            {
                return;
            }
            object obj = driversDictionary[pID].infoDictionary[KeyShort.ClassPos];
            
            if(obj == null)
            {
                return;
            }
            // Only a CustomInt class position is accepted; any other stored type ends the update.
            if(obj.GetType() != typeof(CustomInt))
            {
                return;
            }
            CustomInt classPos = (CustomInt)obj;
            //wheel 1 pID <= 1
            if (classPos.val <= 1)
            {
                AddorUpdate_DataDictionary(KeyShort.ClassRTDLead, new CustomTimes(0, false,3, true, TimeType.None));
            
            }
            else if (classPosDictionary[className].ContainsKey(1))
            {
                int carID = classPosDictionary[className][1];
                if (!driversDictionary.ContainsKey(carID))
                {
                    AddKeyNotFount("driversDictionary", carID.ToString() + "] @ 4195");
                }
                else if (driversDictionary[carID].infoDictionary.ContainsKey(KeyShort.RTDPlayer))
                {
                    
                    object obj2 = driversDictionary[carID].infoDictionary[KeyShort.RTDPlayer];
                    AddorUpdate_DataDictionary(KeyShort.ClassRTDLead, obj2);
          
                }
                

            }
            
            //wheel 2 

            if(classPosDictionary[className].ContainsKey(classPos.val - 1))
            {
                int carID = classPosDictionary[className][classPos.val - 1];
                if(!driversDictionary.ContainsKey(carID))
                {
                    AddKeyNotFount("driversDictionary", carID.ToString() + "] @ 4213");
                }
                else if (driversDictionary[carID].infoDictionary.ContainsKey(KeyShort.RTDPlayer))
                {
                    object obj2 = driversDictionary[carID].infoDictionary[KeyShort.RTDPlayer];
                    AddorUpdate_DataDictionary(KeyShort.ClassRTDAhead, obj2);
                    
                }
            }
            else
            {
                AddorUpdate_DataDictionary(KeyShort.ClassRTDAhead, new CustomTimes(0, false, 3, true, TimeType.None));
            }
            if (classPosDictionary[className].ContainsKey(classPos.val + 1))
            {
                int carID = classPosDictionary[className][classPos.val + 1];
                if (!driversDictionary.ContainsKey(carID))
                {
                    AddKeyNotFount("driversDictionary", carID.ToString() + "] @ 4235");
                    return;
                }
                if (driversDictionary[carID].infoDictionary.ContainsKey(KeyShort.RTDPlayer))
                {
                    object obj2 = driversDictionary[carID].infoDictionary[KeyShort.RTDPlayer];
                    AddorUpdate_DataDictionary(KeyShort.ClassRTDBehind, obj2);
                    
                }
            }
            else
            {
                AddorUpdate_DataDictionary(KeyShort.ClassRTDBehind, new CustomTimes(0,false,3,true, TimeType.None));
            }
        }

        /// <summary>
        /// Stores the sum of every lap from index 1 to the last entry, since 0 laps means "up to
        /// the end", on the driver. Unknown drivers are only logged.
        /// </summary>
        public static void UpdateTotalLapsCompletedTime(int driverID)   //update after Lap Start / End Is called
        {
            if (!driversDictionary.ContainsKey(driverID))
            {
                AddKeyNotFount("driversDictionary", driverID.ToString() + "] @ 4465");
            }
            else
            {
                driversDictionary[driverID].totalLapsCompletedTime = GetCompletedLapsTotalTime(driverID, 1, 0);
            }

        }
        /// <summary>
        /// Sums laps from fromLapNumber for numberOfLaps entries. A count of zero or less, or one
        /// that runs past the list, is clamped to the end of laps. A start at or beyond laps.Count
        /// gives NoLapData, and a negative start is raised to 0. For example, times [0, 91000, 0,
        /// 90500] from 1 with count 0 sum indexes 1 to 3 to 181500 and set the loss flag.
        /// </summary>
        public static CustomTimes GetCompletedLapsTotalTime(int driverID, int fromLapNumber = 1, int numberOfLaps = 0)
        {
           
            
            if (!driversDictionary.ContainsKey(driverID))
            {
                return new CustomTimes(TimeType.NoLapData, 3);
            }
            if (fromLapNumber >= driversDictionary[driverID].laps.Count)
            {
                return new CustomTimes(TimeType.NoLapData, 3);
            }
            if (fromLapNumber < 0)
            {
                fromLapNumber = 0;
            }

            int toLap = fromLapNumber + numberOfLaps;
            if (toLap > driversDictionary[driverID].laps.Count || numberOfLaps <= 0)
            {
                toLap = driversDictionary[driverID].laps.Count;
            }
            int lapsTime = 0;
            bool timeloss = false;
            for (int i = fromLapNumber; i < toLap; i++)
            {
                
                // Non-positive lap times are left out of the sum and set the timeloss flag, which
                // is passed as the result's second constructor argument.
                if (driversDictionary[driverID].laps[i].time.totalTimeInMS <= 0)
                {
                    timeloss = true;
                }
                else
                {
                    lapsTime += driversDictionary[driverID].laps[i].time.totalTimeInMS;
                }

            }
            // A finished driver's positive time penalty is added on every call, including the
            // partial ranges summed by GetGapRaceSytyle.
            if (driversDictionary[driverID].isFinished && driversDictionary[driverID].TimePenalty.totalTimeInMS > 0)
            {
                lapsTime += driversDictionary[driverID].TimePenalty.totalTimeInMS;
            }
            return new CustomTimes(lapsTime, timeloss, 3, false, TimeType.NoLapData);
        }
    }
}
