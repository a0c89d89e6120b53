/*
 * Turns a single-car UDP telemetry stream into shared race state in GlobalSimData for the GRID_19
 * sim. The constructor blocks in a receive loop for as long as the sim process runs, handing each
 * datagram to ProcessPacket, which casts it onto CodeMasterExtended and calls ProcessData.
 * ProcessData compares each packet with the previous one kept in Old_data to detect a new car or
 * track, a restart, a rewind or a stage finish. It rebuilds session state through Reset_All_Data
 * and its own setup block, then pushes inputs, temperatures, lap and sector progress. GetTrackName
 * names known tracks by exact track length and, as a side effect, sets isStage, which the lap
 * logic reads afterwards.
 */
using Race_Hub_Scripts.Services.Helpers;
using Race_Hub_Scripts.Services.SimData;
using Race_Hub_Scripts.Services.SimData.UDP;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using static Race_Hub_Scripts.Services.Helpers.PersonalBestData;

namespace Assets.Race_Hub_Scripts.Services.SimData.GameClasses
{
    public class GRID_19
    {
        int driverIndex = 1; // player index is allways 1 for this class
        private CodeMasterExtended data;
        CodeMasterExtended Old_data;
        float oldCurrentLaptime;
        int Oldticks;
        /// <summary>
        /// isReset means Reset_All_Data has cleared state and the setup block in ProcessData still
        /// has to run with the current packet; started is set once the lap timer has run; Finished
        /// stops current-lap updates; isStage is set only by GetTrackName and cleared by a reset or
        /// by a completed lap.
        /// </summary>
        bool isReset = false, started = false, Finished = false, isStage = false;
        /// <summary>
        /// When a rewind is seen, flashbackTime stores the elapsed time reached so far, and later
        /// packets add the game's timeElapsed onto it.
        /// </summary>
        private bool flashback;
        private double flashbackTime;
        private double elapsedtime;
        /// <summary>
        /// Set at the end of ProcessData and consumed in ProcessPacket, so a packet dropped by an
        /// early return raises no update event.
        /// </summary>
        bool refreshLCD;

        string CarName;
        string CarClass;
        string TrackName;
        /// <summary>
        /// TrackLength, maxRPM_double, idleRPM_double and MaxGear together identify the current car
        /// and track; any difference in a later packet triggers Reset_All_Data.
        /// </summary>
        double TrackLength;
        int MaxRPM;
        int MaxGear;
        double maxRPM_double;
        double idleRPM_double;
        string Session;

        Sim_ID simID = Sim_ID.GRID19;
        /// <summary>
        /// The loop runs inside the constructor, so the calling thread stays occupied until
        /// SimConnect.SimRunning reports the sim gone; an exception in one cycle is recorded and
        /// the loop goes on.
        /// </summary>
        public GRID_19(List<string> ProcessNames)
        {
            bool EmptyReceive = true;
            int EmptyReceiveTickCount = Environment.TickCount;
            while (SimConnect.SimRunning(ProcessNames, simID))
            {
                try
                {
                    var ReceivedPackages = Receive.GetData();

                    // A null batch means nothing arrived, and the 1 ms sleep keeps the loop from
                    // spinning; EmptyReceive returns to true after 2000 ms without a processed
                    // packet.
                    if (ReceivedPackages == null)
                    {
                        if (EmptyReceive == false && EmptyReceiveTickCount + 2000 < Environment.TickCount) // if no packages received for 2 sec
                            EmptyReceive = true;

                        System.Threading.Thread.Sleep(1);
                        continue;
                    }

                    // Packets of a batch are processed in order, and each one restarts the silence
                    // timer.
                    foreach (byte[] f1Package in ReceivedPackages)
                    {
                        ProcessPacket(f1Package);
                        EmptyReceiveTickCount = Environment.TickCount;
                        EmptyReceive = false;
                    }
                }
                catch (Exception ex)
                {
                    GlobalSimData.AddException(ex);
                }
            }
        }

        /// <summary>
        /// The update event fires only when ProcessData reached its end and set refreshLCD; any
        /// exception from casting or processing is recorded instead of stopping the receive loop.
        /// </summary>
        private void ProcessPacket(byte[] receiveBytes)
        {
            if (receiveBytes == null)
                return;

            try
            {
                data = ByteCaster.GetStructure<CodeMasterExtended>(receiveBytes);
                ProcessData();

                if (refreshLCD)
                {
                    GlobalSimData.OnSimDataUpdated();
                    refreshLCD = false;
                }

            }
            catch (Exception ex)
            {
                GlobalSimData.AddException(ex);
            }
        }
        public void ProcessData()
        {

            // Packets with no elapsed time or no track length are dropped before any state
            // changes.
            if (data.timeElapsed <= 0 || data.Tracksize <= 0)
                return;

            // On the first valid packet the cached values are all zero, so a positive Tracksize
            // always differs and the reset path starts; MaxGear is widened to float for the
            // comparison with maxGear.
            if (idleRPM_double != Convert.ToDouble(data.m_idle_rpm) || maxRPM_double != Convert.ToDouble(data.maxEngineRPM) || MaxGear != data.maxGear || TrackLength != Convert.ToDouble(data.Tracksize))
                Reset_All_Data();

            if (started)
            {
                // Both the lap count and the lap timer at zero after the start are treated as a
                // restart and clear everything.
                if (data.LapsCompleted <= 0 && data.lapTimeCurrent <= 0)
                    Reset_All_Data();

                else if (Old_data.LapsCompleted > data.LapsCompleted)
                {
                    // A drop in completed laps is treated as a rewind across a lap boundary.
                    flashback = true;
                    flashbackTime = elapsedtime;
                }
                else if (Old_data.lapTimeCurrent > data.lapTimeCurrent && Old_data.LapsCompleted == data.LapsCompleted)
                {
                    // finish flashback is not possible for isStage cus no new laps are being added
                    if (Old_data.distance < data.distance && Old_data.LapsCompleted == 0 && data.distance < 1 && data.distance > 0.9 && Old_data.lapTimeCurrent > data.lapTimeCurrent && data.lapTimeCurrent < 1 && isStage && !Finished)
                    {
                        // A stage keeps LapsCompleted at 0, so its finish shows as the lap timer
                        // falling below 1 s while distance rose to between 0.9 and 1; the
                        // finishing time is the old timer plus the new one, e.g. 245.8 + 0.3 =
                        // 246.1 s, and Finished keeps this from firing twice.
                        GlobalSimData.AddLap(driverIndex, new CustomTimes((double)(Old_data.lapTimeCurrent + data.lapTimeCurrent), false, 3), 1, Confirmed.LapAndFinalSectorConfirmed);
                        Finished = true;
                    }
                    else
                    {
                        // Any other fall of the lap timer within the same lap counts as a rewind.
                        flashback = true;
                        flashbackTime = elapsedtime;
                    }
                }
            }
            else if (data.lapTimeCurrent > 0 && !isReset)
            {
                // Guarded by !isReset, so on the packet that caused a reset the setup block runs
                // first and the race starts on a later packet.
                started = true;
                GlobalSimData.RaceStart();
            }
            else if (TrackName != GetTrackName(data.Tracksize) && !isReset)
            {
                // Before the start, a change of the computed name resets the session; for the
                // shared stage length the name depends on data.distance, and the call also
                // refreshes isStage.
                Reset_All_Data();
            }
            if (isReset)
            {
                // Setup runs once per reset with the current packet: it stores the new car and
                // track values and builds CarClass as gear_maxRPM_idleRPM, so 6, 850 and 90 give
                // "6_850_90".
                maxRPM_double = Convert.ToDouble(data.maxEngineRPM);
                idleRPM_double = Convert.ToDouble(data.m_idle_rpm);
                MaxGear = Convert.ToInt32(data.maxGear);
                string maxRPM_Name = maxRPM_double.ToString(CultureInfo.InvariantCulture);
                string idleRPM_Name = idleRPM_double.ToString(CultureInfo.InvariantCulture);
                CarClass = MaxGear.ToString() + "_" + maxRPM_Name + "_" + idleRPM_Name;
                TrackLength = Convert.ToDouble(data.Tracksize);
                // Must come before the isStage test below, because GetTrackName is what sets
                // isStage.
                TrackName = GetTrackName(data.Tracksize);
                if (isStage)
                    Session = "Stage";
                else
                    Session = "Unknown";

                GlobalSimData.Clear();
                GlobalSimData.CarTrackSessionChange(simID.ToString(), CarClass, TrackName, Session, "", true);
                GlobalSimData.AddDriver(driverIndex, Convert.ToInt32(data.LapsCompleted), data.Tracksize);
                GlobalSimData.SetPlayerID(driverIndex);

                // A stage counts as a one-lap race; otherwise the race length is set only when the
                // game reports a lap total.
                if (isStage)
                    GlobalSimData.SetRaceLength(new RaceLength(1));
                else
                {
                    if (data.LapsTotal != 0)
                        GlobalSimData.SetRaceLength(new RaceLength(Convert.ToInt32(data.LapsTotal)));
                }

                GlobalSimData.SetMaxGear(MaxGear);
                // The packet's RPM values are multiplied by 10 before being published, here and in
                // UpdateRPM below.
                GlobalSimData.SetMaxRPM(data.maxEngineRPM * 10d);

                GlobalSimData.SetSessionName(Session);
                GlobalSimData.SetTrackName(TrackName);

                isReset = false;
            }

            // Example: a rewind at elapsedtime 300 stores 300, and a later packet with timeElapsed
            // 12 gives 312; each further rewind stores the already offset value, so offsets add
            // up.
            if (flashback)
                elapsedtime = flashbackTime + data.timeElapsed;
            else
                elapsedtime = data.timeElapsed;

            var lapTime = new CustomTimes(data.lapTimeCurrent);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Elapsedtime, new CustomTimes(elapsedtime));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Throttle_Bar, data.throttle);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Brake_Bar, data.brake);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Clutch_Bar, data.clutch);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Steering_D_Bar, data.steer);
            GlobalSimData.UpdateRPM(data.rpm * 10d);
            GlobalSimData.UpdateSpeedMeterPerSecond(data.speed);
            GlobalSimData.UpdateGear(Convert.ToInt16(data.gear));
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.FLBrakeTemp, data.BrakeTemps_fl);
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.FRBrakeTemp, data.BrakeTemps_fr);
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.RLBrakeTemp, data.BrakeTemps_bl);
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.RRBrakeTemp, data.BrakeTemps_br);
            GlobalSimData.WheelLockups(data.speed, data.wheel_speed_fl, data.wheel_speed_fr, data.wheel_speed_bl, data.wheel_speed_br);

            int driverLapCount, dataLapCount;
            int driverInSectorCount, dataSectors;

            // The current sector is inferred from which split times are set: S1 alone gives 2, S1
            // and S2 give 3, neither gives 1.
            if (data.currS1 > 0 && data.currS2 > 0)
                dataSectors = 3;
            else if (data.currS1 > 0)
                dataSectors = 2;
            else
                dataSectors = 1;

            // A completed lap shows the session is not a single stage, so it switches to the
            // game's lap total.
            if (isStage && data.LapsCompleted > 0)
            {
                isStage = false;
                GlobalSimData.SetRaceLength(new RaceLength(Convert.ToInt32(data.LapsTotal)));
            }

            // The expected lap counter is one-based: 2 completed laps mean the car is on lap 3.
            dataLapCount = (int)data.LapsCompleted + 1;
            // After a stage finish LapsCompleted is still 0, so the expected count is pinned at 2
            // rather than the 1 that LapsCompleted + 1 would give.
            if (isStage && Finished)
                dataLapCount = 2;
            driverLapCount = GlobalSimData.GetDriversLapCount(driverIndex);
            // Fewer recorded laps than expected means a lap was completed, and the game's
            // LastLapTime is recorded for it; Finished is set once LapsCompleted reaches a
            // positive LapsTotal.
            if (driverLapCount < dataLapCount)
            {
                GlobalSimData.AddLap(driverIndex, new CustomTimes(data.LastLapTime, false, 3), Convert.ToInt32(data.LapsCompleted), Confirmed.LapAndFinalSectorConfirmed);
                if (data.LapsTotal > 0 && data.LapsCompleted >= data.LapsTotal)
                    Finished = true;
            }
            else if (driverLapCount != dataLapCount)
            {
                // More recorded laps than expected, as after a rewind, trims the driver back to
                // LapsCompleted + 1.
                GlobalSimData.RemoveLaps(driverIndex, Convert.ToInt32(data.LapsCompleted + 1), dataSectors, true);
            }

            driverInSectorCount = GlobalSimData.GetDriversInSector(driverIndex);
            // The global sector count only grows; entering sector 2 records S1 and entering sector
            // 3 records S2, while a recorded count above the packet's removes the extra sectors.
            if (driverInSectorCount < dataSectors)
            {
                if (dataSectors > GlobalSimData.GetSectorCount())
                    GlobalSimData.ChangeSectorCount(dataSectors);

                if (dataSectors == 2)
                    GlobalSimData.AddCurrentSector(driverIndex, new CustomTimes(data.currS1, false, 3), 1, true);
                else if (dataSectors == 3)
                    GlobalSimData.AddCurrentSector(driverIndex, new CustomTimes(data.currS2, false, 3), 2, true);
            }
            else if (driverInSectorCount != dataSectors)
            {
                GlobalSimData.RemoveSector(driverIndex, dataSectors, 0);
            }

            if (!Finished)
            {
                // Negative lap distance is clamped to 0, and after the finish the current-lap time
                // is no longer updated.
                double lapDistance = data.Lap_Distance_Percent;
                if (data.Lap_Distance_Percent < 0)
                    lapDistance = 0;
                GlobalSimData.UpdateCurrentLapTime(driverIndex, lapTime, dataSectors, lapDistance);
            }

            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Pos, new CustomInt(Convert.ToInt32(data.position), false));

            refreshLCD = true;
            // Kept for the next packet's restart, rewind and stage-finish checks.
            Old_data = data;
            oldCurrentLaptime = data.lapTimeCurrent;
            Oldticks = Environment.TickCount;

        }

        /// <summary>
        /// Returns early when already reset, so several triggers within one packet clear state
        /// once; TrackName and the RPM and gear values are left as they are and overwritten by the
        /// setup block.
        /// </summary>
        private void Reset_All_Data()
        {
            if (isReset) return; // if it is already reset, return

            GlobalSimData.Clear();
            Old_data = new CodeMasterExtended();
            flashbackTime = 0;
            flashback = false;
            TrackLength = 0;
            Session = "Unknown";
            CarClass = "";
            started = false;
            Finished = false;
            isStage = false;
            isReset = true;
        }


        /// <summary>
        /// Sequential layout with Pack = 1 maps each float onto the next 4 bytes of the datagram in
        /// declared order, so adding, removing or reordering a field shifts every later field.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct CodeMasterExtended

        {

            public float timeElapsed;

            public  float lapTimeCurrent ;

            public  float Lap_Distance_Percent ;

            public  float distance ;

            
            public  float x ;                      // World space position

            public  float z ;

            public  float y ;





            public  float speed ;                  // speed in meters per second 



            public  float xv ;                     // velocity in world space

            public  float yv ;
         
            public  float zv ;





            public  float xr ;                     // world space right direction 

            public  float yr ;
            
            public  float zr ;





            public  float xd ;                     // world space forward direction 

            public float yd ;
            
            public  float zd ;





            // Suspension

            public  float susp_pos_bl ;

            public  float susp_pos_br ;

            public  float susp_pos_fl ;

            public  float susp_pos_fr ;



            public  float susp_vel_bl ;

            public  float susp_vel_br ;

            public  float susp_vel_fl ;

            public  float susp_vel_fr ;


            // wheel speed km/h

            public  float wheel_speed_bl ;

            public  float wheel_speed_br ;

            public  float wheel_speed_fl ;

            public  float wheel_speed_fr ;



            // Car state



            public  float throttle ;                   // current throttle input

            public  float steer ;                   // current steering input

            public  float brake ;                    // current brake input

            public  float clutch ;                   // current clutch input

            public  float gear ;                   // current gear 



            public  float gforce_lat ;                // Lateral G-Force 

            public  float gforce_lon ;                // Longitudinal G-Force 

            public  float laps ;                  // current lap



            public  float rpm ;

            public  float field_39;



            public  float position ;              // current position 

            public  float KERS ;                    // kers charge

            public  float maxKers ;                 // battery capacity



            //0 if DRS not activated, DRS activated;

            public float drs ;

            public  float field_44 ;
            
            public  float AI_Driven ;                // 1 if current car driven by AI




            public  float Fuel ;                    // liters in tank

            public  float maxFuel ;                // max fuel capacity 

            public  float Pitstop ;                // if in pit 



            public  float sector ;                 // sector index 

            public  float currS1 ;                 // current sector1 time

            public  float currS2 ;                 // current sector2 time



            public  float BrakeTemps_bl ;         // celsius

            public  float BrakeTemps_br ;

            public  float BrakeTemps_fl ;

            public  float BrakeTemps_fr ;



            public  float Pressure_FL ;

            public  float Pressure_FR ;

            public  float Pressure_RL ;

            public  float Pressure_RR ;



            public  float LapsCompleted ;

            public  float LapsTotal ;



            // track meters

            public  float Tracksize ;



            // last lap time 

            public  float LastLapTime ;



            public  float maxEngineRPM ;



            public  float m_idle_rpm ;



            public  float maxGear ;
        }

        /// <summary>
        /// While the race runs the cached name is returned and isStage no longer changes here.
        /// Otherwise the float length converts to double exactly, so a case matches only that exact
        /// value; one length is shared by several named stages, told apart by data.distance ranges,
        /// and lengths with no case are named by their numeric text with isStage cleared.
        /// </summary>
        private string GetTrackName(double trackLength)
        {
            if (started)
                return TrackName;

            string Track = "";

            switch (trackLength)
            {
                case 11158.3525390625:
                    if (data.distance > 0.0242473371
                        && data.distance < 0.03824197)
                    {
                        isStage = true;
                        Track = "Mizu Mountain";
                        break;
                    }
                    else if (data.distance > 0.337625444
                        && data.distance < 0.3518159)
                    {
                        isStage = true;
                        Track = "Shinto Shrine";
                        break;
                    }
                    else if (data.distance > 0.6 && data.distance < 0.68)
                    {
                        isStage = true;
                        Track = "Sakura Pass";
                        break;
                    }
                    else
                    {
                        isStage = false;
                        Track = TrackLength.ToString(CultureInfo.InvariantCulture);
                        break;
                    }
                case 11148.6005859375:
                    isStage = true;
                    Track = "Torii Rush";
                    break;
                case 6120.27685546875:
                    isStage = true;
                    Track = "Tatsu Valley";
                    break;
                default:
                    isStage = false;
                    Track = trackLength.ToString(CultureInfo.InvariantCulture);
                    break;
            }

            return Track;
        }
    }
}
