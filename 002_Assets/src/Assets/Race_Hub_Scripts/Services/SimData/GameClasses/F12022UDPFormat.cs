/*
 * Converts structs that mirror a packed byte layout into class-based models that are easier to
 * consume. Each To... method takes one packed struct and hands the part shared with the older
 * layout to F12021UDPFormat. It then copies the fields added on top and regroups the numbered
 * per-car fields into 22-element arrays. Event packets go further: the four-byte event code picks
 * an EventTypeEnum value. For codes that carry data, the 12-byte details buffer is turned into the
 * matching EventDataDetails struct through ByteCaster. The methods keep no state, so they can be
 * called in any order and on any thread that owns its input.
 */
using System.Text;
using System.Runtime.InteropServices;
using Race_Hub_Scripts.Services.Helpers;


namespace Assets.Race_Hub_Scripts.Services.SimData.GameClasses
{
    /// <summary>
    /// Holds the static conversion methods next to the types they read and produce. The Pack = 1
    /// structs follow the packed byte layout field by field, and the ...New classes are the shapes
    /// handed on to callers.
    /// </summary>
    public class F12022UDPFormat
    {
        /// <summary>
        /// Builds an EventDataNew by decoding the four-byte code as UTF-8 and matching it against
        /// the known codes. Every branch, including default, sets eventType, so the result never
        /// carries the enum's unnamed value 0. For example, the bytes F, T, L, P select FastestLap.
        /// The details buffer is then passed to ByteCaster.GetStructure, and the resulting
        /// FastestLap needs only 5 of its 12 bytes: a byte vehicleIdx followed by a float lapTime.
        /// </summary>
        public static EventDataNew ToEventDataNew(EventData eventData)
        {
            EventDataNew eventDataNew = new EventDataNew();
            // The header is assigned as is; no other header handling happens in this conversion.
            eventDataNew.m_header = eventData.m_header;
            // String switch matching is ordinal and case-sensitive, so a code that differs in case
            // or byte content falls through to Unknown. A null m_eventStringCode, as found in a
            // default EventData, makes GetString throw ArgumentNullException.
            switch (Encoding.UTF8.GetString(eventData.m_eventStringCode))
            {
                // Codes with no payload, such as this one, set only eventType and leave
                // m_eventObject at its default of null.
                case "SSTA":
                    eventDataNew.eventType = EventDataDetails.EventTypeEnum.SessionStarted;
                    break;
                case "SEND":
                    eventDataNew.eventType = EventDataDetails.EventTypeEnum.SessionEnded;
                    break;
                case "FTLP":
                    eventDataNew.eventType = EventDataDetails.EventTypeEnum.FastestLap;
                    // Only codes with a payload read m_eventDetails. Every payload struct fits in
                    // the 12 bytes; the largest is Flashback at 8 bytes and the smallest are the
                    // single-byte vehicle-index events.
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
                // An unmatched code keeps m_eventObject null, so a cast of m_eventObject is only
                // meaningful after checking that eventType names a payload-carrying event.
                default:
                    eventDataNew.eventType = EventDataDetails.EventTypeEnum.Unknown;
                    break;
            }


            // m_eventObject holds a boxed struct, so casting it back to the struct gives a copy,
            // and changes to that copy do not reach this object.
            return eventDataNew;
        }


        /// <summary>
        /// Wraps the converted older session portion and copies the four fields that follow it in
        /// the packed struct unchanged.
        /// </summary>
        public static PacketSessionDataNew ToSessionDataNew(SessionData sessionData) 
        {
            // The nested older portion is converted first, so any exception from
            // F12021UDPFormat.ToSessionDataNew aborts before a result object exists.
            return new PacketSessionDataNew 
            {
                sessionData2021 = F12021UDPFormat.ToSessionDataNew(sessionData.sessionData2021),
                m_gameMode = sessionData.m_gameMode,
                m_ruleSet = sessionData.m_ruleSet,
                m_timeOfDay = sessionData.m_timeOfDay,
                m_sessionLength = sessionData.m_sessionLength
            };
        }


        /// <summary>
        /// Same pattern as the session conversion: convert the nested older lap packet, then copy
        /// the two trailing car-index bytes unchanged.
        /// </summary>
        public static PacketLapDataNew ToPacketLapDataNew(PacketLapData packetLapData)
        {
            return new PacketLapDataNew {
                packetLapDataNew2021 = F12021UDPFormat.ToPacketLapDataNew(packetLapData.packetLapData2021),
                m_timeTrialPBCarIdx = packetLapData.m_timeTrialPBCarIdx,
                m_timeTrialRivalCarIdx = packetLapData.m_timeTrialRivalCarIdx
            };
        }

        /// <summary>
        /// Copies the header and car count, then converts each of the 22 numbered records into the
        /// array slot one below its suffix. All 22 slots are filled whatever m_numCars holds; the
        /// count travels alongside for the consumer.
        /// </summary>
        public static PacketFinalClassificationDataNew ToPacketFinalClassificationDataNew(PacketFinalClassificationData packetFinalClassificationData)
        {
            // The object initializer runs after the field initializer, so m_classificationData
            // already holds a fresh 22-element array of nulls before the slot assignments below.
            PacketFinalClassificationDataNew packetFinalClassificationDataNew = new PacketFinalClassificationDataNew {
                m_header = packetFinalClassificationData.m_header,
                m_numCars = packetFinalClassificationData.m_numCars
            };
            // Slot i receives m_classificationData_(i+1), e.g. slot 0 from _1 and slot 21 from
            // _22. The array length of 22 from the field initializer must match these indices, or
            // the last assignments throw IndexOutOfRangeException.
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

            // Each slot now references a distinct FinalClassificationDataNew, since
            // ToFinalClassificationDataNew creates a new instance per call.
            return packetFinalClassificationDataNew;
        }

        /// <summary>
        /// Converts one car's record: the older portion through F12021UDPFormat, then the eight
        /// tyre-stint end-lap bytes copied as they are.
        /// </summary>
        public static FinalClassificationDataNew ToFinalClassificationDataNew(FinalClassificationData finalClassificationData)
        {
            return new FinalClassificationDataNew {
                finalClassificationDataNew2021 = F12021UDPFormat.ToFinalClassificationDataNew(finalClassificationData.finalClassification2021),
                m_tyreStintsEndLaps_1 = finalClassificationData.m_tyreStintsEndLaps_1,
                m_tyreStintsEndLaps_2 = finalClassificationData.m_tyreStintsEndLaps_2,
                m_tyreStintsEndLaps_3 = finalClassificationData.m_tyreStintsEndLaps_3,
                m_tyreStintsEndLaps_4 = finalClassificationData.m_tyreStintsEndLaps_4,
                m_tyreStintsEndLaps_5 = finalClassificationData.m_tyreStintsEndLaps_5,
                m_tyreStintsEndLaps_6 = finalClassificationData.m_tyreStintsEndLaps_6,
                m_tyreStintsEndLaps_7 = finalClassificationData.m_tyreStintsEndLaps_7,
                m_tyreStintsEndLaps_8 = finalClassificationData.m_tyreStintsEndLaps_8
            };
        }

        /// <summary>
        /// Regroups the 22 numbered CarDamageData fields into an indexed array. CarDamageData is a
        /// struct with only value fields, so each assignment copies it and the result shares no
        /// state with the input.
        /// </summary>
        public static PacketCarDamageDataNew ToPacketCarDamageDataNew(PacketCarDamageData packetCarDamageData)
        {
            // The damage array comes from the field initializer with length 22; only the header
            // needs setting here.
            PacketCarDamageDataNew packetCarDamageDataNew = new PacketCarDamageDataNew {
                m_header = packetCarDamageData.m_header
            };
            // Slot i receives m_carDamageData_(i+1); the order must follow the field suffixes so
            // that array positions line up with the packed record order.
            packetCarDamageDataNew.m_carDamageData[0] = packetCarDamageData.m_carDamageData_1;
            packetCarDamageDataNew.m_carDamageData[1] = packetCarDamageData.m_carDamageData_2;
            packetCarDamageDataNew.m_carDamageData[2] = packetCarDamageData.m_carDamageData_3;
            packetCarDamageDataNew.m_carDamageData[3] = packetCarDamageData.m_carDamageData_4;
            packetCarDamageDataNew.m_carDamageData[4] = packetCarDamageData.m_carDamageData_5;
            packetCarDamageDataNew.m_carDamageData[5] = packetCarDamageData.m_carDamageData_6;
            packetCarDamageDataNew.m_carDamageData[6] = packetCarDamageData.m_carDamageData_7;
            packetCarDamageDataNew.m_carDamageData[7] = packetCarDamageData.m_carDamageData_8;
            packetCarDamageDataNew.m_carDamageData[8] = packetCarDamageData.m_carDamageData_9;
            packetCarDamageDataNew.m_carDamageData[9] = packetCarDamageData.m_carDamageData_10;
            packetCarDamageDataNew.m_carDamageData[10] = packetCarDamageData.m_carDamageData_11;
            packetCarDamageDataNew.m_carDamageData[11] = packetCarDamageData.m_carDamageData_12;
            packetCarDamageDataNew.m_carDamageData[12] = packetCarDamageData.m_carDamageData_13;
            packetCarDamageDataNew.m_carDamageData[13] = packetCarDamageData.m_carDamageData_14;
            packetCarDamageDataNew.m_carDamageData[14] = packetCarDamageData.m_carDamageData_15;
            packetCarDamageDataNew.m_carDamageData[15] = packetCarDamageData.m_carDamageData_16;
            packetCarDamageDataNew.m_carDamageData[16] = packetCarDamageData.m_carDamageData_17;
            packetCarDamageDataNew.m_carDamageData[17] = packetCarDamageData.m_carDamageData_18;
            packetCarDamageDataNew.m_carDamageData[18] = packetCarDamageData.m_carDamageData_19;
            packetCarDamageDataNew.m_carDamageData[19] = packetCarDamageData.m_carDamageData_20;
            packetCarDamageDataNew.m_carDamageData[20] = packetCarDamageData.m_carDamageData_21;
            packetCarDamageDataNew.m_carDamageData[21] = packetCarDamageData.m_carDamageData_22;

            return packetCarDamageDataNew;
        }


        /// <summary>
        /// Payload layouts for the event codes that carry data; ToEventDataNew reads each one from
        /// the start of EventData.m_eventDetails. Pack = 1 keeps fields back to back, so FastestLap
        /// takes 5 bytes rather than the 8 it would take with natural float alignment.
        /// </summary>
        public class EventDataDetails
        {
            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            public struct Buttons
            {
                /// <summary>
                /// Four bytes read as a single uint; no individual bits are decoded here.
                /// </summary>
                public uint m_buttonStatus;
            }


            /// <summary>
            /// One byte; the same shape as Retirement, RaceWinner, StopGoServed and TeamMateInPits,
            /// which differ only in the event code that selects them.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            public struct DriveThroughServed
            {
                public byte vehicleIdx;
            }


             /// <summary>
             /// Numbering starts at 1, so 0 is not a named member; a freshly constructed
             /// EventDataNew holds 0 until ToEventDataNew assigns a named value.
             /// </summary>
             public enum EventTypeEnum : int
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
                StartLIghts = 12,
                LightsOut = 13,
                DriveThroughServed = 14,
                StopGoServed = 15,
                Flashback = 16,
                Buttons = 17,
                /// <summary>
                /// Catch-all for codes the switch does not list; it has no payload struct.
                /// </summary>
                Unknown = 18
            }


            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            public struct FastestLap
            {
                public byte vehicleIdx;
                /// <summary>
                /// With Pack = 1 this float sits at offset 1, directly after vehicleIdx, for a
                /// total size of 5 bytes.
                /// </summary>
                public float lapTime;
            }


            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            public struct Flashback
            {
                /// <summary>
                /// Two four-byte fields give 8 bytes, the largest payload read from the 12-byte
                /// details buffer.
                /// </summary>
                public uint flashbackFrameIdentifier;
                public float flashbackSessionTime;
            }


            /// <summary>
            /// Seven single bytes, 7 bytes in total; the type and infringement values stay as raw
            /// bytes and are not mapped to any enum here.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            public struct Penalty
            {
                public byte penaltyType;
                public byte infringementType;
                public byte vehicleIdx;
                public byte otherVehicleIdx;
                public byte time;
                public byte lapNum;
                public byte placesGained;
            }


            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            public struct RaceWinner
            {
                public byte vehicleIdx;
            }


            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            public struct Retirement
            {
                public byte vehicleIdx;
            }


            /// <summary>
            /// Seven bytes in total: vehicleIdx at offset 0, speed at offsets 1 to 4, then the two
            /// flag bytes at offsets 5 and 6.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            public struct SpeedTrap
            {
                public byte vehicleIdx;
                public float speed;
                public byte overallFastestInSession;
                public byte driverFastestInSession;
            }


            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            public struct StartLIghts
            {
                /// <summary>
                /// One byte; the LightsOut code, by contrast, carries no payload at all.
                /// </summary>
                public byte numLights;
            }


            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            public struct StopGoServed
            {
                public byte vehicleIdx;
            }


            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            public struct TeamMateInPits
            {
                public byte vehicleIdx;
            }
        }


        /// <summary>
        /// The consumer-facing event: a header, an event type that every conversion sets, and an
        /// optional boxed payload.
        /// </summary>
        public class EventDataNew
        {

            public F12021UDPFormat.PacketHeader m_header;
            /// <summary>
            /// Decides which EventDataDetails struct, if any, m_eventObject holds.
            /// </summary>
            public EventDataDetails.EventTypeEnum eventType;
            /// <summary>
            /// It is null for SessionStarted, SessionEnded, DRSenabled, DRSdisabled, ChequeredFlag,
            /// LightsOut and Unknown, and otherwise holds the struct named like the event type.
            /// </summary>
            public object m_eventObject;            // Use object for generic object type.
        }



       /// <summary>
       /// Class form of SessionData. The older session part is nested rather than flattened, so
       /// readers reach those fields through sessionData2021.
       /// </summary>
       public class PacketSessionDataNew
        {
            public F12021UDPFormat.PacketSessionDataNew sessionData2021;
            public byte m_gameMode;
            public byte m_ruleSet;
            /// <summary>
            /// The only four-byte field among the added session fields; the packed struct stores it
            /// unaligned.
            /// </summary>
            public uint m_timeOfDay;
            public byte m_sessionLength;
        }



        /// <summary>
        /// Class form of PacketLapData: the converted older lap packet plus two car-index bytes.
        /// </summary>
        public class PacketLapDataNew 
        {
            public F12021UDPFormat.PacketLapDataNew packetLapDataNew2021;
            public byte m_timeTrialPBCarIdx;
            public byte m_timeTrialRivalCarIdx;
        }

        /// <summary>
        /// Class form of PacketFinalClassificationData with the 22 numbered records turned into an
        /// array.
        /// </summary>
        public class PacketFinalClassificationDataNew
        {
            public F12021UDPFormat.PacketHeader m_header;
            /// <summary>
            /// The game's car count, copied unchanged; it does not limit how many array slots are
            /// filled.
            /// </summary>
            public byte m_numCars;
            /// <summary>
            /// Preallocated with 22 null slots; ToPacketFinalClassificationDataNew fills all of
            /// them.
            /// </summary>
            public FinalClassificationDataNew[] m_classificationData = new FinalClassificationDataNew[22];
        }

        /// <summary>
        /// Class form of FinalClassificationData; the eight stint bytes stay as separate numbered
        /// fields rather than an array.
        /// </summary>
        public class FinalClassificationDataNew
        {
            public F12021UDPFormat.FinalClassificationDataNew finalClassificationDataNew2021;
            public byte m_tyreStintsEndLaps_1;
            public byte m_tyreStintsEndLaps_2;
            public byte m_tyreStintsEndLaps_3;
            public byte m_tyreStintsEndLaps_4;
            public byte m_tyreStintsEndLaps_5;
            public byte m_tyreStintsEndLaps_6;
            public byte m_tyreStintsEndLaps_7;
            public byte m_tyreStintsEndLaps_8;
        }

        /// <summary>
        /// Class form of PacketCarDamageData; the per-car entries remain CarDamageData structs,
        /// since they need no conversion.
        /// </summary>
        public class PacketCarDamageDataNew {
            public F12021UDPFormat.PacketHeader m_header;
            /// <summary>
            /// Starts as 22 zeroed structs, so a slot that is never assigned reads as all-zero
            /// damage rather than null.
            /// </summary>
            public CarDamageData[] m_carDamageData = new CarDamageData[22];
        }


        /// <summary>
        /// Packed per-car damage record: four floats (16 bytes) followed by 26 single bytes, 42
        /// bytes in total with no padding.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CarDamageData
        {
            /// <summary>
            /// Tyre order here is RL, RR, FL, FR, and the same order repeats for the damage and
            /// brake bytes below.
            /// </summary>
            public float m_tyresWearRL;
            public float m_tyresWearRR;
            public float m_tyresWearFL;
            public float m_tyresWearFR;
            /// <summary>
            /// Single bytes, stored exactly as received; no scaling or range checks happen in this
            /// file.
            /// </summary>
            public byte m_tyresDamageRL;
            public byte m_tyresDamageRR;
            public byte m_tyresDamageFL;
            public byte m_tyresDamageFR;
            public byte m_brakesDamageRL;
            public byte m_brakesDamageRR;
            public byte m_brakesDamageFL;
            public byte m_brakesDamageFR;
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
        /// Raw event packet: the header, a four-byte code and a fixed 12-byte details buffer that
        /// ToEventDataNew interprets.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct EventData
        {
            public F12021UDPFormat.PacketHeader m_header;
            /// <summary>
            /// ByValArray with SizeConst 4 makes the marshaller read exactly four inline bytes into
            /// a managed array; the switch strings are four characters long to match.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] m_eventStringCode;          // 4 char event code
            /// <summary>
            /// Always 12 inline bytes, whatever the event; payloads shorter than 12 use only the
            /// leading bytes.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
            public byte[] m_eventDetails;             // Variable depending on event.
        }

        /// <summary>
        /// One car's final classification record: the older record followed directly by eight stint
        /// end-lap bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct FinalClassificationData
        {
            public F12021UDPFormat.FinalClassificationData finalClassification2021;
            public byte m_tyreStintsEndLaps_1;
            public byte m_tyreStintsEndLaps_2;
            public byte m_tyreStintsEndLaps_3;
            public byte m_tyreStintsEndLaps_4;
            public byte m_tyreStintsEndLaps_5;
            public byte m_tyreStintsEndLaps_6;
            public byte m_tyreStintsEndLaps_7;
            public byte m_tyreStintsEndLaps_8;

        }


        /// <summary>
        /// The 22 per-car records are numbered fields rather than an array so that they lie inline
        /// and back to back after the header, 22 × 42 = 924 bytes in total.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PacketCarDamageData
        {
            public F12021UDPFormat.PacketHeader m_header;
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


        /// <summary>
        /// The same inline layout idea as PacketCarDamageData, with a one-byte car count between
        /// the header and the 22 records.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PacketFinalClassificationData
        {
            public F12021UDPFormat.PacketHeader m_header;
            /// <summary>
            /// Sits directly after the header with no padding because of Pack = 1, so the first
            /// record starts one byte later.
            /// </summary>
            public byte m_numCars;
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
        /// The older lap packet followed directly by two trailing car-index bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PacketLapData
        {
            public F12021UDPFormat.PacketLapData packetLapData2021;
            public byte m_timeTrialPBCarIdx;
            public byte m_timeTrialRivalCarIdx;
        }


        /// <summary>
        /// The older session struct followed by 7 added bytes: two single bytes, a four-byte uint
        /// at an unaligned offset, then one more byte.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SessionData
        {
            public F12021UDPFormat.SessionData sessionData2021;
            public byte m_gameMode;
            public byte m_ruleSet;
            public uint m_timeOfDay;
            public byte m_sessionLength;
        }
    }
}
