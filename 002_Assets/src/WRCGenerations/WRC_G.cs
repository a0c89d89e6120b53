/*
 * Reads rally-stage telemetry packets, casts each into a flat float struct, and publishes car,
 * timing and input values to the shared GlobalSimData store. The constructor runs a blocking
 * polling loop for as long as the sim process is reported running, and passes each decoded packet
 * to ProcessData. ProcessData treats a change in max RPM, idle RPM, gear count or stage length as
 * a new car or stage. Reset_All_Data then clears shared state and raises isReset, so the next pass
 * registers the session and the single driver again. A stage counts as finished when a new
 * last-lap time appears, and from then on lap progress is no longer updated.
 */
using Race_Hub_Scripts.Services.Helpers;
using Race_Hub_Scripts.Services.SimData;
using Race_Hub_Scripts.Services.SimData.UDP;
using System;
using System.Collections.Generic;

namespace Assets.Race_Hub_Scripts.Services.SimData.GameClasses
{
    public class WRC_G
    {
        private SimTickUtil simTickUtil = new SimTickUtil();
        /// <summary>
        /// Holds one packet as decoded by ByteCaster.GetStructure, with every field a float,
        /// including counts and flags such as gear, laps and SessionID.
        /// </summary>
        public struct CodeMasterExtended
        {
            public float timeElapsed;
            public float lapTimeCurrent;
            public float Meter;//Distance meter
            public float distance;//Track total dist in km

            public float x;
            public float z;
            public float y;
            public float speed;// = Math.Sqrt(xv^2 + yv^2 + zv^2) in m/s

            public float xv;
            public float yv;
            public float zv;

            public float xr;//World Space Position right
            public float yr;//World Space Position forward
            public float zr;//World Space Position up

            public float xd;//World Space direction to right
            public float yd;//World Space direction to forward
            public float zd;//World Space direction to up

            public float susp_pos_bl;//	rl	 World Space Position
            public float susp_pos_br;//	rr	 World Space Position
            public float susp_pos_fl;//	fl	 World Space Position
            public float susp_pos_fr;//	fr	 World Space Position
            public float susp_vel_bl;//	rl	 Velocity
            public float susp_vel_br;//	rr	 Velocity
            public float susp_vel_fl;//	fl	 Velocity
            public float susp_vel_fr;//	fr	 Velocity

            public float wheel_speed_bl;//	left rear	 meters per second
            public float wheel_speed_br;//	right rear	 meters per second
            public float wheel_speed_fl;//	left front	 meters per second
            public float wheel_speed_fr;

            public float throttle; // 0-1
            public float steer;//       0-1
            public float brake;//0-1
            public float clutch;//0-1
            public float gear;//neutral 0 or 1
            public float gforce_lat;//in (G)
            public float gforce_lon;//In (G)

            public float laps;
            public float rpm;
            public float m_sli_pro_native_support;
            public float position;

            public float KERS;
            public float maxKers;

            public float drs;
            public float m_traction_control;
            public float m_anti_lock_brakes;

            public float Fuel;
            public float maxFuel;

            public float Pitstop;// Going to or at the pit

            public float sector;
            public float currS1;// Time in S1
            public float currS2;// Time in S2

            public float BrakeTemps_bl;//	rear left brake temp (c) (but empty)
            public float BrakeTemps_br;//	rear right brake temp (c) (but empty)
            public float BrakeTemps_fl;//	fl	 in C (but empty)
            public float BrakeTemps_fr;//	fr	 in C (but empty)
            public float Pressure_FL;//psi (empty)
            public float Pressure_FR;//psi (empty)
            public float Pressure_RL;//psi (empty)
            public float Pressure_RR;//psi (empty)



            public float LapsCompleted;
            public float LapsTotal;
            public float Tracksize;
            public float LastLapTime;//gives the last time when the car crosses the meter 0

            public float maxEngineRPM;// x10 for rpm in dash
            public float m_idle_rpm;// x10 for rpm in dash 
            public float maxGear;


            public float SessionID; // Training=3	Superspecial=6;	Specialstage=8;	Transit=18
            public float DRS_Avail;
            public float TID;//PlayerID
            public float Flag_Col;//White Flag = 1; Yellow Flag = 2; Black Flag = 4; Blue Flag = 4096; Red Flag = 2097152

        }


        /// <summary>
        /// Latest decoded packet; ProcessData reads only this field, so it must be assigned before
        /// each call.
        /// </summary>
        CodeMasterExtended data;


        /// <summary>
        /// True from Reset_All_Data until the next ProcessData registers the session, and it makes
        /// repeated resets in that window do nothing.
        /// </summary>
        bool isReset;
        bool refreshLCD;

        string CarClass;//Format: maxEngineRPM_maxGears_m_idle_rpm
        string TrackName;
        string Session;
        double TrackLength;
        /// <summary>
        /// Last-lap time already seen; a lap is recorded only when the packet's LastLapTime differs
        /// from it.
        /// </summary>
        double lastLpTimeFloat;
        int MaxRPM;
        int MaxGear;

        double maxRPM_double;
        double idleRPM_double;

        bool Finished = false;

        Sim_ID simID = Sim_ID.WRC_G;
        /// <summary>
        /// The only driver registered, also set as the player.
        /// </summary>
        int driverIndex = 1;
        public WRC_G(List<string> ProcessNames)
        {
            Reset_All_Data();
            bool dataProcessed = true;
            int lastTime = Environment.TickCount;
            while (SimConnect.SimRunning(ProcessNames, simID))
            {
                simTickUtil.NewTickSleep();


                try
                {
                    // A batch of raw packets, or null when nothing arrived; on null the loop
                    // sleeps 1 ms and polls again.
                    List<byte[]> all = Receive.GetData();

                    if (all == null)
                    {
                        if (dataProcessed == false && lastTime + 2000 < Environment.TickCount)//2 seconds
                        {
                            dataProcessed = true;
                            

                        }
                        System.Threading.Thread.Sleep(1);
                        continue;
                    }
                    foreach (byte[] bytes in all)
                    {
                        // Each packet overwrites data and is processed at once, so after a batch
                        // only the final packet's values remain.
                        data = ByteCaster.GetStructure<WRC_G.CodeMasterExtended>(bytes);

                        ProcessData();
                        lastTime = Environment.TickCount;
                        dataProcessed = false;


                    }
                }
                catch (Exception ex)
                {
                    // An exception skips the rest of the current batch; it is recorded and polling
                    // continues.
                    GlobalSimData.AddException(ex);
                }
            }

        }
        void ProcessData()
        {
            // While Meter is negative, the current LastLapTime is marked as seen, so a stale value
            // is not taken as a new finish.
            if (data.Meter < 0)
            {
                lastLpTimeFloat = data.LastLapTime;
            }
            // Stored values are scaled the same way before comparing: maxEngineRPM 750 is checked
            // against 7500, and distance 12.5 (km) against 12500 m. Any difference forces a reset.
            if (maxRPM_double != Convert.ToDouble(data.maxEngineRPM * 10) || idleRPM_double != Convert.ToDouble(data.m_idle_rpm * 10) || MaxGear != data.maxGear || TrackLength != Convert.ToDouble(data.distance * 1000))
            {
                Reset_All_Data();
            }
            // After a finish, Meter falling below distance*10 starts a new run; for distance 12.5
            // the threshold is 125.
            if (Finished && data.Meter < data.distance * 10)
            {
                Reset_All_Data();
            }
            // Runs once after each reset and rebuilds the session from the current packet.
            if (isReset)
            {
                maxRPM_double = Convert.ToDouble(data.maxEngineRPM * 10);
                idleRPM_double = Convert.ToDouble(data.m_idle_rpm * 10);
                MaxGear = Convert.ToInt32(data.maxGear);
                var max = maxRPM_double.ToString(System.Globalization.CultureInfo.InvariantCulture);
                var idle = idleRPM_double.ToString(System.Globalization.CultureInfo.InvariantCulture);
                TrackLength = Convert.ToDouble(data.distance * 1000);
                TrackName = TrackLength.ToString(System.Globalization.CultureInfo.InvariantCulture);
                Session = "Stage";
                // For example, maxEngineRPM 750, maxGear 6 and m_idle_rpm 90 give "7500_6_900".
                CarClass = max + "_" + MaxGear.ToString() + "_" + idle;

                // Shared state is cleared before the session and driver are registered, so no data
                // from the previous car or stage remains.
                GlobalSimData.Clear();
                GlobalSimData.CarTrackSessionChange(simID.ToString(), CarClass, TrackName, "Stage", "", false);
                // Stage length is passed in meters, matching the unit given.
                GlobalSimData.AddDriver(driverIndex, 0, TrackLength, PersonalBestData.Unit.meters, 5);
                GlobalSimData.SetPlayerID(driverIndex);
                MaxRPM = Convert.ToInt32(data.maxEngineRPM * 10);

                GlobalSimData.SetRaceLength(new RaceLength(1));
                GlobalSimData.SetMaxGear(MaxGear);
                GlobalSimData.SetMaxRPM(maxRPM_double);

                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.CarClass, CarClass);
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Session, Session);
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Track, TrackName);
                isReset = false;
            }

            // lapTimeCurrent feeds the running lap time, while timeElapsed is published separately
            // as elapsed time.
            CustomTimes elapsedTime = new CustomTimes(data.lapTimeCurrent,false,1);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Elapsedtime, new CustomTimes(data.timeElapsed, false, 1));

            // A positive LastLapTime that differs from the one seen marks the stage as complete.
            // Finished then blocks further laps until a reset.
            if (!Finished && data.LastLapTime > 0 && lastLpTimeFloat != data.LastLapTime)
            {
                int lapCount = GlobalSimData.GetDriversLapCount(driverIndex);

                GlobalSimData.AddLap(driverIndex,
                            new CustomTimes((int)data.LastLapTime, false, 3), lapCount,
                            Confirmed.LapAndFinalSectorConfirmed, false);
                Finished = true;
                lastLpTimeFloat = data.LastLapTime;
            }

            if (!Finished)
            {
                // Progress is Meter over the stage length in meters; for example, 6250 / 12500
                // gives 0.5.
                GlobalSimData.UpdateCurrentLapTime(driverIndex, elapsedTime, 1, data.Meter / TrackLength, PitState.None);
            }


            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Throttle_Bar, data.throttle);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Brake_Bar, data.brake);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Clutch_Bar, data.clutch);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Steering_D_Bar, data.steer);
            GlobalSimData.UpdateGear((int)data.gear);
            // Live rpm uses the same x10 scaling as max and idle RPM.
            GlobalSimData.UpdateRPM(data.rpm*10);
            GlobalSimData.UpdateSpeedMeterPerSecond(data.speed);
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.FLBrakeTemp, data.BrakeTemps_fl);
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.FRBrakeTemp, data.BrakeTemps_fr);
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.RLBrakeTemp, data.BrakeTemps_bl);
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.RRBrakeTemp, data.BrakeTemps_br);
            // Lockups are judged from the car speed against the four wheel speeds, all in m/s.
            GlobalSimData.WheelLockups(data.speed, data.wheel_speed_fl, data.wheel_speed_fr, data.wheel_speed_bl, data.wheel_speed_br);

            refreshLCD = true;
        }
        void Reset_All_Data()
        {
            // Returns early while a reset is pending, so both reset checks in one packet clear the
            // store only once.
            if (isReset) { return; }
            GlobalSimData.Clear();
            TrackLength = 0;
            // Clearing Finished lets the next stage's lap be recorded and progress updates resume.
            Finished = false;
            isReset = true;
        }
    }
}
