using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Race_Hub_Scripts.Services.SimData;

namespace Race_Hub_Scripts.Services.IXNENOR
{
    /// <summary>
    /// Packs a UTC instant into 4 bytes. Bytes 0-2 and bit 0 of byte 3 hold (day of year × 86400 +
    /// seconds of day), and bits 1-7 of byte 3 hold the year minus 2000.
    /// </summary>
    internal static class DateFunctions
    {
        /// <summary>
        /// Extracts Timestamp from 4 Byte Array Buffer
        /// </summary>
        /// <param name="DateBytes_4"></param>
        /// <returns>UInt32 of the Buffer, if input is not exactly 4 Bytes returns 0</returns>
        internal static uint getTimestampFromDateTime(byte[] DateBytes_4)
        {
            // Any length other than 4 yields 0 instead of throwing; a null array still throws.
            uint ret = 0;
            if (DateBytes_4.Length == 4)
            {
                // Uses machine byte order, the same order getBytesFromDateTime and
                // Reconstruct_Date work with.
                ret = BitConverter.ToUInt32(DateBytes_4, 0);
            }

            return ret;
        }
        internal static uint getTimestampFromDateTime()
        {
            return getTimestampFromDateTime(DateTime.UtcNow);
        }
        internal static uint getTimestampFromDateTime(DateTime date_time)
        {
            return BitConverter.ToUInt32(getBytesFromDateTime(date_time), 0);
        }
        internal static byte[] getBytesFromDateTime()
        {
            return getBytesFromDateTime(DateTime.UtcNow);
        }
        internal static byte[] getBytesFromDateTime(DateTime date_time)
        {
            // Local and Unspecified kinds are both converted; ToUniversalTime treats Unspecified
            // as local.
            if (date_time.Kind.ToString() != "Utc")
            {
                date_time = date_time.ToUniversalTime();
            }

            int year = date_time.Year;
            int days = date_time.DayOfYear;
            double seconds = date_time.TimeOfDay.TotalSeconds;
            // Years before 2000 keep 0 and so decode as 2000.
            byte yearByte = 0;

            if (year >= 2000) //7Bit
            {
                if (year <= 2127)
                {
                    yearByte = (byte)(year - 2000);
                }
                else { yearByte = 0xFF; }
            }

            // DayOfYear starts at 1, so midnight on the first day already counts 86400. The
            // largest value, 366 × 86400 + 86399 = 31,708,799, needs 25 bits, so b[3] is only 0 or
            // 1. Convert.ToUInt32 rounds fractional seconds to the nearest whole second.
            UInt32 daysInSeconds = Convert.ToUInt32(days * 86400 + seconds);
            byte[] retVal = new byte[4];
            byte[] b = BitConverter.GetBytes(daysInSeconds); //3x8Bit for Days
            retVal[0] = (b)[0];
            retVal[1] = (b)[1];
            retVal[2] = (b)[2];
            // Byte 3 is the year offset shifted left once plus bit 24 of the count. Example: year
            // offset 24 and day 32 at 10:00 give 32 × 86400 + 36000 = 2,800,800, below 2^24, so
            // byte 3 is 48.
            byte[] y = BitConverter.GetBytes((short)(byte)((yearByte << 1) + b[3]));  //7Bit for year, last Bit for daylightsaving
            retVal[3] = y[0];

            return retVal;
        }

        /// <summary>
        /// BitConverter splits in the same machine order that getTimestampFromDateTime used to
        /// join, so the bytes come back unchanged.
        /// </summary>
        internal static DateTime Reconstruct_Date(uint Timestamp)
        {
            byte[] outbuff = BitConverter.GetBytes(Timestamp);
            return Reconstruct_Date(outbuff[0], outbuff[1], outbuff[2], outbuff[3]);
        }
        /// <summary>
        /// Needs at least 4 bytes; extra bytes are ignored.
        /// </summary>
        internal static DateTime Reconstruct_Date(byte[] outbuff)
        {
            return Reconstruct_Date(outbuff[0], outbuff[1], outbuff[2], outbuff[3]);
        }
        internal static DateTime Reconstruct_Date(byte zero_LSB, byte one, byte two, byte three_msb)
        {
            int yearByte = (three_msb >> 1); //get 7 MSB
            // Low bit of byte 3, put back as byte 3 of the count so it becomes bit 24 again.
            int daylightsave = three_msb - ((byte)yearByte << 1);
            byte[] daysInSeconds_b = new byte[4] { 0, 0, 0, (byte)daylightsave };
            daysInSeconds_b[2] = two;
            daysInSeconds_b[1] = one;
            daysInSeconds_b[0] = zero_LSB;

            int daysInSeconds = BitConverter.ToInt32(daysInSeconds_b, 0);

            yearByte += 2000;

            DateTime ret_Val = new System.DateTime(yearByte, 1, 1);  //First day of year (0 would represent last day of previous year)
            int days = daysInSeconds / 86400;

            int seconds = daysInSeconds - days * 86400;
            // Example: a count of 2,800,800 gives days 32 and seconds 36000, so the first day plus
            // 31 days, at 10:00.
            ret_Val = ret_Val.AddDays(days - 1); //-1 because day already covered by starting Date 1.1. of year
            ret_Val = ret_Val.AddSeconds(seconds);
            // The date was built with Unspecified kind, which ToLocalTime treats as UTC, so the
            // result is local time with Kind Local.
            ret_Val = ret_Val.ToLocalTime(); //if utc time is given
            return ret_Val;

        }
    }
    /// <summary>
    /// Maps file-name tags to Sim_ID. Filled once by the static constructor; Dictionary.Add throws
    /// on a repeated key, which would make the whole type unusable.
    /// </summary>
    internal static class FileNameHelpers
    {
        internal static Dictionary<string, Sim_ID> dict;

        static FileNameHelpers()
        {
            Initialze();
        }

        /// <summary>
        /// Returns sim_id for given tag if exists, returns None if no tag matches
        /// </summary>
        /// <param name="tag"></param>
        /// <returns></returns>
        internal static Sim_ID GetID(string tag)
        {
            // Lookup is exact and case-sensitive, and the tag keeps its trailing '_' or '-'.
            if (dict.ContainsKey(tag))
            {
                return dict[tag];
            }
            else
            {
                return Sim_ID.None;
            }
        }

        /// <summary>
        /// Splits a source name into tag and trailing number. Example: "AC_12.bin" becomes "AC_12",
        /// the tag "AC_" and, with checkNumber, 12; without checkNumber the number is always 0.
        /// </summary>
        internal static Tuple<string, int> GetTag(string SourceName, bool checkNumber = false)
        {
            string[] ret_val = new string[2];

            int firstMatch = 0; //if checkNumber, app_numb stores first succesfull conversion to int, else stays 0

            int i = SourceName.IndexOf(".");
            // A name starting with '.' is kept whole; otherwise everything from the first '.' on
            // is dropped.
            if (i > 0)
            {
                SourceName = SourceName.Substring(0, i);
            }

            // Only the first 8 characters count, so tag and number must fit within them.
            if (SourceName.Length > 8)
            {
                SourceName = SourceName.Substring(0, 8);
            }

            // j becomes the 1-based start of the longest suffix that parses as a non-negative int.
            // The scan stops at the first suffix that does not parse, so only trailing digits
            // count. For "AC_12", "2" and "12" parse, "_12" does not, so j = 4.
            int j = -1;
            //Get numeric index of sourcename, so we can split the string into two substrings.
            //First one is the tag of the sourcename, the second one is the applicator number, when checkNumber is true
            for (int k = SourceName.Length; k > 0; k--)
            {
                try
                {
                    if (Convert.ToInt32(SourceName.Substring(k - 1)) >= 0)
                    {
                        j = k;
                    }
                }
                catch
                {
                    break;
                }
            }

            string ExctractedTag; //(tag:last chars before number of AppName)
            string ExctractedAppNumber; //(number: all chars following first char of tag)

            //If numeric index not found, no number exists in string, j is still -1
            if (j > 0)
            {
                ExctractedTag = SourceName.Substring(0, j - 1);
                ExctractedAppNumber = SourceName.Substring(j - 1);
            }
            else
            {
                ExctractedTag = SourceName;
                ExctractedAppNumber = "";
            }

            //Special Case, because Font_wf- has been used in IXNENOR previously, we need this check
            if (ExctractedTag.ToLower() == "font" || ExctractedTag.ToLower() == "font_" || ExctractedTag.ToLower() == "font-")
            {
                // Any casing of these forms becomes "font"; unlike dictionary tags, the separator
                // is dropped here.
                ExctractedTag = "font";
            }

            if (checkNumber)
            {
                try
                {
                    //numb number as first successful conversion, discard others, this are digits chars or nums in app name
                    firstMatch = Convert.ToInt32(ExctractedAppNumber);
                }
                catch
                {
                    // An empty or non-numeric number part yields 0.
                    firstMatch = 0;
                }
            }

            ret_val[0] = ExctractedTag;
            ret_val[1] = ExctractedAppNumber;

            return new Tuple<string, int>(ExctractedTag, firstMatch);
        }

        /// <summary>
        /// Contains all keys for different games used based on raceroom filenames
        /// </summary>
        private static void Initialze()
        {
            // Keys keep the trailing separator because GetTag leaves it on the tag. "iRace" is the
            // only key without one.
            dict = new Dictionary<string, Sim_ID>();
            dict.Add("AC_", Sim_ID.AC); dict.Add("AC-", Sim_ID.AC);
            dict.Add("ACC_", Sim_ID.ACC); dict.Add("ACC-", Sim_ID.ACC);
            dict.Add("AMS_", Sim_ID.AMS); dict.Add("AMS-", Sim_ID.AMS);
            dict.Add("AMS2_", Sim_ID.AMS_2); dict.Add("AMS2-", Sim_ID.AMS_2);
            dict.Add("ATS_", Sim_ID.ATS); dict.Add("ATS-", Sim_ID.ATS);
            dict.Add("Dirt2_", Sim_ID.Dirt_2); dict.Add("Dirt2-", Sim_ID.Dirt_2);
            dict.Add("Dirt4_", Sim_ID.Dirt4); dict.Add("Dirt4-", Sim_ID.Dirt4);
            dict.Add("DirtR_", Sim_ID.DirtR); dict.Add("DirtR-", Sim_ID.DirtR);
            dict.Add("DR2_", Sim_ID.DR2); dict.Add("DR2-", Sim_ID.DR2);
            dict.Add("ETS2_", Sim_ID.ETS2); dict.Add("ETS2-", Sim_ID.ETS2);
            // Builds "F1_10_" to "F1_19_" and their '-' forms. Adding x to F1_2010 assumes the ten
            // F1 members are consecutive in Sim_ID.
            for (int x = 0; x < 10; x++)
            {
                dict.Add("F1_" + (10 + x).ToString() + "_", Sim_ID.F1_2010 + x); dict.Add("F1_" + (10 + x).ToString() + "-", Sim_ID.F1_2010 + x);
            }
            dict.Add("F1_20_", Sim_ID.F1_2020); dict.Add("F1_20-", Sim_ID.F1_2020);
            dict.Add("F1_21_", Sim_ID.F1_2021); dict.Add("F1_21-", Sim_ID.F1_2021);
            dict.Add("F1_22_", Sim_ID.F1_2022); dict.Add("F1_22-", Sim_ID.F1_2022);
            dict.Add("F1_23_", Sim_ID.F1_2023); dict.Add("F1_23-", Sim_ID.F1_2023);
            dict.Add("F1_24_", Sim_ID.F1_2024); dict.Add("F1_24-", Sim_ID.F1_2024);
            dict.Add("F1_25_", Sim_ID.F1_2025); dict.Add("F1_25-", Sim_ID.F1_2025);
            dict.Add("FMS_7_", Sim_ID.FMS_7); dict.Add("FMS_7-", Sim_ID.FMS_7);
            dict.Add("FMS_", Sim_ID.FMS); dict.Add("FMS-", Sim_ID.FMS);
            dict.Add("FH_6_", Sim_ID.FH_6); dict.Add("FH_6-", Sim_ID.FH_6);
            dict.Add("Grid_", Sim_ID.Grid); dict.Add("Grid-", Sim_ID.Grid);
            dict.Add("Grid2_", Sim_ID.Grid2); dict.Add("Grid2-", Sim_ID.Grid2);
            dict.Add("GridA_", Sim_ID.GridA); dict.Add("GridA-", Sim_ID.GridA);
            dict.Add("Grd19_", Sim_ID.GRID19); dict.Add("Grd19-", Sim_ID.GRID19);
            dict.Add("GridL_", Sim_ID.GridL); dict.Add("GridL-", Sim_ID.GridL);
            dict.Add("iRace", Sim_ID.iRace);
            dict.Add("KartK_", Sim_ID.KartK); dict.Add("KartK-", Sim_ID.KartK);
            dict.Add("LMU-", Sim_ID.LMU); dict.Add("LMU_", Sim_ID.LMU);
            dict.Add("pCARS_", Sim_ID.pCARS); dict.Add("pCARS-", Sim_ID.pCARS);
            dict.Add("pCa_2_", Sim_ID.pCARS_2); dict.Add("pCa_2-", Sim_ID.pCARS_2);
            dict.Add("pCa_3_", Sim_ID.pCARS_3); dict.Add("pCa_3-", Sim_ID.pCARS_3);
            dict.Add("PMR_", Sim_ID.PMR); dict.Add("PMR-", Sim_ID.PMR);
            dict.Add("rFact_", Sim_ID.rFactor); dict.Add("rFact-", Sim_ID.rFactor);
            dict.Add("rF2_", Sim_ID.rF2); dict.Add("rF2-", Sim_ID.rF2);
            dict.Add("RBR_", Sim_ID.RBR); dict.Add("RBR-", Sim_ID.RBR);
            dict.Add("R3E_", Sim_ID.R3E); dict.Add("R3E-", Sim_ID.R3E);
            dict.Add("RSPT_", Sim_ID.Rennsport); dict.Add("RSPT-", Sim_ID.Rennsport);
            dict.Add("WRC_", Sim_ID.R3E); dict.Add("WRC-", Sim_ID.R3E);
            dict.Add("WRC_G_", Sim_ID.R3E); dict.Add("WRC_G-", Sim_ID.R3E);
            dict.Add("WF_2_", Sim_ID.R3E); dict.Add("WF_2-", Sim_ID.R3E);
        }
    }
}
