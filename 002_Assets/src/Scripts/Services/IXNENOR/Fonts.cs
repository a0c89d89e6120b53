using System;
using System.Linq;
using System.Text;
using System.Drawing;

namespace Race_Hub_Scripts.Services.IXNENOR
{
    internal static class FontFunctions
    {
        /// <summary>
        /// Checks if Container/TOC Font Item is equal to Font_x.dat style buffer
        /// </summary>
        /// <param name="Buffer"></param>
        /// <param name="TOC_Font_item"></param>
        /// <returns></returns>
        public static CFSpecs_2 Compare_Font_GCI_2_dat_Buffer(byte[] Buffer, RawFile TOC_Font_item)
        {
            // Any parse failure, or a byte address of 0, gives null here because
            // Check_Byte_Adrress keeps its default.
            CFSpecs tmp = Get_FontSpecs(Buffer);

            if (tmp == null) { return null; }
            // Sect_Offset counts 512-byte sectors. The font counts as the same only if address,
            // width and height all agree.
            if (tmp.Byte_Adress != TOC_Font_item.Sect_Offset * 512) { return null; }
            if (tmp.BMPwidth != TOC_Font_item.Width) { return null; }
            if (tmp.BMPheight != TOC_Font_item.Height) { return null; }

            return new CFSpecs_2() { Name = tmp.Name, WinSize = tmp.WinSize, BMPwidth = tmp.BMPwidth, BMPheight = tmp.BMPheight, StyleFlags = tmp.StyleFlags, TypeFlags = tmp.TypeFlags };
        }
        /// <summary>
        /// Returns Font_x.dat formatted input as CFSpecs Class
        /// </summary>
        /// <param name="Buff_Dat"></param>
        /// <param name="Check_Byte_Adrress"></param>
        /// <returns></returns>
        public static CFSpecs Get_FontSpecs(byte[] Buff_Dat, bool Check_Byte_Adrress = true)
        {
            CFSpecs retVal = new CFSpecs();
            if (Buff_Dat == null) { return null; }
            if (Buff_Dat.Length == 0) { return null; }
            // The buffer must start with a double quote; ASCII decoding then turns every non-ASCII
            // byte into '?'.
            if (Buff_Dat[0] != 0x22) { return null; }
            string buff_Str = System.Text.Encoding.ASCII.GetString(Buff_Dat);
            // Trailing whitespace is dropped so the offset field ends with its last visible
            // character.
            buff_Str = buff_Str.TrimEnd();
            try
            {
                //Name|Size_BMP_Style|Offset
                char[] splitter = { '|', '_', '"' };
                // Expected fields: name, WinSize, "WxH", "style+type", version letter, offset.
                // Because '_' also splits, a name containing '_' or '|' yields more than six
                // fields and is rejected.
                string[] sub_Font_Strg = buff_Str.Split(splitter, StringSplitOptions.RemoveEmptyEntries);

                if (sub_Font_Strg.Length == 6)  //A , B , R versions
                {
                    // Only version "A" is read; other letters give null.
                    if (sub_Font_Strg[4] != "A")
                    {
                        //Unsupported Font_x.dat format. readIn stops
                        return null;
                    }

                    retVal.Name = sub_Font_Strg[0];
                    retVal.WinSize = Convert.ToInt16(sub_Font_Strg[1]);

                    splitter = new char[] { 'x' };
                    string[] sub_sub_Font_Strgs = sub_Font_Strg[2].Split(splitter, StringSplitOptions.RemoveEmptyEntries);	//BMP Dimension
                    // The size field must split into exactly width and height.
                    if (sub_sub_Font_Strgs.Length == 2)
                    {
                        retVal.BMPwidth = Convert.ToInt16(sub_sub_Font_Strgs[0]);
                        retVal.BMPheight = Convert.ToInt16(sub_sub_Font_Strgs[1]);
                    }
                    else { return null; }

                    splitter = new char[] { '+' };
                    sub_sub_Font_Strgs = sub_Font_Strg[3].Split(splitter, StringSplitOptions.RemoveEmptyEntries); //Type flags
                    if (sub_sub_Font_Strgs.Length == 2)
                    {
                        // Convert.ToInt16 throws on non-numeric or out-of-range text; the catch
                        // below turns that into null.
                        int style = Convert.ToInt16(sub_sub_Font_Strgs[0]);
                        int type = Convert.ToInt16(sub_sub_Font_Strgs[1]);

                        // Cast without range checks, so unknown bits stay in the enums.
                        retVal.StyleFlags = (FontStyle)style;
                        retVal.TypeFlags = (typeFlags)type;
                    }
                    else { return null; }

                    retVal.Offset_String = sub_Font_Strg[5].TrimStart(); //If there is a space, remove it
                }
                else
                {
                    //Unsupported Font_x.dat format(??). readIn stops
                    return null;
                }
                retVal.Byte_Adress = Get_ByteAdress(retVal.Offset_String);
                // With Check_Byte_Adrress, an address of 0 is rejected; 0 is also what an
                // unparsable offset yields.
                if (retVal.Byte_Adress == 0 & Check_Byte_Adrress) { return null; }
            }
            catch
            {
                return null;
            }

            return retVal;
        }
        /// <summary>
        /// Returns ByteAdress from Font_x.dat Offset
        /// </summary>
        /// <param name="OffSet_Strg_dat"></param>
        /// <returns></returns>
        public static uint Get_ByteAdress(string OffSet_Strg_dat)
        {
            // Returns 0 when either 4-character group is missing or not hex.
            uint retVal = 0;
            string word_a = "";
            string word_b = "";
            string word = "";

            // The first non-space character within the first Length - 9 positions starts the low
            // 4-digit hex group; scanning continues on the text after it.
            for (int j = 0; j < (OffSet_Strg_dat.Length - 9); j++)
            {
                if (OffSet_Strg_dat[j].ToString() != " ")
                {
                    word_b = OffSet_Strg_dat.Substring(j, 4);
                    OffSet_Strg_dat = OffSet_Strg_dat.Substring(j + 4);
                    break;
                }
            }

            // The high group must follow a space. It is the first non-space position whose fifth
            // character is a space or tab, taken as 4 characters.
            if (OffSet_Strg_dat[0].ToString() == " ")
            {
                for (int j = 1; j < (OffSet_Strg_dat.Length - 5); j++)
                {
                    string a = OffSet_Strg_dat[j].ToString();
                    string b = OffSet_Strg_dat[j + 4].ToString();
                    if (a != " ")
                    {
                        if ((b == " ") || (b == "\t"))
                        {
                            word_a = OffSet_Strg_dat.Substring(j, 4);
                            break;
                        }
                    }
                }
            }

            if ((word_a != "") && (word_b != ""))
            {
                // High group first. Example: "0200 0001 00" gives low "0200" and high "0001", so
                // "00010200" = 66048 = 129 × 512.
                word = word_a + word_b;
            }


            uint tmp;
            try
            {
                // UInt32.Parse throws on the empty string, which is how a missing group maps to 0.
                tmp = (UInt32.Parse(word, System.Globalization.NumberStyles.HexNumber));
            }
            catch
            {
                return retVal;
            }
            retVal = tmp;
            return retVal;
        }

        /// <summary>
        /// Compares the six reduced fields only. Null on either side counts as unequal, and Name
        /// compares ordinally and case-sensitively.
        /// </summary>
        internal static bool CompareFontSpecs(CFSpecs_2 CFS2_A, CFSpecs_2 CFS2_B)
        {
            if (CFS2_A == null || CFS2_B == null) { return false; }
            if (CFS2_A.Name != CFS2_B.Name) { return false; }
            if (CFS2_A.WinSize != CFS2_B.WinSize) { return false; }
            if (CFS2_A.BMPwidth != CFS2_B.BMPwidth) { return false; }
            if (CFS2_A.BMPheight != CFS2_B.BMPheight) { return false; }
            if (CFS2_A.TypeFlags != CFS2_B.TypeFlags) { return false; }
            if (CFS2_A.StyleFlags != CFS2_B.StyleFlags) { return false; }

            return true;
        }

    }

    public class Fonts
    {
    }
    /// <summary>
    /// Describes Font_x.dat format file properties
    /// </summary>
    public class CFSpecs
    {
        /// <summary>
        /// Name of Font
        /// </summary>
        public string Name;
        /// <summary>
        /// Size of Font Automatic
        /// </summary>
        public int WinSize;
        /// <summary>
        /// Width of Fontfile (not to be confused with Font Width)
        /// </summary>
        public int BMPwidth;
        /// <summary>
        /// Height of Fontfile (not to be confused with Font Height)
        /// </summary>
        public int BMPheight;
        /// <summary>
        /// Font Style Enum
        /// </summary>
        public FontStyle StyleFlags;
        /// <summary>
        /// Type Flags:
        /// Monospaced, Proportional
        /// </summary>
        public typeFlags TypeFlags;
        /// <summary>
        /// Offset String from Font_x.dat
        /// </summary>
        public string Offset_String;
        /// <summary>
        /// Byte Adress from Offset String
        /// </summary>
        public uint Byte_Adress;
    }
    /// <summary>
    /// Reduced Set of parameters of a given Font. Used to compare Fonts
    /// </summary>
    public class CFSpecs_2
    {
        public string Name;
        public int WinSize;
        public int BMPwidth;
        public int BMPheight;
        public FontStyle StyleFlags;
        public typeFlags TypeFlags;
    }

}
