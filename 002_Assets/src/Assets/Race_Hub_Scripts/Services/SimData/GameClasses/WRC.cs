/*
 * Reads EA SPORTS WRC telemetry datagrams and publishes the player's stage as one timed lap, along
 * with live inputs and car state. The constructor runs the receive loop for as long as the game
 * process is seen. It decodes each datagram whose length matches SessionUpdate and passes it to
 * ProcessData. ProcessData compares the car and stage values with the ones it stored. Any change,
 * or a stage clock that runs backwards, calls Reset_All_Data, and the isReset flag that sets makes
 * the same call register the car, stage and driver again. The update event fires at most once per
 * batch, and only after at least one packet was processed.
 */
using Race_Hub_Scripts.Services.Helpers;
using Race_Hub_Scripts.Services.SimData;
using Race_Hub_Scripts.Services.SimData.UDP;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Assets.Race_Hub_Scripts.Services.SimData.GameClasses
{
    // EA SPORTS WRC, UDP: the packet "session_update" of the game's own structure "wrc" (its telemetry readme files),
    // which DataOutputConfig.Config_WRC turns on
    public class WRC
    {
        /// <summary>
        /// session_update of the structure "wrc": its channels in the order the structure lists them, packed, no header, 237 bytes
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SessionUpdate
        {
            /// <summary>
            /// With Pack = 1 the fields lie back to back: 24 bytes of timing, 12 of shift lights, 5
            /// gear bytes, 8 of speeds, 72 of position, motion and direction vectors, 64 of
            /// per-wheel values, 32 of engine and inputs, 4 of stage time and 16 of stage distance
            /// and length, 237 in all.
            /// </summary>
            public ulong packet_uid;
            public float game_total_time;
            public float game_delta_time;
            public ulong game_frame_count;
            public float shiftlights_fraction;
            public float shiftlights_rpm_start;
            public float shiftlights_rpm_end;
            public byte shiftlights_rpm_valid;
            /// <summary>
            /// The gear is an index, and ProcessData turns it into a signed gear using the neutral
            /// and reverse indices sent next to it.
            /// </summary>
            public byte vehicle_gear_index;
            public byte vehicle_gear_index_neutral;
            public byte vehicle_gear_index_reverse;
            public byte vehicle_gear_maximum;
            public float vehicle_speed;                 // m/s
            public float vehicle_transmission_speed;
            public float vehicle_position_x, vehicle_position_y, vehicle_position_z;
            public float vehicle_velocity_x, vehicle_velocity_y, vehicle_velocity_z;
            public float vehicle_acceleration_x, vehicle_acceleration_y, vehicle_acceleration_z;
            public float vehicle_left_direction_x, vehicle_left_direction_y, vehicle_left_direction_z;
            public float vehicle_forward_direction_x, vehicle_forward_direction_y, vehicle_forward_direction_z;
            public float vehicle_up_direction_x, vehicle_up_direction_y, vehicle_up_direction_z;
            /// <summary>
            /// Each per-wheel group runs bl, br, fl, fr; ProcessData maps bl and br to the
            /// rear-left and rear-right keys.
            /// </summary>
            public float vehicle_hub_position_bl, vehicle_hub_position_br, vehicle_hub_position_fl, vehicle_hub_position_fr;
            public float vehicle_hub_velocity_bl, vehicle_hub_velocity_br, vehicle_hub_velocity_fl, vehicle_hub_velocity_fr;
            public float vehicle_cp_forward_speed_bl, vehicle_cp_forward_speed_br, vehicle_cp_forward_speed_fl, vehicle_cp_forward_speed_fr;
            public float vehicle_brake_temperature_bl, vehicle_brake_temperature_br, vehicle_brake_temperature_fl, vehicle_brake_temperature_fr;
            /// <summary>
            /// Together with vehicle_gear_maximum, these rpm limits serve as the car's identity in
            /// ProcessData's change check.
            /// </summary>
            public float vehicle_engine_rpm_max;
            public float vehicle_engine_rpm_idle;
            public float vehicle_engine_rpm_current;
            public float vehicle_throttle;
            public float vehicle_brake;
            public float vehicle_clutch;
            public float vehicle_steering;
            public float vehicle_handbrake;
            public float stage_current_time;            // s
            /// <summary>
            /// Distance and length are doubles; with stage_current_time they drive the finish check
            /// and the lap progress.
            /// </summary>
            public double stage_current_distance;       // m
            public double stage_length;                 // m
        }

        /// <summary>
        /// Paces the receive loop; NewTickSleep runs once at the start of every pass.
        /// </summary>
        private SimTickUtil simTickUtil = new SimTickUtil();
        private SessionUpdate data;
        /// <summary>
        /// Marshalled size of SessionUpdate, 237 bytes. Length is the only test a datagram must
        /// pass before it is decoded.
        /// </summary>
        private readonly int packetSize = Marshal.SizeOf<SessionUpdate>();

        /// <summary>
        /// Set by Reset_All_Data and cleared once ProcessData has registered car and stage; while
        /// set, further resets return at once.
        /// </summary>
        bool isReset;
        /// <summary>
        /// Set by each processed packet and cleared after every batch.
        /// </summary>
        bool refreshLCD;
        /// <summary>
        /// Latches when the stage distance reaches the stage length, so the stage time is added as
        /// a lap once and the running time stops updating.
        /// </summary>
        bool Finished;
        string CarClass;
        string TrackName;
        /// <summary>
        /// Stays 0 when the game reports no stage length, which keeps both the finish check and the
        /// progress update off.
        /// </summary>
        double TrackLength;
        double maxRPM;
        double idleRPM;
        int MaxGear;
        /// <summary>
        /// Stage clock of the previous packet; a smaller value in the next packet counts as a
        /// restart.
        /// </summary>
        float lastStageTime;

        Sim_ID simID = Sim_ID.WRC;
        /// <summary>
        /// The only driver registered; it is also set as the player.
        /// </summary>
        int driverIndex = 1;

        public WRC(List<string> ProcessNames)
        {
            // isReset starts false, so this first call always clears the shared data.
            Reset_All_Data();
            while (SimConnect.SimRunning(ProcessNames, simID)) // always checks processNames so that it can be interrupted
            {
                simTickUtil.NewTickSleep();
                try
                {
                    List<byte[]> all = Receive.GetData();
                    // Nothing received: wait 1 ms and start the next pass.
                    if (all == null)
                    {
                        System.Threading.Thread.Sleep(1);
                        continue;
                    }
                    foreach (byte[] bytes in all)
                    {
                        // Any other length is dropped undecoded, so a datagram reaches ProcessData
                        // only if it has exactly 237 bytes.
                        if (bytes == null || bytes.Length != packetSize)
                        {
                            continue;
                        }
                        data = ByteCaster.GetStructure<SessionUpdate>(bytes);
                        // Packets of a batch are processed in order, so the published state is
                        // that of the batch's last packet.
                        ProcessData();
                    }
                    if (refreshLCD)
                    {
                        GlobalSimData.OnSimDataUpdated();
                    }
                    refreshLCD = false;
                }
                catch (Exception ex)
                {
                    // The exception is recorded and the loop goes on. Packets after the failing
                    // one in that batch are skipped, and refreshLCD keeps its value into the next
                    // pass.
                    GlobalSimData.AddException(ex);
                }
            }
            // Runs once the game process is no longer seen, clearing what this loop published.
            GlobalSimData.Clear(1);
        }

        /// <summary>
        /// Called once per accepted packet with data already filled in; registration, finish and
        /// progress depend on the order of the steps below.
        /// </summary>
        void ProcessData()
        {
            // another car or stage, or the stage restarted
            if (maxRPM != data.vehicle_engine_rpm_max || idleRPM != data.vehicle_engine_rpm_idle || MaxGear != data.vehicle_gear_maximum
                || TrackLength != data.stage_length || data.stage_current_time < lastStageTime)
            {
                // Example: a stage clock of 95.2 s followed by 0.0 s resets, and so does a new
                // stage length or new rpm limits; the stored values are replaced just below
                // because isReset is now set.
                Reset_All_Data();
            }
            // Stored after the reset check, so the check always compares against the previous
            // packet's clock.
            lastStageTime = data.stage_current_time;
            if (isReset)
            {
                maxRPM = data.vehicle_engine_rpm_max;
                idleRPM = data.vehicle_engine_rpm_idle;
                MaxGear = data.vehicle_gear_maximum;
                TrackLength = data.stage_length;
                TrackName = TrackLength.ToString(CultureInfo.InvariantCulture);
                // Example: max 7500, 6 gears and idle 900 give the class "7500_6_900", and a
                // 10234.5 m stage gives the track "10234.5"; InvariantCulture keeps the decimal
                // point the same in every locale.
                CarClass = maxRPM.ToString(CultureInfo.InvariantCulture) + "_" + MaxGear.ToString() + "_" + idleRPM.ToString(CultureInfo.InvariantCulture);

                GlobalSimData.CarTrackSessionChange(simID.ToString(), CarClass, TrackName, "Stage", "", false);
                GlobalSimData.AddDriver(driverIndex, 0, TrackLength, PersonalBestData.Unit.meters, 5);
                GlobalSimData.SetPlayerID(driverIndex);
                // The stage counts as one lap: progress is reported as lap 1 and the finish adds a
                // single lap.
                GlobalSimData.SetRaceLength(new RaceLength(1));
                GlobalSimData.SetMaxGear(MaxGear);
                GlobalSimData.SetMaxRPM(maxRPM);

                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.CarClass, CarClass);
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Session, "Stage");
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Track, TrackName);
                // Cleared last so that a later change can reset again.
                isReset = false;
            }

            // the stage is done when the car has come the stage's length
            if (!Finished && TrackLength > 0 && data.stage_current_distance >= TrackLength)
            {
                // Example: on a 10234.5 m stage, the first packet with distance 10234.6 adds the
                // current stage time as the completed lap, numbered by the driver's lap count.
                GlobalSimData.AddLap(driverIndex, new CustomTimes(data.stage_current_time, false, 3), GlobalSimData.GetDriversLapCount(driverIndex),
                    Confirmed.LapAndFinalSectorConfirmed, false);
                Finished = true;
            }
            if (!Finished && TrackLength > 0)
            {
                // Progress is distance over length: 2500 m of 10000 m gives 0.25, and a negative
                // distance is clamped to 0.
                GlobalSimData.UpdateCurrentLapTime(driverIndex, new CustomTimes(data.stage_current_time, false, 1), 1,
                    Math.Max(0, data.stage_current_distance) / TrackLength, PitState.None);
            }

            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Throttle_Bar, data.vehicle_throttle);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Brake_Bar, data.vehicle_brake);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Clutch_Bar, data.vehicle_clutch);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Steering_D_Bar, data.vehicle_steering);
            // Example: with neutral index 1, index 3 gives gear 2 and index 1 gives 0; an index
            // equal to the reverse index gives -1 whatever its number.
            int gear = data.vehicle_gear_index == data.vehicle_gear_index_reverse ? -1 : data.vehicle_gear_index - data.vehicle_gear_index_neutral;
            GlobalSimData.UpdateGear(gear);
            GlobalSimData.UpdateRPM(data.vehicle_engine_rpm_current);
            GlobalSimData.UpdateSpeedMeterPerSecond(data.vehicle_speed);
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.FLBrakeTemp, data.vehicle_brake_temperature_fl);
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.FRBrakeTemp, data.vehicle_brake_temperature_fr);
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.RLBrakeTemp, data.vehicle_brake_temperature_bl);
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.RRBrakeTemp, data.vehicle_brake_temperature_br);
            // After the car speed, the contact-patch speeds go front-left, front-right, back-left,
            // back-right, not in the struct's back-first order.
            GlobalSimData.WheelLockups(data.vehicle_speed, data.vehicle_cp_forward_speed_fl, data.vehicle_cp_forward_speed_fr,
                data.vehicle_cp_forward_speed_bl, data.vehicle_cp_forward_speed_br);

            refreshLCD = true;
        }

        /// <summary>
        /// Clears the shared data and the per-stage state once. Repeated calls do nothing until
        /// ProcessData has registered the car and stage again and cleared isReset.
        /// </summary>
        void Reset_All_Data()
        {
            if (isReset) { return; }
            GlobalSimData.Clear();
            // maxRPM, idleRPM and MaxGear are not cleared here; registration overwrites them from
            // the next packet.
            TrackLength = 0;
            lastStageTime = 0;
            // Cleared so the next stage can add its lap.
            Finished = false;
            isReset = true;
        }
    }
}
