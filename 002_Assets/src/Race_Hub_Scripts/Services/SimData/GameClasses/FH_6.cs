/*
 * Reads raw telemetry packets in a loop that blocks inside the constructor until the game process
 * stops, decodes each packet into a Horizon_DataStruct and turns it into lap, timing, input and
 * car state in GlobalSimData. ProcessPacket screens each packet for timestamp regressions and
 * all-zero dashboards, which mark a finish or a flashback, then hands valid packets to
 * ProcessData. Both methods share the current packet, the previous one and a set of flags; Reset
 * returns those flags to a pre-race state. The highest gear seen is kept per car in an INI file,
 * with the car class as the section and the car name as the key.
 */
using IniParser.Model;
using IniParser;
using Race_Hub_Scripts.Services.Helpers;
using Race_Hub_Scripts.Services.SimData;
using Race_Hub_Scripts.Services.SimData.UDP;
using Assets.Race_Hub_Scripts.Services.SimData.SimClasses.Forza_UdpFormat;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using static Assets.Race_Hub_Scripts.Services.SimData.SimClasses.Forza_UdpFormat.Horizon_DataStruct;

namespace Assets.Race_Hub_Scripts.Services.SimData.GameClasses
{
    public class FH_6
    {
        /// <summary>
        /// data holds the packet being processed and lastdata the last one ProcessData accepted;
        /// lap changes and finish extrapolation compare the two.
        /// </summary>
        Horizon_DataStruct data = new Horizon_DataStruct();
        Horizon_DataStruct lastdata = new Horizon_DataStruct();

        /// <summary>
        /// Used only to format the measured track length string sent with the second
        /// CarTrackSessionChange.
        /// </summary>
        CultureInfo CultInfo = CultureInfo.CreateSpecificCulture("");
        /// <summary>
        /// Track length in meters used until a full lap gives a measured value; Reset restores
        /// 25000.
        /// </summary>
        double TrackSize = 25000;

        int Last_Received_Tks = Environment.TickCount;

        /// <summary>
        /// The single driver slot for the player, passed as both driver index and player ID.
        /// </summary>
        private int driverIndex = 1;

        bool isValidLastData;
        bool isReset;
        bool isStarted;
        bool isFinished;
        /// <summary>
        /// Starts true so the first packet received switches it off.
        /// </summary>
        bool isPaused = true;
        bool isCheckedFinish;
        bool flashback;

        /// <summary>
        /// Tick count of the last packet handled, used to declare a pause after 2000 ms of silence.
        /// </summary>
        int lastreceiveTicks = Environment.TickCount;

        /// <summary>
        /// Zero means not yet measured; otherwise it is subtracted per completed lap to get
        /// distance within the current lap.
        /// </summary>
        double measuredTrackSize = 0;

        /// <summary>
        /// Set by ProcessData so that GlobalSimData.OnSimDataUpdated fires at most once per packet,
        /// then cleared.
        /// </summary>
        bool refreshLCD = false;
        readonly Sim_ID simID = Sim_ID.FH_6;

        /// <summary>
        /// The constructor never returns while SimConnect.SimRunning stays true, so it occupies the
        /// calling thread for the whole session.
        /// </summary>
        public FH_6(List<string> ProcessNames)
        {
            Reset();

            while (SimConnect.SimRunning(ProcessNames, simID))
            {
                try
                {
                    List<byte[]> result;
                    // A null result means nothing is waiting; otherwise the list is a batch of
                    // packets to process in order.
                    result = Receive.GetData();

                    if (result == null)
                    {
                        // Example: last packet at tick 10000, so the pause flag is set at any null
                        // poll after tick 12000.
                        if (!isPaused && lastreceiveTicks + 2000 < Environment.TickCount)
                        {
                            isPaused = true;
                        }

                        // Sleeps briefly so an empty queue does not spin the CPU.
                        Thread.Sleep(1);
                        continue;
                    }

                    foreach (byte[] receiveBytes in result)
                    {
                        ProcessPacket(receiveBytes);
                        lastreceiveTicks = Environment.TickCount;
                        isPaused = false;
                    }
                }
                catch (Exception ex)
                {
                    // Errors are recorded and the loop keeps polling, so one bad batch does not
                    // end telemetry.
                    GlobalSimData.AddException(ex);
                }
            }

            // Runs only after the game process is gone.
            GlobalSimData.Clear(1);
        }

        void ProcessPacket(byte[] receiveBytes)
        {
            if (receiveBytes == null)
            {
                return;
            }

            // Packets shorter than 323 bytes are dropped before casting, so the struct is never
            // filled from too few bytes.
            if (receiveBytes.Length < 323)
            {
                return;
            }

            try
            {
                data = ByteCaster.GetStructure<Horizon_DataStruct>(receiveBytes);

                // A timestamp earlier than the previous one starts a new session via Reset, unless
                // the previous value was uint.MaxValue; in that case only the stored timestamp is
                // zeroed.
                if (data.Sled.TimestampMS < lastdata.Sled.TimestampMS)
                {
                    if (lastdata.Sled.TimestampMS >= uint.MaxValue)
                    {
                        lastdata.Sled.TimestampMS = 0;
                    }
                    else
                    {
                        Reset();
                    }
                }

                // After the race has started, a packet whose lap times, position, speed and
                // front-left tyre temperature are all zero is not passed to ProcessData; it is
                // checked once for a finish or flagged as a flashback.
                if (isStarted && data.CarDash.CurrentLap == 0 && data.CarDash.LastLap == 0 && data.CarDash.NormalizedDrivingLine == 0 && data.CarDash.PositionX == 0 && data.CarDash.PositionY == 0 && data.CarDash.PositionZ == 0 && data.CarDash.Speed == 0 && data.CarDash.TireTempFrontLeft == 0)
                {
                    // A car that was moving just before the zero packet may have crossed the line,
                    // so the finish is extrapolated from the last valid packet.
                    if (lastdata.CarDash.Speed > 0 && !isCheckedFinish)
                    {
                        if (isValidLastData && measuredTrackSize > 0 && !isFinished)
                        {
                            double elapsedTime = (data.Sled.TimestampMS - lastdata.Sled.TimestampMS) / 1000.0;
                            double ExtraDist = lastdata.CarDash.Speed * elapsedTime;

                            // Example: measured length 2500, LapNumber 2, distance 7480, speed 50
                            // m/s over 0.5 s gives 2480 + 25 + 1.5 = 2506.5 > 2500, so a lap 3 is
                            // added with the last lap time plus 0.5 s.
                            if ((lastdata.CarDash.DistanceTraveled - (measuredTrackSize * lastdata.CarDash.LapNumber) + ExtraDist + 1.5) > TrackSize)
                            {
                                GlobalSimData.AddLap(driverIndex,
                                    new CustomTimes(lastdata.CarDash.CurrentLap + elapsedTime, false, 3), lastdata.CarDash.LapNumber + 1, Confirmed.LapAndFinalSectorConfirmed);

                                isFinished = true;
                                Last_Received_Tks = Environment.TickCount;
                            }
                        }

                        // Blocks further finish checks until a non-zero packet clears this flag.
                        isCheckedFinish = true;


                        if (refreshLCD == true)
                        {
                            GlobalSimData.OnSimDataUpdated();
                        }

                        refreshLCD = false;


                        return;
                    }

                    isCheckedFinish = true;
                    // A zero packet without prior speed lets ProcessData remove laps if the lap
                    // number then drops.
                    flashback = true;

                    return;
                }
                else
                {
                    if (isCheckedFinish)
                    {
                        // A normal packet re-arms the zero-packet check for the next run of zero
                        // packets.
                        isCheckedFinish = false;
                    }
                }

                ProcessData();

                if (refreshLCD == true)
                {
                    GlobalSimData.OnSimDataUpdated();
                }

                refreshLCD = false;
            }
            catch (Exception ex)
            {
                GlobalSimData.AddException(ex);
            }
        }



        /// <summary>
        /// Skips packets while IsRaceOn is zero or below, so lastdata and the flags keep their
        /// previous values.
        /// </summary>
        public void ProcessData()
        {
            if (data.Sled.IsRaceOn <= 0)
            {
                return;
            }

            float fdisttrav = data.CarDash.DistanceTraveled;
            
            if (fdisttrav < 0)
            {
                // Negative distance after the start resets the state; isReset is then true, so the
                // car and session are registered again further down in this same call.
                if (isStarted)
                {
                    Reset();
                }
            }
            else
            {
                // The first positive distance marks the race start exactly once until the next
                // Reset.
                if (fdisttrav > 0 && !isStarted)
                {
                    isStarted = true;
                    GlobalSimData.RaceStart();
                }
            }

            if (isReset)
            {
                // Names come from numeric ordinals in the packet and also serve as the INI section
                // and key for the max gear.
                CarName = "Car_" + data.Sled.CarOrdinal.ToString();
                CarClass = "Class_" + data.Sled.CarClass.ToString();
                Session = "Race";

                maxGear = Load_MaxGear();

                GlobalSimData.Clear(0);                
                GlobalSimData.SetMaxGear(maxGear);
                GlobalSimData.CarTrackSessionChange(simID.ToString(), CarClass, TrackSize.ToString(CultureInfo.InvariantCulture), Session, "", true);

                GlobalSimData.AddDriver(driverIndex, 0, TrackSize, PersonalBestData.Unit.meters, 5, null);
                GlobalSimData.SetPlayerID(driverIndex);
                GlobalSimData.SetRaceLength(new RaceLength(0));
                GlobalSimData.SetMaxRPM(data.Sled.EngineMaxRpm);

                GlobalSimData.SetSessionName(Session);
                GlobalSimData.SetCarName(CarName);
                GlobalSimData.SetCarClassName(CarClass);

                isReset = false;
            }

            // Measured once, from the first lap increase: distance 5000 at LapNumber 2 gives 2500
            // m per lap, which replaces TrackSize.
            if (measuredTrackSize == 0.0 && data.CarDash.LapNumber > lastdata.CarDash.LapNumber && isValidLastData)
            {
                measuredTrackSize = data.CarDash.DistanceTraveled / (data.CarDash.LapNumber);
                TrackSize = measuredTrackSize;

                string sMeasuredTrackSize = measuredTrackSize.ToString("0.00", CultInfo);

                GlobalSimData.ChangeTrackLength(measuredTrackSize);
                GlobalSimData.CarTrackSessionChange(simID.ToString(), CarClass, sMeasuredTrackSize, Session, "");
            }

            if (isValidLastData && isStarted)
            {
                if (data.CarDash.LapNumber > lastdata.CarDash.LapNumber)
                {
                    // The lap just finished is stored with the game's LastLap time under the new
                    // lap number.
                    GlobalSimData.AddLap(driverIndex, new CustomTimes(data.CarDash.LastLap, false, 3), data.CarDash.LapNumber, Confirmed.LapAndFinalSectorConfirmed);
                }
                else
                if (data.CarDash.LapNumber < lastdata.CarDash.LapNumber)
                {

                    // A drop in lap number removes laps only when the preceding zero packet
                    // flagged a flashback.
                    if (flashback)
                    {
                        GlobalSimData.RemoveLaps(driverIndex, lastdata.CarDash.LapNumber);
                    }
                }

                // Lap fraction example: distance 6250, LapNumber 2, length 2500 gives (6250 −
                // 5000) / 2500 = 0.5; before measurement it is total distance over 25000.
                GlobalSimData.UpdateCurrentLapTime(driverIndex, new CustomTimes(data.CarDash.CurrentLap, false, 1), 1, (data.CarDash.DistanceTraveled - (measuredTrackSize * data.CarDash.LapNumber))/TrackSize, PitState.None, false);
                GlobalSimData.AddorUpdate_DataDictionary(global::Race_Hub_Scripts.Services.SimData.KeyShort.Pos, new CustomInt(data.CarDash.RacePosition, false));
                GlobalSimData.AddorUpdate_DataDictionary(global::Race_Hub_Scripts.Services.SimData.KeyShort.Fuel_Bar, Convert.ToDouble(data.CarDash.Fuel));
            }

            GlobalSimData.AddorUpdate_DataDictionary(global::Race_Hub_Scripts.Services.SimData.KeyShort.Elapsedtime, new CustomTimes(data.CarDash.CurrentRaceTime, false, 1));

            // Raw gear 11 becomes 0 and raw 0 becomes -1; every other value passes through
            // unchanged.
            int ConvertedGearValue = data.CarDash.Gear;
            
            if( ConvertedGearValue == 11) { ConvertedGearValue = 0; }
            else if( ConvertedGearValue == 0) { ConvertedGearValue = -1; }

            // A higher gear than any seen for this car is saved to the INI file right away, so
            // later sessions start from it.
            if( ConvertedGearValue > maxGear)
            {
                maxGear = ConvertedGearValue;
                Save_MaxGear(maxGear);

                GlobalSimData.SetMaxGear(maxGear);
            }

            GlobalSimData.UpdateGear(ConvertedGearValue);
            GlobalSimData.UpdateRPM(data.Sled.CurrentEngineRpm, true);

            GlobalSimData.UpdateSpeedMeterPerSecond(data.CarDash.Speed);

            // Accel, brake and clutch are scaled by 255 and steering by 128; for example Accel 255
            // gives 1.0 and Steer -64 gives -0.5.
            double dAccel   = ((double)data.CarDash.Accel / 255);
            double dBrake   = ((double)data.CarDash.Brake / 255);
            double dClutch  = ((double)data.CarDash.Clutch / 255);
            double dSteer   = ((double)data.CarDash.Steer / 128);

            GlobalSimData.AddorUpdate_DataDictionary(global::Race_Hub_Scripts.Services.SimData.KeyShort.Throttle_Bar, dAccel);
            GlobalSimData.AddorUpdate_DataDictionary(global::Race_Hub_Scripts.Services.SimData.KeyShort.Brake_Bar, dBrake);
            GlobalSimData.AddorUpdate_DataDictionary(global::Race_Hub_Scripts.Services.SimData.KeyShort.Clutch_Bar, dClutch);
            GlobalSimData.AddorUpdate_DataDictionary(global::Race_Hub_Scripts.Services.SimData.KeyShort.Steering_D_Bar, dSteer);

            // Tyre temperatures go to GlobalSimData as Fahrenheit values.
            GlobalSimData.UpdateTemperatureFahrenheit(global::Race_Hub_Scripts.Services.SimData.KeyShort.FLTyretemp, data.CarDash.TireTempFrontLeft);
            GlobalSimData.UpdateTemperatureFahrenheit(global::Race_Hub_Scripts.Services.SimData.KeyShort.FRTyretemp, data.CarDash.TireTempFrontRight);
            GlobalSimData.UpdateTemperatureFahrenheit(global::Race_Hub_Scripts.Services.SimData.KeyShort.RLTyretemp, data.CarDash.TireTempRearLeft);
            GlobalSimData.UpdateTemperatureFahrenheit(global::Race_Hub_Scripts.Services.SimData.KeyShort.RRTyretemp, data.CarDash.TireTempRearRight);

            GlobalSimData.WheelLockups(data.CarDash.Speed, data.Sled.WheelRotationSpeedFrontLeft, data.Sled.WheelRotationSpeedFrontRight, data.Sled.WheelRotationSpeedRearLeft, data.Sled.WheelRotationSpeedRearRight);

            isReset = false;
            flashback = false;
            // lastdata advances only here, so skipped and all-zero packets never become the
            // baseline for lap or finish checks.
            lastdata = data;
            isValidLastData = true;

            Last_Received_Tks = Environment.TickCount;
            isPaused = false;

            refreshLCD = true;
        }

        /// <summary>
        /// The isReset guard makes repeated calls do nothing until ProcessData registers the
        /// session and clears the flag.
        /// </summary>
        void Reset()
        {
            if (isReset)
            {
                return;
            }
            GlobalSimData.Clear(0);

            measuredTrackSize = 0;
            TrackSize = 25000;

            // A zeroed previous packet has timestamp 0 and lap 0, so the next packet cannot
            // trigger another timestamp reset.
            lastdata = new Horizon_DataStruct();

            isReset = true;
            isStarted = false;
            isFinished = false;
            isCheckedFinish = false;
            isValidLastData = false;
            flashback = false;

            CarClass = "";
            CarName = "";
            Session = "";
            maxGear = 3;
        }

        private int maxGear = 3;

        /// <summary>
        /// Reads CarDataPath plus the sim ID plus MaxGear.ini; a missing file, section or key, or
        /// an unparsable value, yields 3.
        /// </summary>
        private int Load_MaxGear()
        {
            FileIniDataParser ParserINI = new FileIniDataParser();
            string iniFilePath = GlobalSimData.GetCarDataPath() + simID.ToString() + @"\" + "MaxGear.ini";

            int maxGear = 3;

            if (File.Exists(iniFilePath))
            {
                IniData IData = ParserINI.ReadFile(iniFilePath);

                string section = CarClass;
                if (IData.Sections.ContainsSection(section))
                {
                    if (IData.Sections[section].ContainsKey(CarName))
                    {
                        try
                        {
                            maxGear = Convert.ToInt32(IData.Sections[section][CarName], CultureInfo.InvariantCulture);
                        }
                        catch
                        {
                            maxGear = 3;
                        }
                    }
                }
            }

            return maxGear;
        }

        /// <summary>
        /// Reuses the existing INI file, or creates the folder and a new IniData; if the folder
        /// cannot be created it returns without saving.
        /// </summary>
        private void Save_MaxGear(int mGear)
        {
            FileIniDataParser ParserINI = new FileIniDataParser();
            string folder = GlobalSimData.GetCarDataPath() + simID.ToString() + @"\";
            string iniFilePath = folder + "MaxGear.ini";

            IniData IData;

            if (File.Exists(iniFilePath))
            {
                IData = ParserINI.ReadFile(iniFilePath);
            }
            else
            {
                if (!Directory.Exists(folder))
                {
                    try
                    {
                        Directory.CreateDirectory(folder);
                    }
                    catch
                    {
                        return;
                    }
                }

                if (!Directory.Exists(folder))
                {
                    return;
                }

                IData = new IniData();
            }

            string section = CarClass;

            if (!IData.Sections.ContainsSection(section))
            {
                IData.Sections.AddSection(section);
            }

            // Overwrites any earlier value for this car within its class section.
            IData.Sections[section][CarName] = mGear.ToString();

            ParserINI.WriteFile(iniFilePath, IData);
        }

        /// <summary>
        /// Cleared by Reset and set again from the packet when the session is registered.
        /// </summary>
        string Session, CarName, CarClass;
    }
}
