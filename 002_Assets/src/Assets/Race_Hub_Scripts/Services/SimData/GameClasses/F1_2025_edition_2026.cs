/*
 * Decodes the game's UDP telemetry packets of format 2026 and publishes the values to
 * GlobalSimData for the displays and LEDs. The constructor fills the track, team and tyre tables,
 * resets all state and then blocks in a loop while SimConnect.SimRunning is true, passing every
 * received datagram to ProcessPacket. ProcessPacket reads the header, handles events, detects
 * session changes and flashbacks, stores the packet in its field, sets that type's ok flag and
 * calls its processor. The ok flags, the last* copies and flashback are shared state that
 * Reset_All_Data clears, and listeners are notified once refreshLCD is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Assets.Race_Hub_Scripts.Services.Helpers;
using Assets.Race_Hub_Scripts.Services.SimData.SimClasses;
using static Assets.Race_Hub_Scripts.Services.SimData.SimClasses.F12024UDPFormat;
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.Services.Helpers;
using Race_Hub_Scripts.Services.SimData;
using Race_Hub_Scripts.Services.SimData.TemporaryObjects;
using TemporaryObjects = Race_Hub_Scripts.Services.SimData.TemporaryObjects;
using Race_Hub_Scripts.Services.SimData.UDP;
using UnityEngine;

namespace Assets.Race_Hub_Scripts.Services.SimData.GameClasses
{
    /// <summary>
    /// F1 25 over UDP, in the packet format that the program sets the game to send (receiveDataFormat "2026"), laid out as
    /// the game's published F1 25 specification (format 2025) lays its packets out, as F1_2024 reads F1 24's.
    /// </summary>
    public class F1_2025_edition_2026
    {
        /// <summary>
        /// ProcessPacket compares each header's m_packetFormat with this value and drops a packet
        /// of any other format before it casts the packet's full struct.
        /// </summary>
        private const ushort packetFormat = 2026;
        #region privater Membervariablen
        public string Game = "F1_2025";

        /// <summary>
        /// Tyre names are indexed by the compound bytes of the car status packet. The array has 23
        /// slots, so indices up to 22 are valid, and slots 0 to 6 stay null because the constructor
        /// never fills them.
        /// </summary>
        private string[] TiresList = new string[23];

        /// <summary>
        /// This field holds the latest session packet. Most processors read it only while
        /// okSessionData is true, because Reset_All_Data replaces it with a default struct and
        /// clears the flag.
        /// </summary>
        private F12024UDPFormat.PacketSessionData24 packetSessionDataNew;
        private bool okSessionData = false;

        /// <summary>
        /// This field holds the latest lap data packet. okLapData is set only when its player index
        /// lies inside m_lapData, so the per-driver loops can index with that player index.
        /// </summary>
        private F12024UDPFormat.PacketLapData24 packetLapDataNew;
        private bool okLapData = false;

        /// <summary>
        /// The final classification packet is read by ProcessPackageFinalClassification right after
        /// it arrives. It supplies the result status and the finishing position of each driver.
        /// </summary>
        private F12025UDPFormat.PacketFinalClassificationData25 packetFinalClassificationDataNew;
        private bool okFinalClassificationData = false;

        /// <summary>
        /// The car damage packet is read by ProcessPacketCarDamageDataNew for the player's tyre
        /// wear. That method indexes it with the session packet's player index.
        /// </summary>
        private F12025UDPFormat.PacketCarDamageData25 packetCarDamageDataNew;
        private bool okDamageData = false;

        /// <summary>
        /// This is a copy of the session packet taken at the end of every
        /// ProcessPacketSessionDataNew call. Comparing a new packet with it detects a change of
        /// session type, track or formula. okLastSessionData is false until the first copy exists
        /// after a reset.
        /// </summary>
        private F12024UDPFormat.PacketSessionData24 lastPacketSessionDataNew;
        private bool okLastSessionData = false;
        /// <summary>
        /// This is the lap data as it stood at the end of the last full ProcessPackageEveryFrame
        /// pass. The flashback branches compare the current sectors with it to decide how far back
        /// stored laps and sectors must be removed.
        /// </summary>
        private F12024UDPFormat.PacketLapData24 lastPacketLapDataNew;
        private bool okLastLapData = false;

        /// <summary>
        /// The motion packet supplies world positions and forward directions for
        /// CarLeftRightTestNew. okMotionData is false until a packet with a valid player index
        /// arrives.
        /// </summary>
        private F12023UDPFormat.PacketMotionData23 packetMotionDataNew;
        private bool okMotionData = false;

        /// <summary>
        /// The extended motion packet has no ok flag. Its wheel speeds are used only in
        /// ProcessPackageExMotionData, which runs as soon as the packet is stored.
        /// </summary>
        private F12024UDPFormat.PacketMotionExData24 packetMotionExData;

        /// <summary>
        /// The participants packet also has no ok flag. Its m_numActiveCars is read in
        /// ProcessPackageEveryFrame to decide whether positions must be recomputed, and before the
        /// first packet arrives that value is the struct default.
        /// </summary>
        private F12025UDPFormat.PacketParticipantsData25 packetParticipantDataNew;

        private F12024UDPFormat.PacketCarSetupData24 packetCarSetupDataNew;
        private bool okCarSetups = false;

        /// <summary>
        /// Telemetry and car status are two of the three packets that ProcessPackageEveryFrame
        /// combines. Their ok flags gate that method, and status is also checked by the tail of
        /// ProcessPacket.
        /// </summary>
        private F12023UDPFormat.PacketCarTelemetryData23 packetCarTelemetryDataNew;
        private bool okTelemData = false;

        private F12023UDPFormat.PacketCarStatusData23 packetCarStatusDataNew;
        private bool okStatusData = false;

        /// <summary>
        /// The session history packet carries one car's lap and sector history. It is read by
        /// ProcessPacketSessionHistory, which checks the car index itself.
        /// </summary>
        private F12023UDPFormat.PacketSessionHistoryData23 packetSessionHistoryDataNew;

        /// <summary>
        /// This is the header of the packet now being processed. It is overwritten for each
        /// datagram before any other field is read.
        /// </summary>
        private F12024UDPFormat.PacketHeader24 header;

        /// <summary>
        /// These fields hold the last non-zero session UID, session time and frame identifier. Zero
        /// means nothing has been seen since a reset, so the first packet after a reset only
        /// records its values and cannot cause a reset or a flashback.
        /// </summary>
        private ulong OldsessionUID = 0;
        private float OldSessionTime = 0;
        private uint OldFrameIdentifier = 0;
        /// <summary>
        /// This dictionary maps car index to the position of drivers who are past Active status. It
        /// is rebuilt on each pass, stays null when there are none, and is handed to
        /// UpdatePositionsRaceStyle.
        /// </summary>
        private Dictionary<int, int> absolutPosDict;

        /// <summary>
        /// This array is indexed by car index and holds the next history lap number that
        /// ProcessPacketSessionHistory expects. It is null until AddDriver creates it with 22
        /// slots, and Reset_All_Data sets it back to null.
        /// </summary>
        private int[] lapHistoryReceived;
        /// <summary>
        /// This array is indexed by car index and holds the lap number the car was on when
        /// AddDriver registered it. ProcessPacketSessionHistory replaces history laps below this
        /// number instead of adding them.
        /// </summary>
        private int[] emptyLapsAdded;

        /// <summary>
        /// This dictionary maps participant team id to a team name.
        /// ProcessPackageParticipantsEveryFiveSeconds uses it as the Car value and as the shown
        /// name of hidden human players. A team id that is not listed leaves both values unchanged.
        /// </summary>
        private Dictionary<int, string> teamsDict;

        string sessionTypeLocal;
        string carClassIDLocal;

        F12024UDPFormat.SessionType24 OldSessionType = 0;

        /// <summary>
        /// This class holds the player's last published ABS, brake bias, fuel mix and traction
        /// control values, so that a change event is raised only when a value differs. It is null
        /// until the first full frame after a reset.
        /// </summary>
        private class LastValues
        {
            public byte ABS = 0;
            public byte BBias = 0;
            public byte FuelMix = 0;
            public byte TC = 0;
        }

        /// <summary>
        /// started is set when lap data shows the race clock running in a race session. It keeps
        /// RaceStart from firing again from lap data or from the LightsOut event until a reset.
        /// </summary>
        bool started = false;
        /// <summary>
        /// flashback is raised by a Flashback event or by the frame identifier or session time
        /// going backwards. While it is set, ProcessPackageEveryFrame removes stored laps and
        /// sectors instead of adding them, and it clears the flag at the end of its pass.
        /// </summary>
        bool flashback = false;
        LastValues lastValues = null;
        /// <summary>
        /// A value of -1 after a reset means no deploy mode has been read yet. The first read then
        /// publishes the mode without raising ERSDeployModeChange.
        /// </summary>
        public int ERSDeployMode;

        /// <summary>
        /// This table is indexed by the session packet's track id. Entry 33 is the fallback for ids
        /// outside the array. In this class only Name is read, by ProcessPacketSessionDataNew.
        /// </summary>
        private TemporaryObjects.Track[] TrackList23 = new TemporaryObjects.Track[34];
        Sim_ID simID = Sim_ID.F1_2025;

        /// <summary>
        /// Processors set refreshLCD when they have published new data. ProcessPacket calls
        /// OnSimDataUpdated once at its end if the flag is set and then clears it, so one packet
        /// gives at most one notification.
        /// </summary>
        private bool refreshLCD = false;

        SimTickUtil simTickUtil = new SimTickUtil();

        /// <summary>
        /// These values are compared with the player's m_vehicleFiaFlags byte. SafetyCar is never
        /// compared, because the safety car state is read from the session packet instead.
        /// </summary>
        internal enum FlagColours
        {
            NONE = 0,
            GREEN = 1,
            BLUE = 2,
            YELLOW = 3,
            SafetyCar = 4,
            WHITE = 5,
            CHEQUERED = 6,
            Double_YELLOW = 7,
            BLACK = 8
        }

        /// <summary>
        /// isDriversAdded becomes true when AddDriver registers a driver. setLaps is set by the
        /// first session packet if no driver existed yet, so that a later session packet calls
        /// SetLapDurationString once drivers are present.
        /// </summary>
        bool isDriversAdded = false;
        bool setLaps = false;

        /// <summary>
        /// OSP is the over-shift state of the rev lights. OSPCount counts consecutive frames with a
        /// rev-light percent of zero while OSP is on, and OSP turns off on the fifth such frame.
        /// </summary>
        int OSPCount = 0;
        bool OSP = false;

        /// <summary>
        /// SetRevArray fills this array with 16 ascending rev-light percent thresholds. Entry 15 is
        /// the over-shift threshold, and entries 0 to 14 give the lit LED count.
        /// </summary>
        byte[] revPercentLED = null;
        bool isRevBytesSet = false;
        #endregion

        #region Konstruktor
        /// <summary>
        /// Construction does not return while the game runs. The constructor is the receive loop
        /// itself and blocks the calling thread until SimConnect.SimRunning returns false.
        /// </summary>
        public F1_2025_edition_2026(List<string> ProcessNames)
        {
            refreshLCD = false;

            // Each track also carries PlEnt, PlExit and length values. None of these three is read
            // in this class.
            TrackList23[0] = new TemporaryObjects.Track { Name = "Melbourne", PlEnt = 4740, PlExit = 370, length = 5301 };
            TrackList23[1] = new TemporaryObjects.Track { Name = "Paul Ricard", PlEnt = 5580, PlExit = 510, length = 5815 };
            TrackList23[2] = new TemporaryObjects.Track { Name = "Shanghai", PlEnt = 5150, PlExit = 520, length = 5441 };
            TrackList23[3] = new TemporaryObjects.Track { Name = "Sakhir", PlEnt = 5200, PlExit = 690, length = 5409 };
            TrackList23[4] = new TemporaryObjects.Track { Name = "Catalunya", PlEnt = 4240, PlExit = 775, length = 4651 };
            TrackList23[5] = new TemporaryObjects.Track { Name = "Monaco", PlEnt = 2960, PlExit = 270, length = 3322 };
            TrackList23[6] = new TemporaryObjects.Track { Name = "Montreal", PlEnt = 3910, PlExit = 380, length = 4370 };
            TrackList23[7] = new TemporaryObjects.Track { Name = "Silverstone", PlEnt = 5340, PlExit = 655, length = 5896 };
            TrackList23[8] = new TemporaryObjects.Track { Name = "Hockenheim", PlEnt = 4200, PlExit = 570, length = 4572 };
            TrackList23[9] = new TemporaryObjects.Track { Name = "Hungaroring", PlEnt = 3940, PlExit = 610, length = 4378 };
            TrackList23[10] = new TemporaryObjects.Track { Name = "Spa", PlEnt = 6760, PlExit = 520, length = 7003 };
            TrackList23[11] = new TemporaryObjects.Track { Name = "Monza", PlEnt = 5620, PlExit = 880, length = 5797 };
            TrackList23[12] = new TemporaryObjects.Track { Name = "Singapore", PlEnt = 4750, PlExit = 530, length = 5059 };
            TrackList23[13] = new TemporaryObjects.Track { Name = "Suzuka", PlEnt = 5570, PlExit = 620, length = 5817 };
            TrackList23[14] = new TemporaryObjects.Track { Name = "Abu Dhabi", PlEnt = 4976, PlExit = 830, length = 5278 };
            TrackList23[15] = new TemporaryObjects.Track { Name = "Texas", PlEnt = 5220, PlExit = 600, length = 5515 };
            TrackList23[16] = new TemporaryObjects.Track { Name = "Brazil", PlEnt = 3890, PlExit = 970, length = 4293 };
            TrackList23[17] = new TemporaryObjects.Track { Name = "Austria", PlEnt = 3680, PlExit = 540, length = 4320 };
            TrackList23[18] = new TemporaryObjects.Track { Name = "Sochi", PlEnt = 5370, PlExit = 840, length = 5822 };
            TrackList23[19] = new TemporaryObjects.Track { Name = "Mexico", PlEnt = 4200, PlExit = 840, length = 4519 };
            TrackList23[20] = new TemporaryObjects.Track { Name = "Baku", PlEnt = 5620, PlExit = 620, length = 5994 };

            // Indices 21 to 24 hold the short layouts, and the rest of the table continues after
            // them.
            TrackList23[21] = new TemporaryObjects.Track { Name = "Sakhir Short", PlEnt = 3560, PlExit = 690, length = 3826 };
            TrackList23[22] = new TemporaryObjects.Track { Name = "Silverstone Short", PlEnt = 1900, PlExit = 840, length = 2100 };
            TrackList23[23] = new TemporaryObjects.Track { Name = "Texas Short", PlEnt = 2000, PlExit = 840, length = 2200 };
            TrackList23[24] = new TemporaryObjects.Track { Name = "Suzuka Short", PlEnt = 2000, PlExit = 840, length = 2300 };

            TrackList23[25] = new TemporaryObjects.Track { Name = "Hanoi", PlEnt = 5606, PlExit = 620, length = 5400 };
            TrackList23[26] = new TemporaryObjects.Track { Name = "Zandvoort", PlEnt = 4257, PlExit = 620, length = 3800 };
            TrackList23[27] = new TemporaryObjects.Track { Name = "Imola", PlEnt = 4910, PlExit = 690, length = 4620 };
            TrackList23[28] = new TemporaryObjects.Track { Name = "Portimao", PlEnt = 4257, PlExit = 620, length = 3800 };
            TrackList23[29] = new TemporaryObjects.Track { Name = "Jeddah", PlEnt = 5500, PlExit = 620, length = 6176 };
            TrackList23[30] = new TemporaryObjects.Track { Name = "Miami", PlEnt = 4900, PlExit = 620, length = 5412 };
            TrackList23[31] = new TemporaryObjects.Track { Name = "Las Vegas", PlEnt = 4900, PlExit = 620, length = 5412 };
            TrackList23[32] = new TemporaryObjects.Track { Name = "Losail", PlEnt = 4900, PlExit = 620, length = 5412 };
            TrackList23[33] = new TemporaryObjects.Track { Name = "Unknown", PlEnt = 4900, PlExit = 620, length = 5412 };


            //Team Names
            teamsDict = new Dictionary<int, string>();
            // Ids 0 to 9 are the regular teams, and 41 and 104 are the only other ids given names.
            teamsDict.Add(0, "Mercedes");
            teamsDict.Add(1, "Ferrari");
            teamsDict.Add(2, "Red Bull");
            teamsDict.Add(3, "Williams");
            teamsDict.Add(4, "Aston Martin");
            teamsDict.Add(5, "Alpine");
            teamsDict.Add(6, "Racing Bull");
            teamsDict.Add(7, "Haas");
            teamsDict.Add(8, "McLaren");
            teamsDict.Add(9, "Sauber");
            teamsDict.Add(41, "Formula Generic");


            teamsDict.Add(104, "F1 Custom Team");



            //Teams 2023



            TiresList[7] = "Inter";
            // Actual compound bytes 16 to 22 map to the C names. ProcessPackageEveryFrame maps
            // visual compounds 16 to 18 on its own and uses this table only for the actual
            // compound shown in brackets.
            TiresList[8] = "Wet";
            TiresList[9] = "Dry";
            TiresList[10] = "Wet";
            TiresList[11] = "Super Soft";
            TiresList[12] = "Soft";
            TiresList[13] = "Medium";
            TiresList[14] = "Hard";
            TiresList[15] = "Wet";
            TiresList[16] = "C5";
            TiresList[17] = "C4";
            TiresList[18] = "C3";
            TiresList[19] = "C2";
            TiresList[20] = "C1";
            TiresList[21] = "C0";
            TiresList[22] = "C6";


            // The full reset runs before the loop, so every packet struct and ok flag starts empty
            // and GlobalSimData is cleared for the new game session.
            Reset_All_Data(true);
            // noPackageReceived tracks whether packets are flowing. Any processed packet clears
            // it, and 2000 ms of TickCount with no data sets it again.
            bool noPackageReceived = true;
            int noPackageTimestamp = Environment.TickCount;

            // The loop keeps running until SimRunning reports that none of the given processes is
            // running for this sim id.
            while (SimConnect.SimRunning(ProcessNames, simID))
            {
                // SimTickUtil paces each pass before the receive.
                simTickUtil.NewTickSleep();
                try
                {
                    // GetData returns a batch of datagrams, or null when nothing is waiting.
                    List<byte[]> receivedPackets = Receive.GetData();

                    if (receivedPackets == null)
                    {
                        if (!noPackageReceived)
                        {
                            // For example, if the last packet arrived at tick 10,000, the flag is
                            // set on the first empty pass after tick 12,000.
                            if (noPackageTimestamp + 2000 < Environment.TickCount)
                            {
                                noPackageReceived = true;

                            }
                        }
                        // The 1 ms sleep keeps an empty receive from spinning the loop.
                        System.Threading.Thread.Sleep(1);
                        continue;
                    }

                    foreach (byte[] data in receivedPackets)
                    {
                        // Every datagram in the batch is processed in arrival order, and the
                        // timestamp is refreshed after each one.
                        ProcessPacket(data);
                        noPackageTimestamp = Environment.TickCount;
                        noPackageReceived = false;
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions are recorded in GlobalSimData and the loop continues, so one bad
                    // batch does not end decoding.
                    GlobalSimData.AddException(ex);
                }
            }
        }
        #endregion

        #region Methode
        /// <summary>
        /// This method maps the session's formula byte to the class name passed to
        /// CarTrackSessionChange. Ids 0, 3, 8 and 9 all give "F1 Modern", while 5, 7 and anything
        /// above 9 give "Unknown".
        /// </summary>
        private string GetCarClass(byte formulaID)
        {
            switch (formulaID)
            {
                case 0:
                    return "F1 Modern";
                case 1:
                    return "F1 Classic";
                case 2:
                    return "F2";
                case 3:
                    return "F1 Modern";
                case 4:
                    return "Beta";
                case 6:
                    return "Esports";
                case 8:
                    return "F1 Modern";
                case 9:
                    return "F1 Modern";
                default:
                    return "Unknown";
            }
        }

        /// <summary>
        /// This method sorts the session type by numeric range: 0 is Unknown, 1 to 4 Practice, 5 to
        /// 14 Qualy, 15 to 17 Race, then TT by name, and anything else Unknown. The range 15 to 17
        /// is the same race test used elsewhere in this class.
        /// </summary>
        private string GetSession(F12024UDPFormat.SessionType24 m_sessionType)
        {
            string session;
            if ((byte)m_sessionType < 1)
            {
                session = "Unknown";
            }
            else if ((byte)m_sessionType < 5)
            {
                session = "Practice";
            }
            else if ((byte)m_sessionType < 15)
            {
                session = "Qualy";
            }
            else if ((byte)m_sessionType < 18)
            {
                session = "Race";
            }
            else if (m_sessionType == F12024UDPFormat.SessionType24.TT)
            {
                session = "TimeTrial";
            }
            else
            {
                session = "Unknown";
            }
            return session;
        }

        /// <summary>
        /// Only the value 1 gives "Online". Every other value gives "Offline", and the result names
        /// the subfolder passed to CarTrackSessionChange.
        /// </summary>
        private string GetSubFolder(byte m_networkGame)
        {
            string subFolder = "Offline";
            if (m_networkGame == 1)
            {
                subFolder = "Online";
            }
            return subFolder;
        }

        private void ProcessPacket(byte[] receiveBytes)
        {
            if (null == receiveBytes)
            {
                return;
            }
            try
            {
                // CPU Time approx. 0.095ms by using "GetStructure"
                header = ByteCaster.GetStructure<F12024UDPFormat.PacketHeader24>(receiveBytes);

                // Reading only the header first lets a packet of another format be dropped before
                // its full struct is cast.
                if (header.m_packetFormat != packetFormat)
                {
                    return;
                }

                // Event packets are handled completely here. They return before the session UID,
                // frame and time checks, so they never reset state or mark a flashback through the
                // header.
                if (header.m_packetId == F12024UDPFormat.PacketType24.Event)
                {
                    // The event bytes are cast with the older event layout and converted into the
                    // 2024 event form. Its eventType and m_eventObject are read below.
                    F12024UDPFormat.EventDataNew24 eventData24 = F12024UDPFormat.ToEventDataNew(ByteCaster.GetStructure<F12023UDPFormat.EventData23>(receiveBytes));

                    if (F12024UDPFormat.EventDataDetails24.EventTypeEnum.Flashback == eventData24.eventType)
                    {
                        var eventObject = (F12024UDPFormat.EventDataDetails24.Flashback)eventData24.m_eventObject;
                        flashback = true;
                    }
                    else if (F12024UDPFormat.EventDataDetails24.EventTypeEnum.LightsOut == eventData24.eventType)
                    {
                        // LightsOut signals race start only in session types 15 to 17, only once
                        // session data exists, and only while started is false. This branch does
                        // not set started, so the lap data path can still call RaceStart later.
                        if (okSessionData && ((byte)packetSessionDataNew.m_sessionType >= 15) && ((byte)packetSessionDataNew.m_sessionType <= 17) && !started)
                        {
                            GlobalSimData.RaceStart();
                        }
                    }
                    else if (F12024UDPFormat.EventDataDetails24.EventTypeEnum.SessionStarted == eventData24.eventType)
                    {
                    }
                    else
                    {
                        _ = eventData24.eventType;
                    }
                    return;
                }

                // CPU-time overall approx. 0.3 - 0.6 ms for this function without LuaCED
                // Nicht mischen. Packete mit SessionUID müssen auch eine haben. Zudem gibt es eine Lobby, der die sessionUID hat, aber
                // nicht der gleichen wie im Fahrsimulator
                if (header.m_sessionUID != 0)
                {
                    // A non-zero session UID that differs from a recorded one means a new session,
                    // and the full reset clears packet data too. The first UID after a reset is
                    // only recorded.
                    if (OldsessionUID != 0 && OldsessionUID != header.m_sessionUID)
                    {
                        Reset_All_Data(true);
                    }
                    OldsessionUID = header.m_sessionUID;
                }

                if (header.m_frameIdentifier != 0)
                {
                    // A frame identifier lower than the last one is taken as a flashback. For
                    // example, an old value of 5000 followed by 4200 sets flashback. Zero
                    // identifiers are ignored, so they neither compare nor overwrite the last
                    // value.
                    if (OldFrameIdentifier != 0u && OldFrameIdentifier > header.m_frameIdentifier)
                    {
                        flashback = true;
                    }
                    OldFrameIdentifier = header.m_frameIdentifier;
                }

                if (header.m_sessionTime != 0)
                {
                    // A session time lower than the last non-zero one also marks a flashback, in
                    // the same way as the frame identifier check.
                    if (OldSessionTime != 0f && OldSessionTime > header.m_sessionTime)
                    {
                        flashback = true;
                    }
                    OldSessionTime = header.m_sessionTime;
                }



                switch (header.m_packetId)
                {
                    // CPU time approx. 0.015 - 0.02 ms
                    case F12024UDPFormat.PacketType24.Motion:
                        packetMotionDataNew = ByteCaster.GetStructure<F12023UDPFormat.PacketMotionData23>(receiveBytes);
                        // Each packet type is cast into its field and its player index is checked
                        // against its own array. A bad index is reported and neither the ok flag
                        // nor the processor is touched for that packet.
                        if ((packetMotionDataNew.m_header.m_playerCarIndex < 0) || (packetMotionDataNew.m_header.m_playerCarIndex >= packetMotionDataNew.m_carMotionData.Length))
                        {
                            ErrorInformer.AddMessageWithTrace("m_playerCarIndex: " + packetMotionDataNew.m_header.m_playerCarIndex, "F1_2025 Line 1122");
                        }
                        else
                        {
                            okMotionData = true;
                        }
                        break;
                    case F12024UDPFormat.PacketType24.Session:
                        // CPU time approx. 0.13 - 0.34 ms !!!!!!!

                        packetSessionDataNew = ByteCaster.GetStructure<F12024UDPFormat.PacketSessionData24>(receiveBytes);
                        // The session packet has no per-car array, so its player index is checked
                        // against the fixed size of 22.
                        if ((packetSessionDataNew.m_header.m_playerCarIndex < 0) || (packetSessionDataNew.m_header.m_playerCarIndex >= 22))
                        {
                            ErrorInformer.AddMessageWithTrace("m_playerCarIndex: " + packetSessionDataNew.m_header.m_playerCarIndex, "F1_2025 Line 1136");
                        }
                        else
                        {

                            okSessionData = true;
                            // A changed session type triggers a full reset, which also discards
                            // this packet's struct and okLastSessionData. The packet is therefore
                            // cast again and flagged, so ProcessPacketSessionDataNew then runs its
                            // first-packet setup for the new session.
                            if (okLastSessionData && (packetSessionDataNew.m_sessionType != lastPacketSessionDataNew.m_sessionType))
                            {
                                Reset_All_Data();
                                packetSessionDataNew = ByteCaster.GetStructure<F12024UDPFormat.PacketSessionData24>(receiveBytes);
                                okSessionData = true;
                            }

                            OldSessionType = packetSessionDataNew.m_sessionType;

                            ProcessPacketSessionDataNew();
                        }
                        break;
                    case F12024UDPFormat.PacketType24.Lap_Data:
                        // Lap data, telemetry and car status each call ProcessPackageEveryFrame.
                        // That method works only when all three carry the same frame identifier,
                        // so whichever of the three arrives last for a frame triggers the update.
                        packetLapDataNew = ByteCaster.GetStructure<F12024UDPFormat.PacketLapData24>(receiveBytes);

                        if ((packetLapDataNew.m_header.m_playerCarIndex < 0) || (packetLapDataNew.m_header.m_playerCarIndex >= packetLapDataNew.m_lapData.Length))
                        {
                            ErrorInformer.AddMessageWithTrace("m_playerCarIndex: " + packetLapDataNew.m_header.m_playerCarIndex, "F1_2025 Line 1166");
                        }
                        else
                        {
                            okLapData = true;
                            ProcessPackageEveryFrame();
                        }
                        break;
                    case F12024UDPFormat.PacketType24.Event:

                        break;
                    case F12024UDPFormat.PacketType24.Participants:

                        // On every participants packet that passes the index check, the rev array
                        // is set once and driver names and cars are refreshed.
                        packetParticipantDataNew = ByteCaster.GetStructure<F12025UDPFormat.PacketParticipantsData25>(receiveBytes);

                        if (packetParticipantDataNew.m_header.m_playerCarIndex < 0 || packetParticipantDataNew.m_header.m_playerCarIndex >= packetParticipantDataNew.m_participants.Length)
                        {
                            ErrorInformer.AddMessageWithTrace("m_playerCarIndex: " + packetParticipantDataNew.m_header.m_playerCarIndex, "F1_2025 Line 1199");
                        }
                        else
                        {
                            ProcessPackageParticipantsEveryFiveSeconds();
                        }
                        break;
                    case F12024UDPFormat.PacketType24.Car_Setups:
                        // okCarSetups is set before the index check as well as after it. The setup
                        // processor runs only when the index is valid.
                        packetCarSetupDataNew = ByteCaster.GetStructure<F12024UDPFormat.PacketCarSetupData24>(receiveBytes);
                        okCarSetups = true;

                        if (packetCarSetupDataNew.m_header.m_playerCarIndex < 0 || packetCarSetupDataNew.m_header.m_playerCarIndex >= packetCarSetupDataNew.m_carSetups.Length)
                        {
                            ErrorInformer.AddMessageWithTrace("m_playerCarIndex: " + packetCarSetupDataNew.m_header.m_playerCarIndex, "F1_2025 Line 1215");
                        }
                        else
                        {
                            okCarSetups = true;
                            ProcessPacketCarSetupDataNew();
                        }
                        break;
                    case F12024UDPFormat.PacketType24.Car_Telemetry:

                        packetCarTelemetryDataNew = ByteCaster.GetStructure<F12023UDPFormat.PacketCarTelemetryData23>(receiveBytes);

                        if ((packetCarTelemetryDataNew.m_header.m_playerCarIndex < 0) || (packetCarTelemetryDataNew.m_header.m_playerCarIndex >= packetCarTelemetryDataNew.m_carTelemetryData.Length))
                        {
                            ErrorInformer.AddMessageWithTrace("m_playerCarIndex: " + packetCarTelemetryDataNew.m_header.m_playerCarIndex, "F1_2025 Line 1234");
                        }
                        else
                        {
                            okTelemData = true;
                            ProcessPackageEveryFrame();
                        }
                        break;
                    case F12024UDPFormat.PacketType24.Car_Status:

                        packetCarStatusDataNew = ByteCaster.GetStructure<F12023UDPFormat.PacketCarStatusData23>(receiveBytes);

                        if ((packetCarStatusDataNew.m_header.m_playerCarIndex < 0) || (packetCarStatusDataNew.m_header.m_playerCarIndex >= packetCarStatusDataNew.m_carStatusData.Length))
                        {
                            ErrorInformer.AddMessageWithTrace("m_playerCarIndex: " + packetCarStatusDataNew.m_header.m_playerCarIndex, "F1_2025 Line 1250");
                        }
                        else
                        {
                            okStatusData = true;
                            ProcessPackageEveryFrame();
                        }
                        break;
                    case F12024UDPFormat.PacketType24.Final_Classification:
                        // The final classification packet is processed right after it arrives. It
                        // sets the finished states and the positions of all registered drivers.
                        packetFinalClassificationDataNew = ByteCaster.GetStructure<F12025UDPFormat.PacketFinalClassificationData25>(receiveBytes);

                        if ((packetFinalClassificationDataNew.m_header.m_playerCarIndex < 0) || (packetFinalClassificationDataNew.m_header.m_playerCarIndex >= packetFinalClassificationDataNew.m_classificationData.Length))
                        {
                            ErrorInformer.AddMessageWithTrace("m_playerCarIndex: " + packetFinalClassificationDataNew.m_header.m_playerCarIndex, "F1_2025 Line 1267");
                        }
                        else
                        {


                            okFinalClassificationData = true;
                            ProcessPackageFinalClassification();
                        }
                        break;
                    case F12024UDPFormat.PacketType24.Car_Damage:
                        // The damage processor reads tyre wear for the session packet's player
                        // index.
                        packetCarDamageDataNew = ByteCaster.GetStructure<F12025UDPFormat.PacketCarDamageData25>(receiveBytes);

                        if ((packetCarDamageDataNew.m_header.m_playerCarIndex < 0) || (packetCarDamageDataNew.m_header.m_playerCarIndex >= packetCarDamageDataNew.m_carDamageData.Length))
                        {
                            ErrorInformer.AddMessageWithTrace("m_playerCarIndex: " + packetCarDamageDataNew.m_header.m_playerCarIndex, "F1_2025 Line 1297");
                        }
                        else
                        {
                            okDamageData = true;
                            ProcessPacketCarDamageDataNew();
                        }
                        break;
                    case F12024UDPFormat.PacketType24.Session_History:
                        // The session history packet is passed on with no index check here,
                        // because ProcessPacketSessionHistory checks m_carIdx against its own
                        // arrays.
                        packetSessionHistoryDataNew = ByteCaster.GetStructure<F12023UDPFormat.PacketSessionHistoryData23>(receiveBytes);
                        ProcessPacketSessionHistory();
                        break;
                    case F12024UDPFormat.PacketType24.MotionEx:
                        // The extended motion packet is processed at once. Its processor returns
                        // without output until telemetry has arrived.
                        packetMotionExData = ByteCaster.GetStructure<F12024UDPFormat.PacketMotionExData24>(receiveBytes);
                        ProcessPackageExMotionData();
                        break;
                    default:
                        break;
                }

                // The checks below need session data with a known session type, status data, and a
                // header player index inside the status array. An event packet never reaches this
                // point, and any other packet that passes can trigger the reset and the
                // notification.
                if (!okSessionData)
                {
                    return;
                }

                if (packetSessionDataNew.m_sessionType == (byte)F12024UDPFormat.SessionType24.Unknown)
                {
                    return;
                }

                if (!okStatusData)
                {
                    return;
                }

                if (header.m_playerCarIndex >= packetCarStatusDataNew.m_carStatusData.Length)
                {
                    return;
                }

                if (okLastSessionData)
                {
                    // A session type, track or formula that differs from the stored session copy
                    // clears decoder state but keeps the packet structs and their ok flags.
                    if ((packetSessionDataNew.m_sessionType != lastPacketSessionDataNew.m_sessionType) || (packetSessionDataNew.m_trackId != lastPacketSessionDataNew.m_trackId) || (packetSessionDataNew.m_formula != lastPacketSessionDataNew.m_formula))
                    {
                        flashback = false;
                        Reset_All_Data(false);
                    }
                }

                // // GAME SPECIFIC: REFRESHES THE LCD
                if (refreshLCD)
                {
                    // Listeners are notified once per packet that produced new data.
                    GlobalSimData.OnSimDataUpdated(); // Replacement for GlobalSimData.Notify()
                }
                refreshLCD = false;
            }
            catch (Exception ex)
            {
                GlobalSimData.AddException(ex);
            }
        }

        /// <summary>
        /// Should be called in method with okSessionData, okLapData, okTelemData, (okCarStatusData). 
        /// Called whenever a new LapData packet is received that contains packet information other than the timestamps (frameIdentifier, sessionTime)
        /// </summary>
        private void ProcessPackageEveryFrame()
        {
            if (!okSessionData)
            {
                return;
            }

            if (packetSessionDataNew.m_sessionType == (byte)F12024UDPFormat.SessionType24.Unknown)
            {
                return;
            }

            if (!okLapData)
            {
                return;
            }

            // Drivers are registered from lap and session data alone, before the telemetry and
            // status gate, so the driver list fills even while those two packets are missing.
            AddDriver();


            if (!okTelemData || !okStatusData)
            {
                return;
            }

            // if carTelemetryData and carStatusData have the same frameIdentifier -> the information combine to the right time/data and are synchron-sent

            if ((packetLapDataNew.m_header.m_frameIdentifier == packetCarTelemetryDataNew.m_header.m_frameIdentifier) && (packetLapDataNew.m_header.m_frameIdentifier == packetCarStatusDataNew.m_header.m_frameIdentifier))
            {
                // Elapsed time is taken from the lap packet's session time. The frame check above
                // makes it match the telemetry and status used in this pass.
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Elapsedtime, new CustomTimes(packetLapDataNew.m_header.m_sessionTime));

                // The safety car delta is read from the player's lap data, and its display colour
                // is chosen by GlobalSimData from the delta value.
                CustomTimes sc_Delta = new CustomTimes(packetLapDataNew.m_lapData[packetLapDataNew.m_header.m_playerCarIndex].m_safetyCarDelta, false, 3, true);
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.SC_Dlta, sc_Delta);
                GlobalSimData.AddorUpdate_ColorDictionary(KeyShort.SC_Dlta, GlobalSimData.GetSafetyCarDeltaColor(sc_Delta));

                #region Flags

                // Every flag entry is written on each pass, and only the entry matching this value
                // is true. For example, 3 sets YellowFlag and clears the rest, while 0 and 4 leave
                // all of these flags false.
                SByte fia_flag = packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_vehicleFiaFlags;

                if (fia_flag == (sbyte)FlagColours.BLACK)
                {
                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlackFlag, true);
                }
                else
                {
                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlackFlag, false);
                }

                if (fia_flag == (sbyte)FlagColours.BLUE)
                {
                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlueFlag, true);
                }
                else
                {
                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlueFlag, false);
                }

                if (fia_flag == (sbyte)FlagColours.CHEQUERED)
                {
                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.ChequeredFlag, true);
                }
                else
                {
                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.ChequeredFlag, false);
                }
                if (fia_flag == (sbyte)FlagColours.Double_YELLOW)
                {
                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.DoubleYellow, true);
                }
                else
                {
                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.DoubleYellow, false);
                }
                if (fia_flag == (sbyte)FlagColours.GREEN)
                {
                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.GreenFlag, true);
                }
                else
                {
                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.GreenFlag, false);
                }
                if (fia_flag == (sbyte)FlagColours.WHITE)
                {
                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.WhiteFlag, true);
                }
                else
                {
                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.WhiteFlag, false);
                }
                if (fia_flag == (sbyte)FlagColours.YELLOW)
                {
                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.YellowFlag, true);
                }
                else
                {
                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.YellowFlag, false);
                }

                // The safety car state comes from the session packet. Full sets SafetyCar, virtual
                // sets VSC, and any other state clears both.
                if (packetSessionDataNew.m_safetyCarStatus == F12024UDPFormat.SafetyCarType.FullSafetyCar)
                {
                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.SafetyCar, true);
                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.VSC, false);
                }
                else if (packetSessionDataNew.m_safetyCarStatus == F12024UDPFormat.SafetyCarType.VirtualSafetyCar)
                {
                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.SafetyCar, false);
                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.VSC, true);
                }
                else
                {
                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.SafetyCar, false);
                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.VSC, false);

                }
                #endregion

                // The stored max gear is m_maxGears minus one, so 8 gears give 7. Max gear and max
                // RPM are written only when they differ from the current values.
                if (GlobalSimData.GetMaxGear() != packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_maxGears - 1)
                {
                    GlobalSimData.SetMaxGear(packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_maxGears - 1);
                }
                if (GlobalSimData.GetMaxRPM() != (double)packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_maxRPM)
                {
                    GlobalSimData.SetMaxRPM(packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_maxRPM);
                }

                // Until now only in Steering_Wheel_F1_2016_e
                GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.PitLimiter, Convert.ToBoolean(packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_pitLimiterStatus));

                // F1 2017+ - read out ERS-Data either modern car classes
                if ((packetSessionDataNew.m_formula == 0) || (packetSessionDataNew.m_formula == 2) || (packetSessionDataNew.m_formula == 3) ||
                    (packetSessionDataNew.m_formula == 6) || (packetSessionDataNew.m_formula == 7) || (packetSessionDataNew.m_formula == 8))
                {
                    // DRS values are published only for formulas 0, 2, 3, 6, 7 and 8, and other
                    // formulas leave the last values unchanged. Convert.ToBoolean makes any
                    // non-zero byte true, so DRS_NextZone is on whenever the activation distance
                    // is non-zero.
                    GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.DRS_NextZone, Convert.ToBoolean(packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_drsActivationDistance));
                    GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.DRS_Allowed, Convert.ToBoolean(packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_drsAllowed));
                    GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.DRS_Active, Convert.ToBoolean(packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_drs));

                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.DrsAllowed, Convert.ToBoolean(packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_drsAllowed));
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.DRS, Convert.ToBoolean(packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_drs));
                }



                // The first full pass after a reset only seeds and publishes the four values, with
                // no change events. Later passes publish a value and raise its event only when it
                // differs from the last one.
                if (lastValues != null)
                {
                    if (lastValues.ABS != packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_antiLockBrakes)
                    {
                        lastValues.ABS = packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_antiLockBrakes;
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.ABS, new CustomInt(lastValues.ABS));
                        GlobalSimData.ABSChange();
                    }

                    if (lastValues.BBias != packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_frontBrakeBias)
                    {
                        byte oldBias = lastValues.BBias;
                        lastValues.BBias = packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_frontBrakeBias;
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.BBias, new CustomInt(lastValues.BBias));
                        // The brake bias event is raised only when both the old and the new value
                        // are non-zero. A change from or to zero updates the value without the
                        // event.
                        if ((oldBias > 0) && (lastValues.BBias > 0))
                        {
                            GlobalSimData.BrakeBiasChange();
                        }
                    }

                    if (lastValues.FuelMix != packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_fuelMix)
                    {
                        lastValues.FuelMix = packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_fuelMix;
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.FuelMap, new CustomInt(lastValues.FuelMix));
                        GlobalSimData.FuelModeChange();
                    }
                    if (lastValues.TC != packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_tractionControl)
                    {
                        lastValues.TC = packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_tractionControl;
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.TC, new CustomInt(lastValues.TC));
                        GlobalSimData.TCChange();
                    }
                }
                else
                {
                    lastValues = new LastValues();
                    lastValues.ABS = packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_antiLockBrakes;
                    lastValues.BBias = packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_frontBrakeBias;
                    lastValues.FuelMix = packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_fuelMix;
                    lastValues.TC = packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_tractionControl;

                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.ABS, new CustomInt(lastValues.ABS));
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.BBias, new CustomInt(lastValues.BBias));
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.FuelMap, new CustomInt(lastValues.FuelMix));
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.TC, new CustomInt(lastValues.TC));
                }


                // ERS energy is published only for formulas 0, 3 and 8.
                if ((packetSessionDataNew.m_formula == 3) ||
                    (packetSessionDataNew.m_formula == 0) ||
                    (packetSessionDataNew.m_formula == 8))
                {
                    // The stored energy is divided by 4,000,000 to give a fraction. For example,
                    // 2,000,000 gives 0.5, so Bat_Lvl is 50 and both bars are 0.5.
                    Double energyPercent = packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_ersStoreEnergy / 4000000.0;

                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Bat_Lvl, new CustomDouble(energyPercent * 100));
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Bat_Lvl_Bar, energyPercent);
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Kers_Bar, energyPercent);

                    // The deployed energy is divided by 10,000 and taken from 400 to give what is
                    // left. For example, 1,000,000 gives 100 used and 300 left, so the left bar is
                    // 0.75 and the used bar is 0.25.
                    CustomDouble myDRSused = new CustomDouble(packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_ersDeployedThisLap / 10000.0);
                    CustomDouble myDRSleft = new CustomDouble(400.0 - myDRSused.val);

                    double temp = myDRSleft.val / 400.0;
                    double temp2 = 1.0 - temp;

                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Kers, new CustomInt(Convert.ToInt32(myDRSleft.val)));
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_LapUsed, myDRSused);
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_LapLeft, myDRSleft);
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_LapUsed_Bar, temp2);
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_LapLeft_Bar, temp);

                    // The deploy mode is published as the mode plus one, so a raw 0 shows as 1.
                    // The change event fires only on a real change after the first read.
                    if (ERSDeployMode == -1)
                    {
                        ERSDeployMode = packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_ersDeployMode;
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_DeployMode, new CustomInt(ERSDeployMode + 1));

                    }
                    else if (ERSDeployMode != packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_ersDeployMode)
                    {
                        ERSDeployMode = packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_ersDeployMode;
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_DeployMode, new CustomInt(ERSDeployMode + 1));
                        GlobalSimData.ERSDeployModeChange();
                    }
                }

                // Current Lap
                int currentlap = Convert.ToInt32(packetLapDataNew.m_lapData[packetLapDataNew.m_header.m_playerCarIndex].m_currentLapNum) - 1;
                // The left and right car indicators are forced off in time trial and one-shot
                // sessions, and when the player is in a pit state with speed at or below zero.
                // Otherwise CarLeftRightTestNew sets them from the motion data.
                if (((packetSessionDataNew.m_sessionType == F12024UDPFormat.SessionType24.TT) || (packetSessionDataNew.m_sessionType == F12024UDPFormat.SessionType24.OneShotQ) || (packetSessionDataNew.m_sessionType == F12024UDPFormat.SessionType24.OneShotSprintShootout)) || ((packetLapDataNew.m_lapData[packetLapDataNew.m_header.m_playerCarIndex].m_pitStatus > 0) && (packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_speed <= 0)))
                {
                    GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.Car_Left, false);
                    GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.Car_Right, false);
                }
                else
                {
                    CarLeftRightTestNew();
                }


                // The dictionary is cleared on every pass and created only when a driver past
                // Active status is found, so UpdatePositionsRaceStyle gets null when nobody has
                // finished or retired.
                absolutPosDict = null;
                bool update = false;
                // Each registered driver is checked against this frame's lap data. Lap and sector
                // changes set update, which later decides whether positions and gaps are
                // recomputed.
                foreach (int driverIndex in GlobalSimData.GetDriverIDs())
                {
                    // Um zu verifizieren, dass ein Fahrzeug heruntergefahren wird, muss die Lap Data-Message verwendet werden. Denn nur dort werden
                    // deratige Informationen ausgewertet.

                    if ((driverIndex < 0) || (driverIndex >= packetLapDataNew.m_lapData.Length))
                    {
                        ErrorInformer.AddMessageWithTrace("driverIndex: " + driverIndex, "F1_2025 Line 1633");
                    }
                    else
                    {
                        // Only cars whose result status is at least Active are handled. Statuses
                        // above Active are the finished, disqualified and other end states handled
                        // just below.
                        if (packetLapDataNew.m_lapData[driverIndex].m_resultStatus >= (byte)ResultStatus24.Active)
                        {
                            int driversLapCount = GlobalSimData.GetDriversLapCount(driverIndex);

                            // F1_2025 Section start
                            float percentage;
                            // A negative total distance is wrapped by one track length. For
                            // example, with a length of 5000, a distance of -200 gives 0.96, so
                            // the lap number is 0, while 12,600 gives 2.52, so the lap number is
                            // 2.
                            if (packetLapDataNew.m_lapData[driverIndex].m_totalDistance < 0)
                            {
                                percentage = (((packetLapDataNew.m_lapData[driverIndex].m_totalDistance) + packetSessionDataNew.m_trackLength) / packetSessionDataNew.m_trackLength);
                            }
                            else
                            {
                                percentage = (packetLapDataNew.m_lapData[driverIndex].m_totalDistance) / packetSessionDataNew.m_trackLength;
                            }

                            // The cast truncates toward zero, giving the number of whole laps
                            // covered. The sector is shifted to start at 1.
                            int directTotalLapNumber = (int)percentage;
                            float directTotalLapDistance = packetLapDataNew.m_lapData[driverIndex].m_lapDistance;
                            int directSectorNumber = packetLapDataNew.m_lapData[driverIndex].m_sector + 1;

                            // A negative lap distance is treated as the end of the previous lap.
                            // For example, -150 on a 5000 track gives 4850, which is a lap
                            // fraction of 0.97.
                            if (packetLapDataNew.m_lapData[driverIndex].m_lapDistance < 0)
                            {
                                directTotalLapDistance = packetSessionDataNew.m_trackLength + packetLapDataNew.m_lapData[driverIndex].m_lapDistance;
                            }

                            float dirTotalLapDistPercantage = directTotalLapDistance / packetSessionDataNew.m_trackLength;

                            // F1_2025 Section - end

                            if (driverIndex == packetLapDataNew.m_header.m_playerCarIndex)
                            {
                                // The player's current lap is the largest of the stored count
                                // minus one, the game's lap number minus one, and the
                                // distance-based lap. For example, stored 3, game lap 4 and
                                // distance lap 2 give 3.
                                int lap1 = Math.Max(directTotalLapNumber, driversLapCount - 1);
                                int lap2 = Math.Max(directTotalLapNumber, packetLapDataNew.m_lapData[driverIndex].m_currentLapNum - 1);
                                currentlap = Math.Max(lap1, lap2);
                            }

                            // F1_2024 changes
                            byte result = packetLapDataNew.m_lapData[driverIndex].m_resultStatus;
                            // A finished state string is set only once per driver: Finished gives
                            // "Fin", Disqualified gives "DSQ" and any other end status gives
                            // "DNF". The car's position is still collected on every pass.
                            if (result > (byte)ResultStatus24.Active)
                            {
                                if (absolutPosDict == null)
                                {
                                    absolutPosDict = new Dictionary<int, int>();
                                }

                                if (!GlobalSimData.GetDriversFinishedState(driverIndex))
                                {
                                    update = true;
                                    string state;
                                    if (result == (byte)ResultStatus24.Finished)
                                    {
                                        state = "Fin";
                                    }
                                    else if (result == (byte)ResultStatus24.Disqualified)
                                    {
                                        state = "DSQ";
                                    }
                                    else
                                    {
                                        state = "DNF";
                                    }
                                    GlobalSimData.SetDriversFinishedState(driverIndex, state);
                                }
                                absolutPosDict.Add(driverIndex, packetLapDataNew.m_lapData[driverIndex].m_carPosition);
                            }
                            else
                            {

                                // Penalties are in seconds and are stored in milliseconds only
                                // when the total changed. For example, 5 seconds becomes 5000 ms.
                                if (packetLapDataNew.m_lapData[driverIndex].m_penalties > 0)
                                {

                                    CustomTimes timeOld = GlobalSimData.GetDriverTimePenaltiesList(driverIndex);
                                    if (timeOld.totalTimeInMS != (packetLapDataNew.m_lapData[driverIndex].m_penalties * 1000))
                                    {
                                        GlobalSimData.SetDriverTimePenalty(driverIndex, new CustomTimes(packetLapDataNew.m_lapData[driverIndex].m_penalties * 1000, decimalDigits: 0));
                                    }

                                }

                                // A new lap is detected when the stored lap count is below the
                                // distance lap plus one. For example, with 2 stored laps and a
                                // distance lap of 2, the check is 2 < 3 and a lap is due.
                                if (driversLapCount < (directTotalLapNumber + 1))
                                { // next / new Lap started
                                    // The lap is added only while the car is in sector 1. A
                                    // continue skips the rest of this driver's handling for the
                                    // pass, including the current lap time update.
                                    if (directSectorNumber != 1)
                                    {
                                        continue;
                                    }

                                    // Maybe this if-clause avoids the wrong Yellow Flag timing
                                    if ((packetLapDataNew.m_lapData[driverIndex].m_lastLapTimeInMS == 0) || (packetLapDataNew.m_lapData[driverIndex].m_resultStatus != (byte)ResultStatus24.Active) || (packetLapDataNew.m_lapData[driverIndex].m_sector != 0) || (packetLapDataNew.m_lapData[driverIndex].m_lapDistance > 1000) || (packetLapDataNew.m_lapData[driverIndex].m_lapDistance < 0))
                                    {
                                        // Confirmation waits until the last lap time is non-zero,
                                        // the status is exactly Active, the sector is 0 and the
                                        // lap distance is between 0 and 1000. Otherwise the driver
                                        // is skipped and checked again on the next frame.
                                        continue;
                                    }

                                    update = true;
                                    // The game's last lap time is stored as a confirmed lap at
                                    // index directTotalLapNumber.
                                    GlobalSimData.AddLap(driverIndex, new CustomTimes(packetLapDataNew.m_lapData[driverIndex].m_lastLapTimeInMS, decimalDigits: 3), directTotalLapNumber, Confirmed.LapTimeConfirmed);
                                }
                                else if (driversLapCount != (directTotalLapNumber + 1) && flashback)
                                {
                                    // Under a flashback, a stored lap count that does not match
                                    // the distance lap removes data only when earlier lap data
                                    // exists and the sector has moved forward compared with it. A
                                    // driver status of 3 removes just the sector, and any other
                                    // status removes the laps from driversLapCount minus one
                                    // onward.
                                    update = true;
                                    if (okLastLapData)
                                    {
                                        // Handle Backward drive through the last lap if driver already made a flying lap within this lap
                                        if ((packetLapDataNew.m_lapData[driverIndex].m_sector > lastPacketLapDataNew.m_lapData[driverIndex].m_sector))
                                        {
                                            if (packetLapDataNew.m_lapData[driverIndex].m_driverStatus != 3)
                                            {

                                                GlobalSimData.RemoveLaps(driverIndex, driversLapCount - 1, packetLapDataNew.m_lapData[driverIndex].m_sector + 1, true);
                                                // Lowering the history counter makes
                                                // ProcessPacketSessionHistory fill the removed laps
                                                // again from the next history packet.
                                                if (lapHistoryReceived[driverIndex] > (driversLapCount - 1))
                                                {
                                                    lapHistoryReceived[driverIndex] = (driversLapCount - 1);
                                                }
                                            }
                                            else
                                            {
                                                GlobalSimData.RemoveSector(driverIndex, packetLapDataNew.m_lapData[driverIndex].m_sector + 1);
                                            }
                                        }

                                    }
                                }
                                // The stored sector count is compared with the game's sector,
                                // shifted to start at 1. A mismatch means a sector boundary was
                                // crossed or a flashback went back over one.
                                int driversSectorCount = GlobalSimData.GetDriversInSector(driverIndex);

                                if (driversSectorCount != packetLapDataNew.m_lapData[driverIndex].m_sector + 1)
                                {
                                    update = true;
                                    // A flashback removes sectors from the smaller of the previous
                                    // and the current sector, so data past the point the car
                                    // returned to is discarded.
                                    if (flashback)
                                    {
                                        int minimum; // sector
                                        if (okLastLapData)
                                        {
                                            minimum = Math.Min(lastPacketLapDataNew.m_lapData[driverIndex].m_sector + 1, packetLapDataNew.m_lapData[driverIndex].m_sector + 1);
                                        }
                                        else
                                        {
                                            minimum = packetLapDataNew.m_lapData[driverIndex].m_sector + 1;
                                        }
                                        GlobalSimData.RemoveSector(driverIndex, minimum);
                                    }
                                    else
                                    {
                                        // The game's sector index, which starts at 0, equals the
                                        // number of completed sectors. A value of 0 adds nothing
                                        // here, because the lap start is handled by AddLap.
                                        int newSectorCount = packetLapDataNew.m_lapData[driverIndex].m_sector;
                                        if (newSectorCount > 0)
                                        {
                                            CustomTimes tempTimeSecondSector;
                                            // A sector time is milliseconds plus minutes times
                                            // 60,000. For example, 30,500 ms and 1 minute give
                                            // 90,500 ms, flagged invalid if the current lap is
                                            // invalid.
                                            if (newSectorCount == 1)
                                            {
                                                // Sector 1 has just been completed
                                                tempTimeSecondSector = new CustomTimes(packetLapDataNew.m_lapData[driverIndex].m_sector1TimeInMS + packetLapDataNew.m_lapData[driverIndex].m_sector1TimeMinutes * 60000, Convert.ToBoolean(packetLapDataNew.m_lapData[driverIndex].m_currentLapInvalid), decimalDigits: 3);
                                            }
                                            else
                                            {
                                                // When sector 2 is completed but sector 1 was never
                                                // stored, sector 1 is added first and advances the
                                                // count, so sector 2 lands in its own slot.
                                                if (driversSectorCount == 1)
                                                {
                                                    // Sector 1 was not stored yet
                                                    tempTimeSecondSector = new CustomTimes(packetLapDataNew.m_lapData[driverIndex].m_sector1TimeInMS + packetLapDataNew.m_lapData[driverIndex].m_sector1TimeMinutes * 60000, Convert.ToBoolean(packetLapDataNew.m_lapData[driverIndex].m_currentLapInvalid), decimalDigits: 3);
                                                    GlobalSimData.AddCurrentSector(driverIndex, tempTimeSecondSector, 1, advanceSector: true);
                                                }
                                                else if (GlobalSimData.GetSectortime(driverIndex, 0, 1).totalTimeInMS <= 0)
                                                {
                                                    // Add Sector 1 time, if previous times added
                                                    // This only occures on stream enter (when drivers spawned into game, if streaming-function is active)
                                                    tempTimeSecondSector = new CustomTimes(packetLapDataNew.m_lapData[driverIndex].m_sector1TimeInMS + packetLapDataNew.m_lapData[driverIndex].m_sector1TimeMinutes * 60000, Convert.ToBoolean(packetLapDataNew.m_lapData[driverIndex].m_currentLapInvalid), decimalDigits: 3);
                                                    GlobalSimData.AddCurrentSector(driverIndex, tempTimeSecondSector, 1, advanceSector: false);
                                                }
                                                // For a new sector count of 2, the sector 2 time
                                                // from lap data is used. Other counts also read the
                                                // sector 2 fields.
                                                tempTimeSecondSector = new CustomTimes(packetLapDataNew.m_lapData[driverIndex].m_sector2TimeInMS + packetLapDataNew.m_lapData[driverIndex].m_sector2TimeMinutes * 60000, Convert.ToBoolean(packetLapDataNew.m_lapData[driverIndex].m_currentLapInvalid), decimalDigits: 3);
                                            }

                                            // Add new sector (from 1 to 3)
                                            GlobalSimData.AddCurrentSector(driverIndex, tempTimeSecondSector, newSectorCount, advanceSector: true);
                                        }

                                    }
                                }

                                // release start lights -> race-mode switch
                                if ((!started) && (packetLapDataNew.m_lapData[driverIndex].m_currentLapTimeInMS > 0) && ((byte)packetSessionDataNew.m_sessionType >= 15) && ((byte)packetSessionDataNew.m_sessionType <= 17))
                                {
                                    // In a race session, the first driver with a running lap clock
                                    // starts the race once, and started keeps this from repeating.
                                    GlobalSimData.RaceStart();
                                    started = true;
                                }

                                // UpdateCurrentLapTime returns true when it changed stored data,
                                // and that also forces the position update below.
                                if (GlobalSimData.UpdateCurrentLapTime(driverIndex, new CustomTimes(packetLapDataNew.m_lapData[driverIndex].m_currentLapTimeInMS, Convert.ToBoolean(packetLapDataNew.m_lapData[driverIndex].m_currentLapInvalid), decimalDigits: 1), packetLapDataNew.m_lapData[driverIndex].m_sector + 1, dirTotalLapDistPercantage, (PitState)packetLapDataNew.m_lapData[driverIndex].m_pitStatus))
                                {
                                    update = true;
                                }
                            }
                        }
                    }
                }

                // Positions and gaps are recomputed when fewer positions exist than active cars,
                // or when something changed. Race sessions pass in the end-state positions
                // collected above.
                if (GlobalSimData.GetPosCount() < packetParticipantDataNew.m_numActiveCars || update)
                {
                    if ((byte)packetSessionDataNew.m_sessionType >= 15 && (byte)packetSessionDataNew.m_sessionType <= 17)
                    {
                        GlobalSimData.UpdatePositionsRaceStyle(absolutPosDict);
                        GlobalSimData.UpdateGapsRaceStyle();
                    }
                    else
                    {
                        GlobalSimData.UpdatePositionsQualyStyle();
                        GlobalSimData.UpdateGapsQualyStyle();
                    }
                }



                // Fuel is passed with the current lap and the player's lap fraction, and the
                // flashback flag lets UpdateFuel handle a rewind.
                GlobalSimData.UpdateFuel(packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_fuelInTank, packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_fuelCapacity, currentlap, (double)packetLapDataNew.m_lapData[packetLapDataNew.m_header.m_playerCarIndex].m_lapDistance / packetSessionDataNew.m_trackLength, true, flashback);

                GlobalSimData.UpdateSpeedKPH(packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_speed);



                GlobalSimData.UpdateRPM(packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_engineRPM, true);

                // A rev-light percent above the last threshold, 98, switches over-shift on at once
                // and resets the zero counter.
                if (revPercentLED[15] < packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_revLightsPercent)
                {
                    OSPCount = 0;
                    if (!OSP)
                    {
                        OSP = true;
                        GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.OSP, OSP);
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.OrigRevPercent, new CustomDouble(1));
                    }
                }
                else if (packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_revLightsPercent == 0)
                {
                    if (OSP)
                    {
                        // Over-shift ends only after five consecutive frames at zero, so a short
                        // drop to 0 does not flicker the over-shift LEDs.
                        OSPCount++;
                        if (OSPCount > 4)
                        {
                            OSP = false;
                            GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.OSP, OSP);
                            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.OrigRevPercent, new CustomDouble(0));
                        }
                    }
                    else
                    {
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.OrigRevPercent, new CustomDouble(0));
                    }
                }
                else
                {
                    if (OSP)
                    {
                        OSP = false;
                        GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.OSP, OSP);
                    }

                    int in_revlightsFieldValue = 0;

                    // The search runs down from the highest threshold to find how many LEDs are
                    // lit. For example, 40% first passes entry 6 (37), so 7 LEDs are lit and the
                    // value is 7 × 0.0667 = 0.4669.
                    for (int i = 14; i >= 0; i--)
                    {
                        if (revPercentLED[i] < packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_revLightsPercent)
                        {
                            in_revlightsFieldValue = i + 1;
                            break;
                        }
                    }

                    // 0.0667 can be 6.67% at least (e.g. BWT Monza and Spa Experimental)
                    // 0.0667 can also be 66.67% at max (e.g. Ferrari F8 around Suzuka)
                    double revLightPercent = in_revlightsFieldValue * 0.0667;

                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.OrigRevPercent, new CustomDouble(revLightPercent));
                }

                // Gear, throttle, brake and steering are passed through unchanged. Clutch is
                // divided by 100, so 50 becomes 0.5.
                GlobalSimData.UpdateGear(packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_gear, "");

                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Throttle_Bar, packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_throttle);
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Brake_Bar, packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_brake);
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Clutch_Bar, (packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_clutch) / 100.0);
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Steering_D_Bar, packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_steer);


                // The wheel arrays are read with 0 as rear left, 1 as rear right, 2 as front left
                // and 3 as front right. Pressures below use the same order and are given in PSI.
                GlobalSimData.UpdateTemperatureCelsius(KeyShort.FLTyretemp, packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_tyresInnerTemperature[2]);
                GlobalSimData.UpdateTemperatureCelsius(KeyShort.FRTyretemp, packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_tyresInnerTemperature[3]);
                GlobalSimData.UpdateTemperatureCelsius(KeyShort.RLTyretemp, packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_tyresInnerTemperature[0]);
                GlobalSimData.UpdateTemperatureCelsius(KeyShort.RRTyretemp, packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_tyresInnerTemperature[1]);

                GlobalSimData.UpdateTemperatureCelsius(KeyShort.FLBrakeTemp, packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_brakesTemperature[2]);
                GlobalSimData.UpdateTemperatureCelsius(KeyShort.FRBrakeTemp, packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_brakesTemperature[3]);
                GlobalSimData.UpdateTemperatureCelsius(KeyShort.RLBrakeTemp, packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_brakesTemperature[0]);
                GlobalSimData.UpdateTemperatureCelsius(KeyShort.RRBrakeTemp, packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_brakesTemperature[1]);
                GlobalSimData.UpdatePressure(KeyShort.FLTyrePress, Unit_Pressure.PSI, packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_tyresPressure[2]);
                GlobalSimData.UpdatePressure(KeyShort.FRTyrePress, Unit_Pressure.PSI, packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_tyresPressure[3]);
                GlobalSimData.UpdatePressure(KeyShort.RLTyrePress, Unit_Pressure.PSI, packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_tyresPressure[0]);
                GlobalSimData.UpdatePressure(KeyShort.RRTyrePress, Unit_Pressure.PSI, packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_tyresPressure[1]);

                GlobalSimData.UpdateTemperatureCelsius(KeyShort.OilTemp, packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_engineTemperature);


                // F1 2021
                if (packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_visualTyreCompound == 16)
                { // Soft
                    // Visual compounds 16, 17 and 18 are shown as Soft, Medium and Hard with their
                    // colour, and the actual compound name is added in brackets.
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Compound, "Soft (" + TiresList[packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_actualTyreCompound] + ")");
                    GlobalSimData.AddorUpdate_ColorDictionary(KeyShort.Compound, DynamicColors.Red);
                }
                else if (packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_visualTyreCompound == 17)
                { // Medium
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Compound, "Medium (" + TiresList[packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_actualTyreCompound] + ")");
                    GlobalSimData.AddorUpdate_ColorDictionary(KeyShort.Compound, DynamicColors.Yellow);

                }
                else if (packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_visualTyreCompound == 18)
                {
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Compound, "Hard (" + TiresList[packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_actualTyreCompound] + ")");
                    GlobalSimData.AddorUpdate_ColorDictionary(KeyShort.Compound, DynamicColors.White);

                }
                else if ((packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_visualTyreCompound >= 0) && (packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_visualTyreCompound < TiresList.Length))
                { // other tires
                    // Any other visual compound inside the table shows the actual compound's name.
                    // Visual 7 is coloured green, 8 blue and the rest white, and values outside
                    // the table show "Unknown" in orange.
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Compound, TiresList[packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_actualTyreCompound]);
                    if (packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_visualTyreCompound == 7)
                    {
                        GlobalSimData.AddorUpdate_ColorDictionary(KeyShort.Compound, DynamicColors.Green);
                    }
                    else if (packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_visualTyreCompound == 8)
                    {
                        GlobalSimData.AddorUpdate_ColorDictionary(KeyShort.Compound, DynamicColors.Blue);
                    }
                    else
                    {
                        GlobalSimData.AddorUpdate_ColorDictionary(KeyShort.Compound, DynamicColors.White);
                    }
                }
                else
                { // Unknown Tires
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Compound, "Unknown"); // Unknown
                    GlobalSimData.AddorUpdate_ColorDictionary(KeyShort.Compound, DynamicColors.Orange);
                }

                // The end of a full pass clears flashback, requests a refresh and keeps this lap
                // data as the baseline for the next flashback comparison.
                flashback = false;
                refreshLCD = true;
                lastPacketLapDataNew = packetLapDataNew;
                okLastLapData = true;
            }
        }


        // CPU time overall approx. 0.033 - 0.075ms
        private void ProcessPackageExMotionData()
        {
            // Lockups need the player speed from telemetry, so nothing is published until
            // telemetry has arrived.
            if (!okTelemData)
            {
                return;
            }

            if ((packetCarTelemetryDataNew.m_header.m_playerCarIndex < 0) || (packetCarTelemetryDataNew.m_header.m_playerCarIndex >= packetCarTelemetryDataNew.m_carTelemetryData.Length))
            {
                ErrorInformer.AddMessageWithTrace("m_playerCarIndex: " + packetLapDataNew.m_header.m_playerCarIndex, "F1_2025 Line 2154");
                return;
            }




            // Telemetry speed in km/h is divided by 3.6 to give m/s, so 180 becomes 50, and it is
            // passed with the four wheel speeds from the extended motion packet.
            GlobalSimData.WheelLockups(
                    packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_speed / 3.6,
                    packetMotionExData.m_wheelSpeed[(int)Wheels24.FrontLeft],
                    packetMotionExData.m_wheelSpeed[(int)Wheels24.FrontRight],
                    packetMotionExData.m_wheelSpeed[(int)Wheels24.RearLeft],
                    packetMotionExData.m_wheelSpeed[(int)Wheels24.RearRight]
                );

            refreshLCD = true;
        }

        private void ProcessPackageParticipantsEveryFiveSeconds()
        {
            // Input number of Cars, types and identities

            if (!isRevBytesSet && okSessionData)
            {
                // The rev thresholds are set once per reset, with the player's team and the
                // formula, as soon as session data exists.
                SetRevArray(packetParticipantDataNew.m_participants[packetParticipantDataNew.m_header.m_playerCarIndex].m_teamId, packetSessionDataNew.m_formula);
                isRevBytesSet = true;
            }

            string helper;
            object original;
            bool isChange;
            foreach (int driverIndex in GlobalSimData.GetDriverIDs())
            {

                // For each registered driver, the name and car values are written only when they
                // are missing or differ from the stored value.
                original = GlobalSimData.GetValue_Drivers_InfoDict(driverIndex, KeyShort.Name);
                isChange = false;

                if ((driverIndex < 0) || (driverIndex >= packetParticipantDataNew.m_participants.Length))
                {
                    ErrorInformer.AddMessageWithTrace("driverIndex: " + driverIndex, "F1_2025 Line 2184");
                }
                else
                {
                    string temp;

                    // The name is decoded from the whole fixed UTF-8 array.
                    temp = Misc.UTF8_Array_2_String(packetParticipantDataNew.m_participants[driverIndex].m_name, 0, packetParticipantDataNew.m_participants[driverIndex].m_name.Length);

                    // 255 = MP/SP human player. Show TeamName for human players. But just in MP
                    if ((packetParticipantDataNew.m_participants[driverIndex].m_driverId == 255) && (packetParticipantDataNew.m_participants[driverIndex].m_showOnlineNames == 0) && (packetSessionDataNew.m_networkGame > 0))    // 0 = Offline, only possible in SP. 1 = Online, MP (with online names)
                    {


                        // Human driver with own name choosed to hide online name. Show teamName instead
                        if (teamsDict.ContainsKey(packetParticipantDataNew.m_participants[driverIndex].m_teamId))
                        {
                            // A human player in an online game who hides their name is shown by
                            // team name. If the team is not listed, the decoded name is kept.
                            temp = teamsDict[packetParticipantDataNew.m_participants[driverIndex].m_teamId];
                        }

                    }


                    if (original == null)
                    {
                        isChange = true;
                    }
                    else if (original.ToString() != temp)
                    {
                        isChange = true;
                    }

                    if (isChange)
                    {
                        GlobalSimData.AddorUpdate_Drivers_InfoDict(driverIndex, KeyShort.Name, temp);
                    }


                    // The car value is set to the team name only for listed team ids. Any other id
                    // leaves the stored "-----" or the earlier value in place.
                    if (teamsDict.ContainsKey(packetParticipantDataNew.m_participants[driverIndex].m_teamId)) // just if known
                    {
                        helper = teamsDict[packetParticipantDataNew.m_participants[driverIndex].m_teamId];
                        original = GlobalSimData.GetValue_Drivers_InfoDict(driverIndex, KeyShort.Car);

                        isChange = false;

                        if (original == null)
                        {
                            isChange = true;
                        }
                        else if (original.ToString() != helper)
                        {
                            isChange = true;
                        }

                        if (isChange)
                        {
                            GlobalSimData.AddorUpdate_Drivers_InfoDict(driverIndex, KeyShort.Car, helper);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Registers every driver with an active result status that is not known yet
        /// and keeps the player ID in sync with the session data.
        /// </summary>
        void AddDriver()
        {

            if (!okSessionData)
            {
                return;
            }

            if (!okLapData)
            {
                return;
            }

            // The history arrays are created with 22 slots on the first call after a reset.
            if (lapHistoryReceived == null || emptyLapsAdded == null)
            {
                lapHistoryReceived = new int[22];
                emptyLapsAdded = new int[22];
            }

            ICollection<int> driverIndicies = GlobalSimData.GetDriverIDs();

            // Every car index in the lap data with a result status of Active or above, and not yet
            // known to GlobalSimData, is registered. Laps up to its current lap number minus one
            // are created by GlobalSimData.AddDriver.
            for (int driverIndex = 0; driverIndex < packetLapDataNew.m_lapData.Length; driverIndex++)
            {
                if (packetLapDataNew.m_lapData[driverIndex].m_resultStatus >= (byte)ResultStatus24.Active)
                {
                    if (!driverIndicies.Contains(driverIndex))
                    {
                        // Adding existing drivers when startup, for information about the number of driven laps
                        GlobalSimData.AddDriver(driverIndex, packetLapDataNew.m_lapData[driverIndex].m_currentLapNum - 1, packetSessionDataNew.m_trackLength);

                        // emptyLapsAdded records the lap the car was on when registered, and the
                        // history counter starts at 1, so history fills those laps later by
                        // replacing them.
                        emptyLapsAdded[driverIndex] = packetLapDataNew.m_lapData[driverIndex].m_currentLapNum;
                        lapHistoryReceived[driverIndex] = 1;

                        // Names and cars start as "-----" until a participants packet fills them.
                        GlobalSimData.AddorUpdate_Drivers_InfoDict(driverIndex, KeyShort.Name, "-----");
                        GlobalSimData.AddorUpdate_Drivers_InfoDict(driverIndex, KeyShort.Car, "-----");
                        isDriversAdded = true;
                    }
                }
            }




            // The player id is written only when it differs from the session packet's player
            // index.
            if (GlobalSimData.GetPlayerID() != packetSessionDataNew.m_header.m_playerCarIndex)
            {
                GlobalSimData.SetPlayerID(packetSessionDataNew.m_header.m_playerCarIndex);
            }

        }

        /// <summary>
        /// Receives metadata of the session in this method and saves or updates them depending on if these infomration is changed or not
        /// </summary>
        void ProcessPacketSessionDataNew()
        {
            // The first session packet after a reset publishes the class, track, session and race
            // length once. Later packets only refresh temperatures and time left.
            if (!okLastSessionData)
            {
                string carClass = GetCarClass(packetSessionDataNew.m_formula);
                string session = GetSession(packetSessionDataNew.m_sessionType);
                int pakTrackID;
                // A track id outside the table falls back to 33, so both the key and the name
                // resolve.
                if ((packetSessionDataNew.m_trackId >= 0) && (packetSessionDataNew.m_trackId < TrackList23.Length))
                {
                    pakTrackID = packetSessionDataNew.m_trackId;
                }
                else
                {
                    pakTrackID = 33; // unknown
                }
                // The track key is "TID_" followed by the id, so id 7 gives "TID_7".
                string track = "TID_" + pakTrackID;
                string subFolder = GetSubFolder(packetSessionDataNew.m_networkGame);

                sessionTypeLocal = session;
                carClassIDLocal = carClass;

                GlobalSimData.CarTrackSessionChange(simID.ToString(), carClass, track, session, subFolder);

                // if race -> Set Race laps, otherwise Set Qualy time

                if ((byte)packetSessionDataNew.m_sessionType >= 15 && (byte)packetSessionDataNew.m_sessionType <= 17)
                {
                    // Race sessions set the length in laps. Other sessions set it as a duration,
                    // where the seconds are multiplied by 1000 to give milliseconds.
                    GlobalSimData.SetRaceLength(new RaceLength(packetSessionDataNew.m_totalLaps));
                }
                else
                {
                    GlobalSimData.SetRaceLength(new RaceLength(new CustomTimes(packetSessionDataNew.m_sessionDuration * 1000, decimalDigits: 3)));
                }

                if (!isDriversAdded)
                {
                    setLaps = true;
                }

                GlobalSimData.SetSessionName(session);
                GlobalSimData.SetTrackName(TrackList23[pakTrackID].Name);
                GlobalSimData.SetCarClassName(carClass);
            }


            // SetLapDurationString runs once, on the first session packet after drivers have been
            // registered.
            if (isDriversAdded && setLaps)
            {
                GlobalSimData.SetLapDurationString(packetSessionDataNew.m_header.m_playerCarIndex);
                setLaps = false;
            }


            // The copy is stored here, so the comparisons in ProcessPacket see this packet as the
            // last session data.
            lastPacketSessionDataNew = packetSessionDataNew;
            okLastSessionData = true;

            GlobalSimData.UpdateTemperatureCelsius(KeyShort.AirTemp, packetSessionDataNew.m_airTemperature);
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.TrackTemp, packetSessionDataNew.m_trackTemperature);
            // The time left is given in seconds and is multiplied by 1000 to give milliseconds.
            GlobalSimData.UpdateTimeLeft(new CustomTimes(packetSessionDataNew.m_sessionTimeLeft * 1000));
        }

        /// <summary>
        /// Add new informations to specific keys
        /// </summary>
        void ProcessPacketCarDamageDataNew()
        {
            if (!okSessionData)
            {
                return;
            }

            if (!okDamageData)
            {
                return;
            }

            // Remaining tyre life is 100 minus wear. For example, wear 23.4 gives 76.6, so
            // Convert.ToInt32 shows 77 and the bar is 0.766.
            double rl = 100.0 - packetCarDamageDataNew.m_carDamageData[packetSessionDataNew.m_header.m_playerCarIndex].m_tyresWear[(int)Wheel23.RearLeft];
            double rr = 100.0 - packetCarDamageDataNew.m_carDamageData[packetSessionDataNew.m_header.m_playerCarIndex].m_tyresWear[(int)Wheel23.RearRight];
            double fl = 100.0 - packetCarDamageDataNew.m_carDamageData[packetSessionDataNew.m_header.m_playerCarIndex].m_tyresWear[(int)Wheel23.FrontLeft];
            double fr = 100.0 - packetCarDamageDataNew.m_carDamageData[packetSessionDataNew.m_header.m_playerCarIndex].m_tyresWear[(int)Wheel23.FrontRight];

            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_FL, new CustomInt(
                        Convert.ToInt32(fl)
                    ));

            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_FR, new CustomInt(
                    Convert.ToInt32(fr)
                ));

            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_RL, new CustomInt(
                    Convert.ToInt32(rl)
                ));

            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_RR, new CustomInt(
                    Convert.ToInt32(rr)
                ));

            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_FL_Bar, (new CustomDouble(fl / 100.0f)));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_FR_Bar, (new CustomDouble(fr / 100.0f)));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_RL_Bar, (new CustomDouble(rl / 100.0f)));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_RR_Bar, (new CustomDouble(rr / 100.0f)));
        }

        void ProcessPacketCarSetupDataNew()
        {
            if (!okSessionData)
            {
                return;
            }

            if (!okCarSetups)
            {
                return;
            }

            // The differential and anti-roll bar values are published for the setup packet's
            // player index on every setup packet.
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Diff_1, new CustomInt(packetCarSetupDataNew.m_carSetups[packetCarSetupDataNew.m_header.m_playerCarIndex].m_onThrottle));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Diff_2, new CustomInt(packetCarSetupDataNew.m_carSetups[packetCarSetupDataNew.m_header.m_playerCarIndex].m_offThrottle));


            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.ARB_F, new CustomInt(packetCarSetupDataNew.m_carSetups[packetCarSetupDataNew.m_header.m_playerCarIndex].m_frontAntiRollBar));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.ARB_R, new CustomInt(packetCarSetupDataNew.m_carSetups[packetCarSetupDataNew.m_header.m_playerCarIndex].m_rearAntiRollBar));

        }

        void ProcessPacketSessionHistory()
        {
            // History for a car not registered by AddDriver is ignored.
            if (!GlobalSimData.GetDriverIDs().Contains(packetSessionHistoryDataNew.m_carIdx))
            {
                return;
            }

            // The arrays are null until AddDriver has run after a reset, and no history is
            // processed before then.
            if (lapHistoryReceived == null || emptyLapsAdded == null)
            {
                return;
            }

            if ((packetSessionHistoryDataNew.m_carIdx < 0) || (packetSessionHistoryDataNew.m_carIdx >= lapHistoryReceived.Length))
            {
                ErrorInformer.AddMessageWithTrace("m_carIdx: " + packetSessionHistoryDataNew.m_carIdx, "F1_2025 Line 2457");
                return;
            }

            if ((packetSessionHistoryDataNew.m_carIdx < 0) || (packetSessionHistoryDataNew.m_carIdx >= emptyLapsAdded.Length))
            {
                ErrorInformer.AddMessageWithTrace("m_carIdx: " + packetSessionHistoryDataNew.m_carIdx, "F1_2025 Line 2463");
                return;
            }

            // driversLapCount decides below whether a history lap is replaced, has its sector 3
            // replaced, or is added.
            int driversLapCount = GlobalSimData.GetDriversLapCount(packetSessionHistoryDataNew.m_carIdx);

            // History lap i is read from entry i - 1, for each i from the counter up to m_numLaps
            // - 1. For example, a counter of 1 and m_numLaps of 4 read entries 0, 1 and 2.
            if (lapHistoryReceived[packetSessionHistoryDataNew.m_carIdx] < packetSessionHistoryDataNew.m_numLaps)
            {
                for (int i = Math.Max(1, lapHistoryReceived[packetSessionHistoryDataNew.m_carIdx]); i < packetSessionHistoryDataNew.m_numLaps; i++)
                {
                    bool empty_lap_added = false;
                    bool unconfirmedSectorOVERWRITE = false;
                    // Laps below the registration lap, and laps already stored, are replaced. The
                    // last stored lap gets only its unconfirmed sector 3 replaced, and newer laps
                    // are added.
                    if (i < emptyLapsAdded[packetSessionHistoryDataNew.m_carIdx])
                    {
                        empty_lap_added = true;
                    }
                    else if (i == driversLapCount - 1)
                    {
                        unconfirmedSectorOVERWRITE = true;
                    }
                    else if (i < driversLapCount)
                    {
                        empty_lap_added = true;
                    }

                    // An out-of-range lap index stops processing of this packet, and the counter
                    // keeps the last lap that was handled.
                    if ((i < 1) || (i >= packetSessionHistoryDataNew.m_lapHistoryData.Length))
                    {
                        ErrorInformer.AddMessageWithTrace("m_carIdx | lapNumber = " + packetSessionHistoryDataNew.m_carIdx + " : " + i, "F1_2025 Line 2500");
                        return;
                    }

                    if (unconfirmedSectorOVERWRITE)
                    {
                        F12021UDPFormat.ValidFlag valid = (F12021UDPFormat.ValidFlag)packetSessionHistoryDataNew.m_lapHistoryData[i - 1].m_lapValidBitFlags;
                        // A clear bit in the valid flags marks a time as invalid, so a missing
                        // Sector_3 bit flags the sector 3 time invalid.
                        CustomTimes temporarySectorDriversSector3 = new CustomTimes(packetSessionHistoryDataNew.m_lapHistoryData[i - 1].m_sector3TimeInMS + (packetSessionHistoryDataNew.m_lapHistoryData[i - 1].m_sector3TimeMinutes * 60000), ((valid) & F12021UDPFormat.ValidFlag.Sector_3) == 0, decimalDigits: 3);
                        GlobalSimData.ReplaceUnconfirmedSector(packetSessionHistoryDataNew.m_carIdx, temporarySectorDriversSector3, i);
                    }
                    else
                    {
                        // Add data
                        F12021UDPFormat.ValidFlag valid = (F12021UDPFormat.ValidFlag)packetSessionHistoryDataNew.m_lapHistoryData[i - 1].m_lapValidBitFlags;
                        CustomTimes driversLapTime = new CustomTimes(packetSessionHistoryDataNew.m_lapHistoryData[i - 1].m_lapTimeInMS, ((valid) & F12021UDPFormat.ValidFlag.Lap) == 0, decimalDigits: 3);
                        CustomTimes[] driversSectorTimes = new CustomTimes[3];
                        driversSectorTimes[0] = new CustomTimes(packetSessionHistoryDataNew.m_lapHistoryData[i - 1].m_sector1TimeInMS + (packetSessionHistoryDataNew.m_lapHistoryData[i - 1].m_sector1TimeMinutes * 60000), ((valid) & F12021UDPFormat.ValidFlag.Sector_1) == 0, decimalDigits: 3);
                        driversSectorTimes[1] = new CustomTimes(packetSessionHistoryDataNew.m_lapHistoryData[i - 1].m_sector2TimeInMS + (packetSessionHistoryDataNew.m_lapHistoryData[i - 1].m_sector2TimeMinutes * 60000), ((valid) & F12021UDPFormat.ValidFlag.Sector_2) == 0, decimalDigits: 3);
                        driversSectorTimes[2] = new CustomTimes(packetSessionHistoryDataNew.m_lapHistoryData[i - 1].m_sector3TimeInMS + (packetSessionHistoryDataNew.m_lapHistoryData[i - 1].m_sector3TimeMinutes * 60000), ((valid) & F12021UDPFormat.ValidFlag.Sector_3) == 0, decimalDigits: 3);

                        // The lap time and the three sector times each carry their own valid bit.
                        Lap driversCompleteLap = new Lap(driversLapTime, driversSectorTimes);

                        if (empty_lap_added)
                        {
                            // Just replace the Laptime!
                            GlobalSimData.ReplaceLap(packetSessionHistoryDataNew.m_carIdx, driversCompleteLap, i);
                        }
                        else
                        {
                            // Newly added laps are also checked for best sector 1 and 2 times.
                            GlobalSimData.AddLap(packetSessionHistoryDataNew.m_carIdx, driversCompleteLap, i);
                            GlobalSimData.CheckBestSector(packetSessionHistoryDataNew.m_carIdx, i, 1);
                            GlobalSimData.CheckBestSector(packetSessionHistoryDataNew.m_carIdx, i, 2);
                        }
                    }

                    // The counter advances after each lap, so a packet that stops early resumes at
                    // the next lap.
                    lapHistoryReceived[packetSessionHistoryDataNew.m_carIdx] = i + 1;
                }
            }
            else if (lapHistoryReceived[packetSessionHistoryDataNew.m_carIdx] > packetSessionHistoryDataNew.m_numLaps)
            {
                // Set back, when
                // 1) driver starts to drive to the pits and start from the pits again or driven backwards (due to stream-loading)
                // 2) game stream data is reloaded

                if (driversLapCount > packetSessionHistoryDataNew.m_numLaps)
                {
                    // Delete all laps after "packetSessionHistoryDataNew.m_numLaps", e.g.
                    // m_numLaps: 1, driversLapCount: 5 -> only 4 should be in the array 
                    GlobalSimData.RemoveLaps(packetSessionHistoryDataNew.m_carIdx, packetSessionHistoryDataNew.m_numLaps);
                }

                // A lower lap count in history means the game's history went backwards. Stored
                // laps beyond it are removed and the counter is set back, so the missing laps are
                // rebuilt from later packets.
                lapHistoryReceived[packetSessionHistoryDataNew.m_carIdx] = packetSessionHistoryDataNew.m_numLaps;
            }
        }

        // CPU time approx. 0.026 - 0.040ms
        void ProcessPackageFinalClassification()
        {
            // The dictionary is rebuilt from the classification packet, which supplies positions
            // for all registered drivers.
            absolutPosDict = new Dictionary<int, int>();

            foreach (int driverIndex in GlobalSimData.GetDriverIDs())
            {
                // Drivers not yet marked finished get "Fin", "DSQ" or "DNF" from their
                // classification status, and a driver already marked keeps their earlier state.
                if (!GlobalSimData.GetDriversFinishedState(driverIndex))
                {
                    if ((driverIndex < 0) || (driverIndex >= packetFinalClassificationDataNew.m_classificationData.Length))
                    {
                        ErrorInformer.AddMessageWithTrace("driverIndex: " + driverIndex, "F1_2025 Line 2548");
                        continue;
                    }
                    else
                    {
                        byte resultStatus = packetFinalClassificationDataNew.m_classificationData[driverIndex].m_resultStatus;
                        string driverStatus;
                        if (resultStatus == (byte)ResultStatus24.Finished)
                        {
                            driverStatus = "Fin";
                        }
                        else if (resultStatus == (byte)ResultStatus24.Disqualified)
                        {
                            driverStatus = "DSQ";
                        }
                        else
                        {
                            driverStatus = "DNF";
                        }

                        GlobalSimData.SetDriversFinishedState(driverIndex, driverStatus);
                    }

                }

                // Penalties are synced from the last lap data, with seconds converted to
                // milliseconds, and the classification position is collected.
                if ((driverIndex < 0) || (driverIndex >= packetLapDataNew.m_lapData.Length))
                {
                    ErrorInformer.AddMessageWithTrace("driverIndex: " + driverIndex, "F1_2025 Line 2573");
                }
                else
                {
                    if (packetLapDataNew.m_lapData[driverIndex].m_penalties > 0)
                    {

                        CustomTimes timeOld = GlobalSimData.GetDriverTimePenaltiesList(driverIndex);
                        if (timeOld.totalTimeInMS != (packetLapDataNew.m_lapData[driverIndex].m_penalties * 1000))
                        {
                            GlobalSimData.SetDriverTimePenalty(driverIndex, new CustomTimes(packetLapDataNew.m_lapData[driverIndex].m_penalties * 1000, decimalDigits: 0));
                        }
                    }

                    absolutPosDict.Add(driverIndex, packetFinalClassificationDataNew.m_classificationData[driverIndex].m_position);
                }
            }

            // Without session data, the session style is unknown, so positions are not updated.
            // The finished states are still published.
            if (!okSessionData)
            {
                refreshLCD = true;
                return;
            }
            // Race sessions, types 15 to 17, use the classification positions, and other sessions
            // use the qualifying ordering.
            if ((byte)packetSessionDataNew.m_sessionType >= 15 && (byte)packetSessionDataNew.m_sessionType <= 17)
            {
                GlobalSimData.UpdatePositionsRaceStyle(absolutPosDict);
                GlobalSimData.UpdateGapsRaceStyle();
            }
            else
            {
                GlobalSimData.UpdatePositionsQualyStyle();
                GlobalSimData.UpdateGapsQualyStyle();
            }

            refreshLCD = true;
        }

        /// <summary>
        /// Checks for cars beside the player and updates the left/right indicators
        /// </summary>
        void CarLeftRightTestNew()
        {
            // Without motion data, both side indicators are switched off.
            if (!okMotionData)
            {
                GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.Car_Left, false);
                GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.Car_Right, false);
                return;
            }

            // The coordinates are built from world X, then Z, then Y, so the ground plane is X/Z.
            // The forward direction is scaled by 32767, and 90 degrees is added to the angle.
            CoordinateSystem.CarCoordinates player = new CoordinateSystem.CarCoordinates(packetMotionDataNew.m_carMotionData[packetMotionDataNew.m_header.m_playerCarIndex].m_worldPositionX, packetMotionDataNew.m_carMotionData[packetMotionDataNew.m_header.m_playerCarIndex].m_worldPositionZ, packetMotionDataNew.m_carMotionData[packetMotionDataNew.m_header.m_playerCarIndex].m_worldPositionY);
            player.Angle = CoordinateSystem.GetAngleOfLineBetweenTwoPoints(player.X, player.Y, (player.X + packetMotionDataNew.m_carMotionData[packetMotionDataNew.m_header.m_playerCarIndex].m_worldForwardDirX / 32767.0f), (player.Y + packetMotionDataNew.m_carMotionData[packetMotionDataNew.m_header.m_playerCarIndex].m_worldForwardDirZ / 32767.0f)) + 90.0f;

            List<CoordinateSystem.CarCoordinates> otherCars = new List<CoordinateSystem.CarCoordinates>();

            for (int i = 0; i < packetMotionDataNew.m_carMotionData.Length; i++)
            {
                if (i != packetMotionDataNew.m_header.m_playerCarIndex)
                { // Init data from different car
                    // Cars whose position and direction are all zero are skipped, so empty slots
                    // are not taken as nearby cars.
                    if ((packetMotionDataNew.m_carMotionData[i].m_worldPositionX != 0.000f) || (packetMotionDataNew.m_carMotionData[i].m_worldPositionZ != 0.000f) || (packetMotionDataNew.m_carMotionData[i].m_worldPositionY != 0.000f) || (packetMotionDataNew.m_carMotionData[i].m_worldForwardDirX != 0) || (packetMotionDataNew.m_carMotionData[i].m_worldForwardDirZ != 0) || (packetMotionDataNew.m_carMotionData[i].m_worldForwardDirY != 0))
                    {
                        CoordinateSystem.CarCoordinates other = new CoordinateSystem.CarCoordinates(packetMotionDataNew.m_carMotionData[i].m_worldPositionX, packetMotionDataNew.m_carMotionData[i].m_worldPositionZ, packetMotionDataNew.m_carMotionData[i].m_worldPositionY);
                        other.Angle = CoordinateSystem.GetAngleOfLineBetweenTwoPoints(other.X, other.Y, (other.X + packetMotionDataNew.m_carMotionData[i].m_worldForwardDirX / 32767.0f), (other.Y + packetMotionDataNew.m_carMotionData[i].m_worldForwardDirZ / 32767.0f)) + 90.0f;
                        otherCars.Add(other);
                    }

                }
            }

            // CheckCarLeftAndRight compares the player with the other cars using the car size set
            // in Reset_All_Data.
            CoordinateSystem.CheckCarLeftAndRight(player, otherCars);
        }

        /// <summary>
        /// Resets the decoder state and, if requested, all stored packet data
        /// </summary>
        public void Reset_All_Data(bool clearPacketdata = true)
        {
            CoordinateSystem.SetCarDimensions(2f, 4.4f); // Default F1 car, should be changed with MV list in future

            // These values are cleared on every reset, even when packet data is kept.
            isDriversAdded = false;
            setLaps = false;

            SetRevArray(-1, 0);
            isRevBytesSet = false;

            started = false;
            flashback = false;

            OSP = false;
            OSPCount = 0;

            OldsessionUID = 0;
            OldSessionTime = 0f;
            OldFrameIdentifier = 0u;

            lapHistoryReceived = null;
            emptyLapsAdded = null;

            lastValues = null;

            // Setting the deploy mode to -1 makes the next read publish without a change event.
            ERSDeployMode = -1;

            // Only a full reset replaces every packet struct, clears all ok flags and clears
            // GlobalSimData.
            if (clearPacketdata)
            {
                packetMotionDataNew = new F12023UDPFormat.PacketMotionData23();
                okMotionData = false;

                packetSessionDataNew = new F12024UDPFormat.PacketSessionData24();
                okSessionData = false;
                okLastSessionData = false;

                packetLapDataNew = new F12024UDPFormat.PacketLapData24();
                okLapData = false;

                packetParticipantDataNew = new F12025UDPFormat.PacketParticipantsData25();

                packetCarSetupDataNew = new F12024UDPFormat.PacketCarSetupData24();
                okCarSetups = false;

                packetCarTelemetryDataNew = new F12023UDPFormat.PacketCarTelemetryData23();
                okTelemData = false;

                packetCarStatusDataNew = new F12023UDPFormat.PacketCarStatusData23();
                okStatusData = false;

                packetFinalClassificationDataNew = new F12025UDPFormat.PacketFinalClassificationData25();
                okFinalClassificationData = false;

                packetCarDamageDataNew = new F12025UDPFormat.PacketCarDamageData25();
                okDamageData = false;

                packetSessionHistoryDataNew = new F12023UDPFormat.PacketSessionHistoryData23();

                lastPacketSessionDataNew = new F12024UDPFormat.PacketSessionData24();

                GlobalSimData.Clear(3, true);

                GlobalSimData.SetOriginalFuelUnit(Unit_Fuel.Kilo, 0.75);

                // Over-shift is switched off and the rev percent is set to 0, so no LED stays lit
                // after a reset.
                GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.OSP, OSP);
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.OrigRevPercent, new CustomDouble(0));
            }
        }

        void SetRevArray(int teamId, byte formula)
        {
            // The thresholds run in ascending order and are compared with the rev-light percent.
            // Entries 0 to 14 give the number of lit LEDs, and entry 15 marks over-shift.
            revPercentLED = new byte[]
            {
                6,      // LED  1
                12,     // LED  2
                18,     // LED  3
                25,     // LED  4
                31,     // LED  5
                37,     // LED  6
                43,     // LED  7
                50,     // LED  8
                56,     // LED  9
                62,     // LED 10
                68,     // LED 11
                75,     // LED 12
                81,     // LED 13
                87,     // LED 14
                93,     // LED 15
                98,     // LED 16
            };
        }
        #endregion
    }
}
