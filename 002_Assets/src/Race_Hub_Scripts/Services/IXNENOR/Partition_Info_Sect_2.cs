/*
 * Second info section of a partition: its own address, table of contents size, address and last
 * entry, next address, last edit date, two verify bytes, last writer's version, write status and
 * attempt date, and a verified flag.
 */
using System;

namespace Race_Hub_Scripts.Services.IXNENOR
{
    internal class Partition_Info_Sect_2
    {
        public uint PI_Sect2_Address;
        public ushort TOC_Size;
        public uint TOC_Address;
        public uint Next_Address;
        public ushort Last_TOC_Entry;
        public DateTime Date_Last_Edit;
        public byte Verifybyte_1;
        public byte Verifybyte_2;
        public Version VersLastWriter;
        public WriteState WriteStatus;
        public DateTime WriteAttempt_Date;
        public bool isVerified;
    }
}
