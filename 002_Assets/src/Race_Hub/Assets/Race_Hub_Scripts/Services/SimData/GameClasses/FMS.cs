/*
 * Turns the Forza Motorsport UDP telemetry stream into the shared race data in GlobalSimData while
 * the game process runs. The constructor loops for as long as the game runs, passing each received
 * packet to ProcessPacket. ProcessPacket casts the packet into ForzaDataStruct, detects stream
 * resets and the zeroed packets sent after a finish, and hands ordinary frames to ProcessData.
 * ProcessData publishes laps, gear, pedals and tyre values, then stores the frame as lastdata.
 * Reset, the flags and the measured track length link these frames, and the highest gear seen for
 * each car is kept in an INI file between sessions.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Threading;

using Race_Hub_Scripts.Services.SimData;
using Race_Hub_Scripts.Services.SimData.UDP;
using Race_Hub_Scripts.Services.Helpers;
using IniParser;
using IniParser.Model;
using System.IO;


namespace Assets.Race_Hub_Scripts.Services.SimData.GameClasses
{

    public class FMS
    {
        /// <summary>
        /// Current frame; lastdata holds the previous fully processed frame and is the baseline for
        /// lap, timestamp and distance comparisons.
        /// </summary>
        private ForzaDataStruct data;
        private ForzaDataStruct lastdata;
        private CultureInfo CultInfo = CultureInfo.CreateSpecificCulture("");
        /// <summary>
        /// Default lap length in metres, used until a real lap length has been measured; Reset
        /// restores it.
        /// </summary>
        double TrackSize = 25_000;
        int Last_Received_Tks = Environment.TickCount;
        private int driverIndex = 1;
        private bool isPaused = true;
        /// <summary>
        /// Tick count of the last received packet; after 2000 ms with no data the loop marks the
        /// game as paused.
        /// </summary>
        int lastreceiveTicks = Environment.TickCount;
        private bool isValidLastData = false;
        private bool isReset = false;
        private bool isStarted = false;
        private bool isFinished = false;
        private bool isCheckedFinish = false;
        private bool flashback = false;
        /// <summary>
        /// Zero means no lap length has been measured yet for this session.
        /// </summary>
        private double measuredTrackSize = 0;
        /// <summary>
        /// Set only at the end of a fully processed frame, so listeners are notified at most once
        /// per useful packet.
        /// </summary>
        private bool refreshLCD = false;
        private string Session;
        private string CarName;
        private string CarClass;
        /// <summary>
        /// Fallback gear count used when no stored value exists for the car.
        /// </summary>
        private int maxGear = 3;
        private Sim_ID simID = Sim_ID.FMS;

        /// <summary>
        /// Blocks the caller until the game process stops, so it must run on a dedicated thread.
        /// </summary>
        public FMS(List<string> ProcessNames)
        {
            // Sets isReset so that the first valid frame registers car, session and driver.
            Reset();

            while (SimConnect.SimRunning(ProcessNames, simID))
            {
                try
                {
                    // Wait for data sent by Forza
                    List<byte[]> allRecbytes = Receive.GetData();

                    if (allRecbytes is null)
                    {
                        // A null result means no packets arrived; only after more than two seconds
                        // of silence is the stream treated as paused.
                        if (!isPaused && lastreceiveTicks + 2000 < Environment.TickCount)
                        {
                            isPaused = true;
                        }
                        // Timing
                        Thread.Sleep(1);
                        continue;
                    }
                    foreach (byte[] receiveBytes in allRecbytes)
                    {
                        ProcessPacket(receiveBytes);
                        lastreceiveTicks = Environment.TickCount;
                        isPaused = false;
                    }
                }
                catch (Exception ex)
                {
                    // Errors are recorded and the loop goes on, so one bad packet does not stop
                    // telemetry.
                    GlobalSimData.AddException(ex);
                }
            }
            // Clears the shared data once the game has exited.
            GlobalSimData.Clear(1);
        }




        /// <summary>
        /// Pack = 1 removes padding so the fields line up byte for byte with the data that follows
        /// the dash block in the packet.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct FMSNewData
        {
            public float TireWearFrontLeft;
            public float TireWearFrontRight;
            public float TireWearRearLeft;
            public float TireWearRearRight;
            public int TrackOrdinal;
        }


        /// <summary>
        /// Full packet layout in wire order: sled block, dash block, then the tyre wear and track
        /// fields; ProcessPacket casts only 331-byte packets into it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        struct ForzaDataStruct
        {
            public FMS_7.ForzaSledDataStruct Sled;
            public FMS_7.ForzaCarDashDataStruct CarDash;
            public FMSNewData DataNew;
        };


        private void ProcessPacket(byte[] receiveBytes)
        {
            if (receiveBytes is null)
            {
                return;
            }
            // Packets of any other size are dropped without casting.
            if (receiveBytes.Length != 331)
            {
                return;
            }
            try
            {
                data = ByteCaster.GetStructure<ForzaDataStruct>(receiveBytes);

                // Check if to Reset data stream (not at startup)
                if (data.Sled.TimestampMS < lastdata.Sled.TimestampMS)
                {
                    // Bug in FMS 7 TTL reset
                    if (lastdata.Sled.TimestampMS >= uint.MaxValue)
                    {
                        // A stored timestamp at the uint maximum is treated as a rollover: the
                        // baseline is zeroed and the session is kept instead of resetting.
                        lastdata.Sled.TimestampMS = 0;
                    }
                    else
                    {
                        // Any other backward jump in time means a new stream, so all session state
                        // is cleared.
                        Reset();
                    }
                }

                // Repetitive check to see if user has reached end (If started per Sled IsRaceOn).
                // If finished, nullified data stream will begin as soon as Sled.IsRaceOn becomes 0,
                //     but continue sending until user exits. This obviously is done without Reset.
                if (isStarted && data.CarDash.CurrentLap == 0 && data.CarDash.LastLap == 0 && data.CarDash.NormalizedDrivingLine == 0 && data.CarDash.PositionX == 0
                    && data.CarDash.PositionY == 0 && data.CarDash.PositionZ == 0 && data.CarDash.Speed == 0 && data.CarDash.TireTempFrontLeft == 0)
                {
                    // Reset not triggered.
                    if (lastdata.CarDash.Speed > 0 && !isCheckedFinish)
                    {
                        // The finish lap can only be estimated when the previous frame was valid,
                        // the lap length is known and no finish has been recorded yet.
                        if (isValidLastData && measuredTrackSize > 0 && !isFinished)
                        {
                            // Need to finish what's left of current lap
                            double def = (data.Sled.TimestampMS - lastdata.Sled.TimestampMS) / 1000d;
                            // Estimate how far the car will travel until distance traveled is equal to measured circuit.
                            // Distance = Speed(m/s) * Time(s).
                            double distance = lastdata.CarDash.Speed * def;
                            // Add distance to last estimate of total distance traveled:
                            if ((lastdata.CarDash.DistanceTraveled - (measuredTrackSize * lastdata.CarDash.LapNumber)) + distance + 1.5 > TrackSize)
                            {
                                // Example: lap length 5000 m, LapNumber 2, DistanceTraveled 14994,
                                // speed 50 m/s over 0.1 s gives 4994 + 5 + 1.5 = 5000.5 > 5000, so
                                // lap 3 is recorded with the previous CurrentLap plus 0.1 s.
                                GlobalSimData.AddLap(driverIndex, new CustomTimes(lastdata.CarDash.CurrentLap + def, false, 3), lastdata.CarDash.LapNumber + 1);
                                isFinished = true;
                                Last_Received_Tks = Environment.TickCount;
                            }
                        }
                        // Marks the zeroed stream as handled; later zeroed packets take the else
                        // branch because lastdata is not updated here.
                        isCheckedFinish = true;
                        if (refreshLCD)
                        {
                            GlobalSimData.OnSimDataUpdated();
                        }

                        refreshLCD = false;
                        return;
                    }
                    else
                    {
                        // A zeroed packet with no motion before it, or a repeated one, is flagged
                        // as a flashback so that a later drop in lap number removes laps.
                        isCheckedFinish = true;
                        flashback = true;
                        return;
                    }
                }
                if (isCheckedFinish)
                {
                    // A non-zero packet ends the zeroed run, so the finish check can run again.
                    isCheckedFinish = false;
                }


                ProcessData();

                if (refreshLCD)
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
        /// Early returns leave lastdata and the flags untouched, so the next accepted frame is
        /// still compared with the last good one.
        /// </summary>
        public void ProcessData()
        {
            // First check if game is active.
            if (data.Sled.IsRaceOn <= 0)
            {
                // Frames sent outside an active race (IsRaceOn zero or below) are ignored.
                return;
            }
            // Second, if TraveledDistance = 0:  Pausing.
            if (data.CarDash.DistanceTraveled == 0)
            {
                return;
            }

            // Third, check if running or Reset did not start.
            if (data.CarDash.DistanceTraveled < 0)
            {
                // Distance is negative: Wait for Restart.  Only reset once.
                if (isStarted)
                {
                    // Reset sets isStarted to false, so a run of negative distances clears the
                    // session only once; processing then continues with isReset set.
                    Reset();
                }
            }
            else if (data.CarDash.DistanceTraveled > 0 && !isStarted)
            {
                // On restart, if not already started, set flags.
                isStarted = true;
                // The first positive distance after a reset starts the race exactly once.
                GlobalSimData.RaceStart();
            }


            // If a new Car:  Then clear.
            if (isReset)
            {
                // reset successful
                CarName = "Car_" + data.Sled.CarOrdinal;
                // Car and class identifiers are built from the game's ordinal numbers and also
                // serve as INI section and key for the stored max gear.
                CarClass = "Class_" + data.Sled.CarClass;
                Session = "Race";

                // Must follow the CarName and CarClass assignment, since the lookup uses both.
                maxGear = Load_MaxGear();

                // Clears the shared data, then registers the single player driver with the default
                // lap length.
                GlobalSimData.Clear(0);
                GlobalSimData.SetMaxGear(maxGear);
                GlobalSimData.CarTrackSessionChange(simID.ToString(), CarClass, TrackSize.ToString(CultureInfo.InvariantCulture), Session, "", true);
                GlobalSimData.AddDriver(driverIndex, 0, TrackSize);
                GlobalSimData.SetPlayerID(driverIndex);
                GlobalSimData.SetRaceLength(new RaceLength(0));
                GlobalSimData.SetMaxRPM(data.Sled.EngineMaxRpm);
                GlobalSimData.SetSessionName(Session);
                GlobalSimData.SetCarName(CarName);
                GlobalSimData.SetCarClassName(CarClass);
                isReset = false;
            }
            if (measuredTrackSize == 0 && data.CarDash.LapNumber > lastdata.CarDash.LapNumber && isValidLastData)
            {
                // Example: the first lap increase shows LapNumber 2 at 10200 m, giving 10200 / 2 =
                // 5100 m per lap; this is measured once per session until Reset zeroes it.
                measuredTrackSize = data.CarDash.DistanceTraveled / data.CarDash.LapNumber;
                TrackSize = measuredTrackSize;
                string trackS = measuredTrackSize.ToString("0.00", CultInfo);
                GlobalSimData.ChangeTrackLength(measuredTrackSize);
                GlobalSimData.CarTrackSessionChange(simID.ToString(), CarClass, trackS, Session, "", false);
            }




            // Driver Data Update if isStarted.
            if (isValidLastData && isStarted)
            {
                // Last Lap done.
                if (data.CarDash.LapNumber > lastdata.CarDash.LapNumber)
                {
                    // A rise in lap count records the game's LastLap time under the new lap count.
                    GlobalSimData.AddLap(driverIndex, new CustomTimes(data.CarDash.LastLap, false, 3), data.CarDash.LapNumber);
                }
                // Bleedover Flashback strikes!
                else if (data.CarDash.LapNumber < lastdata.CarDash.LapNumber && flashback)
                {
                    // Removes laps from the previous lap count onward when the lap number falls
                    // back after a flagged flashback.
                    GlobalSimData.RemoveLaps(driverIndex, lastdata.CarDash.LapNumber, -1, true);
                }

                // The last value is lap progress: before measurement this is 12500 / 25000 = 0.5
                // at 12500 m; after it, with 5100 m laps, 12750 m at lap 2 gives (12750 - 10200) /
                // 5100 = 0.5.
                GlobalSimData.UpdateCurrentLapTime(
                         driverIndex,
                         new CustomTimes(data.CarDash.CurrentLap, false, 1),
                         1,
                         (data.CarDash.DistanceTraveled - (measuredTrackSize * data.CarDash.LapNumber)) / TrackSize);

                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Pos, new CustomInt(data.CarDash.RacePosition));
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Fuel_Bar, Convert.ToDouble(data.CarDash.Fuel));

            }







            // Do all the Bars.
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Elapsedtime, new CustomTimes(data.CarDash.CurrentRaceTime, false, 1));

            // Gear 11 is the Reverse gear.
            if (data.CarDash.Gear == 11)
            {
                // Gear value 11 is mapped to 0 and neutral (0) to -1 in the shared gear scale.
                GlobalSimData.UpdateGear(0, "");
            }
            // Gear 0 is the Neutral gear.
            else if (data.CarDash.Gear == 0)
            {
                GlobalSimData.UpdateGear(-1, "");
            }
            else
            {
                // A gear higher than the known maximum raises it and saves it to the INI file, so
                // the car starts with the right count next time.
                if (data.CarDash.Gear > maxGear)
                {
                    maxGear = data.CarDash.Gear;
                    Save_MaxGear(maxGear);
                    GlobalSimData.SetMaxGear(maxGear);
                }
                GlobalSimData.UpdateGear(data.CarDash.Gear, "");
            }

            GlobalSimData.UpdateRPM(data.Sled.CurrentEngineRpm);
            GlobalSimData.UpdateSpeedMeterPerSecond(data.CarDash.Speed);

            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Throttle_Bar, data.CarDash.Accel);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Brake_Bar, data.CarDash.Brake);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Clutch_Bar, data.CarDash.Clutch);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Steering_D_Bar, data.CarDash.Steer);



            // Tires always the same.
            GlobalSimData.UpdateTemperatureFahrenheit(KeyShort.FLTyretemp, data.CarDash.TireTempFrontLeft);
            GlobalSimData.UpdateTemperatureFahrenheit(KeyShort.FRTyretemp, data.CarDash.TireTempFrontRight);
            GlobalSimData.UpdateTemperatureFahrenheit(KeyShort.RLTyretemp, data.CarDash.TireTempRearLeft);
            GlobalSimData.UpdateTemperatureFahrenheit(KeyShort.RRTyretemp, data.CarDash.TireTempRearRight);

            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_FL, data.DataNew.TireWearFrontLeft);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_FR, data.DataNew.TireWearFrontRight);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_RL, data.DataNew.TireWearRearLeft);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_RR, data.DataNew.TireWearRearRight);

            // Lockups
            GlobalSimData.WheelLockups(data.CarDash.Speed, 
                data.Sled.WheelRotationSpeedFrontLeft, data.Sled.WheelRotationSpeedFrontRight, data.Sled.WheelRotationSpeedRearLeft, data.Sled.WheelRotationSpeedRearRight);

            // Set flags.
            isReset = false;
            // Flashback lasts only until the next fully processed frame.
            flashback = false;
            // Stored only here, after every check, so lastdata is always a complete, accepted
            // frame.
            lastdata = data;
            isValidLastData = true;
            Last_Received_Tks = Environment.TickCount;
            isPaused = false;
            refreshLCD = true;
        }

        /// <summary>
        /// The isReset guard keeps repeated resets from clearing the shared data again before a
        /// frame has consumed the first reset.
        /// </summary>
        private void Reset()
        {
            if (isReset)
            {
                return;
            }
            GlobalSimData.Clear(0);
            measuredTrackSize = 0;
            TrackSize = 25_000;
            // A zeroed baseline makes the next timestamp and lap comparisons start from zero.
            lastdata = new ForzaDataStruct();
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

        /// <summary>
        /// Reads MaxGear.ini in the FMS car data folder, using CarClass as the section and CarName
        /// as the key.
        /// </summary>
        private int Load_MaxGear()
        {
            FileIniDataParser fileIniData = new FileIniDataParser();
            string folderPath = GlobalSimData.GetCarDataPath() + "FMS\\";
            string MaxGearFilePath = folderPath + "MaxGear.ini";
            int tempMax = 3;

            if (File.Exists(MaxGearFilePath))
            {
                IniData parserdata = fileIniData.ReadFile(MaxGearFilePath);

                if (parserdata.Sections.ContainsSection(CarClass) &&
                   parserdata.Sections[CarClass].ContainsKey(CarName))
                {
                    try
                    {
                        tempMax = Convert.ToInt32(parserdata.Sections[CarClass][CarName], CultureInfo.InvariantCulture);
                    }
                    catch
                    {
                        // A missing file, section or key, or a value that fails to parse, all give
                        // the default of 3.
                        tempMax = 3;
                    }
                }
            }
            return tempMax;
        }

        /// <summary>
        /// Writes or updates the class/car entry, creating the folder and file when they are
        /// missing.
        /// </summary>
        private void Save_MaxGear(int mGear)
        {
            FileIniDataParser fileIniData = new FileIniDataParser();
            string folderPath = GlobalSimData.GetCarDataPath() + "FMS\\";
            string tagFilePath = folderPath + "MaxGear.ini";
            IniData parserdata;

            if (!File.Exists(tagFilePath))
            {
                if (!Directory.Exists(folderPath))     // if it doesn't exist, create
                {
                    try
                    {
                        Directory.CreateDirectory(folderPath);
                    }
                    catch
                    {
                        // If the folder cannot be created, the value is not saved and the error is
                        // not reported.
                        return;
                    }
                }
                if (!Directory.Exists(folderPath))     // Check Again
                {
                    return;
                }
                // A new file starts with empty INI data; otherwise existing entries for other cars
                // are loaded and kept.
                parserdata = new IniData();
            }
            else
            {
                parserdata = fileIniData.ReadFile(tagFilePath);
            }

            if (!parserdata.Sections.ContainsSection(CarClass))
            {
                parserdata.Sections.AddSection(CarClass);
            }
            parserdata.Sections[CarClass][CarName] = mGear.ToString();
                    

            fileIniData.WriteFile(tagFilePath, parserdata);
        }
    }
}
