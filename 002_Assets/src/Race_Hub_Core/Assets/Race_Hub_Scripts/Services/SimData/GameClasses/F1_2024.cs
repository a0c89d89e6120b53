/*
 * Decodes the game's UDP telemetry for one simulator session and pushes the results into the
 * shared GlobalSimData store. The constructor fills lookup tables and then blocks in a receive
 * loop while SimConnect reports the process running, handing each datagram to ProcessPacket.
 * ProcessPacket reads the common header, detects session changes and time jumping backwards,
 * copies the packet into the matching field, sets its ok flag and calls the handler for that
 * packet type. Most handlers first check the ok flags they depend on, and ProcessPackageEveryFrame
 * only does its main work once the lap, telemetry and status packets share one frame identifier.
 * Handlers raise refreshLCD, and ProcessPacket turns it into at most one OnSimDataUpdated call per
 * datagram.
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
    /// The constructor does not return until the simulator process stops, so all packet handling
    /// for an instance runs inside that call; the public members are Game, ERSDeployMode and
    /// Reset_All_Data.
    /// </summary>
    public class F1_2024
    {
        #region privater Membervariablen
        public string Game = "F1_2024";

        /// <summary>
        /// Display names indexed by the compound byte from the car status packet; indices 0 to 6
        /// stay null. ProcessPackageEveryFrame indexes it with m_actualTyreCompound, so a value of
        /// 18, for example, shows as C3.
        /// </summary>
        private string[] TiresList = new string[22];
        private Col16Bit[] TireCol = new Col16Bit[22];
        private string[] Driver_Names = new string[160];
        private string[] Nationalities = new string[91];

        /// <summary>
        /// Latest session packet. Its ok flag tells handlers whether it holds real data or the
        /// default struct left by Reset_All_Data; player index, session type, formula and track
        /// length are all read from it by the other handlers.
        /// </summary>
        private F12024UDPFormat.PacketSessionData24 packetSessionDataNew;
        private bool okSessionData = false;

        private F12024UDPFormat.PacketLapData24 packetLapDataNew;
        private bool okLapData = false;

        private F12023UDPFormat.PacketFinalClassificationData23 packetFinalClassificationDataNew;
        private bool okFinalClassificationData = false;

        private F12023UDPFormat.PacketCarDamageData23 packetCarDamageDataNew;
        private bool okDamageData = false;

        /// <summary>
        /// Session packet as of the previous ProcessPacketSessionDataNew call. While
        /// okLastSessionData is false, the next session packet is treated as the first of a session
        /// and triggers the car, track and session announcement.
        /// </summary>
        private F12024UDPFormat.PacketSessionData24 lastPacketSessionDataNew;
        private bool okLastSessionData = false;
        /// <summary>
        /// Lap packet as it was at the end of the previous synchronised frame, used to compare
        /// sectors when a flashback is being undone.
        /// </summary>
        private F12024UDPFormat.PacketLapData24 lastPacketLapDataNew;
        private bool okLastLapData = false;

        private F12023UDPFormat.PacketMotionData23 packetMotionDataNew;
        private bool okMotionData = false;

        private F12024UDPFormat.PacketMotionExData24 packetMotionExData;

        private F12024UDPFormat.PacketParticipantsData24 packetParticipantDataNew;

        private F12024UDPFormat.PacketCarSetupData24 packetCarSetupDataNew;
        private bool okCarSetups = false;

        private F12023UDPFormat.PacketCarTelemetryData23 packetCarTelemetryDataNew;
        private bool okTelemData = false;

        private F12023UDPFormat.PacketCarStatusData23 packetCarStatusDataNew;
        private bool okStatusData = false;

        private F12024UDPFormat.PacketLobbyInfoData24 packetLobbyInfoDataNew;

        private F12023UDPFormat.PacketSessionHistoryData23 packetSessionHistoryDataNew;

        private F12023UDPFormat.PacketTyreSetsData23 packetTyreSetsData;

        private F12024UDPFormat.PacketTimeTrialData packetTimeTrialData;

        /// <summary>
        /// Header of the datagram being processed, overwritten for each datagram before the
        /// per-type switch and read again by the checks after it.
        /// </summary>
        private F12024UDPFormat.PacketHeader24 header;

        /// <summary>
        /// Session UID, frame number and session time from the previous header. Zero means nothing
        /// seen yet, so the first packet after a reset can never look like a session change or a
        /// step backwards.
        /// </summary>
        private ulong OldsessionUID = 0;
        private float OldSessionTime = 0;
        private uint OldFrameIdentifier = 0;
        /// <summary>
        /// Map from car index to position for cars whose result status is beyond Active.
        /// ProcessPackageEveryFrame rebuilds it from null on each frame and
        /// ProcessPackageFinalClassification from an empty map.
        /// </summary>
        private Dictionary<int, int> absolutPosDict;

        /// <summary>
        /// Per-car counters sized 22 by AddDriver. lapHistoryReceived is the next lap number still
        /// to be taken from a session history packet; emptyLapsAdded is the lap number the car was
        /// on when first seen, below which laps exist only as placeholders.
        /// </summary>
        private int[] lapHistoryReceived;
        private int[] emptyLapsAdded;

        /// <summary>
        /// Team id to display name, filled in the constructor and read by the participants handler.
        /// </summary>
        private Dictionary<int, string> teamsDict;

        /// <summary>
        /// Session and car class names from the first session packet after a full reset.
        /// </summary>
        string sessionTypeLocal;
        string carClassIDLocal;

        /// <summary>
        /// Session type of the latest accepted session packet, written in ProcessPacket's Session
        /// case.
        /// </summary>
        F12024UDPFormat.SessionType24 OldSessionType = 0;

        /// <summary>
        /// Driver aid settings seen in the previous synchronised frame. Comparing against these
        /// lets ProcessPackageEveryFrame raise the ABS, brake bias, fuel mix and TC change events
        /// only when a value actually moves.
        /// </summary>
        private class LastValues
        {
            public byte ABS = 0;
            public byte BBias = 0;
            public byte FuelMix = 0;
            public byte TC = 0;
        }

        /// <summary>
        /// Set once a race session shows a running lap timer, so the lap loop raises RaceStart at
        /// most once per reset.
        /// </summary>
        bool started = false;
        /// <summary>
        /// Raised by a flashback event or when the frame number or session time goes backwards. The
        /// lap loop then removes laps and sectors instead of adding them, and the flag is cleared
        /// at the end of that frame.
        /// </summary>
        bool flashback = false;
        /// <summary>
        /// Null until the first synchronised frame after a reset, which fills it without raising
        /// change events.
        /// </summary>
        LastValues lastValues = null;
        /// <summary>
        /// Last ERS deploy mode seen; -1 after a reset means none yet, so the first value is
        /// published without the change event.
        /// </summary>
        public int ERSDeployMode;

        /// <summary>
        /// Track table indexed by the session packet's track id; entry 33 doubles as the fallback
        /// for ids outside 0 to 33. Only Name is read in this class.
        /// </summary>
        private TemporaryObjects.Track[] TrackList23 = new TemporaryObjects.Track[34];
        Sim_ID simID = Sim_ID.F1_2024;

        /// <summary>
        /// Set by handlers that changed published data and consumed once at the end of
        /// ProcessPacket.
        /// </summary>
        private bool refreshLCD = false;

        /// <summary>
        /// Paces the receive loop; NewTickSleep is called at the start of each pass.
        /// </summary>
        SimTickUtil simTickUtil = new SimTickUtil();

        /// <summary>
        /// Values matched against m_vehicleFiaFlags in the flags block. NONE and SafetyCar match
        /// none of the flag keys there, so they leave all seven flag entries false.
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
        /// Handshake between AddDriver and ProcessPacketSessionDataNew: when the first session
        /// packet arrives before any driver is known, setLaps defers SetLapDurationString until
        /// isDriversAdded becomes true.
        /// </summary>
        bool isDriversAdded = false;
        bool setLaps = false;

        /// <summary>
        /// OSP is the over-rev state shown on the OSP LED. OSPCount counts consecutive frames with
        /// a zero rev-light value while OSP is on, and OSP only drops after five of them, so a
        /// single zero frame does not switch it off.
        /// </summary>
        int OSPCount = 0;
        bool OSP = false;

        /// <summary>
        /// Sixteen ascending rev-light thresholds in percent from SetRevArray; isRevBytesSet makes
        /// the participants handler build them only once per reset.
        /// </summary>
        byte[] revPercentLED = null;
        bool isRevBytesSet = false;
        #endregion

        #region Konstruktor
        /// <summary>
        /// Takes the process names that SimConnect checks to decide whether the loop keeps running.
        /// Everything after the table setup runs inside this constructor until the simulator stops.
        /// </summary>
        public F1_2024(List<string> ProcessNames)
        {
            refreshLCD = false;

            // Track entries sit at the index of the session packet's track id, because
            // ProcessPacketSessionDataNew reads TrackList23 with that id directly.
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

            Driver_Names[0] = "Carlos Sainz";
            Driver_Names[1] = "Daniil Kvyat";
            Driver_Names[2] = "Daniel Ricciardo";
            Driver_Names[3] = "Fernando Alonso";
            Driver_Names[4] = "Felippe Masse";
            Driver_Names[6] = "Kimi Raikkonen";
            Driver_Names[7] = "Lewis Hamilton";
            Driver_Names[9] = "Max Verstappen";
            Driver_Names[10] = "Nico Hulkenberg";
            Driver_Names[11] = "Kevin Magnussen";
            Driver_Names[12] = "Romain Grosjean";
            Driver_Names[13] = "Sebastian Vettel";
            Driver_Names[14] = "Sergio Perez";
            Driver_Names[15] = "Valtteri Bottas";
            Driver_Names[17] = "Esteban Ocon";
            Driver_Names[19] = "Lance Stroll";
            Driver_Names[20] = "Arron Barnes";
            Driver_Names[21] = "Martin Giles";
            Driver_Names[22] = "Alex Murray";
            Driver_Names[23] = "Lucas Roth";
            Driver_Names[24] = "Igor Correia";
            Driver_Names[25] = "Sophie Levasseur";
            Driver_Names[26] = "Jonas Schiffer";
            Driver_Names[27] = "Alain Forest";
            Driver_Names[28] = "Jay Letourneau";
            Driver_Names[29] = "Esto Saari";
            Driver_Names[30] = "Yasar Atiyeh";
            Driver_Names[31] = "Callisto Calabresi";
            Driver_Names[32] = "Naota Izum";
            Driver_Names[33] = "Howard Clarke";
            Driver_Names[34] = "Wilheim Kaufmann";
            Driver_Names[35] = "Marie Laursen";
            Driver_Names[36] = "Flavio Nieves";
            Driver_Names[37] = "Peter Belousov";
            Driver_Names[38] = "Klimek Michalski";
            Driver_Names[39] = "Santiago Moreno";
            Driver_Names[40] = "Benjamin Coppens";
            Driver_Names[41] = "Noah Visser";
            Driver_Names[42] = "Gert Waldmuller";
            Driver_Names[43] = "Julian Quesada";
            Driver_Names[44] = "Daniel Jones";
            Driver_Names[45] = "Artem Markelov";
            Driver_Names[46] = "Tadasuke Makino";
            Driver_Names[47] = "Sean Gelael";
            Driver_Names[48] = "Nyck De Vries";
            Driver_Names[49] = "Jack Aitken";
            Driver_Names[50] = "George Russell";
            Driver_Names[51] = "Maximilian Gunther";
            Driver_Names[52] = "Nirei Fukuzumi";
            Driver_Names[53] = "Luca Ghiotto";
            Driver_Names[54] = "Lando Norris";
            Driver_Names[55] = "Sergio Sette Camara";
            Driver_Names[56] = "Louis Deletraz";
            Driver_Names[57] = "Antonio Fuoco";
            Driver_Names[58] = "Charles Leclerc";
            Driver_Names[59] = "Pierre Gasly";
            Driver_Names[62] = "Alexander Albon";
            Driver_Names[63] = "Nicholas Latifi";
            Driver_Names[64] = "Dorian Boccolacci";
            Driver_Names[65] = "Niko Kari";
            Driver_Names[66] = "Roberto Merhi";
            Driver_Names[67] = "Arjun Maini";
            Driver_Names[68] = "Alessio Lorandi";
            Driver_Names[69] = "Ruben Meijer";
            Driver_Names[70] = "Rashid Nair";
            Driver_Names[71] = "Jack Tremblay";
            Driver_Names[74] = "Antonio Giovinazzi";
            Driver_Names[75] = "Robert Kubica";
            Driver_Names[76] = "Alain Prost";
            Driver_Names[77] = "Ayrton Senna";
            Driver_Names[78] = "Nobuharu Matsushita";
            Driver_Names[79] = "Nikita Mazepin";
            Driver_Names[80] = "Guanya Zhou";
            Driver_Names[81] = "Mick Schumacher";
            Driver_Names[82] = "Callum Ilott";
            Driver_Names[83] = "Juan Manuel Correa";
            Driver_Names[84] = "Jordan King";
            Driver_Names[85] = "Mahaveer Raghunathan";
            Driver_Names[86] = "Tatiana Calderon";
            Driver_Names[87] = "Anthoine Hubert";
            Driver_Names[88] = "Guiliano Alesi";
            Driver_Names[89] = "Ralph Boschung";
            Driver_Names[90] = "Michael Schumacher";
            Driver_Names[91] = "Dan Ticktum";
            Driver_Names[92] = "Marcus Armstrong";
            Driver_Names[93] = "Christian Lundgaard";
            Driver_Names[94] = "Yuki Tsunoda";
            Driver_Names[95] = "Jehan Daruvala";
            Driver_Names[96] = "Gulherme Samaia";
            Driver_Names[97] = "Pedro Piquet";
            Driver_Names[98] = "Felipe Drugovich";
            Driver_Names[99] = "Robert Schwartzman";
            Driver_Names[100] = "Roy Nissany";
            Driver_Names[101] = "Marino Sato";
            Driver_Names[102] = "Aidan Jackson";
            Driver_Names[103] = "Casper Akkerman";
            Driver_Names[109] = "Jenson Button";
            Driver_Names[110] = "David Coulthard";
            Driver_Names[111] = "Nico Rosberg";
            Driver_Names[112] = "Oscar Piastri";
            Driver_Names[113] = "Liam Lawson";
            Driver_Names[114] = "Juri Vips";
            Driver_Names[115] = "Theo Pourchaire";
            Driver_Names[116] = "Richard Verschoor";
            Driver_Names[117] = "Lirim Zendeli";
            Driver_Names[118] = "David Beckmann";
            Driver_Names[119] = "Gianluca Petecof";
            Driver_Names[120] = "Matteo Nannini";
            Driver_Names[121] = "Alessio Deledda";
            Driver_Names[122] = "Bent Viscaal";
            Driver_Names[123] = "Enzo Fittipaldi";
            Driver_Names[125] = "Mark Webber";
            Driver_Names[126] = "Jacques Villeneuve";
            Driver_Names[127] = "Callie Mayer";
            Driver_Names[128] = "Noah Bell";
            Driver_Names[129] = "Jake Hughes";
            Driver_Names[130] = "Frederik Vesti";
            Driver_Names[131] = "Olli Caldwell";
            Driver_Names[132] = "Logan Sargeant";
            Driver_Names[133] = "Cem Bolukbasi";
            Driver_Names[134] = "Ayumu Iwasa";
            Driver_Names[135] = "Clement Novalak";
            Driver_Names[136] = "Jack Doohan";
            Driver_Names[137] = "Amaury Cordeel";
            Driver_Names[138] = "Dennis Hauger";
            Driver_Names[139] = "Calan Williams";
            Driver_Names[140] = "Jamie Chadwick";
            Driver_Names[141] = "Kamui Kobayashi";
            Driver_Names[142] = "Pastor Maldonado";
            Driver_Names[143] = "Mika Hakkinen";
            Driver_Names[144] = "Nigel Mansell";
            Driver_Names[145] = "Zane Maloney";
            Driver_Names[146] = "Victor Martins";
            Driver_Names[147] = "Oliver Bearman";
            Driver_Names[148] = "Jak Crawford";
            Driver_Names[149] = "Isack Hadjar";
            Driver_Names[150] = "Arthur Leclerc";
            Driver_Names[151] = "Brad Benavides";
            Driver_Names[152] = "Roman Stanek";
            Driver_Names[153] = "Kush Maini";
            Driver_Names[154] = "James Hunt";
            Driver_Names[155] = "Juan Pablo Montoya";
            Driver_Names[156] = "Brendon Leigh";
            Driver_Names[157] = "David Tonizza";
            Driver_Names[158] = "Jarno Opmeer";
            Driver_Names[159] = "Lucas Blakeley";

            //Team Names
            teamsDict = new Dictionary<int, string>();
            // Keys are team ids from the participants packet. Both the Car column and, for hidden
            // online names, the driver name come from here; ids not in the map leave those entries
            // as they are.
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

            teamsDict.Add(85, "Mercedes 2020");
            teamsDict.Add(86, "Ferrari 2020");
            teamsDict.Add(87, "Red Bull 2020");
            teamsDict.Add(88, "Williams 2020");
            teamsDict.Add(89, "Racing Point 2020");
            teamsDict.Add(90, "Renault 2020");
            teamsDict.Add(91, "Alpha Tauri 2020");
            teamsDict.Add(92, "Haas 2020");
            teamsDict.Add(93, "McLaren 2020");
            teamsDict.Add(94, "Alfa Romeo 2020");

            teamsDict.Add(95, "Aston Martin DB11 V12");
            teamsDict.Add(96, "Aston Martin Vantage F1 Edition");
            teamsDict.Add(97, "Asten Martin Vantage Safetycar");
            teamsDict.Add(98, "Ferrari F8 Tributo");
            teamsDict.Add(99, "Ferrari Roma");
            teamsDict.Add(100, "McLaren 720S");
            teamsDict.Add(101, "McLaren Artura");
            teamsDict.Add(102, "Mercedes-AMG GT Black Series Safety Car");
            teamsDict.Add(103, "Mercedes-AMG GT R Pro");
            teamsDict.Add(104, "F1 Custom Team");

            teamsDict.Add(106, "PREMA Racing");
            teamsDict.Add(107, "UNI-Virtuosi Racing");
            teamsDict.Add(108, "Carlin");
            teamsDict.Add(109, "Hitech Grand Prix");
            teamsDict.Add(110, "ART Grand Prix");
            teamsDict.Add(111, "MP Motorsport");
            teamsDict.Add(112, "Charouz Racing System");
            teamsDict.Add(113, "DAMS");
            teamsDict.Add(114, "Campos Racing");
            teamsDict.Add(115, "BWT");
            teamsDict.Add(116, "Trident");
            teamsDict.Add(117, "Mercedes AMG GT Black Series");

            teamsDict.Add(118, "Mercedes");
            teamsDict.Add(119, "Ferrari");
            teamsDict.Add(120, "Red Bull Racing");
            teamsDict.Add(121, "Williams");
            teamsDict.Add(122, "Aston Martin");
            teamsDict.Add(123, "Alpine");
            teamsDict.Add(124, "Alpha Tauri");
            teamsDict.Add(125, "Haas");
            teamsDict.Add(126, "McLaren");
            teamsDict.Add(127, "Alfa Romeo");
            teamsDict.Add(128, "Konnersport");
            teamsDict.Add(129, "Konnersport");
            teamsDict.Add(130, "Prema");
            teamsDict.Add(131, "Virtuosi");
            teamsDict.Add(132, "Carlin");
            teamsDict.Add(133, "MP Motorsport");
            teamsDict.Add(134, "Charouz");
            teamsDict.Add(135, "Dams");
            teamsDict.Add(136, "Campos");
            teamsDict.Add(137, "Van Amersfoort Racing");
            teamsDict.Add(138, "Trident");
            teamsDict.Add(139, "Hitech");
            teamsDict.Add(140, "ART GP");

            //Teams 2023
            teamsDict.Add(143, "Art GP 23");
            teamsDict.Add(144, "Campos 23");
            teamsDict.Add(145, "Carlin 23");
            teamsDict.Add(146, "PHM 23");
            teamsDict.Add(147, "Dams 23");
            teamsDict.Add(148, "Hitech 23");
            teamsDict.Add(149, "MP Motorsport 23");
            teamsDict.Add(150, "Prema 23");
            teamsDict.Add(151, "Trident 23");
            teamsDict.Add(152, "Van Amersfoort Racing 23");
            teamsDict.Add(153, "Virtuosi 23");

            Nationalities[0] = "other"; // other
            Nationalities[1] = "American"; // 1
            Nationalities[2] = "Argentinean"; // 2
            Nationalities[3] = "Australian"; // 3
            Nationalities[4] = "Austrian"; // 4
            Nationalities[5] = "Azerbaijani"; // 5
            Nationalities[6] = "Bahraini"; // 6
            Nationalities[7] = "Belgian"; // 7
            Nationalities[8] = "Bolivian"; // 8
            Nationalities[9] = "Brazilian"; // 9
            Nationalities[10] = "British"; // 10
            Nationalities[11] = "Bulgarian"; // 11
            Nationalities[12] = "Cameroonian"; // 12
            Nationalities[13] = "Canadian"; // 13
            Nationalities[14] = "Chilean"; // 14
            Nationalities[15] = "Chinese"; // 15
            Nationalities[16] = "Colombian"; // 16
            Nationalities[17] = "Costa Rican"; // 17
            Nationalities[18] = "Croatian"; // 18
            Nationalities[19] = "Cypriot"; // 19
            Nationalities[20] = "Czech"; // 20
            Nationalities[21] = "Danish"; // 21
            Nationalities[22] = "Dutch"; // 22
            Nationalities[23] = "Ecuadorian"; // 23
            Nationalities[24] = "English"; // 24
            Nationalities[25] = "Emirian"; // 25
            Nationalities[26] = "Estonian"; // 26
            Nationalities[27] = "Finnish"; // 27
            Nationalities[28] = "French"; // 28
            Nationalities[29] = "German"; // 29
            Nationalities[30] = "Ghanaian"; // 30
            Nationalities[31] = "Greek"; // 31
            Nationalities[32] = "Guatemalan"; // 32
            Nationalities[33] = "Honduran"; // 33
            Nationalities[34] = "Hong Konger"; // 34
            Nationalities[35] = "Hungarian"; // 35
            Nationalities[36] = "Icelander"; // 36
            Nationalities[37] = "Indian"; // 37
            Nationalities[38] = "Indonesian"; // 38
            Nationalities[39] = "Irish"; // 39
            Nationalities[40] = "Israeli"; // 40
            Nationalities[41] = "Italian"; // 41
            Nationalities[42] = "Jamaican"; // 42
            Nationalities[43] = "Japanese"; // 43
            Nationalities[44] = "Jordanian"; // 44
            Nationalities[45] = "Kuwaiti"; // 45
            Nationalities[46] = "Latvian"; // 46
            Nationalities[47] = "Lebanese"; // 47
            Nationalities[48] = "Lithuanian"; // 48
            Nationalities[49] = "Luxembourger"; // 49
            Nationalities[50] = "Malaysian"; // 50
            Nationalities[51] = "Maltese"; // 51
            Nationalities[52] = "Mexican"; // 52
            Nationalities[53] = "Monegasque"; // 53
            Nationalities[54] = "New Zealander"; // 54
            Nationalities[55] = "Nicaraguan"; // 55
            Nationalities[56] = "Northern Irish"; // 56
            Nationalities[57] = "Norwegian"; // 57
            Nationalities[58] = "Omani"; // 58
            Nationalities[59] = "Pakistani"; // 59
            Nationalities[60] = "Panamanian"; // 60
            Nationalities[61] = "Paraguayan"; // 61
            Nationalities[62] = "Peruvian"; // 62
            Nationalities[63] = "Polish"; // 63
            Nationalities[64] = "Portuguese"; // 64
            Nationalities[65] = "Qatari"; // 65
            Nationalities[66] = "Romanian"; // 66
            Nationalities[67] = "Russian"; // 67
            Nationalities[68] = "Salvadoran"; // 68
            Nationalities[69] = "Saudi"; // 69
            Nationalities[70] = "Scottish"; // 70
            Nationalities[71] = "Serbian"; // 71
            Nationalities[72] = "Singaporean"; // 72
            Nationalities[73] = "Slovakian"; // 73
            Nationalities[74] = "Slovenian"; // 74
            Nationalities[75] = "South Korean"; // 75
            Nationalities[76] = "South African"; // 76
            Nationalities[77] = "Spanish"; // 77
            Nationalities[78] = "Swedish"; // 78
            Nationalities[79] = "Swiss"; // 79
            Nationalities[80] = "Thai"; // 80
            Nationalities[81] = "Turkish"; // 81
            Nationalities[82] = "Uruguayan"; // 82
            Nationalities[83] = "Ukrainian"; // 83
            Nationalities[84] = "Venezuelan"; // 84
            Nationalities[85] = "Barbadian"; // 85
            Nationalities[86] = "Welsh"; // 86
            Nationalities[87] = "Vietnamese"; // 87
            Nationalities[88] = "Algerian"; // 88
            Nationalities[89] = "Bosnian"; // 89

            Nationalities[90] = "Filipino"; // 90

            // Compound names by id. In the Soft, Medium and Hard branches a missing entry
            // concatenates as nothing, so an unlisted actual compound shows as, for example, "Soft
            // ()".
            TiresList[7] = "Inter";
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
            TiresList[21] = "Medium";

            for (int i = 0; i < 7; i++)
            {
                TireCol[i] = new Col16Bit(255, 53);
            }

            TireCol[7] = new Col16Bit(15, 0); //Inters
            TireCol[8] = new Col16Bit(58, 191); // Wet
            TireCol[9] = new Col16Bit(255, 53); // Dry
            TireCol[10] = new Col16Bit(58, 191); // Wets
            TireCol[11] = new Col16Bit(249, 0); // Super Soft
            TireCol[12] = new Col16Bit(249, 0); // Soft = red
            TireCol[13] = new Col16Bit(255, 0); // Medium = yellow
            TireCol[14] = new Col16Bit(251, 160); // Hard = white
            TireCol[15] = new Col16Bit(58, 191); // Wet = Blue
            TireCol[16] = new Col16Bit(249, 0); // C5 = red
            TireCol[17] = new Col16Bit(249, 0); // C4 = red
            TireCol[18] = new Col16Bit(249, 0); // C3 = red
            TireCol[19] = new Col16Bit(255, 0); // C2 = yellow
            TireCol[20] = new Col16Bit(255, 53); // C1
            TireCol[21] = new Col16Bit(255, 0); // Medium = yellow
            // Starts from a full reset so every ok flag is false and GlobalSimData is cleared
            // before the first packet is handled.
            Reset_All_Data(true);
            // noPackageReceived starts true and goes false as soon as a batch is processed; it
            // only returns to true after a 2000 ms silence. Example: last packet at tick 10000,
            // the first empty poll after tick 12000 flips it.
            bool noPackageReceived = true;
            int noPackageTimestamp = Environment.TickCount;

            // Each pass polls the receiver once; the loop ends, and with it the constructor, when
            // SimConnect no longer reports the simulator process for simID.
            while (SimConnect.SimRunning(ProcessNames, simID))
            {
                simTickUtil.NewTickSleep();
                try
                {
                    List<byte[]> receivedPackets = Receive.GetData();

                    // A null result is handled as an empty poll.
                    if (receivedPackets == null)
                    {
                        if (!noPackageReceived)
                        {
                            if (noPackageTimestamp + 2000 < Environment.TickCount)
                            {
                                noPackageReceived = true;

                            }
                        }
                        // Short sleep before the next poll when nothing arrived.
                        System.Threading.Thread.Sleep(1);
                        continue;
                    }

                    // Packets are handled one by one in list order, since several handlers depend
                    // on state left by earlier packets.
                    foreach (byte[] data in receivedPackets)
                    {
                        ProcessPacket(data);
                        noPackageTimestamp = Environment.TickCount;
                        noPackageReceived = false;
                    }
                }
                catch (Exception ex)
                {
                    // Any exception escaping a pass is recorded and the loop goes on with the next
                    // poll, so one bad batch does not end the decoder.
                    GlobalSimData.AddException(ex);
                }
            }
        }
        #endregion

        #region Methode
        /// <summary>
        /// Maps the session packet's formula byte to a class name for CarTrackSessionChange; 0, 3,
        /// 8 and 9 share "F1 Modern", and any unlisted value, such as 5, yields "Unknown".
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

        private string GetSession(F12024UDPFormat.SessionType24 m_sessionType)
        {
            string session;
            // Buckets the session type by its numeric value: 0 is Unknown, 1 to 4 Practice, 5 to
            // 14 Qualy, 15 to 17 Race, and only then is the TT value checked by name. For example
            // 10 gives Qualy and 16 gives Race; the same 15 to 17 range chooses race-style
            // handling elsewhere in this class.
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
        /// Only a network game value of exactly 1 gives "Online"; 0 or any other value, such as 2,
        /// gives "Offline".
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

        /// <summary>
        /// Entry point for one datagram. Returns without effect on null input or a packet format
        /// other than 2024; exceptions from parsing short or malformed data are caught and recorded
        /// at the end.
        /// </summary>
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

                // Only format 2024 is decoded; anything else is dropped before any stored packet
                // is overwritten.
                if (header.m_packetFormat != 2024)
                {
                    return;
                }

                // Event packets are handled here and return early, so they never reach the switch
                // or the refresh step.
                if (header.m_packetId == F12024UDPFormat.PacketType24.Event)
                {
                    F12024UDPFormat.EventDataNew24 eventData24 = F12024UDPFormat.ToEventDataNew(ByteCaster.GetStructure<F12023UDPFormat.EventData23>(receiveBytes));

                    // A flashback event only sets the flag; the undo work happens in the next
                    // synchronised frame.
                    if (F12024UDPFormat.EventDataDetails24.EventTypeEnum.Flashback == eventData24.eventType)
                    {
                        var eventObject = (F12024UDPFormat.EventDataDetails24.Flashback)eventData24.m_eventObject;
                        flashback = true;
                    }
                    else if (F12024UDPFormat.EventDataDetails24.EventTypeEnum.LightsOut == eventData24.eventType)
                    {
                        // Lights out counts as the race start only in race sessions (types 15 to
                        // 17), with session data present and before the lap loop has marked the
                        // start.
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
                    // A new non-zero session UID after a known one means a different session, so
                    // everything is reset including the stored packets. A UID of 0 never triggers
                    // a reset and never replaces the stored one.
                    if (OldsessionUID != 0 && OldsessionUID != header.m_sessionUID)
                    {
                        Reset_All_Data(true);
                    }
                    OldsessionUID = header.m_sessionUID;
                }

                if (header.m_frameIdentifier != 0)
                {
                    // A frame number lower than the previous one means the game jumped back in
                    // time; for example 5200 followed by 4800 sets flashback. The stored value is
                    // then updated so only the jump itself counts.
                    if (OldFrameIdentifier != 0u && OldFrameIdentifier > header.m_frameIdentifier)
                    {
                        flashback = true;
                    }
                    OldFrameIdentifier = header.m_frameIdentifier;
                }

                if (header.m_sessionTime != 0)
                {
                    // Same backward-jump test on session time, which also catches a jump when
                    // frame numbers are 0.
                    if (OldSessionTime != 0f && OldSessionTime > header.m_sessionTime)
                    {
                        flashback = true;
                    }
                    OldSessionTime = header.m_sessionTime;
                }



                // Each case copies the raw bytes into its packet field, checks the player index
                // against that packet's array and only then sets the ok flag and calls its
                // handler. Out-of-range indices are reported to ErrorInformer and the ok flag is
                // left unchanged.
                switch (header.m_packetId)
                {
                    // CPU time approx. 0.015 - 0.02 ms
                    case F12024UDPFormat.PacketType24.Motion:
                        packetMotionDataNew = ByteCaster.GetStructure<F12023UDPFormat.PacketMotionData23>(receiveBytes);
                        if ((packetMotionDataNew.m_header.m_playerCarIndex < 0) || (packetMotionDataNew.m_header.m_playerCarIndex >= packetMotionDataNew.m_carMotionData.Length))
                        {
                            ErrorInformer.AddMessageWithTrace("m_playerCarIndex: " + packetMotionDataNew.m_header.m_playerCarIndex, "F1_2024 Line 1122");
                        }
                        else
                        {
                            okMotionData = true;
                        }
                        break;
                    case F12024UDPFormat.PacketType24.Session:
                        // CPU time approx. 0.13 - 0.34 ms !!!!!!!

                        packetSessionDataNew = ByteCaster.GetStructure<F12024UDPFormat.PacketSessionData24>(receiveBytes);
                        // The session packet has no per-car array here, so the player index is
                        // checked against the fixed 22 also used for the per-car counters.
                        if ((packetSessionDataNew.m_header.m_playerCarIndex < 0) || (packetSessionDataNew.m_header.m_playerCarIndex >= 22))
                        {
                            ErrorInformer.AddMessageWithTrace("m_playerCarIndex: " + packetSessionDataNew.m_header.m_playerCarIndex, "F1_2024 Line 1136");
                        }
                        else
                        {

                            okSessionData = true;
                            // A change of session type resets everything. Because Reset_All_Data
                            // clears packetSessionDataNew and okSessionData, the packet is parsed
                            // again and the flag restored; okLastSessionData is now false, so
                            // ProcessPacketSessionDataNew announces the new session.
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
                        // Lap, telemetry and status packets each call ProcessPackageEveryFrame; it
                        // only does its full work once all three carry the same frame identifier,
                        // so whichever of the three arrives last for a frame drives the update.
                        packetLapDataNew = ByteCaster.GetStructure<F12024UDPFormat.PacketLapData24>(receiveBytes);

                        if ((packetLapDataNew.m_header.m_playerCarIndex < 0) || (packetLapDataNew.m_header.m_playerCarIndex >= packetLapDataNew.m_lapData.Length))
                        {
                            ErrorInformer.AddMessageWithTrace("m_playerCarIndex: " + packetLapDataNew.m_header.m_playerCarIndex, "F1_2024 Line 1166");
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

                        // Names and teams are only applied to drivers that AddDriver has already
                        // registered, since the handler loops over GlobalSimData's known driver
                        // IDs.
                        packetParticipantDataNew = ByteCaster.GetStructure<F12024UDPFormat.PacketParticipantsData24>(receiveBytes);

                        if (packetParticipantDataNew.m_header.m_playerCarIndex < 0 || packetParticipantDataNew.m_header.m_playerCarIndex >= packetParticipantDataNew.m_participants.Length)
                        {
                            ErrorInformer.AddMessageWithTrace("m_playerCarIndex: " + packetParticipantDataNew.m_header.m_playerCarIndex, "F1_2024 Line 1199");
                        }
                        else
                        {
                            ProcessPackageParticipantsEveryFiveSeconds();
                        }
                        break;
                    case F12024UDPFormat.PacketType24.Car_Setups:
                        packetCarSetupDataNew = ByteCaster.GetStructure<F12024UDPFormat.PacketCarSetupData24>(receiveBytes);
                        okCarSetups = true;

                        if (packetCarSetupDataNew.m_header.m_playerCarIndex < 0 || packetCarSetupDataNew.m_header.m_playerCarIndex >= packetCarSetupDataNew.m_carSetups.Length)
                        {
                            ErrorInformer.AddMessageWithTrace("m_playerCarIndex: " + packetCarSetupDataNew.m_header.m_playerCarIndex, "F1_2024 Line 1215");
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
                            ErrorInformer.AddMessageWithTrace("m_playerCarIndex: " + packetCarTelemetryDataNew.m_header.m_playerCarIndex, "F1_2024 Line 1234");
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
                            ErrorInformer.AddMessageWithTrace("m_playerCarIndex: " + packetCarStatusDataNew.m_header.m_playerCarIndex, "F1_2024 Line 1250");
                        }
                        else
                        {
                            okStatusData = true;
                            ProcessPackageEveryFrame();
                        }
                        break;
                    case F12024UDPFormat.PacketType24.Final_Classification:
                        // Final classification refreshes finish states and positions in one step
                        // through ProcessPackageFinalClassification.
                        packetFinalClassificationDataNew = ByteCaster.GetStructure<F12023UDPFormat.PacketFinalClassificationData23>(receiveBytes);

                        if ((packetFinalClassificationDataNew.m_header.m_playerCarIndex < 0) || (packetFinalClassificationDataNew.m_header.m_playerCarIndex >= packetFinalClassificationDataNew.m_classificationData.Length))
                        {
                            ErrorInformer.AddMessageWithTrace("m_playerCarIndex: " + packetFinalClassificationDataNew.m_header.m_playerCarIndex, "F1_2024 Line 1267");
                        }
                        else
                        {


                            okFinalClassificationData = true;
                            ProcessPackageFinalClassification();
                        }
                        break;
                    case F12024UDPFormat.PacketType24.Lobby_Info:
                        packetLobbyInfoDataNew = ByteCaster.GetStructure<F12024UDPFormat.PacketLobbyInfoData24>(receiveBytes);
                        ProcessPackageInLobbyTwicePerSecond();
                        break;
                    case F12024UDPFormat.PacketType24.Car_Damage:
                        // The damage handler reads the player's entry with the session packet's
                        // player index, not this packet's.
                        packetCarDamageDataNew = ByteCaster.GetStructure<F12023UDPFormat.PacketCarDamageData23>(receiveBytes);

                        if ((packetCarDamageDataNew.m_header.m_playerCarIndex < 0) || (packetCarDamageDataNew.m_header.m_playerCarIndex >= packetCarDamageDataNew.m_carDamageData.Length))
                        {
                            ErrorInformer.AddMessageWithTrace("m_playerCarIndex: " + packetCarDamageDataNew.m_header.m_playerCarIndex, "F1_2024 Line 1297");
                        }
                        else
                        {
                            okDamageData = true;
                            ProcessPacketCarDamageDataNew();
                        }
                        break;
                    case F12024UDPFormat.PacketType24.Session_History:
                        // Session history packets carry one car each (m_carIdx) and are used to
                        // fill in or correct completed laps.
                        packetSessionHistoryDataNew = ByteCaster.GetStructure<F12023UDPFormat.PacketSessionHistoryData23>(receiveBytes);
                        ProcessPacketSessionHistory();
                        break;
                    case F12024UDPFormat.PacketType24.TyreSets:
                        packetTyreSetsData = ByteCaster.GetStructure<F12023UDPFormat.PacketTyreSetsData23>(receiveBytes);
                        ProcessPacketTyreSetsData();
                        break;
                    case F12024UDPFormat.PacketType24.MotionEx:
                        // Wheel speeds only; the handler pairs them with the latest telemetry
                        // speed.
                        packetMotionExData = ByteCaster.GetStructure<F12024UDPFormat.PacketMotionExData24>(receiveBytes);
                        ProcessPackageExMotionData();
                        break;
                    case F12024UDPFormat.PacketType24.TimeTrial:
                        packetTimeTrialData = ByteCaster.GetStructure<F12024UDPFormat.PacketTimeTrialData>(receiveBytes);

                        break;
                    default:
                        break;
                }

                // These checks gate the refresh step: without valid session and status data the
                // method returns before refreshLCD is consumed, so a refresh raised by a handler
                // waits for a later datagram.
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

                // header holds the current datagram's header, so this compares its player index
                // against the stored status array.
                if (header.m_playerCarIndex >= packetCarStatusDataNew.m_carStatusData.Length)
                {
                    return;
                }

                if (okLastSessionData)
                {
                    // Any change of session type, track or formula against the last stored session
                    // resets counters, flags and history arrays, but keeps the stored packets and
                    // the GlobalSimData contents (false).
                    if ((packetSessionDataNew.m_sessionType != lastPacketSessionDataNew.m_sessionType) || (packetSessionDataNew.m_trackId != lastPacketSessionDataNew.m_trackId) || (packetSessionDataNew.m_formula != lastPacketSessionDataNew.m_formula))
                    {
                        flashback = false;
                        Reset_All_Data(false);
                    }
                }

                // // GAME SPECIFIC: REFRESHES THE LCD
                if (refreshLCD)
                {
                    // Raised at most once per datagram, however many handlers asked for it.
                    GlobalSimData.OnSimDataUpdated(); // Replacement for GlobalSimData.Notify()
                }
                // Cleared here so the next datagram starts without a pending refresh.
                refreshLCD = false;
            }
            catch (Exception ex)
            {
                // Parse or index errors in one datagram are recorded and the datagram is dropped;
                // state already written before the error stays as it is.
                GlobalSimData.AddException(ex);
            }
        }

        /// <summary>
        /// Should be called in method with okSessionData, okLapData, okTelemData, (okCarStatusData). 
        /// Called whenever a new LapData packet is received that contains packet information other than the timestamps (frameIdentifier, sessionTime)
        /// </summary>
        private void ProcessPackageEveryFrame()
        {
            // Drivers can be registered from session and lap data alone; telemetry and status are
            // only needed from the frame check onward.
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

            AddDriver();


            // Without both telemetry and status there is nothing to combine, so only driver
            // registration happens on these frames.
            if (!okTelemData || !okStatusData)
            {
                return;
            }

            // if carTelemetryData and carStatusData have the same frameIdentifier -> the information combine to the right time/data and are synchron-sent

            if ((packetLapDataNew.m_header.m_frameIdentifier == packetCarTelemetryDataNew.m_header.m_frameIdentifier) && (packetLapDataNew.m_header.m_frameIdentifier == packetCarStatusDataNew.m_header.m_frameIdentifier))
            {
                // Elapsed time is taken from the lap packet's header.
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Elapsedtime, new CustomTimes(packetLapDataNew.m_header.m_sessionTime));

                // The player's safety car delta is published both as a value and as a colour from
                // GetSafetyCarDeltaColor.
                CustomTimes sc_Delta = new CustomTimes(packetLapDataNew.m_lapData[packetLapDataNew.m_header.m_playerCarIndex].m_safetyCarDelta, false, 3, true);
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.SC_Dlta, sc_Delta);
                GlobalSimData.AddorUpdate_ColorDictionary(KeyShort.SC_Dlta, GlobalSimData.GetSafetyCarDeltaColor(sc_Delta));

                #region Flags

                // Each flag key below is set true only when this single value matches it, so at
                // most one of the seven is true at a time.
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

                // Safety car and VSC come from the session packet rather than car status, and the
                // two keys are set as a pair so they are never both true.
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

                // The packet's gear count is stored minus one, e.g. m_maxGears 8 becomes 7; both
                // setters are only called when the value differs from the stored one.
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
                    // DRS LEDs and keys are only written for formula values 0, 2, 3, 6, 7 and 8;
                    // for other formulas they keep whatever was written before. Convert.ToBoolean
                    // turns any non-zero byte into true, so a non-zero activation distance lights
                    // DRS_NextZone.
                    GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.DRS_NextZone, Convert.ToBoolean(packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_drsActivationDistance));
                    GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.DRS_Allowed, Convert.ToBoolean(packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_drsAllowed));
                    GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.DRS_Active, Convert.ToBoolean(packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_drs));

                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.DrsAllowed, Convert.ToBoolean(packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_drsAllowed));
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.DRS, Convert.ToBoolean(packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_drs));
                }



                // After the first frame, each aid is republished and its change event raised only
                // when its byte differs from the stored one.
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
                        // A brake bias change event needs both old and new values above zero, so
                        // going from 0 to 56 publishes the value without the event.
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
                    // First frame after a reset: store and publish all four values without raising
                    // any change event, so the starting values are not reported as driver changes.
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


                // ERS is only evaluated for formula 0, 3 and 8, a narrower set than the DRS block
                // above.
                if ((packetSessionDataNew.m_formula == 3) ||
                    (packetSessionDataNew.m_formula == 0) ||
                    (packetSessionDataNew.m_formula == 8))
                {
                    // Store energy divided by 4000000.0 gives a fraction; e.g. 2000000 becomes
                    // 0.5, published as 50 for Bat_Lvl and 0.5 for both bars.
                    Double energyPercent = packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_ersStoreEnergy / 4000000.0;

                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Bat_Lvl, new CustomDouble(energyPercent * 100));
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Bat_Lvl_Bar, energyPercent);
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Kers_Bar, energyPercent);

                    // Deployed energy is divided by 10000.0 and subtracted from 400.0. Worked:
                    // 1000000 deployed gives used 100, left 300, temp 0.75 and temp2 0.25; Kers is
                    // the left value converted to an int.
                    CustomDouble myDRSused = new CustomDouble(packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_ersDeployedThisLap / 10000.0);
                    CustomDouble myDRSleft = new CustomDouble(400.0 - myDRSused.val);

                    double temp = myDRSleft.val / 400.0;
                    double temp2 = 1.0 - temp;

                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Kers, new CustomInt(Convert.ToInt32(myDRSleft.val)));
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_LapUsed, myDRSused);
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_LapLeft, myDRSleft);
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_LapUsed_Bar, temp2);
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_LapLeft_Bar, temp);

                    // The mode is published plus one, so raw mode 0 shows as 1. The first value
                    // after a reset is published silently; later changes also raise
                    // ERSDeployModeChange.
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
                // Side-by-side indicators are forced off in time trial and one-shot sessions, and
                // while the pit status is non-zero with a speed of 0 or less; otherwise
                // CarLeftRightTestNew decides.
                if (((packetSessionDataNew.m_sessionType == F12024UDPFormat.SessionType24.TT) || (packetSessionDataNew.m_sessionType == F12024UDPFormat.SessionType24.OneShotQ) || (packetSessionDataNew.m_sessionType == F12024UDPFormat.SessionType24.OneShotSprintShootout)) || ((packetLapDataNew.m_lapData[packetLapDataNew.m_header.m_playerCarIndex].m_pitStatus > 0) && (packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_speed <= 0)))
                {
                    GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.Car_Left, false);
                    GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.Car_Right, false);
                }
                else
                {
                    CarLeftRightTestNew();
                }


                // Starts as null each frame and is only created once a car with a result beyond
                // Active is seen, so UpdatePositionsRaceStyle gets null when no such car exists.
                absolutPosDict = null;
                bool update = false;
                // Loops over drivers already known to GlobalSimData, so a car only gets lap and
                // sector handling after AddDriver registered it.
                foreach (int driverIndex in GlobalSimData.GetDriverIDs())
                {
                    // Um zu verifizieren, dass ein Fahrzeug heruntergefahren wird, muss die Lap Data-Message verwendet werden. Denn nur dort werden
                    // deratige Informationen ausgewertet.

                    if ((driverIndex < 0) || (driverIndex >= packetLapDataNew.m_lapData.Length))
                    {
                        ErrorInformer.AddMessageWithTrace("driverIndex: " + driverIndex, "F1_2024 Line 1633");
                    }
                    else
                    {
                        // Cars whose result status is below Active are skipped entirely.
                        if (packetLapDataNew.m_lapData[driverIndex].m_resultStatus >= (byte)ResultStatus24.Active)
                        {
                            // Number of laps GlobalSimData holds for this car, compared below with
                            // the lap number derived from total distance.
                            int driversLapCount = GlobalSimData.GetDriversLapCount(driverIndex);

                            // F1_2024 Section start
                            float percentage;
                            // Total distance over track length gives laps covered as a fraction. A
                            // negative distance gets one track length added: a 5000 m track and
                            // -200 m gives 0.96, while 12600 m gives 2.52.
                            if (packetLapDataNew.m_lapData[driverIndex].m_totalDistance < 0)
                            {
                                percentage = (((packetLapDataNew.m_lapData[driverIndex].m_totalDistance) + packetSessionDataNew.m_trackLength) / packetSessionDataNew.m_trackLength);
                            }
                            else
                            {
                                percentage = (packetLapDataNew.m_lapData[driverIndex].m_totalDistance) / packetSessionDataNew.m_trackLength;
                            }

                            // The cast truncates toward zero, so 2.52 becomes 2 and 0.96 becomes
                            // 0.
                            int directTotalLapNumber = (int)percentage;
                            float directTotalLapDistance = packetLapDataNew.m_lapData[driverIndex].m_lapDistance;
                            int directSectorNumber = packetLapDataNew.m_lapData[driverIndex].m_sector + 1;

                            // A negative lap distance wraps to the end of the lap: -150 on a 5000
                            // m track becomes 4850, giving a lap fraction of 0.97.
                            if (packetLapDataNew.m_lapData[driverIndex].m_lapDistance < 0)
                            {
                                directTotalLapDistance = packetSessionDataNew.m_trackLength + packetLapDataNew.m_lapData[driverIndex].m_lapDistance;
                            }

                            // Fraction of the current lap, passed to UpdateCurrentLapTime below.
                            float dirTotalLapDistPercantage = directTotalLapDistance / packetSessionDataNew.m_trackLength;

                            // F1_2024 Section - end

                            if (driverIndex == packetLapDataNew.m_header.m_playerCarIndex)
                            {
                                // For the player the lap passed to UpdateFuel is the largest of
                                // three estimates, so a lagging one cannot lower it; e.g. distance
                                // lap 2, stored laps 4 and currentLapNum 4 give 3.
                                int lap1 = Math.Max(directTotalLapNumber, driversLapCount - 1);
                                int lap2 = Math.Max(directTotalLapNumber, packetLapDataNew.m_lapData[driverIndex].m_currentLapNum - 1);
                                currentlap = Math.Max(lap1, lap2);
                            }

                            // F1_2024 changes
                            byte result = packetLapDataNew.m_lapData[driverIndex].m_resultStatus;
                            // Statuses above Active mark a car as out of the running: the first
                            // time, a finish state is chosen (Fin, DSQ, otherwise DNF), and on
                            // every frame the car's position goes into absolutPosDict.
                            if (result > (byte)ResultStatus24.Active)
                            {
                                if (absolutPosDict == null)
                                {
                                    absolutPosDict = new Dictionary<int, int>();
                                }

                                // GetDriversFinishedState is checked so the state is written once
                                // and later frames do not flag an update again.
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

                                // Penalty seconds are stored as milliseconds, e.g. 5 becomes 5000,
                                // and only rewritten when the stored total differs.
                                if (packetLapDataNew.m_lapData[driverIndex].m_penalties > 0)
                                {

                                    CustomTimes timeOld = GlobalSimData.GetDriverTimePenaltiesList(driverIndex);
                                    if (timeOld.totalTimeInMS != (packetLapDataNew.m_lapData[driverIndex].m_penalties * 1000))
                                    {
                                        GlobalSimData.SetDriverTimePenalty(driverIndex, new CustomTimes(packetLapDataNew.m_lapData[driverIndex].m_penalties * 1000, decimalDigits: 0));
                                    }

                                }

                                // A lap change is seen when the stored count is below the distance
                                // lap plus one; e.g. stored 3 and distance lap 3 (3 < 4) takes
                                // this branch, and AddLap receives lap number 3.
                                if (driversLapCount < (directTotalLapNumber + 1))
                                { // next / new Lap started
                                    // Only accepted in the first sector; until then the continue
                                    // also skips the sector and lap-time updates below for this
                                    // car.
                                    if (directSectorNumber != 1)
                                    {
                                        continue;
                                    }

                                    // Maybe this if-clause avoids the wrong Yellow Flag timing
                                    if ((packetLapDataNew.m_lapData[driverIndex].m_lastLapTimeInMS == 0) || (packetLapDataNew.m_lapData[driverIndex].m_resultStatus != (byte)ResultStatus24.Active) || (packetLapDataNew.m_lapData[driverIndex].m_sector != 0) || (packetLapDataNew.m_lapData[driverIndex].m_lapDistance > 1000) || (packetLapDataNew.m_lapData[driverIndex].m_lapDistance < 0))
                                    {
                                        // Also waits until a last lap time exists, the status is
                                        // still Active, the car is in sector 0 and within the
                                        // first 1000 m of the lap; any other case leaves the lap
                                        // for a later frame.
                                        continue;
                                    }

                                    update = true;
                                    GlobalSimData.AddLap(driverIndex, new CustomTimes(packetLapDataNew.m_lapData[driverIndex].m_lastLapTimeInMS, decimalDigits: 3), directTotalLapNumber, Confirmed.LapTimeConfirmed);
                                }
                                else if (driversLapCount != (directTotalLapNumber + 1) && flashback)
                                {
                                    // When a flashback left the stored count above the distance
                                    // lap plus one, laps are taken back, but only with a previous
                                    // lap packet to compare with: if the car's sector rose against
                                    // it, laps from driversLapCount - 1 are removed unless
                                    // driverStatus is 3, in which case only the sector is removed.
                                    update = true;
                                    if (okLastLapData)
                                    {
                                        // Handle Backward drive through the last lap if driver already made a flying lap within this lap
                                        if ((packetLapDataNew.m_lapData[driverIndex].m_sector > lastPacketLapDataNew.m_lapData[driverIndex].m_sector))
                                        {
                                            if (packetLapDataNew.m_lapData[driverIndex].m_driverStatus != 3)
                                            {

                                                GlobalSimData.RemoveLaps(driverIndex, driversLapCount - 1, packetLapDataNew.m_lapData[driverIndex].m_sector + 1, true);
                                                // The history counter is pulled back so
                                                // ProcessPacketSessionHistory reads laps again from
                                                // the removed one onward.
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
                                // GlobalSimData's sector is 1-based while m_sector is 0-based,
                                // hence the +1 in the comparison.
                                int driversSectorCount = GlobalSimData.GetDriversInSector(driverIndex);

                                if (driversSectorCount != packetLapDataNew.m_lapData[driverIndex].m_sector + 1)
                                {
                                    update = true;
                                    // On a flashback the stored sector is cut back to the lower of
                                    // the previous and current sector (1-based); e.g. previous 3
                                    // and current 2 removes back to 2.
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
                                        // Without a flashback, the 0-based new sector tells which
                                        // split just became available: 1 means sector 1 ended, 2
                                        // means sector 2 ended. Sector 0 needs nothing here
                                        // because lap changes are handled above.
                                        int newSectorCount = packetLapDataNew.m_lapData[driverIndex].m_sector;
                                        if (newSectorCount > 0)
                                        {
                                            CustomTimes tempTimeSecondSector;
                                            // Split times are minutes plus milliseconds:
                                            // m_sector1TimeMinutes 1 and m_sector1TimeInMS 30500
                                            // give 90500 ms.
                                            if (newSectorCount == 1)
                                            {
                                                // Sector 1 has just been completed
                                                tempTimeSecondSector = new CustomTimes(packetLapDataNew.m_lapData[driverIndex].m_sector1TimeInMS + packetLapDataNew.m_lapData[driverIndex].m_sector1TimeMinutes * 60000, Convert.ToBoolean(packetLapDataNew.m_lapData[driverIndex].m_currentLapInvalid), decimalDigits: 3);
                                            }
                                            else
                                            {
                                                // When GlobalSimData still has the car in sector 1
                                                // while the packet shows sector 3, sector 1 is
                                                // stored first with advanceSector true so sector 2
                                                // lands in the right slot.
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
                                                    // Here sector 1 is only filled in, without
                                                    // advancing, because the sector count is already
                                                    // past it.
                                                    GlobalSimData.AddCurrentSector(driverIndex, tempTimeSecondSector, 1, advanceSector: false);
                                                }
                                                // Sector 2's time is built the same way and stored
                                                // below with advanceSector true.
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
                                    // The first car with a running lap timer in a race session
                                    // (types 15 to 17) marks the start; started keeps it from
                                    // firing again until the next reset.
                                    GlobalSimData.RaceStart();
                                    started = true;
                                }

                                // Live lap time, 1-based sector, lap fraction and pit state are
                                // pushed every frame; a true result from UpdateCurrentLapTime
                                // makes positions be recalculated below.
                                if (GlobalSimData.UpdateCurrentLapTime(driverIndex, new CustomTimes(packetLapDataNew.m_lapData[driverIndex].m_currentLapTimeInMS, Convert.ToBoolean(packetLapDataNew.m_lapData[driverIndex].m_currentLapInvalid), decimalDigits: 1), packetLapDataNew.m_lapData[driverIndex].m_sector + 1, dirTotalLapDistPercantage, (PitState)packetLapDataNew.m_lapData[driverIndex].m_pitStatus))
                                {
                                    update = true;
                                }
                            }
                        }
                    }
                }

                // Positions and gaps are recalculated when cars changed state this frame, or when
                // GlobalSimData has fewer positions than the participants packet's active car
                // count, e.g. right after cars were added.
                if (GlobalSimData.GetPosCount() < packetParticipantDataNew.m_numActiveCars || update)
                {
                    // Race sessions use the race-style update with absolutPosDict for cars out of
                    // the running; all other sessions use the qualifying-style update.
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



                // The lap fraction is lap distance over track length; the flashback flag is passed
                // through so UpdateFuel knows time went backwards in this frame.
                GlobalSimData.UpdateFuel(packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_fuelInTank, packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_fuelCapacity, currentlap, (double)packetLapDataNew.m_lapData[packetLapDataNew.m_header.m_playerCarIndex].m_lapDistance / packetSessionDataNew.m_trackLength, true, flashback);

                GlobalSimData.UpdateSpeedKPH(packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_speed);



                GlobalSimData.UpdateRPM(packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_engineRPM, true);

                // Above the last threshold (98) the OSP state turns on at once and its off-counter
                // is reset; e.g. 99 percent sets OSP and OrigRevPercent 1.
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
                    // A zero value only switches OSP off after more than four consecutive zero
                    // frames, that is on the fifth.
                    if (OSP)
                    {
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
                    // Any value from 1 to 98 clears OSP at once and is mapped to a step count.
                    if (OSP)
                    {
                        OSP = false;
                        GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.OSP, OSP);
                    }

                    int in_revlightsFieldValue = 0;

                    // Searches from the fifteenth threshold downward for the highest one below the
                    // value: 40 percent passes 37 at index 5 and gives 6 steps, 98 passes 93 at
                    // index 14 and gives 15 steps, and 5 is below every threshold and stays 0.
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

                    // Steps times 0.0667 give the published fraction: 6 steps give 0.4002 and 15
                    // steps give 1.0005.
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.OrigRevPercent, new CustomDouble(revLightPercent));
                }

                GlobalSimData.UpdateGear(packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_gear, "");

                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Throttle_Bar, packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_throttle);
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Brake_Bar, packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_brake);
                // Only clutch is divided by 100, e.g. 50 becomes 0.5; throttle, brake and steer
                // are passed through unscaled.
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Clutch_Bar, (packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_clutch) / 100.0);
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Steering_D_Bar, packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_steer);


                // The wheel arrays are read with index 2 for FL, 3 for FR, 0 for RL and 1 for RR;
                // the same mapping is used for brakes and pressures below.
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
                    // Visual compounds 16, 17 and 18 show as Soft, Medium and Hard with the actual
                    // compound name in brackets, e.g. visual 16 with actual 18 gives "Soft (C3)".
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
                    // Other visual values inside the table use the actual compound name alone;
                    // visual 7 is coloured green, 8 blue and the rest white. Values outside the
                    // table show "Unknown" in orange.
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

                // The frame is done: the flashback flag is cleared so its undo runs once, a
                // refresh is requested, and this lap packet becomes the reference for the next
                // flashback comparison.
                flashback = false;
                refreshLCD = true;
                lastPacketLapDataNew = packetLapDataNew;
                okLastLapData = true;
            }
        }

        private void ProcessPacketTyreSetsData()
        {
        }


        // CPU time overall approx. 0.033 - 0.075ms
        private void ProcessPackageExMotionData()
        {
            // Needs telemetry for the car speed passed alongside the wheel speeds.
            if (!okTelemData)
            {
                return;
            }

            if ((packetCarTelemetryDataNew.m_header.m_playerCarIndex < 0) || (packetCarTelemetryDataNew.m_header.m_playerCarIndex >= packetCarTelemetryDataNew.m_carTelemetryData.Length))
            {
                ErrorInformer.AddMessageWithTrace("m_playerCarIndex: " + packetLapDataNew.m_header.m_playerCarIndex, "F1_2024 Line 2154");
                return;
            }




            // Car speed is divided by 3.6 before the call, e.g. 180 becomes 50, and passed with
            // the four wheel speeds from the extended motion packet in front-left, front-right,
            // rear-left, rear-right order.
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
                // The rev thresholds are built once per reset, and only after session data exists.
                SetRevArray(packetParticipantDataNew.m_participants[packetParticipantDataNew.m_header.m_playerCarIndex].m_teamId, packetSessionDataNew.m_formula);
                isRevBytesSet = true;
            }

            string helper;
            object original;
            bool isChange;
            // Only drivers already registered by AddDriver get names; other cars in the packet are
            // left for a later packet.
            foreach (int driverIndex in GlobalSimData.GetDriverIDs())
            {

                original = GlobalSimData.GetValue_Drivers_InfoDict(driverIndex, KeyShort.Name);
                isChange = false;

                if ((driverIndex < 0) || (driverIndex >= packetParticipantDataNew.m_participants.Length))
                {
                    ErrorInformer.AddMessageWithTrace("driverIndex: " + driverIndex, "F1_2024 Line 2184");
                }
                else
                {
                    string temp;

                    // The name bytes are decoded over the full array length.
                    temp = Misc.UTF8_Array_2_String(packetParticipantDataNew.m_participants[driverIndex].m_name, 0, packetParticipantDataNew.m_participants[driverIndex].m_name.Length);

                    // 255 = MP/SP human player. Show TeamName for human players. But just in MP
                    if ((packetParticipantDataNew.m_participants[driverIndex].m_driverId == 255) && (packetParticipantDataNew.m_participants[driverIndex].m_showOnlineNames == 0) && (packetSessionDataNew.m_networkGame > 0))    // 0 = Offline, only possible in SP. 1 = Online, MP (with online names)
                    {


                        // Human driver with own name choosed to hide online name. Show teamName instead
                        if (teamsDict.ContainsKey(packetParticipantDataNew.m_participants[driverIndex].m_teamId))
                        {
                            // A human driver (id 255) who hides the online name in a network game
                            // is shown by team name instead, when the team id is known.
                            temp = teamsDict[packetParticipantDataNew.m_participants[driverIndex].m_teamId];
                        }

                    }


                    // The name is only written when none is stored or it differs, which also
                    // replaces the "-----" placeholder set by AddDriver.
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


                    // The Car column is likewise only written for known team ids and only on
                    // change.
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

            // Needs session data for the track length and player index, and lap data for each
            // car's status and lap number.
            if (!okSessionData)
            {
                return;
            }

            if (!okLapData)
            {
                return;
            }

            // The per-car history arrays are created lazily after each reset, sized 22.
            if (lapHistoryReceived == null || emptyLapsAdded == null)
            {
                lapHistoryReceived = new int[22];
                emptyLapsAdded = new int[22];
            }

            ICollection<int> driverIndicies = GlobalSimData.GetDriverIDs();

            for (int driverIndex = 0; driverIndex < packetLapDataNew.m_lapData.Length; driverIndex++)
            {
                // Every slot with a status of at least Active that GlobalSimData does not know yet
                // is registered with currentLapNum - 1 laps, so a car first seen mid-session
                // starts with that lap count; e.g. currentLapNum 5 registers 4 laps.
                if (packetLapDataNew.m_lapData[driverIndex].m_resultStatus >= (byte)ResultStatus24.Active)
                {
                    if (!driverIndicies.Contains(driverIndex))
                    {
                        // Adding existing drivers when startup, for information about the number of driven laps
                        GlobalSimData.AddDriver(driverIndex, packetLapDataNew.m_lapData[driverIndex].m_currentLapNum - 1, packetSessionDataNew.m_trackLength);

                        // emptyLapsAdded keeps that lap number so ProcessPacketSessionHistory
                        // replaces the placeholder laps instead of adding them again, and history
                        // reading starts at lap 1.
                        emptyLapsAdded[driverIndex] = packetLapDataNew.m_lapData[driverIndex].m_currentLapNum;
                        lapHistoryReceived[driverIndex] = 1;

                        // Placeholders until the participants packet supplies real names and
                        // teams.
                        GlobalSimData.AddorUpdate_Drivers_InfoDict(driverIndex, KeyShort.Name, "-----");
                        GlobalSimData.AddorUpdate_Drivers_InfoDict(driverIndex, KeyShort.Car, "-----");
                        isDriversAdded = true;
                    }
                }
            }




            // Keeps GlobalSimData's player ID in step with the session packet's header.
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
            // The announcement block runs only for the first session packet after a full reset,
            // while okLastSessionData is still false.
            if (!okLastSessionData)
            {
                string carClass = GetCarClass(packetSessionDataNew.m_formula);
                string session = GetSession(packetSessionDataNew.m_sessionType);
                int pakTrackID;
                // Out-of-range track ids fall back to 33, the "Unknown" entry, so the name lookup
                // below stays inside the table; e.g. id 40 gives track key "TID_33".
                if ((packetSessionDataNew.m_trackId >= 0) && (packetSessionDataNew.m_trackId < TrackList23.Length))
                {
                    pakTrackID = packetSessionDataNew.m_trackId;
                }
                else
                {
                    pakTrackID = 33; // unknown
                }
                string track = "TID_" + pakTrackID;
                string subFolder = GetSubFolder(packetSessionDataNew.m_networkGame);

                sessionTypeLocal = session;
                carClassIDLocal = carClass;

                // Announces the sim, car class, track key, session and online/offline folder
                // together.
                GlobalSimData.CarTrackSessionChange(simID.ToString(), carClass, track, session, subFolder);

                // if race -> Set Race laps, otherwise Set Qualy time

                if ((byte)packetSessionDataNew.m_sessionType >= 15 && (byte)packetSessionDataNew.m_sessionType <= 17)
                {
                    // Race sessions (15 to 17) get a length in laps; all others a time length from
                    // the session duration in seconds, e.g. 3600 becomes 3600000 ms.
                    GlobalSimData.SetRaceLength(new RaceLength(packetSessionDataNew.m_totalLaps));
                }
                else
                {
                    GlobalSimData.SetRaceLength(new RaceLength(new CustomTimes(packetSessionDataNew.m_sessionDuration * 1000, decimalDigits: 3)));
                }

                // When no driver is known yet, SetLapDurationString is postponed through setLaps
                // until AddDriver has run.
                if (!isDriversAdded)
                {
                    setLaps = true;
                }

                GlobalSimData.SetSessionName(session);
                GlobalSimData.SetTrackName(TrackList23[pakTrackID].Name);
                GlobalSimData.SetCarClassName(carClass);
            }


            // Runs on a later session packet once drivers exist, then clears setLaps so it happens
            // once.
            if (isDriversAdded && setLaps)
            {
                GlobalSimData.SetLapDurationString(packetSessionDataNew.m_header.m_playerCarIndex);
                setLaps = false;
            }


            // Stored on every session packet, so the comparisons in ProcessPacket look at the most
            // recent one.
            lastPacketSessionDataNew = packetSessionDataNew;
            okLastSessionData = true;

            GlobalSimData.UpdateTemperatureCelsius(KeyShort.AirTemp, packetSessionDataNew.m_airTemperature);
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.TrackTemp, packetSessionDataNew.m_trackTemperature);
            // Time left is multiplied by 1000, e.g. 90 becomes 90000.
            GlobalSimData.UpdateTimeLeft(new CustomTimes(packetSessionDataNew.m_sessionTimeLeft * 1000));
        }

        /// <summary>
        /// Add new informations to specific keys
        /// </summary>
        void ProcessPacketCarDamageDataNew()
        {
            // Needs session data because the player index is taken from the session packet's
            // header.
            if (!okSessionData)
            {
                return;
            }

            if (!okDamageData)
            {
                return;
            }

            // Wear is turned into remaining tyre as 100 minus wear: wear 23.4 leaves 76.6,
            // published as 77 and as 0.766 for the bar.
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

            // Differential on/off-throttle and anti-roll bar values from the player's setup are
            // republished on every setup packet.
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Diff_1, new CustomInt(packetCarSetupDataNew.m_carSetups[packetCarSetupDataNew.m_header.m_playerCarIndex].m_onThrottle));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Diff_2, new CustomInt(packetCarSetupDataNew.m_carSetups[packetCarSetupDataNew.m_header.m_playerCarIndex].m_offThrottle));


            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.ARB_F, new CustomInt(packetCarSetupDataNew.m_carSetups[packetCarSetupDataNew.m_header.m_playerCarIndex].m_frontAntiRollBar));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.ARB_R, new CustomInt(packetCarSetupDataNew.m_carSetups[packetCarSetupDataNew.m_header.m_playerCarIndex].m_rearAntiRollBar));

        }

        void ProcessPacketSessionHistory()
        {
            // History for a car not yet registered is ignored; a later packet is used once
            // AddDriver knows the car.
            if (!GlobalSimData.GetDriverIDs().Contains(packetSessionHistoryDataNew.m_carIdx))
            {
                return;
            }

            // The counters exist only after AddDriver has run since the last reset.
            if (lapHistoryReceived == null || emptyLapsAdded == null)
            {
                return;
            }

            // Keeps the car index inside both counter arrays before they are indexed.
            if ((packetSessionHistoryDataNew.m_carIdx < 0) || (packetSessionHistoryDataNew.m_carIdx >= lapHistoryReceived.Length))
            {
                ErrorInformer.AddMessageWithTrace("m_carIdx: " + packetSessionHistoryDataNew.m_carIdx, "F1_2024 Line 2457");
                return;
            }

            if ((packetSessionHistoryDataNew.m_carIdx < 0) || (packetSessionHistoryDataNew.m_carIdx >= emptyLapsAdded.Length))
            {
                ErrorInformer.AddMessageWithTrace("m_carIdx: " + packetSessionHistoryDataNew.m_carIdx, "F1_2024 Line 2463");
                return;
            }

            int driversLapCount = GlobalSimData.GetDriversLapCount(packetSessionHistoryDataNew.m_carIdx);

            // Laps are read from the next unread lap up to, but not including, m_numLaps, with
            // history entry i - 1 holding lap i; e.g. counter 2 and m_numLaps 5 read laps 2, 3 and
            // 4.
            if (lapHistoryReceived[packetSessionHistoryDataNew.m_carIdx] < packetSessionHistoryDataNew.m_numLaps)
            {
                for (int i = Math.Max(1, lapHistoryReceived[packetSessionHistoryDataNew.m_carIdx]); i < packetSessionHistoryDataNew.m_numLaps; i++)
                {
                    bool empty_lap_added = false;
                    bool unconfirmedSectorOVERWRITE = false;
                    // Laps below emptyLapsAdded are placeholders from AddDriver and are replaced;
                    // the newest stored lap (driversLapCount - 1) only gets its sector 3 replaced;
                    // other stored laps are replaced; laps beyond the stored count are added.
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

                    // An index past the history array stops the whole packet, leaving the counter
                    // at the last lap handled.
                    if ((i < 1) || (i >= packetSessionHistoryDataNew.m_lapHistoryData.Length))
                    {
                        ErrorInformer.AddMessageWithTrace("m_carIdx | lapNumber = " + packetSessionHistoryDataNew.m_carIdx + " : " + i, "F1_2024 Line 2500");
                        return;
                    }

                    if (unconfirmedSectorOVERWRITE)
                    {
                        // A cleared valid bit makes the matching time invalid, because the second
                        // CustomTimes argument is true when the bit is missing.
                        F12021UDPFormat.ValidFlag valid = (F12021UDPFormat.ValidFlag)packetSessionHistoryDataNew.m_lapHistoryData[i - 1].m_lapValidBitFlags;
                        CustomTimes temporarySectorDriversSector3 = new CustomTimes(packetSessionHistoryDataNew.m_lapHistoryData[i - 1].m_sector3TimeInMS + (packetSessionHistoryDataNew.m_lapHistoryData[i - 1].m_sector3TimeMinutes * 60000), ((valid) & F12021UDPFormat.ValidFlag.Sector_3) == 0, decimalDigits: 3);
                        GlobalSimData.ReplaceUnconfirmedSector(packetSessionHistoryDataNew.m_carIdx, temporarySectorDriversSector3, i);
                    }
                    else
                    {
                        // Add data
                        F12021UDPFormat.ValidFlag valid = (F12021UDPFormat.ValidFlag)packetSessionHistoryDataNew.m_lapHistoryData[i - 1].m_lapValidBitFlags;
                        // A full lap is built from the lap time and three sector times, each
                        // sector being minutes times 60000 plus milliseconds.
                        CustomTimes driversLapTime = new CustomTimes(packetSessionHistoryDataNew.m_lapHistoryData[i - 1].m_lapTimeInMS, ((valid) & F12021UDPFormat.ValidFlag.Lap) == 0, decimalDigits: 3);
                        CustomTimes[] driversSectorTimes = new CustomTimes[3];
                        driversSectorTimes[0] = new CustomTimes(packetSessionHistoryDataNew.m_lapHistoryData[i - 1].m_sector1TimeInMS + (packetSessionHistoryDataNew.m_lapHistoryData[i - 1].m_sector1TimeMinutes * 60000), ((valid) & F12021UDPFormat.ValidFlag.Sector_1) == 0, decimalDigits: 3);
                        driversSectorTimes[1] = new CustomTimes(packetSessionHistoryDataNew.m_lapHistoryData[i - 1].m_sector2TimeInMS + (packetSessionHistoryDataNew.m_lapHistoryData[i - 1].m_sector2TimeMinutes * 60000), ((valid) & F12021UDPFormat.ValidFlag.Sector_2) == 0, decimalDigits: 3);
                        driversSectorTimes[2] = new CustomTimes(packetSessionHistoryDataNew.m_lapHistoryData[i - 1].m_sector3TimeInMS + (packetSessionHistoryDataNew.m_lapHistoryData[i - 1].m_sector3TimeMinutes * 60000), ((valid) & F12021UDPFormat.ValidFlag.Sector_3) == 0, decimalDigits: 3);

                        Lap driversCompleteLap = new Lap(driversLapTime, driversSectorTimes);

                        // Placeholder or already stored laps are overwritten in place at lap i.
                        if (empty_lap_added)
                        {
                            // Just replace the Laptime!
                            GlobalSimData.ReplaceLap(packetSessionHistoryDataNew.m_carIdx, driversCompleteLap, i);
                        }
                        else
                        {
                            GlobalSimData.AddLap(packetSessionHistoryDataNew.m_carIdx, driversCompleteLap, i);
                            // Only newly added laps are checked for best sectors 1 and 2.
                            GlobalSimData.CheckBestSector(packetSessionHistoryDataNew.m_carIdx, i, 1);
                            GlobalSimData.CheckBestSector(packetSessionHistoryDataNew.m_carIdx, i, 2);
                        }
                    }

                    // Advanced after each lap so a repeated packet does not add the same lap
                    // twice.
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

                // When the packet reports fewer laps than already read, stored laps beyond
                // m_numLaps are removed and the counter drops to m_numLaps so later packets read
                // again from there.
                lapHistoryReceived[packetSessionHistoryDataNew.m_carIdx] = packetSessionHistoryDataNew.m_numLaps;
            }
        }

        // CPU time approx. 0.026 - 0.040ms
        void ProcessPackageFinalClassification()
        {
            // Starts a fresh position map on each call, unlike the frame loop, which starts from
            // null.
            absolutPosDict = new Dictionary<int, int>();

            foreach (int driverIndex in GlobalSimData.GetDriverIDs())
            {
                // Finish states are only set for drivers without one yet, using the same
                // Fin/DSQ/DNF choice as the frame loop.
                if (!GlobalSimData.GetDriversFinishedState(driverIndex))
                {
                    if ((driverIndex < 0) || (driverIndex >= packetFinalClassificationDataNew.m_classificationData.Length))
                    {
                        ErrorInformer.AddMessageWithTrace("driverIndex: " + driverIndex, "F1_2024 Line 2548");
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

                // Penalties still come from the last lap packet.
                if ((driverIndex < 0) || (driverIndex >= packetLapDataNew.m_lapData.Length))
                {
                    ErrorInformer.AddMessageWithTrace("driverIndex: " + driverIndex, "F1_2024 Line 2573");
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

                    // Every known driver within range gets its classified position, including
                    // drivers whose state was already set.
                    absolutPosDict.Add(driverIndex, packetFinalClassificationDataNew.m_classificationData[driverIndex].m_position);
                }
            }

            // Without session data the race/qualifying choice cannot be made, so only a refresh is
            // requested.
            if (!okSessionData)
            {
                refreshLCD = true;
                return;
            }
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

        void ProcessPackageInLobbyTwicePerSecond()
        {

        }

        /// <summary>
        /// Checks for cars beside the player and updates the left/right indicators
        /// </summary>
        void CarLeftRightTestNew()
        {
            // Without motion data both side indicators are switched off rather than left at their
            // last value.
            if (!okMotionData)
            {
                GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.Car_Left, false);
                GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.Car_Right, false);
                return;
            }

            // World Z is passed second, and the heading below adds the Z forward component to
            // player.Y, so the side check works on the X–Z plane.
            CoordinateSystem.CarCoordinates player = new CoordinateSystem.CarCoordinates(packetMotionDataNew.m_carMotionData[packetMotionDataNew.m_header.m_playerCarIndex].m_worldPositionX, packetMotionDataNew.m_carMotionData[packetMotionDataNew.m_header.m_playerCarIndex].m_worldPositionZ, packetMotionDataNew.m_carMotionData[packetMotionDataNew.m_header.m_playerCarIndex].m_worldPositionY);
            // The heading is the angle from the car to a second point one scaled forward vector
            // ahead, plus 90 degrees; the forward components are divided by 32767 before being
            // added.
            player.Angle = CoordinateSystem.GetAngleOfLineBetweenTwoPoints(player.X, player.Y, (player.X + packetMotionDataNew.m_carMotionData[packetMotionDataNew.m_header.m_playerCarIndex].m_worldForwardDirX / 32767.0f), (player.Y + packetMotionDataNew.m_carMotionData[packetMotionDataNew.m_header.m_playerCarIndex].m_worldForwardDirZ / 32767.0f)) + 90.0f;

            List<CoordinateSystem.CarCoordinates> otherCars = new List<CoordinateSystem.CarCoordinates>();

            for (int i = 0; i < packetMotionDataNew.m_carMotionData.Length; i++)
            {
                if (i != packetMotionDataNew.m_header.m_playerCarIndex)
                { // Init data from different car
                    // Slots whose position and forward components are all zero are left out, so
                    // empty slots are not placed at the world origin.
                    if ((packetMotionDataNew.m_carMotionData[i].m_worldPositionX != 0.000f) || (packetMotionDataNew.m_carMotionData[i].m_worldPositionZ != 0.000f) || (packetMotionDataNew.m_carMotionData[i].m_worldPositionY != 0.000f) || (packetMotionDataNew.m_carMotionData[i].m_worldForwardDirX != 0) || (packetMotionDataNew.m_carMotionData[i].m_worldForwardDirZ != 0) || (packetMotionDataNew.m_carMotionData[i].m_worldForwardDirY != 0))
                    {
                        CoordinateSystem.CarCoordinates other = new CoordinateSystem.CarCoordinates(packetMotionDataNew.m_carMotionData[i].m_worldPositionX, packetMotionDataNew.m_carMotionData[i].m_worldPositionZ, packetMotionDataNew.m_carMotionData[i].m_worldPositionY);
                        other.Angle = CoordinateSystem.GetAngleOfLineBetweenTwoPoints(other.X, other.Y, (other.X + packetMotionDataNew.m_carMotionData[i].m_worldForwardDirX / 32767.0f), (other.Y + packetMotionDataNew.m_carMotionData[i].m_worldForwardDirZ / 32767.0f)) + 90.0f;
                        otherCars.Add(other);
                    }

                }
            }

            // CheckCarLeftAndRight receives the player and every other car kept above.
            CoordinateSystem.CheckCarLeftAndRight(player, otherCars);
        }

        /// <summary>
        /// Resets the decoder state and, if requested, all stored packet data
        /// </summary>
        public void Reset_All_Data(bool clearPacketdata = true)
        {
            // Sets the car size used by CoordinateSystem's side checks to 2 by 4.4.
            CoordinateSystem.SetCarDimensions(2f, 4.4f); // Default F1 car, should be changed with MV list in future

            isDriversAdded = false;
            setLaps = false;

            // The rev thresholds are rebuilt and marked unset so the next participants packet
            // builds them again.
            SetRevArray(-1, 0);
            isRevBytesSet = false;

            started = false;
            flashback = false;

            OSP = false;
            OSPCount = 0;

            // Zeroing the previous UID, frame and time means the next packet cannot be mistaken
            // for a new session or a flashback.
            OldsessionUID = 0;
            OldSessionTime = 0f;
            OldFrameIdentifier = 0u;

            // Null counter arrays make AddDriver create them again and make
            // ProcessPacketSessionHistory ignore packets until then.
            lapHistoryReceived = null;
            emptyLapsAdded = null;

            lastValues = null;

            // -1 lets the next ERS value be published without a change event.
            ERSDeployMode = -1;

            // With false, stored packets and their ok flags survive, as used by ProcessPacket when
            // track, formula or session type changes.
            if (clearPacketdata)
            {
                packetMotionDataNew = new F12023UDPFormat.PacketMotionData23();
                okMotionData = false;

                packetSessionDataNew = new F12024UDPFormat.PacketSessionData24();
                okSessionData = false;
                // Clearing okLastSessionData makes the next session packet run the full
                // announcement in ProcessPacketSessionDataNew.
                okLastSessionData = false;

                packetLapDataNew = new F12024UDPFormat.PacketLapData24();
                okLapData = false;

                packetParticipantDataNew = new F12024UDPFormat.PacketParticipantsData24();

                packetCarSetupDataNew = new F12024UDPFormat.PacketCarSetupData24();
                okCarSetups = false;

                packetCarTelemetryDataNew = new F12023UDPFormat.PacketCarTelemetryData23();
                okTelemData = false;

                packetCarStatusDataNew = new F12023UDPFormat.PacketCarStatusData23();
                okStatusData = false;

                packetFinalClassificationDataNew = new F12023UDPFormat.PacketFinalClassificationData23();
                okFinalClassificationData = false;

                packetLobbyInfoDataNew = new F12024UDPFormat.PacketLobbyInfoData24();

                packetCarDamageDataNew = new F12023UDPFormat.PacketCarDamageData23();
                okDamageData = false;

                packetSessionHistoryDataNew = new F12023UDPFormat.PacketSessionHistoryData23();

                packetTyreSetsData = new F12023UDPFormat.PacketTyreSetsData23();

                lastPacketSessionDataNew = new F12024UDPFormat.PacketSessionData24();

                // GlobalSimData is cleared only on a full reset.
                GlobalSimData.Clear(3, true);

                GlobalSimData.SetOriginalFuelUnit(Unit_Fuel.Kilo, 0.75);

                // The OSP LED and rev percent are published as off so displays do not keep an
                // over-rev state from before the reset.
                GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.OSP, OSP);
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.OrigRevPercent, new CustomDouble(0));
            }
        }

        void SetRevArray(int teamId, byte formula)
        {
            // Sixteen ascending thresholds in percent; ProcessPackageEveryFrame treats index 15
            // (98) as the over-rev limit and indexes 0 to 14 as light steps.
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
