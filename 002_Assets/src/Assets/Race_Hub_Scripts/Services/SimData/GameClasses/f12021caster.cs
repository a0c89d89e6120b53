/*
 * Converts telemetry datagrams in the 2021 UDP layout into the 2020, 2019 and 2018 layouts and
 * sends each converted copy to the endpoints whose Format string names that year.
 * F12021_to_Universal is the single entry point: it works out which years are wanted, decodes the
 * datagram by packet id into a cached 2021 struct, runs the matching To_20xx converters and hands
 * their byte arrays to SendPackage. Datagrams already in the 2018, 2019 or 2020 layout pass
 * through unchanged to endpoints of that year. All caches are static, so outputs depend on earlier
 * packets: session history feeds lap data, and car damage feeds car status.
 */
using Race_Hub_Scripts.Services.Helpers;
using Race_Hub_Scripts.Services.SimData.UDP;
using System;
using System.Collections.Generic;

namespace Assets.Race_Hub_Scripts.Services.SimData.GameClasses
{
    /// <summary>
    /// Holds all conversion state in static fields, so every caller shares one set of caches,
    /// scratch structs and per-car best times. A new session id, or a session time that jumps back
    /// below 1, replaces the cached 2021 packets and the best-time table with empty instances. The
    /// older-year scratch structs are reused across calls instead.
    /// </summary>
    public static class F12021LegacyCast
    {
        /// <summary>
        /// Cache of the most recent decoded 2021 packet of each type. The parameterless converters
        /// read these fields instead of taking arguments, so each To_ method converts whatever
        /// packet of its type was decoded last. On a session reset each is replaced by a freshly
        /// constructed empty instance.
        /// </summary>
        private static F12021UDPFormat.SessionData sessionData = new F12021UDPFormat.SessionData();
        private static F12021UDPFormat.PacketLapData packetlapData = new F12021UDPFormat.PacketLapData();
        private static F12021UDPFormat.PacketMotionData packetmotionData = new F12021UDPFormat.PacketMotionData();
        private static F12021UDPFormat.EventData eventData = new F12021UDPFormat.EventData();
        private static F12021UDPFormat.PacketParticipantData packetparticipantData = new F12021UDPFormat.PacketParticipantData();
        private static F12021UDPFormat.PacketCarSetupData packetsetupsData = new F12021UDPFormat.PacketCarSetupData();
        private static F12021UDPFormat.PacketCarTelemetryData packettelemetryData = new F12021UDPFormat.PacketCarTelemetryData();
        private static F12021UDPFormat.PacketCarStatusData packetstatusData = new F12021UDPFormat.PacketCarStatusData();
        private static F12021UDPFormat.PacketFinalClassificationData packetfinalClassificationData = new F12021UDPFormat.PacketFinalClassificationData();
        private static F12021UDPFormat.PacketLobbyInfoData packetlobbyInfoData = new F12021UDPFormat.PacketLobbyInfoData();
        /// <summary>
        /// Never forwarded on its own. It is cached only so the car status converters of every year
        /// can take tyre wear and damage values from it. Until a Car_Damage datagram arrives after
        /// a reset, those values come from the empty instance created at reset.
        /// </summary>
        private static F12021UDPFormat.PacketCarDamageData packetCarDamageData = new F12021UDPFormat.PacketCarDamageData();
        /// <summary>
        /// Holds only the latest history packet, which describes one car, the one named by
        /// m_carIdx. The results that last beyond one packet are copied into bestTimesArray, and
        /// this field is overwritten by the next history datagram.
        /// </summary>
        private static F12021UDPFormat.PacketSessionHistoryData packetSessionHistoryData = new F12021UDPFormat.PacketSessionHistoryData();
        #region "2018"
        /// <summary>
        /// Scratch output structs for the 2018 layout. Each converter assigns fields on one of
        /// these and then serializes it, so a field a converter never assigns keeps its initial
        /// value on every send.
        /// </summary>
        private static F12018UDPFormat.SessionData sessionData_2018 = new F12018UDPFormat.SessionData();
        private static F12018UDPFormat.PacketLapData packetlapData_2018 = new F12018UDPFormat.PacketLapData();
        private static F12018UDPFormat.PacketMotionData packetmotionData_2018 = new F12018UDPFormat.PacketMotionData();
        private static F12018UDPFormat.EventData eventData_2018 = new F12018UDPFormat.EventData();
        private static F12018UDPFormat.PacketParticipantData packetparticipantData_2018 = new F12018UDPFormat.PacketParticipantData();
        private static F12018UDPFormat.PacketCarSetupData packetCarSetupData_2018 = new F12018UDPFormat.PacketCarSetupData();
        private static F12018UDPFormat.PacketCarTelemetryData PacketCarTelemetryData_2018 = new F12018UDPFormat.PacketCarTelemetryData();
        private static F12018UDPFormat.PacketCarStatusData packetCarStatusData_2018 = new F12018UDPFormat.PacketCarStatusData();
        /// <summary>
        /// Element-level scratch values for 2018 conversion. Each To_2018_ helper fills one of
        /// these and returns it to the packet-level method that called it.
        /// </summary>
        private static F12018UDPFormat.PacketHeader header_2018 = new F12018UDPFormat.PacketHeader();
        private static F12018UDPFormat.MarshalZone marshalZone_2018 = new F12018UDPFormat.MarshalZone();
        private static F12018UDPFormat.LapData lapData_2018 = new F12018UDPFormat.LapData();
        private static F12018UDPFormat.ParticipantData participantData_2018 = new F12018UDPFormat.ParticipantData();
        private static F12018UDPFormat.CarSetupData carSetupData_2018 = new F12018UDPFormat.CarSetupData();
        private static F12018UDPFormat.CarTelemetryData carTelemetryData_2018 = new F12018UDPFormat.CarTelemetryData();
        private static F12018UDPFormat.CarStatusData carStatusData_2018 = new F12018UDPFormat.CarStatusData();
        private static F12018UDPFormat.m_48Bytes m_48Bytes_2018 = new F12018UDPFormat.m_48Bytes();
        #endregion
        #region "2019"
        /// <summary>
        /// Scratch output structs for the 2019 layout, used the same way as the 2018 set: filled
        /// field by field and then serialized with ByteCaster.GetBytes.
        /// </summary>
        private static F12019UDPFormat.SessionData sessionData_2019 = new F12019UDPFormat.SessionData();
        private static F12019UDPFormat.PacketLapData packetlapData_2019 = new F12019UDPFormat.PacketLapData();
        private static F12019UDPFormat.PacketMotionData packetmotionData_2019 = new F12019UDPFormat.PacketMotionData();
        private static F12019UDPFormat.EventData eventData_2019 = new F12019UDPFormat.EventData();
        private static F12019UDPFormat.PacketParticipantData packetparticipantData_2019 = new F12019UDPFormat.PacketParticipantData();
        private static F12019UDPFormat.PacketCarSetupData packetCarSetupData_2019 = new F12019UDPFormat.PacketCarSetupData();
        private static F12019UDPFormat.PacketCarTelemetryData PacketCarTelemetryData_2019 = new F12019UDPFormat.PacketCarTelemetryData();
        private static F12019UDPFormat.PacketCarStatusData packetCarStatusData_2019 = new F12019UDPFormat.PacketCarStatusData();
        /// <summary>
        /// 2019 element-level scratch values. The header, marshal zone, lap, participant, setup,
        /// telemetry, status and name helpers each write into their matching field and return it.
        /// </summary>
        private static F12019UDPFormat.PacketHeader header_2019 = new F12019UDPFormat.PacketHeader();
        private static F12019UDPFormat.MarshalZone marshalZone_2019 = new F12019UDPFormat.MarshalZone();
        private static F12019UDPFormat.LapData lapData_2019 = new F12019UDPFormat.LapData();
        private static F12019UDPFormat.ParticipantData participantData_2019 = new F12019UDPFormat.ParticipantData();
        private static F12019UDPFormat.CarSetupData carSetupData_2019 = new F12019UDPFormat.CarSetupData();
        private static F12019UDPFormat.CarTelemetryData carTelemetryData_2019 = new F12019UDPFormat.CarTelemetryData();
        private static F12019UDPFormat.CarStatusData carStatusData_2019 = new F12019UDPFormat.CarStatusData();
        private static F12019UDPFormat.m_48Bytes m_48Bytes_2019 = new F12019UDPFormat.m_48Bytes();

        #endregion
        #region "2020"
        /// <summary>
        /// Scratch output structs for the 2020 layout. Unlike the older years, this set includes
        /// final classification and lobby info, the only packet types that are converted for 2020
        /// alone.
        /// </summary>
        private static F12020UDPFormat.SessionData sessionData_2020 = new F12020UDPFormat.SessionData();
        private static F12020UDPFormat.PacketLapData packetlapData_2020 = new F12020UDPFormat.PacketLapData();
        private static F12020UDPFormat.PacketMotionData packetmotionData_2020 = new F12020UDPFormat.PacketMotionData();
        private static F12020UDPFormat.EventData eventData_2020 = new F12020UDPFormat.EventData();
        private static F12020UDPFormat.PacketParticipantData packetparticipantData_2020 = new F12020UDPFormat.PacketParticipantData();
        private static F12020UDPFormat.PacketCarSetupData packetCarSetupData_2020 = new F12020UDPFormat.PacketCarSetupData();
        private static F12020UDPFormat.PacketCarTelemetryData PacketCarTelemetryData_2020 = new F12020UDPFormat.PacketCarTelemetryData();
        private static F12020UDPFormat.PacketCarStatusData packetCarStatusData_2020 = new F12020UDPFormat.PacketCarStatusData();
        private static F12020UDPFormat.PacketFinalClassificationData packetfinalClassificationData_2020 = new F12020UDPFormat.PacketFinalClassificationData();
        private static F12020UDPFormat.PacketLobbyInfoData packetlobbyInfoData_2020 = new F12020UDPFormat.PacketLobbyInfoData();
        private static F12020UDPFormat.PacketHeader header_2020 = new F12020UDPFormat.PacketHeader();
        private static F12020UDPFormat.MarshalZone marshalZone_2020 = new F12020UDPFormat.MarshalZone();
        /// <summary>
        /// Filled by To_2020_WeatherForecastSample for each of the twenty forecast slots the 2020
        /// session struct receives.
        /// </summary>
        private static F12020UDPFormat.WeatherForecastSample weatherForecastSample_2020 = new F12020UDPFormat.WeatherForecastSample();
        private static F12020UDPFormat.LapData lapData_2020 = new F12020UDPFormat.LapData();
        private static F12020UDPFormat.ParticipantData participantData_2020 = new F12020UDPFormat.ParticipantData();
        private static F12020UDPFormat.CarTelemetryData carTelemetryData_2020 = new F12020UDPFormat.CarTelemetryData();
        private static F12020UDPFormat.CarStatusData carStatusData_2020 = new F12020UDPFormat.CarStatusData();
        private static F12020UDPFormat.FinalClassificationData finalClassificationData_2020 = new F12020UDPFormat.FinalClassificationData();
        private static F12020UDPFormat.LobbyInfoData lobbyInfoData_2020 = new F12020UDPFormat.LobbyInfoData();
        /// <summary>
        /// Target of the byte-level name copy used by both the participant and the lobby converters
        /// for 2020.
        /// </summary>
        private static F12020UDPFormat.m_48Bytes m_48Bytes_2020 = new F12020UDPFormat.m_48Bytes();
        #endregion
        /// <summary>
        /// One best-time record per car slot, indices 0 to 21. It is written only by the
        /// Session_History case and read by the lap data converters of every year, which take all
        /// best-lap and best-sector values from here rather than from the lap packet. An index of
        /// 22 or more throws IndexOutOfRangeException. A reset replaces it with a new zero-filled
        /// array.
        /// </summary>
        private static BestTimes[] bestTimesArray = new BestTimes[22];
        /// <summary>
        /// Header of the previous 2021 datagram, used only to detect a new session. Pass-through
        /// datagrams of older years neither read nor update it.
        /// </summary>
        private static F12021UDPFormat.PacketHeader lastHeader;
        /// <summary>
        /// Recomputed from scratch on every 2021 datagram; when true, the best-time table and all
        /// 2021 caches are rebuilt empty before the body is decoded.
        /// </summary>
        private static bool resetBestLaps = false;
        /// <summary>
        /// Outgoing datagram for each year, prepared for the current call only. Null means
        /// endpoints of that year receive nothing. All three are set back to null at the start of
        /// every call, so a year whose converter does not run for a packet type sends nothing at
        /// all.
        /// </summary>
        static byte[] package_2018;
        static byte[] package_2019;
        static byte[] package_2020;
        /// <summary>
        /// Whether the current endpoint list contains at least one endpoint of that year.
        /// Converters run only when their flag is set, so a year that nobody asks for is never
        /// built.
        /// </summary>
        static bool need_2018 = false;
        static bool need_2019 = false;
        static bool need_2020 = false;
        /// <summary>
        /// Per-car best lap and best sector record, already in the units of the 2020 lap layout:
        /// lap time as float seconds, sector times as milliseconds, lap numbers as bytes. Because
        /// this is a struct stored in an array, an assignment such as
        /// bestTimesArray[i].m_bestLapNum = x changes the array element in place.
        /// </summary>
        struct BestTimes
        {
            /// <summary>
            /// Seconds, derived as lap milliseconds divided by 1000.0; for example, 83456 ms is
            /// stored as 83.456.
            /// </summary>
            public float m_bestLapTime;
            /// <summary>
            /// Lap number of the best lap. It also acts as a change marker: the lap's times are
            /// fetched again only when a history packet reports a different number. It is 0 in a
            /// fresh record.
            /// </summary>
            public byte m_bestLapNum;
            /// <summary>
            /// Sector times of the best lap itself, in milliseconds, taken from that lap's history
            /// entry.
            /// </summary>
            public ushort m_bestLapSector1TimeInMS;
            public ushort m_bestLapSector2TimeInMS;
            public ushort m_bestLapSector3TimeInMS;
            /// <summary>
            /// Best individual sector times. Each can come from a different lap, so each carries
            /// its own lap number and is refreshed independently of the best lap and of the other
            /// two sectors.
            /// </summary>
            public ushort m_bestOverallSector1TimeInMS;
            public byte m_bestOverallSector1LapNum;
            public ushort m_bestOverallSector2TimeInMS;
            public byte m_bestOverallSector2LapNum;
            public ushort m_bestOverallSector3TimeInMS;
            public byte m_bestOverallSector3LapNum;
        }
        /// <summary>
        /// Sends the buffers prepared by F12021_to_Universal. Each endpoint whose Format is exactly
        /// "2018", "2019" or "2020" receives that year's buffer if the buffer is not null; any
        /// other Format string is skipped. It must be called after the buffers for the current
        /// datagram are set, because it reads them from the static fields.
        /// </summary>
        private static void SendPackage(List<SockEndPoint> Converting_SocketList)
        {
            // The outer catch ends the whole loop silently, for example if the list is modified
            // while it is being enumerated. Endpoints not yet reached then get nothing for this
            // datagram.
            try
            {
                foreach (SockEndPoint sockEndPoint in Converting_SocketList)
                {
                    // The comparison is an exact, case-sensitive string match, so a value such as
                    // "2018 " with a trailing space would fall through to the skip branch.
                    if(sockEndPoint.Format == "2018")
                    {
                        // A null buffer means this datagram produced no 2018 output, for example a
                        // Final_Classification packet or a format mismatch on pass-through.
                        if (package_2018 != null)
                        {
                            // Per-endpoint catch: a failing SendTo, for example on a closed socket
                            // or an unreachable address, is ignored so the remaining endpoints are
                            // still served.
                            try
                            {
                                sockEndPoint.sock.SendTo(package_2018, sockEndPoint.IpEndPoint);
                            }
                            catch { }
                        }
                    }
                    else if (sockEndPoint.Format == "2019")
                    {
                        // Every endpoint of one year receives the same byte array, so all 2019
                        // receivers get identical bytes for this datagram.
                        if (package_2019 != null)
                        {
                            try
                            {
                                sockEndPoint.sock.SendTo(package_2019, sockEndPoint.IpEndPoint);
                            }
                            catch { }
                        }
                    }
                    else if (sockEndPoint.Format == "2020")
                    {
                        // The 2020 buffer is the only one ever filled for Final_Classification and
                        // Lobby_Info datagrams, so for those packet types this is the only branch
                        // that sends anything.
                        if (package_2020 != null)
                        {
                            try 
                            {
                                sockEndPoint.sock.SendTo(package_2020, sockEndPoint.IpEndPoint);
                            }
                            catch { }
                        }
                    }
                    else
                    {
                        // Formats other than the three year strings, including "2021", receive
                        // nothing from this method.
                        continue;
                    }

                }
            }
            catch
            {
                return;
            }
        }
        /// <summary>
        /// Entry point for one received datagram. The steps run in a fixed order: reject null or
        /// empty input, clear the per-call buffers, scan which years are wanted, read the header,
        /// pass non-2021 datagrams straight through, detect a session change, then decode by packet
        /// id, convert and send. Exceptions from ByteCaster or from the converters are not caught
        /// here and reach the caller.
        /// </summary>
        public static void F12021_to_Universal(byte[] receiveBytes, List<SockEndPoint> Converting_SocketList)
        {
            // Returns before any state is touched, so the buffers and caches from the previous
            // call stay as they are. No send happens on this path, so stale buffers are never
            // transmitted.
            if(receiveBytes == null || Converting_SocketList == null)
            {
                return;
            }
            // With no endpoints the datagram is not even decoded, so Session_History and
            // Car_Damage packets arriving during that time are lost. Best times therefore only
            // build up from history packets received while at least one endpoint is listed.
            if (Converting_SocketList.Count == 0)
            {
                return;
            }
            // Cleared before anything else so the previous datagram's output can never be sent
            // again. For example, without this a Final_Classification datagram would resend the
            // previous 2018 telemetry buffer to 2018 endpoints.
            package_2018 = null;
            package_2019 = null;
            package_2020 = null;
            need_2018 = false;
            need_2019 = false;
            need_2020 = false;
            // Only the flag scan is guarded. If enumerating the list throws, the datagram is
            // dropped before its header is even read.
            try 
            {
                // The flags are OR-ed across all endpoints, so several or duplicate endpoints of
                // one year still cause exactly one conversion for that year.
                foreach (SockEndPoint sep in Converting_SocketList)
                {
                    if (sep.Format == "2018")
                    {
                        need_2018 = true;
                    }
                    if (sep.Format == "2019")
                    {
                        need_2019 = true;
                    }
                    if (sep.Format == "2020")
                    {
                        need_2020 = true;
                    }

                }
            }
            catch
            {
                return;
            }
            // The format is judged only from m_packetFormat read through the 2021 header layout,
            // whatever the datagram's real version is. The rest of this header is used only on the
            // 2021 path.
            F12021UDPFormat.PacketHeader PacketHeader = ByteCaster.GetStructure<F12021UDPFormat.PacketHeader>(receiveBytes);
            // Datagrams that are not 2021 are forwarded unchanged, and only to endpoints of the
            // same year: a 2019 datagram goes to "2019" endpoints, while 2018 and 2020 endpoints
            // get nothing because their buffers stay null. Unknown format numbers are sent
            // nowhere. The need flags, the caches and lastHeader are not touched on this path.
            if (PacketHeader.m_packetFormat != 2021)
            {
                if (PacketHeader.m_packetFormat == 2018)
                {
                    package_2018 = receiveBytes;
                }
                if (PacketHeader.m_packetFormat == 2019)
                {
                    package_2019 = receiveBytes; 
                }
                if (PacketHeader.m_packetFormat == 2020) 
                {
                    package_2020 = receiveBytes; 
                }
                SendPackage(Converting_SocketList);
                return;
            }
            // Decided afresh for every 2021 datagram from two independent checks against the
            // previous 2021 header; either one alone triggers a reset.
            resetBestLaps = false;
            // A session id different from the previous datagram's marks a new session, whatever
            // the session times are.
            if (PacketHeader.m_sessionUID != lastHeader.m_sessionUID)
            {
                resetBestLaps = true;
            }
            // Detects a restart that keeps the same session id. The time must both go backwards
            // and be below 1. For example, 1520.3 followed by 0.4 resets, but 1520.3 followed by
            // 700.0 does not, because the new time is not below 1.
            if ((PacketHeader.m_sessionTime < lastHeader.m_sessionTime) && (PacketHeader.m_sessionTime < 1f))
            {
                resetBestLaps = true;
            }
            // Discards every best-time record and every cached 2021 packet, so outputs built from
            // earlier packets, such as car status built with cached damage or lap data built with
            // best times, do not carry values over from the previous session.
            if (resetBestLaps)
            {
                bestTimesArray = new BestTimes[22];
                sessionData = new F12021UDPFormat.SessionData();
                packetlapData = new F12021UDPFormat.PacketLapData();
                packetmotionData = new F12021UDPFormat.PacketMotionData();
                eventData = new F12021UDPFormat.EventData();
                packetparticipantData = new F12021UDPFormat.PacketParticipantData();
                packetsetupsData = new F12021UDPFormat.PacketCarSetupData();
                packettelemetryData = new F12021UDPFormat.PacketCarTelemetryData();
                packetstatusData = new F12021UDPFormat.PacketCarStatusData();
                packetCarDamageData = new F12021UDPFormat.PacketCarDamageData();
                packetSessionHistoryData = new F12021UDPFormat.PacketSessionHistoryData();
                packetlobbyInfoData = new F12021UDPFormat.PacketLobbyInfoData();
                packetfinalClassificationData = new F12021UDPFormat.PacketFinalClassificationData();
            }
            // Stored before the body is decoded, so the next datagram is compared with this one
            // even if the decoding or conversion below throws.
            lastHeader = PacketHeader;
            // Packet ids without a case here are neither cached nor sent. The buffers stay null
            // from the start of the call and SendPackage is not called.
            switch (PacketHeader.m_packetId)
            {
                // Every converting case follows the same order: replace the cached 2021 packet,
                // build one buffer per wanted year from that cache, then send. The converters take
                // no parameters and read the cache, so the decode must come first.
                case F12021UDPFormat.PacketType.Motion:
                    {
                        // For motion, the 2020 converter reinterprets the whole packet byte for
                        // byte, while the 2019 and 2018 converters build their packets from
                        // per-car entries and named fields.
                        packetmotionData = ByteCaster.GetStructure<F12021UDPFormat.PacketMotionData>(receiveBytes);
                        if (need_2018) { package_2018 = To_2018_PacketMotionData(); }
                        if (need_2019) { package_2019 = To_2019_PacketMotionData(); }
                        if (need_2020) { package_2020 = To_2020_PacketMotionData(); }
                        SendPackage(Converting_SocketList);
                        break;
                    }
                // The session converters take the header from the cached packet's own m_header,
                // not from the PacketHeader local; both were read from the same bytes.
                case F12021UDPFormat.PacketType.Session:
                    {
                        sessionData = ByteCaster.GetStructure<F12021UDPFormat.SessionData>(receiveBytes);
                        if (need_2018) { package_2018 = To_2018_SessionData(); }
                        if (need_2019) { package_2019 = To_2019_SessionData(); }
                        if (need_2020) { package_2020 = To_2020_SessionData(); }
                        SendPackage(Converting_SocketList);
                        break;
                    }
                // Lap conversion reads bestTimesArray, so the best-lap fields it sends reflect the
                // Session_History datagrams handled so far in this session and are zero for cars
                // with no history yet.
                case F12021UDPFormat.PacketType.Lap_Data:
                    {
                        packetlapData = ByteCaster.GetStructure<F12021UDPFormat.PacketLapData>(receiveBytes);
                        if (need_2018) { package_2018 = To_2018_PacketLapData(); }
                        if (need_2019) { package_2019 = To_2019_PacketLapData(); }
                        if (need_2020) { package_2020 = To_2020_PacketLapData(); }
                        SendPackage(Converting_SocketList);
                        break;
                    }
                // Event datagrams are cached and converted for all three years; the event code and
                // detail fields are carried across without interpretation.
                case F12021UDPFormat.PacketType.Event:
                    {
                        eventData = ByteCaster.GetStructure<F12021UDPFormat.EventData>(receiveBytes);
                        if (need_2018) { package_2018 = To_2018_EventData(); }
                        if (need_2019) { package_2019 = To_2019_EventData(); }
                        if (need_2020) { package_2020 = To_2020_EventData(); }
                        SendPackage(Converting_SocketList);
                        break;
                    }
                // The 2018 and 2019 outputs carry 20 participant slots and 2020 carries 22, so
                // slots 21 and 22 are dropped for the older years.
                case F12021UDPFormat.PacketType.Participants:
                    {
                        packetparticipantData = ByteCaster.GetStructure<F12021UDPFormat.PacketParticipantData>(receiveBytes);
                        if (need_2018) { package_2018 = To_2018_PacketParticipantData(); }
                        if (need_2019) { package_2019 = To_2019_PacketParticipantData(); }
                        if (need_2020) { package_2020 = To_2020_PacketParticipantData(); }
                        SendPackage(Converting_SocketList);
                        break;
                    }
                // For 2020 the whole setup packet is reinterpreted byte for byte; the 2018 and
                // 2019 outputs are built field by field and fold the four tyre pressures into
                // front and rear values.
                case F12021UDPFormat.PacketType.Car_Setups:
                    {
                        packetsetupsData = ByteCaster.GetStructure<F12021UDPFormat.PacketCarSetupData>(receiveBytes);
                        if (need_2018) { package_2018 = To_2018_PacketCarSetupData(); }
                        if (need_2019) { package_2019 = To_2019_PacketCarSetupData(); }
                        if (need_2020) { package_2020 = To_2020_PacketCarSetupData(); }
                        SendPackage(Converting_SocketList);
                        break;
                    }
                // The 2018 telemetry converter rescales throttle, steer and brake, while 2019 and
                // 2020 copy them unchanged.
                case F12021UDPFormat.PacketType.Car_Telemetry:
                    {
                        packettelemetryData = ByteCaster.GetStructure<F12021UDPFormat.PacketCarTelemetryData>(receiveBytes);
                        if (need_2018) { package_2018 = To_2018_PacketCarTelemetryData(); }
                        if (need_2019) { package_2019 = To_2019_PacketCarTelemetryData(); }
                        if (need_2020) { package_2020 = To_2020_PacketCarTelemetryData(); }
                        SendPackage(Converting_SocketList);
                        break;
                    }
                // The car status outputs merge the cached damage packet, so the wear and damage
                // values sent come from the last Car_Damage datagram, which may belong to an
                // earlier frame than this status packet.
                case F12021UDPFormat.PacketType.Car_Status:
                    {
                        packetstatusData = ByteCaster.GetStructure<F12021UDPFormat.PacketCarStatusData>(receiveBytes);
                        if (need_2018) { package_2018 = To_2018_PacketCarStatusData(); }
                        if (need_2019) { package_2019 = To_2019_PacketCarStatusData(); }
                        if (need_2020) { package_2020 = To_2020_PacketCarStatusData(); }
                        SendPackage(Converting_SocketList);
                        break;
                    }
                // Only a 2020 converter exists for this packet type. Endpoints of 2018 and 2019
                // receive nothing for it, because their buffers are still null when SendPackage
                // runs.
                case F12021UDPFormat.PacketType.Final_Classification:
                    {
                        packetfinalClassificationData = ByteCaster.GetStructure<F12021UDPFormat.PacketFinalClassificationData>(receiveBytes);
                        if (need_2020) { package_2020 = To_2020_PacketFinalClassificationData(); }
                        SendPackage(Converting_SocketList);
                        break;
                    }
                // Like final classification, lobby info is converted for 2020 only, so SendPackage
                // delivers it to "2020" endpoints alone.
                case F12021UDPFormat.PacketType.Lobby_Info:
                    {
                        packetlobbyInfoData = ByteCaster.GetStructure<F12021UDPFormat.PacketLobbyInfoData>(receiveBytes);
                        if (need_2020) { package_2020 = To_2020_PacketLobbyInfoData(); }
                        SendPackage(Converting_SocketList);
                        break;
                    }
                // Cached only. No buffer is built and SendPackage is not called, so no endpoint
                // receives anything for this datagram; its values reach receivers later through
                // the car status conversion.
                case F12021UDPFormat.PacketType.Car_Damage:
                    {
                        packetCarDamageData = ByteCaster.GetStructure<F12021UDPFormat.PacketCarDamageData>(receiveBytes);
                        break;
                    }
                // Updates the best-time record of the car named by m_carIdx and sends nothing.
                // Each of the four blocks below compares a stored lap number with the one in the
                // packet and, only when they differ, fetches that lap's entry from the numbered
                // lap history fields.
                case F12021UDPFormat.PacketType.Session_History:
                    {
                        // History datagrams whose session time is below 10 are ignored entirely,
                        // not even cached, so best times start to fill only from that point
                        // onward.
                        if (!(PacketHeader.m_sessionTime < 10))
                        {
                            packetSessionHistoryData = ByteCaster.GetStructure<F12021UDPFormat.PacketSessionHistoryData>(receiveBytes);
                            // m_carIdx must be below 22, or the array access throws and the
                            // exception leaves F12021_to_Universal. Skipping the lookup when the
                            // lap number is unchanged means the stored times are only ever taken
                            // once per best lap.
                            if (bestTimesArray[packetSessionHistoryData.m_carIdx].m_bestLapNum != packetSessionHistoryData.m_bestLapTimeLapNum)
                            {
                                // A fresh local in each of the four blocks; every path through the
                                // following switch assigns it before use.
                                F12021UDPFormat.LapHistoryData lapHistoryData;
                                // Maps lap number N, from 1 to 100, to the field
                                // m_lapHistoryData_N; for example, best lap 3 selects
                                // m_lapHistoryData_3. Any other value, including 0, falls to the
                                // default branch.
                                switch (packetSessionHistoryData.m_bestLapTimeLapNum)
                                {
                                    case 1:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_1;
                                        break;
                                    case 2:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_2;
                                        break;
                                    case 3:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_3;
                                        break;
                                    case 4:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_4;
                                        break;
                                    case 5:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_5;
                                        break;
                                    case 6:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_6;
                                        break;
                                    case 7:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_7;
                                        break;
                                    case 8:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_8;
                                        break;
                                    case 9:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_9;
                                        break;
                                    case 10:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_10;
                                        break;
                                    case 11:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_11;
                                        break;
                                    case 12:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_12;
                                        break;
                                    case 13:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_13;
                                        break;
                                    case 14:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_14;
                                        break;
                                    case 15:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_15;
                                        break;
                                    case 16:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_16;
                                        break;
                                    case 17:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_17;
                                        break;
                                    case 18:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_18;
                                        break;
                                    case 19:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_19;
                                        break;
                                    case 20:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_20;
                                        break;
                                    case 21:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_21;
                                        break;
                                    case 22:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_22;
                                        break;
                                    case 23:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_23;
                                        break;
                                    case 24:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_24;
                                        break;
                                    case 25:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_25;
                                        break;
                                    case 26:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_26;
                                        break;
                                    case 27:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_27;
                                        break;
                                    case 28:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_28;
                                        break;
                                    case 29:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_29;
                                        break;
                                    case 30:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_30;
                                        break;
                                    case 31:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_31;
                                        break;
                                    case 32:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_32;
                                        break;
                                    case 33:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_33;
                                        break;
                                    case 34:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_34;
                                        break;
                                    case 35:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_35;
                                        break;
                                    case 36:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_36;
                                        break;
                                    case 37:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_37;
                                        break;
                                    case 38:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_38;
                                        break;
                                    case 39:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_39;
                                        break;
                                    case 40:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_40;
                                        break;
                                    case 41:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_41;
                                        break;
                                    case 42:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_42;
                                        break;
                                    case 43:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_43;
                                        break;
                                    case 44:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_44;
                                        break;
                                    case 45:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_45;
                                        break;
                                    case 46:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_46;
                                        break;
                                    case 47:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_47;
                                        break;
                                    case 48:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_48;
                                        break;
                                    case 49:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_49;
                                        break;
                                    case 50:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_50;
                                        break;
                                    case 51:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_51;
                                        break;
                                    case 52:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_52;
                                        break;
                                    case 53:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_53;
                                        break;
                                    case 54:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_54;
                                        break;
                                    case 55:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_55;
                                        break;
                                    case 56:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_56;
                                        break;
                                    case 57:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_57;
                                        break;
                                    case 58:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_58;
                                        break;
                                    case 59:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_59;
                                        break;
                                    case 60:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_60;
                                        break;
                                    case 61:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_61;
                                        break;
                                    case 62:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_62;
                                        break;
                                    case 63:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_63;
                                        break;
                                    case 64:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_64;
                                        break;
                                    case 65:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_65;
                                        break;
                                    case 66:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_66;
                                        break;
                                    case 67:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_67;
                                        break;
                                    case 68:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_68;
                                        break;
                                    case 69:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_69;
                                        break;
                                    case 70:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_70;
                                        break;
                                    case 71:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_71;
                                        break;
                                    case 72:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_72;
                                        break;
                                    case 73:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_73;
                                        break;
                                    case 74:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_74;
                                        break;
                                    case 75:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_75;
                                        break;
                                    case 76:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_76;
                                        break;
                                    case 77:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_77;
                                        break;
                                    case 78:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_78;
                                        break;
                                    case 79:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_79;
                                        break;
                                    case 80:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_80;
                                        break;
                                    case 81:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_81;
                                        break;
                                    case 82:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_82;
                                        break;
                                    case 83:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_83;
                                        break;
                                    case 84:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_84;
                                        break;
                                    case 85:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_85;
                                        break;
                                    case 86:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_86;
                                        break;
                                    case 87:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_87;
                                        break;
                                    case 88:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_88;
                                        break;
                                    case 89:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_89;
                                        break;
                                    case 90:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_90;
                                        break;
                                    case 91:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_91;
                                        break;
                                    case 92:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_92;
                                        break;
                                    case 93:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_93;
                                        break;
                                    case 94:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_94;
                                        break;
                                    case 95:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_95;
                                        break;
                                    case 96:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_96;
                                        break;
                                    case 97:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_97;
                                        break;
                                    case 98:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_98;
                                        break;
                                    case 99:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_99;
                                        break;
                                    case 100:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_100;
                                        break;
                                    // A lap number outside 1 to 100 gives an entry with default
                                    // values, so zero times are stored. The lap number itself is
                                    // still recorded below, so those zeros remain until the packet
                                    // reports a different best lap.
                                    default:
                                        lapHistoryData = new F12021UDPFormat.LapHistoryData();
                                        break;
                                }
                                // Recording the new lap number makes the next history packet for
                                // this car skip the lookup unless its best lap changes.
                                bestTimesArray[packetSessionHistoryData.m_carIdx].m_bestLapNum = packetSessionHistoryData.m_bestLapTimeLapNum;
                                // Milliseconds to float seconds through a double division: 83456 /
                                // 1000.0 is 83.456, which Convert.ToSingle then narrows to float.
                                bestTimesArray[packetSessionHistoryData.m_carIdx].m_bestLapTime = Convert.ToSingle(lapHistoryData.m_lapTimeInMS / 1000.0);
                                // The three sector times of the best lap stay in milliseconds, the
                                // unit the 2020 lap layout uses for them.
                                bestTimesArray[packetSessionHistoryData.m_carIdx].m_bestLapSector1TimeInMS = lapHistoryData.m_sector1TimeInMS;
                                bestTimesArray[packetSessionHistoryData.m_carIdx].m_bestLapSector2TimeInMS = lapHistoryData.m_sector2TimeInMS;
                                bestTimesArray[packetSessionHistoryData.m_carIdx].m_bestLapSector3TimeInMS = lapHistoryData.m_sector3TimeInMS;
                            }

                            // The best sector 1 may come from a different lap than the best lap,
                            // so it has its own lap number, its own lookup and its own change
                            // check. Only the sector 1 time of that lap is taken.
                            if (bestTimesArray[packetSessionHistoryData.m_carIdx].m_bestOverallSector1LapNum != packetSessionHistoryData.m_bestSector1LapNum)
                            {

                                F12021UDPFormat.LapHistoryData lapHistoryData;
                                // Same lap-number-to-field mapping as for the best lap, keyed on
                                // m_bestSector1LapNum.
                                switch (packetSessionHistoryData.m_bestSector1LapNum)
                                {
                                    case 1:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_1;
                                        break;
                                    case 2:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_2;
                                        break;
                                    case 3:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_3;
                                        break;
                                    case 4:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_4;
                                        break;
                                    case 5:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_5;
                                        break;
                                    case 6:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_6;
                                        break;
                                    case 7:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_7;
                                        break;
                                    case 8:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_8;
                                        break;
                                    case 9:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_9;
                                        break;
                                    case 10:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_10;
                                        break;
                                    case 11:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_11;
                                        break;
                                    case 12:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_12;
                                        break;
                                    case 13:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_13;
                                        break;
                                    case 14:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_14;
                                        break;
                                    case 15:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_15;
                                        break;
                                    case 16:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_16;
                                        break;
                                    case 17:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_17;
                                        break;
                                    case 18:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_18;
                                        break;
                                    case 19:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_19;
                                        break;
                                    case 20:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_20;
                                        break;
                                    case 21:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_21;
                                        break;
                                    case 22:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_22;
                                        break;
                                    case 23:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_23;
                                        break;
                                    case 24:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_24;
                                        break;
                                    case 25:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_25;
                                        break;
                                    case 26:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_26;
                                        break;
                                    case 27:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_27;
                                        break;
                                    case 28:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_28;
                                        break;
                                    case 29:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_29;
                                        break;
                                    case 30:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_30;
                                        break;
                                    case 31:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_31;
                                        break;
                                    case 32:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_32;
                                        break;
                                    case 33:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_33;
                                        break;
                                    case 34:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_34;
                                        break;
                                    case 35:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_35;
                                        break;
                                    case 36:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_36;
                                        break;
                                    case 37:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_37;
                                        break;
                                    case 38:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_38;
                                        break;
                                    case 39:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_39;
                                        break;
                                    case 40:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_40;
                                        break;
                                    case 41:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_41;
                                        break;
                                    case 42:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_42;
                                        break;
                                    case 43:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_43;
                                        break;
                                    case 44:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_44;
                                        break;
                                    case 45:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_45;
                                        break;
                                    case 46:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_46;
                                        break;
                                    case 47:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_47;
                                        break;
                                    case 48:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_48;
                                        break;
                                    case 49:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_49;
                                        break;
                                    case 50:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_50;
                                        break;
                                    case 51:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_51;
                                        break;
                                    case 52:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_52;
                                        break;
                                    case 53:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_53;
                                        break;
                                    case 54:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_54;
                                        break;
                                    case 55:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_55;
                                        break;
                                    case 56:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_56;
                                        break;
                                    case 57:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_57;
                                        break;
                                    case 58:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_58;
                                        break;
                                    case 59:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_59;
                                        break;
                                    case 60:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_60;
                                        break;
                                    case 61:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_61;
                                        break;
                                    case 62:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_62;
                                        break;
                                    case 63:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_63;
                                        break;
                                    case 64:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_64;
                                        break;
                                    case 65:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_65;
                                        break;
                                    case 66:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_66;
                                        break;
                                    case 67:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_67;
                                        break;
                                    case 68:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_68;
                                        break;
                                    case 69:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_69;
                                        break;
                                    case 70:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_70;
                                        break;
                                    case 71:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_71;
                                        break;
                                    case 72:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_72;
                                        break;
                                    case 73:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_73;
                                        break;
                                    case 74:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_74;
                                        break;
                                    case 75:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_75;
                                        break;
                                    case 76:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_76;
                                        break;
                                    case 77:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_77;
                                        break;
                                    case 78:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_78;
                                        break;
                                    case 79:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_79;
                                        break;
                                    case 80:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_80;
                                        break;
                                    case 81:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_81;
                                        break;
                                    case 82:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_82;
                                        break;
                                    case 83:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_83;
                                        break;
                                    case 84:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_84;
                                        break;
                                    case 85:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_85;
                                        break;
                                    case 86:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_86;
                                        break;
                                    case 87:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_87;
                                        break;
                                    case 88:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_88;
                                        break;
                                    case 89:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_89;
                                        break;
                                    case 90:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_90;
                                        break;
                                    case 91:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_91;
                                        break;
                                    case 92:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_92;
                                        break;
                                    case 93:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_93;
                                        break;
                                    case 94:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_94;
                                        break;
                                    case 95:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_95;
                                        break;
                                    case 96:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_96;
                                        break;
                                    case 97:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_97;
                                        break;
                                    case 98:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_98;
                                        break;
                                    case 99:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_99;
                                        break;
                                    case 100:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_100;
                                        break;
                                    // An out-of-range sector 1 lap number gives a sector time of
                                    // zero, which stays until the packet reports another lap
                                    // number.
                                    default:
                                        lapHistoryData = new F12021UDPFormat.LapHistoryData();
                                        break;

                                }
                                // Stores the lap number and that lap's sector 1 time together, so
                                // the pair always refers to the same lap.
                                bestTimesArray[packetSessionHistoryData.m_carIdx].m_bestOverallSector1LapNum = packetSessionHistoryData.m_bestSector1LapNum;
                                bestTimesArray[packetSessionHistoryData.m_carIdx].m_bestOverallSector1TimeInMS = lapHistoryData.m_sector1TimeInMS;
                            }
                            // Best sector 2 is tracked the same way, independently of the best lap
                            // and of sector 1.
                            if (bestTimesArray[packetSessionHistoryData.m_carIdx].m_bestOverallSector2LapNum != packetSessionHistoryData.m_bestSector2LapNum)
                            {
                                F12021UDPFormat.LapHistoryData lapHistoryData;

                                // Keyed on m_bestSector2LapNum, with the same 1 to 100 range.
                                switch (packetSessionHistoryData.m_bestSector2LapNum)
                                {
                                    case 1:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_1;
                                        break;
                                    case 2:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_2;
                                        break;
                                    case 3:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_3;
                                        break;
                                    case 4:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_4;
                                        break;
                                    case 5:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_5;
                                        break;
                                    case 6:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_6;
                                        break;
                                    case 7:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_7;
                                        break;
                                    case 8:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_8;
                                        break;
                                    case 9:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_9;
                                        break;
                                    case 10:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_10;
                                        break;
                                    case 11:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_11;
                                        break;
                                    case 12:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_12;
                                        break;
                                    case 13:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_13;
                                        break;
                                    case 14:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_14;
                                        break;
                                    case 15:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_15;
                                        break;
                                    case 16:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_16;
                                        break;
                                    case 17:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_17;
                                        break;
                                    case 18:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_18;
                                        break;
                                    case 19:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_19;
                                        break;
                                    case 20:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_20;
                                        break;
                                    case 21:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_21;
                                        break;
                                    case 22:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_22;
                                        break;
                                    case 23:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_23;
                                        break;
                                    case 24:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_24;
                                        break;
                                    case 25:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_25;
                                        break;
                                    case 26:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_26;
                                        break;
                                    case 27:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_27;
                                        break;
                                    case 28:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_28;
                                        break;
                                    case 29:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_29;
                                        break;
                                    case 30:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_30;
                                        break;
                                    case 31:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_31;
                                        break;
                                    case 32:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_32;
                                        break;
                                    case 33:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_33;
                                        break;
                                    case 34:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_34;
                                        break;
                                    case 35:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_35;
                                        break;
                                    case 36:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_36;
                                        break;
                                    case 37:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_37;
                                        break;
                                    case 38:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_38;
                                        break;
                                    case 39:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_39;
                                        break;
                                    case 40:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_40;
                                        break;
                                    case 41:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_41;
                                        break;
                                    case 42:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_42;
                                        break;
                                    case 43:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_43;
                                        break;
                                    case 44:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_44;
                                        break;
                                    case 45:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_45;
                                        break;
                                    case 46:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_46;
                                        break;
                                    case 47:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_47;
                                        break;
                                    case 48:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_48;
                                        break;
                                    case 49:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_49;
                                        break;
                                    case 50:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_50;
                                        break;
                                    case 51:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_51;
                                        break;
                                    case 52:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_52;
                                        break;
                                    case 53:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_53;
                                        break;
                                    case 54:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_54;
                                        break;
                                    case 55:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_55;
                                        break;
                                    case 56:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_56;
                                        break;
                                    case 57:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_57;
                                        break;
                                    case 58:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_58;
                                        break;
                                    case 59:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_59;
                                        break;
                                    case 60:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_60;
                                        break;
                                    case 61:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_61;
                                        break;
                                    case 62:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_62;
                                        break;
                                    case 63:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_63;
                                        break;
                                    case 64:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_64;
                                        break;
                                    case 65:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_65;
                                        break;
                                    case 66:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_66;
                                        break;
                                    case 67:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_67;
                                        break;
                                    case 68:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_68;
                                        break;
                                    case 69:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_69;
                                        break;
                                    case 70:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_70;
                                        break;
                                    case 71:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_71;
                                        break;
                                    case 72:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_72;
                                        break;
                                    case 73:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_73;
                                        break;
                                    case 74:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_74;
                                        break;
                                    case 75:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_75;
                                        break;
                                    case 76:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_76;
                                        break;
                                    case 77:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_77;
                                        break;
                                    case 78:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_78;
                                        break;
                                    case 79:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_79;
                                        break;
                                    case 80:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_80;
                                        break;
                                    case 81:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_81;
                                        break;
                                    case 82:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_82;
                                        break;
                                    case 83:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_83;
                                        break;
                                    case 84:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_84;
                                        break;
                                    case 85:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_85;
                                        break;
                                    case 86:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_86;
                                        break;
                                    case 87:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_87;
                                        break;
                                    case 88:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_88;
                                        break;
                                    case 89:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_89;
                                        break;
                                    case 90:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_90;
                                        break;
                                    case 91:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_91;
                                        break;
                                    case 92:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_92;
                                        break;
                                    case 93:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_93;
                                        break;
                                    case 94:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_94;
                                        break;
                                    case 95:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_95;
                                        break;
                                    case 96:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_96;
                                        break;
                                    case 97:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_97;
                                        break;
                                    case 98:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_98;
                                        break;
                                    case 99:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_99;
                                        break;
                                    case 100:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_100;
                                        break;
                                    // Out-of-range values again produce a zero sector time.
                                    default:
                                        lapHistoryData = new F12021UDPFormat.LapHistoryData();
                                        break;

                                }
                                // Only the sector 2 time of the selected lap is kept; its other
                                // times are ignored.
                                bestTimesArray[packetSessionHistoryData.m_carIdx].m_bestOverallSector2LapNum = packetSessionHistoryData.m_bestSector2LapNum;
                                bestTimesArray[packetSessionHistoryData.m_carIdx].m_bestOverallSector2TimeInMS = lapHistoryData.m_sector2TimeInMS;
                            }
                            // Best sector 3 is tracked the same way as sectors 1 and 2.
                            if (bestTimesArray[packetSessionHistoryData.m_carIdx].m_bestOverallSector3LapNum != packetSessionHistoryData.m_bestSector3LapNum)
                            {
                                F12021UDPFormat.LapHistoryData lapHistoryData;

                                // Keyed on m_bestSector3LapNum.
                                switch (packetSessionHistoryData.m_bestSector3LapNum)
                                {
                                    case 1:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_1;
                                        break;
                                    case 2:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_2;
                                        break;
                                    case 3:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_3;
                                        break;
                                    case 4:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_4;
                                        break;
                                    case 5:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_5;
                                        break;
                                    case 6:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_6;
                                        break;
                                    case 7:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_7;
                                        break;
                                    case 8:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_8;
                                        break;
                                    case 9:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_9;
                                        break;
                                    case 10:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_10;
                                        break;
                                    case 11:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_11;
                                        break;
                                    case 12:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_12;
                                        break;
                                    case 13:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_13;
                                        break;
                                    case 14:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_14;
                                        break;
                                    case 15:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_15;
                                        break;
                                    case 16:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_16;
                                        break;
                                    case 17:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_17;
                                        break;
                                    case 18:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_18;
                                        break;
                                    case 19:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_19;
                                        break;
                                    case 20:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_20;
                                        break;
                                    case 21:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_21;
                                        break;
                                    case 22:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_22;
                                        break;
                                    case 23:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_23;
                                        break;
                                    case 24:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_24;
                                        break;
                                    case 25:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_25;
                                        break;
                                    case 26:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_26;
                                        break;
                                    case 27:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_27;
                                        break;
                                    case 28:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_28;
                                        break;
                                    case 29:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_29;
                                        break;
                                    case 30:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_30;
                                        break;
                                    case 31:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_31;
                                        break;
                                    case 32:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_32;
                                        break;
                                    case 33:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_33;
                                        break;
                                    case 34:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_34;
                                        break;
                                    case 35:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_35;
                                        break;
                                    case 36:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_36;
                                        break;
                                    case 37:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_37;
                                        break;
                                    case 38:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_38;
                                        break;
                                    case 39:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_39;
                                        break;
                                    case 40:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_40;
                                        break;
                                    case 41:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_41;
                                        break;
                                    case 42:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_42;
                                        break;
                                    case 43:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_43;
                                        break;
                                    case 44:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_44;
                                        break;
                                    case 45:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_45;
                                        break;
                                    case 46:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_46;
                                        break;
                                    case 47:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_47;
                                        break;
                                    case 48:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_48;
                                        break;
                                    case 49:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_49;
                                        break;
                                    case 50:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_50;
                                        break;
                                    case 51:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_51;
                                        break;
                                    case 52:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_52;
                                        break;
                                    case 53:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_53;
                                        break;
                                    case 54:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_54;
                                        break;
                                    case 55:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_55;
                                        break;
                                    case 56:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_56;
                                        break;
                                    case 57:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_57;
                                        break;
                                    case 58:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_58;
                                        break;
                                    case 59:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_59;
                                        break;
                                    case 60:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_60;
                                        break;
                                    case 61:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_61;
                                        break;
                                    case 62:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_62;
                                        break;
                                    case 63:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_63;
                                        break;
                                    case 64:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_64;
                                        break;
                                    case 65:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_65;
                                        break;
                                    case 66:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_66;
                                        break;
                                    case 67:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_67;
                                        break;
                                    case 68:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_68;
                                        break;
                                    case 69:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_69;
                                        break;
                                    case 70:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_70;
                                        break;
                                    case 71:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_71;
                                        break;
                                    case 72:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_72;
                                        break;
                                    case 73:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_73;
                                        break;
                                    case 74:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_74;
                                        break;
                                    case 75:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_75;
                                        break;
                                    case 76:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_76;
                                        break;
                                    case 77:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_77;
                                        break;
                                    case 78:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_78;
                                        break;
                                    case 79:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_79;
                                        break;
                                    case 80:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_80;
                                        break;
                                    case 81:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_81;
                                        break;
                                    case 82:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_82;
                                        break;
                                    case 83:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_83;
                                        break;
                                    case 84:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_84;
                                        break;
                                    case 85:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_85;
                                        break;
                                    case 86:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_86;
                                        break;
                                    case 87:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_87;
                                        break;
                                    case 88:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_88;
                                        break;
                                    case 89:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_89;
                                        break;
                                    case 90:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_90;
                                        break;
                                    case 91:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_91;
                                        break;
                                    case 92:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_92;
                                        break;
                                    case 93:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_93;
                                        break;
                                    case 94:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_94;
                                        break;
                                    case 95:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_95;
                                        break;
                                    case 96:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_96;
                                        break;
                                    case 97:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_97;
                                        break;
                                    case 98:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_98;
                                        break;
                                    case 99:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_99;
                                        break;
                                    case 100:
                                        lapHistoryData = packetSessionHistoryData.m_lapHistoryData_100;
                                        break;
                                    // Out-of-range values produce a zero sector 3 time.
                                    default:
                                        lapHistoryData = new F12021UDPFormat.LapHistoryData();
                                        break;

                                }
                                // After this block all four records for the car are current. The
                                // next Lap_Data datagram copies them into every year's lap
                                // entries.
                                bestTimesArray[packetSessionHistoryData.m_carIdx].m_bestOverallSector3LapNum = packetSessionHistoryData.m_bestSector3LapNum;
                                bestTimesArray[packetSessionHistoryData.m_carIdx].m_bestOverallSector3TimeInMS = lapHistoryData.m_sector3TimeInMS;
                            }
                        }
                        break;
                    }
            }



        }
        #region "2020"
        /// <summary>
        /// Builds a 2020 header from a 2021 header. The format is forced to 2020, the packet id is
        /// converted by numeric value between the two enums, and all other fields are copied. It
        /// writes into the shared header_2020 and returns it.
        /// </summary>
        private static F12020UDPFormat.PacketHeader To_Header_2020(F12021UDPFormat.PacketHeader PacketHeader)
        {
            header_2020.m_packetFormat = 2020;
            header_2020.m_gameMajorVersion = PacketHeader.m_gameMajorVersion;
            header_2020.m_gameMinorVersion = PacketHeader.m_gameMinorVersion;
            header_2020.m_packetVersion = PacketHeader.m_packetVersion;
            // The cast keeps the number, so a 2021 packet id is sent as the 2020 id with the same
            // value.
            header_2020.m_packetId = (F12020UDPFormat.PacketType)PacketHeader.m_packetId;
            header_2020.m_sessionUID = PacketHeader.m_sessionUID;
            header_2020.m_sessionTime = PacketHeader.m_sessionTime;
            header_2020.m_frameIdentifier = PacketHeader.m_frameIdentifier;
            header_2020.m_playerCarIndex = PacketHeader.m_playerCarIndex;
            return header_2020;
        }
        /// <summary>
        /// Byte-level reinterpretation: serializes the 2021 struct and reads those bytes back as
        /// the 2020 struct, so fields line up by position, not by name.
        /// </summary>
        private static F12020UDPFormat.CarMotionData To_2020_CarMotionData(F12021UDPFormat.CarMotionData CarMotionData)
        {
            F12020UDPFormat.CarMotionData carMotionData_2020;
            carMotionData_2020 = ByteCaster.GetStructure<F12020UDPFormat.CarMotionData>(ByteCaster.GetBytes<F12021UDPFormat.CarMotionData>(CarMotionData));
            return carMotionData_2020;
        }
        /// <summary>
        /// Converts the whole cached motion packet by byte reinterpretation instead of field by
        /// field, then patches only the format field. Every other header byte, including the packet
        /// id, keeps the 2021 value at that position.
        /// </summary>
        private static byte[] To_2020_PacketMotionData()
        {
            packetmotionData_2020 = ByteCaster.GetStructure<F12020UDPFormat.PacketMotionData>(ByteCaster.GetBytes<F12021UDPFormat.PacketMotionData>(packetmotionData));
            // Without this patch the receiver would read 2021 in the format field of a 2020
            // datagram.
            packetmotionData_2020.m_header.m_packetFormat = 2020;
            return ByteCaster.GetBytes<F12020UDPFormat.PacketMotionData>(packetmotionData_2020);
        }
        /// <summary>
        /// Copies the five forecast fields by name into the shared 2020 sample and returns it.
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
        /// A marshal zone carries only its start and flag, copied by name.
        /// </summary>
        private static F12020UDPFormat.MarshalZone To_2020_MarshalZone(F12021UDPFormat.MarshalZone marshalZone)
        {
            marshalZone_2020.m_zoneStart = marshalZone.m_zoneStart;
            marshalZone_2020.m_zoneFlag = marshalZone.m_zoneFlag;
            return marshalZone_2020;
        }
        /// <summary>
        /// Builds the 2020 session datagram from the cached 2021 session packet. Scalar fields are
        /// copied by name; total laps and session type have special mappings; all 21 marshal zones
        /// and the first 20 weather forecast slots are converted element by element.
        /// </summary>
        private static byte[] To_2020_SessionData()
        {
            sessionData_2020.m_header = To_Header_2020(sessionData.m_header);
            sessionData_2020.m_weather = sessionData.m_weather;
            sessionData_2020.m_trackTemperature = sessionData.m_trackTemperature;
            sessionData_2020.m_airTemperature = sessionData.m_airTemperature;
            // A total of 200 laps is replaced by 79 before sending; every other count is copied as
            // it is.
            if (sessionData.m_totalLaps == 200)
            {
                sessionData_2020.m_totalLaps = 79;
            }
            else
            {
                sessionData_2020.m_totalLaps = sessionData.m_totalLaps;
            }
            sessionData_2020.m_trackLength = sessionData.m_trackLength;
            // TT is mapped to the 2020 TT member by name and Race_3 to the 2020 Race_2 member.
            // Every other type is cast by its number, so a 2021 type with value 5 becomes the 2020
            // type with value 5.
            if (sessionData.m_sessionType == F12021UDPFormat.SessionType.TT)
            {
                sessionData_2020.m_sessionType = F12020UDPFormat.SessionType.TT;
            }
            else if (sessionData.m_sessionType == F12021UDPFormat.SessionType.Race_3)
            {
                sessionData_2020.m_sessionType = F12020UDPFormat.SessionType.Race_2;
            }
            else
            {
                sessionData_2020.m_sessionType = (F12020UDPFormat.SessionType)sessionData.m_sessionType;
            }
            sessionData_2020.m_trackId = sessionData.m_trackId;
            sessionData_2020.m_formula = sessionData.m_formula;
            sessionData_2020.m_sessionTimeLeft = sessionData.m_sessionTimeLeft;
            sessionData_2020.m_sessionDuration = sessionData.m_sessionDuration;
            sessionData_2020.m_pitSpeedLimit = sessionData.m_pitSpeedLimit;
            sessionData_2020.m_gamePaused = sessionData.m_gamePaused;
            sessionData_2020.m_isSpectating = sessionData.m_isSpectating;
            sessionData_2020.m_spectatorCarIndex = sessionData.m_spectatorCarIndex;
            sessionData_2020.m_sliProNativeSupport = sessionData.m_sliProNativeSupport;
            // The zone count is copied unchanged, and all 21 zone slots are converted whether or
            // not they are in use.
            sessionData_2020.m_numMarshalZones = sessionData.m_numMarshalZones;
            sessionData_2020.m_marshalZones1 = To_2020_MarshalZone(sessionData.m_marshalZones1);
            sessionData_2020.m_marshalZones2 = To_2020_MarshalZone(sessionData.m_marshalZones2);
            sessionData_2020.m_marshalZones3 = To_2020_MarshalZone(sessionData.m_marshalZones3);
            sessionData_2020.m_marshalZones4 = To_2020_MarshalZone(sessionData.m_marshalZones4);
            sessionData_2020.m_marshalZones5 = To_2020_MarshalZone(sessionData.m_marshalZones5);
            sessionData_2020.m_marshalZones6 = To_2020_MarshalZone(sessionData.m_marshalZones6);
            sessionData_2020.m_marshalZones7 = To_2020_MarshalZone(sessionData.m_marshalZones7);
            sessionData_2020.m_marshalZones8 = To_2020_MarshalZone(sessionData.m_marshalZones8);
            sessionData_2020.m_marshalZones9 = To_2020_MarshalZone(sessionData.m_marshalZones9);
            sessionData_2020.m_marshalZones10 = To_2020_MarshalZone(sessionData.m_marshalZones10);
            sessionData_2020.m_marshalZones11 = To_2020_MarshalZone(sessionData.m_marshalZones11);
            sessionData_2020.m_marshalZones12 = To_2020_MarshalZone(sessionData.m_marshalZones12);
            sessionData_2020.m_marshalZones13 = To_2020_MarshalZone(sessionData.m_marshalZones13);
            sessionData_2020.m_marshalZones14 = To_2020_MarshalZone(sessionData.m_marshalZones14);
            sessionData_2020.m_marshalZones15 = To_2020_MarshalZone(sessionData.m_marshalZones15);
            sessionData_2020.m_marshalZones16 = To_2020_MarshalZone(sessionData.m_marshalZones16);
            sessionData_2020.m_marshalZones17 = To_2020_MarshalZone(sessionData.m_marshalZones17);
            sessionData_2020.m_marshalZones18 = To_2020_MarshalZone(sessionData.m_marshalZones18);
            sessionData_2020.m_marshalZones19 = To_2020_MarshalZone(sessionData.m_marshalZones19);
            sessionData_2020.m_marshalZones20 = To_2020_MarshalZone(sessionData.m_marshalZones20);
            sessionData_2020.m_marshalZones21 = To_2020_MarshalZone(sessionData.m_marshalZones21);
            sessionData_2020.m_safetyCarStatus = sessionData.m_safetyCarStatus;
            sessionData_2020.m_networkGame = sessionData.m_networkGame;
            // Capped at 20 because only forecast slots 1 to 20 are copied into the 2020 struct.
            // For example, 34 samples are reported as 20 and the remaining samples are dropped,
            // which keeps the count consistent with the slots sent.
            if (sessionData.m_numWeatherForecastSamples > 20)
            {
                sessionData_2020.m_numWeatherForecastSamples = 20;
            }
            else
            {
                sessionData_2020.m_numWeatherForecastSamples = sessionData.m_numWeatherForecastSamples;
            }

            // Slots above 20 in the 2021 packet are not read at all.
            sessionData_2020.m_weatherForecastSamples_1 = To_2020_WeatherForecastSample(sessionData.m_weatherForecastSamples_1);
            sessionData_2020.m_weatherForecastSamples_2 = To_2020_WeatherForecastSample(sessionData.m_weatherForecastSamples_2);
            sessionData_2020.m_weatherForecastSamples_3 = To_2020_WeatherForecastSample(sessionData.m_weatherForecastSamples_3);
            sessionData_2020.m_weatherForecastSamples_4 = To_2020_WeatherForecastSample(sessionData.m_weatherForecastSamples_4);
            sessionData_2020.m_weatherForecastSamples_5 = To_2020_WeatherForecastSample(sessionData.m_weatherForecastSamples_5);
            sessionData_2020.m_weatherForecastSamples_6 = To_2020_WeatherForecastSample(sessionData.m_weatherForecastSamples_6);
            sessionData_2020.m_weatherForecastSamples_7 = To_2020_WeatherForecastSample(sessionData.m_weatherForecastSamples_7);
            sessionData_2020.m_weatherForecastSamples_8 = To_2020_WeatherForecastSample(sessionData.m_weatherForecastSamples_8);
            sessionData_2020.m_weatherForecastSamples_9 = To_2020_WeatherForecastSample(sessionData.m_weatherForecastSamples_9);
            sessionData_2020.m_weatherForecastSamples_10 = To_2020_WeatherForecastSample(sessionData.m_weatherForecastSamples_10);
            sessionData_2020.m_weatherForecastSamples_11 = To_2020_WeatherForecastSample(sessionData.m_weatherForecastSamples_11);
            sessionData_2020.m_weatherForecastSamples_12 = To_2020_WeatherForecastSample(sessionData.m_weatherForecastSamples_12);
            sessionData_2020.m_weatherForecastSamples_13 = To_2020_WeatherForecastSample(sessionData.m_weatherForecastSamples_13);
            sessionData_2020.m_weatherForecastSamples_14 = To_2020_WeatherForecastSample(sessionData.m_weatherForecastSamples_14);
            sessionData_2020.m_weatherForecastSamples_15 = To_2020_WeatherForecastSample(sessionData.m_weatherForecastSamples_15);
            sessionData_2020.m_weatherForecastSamples_16 = To_2020_WeatherForecastSample(sessionData.m_weatherForecastSamples_16);
            sessionData_2020.m_weatherForecastSamples_17 = To_2020_WeatherForecastSample(sessionData.m_weatherForecastSamples_17);
            sessionData_2020.m_weatherForecastSamples_18 = To_2020_WeatherForecastSample(sessionData.m_weatherForecastSamples_18);
            sessionData_2020.m_weatherForecastSamples_19 = To_2020_WeatherForecastSample(sessionData.m_weatherForecastSamples_19);
            sessionData_2020.m_weatherForecastSamples_20 = To_2020_WeatherForecastSample(sessionData.m_weatherForecastSamples_20);
            // Serializes the shared scratch struct; fields this method did not assign keep
            // whatever value they already held.
            return ByteCaster.GetBytes<F12020UDPFormat.SessionData>(sessionData_2020);


        }
        /// <summary>
        /// Builds one car's 2020 lap entry. Current and last lap times turn from milliseconds into
        /// float seconds, sector times stay in milliseconds, and every best-lap and best-sector
        /// value comes from bestTimesArray[driveridx]. driveridx is the car's slot, from 0 to 21.
        /// </summary>
        private static F12020UDPFormat.LapData To_2020_LapData(F12021UDPFormat.LapData LapData, int driveridx)
        {
            // For example, 92345 ms becomes 92.345.
            lapData_2020.m_lastLapTime = Convert.ToSingle(LapData.m_lastLapTimeInMS / 1000.0);
            lapData_2020.m_currentLapTime = Convert.ToSingle(LapData.m_currentLapTimeInMS / 1000.0);
            // Current-lap sector times stay in milliseconds here; the 2019 and 2018 converters
            // convert them to seconds instead.
            lapData_2020.m_sector1TimeInMS = LapData.m_sector1TimeInMS;
            lapData_2020.m_sector2TimeInMS = LapData.m_sector2TimeInMS;
            // These values are zero until a Session_History datagram for this car has been handled
            // since the last reset.
            lapData_2020.m_bestLapTime = bestTimesArray[driveridx].m_bestLapTime;
            lapData_2020.m_bestLapNum = bestTimesArray[driveridx].m_bestLapNum;
            lapData_2020.m_bestLapSector1TimeInMS = bestTimesArray[driveridx].m_bestLapSector1TimeInMS;
            lapData_2020.m_bestLapSector2TimeInMS = bestTimesArray[driveridx].m_bestLapSector2TimeInMS;
            lapData_2020.m_bestLapSector3TimeInMS = bestTimesArray[driveridx].m_bestLapSector3TimeInMS;
            lapData_2020.m_bestOverallSector1TimeInMS = bestTimesArray[driveridx].m_bestOverallSector1TimeInMS;
            lapData_2020.m_bestOverallSector1LapNum = bestTimesArray[driveridx].m_bestOverallSector1LapNum;
            lapData_2020.m_bestOverallSector2TimeInMS = bestTimesArray[driveridx].m_bestOverallSector2TimeInMS;
            lapData_2020.m_bestOverallSector2LapNum = bestTimesArray[driveridx].m_bestOverallSector2LapNum;
            lapData_2020.m_bestOverallSector3TimeInMS = bestTimesArray[driveridx].m_bestOverallSector3TimeInMS;
            lapData_2020.m_bestOverallSector3LapNum = bestTimesArray[driveridx].m_bestOverallSector3LapNum;
            // The remaining position, distance and status fields are copied by name with no unit
            // change.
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
        /// <summary>
        /// Converts all 22 car slots. Packet field N is paired with bestTimesArray[N - 1], so the
        /// numbered field and the index passed must stay in step.
        /// </summary>
        private static byte[] To_2020_PacketLapData()
        {

            packetlapData_2020.m_header = To_Header_2020(packetlapData.m_header);
            packetlapData_2020.m_lapData1 = To_2020_LapData(packetlapData.m_lapData1, 0);
            packetlapData_2020.m_lapData2 = To_2020_LapData(packetlapData.m_lapData2, 1);
            packetlapData_2020.m_lapData3 = To_2020_LapData(packetlapData.m_lapData3, 2);
            packetlapData_2020.m_lapData4 = To_2020_LapData(packetlapData.m_lapData4, 3);
            packetlapData_2020.m_lapData5 = To_2020_LapData(packetlapData.m_lapData5, 4);
            packetlapData_2020.m_lapData6 = To_2020_LapData(packetlapData.m_lapData6, 5);
            packetlapData_2020.m_lapData7 = To_2020_LapData(packetlapData.m_lapData7, 6);
            packetlapData_2020.m_lapData8 = To_2020_LapData(packetlapData.m_lapData8, 7);
            packetlapData_2020.m_lapData9 = To_2020_LapData(packetlapData.m_lapData9, 8);
            packetlapData_2020.m_lapData10 = To_2020_LapData(packetlapData.m_lapData10, 9);
            packetlapData_2020.m_lapData11 = To_2020_LapData(packetlapData.m_lapData11, 10);
            packetlapData_2020.m_lapData12 = To_2020_LapData(packetlapData.m_lapData12, 11);
            packetlapData_2020.m_lapData13 = To_2020_LapData(packetlapData.m_lapData13, 12);
            packetlapData_2020.m_lapData14 = To_2020_LapData(packetlapData.m_lapData14, 13);
            packetlapData_2020.m_lapData15 = To_2020_LapData(packetlapData.m_lapData15, 14);
            packetlapData_2020.m_lapData16 = To_2020_LapData(packetlapData.m_lapData16, 15);
            packetlapData_2020.m_lapData17 = To_2020_LapData(packetlapData.m_lapData17, 16);
            packetlapData_2020.m_lapData18 = To_2020_LapData(packetlapData.m_lapData18, 17);
            packetlapData_2020.m_lapData19 = To_2020_LapData(packetlapData.m_lapData19, 18);
            packetlapData_2020.m_lapData20 = To_2020_LapData(packetlapData.m_lapData20, 19);
            packetlapData_2020.m_lapData21 = To_2020_LapData(packetlapData.m_lapData21, 20);
            packetlapData_2020.m_lapData22 = To_2020_LapData(packetlapData.m_lapData22, 21);

            // One serialized buffer covers all 22 cars and is sent to every 2020 endpoint.
            return ByteCaster.GetBytes<F12020UDPFormat.PacketLapData>(packetlapData_2020);

        }
        /// <summary>
        /// The event code and details are copied as whole fields; nothing inside them is decoded.
        /// </summary>
        private static byte[] To_2020_EventData()
        {
            eventData_2020.m_header = To_Header_2020(eventData.m_header);
            eventData_2020.m_eventStringCode = eventData.m_eventStringCode;
            eventData_2020.m_eventDetails = eventData.m_eventDetails;
            return ByteCaster.GetBytes<F12020UDPFormat.EventData>(eventData_2020);
        }
        /// <summary>
        /// Copies the identity fields by name; the name block goes through the byte-level copy
        /// helper.
        /// </summary>
        private static F12020UDPFormat.ParticipantData To_2020_ParticipantData(F12021UDPFormat.ParticipantData participantData)
        {
            participantData_2020.m_aiControlled = participantData.m_aiControlled;
            participantData_2020.m_driverId = participantData.m_driverId;
            participantData_2020.m_teamId = participantData.m_teamId;
            participantData_2020.m_raceNumber = participantData.m_raceNumber;
            participantData_2020.m_nationality = participantData.m_nationality;
            // The name travels as raw bytes, so it reaches the receiver exactly as the game sent
            // it.
            participantData_2020.m_name_bytes = To_2020_m_48Bytes(participantData.m_name_bytes);
            participantData_2020.m_yourTelemetry = participantData.m_yourTelemetry;
            return participantData_2020;
        }
        /// <summary>
        /// The active-car count is copied unchanged while all 22 slots are converted.
        /// </summary>
        private static byte[] To_2020_PacketParticipantData()
        {

            packetparticipantData_2020.m_header = To_Header_2020(packetparticipantData.m_header);
            packetparticipantData_2020.m_numActiveCars = packetparticipantData.m_numActiveCars;
            packetparticipantData_2020.m_participants1 = To_2020_ParticipantData(packetparticipantData.m_participants1);
            packetparticipantData_2020.m_participants2 = To_2020_ParticipantData(packetparticipantData.m_participants2);
            packetparticipantData_2020.m_participants3 = To_2020_ParticipantData(packetparticipantData.m_participants3);
            packetparticipantData_2020.m_participants4 = To_2020_ParticipantData(packetparticipantData.m_participants4);
            packetparticipantData_2020.m_participants5 = To_2020_ParticipantData(packetparticipantData.m_participants5);
            packetparticipantData_2020.m_participants6 = To_2020_ParticipantData(packetparticipantData.m_participants6);
            packetparticipantData_2020.m_participants7 = To_2020_ParticipantData(packetparticipantData.m_participants7);
            packetparticipantData_2020.m_participants8 = To_2020_ParticipantData(packetparticipantData.m_participants8);
            packetparticipantData_2020.m_participants9 = To_2020_ParticipantData(packetparticipantData.m_participants9);
            packetparticipantData_2020.m_participants10 = To_2020_ParticipantData(packetparticipantData.m_participants10);
            packetparticipantData_2020.m_participants11 = To_2020_ParticipantData(packetparticipantData.m_participants11);
            packetparticipantData_2020.m_participants12 = To_2020_ParticipantData(packetparticipantData.m_participants12);
            packetparticipantData_2020.m_participants13 = To_2020_ParticipantData(packetparticipantData.m_participants13);
            packetparticipantData_2020.m_participants14 = To_2020_ParticipantData(packetparticipantData.m_participants14);
            packetparticipantData_2020.m_participants15 = To_2020_ParticipantData(packetparticipantData.m_participants15);
            packetparticipantData_2020.m_participants16 = To_2020_ParticipantData(packetparticipantData.m_participants16);
            packetparticipantData_2020.m_participants17 = To_2020_ParticipantData(packetparticipantData.m_participants17);
            packetparticipantData_2020.m_participants18 = To_2020_ParticipantData(packetparticipantData.m_participants18);
            packetparticipantData_2020.m_participants19 = To_2020_ParticipantData(packetparticipantData.m_participants19);
            packetparticipantData_2020.m_participants20 = To_2020_ParticipantData(packetparticipantData.m_participants20);
            packetparticipantData_2020.m_participants21 = To_2020_ParticipantData(packetparticipantData.m_participants21);
            packetparticipantData_2020.m_participants22 = To_2020_ParticipantData(packetparticipantData.m_participants22);
            return ByteCaster.GetBytes<F12020UDPFormat.PacketParticipantData>(packetparticipantData_2020);

        }
        /// <summary>
        /// Byte-level reinterpretation of one car's setup, matched by field position.
        /// </summary>
        private static F12020UDPFormat.CarSetupData To_2020_CarSetupData(F12021UDPFormat.CarSetupData carSetupData)
        {
            F12020UDPFormat.CarSetupData carSetupData_2020;
            carSetupData_2020 = ByteCaster.GetStructure<F12020UDPFormat.CarSetupData>(ByteCaster.GetBytes<F12021UDPFormat.CarSetupData>(carSetupData));
            return carSetupData_2020;

        }
        /// <summary>
        /// Converts the whole setup packet by byte reinterpretation, keeping per-wheel tyre
        /// pressures in whatever positions the 2020 layout reads them, then overwrites the format
        /// field.
        /// </summary>
        private static byte[] To_2020_PacketCarSetupData()
        {
            packetCarSetupData_2020 = ByteCaster.GetStructure<F12020UDPFormat.PacketCarSetupData>(ByteCaster.GetBytes<F12021UDPFormat.PacketCarSetupData>(packetsetupsData));
            // Only the format is patched; every other header byte keeps its 2021 value.
            packetCarSetupData_2020.m_header.m_packetFormat = 2020;

            return ByteCaster.GetBytes<F12020UDPFormat.PacketCarSetupData>(packetCarSetupData_2020);

        }
        /// <summary>
        /// Copies every telemetry field by name without rescaling, including the four surface
        /// types.
        /// </summary>
        private static F12020UDPFormat.CarTelemetryData To_2020_CarTelemetryData(F12021UDPFormat.CarTelemetryData carTelemetryData)
        {
            carTelemetryData_2020.m_speed = carTelemetryData.m_speed;
            carTelemetryData_2020.m_throttle = carTelemetryData.m_throttle;
            carTelemetryData_2020.m_steer = carTelemetryData.m_steer;
            carTelemetryData_2020.m_brake = carTelemetryData.m_brake;
            carTelemetryData_2020.m_clutch = carTelemetryData.m_clutch;
            carTelemetryData_2020.m_gear = carTelemetryData.m_gear;
            carTelemetryData_2020.m_engineRPM = carTelemetryData.m_engineRPM;
            carTelemetryData_2020.m_drs = carTelemetryData.m_drs;
            carTelemetryData_2020.m_revLightsPercent = carTelemetryData.m_revLightsPercent;
            carTelemetryData_2020.m_brakesTemperatureRL = carTelemetryData.m_brakesTemperatureRL;
            carTelemetryData_2020.m_brakesTemperatureRR = carTelemetryData.m_brakesTemperatureRR;
            carTelemetryData_2020.m_brakesTemperatureFL = carTelemetryData.m_brakesTemperatureFL;
            carTelemetryData_2020.m_brakesTemperatureFR = carTelemetryData.m_brakesTemperatureFR;
            carTelemetryData_2020.m_tyresSurfaceTemperatureRL = carTelemetryData.m_tyresSurfaceTemperatureRL;
            carTelemetryData_2020.m_tyresSurfaceTemperatureRR = carTelemetryData.m_tyresSurfaceTemperatureRR;
            carTelemetryData_2020.m_tyresSurfaceTemperatureFL = carTelemetryData.m_tyresSurfaceTemperatureFL;
            carTelemetryData_2020.m_tyresSurfaceTemperatureFR = carTelemetryData.m_tyresSurfaceTemperatureFR;
            carTelemetryData_2020.m_tyresInnerTemperatureRL = carTelemetryData.m_tyresInnerTemperatureRL;
            carTelemetryData_2020.m_tyresInnerTemperatureRR = carTelemetryData.m_tyresInnerTemperatureRR;
            carTelemetryData_2020.m_tyresInnerTemperatureFL = carTelemetryData.m_tyresInnerTemperatureFL;
            carTelemetryData_2020.m_tyresInnerTemperatureFR = carTelemetryData.m_tyresInnerTemperatureFR;
            carTelemetryData_2020.m_engineTemperature = carTelemetryData.m_engineTemperature;
            carTelemetryData_2020.m_tyresPressureRL = carTelemetryData.m_tyresPressureRL;
            carTelemetryData_2020.m_tyresPressureRR = carTelemetryData.m_tyresPressureRR;
            carTelemetryData_2020.m_tyresPressureFL = carTelemetryData.m_tyresPressureFL;
            carTelemetryData_2020.m_tyresPressureFR = carTelemetryData.m_tyresPressureFR;
            carTelemetryData_2020.m_surfaceType1 = carTelemetryData.m_surfaceType1;
            carTelemetryData_2020.m_surfaceType2 = carTelemetryData.m_surfaceType2;
            carTelemetryData_2020.m_surfaceType3 = carTelemetryData.m_surfaceType3;
            carTelemetryData_2020.m_surfaceType4 = carTelemetryData.m_surfaceType4;
            return carTelemetryData_2020;


        }
        /// <summary>
        /// Besides the 22 per-car entries, the packet-level MFD panel indices and suggested gear
        /// are copied.
        /// </summary>
        private static byte[] To_2020_PacketCarTelemetryData()
        {
            PacketCarTelemetryData_2020.m_header = To_Header_2020(packettelemetryData.m_header);
            PacketCarTelemetryData_2020.m_mfdPanelIndex = packettelemetryData.m_mfdPanelIndex;
            PacketCarTelemetryData_2020.m_mfdPanelIndexSecondaryPlayer = packettelemetryData.m_mfdPanelIndexSecondaryPlayer;
            PacketCarTelemetryData_2020.m_suggestedGear = packettelemetryData.m_suggestedGear;
            PacketCarTelemetryData_2020.m_carTelemetryData1 = To_2020_CarTelemetryData(packettelemetryData.m_carTelemetryData1);
            PacketCarTelemetryData_2020.m_carTelemetryData2 = To_2020_CarTelemetryData(packettelemetryData.m_carTelemetryData2);
            PacketCarTelemetryData_2020.m_carTelemetryData3 = To_2020_CarTelemetryData(packettelemetryData.m_carTelemetryData3);
            PacketCarTelemetryData_2020.m_carTelemetryData4 = To_2020_CarTelemetryData(packettelemetryData.m_carTelemetryData4);
            PacketCarTelemetryData_2020.m_carTelemetryData5 = To_2020_CarTelemetryData(packettelemetryData.m_carTelemetryData5);
            PacketCarTelemetryData_2020.m_carTelemetryData6 = To_2020_CarTelemetryData(packettelemetryData.m_carTelemetryData6);
            PacketCarTelemetryData_2020.m_carTelemetryData7 = To_2020_CarTelemetryData(packettelemetryData.m_carTelemetryData7);
            PacketCarTelemetryData_2020.m_carTelemetryData8 = To_2020_CarTelemetryData(packettelemetryData.m_carTelemetryData8);
            PacketCarTelemetryData_2020.m_carTelemetryData9 = To_2020_CarTelemetryData(packettelemetryData.m_carTelemetryData9);
            PacketCarTelemetryData_2020.m_carTelemetryData10 = To_2020_CarTelemetryData(packettelemetryData.m_carTelemetryData10);
            PacketCarTelemetryData_2020.m_carTelemetryData11 = To_2020_CarTelemetryData(packettelemetryData.m_carTelemetryData11);
            PacketCarTelemetryData_2020.m_carTelemetryData12 = To_2020_CarTelemetryData(packettelemetryData.m_carTelemetryData12);
            PacketCarTelemetryData_2020.m_carTelemetryData13 = To_2020_CarTelemetryData(packettelemetryData.m_carTelemetryData13);
            PacketCarTelemetryData_2020.m_carTelemetryData14 = To_2020_CarTelemetryData(packettelemetryData.m_carTelemetryData14);
            PacketCarTelemetryData_2020.m_carTelemetryData15 = To_2020_CarTelemetryData(packettelemetryData.m_carTelemetryData15);
            PacketCarTelemetryData_2020.m_carTelemetryData16 = To_2020_CarTelemetryData(packettelemetryData.m_carTelemetryData16);
            PacketCarTelemetryData_2020.m_carTelemetryData17 = To_2020_CarTelemetryData(packettelemetryData.m_carTelemetryData17);
            PacketCarTelemetryData_2020.m_carTelemetryData18 = To_2020_CarTelemetryData(packettelemetryData.m_carTelemetryData18);
            PacketCarTelemetryData_2020.m_carTelemetryData19 = To_2020_CarTelemetryData(packettelemetryData.m_carTelemetryData19);
            PacketCarTelemetryData_2020.m_carTelemetryData20 = To_2020_CarTelemetryData(packettelemetryData.m_carTelemetryData20);
            PacketCarTelemetryData_2020.m_carTelemetryData21 = To_2020_CarTelemetryData(packettelemetryData.m_carTelemetryData21);
            PacketCarTelemetryData_2020.m_carTelemetryData22 = To_2020_CarTelemetryData(packettelemetryData.m_carTelemetryData22);
            return ByteCaster.GetBytes<F12020UDPFormat.PacketCarTelemetryData>(PacketCarTelemetryData_2020);
        }
        /// <summary>
        /// Merges one car's status with the same car's damage: control, fuel, tyre compound and ERS
        /// fields come from the status packet, while wear, tyre damage, wing, engine, gearbox
        /// damage and the DRS fault come from the damage packet.
        /// </summary>
        private static F12020UDPFormat.CarStatusData To_2020_CarStatusData(F12021UDPFormat.CarStatusData carStatusData, F12021UDPFormat.CarDamageData carDamageData)
        {

            carStatusData_2020.m_tractionControl = carStatusData.m_tractionControl;
            carStatusData_2020.m_antiLockBrakes = carStatusData.m_antiLockBrakes;
            carStatusData_2020.m_fuelMix = carStatusData.m_fuelMix;
            carStatusData_2020.m_frontBrakeBias = carStatusData.m_frontBrakeBias;
            carStatusData_2020.m_pitLimiterStatus = carStatusData.m_pitLimiterStatus;
            carStatusData_2020.m_fuelintank = carStatusData.m_fuelintank;
            carStatusData_2020.m_fuelCapacity = carStatusData.m_fuelCapacity;
            carStatusData_2020.m_fuelRemainingLaps = carStatusData.m_fuelRemainingLaps;
            carStatusData_2020.m_maxRPM = carStatusData.m_maxRPM;
            carStatusData_2020.m_idleRPM = carStatusData.m_idleRPM;
            carStatusData_2020.m_maxGears = carStatusData.m_maxGears;
            carStatusData_2020.m_drsAllowed = carStatusData.m_drsAllowed;
            carStatusData_2020.m_drsActivationDistance = carStatusData.m_drsActivationDistance;
            carStatusData_2020.m_actualTyreCompound = carStatusData.m_actualTyreCompound;
            carStatusData_2020.m_tyreVisualCompound = carStatusData.m_tyreVisualCompound;
            carStatusData_2020.m_tyresAgeLaps = carStatusData.m_tyresAgeLaps;
            // Convert.ToByte turns each wear value into a byte and throws OverflowException if it
            // lies outside 0 to 255; a fractional value is rounded.
            carStatusData_2020.m_tyresWearRL = Convert.ToByte(carDamageData.m_tyresWearRL);
            carStatusData_2020.m_tyresWearRR = Convert.ToByte(carDamageData.m_tyresWearRR);
            carStatusData_2020.m_tyresWearFL = Convert.ToByte(carDamageData.m_tyresWearFL);
            carStatusData_2020.m_tyresWearFR = Convert.ToByte(carDamageData.m_tyresWearFR);
            // Damage values are copied without conversion.
            carStatusData_2020.m_tyresDamageRL = carDamageData.m_tyresDamageRL;
            carStatusData_2020.m_tyresDamageRR = carDamageData.m_tyresDamageRR;
            carStatusData_2020.m_tyresDamageFL = carDamageData.m_tyresDamageFL;
            carStatusData_2020.m_tyresDamageFR = carDamageData.m_tyresDamageFR;
            carStatusData_2020.m_frontLeftWingDamage = carDamageData.m_frontLeftWingDamage;
            carStatusData_2020.m_frontRightWingDamage = carDamageData.m_frontRightWingDamage;
            carStatusData_2020.m_rearWingDamage = carDamageData.m_rearWingDamage;
            carStatusData_2020.m_engineDamage = carDamageData.m_engineDamage;
            carStatusData_2020.m_gearBoxDamage = carDamageData.m_gearBoxDamage;
            carStatusData_2020.m_drsFault = carDamageData.m_drsFault;
            // FIA flags and ERS values come from the status packet again, after the damage block.
            carStatusData_2020.m_vehicleFiaFlags = carStatusData.m_vehicleFiaFlags;
            carStatusData_2020.m_ersStoreEnergy = carStatusData.m_ersStoreEnergy;
            carStatusData_2020.m_ersDeployMode = carStatusData.m_ersDeployMode;
            carStatusData_2020.m_ersHarvestedThisLapMGUK = carStatusData.m_ersHarvestedThisLapMGUK;
            carStatusData_2020.m_ersHarvestedThisLapMGUH = carStatusData.m_ersHarvestedThisLapMGUH;
            carStatusData_2020.m_ersDeployedThisLap = carStatusData.m_ersDeployedThisLap;
            return carStatusData_2020;


        }
        /// <summary>
        /// Pairs status slot N with damage slot N for all 22 cars, so both packets must use the
        /// same car ordering.
        /// </summary>
        private static byte[] To_2020_PacketCarStatusData()
        {
            packetCarStatusData_2020.m_header = To_Header_2020(packetstatusData.m_header);
            packetCarStatusData_2020.m_carStatusData1 = To_2020_CarStatusData(packetstatusData.m_carStatusData1, packetCarDamageData.m_carDamageData_1);
            packetCarStatusData_2020.m_carStatusData2 = To_2020_CarStatusData(packetstatusData.m_carStatusData2, packetCarDamageData.m_carDamageData_2);
            packetCarStatusData_2020.m_carStatusData3 = To_2020_CarStatusData(packetstatusData.m_carStatusData3, packetCarDamageData.m_carDamageData_3);
            packetCarStatusData_2020.m_carStatusData4 = To_2020_CarStatusData(packetstatusData.m_carStatusData4, packetCarDamageData.m_carDamageData_4);
            packetCarStatusData_2020.m_carStatusData5 = To_2020_CarStatusData(packetstatusData.m_carStatusData5, packetCarDamageData.m_carDamageData_5);
            packetCarStatusData_2020.m_carStatusData6 = To_2020_CarStatusData(packetstatusData.m_carStatusData6, packetCarDamageData.m_carDamageData_6);
            packetCarStatusData_2020.m_carStatusData7 = To_2020_CarStatusData(packetstatusData.m_carStatusData7, packetCarDamageData.m_carDamageData_7);
            packetCarStatusData_2020.m_carStatusData8 = To_2020_CarStatusData(packetstatusData.m_carStatusData8, packetCarDamageData.m_carDamageData_8);
            packetCarStatusData_2020.m_carStatusData9 = To_2020_CarStatusData(packetstatusData.m_carStatusData9, packetCarDamageData.m_carDamageData_9);
            packetCarStatusData_2020.m_carStatusData10 = To_2020_CarStatusData(packetstatusData.m_carStatusData10, packetCarDamageData.m_carDamageData_10);
            packetCarStatusData_2020.m_carStatusData11 = To_2020_CarStatusData(packetstatusData.m_carStatusData11, packetCarDamageData.m_carDamageData_11);
            packetCarStatusData_2020.m_carStatusData12 = To_2020_CarStatusData(packetstatusData.m_carStatusData12, packetCarDamageData.m_carDamageData_12);
            packetCarStatusData_2020.m_carStatusData13 = To_2020_CarStatusData(packetstatusData.m_carStatusData13, packetCarDamageData.m_carDamageData_13);
            packetCarStatusData_2020.m_carStatusData14 = To_2020_CarStatusData(packetstatusData.m_carStatusData14, packetCarDamageData.m_carDamageData_14);
            packetCarStatusData_2020.m_carStatusData15 = To_2020_CarStatusData(packetstatusData.m_carStatusData15, packetCarDamageData.m_carDamageData_15);
            packetCarStatusData_2020.m_carStatusData16 = To_2020_CarStatusData(packetstatusData.m_carStatusData16, packetCarDamageData.m_carDamageData_16);
            packetCarStatusData_2020.m_carStatusData17 = To_2020_CarStatusData(packetstatusData.m_carStatusData17, packetCarDamageData.m_carDamageData_17);
            packetCarStatusData_2020.m_carStatusData18 = To_2020_CarStatusData(packetstatusData.m_carStatusData18, packetCarDamageData.m_carDamageData_18);
            packetCarStatusData_2020.m_carStatusData19 = To_2020_CarStatusData(packetstatusData.m_carStatusData19, packetCarDamageData.m_carDamageData_19);
            packetCarStatusData_2020.m_carStatusData20 = To_2020_CarStatusData(packetstatusData.m_carStatusData20, packetCarDamageData.m_carDamageData_20);
            packetCarStatusData_2020.m_carStatusData21 = To_2020_CarStatusData(packetstatusData.m_carStatusData21, packetCarDamageData.m_carDamageData_21);
            packetCarStatusData_2020.m_carStatusData22 = To_2020_CarStatusData(packetstatusData.m_carStatusData22, packetCarDamageData.m_carDamageData_22);


            // If no Car_Damage datagram has arrived since the last reset, the damage half of every
            // entry comes from the empty instance created at reset.
            return ByteCaster.GetBytes<F12020UDPFormat.PacketCarStatusData>(packetCarStatusData_2020);


        }
        /// <summary>
        /// Copies one car's final result by name, except the best lap, which is converted from
        /// milliseconds to float seconds; total race time and penalties are passed through
        /// unchanged.
        /// </summary>
        private static F12020UDPFormat.FinalClassificationData To_2020_classificationData(F12021UDPFormat.FinalClassificationData classificationData)
        {
            finalClassificationData_2020.m_position = classificationData.m_position;
            finalClassificationData_2020.m_numLaps = classificationData.m_numLaps;
            finalClassificationData_2020.m_gridPosition = classificationData.m_gridPosition;
            finalClassificationData_2020.m_points = classificationData.m_points;
            finalClassificationData_2020.m_numPitStops = classificationData.m_numPitStops;
            finalClassificationData_2020.m_resultStatus = classificationData.m_resultStatus;
            // For example, 81234 ms becomes 81.234.
            finalClassificationData_2020.m_bestLapTime = Convert.ToSingle(classificationData.m_bestLapTimeInMS / 1000.0);
            finalClassificationData_2020.m_totalRaceTime = classificationData.m_totalRaceTime;
            finalClassificationData_2020.m_penaltiesTime = classificationData.m_penaltiesTime;
            finalClassificationData_2020.m_numPenalties = classificationData.m_numPenalties;
            finalClassificationData_2020.m_numTyreStints = classificationData.m_numTyreStints;
            // All eight tyre stint slots, actual and visual, are copied regardless of
            // m_numTyreStints.
            finalClassificationData_2020.m_tyreStintsActual_1 = classificationData.m_tyreStintsActual_1;
            finalClassificationData_2020.m_tyreStintsActual_2 = classificationData.m_tyreStintsActual_2;
            finalClassificationData_2020.m_tyreStintsActual_3 = classificationData.m_tyreStintsActual_3;
            finalClassificationData_2020.m_tyreStintsActual_4 = classificationData.m_tyreStintsActual_4;
            finalClassificationData_2020.m_tyreStintsActual_5 = classificationData.m_tyreStintsActual_5;
            finalClassificationData_2020.m_tyreStintsActual_6 = classificationData.m_tyreStintsActual_6;
            finalClassificationData_2020.m_tyreStintsActual_7 = classificationData.m_tyreStintsActual_7;
            finalClassificationData_2020.m_tyreStintsActual_8 = classificationData.m_tyreStintsActual_8;
            finalClassificationData_2020.m_tyreStintsVisual_1 = classificationData.m_tyreStintsVisual_1;
            finalClassificationData_2020.m_tyreStintsVisual_2 = classificationData.m_tyreStintsVisual_2;
            finalClassificationData_2020.m_tyreStintsVisual_3 = classificationData.m_tyreStintsVisual_3;
            finalClassificationData_2020.m_tyreStintsVisual_4 = classificationData.m_tyreStintsVisual_4;
            finalClassificationData_2020.m_tyreStintsVisual_5 = classificationData.m_tyreStintsVisual_5;
            finalClassificationData_2020.m_tyreStintsVisual_6 = classificationData.m_tyreStintsVisual_6;
            finalClassificationData_2020.m_tyreStintsVisual_7 = classificationData.m_tyreStintsVisual_7;
            finalClassificationData_2020.m_tyreStintsVisual_8 = classificationData.m_tyreStintsVisual_8;
            return finalClassificationData_2020;
        }
        /// <summary>
        /// Converts all 22 classification slots; m_numCars is copied so receivers know how many
        /// slots hold results.
        /// </summary>
        private static byte[] To_2020_PacketFinalClassificationData()
        {
            packetfinalClassificationData_2020.m_header = To_Header_2020(packetfinalClassificationData.m_header);
            packetfinalClassificationData_2020.m_numCars = packetfinalClassificationData.m_numCars;
            packetfinalClassificationData_2020.m_classificationData_1 = To_2020_classificationData(packetfinalClassificationData.m_classificationData_1);
            packetfinalClassificationData_2020.m_classificationData_2 = To_2020_classificationData(packetfinalClassificationData.m_classificationData_2);
            packetfinalClassificationData_2020.m_classificationData_3 = To_2020_classificationData(packetfinalClassificationData.m_classificationData_3);
            packetfinalClassificationData_2020.m_classificationData_4 = To_2020_classificationData(packetfinalClassificationData.m_classificationData_4);
            packetfinalClassificationData_2020.m_classificationData_5 = To_2020_classificationData(packetfinalClassificationData.m_classificationData_5);
            packetfinalClassificationData_2020.m_classificationData_6 = To_2020_classificationData(packetfinalClassificationData.m_classificationData_6);
            packetfinalClassificationData_2020.m_classificationData_7 = To_2020_classificationData(packetfinalClassificationData.m_classificationData_7);
            packetfinalClassificationData_2020.m_classificationData_8 = To_2020_classificationData(packetfinalClassificationData.m_classificationData_8);
            packetfinalClassificationData_2020.m_classificationData_9 = To_2020_classificationData(packetfinalClassificationData.m_classificationData_9);
            packetfinalClassificationData_2020.m_classificationData_10 = To_2020_classificationData(packetfinalClassificationData.m_classificationData_10);
            packetfinalClassificationData_2020.m_classificationData_11 = To_2020_classificationData(packetfinalClassificationData.m_classificationData_11);
            packetfinalClassificationData_2020.m_classificationData_12 = To_2020_classificationData(packetfinalClassificationData.m_classificationData_12);
            packetfinalClassificationData_2020.m_classificationData_13 = To_2020_classificationData(packetfinalClassificationData.m_classificationData_13);
            packetfinalClassificationData_2020.m_classificationData_14 = To_2020_classificationData(packetfinalClassificationData.m_classificationData_14);
            packetfinalClassificationData_2020.m_classificationData_15 = To_2020_classificationData(packetfinalClassificationData.m_classificationData_15);
            packetfinalClassificationData_2020.m_classificationData_16 = To_2020_classificationData(packetfinalClassificationData.m_classificationData_16);
            packetfinalClassificationData_2020.m_classificationData_17 = To_2020_classificationData(packetfinalClassificationData.m_classificationData_17);
            packetfinalClassificationData_2020.m_classificationData_18 = To_2020_classificationData(packetfinalClassificationData.m_classificationData_18);
            packetfinalClassificationData_2020.m_classificationData_19 = To_2020_classificationData(packetfinalClassificationData.m_classificationData_19);
            packetfinalClassificationData_2020.m_classificationData_20 = To_2020_classificationData(packetfinalClassificationData.m_classificationData_20);
            packetfinalClassificationData_2020.m_classificationData_21 = To_2020_classificationData(packetfinalClassificationData.m_classificationData_21);
            packetfinalClassificationData_2020.m_classificationData_22 = To_2020_classificationData(packetfinalClassificationData.m_classificationData_22);

            return ByteCaster.GetBytes<F12020UDPFormat.PacketFinalClassificationData>(packetfinalClassificationData_2020);

        }
        /// <summary>
        /// Copies the name block byte for byte by serializing the 2021 struct and reading the bytes
        /// back as the 2020 struct; the contents are never interpreted.
        /// </summary>
        private static F12020UDPFormat.m_48Bytes To_2020_m_48Bytes(F12021UDPFormat.m_48Bytes name_bytes)
        {
            m_48Bytes_2020 = ByteCaster.GetStructure<F12020UDPFormat.m_48Bytes>(ByteCaster.GetBytes<F12021UDPFormat.m_48Bytes>(name_bytes));
            return m_48Bytes_2020;
        }
        /// <summary>
        /// Copies a lobby entry by name, with the player name passed through the byte-level copy.
        /// </summary>
        private static F12020UDPFormat.LobbyInfoData To_2020_LobbyInfoData(F12021UDPFormat.LobbyInfoData lobbyInfoData)
        {
            lobbyInfoData_2020.m_aiControlled = lobbyInfoData.m_aiControlled;
            lobbyInfoData_2020.m_teamId = lobbyInfoData.m_teamId;
            lobbyInfoData_2020.m_nationality = lobbyInfoData.m_nationality;
            lobbyInfoData_2020.m_name = To_2020_m_48Bytes(lobbyInfoData.m_name);
            lobbyInfoData_2020.m_readyStatus = lobbyInfoData.m_readyStatus;
            return lobbyInfoData_2020;
        }
        /// <summary>
        /// Converts all 22 lobby slots; m_numPlayers tells receivers how many are in use.
        /// </summary>
        private static byte[] To_2020_PacketLobbyInfoData()
        {
            packetlobbyInfoData_2020.m_header = To_Header_2020(packetlobbyInfoData.m_header);
            packetlobbyInfoData_2020.m_numPlayers = packetlobbyInfoData.m_numPlayers;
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
            return ByteCaster.GetBytes<F12020UDPFormat.PacketLobbyInfoData>(packetlobbyInfoData_2020);
        }
        #endregion
        #region "2019"
        /// <summary>
        /// Same as the 2020 header builder but with the format forced to 2019 and the id cast to
        /// the 2019 enum by number.
        /// </summary>
        private static F12019UDPFormat.PacketHeader To_Header_2019(F12021UDPFormat.PacketHeader PacketHeader)
        {
            header_2019.m_packetFormat = 2019;
            header_2019.m_gameMajorVersion = PacketHeader.m_gameMajorVersion;
            header_2019.m_gameMinorVersion = PacketHeader.m_gameMinorVersion;
            header_2019.m_packetVersion = PacketHeader.m_packetVersion;
            header_2019.m_packetId = (F12019UDPFormat.PacketType)PacketHeader.m_packetId;
            header_2019.m_sessionUID = PacketHeader.m_sessionUID;
            header_2019.m_sessionTime = PacketHeader.m_sessionTime;
            header_2019.m_frameIdentifier = PacketHeader.m_frameIdentifier;
            header_2019.m_playerCarIndex = PacketHeader.m_playerCarIndex;
            return header_2019;
        }
        /// <summary>
        /// Byte-level reinterpretation of one car's motion, matched by field position.
        /// </summary>
        private static F12019UDPFormat.CarMotionData To_2019_CarMotionData(F12021UDPFormat.CarMotionData CarMotionData)
        {
            F12019UDPFormat.CarMotionData carMotionData_2019;
            carMotionData_2019 = ByteCaster.GetStructure<F12019UDPFormat.CarMotionData>(ByteCaster.GetBytes<F12021UDPFormat.CarMotionData>(CarMotionData));
            return carMotionData_2019;
        }
        /// <summary>
        /// Unlike the 2020 path, this builds the packet from parts: 20 per-car entries are
        /// reinterpreted byte by byte, and the player-only suspension, wheel and body fields are
        /// copied by name. Car slots 21 and 22 of the 2021 packet are dropped.
        /// </summary>
        private static byte[] To_2019_PacketMotionData()
        {
            packetmotionData_2019.m_header = To_Header_2019(packetmotionData.m_header);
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
            // The per-wheel suspension, wheel and body fields are copied as whole fields.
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
            packetmotionData_2019.m_frontWheelsAngle = packetmotionData.m_frontWheelsAngle;
            return ByteCaster.GetBytes<F12019UDPFormat.PacketMotionData>(packetmotionData_2019);
        }
        /// <summary>
        /// Copies a zone's start and flag into the shared 2019 zone and returns it.
        /// </summary>
        private static F12019UDPFormat.MarshalZone To_2019_MarshalZone(F12021UDPFormat.MarshalZone marshalZone)
        {
            marshalZone_2019.m_zoneStart = marshalZone.m_zoneStart;
            marshalZone_2019.m_zoneFlag = marshalZone.m_zoneFlag;
            return marshalZone_2019;
        }
        /// <summary>
        /// Builds the 2019 session datagram. It matches the 2020 builder except that no weather
        /// forecast is sent and the session type is cast straight to a byte, with no name-based
        /// mapping.
        /// </summary>
        private static byte[] To_2019_SessionData()
        {
            sessionData_2019.m_header = To_Header_2019(sessionData.m_header);
            sessionData_2019.m_weather = sessionData.m_weather;
            sessionData_2019.m_trackTemperature = sessionData.m_trackTemperature;
            sessionData_2019.m_airTemperature = sessionData.m_airTemperature;
            // The same 200-to-79 substitution as the 2020 builder; every other lap count passes
            // through.
            if (sessionData.m_totalLaps == 200)
            {
                sessionData_2019.m_totalLaps = 79;
            }
            else
            {
                sessionData_2019.m_totalLaps = sessionData.m_totalLaps;
            }
            sessionData_2019.m_trackLength = sessionData.m_trackLength;
            // The cast keeps the enum's number, so TT and Race_3 go out with their 2021 values,
            // unlike the 2020 mapping.
            sessionData_2019.m_sessionType = (byte)sessionData.m_sessionType;
            sessionData_2019.m_trackId = sessionData.m_trackId;
            sessionData_2019.m_formula = sessionData.m_formula;
            sessionData_2019.m_sessionTimeLeft = sessionData.m_sessionTimeLeft;
            sessionData_2019.m_sessionDuration = sessionData.m_sessionDuration;
            sessionData_2019.m_pitSpeedLimit = sessionData.m_pitSpeedLimit;
            sessionData_2019.m_gamePaused = sessionData.m_gamePaused;
            sessionData_2019.m_isSpectating = sessionData.m_isSpectating;
            sessionData_2019.m_spectatorCarIndex = sessionData.m_spectatorCarIndex;
            sessionData_2019.m_sliProNativeSupport = sessionData.m_sliProNativeSupport;
            sessionData_2019.m_numMarshalZones = sessionData.m_numMarshalZones;
            sessionData_2019.m_marshalZones1 = To_2019_MarshalZone(sessionData.m_marshalZones1);
            sessionData_2019.m_marshalZones2 = To_2019_MarshalZone(sessionData.m_marshalZones2);
            sessionData_2019.m_marshalZones3 = To_2019_MarshalZone(sessionData.m_marshalZones3);
            sessionData_2019.m_marshalZones4 = To_2019_MarshalZone(sessionData.m_marshalZones4);
            sessionData_2019.m_marshalZones5 = To_2019_MarshalZone(sessionData.m_marshalZones5);
            sessionData_2019.m_marshalZones6 = To_2019_MarshalZone(sessionData.m_marshalZones6);
            sessionData_2019.m_marshalZones7 = To_2019_MarshalZone(sessionData.m_marshalZones7);
            sessionData_2019.m_marshalZones8 = To_2019_MarshalZone(sessionData.m_marshalZones8);
            sessionData_2019.m_marshalZones9 = To_2019_MarshalZone(sessionData.m_marshalZones9);
            sessionData_2019.m_marshalZones10 = To_2019_MarshalZone(sessionData.m_marshalZones10);
            sessionData_2019.m_marshalZones11 = To_2019_MarshalZone(sessionData.m_marshalZones11);
            sessionData_2019.m_marshalZones12 = To_2019_MarshalZone(sessionData.m_marshalZones12);
            sessionData_2019.m_marshalZones13 = To_2019_MarshalZone(sessionData.m_marshalZones13);
            sessionData_2019.m_marshalZones14 = To_2019_MarshalZone(sessionData.m_marshalZones14);
            sessionData_2019.m_marshalZones15 = To_2019_MarshalZone(sessionData.m_marshalZones15);
            sessionData_2019.m_marshalZones16 = To_2019_MarshalZone(sessionData.m_marshalZones16);
            sessionData_2019.m_marshalZones17 = To_2019_MarshalZone(sessionData.m_marshalZones17);
            sessionData_2019.m_marshalZones18 = To_2019_MarshalZone(sessionData.m_marshalZones18);
            sessionData_2019.m_marshalZones19 = To_2019_MarshalZone(sessionData.m_marshalZones19);
            sessionData_2019.m_marshalZones20 = To_2019_MarshalZone(sessionData.m_marshalZones20);
            sessionData_2019.m_marshalZones21 = To_2019_MarshalZone(sessionData.m_marshalZones21);
            sessionData_2019.m_safetyCarStatus = sessionData.m_safetyCarStatus;
            sessionData_2019.m_networkGame = sessionData.m_networkGame;
            // Serializes the shared 2019 scratch struct.
            return ByteCaster.GetBytes<F12019UDPFormat.SessionData>(sessionData_2019);


        }
        /// <summary>
        /// Builds one car's 2019 lap entry. The lap times and both sector times become float
        /// seconds, and only the best lap time is taken from bestTimesArray, since the 2019 entry
        /// carries no best-sector fields.
        /// </summary>
        private static F12019UDPFormat.LapData To_2019_LapData(F12021UDPFormat.LapData LapData, int driveridx)
        {
            lapData_2019.m_lastLapTime = Convert.ToSingle(LapData.m_lastLapTimeInMS / 1000.0);
            lapData_2019.m_currentLapTime = Convert.ToSingle(LapData.m_currentLapTimeInMS / 1000.0);
            lapData_2019.m_bestLapTime = bestTimesArray[driveridx].m_bestLapTime;
            // Sector times are converted here, unlike the 2020 entry: 28456 ms becomes 28.456.
            lapData_2019.m_sector1Time = Convert.ToSingle(LapData.m_sector1TimeInMS / 1000.0);
            lapData_2019.m_sector2Time = Convert.ToSingle(LapData.m_sector2TimeInMS / 1000.0);
            lapData_2019.m_lapDistance = LapData.m_lapDistance;
            lapData_2019.m_totalDistance = LapData.m_totalDistance;
            lapData_2019.m_safetyCarDelta = LapData.m_safetyCarDelta;
            lapData_2019.m_carPosition = LapData.m_carPosition;
            lapData_2019.m_currentLapNum = LapData.m_currentLapNum;
            lapData_2019.m_pitStatus = LapData.m_pitStatus;
            lapData_2019.m_sector = LapData.m_sector;
            lapData_2019.m_currentLapInvalid = LapData.m_currentLapInvalid;
            lapData_2019.m_penalties = LapData.m_penalties;
            lapData_2019.m_gridPosition = LapData.m_gridPosition;
            lapData_2019.m_driverStatus = LapData.m_driverStatus;
            lapData_2019.m_resultStatus = LapData.m_resultStatus;
            return lapData_2019;
        }
        /// <summary>
        /// Only slots 0 to 19 are converted, so cars in 2021 slots 21 and 22 do not appear in 2019
        /// lap data.
        /// </summary>
        private static byte[] To_2019_PacketLapData()
        {
            packetlapData_2019.m_header = To_Header_2019(packetlapData.m_header);
            packetlapData_2019.m_lapData1 = To_2019_LapData(packetlapData.m_lapData1, 0);
            packetlapData_2019.m_lapData2 = To_2019_LapData(packetlapData.m_lapData2, 1);
            packetlapData_2019.m_lapData3 = To_2019_LapData(packetlapData.m_lapData3, 2);
            packetlapData_2019.m_lapData4 = To_2019_LapData(packetlapData.m_lapData4, 3);
            packetlapData_2019.m_lapData5 = To_2019_LapData(packetlapData.m_lapData5, 4);
            packetlapData_2019.m_lapData6 = To_2019_LapData(packetlapData.m_lapData6, 5);
            packetlapData_2019.m_lapData7 = To_2019_LapData(packetlapData.m_lapData7, 6);
            packetlapData_2019.m_lapData8 = To_2019_LapData(packetlapData.m_lapData8, 7);
            packetlapData_2019.m_lapData9 = To_2019_LapData(packetlapData.m_lapData9, 8);
            packetlapData_2019.m_lapData10 = To_2019_LapData(packetlapData.m_lapData10, 9);
            packetlapData_2019.m_lapData11 = To_2019_LapData(packetlapData.m_lapData11, 10);
            packetlapData_2019.m_lapData12 = To_2019_LapData(packetlapData.m_lapData12, 11);
            packetlapData_2019.m_lapData13 = To_2019_LapData(packetlapData.m_lapData13, 12);
            packetlapData_2019.m_lapData14 = To_2019_LapData(packetlapData.m_lapData14, 13);
            packetlapData_2019.m_lapData15 = To_2019_LapData(packetlapData.m_lapData15, 14);
            packetlapData_2019.m_lapData16 = To_2019_LapData(packetlapData.m_lapData16, 15);
            packetlapData_2019.m_lapData17 = To_2019_LapData(packetlapData.m_lapData17, 16);
            packetlapData_2019.m_lapData18 = To_2019_LapData(packetlapData.m_lapData18, 17);
            packetlapData_2019.m_lapData19 = To_2019_LapData(packetlapData.m_lapData19, 18);
            packetlapData_2019.m_lapData20 = To_2019_LapData(packetlapData.m_lapData20, 19);
            return ByteCaster.GetBytes<F12019UDPFormat.PacketLapData>(packetlapData_2019);
        }
        /// <summary>
        /// The event code and details are copied as whole fields, as in the 2020 builder.
        /// </summary>
        private static byte[] To_2019_EventData()
        {
            eventData_2019.m_header = To_Header_2019(eventData.m_header);
            eventData_2019.m_eventStringCode = eventData.m_eventStringCode;
            eventData_2019.m_eventDetails = eventData.m_eventDetails;
            return ByteCaster.GetBytes<F12019UDPFormat.EventData>(eventData_2019);
        }
        /// <summary>
        /// Byte-for-byte copy of the name block into the 2019 struct.
        /// </summary>
        private static F12019UDPFormat.m_48Bytes To_2019_m_48Bytes(F12021UDPFormat.m_48Bytes name_bytes)
        {
            m_48Bytes_2019 = ByteCaster.GetStructure<F12019UDPFormat.m_48Bytes>(ByteCaster.GetBytes<F12021UDPFormat.m_48Bytes>(name_bytes));
            return m_48Bytes_2019;

        }
        /// <summary>
        /// The same by-name copy as for 2020, including m_yourTelemetry.
        /// </summary>
        private static F12019UDPFormat.ParticipantData To_2019_ParticipantData(F12021UDPFormat.ParticipantData participantData)
        {
            participantData_2019.m_aiControlled = participantData.m_aiControlled;
            participantData_2019.m_driverId = participantData.m_driverId;
            participantData_2019.m_teamId = participantData.m_teamId;
            participantData_2019.m_raceNumber = participantData.m_raceNumber;
            participantData_2019.m_nationality = participantData.m_nationality;
            participantData_2019.m_name_bytes = To_2019_m_48Bytes(participantData.m_name_bytes);
            participantData_2019.m_yourTelemetry = participantData.m_yourTelemetry;
            return participantData_2019;
        }
        /// <summary>
        /// 20 slots are converted; the copied m_numActiveCars is not capped to 20.
        /// </summary>
        private static byte[] To_2019_PacketParticipantData()
        {

            packetparticipantData_2019.m_header = To_Header_2019(packetparticipantData.m_header);
            packetparticipantData_2019.m_numActiveCars = packetparticipantData.m_numActiveCars;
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
            return ByteCaster.GetBytes<F12019UDPFormat.PacketParticipantData>(packetparticipantData_2019);

        }
        /// <summary>
        /// Builds one car's 2019 setup by name. The 2021 per-wheel tyre pressures are folded into a
        /// single front value and a single rear value, because the 2019 setup has only those two
        /// pressure fields.
        /// </summary>
        private static F12019UDPFormat.CarSetupData To_2019_CarSetupData(F12021UDPFormat.CarSetupData carSetupData)
        {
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
            // The front value is the mean of the two front wheels: 23.0 and 23.4 give 23.2.
            carSetupData_2019.m_frontTyrePressure = Convert.ToSingle((carSetupData.m_TyrePressure_FL + carSetupData.m_TyrePressure_FR) / 2.0);
            carSetupData_2019.m_rearTyrePressure = Convert.ToSingle((carSetupData.m_TyrePressure_RL + carSetupData.m_TyrePressure_FR) / 2.0);
            carSetupData_2019.m_ballast = carSetupData.m_ballast;
            carSetupData_2019.m_fuelLoad = carSetupData.m_fuelLoad;
            return carSetupData_2019;

        }
        /// <summary>
        /// 20 setup slots; slots 21 and 22 of the 2021 packet are not read.
        /// </summary>
        private static byte[] To_2019_PacketCarSetupData()
        {
            packetCarSetupData_2019.m_header = To_Header_2019(packetsetupsData.m_header);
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
            return ByteCaster.GetBytes<F12019UDPFormat.PacketCarSetupData>(packetCarSetupData_2019);

        }
        /// <summary>
        /// Copies every telemetry field by name without rescaling, including surface types.
        /// </summary>
        private static F12019UDPFormat.CarTelemetryData To_2019_CarTelemetryData(F12021UDPFormat.CarTelemetryData carTelemetryData)
        {
            carTelemetryData_2019.m_speed = carTelemetryData.m_speed;
            carTelemetryData_2019.m_throttle = carTelemetryData.m_throttle;
            carTelemetryData_2019.m_steer = carTelemetryData.m_steer;
            carTelemetryData_2019.m_brake = carTelemetryData.m_brake;
            carTelemetryData_2019.m_clutch = carTelemetryData.m_clutch;
            carTelemetryData_2019.m_gear = carTelemetryData.m_gear;

            carTelemetryData_2019.m_engineRPM = carTelemetryData.m_engineRPM;

            carTelemetryData_2019.m_drs = carTelemetryData.m_drs;
            carTelemetryData_2019.m_revLightsPercent = carTelemetryData.m_revLightsPercent;
            carTelemetryData_2019.m_brakesTemperatureRL = carTelemetryData.m_brakesTemperatureRL;
            carTelemetryData_2019.m_brakesTemperatureRR = carTelemetryData.m_brakesTemperatureRR;
            carTelemetryData_2019.m_brakesTemperatureFL = carTelemetryData.m_brakesTemperatureFL;
            carTelemetryData_2019.m_brakesTemperatureFR = carTelemetryData.m_brakesTemperatureFR;
            carTelemetryData_2019.m_tyresSurfaceTemperatureRL = carTelemetryData.m_tyresSurfaceTemperatureRL;
            carTelemetryData_2019.m_tyresSurfaceTemperatureRR = carTelemetryData.m_tyresSurfaceTemperatureRR;
            carTelemetryData_2019.m_tyresSurfaceTemperatureFL = carTelemetryData.m_tyresSurfaceTemperatureFL;
            carTelemetryData_2019.m_tyresSurfaceTemperatureFR = carTelemetryData.m_tyresSurfaceTemperatureFR;
            carTelemetryData_2019.m_tyresInnerTemperatureRL = carTelemetryData.m_tyresInnerTemperatureRL;
            carTelemetryData_2019.m_tyresInnerTemperatureRR = carTelemetryData.m_tyresInnerTemperatureRR;
            carTelemetryData_2019.m_tyresInnerTemperatureFL = carTelemetryData.m_tyresInnerTemperatureFL;
            carTelemetryData_2019.m_tyresInnerTemperatureFR = carTelemetryData.m_tyresInnerTemperatureFR;
            carTelemetryData_2019.m_engineTemperature = carTelemetryData.m_engineTemperature;
            carTelemetryData_2019.m_tyresPressureRL = carTelemetryData.m_tyresPressureRL;
            carTelemetryData_2019.m_tyresPressureRR = carTelemetryData.m_tyresPressureRR;
            carTelemetryData_2019.m_tyresPressureFL = carTelemetryData.m_tyresPressureFL;
            carTelemetryData_2019.m_tyresPressureFR = carTelemetryData.m_tyresPressureFR;
            carTelemetryData_2019.m_surfaceType1 = carTelemetryData.m_surfaceType1;
            carTelemetryData_2019.m_surfaceType2 = carTelemetryData.m_surfaceType2;
            carTelemetryData_2019.m_surfaceType3 = carTelemetryData.m_surfaceType3;
            carTelemetryData_2019.m_surfaceType4 = carTelemetryData.m_surfaceType4;
            return carTelemetryData_2019;


        }
        /// <summary>
        /// 20 cars only; the 2021 packet-level MFD and suggested gear fields are not sent in this
        /// layout.
        /// </summary>
        private static byte[] To_2019_PacketCarTelemetryData()
        {
            PacketCarTelemetryData_2019.m_header = To_Header_2019(packettelemetryData.m_header);
            PacketCarTelemetryData_2019.m_carTelemetryData1 = To_2019_CarTelemetryData(packettelemetryData.m_carTelemetryData1);
            PacketCarTelemetryData_2019.m_carTelemetryData2 = To_2019_CarTelemetryData(packettelemetryData.m_carTelemetryData2);
            PacketCarTelemetryData_2019.m_carTelemetryData3 = To_2019_CarTelemetryData(packettelemetryData.m_carTelemetryData3);
            PacketCarTelemetryData_2019.m_carTelemetryData4 = To_2019_CarTelemetryData(packettelemetryData.m_carTelemetryData4);
            PacketCarTelemetryData_2019.m_carTelemetryData5 = To_2019_CarTelemetryData(packettelemetryData.m_carTelemetryData5);
            PacketCarTelemetryData_2019.m_carTelemetryData6 = To_2019_CarTelemetryData(packettelemetryData.m_carTelemetryData6);
            PacketCarTelemetryData_2019.m_carTelemetryData7 = To_2019_CarTelemetryData(packettelemetryData.m_carTelemetryData7);
            PacketCarTelemetryData_2019.m_carTelemetryData8 = To_2019_CarTelemetryData(packettelemetryData.m_carTelemetryData8);
            PacketCarTelemetryData_2019.m_carTelemetryData9 = To_2019_CarTelemetryData(packettelemetryData.m_carTelemetryData9);
            PacketCarTelemetryData_2019.m_carTelemetryData10 = To_2019_CarTelemetryData(packettelemetryData.m_carTelemetryData10);
            PacketCarTelemetryData_2019.m_carTelemetryData11 = To_2019_CarTelemetryData(packettelemetryData.m_carTelemetryData11);
            PacketCarTelemetryData_2019.m_carTelemetryData12 = To_2019_CarTelemetryData(packettelemetryData.m_carTelemetryData12);
            PacketCarTelemetryData_2019.m_carTelemetryData13 = To_2019_CarTelemetryData(packettelemetryData.m_carTelemetryData13);
            PacketCarTelemetryData_2019.m_carTelemetryData14 = To_2019_CarTelemetryData(packettelemetryData.m_carTelemetryData14);
            PacketCarTelemetryData_2019.m_carTelemetryData15 = To_2019_CarTelemetryData(packettelemetryData.m_carTelemetryData15);
            PacketCarTelemetryData_2019.m_carTelemetryData16 = To_2019_CarTelemetryData(packettelemetryData.m_carTelemetryData16);
            PacketCarTelemetryData_2019.m_carTelemetryData17 = To_2019_CarTelemetryData(packettelemetryData.m_carTelemetryData17);
            PacketCarTelemetryData_2019.m_carTelemetryData18 = To_2019_CarTelemetryData(packettelemetryData.m_carTelemetryData18);
            PacketCarTelemetryData_2019.m_carTelemetryData19 = To_2019_CarTelemetryData(packettelemetryData.m_carTelemetryData19);
            PacketCarTelemetryData_2019.m_carTelemetryData20 = To_2019_CarTelemetryData(packettelemetryData.m_carTelemetryData20);
            return ByteCaster.GetBytes<F12019UDPFormat.PacketCarTelemetryData>(PacketCarTelemetryData_2019);
        }

        /// <summary>
        /// Same merge of status and damage as for 2020, without the DRS activation distance, tyre
        /// age and DRS fault fields.
        /// </summary>
        private static F12019UDPFormat.CarStatusData To_2019_CarStatusData(F12021UDPFormat.CarStatusData carStatusData, F12021UDPFormat.CarDamageData carDamageData)
        {
            carStatusData_2019.m_tractionControl = carStatusData.m_tractionControl;
            carStatusData_2019.m_antiLockBrakes = carStatusData.m_antiLockBrakes;
            carStatusData_2019.m_fuelMix = carStatusData.m_fuelMix;
            carStatusData_2019.m_frontBrakeBias = carStatusData.m_frontBrakeBias;
            carStatusData_2019.m_pitLimiterStatus = carStatusData.m_pitLimiterStatus;
            carStatusData_2019.m_fuelintank = carStatusData.m_fuelintank;
            carStatusData_2019.m_fuelCapacity = carStatusData.m_fuelCapacity;
            carStatusData_2019.m_fuelRemainingLaps = carStatusData.m_fuelRemainingLaps;
            carStatusData_2019.m_maxRPM = carStatusData.m_maxRPM;
            carStatusData_2019.m_idleRPM = carStatusData.m_idleRPM;
            carStatusData_2019.m_maxGears = carStatusData.m_maxGears;
            carStatusData_2019.m_drsAllowed = carStatusData.m_drsAllowed;
            // Same byte conversion as for 2020: a value outside 0 to 255 throws OverflowException.
            carStatusData_2019.m_tyresWearRL = Convert.ToByte(carDamageData.m_tyresWearRL);
            carStatusData_2019.m_tyresWearRR = Convert.ToByte(carDamageData.m_tyresWearRR);
            carStatusData_2019.m_tyresWearFL = Convert.ToByte(carDamageData.m_tyresWearFL);
            carStatusData_2019.m_tyresWearFR = Convert.ToByte(carDamageData.m_tyresWearFR);
            carStatusData_2019.m_tyresDamageRL = carDamageData.m_tyresDamageRL;
            carStatusData_2019.m_tyresDamageRR = carDamageData.m_tyresDamageRR;
            carStatusData_2019.m_tyresDamageFL = carDamageData.m_tyresDamageFL;
            carStatusData_2019.m_tyresDamageFR = carDamageData.m_tyresDamageFR;
            carStatusData_2019.m_frontLeftWingDamage = carDamageData.m_frontLeftWingDamage;
            carStatusData_2019.m_frontRightWingDamage = carDamageData.m_frontRightWingDamage;
            carStatusData_2019.m_rearWingDamage = carDamageData.m_rearWingDamage;
            carStatusData_2019.m_engineDamage = carDamageData.m_engineDamage;
            carStatusData_2019.m_gearBoxDamage = carDamageData.m_gearBoxDamage;
            carStatusData_2019.m_actualTyreCompound = carStatusData.m_actualTyreCompound;
            carStatusData_2019.m_tyreVisualCompound = carStatusData.m_tyreVisualCompound;
            carStatusData_2019.m_vehicleFiaFlags = carStatusData.m_vehicleFiaFlags;
            carStatusData_2019.m_ersStoreEnergy = carStatusData.m_ersStoreEnergy;
            carStatusData_2019.m_ersDeployMode = carStatusData.m_ersDeployMode;
            carStatusData_2019.m_ersHarvestedThisLapMGUK = carStatusData.m_ersHarvestedThisLapMGUK;
            carStatusData_2019.m_ersHarvestedThisLapMGUH = carStatusData.m_ersHarvestedThisLapMGUH;
            carStatusData_2019.m_ersDeployedThisLap = carStatusData.m_ersDeployedThisLap;
            return carStatusData_2019;

        }
        /// <summary>
        /// Pairs status slot N with damage slot N for the first 20 cars.
        /// </summary>
        private static byte[] To_2019_PacketCarStatusData()
        {
            packetCarStatusData_2019.m_header = To_Header_2019(packetstatusData.m_header);
            packetCarStatusData_2019.m_carStatusData1 = To_2019_CarStatusData(packetstatusData.m_carStatusData1, packetCarDamageData.m_carDamageData_1);
            packetCarStatusData_2019.m_carStatusData2 = To_2019_CarStatusData(packetstatusData.m_carStatusData2, packetCarDamageData.m_carDamageData_2);
            packetCarStatusData_2019.m_carStatusData3 = To_2019_CarStatusData(packetstatusData.m_carStatusData3, packetCarDamageData.m_carDamageData_3);
            packetCarStatusData_2019.m_carStatusData4 = To_2019_CarStatusData(packetstatusData.m_carStatusData4, packetCarDamageData.m_carDamageData_4);
            packetCarStatusData_2019.m_carStatusData5 = To_2019_CarStatusData(packetstatusData.m_carStatusData5, packetCarDamageData.m_carDamageData_5);
            packetCarStatusData_2019.m_carStatusData6 = To_2019_CarStatusData(packetstatusData.m_carStatusData6, packetCarDamageData.m_carDamageData_6);
            packetCarStatusData_2019.m_carStatusData7 = To_2019_CarStatusData(packetstatusData.m_carStatusData7, packetCarDamageData.m_carDamageData_7);
            packetCarStatusData_2019.m_carStatusData8 = To_2019_CarStatusData(packetstatusData.m_carStatusData8, packetCarDamageData.m_carDamageData_8);
            packetCarStatusData_2019.m_carStatusData9 = To_2019_CarStatusData(packetstatusData.m_carStatusData9, packetCarDamageData.m_carDamageData_9);
            packetCarStatusData_2019.m_carStatusData10 = To_2019_CarStatusData(packetstatusData.m_carStatusData10, packetCarDamageData.m_carDamageData_10);
            packetCarStatusData_2019.m_carStatusData11 = To_2019_CarStatusData(packetstatusData.m_carStatusData11, packetCarDamageData.m_carDamageData_11);
            packetCarStatusData_2019.m_carStatusData12 = To_2019_CarStatusData(packetstatusData.m_carStatusData12, packetCarDamageData.m_carDamageData_12);
            packetCarStatusData_2019.m_carStatusData13 = To_2019_CarStatusData(packetstatusData.m_carStatusData13, packetCarDamageData.m_carDamageData_13);
            packetCarStatusData_2019.m_carStatusData14 = To_2019_CarStatusData(packetstatusData.m_carStatusData14, packetCarDamageData.m_carDamageData_14);
            packetCarStatusData_2019.m_carStatusData15 = To_2019_CarStatusData(packetstatusData.m_carStatusData15, packetCarDamageData.m_carDamageData_15);
            packetCarStatusData_2019.m_carStatusData16 = To_2019_CarStatusData(packetstatusData.m_carStatusData16, packetCarDamageData.m_carDamageData_16);
            packetCarStatusData_2019.m_carStatusData17 = To_2019_CarStatusData(packetstatusData.m_carStatusData17, packetCarDamageData.m_carDamageData_17);
            packetCarStatusData_2019.m_carStatusData18 = To_2019_CarStatusData(packetstatusData.m_carStatusData18, packetCarDamageData.m_carDamageData_18);
            packetCarStatusData_2019.m_carStatusData19 = To_2019_CarStatusData(packetstatusData.m_carStatusData19, packetCarDamageData.m_carDamageData_19);
            packetCarStatusData_2019.m_carStatusData20 = To_2019_CarStatusData(packetstatusData.m_carStatusData20, packetCarDamageData.m_carDamageData_20);

            return ByteCaster.GetBytes<F12019UDPFormat.PacketCarStatusData>(packetCarStatusData_2019);


        }
        #endregion
        #region "2018"
        /// <summary>
        /// The 2018 header has no game version fields. The format is forced to 2018 and the packet
        /// id becomes a plain byte of the same number.
        /// </summary>
        private static F12018UDPFormat.PacketHeader To_Header_2018(F12021UDPFormat.PacketHeader PacketHeader)
        {
            header_2018.m_packetFormat = 2018;
            header_2018.m_packetVersion = PacketHeader.m_packetVersion;
            // The enum is cast to a byte, so a 2021 id with value 7 is sent as 7.
            header_2018.m_packetId = (byte)PacketHeader.m_packetId;
            header_2018.m_sessionUID = PacketHeader.m_sessionUID;
            header_2018.m_sessionTime = PacketHeader.m_sessionTime;
            header_2018.m_frameIdentifier = PacketHeader.m_frameIdentifier;
            header_2018.m_playerCarIndex = PacketHeader.m_playerCarIndex;
            return header_2018;
        }
        /// <summary>
        /// Byte-level reinterpretation of one car's motion into the 2018 struct.
        /// </summary>
        private static F12018UDPFormat.CarMotionData To_2018_CarMotionData(F12021UDPFormat.CarMotionData CarMotionData)
        {
            F12018UDPFormat.CarMotionData carMotionData_2018;
            carMotionData_2018 = ByteCaster.GetStructure<F12018UDPFormat.CarMotionData>(ByteCaster.GetBytes<F12021UDPFormat.CarMotionData>(CarMotionData));
            return carMotionData_2018;
        }
        /// <summary>
        /// Built the same way as the 2019 motion packet: 20 reinterpreted car entries plus the
        /// player-only fields copied by name.
        /// </summary>
        private static byte[] To_2018_PacketMotionData()
        {
            packetmotionData_2018.m_header = To_Header_2018(packetmotionData.m_header);
            packetmotionData_2018.m_carMotionData1 = To_2018_CarMotionData(packetmotionData.m_carMotionData1);
            packetmotionData_2018.m_carMotionData2 = To_2018_CarMotionData(packetmotionData.m_carMotionData2);
            packetmotionData_2018.m_carMotionData3 = To_2018_CarMotionData(packetmotionData.m_carMotionData3);
            packetmotionData_2018.m_carMotionData4 = To_2018_CarMotionData(packetmotionData.m_carMotionData4);
            packetmotionData_2018.m_carMotionData5 = To_2018_CarMotionData(packetmotionData.m_carMotionData5);
            packetmotionData_2018.m_carMotionData6 = To_2018_CarMotionData(packetmotionData.m_carMotionData6);
            packetmotionData_2018.m_carMotionData7 = To_2018_CarMotionData(packetmotionData.m_carMotionData7);
            packetmotionData_2018.m_carMotionData8 = To_2018_CarMotionData(packetmotionData.m_carMotionData8);
            packetmotionData_2018.m_carMotionData9 = To_2018_CarMotionData(packetmotionData.m_carMotionData9);
            packetmotionData_2018.m_carMotionData10 = To_2018_CarMotionData(packetmotionData.m_carMotionData10);
            packetmotionData_2018.m_carMotionData11 = To_2018_CarMotionData(packetmotionData.m_carMotionData11);
            packetmotionData_2018.m_carMotionData12 = To_2018_CarMotionData(packetmotionData.m_carMotionData12);
            packetmotionData_2018.m_carMotionData13 = To_2018_CarMotionData(packetmotionData.m_carMotionData13);
            packetmotionData_2018.m_carMotionData14 = To_2018_CarMotionData(packetmotionData.m_carMotionData14);
            packetmotionData_2018.m_carMotionData15 = To_2018_CarMotionData(packetmotionData.m_carMotionData15);
            packetmotionData_2018.m_carMotionData16 = To_2018_CarMotionData(packetmotionData.m_carMotionData16);
            packetmotionData_2018.m_carMotionData17 = To_2018_CarMotionData(packetmotionData.m_carMotionData17);
            packetmotionData_2018.m_carMotionData18 = To_2018_CarMotionData(packetmotionData.m_carMotionData18);
            packetmotionData_2018.m_carMotionData19 = To_2018_CarMotionData(packetmotionData.m_carMotionData19);
            packetmotionData_2018.m_carMotionData20 = To_2018_CarMotionData(packetmotionData.m_carMotionData20);
            packetmotionData_2018.m_suspensionPositionRL = packetmotionData.m_suspensionPositionRL;
            packetmotionData_2018.m_suspensionPositionRR = packetmotionData.m_suspensionPositionRR;
            packetmotionData_2018.m_suspensionPositionFL = packetmotionData.m_suspensionPositionFL;
            packetmotionData_2018.m_suspensionPositionFR = packetmotionData.m_suspensionPositionFR;
            packetmotionData_2018.m_suspensionVelocityRL = packetmotionData.m_suspensionVelocityRL;
            packetmotionData_2018.m_suspensionVelocityRR = packetmotionData.m_suspensionVelocityRR;
            packetmotionData_2018.m_suspensionVelocityFL = packetmotionData.m_suspensionVelocityFL;
            packetmotionData_2018.m_suspensionVelocityFR = packetmotionData.m_suspensionVelocityFR;
            packetmotionData_2018.m_suspensionAccelerationRL = packetmotionData.m_suspensionAccelerationRL;
            packetmotionData_2018.m_suspensionAccelerationRR = packetmotionData.m_suspensionAccelerationRR;
            packetmotionData_2018.m_suspensionAccelerationFL = packetmotionData.m_suspensionAccelerationFL;
            packetmotionData_2018.m_suspensionAccelerationFR = packetmotionData.m_suspensionAccelerationFR;
            packetmotionData_2018.m_wheelSpeedRL = packetmotionData.m_wheelSpeedRL;
            packetmotionData_2018.m_wheelSpeedRR = packetmotionData.m_wheelSpeedRR;
            packetmotionData_2018.m_wheelSpeedFL = packetmotionData.m_wheelSpeedFL;
            packetmotionData_2018.m_wheelSpeedFR = packetmotionData.m_wheelSpeedFR;
            packetmotionData_2018.m_wheelSlipRL = packetmotionData.m_wheelSlipRL;
            packetmotionData_2018.m_wheelSlipRR = packetmotionData.m_wheelSlipRR;
            packetmotionData_2018.m_wheelSlipFL = packetmotionData.m_wheelSlipFL;
            packetmotionData_2018.m_wheelSlipFR = packetmotionData.m_wheelSlipFR;
            packetmotionData_2018.m_localVelocityX = packetmotionData.m_localVelocityX;
            packetmotionData_2018.m_localVelocityY = packetmotionData.m_localVelocityY;
            packetmotionData_2018.m_localVelocityZ = packetmotionData.m_localVelocityZ;
            packetmotionData_2018.m_angularVelocityX = packetmotionData.m_angularVelocityX;
            packetmotionData_2018.m_angularVelocityY = packetmotionData.m_angularVelocityY;
            packetmotionData_2018.m_angularVelocityZ = packetmotionData.m_angularVelocityZ;
            packetmotionData_2018.m_angularAccelerationX = packetmotionData.m_angularAccelerationX;
            packetmotionData_2018.m_angularAccelerationY = packetmotionData.m_angularAccelerationY;
            packetmotionData_2018.m_angularAccelerationZ = packetmotionData.m_angularAccelerationZ;
            packetmotionData_2018.m_frontWheelsAngle = packetmotionData.m_frontWheelsAngle;
            return ByteCaster.GetBytes<F12018UDPFormat.PacketMotionData>(packetmotionData_2018);
        }
        /// <summary>
        /// Copies a zone's start and flag into the shared 2018 zone.
        /// </summary>
        private static F12018UDPFormat.MarshalZone To_2018_MarshalZone(F12021UDPFormat.MarshalZone marshalZone)
        {
            marshalZone_2018.m_zoneStart = marshalZone.m_zoneStart;
            marshalZone_2018.m_zoneFlag = marshalZone.m_zoneFlag;
            return marshalZone_2018;
        }
        /// <summary>
        /// Builds the 2018 session datagram the same way as 2019, with the same lap substitution
        /// and a plain byte cast of the session type.
        /// </summary>
        private static byte[] To_2018_SessionData()
        {
            sessionData_2018.m_header = To_Header_2018(sessionData.m_header);
            sessionData_2018.m_weather = sessionData.m_weather;
            sessionData_2018.m_trackTemperature = sessionData.m_trackTemperature;
            sessionData_2018.m_airTemperature = sessionData.m_airTemperature;
            if (sessionData.m_totalLaps == 200)
            {
                sessionData_2018.m_totalLaps = 79;
            }
            else
            {
                sessionData_2018.m_totalLaps = sessionData.m_totalLaps;
            }
            sessionData_2018.m_trackLength = sessionData.m_trackLength;
            sessionData_2018.m_sessionType = (byte)sessionData.m_sessionType;
            sessionData_2018.m_trackId = sessionData.m_trackId;
            sessionData_2018.m_formula = sessionData.m_formula;
            sessionData_2018.m_sessionTimeLeft = sessionData.m_sessionTimeLeft;
            sessionData_2018.m_sessionDuration = sessionData.m_sessionDuration;
            sessionData_2018.m_pitSpeedLimit = sessionData.m_pitSpeedLimit;
            sessionData_2018.m_gamePaused = sessionData.m_gamePaused;
            sessionData_2018.m_isSpectating = sessionData.m_isSpectating;
            sessionData_2018.m_spectatorCarIndex = sessionData.m_spectatorCarIndex;
            sessionData_2018.m_sliProNativeSupport = sessionData.m_sliProNativeSupport;
            sessionData_2018.m_numMarshalZones = sessionData.m_numMarshalZones;
            sessionData_2018.m_marshalZones1 = To_2018_MarshalZone(sessionData.m_marshalZones1);
            sessionData_2018.m_marshalZones2 = To_2018_MarshalZone(sessionData.m_marshalZones2);
            sessionData_2018.m_marshalZones3 = To_2018_MarshalZone(sessionData.m_marshalZones3);
            sessionData_2018.m_marshalZones4 = To_2018_MarshalZone(sessionData.m_marshalZones4);
            sessionData_2018.m_marshalZones5 = To_2018_MarshalZone(sessionData.m_marshalZones5);
            sessionData_2018.m_marshalZones6 = To_2018_MarshalZone(sessionData.m_marshalZones6);
            sessionData_2018.m_marshalZones7 = To_2018_MarshalZone(sessionData.m_marshalZones7);
            sessionData_2018.m_marshalZones8 = To_2018_MarshalZone(sessionData.m_marshalZones8);
            sessionData_2018.m_marshalZones9 = To_2018_MarshalZone(sessionData.m_marshalZones9);
            sessionData_2018.m_marshalZones10 = To_2018_MarshalZone(sessionData.m_marshalZones10);
            sessionData_2018.m_marshalZones11 = To_2018_MarshalZone(sessionData.m_marshalZones11);
            sessionData_2018.m_marshalZones12 = To_2018_MarshalZone(sessionData.m_marshalZones12);
            sessionData_2018.m_marshalZones13 = To_2018_MarshalZone(sessionData.m_marshalZones13);
            sessionData_2018.m_marshalZones14 = To_2018_MarshalZone(sessionData.m_marshalZones14);
            sessionData_2018.m_marshalZones15 = To_2018_MarshalZone(sessionData.m_marshalZones15);
            sessionData_2018.m_marshalZones16 = To_2018_MarshalZone(sessionData.m_marshalZones16);
            sessionData_2018.m_marshalZones17 = To_2018_MarshalZone(sessionData.m_marshalZones17);
            sessionData_2018.m_marshalZones18 = To_2018_MarshalZone(sessionData.m_marshalZones18);
            sessionData_2018.m_marshalZones19 = To_2018_MarshalZone(sessionData.m_marshalZones19);
            sessionData_2018.m_marshalZones20 = To_2018_MarshalZone(sessionData.m_marshalZones20);
            sessionData_2018.m_marshalZones21 = To_2018_MarshalZone(sessionData.m_marshalZones21);
            sessionData_2018.m_safetyCarStatus = sessionData.m_safetyCarStatus;
            sessionData_2018.m_networkGame = sessionData.m_networkGame;
            return ByteCaster.GetBytes<F12018UDPFormat.SessionData>(sessionData_2018);


        }
        /// <summary>
        /// Builds one car's 2018 lap entry; the units are the same as in the 2019 entry, with float
        /// seconds for lap and sector times and the best lap taken from bestTimesArray.
        /// </summary>
        private static F12018UDPFormat.LapData To_2018_LapData(F12021UDPFormat.LapData LapData, int driveridx)
        {
            lapData_2018.m_lastLapTime = Convert.ToSingle(LapData.m_lastLapTimeInMS / 1000.0);
            lapData_2018.m_currentLapTime = Convert.ToSingle(LapData.m_currentLapTimeInMS / 1000.0);
            lapData_2018.m_bestLapTime = bestTimesArray[driveridx].m_bestLapTime;
            // For example, 31002 ms becomes 31.002.
            lapData_2018.m_sector1Time = Convert.ToSingle(LapData.m_sector1TimeInMS / 1000.0);
            lapData_2018.m_sector2Time = Convert.ToSingle(LapData.m_sector2TimeInMS / 1000.0);
            lapData_2018.m_lapDistance = LapData.m_lapDistance;
            lapData_2018.m_totalDistance = LapData.m_totalDistance;
            lapData_2018.m_safetyCarDelta = LapData.m_safetyCarDelta;
            lapData_2018.m_carPosition = LapData.m_carPosition;
            lapData_2018.m_currentLapNum = LapData.m_currentLapNum;
            lapData_2018.m_pitStatus = LapData.m_pitStatus;
            lapData_2018.m_sector = LapData.m_sector;
            lapData_2018.m_currentLapInvalid = LapData.m_currentLapInvalid;
            lapData_2018.m_penalties = LapData.m_penalties;
            lapData_2018.m_gridPosition = LapData.m_gridPosition;
            lapData_2018.m_driverStatus = LapData.m_driverStatus;
            lapData_2018.m_resultStatus = LapData.m_resultStatus;
            return lapData_2018;
        }
        /// <summary>
        /// 20 slots, each paired with bestTimesArray at the same index.
        /// </summary>
        private static byte[] To_2018_PacketLapData()
        {

            packetlapData_2018.m_header = To_Header_2018(packetlapData.m_header);
            packetlapData_2018.m_lapData1 = To_2018_LapData(packetlapData.m_lapData1, 0);
            packetlapData_2018.m_lapData2 = To_2018_LapData(packetlapData.m_lapData2, 1);
            packetlapData_2018.m_lapData3 = To_2018_LapData(packetlapData.m_lapData3, 2);
            packetlapData_2018.m_lapData4 = To_2018_LapData(packetlapData.m_lapData4, 3);
            packetlapData_2018.m_lapData5 = To_2018_LapData(packetlapData.m_lapData5, 4);
            packetlapData_2018.m_lapData6 = To_2018_LapData(packetlapData.m_lapData6, 5);
            packetlapData_2018.m_lapData7 = To_2018_LapData(packetlapData.m_lapData7, 6);
            packetlapData_2018.m_lapData8 = To_2018_LapData(packetlapData.m_lapData8, 7);
            packetlapData_2018.m_lapData9 = To_2018_LapData(packetlapData.m_lapData9, 8);
            packetlapData_2018.m_lapData10 = To_2018_LapData(packetlapData.m_lapData10, 9);
            packetlapData_2018.m_lapData11 = To_2018_LapData(packetlapData.m_lapData11, 10);
            packetlapData_2018.m_lapData12 = To_2018_LapData(packetlapData.m_lapData12, 11);
            packetlapData_2018.m_lapData13 = To_2018_LapData(packetlapData.m_lapData13, 12);
            packetlapData_2018.m_lapData14 = To_2018_LapData(packetlapData.m_lapData14, 13);
            packetlapData_2018.m_lapData15 = To_2018_LapData(packetlapData.m_lapData15, 14);
            packetlapData_2018.m_lapData16 = To_2018_LapData(packetlapData.m_lapData16, 15);
            packetlapData_2018.m_lapData17 = To_2018_LapData(packetlapData.m_lapData17, 16);
            packetlapData_2018.m_lapData18 = To_2018_LapData(packetlapData.m_lapData18, 17);
            packetlapData_2018.m_lapData19 = To_2018_LapData(packetlapData.m_lapData19, 18);
            packetlapData_2018.m_lapData20 = To_2018_LapData(packetlapData.m_lapData20, 19);

            return ByteCaster.GetBytes<F12018UDPFormat.PacketLapData>(packetlapData_2018);

        }
        /// <summary>
        /// Only the first three elements of m_eventDetails are copied, element by element, into the
        /// existing 2018 array. Both arrays must exist and hold at least three elements, or the
        /// exception leaves F12021_to_Universal.
        /// </summary>
        private static byte[] To_2018_EventData()
        {
            eventData_2018.m_header = To_Header_2018(eventData.m_header);
            eventData_2018.m_eventStringCode = eventData.m_eventStringCode;
            eventData_2018.m_eventDetails[0] = eventData.m_eventDetails[0];
            eventData_2018.m_eventDetails[1] = eventData.m_eventDetails[1];
            eventData_2018.m_eventDetails[2] = eventData.m_eventDetails[2];
            return ByteCaster.GetBytes<F12018UDPFormat.EventData>(eventData_2018);
        }
        /// <summary>
        /// Byte-for-byte copy of the name block into the 2018 struct.
        /// </summary>
        private static F12018UDPFormat.m_48Bytes To_2018_m_48Bytes(F12021UDPFormat.m_48Bytes name_bytes)
        {
            m_48Bytes_2018 = ByteCaster.GetStructure<F12018UDPFormat.m_48Bytes>(ByteCaster.GetBytes<F12021UDPFormat.m_48Bytes>(name_bytes));
            return m_48Bytes_2018;

        }
        /// <summary>
        /// The 2018 participant has no m_yourTelemetry, so only five identity fields and the name
        /// are copied.
        /// </summary>
        private static F12018UDPFormat.ParticipantData To_2018_ParticipantData(F12021UDPFormat.ParticipantData participantData)
        {
            participantData_2018.m_aiControlled = participantData.m_aiControlled;
            participantData_2018.m_driverId = participantData.m_driverId;
            participantData_2018.m_teamId = participantData.m_teamId;
            participantData_2018.m_raceNumber = participantData.m_raceNumber;
            participantData_2018.m_nationality = participantData.m_nationality;
            participantData_2018.m_name_bytes = To_2018_m_48Bytes(participantData.m_name_bytes);
            return participantData_2018;

        }
        /// <summary>
        /// 20 participant slots, as in 2019.
        /// </summary>
        private static byte[] To_2018_PacketParticipantData()
        {

            packetparticipantData_2018.m_header = To_Header_2018(packetparticipantData.m_header);
            packetparticipantData_2018.m_numActiveCars = packetparticipantData.m_numActiveCars;
            packetparticipantData_2018.m_participants1 = To_2018_ParticipantData(packetparticipantData.m_participants1);
            packetparticipantData_2018.m_participants2 = To_2018_ParticipantData(packetparticipantData.m_participants2);
            packetparticipantData_2018.m_participants3 = To_2018_ParticipantData(packetparticipantData.m_participants3);
            packetparticipantData_2018.m_participants4 = To_2018_ParticipantData(packetparticipantData.m_participants4);
            packetparticipantData_2018.m_participants5 = To_2018_ParticipantData(packetparticipantData.m_participants5);
            packetparticipantData_2018.m_participants6 = To_2018_ParticipantData(packetparticipantData.m_participants6);
            packetparticipantData_2018.m_participants7 = To_2018_ParticipantData(packetparticipantData.m_participants7);
            packetparticipantData_2018.m_participants8 = To_2018_ParticipantData(packetparticipantData.m_participants8);
            packetparticipantData_2018.m_participants9 = To_2018_ParticipantData(packetparticipantData.m_participants9);
            packetparticipantData_2018.m_participants10 = To_2018_ParticipantData(packetparticipantData.m_participants10);
            packetparticipantData_2018.m_participants11 = To_2018_ParticipantData(packetparticipantData.m_participants11);
            packetparticipantData_2018.m_participants12 = To_2018_ParticipantData(packetparticipantData.m_participants12);
            packetparticipantData_2018.m_participants13 = To_2018_ParticipantData(packetparticipantData.m_participants13);
            packetparticipantData_2018.m_participants14 = To_2018_ParticipantData(packetparticipantData.m_participants14);
            packetparticipantData_2018.m_participants15 = To_2018_ParticipantData(packetparticipantData.m_participants15);
            packetparticipantData_2018.m_participants16 = To_2018_ParticipantData(packetparticipantData.m_participants16);
            packetparticipantData_2018.m_participants17 = To_2018_ParticipantData(packetparticipantData.m_participants17);
            packetparticipantData_2018.m_participants18 = To_2018_ParticipantData(packetparticipantData.m_participants18);
            packetparticipantData_2018.m_participants19 = To_2018_ParticipantData(packetparticipantData.m_participants19);
            packetparticipantData_2018.m_participants20 = To_2018_ParticipantData(packetparticipantData.m_participants20);
            return ByteCaster.GetBytes<F12018UDPFormat.PacketParticipantData>(packetparticipantData_2018);

        }
        /// <summary>
        /// Builds one car's 2018 setup by name with the same folding of tyre pressures into front
        /// and rear values as in 2019.
        /// </summary>
        private static F12018UDPFormat.CarSetupData To_2018_CarSetupData(F12021UDPFormat.CarSetupData carSetupData)
        {
            carSetupData_2018.m_frontWing = carSetupData.m_frontWing;
            carSetupData_2018.m_rearWing = carSetupData.m_rearWing;
            carSetupData_2018.m_Differential_onThrottle = carSetupData.m_Differential_onThrottle;
            carSetupData_2018.m_Differential_offThrottle = carSetupData.m_Differential_offThrottle;
            carSetupData_2018.m_frontCamber = carSetupData.m_frontCamber;
            carSetupData_2018.m_rearCamber = carSetupData.m_rearCamber;
            carSetupData_2018.m_frontToe = carSetupData.m_frontToe;
            carSetupData_2018.m_rearToe = carSetupData.m_rearToe;
            carSetupData_2018.m_frontSuspension = carSetupData.m_frontSuspension;
            carSetupData_2018.m_rearSuspension = carSetupData.m_rearSuspension;
            carSetupData_2018.m_frontAntiRollBar = carSetupData.m_frontAntiRollBar;
            carSetupData_2018.m_rearAntiRollBar = carSetupData.m_rearAntiRollBar;
            carSetupData_2018.m_frontSuspensionHeight = carSetupData.m_frontSuspensionHeight;
            carSetupData_2018.m_rearSuspensionHeight = carSetupData.m_rearSuspensionHeight;
            carSetupData_2018.m_brakePressure = carSetupData.m_brakePressure;
            carSetupData_2018.m_brakeBias = carSetupData.m_brakeBias;
            // Mean of the two front wheels, for example 22.8 and 23.2 give 23.0.
            carSetupData_2018.m_frontTyrePressure = Convert.ToSingle((carSetupData.m_TyrePressure_FL + carSetupData.m_TyrePressure_FR) / 2.0);
            carSetupData_2018.m_rearTyrePressure = Convert.ToSingle((carSetupData.m_TyrePressure_RL + carSetupData.m_TyrePressure_FR) / 2.0);
            carSetupData_2018.m_ballast = carSetupData.m_ballast;
            carSetupData_2018.m_fuelLoad = carSetupData.m_fuelLoad;
            return carSetupData_2018;

        }
        /// <summary>
        /// 20 setup slots from the cached 2021 setup packet.
        /// </summary>
        private static byte[] To_2018_PacketCarSetupData()
        {
            packetCarSetupData_2018.m_header = To_Header_2018(packetsetupsData.m_header);
            packetCarSetupData_2018.m_carSetups1 = To_2018_CarSetupData(packetsetupsData.m_carSetups1);
            packetCarSetupData_2018.m_carSetups2 = To_2018_CarSetupData(packetsetupsData.m_carSetups2);
            packetCarSetupData_2018.m_carSetups3 = To_2018_CarSetupData(packetsetupsData.m_carSetups3);
            packetCarSetupData_2018.m_carSetups4 = To_2018_CarSetupData(packetsetupsData.m_carSetups4);
            packetCarSetupData_2018.m_carSetups5 = To_2018_CarSetupData(packetsetupsData.m_carSetups5);
            packetCarSetupData_2018.m_carSetups6 = To_2018_CarSetupData(packetsetupsData.m_carSetups6);
            packetCarSetupData_2018.m_carSetups7 = To_2018_CarSetupData(packetsetupsData.m_carSetups7);
            packetCarSetupData_2018.m_carSetups8 = To_2018_CarSetupData(packetsetupsData.m_carSetups8);
            packetCarSetupData_2018.m_carSetups9 = To_2018_CarSetupData(packetsetupsData.m_carSetups9);
            packetCarSetupData_2018.m_carSetups10 = To_2018_CarSetupData(packetsetupsData.m_carSetups10);
            packetCarSetupData_2018.m_carSetups11 = To_2018_CarSetupData(packetsetupsData.m_carSetups11);
            packetCarSetupData_2018.m_carSetups12 = To_2018_CarSetupData(packetsetupsData.m_carSetups12);
            packetCarSetupData_2018.m_carSetups13 = To_2018_CarSetupData(packetsetupsData.m_carSetups13);
            packetCarSetupData_2018.m_carSetups14 = To_2018_CarSetupData(packetsetupsData.m_carSetups14);
            packetCarSetupData_2018.m_carSetups15 = To_2018_CarSetupData(packetsetupsData.m_carSetups15);
            packetCarSetupData_2018.m_carSetups16 = To_2018_CarSetupData(packetsetupsData.m_carSetups16);
            packetCarSetupData_2018.m_carSetups17 = To_2018_CarSetupData(packetsetupsData.m_carSetups17);
            packetCarSetupData_2018.m_carSetups18 = To_2018_CarSetupData(packetsetupsData.m_carSetups18);
            packetCarSetupData_2018.m_carSetups19 = To_2018_CarSetupData(packetsetupsData.m_carSetups19);
            packetCarSetupData_2018.m_carSetups20 = To_2018_CarSetupData(packetsetupsData.m_carSetups20);
            return ByteCaster.GetBytes<F12018UDPFormat.PacketCarSetupData>(packetCarSetupData_2018);

        }
        /// <summary>
        /// Builds one car's 2018 telemetry. Throttle, steer and brake are rescaled from fractions
        /// into whole numbers, while the other values are copied; surface types are not part of
        /// this layout.
        /// </summary>
        private static F12018UDPFormat.CarTelemetryData To_2018_CarTelemetryData(F12021UDPFormat.CarTelemetryData carTelemetryData)
        {
            carTelemetryData_2018.m_speed = carTelemetryData.m_speed;
            // Multiplies by 100 and converts to a byte with rounding; 0.734 becomes 73. A value
            // outside 0 to 255 after scaling throws OverflowException.
            carTelemetryData_2018.m_throttle = Convert.ToByte(carTelemetryData.m_throttle * 100.0);
            // Signed conversion: -0.5 becomes -50 and 1.0 becomes 100; a result outside -128 to
            // 127 throws OverflowException.
            carTelemetryData_2018.m_steer = Convert.ToSByte(carTelemetryData.m_steer * 100.0);
            // Same scaling as throttle, for example 0.25 becomes 25.
            carTelemetryData_2018.m_brake = Convert.ToByte(carTelemetryData.m_brake * 100.0);
            carTelemetryData_2018.m_clutch = carTelemetryData.m_clutch;
            carTelemetryData_2018.m_gear = carTelemetryData.m_gear;

            carTelemetryData_2018.m_engineRPM = carTelemetryData.m_engineRPM;

            carTelemetryData_2018.m_drs = carTelemetryData.m_drs;
            carTelemetryData_2018.m_revLightsPercent = carTelemetryData.m_revLightsPercent;
            carTelemetryData_2018.m_brakesTemperatureRL = carTelemetryData.m_brakesTemperatureRL;
            carTelemetryData_2018.m_brakesTemperatureRR = carTelemetryData.m_brakesTemperatureRR;
            carTelemetryData_2018.m_brakesTemperatureFL = carTelemetryData.m_brakesTemperatureFL;
            carTelemetryData_2018.m_brakesTemperatureFR = carTelemetryData.m_brakesTemperatureFR;
            carTelemetryData_2018.m_tyresSurfaceTemperatureRL = carTelemetryData.m_tyresSurfaceTemperatureRL;
            carTelemetryData_2018.m_tyresSurfaceTemperatureRR = carTelemetryData.m_tyresSurfaceTemperatureRR;
            carTelemetryData_2018.m_tyresSurfaceTemperatureFL = carTelemetryData.m_tyresSurfaceTemperatureFL;
            carTelemetryData_2018.m_tyresSurfaceTemperatureFR = carTelemetryData.m_tyresSurfaceTemperatureFR;
            carTelemetryData_2018.m_tyresInnerTemperatureRL = carTelemetryData.m_tyresInnerTemperatureRL;
            carTelemetryData_2018.m_tyresInnerTemperatureRR = carTelemetryData.m_tyresInnerTemperatureRR;
            carTelemetryData_2018.m_tyresInnerTemperatureFL = carTelemetryData.m_tyresInnerTemperatureFL;
            carTelemetryData_2018.m_tyresInnerTemperatureFR = carTelemetryData.m_tyresInnerTemperatureFR;
            carTelemetryData_2018.m_engineTemperature = carTelemetryData.m_engineTemperature;
            carTelemetryData_2018.m_tyresPressureRL = carTelemetryData.m_tyresPressureRL;
            carTelemetryData_2018.m_tyresPressureRR = carTelemetryData.m_tyresPressureRR;
            carTelemetryData_2018.m_tyresPressureFL = carTelemetryData.m_tyresPressureFL;
            carTelemetryData_2018.m_tyresPressureFR = carTelemetryData.m_tyresPressureFR;
            return carTelemetryData_2018;

        }
        /// <summary>
        /// 20 cars; each entry goes through the rescaling helper.
        /// </summary>
        private static byte[] To_2018_PacketCarTelemetryData()
        {
            PacketCarTelemetryData_2018.m_header = To_Header_2018(packettelemetryData.m_header);
            PacketCarTelemetryData_2018.m_carTelemetryData1 = To_2018_CarTelemetryData(packettelemetryData.m_carTelemetryData1);
            PacketCarTelemetryData_2018.m_carTelemetryData2 = To_2018_CarTelemetryData(packettelemetryData.m_carTelemetryData2);
            PacketCarTelemetryData_2018.m_carTelemetryData3 = To_2018_CarTelemetryData(packettelemetryData.m_carTelemetryData3);
            PacketCarTelemetryData_2018.m_carTelemetryData4 = To_2018_CarTelemetryData(packettelemetryData.m_carTelemetryData4);
            PacketCarTelemetryData_2018.m_carTelemetryData5 = To_2018_CarTelemetryData(packettelemetryData.m_carTelemetryData5);
            PacketCarTelemetryData_2018.m_carTelemetryData6 = To_2018_CarTelemetryData(packettelemetryData.m_carTelemetryData6);
            PacketCarTelemetryData_2018.m_carTelemetryData7 = To_2018_CarTelemetryData(packettelemetryData.m_carTelemetryData7);
            PacketCarTelemetryData_2018.m_carTelemetryData8 = To_2018_CarTelemetryData(packettelemetryData.m_carTelemetryData8);
            PacketCarTelemetryData_2018.m_carTelemetryData9 = To_2018_CarTelemetryData(packettelemetryData.m_carTelemetryData9);
            PacketCarTelemetryData_2018.m_carTelemetryData10 = To_2018_CarTelemetryData(packettelemetryData.m_carTelemetryData10);
            PacketCarTelemetryData_2018.m_carTelemetryData11 = To_2018_CarTelemetryData(packettelemetryData.m_carTelemetryData11);
            PacketCarTelemetryData_2018.m_carTelemetryData12 = To_2018_CarTelemetryData(packettelemetryData.m_carTelemetryData12);
            PacketCarTelemetryData_2018.m_carTelemetryData13 = To_2018_CarTelemetryData(packettelemetryData.m_carTelemetryData13);
            PacketCarTelemetryData_2018.m_carTelemetryData14 = To_2018_CarTelemetryData(packettelemetryData.m_carTelemetryData14);
            PacketCarTelemetryData_2018.m_carTelemetryData15 = To_2018_CarTelemetryData(packettelemetryData.m_carTelemetryData15);
            PacketCarTelemetryData_2018.m_carTelemetryData16 = To_2018_CarTelemetryData(packettelemetryData.m_carTelemetryData16);
            PacketCarTelemetryData_2018.m_carTelemetryData17 = To_2018_CarTelemetryData(packettelemetryData.m_carTelemetryData17);
            PacketCarTelemetryData_2018.m_carTelemetryData18 = To_2018_CarTelemetryData(packettelemetryData.m_carTelemetryData18);
            PacketCarTelemetryData_2018.m_carTelemetryData19 = To_2018_CarTelemetryData(packettelemetryData.m_carTelemetryData19);
            PacketCarTelemetryData_2018.m_carTelemetryData20 = To_2018_CarTelemetryData(packettelemetryData.m_carTelemetryData20);
            return ByteCaster.GetBytes<F12018UDPFormat.PacketCarTelemetryData>(PacketCarTelemetryData_2018);
        }
        /// <summary>
        /// Builds one car's 2018 status with the same status and damage merge as the newer layouts.
        /// It has a single tyre compound field and no remaining fuel laps.
        /// </summary>
        private static F12018UDPFormat.CarStatusData To_2018_CarStatusData(F12021UDPFormat.CarStatusData carStatusData, F12021UDPFormat.CarDamageData carDamageData)
        {
            carStatusData_2018.m_tractionControl = carStatusData.m_tractionControl;
            carStatusData_2018.m_antiLockBrakes = carStatusData.m_antiLockBrakes;
            carStatusData_2018.m_fuelMix = carStatusData.m_fuelMix;
            carStatusData_2018.m_frontBrakeBias = carStatusData.m_frontBrakeBias;
            carStatusData_2018.m_pitLimiterStatus = carStatusData.m_pitLimiterStatus;
            carStatusData_2018.m_fuelintank = carStatusData.m_fuelintank;
            carStatusData_2018.m_fuelCapacity = carStatusData.m_fuelCapacity;
            carStatusData_2018.m_maxRPM = carStatusData.m_maxRPM;
            carStatusData_2018.m_idleRPM = carStatusData.m_idleRPM;
            carStatusData_2018.m_maxGears = carStatusData.m_maxGears;
            carStatusData_2018.m_drsAllowed = carStatusData.m_drsAllowed;
            // The single 2018 compound field is filled from the actual compound; the visual
            // compound is not sent.
            carStatusData_2018.m_tyreCompound = carStatusData.m_actualTyreCompound;
            carStatusData_2018.m_tyresWearRL = Convert.ToByte(carDamageData.m_tyresWearRL);
            carStatusData_2018.m_tyresWearRR = Convert.ToByte(carDamageData.m_tyresWearRR);
            carStatusData_2018.m_tyresWearFL = Convert.ToByte(carDamageData.m_tyresWearFL);
            carStatusData_2018.m_tyresWearFR = Convert.ToByte(carDamageData.m_tyresWearFR);
            carStatusData_2018.m_tyresDamageRL = carDamageData.m_tyresDamageRL;
            carStatusData_2018.m_tyresDamageRR = carDamageData.m_tyresDamageRR;
            carStatusData_2018.m_tyresDamageFL = carDamageData.m_tyresDamageFL;
            carStatusData_2018.m_tyresDamageFR = carDamageData.m_tyresDamageFR;
            carStatusData_2018.m_frontLeftWingDamage = carDamageData.m_frontLeftWingDamage;
            carStatusData_2018.m_frontRightWingDamage = carDamageData.m_frontRightWingDamage;
            carStatusData_2018.m_rearWingDamage = carDamageData.m_rearWingDamage;
            carStatusData_2018.m_engineDamage = carDamageData.m_engineDamage;
            carStatusData_2018.m_gearBoxDamage = carDamageData.m_gearBoxDamage;
            carStatusData_2018.m_vehicleFiaFlags = carStatusData.m_vehicleFiaFlags;
            carStatusData_2018.m_ersStoreEnergy = carStatusData.m_ersStoreEnergy;
            carStatusData_2018.m_ersDeployMode = carStatusData.m_ersDeployMode;
            carStatusData_2018.m_ersHarvestedThisLapMGUK = carStatusData.m_ersHarvestedThisLapMGUK;
            carStatusData_2018.m_ersHarvestedThisLapMGUH = carStatusData.m_ersHarvestedThisLapMGUH;
            carStatusData_2018.m_ersDeployedThisLap = carStatusData.m_ersDeployedThisLap;
            return carStatusData_2018;

        }
        /// <summary>
        /// Pairs status slot N with damage slot N for the first 20 cars and serializes the result.
        /// </summary>
        private static byte[] To_2018_PacketCarStatusData()
        {
            packetCarStatusData_2018.m_header = To_Header_2018(packetstatusData.m_header);
            packetCarStatusData_2018.m_carStatusData1 = To_2018_CarStatusData(packetstatusData.m_carStatusData1, packetCarDamageData.m_carDamageData_1);
            packetCarStatusData_2018.m_carStatusData2 = To_2018_CarStatusData(packetstatusData.m_carStatusData2, packetCarDamageData.m_carDamageData_2);
            packetCarStatusData_2018.m_carStatusData3 = To_2018_CarStatusData(packetstatusData.m_carStatusData3, packetCarDamageData.m_carDamageData_3);
            packetCarStatusData_2018.m_carStatusData4 = To_2018_CarStatusData(packetstatusData.m_carStatusData4, packetCarDamageData.m_carDamageData_4);
            packetCarStatusData_2018.m_carStatusData5 = To_2018_CarStatusData(packetstatusData.m_carStatusData5, packetCarDamageData.m_carDamageData_5);
            packetCarStatusData_2018.m_carStatusData6 = To_2018_CarStatusData(packetstatusData.m_carStatusData6, packetCarDamageData.m_carDamageData_6);
            packetCarStatusData_2018.m_carStatusData7 = To_2018_CarStatusData(packetstatusData.m_carStatusData7, packetCarDamageData.m_carDamageData_7);
            packetCarStatusData_2018.m_carStatusData8 = To_2018_CarStatusData(packetstatusData.m_carStatusData8, packetCarDamageData.m_carDamageData_8);
            packetCarStatusData_2018.m_carStatusData9 = To_2018_CarStatusData(packetstatusData.m_carStatusData9, packetCarDamageData.m_carDamageData_9);
            packetCarStatusData_2018.m_carStatusData10 = To_2018_CarStatusData(packetstatusData.m_carStatusData10, packetCarDamageData.m_carDamageData_10);
            packetCarStatusData_2018.m_carStatusData11 = To_2018_CarStatusData(packetstatusData.m_carStatusData11, packetCarDamageData.m_carDamageData_11);
            packetCarStatusData_2018.m_carStatusData12 = To_2018_CarStatusData(packetstatusData.m_carStatusData12, packetCarDamageData.m_carDamageData_12);
            packetCarStatusData_2018.m_carStatusData13 = To_2018_CarStatusData(packetstatusData.m_carStatusData13, packetCarDamageData.m_carDamageData_13);
            packetCarStatusData_2018.m_carStatusData14 = To_2018_CarStatusData(packetstatusData.m_carStatusData14, packetCarDamageData.m_carDamageData_14);
            packetCarStatusData_2018.m_carStatusData15 = To_2018_CarStatusData(packetstatusData.m_carStatusData15, packetCarDamageData.m_carDamageData_15);
            packetCarStatusData_2018.m_carStatusData16 = To_2018_CarStatusData(packetstatusData.m_carStatusData16, packetCarDamageData.m_carDamageData_16);
            packetCarStatusData_2018.m_carStatusData17 = To_2018_CarStatusData(packetstatusData.m_carStatusData17, packetCarDamageData.m_carDamageData_17);
            packetCarStatusData_2018.m_carStatusData18 = To_2018_CarStatusData(packetstatusData.m_carStatusData18, packetCarDamageData.m_carDamageData_18);
            packetCarStatusData_2018.m_carStatusData19 = To_2018_CarStatusData(packetstatusData.m_carStatusData19, packetCarDamageData.m_carDamageData_19);
            packetCarStatusData_2018.m_carStatusData20 = To_2018_CarStatusData(packetstatusData.m_carStatusData20, packetCarDamageData.m_carDamageData_20);

            return ByteCaster.GetBytes<F12018UDPFormat.PacketCarStatusData>(packetCarStatusData_2018);

        }
        #endregion
    }
}
