/*
 * Receives sim telemetry as UDP packets, casts each one into a fixed-layout struct and copies its
 * values into GlobalSimData. The constructor blocks in a receive loop for as long as SimConnect
 * reports the sim running. Each packet goes through ProcessPacket, which drops packets with the
 * wrong app name or version, and then through ProcessData. ProcessData pushes engine, gear, light
 * and pedal values and derives per-corner brake temperature, tyre pressure and wheel speed.
 * Per-corner values rely on a static map from the four corners to the sim's wheel slots, which is
 * rebuilt from the wheel names in every packet before any corner value is read.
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
    public class BeamNG
    {
        #region BeamNG Extented Outgauge

        /// <summary>
        /// Sequential layout with Pack = 1 and ANSI strings means the field order and sizes must
        /// match the sender's byte layout exactly. Adding, removing or reordering a field shifts
        /// every later value.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1), Serializable]
        private struct BeamExtented
        {
            /// <summary>
            /// Fixed 32-byte text field; ProcessPacket compares it with appname so that only
            /// packets from the expected sender are accepted.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public String appname;
            /// <summary>
            /// Major and minor must equal readVersion (1.1), or the whole packet is ignored.
            /// </summary>
            public byte versionMajor;
            public byte versionMinor;
            public UInt32 time;
            /// <summary>
            /// Takes 16 bits because OutGaugeFlags is backed by ushort, while each DashLights field
            /// below takes 32 bits.
            /// </summary>
            public OutGaugeFlags flags;
            public SByte gear;
            public byte playerId;
            public float speed;
            public float rpm;
            public float turbo;
            public float engTemp;
            public float fuel;
            public float oilPressure;
            public float oilTemp;
            /// <summary>
            /// Only showLights is read by ProcessData, but dashLights still occupies its 4 bytes in
            /// the layout.
            /// </summary>
            public DashLights dashLights;
            public DashLights showLights;
            public float throttle;
            public float brake;
            public float clutch;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string display1;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string display2;
            public int id;

            // Extended Beam
            public int lightParking;
            public int lowBeam;
            public int horn;
            public int engineRunning;
            public int lowfuel;
            public int fuelCapacity;
            public int fuelVolume;
            public int odometer;
            public int ignitionLevel;
            public int idleRPM;
            public int ospRPM;   // OnShiftPatternRPM / ShiftUppRPM aprox.
            public int maxRPM;
            public int gearCount;  // counting reverse and neutral [let the frontend calc this double]
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 4)]
            public string gearString;
            /// <summary>
            /// Only the first wheelCount entries of wheelName are mapped to corners, although the
            /// per-wheel arrays below hold 12 slots.
            /// </summary>
            public int wheelCount; // usually 4

            /// <summary>
            /// Every per-wheel array is indexed like wheelName, so slot i of wheelSpeed belongs to
            /// the wheel named in wheelName[i].
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4 * 3)]  // 12
            public float[] wheelSpeed;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4 * 3)]
            public float[] brakeSurfaceTemp;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4*3)]
            public float[] brakeCoreTemp;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4 * 3)]
            public float[] brakingTorque;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4 * 3)]
            public float[] wheelPressure;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4 * 3)]
            public WheelName[] wheelName; // FL, FR, RL, RR strings
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4 * 3)]
            public BrakeType[] brakeType;  
        }

        /// <summary>
        /// Wrapper that gives each wheel name a fixed 8-byte inline slot inside the ByValArray.
        /// </summary>
        public struct WheelName
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
            public String Value;
        }

        public struct BrakeType
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public String Value;
        }

        /// <summary>
        /// Bit flags tested with HasFlag on showLights; ProcessData maps only FullBeam, Handbrake,
        /// TC, SignalLeft, SignalRight and ABS to LEDs.
        /// </summary>
        [Flags]
        public enum DashLights : uint
        {
            None = 0,
            Shift = (1 << 0),
            FullBeam = (1 << 1),
            Handbrake = (1 << 2),
            PitSpeed = (1 << 3),
            TC = (1 << 4),
            SignalLeft = (1 << 5),
            SignalRight = (1 << 6),
            SignalAny = (1 << 7),
            OilWarn = (1 << 8),
            Battery = (1 << 9),
            ABS = (1 << 10),
            Spare = (1 << 11),
        }

        [Flags]
        public enum OutGaugeFlags : ushort
        {
            None = 0,
            Shift = (1 << 0),
            Ctrl = (1 << 1),
            Turbo = (1 << 13),
            Km = (1 << 14),
            Bar = (1 << 15),
        }
        #endregion

        private Version readVersion = new Version(1, 1);
        private string appname = "racehub_udp";
        private Sim_ID simID = Sim_ID.BeamNG; // for SimConnect check.

        /// <summary>
        /// Most recent decoded packet, overwritten by each ProcessPacket call and read by
        /// ProcessData.
        /// </summary>
        private BeamExtented data;
        /// <summary>
        /// Starts paused, is cleared by each packet that reaches OnSimDataUpdated, and is set again
        /// after 2000 ms without data.
        /// </summary>
        private bool isPaused = true;
        private int lastreceiveTicks = Environment.TickCount;

        private bool refreshLCD;
        private bool isReset;
        /// <summary>
        /// Runs on the calling thread and does not return until SimRunning turns false.
        /// Reset_All_Data runs first, so GlobalSimData is cleared before the first packet arrives.
        /// </summary>
        public BeamNG(List<string> ProcessNames)
        {
            Reset_All_Data();

            while (SimConnect.SimRunning(ProcessNames, simID)) // always checks processNames so that it can be interrupted
            {
                try
                {
                    // A null result means nothing was received; otherwise the list may hold
                    // several packets collected since the last call.
                    List<byte[]> res = UDP.Receive.GetData();
                    if (res == null)
                    {
                        // Example: with the last data at tick 10000 and a check at tick 12001,
                        // 10000 + 2000 < 12001, so the sim is marked paused.
                        if (!isPaused && lastreceiveTicks + 2000 < Environment.TickCount) // 2 seconds without data (from GetData if it does not receive anything)
                            isPaused = true;
                        // Waits 15 ms before polling again, so an idle loop does not spin.
                        Thread.Sleep(15);
                        continue;
                    }

                    foreach (var bytes in res) // up to 60/sec expected to be collected, no dup checks here, total mayham allowed.
                        ProcessPacket(bytes);
                }
                catch (Exception ex) { GlobalSimData.AddException(ex); }
            }
        }

        private void ProcessPacket(byte[] receiveBytes)
        {
            if (receiveBytes == null)
                return;
            try
            {
                // Any exception from casting or processing is recorded through AddException, and
                // the packet is skipped.
                data = ByteCaster.GetStructure<BeamExtented>(receiveBytes);

                // Packets from other senders or with another version are dropped silently and
                // leave GlobalSimData unchanged.
                if (data.appname != appname)
                    return;
                if (data.versionMajor != readVersion.Major || data.versionMinor != readVersion.Minor)
                    return; // file version check

                ProcessData();
                // refreshLCD is set only at the end of ProcessData. A packet that throws partway
                // through therefore never triggers OnSimDataUpdated and never clears the pause
                // state.
                if (refreshLCD)
                {
                    GlobalSimData.OnSimDataUpdated();
                    lastreceiveTicks = Environment.TickCount;
                    isPaused = false;
                }
                refreshLCD = false;
            }
            catch (Exception e) { GlobalSimData.AddException(e); }
        }
        /// <summary>
        /// Static map from a corner index (0 FL, 1 FR, 2 RL, 3 RR) to the indices of the wheel
        /// slots on that corner. It is shared by all instances and rebuilt for every packet.
        /// </summary>
        private static Dictionary<int, List<int>> idxWheelToBmGWheelIdxList = new Dictionary<int, List<int>>(); 

        /// <summary>
        /// Rewrites every value on each packet. updateWheelIdxDict must run before GetwheelValues,
        /// because GetwheelValues indexes the map by corners 0-3 and would throw on a missing key.
        /// </summary>
        public void ProcessData()
        {
            if (GlobalSimData.GetMaxGear() != data.gearCount-1) // 0 will update LCD on each receive.
                GlobalSimData.SetMaxGear(data.gearCount);
            if (GlobalSimData.GetMaxRPM() != data.maxRPM)
                GlobalSimData.SetMaxRPM(data.ospRPM);

            GlobalSimData.UpdateRPM(data.rpm);
            // The OSP LED turns on once rpm reaches ospRPM; for example, rpm 6500 with ospRPM 6200
            // gives true.
            GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.OSP, (data.rpm >= data.ospRPM));

            GlobalSimData.UpdateGear(data.gear, data.gearString);
            GlobalSimData.UpdateSpeedMeterPerSecond(data.speed);

            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Fuel_Bar, data.fuel);  // (0.0-1.0)
            GlobalSimData.UpdateFuelDisplayValues(KeyShort.Fuel, data.fuelVolume);  // INT Litres
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.WaterTemp, data.engTemp);
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.OilTemp, data.oilTemp);

            GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.HighBeam, data.showLights.HasFlag(DashLights.FullBeam));
            GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.HandBrake, data.showLights.HasFlag(DashLights.Handbrake));
            GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.ESP_Active, data.showLights.HasFlag(DashLights.TC));
            GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.Left_Indicator, data.showLights.HasFlag(DashLights.SignalLeft));
            GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.Right_Indicator, data.showLights.HasFlag(DashLights.SignalRight));
            GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.ABS_Active, data.showLights.HasFlag(DashLights.ABS));

            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Throttle_Bar, data.throttle);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Brake_Bar, data.brake);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Clutch_Bar, data.clutch);

            GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.ParkingLights, Convert.ToBoolean(data.lightParking));
            GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.LowBeam, Convert.ToBoolean(data.lowBeam));

            GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.Engine_Off, !Convert.ToBoolean(data.engineRunning)); // Flip These to show as lights ON if sim API works backwards.
            GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.Ignition_Off, !Convert.ToBoolean(data.ignitionLevel));

            GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.Lowfuel, Convert.ToBoolean(data.lowfuel));

            updateWheelIdxDict(data.wheelName, data.wheelCount);

            // With min set to float.MaxValue, any finite reading counts as below it, so the first
            // wheel mapped to each corner is used without averaging.
            reusableFloatArray = GetwheelValues(data.brakeSurfaceTemp, float.MaxValue);
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.FLBrakeTemp, reusableFloatArray[0]);
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.FRBrakeTemp, reusableFloatArray[1]);
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.RLBrakeTemp, reusableFloatArray[2]);
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.RRBrakeTemp, reusableFloatArray[3]);

            // The default min of 2.0 means a corner with several wheels is averaged unless one
            // wheel reads below 2.0 in magnitude. Each raw pressure is divided by 1000 before it
            // is reported as kPa.
            reusableFloatArray = GetwheelValues(data.wheelPressure);
            GlobalSimData.UpdatePressure(KeyShort.FLTyrePress, Unit_Pressure.kPa, reusableFloatArray[0] / 1000);
            GlobalSimData.UpdatePressure(KeyShort.FRTyrePress, Unit_Pressure.kPa, reusableFloatArray[1] / 1000);
            GlobalSimData.UpdatePressure(KeyShort.RLTyrePress, Unit_Pressure.kPa, reusableFloatArray[2] / 1000);
            GlobalSimData.UpdatePressure(KeyShort.RRTyrePress, Unit_Pressure.kPa, reusableFloatArray[3] / 1000);

            // Corner wheel speeds are passed together with the vehicle speed in FL, FR, RL, RR
            // order.
            reusableFloatArray = GetwheelValues(data.wheelSpeed);
            GlobalSimData.WheelLockups(data.speed, reusableFloatArray[0], reusableFloatArray[1], reusableFloatArray[2], reusableFloatArray[3]);

            refreshLCD = true;
        }
        /// <summary>
        /// Holds the latest per-corner result. GetwheelValues returns a new array on each call, so
        /// this field only keeps the last one.
        /// </summary>
        private double[] reusableFloatArray;

        /// <summary>
        /// For each corner, takes a value directly when the corner has a single wheel or when a
        /// wheel's absolute value is below min; otherwise it averages all the corner's wheels.
        /// Example with min 2.0: wheels reading 5.0 and 7.0 give 6.0, while 5.0 and 1.0 give 1.0,
        /// because the first below-min value wins and discards the collected ones. A corner with no
        /// mapped wheel stays 0.
        /// </summary>
        private static double[] GetwheelValues(float[] values, float min = 2.0f)
        {
            double[] result = new double[4];   // FL FR RL RR
            for (int corner = 0; corner < 4; corner++)
            {
                List<float> tempValues = new List<float>();
                for (int i = 0; i < idxWheelToBmGWheelIdxList[corner].Count; i++)
                {
                    if (idxWheelToBmGWheelIdxList[corner].Count == 1 || Math.Abs(values[idxWheelToBmGWheelIdxList[corner][i]]) < min) // use the first value u get
                    {
                        result[corner] = values[idxWheelToBmGWheelIdxList[corner][i]];  // Use a minimum value
                        tempValues.Clear();
                        break;
                    }
                    else
                        tempValues.Add(values[idxWheelToBmGWheelIdxList[corner][i]]);
                }
                if (tempValues.Count > 0)
                    result[corner] = tempValues.Sum() / tempValues.Count; // Average values
            }
            return result;
        }


        /// <summary>
        /// Clears the map and recreates all four corner lists first, so GetwheelValues always finds
        /// keys 0-3. It then assigns each of the first wheelCount wheels to a corner by name and
        /// skips unmatched names.
        /// </summary>
        private static void updateWheelIdxDict(WheelName[] wheelName, int wheelCount)
        {
            idxWheelToBmGWheelIdxList.Clear();
            for (int cornerArrIdx = 0; cornerArrIdx < 4; cornerArrIdx++) // FL FR RL RR
            {
                idxWheelToBmGWheelIdxList.Add(cornerArrIdx, new List<int>());
            }

            for (int wheelArrIdx = 0; wheelArrIdx < wheelCount; wheelArrIdx++)
            {
                int corner = GetWheelCorner(wheelName[wheelArrIdx].Value);
                if (corner >= 0)
                    idxWheelToBmGWheelIdxList[corner].Add(wheelArrIdx);
            }
        }

        /// <summary>
        /// Case-sensitive substring test checked in FL, FR, RL, RR order, so a name such as
        /// "wheel_FR" returns 1. Null, empty or unmatched names return -1.
        /// </summary>
        private static int GetWheelCorner(string wheelName)
        {
            if (String.IsNullOrEmpty(wheelName))
                return -1;

            if (wheelName.Contains("FL")) { return 0; }
            if (wheelName.Contains("FR")) { return 1; }
            if (wheelName.Contains("RL")) { return 2; }
            if (wheelName.Contains("RR")) { return 3; }

            return -1;
        }

        /// <summary>
        /// isReset is never cleared in this class, so Clear and the default fuel unit run once per
        /// instance, at construction.
        /// </summary>
        private void Reset_All_Data()
        {
            if (isReset)
                return;

            GlobalSimData.Clear();
            GlobalSimData.SetOriginalFuelUnit(Unit_Fuel.Liters, 0.75); // For default

            isReset = true;
        }


    }
}
