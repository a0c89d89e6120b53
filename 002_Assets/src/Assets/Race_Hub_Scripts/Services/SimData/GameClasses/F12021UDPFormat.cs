using Race_Hub_Scripts.Services.Helpers;
using System;
using System.Runtime.InteropServices;
using System.Text;
using UnityEngine;

namespace Assets.Race_Hub_Scripts.Services.SimData.GameClasses
{
    public class F12021UDPFormat
    {
        /// <summary>
        /// The type of the packet sent over UDP
        /// </summary>
        public enum PacketType : byte
        {
            /// <summary>
            /// Contains all motion data for player car.Frequency:	Rate as specified in menus
            /// Size:	1343 bytes
            /// 
            /// This packet details the motion of the player's car during the session.
            /// Note: From 2019 this also contains the car data information
            ///  CarMotionData carMotionData[22]; // Data for all cars on track
            ///  Extra player car ONLY data
            ///  float m_suspensionPosition[4]; // Note: All wheel arrays have the following order:
            ///  float m_suspensionVelocity[4]; // RL, RR, FL, FR
            ///  float m_suspensionAcceleration[4]; // RL, RR, FL, FR
            ///  float m_wheelSpeed[4]; // Speed of each wheel
            ///  float m_wheelSlip[4]; // Slip ratio for each wheel
            ///  float m_localVelocityX; // Velocity in local space
            ///  float m_localVelocityY; // Velocity in local space
            ///  float m_localVelocityZ; // Velocity in local space
            ///  float m_angularVelocityX; // Angular velocity x-component
            ///  float m_angularVelocityY; // Angular velocity y-component
            ///  float m_angularVelocityZ; // Angular velocity z-component
            ///  float m_angularAccelerationX; // Angular velocity x-component
            ///  float m_angularAccelerationY; // Angular velocity y-component
            ///  float m_angularAccelerationZ; // Angular velocity z-component
            ///  float m_frontWheelsAngle; // Current front wheels angle in radians
            /// </summary>
            Motion = 0,

            /// <summary>
            /// Data about the session — track, time left
            /// Frequency: 2 per second
            /// Size: 149 bytes
            /// </summary>
            Session = 1,

            /// <summary>
            /// Data about all the lap times of cars in the session
            /// Frequency: Rate as specified in menus
            /// Size: 841 bytes
            /// </summary>
            Lap_Data = 2,

            /// <summary>
            /// Various notable events that happen during a session
            /// Frequency: When the event occurs
            /// Size: 32 bytes
            /// </summary>
            Event = 3,

            /// <summary>
            /// List of participants in the session, mostly relevant for multiplayer
            /// Frequency: Every 5 seconds
            /// Size: 1104 bytes
            /// m_numCars:	Number of cars in the data	uint8
            /// m_aiControlled:	Whether the vehicle is AI (1) or Human (0) controlled
            /// m_driverId:	Driver id - see appendix	uint8
            /// m_networkId:	Network id – unique identifier for network players	uint8
            /// m_teamId:	Team id - see appendix	uint8
            /// m_myTeam:	My team flag – 1 = My Team, 0 = otherwise	uint8
            /// m_raceNumber:	Race number of the car	uint8
            /// m_nationality:	Nationality of the driver	uint8
            /// m_name:	Name of participant in UTF-8 format – null terminated
            /// Will be truncated with … (U+2026) if too long	char[48]
            /// m_yourTelemetry:	The player's UDP setting, 0 = restricted, 1 = public	uint8
            /// </summary>
            Participants = 4,

            /// <summary>
            /// Packet detailing car setups for cars in the race
            /// Frequency: 2 per second
            /// Size: 1133 bytes
            /// </summary>
            Car_Setups = 5,
                        /// <summary>
            /// Extra player car ONLY data
            /// uint8	m_mfdPanelIndex	Index of MFD panel open - 255 = MFD closed
            /// Single player, race – 0 = Car setup, 1 = Pits
            ///  2 = Damage, 3 = Engine, 4 = Temperatures
            ///  May vary depending on game mode
            /// uint8	m_mfdPanelIndexSecondaryPlayer	See above
            /// int8	m_suggestedGear	Suggested gear for the player (1-8)
            /// 0 if no gear suggested<br/>
            /// 
            /// Telemetry
            /// Frequency: Rate as specified in menus
            /// Size: 1347 bytes
            /// The most frequently updated data, used for gauges and HUDs.
            /// </summary>
            Car_Telemetry = 6,

            /// <summary>
            /// Extra player car ONLY data
            /// This packet details car statuses for all the cars in the race.
            /// It includes values such as the damage readings on the car.
            /// Frequency: Rate as specified in menus
            /// Size: 1143 bytes
            /// </summary>
            Car_Status = 7,

            /// <summary>
            /// Final classification confirmation at the end 
            /// of a race
            /// This packet details the final classification at the end 
            /// of the race, and the data will match with the
            /// post race results screen.This is especially 
            /// useful for multiplayer games where it is not 
            /// always possible to send lap times on the final
            /// frame because of network delay.
            /// m_position	Finishing position	uint8
            /// m_numLaps	Number of laps completed	uint8
            /// m_gridPosition	Grid position of the car	uint8
            /// m_points	Number of points scored	uint8
            /// m_numPitStops	Number of pit stops made	uint8
            /// m_resultStatus	Result status - 0 = invalid,
            /// 1 = inactive, 2 = active
            /// 3 = finished, 4 = disqualified	uint8
            /// 5 = not classified, 6 = retired
            /// m_bestLapTimeInMS	Best lap time of the session in milliseconds	uint32
            /// m_totalRaceTime	Total race time in seconds without penalties	double
            /// m_penaltiesTime	Total penalties accumulated in seconds	uint8
            /// m_numPenalties	Number of penalties applied to this driver	uint8
            /// m_numTyreStints	Number of tyres stints in the race	uint8
            /// m_tyreStintsActual[8]	Actual tyres used by this driver	uint8[8]
            /// m_tyreStintsVisual[8]	Visual tyres used by this driver	uint8[8]
            /// 
            /// Frequency: Once at the end of a race
            /// Size: 839 bytes
            /// </summary>
            Final_Classification = 8,

            /// <summary>
            /// Information about players in a multiplayer lobby
            /// This packet details the players currently in a 
            /// multiplayer lobby. It details each player’s selected car, any AI involved in the game and also the ready status of each of the participants.
            /// Frequency: Two every second when in the lobby
            /// Size: 1169 bytes
            /// </summary>
            Lobby_Info = 9,

            /// <summary>
            /// Extra player car ONLY data
            /// This packet details car damage parameters for all
            /// the cars in the race.
            /// Frequency: 10 per second
            /// Size: 953 bytes
            /// </summary>
            Car_Damage = 10,

            /// <summary>
            /// This packet contains lap times and tyre usage for the session. 
            /// This packet works slightly differently to other 
            /// packets. To reduce CPU and bandwidth, each packet relates to a specific vehicle and is sent every 1/20 s, and the vehicle being sent is cycled through.Therefore in a 20 car race you should receive an update for each vehicle at least once per second.
            /// Note that at the end of the race, after the final classification 
            /// packet has been sent, a final bulk update of all
            /// the session histories is sent, this is because lap 
            /// times are often set after the final classification 
            /// packet is sent.
            /// The data for the active tyre is the last entry for each 
            /// of the m_tyreStintsHistoryData[8] and m_
            /// tyreStintsVisualData[8] arrays.
            /// Frequency: 20 per second but cycling through cars
            /// Size: 1460 bytes
            /// </summary>
            Session_History = 11
        }

        /// <summary>
        /// Event Code Definitions
        /// </summary>
        public class EventDataDetails
        {

            /// <summary>
            /// A single uint of 4 bytes. Test m_buttonStatus against ButtonFlag values with a
            /// bitwise AND.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            public struct Buttons
            {
                public uint m_buttonStatus;       // Bit flags specifying which buttons are being pressed
                // currently - see appendices
            }

            /// <summary>
            /// One byte, the vehicle index; the remaining 7 detail bytes are not read.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            public struct DriveThroughServed
            {
                public byte vehicleIdx;           // Vehicle index of the vehicle serving drive through
            }

            /// <summary>
            /// These numbers belong to this program, not the wire. The packet carries four-letter
            /// codes, which ToEventDataNew maps by string, so renumbering here does not change
            /// parsing. Numbering starts at 1, so default(EventTypeEnum) is 0, which is not a named
            /// member. Unknown comes out as 18.
            /// </summary>
            public enum EventTypeEnum
            {
                SessionStarted = 1,
                SessionEnded,
                FastestLap,
                Retirement,
                DRSenabled,
                DRSdisabled,
                TeamMateInPits,
                ChequeredFlag,
                RaceWinner,
                Penalty,
                SpeedTrap,
                StartLIghts,
                LightsOut,
                DriveThroughServed,
                StopGoServed,
                Flashback,
                Buttons,

                /// <summary>
                /// Assigned by ToEventDataNew to any code outside its case list.
                /// </summary>
                Unknown,
            }

            /// <summary>
            /// Pack = 1 puts lapTime at byte offset 1, straight after vehicleIdx, giving 5 bytes in
            /// all. Without it, the float would be aligned to offset 4 and would read the wrong
            /// detail bytes.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            public struct FastestLap
            {
                public byte vehicleIdx;           // Vehicle index of car achieving fastest lap
                public float lapTime;             // Lap time is in seconds
            }

            /// <summary>
            /// 4 + 4 = 8 bytes, the largest details struct. It uses the whole of m_eventDetails.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            public struct Flashback
            {
                public uint flashbackFrameIdentifier;    // Frame identifier flashed back to
                public float flashbackSessionTime;        // Session time flashed back to
            }

            /// <summary>
            /// Seven one-byte fields read in declaration order from the 8 detail bytes. Reordering
            /// them changes which byte each field gets. penaltyType is matched against PenaltyType
            /// and infringementType against InfringementMeasning, both by position.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            public struct Penalty
            {
                public byte penaltyType;   // Penalty type – see Appendices
                public byte infringementType; // Infringement type – see Appendices
                public byte vehicleIdx;        // Vehicle index of the car the penalty is applied to
                public byte otherVehicleIdx;   // Vehicle index of the other car involved
                public byte time;              // Time gained, or time spent doing action in seconds
                public byte lapNum;            // Lap the penalty occurred on
                public byte placesGained;      // Number of places gained by this
            }

            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            public struct RaceWinner
            {
                public byte vehicleIdx;           // Vehicle index of the race winner
            }

            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            public struct Retirement
            {
                public byte vehicleIdx; // Vehicle index of the retiring car
            }

            /// <summary>
            /// Layout under Pack = 1: vehicleIdx at 0, speed at 1..4, overallFastestInSession at 5,
            /// driverFastestInSession at 6. That is 7 of the 8 detail bytes.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            public struct SpeedTrap
            {
                public byte vehicleIdx;         // Vehicle index of the vehicle triggering speed trap
                public float speed;				// Top speed achieved in kilometres per hour
                public byte overallFastestInSession;  // Overall fastest speed in session = 1, otherwise 0
                public byte driverFastestInSession; // Fastest speed for driver in session = 1, otherwise 0
            }

            /// <summary>
            /// One byte, the light count; the remaining 7 detail bytes are not read.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            public struct StartLIghts
            {
                public byte numLights; // Number of lights showing
            }

            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            public struct StopGoServed
            {
                public byte vehicleIdx;           // Vehicle index of the vehicle serving stop go
            }

            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            public struct TeamMateInPits
            {
                public byte vehicleIdx; // Vehicle index of team mate
            }
        }
        /// <summary>
        /// Decoded form of an event packet. The runtime type of m_eventObject depends on eventType:
        /// FastestLap holds EventDataDetails.FastestLap, Penalty holds EventDataDetails.Penalty,
        /// and so on, matching the switch in ToEventDataNew. It is null for events without details.
        /// </summary>
        public class EventDataNew
        {
            public PacketHeader m_header;               // Header
            public EventDataDetails.EventTypeEnum eventType;	//The type of event
            /// <summary>
            /// Held as object, so a reader must cast back to the exact EventDataDetails struct
            /// chosen for this eventType. A cast to any other struct fails at run time.
            /// </summary>
            public object m_eventObject;				//The object being passed with the event
        }

        /// <summary>
        /// Converts a raw event packet into EventDataNew by matching its four-byte code. The header
        /// is copied unchanged. For codes that carry details, the matching EventDataDetails struct
        /// is built from m_eventDetails by ByteCaster.GetStructure and stored in m_eventObject. For
        /// SSTA, SEND, DRSE, DRSD, CHQF, LGOT and unknown codes, m_eventObject stays null.
        /// </summary>
        public static EventDataNew ToEventDataNew(EventData eventData)
        {
            EventDataNew eventDataNew = new EventDataNew
            {
                m_header = eventData.m_header
            };

            // The code is decoded from all four bytes and compared exactly and case-sensitively.
            // Any other byte pattern falls through to Unknown. A null m_eventStringCode makes
            // Encoding.UTF8.GetString throw ArgumentNullException before the switch is reached.
            switch (Encoding.UTF8.GetString(eventData.m_eventStringCode))
            {
                case "SSTA":
                    eventDataNew.eventType = EventDataDetails.EventTypeEnum.SessionStarted;
                    break;
                case "SEND":
                    eventDataNew.eventType = EventDataDetails.EventTypeEnum.SessionEnded;
                    break;
                case "FTLP":
                    eventDataNew.eventType = EventDataDetails.EventTypeEnum.FastestLap;
                    // Every details struct read in this switch must fit in the 8 bytes of
                    // m_eventDetails. With Pack = 1: FastestLap 5, Penalty 7, SpeedTrap 7,
                    // Flashback 8, Buttons 4, and each single-index struct 1. Any bytes past the
                    // struct's size are ignored.
                    eventDataNew.m_eventObject = ByteCaster.GetStructure<EventDataDetails.FastestLap>(eventData.m_eventDetails);
                    break;
                case "RTMT":
                    eventDataNew.eventType = EventDataDetails.EventTypeEnum.Retirement;
                    eventDataNew.m_eventObject = ByteCaster.GetStructure<EventDataDetails.Retirement>(eventData.m_eventDetails);
                    break;
                case "DRSE":
                    eventDataNew.eventType = EventDataDetails.EventTypeEnum.DRSenabled;
                    break;
                case "DRSD":
                    eventDataNew.eventType = EventDataDetails.EventTypeEnum.DRSdisabled;
                    break;
                case "TMPT":
                    eventDataNew.eventType = EventDataDetails.EventTypeEnum.TeamMateInPits;
                    eventDataNew.m_eventObject = ByteCaster.GetStructure<EventDataDetails.TeamMateInPits>(eventData.m_eventDetails);
                    break;
                case "CHQF":
                    eventDataNew.eventType = EventDataDetails.EventTypeEnum.ChequeredFlag;
                    break;
                case "RCWN":
                    eventDataNew.eventType = EventDataDetails.EventTypeEnum.RaceWinner;
                    eventDataNew.m_eventObject = ByteCaster.GetStructure<EventDataDetails.RaceWinner>(eventData.m_eventDetails);
                    break;
                case "PENA":
                    eventDataNew.eventType = EventDataDetails.EventTypeEnum.Penalty;
                    eventDataNew.m_eventObject = ByteCaster.GetStructure<EventDataDetails.Penalty>(eventData.m_eventDetails);
                    break;
                case "SPTP":
                    eventDataNew.eventType = EventDataDetails.EventTypeEnum.SpeedTrap;
                    eventDataNew.m_eventObject = ByteCaster.GetStructure<EventDataDetails.SpeedTrap>(eventData.m_eventDetails);
                    break;
                case "STLG":
                    eventDataNew.eventType = EventDataDetails.EventTypeEnum.StartLIghts;
                    eventDataNew.m_eventObject = ByteCaster.GetStructure<EventDataDetails.StartLIghts>(eventData.m_eventDetails);
                    break;
                case "LGOT":
                    eventDataNew.eventType = EventDataDetails.EventTypeEnum.LightsOut;
                    break;
                case "DTSV":
                    eventDataNew.eventType = EventDataDetails.EventTypeEnum.DriveThroughServed;
                    eventDataNew.m_eventObject = ByteCaster.GetStructure<EventDataDetails.DriveThroughServed>(eventData.m_eventDetails);
                    break;
                case "SGSV":
                    eventDataNew.eventType = EventDataDetails.EventTypeEnum.StopGoServed;
                    eventDataNew.m_eventObject = ByteCaster.GetStructure<EventDataDetails.StopGoServed>(eventData.m_eventDetails);
                    break;
                case "FLBK":
                    eventDataNew.eventType = EventDataDetails.EventTypeEnum.Flashback;
                    eventDataNew.m_eventObject = ByteCaster.GetStructure<EventDataDetails.Flashback>(eventData.m_eventDetails);
                    break;
                case "BUTN":
                    eventDataNew.eventType = EventDataDetails.EventTypeEnum.Buttons;
                    eventDataNew.m_eventObject = ByteCaster.GetStructure<EventDataDetails.Buttons>(eventData.m_eventDetails);
                    break;
                // Unknown keeps the copied header but has no details object. Unrecognised events
                // still carry session and frame identifiers, and callers must not cast
                // m_eventObject for them.
                default:
                    eventDataNew.eventType = EventDataDetails.EventTypeEnum.Unknown;
                    break;
            }

            return eventDataNew;
        }

        /// <summary>
        /// This packet details motion data for all cars in the race. It details the 
        /// position, velocity, acceleration etc of all the cars so that a HUD can be 
        /// constructed displaying any information the designer wants.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PacketMotionData
        {
            /// <summary>
            /// 24 + 22 × 60 + 30 × 4 = 1464 bytes with Pack = 1. Fields must stay in this order and
            /// keep these types, because one change shifts every later field.
            /// </summary>
            public PacketHeader m_header;     // Header

            /// <summary>
            /// Each car has its own field, so the struct contains no arrays and its layout depends
            /// on field order alone. ToPacketMotionDataNew copies these into indices 0..21 in this
            /// order.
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
            public CarMotionData m_carMotionData20;
            public CarMotionData m_carMotionData21;
            public CarMotionData m_carMotionData22;

            // Extra player car ONLY data
            public float m_suspensionPositionRL;       // Note: All wheel arrays have the following order:
            /// <summary>
            /// The player-only block comes after all 22 cars and uses four floats per quantity in
            /// RL, RR, FL, FR order. The corner is in each field name, so the converter pairs
            /// fields by name.
            /// </summary>
            public float m_suspensionPositionRR;       // RL, RR, FL, FR
            public float m_suspensionPositionFL;         
            public float m_suspensionPositionFR;         
            public float m_suspensionVelocityRL;       // RL, RR, FL, FR
            public float m_suspensionVelocityRR;         
            public float m_suspensionVelocityFL;         
            public float m_suspensionVelocityFR;         
            public float m_suspensionAccelerationRL;   // RL, RR, FL, FR
            public float m_suspensionAccelerationRR;     
            public float m_suspensionAccelerationFL;     
            public float m_suspensionAccelerationFR;     
            public float m_wheelSpeedRL;				 // Speed of each wheel
            public float m_wheelSpeedRR;                 
            public float m_wheelSpeedFL;                 
            public float m_wheelSpeedFR;                 
            public float m_wheelSlipRL;                // Slip ratio for each wheel
            public float m_wheelSlipRR;                  
            public float m_wheelSlipFL;                  
            public float m_wheelSlipFR;                  
            public float m_localVelocityX;				// Velocity in local space
            public float m_localVelocityY;				// Velocity in local space
            public float m_localVelocityZ;				// Velocity in local space
            public float m_angularVelocityX;			// Angular velocity x-component
            public float m_angularVelocityY;			// Angular velocity y-component
            public float m_angularVelocityZ;			// Angular velocity z-component
            public float m_angularAccelerationX;		// Angular velocity x-component
            public float m_angularAccelerationY;		// Angular velocity y-component
            public float m_angularAccelerationZ;		// Angular velocity z-component
            public float m_frontWheelsAngle;			// Current front wheels angle in radians
        }

        /// <summary>
        /// Array form of PacketMotionData. It has no StructLayout and holds array references, so it
        /// has no fixed byte layout.
        /// </summary>
        public class PacketMotionDataNew
        {
            public PacketHeader m_header;               // Header

            /// <summary>
            /// A fresh instance gets 22 zeroed entries from this initializer. ToPacketMotionDataNew
            /// replaces the array with its own.
            /// </summary>
            public CarMotionData[] m_carMotionData = new CarMotionData[22];		// Data for all cars on track

            // Extra player car ONLY data
            public float m_suspensionPositionRL;		// Note: All wheel arrays have the following order:
            public float m_suspensionPositionRR;		// RL, RR, FL, FR
            public float m_suspensionPositionFL;
            public float m_suspensionPositionFR;
            public float m_suspensionVelocityRL;		// RL, RR, FL, FR
            public float m_suspensionVelocityRR;
            public float m_suspensionVelocityFL;
            public float m_suspensionVelocityFR;
            public float m_suspensionAccelerationRL;	// RL, RR, FL, FR
            public float m_suspensionAccelerationRR;
            public float m_suspensionAccelerationFL;
            public float m_suspensionAccelerationFR;
            public float m_wheelSpeedRL;				// Speed of each wheel
            public float m_wheelSpeedRR;
            public float m_wheelSpeedFL;
            public float m_wheelSpeedFR;
            public float m_wheelSlipRL;					// Slip ratio for each wheel
            public float m_wheelSlipRR;
            public float m_wheelSlipFL;
            public float m_wheelSlipFR;
            public float m_localVelocityX;				// Velocity in local space
            public float m_localVelocityY;				// Velocity in local space
            public float m_localVelocityZ;				// Velocity in local space
            public float m_angularVelocityX;			// Angular velocity x-component
            public float m_angularVelocityY;			// Angular velocity y-component
            public float m_angularVelocityZ;			// Angular velocity z-component
            public float m_angularAccelerationX;		// Angular velocity x-component
            public float m_angularAccelerationY;		// Angular velocity y-component
            public float m_angularAccelerationZ;		// Angular velocity z-component
            public float m_frontWheelsAngle;			// Current front wheels angle in radians
        }

        /// <summary>
        /// Element i of the new array is m_carMotionData(i + 1); for example, index 21 is
        /// m_carMotionData22. Each element is a struct copy. A field added to both types but left
        /// out of this initializer stays 0 in the result.
        /// </summary>
        public static PacketMotionDataNew ToPacketMotionDataNew(PacketMotionData packetMotionData)
        {
            return new PacketMotionDataNew
            {
                m_header = packetMotionData.m_header,
                m_carMotionData = new CarMotionData[]
                {
                    packetMotionData.m_carMotionData1,
                    packetMotionData.m_carMotionData2,
                    packetMotionData.m_carMotionData3,
                    packetMotionData.m_carMotionData4,
                    packetMotionData.m_carMotionData5,
                    packetMotionData.m_carMotionData6,
                    packetMotionData.m_carMotionData7,
                    packetMotionData.m_carMotionData8,
                    packetMotionData.m_carMotionData9,
                    packetMotionData.m_carMotionData10,
                    packetMotionData.m_carMotionData11,
                    packetMotionData.m_carMotionData12,
                    packetMotionData.m_carMotionData13,
                    packetMotionData.m_carMotionData14,
                    packetMotionData.m_carMotionData15,
                    packetMotionData.m_carMotionData16,
                    packetMotionData.m_carMotionData17,
                    packetMotionData.m_carMotionData18,
                    packetMotionData.m_carMotionData19,
                    packetMotionData.m_carMotionData20,
                    packetMotionData.m_carMotionData21,
                    packetMotionData.m_carMotionData22
                },
                m_suspensionPositionRL = packetMotionData.m_suspensionPositionRL,
                m_suspensionPositionRR = packetMotionData.m_suspensionPositionRR,
                m_suspensionPositionFL = packetMotionData.m_suspensionPositionFL,
                m_suspensionPositionFR = packetMotionData.m_suspensionPositionFR,
                m_suspensionVelocityRL = packetMotionData.m_suspensionVelocityRL,
                m_suspensionVelocityRR = packetMotionData.m_suspensionVelocityRR,
                m_suspensionVelocityFL = packetMotionData.m_suspensionVelocityFL,
                m_suspensionVelocityFR = packetMotionData.m_suspensionVelocityFR,
                m_suspensionAccelerationRL = packetMotionData.m_suspensionAccelerationRL,
                m_suspensionAccelerationRR = packetMotionData.m_suspensionAccelerationRR,
                m_suspensionAccelerationFL = packetMotionData.m_suspensionAccelerationFL,
                m_suspensionAccelerationFR = packetMotionData.m_suspensionAccelerationFR,
                m_wheelSpeedRL = packetMotionData.m_wheelSpeedRL,
                m_wheelSpeedRR = packetMotionData.m_wheelSpeedRR,
                m_wheelSpeedFL = packetMotionData.m_wheelSpeedFL,
                m_wheelSpeedFR = packetMotionData.m_wheelSpeedFR,
                m_wheelSlipRL = packetMotionData.m_wheelSlipRL,
                m_wheelSlipRR = packetMotionData.m_wheelSlipRR,
                m_wheelSlipFL = packetMotionData.m_wheelSlipFL,
                m_wheelSlipFR = packetMotionData.m_wheelSlipFR,
                m_localVelocityX = packetMotionData.m_localVelocityX,
                m_localVelocityY = packetMotionData.m_localVelocityY,
                m_localVelocityZ = packetMotionData.m_localVelocityZ,
                m_angularVelocityX = packetMotionData.m_angularVelocityX,
                m_angularVelocityY = packetMotionData.m_angularVelocityY,
                m_angularVelocityZ = packetMotionData.m_angularVelocityZ,
                m_angularAccelerationX = packetMotionData.m_angularAccelerationX,
                m_angularAccelerationY = packetMotionData.m_angularAccelerationY,
                m_angularAccelerationZ = packetMotionData.m_angularAccelerationZ,
                m_frontWheelsAngle = packetMotionData.m_frontWheelsAngle
            };
        }

        /// <summary>
        /// The session packet includes details about the current session in progress.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SessionData
        {
            /// <summary>
            /// Total size is 625 bytes with Pack = 1: the 24-byte header, 19 bytes of scalars, 21 ×
            /// 5 marshal zones, 3 bytes, 56 × 8 forecast samples, 2 bytes, 12 bytes of link
            /// identifiers, and 12 trailing bytes.
            /// </summary>
            public PacketHeader m_header;               // Header

            public byte m_weather;                       // Weather - 0 = clear, 1 = light cloud, 2 = overcast
                                                         // 3 = light rain, 4 = heavy rain, 5 = storm
            public sbyte m_trackTemperature;             // Track temp. in degrees celsius
            /// <summary>
            /// Signed, so temperatures below zero read as negative numbers within -128..127.
            /// </summary>
            public sbyte m_airTemperature;               // Air temp. in degrees celsius
            public byte m_totalLaps;                     // Total number of laps in this race
            public ushort m_trackLength;                 // Track length in metres
            /// <summary>
            /// SessionType is byte-backed, so this is one byte on the wire and matches the numbers
            /// in the comment.
            /// </summary>
            public SessionType m_sessionType;            // 0 = unknown, 1 = P1, 2 = P2, 3 = P3, 4 = Short P
                                                         // 5 = Q1, 6 = Q2, 7 = Q3, 8 = Short Q, 9 = OSQ
                                                         // 10 = R, 11 = R2, 12 = R3, 13 = Time Trial
            public sbyte m_trackId;                      // -1 for unknown, 0-21 for tracks, see appendix
            public byte m_formula;                       // Formula, 0 = F1 Modern, 1 = F1 Classic, 2 = F2,
                                                         // 3 = F1 Generic
            public ushort m_sessionTimeLeft;             // Time left in session in seconds
            public ushort m_sessionDuration;             // Session duration in seconds
            public byte m_pitSpeedLimit;                 // Pit speed limit in kilometres per hour
            public byte m_gamePaused;                    // Whether the game is paused
            public byte m_isSpectating;                  // Whether the player is spectating
            public byte m_spectatorCarIndex;             // Index of the car being spectated
            public byte m_sliProNativeSupport;           // SLI Pro support, 0 = inactive, 1 = active
            /// <summary>
            /// Says how many of the 21 zone fields below hold data. All 21 are always present and
            /// always copied.
            /// </summary>
            public byte m_numMarshalZones;	             // Number of marshal zones to follow
            public MarshalZone m_marshalZones1;
            public MarshalZone m_marshalZones2;
            public MarshalZone m_marshalZones3;
            public MarshalZone m_marshalZones4;
            public MarshalZone m_marshalZones5;
            public MarshalZone m_marshalZones6;			// List of marshal zones – max 21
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
            public byte m_safetyCarStatus;               // 0 = no safety car, 1 = full safety car
                                                         // 2 = virtual safety car
            public byte m_networkGame;                   // 0 = offline, 1 = online
            /// <summary>
            /// Says how many of the 56 sample fields hold data. All 56 are always present and
            /// always copied.
            /// </summary>
            public byte m_numWeatherForecastSamples;
            public WeatherForecastSample m_weatherForecastSamples_1;
            public WeatherForecastSample m_weatherForecastSamples_2;
            public WeatherForecastSample m_weatherForecastSamples_3;
            public WeatherForecastSample m_weatherForecastSamples_4;
            public WeatherForecastSample m_weatherForecastSamples_5;
            public WeatherForecastSample m_weatherForecastSamples_6;
            public WeatherForecastSample m_weatherForecastSamples_7;
            public WeatherForecastSample m_weatherForecastSamples_8;
            public WeatherForecastSample m_weatherForecastSamples_9;
            public WeatherForecastSample m_weatherForecastSamples_10;
            public WeatherForecastSample m_weatherForecastSamples_11;
            public WeatherForecastSample m_weatherForecastSamples_12;
            public WeatherForecastSample m_weatherForecastSamples_13;
            public WeatherForecastSample m_weatherForecastSamples_14;
            public WeatherForecastSample m_weatherForecastSamples_15;
            public WeatherForecastSample m_weatherForecastSamples_16;
            public WeatherForecastSample m_weatherForecastSamples_17;
            public WeatherForecastSample m_weatherForecastSamples_18;
            public WeatherForecastSample m_weatherForecastSamples_19;
            public WeatherForecastSample m_weatherForecastSamples_20;
            public WeatherForecastSample m_weatherForecastSamples_21;
            public WeatherForecastSample m_weatherForecastSamples_22;
            public WeatherForecastSample m_weatherForecastSamples_23;
            public WeatherForecastSample m_weatherForecastSamples_24;
            public WeatherForecastSample m_weatherForecastSamples_25;
            public WeatherForecastSample m_weatherForecastSamples_26;
            public WeatherForecastSample m_weatherForecastSamples_27;
            public WeatherForecastSample m_weatherForecastSamples_28;
            public WeatherForecastSample m_weatherForecastSamples_29;
            public WeatherForecastSample m_weatherForecastSamples_30;
            public WeatherForecastSample m_weatherForecastSamples_31;
            public WeatherForecastSample m_weatherForecastSamples_32;
            public WeatherForecastSample m_weatherForecastSamples_33;
            public WeatherForecastSample m_weatherForecastSamples_34;
            public WeatherForecastSample m_weatherForecastSamples_35;
            public WeatherForecastSample m_weatherForecastSamples_36;
            public WeatherForecastSample m_weatherForecastSamples_37;
            public WeatherForecastSample m_weatherForecastSamples_38;
            public WeatherForecastSample m_weatherForecastSamples_39;
            public WeatherForecastSample m_weatherForecastSamples_40;
            public WeatherForecastSample m_weatherForecastSamples_41;
            public WeatherForecastSample m_weatherForecastSamples_42;
            public WeatherForecastSample m_weatherForecastSamples_43;
            public WeatherForecastSample m_weatherForecastSamples_44;
            public WeatherForecastSample m_weatherForecastSamples_45;
            public WeatherForecastSample m_weatherForecastSamples_46;
            public WeatherForecastSample m_weatherForecastSamples_47;
            public WeatherForecastSample m_weatherForecastSamples_48;
            public WeatherForecastSample m_weatherForecastSamples_49;
            public WeatherForecastSample m_weatherForecastSamples_50;
            public WeatherForecastSample m_weatherForecastSamples_51;
            public WeatherForecastSample m_weatherForecastSamples_52;
            public WeatherForecastSample m_weatherForecastSamples_53;
            public WeatherForecastSample m_weatherForecastSamples_54;
            public WeatherForecastSample m_weatherForecastSamples_55;
            public WeatherForecastSample m_weatherForecastSamples_56;
            public byte m_forecastAccuracy;				// 0 = Perfect, 1 = Approximate
            public byte m_aiDifficulty;                  // AI Difficulty rating – 0-110
            public uint m_seasonLinkIdentifier;          // Identifier for season - persists across saves
            public uint m_weekendLinkIdentifier;         // Identifier for weekend - persists across saves
            public uint m_sessionLinkIdentifier;         // Identifier for session - persists across saves
            public byte m_pitStopWindowIdealLap;         // Ideal lap to pit on for current strategy (player)
            public byte m_pitStopWindowLatestLap;        // Latest lap to pit on for current strategy (player)
            public byte m_pitStopRejoinPosition;         // Predicted position to rejoin at (player)
            public byte m_steeringAssist;                // 0 = off, 1 = on
            public byte m_brakingAssist;                 // 0 = off, 1 = low, 2 = medium, 3 = high
            public byte m_gearboxAssist;                 // 1 = manual, 2 = manual & suggested gear, 3 = auto
            public byte m_pitAssist;                     // 0 = off, 1 = on
            public byte m_pitReleaseAssist;              // 0 = off, 1 = on
            public byte m_ERSAssist;                     // 0 = off, 1 = on
            public byte m_DRSAssist;                     // 0 = off, 1 = on
            public byte m_dynamicRacingLine;             // 0 = off, 1 = corners only, 2 = full
            public byte m_dynamicRacingLineType;         // 0 = 2D, 1 = 3D

        };

        /// <summary>
        /// Array form of SessionData, filled by ToSessionDataNew. Both array lengths are fixed at
        /// 21 and 56, whatever the count fields say.
        /// </summary>
        public class PacketSessionDataNew
        {
            public PacketHeader m_header;               // Header

            public byte m_weather;						// Weather - 0 = clear, 1 = light cloud, 2 = overcast
                                                        // 3 = light rain, 4 = heavy rain, 5 = storm
            public sbyte m_trackTemperature;            // Track temp. in degrees celsius
            public sbyte m_airTemperature;              // Air temp. in degrees celsius
            public byte m_totalLaps;                    // Total number of laps in this race
            public ushort m_trackLength;                // Track length in metres
            public SessionType m_sessionType;           // 0 = unknown, 1 = P1, 2 = P2, 3 = P3, 4 = Short P
                                                        // 5 = Q1, 6 = Q2, 7 = Q3, 8 = Short Q, 9 = OSQ
                                                        // 10 = R, 11 = R2, 12 = R3, 13 = Time Trial
            public sbyte m_trackId;                     // -1 for unknown, 0-21 for tracks, see appendix
            public byte m_formula;                      // Formula, 0 = F1 Modern, 1 = F1 Classic, 2 = F2,
                                                        // 3 = F1 Generic
            public ushort m_sessionTimeLeft;            // Time left in session in seconds
            public ushort m_sessionDuration;            // Session duration in seconds
            public byte m_pitSpeedLimit;                // Pit speed limit in kilometres per hour
            public byte m_gamePaused;                   // Whether the game is paused
            public byte m_isSpectating;                 // Whether the player is spectating
            public byte m_spectatorCarIndex;            // Index of the car being spectated
            public byte m_sliProNativeSupport;          // SLI Pro support, 0 = inactive, 1 = active
            public byte m_numMarshalZones;				// Number of marshal zones to follow
            /// <summary>
            /// Zone i here is m_marshalZones(i + 1) in SessionData. Entries at or past
            /// m_numMarshalZones are copied anyway.
            /// </summary>
            public MarshalZone[] m_marshalZones = new MarshalZone[21];			// List of marshal zones – max 21
            public byte m_safetyCarStatus;              // 0 = no safety car, 1 = full safety car
                                                        // 2 = virtual safety car
            public byte m_networkGame;                  // 0 = offline, 1 = online
            public byte m_numWeatherForecastSamples;	//Number of weather samples to follow
            /// <summary>
            /// Sample i here is m_weatherForecastSamples_(i + 1). Entries at or past
            /// m_numWeatherForecastSamples are copied anyway.
            /// </summary>
            public WeatherForecastSample[] m_weatherForecastSamples = new WeatherForecastSample[56];	// Array of weather forecast samples
            public byte m_forecastAccuracy;				// 0 = Perfect, 1 = Approximate
            public byte m_aiDifficulty;                 // AI Difficulty rating – 0-110
            public uint m_seasonLinkIdentifier;         // Identifier for season - persists across saves
            public uint m_weekendLinkIdentifier;        // Identifier for weekend - persists across saves
            public uint m_sessionLinkIdentifier;        // Identifier for session - persists across saves
            public byte m_pitStopWindowIdealLap;        // Ideal lap to pit on for current strategy (player)
            public byte m_pitStopWindowLatestLap;       // Latest lap to pit on for current strategy (player)
            public byte m_pitStopRejoinPosition;        // Predicted position to rejoin at (player)
            public byte m_steeringAssist;               // 0 = off, 1 = on
            public byte m_brakingAssist;                // 0 = off, 1 = low, 2 = medium, 3 = high
            public byte m_gearboxAssist;                // 1 = manual, 2 = manual & suggested gear, 3 = auto
            public byte m_pitAssist;                    // 0 = off, 1 = on
            public byte m_pitReleaseAssist;             // 0 = off, 1 = on
            public byte m_ERSAssist;                    // 0 = off, 1 = on
            public byte m_DRSAssist;                    // 0 = off, 1 = on
            public byte m_dynamicRacingLine;            // 0 = off, 1 = corners only, 2 = full
            public byte m_dynamicRacingLineType;        // 0 = 2D, 1 = 3D

        };

        /// <summary>
        /// Copies every scalar and expands the numbered fields into arrays in suffix order. A field
        /// added to both types but left out here stays at its default in the result.
        /// </summary>
        public static PacketSessionDataNew ToSessionDataNew(SessionData sessionData)
        {
            return new PacketSessionDataNew
            {
                m_header = sessionData.m_header,
                m_weather = sessionData.m_weather,
                m_trackTemperature = sessionData.m_trackTemperature,
                m_airTemperature = sessionData.m_airTemperature,
                m_totalLaps = sessionData.m_totalLaps,
                m_trackLength = sessionData.m_trackLength,
                m_sessionType = sessionData.m_sessionType,
                m_trackId = sessionData.m_trackId,
                m_formula = sessionData.m_formula,
                m_sessionTimeLeft = sessionData.m_sessionTimeLeft,
                m_sessionDuration = sessionData.m_sessionDuration,
                m_pitSpeedLimit = sessionData.m_pitSpeedLimit,
                m_gamePaused = sessionData.m_gamePaused,
                m_isSpectating = sessionData.m_isSpectating,
                m_spectatorCarIndex = sessionData.m_spectatorCarIndex,
                m_sliProNativeSupport = sessionData.m_sliProNativeSupport,
                m_numMarshalZones = sessionData.m_numMarshalZones,
                m_marshalZones = new MarshalZone[]
                {
                    sessionData.m_marshalZones1,
                    sessionData.m_marshalZones2,
                    sessionData.m_marshalZones3,
                    sessionData.m_marshalZones4,
                    sessionData.m_marshalZones5,
                    sessionData.m_marshalZones6,
                    sessionData.m_marshalZones7,
                    sessionData.m_marshalZones8,
                    sessionData.m_marshalZones9,
                    sessionData.m_marshalZones10,
                    sessionData.m_marshalZones11,
                    sessionData.m_marshalZones12,
                    sessionData.m_marshalZones13,
                    sessionData.m_marshalZones14,
                    sessionData.m_marshalZones15,
                    sessionData.m_marshalZones16,
                    sessionData.m_marshalZones17,
                    sessionData.m_marshalZones18,
                    sessionData.m_marshalZones19,
                    sessionData.m_marshalZones20,
                    sessionData.m_marshalZones21
                },
                m_safetyCarStatus = sessionData.m_safetyCarStatus,
                m_networkGame = sessionData.m_networkGame,
                m_numWeatherForecastSamples = sessionData.m_numWeatherForecastSamples,
                m_weatherForecastSamples = new WeatherForecastSample[]
                {
                    sessionData.m_weatherForecastSamples_1,
                    sessionData.m_weatherForecastSamples_2,
                    sessionData.m_weatherForecastSamples_3,
                    sessionData.m_weatherForecastSamples_4,
                    sessionData.m_weatherForecastSamples_5,
                    sessionData.m_weatherForecastSamples_6,
                    sessionData.m_weatherForecastSamples_7,
                    sessionData.m_weatherForecastSamples_8,
                    sessionData.m_weatherForecastSamples_9,
                    sessionData.m_weatherForecastSamples_10,
                    sessionData.m_weatherForecastSamples_11,
                    sessionData.m_weatherForecastSamples_12,
                    sessionData.m_weatherForecastSamples_13,
                    sessionData.m_weatherForecastSamples_14,
                    sessionData.m_weatherForecastSamples_15,
                    sessionData.m_weatherForecastSamples_16,
                    sessionData.m_weatherForecastSamples_17,
                    sessionData.m_weatherForecastSamples_18,
                    sessionData.m_weatherForecastSamples_19,
                    sessionData.m_weatherForecastSamples_20,
                    sessionData.m_weatherForecastSamples_21,
                    sessionData.m_weatherForecastSamples_22,
                    sessionData.m_weatherForecastSamples_23,
                    sessionData.m_weatherForecastSamples_24,
                    sessionData.m_weatherForecastSamples_25,
                    sessionData.m_weatherForecastSamples_26,
                    sessionData.m_weatherForecastSamples_27,
                    sessionData.m_weatherForecastSamples_28,
                    sessionData.m_weatherForecastSamples_29,
                    sessionData.m_weatherForecastSamples_30,
                    sessionData.m_weatherForecastSamples_31,
                    sessionData.m_weatherForecastSamples_32,
                    sessionData.m_weatherForecastSamples_33,
                    sessionData.m_weatherForecastSamples_34,
                    sessionData.m_weatherForecastSamples_35,
                    sessionData.m_weatherForecastSamples_36,
                    sessionData.m_weatherForecastSamples_37,
                    sessionData.m_weatherForecastSamples_38,
                    sessionData.m_weatherForecastSamples_39,
                    sessionData.m_weatherForecastSamples_40,
                    sessionData.m_weatherForecastSamples_41,
                    sessionData.m_weatherForecastSamples_42,
                    sessionData.m_weatherForecastSamples_43,
                    sessionData.m_weatherForecastSamples_44,
                    sessionData.m_weatherForecastSamples_45,
                    sessionData.m_weatherForecastSamples_46,
                    sessionData.m_weatherForecastSamples_47,
                    sessionData.m_weatherForecastSamples_48,
                    sessionData.m_weatherForecastSamples_49,
                    sessionData.m_weatherForecastSamples_50,
                    sessionData.m_weatherForecastSamples_51,
                    sessionData.m_weatherForecastSamples_52,
                    sessionData.m_weatherForecastSamples_53,
                    sessionData.m_weatherForecastSamples_54,
                    sessionData.m_weatherForecastSamples_55,
                    sessionData.m_weatherForecastSamples_56
                },
                m_forecastAccuracy = sessionData.m_forecastAccuracy,
                m_aiDifficulty = sessionData.m_aiDifficulty,
                m_seasonLinkIdentifier = sessionData.m_seasonLinkIdentifier,
                m_weekendLinkIdentifier = sessionData.m_weekendLinkIdentifier,
                m_sessionLinkIdentifier = sessionData.m_sessionLinkIdentifier,
                m_pitStopWindowIdealLap = sessionData.m_pitStopWindowIdealLap,
                m_pitStopWindowLatestLap = sessionData.m_pitStopWindowLatestLap,
                m_pitStopRejoinPosition = sessionData.m_pitStopRejoinPosition,
                m_steeringAssist = sessionData.m_steeringAssist,
                m_brakingAssist = sessionData.m_brakingAssist,
                m_gearboxAssist = sessionData.m_gearboxAssist,
                m_pitAssist = sessionData.m_pitAssist,
                m_pitReleaseAssist = sessionData.m_pitReleaseAssist,
                m_ERSAssist = sessionData.m_ERSAssist,
                m_DRSAssist = sessionData.m_DRSAssist,
                m_dynamicRacingLine = sessionData.m_dynamicRacingLine,
                m_dynamicRacingLineType = sessionData.m_dynamicRacingLineType
            };
        }

        /// <summary>
        /// The lap data packet gives details of all the cars in the session.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PacketLapData
        {
            /// <summary>
            /// 24 + 22 × 43 = 970 bytes with Pack = 1. m_lapData1 is the car at index 0.
            /// </summary>
            public PacketHeader m_header;     // Header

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
            public LapData m_lapData21;
            public LapData m_lapData22;
        }

        public class PacketLapDataNew
        {
            public PacketHeader m_header;               // Header

            /// <summary>
            /// Element i is m_lapData(i + 1) and lines up with PacketHeader.m_playerCarIndex.
            /// </summary>
            public LapData[] m_lapData = new LapData[22];       // Lap data for all cars on track
        }

        /// <summary>
        /// Copies all 22 entries in suffix order, each as a struct copy.
        /// </summary>
        public static PacketLapDataNew ToPacketLapDataNew(PacketLapData packetLapData)
        {
            return new PacketLapDataNew
            {
                m_header = packetLapData.m_header,
                m_lapData = new LapData[]
                {
                    packetLapData.m_lapData1,
                    packetLapData.m_lapData2,
                    packetLapData.m_lapData3,
                    packetLapData.m_lapData4,
                    packetLapData.m_lapData5,
                    packetLapData.m_lapData6,
                    packetLapData.m_lapData7,
                    packetLapData.m_lapData8,
                    packetLapData.m_lapData9,
                    packetLapData.m_lapData10,
                    packetLapData.m_lapData11,
                    packetLapData.m_lapData12,
                    packetLapData.m_lapData13,
                    packetLapData.m_lapData14,
                    packetLapData.m_lapData15,
                    packetLapData.m_lapData16,
                    packetLapData.m_lapData17,
                    packetLapData.m_lapData18,
                    packetLapData.m_lapData19,
                    packetLapData.m_lapData20,
                    packetLapData.m_lapData21,
                    packetLapData.m_lapData22
                }
            };
        }

        /// <summary>
        /// This packet is sent periodically and includes details about all the participants: name, team, nationality, etc.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PacketParticipantData
        {
            /// <summary>
            /// 24 + 1 + 22 × 56 = 1257 bytes with Pack = 1.
            /// </summary>
            public PacketHeader m_header;               // Header

            /// <summary>
            /// All 22 participant fields are present and converted whatever this count is. The
            /// count, not the array length, says how many are active.
            /// </summary>
            public byte m_numActiveCars;                // Number of active cars in the data – should match number of 
                                                        // cars on HUD
            public ParticipantData m_participants1;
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
            public ParticipantData m_participants21;
            public ParticipantData m_participants22;
        }

        public class PacketParticipantDataNew
        {
            public PacketHeader m_header;               // Header

            public byte m_numActiveCars;                // Number of active cars in the data – should match number of 
                                                        // cars on HUD
            public ParticipantDataNew[] m_participants = new ParticipantDataNew[22];
        }

        /// <summary>
        /// Converts all 22 slots in suffix order, whatever m_numActiveCars says, so no slot in the
        /// result is null.
        /// </summary>
        public static PacketParticipantDataNew ToPacketParticipantDataNew(PacketParticipantData packetParticipantData)
        {
            return new PacketParticipantDataNew
            {
                m_header = packetParticipantData.m_header,
                m_numActiveCars = packetParticipantData.m_numActiveCars,
                m_participants = new ParticipantDataNew[]
                {
                    ToParticipantDataNew(packetParticipantData.m_participants1),
                    ToParticipantDataNew(packetParticipantData.m_participants2),
                    ToParticipantDataNew(packetParticipantData.m_participants3),
                    ToParticipantDataNew(packetParticipantData.m_participants4),
                    ToParticipantDataNew(packetParticipantData.m_participants5),
                    ToParticipantDataNew(packetParticipantData.m_participants6),
                    ToParticipantDataNew(packetParticipantData.m_participants7),
                    ToParticipantDataNew(packetParticipantData.m_participants8),
                    ToParticipantDataNew(packetParticipantData.m_participants9),
                    ToParticipantDataNew(packetParticipantData.m_participants10),
                    ToParticipantDataNew(packetParticipantData.m_participants11),
                    ToParticipantDataNew(packetParticipantData.m_participants12),
                    ToParticipantDataNew(packetParticipantData.m_participants13),
                    ToParticipantDataNew(packetParticipantData.m_participants14),
                    ToParticipantDataNew(packetParticipantData.m_participants15),
                    ToParticipantDataNew(packetParticipantData.m_participants16),
                    ToParticipantDataNew(packetParticipantData.m_participants17),
                    ToParticipantDataNew(packetParticipantData.m_participants18),
                    ToParticipantDataNew(packetParticipantData.m_participants19),
                    ToParticipantDataNew(packetParticipantData.m_participants20),
                    ToParticipantDataNew(packetParticipantData.m_participants21),
                    ToParticipantDataNew(packetParticipantData.m_participants22)
                }
            };
        }

        /// <summary>
        /// This packet details the car setups for each vehicle in the session.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PacketCarSetupData
        {
            /// <summary>
            /// 24 + 22 × 49 = 1102 bytes with Pack = 1.
            /// </summary>
            public PacketHeader m_header;               // Header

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
            public CarSetupData m_carSetups21;
            public CarSetupData m_carSetups22;
        }
        /// <summary>
        /// 49 bytes with Pack = 1: 4 + 4 × 4 + 8 + 4 × 4 + 1 + 4. The floats start at offset 4 and
        /// the last one, m_fuelLoad, at offset 45, because no padding is inserted.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CarSetupData
        {
            public byte m_frontWing;                // Front wing aero
            public byte m_rearWing;					// Rear wing aero
            public byte m_Differential_onThrottle;	// Differential adjustment on throttle (percentage)
            public byte m_Differential_offThrottle; // Differential adjustment off throttle (percentage)
            public float m_frontCamber;             // Front camber angle (suspension geometry)
            public float m_rearCamber;              // Rear camber angle (suspension geometry)
            public float m_frontToe;                // Front toe angle (suspension geometry)
            public float m_rearToe;                 // Rear toe angle (suspension geometry)
            public byte m_frontSuspension;          // Front suspension
            public byte m_rearSuspension;           // Rear suspension
            public byte m_frontAntiRollBar;         // Front anti-roll bar
            public byte m_rearAntiRollBar;          // Front anti-roll bar
            public byte m_frontSuspensionHeight;    // Front ride height
            public byte m_rearSuspensionHeight;     // Rear ride height
            public byte m_brakePressure;            // Brake pressure (percentage)
            public byte m_brakeBias;                // Brake bias (percentage)
            public float m_TyrePressure_RL;              // Rear left tyre pressure (PSI)
            public float m_TyrePressure_RR;              // Rear right tyre pressure (PSI)
            public float m_TyrePressure_FL;              // Front left tyre pressure (PSI)
            public float m_TyrePressure_FR;              // Front right tyre pressure (PSI)
            public byte m_ballast;                  // Ballast
            public float m_fuelLoad;                 // Fuel load
        }

        public class PacketCarSetupDataNew
        {
            public PacketHeader m_header;               // Header

            public CarSetupData[] m_carSetups = new CarSetupData[22];
        }

        /// <summary>
        /// Copies all 22 setups in suffix order, each as a struct copy.
        /// </summary>
        public static PacketCarSetupDataNew ToPacketCarSetupDataNew(PacketCarSetupData packetCarSetupData)
        {
            return new PacketCarSetupDataNew
            {
                m_header = packetCarSetupData.m_header,
                m_carSetups = new CarSetupData[]
                {
                    packetCarSetupData.m_carSetups1,
                    packetCarSetupData.m_carSetups2,
                    packetCarSetupData.m_carSetups3,
                    packetCarSetupData.m_carSetups4,
                    packetCarSetupData.m_carSetups5,
                    packetCarSetupData.m_carSetups6,
                    packetCarSetupData.m_carSetups7,
                    packetCarSetupData.m_carSetups8,
                    packetCarSetupData.m_carSetups9,
                    packetCarSetupData.m_carSetups10,
                    packetCarSetupData.m_carSetups11,
                    packetCarSetupData.m_carSetups12,
                    packetCarSetupData.m_carSetups13,
                    packetCarSetupData.m_carSetups14,
                    packetCarSetupData.m_carSetups15,
                    packetCarSetupData.m_carSetups16,
                    packetCarSetupData.m_carSetups17,
                    packetCarSetupData.m_carSetups18,
                    packetCarSetupData.m_carSetups19,
                    packetCarSetupData.m_carSetups20,
                    packetCarSetupData.m_carSetups21,
                    packetCarSetupData.m_carSetups22
                }
            };
        }

        /// <summary>
        /// This packet details telemetry for all the cars in the race. It details various values 
        /// that would be recorded on the car such as speed, throttle application.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PacketCarTelemetryData
        {
            /// <summary>
            /// 24 + 22 × 60 + 3 = 1347 bytes with Pack = 1. The three player-only bytes come after
            /// all 22 cars.
            /// </summary>
            public PacketHeader m_header;               // Header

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
            public CarTelemetryData m_carTelemetryData21;
            public CarTelemetryData m_carTelemetryData22;
            // Extra player car ONLY data
            public byte m_mfdPanelIndex;				// Index of MFD panel open
                                                        // 255 = MFD closed
                                                        // Single player, race – 0 = Car setup, 1 = Pits
                                                        // 2 = Damage, 3 = Engine, 4 = Temperatures
                                                        // May vary depending on game mode
            public byte m_mfdPanelIndexSecondaryPlayer;	// See above
            /// <summary>
            /// Signed byte; 0 means no suggestion.
            /// </summary>
            public sbyte m_suggestedGear;				// Suggested gear for the player (1-8)
                                                        // 0 if no gear suggested
        }

        public class PacketCarTelemetryDataNew
        {
            public PacketHeader m_header;               // Header
            /// <summary>
            /// Element i is m_carTelemetryData(i + 1).
            /// </summary>
            public CarTelemetryData[] m_carTelemetryData = new CarTelemetryData[22];

            public byte m_mfdPanelIndex;				// Index of MFD panel open
                                                        // 255 = MFD closed
                                                        // Single player, race – 0 = Car setup, 1 = Pits
                                                        // 2 = Damage, 3 = Engine, 4 = Temperatures
                                                        // May vary depending on game mode
            public byte m_mfdPanelIndexSecondaryPlayer;	// See above
            public sbyte m_suggestedGear;				// Suggested gear for the player (1-8)
                                                        // 0 if no gear suggested
        }

        /// <summary>
        /// Copies all 22 cars and the three player-only bytes.
        /// </summary>
        public static PacketCarTelemetryDataNew ToPacketCarTelemetryDataNew(PacketCarTelemetryData packetCarTelemetryData)
        {
            return new PacketCarTelemetryDataNew
            {
                m_header = packetCarTelemetryData.m_header,
                m_carTelemetryData = new CarTelemetryData[]
                {
                    packetCarTelemetryData.m_carTelemetryData1,
                    packetCarTelemetryData.m_carTelemetryData2,
                    packetCarTelemetryData.m_carTelemetryData3,
                    packetCarTelemetryData.m_carTelemetryData4,
                    packetCarTelemetryData.m_carTelemetryData5,
                    packetCarTelemetryData.m_carTelemetryData6,
                    packetCarTelemetryData.m_carTelemetryData7,
                    packetCarTelemetryData.m_carTelemetryData8,
                    packetCarTelemetryData.m_carTelemetryData9,
                    packetCarTelemetryData.m_carTelemetryData10,
                    packetCarTelemetryData.m_carTelemetryData11,
                    packetCarTelemetryData.m_carTelemetryData12,
                    packetCarTelemetryData.m_carTelemetryData13,
                    packetCarTelemetryData.m_carTelemetryData14,
                    packetCarTelemetryData.m_carTelemetryData15,
                    packetCarTelemetryData.m_carTelemetryData16,
                    packetCarTelemetryData.m_carTelemetryData17,
                    packetCarTelemetryData.m_carTelemetryData18,
                    packetCarTelemetryData.m_carTelemetryData19,
                    packetCarTelemetryData.m_carTelemetryData20,
                    packetCarTelemetryData.m_carTelemetryData21,
                    packetCarTelemetryData.m_carTelemetryData22
                },
                m_mfdPanelIndex = packetCarTelemetryData.m_mfdPanelIndex,
                m_mfdPanelIndexSecondaryPlayer = packetCarTelemetryData.m_mfdPanelIndexSecondaryPlayer,
                m_suggestedGear = packetCarTelemetryData.m_suggestedGear
            };
        }

        /// <summary>
        /// This packet details car statuses for all the cars in the race. It includes values such as 
        /// the damage readings on the car.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PacketCarStatusData
        {
            /// <summary>
            /// 24 + 22 × 47 = 1058 bytes with Pack = 1.
            /// </summary>
            public PacketHeader m_header;               // Header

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
            public CarStatusData m_carStatusData21;
            public CarStatusData m_carStatusData22;
        }

        public class PacketCarStatusDataNew
        {
            public PacketHeader m_header;               // Header

            public CarStatusData[] m_carStatusData = new CarStatusData[22];
        }

        /// <summary>
        /// Copies all 22 status entries in suffix order, each as a struct copy.
        /// </summary>
        public static PacketCarStatusDataNew ToPacketCarStatusDataNew(PacketCarStatusData packetCarStatusData)
        {
            return new PacketCarStatusDataNew
            {
                m_header = packetCarStatusData.m_header,
                m_carStatusData = new CarStatusData[]
                {
                    packetCarStatusData.m_carStatusData1,
                    packetCarStatusData.m_carStatusData2,
                    packetCarStatusData.m_carStatusData3,
                    packetCarStatusData.m_carStatusData4,
                    packetCarStatusData.m_carStatusData5,
                    packetCarStatusData.m_carStatusData6,
                    packetCarStatusData.m_carStatusData7,
                    packetCarStatusData.m_carStatusData8,
                    packetCarStatusData.m_carStatusData9,
                    packetCarStatusData.m_carStatusData10,
                    packetCarStatusData.m_carStatusData11,
                    packetCarStatusData.m_carStatusData12,
                    packetCarStatusData.m_carStatusData13,
                    packetCarStatusData.m_carStatusData14,
                    packetCarStatusData.m_carStatusData15,
                    packetCarStatusData.m_carStatusData16,
                    packetCarStatusData.m_carStatusData17,
                    packetCarStatusData.m_carStatusData18,
                    packetCarStatusData.m_carStatusData19,
                    packetCarStatusData.m_carStatusData20,
                    packetCarStatusData.m_carStatusData21,
                    packetCarStatusData.m_carStatusData22
                }
            };
        }

        /// <summary>
        /// This packet details the final classification at the end of the race, and the data will 
        /// match with the post race results screen. This is especially useful for multiplayer games 
        /// where it is not always possible to send lap times on the final frame because of network 
        /// delay.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PacketFinalClassificationData
        {
            /// <summary>
            /// 24 + 1 + 22 × 37 = 839 bytes with Pack = 1.
            /// </summary>
            public PacketHeader m_header;               // Header

            /// <summary>
            /// All 22 entries are converted whatever this count is, so read only the first
            /// m_numCars.
            /// </summary>
            public byte m_numCars;                   // Number of cars in the final classification

            public FinalClassificationData m_classificationData_1;
            public FinalClassificationData m_classificationData_2;
            public FinalClassificationData m_classificationData_3;
            public FinalClassificationData m_classificationData_4;
            public FinalClassificationData m_classificationData_5;
            public FinalClassificationData m_classificationData_6;
            public FinalClassificationData m_classificationData_7;
            public FinalClassificationData m_classificationData_8;
            public FinalClassificationData m_classificationData_9;
            public FinalClassificationData m_classificationData_10;
            public FinalClassificationData m_classificationData_11;
            public FinalClassificationData m_classificationData_12;
            public FinalClassificationData m_classificationData_13;
            public FinalClassificationData m_classificationData_14;
            public FinalClassificationData m_classificationData_15;
            public FinalClassificationData m_classificationData_16;
            public FinalClassificationData m_classificationData_17;
            public FinalClassificationData m_classificationData_18;
            public FinalClassificationData m_classificationData_19;
            public FinalClassificationData m_classificationData_20;
            public FinalClassificationData m_classificationData_21;
            public FinalClassificationData m_classificationData_22;
        }

        public class PacketFinalClassificationDataNew
        {
            public PacketHeader m_header;               // Header

            public byte m_numCars;                   // Number of cars in the final classification

            /// <summary>
            /// As a class array, a fresh instance holds 22 null references until
            /// ToPacketFinalClassificationDataNew fills every slot.
            /// </summary>
            public FinalClassificationDataNew[] m_classificationData = new FinalClassificationDataNew[22];
        }

        /// <summary>
        /// Converts all 22 entries in suffix order, so no slot in the result is null.
        /// </summary>
        public static PacketFinalClassificationDataNew ToPacketFinalClassificationDataNew(PacketFinalClassificationData packetFinalClassificationData)
        {
            return new PacketFinalClassificationDataNew
            {
                m_header = packetFinalClassificationData.m_header,
                m_numCars = packetFinalClassificationData.m_numCars,
                m_classificationData = new FinalClassificationDataNew[]
                {
                    ToFinalClassificationDataNew(packetFinalClassificationData.m_classificationData_1),
                    ToFinalClassificationDataNew(packetFinalClassificationData.m_classificationData_2),
                    ToFinalClassificationDataNew(packetFinalClassificationData.m_classificationData_3),
                    ToFinalClassificationDataNew(packetFinalClassificationData.m_classificationData_4),
                    ToFinalClassificationDataNew(packetFinalClassificationData.m_classificationData_5),
                    ToFinalClassificationDataNew(packetFinalClassificationData.m_classificationData_6),
                    ToFinalClassificationDataNew(packetFinalClassificationData.m_classificationData_7),
                    ToFinalClassificationDataNew(packetFinalClassificationData.m_classificationData_8),
                    ToFinalClassificationDataNew(packetFinalClassificationData.m_classificationData_9),
                    ToFinalClassificationDataNew(packetFinalClassificationData.m_classificationData_10),
                    ToFinalClassificationDataNew(packetFinalClassificationData.m_classificationData_11),
                    ToFinalClassificationDataNew(packetFinalClassificationData.m_classificationData_12),
                    ToFinalClassificationDataNew(packetFinalClassificationData.m_classificationData_13),
                    ToFinalClassificationDataNew(packetFinalClassificationData.m_classificationData_14),
                    ToFinalClassificationDataNew(packetFinalClassificationData.m_classificationData_15),
                    ToFinalClassificationDataNew(packetFinalClassificationData.m_classificationData_16),
                    ToFinalClassificationDataNew(packetFinalClassificationData.m_classificationData_17),
                    ToFinalClassificationDataNew(packetFinalClassificationData.m_classificationData_18),
                    ToFinalClassificationDataNew(packetFinalClassificationData.m_classificationData_19),
                    ToFinalClassificationDataNew(packetFinalClassificationData.m_classificationData_20),
                    ToFinalClassificationDataNew(packetFinalClassificationData.m_classificationData_21),
                    ToFinalClassificationDataNew(packetFinalClassificationData.m_classificationData_22)
                }
            };
        }

        /// <summary>
        /// Class form of one finished car. The two tyre arrays always have 8 entries;
        /// m_numTyreStints says how many are used.
        /// </summary>
        public class FinalClassificationDataNew
        {
            public byte m_position;						// Finishing position
            public byte m_numLaps;						// Number of laps completed
            public byte m_gridPosition;					// Grid position of the car
            public byte m_points;						// Number of points scored
            public byte m_numPitStops;					// Number of pit stops made
            public byte m_resultStatus;					// Result status - 0 = invalid, 1 = inactive, 2 = active
                                                        // 3 = finished, 4 = disqualified, 5 = not classified
                                                        // 6 = retired
            public uint m_bestLapTimeInMS;				// Best lap time of the session in milliseconds
            public double m_totalRaceTime;				// Total race time in seconds without penalties
            public byte m_penaltiesTime;				// Total penalties accumulated in seconds
            public byte m_numPenalties;					// Number of penalties applied to this driver
            public byte m_numTyreStints;				// Number of tyres stints up to maximum
            public byte[] m_tyreStintsActual = new byte[8]; // Actual tyres used by this driver
            public byte[] m_tyreStintsVisual = new byte[8]; // Visual tyres used by this driver
        }

        /// <summary>
        /// Copies the scalars unchanged and builds new 8-byte arrays from the numbered stint fields
        /// in order.
        /// </summary>
        public static FinalClassificationDataNew ToFinalClassificationDataNew(FinalClassificationData finalClassificationData)
        {
            return new FinalClassificationDataNew
            {
                m_position = finalClassificationData.m_position,
                m_numLaps = finalClassificationData.m_numLaps,
                m_gridPosition = finalClassificationData.m_gridPosition,
                m_points = finalClassificationData.m_points,
                m_numPitStops = finalClassificationData.m_numPitStops,
                m_resultStatus = finalClassificationData.m_resultStatus,
                m_bestLapTimeInMS = finalClassificationData.m_bestLapTimeInMS,
                m_totalRaceTime = finalClassificationData.m_totalRaceTime,
                m_penaltiesTime = finalClassificationData.m_penaltiesTime,
                m_numPenalties = finalClassificationData.m_numPenalties,
                m_numTyreStints = finalClassificationData.m_numTyreStints,
                m_tyreStintsActual = new byte[]
                {
                    finalClassificationData.m_tyreStintsActual_1,
                    finalClassificationData.m_tyreStintsActual_2,
                    finalClassificationData.m_tyreStintsActual_3,
                    finalClassificationData.m_tyreStintsActual_4,
                    finalClassificationData.m_tyreStintsActual_5,
                    finalClassificationData.m_tyreStintsActual_6,
                    finalClassificationData.m_tyreStintsActual_7,
                    finalClassificationData.m_tyreStintsActual_8
                },
                m_tyreStintsVisual = new byte[]
                {
                    finalClassificationData.m_tyreStintsVisual_1,
                    finalClassificationData.m_tyreStintsVisual_2,
                    finalClassificationData.m_tyreStintsVisual_3,
                    finalClassificationData.m_tyreStintsVisual_4,
                    finalClassificationData.m_tyreStintsVisual_5,
                    finalClassificationData.m_tyreStintsVisual_6,
                    finalClassificationData.m_tyreStintsVisual_7,
                    finalClassificationData.m_tyreStintsVisual_8
                }
            };
        }

        /// <summary>
        /// 37 bytes with Pack = 1. The double m_totalRaceTime starts at offset 10, so field order
        /// has to stay as written.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct FinalClassificationData
        {
            public byte m_position;                  // Finishing position
            public byte m_numLaps;                   // Number of laps completed
            public byte m_gridPosition;              // Grid position of the car
            public byte m_points;                    // Number of points scored
            public byte m_numPitStops;               // Number of pit stops made
            public byte m_resultStatus;              // Result status - 0 = invalid, 1 = inactive, 2 = active
                                                     // 3 = finished, 4 = disqualified, 5 = not classified
                                                     // 6 = retired
            public uint m_bestLapTimeInMS;           // Best lap time of the session in milliseconds
            public double m_totalRaceTime;           // Total race time in seconds without penalties
            public byte m_penaltiesTime;             // Total penalties accumulated in seconds
            public byte m_numPenalties;              // Number of penalties applied to this driver
            public byte m_numTyreStints;             // Number of tyres stints up to maximum
            /// <summary>
            /// Sixteen separate bytes: eight actual compounds, then eight visual ones.
            /// ToFinalClassificationDataNew turns them into arrays, so stint N is at index N - 1.
            /// </summary>
            public byte m_tyreStintsActual_1;        // Actual tyres used by this driver
            public byte m_tyreStintsActual_2;        // Actual tyres used by this driver
            public byte m_tyreStintsActual_3;        // Actual tyres used by this driver
            public byte m_tyreStintsActual_4;        // Actual tyres used by this driver
            public byte m_tyreStintsActual_5;        // Actual tyres used by this driver
            public byte m_tyreStintsActual_6;        // Actual tyres used by this driver
            public byte m_tyreStintsActual_7;        // Actual tyres used by this driver
            public byte m_tyreStintsActual_8;        // Actual tyres used by this driver
            public byte m_tyreStintsVisual_1;        // Visual tyres used by this driver
            public byte m_tyreStintsVisual_2;        // Visual tyres used by this driver
            public byte m_tyreStintsVisual_3;        // Visual tyres used by this driver
            public byte m_tyreStintsVisual_4;        // Visual tyres used by this driver
            public byte m_tyreStintsVisual_5;        // Visual tyres used by this driver
            public byte m_tyreStintsVisual_6;        // Visual tyres used by this driver
            public byte m_tyreStintsVisual_7;        // Visual tyres used by this driver
            public byte m_tyreStintsVisual_8;        // Visual tyres used by this driver
        }

        /// <summary>
        /// Frequency: Two every second when in the lobby
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PacketLobbyInfoData
        {
            /// <summary>
            /// 24 + 1 + 22 × 53 = 1191 bytes with Pack = 1.
            /// </summary>
            public PacketHeader m_header;               // Header

            public byte m_numPlayers;

            public LobbyInfoData m_lobbyPlayers_1;
            public LobbyInfoData m_lobbyPlayers_2;
            public LobbyInfoData m_lobbyPlayers_3;
            public LobbyInfoData m_lobbyPlayers_4;
            public LobbyInfoData m_lobbyPlayers_5;
            public LobbyInfoData m_lobbyPlayers_6;
            public LobbyInfoData m_lobbyPlayers_7;
            public LobbyInfoData m_lobbyPlayers_8;
            public LobbyInfoData m_lobbyPlayers_9;
            public LobbyInfoData m_lobbyPlayers_10;
            public LobbyInfoData m_lobbyPlayers_11;
            public LobbyInfoData m_lobbyPlayers_12;
            public LobbyInfoData m_lobbyPlayers_13;
            public LobbyInfoData m_lobbyPlayers_14;
            public LobbyInfoData m_lobbyPlayers_15;
            public LobbyInfoData m_lobbyPlayers_16;
            public LobbyInfoData m_lobbyPlayers_17;
            public LobbyInfoData m_lobbyPlayers_18;
            public LobbyInfoData m_lobbyPlayers_19;
            public LobbyInfoData m_lobbyPlayers_20;
            public LobbyInfoData m_lobbyPlayers_21;
            public LobbyInfoData m_lobbyPlayers_22;
        }

        public class PacketLobbyInfoDataNew
        {
            public PacketHeader m_header;               // Header

            public byte m_numPlayers;

            /// <summary>
            /// LobbyInfoDataNew is a struct, so a fresh array holds 22 zeroed entries whose m_name
            /// is null. ToPacketLobbyInfoDataNew replaces the array.
            /// </summary>
            public LobbyInfoDataNew[] m_lobbyPlayers = new LobbyInfoDataNew[22];
        }

        /// <summary>
        /// Converts all 22 slots, whatever m_numPlayers says, so the first m_numPlayers entries are
        /// the ones counted.
        /// </summary>
        public static PacketLobbyInfoDataNew ToPacketLobbyInfoDataNew(PacketLobbyInfoData packetLobbyInfoData)
        {
            return new PacketLobbyInfoDataNew
            {
                m_header = packetLobbyInfoData.m_header,
                m_numPlayers = packetLobbyInfoData.m_numPlayers,
                m_lobbyPlayers = new LobbyInfoDataNew[]
                {
                    ToLobbyInfoDataNew(packetLobbyInfoData.m_lobbyPlayers_1),
                    ToLobbyInfoDataNew(packetLobbyInfoData.m_lobbyPlayers_2),
                    ToLobbyInfoDataNew(packetLobbyInfoData.m_lobbyPlayers_3),
                    ToLobbyInfoDataNew(packetLobbyInfoData.m_lobbyPlayers_4),
                    ToLobbyInfoDataNew(packetLobbyInfoData.m_lobbyPlayers_5),
                    ToLobbyInfoDataNew(packetLobbyInfoData.m_lobbyPlayers_6),
                    ToLobbyInfoDataNew(packetLobbyInfoData.m_lobbyPlayers_7),
                    ToLobbyInfoDataNew(packetLobbyInfoData.m_lobbyPlayers_8),
                    ToLobbyInfoDataNew(packetLobbyInfoData.m_lobbyPlayers_9),
                    ToLobbyInfoDataNew(packetLobbyInfoData.m_lobbyPlayers_10),
                    ToLobbyInfoDataNew(packetLobbyInfoData.m_lobbyPlayers_11),
                    ToLobbyInfoDataNew(packetLobbyInfoData.m_lobbyPlayers_12),
                    ToLobbyInfoDataNew(packetLobbyInfoData.m_lobbyPlayers_13),
                    ToLobbyInfoDataNew(packetLobbyInfoData.m_lobbyPlayers_14),
                    ToLobbyInfoDataNew(packetLobbyInfoData.m_lobbyPlayers_15),
                    ToLobbyInfoDataNew(packetLobbyInfoData.m_lobbyPlayers_16),
                    ToLobbyInfoDataNew(packetLobbyInfoData.m_lobbyPlayers_17),
                    ToLobbyInfoDataNew(packetLobbyInfoData.m_lobbyPlayers_18),
                    ToLobbyInfoDataNew(packetLobbyInfoData.m_lobbyPlayers_19),
                    ToLobbyInfoDataNew(packetLobbyInfoData.m_lobbyPlayers_20),
                    ToLobbyInfoDataNew(packetLobbyInfoData.m_lobbyPlayers_21),
                    ToLobbyInfoDataNew(packetLobbyInfoData.m_lobbyPlayers_22)
                }
            };
        }

        /// <summary>
        /// Holds a string reference, so unlike LobbyInfoData it has no fixed byte layout. Its name
        /// comes from GetName, with NULs and any prefix through ". " removed.
        /// </summary>
        public struct LobbyInfoDataNew
        {
            public byte m_aiControlled;        // Whether the vehicle is AI (1) or Human (0) controlled
            public byte m_teamId;              // Team id - see appendix (255 if no team currently selected)
            public byte m_nationality;         // Nationality of the driver
            public string m_name;              // Name of participant in UTF-8 format – null terminated
                                               // Will be truncated with … (U+2026) if too long
            public byte m_carNumber;           // Car number of the player
            public byte m_readyStatus;         // 0 = not ready, 1 = ready, 2 = spectating
        }

        /// <summary>
        /// 53 bytes with Pack = 1: 3 single bytes, the 48-byte m_48Bytes name, then 2 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct LobbyInfoData
        {
            public byte m_aiControlled;        // Whether the vehicle is AI (1) or Human (0) controlled
            public byte m_teamId;              // Team id - see appendix (255 if no team currently selected)
            public byte m_nationality;         // Nationality of the driver
            public m_48Bytes m_name;         // Name of participant in UTF-8 format – null terminated
                                             // Will be truncated with … (U+2026) if too long
            public byte m_carNumber;           // Car number of the player
            public byte m_readyStatus;         // 0 = not ready, 1 = ready, 2 = spectating
        }

        /// <summary>
        /// Only the name is transformed; every byte field is copied as is.
        /// </summary>
        public static LobbyInfoDataNew ToLobbyInfoDataNew(LobbyInfoData lobbyInfoData)
        {
            return new LobbyInfoDataNew
            {
                m_aiControlled = lobbyInfoData.m_aiControlled,
                m_teamId = lobbyInfoData.m_teamId,
                m_nationality = lobbyInfoData.m_nationality,
                m_name = GetName(lobbyInfoData.m_name),
                m_carNumber = lobbyInfoData.m_carNumber,
                m_readyStatus = lobbyInfoData.m_readyStatus
            };
        }

        /// <summary>
        /// Frequency: 10 per second
        /// Size: 953 bytes
        /// 
        /// This packet details car damage parameters for all the cars in the race.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PacketCarDamageData
        {
            /// <summary>
            /// 24 + 22 × 39 = 882 bytes with Pack = 1.
            /// </summary>
            public PacketHeader m_header;               // Header

            public CarDamageData m_carDamageData_1;
            public CarDamageData m_carDamageData_2;
            public CarDamageData m_carDamageData_3;
            public CarDamageData m_carDamageData_4;
            public CarDamageData m_carDamageData_5;
            public CarDamageData m_carDamageData_6;
            public CarDamageData m_carDamageData_7;
            public CarDamageData m_carDamageData_8;
            public CarDamageData m_carDamageData_9;
            public CarDamageData m_carDamageData_10;
            public CarDamageData m_carDamageData_11;
            public CarDamageData m_carDamageData_12;
            public CarDamageData m_carDamageData_13;
            public CarDamageData m_carDamageData_14;
            public CarDamageData m_carDamageData_15;
            public CarDamageData m_carDamageData_16;
            public CarDamageData m_carDamageData_17;
            public CarDamageData m_carDamageData_18;
            public CarDamageData m_carDamageData_19;
            public CarDamageData m_carDamageData_20;
            public CarDamageData m_carDamageData_21;
            public CarDamageData m_carDamageData_22;
        }

        public class PacketCarDamageDataNew
        {
            public PacketHeader m_header;               // Header

            public CarDamageData[] m_carDamageData = new CarDamageData[22];
        }

        /// <summary>
        /// Copies all 22 damage entries in suffix order, each as a struct copy.
        /// </summary>
        public static PacketCarDamageDataNew ToPacketCarDamageDataNew(PacketCarDamageData packetCarDamageData)
        {
            return new PacketCarDamageDataNew
            {
                m_header = packetCarDamageData.m_header,
                m_carDamageData = new CarDamageData[]
                {
                    packetCarDamageData.m_carDamageData_1,
                    packetCarDamageData.m_carDamageData_2,
                    packetCarDamageData.m_carDamageData_3,
                    packetCarDamageData.m_carDamageData_4,
                    packetCarDamageData.m_carDamageData_5,
                    packetCarDamageData.m_carDamageData_6,
                    packetCarDamageData.m_carDamageData_7,
                    packetCarDamageData.m_carDamageData_8,
                    packetCarDamageData.m_carDamageData_9,
                    packetCarDamageData.m_carDamageData_10,
                    packetCarDamageData.m_carDamageData_11,
                    packetCarDamageData.m_carDamageData_12,
                    packetCarDamageData.m_carDamageData_13,
                    packetCarDamageData.m_carDamageData_14,
                    packetCarDamageData.m_carDamageData_15,
                    packetCarDamageData.m_carDamageData_16,
                    packetCarDamageData.m_carDamageData_17,
                    packetCarDamageData.m_carDamageData_18,
                    packetCarDamageData.m_carDamageData_19,
                    packetCarDamageData.m_carDamageData_20,
                    packetCarDamageData.m_carDamageData_21,
                    packetCarDamageData.m_carDamageData_22
                }
            };
        }

        /// <summary>
        /// 24 + 7 + 100 × 11 + 8 × 3 = 1155 bytes with Pack = 1. One packet describes one car,
        /// named by m_carIdx, not all 22.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PacketSessionHistoryData
        {
            public PacketHeader m_header;               // Header

            public byte m_carIdx;                       // Index of the car this lap data relates to
            /// <summary>
            /// Counts the current partial lap. With m_numLaps = 3, laps 1 and 2 are complete and
            /// m_lapHistoryData_3 is still in progress.
            /// </summary>
            public byte m_numLaps;                      // Num laps in the data (including current partial lap)
            public byte m_numTyreStints;                // Number of tyre stints in the data

            public byte m_bestLapTimeLapNum;            // Lap the best lap time was achieved on
            public byte m_bestSector1LapNum;            // Lap the best Sector 1 time was achieved on
            public byte m_bestSector2LapNum;            // Lap the best Sector 2 time was achieved on
            public byte m_bestSector3LapNum;            // Lap the best Sector 3 time was achieved on

            /// <summary>
            /// The field suffix is the lap number: m_lapHistoryData_N holds lap N. All 100 are
            /// always present, whatever m_numLaps says.
            /// </summary>
            public LapHistoryData m_lapHistoryData_1;
            public LapHistoryData m_lapHistoryData_2;
            public LapHistoryData m_lapHistoryData_3;
            public LapHistoryData m_lapHistoryData_4;
            public LapHistoryData m_lapHistoryData_5;
            public LapHistoryData m_lapHistoryData_6;
            public LapHistoryData m_lapHistoryData_7;
            public LapHistoryData m_lapHistoryData_8;
            public LapHistoryData m_lapHistoryData_9;
            public LapHistoryData m_lapHistoryData_10;
            public LapHistoryData m_lapHistoryData_11;
            public LapHistoryData m_lapHistoryData_12;
            public LapHistoryData m_lapHistoryData_13;
            public LapHistoryData m_lapHistoryData_14;
            public LapHistoryData m_lapHistoryData_15;
            public LapHistoryData m_lapHistoryData_16;
            public LapHistoryData m_lapHistoryData_17;
            public LapHistoryData m_lapHistoryData_18;
            public LapHistoryData m_lapHistoryData_19;
            public LapHistoryData m_lapHistoryData_20;
            public LapHistoryData m_lapHistoryData_21;
            public LapHistoryData m_lapHistoryData_22;
            public LapHistoryData m_lapHistoryData_23;
            public LapHistoryData m_lapHistoryData_24;
            public LapHistoryData m_lapHistoryData_25;
            public LapHistoryData m_lapHistoryData_26;
            public LapHistoryData m_lapHistoryData_27;
            public LapHistoryData m_lapHistoryData_28;
            public LapHistoryData m_lapHistoryData_29;
            public LapHistoryData m_lapHistoryData_30;
            public LapHistoryData m_lapHistoryData_31;
            public LapHistoryData m_lapHistoryData_32;
            public LapHistoryData m_lapHistoryData_33;
            public LapHistoryData m_lapHistoryData_34;
            public LapHistoryData m_lapHistoryData_35;
            public LapHistoryData m_lapHistoryData_36;
            public LapHistoryData m_lapHistoryData_37;
            public LapHistoryData m_lapHistoryData_38;
            public LapHistoryData m_lapHistoryData_39;
            public LapHistoryData m_lapHistoryData_40;
            public LapHistoryData m_lapHistoryData_41;
            public LapHistoryData m_lapHistoryData_42;
            public LapHistoryData m_lapHistoryData_43;
            public LapHistoryData m_lapHistoryData_44;
            public LapHistoryData m_lapHistoryData_45;
            public LapHistoryData m_lapHistoryData_46;
            public LapHistoryData m_lapHistoryData_47;
            public LapHistoryData m_lapHistoryData_48;
            public LapHistoryData m_lapHistoryData_49;
            public LapHistoryData m_lapHistoryData_50;
            public LapHistoryData m_lapHistoryData_51;
            public LapHistoryData m_lapHistoryData_52;
            public LapHistoryData m_lapHistoryData_53;
            public LapHistoryData m_lapHistoryData_54;
            public LapHistoryData m_lapHistoryData_55;
            public LapHistoryData m_lapHistoryData_56;
            public LapHistoryData m_lapHistoryData_57;
            public LapHistoryData m_lapHistoryData_58;
            public LapHistoryData m_lapHistoryData_59;
            public LapHistoryData m_lapHistoryData_60;
            public LapHistoryData m_lapHistoryData_61;
            public LapHistoryData m_lapHistoryData_62;
            public LapHistoryData m_lapHistoryData_63;
            public LapHistoryData m_lapHistoryData_64;
            public LapHistoryData m_lapHistoryData_65;
            public LapHistoryData m_lapHistoryData_66;
            public LapHistoryData m_lapHistoryData_67;
            public LapHistoryData m_lapHistoryData_68;
            public LapHistoryData m_lapHistoryData_69;
            public LapHistoryData m_lapHistoryData_70;
            public LapHistoryData m_lapHistoryData_71;
            public LapHistoryData m_lapHistoryData_72;
            public LapHistoryData m_lapHistoryData_73;
            public LapHistoryData m_lapHistoryData_74;
            public LapHistoryData m_lapHistoryData_75;
            public LapHistoryData m_lapHistoryData_76;
            public LapHistoryData m_lapHistoryData_77;
            public LapHistoryData m_lapHistoryData_78;
            public LapHistoryData m_lapHistoryData_79;
            public LapHistoryData m_lapHistoryData_80;
            public LapHistoryData m_lapHistoryData_81;
            public LapHistoryData m_lapHistoryData_82;
            public LapHistoryData m_lapHistoryData_83;
            public LapHistoryData m_lapHistoryData_84;
            public LapHistoryData m_lapHistoryData_85;
            public LapHistoryData m_lapHistoryData_86;
            public LapHistoryData m_lapHistoryData_87;
            public LapHistoryData m_lapHistoryData_88;
            public LapHistoryData m_lapHistoryData_89;
            public LapHistoryData m_lapHistoryData_90;
            public LapHistoryData m_lapHistoryData_91;
            public LapHistoryData m_lapHistoryData_92;
            public LapHistoryData m_lapHistoryData_93;
            public LapHistoryData m_lapHistoryData_94;
            public LapHistoryData m_lapHistoryData_95;
            public LapHistoryData m_lapHistoryData_96;
            public LapHistoryData m_lapHistoryData_97;
            public LapHistoryData m_lapHistoryData_98;
            public LapHistoryData m_lapHistoryData_99;
            public LapHistoryData m_lapHistoryData_100;

            /// <summary>
            /// Eight stint slots, always present. m_numTyreStints says how many hold data.
            /// </summary>
            public TyreStintHistoryData m_tyreStintsHistoryData_1;
            public TyreStintHistoryData m_tyreStintsHistoryData_2;
            public TyreStintHistoryData m_tyreStintsHistoryData_3;
            public TyreStintHistoryData m_tyreStintsHistoryData_4;
            public TyreStintHistoryData m_tyreStintsHistoryData_5;
            public TyreStintHistoryData m_tyreStintsHistoryData_6;
            public TyreStintHistoryData m_tyreStintsHistoryData_7;
            public TyreStintHistoryData m_tyreStintsHistoryData_8;
        }

        /// <summary>
        /// Array form of PacketSessionHistoryData. Indices here are zero-based, so lap N is
        /// m_lapHistoryData[N - 1] and stint N is m_tyreStintsHistoryData[N - 1].
        /// </summary>
        public class PacketSessionHistoryDataNew
        {
            public PacketHeader m_header;               // Header

            public byte m_carIdx;                       // Index of the car this lap data relates to
            public byte m_numLaps;                      // Num laps in the data (including current partial lap)
            public byte m_numTyreStints;                // Number of tyre stints in the data

            public byte m_bestLapTimeLapNum;            // Lap the best lap time was achieved on
            public byte m_bestSector1LapNum;            // Lap the best Sector 1 time was achieved on
            public byte m_bestSector2LapNum;            // Lap the best Sector 2 time was achieved on
            public byte m_bestSector3LapNum;            // Lap the best Sector 3 time was achieved on

            /// <summary>
            /// The initializer gives a fresh instance 100 zeroed entries.
            /// ToPacketSessionHistoryDataNew replaces this array with its own.
            /// </summary>
            public LapHistoryData[] m_lapHistoryData = new LapHistoryData[100];	// 100 laps of data max

            public TyreStintHistoryData[] m_tyreStintsHistoryData = new TyreStintHistoryData[8];		// 8 tyre stints max
        }

        /// <summary>
        /// Copies all 100 laps and 8 stints, including slots past m_numLaps and m_numTyreStints.
        /// Use the counts, not the array lengths, to know how many entries are filled. Each element
        /// is a struct copy, so changing the result does not affect the source.
        /// </summary>
        public static PacketSessionHistoryDataNew ToPacketSessionHistoryDataNew(PacketSessionHistoryData packetSessionHistoryData)
        {
            return new PacketSessionHistoryDataNew
            {
                m_header = packetSessionHistoryData.m_header,
                m_carIdx = packetSessionHistoryData.m_carIdx,
                m_numLaps = packetSessionHistoryData.m_numLaps,
                m_numTyreStints = packetSessionHistoryData.m_numTyreStints,
                m_bestLapTimeLapNum = packetSessionHistoryData.m_bestLapTimeLapNum,
                m_bestSector1LapNum = packetSessionHistoryData.m_bestSector1LapNum,
                m_bestSector2LapNum = packetSessionHistoryData.m_bestSector2LapNum,
                m_bestSector3LapNum = packetSessionHistoryData.m_bestSector3LapNum,
                m_lapHistoryData = new LapHistoryData[]
                {
                    packetSessionHistoryData.m_lapHistoryData_1,
                    packetSessionHistoryData.m_lapHistoryData_2,
                    packetSessionHistoryData.m_lapHistoryData_3,
                    packetSessionHistoryData.m_lapHistoryData_4,
                    packetSessionHistoryData.m_lapHistoryData_5,
                    packetSessionHistoryData.m_lapHistoryData_6,
                    packetSessionHistoryData.m_lapHistoryData_7,
                    packetSessionHistoryData.m_lapHistoryData_8,
                    packetSessionHistoryData.m_lapHistoryData_9,
                    packetSessionHistoryData.m_lapHistoryData_10,
                    packetSessionHistoryData.m_lapHistoryData_11,
                    packetSessionHistoryData.m_lapHistoryData_12,
                    packetSessionHistoryData.m_lapHistoryData_13,
                    packetSessionHistoryData.m_lapHistoryData_14,
                    packetSessionHistoryData.m_lapHistoryData_15,
                    packetSessionHistoryData.m_lapHistoryData_16,
                    packetSessionHistoryData.m_lapHistoryData_17,
                    packetSessionHistoryData.m_lapHistoryData_18,
                    packetSessionHistoryData.m_lapHistoryData_19,
                    packetSessionHistoryData.m_lapHistoryData_20,
                    packetSessionHistoryData.m_lapHistoryData_21,
                    packetSessionHistoryData.m_lapHistoryData_22,
                    packetSessionHistoryData.m_lapHistoryData_23,
                    packetSessionHistoryData.m_lapHistoryData_24,
                    packetSessionHistoryData.m_lapHistoryData_25,
                    packetSessionHistoryData.m_lapHistoryData_26,
                    packetSessionHistoryData.m_lapHistoryData_27,
                    packetSessionHistoryData.m_lapHistoryData_28,
                    packetSessionHistoryData.m_lapHistoryData_29,
                    packetSessionHistoryData.m_lapHistoryData_30,
                    packetSessionHistoryData.m_lapHistoryData_31,
                    packetSessionHistoryData.m_lapHistoryData_32,
                    packetSessionHistoryData.m_lapHistoryData_33,
                    packetSessionHistoryData.m_lapHistoryData_34,
                    packetSessionHistoryData.m_lapHistoryData_35,
                    packetSessionHistoryData.m_lapHistoryData_36,
                    packetSessionHistoryData.m_lapHistoryData_37,
                    packetSessionHistoryData.m_lapHistoryData_38,
                    packetSessionHistoryData.m_lapHistoryData_39,
                    packetSessionHistoryData.m_lapHistoryData_40,
                    packetSessionHistoryData.m_lapHistoryData_41,
                    packetSessionHistoryData.m_lapHistoryData_42,
                    packetSessionHistoryData.m_lapHistoryData_43,
                    packetSessionHistoryData.m_lapHistoryData_44,
                    packetSessionHistoryData.m_lapHistoryData_45,
                    packetSessionHistoryData.m_lapHistoryData_46,
                    packetSessionHistoryData.m_lapHistoryData_47,
                    packetSessionHistoryData.m_lapHistoryData_48,
                    packetSessionHistoryData.m_lapHistoryData_49,
                    packetSessionHistoryData.m_lapHistoryData_50,
                    packetSessionHistoryData.m_lapHistoryData_51,
                    packetSessionHistoryData.m_lapHistoryData_52,
                    packetSessionHistoryData.m_lapHistoryData_53,
                    packetSessionHistoryData.m_lapHistoryData_54,
                    packetSessionHistoryData.m_lapHistoryData_55,
                    packetSessionHistoryData.m_lapHistoryData_56,
                    packetSessionHistoryData.m_lapHistoryData_57,
                    packetSessionHistoryData.m_lapHistoryData_58,
                    packetSessionHistoryData.m_lapHistoryData_59,
                    packetSessionHistoryData.m_lapHistoryData_60,
                    packetSessionHistoryData.m_lapHistoryData_61,
                    packetSessionHistoryData.m_lapHistoryData_62,
                    packetSessionHistoryData.m_lapHistoryData_63,
                    packetSessionHistoryData.m_lapHistoryData_64,
                    packetSessionHistoryData.m_lapHistoryData_65,
                    packetSessionHistoryData.m_lapHistoryData_66,
                    packetSessionHistoryData.m_lapHistoryData_67,
                    packetSessionHistoryData.m_lapHistoryData_68,
                    packetSessionHistoryData.m_lapHistoryData_69,
                    packetSessionHistoryData.m_lapHistoryData_70,
                    packetSessionHistoryData.m_lapHistoryData_71,
                    packetSessionHistoryData.m_lapHistoryData_72,
                    packetSessionHistoryData.m_lapHistoryData_73,
                    packetSessionHistoryData.m_lapHistoryData_74,
                    packetSessionHistoryData.m_lapHistoryData_75,
                    packetSessionHistoryData.m_lapHistoryData_76,
                    packetSessionHistoryData.m_lapHistoryData_77,
                    packetSessionHistoryData.m_lapHistoryData_78,
                    packetSessionHistoryData.m_lapHistoryData_79,
                    packetSessionHistoryData.m_lapHistoryData_80,
                    packetSessionHistoryData.m_lapHistoryData_81,
                    packetSessionHistoryData.m_lapHistoryData_82,
                    packetSessionHistoryData.m_lapHistoryData_83,
                    packetSessionHistoryData.m_lapHistoryData_84,
                    packetSessionHistoryData.m_lapHistoryData_85,
                    packetSessionHistoryData.m_lapHistoryData_86,
                    packetSessionHistoryData.m_lapHistoryData_87,
                    packetSessionHistoryData.m_lapHistoryData_88,
                    packetSessionHistoryData.m_lapHistoryData_89,
                    packetSessionHistoryData.m_lapHistoryData_90,
                    packetSessionHistoryData.m_lapHistoryData_91,
                    packetSessionHistoryData.m_lapHistoryData_92,
                    packetSessionHistoryData.m_lapHistoryData_93,
                    packetSessionHistoryData.m_lapHistoryData_94,
                    packetSessionHistoryData.m_lapHistoryData_95,
                    packetSessionHistoryData.m_lapHistoryData_96,
                    packetSessionHistoryData.m_lapHistoryData_97,
                    packetSessionHistoryData.m_lapHistoryData_98,
                    packetSessionHistoryData.m_lapHistoryData_99,
                    packetSessionHistoryData.m_lapHistoryData_100
                },
                m_tyreStintsHistoryData = new TyreStintHistoryData[]
                {
                    packetSessionHistoryData.m_tyreStintsHistoryData_1,
                    packetSessionHistoryData.m_tyreStintsHistoryData_2,
                    packetSessionHistoryData.m_tyreStintsHistoryData_3,
                    packetSessionHistoryData.m_tyreStintsHistoryData_4,
                    packetSessionHistoryData.m_tyreStintsHistoryData_5,
                    packetSessionHistoryData.m_tyreStintsHistoryData_6,
                    packetSessionHistoryData.m_tyreStintsHistoryData_7,
                    packetSessionHistoryData.m_tyreStintsHistoryData_8
                }
            };
        }

        /// <summary>
        /// Looks up a lap by its 1-based number: lapNum 1 returns m_lapHistoryData_1. This is the
        /// same entry as m_lapHistoryData[0] in PacketSessionHistoryDataNew.
        /// </summary>
        public static LapHistoryData GetLap(int lapNum, PacketSessionHistoryData packetSessionHistoryData)
        {
            // Any lapNum outside 1..100, including 0 and negatives, falls to the discard arm. That
            // arm returns default(LapHistoryData), with every field zero, rather than throwing.
            return lapNum switch
            {
                1 => packetSessionHistoryData.m_lapHistoryData_1,
                2 => packetSessionHistoryData.m_lapHistoryData_2,
                3 => packetSessionHistoryData.m_lapHistoryData_3,
                4 => packetSessionHistoryData.m_lapHistoryData_4,
                5 => packetSessionHistoryData.m_lapHistoryData_5,
                6 => packetSessionHistoryData.m_lapHistoryData_6,
                7 => packetSessionHistoryData.m_lapHistoryData_7,
                8 => packetSessionHistoryData.m_lapHistoryData_8,
                9 => packetSessionHistoryData.m_lapHistoryData_9,
                10 => packetSessionHistoryData.m_lapHistoryData_10,
                11 => packetSessionHistoryData.m_lapHistoryData_11,
                12 => packetSessionHistoryData.m_lapHistoryData_12,
                13 => packetSessionHistoryData.m_lapHistoryData_13,
                14 => packetSessionHistoryData.m_lapHistoryData_14,
                15 => packetSessionHistoryData.m_lapHistoryData_15,
                16 => packetSessionHistoryData.m_lapHistoryData_16,
                17 => packetSessionHistoryData.m_lapHistoryData_17,
                18 => packetSessionHistoryData.m_lapHistoryData_18,
                19 => packetSessionHistoryData.m_lapHistoryData_19,
                20 => packetSessionHistoryData.m_lapHistoryData_20,
                21 => packetSessionHistoryData.m_lapHistoryData_21,
                22 => packetSessionHistoryData.m_lapHistoryData_22,
                23 => packetSessionHistoryData.m_lapHistoryData_23,
                24 => packetSessionHistoryData.m_lapHistoryData_24,
                25 => packetSessionHistoryData.m_lapHistoryData_25,
                26 => packetSessionHistoryData.m_lapHistoryData_26,
                27 => packetSessionHistoryData.m_lapHistoryData_27,
                28 => packetSessionHistoryData.m_lapHistoryData_28,
                29 => packetSessionHistoryData.m_lapHistoryData_29,
                30 => packetSessionHistoryData.m_lapHistoryData_30,
                31 => packetSessionHistoryData.m_lapHistoryData_31,
                32 => packetSessionHistoryData.m_lapHistoryData_32,
                33 => packetSessionHistoryData.m_lapHistoryData_33,
                34 => packetSessionHistoryData.m_lapHistoryData_34,
                35 => packetSessionHistoryData.m_lapHistoryData_35,
                36 => packetSessionHistoryData.m_lapHistoryData_36,
                37 => packetSessionHistoryData.m_lapHistoryData_37,
                38 => packetSessionHistoryData.m_lapHistoryData_38,
                39 => packetSessionHistoryData.m_lapHistoryData_39,
                40 => packetSessionHistoryData.m_lapHistoryData_40,
                41 => packetSessionHistoryData.m_lapHistoryData_41,
                42 => packetSessionHistoryData.m_lapHistoryData_42,
                43 => packetSessionHistoryData.m_lapHistoryData_43,
                44 => packetSessionHistoryData.m_lapHistoryData_44,
                45 => packetSessionHistoryData.m_lapHistoryData_45,
                46 => packetSessionHistoryData.m_lapHistoryData_46,
                47 => packetSessionHistoryData.m_lapHistoryData_47,
                48 => packetSessionHistoryData.m_lapHistoryData_48,
                49 => packetSessionHistoryData.m_lapHistoryData_49,
                50 => packetSessionHistoryData.m_lapHistoryData_50,
                51 => packetSessionHistoryData.m_lapHistoryData_51,
                52 => packetSessionHistoryData.m_lapHistoryData_52,
                53 => packetSessionHistoryData.m_lapHistoryData_53,
                54 => packetSessionHistoryData.m_lapHistoryData_54,
                55 => packetSessionHistoryData.m_lapHistoryData_55,
                56 => packetSessionHistoryData.m_lapHistoryData_56,
                57 => packetSessionHistoryData.m_lapHistoryData_57,
                58 => packetSessionHistoryData.m_lapHistoryData_58,
                59 => packetSessionHistoryData.m_lapHistoryData_59,
                60 => packetSessionHistoryData.m_lapHistoryData_60,
                61 => packetSessionHistoryData.m_lapHistoryData_61,
                62 => packetSessionHistoryData.m_lapHistoryData_62,
                63 => packetSessionHistoryData.m_lapHistoryData_63,
                64 => packetSessionHistoryData.m_lapHistoryData_64,
                65 => packetSessionHistoryData.m_lapHistoryData_65,
                66 => packetSessionHistoryData.m_lapHistoryData_66,
                67 => packetSessionHistoryData.m_lapHistoryData_67,
                68 => packetSessionHistoryData.m_lapHistoryData_68,
                69 => packetSessionHistoryData.m_lapHistoryData_69,
                70 => packetSessionHistoryData.m_lapHistoryData_70,
                71 => packetSessionHistoryData.m_lapHistoryData_71,
                72 => packetSessionHistoryData.m_lapHistoryData_72,
                73 => packetSessionHistoryData.m_lapHistoryData_73,
                74 => packetSessionHistoryData.m_lapHistoryData_74,
                75 => packetSessionHistoryData.m_lapHistoryData_75,
                76 => packetSessionHistoryData.m_lapHistoryData_76,
                77 => packetSessionHistoryData.m_lapHistoryData_77,
                78 => packetSessionHistoryData.m_lapHistoryData_78,
                79 => packetSessionHistoryData.m_lapHistoryData_79,
                80 => packetSessionHistoryData.m_lapHistoryData_80,
                81 => packetSessionHistoryData.m_lapHistoryData_81,
                82 => packetSessionHistoryData.m_lapHistoryData_82,
                83 => packetSessionHistoryData.m_lapHistoryData_83,
                84 => packetSessionHistoryData.m_lapHistoryData_84,
                85 => packetSessionHistoryData.m_lapHistoryData_85,
                86 => packetSessionHistoryData.m_lapHistoryData_86,
                87 => packetSessionHistoryData.m_lapHistoryData_87,
                88 => packetSessionHistoryData.m_lapHistoryData_88,
                89 => packetSessionHistoryData.m_lapHistoryData_89,
                90 => packetSessionHistoryData.m_lapHistoryData_90,
                91 => packetSessionHistoryData.m_lapHistoryData_91,
                92 => packetSessionHistoryData.m_lapHistoryData_92,
                93 => packetSessionHistoryData.m_lapHistoryData_93,
                94 => packetSessionHistoryData.m_lapHistoryData_94,
                95 => packetSessionHistoryData.m_lapHistoryData_95,
                96 => packetSessionHistoryData.m_lapHistoryData_96,
                97 => packetSessionHistoryData.m_lapHistoryData_97,
                98 => packetSessionHistoryData.m_lapHistoryData_98,
                99 => packetSessionHistoryData.m_lapHistoryData_99,
                100 => packetSessionHistoryData.m_lapHistoryData_100,
                _ => default
            };
        }
        /// <summary>
        /// Define all the codes for the above
        /// </summary>
        public enum ButtonFlag
        {
            /// <summary>
            /// Each value is a single bit and the set ends at 0x00080000 (bit 19), so any mix fits
            /// the uint m_buttonStatus. Example: a status of 0x00000003 means Cross_or_A and
            /// Triangle_or_Y are both down.
            /// </summary>
            Cross_or_A = 0x00000001,
            Triangle_or_Y = 0x00000002,
            Circle_or_B = 0x00000004,
            Square_or_X = 0x00000008,
            D_Pad_Left = 0x00000010,
            D_Pad_Right = 0x00000020,
            D_Pad_Up = 0x00000040,
            D_Pad_Down = 0x00000080,
            Options_or_Menu = 0x00000100,
            L1_or_LB = 0x00000200,
            R1_or_RB = 0x00000400,
            L2_or_LT = 0x00000800,
            R2_or_RT = 0x00001000,
            Left_Stick_Click = 0x00002000,
            Right_Stick_Click = 0x00004000,
            Right_Stick_Left = 0x00008000,
            Right_Stick_Right = 0x00010000,
            Right_Stick_Up = 0x00020000,
            Right_Stick_Down = 0x00040000,
            Special = 0x00080000,
        }

        /// <summary>
        /// Values run 0..51 by position, matching Penalty.infringementType. Inserting a member
        /// shifts everything after it: for example, Pit_lane_speeding is 17 and Mandatory_pitstop
        /// is 51.
        /// </summary>
        public enum InfringementMeasning
        {
            Blocking_by_slow_driving = 0,
            Blocking_by_wrong_way_driving,
            Reversing_off_the_start_line,
            Big_Collision,
            Small_Collision,
            Collision_failed_to_hand_back_position_single,
            Collision_failed_to_hand_back_position_multiple,
            Corner_cutting_gained_time,
            Corner_cutting_overtake_single,
            Corner_cutting_overtake_multiple,
            Crossed_pit_exit_lane,
            Ignoring_blue_flags,
            Ignoring_yellow_flags,
            Ignoring_drive_through,
            Too_many_drive_throughs,
            Drive_through_reminder_serve_within_n_laps,
            Drive_through_reminder_serve_this_lap,
            Pit_lane_speeding,
            Parked_for_too_long,
            Ignoring_tyre_regulations,
            Too_many_penalties,
            Multiple_warnings,
            Approaching_disqualification,
            Tyre_regulations_select_single,
            Tyre_regulations_select_multiple,
            Lap_invalidated_corner_cutting,
            Lap_invalidated_running_wide,
            Corner_cutting_ran_wide_gained_time_minor,
            Corner_cutting_ran_wide_gained_time_significant,
            Corner_cutting_ran_wide_gained_time_extreme,
            Lap_invalidated_wall_riding,
            Lap_invalidated_flashback_used,
            Lap_invalidated_reset_to_track,
            Blocking_the_pitlane,
            Jump_start,
            Safety_car_to_car_collision,
            Safety_car_illegal_overtake,
            Safety_car_exceeding_allowed_pace,
            Virtual_safety_car_exceeding_allowed_pace,
            Formation_lap_below_allowed_speed,
            Retired_mechanical_failure,
            Retired_terminally_damaged,
            Safety_car_falling_too_far_back,
            Black_flag_timer,
            Unserved_stop_go_penalty,
            Unserved_drive_through_penalty,
            Engine_component_change,
            Gearbox_change,
            League_grid_penalty,
            Retry_penalty,
            Illegal_time_gain,
            Mandatory_pitstop,
        }

        /// <summary>
        /// Values run 0..17 by position, matching Penalty.penaltyType. Inserting or removing a
        /// member shifts every later value: for example, Warning is 5 and Black_flag_timer is 17.
        /// </summary>
        public enum PenaltyType
        {
            Drive_through = 0,
            Stop_Go,
            Grid_penalty,
            Penalty_reminder,
            Time_penalty,
            Warning,
            Disqualified,
            Removed_from_formation_lap,
            Parked_too_long_timer,
            Tyre_regulations,
            This_lap_invalidated,
            This_and_next_lap_invalidated,
            This_lap_invalidated_without_reason,
            This_and_next_lap_invalidated_without_reason,
            This_and_previous_lap_invalidated,
            This_and_previous_lap_invalidated_without_reason,
            Retired,
            Black_flag_timer
        }

        /// <summary>
        /// Byte-backed so it occupies the one byte that SessionData and PacketSessionDataNew give
        /// it. The values run 0..13 in the order the field comments list them, so Race is 10 and TT
        /// is 13.
        /// </summary>
        public enum SessionType : byte
        {
            Unknown = 0,
            P1,
            P2,
            P3,
            Short_P,
            Q1,
            Q2,
            Q3,
            Short_Q,
            OSQ,
            Race,
            Race_2,
            Race_3,
            TT
        }

        /// <summary>
        /// 39 bytes with Pack = 1: four wear floats (16), then 23 single bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CarDamageData
        {
            public float m_tyresWearRL;                // Tyre wear (percentage)
            public float m_tyresWearRR;                // Tyre wear (percentage)
            public float m_tyresWearFL;                // Tyre wear (percentage)
            public float m_tyresWearFR;                // Tyre wear (percentage)
            public byte m_tyresDamageRL;            // Tyre damage (percentage)
            public byte m_tyresDamageRR;            // Tyre damage (percentage)
            public byte m_tyresDamageFL;            // Tyre damage (percentage)
            public byte m_tyresDamageFR;            // Tyre damage (percentage)
            public byte m_brakesDamageRL;           // Brakes damage (percentage)
            public byte m_brakesDamageRR;           // Brakes damage (percentage)
            public byte m_brakesDamageFL;           // Brakes damage (percentage)
            public byte m_brakesDamageFR;           // Brakes damage (percentage)
            public byte m_frontLeftWingDamage;      // Front left wing damage (percentage)
            public byte m_frontRightWingDamage;     // Front right wing damage (percentage)
            public byte m_rearWingDamage;           // Rear wing damage (percentage)
            public byte m_floorDamage;              // Floor damage (percentage)
            public byte m_diffuserDamage;           // Diffuser damage (percentage)
            public byte m_sidepodDamage;            // Sidepod damage (percentage)
            public byte m_drsFault;                 // Indicator for DRS fault, 0 = OK, 1 = fault
            public byte m_gearBoxDamage;            // Gear box damage (percentage)
            public byte m_engineDamage;             // Engine damage (percentage)
            public byte m_engineMGUHWear;           // Engine wear MGU-H (percentage)
            public byte m_engineESWear;             // Engine wear ES (percentage)
            public byte m_engineCEWear;             // Engine wear CE (percentage)
            public byte m_engineICEWear;            // Engine wear ICE (percentage)
            public byte m_engineMGUKWear;           // Engine wear MGU-K (percentage)
            public byte m_engineTCWear;             // Engine wear TC (percentage)
        }

        /// <summary>
        /// F1 2021
        /// </summary>

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CarMotionData
        {
            /// <summary>
            /// 60 bytes with Pack = 1: six floats, six Int16 direction values, then six floats.
            /// </summary>
            public float m_worldPositionX;           // World space X position
            public float m_worldPositionY;           // World space Y position
            public float m_worldPositionZ;           // World space Z position
            public float m_worldVelocityX;           // Velocity in world space X
            public float m_worldVelocityY;           // Velocity in world space Y
            public float m_worldVelocityZ;           // Velocity in world space Z
            public Int16 m_worldForwardDirX;         // World space forward X direction (normalised)
            public Int16 m_worldForwardDirY;         // World space forward Y direction (normalised)
            public Int16 m_worldForwardDirZ;         // World space forward Z direction (normalised)
            public Int16 m_worldRightDirX;           // World space right X direction (normalised)
            public Int16 m_worldRightDirY;           // World space right Y direction (normalised)
            public Int16 m_worldRightDirZ;           // World space right Z direction (normalised)
            public float m_gForceLateral;            // Lateral G-Force component
            public float m_gForceLongitudinal;       // Longitudinal G-Force component
            public float m_gForceVertical;           // Vertical G-Force component
            public float m_yaw;                      // Yaw angle in radians
            public float m_pitch;                    // Pitch angle in radians
            public float m_roll;                     // Roll angle in radians
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CarStatusData
        {
            /// <summary>
            /// 47 bytes with Pack = 1. m_fuelintank starts at offset 5, straight after the five
            /// leading bytes.
            /// </summary>
            public byte m_tractionControl;			// 0 (off) - 2 (high)
            public byte m_antiLockBrakes;			// 0 (off) - 1 (on)
            public byte m_fuelMix;					// Fuel mix - 0 = lean, 1 = standard, 2 = rich, 3 = max
            public byte m_frontBrakeBias;			// Front brake bias (percentage)
            public byte m_pitLimiterStatus;			// Pit limiter status - 0 = off, 1 = on
            public float m_fuelintank;                // Current fuel mass
            public float m_fuelCapacity;              // Fuel capacity
            public float m_fuelRemainingLaps;         // Fuel remaining in terms of laps (value on MFD)
            public ushort m_maxRPM;					// Cars max RPM, point of rev limiter
            public ushort m_idleRPM;					// Cars idle RPM
            public byte m_maxGears;					// Maximum number of gears
            public byte m_drsAllowed;				// 0 = not allowed, 1 = allowed, -1 = unknown
            public ushort m_drsActivationDistance;	// 0 = DRS not available, non-zero - DRS will be available

            // in [X] metres
            public byte m_actualTyreCompound;		// F1 Modern - 16 = C5, 17 = C4, 18 = C3, 19 = C2, 20 = C1
                                                    // 21 = C0, 7 = inter, 8 = wet
                                                    // F1 Classic - 9 = dry, 10 = wet
                                                    // F2 – 11 = super soft, 12 = soft, 13 = medium, 14 = hard
                                                    // 15 = wet
            public byte m_tyreVisualCompound;		// F1 visual (can be different from actual compound)
                                                    // 16 = soft, 17 = medium, 18 = hard, 7 = inter, 8 = wet
                                                    // F1 Classic – same as above
                                                    // F2 ‘19, 15 = wet, 19 = super soft, 20 = soft
                                                    // 21 = medium , 22 = hard

            public byte m_tyresAgeLaps;				// Age in laps of the current set of tyres
            /// <summary>
            /// Signed, so the -1 "invalid/unknown" value reads as -1.
            /// </summary>
            public sbyte m_vehicleFiaFlags;			// -1 = invalid/unknown, 0 = none, 1 = green
            // 2 = blue, 3 = yellow
            public float m_ersStoreEnergy;				// ERS energy store in Joules
            public byte m_ersDeployMode;				// ERS deployment mode, 0 = none, 1 = medium
                                                        // 2 = hotlap, 3 = overtake
            public float m_ersHarvestedThisLapMGUK;		// ERS energy harvested this lap by MGU-K
            public float m_ersHarvestedThisLapMGUH;		// ERS energy harvested this lap by MGU-H
            public float m_ersDeployedThisLap;			// ERS energy deployed this lap
            public byte m_networkPaused;          //Whether the car is paused in a network game
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CarTelemetryData
        {
            /// <summary>
            /// 60 bytes with Pack = 1. The floats are not 4-byte aligned here: m_throttle starts at
            /// offset 2.
            /// </summary>
            public ushort m_speed;                    // Speed of car in kilometres per hour
            public float m_throttle;                  // Amount of throttle applied (0.0 to 1.0)
            public float m_steer;                     // Steering (-1.0 (full lock left) to 1.0 (full lock right))
            public float m_brake;                     // Amount of brake applied (0.0 to 1.0)
            public byte m_clutch;                    // Amount of clutch applied (0 to 100)
            /// <summary>
            /// Signed, so reverse is read as -1 and neutral as 0.
            /// </summary>
            public sbyte m_gear;                      // Gear selected (1-8, N=0, R=-1)
            public ushort m_engineRPM;                // Engine RPM
            public byte m_drs;                       // 0 = off, 1 = on
            public byte m_revLightsPercent;          // Rev lights indicator (percentage)
            /// <summary>
            /// Bits 0..14 map to LEDs from left to right. Example: 0x0007 means the three leftmost
            /// LEDs are lit.
            /// </summary>
            public ushort m_revLightsBitValue;			// Rev lights (bit 0 = leftmost LED, bit 14 = rightmost LED)
            public ushort m_brakesTemperatureRL;		// Brakes temperature (celsius)
            public ushort m_brakesTemperatureRR;
            public ushort m_brakesTemperatureFL;
            public ushort m_brakesTemperatureFR;
            public byte m_tyresSurfaceTemperatureRL;    // Tyre surface temperature (celsius)
            public byte m_tyresSurfaceTemperatureRR;
            public byte m_tyresSurfaceTemperatureFL;
            public byte m_tyresSurfaceTemperatureFR;
            public byte m_tyresInnerTemperatureRL;      // Tyre inner temperature (celsius)
            public byte m_tyresInnerTemperatureRR;
            public byte m_tyresInnerTemperatureFL;
            public byte m_tyresInnerTemperatureFR;
            public ushort m_engineTemperature;        // Engine temperature (celsius)
            public float m_tyresPressureRL;				// Tyres pressure (PSI)
            public float m_tyresPressureRR;
            public float m_tyresPressureFL;
            public float m_tyresPressureFR;
            public byte m_surfaceType1;			// Driving surface, see appendices
            public byte m_surfaceType2;			// Driving surface, see appendices
            public byte m_surfaceType3;			// Driving surface, see appendices
            public byte m_surfaceType4;			// Driving surface, see appendices 
        };

        /// <summary>
        /// 24 + 4 + 8 = 36 bytes with Pack = 1. These are the only fields in the file marshalled as
        /// by-value arrays.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct EventData
        {
            public PacketHeader m_header;               // Header

            /// <summary>
            /// SizeConst must stay 4. The switch in ToEventDataNew compares against four-character
            /// strings, and the 8-byte details block starts right after this array.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] m_eventStringCode;        // Event string code, see below
            /// <summary>
            /// SizeConst 8 matches the largest details struct, Flashback. Smaller details use only
            /// the leading bytes.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] m_eventDetails;           // Event details - should be interpreted differently
                                                    // for each type
        }
        /// <summary>
        /// Holds all the data for a single marshal zone
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct MarshalZone
        {
            /// <summary>
            /// 5 bytes with Pack = 1, so 21 zones take 105 bytes of SessionData.
            /// </summary>
            public float m_zoneStart;             // Fraction (0..1) of way through the lap the marshal zone starts
            /// <summary>
            /// Signed, so -1 reads as -1.
            /// </summary>
            public sbyte m_zoneFlag;			// -1 = invalid/unknown, 0 = none, 1 = green, 2 = blue, 3 = yellow, 4 = red  
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct LapData
        {
            /// <summary>
            /// 43 bytes per car with Pack = 1: 12 bytes of times, 12 of floats, 14 single bytes, 4
            /// bytes of pit timers and 1 final byte.
            /// </summary>
            public uint m_lastLapTimeInMS;           // Last lap time in milliseconds
            public uint m_currentLapTimeInMS;        // Current time around the lap in milliseconds
            public ushort m_sector1TimeInMS;          // Sector 1 time in milliseconds
            public ushort m_sector2TimeInMS;          // Sector 2 time in milliseconds
            public float m_lapDistance;              // Distance vehicle is around current lap in metres –
                                                     // could be negative if line hasn’t been crossed yet
            public float m_totalDistance;            // Total distance traveled in session in metres –
                                                     // could be negative if line hasn’t been crossed yet
            public float m_safetyCarDelta;           // Delta in seconds for safety car
            public byte m_carPosition;               // Car race position
            public byte m_currentLapNum;             // Current lap number
            public byte m_pitStatus;                 // 0 = none, 1 = pitting, 2 = in pit area
            public byte m_numPitStops;               // Number of pit stops taken in this race
            public byte m_sector;                    // 0 = sector1, 1 = sector2, 2 = sector3
            public byte m_currentLapInvalid;         // Current lap invalid - 0 = valid, 1 = invalid
            public byte m_penalties;                 // Accumulated time penalties in seconds to be added
            public byte m_warnings;                      // Accumulated number of warnings issued
            public byte m_numUnservedDriveThroughPens;  // Num drive through pens left to serve
            public byte m_numUnservedStopGoPens;        // Num stop go pens left to serve
            public byte m_gridPosition;              // Grid position the vehicle started the race in
            public byte m_driverStatus;              // Status of driver - 0 = in garage, 1 = flying lap
                                                     // 2 = in lap, 3 = out lap, 4 = on track
            public byte m_resultStatus;              // Result status - 0 = invalid, 1 = inactive, 2 = active
                                                     // 3 = finished, 4 = disqualified, 5 = not classified
                                                     // 6 = retired
            public byte m_pitLaneTimerActive;		 // Pit lane timing, 0 = inactive, 1 = active
            /// <summary>
            /// Stored as ushort, so at most 65535 ms, about 65.5 s, per value.
            /// </summary>
            public ushort m_pitLaneTimeInLaneInMS;    // If active, the current time spent in the pit lane in ms
            public ushort m_pitStopTimerInMS;         // Time of the actual pit stop in ms
            public byte m_pitStopShouldServePen;     // Whether the car should serve a penalty at this stop
        }

        /// <summary>
        /// 4 + 2 + 2 + 2 + 1 = 11 bytes with Pack = 1. 100 of these make up 1100 bytes of the
        /// session history packet.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct LapHistoryData
        {
            public uint m_lapTimeInMS;				// Lap time in milliseconds
            /// <summary>
            /// Sector times are ushort, so each holds at most 65535 ms (65.535 s). The lap total is
            /// a uint.
            /// </summary>
            public ushort m_sector1TimeInMS;			// Sector 1 time in milliseconds
            public ushort m_sector2TimeInMS;			// Sector 2 time in milliseconds
            public ushort m_sector3TimeInMS;			// Sector 3 time in milliseconds
            /// <summary>
            /// Read this byte with ValidFlag. Example: 0x0B = 1 + 2 + 8, meaning the lap, sector 1
            /// and sector 3 are valid and sector 2 is not.
            /// </summary>
            public byte m_lapValidBitFlags;           // 0x01 bit set-lap valid,      0x02 bit set-sector 1 
        }                                             // valid, 0x04 bit set-sector 2 valid, 0x08 bit set-sector 3 valid

        /// <summary>
        /// 2 + 1 + 1 + 1 + 1 + 8 + 4 + 4 + 1 + 1 = 24 bytes with Pack = 1. Every packet struct here
        /// begins with this header, so m_packetId always sits at byte offset 5. It can be read
        /// there before choosing which struct to marshal the rest into.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PacketHeader
        {
            public UInt16 m_packetFormat;          // 2021
            public byte m_gameMajorVersion;       // Game major version - "X.00"
            public byte m_gameMinorVersion;       // Game minor version - "1.XX"
            public byte m_packetVersion;          // Version of this packet type, all start from 1
            /// <summary>
            /// PacketType is byte-backed, so this field takes exactly one byte. Changing the enum's
            /// base type would move m_sessionUID and every later field.
            /// </summary>
            public PacketType m_packetId;         // Identifier for the packet type, see below
            public UInt64 m_sessionUID;            // Unique identifier for the session
            public float m_sessionTime;           // Session timestamp
            public UInt32 m_frameIdentifier;       // Identifier for the frame the data was retrieved on
            /// <summary>
            /// Zero-based index into the 22-entry arrays of the ...New classes. Index 0 is
            /// m_carMotionData1, m_lapData1 and so on in the flat structs; index 21 is the 22nd
            /// field.
            /// </summary>
            public byte m_playerCarIndex;         // Index of player's car in the array
            public byte m_secondaryPlayerCarIndex; // Index of secondary player's car in the array (splitscreen)
                                                   // 255 if no second player
        }

        /// <summary>
        /// Bit positions match m_lapValidBitFlags in LapHistoryData. [Flags] lets several be
        /// combined, and HasFlag tests one of them.
        /// </summary>
        [Flags]
        public enum ValidFlag : byte
        {
            None = 0,
            Lap = 1 << 0,
            Sector_1 = 1 << 1,
            Sector_2 = 1 << 2,
            Sector_3 = 1 << 3
        }

        /// <summary>
        /// Data for all active participants in the session
        /// </summary>

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ParticipantData
        {
            /// <summary>
            /// 56 bytes with Pack = 1: 7 single bytes, the 48-byte m_48Bytes name, then
            /// m_yourTelemetry. The name is kept as a flat struct so no by-value array marshalling
            /// is needed.
            /// </summary>
            public byte m_aiControlled;        // Whether the vehicle is AI (1) or Human (0) controlled
            public byte m_driverId;            // Driver id - see appendix, 255 if network human
            public byte m_networkId;           // Network id – unique identifier for network players
            public byte m_teamId;              // Team id - see appendix
            public byte m_myTeam;              // My team flag – 1 = My Team, 0 = otherwise
            public byte m_raceNumber;          // Race number of the car 0 – 99
            public byte m_nationality;         // Nationality of the driver
            /// <summary>
            /// Decoded by GetName, so the string in ParticipantDataNew may be shorter than these
            /// bytes: NULs are removed and any prefix through ". " is dropped.
            /// </summary>
            public m_48Bytes m_name_bytes;           // Name of participant in UTF-8 format – null terminated
                                                     // Will be truncated with … (U+2026) if too long
            public byte m_yourTelemetry;       // The player's UDP setting, 0 = restricted, 1 = public
        }

        /// <summary>
        /// Array element of PacketParticipantDataNew. It is a class, so entries are references.
        /// </summary>
        public class ParticipantDataNew
        {
            public byte m_aiControlled;        // Whether the vehicle is AI (1) or Human (0) controlled
            public byte m_driverId;            // Driver id - see appendix, 255 if network human
            public byte m_networkId;           // Network id – unique identifier for network players
            public byte m_teamId;              // Team id - see appendix
            public byte m_myTeam;              // My team flag – 1 = My Team, 0 = otherwise
            public byte m_raceNumber;          // Race number of the car 0 – 99
            public byte m_nationality;         // Nationality of the driver
            /// <summary>
            /// Built by GetName. It never contains NUL, and it can be empty.
            /// </summary>
            public string m_name;           // Name of participant in UTF-8 format – null terminated
                                              // Will be truncated with … (U+2026) if too long
            public byte m_yourTelemetry;       // The player's UDP setting, 0 = restricted, 1 = public
        }

        /// <summary>
        /// Copies each byte field unchanged; only the name is transformed.
        /// </summary>
        public static ParticipantDataNew ToParticipantDataNew(ParticipantData participantData)
        {
            return new ParticipantDataNew()
            {
                m_aiControlled = participantData.m_aiControlled,
                m_driverId = participantData.m_driverId,
                m_networkId = participantData.m_networkId,
                m_teamId = participantData.m_teamId,
                m_myTeam = participantData.m_myTeam,
                m_raceNumber = participantData.m_raceNumber,
                m_nationality = participantData.m_nationality,
                m_name = GetName(participantData.m_name_bytes),
                m_yourTelemetry = participantData.m_yourTelemetry
            };
        }

        /// <summary>
        /// Turns a fixed 48-byte name field into a string. It decodes all 48 bytes as UTF-8,
        /// removes every NUL, then drops any leading part that ends in ". ". ToParticipantDataNew
        /// and ToLobbyInfoDataNew both call this, so participant and lobby names follow the same
        /// rules.
        /// </summary>
        private static string GetName(m_48Bytes m_name_bytes)
        {
            // The buffer must be exactly 48 bytes to match m_48Bytes. It must be filled in
            // m_name1..m_name48 order, because a UTF-8 character made of several bytes only
            // decodes if those bytes stay adjacent and in sequence.
            byte[] nameBytes = new byte[48];
            nameBytes[0] = m_name_bytes.m_name1;
            nameBytes[1] = m_name_bytes.m_name2;
            nameBytes[2] = m_name_bytes.m_name3;
            nameBytes[3] = m_name_bytes.m_name4;
            nameBytes[4] = m_name_bytes.m_name5;
            nameBytes[5] = m_name_bytes.m_name6;
            nameBytes[6] = m_name_bytes.m_name7;
            nameBytes[7] = m_name_bytes.m_name8;
            nameBytes[8] = m_name_bytes.m_name9;
            nameBytes[9] = m_name_bytes.m_name10;
            nameBytes[10] = m_name_bytes.m_name11;
            nameBytes[11] = m_name_bytes.m_name12;
            nameBytes[12] = m_name_bytes.m_name13;
            nameBytes[13] = m_name_bytes.m_name14;
            nameBytes[14] = m_name_bytes.m_name15;
            nameBytes[15] = m_name_bytes.m_name16;
            nameBytes[16] = m_name_bytes.m_name17;
            nameBytes[17] = m_name_bytes.m_name18;
            nameBytes[18] = m_name_bytes.m_name19;
            nameBytes[19] = m_name_bytes.m_name20;
            nameBytes[20] = m_name_bytes.m_name21;
            nameBytes[21] = m_name_bytes.m_name22;
            nameBytes[22] = m_name_bytes.m_name23;
            nameBytes[23] = m_name_bytes.m_name24;
            nameBytes[24] = m_name_bytes.m_name25;
            nameBytes[25] = m_name_bytes.m_name26;
            nameBytes[26] = m_name_bytes.m_name27;
            nameBytes[27] = m_name_bytes.m_name28;
            nameBytes[28] = m_name_bytes.m_name29;
            nameBytes[29] = m_name_bytes.m_name30;
            nameBytes[30] = m_name_bytes.m_name31;
            nameBytes[31] = m_name_bytes.m_name32;
            nameBytes[32] = m_name_bytes.m_name33;
            nameBytes[33] = m_name_bytes.m_name34;
            nameBytes[34] = m_name_bytes.m_name35;
            nameBytes[35] = m_name_bytes.m_name36;
            nameBytes[36] = m_name_bytes.m_name37;
            nameBytes[37] = m_name_bytes.m_name38;
            nameBytes[38] = m_name_bytes.m_name39;
            nameBytes[39] = m_name_bytes.m_name40;
            nameBytes[40] = m_name_bytes.m_name41;
            nameBytes[41] = m_name_bytes.m_name42;
            nameBytes[42] = m_name_bytes.m_name43;
            nameBytes[43] = m_name_bytes.m_name44;
            nameBytes[44] = m_name_bytes.m_name45;
            nameBytes[45] = m_name_bytes.m_name46;
            nameBytes[46] = m_name_bytes.m_name47;
            nameBytes[47] = m_name_bytes.m_name48;
            // All 48 bytes are decoded, including the bytes after the terminator. If a multi-byte
            // sequence is cut off at byte 48, Encoding.UTF8's default fallback decodes it to
            // U+FFFD instead of throwing.
            string name = Encoding.UTF8.GetString(nameBytes);
            // Replace removes every NUL wherever it sits, not just the trailing run, so the
            // returned string has no terminator. A field of 48 zero bytes becomes an empty string
            // and then passes through the prefix check unchanged.
            name = name.Replace("\0", "");
            // Only the first ". " is looked for. Example: "AB. CD" gives index 2 and returns "CD";
            // "AB. CD. EF" gives index 2 and returns "CD. EF".
            int index = name.IndexOf(". ");
            // The test is index > 0, not >= 0, so a name that starts with ". " is kept whole. A
            // name without ". " gives -1 and is also kept whole.
            if (index > 0)
            {
                // Adding 2 skips both the period and the space. If ". " is the last thing in the
                // string, the result is empty.
                name = name.Substring(index + 2);
            }
            return name;
        }

        /// <summary>
        /// 48 one-byte fields, 48 bytes with no padding. GetName reads them in m_name1..m_name48
        /// order, so the field order is the byte order of the name.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct m_48Bytes
        {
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

        /// <summary>
        /// 3 bytes with Pack = 1, so the 8 stints take 24 bytes at the end of
        /// PacketSessionHistoryData.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct TyreStintHistoryData
        {
            public byte m_endLap;                      // Lap the tyre usage ends on (255 of current tyre)
            public byte m_tyreActualCompound;          // Actual tyres used by this driver
            public byte m_tyreVisualCompound;          // Visual tyres used by this driver
        }

        /// <summary>
        /// 8 one-byte fields, so 56 samples take 448 bytes of SessionData.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct WeatherForecastSample
        {
            /// <summary>
            /// A plain byte, not SessionType, although the numbers in the comment are the same.
            /// Cast it to SessionType to compare.
            /// </summary>
            public byte m_sessionType;         // 0 = unknown, 1 = P1, 2 = P2, 3 = P3, 4 = Short P, 5 = Q1
                                               // 6 = Q2, 7 = Q3, 8 = Short Q, 9 = OSQ, 10 = R, 11 = R2
                                               // 12 = R3, 13 = Time Trial
            public byte m_timeOffset;              // Time in minutes the forecast is for
            public byte m_weather;                 // Weather - 0 = clear, 1 = light cloud, 2 = overcast
                                                   // 3 = light rain, 4 = heavy rain, 5 = storm
            public sbyte m_trackTemperature;       // Track temp in degrees celsius
            public sbyte m_trackTemperatureChange; // Track temp change – 0 = up, 1 = down, 2 = no change
            public sbyte m_airTemperature;         // Air temp in degrees celsius
            public sbyte m_airTemperatureChange;   // Air temp change – 0 = up, 1 = down, 2 = no change
            public byte m_rainPercentage;          // Rain percentage (0-100)
        }

    }
}
