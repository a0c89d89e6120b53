/*
 * Holds partition details as public fields with no methods, so nothing here keeps them consistent:
 * isVerified is not computed from Verifybyte_1 and Verifybyte_2, and the two partition addresses
 * are never checked against each other.
 */
using System;

namespace Race_Hub_Scripts.Services.IXNENOR
{
    internal class Partition_Info_Sect_1
    {
        public string PartIdentifier;
        public byte Verifybyte_1;
        public byte Verifybyte_2;
        public bool isVerified;
        public uint ThisPartitionAddress;
        public uint OtherPartitionAddress;
        public Version version;
        public Version VersLastWriter;
        public Version MinimunVersion_Read;
        public Version MinimunVersion_Write;
        public byte P_Info_Size;
        public ushort TOC_Max_Entries;
        public DateTime Original_DateTime;
        public uint Original_First_Address;
        public DateTime Last_Modified;
        public Guid SD_Card_Guid;
        public byte SD_Image_Vers;
        public byte Zip_Vers;
        public byte Footer_vers;
        public byte PBest_Zip_Vers;
    }
}
