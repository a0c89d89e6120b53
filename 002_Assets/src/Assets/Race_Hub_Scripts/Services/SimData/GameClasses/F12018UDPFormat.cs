using System.Runtime.CompilerServices;
using System.Linq;
using System.Runtime.InteropServices;
using UnityEngine; 

namespace Assets.Race_Hub_Scripts.Services.SimData.GameClasses
{
    /// <summary>
    /// Byte-exact layouts of the game's UDP packets. Every packet begins with PacketHeader, and
    /// m_packetId selects which of the structs below maps the rest of the datagram. All of them use
    /// Sequential with Pack = 1, so each field sits directly after the one before it. Reordering,
    /// retyping, adding or removing a field shifts every later offset and corrupts all values after
    /// it.
    /// </summary>
    public class F12018UDPFormat
    {

        [StructLayout(layoutKind: LayoutKind.Sequential, Pack = 1)]
        public struct PacketHeader
        {
            public ushort m_packetFormat;        // 2018
            public byte m_packetVersion;          // Version of this packet type, all start from 1
            /// <summary>
            /// Selects the packet struct: 0 Motion, 1 SessionData, 2 PacketLapData, 3 EventData, 4
            /// PacketParticipantData, 5 PacketCarSetupData, 6 PacketCarTelemetryData, 7
            /// PacketCarStatusData.
            /// </summary>
            public byte m_packetId;               //Identifier for the packet type    USECASE: m_packetID    Values: See below
            /// <summary>
            /// Pack = 1 keeps this at offset 4, straight after the two bytes and the ushort. With
            /// default packing it would be aligned to offset 8, and every later field would move by
            /// 4 bytes. The header totals 2+1+1+8+4+4+1 = 21 bytes.
            /// </summary>
            public ulong m_sessionUID;            // Unique identifier for the session 
            public float m_sessionTime;           // Session timestamp 
            public uint m_frameIdentifier;        // Identifier for the frame the data was retrieved on
            /// <summary>
            /// Zero-based, while the per-car fields are numbered from 1. Index 5 therefore selects
            /// the sixth entry, e.g. m_carMotionData6 or m_lapData6.
            /// </summary>
            public byte m_playerCarIndex;         // Index of player's car in the array

            /*
                Packet IDs
                Value 	            Name
                0	      Motion        - Contains all motion data for player’s car – only sent while player is in control
                1	      Session       - Data about the session – track, time left
                2	      LapData       - Data about all the lap times of cars in the session
                3	      Event         - Various notable events that happen during a session
                4	      Participants	- List of participants in the session, mostly relevant for multiplayer
                5	      CarSetups 	- Packet detailing car setups for cars in the race
                6	      CarTelemetry	- Telemetry data for all cars
                7	      CarStatus	    - Status data for all cars
            */
        }

        /// <summary>
        /// Exactly 48 single bytes with no reference types, so ParticipantData stays blittable. A
        /// name shorter than 48 ends at the first zero byte. A 48-character name has no terminator,
        /// so decoding must stop at whichever comes first: a zero or the 48th byte.
        /// </summary>
        [StructLayout(layoutKind: LayoutKind.Sequential, Pack = 1)]
        public struct m_48Bytes//bytes of ascii not zero terminated if name is 48 long
        {
            /// <summary>
            /// Field order is character order, from m_name1 (first character) to m_name48 (last).
            /// </summary>
            public byte m_name1;
            public byte m_name2;
            public byte m_name3;
            public byte m_name4;
            public byte m_name5;
            public byte m_name6;
            public byte m_name7;
            public byte m_name8;
            public byte m_name9;
            public byte m_name10;
            public byte m_name11;
            public byte m_name12;
            public byte m_name13;
            public byte m_name14;
            public byte m_name15;
            public byte m_name16;
            public byte m_name17;
            public byte m_name18;
            public byte m_name19;
            public byte m_name20;
            public byte m_name21;
            public byte m_name22;
            public byte m_name23;
            public byte m_name24;
            public byte m_name25;
            public byte m_name26;
            public byte m_name27;
            public byte m_name28;
            public byte m_name29;
            public byte m_name30;
            public byte m_name31;
            public byte m_name32;
            public byte m_name33;
            public byte m_name34;
            public byte m_name35;
            public byte m_name36;
            public byte m_name37;
            public byte m_name38;
            public byte m_name39;
            public byte m_name40;
            public byte m_name41;
            public byte m_name42;
            public byte m_name43;
            public byte m_name44;
            public byte m_name45;
            public byte m_name46;
            public byte m_name47;
            public byte m_name48;
        }
        /*
        [Packet ID 0]
        F1 2018 game outputs a bunch of data about the motion of the car. 
        These values are all relative to the world in which the car is moving using a left-handed co-ordinate system.  
        Left-handed means that the Y axis goes up through the roof of the car.  
        The X axis goes out of the left-hand side of the car while the Z axis goes out of the back of the car.  
        This allows us to create motion vectors and std::vector::transforms etc. that represent the natural feel of the car.

        [Worldpositions] are given for each car so you can determine the position of one car relative to another.  
        It was felt that this would be the simplest approach when implementing this for PC games rather than having a motion 
        class per car which would then need to be merged at the source. We could include such a mode if it is required 
        by people who need to use it.

        The rotation of the wheels is taken as the average across both wheels. 
        Due to the way the game simulation affects the springs per wheel you don’t need to take an average of the four wheels 
        for suspension position, velocity and acceleration. 
        Those values can be taken directly.

        Eleven wheel arrays are available for you to be able 
        to create vectors for calculation of bounce, pitch, resonance, squat dive, G forces etc.  
        This will allow you to customise the display as much as you want to give the user the best experience.
        */
        [StructLayout(layoutKind: LayoutKind.Sequential, Pack = 1)]
        public struct CarMotionData
        {
            /// <summary>
            /// 60 bytes: six floats (24), six shorts (12), six floats (24).
            /// </summary>
            public float m_worldPositionX;           // World space X position 
            public float m_worldPositionY;           // World space Y position 
            public float m_worldPositionZ;           // World space Z position 
            public float m_worldVelocityX;           // Velocity in world space X  
            public float m_worldVelocityY;           // Velocity in world space Y  
            public float m_worldVelocityZ;           // Velocity in world space Z 
            /// <summary>
            /// These directions are 16-bit integers, not floats. Convert them before using them as
            /// a direction vector or in a dot product.
            /// </summary>
            public short m_worldForwardDirX;      // World space forward X direction (normalised) 
            public short m_worldForwardDirY;      // World space forward Y direction (normalised) 
            public short m_worldForwardDirZ;      // World space forward Z direction (normalised) 
            public short m_worldRightDirX;        // World space right X direction (normalised) 
            public short m_worldRightDirY;        // World space right Y direction (normalised) 
            public short m_worldRightDirZ;        // World space right Z direction (normalised)
            public float m_gForceLateral;            // Lateral G-Force component
            public float m_gForceLongitudinal;       // Longitudinal G-Force component
            public float m_gForceVertical;           // Vertical G-Force component
            public float m_yaw;                      // Yaw angle in radians
            public float m_pitch;                    // Pitch angle in radians
            public float m_roll;                     // Roll angle in radians
        }

        [StructLayout(layoutKind: LayoutKind.Sequential, Pack = 1)]
        public struct PacketMotionData
        {
            public PacketHeader m_header;                            // Header

            /// <summary>
            /// The 20 car entries are written out as separate fields, not as an array. The struct
            /// then holds no reference types, so it can be read by a raw memory copy as well as by
            /// Marshal. Each CarMotionData is 60 bytes, so entry n starts at 21 + (n-1)*60. For
            /// example, entry 2 starts at byte 81.
            /// </summary>
            public CarMotionData m_carMotionData1;
            public CarMotionData m_carMotionData2;
            public CarMotionData m_carMotionData3;
            public CarMotionData m_carMotionData4;
            public CarMotionData m_carMotionData5;
            public CarMotionData m_carMotionData6;
            public CarMotionData m_carMotionData7;
            public CarMotionData m_carMotionData8;
            public CarMotionData m_carMotionData9;
            public CarMotionData m_carMotionData10;
            public CarMotionData m_carMotionData11;
            public CarMotionData m_carMotionData12;
            public CarMotionData m_carMotionData13;
            public CarMotionData m_carMotionData14;
            public CarMotionData m_carMotionData15;
            public CarMotionData m_carMotionData16;
            public CarMotionData m_carMotionData17;
            public CarMotionData m_carMotionData18;
            public CarMotionData m_carMotionData19;
            /// <summary>
            /// Last per-car entry, ending at byte 21 + 20*60 = 1221. The fields below apply only to
            /// the player's car and add 30 floats (120 bytes), for a total packet size of 1341
            /// bytes.
            /// </summary>
            public CarMotionData m_carMotionData20;
            // Extra player car ONLY data
            public float m_suspensionPositionRL;     // Note: All wheel arrays have the following order:
            public float m_suspensionPositionRR;     // RL, RR, FL, FR
            public float m_suspensionPositionFL;       
            public float m_suspensionPositionFR;
            
            /// <summary>
            /// Every per-wheel group in these packets follows the RL, RR, FL, FR order given above,
            /// so index 0 is rear left and index 3 is front right.
            /// </summary>
            public float m_suspensionVelocityRL;      
            public float m_suspensionVelocityRR;      
            public float m_suspensionVelocityFL;
            public float m_suspensionVelocityFR;
            
            public float m_suspensionAccelerationRL;
            public float m_suspensionAccelerationRR; 
            public float m_suspensionAccelerationFL; 
            public float m_suspensionAccelerationFR;
            
            public float m_wheelSpeedRL;             //Speed of each wheel m/s
            public float m_wheelSpeedRR;             
            public float m_wheelSpeedFL;             
            public float m_wheelSpeedFR;             
            
            public float m_wheelSlipRL;              // Slip ratio for each wheel
            public float m_wheelSlipRR;              
            public float m_wheelSlipFL;              
            public float m_wheelSlipFR;
            
            public float m_localVelocityX;          // Velocity in local space
            public float m_localVelocityY;          
            public float m_localVelocityZ;          
            
            public float m_angularVelocityX;        // Angular velocity x-component
            public float m_angularVelocityY;        // Angular velocity y-component
            public float m_angularVelocityZ;        // Angular velocity z-component
            
            public float m_angularAccelerationX;    // Angular acceleration x-component
            public float m_angularAccelerationY;    // Angular acceleration y-component
            public float m_angularAccelerationZ;    // Angular acceleration z-component
            
            /// <summary>
            /// Final field. Anything received beyond 1341 bytes is not mapped.
            /// </summary>
            public float m_frontWheelsAngle;        // Current front wheels angle in radians

        }




        /*
        [Packet ID 1]

        This packet details the session and track conditions.  It will update throughout the game session at a low rate.
        */
        [StructLayout(layoutKind: LayoutKind.Sequential, Pack = 1)]
        public struct SessionData
        {
            /// <summary>
            /// SessionData totals 21 (header) + 19 (scalars) + 21*5 (marshal zones) + 2 = 147
            /// bytes.
            /// </summary>
            public PacketHeader m_header;              // Header

            public byte m_weather;                   // Weather - 0 = clear, 1 = light cloud, 2 = overcast 3 = light rain, 4 = heavy rain, 5 = storm 
            /// <summary>
            /// Signed, so sub-zero temperatures survive. The air temperature below is signed for
            /// the same reason.
            /// </summary>
            public sbyte m_trackTemperature;         // Track temp. in degrees celsius
            public sbyte m_airTemperature;           // Air temp. in degrees celsius
            public byte m_totalLaps;                 // Total number of laps in this race 
            /// <summary>
            /// Two bytes, so the length is in metres up to 65535.
            /// </summary>
            public ushort m_trackLength;              // Track length in metres 
            public byte m_sessionType;               // 0 = unknown, 1 = P1, 2 = P2, 3 = P3, 4 = Short P, 5 = Q1, 6 = Q2, 7 = Q3, 8 = Short Q, 9 = OSQ, 
                                                       // 10 = R, 11 = R2, 12 = Time Trial
            public sbyte m_trackId;                  // FIA Track Id
            public byte m_formula;                   // Formula, 0 = F1 Modern, 1 = F1 Classic, 2 = F2, 3 = F1 Generic
            public ushort m_sessionTimeLeft;          // Time left in session in seconds 
            public ushort m_sessionDuration;          // Session duration in seconds 
            public byte m_pitSpeedLimit;             // Pit speed limit in kilometres per hour 
            public byte m_gamePaused;                // Whether the game is paused
            public byte m_isSpectating;              // Whether the player is spectating
            public byte m_spectatorCarIndex;         // Index of the car being spectated 
            public byte m_sliProNativeSupport;       // SLI Pro support, 0 = inactive, 1 = active
            /// <summary>
            /// Only the first m_numMarshalZones of the 21 zone fields carry data. The remainder
            /// still occupy their bytes and must stay declared so that m_safetyCarStatus lands at
            /// offset 145.
            /// </summary>
            public byte m_numMarshalZones;           // Number of marshal zones to follow
            /// <summary>
            /// Written as 21 separate fields for the same blittability reason as the per-car
            /// entries. Zone n starts at 40 + (n-1)*5.
            /// </summary>
            public MarshalZone m_marshalZones1;
            public MarshalZone m_marshalZones2;
            public MarshalZone m_marshalZones3;
            public MarshalZone m_marshalZones4;
            public MarshalZone m_marshalZones5;
            public MarshalZone m_marshalZones6;
            public MarshalZone m_marshalZones7;
            public MarshalZone m_marshalZones8;
            public MarshalZone m_marshalZones9;
            public MarshalZone m_marshalZones10;
            public MarshalZone m_marshalZones11;
            public MarshalZone m_marshalZones12;
            public MarshalZone m_marshalZones13;
            public MarshalZone m_marshalZones14;
            public MarshalZone m_marshalZones15;
            public MarshalZone m_marshalZones16;
            public MarshalZone m_marshalZones17;
            public MarshalZone m_marshalZones18;
            public MarshalZone m_marshalZones19;
            public MarshalZone m_marshalZones20;
            public MarshalZone m_marshalZones21;
            /// <summary>
            /// Comes after all 21 zones, whatever m_numMarshalZones says. The count does not move
            /// this offset.
            /// </summary>
            public byte m_safetyCarStatus;           // 0 = no safety car, 1 = full safety car, 2 = virtual safety car 
            public byte m_networkGame;               // 0 = offline, 1 = online 
        };

        /// <summary>
        /// 5 bytes: a float and an sbyte, with no padding between zones because of Pack = 1.
        /// </summary>
        [StructLayout(layoutKind: LayoutKind.Sequential, Pack = 1)]
        public struct MarshalZone
        {
            public float m_zoneStart;   // Fraction (0..1) of way through the lap the marshal zone starts 
            /// <summary>
            /// Signed so that -1 (invalid/unknown) is representable.
            /// </summary>
            public sbyte m_zoneFlag;     // -1 = invalid/unknown, 0 = none, 1 = green, 2 = blue, 3 = yellow, 4 = red 
        };




        /* 
        [Packet ID 2]

        The lap data packet gives details of all the cars in the session.
        */
        [StructLayout(layoutKind: LayoutKind.Sequential, Pack = 1)]
        public struct PacketLapData
        {
            /// <summary>
            /// PacketLapData totals 21 + 20*41 = 841 bytes.
            /// </summary>
            public PacketHeader m_header;            // Header

            public LapData m_lapData1;
            public LapData m_lapData2;
            public LapData m_lapData3;
            public LapData m_lapData4;
            public LapData m_lapData5;
            public LapData m_lapData6;
            public LapData m_lapData7;
            public LapData m_lapData8;
            public LapData m_lapData9;
            public LapData m_lapData10;
            public LapData m_lapData11;
            public LapData m_lapData12;
            public LapData m_lapData13;
            public LapData m_lapData14;
            public LapData m_lapData15;
            public LapData m_lapData16;
            public LapData m_lapData17;
            public LapData m_lapData18;
            public LapData m_lapData19;
            public LapData m_lapData20; 
        }

        /// <summary>
        /// 41 bytes: eight floats (32) followed by nine bytes.
        /// </summary>
        [StructLayout(layoutKind: LayoutKind.Sequential, Pack = 1)]
        public struct LapData
        {
            public float m_lastLapTime;              // Last lap time in seconds 
            public float m_currentLapTime;           // Current time around the lap in seconds
            public float m_bestLapTime;              // Best lap time of the session in seconds 
            public float m_sector1Time;              // Sector 1 time in seconds
            public float m_sector2Time;              // Sector 2 time in seconds
            /// <summary>
            /// May be negative before the car crosses the line. Do not treat it as an unsigned
            /// distance or clamp it without a reason.
            /// </summary>
            public float m_lapDistance;              // Distance vehicle is around current lap in metres – could
                                                       //  be negative if line hasn’t been crossed yet
            public float m_totalDistance;            // Total distance travelled in session in metres – could
                                                       //  be negative if line hasn’t been crossed yet
            public float m_safetyCarDelta;           // Delta in seconds for safety car
            /// <summary>
            /// One byte per value. This and the following status fields are codes listed in their
            /// comments, not counts.
            /// </summary>
            public byte m_carPosition;               // Car race position 
            public byte m_currentLapNum;             // Current lap number name - as displayed on dashboard
            public byte m_pitStatus;                 // 0 = none, 1 = pitting, 2 = in pit area 
            public byte m_sector;                    // What sector are we currently in 0 = sector1, 1 = sector2, 2 = sector3 
            public byte m_currentLapInvalid;         // Current lap invalid - 0 = valid, 1 = invalid 
            public byte m_penalties;                 // Accumulated time penalties in seconds to be added 
            public byte m_gridPosition;              // Grid position the vehicle started the race in
            public byte m_driverStatus;              // Status of driver - 0 = in garage, 1 = flying lap
                                                       //                    2 = in lap, 3 = out lap, 4 = on track
            public byte m_resultStatus;              // Result status - 0 = invalid, 1 = inactive, 2 = active
                                                       //                 3 = finished, 4 = disqualified, 5 = not classified
                                                       //                 6 = retired
        };



        /*[Packet ID 3]
        
        This packet gives details of events that happen during the course of a session.
        */
        [StructLayout(layoutKind: LayoutKind.Sequential, Pack = 1)]
        public struct EventData
        {
            /// <summary>
            /// Unlike the other packets, this struct uses ByValArray byte[] fields, so it is not
            /// blittable. It must be read through Marshal (e.g. PtrToStructure), which allocates
            /// the two arrays.
            /// </summary>
            public PacketHeader m_header;                // Header

            /// <summary>
            /// SizeConst fixes how many bytes the marshaller copies into the array. A different
            /// array length on write would not match this layout.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] m_eventStringCode;// 4 byte array of chars is the event name
            // Event details - should be interpreted differently
            // for each type
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public byte[] m_eventDetails;
        }

        /*
        [Packet ID 4]
        This is a list of participants in the race. 
        If the vehicle is controlled by AI, then the name will be the driver name. 
        If this is a multiplayer game, the names will be the Steam Id on PC, or the LAN name if appropriate.

        N.B. on Xbox One, the names will always be the driver name
        */

        [StructLayout(layoutKind: LayoutKind.Sequential, Pack = 1)]
        public struct PacketParticipantData
        {
            /// <summary>
            /// PacketParticipantData totals 21 + 1 + 20*53 = 1082 bytes.
            /// </summary>
            public PacketHeader m_header;                 // Header

            /// <summary>
            /// Only this many participant entries are meaningful. All 20 are always present in the
            /// layout.
            /// </summary>
            public byte m_numActiveCars;              // Number of active cars in the data – should match number of
                                                        // cars on HUD

            public ParticipantData m_participants1;
            /// <summary>
            /// Participant entry n starts at 22 + (n-1)*53, because of the one-byte count before
            /// the first entry.
            /// </summary>
            public ParticipantData m_participants2;
            public ParticipantData m_participants3;
            public ParticipantData m_participants4;
            public ParticipantData m_participants5;
            public ParticipantData m_participants6;
            public ParticipantData m_participants7;
            public ParticipantData m_participants8;
            public ParticipantData m_participants9;
            public ParticipantData m_participants10;
            public ParticipantData m_participants11;
            public ParticipantData m_participants12;
            public ParticipantData m_participants13;
            public ParticipantData m_participants14;
            public ParticipantData m_participants15;
            public ParticipantData m_participants16;
            public ParticipantData m_participants17;
            public ParticipantData m_participants18;
            public ParticipantData m_participants19;
            public ParticipantData m_participants20;

        };

        /// <summary>
        /// 53 bytes: five one-byte fields plus the 48 name bytes.
        /// </summary>
        [StructLayout(layoutKind: LayoutKind.Sequential, Pack = 1)]
        public struct ParticipantData
        {
            public byte m_aiControlled;               // Whether the vehicle is AI (1) or Human (0) controlled
            public byte m_driverId;                   // Driver id - see appendix
            public byte m_teamId;                     // Team id - see appendix
            public byte m_raceNumber;                 // Race number of the car
            public byte m_nationality;                // Nationality of the driver

            /// <summary>
            /// Embedded by value, so the 48 bytes lie inline at offset 5 of each participant entry.
            /// </summary>
            public m_48Bytes m_name_bytes; //bytes of ascii not zero terminated if name is 48 long

        }

        /*[Packet ID 5]

        This packet details the car setups for each vehicle in the session. 
        Note that in multiplayer games, other player cars will appear as blank, you will only be able to see your car setup - 
        and that is the only player in single player games.
        */
        [StructLayout(layoutKind: LayoutKind.Sequential, Pack = 1)]
        public struct PacketCarSetupData
        {
            /// <summary>
            /// PacketCarSetupData totals 21 + 20*41 = 841 bytes. The same size as PacketLapData, so
            /// only m_packetId tells the two apart.
            /// </summary>
            public PacketHeader m_header;                // Header

            public CarSetupData m_carSetups1;
            public CarSetupData m_carSetups2;
            public CarSetupData m_carSetups3;
            public CarSetupData m_carSetups4;
            public CarSetupData m_carSetups5;
            public CarSetupData m_carSetups6;
            public CarSetupData m_carSetups7;
            public CarSetupData m_carSetups8;
            public CarSetupData m_carSetups9;
            public CarSetupData m_carSetups10;
            public CarSetupData m_carSetups11;
            public CarSetupData m_carSetups12;
            public CarSetupData m_carSetups13;
            public CarSetupData m_carSetups14;
            public CarSetupData m_carSetups15;
            public CarSetupData m_carSetups16;
            public CarSetupData m_carSetups17;
            public CarSetupData m_carSetups18;
            public CarSetupData m_carSetups19;
            public CarSetupData m_carSetups20;
        }

        /// <summary>
        /// 41 bytes. In multiplayer, entries for other players' cars are blank, so zero values here
        /// do not mean a real setup.
        /// </summary>
        [StructLayout(layoutKind: LayoutKind.Sequential, Pack = 1)]
        public struct CarSetupData
        {
            public byte m_frontWing;                 // Front wing aero
            public byte m_rearWing;                  // Rear wing aero
            public byte m_Differential_onThrottle;   // Differential adjustment on throttle (percentage)
            public byte m_Differential_offThrottle;  // Differential adjustment off throttle (percentage)
            /// <summary>
            /// The floats sit at unaligned offsets (4, 8, 12, 16) because Pack = 1 inserts no
            /// padding after the four bytes above.
            /// </summary>
            public float m_frontCamber;              // Front camber angle (suspension geometry) 
            public float m_rearCamber;               // Rear camber angle (suspension geometry) 
            public float m_frontToe;                 // Front toe angle (suspension geometry) 
            public float m_rearToe;                  // Rear toe angle (suspension geometry) 
            public byte m_frontSuspension;           // Front suspension 	
            public byte m_rearSuspension;            // Rear suspension 	
            public byte m_frontAntiRollBar;          // Front anti-roll bar 
            public byte m_rearAntiRollBar;           // Rear anti-roll bar 
            public byte m_frontSuspensionHeight;     // Front ride height 
            public byte m_rearSuspensionHeight;      // Rear ride height 
            public byte m_brakePressure;             // Brake pressure (percentage) 
            public byte m_brakeBias;                 // Brake bias (percentage) 
            public float m_frontTyrePressure;        // Front tyre pressure (PSI) 
            public float m_rearTyrePressure;         // Rear tyre pressure (PSI) 
            public byte m_ballast;                   // Ballast 
            public float m_fuelLoad;                 // Fuel load 			
        }


        /*[Packet ID 6]This packet details telemetry for all the cars in the race.  
         * It details various values that would be recorded on the car such as speed, throttle application, 
         * DRS etc.Note that this packet will only be sent at the rate specified in the menus.
        */
        [StructLayout(layoutKind: LayoutKind.Sequential, Pack = 1)]
        public struct PacketCarTelemetryData
        {
            /// <summary>
            /// PacketCarTelemetryData totals 21 + 20*53 + 4 = 1085 bytes.
            /// </summary>
            public PacketHeader m_header;                          // Header

            public CarTelemetryData m_carTelemetryData1;
            public CarTelemetryData m_carTelemetryData2;
            public CarTelemetryData m_carTelemetryData3;
            public CarTelemetryData m_carTelemetryData4;
            public CarTelemetryData m_carTelemetryData5;
            public CarTelemetryData m_carTelemetryData6;
            public CarTelemetryData m_carTelemetryData7;
            public CarTelemetryData m_carTelemetryData8;
            public CarTelemetryData m_carTelemetryData9;
            public CarTelemetryData m_carTelemetryData10;
            public CarTelemetryData m_carTelemetryData11;
            public CarTelemetryData m_carTelemetryData12;
            public CarTelemetryData m_carTelemetryData13;
            public CarTelemetryData m_carTelemetryData14;
            public CarTelemetryData m_carTelemetryData15;
            public CarTelemetryData m_carTelemetryData16;
            public CarTelemetryData m_carTelemetryData17;
            public CarTelemetryData m_carTelemetryData18;
            public CarTelemetryData m_carTelemetryData19;
            public CarTelemetryData m_carTelemetryData20;

            /// <summary>
            /// Test single bits with a mask: (m_buttonStatus &amp; 2) != 0 means TRIANGLE is
            /// pressed. A value of 6 (0b110) means TRIANGLE and CIRCLE together.
            /// </summary>
            public uint m_buttonStatus;//bit flagged, 0b00000001=CROSS,2=TRIANGLE,4=CIRCLE
        }

        /// <summary>
        /// 53 bytes: 11 single-byte and ushort fields (11), 13 ushort temperatures (26) and four
        /// floats (16).
        /// </summary>
        [StructLayout(layoutKind: LayoutKind.Sequential, Pack = 1)]
        public struct CarTelemetryData
        {
            public ushort m_speed;                     // Speed of car in kilometres per hour
            public byte m_throttle;                  // Amount of throttle applied
            public sbyte m_steer;                    // Steering, full lock left to full lock right
            public byte m_brake;                     // Amount of brake applied
            public byte m_clutch;                    // Amount of clutch applied (0 to 100)
            /// <summary>
            /// Signed because reverse is -1. A byte would read reverse as 255.
            /// </summary>
            public sbyte m_gear;                      // Gear selected (1-8, N=0, R=-1)
            public ushort m_engineRPM;                  // Engine RPM
            public byte m_drs;                       // 0 = off, 1 = on
            public byte m_revLightsPercent;          // Rev lights indicator (percentage)
            /// <summary>
            /// Per-wheel fields follow the RL, RR, FL, FR order. Keep that order if any are added
            /// or moved.
            /// </summary>
            public ushort m_brakesTemperatureRL;        // Brakes temperature (celsius)
            public ushort m_brakesTemperatureRR;     // Brakes temperature (celsius)
            public ushort m_brakesTemperatureFL;     // Brakes temperature (celsius)
            public ushort m_brakesTemperatureFR;        // Brakes temperature (celsius)
            public ushort m_tyresSurfaceTemperatureRL;// Tyres surface temperature (celsius)
            public ushort m_tyresSurfaceTemperatureRR;// Tyres surface temperature (celsius)
            public ushort m_tyresSurfaceTemperatureFL;// Tyres surface temperature (celsius)
            public ushort m_tyresSurfaceTemperatureFR;// Tyres surface temperature (celsius)
            public ushort m_tyresInnerTemperatureRL;    // Tyres inner temperature (celsius)
            public ushort m_tyresInnerTemperatureRR; // Tyres inner temperature (celsius)
            public ushort m_tyresInnerTemperatureFL; // Tyres inner temperature (celsius)
            public ushort m_tyresInnerTemperatureFR;    // Tyres inner temperature (celsius)
            public ushort m_engineTemperature;          // Engine temperature (celsius)
            public float m_tyresPressureRL;            // Tyres pressure (PSI)
            public float m_tyresPressureRR;            // Tyres pressure (PSI)
            public float m_tyresPressureFL;            // Tyres pressure (PSI)
            public float m_tyresPressureFR;            // Tyres pressure (PSI)
        }




        /*
        [Packet ID 7]This packet details car statuses for all the cars in the race.  
        It includes values such as the damage readings on the car.
        Note that this packet will only be sent at the rate specified in the menus.
        */

        [StructLayout(layoutKind: LayoutKind.Sequential, Pack = 1)]//F1 2018 game outputs data about the status of the car. 
        public struct PacketCarStatusData
        {
            /// <summary>
            /// PacketCarStatusData totals 21 + 20*52 = 1061 bytes.
            /// </summary>
            public PacketHeader m_header;             // Header                                           
            public CarStatusData m_carStatusData1;
            public CarStatusData m_carStatusData2;
            public CarStatusData m_carStatusData3;
            public CarStatusData m_carStatusData4;
            public CarStatusData m_carStatusData5;
            public CarStatusData m_carStatusData6;
            public CarStatusData m_carStatusData7;
            public CarStatusData m_carStatusData8;
            public CarStatusData m_carStatusData9;
            public CarStatusData m_carStatusData10;
            public CarStatusData m_carStatusData11;
            public CarStatusData m_carStatusData12;
            public CarStatusData m_carStatusData13;
            public CarStatusData m_carStatusData14;
            public CarStatusData m_carStatusData15;
            public CarStatusData m_carStatusData16;
            public CarStatusData m_carStatusData17;
            public CarStatusData m_carStatusData18;
            public CarStatusData m_carStatusData19;
            public CarStatusData m_carStatusData20;
        }

        /// <summary>
        /// 52 bytes per car. Its floats also sit at unaligned offsets because of Pack = 1.
        /// </summary>
        [StructLayout(layoutKind: LayoutKind.Sequential, Pack = 1)]
        public struct CarStatusData
        {
            public byte m_tractionControl;             // 0 (off) - 2 (high)
            public byte m_antiLockBrakes;              // 0 (off) - 1 (on)
            public byte m_fuelMix;                     // Fuel mix - 0 = lean, 1 = standard, 2 = rich, 3 = max
            public byte m_frontBrakeBias;              // Front brake bias (percentage)
            public byte m_pitLimiterStatus;            // Pit limiter status - 0 = off, 1 = on
            public float m_fuelintank;                  // Current fuel mass ie 54.7 or 0.0
            public float m_fuelCapacity;                // Fuel capacity of car is 110.0
            public ushort m_maxRPM;                       // Cars max RPM, point of no return ie 15000
            public ushort m_idleRPM;                      // Cars idle RPM is 4000
            public byte m_maxGears;                    // Maximum number of gears
            public byte m_drsAllowed;                  // 0 = not allowed, 1 = allowed, -1 = unknown

            // Tyre wear
            public byte m_tyresWearRL;                 // Tyre wear (percentage)
            /// <summary>
            /// Wheel order continues RL, RR, FL, FR, matching the other per-wheel groups.
            /// </summary>
            public byte m_tyresWearRR;                 // Tyre wear (percentage)
            public byte m_tyresWearFL;                 // Tyre wear (percentage)
            public byte m_tyresWearFR;                 // Tyre wear (percentage)
            public byte m_tyreCompound;                // Modern - 0 = hyper soft, 1 = ultra soft,
                                                         // 2 = super soft, 3 = soft, 4 = medium, 5 = hard
                                                         // 6 = super hard, 7 = inter, 8 = wet
                                                         // Classic - 0-6 = dry, 7-8 = wet
                                                         // F2 – 1 = dry,   7-8 = wet
            // Damage values
            public byte m_tyresDamageRL;               // Tyre damage (percentage)
            public byte m_tyresDamageRR;               // Tyre damage (percentage)
            public byte m_tyresDamageFL;               // Tyre damage (percentage)
            public byte m_tyresDamageFR;               // Tyre damage (percentage)
            public byte m_frontLeftWingDamage;         // Front left wing damage (percentage)
            public byte m_frontRightWingDamage;        // Front right wing damage (percentage)
            public byte m_rearWingDamage;              // Rear wing damage (percentage)
            public byte m_engineDamage;                // Engine damage (percentage)
            public byte m_gearBoxDamage;               // Gear box damage (percentage)
            public byte m_exhaustDamage;               // Exhaust damage (percentage)
           
            // FIA flags
            public sbyte m_vehicleFiaFlags;            // none = 0, 1 = red, 2 = blue, 3 = yellow, 4 = green
                                                       // 5 = chequered, 6 = double red, 7 = double blue
                                                       // 8 = double yellow, 9 = orange
            // ERS data
            public float m_ersStoreEnergy;              // ERS energy store present in Joules
            /// <summary>
            /// A one-byte code between two floats. The float that follows starts at an odd offset
            /// within the entry.
            /// </summary>
            public byte m_ersDeployMode;               // ERS deployment mode: none = 0, medium = 1,overtake = 2, hotlap = 3
            public float m_ersHarvestedThisLapMGUK;     // ERS kinetic energy harvested this lap present in Joules
            public float m_ersHarvestedThisLapMGUH;     // ERS heat energy harvested this lap present in Joules
            public float m_ersDeployedThisLap;          // ERS energy deployed this lap present in Joules
        }

    }
}
