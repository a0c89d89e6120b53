/*
 * Decodes UDP telemetry packets in the 2022 packet format and pushes derived values into
 * GlobalSimData, which the rest of the app reads. The constructor fills lookup tables and resets
 * state, then blocks in a polling loop for as long as SimConnect.SimRunning reports the sim as
 * running, passing each received byte array to ProcessPacket. ProcessPacket keeps the latest
 * decoded packet of each kind in a field. The per-kind handlers read across those shared fields,
 * so most player data is published only once session, lap, motion, telemetry and status packets
 * all exist and carry the same frame identifier. A flashback flag, set by a flashback event or by
 * a falling frame identifier or session time, makes the lap logic remove laps and sectors instead
 * of adding them. Reset_All_Data clears this state when the session, track or formula changes.
 */
using Race_Hub_Scripts.Services.Helpers;
using Race_Hub_Scripts.Services.SimData;
using Race_Hub_Scripts.Services.SimData.TemporaryObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using static Assets.Race_Hub_Scripts.Services.SimData.GameClasses.F12021UDPFormat;
using static Race_Hub_Scripts.Services.Helpers.CoordinateSystem;

namespace Assets.Race_Hub_Scripts.Services.SimData.GameClasses
{
    /// <summary>
    /// One instance serves one run of the sim. Its constructor does not return until
    /// SimConnect.SimRunning turns false, so whatever creates the object stays inside the
    /// constructor for the whole time the sim runs.
    /// </summary>
    public class F1_2022
    {

        #region UDP Data
        /// <summary>
        /// Latest decoded packets in the 2022-specific formats. Each is overwritten whenever a
        /// packet of that kind arrives. Each is null until its first packet, and again after
        /// Reset_All_Data runs with clearPacketdata true. The handlers null-check them before use.
        /// </summary>
        private F12022UDPFormat.PacketSessionDataNew packetSessionDataNew;
        private F12022UDPFormat.PacketLapDataNew packetLapDataNew;
        private F12022UDPFormat.PacketFinalClassificationDataNew packetFinalClassificationDataNew;
        private F12022UDPFormat.PacketCarDamageDataNew packetCarDamageDataNew;

        /// <summary>
        /// Session packet seen by the previous ProcessPacketSessionDataNew call. Null means no
        /// session packet has been handled since the last full reset, which makes the next session
        /// packet publish car class, track, session and race length. ProcessPacket compares it
        /// against the current packet to detect changes of session type, track or formula.
        /// </summary>
        private F12022UDPFormat.PacketSessionDataNew lastPacketSessionDataNew;
        /// <summary>
        /// Lap packet from the last frame that made it all the way through
        /// ProcessPackageEveryFrame. During a flashback, its per-car sector values are compared
        /// with the new packet's to decide which laps or sectors to remove.
        /// </summary>
        private F12022UDPFormat.PacketLapDataNew lastPacketLapDataNew;
        #endregion
        #region UDP Data 2021
        /// <summary>
        /// Packet kinds whose layout is shared with the 2021 format and decoded through the
        /// statically imported F12021UDPFormat helpers. Only the most recent packet of each kind is
        /// kept.
        /// </summary>
        private PacketMotionDataNew packetMotionDataNew;
        private PacketParticipantDataNew packetParticipantDataNew;
        private PacketCarSetupDataNew packetCarSetupDataNew;
        private PacketCarTelemetryDataNew packetCarTelemetryDataNew;
        private PacketCarStatusDataNew packetCarStatusDataNew;
        private PacketLobbyInfoDataNew packetLobbyInfoDataNew;
        private PacketSessionHistoryDataNew packetSessionHistoryDataNew;

        /// <summary>
        /// Header of the packet being processed, parsed from the start of every datagram before
        /// dispatch. Its player car index is later checked against the car status array length
        /// before the display is refreshed.
        /// </summary>
        private PacketHeader header;
        #endregion
        /// <summary>
        /// Last non-zero session UID. It starts at 0, so the first packet of a run never triggers a
        /// reset, and only a change between two non-zero UIDs clears all data.
        /// </summary>
        private ulong OldsessionUID = 0;
        /// <summary>
        /// Last non-zero session time and frame identifier. If either value goes backwards, the
        /// game has rewound, and flashback is set.
        /// </summary>
        private float OldSessionTime = 0;
        private uint OldFrameIdentifier = 0;
        /// <summary>
        /// Car index to race position for cars whose result status is above 2. It is rebuilt each
        /// complete frame and stays null when no such car exists. It is handed to
        /// UpdatePositionsRaceStyle so those cars keep the game's position.
        /// </summary>
        private Dictionary<int, int> absolutPosDict;
        /// <summary>
        /// Per car index (22 slots): the first lap number from session history that has not yet
        /// been applied. It is set to 1 when a driver is added, and lowered when a flashback
        /// removes laps so those laps are applied again from history.
        /// </summary>
        private int[] lapHistoryReceived;
        /// <summary>
        /// Per car index: the current lap number at the moment the driver was first registered.
        /// History laps below this number replace the placeholder laps created by
        /// GlobalSimData.AddDriver instead of being appended.
        /// </summary>
        private int[] emptyLapsAdded;
        /// <summary>
        /// Maps a participant team id to the name published as the driver's Car. Ids that are not
        /// in the dictionary leave the Car value unchanged.
        /// </summary>
        private Dictionary<int, string> teamsDict;
        /// <summary>
        /// Whether a race start was already raised from a positive current lap time. Cleared by
        /// Reset_All_Data so each new race session can raise it once.
        /// </summary>
        private bool started = false;
        /// <summary>
        /// Marks a rewind of the game. It is set by a flashback event or by falling counters, read
        /// by the lap and sector logic, and cleared only at the end of a complete every-frame pass
        /// or by a track or formula change.
        /// </summary>
        private bool flashback = false;
        #region Class Data
        /// <summary>
        /// Indexed by the car's actual tyre compound id. Only indexes 7 to 21 have names; lower
        /// indexes hold null, so the compound text is empty for them.
        /// </summary>
        private string[] TiresList = new string[22];
        private Col16Bit[] TireCol = new Col16Bit[22];
        private string[] Driver_Names = new string[124];
        private string[] Nationalities = new string[88] { "other", "American", "Argentinean", "Australian", "Austrian", "Azerbaijani", "Bahraini", "Belgian", "Bolivian", "Brazilian", "British", "Bulgarian", "Cameroonian", "Canadian", "Chilean", "Chinese", "Colombian", "Costa Rican", "Croatian", "Cypriot", "Czech", "Danish", "Dutch", "Ecuadorian", "English", "Emirian", "Estonian", "Finnish", "French", "German", "Ghanaian", "Greek", "Guatemalan", "Honduran", "Hong Konger", "Hungarian", "Icelander", "Indian", "Indonesian", "Irish", "Israeli", "Italian", "Jamaican", "Japanese", "Jordanian", "Kuwaiti", "Latvian", "Lebanese", "Lithuanian", "Luxembourger", "Malaysian", "Maltese", "Mexican", "Monegasque", "New Zealander", "Nicaraguan", "Northern Irish", "Norwegian", "Omani", "Pakistani", "Panamanian", "Paraguayan", "Peruvian", "Polish", "Portuguese", "Qatari", "Romanian", "Russian", "Salvadoran", "Saudi", "Scottish", "Serbian", "Singaporean", "Slovakian", "Slovenian", "South Korean", "South African", "Spanish", "Swedish", "Swiss", "Thai", "Turkish", "Uruguayan", "Ukrainian", "Venezuelan", "Barbadian", "Welsh", "Vietnamese" };
        /// <summary>
        /// Indexed by the session's track id, with entries 0 to 30. Track must be a value type,
        /// because its fields are assigned on array elements without creating new instances. Only
        /// Name is read in this class.
        /// </summary>
        private Track[] TrackList22 = new Track[31];
        /// <summary>
        /// Identifies this game to SimConnect.SimRunning, and its string form is sent to
        /// CarTrackSessionChange.
        /// </summary>
        private Sim_ID simID = Sim_ID.F1_2022;
        /// <summary>
        /// Player's last seen ERS deploy mode. -1 is a sentinel set by Reset_All_Data, so the first
        /// value after a reset is published without raising ERSDeployModeChange.
        /// </summary>
        public int ERSDeployMode;
        /// <summary>
        /// Player's last seen ABS, brake bias, fuel mix and traction control. Null until the first
        /// complete frame after a reset; that frame seeds it and publishes without change events.
        /// </summary>
        private LastValues lastValues;
        /// <summary>
        /// Set by handlers that produced new display data. ProcessPacket calls OnSimDataUpdated
        /// once when it is true and then clears it, so several handlers within one packet cause one
        /// refresh.
        /// </summary>
        private bool refreshLCD = false;
        /// <summary>
        /// Shift-point latch. OSP turns on when the rev-light percent exceeds revPercentLED[15].
        /// OSPCount counts consecutive frames at zero percent while latched, so a short drop to
        /// zero does not clear it.
        /// </summary>
        private int OSPCount;
        private bool OSP;
        /// <summary>
        /// Sixteen ascending rev-light thresholds chosen by SetRevArray. Indexes 0 to 14 decide how
        /// many LEDs light, and index 15 is the OSP threshold.
        /// </summary>
        private byte[] revPercentLED;
        /// <summary>
        /// Whether SetRevArray has been applied for the player's team and formula since the last
        /// reset. Until then the default table from Reset_All_Data is used.
        /// </summary>
        private bool isRevBytesSet;
        /// <summary>
        /// Paces the receive loop through NewTickSleep once per iteration.
        /// </summary>
        private SimTickUtil simTickUtil = new SimTickUtil();
        #endregion

        public F1_2022(List<string> ProcessNames)
        {

            #region CreateCircuitArray
            // The table index must match the game's track id, because ProcessPacketSessionDataNew
            // reads TrackList22[m_trackId].Name with no range check; ids 0 to 30 have entries.
            TrackList22[0].Name = "Melbourne";
            TrackList22[0].PlEnt = 4740;
            TrackList22[0].PlExit = 370;
            TrackList22[0].length = 5301;
            TrackList22[1].Name = "Paul Ricard";
            TrackList22[1].PlEnt = 5580;
            TrackList22[1].PlExit = 510;
            TrackList22[1].length = 5815;
            TrackList22[2].Name = "Shanghai";
            TrackList22[2].PlEnt = 5150;
            TrackList22[2].PlExit = 520;
            TrackList22[2].length = 5441;
            TrackList22[3].Name = "Sakhir";
            TrackList22[3].PlEnt = 5200;
            TrackList22[3].PlExit = 690;
            TrackList22[3].length = 5409;
            TrackList22[4].Name = "Catalunya";
            TrackList22[4].PlEnt = 4240;
            TrackList22[4].PlExit = 775;
            TrackList22[4].length = 4651;
            TrackList22[5].Name = "Monaco";
            TrackList22[5].PlEnt = 2960;
            TrackList22[5].PlExit = 270;
            TrackList22[5].length = 3322;
            TrackList22[6].Name = "Montreal";
            TrackList22[6].PlEnt = 3910;
            TrackList22[6].PlExit = 380;
            TrackList22[6].length = 4370;
            TrackList22[7].Name = "Silverstone";
            TrackList22[7].PlEnt = 5340;
            TrackList22[7].PlExit = 655;
            TrackList22[7].length = 5896;
            TrackList22[8].Name = "Hockenheim";
            TrackList22[8].PlEnt = 4200;
            TrackList22[8].PlExit = 570;
            TrackList22[8].length = 4572;
            TrackList22[9].Name = "Hungaroring";
            TrackList22[9].PlEnt = 3940;
            TrackList22[9].PlExit = 610;
            TrackList22[9].length = 4378;
            TrackList22[10].Name = "Spa";
            TrackList22[10].PlEnt = 6760;
            TrackList22[10].PlExit = 520;
            TrackList22[10].length = 7003;
            TrackList22[11].Name = "Monza";
            TrackList22[11].PlEnt = 5620;
            TrackList22[11].PlExit = 880;
            TrackList22[11].length = 5797;
            TrackList22[12].Name = "Singapore";
            TrackList22[12].PlEnt = 4750;
            TrackList22[12].PlExit = 530;
            TrackList22[12].length = 5059;
            TrackList22[13].Name = "Suzuka";
            TrackList22[13].PlEnt = 5570;
            TrackList22[13].PlExit = 620;
            TrackList22[13].length = 5817;
            TrackList22[14].Name = "Abu Dhabi";
            TrackList22[14].PlEnt = 4976;
            TrackList22[14].PlExit = 830;
            TrackList22[14].length = 5278;
            TrackList22[15].Name = "Texas";
            TrackList22[15].PlEnt = 5220;
            TrackList22[15].PlExit = 600;
            TrackList22[15].length = 5515;
            TrackList22[16].Name = "Brazil";
            TrackList22[16].PlEnt = 3890;
            TrackList22[16].PlExit = 970;
            TrackList22[16].length = 4293;
            TrackList22[17].Name = "Austria";
            TrackList22[17].PlEnt = 3680;
            TrackList22[17].PlExit = 540;
            TrackList22[17].length = 4320;
            TrackList22[18].Name = "Sochi";
            TrackList22[18].PlEnt = 5370;
            TrackList22[18].PlExit = 840;
            TrackList22[18].length = 5822;
            TrackList22[19].Name = "Mexico";
            TrackList22[19].PlEnt = 4200;
            TrackList22[19].PlExit = 840;
            TrackList22[19].length = 4519;
            TrackList22[20].Name = "Baku";
            TrackList22[20].PlEnt = 5620;
            TrackList22[20].PlExit = 620;
            TrackList22[20].length = 5994;
            TrackList22[21].Name = "Sakhir Short";
            TrackList22[21].PlEnt = 3560;
            TrackList22[21].PlExit = 690;
            TrackList22[21].length = 3826;
            TrackList22[22].Name = "Silverstone Short";
            TrackList22[22].PlEnt = 1900;
            TrackList22[22].PlExit = 840;
            TrackList22[22].length = 2100;
            TrackList22[23].Name = "Texas Short";
            TrackList22[23].PlEnt = 2000;
            TrackList22[23].PlExit = 840;
            TrackList22[23].length = 2200;
            TrackList22[24].Name = "Suzuka Short";
            TrackList22[24].PlEnt = 2000;
            TrackList22[24].PlExit = 840;
            TrackList22[24].length = 2300;
            TrackList22[25].Name = "Hanoi";
            TrackList22[25].PlEnt = 5606;
            TrackList22[25].PlExit = 620;
            TrackList22[25].length = 5400;
            TrackList22[26].Name = "Zandvoort";
            TrackList22[26].PlEnt = 4257;
            TrackList22[26].PlExit = 620;
            TrackList22[26].length = 3800;
            TrackList22[27].Name = "Imola";
            TrackList22[27].PlEnt = 4910;
            TrackList22[27].PlExit = 690;
            TrackList22[27].length = 4620;
            TrackList22[28].Name = "Portimao";
            TrackList22[28].PlEnt = 4257;
            TrackList22[28].PlExit = 620;
            TrackList22[28].length = 3800;
            TrackList22[29].Name = "Jeddah";
            TrackList22[29].PlEnt = 5500;
            TrackList22[29].PlExit = 620;
            TrackList22[29].length = 6176;
            TrackList22[30].Name = "Miami";
            TrackList22[30].PlEnt = 4900;
            TrackList22[30].PlExit = 620;
            TrackList22[30].length = 5412;
            #endregion

            // Dictionary.Add throws on a duplicate key, so every id below appears exactly once.
            // Several ids share the same name, which is allowed.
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
            teamsDict.Add(115, "HWA RACELAB");
            teamsDict.Add(116, "Trident");
            teamsDict.Add(118, "PREMA Racing");
            teamsDict.Add(119, "Virtuosi");
            teamsDict.Add(120, "Carlin");
            teamsDict.Add(121, "Hitech Grand Prix");
            teamsDict.Add(122, "ART Grand Prix");
            teamsDict.Add(123, "MP Motorsport");
            teamsDict.Add(124, "Charouz Racing System");
            teamsDict.Add(125, "DAMS");
            teamsDict.Add(126, "Campos Racing");
            teamsDict.Add(127, "Van Amersfoort Racing");
            teamsDict.Add(128, "Trident");
            teamsDict.Add(95, "Aston Martin DB11 V12");
            teamsDict.Add(96, "Aston Martin Vantage F1 Edition");
            teamsDict.Add(97, "Asten Martin Vantage Safetycar");
            teamsDict.Add(98, "Ferrari F8 Tributo");
            teamsDict.Add(99, "Ferrari Roma");
            teamsDict.Add(100, "McLaren 720S");
            teamsDict.Add(101, "McLaren Artura");
            teamsDict.Add(102, "Mercedes-AMG GT Black Series Safety Car");
            teamsDict.Add(103, "Mercedes-AMG GT R Pro");
            teamsDict.Add(117, "Mercedes AMG GT Black Series");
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

            refreshLCD = false;

            #region Create TyreColours
            TireCol[0] = new Col16Bit(255, 53);
            TireCol[1] = new Col16Bit(255, 53);
            TireCol[2] = new Col16Bit(255, 53);
            TireCol[3] = new Col16Bit(255, 53);
            TireCol[4] = new Col16Bit(255, 53);
            TireCol[5] = new Col16Bit(255, 53);
            TireCol[6] = new Col16Bit(255, 53);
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

            // Runs before the loop so GlobalSimData is cleared, the fuel unit and car dimensions
            // are set, and a default rev table exists before the first packet is handled.
            Reset_All_Data();
            bool idle = true;
            int lastDataEntry = Environment.TickCount;
            // The loop exits only when SimRunning returns false, so the constructor holds control
            // for the whole session.
            while (SimConnect.SimRunning(ProcessNames, simID))
            {
                // The try sits inside the loop: a failure in one iteration is recorded through
                // GlobalSimData.AddException and the next iteration carries on.
                try
                {
                    simTickUtil.NewTickSleep();

                    #region Get and Process Data
                    // GetData returns the datagrams gathered since the last call, or null when
                    // there are none.
                    List<byte[]> dataPackets = global::Race_Hub_Scripts.Services.SimData.UDP.Receive.GetData();
                    if (dataPackets == null)
                    {
                        if (!idle)
                        {
                            if ((lastDataEntry + 2000) < Environment.TickCount)
                            {
                                idle = true;
                            }
                        }
                        // When nothing arrived, a 1 ms sleep keeps the loop from spinning before
                        // it checks again.
                        Thread.Sleep(1);
                        continue;
                    }
                    // Packets are handled in arrival order. Order matters because each handler
                    // reads fields set by earlier packets; for example, the every-frame work runs
                    // only when the last of the four same-frame packets arrives.
                    foreach (var receiveBytes in dataPackets)
                    {
                        ProcessPacket(receiveBytes);
                        lastDataEntry = Environment.TickCount;
                        idle = false;
                    }
                    #endregion
                }
                catch (Exception ex)
                {
                    GlobalSimData.AddException(ex);
                }
            }
        }


        /// <summary>
        /// Decodes one datagram and dispatches it by packet id. It then refreshes the display if a
        /// handler asked for it. Exceptions are recorded and the packet is dropped, and state set
        /// before the exception is kept.
        /// </summary>
        private void ProcessPacket(byte[] receiveBytes)
        {
            if (receiveBytes == null)
            {
                return;
            }

            #region Set New Data
            try
            {
                // Only the header is cast first. Packets of any other format year are discarded
                // before the session or frame counters are touched.
                header = ByteCaster.GetStructure<PacketHeader>(receiveBytes);
                if (header.m_packetFormat != 2022)
                {
                    return;
                }
                // Event packets return early, so they never update the session UID, the frame
                // counters or the stored packets.
                if (header.m_packetId == PacketType.Event)
                {
                    F12022UDPFormat.EventDataNew datanew = F12022UDPFormat.ToEventDataNew(ByteCaster.GetStructure<F12022UDPFormat.EventData>(receiveBytes));
                    if (datanew.eventType == F12022UDPFormat.EventDataDetails.EventTypeEnum.Flashback)
                    {
                        EventDataDetails.Flashback data = (EventDataDetails.Flashback)datanew.m_eventObject;
                        // A flashback event only raises the flag; the laps and sectors are removed
                        // later by the lap logic in ProcessPackageEveryFrame.
                        flashback = true;
                    }
                    else if (datanew.eventType == F12022UDPFormat.EventDataDetails.EventTypeEnum.LightsOut)
                    {
                        // Lights-out raises RaceStart only when a session packet is known, the
                        // session type is Race, Race_2 or Race_3, and no start has been recorded
                        // yet.
                        if ((packetSessionDataNew != null) && ((packetSessionDataNew.sessionData2021.m_sessionType == SessionType.Race) || (packetSessionDataNew.sessionData2021.m_sessionType == SessionType.Race_2) || (packetSessionDataNew.sessionData2021.m_sessionType == SessionType.Race_3)) && (!started))
                        {
                            GlobalSimData.RaceStart();
                        }
                    }
                    return;
                }
                // Zero UIDs are ignored. A change from one non-zero UID to another clears all
                // stored packets and GlobalSimData before this packet is decoded.
                if (header.m_sessionUID != 0)
                {
                    if (OldsessionUID != 0 && OldsessionUID != header.m_sessionUID)
                    {
                        Reset_All_Data();
                    }
                    OldsessionUID = header.m_sessionUID;
                }
                // A falling frame identifier means the game rewound. For example, 1200 followed by
                // 1100 sets flashback. Zero is skipped so it never counts as a drop.
                if (header.m_frameIdentifier != 0)
                {
                    if (OldFrameIdentifier != 0 && OldFrameIdentifier > header.m_frameIdentifier)
                    {
                        flashback = true;
                    }
                    OldFrameIdentifier = header.m_frameIdentifier;
                }
                // Same rule for session time: 95.5 followed by 90.0 sets flashback.
                if (header.m_sessionTime != 0)
                {
                    if (OldSessionTime != 0 && OldSessionTime > header.m_sessionTime)
                    {
                        flashback = true;
                    }
                    OldSessionTime = header.m_sessionTime;
                }
                switch (header.m_packetId)
                {                    
                    case PacketType.Motion:
                        PacketMotionData dataMotion = ByteCaster.GetStructure<PacketMotionData>(receiveBytes);
                        packetMotionDataNew = ToPacketMotionDataNew(dataMotion);
                        ProcessPackageEveryFrame(header.m_packetId);
                        break;
                    case PacketType.Session:
                        // If the session type changed, the full reset nulls every stored packet,
                        // including this one. The packet is therefore decoded again, and because
                        // lastPacketSessionDataNew is now null, ProcessPacketSessionDataNew
                        // republishes car, track and session.
                        F12022UDPFormat.SessionData data = ByteCaster.GetStructure<F12022UDPFormat.SessionData>(receiveBytes);
                        packetSessionDataNew = F12022UDPFormat.ToSessionDataNew(data);
                        if (lastPacketSessionDataNew != null && packetSessionDataNew.sessionData2021.m_sessionType != lastPacketSessionDataNew.sessionData2021.m_sessionType)
                        {                            
                            Reset_All_Data();
                            packetSessionDataNew = F12022UDPFormat.ToSessionDataNew(data);
                        }
                        ProcessPacketSessionDataNew();
                        break;
                    case PacketType.Lap_Data:
                        F12022UDPFormat.PacketLapData data2 = ByteCaster.GetStructure<F12022UDPFormat.PacketLapData>(receiveBytes);
                        packetLapDataNew = F12022UDPFormat.ToPacketLapDataNew(data2);
                        ProcessPackageEveryFrame(header.m_packetId);
                        break;
                    case PacketType.Participants:
                        PacketParticipantData data3 = ByteCaster.GetStructure<PacketParticipantData>(receiveBytes);
                        packetParticipantDataNew = ToPacketParticipantDataNew(data3);
                        // Participant packets update names and team names, and may choose the rev
                        // table.
                        ProcessPackageParticipantsEveryFiveSeconds(header.m_packetId);
                        break;
                    case PacketType.Car_Setups:
                        PacketCarSetupData packetCarSetupData = ByteCaster.GetStructure<PacketCarSetupData>(receiveBytes);
                        packetCarSetupDataNew = ToPacketCarSetupDataNew(packetCarSetupData);
                        ProcessPacketCarSetupDataNew();
                        break;
                    case PacketType.Car_Telemetry:
                        PacketCarTelemetryData data4 = ByteCaster.GetStructure<PacketCarTelemetryData>(receiveBytes);
                        packetCarTelemetryDataNew = ToPacketCarTelemetryDataNew(data4);
                        ProcessPackageEveryFrame(header.m_packetId);
                        break;
                    case PacketType.Car_Status:
                        PacketCarStatusData data5 = ByteCaster.GetStructure<PacketCarStatusData>(receiveBytes);
                        packetCarStatusDataNew = ToPacketCarStatusDataNew(data5);
                        ProcessPackageEveryFrame(header.m_packetId);
                        break;
                    case PacketType.Final_Classification:
                        F12022UDPFormat.PacketFinalClassificationData data6 = ByteCaster.GetStructure<F12022UDPFormat.PacketFinalClassificationData>(receiveBytes);
                        packetFinalClassificationDataNew = F12022UDPFormat.ToPacketFinalClassificationDataNew(data6);
                        ProcessPackageFinalClassification(header.m_packetId);
                        break;
                    case PacketType.Lobby_Info:
                        PacketLobbyInfoData data7 = ByteCaster.GetStructure<PacketLobbyInfoData>(receiveBytes);
                        packetLobbyInfoDataNew = ToPacketLobbyInfoDataNew(data7);
                        ProcessPackageInLobbyTwicePerSecond(header.m_packetId);
                        break;
                    case PacketType.Car_Damage:
                        F12022UDPFormat.PacketCarDamageData datanewf2021 = ByteCaster.GetStructure<F12022UDPFormat.PacketCarDamageData>(receiveBytes);
                        packetCarDamageDataNew = F12022UDPFormat.ToPacketCarDamageDataNew(datanewf2021);
                        ProcessPacketCarDamageDataNew();
                        break;
                    case PacketType.Session_History:
                        PacketSessionHistoryData datanewf20212 = ByteCaster.GetStructure<PacketSessionHistoryData>(receiveBytes);
                        packetSessionHistoryDataNew = ToPacketSessionHistoryDataNew(datanewf20212);
                        ProcessPacketSessionHistory(header.m_packetId);
                        break;
                }

                // The checks below stop the refresh until session and car status data exist and
                // the header's player index is within the status array.
                if (packetSessionDataNew == null)
                {
                    return;
                }

                if (packetSessionDataNew.sessionData2021.m_sessionType == SessionType.Unknown)
                {
                    return;
                }

                if (packetCarStatusDataNew == null)
                {
                    return;
                }

                if (header.m_playerCarIndex >= packetCarStatusDataNew.m_carStatusData.Length)
                {
                    return;
                }

                // A track or formula change keeps the stored packets but resets driver-tracking
                // state and clears flashback. This differs from the UID and session-type resets,
                // which also clear the packets and GlobalSimData.
                if (lastPacketSessionDataNew != null)
                {
                    if (packetSessionDataNew.sessionData2021.m_sessionType != lastPacketSessionDataNew.sessionData2021.m_sessionType || packetSessionDataNew.sessionData2021.m_trackId != lastPacketSessionDataNew.sessionData2021.m_trackId ||
                        packetSessionDataNew.sessionData2021.m_formula != lastPacketSessionDataNew.sessionData2021.m_formula)
                    {
                        flashback = false;
                        Reset_All_Data(false);
                    }
                }

                // Only handlers that produced display data set refreshLCD; it is cleared
                // afterwards either way.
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
            #endregion
        }

        #region Process Received Data
        /// <summary>
        /// Runs after each motion, lap, telemetry or status packet. Most of the work happens only
        /// when all four stored packets share one frame identifier, so values from different frames
        /// are never mixed. The method registers drivers, publishes the player's car state, updates
        /// laps, sectors and positions for every driver, and ends by clearing flashback.
        /// </summary>
        private void ProcessPackageEveryFrame(PacketType type)
        {
            if (packetSessionDataNew == null)
            {
                return;
            }

            if (packetSessionDataNew.sessionData2021.m_sessionType == SessionType.Unknown)
            {
                return;
            }

            if (packetLapDataNew == null)
            {
                return;
            }

            // Drivers are registered on every lap-carrying call, even when the four packets are
            // not yet from the same frame.
            AddDriver();

            if (packetMotionDataNew != null && packetCarTelemetryDataNew != null && packetCarStatusDataNew != null)
            {

                // Until the lap, motion, telemetry and status packets match, nothing else below
                // runs, so flashback stays set and no refresh is requested.
                if (packetLapDataNew.packetLapDataNew2021.m_header.m_frameIdentifier == packetMotionDataNew.m_header.m_frameIdentifier && packetLapDataNew.packetLapDataNew2021.m_header.m_frameIdentifier == packetCarTelemetryDataNew.m_header.m_frameIdentifier && packetLapDataNew.packetLapDataNew2021.m_header.m_frameIdentifier == packetCarStatusDataNew.m_header.m_frameIdentifier)
                {
                    // Left and right car indicators are forced off in time trial and OSQ sessions,
                    // and while the player is in the pit state with speed at or below zero.
                    // Otherwise they are computed from world positions.
                    if (packetSessionDataNew.sessionData2021.m_sessionType == SessionType.TT || packetSessionDataNew.sessionData2021.m_sessionType == SessionType.OSQ || (packetLapDataNew.packetLapDataNew2021.m_lapData[packetLapDataNew.packetLapDataNew2021.m_header.m_playerCarIndex].m_pitStatus > 0 && packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_speed <= 0))
                    {
                        GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.Car_Left, false);
                        GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.Car_Right, false);
                    }
                    else
                    {
                        CarLeftRightTestNew();
                    }

                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Elapsedtime, new CustomTimes(packetLapDataNew.packetLapDataNew2021.m_header.m_sessionTime, false, 1));
                    // The player's safety-car delta is published as a time, and its display colour
                    // is derived from the same value.
                    CustomTimes safteyCarDelta = new CustomTimes(packetLapDataNew.packetLapDataNew2021.m_lapData[packetLapDataNew.packetLapDataNew2021.m_header.m_playerCarIndex].m_safetyCarDelta, false, 3, true);
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.SC_Dlta, safteyCarDelta);
                    GlobalSimData.AddorUpdate_ColorDictionary(KeyShort.SC_Dlta, GlobalSimData.GetSafetyCarDeltaColor(safteyCarDelta));

                    // Each flag is true only for its own status value. A value not listed, such as
                    // 0 or 4, leaves all seven flags false.
                    sbyte vehicleFIAFlags = packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_vehicleFiaFlags;
                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlackFlag, vehicleFIAFlags == 8);
                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlueFlag, vehicleFIAFlags == 2);
                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.ChequeredFlag, vehicleFIAFlags == 6);
                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.DoubleYellow, vehicleFIAFlags == 7);
                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.GreenFlag, vehicleFIAFlags == 1);
                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.WhiteFlag, vehicleFIAFlags == 5);
                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.YellowFlag, vehicleFIAFlags == 3);

                    //safety car 
                    //val  = 1 when the SC is deployed and 2 when the VSC is deployed.
                    if (packetSessionDataNew.sessionData2021.m_safetyCarStatus == 1)
                    {                        
                        GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.SafetyCar, true);
                        GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.VSC, false);
                    }
                    else if (packetSessionDataNew.sessionData2021.m_safetyCarStatus == 2)
                    {                       
                        GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.SafetyCar, false);
                        GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.VSC, true);
                    }
                    else
                    {
                        GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.SafetyCar, false);
                        GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.VSC, false);
                    }


                    // The stored max gear is one less than the game's value, for example 8 becomes
                    // 7. The setters are called only when the value changes.
                    int maxGear = packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_maxGears;
                    if (GlobalSimData.GetMaxGear() != maxGear - 1)
                    {
                        GlobalSimData.SetMaxGear(maxGear - 1);
                    }
                    int maxRPM = packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_maxRPM;
                    if (GlobalSimData.GetMaxRPM() != maxRPM)
                    {
                        GlobalSimData.SetMaxRPM(maxRPM);
                    }

                    // Any non-zero pit limiter status lights the pit limiter LED.
                    GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.PitLimiter, Convert.ToBoolean(packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_pitLimiterStatus));


                    // DRS LEDs and values are published only for formula ids 0, 2 and 3; for other
                    // formulas the previous values stay as they were.
                    if (packetSessionDataNew.sessionData2021.m_formula == 0 || packetSessionDataNew.sessionData2021.m_formula == 2 || packetSessionDataNew.sessionData2021.m_formula == 3)
                    {
                        GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.DRS_NextZone, Convert.ToBoolean(packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_drsActivationDistance));
                        GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.DRS_Allowed, Convert.ToBoolean(packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_drsAllowed));
                        GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.DRS_Active, Convert.ToBoolean(packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_drs));

                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.DrsAllowed, Convert.ToBoolean(packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_drsAllowed));
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.DRS, Convert.ToBoolean(packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_drs));
                    }

                    // Each of the four driver aids raises its change event only when the value
                    // differs from the last frame. Both the stored value and the displayed value
                    // update together.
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
                            // The previous bias is kept so the change event can be skipped when
                            // the bias moves to or from 0.
                            byte lastbias = lastValues.BBias;
                            lastValues.BBias = packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_frontBrakeBias;
                            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.BBias, new CustomInt(lastValues.BBias));
                            //do not update if last bias or new bias is auto
                            if (lastbias != 0 && lastValues.BBias != 0)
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
                        // The first complete frame after a reset seeds the stored values and
                        // publishes them without raising any change event.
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

                    // ERS values are published only for formula ids 3 and 0. Example: a store
                    // energy of 2,000,000 gives Bat_Lvl 50.00 and a bar of 0.5. Deployed this lap
                    // of 1,000,000 gives 100.00 used and 300.00 left, with a remaining bar of
                    // 0.75, a used bar of 0.25 and a Kers value of 300.
                    if (packetSessionDataNew.sessionData2021.m_formula == 3 || packetSessionDataNew.sessionData2021.m_formula == 0)
                    {
                        var currentEnergy = packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_ersStoreEnergy / 4000000.0;
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Bat_Lvl, new CustomDouble(packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_ersStoreEnergy / 40000.0, false, 2));
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Bat_Lvl_Bar, currentEnergy);
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Kers_Bar, currentEnergy);

                        var ersDeployed = new CustomDouble(packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_ersDeployedThisLap / 10000.0, false, 2);
                        var ersKEnergy = new CustomDouble(400.0 - ersDeployed.val, false, 2);
                        var ersRemaining = ersKEnergy.val / 400.0;
                        var ersDeployedLeft = 1 - ersRemaining;

                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Kers, new CustomInt(Convert.ToInt32(ersKEnergy.val)));
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_LapUsed, ersDeployed);
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_LapLeft, ersKEnergy);
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_LapUsed_Bar, ersDeployedLeft);
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_LapLeft_Bar, ersRemaining);

                        // The mode is shown one-based, so a game value of 0 is published as 1. The
                        // change event fires only on a real change, never on the first value after
                        // a reset.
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

                    // The player's current lap defaults to the game's lap number minus one. The
                    // loop below raises it if the saved lap count or the distance covered show
                    // more.
                    int currentLap = packetLapDataNew.packetLapDataNew2021.m_lapData[packetLapDataNew.packetLapDataNew2021.m_header.m_playerCarIndex].m_currentLapNum - 1;
                    // Cleared each frame so positions from the previous frame are never passed on.
                    absolutPosDict = null;
                    bool updatedGaps = false;
                    foreach (int id in GlobalSimData.GetDriverIDs())
                    {
                        // Cars with result status below 2 are skipped entirely; AddDriver
                        // registers only the same set.
                        if (packetLapDataNew.packetLapDataNew2021.m_lapData[id].m_resultStatus >= 2)
                        {
                            #region Fetch Useful Data
                            int savedLapCount = GlobalSimData.GetDriversLapCount(id);
                            float carTrackPosition;
                            // Total distance is negative before a car first crosses the line, so
                            // the track length is added. With a 5000 m track, -200 gives 4800/5000
                            // = 0.96, so carLap is 0. A distance of 12,500 gives 2.5, so carLap is
                            // 2.
                            if (packetLapDataNew.packetLapDataNew2021.m_lapData[id].m_totalDistance < 0)
                            {
                                carTrackPosition = (packetLapDataNew.packetLapDataNew2021.m_lapData[id].m_totalDistance + packetSessionDataNew.sessionData2021.m_trackLength) / packetSessionDataNew.sessionData2021.m_trackLength;

                            }
                            else
                            {
                                carTrackPosition = packetLapDataNew.packetLapDataNew2021.m_lapData[id].m_totalDistance / packetSessionDataNew.sessionData2021.m_trackLength;
                            }
                            int carLap = (int)carTrackPosition;

                            float lapDistance = packetLapDataNew.packetLapDataNew2021.m_lapData[id].m_lapDistance;
                            // The game's sector is zero-based; this value is one-based. It is
                            // compared against sector 1 in the lap completion check.
                            int sector = packetLapDataNew.packetLapDataNew2021.m_lapData[id].m_sector + 1;
                            // A negative lap distance is moved onto the track the same way: on a
                            // 5000 m track, -100 becomes 4900, a lap position of 0.98.
                            if (packetLapDataNew.packetLapDataNew2021.m_lapData[id].m_lapDistance < 0)
                            {
                                lapDistance = packetSessionDataNew.sessionData2021.m_trackLength + packetLapDataNew.packetLapDataNew2021.m_lapData[id].m_lapDistance;
                            }
                            float CarLapPosition = lapDistance / packetSessionDataNew.sessionData2021.m_trackLength;
                            #endregion


                            // For the player, the larger of the distance lap, the saved lap count
                            // minus one, and the game's lap number minus one wins. For example,
                            // carLap 2, saved count 4 and game lap 4 give max(2, 3) = 3.
                            if (id == packetLapDataNew.packetLapDataNew2021.m_header.m_playerCarIndex)
                            {
                                currentLap = Math.Max(Math.Max(carLap, savedLapCount - 1), Math.Max(carLap, packetLapDataNew.packetLapDataNew2021.m_lapData[id].m_currentLapNum - 1));
                            }

                            #region Store Absoult Positions
                            byte carStatus = packetLapDataNew.packetLapDataNew2021.m_lapData[id].m_resultStatus;
                            // Statuses above 2 are treated as finished: 3 becomes Fin, 5 becomes
                            // DSQ, any other becomes DNF. The state is set once, the game position
                            // is recorded, and continue skips all lap and sector updates for that
                            // car.
                            if (carStatus > 2)
                            {
                                if (absolutPosDict == null)
                                {
                                    absolutPosDict = new Dictionary<int, int>();
                                }
                                if (!GlobalSimData.GetDriversFinishedState(id))
                                {
                                    updatedGaps = true;
                                    string finished_state;
                                    if (carStatus == 3)
                                    {
                                        finished_state = "Fin";
                                    }
                                    else if (carStatus == 5)
                                    {
                                        finished_state = "DSQ";
                                    }
                                    else
                                    {
                                        finished_state = "DNF";
                                    }
                                    GlobalSimData.SetDriversFinishedState(id, finished_state);
                                }
                                absolutPosDict.Add(id, packetLapDataNew.packetLapDataNew2021.m_lapData[id].m_carPosition);
                                continue;
                            }
                            #endregion

                            #region Process Penalty
                            // Penalties are whole seconds in the packet and are stored in
                            // milliseconds, only when they differ. For example, 5 becomes 5000.
                            if (packetLapDataNew.packetLapDataNew2021.m_lapData[id].m_penalties > 0)
                            {
                                CustomTimes existingValue = GlobalSimData.GetDriverTimePenaltiesList(id);
                                if (existingValue.totalTimeInMS != packetLapDataNew.packetLapDataNew2021.m_lapData[id].m_penalties * 1000)
                                {
                                    GlobalSimData.SetDriverTimePenalty(id, new CustomTimes(packetLapDataNew.packetLapDataNew2021.m_lapData[id].m_penalties * 1000, false, 0));
                                }
                            }
                            #endregion

                            #region Check if completed lap
                            // A new lap is recorded only once the car is in sector 1. Example:
                            // saved count 2 and carLap 2 gives 2 < 3, so lap index 2 is added with
                            // the game's last lap time. A car still short of sector 1 skips the
                            // rest of its updates this frame.
                            if (savedLapCount < carLap + 1)
                            {
                                if (sector != 1)
                                {
                                    continue;
                                }
                                updatedGaps = true;
                                GlobalSimData.AddLap(id, new CustomTimes(packetLapDataNew.packetLapDataNew2021.m_lapData[id].m_lastLapTimeInMS, false, 3), carLap, Confirmed.LapTimeConfirmed);

                            }
                            else if (savedLapCount != carLap + 1 && flashback)
                            {
                                updatedGaps = true;
                                if (lastPacketLapDataNew != null && packetLapDataNew.packetLapDataNew2021.m_lapData[id].m_sector > lastPacketLapDataNew.packetLapDataNew2021.m_lapData[id].m_sector)
                                {

                                    // Driver status 3 removes only sector 1; any other status
                                    // removes laps from savedLapCount - 1 starting at the new
                                    // one-based sector.
                                    if (packetLapDataNew.packetLapDataNew2021.m_lapData[id].m_driverStatus != 3)
                                    {
                                        GlobalSimData.RemoveLaps(id, savedLapCount - 1, packetLapDataNew.packetLapDataNew2021.m_lapData[id].m_sector + 1);
                                        if (lapHistoryReceived[id] > savedLapCount - 1)
                                        {
                                            lapHistoryReceived[id] = savedLapCount - 1;
                                        }
                                    }
                                    else
                                    {
                                        GlobalSimData.RemoveSector(id, 1);
                                    }                                   
                                }
                            }
                            #endregion

                            #region Update Current Sector
                            // Runs when the stored one-based sector differs from the game's.
                            // Outside a flashback the finished sector's time is recorded; during a
                            // flashback sectors are removed instead.
                            int s_check = GlobalSimData.GetDriversInSector(id);
                            if (s_check != packetLapDataNew.packetLapDataNew2021.m_lapData[id].m_sector + 1)
                            {
                                updatedGaps = true;
                                if (flashback)
                                {
                                    int removeFrom;
                                    if (lastPacketLapDataNew != null)
                                    {
                                        // Sectors are removed from the lower of the previous and
                                        // current sector, so a rewind across a sector boundary
                                        // removes both. For example, previous 2 and current 1
                                        // gives one-based 2, so removal starts at sector 2.
                                        removeFrom = Math.Min(lastPacketLapDataNew.packetLapDataNew2021.m_lapData[id].m_sector + 1, packetLapDataNew.packetLapDataNew2021.m_lapData[id].m_sector + 1);
                                    }
                                    else
                                    {
                                        removeFrom = packetLapDataNew.packetLapDataNew2021.m_lapData[id].m_sector + 1;
                                    }
                                    GlobalSimData.RemoveSector(id, removeFrom);
                                }
                                else
                                {

                                    // A zero-based sector of 0 records nothing here; sector 3
                                    // times enter through ProcessPacketSessionHistory when the lap
                                    // appears in history.
                                    int ssector = packetLapDataNew.packetLapDataNew2021.m_lapData[id].m_sector;
                                    if (ssector > 0)
                                    {
                                        CustomTimes time;
                                        if (ssector == 1)
                                        {
                                            // Entering sector 2 (zero-based 1) stores the sector 1
                                            // time, marked invalid if the current lap is flagged
                                            // invalid.
                                            time = new CustomTimes(packetLapDataNew.packetLapDataNew2021.m_lapData[id].m_sector1TimeInMS, Convert.ToBoolean(packetLapDataNew.packetLapDataNew2021.m_lapData[id].m_currentLapInvalid), 3);
                                        }
                                        else
                                        {
                                            if (s_check == 1)
                                            {
                                                //driver went from pit to s2 in one update, so update s1
                                                time = new CustomTimes(packetLapDataNew.packetLapDataNew2021.m_lapData[id].m_sector1TimeInMS, Convert.ToBoolean(packetLapDataNew.packetLapDataNew2021.m_lapData[id].m_currentLapInvalid), 3);
                                                GlobalSimData.AddCurrentSector(id, time, 1);
                                            }
                                            else if (GlobalSimData.GetSectortime(id, 0, 1).totalTimeInMS <= 0)
                                            {
                                                //if no s1 time, then update s1
                                                time = new CustomTimes(packetLapDataNew.packetLapDataNew2021.m_lapData[id].m_sector1TimeInMS, Convert.ToBoolean(packetLapDataNew.packetLapDataNew2021.m_lapData[id].m_currentLapInvalid), 3);
                                                GlobalSimData.AddCurrentSector(id, time, 1, false);
                                            }
                                            // Entering sector 3 (zero-based 2) stores the sector 2
                                            // time under sector index 2.
                                            time = new CustomTimes(packetLapDataNew.packetLapDataNew2021.m_lapData[id].m_sector2TimeInMS, Convert.ToBoolean(packetLapDataNew.packetLapDataNew2021.m_lapData[id].m_currentLapInvalid), 3);
                                        }
                                        GlobalSimData.AddCurrentSector(id, time, ssector);
                                    }
                                }
                            }
                            #endregion

                            #region Update Current Lap
                            // A positive current lap time in a race session raises RaceStart once
                            // and sets started, so later frames do not raise it again.
                            if (!started && packetLapDataNew.packetLapDataNew2021.m_lapData[id].m_currentLapTimeInMS > 0)
                            {
                                if (packetSessionDataNew.sessionData2021.m_sessionType >= SessionType.Race && packetSessionDataNew.sessionData2021.m_sessionType <= SessionType.Race_3)
                                {
                                    GlobalSimData.RaceStart();
                                    started = true;
                                }                                
                            }

                            // UpdateCurrentLapTime reports whether anything changed, and that
                            // decides whether positions and gaps are recalculated below.
                            if (GlobalSimData.UpdateCurrentLapTime(id, new CustomTimes(packetLapDataNew.packetLapDataNew2021.m_lapData[id].m_currentLapTimeInMS, Convert.ToBoolean(packetLapDataNew.packetLapDataNew2021.m_lapData[id].m_currentLapInvalid), 1), packetLapDataNew.packetLapDataNew2021.m_lapData[id].m_sector + 1, CarLapPosition, (PitState)packetLapDataNew.packetLapDataNew2021.m_lapData[id].m_pitStatus))
                            {
                                updatedGaps = true;
                            }
                            #endregion

                        }
                    }
                    //update positions if there are more active cars than positions, or the gaps have changed
                    if ((packetParticipantDataNew != null && GlobalSimData.GetPosCount() < packetParticipantDataNew.m_numActiveCars) || updatedGaps)
                    {
                        // Race sessions order cars with the finished positions collected above;
                        // other sessions use qualifying-style ordering.
                        if (packetSessionDataNew.sessionData2021.m_sessionType >= SessionType.Race && packetSessionDataNew.sessionData2021.m_sessionType <= SessionType.Race_3)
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

                    // Fuel is updated with the player's lap and lap fraction, using the raw lap
                    // distance over track length, and the flashback flag is passed on.
                    GlobalSimData.UpdateFuel(packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_fuelintank, packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_fuelCapacity, currentLap, packetLapDataNew.packetLapDataNew2021.m_lapData[packetLapDataNew.packetLapDataNew2021.m_header.m_playerCarIndex].m_lapDistance / packetSessionDataNew.sessionData2021.m_trackLength, true, flashback);
                    GlobalSimData.UpdateSpeedKPH(packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_speed);
                    GlobalSimData.UpdateRPM(packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_engineRPM);

                    // Above the last threshold the OSP latch turns on and the display percent is
                    // 1. With the default table the last threshold is 94, so 95 latches.
                    if (revPercentLED[15] < packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_revLightsPercent)
                    {
                        OSPCount = 0;
                        if (!OSP)//changed to OSP
                        {
                            OSP = true;
                            GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.OSP, OSP);
                            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.OrigRevPercent, new CustomDouble(1, false, 0));
                        }
                    }
                    else if (packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_revLightsPercent == 0)
                    {
                        // At zero percent a latched OSP clears only on the fifth consecutive zero
                        // frame, when OSPCount exceeds 4. Any frame above the last threshold
                        // resets the count.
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
                        if (OSP)
                        {
                            OSP = false;
                            GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.OSP, OSP);
                        }
                        int numOfLedWanted = 0;
                        // Finds the highest of the first 15 thresholds below the current percent.
                        // With the default table and 50%, index 6 (43) is the first match from the
                        // top, so 7 LEDs light and the published percent is 7 × 0.0667 = 0.4669.
                        for (int i = 14; i >= 0; i--)
                        {
                            if (revPercentLED[i] < packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_revLightsPercent)
                            {
                                numOfLedWanted = i + 1;
                                break;
                            }
                        }
                        double revPercent = numOfLedWanted * 0.0667;
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.OrigRevPercent, new CustomDouble(revPercent, false, 0));
                    }


                    GlobalSimData.UpdateGear(packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_gear);
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Throttle_Bar, packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_throttle);
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Brake_Bar, packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_brake);
                    // Clutch is scaled from the packet's 0–100 range to 0–1; throttle, brake and
                    // steering are passed through unscaled.
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Clutch_Bar, packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_clutch / 100.0);
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Steering_D_Bar, packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_steer);
                    GlobalSimData.UpdateTemperatureCelsius(KeyShort.FLTyretemp, packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_tyresInnerTemperatureFL);
                    GlobalSimData.UpdateTemperatureCelsius(KeyShort.FRTyretemp, packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_tyresInnerTemperatureFR);
                    GlobalSimData.UpdateTemperatureCelsius(KeyShort.RLTyretemp, packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_tyresInnerTemperatureRL);
                    GlobalSimData.UpdateTemperatureCelsius(KeyShort.RRTyretemp, packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_tyresInnerTemperatureRR);
                    GlobalSimData.UpdateTemperatureCelsius(KeyShort.FLBrakeTemp, packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_brakesTemperatureFL);
                    GlobalSimData.UpdateTemperatureCelsius(KeyShort.FRBrakeTemp, packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_brakesTemperatureFR);
                    GlobalSimData.UpdateTemperatureCelsius(KeyShort.RLBrakeTemp, packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_brakesTemperatureRL);
                    GlobalSimData.UpdateTemperatureCelsius(KeyShort.RRBrakeTemp, packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_brakesTemperatureRR);
                    GlobalSimData.UpdatePressure(KeyShort.FLTyrePress, Unit_Pressure.PSI, packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_tyresPressureFL);
                    GlobalSimData.UpdatePressure(KeyShort.FRTyrePress, Unit_Pressure.PSI, packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_tyresPressureFR);
                    GlobalSimData.UpdatePressure(KeyShort.RLTyrePress, Unit_Pressure.PSI, packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_tyresPressureRL);
                    GlobalSimData.UpdatePressure(KeyShort.RRTyrePress, Unit_Pressure.PSI, packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_tyresPressureRR);
                    GlobalSimData.UpdateTemperatureCelsius(KeyShort.OilTemp, packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_engineTemperature);

                    #region completed
                    // Visual compounds 16, 17 and 18 are labelled Soft, Medium and Hard, with the
                    // actual compound name in brackets. For example, visual 16 with actual 17
                    // gives "Soft (C4)".
                    if (packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_tyreVisualCompound == 16)
                    {
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Compound, "Soft (" + TiresList[packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_actualTyreCompound] + ")");                        
                        GlobalSimData.AddorUpdate_ColorDictionary(KeyShort.Compound, DynamicColors.Red);
                    }
                    else if (packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_tyreVisualCompound == 17)
                    {
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Compound, "Medium (" + TiresList[packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_actualTyreCompound] + ")");
                        GlobalSimData.AddorUpdate_ColorDictionary(KeyShort.Compound, DynamicColors.Yellow);
                    }
                    else if (packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_tyreVisualCompound == 18)
                    {
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Compound, "Hard (" + TiresList[packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_actualTyreCompound] + ")");
                        GlobalSimData.AddorUpdate_ColorDictionary(KeyShort.Compound, DynamicColors.White);
                    }
                    else if (packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_tyreVisualCompound >= 0 && packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_tyreVisualCompound < TiresList.Length)
                    {
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Compound, TiresList[packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_actualTyreCompound]);
                        if (packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_tyreVisualCompound == 7)
                        {                            
                            GlobalSimData.AddorUpdate_ColorDictionary(KeyShort.Compound, DynamicColors.Green);
                        }
                        else if (packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_tyreVisualCompound == 8)
                        {
                            GlobalSimData.AddorUpdate_ColorDictionary(KeyShort.Compound, DynamicColors.Blue);
                        }
                        else
                        {
                            GlobalSimData.AddorUpdate_ColorDictionary(KeyShort.Compound, DynamicColors.White);
                        }
                    }
                    else
                    {
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Compound, "Unknown");
                        GlobalSimData.AddorUpdate_ColorDictionary(KeyShort.Compound, DynamicColors.Orange);
                    }
                    #endregion


                    #region SetLOCKUPS
                    // Car speed is divided by 3.6 to turn km/h into m/s before it is compared with
                    // the four wheel speeds from the motion packet.
                    GlobalSimData.WheelLockups((packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_speed / 3.6), packetMotionDataNew.m_wheelSpeedFL, packetMotionDataNew.m_wheelSpeedFR, packetMotionDataNew.m_wheelSpeedRL, packetMotionDataNew.m_wheelSpeedRR);

                    #endregion


                    // These lines run only after a fully matched frame. Clearing flashback here
                    // means a rewind affects exactly one complete pass, and the saved lap packet
                    // becomes the baseline for the next sector comparison.
                    flashback = false;
                    refreshLCD = true;
                    lastPacketLapDataNew = packetLapDataNew;

                }
            }
            return;
        }

        /// <summary>
        /// Runs on every participants packet. Once per reset, and only if a session packet is
        /// known, it chooses the rev table from the player's team and formula. It then writes each
        /// registered driver's name and team name, but only when the value is missing or different.
        /// </summary>
        private void ProcessPackageParticipantsEveryFiveSeconds(PacketType type)
        {
            if (!isRevBytesSet && packetSessionDataNew != null)
            {
                SetRevArray(packetParticipantDataNew.m_participants[packetParticipantDataNew.m_header.m_playerCarIndex].m_teamId, packetSessionDataNew.sessionData2021.m_formula);
                isRevBytesSet = true;
            }

            foreach (int id in GlobalSimData.GetDriverIDs())
            {
                object lName = GlobalSimData.GetValue_Drivers_InfoDict(id, KeyShort.Name);
                bool doUpdate = false;
                if (lName == null)
                {
                    doUpdate = true;
                }
                else if (lName.ToString() != packetParticipantDataNew.m_participants[id].m_name)
                {
                    doUpdate = true;
                }
                if (doUpdate)
                {
                    GlobalSimData.AddorUpdate_Drivers_InfoDict(id, KeyShort.Name, packetParticipantDataNew.m_participants[id].m_name);
                }

                // Team ids that are not in teamsDict leave any existing Car value untouched.
                if (teamsDict.ContainsKey(packetParticipantDataNew.m_participants[id].m_teamId))
                {
                    string teamName = teamsDict[packetParticipantDataNew.m_participants[id].m_teamId];
                    lName = GlobalSimData.GetValue_Drivers_InfoDict(id, KeyShort.Car);
                    doUpdate = false;
                    if (lName == null)
                    {
                        doUpdate = true;
                    }
                    else if (lName.ToString() != teamName)
                    {
                        doUpdate = true;
                    }
                    if (doUpdate)
                    {
                        GlobalSimData.AddorUpdate_Drivers_InfoDict(id, KeyShort.Car, teamName);
                    }
                }
            }
        }

        /// <summary>
        /// Lazily allocates the per-car history arrays after a reset, then registers every car with
        /// result status 2 or higher that GlobalSimData does not yet know. It records the starting
        /// lap so history laps below it replace placeholders. Finally it keeps the player id in
        /// sync with the session packet's header.
        /// </summary>
        private void AddDriver()
        {
            if (packetSessionDataNew == null)
            {
                return;
            }

            if (packetLapDataNew == null)
            {
                return;
            }

            if (lapHistoryReceived == null || emptyLapsAdded == null)
            {
                lapHistoryReceived = new int[22];
                emptyLapsAdded = new int[22];
            }
            var existingDrivers = GlobalSimData.GetDriverIDs();
            int i;
            for (i = 0; i < packetLapDataNew.packetLapDataNew2021.m_lapData.Length; i++)
            {
                if (packetLapDataNew.packetLapDataNew2021.m_lapData[i].m_resultStatus >= 2)
                {
                    if (!existingDrivers.Contains(i))
                    {
                        // The driver starts with one less than the game's current lap. For
                        // example, lap 3 gives 2 completed laps, emptyLapsAdded is set to 3, and
                        // history application starts again at lap 1.
                        GlobalSimData.AddDriver(i, packetLapDataNew.packetLapDataNew2021.m_lapData[i].m_currentLapNum - 1, packetSessionDataNew.sessionData2021.m_trackLength);
                        emptyLapsAdded[i] = packetLapDataNew.packetLapDataNew2021.m_lapData[i].m_currentLapNum;
                        lapHistoryReceived[i] = 1;
                    }
                }

            }
            if (GlobalSimData.GetPlayerID() != packetSessionDataNew.sessionData2021.m_header.m_playerCarIndex)
            {
                GlobalSimData.SetPlayerID(packetSessionDataNew.sessionData2021.m_header.m_playerCarIndex);
            }
        }

        /// <summary>
        /// Runs for every session packet. The first one after a full reset publishes car class,
        /// track key, session and race length. Every packet updates air and track temperatures and
        /// the time left.
        /// </summary>
        private void ProcessPacketSessionDataNew()
        {
            if (lastPacketSessionDataNew == null)
            {
                //need to update car class, number of laps, track and session
                string carclass = GetCarClass(packetSessionDataNew.sessionData2021.m_formula);
                string session = GetSession(packetSessionDataNew.sessionData2021.m_sessionType);
                // The track key is built from the raw id, for example "TID_7". The display name
                // comes from TrackList22 at the same index.
                string track = "TID_" + packetSessionDataNew.sessionData2021.m_trackId.ToString();
                string subfolder = GetSubFolder(packetSessionDataNew.sessionData2021.m_networkGame);

                GlobalSimData.CarTrackSessionChange(simID.ToString(), carclass, track, session, subfolder);

                // Races are sized by total laps; every other session is sized by duration, taken
                // as seconds and stored in milliseconds. For example, 3600 becomes 3,600,000.
                if ((packetSessionDataNew.sessionData2021.m_sessionType >= SessionType.Race && packetSessionDataNew.sessionData2021.m_sessionType <= SessionType.Race_3))
                {
                    GlobalSimData.SetRaceLength(new RaceLength(packetSessionDataNew.sessionData2021.m_totalLaps));
                }
                else
                {
                    GlobalSimData.SetRaceLength(new RaceLength(new CustomTimes(packetSessionDataNew.sessionData2021.m_sessionDuration * 1000, false, 3)));
                }

                GlobalSimData.SetSessionName(session);
                GlobalSimData.SetTrackName(TrackList22[packetSessionDataNew.sessionData2021.m_trackId].Name);
                GlobalSimData.SetCarClassName(carclass);
            }
            // Stored before the temperature updates so ProcessPacket's change check compares
            // against this packet.
            lastPacketSessionDataNew = packetSessionDataNew;
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.AirTemp, packetSessionDataNew.sessionData2021.m_airTemperature);
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.TrackTemp, packetSessionDataNew.sessionData2021.m_trackTemperature);

            // Time left arrives in seconds and is published in milliseconds; 90 becomes 90,000.
            GlobalSimData.UpdateTimeLeft(new CustomTimes(packetSessionDataNew.sessionData2021.m_sessionTimeLeft * 1000, false, 1));
        }

        /// <summary>
        /// Converts the player's tyre wear into a remaining percentage as 100 minus wear. For
        /// example, wear 23.6 gives 76.4, published as the integer 76 and as a bar value of 0.764.
        /// The player index comes from the stored session packet's header, not from the damage
        /// packet.
        /// </summary>
        private void ProcessPacketCarDamageDataNew()
        {
            if (packetSessionDataNew == null)
            {
                return;
            }

            if (packetCarDamageDataNew == null)
            {
                return;
            }

            double tireslapRL = 100 - packetCarDamageDataNew.m_carDamageData[packetSessionDataNew.sessionData2021.m_header.m_playerCarIndex].m_tyresWearRL;
            double tireslapRR = 100 - packetCarDamageDataNew.m_carDamageData[packetSessionDataNew.sessionData2021.m_header.m_playerCarIndex].m_tyresWearRR;
            double tireslapFL = 100 - packetCarDamageDataNew.m_carDamageData[packetSessionDataNew.sessionData2021.m_header.m_playerCarIndex].m_tyresWearFL;
            double tireslapFR = 100 - packetCarDamageDataNew.m_carDamageData[packetSessionDataNew.sessionData2021.m_header.m_playerCarIndex].m_tyresWearFR;

            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_FL, new CustomInt(Convert.ToInt32(tireslapFL)));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_FR, new CustomInt(Convert.ToInt32(tireslapFR)));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_RL, new CustomInt(Convert.ToInt32(tireslapRL)));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_RR, new CustomInt(Convert.ToInt32(tireslapRR)));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_FL_Bar, new CustomDouble((tireslapFL / 100), false, 0));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_FR_Bar, new CustomDouble((tireslapFR / 100), false, 0));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_RL_Bar, new CustomDouble((tireslapRL / 100), false, 0));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_RR_Bar, new CustomDouble((tireslapRR / 100), false, 0));
        }

        /// <summary>
        /// Publishes the player's on-throttle and off-throttle differential and both anti-roll bars
        /// as integers, reading the index from the setup packet's own header.
        /// </summary>
        private void ProcessPacketCarSetupDataNew()
        {
            if (packetSessionDataNew == null)
            {
                return;
            }

            if (packetCarSetupDataNew == null)
            {
                return;
            }

            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Diff_1, new CustomInt(packetCarSetupDataNew.m_carSetups[packetCarSetupDataNew.m_header.m_playerCarIndex].m_Differential_onThrottle));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Diff_2, new CustomInt(packetCarSetupDataNew.m_carSetups[packetCarSetupDataNew.m_header.m_playerCarIndex].m_Differential_offThrottle));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.ARB_F, new CustomInt(packetCarSetupDataNew.m_carSetups[packetCarSetupDataNew.m_header.m_playerCarIndex].m_frontAntiRollBar));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.ARB_R, new CustomInt(packetCarSetupDataNew.m_carSetups[packetCarSetupDataNew.m_header.m_playerCarIndex].m_rearAntiRollBar));
        }

        /// <summary>
        /// Applies laps from the game's session history for one car. It replaces placeholder or
        /// already recorded laps, fills in sector 3 for the lap just finished, and appends laps
        /// that are not yet stored. If history reports fewer laps than already applied, as after a
        /// rewind, stored laps beyond it are removed.
        /// </summary>
        private void ProcessPacketSessionHistory(PacketType type)
        {
            if (!GlobalSimData.GetDriverIDs().Contains(packetSessionHistoryDataNew.m_carIdx))
            {
                return;
            }
            // The arrays are null from a reset until AddDriver runs, so history arriving in that
            // gap is ignored.
            if (lapHistoryReceived == null || emptyLapsAdded == null)
            {

                return;
            }

            int savedLapCount = GlobalSimData.GetDriversLapCount(packetSessionHistoryDataNew.m_carIdx);

            if (lapHistoryReceived[packetSessionHistoryDataNew.m_carIdx] < packetSessionHistoryDataNew.m_numLaps)
            {
                // History entry i - 1 holds lap i, and the loop stops before numLaps, so the
                // in-progress lap is never applied. For example, with 1 applied and numLaps 4,
                // laps 1 to 3 are taken from entries 0 to 2 and the counter ends at 4.
                for (int i = Math.Max(1, lapHistoryReceived[packetSessionHistoryDataNew.m_carIdx]); i < packetSessionHistoryDataNew.m_numLaps; i++)
                {
                    bool replace = false;
                    bool updateCurrent = false;
                    // Laps below the starting lap replace placeholders. The lap one below the
                    // saved count gets only its sector 3 confirmed, because the lap completion
                    // path already added it. Other lower laps are replaced, and anything newer is
                    // appended.
                    if (i < emptyLapsAdded[packetSessionHistoryDataNew.m_carIdx])
                    {
                        replace = true;
                    }
                    //if last 
                    else if (i == savedLapCount - 1)
                    {
                        updateCurrent = true;
                    }
                    else if (i < savedLapCount)
                    {
                        replace = true;
                    }
                    if (updateCurrent)
                    {
                        // Each validity bit marks its lap or sector valid; a missing bit makes
                        // that time invalid.
                        ValidFlag state = (ValidFlag)packetSessionHistoryDataNew.m_lapHistoryData[i - 1].m_lapValidBitFlags;                        
                        CustomTimes sec3 = new CustomTimes(packetSessionHistoryDataNew.m_lapHistoryData[i - 1].m_sector3TimeInMS, !state.HasFlag(ValidFlag.Sector_3), 3);
                        GlobalSimData.ReplaceUnconfirmedSector(packetSessionHistoryDataNew.m_carIdx, sec3, i);
                    }
                    else
                    {
                        ValidFlag state = (ValidFlag)packetSessionHistoryDataNew.m_lapHistoryData[i - 1].m_lapValidBitFlags;
                        CustomTimes lapTime = new CustomTimes(packetSessionHistoryDataNew.m_lapHistoryData[i - 1].m_lapTimeInMS, !state.HasFlag(ValidFlag.Lap), 3);
                        CustomTimes[] sectors = { new CustomTimes(packetSessionHistoryDataNew.m_lapHistoryData[i - 1].m_sector1TimeInMS, !state.HasFlag(ValidFlag.Sector_1), 3), new CustomTimes(packetSessionHistoryDataNew.m_lapHistoryData[i - 1].m_sector2TimeInMS, !state.HasFlag(ValidFlag.Sector_2), 3), new CustomTimes(packetSessionHistoryDataNew.m_lapHistoryData[i - 1].m_sector3TimeInMS, !state.HasFlag(ValidFlag.Sector_3), 3) };

                        Lap lap = new Lap(lapTime, sectors);
                        if (replace)
                        {
                            GlobalSimData.ReplaceLap(packetSessionHistoryDataNew.m_carIdx, lap, i);
                        }
                        else
                        {
                            // Appended laps are marked with lap and final sector confirmed, and
                            // sectors 1 and 2 are checked for new bests.
                            GlobalSimData.AddLap(packetSessionHistoryDataNew.m_carIdx, lap, i, Confirmed.LapAndFinalSectorConfirmed);
                            GlobalSimData.CheckBestSector(packetSessionHistoryDataNew.m_carIdx, i, 1);
                            GlobalSimData.CheckBestSector(packetSessionHistoryDataNew.m_carIdx, i, 2);
                        }
                    }
                    lapHistoryReceived[packetSessionHistoryDataNew.m_carIdx] = i + 1;

                }
            }
            else
            {
                // When history shrinks below what was applied, stored laps past the history count
                // are removed and the counter is set to it, so later history is applied from
                // there.
                if (lapHistoryReceived[packetSessionHistoryDataNew.m_carIdx] > packetSessionHistoryDataNew.m_numLaps)
                {
                    if (savedLapCount > packetSessionHistoryDataNew.m_numLaps)
                    {
                        GlobalSimData.RemoveLaps(packetSessionHistoryDataNew.m_carIdx, packetSessionHistoryDataNew.m_numLaps);
                    }
                    lapHistoryReceived[packetSessionHistoryDataNew.m_carIdx] = packetSessionHistoryDataNew.m_numLaps;
                }
            }
        }

        /// <summary>
        /// Runs when a final classification packet arrives. It sets the result state for drivers
        /// not yet marked, applies time penalties from the stored lap packet, and takes every
        /// registered driver's position from the classification. It then reorders positions and
        /// gaps for race or qualifying style and asks for a display refresh.
        /// </summary>
        private void ProcessPackageFinalClassification(PacketType type)
        {
            //when on finishline
            var drivers = GlobalSimData.GetDriverIDs();
            absolutPosDict = new Dictionary<int, int>();
            foreach (int id in drivers)
            {
                if (GlobalSimData.GetDriversFinishedState(id) == false)
                {

                    byte status = packetFinalClassificationDataNew.m_classificationData[id].finalClassificationDataNew2021.m_resultStatus;

                    string finished_state;
                    // Same mapping as the every-frame path: 3 is Fin, 5 is DSQ, anything else is
                    // DNF.
                    if (status == 3)
                    {
                        finished_state = "Fin";
                    }
                    else if (status == 5)
                    {
                        finished_state = "DSQ";
                    }
                    else
                    {
                        finished_state = "DNF";
                    }

                    GlobalSimData.SetDriversFinishedState(id, finished_state);
                }                

                if (packetLapDataNew.packetLapDataNew2021.m_lapData[id].m_penalties > 0)
                {
                    CustomTimes existingValue = GlobalSimData.GetDriverTimePenaltiesList(id);
                    if (existingValue.totalTimeInMS != packetLapDataNew.packetLapDataNew2021.m_lapData[id].m_penalties * 1000)
                    {
                        GlobalSimData.SetDriverTimePenalty(id, new CustomTimes(packetLapDataNew.packetLapDataNew2021.m_lapData[id].m_penalties * 1000, false, 0));
                    }
                }
                absolutPosDict.Add(id, packetFinalClassificationDataNew.m_classificationData[id].finalClassificationDataNew2021.m_position);
            }
            // Without a session packet the style of ordering cannot be chosen, so only a refresh
            // is requested.
            if (packetSessionDataNew == null)
            {
                refreshLCD = true;
                return;
            }          

            if ((packetSessionDataNew.sessionData2021.m_sessionType >= SessionType.Race && packetSessionDataNew.sessionData2021.m_sessionType <= SessionType.Race_3))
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

        private void ProcessPackageInLobbyTwicePerSecond(PacketType type)
        {
            
        }
        #endregion
        /// <summary>
        /// Builds the player's position and heading, and those of every other car with motion data,
        /// then lets CoordinateSystem decide whether cars are alongside on the left or right.
        /// Headings come from the angle of the forward direction vector, scaled by 32767f and
        /// offset by 90.
        /// </summary>
        private void CarLeftRightTestNew()
        {
            // The world Z value is passed as the second coordinate and Y as the third, so the
            // heading is computed in the X–Z plane.
            CarCoordinates centercarPlayer = new CarCoordinates(packetMotionDataNew.m_carMotionData[packetMotionDataNew.m_header.m_playerCarIndex].m_worldPositionX, packetMotionDataNew.m_carMotionData[packetMotionDataNew.m_header.m_playerCarIndex].m_worldPositionZ, packetMotionDataNew.m_carMotionData[packetMotionDataNew.m_header.m_playerCarIndex].m_worldPositionY);
            centercarPlayer.Angle = CoordinateSystem.GetAngleOfLineBetweenTwoPoints(centercarPlayer.X, centercarPlayer.Y, centercarPlayer.X + (packetMotionDataNew.m_carMotionData[packetMotionDataNew.m_header.m_playerCarIndex].m_worldForwardDirX / 32767f), centercarPlayer.Y + (packetMotionDataNew.m_carMotionData[packetMotionDataNew.m_header.m_playerCarIndex].m_worldForwardDirZ / 32767f)) + 90;

            List <CarCoordinates> playerCoordsList = new List<CarCoordinates>();

            for (int i = 0; i < packetMotionDataNew.m_carMotionData.Length; i++)
            {
                //Do not check player
                if (i != packetMotionDataNew.m_header.m_playerCarIndex)
                {
                    //check data exists
                    if (packetMotionDataNew.m_carMotionData[i].m_worldPositionX != 0 || packetMotionDataNew.m_carMotionData[i].m_worldPositionZ != 0 || packetMotionDataNew.m_carMotionData[i].m_worldPositionY != 0 || packetMotionDataNew.m_carMotionData[i].m_worldForwardDirX != 0 || packetMotionDataNew.m_carMotionData[i].m_worldForwardDirZ != 0 || packetMotionDataNew.m_carMotionData[i].m_worldForwardDirY != 0)
                    {
                        CarCoordinates point = new CarCoordinates(packetMotionDataNew.m_carMotionData[i].m_worldPositionX, packetMotionDataNew.m_carMotionData[i].m_worldPositionZ, packetMotionDataNew.m_carMotionData[i].m_worldPositionY);
                        point.Angle = CoordinateSystem.GetAngleOfLineBetweenTwoPoints(point.X, point.Y, point.X + (packetMotionDataNew.m_carMotionData[i].m_worldForwardDirX / 32767f), point.Y + (packetMotionDataNew.m_carMotionData[i].m_worldForwardDirZ / 32767f)) + 90;
                        playerCoordsList.Add(point);
                    }
                }
            }

            CoordinateSystem.CheckCarLeftAndRight(centercarPlayer, playerCoordsList);
        }

        /// <summary>
        /// Restores the per-session state to its start values. With clearPacketdata true it also
        /// drops every stored packet, clears GlobalSimData and resets the fuel unit. With false,
        /// stored packets and GlobalSimData stay, which ProcessPacket uses when only the track or
        /// formula changed.
        /// </summary>
        public void Reset_All_Data(bool clearPacketdata = true)
        {
            CoordinateSystem.SetCarDimensions(2f, 4.4f);
            // Team -1 with formula 0 matches no specific branch, so the default table is used
            // until the participants handler picks the team's table.
            SetRevArray(-1, 0);
            isRevBytesSet = false;
            started = false;
            OSP = false;
            OSPCount = 0;
            lapHistoryReceived = null;
            emptyLapsAdded = null;
            lastValues = null;
            ERSDeployMode = -1;
            #region Reset UDP Data
            if (clearPacketdata)
            {
                packetMotionDataNew = null;
                packetSessionDataNew = null;
                packetLapDataNew = null;
                packetParticipantDataNew = null;
                packetCarSetupDataNew = null;
                packetCarTelemetryDataNew = null;
                packetCarStatusDataNew = null;
                packetFinalClassificationDataNew = null;
                packetLobbyInfoDataNew = null;
                packetCarDamageDataNew = null;
                packetSessionHistoryDataNew = null;

                lastPacketSessionDataNew = null;
                GlobalSimData.Clear(3, true);
                GlobalSimData.SetOriginalFuelUnit(Unit_Fuel.Kilo, 0.75);
            }
            #endregion
        }

        /// <summary>
        /// Chooses the sixteen rev thresholds. Formula 2 or 7 takes precedence over any team;
        /// otherwise team ids 0, 1, 3, 8 and 9 share one table, team 2 has its own, and any other
        /// id falls back to the default table.
        /// </summary>
        private void SetRevArray(int teamId, byte formula)
        {
            //f2
            if (formula == 2 || formula == 7)
            {
                revPercentLED = new byte[16] { 30, 33, 37, 40, 43, 53, 56, 60, 63, 66, 71, 75, 78, 87, 95, 95 };
            }
            //f1
            else if (teamId == 0 || teamId == 1 || teamId == 3 || teamId == 8 || teamId == 9)
            {
                revPercentLED = new byte[16] { 6, 12, 18, 25, 31, 37, 43, 50, 56, 62, 68, 68, 68, 68, 68, 94 };                
            }
            else if (teamId == 2)
            {
                revPercentLED = new byte[16] { 18, 18, 18, 18, 18, 37, 37, 37, 37, 37, 68, 68, 68, 68, 68, 94 };
            }
            else
            {
                revPercentLED = new byte[16] { 6, 12, 18, 25, 31, 37, 43, 50, 56, 62, 68, 75, 81, 87, 93, 94 };
            }
        }

        /// <summary>
        /// Maps the session formula id to the car class name sent to CarTrackSessionChange. Ids 0
        /// and 3 both give "F1 Modern", and ids above 7 give "Unknown".
        /// </summary>
        private string GetCarClass(byte formulaID)
        {
            string formula = "Unknown";
            switch (formulaID)
            {
                case 0:
                    formula = "F1 Modern";
                    break;
                case 1:
                    formula = "F1 Classic";
                    break;
                case 2:
                    formula = "F2 2022";
                    break;
                case 3:
                    formula = "F1 Modern";
                    break;
                case 4:
                    formula = "Beta";
                    break;
                case 5:
                    formula = "Supercars";
                    break;
                case 6:
                    formula = "Esports";
                    break;
                case 7:
                    formula = "F2 2021";
                    break;
            }
            return formula;
        }

        /// <summary>
        /// Groups session types by their enum order: everything from P1 up to Q1 is practice, Q1
        /// through OSQ is qualifying, and Race through Race_3 is a race. This depends on the
        /// SessionType values keeping that order.
        /// </summary>
        private string GetSession(SessionType m_sessionType)
        {
            string val;
            if (m_sessionType == SessionType.Unknown)
            {
                val = "Unknown";
            }
            else if (m_sessionType >= SessionType.P1 && m_sessionType < SessionType.Q1)
            {
                val = "Practice";
            }
            else if (m_sessionType >= SessionType.Q1 && m_sessionType <= SessionType.OSQ)
            {
                val = "Qualy";
            }
            else if (m_sessionType >= SessionType.Race && m_sessionType <= SessionType.Race_3)
            {
                val = "Race";
            }
            else if (m_sessionType == SessionType.TT)
            {
                val = "TimeTrial";
            }
            else
            {
                val = "Unknown";
            }
            return val;
        }
        /// <summary>
        /// A network flag of exactly 1 selects "Online"; any other value gives "Offline".
        /// </summary>
        private string GetSubFolder(byte m_networkGame)
        {
            string val = "Offline";
            if (m_networkGame == 1)
            {
                val = "Online";
            }
            return val;
        }


        enum surface
        {
            Tarmac,
            Rumble_strip,
            Concrete,
            Rock,
            Gravel,
            Mud,
            Sand,
            Grass,
            Water,
            Cobblestone,
            Metal,
            Ridged,
        }

        internal enum FlagColours
        {
            NONE,
            GREEN,
            BLUE,
            YELLOW,
            SafetyCar,
            WHITE,
            CHEQUERED,
            Double_YELLOW,
            BLACK
        }


        /// <summary>
        /// Holds the player's last published driver-aid values, so ProcessPackageEveryFrame raises
        /// change events only when a value actually changes.
        /// </summary>
        private class LastValues
        {
            public byte ABS;
            public byte BBias;
            public byte FuelMix;
            public byte TC;
        }
    }
}
