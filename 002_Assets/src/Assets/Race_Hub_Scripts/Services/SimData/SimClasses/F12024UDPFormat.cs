using System.Runtime.InteropServices;

namespace Assets.Race_Hub_Scripts.Services.SimData.SimClasses
{
    /// <summary>
    /// Packets of the F1 24 UDP telemetry (packet format 2024, and the later games that keep its header), as the
    /// game's public specification lays them out.
    /// </summary>
    public class F12024UDPFormat
    {
        /// <summary>
        /// The type of the packet sent over UDP (m_packetId of the header)
        /// </summary>
        public enum PacketType24 : byte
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
            TimeTrial = 14,
        }

        /// <summary>
        /// Header of every packet, 29 bytes
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PacketHeader24
        {
            public ushort m_packetFormat;             // 2024
            public byte m_gameYear;                   // Game year - last two digits e.g. 24
            public byte m_gameMajorVersion;
            public byte m_gameMinorVersion;
            public byte m_packetVersion;
            public PacketType24 m_packetId;
            public ulong m_sessionUID;
            public float m_sessionTime;
            public uint m_frameIdentifier;
            public uint m_overallFrameIdentifier;
            public byte m_playerCarIndex;
            public byte m_secondaryPlayerCarIndex;    // 255 if no second player
        }
    }
}
