/*
 * Holds the process-wide store of live simulator values and per-driver state behind static
 * methods, and counts repeated diagnostics so each distinct one is reported once. Values are keyed
 * by KeyShort in concurrent dictionaries, with a parallel default dictionary that getters prefer
 * while GlobalData reports no connection; flags and LEDs have their own boolean maps and read as
 * off when disconnected. Clear rebuilds this state for a session from a sector count and whether
 * opponent data exists, and the static constructor runs it once so every dictionary exists before
 * the first call. Setters refuse keys outside the accepted ranges and record changes not covered
 * by events in dataChangedDict. WriteKeyNotFoundToLog flushes all three diagnostic counters and
 * then resets the sim id.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Race_Hub_Scripts.Services.Helpers;

namespace Race_Hub_Scripts.Services.SimData;

public static partial class GlobalSimData
{
    /// <summary>
    /// Live values per key, replaced by Clear; GetValue_DataDictionary returns these when connected
    /// and falls back to them when disconnected and no default exists.
    /// </summary>
    private static ConcurrentDictionary<KeyShort, object> dataDictionary;

    /// <summary>
    /// Defaults per key that GetValue_DataDictionary prefers while disconnected, so a display can
    /// show a neutral value (for example a fresh CustomDouble for RPM) instead of the last live
    /// one.
    /// </summary>
    private static ConcurrentDictionary<KeyShort, object> dataDictionaryDefault;

    /// <summary>
    /// Display style per key, filled only through AddorUpdate_ColorDictionary, which maps
    /// DynamicColors onto stylesheet names.
    /// </summary>
    private static ConcurrentDictionary<KeyShort, ColorStyleNamesDisplay> colorDictionary;

    private static ConcurrentDictionary<KeyShort, DateTime> lastChangedDictionary;

    /// <summary>
    /// Per-key CustomTimes written by AddorUpdate_DeltaDictionary; Clear replaces it with an empty
    /// one.
    /// </summary>
    private static ConcurrentDictionary<KeyShort, CustomTimes> deltaDictionary;

    /// <summary>
    /// Slow, very slow, neutral and invalid all share NORMAL_OFFWHITE and render alike; only fast,
    /// session best and personal best get their own styles, and both slow delta cases use red.
    /// </summary>
    private const ColorStyleNamesDisplay colNone = ColorStyleNamesDisplay.NONE;

    private const ColorStyleNamesDisplay colNeutral = ColorStyleNamesDisplay.NORMAL_OFFWHITE;

    private const ColorStyleNamesDisplay colSlow = ColorStyleNamesDisplay.NORMAL_OFFWHITE;

    private const ColorStyleNamesDisplay colVerySlow = ColorStyleNamesDisplay.NORMAL_OFFWHITE;

    private const ColorStyleNamesDisplay colFast = ColorStyleNamesDisplay.POSITIVE_GREEN;

    private const ColorStyleNamesDisplay colSessionBest = ColorStyleNamesDisplay.BESTOFALL_PURPLE;

    private const ColorStyleNamesDisplay colInvalid = ColorStyleNamesDisplay.NORMAL_OFFWHITE;

    private const ColorStyleNamesDisplay colPersonalBest = ColorStyleNamesDisplay.PITLIMITER_BLUE;

    private const ColorStyleNamesDisplay deltaColSlow = ColorStyleNamesDisplay.NEGATIVE_RED;

    private const ColorStyleNamesDisplay deltaColVerySlow = ColorStyleNamesDisplay.NEGATIVE_RED;

    /// <summary>
    /// Flag states; Clear seeds each flag the running sim marks as available with false.
    /// </summary>
    private static ConcurrentDictionary<FIA_Flags, bool> flagDictionary;

    /// <summary>
    /// LED states, seeded by Clear the same way as the flags.
    /// </summary>
    private static ConcurrentDictionary<LED_EventNew, bool> ledDictionary;

    /// <summary>
    /// Drivers keyed by driver id, replaced by Clear and filled by AddDriver; most per-driver
    /// methods log a key-not-found and return a neutral value when the id is absent.
    /// </summary>
    private static ConcurrentDictionary<int, DriverRH> driversDictionary;

    /// <summary>
    /// Holds one default driver under id 0, built with zero sectors and zero laps.
    /// </summary>
    private static ConcurrentDictionary<int, DriverRH> driversDictionaryDefault;

    /// <summary>
    /// Null until SetPlayerID accepts an id present in driversDictionary; Clear sets it back to
    /// null.
    /// </summary>
    private static int? playerID;

    /// <summary>
    /// Set to -1 by Clear.
    /// </summary>
    private static int timeAtFirstLapStartinMS;

    private static int averageLapTimeinMS;

    /// <summary>
    /// Set to -1 by Clear.
    /// </summary>
    private static int remainingLaps;

    private static int totalLaps;

    /// <summary>
    /// The unit fields keep their values across Clear; Clear only republishes the speed,
    /// temperature and fuel display units as strings into both data dictionaries.
    /// </summary>
    private static Unit_Speed speedUnit = Unit_Speed.KPH;

    private static Unit_Temperature temperatureUnit = Unit_Temperature.Celsius;

    private static Unit_Pressure pressureUnit = Unit_Pressure.Unknown;

    private static Unit_Fuel fuelDisplayUnit = Unit_Fuel.Liters;

    /// <summary>
    /// Clear sets this and fuelWeightperGallon back to these same starting values.
    /// </summary>
    private static double fuelWeightperLiter = 0.75;

    private static double fuelWeightperGallon = 2.839058838;

    /// <summary>
    /// Unknown after each Clear.
    /// </summary>
    private static Unit_Fuel originalFuelUnit = Unit_Fuel.Unknown;

    private static bool hasOpponentsData;

    /// <summary>
    /// At least 1 after Clear, which also sizes every per-sector array from this value.
    /// </summary>
    private static int sectorCount;

    /// <summary>
    /// Start index per sector; when Clear gets none, element 0 is 0 and the rest are -1, so three
    /// sectors give {0, -1, -1}.
    /// </summary>
    private static int[] sectorStartIndex;

    private static int currentGear;

    /// <summary>
    /// Clear starts this at 1 and publishes it as MaxGear in both data dictionaries.
    /// </summary>
    private static int currentMaxGear;

    /// <summary>
    /// Clear starts this at 500 and writes it to RpmMax in the live dictionary only.
    /// </summary>
    private static double currentMaxRPM;

    /// <summary>
    /// Set to true by Clear.
    /// </summary>
    private static bool pushMaxRpm;

    /// <summary>
    /// Set to 180 by Clear.
    /// </summary>
    private static double currentMaxSpeed;

    /// <summary>
    /// Maps one-based overall position to driver id; lookups by driver id scan the values.
    /// </summary>
    private static ConcurrentDictionary<int, int> overallPosDictionary;

    /// <summary>
    /// Per car class name, a position-to-driver map created by AddDriver the first time a class is
    /// seen.
    /// </summary>
    private static ConcurrentDictionary<string, ConcurrentDictionary<int, int>> classPosDictionary;

    private static ConcurrentDictionary<string, List<SessionBestObject>> classBestLapObjDictionary;

    /// <summary>
    /// Per class, one list per sector; the array length is sectorCount at the time the class was
    /// first added.
    /// </summary>
    private static ConcurrentDictionary<string, List<SessionBestObject>[]> classBestSectorsObjDictionary;

    private static List<SessionBestObject> sessionBestLapObj;

    /// <summary>
    /// Length sectorCount; Clear gives every element its own empty list.
    /// </summary>
    private static List<SessionBestObject>[] sessionBestSectorsObj;

    /// <summary>
    /// -1 means no personal best lap has been recorded.
    /// </summary>
    private static int personalBestLapNum = -1;

    private static Lap personalBestLap;

    /// <summary>
    /// Lap number of the personal best per sector, all -1 after Clear.
    /// </summary>
    private static int[] personalBestSectorsLapNum;

    /// <summary>
    /// Sized by sectorCount in Clear with every element left at its default.
    /// </summary>
    private static CustomTimes[] personalBestSectors;

    private static PersonalBestData.PB_SectorDataObject[] personalBestSectorsData;

    /// <summary>
    /// Null after Clear.
    /// </summary>
    private static PersonalBestData.DataObjectNoHeader personalBestData;

    private static double fuelCalculationStart;

    private static double fuelAtStart;

    private static double fuelConsumAverage;

    private static double lastFuelleft;

    private static double fuelMax;

    private static double fuelTargetPerlap;

    /// <summary>
    /// Set to default(RaceLength) by Clear.
    /// </summary>
    private static RaceLength raceLength;

    /// <summary>
    /// Cached folder paths, built on first request by the matching getter.
    /// </summary>
    private static string carDataPath;

    private static string telemetryPath;

    private static string trackDataPath;

    private static string profile = "profile_1";

    private static string dirPathLocal;

    private static string formNameLocal;

    private static string carIDLocal;

    private static string trackIDLocal;

    private static string sessionTypeLocal;

    private static string subFoldersLocal;

    /// <summary>
    /// Public counter that Clear resets to zero.
    /// </summary>
    public static int catchCount;

    public static int HighestInterPolatingAtOnce;

    /// <summary>
    /// Printed in each log header; WriteKeyNotFoundToLog resets it to None.
    /// </summary>
    private static Sim_ID simID = Sim_ID.None;

    // used to indicate whether is data was changed but is not covered by an event
    private static ConcurrentDictionary<Enum, object> dataChangedDict = new ConcurrentDictionary<Enum, object>();

    // for logging
    private static Dictionary<string, Dictionary<string, int>> keyNotFoundDictionary = new();

    /// <summary>
    /// Two-level counter: outer key is the list name joined with its count, inner key is the index
    /// plus the caller's location text, value is how often that pair was hit.
    /// </summary>
    private static Dictionary<string, Dictionary<string, int>> indexOutofRangeDictionary = new();

    /// <summary>
    /// Keyed by exception type, message and stack trace so identical exceptions collapse into one
    /// entry with a count.
    /// </summary>
    private static Dictionary<string, int> exceptionDictionary = new();

    private static KeyShort _carAssistChanged = KeyShort.None;

    /// <summary>
    /// Only stored; it tags the headers written by the log flush methods.
    /// </summary>
    public static void SetSimID(Sim_ID sim_ID)
    {
        simID = sim_ID;
    }

    // for logging
    public static void AddIndexOutofRange(string arrayOrListname, int currentCount, int index, string lineNumber)
    {
        // For ("laps", 3, 5, "x") the outer key is "laps=3" and the inner key is "idx=5 x"; the
        // first time a pair appears one error message is sent, and repeats only raise its count so
        // the log is not flooded.
        var listNameCount = arrayOrListname + "=" + currentCount.ToString();
        var name = "idx=" + index.ToString() + " " + lineNumber;
        if (!indexOutofRangeDictionary.ContainsKey(listNameCount))
        {
            var dict = new Dictionary<string, int>();
            dict.Add(name, 1);
            indexOutofRangeDictionary.Add(listNameCount, dict);
            ErrorInformer.AddErrorMessage("indexOutofRange: " + listNameCount + " - " + name);
        }
        else
        {
            if (!indexOutofRangeDictionary[listNameCount].ContainsKey(name))
            {
                indexOutofRangeDictionary[listNameCount].Add(name, 1);
                ErrorInformer.AddErrorMessage("indexOutofRange: " + listNameCount + " - " + name);
            }
            else
            {
                // Repeat of a known pair: no new message, only the count shown later by
                // WriteIndexOutofRangeToLog.
                indexOutofRangeDictionary[listNameCount][name]++;
            }
        }
    }

    /// <summary>
    /// Writes a header and then each counted pair with its count as "Nx", and afterwards starts a
    /// fresh dictionary even when nothing was written, so counting restarts from zero.
    /// </summary>
    public static void WriteIndexOutofRangeToLog()
    {
        if (indexOutofRangeDictionary.Count > 0)
        {
            ErrorInformer.AddErrorMessage("Sim_ID: " + simID.ToString() + " indexOutofRangeDictionary (" + indexOutofRangeDictionary.Count.ToString() + "):");
            foreach (var dictElements in indexOutofRangeDictionary.Keys)
            {
                foreach (var name in indexOutofRangeDictionary[dictElements].Keys)
                {
                    var count = indexOutofRangeDictionary[dictElements][name];
                    ErrorInformer.AddErrorMessage(dictElements + " - " + name + " " + count.ToString() + "x");
                }
            }
        }
        indexOutofRangeDictionary = new Dictionary<string, Dictionary<string, int>>();
    }

    /// <summary>
    /// The first occurrence of a given type, message and stack trace goes to
    /// ErrorInformer.AddException in full; later identical ones only raise the count reported by
    /// WriteExceptionToLog.
    /// </summary>
    public static void AddException(Exception ex)
    {
        var msg = ex.GetType() + ": " + ex.Message + Environment.NewLine + ex.StackTrace;
        if (!exceptionDictionary.ContainsKey(msg))
        {
            ErrorInformer.AddException(ex);
            exceptionDictionary[msg] = 1;
        }
        else
        {
            exceptionDictionary[msg]++;
        }
    }

    /// <summary>
    /// Reports each distinct exception with its count, then replaces the counter so the next
    /// session starts empty.
    /// </summary>
    public static void WriteExceptionToLog()
    {
        if (exceptionDictionary.Count > 0)
        {
            ErrorInformer.AddErrorMessage("Sim_ID: " + simID.ToString() + " Exceptions (" + exceptionDictionary.Count.ToString() + "):");
            foreach (var exception in exceptionDictionary)
            {
                ErrorInformer.AddErrorMessage("Count: " + exception.Value.ToString() + Environment.NewLine + exception.Key);
            }
        }
        exceptionDictionary = new Dictionary<string, int>();
    }

    /// <summary>
    /// Callers pass the id followed by a closing bracket and a location tag, so the message joined
    /// here reads like an indexer access on the named dictionary; as with the other counters only
    /// the first occurrence is reported immediately.
    /// </summary>
    public static void AddKeyNotFount(string dictName, string keyIdName)
    {
        if (!keyNotFoundDictionary.ContainsKey(dictName))
        {
            var dict = new Dictionary<string, int>();
            dict.Add(keyIdName, 1);
            keyNotFoundDictionary.Add(dictName, dict);

            ErrorInformer.AddErrorMessage(dictName + "[" + keyIdName);
        }
        else
        {
            if (!keyNotFoundDictionary[dictName].ContainsKey(keyIdName))
            {
                keyNotFoundDictionary[dictName].Add(keyIdName, 1);

                ErrorInformer.AddErrorMessage(dictName + "[" + keyIdName);
            }
            else
            {
                keyNotFoundDictionary[dictName][keyIdName]++;
            }
        }
    }

    /// <summary>
    /// Flushes key-not-found counts, then the index and exception counters through their own
    /// writers, and only then resets simID, so this is the call that closes a session's logging;
    /// calling the other two writers alone leaves simID set.
    /// </summary>
    public static void WriteKeyNotFoundToLog()
    {
        if (keyNotFoundDictionary.Count > 0)
        {
            ErrorInformer.AddErrorMessage("Sim_ID: " + simID.ToString() + " keyNotFound:");
            foreach (var dictName in keyNotFoundDictionary.Keys)
            {
                foreach (var keyIdName in keyNotFoundDictionary[dictName].Keys)
                {
                    var count = keyNotFoundDictionary[dictName][keyIdName];
                    ErrorInformer.AddErrorMessage(dictName + "[" + keyIdName + " " + count.ToString() + "x");
                }
            }
        }
        keyNotFoundDictionary = new Dictionary<string, Dictionary<string, int>>();

        WriteIndexOutofRangeToLog();

        WriteExceptionToLog();

        simID = Sim_ID.None;
    }

    /// <summary>
    /// Runs Clear with one sector, no opponent data and no sector starts, so every dictionary and
    /// array exists before any other member is used.
    /// </summary>
    static GlobalSimData()
    {
        Clear(1, false, null);
    }

    // Global Stuff

    public static void Clear(int numberOfSectors = 1, bool hasDataFromOtherCars = false, int[] indexSectorStart = null)
    {
        hasOpponentsData = hasDataFromOtherCars;
        sectorCount = numberOfSectors;
        // Zero or negative counts become 1, so the arrays built below have at least one element
        // and the write to sectorStartIndex[0] is always in range.
        if (sectorCount <= 0)
        {
            sectorCount = 1;
        }
        if (indexSectorStart != null)
        {
            // The caller's array is stored by reference as given.
            sectorStartIndex = indexSectorStart;
        }
        else
        {
            sectorStartIndex = new int[sectorCount];
            sectorStartIndex[0] = 0;
            for (int i = 1; i < sectorStartIndex.Length; i++)
            {
                sectorStartIndex[i] = -1;
            }
        }
        catchCount = 0;
        // Cleared in place, while the other dictionaries are replaced with new instances.
        dataChangedDict.Clear();
        driversDictionary = new ConcurrentDictionary<int, DriverRH>();
        dataDictionary = new ConcurrentDictionary<KeyShort, object>();
        colorDictionary = new ConcurrentDictionary<KeyShort, ColorStyleNamesDisplay>();
        lastChangedDictionary = new ConcurrentDictionary<KeyShort, DateTime>();
        deltaDictionary = new ConcurrentDictionary<KeyShort, CustomTimes>();
        overallPosDictionary = new ConcurrentDictionary<int, int>();
        classPosDictionary = new ConcurrentDictionary<string, ConcurrentDictionary<int, int>>();
        classBestLapObjDictionary = new ConcurrentDictionary<string, List<SessionBestObject>>();
        classBestSectorsObjDictionary = new ConcurrentDictionary<string, List<SessionBestObject>[]>();
        flagDictionary = new ConcurrentDictionary<FIA_Flags, bool>();
        ledDictionary = new ConcurrentDictionary<LED_EventNew, bool>();
        sessionBestLapObj = new List<SessionBestObject>();
        sessionBestSectorsObj = new List<SessionBestObject>[sectorCount];

        driversDictionaryDefault = new ConcurrentDictionary<int, DriverRH>();
        // The default driver uses zero sectors, zero laps and zero track length.
        var defaultDriver = new DriverRH(0, 0, 0, false, PersonalBestData.Unit.meters, 5, null);
        driversDictionaryDefault.TryAdd(0, defaultDriver);
        dataDictionaryDefault = new ConcurrentDictionary<KeyShort, object>();
        // Must follow the creation of dataDictionaryDefault, which it writes into.
        SetDefaultDictionaryValues();

        AddorUpdate_DataDictionary(KeyShort.SectorCount, sectorCount);
        // Marked as changed so code polling dataChangedDict picks up the new sector count, since
        // no event reports it.
        dataChangedDict[KeyShort.SectorCount] = sectorCount;

        for (int i = 0; i < sessionBestSectorsObj.Length; i++)
        {
            sessionBestSectorsObj[i] = new List<SessionBestObject>();
        }

        // Seeds session-best and class-best lap times, then walks the enum upward for one sector
        // entry per sector, so the sector keys must follow SBlpt and ClassBestLaptime directly;
        // with 3 sectors this fills SBlpt+1 to SBlpt+3. Class-best entries go only to the live
        // dictionary, not to the defaults.
        if (hasOpponentsData)
        {
            var keyLap = KeyShort.SBlpt;
            var keyLapClass = KeyShort.ClassBestLaptime;
            dataDictionary[keyLapClass] = new CustomTimes(TimeType.Lap);
            dataDictionary[keyLap] = new CustomTimes(TimeType.Lap);
            dataDictionaryDefault[keyLap] = new CustomTimes(TimeType.Lap);
            for (int i = 0; i < sectorCount; i++)
            {
                keyLap++;
                dataDictionary[keyLap] = new CustomTimes(TimeType.Sector);
                dataDictionaryDefault[keyLap] = new CustomTimes(TimeType.Sector);
                keyLapClass++;
                dataDictionary[keyLapClass] = new CustomTimes(TimeType.Sector);
            }
        }

        personalBestLapNum = -1;
        // Personal-best state is rebuilt at the current sector count so its arrays match the
        // per-sector loops elsewhere.
        personalBestLap = new Lap(sectorCount);
        personalBestSectorsLapNum = new int[sectorCount];
        for (int i = 0; i < personalBestSectorsLapNum.Length; i++)
        {
            personalBestSectorsLapNum[i] = -1;
        }
        personalBestSectors = new CustomTimes[sectorCount];
        personalBestSectorsData = new PersonalBestData.PB_SectorDataObject[sectorCount];
        personalBestData = null;
        raceLength = default(RaceLength);
        ResetFuel(true);
        playerID = null;
        currentGear = 0;
        currentMaxGear = 1;
        AddorUpdate_DataDictionary(KeyShort.MaxGear, currentMaxGear);
        AddorUpdate_DataDictionaryDefault(KeyShort.MaxGear, currentMaxGear);
        currentMaxRPM = 500.0;
        // Written straight into the dictionary rather than through AddorUpdate_DataDictionary.
        dataDictionary[KeyShort.RpmMax] = currentMaxRPM;
        pushMaxRpm = true;
        currentMaxSpeed = 180.0;
        timeAtFirstLapStartinMS = -1;
        averageLapTimeinMS = 0;
        remainingLaps = -1;

        // Unit names are stored as strings in both dictionaries so they display the same whether
        // or not a sim is connected.
        AddorUpdate_DataDictionary(KeyShort.Unit_SPD, speedUnit.ToString());
        AddorUpdate_DataDictionaryDefault(KeyShort.Unit_SPD, speedUnit.ToString());

        AddorUpdate_DataDictionary(KeyShort.Unit_Temp, temperatureUnit.ToString());
        AddorUpdate_DataDictionaryDefault(KeyShort.Unit_Temp, temperatureUnit.ToString());

        fuelWeightperLiter = 0.75;
        fuelWeightperGallon = 2.839058838;
        originalFuelUnit = Unit_Fuel.Unknown;
        AddorUpdate_DataDictionary(KeyShort.Unit_Fuel, fuelDisplayUnit.ToString());
        AddorUpdate_DataDictionaryDefault(KeyShort.Unit_Fuel, fuelDisplayUnit.ToString());

        // Only flags the running sim marks as availableNew.On get an entry, all false; the others
        // stay absent, and because AddorUpdate_FlagDictionary records a change only for keys that
        // already exist, the first value written for an absent flag is not recorded in
        // dataChangedDict.
        var flagDict = GlobalData.GetFlagDictionary(GlobalData.SimRunning);
        if (flagDict != null)
        {
            foreach (var key in flagDict.Keys)
            {
                if (flagDict[key] == TemporaryObjects.availableNew.On)
                {
                    AddorUpdate_FlagDictionary(key, false);
                }
            }
        } 
        
        // Same seeding rule for LEDs, using the running sim's LED availability table.
        var LEDDict = GlobalData.GetLEDDictionary(GlobalData.SimRunning);
        if (LEDDict != null)
        {
            foreach (var key in LEDDict.Keys)
            {
                if (LEDDict[key] == TemporaryObjects.availableNew.On)
                {
                    AddorUpdate_LedDictionary(key, false);
                }
            }
        }
    }

    /// <summary>
    /// Only RPM and RPM_Bar get defaults here; Clear adds the unit, gear and, with opponent data,
    /// the session-best defaults afterwards.
    /// </summary>
    private static void SetDefaultDictionaryValues()
    {
        dataDictionaryDefault[KeyShort.RPM] = new CustomDouble();
        dataDictionaryDefault[KeyShort.RPM_Bar] = new CustomDouble();
    }

    /// <summary>
    /// Built once from the user data folder and cached; a null or empty value triggers a rebuild.
    /// Only this path passes the base through AddDirSlash, while the car and track paths append to
    /// the base directly.
    /// </summary>
    public static string GetTelemetryPath()
    {
        if (telemetryPath == "" || telemetryPath == null)
        {
            telemetryPath = Race_Hub_Scripts.Services.Helpers.Misc.AddDirSlash(Race_Hub_Scripts.Services.SoftwareUpdate.SoftwareUpdateService.GetWinUserDataPath()) + "Telemetry\\";
        }
        return telemetryPath;
    }

    public static string GetCarDataPath()
    {
        if (carDataPath == "" || carDataPath == null)
        {
            carDataPath = Race_Hub_Scripts.Services.SoftwareUpdate.SoftwareUpdateService.GetWinUserDataPath() + "Common Data\\CarData\\";
        }
        return carDataPath;
    }

    public static string GetTrackDataPath()
    {
        if (trackDataPath == "" || trackDataPath == null)
        {
            trackDataPath = Race_Hub_Scripts.Services.SoftwareUpdate.SoftwareUpdateService.GetWinUserDataPath() + "Common Data\\TrackData\\";
        }
        return trackDataPath;
    }

    public static int? GetPlayerID()
    {
        return playerID;
    }

    /// <summary>
    /// An unknown id is only logged and playerID stays unchanged. For a known driver with a class
    /// name, the class best lap and each class best sector are copied into the ClassBest keys; a
    /// null result leaves the previous value in place.
    /// </summary>
    public static void SetPlayerID(int ID)
    {
        if (!driversDictionary.ContainsKey(ID))
        {
            AddKeyNotFount("driversDictionary", ID.ToString() + "] @ 405");
            return;
        }
        
        playerID = ID;

        if (!string.IsNullOrEmpty(driversDictionary[ID].carClassName))
        {
            var tmp_ct = GetClassBestLapTime(driversDictionary[ID].carClassName);
            if (tmp_ct != null)
            {
                dataDictionary[KeyShort.ClassBestLaptime] = ((CustomTimes)tmp_ct);
            }
            for (int s = 1; s <= sectorCount; s++)
            {
                tmp_ct = GetClassBestSectorTime(s, driversDictionary[ID].carClassName);
                if (tmp_ct != null)
                {
                    // Sector numbers are one-based, so s = 1 writes ClassBestS1 and s = 2 writes
                    // the key right after it.
                    dataDictionary[s + (KeyShort.ClassBestS1 - 1)] = (CustomTimes)tmp_ct;
                }
            }
        }
    }

    public static int GetSectorCount()
    {
        return sectorCount;
    }

    /// <summary>
    /// Recreates the position map if it is null, so the count is 0 instead of an exception.
    /// </summary>
    public static int GetPosCount()
    {
        if (overallPosDictionary == null)
        {
            overallPosDictionary = new ConcurrentDictionary<int, int>();
        }
        return overallPosDictionary.Count;
    }

    /// <summary>
    /// Returns the driver id at a one-based position, or null when that position is not filled.
    /// </summary>
    public static int? GetDriverByPos(int PosOneBased)
    {
        if (overallPosDictionary == null) 
        {
            overallPosDictionary = new ConcurrentDictionary<int, int>(); 
        }
        if (!overallPosDictionary.ContainsKey(PosOneBased))
        {
            return null;
        }
        return overallPosDictionary[PosOneBased];
    }

    /// <summary>
    /// Scans every position and returns the first one holding this driver id, or null when the id
    /// is absent or the map is null.
    /// </summary>
    public static int? GetPosByDriverId(int driverId)
    {
        if (overallPosDictionary == null) { return null; }
        foreach (var kvp in overallPosDictionary)
        {
            if (kvp.Value == driverId)
            {
                return kvp.Key;
            }
        }
        return null;
    }

    // KeyShort.[Opp_XXXsc_sec] invalid flag need to be set as invalid (separate value (+ 184) = KeyShort.[Opp_XXXsc_sec_inv]
    private static Tuple<KeyShort, bool> GetInvalidTuple(KeyShort key, object val)
    {
        if (val == null) 
        {
            return null;
        }

        if (!((int)key >= 59 && (int)key <= 74))
        {
            // Not in scope.
            return null;
        }
        if (val.GetType() != typeof(CustomTimes))
        {
            return null;
        }

        var newKey = (KeyShort)(243 + ((int)key - 59));
        return new(newKey, ((CustomTimes)val).inValid);
    }

    /// <summary>
    /// Returns false without storing for null values, keys at or below 0, keys at or above 704, and
    /// keys 396 to 699. For keys in the invalid-flag scope the companion flag is written before the
    /// value itself.
    /// </summary>
    public static bool AddorUpdate_DataDictionary(KeyShort key, object val)
    {
        if (val == null) { return false; }
        if ((int)key <= 0 || (int)key >= 704) { return false; } // do not ever store some empty values.
        if((int)key >= 396 && (int)key <= 699) { return false; }

        var itm = GetInvalidTuple(key, val);
        if (itm != null)
        {
            dataDictionary[itm.Item1] = itm.Item2;
        }

        dataDictionary[key] = val;
        return true;
    }

    /// <summary>
    /// Same checks and companion-flag handling as AddorUpdate_DataDictionary, but writes to the
    /// defaults.
    /// </summary>
    public static bool AddorUpdate_DataDictionaryDefault(KeyShort key, object val)
    {
        if (val == null) { return false; }
        if ((int)key <= 0 || (int)key >= 704) { return false; } // do not ever store some empty values.
        if ((int)key >= 396 && (int)key <= 699) { return false; }

        var itm = GetInvalidTuple(key, val);
        if (itm != null)
        {
            dataDictionaryDefault[itm.Item1] = itm.Item2;
        }

        dataDictionaryDefault[key] = val;
        return true;
    }

    /// <summary>
    /// Checks only the outer key bounds. Connected: live value or null. Disconnected: a non-null
    /// default wins, otherwise the live value, otherwise null.
    /// </summary>
    public static object GetValue_DataDictionary(KeyShort key)
    {
        if ((int)key <= 0 || (int)key >= 704) { return null; }

        object toRet;
        if (GlobalData.ConnectionInfo == ConnectionState.Connected)
        {
            if (dataDictionary.TryGetValue(key, out toRet))
            {
                return toRet;
            }
        }
        else
        {
            if (dataDictionaryDefault.TryGetValue(key, out toRet) && toRet != null)
            {
                return toRet;
            }
            else if (dataDictionary.TryGetValue(key, out toRet))
            {
                return toRet;
            }
        }
        return null;
    }

    /// <summary>
    /// Accepts keys 1 to 10. A change is recorded in dataChangedDict only when the key already
    /// exists with a different value: false to true is recorded, true to true is not, and an absent
    /// key set to true is not.
    /// </summary>
    public static bool AddorUpdate_FlagDictionary(FIA_Flags key, bool val)
    {
        if ((int)key < 1 || (int)key >= 11) { return false; } // do not ever store some empty values.
        if(flagDictionary.ContainsKey(key) && flagDictionary[key] != val)
        {
            dataChangedDict[key] = val;
        }
        flagDictionary[key] = val;
        return true;
    }

    /// <summary>
    /// Disconnected always reads false; a connected but unset flag also reads false, because
    /// TryGetValue leaves the bool at its default.
    /// </summary>
    public static bool GetValue_FlagDictionary(FIA_Flags key)
    {
        if ((int)key < 1 || (int)key >= 11) { return false; } // do not ever store some empty values.

        bool toRet;
        if (GlobalData.ConnectionInfo == ConnectionState.Connected)
        {
            flagDictionary.TryGetValue(key, out toRet);
        }
        else
        {
            toRet = false; // disconected. Nothing shoud be on.
        }

        return toRet;
    }

    /// <summary>
    /// Accepts keys 0 to 28 and records a change under the same rule as the flags.
    /// </summary>
    public static bool AddorUpdate_LedDictionary(LED_EventNew key, bool val)
    {
        // do not ever store some empty values.
        if ((int)key < 0 || (int)key >= 29) { return false; }

        if (ledDictionary.ContainsKey(key) && ledDictionary[key] != val)
        {
            dataChangedDict[key] = val;
        }
        ledDictionary[key] = val;
        return true;
    }

    /// <summary>
    /// Off when disconnected; otherwise a missing key also reads false.
    /// </summary>
    public static bool GetValue_LedDictionary(LED_EventNew key)
    {
        if ((int)key < 0 || (int)key >= 29) { return false; } // do not ever store some empty values.

        bool toRet;
        if (GlobalData.ConnectionInfo == ConnectionState.Connected)
        {
            ledDictionary.TryGetValue(key, out toRet);
        }
        else
        {
            return false; // disconected. Nothing shoud be on.
        }

        return toRet;
    }

    /// <summary>
    /// Accepts color values 0 to 6 and the same key ranges as the data dictionary. Only White,
    /// Purple, Blue and Green map to distinct styles; Yellow, Red, Orange and any other value
    /// become off-white.
    /// </summary>
    public static bool AddorUpdate_ColorDictionary(KeyShort key, DynamicColors val)
    {
        if ((int)val < 0 || (int)val >= 7) { return false; } // do not ever store some empty values.
        if ((int)key <= 0 || (int)key >= 704) { return false; } // do not ever store some empty values.
        if ((int)key >= 396 && (int)key <= 699) { return false; }
        ColorStyleNamesDisplay itmColor;
        switch (val)
        {
            case DynamicColors.White: itmColor = ColorStyleNamesDisplay.NORMAL_OFFWHITE; break;
            case DynamicColors.Purple: itmColor = ColorStyleNamesDisplay.BESTOFALL_PURPLE; break;
            case DynamicColors.Blue: itmColor = ColorStyleNamesDisplay.PITLIMITER_BLUE; break;
            case DynamicColors.Green: itmColor = ColorStyleNamesDisplay.POSITIVE_GREEN; break;
            case DynamicColors.Yellow: itmColor = ColorStyleNamesDisplay.NORMAL_OFFWHITE; break; // dont have that one in the stylesheet peobably never needed.
            case DynamicColors.Red: itmColor = ColorStyleNamesDisplay.NORMAL_OFFWHITE; break; // dont have that one in the stylesheet peobably never needed.
            case DynamicColors.Orange: itmColor = ColorStyleNamesDisplay.NORMAL_OFFWHITE; break; // dont have that one in the stylesheet peobably never needed.
            default: itmColor = ColorStyleNamesDisplay.NORMAL_OFFWHITE; break;
        }

        colorDictionary[key] = itmColor;
        return true;
    }

    /// <summary>
    /// NONE for rejected keys and for keys never given a color.
    /// </summary>
    public static ColorStyleNamesDisplay GetValue_ColorDictionary(KeyShort key)
    {
        if ((int)key <= 0 || (int)key >= 704) { return ColorStyleNamesDisplay.NONE; } // do not ever store some empty values.
        if ((int)key >= 396 && (int)key <= 699) { return ColorStyleNamesDisplay.NONE; }

        ColorStyleNamesDisplay toRet;

        if (!colorDictionary.TryGetValue(key, out toRet))
        {
            return ColorStyleNamesDisplay.NONE;
        }
        return toRet;
    }

    /// <summary>
    /// Null for rejected keys and for keys with no recorded time.
    /// </summary>
    public static DateTime? GetValue_LastChangedDictionary(KeyShort key)
    {
        if ((int)key <= 0 || (int)key >= 704) { return null; } // do not ever store some empty values.
        if ((int)key >= 396 && (int)key <= 699) { return null; }

        DateTime toRet;

        if (!lastChangedDictionary.TryGetValue(key, out toRet))
        {
            return null;
        }
        return toRet;
    }

    /// <summary>
    /// Stores any value for an accepted key, including a default CustomTimes.
    /// </summary>
    public static bool AddorUpdate_DeltaDictionary(KeyShort key, CustomTimes val)
    {
        if ((int)key <= 0 || (int)key >= 704) { return false; } // do not ever store some empty values.
        if ((int)key >= 396 && (int)key <= 699) { return false; }
        deltaDictionary[key] = val;
        return true;
    }

    /// <summary>
    /// Null for rejected keys and for keys with no stored delta.
    /// </summary>
    public static CustomTimes? GetValue_DeltaDictionary(KeyShort key)
    {
        if ((int)key <= 0 || (int)key >= 704) { return null; } // do not ever store some empty values.
        if ((int)key >= 396 && (int)key <= 699) { return null; }

        CustomTimes toRet;

        if (!deltaDictionary.TryGetValue(key, out toRet))
        {
            return null;
        }
        return toRet;
    }

    // class stuff
    // Initialize drivers
    public static void AddDriver(int driverID, int lapsCompleted, double trackLength, string carClass)
    {
        AddDriver(driverID, lapsCompleted, trackLength, PersonalBestData.Unit.meters, 5, carClass);
    }

    /// <summary>
    /// The first time a class name appears, its position map, best-lap list and per-sector best
    /// lists are created so later class lookups find them. A null class skips this. An id that
    /// already exists is replaced by a newly constructed DriverRH.
    /// </summary>
    public static void AddDriver(int driverID, int lapsCompleted, double trackLength, PersonalBestData.Unit unit = PersonalBestData.Unit.meters, int resolution = 5, string carClass = null)
    {
        if (driversDictionary == null)
        {
            driversDictionary = new ConcurrentDictionary<int, DriverRH>();
        }

        if (carClass != null)
        {
            if (!classPosDictionary.ContainsKey(carClass))
            {
                classPosDictionary[carClass] = new ConcurrentDictionary<int, int>();
            }
            if (!classBestLapObjDictionary.ContainsKey(carClass))
            {
                classBestLapObjDictionary[carClass] = new List<SessionBestObject>();
            }
            if (!classBestSectorsObjDictionary.ContainsKey(carClass))
            {
                classBestSectorsObjDictionary[carClass] = new List<SessionBestObject>[sectorCount];
                for (int i = 0; i < classBestSectorsObjDictionary[carClass].Length; i++)
                {
                    classBestSectorsObjDictionary[carClass][i] = new List<SessionBestObject>();
                }
            }
        }
        driversDictionary[driverID] = new DriverRH(sectorCount, lapsCompleted, trackLength, hasOpponentsData, unit, resolution, carClass);
    }

    /// <summary>
    /// Laps are invalidated before the finished flag is set when requested; the state string is
    /// stored in the driver's info dictionary, where GetDriverIsDisqualified reads it.
    /// </summary>
    public static void SetDriversFinishedState(int driverID, string state, bool invalidateLaps = false)
    {
        if (!driversDictionary.ContainsKey(driverID))
        {
            AddKeyNotFount("driversDictionary", driverID.ToString() + "] @ 807");
            return;
        }

        if (invalidateLaps)
        {
            InvalidateLapsOnDSQ(driverID);
        }

        driversDictionary[driverID].isFinished = true;
        AddorUpdate_Drivers_InfoDict(driverID, KeyShort.DriverState, state);
    }

    public static bool GetDriversFinishedState(int driverID)
    {
        if (!driversDictionary.ContainsKey(driverID))
        {
            AddKeyNotFount("driversDictionary", driverID.ToString() + "] @ 819");
            return false;
        }
        return driversDictionary[driverID].isFinished;
    }

    /// <summary>
    /// True only when the driver is finished and its DriverState text equals "DSQ", which
    /// SetDriversFinishedState with state "DSQ" satisfies.
    /// </summary>
    public static bool GetDriverIsDisqualified(int driverID)
    {
        if (!driversDictionary.ContainsKey(driverID))
        {
            AddKeyNotFount("driversDictionary", driverID.ToString() + "] @ 962");
            return false;
        }
        if (driversDictionary[driverID].isFinished &&
            driversDictionary[driverID].infoDictionary.ContainsKey(KeyShort.DriverState) &&
            driversDictionary[driverID].infoDictionary[KeyShort.DriverState].ToString() == "DSQ")
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// An unknown id returns default(CustomTimes) after logging.
    /// </summary>
    public static CustomTimes GetDriverTimePenaltiesList(int driverID)
    {
        if (!driversDictionary.ContainsKey(driverID))
        {
            AddKeyNotFount("driversDictionary", driverID.ToString() + "] @ 830");
            return default(CustomTimes);
        }
        return driversDictionary[driverID].TimePenalty;
    }

    /// <summary>
    /// Stores the penalty on the driver and mirrors it into the info dictionary under PenaltyTime
    /// so it can be read like other driver info.
    /// </summary>
    public static void SetDriverTimePenalty(int driverID, CustomTimes penaltyTime)
    {
        if (driversDictionary == null) { return; }
        if (!driversDictionary.ContainsKey(driverID))
        {
            AddKeyNotFount("driversDictionary", driverID.ToString() + "] @ 846");
            return;
        }
        
        driversDictionary[driverID].TimePenalty = penaltyTime;
        AddorUpdate_Drivers_InfoDict(driverID, KeyShort.PenaltyTime, driversDictionary[driverID].TimePenalty);
    }
    
    /// <summary>
    /// ConcurrentDictionary.Keys is a snapshot, so drivers added later are not in the returned
    /// collection.
    /// </summary>
    public static ICollection<int> GetDriverIDs()
    {
        if (driversDictionary == null)
        {
            driversDictionary = new ConcurrentDictionary<int, DriverRH>();
        }
        return driversDictionary.Keys;
    }

    public static int GetDriversCount()
    {
        if (driversDictionary == null)
        {
            driversDictionary = new ConcurrentDictionary<int, DriverRH>();
        }
        return driversDictionary.Count;
    }

    /// <summary>
    /// An unknown id returns 0 after logging, the same value a driver with no laps gives.
    /// </summary>
    public static int GetDriversLapCount(int driverID)
    {
        if (!driversDictionary.ContainsKey(driverID))
        {
            AddKeyNotFount("driversDictionary", driverID.ToString() + "] @ 883");
            return 0;
        }
        return driversDictionary[driverID].laps.Count;
    }
}
