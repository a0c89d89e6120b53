using Race_Hub_Scripts.Services.Helpers;
using Race_Hub_Scripts.Services.SimData;
using Race_Hub_Scripts.Services.SimData.UDP;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine;

namespace Assets.Race_Hub_Scripts.Services.SimData.GameClasses
{
    public class GridA
    {
        CodeMasterExtended data;
        /// <summary>
        /// This id is passed to SimRunning and, as a string, to CarTrackSessionChange.
        /// </summary>
        Sim_ID simID = Sim_ID.GridA; //used so that mulitple sims can read this file, but each has their own sim id (Dirtrally has a unique UDP packet)
        /// <summary>
        /// Every lap, sector and player call in this class uses this single driver slot.
        /// </summary>
        const int driverIndex = 1;
        Dictionary<string, string> trackDict;
        float oldElapsedTime = 0;
        bool flashback;
        float flashbackTime = 0;
        bool isReset;
        bool refreshLCD = false;
        double trackLength = 0;
        bool isDrag;
        int MaxGear;
        float maxRPM = 0;
        float idleRPM = 0;
        bool Finished;
        float oldLaps;
        float oldCurrentLaptime;
        string Session;
        /// <summary>
        /// The constructor blocks, running the receive loop until the sim stops. It only returns
        /// after the final Clear.
        /// </summary>
        public GridA(List<string> ProcessNames)
        {
            refreshLCD = false;
            loadTrackDict();
            // This sets isReset before any packet arrives, so the first valid packet registers the
            // car, track and session.
            Reset_All_Data();
            Session = "";
            bool noData = true;
            int timeNow = Environment.TickCount;
            // An exception inside the loop is logged and the loop carries on with the next
            // receive.
            while (SimConnect.SimRunning(ProcessNames, simID)) //main loop while the sim is running
            {
                try
                {
                    List<byte[]> rcvList = Receive.GetData(); //get udp data. see Receive.cs -> Receive.GetData()
                    if (rcvList == null)
                    {
                        if (noData == false && timeNow + 2000 < Environment.TickCount)//if in an active session..and the timer hits 2000ms w/out any data
                        {
                            noData = true;
                        }
                        // Sleeping for 1 ms keeps the loop from spinning while no data is
                        // arriving.
                        Thread.Sleep(1);//just sleep - nothing to do till sim sends data
                        continue;
                    }
                    foreach (byte[] receiveBytes in rcvList)
                    {
                        ProcessPacket(receiveBytes);
                        // timeNow marks the time of the last packet, which is the base for the
                        // 2000 ms no-data window.
                        timeNow = Environment.TickCount;//update the tick
                        noData = false;
                    }
                }
                catch (Exception ex)
                {
                    GlobalSimData.AddException(ex);
                }
            }
            // Clearing the driver's data when the sim closes stops stale values from staying
            // visible.
            GlobalSimData.Clear(driverIndex, false);//we have exited the while loop, so the sim has closed: reset data etc
        }
        void ProcessPacket(byte[] receiveBytes)//this method is called many times after receiving data. this is where we process the data
        {
            if (receiveBytes == null)
            {
                return;
            }
            try
            {
                // The packet bytes are mapped onto CodeMasterExtended in field order. A packet
                // that fails to convert or process is dropped, and the next one is handled
                // normally.
                data = ByteCaster.GetStructure<CodeMasterExtended>(receiveBytes);
                ProcessData();
                if (refreshLCD)//refreshes LCD screens as the sim is running (otherwise it stops refreshing when the game is paused)
                {
                    GlobalSimData.OnSimDataUpdated();
                }
                // This is cleared after every packet. A packet rejected early in ProcessData
                // therefore does not trigger an LCD refresh.
                refreshLCD = false;
            }
            catch { }

        }
        public void ProcessData()//detect when user has switched tracks/cars, reset etc
        {
            // A packet with zero or negative elapsed time, total laps or track size is dropped
            // before any state changes. The old* values then stay from the last accepted packet,
            // so the next comparisons still run against it.
            if (data.timeElapsed <= 0 || data.LapsTotal <= 0 || data.Tracksize <= 0)
                return;

            // Elapsed time going backwards means one of three things: a reload (negative distance
            // or meter), a drag restart, or a flashback. Only a flashback keeps the session
            // running.
            if (oldElapsedTime > data.timeElapsed)//almost all variables are needed to calculate the amount of time lost via flasbacks the user may use
            {
                if (data.distance < 0 || data.Meter < 0)
                {
                    Reset_All_Data();//distance cannot be less than 0 - so game has reset data (like when loading)
                }
                else if (isDrag)
                {
                    Reset_All_Data();//always reset for a drag
                }
                else
                {
                    flashback = true;//flashback used
                    // For example, with old elapsed 125.0 and new 120.5, flashbackTime grows by
                    // 4.5. The elapsed time shown is then 120.5 + 4.5 = 125.0, so the clock never
                    // runs backwards. This adds up over repeated flashbacks and is cleared only by
                    // Reset_All_Data.
                    flashbackTime += oldElapsedTime - data.timeElapsed;//store how much time has gone by the user has flashbacked, to add to elapsed time shown
                }
            }
            else //can clear the flashback bool
            {
                flashback = false;
            }
            // These checks are skipped while a flashback is active, because a flashback
            // legitimately moves the lap count and lap time backwards.
            if (!flashback) //lap count can never decrease, start a new session to be safe
            {
                if (data.LapsCompleted < oldLaps)
                {
                    Reset_All_Data();
                }
                //previous laptime is 0, and the current laps have finished
                if (data.lapTimeCurrent < oldCurrentLaptime && data.LapsCompleted == oldLaps)
                {
                    Reset_All_Data();
                }
            }
            //these variables are grabbed to calculate if a user has switched to a different car
            if (idleRPM != data.m_idle_rpm || maxRPM != data.maxEngineRPM || MaxGear != data.maxGear || trackLength != data.Tracksize)
            {
                Reset_All_Data();
            }
            // isReset is set only by Reset_All_Data. A reset earlier in this same call is
            // therefore followed straight away by this block, which registers the new session
            // before any lap or sector data is added. It runs once per reset.
            if (isReset) //isreset bool has been hit
            {
                //store the car/track data to start a new session
                idleRPM = data.m_idle_rpm;
                maxRPM = data.maxEngineRPM;
                MaxGear = Convert.ToInt32(data.maxGear);
                trackLength = data.Tracksize;
                string carName = GetCarHexName(data.maxGear, data.maxEngineRPM, data.m_idle_rpm);
                hexObject trackObject = GetTrackObject(data.Tracksize, data.x, data.y, data.lapTimeCurrent);
                // Unknown tracks are named by their hex string, so they never contain "Drag" and
                // never enter drag mode.
                if (trackObject.name.Contains("Drag"))
                {
                    Session = "Drag"; //session name
                    isDrag = true;
                }
                else
                {
                    // The conditions are checked in order: negative distance means Race, otherwise
                    // negative meter means Stage, otherwise Unknown.
                    if (data.distance < 0) //distance is 0 unless pocketbike
                    {
                        Session = "Race";
                    }
                    else if (data.Meter < 0)
                    {
                        Session = "Stage"; //meter is 0 unless rally stage
                    }
                    else
                    {
                        Session = "Unknown"; //not a stage or a pocket bike
                    }
                }
                // The session is keyed by hexName rather than the display name, so variants that
                // share a size stay distinct.
                GlobalSimData.CarTrackSessionChange(simID.ToString(), carName, trackObject.hexName, Session, "", true);
                GlobalSimData.AddDriver(driverIndex, Convert.ToInt32(data.LapsCompleted), data.Tracksize);
                GlobalSimData.SetPlayerID(driverIndex);// (verified)
                GlobalSimData.SetRaceLength(new RaceLength(Convert.ToInt32(data.LapsTotal)));// (verified)
                GlobalSimData.SetMaxGear(MaxGear);//used to calculate gear indicator colors on the LCD display // (verified)
                // Max RPM and live RPM (below) are both scaled by 10 so that they stay in
                // proportion to each other.
                GlobalSimData.SetMaxRPM(data.maxEngineRPM * 10d); // (verified)
                GlobalSimData.SetSessionName(Session);// (verified)
                GlobalSimData.SetTrackName(trackObject.name);// (verified)
                isReset = false;
            }
            CustomTimes currlapTimes = new CustomTimes(data.lapTimeCurrent, false);

            // Elapsed time includes flashbackTime, so it keeps increasing across flashbacks.
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Elapsedtime, new CustomTimes((double)(data.timeElapsed + flashbackTime), false)); // (verified)

            int lapCount = GlobalSimData.GetDriversLapCount(driverIndex);//return the lap count of the last lap was complete for this driver
            // The stored lap count is compared with LapsCompleted + 1. With LapsCompleted = 2 and
            // a stored count of 2, the lap just finished is added using LastLapTime.
            if (lapCount < data.LapsCompleted + 1)//previous lap has completed
            {
                GlobalSimData.AddLap(driverIndex, new CustomTimes(data.LastLapTime, false, 3), Convert.ToInt32(data.LapsCompleted), Confirmed.LapAndFinalSectorConfirmed);//store the lap
                //if the current lapcount is reached the max number of lap - the player must have finished
                if (data.LapsCompleted >= data.LapsTotal)
                {
                    Finished = true;
                }
            }
            else if (lapCount != (data.LapsCompleted + 1) && flashback)//we are in a post lap section that requires flashback fix(flashback) . fix current laptime (not stored yet)
            {
                GlobalSimData.RemoveLaps(driverIndex, Convert.ToInt32(data.LapsCompleted + 1), Convert.ToInt32(data.sector + 1));
            }
            // The sector value runs 0–2, so adding 1 gives the count 1–3 used by the stored sector
            // totals.
            int currentSectorCount = Convert.ToInt32(data.sector + 1);//sector is 0 - 2, so convert to count
            int driverSectorCount = GlobalSimData.GetDriversInSector(driverIndex);//how many sectors are currently stored that makes up this lap
            if (driverSectorCount < currentSectorCount) //sector has completed - store the current sector data
            {
                // The global sector count only grows here, up to the highest sector seen.
                if (currentSectorCount > GlobalSimData.GetSectorCount())
                {
                    GlobalSimData.ChangeSectorCount(currentSectorCount);
                }
                // Sectors 1 and 2 come straight from the packet's sector times.
                if (currentSectorCount == 2)
                {
                    GlobalSimData.AddCurrentSector(driverIndex, new CustomTimes(data.currS1, false, 3), 1); // (verified)
                }
                else if (currentSectorCount == 3)
                {
                    GlobalSimData.AddCurrentSector(driverIndex, new CustomTimes(data.currS2, false, 3), 2);//(verified)
                }
                else //this is for reverse tracks..the ++ on the sectorCount doesn't work (my reverse drift track has 3 card sectors, but 4 monitor sectors) :/
                {
                    // Sectors beyond 3 have no packet field, so their time is derived. For
                    // example, a current lap of 95000 ms minus 60000 ms for the earlier sectors
                    // gives a 35000 ms sector.
                    CustomTimes prevCombinedSectorTime = GlobalSimData.GetCombinedSectorTime(driverIndex, currentSectorCount - 2, 0);
                    // If the lap time is not past the earlier sectors, subtracting would give zero
                    // or a negative time, so the whole current lap time is stored instead.
                    if (currlapTimes.totalTimeInMS > prevCombinedSectorTime.totalTimeInMS) //fix for when player restarts before sector split
                    {
                        GlobalSimData.AddCurrentSector(driverIndex, new CustomTimes(currlapTimes.totalTimeInMS - prevCombinedSectorTime.totalTimeInMS, false, 3), currentSectorCount - 1);
                    }
                    else
                    {
                        GlobalSimData.AddCurrentSector(driverIndex, currlapTimes, currentSectorCount - 1);
                    }
                }
            }
            else if (driverSectorCount > currentSectorCount && flashback)//in post sector data therefore need remove sector data
            {
                GlobalSimData.RemoveSector(driverIndex, currentSectorCount);
            }

            // For example, distance 3.4 with LapsCompleted 3 gives 0.4. A negative result is
            // clamped to 0.
            double lapsComplete = data.distance - data.LapsCompleted;
            if (lapsComplete < 0) //mostly for a pocket bike run
            {
                lapsComplete = 0;
            }

            //use to update colors of sectors + live leaderboard (for some reason my other sims don't need this)
            if (!Finished)//drag doesn't always get 0 for x and y pos: cars continue to move post dragstrip (so it may say stage position is 1 at the end of the drag, instead of 0.15)//the hockenheim bug again: it has a pit store - so they can spectate their car pitting at the start of the track before joining in to the GridA
            {
                GlobalSimData.UpdateCurrentLapTime(driverIndex, currlapTimes, Convert.ToInt32(data.sector + 1), lapsComplete); //Hockenheim: speed == 0 && x ==0 && y == 0 pit beside track at start	
            }
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Pos, new CustomInt(Convert.ToInt32(data.position))); // (verified)
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Throttle_Bar, data.throttle);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Brake_Bar, data.brake);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Clutch_Bar, data.clutch);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Steering_D_Bar, data.steer);
            // The gear value 10 is mapped to -1 for reverse.
            if (data.gear == 10)//when you are in reverse
            {
                GlobalSimData.UpdateGear(-1);  //(verified)
            }
            else
            {
                GlobalSimData.UpdateGear(Convert.ToInt32(data.gear));  //(verified)
            }
            // This uses the same ×10 factor as SetMaxRPM.
            GlobalSimData.UpdateRPM(data.rpm * 10d); // (verified)
            GlobalSimData.UpdateSpeedMeterPerSecond(data.speed); // (verified)
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.FLBrakeTemp, data.BrakeTemps_fl);
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.FRBrakeTemp, data.BrakeTemps_fr);
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.RLBrakeTemp, data.BrakeTemps_bl);
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.RRBrakeTemp, data.BrakeTemps_br);
            GlobalSimData.WheelLockups(data.speed, data.wheel_speed_fl, data.wheel_speed_fr, data.wheel_speed_bl, data.wheel_speed_br);
            // The old* values are saved last, after every comparison, so the next packet is
            // compared with this one.
            refreshLCD = true;//we need to refresh the LCD each loop - as the sim also stop sending packets when paused
            oldCurrentLaptime = data.lapTimeCurrent;//used to help detect when user has reset during an active race
            oldLaps = data.laps;
            oldElapsedTime = data.timeElapsed;
        }

        /// <summary>
        /// This guard makes repeated resets before the next session registration a no-op, so
        /// GlobalSimData is cleared only once. Car RPM and gear values are kept; only the track
        /// length is zeroed.
        /// </summary>
        void Reset_All_Data()
        {
            if (isReset)//we have already reset - its possible that the reset code could run 2x before the isReset bool is set to true (it does a little..not much.)
            {
                return;
            }
            GlobalSimData.Clear(driverIndex, false);
            // A valid packet always has Tracksize > 0, so a track length of 0 can never match one.
            // The car/track change check keeps firing until the isReset block stores new values.
            trackLength = 0;//for the new session
            flashback = false;
            flashbackTime = 0;
            // Taking these from the current packet stops the lap-decrease and lap-time checks from
            // firing again on the packet that caused the reset.
            oldLaps = data.laps;
            oldCurrentLaptime = data.lapTimeCurrent;
            Session = "Unknown";
            isDrag = false;
            Finished = false;
            isReset = true;
        }
        /// <summary>
        /// Convert.ToInt32 rounds the gear to the nearest whole number, with ties going to the even
        /// number. For example, 6.0 gives "6_&lt;maxRpm hex&gt;_&lt;idleRpm hex&gt;".
        /// </summary>
        string GetCarHexName(float maxGear, float maxRPM, float idleRPM)//used to make "Car ID" for UI, via a few car variables. Similar method needed for the non-unique cars (like car pack cars) to separate differnet cars
        {
            string gearStr = Convert.ToInt32(maxGear).ToString();
            string maxRpmStr = Misc.ToHexString(maxRPM);
            string idleRpmStr = Misc.ToHexString(idleRPM);
            return gearStr + "_" + maxRpmStr + "_" + idleRpmStr;
        }
        /// <summary>
        /// hexName is the id used for the session, and name is the text shown for the track.
        /// </summary>
        struct hexObject
        {
            public string hexName;
            public string name;
        }
        /// <summary>
        /// Tracks are looked up by the hex string of the track size. A size not in the table uses
        /// that hex string as both its name and its id.
        /// </summary>
        hexObject GetTrackObject(float trackSize, float x_Pos, float y_Pos, float laptime) //get the track name+ a hex of the name, using xyz + track size
        {
            hexObject hex = new hexObject();
            // The table is rebuilt if it is null or empty before the lookup.
            if (trackDict == null)
            {
                loadTrackDict();
            }
            if (trackDict.Count == 0)
            {
                loadTrackDict();
            }
            string Hex = Misc.ToHexString(trackSize);
            hex.hexName = Hex;
            if (trackDict.ContainsKey(Hex))
            {
                hex.name = trackDict[Hex];
            }
            else
            {
                hex.name = Hex;
            }
            bool sameTrackSize = false;
            // These track sizes are shared by two layouts. Position is used to tell them apart,
            // and each variant gets its own fixed hexName so it is stored separately.
            if (Hex == "0x44F83BBE")
            {
                sameTrackSize = true;
                if (x_Pos < 666.3 && y_Pos > 59.1) //reverse
                {
                    hex.name = "Circuit of the Americas [Club Reverse]";
                    hex.hexName = "0x00000001";
                }
            }
            else if (Hex == "0x44906019")
            {
                sameTrackSize = true;
                if (x_Pos > -329.5 && y_Pos < -111.7) //reverse
                {
                    hex.name = "Autosport Raceway [Drift Reverse]";
                    hex.hexName = "0x00000002";
                }
            }
            else if (Hex == "0x43E215D0")
            {
                sameTrackSize = true;
                if (x_Pos > 191.4 && y_Pos > -40.1) //reverse
                {
                    hex.name = "Hockenheimring [Drift Reverse]";
                    hex.hexName = "0x00000003";
                }
            }
            else if (Hex == "0x4519E052")
            {
                sameTrackSize = true;
                if (x_Pos > -67.3 && y_Pos < -602.4) //reverse
                {
                    hex.name = "Circuit Mont-Tremblant [North Loop Reverse]";
                    hex.hexName = "0x00000004";
                }
            }
            else if (Hex == "0x4510D4F6")
            {
                sameTrackSize = true;
                if (x_Pos < 248.1 && y_Pos < -1103.55) //reverse
                {
                    hex.name = "Okutama [Sprint B]";
                    hex.hexName = "0x00000005";
                }
            }
            // For tracks that share a size, position decides the layout only when the session is
            // picked up at lap time 0. Any other lap time gives the fixed "Unknown" id instead.
            if (laptime != 0 && sameTrackSize)
            {
                hex.name = "Unknown";
                hex.hexName = "0x00000000";
            }

            return hex;
        }


        //hard coded - so unique tracks can be fixed evens if they have a new track size
        void loadTrackDict()
        {
            trackDict = new Dictionary<string, string>();
            trackDict.Add("0x457729AA", "Brands Hatch GP");
            trackDict.Add("0x45772A21", "Brands Hatch GP [Reverse]");
            trackDict.Add("0x44F6487B", "Brands Hatch Indy");
            trackDict.Add("0x44F646E9", "Brands Hatch Indy [Reverse]");
            trackDict.Add("0x459152EC", "Algarve [Sport]");
            trackDict.Add("0x45754927", "Algarve [GP]");
            trackDict.Add("0x458348D5", "Algarve [National]");
            trackDict.Add("0x458833E5", "Algarve [Club]");
            trackDict.Add("0x45AC5D12", "Circuit of the Americas [GP]");
            trackDict.Add("0x45AC5D10", "Circuit of the Americas [GP Reverse]");
            trackDict.Add("0x4569E723", "Circuit of the Americas [National]");
            trackDict.Add("0x4569E72B", "Circuit of the Americas [National Reverse]");
            trackDict.Add("0x44F83BBE", "Circuit of the Americas [Club]");
            trackDict.Add("0x45C1F36A", "Mount Panorama [Motor Racing]");
            trackDict.Add("0x45C1F368", "Mount Panorama [Motor Racing Reverse]");
            trackDict.Add("0x45B6CA4A", "Autosport Raceway [GP]");
            trackDict.Add("0x45724200", "Autosport Raceway [Infield]");
            trackDict.Add("0x457DCB79", "Autosport Raceway [Oval]");
            trackDict.Add("0x451420B0", "Autosport Raceway [Club]");
            trackDict.Add("0x45347462", "Autosport Raceway [National]");
            trackDict.Add("0x44906019", "Autosport Raceway [Drift]");
            trackDict.Add("0x458ED246", "Hockenheimring [GP]");
            trackDict.Add("0x4521E317", "Hockenheimring [Motodrom]");
            trackDict.Add("0x4566DC98", "Hockenheimring [Short]");
            trackDict.Add("0x454B0712", "Hockenheimring [Short B]");
            trackDict.Add("0x43E215D0", "Hockenheimring [Drift]");
            trackDict.Add("0x457D1AB8", "Indianapolis [Sport]");
            trackDict.Add("0x457766F2", "Indianapolis [GP]");
            trackDict.Add("0x457F084A", "Indianapolis [Oval]");
            trackDict.Add("0x4579A0E1", "Indianapolis [Infield]");
            trackDict.Add("0x45799E0C", "Indianapolis [North]");
            trackDict.Add("0x45A6C656", "Istanbul [GP]");
            trackDict.Add("0x4575624E", "Istanbul [Intermediate]");
            trackDict.Add("0x45A6C693", "Istanbul [GP B]");
            trackDict.Add("0x457566DD", "Istanbul [Intermediate B]");
            trackDict.Add("0x4574125E", "Circuito del Jarama [GP]");
            trackDict.Add("0x4574125A", "Circuito del Jarama [GP Reverse]");
            trackDict.Add("0x458464D7", "Circuit Mont-Tremblant [GP]");
            trackDict.Add("0x458464D5", "Circuit Mont-Tremblant [GP Reverse]");
            trackDict.Add("0x4519E052", "Circuit Mont-Tremblant [North Loop]");
            trackDict.Add("0x44EE3DC3", "Circuit Mont-Tremblant [South Loop]");
            trackDict.Add("0x44EE3EFA", "Circuit Mont-Tremblant [South Loop Reverse]");
            trackDict.Add("0x45C53F35", "Okutama [Grand]");
            trackDict.Add("0x4510D4F6", "Okutama [Sprint]");
            trackDict.Add("0x45C53F39", "Okutama [Grand B]");
            trackDict.Add("0x45273FCF", "Okutama [Drift]");
            trackDict.Add("0x4587035C", "Red Bull Ring [GP]");
            trackDict.Add("0x4587035E", "Red Bull Ring [GP Reverse]");
            trackDict.Add("0x4512221D", "Red Bull Ring [South]");
            trackDict.Add("0x45122221", "Red Bull Ring [South Reverse]");
            trackDict.Add("0x44E6EA14", "Red Bull Ring [North]");
            trackDict.Add("0x44E6E8AC", "Red Bull Ring [North Reverse]");
            trackDict.Add("0x45AD8010", "Sepang [GP]");
            trackDict.Add("0x45AD8006", "Sepang [GP Reverse]");
            trackDict.Add("0x452DFDF8", "Sepang [North]");
            trackDict.Add("0x452DFDF4", "Sepang [North Reverse]");
            trackDict.Add("0x4523167B", "Sepang [South]");
            trackDict.Add("0x4523166A", "Sepang [South Reverse]");
            trackDict.Add("0x45DA9F1D", "Spa [GP]");
            trackDict.Add("0x45DAA6D3", "Spa [Sportscar]");
            trackDict.Add("0x45DAA64C", "Spa [GP Reverse]");
            trackDict.Add("0x45DAA708", "Spa [Sportscar Reverse]");
            trackDict.Add("0x45AD4366", "Yas Marina [GP]");
            trackDict.Add("0x4593970E", "Yas Marina [Championship]");
            trackDict.Add("0x4542A92B", "Yas Marina [International]");
            trackDict.Add("0x45123F3F", "Yas Marina [South]");
            trackDict.Add("0x4510E2B4", "Yas Marina [Paddock]");
            trackDict.Add("0x44759317", "Yas Marina [Drift]");
            trackDict.Add("0x44759316", "Yas Marina [Drift B]");
            trackDict.Add("0x45B836BA", "Silverstone [GP]");
            trackDict.Add("0x45B837D3", "Silverstone [GP Reverse]");
            trackDict.Add("0x45A05A66", "Silverstone [GP 2009]");
            trackDict.Add("0x453AD99E", "Silverstone [International]");
            trackDict.Add("0x453AD99A", "Silverstone [International Reverse]");
            trackDict.Add("0x4524F712", "Silverstone [National]");
            trackDict.Add("0x4579ABB6", "Donington [GP]");
            trackDict.Add("0x4579A49C", "Donington [GP Reverse]");
            trackDict.Add("0x4546E63D", "Donington [National]");
            trackDict.Add("0x4546E927", "Donington [National Reverse]");
            trackDict.Add("0x45A06D8B", "Barcelona [Memorial Run]");
            trackDict.Add("0x45802542", "Barcelona [Marine Gate]");
            trackDict.Add("0x452D54D9", "Barcelona [Columbus Bay]");
            trackDict.Add("0x4539BD12", "Barcelona [Cathedral Pass]");
            trackDict.Add("0x44E4A0FE", "Barcelona [Fountain Loop]");
            trackDict.Add("0x4517B86A", "Barcelona [High Street]");
            trackDict.Add("0x459A1A25", "Chicago [The Loop]");
            trackDict.Add("0x45805C79", "Chicago [Underpass Ring]");
            trackDict.Add("0x45214D02", "Chicago [Wabash Run]");
            trackDict.Add("0x44CCB287", "Chicago [Riverside]");
            trackDict.Add("0x44F81168", "Chicago [Marina City]");
            trackDict.Add("0x4502F5F8", "Chicago [Lake Shore Point]");
            trackDict.Add("0x45A7F010", "Dubai [Al Sufouh Strip]");
            trackDict.Add("0x45A8283B", "Dubai [Jumeirah Beach]");
            trackDict.Add("0x45456E87", "Dubai [Nakheel Vista]");
            trackDict.Add("0x4544445A", "Dubai [Hattan Way]");
            trackDict.Add("0x452AF150", "Dubai [Orra Quay Loop]");
            trackDict.Add("0x44F748EE", "Dubai [Gulf Approach]");
            trackDict.Add("0x45A644A0", "Paris [Arc de Triomphe]");
            trackDict.Add("0x45A530CB", "Paris [Avenue de New-York]");
            trackDict.Add("0x456C4866", "Paris [Circuit de la Seine]");
            trackDict.Add("0x456C9C98", "Paris [Champs Elysees]");
            trackDict.Add("0x451C0F6D", "Paris [Pont de L’alma]");
            trackDict.Add("0x451DE3C7", "Paris [Le Trocadero]");
            trackDict.Add("0x45A4B9E9", "San Francisco [GP]");
            trackDict.Add("0x45A4B9E7", "San Francisco [GP B]");
            trackDict.Add("0x456C4CCD", "San Francisco [Sprint]");
            trackDict.Add("0x450EA2FA", "San Francisco [Short]");
            trackDict.Add("0x453505E7", "San Francisco [Sprint B]");
            trackDict.Add("0x44BFB7BE", "San Francisco [Short B]");
            trackDict.Add("0x45A48C12", "Washington [GP]");
            trackDict.Add("0x453AD17D", "Washington [Park]");
            trackDict.Add("0x45AB14BE", "Washington [Street]");
            trackDict.Add("0x45536A8F", "Washington [Sprint B]");
            trackDict.Add("0x44EA3614", "Washington [Sprint]");
            trackDict.Add("0x44CDBBDF", "Washington [Hill]");
            trackDict.Add("0x4615540B", "California [Big Sur]");
            trackDict.Add("0x461554E1", "California [Pebble Beach]");
            trackDict.Add("0x458ABAA4", "California [Redwood Approach]");
            trackDict.Add("0x458ABE7B", "California [Pacific Way]");
            trackDict.Add("0x459FEC7B", "California [Bixby Pass]");
            trackDict.Add("0x459FEB1F", "California [Cabrillo Highway]");
            trackDict.Add("0x461CB986", "Cote d’Azur [Route d’Azur]");
            trackDict.Add("0x461CB7A4", "Cote d’Azur [Saint-Laurent]");
            trackDict.Add("0x45975548", "Cote d’Azur [La Turbie]");
            trackDict.Add("0x459747C3", "Cote d’Azur [Route de Corniche]");
            trackDict.Add("0x45A4E67B", "Cote d’Azur [Leopolda]");
            trackDict.Add("0x45A22A00", "Cote d’Azur [Villefranche-Sur-Mer]");
            trackDict.Add("0x4613FF29", "Hong Kong [Peak Road Descent]");
            trackDict.Add("0x46152FC3", "Hong Kong [Kowloon Climb]");
            trackDict.Add("0x458BA4F6", "Hong Kong [Magazine Gap]");
            trackDict.Add("0x45AD087B", "Hong Kong [Pok Fu Lam]");
            trackDict.Add("0x459C6667", "Hong Kong [Wan Chai Gap]");
            trackDict.Add("0x459C6066", "Hong Kong [Ap Lei Chau]");
            trackDict.Add("0x4622AC52", "Okutama Sprint [Mizu Mountain]");
            trackDict.Add("0x45D8067A", "Okutama Sprint [Shinto Shrine]");
            trackDict.Add("0x4561DBD8", "Okutama Sprint [Sakura Pass]");
            trackDict.Add("0x4622AFAE", "Okutama Sprint [Tenshi Way]");
            trackDict.Add("0x45D4B10A", "Okutama Sprint [Torii Rush]");
            trackDict.Add("0x45AC6D1F", "Okutama Sprint [Tatsu Valley]");
            trackDict.Add("0x43D7E404", "Autosport Raceway Drag [Drag-Strip] (1/4 Mile)");
            trackDict.Add("0x44508581", "Autosport Raceway Drag [Drag-Strip] (1/2 Mile)");
            trackDict.Add("0x449A8C2E", "Autosport Raceway Drag [Drag-Strip] (3/4 Mile)");
            trackDict.Add("0x44CCD871", "Autosport Raceway Drag [Drag-Strip] (1 Mile)");
            trackDict.Add("0x43E428FD", "Detroit Drag [Drag-Strip] (1/4 Mile)");
            trackDict.Add("0x4456A8CE", "Detroit Drag [Drag-Strip] (1/2 Mile)");
            trackDict.Add("0x449D9E1E", "Detroit Drag [Drag-Strip] (3/4 Mile)");
            trackDict.Add("0x44CFEB2D", "Detroit Drag [Drag-Strip] (1 Mile)");
            trackDict.Add("0x43D7FE6C", "Nitrolympx Drag Strip [Hockenheimring] (1/4 Mile)");
            trackDict.Add("0x44507FB4", "Nitrolympx Drag Strip [Hockenheimring] (1/2 Mile)");
            trackDict.Add("0x445C5C52", "Detroit [Stadium Short]");
            trackDict.Add("0x4476D955", "Detroit [Stadium Long]");
        }


        #region UDP Data

        //UDP converts to structure

        //at 0-18 bytes is the packet id.. so if this struct is less than 18bytes, the packet may be incorrectly grabbed, so can cause exceptions
        struct CodeMasterExtended//size 264 bytes (306 header + data..)
        {
            public float timeElapsed;//B0 B1 B2 B3 Timer elapsed #float
            public float lapTimeCurrent;//B4 B5 B6 B7 Timer current lap #float
            public float Meter;//B8 B9 BA BB Meter until stage end (rally, can create a race event) #float
            public float distance;//C0 C1 C2 C3 Distance driven (pocketbike distance test. Can create a pocketbike event) #float
            public float x;//C8 C9 CA CB Position X [could be used to create an indentifier for different types of cars/maps] #float
            public float z;//CC CD CE CF Position Z #float *new line* ?
            public float y;//D4 D5 D6 D7 Position Y [could be used to create an indentifier for different types of cars/maps] #float
            public float speed;//DO D1 D2 D3 Speed #float
            public float xv;//D8 D9 DA DB velocity X #float
            public float yv;//DC DD DE DF velocity Y #float
            public float zv;//E0 E1 E2 E3 velocity Z #float *these 3 values are ?*
            public float xr;//E8 E9 EA EB Rotation X #float
            public float yr;//EC ED EE EF Rotation Y #float
            public float zr;//F0 F1 F2 F3 Rotation Z #float *these 3 values are the rotation*
            public float xd;//F8 F9 FA FB Tire change (?) #float
            public float yd;//FC FD FE FF Roll (?) #float
            public float zd;//O0 O1 O2 O3 Pitch (?) #float *these 3 values are ?*
            public float susp_pos_bl;//O8 O9 OA OB Suspension position - back left #float
            public float susp_pos_br;//OC OD OE OF Suspension position - back right #float
            public float susp_pos_fl;//18 19 1A 1B Suspension position - front left #float
            public float susp_pos_fr;//1C 1D 1E 1F Suspension position - font right #float
            public float susp_vel_bl;//28 29 2A 2B Suspension velocity - back left #float
            public float susp_vel_br;//2C 2D 2E 2F Suspension velocity - back right #float
            public float susp_vel_fl;//38 39 3A 3B Suspension velocity - front left #float
            public float susp_vel_fr;//3C 3D 3E 3F Suspension velocity - front right #float
            public float wheel_speed_bl;//48 49 4A 4B Wheel speed - back left #float
            public float wheel_speed_br;//4C 4D 4E 4F Wheel speed - back right #float
            public float wheel_speed_fl;//58 59 5A 5B Wheel speed - front left #float
            public float wheel_speed_fr;//5C 5D 5E 5F Wheel speed - front right #float
            public float throttle;//No change added stuff at the end //68 69 6A 6B Throttle #float
            public float steer;//6C 6D 6E 6F Steering #float
            public float brake;//78 79 7A 7B Brakes #float
            public float clutch;//7C 7D 7E 7F Clutch #float
            public float gear;//88 89 8A 8B Gear #float
            public float gforce_lat;//8C 8D 8E 8F Gforce lateral #float
            public float gforce_lon; //98 99 9A 9B Gforce longitudinal #float *don't know how to test this value*
            public float laps; //9C 9D 9E 9F Laps
            public float rpm; //A8 A9 AA AB RPM
            public float m_sli_pro_native_support; //AC AD AE AF SLI pro native support
            public float position; //B8 B9 BA BB Car position #float
            public float KERS; //BC BD BE BF KERS ( + 1 and slider for 118F mod - same value, nice)
            public float maxKers; //C8 C9 CA CB KERS max (only shows SLIDER: doesn't change value.. Likely because game has 104% reader error- the absence of this bug is a sign this is the correct reader) #float
            public float drs; //CC CD CE CF DRS
            public float m_traction_control; //D8 D9 DA DB TC
            public float m_anti_lock_brakes; //DC DD DE DF ABS
            public float Fuel; //E8 E9 EA EB Fuel current in litres #float
            public float maxFuel; //EC ED EE EF Fuel max in litres #float (tested it values)
            public float Pitstop; //F8 F9 FA FB Pitstop possible (bool +1 demo bug) #float
            public float sector; //FC FD FE FF Sector after next (Useful to stop users cheating by using reverse, for time records in tournmaments) #float
            public float currS1; //108 109 10A 10B Current Lap Time Sector 1 #float Note- its very hard to calcualte the time lost via doing a careful flashback.  Even reverse the algo wouldn't be good enough to make this work in all cases
            public float currS2; //118 119 11A 11B Current Lap Time Sector 2 #float
            public float BrakeTemps_bl; //11C 11D 11E 11F Brake temp - back left (#float) (sensor bug - requires 104+ to work, currently 109, can you find the max value that isn't a perma 0?)
            public float BrakeTemps_br; //128 129 12A 12B Brake temp - back right (#float)
            public float BrakeTemps_fl; //12C 12D 12E 12F Brake temp - front left (#float)
            public float BrakeTemps_fr; //138 139 13A 13B Brake temp - front right (#float)
            public float Pressure_FL; //13E 13F 140 141 Tire - front left pressure. #float
            public float Pressure_FR; //148 149 14A 14B Tire - front right pressure. #float
            public float Pressure_RL; //14C 14D 14E 14F Tire - back right pressure. #float
            public float Pressure_RR; //158 159 15ª 15B Tire - back left pressure. #float **THE ORDER FOR: [FL FR RL RR], said as (bl,br,fl,fr) - use maxRPM - 18|| ends at 16C**
            public float LapsCompleted; //15C 15D 15E 15F Meter until stage end #float
            public float LapsTotal; //168 169 16ª 16B Meter until stage end: should be the correct one to use #float This value is consistent for all 3 FFB goes: used to verify with TimePassed to check for a fake lap gap
            public float Tracksize; //16C 16D 16E 16F Track size: should be the correct one to use #float
            public float LastLapTime;//178 179 17A 17B Last Lap Time
            public float maxEngineRPM;
            public float m_idle_rpm;
            /// <summary>
            /// These three fields feed the car identity check and the car id.
            /// </summary>
            public float maxGear;
        }
        #endregion

    }
}
