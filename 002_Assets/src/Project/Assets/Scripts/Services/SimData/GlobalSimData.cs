/*
 * Reads and updates the static simulator-telemetry state of GlobalSimData. It covers per-driver
 * lookups in driversDictionary and keyed per-driver tables for info, colors, last-changed times
 * and deltas. It reshapes sector, lap and lap-distance arrays when the sector count or track
 * length changes. It also converts RPM, gear, speed, temperature, pressure and fuel readings into
 * the selected display units before writing them to dataDictionary. The methods share static
 * fields, so the unit setters (ChangeSpeedUnit, ChangeTemperatureUnit, ChangePressureUnit,
 * SetOriginalFuelUnit, ChangeFuelDisplayUnit) decide how later Update calls convert their input.
 * Fuel statistics come from ResetFuel followed by repeated UpdateFuel calls, which build up a
 * consumption average across laps.
 */
using Race_Hub_Scripts.Services.Helpers;
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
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
        /// Returns the driver's inSector value. An unknown driver ID is reported through
        /// AddKeyNotFount with a tag string and yields 0.
        /// </summary>
        public static int GetDriversInSector(int driverID)
        {
            if (driversDictionary.ContainsKey(driverID))
            {
                return driversDictionary[driverID].inSector;
            }
            AddKeyNotFount(nameof(driversDictionary), driverID + "] @ 894");
            return 0;
        }
        /// <summary>
        /// Returns the driver's sectorCompleted value. For an unknown driver it logs through
        /// AddKeyNotFount and returns -1 instead of 0.
        /// </summary>
        public static int GetDriversSectorCompleted(int driverID)
        {
            if (driversDictionary.ContainsKey(driverID))
            {
                return driversDictionary[driverID].sectorCompleted;
            }
            AddKeyNotFount(nameof(driversDictionary), driverID + "] @ 905");
            return -1;
        }
        /// <summary>
        /// Returns the driver's lapDistanceInPercent. An unknown driver is logged and yields -1.0,
        /// which is a negative sentinel that real progress values do not use.
        /// </summary>
        public static double GetDriversLapDistanceInPercent(int driverID)
        {
            if (driversDictionary.ContainsKey(driverID))
            {
                return driversDictionary[driverID].lapDistanceInPercent;
            }
            AddKeyNotFount(nameof(driversDictionary), driverID + "] @ 1161");
            return -1.0;
        }
        #region added late stuff
        /// <summary>
        /// Player shortcut: with no playerID it returns null, otherwise it delegates to
        /// GetValue_Drivers_InfoDict with the player's ID, so the same key filter and connection
        /// check apply.
        /// </summary>
        public static object GetValue_Player_InfoDict(KeyShort key)
        {
            if (playerID == null) return null;
            return GetValue_Drivers_InfoDict((int)playerID, key);
        }
        /// <summary>
        /// Stores an arbitrary object under a key in the driver's infoDictionary and returns
        /// whether anything was written. It rejects unknown drivers, null values, keys outside
        /// 1..703, and keys in 396..699. Before storing the value, it asks GetInvalidTuple for a
        /// companion entry. When one comes back, that entry's key gets the tuple's bool written
        /// first, so both entries are updated in the same call.
        /// </summary>
        public static bool AddorUpdate_Drivers_InfoDict(int driverID, KeyShort key, object val)
        {
            if (!driversDictionary.ContainsKey(driverID)) return false;
            if (val == null) return false;
            // This range filter (accept 1..703, then exclude 396..699) is repeated in every keyed
            // accessor and converter below. Changing it in one place without the others makes
            // reads and writes disagree on which keys exist.
            if ((int)key <= 0 || (int)key >= 704) return false;
            if ((int)key >= 396 && (int)key <= 699) return false;
            Tuple<KeyShort, bool> invalidTuple = GetInvalidTuple(key, val);
            if (invalidTuple is not null)
            {
                driversDictionary[driverID].infoDictionary[invalidTuple.Item1] = invalidTuple.Item2;
            }
            driversDictionary[driverID].infoDictionary[key] = val;
            return true;
        }
        /// <summary>
        /// Reads an info value for a driver. The driver must exist in driversDictionary even when
        /// not connected. While disconnected, the value is taken from entry 0 of
        /// driversDictionaryDefault instead of the driver's own table, so every driver shows the
        /// same default data. A key that is missing from the chosen table yields null, because
        /// TryGetValue leaves the out value at its default.
        /// </summary>
        public static object GetValue_Drivers_InfoDict(int driverID, KeyShort key)
        {
            if (!driversDictionary.ContainsKey(driverID)) return null;
            if ((int)key <= 0 || (int)key >= 704) return null;
            if ((int)key >= 396 && (int)key <= 699) return null;
            object val;
            if (GlobalData.ConnectionInfo == ConnectionState.Connected)
            {
                driversDictionary[driverID].infoDictionary.TryGetValue(key, out val);
            }
            else
            {
                driversDictionaryDefault[0].infoDictionary.TryGetValue(key, out val);
            }
            return val;
        }
        /// <summary>
        /// Writes a color style for a driver key. The style's integer value must lie in 0..998 and
        /// the key must pass the shared key filter; otherwise it returns false and nothing changes.
        /// An existing entry is overwritten.
        /// </summary>
        public static bool AddorUpdate_Drivers_ColorDictionary(int driverID, KeyShort key, ColorStyleNamesDisplay val)
        {
            if (!driversDictionary.ContainsKey(driverID)) return false;
            if ((int)val < 0 || (int)val >= 999) return false;
            if ((int)key <= 0 || (int)key >= 704) return false;
            if ((int)key >= 396 && (int)key <= 699) return false;

            driversDictionary[driverID].colorDictionary[key] = val;
            return true;
        }
        /// <summary>
        /// Player variant of the color lookup. ColorStyleNamesDisplay.NONE is returned when there
        /// is no playerID, matching the not-found result of the driver version.
        /// </summary>
        public static ColorStyleNamesDisplay GetValue_Player_ColorDictionary(KeyShort key)
        {
            if (playerID == null) return ColorStyleNamesDisplay.NONE;
            return GetValue_Drivers_ColorDictionary((int)playerID, key);
        }
        /// <summary>
        /// Returns ColorStyleNamesDisplay.NONE for an unknown driver, a filtered key, or a key with
        /// no stored color. Callers therefore cannot tell "never set" from "explicitly set to
        /// NONE".
        /// </summary>
        public static ColorStyleNamesDisplay GetValue_Drivers_ColorDictionary(int driverID, KeyShort key)
        {
            if (!driversDictionary.ContainsKey(driverID)) return ColorStyleNamesDisplay.NONE;
            if ((int)key <= 0 || (int)key >= 704) return ColorStyleNamesDisplay.NONE;
            if ((int)key >= 396 && (int)key <= 699) return ColorStyleNamesDisplay.NONE;

            ColorStyleNamesDisplay value;
            if (!driversDictionary[driverID].colorDictionary.TryGetValue(key, out value)) return ColorStyleNamesDisplay.NONE;
            return value;
        }
        /// <summary>
        /// Player variant: null when playerID is unset, else the driver lookup below.
        /// </summary>
        public static DateTime? GetValue_Player_LastChangedDictionary(KeyShort key)
        {
            if (playerID == null) return null;
            return GetValue_Drivers_LastChangedDictionary((int)playerID, key);
        }
        /// <summary>
        /// Returns when a driver's key was last changed, or null if the driver, the key filter or
        /// the stored entry is missing. Nothing in this file writes lastChangedDictionary; it is
        /// only read here.
        /// </summary>
        public static DateTime? GetValue_Drivers_LastChangedDictionary(int driverID, KeyShort key)
        {
            if (!driversDictionary.ContainsKey(driverID)) return null;
            if ((int)key <= 0 || (int)key >= 704) return null;
            if ((int)key >= 396 && (int)key <= 699) return null;

            DateTime value;
            if (!driversDictionary[driverID].lastChangedDictionary.TryGetValue(key, out value)) return null;
            return value;
        }
        /// <summary>
        /// Overwrites the delta time stored for a driver key, after the same driver and key checks
        /// as the other writers. Unlike the info writer, it has no null check on the value.
        /// </summary>
        public static bool AddorUpdate_Drivers_DeltaDictionary(int driverID, KeyShort key, CustomTimes val)
        {
            if (!driversDictionary.ContainsKey(driverID)) return false;
            if ((int)key <= 0 || (int)key >= 704) return false;
            if ((int)key >= 396 && (int)key <= 699) return false;

            driversDictionary[driverID].deltaDictionary[key] = val;
            return true;
        }
        /// <summary>
        /// Player variant of the delta lookup; null when playerID is unset.
        /// </summary>
        public static CustomTimes? GetValue_Player_DeltaDictionary(KeyShort key)
        {
            if (playerID == null) return null;
            return GetValue_Drivers_DeltaDictionary((int)playerID, key);
        }
        /// <summary>
        /// Returns the stored CustomTimes for the driver key, or null when the driver, key filter
        /// or entry is missing.
        /// </summary>
        public static CustomTimes? GetValue_Drivers_DeltaDictionary(int driverID, KeyShort key)
        {
            if (!driversDictionary.ContainsKey(driverID)) return null;
            if ((int)key <= 0 || (int)key >= 704) return null;
            if ((int)key >= 396 && (int)key <= 699) return null;

            CustomTimes value;
            if (!driversDictionary[driverID].deltaDictionary.TryGetValue(key, out value)) return null;
            return value;
        }
        #endregion
        #region protected Main Update methods
        /// <summary>
        /// Changes track sectors to desired number. Sectors are kind of persistent because if some data breaks they are hard to rebuild.
        /// Was examined and likely made persistent for two reasons:
        /// 1. API-Resets/Update functions need to persistantly store the numbers. There data lossy-ness is their problem. They can only
        ///    call update functions and the sector data should still stay.
        /// 2. Similarely because they store private values themselfes, we also need functions to reset this data, but which uses the same math.
        /// </summary>
        /// <param name="numberOfSectors">desired number of sectors (must like greater than 0)</param>
        public static void ChangeSectorCount(int numberOfSectors)
        {
            // A non-positive count, or the current count, leaves every structure untouched. This
            // also means the first call can never set a count of zero.
            if (numberOfSectors <= 0 || numberOfSectors == sectorCount) return;

            // lessSectors is the number of sector slots that survive the change. It is used to
            // copy per-lap sector times, so going from 3 to 2 keeps sectors 0 and 1, and going
            // from 2 to 3 keeps 0 and 1 and leaves sector 2 at the Lap default.
            int lessSectors = Math.Min(numberOfSectors, sectorCount);

            //update session best records objects. (no need to update their values since default is INT_MAX)
            List<SessionBestObject>[] newSessionBestSectorsObj = new List<SessionBestObject>[numberOfSectors];
            // The kept session-best lists are carried over as the same list objects, not copied.
            // Added sectors get fresh empty lists, and when shrinking, the trailing lists are
            // simply left out.
            for (int i = 0; i < numberOfSectors; i++) //generic case for new + increased number of sectors
            {
                if (i < sectorCount)
                {
                    newSessionBestSectorsObj[i] = sessionBestSectorsObj[i];
                }
                else
                {
                    newSessionBestSectorsObj[i] = new List<SessionBestObject>();
                }
            }

            ConcurrentDictionary<string, List<SessionBestObject>[]> newClassBestSectorsObjDictionary = new ConcurrentDictionary<string, List<SessionBestObject>[]>();
            // Rebuilds the per-class best-sector arrays in the same way, one entry per class key.
            // The result goes into a new dictionary that replaces the old one only at the end of
            // the method.
            foreach (string key in classBestSectorsObjDictionary.Keys)
            {
                if (!classBestSectorsObjDictionary.ContainsKey(key))
                {
                    AddKeyNotFount("classBestSectorsObjDictionary", key + "] @ 1140");
                    continue;
                }
                List<SessionBestObject>[] newClassBestSectorsObjDictionaryArr = new List<SessionBestObject>[numberOfSectors];
                for (int j = 0; j < numberOfSectors; j++) //generic case for new + increased number of sectors
                {
                    if (j < sectorCount)
                    {
                        newClassBestSectorsObjDictionaryArr[j] = classBestSectorsObjDictionary[key][j];
                    }
                    else
                    {
                        newClassBestSectorsObjDictionaryArr[j] = new List<SessionBestObject>();
                    }
                }

                newClassBestSectorsObjDictionary[key] = newClassBestSectorsObjDictionaryArr;
            }

            // Builds the personal-best lap and its parallel arrays at the new length. The lap time
            // is kept. Old sectors are copied up to the old count, and added sectors get -1 for
            // lap number and start index, while their times and sector data stay at the array
            // defaults.
            Lap newPersonalBestLap = new Lap(numberOfSectors);
            newPersonalBestLap.time = personalBestLap.time; //default is int.MaxValue
            int[] newPersonalBestSectorsLapNum = new int[numberOfSectors];
            CustomTimes[] newPersonalBestSectors = new CustomTimes[numberOfSectors];
            int[] newSectorStartIndex = new int[numberOfSectors];
            PersonalBestData.PB_SectorDataObject[] newPersonalBestSectorData = new PersonalBestData.PB_SectorDataObject[numberOfSectors];
            for (int i = 0; i < numberOfSectors; i++) //setup for updating Data
            {
                if (i < sectorCount)
                {
                    newPersonalBestSectorsLapNum[i] = personalBestSectorsLapNum[i];
                    newPersonalBestSectors[i] = personalBestSectors[i];
                    newPersonalBestLap.sectors[i] = personalBestLap.sectors[i];

                    newPersonalBestSectorData[i] = personalBestSectorsData[i];
                    newSectorStartIndex[i] = sectorStartIndex[i];
                }
                else //new + if sectors increased
                {
                    newPersonalBestSectorsLapNum[i] = -1;
                    newSectorStartIndex[i] = -1;
                }
            }

            // When shrinking, sectorCount is lowered here so the driver loop below uses the
            // smaller count in its i < sectorCount test. When growing, it stays at the old value
            // until the end. Either way the loop copies exactly lessSectors best-sector lists per
            // driver and creates new lists for the rest.
            if(sectorCount > numberOfSectors) //sector count will get updated in following foreach if sector decreases
            {
                sectorCount = numberOfSectors;
                AddorUpdate_DataDictionary(KeyShort.SectorCount, sectorCount);
            }   //if sectors increases sectorCount get updated in function end

            // Each driver gets resized best-sector lap-number lists and rebuilt laps. The laps and
            // lapsColor lists are walked in parallel by the same index, so lapsColor must have at
            // least as many entries as laps.
            foreach (KeyValuePair<int, DriverRH> driver in driversDictionary)
            {
                List<int>[] driversNewBestSectorsLapNums = new List<int>[numberOfSectors];
                for (int i = 0; i < numberOfSectors; i++) //setup for updating Data
                {
                    if (i < sectorCount)
                    {
                        driversNewBestSectorsLapNums[i] = driver.Value.bestSectorsLapNums[i];
                    }
                    else //new + if sectors increased
                    {
                        driversNewBestSectorsLapNums[i] = new List<int>();
                    }
                }




                List<Lap> driversNewLaps = new List<Lap>();
                List<LapColors> driversNewLapColors = new List<LapColors>();
                for (int i = 0; i < driver.Value.laps.Count; i++)
                {
                    // Every lap is replaced by a new Lap and LapColors sized for the new count,
                    // keeping the lap time and the surviving sector values.
                    Lap l = new Lap(numberOfSectors);
                    l.time = driver.Value.laps[i].time;
                    LapColors lc = new LapColors(numberOfSectors);
                    lc.time = driver.Value.lapsColor[i].time;
                    //since sectors are 0 based we can iterate "normally" for shrinking, extending count or not changing it
                    for (int j = 0; j < lessSectors; j++)
                    {
                        l.sectors[j] = driver.Value.laps[i].sectors[j];
                        lc.sectors[j] = driver.Value.lapsColor[i].sectors[j];
                    }

                    driversNewLaps.Add(l);
                    driversNewLapColors.Add(lc);
                }

                driver.Value.laps = driversNewLaps;
                driver.Value.lapsColor = driversNewLapColors;
                driver.Value.bestSectorsLapNums = driversNewBestSectorsLapNums;
            }


            // All shared arrays are swapped in only after every driver has been rebuilt.
            // sectorCount is then set, stored in the data dictionary, and pushed through
            // dataChangedDict so listeners see the new count.
            classBestSectorsObjDictionary = newClassBestSectorsObjDictionary;
            sessionBestSectorsObj = newSessionBestSectorsObj;
            personalBestSectorsLapNum = newPersonalBestSectorsLapNum;
            personalBestSectors = newPersonalBestSectors;
            personalBestLap = newPersonalBestLap;

            personalBestSectorsData = newPersonalBestSectorData;
            sectorStartIndex = newSectorStartIndex;

            sectorCount = numberOfSectors;
            AddorUpdate_DataDictionary(KeyShort.SectorCount, sectorCount);

            //push data
            dataChangedDict[KeyShort.SectorCount] = sectorCount;
        }
        /// <summary>
        /// Track length is also persistent because its history is changed if it resets (trackLength 0 works for drivers sectorData, but not personalBest)
        /// This also allows spectaing while an app is already launched. (API locks app start until track length is defined)
        /// Length values only passes driver distance which will allways be below 2 billion, thus no replaceable int usage needed
        /// </summary>
        /// <param name="trackLength">new track length in meters</param>
        public static void ChangeTrackLength(double trackLength)
        {
            // Zero or negative lengths are ignored, so existing lap-distance arrays keep their
            // size.
            if (trackLength <= 0)
            {
                return;
            }
            //update drivers data
            foreach (int driverID in driversDictionary.Keys)
            {
                if (!driversDictionary.ContainsKey(driverID))
                {
                    AddKeyNotFount(nameof(driversDictionary), driverID + "] @ 1267");
                    continue;
                }
                // Slot count is the track length divided by the driver's lapsDataResolution,
                // truncated toward zero. For example, 5000 m at a resolution of 10 gives 500
                // slots. Each stored lap array is reallocated to that size, the first min(old,
                // new) entries are copied, and any added slots stay 0.
                int newResolution = (int)(trackLength / driversDictionary[driverID].lapsDataResolution); //newResolution is rounded down -> array might be to small
                for (int i = 0; i < driversDictionary[driverID].lapsData.Count; i++)
                {
                    int[] newDriversLapData = new int[newResolution];
                    int lowestResolution = Math.Min(newResolution, driversDictionary[driverID].lapsData[i].Length); //avoid rounding issues and unneccessary overlapps
                    for (int j = 0; j < lowestResolution; j++)
                    {
                        newDriversLapData[j] = driversDictionary[driverID].lapsData[i][j];
                    }

                    driversDictionary[driverID].lapsData[i] = newDriversLapData;
                }
            }

            //update personalBest data
            if (personalBestData is not null)
            {
                // The personal-best timing array is resized with the same formula and copy rule,
                // but only when its length actually differs. A null personalBestData is skipped.
                int newResolution = (int)(trackLength / personalBestData.resolution); //newResolution is rounded down -> array might be to small
                int lowestResolution = Math.Min(newResolution, personalBestData.timesInMS.Length); //avoid rounding issues and unneccessary overlapps
                if (personalBestData.timesInMS.Length != newResolution)
                {
                    int[] newPersonalBestLapData = new int[newResolution];
                    for (int i = 0; i < lowestResolution; i++)
                    {
                        newPersonalBestLapData[i] = personalBestData.timesInMS[i];
                    }

                    personalBestData.timesInMS = newPersonalBestLapData;
                }
            }
        }
        //laps
        /// <summary>
        /// USES DATAINFO.LAPS OVERRIDE
        /// Needs to be called once after laps where changed, took too long to check when we should call it
        /// </summary>
        /// <param name="driverID"></param>
        public static void SetLapDurationString(int driverID)
        {
            if (!driversDictionary.ContainsKey(driverID))
            {
                AddKeyNotFount(nameof(driversDictionary), driverID + "] @ 1477");
                return;
            }
            if (raceLength.lapDuration > 0)
            {
                driversDictionary[driverID].infoDictionary[KeyShort.Laps] = driversDictionary[driverID].laps.Count + "/" + raceLength.lapDuration;
            }
            else if (totalLaps > 0 && driverID == playerID)
            {
                driversDictionary[driverID].infoDictionary[KeyShort.Laps] = driversDictionary[driverID].laps.Count + "/" + totalLaps;
            }
            else
            {
                driversDictionary[driverID].infoDictionary[KeyShort.Laps] = driversDictionary[driverID].laps.Count + "/--";
            }
        }
        /// <summary>
        /// Returns only the suffix part ("/20" or "/--"). Unlike SetLapDurationString, it never
        /// falls back to totalLaps.
        /// </summary>
        public static string GetLapDurationString()
        {
            if (raceLength.lapDuration > 0)
            {
                return "/" + raceLength.lapDuration;
            }

            return "/--";
        }
        //RPM
        public static int GetMaxRPM()
        {
            return Convert.ToInt32(currentMaxRPM);
        }
        /// <summary>
        /// Values above 1,000,000 are first zeroed, then anything below 500 is raised to 500 and
        /// pushMaxRpm is set. For example, 2,000,000 becomes 500 with pushMaxRpm true. That flag
        /// lets UpdateRPM keep raising the maximum from observed revs; a real value of 500 or more
        /// clears the flag.
        /// </summary>
        public static void SetMaxRPM(double maxRPM)
        {
            //if it's less than threshhold (500) and only our ERROR_VAL, we use our own measurements of the highest rev
            //this will not update engine data later
            if (maxRPM > 1000000)
            {
                maxRPM = 0.0;
            }
            if (maxRPM < 500)
            {
                maxRPM = 500.0;
                pushMaxRpm = true;
            }
            else
            {
                pushMaxRpm = false;
            }

            currentMaxRPM = maxRPM;

            //push data
            dataDictionary[KeyShort.RpmMax] = currentMaxRPM;
            dataChangedDict[KeyShort.RpmMax] = currentMaxRPM;
        }
        /// <summary>
        /// When pushMaxRpm is set or the caller has no reported maximum, any reading above
        /// currentMaxRPM and below 1,000,000 becomes the new maximum and is pushed, and the method
        /// then returns true. The RPM and the RPM_Bar ratio (rpm / currentMaxRPM) are written on
        /// every call. For example, 6000 rpm with a maximum of 8000 gives a bar of 0.75.
        /// </summary>
        public static bool UpdateRPM(double rpm, bool hasMaxRPM = false) //RPMrevLimit my be same as current max
        {
            bool newMax = false;
            if (pushMaxRpm || !hasMaxRPM) //redline not precisly sent by game
            {
                if (rpm > currentMaxRPM)
                {
                    if (rpm < 1000000)
                    {
                        currentMaxRPM = rpm;

                        //push data
                        dataDictionary[KeyShort.RpmMax] = currentMaxRPM;
                        dataChangedDict[KeyShort.RpmMax] = currentMaxRPM;
                        newMax = true;
                    }
                }
            }

            AddorUpdate_DataDictionary(KeyShort.RPM, new CustomInt(Convert.ToInt32(rpm), false));
            AddorUpdate_DataDictionary(KeyShort.RPM_Bar, new CustomDouble(rpm / currentMaxRPM, false, 3));
            return newMax;
        }
        //Gear
        public static int GetMaxGear()
        {
            return currentMaxGear;
        }
        //send isnt needed because once every frame calls update (which wont send), update also updates currentGear (which send uses)
        public static int GetGear()
        {
            return currentGear;
        }
        /// <summary>
        /// Values below 1 are raised to 1, and values above 100 are ignored without raising the
        /// event. Only OnMaxGearChangedEvent is called here; nothing in this file assigns
        /// currentMaxGear directly.
        /// </summary>
        public static void SetMaxGear(int MaxGear)
        {
            if (MaxGear < 1)
            {
                MaxGear = 1;
            }
            if (MaxGear > 100)
            {
                return;
            }

            //push data
            OnMaxGearChangedEvent(MaxGear);
        }
        /// <summary>
        /// Builds the gear text. A non-empty gearString is used as given, except that "D" with a
        /// positive gear becomes "D3" and similar. Without a string, 0 shows "N", negatives show
        /// "R", and positives show their number. When the gear exceeds currentMaxGear and is below
        /// 100, the max-gear event is raised and true is returned.
        /// </summary>
        public static bool UpdateGear(int gear, string gearString = "")
        {
            if (gearString != "")
            {
                if (gearString == "D" && gear > 0)
                {
                    dataDictionary[KeyShort.Gear] = gearString + gear;
                }
                else
                {
                    dataDictionary[KeyShort.Gear] = gearString;
                }
            }
            else
            {
                if (gear == 0)
                {
                    dataDictionary[KeyShort.Gear] = "N";
                }
                else if (gear < 0)
                {
                    dataDictionary[KeyShort.Gear] = "R";
                }
                else
                {
                    dataDictionary[KeyShort.Gear] = gear.ToString();
                }
            }

            currentGear = gear;
            if (gear > currentMaxGear && gear < 100)
            {
                OnMaxGearChangedEvent(gear);
                return true;
            }
            return false;
        }
        #region Unit (dataDictionary update functions)
        //update
        public static bool ChangeSpeedUnit(Unit_Speed unit)
        {
            if ((int)unit <= 0 || (int)unit >= 3) return false;
            speedUnit = unit;
            AddorUpdate_DataDictionary(KeyShort.Unit_SPD, speedUnit.ToString());
            return true;
        }
        public static bool ChangeTemperatureUnit(Unit_Temperature unit)
        {
            // Same rule as speed: values 1..2 are accepted and the name is stored under Unit_Temp.
            if ((int)unit <= 0 || (int)unit >= 3) return false;
            temperatureUnit = unit;
            AddorUpdate_DataDictionary(KeyShort.Unit_Temp, temperatureUnit.ToString());
            return true;
        }
        public static bool ChangePressureUnit(Unit_Pressure unit)
        {
            // Pressure and fuel units accept values 1..3, matching the three-way conversions in
            // UpdatePressure and UpdateFuelDisplayValues.
            if ((int)unit <= 0 || (int)unit >= 4) return false;
            pressureUnit = unit;
            AddorUpdate_DataDictionary(KeyShort.Unit_Press, pressureUnit.ToString());
            return true;
        }
        /// <summary>
        /// Needs to be called at start + if weight or unit change
        /// </summary>
        /// <param name="unit"></param>
        /// <param name="weightPerLiter"></param>
        public static void SetOriginalFuelUnit(Unit_Fuel unit, double weightPerLiter = 0.75)
        {
            if ((int)unit <= 0 || (int)unit >= 4) return;
            fuelWeightperLiter = weightPerLiter;
            fuelWeightperGallon = fuelWeightperLiter * 3.785411784;
            originalFuelUnit = unit;
        }
        /// <summary>
        /// Selects the unit fuel values are shown in. The source unit is set separately by
        /// SetOriginalFuelUnit, and the two are compared on every fuel update.
        /// </summary>
        public static bool ChangeFuelDisplayUnit(Unit_Fuel unit)
        {
            if ((int)unit <= 0 || (int)unit >= 4) return false;
            fuelDisplayUnit = unit;
            AddorUpdate_DataDictionary(KeyShort.Unit_Fuel, fuelDisplayUnit.ToString());
            return true;
        }
        //get
        public static Unit_Speed GetSpeedUnit()
        {
            return speedUnit;
        }
        public static Unit_Temperature GetTemperatureUnit()
        {
            return temperatureUnit;
        }
        public static Unit_Pressure GetPressureUnit()
        {
            return pressureUnit;
        }
        public static Unit_Fuel GetFuelDisplayUnit()
        {
            return fuelDisplayUnit;
        }
        public static double GetFuelWeightperLiter()
        {
            return fuelWeightperLiter;
        }
        public static double GetFuelWeightperGallon()
        {
            return fuelWeightperGallon;
        }
        #endregion
        #region Values (dataDictionary update functions)
        //Speed
        public static void UpdateSpeedMeterPerSecond(double meterPerSecond)
        {
            // Converts m/s to the display unit: multiply by 3.6 for km/h or by 2.236936 for mph.
            // For example, 50 m/s shows as 180 or about 111.8. Any unit other than KPH is treated
            // as miles per hour.
            if (speedUnit == Unit_Speed.KPH)
            {
                AddorUpdate_DataDictionary(KeyShort.SPD, new CustomDouble(meterPerSecond * 3.6, false, 0));
            }
            else
            {
                AddorUpdate_DataDictionary(KeyShort.SPD, new CustomDouble(meterPerSecond * 2.236936, false, 0));
            }
            UpdateCurrentMaxSpeed();
        }
        /// <summary>
        /// km/h is shown unchanged or divided by 1.609344 for mph, so 160.9344 km/h shows as 100.
        /// </summary>
        public static void UpdateSpeedKPH(double kph)
        {
            if (speedUnit == Unit_Speed.KPH)
            {
                AddorUpdate_DataDictionary(KeyShort.SPD, new CustomDouble(kph, false, 0));
            }
            else
            {
                AddorUpdate_DataDictionary(KeyShort.SPD, new CustomDouble(kph / 1.609344, false, 0));
            }
            UpdateCurrentMaxSpeed();
        }
        /// <summary>
        /// mph is multiplied by 1.609344 for km/h or shown unchanged.
        /// </summary>
        public static void UpdateSpeedMPH(double mph)
        {
            if (speedUnit == Unit_Speed.KPH)
            {
                AddorUpdate_DataDictionary(KeyShort.SPD, new CustomDouble(mph * 1.609344, false, 0));
            }
            else
            {
                AddorUpdate_DataDictionary(KeyShort.SPD, new CustomDouble(mph, false, 0));
            }
            UpdateCurrentMaxSpeed();
        }
        /// <summary>
        /// Ignores the value just converted and reads the current speed from GameDataMediator
        /// instead. It raises SpeedMax only when that reading exceeds the stored maximum, writing
        /// straight into dataDictionary.
        /// </summary>
        private static void UpdateCurrentMaxSpeed()
        {
            if (speedUnit == Unit_Speed.KPH)
            {
                float speed = GameDataMediator.GetGameDataFloat(GameDataIdentifier.Speed, global::Display.DictEnums.DEFAULT, -1);
                if (speed > currentMaxSpeed)
                {
                    currentMaxSpeed = speed;
                    dataDictionary[KeyShort.SpeedMax] = currentMaxSpeed;
                }
            }
            else
            {
                float speed = GameDataMediator.GetGameDataFloat(GameDataIdentifier.Speed, global::Display.DictEnums.DEFAULT, -1);
                if (speed > currentMaxSpeed)
                {
                    currentMaxSpeed = speed;
                    dataDictionary[KeyShort.SpeedMax] = currentMaxSpeed;
                }
            }
        }

        //Temperature
        public static bool UpdateTemperatureKelvin(KeyShort key, double kelvin)
        {
            if ((int)key <= 0 || (int)key >= 704) return false;
            if ((int)key >= 396 && (int)key <= 699) return false;
            if (kelvin <= 0)
            {
                return AddorUpdate_DataDictionary(key, new CustomDouble(kelvin, false, 0)); //not sending inital default values
            }

            if (temperatureUnit == Unit_Temperature.Celsius)
            {
                return AddorUpdate_DataDictionary(key, new CustomDouble(kelvin - 273.15, false, 0));
            }
            else
            {
                return AddorUpdate_DataDictionary(key, new CustomDouble(kelvin * 1.8 - 459.67, false, 0));
            }
        }
        /// <summary>
        /// Celsius is shown unchanged or converted with × 1.8 + 32, so 100 becomes 212. Any unit
        /// other than Celsius gets the Fahrenheit formula.
        /// </summary>
        public static bool UpdateTemperatureCelsius(KeyShort key, double celsius)
        {
            if ((int)key <= 0 || (int)key >= 704) return false;
            if ((int)key >= 396 && (int)key <= 699) return false;

            if (temperatureUnit == Unit_Temperature.Celsius)
            {
                return AddorUpdate_DataDictionary(key, new CustomDouble(celsius, false, 0));
            }
            else
            {
                return AddorUpdate_DataDictionary(key, new CustomDouble(celsius * 1.8 + 32, false, 0));
            }
        }
        /// <summary>
        /// Fahrenheit is converted to Celsius with (F - 32) × 0.5556, so 212 gives about 100.008,
        /// or shown unchanged otherwise.
        /// </summary>
        public static bool UpdateTemperatureFahrenheit(KeyShort key, double fahrenheit)
        {
            if ((int)key <= 0 || (int)key >= 704) return false;
            if ((int)key >= 396 && (int)key <= 699) return false;

            if (temperatureUnit == Unit_Temperature.Celsius)
            {
                return AddorUpdate_DataDictionary(key, new CustomDouble((fahrenheit - 32) * 0.5556, false, 0));
            }
            else
            {
                return AddorUpdate_DataDictionary(key, new CustomDouble(fahrenheit, false, 0));
            }
        }

        //Pressure
        //Pressure units can vary greatly
        public static bool UpdatePressure(KeyShort key, Unit_Pressure sourceUnit, double sourceValue)
        {
            //sanity check
            if ((int)key <= 0 || (int)key >= 704) return false;
            if ((int)key >= 396 && (int)key <= 699) return false;

            // An invalid source or display unit, or matching units, stores the raw value. Of the
            // remaining cases, only the kPa, PSI and Bar pairs are converted, for example 200 kPa
            // to about 29.01 PSI or 2 Bar. A pair that matches none of them writes nothing and
            // returns false.
            if ((int)sourceUnit <= 0 || (int)sourceUnit >= 4)
            {
                return AddorUpdate_DataDictionary(key, new CustomDouble(sourceValue, false, 2));
            }
            if ((int)pressureUnit <= 0 || (int)pressureUnit >= 4)
            {
                return AddorUpdate_DataDictionary(key, new CustomDouble(sourceValue, false, 2));
            }
            if (sourceUnit == pressureUnit)
            {
                return AddorUpdate_DataDictionary(key, new CustomDouble(sourceValue, false, 2));
            }
            if (sourceUnit == Unit_Pressure.kPa)
            {
                if (pressureUnit == Unit_Pressure.PSI)
                {
                    return AddorUpdate_DataDictionary(key, new CustomDouble(sourceValue * 0.1450377377, false, 2));
                }
                else if (pressureUnit == Unit_Pressure.Bar)
                {
                    return AddorUpdate_DataDictionary(key, new CustomDouble(sourceValue * 0.01, false, 2));
                }
            }
            else if (sourceUnit == Unit_Pressure.PSI)
            {
                if (pressureUnit == Unit_Pressure.kPa)
                {
                    return AddorUpdate_DataDictionary(key, new CustomDouble(sourceValue * 6.8947572932, false, 2));
                }
                else if (pressureUnit == Unit_Pressure.Bar)
                {
                    return AddorUpdate_DataDictionary(key, new CustomDouble(sourceValue * 0.0689475729, false, 2));
                }
            }
            else if (sourceUnit == Unit_Pressure.Bar)
            {
                if (pressureUnit == Unit_Pressure.kPa)
                {
                    return AddorUpdate_DataDictionary(key, new CustomDouble(sourceValue * 100, false, 2));
                }
                else if (pressureUnit == Unit_Pressure.PSI)
                {
                    return AddorUpdate_DataDictionary(key, new CustomDouble(sourceValue * 14.503773773, false, 2));
                }
            }

            return false;
        }
        /// <summary>
        /// Only the Fuel and FlConsAVG keys are accepted. An invalid unit on either side, or
        /// matching units, stores the raw value. Mass and volume are converted with the weights
        /// from SetOriginalFuelUnit, so 30 kg at 0.75 per liter shows as 40 liters. Liters and
        /// gallons use fixed factors. It returns true even when no conversion branch matched and
        /// nothing was written.
        /// </summary>
        public static bool UpdateFuelDisplayValues(KeyShort key, double sourceValue)
        {
            if (key != KeyShort.Fuel && key != KeyShort.FlConsAVG) return false;

            if ((int)fuelDisplayUnit <= 0 || (int)fuelDisplayUnit >= 4)
            {
                AddorUpdate_DataDictionary(key, new CustomDouble(sourceValue, false, 2));
                return true;
            }
            if ((int)originalFuelUnit <= 0 || (int)originalFuelUnit >= 4)
            {
                AddorUpdate_DataDictionary(key, new CustomDouble(sourceValue, false, 2));
                return true;
            }
            if (originalFuelUnit == fuelDisplayUnit)
            {
                AddorUpdate_DataDictionary(key, new CustomDouble(sourceValue, false, 2));
                return true;
            }

            if (originalFuelUnit == Unit_Fuel.Kilo)
            {
                if (fuelDisplayUnit == Unit_Fuel.Liters)
                {
                    AddorUpdate_DataDictionary(key, new CustomDouble(sourceValue / fuelWeightperLiter, false, 2));
                }
                else if (fuelDisplayUnit == Unit_Fuel.Gallons)
                {
                    AddorUpdate_DataDictionary(key, new CustomDouble(sourceValue / fuelWeightperGallon, false, 2));
                }
            }
            else if (originalFuelUnit == Unit_Fuel.Liters)
            {
                if (fuelDisplayUnit == Unit_Fuel.Kilo)
                {
                    AddorUpdate_DataDictionary(key, new CustomDouble(sourceValue * fuelWeightperLiter, false, 2));
                }
                else if (fuelDisplayUnit == Unit_Fuel.Gallons)
                {
                    AddorUpdate_DataDictionary(key, new CustomDouble(sourceValue * 0.2641720524, false, 2));
                }
            }
            else if (originalFuelUnit == Unit_Fuel.Gallons)
            {
                if (fuelDisplayUnit == Unit_Fuel.Kilo)
                {
                    AddorUpdate_DataDictionary(key, new CustomDouble(sourceValue * fuelWeightperGallon, false, 2));
                }
                else if (fuelDisplayUnit == Unit_Fuel.Liters)
                {
                    AddorUpdate_DataDictionary(key, new CustomDouble(sourceValue * 3.785411784, false, 2));
                }
            }
            return true;
        }
        /// <summary>
        /// Clears the fuel statistics. Setting fuelCalculationStart to -1 makes the next UpdateFuel
        /// call take its distance and fuel as the new starting point. fuelMax is kept unless
        /// requested, so the fuel bar still has a capacity to divide by.
        /// </summary>
        public static void ResetFuel(bool resetFuelMax = false)
        {
            if (resetFuelMax)
                fuelMax = 0;
            fuelCalculationStart = -1.0;
            fuelAtStart = 0;
            fuelConsumAverage = 0.0;
            lastFuelleft = 0;
            fuelTargetPerlap = 0;

            dataDictionary[KeyShort.Fuel_Bar] = 0.0;
            dataDictionary[KeyShort.FlConsAVG] = new CustomDouble(fuelConsumAverage, false, 2);
        }
        //fuel bar and average fuel needs to updated here, not in last known
        public static void UpdateFuel(double fuelLeft, double fuelCapacity, int lapsCompleted, double lapDistanceInPercent, bool averageRecalculate = true, bool flashBack = false)
        {
            if (fuelLeft < 0) return;

            fuelMax = fuelCapacity;

            UpdateFuel(fuelLeft, lapsCompleted, lapDistanceInPercent, fuelLeft / fuelMax, averageRecalculate, flashBack);
        }
        /// <summary>
        /// With no capacity reported, fuelMax becomes the largest fuel amount seen so far, so the
        /// bar reads 1.0 at the fullest observed tank.
        /// </summary>
        public static void UpdateFuel(double fuelLeft, int lapsCompleted, double lapDistanceInPercent, bool averageRecalculate = true, bool flashBack = false)
        {
            if (fuelLeft < 0) return;

            if (fuelLeft > fuelMax)
            {
                fuelMax = fuelLeft;
            }

            UpdateFuel(fuelLeft, lapsCompleted, lapDistanceInPercent, fuelLeft / fuelMax, averageRecalculate, flashBack);
        }
        /// <summary>
        /// Main fuel routine. It keeps a running start point, corrects that start point for
        /// refuelling, averages consumption per lap on the player's hot laps, and writes laps left
        /// and the deltas to race end and to a per-lap target. Negative fuel is ignored.
        /// </summary>
        public static void UpdateFuel(double fuelLeft, int lapsCompleted, double lapDistanceInPercent, double fuelPercent, bool averageRecalculate = true, bool flashBack = false)
        {
            if (fuelLeft < 0) return;
            // Before the car has covered any distance, only the amount and bar are written and the
            // lap-based fields are blanked, so no average is computed from a zero distance.
            if (lapDistanceInPercent <= 0) //1 sec at start in some sim types
            {
                UpdateFuelDisplayValues(KeyShort.Fuel, fuelLeft);
                dataDictionary[KeyShort.Fuel_Bar] = fuelPercent;
                dataDictionary[KeyShort.FlLpsLeft] = new CustomDouble();
                dataDictionary[KeyShort.FlLpsDelt] = new CustomDouble();
                return;
            }
            // A value of 1 or more keeps only its fractional part, so 2.3 becomes 0.3. Completed
            // laps then come from lapsCompleted alone.
            if (lapDistanceInPercent >= 1) //improbable, but should be possible just in case they are full lap count only, no distance crossed, or can't to data
            {
                lapDistanceInPercent = lapDistanceInPercent - (int)lapDistanceInPercent;
            }
            if (lapsCompleted < 0)
            {
                lapsCompleted = 0;
            }
            // Progress in laps, for example 5 laps plus 0.4 of a lap gives 5.4. All averages and
            // deltas below are measured on this scale.
            double distanceAndLaps = lapsCompleted + lapDistanceInPercent;

            // The first call after ResetFuel anchors the start distance and fuel. In lap-based
            // races it also fixes a per-lap target from the laps still to run. For example, 60 L
            // with 20 laps to go gives 3 L per lap.
            if (fuelCalculationStart < 0)
            {
                fuelCalculationStart = distanceAndLaps;
                fuelAtStart = fuelLeft;
                if (raceLength.lapBased && raceLength.lapDuration > lapsCompleted)
                {
                    fuelTargetPerlap = fuelAtStart / (raceLength.lapDuration - lapsCompleted);
                }
            }
            else if (fuelLeft > lastFuelleft && !flashBack) //resets calculations if fuel stop was done, or resets to 0 + contains flashback situations
            {
                fuelAtStart += fuelLeft - lastFuelleft;
            }

            lastFuelleft = fuelLeft;

            if (playerID is not null)
            {
                int pid = (int)playerID;
                if (driversDictionary.ContainsKey(pid))
                {
                    // The average is only recalculated when the caller asks for it and the
                    // player's driver is on a hot lap. For example, 60 L at 0.0 and 51 L at 3.0
                    // gives 3 L per lap. Division by zero distance gives Infinity or NaN, which is
                    // reset to 0.
                    if (averageRecalculate && driversDictionary[pid].hotLap)
                    {
                        fuelConsumAverage = (fuelAtStart - fuelLeft) / (distanceAndLaps - fuelCalculationStart);
                        if (double.IsInfinity(fuelConsumAverage) || double.IsNaN(fuelConsumAverage))
                        {
                            fuelConsumAverage = 0.0;
                        }
                    }
                }
            }

            if (fuelConsumAverage > 0.0)
            {
                // Laps the remaining fuel covers at the current average, for example 51 / 3 = 17.
                double fuelLaps = fuelLeft / fuelConsumAverage;
                double fuelLapsDelta;

                // The delta is fuel laps minus laps still to run. Race sessions use
                // raceLength.lapDuration first, then totalLaps. Other sessions only look to the
                // end of the current lap. In a 20-lap race at 3.0 laps, 17 fuel laps give a delta
                // of 0.
                if (raceLength.lapDuration > distanceAndLaps && raceLength.lapBased && sessionTypeLocal == "Race") //RaceLength is stored in laps? number is totalLaps
                {
                    fuelLapsDelta = fuelLaps - (raceLength.lapDuration - distanceAndLaps);
                }
                else if (totalLaps > distanceAndLaps && sessionTypeLocal == "Race") //consumpAVT =  fuelOnStart - fuelLeft / comletedLaps + lapDist - fuelonStartSave where the saved values are resetet on Race/startgrid/race_restart detection
                {
                    fuelLapsDelta = fuelLaps - (totalLaps - distanceAndLaps);
                }
                else //probably practice
                {
                    fuelLapsDelta = fuelLaps - ((lapsCompleted + 1) - distanceAndLaps);
                }

                // The lap delta is also written as a fuel amount (delta × average), and the bar
                // value is the delta divided by 10.
                dataDictionary[KeyShort.FlAmountDelt] = new CustomDouble(fuelLapsDelta * fuelConsumAverage, true, 2);
                dataDictionary[KeyShort.FlLpsLeft] = new CustomDouble(fuelLaps, false, 2);
                dataDictionary[KeyShort.FlLpsDelt] = new CustomDouble(fuelLapsDelta, true, 2);
                dataDictionary[KeyShort.FlLpsD_D_Bar] = fuelLapsDelta / 10;
                // Target delta compares actual fuel with the amount the fixed per-lap target
                // allows at this distance. For example, 51 - (60 - 3 × 3) = 0. The bar uses the
                // delta divided by 5.
                if (fuelTargetPerlap > 0)
                {
                    double fuelDelta = fuelLeft - (fuelAtStart - fuelTargetPerlap * (distanceAndLaps));
                    dataDictionary[KeyShort.FlTargDelt] = new CustomDouble(fuelDelta, true, 2);
                    dataDictionary[KeyShort.FlTargD_D_Bar] = fuelDelta / 5;
                }
            }
            else
            {
                // With no positive average, the lap-based outputs are written as zero and the
                // target outputs are left unchanged.
                fuelConsumAverage = 0.0;
                dataDictionary[KeyShort.FlAmountDelt] = new CustomDouble(0, false, 2);
                dataDictionary[KeyShort.FlLpsLeft] = new CustomDouble(0, false, 2);
                dataDictionary[KeyShort.FlLpsDelt] = new CustomDouble(0, true, 2);
                dataDictionary[KeyShort.FlLpsD_D_Bar] = 0.0;
            }

            // The bar gets the raw percentage, while the fuel amount and average go through unit
            // conversion on every call.
            dataDictionary[KeyShort.Fuel_Bar] = fuelPercent;
            UpdateFuelDisplayValues(KeyShort.Fuel, fuelLeft);
            UpdateFuelDisplayValues(KeyShort.FlConsAVG, fuelConsumAverage);
        }
        #endregion
        #endregion
    }
}
