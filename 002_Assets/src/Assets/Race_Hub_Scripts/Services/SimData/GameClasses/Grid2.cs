using Race_Hub_Scripts.Services.Helpers;
using Race_Hub_Scripts.Services.SimData;
using Race_Hub_Scripts.Services.SimData.UDP;
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace Assets.Race_Hub_Scripts.Services.SimData.GameClasses
{
    /// <summary>
    /// Reads telemetry packets for the Grid2 sim and pushes them into GlobalSimData. The
    /// constructor blocks until the sim stops running, so it must be built on a thread that is
    /// allowed to wait.
    /// </summary>
    public class Grid2
    {
        private CodeMasterExtended data;
        private bool refreshLCD;
        private bool isReset;
        private Sim_ID simID = Sim_ID.Grid2;

        public Grid2(List<string> ProcessNames)
        {
            refreshLCD = false;
            // Clears shared data once so values left over from another sim are not shown.
            Reset_All_Data();

            bool monitorState = true;
            int monitorStateTimer = Environment.TickCount;
            List<byte[]> receiveBytes;

            while (SimConnect.SimRunning(ProcessNames, simID))
            {
                try
                {
                    
                    // A null result means nothing has arrived yet. It does not end the loop.
                    receiveBytes = Receive.GetData();

                    if (receiveBytes == null)
                    {
                        //Tell users that is not getting any feed
                        if (!monitorState && (monitorStateTimer + 2000) < Environment.TickCount)
                        {
                            monitorState = true;
                        }
                        // The short sleep keeps the loop from spinning a core while the feed is
                        // idle.
                        Thread.Sleep(1);
                        continue;
                    }

                    foreach (byte[] p in receiveBytes)
                    {
                        ProcessPacket(p);
                        // Every packet restarts the no-feed timer, even one that failed to parse.
                        monitorStateTimer = Environment.TickCount;
                        monitorState = false;
                    }

                }
                catch (Exception ex)
                {
                    // An error is logged and the loop keeps running, so one failure does not stop
                    // telemetry.
                    GlobalSimData.AddException(ex);
                }
            }

            // Clears shared data on exit so a closed sim leaves no stale readings.
            GlobalSimData.Clear(1, false);
        }

        /// <summary>
        /// processes the bytes extracted from the data stream
        /// </summary>
        private void ProcessPacket(byte[] receiveBytes)
        {
            if (receiveBytes == null)
            {
                return;
            }

            try
            {
                // Any packet that cannot be mapped onto the struct is dropped silently by the
                // catch below.
                data = receiveBytes.GetStructure<CodeMasterExtended>();

                ProcessData();

                if (refreshLCD)
                {
                    GlobalSimData.OnSimDataUpdated();
                }
                refreshLCD = false;
            }
            catch
            {
                //Invalid Packet not sure why, but sometimes we get one
            }

        }

        public void ProcessData()
        {
            // The comparison is in integer units after scaling by 10. For example, maxEngineRPM
            // 750.4 becomes 7504. A change in either max value is taken as a new car and clears
            // all data.
            if (Convert.ToInt32(data.maxEngineRPM * 10d) != GlobalSimData.GetMaxRPM() || Convert.ToInt32(data.maxGear) != GlobalSimData.GetMaxGear())
            {
                Reset_All_Data();
            }

            // isReset stays true until the new limits are stored, so a clear is always followed by
            // setting max gear and RPM.
            if (isReset)
            {
                GlobalSimData.SetMaxGear(Convert.ToInt32(data.maxGear));
                GlobalSimData.SetMaxRPM(data.maxEngineRPM * 10d);
                isReset = false;
            }

            

            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Throttle_Bar, data.throttle);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Brake_Bar, data.brake);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Clutch_Bar, data.clutch);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Steering_D_Bar, data.steer);

            // A raw gear of 10 is sent as -1. Any other value is rounded to an int and passed on.
            if (data.gear == 10)
            {
                GlobalSimData.UpdateGear(-1, "");
            }
            else
            {
                GlobalSimData.UpdateGear(Convert.ToInt32(data.gear), "");
            }
            
            GlobalSimData.UpdateRPM(data.rpm * 10d, true);
            GlobalSimData.UpdateSpeedMeterPerSecond(data.speed);
            
            // The struct lists rear brakes before front, while these calls and WheelLockups take
            // front first. Keep the field names matched when editing.
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.FLBrakeTemp, data.BrakeTemps_fl);
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.FRBrakeTemp, data.BrakeTemps_fr);
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.RLBrakeTemp, data.BrakeTemps_bl);
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.RRBrakeTemp, data.BrakeTemps_br);

            GlobalSimData.WheelLockups(data.speed, data.wheel_speed_fl, data.wheel_speed_fr, data.wheel_speed_bl, data.wheel_speed_br);
        }

        private void Reset_All_Data()
        {
            // The guard stops a repeat clear until ProcessData has stored the limits again.
            if (isReset)
            {
                return;
            }
            GlobalSimData.Clear(1, false);
            isReset = true;
        }

        /// <summary>
        /// Every field is a 4-byte float, 66 in all, 264 bytes. The order of the fields sets which
        /// value each slot holds, so fields must not be reordered, removed or retyped.
        /// </summary>
        private struct CodeMasterExtended
        {
            public float timeElapsed; // @short Time spent on current lap @units Seconds
            public float lapTimeCurrent; //, // @short Current lap time @units Seconds
            public float Meter; // @short Current track position @units Meters
            public float distance; // @short Amount of track traversed
            public float x; //, // @short Vehicle position in world space
            public float z; //,
            public float y;
            public float speed; // @short Speed of vehicle @units M/S
            public float xv; // @short Vehicle velocity @units M/S
            public float yv;
            public float zv;
            public float xr; // @short Vehicle right vector @units Normalized Vector
            public float yr;
            public float zr;
            public float xd; // @short Vehicle direction @units Normalized Vector
            public float yd;
            public float zd;
            public float susp_pos_bl; // @short Suspension position @units Meters
            public float susp_pos_br;
            public float susp_pos_fl;
            public float susp_pos_fr;
            public float susp_vel_bl; // @short Suspension velocity @units Meters / Second
            public float susp_vel_br;
            public float susp_vel_fl;
            public float susp_vel_fr;
            public float wheel_speed_bl; // @short Wheel speed @units Meters / Second
            public float wheel_speed_br;
            public float wheel_speed_fl;
            public float wheel_speed_fr;
            public float throttle; // @short Normalised throttle value @units Normalised Percentage
            public float steer; // @short Normalised steering value @units Normalised Percentage
            public float brake; // @short Normalised brake value @units Normalised Percentage
            public float clutch; // @short Normalised clutch value @units Normalised Percentage
            public float gear; // @short Current gear @units [-1:Reverse, 0:Neutral, 1:First, 2:Second...] 
            public float gforce_lat; // @short Current gforce in X axis @units G
            public float gforce_lon; // @short Current gforce in Y axis @units G
            public float laps; // @short Current lap number
            public float rpm; // @short Current RPM @units Units
            public float m_sli_pro_native_support; // @short Check if SLI Pro is supported @units Bool
            public float position; // @short Current race position
            public float KERS; // @short Current kers level
            public float maxKers; // @short Current max kers level
            public float drs; // @short Current DRS state @units Bool
            public float m_traction_control; // @short Current TC setting
            public float m_anti_lock_brakes; // @short current ABS setting
            public float Fuel; // @short Current fuel level @units Liters
            public float maxFuel; // @short Max fuel level @units Liters
            public float Pitstop; // @short Notifies if Pitstop has been requested @units Bool
            public float sector; // @short Current sector
            public float currS1; // @short Sector 1 time in ms
            public float currS2; // @short Sector 2 time in ms
            public float BrakeTemps_bl; // Wheel brake temperature @units Celsius
            public float BrakeTemps_br;
            public float BrakeTemps_fl;
            public float BrakeTemps_fr;
            public float Pressure_FL; // Tyre Pressure @units PSI
            public float Pressure_FR;
            public float Pressure_RL;
            public float Pressure_RR;
            public float LapsCompleted; // @short Laps completed @units Number
            public float LapsTotal; // @short How many laps in race @units Number
            public float Tracksize; // @short Track size meters @units meters
            public float LastLapTime; // @short Last lap time @units seconds
            public float maxEngineRPM; // @short What the maximum engine RPM is @units rpm
            public float m_idle_rpm; // @short What the idle engine RPM is @units rpm
            public float maxGear; // @short Maximum number of gears
        }
    }
}
