/*
 * Describes the byte layout of the graphics and session shared-memory page as nested sequential
 * structs, and reads that page into a managed copy. Every struct uses Pack = 1, so fields sit back
 * to back with no automatic alignment. The explicit padding and reserved fields are what place
 * each value at its offset, and they bring sub-blocks to 64, 128 or 256 bytes. ACEVO_SMF_Grafic
 * owns a GenericSMFwithSequence opened on a fixed name and reads exactly Marshal.SizeOf bytes of
 * SPageFileGraphicEvoFull. ByteCaster turns those bytes into the public data field. A caller can
 * check IsOpen, call CastData, read data only after it returns true, and call Close at the end.
 */
using Race_Hub_Scripts.Services.Helpers;
using System;
using System.Runtime.InteropServices;

namespace Assets.Race_Hub_Scripts.Services.SimData.SharedMemoryFile.ACEVO
{
    public class ACEVO_Grafic
    {
        /// <summary>
        /// Its values run from 0 to 3, so they can index the four-element per-wheel arrays below,
        /// such as tyreStates and damage_suspension.
        /// </summary>
        public enum WheelOrder
        {
            FrontLeft,
            FrontRight,
            RearLeft,
            RearRight,
        }
        /// <summary>
        /// Explicit numbers matter because flag and global_flag are marshaled as 4-byte ints and
        /// cast straight to these members. Renumbering or reordering would misread the page, and a
        /// raw value above 10 stays an unnamed enum value rather than failing.
        /// </summary>
        public enum ACEVO_FLAG_TYPE
        {
            No_FLAG = 0,
            WHITE_FLAG = 1,
            GREEN_FLAG = 2,
            RED_FLAG = 3,
            BLUE_FLAG = 4,
            YELLOW_FLAG = 5,
            BLACK_FLAG = 6,
            BLACK_WHITE_FLAG = 7,
            CHECKERED_FLAG = 8,
            ORANGE_CIRCLE_FLAG = 9,
            RED_YELLOW_STRIPES_FLAG = 10,
        }
        /// <summary>
        /// Read from the 4-byte AC_STATUS slot. The explicit values must match the raw ints for the
        /// cast to name the right state.
        /// </summary>
        public enum ACEVO_STATUS
        {
            OFF = 0,
            REPLAY = 1,
            LIVE = 2,
            PAUSE = 3,
        }
        public enum ACEVO_CAR_LOCATION
        {
            UNASSIGNED = 0,
            PITLANE = 1,
            PITENTRY = 2,
            PITEXIT = 3,
            TRACK = 4,
        }
        public enum ACEVO_ENGINE_TYPE
        {
            INTERNAL_CUMBOSTION = 0,
            ELECTRIC_MOTOR = 1,
        }

        /// <summary>
        /// 64 bytes in total: seven flag bytes, two padding bytes, two floats (8) and 47 reserved
        /// bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SMEvoAssistsState
        {
            public byte auto_gear;
            public byte auto_blip;
            public byte auto_clutch;
            public byte auto_clutch_on_start;
            public byte manual_ignition_e_start;
            public byte auto_pit_limiter;
            public byte standing_start_assist;

            /// <summary>
            /// These two bytes push auto_steer to offset 9. Dropping them would move every later
            /// field and break the 64-byte size that the enclosing struct depends on.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public byte[] padding_1;

            public float auto_steer;
            public float arcade_stability_control;

            /// <summary>
            /// Fills the block from byte 17 to byte 64.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 47)]
            public byte[] reserved;
        }
        /// <summary>
        /// 128 bytes: five floats (20), four suspension floats (16) and 92 reserved bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SMEvoDamageState
        {
            public float damage_front;
            public float damage_rear;
            public float damage_left;
            public float damage_right;
            public float damage_center;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public float[] damage_suspension;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 92)]
            public byte[] reserved;
        }

        /// <summary>
        /// 128 bytes in total. Each three-byte padding run follows a single sbyte so the next float
        /// lands on a 4-byte offset: brake_bias at 8, turbo_level at 20, ers_recharge_map at 28.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SMEvoElectronics
        {
            public sbyte tc_level;
            public sbyte tc_cut_level;
            public sbyte abs_level;
            public sbyte esc_level;
            public sbyte ebb_level;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public byte[] padding_1;

            public float brake_bias;
            public sbyte engine_map_level;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public byte[] padding_2;

            public float turbo_level;
            public sbyte ers_deployment_map;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public byte[] padding_3;

            public float ers_recharge_map;
            public byte is_ers_heat_charging_on;
            public byte is_ers_overtake_mode_on;

            /// <summary>
            /// Without MarshalAs(I1), a bool field is marshaled as a 4-byte Win32 BOOL. That would
            /// take three extra bytes and shift every field after it.
            /// </summary>
            [MarshalAs(UnmanagedType.I1)]
            public bool is_drs_open;

            public sbyte diff_power_level;
            public sbyte diff_coast_level;
            public sbyte front_bumper_damper_level;
            public sbyte front_rebound_damper_level;
            public sbyte rear_bumper_damper_level;
            public sbyte rear_rebound_damper_level;
            public byte is_ignition_on;
            public byte is_pitlimiter_on;
            public sbyte active_performance_mode;

            /// <summary>
            /// Named fields end at byte 40, so 88 reserved bytes make 128.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 88)]
            public byte[] reserved;
        }

        /// <summary>
        /// Named fields take 27 bytes (4 + 5 + 1 + 16 + 1), and 101 reserved bytes bring the block
        /// to 128.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SMEvoInstrumentation
        {
            public sbyte main_light_stage;
            public sbyte special_light_stage;
            public sbyte cockpit_light_stage;
            public sbyte wiper_level;

            public byte rain_lights;
            public byte direction_light_left;
            public byte direction_light_right;
            public byte flashing_lights;
            public byte warning_lights;

            public sbyte selected_display_index;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public sbyte[] selected_display_current_page_index;

            public byte are_headlights_visible;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 101)]
            public byte[] reserved;
        }

        /// <summary>
        /// 64 bytes: two sbytes, four tyre sbytes and 58 reserved bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SMEvoPitInfo
        {
            public sbyte damage;
            public sbyte fuel;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public sbyte[] tyres;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 58)]
            public byte[] reserved;
        }

        /// <summary>
        /// With the default Ansi character set, each ByValTStr field takes exactly SizeConst bytes,
        /// including its terminator. So phase_name holds at most 32 characters, and the marshaler
        /// cuts each string at its first zero byte. Traced offsets: time_left_ms at 48; wait_time
        /// ends at 67; padding_1 moves total_lap to 68; the block totals 256.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SMEvoSessionState
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)]
            public string phase_name;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 15)]
            public string time_left;

            public int time_left_ms;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 15)]
            public string wait_time;

            public byte padding_1;
            public int total_lap;
            public int current_lap;
            public int lights_on;
            public int lights_mode;
            public float lap_length_km;
            public int end_session_flag;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 15)]
            public string time_to_next_session;

            public byte disconnected_from_server;
            public byte restart_season_enabled;
            public byte ui_enable_drive;
            public byte ui_enable_setup;
            public byte is_ready_to_next_blinking;
            public byte show_waiting_for_players;

            /// <summary>
            /// The named fields end at 113, so 143 reserved bytes make 256.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 143)]
            public byte[] reserved;
        }

        /// <summary>
        /// 256 bytes in total. The 30 bytes of two 15-byte strings plus padding_1 put
        /// delta_current_p at 32. The same pattern with padding_2 puts delta_last_p at 72. The
        /// block ends at 118 before the 138 reserved bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SMEvoTimingState
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 15)]
            public string current_laptime;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 15)]
            public string delta_current;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public byte[] padding_1;

            public int delta_current_p;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 15)]
            public string last_laptime;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 15)]
            public string delta_last;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public byte[] padding_2;

            public int delta_last_p;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 15)]
            public string best_laptime;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 15)]
            public string ideal_laptime;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 15)]
            public string total_time;

            public byte is_invalid;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 138)]
            public byte[] reserved;
        }

        /// <summary>
        /// 256 bytes per wheel. locked plus padding_1 puts tyre_pressure_psi at offset 8. The two
        /// 33-byte compound strings end at 102, and padding_2 moves the normalized floats to 104.
        /// Those floats end at 128, followed by 128 reserved bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SMEvoTyreState
        {
            public float slip;
            public byte locked;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public byte[] padding_1;

            public float tyre_pressure_psi;
            public float tyre_temperature_AVG_c;
            public float brake_temperature_c;
            public float brake_pressure;
            public float tyre_temperature_left_c;
            public float tyre_temperature_center_c;
            public float tyre_temperature_right_c;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)]
            public string tyre_compound_front;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)]
            public string tyre_compound_rear;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public byte[] padding_2;

            public float tyre_normalized_pressure;
            public float tyre_normalized_temperature_left;
            public float tyre_normalized_temperature_center;
            public float tyre_normalized_temperature_right;
            public float brake_normalized_temperature;
            public float tyre_normalized_temperature_core;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
            public byte[] reserved;
        }

        /// <summary>
        /// Field order and sizes fix every offset in the page, so fields can't be moved, removed or
        /// resized without updating the padding. The early part traces as follows: packetId and
        /// AC_STATUS (4 each) end at 8, the four UInt64 ids end at 40, rpm ends at 42, and the 15
        /// flag bytes end at 57.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SPageFileGraphicEvoFull
        {
            public int packetId;
            /// <summary>
            /// Marshaled as the enum's underlying 4-byte int.
            /// </summary>
            public ACEVO_STATUS AC_STATUS;
            public UInt64 focused_car_id_a;
            public UInt64 focused_car_id_b;
            public UInt64 player_car_id_a;
            public UInt64 player_car_id_b;
            public UInt16 rpm;
            public byte is_rpm_limiter_on;
            public byte is_change_up_on;
            public byte is_change_down_on;
            public byte tc_active;
            public byte abs_active;
            public byte esc_active;
            public byte launch_active;
            public byte is_ignition_on;
            public byte is_engine_running;
            public byte kers_is_Charging;
            public byte is_wrong_way;
            public byte is_drs_available;
            public byte battery_is_charging;
            public byte is_max_kj_per_lap_reached;
            public byte is_max_charge_kj_per_lap_reached;
            /// <summary>
            /// Moves the offset from 57 to 58, so the three Int16 speeds end at 64 and
            /// pitspeeding_delta starts on a 4-byte boundary.
            /// </summary>
            public byte padding_1;
            public Int16 display_speed_kmh;
            public Int16 display_speed_mph;
            public Int16 display_speed_ms;
            public float pitspeeding_delta;
            public int gear_int;
            public float rpm_percent;
            public float gas_percent;
            public float brake_percent;
            public float handbrake_percent;
            public float clutch_percent;
            public float steering_percent;
            public float ffb_percent;
            public float car_ffb_multiplier;
            public float water_temperature_percent;
            public float water_pressure_bar;
            public float fuel_pressure_bar;
            public byte water_temperature_c;
            public byte air_temperature_c;

            /// <summary>
            /// The eleven floats from rpm_percent on, plus two temperature bytes, end at 118. These
            /// two bytes put oil_temperature_c at 120.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public byte[] padding_2;

            public float oil_temperature_c;
            public float oil_pressure_bar;
            public float exhaust_temperature_c;
            public float geforce_x;
            public float geforce_y;
            public float geforce_z;
            public float turbo_boost;
            public float turbo_boost_levl;
            public float turbo_boost_perc;
            public int steer_degrees;
            public float current_km;
            public UInt32 total_km;
            public UInt32 total_driving_time_s;
            public int total_of_day_hours;
            public int total_of_day_minutes;
            public int total_of_day_seconds;
            public int delta_time_ms;
            public int current_lap_time_ms;
            public int predicted_lap_time_ms;
            public float fuel_litre_current_quantity;
            public float fuel_litre_current_quantity_percent;
            public float fuel_litre_per_km;
            public float km_per_fuel_litre;
            public float current_torque;
            public int current_bhp;

            /// <summary>
            /// Four 256-byte SMEvoTyreState blocks, 1024 bytes, inline in the page.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public ACEVO_Grafic.SMEvoTyreState[] tyreStates;

            public float normalised_track_pos;
            public float kers_charge_percent;
            public float kers_current_percent;
            public float control_lock_time;
            public ACEVO_Grafic.SMEvoDamageState car_damage;
            public ACEVO_Grafic.ACEVO_CAR_LOCATION car_location;
            public ACEVO_Grafic.SMEvoPitInfo pit_info;
            public float fuel_liter_used;
            public float fuel_liter_perlap;
            public float laps_possible_with_fuel;
            public float battery_temperature;
            public float battery_voltage;
            public float instantaneous_fuel_liter_per_km;
            public float instantaneous_km_per_fuel_liter;
            public float gear_rpm_window;
            /// <summary>
            /// The instrumentation block and its min and max copies share one 128-byte layout. The
            /// four electronics blocks below do the same, so each field of one copy sits at the
            /// same relative offset as in the others.
            /// </summary>
            public ACEVO_Grafic.SMEvoInstrumentation instrumentation;
            public ACEVO_Grafic.SMEvoInstrumentation instrumentation_min_limit;
            public ACEVO_Grafic.SMEvoInstrumentation instrumentation_max_limit;
            public ACEVO_Grafic.SMEvoElectronics electronics;
            public ACEVO_Grafic.SMEvoElectronics electronics_min_limit;
            public ACEVO_Grafic.SMEvoElectronics electronics_max_limit;
            public ACEVO_Grafic.SMEvoElectronics electronics_is_modifiable;
            public int total_lap_count;
            public UInt32 current_pos;
            public UInt32 total_drivers;
            public int last_laptime_ms;
            public int best_laptime_ms;
            public ACEVO_Grafic.ACEVO_FLAG_TYPE flag;
            public ACEVO_Grafic.ACEVO_FLAG_TYPE global_flag;
            public UInt32 max_gears;
            public ACEVO_Grafic.ACEVO_ENGINE_TYPE engine_type;
            public byte has_kers;
            public byte is_last_lap;

            /// <summary>
            /// 33 bytes including the terminator. padding_3 then moves diff_coast_raw_value to the
            /// next offset.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)]
            public string performance_mode_name;

            public byte padding_3;
            public float diff_coast_raw_value;
            public float diff_power_raw_value;
            public int race_cut_gained_time_ms;
            public int distance_to_deadline;
            public float race_cut_current_delta;
            public ACEVO_Grafic.SMEvoSessionState session_state;
            public ACEVO_Grafic.SMEvoTimingState timing_state;
            public int player_ping;
            public int player_latency;
            public int player_cpu_usage;
            public int player_cpu_usage_avg;
            public int player_qos;
            public int player_qos_avg;
            public int player_fps;
            public int player_fps_avg;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)]
            public string driver_name;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)]
            public string driver_surname;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)]
            public string car_model;

            public byte is_in_pit_box;
            public byte is_in_pit_lane;
            public byte is_valid_lap;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public byte[] padding_4;

            /// <summary>
            /// Reuses the 12-byte coordinate struct from the physics file, so 60 entries take 720
            /// bytes. Changing that struct would shift everything after this field here too.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 60)]
            public ACEVO_Physic.SMEvoCoordinates[] car_coordinates;
            public float gap_ahead;
            public float gap_behind;
            public int active_cars;
            public float fuel_per_lap;
            public float fuel_estimated_laps;
            public ACEVO_Grafic.SMEvoAssistsState assists_state;
            public float max_fuel;
            public float max_turbo_boost;
            public byte use_single_compound;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public byte[] padding_5;

            /// <summary>
            /// 60 pairs of 16 bytes, 960 bytes in all. As the last field, it ends the span that
            /// Marshal.SizeOf measures and CastData reads.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 60)]
            public ACEVO_Grafic.carIdMappings[] car_ids;
        }

        /// <summary>
        /// Two UInt64 halves, in the same a/b shape as focused_car_id_a/_b and player_car_id_a/_b.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct carIdMappings
        {
            public UInt64 a;
            public UInt64 b;
        }


        /// <summary>
        /// Has no StructLayout attribute, so it gets the C# default sequential layout. It holds the
        /// same four-element array shape as tyreStates.
        /// </summary>
        public struct FourTyreStates
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public SMEvoTyreState[] tyreStates;
        }


        /// <summary>
        /// Each instance opens its own reader, and the same reader serves IsOpen, both GetBuffer
        /// overloads, CastData and Close.
        /// </summary>
        public class ACEVO_SMF_Grafic
        {
            /// <summary>
            /// The Local\ prefix is the Windows form for a session-local named object.
            /// </summary>
            private string smName = @"Local\acevo_pmf_graphics";
            private byte[] buffer;
            /// <summary>
            /// Replaced whole on each successful CastData. Until the first success it is the
            /// default struct, with null arrays and strings.
            /// </summary>
            public SPageFileGraphicEvoFull data;
            
            /// <summary>
            /// Computed once in the constructor and used as the byte count for every full read.
            /// </summary>
            int sizeOfStruct;
            GenericSMFwithSequence genericSMFwithSequence;



            public ACEVO_SMF_Grafic()
            {
                genericSMFwithSequence = new(smName, 0, 1);
                sizeOfStruct = Marshal.SizeOf<SPageFileGraphicEvoFull>();
                data = new();
            }

            public bool IsOpen()
            {
                return genericSMFwithSequence.isOpen();
            }

            /// <summary>
            /// Returns raw bytes of any requested size and leaves data and buffer unchanged.
            /// </summary>
            public byte[] GetBuffer(int byteSize)
            {
                return genericSMFwithSequence.ReadFile_2_Buffer(byteSize);
            }

            public byte[] GetBuffer()
            {
                return genericSMFwithSequence.ReadFile_2_Buffer(sizeOfStruct);
            }

            /// <summary>
            /// Returns true only when a read produced bytes and ByteCaster built the struct from
            /// them. On false, data keeps its previous snapshot.
            /// </summary>
            public bool CastData()
            {
                buffer = genericSMFwithSequence.ReadFile_2_Buffer(sizeOfStruct);

                // A null read means no page could be read. The cast is skipped so data is not
                // overwritten.
                if (buffer == null) return false;

                try
                {
                    data = ByteCaster.GetStructure<SPageFileGraphicEvoFull>(buffer);
                }
                catch (Exception)
                {
                    // Any exception from the cast is turned into false. buffer still holds the
                    // bytes that failed to convert.
                    return false;
                }
                return true;
            }


            /// <summary>
            /// The null-conditional call does nothing when the reader is null. Otherwise it
            /// disposes the reader shared by every other method here.
            /// </summary>
            public void Close()
            {
                genericSMFwithSequence?.Dispose();
            }

        }

    }

}
