/*
 * Turns the telemetry packet structures held in static source fields of this partial class into
 * older-format packet structures and serialises them to byte arrays through ByteCaster. Each
 * parameterless packet method reads its source field, rebuilds the header with a header helper,
 * converts every numbered slot with a per-element helper, copies the remaining scalar fields, and
 * returns ByteCaster.GetBytes of a static target field. Source and target fields are shared static
 * state that every call reuses and overwrites, so a result reflects whatever the source fields
 * hold at call time. Calls are not isolated from one another. The lobby packet goes to the 2020
 * layout and every other packet here goes to the 2019 layout.
 */
using Race_Hub_Scripts.Services.Helpers;
using Assets.Race_Hub_Scripts.Services.SimData.GameClasses;

namespace Assets.Race_Hub_Scripts.Services.SimData.GameClasses
{
    public static partial class F12022LegacyCast
    {
        /// <summary>
        /// Builds the 2020 lobby packet from packetlobbyInfoData into the static
        /// packetlobbyInfoData_2020 and returns its bytes. Unlike the other packet methods in this
        /// file, it targets the 2020 layout, using the 2020 header and lobby-entry helpers.
        /// </summary>
        static byte[] To_2020_PacketLobbyInfoData()
        {
            // The header is converted by its own helper and is not copied field by field, because
            // the source and target header types differ.
            packetlobbyInfoData_2020.m_header = To_Header_2020(packetlobbyInfoData.m_header);
            // The player count is copied unchanged and is not checked against the 22 slots below.
            // Readers of the result rely on it to know how many slots hold real players.
            packetlobbyInfoData_2020.m_numPlayers = packetlobbyInfoData.m_numPlayers;

            // All 22 lobby slots are converted one by one whether or not they are in use, so the
            // output always carries every slot. The numeric suffix maps straight across, for
            // example m_lobbyPlayers_5 to m_lobbyPlayers_5.
            packetlobbyInfoData_2020.m_lobbyPlayers_1 = To_2020_LobbyInfoData(packetlobbyInfoData.m_lobbyPlayers_1);
            packetlobbyInfoData_2020.m_lobbyPlayers_2 = To_2020_LobbyInfoData(packetlobbyInfoData.m_lobbyPlayers_2);
            packetlobbyInfoData_2020.m_lobbyPlayers_3 = To_2020_LobbyInfoData(packetlobbyInfoData.m_lobbyPlayers_3);
            packetlobbyInfoData_2020.m_lobbyPlayers_4 = To_2020_LobbyInfoData(packetlobbyInfoData.m_lobbyPlayers_4);
            packetlobbyInfoData_2020.m_lobbyPlayers_5 = To_2020_LobbyInfoData(packetlobbyInfoData.m_lobbyPlayers_5);
            packetlobbyInfoData_2020.m_lobbyPlayers_6 = To_2020_LobbyInfoData(packetlobbyInfoData.m_lobbyPlayers_6);
            packetlobbyInfoData_2020.m_lobbyPlayers_7 = To_2020_LobbyInfoData(packetlobbyInfoData.m_lobbyPlayers_7);
            packetlobbyInfoData_2020.m_lobbyPlayers_8 = To_2020_LobbyInfoData(packetlobbyInfoData.m_lobbyPlayers_8);
            packetlobbyInfoData_2020.m_lobbyPlayers_9 = To_2020_LobbyInfoData(packetlobbyInfoData.m_lobbyPlayers_9);
            packetlobbyInfoData_2020.m_lobbyPlayers_10 = To_2020_LobbyInfoData(packetlobbyInfoData.m_lobbyPlayers_10);
            packetlobbyInfoData_2020.m_lobbyPlayers_11 = To_2020_LobbyInfoData(packetlobbyInfoData.m_lobbyPlayers_11);
            packetlobbyInfoData_2020.m_lobbyPlayers_12 = To_2020_LobbyInfoData(packetlobbyInfoData.m_lobbyPlayers_12);
            packetlobbyInfoData_2020.m_lobbyPlayers_13 = To_2020_LobbyInfoData(packetlobbyInfoData.m_lobbyPlayers_13);
            packetlobbyInfoData_2020.m_lobbyPlayers_14 = To_2020_LobbyInfoData(packetlobbyInfoData.m_lobbyPlayers_14);
            packetlobbyInfoData_2020.m_lobbyPlayers_15 = To_2020_LobbyInfoData(packetlobbyInfoData.m_lobbyPlayers_15);
            packetlobbyInfoData_2020.m_lobbyPlayers_16 = To_2020_LobbyInfoData(packetlobbyInfoData.m_lobbyPlayers_16);
            packetlobbyInfoData_2020.m_lobbyPlayers_17 = To_2020_LobbyInfoData(packetlobbyInfoData.m_lobbyPlayers_17);
            packetlobbyInfoData_2020.m_lobbyPlayers_18 = To_2020_LobbyInfoData(packetlobbyInfoData.m_lobbyPlayers_18);
            packetlobbyInfoData_2020.m_lobbyPlayers_19 = To_2020_LobbyInfoData(packetlobbyInfoData.m_lobbyPlayers_19);
            packetlobbyInfoData_2020.m_lobbyPlayers_20 = To_2020_LobbyInfoData(packetlobbyInfoData.m_lobbyPlayers_20);
            packetlobbyInfoData_2020.m_lobbyPlayers_21 = To_2020_LobbyInfoData(packetlobbyInfoData.m_lobbyPlayers_21);
            packetlobbyInfoData_2020.m_lobbyPlayers_22 = To_2020_LobbyInfoData(packetlobbyInfoData.m_lobbyPlayers_22);

            // Serialises the whole static target structure, including slots past m_numPlayers, so
            // any stale data left in unused slots goes out as well.
            return ByteCaster.GetBytes(packetlobbyInfoData_2020);

        }

        /// <summary>
        /// Maps a 2021-format header onto the shared static header_2019 and returns that field.
        /// Each call overwrites the same field, so every packet method below shares this one
        /// scratch header.
        /// </summary>
        static F12019UDPFormat.PacketHeader To_Header_2019(F12021UDPFormat.PacketHeader PacketHeader)
        {
            // The format number is set to 2019 whatever the source carried, so the output always
            // identifies itself with the layout it was actually built in.
            header_2019.m_packetFormat = 2019;
            header_2019.m_gameMajorVersion = PacketHeader.m_gameMajorVersion;
            header_2019.m_gameMinorVersion = PacketHeader.m_gameMinorVersion;
            header_2019.m_packetVersion = PacketHeader.m_packetVersion;
            // The packet id is cast numerically between the two enum types, so an id keeps its
            // integer value. For example, an id of 2 in the source stays 2 in the output, whatever
            // name it has in either enum.
            header_2019.m_packetId = (F12019UDPFormat.PacketType)PacketHeader.m_packetId;
            header_2019.m_sessionUID = PacketHeader.m_sessionUID;
            header_2019.m_sessionTime = PacketHeader.m_sessionTime;
            header_2019.m_frameIdentifier = PacketHeader.m_frameIdentifier;
            // The player car index passes through unchanged, so it still indexes the same numbered
            // car slot in the converted packet.
            header_2019.m_playerCarIndex = PacketHeader.m_playerCarIndex;

            // Callers store the returned header into their own target packet right away, before
            // the next call to this helper overwrites header_2019.
            return header_2019;
        }

        /// <summary>
        /// Converts one car's motion entry without naming any field. It serialises the 2021
        /// structure to bytes and reads those bytes back as the 2019 structure.
        /// </summary>
        static F12019UDPFormat.CarMotionData To_2019_CarMotionData(F12021UDPFormat.CarMotionData CarMotionData)
        {
            // This byte round trip only gives correct values while the two structures' field
            // layouts line up byte for byte. If either layout gains, loses or reorders a field,
            // the result is silently misread and no error is raised.
            return ByteCaster.GetStructure<F12019UDPFormat.CarMotionData>(ByteCaster.GetBytes(CarMotionData));
        }

        /// <summary>
        /// Builds the 2019 motion packet from packetmotionData into packetmotionData_2019 and
        /// returns its bytes. It does three things in turn: it builds the header, converts 20
        /// per-car entries, and copies the player-car extra fields.
        /// </summary>
        static byte[] To_2019_PacketMotionData()
        {
            // The header is built first through the shared header helper, so header_2019 is
            // already stale by the time any later packet method runs.
            packetmotionData_2019.m_header = To_Header_2019(packetmotionData.m_header);

            // Twenty car slots are converted in order, with each numbered source slot going to the
            // same numbered target slot.
            packetmotionData_2019.m_carMotionData1 = To_2019_CarMotionData(packetmotionData.m_carMotionData1);
            packetmotionData_2019.m_carMotionData2 = To_2019_CarMotionData(packetmotionData.m_carMotionData2);
            packetmotionData_2019.m_carMotionData3 = To_2019_CarMotionData(packetmotionData.m_carMotionData3);
            packetmotionData_2019.m_carMotionData4 = To_2019_CarMotionData(packetmotionData.m_carMotionData4);
            packetmotionData_2019.m_carMotionData5 = To_2019_CarMotionData(packetmotionData.m_carMotionData5);
            packetmotionData_2019.m_carMotionData6 = To_2019_CarMotionData(packetmotionData.m_carMotionData6);
            packetmotionData_2019.m_carMotionData7 = To_2019_CarMotionData(packetmotionData.m_carMotionData7);
            packetmotionData_2019.m_carMotionData8 = To_2019_CarMotionData(packetmotionData.m_carMotionData8);
            packetmotionData_2019.m_carMotionData9 = To_2019_CarMotionData(packetmotionData.m_carMotionData9);
            packetmotionData_2019.m_carMotionData10 = To_2019_CarMotionData(packetmotionData.m_carMotionData10);
            packetmotionData_2019.m_carMotionData11 = To_2019_CarMotionData(packetmotionData.m_carMotionData11);
            packetmotionData_2019.m_carMotionData12 = To_2019_CarMotionData(packetmotionData.m_carMotionData12);
            packetmotionData_2019.m_carMotionData13 = To_2019_CarMotionData(packetmotionData.m_carMotionData13);
            packetmotionData_2019.m_carMotionData14 = To_2019_CarMotionData(packetmotionData.m_carMotionData14);
            packetmotionData_2019.m_carMotionData15 = To_2019_CarMotionData(packetmotionData.m_carMotionData15);
            packetmotionData_2019.m_carMotionData16 = To_2019_CarMotionData(packetmotionData.m_carMotionData16);
            packetmotionData_2019.m_carMotionData17 = To_2019_CarMotionData(packetmotionData.m_carMotionData17);
            packetmotionData_2019.m_carMotionData18 = To_2019_CarMotionData(packetmotionData.m_carMotionData18);
            packetmotionData_2019.m_carMotionData19 = To_2019_CarMotionData(packetmotionData.m_carMotionData19);
            packetmotionData_2019.m_carMotionData20 = To_2019_CarMotionData(packetmotionData.m_carMotionData20);

            // The suspension, wheel and velocity fields are copied straight across because both
            // layouts use matching types for them here. No per-wheel reordering is done, so RL
            // stays RL and FR stays FR.
            packetmotionData_2019.m_suspensionPositionRL = packetmotionData.m_suspensionPositionRL;
            packetmotionData_2019.m_suspensionPositionRR = packetmotionData.m_suspensionPositionRR;
            packetmotionData_2019.m_suspensionPositionFL = packetmotionData.m_suspensionPositionFL;
            packetmotionData_2019.m_suspensionPositionFR = packetmotionData.m_suspensionPositionFR;
            packetmotionData_2019.m_suspensionVelocityRL = packetmotionData.m_suspensionVelocityRL;
            packetmotionData_2019.m_suspensionVelocityRR = packetmotionData.m_suspensionVelocityRR;
            packetmotionData_2019.m_suspensionVelocityFL = packetmotionData.m_suspensionVelocityFL;
            packetmotionData_2019.m_suspensionVelocityFR = packetmotionData.m_suspensionVelocityFR;
            packetmotionData_2019.m_suspensionAccelerationRL = packetmotionData.m_suspensionAccelerationRL;
            packetmotionData_2019.m_suspensionAccelerationRR = packetmotionData.m_suspensionAccelerationRR;
            packetmotionData_2019.m_suspensionAccelerationFL = packetmotionData.m_suspensionAccelerationFL;
            packetmotionData_2019.m_suspensionAccelerationFR = packetmotionData.m_suspensionAccelerationFR;
            packetmotionData_2019.m_wheelSpeedRL = packetmotionData.m_wheelSpeedRL;
            packetmotionData_2019.m_wheelSpeedRR = packetmotionData.m_wheelSpeedRR;
            packetmotionData_2019.m_wheelSpeedFL = packetmotionData.m_wheelSpeedFL;
            packetmotionData_2019.m_wheelSpeedFR = packetmotionData.m_wheelSpeedFR;
            packetmotionData_2019.m_wheelSlipRL = packetmotionData.m_wheelSlipRL;
            packetmotionData_2019.m_wheelSlipRR = packetmotionData.m_wheelSlipRR;
            packetmotionData_2019.m_wheelSlipFL = packetmotionData.m_wheelSlipFL;
            packetmotionData_2019.m_wheelSlipFR = packetmotionData.m_wheelSlipFR;
            packetmotionData_2019.m_localVelocityX = packetmotionData.m_localVelocityX;
            packetmotionData_2019.m_localVelocityY = packetmotionData.m_localVelocityY;
            packetmotionData_2019.m_localVelocityZ = packetmotionData.m_localVelocityZ;
            packetmotionData_2019.m_angularVelocityX = packetmotionData.m_angularVelocityX;
            packetmotionData_2019.m_angularVelocityY = packetmotionData.m_angularVelocityY;
            packetmotionData_2019.m_angularVelocityZ = packetmotionData.m_angularVelocityZ;
            packetmotionData_2019.m_angularAccelerationX = packetmotionData.m_angularAccelerationX;
            packetmotionData_2019.m_angularAccelerationY = packetmotionData.m_angularAccelerationY;
            packetmotionData_2019.m_angularAccelerationZ = packetmotionData.m_angularAccelerationZ;
            // The front wheel angle is the last field copied before serialisation. Any field the
            // 2019 structure has that is not assigned here keeps whatever value the static target
            // last held.
            packetmotionData_2019.m_frontWheelsAngle = packetmotionData.m_frontWheelsAngle;

            // Returns the serialised static target, so the bytes describe the packet exactly as it
            // stands after all of the assignments above.
            return ByteCaster.GetBytes(packetmotionData_2019);
        }

        /// <summary>
        /// Copies one marshal zone's start and flag into the shared static marshalZone_2019 and
        /// returns it. Each call overwrites that field, so the caller has to store the result
        /// before converting the next zone.
        /// </summary>
        static F12019UDPFormat.MarshalZone To_2019_MarshalZone(F12021UDPFormat.MarshalZone marshalZone)
        {
            // The zone start and flag are both copied as they are, with no scaling or remapping of
            // flag values.
            marshalZone_2019.m_zoneStart = marshalZone.m_zoneStart;
            marshalZone_2019.m_zoneFlag = marshalZone.m_zoneFlag;

            return marshalZone_2019;
        }

        /// <summary>
        /// Builds the 2019 session packet into sessionData_2019 from the nested
        /// sessionData.sessionData2021 structure and returns its bytes. It copies the session
        /// fields, special-cases the lap count, and converts all 21 marshal zones.
        /// </summary>
        static byte[] To_2019_SessionData()
        {
            // The source for this packet is a nested sessionData2021 member and not the top-level
            // field, unlike most of the other packet methods here.
            sessionData_2019.m_header = To_Header_2019(sessionData.sessionData2021.m_header);
            sessionData_2019.m_weather = sessionData.sessionData2021.m_weather;
            sessionData_2019.m_trackTemperature = sessionData.sessionData2021.m_trackTemperature;
            sessionData_2019.m_airTemperature = sessionData.sessionData2021.m_airTemperature;

            // A lap count of exactly 1 is treated specially. Only that one value is rewritten;
            // every other count, including 0, goes through the else branch unchanged.
            if (sessionData.sessionData2021.m_totalLaps == 1)
            {
                // For example, a source count of 1 becomes 79, while a count of 58 stays 58.
                sessionData_2019.m_totalLaps = 79;
            }
            else
            {
                sessionData_2019.m_totalLaps = sessionData.sessionData2021.m_totalLaps;
            }

            sessionData_2019.m_trackLength = sessionData.sessionData2021.m_trackLength;
            // The session type is narrowed to a byte by cast. The numeric value is kept as long as
            // it fits in 0 to 255; a larger value would wrap.
            sessionData_2019.m_sessionType = (byte)sessionData.sessionData2021.m_sessionType;
            sessionData_2019.m_trackId = sessionData.sessionData2021.m_trackId;
            sessionData_2019.m_formula = sessionData.sessionData2021.m_formula;
            sessionData_2019.m_sessionTimeLeft = sessionData.sessionData2021.m_sessionTimeLeft;
            sessionData_2019.m_sessionDuration = sessionData.sessionData2021.m_sessionDuration;
            sessionData_2019.m_pitSpeedLimit = sessionData.sessionData2021.m_pitSpeedLimit;
            sessionData_2019.m_gamePaused = sessionData.sessionData2021.m_gamePaused;
            sessionData_2019.m_isSpectating = sessionData.sessionData2021.m_isSpectating;
            sessionData_2019.m_spectatorCarIndex = sessionData.sessionData2021.m_spectatorCarIndex;
            sessionData_2019.m_sliProNativeSupport = sessionData.sessionData2021.m_sliProNativeSupport;

            // The zone count is copied as it is. It tells readers how many of the 21 zones that
            // follow are real, because all 21 are written regardless.
            sessionData_2019.m_numMarshalZones = sessionData.sessionData2021.m_numMarshalZones;
            // The 21 zones are converted in order through the helper, which reuses one static
            // field, so each result is stored here before the next call runs.
            sessionData_2019.m_marshalZones1 = To_2019_MarshalZone(sessionData.sessionData2021.m_marshalZones1);
            sessionData_2019.m_marshalZones2 = To_2019_MarshalZone(sessionData.sessionData2021.m_marshalZones2);
            sessionData_2019.m_marshalZones3 = To_2019_MarshalZone(sessionData.sessionData2021.m_marshalZones3);
            sessionData_2019.m_marshalZones4 = To_2019_MarshalZone(sessionData.sessionData2021.m_marshalZones4);
            sessionData_2019.m_marshalZones5 = To_2019_MarshalZone(sessionData.sessionData2021.m_marshalZones5);
            sessionData_2019.m_marshalZones6 = To_2019_MarshalZone(sessionData.sessionData2021.m_marshalZones6);
            sessionData_2019.m_marshalZones7 = To_2019_MarshalZone(sessionData.sessionData2021.m_marshalZones7);
            sessionData_2019.m_marshalZones8 = To_2019_MarshalZone(sessionData.sessionData2021.m_marshalZones8);
            sessionData_2019.m_marshalZones9 = To_2019_MarshalZone(sessionData.sessionData2021.m_marshalZones9);
            sessionData_2019.m_marshalZones10 = To_2019_MarshalZone(sessionData.sessionData2021.m_marshalZones10);
            sessionData_2019.m_marshalZones11 = To_2019_MarshalZone(sessionData.sessionData2021.m_marshalZones11);
            sessionData_2019.m_marshalZones12 = To_2019_MarshalZone(sessionData.sessionData2021.m_marshalZones12);
            sessionData_2019.m_marshalZones13 = To_2019_MarshalZone(sessionData.sessionData2021.m_marshalZones13);
            sessionData_2019.m_marshalZones14 = To_2019_MarshalZone(sessionData.sessionData2021.m_marshalZones14);
            sessionData_2019.m_marshalZones15 = To_2019_MarshalZone(sessionData.sessionData2021.m_marshalZones15);
            sessionData_2019.m_marshalZones16 = To_2019_MarshalZone(sessionData.sessionData2021.m_marshalZones16);
            sessionData_2019.m_marshalZones17 = To_2019_MarshalZone(sessionData.sessionData2021.m_marshalZones17);
            sessionData_2019.m_marshalZones18 = To_2019_MarshalZone(sessionData.sessionData2021.m_marshalZones18);
            sessionData_2019.m_marshalZones19 = To_2019_MarshalZone(sessionData.sessionData2021.m_marshalZones19);
            sessionData_2019.m_marshalZones20 = To_2019_MarshalZone(sessionData.sessionData2021.m_marshalZones20);
            sessionData_2019.m_marshalZones21 = To_2019_MarshalZone(sessionData.sessionData2021.m_marshalZones21);

            // The safety car status and network flag are copied as they are. They are the last
            // fields set before serialisation.
            sessionData_2019.m_safetyCarStatus = sessionData.sessionData2021.m_safetyCarStatus;
            sessionData_2019.m_networkGame = sessionData.sessionData2021.m_networkGame;

            // Serialises the finished static session target into the byte array that is returned.
            return ByteCaster.GetBytes(sessionData_2019);
        }

        /// <summary>
        /// Converts one car's lap entry into the shared static lapData_2019. The driveridx argument
        /// has to be the zero-based slot number, because it selects that car's best lap time from
        /// bestTimesArray.
        /// </summary>
        static F12019UDPFormat.LapData To_2019_LapData(F12021UDPFormat.LapData LapData, int driveridx)
        {
            // Times in milliseconds are turned into seconds by dividing by 1000.0 in double
            // precision and then casting to float. For example, 83456 ms becomes 83.456.
            lapData_2019.m_lastLapTime = (float)(LapData.m_lastLapTimeInMS / 1000.0);
            lapData_2019.m_currentLapTime = (float)(LapData.m_currentLapTimeInMS / 1000.0);
            // The best lap is not taken from the lap entry. It is read from bestTimesArray at
            // driveridx, so that collection must already hold an entry for every slot from 0 to 19
            // or the index fails.
            lapData_2019.m_bestLapTime = bestTimesArray[driveridx].m_bestLapTime;
            // The sector times use the same millisecond-to-second conversion, so a sector that has
            // not been set yet, with 0 ms, comes out as 0.0 seconds.
            lapData_2019.m_sector1Time = (float)(LapData.m_sector1TimeInMS / 1000.0);
            lapData_2019.m_sector2Time = (float)(LapData.m_sector2TimeInMS / 1000.0);
            // The distance fields are copied without any unit change, unlike the time fields
            // above.
            lapData_2019.m_lapDistance = LapData.m_lapDistance;
            lapData_2019.m_totalDistance = LapData.m_totalDistance;
            lapData_2019.m_safetyCarDelta = LapData.m_safetyCarDelta;
            lapData_2019.m_carPosition = LapData.m_carPosition;
            lapData_2019.m_currentLapNum = LapData.m_currentLapNum;
            lapData_2019.m_pitStatus = LapData.m_pitStatus;

            // The status and penalty fields pass through unchanged. The meaning of their values
            // has to agree between the two formats for this to be correct.
            lapData_2019.m_sector = LapData.m_sector;
            lapData_2019.m_currentLapInvalid = LapData.m_currentLapInvalid;
            lapData_2019.m_penalties = LapData.m_penalties;
            lapData_2019.m_gridPosition = LapData.m_gridPosition;
            lapData_2019.m_driverStatus = LapData.m_driverStatus;
            lapData_2019.m_resultStatus = LapData.m_resultStatus;

            // Returns the shared static field. The caller stores it into its slot before the next
            // call overwrites it.
            return lapData_2019;
        }

        /// <summary>
        /// Builds the 2019 lap packet into packetlapData_2019 from the nested packetLapData2021
        /// structure and returns its bytes.
        /// </summary>
        static byte[] To_2019_PacketLapData()
        {
            // The header comes from the nested 2021 lap packet, in the same way that the session
            // packet reads from its nested member.
            packetlapData_2019.m_header = To_Header_2019(packetlapData.packetLapData2021.m_header);

            // Each slot passes its own zero-based index, so the best time from bestTimesArray
            // lines up with that car. For example, m_lapData1 uses index 0 and m_lapData20 uses
            // index 19. Passing the wrong index would attach another car's best lap.
            packetlapData_2019.m_lapData1 = To_2019_LapData(packetlapData.packetLapData2021.m_lapData1, 0);
            packetlapData_2019.m_lapData2 = To_2019_LapData(packetlapData.packetLapData2021.m_lapData2, 1);
            packetlapData_2019.m_lapData3 = To_2019_LapData(packetlapData.packetLapData2021.m_lapData3, 2);
            packetlapData_2019.m_lapData4 = To_2019_LapData(packetlapData.packetLapData2021.m_lapData4, 3);
            packetlapData_2019.m_lapData5 = To_2019_LapData(packetlapData.packetLapData2021.m_lapData5, 4);
            packetlapData_2019.m_lapData6 = To_2019_LapData(packetlapData.packetLapData2021.m_lapData6, 5);
            packetlapData_2019.m_lapData7 = To_2019_LapData(packetlapData.packetLapData2021.m_lapData7, 6);
            packetlapData_2019.m_lapData8 = To_2019_LapData(packetlapData.packetLapData2021.m_lapData8, 7);
            packetlapData_2019.m_lapData9 = To_2019_LapData(packetlapData.packetLapData2021.m_lapData9, 8);
            packetlapData_2019.m_lapData10 = To_2019_LapData(packetlapData.packetLapData2021.m_lapData10, 9);
            packetlapData_2019.m_lapData11 = To_2019_LapData(packetlapData.packetLapData2021.m_lapData11, 10);
            packetlapData_2019.m_lapData12 = To_2019_LapData(packetlapData.packetLapData2021.m_lapData12, 11);
            packetlapData_2019.m_lapData13 = To_2019_LapData(packetlapData.packetLapData2021.m_lapData13, 12);
            packetlapData_2019.m_lapData14 = To_2019_LapData(packetlapData.packetLapData2021.m_lapData14, 13);
            packetlapData_2019.m_lapData15 = To_2019_LapData(packetlapData.packetLapData2021.m_lapData15, 14);
            packetlapData_2019.m_lapData16 = To_2019_LapData(packetlapData.packetLapData2021.m_lapData16, 15);
            packetlapData_2019.m_lapData17 = To_2019_LapData(packetlapData.packetLapData2021.m_lapData17, 16);
            packetlapData_2019.m_lapData18 = To_2019_LapData(packetlapData.packetLapData2021.m_lapData18, 17);
            packetlapData_2019.m_lapData19 = To_2019_LapData(packetlapData.packetLapData2021.m_lapData19, 18);
            packetlapData_2019.m_lapData20 = To_2019_LapData(packetlapData.packetLapData2021.m_lapData20, 19);

            // Serialises the static lap target once all 20 slots have been converted.
            return ByteCaster.GetBytes(packetlapData_2019);
        }

        /// <summary>
        /// Builds the 2019 event packet from eventData, copying the event code and its details, and
        /// returns the bytes.
        /// </summary>
        static byte[] To_2019_EventData()
        {
            eventData_2019.m_header = To_Header_2019(eventData.m_header);
            // The code and details are assigned as they are, with no translation, so the two
            // formats have to share compatible types for these members.
            eventData_2019.m_eventStringCode = eventData.m_eventStringCode;
            eventData_2019.m_eventDetails = eventData.m_eventDetails;

            // Serialises the static event target and returns the result.
            return ByteCaster.GetBytes(eventData_2019);
        }

        /// <summary>
        /// Converts a 48-byte name block through the same serialise-and-reinterpret round trip used
        /// for motion data, storing it in the shared static m_48Bytes_2019.
        /// </summary>
        static F12019UDPFormat.m_48Bytes To_2019_m_48Bytes(F12021UDPFormat.m_48Bytes name_bytes)
        {
            // The bytes are carried over unchanged, so the text encoding and any padding in the
            // name stay exactly as the source had them.
            m_48Bytes_2019 = ByteCaster.GetStructure<F12019UDPFormat.m_48Bytes>(ByteCaster.GetBytes(name_bytes));
            return m_48Bytes_2019;
        }

        /// <summary>
        /// Copies one participant's identity fields into the shared static participantData_2019 and
        /// returns it. The name is converted through the 48-byte helper.
        /// </summary>
        static F12019UDPFormat.ParticipantData To_2019_ParticipantData(F12021UDPFormat.ParticipantData participantData)
        {
            participantData_2019.m_aiControlled = participantData.m_aiControlled;
            participantData_2019.m_driverId = participantData.m_driverId;
            participantData_2019.m_teamId = participantData.m_teamId;
            participantData_2019.m_raceNumber = participantData.m_raceNumber;
            participantData_2019.m_nationality = participantData.m_nationality;
            // The name helper writes its own static field, which is a separate field from the
            // participant field filled here, so the two calls do not overwrite each other.
            participantData_2019.m_name_bytes = To_2019_m_48Bytes(participantData.m_name_bytes);
            participantData_2019.m_yourTelemetry = participantData.m_yourTelemetry;

            return participantData_2019;
        }

        /// <summary>
        /// Builds the 2019 participants packet from packetparticipantData into
        /// packetparticipantData_2019 and returns its bytes.
        /// </summary>
        static byte[] To_2019_PacketParticipantData()
        {
            packetparticipantData_2019.m_header = To_Header_2019(packetparticipantData.m_header);
            // The active car count is copied as it is. All 20 participant slots are still
            // converted below, so the count alone tells readers which slots are in use.
            packetparticipantData_2019.m_numActiveCars = packetparticipantData.m_numActiveCars;

            // Each numbered participant slot maps to the same numbered target slot through the
            // helper, and each result is stored before the next call reuses the static field.
            packetparticipantData_2019.m_participants1 = To_2019_ParticipantData(packetparticipantData.m_participants1);
            packetparticipantData_2019.m_participants2 = To_2019_ParticipantData(packetparticipantData.m_participants2);
            packetparticipantData_2019.m_participants3 = To_2019_ParticipantData(packetparticipantData.m_participants3);
            packetparticipantData_2019.m_participants4 = To_2019_ParticipantData(packetparticipantData.m_participants4);
            packetparticipantData_2019.m_participants5 = To_2019_ParticipantData(packetparticipantData.m_participants5);
            packetparticipantData_2019.m_participants6 = To_2019_ParticipantData(packetparticipantData.m_participants6);
            packetparticipantData_2019.m_participants7 = To_2019_ParticipantData(packetparticipantData.m_participants7);
            packetparticipantData_2019.m_participants8 = To_2019_ParticipantData(packetparticipantData.m_participants8);
            packetparticipantData_2019.m_participants9 = To_2019_ParticipantData(packetparticipantData.m_participants9);
            packetparticipantData_2019.m_participants10 = To_2019_ParticipantData(packetparticipantData.m_participants10);
            packetparticipantData_2019.m_participants11 = To_2019_ParticipantData(packetparticipantData.m_participants11);
            packetparticipantData_2019.m_participants12 = To_2019_ParticipantData(packetparticipantData.m_participants12);
            packetparticipantData_2019.m_participants13 = To_2019_ParticipantData(packetparticipantData.m_participants13);
            packetparticipantData_2019.m_participants14 = To_2019_ParticipantData(packetparticipantData.m_participants14);
            packetparticipantData_2019.m_participants15 = To_2019_ParticipantData(packetparticipantData.m_participants15);
            packetparticipantData_2019.m_participants16 = To_2019_ParticipantData(packetparticipantData.m_participants16);
            packetparticipantData_2019.m_participants17 = To_2019_ParticipantData(packetparticipantData.m_participants17);
            packetparticipantData_2019.m_participants18 = To_2019_ParticipantData(packetparticipantData.m_participants18);
            packetparticipantData_2019.m_participants19 = To_2019_ParticipantData(packetparticipantData.m_participants19);
            packetparticipantData_2019.m_participants20 = To_2019_ParticipantData(packetparticipantData.m_participants20);

            // Serialises the static participants target and returns the bytes.
            return ByteCaster.GetBytes(packetparticipantData_2019);
        }

        /// <summary>
        /// Copies one car's setup into the shared static carSetupData_2019. Wing, differential,
        /// suspension, brake, ballast and fuel values pass straight through, and only the tyre
        /// pressures are reshaped.
        /// </summary>
        static F12019UDPFormat.CarSetupData To_2019_CarSetupData(F12021UDPFormat.CarSetupData carSetupData)
        {
            // Most setup fields are assigned one to one, so the units and ranges of the source are
            // kept in the output.
            carSetupData_2019.m_frontWing = carSetupData.m_frontWing;
            carSetupData_2019.m_rearWing = carSetupData.m_rearWing;
            carSetupData_2019.m_Differential_onThrottle = carSetupData.m_Differential_onThrottle;
            carSetupData_2019.m_Differential_offThrottle = carSetupData.m_Differential_offThrottle;
            carSetupData_2019.m_frontCamber = carSetupData.m_frontCamber;
            carSetupData_2019.m_rearCamber = carSetupData.m_rearCamber;
            carSetupData_2019.m_frontToe = carSetupData.m_frontToe;
            carSetupData_2019.m_rearToe = carSetupData.m_rearToe;
            carSetupData_2019.m_frontSuspension = carSetupData.m_frontSuspension;
            carSetupData_2019.m_rearSuspension = carSetupData.m_rearSuspension;
            carSetupData_2019.m_frontAntiRollBar = carSetupData.m_frontAntiRollBar;
            carSetupData_2019.m_rearAntiRollBar = carSetupData.m_rearAntiRollBar;
            carSetupData_2019.m_frontSuspensionHeight = carSetupData.m_frontSuspensionHeight;
            carSetupData_2019.m_rearSuspensionHeight = carSetupData.m_rearSuspensionHeight;
            carSetupData_2019.m_brakePressure = carSetupData.m_brakePressure;
            carSetupData_2019.m_brakeBias = carSetupData.m_brakeBias;
            // The output has a single front pressure, so the two front wheels are averaged. For
            // example, 23.0 and 23.4 give 23.2. The sum is taken before halving, in double
            // precision, and the result is then cast to float.
            carSetupData_2019.m_frontTyrePressure = (float)((carSetupData.m_TyrePressure_FL + carSetupData.m_TyrePressure_FR) / 2.0);
            // The rear axle uses the same averaging: the left and right rear pressures are halved
            // into the one rear value.
            carSetupData_2019.m_rearTyrePressure = (float)((carSetupData.m_TyrePressure_RL + carSetupData.m_TyrePressure_RR) / 2.0);
            // Ballast and fuel load are copied as they are. They are the last fields set before
            // the shared static is returned.
            carSetupData_2019.m_ballast = carSetupData.m_ballast;
            carSetupData_2019.m_fuelLoad = carSetupData.m_fuelLoad;

            return carSetupData_2019;
        }

        /// <summary>
        /// Builds the 2019 car setups packet from packetsetupsData into packetCarSetupData_2019 and
        /// returns its bytes.
        /// </summary>
        static byte[] To_2019_PacketCarSetupData()
        {
            // The header is rebuilt through the shared helper, so its format number is forced to
            // 2019 here as well.
            packetCarSetupData_2019.m_header = To_Header_2019(packetsetupsData.m_header);

            // Twenty setup slots are converted in order, with each numbered source slot going to
            // the same numbered target slot.
            packetCarSetupData_2019.m_carSetups1 = To_2019_CarSetupData(packetsetupsData.m_carSetups1);
            packetCarSetupData_2019.m_carSetups2 = To_2019_CarSetupData(packetsetupsData.m_carSetups2);
            packetCarSetupData_2019.m_carSetups3 = To_2019_CarSetupData(packetsetupsData.m_carSetups3);
            packetCarSetupData_2019.m_carSetups4 = To_2019_CarSetupData(packetsetupsData.m_carSetups4);
            packetCarSetupData_2019.m_carSetups5 = To_2019_CarSetupData(packetsetupsData.m_carSetups5);
            packetCarSetupData_2019.m_carSetups6 = To_2019_CarSetupData(packetsetupsData.m_carSetups6);
            packetCarSetupData_2019.m_carSetups7 = To_2019_CarSetupData(packetsetupsData.m_carSetups7);
            packetCarSetupData_2019.m_carSetups8 = To_2019_CarSetupData(packetsetupsData.m_carSetups8);
            packetCarSetupData_2019.m_carSetups9 = To_2019_CarSetupData(packetsetupsData.m_carSetups9);
            packetCarSetupData_2019.m_carSetups10 = To_2019_CarSetupData(packetsetupsData.m_carSetups10);
            packetCarSetupData_2019.m_carSetups11 = To_2019_CarSetupData(packetsetupsData.m_carSetups11);
            packetCarSetupData_2019.m_carSetups12 = To_2019_CarSetupData(packetsetupsData.m_carSetups12);
            packetCarSetupData_2019.m_carSetups13 = To_2019_CarSetupData(packetsetupsData.m_carSetups13);
            packetCarSetupData_2019.m_carSetups14 = To_2019_CarSetupData(packetsetupsData.m_carSetups14);
            packetCarSetupData_2019.m_carSetups15 = To_2019_CarSetupData(packetsetupsData.m_carSetups15);
            packetCarSetupData_2019.m_carSetups16 = To_2019_CarSetupData(packetsetupsData.m_carSetups16);
            packetCarSetupData_2019.m_carSetups17 = To_2019_CarSetupData(packetsetupsData.m_carSetups17);
            packetCarSetupData_2019.m_carSetups18 = To_2019_CarSetupData(packetsetupsData.m_carSetups18);
            packetCarSetupData_2019.m_carSetups19 = To_2019_CarSetupData(packetsetupsData.m_carSetups19);
            packetCarSetupData_2019.m_carSetups20 = To_2019_CarSetupData(packetsetupsData.m_carSetups20);
            // Serialises the static setups target once all 20 slots have been filled and returns
            // the byte array.
            return ByteCaster.GetBytes(packetCarSetupData_2019);
        }
    }
}
