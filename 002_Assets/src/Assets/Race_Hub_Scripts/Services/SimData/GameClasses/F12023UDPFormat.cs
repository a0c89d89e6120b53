using System.Runtime.InteropServices;

namespace Assets.Race_Hub_Scripts.Services.SimData.GameClasses
{
    /// <summary>
    /// Packets of the F1 23 UDP telemetry (packet format 2023), as the game's public specification lays them out.
    /// </summary>
    public class F12023UDPFormat
    {
        /// <summary>
        /// The type of the packet sent over UDP (m_packetId of the header)
        /// </summary>
        public enum PacketType23 : byte
        {
            Motion = 0,
            Session = 1,
            Lap_Data = 2,
            Event = 3,
            Participants = 4,
            Car_Setups = 5,
            Car_Telemetry = 6,
            Car_Status = 7,
            Final_Classification = 8,
            Lobby_Info = 9,
            Car_Damage = 10,
            Session_History = 11,
            TyreSets = 12,
            MotionEx = 13,
        }

        /// <summary>
        /// Header of every packet, 29 bytes
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PacketHeader23
        {
            public ushort m_packetFormat;             // 2023
            public byte m_gameYear;                   // Game year - last two digits e.g. 23
            public byte m_gameMajorVersion;
            public byte m_gameMinorVersion;
            public byte m_packetVersion;
            public PacketType23 m_packetId;
            public ulong m_sessionUID;
            public float m_sessionTime;
            public uint m_frameIdentifier;
            public uint m_overallFrameIdentifier;
            public byte m_playerCarIndex;
            public byte m_secondaryPlayerCarIndex;    // 255 if no second player
        }

        /// <summary>
        /// Event packet, 45 bytes: a four letter code and 12 bytes of details that each event reads its own way
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct EventData23
        {
            public PacketHeader23 m_header;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] m_eventStringCode;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
            public byte[] m_eventDetails;
        }
    }
}
