/*
 * Holds per-driver timing state: lap times with sector splits, a display colour per lap, per-lap
 * distance samples, and concurrent dictionaries keyed by KeyShort that hold the values shown for
 * the driver. DriverRH's constructor sizes everything from the sector count (at least 1) and the
 * completed lap count. Lap and LapColors describe one lap, and their copy constructors build new
 * arrays rather than sharing the source's. TemporaryObjects holds small helper types.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Race_Hub_Scripts.Services.Helpers;
using static Race_Hub_Scripts.Services.Helpers.PersonalBestData;

namespace Race_Hub_Scripts.Services.SimData
{
    public class DriverRH
    {
        /// <summary>
        /// One list of lap numbers per sector; the array length is fixed by the constructor's
        /// sector count.
        /// </summary>
        public List<int>[] bestSectorsLapNums;
        public List<int>  bestLapNums = new List<int>();
        /// <summary>
        /// Starts at 1. The constructor passes its current int value into a CustomInt, so later
        /// assignments here do not reach that dictionary entry by themselves.
        /// </summary>
        public int inSector = 1;
        public List<Lap> laps;
        public List<LapColors> lapsColor;
        public Unit lapsDataUnit;
        public int lapsDataResolution;
        public List<int[]> lapsData;

        public string carClassName;
        public int sectorCompleted = 0;
        public double lapDistanceInPercent = 0;
        public double totalDistanceInPercent = 0;
        public PitState PitState;
        public bool inLap;
        public bool outLap;
        public bool hotLap;
        public CustomTimes totalLapsCompletedTime;
        public CustomTimes TimePenalty = new CustomTimes(TimeType.TimerDown, 3);
        public int currentLapIdxWritten;
        public ConcurrentDictionary<KeyShort, object> infoDictionary = new ConcurrentDictionary<KeyShort, object>();
        public ConcurrentDictionary<KeyShort, ColorStyleNamesDisplay> colorDictionary = new ConcurrentDictionary<KeyShort, ColorStyleNamesDisplay>();
        public ConcurrentDictionary<KeyShort, DateTime> lastChangedDictionary = new ConcurrentDictionary<KeyShort, DateTime>();
        public ConcurrentDictionary<KeyShort, CustomTimes> deltaDictionary = new ConcurrentDictionary<KeyShort, CustomTimes>();
        public bool isFinished;

        /// <summary>
        /// Creates lapsCompleted + 1 entries in laps, lapsColor and lapsData. For example,
        /// lapsCompleted 2 gives indices 0–2. Only lapsData[0] is allocated, with trackLength /
        /// resolution ints: 5000 m at resolution 5 gives 1000. A negative lap count is treated as 0
        /// and a non-positive sector count as 1.
        /// </summary>
        public DriverRH(int sectorCount, int lapsCompleted, double trackLength, bool hasOpponentData ,Unit unit = Unit.meters, int resolution = 5, string carClass = null)
        {
            if (sectorCount <= 0)
            {
                sectorCount = 1;
            }
            carClassName = carClass;
            bestSectorsLapNums = new List<int>[sectorCount];
            for (int i = 0; i < sectorCount; i++)
            {
                bestSectorsLapNums[i] = new List<int>();
            }
            laps = new List<Lap>();
            lapsColor = new List<LapColors>();
            lapsData = new List<int[]>();
            lapsDataResolution = resolution;
            lapsDataUnit = unit;
            if (lapsCompleted < 0)
            {
                lapsCompleted = 0;
            }     
            for (int i = 0; i < lapsCompleted + 1; i++)
            {
                laps.Add(new Lap(sectorCount));
                lapsColor.Add(new LapColors(sectorCount));
                lapsData.Add(null);
            }
            lapsData[0] = new int[(int)(trackLength / resolution)];
            
            //infoDictionary
            KeyShort keyLapTime =KeyShort.CurLpt;
            KeyShort keyLastLapTime = KeyShort.LastLpt;
            KeyShort keyBestLapTime =KeyShort.BestLpt;
            KeyShort keyInvalid = KeyShort.InvalidCurrentLap;
            
            infoDictionary[keyLapTime] = new CustomTimes(TimeType.Realtime);
            infoDictionary[keyLastLapTime] = new CustomTimes(TimeType.Realtime);
            infoDictionary[keyBestLapTime] = new CustomTimes(TimeType.Realtime);
            infoDictionary[keyInvalid] = false;
            
            // Each base key is incremented once per sector, so the enum must place its sector keys
            // directly after each base. With 3 sectors, CurLpt+1 to CurLpt+3 hold the sector
            // times.
            for (int i = 0; i < sectorCount; i++)
            {
                keyLapTime++;
                keyLastLapTime++;
                keyBestLapTime++;
                keyInvalid++;
                infoDictionary[keyLapTime] = new CustomTimes(TimeType.Sector);
                infoDictionary[keyLastLapTime] = new CustomTimes(TimeType.Sector);
                infoDictionary[keyBestLapTime] = new CustomTimes(TimeType.Sector);
                infoDictionary[keyInvalid] = false;
            }
            infoDictionary[KeyShort.Sect] = new CustomInt(this.inSector);
            // totalLapsCompletedTime has no initializer and is not set before this line, so the
            // entry holds null until something replaces it.
            infoDictionary[KeyShort.RaceTime] = this.totalLapsCompletedTime;
            infoDictionary[KeyShort.DffBest] = new CustomTimes(TimeType.Difference);
            // The opponent-relative keys exist only when opponent data is available, so readers
            // must handle these keys being absent.
            if (hasOpponentData)
            {
                infoDictionary[KeyShort.RTDLead] = new CustomTimes(TimeType.Difference);
                infoDictionary[KeyShort.RTDAhead] = new CustomTimes(TimeType.Difference);
                infoDictionary[KeyShort.DffSB] = new CustomTimes(TimeType.Difference);
            }
        }
    }

    public class SessionBestObject
    {
        public int driverID;
        /// <summary>
        /// Starts at -1, below any valid index into a driver's lap list.
        /// </summary>
        public int lapNum = -1;
    }

    public class Lap
    {
        public CustomTimes[] sectors;
        public CustomTimes time;

        /// <summary>
        /// Every time starts as a fresh CustomTimes, and a non-positive sector count gives one
        /// sector.
        /// </summary>
        public Lap(int sectorCount)
        {
            if(sectorCount <= 0)
            {
                sectorCount = 1;
            }
            this.time = new CustomTimes(TimeType.Realtime);
            this.sectors = new CustomTimes[sectorCount];
            for (int i = 0; i < this.sectors.Length; i++)
            {
                this.sectors[i] = new CustomTimes(TimeType.Sector);
            }

        }

        /// <summary>
        /// Deep copy: each time is rebuilt from the source's milliseconds and invalid flag. A null
        /// or empty source sector array gives one blank sector.
        /// </summary>
        public Lap(Lap lap)
        {
            this.time = new CustomTimes(lap.time.totalTimeInMS, lap.time.inValid, 3, false, TimeType.Realtime);
            var sectorCount = 0;
            if(lap.sectors != null)
            {
                sectorCount = lap.sectors.Length;
            }
            if(sectorCount <= 0)
            {
                sectorCount = 1;
            }
            this.sectors = new CustomTimes[sectorCount];
            for (int i = 0; i < this.sectors.Length; i++)
            {
                if (lap.sectors == null || i >= lap.sectors.Length)
                {
                    this.sectors[i] = new CustomTimes(TimeType.Sector);
                    continue;
                }
                this.sectors[i] = new CustomTimes(lap.sectors[i].totalTimeInMS, lap.sectors[i].inValid, 3, false, TimeType.Sector);
            }
        }

        /// <summary>
        /// sectorTimes must not be null, since its length is read directly. An empty array gives
        /// zero sectors here, unlike the other constructors.
        /// </summary>
        public Lap(CustomTimes lapTime, CustomTimes[] sectorTimes)
        {
            this.time = new CustomTimes(lapTime.totalTimeInMS, lapTime.inValid, 3, false, TimeType.Realtime);
            this.sectors = new CustomTimes[sectorTimes.Length];
            for (int i = 0; i < this.sectors.Length; i++)
            {
                this.sectors[i] = new CustomTimes(sectorTimes[i].totalTimeInMS, sectorTimes[i].inValid, 3, false, TimeType.Sector);
            }
        }
    }

    public class LapColors
    {
        public ColorStyleNamesDisplay time;
        public ColorStyleNamesDisplay[] sectors;

        /// <summary>
        /// Every sector starts as NORMAL_OFFWHITE; time is left at the enum's default value.
        /// </summary>
        public LapColors(int sectorCount)
        {
            if(sectorCount <= 0)
            {
                sectorCount = 1;
            }
            this.sectors = new ColorStyleNamesDisplay[sectorCount];
            for (int i = 0; i < this.sectors.Length; i++)
            {
                this.sectors[i]=ColorStyleNamesDisplay.NORMAL_OFFWHITE;
            }
        }

        /// <summary>
        /// Copies the colour values into a new array; lap.sectors must not be null.
        /// </summary>
        public LapColors(LapColors lap)
        {
            this.time = lap.time;
            this.sectors = new ColorStyleNamesDisplay[lap.sectors.Length];
            for (int i = 0; i < this.sectors.Length; i++)
            {
                this.sectors[i] = lap.sectors[i];
            }
        }

        public LapColors(ColorStyleNamesDisplay lapColor, ColorStyleNamesDisplay[] sectorColor)
        {
            this.time = lapColor;
            this.sectors = new ColorStyleNamesDisplay[sectorColor.Length];
            for (int i = 0; i < this.sectors.Length; i++)
            {
                this.sectors[i] = sectorColor[i];
            }
        }
    }

    namespace TemporaryObjects
    {
        public class Col16Bit
        {
            public Col16Bit() { }
            /// <summary>
            /// Holds one value as two bytes, most significant first.
            /// </summary>
            public Col16Bit(byte msb, byte lsb)
            {
                this.MSB = msb;
                this.LSB = lsb;
            }
            public byte MSB { get; set; }
            public byte LSB { get; set; }
        }

        public struct Track
        {
            public string Name;
            public int RaceLimit;
            public int PractLimit;
            public int PlExit; //Pitlane Exit in Percentage
            public int PlEnt; //Pitlane Entry in Percentage
            public int length;
            public bool GarageRight;
            public double Sect_1;
            public double Sect_2;
            public double[] GarageSpot;
        }

        public enum availableNew
        {
            /// <summary>
            /// notavailable, No and Unavailable are aliases of Off (0), so they compare equal, and
            /// ToString on 0 does not guarantee which of these names it returns.
            /// </summary>
            Off = 0, CarDepending, TrackDepending, SessionDepending, On, notavailable = Off, No = Off, Unavailable = Off
        }
    }
}
