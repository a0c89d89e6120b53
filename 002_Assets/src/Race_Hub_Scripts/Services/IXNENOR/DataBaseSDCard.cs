/*
 * Holds the in-memory index that RaceLcdSelfHandlingService builds for one SD card. It keeps the
 * card's raw table of contents, lookups from font numbers, layout numbers and sim ids to fonts,
 * TOC positions and layouts, and the local per-card folder paths the index was loaded from.
 * AllGameSettings groups game settings per sim at three levels.
 */
using Race_Hub_Scripts.Services.SimData;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;


namespace Race_Hub_Scripts.Services.IXNENOR
{
    internal class DataBaseSDCard
    {
        public IList<RawFile> TOC_List; // List to prevent multiple file reads while initializing

        public Dictionary<int, customFont> allFontsDict = new Dictionary<int, customFont>();
        public Dictionary<int, byte> loadedFonts = new Dictionary<int, byte>();
        /// <summary>
        /// Maps a layout number to the index of its background image entry in TOC_List, not to the
        /// image data itself.
        /// </summary>
        public Dictionary<int, int> bkGndImageDict = new Dictionary<int, int>();
        /// <summary>
        /// Maps a sim id to the TOC_List index of the first logo entry found for that sim.
        /// </summary>
        public Dictionary<Sim_ID, int> simLogoDict = new Dictionary<Sim_ID, int>();

        public Dictionary<int, Layout> layoutsDict = new Dictionary<int, Layout>(); // This is now where all layouts are handled
        /// <summary>
        /// The service fills this from the layoutsDict keys and sorts it ascending.
        /// </summary>
        public List<int> layoutIds = new List<int>(); // This is the ordered cache of ids from layoutsDict

        public AllGameSettings allGameSettings;

        public bool isZipConverted;
        public string IXNENOR_User_Folder;
        public string SD_GUID_Folder;
        public string V2_Folder_Layouts;
        public string V2_Folder_BKGNDS;
        public string V2_Folder_Images;
        public string V2_Folder_Fonts; 
        public string V2_Folder_Mappings;
        public string V2_Folder_Settings;

    }

    internal class AllGameSettings
    {
        public Dictionary<Sim_ID, Game_Settings> generalSettingsDict = new Dictionary<Sim_ID, Game_Settings>();
        /// <summary>
        /// The inner dictionary is keyed by a string per sim, one level below generalSettingsDict.
        /// </summary>
        public Dictionary<Sim_ID, Dictionary<string, Game_Settings>> carClassSettingsDict = new Dictionary<Sim_ID, Dictionary<string, Game_Settings>>();
        public Dictionary<Sim_ID, Dictionary<string, Game_Settings>> carSettingsDict = new Dictionary<Sim_ID, Dictionary<string, Game_Settings>>();
    }
}
