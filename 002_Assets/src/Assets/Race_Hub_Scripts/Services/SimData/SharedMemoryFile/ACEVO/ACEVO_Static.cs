/*
 * Reads a fixed-size static page from a named shared-memory mapping and turns it into a packed
 * struct. The constructor opens a GenericSMF on the mapping name and records the marshalled size
 * of SPageFileStaticEvo. CastData reads that many bytes from offset 0 and converts them with
 * ByteCaster into the public data field; GetBuffer only returns the raw bytes. data keeps its
 * default or last good value until a CastData call succeeds, and Close disposes the wrapper.
 */
using System;
using System.Runtime.InteropServices;
using Race_Hub_Scripts.Services.Helpers;

namespace Assets.Race_Hub_Scripts.Services.SimData.SharedMemoryFile.ACEVO
{
    public class ACEVO_Static
    {
        public class ACEVO_SMF_Static
        {
            private readonly string smName = @"Local\acevo_pmf_static";
            private byte[] buffer = null;

            /// <summary>
            /// Replaced only by a successful CastData, so after a failed read it still holds the
            /// previous values.
            /// </summary>
            public SPageFileStaticEvo data = new SPageFileStaticEvo();
            private int sizeOfStruct;

            private GenericSMF genericSMFwithSequence;

            public ACEVO_SMF_Static()
            {
                this.genericSMFwithSequence = new GenericSMF(this.smName);

                // Marshal.SizeOf measures the unmanaged layout, which includes the fixed-width
                // strings and arrays from the MarshalAs attributes. For the struct below that is
                // 208 bytes.
                this.sizeOfStruct = Marshal.SizeOf(typeof(SPageFileStaticEvo));
                this.sizeOfStruct = Marshal.SizeOf<SPageFileStaticEvo>();
            }

            public Boolean IsOpen()
            {
                return this.genericSMFwithSequence.isOpen();
            }

            public byte[] GetBuffer()
            {
                // Returns the bytes without casting them, leaving data and buffer as they were.
                return this.genericSMFwithSequence.ReadFile_2_Buffer(this.sizeOfStruct, 0, false);
            }

            public Boolean CastData()
            {
                this.buffer = this.genericSMFwithSequence.ReadFile_2_Buffer(this.sizeOfStruct, 0, false);
                // A null buffer means nothing was read, and data is left unchanged.
                if (this.buffer == null)
                {
                    return false;
                }

                try
                {
                    this.data = ByteCaster.GetStructure<SPageFileStaticEvo>(this.buffer);
                }
                catch
                {
                    // Any conversion exception is swallowed and reported only as false, with data
                    // unchanged.
                    return false;
                }

                return true;
            }

            public void Close()
            {
                this.genericSMFwithSequence?.Dispose();
            }
        }

        public enum ACEVO_SESSION_TYPE
        {
            /// <summary>
            /// Raw values map as follows: UNKNOWN -1, TIME_ATTACK 0, RACE 1, HOT_STINT 2, CRUISE 3.
            /// An unlisted integer still lands in the field, because enum conversion is unchecked.
            /// </summary>
            UNKNOWN = -1,
            TIME_ATTACK = 0,
            RACE,
            HOT_STINT,
            CRUISE
        }

        public enum ACEVO_STARTING_GRIP
        {
            GREEN = 0,
            FAST,
            OPTIMUM,
        }

        /// <summary>
        /// Pack = 1 removes implicit padding, so the explicit padding fields alone decide the
        /// offsets. With one-byte characters (default Ansi) and 4-byte enums, session sits at 32,
        /// starting_grip at 72, number_of_sessions at 88, longitude at 128 and track_length_m at
        /// 204, for 208 bytes.
        /// </summary>
        [StructLayout(layoutKind: LayoutKind.Sequential, Pack = 1)]
        public struct SPageFileStaticEvo
        {
            /// <summary>
            /// ByValTStr reads a fixed 15-byte field, and the string ends at the first null inside
            /// it.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 15)]
            public string sm_version;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 15)]
            public string ac_evo_version;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public byte[] padding_1;

            public ACEVO_SESSION_TYPE session;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)]
            public string session_name;

            public byte event_id;
            public byte session_id;

            public byte padding_3;

            public ACEVO_STARTING_GRIP starting_grip;

            public float starting_ambient_temperature_c;
            public float starting_ground_temperature_c;

            /// <summary>
            /// Stored as single bytes rather than bool, so each occupies exactly one byte under
            /// Pack = 1.
            /// </summary>
            public byte is_static_weather;
            public byte is_timed_race;
            public byte is_online;

            public byte padding_4;

            public int number_of_sessions;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)]
            public string nation;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public byte[] padding_5;

            public float longitude;
            public float latitude;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)]
            public string track;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)]
            public string track_configuration;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public byte[] padding_6;

            public float track_length_m;
        }
    }
}
