/*
 * Decodes UDP telemetry datagrams from the simulator and feeds the results into the shared
 * GlobalSimData store. The constructor fills lookup tables and resets state, then blocks in a
 * receive loop for as long as SimConnect reports the sim running, passing each datagram to
 * ProcessPacket. ProcessPacket reads the header, resets on a new session, flags time going
 * backward as a flashback, casts the body into the matching packet struct, caches it in a field
 * and calls that packet's handler. The per-frame handler waits until the motion, lap, telemetry
 * and status packets share one frame identifier. Handlers set refreshLCD, and ProcessPacket turns
 * that into one OnSimDataUpdated call per datagram.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Race_Hub_Scripts.Services.SimData.TemporaryObjects;
using Race_Hub_Scripts.Services.Helpers;
using static Race_Hub_Scripts.Services.Helpers.CoordinateSystem;
using Race_Hub_Scripts.Services.SimData;
using Race_Hub_Scripts.Services.SimData.UDP;
using static Assets.Race_Hub_Scripts.Services.SimData.GameClasses.F12021UDPFormat;

namespace Assets.Race_Hub_Scripts.Services.SimData.GameClasses
{

    /// <summary>
    /// All state lives in instance fields and is changed only by the constructor's receive loop,
    /// one datagram at a time. Creating an instance does not return until SimConnect.SimRunning
    /// reports false or the setup code throws.
    /// </summary>
    public class F1_2021
    {
        /// <summary>
        /// Latest converted packet of each kind. Each one is replaced whole when its packet
        /// arrives, and is null until then or after Reset_All_Data(true). Handlers combine these
        /// packets, so their values can come from different frames unless the frame identifiers are
        /// compared, as the per-frame handler does.
        /// </summary>
        private PacketMotionDataNew packetMotionDataNew;
        private PacketSessionDataNew packetSessionDataNew;
        private PacketLapDataNew packetLapDataNew;
        private PacketParticipantDataNew packetParticipantDataNew;
        private PacketCarSetupDataNew packetCarSetupDataNew;
        private PacketCarTelemetryDataNew packetCarTelemetryDataNew;
        private PacketCarStatusDataNew packetCarStatusDataNew;
        private PacketFinalClassificationDataNew packetFinalClassificationDataNew;
        private PacketLobbyInfoDataNew packetLobbyInfoDataNew;
        private PacketCarDamageDataNew packetCarDamageDataNew;
        private PacketSessionHistoryDataNew packetSessionHistoryDataNew;

        /// <summary>
        /// Session packet from the previous call to ProcessPacketSessionDataNew. Null means this
        /// session has not been announced yet, and that is what makes the one-time car, track and
        /// session setup run. ProcessPacket also compares it with the current session packet to
        /// detect a change of session type, track or formula.
        /// </summary>
        private PacketSessionDataNew lastPacketSessionDataNew;
        /// <summary>
        /// header is the datagram being processed. headerOld is the previous accepted one, so
        /// session UID, session time and frame identifier can be compared across datagrams.
        /// Reset_All_Data(true) zeroes headerOld, which turns off the UID comparison until a
        /// non-zero UID is stored again.
        /// </summary>
        private F12021UDPFormat.PacketHeader header;
        private F12021UDPFormat.PacketHeader headerOld;
        /// <summary>
        /// Maps car index to the position the game reports. The frame handler adds only cars whose
        /// result status is above 2, and it is null in a frame where no car qualifies. The final
        /// classification handler fills it for every known driver.
        /// </summary>
        private Dictionary<int, int> absolutPosDict;
        /// <summary>
        /// For each car index, the next history lap to write. AddDriver sets it to 1 and
        /// ProcessPacketSessionHistory moves it past each lap it writes. Reset_All_Data sizes the
        /// array to 22, so car indices must stay below 22.
        /// </summary>
        private int[] lapHistoryReceived;
        /// <summary>
        /// For each car index, the game's current lap number at the moment AddDriver registered the
        /// car. Session history laps below it are treated as historic and are written with
        /// ReplaceLap rather than AddLap.
        /// </summary>
        private int[] emptyLapsAdded;
        /// <summary>
        /// Maps team id to display name. The participants handler leaves a driver's Car entry
        /// unchanged when the team id is missing here. Dictionary.Add throws on a repeated key, so
        /// each id appears once, but the same name can sit under two ids.
        /// </summary>
        Dictionary<int, string> teamsDict;

        /// <summary>
        /// Copies of the session category and car class strings passed to CarTrackSessionChange on
        /// the first session packet of a session.
        /// </summary>
        private string sessionTypeLocal;
        private string carIDLocal;
        private SessionType OldSessionType;

        /// <summary>
        /// Set when session time or frame identifier goes backward in a datagram. The frame handler
        /// then removes laps and sectors instead of adding them, and clears the flag once a whole
        /// frame has been applied. A new session UID, or a change of session type, track or
        /// formula, also clears it.
        /// </summary>
        private bool flashback = false;
        /// <summary>
        /// The player's last published ABS, brake bias, fuel mix and traction control. Null after a
        /// reset; the next full frame then fills it and publishes all four without raising any
        /// change event.
        /// </summary>
        private LastValues lastValues;

        /// <summary>
        /// -1 means no deploy mode has been seen since the last reset, so the first value is only
        /// published. Each later differing value is published and also raises ERSDeployModeChange.
        /// The published value is the game's mode plus one, so mode 0 shows as 1.
        /// </summary>
        public int ERSDeployMode;
        /// <summary>
        /// Set by handlers that produced data to display. ProcessPacket raises OnSimDataUpdated
        /// when it is set and then clears it. If ProcessPacket returns early, the flag stays set
        /// and is handled on a later datagram.
        /// </summary>
        private bool refreshLCD = false;
        /// <summary>
        /// Over-shift state for the rev lights. It turns on when the game's rev percent is above
        /// the last threshold in revPercentLED. It turns off after five frames in a row at zero
        /// percent, or at once on a frame whose percent is in the normal range. OSPCount counts
        /// those zero-percent frames and restarts at 0 whenever the percent goes above the
        /// threshold again.
        /// </summary>
        private bool OSP = false;
        private int OSPCount = 0;
        /// <summary>
        /// Sixteen rev-percent thresholds picked by SetRevArray. Index 15 is the over-shift
        /// threshold and indices 0 to 14 decide how many LEDs count as lit. isRevBytesSet shows
        /// whether the table has been picked for the player's team; that happens once per reset, on
        /// the first participants packet after a session packet.
        /// </summary>
        byte[] revPercentLED;
        private bool isRevBytesSet = false;

        private enum surface
        {
            Tarmac = 0, Rumble_strip, Concrete, Rock, Gravel, Mud, Sand, Grass, Water, Cobblestone, Metal, Ridged
        }
        

        /// <summary>
        /// These values are compared as integers with m_vehicleFiaFlags in the frame handler.
        /// Member order sets the numbers, starting with NONE at 0, so inserting a member would
        /// shift every value after it.
        /// </summary>
        internal enum FlagColours
        {
          NONE  = 0,
          GREEN,
          BLUE,
          YELLOW,
          SafetyCar,
          WHITE,
          CHEQUERED,
          Double_YELLOW,
          BLACK,
        }

        /// <summary>
        /// Maps the session's formula byte to the car class name used for CarTrackSessionChange and
        /// SetCarName. Formulas 0 and 3 give the same name, and any value without a case, such as
        /// 4, gives Unknown.
        /// </summary>
        private string GetCarClass(byte formulaID)
        {
            switch (formulaID)
            {
                case 0: return "F1 Modern";
                case 1: return "F1 Classic";
                case 2: return "F2 2020";
                case 3: return "F1 Modern";
                case 7: return "F2 2021";
                default: return "Unknown";
            }
        }

        /// <summary>
        /// Puts the session type into one of four categories using the order of the SessionType
        /// enum: TT first, then the range Q1 to OSQ, then the two race values, then P1 up to just
        /// before Q1. A type outside all of these gives Unknown.
        /// </summary>
        private string GetSession(SessionType m_sessionType)
        {
            return m_sessionType == SessionType.TT ? "TimeTrial" : m_sessionType >= SessionType.Q1 && m_sessionType <= SessionType.OSQ ? "Qualy" : m_sessionType == SessionType.Race || m_sessionType == SessionType.Race_2 ? "Race" : m_sessionType >= SessionType.P1 && m_sessionType < SessionType.Q1 ? "Practice" : "Unknown";
        }

        /// <summary>
        /// Only the value 1 counts as online; 0 or any other byte gives Offline.
        /// </summary>
        private string GetSubFolder(byte m_networkGame)
        {
            var sub = "Offline";
            if (m_networkGame == 1) { sub = "Online"; }
            return sub;
        }

        /// <summary>
        /// Lookup tables indexed directly by values read from packets. TiresList slots 0 to 6 stay
        /// null and Driver_Names has unset slots. TrackList21 is indexed by m_trackId when a
        /// session is announced; an id of 30 or more raises IndexOutOfRangeException, and the
        /// receive loop's catch records it.
        /// </summary>
        private string[] TiresList = new string[22];
        private string[] Driver_Names = new string[124];
        private string[] Nationalities = new string[88];
        private Track[] TrackList21 = new Track[30];

        /// <summary>
        /// Passed to SimConnect.SimRunning to decide whether the loop keeps going, and passed as a
        /// string to CarTrackSessionChange.
        /// </summary>
        private Sim_ID simID = Sim_ID.F1_2021;


        /// <summary>
        /// All of this instance's work runs here. After filling the tables and resetting, it loops
        /// for as long as the sim runs. An exception inside one iteration is recorded and the loop
        /// goes on; an exception during setup is recorded and ends the constructor.
        /// </summary>
        public F1_2021(List<string> ProcessNames)
        {
            try
            {
                // Each entry holds Name, PlEnt, PlExit and length, indexed by the game's track id.
                // The session handler reads only Name from this table.
                TrackList21[0].Name = "Melbourne"; TrackList21[0].PlEnt = 4740; TrackList21[0].PlExit = 370; TrackList21[0].length = 5301;
                TrackList21[1].Name = "Paul Ricard"; TrackList21[1].PlEnt = 5580; TrackList21[1].PlExit = 510; TrackList21[1].length = 5815;
                TrackList21[2].Name = "Shanghai"; TrackList21[2].PlEnt = 5150; TrackList21[2].PlExit = 520; TrackList21[2].length = 5441;
                TrackList21[3].Name = "Sakhir"; TrackList21[3].PlEnt = 5200; TrackList21[3].PlExit = 690; TrackList21[3].length = 5409;
                TrackList21[4].Name = "Catalunya"; TrackList21[4].PlEnt = 4240; TrackList21[4].PlExit = 775; TrackList21[4].length = 4651;
                TrackList21[5].Name = "Monaco"; TrackList21[5].PlEnt = 2960; TrackList21[5].PlExit = 270; TrackList21[5].length = 3322;
                TrackList21[6].Name = "Montreal"; TrackList21[6].PlEnt = 3910; TrackList21[6].PlExit = 380; TrackList21[6].length = 4370;
                TrackList21[7].Name = "Silverstone"; TrackList21[7].PlEnt = 5340; TrackList21[7].PlExit = 655; TrackList21[7].length = 5896;
                TrackList21[8].Name = "Hockenheim"; TrackList21[8].PlEnt = 4200; TrackList21[8].PlExit = 570; TrackList21[8].length = 4572;
                TrackList21[9].Name = "Hungaroring"; TrackList21[9].PlEnt = 3940; TrackList21[9].PlExit = 610; TrackList21[9].length = 4378;
                TrackList21[10].Name = "Spa"; TrackList21[10].PlEnt = 6760; TrackList21[10].PlExit = 520; TrackList21[10].length = 7003;
                TrackList21[11].Name = "Monza"; TrackList21[11].PlEnt = 5620; TrackList21[11].PlExit = 880; TrackList21[11].length = 5797;
                TrackList21[12].Name = "Singapore"; TrackList21[12].PlEnt = 4750; TrackList21[12].PlExit = 530; TrackList21[12].length = 5059;
                TrackList21[13].Name = "Suzuka"; TrackList21[13].PlEnt = 5570; TrackList21[13].PlExit = 620; TrackList21[13].length = 5817;
                TrackList21[14].Name = "Abu Dhabi"; TrackList21[14].PlEnt = 5240; TrackList21[14].PlExit = 830; TrackList21[14].length = 5542;
                TrackList21[15].Name = "Texas"; TrackList21[15].PlEnt = 5220; TrackList21[15].PlExit = 600; TrackList21[15].length = 5515;
                TrackList21[16].Name = "Brazil"; TrackList21[16].PlEnt = 3890; TrackList21[16].PlExit = 970; TrackList21[16].length = 4293;
                TrackList21[17].Name = "Austria"; TrackList21[17].PlEnt = 3680; TrackList21[17].PlExit = 540; TrackList21[17].length = 4320;
                TrackList21[18].Name = "Sochi"; TrackList21[18].PlEnt = 5370; TrackList21[18].PlExit = 840; TrackList21[18].length = 5822;
                TrackList21[19].Name = "Mexico"; TrackList21[19].PlEnt = 4200; TrackList21[19].PlExit = 840; TrackList21[19].length = 4519;
                TrackList21[20].Name = "Baku"; TrackList21[20].PlEnt = 5620; TrackList21[20].PlExit = 620; TrackList21[20].length = 5994;
                TrackList21[21].Name = "Sakhir Short"; TrackList21[21].PlEnt = 3560; TrackList21[21].PlExit = 690; TrackList21[21].length = 3826;
                TrackList21[22].Name = "Silverstone Short"; TrackList21[22].PlEnt = 1900; TrackList21[22].PlExit = 840; TrackList21[22].length = 2100;
                TrackList21[23].Name = "Texas Short"; TrackList21[23].PlEnt = 2000; TrackList21[23].PlExit = 840; TrackList21[23].length = 2200;
                TrackList21[24].Name = "Suzuka Short"; TrackList21[24].PlEnt = 2000; TrackList21[24].PlExit = 840; TrackList21[24].length = 2300;
                TrackList21[25].Name = "Hanoi"; TrackList21[25].PlEnt = 5606; TrackList21[25].PlExit = 620; TrackList21[25].length = 5400;
                TrackList21[26].Name = "Zandvoort"; TrackList21[26].PlEnt = 4257; TrackList21[26].PlExit = 620; TrackList21[26].length = 3800;
                TrackList21[27].Name = "Imola"; TrackList21[27].PlEnt = 4257; TrackList21[27].PlExit = 620; TrackList21[27].length = 3800;
                TrackList21[28].Name = "Portimao"; TrackList21[28].PlEnt = 4257; TrackList21[28].PlExit = 620; TrackList21[28].length = 3800;
                TrackList21[29].Name = "Jeddas"; TrackList21[29].PlEnt = 4257; TrackList21[29].PlExit = 620; TrackList21[29].length = 3800;

                // Indexed by driver id; slots that are not assigned stay null.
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

                // Ids 0 to 9, 70 to 80 and 104 to 116 are filled. Some names are stored under two
                // ids, which the dictionary allows because only the keys must be unique.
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
                teamsDict.Add(70, "ART Grand Prix");
                teamsDict.Add(71, "Campos Racing");
                teamsDict.Add(72, "Carlin");
                teamsDict.Add(73, "Charouz Racing System");
                teamsDict.Add(74, "DAMS");
                teamsDict.Add(75, "Hitech Grand Prix");
                teamsDict.Add(76, "BWT");
                teamsDict.Add(77, "MP Motorsport");
                teamsDict.Add(78, "PREMA Racing");
                teamsDict.Add(79, "Trident");
                teamsDict.Add(80, "UNI-Virtuosi Racing");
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

                // Every slot from 0 to 87 is filled, so any nationality id in that range gives a
                // name.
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

                // Indexed by the actual tyre compound byte in the frame handler. Slots 0 to 6 stay
                // null, and string concatenation turns null into an empty string, so a compound in
                // that range would show as "Soft ()".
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

                // Clears cached packets and GlobalSimData before the first datagram, and picks the
                // default rev table.
                Reset_All_Data(true);

                // NoPacket becomes true once 2000 ms have passed since the last datagram without
                // any new data, and false again when the next datagram is processed.
                var NoPacket = true;
                var lastPacketReceivedAt = Environment.TickCount;

                // SimRunning is checked before every batch, so the loop ends within one iteration
                // after the sim stops.
                while (SimConnect.SimRunning(ProcessNames, simID))
                {
                    try
                    {
                        // GetData returns a batch of raw datagrams, or null when nothing is
                        // waiting.
                        var dataList = Receive.GetData();
                        if (dataList == null)
                        {
                            if (NoPacket == false)
                            {
                                // Environment.TickCount counts milliseconds. For example, a last
                                // datagram at 10,000 and a current tick of 12,001 turns NoPacket
                                // on.
                                if (lastPacketReceivedAt + 2000 < Environment.TickCount)
                                {
                                    NoPacket = true;
                                }
                            }
                            // Sleeping 1 ms keeps the empty-queue case from spinning the thread
                            // while it still polls often.
                            System.Threading.Thread.Sleep(1);
                            continue;
                        }

                        // Datagrams in a batch are handled in the order received, and the
                        // timestamp is renewed after each one.
                        foreach (var receiveBytes in dataList)
                        {
                            ProcessPacket(receiveBytes);
                            lastPacketReceivedAt = Environment.TickCount;
                            NoPacket = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Catching inside the loop means one bad datagram does not end the loop;
                        // the exception is added to GlobalSimData's list.
                        GlobalSimData.AddException(ex);
                    }
                }
            }
            catch (Exception e)
            {
                GlobalSimData.AddException(e);
            }
        }
        /// <summary>
        /// Order inside this method: check the header, do the session and rewind bookkeeping, then
        /// cast the full datagram into the struct for m_packetId, cache it and run its handler.
        /// Afterwards it compares the session with the last one handled and raises the update event
        /// if a handler set refreshLCD.
        /// </summary>
        private void ProcessPacket(byte[] receiveBytes)
        {
            if (receiveBytes == null) { return; }

            // The header sits at the start of every datagram, so it is read on its own first to
            // learn m_packetFormat and m_packetId before choosing the body type.
            header = ByteCaster.GetStructure<F12021UDPFormat.PacketHeader>(receiveBytes);
            // Datagrams whose format year is not 2021 are dropped without changing any state.
            if (header.m_packetFormat != 2021) { return; }

            // Event packets return here, before any header bookkeeping, so they never reset state
            // or mark a flashback.
            if (header.m_packetId == PacketType.Event) { return; }

            // A different non-zero session UID starts a fresh session, and everything is cleared,
            // cached packets and GlobalSimData included. Both UIDs must be non-zero, so the first
            // datagram after a reset never triggers this, because headerOld has just been zeroed.
            if (header.m_sessionUID != 0 && headerOld.m_sessionUID != 0 && header.m_sessionUID != headerOld.m_sessionUID)
            {
                flashback = false;
                Reset_All_Data(true);
            }
            // && binds tighter than ||, so a flashback is flagged when a non-zero session time
            // went backward or a non-zero frame number went backward. For example, a previous time
            // of 120.5 s and a new time of 118.0 s sets the flag.
            if (header.m_sessionTime != 0 && header.m_sessionTime < headerOld.m_sessionTime || header.m_frameIdentifier != 0 && header.m_frameIdentifier < headerOld.m_frameIdentifier)
            {
                flashback = true;
            }
            // Saved after both checks so the next datagram is compared with this one.
            headerOld = header;

            switch (header.m_packetId)
            {
                case PacketType.Motion:
                    {
                        // The same bytes are read again as the full packet struct and converted to
                        // the ...New form that all handlers read.
                        PacketMotionData tagpd = ByteCaster.GetStructure<PacketMotionData>(receiveBytes);
                        packetMotionDataNew = ToPacketMotionDataNew(tagpd);
                        ProcessPackageEveryFrame(header.m_packetId);                        
                    }
                    break;
                case PacketType.Session:
                    {
                        // The session packet gets its own type check because a new session type
                        // has to clear state before the session is announced.
                        var SessionData_ = ByteCaster.GetStructure<SessionData>(receiveBytes);
                        packetSessionDataNew = ToSessionDataNew(SessionData_);

                        // If the session type differs from the last handled session, everything is
                        // reset. The packet is then converted again because the reset set
                        // packetSessionDataNew to null. The reset also clears
                        // lastPacketSessionDataNew, so ProcessPacketSessionDataNew announces the
                        // new session right after.
                        if(lastPacketSessionDataNew != null)
                        {
                            if(packetSessionDataNew.m_sessionType != lastPacketSessionDataNew.m_sessionType)
                            {
                                Reset_All_Data(true);
                                packetSessionDataNew = ToSessionDataNew(SessionData_);
                            }
                        }
                        OldSessionType = packetSessionDataNew.m_sessionType;
                        ProcessPacketSessionDataNew();
                    }
                    break;
                case PacketType.Lap_Data:
                    {
                        PacketLapData tagpd = ByteCaster.GetStructure<PacketLapData>(receiveBytes);
                        // Lap data is cached before the per-frame handler runs, because that
                        // handler registers drivers from it even when the other per-frame packets
                        // are missing.
                        packetLapDataNew = ToPacketLapDataNew(tagpd);
                        ProcessPackageEveryFrame(header.m_packetId);

                    }
                    break;
                case PacketType.Event:
                    ByteCaster.GetStructure<EventData>(receiveBytes);
                    return;
                case PacketType.Participants:
                    {
                        PacketParticipantData tagpd = ByteCaster.GetStructure<PacketParticipantData>(receiveBytes);
                        packetParticipantDataNew = ToPacketParticipantDataNew(tagpd);
                        // Participant names and teams are applied only to drivers GlobalSimData
                        // already knows, and those drivers are created by AddDriver from lap data.
                        ProcessPackageParticipantsEveryFiveSeconds(header.m_packetId);
                    }
                    break;
                case PacketType.Car_Setups:
                    {
                        PacketCarSetupData tagpd = ByteCaster.GetStructure<PacketCarSetupData>(receiveBytes);
                        packetCarSetupDataNew = ToPacketCarSetupDataNew(tagpd);
                        // Setup values are published straight away; nothing waits for other
                        // packets.
                        ProcessPacketCarSetupDataNew();
                    }
                    break;
                case PacketType.Car_Telemetry:
                    {
                        PacketCarTelemetryData tagpd = ByteCaster.GetStructure<PacketCarTelemetryData>(receiveBytes);
                        packetCarTelemetryDataNew = ToPacketCarTelemetryDataNew(tagpd);
                        ProcessPackageEveryFrame(header.m_packetId);

                    }
                    break;
                case PacketType.Car_Status:
                    {
                        PacketCarStatusData tagpd = ByteCaster.GetStructure<PacketCarStatusData>(receiveBytes);
                        // The status packet also has to be present for the checks after the
                        // switch, which index it by the player's car.
                        packetCarStatusDataNew = ToPacketCarStatusDataNew(tagpd);
                        ProcessPackageEveryFrame(header.m_packetId);
                    }
                    break;
                case PacketType.Final_Classification:
                    {
                        PacketFinalClassificationData tagpd = ByteCaster.GetStructure<PacketFinalClassificationData>(receiveBytes);
                        packetFinalClassificationDataNew = ToPacketFinalClassificationDataNew(tagpd);
                        // Final classification reorders positions on its own, without waiting for
                        // a matching frame.
                        ProcessPackageFinalClassification(header.m_packetId);
                    }
                    break;
                case PacketType.Lobby_Info:
                    {
                        PacketLobbyInfoData tagpd = ByteCaster.GetStructure<PacketLobbyInfoData>(receiveBytes);
                        packetLobbyInfoDataNew = ToPacketLobbyInfoDataNew(tagpd);
                        ProcessPackageInLobbyTwicePerSecond(header.m_packetId);
                    }
                    break;
                case PacketType.Car_Damage:
                    {
                        PacketCarDamageData tagpd = ByteCaster.GetStructure<PacketCarDamageData>(receiveBytes);
                        packetCarDamageDataNew = ToPacketCarDamageDataNew(tagpd);
                        // Damage data is read with the session header's player index, so damage is
                        // published only after a session packet has arrived.
                        ProcessPacketCarDamageDataNew();
                    }
                    break;
                case PacketType.Session_History:
                    {
                        PacketSessionHistoryData tagpd = ByteCaster.GetStructure<PacketSessionHistoryData>(receiveBytes);
                        packetSessionHistoryDataNew = ToPacketSessionHistoryDataNew(tagpd);
                        // Each history packet covers one car, given by m_carIdx, so the per-car
                        // progress arrays decide which laps are still new.
                        ProcessPacketSessionHistory(header.m_packetId);
                    }
                    break;
                default:
                    break;
            }

            // The checks after dispatch need a session with a non-zero type and a status packet
            // that contains the player's index. Without them, no update event is raised for this
            // datagram, and refreshLCD stays set for a later one.
            if (packetSessionDataNew == null) { return; }
            if (packetSessionDataNew.m_sessionType == 0) { return; }

            if (packetCarStatusDataNew == null) { return; }
            if (header.m_playerCarIndex >= packetCarStatusDataNew.m_carStatusData.Length) { return; }

            // A change of session type, track or formula compared with the last handled session
            // packet resets derived state but keeps the cached packets. The reset runs with
            // clearPacketdata false, so lastPacketSessionDataNew is kept.
            if (lastPacketSessionDataNew != null)
            {
                if (packetSessionDataNew.m_sessionType != lastPacketSessionDataNew.m_sessionType || packetSessionDataNew.m_trackId != lastPacketSessionDataNew.m_trackId || packetSessionDataNew.m_formula != lastPacketSessionDataNew.m_formula)
                {
                    flashback = false;
                    Reset_All_Data(false);
                }
            }

            // Raised at most once per datagram, however many values the handlers changed.
            if (refreshLCD)
            {
                GlobalSimData.OnSimDataUpdated();
            }
            refreshLCD = false;
        }

        /// <summary>
        /// Runs after every motion, lap, telemetry or status packet. Drivers are registered from
        /// lap data as soon as session and lap packets exist. Everything else runs only when all
        /// four per-frame packets carry the lap packet's frame identifier, so flags, lap
        /// bookkeeping and car values all come from the same frame.
        /// </summary>
        private void ProcessPackageEveryFrame(F12021UDPFormat.PacketType type)
        {
            if (packetSessionDataNew == null) { return; }
            if (packetLapDataNew == null) { return; }
            AddDriver();

            if (packetMotionDataNew == null || packetCarTelemetryDataNew == null || packetCarStatusDataNew == null) { return; }
            if (packetMotionDataNew.m_header.m_frameIdentifier == packetLapDataNew.m_header.m_frameIdentifier && packetCarTelemetryDataNew.m_header.m_frameIdentifier == packetLapDataNew.m_header.m_frameIdentifier && packetCarStatusDataNew.m_header.m_frameIdentifier == packetLapDataNew.m_header.m_frameIdentifier)
            {
                // The left and right proximity LEDs are forced off in time trial, in the OSQ
                // session type, and when the player is in the pit at zero speed. && binds tighter
                // than ||, so the pit case needs both of its conditions.
                if (packetSessionDataNew.m_sessionType == SessionType.TT || packetSessionDataNew.m_sessionType == SessionType.OSQ || packetLapDataNew.m_lapData[packetLapDataNew.m_header.m_playerCarIndex].m_pitStatus > 0 && packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_speed <= 0)
                {
                    GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.Car_Left, false);
                    GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.Car_Right, false);
                }
                else
                {
                    CarLeftRight();
                }
                // Elapsed time comes from the lap packet's session time. The safety-car delta is
                // shown with three decimals and a sign, and GlobalSimData picks its colour.
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Elapsedtime, new CustomTimes(packetLapDataNew.m_header.m_sessionTime, false, 1, false, TimeType.Standard));
                var safetyCarDelta = new CustomTimes(packetLapDataNew.m_lapData[packetLapDataNew.m_header.m_playerCarIndex].m_safetyCarDelta, false, 3, true, TimeType.Standard);
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.SC_Dlta, safetyCarDelta);
                GlobalSimData.AddorUpdate_ColorDictionary(KeyShort.SC_Dlta, GlobalSimData.GetSafetyCarDeltaColor(safetyCarDelta));
                // Each of these seven switches turns its flag on only when m_vehicleFiaFlags
                // equals that FlagColours value and turns it off otherwise, so at most one of the
                // seven is on per frame. A value with no case here, such as NONE or SafetyCar,
                // turns all seven off.
                switch (packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_vehicleFiaFlags)
                {
                    case (int)FlagColours.BLACK:
                        GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlackFlag, true);
                        break;
                    default:
                        GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlackFlag, false);
                        break;
                }
                switch (packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_vehicleFiaFlags)
                {
                    case (int)FlagColours.BLUE:
                        GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlueFlag, true);
                        break;
                    default:
                        GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlueFlag, false);
                        break;
                }
                switch (packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_vehicleFiaFlags)
                {
                    case (int)FlagColours.CHEQUERED:
                        GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.ChequeredFlag, true);
                        break;
                    default:
                        GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.ChequeredFlag, false);
                        break;

                }
                switch (packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_vehicleFiaFlags)
                {
                    case (int)FlagColours.Double_YELLOW:
                        GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.DoubleYellow, true);
                        break;
                    default:
                        GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.DoubleYellow, false);
                        break;
                }

                switch (packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_vehicleFiaFlags)
                {
                    case (int)FlagColours.GREEN:
                        GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.GreenFlag, true);
                        break;
                    default:
                        GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.GreenFlag, false);
                        break;
                }
                switch (packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_vehicleFiaFlags)
                {
                    case (int)FlagColours.WHITE:
                        GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.WhiteFlag, true);
                        break;
                    default:
                        GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.WhiteFlag, false);
                        break;
                }
                switch (packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_vehicleFiaFlags)
                {
                    case (int)FlagColours.YELLOW:
                        GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.YellowFlag, true);
                        break;
                    default:
                        GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.YellowFlag, false);
                        break;
                }

                // Safety car status 1 turns on SafetyCar and 2 turns on VSC. 0 or any other value
                // turns both off.
                if (packetSessionDataNew.m_safetyCarStatus == 1)
                {
                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.SafetyCar, true);
                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.VSC, false);
                }
                else if (packetSessionDataNew.m_safetyCarStatus == 2)
                {
                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.SafetyCar, false);
                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.VSC, true);
                }
                else
                {
                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.SafetyCar, false);
                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.VSC, false);
                }
                // Max gear and max RPM are written only when they change. The game's gear count is
                // reduced by one before it is stored, so 9 becomes 8.
                var maxGear = GlobalSimData.GetMaxGear();
                if (maxGear != (packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_maxGears - 1))
                {
                    GlobalSimData.SetMaxGear(packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_maxGears - 1);
                }
                var m_maxRPMDevided = GlobalSimData.GetMaxRPM();
                if (m_maxRPMDevided != packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_maxRPM)
                {
                    GlobalSimData.SetMaxRPM(packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_maxRPM);
                }
                // Convert.ToBoolean treats any non-zero byte as true, here and in the DRS lines
                // below.
                GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.PitLimiter, Convert.ToBoolean(packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_pitLimiterStatus));
                // DRS values are written only for formulas 0, 2 and 3. Under any other formula
                // these entries keep whatever they last held.
                if (packetSessionDataNew.m_formula == 0 || packetSessionDataNew.m_formula == 2 || packetSessionDataNew.m_formula == 3) // F1 modern, F2 2020 or/and  F1 2020
                {
                    // DRS_NextZone is on whenever the activation distance is non-zero.
                    GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.DRS_NextZone, Convert.ToBoolean(packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_drsActivationDistance));
                    GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.DRS_Allowed, Convert.ToBoolean(packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_drsAllowed));
                    GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.DRS_Active, Convert.ToBoolean(packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_drs));
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.DrsAllowed, Convert.ToBoolean(packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_drsAllowed));
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.DRS, Convert.ToBoolean(packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_drs));
                }
                // Each setting is compared with its stored value. A change updates the stored
                // value, publishes it and raises the matching change event.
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
                        byte oldValue = lastValues.BBias;
                        lastValues.BBias = packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_frontBrakeBias;
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.BBias, new CustomInt(lastValues.BBias));
                        // The brake bias event is skipped when the old or the new value is 0, so
                        // moving away from a zero reading does not count as a change made by the
                        // driver.
                        if (oldValue != 0 && lastValues.BBias != 0)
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
                    // First full frame since a reset: all four values are stored and published,
                    // and no change event is raised.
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
                // ERS values are written for formulas 0 and 3 only. Stored energy is divided by
                // 4,000,000 for the bars and by 40,000 for the displayed level, so 2,000,000 gives
                // bars of 0.5 and a level of 50.
                if (packetSessionDataNew.m_formula == 3|| packetSessionDataNew.m_formula == 0)
                {
                    var batLvl = packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_ersStoreEnergy / 4000000d;
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Bat_Lvl, new CustomDouble(packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_ersStoreEnergy / 40000d, false, 2));
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Bat_Lvl_Bar, batLvl);
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Kers_Bar, batLvl);

                    // Energy deployed this lap is divided by 10,000 and subtracted from 400. For
                    // example, 1,000,000 deployed gives 100 used, 300 left, a left fraction of
                    // 0.75 and a used fraction of 0.25.
                    var elapsedtime = new CustomDouble(packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_ersDeployedThisLap / 10000d, false, 2);
                    var elapsedLeft = new CustomDouble(400 - elapsedtime.val, false, 2);
                    var elapsedLeftPercent = elapsedLeft.val / 400;
                    var elapsedUsedPercent = 1 - elapsedLeftPercent;

                    // Convert.ToInt32 rounds to the nearest integer and sends halves to the even
                    // neighbour, so 300.5 becomes 300.
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Kers, new CustomInt(Convert.ToInt32(elapsedLeft.val)));
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_LapUsed, elapsedtime);
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_LapLeft, elapsedLeft);
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_LapUsed_Bar, elapsedUsedPercent);
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_LapLeft_Bar, elapsedLeftPercent);

                    // The first mode seen after a reset is only published. Later changes are
                    // published and also raise ERSDeployModeChange.
                    if (ERSDeployMode == -1)
                    {
                        ERSDeployMode = packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_ersDeployMode;
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_DeployMode, new CustomInt((ERSDeployMode + 1)));
                    }
                    else if (ERSDeployMode != packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_ersDeployMode)
                    {
                        ERSDeployMode = packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_ersDeployMode;
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_DeployMode, new CustomInt((ERSDeployMode + 1)));
                        GlobalSimData.ERSDeployModeChange();
                    }
                }
                // Set back to null every frame. The loop creates it only when some driver's result
                // status is above 2; otherwise the race-style position update below receives null.
                absolutPosDict = null;
                var hasNewData = false;
                // hasNewData records whether any driver gained a lap, lost laps, changed sector or
                // reported a changed current lap. Positions and gaps are recalculated below only
                // when it is true, or when positions are missing.
                foreach (var driverID in GlobalSimData.GetDriverIDs())
                {
                    // Penalty seconds are stored as milliseconds and written only when the stored
                    // total differs, so a 5 s penalty becomes 5000 ms.
                    if (packetLapDataNew.m_lapData[driverID].m_penalties > 0)
                    {
                        var ctP = GlobalSimData.GetDriverTimePenaltiesList(driverID);
                        if (ctP.totalTimeInMS != packetLapDataNew.m_lapData[driverID].m_penalties * 1000)
                        {
                            GlobalSimData.SetDriverTimePenalty(driverID, new CustomTimes(packetLapDataNew.m_lapData[driverID].m_penalties * 1000));
                        }
                    }

                    // When the game's lap number is higher than the stored lap count, the finished
                    // lap is added with m_lastLapTimeInMS as lap currentLapNum - 1. When the count
                    // differs during a flashback, RemoveLaps is called with the game's lap and
                    // 1-based sector. For example, a stored count of 12 and a game lap of 11 after
                    // a rewind removes laps from lap 11.
                    var driversLapCount = GlobalSimData.GetDriversLapCount(driverID);
                    if (driversLapCount < packetLapDataNew.m_lapData[driverID].m_currentLapNum)
                    {
                        hasNewData = true;
                        GlobalSimData.AddLap(driverID, new CustomTimes(packetLapDataNew.m_lapData[driverID].m_lastLapTimeInMS, false, 3), packetLapDataNew.m_lapData[driverID].m_currentLapNum - 1, Confirmed.LapTimeConfirmed);
                        driversLapCount = GlobalSimData.GetDriversLapCount(driverID);
                    }
                    else if (driversLapCount != packetLapDataNew.m_lapData[driverID].m_currentLapNum && flashback)
                    {
                        hasNewData = true;
                        GlobalSimData.RemoveLaps(driverID, packetLapDataNew.m_lapData[driverID].m_currentLapNum, packetLapDataNew.m_lapData[driverID].m_sector + 1);
                        driversLapCount = GlobalSimData.GetDriversLapCount(driverID);
                    }

                    // The game counts sectors from 0 and GlobalSimData counts from 1, hence the +1
                    // comparisons. When the sector changes outside a flashback, the time of the
                    // sector just finished is added. Entering sector 2 adds sector 1's time.
                    // Entering sector 3 adds sector 2's time, and also sector 1's time first if
                    // the driver jumped straight from sector 1 or has no stored sector 1 time.
                    // Entering sector 1 adds nothing here.
                    var driversSector = GlobalSimData.GetDriversInSector(driverID);

                    if (driversSector != packetLapDataNew.m_lapData[driverID].m_sector + 1)
                    {
                        hasNewData = true;
                        if (flashback)
                        {
                            // During a rewind, RemoveSector is called with the game's current
                            // 1-based sector instead of adding a time.
                            GlobalSimData.RemoveSector(driverID, packetLapDataNew.m_lapData[driverID].m_sector + 1);
                        }
                        else
                        {
                            var addsector = packetLapDataNew.m_lapData[driverID].m_sector;
                            if (addsector > 0)
                            {
                                CustomTimes ct;
                                if (addsector == 1)
                                {
                                    ct = new CustomTimes(packetLapDataNew.m_lapData[driverID].m_sector1TimeInMS, Convert.ToBoolean(packetLapDataNew.m_lapData[driverID].m_currentLapInvalid), 3);
                                }
                                else
                                {
                                    // The driver was still in sector 1, so sector 1 was never
                                    // added; it is added here before sector 2.
                                    if (driversSector == 1)
                                    {
                                        ct = new CustomTimes(packetLapDataNew.m_lapData[driverID].m_sector1TimeInMS, Convert.ToBoolean(packetLapDataNew.m_lapData[driverID].m_currentLapInvalid), 3);
                                        GlobalSimData.AddCurrentSector(driverID, ct, 1, true);
                                    }
                                    else
                                    {
                                        // Sector 1 is filled in only when nothing larger than zero
                                        // is stored for it yet. This call passes false as the last
                                        // argument, unlike the other sector calls.
                                        if (GlobalSimData.GetSectortime(driverID, 0, 1).totalTimeInMS <= 0)
                                        {
                                            ct = new CustomTimes(packetLapDataNew.m_lapData[driverID].m_sector1TimeInMS, Convert.ToBoolean(packetLapDataNew.m_lapData[driverID].m_currentLapInvalid), 3);
                                            GlobalSimData.AddCurrentSector(driverID, ct, 1, false);
                                        }
                                    }

                                    ct = new CustomTimes(packetLapDataNew.m_lapData[driverID].m_sector2TimeInMS, Convert.ToBoolean(packetLapDataNew.m_lapData[driverID].m_currentLapInvalid), 3);
                                }
                                // addsector is the game's 0-based current sector, which is also
                                // the 1-based number of the sector just finished.
                                GlobalSimData.AddCurrentSector(driverID, ct, addsector, true);
                            }
                        }
                    }

                    // A result status above 2 takes the driver out of the running: 3 is shown as
                    // Fin, 5 as DSQ and any other value above 2 as DNF. The state is set once per
                    // driver, and the game's position is collected for race ordering. Such drivers
                    // no longer get current-lap updates.
                    var m_resultStatus = packetLapDataNew.m_lapData[driverID].m_resultStatus;
                    if (m_resultStatus > 2)
                    {
                        if(absolutPosDict == null)
                        {
                            absolutPosDict = new Dictionary<int, int>();
                        }
                        if (!GlobalSimData.GetDriversFinishedState(driverID))
                        {
                            string finishedState;
                            if (m_resultStatus == 3)
                            {
                                finishedState = "Fin";
                            }
                            else if (m_resultStatus == 5)
                            {
                                finishedState = "DSQ";
                            }
                            else
                            {
                                finishedState = "DNF";
                            }
                            GlobalSimData.SetDriversFinishedState(driverID, finishedState, false);
                        }
                        // Dictionary.Add throws on a repeated key; each driver id is visited once
                        // per frame and the dictionary is new each frame.
                        absolutPosDict.Add(driverID, packetLapDataNew.m_lapData[driverID].m_carPosition);

                    }
                    else
                    {
                        // Passes the running lap time with its invalid flag, the 1-based sector,
                        // the lap distance as a share of track length, and the pit status. A true
                        // result counts as new data for position updates.
                        if (GlobalSimData.UpdateCurrentLapTime(driverID, new CustomTimes(packetLapDataNew.m_lapData[driverID].m_currentLapTimeInMS, Convert.ToBoolean(packetLapDataNew.m_lapData[driverID].m_currentLapInvalid), 1), packetLapDataNew.m_lapData[driverID].m_sector + 1, packetLapDataNew.m_lapData[driverID].m_lapDistance / packetSessionDataNew.m_trackLength, (PitState)packetLapDataNew.m_lapData[driverID].m_pitStatus, false) == true)
                        {
                            hasNewData = true;
                        }
                    }
                }

                // The non-short-circuit | evaluates both sides. Positions and gaps are
                // recalculated when fewer positions exist than active cars or when anything above
                // changed. Race types use the game's positions from absolutPosDict; all other
                // sessions use the qualifying-style methods.
                if ((packetParticipantDataNew != null && GlobalSimData.GetPosCount() < packetParticipantDataNew.m_numActiveCars) | hasNewData) // update if pos count is changed or new data has been recieved
                {
                    if (packetSessionDataNew.m_sessionType == SessionType.Race || packetSessionDataNew.m_sessionType == SessionType.Race_2 || packetSessionDataNew.m_sessionType == SessionType.Race_3) 
                    {
                        GlobalSimData.UpdatePositionsRaceStyle(absolutPosDict);
                        GlobalSimData.UpdateGapsRaceStyle(1);
                    }
                    else
                    {
                        GlobalSimData.UpdatePositionsQualyStyle();
                        GlobalSimData.UpdateGapsQualyStyle();
                    }
                }
                // Fuel is updated with the player's finished-lap count and the share of the
                // current lap already covered, and the flashback flag is passed along.
                GlobalSimData.UpdateFuel(packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_fuelintank, packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_fuelCapacity, packetLapDataNew.m_lapData[packetLapDataNew.m_header.m_playerCarIndex].m_currentLapNum - 1, (double)packetLapDataNew.m_lapData[packetLapDataNew.m_header.m_playerCarIndex].m_lapDistance / packetSessionDataNew.m_trackLength, true, flashback);
                GlobalSimData.UpdateSpeedKPH(packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_speed);
                GlobalSimData.UpdateRPM(packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_engineRPM, true);
                // A percent above threshold 15 turns over-shift on and sets OrigRevPercent to 1. A
                // percent exactly equal to the threshold does not count as over-shift.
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
                    // Any percent in the normal range turns over-shift off at once, and OSPCount
                    // is left as it was.
                    if (OSP)
                    {
                        OSP = false;
                        GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.OSP, OSP);
                    }
                    // Counts down from threshold 14 and stops at the highest threshold below the
                    // game's percent. If thresholds 0 to 5 are below it and 6 is not, 6 LEDs are
                    // lit, and OrigRevPercent is 6 × 0.0667 = 0.4002. A percent at or below every
                    // threshold gives 0.
                    int LEDLitPer = 0;
                    for (int i = 14; i >= 0; i--)
                    {
                        if (revPercentLED[i] < packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_revLightsPercent)
                        {
                            LEDLitPer = i + 1;
                            break;
                        }
                    }
                    var origRevPercent = LEDLitPer * 0.0667;

                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.OrigRevPercent, new CustomDouble(origRevPercent, false, 0));
                }

                // Throttle, brake and steer are passed on as received. Clutch is divided by 100
                // for its bar, so 50 gives 0.5.
                GlobalSimData.UpdateGear(packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_gear);
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Throttle_Bar, packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_throttle);
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Brake_Bar, packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_brake);
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Clutch_Bar, packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_clutch / 100d);
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Steering_D_Bar, packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_steer);
                GlobalSimData.UpdateTemperatureCelsius(KeyShort.FLTyretemp, packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_tyresInnerTemperatureFL);
                GlobalSimData.UpdateTemperatureCelsius(KeyShort.FRTyretemp, packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_tyresInnerTemperatureFR);
                GlobalSimData.UpdateTemperatureCelsius(KeyShort.RLTyretemp, packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_tyresInnerTemperatureRL);
                GlobalSimData.UpdateTemperatureCelsius(KeyShort.RRTyretemp, packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_tyresInnerTemperatureRR);
                GlobalSimData.UpdateTemperatureCelsius(KeyShort.FLBrakeTemp, packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_brakesTemperatureFL);
                GlobalSimData.UpdateTemperatureCelsius(KeyShort.FRBrakeTemp, packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_brakesTemperatureFR);
                GlobalSimData.UpdateTemperatureCelsius(KeyShort.RLBrakeTemp, packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_brakesTemperatureRL);
                GlobalSimData.UpdateTemperatureCelsius(KeyShort.RRBrakeTemp, packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_brakesTemperatureRR);
                // Tyre pressures are passed in PSI.
                GlobalSimData.UpdatePressure(KeyShort.FLTyrePress, Unit_Pressure.PSI, packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_tyresPressureFL);
                GlobalSimData.UpdatePressure(KeyShort.FRTyrePress, Unit_Pressure.PSI, packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_tyresPressureFR);
                GlobalSimData.UpdatePressure(KeyShort.RLTyrePress, Unit_Pressure.PSI, packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_tyresPressureRL);
                GlobalSimData.UpdatePressure(KeyShort.RRTyrePress, Unit_Pressure.PSI, packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_tyresPressureRR);

                GlobalSimData.UpdateTemperatureCelsius(KeyShort.OilTemp, packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_engineTemperature);
                // Visual compounds 16, 17 and 18 get Soft, Medium and Hard labels with the actual
                // compound from TiresList in brackets; visual 16 with actual 18 gives "Soft (C3)".
                // Other visual values below TiresList's length show the actual compound's name, in
                // green for 7, blue for 8 and white otherwise. Anything else shows Unknown in
                // orange.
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
                // Speed is converted from km/h to m/s by dividing by 3.6, so 180 km/h becomes 50,
                // and WheelLockups compares it with each wheel's speed.
                GlobalSimData.WheelLockups(packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_speed / 3.6, packetMotionDataNew.m_wheelSpeedFL, packetMotionDataNew.m_wheelSpeedFR, packetMotionDataNew.m_wheelSpeedRL, packetMotionDataNew.m_wheelSpeedRR);
                // A whole frame has been applied, so the rewind flag is cleared and ProcessPacket
                // raises the update event.
                flashback = false;
                refreshLCD = true;
            }

        }

        /// <summary>
        /// Picks the rev table once per reset from the player's team and the session formula, which
        /// requires a session packet to have arrived. For each known driver it then writes Name and
        /// Car only when the stored value is missing or its text differs, so participants that did
        /// not change leave the store untouched.
        /// </summary>
        private void ProcessPackageParticipantsEveryFiveSeconds(F12021UDPFormat.PacketType type)
        {
            if (!isRevBytesSet && packetSessionDataNew != null)
            {
                // The team id is read from the participants packet at the header's player index;
                // the formula comes from the session packet.
                SetRevArray(packetParticipantDataNew.m_participants[packetParticipantDataNew.m_header.m_playerCarIndex].m_teamId, packetSessionDataNew.m_formula);
                isRevBytesSet = true;
            }
            string Team;
            object oldValue;
            bool DataNeedsUpdate;
            foreach (int driverID in GlobalSimData.GetDriverIDs())
            {
                oldValue = GlobalSimData.GetValue_Drivers_InfoDict(driverID, KeyShort.Name);
                DataNeedsUpdate = false;
                if (oldValue == null)
                {
                    DataNeedsUpdate = true;
                }
                else if (oldValue.ToString() != packetParticipantDataNew.m_participants[driverID].m_name)
                {
                    DataNeedsUpdate = true;
                }
                if (DataNeedsUpdate)
                {
                    GlobalSimData.AddorUpdate_Drivers_InfoDict(driverID, KeyShort.Name, packetParticipantDataNew.m_participants[driverID].m_name);
                }

                // A team id missing from teamsDict leaves Car as it was.
                if (teamsDict.ContainsKey(packetParticipantDataNew.m_participants[driverID].m_teamId))
                {
                    Team = teamsDict[packetParticipantDataNew.m_participants[driverID].m_teamId];
                    oldValue = GlobalSimData.GetValue_Drivers_InfoDict(driverID, KeyShort.Car);
                    DataNeedsUpdate = false;
                    if (oldValue == null)
                    {
                        DataNeedsUpdate = true;
                    }
                    else if (oldValue.ToString() != Team)
                    {
                        DataNeedsUpdate = true;
                    }
                    if (DataNeedsUpdate)
                    {
                        GlobalSimData.AddorUpdate_Drivers_InfoDict(driverID, KeyShort.Car, Team);
                    }
                }
            }
        }

        /// <summary>
        /// Registers every car slot whose result status is 2 or more and that GlobalSimData does
        /// not know yet, starting it at its finished-lap count. It records the lap at which the car
        /// joined so that history packets can tell older laps from new ones. It also keeps the
        /// player id equal to the session header's player index.
        /// </summary>
        private void AddDriver()
        {
            if (packetSessionDataNew == null) { return; }
            if (packetLapDataNew == null) { return; }
            // The id list is read once before the loop; each slot index is visited only once, so
            // no car is added twice in one call.
            var driverIDs = GlobalSimData.GetDriverIDs();

            for (int i = 0; i < packetLapDataNew.m_lapData.Length; i++)
            {
                if (packetLapDataNew.m_lapData[i].m_resultStatus >= 2)
                {
                    if (!driverIDs.Contains(i))
                    {
                        // A car seen for the first time on lap 4 is added with 3 finished laps,
                        // and emptyLapsAdded stores 4.
                        GlobalSimData.AddDriver(i, packetLapDataNew.m_lapData[i].m_currentLapNum - 1, packetSessionDataNew.m_trackLength);
                        emptyLapsAdded[i] = packetLapDataNew.m_lapData[i].m_currentLapNum;
                        lapHistoryReceived[i] = 1;
                    }
                }
            }
            if (GlobalSimData.GetPlayerID() != packetSessionDataNew.m_header.m_playerCarIndex)
            {
                GlobalSimData.SetPlayerID(packetSessionDataNew.m_header.m_playerCarIndex);
            }
        }
        
        /// <summary>
        /// On the first session packet after a reset, it announces the sim, car class, track id as
        /// TID_&lt;n&gt; (track 5 gives "TID_5"), session category and the Online or Offline
        /// folder. It sets the race length in laps for race types, or in milliseconds of session
        /// duration otherwise, and sets the display names. Air and track temperature and time left
        /// are updated on every session packet.
        /// </summary>
        private void ProcessPacketSessionDataNew()
        {
            if (lastPacketSessionDataNew == null)
            {
                var CarID = GetCarClass(packetSessionDataNew.m_formula);
                var Session = GetSession(packetSessionDataNew.m_sessionType);
                var TrackId = $"TID_{packetSessionDataNew.m_trackId}";
                var SubFolder = GetSubFolder(packetSessionDataNew.m_networkGame);
                sessionTypeLocal = Session;
                carIDLocal = CarID;
                GlobalSimData.CarTrackSessionChange(simID.ToString(), CarID, TrackId, Session, SubFolder);
                if (packetSessionDataNew.m_sessionType == SessionType.Race || packetSessionDataNew.m_sessionType == SessionType.Race_2 || packetSessionDataNew.m_sessionType == SessionType.Race_3)
                {
                    GlobalSimData.SetRaceLength(new RaceLength(packetSessionDataNew.m_totalLaps));
                }
                else
                {
                    // Session duration arrives in seconds, so 3600 becomes 3,600,000 ms.
                    GlobalSimData.SetRaceLength(new RaceLength(packetSessionDataNew.m_sessionDuration * 1000));
                }

                GlobalSimData.SetSessionName(Session);
                GlobalSimData.SetTrackName(TrackList21[packetSessionDataNew.m_trackId].Name);
                GlobalSimData.SetCarName(CarID);
                
            }
            // Storing the packet here stops the announcement block from running again until a
            // reset clears this field.
            lastPacketSessionDataNew = packetSessionDataNew;

            GlobalSimData.UpdateTemperatureCelsius(KeyShort.AirTemp, packetSessionDataNew.m_airTemperature);
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.TrackTemp, packetSessionDataNew.m_trackTemperature);
            // Seconds left are turned into milliseconds, so 90 becomes 90,000 ms.
            GlobalSimData.UpdateTimeLeft(new CustomTimes(packetSessionDataNew.m_sessionTimeLeft * 1000));
        }

        /// <summary>
        /// Wear arrives as percent worn and the display shows what is left: 23 worn gives 77 and a
        /// bar of 0.77. The player index comes from the session packet's header, not from the
        /// damage packet's.
        /// </summary>
        private void ProcessPacketCarDamageDataNew()
        {
            if (packetSessionDataNew == null) { return; }
            if (packetCarDamageDataNew == null) { return; }
            double wearFL = 100 - packetCarDamageDataNew.m_carDamageData[packetSessionDataNew.m_header.m_playerCarIndex].m_tyresWearFL;
            double wearFR = 100 - packetCarDamageDataNew.m_carDamageData[packetSessionDataNew.m_header.m_playerCarIndex].m_tyresWearFR;
            double wearRL = 100 - packetCarDamageDataNew.m_carDamageData[packetSessionDataNew.m_header.m_playerCarIndex].m_tyresWearRL;
            double wearRR = 100 - packetCarDamageDataNew.m_carDamageData[packetSessionDataNew.m_header.m_playerCarIndex].m_tyresWearRR;
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_FL, new CustomInt(Convert.ToInt32(wearFL)));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_FR, new CustomInt(Convert.ToInt32(wearFR)));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_RL, new CustomInt(Convert.ToInt32(wearRL)));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_RR, new CustomInt(Convert.ToInt32(wearRR)));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_FL_Bar, new CustomDouble(wearFL / 100, false, 0));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_FR_Bar, new CustomDouble(wearFR / 100, false, 0));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_RL_Bar, new CustomDouble(wearRL / 100, false, 0));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_RR_Bar, new CustomDouble(wearRR / 100, false, 0));
        }

        /// <summary>
        /// Publishes the player's differential and anti-roll bar values from every setup packet,
        /// unchanged.
        /// </summary>
        private void ProcessPacketCarSetupDataNew()
        {
            if (packetSessionDataNew == null) { return; }
            if (packetCarSetupDataNew == null) { return; }

            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Diff_1, new CustomInt(packetCarSetupDataNew.m_carSetups[packetCarSetupDataNew.m_header.m_playerCarIndex].m_Differential_onThrottle));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Diff_2, new CustomInt(packetCarSetupDataNew.m_carSetups[packetCarSetupDataNew.m_header.m_playerCarIndex].m_Differential_offThrottle));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.ARB_F, new CustomInt(packetCarSetupDataNew.m_carSetups[packetCarSetupDataNew.m_header.m_playerCarIndex].m_frontAntiRollBar));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.ARB_R, new CustomInt(packetCarSetupDataNew.m_carSetups[packetCarSetupDataNew.m_header.m_playerCarIndex].m_rearAntiRollBar));
        }

        /// <summary>
        /// Writes the laps in a car's history packet that have not been written yet. It starts at
        /// lapHistoryReceived (at least 1) and stops before m_numLaps, so the lap in progress is
        /// never read; entry i-1 of m_lapHistoryData is lap i. Laps before the car's join lap, or
        /// already stored, replace the stored lap. The lap just before the stored count gets only
        /// its sector 3 replaced. Newer laps are added as confirmed.
        /// </summary>
        private void ProcessPacketSessionHistory(F12021UDPFormat.PacketType type)
        {
            // Cars that AddDriver has not registered are skipped; their progress counters are not
            // touched.
            if (!GlobalSimData.GetDriverIDs().Contains(packetSessionHistoryDataNew.m_carIdx)) { return; }
            var driversLapCount = GlobalSimData.GetDriversLapCount(packetSessionHistoryDataNew.m_carIdx);
            // For example, a car that joined on lap 3 with 6 laps stored and m_numLaps 6: laps 1
            // and 2 are historic because they come before the join lap, laps 3 and 4 are historic
            // because they are below the stored count, and lap 5 gets only its sector 3 replaced.
            for (int i = Math.Max(1, lapHistoryReceived[packetSessionHistoryDataNew.m_carIdx]); i < packetSessionHistoryDataNew.m_numLaps; i++)
            {
                bool isHistoric = false;
                bool isUnconfirmed = false;
                if (i < emptyLapsAdded[packetSessionHistoryDataNew.m_carIdx])
                {
                    isHistoric = true;
                }
                else if (i == driversLapCount - 1)
                {
                    isUnconfirmed = true;
                }
                else if (i < driversLapCount)
                {
                    isHistoric = true;
                }

                if (isUnconfirmed)
                {
                    // A time is marked invalid when its bit is missing from m_lapValidBitFlags.
                    ValidFlag m_lapValidBitFlags = (ValidFlag)packetSessionHistoryDataNew.m_lapHistoryData[i - 1].m_lapValidBitFlags;
                    CustomTimes ct = new CustomTimes(packetSessionHistoryDataNew.m_lapHistoryData[i - 1].m_sector3TimeInMS, !m_lapValidBitFlags.HasFlag(ValidFlag.Sector_3));
                    GlobalSimData.ReplaceUnconfirmedSector(packetSessionHistoryDataNew.m_carIdx, ct, i);
                }
                else
                {
                    ValidFlag m_lapValidBitFlags = (ValidFlag)packetSessionHistoryDataNew.m_lapHistoryData[i - 1].m_lapValidBitFlags;
                    CustomTimes ctL = new CustomTimes(packetSessionHistoryDataNew.m_lapHistoryData[i - 1].m_lapTimeInMS, !m_lapValidBitFlags.HasFlag(ValidFlag.Lap));
                    CustomTimes[] ctS = new CustomTimes[3];
                    ctS[0] = new CustomTimes(packetSessionHistoryDataNew.m_lapHistoryData[i - 1].m_sector1TimeInMS, !m_lapValidBitFlags.HasFlag(ValidFlag.Sector_1));
                    ctS[1] = new CustomTimes(packetSessionHistoryDataNew.m_lapHistoryData[i - 1].m_sector2TimeInMS, !m_lapValidBitFlags.HasFlag(ValidFlag.Sector_2));
                    ctS[2] = new CustomTimes(packetSessionHistoryDataNew.m_lapHistoryData[i - 1].m_sector3TimeInMS, !m_lapValidBitFlags.HasFlag(ValidFlag.Sector_3));

                    var newLap = new Lap(ctL, ctS);
                    if (isHistoric)
                    {
                        GlobalSimData.ReplaceLap(packetSessionHistoryDataNew.m_carIdx, newLap, i);
                    }
                    else
                    {
                        GlobalSimData.AddLap(packetSessionHistoryDataNew.m_carIdx, newLap, i, Confirmed.LapAndFinalSectorConfirmed);
                    }
                }
                // Progress is saved after each lap, so a later packet starts at the next unwritten
                // lap, and laps written before an exception are not written again.
                lapHistoryReceived[packetSessionHistoryDataNew.m_carIdx] = i + 1;
            }

        }
        /// <summary>
        /// Marks every driver that is not finished yet with the final result status, refreshes
        /// penalties from the latest lap packet and collects each driver's classified position. It
        /// then orders positions race-style by those positions, or qualifying-style for other
        /// sessions, and asks for a display update.
        /// </summary>
        private void ProcessPackageFinalClassification(F12021UDPFormat.PacketType type)
        {  
            // Built fresh here so every known driver has an entry, unlike the frame handler, which
            // adds only drivers out of the running.
            absolutPosDict = new Dictionary<int, int>();

            foreach (var driver in GlobalSimData.GetDriverIDs())
            {
                if (!GlobalSimData.GetDriversFinishedState(driver))
                {
                    var m_resultStatus = packetFinalClassificationDataNew.m_classificationData[driver].m_resultStatus;
                    string finishedState;
                    // The mapping is the same as in the frame handler: 3 is Fin, 5 is DSQ and any
                    // other status is DNF.
                    if (m_resultStatus == 3)
                    {
                        finishedState = "Fin";
                    }
                    else if (m_resultStatus == 5)
                    {
                        finishedState = "DSQ";
                    }
                    else
                    {
                        finishedState = "DNF";
                    }
                    GlobalSimData.SetDriversFinishedState(driver, finishedState, false);
                }
                if (packetLapDataNew.m_lapData[driver].m_penalties > 0)
                {
                    if (GlobalSimData.GetDriverTimePenaltiesList(driver).totalTimeInMS != packetLapDataNew.m_lapData[driver].m_penalties * 1000)
                    {
                        GlobalSimData.SetDriverTimePenalty(driver, new CustomTimes(packetLapDataNew.m_lapData[driver].m_penalties * 1000));
                    }
                }

                absolutPosDict.Add(driver, packetFinalClassificationDataNew.m_classificationData[driver].m_position);
            }
            // Without a session packet the session type is unknown, so only the refresh is
            // requested.
            if (packetSessionDataNew == null) { refreshLCD = true; return; }

            if (packetSessionDataNew.m_sessionType == SessionType.Race || packetSessionDataNew.m_sessionType == SessionType.Race_2 || packetSessionDataNew.m_sessionType == SessionType.Race_3)
            {
                GlobalSimData.UpdatePositionsRaceStyle(absolutPosDict);
                GlobalSimData.UpdateGapsRaceStyle(1);
            }
            else
            {
                GlobalSimData.UpdatePositionsQualyStyle();
                GlobalSimData.UpdateGapsQualyStyle();
            }
            refreshLCD = true;
        }

        private void ProcessPackageInLobbyTwicePerSecond(F12021UDPFormat.PacketType type) { }

        /// <summary>
        /// Builds the player's car and every other car that has any non-zero position or direction
        /// value, then lets CheckCarLeftAndRight set the left and right LEDs. Each CarCoordinates
        /// gets X and Z as its first two values and Y as the third. Its heading is the angle of the
        /// line from the car to a point one scaled forward vector ahead, plus 90.
        /// </summary>
        private void CarLeftRight()
        {
            CarCoordinates hisCar = new CarCoordinates(packetMotionDataNew.m_carMotionData[packetMotionDataNew.m_header.m_playerCarIndex].m_worldPositionX, packetMotionDataNew.m_carMotionData[packetMotionDataNew.m_header.m_playerCarIndex].m_worldPositionZ, packetMotionDataNew.m_carMotionData[packetMotionDataNew.m_header.m_playerCarIndex].m_worldPositionY);
            // The forward direction components are divided by 32767 before they are added to the
            // position, and only X and Z are used for the angle.
            hisCar.Angle = CoordinateSystem.GetAngleOfLineBetweenTwoPoints(hisCar.X, hisCar.Y, hisCar.X + (packetMotionDataNew.m_carMotionData[packetMotionDataNew.m_header.m_playerCarIndex].m_worldForwardDirX / 32767F), hisCar.Y + (packetMotionDataNew.m_carMotionData[packetMotionDataNew.m_header.m_playerCarIndex].m_worldForwardDirZ / 32767F)) + 90;
            List<CarCoordinates> friendlyCarsList = new List<CarCoordinates>();
            for (int i = 0; i < packetMotionDataNew.m_carMotionData.Length; i++)
            {
                // Slots with all six values at zero are left out of the list.
                if (i != packetMotionDataNew.m_header.m_playerCarIndex && (packetMotionDataNew.m_carMotionData[i].m_worldPositionX != 0 || packetMotionDataNew.m_carMotionData[i].m_worldPositionZ != 0 || packetMotionDataNew.m_carMotionData[i].m_worldPositionY != 0 || packetMotionDataNew.m_carMotionData[i].m_worldForwardDirX != 0 || packetMotionDataNew.m_carMotionData[i].m_worldForwardDirZ != 0 || packetMotionDataNew.m_carMotionData[i].m_worldForwardDirY != 0))
                {
                    CarCoordinates friendlyCar = new CarCoordinates(packetMotionDataNew.m_carMotionData[i].m_worldPositionX, packetMotionDataNew.m_carMotionData[i].m_worldPositionZ, packetMotionDataNew.m_carMotionData[i].m_worldPositionY);
                    friendlyCar.Angle = CoordinateSystem.GetAngleOfLineBetweenTwoPoints(friendlyCar.X, friendlyCar.Y, friendlyCar.X + (packetMotionDataNew.m_carMotionData[i].m_worldForwardDirX / 32767F), friendlyCar.Y + (packetMotionDataNew.m_carMotionData[i].m_worldForwardDirZ / 32767F)) + 90;
                    friendlyCarsList.Add(friendlyCar);
                }
            }
            CoordinateSystem.CheckCarLeftAndRight(hisCar, friendlyCarsList);
        }

        /// <summary>
        /// Always resets the car size, the default rev table, over-shift, the per-car history
        /// counters, the stored settings and the ERS mode. With clearPacketdata it also drops every
        /// cached packet, zeroes headerOld, clears GlobalSimData and sets the original fuel unit.
        /// Without it, cached packets and lastPacketSessionDataNew are kept.
        /// </summary>
        public void Reset_All_Data(bool clearPacketdata = true)
        {
            CoordinateSystem.SetCarDimensions(2f, 4.4f);
            // Team -1 with formula 0 selects the default table; isRevBytesSet is cleared so the
            // participants handler picks the team's table again.
            SetRevArray(-1, 0);
            isRevBytesSet = false;
            OSP = false;
            OSPCount = 0;
            // New 22-slot arrays; AddDriver fills entries again as cars reappear in lap data.
            lapHistoryReceived = new int[22];
            emptyLapsAdded = new int[22];
            lastValues = null;
            ERSDeployMode = -1;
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
                // A zeroed header makes the next datagram skip the session UID comparison and the
                // rewind check against old values.
                headerOld = new F12021UDPFormat.PacketHeader();
                GlobalSimData.Clear(3);
                GlobalSimData.SetOriginalFuelUnit(Unit_Fuel.Kilo, 0.75F);
            }
            
        }

        /// <summary>
        /// Chooses the 16 thresholds by formula first and by team id second; formulas 2 and 7
        /// ignore the team. Team ids 0, 3 and 8 share one table, id 2 has its own, and every other
        /// id, including the -1 used on reset, gets the default table.
        /// </summary>
        private void SetRevArray(int teamId, byte formula)
        {
            if (formula == 2 || formula == 7) // F2 2020 or F2 2021
            {
                revPercentLED = new byte[] { 30, 33, 37, 40, 43, 53, 56, 60, 63, 66, 71, 75, 78, 87, 95, 95 };
            }
            else
            {
                switch (teamId)
                {
                    case 0:
                    case 3:
                    case 8:
                        revPercentLED = new byte[] { 6, 12, 18, 25, 31, 37, 43, 50, 56, 62, 68, 68, 68, 68, 68, 94 };
                        break;
                    default:
                        if (teamId == 2) // Red Bull
                        {
                            revPercentLED = new byte[] { 18, 18, 18, 18, 18, 37, 37, 37, 37, 37, 68, 68, 68, 68, 68, 94 };
                        }
                        else
                        {
                            revPercentLED = new byte[] { 6, 12, 18, 25, 31, 37, 43, 50, 56, 62, 68, 75, 81, 87, 93, 94 };
                        }
                        break;
                }
            }
        }
        /// <summary>
        /// The player's last published settings, one byte each like the packet fields, so changes
        /// can be detected from frame to frame.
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
