/*
 * Parses a device's table of contents from raw sectors into a list with one slot per 32-byte
 * entry, then links files stored as several segments. Read_TOC_new reads all TOC sectors in one
 * call through sdCardService and decodes each entry into a RawFile. It puts null in slots whose
 * status byte is 0x00 or 0xFF, that are flagged as writing, recycled or inactive, or that fail to
 * decode, so list positions equal TOC indices. A second pass follows each chain of same-named
 * segments and replaces the chain head with a copy from Copy_Raw_File that carries the summed size
 * and the segment indices.
 */
using QuavaVex.Services.RaceLCD;
using Race_Hub_Scripts.Services.IXNENOR;
using System;
using System.Collections.Generic;
using System.Text;

namespace Assets.Race_Hub_Scripts.Services.IXNENOR
{
    static class RawFileFunctions
    {
        //Returns a list of file name with its duplicate link(linked list structure) Calvelin Pro V1 only
        internal static IList<RawFile> Read_TOC_new(SDCardService sdCardService, Partition_Info_Sect_2 PI_S2)
        {

            // toc keeps one slot per TOC entry, nulls included, because the chain pass below uses
            // entry indices and Height values directly as list indices.
            IList<RawFile> toc = new List<RawFile>();
            // Indices of entries that start a segment chain; 370 is only the initial capacity.
            var chain_headers = new List<ushort>(370);

            // Sixteen 32-byte entries fill one 512-byte sector, so the entry count is rounded up
            // to whole sectors: Last_TOC_Entry 40 gives 41 entries, 41/16 = 2 remainder 9, so 3
            // sectors or 1536 bytes, which yields 48 slots, including unused tail entries.
            ushort Total_TOC_Sect = (ushort)((PI_S2.Last_TOC_Entry + 1) / 16);
            if ((PI_S2.Last_TOC_Entry + 1) % 16 != 0)
                Total_TOC_Sect++;

            var byteArr = sdCardService.Direct_Read_Raw(PI_S2.TOC_Address, Convert.ToUInt32(Total_TOC_Sect * 512), "Reading From Device");

            int idx = 0;
            int i = 0;

            // The test uses the previous entry's offset, since idx is updated inside the loop;
            // with 64 bytes it decodes idx 0 and 32 and then stops, so every whole entry is read.
            while ((idx + 32) < byteArr.Length)
            {
                idx = i * 32;
                RawFile curFile = new RawFile();
                try
                {
                    // Byte 2 is the status byte; a slot with 0x00 or 0xFF still gets a null so
                    // later indices stay aligned.
                    if (byteArr[idx + 2] == 0xFF || byteArr[idx + 2] == 0x00)
                    {
                        toc.Add(null);
                        i++;
                        continue;
                    }

                    curFile.status_BF = (RF_status_BitFlag)byteArr[idx + 2];

                    // Only entries flagged active and not flagged as writing or moved to the
                    // recycle bin are kept.
                    if (curFile.status_BF.HasFlag(RF_status_BitFlag._2_isWriting)
                        || curFile.status_BF.HasFlag(RF_status_BitFlag._4_Moved_2_Recycle_Bin)
                        || !curFile.status_BF.HasFlag(RF_status_BitFlag._1_Active))
                    {
                        toc.Add(null);
                        i++;
                        continue;
                    }

                    // Entry layout: bytes 0–1 layout ID, 3–10 name, 11–13 extension, 14, 16 and 18
                    // width, height and frame count, 20 sector offset, 24 byte size, 28–31 date.
                    curFile.Layout_ID = BitConverter.ToUInt16(byteArr, idx);

                    curFile.Name = Encoding.ASCII.GetString(byteArr, idx + 3, 8);
                    curFile.Extension = Encoding.ASCII.GetString(byteArr, idx + 11, 3);

                    int i2 = 0;
                    // Name and extension are fixed-width ASCII fields cut at the first NUL; a
                    // field with no NUL keeps all its characters.
                    i2 = curFile.Name.IndexOf('\0');
                    if (i2 >= 0) //null terminator exists
                        curFile.Name = curFile.Name.Substring(0, i2);
                    i2 = curFile.Extension.IndexOf('\0');
                    if (i2 >= 0) //null terminator exists
                        curFile.Extension = curFile.Extension.Substring(0, i2);

                    curFile.Width = BitConverter.ToUInt16(byteArr, idx + 14);
                    curFile.Height = BitConverter.ToUInt16(byteArr, idx + 16);
                    curFile.MaxFrame = BitConverter.ToUInt16(byteArr, idx + 18);
                    curFile.Sect_Offset = BitConverter.ToUInt32(byteArr, idx + 20);
                    curFile.Size_in_Bytes = BitConverter.ToUInt32(byteArr, idx + 24);
                    // Rounds up to whole 512-byte sectors: 1000 bytes gives 1 remainder 488, so 2
                    // sectors.
                    curFile.Size_in_Sectors = curFile.Size_in_Bytes / 512;
                    if (curFile.Size_in_Bytes % 512 != 0) curFile.Size_in_Sectors++;
                    // A Width of 1 marks an entry as a chain head unless its extension is empty,
                    // gci or dat; in chained entries Width is the segment number and Height the
                    // index of the next segment.
                    if (curFile.Width == 1 && curFile.Extension != "" && curFile.Extension != "" && curFile.Extension != "gci" && curFile.Extension != "dat")
                        chain_headers.Add(Convert.ToUInt16(i));
                    curFile.DateBytes_4 = new Byte[4];
                    curFile.DateBytes_4[0] = byteArr[idx + 28];
                    curFile.DateBytes_4[1] = byteArr[idx + 29];
                    curFile.DateBytes_4[2] = byteArr[idx + 30];
                    curFile.DateBytes_4[3] = byteArr[idx + 31];

                    // The four raw date bytes are kept on the entry and also passed to
                    // DateFunctions.Reconstruct_Date.
                    curFile.date_time = DateFunctions.Reconstruct_Date(curFile.DateBytes_4[0], curFile.DateBytes_4[1], curFile.DateBytes_4[2], curFile.DateBytes_4[3]);

                    curFile.ReadError = false;
                }
                catch
                {
                    // An exception while decoding, such as reading past the buffer, yields a null
                    // slot instead of aborting the whole table.
                    toc.Add(null);
                    i++;
                    continue;
                }

                toc.Add(curFile);
                i++;
            }

            foreach (ushort chain_header_idx in chain_headers)
            {

                bool chain_completed = false;
                UInt32 total_size = 0;

                ushort chain_counter = chain_header_idx;

                var name = toc[chain_counter].Name;
                var extension = toc[chain_counter].Extension;
                var dup_links = new List<ushort>();

                // Segments must carry Width 1, 2, 3 and so on and share the head's name and
                // extension; the chain is complete when a Height points back to the head. Example:
                // head at 5 with Height 9 and entry 9 with Width 2 and Height 5 give segments 5
                // and 9, with their sizes summed.
                int current_max_width = 1;
                while (!chain_completed)
                {
                    if (toc[chain_counter].Name != name
                        || toc[chain_counter].Extension != extension
                        || toc[chain_counter].Width != current_max_width
                    )
                        break;

                    total_size += toc[chain_counter].Size_in_Bytes;
                    dup_links.Add(chain_counter);

                    if (toc[chain_counter].Height == chain_header_idx)
                    {
                        chain_completed = true;
                        break;
                    }

                    chain_counter = toc[chain_counter].Height;
                    current_max_width++;
                }
                // A chain that breaks before returning to the head leaves the head slot as
                // decoded, with no totals.
                if (chain_completed)
                {
                    UInt32 total_sect = total_size / 512;
                    if (total_size % 512 != 0) total_sect++;


                    // Only the head slot is replaced and receives the totals and segment list; the
                    // other segments stay as decoded.
                    var tmp = Copy_Raw_File(toc[chain_header_idx]);

                    tmp.Total_Size_in_Bytes = total_size;
                    tmp.Total_Size_in_Sectors = total_sect;
                    tmp.TOC_idx_Segments = dup_links;

                    toc[chain_header_idx] = tmp;

                }


            }

            return toc;
        }

        /// <summary>
        /// Field-by-field copy; DateBytes_4 and TOC_idx_Segments refer to the same array and list
        /// as the source and are not cloned.
        /// </summary>
        internal static RawFile Copy_Raw_File(RawFile SourceItem)
        {
            RawFile dest = new RawFile
            {
                Layout_ID = SourceItem.Layout_ID,
                status_BF = SourceItem.status_BF,
                Name = SourceItem.Name,
                Extension = SourceItem.Extension,
                Sect_Offset = SourceItem.Sect_Offset,
                Size_in_Bytes = SourceItem.Size_in_Bytes,
                Width = SourceItem.Width,
                Height = SourceItem.Height,
                MaxFrame = SourceItem.MaxFrame,
                DateBytes_4 = SourceItem.DateBytes_4,
                date_time = SourceItem.date_time,
                ReadError = SourceItem.ReadError,
                Size_in_Sectors = SourceItem.Size_in_Sectors,
                Total_Size_in_Bytes = SourceItem.Total_Size_in_Bytes,
                Total_Size_in_Sectors = SourceItem.Total_Size_in_Sectors,
                TOC_idx_Segments = SourceItem.TOC_idx_Segments
            };

            return dest;
        }

    }
}
