/*
 * Converts one game UDP packet in the 2022 layout into the 2018, 2019, 2020 and 2021 layouts that
 * the listening sockets ask for, and hands the results to SendPackage. The entry method first
 * works out which formats the socket list wants, then reads the packet header and forwards any
 * packet whose format is not 2022 unchanged. For a 2022 packet it parses the body into a
 * class-level field for that packet kind, and only then calls the parameterless To_20xx
 * converters, each of which fills one year's output slot. The header of each 2022 packet is kept
 * so the next call can detect a new session, which clears every stored packet body and the per-car
 * best-time table. Session history packets also update that table with each car's best lap and
 * best sector times.
 */
namespace Assets.Race_Hub_Scripts.Services.SimData.GameClasses
{
    using global::Race_Hub_Scripts.Services.Helpers;
    using global::Race_Hub_Scripts.Services.SimData.UDP;
    using System;
    using System.Collections.Generic;

    public static partial class F12022LegacyCast
    {
        // ---------- main entry: F1 2022 packet from the game ----------
        public static void F12022_to_Universal(byte[] receiveBytes, List<SockEndPoint> Converting_SocketList)
        {
            // Null input ends the call before any class-level state is touched. The package slots
            // and need flags from the previous call are left exactly as they were, and lastHeader
            // is not updated.
            if (receiveBytes == null || Converting_SocketList == null) return;
            // An empty socket list also returns early. With no socket to serve, the packet is not
            // parsed, no session reset can be triggered by it, and the stored header and packet
            // bodies keep their previous values.
            if (Converting_SocketList.Count == 0) return;

            // Reset outputs each time so we don't resend stale bytes
            package_2018 = null; package_2019 = null; package_2020 = null; package_2021 = null;
            // The flags are rebuilt from the current socket list on every call. Clearing them here
            // means a format that no socket asks for any more stops being converted on the very
            // next packet.
            need_2018 = need_2019 = need_2020 = need_2021 = false;

            // Which versions do sockets want?
            try
            {
                // A null entry in the list throws when its Format is read, and the catch below
                // ends the call. In that case every slot is still null from the reset above,
                // nothing is parsed and SendPackage is not called.
                foreach (var s in Converting_SocketList)
                {
                    // Only the four exact strings 2018, 2019, 2020 and 2021 set a flag. Any other
                    // Format value matches no branch and adds nothing. Two sockets asking for the
                    // same year are harmless, because the flag is simply set to true again.
                    if (s.Format == "2018") need_2018 = true;
                    else if (s.Format == "2019") need_2019 = true;
                    else if (s.Format == "2020") need_2020 = true;
                    else if (s.Format == "2021") need_2021 = true;
                }
            }
            catch { return; }

            // Every incoming packet is read through the 2021 header structure, whatever year it
            // claims. Only m_packetFormat, m_sessionUID, m_sessionTime and m_packetId are used
            // below, so those fields must sit at the same offsets in every format this method
            // receives.
            var packetHeader = ByteCaster.GetStructure<F12021UDPFormat.PacketHeader>(receiveBytes);

            // If it's not 2022, just forward it raw under its own format
            if (packetHeader.m_packetFormat != 2022)
            {
                // A packet that already carries an older format goes into its own year's slot as
                // the original byte array, without any conversion. A format outside 2018 to 2022
                // leaves all four slots null.
                if (packetHeader.m_packetFormat == 2018) package_2018 = receiveBytes;
                else if (packetHeader.m_packetFormat == 2019) package_2019 = receiveBytes;
                else if (packetHeader.m_packetFormat == 2020) package_2020 = receiveBytes;
                else if (packetHeader.m_packetFormat == 2021) package_2021 = receiveBytes;
                // The need flags are not checked on this path. A raw 2019 packet fills
                // package_2019 even when no socket asked for 2019, and SendPackage is called even
                // when no slot was filled.
                SendPackage(Converting_SocketList);
                // Returning here skips the session-reset tests and leaves lastHeader unchanged.
                // Only 2022 packets take part in new-session detection and best-time tracking, so
                // older-format packets mixed into the stream cannot clear the stored state.
                return;
            }

            // Basic session-reset logic compatible with F1 2022
            resetBestLaps = false;
            // A session UID that differs from the one in the last 2022 packet marks a new session.
            if (packetHeader.m_sessionUID != lastHeader.m_sessionUID) resetBestLaps = true;
            // A backward jump in session time counts as a restart only when the new time is also
            // below one second. For example, last 512.3 and now 0.4 resets the state, while last
            // 512.3 and now 300.0 does not, so a packet arriving out of order mid-session leaves
            // everything in place.
            if (packetHeader.m_sessionTime < lastHeader.m_sessionTime && packetHeader.m_sessionTime < 1.0f) resetBestLaps = true;

            // On a reset every stored packet body is replaced with a fresh instance. Nothing
            // parsed in the previous session survives into the new one, even for packet kinds that
            // have not yet arrived in the new session.
            if (resetBestLaps)
            {
                // The best-time table is indexed by car index and holds 22 entries. That length is
                // the bound checked in the session history case, so history packets for car index
                // 22 or above never touch the table.
                bestTimesArray = new BestTimes[22];
                // Each stored body is re-created with the same type its case in the switch parses
                // into. Some are 2021 structures and some are 2022 structures, so a type changed
                // in one place must also be changed in the other.
                sessionData = new F12022UDPFormat.SessionData();
                packetlapData = new F12022UDPFormat.PacketLapData();
                packetmotionData = new F12021UDPFormat.PacketMotionData();
                eventData = new F12022UDPFormat.EventData();
                packetparticipantData = new F12021UDPFormat.PacketParticipantData();
                packetsetupsData = new F12021UDPFormat.PacketCarSetupData();
                packettelemetryData = new F12021UDPFormat.PacketCarTelemetryData();
                packetstatusData = new F12021UDPFormat.PacketCarStatusData();
                packetCarDamageData = new F12022UDPFormat.PacketCarDamageData();
                // The stored session history is cleared here as well. After a reset it stays in
                // this fresh state until a history packet arrives at or after ten seconds of
                // session time, because earlier history packets are not stored.
                packetSessionHistoryData = new F12021UDPFormat.PacketSessionHistoryData();
                packetlobbyInfoData = new F12021UDPFormat.PacketLobbyInfoData();
                packetfinalClassificationData = new F12022UDPFormat.PacketFinalClassificationData();
            }

            // The header is stored only after both reset tests have run, because they compare
            // against the previous packet. Storing it first would make the UID test compare the
            // packet with itself and never fire.
            lastHeader = packetHeader;

            // A packet id with no case below falls out of the switch without any call to
            // SendPackage, so nothing at all is sent for it.
            switch (packetHeader.m_packetId)
            {
                // Every case follows the same order. It parses the body into its class-level
                // field, builds only the slots whose need flag is set, then calls SendPackage
                // once. Slots for formats no socket wants stay null from the reset at the top, and
                // the body is parsed and stored even when no flag is set.
                case F12021UDPFormat.PacketType.Car_Setups:
                    // Car setups are parsed with the 2021 structure, the same type the reset
                    // re-creates for packetsetupsData.
                    packetsetupsData = ByteCaster.GetStructure<F12021UDPFormat.PacketCarSetupData>(receiveBytes);
                    // The converters take no arguments and run only after the body has been stored
                    // above. Each assignment replaces only its own year's slot.
                    if (need_2018) package_2018 = To_2018_PacketCarSetupData();
                    if (need_2019) package_2019 = To_2019_PacketCarSetupData();
                    if (need_2020) package_2020 = To_2020_PacketCarSetupData();
                    if (need_2021) package_2021 = To_2021_PacketCarSetupData();
                    SendPackage(Converting_SocketList);
                    break;

                // Motion data is parsed with the 2021 structure and, like setups, is converted for
                // all four older years.
                case F12021UDPFormat.PacketType.Motion:
                    packetmotionData = ByteCaster.GetStructure<F12021UDPFormat.PacketMotionData>(receiveBytes);
                    if (need_2018) package_2018 = To_2018_PacketMotionData();
                    if (need_2019) package_2019 = To_2019_PacketMotionData();
                    if (need_2020) package_2020 = To_2020_PacketMotionData();
                    if (need_2021) package_2021 = To_2021_PacketMotionData();
                    SendPackage(Converting_SocketList);
                    break;

                // Session data is parsed with the 2022 structure, unlike motion, setups,
                // participants, telemetry and status, which use 2021 structures here.
                case F12021UDPFormat.PacketType.Session:
                    // sessionData is overwritten on every session packet, so its converters always
                    // work from the latest one received.
                    sessionData = ByteCaster.GetStructure<F12022UDPFormat.SessionData>(receiveBytes);
                    if (need_2018) package_2018 = To_2018_SessionData();
                    if (need_2019) package_2019 = To_2019_SessionData();
                    if (need_2020) package_2020 = To_2020_SessionData();
                    if (need_2021) package_2021 = To_2021_SessionData();
                    SendPackage(Converting_SocketList);
                    break;

                // Lap data is parsed with the 2022 structure and converted for all four older
                // years.
                case F12021UDPFormat.PacketType.Lap_Data:
                    packetlapData = ByteCaster.GetStructure<F12022UDPFormat.PacketLapData>(receiveBytes);
                    if (need_2018) package_2018 = To_2018_PacketLapData();
                    if (need_2019) package_2019 = To_2019_PacketLapData();
                    if (need_2020) package_2020 = To_2020_PacketLapData();
                    if (need_2021) package_2021 = To_2021_PacketLapData();
                    SendPackage(Converting_SocketList);
                    break;

                // Event data is parsed with the 2022 structure. Its converters are called for each
                // wanted year, and what they produce is left entirely to them.
                case F12021UDPFormat.PacketType.Event:
                    eventData = ByteCaster.GetStructure<F12022UDPFormat.EventData>(receiveBytes);
                    if (need_2018) package_2018 = To_2018_EventData();
                    if (need_2019) package_2019 = To_2019_EventData();
                    if (need_2020) package_2020 = To_2020_EventData();
                    if (need_2021) package_2021 = To_2021_EventData();
                    SendPackage(Converting_SocketList);
                    break;

                // Participant data is parsed with the 2021 structure and converted for all four
                // older years.
                case F12021UDPFormat.PacketType.Participants:
                    packetparticipantData = ByteCaster.GetStructure<F12021UDPFormat.PacketParticipantData>(receiveBytes);
                    if (need_2018) package_2018 = To_2018_PacketParticipantData();
                    if (need_2019) package_2019 = To_2019_PacketParticipantData();
                    if (need_2020) package_2020 = To_2020_PacketParticipantData();
                    if (need_2021) package_2021 = To_2021_PacketParticipantData();
                    SendPackage(Converting_SocketList);
                    break;

                // Car telemetry is parsed with the 2021 structure and converted for all four older
                // years.
                case F12021UDPFormat.PacketType.Car_Telemetry:
                    packettelemetryData = ByteCaster.GetStructure<F12021UDPFormat.PacketCarTelemetryData>(receiveBytes);
                    if (need_2018) package_2018 = To_2018_PacketCarTelemetryData();
                    if (need_2019) package_2019 = To_2019_PacketCarTelemetryData();
                    if (need_2020) package_2020 = To_2020_PacketCarTelemetryData();
                    if (need_2021) package_2021 = To_2021_PacketCarTelemetryData();
                    SendPackage(Converting_SocketList);
                    break;

                // Car status is parsed with the 2021 structure and converted for all four older
                // years.
                case F12021UDPFormat.PacketType.Car_Status:
                    packetstatusData = ByteCaster.GetStructure<F12021UDPFormat.PacketCarStatusData>(receiveBytes);
                    if (need_2018) package_2018 = To_2018_PacketCarStatusData();
                    if (need_2019) package_2019 = To_2019_PacketCarStatusData();
                    if (need_2020) package_2020 = To_2020_PacketCarStatusData();
                    if (need_2021) package_2021 = To_2021_PacketCarStatusData();
                    SendPackage(Converting_SocketList);
                    break;

                // Final classification is converted only for 2020 and 2021. A socket wanting 2018
                // or 2019 gets no slot filled for this packet, although SendPackage is still
                // called.
                case F12021UDPFormat.PacketType.Final_Classification:
                    // The body uses the 2022 structure, matching the type the reset re-creates for
                    // packetfinalClassificationData.
                    packetfinalClassificationData = ByteCaster.GetStructure<F12022UDPFormat.PacketFinalClassificationData>(receiveBytes);
                    if (need_2020) package_2020 = To_2020_PacketFinalClassificationData();
                    if (need_2021) package_2021 = To_2021_PacketFinalClassificationData();
                    SendPackage(Converting_SocketList);
                    break;

                // Lobby info is handled like final classification: it is parsed with the 2021
                // structure, and only the 2020 and 2021 slots can be filled.
                case F12021UDPFormat.PacketType.Lobby_Info:
                    packetlobbyInfoData = ByteCaster.GetStructure<F12021UDPFormat.PacketLobbyInfoData>(receiveBytes);
                    if (need_2020) package_2020 = To_2020_PacketLobbyInfoData();
                    if (need_2021) package_2021 = To_2021_PacketLobbyInfoData();
                    SendPackage(Converting_SocketList);
                    break;

                // Car damage is parsed with the 2022 structure and converted only for 2021.
                // SendPackage is called even when the only sockets want 2018, 2019 or 2020 and
                // every slot is null.
                case F12021UDPFormat.PacketType.Car_Damage:
                    packetCarDamageData = ByteCaster.GetStructure<F12022UDPFormat.PacketCarDamageData>(receiveBytes);
                    if (need_2021) package_2021 = To_2021_PacketCarDamage();
                    SendPackage(Converting_SocketList);
                    break;

                // Session history is the only packet kind that feeds the best-time table and the
                // only one whose handling depends on session time. It is also the only case where
                // the converter receives the parsed body as an argument instead of reading it from
                // state.
                case F12021UDPFormat.PacketType.Session_History:
                    // Below ten seconds the body is parsed into a temporary value and passed
                    // straight to the converter. packetSessionHistoryData keeps whatever it held
                    // before, which is the fresh instance after a reset.
                    if (packetHeader.m_sessionTime < 10) // early in the session: only forward, don't track bests
                    {
                        // Unlike every other case, SendPackage is called here only when a 2021
                        // socket exists. With no 2021 socket, an early history packet causes no
                        // send at all.
                        if (need_2021)
                        {
                            // The packet is parsed inside the call, so nothing from it is kept
                            // after the conversion.
                            package_2021 = To_2021_PacketSessionHistoryData(ByteCaster.GetStructure<F12021UDPFormat.PacketSessionHistoryData>(receiveBytes));
                            // The send happens inside the need_2021 check, so sockets of other
                            // years are never offered anything for this packet.
                            SendPackage(Converting_SocketList);
                        }
                    }
                    else
                    {
                        // From ten seconds on, the body is stored in the single class-level field.
                        // Each car's history packet overwrites it, so the field holds the history
                        // of whichever car arrived last.
                        packetSessionHistoryData = ByteCaster.GetStructure<F12021UDPFormat.PacketSessionHistoryData>(receiveBytes);

                        // The send is again limited to when a 2021 socket exists. The best-time
                        // tracking below does not depend on this check and runs even with no 2021
                        // socket.
                        if (need_2021)
                        {
                            // Here the stored field, not a temporary value, is passed to the
                            // converter, so the sent packet and the best-time update below both
                            // use the same parsed data.
                            package_2021 = To_2021_PacketSessionHistoryData(packetSessionHistoryData);
                            // The packet is sent before the table is updated, so the table changes
                            // only after this packet has gone out.
                            SendPackage(Converting_SocketList);
                        }

                        // Track personal bests from history
                        if (bestTimesArray == null || packetSessionHistoryData.m_carIdx >= bestTimesArray.Length) break;

                        // Best Lap
                        if (bestTimesArray[packetSessionHistoryData.m_carIdx].m_bestLapNum != packetSessionHistoryData.m_bestLapTimeLapNum)
                        {
                            // This code is reached only for car indices below 22. The block runs
                            // only when the game's best lap number differs from the one stored, so
                            // a car whose best lap number is unchanged keeps its recorded times.
                            // For example, m_bestLapTimeLapNum 7 reads m_lapHistoryData_7. A value
                            // of 0 or above 100 takes the default arm, a newly constructed
                            // LapHistoryData, and the times stored below are taken from it.
                            F12021UDPFormat.LapHistoryData tempLap = packetSessionHistoryData.m_bestLapTimeLapNum switch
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
                                _ => new F12021UDPFormat.LapHistoryData()
                            };

                            // Storing the lap number here stops this block from running again for
                            // the same car until the game reports a different best lap.
                            bestTimesArray[packetSessionHistoryData.m_carIdx].m_bestLapNum = packetSessionHistoryData.m_bestLapTimeLapNum;
                            // The lap time is divided by 1000 as a double and then narrowed to
                            // float, so it is stored in seconds. For example, 83456 ms becomes
                            // 83.456.
                            bestTimesArray[packetSessionHistoryData.m_carIdx].m_bestLapTime = Convert.ToSingle(tempLap.m_lapTimeInMS / 1000.0d);
                            // The three sector times are copied from the same lap entry and stay
                            // in milliseconds, unlike the lap time above.
                            bestTimesArray[packetSessionHistoryData.m_carIdx].m_bestLapSector1TimeInMS = tempLap.m_sector1TimeInMS;
                            bestTimesArray[packetSessionHistoryData.m_carIdx].m_bestLapSector2TimeInMS = tempLap.m_sector2TimeInMS;
                            bestTimesArray[packetSessionHistoryData.m_carIdx].m_bestLapSector3TimeInMS = tempLap.m_sector3TimeInMS;
                        }

                        // Sector 1
                        if (bestTimesArray[packetSessionHistoryData.m_carIdx].m_bestOverallSector1LapNum != packetSessionHistoryData.m_bestSector1LapNum)
                        {
                            // Each sector's best lap is looked up on its own, so it can be a
                            // different lap from the best lap above. For example, with a best lap
                            // of 12 and m_bestSector1LapNum 9, this reads m_lapHistoryData_9. As
                            // before, 0 or a value above 100 yields a newly constructed entry.
                            F12021UDPFormat.LapHistoryData tempLap = packetSessionHistoryData.m_bestSector1LapNum switch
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
                                _ => new F12021UDPFormat.LapHistoryData()
                            };

                            // The stored sector-1 lap number makes this block run only when the
                            // game reports a new best sector-1 lap for this car.
                            bestTimesArray[packetSessionHistoryData.m_carIdx].m_bestOverallSector1LapNum = packetSessionHistoryData.m_bestSector1LapNum;
                            // Only sector 1 is taken from the selected entry. That lap's other
                            // sectors are ignored here, because each sector tracks its own best
                            // lap.
                            bestTimesArray[packetSessionHistoryData.m_carIdx].m_bestOverallSector1TimeInMS = tempLap.m_sector1TimeInMS;
                        }

                        // Sector 2
                        if (bestTimesArray[packetSessionHistoryData.m_carIdx].m_bestOverallSector2LapNum != packetSessionHistoryData.m_bestSector2LapNum)
                        {
                            // The same lookup is done for sector 2 using m_bestSector2LapNum. For
                            // example, a value of 15 reads m_lapHistoryData_15, whatever laps
                            // sector 1 or the full lap point to.
                            F12021UDPFormat.LapHistoryData tempLap = packetSessionHistoryData.m_bestSector2LapNum switch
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
                                _ => new F12021UDPFormat.LapHistoryData()
                            };

                            // The lap number is stored first, so the next history packet for this
                            // car skips the lookup unless the best sector-2 lap changes.
                            bestTimesArray[packetSessionHistoryData.m_carIdx].m_bestOverallSector2LapNum = packetSessionHistoryData.m_bestSector2LapNum;
                            // Only the sector-2 time of the selected lap is kept, still in
                            // milliseconds.
                            bestTimesArray[packetSessionHistoryData.m_carIdx].m_bestOverallSector2TimeInMS = tempLap.m_sector2TimeInMS;
                        }

                        // Sector 3
                        if (bestTimesArray[packetSessionHistoryData.m_carIdx].m_bestOverallSector3LapNum != packetSessionHistoryData.m_bestSector3LapNum)
                        {
                            // The same lookup is done for sector 3 using m_bestSector3LapNum. A
                            // value of 0 or above 100 again falls back to a newly constructed
                            // entry.
                            F12021UDPFormat.LapHistoryData tempLap = packetSessionHistoryData.m_bestSector3LapNum switch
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
                                _ => new F12021UDPFormat.LapHistoryData()
                            };

                            // With the lap number stored, an unchanged best sector-3 lap leaves
                            // this car's entry alone on later packets.
                            bestTimesArray[packetSessionHistoryData.m_carIdx].m_bestOverallSector3LapNum = packetSessionHistoryData.m_bestSector3LapNum;
                            // Only the sector-3 time of the selected lap is kept, in milliseconds,
                            // completing the per-car best-time record for this packet.
                            bestTimesArray[packetSessionHistoryData.m_carIdx].m_bestOverallSector3TimeInMS = tempLap.m_sector3TimeInMS;
                        }
                    }
                    // The break that follows the car-index guard also leaves the switch at this
                    // same point, so when the guard fails the best-lap and all three sector
                    // updates are skipped for that packet.
                    break;
            }
        }
    }
}
