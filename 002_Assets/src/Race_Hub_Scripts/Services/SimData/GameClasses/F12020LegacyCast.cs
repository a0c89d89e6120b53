/*
 * Turns F1 2020 UDP telemetry datagrams into the 2018 and 2019 packet layouts and sends each
 * result to the UDP endpoints that asked for that layout. F12020_to_Universal is the only public
 * entry point. It clears the two outgoing buffers, scans the endpoint list to set one "needed"
 * flag per target format, and reads the packet header to learn the format and packet type. A 2018
 * or 2019 datagram is forwarded unchanged. A 2020 datagram is parsed into the static field for its
 * packet type, and the matching To_2018_* or To_2019_* builders read that field, copy or convert
 * each value, and serialise the result through ByteCaster. SendPackage then delivers each buffer
 * to the endpoints with the matching Format string, so every call runs parse, then build, then
 * send, in that order, over shared static state.
 */
using Race_Hub_Scripts.Services.Helpers;
using Race_Hub_Scripts.Services.SimData.UDP;
using System;
using System.Collections.Generic;

namespace Assets.Race_Hub_Scripts.Services.SimData.GameClasses
{
    /// <summary>
    /// Stateless from the caller's view: every call of F12020_to_Universal overwrites the static
    /// fields below before reading them, so no result carries over between calls except the last
    /// parsed struct of each packet type.
    /// </summary>
    public static class F12020LegacyCast
    {
        /// <summary>
        /// Empty static constructor, so every static field starts at its type default: null for the
        /// two byte arrays, false for the flags, and zero-filled structs for the parsed packets.
        /// </summary>
        static F12020LegacyCast()
        {
        }

        /// <summary>
        /// Last parsed 2020 session packet, written by the Session case of F12020_to_Universal and
        /// read only by To_2018_SessionData and To_2019_SessionData, which take no parameters and
        /// depend on this field being set first.
        /// </summary>
        private static F12020UDPFormat.SessionData sessionData;
        /// <summary>
        /// Last parsed 2020 lap-data packet, filled in the Lap_Data case just before the lap
        /// builders read it; each of its twenty car entries is converted separately.
        /// </summary>
        private static F12020UDPFormat.PacketLapData packetlapData;
        /// <summary>
        /// Last parsed 2020 motion packet, holding twenty per-car motion entries plus player-car
        /// suspension, wheel and velocity values; both motion builders read it directly.
        /// </summary>
        private static F12020UDPFormat.PacketMotionData packetmotionData;
        /// <summary>
        /// Last parsed 2020 event packet, read by both event builders, which copy its event code
        /// and details into the older layouts.
        /// </summary>
        private static F12020UDPFormat.EventData eventData;
        /// <summary>
        /// Last parsed 2020 participants packet, including the active-car count and twenty
        /// participant entries whose name bytes are copied one by one.
        /// </summary>
        private static F12020UDPFormat.PacketParticipantData packetparticipantData;
        /// <summary>
        /// Last parsed 2020 car-setups packet, whose four per-wheel tyre pressures are folded into
        /// front and rear averages by the setup builders.
        /// </summary>
        private static F12020UDPFormat.PacketCarSetupData packetsetupsData;
        /// <summary>
        /// Last parsed 2020 car-telemetry packet, converted per car; the 2018 builder rescales some
        /// pedal and steering values.
        /// </summary>
        private static F12020UDPFormat.PacketCarTelemetryData packettelemetryData;
        /// <summary>
        /// Last parsed 2020 car-status packet, read by both status builders; the 2018 one drops
        /// some fields the older layout has no slot for.
        /// </summary>
        private static F12020UDPFormat.PacketCarStatusData packetstatusData;
        /// <summary>
        /// Outgoing bytes for endpoints whose Format is "2018"; cleared to null at the start of
        /// every call so that SendPackage skips 2018 endpoints unless this call produced a buffer.
        /// </summary>
        private static byte[] package_2018;
        /// <summary>
        /// Outgoing bytes for endpoints whose Format is "2019"; reset to null on each call and,
        /// like the 2018 buffer, either a converted packet or the received datagram passed through
        /// unchanged.
        /// </summary>
        private static byte[] package_2019;
        
        /// <summary>
        /// True when at least one endpoint in the current list has Format "2018"; gates the 2018
        /// conversion so no 2018 bytes are built when nobody will receive them.
        /// </summary>
        private static bool need_2018;
        /// <summary>
        /// True when at least one endpoint in the current list has Format "2019"; with the 2018
        /// flag it lets a call build zero, one or both converted buffers.
        /// </summary>
        private static bool need_2019;

        /// <summary>
        /// Sends the prepared buffers to every endpoint whose Format matches. An endpoint with
        /// Format "2018" gets package_2018, one with "2019" gets package_2019, and any other
        /// Format, or a format whose buffer is still null, gets nothing. For example, with
        /// endpoints ["2018","2019","2020"] and only package_2019 set, just the second endpoint
        /// receives data.
        /// </summary>
        private static void SendPackage(List<SockEndPoint> Converting_SocketList)
        {
            // The outer try ends the whole loop silently if the enumeration itself throws, such as
            // a null list entry making item.Format fail, or List enumeration failing because the
            // list changed during the loop.
            try
            {
                // Endpoints are visited in list order; the same buffer is sent once per matching
                // entry, so a duplicate entry receives the datagram twice.
                foreach (var item in Converting_SocketList)
                    if (item.Format == "2018" && package_2018 != null)
                    {
                        // Each send has its own try so that one failing endpoint does not stop
                        // delivery to the endpoints after it in the list.
                        try
                        {
                            // Socket.SendTo sends the whole buffer as one datagram to the
                            // endpoint's address, using that endpoint's own socket.
                            item.sock.SendTo(package_2018, item.IpEndPoint);
                            // Moves straight to the next endpoint after a successful send; the
                            // 2019 branch reaches the same point because it is the last statement
                            // in the loop body.
                            continue;
                        }
                        catch
                        {
                            // A failed 2018 send is dropped without retry or logging, and the loop
                            // continues with the next endpoint.
                            continue;
                        }
                    }
                    else if (item.Format == "2019" && package_2019 != null)
                    {
                        // Same per-endpoint isolation as the 2018 branch: an exception from this
                        // send is swallowed and the loop keeps going.
                        try
                        {

                            // The 2019 buffer is either the converted 2020 packet or, when a 2019
                            // datagram arrived, the exact bytes that were received.
                            item.sock.SendTo(package_2019, item.IpEndPoint);
                        }
                        catch
                        {
                            
                        }
                    }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Entry point for one received datagram. It returns early on null or empty inputs, records
        /// which target formats the endpoints want, then either forwards a 2018 or 2019 datagram
        /// unchanged or parses a 2020 datagram by packet id, builds the needed older-format buffers
        /// and sends them. Nothing is returned; the only outputs are the UDP sends and the static
        /// fields left holding the latest parsed packet.
        /// </summary>
        public static void F12020_to_Universal(byte[] receiveBytes, List<SockEndPoint> Converting_SocketList)
        {
            // A null datagram or null endpoint list ends the call before any static state is
            // touched, so the buffers from the previous call stay in place but are not sent again.
            if (receiveBytes == null || Converting_SocketList == null)
                return;
            // An empty endpoint list also returns before anything is parsed, since there would be
            // no receiver for any converted buffer.
            if (Converting_SocketList.Count == 0)
                return;
            // Both buffers are cleared on every call; without this a packet type that builds only
            // one format, or is not handled at all, would let SendPackage resend stale bytes from
            // the previous datagram.
            package_2018 = null;
            package_2019 = null;
            // The flags are recomputed from scratch each call because the endpoint list can differ
            // between calls.
            need_2018 = false;
            need_2019 = false;
            // If enumerating the endpoint list throws, for example on a null entry, the call
            // returns without parsing or sending anything.
            try
            {
                // Formats are matched by exact string equality, so only "2018" and "2019" set a
                // flag; for the list ["2019","2019","2018"] both flags end up true, and for
                // ["2020"] both stay false.
                foreach (var item in Converting_SocketList)
                    if (item.Format == "2018")
                    {
                        need_2018 = true;
                    } else if (item.Format == "2019")
                    {
                        need_2019 = true;
                    }
            }
            catch 
            {
                // Leaves the buffers null and the flags partly set; nothing is parsed or sent for
                // this datagram.
                return;
            }
            // Only the header is read first, to learn the packet format and packet id before
            // committing to a full struct layout for the rest of the bytes.
            var packetheader = ByteCaster.GetStructure<F12020UDPFormat.PacketHeader>(receiveBytes);
            // Any format other than 2020 skips conversion entirely: the datagram can only be
            // passed through to endpoints that use its own format, or dropped.
            if (packetheader.m_packetFormat != 2020)
            {
                // A 2018 datagram becomes the 2018 buffer as is, whether or not need_2018 is set;
                // SendPackage still sends it only to endpoints whose Format is "2018".
                if(packetheader.m_packetFormat == 2018)
                {
                    package_2018 = receiveBytes;

                }
                else if (packetheader.m_packetFormat == 2019)
                {
                    // A 2019 datagram is likewise passed through unchanged to endpoints with
                    // Format "2019"; it is never down-converted to 2018.
                    package_2019 = receiveBytes;
                }
                // For any other format, such as 2017 or 2021, both buffers stay null, so this call
                // sends nothing.
                SendPackage(Converting_SocketList);
                return;
            }
            // Each handled packet id follows the same three steps: parse the whole datagram into
            // that type's static field, build each needed older-format buffer from that field,
            // then send. A packet id with no case here is parsed only as a header and nothing is
            // sent.
            switch (packetheader.m_packetId)
            {

                // Motion packets go through the per-car and player-car motion conversion.
                case F12020UDPFormat.PacketType.Motion:
                    // This assignment must come before the builders below, because
                    // To_2018_PacketMotionData and To_2019_PacketMotionData read this static field
                    // rather than taking the struct as a parameter.
                    packetmotionData = ByteCaster.GetStructure<F12020UDPFormat.PacketMotionData>(receiveBytes);
                    // Building is skipped when no endpoint wants 2018, so package_2018 stays null
                    // and SendPackage sends no 2018 bytes.
                    if (need_2018)
                        package_2018 = To_2018_PacketMotionData();
                    // The 2019 buffer is built on its own and does not depend on the 2018 one;
                    // both can be built from the same parsed packet in one call.
                    if (need_2019)
                        package_2019 = To_2019_PacketMotionData();
                    // Sends and returns at once, so no later case or code runs for this datagram.
                    SendPackage(Converting_SocketList);
                    return;
                // Session packets carry weather, track, timing and the twenty-one marshal zones;
                // the same parse-then-build order applies.
                case F12020UDPFormat.PacketType.Session:
                    sessionData = ByteCaster.GetStructure<F12020UDPFormat.SessionData>(receiveBytes);
                    if (need_2018)
                        package_2018 = To_2018_SessionData();
                    if (need_2019)
                        package_2019 = To_2019_SessionData();
                    SendPackage(Converting_SocketList);
                    return;
                // Lap data packets need a unit change for the sector times, done inside the
                // per-car lap converters.
                case F12020UDPFormat.PacketType.Lap_Data:
                    packetlapData = ByteCaster.GetStructure<F12020UDPFormat.PacketLapData>(receiveBytes);
                    if (need_2018)
                        package_2018 = To_2018_PacketLapData();
                    if (need_2019)
                        package_2019 = To_2019_PacketLapData();
                    SendPackage(Converting_SocketList);
                    return;
                // Event packets hold an event code and details; the 2018 and 2019 builders copy
                // the details in different ways.
                case F12020UDPFormat.PacketType.Event:
                    eventData = ByteCaster.GetStructure<F12020UDPFormat.EventData>(receiveBytes);
                    if (need_2018)
                        package_2018 = To_2018_EventData();
                    if (need_2019)
                        package_2019 = To_2019_EventData();
                    SendPackage(Converting_SocketList);
                    return;
                // Participants packets are converted one entry at a time, including the per-byte
                // name copy.
                case F12020UDPFormat.PacketType.Participants:
                    packetparticipantData = ByteCaster.GetStructure<F12020UDPFormat.PacketParticipantData>(receiveBytes);
                    if (need_2018)
                        package_2018 = To_2018_PacketParticipantData();
                    if (need_2019)
                        package_2019 = To_2019_PacketParticipantData();
                    SendPackage(Converting_SocketList);
                    return;
                // Car setup packets reduce the four 2020 tyre pressures to front and rear averages
                // for both older layouts.
                case F12020UDPFormat.PacketType.Car_Setups:
                    packetsetupsData = ByteCaster.GetStructure<F12020UDPFormat.PacketCarSetupData>(receiveBytes);
                    if (need_2018)
                        package_2018 = To_2018_PacketCarSetupData();
                    if (need_2019)
                        package_2019 = To_2019_PacketCarSetupData();
                    SendPackage(Converting_SocketList);
                    return;
                // Car telemetry packets are copied for 2019 and partly rescaled for 2018.
                case F12020UDPFormat.PacketType.Car_Telemetry:
                    packettelemetryData = ByteCaster.GetStructure<F12020UDPFormat.PacketCarTelemetryData>(receiveBytes);
                    if (need_2018)
                        package_2018 = To_2018_PacketCarTelemetryData();
                    if (need_2019)
                        package_2019 = To_2019_PacketCarTelemetryData();
                    SendPackage(Converting_SocketList);
                    return;
                // Car status packets map tyre compound and fuel fields differently for each target
                // format.
                case F12020UDPFormat.PacketType.Car_Status:
                    packetstatusData = ByteCaster.GetStructure<F12020UDPFormat.PacketCarStatusData>(receiveBytes);
                    if (need_2018)
                        package_2018 = To_2018_PacketCarStatusData();
                    if (need_2019)
                        package_2019 = To_2019_PacketCarStatusData();
                    SendPackage(Converting_SocketList);
                    return;


            }
        }

        #region F12020->F12019

        /// <summary>
        /// Builds a 2019 header from a 2020 header. The format is set to 2019 so receivers read the
        /// rest of the bytes as that layout; every other field is copied, and the packet id is cast
        /// between the two enum types by numeric value, so id 1 in 2020 stays id 1 in 2019.
        /// </summary>
        private static F12019UDPFormat.PacketHeader To_Header_2019(F12020UDPFormat.PacketHeader PacketHeader)
        {
            // The header is rebuilt field by field rather than copied as bytes, so the value
            // written into m_packetFormat is the only difference from the received header.
            return new F12019UDPFormat.PacketHeader()
            {
                m_packetFormat = 2019,
                m_gameMajorVersion = PacketHeader.m_gameMajorVersion,
                m_gameMinorVersion = PacketHeader.m_gameMinorVersion,
                m_packetVersion = PacketHeader.m_packetVersion,
                m_packetId = (F12019UDPFormat.PacketType)PacketHeader.m_packetId,
                m_sessionUID = PacketHeader.m_sessionUID,
                m_sessionTime = PacketHeader.m_sessionTime,
                m_frameIdentifier = PacketHeader.m_frameIdentifier,
                m_playerCarIndex = PacketHeader.m_playerCarIndex
            };

        }

        /// <summary>
        /// Copies one car's motion entry into the 2019 layout field for field: world position,
        /// velocity, forward and right direction vectors, the three g-force values and yaw, pitch
        /// and roll, all unchanged.
        /// </summary>
        private static F12019UDPFormat.CarMotionData To_2019_CarMotionData(F12020UDPFormat.CarMotionData CarMotionData)
        {


            return new F12019UDPFormat.CarMotionData()
            {
                m_worldPositionX = CarMotionData.m_worldPositionX,
                m_worldPositionY = CarMotionData.m_worldPositionY,
                m_worldPositionZ = CarMotionData.m_worldPositionZ,
                m_worldVelocityX = CarMotionData.m_worldVelocityX,
                m_worldVelocityY = CarMotionData.m_worldVelocityY,
                m_worldVelocityZ = CarMotionData.m_worldVelocityZ,
                m_worldForwardDirX = CarMotionData.m_worldForwardDirX,
                m_worldForwardDirY = CarMotionData.m_worldForwardDirY,
                m_worldForwardDirZ = CarMotionData.m_worldForwardDirZ,
                m_worldRightDirX = CarMotionData.m_worldRightDirX,
                m_worldRightDirY = CarMotionData.m_worldRightDirY,
                m_worldRightDirZ = CarMotionData.m_worldRightDirZ,
                m_gForceLateral = CarMotionData.m_gForceLateral,
                m_gForceLongitudinal = CarMotionData.m_gForceLongitudinal,
                m_gForceVertical = CarMotionData.m_gForceVertical,
                m_yaw = CarMotionData.m_yaw,
                m_pitch = CarMotionData.m_pitch,
                m_roll = CarMotionData.m_roll
            };
        }

        /// <summary>
        /// Builds the 2019 motion packet from packetmotionData and serialises it with
        /// ByteCaster.GetBytes. All twenty car entries go through To_2019_CarMotionData, and the
        /// suspension, wheel speed and slip, local and angular velocity, angular acceleration and
        /// front wheel angle values are copied unchanged, each in rear-left, rear-right,
        /// front-left, front-right order.
        /// </summary>
        private static byte[] To_2019_PacketMotionData()
        {
            // The struct is built in one initializer and passed straight to the serialiser, so the
            // returned byte array is the complete datagram including the converted header.
            return ByteCaster.GetBytes(new F12019UDPFormat.PacketMotionData()
            {
                m_header = To_Header_2019(packetmotionData.m_header),
                m_carMotionData1 = To_2019_CarMotionData(packetmotionData.m_carMotionData1),
                m_carMotionData2 = To_2019_CarMotionData(packetmotionData.m_carMotionData2),
                m_carMotionData3 = To_2019_CarMotionData(packetmotionData.m_carMotionData3),
                m_carMotionData4 = To_2019_CarMotionData(packetmotionData.m_carMotionData4),
                m_carMotionData5 = To_2019_CarMotionData(packetmotionData.m_carMotionData5),
                m_carMotionData6 = To_2019_CarMotionData(packetmotionData.m_carMotionData6),
                m_carMotionData7 = To_2019_CarMotionData(packetmotionData.m_carMotionData7),
                m_carMotionData8 = To_2019_CarMotionData(packetmotionData.m_carMotionData8),
                m_carMotionData9 = To_2019_CarMotionData(packetmotionData.m_carMotionData9),
                m_carMotionData10 = To_2019_CarMotionData(packetmotionData.m_carMotionData10),
                m_carMotionData11 = To_2019_CarMotionData(packetmotionData.m_carMotionData11),
                m_carMotionData12 = To_2019_CarMotionData(packetmotionData.m_carMotionData12),
                m_carMotionData13 = To_2019_CarMotionData(packetmotionData.m_carMotionData13),
                m_carMotionData14 = To_2019_CarMotionData(packetmotionData.m_carMotionData14),
                m_carMotionData15 = To_2019_CarMotionData(packetmotionData.m_carMotionData15),
                m_carMotionData16 = To_2019_CarMotionData(packetmotionData.m_carMotionData16),
                m_carMotionData17 = To_2019_CarMotionData(packetmotionData.m_carMotionData17),
                m_carMotionData18 = To_2019_CarMotionData(packetmotionData.m_carMotionData18),
                m_carMotionData19 = To_2019_CarMotionData(packetmotionData.m_carMotionData19),
                m_carMotionData20 = To_2019_CarMotionData(packetmotionData.m_carMotionData20),
                m_suspensionPositionRL = packetmotionData.m_suspensionPositionRL,
                m_suspensionPositionRR = packetmotionData.m_suspensionPositionRR,
                m_suspensionPositionFL = packetmotionData.m_suspensionPositionFL,
                m_suspensionPositionFR = packetmotionData.m_suspensionPositionFR,
                m_suspensionVelocityRL = packetmotionData.m_suspensionVelocityRL,
                m_suspensionVelocityRR = packetmotionData.m_suspensionVelocityRR,
                m_suspensionVelocityFL = packetmotionData.m_suspensionVelocityFL,
                m_suspensionVelocityFR = packetmotionData.m_suspensionVelocityFR,
                m_suspensionAccelerationRL = packetmotionData.m_suspensionAccelerationRL,
                m_suspensionAccelerationRR = packetmotionData.m_suspensionAccelerationRR,
                m_suspensionAccelerationFL = packetmotionData.m_suspensionAccelerationFL,
                m_suspensionAccelerationFR = packetmotionData.m_suspensionAccelerationFR,
                m_wheelSpeedRL = packetmotionData.m_wheelSpeedRL,
                m_wheelSpeedRR = packetmotionData.m_wheelSpeedRR,
                m_wheelSpeedFL = packetmotionData.m_wheelSpeedFL,
                m_wheelSpeedFR = packetmotionData.m_wheelSpeedFR,
                m_wheelSlipRL = packetmotionData.m_wheelSlipRL,
                m_wheelSlipRR = packetmotionData.m_wheelSlipRR,
                m_wheelSlipFL = packetmotionData.m_wheelSlipFL,
                m_wheelSlipFR = packetmotionData.m_wheelSlipFR,
                m_localVelocityX = packetmotionData.m_localVelocityX,
                m_localVelocityY = packetmotionData.m_localVelocityY,
                m_localVelocityZ = packetmotionData.m_localVelocityZ,
                m_angularVelocityX = packetmotionData.m_angularVelocityX,
                m_angularVelocityY = packetmotionData.m_angularVelocityY,
                m_angularVelocityZ = packetmotionData.m_angularVelocityZ,
                m_angularAccelerationX = packetmotionData.m_angularAccelerationX,
                m_angularAccelerationY = packetmotionData.m_angularAccelerationY,
                m_angularAccelerationZ = packetmotionData.m_angularAccelerationZ,
                m_frontWheelsAngle = packetmotionData.m_frontWheelsAngle
            });
        }

        /// <summary>
        /// Copies one marshal zone's start position and flag into the 2019 marshal zone struct
        /// without changing either value.
        /// </summary>
        private static F12019UDPFormat.MarshalZone To_2019_MarshalZone(F12020UDPFormat.MarshalZone marshalZone)
        {
            return new F12019UDPFormat.MarshalZone
            {
                m_zoneStart = marshalZone.m_zoneStart,
                m_zoneFlag = marshalZone.m_zoneFlag
            };
        }

        /// <summary>
        /// Builds and serialises the 2019 session packet from sessionData. Scalar fields are copied
        /// one to one, the session type is narrowed to a byte, and all twenty-one marshal zone
        /// slots are converted whether or not they are in use; m_numMarshalZones is copied as
        /// received and tells how many slots hold real data.
        /// </summary>
        private static byte[] To_2019_SessionData()
        {
            return ByteCaster.GetBytes(new F12019UDPFormat.SessionData()
            {
                m_header = To_Header_2019(sessionData.m_header),
                m_weather = sessionData.m_weather,
                m_trackTemperature = sessionData.m_trackTemperature,
                m_airTemperature = sessionData.m_airTemperature,
                m_totalLaps = sessionData.m_totalLaps,
                m_trackLength = sessionData.m_trackLength,
                m_sessionType = (byte)sessionData.m_sessionType,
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
                m_marshalZones1 = To_2019_MarshalZone(sessionData.m_marshalZones1),
                m_marshalZones2 = To_2019_MarshalZone(sessionData.m_marshalZones2),
                m_marshalZones3 = To_2019_MarshalZone(sessionData.m_marshalZones3),
                m_marshalZones4 = To_2019_MarshalZone(sessionData.m_marshalZones4),
                m_marshalZones5 = To_2019_MarshalZone(sessionData.m_marshalZones5),
                m_marshalZones6 = To_2019_MarshalZone(sessionData.m_marshalZones6),
                m_marshalZones7 = To_2019_MarshalZone(sessionData.m_marshalZones7),
                m_marshalZones8 = To_2019_MarshalZone(sessionData.m_marshalZones8),
                m_marshalZones9 = To_2019_MarshalZone(sessionData.m_marshalZones9),
                m_marshalZones10 = To_2019_MarshalZone(sessionData.m_marshalZones10),
                m_marshalZones11 = To_2019_MarshalZone(sessionData.m_marshalZones11),
                m_marshalZones12 = To_2019_MarshalZone(sessionData.m_marshalZones12),
                m_marshalZones13 = To_2019_MarshalZone(sessionData.m_marshalZones13),
                m_marshalZones14 = To_2019_MarshalZone(sessionData.m_marshalZones14),
                m_marshalZones15 = To_2019_MarshalZone(sessionData.m_marshalZones15),
                m_marshalZones16 = To_2019_MarshalZone(sessionData.m_marshalZones16),
                m_marshalZones17 = To_2019_MarshalZone(sessionData.m_marshalZones17),
                m_marshalZones18 = To_2019_MarshalZone(sessionData.m_marshalZones18),
                m_marshalZones19 = To_2019_MarshalZone(sessionData.m_marshalZones19),
                m_marshalZones20 = To_2019_MarshalZone(sessionData.m_marshalZones20),
                m_marshalZones21 = To_2019_MarshalZone(sessionData.m_marshalZones21),
                m_safetyCarStatus = sessionData.m_safetyCarStatus,
                m_networkGame = sessionData.m_networkGame
            });
        }

        /// <summary>
        /// Converts one car's lap entry to the 2019 layout. Lap times, distances, position and
        /// status fields are copied, while the two sector times are turned from integer
        /// milliseconds into float seconds: 32456 ms becomes 32456 / 1000.0 = 32.456. Dividing by
        /// 1000.0 rather than 1000 keeps the fraction, since integer division would give 32.
        /// </summary>
        private static F12019UDPFormat.LapData To_2019_LapData(F12020UDPFormat.LapData LapData)
        {
            // Sector 3 has no field of its own here; only sectors 1 and 2 are converted, and the
            // other timing values are already in the form the 2019 struct expects.
            return new F12019UDPFormat.LapData()
            {
                m_lastLapTime = LapData.m_lastLapTime,
                m_currentLapTime = LapData.m_currentLapTime,
                m_bestLapTime = LapData.m_bestLapTime,
                m_sector1Time = (float)(LapData.m_sector1TimeInMS / 1000.0),
                m_sector2Time = (float)(LapData.m_sector2TimeInMS / 1000.0),
                m_lapDistance = LapData.m_lapDistance,
                m_totalDistance = LapData.m_totalDistance,
                m_safetyCarDelta = LapData.m_safetyCarDelta,
                m_carPosition = LapData.m_carPosition,
                m_currentLapNum = LapData.m_currentLapNum,
                m_pitStatus = LapData.m_pitStatus,
                m_sector = LapData.m_sector,
                m_currentLapInvalid = LapData.m_currentLapInvalid,
                m_penalties = LapData.m_penalties,
                m_gridPosition = LapData.m_gridPosition,
                m_driverStatus = LapData.m_driverStatus,
                m_resultStatus = LapData.m_resultStatus
            };
        }

        /// <summary>
        /// Builds the 2019 lap data packet by converting all twenty car entries in slot order, so
        /// the slot index of each car stays the same as in the received packet.
        /// </summary>
        private static byte[] To_2019_PacketLapData()
        {
            return ByteCaster.GetBytes(new F12019UDPFormat.PacketLapData()
            {
                m_header = To_Header_2019(packetlapData.m_header),
                m_lapData1 = To_2019_LapData(packetlapData.m_lapData1),
                m_lapData2 = To_2019_LapData(packetlapData.m_lapData2),
                m_lapData3 = To_2019_LapData(packetlapData.m_lapData3),
                m_lapData4 = To_2019_LapData(packetlapData.m_lapData4),
                m_lapData5 = To_2019_LapData(packetlapData.m_lapData5),
                m_lapData6 = To_2019_LapData(packetlapData.m_lapData6),
                m_lapData7 = To_2019_LapData(packetlapData.m_lapData7),
                m_lapData8 = To_2019_LapData(packetlapData.m_lapData8),
                m_lapData9 = To_2019_LapData(packetlapData.m_lapData9),
                m_lapData10 = To_2019_LapData(packetlapData.m_lapData10),
                m_lapData11 = To_2019_LapData(packetlapData.m_lapData11),
                m_lapData12 = To_2019_LapData(packetlapData.m_lapData12),
                m_lapData13 = To_2019_LapData(packetlapData.m_lapData13),
                m_lapData14 = To_2019_LapData(packetlapData.m_lapData14),
                m_lapData15 = To_2019_LapData(packetlapData.m_lapData15),
                m_lapData16 = To_2019_LapData(packetlapData.m_lapData16),
                m_lapData17 = To_2019_LapData(packetlapData.m_lapData17),
                m_lapData18 = To_2019_LapData(packetlapData.m_lapData18),
                m_lapData19 = To_2019_LapData(packetlapData.m_lapData19),
                m_lapData20 = To_2019_LapData(packetlapData.m_lapData20)
            });
        }

        /// <summary>
        /// Builds the 2019 event packet by copying the event code and the whole details value from
        /// eventData behind a converted header.
        /// </summary>
        private static byte[] To_2019_EventData()
        {
            return ByteCaster.GetBytes(new F12019UDPFormat.EventData()
            {
                m_header = To_Header_2019(eventData.m_header),
                m_eventStringCode = eventData.m_eventStringCode,
                m_eventDetails = eventData.m_eventDetails
            });
        }

        /// <summary>
        /// Copies one participant entry into the 2019 layout: AI flag, driver, team, race number,
        /// nationality, the name and the telemetry setting. The name is stored as 48 separate byte
        /// fields, so each is assigned by hand; any byte left out would stay zero in the output.
        /// </summary>
        private static F12019UDPFormat.ParticipantData To_2019_ParticipantData(F12020UDPFormat.ParticipantData participantData)
        {
            F12019UDPFormat.ParticipantData result;
            // Starting from a new zero-filled struct means any 2019 field not assigned below is
            // sent as zero.
            result = new F12019UDPFormat.ParticipantData();
            result.m_aiControlled = participantData.m_aiControlled;
            result.m_driverId = participantData.m_driverId;
            result.m_teamId = participantData.m_teamId;
            result.m_raceNumber = participantData.m_raceNumber;
            result.m_nationality = participantData.m_nationality;
            // The name bytes are copied raw in their original order with no encoding step, so
            // whatever bytes the game sent, including padding after the end of the name, reach the
            // receiver unchanged.
            result.m_name_bytes.m_name1 = participantData.m_name_bytes.m_name1;
            result.m_name_bytes.m_name2 = participantData.m_name_bytes.m_name2;
            result.m_name_bytes.m_name3 = participantData.m_name_bytes.m_name3;
            result.m_name_bytes.m_name4 = participantData.m_name_bytes.m_name4;
            result.m_name_bytes.m_name5 = participantData.m_name_bytes.m_name5;
            result.m_name_bytes.m_name6 = participantData.m_name_bytes.m_name6;
            result.m_name_bytes.m_name7 = participantData.m_name_bytes.m_name7;
            result.m_name_bytes.m_name8 = participantData.m_name_bytes.m_name8;
            result.m_name_bytes.m_name9 = participantData.m_name_bytes.m_name9;
            result.m_name_bytes.m_name10 = participantData.m_name_bytes.m_name10;
            result.m_name_bytes.m_name11 = participantData.m_name_bytes.m_name11;
            result.m_name_bytes.m_name12 = participantData.m_name_bytes.m_name12;
            result.m_name_bytes.m_name13 = participantData.m_name_bytes.m_name13;
            result.m_name_bytes.m_name14 = participantData.m_name_bytes.m_name14;
            result.m_name_bytes.m_name15 = participantData.m_name_bytes.m_name15;
            result.m_name_bytes.m_name16 = participantData.m_name_bytes.m_name16;
            result.m_name_bytes.m_name17 = participantData.m_name_bytes.m_name17;
            result.m_name_bytes.m_name18 = participantData.m_name_bytes.m_name18;
            result.m_name_bytes.m_name19 = participantData.m_name_bytes.m_name19;
            result.m_name_bytes.m_name20 = participantData.m_name_bytes.m_name20;
            result.m_name_bytes.m_name21 = participantData.m_name_bytes.m_name21;
            result.m_name_bytes.m_name22 = participantData.m_name_bytes.m_name22;
            result.m_name_bytes.m_name23 = participantData.m_name_bytes.m_name23;
            result.m_name_bytes.m_name24 = participantData.m_name_bytes.m_name24;
            result.m_name_bytes.m_name25 = participantData.m_name_bytes.m_name25;
            result.m_name_bytes.m_name26 = participantData.m_name_bytes.m_name26;
            result.m_name_bytes.m_name27 = participantData.m_name_bytes.m_name27;
            result.m_name_bytes.m_name28 = participantData.m_name_bytes.m_name28;
            result.m_name_bytes.m_name29 = participantData.m_name_bytes.m_name29;
            result.m_name_bytes.m_name30 = participantData.m_name_bytes.m_name30;
            result.m_name_bytes.m_name31 = participantData.m_name_bytes.m_name31;
            result.m_name_bytes.m_name32 = participantData.m_name_bytes.m_name32;
            result.m_name_bytes.m_name33 = participantData.m_name_bytes.m_name33;
            result.m_name_bytes.m_name34 = participantData.m_name_bytes.m_name34;
            result.m_name_bytes.m_name35 = participantData.m_name_bytes.m_name35;
            result.m_name_bytes.m_name36 = participantData.m_name_bytes.m_name36;
            result.m_name_bytes.m_name37 = participantData.m_name_bytes.m_name37;
            result.m_name_bytes.m_name38 = participantData.m_name_bytes.m_name38;
            result.m_name_bytes.m_name39 = participantData.m_name_bytes.m_name39;
            result.m_name_bytes.m_name40 = participantData.m_name_bytes.m_name40;
            result.m_name_bytes.m_name41 = participantData.m_name_bytes.m_name41;
            result.m_name_bytes.m_name42 = participantData.m_name_bytes.m_name42;
            result.m_name_bytes.m_name43 = participantData.m_name_bytes.m_name43;
            result.m_name_bytes.m_name44 = participantData.m_name_bytes.m_name44;
            result.m_name_bytes.m_name45 = participantData.m_name_bytes.m_name45;
            result.m_name_bytes.m_name46 = participantData.m_name_bytes.m_name46;
            result.m_name_bytes.m_name47 = participantData.m_name_bytes.m_name47;
            result.m_name_bytes.m_name48 = participantData.m_name_bytes.m_name48;
            // The telemetry setting is the last field copied; the 2018 participant converter has
            // no equivalent line.
            result.m_yourTelemetry = participantData.m_yourTelemetry;
            return result;
        }

        /// <summary>
        /// Builds the 2019 participants packet: the active-car count is copied and all twenty
        /// participant slots are converted, including slots past that count.
        /// </summary>
        private static byte[] To_2019_PacketParticipantData()
        {
            return ByteCaster.GetBytes(new F12019UDPFormat.PacketParticipantData()
            {
                m_header = To_Header_2019(packetparticipantData.m_header),
                m_numActiveCars = packetparticipantData.m_numActiveCars,
                m_participants1 = To_2019_ParticipantData(packetparticipantData.m_participants1),
                m_participants2 = To_2019_ParticipantData(packetparticipantData.m_participants2),
                m_participants3 = To_2019_ParticipantData(packetparticipantData.m_participants3),
                m_participants4 = To_2019_ParticipantData(packetparticipantData.m_participants4),
                m_participants5 = To_2019_ParticipantData(packetparticipantData.m_participants5),
                m_participants6 = To_2019_ParticipantData(packetparticipantData.m_participants6),
                m_participants7 = To_2019_ParticipantData(packetparticipantData.m_participants7),
                m_participants8 = To_2019_ParticipantData(packetparticipantData.m_participants8),
                m_participants9 = To_2019_ParticipantData(packetparticipantData.m_participants9),
                m_participants10 = To_2019_ParticipantData(packetparticipantData.m_participants10),
                m_participants11 = To_2019_ParticipantData(packetparticipantData.m_participants11),
                m_participants12 = To_2019_ParticipantData(packetparticipantData.m_participants12),
                m_participants13 = To_2019_ParticipantData(packetparticipantData.m_participants13),
                m_participants14 = To_2019_ParticipantData(packetparticipantData.m_participants14),
                m_participants15 = To_2019_ParticipantData(packetparticipantData.m_participants15),
                m_participants16 = To_2019_ParticipantData(packetparticipantData.m_participants16),
                m_participants17 = To_2019_ParticipantData(packetparticipantData.m_participants17),
                m_participants18 = To_2019_ParticipantData(packetparticipantData.m_participants18),
                m_participants19 = To_2019_ParticipantData(packetparticipantData.m_participants19),
                m_participants20 = To_2019_ParticipantData(packetparticipantData.m_participants20)
            });
        }

        /// <summary>
        /// Converts one car's setup to the 2019 layout. Wing, differential, camber, toe,
        /// suspension, anti-roll bar, ride height, brake, ballast and fuel values are copied, while
        /// the four 2020 tyre pressures become one front and one rear value by averaging each pair,
        /// for example FL 23.0 and FR 23.4 give (23.0 + 23.4) / 2.0 = 23.2.
        /// </summary>
        private static F12019UDPFormat.CarSetupData To_2019_CarSetupData(F12020UDPFormat.CarSetupData carSetupData)
        {
            // Averaging in double and then casting to float keeps the single-precision field type
            // of the 2019 struct; the per-wheel difference between left and right pressure is lost
            // in the result.
            return new F12019UDPFormat.CarSetupData()
            {
                m_frontWing = carSetupData.m_frontWing,
                m_rearWing = carSetupData.m_rearWing,
                m_Differential_onThrottle = carSetupData.m_Differential_onThrottle,
                m_Differential_offThrottle = carSetupData.m_Differential_offThrottle,
                m_frontCamber = carSetupData.m_frontCamber,
                m_rearCamber = carSetupData.m_rearCamber,
                m_frontToe = carSetupData.m_frontToe,
                m_rearToe = carSetupData.m_rearToe,
                m_frontSuspension = carSetupData.m_frontSuspension,
                m_rearSuspension = carSetupData.m_rearSuspension,
                m_frontAntiRollBar = carSetupData.m_frontAntiRollBar,
                m_rearAntiRollBar = carSetupData.m_rearAntiRollBar,
                m_frontSuspensionHeight = carSetupData.m_frontSuspensionHeight,
                m_rearSuspensionHeight = carSetupData.m_rearSuspensionHeight,
                m_brakePressure = carSetupData.m_brakePressure,
                m_brakeBias = carSetupData.m_brakeBias,
                m_frontTyrePressure = (float)((carSetupData.m_TyrePressure_FL + carSetupData.m_TyrePressure_FR) / 2.0),
                m_rearTyrePressure = (float)((carSetupData.m_TyrePressure_RL + carSetupData.m_TyrePressure_RR) / 2.0),
                m_ballast = carSetupData.m_ballast,
                m_fuelLoad = carSetupData.m_fuelLoad

            };
        }

        /// <summary>
        /// Builds the 2019 car setups packet one field at a time on a zero-filled struct,
        /// converting all twenty car slots with To_2019_CarSetupData and serialising the result.
        /// </summary>
        private static byte[] To_2019_PacketCarSetupData()
        {
            F12019UDPFormat.PacketCarSetupData packet;
            // A default struct leaves every field zero until it is assigned, so the byte output
            // depends only on the lines that follow.
            packet = default;
            packet.m_header = To_Header_2019(packetsetupsData.m_header);
            packet.m_carSetups1 = To_2019_CarSetupData(packetsetupsData.m_carSetups1);
            packet.m_carSetups2 = To_2019_CarSetupData(packetsetupsData.m_carSetups2);
            packet.m_carSetups3 = To_2019_CarSetupData(packetsetupsData.m_carSetups3);
            packet.m_carSetups4 = To_2019_CarSetupData(packetsetupsData.m_carSetups4);
            packet.m_carSetups5 = To_2019_CarSetupData(packetsetupsData.m_carSetups5);
            packet.m_carSetups6 = To_2019_CarSetupData(packetsetupsData.m_carSetups6);
            packet.m_carSetups7 = To_2019_CarSetupData(packetsetupsData.m_carSetups7);
            packet.m_carSetups8 = To_2019_CarSetupData(packetsetupsData.m_carSetups8);
            packet.m_carSetups9 = To_2019_CarSetupData(packetsetupsData.m_carSetups9);
            packet.m_carSetups10 = To_2019_CarSetupData(packetsetupsData.m_carSetups10);
            packet.m_carSetups11 = To_2019_CarSetupData(packetsetupsData.m_carSetups11);
            packet.m_carSetups12 = To_2019_CarSetupData(packetsetupsData.m_carSetups12);
            packet.m_carSetups13 = To_2019_CarSetupData(packetsetupsData.m_carSetups13);
            packet.m_carSetups14 = To_2019_CarSetupData(packetsetupsData.m_carSetups14);
            packet.m_carSetups15 = To_2019_CarSetupData(packetsetupsData.m_carSetups15);
            packet.m_carSetups16 = To_2019_CarSetupData(packetsetupsData.m_carSetups16);
            packet.m_carSetups17 = To_2019_CarSetupData(packetsetupsData.m_carSetups17);
            packet.m_carSetups18 = To_2019_CarSetupData(packetsetupsData.m_carSetups18);
            packet.m_carSetups19 = To_2019_CarSetupData(packetsetupsData.m_carSetups19);
            packet.m_carSetups20 = To_2019_CarSetupData(packetsetupsData.m_carSetups20);
            packet.m_header = To_Header_2019(packetsetupsData.m_header);
            return ByteCaster.GetBytes(packet);
        }

        /// <summary>
        /// Copies one car's telemetry into the 2019 layout without rescaling: speed, pedals,
        /// steering, gear, RPM, DRS, rev lights, the four brake temperatures, the surface and inner
        /// tyre temperatures, tyre pressures and the four surface types keep their values.
        /// </summary>
        private static F12019UDPFormat.CarTelemetryData To_2019_CarTelemetryData(F12020UDPFormat.CarTelemetryData carTelemetryData)
        {
            return new F12019UDPFormat.CarTelemetryData()
            {
                m_speed = carTelemetryData.m_speed,
                m_throttle = carTelemetryData.m_throttle,
                m_steer = carTelemetryData.m_steer,
                m_brake = carTelemetryData.m_brake,
                m_clutch = carTelemetryData.m_clutch,
                m_gear = carTelemetryData.m_gear,
                m_engineRPM = carTelemetryData.m_engineRPM,
                m_drs = carTelemetryData.m_drs,
                m_revLightsPercent = carTelemetryData.m_revLightsPercent,
                m_brakesTemperatureRL = carTelemetryData.m_brakesTemperatureRL,
                m_brakesTemperatureRR = carTelemetryData.m_brakesTemperatureRR,
                m_brakesTemperatureFL = carTelemetryData.m_brakesTemperatureFL,
                m_brakesTemperatureFR = carTelemetryData.m_brakesTemperatureFR,
                m_tyresSurfaceTemperatureRL = carTelemetryData.m_tyresSurfaceTemperatureRL,
                m_tyresSurfaceTemperatureRR = carTelemetryData.m_tyresSurfaceTemperatureRR,
                m_tyresSurfaceTemperatureFL = carTelemetryData.m_tyresSurfaceTemperatureFL,
                m_tyresSurfaceTemperatureFR = carTelemetryData.m_tyresSurfaceTemperatureFR,
                m_tyresInnerTemperatureRL = carTelemetryData.m_tyresInnerTemperatureRL,
                m_tyresInnerTemperatureRR = carTelemetryData.m_tyresInnerTemperatureRR,
                m_tyresInnerTemperatureFL = carTelemetryData.m_tyresInnerTemperatureFL,
                m_tyresInnerTemperatureFR = carTelemetryData.m_tyresInnerTemperatureFR,
                m_tyresPressureRL = carTelemetryData.m_tyresPressureRL,
                m_tyresPressureRR = carTelemetryData.m_tyresPressureRR,
                m_tyresPressureFL = carTelemetryData.m_tyresPressureFL,
                m_tyresPressureFR = carTelemetryData.m_tyresPressureFR,
                m_surfaceType1 = carTelemetryData.m_surfaceType1,
                m_surfaceType2 = carTelemetryData.m_surfaceType2,
                m_surfaceType3 = carTelemetryData.m_surfaceType3,
                m_surfaceType4 = carTelemetryData.m_surfaceType4

            };
        }

        /// <summary>
        /// Builds the 2019 telemetry packet from all twenty converted car entries plus the button
        /// status copied from the packet level.
        /// </summary>
        private static byte[] To_2019_PacketCarTelemetryData()
        {
            return ByteCaster.GetBytes(new F12019UDPFormat.PacketCarTelemetryData()
            {
                m_header = To_Header_2019(packettelemetryData.m_header),
                m_carTelemetryData1 = To_2019_CarTelemetryData(packettelemetryData.m_carTelemetryData1),
                m_carTelemetryData2 = To_2019_CarTelemetryData(packettelemetryData.m_carTelemetryData2),
                m_carTelemetryData3 = To_2019_CarTelemetryData(packettelemetryData.m_carTelemetryData3),
                m_carTelemetryData4 = To_2019_CarTelemetryData(packettelemetryData.m_carTelemetryData4),
                m_carTelemetryData5 = To_2019_CarTelemetryData(packettelemetryData.m_carTelemetryData5),
                m_carTelemetryData6 = To_2019_CarTelemetryData(packettelemetryData.m_carTelemetryData6),
                m_carTelemetryData7 = To_2019_CarTelemetryData(packettelemetryData.m_carTelemetryData7),
                m_carTelemetryData8 = To_2019_CarTelemetryData(packettelemetryData.m_carTelemetryData8),
                m_carTelemetryData9 = To_2019_CarTelemetryData(packettelemetryData.m_carTelemetryData9),
                m_carTelemetryData10 = To_2019_CarTelemetryData(packettelemetryData.m_carTelemetryData10),
                m_carTelemetryData11 = To_2019_CarTelemetryData(packettelemetryData.m_carTelemetryData11),
                m_carTelemetryData12 = To_2019_CarTelemetryData(packettelemetryData.m_carTelemetryData12),
                m_carTelemetryData13 = To_2019_CarTelemetryData(packettelemetryData.m_carTelemetryData13),
                m_carTelemetryData14 = To_2019_CarTelemetryData(packettelemetryData.m_carTelemetryData14),
                m_carTelemetryData15 = To_2019_CarTelemetryData(packettelemetryData.m_carTelemetryData15),
                m_carTelemetryData16 = To_2019_CarTelemetryData(packettelemetryData.m_carTelemetryData16),
                m_carTelemetryData17 = To_2019_CarTelemetryData(packettelemetryData.m_carTelemetryData17),
                m_carTelemetryData18 = To_2019_CarTelemetryData(packettelemetryData.m_carTelemetryData18),
                m_carTelemetryData19 = To_2019_CarTelemetryData(packettelemetryData.m_carTelemetryData19),
                m_carTelemetryData20 = To_2019_CarTelemetryData(packettelemetryData.m_carTelemetryData20),
                m_buttonStatus = packettelemetryData.m_buttonStatus
            });
        }

        /// <summary>
        /// Copies one car's status into the 2019 layout: assists, fuel mix and levels, fuel laps
        /// remaining, RPM limits, gears, DRS, tyre wear, both tyre compound values, damage, flags
        /// and ERS values, all unchanged.
        /// </summary>
        private static F12019UDPFormat.CarStatusData To_2019_CarStatusData(F12020UDPFormat.CarStatusData carStatusData)
        {
            return new F12019UDPFormat.CarStatusData()
            {
                m_tractionControl = carStatusData.m_tractionControl,
                m_antiLockBrakes = carStatusData.m_antiLockBrakes,
                m_fuelMix = carStatusData.m_fuelMix,
                m_frontBrakeBias = carStatusData.m_frontBrakeBias,
                m_pitLimiterStatus = carStatusData.m_pitLimiterStatus,
                m_fuelintank = carStatusData.m_fuelintank,
                m_fuelCapacity = carStatusData.m_fuelCapacity,
                m_fuelRemainingLaps = carStatusData.m_fuelRemainingLaps,
                m_maxRPM = carStatusData.m_maxRPM,
                m_idleRPM = carStatusData.m_idleRPM,
                m_maxGears = carStatusData.m_maxGears,
                m_drsAllowed = carStatusData.m_drsAllowed,
                m_tyresWearRL = carStatusData.m_tyresWearRL,
                m_tyresWearRR = carStatusData.m_tyresWearRR,
                m_tyresWearFL = carStatusData.m_tyresWearFL,
                m_tyresWearFR = carStatusData.m_tyresWearFR,
                m_actualTyreCompound = carStatusData.m_actualTyreCompound,
                m_tyreVisualCompound = carStatusData.m_tyreVisualCompound,
                m_tyresDamageRL = carStatusData.m_tyresDamageRL,
                m_tyresDamageRR = carStatusData.m_tyresDamageRR,
                m_tyresDamageFL = carStatusData.m_tyresDamageFL,
                m_tyresDamageFR = carStatusData.m_tyresDamageFR,
                m_frontLeftWingDamage = carStatusData.m_frontLeftWingDamage,
                m_frontRightWingDamage = carStatusData.m_frontRightWingDamage,
                m_rearWingDamage = carStatusData.m_rearWingDamage,
                m_engineDamage = carStatusData.m_engineDamage,
                m_gearBoxDamage = carStatusData.m_gearBoxDamage,
                m_vehicleFiaFlags = carStatusData.m_vehicleFiaFlags,
                m_ersStoreEnergy = carStatusData.m_ersStoreEnergy,
                m_ersDeployMode = carStatusData.m_ersDeployMode,
                m_ersHarvestedThisLapMGUK = carStatusData.m_ersHarvestedThisLapMGUK,
                m_ersHarvestedThisLapMGUH = carStatusData.m_ersHarvestedThisLapMGUH,
                m_ersDeployedThisLap = carStatusData.m_ersDeployedThisLap
            };
        }

        /// <summary>
        /// Builds the 2019 car status packet by converting the twenty car entries in slot order
        /// behind a 2019 header.
        /// </summary>
        private static byte[] To_2019_PacketCarStatusData()
        {
            return ByteCaster.GetBytes(new F12019UDPFormat.PacketCarStatusData()
            {
                m_header = To_Header_2019(packetstatusData.m_header),
                m_carStatusData1 = To_2019_CarStatusData(packetstatusData.m_carStatusData1),
                m_carStatusData2 = To_2019_CarStatusData(packetstatusData.m_carStatusData2),
                m_carStatusData3 = To_2019_CarStatusData(packetstatusData.m_carStatusData3),
                m_carStatusData4 = To_2019_CarStatusData(packetstatusData.m_carStatusData4),
                m_carStatusData5 = To_2019_CarStatusData(packetstatusData.m_carStatusData5),
                m_carStatusData6 = To_2019_CarStatusData(packetstatusData.m_carStatusData6),
                m_carStatusData7 = To_2019_CarStatusData(packetstatusData.m_carStatusData7),
                m_carStatusData8 = To_2019_CarStatusData(packetstatusData.m_carStatusData8),
                m_carStatusData9 = To_2019_CarStatusData(packetstatusData.m_carStatusData9),
                m_carStatusData10 = To_2019_CarStatusData(packetstatusData.m_carStatusData10),
                m_carStatusData11 = To_2019_CarStatusData(packetstatusData.m_carStatusData11),
                m_carStatusData12 = To_2019_CarStatusData(packetstatusData.m_carStatusData12),
                m_carStatusData13 = To_2019_CarStatusData(packetstatusData.m_carStatusData13),
                m_carStatusData14 = To_2019_CarStatusData(packetstatusData.m_carStatusData14),
                m_carStatusData15 = To_2019_CarStatusData(packetstatusData.m_carStatusData15),
                m_carStatusData16 = To_2019_CarStatusData(packetstatusData.m_carStatusData16),
                m_carStatusData17 = To_2019_CarStatusData(packetstatusData.m_carStatusData17),
                m_carStatusData18 = To_2019_CarStatusData(packetstatusData.m_carStatusData18),
                m_carStatusData19 = To_2019_CarStatusData(packetstatusData.m_carStatusData19),
                m_carStatusData20 = To_2019_CarStatusData(packetstatusData.m_carStatusData20),
            });
        }

        #endregion

        #region F12020->F12018

        /// <summary>
        /// Builds a 2018 header from a 2020 header. The format is set to 2018 and the packet
        /// version, session UID, session time, frame id and player car index are copied. The packet
        /// id is narrowed to a byte by numeric value, and the game major and minor version fields
        /// have no place in this header and are dropped.
        /// </summary>
        private static F12018UDPFormat.PacketHeader To_Header_2018(F12020UDPFormat.PacketHeader PacketHeader)
        {
            // Because the 2018 header has fewer fields, the 2018 datagram header is shorter than
            // the received one; ByteCaster serialises only the fields this struct defines.
            return new F12018UDPFormat.PacketHeader()
            {
                m_packetFormat = 2018,

                m_packetVersion = PacketHeader.m_packetVersion,
                m_packetId = (byte)PacketHeader.m_packetId,
                m_sessionUID = PacketHeader.m_sessionUID,
                m_sessionTime = PacketHeader.m_sessionTime,
                m_frameIdentifier = PacketHeader.m_frameIdentifier,
                m_playerCarIndex = PacketHeader.m_playerCarIndex
            };

        }

        /// <summary>
        /// Copies one car's motion entry into the 2018 layout with the same field mapping as the
        /// 2019 version: position, velocity, direction vectors, g-forces and orientation angles
        /// unchanged.
        /// </summary>
        private static F12018UDPFormat.CarMotionData To_2018_CarMotionData(F12020UDPFormat.CarMotionData CarMotionData)
        {


            return new F12018UDPFormat.CarMotionData()
            {
                m_worldPositionX = CarMotionData.m_worldPositionX,
                m_worldPositionY = CarMotionData.m_worldPositionY,
                m_worldPositionZ = CarMotionData.m_worldPositionZ,
                m_worldVelocityX = CarMotionData.m_worldVelocityX,
                m_worldVelocityY = CarMotionData.m_worldVelocityY,
                m_worldVelocityZ = CarMotionData.m_worldVelocityZ,
                m_worldForwardDirX = CarMotionData.m_worldForwardDirX,
                m_worldForwardDirY = CarMotionData.m_worldForwardDirY,
                m_worldForwardDirZ = CarMotionData.m_worldForwardDirZ,
                m_worldRightDirX = CarMotionData.m_worldRightDirX,
                m_worldRightDirY = CarMotionData.m_worldRightDirY,
                m_worldRightDirZ = CarMotionData.m_worldRightDirZ,
                m_gForceLateral = CarMotionData.m_gForceLateral,
                m_gForceLongitudinal = CarMotionData.m_gForceLongitudinal,
                m_gForceVertical = CarMotionData.m_gForceVertical,
                m_yaw = CarMotionData.m_yaw,
                m_pitch = CarMotionData.m_pitch,
                m_roll = CarMotionData.m_roll
            };
        }

        /// <summary>
        /// Builds the 2018 motion packet from packetmotionData: twenty converted car entries
        /// followed by the player-car suspension, wheel, velocity, angular and front wheel angle
        /// values, then serialised by ByteCaster.
        /// </summary>
        private static byte[] To_2018_PacketMotionData()
        {
            return ByteCaster.GetBytes(new F12018UDPFormat.PacketMotionData()
            {
                m_header = To_Header_2018(packetmotionData.m_header),
                m_carMotionData1 = To_2018_CarMotionData(packetmotionData.m_carMotionData1),
                m_carMotionData2 = To_2018_CarMotionData(packetmotionData.m_carMotionData2),
                m_carMotionData3 = To_2018_CarMotionData(packetmotionData.m_carMotionData3),
                m_carMotionData4 = To_2018_CarMotionData(packetmotionData.m_carMotionData4),
                m_carMotionData5 = To_2018_CarMotionData(packetmotionData.m_carMotionData5),
                m_carMotionData6 = To_2018_CarMotionData(packetmotionData.m_carMotionData6),
                m_carMotionData7 = To_2018_CarMotionData(packetmotionData.m_carMotionData7),
                m_carMotionData8 = To_2018_CarMotionData(packetmotionData.m_carMotionData8),
                m_carMotionData9 = To_2018_CarMotionData(packetmotionData.m_carMotionData9),
                m_carMotionData10 = To_2018_CarMotionData(packetmotionData.m_carMotionData10),
                m_carMotionData11 = To_2018_CarMotionData(packetmotionData.m_carMotionData11),
                m_carMotionData12 = To_2018_CarMotionData(packetmotionData.m_carMotionData12),
                m_carMotionData13 = To_2018_CarMotionData(packetmotionData.m_carMotionData13),
                m_carMotionData14 = To_2018_CarMotionData(packetmotionData.m_carMotionData14),
                m_carMotionData15 = To_2018_CarMotionData(packetmotionData.m_carMotionData15),
                m_carMotionData16 = To_2018_CarMotionData(packetmotionData.m_carMotionData16),
                m_carMotionData17 = To_2018_CarMotionData(packetmotionData.m_carMotionData17),
                m_carMotionData18 = To_2018_CarMotionData(packetmotionData.m_carMotionData18),
                m_carMotionData19 = To_2018_CarMotionData(packetmotionData.m_carMotionData19),
                m_carMotionData20 = To_2018_CarMotionData(packetmotionData.m_carMotionData20),
                m_suspensionPositionRL = packetmotionData.m_suspensionPositionRL,
                m_suspensionPositionRR = packetmotionData.m_suspensionPositionRR,
                m_suspensionPositionFL = packetmotionData.m_suspensionPositionFL,
                m_suspensionPositionFR = packetmotionData.m_suspensionPositionFR,
                m_suspensionVelocityRL = packetmotionData.m_suspensionVelocityRL,
                m_suspensionVelocityRR = packetmotionData.m_suspensionVelocityRR,
                m_suspensionVelocityFL = packetmotionData.m_suspensionVelocityFL,
                m_suspensionVelocityFR = packetmotionData.m_suspensionVelocityFR,
                m_suspensionAccelerationRL = packetmotionData.m_suspensionAccelerationRL,
                m_suspensionAccelerationRR = packetmotionData.m_suspensionAccelerationRR,
                m_suspensionAccelerationFL = packetmotionData.m_suspensionAccelerationFL,
                m_suspensionAccelerationFR = packetmotionData.m_suspensionAccelerationFR,
                m_wheelSpeedRL = packetmotionData.m_wheelSpeedRL,
                m_wheelSpeedRR = packetmotionData.m_wheelSpeedRR,
                m_wheelSpeedFL = packetmotionData.m_wheelSpeedFL,
                m_wheelSpeedFR = packetmotionData.m_wheelSpeedFR,
                m_wheelSlipRL = packetmotionData.m_wheelSlipRL,
                m_wheelSlipRR = packetmotionData.m_wheelSlipRR,
                m_wheelSlipFL = packetmotionData.m_wheelSlipFL,
                m_wheelSlipFR = packetmotionData.m_wheelSlipFR,
                m_localVelocityX = packetmotionData.m_localVelocityX,
                m_localVelocityY = packetmotionData.m_localVelocityY,
                m_localVelocityZ = packetmotionData.m_localVelocityZ,
                m_angularVelocityX = packetmotionData.m_angularVelocityX,
                m_angularVelocityY = packetmotionData.m_angularVelocityY,
                m_angularVelocityZ = packetmotionData.m_angularVelocityZ,
                m_angularAccelerationX = packetmotionData.m_angularAccelerationX,
                m_angularAccelerationY = packetmotionData.m_angularAccelerationY,
                m_angularAccelerationZ = packetmotionData.m_angularAccelerationZ,
                m_frontWheelsAngle = packetmotionData.m_frontWheelsAngle
            });
        }

        /// <summary>
        /// Copies a marshal zone's start position and flag into the 2018 marshal zone struct
        /// unchanged.
        /// </summary>
        private static F12018UDPFormat.MarshalZone To_2018_MarshalZone(F12020UDPFormat.MarshalZone marshalZone)
        {
            return new F12018UDPFormat.MarshalZone
            {
                m_zoneStart = marshalZone.m_zoneStart,
                m_zoneFlag = marshalZone.m_zoneFlag
            };
        }

        /// <summary>
        /// Builds the 2018 session packet with the same mapping as the 2019 one: scalars copied,
        /// session type narrowed to a byte, and all twenty-one marshal zones converted regardless
        /// of m_numMarshalZones.
        /// </summary>
        private static byte[] To_2018_SessionData()
        {
            return ByteCaster.GetBytes(new F12018UDPFormat.SessionData()
            {
                m_header = To_Header_2018(sessionData.m_header),
                m_weather = sessionData.m_weather,
                m_trackTemperature = sessionData.m_trackTemperature,
                m_airTemperature = sessionData.m_airTemperature,
                m_totalLaps = sessionData.m_totalLaps,
                m_trackLength = sessionData.m_trackLength,
                m_sessionType = (byte)sessionData.m_sessionType,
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
                m_marshalZones1 = To_2018_MarshalZone(sessionData.m_marshalZones1),
                m_marshalZones2 = To_2018_MarshalZone(sessionData.m_marshalZones2),
                m_marshalZones3 = To_2018_MarshalZone(sessionData.m_marshalZones3),
                m_marshalZones4 = To_2018_MarshalZone(sessionData.m_marshalZones4),
                m_marshalZones5 = To_2018_MarshalZone(sessionData.m_marshalZones5),
                m_marshalZones6 = To_2018_MarshalZone(sessionData.m_marshalZones6),
                m_marshalZones7 = To_2018_MarshalZone(sessionData.m_marshalZones7),
                m_marshalZones8 = To_2018_MarshalZone(sessionData.m_marshalZones8),
                m_marshalZones9 = To_2018_MarshalZone(sessionData.m_marshalZones9),
                m_marshalZones10 = To_2018_MarshalZone(sessionData.m_marshalZones10),
                m_marshalZones11 = To_2018_MarshalZone(sessionData.m_marshalZones11),
                m_marshalZones12 = To_2018_MarshalZone(sessionData.m_marshalZones12),
                m_marshalZones13 = To_2018_MarshalZone(sessionData.m_marshalZones13),
                m_marshalZones14 = To_2018_MarshalZone(sessionData.m_marshalZones14),
                m_marshalZones15 = To_2018_MarshalZone(sessionData.m_marshalZones15),
                m_marshalZones16 = To_2018_MarshalZone(sessionData.m_marshalZones16),
                m_marshalZones17 = To_2018_MarshalZone(sessionData.m_marshalZones17),
                m_marshalZones18 = To_2018_MarshalZone(sessionData.m_marshalZones18),
                m_marshalZones19 = To_2018_MarshalZone(sessionData.m_marshalZones19),
                m_marshalZones20 = To_2018_MarshalZone(sessionData.m_marshalZones20),
                m_marshalZones21 = To_2018_MarshalZone(sessionData.m_marshalZones21),
                m_safetyCarStatus = sessionData.m_safetyCarStatus,
                m_networkGame = sessionData.m_networkGame
            });
        }

        /// <summary>
        /// Converts one car's lap entry to the 2018 layout. As in the 2019 path, the two
        /// millisecond sector times become float seconds, so 45001 ms becomes 45.001, and all other
        /// lap, distance, position and status fields are copied unchanged.
        /// </summary>
        private static F12018UDPFormat.LapData To_2018_LapData(F12020UDPFormat.LapData LapData)
        {
            return new F12018UDPFormat.LapData()
            {
                m_lastLapTime = LapData.m_lastLapTime,
                m_currentLapTime = LapData.m_currentLapTime,
                m_bestLapTime = LapData.m_bestLapTime,
                m_sector1Time = (float)(LapData.m_sector1TimeInMS / 1000.0),
                m_sector2Time = (float)(LapData.m_sector2TimeInMS / 1000.0),
                m_lapDistance = LapData.m_lapDistance,
                m_totalDistance = LapData.m_totalDistance,
                m_safetyCarDelta = LapData.m_safetyCarDelta,
                m_carPosition = LapData.m_carPosition,
                m_currentLapNum = LapData.m_currentLapNum,
                m_pitStatus = LapData.m_pitStatus,
                m_sector = LapData.m_sector,
                m_currentLapInvalid = LapData.m_currentLapInvalid,
                m_penalties = LapData.m_penalties,
                m_gridPosition = LapData.m_gridPosition,
                m_driverStatus = LapData.m_driverStatus,
                m_resultStatus = LapData.m_resultStatus
            };
        }

        /// <summary>
        /// Builds the 2018 lap data packet by converting each of the twenty car entries and
        /// serialising them behind a 2018 header.
        /// </summary>
        private static byte[] To_2018_PacketLapData()
        {
            return ByteCaster.GetBytes(new F12018UDPFormat.PacketLapData()
            {
                m_header = To_Header_2018(packetlapData.m_header),
                m_lapData1 = To_2018_LapData(packetlapData.m_lapData1),
                m_lapData2 = To_2018_LapData(packetlapData.m_lapData2),
                m_lapData3 = To_2018_LapData(packetlapData.m_lapData3),
                m_lapData4 = To_2018_LapData(packetlapData.m_lapData4),
                m_lapData5 = To_2018_LapData(packetlapData.m_lapData5),
                m_lapData6 = To_2018_LapData(packetlapData.m_lapData6),
                m_lapData7 = To_2018_LapData(packetlapData.m_lapData7),
                m_lapData8 = To_2018_LapData(packetlapData.m_lapData8),
                m_lapData9 = To_2018_LapData(packetlapData.m_lapData9),
                m_lapData10 = To_2018_LapData(packetlapData.m_lapData10),
                m_lapData11 = To_2018_LapData(packetlapData.m_lapData11),
                m_lapData12 = To_2018_LapData(packetlapData.m_lapData12),
                m_lapData13 = To_2018_LapData(packetlapData.m_lapData13),
                m_lapData14 = To_2018_LapData(packetlapData.m_lapData14),
                m_lapData15 = To_2018_LapData(packetlapData.m_lapData15),
                m_lapData16 = To_2018_LapData(packetlapData.m_lapData16),
                m_lapData17 = To_2018_LapData(packetlapData.m_lapData17),
                m_lapData18 = To_2018_LapData(packetlapData.m_lapData18),
                m_lapData19 = To_2018_LapData(packetlapData.m_lapData19),
                m_lapData20 = To_2018_LapData(packetlapData.m_lapData20)
            });
        }

        /// <summary>
        /// Builds the 2018 event packet on a zero-filled struct. The header and event code are
        /// copied, then three detail entries are copied one index at a time instead of assigning
        /// the whole details value as the 2019 builder does.
        /// </summary>
        private static byte[] To_2018_EventData()
        {
            F12018UDPFormat.EventData E;
            // Everything not assigned below stays zero in the serialised bytes.
            E = default(F12018UDPFormat.EventData);
            E.m_header = To_Header_2018(eventData.m_header);
            E.m_eventStringCode = eventData.m_eventStringCode;
            // Only indices 0, 1 and 2 of the details are transferred; any details content past the
            // third entry does not reach the 2018 packet.
            E.m_eventDetails[0] = eventData.m_eventDetails[0];
            E.m_eventDetails[1] = eventData.m_eventDetails[1];
            E.m_eventDetails[2] = eventData.m_eventDetails[2];
            return ByteCaster.GetBytes(E);
        }

        /// <summary>
        /// Copies one participant entry into the 2018 layout: AI flag, driver, team, race number,
        /// nationality and the 48 name bytes one by one. Unlike the 2019 converter, no telemetry
        /// setting is copied.
        /// </summary>
        private static F12018UDPFormat.ParticipantData To_2018_ParticipantData(F12020UDPFormat.ParticipantData participantData)
        {
            F12018UDPFormat.ParticipantData result;
            result = new F12018UDPFormat.ParticipantData();
            result.m_aiControlled = participantData.m_aiControlled;
            result.m_driverId = participantData.m_driverId;
            result.m_teamId = participantData.m_teamId;
            result.m_raceNumber = participantData.m_raceNumber;
            // The 48 name bytes below are copied raw in order, exactly as in the 2019 converter,
            // so any name bytes the game sent reach the 2018 receiver unchanged.
            result.m_nationality = participantData.m_nationality;
            result.m_name_bytes.m_name1 = participantData.m_name_bytes.m_name1;
            result.m_name_bytes.m_name2 = participantData.m_name_bytes.m_name2;
            result.m_name_bytes.m_name3 = participantData.m_name_bytes.m_name3;
            result.m_name_bytes.m_name4 = participantData.m_name_bytes.m_name4;
            result.m_name_bytes.m_name5 = participantData.m_name_bytes.m_name5;
            result.m_name_bytes.m_name6 = participantData.m_name_bytes.m_name6;
            result.m_name_bytes.m_name7 = participantData.m_name_bytes.m_name7;
            result.m_name_bytes.m_name8 = participantData.m_name_bytes.m_name8;
            result.m_name_bytes.m_name9 = participantData.m_name_bytes.m_name9;
            result.m_name_bytes.m_name10 = participantData.m_name_bytes.m_name10;
            result.m_name_bytes.m_name11 = participantData.m_name_bytes.m_name11;
            result.m_name_bytes.m_name12 = participantData.m_name_bytes.m_name12;
            result.m_name_bytes.m_name13 = participantData.m_name_bytes.m_name13;
            result.m_name_bytes.m_name14 = participantData.m_name_bytes.m_name14;
            result.m_name_bytes.m_name15 = participantData.m_name_bytes.m_name15;
            result.m_name_bytes.m_name16 = participantData.m_name_bytes.m_name16;
            result.m_name_bytes.m_name17 = participantData.m_name_bytes.m_name17;
            result.m_name_bytes.m_name18 = participantData.m_name_bytes.m_name18;
            result.m_name_bytes.m_name19 = participantData.m_name_bytes.m_name19;
            result.m_name_bytes.m_name20 = participantData.m_name_bytes.m_name20;
            result.m_name_bytes.m_name21 = participantData.m_name_bytes.m_name21;
            result.m_name_bytes.m_name22 = participantData.m_name_bytes.m_name22;
            result.m_name_bytes.m_name23 = participantData.m_name_bytes.m_name23;
            result.m_name_bytes.m_name24 = participantData.m_name_bytes.m_name24;
            result.m_name_bytes.m_name25 = participantData.m_name_bytes.m_name25;
            result.m_name_bytes.m_name26 = participantData.m_name_bytes.m_name26;
            result.m_name_bytes.m_name27 = participantData.m_name_bytes.m_name27;
            result.m_name_bytes.m_name28 = participantData.m_name_bytes.m_name28;
            result.m_name_bytes.m_name29 = participantData.m_name_bytes.m_name29;
            result.m_name_bytes.m_name30 = participantData.m_name_bytes.m_name30;
            result.m_name_bytes.m_name31 = participantData.m_name_bytes.m_name31;
            result.m_name_bytes.m_name32 = participantData.m_name_bytes.m_name32;
            result.m_name_bytes.m_name33 = participantData.m_name_bytes.m_name33;
            result.m_name_bytes.m_name34 = participantData.m_name_bytes.m_name34;
            result.m_name_bytes.m_name35 = participantData.m_name_bytes.m_name35;
            result.m_name_bytes.m_name36 = participantData.m_name_bytes.m_name36;
            result.m_name_bytes.m_name37 = participantData.m_name_bytes.m_name37;
            result.m_name_bytes.m_name38 = participantData.m_name_bytes.m_name38;
            result.m_name_bytes.m_name39 = participantData.m_name_bytes.m_name39;
            result.m_name_bytes.m_name40 = participantData.m_name_bytes.m_name40;
            result.m_name_bytes.m_name41 = participantData.m_name_bytes.m_name41;
            result.m_name_bytes.m_name42 = participantData.m_name_bytes.m_name42;
            result.m_name_bytes.m_name43 = participantData.m_name_bytes.m_name43;
            result.m_name_bytes.m_name44 = participantData.m_name_bytes.m_name44;
            result.m_name_bytes.m_name45 = participantData.m_name_bytes.m_name45;
            result.m_name_bytes.m_name46 = participantData.m_name_bytes.m_name46;
            result.m_name_bytes.m_name47 = participantData.m_name_bytes.m_name47;
            result.m_name_bytes.m_name48 = participantData.m_name_bytes.m_name48;
            return result;
        }

        /// <summary>
        /// Builds the 2018 participants packet: the active-car count is copied and every one of the
        /// twenty participant slots is converted and serialised.
        /// </summary>
        private static byte[] To_2018_PacketParticipantData()
        {
            return ByteCaster.GetBytes(new F12018UDPFormat.PacketParticipantData()
            {
                m_header = To_Header_2018(packetparticipantData.m_header),
                m_numActiveCars = packetparticipantData.m_numActiveCars,
                m_participants1 = To_2018_ParticipantData(packetparticipantData.m_participants1),
                m_participants2 = To_2018_ParticipantData(packetparticipantData.m_participants2),
                m_participants3 = To_2018_ParticipantData(packetparticipantData.m_participants3),
                m_participants4 = To_2018_ParticipantData(packetparticipantData.m_participants4),
                m_participants5 = To_2018_ParticipantData(packetparticipantData.m_participants5),
                m_participants6 = To_2018_ParticipantData(packetparticipantData.m_participants6),
                m_participants7 = To_2018_ParticipantData(packetparticipantData.m_participants7),
                m_participants8 = To_2018_ParticipantData(packetparticipantData.m_participants8),
                m_participants9 = To_2018_ParticipantData(packetparticipantData.m_participants9),
                m_participants10 = To_2018_ParticipantData(packetparticipantData.m_participants10),
                m_participants11 = To_2018_ParticipantData(packetparticipantData.m_participants11),
                m_participants12 = To_2018_ParticipantData(packetparticipantData.m_participants12),
                m_participants13 = To_2018_ParticipantData(packetparticipantData.m_participants13),
                m_participants14 = To_2018_ParticipantData(packetparticipantData.m_participants14),
                m_participants15 = To_2018_ParticipantData(packetparticipantData.m_participants15),
                m_participants16 = To_2018_ParticipantData(packetparticipantData.m_participants16),
                m_participants17 = To_2018_ParticipantData(packetparticipantData.m_participants17),
                m_participants18 = To_2018_ParticipantData(packetparticipantData.m_participants18),
                m_participants19 = To_2018_ParticipantData(packetparticipantData.m_participants19),
                m_participants20 = To_2018_ParticipantData(packetparticipantData.m_participants20)
            });
        }

        /// <summary>
        /// Converts one car's setup to the 2018 layout with the same rules as the 2019 version:
        /// values copied unchanged, and tyre pressures averaged per axle, so RL 21.5 and RR 22.1
        /// give a rear pressure of 21.8.
        /// </summary>
        private static F12018UDPFormat.CarSetupData To_2018_CarSetupData(F12020UDPFormat.CarSetupData carSetupData)
        {
            return new F12018UDPFormat.CarSetupData()
            {
                m_frontWing = carSetupData.m_frontWing,
                m_rearWing = carSetupData.m_rearWing,
                m_Differential_onThrottle = carSetupData.m_Differential_onThrottle,
                m_Differential_offThrottle = carSetupData.m_Differential_offThrottle,
                m_frontCamber = carSetupData.m_frontCamber,
                m_rearCamber = carSetupData.m_rearCamber,
                m_frontToe = carSetupData.m_frontToe,
                m_rearToe = carSetupData.m_rearToe,
                m_frontSuspension = carSetupData.m_frontSuspension,
                m_rearSuspension = carSetupData.m_rearSuspension,
                m_frontAntiRollBar = carSetupData.m_frontAntiRollBar,
                m_rearAntiRollBar = carSetupData.m_rearAntiRollBar,
                m_frontSuspensionHeight = carSetupData.m_frontSuspensionHeight,
                m_rearSuspensionHeight = carSetupData.m_rearSuspensionHeight,
                m_brakePressure = carSetupData.m_brakePressure,
                m_brakeBias = carSetupData.m_brakeBias,
                m_frontTyrePressure = (float)((carSetupData.m_TyrePressure_FL + carSetupData.m_TyrePressure_FR) / 2.0),
                m_rearTyrePressure = (float)((carSetupData.m_TyrePressure_RL + carSetupData.m_TyrePressure_RR) / 2.0),
                m_ballast = carSetupData.m_ballast,
                m_fuelLoad = carSetupData.m_fuelLoad

            };
        }

        /// <summary>
        /// Builds the 2018 car setups packet field by field on a zero-filled struct, converting all
        /// twenty car slots with To_2018_CarSetupData before serialising.
        /// </summary>
        private static byte[] To_2018_PacketCarSetupData()
        {
            F12018UDPFormat.PacketCarSetupData packet;
            packet = default;
            packet.m_header = To_Header_2018(packetsetupsData.m_header);
            packet.m_carSetups1 = To_2018_CarSetupData(packetsetupsData.m_carSetups1);
            packet.m_carSetups2 = To_2018_CarSetupData(packetsetupsData.m_carSetups2);
            packet.m_carSetups3 = To_2018_CarSetupData(packetsetupsData.m_carSetups3);
            packet.m_carSetups4 = To_2018_CarSetupData(packetsetupsData.m_carSetups4);
            packet.m_carSetups5 = To_2018_CarSetupData(packetsetupsData.m_carSetups5);
            packet.m_carSetups6 = To_2018_CarSetupData(packetsetupsData.m_carSetups6);
            packet.m_carSetups7 = To_2018_CarSetupData(packetsetupsData.m_carSetups7);
            packet.m_carSetups8 = To_2018_CarSetupData(packetsetupsData.m_carSetups8);
            packet.m_carSetups9 = To_2018_CarSetupData(packetsetupsData.m_carSetups9);
            packet.m_carSetups10 = To_2018_CarSetupData(packetsetupsData.m_carSetups10);
            packet.m_carSetups11 = To_2018_CarSetupData(packetsetupsData.m_carSetups11);
            packet.m_carSetups12 = To_2018_CarSetupData(packetsetupsData.m_carSetups12);
            packet.m_carSetups13 = To_2018_CarSetupData(packetsetupsData.m_carSetups13);
            packet.m_carSetups14 = To_2018_CarSetupData(packetsetupsData.m_carSetups14);
            packet.m_carSetups15 = To_2018_CarSetupData(packetsetupsData.m_carSetups15);
            packet.m_carSetups16 = To_2018_CarSetupData(packetsetupsData.m_carSetups16);
            packet.m_carSetups17 = To_2018_CarSetupData(packetsetupsData.m_carSetups17);
            packet.m_carSetups18 = To_2018_CarSetupData(packetsetupsData.m_carSetups18);
            packet.m_carSetups19 = To_2018_CarSetupData(packetsetupsData.m_carSetups19);
            packet.m_carSetups20 = To_2018_CarSetupData(packetsetupsData.m_carSetups20);
            packet.m_header = To_Header_2018(packetsetupsData.m_header);
            return ByteCaster.GetBytes(packet);
        }

        /// <summary>
        /// Converts one car's telemetry to the 2018 layout. Throttle, steering and brake are
        /// multiplied by 100 and turned into whole numbers, so a throttle of 0.456 becomes 45.6 and
        /// then 46, and a steer of -0.5 becomes -50. The surface-type fields are not copied, and
        /// everything else is passed through unchanged.
        /// </summary>
        private static F12018UDPFormat.CarTelemetryData To_2018_CarTelemetryData(F12020UDPFormat.CarTelemetryData carTelemetryData)
        {
            return new F12018UDPFormat.CarTelemetryData()
            {
                m_speed = carTelemetryData.m_speed,
                m_throttle = System.Convert.ToByte(carTelemetryData.m_throttle * 100.0),
                m_steer = System.Convert.ToSByte(carTelemetryData.m_steer * 100.0),
                m_brake = System.Convert.ToByte(carTelemetryData.m_brake * 100.0),
                m_clutch = carTelemetryData.m_clutch,
                m_gear = carTelemetryData.m_gear,
                m_engineRPM = carTelemetryData.m_engineRPM,
                m_drs = carTelemetryData.m_drs,
                m_revLightsPercent = carTelemetryData.m_revLightsPercent,
                m_brakesTemperatureRL = carTelemetryData.m_brakesTemperatureRL,
                m_brakesTemperatureRR = carTelemetryData.m_brakesTemperatureRR,
                m_brakesTemperatureFL = carTelemetryData.m_brakesTemperatureFL,
                m_brakesTemperatureFR = carTelemetryData.m_brakesTemperatureFR,
                m_tyresSurfaceTemperatureRL = carTelemetryData.m_tyresSurfaceTemperatureRL,
                m_tyresSurfaceTemperatureRR = carTelemetryData.m_tyresSurfaceTemperatureRR,
                m_tyresSurfaceTemperatureFL = carTelemetryData.m_tyresSurfaceTemperatureFL,
                m_tyresSurfaceTemperatureFR = carTelemetryData.m_tyresSurfaceTemperatureFR,
                m_tyresInnerTemperatureRL = carTelemetryData.m_tyresInnerTemperatureRL,
                m_tyresInnerTemperatureRR = carTelemetryData.m_tyresInnerTemperatureRR,
                m_tyresInnerTemperatureFL = carTelemetryData.m_tyresInnerTemperatureFL,
                m_tyresInnerTemperatureFR = carTelemetryData.m_tyresInnerTemperatureFR,
                m_tyresPressureRL = carTelemetryData.m_tyresPressureRL,
                m_tyresPressureRR = carTelemetryData.m_tyresPressureRR,
                m_tyresPressureFL = carTelemetryData.m_tyresPressureFL,
                m_tyresPressureFR = carTelemetryData.m_tyresPressureFR

            };
        }

        /// <summary>
        /// Builds the 2018 telemetry packet from the twenty converted car entries and the
        /// packet-level button status, then serialises it.
        /// </summary>
        private static byte[] To_2018_PacketCarTelemetryData()
        {
            return ByteCaster.GetBytes(new F12018UDPFormat.PacketCarTelemetryData()
            {
                m_header = To_Header_2018(packettelemetryData.m_header),
                m_carTelemetryData1 = To_2018_CarTelemetryData(packettelemetryData.m_carTelemetryData1),
                m_carTelemetryData2 = To_2018_CarTelemetryData(packettelemetryData.m_carTelemetryData2),
                m_carTelemetryData3 = To_2018_CarTelemetryData(packettelemetryData.m_carTelemetryData3),
                m_carTelemetryData4 = To_2018_CarTelemetryData(packettelemetryData.m_carTelemetryData4),
                m_carTelemetryData5 = To_2018_CarTelemetryData(packettelemetryData.m_carTelemetryData5),
                m_carTelemetryData6 = To_2018_CarTelemetryData(packettelemetryData.m_carTelemetryData6),
                m_carTelemetryData7 = To_2018_CarTelemetryData(packettelemetryData.m_carTelemetryData7),
                m_carTelemetryData8 = To_2018_CarTelemetryData(packettelemetryData.m_carTelemetryData8),
                m_carTelemetryData9 = To_2018_CarTelemetryData(packettelemetryData.m_carTelemetryData9),
                m_carTelemetryData10 = To_2018_CarTelemetryData(packettelemetryData.m_carTelemetryData10),
                m_carTelemetryData11 = To_2018_CarTelemetryData(packettelemetryData.m_carTelemetryData11),
                m_carTelemetryData12 = To_2018_CarTelemetryData(packettelemetryData.m_carTelemetryData12),
                m_carTelemetryData13 = To_2018_CarTelemetryData(packettelemetryData.m_carTelemetryData13),
                m_carTelemetryData14 = To_2018_CarTelemetryData(packettelemetryData.m_carTelemetryData14),
                m_carTelemetryData15 = To_2018_CarTelemetryData(packettelemetryData.m_carTelemetryData15),
                m_carTelemetryData16 = To_2018_CarTelemetryData(packettelemetryData.m_carTelemetryData16),
                m_carTelemetryData17 = To_2018_CarTelemetryData(packettelemetryData.m_carTelemetryData17),
                m_carTelemetryData18 = To_2018_CarTelemetryData(packettelemetryData.m_carTelemetryData18),
                m_carTelemetryData19 = To_2018_CarTelemetryData(packettelemetryData.m_carTelemetryData19),
                m_carTelemetryData20 = To_2018_CarTelemetryData(packettelemetryData.m_carTelemetryData20),
                m_buttonStatus = packettelemetryData.m_buttonStatus
            });
        }

        /// <summary>
        /// Converts one car's status to the 2018 layout. Most fields are copied unchanged. The 2018
        /// struct has one tyre compound field, filled from the 2020 actual compound, and there is
        /// no slot for the visual compound or the fuel laps remaining value, so both are dropped.
        /// </summary>
        private static F12018UDPFormat.CarStatusData To_2018_CarStatusData(F12020UDPFormat.CarStatusData carStatusData)
        {
            return new F12018UDPFormat.CarStatusData()
            {
                m_tractionControl = carStatusData.m_tractionControl,
                m_antiLockBrakes = carStatusData.m_antiLockBrakes,
                m_fuelMix = carStatusData.m_fuelMix,
                m_frontBrakeBias = carStatusData.m_frontBrakeBias,
                m_pitLimiterStatus = carStatusData.m_pitLimiterStatus,
                m_fuelintank = carStatusData.m_fuelintank,
                m_fuelCapacity = carStatusData.m_fuelCapacity,
                m_maxRPM = carStatusData.m_maxRPM,
                m_idleRPM = carStatusData.m_idleRPM,
                m_maxGears = carStatusData.m_maxGears,
                m_drsAllowed = carStatusData.m_drsAllowed,
                m_tyresWearRL = carStatusData.m_tyresWearRL,
                m_tyresWearRR = carStatusData.m_tyresWearRR,
                m_tyresWearFL = carStatusData.m_tyresWearFL,
                m_tyresWearFR = carStatusData.m_tyresWearFR,
                m_tyreCompound = carStatusData.m_actualTyreCompound,
                m_tyresDamageRL = carStatusData.m_tyresDamageRL,
                m_tyresDamageRR = carStatusData.m_tyresDamageRR,
                m_tyresDamageFL = carStatusData.m_tyresDamageFL,
                m_tyresDamageFR = carStatusData.m_tyresDamageFR,
                m_frontLeftWingDamage = carStatusData.m_frontLeftWingDamage,
                m_frontRightWingDamage = carStatusData.m_frontRightWingDamage,
                m_rearWingDamage = carStatusData.m_rearWingDamage,
                m_engineDamage = carStatusData.m_engineDamage,
                m_gearBoxDamage = carStatusData.m_gearBoxDamage,
                m_vehicleFiaFlags = carStatusData.m_vehicleFiaFlags,
                m_ersStoreEnergy = carStatusData.m_ersStoreEnergy,
                m_ersDeployMode = carStatusData.m_ersDeployMode,
                m_ersHarvestedThisLapMGUK = carStatusData.m_ersHarvestedThisLapMGUK,
                m_ersHarvestedThisLapMGUH = carStatusData.m_ersHarvestedThisLapMGUH,
                m_ersDeployedThisLap = carStatusData.m_ersDeployedThisLap
            };
        }

        /// <summary>
        /// Builds the 2018 car status packet by converting all twenty car entries in slot order
        /// behind a 2018 header and serialising the result for SendPackage.
        /// </summary>
        private static byte[] To_2018_PacketCarStatusData()
        {
            return ByteCaster.GetBytes(new F12018UDPFormat.PacketCarStatusData()
            {
                m_header = To_Header_2018(packetstatusData.m_header),
                m_carStatusData1 = To_2018_CarStatusData(packetstatusData.m_carStatusData1),
                m_carStatusData2 = To_2018_CarStatusData(packetstatusData.m_carStatusData2),
                m_carStatusData3 = To_2018_CarStatusData(packetstatusData.m_carStatusData3),
                m_carStatusData4 = To_2018_CarStatusData(packetstatusData.m_carStatusData4),
                m_carStatusData5 = To_2018_CarStatusData(packetstatusData.m_carStatusData5),
                m_carStatusData6 = To_2018_CarStatusData(packetstatusData.m_carStatusData6),
                m_carStatusData7 = To_2018_CarStatusData(packetstatusData.m_carStatusData7),
                m_carStatusData8 = To_2018_CarStatusData(packetstatusData.m_carStatusData8),
                m_carStatusData9 = To_2018_CarStatusData(packetstatusData.m_carStatusData9),
                m_carStatusData10 = To_2018_CarStatusData(packetstatusData.m_carStatusData10),
                m_carStatusData11 = To_2018_CarStatusData(packetstatusData.m_carStatusData11),
                m_carStatusData12 = To_2018_CarStatusData(packetstatusData.m_carStatusData12),
                m_carStatusData13 = To_2018_CarStatusData(packetstatusData.m_carStatusData13),
                m_carStatusData14 = To_2018_CarStatusData(packetstatusData.m_carStatusData14),
                m_carStatusData15 = To_2018_CarStatusData(packetstatusData.m_carStatusData15),
                m_carStatusData16 = To_2018_CarStatusData(packetstatusData.m_carStatusData16),
                m_carStatusData17 = To_2018_CarStatusData(packetstatusData.m_carStatusData17),
                m_carStatusData18 = To_2018_CarStatusData(packetstatusData.m_carStatusData18),
                m_carStatusData19 = To_2018_CarStatusData(packetstatusData.m_carStatusData19),
                m_carStatusData20 = To_2018_CarStatusData(packetstatusData.m_carStatusData20),
            });
        }

        #endregion
    }
}
