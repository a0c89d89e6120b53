/*
 * Collects small utilities. It adds a trailing path separator and toggles a file's read-only flag.
 * It splits or cleans strings using fixed sets of whitespace and characters not allowed in Windows
 * file names. It also decodes zero-terminated UTF-8 and UTF-16 text from byte buffers, converts
 * floats to and from hex bit patterns, and copies UDP and plug-in settings objects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace Race_Hub_Scripts.Services.Helpers
{
    public static class Misc
    {        
        /// <summary>
        /// A backslash is appended only when missing: "C:\Data" becomes "C:\Data\". A path ending
        /// in '/' still gets a backslash added.
        /// </summary>
        public static string AddDirSlash(string path)
        {
            if (!path.EndsWith(@"\"))
            {
                path += @"\";
            }
            return path;
        }

        /// <summary>
        /// Returns false when the file does not exist. Returns true without writing when the flag
        /// is already as requested. Otherwise it writes the attributes and reads them back,
        /// returning whether the change took effect.
        /// </summary>
        public static bool SetReadOnlyAttribute(string fullName, bool readOnly)
        {
            if(!File.Exists(fullName))
            {
                return false;
            }
            FileAttributes attributes = File.GetAttributes(fullName);
            if(CheckReadOnlyAttribute(attributes, readOnly))
            {
                return true;
            }
            File.SetAttributes(fullName, ChangeAttribute(attributes, readOnly));
            attributes = File.GetAttributes(fullName);
            return CheckReadOnlyAttribute(attributes, readOnly);
        }

        private static bool CheckReadOnlyAttribute(FileAttributes attributes, bool readOnly)
        {
            return attributes.HasFlag(FileAttributes.ReadOnly) == readOnly;
        }

        /// <summary>
        /// Only the ReadOnly bit is set or cleared; all other attributes are kept.
        /// </summary>
        private static FileAttributes ChangeAttribute(FileAttributes attributes, bool readOnly)
        {
            if(readOnly)
            {
                return attributes | FileAttributes.ReadOnly;
            }
            return attributes & ~FileAttributes.ReadOnly;
        }

        /// <summary>
        /// modified version of C#.string.Split function splitting a string at every occurence of the defined chars
        /// </summary>
        /// <param name="SourceString">String that should be splitted</param>
        /// <param name="Seperators">Chars on which to split</param>
        /// <param name="RemoveEmptyStrings">bool to manipulate the 'EmptyString-behaviour' similar to it's use in other programming languages</param>
        /// <returns>Return the splitted String in an array ..</returns>
        public static string[] CustomSplitString(string SourceString, char[] Seperators, bool RemoveEmptyStrings = true)
        {
            // array output splitted, empty entries removed if desired
            StringSplitOptions opt = StringSplitOptions.RemoveEmptyEntries;
            // With the default, "a,,b" split on ',' gives ["a","b"]; with RemoveEmptyStrings false
            // it gives ["a","","b"].
            if (!RemoveEmptyStrings)
            {
                opt = StringSplitOptions.None;
            }

            return SourceString.Split(Seperators, opt);
        }

        /// <summary>
        /// Whitespace here means only space and tab. If both flags are false, the result is an
        /// empty array and not the unsplit input.
        /// </summary>
        public static string[] CustomSplitString(string SourceString, bool WhiteSpace, bool ForbiddenCharacters = true, bool RemoveEmptyStrings = true)
        {
            char[] forbiddenCharacters;
            if (WhiteSpace && ForbiddenCharacters)
            {
                forbiddenCharacters = new char[] { ' ', '\t', '<', '>', '*', '\"', '/', '\\', '|', '?', ':' };
            }
            else if (ForbiddenCharacters)
            {
                forbiddenCharacters = new char[] { '<', '>', '*', '\"', '/', '\\', '|', '?', ':' };
            }
            else if (WhiteSpace)
            {
                forbiddenCharacters = new char[] { ' ', '\t' };
            }
            else
            {
                return new string[0];
            }
            return CustomSplitString(SourceString, forbiddenCharacters, RemoveEmptyStrings);
        }

        /// <summary>
        /// Every run of characters from the chosen set becomes a single Replace, and runs at either
        /// end are removed. With both sets and Replace "_", "a  b:c" becomes "a_b_c" and " x "
        /// becomes "x". If both flags are false, the result is "".
        /// </summary>
        public static string CustomReplaceCharacter(string SourceString, bool WhiteSpace, string Replace = "", bool ForbiddenCharacters = true, bool allowReplaceCharactersInReplaceString = false)
        {
            string result = "";
            char[] forbiddenCharacters;
            if (WhiteSpace && ForbiddenCharacters)
            {
                forbiddenCharacters = new char[] { ' ', '\t', '<', '>', '*', '\"', '/', '\\', '|', '?', ':' };
            }
            else if (ForbiddenCharacters)
            {
                forbiddenCharacters = new char[] { '<', '>', '*', '\"', '/', '\\', '|', '?', ':' };
            }
            else if (WhiteSpace)
            {
                forbiddenCharacters = new char[] { ' ', '\t' };
            }
            else
            {
                return "";
            }
            // check replaceString for Forbidden Characters
            if (!allowReplaceCharactersInReplaceString)
            {
                // Characters from the set are removed from Replace by splitting on them and
                // joining the pieces, so a Replace of " _" becomes "_".
                string InspectedReplace = "";
                string[] forbiddenCharsInReplaceString = CustomSplitString(Replace, forbiddenCharacters, true);
                for (int i = 0; i < forbiddenCharsInReplaceString.Length; i++)
                {
                    InspectedReplace += forbiddenCharsInReplaceString[i];
                }
                Replace = InspectedReplace;
            }
            // replace the forbidden characters
            string[] splittedString = CustomSplitString(SourceString, forbiddenCharacters, true);
            // An input made only of set characters splits into nothing, so the result stays "".
            if (splittedString.Length >= 1)
            {
                result = splittedString[0];
                for (int i = 1; i < splittedString.Length; i++)
                {
                    result += Replace + splittedString[i];
                }
            }
            return result;
        }

        /// <summary>
        /// Decodes the whole buffer through the range overload, stopping at the first zero byte.
        /// </summary>
        public static string UTF8_Array_2_String(byte[] Buff)
        {
            /* Do not use GetString(Buff, 0, Buff.Length) since it
             * returns string that are good in debug mode, but are shorter
             * when in release mode!*/
            return UTF8_Array_2_String(Buff, 0, Buff.Length);
        }


        /// <summary>
        /// Decoding stops at the first zero byte inside the range, and the range is clipped to the
        /// buffer. For bytes 41 42 00 43 with Start_idx 0 and MaxLength 10, MaxLength becomes 4,
        /// the zero is found at index 2, and two bytes are decoded as "AB".
        /// </summary>
        public static string UTF8_Array_2_String(byte[] Buff, int Start_idx, int MaxLength)
        {
            if (Start_idx >= Buff.Length)
            {
                return "";
            }
            if (MaxLength <= 0)
            {
                return "";
            }
            if (Start_idx + MaxLength >= Buff.Length)
            {
                MaxLength = Buff.Length - Start_idx;
            }
            // IndexOf returns -1 when there is no zero byte, so the difference is negative and the
            // whole clipped range is decoded.
            int Buffersize = Array.IndexOf(Buff, (byte)0, Start_idx, MaxLength) - Start_idx;
            if (Buffersize < 0)
                Buffersize = MaxLength;

            return Encoding.UTF8.GetString(Buff, Start_idx, Buffersize);
        }


        /// <summary>
        /// MaxLength counts UTF-16 characters of two bytes each, so Start_idx 4 with MaxLength 8
        /// reads 16 bytes. The text is decoded first and then cut at the first NUL character.
        /// </summary>
        public static string Unicode_Array_2_String(byte[] Buff, int Start_idx, int MaxLength)
        {
            int _maxLength = MaxLength * 2;
            if (Start_idx >= Buff.Length)
            {
                return "";
            }
            if (MaxLength <= 0)
            {
                return "";
            }
            if (Start_idx + _maxLength > Buff.Length)
            {
                _maxLength = Buff.Length - Start_idx;
            }

            string named_string = Encoding.Unicode.GetString(Buff, Start_idx, _maxLength);
            int null_idx = named_string.IndexOf("\0");
            if (null_idx >= 0)
            {
                named_string = named_string.Substring(0, null_idx);
            }
            return named_string;
        }

        /// <summary>
        /// Returns the raw IEEE-754 bit pattern of the float: 1.0f gives "0x3F800000" and -1.0f
        /// gives "0xBF800000".
        /// </summary>
        public static string ToHexString(float f)
        {
            var bytes = BitConverter.GetBytes(f);
            var i = BitConverter.ToInt32(bytes, 0);
            return "0x" + i.ToString("X8"); // Format to 8 hex digits with leading zeros
        }

        /// <summary>
        /// Convert.ToInt32 with base 16 accepts an optional "0x" prefix, so output from ToHexString
        /// converts back to the same float bits.
        /// </summary>
        public static float FromHexString(string s)
        {
            var i = Convert.ToInt32(s, 16);
            var bytes = BitConverter.GetBytes(i);
            return BitConverter.ToSingle(bytes, 0);
        }

        /// <summary>
        /// A null input gives null. Scalar settings are assigned directly, and each forward format
        /// is added to the new instance's own list instead of sharing the source list.
        /// </summary>
        public static Services.SimData.UDP.UDPInfo CopyUDPInfo(Services.SimData.UDP.UDPInfo udpInfo)
        {
            if(udpInfo == null)
            {
                return null;
            }
            Services.SimData.UDP.UDPInfo ret = new Services.SimData.UDP.UDPInfo();
            ret.receiveDataFormat = udpInfo.receiveDataFormat;
            ret.Standard_UDP_Port = udpInfo.Standard_UDP_Port;
            ret.UDP_Port = udpInfo.UDP_Port;
            ret.UDP_Port = udpInfo.UDP_Port;
            foreach (string format in udpInfo.forwardDataFormat)
            {
                ret.forwardDataFormat.Add(format);
            }
            return ret;
        }
        
        /// <summary>
        /// A null input gives null. Each DLL name and subdirectory pair is written by key into the
        /// new instance's dllNames_SubDir, so the copy does not share the source dictionary.
        /// </summary>
        public static Services.SimData.PlugInInfo CopyPlugInInfo(Services.SimData.PlugInInfo plugInInfo)
        {
            if(plugInInfo == null)
            {
                return null;
            }
            Services.SimData.PlugInInfo ret = new Services.SimData.PlugInInfo();
            foreach(KeyValuePair<string,string> dllInfo in plugInInfo.dllNames_SubDir)
            {
                ret.dllNames_SubDir[dllInfo.Key] = dllInfo.Value;
            }
            return ret;
        }
    }
}
