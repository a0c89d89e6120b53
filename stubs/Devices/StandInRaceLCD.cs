// Stand-in for a RaceLCD: answers the commands that the program's SDCardService sends (start byte 0x02, which is the
// display's HID report id, then the command; its answers are reports of the same id): firmware version, pad data
// on/off, raw SD card reads by sector, file size and file reads on the card's FAT side; display packets (draw, clear,
// LEDs) are kept in order. Its SD card holds
// the raw partition the way the program's PartitionFunctions and RawFileFunctions read it: two copies of the raw
// partition table (start section and section 2) and the table of contents of the raw files behind them.
using System;
using System.Collections.Generic;
using System.Text;

namespace RaceHub.Stubs.Devices
{
    public class StandInRaceLCD : StandInDevice
    {
        public const string PartitionIdentifier = "IXN_RAW_PARTITION_TABLE";
        public const uint FirstPartition = 2048;
        public const uint SecondPartition = FirstPartition + 258;
        private const byte PartitionInfoSize = 2;

        /// <summary>19 characters, as the version command answers them (a v1 display of 18.03.17).</summary>
        public string FirmwareString = "RaceLCD v18.03.17  ";
        public bool PadDataEnabled = true;
        public readonly Dictionary<uint, byte[]> Sectors = new Dictionary<uint, byte[]>();
        public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
        public readonly List<byte[]> DisplayPackets = new List<byte[]>();
        private readonly List<byte[]> _toc = new List<byte[]>();
        private uint _nextDataSector;

        public Guid CardGuid { get; private set; }
        public DeviceInterface CommandInterface { get; }
        public byte ReportId { get; }

        public StandInRaceLCD(int vid = 0x04D8, int pid = 0xF5A0, byte reportId = 0x02) : base(vid, pid)
        {
            ReportId = reportId;
            CommandInterface = AddHidInterface(0);
        }

        /// <summary>Lays out an empty raw partition: both tables and room for the table of contents.</summary>
        public void FormatRawPartition(Guid cardGuid, DateTime lastModified, ushort tocMaxEntries = 64)
        {
            CardGuid = cardGuid;
            _toc.Clear();
            _nextDataSector = SecondPartition + PartitionInfoSize + (uint)(tocMaxEntries + 15) / 16 + 8;
            WritePartitionTables(tocMaxEntries, lastModified);
        }

        /// <summary>Adds a raw file: its entry in the table of contents (of both copies) and its sectors.</summary>
        public uint AddRawFile(string name, string extension, byte[] content, ushort width = 0, ushort height = 0, ushort layoutId = 0, byte[] dateBytes = null)
        {
            uint offset = _nextDataSector;
            for (int i = 0; i * 512 < content.Length; i++)
            {
                var sector = new byte[512];
                Array.Copy(content, i * 512, sector, 0, Math.Min(512, content.Length - i * 512));
                Sectors[offset + (uint)i] = sector;
            }
            _nextDataSector += (uint)(content.Length + 511) / 512 + 1;

            var entry = new byte[32];
            BitConverter.GetBytes(layoutId).CopyTo(entry, 0);
            entry[2] = 1; // active
            Encoding.ASCII.GetBytes(name.PadRight(8, '\0'), 0, 8, entry, 3);
            Encoding.ASCII.GetBytes(extension.PadRight(3, '\0'), 0, 3, entry, 11);
            BitConverter.GetBytes(width).CopyTo(entry, 14);
            BitConverter.GetBytes(height).CopyTo(entry, 16);
            BitConverter.GetBytes(offset).CopyTo(entry, 20);
            BitConverter.GetBytes((uint)content.Length).CopyTo(entry, 24);
            (dateBytes ?? new byte[4]).CopyTo(entry, 28);
            _toc.Add(entry);
            WriteToc();
            return offset;
        }

        private void WritePartitionTables(ushort tocMaxEntries, DateTime lastModified)
        {
            foreach (var (self, other) in new[] { (FirstPartition, SecondPartition), (SecondPartition, FirstPartition) })
            {
                byte[] date = DateBytes(lastModified);
                var start = Section(7);
                Encoding.ASCII.GetBytes(PartitionIdentifier, 0, 23, start, 1);
                start[24] = 0; start[25] = 2; start[26] = 0;                 // version
                start[27] = PartitionInfoSize;
                BitConverter.GetBytes(tocMaxEntries).CopyTo(start, 28);
                date.CopyTo(start, 30);                                      // original date
                BitConverter.GetBytes(self).CopyTo(start, 34);               // original first address
                date.CopyTo(start, 38);                                      // last modified
                CardGuid.ToByteArray().CopyTo(start, 43);
                start[60] = 1;                                               // zip version
                start[63] = 0; start[64] = 2; start[65] = 0;                 // version of the last writer
                BitConverter.GetBytes(other).CopyTo(start, 66);
                start[70] = 0; start[71] = 2; start[72] = 0;                 // minimum version to read
                start[73] = 0; start[74] = 2; start[75] = 0;                 // minimum version to write
                Sectors[self] = start;

                var second = Section(9);
                date.CopyTo(second, 7);                                      // last edit
                second[14] = 0;                                              // write state ok
                date.CopyTo(second, 17);
                Sectors[self + 1] = second;
            }
        }

        private void WriteToc()
        {
            foreach (uint partition in new[] { FirstPartition, SecondPartition })
            {
                var second = Sectors[partition + 1];
                BitConverter.GetBytes((ushort)(_toc.Count - 1)).CopyTo(second, 5);           // last entry of the table of contents
                for (int i = 0; i < _toc.Count; i++)
                {
                    uint sector = partition + PartitionInfoSize + (uint)(i / 16);
                    if (!Sectors.TryGetValue(sector, out var bytes)) Sectors[sector] = bytes = new byte[512];
                    _toc[i].CopyTo(bytes, i % 16 * 32);
                }
            }
        }

        private static byte[] Section(byte verify)
        {
            var section = new byte[512];
            section[0] = verify;
            section[511] = verify;
            section[508] = 85; section[509] = 71; section[510] = 84;
            return section;
        }

        /// <summary>The card's 4-byte dates: seconds of the year in 3 bytes, then the year since 2000 shifted by one.</summary>
        public static byte[] DateBytes(DateTime date)
        {
            date = date.ToUniversalTime();
            uint seconds = (uint)(date.DayOfYear * 86400 + (int)date.TimeOfDay.TotalSeconds);
            byte[] b = BitConverter.GetBytes(seconds);
            return new[] { b[0], b[1], b[2], (byte)(((date.Year - 2000) << 1) + b[3]) };
        }

        private byte ReadByte(uint byteAddress)
        {
            return Sectors.TryGetValue(byteAddress / 512, out var sector) ? sector[byteAddress % 512] : (byte)0;
        }

        private static string FileName(byte[] packet, int start)
        {
            return Encoding.ASCII.GetString(packet, start, 12).TrimStart('\0');
        }

        protected override void HandleReport(DeviceInterface deviceInterface, byte[] report)
        {
            if (report.Length < 2 || report[0] != ReportId) return;
            var packet = new byte[64];
            Array.Copy(report, packet, Math.Min(64, report.Length));
            // the answer: the report id, then the bytes at the places the program reads them (it puts its result in place of the id)
            var reply = new byte[65];
            reply[0] = ReportId;
            switch (packet[1])
            {
                case 0x98: // firmware version
                    reply[1] = 0x02;
                    Encoding.ASCII.GetBytes(FirmwareString, 0, 19, reply, 2);
                    break;
                case 0xA0: PadDataEnabled = false; return;
                case 0xA1: PadDataEnabled = true; return;
                case 0x34: // raw read: byte address big-endian, count
                {
                    uint address = (uint)(packet[2] << 24 | packet[3] << 16 | packet[4] << 8 | packet[5]);
                    reply[1] = 0x02;
                    for (int i = 0; i < packet[6]; i++) reply[3 + i] = ReadByte(address + (uint)i);
                    break;
                }
                case 0x38: // file size
                {
                    if (!Files.TryGetValue(FileName(packet, 2), out var file)) { reply[1] = 0x06; break; }
                    reply[1] = 0x02;
                    reply[2] = (byte)(file.Length >> 24); reply[3] = (byte)(file.Length >> 16);
                    reply[4] = (byte)(file.Length >> 8); reply[5] = (byte)file.Length;
                    break;
                }
                case 0x31: // file read: name, offset big-endian, count
                {
                    if (!Files.TryGetValue(FileName(packet, 2), out var file)) { reply[1] = 0x06; break; }
                    int offset = packet[14] << 24 | packet[15] << 16 | packet[16] << 8 | packet[17];
                    int count = Math.Min(packet[18], file.Length - offset);
                    reply[1] = 0x02; reply[2] = 0x06; reply[4] = (byte)count;
                    Array.Copy(file, offset, reply, 5, count);
                    break;
                }
                default: // display, LEDs, EEPROM refresh, bootloader: no answer
                    lock (DisplayPackets) DisplayPackets.Add(packet);
                    return;
            }

            deviceInterface.Send(reply);
        }
    }
}
