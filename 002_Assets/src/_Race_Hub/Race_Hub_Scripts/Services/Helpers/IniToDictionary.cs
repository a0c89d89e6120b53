/*
 * Flattens every section of an INI file into a single dictionary and ignores the section names.
 * Each reader parses the file with FileIniDataParser and walks the sections and their keys in
 * order. For a given dictionary key, the first convertible entry wins. Entries whose value or key
 * does not convert are dropped silently, and a missing file gives an empty dictionary.
 */
using IniParser;
using System;
using System.Collections.Generic;
using System.IO;

namespace Race_Hub_Scripts.Services.Helpers
{
    /// <summary>
    /// Reads INI files into dictionaries of setting-values
    /// </summary>
    public static class IniToDictionary
    {
        /// <summary>
        /// Values are parsed with the invariant culture, so "1.5" reads as 1.5 whatever the system
        /// locale is.
        /// </summary>
        public static Dictionary<string, double> GetStringDoubleDictFromIni(string fullIniPath)
        {
            Dictionary<string, double> stringDoubleDict = new Dictionary<string, double>();
            // wenn Datei nicht existiert ==> leeren Dictionary zurückgeben
            if (!File.Exists(fullIniPath))
            {
                return stringDoubleDict;
            }
            FileIniDataParser ini_fileHandler = new FileIniDataParser();
            IniParser.Model.IniData parsedINI_File = ini_fileHandler.ReadFile(fullIniPath);

            foreach (IniParser.Model.SectionData section in parsedINI_File.Sections)
            {
                foreach (IniParser.Model.KeyData key in parsedINI_File.Sections[section.SectionName])
                {
                    // If "Gain=1" appears in [A] and "Gain=2" in [B], the result is 1. A
                    // non-numeric first value is not added, so a later numeric value with the same
                    // key is still taken.
                    if (!stringDoubleDict.ContainsKey(key.KeyName))
                    {                        
                        try
                        {
                            double value = Convert.ToDouble(key.Value, System.Globalization.CultureInfo.InvariantCulture);
                            stringDoubleDict.Add(key.KeyName, value);
                        }
                        catch { } // ignore values that are not numbers
                    }
                }
            }

            return stringDoubleDict;
        }

        /// <summary>
        /// Convert.ToInt32 accepts only whole numbers here, so values such as "2.5" throw and are
        /// skipped.
        /// </summary>
        public static Dictionary<string, int> GetStringIntDictFromIni(string fullIniPath)
        {
            Dictionary<string, int> stringIntDict = new Dictionary<string, int>();
            // wenn Datei nicht existiert ==> leeren Dictionary zurückgeben
            if (!File.Exists(fullIniPath))
            {
                return stringIntDict;
            }
            FileIniDataParser ini_fileHandler = new FileIniDataParser();
            IniParser.Model.IniData parsedINI_File = ini_fileHandler.ReadFile(fullIniPath);

            foreach (IniParser.Model.SectionData section in parsedINI_File.Sections)
            {
                foreach (IniParser.Model.KeyData key in parsedINI_File.Sections[section.SectionName])
                {
                    if (!stringIntDict.ContainsKey(key.KeyName))
                    {
                        try
                        {
                            int value = Convert.ToInt32(key.Value);
                            stringIntDict.Add(key.KeyName, value);
                        }
                        catch { } // ignore values that are not numbers
                    }
                }
            }

            return stringIntDict;
        }
        /// <summary>
        /// The roles are reversed: the key must be an integer and the value is kept as raw text.
        /// Keys "007" and "7" both convert to 7, so only the first of them is kept.
        /// </summary>
        public static Dictionary<int, string> GetIntStringDictFromIni(string fullIniPath)
        {
            Dictionary<int, string> intStringDict = new Dictionary<int, string>();
            // wenn Datei nicht existiert ==> leeren Dictionary zurückgeben
            if (!File.Exists(fullIniPath))
            {
                return intStringDict;
            }
            FileIniDataParser ini_fileHandler = new FileIniDataParser();
            IniParser.Model.IniData parsedINI_File = ini_fileHandler.ReadFile(fullIniPath);

            foreach (IniParser.Model.SectionData section in parsedINI_File.Sections)
            {
                foreach (IniParser.Model.KeyData key in parsedINI_File.Sections[section.SectionName])
                {                                      
                    try // Key = int MAC => value = Name
                    {
                        int MAC = Convert.ToInt32(key.KeyName);
                        if (intStringDict.ContainsKey(MAC))
                        {
                            continue;
                        }
                        string Name = key.Value;
                        intStringDict.Add(MAC, Name);
                    }
                    catch { } // ignore keys that are not numbers
                }
            }

            return intStringDict;
        }
    }
}
