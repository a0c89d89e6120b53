/*
 * Reads and writes personal-best lap, sector and per-distance timing records as small binary .bin
 * files, keeps plain-text lap counters in a directory tree, and imports best times and counts from
 * stats.ini and PB log files found under another telemetry folder. Every .bin file starts with the
 * header built by ToByteArray and parsed by GetHeader, and is named
 * {trackID}_{sessionType}_{type}.bin; loaders go through CheckFileName, which returns the bytes
 * only when the header agrees with that name. A Sectors file holds one int32 per sector, a LapData
 * file holds a lap block followed by a data block, and each SectorData_NN file holds one sector's
 * data block. ImportPBestFromIXNENOR first parses every stats.ini into ConvertingObject entries,
 * then writes them through AddOrRemoveLapCount, SavePBestSector and SavePBestLapData. Most loaders
 * signal missing or malformed input by returning null or empty results, while writers create
 * directories as needed and overwrite existing files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using IniParser;
using Race_Hub_Scripts.Services.SimData;
using System.Text;
using System.Globalization;

namespace Race_Hub_Scripts.Services.Helpers
{
    public static class PersonalBestData
    {
        #region Classes

        /// <summary>
        /// One source directory found during import: where its stats.ini lives, the profile,
        /// optional sub folder and car class that shape the output path, and the times and lap
        /// counts parsed from that file.
        /// </summary>
        public class ConvertingObject
        {
            /// <summary>
            /// Directory holding stats.ini; every place that sets it adds a trailing backslash, so
            /// file and folder names are appended directly.
            /// </summary>
            public string iniDirPath;
            public string CarClass;
            public string subFolder;
            public string profile;
            /// <summary>
            /// One entry per stats.ini section, other than Laps, that yielded at least one positive
            /// time.
            /// </summary>
            public List<SessionTrackObject> sessionTrackObjects = new List<SessionTrackObject>();
            /// <summary>
            /// Lap count per track key from the Laps section, with '/' in the key replaced by '_';
            /// only counts above zero are stored.
            /// </summary>
            public Dictionary<string, int> lapCount = new Dictionary<string, int>();
        }

        public class SessionTrackObject
        {
            /// <summary>
            /// Section name from stats.ini, used as the session type in output file names.
            /// </summary>
            public string sessionID;
            /// <summary>
            /// Track key to a map of slot number to milliseconds: slot 0 is the lap time and slots
            /// 1..n are sector times, e.g. {"T1": {0: 92500, 2: 31456}}.
            /// </summary>
            public Dictionary<string, Dictionary<int, int>> trackDict = new Dictionary<string, Dictionary<int, int>>();
        }

        /// <summary>
        /// Node of a lap-count tree mirroring a counter directory: name is the directory name,
        /// totalLapcount comes from Total_Laps.dat, dict holds per-track counts and trakObjectList
        /// holds one child per subdirectory.
        /// </summary>
        public class LapCountObject
        {
            public string name;
            public int totalLapcount;
            public Dictionary<string, int> dict;
            public List<LapCountObject> trakObjectList;
        }

        /// <summary>
        /// Everything LoadPersonalBest gathers for one track and session; its header is not filled
        /// in there, and any member may be null when its file is missing or unreadable.
        /// </summary>
        public class PB_LoadingObject
        {
            public PB_HeaderObject header;
            public PB_SectorObject sectors;
            public PB_LapDataObject LapDataObject;
            public PB_SectorDataObject[] sectorsDataObject;
        }

        /// <summary>
        /// Decoded file header; on disk it is version byte 1, three one-byte lengths, then the
        /// UTF-8 type, track and session strings.
        /// </summary>
        public class PB_HeaderObject
        {
            public string type;
            public string trackID;
            public string sessionType;

            /// <summary>
            /// Encoded header length in bytes, set by GetHeader so callers know where the payload
            /// starts; ToByteArray does not read it.
            /// </summary>
            public int size;
        }

        /// <summary>
        /// Best time per sector for one track and session, stored as {track}_{session}_Sectors.bin.
        /// </summary>
        public class PB_SectorObject
        {
            public PB_HeaderObject header;
            /// <summary>
            /// Best time per sector, index 0 holding sector 1.
            /// </summary>
            public CustomTimes[] sectors;
        }
        public class PB_SectorDataObject
        {
            //pb_sectorId = 1 byte = connect to pb_SectorObject.sectors
            //StartIndex = 4 byte
            //SectorBytes from Lap Exporter

            public PB_HeaderObject header;
            /// <summary>
            /// Sector number, 1-based; LoadPBestSectorData drops a record whose stored value
            /// differs from the sector it was asked for.
            /// </summary>
            public byte sector;
            /// <summary>
            /// SavePBestSector writes the sector data record only when this is zero or more.
            /// </summary>
            public int startIdx;
            public DataObjectNoHeader sectorData;
        }

        /// <summary>
        /// A table of millisecond values sampled along the lap, serialised by DataNoHeaderToBytes
        /// without a file header so it can follow other fields inside a record.
        /// </summary>
        public class DataObjectNoHeader
        {
            /// <summary>
            /// Total block length as read from the file; lets a reader skip the block even when its
            /// contents are not decoded.
            /// </summary>
            public int byteSize;
            /// <summary>
            /// Must be meters or perMille for DataNoHeaderToBytes to write the samples; any other
            /// value yields the empty placeholder block.
            /// </summary>
            public Unit unit;
            /// <summary>
            /// Written as-is; zero makes DataNoHeaderToBytes write the empty placeholder block.
            /// </summary>
            public int resolution;
            /// <summary>
            /// Milliseconds per sample slot; non-positive entries are stored as zero, and the
            /// lap-data save and load paths force entry 0 to zero.
            /// </summary>
            public int[] timesInMS;
        }

        /// <summary>
        /// Contents of a LapData file: the best lap and its sample table, each of which may be
        /// absent.
        /// </summary>
        public class PB_LapDataObject
        {
            public PB_HeaderObject header;
            public PB_LapObjectNoHeader lapObjectNoHeader;
            public DataObjectNoHeader dataObjectNoHeader;
        }


        /// <summary>
        /// Lap block as stored; byteSize lets readers step over the block to the data that follows.
        /// </summary>
        public class PB_LapObjectNoHeader
        {
            /// <summary>
            /// Lap block length as read from the file; LoadLapData adds it to the header size to
            /// find the data block.
            /// </summary>
            public int byteSize;
            /// <summary>
            /// Null when the block held no accepted time.
            /// </summary>
            public Lap lap;
        }

        #endregion

        #region enums

        /// <summary>
        /// Stored as one byte in the data block; max is only an upper bound used for validation,
        /// not a usable unit.
        /// </summary>
        public enum Unit : byte { unknown = 0, meters = 1, perMille = 2, max };
        #endregion
        #region FileCheck

        /// <summary>
        /// Returns the full contents of {trackID}_{sessionType}_{type}.bin, or null when an
        /// argument is null or empty, the file is absent, or its header cannot be parsed.
        /// </summary>
        public static byte[] CheckFileName(string dirPath, string trackID, string sessionType, string type)
        {
            if (dirPath == null || type == null || trackID == null || sessionType == null) return null;
            if (dirPath == "" || type.Length < 1 || trackID.Length < 1 || sessionType.Length < 1) return null;

            string fileName = trackID + "_" + sessionType + "_" + type + ".bin";
            string outFile = Misc.AddDirSlash(dirPath) + fileName;
            if (!File.Exists(outFile)) { return null; }
            byte[] OutBytes = File.ReadAllBytes(outFile);

            // The header, not the file name, decides: a file whose header names a different track,
            // session or type is moved out of the way and the load reports nothing for the
            // requested name.
            PB_HeaderObject headerFromFile = GetHeader(OutBytes);
            if (headerFromFile == null) { return null; }
            if (headerFromFile.type != type || headerFromFile.trackID != trackID || headerFromFile.sessionType != sessionType)
            {
                // Example: a file named T1_Q_Sectors.bin whose header says track T2 is renamed to
                // T2_Q_Sectors.bin when that name is free, and deleted otherwise.
                string fileName_NEW = headerFromFile.trackID + "_" + headerFromFile.sessionType + "_" + headerFromFile.type + ".bin";
                string outFile_New = Misc.AddDirSlash(dirPath) + fileName_NEW;
                if (!File.Exists(outFile_New))
                {
                    //No File with that name exists
                    try
                    {
                        File.Move(outFile, outFile_New);
                    }
                    catch { }
                }
                else
                {
                    //File Exists...
                    //...probally two files with .1 and .2 format, one deleted, Trackname changed again

                    try
                    {
                        // Failures of the move or delete are swallowed; either way the caller gets
                        // null for the requested name.
                        File.Delete(outFile);
                    }
                    catch { }
                }
                return null;
            }
            return OutBytes;
        }

        /// <summary>
        /// True when both headers are non-null and share track and session; the type is compared as
        /// well only when CompareType is set, and any null field that takes part in the comparison
        /// makes the result false.
        /// </summary>
        public static bool CompareHeaders(PB_HeaderObject header_1, PB_HeaderObject header_2, bool CompareType = false)
        {
            if (header_1 == null || header_2 == null) { return false; }
            if (header_1.sessionType == null || header_2.sessionType == null) { return false; }

            if (header_1.trackID == null || header_2.trackID == null) { return false; }
            if (header_1.sessionType != header_2.sessionType) { return false; }
            if (header_1.trackID != header_2.trackID) { return false; }
            if (CompareType == true)
            {
                if (header_1.type == null || header_2.type == null) { return false; }
                if (header_1.type != header_2.type) { return false; }
            }
            return true;
        }
        #endregion 
        #region Generell 

        /// <summary>
        /// Parses the header at the start of buffer: byte 0 must be 1, bytes 1-3 give the type,
        /// track and session lengths (each at least 1), and the strings follow in that order.
        /// Example: type Sectors (7), track T1 (2), session Q (1) gives size 4+7+2+1 = 14.
        /// </summary>
        public static PB_HeaderObject GetHeader(byte[] buffer)
        {
            if (buffer == null) { return null; }
            if (buffer.Length < 4) { return null; }
            if (buffer[0] == 0) { return null; }
            if (buffer[0] > 1) { return null; }

            int TypeSize = buffer[1];
            int trackSize = buffer[2];
            int sessionSize = buffer[3];

            if (trackSize < 1 || sessionSize < 1 || TypeSize < 1) { return null; }
            int headerLength = TypeSize + trackSize + sessionSize + 4;
            if (buffer.Length < headerLength) { return null; }

            string TypeFromFile = System.Text.Encoding.UTF8.GetString(buffer, 4, TypeSize);
            // Only the known record types are accepted; any type containing SectorData passes,
            // which covers SectorData_01 and the other numbered sector files.
            if (TypeFromFile != "Lap" && TypeFromFile != "Sectors" && TypeFromFile != "Data" && TypeFromFile != "LapData" && !TypeFromFile.Contains("SectorData")) { return null; }

            PB_HeaderObject headerObject = new PB_HeaderObject();
            {
                headerObject.type = TypeFromFile;
                headerObject.trackID = System.Text.Encoding.UTF8.GetString(buffer, 4 + TypeSize, trackSize);
                headerObject.sessionType = System.Text.Encoding.UTF8.GetString(buffer, 4 + TypeSize + trackSize, sessionSize);
                // Re-encoding each decoded string must give back the stored byte count; invalid
                // UTF-8 bytes decode to replacement characters whose encoded length differs, so
                // most such headers are rejected here.
                if (System.Text.Encoding.UTF8.GetByteCount(headerObject.type) != TypeSize || System.Text.Encoding.UTF8.GetByteCount(headerObject.trackID) != trackSize || System.Text.Encoding.UTF8.GetByteCount(headerObject.sessionType) != sessionSize) { return null; }
                headerObject.size = headerLength;
            }
            return headerObject;
        }

        /// <summary>
        /// Encodes a header as version byte 1, the three UTF-8 byte lengths, then the type, track
        /// and session bytes; returns null for a null or empty field or an unknown type. The passed
        /// header object is changed in place when a string exceeds 255 characters.
        /// </summary>
        public static byte[] ToByteArray(PB_HeaderObject header)
        {
            byte[] returnValue = null;
            if (header == null) { return returnValue; }
            if (header.type == null || header.trackID == null || header.sessionType == null) { return returnValue; }
            if (header.type != "Lap" && header.type != "Sectors" && header.type != "Data" && header.type != "LapData" && !header.type.Contains("SectorData")) { return returnValue; }

            if (header.type.Length < 1 || header.trackID.Length < 1 || header.sessionType.Length < 1) { return returnValue; }

            if (header.type.Length > 255) { header.type = header.trackID.Substring(0, 255); }
            // Lengths are stored as single bytes, so the UTF-8 byte counts written below are cast
            // to byte.
            if (header.trackID.Length > 255) { header.trackID = header.trackID.Substring(0, 255); }
            if (header.sessionType.Length > 255) { header.sessionType = header.sessionType.Substring(0, 255); }

            byte[] TypeBytes = System.Text.Encoding.UTF8.GetBytes(header.type);
            byte[] trackBytes = System.Text.Encoding.UTF8.GetBytes(header.trackID);
            byte[] sessionBytes = System.Text.Encoding.UTF8.GetBytes(header.sessionType);

            // Example: Sectors, T1, Q produces 4+7+2+1 = 14 bytes, matching the size GetHeader
            // reports for the same header.
            returnValue = new byte[TypeBytes.Length + trackBytes.Length + sessionBytes.Length + 4];

            returnValue[0] = 1;
            returnValue[1] = (byte)TypeBytes.Length;
            returnValue[2] = (byte)trackBytes.Length;
            returnValue[3] = (byte)sessionBytes.Length;
            Array.Copy(TypeBytes, 0, returnValue, 4, TypeBytes.Length);
            Array.Copy(trackBytes, 0, returnValue, 4 + TypeBytes.Length, trackBytes.Length);
            Array.Copy(sessionBytes, 0, returnValue, 4 + TypeBytes.Length + trackBytes.Length, sessionBytes.Length);

            return returnValue;
        }
        #endregion
        #region Sector
        /// <summary>
        /// Records time as the best for a 1-based sector of a track and session, replacing whatever
        /// the Sectors file held in that slot, then optionally writes that sector's sample data.
        /// Nothing here compares the new time with the stored one; the caller decides whether it is
        /// better.
        /// </summary>
        public static void SavePBestSector(string dirPath, string trackID, string sessionType, CustomTimes time, int sector, PB_SectorDataObject pB_SectorDataObjectNoHeader)
        {
            int idx = sector - 1;
            // Zero or negative times are refused too, since the Sectors file uses 0 for a slot
            // with no time.
            if (idx < 0 || time.totalTimeInMS <= 0) { return; } //invalid sector number

            // A missing, unreadable or mismatched Sectors file starts a fresh array sized just
            // large enough for this sector.
            PB_SectorObject tempObject = LoadPBestSectors(dirPath, trackID, sessionType);
            bool ChangedArray = false;
            if (tempObject == null) { ChangedArray = true; }
            else if (tempObject.header == null) { ChangedArray = true; }
            else if (tempObject.header.type != "Sectors" || tempObject.header.trackID != trackID || tempObject.header.sessionType != sessionType) { ChangedArray = true; }

            if (ChangedArray == true)
            {
                tempObject = new PB_SectorObject();
                tempObject.header = new PB_HeaderObject();
                {
                    tempObject.header.type = "Sectors";
                    tempObject.header.trackID = trackID;
                    tempObject.header.sessionType = sessionType;
                }
                tempObject.sectors = new CustomTimes[idx + 1];
            }

            // Grow the array so a higher sector number fits; e.g. 3 existing slots and sector 5
            // give 5 slots, the first 3 copied and index 3 left at its default.
            if (tempObject.sectors.Length <= idx)
            {
                CustomTimes[] tempTimeArray = new CustomTimes[idx + 1];
                for (int i = 0; i < tempObject.sectors.Length; i++) { tempTimeArray[i] = tempObject.sectors[i]; }
                tempObject.sectors = tempTimeArray;
            }
            tempObject.sectors[idx] = time;
            // The Sectors file is written before the optional data record, so the sector time is
            // saved even when the data record is rejected.
            SavePBestSector(dirPath, tempObject);

            {
                if (pB_SectorDataObjectNoHeader != null)
                {
                    // The data record is written only when it belongs to this sector, has a
                    // non-negative start index and at least one sample; its header is then
                    // replaced so it carries the Sectors file's track and session.
                    if (pB_SectorDataObjectNoHeader.sector == sector && pB_SectorDataObjectNoHeader.startIdx >= 0 && pB_SectorDataObjectNoHeader.sectorData != null && pB_SectorDataObjectNoHeader.sectorData.timesInMS != null && pB_SectorDataObjectNoHeader.sectorData.timesInMS.Length > 0)
                    {
                        pB_SectorDataObjectNoHeader.header = new PB_HeaderObject();
                        {
                            // Example: sector 3 gives type SectorData_03, so the file becomes
                            // {track}_{session}_SectorData_03.bin.
                            pB_SectorDataObjectNoHeader.header.type = "SectorData_" + sector.ToString("00");
                            pB_SectorDataObjectNoHeader.header.trackID = tempObject.header.trackID;
                            pB_SectorDataObjectNoHeader.header.sessionType = tempObject.header.sessionType;
                        }
                        SavePBestSectorData(dirPath, pB_SectorDataObjectNoHeader);
                    }
                }
            }
        }

        /// <summary>
        /// Writes header, one sector byte, a four-byte start index and the data block, in that
        /// order, to {track}_{session}_{type}.bin. LoadPBestSectorData(byte[]) reads the same
        /// layout and expects the data block at header size + 5.
        /// </summary>
        private static void SavePBestSectorData(string dirPath, PB_SectorDataObject pB_SectorDataObjectNoHeader)
        {
            if (dirPath == null) { return; }
            if (dirPath == "") { return; }

            byte[] HeaderBytes = ToByteArray(pB_SectorDataObjectNoHeader.header);
            if (HeaderBytes == null) { return; }

            byte[] SectorDataBytes = DataNoHeaderToBytes(pB_SectorDataObjectNoHeader.sectorData);
            // DataNoHeaderToBytes returns a 6-byte empty block rather than null when the data has
            // no usable samples.
            if (SectorDataBytes == null) { return; }

            int byteLength = 0;
            byte[] returnValue = new byte[HeaderBytes.Length + 1 + 4 + SectorDataBytes.Length];

            Array.Copy(HeaderBytes, 0, returnValue, byteLength, HeaderBytes.Length);
            byteLength += HeaderBytes.Length;

            returnValue[byteLength] = pB_SectorDataObjectNoHeader.sector;
            byteLength += 1;

            byte[] IndexBytes = BitConverter.GetBytes(pB_SectorDataObjectNoHeader.startIdx);
            Array.Copy(IndexBytes, 0, returnValue, byteLength, IndexBytes.Length);
            byteLength += IndexBytes.Length;


            Array.Copy(SectorDataBytes, 0, returnValue, byteLength, SectorDataBytes.Length);
            byteLength += SectorDataBytes.Length;


            if (Directory.Exists(dirPath) == false)
            {
                Directory.CreateDirectory(dirPath);
            }
            string fileName = pB_SectorDataObjectNoHeader.header.trackID + "_" + pB_SectorDataObjectNoHeader.header.sessionType + "_" + pB_SectorDataObjectNoHeader.header.type + ".bin";
            string outFile = Misc.AddDirSlash(dirPath) + fileName;

            File.WriteAllBytes(outFile, returnValue);

        }

        /// <summary>
        /// Serialises the sectors object and writes it under the name built from its header,
        /// overwriting any existing file; nothing is written when serialisation returns null.
        /// </summary>
        public static void SavePBestSector(string dirPath, PB_SectorObject pB_SectorObject)
        {
            if (dirPath == null) { return; }
            if (dirPath == "") { return; }

            byte[] Buffer = PBestSectorsToBytes(pB_SectorObject);
            if (Buffer == null) { return; }
            if (Directory.Exists(dirPath) == false)
            {
                Directory.CreateDirectory(dirPath);
            }
            string fileName = pB_SectorObject.header.trackID + "_" + pB_SectorObject.header.sessionType + "_" + pB_SectorObject.header.type + ".bin";
            string outFile = Misc.AddDirSlash(dirPath) + fileName;
            File.WriteAllBytes(outFile, Buffer);
        }

        /// <summary>
        /// Layout: header, one byte holding the sector count, then one four-byte millisecond value
        /// per sector, with slots lacking a positive time left as zero. Example: 3 sectors after a
        /// 14-byte header give 14 + 1 + 3*4 = 27 bytes.
        /// </summary>
        public static byte[] PBestSectorsToBytes(PB_SectorObject pB_SectorObject)
        {
            byte[] returnValue = null;
            if (pB_SectorObject == null) { return returnValue; }
            if (pB_SectorObject.sectors == null) { return returnValue; }
            if (pB_SectorObject.sectors.Length == 0) { return returnValue; }

            byte[] headerBytes = ToByteArray(pB_SectorObject.header);
            if (headerBytes == null) { return returnValue; }

            int lenghtTilHeader = headerBytes.Length;
            int lenghtTilLS = lenghtTilHeader + 1; //1 byte for _sectors.Length

            returnValue = new byte[lenghtTilLS + pB_SectorObject.sectors.Length * 4]; // 4x sector array length

            Array.Copy(headerBytes, 0, returnValue, 0, headerBytes.Length);
            // The count is stored in a single byte, so the array length is cast to byte.
            returnValue[lenghtTilHeader] = (byte)pB_SectorObject.sectors.Length;

            byte[] SingleTimeDataIntInMS;
            int startIndex;
            for (int i = 0; i < pB_SectorObject.sectors.Length; i++)
            {
                if (pB_SectorObject.sectors[i].totalTimeInMS > 0)
                {
                    SingleTimeDataIntInMS = BitConverter.GetBytes(pB_SectorObject.sectors[i].totalTimeInMS);
                    startIndex = lenghtTilLS + i * 4;
                    Array.Copy(SingleTimeDataIntInMS, 0, returnValue, startIndex, SingleTimeDataIntInMS.Length);
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Loads the SectorData file for each sector 1..n of the given sectors object; the result
        /// has one slot per sector, holding null where that sector's file is absent or invalid.
        /// </summary>
        public static PB_SectorDataObject[] LoadPBestSectorData(string dirPath, PB_SectorObject pB_SectorObject)
        {
            if (pB_SectorObject == null) { return null; }
            if (pB_SectorObject.header == null) { return null; }
            if (pB_SectorObject.sectors == null) { return null; }
            PB_SectorDataObject[] returnValue = new PB_SectorDataObject[pB_SectorObject.sectors.Length];

            for (int i = 0; i < returnValue.Length; i++)
            {
                // Files are numbered from 1, so index i loads sector i + 1.
                returnValue[i] = LoadPBestSectorData(dirPath, pB_SectorObject.header.trackID, pB_SectorObject.header.sessionType, i + 1);
            }

            return returnValue;
        }

        /// <summary>
        /// Loads {track}_{session}_SectorData_NN.bin with NN as two digits; a record whose stored
        /// sector byte differs from the requested sector is dropped.
        /// </summary>
        public static PB_SectorDataObject LoadPBestSectorData(string dirPath, string trackID, string sessionType, int sector)
        {
            string type = "SectorData_" + sector.ToString("00");

            PB_SectorDataObject returnValue = null;
            returnValue = LoadPBestSectorData(CheckFileName(dirPath, trackID, sessionType, type));
            if (returnValue == null) { return null; }
            if (returnValue.header == null) { return null; }
            if (returnValue.sector != sector) { return null; }
            return returnValue;
        }

        /// <summary>
        /// Decodes the layout written by SavePBestSectorData; returns null unless the header type
        /// contains SectorData and the data block holds at least one positive sample.
        /// </summary>
        public static PB_SectorDataObject LoadPBestSectorData(byte[] binBuffer)
        {
            PB_SectorDataObject returnValue = null;
            PB_HeaderObject headerOut = GetHeader(binBuffer);
            if (headerOut == null) { return null; }

            if (headerOut.type.Contains("SectorData") == false) { return null; }

            // Skip the header, the sector byte and the four-byte start index to reach the data
            // block.
            int HeaderEnd = headerOut.size + 1 + 4;

            DataObjectNoHeader dataOut = LoadDataNoHeader(binBuffer, HeaderEnd);
            if (dataOut == null) { return null; }

            if (dataOut.timesInMS == null) { return null; }

            returnValue = new PB_SectorDataObject();
            {
                returnValue.header = headerOut;
                // These reads follow a successful LoadDataNoHeader, which already required the
                // buffer to extend past the sector byte and start index.
                returnValue.sector = binBuffer[headerOut.size];
                returnValue.startIdx = BitConverter.ToInt32(binBuffer, headerOut.size + 1);
                returnValue.sectorData = dataOut;
            }
            return returnValue;
        }

        /// <summary>
        /// Loads {track}_{session}_Sectors.bin through CheckFileName; null when the file is absent,
        /// misnamed or unparsable.
        /// </summary>
        public static PB_SectorObject LoadPBestSectors(string dirPath, string trackID, string sessionType)
        {
            PB_SectorObject returnValue = null;
            returnValue = LoadPBestSectors(CheckFileName(dirPath, trackID, sessionType, "Sectors"));
            if (returnValue == null) { return null; }
            if (returnValue.header == null) { return null; }
            return returnValue;
        }

        /// <summary>
        /// Reverses PBestSectorsToBytes. The header type is not checked here, so the file choice
        /// rests on the caller's name lookup.
        /// </summary>
        public static PB_SectorObject LoadPBestSectors(byte[] binBuffer)
        {
            PB_SectorObject returnvalue = null;
            PB_HeaderObject header = GetHeader(binBuffer);
            if (header == null) { return null; }
            // At least the count byte and one four-byte value must follow the header.
            if (binBuffer.Length < header.size + 5) { return null; }

            int start_idx = header.size + 1;
            int numberofSectors = binBuffer[header.size];
            if (numberofSectors < 1) { return null; }

            returnvalue = new PB_SectorObject();
            returnvalue.header = header;
            returnvalue.sectors = new CustomTimes[numberofSectors];

            for (int i = 0; i < returnvalue.sectors.Length; i++)
            {
                int time = 0;
                // A count byte larger than the stored values makes later reads run past the end;
                // those throw, are caught and become 0, as do negative values.
                try
                {
                    int _localstart = start_idx + (i * 4);
                    time = BitConverter.ToInt32(binBuffer, _localstart);
                    if (time < 0) { time = 0; }
                }
                catch { time = 0; }

                // Times load as valid; the Sectors file stores no invalid flag.
                returnvalue.sectors[i] = new CustomTimes(time, false);
            }
            return returnvalue;
        }

        #endregion
        #region Lap
        /// <summary>
        /// Wraps a raw millisecond table into a DataObjectNoHeader and saves it with the lap. Entry
        /// 0 of the caller's array is set to zero before the copy, so the caller sees that change
        /// too.
        /// </summary>
        public static void SavePBestLapData(string dirPath, string trackID, string sessionType, Lap lap, Unit unit, int resolution, int[] timesInMS)
        {
            DataObjectNoHeader tempData = null;
            if (timesInMS != null && timesInMS.Length > 0)
            {
                timesInMS[0] = 0;

                tempData = new DataObjectNoHeader();
                {
                    tempData.unit = unit;
                    tempData.resolution = resolution;
                    tempData.timesInMS = new int[timesInMS.Length];
                    Array.Copy(timesInMS, tempData.timesInMS, timesInMS.Length);
                }
            }
            // A null or empty table passes null data, so only the lap block carries content.
            SavePBestLapData(dirPath, trackID, sessionType, lap, tempData);
        }

        /// <summary>
        /// Builds a LapData record from a lap and optional data and writes it. Without a lap, data
        /// with at least one entry is required; with a lap, the data may be null.
        /// </summary>
        public static void SavePBestLapData(string dirPath, string trackID, string sessionType, Lap lap, DataObjectNoHeader dataObjectNoHeader)
        {
            if (dirPath == null) { return; }
            if (dirPath == "") { return; }
            if (lap == null) { if (dataObjectNoHeader == null) { return; }; if (dataObjectNoHeader.timesInMS == null) { return; };if (dataObjectNoHeader.timesInMS.Length < 1) { return; }; }

            // Entry 0 is zeroed on every LapData save and again after load, so slot 0 never
            // carries a sample.
            if (dataObjectNoHeader != null && dataObjectNoHeader.timesInMS != null && dataObjectNoHeader.timesInMS.Length > 0) { dataObjectNoHeader.timesInMS[0] = 0; }

            PB_LapDataObject temp = new PB_LapDataObject();
            {
                temp.header = new PB_HeaderObject();
                {
                    temp.header.type = "LapData";
                    temp.header.trackID = trackID;
                    temp.header.sessionType = sessionType;
                }
                if (lap != null)
                {
                    temp.lapObjectNoHeader = new PB_LapObjectNoHeader();
                    temp.lapObjectNoHeader.lap = lap;
                }
                temp.dataObjectNoHeader = dataObjectNoHeader;
            }
            SavePBestLapData(dirPath, temp);
        }

        /// <summary>
        /// Writes {track}_{session}_LapData.bin from the object's header, overwriting any existing
        /// file; nothing is written when PBestLapDataToBytes returns null.
        /// </summary>
        public static void SavePBestLapData(string dirPath, PB_LapDataObject pB_LapDataObject)
        {
            if (dirPath == null) { return; }
            if (dirPath == "") { return; }

            byte[] bytes = PBestLapDataToBytes(pB_LapDataObject);
            if (bytes == null) { return; }
            if (Directory.Exists(dirPath) == false)
            {
                Directory.CreateDirectory(dirPath);
            }
            string fileName = pB_LapDataObject.header.trackID + "_" + pB_LapDataObject.header.sessionType + "_" + pB_LapDataObject.header.type + ".bin";
            string outFile = Misc.AddDirSlash(dirPath) + fileName;

            File.WriteAllBytes(outFile, bytes);
        }

        /// <summary>
        /// Layout: header, lap block from LapToBytes, data block from DataNoHeaderToBytes. The
        /// header type must be LapData.
        /// </summary>
        public static byte[] PBestLapDataToBytes(PB_LapDataObject pB_lapDataObject)
        {
            byte[] returnValue = null;
            if (pB_lapDataObject == null) { return returnValue; }
            if (pB_lapDataObject.header == null) { return returnValue; }
            if (pB_lapDataObject.header.type != "LapData") { return returnValue; }

            byte[] lapBytes = LapToBytes(pB_lapDataObject.lapObjectNoHeader);
            byte[] dataBytes = DataNoHeaderToBytes(pB_lapDataObject.dataObjectNoHeader);
            // Both blocks fall back to short placeholder arrays when empty, 5 bytes for the lap
            // and 6 for the data; the record is refused only when both arrays are at most 5 bytes
            // long.
            if (lapBytes.Length <= 5 && dataBytes.Length <= 5) { return returnValue; }

            byte[] headerBytes = ToByteArray(pB_lapDataObject.header);
            if (headerBytes == null) { return returnValue; }


            returnValue = new byte[headerBytes.Length + lapBytes.Length + dataBytes.Length];

            Array.Copy(headerBytes, 0, returnValue, 0, headerBytes.Length);
            Array.Copy(lapBytes, 0, returnValue, headerBytes.Length, lapBytes.Length);
            Array.Copy(dataBytes, 0, returnValue, headerBytes.Length + lapBytes.Length, dataBytes.Length);

            return returnValue;
        }

        /// <summary>
        /// Data block layout: byte 0 version 1, bytes 1-4 total block length, byte 5 unit, bytes
        /// 6-9 resolution, bytes 10-13 sample count, then one four-byte millisecond value per
        /// sample. Example: 3 samples give 14 + 3*4 = 26 bytes with 26 in the length field.
        /// </summary>
        public static byte[] DataNoHeaderToBytes(DataObjectNoHeader data)
        {
            // Placeholder for no data: version 1 followed by a length field that reads as 5 on a
            // little-endian machine.
            byte[] returnvalue = new byte[6];
            {
                returnvalue[0] = 1;
                returnvalue[1] = 5;
            }
            if (data == null) { return returnvalue; }
            if (data.timesInMS == null) { return returnvalue; };
            if (data.timesInMS.Length == 0 || data.resolution == 0) { return returnvalue; }
            // An unknown or out-of-range unit also falls back to the placeholder.
            if (data.unit == Unit.unknown || data.unit >= Unit.max) { return returnvalue; }

            int localstart = 14;
            returnvalue = new byte[localstart + data.timesInMS.Length * 4];
            {
                returnvalue[0] = 1;

                byte[] StandardByteLenghtData = BitConverter.GetBytes(returnvalue.Length);
                Array.Copy(StandardByteLenghtData, 0, returnvalue, 1, StandardByteLenghtData.Length);

                returnvalue[5] = (byte)data.unit;

                StandardByteLenghtData = BitConverter.GetBytes(data.resolution);
                Array.Copy(StandardByteLenghtData, 0, returnvalue, 6, StandardByteLenghtData.Length);

                StandardByteLenghtData = BitConverter.GetBytes(data.timesInMS.Length);
                Array.Copy(StandardByteLenghtData, 0, returnvalue, 10, StandardByteLenghtData.Length);
            }

            bool newData = false;


            for (int i = 0; i < data.timesInMS.Length; i++)
            {
                // Non-positive samples stay zero in the buffer.
                if (data.timesInMS[i] > 0)
                {
                    byte[] TimeInMS = BitConverter.GetBytes(data.timesInMS[i]);
                    int startIdx = localstart + i * 4;
                    Array.Copy(TimeInMS, 0, returnvalue, startIdx, TimeInMS.Length);
                    newData = true;
                }
            }

            // If every sample was zero or negative, the full block is discarded in favour of the
            // placeholder.
            if (newData == false)
            {
                return new byte[6] { 1, 5, 0, 0, 0, 0 };
            }

            return returnvalue;
        }

        /// <summary>
        /// Loads {track}_{session}_LapData.bin and forces sample 0 to zero. dataObjectNoHeader is
        /// non-null here because the byte overload rejects records without a sample table.
        /// </summary>
        public static PB_LapDataObject LoadLapData(string dirPath, string trackID, string sessionType)
        {
            PB_LapDataObject returnValue = null;
            returnValue = LoadLapData(CheckFileName(dirPath, trackID, sessionType, "LapData"));
            if (returnValue == null) { return null; }
            if (returnValue.header == null) { return null; }
            if (returnValue.dataObjectNoHeader.timesInMS != null && returnValue.dataObjectNoHeader.timesInMS.Length != 0) { returnValue.dataObjectNoHeader.timesInMS[0] = 0; }

            return returnValue;
        }

        /// <summary>
        /// Reads the header, then the lap block at header size, then the data block right after it,
        /// found through the lap block's stored length. The record is rejected when the data block
        /// has no positive sample, even if the lap itself is present.
        /// </summary>
        public static PB_LapDataObject LoadLapData(byte[] binBuffer)
        {
            PB_LapDataObject returnValue = null;

            PB_HeaderObject headerOut = GetHeader(binBuffer);
            if (headerOut == null) { return null; }
            if (headerOut.type != "LapData") { return null; }

            PB_LapObjectNoHeader lapOut = GetLapFromBytes(binBuffer, headerOut.size);
            if (lapOut == null) { return null; }

            // Example: a 16-byte header and a 26-byte lap block put the data block at offset 42.
            int HeaderEnd = headerOut.size + lapOut.byteSize;

            DataObjectNoHeader dataOut = LoadDataNoHeader(binBuffer, HeaderEnd);
            if (dataOut == null) { return null; }
            if (dataOut.timesInMS == null) { return null; }

            returnValue = new PB_LapDataObject();
            returnValue.header = headerOut;
            returnValue.lapObjectNoHeader = lapOut;
            returnValue.dataObjectNoHeader = dataOut;

            return returnValue;
        }

        /// <summary>
        /// Decodes a data block starting at startIndex. A version byte of 0 gives null; a later
        /// version, a too-short block, a zero count or all-zero samples return an object carrying
        /// only byteSize, whose null timesInMS callers treat as no data.
        /// </summary>
        public static DataObjectNoHeader LoadDataNoHeader(byte[] binBuffer, int startIndex = 0)
        {
            if (binBuffer == null) { return null; }
            if (startIndex < 0) { return null; }
            if (binBuffer.Length < startIndex + 5) { return null; }
            if (binBuffer[startIndex] == 0) { return null; }

            DataObjectNoHeader returnValue = new DataObjectNoHeader();
            returnValue.byteSize = BitConverter.ToInt32(binBuffer, startIndex + 1);

            if (binBuffer[startIndex] > 1) { return returnValue; }
            int localstart = 14;
            if (binBuffer.Length < startIndex + localstart || returnValue.byteSize < localstart) { return returnValue; }

            // The local named Resolution holds the sample count from bytes 10-13; the resolution
            // field itself is read from bytes 6-9 below.
            int Resolution = BitConverter.ToInt32(binBuffer, startIndex + 10);
            if (Resolution < 1) { return returnValue; }

            // Both the buffer and the stored length must cover every sample; e.g. count 3 needs 14
            // + 12 = 26 bytes.
            int minSize = localstart + Resolution * 4;
            if (binBuffer.Length < startIndex + minSize || returnValue.byteSize < minSize) { return returnValue; }


            DataObjectNoHeader dataValue = new DataObjectNoHeader();
            {
                dataValue.byteSize = returnValue.byteSize;
                dataValue.unit = (Unit)binBuffer[startIndex + 5];
                dataValue.resolution = BitConverter.ToInt32(binBuffer, startIndex + 6);

                dataValue.timesInMS = new int[Resolution];
            }

            bool NoNewData = true;
            for (int i = 0; i < dataValue.timesInMS.Length; i++)
            {
                int data = BitConverter.ToInt32(binBuffer, startIndex + localstart + i * 4);
                if (data > 0)
                {
                    dataValue.timesInMS[i] = data;
                    NoNewData = false;
                }
            }

            if (NoNewData == true)
            {
                return returnValue;
            }

            return dataValue;
        }

        /// <summary>
        /// Returns the 5-byte placeholder when there is no lap; otherwise serialises the lap.
        /// </summary>
        public static byte[] LapToBytes(PB_LapObjectNoHeader lapObjectNoHeader, bool allowNegative = false)
        {
            byte[] defaultValue = new byte[5];
            {
                defaultValue[0] = 1;
                defaultValue[1] = 5;
            }
            if (lapObjectNoHeader == null) { return defaultValue; }
            if (lapObjectNoHeader.lap == null) { return defaultValue; }

            return LapToBytes(lapObjectNoHeader.lap, allowNegative);
        }

        /// <summary>
        /// Lap block layout: byte 0 version 1, bytes 1-4 total length, byte 5 sector count, bytes
        /// 6-9 lap time in ms, byte 10 lap invalid flag, then five bytes per sector (time, invalid
        /// flag). Example: 3 sectors give 6 + 4*5 = 26 bytes, with sectors starting at 11, 16 and
        /// 21.
        /// </summary>
        public static byte[] LapToBytes(Lap lap, bool allowNegative = false)
        {
            byte[] defaultValue = new byte[5];
            {
                defaultValue[0] = 1;
                defaultValue[1] = 5;
            }
            if (lap == null) { return defaultValue; }
            bool newData = false;

            int Sectors = 0;
            if (lap.sectors != null) { Sectors = lap.sectors.Length; }
            int ByteLenght = 6 + (Sectors + 1) * 5; //length in int index 1 - 5, 1x int,1x byte, n x int, n x byte.
            byte[] returnValue = new byte[ByteLenght];
            {
                returnValue[0] = 1;
                byte[] StandardByteLenghtData = BitConverter.GetBytes(ByteLenght);
                Array.Copy(StandardByteLenghtData, 0, returnValue, 1, StandardByteLenghtData.Length);
                returnValue[5] = (byte)Sectors;
            }
            byte[] ArrayValue;

            // A time is written only when positive, or when negative and allowNegative is set;
            // otherwise its bytes stay zero.
            if ((allowNegative == true && lap.time.totalTimeInMS < 0) || lap.time.totalTimeInMS > 0)
            {
                ArrayValue = BitConverter.GetBytes(lap.time.totalTimeInMS);
                Array.Copy(ArrayValue, 0, returnValue, 6, ArrayValue.Length);//4 Byte
                returnValue[10] = Convert.ToByte(lap.time.inValid); //1 Byte
                newData = true;
            }

            for (int i = 0; i < lap.sectors.Length; i++)
            {
                int localStart = 10 + 1 + i * 5;
                if ((allowNegative == true && lap.sectors[i].totalTimeInMS < 0) || lap.sectors[i].totalTimeInMS > 0)
                {
                    ArrayValue = BitConverter.GetBytes(lap.sectors[i].totalTimeInMS);
                    Array.Copy(ArrayValue, 0, returnValue, localStart, ArrayValue.Length);//4 Byte
                    returnValue[localStart + 4] = Convert.ToByte(lap.sectors[i].inValid);   //1 Byte
                    newData = true;
                }
            }
            // With no time written the 5-byte placeholder is returned, which GetLapFromBytes reads
            // back as a block of length 5 with no lap.
            if (newData == false) { return defaultValue; }

            return returnValue;
        }

        /// <summary>
        /// Reverses LapToBytes from startIndex. Once the first five bytes are present and the
        /// version byte is non-zero, the stored length is returned, so LoadLapData can step over
        /// the block even when the lap is unreadable or empty.
        /// </summary>
        public static PB_LapObjectNoHeader GetLapFromBytes(byte[] lapBytes, int startIndex = 0, bool allowNegative = false)
        {
            if (lapBytes == null) { return null; }
            if (startIndex < 0) { return null; }
            if (lapBytes.Length < startIndex + 5) { return null; }
            if (lapBytes[startIndex] == 0) { return null; }

            int localstart = startIndex + 1 + 4; //Table + 4 byte length dword
            PB_LapObjectNoHeader returnValue = new PB_LapObjectNoHeader();
            returnValue.byteSize = BitConverter.ToInt32(lapBytes, localstart - 4);

            if (lapBytes[startIndex] > 1) { return returnValue; }
            // The block must hold at least the lap time and its flag, 11 bytes, for the lap to be
            // decoded.
            if (lapBytes.Length < localstart + 6 || returnValue.byteSize < 11) { return returnValue; }

            // The stored sector count byte is passed to the Lap constructor, and the loop below
            // reads as many sectors as the resulting sectors array holds.
            Lap tempLap = new Lap(lapBytes[localstart]);
            bool newData = false;

            int timeInMS = BitConverter.ToInt32(lapBytes, localstart + 1);
            bool inValid = BitConverter.ToBoolean(lapBytes, localstart + 5);

            if ((allowNegative == true && timeInMS < 0) || timeInMS > 0)
            {
                tempLap.time = new CustomTimes(timeInMS, inValid);
                newData = true;
            }

            for (int i = 0; i < tempLap.sectors.Length; i++)
            {
                int startInput = 11 + i * 5;
                int endtest = startIndex + startInput;
                // Stop at whichever comes first, the end of the buffer or the stored block length,
                // so a short block leaves later sectors unset.
                if (endtest + 5 > lapBytes.Length || startInput + 5 > returnValue.byteSize) { break; }

                timeInMS = BitConverter.ToInt32(lapBytes, localstart + 6 + i * 5);
                inValid = BitConverter.ToBoolean(lapBytes, localstart + 6 + i * 5 + 4);

                if ((allowNegative == true && timeInMS < 0) || timeInMS > 0)
                {
                    tempLap.sectors[i] = new CustomTimes(timeInMS, inValid);
                    newData = true;
                }
            }



            // A lap with no accepted time comes back as null, matching the placeholder written by
            // LapToBytes.
            if (newData == true) { returnValue.lap = tempLap; }
            if (newData == false) { returnValue.lap = null; }
            return returnValue;
        }
        #endregion
        #region Total_Lap

        /// <summary>
        /// Adds numLapsToAdd, which may be negative, to each counter file on the path from the
        /// profile down to the track. Example: profileDir P\, form F, track T1, class C, no
        /// subfolder updates P\Total_Laps.dat, P\F\Total_Laps.dat, P\F\C\Total_Laps.dat and
        /// P\F\C\T1_Laps.dat.
        /// </summary>
        public static void AddOrRemoveLapCount(string profileDir, string formName, string trackID, string CarClassID = "", string subfolder = "", int numLapsToAdd = 1)
        {
            if (profileDir == null) { return; }
            if (profileDir == "") { return; }

            if (formName == null) { return; }
            if (formName == "") { return; }

            // profileDir is joined directly with formName, so it is expected to end with a
            // separator.
            string dirPath = profileDir + formName + "\\";
            List<string> dirPathList = new List<string>();
            dirPathList.Add(profileDir + "Total_Laps.dat"); //{profile\} or {profile\Total_Laps.dat}
            dirPathList.Add(dirPath + "Total_Laps.dat"); //{profile\SimFormName\} or {profile\SimFormName\Total_Laps.dat}

            if (subfolder != null && subfolder != "")
            {
                dirPath = dirPath + subfolder + "\\"; //{profile\SimFormName\subFolder\} or {profile\SimFormName\subfolder\Total_Laps.dat}
                if (Directory.Exists(dirPath) == false) { Directory.CreateDirectory(dirPath); }
                dirPathList.Add(dirPath + "Total_Laps.dat");
            }

            if (CarClassID != null && CarClassID != "")
            {
                dirPath = dirPath + CarClassID + "\\"; //includes Car      //{profile\SimFormName\CarClass\} or {profile\SimFormName\CarClass\Total_Laps.dat}
                dirPathList.Add(dirPath + "Total_Laps.dat");
            }

            if (trackID != null && trackID != "")
            {
                dirPathList.Add(dirPath + trackID + "_Laps.dat");//{profile\SimFormName\CarClassAndFullCarName\} or {profile\SimFormName\CarClassAndFullCarName\_Laps.dat} includes Car and may include the subfolder
            }

            // CreateDirectory also creates any missing parents, including the profile directory
            // that holds the first counter file.
            if (Directory.Exists(dirPath) == false) { Directory.CreateDirectory(dirPath); }

            for (int i = 0; i < dirPathList.Count; i++)
            {
                int total = 0;
                if (File.Exists(dirPathList[i]) == true)
                {
                    string[] lines = File.ReadAllLines(dirPathList[i]);
                    // Each file holds its count on the first line; a missing, empty or unparsable
                    // file counts as 0.
                    try { total = Convert.ToInt32(lines[0]); } catch { total = 0; }
                }
                total += numLapsToAdd;

                // Totals are written back even when they drop to zero or below.
                File.WriteAllText(dirPathList[i], total.ToString());
            }
        }

        /// <summary>
        /// Builds a LapCountObject for dir and, recursively, one child per subdirectory. Files
        /// named {name}_Laps.dat add their first-line count: Total_Laps.dat becomes totalLapcount
        /// and any other becomes a track entry, while zero or unreadable counts are skipped.
        /// </summary>
        private static LapCountObject GetLapCountObject(string dir)
        {
            if (dir == null) { return null; }
            if (dir == "") { return null; }
            if (Directory.Exists(dir) == false) { return null; }

            LapCountObject returnValue = new LapCountObject();
            Dictionary<string, int> tempDict = new Dictionary<string, int>();

            DirectoryInfo directoryInfo = new DirectoryInfo(dir);
            returnValue.name = directoryInfo.Name;

            foreach (var f in directoryInfo.GetFiles("*.dat"))
            {
                // A name needs at least one character before the 9-character suffix _Laps.dat to
                // count as a counter file.
                if (f.Name.Length < 10) { continue; }
                if (f.Name.Substring(f.Name.Length - 9) != "_Laps.dat") { continue; }

                int total = 0;
                try { total = Convert.ToInt32(File.ReadAllLines(f.FullName)[0]); } catch { total = 0; }
                if (total == 0) { continue; }

                string trackID = f.Name.Substring(0, f.Name.Length - 9);
                // File names are unique within one directory, so the Add below cannot meet the
                // same track twice.
                if (trackID == "Total") { returnValue.totalLapcount = total; }
                else { tempDict.Add(trackID, total); }

            }
            // dict stays null when the directory has no non-zero track counts.
            if (tempDict.Count > 0) { returnValue.dict = tempDict; }

            foreach (var dInfo in directoryInfo.GetDirectories())
            {
                if (returnValue.trakObjectList == null) { returnValue.trakObjectList = new List<LapCountObject>(); }
                returnValue.trakObjectList.Add(GetLapCountObject(dInfo.FullName));
            }

            return returnValue;
        }

        /// <summary>
        /// Loads the counter tree rooted at profileDir + formName; null for missing arguments or a
        /// missing directory.
        /// </summary>
        public static LapCountObject LoadLapCount(string profileDir, string formName)
        {
            LapCountObject returnValue = null;
            if (profileDir == null) { return returnValue; }
            if (profileDir == "") { return returnValue; }

            if (formName == null) { return returnValue; }
            if (formName == "") { return returnValue; }

            returnValue = GetLapCountObject(profileDir + formName + "\\");

            return returnValue;
        }

        /// <summary>
        /// Writes the indented tree text to dirPath + simFormName + .txt; dirPath is joined
        /// directly, so it is expected to end with a separator.
        /// </summary>
        public static void LapCountToFile(LapCountObject trackLapsObject, string dirPath, string simFormName)
        {
            if (trackLapsObject == null) { return; }
            if (dirPath == null) { return; }
            if (dirPath == "") { return; }
            if (simFormName == null) { return; }
            if (simFormName == "") { return; }

            List<string> lines = LapCountToLines(trackLapsObject);
            if (lines.Count > 0)
            {
                if (Directory.Exists(dirPath) == false) { Directory.CreateDirectory(dirPath); }
                File.WriteAllLines(dirPath + simFormName + ".txt", lines);
            }
        }

        /// <summary>
        /// Renders a tree as lines: each node as "name: total" indented four spaces per depth, its
        /// track counts one step deeper, then a blank line. Example: root F (10) with T1 (5) and
        /// child C (3) gives "F: 10", "    T1: 5", a blank line, "    C: 3".
        /// </summary>
        private static List<string> LapCountToLines(LapCountObject trackLapsObject, int level = -1)
        {
            List<string> returnValue = new List<string>();
            if (trackLapsObject == null) { return returnValue; }
            if (trackLapsObject.name == null) { return returnValue; }

            string space = "";
            // The root call passes -1, so the root sits at depth 0 with no indent.
            level++;
            for (int i = 0; i < level; i++) { space += "    "; }

            returnValue.Add(space + trackLapsObject.name + ": " + trackLapsObject.totalLapcount.ToString());

            if (trackLapsObject.dict != null && trackLapsObject.dict.Count > 0)
            {
                foreach (var x in trackLapsObject.dict) { returnValue.Add(space + "    " + x.Key + ": " + x.Value.ToString()); }
                // Environment.NewLine as its own element becomes an empty line between a node's
                // tracks and its children once written.
                returnValue.Add(Environment.NewLine);
            }

            if (trackLapsObject.trakObjectList != null)
            {
                foreach (var x in trackLapsObject.trakObjectList)
                {
                    var x2 = LapCountToLines(x, level);
                    foreach (string s in x2) { returnValue.Add(s); }
                }
            }
            return returnValue;
        }


        #endregion Total_Lap
        /// <summary>
        /// Loads the Sectors file, the LapData file and each sector's data for one track and
        /// session; the sector data is null when the Sectors file is missing, since the number of
        /// sectors comes from that file.
        /// </summary>
        public static PB_LoadingObject LoadPersonalBest(string dirPath, string trackID, string sessionType)
        {
            PB_LoadingObject returnValue = new PB_LoadingObject();
            returnValue.sectors = LoadPBestSectors(dirPath, trackID, sessionType);

            returnValue.LapDataObject = LoadLapData(dirPath, trackID, sessionType);
            returnValue.sectorsDataObject = LoadPBestSectorData(dirPath, returnValue.sectors);

            return returnValue;
        }

        /// <summary>
        /// Imports best times and lap counts for one sim from the tree under uGTtelemDir into
        /// raceHubtelemDir, returning early for the sim IDs excluded below. Reading and writing are
        /// separate passes: first every stats.ini is parsed into ConvertingObject entries, then
        /// counts and times are written.
        /// </summary>
        public static void ImportPBestFromIXNENOR(string uGTtelemDir, string raceHubtelemDir, SupportedSim sim)
        {
            if (sim == null) { return; }
            if (uGTtelemDir == null) { return; }
            if (Directory.Exists(uGTtelemDir) == false) { return; }
            if (raceHubtelemDir == null) { return; }
            Directory.CreateDirectory(raceHubtelemDir);



            //IXNENOR does not import this games
            if (sim.ID == Sim_ID.Dirt4 || sim.ID == Sim_ID.DirtR || sim.ID == Sim_ID.DR2 || sim.ID == Sim_ID.GridA) { return; }

            // Default unit meters with resolution 5, matching the division by 5 applied to log
            // indexes outside percent mode; the two sims switched below use perMille with
            // resolution 1.
            Unit unit = Unit.meters;
            int resolution = 5;
            bool hasCarName = true;
            bool hasSubFolder = false;

            if (sim.ID == Sim_ID.AC || sim.ID == Sim_ID.ACC) { unit = Unit.perMille; resolution = 1; }

            //None .log
            if (sim.ID == Sim_ID.GRID19 || sim.ID == Sim_ID.Grid2) { return; }
            //Laps already exists in RaceHub
            if (sim.ID == Sim_ID.Grid || sim.ID == Sim_ID.Dirt_2 || sim.ID == Sim_ID.rFactor ||
                sim.ID == Sim_ID.AMS || sim.ID == Sim_ID.ATS || sim.ID == Sim_ID.ETS2) { return; }

            // These flags fix how deep the source tree goes: profile only, profile\carClass, or
            // profile\subFolder\carClass, each carClass folder holding a stats.ini.
            if (sim.ID == Sim_ID.F1_2010 || sim.ID == Sim_ID.F1_2011 || sim.ID == Sim_ID.RBR) { hasCarName = false; }
            if (sim.ID == Sim_ID.F1_2019 || sim.ID == Sim_ID.F1_2020 || sim.ID == Sim_ID.F1_2021) { hasSubFolder = true; }

            string uTG_Sim_Dir = Misc.AddDirSlash(uGTtelemDir) + sim.ID.ToString() + "\\";
            if (Directory.Exists(uTG_Sim_Dir) == false) { return; }
            List<ConvertingObject> convertingObjects = new List<ConvertingObject>();

            //Read Directory info
            foreach (string s in Directory.GetDirectories(uTG_Sim_Dir))
            {
                DirectoryInfo di = new DirectoryInfo(s);
                string profile = di.Name;
                // Without car names the profile directory itself is the source, and its stats.ini
                // is checked later during reading. A sim with sub folders but no car name matches
                // no branch and adds nothing.
                if (hasCarName == false && hasSubFolder == false)
                {
                    ConvertingObject convertingObject = new ConvertingObject();
                    {
                        convertingObject.profile = profile;
                        convertingObject.iniDirPath = di.FullName + "\\";
                    }
                    convertingObjects.Add(convertingObject);
                }
                else if (hasSubFolder == true && hasCarName == true)
                {
                    foreach (string s2 in Directory.GetDirectories(s))
                    {
                        DirectoryInfo di2 = new DirectoryInfo(s2);
                        string subFolder = di2.Name;
                        foreach (string s3 in Directory.GetDirectories(s2))
                        {
                            var di3 = new DirectoryInfo(s3);
                            string filepath = di3.FullName + "\\";
                            if (File.Exists(filepath + "stats.ini") == true)
                            {
                                string carClass = di3.Name;
                                ConvertingObject convertingObject = new ConvertingObject();
                                {
                                    convertingObject.profile = profile;
                                    convertingObject.subFolder = subFolder;
                                    convertingObject.CarClass = carClass;
                                    convertingObject.iniDirPath = filepath;
                                }
                                convertingObjects.Add(convertingObject);
                            }
                        }
                    }
                }
                else if (hasCarName == true)
                {
                    foreach (string s2 in Directory.GetDirectories(s))
                    {
                        var di2 = new DirectoryInfo(s2);
                        string filepath = di2.FullName + "\\";
                        if (File.Exists(filepath + "stats.ini") == true)
                        {
                            string carClass = di2.Name;
                            ConvertingObject convertingObject = new ConvertingObject();
                            {
                                convertingObject.profile = profile;
                                convertingObject.CarClass = carClass;
                                convertingObject.iniDirPath = filepath;
                            }
                            convertingObjects.Add(convertingObject);
                        }
                    }
                }
            }

            //Read Data
            var parser = new FileIniDataParser();
            // Second pass: parse each stats.ini with IniParser.
            foreach (ConvertingObject convertingObject in convertingObjects)
            {
                if (convertingObject == null) { continue; }
                if (convertingObject.iniDirPath == null) { continue; }
                if (convertingObject.profile == null) { continue; }
                if (convertingObject.profile == "") { continue; }
                if (File.Exists(convertingObject.iniDirPath + "stats.ini") == false) { continue; }

                string raceHub_Sim_Dir = Misc.AddDirSlash(raceHubtelemDir) + sim.ID.ToString() + "\\" + convertingObject.profile + "\\";
                if (convertingObject.subFolder != null && convertingObject.subFolder != "") { raceHub_Sim_Dir += convertingObject.subFolder + "\\"; }
                if (convertingObject.CarClass != null && convertingObject.CarClass != "") { raceHub_Sim_Dir += convertingObject.CarClass + "\\"; }

                var data = parser.ReadFile(convertingObject.iniDirPath + "stats.ini");

                foreach (var sections in data.Sections)
                {
                    // The Laps section holds lap counts per track; its Total key is skipped, and
                    // the total files are raised by AddOrRemoveLapCount for each track count
                    // instead.
                    if (sections.SectionName == "Laps")
                    {
                        foreach (var key in sections.Keys)
                        {
                            if (key.KeyName == "Total") { continue; }

                            int i = 0;
                            // Unparsable counts become 0 and are not stored.
                            try { i = Convert.ToInt32(key.Value, CultureInfo.InvariantCulture); } catch { i = 0; }
                            if (i > 0)
                            {
                                // Keys that differ only by '/' versus '_' map to the same track,
                                // and the later one overwrites the earlier.
                                convertingObject.lapCount[key.KeyName.Replace("/", "_")] = i;
                            }
                        }
                        continue;
                    }
                    // Any other section is a session; its keys are either {track}_S{n} sector
                    // times or plain track keys holding the lap time, both in seconds.
                    string SessionID = sections.SectionName;
                    Dictionary<string, Dictionary<int, int>> tempTimeDict = new Dictionary<string, Dictionary<int, int>>();
                    foreach (var key in sections.Keys)
                    {
                        bool wrongFormat = false;
                        int idx = key.KeyName.LastIndexOf("_");
                        if (idx > 0)
                        {
                            // Example: key T1_S2 = 31.456 stores 31456 ms in slot 2 for track T1.
                            // A key whose text after _S parses as a number is handled as a sector
                            // key even if its value is not positive, and is not also read as a lap
                            // time.
                            if (key.KeyName[idx + 1].ToString() == "S") //for sectors, only gen_S1
                            {
                                string SectorNumberString = key.KeyName.Substring(idx + 2);

                                try
                                {
                                    int SectorNumber = Convert.ToInt32(SectorNumberString);
                                    double data2 = 0;
                                    try { data2 = Convert.ToDouble(key.Value, CultureInfo.InvariantCulture); } catch { data2 = 0; }

                                    if (data2 > 0)
                                    {
                                        string trackID = key.KeyName.Substring(0, idx).Replace("/", "_");
                                        if (tempTimeDict.ContainsKey(trackID) == false)
                                        {
                                            Dictionary<int, int> tempDict = new Dictionary<int, int>();
                                            tempTimeDict.Add(trackID, tempDict);
                                        }
                                        // Seconds become milliseconds, rounded by Convert.ToInt32;
                                        // a later key for the same slot overwrites the earlier
                                        // one.
                                        tempTimeDict[trackID][SectorNumber] = Convert.ToInt32(data2 * 1000);
                                    }
                                    wrongFormat = true;
                                }
                                catch { wrongFormat = false; }
                            }
                        }

                        // Keys without a parsable _S suffix are lap times stored in slot 0 under
                        // the full key; e.g. T1 = 92.5 gives 92500 ms.
                        if (wrongFormat == false)
                        {
                            double data3 = 0;
                            try { data3 = Convert.ToDouble(key.Value, CultureInfo.InvariantCulture); } catch { data3 = 0; }
                            if (data3 > 0)
                            {
                                string trackID = key.KeyName.Replace("/", "_");
                                if (tempTimeDict.ContainsKey(trackID) == false)
                                {
                                    Dictionary<int, int> tempDict = new Dictionary<int, int>();
                                    tempTimeDict.Add(trackID, tempDict);
                                }
                                tempTimeDict[trackID][0] = Convert.ToInt32(data3 * 1000);
                            }
                        }

                    }

                    // Sections with no positive time are dropped.
                    if (tempTimeDict.Count > 0)
                    {
                        SessionTrackObject sessionTrack = new SessionTrackObject();
                        {
                            sessionTrack.sessionID = SessionID;
                            sessionTrack.trackDict = tempTimeDict;
                        }
                        convertingObject.sessionTrackObjects.Add(sessionTrack);
                    }
                }
            }


            bool hasMicroSectors = false;

            #region F1
            if (sim.ID == Sim_ID.F1_2010 || sim.ID == Sim_ID.F1_2011 || sim.ID == Sim_ID.F1_2012 || sim.ID == Sim_ID.F1_2013 || sim.ID == Sim_ID.F1_2014
                                       || sim.ID == Sim_ID.F1_2015 || sim.ID == Sim_ID.F1_2016 || sim.ID == Sim_ID.F1_2017 || sim.ID == Sim_ID.F1_2018
                                       || sim.ID == Sim_ID.F1_2019 || sim.ID == Sim_ID.F1_2020 || sim.ID == Sim_ID.F1_2021)
            {
                hasMicroSectors = true;
            }
            #endregion


            foreach (ConvertingObject convertingObject in convertingObjects)
            {
                // raceHubtelemDir is joined directly here and in the lap-count call, so it is
                // expected to end with a separator; output lands under profile\simID\, then the
                // optional sub folder and car class.
                string outPutDir = raceHubtelemDir + convertingObject.profile + "\\" + sim.ID.ToString() + "\\";
                // { Raw\Profile\GameID\}
                if (hasSubFolder == true) { outPutDir += convertingObject.subFolder + "\\"; }
                //            { Raw\Profile\GameID\subfolder\}

                if (hasCarName == true) { outPutDir += convertingObject.CarClass + "\\"; }
                //            { Raw\Profile\GameID\subfolder\CarClassID\} or { Raw\Profile\GameID\CarClassID\}


                #region Lap Count
                if (convertingObject.lapCount != null)
                {
                    foreach (var x in convertingObject.lapCount)
                    {
                        // Counts are added to whatever the counter files already hold, not written
                        // as absolute values.
                        AddOrRemoveLapCount(raceHubtelemDir + convertingObject.profile + "\\", sim.ID.ToString(), x.Key, convertingObject.CarClass, convertingObject.subFolder, x.Value);
                    }
                }
                #endregion
                foreach (var SingleSessionObject in convertingObject.sessionTrackObjects)
                {
                    foreach (var TrackIDAndDictionary in SingleSessionObject.trackDict)
                    {
                        string trackID = TrackIDAndDictionary.Key;

                        // The highest slot number gives the sector count; e.g. slots 0, 1 and 3
                        // give 3.
                        int numSectors = 0;
                        foreach (var x in TrackIDAndDictionary.Value)
                        {
                            if (x.Key > numSectors) { numSectors = x.Key; }
                        }

                        Lap lapToSave = null;
                        // A Lap is built only when a positive lap time exists; its sector array
                        // has numSectors entries left unset, so sector times reach disk only
                        // through the Sectors file below.
                        if (TrackIDAndDictionary.Value.ContainsKey(0) && TrackIDAndDictionary.Value[0] > 0) { lapToSave = new Lap(new CustomTimes(TrackIDAndDictionary.Value[0], false), new CustomTimes[numSectors]); }
                        for (int i = 1; i <= numSectors; i++)
                        {
                            if (TrackIDAndDictionary.Value.ContainsKey(i) == true && TrackIDAndDictionary.Value[i] > 0)
                            {
                                // Each positive sector time replaces the stored best for that
                                // slot; sectors with no time are skipped.
                                SavePBestSector(outPutDir, trackID, SingleSessionObject.sessionID, new CustomTimes(TrackIDAndDictionary.Value[i]), i, null);
                            } //only if sector InMS > 0
                        }

                        if (lapToSave != null)
                        {
                            string LogDirPath = convertingObject.iniDirPath + trackID + "\\";
                            // The PB log sits next to stats.ini in a folder named after the track:
                            // {iniDir}{track}\PB_{session}_Data.log.
                            string fileName = "PB_" + SingleSessionObject.sessionID + "_Data.log";

                            //Data for 2020 
                            if (hasMicroSectors == true && trackID.Length > 4 && trackID.Substring(0, 4) == "TID_")
                            {
                                // For the micro-sector sims a TID_{n} track key instead points at
                                // the first folder named with n as two digits and an underscore,
                                // e.g. TID_7 looks for 07_*.
                                string TrackIndex = trackID.Substring(4);
                                int TID = 0;
                                try { TID = Convert.ToInt32(TrackIndex); } catch { TID = 0; }

                                if (TID > 0)
                                {
                                    string TIDFolderStartString = TID.ToString("00") + "_";
                                    var testFolders = Directory.GetDirectories(convertingObject.iniDirPath, TIDFolderStartString + "*", SearchOption.TopDirectoryOnly);
                                    if (testFolders.Length > 0)
                                    {
                                        LogDirPath = Misc.AddDirSlash(testFolders[0]);
                                    }
                                }
                            }

                            if (File.Exists(LogDirPath + fileName) == true)
                            {
                                //LogExists
                                bool PercentageMode = false;
                                if (unit == Unit.perMille) { PercentageMode = true; }
                                // perMille logs keep their raw index, while distance logs divide
                                // it by 5 to get the slot; the values are then turned into
                                // milliseconds.
                                double[] lap_Tbl = Get_Lap_TBL(LogDirPath + fileName, PercentageMode);
                                int[] BinToCompare = Lap_TBL_to_MS(lap_Tbl);

                                SavePBestLapData(outPutDir, trackID, SingleSessionObject.sessionID, lapToSave, unit, resolution, BinToCompare);
                            }
                            else
                            {
                                // Without a log the lap is still saved, together with the empty
                                // data block.
                                SavePBestLapData(outPutDir, trackID, SingleSessionObject.sessionID, lapToSave, unit, resolution, null);
                            }
                        }
                    }
                }
            }
        }
        #region GetLogFiles

        /// <summary>
        /// Reads a lap table as whole milliseconds: .bin files are raw four-byte integers and .log
        /// files are idx=time lines. Any other extension, or a missing file, gives an empty array.
        /// </summary>
        public static int[] Get_Lap_TBL_MS(string LogFileFull, bool PercentMode = false)
        {
            int[] returnValue = new int[0];
            if (File.Exists(LogFileFull) == false) { return returnValue; }
            string fileType = LogFileFull.Substring(LogFileFull.Length - 4);

            if (fileType == ".bin")
            {
                byte[] BinBuffer = new byte[0];
                try { BinBuffer = File.ReadAllBytes(LogFileFull); } catch { }
                return Get_Lap_TBL_MS(BinBuffer);
            }


            if (fileType != ".log") { return returnValue; }

            string[] logLines = new string[0];
            try { logLines = File.ReadAllLines(LogFileFull); } catch { return new int[0]; }
            List<Tbl_Item_MS> tempList = new List<Tbl_Item_MS>(logLines.Length);

            foreach (string s in logLines)
            {
                string[] split = s.Split('=');
                if (split != null)
                {
                    Tbl_Item_MS tblItem = new Tbl_Item_MS();
                    try
                    {
                        // Unless PercentMode is set the index is divided by 5 with integer
                        // division, so 5=1000 and 10=2000 fill slots 1 and 2 and indexes 0-4 are
                        // dropped; malformed lines are skipped by the catch.
                        tblItem.idx = Convert.ToInt16(split[0]);
                        if (PercentMode == false) { tblItem.idx /= 5; }
                        if (tblItem.idx > 0)
                        {
                            tblItem.time = Convert.ToInt32(split[1]);
                            tempList.Add(tblItem);
                        }
                    }
                    catch { }
                }
            }

            int maxIdx = 0;
            foreach (var item in tempList)
            {
                if (item.idx > maxIdx) { maxIdx = item.idx; }
            }

            // The array is sized by the largest index; slot 0 and unfilled slots stay 0, and a
            // repeated index keeps the last value read.
            returnValue = new int[maxIdx + 1];
            foreach (var item in tempList)
            {
                returnValue[item.idx] = item.time;
            }

            return returnValue;
        }

        /// <summary>
        /// Splits the buffer into four-byte integers; 1 to 3 trailing bytes are ignored.
        /// </summary>
        public static int[] Get_Lap_TBL_MS(byte[] BinBuffer)
        {
            if (BinBuffer == null) { return new int[0]; }
            int dataSize = 4;

            int length = BinBuffer.Length / dataSize;
            int[] returnValue = new int[length];

            for (int i = 0; i < length; i++)
            {
                returnValue[i] = BitConverter.ToInt32(BinBuffer, i * dataSize);
            }

            return returnValue;
        }

        /// <summary>
        /// Converts seconds to milliseconds with Convert.ToInt32 rounding, e.g. 12.3456 becomes
        /// 12346; non-positive entries become 0.
        /// </summary>
        public static int[] Lap_TBL_to_MS(double[] Lap_Tbl)
        {
            if (Lap_Tbl == null) { return new int[0]; }

            int[] returnValue = new int[Lap_Tbl.Length];
            for (int i = 0; i < Lap_Tbl.Length; i++)
            {
                if (Lap_Tbl[i] > 0) { returnValue[i] = Convert.ToInt32(Lap_Tbl[i] * 1000); }
            }

            return returnValue;
        }

        /// <summary>
        /// One parsed idx=time line, held until the table can be sized.
        /// </summary>
        private struct Tbl_Item_MS
        {
            public int idx;
            public int time;
        }

        /// <summary>
        /// Packs the first Max_Length integers as four-byte values, where 0 or a value beyond the
        /// array means all of them; Get_Lap_TBL_MS(byte[]) reads the result back. Lap_Tbl must not
        /// be null, as its Length is read first.
        /// </summary>
        public static byte[] Lap_TBL_MS_toBinary_Buffer(int[] Lap_Tbl, int Max_Length = 0)
        {
            if (Max_Length > Lap_Tbl.Length || Max_Length == 0) { Max_Length = Lap_Tbl.Length; }
            int dataSize = 4;

            byte[] BinLogBuffer = new byte[Max_Length * dataSize];
            byte[] tempBuffer = new byte[0];
            for (int i = 0; i < Max_Length; i++)
            {
                tempBuffer = BitConverter.GetBytes(Lap_Tbl[i]);
                for (int b = 0; b < tempBuffer.Length; b++)
                {
                    BinLogBuffer[(i * dataSize) + b] = tempBuffer[b];
                }
            }
            return BinLogBuffer;
        }

        /// <summary>
        /// Same as Get_Lap_TBL_MS but keeps times as seconds in doubles parsed with the invariant
        /// culture; .bin files are read as four-byte floats.
        /// </summary>
        public static double[] Get_Lap_TBL(string LogFileFull, bool PercentMode = false)
        {
            double[] returnValue = new double[0];
            if (File.Exists(LogFileFull) == false) { return returnValue; }
            string fileType = LogFileFull.Substring(LogFileFull.Length - 4);

            if (fileType == ".bin")
            {
                byte[] BinBuffer = new byte[0];
                try { BinBuffer = File.ReadAllBytes(LogFileFull); } catch { }
                return Get_Lap_TBL(BinBuffer);
            }


            if (fileType != ".log") { return returnValue; }

            string[] logLines = new string[0];
            try { logLines = File.ReadAllLines(LogFileFull); } catch { return new double[0]; }
            List<Tbl_Item_Double> tempList = new List<Tbl_Item_Double>(logLines.Length);

            foreach (string s in logLines)
            {
                string[] split = s.Split('=');
                if (split != null)
                {
                    Tbl_Item_Double tblItem = new Tbl_Item_Double();
                    try
                    {
                        // Index handling matches Get_Lap_TBL_MS: divide by 5 unless PercentMode,
                        // and drop slots 0 and below.
                        tblItem.idx = Convert.ToInt16(split[0]);
                        if (PercentMode == false) { tblItem.idx /= 5; }
                        if (tblItem.idx > 0)
                        {
                            tblItem.time = Convert.ToDouble(split[1], CultureInfo.InvariantCulture);
                            tempList.Add(tblItem);
                        }
                    }
                    catch { }
                }
            }

            int maxIdx = 0;
            foreach (var item in tempList)
            {
                if (item.idx > maxIdx) { maxIdx = item.idx; }
            }

            returnValue = new double[maxIdx + 1];
            foreach (var item in tempList)
            {
                returnValue[item.idx] = item.time;
            }

            return returnValue;
        }

        /// <summary>
        /// Splits the buffer into four-byte floats, or eight-byte doubles when isDouble is set;
        /// trailing bytes that do not fill a value are ignored.
        /// </summary>
        public static double[] Get_Lap_TBL(byte[] BinBuffer, bool isDouble = false)
        {
            double[] returnValue = new double[0];
            if (BinBuffer == null) { return returnValue; }

            int dataSize = 4;
            if (isDouble) { dataSize = 8; }

            int length = BinBuffer.Length / dataSize;
            returnValue = new double[length];

            if (isDouble)
            {
                for (int i = 0; i < length; i++)
                {
                    returnValue[i] = BitConverter.ToDouble(BinBuffer, i * dataSize);
                }
            }
            else
            {
                for (int i = 0; i < length; i++)
                {
                    returnValue[i] = BitConverter.ToSingle(BinBuffer, i * dataSize);
                }
            }

            return returnValue;
        }

        /// <summary>
        /// One parsed idx=time line with the time in seconds.
        /// </summary>
        private struct Tbl_Item_Double
        {
            public int idx;
            public double time;
        }

        /// <summary>
        /// Packs the first Max_Length values as four-byte floats, so precision beyond single is
        /// lost; the default Get_Lap_TBL(byte[]) reads this format back.
        /// </summary>
        public static byte[] Lap_TBL_toBinary_Buffer(double[] Lap_Tbl, int Max_Length = 0)
        {
            if (Max_Length > Lap_Tbl.Length || Max_Length == 0) { Max_Length = Lap_Tbl.Length; }
            int dataSize = 4;

            byte[] BinLogBuffer = new byte[Max_Length * dataSize];
            byte[] tempBuffer = new byte[0];
            for (int i = 0; i < Max_Length; i++)
            {
                tempBuffer = BitConverter.GetBytes(Convert.ToSingle(Lap_Tbl[i]));
                for (int b = 0; b < tempBuffer.Length; b++)
                {
                    BinLogBuffer[(i * dataSize) + b] = tempBuffer[b];
                }
            }
            return BinLogBuffer;
        }
        #endregion
    }
}
