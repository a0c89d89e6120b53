/*
 * One entry of the card's raw table of contents, as returned by RawFileFunctions.Read_TOC_new. The
 * service matches entries by Name, Extension and DateBytes_4.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Race_Hub_Scripts.Services.IXNENOR
{
    public class RawFile
    {
        public ushort Layout_ID;
        public RF_status_BitFlag status_BF;
        public string Name;
        public string Extension;
        public uint Sect_Offset;
        public uint Size_in_Bytes;
        public ushort Width;
        public ushort Height;
        public ushort MaxFrame;
        /// <summary>
        /// The service reads these bytes with BitConverter.ToUInt32 at index 0 and compares the
        /// result to a layout's Timestamp.
        /// </summary>
        public byte[] DateBytes_4; // Stores Epoch in uint with StructuredDate conversion C# -> DateTime
        public DateTime date_time;
        public bool ReadError;

        public uint Size_in_Sectors;
        public uint Total_Size_in_Bytes;
        public uint Total_Size_in_Sectors;
        public List<ushort> TOC_idx_Segments;
    }
}
