using System;
using System.Collections.Generic;
using System.IO.MemoryMappedFiles;
using System.Text;

namespace Race_Hub_Scripts.Services.SimData
{ 
    /// <summary>
    /// Reads the list of running process names that another process publishes in the named shared
    /// memory below. The layout is a 22-byte header followed by maxTaskLength name slots of
    /// maxNameLength bytes each, holding UTF-16 text.
    /// </summary>
    public static class RunningProcsSMF
    {
        /// <summary>
        /// The version this reader implements. The mapping is accepted only when its
        /// backwards-compatible version is at or below this value and its current version is at or
        /// above it.
        /// </summary>
        static readonly Version readVersion = new Version(1, 0, 0, 1);

        private static Version currentVersion;
        private static Version backwardsCompatibleVersion;
        static int maxNameLength;   //Characters, not Bytes in the Unicode String ( 32 Characters )
        static int maxTaskLength;   //Number of Strings ( 64 Strings )
        static int currTaskLength;  //Number of Strings in currently used SM

        private static bool isOpen;
        private static bool isReadHeader;
        private static byte lastSequenceNumber;
        private static long smSize;

        // Specified SharedMemoryMa
        static int offsetRaceHubState = 16;         //First Identification, Status, and Version fields that need to be written outside of InterlockedRead/Write functions ( additional 16 Bytes header )
        /// <summary>
        /// Bytes 18-21, which start at offsetState + 1, hold the Int32 count of slots in use. That
        /// is why headerSize is 16 + 1 + 1 + 4 = 22.
        /// </summary>
        static int offsetState = 17;                //Interlocked Operation - Read with InterlockedRead() and Write with InterlockedWrite()
        static int headerSize = 22;
        static string smName = @"Local\RaceHub_SMF_RunningProcs";
        static MemoryMappedFile mmf;
        static MemoryMappedViewAccessor accessor;
        static MemoryMappedViewStream ViewStr;

        /// <summary>
        /// Returns true only once the header has been read and its version range accepts
        /// readVersion.
        /// </summary>
        public static bool Initialize()
        {
            if (!ReadHeader())
            {
                isReadHeader = false;
                return false;
            }
            return isReadHeader;
        }

        //OK if SM is not open or SM does not get closed
        public static void Close()
        {
            if (isOpen)
            {
                isReadHeader = false;
                isOpen = false;
                ViewStr.Dispose();
                accessor.Dispose();
                mmf.Dispose();
            }
        }

        /// <summary>
        /// Returns null when the mapping cannot be opened or read, when a write stays in progress
        /// through every retry, or when the sequence byte has not changed since the last successful
        /// call.
        /// </summary>
        public static List<string> GetData()
        {
            if (!isReadHeader)
            {
                Initialize();
            }

            byte[] memBuffer = ReadFile_2_Buffer(headerSize + maxTaskLength * maxNameLength);
            if (memBuffer == null)
            {
                return null;
            }
            // The state byte counts reader visits: 0 becomes 1, 5 becomes 6, and 255 starts over
            // at 1.
            byte ws = 1;
            if (memBuffer[offsetRaceHubState] < 255)
            {
                ws += memBuffer[offsetRaceHubState];
            }
            // This is written before the sequence check, so the counter advances even when no new
            // data is returned.
            ViewStr.Position = offsetRaceHubState;
            ViewStr.WriteByte(ws);                      //Write State = 1 "Ready" Here, while accessing the file, to minimize the amount of parallel readers.

            // lastSequenceNumber starts at 0 and a sequence of 0 never gets this far, so the first
            // readable snapshot always counts as new.
            if (lastSequenceNumber == memBuffer[offsetState])
            {
                return null;    //No New Data
            }

            List<string> processesRunningStr = new List<string>();
            // The count comes from this snapshot and not from the header read earlier. Only that
            // many slots are decoded, even though the buffer holds maxTaskLength slots.
            currTaskLength = BitConverter.ToInt32(memBuffer, offsetState + 1);
            for (int i = 0; i < currTaskLength; ++i)
            {
                // Slot i starts at 22 + i * maxNameLength and is decoded as maxNameLength bytes.
                // With 64-byte slots, slot 2 starts at byte 150. NUL padding is trimmed.
                processesRunningStr.Add(Encoding.Unicode.GetString(memBuffer, headerSize + (i * maxNameLength), maxNameLength).Trim('\0'));
            }
            lastSequenceNumber = memBuffer[offsetState];

            return processesRunningStr;
        }

        /// <summary>
        /// Only opens an existing mapping and never creates one. Any failure leaves isOpen false,
        /// so the next read tries again.
        /// </summary>
        private static bool Open()      //0ms to .1ms for every failure withot an existing Shared Memory file, up to 0.15ms for a successful opening
        {
            if (isOpen)
            {
                return isOpen;
            }
            try
            {
                mmf = MemoryMappedFile.OpenExisting(smName);
                ViewStr = mmf.CreateViewStream();
                smSize = ViewStr.Capacity;      //What would be the expected size of the full SM and could be used to create a buffer if we wanted ( 256 * 64) + 22 Bytes  
                accessor = mmf.CreateViewAccessor();
                isOpen = true;
            }
            catch
            {
                isOpen = false;
            }
            return isOpen;
        }

        private static bool ReadHeader()    //30ms for failure or success
        {
            if (isReadHeader)
            {
                return isReadHeader;
            }

            byte[] memBuffer = ReadFile_2_Buffer(headerSize);        //B1 Version 1.0.0-.1 ( 4), B5-8 Backwards compatible ( 4) , B9-12 (Bytes to Read one Name) maxNameLength ( 4), B13-16 (Number of Names) maxTaskLength ( 4 ), B17 SequenceNumber byte ( 1 )
            if (memBuffer == null)
            {
                isReadHeader = false;
                return isReadHeader;
            }
            currentVersion = new Version(memBuffer[0], memBuffer[1], memBuffer[2], memBuffer[3]);
            backwardsCompatibleVersion = new Version(memBuffer[4], memBuffer[5], memBuffer[6], memBuffer[7]);
            // Rejects the mapping when readVersion falls outside the range from
            // backwardsCompatibleVersion to currentVersion.
            if (readVersion < backwardsCompatibleVersion || readVersion > currentVersion)
            {
                isReadHeader = false;
                return isReadHeader;
            }

            maxNameLength = BitConverter.ToInt32(memBuffer, 8);
            maxTaskLength = BitConverter.ToInt32(memBuffer, 12);
            currTaskLength = BitConverter.ToInt32(memBuffer, offsetState + 1);          //Last known number of Strings

            // Marks this reader as present once the header passes the version check.
            ViewStr.Position = offsetRaceHubState;
            ViewStr.WriteByte(1);                       //Write State = 1 "Ready"

            isReadHeader = true;
            return true;
        }

        /// <summary>
        /// Copies byteLength bytes from the start of the view. The sequence byte is read before and
        /// after the copy so that a copy overlapping a write is not returned.
        /// </summary>
        private static byte[] ReadFile_2_Buffer(int byteLength)    //30ms for failure or success
        {
            if (!isOpen && !Open())
            {
                return null;
            }

            // A request larger than the view, or of zero or fewer bytes, returns null.
            if (ViewStr.Length < byteLength || byteLength <= 0 || !isOpen)
            {
                return null;
            }

            byte[] result = null;
            int retryMaxCount = 10;
            while (retryMaxCount > 0)
            {
                byte sequenceFirst = accessor.ReadByte(offsetState);

                // A sequence of 0 means nothing has been published yet, so the read gives up
                // without retrying.
                if (sequenceFirst == 0)
                {
                    return null;
                }
                else if (sequenceFirst % 2 != 0 && sequenceFirst > 1)          //If Byte 1 is an odd number, files are being written, so wait
                {
                    System.Threading.Thread.Sleep(1);
                    retryMaxCount--;
                    continue;
                }
            
                result = new byte[byteLength];
                // The copy always starts at byte 0, so offsets into the result match offsets in
                // the shared memory.
                ViewStr.Position = 0;
                int retVal = ViewStr.Read(result, 0, byteLength);

                byte sequenceSecond = accessor.ReadByte(offsetState);

                // A changed sequence means a write happened during the copy. The bytes are
                // discarded and the read retried.
                if (sequenceFirst != sequenceSecond)
                {
                    System.Threading.Thread.Sleep(1);
                    retryMaxCount--;
                    continue;
                }

                if (retVal != byteLength)
                {
                    return null;
                }

                break;
            }

            // Ten attempts with 1 ms sleeps between them. When they run out, the result is null.
            if (retryMaxCount <= 0)
            {
                return null;
            }
            return result;
        }
    } //End Class RunningProcsSMF
}
