/*
 * Defines plain LED data types (colour, per-LED map entry and the enums they use) and a static
 * helper that loads configuration from disk into dictionaries. Layouts and game settings are read
 * by XmlSerializer, while INI files parsed with IniParser list which per-class and per-car XML
 * files to load and describe device input mappings. Each loader returns an empty or partial result
 * instead of throwing: unreadable files are reported through ErrorInformer or skipped, and later
 * files overwrite earlier entries that share a key. A small align routine pads or trims text to a
 * fixed width.
 */
using IniParser;
using IniParser.Model;
using Race_Hub_Scripts.Services.SimData;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Race_Hub_Scripts.Services.IXNENOR {
    /// <summary>
    /// Groups the LED types as nested classes and enums, so callers refer to them through
    /// TemporaryLEDObjects.
    /// </summary>
    public class TemporaryLEDObjects {
        /// <summary>
        /// The parameterless constructor lets XmlSerializer or object initialisers build an
        /// instance; channel values are stored as given, with no range check.
        /// </summary>
        public class LED_Color {
            public LED_Color () {

            }

            public LED_Color (int red, int green, int blue) {
                Red = red;
                Green = green;
                Blue = blue;
            }

            public int Red { get; set; }

            public int Green { get; set; }

            public int Blue { get; set; }
        }

        public class LED_Port_idx {
            public LED_Port_idx() { }
            /// <summary>
            /// Holds 27 entries, one for each LED_Num value before Max, so it can be indexed by a
            /// cast LED_Num.
            /// </summary>
            public static readonly int[] LED_Num_2_Port_Map = {
                38, 39, 34, 3, 7, 6, 5, 4, 0, 1, 23, 22, 21, 30,
                31, 24, 25, 26, 27, 29, 28, 11, 10, 8, 9, 13, 37
            };
        }

        /// <summary>
        /// Ties one LED to a state, a triggering event and a priority; Col stays null when no
        /// colour is passed.
        /// </summary>
        public class LED_Map {
            public LED_Num Num;
            public LED_State State;
            public LED_EventOld Event;
            public int Prio;
            public LED_Color Col;

            public LED_Map() { 
            }

            public LED_Map(LED_Num num, LED_State state, LED_EventOld LED_event, int priority, LED_Color col = null) {
                Num = num;
                State = state;
                Event = LED_event;
                Prio = priority;
                Col = col;
            }

            /// <summary>
            /// Casts the integers straight to the enums without validation, so out-of-range numbers
            /// become undefined enum values rather than errors.
            /// </summary>
            public LED_Map(int num, int state, int LED_event, int priority, LED_Color col = null) {
                Num = (LED_Num)num;
                State = (LED_State)state;
                Event = (LED_EventOld)LED_event;
                Prio = priority;
                Col = col;
            }
        };

        public enum LED_EventOld {
            Yellow_Flag,
            Double_Yellow,
            Safety_Car,
            VSC,
            Blue_Flag,
            Red_Flag,
            Black_Flag,
            White,
            Chequered,
            OSP,
            PitLimiter,
            DRS_NextZone,
            DRS_Allowed,
            DRS_Active,
            Lowfuel,
            ABS_Active,
            TC_Active,
            ESP_Active,
            LockUp_FL,
            LockUp_FR,
            LockUp_RL,
            LockUp_RR,
            isOverheating,
            Engine_Off,
            Ignition_Off,
            HandBrake,
            Car_Left,
            Car_Right,
            Left_Indicator,
            Right_Indicator,
            ParkingLights,
            HeadLights,
            HighBeam,
            LowBeam,

            /// <summary>
            /// Max is a sentinel placed after the last real event, so its numeric value equals the
            /// number of events.
            /// </summary>
            Max
        };

        public enum LED_Num {
            Blue_Right,
            Red_Right,
            Yellow_Right,
            Rev_15,
            Rev_14,
            Rev_13,
            Rev_12,
            Rev_11,
            Rev_10,
            Rev_9,
            Rev_8,
            Rev_7,
            Rev_6,
            Rev_5,
            Rev_4,
            Rev_3,
            Rev_2,
            Rev_1,
            Yellow_Left,
            Red_Left,
            Blue_Left,
            External_1,
            External_2,
            External_3,
            External_4,
            External_5,
            External_6,

            /// <summary>
            /// Max equals the LED count, 27, matching the length of LED_Num_2_Port_Map.
            /// </summary>
            Max
        };

        public enum LED_State {
            OFF,
            ON,
            Slow_Blink,
            Fast_Blink,
            Flash,

            Max
        };
    }

    internal static class IXNENORHelper {
        /// <summary>
        /// Returns an empty dictionary if the directory does not exist; layouts are keyed by their
        /// ID.
        /// </summary>
        internal static Dictionary<int, Layout> LoadAllLayoutsInDir(string directory, bool includeSpecialDir) {
            Dictionary<int, Layout> temp = new Dictionary<int, Layout>();
            if (!Directory.Exists(directory)) {
                return temp;
            }

            List<string> dirs = new List<string> { directory };
            if(includeSpecialDir) {
                // The path is built by plain concatenation, so directory must already end with a
                // backslash for the Special subfolder to be found.
                string path = directory + @"Special\";
                if (Directory.Exists(path)) {
                    dirs.Add(path);
                }
            }

            // The Special folder is scanned after the main one, so a layout there replaces a
            // main-folder layout with the same ID; within one folder duplicates resolve to
            // whichever file GetFiles returns last.
            foreach (string dir in dirs)
                foreach (FileInfo file in new DirectoryInfo(dir).GetFiles("*.xml")) {
                    Layout layout = LoadSingleLayout(file.FullName);
                    // Files that fail to load (null) or carry an ID of zero or less are ignored.
                    if (layout != null && layout.ID > 0) {
                        temp[layout.ID] = layout;
                    }
                }
            return temp;
        }

        /// <summary>
        /// Any exception while opening or deserialising is reported through ErrorInformer and
        /// turned into a null result.
        /// </summary>
        internal static Layout LoadSingleLayout(string fullFilePath) {
            Layout temp;
            try {
                using (FileStream stream = File.Open(fullFilePath, FileMode.Open)) {
                    XmlSerializer serializer = new XmlSerializer(typeof(Layout));
                    temp = (Layout)serializer.Deserialize(stream);
                }
            } catch (Exception ex) {
                ErrorInformer.AddMessageWithTrace("Exception = " + ex.Message, "");
                return null;
            }

            return temp;
        }

        internal static AllGameSettings LoadAllGameSettings(string SettingsFolderPath) {
            AllGameSettings temp = new AllGameSettings();
            // General.xml is stored under Sim_ID.Test as the shared fallback, replaced by a
            // default-constructed Game_Settings when the file is missing or unreadable, so that
            // entry is never null.
            temp.generalSettingsDict[Sim_ID.Test] = LoadSingleGameSetting(SettingsFolderPath + "General.xml");
            if (temp.generalSettingsDict[Sim_ID.Test] == null) {
                temp.generalSettingsDict[Sim_ID.Test] = new Game_Settings();
            }

            FileIniDataParser iniParser = new FileIniDataParser();
            // Steps through every integer from Sim_ID.AC up to 3054, including values that are not
            // named members, and relies on IsSimSupported to pick the real ones.
            for (Sim_ID iSim = Sim_ID.AC; (int)iSim < 3055; iSim++) {
                if (GlobalData.IsSimSupported(iSim)) {
                    // Every supported sim gets empty class and car dictionaries even when no INI
                    // exists, so lookups by sim ID do not miss.
                    temp.carClassSettingsDict[iSim] = new Dictionary<string, Game_Settings>();
                    temp.carSettingsDict[iSim] = new Dictionary<string, Game_Settings>();

                    //Load general settings for iSim, then class and car specific settings
                    Game_Settings tempGame_Settings = LoadSingleGameSetting(SettingsFolderPath + iSim.ToString() + ".xml");
                    // The per-sim general entry is only set when its XML loads, so a sim without
                    // one has no generalSettingsDict entry of its own.
                    if (tempGame_Settings != null) {
                        temp.generalSettingsDict[iSim] = tempGame_Settings;
                    }

                    string path = SettingsFolderPath + iSim.ToString() + "\\";
                    string iniPath = path + iSim.ToString() + ".ini";
                    if (File.Exists(iniPath)) {
                        // The INI maps names to file names: in the Class section each key is a
                        // class name and its value the XML file name under Class\, for example a
                        // key GT3 with value gt3 loads Class\gt3.xml and stores it under GT3.
                        IniData parsedIniData = iniParser.ReadFile(iniPath);
                        //Build Class Settings
                        if(parsedIniData.Sections.ContainsSection("Class")) {
                            foreach (KeyData iterClass in parsedIniData.Sections["Class"]) {
                                tempGame_Settings = LoadSingleGameSetting(path + @"Class\" + iterClass.Value + ".xml");
                                if (tempGame_Settings != null) {
                                    temp.carClassSettingsDict[iSim][iterClass.KeyName] = tempGame_Settings;
                                }
                            }
                        }
                        //Build Car Settings
                        if (parsedIniData.Sections.ContainsSection("Car")) {
                            // Same scheme as the Class section, reading Car\<value>.xml and keying
                            // the result by the INI key name; entries whose file fails to load are
                            // left out.
                            foreach (KeyData iterCar in parsedIniData.Sections["Car"]) {
                                tempGame_Settings = LoadSingleGameSetting(path + @"Car\" + iterCar.Value + ".xml");
                                if (tempGame_Settings != null) {
                                    temp.carSettingsDict[iSim][iterCar.KeyName] = tempGame_Settings;
                                }
                            }
                        }
                    }
                }
            }
            return temp;
        }

        internal static Game_Settings LoadSingleGameSetting(string fullFilePath) {
            // A missing file returns null silently; only read or deserialisation errors are
            // reported.
            if(!File.Exists(fullFilePath))
                return null;

            try {
                using (FileStream stream = File.Open(fullFilePath, FileMode.Open)) {
                    XmlSerializer serializer = new XmlSerializer(typeof(Game_Settings));
                    return (Game_Settings)serializer.Deserialize(stream);
                }
            } catch (Exception ex) {
                ErrorInformer.AddMessageWithTrace("Exception = " + ex.Message, "");
                return null;
            }
        }

        /// <summary>
        /// dir must end with a separator because file names are appended directly.
        /// </summary>
        internal static Dictionary<MappingName, Mapping> LoadMapping(Sim_ID simID, string dir) {
            Dictionary<MappingName, Mapping> temp = new Dictionary<MappingName, Mapping>();

            List<string> toLoad = new List<string>();
            if (File.Exists(dir + "General.ini"))
                toLoad.Add(dir + "General.ini");
            // The sim-specific INI is read only for IDs above 3000 and up to 3055, and after
            // General.ini, so its sections overwrite general mappings of the same name.
            if ((int)simID > 3000 && (int)simID <= 3055 && File.Exists(dir + simID.ToString() + ".ini"))
                toLoad.Add(dir + simID.ToString() + ".ini");
            if (toLoad.Count == 0)
                return temp;

            foreach (string curPath in toLoad) {
                var parser = new FileIniDataParser();
                var iniData = parser.ReadFile(curPath);

                foreach (SectionData iterSection in iniData.Sections) {
                    // Section names are first passed through CustomReplaceCharacter with an
                    // underscore so they can match MappingName member names; a name that still
                    // does not parse skips the whole section.
                    string toTest = Helpers.Misc.CustomReplaceCharacter(iterSection.SectionName, true, "_", true, false);
                    MappingName mapping;
                    try {
                        mapping = (MappingName)Enum.Parse(typeof(MappingName), toTest);
                    } catch {
                        continue;
                    }

                    // A section is used only if its mapping value lies between 1 and 49 and it has
                    // all four keys DevName, Offset, Value and GUID.
                    if (mapping > 0 && (int)mapping < 50 && iterSection.Keys.ContainsKey("DevName") 
                        && iterSection.Keys.ContainsKey("Offset") && iterSection.Keys.ContainsKey("Value") 
                        && iterSection.Keys.ContainsKey("GUID")) {
                        Mapping map = new Mapping();

                        //Load GUID
                        try {
                            // A GUID that cannot be parsed drops only this section, and the
                            // remaining sections are still processed.
                            map.GUID = new Guid(iterSection.Keys["GUID"]);
                        } catch {
                            continue;
                        }

                        //Load Offset
                        try {
                            // Enum.Parse accepts either a member name or a numeric string; the
                            // parsed offset must then fall between 0 and 268.
                            SharpDX.DirectInput.JoystickOffset offset = (SharpDX.DirectInput.JoystickOffset)Enum.Parse(typeof(SharpDX.DirectInput.JoystickOffset), iterSection.Keys["Offset"]);
                            if ((int)offset < 0 || (int)offset > 268)
                                continue;
                            map.Offset = offset;
                        } catch {
                            continue;
                        }

                        //Load Value
                        try {
                            // A non-numeric Value makes Convert.ToInt32 throw and the section is
                            // skipped.
                            map.Value = Convert.ToInt32(iterSection.Keys["Value"]);
                        } catch {
                            continue;
                        }

                        map.DevName = iterSection.Keys["DevName"];
                        // The entry is stored only after every field has been read, so a partly
                        // parsed section never reaches the dictionary.
                        temp[mapping] = map;
                    }
                }
            }

            return temp;
        }

        /// <summary>
        /// The align value "right" or any unrecognised value puts the padding before the text so it
        /// sits on the right; "scroll" is treated like "center".
        /// </summary>
        internal static string align(string line, int TotalLength, string align = "right", bool cutright = true) {
            string Left = "";
            string Right = "";
            string output = line;
            int LengthLine = 0;
            // A null line counts as length zero, so it is padded to TotalLength with spaces, since
            // concatenating null adds nothing.
            if (line != null)
                LengthLine = line.Length;
            int leftover = TotalLength - LengthLine;

            if (leftover > 0) {
                if (align == "left") {
                    Left = new string(' ', leftover);
                } else if (align == "center" || align == "scroll") {
                    int temporig = leftover / 2;
                    // For an odd leftover the extra space goes before the text: line "ab" with
                    // TotalLength 7 gives leftover 5, three spaces before and two after, "   ab
                    // ".
                    if ((leftover) % 2 != 0) {
                        Right = new string(' ', temporig + 1);
                    } else {
                        Right = new string(' ', temporig);
                    }
                    Left = new string(' ', temporig);
                } else {
                    Right = new string(' ', leftover);
                }
                // Right holds the padding placed before the line and Left the padding placed after
                // it.
                output = Right + line + Left;
            } else if (leftover < 0) {
                // When the text is too long, cutright keeps the first TotalLength characters,
                // otherwise the last: "abcdef" with TotalLength 4 gives leftover -2, so "abcd" or
                // "cdef".
                if (cutright)
                    output = line.Substring(0, LengthLine + leftover);
                else
                    output = line.Substring(Math.Abs(leftover));
            }
            return output;
        }
    }
}
