/*
 * Reads the game's UDP telemetry packets in a loop, decodes each one by packet type, and writes
 * the derived values into the shared GlobalSimData store. The constructor fills the lookup tables,
 * resets all state, and then blocks in a receive loop that passes every received packet to
 * ProcessPacket. ProcessPacket checks the header for a new session and for time going backwards,
 * keeps the newest packet of each type next to an "ok" flag, and calls that type's handler.
 * ProcessPackageEveryFrame does the main work only when lap, telemetry and status packets share a
 * frame identifier. Handlers raise refreshLCD, and ProcessPacket turns that into one
 * OnSimDataUpdated call per packet.
 */
using Race_Hub_Scripts.Services.Helpers;
using Race_Hub_Scripts.Services.SimData;
using Race_Hub_Scripts.Services.SimData.UDP;
using Race_Hub_Scripts.Services.SimData.TemporaryObjects;
using System;
using System.Collections.Generic;

namespace Assets.Race_Hub_Scripts.Services.SimData.GameClasses
{
    using static F12023UDPFormat;

    /// <summary>
    /// Holds the newest packet of each type plus the bookkeeping needed to join them. Its
    /// constructor does not return while SimConnect.SimRunning reports the game running, so an
    /// instance is meant to be created on the thread that should do the receiving.
    /// </summary>
    public class F1_2023
    {
        public string Game = "F1_2023";
        /// <summary>
        /// Compound names indexed by the raw compound byte from the status packet. The constructor
        /// fills only indexes 7 to 21, so indexes 0 to 6 stay null; concatenating a null into a
        /// string gives an empty part, so a compound of 3 labelled "Soft (" + ... + ")" would show
        /// "Soft ()".
        /// </summary>
        private string[] TiresList = new string[22];
        private Col16Bit[] TireCol = new Col16Bit[22];
        /// <summary>
        /// Sparse table of 145 slots indexed by driver id; the constructor leaves some indexes
        /// unset, for example 5, 8 and 16, so those read as null.
        /// </summary>
        private string[] Driver_Names = new string[145];
        private string[] Nationalities = new string[88];
        /// <summary>
        /// One entry per m_trackId from 0 to 32. ProcessPacketSessionDataNew reads only the Name of
        /// an entry, and only when the id is inside the array bounds.
        /// </summary>
        private Track[] TrackList23 = new Track[33];
        /// <summary>
        /// Each packet field below holds the newest decoded packet of its type, and the matching ok
        /// flag is true once such a packet has arrived since the last full reset.
        /// Reset_All_Data(true) replaces the packets with empty structs and clears the flags, so
        /// handlers test the flags before they index into the arrays.
        /// </summary>
        private PacketSessionData23 packetSessionDataNew;
        private bool okSessionData;
        private PacketLapData23 packetLapDataNew;
        private bool okLapData;
        private PacketFinalClassificationData23 packetFinalClassificationDataNew;
        private PacketCarDamageData23 packetCarDamageDataNew;
        private bool okDamageData;
        /// <summary>
        /// Session packet from the previous call of ProcessPacketSessionDataNew. It is compared
        /// with the current packet to find a change of session type, track or formula, and
        /// okLastSessionData being false tells that method to run its first-session setup.
        /// </summary>
        private PacketSessionData23 lastPacketSessionDataNew;
        private bool okLastSessionData;
        /// <summary>
        /// Lap packet from the last frame that ProcessPackageEveryFrame fully processed. During a
        /// flashback the sector of each car is compared against this packet to decide what to
        /// remove.
        /// </summary>
        private PacketLapData23 lastPacketLapDataNew;
        private bool okLastLapData;
        private PacketMotionData23 packetMotionDataNew;
        private bool okMotionData;
        private PacketMotionExData23 packetMotionExData;
        private PacketParticipantsData23 packetParticipantDataNew;
        private PacketCarSetupData23 packetCarSetupDataNew;
        private bool okCarSetups;
        private PacketCarTelemetryData23 packetCarTelemetryDataNew;
        private bool okTelemData;
        private PacketCarStatusData23 packetCarStatusDataNew;
        private bool okStatusData;
        private PacketLobbyInfoData23 packetLobbyInfoDataNew;
        private PacketSessionHistoryData23 packetSessionHistoryDataNew;
        private PacketTyreSetsData23 packetTyreSetsData;
        private Sim_ID simID = Sim_ID.F1_2023;
        /// <summary>
        /// Header of the packet currently being processed. ProcessPacket overwrites it at the start
        /// of every call.
        /// </summary>
        private PacketHeader23 header;
        /// <summary>
        /// Zero in these three trackers means "not seen yet", so the first packet after a reset can
        /// never look like a session change or a rewind. The session UID detects a new session; a
        /// frame identifier or session time lower than the stored one marks a flashback.
        /// </summary>
        private ulong OldsessionUID = 0;
        private float OldSessionTime = 0.0f;
        private uint OldFrameIdentifier = 0;

        /// <summary>
        /// Maps car index to the official position of each car whose result status is above 2, that
        /// is finished, not finished or disqualified. It is rebuilt on every processed frame and
        /// stays null when no car has such a status; it is then handed to UpdatePositionsRaceStyle.
        /// </summary>
        private Dictionary<int, int> absolutPosDict;
        /// <summary>
        /// Per car index (22 slots), the next lap number that ProcessPacketSessionHistory should
        /// import. It is lowered after a flashback so that laps which were removed are imported
        /// again.
        /// </summary>
        private int[] lapHistoryReceived;
        /// <summary>
        /// Per car index, the lap number the car was on when AddDriver first registered it. Session
        /// history laps below this number replace placeholder laps instead of being added as new
        /// laps.
        /// </summary>
        private int[] emptyLapsAdded;
        /// <summary>
        /// Team id to display name. It supplies the Car value in driver info, and it supplies the
        /// driver name when online names are hidden.
        /// </summary>
        private Dictionary<int, string> teamsDict;

        /// <summary>
        /// Both locals are written only by the first-session setup in ProcessPacketSessionDataNew.
        /// </summary>
        private string sessionTypeLocal;
        private string carClassIDLocal;
        /// <summary>
        /// Paces the receive loop; NewTickSleep is called once at the top of each loop pass.
        /// </summary>
        private SimTickUtil simTickUtil = new SimTickUtil();
        private SessionType23 OldSessionType = SessionType23.Unknown;


        /// <summary>
        /// Becomes true the first time a race-type session shows a car with a running lap time, so
        /// that path calls RaceStart only once per reset.
        /// </summary>
        private bool started = false;
        /// <summary>
        /// Raised by a flashback event or by a frame identifier or session time that went
        /// backwards. The next complete frame in ProcessPackageEveryFrame uses it to remove laps
        /// and sectors, then clears it. A change of session type, track or formula also clears it.
        /// </summary>
        private bool flashback = false;
        /// <summary>
        /// Last seen ABS, brake bias, fuel mix and traction control of the player car. Change
        /// events are raised only when the incoming value differs from the cached one.
        /// </summary>
        private class LastValues
        {
            public byte ABS;
            public byte BBias;
            public byte FuelMix;
            public byte TC;
        }
        /// <summary>
        /// Null until the first complete frame after a reset. That frame seeds the cache and
        /// publishes the values without raising change events.
        /// </summary>
        private LastValues lastValues = null;
        /// <summary>
        /// Minus one means "not yet seen". The first status frame seeds it without an
        /// ERSDeployModeChange event.
        /// </summary>
        public int ERSDeployMode;
        /// <summary>
        /// Set by handlers during a packet. ProcessPacket checks it at the end and then clears it,
        /// which gives at most one OnSimDataUpdated call per packet.
        /// </summary>
        private bool refreshLCD;
        /// <summary>
        /// Set when session data arrives before any driver has been registered. The next session
        /// packet after AddDriver has run calls SetLapDurationString and clears it.
        /// </summary>
        private bool setLaps;
        /// <summary>
        /// OSP stays on until revLightsPercent has read zero in five frames in a row (OSPCount
        /// above 4). A percent between zero and the top threshold switches it off at once.
        /// </summary>
        private int OSPCount;
        private bool OSP;
        /// <summary>
        /// Sixteen ascending thresholds chosen by SetRevArray; index 15 is the threshold above
        /// which OSP switches on. Reset_All_Data always assigns a table, so this array is never
        /// null when a frame reads it.
        /// </summary>
        private byte[] revPercentLED;
        private bool isRevBytesSet;

        /// <summary>
        /// The numbers match the literal m_vehicleFiaFlags cases in ProcessPackageEveryFrame. That
        /// method compares the raw bytes and does not use this enum.
        /// </summary>
        internal enum FlagColours : int
        {
            NONE = 0,
            GREEN = 1,
            BLUE = 2,
            YELLOW = 3,
            SafetyCar = 4,
            WHITE = 5,
            CHEQUERED = 6,
            Double_YELLOW = 7,
            BLACK = 8,
        }

        /// <summary>
        /// Fills the lookup tables, resets all state, then runs the receive loop until the game
        /// process stops. Each pass asks Receive.GetData for a batch of raw packets and processes
        /// them in the order received.
        /// </summary>
        public F1_2023(List<string> ProcessNames)
        {
            refreshLCD = false;
            #region Lists
            // Index equals the m_trackId byte from the session packet. Several entries share the
            // same values, for example 29 to 32 apart from the name.
            TrackList23[0].Name = "Melbourne";
            TrackList23[0].PlEnt = 4740;
            TrackList23[0].PlExit = 370;
            TrackList23[0].length = 5301;
            TrackList23[1].Name = "Paul Ricard";
            TrackList23[1].PlEnt = 5580;
            TrackList23[1].PlExit = 510;
            TrackList23[1].length = 5815;
            TrackList23[2].Name = "Shanghai";
            TrackList23[2].PlEnt = 5150;
            TrackList23[2].PlExit = 520;
            TrackList23[2].length = 5441;
            TrackList23[3].Name = "Sakhir";
            TrackList23[3].PlEnt = 5200;
            TrackList23[3].PlExit = 690;
            TrackList23[3].length = 5409;
            TrackList23[4].Name = "Catalunya";
            TrackList23[4].PlEnt = 4240;
            TrackList23[4].PlExit = 775;


            TrackList23[4].length = 4651;
            TrackList23[5].Name = "Monaco";
            TrackList23[5].PlEnt = 2960;
            TrackList23[5].PlExit = 270;
            TrackList23[5].length = 3322;
            TrackList23[6].Name = "Montreal";
            TrackList23[6].PlEnt = 3910;
            TrackList23[6].PlExit = 380;
            TrackList23[6].length = 4370;
            TrackList23[7].Name = "Silverstone";
            TrackList23[7].PlEnt = 5340;
            TrackList23[7].PlExit = 655;
            TrackList23[7].length = 5896;
            TrackList23[8].Name = "Hockenheim";
            TrackList23[8].PlEnt = 4200;
            TrackList23[8].PlExit = 570;
            TrackList23[8].length = 4572;
            TrackList23[9].Name = "Hungaroring";
            TrackList23[9].PlEnt = 3940;
            TrackList23[9].PlExit = 610;
            TrackList23[9].length = 4378;
            TrackList23[10].Name = "Spa";
            TrackList23[10].PlEnt = 6760;
            TrackList23[10].PlExit = 520;
            TrackList23[10].length = 7003;
            TrackList23[11].Name = "Monza";
            TrackList23[11].PlEnt = 5620;
            TrackList23[11].PlExit = 880;
            TrackList23[11].length = 5797;
            TrackList23[12].Name = "Singapore";
            TrackList23[12].PlEnt = 4750;
            TrackList23[12].PlExit = 530;
            TrackList23[12].length = 5059;
            TrackList23[13].Name = "Suzuka";
            TrackList23[13].PlEnt = 5570;
            TrackList23[13].PlExit = 620;
            TrackList23[13].length = 5817;
            TrackList23[14].Name = "Abu Dhabi";
            TrackList23[14].PlEnt = 4976;
            TrackList23[14].PlExit = 830;
            TrackList23[14].length = 5278;
            TrackList23[15].Name = "Texas";
            TrackList23[15].PlEnt = 5220;
            TrackList23[15].PlExit = 600;
            TrackList23[15].length = 5515;
            TrackList23[16].Name = "Brazil";
            TrackList23[16].PlEnt = 3890;
            TrackList23[16].PlExit = 970;
            TrackList23[16].length = 4293;
            TrackList23[17].Name = "Austria";
            TrackList23[17].PlEnt = 3680;
            TrackList23[17].PlExit = 540;
            TrackList23[17].length = 4320;
            TrackList23[18].Name = "Sochi";
            TrackList23[18].PlEnt = 5370;
            TrackList23[18].PlExit = 840;
            TrackList23[18].length = 5822;
            TrackList23[19].Name = "Mexico";
            TrackList23[19].PlEnt = 4200;
            TrackList23[19].PlExit = 840;
            TrackList23[19].length = 4519;
            TrackList23[20].Name = "Baku";
            TrackList23[20].PlEnt = 5620;
            TrackList23[20].PlExit = 620;
            TrackList23[20].length = 5994;
            TrackList23[21].Name = "Sakhir Short";
            TrackList23[21].PlEnt = 3560;
            TrackList23[21].PlExit = 690;
            TrackList23[21].length = 3826;
            TrackList23[22].Name = "Silverstone Short";
            TrackList23[22].PlEnt = 1900;
            TrackList23[22].PlExit = 840;
            TrackList23[22].length = 2100;
            TrackList23[23].Name = "Texas Short";
            TrackList23[23].PlEnt = 2000;
            TrackList23[23].PlExit = 840;
            TrackList23[23].length = 2200;
            TrackList23[24].Name = "Suzuka Short";
            TrackList23[24].PlEnt = 2000;
            TrackList23[24].PlExit = 840;
            TrackList23[24].length = 2300;
            TrackList23[25].Name = "Hanoi";
            TrackList23[25].PlEnt = 5606;
            TrackList23[25].PlExit = 620;
            TrackList23[25].length = 5400;
            TrackList23[26].Name = "Zandvoort";
            TrackList23[26].PlEnt = 4257;
            TrackList23[26].PlExit = 620;
            TrackList23[26].length = 3800;
            TrackList23[27].Name = "Imola";
            TrackList23[27].PlEnt = 4910;
            TrackList23[27].PlExit = 690;
            TrackList23[27].length = 4620;
            TrackList23[28].Name = "Portimao";
            TrackList23[28].PlEnt = 4257;
            TrackList23[28].PlExit = 620;
            TrackList23[28].length = 3800;
            TrackList23[29].Name = "Jeddah";
            TrackList23[29].PlEnt = 5500;
            TrackList23[29].PlExit = 620;
            TrackList23[29].length = 6176;
            TrackList23[30].Name = "Miami";
            TrackList23[30].PlEnt = 4900;
            TrackList23[30].PlExit = 620;
            TrackList23[30].length = 5412;
            TrackList23[31].Name = "Las Vegas";
            TrackList23[31].PlEnt = 4900;
            TrackList23[31].PlExit = 620;
            TrackList23[31].length = 5412;
            TrackList23[32].Name = "Losail";
            TrackList23[32].PlEnt = 4900;
            TrackList23[32].PlExit = 620;
            TrackList23[32].length = 5412;

            // Indexed by driver id. Any index not assigned here stays null.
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
            Driver_Names[14] = "Segio Perez"; 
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



            // Keys are team ids and are not contiguous (104 is followed by 106). Several ids share
            // the same display name. Dictionary.Add throws on a duplicate key, so a new id must
            // not repeat an existing key.
            teamsDict = new Dictionary<int, string>();
            teamsDict.Add(0, "Mercedes");
            teamsDict.Add(1, "Ferrari");
            teamsDict.Add(2, "Red Bull");
            teamsDict.Add(3, "Williams");
            teamsDict.Add(4, "Aston Martin");
            teamsDict.Add(5, "Alpine");
            teamsDict.Add(6, "Alpha Tauri");
            teamsDict.Add(7, "Haas");
            teamsDict.Add(8, "McLaren");
            teamsDict.Add(9, "Alfa Romeo");
            teamsDict.Add(41, "Formula World");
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
            teamsDict.Add(104, "My Team");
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


            // Contiguous from 0 to 87, filling all 88 slots, so any index in that range yields a
            // string.
            Nationalities[0] = "other";
            Nationalities[1] = "American";
            Nationalities[2] = "Argentinean";
            Nationalities[3] = "Australian";
            Nationalities[4] = "Austrian";
            Nationalities[5] = "Azerbaijani";
            Nationalities[6] = "Bahraini";
            Nationalities[7] = "Belgian";
            Nationalities[8] = "Bolivian";
            Nationalities[9] = "Brazilian";
            Nationalities[10] = "British";
            Nationalities[11] = "Bulgarian";
            Nationalities[12] = "Cameroonian";
            Nationalities[13] = "Canadian";
            Nationalities[14] = "Chilean";
            Nationalities[15] = "Chinese";
            Nationalities[16] = "Colombian";
            Nationalities[17] = "Costa Rican";
            Nationalities[18] = "Croatian";
            Nationalities[19] = "Cypriot";
            Nationalities[20] = "Czech";
            Nationalities[21] = "Danish";
            Nationalities[22] = "Dutch";
            Nationalities[23] = "Ecuadorian";
            Nationalities[24] = "English";
            Nationalities[25] = "Emirian";
            Nationalities[26] = "Estonian";
            Nationalities[27] = "Finnish";
            Nationalities[28] = "French";
            Nationalities[29] = "German";
            Nationalities[30] = "Ghanaian";
            Nationalities[31] = "Greek";
            Nationalities[32] = "Guatemalan";
            Nationalities[33] = "Honduran";
            Nationalities[34] = "Hong Konger";
            Nationalities[35] = "Hungarian";
            Nationalities[36] = "Icelander";
            Nationalities[37] = "Indian";
            Nationalities[38] = "Indonesian";
            Nationalities[39] = "Irish";
            Nationalities[40] = "Israeli";
            Nationalities[41] = "Italian";
            Nationalities[42] = "Jamaican";
            Nationalities[43] = "Japanese";
            Nationalities[44] = "Jordanian";
            Nationalities[45] = "Kuwaiti";
            Nationalities[46] = "Latvian";
            Nationalities[47] = "Lebanese";
            Nationalities[48] = "Lithuanian";
            Nationalities[49] = "Luxembourger";
            Nationalities[50] = "Malaysian";
            Nationalities[51] = "Maltese";
            Nationalities[52] = "Mexican";
            Nationalities[53] = "Monegasque";
            Nationalities[54] = "New Zealander";
            Nationalities[55] = "Nicaraguan";
            Nationalities[56] = "Northern Irish";
            Nationalities[57] = "Norwegian";
            Nationalities[58] = "Omani";
            Nationalities[59] = "Pakistani";
            Nationalities[60] = "Panamanian";
            Nationalities[61] = "Paraguayan";
            Nationalities[62] = "Peruvian";
            Nationalities[63] = "Polish";
            Nationalities[64] = "Portuguese";
            Nationalities[65] = "Qatari";
            Nationalities[66] = "Romanian";
            Nationalities[67] = "Russian";
            Nationalities[68] = "Salvadoran";
            Nationalities[69] = "Saudi";
            Nationalities[70] = "Scottish";
            Nationalities[71] = "Serbian";
            Nationalities[72] = "Singaporean";
            Nationalities[73] = "Slovakian";
            Nationalities[74] = "Slovenian";
            Nationalities[75] = "South Korean";
            Nationalities[76] = "South African";
            Nationalities[77] = "Spanish";
            Nationalities[78] = "Swedish";
            Nationalities[79] = "Swiss";
            Nationalities[80] = "Thai";
            Nationalities[81] = "Turkish";
            Nationalities[82] = "Uruguayan";
            Nationalities[83] = "Ukrainian";
            Nationalities[84] = "Venezuelan";
            Nationalities[85] = "Barbadian";
            Nationalities[86] = "Welsh";
            Nationalities[87] = "Vietnamese";

            // The compound byte of the status packet indexes this table directly; indexes 0 to 6
            // are left null.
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

            // Indexes 0 to 6 get the same value as index 9.
            for (int i = 0; i < 7; i++)
                TireCol[i] = new Col16Bit(255, 53);

            TireCol[7] = new Col16Bit(15, 0);
            TireCol[8] = new Col16Bit(58, 191);
            TireCol[9] = new Col16Bit(255, 53);
            TireCol[10] = new Col16Bit(58, 191);
            TireCol[11] = new Col16Bit(249, 0);
            TireCol[12] = new Col16Bit(249, 0);
            TireCol[13] = new Col16Bit(255, 0);
            TireCol[14] = new Col16Bit(251, 160);
            TireCol[15] = new Col16Bit(58, 191);
            TireCol[16] = new Col16Bit(249, 0);
            TireCol[17] = new Col16Bit(249, 0);
            TireCol[18] = new Col16Bit(249, 0);
            TireCol[19] = new Col16Bit(255, 0);
            TireCol[20] = new Col16Bit(255, 53);
            TireCol[21] = new Col16Bit(255, 0);
            #endregion

            // Runs before the loop so that revPercentLED holds a default table, the ok flags start
            // false and GlobalSimData is prepared before the first packet is decoded.
            Reset_All_Data();

            // Starts true, drops to false once a packet has been processed, and goes back to true
            // after more than two seconds without data.
            bool notreceivedLongenought = true;
            int lastreceivedTime = System.Environment.TickCount;
            // SimRunning is checked once per loop pass, so the loop ends at the first check after
            // the game process has gone.
            while (SimConnect.SimRunning(ProcessNames, simID))
            {
                simTickUtil.NewTickSleep();
                try
                {
                    // Null means no data is waiting. A non-null list may hold several packets that
                    // queued up since the last pass.
                    List<Byte[]> packetStack = Receive.GetData();

                    if (packetStack == null)
                    {
                        //No UDP datapackage has been received for two seconds.
                        if (!notreceivedLongenought && ((lastreceivedTime + 2 * 1000) < System.Environment.TickCount))
                        {
                            notreceivedLongenought = true;
                        }

                        // Sleeps briefly when no data is waiting, so an idle loop does not spin at
                        // full speed.
                        System.Threading.Thread.Sleep(1);
                        continue;
                    }

                    // Each packet is processed on its own, and the receive timestamp is refreshed
                    // after every packet.
                    foreach (var pac in packetStack)
                    {
                        ProcessPacket(pac);
                        lastreceivedTime = System.Environment.TickCount;
                        notreceivedLongenought = false;
                    }
                }
                catch (Exception ex)
                {
                    // Any exception in this pass is recorded and the loop carries on with the next
                    // pass, so one bad batch does not stop the reader.
                    GlobalSimData.AddException(ex);
                }
            }
        }

        /// <summary>
        /// Maps the formula byte of the session packet to a car class string. Bytes 0, 3 and 8 give
        /// the same class, as do 2 and 7; any byte above 8 gives "Unknown". The result names the
        /// car class in CarTrackSessionChange and SetCarClassName.
        /// </summary>
        string GetCarClass(byte formulaID)
        {
            switch (formulaID)
            {
                case 0:
                    return "F1 Modern";
                case 1:
                    return "F1 Classic";
                case 2:
                    return "F2 2022";
                case 3:
                    return "F1 Modern";
                case 4:
                    return "Beta";
                case 5:
                    return "Supercars";
                case 6:
                    return "Esports";
                case 7:
                    return "F2 2022";
                case 8:
                    return "F1 Modern";
                default:
                    return "Unknown";
            }
        }
        /// <summary>
        /// Relies on the declared order of SessionType23: values below Q1 count as practice, values
        /// from Q1 up to before Race as qualifying, and Race through R3 as race. TT is tested only
        /// after the race range, and any other value, including ones that sort after R3, yields
        /// "Unknown".
        /// </summary>
        string GetSession(SessionType23 m_sessionType)
        {
            string ret;
            if (m_sessionType == SessionType23.Unknown)
                ret = "Unknown";
            else if (m_sessionType < SessionType23.Q1)
                ret = "Practice";
            else if (m_sessionType < SessionType23.Race)
                ret = "Qualy";
            else if (m_sessionType <= SessionType23.R3)
                ret = "Race";
            else if (m_sessionType == SessionType23.TT)
                ret = "TimeTrial";
            else
                ret = "Unknown";
            return ret;
        }

        /// <summary>
        /// Only a network-game byte of exactly 1 gives "Online"; 0 and every other value give
        /// "Offline".
        /// </summary>
        string GetSubFolder(byte m_networkGame)
        {
            string ret = "Offline";
            if (m_networkGame == 1)
            {
                ret = "Online";
            }
            return ret;
        }

        /// <summary>
        /// With clearPacketdata true, it also discards every stored packet, clears the ok flags and
        /// clears the shared store; this runs on a new session UID and on a changed session type.
        /// With false, the stored packets and flags survive and only lap, sector, rev and
        /// change-detection bookkeeping starts over.
        /// </summary>
        public void Reset_All_Data(bool clearPacketdata = true)
        {
            CoordinateSystem.SetCarDimensions(2, 4.4f);
            // Clearing these makes the next session packet schedule SetLapDurationString again
            // after drivers are re-registered.
            isDriversAdded = false;
            setLaps = false;
            // Team -1 with formula 0 falls through to the default table, so the rev table is valid
            // before any participants packet arrives. Clearing isRevBytesSet lets the next
            // participants packet pick the table that fits the player's team.
            SetRevArray(-1, 0);
            isRevBytesSet = false;
            started = false;
            flashback = false;
            OSP = false;
            OSPCount = 0;

            // Zeroed trackers make the next header count as the first one, so a reset can never
            // trigger a second reset or a false flashback.
            OldsessionUID = 0;
            OldSessionTime = 0;
            OldFrameIdentifier = 0;
            // Null arrays make AddDriver allocate fresh ones. Until it does,
            // ProcessPacketSessionHistory returns without doing anything.
            lapHistoryReceived = null;
            emptyLapsAdded = null;
            lastValues = null;
            ERSDeployMode = -1;

            if (clearPacketdata)
            {
                packetMotionDataNew = new PacketMotionData23();
                okMotionData = false;

                packetSessionDataNew = new PacketSessionData23();
                okSessionData = false;
                // With okLastSessionData false, the next session packet reruns the car, track and
                // session setup in ProcessPacketSessionDataNew.
                okLastSessionData = false;

                packetLapDataNew = new PacketLapData23();
                okLapData = false;

                packetParticipantDataNew = new PacketParticipantsData23();

                packetCarSetupDataNew = new PacketCarSetupData23();
                okCarSetups = false;

                packetCarTelemetryDataNew = new PacketCarTelemetryData23();
                okTelemData = false;

                packetCarStatusDataNew = new PacketCarStatusData23();
                okStatusData = false;

                packetFinalClassificationDataNew = new PacketFinalClassificationData23();

                packetLobbyInfoDataNew = new PacketLobbyInfoData23();

                packetCarDamageDataNew = new PacketCarDamageData23();
                okDamageData = false;

                packetSessionHistoryDataNew = new PacketSessionHistoryData23();

                packetTyreSetsData = new PacketTyreSetsData23();

                lastPacketSessionDataNew = new PacketSessionData23();


                GlobalSimData.Clear(3, true);
                GlobalSimData.SetOriginalFuelUnit(Unit_Fuel.Kilo, 0.75f);
            }
        }


        void ProcessPacket(byte[] receiveBytes)
        {
            // A null buffer is ignored. Exceptions while parsing are caught below and recorded, so
            // a malformed packet is dropped without stopping the loop.
            if (receiveBytes == null)
                return;

            try
            {
                // Every packet starts with the common header, so it is decoded first to learn the
                // format, packet type, session and player index.
                header = ByteCaster.GetStructure<PacketHeader23>(receiveBytes);
                // Packets whose format field is not 2023 are dropped before any state changes.
                if (header.m_packetFormat != 2023) return; //If packet format is wrong packet is trashed.


                // Events are handled here and return early, so they never update the session,
                // frame or time trackers and never cause an OnSimDataUpdated call.
                if (header.m_packetId == PacketType23.Event)
                {
                    EventDataNew eventData = F12023UDPFormat.ToEventDataNew(ByteCaster.GetStructure<EventData23>(receiveBytes));
                    // A flashback event only raises the flag; the rollback itself happens in the
                    // next complete frame of ProcessPackageEveryFrame.
                    if (eventData.eventType == F12023UDPFormat.EventDataDetails.EventTypeEnum.Flashback)
                    {
                        var flash = (F12021UDPFormat.EventDataDetails.Flashback)eventData.m_eventObject;
                        flashback = true;
                    }
                    else if (eventData.eventType == F12023UDPFormat.EventDataDetails.EventTypeEnum.LightsOut)
                    {
                        // Lights out starts the race clock only when session data is present, the
                        // session is Race, R2 or R3, and the lap-data path has not already started
                        // it.
                        if (okSessionData)
                            if ((packetSessionDataNew.m_sessionType == SessionType23.Race ||
                                packetSessionDataNew.m_sessionType == SessionType23.R2 ||
                                packetSessionDataNew.m_sessionType == SessionType23.R3) &&
                                !started)
                                GlobalSimData.RaceStart();

                    }
                    return;

                }

                // A nonzero UID that differs from the stored one means a new session, so
                // everything is reset, including the stored packets. A UID of zero is ignored.
                if (header.m_sessionUID != 0)
                {
                    if (OldsessionUID != 0 && OldsessionUID != header.m_sessionUID)
                    {
                        Reset_All_Data(true);
                    }
                    OldsessionUID = header.m_sessionUID;
                }
                if (header.m_frameIdentifier != 0)
                {
                    // A lower frame identifier than before means the game rewound, for example
                    // stored 5000 followed by 4800, which marks a flashback.
                    if (OldFrameIdentifier != 0 && OldFrameIdentifier > header.m_frameIdentifier)
                    {
                        flashback = true;
                    }
                    OldFrameIdentifier = header.m_frameIdentifier;
                }
                if (header.m_sessionTime != 0)
                {
                    // Session time is checked the same way as the frame identifier; either one
                    // going backwards is enough to raise the flashback flag.
                    if (OldSessionTime != 0 && OldSessionTime > header.m_sessionTime)
                    {
                        flashback = true;
                    }
                    OldSessionTime = header.m_sessionTime;
                }

                switch (header.m_packetId)
                {
                    case PacketType23.Motion:
                        packetMotionDataNew = ByteCaster.GetStructure<PacketMotionData23>(receiveBytes);
                        okMotionData = true;
                        break;
                    case PacketType23.Session:
                        // If the session type differs from the last session packet, the full reset
                        // below wipes packetSessionDataNew and okSessionData. The packet is
                        // therefore decoded again and the flag restored, so the new session is
                        // processed right away.
                        packetSessionDataNew = ByteCaster.GetStructure<PacketSessionData23>(receiveBytes);
                        okSessionData = true;
                        if (okLastSessionData)
                        {
                            if (packetSessionDataNew.m_sessionType != lastPacketSessionDataNew.m_sessionType)
                            {
                                Reset_All_Data(true);
                                packetSessionDataNew = ByteCaster.GetStructure<PacketSessionData23>(receiveBytes);
                                okSessionData = true;
                            }
                        }
                        // Recorded on every session packet, whether or not the type changed.
                        OldSessionType = packetSessionDataNew.m_sessionType;
                        ProcessPacketSessionDataNew();
                        break;
                    case PacketType23.Lap_Data:
                        //The most important package has been received.
                        packetLapDataNew = ByteCaster.GetStructure<PacketLapData23>(receiveBytes);
                        okLapData = true;

                        ProcessPackageEveryFrame();

                        okLapData = true;
                        break;
                    case PacketType23.Event:
                        return;
                    case PacketType23.Participants:
                        // Participant data only updates names, cars and the rev table. No ok flag
                        // is kept for it, so readers see the empty struct until the first packet
                        // arrives.
                        packetParticipantDataNew = ByteCaster.GetStructure<PacketParticipantsData23>(receiveBytes);
                        ProcessPackageParticipantsEveryFiveSeconds();
                        break;
                    case PacketType23.Car_Setups:
                        packetCarSetupDataNew = ByteCaster.GetStructure<PacketCarSetupData23>(receiveBytes);
                        okCarSetups = true;
                        ProcessPacketCarSetupDataNew();
                        break;
                    case PacketType23.Car_Telemetry:
                        packetCarTelemetryDataNew = ByteCaster.GetStructure<PacketCarTelemetryData23>(receiveBytes);
                        okTelemData = true;
                        ProcessPackageEveryFrame();
                        break;
                    case PacketType23.Car_Status:
                        packetCarStatusDataNew = ByteCaster.GetStructure<PacketCarStatusData23>(receiveBytes);
                        okStatusData = true;
                        ProcessPackageEveryFrame();
                        break;
                    case PacketType23.Final_Classification:
                        packetFinalClassificationDataNew = ByteCaster.GetStructure<PacketFinalClassificationData23>(receiveBytes);
                        ProcessPackageFinalClassification();
                        break;
                    case PacketType23.Lobby_Info:
                        packetLobbyInfoDataNew = ByteCaster.GetStructure<PacketLobbyInfoData23>(receiveBytes);
                        ProcessPackageInLobbyTwicePerSecond();
                        break;
                    case PacketType23.Car_Damage:
                        // The damage handler checks okDamageData, so the flag is set before the
                        // call.
                        packetCarDamageDataNew = ByteCaster.GetStructure<PacketCarDamageData23>(receiveBytes);
                        okDamageData = true;
                        ProcessPacketCarDamageDataNew();
                        break;
                    case PacketType23.Session_History:
                        packetSessionHistoryDataNew = ByteCaster.GetStructure<PacketSessionHistoryData23>(receiveBytes);
                        ProcessPacketSessionHistory();
                        break;
                    case PacketType23.TyreSets:
                        packetTyreSetsData = ByteCaster.GetStructure<PacketTyreSetsData23>(receiveBytes);
                        ProcessPacketTyreSetsData();
                        break;
                    case PacketType23.MotionEx:
                        packetMotionExData = ByteCaster.GetStructure<PacketMotionExData23>(receiveBytes);
                        ProcessPackageExMotionData();
                        break;
                }

                // The steps after the switch need session data of a known type and a status
                // packet. The player index is checked against the status array length because the
                // frame step indexes that array with it.
                if (!okSessionData) return;
                if (packetSessionDataNew.m_sessionType == SessionType23.Unknown) return;
                if (!okStatusData) return;

                if (header.m_playerCarIndex >= packetCarStatusDataNew.m_carStatusData.Length) return;


                // A change of session type, track or formula compared with the last session packet
                // clears the flashback flag and does a soft reset that keeps the stored packets.
                if (okLastSessionData)
                {
                    if (
                        packetSessionDataNew.m_sessionType != lastPacketSessionDataNew.m_sessionType ||
                        packetSessionDataNew.m_trackId != lastPacketSessionDataNew.m_trackId ||
                        packetSessionDataNew.m_formula != lastPacketSessionDataNew.m_formula
                        )
                    {
                        flashback = false;
                        Reset_All_Data(false);
                    }
                }

                // Publishes once per packet when any handler marked the data as changed; the flag
                // is then cleared for the next packet.
                if (refreshLCD)
                {
                    GlobalSimData.OnSimDataUpdated();
                }

                refreshLCD = false;
            }
            catch (Exception ex)
            {
                GlobalSimData.AddException(ex);
            }

        }

        /// <summary>
        /// Called after lap, telemetry and status packets. AddDriver runs as soon as session and
        /// lap data exist. The rest runs only when all three packets carry the same frame
        /// identifier, so values from one game frame are combined: lap 1200, telemetry 1200, status
        /// 1199 waits until status 1200 arrives.
        /// </summary>
        void ProcessPackageEveryFrame()
        {
            if (!okSessionData) return; //One must first receive PacketSessionData
            if (packetSessionDataNew.m_sessionType == SessionType23.Unknown) return;
            if (!okLapData) return;
            AddDriver();
            if (!okTelemData) return;
            if (!okStatusData) return;

            if (packetLapDataNew.m_header.m_frameIdentifier == packetCarTelemetryDataNew.m_header.m_frameIdentifier &&
                packetLapDataNew.m_header.m_frameIdentifier == packetCarStatusDataNew.m_header.m_frameIdentifier)
            {
                // Elapsed session time comes from the lap packet's header.
                var cTime = new CustomTimes(packetLapDataNew.m_header.m_sessionTime, false, 1);
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Elapsedtime, cTime);

                // The safety-car delta of the player car is published, and its colour is taken
                // from GlobalSimData.GetSafetyCarDeltaColor.
                var sdelta = (new CustomTimes(packetLapDataNew.m_lapData[packetLapDataNew.m_header.m_playerCarIndex].m_safetyCarDelta, false, 3, true));
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.SC_Dlta, sdelta);
                GlobalSimData.AddorUpdate_ColorDictionary(KeyShort.SC_Dlta, GlobalSimData.GetSafetyCarDeltaColor(sdelta));

                // Each FIA flag boolean is true only for its own code: 1 green, 2 blue, 3 yellow,
                // 5 white, 6 chequered, 7 double yellow, 8 black. A code of 3 sets only
                // YellowFlag; a code of 0 or 4 sets all seven to false.
                switch (packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_vehicleFiaFlags)
                {
                    case 8: //Black
                        GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlackFlag, true);
                        break;
                    default:
                        GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlackFlag, false);
                        break;
                }
                switch (packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_vehicleFiaFlags)
                {
                    case 2: //Blue
                        GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlueFlag, true);
                        break;
                    default:
                        GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlueFlag, false);
                        break;
                }
                switch (packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_vehicleFiaFlags)
                {
                    case 6: //Chequered
                        GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.ChequeredFlag, true);
                        break;
                    default:
                        GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.ChequeredFlag, false);
                        break;
                }
                switch (packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_vehicleFiaFlags)
                {
                    case 7: //Double yellow
                        GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.DoubleYellow, true);
                        break;
                    default:
                        GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.DoubleYellow, false);
                        break;
                }
                switch (packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_vehicleFiaFlags)
                {
                    case 1: //Green
                        GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.GreenFlag, true);
                        break;
                    default:
                        GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.GreenFlag, false);
                        break;
                }
                switch (packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_vehicleFiaFlags)
                {
                    case 5: //White
                        GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.WhiteFlag, true);
                        break;
                    default:
                        GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.WhiteFlag, false);
                        break;
                }
                switch (packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_vehicleFiaFlags)
                {
                    case 3: //Yellow
                        GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.YellowFlag, true);
                        break;
                    default:
                        GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.YellowFlag, false);
                        break;
                }
                // Status 1 and 2 turn on exactly one of SafetyCar and VSC; any other value turns
                // both off.
                switch (packetSessionDataNew.m_safetyCarStatus)
                {
                    case 1: //Safety car
                        GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.SafetyCar, true);
                        GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.VSC, false);
                        break;
                    case 2: //Virtual safety car
                        GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.SafetyCar, false);
                        GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.VSC, true);
                        break;
                    default:
                        GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.SafetyCar, false);
                        GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.VSC, false);
                        break;
                }

                /*
                 * m_safetyCarStatus:
                 * 0 = (no safety car)
                 * 1 = (full safety car)
                 * 2 = (virtual safety car)
                 */

                 

                if (GlobalSimData.GetMaxGear() != packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_maxGears - 1)
                {
                    // The packet's gear count is reduced by one before it is stored, so 8 gears
                    // become a maximum gear of 7. It is written only when it differs from the
                    // stored value.
                    GlobalSimData.SetMaxGear(packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_maxGears - 1);
                }

                if (GlobalSimData.GetMaxRPM() != packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_maxRPM)
                {
                    // Written only when the packet value differs from the stored maximum RPM.
                    GlobalSimData.SetMaxRPM(packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_maxRPM);
                }

                // Any nonzero pit limiter byte lights the pit limiter LED.
                GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.PitLimiter, Convert.ToBoolean(packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_pitLimiterStatus));

                // DRS values are published only for formula bytes 0, 2, 3 and 8. Convert.ToBoolean
                // turns any nonzero activation distance into "next zone" on, so a distance of 150
                // lights it and 0 does not.
                if (packetSessionDataNew.m_formula == 0
                    || packetSessionDataNew.m_formula == 2
                    || packetSessionDataNew.m_formula == 3
                    || packetSessionDataNew.m_formula == 8
                    )
                {
                    GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.DRS_NextZone, Convert.ToBoolean(packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_drsActivationDistance));
                    GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.DRS_Allowed, Convert.ToBoolean(packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_drsAllowed));
                    GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.DRS_Active, Convert.ToBoolean(packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_drs));

                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.DrsAllowed, Convert.ToBoolean(packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_drsAllowed));
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.DRS, Convert.ToBoolean(packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_drs));

                }

                // Cached values are compared so that change events fire only on a real change. A
                // brake bias change raises its event only when neither the old nor the new value
                // is zero: 56 to 57 notifies, while 0 to 56 only updates the shown value.
                if (lastValues is not null)
                {
                    if (lastValues.ABS != packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_antiLockBrakes)
                    {
                        lastValues.ABS = packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_antiLockBrakes;
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.ABS, new CustomInt(lastValues.ABS));
                        GlobalSimData.ABSChange();
                    }
                    if (lastValues.BBias != packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_frontBrakeBias)
                    {
                        byte tempLastValues = lastValues.BBias;
                        lastValues.BBias = packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_frontBrakeBias;
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.BBias, new CustomInt(lastValues.BBias));
                        if (tempLastValues != 0 && lastValues.BBias != 0) GlobalSimData.BrakeBiasChange();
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
                    // First frame after a reset: the cache is seeded and all four values are
                    // published without change events.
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

                // Battery and ERS values are published only for formula bytes 0, 3 and 8. The
                // battery fraction is the store divided by 4,000,000, so 2,000,000 gives 0.5,
                // shown as 50 with the bars at 0.5.
                if (packetSessionDataNew.m_formula == 3 || packetSessionDataNew.m_formula == 0 || packetSessionDataNew.m_formula == 8)
                {
                    /*
                    Battery level
                    */
                    double batTemp = packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_ersStoreEnergy / 4000000d;
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Bat_Lvl, new CustomDouble(batTemp * 100, false, 2));
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Bat_Lvl_Bar, batTemp);
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Kers_Bar, batTemp);

                    // Used this lap is m_ersDeployedThisLap divided by 10,000, and left is 400
                    // minus that. For example 1,000,000 gives 100 used and 300 left, with bars of
                    // 0.25 used and 0.75 left.
                    CustomDouble lapUsed = new CustomDouble((double)packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_ersDeployedThisLap / 10000, false, 2);
                    CustomDouble lapLeft = new CustomDouble(400 - lapUsed.val, false, 2);
                    double barLapLeft = lapLeft.val / 400;
                    double barLapUsed = 1 - barLapLeft;

                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Kers, new CustomInt(Convert.ToInt32(lapLeft.val)));

                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_LapUsed, lapUsed);
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_LapLeft, lapLeft);
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_LapUsed_Bar, barLapUsed);
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_LapLeft_Bar, barLapLeft);
                    // The mode is shown plus one, so raw mode 0 appears as 1. Only a change after
                    // the first seeded value raises ERSDeployModeChange.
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

                // Starts as the player's current lap minus one; the driver loop may raise it for
                // the player car before it goes to UpdateFuel.
                int lapcountLessOne = packetLapDataNew.m_lapData[packetLapDataNew.m_header.m_playerCarIndex].m_currentLapNum - 1;
                // Proximity LEDs are forced off in time trial, in one-shot qualifying, and when
                // the player is in a pit state with speed 0 or less. Otherwise CarLeftRightTestNew
                // decides.
                if (
                    packetSessionDataNew.m_sessionType == SessionType23.TT ||
                    packetSessionDataNew.m_sessionType == SessionType23.OneShotQ
                    ||
                    (packetLapDataNew.m_lapData[packetLapDataNew.m_header.m_playerCarIndex].m_pitStatus > 0 &&
                    packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_speed <= 0))
                {
                    GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.Car_Left, false);
                    GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.Car_Right, false);
                }
                else
                {
                    CarLeftRightTestNew();
                }

                // Rebuilt each frame and left null unless some car reports a final result status.
                // fin records whether anything changed that needs positions and gaps recomputed.
                absolutPosDict = null;
                bool fin = false;

                // Only cars already registered by AddDriver are walked. Cars with result status
                // below 2 are skipped entirely.
                foreach (int carIdx in GlobalSimData.GetDriverIDs())
                {
                    if (packetLapDataNew.m_lapData[carIdx].m_resultStatus >= 2)
                    {    
                        int driversLapLessOneCarIdx = GlobalSimData.GetDriversLapCount(carIdx);
                        float trackPosIn;
                        // Completed laps are estimated from total distance over track length, with
                        // a negative total first shifted by one lap. On a 5,400 track, 10,800
                        // gives 2.0, so 2 laps; -200 gives 5,200 / 5,400 = 0.96, so 0 laps.
                        if (packetLapDataNew.m_lapData[carIdx].m_totalDistance < 0)
                        {
                            trackPosIn = (packetLapDataNew.m_lapData[carIdx].m_totalDistance + packetSessionDataNew.m_trackLength) / packetSessionDataNew.m_trackLength;
                        }
                        else
                        {
                            trackPosIn = packetLapDataNew.m_lapData[carIdx].m_totalDistance / packetSessionDataNew.m_trackLength;
                        }



                        int driversLapLessDistTrack = (int)trackPosIn;
                        float lapdist = packetLapDataNew.m_lapData[carIdx].m_lapDistance;
                        // Stored sectors are 1-based while the packet sector is 0-based. A
                        // negative lap distance, before the line, is wrapped by adding the track
                        // length: -50 on 5,400 becomes 5,350, giving a track position of about
                        // 0.99.
                        int sector = packetLapDataNew.m_lapData[carIdx].m_sector + 1;
                        if (packetLapDataNew.m_lapData[carIdx].m_lapDistance < 0)
                            lapdist = (packetSessionDataNew.m_trackLength + packetLapDataNew.m_lapData[carIdx].m_lapDistance);

                        float trackPos = lapdist / packetSessionDataNew.m_trackLength;



                        // For the player car, the fuel lap count becomes the largest of the
                        // distance estimate, the stored lap count minus one and the packet lap
                        // minus one. Distance 4, stored 6 and packet lap 5 give 5.
                        if (carIdx == packetLapDataNew.m_header.m_playerCarIndex)
                        {
                            int lapLessOne = Math.Max(driversLapLessDistTrack, driversLapLessOneCarIdx - 1);
                            int playerLapData = Math.Max(driversLapLessDistTrack, packetLapDataNew.m_lapData[carIdx].m_currentLapNum - 1);
                            lapcountLessOne = Math.Max(lapLessOne, playerLapData);
                        }

                        byte resultStatus = packetLapDataNew.m_lapData[carIdx].m_resultStatus;
                        // Status 3 becomes "Fin", 5 "DSQ", and 4 or any other value above 2 "DNF".
                        // The state is set only once per car, but the car's position is recorded
                        // every frame.
                        if (resultStatus > 2) //Status is 3 finished, 4 didn't finish, 5 disqualified.
                        {
                            if (absolutPosDict is null)
                                absolutPosDict = new Dictionary<int, int>();

                            if (!GlobalSimData.GetDriversFinishedState(carIdx))
                            {
                                fin = true;
                                string finState;

                                if (resultStatus == 3)
                                    finState = "Fin";
                                else if (resultStatus == 5)
                                    finState = "DSQ";
                                else
                                    finState = "DNF";//4;

                                GlobalSimData.SetDriversFinishedState(carIdx, finState);
                            }

                            absolutPosDict.Add(carIdx, packetLapDataNew.m_lapData[carIdx].m_carPosition);
                        }
                        else
                        {
                            // Penalties arrive in seconds and are stored in milliseconds; a value
                            // of 5 becomes 5,000 and is written only when the stored total
                            // differs.
                            if (packetLapDataNew.m_lapData[carIdx].m_penalties > 0)
                            {
                                CustomTimes pp = GlobalSimData.GetDriverTimePenaltiesList(carIdx);
                                if (pp.totalTimeInMS != (packetLapDataNew.m_lapData[carIdx].m_penalties * 1000))
                                {
                                    GlobalSimData.SetDriverTimePenalty(carIdx, new CustomTimes(packetLapDataNew.m_lapData[carIdx].m_penalties * 1000, false, 0));
                                }
                            }

                            // When the stored lap count is not ahead of the distance-based count,
                            // the car has crossed the line and its lap is not stored yet. The lap
                            // is added only in sector 1 within 1,000 of the line, with a last lap
                            // time present. In any other case the rest of this car's processing is
                            // skipped for the frame.
                            if (driversLapLessOneCarIdx < driversLapLessDistTrack + 1)
                            {
                                if (sector != 1)
                                    continue;

                                // Example: stored 3 and total distance 3.02 laps give 3 < 4, so
                                // last lap time 91,234 ms is added as lap 3 with LapTimeConfirmed.
                                if (packetLapDataNew.m_lapData[carIdx].m_lastLapTimeInMS > 0 &&
                                    packetLapDataNew.m_lapData[carIdx].m_resultStatus == 2 &&
                                    packetLapDataNew.m_lapData[carIdx].m_sector == 0 &&
                                    packetLapDataNew.m_lapData[carIdx].m_lapDistance <= 1000 &&
                                    packetLapDataNew.m_lapData[carIdx].m_lapDistance >= 0)
                                {
                                    fin = true;
                                    CustomTimes lapTime = new CustomTimes(packetLapDataNew.m_lapData[carIdx].m_lastLapTimeInMS, false, 3);
                                    GlobalSimData.AddLap(carIdx, lapTime, driversLapLessDistTrack, Confirmed.LapTimeConfirmed);
                                }
                                else
                                {
                                    continue;
                                }
                            }
                            else if (driversLapLessOneCarIdx != driversLapLessDistTrack + 1 && flashback)
                            {
                                //when player has not yet completed lap and flashback is activated, we need to remove lap from driver data.
                                fin = true;
                                if (okLastLapData && packetLapDataNew.m_lapData[carIdx].m_sector > lastPacketLapDataNew.m_lapData[carIdx].m_sector)
                                {
                                    // A driver status of 3 keeps the laps and removes only a
                                    // sector. Otherwise laps from the stored count minus one
                                    // onwards are removed, and lapHistoryReceived is lowered so
                                    // that ProcessPacketSessionHistory imports those laps again.
                                    if (packetLapDataNew.m_lapData[carIdx].m_driverStatus != 3) //Don't remove in Pit box
                                    {
                                        GlobalSimData.RemoveLaps(carIdx, driversLapLessOneCarIdx - 1, packetLapDataNew.m_lapData[carIdx].m_sector + 1, true);
                                        if (lapHistoryReceived[carIdx] > driversLapLessOneCarIdx - 1)
                                            lapHistoryReceived[carIdx] = driversLapLessOneCarIdx - 1;
                                    }
                                    else // In Garage
                                    {
                                        GlobalSimData.RemoveSector(carIdx, 1, 0);
                                    }

                                }
                            }

                            // A mismatch between the stored sector and the packet sector plus one
                            // means the car changed sector in this frame.
                            int driversSectorCarIdx = GlobalSimData.GetDriversInSector(carIdx);
                            if (driversSectorCarIdx != (packetLapDataNew.m_lapData[carIdx].m_sector + 1))
                            {
                                fin = true;

                                // During a flashback, sectors are removed from the lower of the
                                // previous and current sector, so a rewind across a sector line
                                // drops every sector recorded after that point.
                                if (flashback)
                                {
                                    int tmpSector;
                                    if (okLastLapData)
                                        tmpSector = Math.Min(lastPacketLapDataNew.m_lapData[carIdx].m_sector + 1, packetLapDataNew.m_lapData[carIdx].m_sector + 1);
                                    else
                                        tmpSector = packetLapDataNew.m_lapData[carIdx].m_sector + 1;

                                    GlobalSimData.RemoveSector(carIdx, tmpSector, 0);
                                }

                                else
                                {
                                    // Sector times are milliseconds plus minutes times 60,000, so
                                    // 25,300 ms and 1 minute give 85,300. Packet sector 0 records
                                    // nothing. Sector 1 records sector 1. Sector 2 records sector
                                    // 2, and first fills sector 1 if the car jumped straight from
                                    // sector 1 or sector 1 has no time yet.
                                    int pSector = packetLapDataNew.m_lapData[carIdx].m_sector;
                                    if (pSector > 0)
                                    {
                                        CustomTimes sectorTime;
                                        if (pSector == 1)
                                            sectorTime = new CustomTimes(packetLapDataNew.m_lapData[carIdx].m_sector1TimeInMS + packetLapDataNew.m_lapData[carIdx].m_sector1TimeMinutes * 60000, Convert.ToBoolean(packetLapDataNew.m_lapData[carIdx].m_currentLapInvalid), 3);
                                        else
                                        {
                                            if (driversSectorCarIdx == 1)
                                            {
                                                sectorTime = new CustomTimes(packetLapDataNew.m_lapData[carIdx].m_sector1TimeInMS + packetLapDataNew.m_lapData[carIdx].m_sector1TimeMinutes * 60000, Convert.ToBoolean(packetLapDataNew.m_lapData[carIdx].m_currentLapInvalid), 3);
                                                GlobalSimData.AddCurrentSector(carIdx, sectorTime, 1, true);
                                            }
                                            else if (GlobalSimData.GetSectortime(carIdx, 0, 1).totalTimeInMS <= 0)
                                            {
                                                sectorTime = new CustomTimes(packetLapDataNew.m_lapData[carIdx].m_sector1TimeInMS + packetLapDataNew.m_lapData[carIdx].m_sector1TimeMinutes * 60000, Convert.ToBoolean(packetLapDataNew.m_lapData[carIdx].m_currentLapInvalid), 3);
                                                GlobalSimData.AddCurrentSector(carIdx, sectorTime, 1);
                                            }
                                            sectorTime = new CustomTimes(packetLapDataNew.m_lapData[carIdx].m_sector2TimeInMS + packetLapDataNew.m_lapData[carIdx].m_sector2TimeMinutes * 60000, Convert.ToBoolean(packetLapDataNew.m_lapData[carIdx].m_currentLapInvalid), 3);
                                        }
                                        GlobalSimData.AddCurrentSector(carIdx, sectorTime, pSector, true);
                                    }

                                }
                            }

                            // In Race, R2 or R3, the first car seen with a running lap time starts
                            // the race clock; started keeps this from firing again.
                            if (!started && packetLapDataNew.m_lapData[carIdx].m_currentLapTimeInMS > 0 && (packetSessionDataNew.m_sessionType == SessionType23.Race || packetSessionDataNew.m_sessionType == SessionType23.R2 || packetSessionDataNew.m_sessionType == SessionType23.R3))
                            {
                                GlobalSimData.RaceStart();
                                started = true;
                            }
                            // UpdateCurrentLapTime returning true marks a change that needs
                            // positions and gaps recomputed.
                            if (GlobalSimData.UpdateCurrentLapTime(carIdx, new CustomTimes(packetLapDataNew.m_lapData[carIdx].m_currentLapTimeInMS, Convert.ToBoolean(packetLapDataNew.m_lapData[carIdx].m_currentLapInvalid), 1), packetLapDataNew.m_lapData[carIdx].m_sector + 1, trackPos, (PitState)packetLapDataNew.m_lapData[carIdx].m_pitStatus))
                            {
                                fin = true;
                            }

                        }

                    }
                }


                // Positions and gaps are recomputed when fewer positions are known than active
                // cars, or when this frame changed a lap, sector or result. Race sessions use the
                // result positions gathered above; other sessions use the qualifying method.
                if (GlobalSimData.GetPosCount() < packetParticipantDataNew.m_numActiveCars || fin)
                {
                    if (packetSessionDataNew.m_sessionType == SessionType23.Race || packetSessionDataNew.m_sessionType == SessionType23.R2 || packetSessionDataNew.m_sessionType == SessionType23.R3)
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
                

                // Fuel uses the adjusted player lap count plus the fraction of the current lap.
                // The flashback flag is passed along, so fuel history can follow a rewind.
                GlobalSimData.UpdateFuel(packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_fuelInTank,
                packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_fuelCapacity,
                lapcountLessOne, (double)packetLapDataNew.m_lapData[packetLapDataNew.m_header.m_playerCarIndex].m_lapDistance / packetSessionDataNew.m_trackLength, true, flashback);

                GlobalSimData.UpdateSpeedKPH(packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_speed);
                GlobalSimData.UpdateRPM(packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_engineRPM, true);
                
                // A rev percent above the top threshold switches OSP on and publishes 1. With the
                // default table the top threshold is 94, so 95 switches it on.
                if (revPercentLED[15] < packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_revLightsPercent)
                {
                    OSPCount = 0;
                    if (!OSP)
                    {
                        OSP = true;
                        GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.OSP, OSP);
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.OrigRevPercent, new CustomDouble(1, false, 0));
                    }
                }
                else if (packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_revLightsPercent == 0)
                {
                    if (OSP)
                    {
                        OSPCount++;
                        if (OSPCount > 4)
                        {
                            OSP = false;
                            GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.OSP, OSP);

                            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.OrigRevPercent, new CustomDouble(0, false, 0));
                        }
                    }
                    else
                    {
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.OrigRevPercent, new CustomDouble(0, false, 0));
                    }
                }
                else
                {
                    // Otherwise the scan from the top finds the highest threshold below the
                    // current percent, and the lit count is that index plus one, each step worth
                    // 0.0667. With the default table, 40 lies above 6 through 37 but not 43, so 6
                    // LEDs give 0.4002. Repeated thresholds light several LEDs together.
                    if (OSP)
                    {
                        OSP = false;
                        GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.OSP, OSP);
                    }
                    int litRevLeds = 0;
                    for (int i = revPercentLED.Length - 1; i >= 0; i--)
                    {
                        if (revPercentLED[i] < packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_revLightsPercent)
                        {
                            litRevLeds = i + 1;
                            break;
                        }
                    }
                    double k = litRevLeds * 0.0667;
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.OrigRevPercent, new CustomDouble(k, false, 0));
                }

                GlobalSimData.UpdateGear(packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_gear);
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Throttle_Bar, packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_throttle);
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Brake_Bar, packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_brake);
                // Clutch is divided by 100 to fit the 0 to 1 range of the bar, while throttle,
                // brake and steering are passed through unchanged.
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Clutch_Bar, packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_clutch / 100d);
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Steering_D_Bar, packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_steer);

                // The four-element tyre and brake arrays are read with index 0 as rear left, 1
                // rear right, 2 front left and 3 front right. The damage and wheel-speed handlers
                // use the same mapping.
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


                // Visual compounds 16, 17 and 18 get a band label with the actual compound in
                // brackets; visual 16 with actual 18 reads "Soft (C3)". Other visual values within
                // the table show the actual compound name alone, coloured green for 7, blue for 8
                // and white otherwise; values outside the table show "Unknown".
                if (packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_visualTyreCompound == 16) //Soft C5
                {
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Compound, "Soft (" + TiresList[packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_actualTyreCompound] + ")");
                    GlobalSimData.AddorUpdate_ColorDictionary(KeyShort.Compound, DynamicColors.Red);
                }
                else if (packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_visualTyreCompound == 17) //Medium C3
                {
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Compound, "Medium (" + TiresList[packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_actualTyreCompound] + ")");
                    GlobalSimData.AddorUpdate_ColorDictionary(KeyShort.Compound, DynamicColors.Yellow);
                }
                else if (packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_visualTyreCompound == 18) //Hard C1
                {
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Compound, "Hard (" + TiresList[packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_actualTyreCompound] + ")");
                    GlobalSimData.AddorUpdate_ColorDictionary(KeyShort.Compound, DynamicColors.White);
                }
                else if (packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_visualTyreCompound >= 0 && packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_visualTyreCompound < TiresList.Length)
                {
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Compound, TiresList[packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_actualTyreCompound]); //Rest...
                    if (packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_visualTyreCompound == 7) //Intermediate
                        GlobalSimData.AddorUpdate_ColorDictionary(KeyShort.Compound, DynamicColors.Green);
                    else if (packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_visualTyreCompound == 8) //Wet
                        GlobalSimData.AddorUpdate_ColorDictionary(KeyShort.Compound, DynamicColors.Blue);
                    else
                        GlobalSimData.AddorUpdate_ColorDictionary(KeyShort.Compound, DynamicColors.White);
                }
                else
                {
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Compound, "Unknown"); //None
                    GlobalSimData.AddorUpdate_ColorDictionary(KeyShort.Compound, DynamicColors.Orange);
                }

                //Processing ended for this package.
                flashback = false;

                refreshLCD = true;
                lastPacketLapDataNew = packetLapDataNew;
                okLastLapData = true;
            }
        }

        private void ProcessPacketTyreSetsData()
        {
            if (packetTyreSetsData.m_carIdx == packetTyreSetsData.m_header.m_playerCarIndex)
            {
                var currenttyreSets = packetTyreSetsData.m_tyreSetData[packetTyreSetsData.m_fittedIdx];
            }
        }
        /// <summary>
        /// Wheel lockups are judged by comparing car speed, converted from km/h to m/s by dividing
        /// by 3.6, with the four wheel speeds in front left, front right, rear left, rear right
        /// order. Nothing is done until a telemetry packet exists.
        /// </summary>
        private void ProcessPackageExMotionData()
        {
            if (!okTelemData)
                return;

            GlobalSimData.WheelLockups(packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_speed / 3.6,
                packetMotionExData.m_wheelSpeed[2], packetMotionExData.m_wheelSpeed[3], 
                packetMotionExData.m_wheelSpeed[0], packetMotionExData.m_wheelSpeed[1]);
            refreshLCD = true;
        }

        bool isDriversAdded = false;
        /// <summary>
        /// On the first participants packet after session data exists, the player's team and the
        /// session formula choose the rev table. Then, for every registered car, the name and car
        /// strings are refreshed only when they differ from the stored ones.
        /// </summary>
        void ProcessPackageParticipantsEveryFiveSeconds()
        {
            if (!isRevBytesSet)
            {
                if (okSessionData)
                {
                    SetRevArray(packetParticipantDataNew.m_participants[packetParticipantDataNew.m_header.m_playerCarIndex].m_teamId, packetSessionDataNew.m_formula);
                    isRevBytesSet = true;
                }
            }

            foreach (int carIndex in GlobalSimData.GetDriverIDs())
            {
                object oajs = GlobalSimData.GetValue_Drivers_InfoDict(carIndex, KeyShort.Name);
                bool doUpdate = false;

                string name = null;
                // The name is decoded from the full fixed-length UTF-8 name array of the
                // participant.
                name = name = Misc.UTF8_Array_2_String(packetParticipantDataNew.m_participants[carIndex].m_name, 0, packetParticipantDataNew.m_participants[carIndex].m_name.Length);

                // In a network game, a participant with driver id 255 whose online name is hidden
                // is shown under its team's display name. If the team id is not in teamsDict, the
                // decoded name is kept.
                if (packetParticipantDataNew.m_participants[carIndex].m_driverId == 255 && packetParticipantDataNew.m_participants[carIndex].m_showOnlineNames == 0 && packetSessionDataNew.m_networkGame > 0)
                {
                    if (teamsDict.ContainsKey(packetParticipantDataNew.m_participants[carIndex].m_teamId))
                    {
                        name = teamsDict[packetParticipantDataNew.m_participants[carIndex].m_teamId];
                    }
                }

                // The stored value is compared as a string, so an unchanged name causes no write.
                if (oajs == null)
                    doUpdate = true;
                else
                    if (oajs.ToString() != name)
                    doUpdate = true;
                if (doUpdate)
                    GlobalSimData.AddorUpdate_Drivers_InfoDict(carIndex, KeyShort.Name, name);



                // A car whose team id is not in teamsDict keeps its previous Car value, which is
                // the "-----" placeholder set by AddDriver.
                if (teamsDict.ContainsKey(packetParticipantDataNew.m_participants[carIndex].m_teamId))
                {
                    string value = teamsDict[packetParticipantDataNew.m_participants[carIndex].m_teamId];
                    oajs = GlobalSimData.GetValue_Drivers_InfoDict(carIndex, KeyShort.Car);
                    doUpdate = false;
                    if (oajs == null)
                        doUpdate = true;
                    else
                        if (oajs.ToString() != value)
                        doUpdate = true;
                    if (doUpdate)
                        GlobalSimData.AddorUpdate_Drivers_InfoDict(carIndex, KeyShort.Car, value);
                }

            }
        }
        /// <summary>
        /// Formula 2 or 7 picks its own table whatever the team. Otherwise teams 0, 1, 3, 8 and 9
        /// share one table, team 2 has another, and every other id, including the -1 used by
        /// Reset_All_Data, gets the last table. Each table holds 16 ascending thresholds that the
        /// frame step compares with revLightsPercent.
        /// </summary>
        void SetRevArray(int teamId, byte formula)
        {
            //revPercentLED - 16 lamps
            if (formula == 2 || formula == 7)
                revPercentLED = new byte[] { 30, 33, 37, 40, 43, 53, 56, 60, 63, 66, 71, 75, 78, 87, 95, 95 };

            else
                if (teamId == 0 || teamId == 1
                    || teamId == 3 || teamId == 8 || teamId == 9)
                revPercentLED = new byte[] { 6, 12, 18, 25, 31, 37, 43, 50, 56, 62, 68, 68, 68, 68, 68, 94 };
            else if (teamId == 2)
                revPercentLED = new byte[] { 18, 18, 18, 18, 18, 37, 37, 37, 37, 37, 68, 68, 68, 68, 68, 94 };
            else
                revPercentLED = new byte[] { 6, 12, 18, 25, 31, 37, 43, 50, 56, 62, 68, 75, 81, 87, 93, 94 };
        }

        /// <summary>
        /// Allocates the 22-slot per-car arrays on first use after a reset. It then registers each
        /// car with result status 2 or more that is not known yet, stores placeholder name and car
        /// strings until the participants packet fills them, and keeps the stored player index in
        /// step with the packet.
        /// </summary>
        void AddDriver()
        {
            if (!okSessionData) return; //One must first receive PacketSessionData
            if (!okLapData) return;

            if (lapHistoryReceived is null || emptyLapsAdded is null)
            {
                lapHistoryReceived = new int[22];
                emptyLapsAdded = new int[22];
            }

            ICollection<int> driversIdCarIdx = GlobalSimData.GetDriverIDs();
            for (int i = 0; i < packetLapDataNew.m_lapData.Length; i++)
            {
                if (packetLapDataNew.m_lapData[i].m_resultStatus >= 2 && !driversIdCarIdx.Contains(i))
                {
                    // A car found on lap 4 is registered with 3 completed laps, and emptyLapsAdded
                    // becomes 4. Session history laps 1 to 3 then replace placeholders, and
                    // history import starts from lap 1.
                    GlobalSimData.AddDriver(i, packetLapDataNew.m_lapData[i].m_currentLapNum - 1, packetSessionDataNew.m_trackLength, PersonalBestData.Unit.meters);
                    emptyLapsAdded[i] = packetLapDataNew.m_lapData[i].m_currentLapNum;
                    lapHistoryReceived[i] = 1;

                    GlobalSimData.AddorUpdate_Drivers_InfoDict(i, KeyShort.Name, "-----");
                    GlobalSimData.AddorUpdate_Drivers_InfoDict(i, KeyShort.Car, "-----");
                    isDriversAdded = true;
                }
            }
            if (GlobalSimData.GetPlayerID() != packetSessionDataNew.m_header.m_playerCarIndex)
                GlobalSimData.SetPlayerID(packetSessionDataNew.m_header.m_playerCarIndex);

        }

        /// <summary>
        /// The first session packet after a reset announces car class, track key, session type and
        /// online state, and sets the race length. Race, R2 and R3 use total laps; other sessions
        /// use duration converted from seconds to milliseconds. Later packets update only weather
        /// and time left.
        /// </summary>
        void ProcessPacketSessionDataNew()
        {
            if (!okLastSessionData)
            {
                string newCarClassString = GetCarClass(packetSessionDataNew.m_formula);
                string newSessionTypeString = GetSession(packetSessionDataNew.m_sessionType);
                int tIndex;
                // An in-range track id becomes a key such as "TID_5"; an id outside the table, for
                // example 40, becomes "TID_33" with the name "Unknown".
                if (packetSessionDataNew.m_trackId >= 0 && packetSessionDataNew.m_trackId < TrackList23.Length)
                {
                    tIndex = packetSessionDataNew.m_trackId;
                }
                else
                {
                    tIndex = 33;
                }
                string track = "TID_" + tIndex.ToString();
                string subFolder = GetSubFolder(packetSessionDataNew.m_networkGame);
                sessionTypeLocal = newSessionTypeString;
                carClassIDLocal = newCarClassString;

                GlobalSimData.CarTrackSessionChange(simID.ToString(), newCarClassString, track, newSessionTypeString, subFolder, false);

                if (packetSessionDataNew.m_sessionType == SessionType23.Race ||
                    packetSessionDataNew.m_sessionType == SessionType23.R2 ||
                    packetSessionDataNew.m_sessionType == SessionType23.R3)
                {
                    GlobalSimData.SetRaceLength(new RaceLength(packetSessionDataNew.m_totalLaps));
                }
                else
                {
                    GlobalSimData.SetRaceLength(new RaceLength(new CustomTimes((packetSessionDataNew.m_sessionDuration) * 1000, false, 3)));
                }
                // If no driver is registered yet, SetLapDurationString is deferred; the next
                // session packet after AddDriver has run makes that call once.
                if (!isDriversAdded) setLaps = true;
                GlobalSimData.SetSessionName(newSessionTypeString);
                GlobalSimData.SetTrackName(tIndex < TrackList23.Length ? TrackList23[tIndex].Name : "Unknown");
                GlobalSimData.SetCarClassName(newCarClassString);
            }
            if (isDriversAdded && setLaps)
            {
                GlobalSimData.SetLapDurationString(packetSessionDataNew.m_header.m_playerCarIndex);
                setLaps = false;
            }


            // Stored after setup so that the next packet can detect a change of session type,
            // track or formula.
            lastPacketSessionDataNew = packetSessionDataNew;
            okLastSessionData = true;




            GlobalSimData.UpdateTemperatureCelsius(KeyShort.AirTemp, packetSessionDataNew.m_airTemperature);
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.TrackTemp, packetSessionDataNew.m_trackTemperature);

            // Time left arrives in seconds and is stored in milliseconds, so 600 becomes 600,000.
            GlobalSimData.UpdateTimeLeft(new CustomTimes(packetSessionDataNew.m_sessionTimeLeft * 1000, false, 1));

        }

        /// <summary>
        /// Tyre life is shown as 100 minus reported wear, using the player index from the session
        /// packet. A reported wear of 12 gives 88 and a bar of 0.88; Convert.ToInt32 rounds
        /// fractional values to the nearest integer.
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

            double wear2 = 100 - packetCarDamageDataNew.m_carDamageData[packetSessionDataNew.m_header.m_playerCarIndex].m_tyresWear[0];
            double wear3 = 100 - packetCarDamageDataNew.m_carDamageData[packetSessionDataNew.m_header.m_playerCarIndex].m_tyresWear[1];
            double wear0 = 100 - packetCarDamageDataNew.m_carDamageData[packetSessionDataNew.m_header.m_playerCarIndex].m_tyresWear[2];
            double wear1 = 100 - packetCarDamageDataNew.m_carDamageData[packetSessionDataNew.m_header.m_playerCarIndex].m_tyresWear[3];

            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_FL, new CustomInt(Convert.ToInt32(wear0)));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_FR, new CustomInt(Convert.ToInt32(wear1)));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_RL, new CustomInt(Convert.ToInt32(wear2)));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_RR, new CustomInt(Convert.ToInt32(wear3)));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_FL_Bar, new CustomDouble(wear0 / 100, false, 0));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_FR_Bar, new CustomDouble(wear1 / 100, false, 0));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_RL_Bar, new CustomDouble(wear2 / 100, false, 0));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_RR_Bar, new CustomDouble(wear3 / 100, false, 0));
        }
        /// <summary>
        /// Publishes the player's differential and anti-roll bar settings unchanged, once session
        /// data exists.
        /// </summary>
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

            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Diff_1, new CustomInt(packetCarSetupDataNew.m_carSetups[packetCarSetupDataNew.m_header.m_playerCarIndex].m_onThrottle));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Diff_2, new CustomInt(packetCarSetupDataNew.m_carSetups[packetCarSetupDataNew.m_header.m_playerCarIndex].m_offThrottle));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.ARB_F, new CustomInt(packetCarSetupDataNew.m_carSetups[packetCarSetupDataNew.m_header.m_playerCarIndex].m_frontAntiRollBar));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.ARB_R, new CustomInt(packetCarSetupDataNew.m_carSetups[packetCarSetupDataNew.m_header.m_playerCarIndex].m_rearAntiRollBar));
        }
        /// <summary>
        /// Imports the lap history of one registered car. Laps run from lapHistoryReceived (at
        /// least 1) up to numLaps minus one, and lap n is read from array slot n - 1. Laps below
        /// emptyLapsAdded, or below the stored lap count, replace existing laps. The stored count
        /// minus one is treated as the current lap, and only its sector 3 is written. Any later lap
        /// is added as confirmed, and its best sectors are checked.
        /// </summary>
        void ProcessPacketSessionHistory()
        {
            if (!GlobalSimData.GetDriverIDs().Contains(packetSessionHistoryDataNew.m_carIdx)) return;
            if (lapHistoryReceived is null || emptyLapsAdded is null) return;

            int driversLapLessOneCarIdx = GlobalSimData.GetDriversLapCount(packetSessionHistoryDataNew.m_carIdx);
            if (lapHistoryReceived[packetSessionHistoryDataNew.m_carIdx] < packetSessionHistoryDataNew.m_numLaps) //More laps to add
            {
                for (int lapCount = Math.Max(1, lapHistoryReceived[packetSessionHistoryDataNew.m_carIdx]); lapCount < packetSessionHistoryDataNew.m_numLaps; lapCount++)
                {
                    bool addLap = false;
                    bool currentLap = false;

                    // Example: emptyLapsAdded 4, stored count 6, numLaps 7 and received 1 give
                    // laps 1 to 4 replaced, lap 5 with only its sector 3 updated, and lap 6 added.
                    // lapHistoryReceived then becomes 7.
                    if (lapCount < emptyLapsAdded[packetSessionHistoryDataNew.m_carIdx])
                    {
                        addLap = true;
                    }
                    else if (lapCount == driversLapLessOneCarIdx - 1)
                    {
                        currentLap = true;
                    }
                    else if (lapCount < driversLapLessOneCarIdx)
                    {
                        addLap = true;
                    }


                    if (currentLap)
                    {
                        // A clear validity bit marks the lap or sector time as invalid.
                        F12021UDPFormat.ValidFlag lapFlags = (F12021UDPFormat.ValidFlag)packetSessionHistoryDataNew.m_lapHistoryData[lapCount - 1].m_lapValidBitFlags;
                        CustomTimes sector3Time = new CustomTimes(packetSessionHistoryDataNew.m_lapHistoryData[lapCount - 1].m_sector3TimeInMS + (packetSessionHistoryDataNew.m_lapHistoryData[lapCount - 1].m_sector3TimeMinutes * 60000), !lapFlags.HasFlag(F12021UDPFormat.ValidFlag.Sector_3), 3);
                        GlobalSimData.ReplaceUnconfirmedSector(packetSessionHistoryDataNew.m_carIdx, sector3Time, lapCount);
                    }
                    else
                    {
                        F12021UDPFormat.ValidFlag lapFlags = (F12021UDPFormat.ValidFlag)packetSessionHistoryDataNew.m_lapHistoryData[lapCount - 1].m_lapValidBitFlags;
                        CustomTimes lapTime = new CustomTimes(packetSessionHistoryDataNew.m_lapHistoryData[lapCount - 1].m_lapTimeInMS, !lapFlags.HasFlag(F12021UDPFormat.ValidFlag.Lap), 3);
                        CustomTimes[] sectorTimes = new CustomTimes[3];
                        sectorTimes[0] = new CustomTimes(packetSessionHistoryDataNew.m_lapHistoryData[lapCount - 1].m_sector1TimeInMS + (packetSessionHistoryDataNew.m_lapHistoryData[lapCount - 1].m_sector1TimeMinutes * 60000), !lapFlags.HasFlag(F12021UDPFormat.ValidFlag.Sector_1), 3);
                        sectorTimes[1] = new CustomTimes(packetSessionHistoryDataNew.m_lapHistoryData[lapCount - 1].m_sector2TimeInMS + (packetSessionHistoryDataNew.m_lapHistoryData[lapCount - 1].m_sector2TimeMinutes * 60000), !lapFlags.HasFlag(F12021UDPFormat.ValidFlag.Sector_2), 3);
                        sectorTimes[2] = new CustomTimes(packetSessionHistoryDataNew.m_lapHistoryData[lapCount - 1].m_sector3TimeInMS + (packetSessionHistoryDataNew.m_lapHistoryData[lapCount - 1].m_sector3TimeMinutes * 60000), !lapFlags.HasFlag(F12021UDPFormat.ValidFlag.Sector_3), 3);
                        Lap lap = new Lap(lapTime, sectorTimes);
                        if (addLap)
                        {
                            GlobalSimData.ReplaceLap(packetSessionHistoryDataNew.m_carIdx, lap, lapCount);
                            
                        }
                        else
                        {
                            GlobalSimData.AddLap(packetSessionHistoryDataNew.m_carIdx, lap, lapCount, Confirmed.LapAndFinalSectorConfirmed);
                            GlobalSimData.CheckBestSector(packetSessionHistoryDataNew.m_carIdx, lapCount, 1);
                            GlobalSimData.CheckBestSector(packetSessionHistoryDataNew.m_carIdx, lapCount, 2);
                        }
                    }
                    // Updated after every lap, so if a later lap throws, the next history packet
                    // resumes from the lap after the last one processed.
                    lapHistoryReceived[packetSessionHistoryDataNew.m_carIdx] = lapCount + 1;
                }
            }
            else if (lapHistoryReceived[packetSessionHistoryDataNew.m_carIdx] > packetSessionHistoryDataNew.m_numLaps) //Lapcount has been rewound
            {
                if (driversLapLessOneCarIdx > packetSessionHistoryDataNew.m_numLaps)
                {
                    GlobalSimData.RemoveLaps(packetSessionHistoryDataNew.m_carIdx, packetSessionHistoryDataNew.m_numLaps, -1, true);
                }
                lapHistoryReceived[packetSessionHistoryDataNew.m_carIdx] = packetSessionHistoryDataNew.m_numLaps;
            }
        }
        /// <summary>
        /// Final classification sets the finish state of each registered car not yet marked, and
        /// refreshes penalties from the latest lap packet. It then takes positions from the
        /// classification and recomputes positions and gaps in race or qualifying style.
        /// </summary>
        void ProcessPackageFinalClassification()
        {
            absolutPosDict = new Dictionary<int, int>();
            
            foreach (int carIdx in GlobalSimData.GetDriverIDs())
            {
                if (!GlobalSimData.GetDriversFinishedState(carIdx))
                {
                    byte income = packetFinalClassificationDataNew.m_classificationData[carIdx].m_resultStatus;
                    string finState;
                    if (income == 3)
                        finState = "Fin";
                    else if (income == 5)
                        finState = "DSQ";
                    else
                        finState = "DNF";
                    GlobalSimData.SetDriversFinishedState(carIdx, finState);
                }
                // Penalties are read from the stored lap packet, converted from seconds to
                // milliseconds, and written only on a difference.
                if (packetLapDataNew.m_lapData[carIdx].m_penalties > 0)
                {
                    if (GlobalSimData.GetDriverTimePenaltiesList(carIdx).totalTimeInMS != (packetLapDataNew.m_lapData[carIdx].m_penalties * 1000))
                    {
                        GlobalSimData.SetDriverTimePenalty(carIdx, new CustomTimes(packetLapDataNew.m_lapData[carIdx].m_penalties * 1000, false, 0));
                    }
                }
                absolutPosDict.Add(carIdx, packetFinalClassificationDataNew.m_classificationData[carIdx].m_position);

            }



            // Without session data the kind of session is unknown, so positions are not
            // recomputed; a refresh is still requested.
            if (!okSessionData)
            {
                refreshLCD = true;
                return;
            }

            if (packetSessionDataNew.m_sessionType == SessionType23.Race || packetSessionDataNew.m_sessionType == SessionType23.R2 || packetSessionDataNew.m_sessionType == SessionType23.R3)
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
        /// Builds the player's position and heading, and those of every other car with any nonzero
        /// position or direction, then lets CheckCarLeftAndRight set the side LEDs. Without a
        /// motion packet both LEDs are turned off.
        /// </summary>
        void CarLeftRightTestNew()
        {
            if (!okMotionData)
            {
                GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.Car_Left, false);
                GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.Car_Right, false);
                return;
            }            

            // Coordinates are built from X, then Z, then Y of the world position. The heading is
            // the angle towards a point one forward-direction step ahead, with the X and Z
            // direction components divided by 32767, plus 90 degrees.
            CoordinateSystem.CarCoordinates my = new CoordinateSystem.CarCoordinates(packetMotionDataNew.m_carMotionData[packetMotionDataNew.m_header.m_playerCarIndex].m_worldPositionX, packetMotionDataNew.m_carMotionData[packetMotionDataNew.m_header.m_playerCarIndex].m_worldPositionZ, packetMotionDataNew.m_carMotionData[packetMotionDataNew.m_header.m_playerCarIndex].m_worldPositionY);
            my.Angle = CoordinateSystem.GetAngleOfLineBetweenTwoPoints(my.X, my.Y, my.X + packetMotionDataNew.m_carMotionData[packetMotionDataNew.m_header.m_playerCarIndex].m_worldForwardDirX / 32767f, my.Y + packetMotionDataNew.m_carMotionData[packetMotionDataNew.m_header.m_playerCarIndex].m_worldForwardDirZ / 32767f) + 90f;

            List<CoordinateSystem.CarCoordinates> carCoordinates = new List<CoordinateSystem.CarCoordinates>();
            for (int i = 0; i < packetMotionDataNew.m_carMotionData.Length; i++)
            {
                if (i != packetMotionDataNew.m_header.m_playerCarIndex)
                {
                    // Slots whose position and direction are all zero are left out of the
                    // comparison.
                    if (packetMotionDataNew.m_carMotionData[i].m_worldPositionX != 0 || packetMotionDataNew.m_carMotionData[i].m_worldPositionZ != 0 || packetMotionDataNew.m_carMotionData[i].m_worldPositionY != 0 ||
                        packetMotionDataNew.m_carMotionData[i].m_worldForwardDirX != 0 || packetMotionDataNew.m_carMotionData[i].m_worldForwardDirZ != 0 || packetMotionDataNew.m_carMotionData[i].m_worldForwardDirY != 0)
                    {
                        CoordinateSystem.CarCoordinates opon = new CoordinateSystem.CarCoordinates(packetMotionDataNew.m_carMotionData[i].m_worldPositionX, packetMotionDataNew.m_carMotionData[i].m_worldPositionZ, packetMotionDataNew.m_carMotionData[i].m_worldPositionY);
                        opon.Angle = CoordinateSystem.GetAngleOfLineBetweenTwoPoints(opon.X, opon.Y, opon.X + packetMotionDataNew.m_carMotionData[i].m_worldForwardDirX / 32767f, opon.Y + packetMotionDataNew.m_carMotionData[i].m_worldForwardDirZ / 32767f) + 90f;
                        carCoordinates.Add(opon);
                    }                    
                }
            }

            CoordinateSystem.CheckCarLeftAndRight(my, carCoordinates);
        }
    }
}
