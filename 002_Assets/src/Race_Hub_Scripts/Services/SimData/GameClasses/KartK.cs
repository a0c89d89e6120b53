/*
 * Reads a kart simulator's UDP telemetry and feeds it into GlobalSimData. The constructor loops
 * for as long as the sim process runs, passing each received byte array to ProcessPacket.
 * ProcessPacket decodes a FlatBuffers Frame and caches the track, session and vehicle config; a
 * change in any of these calls Reset, which clears the shared data and sets isReset. Dashboard
 * data is applied only after all three configs have been seen since the last reset. The first
 * dashboard after a reset republishes the session setup, then live values, laps and the update
 * notification follow.
 */
using FlatBuffers;
using KartKraft;
using Race_Hub_Scripts.Services.Helpers;
using Race_Hub_Scripts.Services.SimData;
using Race_Hub_Scripts.Services.SimData.UDP;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;

namespace Assets.Race_Hub_Scripts.Services.SimData.GameClasses
{
    public class KartK
    {
        /// <summary>
        /// Used for AddDriver, SetPlayerID and every lap and timing update, so one driver is
        /// tracked.
        /// </summary>
        private readonly int driverIndex = 1; //Constant-based index for multiplayer support -- always player
        private Sim_ID simID = Sim_ID.KartK; //needs to match Sim Type
        private bool refreshLCD = false;
        /// <summary>
        /// Stays true from Reset until the next processed dashboard republishes the setup; it also
        /// makes repeated Reset calls no-ops.
        /// </summary>
        private bool isReset = false;
        /// <summary>
        /// Timestamp of the last frame; a smaller incoming value is taken as a game restart.
        /// </summary>
        private float timesTamp = 0;
        private float elapsedTime = 0;
        private bool isOkTrackConfig = false;
        private String trackName;
        private float trackSize;
        private byte sectorCount;
        private bool isOkSessionConfig = false;
        private uint lapsTotal;
        /// <summary>
        /// Held in seconds, while the game sends minutes.
        /// </summary>
        private uint sessionLength;
        private String sessionType;
        private bool isOkVehicleConfig = false;
        private sbyte maxGear;
        private float maxRPM;
        private float ospRPM; //Probably never used as a game value

        /// <summary>
        /// Blocks the calling thread until SimRunning returns false.
        /// </summary>
        public KartK(List<string> ProcessNames)
        {
            Reset();
            while (SimConnect.SimRunning(ProcessNames, simID))
            {
                try
                {
                    var receiveBytesList = Receive.GetData();
                    if (receiveBytesList == null)
                    {
                        // Null means nothing arrived, so a 5 ms pause keeps the loop from
                        // spinning.
                        Thread.Sleep(5);
                        continue;
                    }
                    foreach (var receiveBytes in receiveBytesList)
                    {
                        ProcessPacket(receiveBytes);
                    }
                }
                catch (System.Exception e)
                {
                    // The exception is recorded and the loop goes on, but any packets left in the
                    // same batch are not processed.
                    GlobalSimData.AddException(e);
                }
            }
        }

        private void ProcessPacket(byte[] receiveBytes)
        {
            if (receiveBytes == null) { return; }
            ByteBuffer bb = new(receiveBytes);
            // Buffers without the Frame identifier are ignored.
            if (Frame.FrameBufferHasIdentifier(bb))
            {
                var frame = Frame.GetRootAsFrame(bb);
                if (timesTamp > frame.Timestamp) { Reset(); } //Restart Game, Make sure it resets even if it fails to identify that a new game has started
                timesTamp = frame.Timestamp;
                if (frame.TrackConfig.HasValue)
                {
                    // Builds CountryCode_Address_Name and skips empty parts, e.g. country "AA", no
                    // address and name "Track" give "AA_Track".
                    var trackNameConstructor = "";
                    if (frame.TrackConfig.Value.CountryCode != null)
                    {
                        if (frame.TrackConfig.Value.CountryCode != "")
                        {
                            trackNameConstructor = frame.TrackConfig.Value.CountryCode + "_";
                        }
                    }
                    if (frame.TrackConfig.Value.Address != null)
                    {
                        if (frame.TrackConfig.Value.Address != "")
                        {
                            trackNameConstructor = trackNameConstructor + frame.TrackConfig.Value.Address + "_";
                        }
                    }
                    trackNameConstructor += frame.TrackConfig.Value.Name;
                    // trackName starts null, so the first track config always gets here; Reset is
                    // then a no-op if one is already pending.
                    if (trackName != trackNameConstructor || trackSize != frame.TrackConfig.Value.TrackLengthMetres || sectorCount != frame.TrackConfig.Value.NumSectors)
                    {
                        Reset();
                        trackName = trackNameConstructor;
                        trackSize = frame.TrackConfig.Value.TrackLengthMetres;
                        sectorCount = frame.TrackConfig.Value.NumSectors;
                    }
                    isOkTrackConfig = true;
                }
                if (frame.Session.HasValue)
                {
                    // Negative elapsed times are ignored and leave the last value in place.
                    if (frame.Session.Value.TimeElapsed >= 0)
                    {
                        if (elapsedTime > frame.Session.Value.TimeElapsed)
                        {
                            Reset(); //Restart Game
                        }
                        elapsedTime = frame.Session.Value.TimeElapsed;
                    }
                }
                if (frame.SessionConfig.HasValue)
                {
                    // With both limits zero this branch is skipped, so only a session name can
                    // mark the session config as seen.
                    if (frame.SessionConfig.Value.LapLimit != 0 || frame.SessionConfig.Value.TimeLimit != 0)
                    {
                        // Compares in minutes, e.g. TimeLimit 10 is stored as 600 s and 600 / 60 =
                        // 10 matches on later frames, so no further reset.
                        if (lapsTotal != frame.SessionConfig.Value.LapLimit || sessionLength / 60 != frame.SessionConfig.Value.TimeLimit)
                        {
                            Reset();
                            lapsTotal = frame.SessionConfig.Value.LapLimit;
                            sessionLength = frame.SessionConfig.Value.TimeLimit * 60; //Minutes to Seconds
                        }
                        isOkSessionConfig = true;
                    }
                    if (frame.SessionConfig.Value.Name != null && frame.SessionConfig.Value.Name != "")
                    {
                        if (sessionType != frame.SessionConfig.Value.Name)
                        {
                            Reset();
                            sessionType = frame.SessionConfig.Value.Name;
                        }
                        isOkSessionConfig = true;
                    }
                    else
                    {
                        // An empty name sets "Unknown" without a reset and without marking the
                        // session config as seen.
                        sessionType = "Unknown";
                    }
                }
                if (frame.VehicleConfig.HasValue)
                {
                    // Vehicle changes only update the cache and trigger no reset; the new values
                    // reach GlobalSimData at the next reset's setup block.
                    if (maxGear != frame.VehicleConfig.Value.GearMax || maxRPM != frame.VehicleConfig.Value.RpmMax || ospRPM != frame.VehicleConfig.Value.RpmLimit)
                    {
                        maxGear = frame.VehicleConfig.Value.GearMax;
                        maxRPM = frame.VehicleConfig.Value.RpmMax;
                        ospRPM = frame.VehicleConfig.Value.RpmLimit;
                    }
                    isOkVehicleConfig = true;
                }
                // Dashboard frames are dropped until track, session and vehicle config have all
                // arrived since the last Reset.
                if (isOkTrackConfig && isOkSessionConfig && isOkVehicleConfig)
                {
                    if (frame.Dash.HasValue)
                    {
                        ProcessDashboard((Dashboard)frame.Dash);
                        if (refreshLCD == true)
                        {
                            GlobalSimData.OnSimDataUpdated();
                            refreshLCD = false;
                        }
                    }
                }
            }
        }

        private void ProcessDashboard(Dashboard dashboard)
        {
            if (isReset)
            {
                // Republishes the setup once per reset, using the configs cached by ProcessPacket.
                String track = Misc.CustomReplaceCharacter(trackName, false);
                // Invariant culture keeps the decimal point fixed, e.g. gear 6 and 15000.5 RPM
                // give "6_15000.5".
                string carMoreData = maxGear.ToString() + "_" + maxRPM.ToString(CultureInfo.InvariantCulture);
                // This clear uses the real sector count, unlike the single-sector clear in Reset.
                GlobalSimData.Clear(sectorCount);
                GlobalSimData.CarTrackSessionChange(simID.ToString(), (carMoreData), track, sessionType, "");
                // LapCount is the lap being driven, so joining with LapCount 4 registers 3
                // completed laps.
                if (dashboard.LapCount > 1)
                {
                    GlobalSimData.AddDriver(driverIndex, dashboard.LapCount - 1, trackSize);
                }
                else
                {
                    GlobalSimData.AddDriver(driverIndex, 0, trackSize);
                }
                GlobalSimData.SetPlayerID(driverIndex);
                RaceLength raceLength;
                // Laps and time together, laps only, time only, or a default length when the
                // session config gave neither.
                if (lapsTotal > 0 && sessionLength > 0)
                {
                    raceLength = new RaceLength((int)lapsTotal, new(sessionLength, false, 3));
                }
                else if (lapsTotal > 0)
                {
                    raceLength = new RaceLength((int)lapsTotal);
                }
                else if (sessionLength > 0)
                {
                    raceLength = new RaceLength(new CustomTimes((double)sessionLength, false, 3));
                }
                else
                {
                    raceLength = new();
                }
                GlobalSimData.SetRaceLength(raceLength);

                GlobalSimData.SetMaxGear(maxGear);
                GlobalSimData.SetMaxRPM(maxRPM);
                GlobalSimData.SetSessionName(sessionType);
                GlobalSimData.SetTrackName(trackName);
                isReset = false;
            }
            GlobalSimData.UpdateGear(dashboard.Gear);
            GlobalSimData.UpdateRPM(dashboard.Rpm);
            GlobalSimData.UpdateSpeedMeterPerSecond(dashboard.Speed);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Throttle_Bar, dashboard.Throttle);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Brake_Bar, dashboard.Brake);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Steering_D_Bar, dashboard.Steer);
            // Time fields are written only once the session clock is positive; TimeLeft floors at
            // zero, e.g. 600 s length and 550.5 s elapsed give 49.5 s.
            if (elapsedTime > 0)
            {
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Elapsedtime, new CustomTimes(elapsedTime));
                if (sessionLength > 0)
                {
                    if (sessionLength > elapsedTime)
                    {
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.TimeLeft, new CustomTimes(sessionLength - elapsedTime));
                    }
                    else
                    {
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.TimeLeft, new CustomTimes(0));
                    }
                }
            }

            //===Update logic===
            int lapCount = GlobalSimData.GetDriversLapCount(driverIndex);
            //Game sends a duplicate value on completion of a lap, the game sends the complete value again before moving to the next lap. Hence, a NULL value on timer.
            if (dashboard.LapCount > 1)
            {
                //Above check is required when user brings into a session
                if (lapCount < dashboard.LapCount)
                { //At Finish Line so can overwrite
                    // The finished lap is numbered LapCount - 1 and timed with LastLap, e.g.
                    // LapCount 5 stores lap 4.
                    GlobalSimData.AddLap(driverIndex, new CustomTimes(dashboard.LastLap, false, 3), Convert.ToInt32(dashboard.LapCount - 1), Confirmed.LapAndFinalSectorConfirmed);
                }
            }
            // Runs on every dashboard frame, so the current lap time and sector follow each
            // packet.
            GlobalSimData.UpdateCurrentLapTime(driverIndex, new(dashboard.CurrentLap), dashboard.SectorCount, 0, PitState.None);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Pos, new CustomInt(dashboard.Pos));
            // Makes ProcessPacket raise OnSimDataUpdated once for this frame.
            refreshLCD = true;
        }

        private void Reset()
        {
            // Several triggers in one frame, such as a timestamp drop together with a track
            // change, clear the data only once.
            if (isReset) { return; }
            // A clear with one sector; the clear sized to the track happens when the next
            // dashboard is processed.
            GlobalSimData.Clear(1);
            // Clearing these flags holds back dashboard processing until fresh configs arrive.
            isOkTrackConfig = false;
            isOkSessionConfig = false;
            isOkVehicleConfig = false;
            isReset = true;
        }
    }
}
