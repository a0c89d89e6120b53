/*
 * Finds and parses the two mirrored copies of the raw partition table on the SD card and decides
 * whether they agree. Read_Raw_Partition_Info gets both offsets, parses each copy into a
 * Partition_Info, then replaces the first copy's OK flag with the result of comparing the two, and
 * returns only that first copy. An offset of 0 means a copy was not found, and it parses as not
 * OK. All reads go through SDCardService.Direct_Read_Raw with an offset and a byte count.
 */
using System;
using System.Runtime.CompilerServices;
using System.Text;
using QuavaVex.Services.RaceLCD;
using Race_Hub_Scripts.Services;

namespace Race_Hub_Scripts.Services.IXNENOR

{
    internal static class PartitionFunctions
    {
        internal static Partition_Info Read_Raw_Partition_Info(SDCardService sdCardService, System.Version PartInfoProtokollversion)
        {
            // We need 2 Identical partitions for safety
            // Find both of them in the first eight blocks

            uint[] Partition_Offsets = Find_Raw_Partition_Offset(sdCardService, PartInfoProtokollversion);

            // A zero offset from the search comes back as a Partition_Info with OK false.
            // ComparePartitions then rejects it because its sections are unverified.
            Partition_Info PI_1 = Read_Raw_Partition_Info_NEW_v2(Partition_Offsets[0], sdCardService);
            Partition_Info PI_2 = Read_Raw_Partition_Info_NEW_v2(Partition_Offsets[1], sdCardService);

            // The parse result of PI_1 is overwritten here. A cleanly parsed first copy still
            // reports not OK when the second copy is missing or differs.
            PI_1.OK = ComparePartitions(PI_1, PI_2, PartInfoProtokollversion);

            return PI_1;
        }

        /// <summary>
        /// Returns true only if every check passes. Both start sections must be verified, with
        /// equal versions that are at least the protocol version. Their minimum read versions must
        /// be equal and not above it. Both addresses must be at least 2048, the cross links must
        /// hold, and Last_Modified must match. Both second sections must be verified, with equal
        /// Date_Last_Edit and a WriteState.isOk status.
        /// </summary>
        static private bool ComparePartitions(Partition_Info PI_1, Partition_Info PI_2, System.Version PartInfoProtokollversion)
        {
            // Compare START_SECT_1 1 & 2

            if (!PI_1.Sect_1.isVerified || !PI_2.Sect_1.isVerified)
            { return false; }

            if (PI_1.Sect_1.version < PartInfoProtokollversion || PI_1.Sect_1.version != PI_2.Sect_1.version)
            { return false; }

            if (PI_1.Sect_1.MinimunVersion_Read > PartInfoProtokollversion || PI_1.Sect_1.MinimunVersion_Read != PI_2.Sect_1.MinimunVersion_Read)
            { return false; }

            // 2048 is also the first offset the search probes, so no copy can come from below it.
            if (PI_1.Sect_1.ThisPartitionAddress < 2048 || PI_2.Sect_1.ThisPartitionAddress < 2048)
            { return false; }

            // With && the pair is rejected only when both cross links fail, so one matching
            // direction is enough to pass.
            if(PI_1.Sect_1.ThisPartitionAddress != PI_2.Sect_1.OtherPartitionAddress && PI_1.Sect_1.OtherPartitionAddress != PI_2.Sect_1.ThisPartitionAddress)
            { return false; }

            if (PI_1.Sect_1.Last_Modified != PI_2.Sect_1.Last_Modified)
            { return false; }

            // Compare Sect_2 1 & 2
            if (!PI_1.Sect_2.isVerified ||  !PI_2.Sect_2.isVerified)
            { return false; }
            

            if (PI_1.Sect_2.Date_Last_Edit != PI_2.Sect_2.Date_Last_Edit)
            { return false; }

           // Write status Compare Sect_2 1 & 2
           if (PI_1.Sect_2.WriteStatus != WriteState.isOk || PI_2.Sect_2.WriteStatus != WriteState.isOk)
            { return false; }



                // We're done
                return true;
        }

        /// <summary>
        /// Probes a 27-byte header at two places per block. Byte 0 is skipped, bytes 1-23 must read
        /// as the ASCII identifier, and bytes 24-26 give major, minor and build. Returns a two-slot
        /// array of offsets, with 0 for a copy that was not found.
        /// </summary>
        static private uint[] Find_Raw_Partition_Offset(SDCardService sdCardService,System.Version PartInfoProtokollversion)
        {
            // 2048 * 1024 = 2,097,152, the step between the starts of blocks 1 to 7.
            uint SectorsPerBlock = 2048*1024;
            uint Offset = 2048;
            uint SearchDepth = 0; // Search up to eight blocks
            uint[] RawPartitions_Offset = new uint[2];  // Should have 2 copies of the partition table to find and compare
      
            while (SearchDepth < 8)
            {
                for (int j = 0; j < 2; j++)
                {
                    // Offset accumulates. At depth 0, j = 0 probes 2048 and j = 1 probes 2306. At
                    // depth 1 the offset is reset to 2,097,152, so it probes that offset and
                    // 2,097,410.
                    Offset = Offset + Convert.ToUInt32(j * 258);
                    byte[] TestBuffer = sdCardService.Direct_Read_Raw(Offset, 27);

                    if (TestBuffer.Length == 27)
                    {
                        string Test = System.Text.Encoding.ASCII.GetString(TestBuffer, 1, 23);

                        if (Test == "IXN_RAW_PARTITION_TABLE")
                        {
                            System.Version foundVersion = new System.Version(TestBuffer[24], TestBuffer[25], TestBuffer[26]);

                            // A header is accepted only if its version is at least the protocol
                            // version and none of its three components is 255.
                            if ((foundVersion >= PartInfoProtokollversion) && (foundVersion.Major != 255) && (foundVersion.Minor != 255) && (foundVersion.Build != 255))
                            {
                                RawPartitions_Offset[j] = Offset;
                            }
                        }
                    }
                }

                // To avoid the need to search 2 Offsets
                // Skip this if any of both we are good
                if ((RawPartitions_Offset[0] != 0) || (RawPartitions_Offset[1] != 0)) 
                {
                    // The search stops in the first block where either copy is found. If only one
                    // copy turned up there, the other slot stays 0, and the pair is later
                    // rejected.
                    break;
                }

                SearchDepth++;
                Offset = SearchDepth * SectorsPerBlock;

            }

            

            // If no block from 0 to 7 yields a header, both slots are 0 and both parsed copies
            // come back not OK.
            return RawPartitions_Offset;
        }


        /// <summary>
        /// Reads 1024 bytes at Offset and splits them into two 512-byte sections. A section counts
        /// as verified when its first and last bytes are equal and lie between 5 and 250, and bytes
        /// 508-510 are 85, 71 and 84. OK is set true whenever parsing finishes without an
        /// exception, even if a section failed verification.
        /// </summary>
        static private Partition_Info Read_Raw_Partition_Info_NEW_v2(uint Offset, SDCardService sdCardService)
        {
            Partition_Info PartInfo = new Partition_Info();
            PartInfo.OK = false;

            if (Offset == 0)
            {
                return PartInfo;
            }

            // A short read returns the default result with OK false.
            byte[] raw_Buffer_1024 = sdCardService.Direct_Read_Raw(Offset, 1024); // Size in bytes, 1 number = 1 byte
            if (raw_Buffer_1024.Length != 1024)
            {
                return PartInfo;
            }

            // Copy bytes them to separat arrays for the first and second structure
            byte[] raw_Buffer_1 = new byte[512];
            byte[] raw_Buffer_2 = new byte[512];
            Array.Copy(raw_Buffer_1024, 0, raw_Buffer_1, 0, raw_Buffer_1.Length);
            Array.Copy(raw_Buffer_1024, 512, raw_Buffer_2, 0, raw_Buffer_2.Length);

            // SectionIdx becomes 1 only when the identifier matches. It shifts every later field
            // offset in section 1 and the header fields of section 2 by one byte. Without the
            // identifier, parsing continues at SectionIdx 0 and Sect_1 stays unverified.
            int SectionIdx = 0;

            try
            {
                PartInfo.Sect_1.PartIdentifier = System.Text.Encoding.ASCII.GetString(raw_Buffer_1, 1, 23);


                if (PartInfo.Sect_1.PartIdentifier == "IXN_RAW_PARTITION_TABLE")
                {
                    SectionIdx = 1;
                    if ((raw_Buffer_1[0] == raw_Buffer_1[511]) && raw_Buffer_1[0] >= 5 && raw_Buffer_1[0] <= 250)
                    {
                        if ((raw_Buffer_1[508] == 85) && (raw_Buffer_1[509] == 71) && (raw_Buffer_1[510] == 84))
                        {
                            PartInfo.Sect_1.Verifybyte_1 = raw_Buffer_1[0];
                            PartInfo.Sect_1.Verifybyte_2 = raw_Buffer_1[511];
                            PartInfo.Sect_1.isVerified = true;
                            PartInfo.Sect_1.ThisPartitionAddress = Offset;

                            // Bytes 24-26 are the same version bytes that
                            // Find_Raw_Partition_Offset checked.
                            PartInfo.Sect_1.version = new System.Version(raw_Buffer_1[24], raw_Buffer_1[25], raw_Buffer_1[26]);
                            PartInfo.Sect_1.VersLastWriter = new System.Version(raw_Buffer_1[63], raw_Buffer_1[64], raw_Buffer_1[65]);
                            // Read with BitConverter in the platform's byte order from bytes
                            // 66-69.
                            PartInfo.Sect_1.OtherPartitionAddress = BitConverter.ToUInt32(raw_Buffer_1, 66);
                            PartInfo.Sect_1.MinimunVersion_Read = new System.Version(raw_Buffer_1[70], raw_Buffer_1[71], raw_Buffer_1[72]);
                            PartInfo.Sect_1.MinimunVersion_Write = new System.Version(raw_Buffer_1[73], raw_Buffer_1[74], raw_Buffer_1[75]);
                        }
                    }

                    // Directly Skip if we don't have a proper Start Section
                    if (PartInfo.Sect_1.isVerified == false)
                    {
                        // A matching identifier with failed framing clears the identifier and
                        // returns with OK still false.
                        PartInfo.Sect_1.PartIdentifier = "";
                        return PartInfo;
                    }


                }


                // With SectionIdx 1, the following fields are read. P_Info_Size is byte 27 and
                // TOC_Max_Entries is bytes 28-29. Original_DateTime is bytes 30-33 and
                // Original_First_Address is bytes 34-37. Last_Modified is bytes 38-41 and
                // SD_Image_Vers is byte 42. The GUID is bytes 43-58, and the three version bytes
                // are 60, 61 and 62.
                PartInfo.Sect_1.P_Info_Size = raw_Buffer_1[26 + SectionIdx];
                PartInfo.Sect_1.TOC_Max_Entries = BitConverter.ToUInt16(raw_Buffer_1, 27 + SectionIdx);
                PartInfo.Sect_1.Original_DateTime = DateFunctions.Reconstruct_Date(raw_Buffer_1[29 + SectionIdx], raw_Buffer_1[30 + SectionIdx], raw_Buffer_1[31 + SectionIdx], raw_Buffer_1[32 + SectionIdx]);
                PartInfo.Sect_1.Original_First_Address = BitConverter.ToUInt32(raw_Buffer_1, 33 + SectionIdx);
                PartInfo.Sect_1.Last_Modified = DateFunctions.Reconstruct_Date(raw_Buffer_1[37 + SectionIdx], raw_Buffer_1[38 + SectionIdx], raw_Buffer_1[39 + SectionIdx], raw_Buffer_1[40 + SectionIdx]);
                
                byte[] guidBytes = new byte[16];
                Array.Copy(raw_Buffer_1, 42 + SectionIdx, guidBytes, 0, 16);
                // The Guid byte-array constructor reads its first three groups little-endian. Its
                // ToString order, which the service uses as a folder name, therefore differs from
                // the raw byte order.
                PartInfo.Sect_1.SD_Card_Guid = new System.Guid(guidBytes);

                PartInfo.Sect_1.SD_Card_Guid.ToString();
                // SD_Image_Vers is kept only when the last six GUID bytes read as ASCII "UGTRAW".
                // Otherwise it keeps its default.
                if (System.Text.Encoding.ASCII.GetString(guidBytes, 10, 6) == "UGTRAW")
                {
                    PartInfo.Sect_1.SD_Image_Vers = raw_Buffer_1[41 + SectionIdx];
                }


                // A stored 255 in this byte and the next two version bytes is reported as 0.
                PartInfo.Sect_1.Zip_Vers = raw_Buffer_1[59 + SectionIdx];
                if (raw_Buffer_1[59 + SectionIdx] == 255)
                {
                    PartInfo.Sect_1.Zip_Vers = 0;
                }
                
                PartInfo.Sect_1.Footer_vers = raw_Buffer_1[60 + SectionIdx];
                if (raw_Buffer_1[60 + SectionIdx] == 255)
                {
                    PartInfo.Sect_1.Footer_vers = 0;
                }
                
                PartInfo.Sect_1.PBest_Zip_Vers = raw_Buffer_1[61 + SectionIdx];
                if (raw_Buffer_1[61 + SectionIdx] == 255)
                {
                    PartInfo.Sect_1.PBest_Zip_Vers = 0;
                }

                // Read Section 2 with the simple header 
                PartInfo.Sect_2.PI_Sect2_Address = Offset + 1;
                PartInfo.Sect_2.TOC_Size = PartInfo.Sect_1.TOC_Max_Entries;
                // The TOC starts P_Info_Size units after the table. For example, Offset 2048 with
                // P_Info_Size 4 gives TOC_Address 2052.
                PartInfo.Sect_2.TOC_Address = Offset + PartInfo.Sect_1.P_Info_Size;

                // Next_Address, Last_TOC_Entry and Date_Last_Edit are shifted by SectionIdx. The
                // fields read after verification use fixed indices 11-20.
                PartInfo.Sect_2.Next_Address = BitConverter.ToUInt32(raw_Buffer_2, SectionIdx);
                PartInfo.Sect_2.Last_TOC_Entry = BitConverter.ToUInt16(raw_Buffer_2, 4+ SectionIdx);
                PartInfo.Sect_2.Date_Last_Edit = DateFunctions.Reconstruct_Date(raw_Buffer_2[6+ SectionIdx], raw_Buffer_2[7+ SectionIdx], raw_Buffer_2[8+ SectionIdx], raw_Buffer_2[9+ SectionIdx]);

                
                // Section 2 uses the same framing rule as section 1. If the rule fails,
                // WriteStatus keeps its default and ComparePartitions rejects the pair.
                if ((raw_Buffer_2[0] == raw_Buffer_2[511]) && raw_Buffer_2[0] >= 5 && raw_Buffer_2[0] <= 250)
                {
                    if ((raw_Buffer_2[508] == 85) && (raw_Buffer_2[509] == 71) && (raw_Buffer_2[510] == 84))
                    {
                        PartInfo.Sect_2.Verifybyte_1 = raw_Buffer_2[0];
                        PartInfo.Sect_2.VersLastWriter = new System.Version(raw_Buffer_2[11], raw_Buffer_2[12], raw_Buffer_2[13]);
                        PartInfo.Sect_2.WriteStatus = (WriteState)raw_Buffer_2[14];
                        PartInfo.Sect_2.WriteAttempt_Date = DateFunctions.Reconstruct_Date(raw_Buffer_2[17], raw_Buffer_2[18], raw_Buffer_2[19], raw_Buffer_2[20]);
                        PartInfo.Sect_2.Verifybyte_2 = raw_Buffer_2[511];
                        PartInfo.Sect_2.isVerified = true;
                    }
                }
                

            }
            catch
            {
               // Any exception during parsing returns the partly filled result with OK still
               // false.
               return PartInfo;
            }

            // OK here only means parsing finished. Whether the sections are verified is recorded
            // separately.
            PartInfo.OK = true;

            return PartInfo;
        }
    }


}
