using Race_Hub_Scripts.Services.Helpers;
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Assets.Race_Hub_Scripts.Services.SimData.GameClasses
{
    
    /// <summary>
    /// This class holds three groups: array-based classes that callers use, static converters that
    /// build them, and Pack = 1 structs whose field order is the byte layout of each packet. Only
    /// the structs carry a StructLayout. The classes hold arrays and strings and have no declared
    /// layout, so they cannot be filled straight from bytes.
    /// </summary>
    public class F12020UDPFormat
    {
        #region classconstructs
        /// <summary>
        /// Array-based form of PacketMotionData, built by ToPacketMotionDataNew. Without a
        /// StructLayout, its field order does not affect any byte layout.
        /// </summary>
        public class PacketMotionDataNew
        {
            public PacketHeader m_header; // Header

            /// <summary>
            /// 22 slots to match the 22 numbered fields in PacketMotionData. A new instance holds
            /// 22 zeroed CarMotionData values until filled.
            /// </summary>
            public CarMotionData[] m_carMotionData = new CarMotionData[22];

            // Extra player car ONLY data
            public float m_suspensionPositionRL; // Note: All wheel arrays have the following order:
            public float m_suspensionPositionRR; // RL, RR, FL, FR
            public float m_suspensionPositionFL; // RL, RR, FL, FR
            public float m_suspensionPositionFR; // RL, RR, FL, FR
            public float m_suspensionVelocityRL; // RL, RR, FL, FR
            public float m_suspensionVelocityRR; // RL, RR, FL, FR
            public float m_suspensionVelocityFL; // RL, RR, FL, FR
            public float m_suspensionVelocityFR; // RL, RR, FL, FR
            public float m_suspensionAccelerationRL; // RL, RR, FL, FR
            public float m_suspensionAccelerationRR; // RL, RR, FL, FR
            public float m_suspensionAccelerationFL; // RL, RR, FL, FR
            public float m_suspensionAccelerationFR; // RL, RR, FL, FR
            public float m_wheelSpeedRL; // Speed of each wheel
            public float m_wheelSpeedRR; // Speed of each wheel
            public float m_wheelSpeedFL; // Speed of each wheel
            public float m_wheelSpeedFR; // Speed of each wheel
            public float m_wheelSlipRL; // Slip ratio for each wheel
            public float m_wheelSlipRR; // Slip ratio for each wheel
            public float m_wheelSlipFL; // Slip ratio for each wheel
            public float m_wheelSlipFR; // Slip ratio for each wheel
            public float m_localVelocityX; // Velocity in local space
            public float m_localVelocityY; // Velocity in local space
            public float m_localVelocityZ; // Velocity in local space
            public float m_angularVelocityX; // Angular velocity x-component
            public float m_angularVelocityY; // Angular velocity y-component
            public float m_angularVelocityZ; // Angular velocity z-component
            public float m_angularAccelerationX; // Angular velocity x-component
            public float m_angularAccelerationY; // Angular velocity y-component
            public float m_angularAccelerationZ; // Angular velocity z-component
            public float m_frontWheelsAngle; // Current front wheels angle in radians
        }
        /// <summary>
        /// Array-based form of SessionData, built by ToSessionDataNew.
        /// </summary>
        public class PacketSessionDataNew
        {
            public PacketHeader m_header; // Header

            public byte m_weather; // Weather - 0 = clear, 1 = light cloud, 2 = overcast
                                   // 3 = light rain, 4 = heavy rain, 5 = storm
            public sbyte m_trackTemperature; // Track temp. in degrees celsius
            public sbyte m_airTemperature; // Air temp. in degrees celsius
            public byte m_totalLaps; // Total number of laps in this race
            public ushort m_trackLength; // Track length in metres
            public SessionType m_sessionType; // 0 = unknown, 1 = P1, 2 = P2, 3 = P3, 4 = Short P
                                              // 5 = Q1, 6 = Q2, 7 = Q3, 8 = Short Q, 9 = OSQ
                                              // 10 = Race, 11 = Race2, 12 = Time Trial
            public sbyte m_trackId; // -1 for unknown, 0-21 for tracks, see appendix
            public byte m_formula; // Formula, 0 = F1 Modern, 1 = F1 Classic, 2 = F2,
                                   // 3 = F1 Generic, 4 = Beta, 5 = Supercars
            public ushort m_sessionTimeLeft; // Time left in session in seconds
            public ushort m_sessionDuration; // Session duration in seconds
            public byte m_pitSpeedLimit; // Pit speed limit in kilometres per hour
            public byte m_gamePaused; // Whether the game is paused
            public byte m_isSpectating; // Whether the player is spectating
            public byte m_spectatorCarIndex; // Index of the car being spectated
            public byte m_sliProNativeSupport; // SLI Pro support, 0 = inactive, 1 = active
            public byte m_numMarshalZones; // Number of marshal zones to follow
            /// <summary>
            /// 21 slots, matching m_marshalZones1 to m_marshalZones21. The converter fills them by
            /// position.
            /// </summary>
            public MarshalZone[] m_marshalZones = new MarshalZone[21]; // List of marshal zones – max 21
            public byte m_safetyCarStatus; // 0 = no safety car, 1 = full safety car, 2 = VSC
            public byte m_networkGame; // 0 = offline, 1 = online
            public byte m_numWeatherForecastSamples; // Number of weather samples to follow
            /// <summary>
            /// 20 slots, two fewer than the car arrays, matching the twenty numbered samples in
            /// SessionData.
            /// </summary>
            public WeatherForecastSample[] m_weatherForecastSamples = new WeatherForecastSample[20]; // Array of weather forecast samples
        }
        public class PacketLapDataNew
        {
            public PacketHeader m_header; // Header
            /// <summary>
            /// The element type is a struct, so a new instance has 22 zeroed entries rather than
            /// nulls.
            /// </summary>
            public LapData[] m_lapData = new LapData[22];
        }
        /// <summary>
        /// The participants array holds class instances, so a new instance has 22 nulls until
        /// ToPacketParticipantDataNew fills every slot.
        /// </summary>
        public class PacketParticipantDataNew
        {
            public PacketHeader m_header; // Header

            public byte m_numActiveCars; // Number of active cars in the data – should match number of
                                         // cars on HUD
            public ParticipantDataNew[] m_participants = new ParticipantDataNew[22];
        }
        /// <summary>
        /// Participant with the name already decoded. In this file it is built through
        /// ToParticipantDataNew.
        /// </summary>
        public class ParticipantDataNew
        {
            public byte m_aiControlled; // Whether the vehicle is AI (1) or Human (0) controlled
            public byte m_driverId; // Driver id - see appendix
            public byte m_teamId; // Team id - see appendix
            public byte m_raceNumber; // Race number of the car
            public byte m_nationality; // Nationality of the driver

            /// <summary>
            /// Holds the text returned by GetName, not the raw bytes, so NULs and any ". " prefix
            /// are already removed.
            /// </summary>
            public string m_name; // Name of participant in UTF-8 format – null terminated
                                  // Will be truncated with … (U+2026) if too long
            public byte m_yourTelemetry; // The player's UDP setting, 0 = restricted, 1 = public
        }
        public class PacketCarSetupDataNew
        {
            public PacketHeader m_header; // Header
            public CarSetupData[] m_carSetups = new CarSetupData[22];
        }
        /// <summary>
        /// Array-based telemetry packet. The three bytes after m_buttonStatus are copied as they
        /// are.
        /// </summary>
        public class PacketCarTelemetryDataNew
        {
            public PacketHeader m_header; // Header
            public CarTelemetryData[] m_carTelemetryData = new CarTelemetryData[22];

            /// <summary>
            /// One bit per button in a 32-bit word. Bit n is tested with (m_buttonStatus &amp; (1u
            /// &lt;&lt; n)) != 0.
            /// </summary>
            public uint m_buttonStatus; // Bit flags specifying which buttons are being pressed
                                        // currently - see appendices

            // Added in Beta 3:
            public byte m_mfdPanelIndex; // Index of MFD panel open - 255 = MFD closed
                                         // Single player, race – 0 = Car setup, 1 = Pits
                                         // 2 = Damage, 3 = Engine, 4 = Temperatures
                                         // May vary depending on game mode
            public byte m_mfdPanelIndexSecondaryPlayer; // See above
            public sbyte m_suggestedGear; // Suggested gear for the player (1-8)
                                          // 0 if no gear suggested
        }
        public class PacketCarStatusDataNew
        {
            public PacketHeader m_header; // Header
            public CarStatusData[] m_carStatusData = new CarStatusData[22];
        }
        /// <summary>
        /// m_classificationData holds class instances and starts as 22 nulls until
        /// ToPacketFinalClassificationDataNew fills it.
        /// </summary>
        public class PacketFinalClassificationDataNew
        {
            public PacketHeader m_header; // Header
            public byte m_numCars; // Number of cars in the final classification
            public FinalClassificationDataNew[] m_classificationData = new FinalClassificationDataNew[22];
        }

        /// <summary>
        /// Array-based form of FinalClassificationData. As a class, it is stored by reference in
        /// m_classificationData.
        /// </summary>
        public class FinalClassificationDataNew
        {
            public byte m_position; // Finishing position
            public byte m_numLaps; // Number of laps completed
            public byte m_gridPosition; // Grid position of the car
            public byte m_points; // Number of points scored
            public byte m_numPitStops; // Number of pit stops made
            public byte m_resultStatus; // Result status - 0 = invalid, 1 = inactive, 2 = active
                                        // 3 = finished, 4 = disqualified, 5 = not classified
                                        // 6 = retired
            public float m_bestLapTime; // Best lap time of the session in seconds
            public double m_totalRaceTime; // Total race time in seconds without penalties
            public byte m_penaltiesTime; // Total penalties accumulated in seconds
            public byte m_numPenalties; // Number of penalties applied to this driver
            public byte m_numTyreStints; // Number of tyres stints up to maximum
            /// <summary>
            /// Length 8 matches the numbered stint fields. m_numTyreStints, not the array length,
            /// tells how many slots are in use.
            /// </summary>
            public byte[] m_tyreStintsActual = new byte[8]; // Actual tyres used by this driver
            public byte[] m_tyreStintsVisual = new byte[8]; // Visual tyres used by this driver
        }
        
        /// <summary>
        /// Array-based lobby packet, built by ToPacketLobbyInfoDataNew.
        /// </summary>
        public class PacketLobbyInfoDataNew
        {
            public PacketHeader m_header; // Header

            public byte m_numPlayers; // Number of players in the lobby data
            
            /// <summary>
            /// Struct elements, so a new instance has 22 default entries whose names are null.
            /// </summary>
            public LobbyInfoDataNew[] m_lobbyPlayers = new LobbyInfoDataNew[22];
        }

        /// <summary>
        /// A struct holding a string. Copying it copies the reference to the same string, and a
        /// default value has m_name null.
        /// </summary>
        public struct LobbyInfoDataNew
        {
            public byte m_aiControlled; // Whether the vehicle is AI (1) or Human (0) controlled
            public byte m_teamId; // Team id - see appendix (255 if no team currently selected)
            public byte m_nationality; // Nationality of the driver

            public string m_name; // Name of participant in UTF-8 format – null terminated
                                  // Will be truncated with ... (U+2026) if too long
            public byte m_readyStatus; // 0 = not ready, 1 = ready, 2 = spectating
        }

        /// <summary>
        /// Event packet with the code resolved to an enum and the details unpacked into a boxed
        /// struct.
        /// </summary>
        public class EventDataNew
        {
            public PacketHeader m_header; // Header
            /// <summary>
            /// The enum starts at 1, so a freshly constructed EventDataNew holds 0, which is no
            /// named member. It keeps that value until ToEventDataNew assigns one.
            /// </summary>
            public EventDataDetails.EventTypeEnum eventType; // Event string code, see below
            /// <summary>
            /// Holds a boxed details struct whose type follows eventType: the EventDataDetails
            /// struct of the same name for FastestLap, Retirement, TeamMateInPits, RaceWinner,
            /// Penalty and SpeedTrap. It is null for the other event types. Unboxing to the wrong
            /// struct type throws InvalidCastException, so the cast must follow eventType.
            /// </summary>
            public object m_eventObject;
        }
        /// <summary>
        /// Each details struct below uses Pack = 1 so its fields sit at the byte offsets of
        /// m_eventDetails. A float after a one-byte index therefore starts at offset 1.
        /// </summary>
        public class EventDataDetails
        {

            /// <summary>
            /// Numbering starts at 1 and Unknown is 12. ToEventDataNew maps each of the eleven
            /// four-letter codes it knows to exactly one member and everything else to Unknown.
            /// </summary>
            public enum EventTypeEnum
            {
                SessionStarted = 1,
                SessionEnded = 2,
                FastestLap = 3,
                Retirement = 4,
                DRSenabled = 5,
                DRSdisabled = 6,
                TeamMateInPits = 7,
                ChequeredFlag = 8,
                RaceWinner = 9,
                Penalty = 10,
                SpeedTrap = 11,
                Unknown = 12
            }

            // The fastest lap in a session.
            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            public struct FastestLap
            {
                public byte vehicleIdx; // Vehicle index of car achieving fastest lap
                public float lapTime; // Lap time is in seconds
            }
            // A penalty has been issued – details in event
            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            public struct Penalty
            {
                public byte penaltyType; // Penalty type – see Appendices
                public byte infringementType; // Infringement type – see Appendices
                public byte vehicleIdx; // Vehicle index of the car the penalty is applied to
                public byte otherVehicleIdx; // Vehicle index of the other car involved
                public byte time; // Time gained, or time spent doing action in seconds
                public byte lapNum; // Lap the penalty occurred on
                public byte placesGained; // Number of places gained by this 
            }
            // Race winner has been determined.
            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            public struct RaceWinner
            {
                public byte vehicleIdx; // vehicle index of the race winner
            }
            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            public struct Retirement
            {
                public byte vehicleIdx; // Vehicle index of car retiring
            }
            // A speed trap has been triggered by fastest speed
            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            public struct SpeedTrap
            {
                public byte vehicleIdx; // Vehicle index of the vehicle triggering speed trap
                public float speed; // Top speed achieved in kilometres per hour
            }
            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            public struct TeamMateInPits
            {
                public byte vehicleIdx; // Vehicle index of team mate
            }
        }
        #endregion
        #region legacy furmat for udpdata
        /// <summary>
        /// Maps a raw event packet to EventDataNew by its four-byte code. eventType always gets a
        /// value. m_eventObject is set only for FTLP, RTMT, TMPT, RCWN, PENA and SPTP, whose
        /// details carry data. For SSTA, SEND, DRSE, DRSD, CHQF and any unrecognised code it stays
        /// null.
        /// </summary>
        public static EventDataNew ToEventDataNew(EventData eventData)
        {
            EventDataNew eventDataNew = new EventDataNew();
            // PacketHeader is a struct, so the header is copied by value and the result shares
            // nothing with the source.
            eventDataNew.m_header = eventData.m_header; // Header

            // The four code bytes are decoded as UTF-8 and compared as an exact, case-sensitive
            // string. A lower-case letter, a NUL inside the code or any other differing byte falls
            // through to Unknown. Encoding.UTF8.GetString throws ArgumentNullException when
            // m_eventStringCode is null, which is the case for a default EventData never filled by
            // marshalling.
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
                    // FastestLap covers the first 5 of the 7 detail bytes with Pack = 1: a
                    // one-byte vehicle index, then a float lap time starting at offset 1.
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
                    // Penalty is seven single bytes and so covers the whole 7-byte details block.
                    // Any field added to that struct would no longer fit within m_eventDetails.
                    eventDataNew.m_eventObject = ByteCaster.GetStructure<EventDataDetails.Penalty>(eventData.m_eventDetails);
                    break;
                case "SPTP":
                    eventDataNew.eventType = EventDataDetails.EventTypeEnum.SpeedTrap;
                    // SpeedTrap has the same shape as FastestLap: a one-byte index followed by a
                    // float at offset 1, five bytes in all.
                    eventDataNew.m_eventObject = ByteCaster.GetStructure<EventDataDetails.SpeedTrap>(eventData.m_eventDetails);
                    break;
                // An unrecognised code does not throw. It yields Unknown with m_eventObject left
                // null, so callers must check eventType before touching the object.
                default:
                    eventDataNew.eventType = EventDataDetails.EventTypeEnum.Unknown;
                    break;
            }

            return eventDataNew;
        }
        /// <summary>
        /// Copies the marshalled motion struct into the array-based class. Numbered field k goes to
        /// slot k − 1, so m_carMotionData1 lands in [0] and m_carMotionData22 in [21].
        /// CarMotionData is a struct, so each slot receives its own copy.
        /// </summary>
        public static PacketMotionDataNew ToPacketMotionDataNew(PacketMotionData packetMotionData)
        {
            PacketMotionDataNew packetMotionDataNew = new PacketMotionDataNew();
            packetMotionDataNew.m_header = packetMotionData.m_header;

            packetMotionDataNew.m_carMotionData[0] = packetMotionData.m_carMotionData1;
            packetMotionDataNew.m_carMotionData[1] = packetMotionData.m_carMotionData2;
            packetMotionDataNew.m_carMotionData[2] = packetMotionData.m_carMotionData3;
            packetMotionDataNew.m_carMotionData[3] = packetMotionData.m_carMotionData4;
            packetMotionDataNew.m_carMotionData[4] = packetMotionData.m_carMotionData5;
            packetMotionDataNew.m_carMotionData[5] = packetMotionData.m_carMotionData6;
            packetMotionDataNew.m_carMotionData[6] = packetMotionData.m_carMotionData7;
            packetMotionDataNew.m_carMotionData[7] = packetMotionData.m_carMotionData8;
            packetMotionDataNew.m_carMotionData[8] = packetMotionData.m_carMotionData9;
            packetMotionDataNew.m_carMotionData[9] = packetMotionData.m_carMotionData10;
            packetMotionDataNew.m_carMotionData[10] = packetMotionData.m_carMotionData11;
            packetMotionDataNew.m_carMotionData[11] = packetMotionData.m_carMotionData12;
            packetMotionDataNew.m_carMotionData[12] = packetMotionData.m_carMotionData13;
            packetMotionDataNew.m_carMotionData[13] = packetMotionData.m_carMotionData14;
            packetMotionDataNew.m_carMotionData[14] = packetMotionData.m_carMotionData15;
            packetMotionDataNew.m_carMotionData[15] = packetMotionData.m_carMotionData16;
            packetMotionDataNew.m_carMotionData[16] = packetMotionData.m_carMotionData17;
            packetMotionDataNew.m_carMotionData[17] = packetMotionData.m_carMotionData18;
            packetMotionDataNew.m_carMotionData[18] = packetMotionData.m_carMotionData19;
            packetMotionDataNew.m_carMotionData[19] = packetMotionData.m_carMotionData20;
            packetMotionDataNew.m_carMotionData[20] = packetMotionData.m_carMotionData21;
            packetMotionDataNew.m_carMotionData[21] = packetMotionData.m_carMotionData22;

            packetMotionDataNew.m_suspensionPositionRL = packetMotionData.m_suspensionPositionRL;
            packetMotionDataNew.m_suspensionPositionRR = packetMotionData.m_suspensionPositionRR;
            packetMotionDataNew.m_suspensionPositionFL = packetMotionData.m_suspensionPositionFL;
            packetMotionDataNew.m_suspensionPositionFR = packetMotionData.m_suspensionPositionFR;
            packetMotionDataNew.m_suspensionVelocityRL = packetMotionData.m_suspensionVelocityRL;
            packetMotionDataNew.m_suspensionVelocityRR = packetMotionData.m_suspensionVelocityRR;
            packetMotionDataNew.m_suspensionVelocityFL = packetMotionData.m_suspensionVelocityFL;
            packetMotionDataNew.m_suspensionVelocityFR = packetMotionData.m_suspensionVelocityFR;
            packetMotionDataNew.m_suspensionAccelerationRL = packetMotionData.m_suspensionAccelerationRL;
            packetMotionDataNew.m_suspensionAccelerationRR = packetMotionData.m_suspensionAccelerationRR;
            packetMotionDataNew.m_suspensionAccelerationFL = packetMotionData.m_suspensionAccelerationFL;
            packetMotionDataNew.m_suspensionAccelerationFR = packetMotionData.m_suspensionAccelerationFR;
            packetMotionDataNew.m_wheelSpeedRL = packetMotionData.m_wheelSpeedRL;
            packetMotionDataNew.m_wheelSpeedRR = packetMotionData.m_wheelSpeedRR;
            packetMotionDataNew.m_wheelSpeedFL = packetMotionData.m_wheelSpeedFL;
            packetMotionDataNew.m_wheelSpeedFR = packetMotionData.m_wheelSpeedFR;
            packetMotionDataNew.m_wheelSlipRL = packetMotionData.m_wheelSlipRL;
            packetMotionDataNew.m_wheelSlipRR = packetMotionData.m_wheelSlipRR;
            packetMotionDataNew.m_wheelSlipFL = packetMotionData.m_wheelSlipFL;
            packetMotionDataNew.m_wheelSlipFR = packetMotionData.m_wheelSlipFR;
            packetMotionDataNew.m_localVelocityX = packetMotionData.m_localVelocityX;
            packetMotionDataNew.m_localVelocityY = packetMotionData.m_localVelocityY;
            packetMotionDataNew.m_localVelocityZ = packetMotionData.m_localVelocityZ;
            packetMotionDataNew.m_angularVelocityX = packetMotionData.m_angularVelocityX;
            packetMotionDataNew.m_angularVelocityY = packetMotionData.m_angularVelocityY;
            packetMotionDataNew.m_angularVelocityZ = packetMotionData.m_angularVelocityZ;
            packetMotionDataNew.m_angularAccelerationX = packetMotionData.m_angularAccelerationX;
            packetMotionDataNew.m_angularAccelerationY = packetMotionData.m_angularAccelerationY;
            packetMotionDataNew.m_angularAccelerationZ = packetMotionData.m_angularAccelerationZ;
            packetMotionDataNew.m_frontWheelsAngle = packetMotionData.m_frontWheelsAngle;
            return packetMotionDataNew;

        }

        /// <summary>
        /// Flattens the session packet. Zones 1 to 21 go to slots 0 to 20, and forecast samples 1
        /// to 20 go to slots 0 to 19. Every slot is copied whatever the counts say, so entries past
        /// m_numMarshalZones or m_numWeatherForecastSamples hold whatever bytes the packet carried.
        /// </summary>
        public static PacketSessionDataNew ToSessionDataNew(SessionData sessionData)
        {
            PacketSessionDataNew packetSessionDataNew = new PacketSessionDataNew();
            packetSessionDataNew.m_header = sessionData.m_header; // Header

            packetSessionDataNew.m_weather = sessionData.m_weather; // Weather - 0 = clear, 1 = light cloud, 2 = overcast
            packetSessionDataNew.m_trackTemperature = sessionData.m_trackTemperature; // Track temp. in degrees celsius
            packetSessionDataNew.m_airTemperature = sessionData.m_airTemperature; // Air temp. in degrees celsius
            packetSessionDataNew.m_totalLaps = sessionData.m_totalLaps; // Total number of laps in this race
            packetSessionDataNew.m_trackLength = sessionData.m_trackLength; // Track length in metres
            packetSessionDataNew.m_sessionType = sessionData.m_sessionType; // 0 = unknown, 1 = P1, 2 = P2, 3 = P3, 4 = Short P
            packetSessionDataNew.m_trackId = sessionData.m_trackId; // -1 for unknown, 0-21 for tracks, see appendix
            packetSessionDataNew.m_formula = sessionData.m_formula; // Formula, 0 = F1 Modern, 1 = F1 Classic, 2 = F2,
            packetSessionDataNew.m_sessionTimeLeft = sessionData.m_sessionTimeLeft; // Time left in session in seconds
            packetSessionDataNew.m_sessionDuration = sessionData.m_sessionDuration; // Session duration in seconds
            packetSessionDataNew.m_pitSpeedLimit = sessionData.m_pitSpeedLimit; // Pit speed limit in kilometres per hour
            packetSessionDataNew.m_gamePaused = sessionData.m_gamePaused; // Whether the game is paused
            packetSessionDataNew.m_isSpectating = sessionData.m_isSpectating; // Whether the player is spectating
            packetSessionDataNew.m_spectatorCarIndex = sessionData.m_spectatorCarIndex; // Index of the car being spectated
            packetSessionDataNew.m_sliProNativeSupport = sessionData.m_sliProNativeSupport; // SLI Pro support, 0 = inactive, 1 = active
            packetSessionDataNew.m_numMarshalZones = sessionData.m_numMarshalZones; // Number of marshal zones to follow
            packetSessionDataNew.m_marshalZones[0] = sessionData.m_marshalZones1; // List of marshal zones – max 21
            packetSessionDataNew.m_marshalZones[1] = sessionData.m_marshalZones2; // List of marshal zones – max 21
            packetSessionDataNew.m_marshalZones[2] = sessionData.m_marshalZones3; // List of marshal zones – max 21
            packetSessionDataNew.m_marshalZones[3] = sessionData.m_marshalZones4; // List of marshal zones – max 21
            packetSessionDataNew.m_marshalZones[4] = sessionData.m_marshalZones5; // List of marshal zones – max 21
            packetSessionDataNew.m_marshalZones[5] = sessionData.m_marshalZones6; // List of marshal zones – max 21
            packetSessionDataNew.m_marshalZones[6] = sessionData.m_marshalZones7; // List of marshal zones – max 21
            packetSessionDataNew.m_marshalZones[7] = sessionData.m_marshalZones8; // List of marshal zones – max 21
            packetSessionDataNew.m_marshalZones[8] = sessionData.m_marshalZones9; // List of marshal zones – max 21
            packetSessionDataNew.m_marshalZones[9] = sessionData.m_marshalZones10; // List of marshal zones – max 21
            packetSessionDataNew.m_marshalZones[10] = sessionData.m_marshalZones11; // List of marshal zones – max 21
            packetSessionDataNew.m_marshalZones[11] = sessionData.m_marshalZones12; // List of marshal zones – max 21
            packetSessionDataNew.m_marshalZones[12] = sessionData.m_marshalZones13; // List of marshal zones – max 21
            packetSessionDataNew.m_marshalZones[13] = sessionData.m_marshalZones14; // List of marshal zones – max 21
            packetSessionDataNew.m_marshalZones[14] = sessionData.m_marshalZones15; // List of marshal zones – max 21
            packetSessionDataNew.m_marshalZones[15] = sessionData.m_marshalZones16; // List of marshal zones – max 21
            packetSessionDataNew.m_marshalZones[16] = sessionData.m_marshalZones17; // List of marshal zones – max 21
            packetSessionDataNew.m_marshalZones[17] = sessionData.m_marshalZones18; // List of marshal zones – max 21
            packetSessionDataNew.m_marshalZones[18] = sessionData.m_marshalZones19; // List of marshal zones – max 21
            packetSessionDataNew.m_marshalZones[19] = sessionData.m_marshalZones20; // List of marshal zones – max 21
            packetSessionDataNew.m_marshalZones[20] = sessionData.m_marshalZones21; // List of marshal zones – max 21

            packetSessionDataNew.m_safetyCarStatus = sessionData.m_safetyCarStatus; // 0 = no safety car, 1 = full safety car, 2 = VSC
            packetSessionDataNew.m_networkGame = sessionData.m_networkGame; // 0 = offline, 1 = online
            packetSessionDataNew.m_numWeatherForecastSamples = sessionData.m_numWeatherForecastSamples; // Number of weather samples to follow

            packetSessionDataNew.m_weatherForecastSamples[0] = sessionData.m_weatherForecastSamples_1; // Array of weather forecast samples
            packetSessionDataNew.m_weatherForecastSamples[1] = sessionData.m_weatherForecastSamples_2; // Array of weather forecast samples
            packetSessionDataNew.m_weatherForecastSamples[2] = sessionData.m_weatherForecastSamples_3; // Array of weather forecast samples
            packetSessionDataNew.m_weatherForecastSamples[3] = sessionData.m_weatherForecastSamples_4; // Array of weather forecast samples
            packetSessionDataNew.m_weatherForecastSamples[4] = sessionData.m_weatherForecastSamples_5; // Array of weather forecast samples
            packetSessionDataNew.m_weatherForecastSamples[5] = sessionData.m_weatherForecastSamples_6; // Array of weather forecast samples
            packetSessionDataNew.m_weatherForecastSamples[6] = sessionData.m_weatherForecastSamples_7; // Array of weather forecast samples
            packetSessionDataNew.m_weatherForecastSamples[7] = sessionData.m_weatherForecastSamples_8; // Array of weather forecast samples
            packetSessionDataNew.m_weatherForecastSamples[8] = sessionData.m_weatherForecastSamples_9; // Array of weather forecast samples
            packetSessionDataNew.m_weatherForecastSamples[9] = sessionData.m_weatherForecastSamples_10; // Array of weather forecast samples
            packetSessionDataNew.m_weatherForecastSamples[10] = sessionData.m_weatherForecastSamples_11; // Array of weather forecast samples
            packetSessionDataNew.m_weatherForecastSamples[11] = sessionData.m_weatherForecastSamples_12; // Array of weather forecast samples
            packetSessionDataNew.m_weatherForecastSamples[12] = sessionData.m_weatherForecastSamples_13; // Array of weather forecast samples
            packetSessionDataNew.m_weatherForecastSamples[13] = sessionData.m_weatherForecastSamples_14; // Array of weather forecast samples
            packetSessionDataNew.m_weatherForecastSamples[14] = sessionData.m_weatherForecastSamples_15; // Array of weather forecast samples
            packetSessionDataNew.m_weatherForecastSamples[15] = sessionData.m_weatherForecastSamples_16; // Array of weather forecast samples
            packetSessionDataNew.m_weatherForecastSamples[16] = sessionData.m_weatherForecastSamples_17; // Array of weather forecast samples
            packetSessionDataNew.m_weatherForecastSamples[17] = sessionData.m_weatherForecastSamples_18; // Array of weather forecast samples
            packetSessionDataNew.m_weatherForecastSamples[18] = sessionData.m_weatherForecastSamples_19; // Array of weather forecast samples
            packetSessionDataNew.m_weatherForecastSamples[19] = sessionData.m_weatherForecastSamples_20; // Array of weather forecast samples
            return packetSessionDataNew;
        }

        /// <summary>
        /// Flattens the 22 lap entries. Entry k goes to slot k − 1, which keeps slot numbers equal
        /// to car indices such as m_playerCarIndex.
        /// </summary>
        public static PacketLapDataNew ToPacketLapDataNew(PacketLapData packetLapData)
        {
            PacketLapDataNew packetLapDataNew = new PacketLapDataNew();
            packetLapDataNew.m_header = packetLapData.m_header; // Header
            
            packetLapDataNew.m_lapData[0] = packetLapData.m_lapData1;
            packetLapDataNew.m_lapData[1] = packetLapData.m_lapData2;
            packetLapDataNew.m_lapData[2] = packetLapData.m_lapData3;
            packetLapDataNew.m_lapData[3] = packetLapData.m_lapData4;
            packetLapDataNew.m_lapData[4] = packetLapData.m_lapData5;
            packetLapDataNew.m_lapData[5] = packetLapData.m_lapData6;
            packetLapDataNew.m_lapData[6] = packetLapData.m_lapData7;
            packetLapDataNew.m_lapData[7] = packetLapData.m_lapData8;
            packetLapDataNew.m_lapData[8] = packetLapData.m_lapData9;
            packetLapDataNew.m_lapData[9] = packetLapData.m_lapData10;
            packetLapDataNew.m_lapData[10] = packetLapData.m_lapData11;
            packetLapDataNew.m_lapData[11] = packetLapData.m_lapData12;
            packetLapDataNew.m_lapData[12] = packetLapData.m_lapData13;
            packetLapDataNew.m_lapData[13] = packetLapData.m_lapData14;
            packetLapDataNew.m_lapData[14] = packetLapData.m_lapData15;
            packetLapDataNew.m_lapData[15] = packetLapData.m_lapData16;
            packetLapDataNew.m_lapData[16] = packetLapData.m_lapData17;
            packetLapDataNew.m_lapData[17] = packetLapData.m_lapData18;
            packetLapDataNew.m_lapData[18] = packetLapData.m_lapData19;
            packetLapDataNew.m_lapData[19] = packetLapData.m_lapData20;
            packetLapDataNew.m_lapData[20] = packetLapData.m_lapData21;
            packetLapDataNew.m_lapData[21] = packetLapData.m_lapData22;
            return packetLapDataNew;
        }

        /// <summary>
        /// Converts all 22 participants through ToParticipantDataNew, so every slot gets a new,
        /// non-null object even when m_numActiveCars is smaller. m_numActiveCars is copied but not
        /// used to bound the loop.
        /// </summary>
        public static PacketParticipantDataNew ToPacketParticipantDataNew(PacketParticipantData packetParticipantData)
        {
            PacketParticipantDataNew packetParticipantDataNew = new PacketParticipantDataNew();
            packetParticipantDataNew.m_header = packetParticipantData.m_header; // Header

            packetParticipantDataNew.m_numActiveCars = packetParticipantData.m_numActiveCars; // Number of active cars in the data – should match number of
                                         // cars on HUD
            packetParticipantDataNew.m_participants[0] = ToParticipantDataNew(packetParticipantData.m_participants1);
            packetParticipantDataNew.m_participants[1] = ToParticipantDataNew(packetParticipantData.m_participants2);
            packetParticipantDataNew.m_participants[2] = ToParticipantDataNew(packetParticipantData.m_participants3);
            packetParticipantDataNew.m_participants[3] = ToParticipantDataNew(packetParticipantData.m_participants4);
            packetParticipantDataNew.m_participants[4] = ToParticipantDataNew(packetParticipantData.m_participants5);
            packetParticipantDataNew.m_participants[5] = ToParticipantDataNew(packetParticipantData.m_participants6);
            packetParticipantDataNew.m_participants[6] = ToParticipantDataNew(packetParticipantData.m_participants7);
            packetParticipantDataNew.m_participants[7] = ToParticipantDataNew(packetParticipantData.m_participants8);
            packetParticipantDataNew.m_participants[8] = ToParticipantDataNew(packetParticipantData.m_participants9);
            packetParticipantDataNew.m_participants[9] = ToParticipantDataNew(packetParticipantData.m_participants10);
            packetParticipantDataNew.m_participants[10] = ToParticipantDataNew(packetParticipantData.m_participants11);
            packetParticipantDataNew.m_participants[11] = ToParticipantDataNew(packetParticipantData.m_participants12);
            packetParticipantDataNew.m_participants[12] = ToParticipantDataNew(packetParticipantData.m_participants13);
            packetParticipantDataNew.m_participants[13] = ToParticipantDataNew(packetParticipantData.m_participants14);
            packetParticipantDataNew.m_participants[14] = ToParticipantDataNew(packetParticipantData.m_participants15);
            packetParticipantDataNew.m_participants[15] = ToParticipantDataNew(packetParticipantData.m_participants16);
            packetParticipantDataNew.m_participants[16] = ToParticipantDataNew(packetParticipantData.m_participants17);
            packetParticipantDataNew.m_participants[17] = ToParticipantDataNew(packetParticipantData.m_participants18);
            packetParticipantDataNew.m_participants[18] = ToParticipantDataNew(packetParticipantData.m_participants19);
            packetParticipantDataNew.m_participants[19] = ToParticipantDataNew(packetParticipantData.m_participants20);
            packetParticipantDataNew.m_participants[20] = ToParticipantDataNew(packetParticipantData.m_participants21);
            packetParticipantDataNew.m_participants[21] = ToParticipantDataNew(packetParticipantData.m_participants22);
            return packetParticipantDataNew;
        }

        /// <summary>
        /// Copies the byte fields unchanged and decodes the name block with GetName. The resulting
        /// m_name is never null, though it can be empty.
        /// </summary>
        public static ParticipantDataNew ToParticipantDataNew(ParticipantData participantData)
        {
            ParticipantDataNew participantDataNew = new ParticipantDataNew();
            participantDataNew.m_aiControlled = participantData.m_aiControlled; // Whether the vehicle is AI (1) or Human (0) controlled
            participantDataNew.m_driverId = participantData.m_driverId; // Driver id - see appendix
            participantDataNew.m_teamId = participantData.m_teamId; // Team id - see appendix
            participantDataNew.m_raceNumber = participantData.m_raceNumber; // Race number of the car
            participantDataNew.m_nationality = participantData.m_nationality; // Nationality of the driver

            // GetName also strips everything up to the first ". " found past index 0. The stored
            // name can therefore be shorter than the text the packet carried.
            participantDataNew.m_name = GetName(participantData.m_name_bytes); // Name of participant in UTF-8 format – null terminated
                                  // Will be truncated with … (U+2026) if too long
            participantDataNew.m_yourTelemetry = participantData.m_yourTelemetry; // The player's UDP setting, 0 = restricted, 1 = public

            return participantDataNew;
        }

        /// <summary>
        /// Rebuilds a name from the 48 inline bytes of m_48Bytes. The steps are decode as UTF-8,
        /// drop every NUL, then cut off a prefix ending in ". ". Example: the bytes of "12. ABC"
        /// followed by 41 zero bytes decode to "12. ABC" plus 41 NUL characters. After the Replace
        /// this is "12. ABC", and the method returns "ABC". An all-zero block returns an empty
        /// string, never null.
        /// </summary>
        private static string GetName(F12020UDPFormat.m_48Bytes m_name_bytes)
        {
            // The buffer is 48 bytes to match m_48Bytes. Slot i takes field m_name(i + 1), so
            // bytes[0] is m_name1 and bytes[47] is m_name48. Moving any line breaks the character
            // order.
            byte[] bytes = new byte[48];
            bytes[0] = m_name_bytes.m_name1;
            bytes[1] = m_name_bytes.m_name2;
            bytes[2] = m_name_bytes.m_name3;
            bytes[3] = m_name_bytes.m_name4;
            bytes[4] = m_name_bytes.m_name5;
            bytes[5] = m_name_bytes.m_name6;
            bytes[6] = m_name_bytes.m_name7;
            bytes[7] = m_name_bytes.m_name8;
            bytes[8] = m_name_bytes.m_name9;
            bytes[9] = m_name_bytes.m_name10;
            bytes[10] = m_name_bytes.m_name11;
            bytes[11] = m_name_bytes.m_name12;
            bytes[12] = m_name_bytes.m_name13;
            bytes[13] = m_name_bytes.m_name14;
            bytes[14] = m_name_bytes.m_name15;
            bytes[15] = m_name_bytes.m_name16;
            bytes[16] = m_name_bytes.m_name17;
            bytes[17] = m_name_bytes.m_name18;
            bytes[18] = m_name_bytes.m_name19;
            bytes[19] = m_name_bytes.m_name20;
            bytes[20] = m_name_bytes.m_name21;
            bytes[21] = m_name_bytes.m_name22;
            bytes[22] = m_name_bytes.m_name23;
            bytes[23] = m_name_bytes.m_name24;
            bytes[24] = m_name_bytes.m_name25;
            bytes[25] = m_name_bytes.m_name26;
            bytes[26] = m_name_bytes.m_name27;
            bytes[27] = m_name_bytes.m_name28;
            bytes[28] = m_name_bytes.m_name29;
            bytes[29] = m_name_bytes.m_name30;
            bytes[30] = m_name_bytes.m_name31;
            bytes[31] = m_name_bytes.m_name32;
            bytes[32] = m_name_bytes.m_name33;
            bytes[33] = m_name_bytes.m_name34;
            bytes[34] = m_name_bytes.m_name35;
            bytes[35] = m_name_bytes.m_name36;
            bytes[36] = m_name_bytes.m_name37;
            bytes[37] = m_name_bytes.m_name38;
            bytes[38] = m_name_bytes.m_name39;
            bytes[39] = m_name_bytes.m_name40;
            bytes[40] = m_name_bytes.m_name41;
            bytes[41] = m_name_bytes.m_name42;
            bytes[42] = m_name_bytes.m_name43;
            bytes[43] = m_name_bytes.m_name44;
            bytes[44] = m_name_bytes.m_name45;
            bytes[45] = m_name_bytes.m_name46;
            bytes[46] = m_name_bytes.m_name47;
            bytes[47] = m_name_bytes.m_name48;

            // All 48 bytes are decoded, including everything after the first zero byte.
            // Encoding.UTF8 turns byte runs that are not valid UTF-8 into U+FFFD instead of
            // throwing. A name cut inside a multi-byte character therefore still yields a string.
            string name = Encoding.UTF8.GetString(bytes);
            // Every NUL character is removed wherever it sits, not only the trailing padding.
            // Non-zero bytes that follow the first NUL therefore end up joined to the name.
            name = name.Replace("\0", string.Empty);
            // Only the first ". " counts. With "A. B. C" the index is 1 and the result is "B. C".
            int index = name.IndexOf(". ");
            // The test is index > 0, not >= 0, so a name that starts with ". " is returned whole.
            // With no ". " at all, IndexOf gives -1 and the name is left unchanged.
            if (index > 0)
            {
                // index + 2 skips both the period and the space. For "12. ABC" the index is 2, so
                // the substring starts at 4 and yields "ABC". If ". " is the last two characters,
                // the result is an empty string.
                name = name.Substring(index + 2);
            }

            return name;
        }

        /// <summary>
        /// Flattens the 22 setup entries. Entry k goes to slot k − 1.
        /// </summary>
        public static PacketCarSetupDataNew ToPacketCarSetupDataNew(PacketCarSetupData packetCarSetupData)
        {
            PacketCarSetupDataNew packetCarSetupDataNew = new PacketCarSetupDataNew();
            packetCarSetupDataNew.m_header = packetCarSetupData.m_header; // Header
            packetCarSetupDataNew.m_carSetups[0] = packetCarSetupData.m_carSetups1; 
            packetCarSetupDataNew.m_carSetups[1] = packetCarSetupData.m_carSetups2; 
            packetCarSetupDataNew.m_carSetups[2] = packetCarSetupData.m_carSetups3;
            packetCarSetupDataNew.m_carSetups[3] = packetCarSetupData.m_carSetups4;
            packetCarSetupDataNew.m_carSetups[4] = packetCarSetupData.m_carSetups5;
            packetCarSetupDataNew.m_carSetups[5] = packetCarSetupData.m_carSetups6;
            packetCarSetupDataNew.m_carSetups[6] = packetCarSetupData.m_carSetups7;
            packetCarSetupDataNew.m_carSetups[7] = packetCarSetupData.m_carSetups8;
            packetCarSetupDataNew.m_carSetups[8] = packetCarSetupData.m_carSetups9;
            packetCarSetupDataNew.m_carSetups[9] = packetCarSetupData.m_carSetups10;
            packetCarSetupDataNew.m_carSetups[10] = packetCarSetupData.m_carSetups11;
            packetCarSetupDataNew.m_carSetups[11] = packetCarSetupData.m_carSetups12;
            packetCarSetupDataNew.m_carSetups[12] = packetCarSetupData.m_carSetups13;
            packetCarSetupDataNew.m_carSetups[13] = packetCarSetupData.m_carSetups14;
            packetCarSetupDataNew.m_carSetups[14] = packetCarSetupData.m_carSetups15;
            packetCarSetupDataNew.m_carSetups[15] = packetCarSetupData.m_carSetups16;
            packetCarSetupDataNew.m_carSetups[16] = packetCarSetupData.m_carSetups17;
            packetCarSetupDataNew.m_carSetups[17] = packetCarSetupData.m_carSetups18;
            packetCarSetupDataNew.m_carSetups[18] = packetCarSetupData.m_carSetups19;
            packetCarSetupDataNew.m_carSetups[19] = packetCarSetupData.m_carSetups20;
            packetCarSetupDataNew.m_carSetups[20] = packetCarSetupData.m_carSetups21;
            packetCarSetupDataNew.m_carSetups[21] = packetCarSetupData.m_carSetups22;
            return packetCarSetupDataNew;
        }

        /// <summary>
        /// Flattens the 22 telemetry entries and copies the four player fields that follow them.
        /// Entry k goes to slot k − 1.
        /// </summary>
        public static PacketCarTelemetryDataNew ToPacketCarTelemetryDataNew(PacketCarTelemetryData packetCarTelemetryData)
        {
            PacketCarTelemetryDataNew packetCarTelemetryDataNew = new PacketCarTelemetryDataNew();
            packetCarTelemetryDataNew.m_header = packetCarTelemetryData.m_header; // Header

            packetCarTelemetryDataNew.m_carTelemetryData[0] = packetCarTelemetryData.m_carTelemetryData1;
            packetCarTelemetryDataNew.m_carTelemetryData[1] = packetCarTelemetryData.m_carTelemetryData2;
            packetCarTelemetryDataNew.m_carTelemetryData[2] = packetCarTelemetryData.m_carTelemetryData3;
            packetCarTelemetryDataNew.m_carTelemetryData[3] = packetCarTelemetryData.m_carTelemetryData4;
            packetCarTelemetryDataNew.m_carTelemetryData[4] = packetCarTelemetryData.m_carTelemetryData5;
            packetCarTelemetryDataNew.m_carTelemetryData[5] = packetCarTelemetryData.m_carTelemetryData6;
            packetCarTelemetryDataNew.m_carTelemetryData[6] = packetCarTelemetryData.m_carTelemetryData7;
            packetCarTelemetryDataNew.m_carTelemetryData[7] = packetCarTelemetryData.m_carTelemetryData8;
            packetCarTelemetryDataNew.m_carTelemetryData[8] = packetCarTelemetryData.m_carTelemetryData9;
            packetCarTelemetryDataNew.m_carTelemetryData[9] = packetCarTelemetryData.m_carTelemetryData10;
            packetCarTelemetryDataNew.m_carTelemetryData[10] = packetCarTelemetryData.m_carTelemetryData11;
            packetCarTelemetryDataNew.m_carTelemetryData[11] = packetCarTelemetryData.m_carTelemetryData12;
            packetCarTelemetryDataNew.m_carTelemetryData[12] = packetCarTelemetryData.m_carTelemetryData13;
            packetCarTelemetryDataNew.m_carTelemetryData[13] = packetCarTelemetryData.m_carTelemetryData14;
            packetCarTelemetryDataNew.m_carTelemetryData[14] = packetCarTelemetryData.m_carTelemetryData15;
            packetCarTelemetryDataNew.m_carTelemetryData[15] = packetCarTelemetryData.m_carTelemetryData16;
            packetCarTelemetryDataNew.m_carTelemetryData[16] = packetCarTelemetryData.m_carTelemetryData17;
            packetCarTelemetryDataNew.m_carTelemetryData[17] = packetCarTelemetryData.m_carTelemetryData18;
            packetCarTelemetryDataNew.m_carTelemetryData[18] = packetCarTelemetryData.m_carTelemetryData19;
            packetCarTelemetryDataNew.m_carTelemetryData[19] = packetCarTelemetryData.m_carTelemetryData20;
            packetCarTelemetryDataNew.m_carTelemetryData[20] = packetCarTelemetryData.m_carTelemetryData21;
            packetCarTelemetryDataNew.m_carTelemetryData[21] = packetCarTelemetryData.m_carTelemetryData22;

            packetCarTelemetryDataNew.m_buttonStatus = packetCarTelemetryData.m_buttonStatus; // Bit flags specifying which buttons are being pressed

            packetCarTelemetryDataNew.m_mfdPanelIndex = packetCarTelemetryData.m_mfdPanelIndex; // Index of MFD panel open - 255 = MFD closed
            packetCarTelemetryDataNew.m_mfdPanelIndexSecondaryPlayer = packetCarTelemetryData.m_mfdPanelIndexSecondaryPlayer; // See above
            packetCarTelemetryDataNew.m_suggestedGear = packetCarTelemetryData.m_suggestedGear; // Suggested gear for the player (1-8)

            return packetCarTelemetryDataNew;
        }

        /// <summary>
        /// Flattens the 22 status entries. Entry k goes to slot k − 1.
        /// </summary>
        public static PacketCarStatusDataNew ToPacketCarStatusDataNew(PacketCarStatusData packetCarStatusData)
        {
            PacketCarStatusDataNew packetCarStatusDataNew = new PacketCarStatusDataNew();
            packetCarStatusDataNew.m_header = packetCarStatusData.m_header; // Header

            packetCarStatusDataNew.m_carStatusData[0] = packetCarStatusData.m_carStatusData1;
            packetCarStatusDataNew.m_carStatusData[1] = packetCarStatusData.m_carStatusData2;
            packetCarStatusDataNew.m_carStatusData[2] = packetCarStatusData.m_carStatusData3;
            packetCarStatusDataNew.m_carStatusData[3] = packetCarStatusData.m_carStatusData4;
            packetCarStatusDataNew.m_carStatusData[4] = packetCarStatusData.m_carStatusData5;
            packetCarStatusDataNew.m_carStatusData[5] = packetCarStatusData.m_carStatusData6;
            packetCarStatusDataNew.m_carStatusData[6] = packetCarStatusData.m_carStatusData7;
            packetCarStatusDataNew.m_carStatusData[7] = packetCarStatusData.m_carStatusData8;
            packetCarStatusDataNew.m_carStatusData[8] = packetCarStatusData.m_carStatusData9;
            packetCarStatusDataNew.m_carStatusData[9] = packetCarStatusData.m_carStatusData10;
            packetCarStatusDataNew.m_carStatusData[10] = packetCarStatusData.m_carStatusData11;
            packetCarStatusDataNew.m_carStatusData[11] = packetCarStatusData.m_carStatusData12;
            packetCarStatusDataNew.m_carStatusData[12] = packetCarStatusData.m_carStatusData13;
            packetCarStatusDataNew.m_carStatusData[13] = packetCarStatusData.m_carStatusData14;
            packetCarStatusDataNew.m_carStatusData[14] = packetCarStatusData.m_carStatusData15;
            packetCarStatusDataNew.m_carStatusData[15] = packetCarStatusData.m_carStatusData16;
            packetCarStatusDataNew.m_carStatusData[16] = packetCarStatusData.m_carStatusData17;
            packetCarStatusDataNew.m_carStatusData[17] = packetCarStatusData.m_carStatusData18;
            packetCarStatusDataNew.m_carStatusData[18] = packetCarStatusData.m_carStatusData19;
            packetCarStatusDataNew.m_carStatusData[19] = packetCarStatusData.m_carStatusData20;
            packetCarStatusDataNew.m_carStatusData[20] = packetCarStatusData.m_carStatusData21;
            packetCarStatusDataNew.m_carStatusData[21] = packetCarStatusData.m_carStatusData22;
            return packetCarStatusDataNew;
        }

        /// <summary>
        /// Converts all 22 classification entries regardless of m_numCars. Entries past the count
        /// still get an object built from their bytes.
        /// </summary>
        public static PacketFinalClassificationDataNew ToPacketFinalClassificationDataNew(PacketFinalClassificationData packetFinalClassificationData)
        {
            PacketFinalClassificationDataNew packetFinalClassificationDataNew = new PacketFinalClassificationDataNew();
            packetFinalClassificationDataNew.m_header = packetFinalClassificationData.m_header; // Header
            packetFinalClassificationDataNew.m_numCars = packetFinalClassificationData.m_numCars; // Number of cars in the final classification

            packetFinalClassificationDataNew.m_classificationData[0] = ToFinalClassificationDataNew(packetFinalClassificationData.m_classificationData_1);
            packetFinalClassificationDataNew.m_classificationData[1] = ToFinalClassificationDataNew(packetFinalClassificationData.m_classificationData_2);
            packetFinalClassificationDataNew.m_classificationData[2] = ToFinalClassificationDataNew(packetFinalClassificationData.m_classificationData_3);
            packetFinalClassificationDataNew.m_classificationData[3] = ToFinalClassificationDataNew(packetFinalClassificationData.m_classificationData_4);
            packetFinalClassificationDataNew.m_classificationData[4] = ToFinalClassificationDataNew(packetFinalClassificationData.m_classificationData_5);
            packetFinalClassificationDataNew.m_classificationData[5] = ToFinalClassificationDataNew(packetFinalClassificationData.m_classificationData_6);
            packetFinalClassificationDataNew.m_classificationData[6] = ToFinalClassificationDataNew(packetFinalClassificationData.m_classificationData_7);
            packetFinalClassificationDataNew.m_classificationData[7] = ToFinalClassificationDataNew(packetFinalClassificationData.m_classificationData_8);
            packetFinalClassificationDataNew.m_classificationData[8] = ToFinalClassificationDataNew(packetFinalClassificationData.m_classificationData_9);
            packetFinalClassificationDataNew.m_classificationData[9] = ToFinalClassificationDataNew(packetFinalClassificationData.m_classificationData_10);
            packetFinalClassificationDataNew.m_classificationData[10] = ToFinalClassificationDataNew(packetFinalClassificationData.m_classificationData_11);
            packetFinalClassificationDataNew.m_classificationData[11] = ToFinalClassificationDataNew(packetFinalClassificationData.m_classificationData_12);
            packetFinalClassificationDataNew.m_classificationData[12] = ToFinalClassificationDataNew(packetFinalClassificationData.m_classificationData_13);
            packetFinalClassificationDataNew.m_classificationData[13] = ToFinalClassificationDataNew(packetFinalClassificationData.m_classificationData_14);
            packetFinalClassificationDataNew.m_classificationData[14] = ToFinalClassificationDataNew(packetFinalClassificationData.m_classificationData_15);
            packetFinalClassificationDataNew.m_classificationData[15] = ToFinalClassificationDataNew(packetFinalClassificationData.m_classificationData_16);
            packetFinalClassificationDataNew.m_classificationData[16] = ToFinalClassificationDataNew(packetFinalClassificationData.m_classificationData_17);
            packetFinalClassificationDataNew.m_classificationData[17] = ToFinalClassificationDataNew(packetFinalClassificationData.m_classificationData_18);
            packetFinalClassificationDataNew.m_classificationData[18] = ToFinalClassificationDataNew(packetFinalClassificationData.m_classificationData_19);
            packetFinalClassificationDataNew.m_classificationData[19] = ToFinalClassificationDataNew(packetFinalClassificationData.m_classificationData_20);
            packetFinalClassificationDataNew.m_classificationData[20] = ToFinalClassificationDataNew(packetFinalClassificationData.m_classificationData_21);
            packetFinalClassificationDataNew.m_classificationData[21] = ToFinalClassificationDataNew(packetFinalClassificationData.m_classificationData_22);
            return packetFinalClassificationDataNew;
        }

        /// <summary>
        /// Each new FinalClassificationDataNew gets its own two 8-byte arrays from the field
        /// initializers, so results never share stint arrays. Stint k goes to slot k − 1.
        /// </summary>
        public static FinalClassificationDataNew ToFinalClassificationDataNew(FinalClassificationData finalClassificationData)
        {
            FinalClassificationDataNew finalClassificationDataNew = new FinalClassificationDataNew();

            finalClassificationDataNew.m_position = finalClassificationData.m_position; // Finishing position
            finalClassificationDataNew.m_numLaps = finalClassificationData.m_numLaps; // Number of laps completed
            finalClassificationDataNew.m_gridPosition = finalClassificationData.m_gridPosition; // Grid position of the car
            finalClassificationDataNew.m_points = finalClassificationData.m_points; // Number of points scored
            finalClassificationDataNew.m_numPitStops = finalClassificationData.m_numPitStops; // Number of pit stops made
            finalClassificationDataNew.m_resultStatus = finalClassificationData.m_resultStatus; // Result status - 0 = invalid, 1 = inactive, 2 = active
            finalClassificationDataNew.m_bestLapTime = finalClassificationData.m_bestLapTime; // Best lap time of the session in seconds
            finalClassificationDataNew.m_totalRaceTime = finalClassificationData.m_totalRaceTime; // Total race time in seconds without penalties
            finalClassificationDataNew.m_penaltiesTime = finalClassificationData.m_penaltiesTime; // Total penalties accumulated in seconds
            finalClassificationDataNew.m_numPenalties = finalClassificationData.m_numPenalties; // Number of penalties applied to this driver
            finalClassificationDataNew.m_numTyreStints = finalClassificationData.m_numTyreStints; // Number of tyre stints up to maximum

            finalClassificationDataNew.m_tyreStintsActual[0] = finalClassificationData.m_tyreStintsActual_1; // Actual tyres used by this driver
            finalClassificationDataNew.m_tyreStintsActual[1] = finalClassificationData.m_tyreStintsActual_2; // Actual tyres used by this driver
            finalClassificationDataNew.m_tyreStintsActual[2] = finalClassificationData.m_tyreStintsActual_3; // Actual tyres used by this driver
            finalClassificationDataNew.m_tyreStintsActual[3] = finalClassificationData.m_tyreStintsActual_4; // Actual tyres used by this driver
            finalClassificationDataNew.m_tyreStintsActual[4] = finalClassificationData.m_tyreStintsActual_5; // Actual tyres used by this driver
            finalClassificationDataNew.m_tyreStintsActual[5] = finalClassificationData.m_tyreStintsActual_6; // Actual tyres used by this driver
            finalClassificationDataNew.m_tyreStintsActual[6] = finalClassificationData.m_tyreStintsActual_7; // Actual tyres used by this driver
            finalClassificationDataNew.m_tyreStintsActual[7] = finalClassificationData.m_tyreStintsActual_8; // Actual tyres used by this driver
            finalClassificationDataNew.m_tyreStintsVisual[0] = finalClassificationData.m_tyreStintsVisual_1; // Visual tyres used by this driver
            finalClassificationDataNew.m_tyreStintsVisual[1] = finalClassificationData.m_tyreStintsVisual_2; // Visual tyres used by this driver
            finalClassificationDataNew.m_tyreStintsVisual[2] = finalClassificationData.m_tyreStintsVisual_3; // Visual tyres used by this driver
            finalClassificationDataNew.m_tyreStintsVisual[3] = finalClassificationData.m_tyreStintsVisual_4; // Visual tyres used by this driver
            finalClassificationDataNew.m_tyreStintsVisual[4] = finalClassificationData.m_tyreStintsVisual_5; // Visual tyres used by this driver
            finalClassificationDataNew.m_tyreStintsVisual[5] = finalClassificationData.m_tyreStintsVisual_6; // Visual tyres used by this driver
            finalClassificationDataNew.m_tyreStintsVisual[6] = finalClassificationData.m_tyreStintsVisual_7; // Visual tyres used by this driver
            finalClassificationDataNew.m_tyreStintsVisual[7] = finalClassificationData.m_tyreStintsVisual_8; // Visual tyres used by this driver

            return finalClassificationDataNew;
        }

        /// <summary>
        /// Converts all 22 lobby entries regardless of m_numPlayers.
        /// </summary>
        public static PacketLobbyInfoDataNew ToPacketLobbyInfoDataNew(PacketLobbyInfoData packetLobbyInfoData)
        {
            PacketLobbyInfoDataNew packetLobbyInfoDataNew = new PacketLobbyInfoDataNew();
            packetLobbyInfoDataNew.m_header = packetLobbyInfoData.m_header; // Header
            packetLobbyInfoDataNew.m_numPlayers = packetLobbyInfoData.m_numPlayers; // Number of players in the lobby data

            packetLobbyInfoDataNew.m_lobbyPlayers[0] = ToLobbyInfoDataNew(packetLobbyInfoData.m_lobbyPlayers_1);
            packetLobbyInfoDataNew.m_lobbyPlayers[1] = ToLobbyInfoDataNew(packetLobbyInfoData.m_lobbyPlayers_2);
            packetLobbyInfoDataNew.m_lobbyPlayers[2] = ToLobbyInfoDataNew(packetLobbyInfoData.m_lobbyPlayers_3);
            packetLobbyInfoDataNew.m_lobbyPlayers[3] = ToLobbyInfoDataNew(packetLobbyInfoData.m_lobbyPlayers_4);
            packetLobbyInfoDataNew.m_lobbyPlayers[4] = ToLobbyInfoDataNew(packetLobbyInfoData.m_lobbyPlayers_5);
            packetLobbyInfoDataNew.m_lobbyPlayers[5] = ToLobbyInfoDataNew(packetLobbyInfoData.m_lobbyPlayers_6);
            packetLobbyInfoDataNew.m_lobbyPlayers[6] = ToLobbyInfoDataNew(packetLobbyInfoData.m_lobbyPlayers_7);
            packetLobbyInfoDataNew.m_lobbyPlayers[7] = ToLobbyInfoDataNew(packetLobbyInfoData.m_lobbyPlayers_8);
            packetLobbyInfoDataNew.m_lobbyPlayers[8] = ToLobbyInfoDataNew(packetLobbyInfoData.m_lobbyPlayers_9);
            packetLobbyInfoDataNew.m_lobbyPlayers[9] = ToLobbyInfoDataNew(packetLobbyInfoData.m_lobbyPlayers_10);
            packetLobbyInfoDataNew.m_lobbyPlayers[10] = ToLobbyInfoDataNew(packetLobbyInfoData.m_lobbyPlayers_11);
            packetLobbyInfoDataNew.m_lobbyPlayers[11] = ToLobbyInfoDataNew(packetLobbyInfoData.m_lobbyPlayers_12);
            packetLobbyInfoDataNew.m_lobbyPlayers[12] = ToLobbyInfoDataNew(packetLobbyInfoData.m_lobbyPlayers_13);
            packetLobbyInfoDataNew.m_lobbyPlayers[13] = ToLobbyInfoDataNew(packetLobbyInfoData.m_lobbyPlayers_14);
            packetLobbyInfoDataNew.m_lobbyPlayers[14] = ToLobbyInfoDataNew(packetLobbyInfoData.m_lobbyPlayers_15);
            packetLobbyInfoDataNew.m_lobbyPlayers[15] = ToLobbyInfoDataNew(packetLobbyInfoData.m_lobbyPlayers_16);
            packetLobbyInfoDataNew.m_lobbyPlayers[16] = ToLobbyInfoDataNew(packetLobbyInfoData.m_lobbyPlayers_17);
            packetLobbyInfoDataNew.m_lobbyPlayers[17] = ToLobbyInfoDataNew(packetLobbyInfoData.m_lobbyPlayers_18);
            packetLobbyInfoDataNew.m_lobbyPlayers[18] = ToLobbyInfoDataNew(packetLobbyInfoData.m_lobbyPlayers_19);
            packetLobbyInfoDataNew.m_lobbyPlayers[19] = ToLobbyInfoDataNew(packetLobbyInfoData.m_lobbyPlayers_20);
            packetLobbyInfoDataNew.m_lobbyPlayers[20] = ToLobbyInfoDataNew(packetLobbyInfoData.m_lobbyPlayers_21);
            packetLobbyInfoDataNew.m_lobbyPlayers[21] = ToLobbyInfoDataNew(packetLobbyInfoData.m_lobbyPlayers_22);
            return packetLobbyInfoDataNew;
        }

        /// <summary>
        /// LobbyInfoDataNew is a struct, so the returned value is copied into the array slot by the
        /// caller.
        /// </summary>
        public static LobbyInfoDataNew ToLobbyInfoDataNew(LobbyInfoData lobbyInfoData)
        {
            LobbyInfoDataNew lobbyInfoDataNew = new LobbyInfoDataNew();
            lobbyInfoDataNew.m_aiControlled = lobbyInfoData.m_aiControlled; // Whether the vehicle is AI (1) or Human (0) controlled
            lobbyInfoDataNew.m_teamId = lobbyInfoData.m_teamId; // Team id - see appendix (255 if no team currently selected)
            lobbyInfoDataNew.m_nationality = lobbyInfoData.m_nationality; // Nationality of the driver

            // Uses the same GetName as participant names, including the ". " prefix strip.
            lobbyInfoDataNew.m_name = GetName(lobbyInfoData.m_name); // Name of participant
                                   // in UTF-8 format – null terminated
                                   // Will be truncated with ... (U+2026) if too long
            lobbyInfoDataNew.m_readyStatus = lobbyInfoData.m_readyStatus; // 0 = not ready, 1 = ready, 2 = spectating
            return lobbyInfoDataNew;
        }
        #endregion

        #region OriginalPackets
        /// <summary>
        /// Flat mirror of the motion packet for marshalling, with 22 numbered car fields laid out
        /// back to back in place of an array. Size with Pack = 1: 24 header + 22 × 60 + 30
        /// player-only floats × 4 = 1464 bytes. The numbered fields must stay in numeric order,
        /// because declaration order is byte order.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PacketMotionData
        {
            public PacketHeader m_header; // Header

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
            public float m_suspensionPositionRL; // Note: All wheel arrays have the following order:
            public float m_suspensionPositionRR; // RL, RR, FL, FR
            public float m_suspensionPositionFL; // RL, RR, FL, FR
            public float m_suspensionPositionFR; // RL, RR, FL, FR
            public float m_suspensionVelocityRL; // RL, RR, FL, FR
            public float m_suspensionVelocityRR; // RL, RR, FL, FR
            public float m_suspensionVelocityFL; // RL, RR, FL, FR
            public float m_suspensionVelocityFR; // RL, RR, FL, FR
            public float m_suspensionAccelerationRL; // RL, RR, FL, FR
            public float m_suspensionAccelerationRR; // RL, RR, FL, FR
            public float m_suspensionAccelerationFL; // RL, RR, FL, FR
            public float m_suspensionAccelerationFR; // RL, RR, FL, FR
            public float m_wheelSpeedRL; // Speed of each wheel
            public float m_wheelSpeedRR; // Speed of each wheel
            public float m_wheelSpeedFL; // Speed of each wheel
            public float m_wheelSpeedFR; // Speed of each wheel
            public float m_wheelSlipRL; // Slip ratio for each wheel
            public float m_wheelSlipRR; // Slip ratio for each wheel
            public float m_wheelSlipFL; // Slip ratio for each wheel
            public float m_wheelSlipFR; // Slip ratio for each wheel
            public float m_localVelocityX; // Velocity in local space
            public float m_localVelocityY; // Velocity in local space
            public float m_localVelocityZ; // Velocity in local space
            public float m_angularVelocityX; // Angular velocity x-component
            public float m_angularVelocityY; // Angular velocity y-component
            public float m_angularVelocityZ; // Angular velocity z-component
            public float m_angularAccelerationX; // Angular velocity x-component
            public float m_angularAccelerationY; // Angular velocity y-component
            public float m_angularAccelerationZ; // Angular velocity z-component
            public float m_frontWheelsAngle; // Current front wheels angle in radians
        };

        /// <summary>
        /// 24 header + 22 × 53 = 1190 bytes. Field m_lapDataN holds car index N − 1.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PacketLapData
        {
            public PacketHeader m_header; // Header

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

        /// <summary>
        /// 24 header + 1 count byte + 22 × 54 = 1213 bytes. Because of the count byte, the first
        /// participant starts at offset 25, not 24.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PacketParticipantData
        {
            public PacketHeader m_header; // Header

            /// <summary>
            /// Participants past this count still take up their 54 bytes each and are still read.
            /// </summary>
            public byte m_numActiveCars; // Number of active cars in the data – should match number of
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

        /// <summary>
        /// 24 header + 22 × 49 = 1102 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PacketCarSetupData
        {
            public PacketHeader m_header; // Header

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
        /// 24 header + 22 × 58 + 4 for m_buttonStatus + 3 single bytes = 1307 bytes. The trailing
        /// fields follow the car array directly.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PacketCarTelemetryData
        {
            public PacketHeader m_header; // Header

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


            public uint m_buttonStatus; // Bit flags specifying which buttons are being pressed
                                        // currently - see appendices

            // Added in Beta 3:
            public byte m_mfdPanelIndex; // Index of MFD panel open - 255 = MFD closed
                                         // Single player, race – 0 = Car setup, 1 = Pits
                                         // 2 = Damage, 3 = Engine, 4 = Temperatures
                                         // May vary depending on game mode
            public byte m_mfdPanelIndexSecondaryPlayer; // See above
            public sbyte m_suggestedGear; // Suggested gear for the player (1-8)
                                          // 0 if no gear suggested
        }

        /// <summary>
        /// 24 header + 22 × 60 = 1344 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PacketCarStatusData
        {
            public PacketHeader m_header; // Header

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

        /// <summary>
        /// 24 header + 1 count byte + 22 × 37 = 839 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PacketFinalClassificationData
        {
            public PacketHeader m_header; // Header
            /// <summary>
            /// Entries past this count are still present in the struct and are still converted by
            /// ToPacketFinalClassificationDataNew.
            /// </summary>
            public byte m_numCars; // Number of cars in the final classification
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

        /// <summary>
        /// 24 header + 1 count byte + 22 × 52 = 1169 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PacketLobbyInfoData
        {
            public PacketHeader m_header; // Header

            /// <summary>
            /// Entries past this count are still present and are still converted by
            /// ToPacketLobbyInfoDataNew.
            /// </summary>
            public byte m_numPlayers; // Number of players in the lobby data
            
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

        #endregion
        /// <summary>
        /// With Pack = 1, each car takes 6 floats (24) + 6 shorts (12) + 6 floats (24) = 60 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CarMotionData
        {
            public float m_worldPositionX; // World space X position - metres
            public float m_worldPositionY; // World space Y position
            public float m_worldPositionZ; // World space Z position
            public float m_worldVelocityX; // Velocity in world space X – metres/s
            public float m_worldVelocityY; // Velocity in world space Y
            public float m_worldVelocityZ; // Velocity in world space Z
            /// <summary>
            /// The direction components are 16-bit integers, not floats, and nothing in this file
            /// scales them to unit length.
            /// </summary>
            public short m_worldForwardDirX; // World space forward X direction (normalised)
            public short m_worldForwardDirY; // World space forward Y direction (normalised)
            public short m_worldForwardDirZ; // World space forward Z direction (normalised)
            public short m_worldRightDirX; // World space right X direction (normalised)
            public short m_worldRightDirY; // World space right Y direction (normalised)
            public short m_worldRightDirZ; // World space right Z direction (normalised)
            public float m_gForceLateral; // Lateral G-Force component
            public float m_gForceLongitudinal; // Longitudinal G-Force component
            public float m_gForceVertical; // Vertical G-Force component
            public float m_yaw; // Yaw angle in radians
            public float m_pitch; // Pitch angle in radians
            public float m_roll; // Roll angle in radians
        };

        /// <summary>
        /// The marshalled size is 24 header bytes + 4 code bytes + 7 detail bytes = 35. Because it
        /// holds managed arrays, the struct is not blittable, and a default instance has both
        /// arrays null.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct EventData
        {
            public PacketHeader m_header; // Header
            /// <summary>
            /// ByValArray with SizeConst lays the array out inline with exactly that many bytes.
            /// The 4 here and the 7 below fix the offsets of everything after them in the
            /// marshalled layout.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] m_eventStringCode; // Event string code, see below
            /// <summary>
            /// Seven bytes is the size of the largest details struct, Penalty. FastestLap and
            /// SpeedTrap need 5, and RaceWinner, Retirement and TeamMateInPits need 1.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
            public byte[] m_eventDetails; // Event details - should be interpreted differently
                                          // for each type
        }
        /// <summary>
        /// 37 bytes with Pack = 1: 6 bytes, a float, a double, 3 bytes and 16 stint bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct FinalClassificationData
        {
            public byte m_position; // Finishing position
            public byte m_numLaps; // Number of laps completed
            public byte m_gridPosition; // Grid position of the car
            public byte m_points; // Number of points scored
            public byte m_numPitStops; // Number of pit stops made
            public byte m_resultStatus; // Result status - 0 = invalid, 1 = inactive, 2 = active
                                        // 3 = finished, 4 = disqualified, 5 = not classified
                                        // 6 = retired
            public float m_bestLapTime; // Best lap time of the session in seconds
            /// <summary>
            /// The only double in these layouts. Changing it to float would shift every later field
            /// by 4 bytes.
            /// </summary>
            public double m_totalRaceTime; // Total race time in seconds without penalties
            /// <summary>
            /// One unsigned byte, so a total above 255 s cannot be represented.
            /// </summary>
            public byte m_penaltiesTime; // Total penalties accumulated in seconds
            public byte m_numPenalties; // Number of penalties applied to this driver
            /// <summary>
            /// Counts the entries in use among the eight actual and eight visual stint bytes that
            /// follow.
            /// </summary>
            public byte m_numTyreStints; // Number of tyres stints up to maximum
            public byte m_tyreStintsActual_1; // Actual tyres used by this driver
            public byte m_tyreStintsActual_2; // Actual tyres used by this driver
            public byte m_tyreStintsActual_3; // Actual tyres used by this driver
            public byte m_tyreStintsActual_4; // Actual tyres used by this driver
            public byte m_tyreStintsActual_5; // Actual tyres used by this driver
            public byte m_tyreStintsActual_6; // Actual tyres used by this driver
            public byte m_tyreStintsActual_7; // Actual tyres used by this driver
            public byte m_tyreStintsActual_8; // Actual tyres used by this driver
            public byte m_tyreStintsVisual_1; // Visual tyres used by this driver
            public byte m_tyreStintsVisual_2; // Visual tyres used by this driver
            public byte m_tyreStintsVisual_3; // Visual tyres used by this driver
            public byte m_tyreStintsVisual_4; // Visual tyres used by this driver
            public byte m_tyreStintsVisual_5; // Visual tyres used by this driver
            public byte m_tyreStintsVisual_6; // Visual tyres used by this driver
            public byte m_tyreStintsVisual_7; // Visual tyres used by this driver
            public byte m_tyreStintsVisual_8; // Visual tyres used by this driver
        }
        /// <summary>
        /// 52 bytes with Pack = 1: three single bytes, the 48-byte name block, one byte.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct LobbyInfoData
        {
            public byte m_aiControlled; // Whether the vehicle is AI (1) or Human (0) controlled
            public byte m_teamId; // Team id - see appendix (255 if no team currently selected)
            public byte m_nationality; // Nationality of the driver
            public m_48Bytes m_name; // Name of participant in UTF-8 format – null terminated
                                     // Will be truncated with ... (U+2026) if too long
            public byte m_readyStatus; // 0 = not ready, 1 = ready, 2 = spectating
        }
        /// <summary>
        /// 5 bytes with Pack = 1: a float, then a signed byte.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct MarshalZone
        {
            /// <summary>
            /// A fraction of the lap from 0 to 1. On a track with m_trackLength 5000, a start of
            /// 0.25 lies 1250 m into the lap.
            /// </summary>
            public float m_zoneStart; // Fraction (0..1) of way through the lap the marshal zone starts
            /// <summary>
            /// Signed so that -1 stays -1. Read as a byte, it would be 255.
            /// </summary>
            public sbyte m_zoneFlag; // -1 = invalid/unknown, 0 = none, 1 = green
                                     // 2 = blue, 3 = yellow, 4 = red
        }

        /// <summary>
        /// Values are the raw byte of PacketHeader.m_packetId. Renumbering a member changes which
        /// packet it matches.
        /// </summary>
        public enum PacketType : byte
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
            Lobby_Info = 9
        }
        /// <summary>
        /// 49 bytes with Pack = 1: 4 bytes, 4 floats, 8 bytes, 4 floats, 1 byte and a float. So
        /// m_frontCamber starts at offset 4, m_ballast at 44 and m_fuelLoad at 45.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CarSetupData
        {
            public byte m_frontWing; // Front wing aero
            public byte m_rearWing; // Rear wing aero
            public byte m_Differential_onThrottle; // Differential adjustment on throttle (percentage)
            public byte m_Differential_offThrottle; // Differential adjustment off throttle (percentage)
            public float m_frontCamber; // Front camber angle (suspension geometry)
            public float m_rearCamber; // Rear camber angle (suspension geometry)
            public float m_frontToe; // Front toe angle (suspension geometry)
            public float m_rearToe; // Rear toe angle (suspension geometry)
            public byte m_frontSuspension; // Front suspension
            public byte m_rearSuspension; // Rear suspension
            public byte m_frontAntiRollBar; // Front anti-roll bar
            public byte m_rearAntiRollBar; // Front anti-roll bar
            public byte m_frontSuspensionHeight; // Front ride height
            public byte m_rearSuspensionHeight; // Rear ride height
            public byte m_brakePressure; // Brake pressure (percentage)
            public byte m_brakeBias; // Brake bias (percentage)
            public float m_TyrePressure_RL; // Rear left tyre pressure (PSI)
            public float m_TyrePressure_RR; // Rear right tyre pressure (PSI)
            public float m_TyrePressure_FL; // Front left tyre pressure (PSI)
            public float m_TyrePressure_FR; // Front right tyre pressure (PSI)
            public byte m_ballast; // Ballast
            public float m_fuelLoad; // Fuel load
        }

        /// <summary>
        /// 60 bytes with Pack = 1. m_fuelintank starts at offset 5, after five single bytes, with
        /// no padding.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CarStatusData
        {
            public byte m_tractionControl; // 0 (off) - 2 (high)
            public byte m_antiLockBrakes; // 0 (off) - 1 (on)
            public byte m_fuelMix; // Fuel mix - 0 = lean, 1 = standard, 2 = rich, 3 = max
            public byte m_frontBrakeBias; // Front brake bias (percentage)
            public byte m_pitLimiterStatus; // Pit limiter status - 0 = off, 1 = on
            public float m_fuelintank; // Current fuel mass
            public float m_fuelCapacity; // Fuel capacity
            public float m_fuelRemainingLaps; // Fuel remaining in terms of laps (value on MFD)
            public ushort m_maxRPM; // Cars max RPM, point of rev limiter
            public ushort m_idleRPM; // Cars idle RPM
            public byte m_maxGears; // Maximum number of gears
            /// <summary>
            /// Declared as byte, so the -1 named in the comment arrives here as 255.
            /// </summary>
            public byte m_drsAllowed; // 0 = not allowed, 1 = allowed, -1 = unknown
            /// <summary>
            /// Unsigned 16-bit metres. Only 0 carries the special meaning, so any value from 1 to
            /// 65535 is a distance.
            /// </summary>
            public ushort m_drsActivationDistance; // 0 = DRS not available, non-zero - DRS will be available
                                                   // in [X] metres
            public byte m_tyresWearRL; // Tyre wear percentage
            public byte m_tyresWearRR; // Tyre wear percentage
            public byte m_tyresWearFL; // Tyre wear percentage
            public byte m_tyresWearFR; // Tyre wear percentage
            public byte m_actualTyreCompound; // F1 Modern - 16 = C5, 17 = C4, 18 = C3, 19 = C2, 20 = C1
                                              // 7 = inter, 8 = wet
                                              // F1 Classic - 9 = dry, 10 = wet
                                              // F2 – 11 = super soft, 12 = soft, 13 = medium, 14 = hard
                                              // 15 = wet
            public byte m_tyreVisualCompound; // F1 visual (can be different from actual compound)
                                              // 16 = soft, 17 = medium, 18 = hard, 7 = inter, 8 = wet
                                              // F1 Classic – same as above
                                              // F2 ‘19, 15 = wet, 19 – super soft, 20 = soft
                                              // 21 = medium , 22 = hard
            public byte m_tyresAgeLaps; // Age in laps of the current set of tyres
            public byte m_tyresDamageRL; // Tyre damage (percentage)
            public byte m_tyresDamageRR; // Tyre damage (percentage)
            public byte m_tyresDamageFL; // Tyre damage (percentage)
            public byte m_tyresDamageFR; // Tyre damage (percentage)
            public byte m_frontLeftWingDamage; // Front left wing damage (percentage)
            public byte m_frontRightWingDamage; // Front right wing damage (percentage)
            public byte m_rearWingDamage; // Rear wing damage (percentage)
            public byte m_drsFault; // Indicator for DRS fault, 0 = OK, 1 = fault
            public byte m_engineDamage; // Engine damage (percentage)
            public byte m_gearBoxDamage; // Gear box damage (percentage)
            /// <summary>
            /// Signed, unlike the surrounding status bytes, so a negative wire value stays
            /// negative.
            /// </summary>
            public sbyte m_vehicleFiaFlags; // 0 = none, 1 = green, 2 = blue, 3 = yellow, 4 = red
            public float m_ersStoreEnergy; // ERS energy store in Joules
            public byte m_ersDeployMode; // ERS deployment mode, 0 = none, 1 = low, 2 = medium
                                         // 3 = high, 4 = overtake, 5 = hotlap
            public float m_ersHarvestedThisLapMGUK; // ERS energy harvested this lap by MGU-K
            public float m_ersHarvestedThisLapMGUH; // ERS energy harvested this lap by MGU-H
            public float m_ersDeployedThisLap; // ERS energy deployed this lap
        }

        /// <summary>
        /// 58 bytes with Pack = 1. The fields are of mixed width and not aligned, so m_throttle
        /// starts at offset 2.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CarTelemetryData
        {
            public ushort m_speed; // Speed of car in kilometres per hour
            public float m_throttle; // Amount of throttle applied (0.0 to 1.0)
            public float m_steer; // Steering (-1.0 (full lock left) to 1.0 (full lock right))
            public float m_brake; // Amount of brake applied (0.0 to 1.0)
            public byte m_clutch; // Amount of clutch applied (0 to 100)
            /// <summary>
            /// Signed, so reverse keeps its value of -1. As a byte, it would read 255.
            /// </summary>
            public sbyte m_gear; // Gear selected (1-8, N = 0, R = -1)
            public ushort m_engineRPM; // Engine RPM
            public byte m_drs; // 0 = off, 1 = on
            public byte m_revLightsPercent; // Rev lights indicator (percentage)
            public ushort m_brakesTemperatureRL; // Brakes temperature (Celsius)
            public ushort m_brakesTemperatureRR; // Brakes temperature (Celsius)
            public ushort m_brakesTemperatureFL; // Brakes temperature (Celsius)
            public ushort m_brakesTemperatureFR; // Brakes temperature (Celsius)
            public byte m_tyresSurfaceTemperatureRL; // Tyres surface temperature (Celsius)
            public byte m_tyresSurfaceTemperatureRR; // Tyres surface temperature (Celsius)
            public byte m_tyresSurfaceTemperatureFL; // Tyres surface temperature (Celsius)
            public byte m_tyresSurfaceTemperatureFR; // Tyres surface temperature (Celsius)
            public byte m_tyresInnerTemperatureRL; // Tyres inner temperature (Celsius)
            public byte m_tyresInnerTemperatureRR; // Tyres inner temperature (Celsius)
            public byte m_tyresInnerTemperatureFL; // Tyres inner temperature (Celsius)
            public byte m_tyresInnerTemperatureFR; // Tyres inner temperature (Celsius)
            public ushort m_engineTemperature; // Engine temperature (Celsius)
            public float m_tyresPressureRL; // Tyres pressure (PSI)
            public float m_tyresPressureRR; // Tyres pressure (PSI)
            public float m_tyresPressureFL; // Tyres pressure (PSI)
            public float m_tyresPressureFR; // Tyres pressure (PSI)
            public byte m_surfaceType1; // Driving surface, see appendices
            public byte m_surfaceType2; // Driving surface, see appendices
            public byte m_surfaceType3; // Driving surface, see appendices
            public byte m_surfaceType4; // Driving surface, see appendices
        }
        /// <summary>
        /// 53 bytes with Pack = 1: 4 + 4 + 2 + 2 + 4 + 1 + 3 × 2 + 3 × (2 + 1) + 3 × 4 + 9 single
        /// bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct LapData
        {
            public float m_lastLapTime; // Last lap time in seconds
            public float m_currentLapTime; // Current time around the lap in seconds
            /// <summary>
            /// Milliseconds in an unsigned 16-bit field, so the longest time it can hold is 65535
            /// ms, about 65.5 s.
            /// </summary>
            public ushort m_sector1TimeInMS; // Sector 1 time in milliseconds
            public ushort m_sector2TimeInMS; // Sector 2 time in milliseconds
            public float m_bestLapTime; // Best lap time of the session in seconds
            public byte m_bestLapNum; // Lap number best time achieved on
            public ushort m_bestLapSector1TimeInMS; // Sector 1 time of best lap in the session in milliseconds
            public ushort m_bestLapSector2TimeInMS; // Sector 2 time of best lap in the session in milliseconds
            public ushort m_bestLapSector3TimeInMS; // Sector 3 time of best lap in the session in milliseconds
            public ushort m_bestOverallSector1TimeInMS; // Best overall sector 1 time of the session in milliseconds
            public byte m_bestOverallSector1LapNum; // Lap number best overall sector 1 time achieved on
            public ushort m_bestOverallSector2TimeInMS; // Best overall sector 2 time of the session in milliseconds
            public byte m_bestOverallSector2LapNum; // Lap number best overall sector 2 time achieved on
            public ushort m_bestOverallSector3TimeInMS; // Best overall sector 3 time of the session in milliseconds
            public byte m_bestOverallSector3LapNum; // Lap number best overall sector 3 time achieved on
            /// <summary>
            /// Unlike the unsigned fields around it, this float can be negative before the line is
            /// crossed.
            /// </summary>
            public float m_lapDistance; // Distance vehicle is around current lap in metres – could
                                        // be negative if line hasn’t been crossed yet
            public float m_totalDistance; // Total distance travelled in session in metres – could
                                          // be negative if line hasn’t been crossed yet
            public float m_safetyCarDelta; // Delta in seconds for safety car
            public byte m_carPosition; // Car race position
            public byte m_currentLapNum; // Current lap number
            public byte m_pitStatus; // 0 = none, 1 = pitting, 2 = in pit area
            public byte m_sector; // 0 = sector1, 1 = sector2, 2 = sector3
            public byte m_currentLapInvalid; // Current lap invalid - 0 = valid, 1 = invalid
            public byte m_penalties; // Accumulated time penalties in seconds to be added
            public byte m_gridPosition; // Grid position the vehicle started the race in
            public byte m_driverStatus; // Status of driver - 0 = in garage, 1 = flying lap
                                        // 2 = in lap, 3 = out lap, 4 = on track
            public byte m_resultStatus; // Result status - 0 = invalid, 1 = inactive, 2 = active
                                        // 3 = finished, 4 = disqualified, 5 = not classified
                                        // 6 = retired
        }
        /// <summary>
        /// With Pack = 1 there is no padding, so the header spans 2 + 1 + 1 + 1 + 1 + 8 + 4 + 4 + 1
        /// + 1 = 24 bytes, and every packet body begins at offset 24. Field order and types set the
        /// byte offsets, so reordering or widening a field shifts every later value.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PacketHeader
        {
            public short m_packetFormat; // 2020
            public byte m_gameMajorVersion; // Game major version - "X.00"
            public byte m_gameMinorVersion; // Game minor version - "1.XX"
            public byte m_packetVersion; // Version of this packet type, all start from 1
            /// <summary>
            /// Sits at offset 5. PacketType has a byte base, which keeps this field at one byte. A
            /// wire value outside 0 to 9 is still stored, as an unnamed PacketType value.
            /// </summary>
            public PacketType m_packetId; // Identifier for the packet type, see below
            /// <summary>
            /// Starts at offset 6, directly after m_packetId. Pack = 1 allows this unaligned 8-byte
            /// field.
            /// </summary>
            public ulong m_sessionUID; // Unique identifier for the session
            public float m_sessionTime; // Session timestamp
            public uint m_frameIdentifier; // Identifier for the frame the data was retrieved on
            /// <summary>
            /// Indexes the 22-slot car arrays, so valid values are 0 to 21.
            /// </summary>
            public byte m_playerCarIndex; // Index of player's car in the array
            /// <summary>
            /// 255 lies outside the 0 to 21 range of the car arrays. Using it as an index into
            /// m_carMotionData or the other car arrays throws IndexOutOfRangeException, so it must
            /// be checked first.
            /// </summary>
            public byte m_secondaryPlayerCarIndex; // Index of secondary player's car in the array (splitscreen)
                                                   // 255 if no second player
            
        }

        /// <summary>
        /// 54 bytes with Pack = 1: five single bytes, the 48-byte name block, then one byte.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ParticipantData
        {
            public byte m_aiControlled; // Whether the vehicle is AI (1) or Human (0) controlled
            public byte m_driverId; // Driver id - see appendix
            public byte m_teamId; // Team id - see appendix
            public byte m_raceNumber; // Race number of the car
            public byte m_nationality; // Nationality of the driver

            /// <summary>
            /// An inline 48-byte block rather than a string, so the struct keeps a fixed size.
            /// GetName turns it into text.
            /// </summary>
            public m_48Bytes m_name_bytes; // Name of participant in UTF-8 format – null terminated
                                  // Will be truncated with … (U+2026) if too long
            public byte m_yourTelemetry; // The player's UDP setting, 0 = restricted, 1 = public
        }

        /// <summary>
        /// 251 bytes with Pack = 1: 24 header, 19 bytes of scalar fields, 21 zones × 5, 3 bytes,
        /// then 20 samples × 5. The zone and sample slots are fixed at 21 and 20 whatever
        /// m_numMarshalZones and m_numWeatherForecastSamples say.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SessionData
        {
            public PacketHeader m_header; // Header

            public byte m_weather; // Weather - 0 = clear, 1 = light cloud, 2 = overcast
                                   // 3 = light rain, 4 = heavy rain, 5 = storm
            public sbyte m_trackTemperature; // Track temp. in degrees celsius
            public sbyte m_airTemperature; // Air temp. in degrees celsius
            public byte m_totalLaps; // Total number of laps in this race
            /// <summary>
            /// Unsigned 16-bit, so lengths up to 65535 m fit.
            /// </summary>
            public ushort m_trackLength; // Track length in metres
            /// <summary>
            /// SessionType has a byte base, so this stays one byte. A value with no named member,
            /// such as 13, is kept as an unnamed SessionType value rather than rejected.
            /// </summary>
            public SessionType m_sessionType; // 0 = unknown, 1 = P1, 2 = P2, 3 = P3, 4 = Short P
            // 5 = Q1, 6 = Q2, 7 = Q3, 8 = Short Q, 9 = OSQ
            // 10 = Race, 11 = Race2, 12 = Time Trial
            public sbyte m_trackId; // -1 for unknown, 0-21 for tracks, see appendix
            public byte m_formula; // Formula, 0 = F1 Modern, 1 = F1 Classic, 2 = F2,
                                   // 3 = F1 Generic, 4 = Beta, 5 = Supercars
            public ushort m_sessionTimeLeft; // Time left in session in seconds
            /// <summary>
            /// Unsigned 16-bit seconds: at most 65535 s, about 18.2 hours.
            /// </summary>
            public ushort m_sessionDuration; // Session duration in seconds
            public byte m_pitSpeedLimit; // Pit speed limit in kilometres per hour
            public byte m_gamePaused; // Whether the game is paused
            public byte m_isSpectating; // Whether the player is spectating
            public byte m_spectatorCarIndex; // Index of the car being spectated
            public byte m_sliProNativeSupport; // SLI Pro support, 0 = inactive, 1 = active
            /// <summary>
            /// The struct always has room for all 21 zones. This count tells how many of them are
            /// in use.
            /// </summary>
            public byte m_numMarshalZones; // Number of marshal zones to follow
            public MarshalZone m_marshalZones1; // List of marshal zones – max 21
            public MarshalZone m_marshalZones2; // List of marshal zones – max 21
            public MarshalZone m_marshalZones3; // List of marshal zones – max 21
            public MarshalZone m_marshalZones4; // List of marshal zones – max 21
            public MarshalZone m_marshalZones5; // List of marshal zones – max 21
            public MarshalZone m_marshalZones6; // List of marshal zones – max 21
            public MarshalZone m_marshalZones7; // List of marshal zones – max 21
            public MarshalZone m_marshalZones8; // List of marshal zones – max 21
            public MarshalZone m_marshalZones9; // List of marshal zones – max 21
            public MarshalZone m_marshalZones10; // List of marshal zones – max 21
            public MarshalZone m_marshalZones11; // List of marshal zones – max 21
            public MarshalZone m_marshalZones12; // List of marshal zones – max 21
            public MarshalZone m_marshalZones13; // List of marshal zones – max 21
            public MarshalZone m_marshalZones14; // List of marshal zones – max 21
            public MarshalZone m_marshalZones15; // List of marshal zones – max 21
            public MarshalZone m_marshalZones16; // List of marshal zones – max 21
            public MarshalZone m_marshalZones17; // List of marshal zones – max 21
            public MarshalZone m_marshalZones18; // List of marshal zones – max 21
            public MarshalZone m_marshalZones19; // List of marshal zones – max 21
            public MarshalZone m_marshalZones20; // List of marshal zones – max 21
            public MarshalZone m_marshalZones21; // List of marshal zones – max 21
            public byte m_safetyCarStatus; // 0 = no safety car, 1 = full safety car, 2 = VSC
            public byte m_networkGame; // 0 = offline, 1 = online
            /// <summary>
            /// The struct always has room for all 20 samples. This count tells how many of them are
            /// in use.
            /// </summary>
            public byte m_numWeatherForecastSamples; // Number of weather samples to follow
            public WeatherForecastSample m_weatherForecastSamples_1; // Array of weather forecast samples
            public WeatherForecastSample m_weatherForecastSamples_2; // Array of weather forecast samples
            public WeatherForecastSample m_weatherForecastSamples_3; // Array of weather forecast samples
            public WeatherForecastSample m_weatherForecastSamples_4; // Array of weather forecast samples
            public WeatherForecastSample m_weatherForecastSamples_5; // Array of weather forecast samples
            public WeatherForecastSample m_weatherForecastSamples_6; // Array of weather forecast samples
            public WeatherForecastSample m_weatherForecastSamples_7; // Array of weather forecast samples
            public WeatherForecastSample m_weatherForecastSamples_8; // Array of weather forecast samples
            public WeatherForecastSample m_weatherForecastSamples_9; // Array of weather forecast samples
            public WeatherForecastSample m_weatherForecastSamples_10; // Array of weather forecast samples
            public WeatherForecastSample m_weatherForecastSamples_11; // Array of weather forecast samples
            public WeatherForecastSample m_weatherForecastSamples_12; // Array of weather forecast samples
            public WeatherForecastSample m_weatherForecastSamples_13; // Array of weather forecast samples
            public WeatherForecastSample m_weatherForecastSamples_14; // Array of weather forecast samples
            public WeatherForecastSample m_weatherForecastSamples_15; // Array of weather forecast samples
            public WeatherForecastSample m_weatherForecastSamples_16; // Array of weather forecast samples
            public WeatherForecastSample m_weatherForecastSamples_17; // Array of weather forecast samples
            public WeatherForecastSample m_weatherForecastSamples_18; // Array of weather forecast samples
            public WeatherForecastSample m_weatherForecastSamples_19; // Array of weather forecast samples
            public WeatherForecastSample m_weatherForecastSamples_20; // Array of weather forecast samples

        }

        /// <summary>
        /// Numbers equal the wire byte described on m_sessionType. Renumbering a member would
        /// misread every session packet.
        /// </summary>
        public enum SessionType : byte
        {
            Unknown = 0,
            P1 = 1,
            P2 = 2,
            P3 = 3,
            Short_P = 4,
            Q1 = 5,
            Q2 = 6,
            Q3 = 7,
            Short_Q = 8,
            OSQ = 9,
            Race = 10,
            Race_2 = 11,
            TT = 12
        }

        /// <summary>
        /// 5 bytes with Pack = 1, all single-byte fields.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct WeatherForecastSample
        {
            /// <summary>
            /// This session type is a plain byte, unlike SessionData.m_sessionType, and needs a
            /// cast to SessionType before it can be compared with that enum. Both take one byte on
            /// the wire.
            /// </summary>
            public byte m_sessionType; // 0 = unknown, 1 = P1, 2 = P2, 3 = P3, 4 = Short P
            // 5 = Q1, 6 = Q2, 7 = Q3, 8 = Short Q, 9 = OSQ
            // 10 = Race, 11 = Race2, 12 = Time Trial
            public byte m_timeOffset;        // Time in minutes the forecast is for
            public byte m_weather;           // Weather - 0 = clear, 1 = light cloud, 2 = overcast
                                             // 3 = light rain, 4 = heavy rain, 5 = storm
            public sbyte m_trackTemperature; // Track temp. in degrees celsius
            public sbyte m_airTemperature;   // Air temp. in degrees celsius
        }

        /// <summary>
        /// Forty-eight single-byte fields back to back, 48 bytes with Pack = 1. Field m_nameN is
        /// byte N − 1 of the name, and GetName relies on that order.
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
    }
}
