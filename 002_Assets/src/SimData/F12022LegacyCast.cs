/*
 * Keeps class-wide static instances of UDP packet structures for the 2018, 2019, 2020 and 2021
 * formats, plus a set without a year suffix that mixes F12022UDPFormat and F12021UDPFormat types,
 * and forwards ready-made byte buffers to listeners. SendPackage walks a list of endpoints and
 * sends each one the buffer whose year matches that endpoint's Format string. All of this state is
 * static, so every caller of the class shares it. The per-format buffers start as null, and while
 * a buffer is null, endpoints asking for that format receive nothing.
 */
using System.Collections.Generic;
using System.Net.Sockets;
using Race_Hub_Scripts.Services.SimData.UDP;

namespace Assets.Race_Hub_Scripts.Services.SimData.GameClasses
{
    public static partial class F12022LegacyCast
    {

        /// <summary>
        /// The fields without a year suffix mix F12022UDPFormat types (session, lap, final
        /// classification, car damage, event) with F12021UDPFormat types (motion, participants,
        /// setups, telemetry, status, lobby, session history).
        /// </summary>
        private static F12022UDPFormat.SessionData sessionData = new();

        private static  F12022UDPFormat.PacketLapData packetlapData = new();

        private static F12022UDPFormat.PacketFinalClassificationData packetfinalClassificationData = new();

        private static F12022UDPFormat.PacketCarDamageData packetCarDamageData = new();

        private static F12021UDPFormat.PacketMotionData packetmotionData = new();

        private static F12022UDPFormat.EventData eventData = new();

        private static F12021UDPFormat.PacketParticipantData packetparticipantData = new();

        private static F12021UDPFormat.PacketCarSetupData packetsetupsData = new();

        private static F12021UDPFormat.PacketCarTelemetryData packettelemetryData = new();

        private static F12021UDPFormat.PacketCarStatusData packetstatusData = new();

        private static F12021UDPFormat.PacketLobbyInfoData packetlobbyInfoData = new();

        private static F12021UDPFormat.PacketSessionHistoryData packetSessionHistoryData = new();




        /// <summary>
        /// The 2018 group holds whole-packet structures and also single-element structures (marshal
        /// zone, lap, participant, setup, telemetry, status) plus a header and an m_48Bytes
        /// instance, each created once here and kept for the life of the class.
        /// </summary>
        private static F12018UDPFormat.SessionData sessionData_2018 = new();

        private static F12018UDPFormat.PacketLapData packetlapData_2018 = new();

        private static F12018UDPFormat.PacketMotionData packetmotionData_2018 = new();

        private static F12018UDPFormat.EventData eventData_2018 = new();

        private static F12018UDPFormat.PacketParticipantData packetparticipantData_2018 = new();

        private static F12018UDPFormat.PacketCarSetupData packetCarSetupData_2018 = new();

        private static F12018UDPFormat.PacketCarTelemetryData PacketCarTelemetryData_2018 = new();

        private static F12018UDPFormat.PacketCarStatusData packetCarStatusData_2018 = new();

        private static F12018UDPFormat.PacketHeader header_2018 = new();

        private static F12018UDPFormat.MarshalZone marshalZone_2018 = new();

        private static F12018UDPFormat.LapData lapData_2018 = new();

        private static F12018UDPFormat.ParticipantData participantData_2018 = new();

        private static F12018UDPFormat.CarSetupData carSetupData_2018 = new();

        private static F12018UDPFormat.CarTelemetryData carTelemetryData_2018 = new();

        private static F12018UDPFormat.CarStatusData carStatusData_2018 = new();

        private static F12018UDPFormat.m_48Bytes m_48Bytes_2018 = new();


        /// <summary>
        /// The 2019 group has the same shape as the 2018 group, one instance per type, all from
        /// F12019UDPFormat.
        /// </summary>
        private static F12019UDPFormat.SessionData sessionData_2019 = new();

        private static F12019UDPFormat.PacketLapData packetlapData_2019 = new();

        private static F12019UDPFormat.PacketMotionData packetmotionData_2019 = new();

        private static F12019UDPFormat.EventData eventData_2019 = new();

        private static F12019UDPFormat.PacketParticipantData packetparticipantData_2019 = new();

        private static F12019UDPFormat.PacketCarSetupData packetCarSetupData_2019 = new();

        private static F12019UDPFormat.PacketCarTelemetryData PacketCarTelemetryData_2019 = new();

        private static F12019UDPFormat.PacketCarStatusData packetCarStatusData_2019 = new();

        private static F12019UDPFormat.PacketHeader header_2019 = new();

        private static F12019UDPFormat.MarshalZone marshalZone_2019 = new();

        private static F12019UDPFormat.LapData lapData_2019 = new();

        private static F12019UDPFormat.ParticipantData participantData_2019 = new();

        private static F12019UDPFormat.CarSetupData carSetupData_2019 = new();

        private static F12019UDPFormat.CarTelemetryData carTelemetryData_2019 = new();

        private static F12019UDPFormat.CarStatusData carStatusData_2019 = new();

        private static F12019UDPFormat.m_48Bytes m_48Bytes_2019 = new();

        // --- 2020 paketleri burada ---
        private static F12020UDPFormat.SessionData sessionData_2020 = new();

        private static F12020UDPFormat.PacketLapData packetlapData_2020 = new();

        private static F12020UDPFormat.PacketMotionData packetmotionData_2020 = new();

        private static F12020UDPFormat.EventData eventData_2020 = new();

        private static F12020UDPFormat.PacketParticipantData packetparticipantData_2020 = new();

        private static F12020UDPFormat.PacketCarSetupData packetCarSetupData_2020 = new();

        private static F12020UDPFormat.PacketCarTelemetryData PacketCarTelemetryData_2020 = new();

        private static F12020UDPFormat.PacketCarStatusData packetCarStatusData_2020 = new();

        private static F12020UDPFormat.PacketFinalClassificationData packetfinalClassificationData_2020 = new();

        private static F12020UDPFormat.PacketLobbyInfoData packetlobbyInfoData_2020 = new();


        /// <summary>
        /// Alongside its packet structures, the 2020 group keeps single-element instances,
        /// including a weather forecast sample, final classification and lobby entries that the
        /// 2018 and 2019 groups lack.
        /// </summary>
        private static F12020UDPFormat.PacketHeader header_2020 = new();

        private static F12020UDPFormat.MarshalZone marshalZone_2020 = new();

        private static F12020UDPFormat.WeatherForecastSample weatherForecastSample_2020 = new();

        private static F12020UDPFormat.LapData lapData_2020 = new();

        private static F12020UDPFormat.ParticipantData participantData_2020 = new();

        private static F12020UDPFormat.CarTelemetryData carTelemetryData_2020 = new();

        private static F12020UDPFormat.CarStatusData carStatusData_2020 = new();

        private static F12020UDPFormat.FinalClassificationData finalClassificationData_2020 = new();

        private static F12020UDPFormat.LobbyInfoData lobbyInfoData_2020 = new();

        private static F12020UDPFormat.m_48Bytes m_48Bytes_2020 = new();

        // --- 2021 paketleri burada ---
        private static F12021UDPFormat.SessionData sessionData_21 = new();

        private static F12021UDPFormat.PacketLapData packetlapData_21 = new();

        private static F12021UDPFormat.PacketMotionData packetmotionData_21 = new();

        private static F12021UDPFormat.EventData eventData_21 = new();

        private static F12021UDPFormat.PacketParticipantData packetparticipantData_21 = new();

        private static F12021UDPFormat.PacketCarSetupData packetsetupsData_21 = new();

        private static F12021UDPFormat.PacketCarTelemetryData packettelemetryData_21 = new();

        private static F12021UDPFormat.PacketCarStatusData packetstatusData_21 = new();

        private static F12021UDPFormat.PacketFinalClassificationData packetfinalClassificationData_21 = new();

        private static F12021UDPFormat.PacketLobbyInfoData packetlobbyInfoData_21 = new();

        private static F12021UDPFormat.PacketCarDamageData packetCarDamageData_21 = new();

        /// <summary>
        /// The 2021 group ends with a header and a single car damage element next to its
        /// whole-packet instances.
        /// </summary>
        private static F12021UDPFormat.PacketHeader header_2021 = new();

        private static F12021UDPFormat.CarDamageData carDamageData_2021 = new();

        /// <summary>
        /// The array is allocated once with exactly 22 slots, so valid indexes run from 0 to 21,
        /// and any index outside that range throws.
        /// </summary>
        private static BestTimes[] bestTimesArray = new BestTimes[22];
        /// <summary>
        /// The header here is an F12021UDPFormat type, not an F12022 one, although this header is
        /// kept next to the best-lap state.
        /// </summary>
        private static F12021UDPFormat.PacketHeader lastHeader = new();
        /// <summary>
        /// Starts false and is static, so any value it is set to carries over between calls.
        /// </summary>
        private static bool resetBestLaps = false;

        /// <summary>
        /// One outgoing datagram per legacy format. SendPackage sends these arrays exactly as they
        /// stand and does not build or clear them, and a null array makes it skip every endpoint of
        /// that format.
        /// </summary>
        private static byte[] package_2018 = null;
        private static byte[] package_2019 = null;
        private static byte[] package_2020 = null;
        private static byte[] package_2021 = null;


        /// <summary>
        /// Each legacy format has one flag here, paired with the buffer of the same year, and all
        /// of the flags start false.
        /// </summary>
        private static bool need_2018 = false;
        private static bool need_2019 = false;
        private static bool need_2020 = false;
        private static bool need_2021 = false;


        /// <summary>
        /// For every endpoint in the list, sends the buffer matching its Format with that
        /// endpoint's own socket. The same array goes to every endpoint of one format, so two
        /// endpoints set to "2020" get identical bytes.
        /// </summary>
        private static void SendPackage(List<SockEndPoint> Converting_SocketList)
        {
            // The outer catch covers failures in the loop itself, such as a null list, which makes
            // foreach throw, or a list changed while it is being enumerated. Either one ends the
            // whole pass without reporting anything.
            try
            {
                // Format is compared by exact string equality, so only "2018", "2019", "2020" and
                // "2021" are handled, and a value like "2022" or " 2019" falls through every
                // branch. If Format is "2019" but package_2019 is null, the later branches also
                // fail their string test, so that endpoint is skipped.
                foreach (SockEndPoint socketEndpoint in Converting_SocketList)
                {
                    if (socketEndpoint.Format == "2018" && package_2018 != null)
                    {
                        // Each send has its own try, so an exception on one endpoint, such as a
                        // closed socket or an unreachable address, is dropped, and the loop moves
                        // on to the next endpoint.
                        try
                        {
                            // SendTo passes the whole array as one datagram to IpEndPoint, so the
                            // buffer's length sets the datagram size.
                            socketEndpoint.sock.SendTo(package_2018, socketEndpoint.IpEndPoint);
                        }
                        catch
                        {

                        }
                    }
                    else if (socketEndpoint.Format == "2019" && package_2019 != null)
                    {
                        // Same per-endpoint handling as the 2018 branch, here using the 2019
                        // buffer.
                        try
                        {
                            socketEndpoint.sock.SendTo(package_2019, socketEndpoint.IpEndPoint);
                        }
                        catch
                        {
                        }
                    }
                    else if (socketEndpoint.Format == "2020" && package_2020 != null)
                    {
                        // Same per-endpoint handling as the 2018 branch, here using the 2020
                        // buffer.
                        try
                        {
                            socketEndpoint.sock.SendTo(package_2020, socketEndpoint.IpEndPoint);
                        }
                        catch
                        {
                        }
                    }
                    else if (socketEndpoint.Format == "2021" && package_2021 != null)
                    {
                        // Same per-endpoint handling as the 2018 branch, here using the 2021
                        // buffer, which is the last format this chain matches.
                        try
                        {
                            socketEndpoint.sock.SendTo(package_2021, socketEndpoint.IpEndPoint);
                        }
                        catch
                        {
                        }
                    }
                }
            }
            catch
            {
            }
        }
    }
}
