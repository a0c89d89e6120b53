/*
 * Reads a telemetry record that another process publishes in a named shared-memory section and
 * turns it into a managed telemetry_state_t. ETS_2_ATS_SMF owns a GenericSMFwithSequence reader.
 * CastData asks that reader for exactly Marshal.SizeOf(telemetry_state_t) bytes, then ByteCaster
 * converts those bytes into the struct kept in data. Callers poll IsOpen or CastData repeatedly,
 * because the reader keeps retrying to open the section while it is absent, and call Close when
 * finished.
 */
using System;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;
using Race_Hub_Scripts.Services.Helpers;


namespace Assets.Race_Hub_Scripts.Services.SimData.SharedMemoryFile
{
    /// <summary>
    /// The outer class only groups the reader type, the layout struct and the wheel-array size
    /// constant.
    /// </summary>
    public class ETS_2_ATS
    {
        /// <summary>
        /// Fixed length of every per-wheel array in telemetry_state_t. Changing it shifts every
        /// later field offset, so it must match the writer's layout.
        /// </summary>
        private const int MAX_SUPPORTED_WHEEL_COUNT = 8;

        public class ETS_2_ATS_SMF
        {
            /// <summary>
            /// The Local\ prefix puts the name in the current session's kernel object namespace, so
            /// the writer must create the section under the same name in the same session.
            /// </summary>
            private string smName = @"Local\RaceHub_SMF_ETS2_ATS_Telemetry";
            /// <summary>
            /// Holds the last array returned by the reader. That array is the reader's own reused
            /// buffer, not a copy.
            /// </summary>
            private byte[] buffer;
            /// <summary>
            /// The last snapshot that decoded successfully; it is left unchanged when CastData
            /// fails.
            /// </summary>
            public telemetry_state_t data;
            private int sizeOfStruct;
            private GenericSMFwithSequence genericSMFwithSequence;
            public ETS_2_ATS_SMF()
            {
                // Offset 12 is where packetCount starts under Pack = 1: 2 + 2 bytes of SDK version
                // plus 4 + 4 bytes of version arrays. A lowest sequence of 1 makes reads return
                // null while packetCount is still 0.
                genericSMFwithSequence = new GenericSMFwithSequence(smName, 12, 1);
                // Size of the marshaled unmanaged layout, which is the byte count requested on
                // every read.
                sizeOfStruct = Marshal.SizeOf(typeof(telemetry_state_t));
            }
            public bool IsOpen()
            {
                return genericSMFwithSequence.isOpen();
            }
            /// <summary>
            /// Returns the raw bytes without decoding them, or null when the section is closed, too
            /// small, or never stable within the retry budget.
            /// </summary>
            public byte[] GetBuffer()
            {
                return genericSMFwithSequence.ReadFile_2_Buffer(sizeOfStruct);
            }
            /// <summary>
            /// Returns true only when a consistent read and the struct conversion both succeed. On
            /// false, data keeps its previous value.
            /// </summary>
            public bool CastData()
            {
                if ((buffer = genericSMFwithSequence.ReadFile_2_Buffer(sizeOfStruct)) == null)
                { return false; }
                try
                {
                    data = ByteCaster.GetStructure<telemetry_state_t>(buffer);
                }
                catch (Exception)
                {
                    // Any conversion error is reported as a failed read rather than passed on to
                    // the caller.
                    return false;
                }
                return true;
            }
            public void Close()
            {
                // Disposing the reader also clears its give-up flag, so a later IsOpen or CastData
                // will try to open the section again.
                genericSMFwithSequence?.Dispose();
            }
        }
        

        /// <summary>
        /// Pack = 1 removes all padding, so field order and field sizes alone define the byte
        /// offsets, and they must mirror the writer's layout exactly.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct telemetry_state_t
        {
			public ushort sdkVersionMajor;
		    public ushort sdkVersionMinor;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
			public byte[] plugInVersionBytes;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
			public byte[] backwardsCompatibleBytes;

			// plugin state
			public ulong packetCount;
			/// <summary>
			/// Each bool is marshaled as a single byte. The default four-byte BOOL would shift
			/// every later offset.
			/// </summary>
			[MarshalAs(UnmanagedType.I1)]
			public bool running;
			public byte gameId; // value from gameIDs enum

			// config
			public uint truckConfigCount;
			public uint trailerConfigCount;
			public uint jobCount;
			/// <summary>
			/// Text fields are fixed 64-character inline buffers, and the marshaler stops each
			/// string at its first null character.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
			public String truck_brand_id;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
			public String truck_brand;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
			public String truck_name_id;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
			public String truck_name;
			public float rpm_limit;
			public uint forward_gear_count;
			public uint reverse_gear_count;
			public float fuel_capacity;

			/// <summary>
			/// wheel_count is a plain value. The wheel arrays below still always hold
			/// MAX_SUPPORTED_WHEEL_COUNT entries.
			/// </summary>
			public uint wheel_count;

			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
			public String trailer_id;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
			public String trailer_cargo_accessory_id;
			public uint trailer_wheel_count;

			public uint delivery_time;
			public ulong income;
			public float cargo_mass;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
			public String cargo_id;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
			public String cargo;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
			public String source_city_id;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
			public String source_city;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
			public String source_company_id;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
			public String source_company;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
			public String destination_city_id;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
			public String destination_city;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
			public String destination_company_id;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
			public String destination_company;

			public uint game_time; // minutes, has to be divided by 24 * 60 to map the in game times (time at destination, rest stop time)
			public int next_rest_stop; // minutes

			/// <summary>
			/// Each per-wheel array takes 8 fixed slots, for example 8 × 4 = 32 bytes for a float
			/// array and 8 bytes for a byte array.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_SUPPORTED_WHEEL_COUNT)]
			public float[] trailer_wheel_deflections;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_SUPPORTED_WHEEL_COUNT)]
			public byte[] trailer_wheel_on_ground;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_SUPPORTED_WHEEL_COUNT)]
			public float[] trailer_wheel_velocity;

			// CURRENT VALUES
			[MarshalAs(UnmanagedType.I1)]
			public bool trailer_connected;
			public float trailer_wear_chassis;

			public float navigation_distance_in_meters;
			public float navigation_time; // in seconds
			public float navigation_speed_limit;

			[MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_SUPPORTED_WHEEL_COUNT)]
			public float[] wheel_deflections;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_SUPPORTED_WHEEL_COUNT)]
			public byte[] wheel_on_ground;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_SUPPORTED_WHEEL_COUNT)]
			public float[] wheel_velocity;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_SUPPORTED_WHEEL_COUNT)]
			public float[] wheel_lift;

			// STANDARD DATA
			public float odometer;
			public float speed; // m/s, has to be converted (3.6 m/s => 1 km/h)

			public float rpm;
			public int gear;
			public int displayed_gear;

			public float steering; // -1.f ... 1.f
			public float throttle;
			public float brake;
			public float clutch;

			public float fuel;
			public float fuel_Avg;
			public float fuel_range;
			[MarshalAs(UnmanagedType.I1)]
			public bool fuel_warning;
			public float adblue;
			[MarshalAs(UnmanagedType.I1)]
			public bool adblue_warning;

			public float wear_engine;
			public float wear_transmission;
			public float wear_wheels_avg;
			public float wear_cabin;
			public float wear_chassis;

			public float cruise_control;		// 0 - Inactive, otherwise the cruise control speed in m/s
			[MarshalAs(UnmanagedType.I1)]
			public bool parking_brake;
			[MarshalAs(UnmanagedType.I1)]
			public bool motor_brake;
			public uint retarder_level;		// 0 - Inactive, up to retarder_step_count of the truck

			public float brake_temperature; // celsius
			public float brake_air_pressure; // psi
			[MarshalAs(UnmanagedType.I1)]
			public bool brake_air_pressure_warning;
			[MarshalAs(UnmanagedType.I1)]
			public bool brake_air_pressure_emergency;

			public float oil_temperature; // celsius
			public float oil_pressure; // psi
			[MarshalAs(UnmanagedType.I1)]
			public bool oil_pressure_warning;

			public float water_temperature; // celsius
			[MarshalAs(UnmanagedType.I1)]
			public bool water_temperature_warning;

			public float battery_voltage; // volts
			[MarshalAs(UnmanagedType.I1)]
			public bool battery_voltage_warning;

			[MarshalAs(UnmanagedType.I1)]
			public bool ignition_on;
			[MarshalAs(UnmanagedType.I1)]
			public bool engine_on;
			[MarshalAs(UnmanagedType.I1)]
			public bool indicator_left;
			[MarshalAs(UnmanagedType.I1)]
			public bool indicator_right;
			/// <summary>
			/// U1 and I1 both marshal to one byte, so this flag has the same one-byte width as the
			/// others.
			/// </summary>
			[MarshalAs(UnmanagedType.U1)]
			public bool light_parking;
			[MarshalAs(UnmanagedType.I1)]
			public bool light_low_beam;
			[MarshalAs(UnmanagedType.I1)]
			public bool light_high_beam;
			public uint light_aux_front; // 0 - off, 1 - Min, 2 - Max
			public uint light_aux_roof; // 0 - off, 1 - Min, 2 - Max
			[MarshalAs(UnmanagedType.I1)]
			public bool light_beacon;
			[MarshalAs(UnmanagedType.I1)]
			public bool light_brake;
			[MarshalAs(UnmanagedType.I1)]
			public bool light_reverse;

			public float dashboard_backlight; // 0.f ... 1.f

			[MarshalAs(UnmanagedType.I1)]
			public bool wipers_enabled;
		};
	}
}
