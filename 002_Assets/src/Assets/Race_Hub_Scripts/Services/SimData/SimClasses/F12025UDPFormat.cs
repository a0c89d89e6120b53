using System.Runtime.InteropServices;

namespace Assets.Race_Hub_Scripts.Services.SimData.SimClasses
{
    /// <summary>
    /// The packets of the F1 25 UDP telemetry whose layout differs from F1 24's (F12024UDPFormat), as the game's published
    /// F1 25 specification (packet format 2025) lays them out; the header and the other packets are F1 24's or F1 23's.
    /// </summary>
    public class F12025UDPFormat
    {
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct LiveryColour
        {
            public byte red;
            public byte green;
            public byte blue;
        }

        /// <summary>
        /// One participant, 57 bytes: the name is 32 bytes long, the livery colours follow the platform
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ParticipantData25
        {
            public byte m_aiControlled;
            public byte m_driverId;                   // 255 if network human
            public byte m_networkId;
            public byte m_teamId;
            public byte m_myTeam;
            public byte m_raceNumber;
            public byte m_nationality;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] m_name;                     // UTF-8, null terminated
            public byte m_yourTelemetry;
            public byte m_showOnlineNames;
            public ushort m_techLevel;
            public byte m_platform;
            public byte m_numColours;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public LiveryColour[] m_liveryColours;
        }

        /// <summary>
        /// Participants packet, 1284 bytes
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PacketParticipantsData25
        {
            public F12024UDPFormat.PacketHeader24 m_header;
            public byte m_numActiveCars;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 22)]
            public ParticipantData25[] m_participants;
        }

        /// <summary>
        /// Damage of one car, 46 bytes: F1 23's with the tyre blisters after the brakes damage
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CarDamageData25
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] m_tyresWear;   // percentage
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public byte[] m_tyresDamage;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public byte[] m_brakesDamage;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public byte[] m_tyreBlisters;
            public byte m_frontLeftWingDamage;
            public byte m_frontRightWingDamage;
            public byte m_rearWingDamage;
            public byte m_floorDamage;
            public byte m_diffuserDamage;
            public byte m_sidepodDamage;
            public byte m_drsFault;
            public byte m_ersFault;
            public byte m_gearBoxDamage;
            public byte m_engineDamage;
            public byte m_engineMGUHWear;
            public byte m_engineESWear;
            public byte m_engineCEWear;
            public byte m_engineICEWear;
            public byte m_engineMGUKWear;
            public byte m_engineTCWear;
            public byte m_engineBlown;
            public byte m_engineSeized;
        }

        /// <summary>
        /// Car damage packet, 1041 bytes
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PacketCarDamageData25
        {
            public F12024UDPFormat.PacketHeader24 m_header;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 22)]
            public CarDamageData25[] m_carDamageData;
        }

        /// <summary>
        /// Final result of one car, 46 bytes: F1 23's with the result reason after the result status
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct FinalClassificationData25
        {
            public byte m_position;
            public byte m_numLaps;
            public byte m_gridPosition;
            public byte m_points;
            public byte m_numPitStops;
            public byte m_resultStatus;
            public byte m_resultReason;
            public uint m_bestLapTimeInMS;
            public double m_totalRaceTime;            // seconds, without penalties
            public byte m_penaltiesTime;
            public byte m_numPenalties;
            public byte m_numTyreStints;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)] public byte[] m_tyreStintsActual;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)] public byte[] m_tyreStintsVisual;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)] public byte[] m_tyreStintsEndLaps;
        }

        /// <summary>
        /// Final classification packet, 1042 bytes
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PacketFinalClassificationData25
        {
            public F12024UDPFormat.PacketHeader24 m_header;
            public byte m_numCars;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 22)]
            public FinalClassificationData25[] m_classificationData;
        }
    }
}
