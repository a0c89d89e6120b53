/*
 * Receives sim telemetry as UDP packets, casts each one into a fixed float layout and pushes gear,
 * RPM, speed, pedal, brake temperature and wheel speed values into GlobalSimData. The constructor
 * blocks in a polling loop while SimConnect reports the sim running, and it clears GlobalSimData
 * when the loop ends. ProcessData resets the shared data whenever the packet's max RPM or max gear
 * differs from the stored values. It then stores the new limits through the isReset flag before
 * updating the live values.
 */
using Race_Hub_Scripts.Services.Helpers;
using Race_Hub_Scripts.Services.SimData;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using UnityEngine;

using UDP = Race_Hub_Scripts.Services.SimData.UDP;

namespace Assets.Race_Hub_Scripts.Services.SimData.GameClasses
{
    public class Dirt4
    {
        #region Service Structure C#


        /// <summary>
        /// Pack = 1 and all-float fields mean field n starts at byte 4n. The order must match the
        /// incoming packet exactly, and every value, including gear and counts, arrives as a float.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1), Serializable]
        private struct CodeMasterExtended  // Required for our extended data stream
        {
            public float timeElapsed;
            public float lapTimeCurrent;
            public float Meter;
            public float distance;
            public float x, z, y, speed;
            public float xv, yv, zv, xr, yr, zr, xd, yd, zd;
            /// <summary>
            /// Rear wheels use bl/br in these names, and ProcessData maps bl to RL and br to RR.
            /// </summary>
            public float susp_pos_bl;
            public float susp_pos_br;
            public float susp_pos_fl;
            public float susp_pos_fr;
            public float susp_vel_bl;
            public float susp_vel_br;
            public float susp_vel_fl;
            public float susp_vel_fr;
            public float wheel_speed_bl;
            public float wheel_speed_br;
            public float wheel_speed_fl;
            public float wheel_speed_fr;
            public float throttle, steer, brake, clutch, gear, gforce_lat, gforce_lon;
            public float laps;
            public float rpm;   // Needs to be multiplied by 10 to get the actual value
            public float m_sli_pro_native_support;
            public float position;
            public float KERS;
            public float maxKers;
            public float drs;
            public float m_traction_control;
            public float m_anti_lock_brakes;
            public float Fuel;
            public float maxFuel;
            public float Pitstop;
            public float sector, currS1, currS2;
            public float BrakeTemps_bl;
            public float BrakeTemps_br;
            public float BrakeTemps_fl;
            public float BrakeTemps_fr;
            public float Pressure_FL ;
            public float Pressure_FR ;
            public float Pressure_RL ;
            public float Pressure_RR ;

            public float LapsCompleted;
            public float LapsTotal;
            public float Tracksize;
            public float LastLapTime;
            /// <summary>
            /// Scaled like rpm: ProcessData multiplies it by 10, so 750 becomes 7500 for SetMaxRPM.
            /// </summary>
            public float maxEngineRPM;
            public float m_idle_rpm;
            public float maxGear;  // is always 9 for some reason
        }


        #endregion

        /// <summary>
        /// Most recent decoded packet, replaced by each ProcessPacket call.
        /// </summary>
        private CodeMasterExtended data;
        private bool refreshLCD;

        /// <summary>
        /// Set true after GlobalSimData is cleared, so the next ProcessData stores max gear and max
        /// RPM. ProcessData then sets it false so that a later mismatch can clear again.
        /// </summary>
        private bool isReset;

        Sim_ID simID = Sim_ID.Dirt4; // To Check if SIM is running for a reset

        /// <summary>
        /// Blocks until SimRunning turns false. Reset_All_Data runs first, so the first packet
        /// stores the limits.
        /// </summary>
        public Dirt4(List<string> ProcessNames)
        {
            refreshLCD = false;
            Reset_All_Data();

            // Local pause state: set after 2000 ms without packets and cleared by each received
            // packet, whether or not that packet decodes.
            bool isPaused = true;
            int lastreceiveTicks = Environment.TickCount;

            while (SimConnect.SimRunning(ProcessNames, simID)) // always checks processNames so that it can be interrupted
            {
                try
                {
                    List<byte[]> res = UDP.Receive.GetData();
                    if (res == null)
                    {
                        if (!isPaused && lastreceiveTicks + 2000 < Environment.TickCount) // 2 seconds without data (from GetData if it does not receive anything)
                        {
                            isPaused = true;
                        }
                        // A 1 ms sleep keeps polling fast without a tight spin.
                        Thread.Sleep(1);
                        continue;
                    }
                    foreach (var bytes in res) // up to 60/sec expected to be collected, no dup checks here, total mayham allowed.
                    {
                        ProcessPacket(bytes);
                        lastreceiveTicks = Environment.TickCount;
                        isPaused = false;
                    }
                }
                catch (Exception ex) { GlobalSimData.AddException(ex); }
            }
            GlobalSimData.Clear(); // hub to reset
        }
        /// <summary>
        /// Any exception while casting or processing is swallowed without being recorded, so a bad
        /// packet is simply skipped.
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
                    GlobalSimData.OnSimDataUpdated();
                refreshLCD = false;
            }
            catch
            {
            }
        }

        public void ProcessData()
        {
            // Convert.ToInt32 rounds to the nearest integer. Example: maxEngineRPM 750 and maxGear
            // 6 against stored values 7500 and 6 match, so nothing resets. A packet with
            // maxEngineRPM 800 gives 8000, which differs from 7500 and clears GlobalSimData.
            if (Convert.ToInt32(data.maxEngineRPM * 10d) != GlobalSimData.GetMaxRPM()
                || Convert.ToInt32(data.maxGear) != GlobalSimData.GetMaxGear())
                Reset_All_Data();

            // Runs on the first packet after construction and after each clear triggered by a
            // mismatch.
            if (isReset)
            {
                GlobalSimData.SetMaxGear(Convert.ToInt32(data.maxGear));
                GlobalSimData.SetMaxRPM(data.maxEngineRPM * 10d);
                isReset = false;
            }

            // A gear value of 10 is passed on as -1; every other value is rounded to an int.
            if (data.gear == 10 )
                GlobalSimData.UpdateGear(-1, ""); // Reverse!
            else
                GlobalSimData.UpdateGear(Convert.ToInt32(data.gear), ""); // generate from Reverse and Neutral

            GlobalSimData.UpdateRPM(data.rpm * 10d); // RPM is multiplied by 10 to get the actual value ( So the value should be 900 cause actual is 9000)
            GlobalSimData.UpdateSpeedMeterPerSecond(data.speed);

            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Throttle_Bar, data.throttle);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Brake_Bar, data.brake);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Clutch_Bar, data.clutch);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Steering_D_Bar, data.steer);

            // The bl and br fields feed the RL and RR keys.
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.FLBrakeTemp, data.BrakeTemps_fl);
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.FRBrakeTemp, data.BrakeTemps_fr);
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.RLBrakeTemp, data.BrakeTemps_bl);
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.RRBrakeTemp, data.BrakeTemps_br);

            // Passed in FL, FR, RL, RR order, using the bl/br fields for the rear wheels.
            GlobalSimData.WheelLockups(data.speed, data.wheel_speed_fl, data.wheel_speed_fr, data.wheel_speed_bl, data.wheel_speed_br);
        }


        /// <summary>
        /// Returns early when already reset, so repeated mismatches before ProcessData stores new
        /// limits clear only once.
        /// </summary>
        private void Reset_All_Data()
        {
            if (isReset)
                return;

            GlobalSimData.Clear();

            isReset = true;
        }
    }
}
