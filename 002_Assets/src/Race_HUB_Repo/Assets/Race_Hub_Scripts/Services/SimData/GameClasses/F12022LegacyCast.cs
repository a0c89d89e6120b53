/*
 * Converts F1 2022 telemetry packets, held in shared static fields of this partial class, into the
 * byte layouts of the 2021 and 2020 UDP formats. Each packet-level To_… method reads its source
 * from a class-level field, fills a class-level target struct, sets m_packetFormat to the target
 * year and serialises the result with ByteCaster.GetBytes. Two strategies are used. Where layouts
 * line up, the source is serialised and the bytes are reparsed as the target struct, so fields
 * match by byte position. Elsewhere, fields are copied by name through small per-element helpers.
 * Targets are shared static fields, so each call overwrites the previous result, and the source
 * fields must be filled before a conversion is called.
 */
using static Assets.Race_Hub_Scripts.Services.SimData.GameClasses.F12020UDPFormat;
using static Assets.Race_Hub_Scripts.Services.SimData.GameClasses.F12021UDPFormat;
using Race_Hub_Scripts.Services.Helpers;
using System.Text;

namespace Assets.Race_Hub_Scripts.Services.SimData.GameClasses
{
    public static partial class F12022LegacyCast
    {
        #region F1 2021
        #region F12021 to F12021
        /// <summary>
        /// Copies a header into the shared header_2021 field and returns it, forcing m_packetFormat
        /// to 2021 whatever the source held. Every other field is taken over unchanged, so packet
        /// id, session UID, frame identifier and player car index still describe the same packet
        /// after conversion.
        /// </summary>
        private static F12021UDPFormat.PacketHeader To_Header_2021(F12021UDPFormat.PacketHeader PacketHeader)
        {
            header_2021.m_packetFormat = 2021;
            header_2021.m_gameMajorVersion = PacketHeader.m_gameMajorVersion;
            header_2021.m_gameMinorVersion = PacketHeader.m_gameMinorVersion;
            header_2021.m_packetVersion = PacketHeader.m_packetVersion;
            header_2021.m_packetId = PacketHeader.m_packetId;
            header_2021.m_sessionUID = PacketHeader.m_sessionUID;
            header_2021.m_sessionTime = PacketHeader.m_sessionTime;
            header_2021.m_frameIdentifier = PacketHeader.m_frameIdentifier;
            header_2021.m_playerCarIndex = PacketHeader.m_playerCarIndex;

            return header_2021;
        }

        /// <summary>
        /// Maps one car's damage record from the 2022 struct to the 2021 struct by field name
        /// rather than by a byte round trip. It writes into the shared carDamageData_2021 field,
        /// which every call overwrites, and returns that value.
        /// </summary>
        private static F12021UDPFormat.CarDamageData To_2021_CarDamageData(F12022UDPFormat.CarDamageData carDamageData)
        {
            carDamageData_2021.m_tyresWearRL = carDamageData.m_tyresWearRL;
            carDamageData_2021.m_tyresWearRR = carDamageData.m_tyresWearRR;
            carDamageData_2021.m_tyresWearFL = carDamageData.m_tyresWearFL;
            carDamageData_2021.m_tyresWearFR = carDamageData.m_tyresWearFR;
            carDamageData_2021.m_tyresDamageRL = carDamageData.m_tyresDamageRL;
            carDamageData_2021.m_tyresDamageRR = carDamageData.m_tyresDamageRR;
            carDamageData_2021.m_tyresDamageFL = carDamageData.m_tyresDamageFL;
            carDamageData_2021.m_tyresDamageFR = carDamageData.m_tyresDamageFR;
            carDamageData_2021.m_brakesDamageRL = carDamageData.m_brakesDamageRL;
            carDamageData_2021.m_brakesDamageRR = carDamageData.m_brakesDamageRR;
            carDamageData_2021.m_brakesDamageFL = carDamageData.m_brakesDamageFL;
            carDamageData_2021.m_brakesDamageFR = carDamageData.m_brakesDamageFR;
            carDamageData_2021.m_frontLeftWingDamage = carDamageData.m_frontLeftWingDamage;
            carDamageData_2021.m_frontRightWingDamage = carDamageData.m_frontRightWingDamage;
            carDamageData_2021.m_rearWingDamage = carDamageData.m_rearWingDamage;
            carDamageData_2021.m_floorDamage = carDamageData.m_floorDamage;
            carDamageData_2021.m_diffuserDamage = carDamageData.m_diffuserDamage;
            carDamageData_2021.m_sidepodDamage = carDamageData.m_sidepodDamage;
            carDamageData_2021.m_drsFault = carDamageData.m_drsFault;
            carDamageData_2021.m_gearBoxDamage = carDamageData.m_gearBoxDamage;
            carDamageData_2021.m_engineDamage = carDamageData.m_engineDamage;
            carDamageData_2021.m_engineMGUHWear = carDamageData.m_engineMGUHWear;
            carDamageData_2021.m_engineESWear = carDamageData.m_engineESWear;
            carDamageData_2021.m_engineCEWear = carDamageData.m_engineCEWear;
            carDamageData_2021.m_engineICEWear = carDamageData.m_engineICEWear;
            carDamageData_2021.m_engineMGUKWear = carDamageData.m_engineMGUKWear;
            carDamageData_2021.m_engineTCWear = carDamageData.m_engineTCWear;

            return carDamageData_2021;
        }

        /// <summary>
        /// Builds the 2021 car damage packet from packetCarDamageData. The header is converted
        /// first, then each of the 22 car slots goes through To_2021_CarDamageData, so output slot
        /// n always comes from input slot n. The filled packetCarDamageData_21 is then serialised.
        /// </summary>
        private static byte[] To_2021_PacketCarDamage()
        {
            packetCarDamageData_21.m_header = To_Header_2021(packetCarDamageData.m_header);

            packetCarDamageData_21.m_carDamageData_1 = To_2021_CarDamageData(packetCarDamageData.m_carDamageData_1);
            packetCarDamageData_21.m_carDamageData_2 = To_2021_CarDamageData(packetCarDamageData.m_carDamageData_2);
            packetCarDamageData_21.m_carDamageData_3 = To_2021_CarDamageData(packetCarDamageData.m_carDamageData_3);
            packetCarDamageData_21.m_carDamageData_4 = To_2021_CarDamageData(packetCarDamageData.m_carDamageData_4);
            packetCarDamageData_21.m_carDamageData_5 = To_2021_CarDamageData(packetCarDamageData.m_carDamageData_5);
            packetCarDamageData_21.m_carDamageData_6 = To_2021_CarDamageData(packetCarDamageData.m_carDamageData_6);
            packetCarDamageData_21.m_carDamageData_7 = To_2021_CarDamageData(packetCarDamageData.m_carDamageData_7);
            packetCarDamageData_21.m_carDamageData_8 = To_2021_CarDamageData(packetCarDamageData.m_carDamageData_8);
            packetCarDamageData_21.m_carDamageData_9 = To_2021_CarDamageData(packetCarDamageData.m_carDamageData_9);
            packetCarDamageData_21.m_carDamageData_10 = To_2021_CarDamageData(packetCarDamageData.m_carDamageData_10);
            packetCarDamageData_21.m_carDamageData_11 = To_2021_CarDamageData(packetCarDamageData.m_carDamageData_11);
            packetCarDamageData_21.m_carDamageData_12 = To_2021_CarDamageData(packetCarDamageData.m_carDamageData_12);
            packetCarDamageData_21.m_carDamageData_13 = To_2021_CarDamageData(packetCarDamageData.m_carDamageData_13);
            packetCarDamageData_21.m_carDamageData_14 = To_2021_CarDamageData(packetCarDamageData.m_carDamageData_14);
            packetCarDamageData_21.m_carDamageData_15 = To_2021_CarDamageData(packetCarDamageData.m_carDamageData_15);
            packetCarDamageData_21.m_carDamageData_16 = To_2021_CarDamageData(packetCarDamageData.m_carDamageData_16);
            packetCarDamageData_21.m_carDamageData_17 = To_2021_CarDamageData(packetCarDamageData.m_carDamageData_17);
            packetCarDamageData_21.m_carDamageData_18 = To_2021_CarDamageData(packetCarDamageData.m_carDamageData_18);
            packetCarDamageData_21.m_carDamageData_19 = To_2021_CarDamageData(packetCarDamageData.m_carDamageData_19);
            packetCarDamageData_21.m_carDamageData_20 = To_2021_CarDamageData(packetCarDamageData.m_carDamageData_20);
            packetCarDamageData_21.m_carDamageData_21 = To_2021_CarDamageData(packetCarDamageData.m_carDamageData_21);
            packetCarDamageData_21.m_carDamageData_22 = To_2021_CarDamageData(packetCarDamageData.m_carDamageData_22);

            // ByteCaster.GetBytes turns the completed struct into the raw byte array handed back
            // to the caller.
            return ByteCaster.GetBytes(packetCarDamageData_21);
        }

        /// <summary>
        /// Builds the 2021 final classification packet: the header is converted, m_numCars is
        /// copied, and each of the 22 entries is replaced by the finalClassification2021 value that
        /// the matching 2022 entry exposes.
        /// </summary>
        private static byte[] To_2021_PacketFinalClassificationData()
        {
            packetfinalClassificationData_21.m_header = To_Header_2021(packetfinalClassificationData.m_header);

            // m_numCars is copied as is. All 22 slots are still converted whatever the count, so
            // slots past m_numCars carry whatever the source held there.
            packetfinalClassificationData_21.m_numCars = packetfinalClassificationData.m_numCars;
            packetfinalClassificationData_21.m_classificationData_1 = packetfinalClassificationData.m_classificationData_1.finalClassification2021;
            packetfinalClassificationData_21.m_classificationData_2 = packetfinalClassificationData.m_classificationData_2.finalClassification2021;
            packetfinalClassificationData_21.m_classificationData_3 = packetfinalClassificationData.m_classificationData_3.finalClassification2021;
            packetfinalClassificationData_21.m_classificationData_4 = packetfinalClassificationData.m_classificationData_4.finalClassification2021;
            packetfinalClassificationData_21.m_classificationData_5 = packetfinalClassificationData.m_classificationData_5.finalClassification2021;
            packetfinalClassificationData_21.m_classificationData_6 = packetfinalClassificationData.m_classificationData_6.finalClassification2021;
            packetfinalClassificationData_21.m_classificationData_7 = packetfinalClassificationData.m_classificationData_7.finalClassification2021;
            packetfinalClassificationData_21.m_classificationData_8 = packetfinalClassificationData.m_classificationData_8.finalClassification2021;
            packetfinalClassificationData_21.m_classificationData_9 = packetfinalClassificationData.m_classificationData_9.finalClassification2021;
            packetfinalClassificationData_21.m_classificationData_10 = packetfinalClassificationData.m_classificationData_10.finalClassification2021;
            packetfinalClassificationData_21.m_classificationData_11 = packetfinalClassificationData.m_classificationData_11.finalClassification2021;
            packetfinalClassificationData_21.m_classificationData_12 = packetfinalClassificationData.m_classificationData_12.finalClassification2021;
            packetfinalClassificationData_21.m_classificationData_13 = packetfinalClassificationData.m_classificationData_13.finalClassification2021;
            packetfinalClassificationData_21.m_classificationData_14 = packetfinalClassificationData.m_classificationData_14.finalClassification2021;
            packetfinalClassificationData_21.m_classificationData_15 = packetfinalClassificationData.m_classificationData_15.finalClassification2021;
            packetfinalClassificationData_21.m_classificationData_16 = packetfinalClassificationData.m_classificationData_16.finalClassification2021;
            packetfinalClassificationData_21.m_classificationData_17 = packetfinalClassificationData.m_classificationData_17.finalClassification2021;
            packetfinalClassificationData_21.m_classificationData_18 = packetfinalClassificationData.m_classificationData_18.finalClassification2021;
            packetfinalClassificationData_21.m_classificationData_19 = packetfinalClassificationData.m_classificationData_19.finalClassification2021;
            packetfinalClassificationData_21.m_classificationData_20 = packetfinalClassificationData.m_classificationData_20.finalClassification2021;
            packetfinalClassificationData_21.m_classificationData_21 = packetfinalClassificationData.m_classificationData_21.finalClassification2021;
            packetfinalClassificationData_21.m_classificationData_22 = packetfinalClassificationData.m_classificationData_22.finalClassification2021;

            return ByteCaster.GetBytes(packetfinalClassificationData_21);
        }

        /// <summary>
        /// Builds the 2021 event packet from eventData. The header is filled inline rather than
        /// through To_Header_2021, with m_packetFormat forced to 2021 like the other converters.
        /// </summary>
        private static byte[] To_2021_EventData()
        {
            
            // Manually rebuilding the struct to ensure nothing gets changed
            eventData_21 = new F12021UDPFormat.EventData();

            // Starting from a freshly constructed struct means any member not assigned below keeps
            // its default value instead of carrying data over from the previous event.
            eventData_21.m_header.m_packetFormat = 2021;
            eventData_21.m_header.m_gameMajorVersion = eventData.m_header.m_gameMajorVersion;
            eventData_21.m_header.m_gameMinorVersion = eventData.m_header.m_gameMinorVersion;
            eventData_21.m_header.m_packetVersion = eventData.m_header.m_packetVersion;
            eventData_21.m_header.m_packetId = eventData.m_header.m_packetId;
            eventData_21.m_header.m_sessionUID = eventData.m_header.m_sessionUID;
            eventData_21.m_header.m_sessionTime = eventData.m_header.m_sessionTime;
            eventData_21.m_header.m_frameIdentifier = eventData.m_header.m_frameIdentifier;
            eventData_21.m_header.m_playerCarIndex = eventData.m_header.m_playerCarIndex;

            // The event code and the details block are carried over whole, without looking at
            // which event the code names, so the details keep their 2022 content.
            eventData_21.m_eventStringCode = eventData.m_eventStringCode;
                
            eventData_21.m_eventDetails = eventData.m_eventDetails;

            // The rebuilt event is serialised and also stays in eventData_21 until the next call.
            return ByteCaster.GetBytes(eventData_21);
        }

        /// <summary>
        /// Round-trips a 2021 car motion record through its serialised bytes and back into the same
        /// struct type, returning a value rebuilt from those bytes.
        /// </summary>
        private static F12021UDPFormat.CarMotionData To_2021_CarMotionData(F12021UDPFormat.CarMotionData CarMotionData)
        {
            var rawbytes = ByteCaster.GetBytes(CarMotionData);
            return ByteCaster.GetStructure<F12021UDPFormat.CarMotionData>(rawbytes);
        }

        /// <summary>
        /// Converts the motion packet by reparsing the serialised packetmotionData bytes as the
        /// 2021 layout. Fields are matched by byte offset, not by name, so the result is only
        /// meaningful while both layouts keep shared fields at the same offsets.
        /// </summary>
        private static byte[] To_2021_PacketMotionData()
        {
            var rawbytes = ByteCaster.GetBytes(packetmotionData);
            packetmotionData_21 = ByteCaster.GetStructure<F12021UDPFormat.PacketMotionData>(rawbytes);
            // Only the packet format number is patched after the reparse; everything else stays as
            // the raw bytes gave it.
            packetmotionData_21.m_header.m_packetFormat = 2021;
            return ByteCaster.GetBytes(packetmotionData_21);
        }

        /// <summary>
        /// Session data takes the sessionData2021 view carried by the source, reparses its bytes as
        /// the 2021 session struct and then sets the packet format to 2021.
        /// </summary>
        private static byte[] To_2021_SessionData()
        {
            var rawbytes = ByteCaster.GetBytes(sessionData.sessionData2021);
            sessionData_21 = ByteCaster.GetStructure<F12021UDPFormat.SessionData>(rawbytes);
            
            sessionData_21.m_header.m_packetFormat = 2021;

            // A total-lap count of exactly 1 is rewritten to 200, and every other value is copied.
            // For example, 1 becomes 200, while 57 stays 57 and 0 stays 0.
            if (sessionData.sessionData2021.m_totalLaps == 1)
                sessionData_21.m_totalLaps = 200;
            else
                sessionData_21.m_totalLaps = sessionData.sessionData2021.m_totalLaps;

            return ByteCaster.GetBytes(sessionData_21);
        }

        /// <summary>
        /// Unlike the other packet converters, this one takes its source as a parameter and builds
        /// its result in a local, so it reads and writes no shared static field. The parameter is
        /// already the 2021 struct, so the round trip yields a copy whose format is then set to
        /// 2021.
        /// </summary>
        private static byte[] To_2021_PacketSessionHistoryData(F12021UDPFormat.PacketSessionHistoryData packSessHistoryData)
        {
            var rawbytes = ByteCaster.GetBytes(packSessHistoryData);
            var pacSessHistoryData = ByteCaster.GetStructure<F12021UDPFormat.PacketSessionHistoryData>(rawbytes);

            pacSessHistoryData.m_header.m_packetFormat = 2021;

            return ByteCaster.GetBytes(pacSessHistoryData);
        }
        /// <summary>
        /// Participant, car setup, telemetry, car status and lobby packets all follow one pattern.
        /// Each serialises its shared source field, reparses the bytes as the 2021 struct into its
        /// shared target field, overwrites m_packetFormat and serialises again.
        /// </summary>
        private static byte[] To_2021_PacketParticipantData()
        {
            var rawbytes = ByteCaster.GetBytes(packetparticipantData);
            packetparticipantData_21 = ByteCaster.GetStructure<F12021UDPFormat.PacketParticipantData>(rawbytes);

            packetparticipantData_21.m_header.m_packetFormat = 2021;

            return ByteCaster.GetBytes(packetparticipantData_21);
        }
        /// <summary>
        /// Same byte reinterpretation as above, from packetsetupsData into packetsetupsData_21.
        /// </summary>
        private static byte[] To_2021_PacketCarSetupData()
        {
            var rawbytes = ByteCaster.GetBytes(packetsetupsData);
            packetsetupsData_21 = ByteCaster.GetStructure<F12021UDPFormat.PacketCarSetupData>(rawbytes);

            packetsetupsData_21.m_header.m_packetFormat = 2021;

            return ByteCaster.GetBytes(packetsetupsData_21);
        }
        /// <summary>
        /// Same byte reinterpretation, from packettelemetryData into packettelemetryData_21.
        /// </summary>
        private static byte[] To_2021_PacketCarTelemetryData()
        {
            var rawbytes = ByteCaster.GetBytes(packettelemetryData);
            packettelemetryData_21 = ByteCaster.GetStructure<F12021UDPFormat.PacketCarTelemetryData>(rawbytes);
            packettelemetryData_21.m_header.m_packetFormat = 2021;
            return ByteCaster.GetBytes(packettelemetryData_21);
        }
        /// <summary>
        /// Same byte reinterpretation, from packetstatusData into packetstatusData_21.
        /// </summary>
        private static byte[] To_2021_PacketCarStatusData()
        {
            var rawbytes = ByteCaster.GetBytes(packetstatusData);
            packetstatusData_21 = ByteCaster.GetStructure<F12021UDPFormat.PacketCarStatusData>(rawbytes);

            packetstatusData_21.m_header.m_packetFormat = 2021;

            return ByteCaster.GetBytes(packetstatusData_21);
        }
        /// <summary>
        /// Same byte reinterpretation, from packetlobbyInfoData into packetlobbyInfoData_21.
        /// </summary>
        private static byte[] To_2021_PacketLobbyInfoData()
        {
            var rawbytes = ByteCaster.GetBytes(packetlobbyInfoData);
            packetlobbyInfoData_21 = ByteCaster.GetStructure<F12021UDPFormat.PacketLobbyInfoData>(rawbytes);

            packetlobbyInfoData_21.m_header.m_packetFormat = 2021;

            return ByteCaster.GetBytes(packetlobbyInfoData_21);
        }
        /// <summary>
        /// Lap data serialises only the packetLapData2021 view of the source, not packetlapData
        /// itself, so just those bytes are reparsed as the 2021 lap packet.
        /// </summary>
        private static byte[] To_2021_PacketLapData()
        {
            var rawbytes = ByteCaster.GetBytes(packetlapData.packetLapData2021);
            packetlapData_21 = ByteCaster.GetStructure<F12021UDPFormat.PacketLapData>(rawbytes);
            packetlapData_21.m_header.m_packetFormat = 2021;
            return ByteCaster.GetBytes(packetlapData_21);
        }
        #endregion
        #endregion
        #region F1 2020
        /// <summary>
        /// Builds a 2020 header from a 2021 header into the shared header_2020 field. It forces
        /// m_packetFormat to 2020 and copies the remaining fields unchanged.
        /// </summary>
        private static F12020UDPFormat.PacketHeader To_Header_2020(F12021UDPFormat.PacketHeader PacketHeader)
        {
            header_2020.m_packetFormat = 2020;
            header_2020.m_gameMajorVersion = PacketHeader.m_gameMajorVersion;
            header_2020.m_gameMinorVersion = PacketHeader.m_gameMinorVersion;
            header_2020.m_packetVersion = PacketHeader.m_packetVersion;
            // The packet id is cast to the 2020 PacketType enum by number. C# enum casts do not
            // check membership, so an id with no matching 2020 member still passes through as its
            // raw number.
            header_2020.m_packetId = (F12020UDPFormat.PacketType)PacketHeader.m_packetId;
            header_2020.m_sessionUID = PacketHeader.m_sessionUID;
            header_2020.m_sessionTime = PacketHeader.m_sessionTime;
            header_2020.m_frameIdentifier = PacketHeader.m_frameIdentifier;
            header_2020.m_playerCarIndex = PacketHeader.m_playerCarIndex;

            return header_2020;
        }

        #region F1 2021 to F1 2020
        /// <summary>
        /// Reinterprets a 2021 car motion record's bytes as the 2020 record, so fields line up by
        /// offset rather than by name.
        /// </summary>
        private static F12020UDPFormat.CarMotionData To_2020_CarMotionData(F12021UDPFormat.CarMotionData CarMotionData)
        {
            var rawbytes = ByteCaster.GetBytes(CarMotionData);
            return ByteCaster.GetStructure<F12020UDPFormat.CarMotionData>(rawbytes);
        }

        /// <summary>
        /// Motion packet for 2020: packetmotionData is serialised, its bytes are reparsed as the
        /// 2020 layout into packetmotionData_2020, and the packet format is set to 2020.
        /// </summary>
        private static byte[] To_2020_PacketMotionData()
        {
            var rawbytes = ByteCaster.GetBytes(packetmotionData);
            packetmotionData_2020 = ByteCaster.GetStructure<F12020UDPFormat.PacketMotionData>(rawbytes);
            packetmotionData_2020.m_header.m_packetFormat = 2020;
            return ByteCaster.GetBytes(packetmotionData_2020);
        }

        /// <summary>
        /// Copies five forecast fields by name from a 2021 sample into the shared
        /// weatherForecastSample_2020 field, which each call overwrites.
        /// </summary>
        private static F12020UDPFormat.WeatherForecastSample To_2020_WeatherForecastSample(F12021UDPFormat.WeatherForecastSample weatherForecastSample)
        {
            weatherForecastSample_2020.m_sessionType = weatherForecastSample.m_sessionType;
            weatherForecastSample_2020.m_timeOffset = weatherForecastSample.m_timeOffset;
            weatherForecastSample_2020.m_weather = weatherForecastSample.m_weather;
            weatherForecastSample_2020.m_trackTemperature = weatherForecastSample.m_trackTemperature;
            weatherForecastSample_2020.m_airTemperature = weatherForecastSample.m_airTemperature;

            return weatherForecastSample_2020;   
        }

        /// <summary>
        /// Copies zone start and flag of one marshal zone into the shared marshalZone_2020 field.
        /// It is called once for each of the 21 zone slots of the session packet.
        /// </summary>
        private static F12020UDPFormat.MarshalZone To_2020_MarshalZone(F12021UDPFormat.MarshalZone marshalZone)
        {
            marshalZone_2020.m_zoneStart = marshalZone.m_zoneStart;
            marshalZone_2020.m_zoneFlag = marshalZone.m_zoneFlag;

            return marshalZone_2020;
        }

        /// <summary>
        /// Unlike the 2021 path, which reparses bytes, the 2020 session packet is assembled field
        /// by field from the sessionData2021 view of sessionData. The header is converted first
        /// through To_Header_2020.
        /// </summary>
        private static byte[] To_2020_SessionData()
        {
            sessionData_2020.m_header = To_Header_2020(sessionData.sessionData2021.m_header);
            sessionData_2020.m_weather = sessionData.sessionData2021.m_weather;
            sessionData_2020.m_trackTemperature = sessionData.sessionData2021.m_trackTemperature;
            sessionData_2020.m_airTemperature = sessionData.sessionData2021.m_airTemperature;

            // A total of exactly 1 lap becomes 79 here, where the 2021 path uses 200. Other counts
            // pass through unchanged, so 58 stays 58.
            if (sessionData.sessionData2021.m_totalLaps == 1)
                sessionData_2020.m_totalLaps = 79;
            else
                sessionData_2020.m_totalLaps = sessionData.sessionData2021.m_totalLaps;

            sessionData_2020.m_trackLength = sessionData.sessionData2021.m_trackLength;

            // TT and Race_3 are mapped by name, and every other session type is cast by number. TT
            // goes to the 2020 TT member and Race_3 to Race_2. Any other value keeps its numeric
            // value, so a type whose number differs between the two enums needs its own branch
            // here.
            if (sessionData.sessionData2021.m_sessionType == F12021UDPFormat.SessionType.TT)
                sessionData_2020.m_sessionType = F12020UDPFormat.SessionType.TT;
            else if (sessionData.sessionData2021.m_sessionType == F12021UDPFormat.SessionType.Race_3)
                sessionData_2020.m_sessionType = F12020UDPFormat.SessionType.Race_2;
            else
                sessionData_2020.m_sessionType = (F12020UDPFormat.SessionType)sessionData.sessionData2021.m_sessionType;

            // Track, formula, timing, pit limit, pause and spectator fields are copied straight
            // across by name.
            sessionData_2020.m_trackId = sessionData.sessionData2021.m_trackId;
            sessionData_2020.m_formula = sessionData.sessionData2021.m_formula;
            sessionData_2020.m_sessionTimeLeft = sessionData.sessionData2021.m_sessionTimeLeft;
            sessionData_2020.m_sessionDuration = sessionData.sessionData2021.m_sessionDuration;
            sessionData_2020.m_pitSpeedLimit = sessionData.sessionData2021.m_pitSpeedLimit;
            sessionData_2020.m_gamePaused = sessionData.sessionData2021.m_gamePaused;
            sessionData_2020.m_isSpectating = sessionData.sessionData2021.m_isSpectating;
            sessionData_2020.m_spectatorCarIndex = sessionData.sessionData2021.m_spectatorCarIndex;
            sessionData_2020.m_sliProNativeSupport = sessionData.sessionData2021.m_sliProNativeSupport;
            sessionData_2020.m_numMarshalZones = sessionData.sessionData2021.m_numMarshalZones;

            // All 21 marshal zones are converted in order regardless of m_numMarshalZones, so
            // slots beyond that count are copied too.
            sessionData_2020.m_marshalZones1 = To_2020_MarshalZone(sessionData.sessionData2021.m_marshalZones1);
            sessionData_2020.m_marshalZones2 = To_2020_MarshalZone(sessionData.sessionData2021.m_marshalZones2);
            sessionData_2020.m_marshalZones3 = To_2020_MarshalZone(sessionData.sessionData2021.m_marshalZones3);
            sessionData_2020.m_marshalZones4 = To_2020_MarshalZone(sessionData.sessionData2021.m_marshalZones4);
            sessionData_2020.m_marshalZones5 = To_2020_MarshalZone(sessionData.sessionData2021.m_marshalZones5);
            sessionData_2020.m_marshalZones6 = To_2020_MarshalZone(sessionData.sessionData2021.m_marshalZones6);
            sessionData_2020.m_marshalZones7 = To_2020_MarshalZone(sessionData.sessionData2021.m_marshalZones7);
            sessionData_2020.m_marshalZones8 = To_2020_MarshalZone(sessionData.sessionData2021.m_marshalZones8);
            sessionData_2020.m_marshalZones9 = To_2020_MarshalZone(sessionData.sessionData2021.m_marshalZones9);
            sessionData_2020.m_marshalZones10 = To_2020_MarshalZone(sessionData.sessionData2021.m_marshalZones10);
            sessionData_2020.m_marshalZones11 = To_2020_MarshalZone(sessionData.sessionData2021.m_marshalZones11);
            sessionData_2020.m_marshalZones12 = To_2020_MarshalZone(sessionData.sessionData2021.m_marshalZones12);
            sessionData_2020.m_marshalZones13 = To_2020_MarshalZone(sessionData.sessionData2021.m_marshalZones13);
            sessionData_2020.m_marshalZones14 = To_2020_MarshalZone(sessionData.sessionData2021.m_marshalZones14);
            sessionData_2020.m_marshalZones15 = To_2020_MarshalZone(sessionData.sessionData2021.m_marshalZones15);
            sessionData_2020.m_marshalZones16 = To_2020_MarshalZone(sessionData.sessionData2021.m_marshalZones16);
            sessionData_2020.m_marshalZones17 = To_2020_MarshalZone(sessionData.sessionData2021.m_marshalZones17);
            sessionData_2020.m_marshalZones18 = To_2020_MarshalZone(sessionData.sessionData2021.m_marshalZones18);
            sessionData_2020.m_marshalZones19 = To_2020_MarshalZone(sessionData.sessionData2021.m_marshalZones19);
            sessionData_2020.m_marshalZones20 = To_2020_MarshalZone(sessionData.sessionData2021.m_marshalZones20);
            sessionData_2020.m_marshalZones21 = To_2020_MarshalZone(sessionData.sessionData2021.m_marshalZones21);

            // Safety car status and the network game flag are copied without mapping.
            sessionData_2020.m_safetyCarStatus = sessionData.sessionData2021.m_safetyCarStatus;
            sessionData_2020.m_networkGame = sessionData.sessionData2021.m_networkGame;

            // The forecast count is capped at 20 because only 20 sample slots are filled below. So
            // 56 samples are reported as 20 and 12 stay 12, and samples past the 20th are dropped.
            if (sessionData.sessionData2021.m_numWeatherForecastSamples > 20)
                sessionData_2020.m_numWeatherForecastSamples = 20;
            else
                sessionData_2020.m_numWeatherForecastSamples = sessionData.sessionData2021.m_numWeatherForecastSamples;

            // Forecast samples are converted slot by slot in order, so output sample n always
            // comes from input sample n.
            sessionData_2020.m_weatherForecastSamples_1 = To_2020_WeatherForecastSample(sessionData.sessionData2021.m_weatherForecastSamples_1);
            sessionData_2020.m_weatherForecastSamples_2 = To_2020_WeatherForecastSample(sessionData.sessionData2021.m_weatherForecastSamples_2);
            sessionData_2020.m_weatherForecastSamples_3 = To_2020_WeatherForecastSample(sessionData.sessionData2021.m_weatherForecastSamples_3);
            sessionData_2020.m_weatherForecastSamples_4 = To_2020_WeatherForecastSample(sessionData.sessionData2021.m_weatherForecastSamples_4);
            sessionData_2020.m_weatherForecastSamples_5 = To_2020_WeatherForecastSample(sessionData.sessionData2021.m_weatherForecastSamples_5);
            sessionData_2020.m_weatherForecastSamples_6 = To_2020_WeatherForecastSample(sessionData.sessionData2021.m_weatherForecastSamples_6);
            sessionData_2020.m_weatherForecastSamples_7 = To_2020_WeatherForecastSample(sessionData.sessionData2021.m_weatherForecastSamples_7);
            sessionData_2020.m_weatherForecastSamples_8 = To_2020_WeatherForecastSample(sessionData.sessionData2021.m_weatherForecastSamples_8);
            sessionData_2020.m_weatherForecastSamples_9 = To_2020_WeatherForecastSample(sessionData.sessionData2021.m_weatherForecastSamples_9);
            sessionData_2020.m_weatherForecastSamples_10 = To_2020_WeatherForecastSample(sessionData.sessionData2021.m_weatherForecastSamples_10);
            sessionData_2020.m_weatherForecastSamples_11 = To_2020_WeatherForecastSample(sessionData.sessionData2021.m_weatherForecastSamples_11);
            sessionData_2020.m_weatherForecastSamples_12 = To_2020_WeatherForecastSample(sessionData.sessionData2021.m_weatherForecastSamples_12);
            sessionData_2020.m_weatherForecastSamples_13 = To_2020_WeatherForecastSample(sessionData.sessionData2021.m_weatherForecastSamples_13);
            sessionData_2020.m_weatherForecastSamples_14 = To_2020_WeatherForecastSample(sessionData.sessionData2021.m_weatherForecastSamples_14);
            sessionData_2020.m_weatherForecastSamples_15 = To_2020_WeatherForecastSample(sessionData.sessionData2021.m_weatherForecastSamples_15);
            sessionData_2020.m_weatherForecastSamples_16 = To_2020_WeatherForecastSample(sessionData.sessionData2021.m_weatherForecastSamples_16);
            sessionData_2020.m_weatherForecastSamples_17 = To_2020_WeatherForecastSample(sessionData.sessionData2021.m_weatherForecastSamples_17);
            sessionData_2020.m_weatherForecastSamples_18 = To_2020_WeatherForecastSample(sessionData.sessionData2021.m_weatherForecastSamples_18);
            sessionData_2020.m_weatherForecastSamples_19 = To_2020_WeatherForecastSample(sessionData.sessionData2021.m_weatherForecastSamples_19);
            sessionData_2020.m_weatherForecastSamples_20 = To_2020_WeatherForecastSample(sessionData.sessionData2021.m_weatherForecastSamples_20);

            // The assembled struct is serialised for the caller; sessionData_2020 keeps this
            // result until the next call.
            return ByteCaster.GetBytes(sessionData_2020);
        }

		/// <summary>
		/// Converts one car's 2021 lap record to the 2020 record. Current-lap fields come from
		/// LapData, but every best-lap and best-sector field is read from bestTimesArray at
		/// driveridx. That entry must already hold this driver's values, and driveridx must be a
		/// valid index or the indexing throws.
		/// </summary>
		private static F12020UDPFormat.LapData To_2020_LapData(F12021UDPFormat.LapData LapData, int driveridx)
		{
		    // Lap times are turned from milliseconds into float seconds by dividing by 1000.0,
		    // which keeps the fraction. For example, 83456 ms becomes 83.456 s.
		    lapData_2020.m_lastLapTime = (float)(LapData.m_lastLapTimeInMS / 1000.0);
			lapData_2020.m_currentLapTime = (float)(LapData.m_currentLapTimeInMS / 1000.0);
			// Sector 1 and 2 times are copied without any scaling.
			lapData_2020.m_sector1TimeInMS = LapData.m_sector1TimeInMS;
			lapData_2020.m_sector2TimeInMS = LapData.m_sector2TimeInMS;
			// Best-lap number and best-lap sector times come from the stored per-driver entry, not
			// from the incoming record.
			lapData_2020.m_bestLapTime = bestTimesArray[driveridx].m_bestLapTime;
			lapData_2020.m_bestLapNum = bestTimesArray[driveridx].m_bestLapNum;
			lapData_2020.m_bestLapSector1TimeInMS = bestTimesArray[driveridx].m_bestLapSector1TimeInMS;
			lapData_2020.m_bestLapSector2TimeInMS = bestTimesArray[driveridx].m_bestLapSector2TimeInMS;
			lapData_2020.m_bestLapSector3TimeInMS = bestTimesArray[driveridx].m_bestLapSector3TimeInMS;
			// Best overall sector times and the laps they were set on also come from the same
			// per-driver entry.
			lapData_2020.m_bestOverallSector1TimeInMS = bestTimesArray[driveridx].m_bestOverallSector1TimeInMS;
			lapData_2020.m_bestOverallSector1LapNum = bestTimesArray[driveridx].m_bestOverallSector1LapNum;
			lapData_2020.m_bestOverallSector2TimeInMS = bestTimesArray[driveridx].m_bestOverallSector2TimeInMS;
			lapData_2020.m_bestOverallSector2LapNum = bestTimesArray[driveridx].m_bestOverallSector2LapNum;
			lapData_2020.m_bestOverallSector3TimeInMS = bestTimesArray[driveridx].m_bestOverallSector3TimeInMS;
			lapData_2020.m_bestOverallSector3LapNum = bestTimesArray[driveridx].m_bestOverallSector3LapNum;
			// Distance, position, pit, sector, validity, penalty and status fields copy straight
			// across. The result lands in the shared lapData_2020 field, which the next call
			// overwrites.
			lapData_2020.m_lapDistance = LapData.m_lapDistance;
		    lapData_2020.m_totalDistance = LapData.m_totalDistance;
			lapData_2020.m_safetyCarDelta = LapData.m_safetyCarDelta;
			lapData_2020.m_carPosition = LapData.m_carPosition;
			lapData_2020.m_currentLapNum = LapData.m_currentLapNum;
			lapData_2020.m_pitStatus = LapData.m_pitStatus;
			lapData_2020.m_sector = LapData.m_sector;
			lapData_2020.m_currentLapInvalid = LapData.m_currentLapInvalid;
			lapData_2020.m_penalties = LapData.m_penalties;
			lapData_2020.m_gridPosition = LapData.m_gridPosition;
			lapData_2020.m_driverStatus = LapData.m_driverStatus;
			lapData_2020.m_resultStatus = LapData.m_resultStatus;

		    return lapData_2020;
		}
		#endregion
		#endregion
	}
}
