// Stand-in for the game EA SPORTS WRC (Codemasters/EA): sends the packet "session_update" of its UDP structure "wrc",
// built from the program's own struct (WRC.SessionUpdate), to 127.0.0.1.
using System;
using Assets.Race_Hub_Scripts.Services.SimData.GameClasses;

namespace RaceHub.Stubs.Games
{
    public sealed class WrcGame : GameSender
    {
        private ulong uid;

        public double StageLength { get; set; } = 8000;
        public float StageSeconds { get; set; } = 240f;

        public WrcGame(int port) : base(port)
        {
        }

        /// <summary>One packet at the stage time t (s): the car covers the stage in StageSeconds, then stands at its end.</summary>
        public override void SendAt(float t)
        {
            double phase = t / 4.0 * Math.PI;
            bool done = t >= StageSeconds;
            float speed = done ? 0f : (float)(30 + 8 * Math.Sin(phase));     // m/s
            var u = new WRC.SessionUpdate
            {
                packet_uid = ++uid, game_total_time = t, game_delta_time = 1f / 60f, game_frame_count = uid,
                shiftlights_rpm_start = 6000, shiftlights_rpm_end = 7200, shiftlights_rpm_valid = 1,
                vehicle_gear_index = (byte)(done ? 0 : 3 + (int)(2 * Math.Sin(phase))), vehicle_gear_index_neutral = 0,
                vehicle_gear_index_reverse = 7, vehicle_gear_maximum = 6, vehicle_speed = speed, vehicle_transmission_speed = speed,
                vehicle_cp_forward_speed_bl = speed, vehicle_cp_forward_speed_br = speed, vehicle_cp_forward_speed_fl = speed, vehicle_cp_forward_speed_fr = speed,
                vehicle_brake_temperature_bl = 250, vehicle_brake_temperature_br = 250, vehicle_brake_temperature_fl = 320, vehicle_brake_temperature_fr = 320,
                vehicle_engine_rpm_max = 7500, vehicle_engine_rpm_idle = 1000, vehicle_engine_rpm_current = done ? 1000 : (float)(5500 + 1200 * Math.Sin(phase * 2)),
                vehicle_throttle = done ? 0 : 0.8f, stage_current_time = Math.Min(t, StageSeconds),
                stage_current_distance = Math.Min(1.0, t / StageSeconds) * StageLength, stage_length = StageLength,
            };
            byte[] packet = StructUtil.Serialize(u);
            Send(packet);
        }
    }
}
