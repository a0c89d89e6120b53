/*
 * Reads the game's telemetry packets in a loop that runs inside the constructor until the game
 * process ends. Each 311-byte packet becomes the two structs below, and their values go to
 * GlobalSimData. ProcessPacket filters packets and detects restarts, ProcessData publishes the
 * values, and Reset puts the per-session state back to defaults. The isReset flag links them:
 * Reset sets it, and the next ProcessData sends the car and session setup once and clears it. The
 * highest gear seen for each car is kept in an INI file between runs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

using IniParser;
using IniParser.Model;
using Race_Hub_Scripts.Services.Helpers;
using Race_Hub_Scripts.Services.SimData;
using Race_Hub_Scripts.Services.SimData.UDP;

namespace Assets.Race_Hub_Scripts.Services.SimData.GameClasses
{
    // Forza Motorsport 7 "Data Out" in its Car Dash format (receiveDataFormat "CarDash"): Sled (232 bytes) followed by
    // Car Dash (79 bytes), 311 bytes a packet, as Turn 10 published the format
    public class FMS_7
    {
        private Sim_ID simID = Sim_ID.FMS_7;
        private const int packetSize = 311;
        private ForzaSledDataStruct sled;
        private ForzaCarDashDataStruct dash;
        private ForzaCarDashDataStruct lastDash;
        private uint lastTimestampMS;
        /// <summary>
        /// Length used for lap fractions until the first completed lap gives measuredTrackSize;
        /// Reset puts 25,000 back.
        /// </summary>
        private double TrackSize = 25_000;
        private double measuredTrackSize = 0;
        private int driverIndex = 1;
        private bool isValidLastData = false;
        private bool isReset = false;
        private bool isStarted = false;
        /// <summary>
        /// Set by each packet that is skipped for race-off or zero distance, and cleared after each
        /// processed packet; a falling lap number removes laps only while it is set.
        /// </summary>
        private bool flashback = false;
        /// <summary>
        /// Set only at the end of ProcessData, so ProcessPacket notifies listeners only for packets
        /// that were fully processed.
        /// </summary>
        private bool refreshLCD = false;
        private string CarName;
        private string CarClass;
        /// <summary>
        /// Starts at 3, rises with any higher gear seen, and is replaced from the INI file at each
        /// session setup.
        /// </summary>
        private int maxGear = 3;

        /// <summary>
        /// Blocks for the whole session: the object does all its work while being constructed and
        /// returns only once SimRunning reports false.
        /// </summary>
        public FMS_7(List<string> ProcessNames)
        {
            Reset();

            while (SimConnect.SimRunning(ProcessNames, simID))
            {
                try
                {
                    List<byte[]> allRecbytes = Receive.GetData();
                    if (allRecbytes is null)
                    {
                        // No datagrams are waiting; the 1 ms sleep keeps the loop from spinning at
                        // full speed.
                        Thread.Sleep(1);
                        continue;
                    }
                    foreach (byte[] receiveBytes in allRecbytes)
                    {
                        ProcessPacket(receiveBytes);
                    }
                }
                catch (Exception ex)
                {
                    // An exception drops the rest of the current batch; it is recorded and the
                    // loop goes on with the next batch.
                    GlobalSimData.AddException(ex);
                }
            }
            GlobalSimData.Clear(1);
        }

        private void ProcessPacket(byte[] receiveBytes)
        {
            // Any other length is dropped before parsing, so both structs always get enough bytes.
            if (receiveBytes is null || receiveBytes.Length != packetSize)
            {
                return;
            }
            sled = ByteCaster.GetStructure<ForzaSledDataStruct>(receiveBytes);
            // The dash part starts right after the 232 sled bytes, so the slice holds the
            // remaining 79 bytes.
            dash = ByteCaster.GetStructure<ForzaCarDashDataStruct>(receiveBytes[Marshal.SizeOf<ForzaSledDataStruct>()..]);

            // a time stamp going back is a restart (or the counter's overflow)
            if (sled.TimestampMS < lastTimestampMS)
            {
                Reset();
            }
            lastTimestampMS = sled.TimestampMS;
            // in menus, paused, or the car not yet over the line
            if (sled.IsRaceOn <= 0 || dash.DistanceTraveled == 0)
            {
                // Marks a pause, so a lap number lower than the last one on the next processed
                // packet is taken as a rewind.
                flashback = true;
                return;
            }
            // Negative distance ends a started session through Reset; before the start it is just
            // ignored.
            if (dash.DistanceTraveled < 0)
            {
                if (isStarted)
                {
                    Reset();
                }
                return;
            }
            // RaceStart is sent once per session, on the first packet with positive distance after
            // a reset.
            if (!isStarted)
            {
                isStarted = true;
                GlobalSimData.RaceStart();
            }

            ProcessData();

            if (refreshLCD)
            {
                GlobalSimData.OnSimDataUpdated();
            }
            refreshLCD = false;
        }

        private void ProcessData()
        {
            // First processed packet after Reset: car and class come from this packet, so the
            // saved max gear is looked up under them before the session data is sent.
            if (isReset)
            {
                CarName = "Car_" + sled.CarOrdinal;
                CarClass = "Class_" + sled.CarClass;
                maxGear = Load_MaxGear();

                GlobalSimData.Clear(0);
                GlobalSimData.SetMaxGear(maxGear);
                GlobalSimData.CarTrackSessionChange(simID.ToString(), CarClass, TrackSize.ToString(CultureInfo.InvariantCulture), "Race", "", true);
                GlobalSimData.AddDriver(driverIndex, 0, TrackSize);
                GlobalSimData.SetPlayerID(driverIndex);
                GlobalSimData.SetRaceLength(new RaceLength(0));
                GlobalSimData.SetMaxRPM(sled.EngineMaxRpm);
                GlobalSimData.SetSessionName("Race");
                GlobalSimData.SetCarName(CarName);
                GlobalSimData.SetCarClassName(CarClass);
                isReset = false;
            }
            // Measured once, at the first rise of the lap count, as distance over laps: 9,600 at
            // lap 2 gives 4,800. LapNumber is at least 1 here because it exceeds the previous
            // value, so the division is safe from zero.
            if (measuredTrackSize == 0 && dash.LapNumber > lastDash.LapNumber && isValidLastData)
            {
                measuredTrackSize = dash.DistanceTraveled / dash.LapNumber;
                TrackSize = measuredTrackSize;
                GlobalSimData.ChangeTrackLength(measuredTrackSize);
                GlobalSimData.CarTrackSessionChange(simID.ToString(), CarClass, measuredTrackSize.ToString("0.00", CultureInfo.InvariantCulture), "Race", "", false);
            }

            if (isValidLastData)
            {
                if (dash.LapNumber > lastDash.LapNumber)
                {
                    GlobalSimData.AddLap(driverIndex, new CustomTimes(dash.LastLap, false, 3), dash.LapNumber);
                }
                else if (dash.LapNumber < lastDash.LapNumber && flashback)
                {
                    // A lower lap count counts as a rewind only right after a pause; the previous
                    // lap number is passed to RemoveLaps.
                    GlobalSimData.RemoveLaps(driverIndex, lastDash.LapNumber, -1, true);
                }

                // Fraction of the current lap: with 4,800 measured, lap 2 and distance 10,080,
                // (10,080 − 9,600) / 4,800 = 0.1. Before measuring, measuredTrackSize is 0, so
                // this is distance / 25,000.
                GlobalSimData.UpdateCurrentLapTime(driverIndex, new CustomTimes(dash.CurrentLap, false, 1), 1,
                    (dash.DistanceTraveled - (measuredTrackSize * dash.LapNumber)) / TrackSize);
                // Position and fuel are skipped on the first packet after a reset, while
                // isValidLastData is still false.
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Pos, new CustomInt(dash.RacePosition));
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Fuel_Bar, Convert.ToDouble(dash.Fuel));
            }

            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Elapsedtime, new CustomTimes(dash.CurrentRaceTime, false, 1));

            // gear 0 is the reverse gear, 11 the neutral
            if (dash.Gear == 0)
            {
                GlobalSimData.UpdateGear(-1, "");
            }
            else if (dash.Gear == 11)
            {
                GlobalSimData.UpdateGear(0, "");
            }
            else
            {
                // A new highest gear is saved to the INI file at once, so the next session of this
                // car starts with it.
                if (dash.Gear > maxGear)
                {
                    maxGear = dash.Gear;
                    Save_MaxGear(maxGear);
                    GlobalSimData.SetMaxGear(maxGear);
                }
                GlobalSimData.UpdateGear(dash.Gear, "");
            }

            GlobalSimData.UpdateRPM(sled.CurrentEngineRpm);
            GlobalSimData.UpdateSpeedMeterPerSecond(dash.Speed);

            // Pedal bytes 0..255 become 0..1, e.g. 255 gives 1.0 and 51 gives 0.2.
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Throttle_Bar, dash.Accel / 255.0);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Brake_Bar, dash.Brake / 255.0);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Clutch_Bar, dash.Clutch / 255.0);
            // Signed steer byte over 128 gives −1.0 for −128 and about 0.992 for 127.
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Steering_D_Bar, dash.Steer / 128.0);

            // The dash tyre temperatures go in unconverted, as Fahrenheit.
            GlobalSimData.UpdateTemperatureFahrenheit(KeyShort.FLTyretemp, dash.TireTempFrontLeft);
            GlobalSimData.UpdateTemperatureFahrenheit(KeyShort.FRTyretemp, dash.TireTempFrontRight);
            GlobalSimData.UpdateTemperatureFahrenheit(KeyShort.RLTyretemp, dash.TireTempRearLeft);
            GlobalSimData.UpdateTemperatureFahrenheit(KeyShort.RRTyretemp, dash.TireTempRearRight);

            GlobalSimData.WheelLockups(dash.Speed,
                sled.WheelRotationSpeedFrontLeft, sled.WheelRotationSpeedFrontRight, sled.WheelRotationSpeedRearLeft, sled.WheelRotationSpeedRearRight);

            // Bookkeeping for the next packet: lastDash feeds the lap comparisons, and
            // isValidLastData enables them.
            flashback = false;
            lastDash = dash;
            isValidLastData = true;
            refreshLCD = true;
        }

        private void Reset()
        {
            // Repeated resets before any packet is processed do nothing, because isReset stays set
            // until ProcessData clears it; the constructor's call runs because the flag starts
            // false.
            if (isReset)
            {
                return;
            }
            GlobalSimData.Clear(0);
            measuredTrackSize = 0;
            TrackSize = 25_000;
            // The all-zero lastDash has lap 0, and isValidLastData being false keeps it out of
            // comparisons until a packet is processed.
            lastDash = new ForzaCarDashDataStruct();
            isReset = true;
            isStarted = false;
            isValidLastData = false;
            flashback = false;
            CarClass = "";
            CarName = "";
            maxGear = 3;
        }

        // the highest gear seen of a car, kept as FMS keeps it
        private string MaxGearFilePath => GlobalSimData.GetCarDataPath() + "FMS_7\\MaxGear.ini";

        /// <summary>
        /// Looks up section CarClass and key CarName (e.g. [Class_3] with Car_1234=6); a missing
        /// file, section or key, or a non-integer value, gives 3.
        /// </summary>
        private int Load_MaxGear()
        {
            if (File.Exists(MaxGearFilePath))
            {
                IniData parserdata = new FileIniDataParser().ReadFile(MaxGearFilePath);
                if (parserdata.Sections.ContainsSection(CarClass) && parserdata.Sections[CarClass].ContainsKey(CarName)
                    && int.TryParse(parserdata.Sections[CarClass][CarName], NumberStyles.Integer, CultureInfo.InvariantCulture, out int gear))
                {
                    return gear;
                }
            }
            return 3;
        }

        private void Save_MaxGear(int mGear)
        {
            try
            {
                // Creates the folder first, then rewrites the whole file with this car's key set.
                Directory.CreateDirectory(Path.GetDirectoryName(MaxGearFilePath));
                var parser = new FileIniDataParser();
                IniData parserdata = File.Exists(MaxGearFilePath) ? parser.ReadFile(MaxGearFilePath) : new IniData();
                if (!parserdata.Sections.ContainsSection(CarClass))
                {
                    parserdata.Sections.AddSection(CarClass);
                }
                parserdata.Sections[CarClass][CarName] = mGear.ToString(CultureInfo.InvariantCulture);
                parser.WriteFile(MaxGearFilePath, parserdata);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Pack = 1 keeps the struct the same size as the wire data: 58 four-byte fields make 232
        /// bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ForzaSledDataStruct
        {
            public int IsRaceOn;
            public uint TimestampMS;
            public float EngineMaxRpm;
            public float EngineIdleRpm;
            public float CurrentEngineRpm;
            public float AccelerationX, AccelerationY, AccelerationZ;
            public float VelocityX, VelocityY, VelocityZ;
            public float AngularVelocityX, AngularVelocityY, AngularVelocityZ;
            public float Yaw, Pitch, Roll;
            public float NormalizedSuspensionTravelFrontLeft, NormalizedSuspensionTravelFrontRight, NormalizedSuspensionTravelRearLeft, NormalizedSuspensionTravelRearRight;
            public float TireSlipRatioFrontLeft, TireSlipRatioFrontRight, TireSlipRatioRearLeft, TireSlipRatioRearRight;
            public float WheelRotationSpeedFrontLeft, WheelRotationSpeedFrontRight, WheelRotationSpeedRearLeft, WheelRotationSpeedRearRight;
            public int WheelOnRumbleStripFrontLeft, WheelOnRumbleStripFrontRight, WheelOnRumbleStripRearLeft, WheelOnRumbleStripRearRight;
            public float WheelInPuddleDepthFrontLeft, WheelInPuddleDepthFrontRight, WheelInPuddleDepthRearLeft, WheelInPuddleDepthRearRight;
            public float SurfaceRumbleFrontLeft, SurfaceRumbleFrontRight, SurfaceRumbleRearLeft, SurfaceRumbleRearRight;
            public float TireSlipAngleFrontLeft, TireSlipAngleFrontRight, TireSlipAngleRearLeft, TireSlipAngleRearRight;
            public float TireCombinedSlipFrontLeft, TireCombinedSlipFrontRight, TireCombinedSlipRearLeft, TireCombinedSlipRearRight;
            public float SuspensionTravelMetersFrontLeft, SuspensionTravelMetersFrontRight, SuspensionTravelMetersRearLeft, SuspensionTravelMetersRearRight;
            public int CarOrdinal;
            public int CarClass;
            public int CarPerformanceIndex;
            public int DrivetrainType;
            public int NumCylinders;
        }

        /// <summary>
        /// 17 floats, a ushort, six bytes and three sbytes give 68 + 2 + 6 + 3 = 79 bytes; together
        /// with the sled this makes 311.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ForzaCarDashDataStruct
        {
            public float PositionX, PositionY, PositionZ;
            public float Speed;
            public float Power;
            public float Torque;
            public float TireTempFrontLeft, TireTempFrontRight, TireTempRearLeft, TireTempRearRight;
            public float Boost;
            public float Fuel;
            public float DistanceTraveled;
            public float BestLap;
            public float LastLap;
            public float CurrentLap;
            public float CurrentRaceTime;
            public ushort LapNumber;
            public byte RacePosition;
            public byte Accel;
            public byte Brake;
            public byte Clutch;
            public byte HandBrake;
            public byte Gear;
            public sbyte Steer;
            public sbyte NormalizedDrivingLine;
            public sbyte NormalizedAIBrakeDifference;
        }
    }
}
