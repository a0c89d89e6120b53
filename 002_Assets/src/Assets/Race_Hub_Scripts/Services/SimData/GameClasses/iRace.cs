/*
 * Reads live simulator telemetry from a named shared-memory map and turns it into GlobalSimData
 * values, laps, positions and flags. The constructor runs the polling loop. About every ten
 * milliseconds it reconnects through Startup when needed and calls ProcessData. ProcessData reads
 * variables by name through the VarHeaders map that GetVarHeaders builds, and re-parses the YAML
 * session block through Update_WeekendInfo when the block's counter changes. Per-car state lives
 * in AllCarsDictionary and lastValidCarData, and Reset clears it along with GlobalSimData when a
 * session changes. With recording on, header and row snapshots go to disk, and Replay_MMF can
 * later copy them back into a map with the same name.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.IO.MemoryMappedFiles;
using System.Collections.Generic;
using System.Linq;
using System.IO.IsolatedStorage;
using System.Globalization;
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.Services.SimData;
using System.IO;
using Race_Hub_Scripts.Services.SoftwareUpdate;
using YamlDotNet.RepresentationModel;
using IniParser;
using IniParser.Model;
using MenuHandling.DialogBoxes;

namespace Assets.Race_Hub_Scripts.Services.SimData.GameClasses
{
    /// <summary>
    /// Holds all connection, parsing and per-car state for one polling run; nothing is static. The
    /// constructor itself runs the loop, so it does not return until the loop ends.
    /// </summary>
    public class iRace
    {
        /*  defines  */
        private class Defines
        {
            /// <summary>
            /// Name of the mapping on both sides. Startup opens it with OpenExisting, and
            /// Replay_MMF.Open creates or opens a map under the same name, so replayed frames are
            /// read through the same path as live data.
            /// </summary>
            public const String MemMapFileName = "Local\\IRSDKMemMapFileName";
            /// <summary>
            /// Byte widths of the name and unit fields and of the description field in each
            /// variable header entry. GetVarHeaders reads exactly this many bytes per field and
            /// trims trailing zero bytes.
            /// </summary>
            public const int MaxString = 32;
            public const int MaxDesc = 64;
            public const int MaxVars = 4096;
            /// <summary>
            /// Sizes the marshalled varBuf array in iRSDKHeader; the header's numBuf value says how
            /// many of these entries are live.
            /// </summary>
            public const int MaxBufs = 4;
            /// <summary>
            /// status bits
            /// </summary>
            public const int StatusConnected = 1;

        }

        /// <summary>
        /// Bit flags cast from the EngineWarnings integer in ProcessData. Only PitSpeedLimiter and
        /// WaterTempWarning are tested there, driving the pit-limiter and overheating LEDs.
        /// </summary>
        [Flags]
        private enum EngineWarnings : uint
        {
            None = 0,
            WaterTempWarning = 0x1,
            FuelPressureWarning = 0x2,
            OilPressureWarning = 0x4,
            EngineStalled = 0x8,
            PitSpeedLimiter = 0x10,
            RevLimiterActive = 0x20,
        };

        /// <summary>
        /// Bit flags cast from the SessionFlags integer in ProcessData. Yellow, yellowWaving, blue,
        /// red, black or disqualify, green, white and checkered are mapped onto FIA flag entries.
        /// The value goes through UInt32 first, so bit 31 (startGo) keeps its place.
        /// </summary>
        [Flags]
        private enum SessionFlags : uint
        {
            // ReSharper disable InconsistentNaming
            // global session flags
            checkered = 0x00000001,
            white = 0x00000002,
            green = 0x00000004,
            yellow = 0x00000008,
            red = 0x00000010,
            blue = 0x00000020,
            debris = 0x00000040,
            crossed = 0x00000080,
            yellowWaving = 0x00000100,
            oneLapToGreen = 0x00000200,
            greenHeld = 0x00000400,
            tenToGo = 0x00000800,
            fiveToGo = 0x00001000,
            randomWaving = 0x00002000,
            caution = 0x00004000,
            cautionWaving = 0x00008000,

            // drivers black flags
            black = 0x00010000,
            disqualify = 0x00020000,
            servicible = 0x00040000,     // car is allowed service (not a flag). We don't use this flag.
            furled = 0x00080000,
            repair = 0x00100000,

            // start lights
            startHidden = 0x10000000,
            startReady = 0x20000000,
            startSet = 0x40000000,
            startGo = 0x80000000,

            // ReSharper restore InconsistentNaming
        };

        /// <summary>
        /// Values count up from Clear = 0 in declaration order, so Windshield is 1, Fuel 2 and
        /// FastRepair 8.
        /// </summary>
        private enum PitCommandMode  // pit command modes
        {
            Clear = 0,  // Clear all pit checkboxes
            Windshield,  // Clean the winshield, using one tear off
            Fuel,  // Add fuel
            LeftFront,  // Change the left front tire
            RightFront,  // Change the right front tire
            LeftRear,  // Change the left rear tire
            RightRear,  // Change the right rear tire
            ClearTires,  // Clear all tire checkboxes
            FastRepair  // Fast repair
        };

        /// <summary>
        /// One bit per service item, and several can be set together; for example 0x0011 is a
        /// front-left tyre change plus fuelling.
        /// </summary>
        [Flags]
        private enum PitServiceFlags : uint
        {
            // Bitfields for pit service status flags
            FL_TireChange           = 0x0001, // Pit crew will change the front left tire
            FR_TireChange           = 0x0002, 
            RL_TireChange           = 0x0004, 
            RR_TireChange           = 0x0008, 
            FuelFill                = 0x0010, // Pit crew is fueling
            WindshieldTearoff       = 0x0020, // Pit crew is cleaning the winshield, using one tear off
            FastRepair              = 0x0040, // Pit crew is doing a fast repair
        };

        /// <summary>
        /// ProcessData casts each CarIdxTrackSurface integer to this enum. NotInWorld (-1) makes
        /// the per-car loop skip the car, InPitStall (1) selects the pit box state, and a change to
        /// OffTrack (0) can invalidate the lap. The later values follow on from -1: OffTrack 0,
        /// InPitStall 1, AproachingPits 2, OnTrack 3.
        /// </summary>
        private enum TrackLocation
        {
            NotInWorld = -1, // The API returns this value when telemetry do not contain a car position info
            OffTrack,
            InPitStall,
            AproachingPits,
            OnTrack
        };

        /// <summary>
        /// Declaration order matters because ProcessData compares states with &lt; and &gt;. Warmup
        /// and ParadeLaps count as before Racing, and Checkered and CoolDown count as after it.
        /// Invalid (0) sends the constructor loop back through Startup and Reset.
        /// </summary>
        private enum SessionState
        {
            Invalid, 			// when not connected to a session
            GetInCar,			// when user is choosing what car to drive in this session
            Warmup,
            ParadeLaps,			// pace laps
            Racing,				// racing, could be any length of time
            Checkered,			// checkered flag or equivalent, but may not be the end of the session
            CoolDown			// cool-down period after ending the session
        };



        // Copy of one var header entry
        struct VarHeader
        {
            /// <summary>
            /// Marshal.SizeOf of this struct gives the stride between header entries. The first 16
            /// bytes are three ints and one pad int, followed by 32, 64 and 32 single-byte text
            /// fields, for 144 bytes in total. These positions match the offsets 16, 48 and 112
            /// that GetVarHeaders uses for name, description and unit.
            /// </summary>
            public int type;	// irsdk_VarType
            public int offset;	// Offset fron the start of a buffer row
            public int count;	// Number of entries (array)
            /// <summary>
            /// Fills the fourth int slot so the name field starts at byte 16 of the entry.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public int[] pad;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Defines.MaxString)]
            public string name;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Defines.MaxDesc)]
            public string desc;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Defines.MaxString)]
            public string unit;	// Units, e.g. "kg", "s", "l", etc.
        }

        // Copy of one var buffer info
        struct VarBuf
        {
            /// <summary>
            /// Each entry is 16 bytes: two ints plus two pad ints. CVarBuf reads the tick count at
            /// +0 and the row offset at +4 of entry i, which sits at 48 + i * 16 from the start of
            /// the map.
            /// </summary>
            public int tickCount;		// Used to detect changes in data
            public int bufOffset;	// offset from the start of the buffer
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public int[] pad;	// (16 byte align)
        }

        /// <summary>
        /// Type tag stored in ValObject. The numbers mirror CVarHeader.VarType, with irString in
        /// the place of irChar, because a char array is handed on as a decoded string.
        /// </summary>
        private enum irVarType
        {
            irString = 0,
            irBool = 1,
            irInt = 2,
            irBitField = 3,
            irFloat = 4,
            irDouble = 5,
        };

        // Memory mapped iRacing API header
        struct iRSDKHeader
        {
            /// <summary>
            /// Field order fixes the byte offsets that CiRSDKHeader reads one int at a time: ver 0,
            /// status 4, tickRate 8, sessionInfoUpdate 12, sessionInfoLen 16, sessionInfoOffset 20,
            /// numVars 24, varHeaderOffset 28, numBuf 32, bufLen 36. Two pad ints follow, up to
            /// byte 48, where the varBuf array begins.
            /// </summary>
            public int ver;                // this api header version, see irsdk_VER 
            public int status;             // bitfield using irsdk_StatusField
            public int tickRate;           // ticks per second (60 or 360 etc)
            // session information, updated periodically
            public int sessionInfoUpdate;  // Incremented when session info changes
            public int sessionInfoLen;     // Length in bytes of session info string
            public int sessionInfoOffset;  // Session info, encoded in YAML format
            // State data, output at tickRate
            public int numVars;            // length of arrays pointed to by varHeaderOffset and varBufOffset
            public int varHeaderOffset;    // offset to irsdk_varHeader[numVars] array, Describes the variables received in varBuf
            /// <summary>
            /// Only this many of the MaxBufs entries are scanned by CVarBuf when it looks for the
            /// newest row.
            /// </summary>
            public int numBuf;             // <= MaxBufs
            public int bufLen;             // length in bytes for one line
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public int[] pad1;          // (16 byte align)
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = Defines.MaxBufs)]
            public VarBuf[] varBuf;// buffers of data being written to
        }

        /// <summary>
        /// ProcessData treats Off (0) and Clear (1) as no neighbour. It folds twoCarsLeft and
        /// twoCarsRight into the single left or right LED, and lights both LEDs for LeftRight.
        /// </summary>
        enum irsdk_CarLeftRight
        {
            Off,
            Clear,
            Left,
            Right,
            LeftRight,
            twoCarsLeft,
            twoCarsRight,
        };

        //replay_mfile
        private class Replay_MMF
        {
	        /// <summary>
	        /// Replays a recording by copying one stored frame at a time into a writable map under
	        /// the live map's name. isOpen gates Open's follow-up steps and UpdateMMF. It turns
	        /// false on a bad file header, on any read or mapping error, and when the end of
	        /// VarBuffer.bin is reached.
	        /// </summary>
	        public bool isOpen = false;
	        /// <summary>
	        /// DateTime ticks at which the last frame was written. UpdateMMF measures from it to
	        /// hold the replay at ReplayFPS frames per second.
	        /// </summary>
	        private long LastTicks = 0;
            private int ReplayFPS;
	
	        private string BinFileName;
	        /// <summary>
	        /// Byte position in VarBuffer.bin of the next frame record. Each fully written frame
	        /// moves it past exactly one record.
	        /// </summary>
	        private long BinPos = 0;
	
	        private String smName = Defines.MemMapFileName;
	        /// <summary>
	        /// Map capacity taken from the first eight bytes of VarBuffer.bin. It sizes the map and
	        /// bounds where a frame's row may be written.
	        /// </summary>
	        private long smSize = 0;
	        private MemoryMappedFile mmf = null;
	        private MemoryMappedViewAccessor accessor = null;
	        private MemoryMappedViewStream ViewStr = null;
	        /// <summary>
	        /// VarBuffer.bin starts with an 8-byte capacity and a 4-byte frame rate, as
	        /// mmf_Safe_Var_Buffer writes them, so the first record begins at byte 12. A positive
	        /// StartAtOffset jumps to another record boundary, such as a value logged in
	        /// Offset.txt; 0 starts right after the 12-byte header. Folder must end with a path
	        /// separator, because the file names are appended to it directly.
	        /// </summary>
	        public void Open(string Folder, int StartAtOffset = 0){
		        string varfilepath = Folder + "VarBuffer.bin";

                try
                {
                    using (FileStream file = File.Open(varfilepath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        byte[] buffer = new byte[8];
                        file.Position = 0;
                        int read = file.Read(buffer, 0, buffer.Length);
                        smSize = System.BitConverter.ToInt64(buffer, 0);

                        buffer = new byte[4];
                        read = file.Read(buffer, 0, buffer.Length);
                        ReplayFPS = System.BitConverter.ToInt32(buffer, 0);

                        if (StartAtOffset > 0)
                        {
                            BinPos = StartAtOffset;
                        }
                        else
                        {
                            BinPos = file.Position;
                        }
                    }
                    // A zero or negative capacity means there is nothing to map, so no map is
                    // created, BinPos is cleared and the replay stays closed.
                    if (smSize <= 0)
                    {
                        BinPos = 0;
                        this.isOpen = false;
                        return;
                    }
                    // CreateOrOpen uses the live mapping name. If a map with that name already
                    // exists it is opened rather than created, and the recorded frames are written
                    // into it.
                    mmf = MemoryMappedFile.CreateOrOpen(smName, smSize, MemoryMappedFileAccess.ReadWrite);
                    accessor = mmf.CreateViewAccessor();
                    ViewStr = mmf.CreateViewStream();

                    BinFileName = varfilepath;
                    // isOpen must be true before initialize_VarBuffer runs, because that method
                    // returns at once otherwise. UpdateMMF(true) then writes the first frame
                    // immediately instead of waiting for the frame interval.
                    this.isOpen = true;
		        
                    initialize_VarBuffer(Folder);

                    UpdateMMF(true);
                }
                catch
                {
                    // Any file or mapping error leaves the replay closed, and later UpdateMMF
                    // calls return without doing anything.
                    this.isOpen = false;
                }
        }
	        /// <summary>
	        /// Marks the replay closed before disposing the stream, accessor and map, so an
	        /// UpdateMMF call after this returns at its isOpen check instead of touching disposed
	        /// objects.
	        /// </summary>
	        public void CloseMMF(){
		        this.isOpen = false;
		        ViewStr.Dispose();

		        accessor.Dispose();
                mmf.Dispose();
	        }
	        /// <summary>
	        /// VarHeader.bin holds a 4-byte map offset followed by the raw variable header block.
	        /// The block is written back at that offset, so GetVarHeaders later finds the same
	        /// entries the recorded session had. Read errors are swallowed, and the map then keeps
	        /// whatever header bytes it already held.
	        /// </summary>
	        private void initialize_VarBuffer(string Folder){
		  if(!this.isOpen)
			  return;

		        string varfilepath = Folder + "VarHeader.bin";

                try {
			        using(FileStream file = File.Open(varfilepath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)){
				        byte[] buffer = new byte[4];
				        file.Position = 0;
				        int read = file.Read(buffer, 0, buffer.Length);

                        int varHeaderOffset = System.BitConverter.ToInt32(buffer, 0);
				
				        // Everything after the first four bytes is header data, so the buffer
				        // takes the file length minus the four bytes already read.
				        buffer = new byte[file.Length - file.Position];
				        long readlen = (long)file.Read(buffer, 0, buffer.Length) + 4;

                        long EndVarHeaderOffset = file.Length;

                        accessor.WriteArray(varHeaderOffset, buffer, 0, buffer.Length);
                    }
                }
                catch {
                }
        }
	
	        /// <summary>
	        /// Each record is laid out as: int header length, header bytes, int row offset, int row
	        /// length, row bytes. The header bytes go to offset 0 and the row to its recorded
	        /// offset. Together they recreate the frame's header and newest row, which the normal
	        /// reader then picks up.
	        /// </summary>
	        public void UpdateMMF(bool ignoreTicks = false)
		    {
		
		        if(!this.isOpen)
			        return;

                if (!ignoreTicks)
		        {
		            // Frame pacing. At 20 FPS the minimum gap is 10,000,000 / 20 = 500,000 ticks,
		            // which is 50 ms, and calls that arrive sooner return without reading.
		            if(System.DateTime.Now.Ticks - LastTicks < TimeSpan.TicksPerSecond / ReplayFPS)
			            return;
		        }
		
		        try{
			        using(FileStream file = File.Open(BinFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)){
				        byte[] buffer = new byte[4];
				        file.Position = BinPos;

				        int read = file.Read(buffer, 0, buffer.Length);
				        int DataCapasity = System.BitConverter.ToInt32(buffer, 0);

				        byte[] dataBuffer = new byte[DataCapasity];
                        read = file.Read(dataBuffer, 0, dataBuffer.Length);
				        // A short read means the record is incomplete. Nothing is written and
				        // BinPos stays where it was, so the same record is tried again on the next
				        // call.
				        if(read != DataCapasity)
					        return;

				        read = file.Read(buffer, 0, buffer.Length);
				        int EntryOffset = System.BitConverter.ToInt32(buffer, 0);

				        read = file.Read(buffer, 0, buffer.Length);
				        int EntrySize = System.BitConverter.ToInt32(buffer, 0);
                        byte[] entryBuffer = new byte[EntrySize];
				        read = file.Read(entryBuffer, 0, entryBuffer.Length);
				        if(read != EntrySize)
					        return;
				
				        // The row must start after the copied header block and end inside the map.
				        // With a 112-byte header block, a row offset of 100 is refused, and so is
				        // a row whose end passes smSize.
				        if((EntryOffset < DataCapasity) || (EntryOffset + EntrySize > smSize)){
					        return;
				        }

				        accessor.WriteArray(0, dataBuffer, 0, dataBuffer.Length);
				        accessor.WriteArray(EntryOffset, entryBuffer, 0, entryBuffer.Length);

				        // Only a frame that was fully written advances BinPos and the pacing
				        // clock.
				        BinPos = file.Position;
				        LastTicks = System.DateTime.Now.Ticks;

                        // Reaching the end of the file ends the replay; there is no loop back to
                        // the first record.
                        if (BinPos >= file.Length)
                        {
                            CloseMMF();
			            }
                    }
                }
        		catch{
			        // Any error while reading or writing a frame also ends the replay.
			        CloseMMF();
		        }
	        }
        }

        /// <summary>
        /// CVarHeader handles all higher level stuff for one variable in the file mapping
        /// It handles mapping to the variable, as well as caching all variable data for
        /// future access.  It also does type verification.
        /// </summary>
        class CVarHeader
        {
            /// <summary>
            /// The numbering follows the raw type field of a header entry, so the int read by
            /// GetVarHeaders casts straight to this enum.
            /// </summary>
            public enum VarType { irChar = 0, irBool, irInt, irBitField, irFloat, irDouble };  // irsdk_VarType

            private VarType type; // variable type (irsdk_VarType)
            private int offset;                 // offset from start of buffer row
            private int count;                  // number of entrys (array) so length in bytes would be irsdk_VarTypeBytes[type] * count
            private String name;				// name of the variable
            private String desc;				// desc of the variable
            private String unit;				// unit of the variable, e.g. "kg", "s", "l", etc.

            /// <summary>
            /// Stores one entry as read from the map. The type number is cast without checking, so
            /// an unknown number becomes an unnamed enum value whose Bytes is 0.
            /// </summary>
            public CVarHeader(int type, int offset, int count, String name, String desc, String unit)
            {
                this.type = (VarType)type;
                this.offset = offset;
                this.count = count;
                this.name = name;
                this.desc = desc;
                this.unit = unit;
            }

            /// <summary>
            /// Gets the type.
            /// </summary>
            /// <returns>The type.</returns>
            public VarType Type
            {
                get
                {
                    return type;
                }
            }

            /// <summary>
            /// Gets the offset.
            /// </summary>
            /// <returns>The offset.</returns>
            public int Offset
            {
                get
                {
                    return offset;
                }
            }

            /// <summary>
            /// Gets the count.
            /// </summary>
            /// <returns>The count.</returns>
            public int Count
            {
                get
                {
                    return count;
                }
            }

            /// <summary>
            /// Gets the name.
            /// </summary>
            /// <returns>The name.</returns>
            public String Name
            {
                get
                {
                    return name;
                }
            }

            /// <summary>
            /// Gets the desc.
            /// </summary>
            /// <returns>The desc.</returns>
            public String Desc
            {
                get
                {
                    return desc;
                }
            }

            /// <summary>
            /// Gets the unit.
            /// </summary>
            /// <returns>The unit.</returns>
            public String Unit
            {
                get
                {
                    return unit;
                }
            }

            /// <summary>
            /// Element size per type: 1 byte for char and bool, 4 for int, bitfield and float, 8
            /// for double, and 0 for any other value.
            /// </summary>
            public int Bytes
            {
                get
                {
                    if (type == VarType.irChar || type == VarType.irBool) return 1;
                    if (type == VarType.irInt || type == VarType.irBitField || type == VarType.irFloat) return 4;
                    if (type == VarType.irDouble) return 8;
                
                    return 0;
                }
            }

            /// <summary>
            /// Total bytes the variable occupies in a row; for example, a float array of 64 entries
            /// is 4 * 64 = 256 bytes.
            /// </summary>
            public int Length
            {
                get
                {
                    return Bytes*Count;
                }
            }
        }




        /// <summary>
        /// CVarBuf manages identifying and caching the latest buffer
        /// </summary>
        class CVarBuf
        {
            public const int VarHeaderOffset = 56;
            public const int VarTickCountOffset = 0;
            public const int VarBufOffsetOffset = 4;

            public int VarHeaderSize = 144;
            /// <summary>
            /// Start of the varBuf array inside the header, after ten ints and two pad ints. The
            /// stride VarBufSize is replaced in the constructor by the marshalled size of VarBuf,
            /// which is 16 bytes.
            /// </summary>
            public int VarBufOffset = 48;
            public int VarBufSize = 32;
		
            MemoryMappedViewAccessor FileMapView = null;
            CiRSDKHeader Header = null;

            /// <summary>
            /// Keeps the owning CiRSDKHeader because the number of buffers to scan is read live
            /// from it on every access.
            /// </summary>
            public CVarBuf(MemoryMappedViewAccessor mapView, CiRSDKHeader header)
            {
                FileMapView = mapView;
                Header = header;
            
                VarHeaderSize = Marshal.SizeOf(typeof(VarHeader));
                VarBufSize = Marshal.SizeOf(typeof(VarBuf));
            }

	        //TickCount
            /// <summary>
            /// Returns the highest tick count of all buffers
            /// </summary>
            /// <returns></returns>
	        public int LatestTicks{
		        // Reads the tick count of each live buffer and returns the largest; for example,
		        // counts 100, 103 and 101 give 103. ProcessData compares this number with the one
		        // from its previous full pass to tell whether a new row has been published.
		        get{
		            //Have to check all buffers to see which one is the latest
                    int nBuffers = Header.BufferCount;
                    int[] TickCounts = new int[Header.BufferCount];
                    for (int i = 0; i < nBuffers; i++) TickCounts[i] = FileMapView.ReadInt32(VarBufOffset + i * VarBufSize);

                    int maxTickCount = TickCounts[0];
                    for (int i = 0; i < nBuffers; i++)
                    {
                        if (maxTickCount < TickCounts[i])
                        {
                            maxTickCount = TickCounts[i];
                        }
                    }

                    // call it a day
                    return maxTickCount;
            }
	        }

	        //Buffer
            public int OffsetLatest{
                // Same scan as LatestTicks, but it keeps the index of the largest count and
                // returns that entry's row offset. With counts 100, 103 and 101 the index is 1, so
                // the offset is read at 48 + 1 * 16 + 4 = 68. On a tie the earlier buffer wins,
                // because the comparison is strict.
                get
                {
                    //Have to check all buffers to see which one is the latest
                    int nBuffers = Header.BufferCount;
                    int[] TickCounts = new int[Header.BufferCount];
                    for (int i = 0; i < nBuffers; i++) TickCounts[i] = FileMapView.ReadInt32(VarBufOffset + i * VarBufSize);

                    int maxTickCount = TickCounts[0];
                    int maxBufOffset = 0;
                    for (int i = 0; i < nBuffers; i++)
                    {
                        if (maxTickCount < TickCounts[i])
                        {
                            maxTickCount = TickCounts[i];
                            maxBufOffset = i;
                        }
                    }
                
                    // call it a day
                    return FileMapView.ReadInt32(VarBufOffset + ((maxBufOffset * VarBufSize) + 4));
                }
            }
	
	        public byte[] Read_LatestBufferBytes(){
		        byte[] mem = new byte[0];
		        FileMapView.ReadArray(OffsetLatest, mem, 0, mem.Length);
		        return mem;
	        }
        }
        /// <summary>
        /// CiRSDKHeader class for reading header data from the engine.
        /// 
        /// This class facilitates all the reading and retrieving of data from iRSDK. 
        /// part of the intermediate layer that reads directly from the engine
        /// </summary>
        class CiRSDKHeader
        {
            /// <summary>
            /// Byte offsets of the header's leading ints, in the same order as the fields of
            /// iRSDKHeader.
            /// </summary>
            public const int HVerOffset = 0;
            public const int HStatusOffset = 4;
            public const int HTickRateOffset = 8;
            public const int HSesInfoUpdateOffset = 12;
            public const int HSesInfoLenOffset = 16;
            public const int HSesInfoOffsetOffset = 20;
            public const int HNumVarsOffset = 24;
            public const int HVarHeaderOffsetOffset = 28;
            public const int HNumBufOffset = 32;
            public const int HBufLenOffset = 36;


            MemoryMappedViewAccessor FileMapView = null;
            CVarBuf buffer;

            /// <summary>
            /// Every property reads the map afresh instead of caching. Values such as Status or
            /// SessionInfoUpdate therefore show the producer's latest write at the moment of the
            /// call.
            /// </summary>
            public CiRSDKHeader(MemoryMappedViewAccessor mapView)
            {
                FileMapView = mapView;
                buffer = new CVarBuf(mapView, this);
            }

            public int Version
            {
                get { return FileMapView.ReadInt32(HVerOffset); }
            }
            public int Status
            {
                get { return FileMapView.ReadInt32(HStatusOffset); }
            }
            public int TickRate
            {
                get { return FileMapView.ReadInt32(HTickRateOffset); }
            }
            public int SessionInfoUpdate
            {
                get { return FileMapView.ReadInt32(HSesInfoUpdateOffset); }
            }
            public int SessionInfoLength
            {
                get { return FileMapView.ReadInt32(HSesInfoLenOffset); }
            }
            public int SessionInfoOffset
            {
                get { return FileMapView.ReadInt32(HSesInfoOffsetOffset); }
            }
            public int VarCount
            {
                get { return FileMapView.ReadInt32(HNumVarsOffset); }
            }
            public int VarHeaderOffset
            {
                get { return FileMapView.ReadInt32(HVarHeaderOffsetOffset); }
            }
            public int BufferCount
            {
                get { return FileMapView.ReadInt32(HNumBufOffset); }
            }
            public int BufferLength
            {
                get { return FileMapView.ReadInt32(HBufLenOffset); }
            }
            /// <summary>
            /// Re-scans the buffers on every access. Each GetData call therefore resolves the
            /// newest row on its own, and reads made at different moments in one ProcessData pass
            /// can come from different rows.
            /// </summary>
            public int Buffer
            {
                get { return buffer.OffsetLatest; }
            }

            /// <summary>
            /// Newest tick count. ProcessData uses it as its change counter and to space recorded
            /// snapshots.
            /// </summary>
            public int GetLatestTicks
            {
                get { return buffer.LatestTicks; }
            }

        }



        /// <summary>
        /// One SectorNum and the lap fraction where that sector starts, collected from
        /// SplitTimeInfo and then copied into the Sectors array by number.
        /// </summary>
        struct sector
        {
            public int SectorNum;
            public Double SectorStartPct;
        }
        /// <summary>
        /// Parsed YAML value. Val is a double when the text parses as a number and the raw string
        /// otherwise. Unit is set only when a trailing word followed a number. A missing key yields
        /// the default, with Val null.
        /// </summary>
        public struct InfoObj
        {
            public Object Val;
            public Object Unit;
        }
        /// <summary>
        /// WeekendInfo split three ways: WeekendOptions, TelemetryOptions, and every other
        /// WeekendInfo key, each dictionary keyed by the YAML key name.
        /// </summary>
        public class iR_Weekend_Info
        {
            public Dictionary<string, InfoObj> Info_Dict = new Dictionary<string, InfoObj>();
            public Dictionary<string, InfoObj> Options_Dict = new Dictionary<string, InfoObj>();
            public Dictionary<string, InfoObj> Telem_Options_Dict = new Dictionary<string, InfoObj>();
        }
        /// <summary>
        /// One parsed session entry: scalar keys, fastest-lap keys, and result rows keyed by
        /// CarIdx. Participants keyed by CarIdx are added later by the DriverInfo branch of
        /// Update_WeekendInfo.
        /// </summary>
        class iR_Curr_Session_Info
        {
            public Dictionary<string, InfoObj> Info_Dict = new Dictionary<string, InfoObj>();
            public Dictionary<string, InfoObj> ResultsFastestLap_Dict = new Dictionary<string, InfoObj>();
            public Dictionary<int, Results_Position_Data> resultsPositions_Dict = new Dictionary<int, Results_Position_Data>();
            public Dictionary<int, Participant_Data> participants_Dict = new Dictionary<int, Participant_Data>();
        }



        /// <summary>
        /// Player car figures read from DriverInfo. ProcessData uses the redline, shift-light and
        /// gear values for the RPM display and the fuel density for unit conversion. The -1
        /// defaults mean the index has not been read yet.
        /// </summary>
        class Player_CarInfo
        {
            public int DriverCarIdx =-1;
            public int DriverUserID =-1;
            public double DriverCarIdleRPM;
            public double DriverCarSLFirstRPM;
            public double DriverCarSLLastRPM;
            public double DriverCarSLShiftRPM;
            public double DriverCarRedLine;
            public double DriverCarSLBlinkRPM;
            public int DriverIncidentCount;
            public int DriverCarGearNumForward;

            public double DriverCarFuelKgPerLtr;
            public double DriverCarFuelMaxLtr;
            public double DriverCarMaxFuelPct;
        }
        /// <summary>
        /// One Drivers entry. The ids default to -1, so an entry that lacks CarIdx is stored under
        /// key -1.
        /// </summary>
        class Participant_Data
        {
            public int CarIdx = -1;
            public string UserName;
            public string AbbrevName;
            public int UserID = -1;
            public int TeamID = -1;
            public string TeamName;
            public string CarNumber;
            public int CarClassID = -1;
            public int CarID = -1;

            public bool CarIsPaceCar;
            public bool CarIsAI;

            public string CarScreenName;
            public string CarScreenNameShort;
            public string CarClassShortName;

            public bool IsSpectator;
            public int IRating;
        }
        /// <summary>
        /// Per-car lap tracking kept between passes. Lap is the last lap number seen, and
        /// LapsProcessed is the last lap confirmed from results or the lap-time array. LapStartET
        /// is the estimated session time at which the current lap began. Finished stops further lap
        /// handling for the car.
        /// </summary>
        class Calculated_Data
        {
            public int Lap = 0;
            public int LapsProcessed = 0;
            public int Sector = 1;
            public double LapStartET = 0;
            public double Last_LapStartET = 0;
            public bool Finished = false;

            public double lapTimeChangedAt = 0d;
            public float lastLapTimeFromArray = 0f;
        }
        /// <summary>
        /// One ResultsPositions row. Fields the row omits keep these defaults, and a ReasonOutId
        /// other than 0 makes GetFinishedState mark the car as finished.
        /// </summary>
        class Results_Position_Data
        {
            public int CarIdx = -1;
            public int Position = 0;
            public int ClassPosition = 0;
            public int Lap = 0;
            public double Time = 0;
            public int FastestLap = 0;
            public double FastestTime = 0;
            public double LastTime = 0;
            public int LapsLed = 0;
            public int LapsComplete = 0;
            public int JokerLapsComplete = 0;
            public double LapsDriven = 0;
            public int Incidents = 0;
            public int ReasonOutId;
            public string ReasonOutStr;
        }

        /// <summary>
        /// AllCarsDictionary value. The static driver data is replaced on each YAML parse, while
        /// the calculated lap state survives until Reset clears the dictionary.
        /// </summary>
        class OtherCar_New
        {
            public Participant_Data staticData = new Participant_Data();
            public Calculated_Data CalculatedData = new Calculated_Data();
        }

        /// <summary>
        /// Snapshot of one watched variable, used by CheckLastValDict to detect changes. data holds
        /// a boxed scalar, a string or an array, depending on type and count.
        /// </summary>
        class ValObject
        {
            public irVarType type;
            public int count;
            public object data;
            public string unit;
        }

        /// <summary>
        /// Last accepted position sample for one car. ProcessData compares each new sample with it
        /// to estimate speed and to notice track-surface changes. inValid carries the current lap's
        /// validity until the next lap starts.
        /// </summary>
        class testCarData
        {
            public int lap;
            public int lapCompleted;
            public float lapDistPct;
            public TrackLocation trackLocation;
            public bool onPitRoad;
            public bool inValid;
            public double elapsedTime;
        }

        /// <summary>
        /// Chosen when the session info is read: a Race session gives RacePos, a non-zero
        /// laps-to-average count gives LapsToAvg, and anything else gives Best_Lap. Positions are
        /// recomputed qualifying-style for Best_Lap and race-style for RacePos; LapsToAvg triggers
        /// neither.
        /// </summary>
        private enum scoringType
        {
            Best_Lap,
            LapsToAvg,
            RacePos
        }


        /// <summary>
        /// Keyed by CarIdx. Pace cars are never added, and entries live until Reset clears the
        /// dictionary.
        /// </summary>
        private Dictionary<int,OtherCar_New> AllCarsDictionary = new Dictionary<int,OtherCar_New>();
        /// <summary>
        /// Rebuilt in each pass from finished cars and, before the start, from qualifying
        /// positions, then passed to UpdatePositionsRaceStyle. It stays null when no car qualifies.
        /// </summary>
        private Dictionary<int, int> absolutPosDict = null;
        /// <summary>
        /// Final positions from the previous session when that session is named QUALIFY, used as
        /// the grid order until Racing begins. Reset clears it, and so does a switch to non-race
        /// scoring.
        /// </summary>
        private Dictionary<int, int> qualyAbsolutPosDict = null;
        /// <summary>
        /// valNamesDict, filled in the constructor, maps each watched key to its telemetry variable
        /// name. lastValDict keeps the last value published for each key, so CheckLastValDict
        /// raises change events only on real changes.
        /// </summary>
        private Dictionary<KeyShort, ValObject> lastValDict = new Dictionary<KeyShort, ValObject>();
        private Dictionary<KeyShort, String> valNamesDict = new Dictionary<KeyShort, string>();

        /// <summary>
        /// Hybrid energy figures. K_Max is derived as energy used divided by the fraction deployed,
        /// and it keeps its last value on passes where it cannot be derived.
        /// </summary>
        private double K_used = 0d;
        private double K_percent = 0d;
        private double K_Max = 0d;

        private double
        E_LapUsed_Percent = 0,
        E_LapLeft_Percent = 0,
        E_LapUsed = 0,
        E_LapLeft = 0,
        Kers = 0;

        /// <summary>
        /// Holds the Header.GetLatestTicks value from the end of the last full pass, or -1 before
        /// any. When the current value equals it, ProcessData stops before the per-tick work.
        /// </summary>
        private int oldOffsetLatest = -1;
        private SessionState oldSessionState = SessionState.Invalid;
        private bool Push2Pass_Active = false;
        private int Push2Pass_Count = 0;

        private long capacity = -1;
        private long offset = -1;

        /// <summary>
        /// True from Reset until the next completed session block in ProcessData. While it is true,
        /// further Reset calls do nothing, so several reasons to reset in one pass clear state only
        /// once.
        /// </summary>
        private bool isReset = false;
        /// <summary>
        /// Set by ProcessData after a full per-tick pass. The constructor loop then marks the
        /// connection as Connected, raises OnSimDataUpdated and clears the flag.
        /// </summary>
        private bool refreshLCD = false;

        //data
        private String CarName;
        private String CarClass;
        private String TrackName;
        private String Session;

        private int TrackID = 0;
        /// <summary>
        /// Track length in metres: the YAML TrackLength in km times 1000. It is used for sector
        /// distances and speed estimates.
        /// </summary>
        private double TrackSize = 0d;

        private bool Unlimited_Time = false;
        private bool Unlimited_Laps = false;
        /// <summary>
        /// Lap limit of the current session; it is 0 when Unlimited_Laps is set.
        /// </summary>
        private int lapsTotal = 0;

        /// <summary>
        /// Shift point derived from the shift-light values when the session block runs.
        /// </summary>
        private double OSP_RPM;

        /// <summary>
        /// Player's car index from PlayerCarIdx; it indexes every per-car array in ProcessData.
        /// </summary>
        private int MyCar_idx = 0;
        private int Player_IncidentCount = 0;
        /// <summary>
        /// Incident limit from WeekendOptions, with -1 standing for 'unlimited'; it shapes the
        /// 'count/limit' text.
        /// </summary>
        private int incidentLimit = -1;
        private int strengthOfField = 0;

        private int CarID = 0;
        private int CarClassID = 0;

        private Sim_ID simID = Sim_ID.iRace;

        InfoObj OBj;
        scoringType ScoringType = scoringType.Best_Lap;

        int N_LapsToAvg = 0;
        int SessionNum;
        int SessionUniqueID;
        int oldSessionNum;
        /// <summary>
        /// SessionID and SubSessionID start at -1, so the first IDs parsed normally differ from
        /// them and trigger a Reset and a new recording folder.
        /// </summary>
        int SessionID = -1;
        int SubSessionID = -1;

        bool Finished = false;
        /// <summary>
        /// Session time now and one pass ago. UpdateDelta is their difference, and half of it is
        /// subtracted when dating a lap start, which places the line crossing midway between two
        /// samples.
        /// </summary>
        double oldElapsed = 0d;
        double TimeLeft = 0d;
        double Elapsedtime = 0d;
        double UpdateDelta = 0d;
        double RaceStartET = 0d;

        /// <summary>
        /// One slot per car index, 64 in all. ProcessData indexes it by the car index taken from
        /// the per-car arrays.
        /// </summary>
        testCarData[] lastValidCarData = new testCarData[64];
        int UpdateNum = 0;

        /// <summary>
        /// YAML update counter seen last; -1 forces the next pass to parse the session block.
        /// </summary>
        int last_SessInfo_Update = -1;
        int Last_State;

        //replay_control
        private Replay_MMF ReplayMMF = null;
        /// <summary>
        /// When true, the constructor feeds the map from Replay_MMF, and Update_WeekendInfo reads
        /// each YAML update from ReplayFolder instead of the map.
        /// </summary>
        private bool ReplayMode;

        // recording section
        private bool Recording;
        /// <summary>
        /// Target recording rate in frames per second. It is lowered to the tick rate when that is
        /// smaller, and it is written into the VarBuffer.bin header.
        /// </summary>
        private int FPS = 20;
        /// <summary>
        /// Ticks per recorded frame, derived from the tick rate and FPS before the first snapshot.
        /// </summary>
        private int RecTickRatio = 1;
        private String RecordMainFolder = "";
        private String RecordFolder = "";
        private String ReplayFolder = "";
        /// <summary>
        /// Start position inside VarBuffer.bin handed to Replay_MMF.Open.
        /// </summary>
        private int ReplayOffset = 0;
        /// <summary>
        /// Once-per-folder flags. The first covers VarHeader.bin and the VarBuffer.bin file header;
        /// the second covers the Offset.txt lines of the current session number.
        /// </summary>
        private bool isWrittenRecHeader = false, isWrittenSessionNumOffset = false;
        /// <summary>
        /// Tick count at the last recorded snapshot; recording waits until the tick count has moved
        /// more than RecTickRatio past it.
        /// </summary>
        private int RecordTicks = 0;
        private String datestring;
        private FileIniDataParser parser;

        //consts - offsets in bytes
        const int
          VarOffsetOffset = 4,
          VarCountOffset = 8,
          VarNameOffset = 16,
          VarDescOffset = 48,
          VarUnitOffset = 112;

        /// <summary>
        /// Stride between variable header entries; the constructor sets 144 and Startup replaces it
        /// with the marshalled VarHeader size, also 144. Inside one entry the constants above place
        /// type at 0, offset at 4, count at 8, and the name, description and unit texts at 16, 48
        /// and 112.
        /// </summary>
        private int VarHeaderSize = 0;
        /// <summary>
        /// Culture used for parsing YAML numbers in the result, driver and player-car fields.
        /// </summary>
        private CultureInfo CultInfo;

        // State
        private bool IsInitialized = false;

        // Memory mapped file and view, and iRacing C# API objects
        private MemoryMappedFile iRacingFile = null;
        /// <summary>
        /// View over the live map, recreated by each Startup; every telemetry and header read goes
        /// through it.
        /// </summary>
        private MemoryMappedViewAccessor FileMapView = null;
        private CiRSDKHeader Header = null;

        // Maps
        private Dictionary<string, CVarHeader> VarHeaders;

        /// <summary>
        /// Rebuilt from scratch at each Update_WeekendInfo and then filled from the YAML, so keys
        /// missing from a new update do not linger.
        /// </summary>
        iR_Weekend_Info Weekend_Info;
        Player_CarInfo PlayerCarInfo;
        iR_Curr_Session_Info Curr_Session_Info;

        private SessionState S_state = SessionState.Invalid;

        /// <summary>
        /// Start fraction of each sector, indexed by sector number, for example [0, 0.35, 0.7]. It
        /// stays empty until SplitTimeInfo is parsed.
        /// </summary>
        private double[] Sectors;

        private DateTime lastReceivedDate;

        /// <summary>
        /// Let Startup report the missing map, and the time it took to find it, at most once each.
        /// </summary>
        public bool loggedExceptionOnTryOpen = false;
        public bool loggedTimeToFindMemoryMappedFile = false;
        public DateTime timeAtExceptionLog;

        /// <summary>
        /// Cleared whenever the YAML counter changes. The session block in ProcessData keeps
        /// running on later passes until it completes once and sets the flag.
        /// </summary>
        private bool isUpdateProcessed = false;

        // Private methods
        private bool IsConnected()
        {
            // Requires a successful Startup, a header object and bit 0 of the header status word.
            // A cleared bit sends the constructor loop back to Startup.
            return (IsInitialized && Header != null && (Header.Status & Defines.StatusConnected) > 0);
        }

        public bool Startup()
        {
            IsInitialized = false;
            // The first call only records when the attempt started. Every later call finds
            // timeAtExceptionLog set and waits one second first, which throttles the reconnect
            // loop. OpenExisting throws while no map of that name exists, and that failure is
            // reported once, only after a minute has passed since the first attempt.
            bool previousTryHasThrownException = timeAtExceptionLog != DateTime.MinValue;
            if (!previousTryHasThrownException)
                timeAtExceptionLog = DateTime.Now;

            try
            {
                if (previousTryHasThrownException)
                {
                    Thread.Sleep(1000);
                }

                // The previous view and map are disposed before reopening, so repeated reconnects
                // do not keep old handles alive.
                if (FileMapView != null)
                    FileMapView.Dispose();
                if (iRacingFile != null)
                    iRacingFile.Dispose();
                FileMapView = null;
                iRacingFile = null;

                iRacingFile = MemoryMappedFile.OpenExisting(Defines.MemMapFileName);
                FileMapView = iRacingFile.CreateViewAccessor();
                // Entry stride for GetVarHeaders; the marshalled VarHeader is 144 bytes.
                VarHeaderSize = Marshal.SizeOf(typeof(VarHeader));

                // Read header and map variables
                Header = new CiRSDKHeader(FileMapView);
                // The variable map is filled before IsInitialized turns true. GetData and the
                // other readers require both the flag and a name present in VarHeaders.
                GetVarHeaders();

                IsInitialized = true;
                capacity = FileMapView.Capacity;
                offset = FileMapView.PointerOffset;
            }
            catch (Exception e)
            {
                if (!loggedExceptionOnTryOpen)
                {
                    if ((DateTime.Now - timeAtExceptionLog).TotalMinutes >= 1.0)
                    {
                        loggedExceptionOnTryOpen = true;
                        ErrorInformer.AddMessage("Didn't find shared memory file " + Defines.MemMapFileName + " | User may not have set up game yet.");
                        ErrorInformer.AddException(e);
                        DialogBoxHandler.AddToNotificationQueueError("Couldn't get data from detected game. It may not have started correctly.", 15f, false);
                    }
                }
                IsInitialized = false;
            }

            // The time-to-connect message is written once, on the first success, measured from the
            // first attempt.
            if (IsInitialized && !loggedTimeToFindMemoryMappedFile)
            {
                loggedTimeToFindMemoryMappedFile = true;
                ErrorInformer.AddMessage("Found memory mapped file for " + Defines.MemMapFileName + " after " + (DateTime.Now - timeAtExceptionLog).TotalSeconds + " seconds");
            }

            return IsInitialized;
        }

        // Read headers from memory map
        private void GetVarHeaders()
        {
            // Rebuilds the name-to-header map from the live header block. Entry i starts at
            // VarHeaderOffset + i * 144; with VarHeaderOffset 112, entry 2 starts at 400 and its
            // name at 416. Texts are decoded with the system default code page and stripped of
            // trailing zero bytes. A repeated name keeps the later entry.
            VarHeaders.Clear();

            for (int i = 0; i < Header.VarCount; i++)
            {
                int type = FileMapView.ReadInt32(((Header.VarHeaderOffset) + i*VarHeaderSize));
                int offset = FileMapView.ReadInt32(((Header.VarHeaderOffset) + i*VarHeaderSize + VarOffsetOffset));
                int count = FileMapView.ReadInt32(((Header.VarHeaderOffset) + i*VarHeaderSize + VarCountOffset));

                byte[] mem1 = new byte[Defines.MaxString];
                byte[] mem2 = new byte[Defines.MaxDesc];
                byte[] mem3 = new byte[Defines.MaxString];
                FileMapView.ReadArray(((Header.VarHeaderOffset) + i*VarHeaderSize + VarNameOffset), mem1, 0, Defines.MaxString);
                FileMapView.ReadArray(((Header.VarHeaderOffset) + i*VarHeaderSize + VarDescOffset), mem2, 0, Defines.MaxDesc);
                FileMapView.ReadArray(((Header.VarHeaderOffset) + i*VarHeaderSize + VarUnitOffset), mem3, 0, Defines.MaxString);

                String name = System.Text.Encoding.Default.GetString(mem1).TrimEnd('\0');
                String desc = System.Text.Encoding.Default.GetString(mem2).TrimEnd('\0');
                String unit = System.Text.Encoding.Default.GetString(mem3).TrimEnd('\0');

                VarHeaders[name] = new CVarHeader(type, offset, count, name, desc, unit);
            }
        }


        /// <summary>
        /// Returns the unit text from the variable header, or an empty string when the map is not
        /// ready or the name is unknown. The pressure and temperature helpers choose their
        /// conversion by it.
        /// </summary>
        private String GetDataUnit(String name)
        {
            if (IsInitialized && Header != null && VarHeaders.ContainsKey(name))
            {
                return VarHeaders[name].Unit;
            }
            return "";
        }

        /// <summary>
        /// Makes the same reads as GetData but wraps the value with its type tag, element count and
        /// unit, so CheckLastValDict can compare snapshots. A char array comes back as a string
        /// with trailing zeros removed, and a count above 1 gives an array of count elements from
        /// the newest row. It returns null when the map is not ready, when the name is unknown, or
        /// when the type is outside the known set.
        /// </summary>
        private ValObject GetDataObject(String name)
        {
            if (IsInitialized && Header != null && VarHeaders.ContainsKey(name))
            {
                ValObject retObject = new ValObject();
                retObject.unit = VarHeaders[name].Unit;
                retObject.count = VarHeaders[name].Count;

                int offset = VarHeaders[name].Offset;
                int count = VarHeaders[name].Count;

                // string
                if (VarHeaders[name].Type == CVarHeader.VarType.irChar)
                {
                    retObject.type = irVarType.irString;
                    // This is a char array
                    byte[] mem = new byte[count];
                    // Header.Buffer gives the newest row's offset, resolved again on this access,
                    // and the variable's offset inside the row is added to it.
                    FileMapView.ReadArray((Header.Buffer + offset), mem, 0, count);
                    retObject.data = System.Text.Encoding.Default.GetString(mem).TrimEnd('\0');
                    return retObject;
                }
                // bool
                if (VarHeaders[name].Type == CVarHeader.VarType.irBool)
                {
                    retObject.type = irVarType.irBool;

                    if (count > 1)
                    {
                        // Boolean array
                        Boolean[] mem = new Boolean[count];
                        FileMapView.ReadArray((Header.Buffer + offset), mem, 0, count);
                        retObject.data = mem;
                        return retObject;
                    }
                    retObject.data = FileMapView.ReadBoolean((Header.Buffer + offset));
                    return retObject;
                }
                // integer
                if (VarHeaders[name].Type == CVarHeader.VarType.irInt || VarHeaders[name].Type == CVarHeader.VarType.irBitField)
                {
                    if (VarHeaders[name].Type == CVarHeader.VarType.irInt)
                    {
                        retObject.type = irVarType.irInt;
                    }
                    else if (VarHeaders[name].Type == CVarHeader.VarType.irBitField)
                    {
                        retObject.type = irVarType.irBitField;
                    }

                    if (count > 1)
                    {
                        // Integer array
                        int[] mem = new int[count];
                        FileMapView.ReadArray((Header.Buffer + offset), mem, 0, count);
                        retObject.data = mem;
                        return retObject;
                    }
                    retObject.data = FileMapView.ReadInt32((Header.Buffer + offset));
                    return retObject;
                }
                // float
                if (VarHeaders[name].Type == CVarHeader.VarType.irFloat)
                {
                    retObject.type = irVarType.irFloat;
                    if (count > 1)
                    {
                        // Float array
                        float[] mem = new float[count];
                        FileMapView.ReadArray((Header.Buffer + offset), mem, 0, count);
                        retObject.data = mem;
                        return retObject;
                    }
                    retObject.data = FileMapView.ReadSingle((Header.Buffer + offset));
                    return retObject;
                }
                // double
                if (VarHeaders[name].Type == CVarHeader.VarType.irDouble)
                {
                    retObject.type = irVarType.irDouble;
                    if (count > 1)
                    {
                        // Double array
                        double[] mem = new double[count];
                        FileMapView.ReadArray((Header.Buffer + offset), mem, 0, count);
                        retObject.data = mem;
                        return retObject;
                    }
                    retObject.data = FileMapView.ReadDouble((Header.Buffer + offset));
                    return retObject;
                }
            }
            return null;
        }


        // Read the current value of a var
        private Object GetData(String name)
        {
            // Returns a boxed scalar, a string, or an array when count is above 1, all read from
            // the newest row at call time. It returns null when the map is not ready or the name
            // is unknown. ProcessData reads the per-car values with 'as int[]', 'as float[]' or
            // 'as bool[]', which gives null when the stored shape differs.
            if (IsInitialized && Header != null && VarHeaders.ContainsKey(name))
            {
                int offset = VarHeaders[name].Offset;
                int count = VarHeaders[name].Count;

                // string
                if (VarHeaders[name].Type == CVarHeader.VarType.irChar)
                {
                    // This is a char array
                    byte[] mem = new byte[count];
                    FileMapView.ReadArray((Header.Buffer + offset), mem, 0, count);
                    return System.Text.Encoding.Default.GetString(mem).TrimEnd('\0');
                }
                // bool
                if (VarHeaders[name].Type == CVarHeader.VarType.irBool)
                {
                    if (count > 1)
                    {
                        // Boolean array
                        Boolean[] mem = new Boolean[count];
                        FileMapView.ReadArray((Header.Buffer + offset), mem, 0, count);
                        return mem;
                    }
                    return FileMapView.ReadBoolean((Header.Buffer + offset));
                }
                // integer
                if (VarHeaders[name].Type == CVarHeader.VarType.irInt || VarHeaders[name].Type == CVarHeader.VarType.irBitField)
                {
                    if (count > 1)
                    {
                        // Integer array
                        int[] mem = new int[count];
                        FileMapView.ReadArray((Header.Buffer + offset), mem, 0, count);
                        return mem;
                    }
                    return FileMapView.ReadInt32((Header.Buffer + offset));
                }
                // float
                if (VarHeaders[name].Type == CVarHeader.VarType.irFloat)
                {
                    if (count > 1)
                    {
                        // Float array
                        float[] mem = new float[count];
                        FileMapView.ReadArray((Header.Buffer + offset), mem, 0, count);
                        return mem;
                    }
                    return FileMapView.ReadSingle((Header.Buffer + offset));
                }
                // double
                if (VarHeaders[name].Type == CVarHeader.VarType.irDouble)
                {
                    if (count > 1)
                    {
                        // Double array
                        double[] mem = new double[count];
                        FileMapView.ReadArray((Header.Buffer + offset), mem, 0, count);
                        return mem;
                    }
                    return FileMapView.ReadDouble((Header.Buffer + offset));
                }
            }
            return null;
        }

        /// <summary>
        /// Publishes one variable under key k according to its runtime type. A float or double
        /// becomes a CustomDouble with the given sign and digit settings, and an int becomes a
        /// CustomInt. Bools, strings and arrays publish nothing and return false, as does a missing
        /// variable. Otherwise the result of AddorUpdate_DataDictionary is returned, and
        /// ProcessData uses it to decide whether to derive wear percentages.
        /// </summary>
        private bool SetData(String varName, KeyShort k, Type destType, bool showSign = false, SByte decimalDigits = 1)
        {
            Object tmpObj = GetData(varName);
            if (tmpObj != null)
            {
                Type srcType = tmpObj.GetType();

                if (srcType == typeof(float) || srcType == typeof(double))
                {
                    return GlobalSimData.AddorUpdate_DataDictionary(k, new CustomDouble(Convert.ToDouble(tmpObj), showSign, decimalDigits));
                }
                else if (srcType == typeof(int))
                {
                    return GlobalSimData.AddorUpdate_DataDictionary(k, new CustomInt(Convert.ToInt32(tmpObj), showSign));
                }
            }
            return false;
        }

        /// <summary>
        /// Sends the value to the Celsius, Fahrenheit or Kelvin updater according to the header's
        /// unit text C, F or K. Any other unit, or a missing variable, publishes nothing and
        /// returns false.
        /// </summary>
        private bool SetTemperatureData(String varName, KeyShort k)
        {
            Object tmpObj = GetData(varName);
            if (tmpObj != null)
            {
                String unit = GetDataUnit(varName);
                if (unit == "C")
                {
                    return GlobalSimData.UpdateTemperatureCelsius(k, Convert.ToDouble(tmpObj));
                }
                else if (unit == "F")
                {
                    return GlobalSimData.UpdateTemperatureFahrenheit(k, Convert.ToDouble(tmpObj));
                }
                else if (unit == "K")
                {
                    return GlobalSimData.UpdateTemperatureKelvin(k, Convert.ToDouble(tmpObj));
                }
            }
            return false;
        }

        /// <summary>
        /// Passes the value to UpdatePressure with the unit matching the header text kPa, psi or
        /// bar. Any other unit, or a missing variable, publishes nothing and returns false.
        /// </summary>
        private bool SetPressureData(String varName, KeyShort k)
        {
            Object tmpObj = GetData(varName);
            if (tmpObj != null)
            {
                String unit = GetDataUnit(varName);
                if (unit == "kPa")
                {
                    return GlobalSimData.UpdatePressure(k, Unit_Pressure.kPa, Convert.ToDouble(tmpObj));
                }
                else if (unit == "psi")
                {
                    return GlobalSimData.UpdatePressure(k, Unit_Pressure.PSI, Convert.ToDouble(tmpObj));
                }
                else if (unit == "bar")
                {
                    return GlobalSimData.UpdatePressure(k, Unit_Pressure.Bar, Convert.ToDouble(tmpObj));
                }
            }
            return false;
        }


        /// <summary>
        /// Fires the GlobalSimData notification for a changed driver control. The four tyre-change
        /// keys share TireChange and pass their own key along. Keys without a handler, including
        /// the ones listed explicitly, do nothing.
        /// </summary>
        private void RaiseEvent(KeyShort key)
        {
            switch (key)
            {
                case KeyShort.ABS: GlobalSimData.ABSChange(); break;
                case KeyShort.BBias: GlobalSimData.BrakeBiasChange(); break;
                case KeyShort.EngineMode: GlobalSimData.EngineModeChange(); break;
                case KeyShort.E_DeployMode: GlobalSimData.ERSDeployModeChange(); break;
                case KeyShort.E_HarvestMode: GlobalSimData.ERSHarvestModeChange(); break;
                case KeyShort.Adj_F_Wing: GlobalSimData.FrontWingChange(); break;
                case KeyShort.FuelAdd: GlobalSimData.FuelAddChange(); break;
                case KeyShort.FuelMap: GlobalSimData.FuelModeChange(); break;
                case KeyShort.Change_FL: GlobalSimData.TireChange(key); break;
                case KeyShort.Change_FR: GlobalSimData.TireChange(key); break;
                case KeyShort.Change_RL: GlobalSimData.TireChange(key); break;
                case KeyShort.Change_RR: GlobalSimData.TireChange(key); break;
                case KeyShort.TC: GlobalSimData.TCChange(); break;
                case KeyShort.Damage:
                case KeyShort.Kers:
                case KeyShort.Kers_Bar:
                case KeyShort.Push2Pass:
                    break;
                default: break;
            }
        }

        /// <summary>
        /// For each watched key, reads the current value and compares it with the last one
        /// published. A first sighting is published without an event, while a later change is
        /// published and raises its event; for example, dcABS going from 3 to 4 publishes 4 and
        /// calls ABSChange once. A value GetDataDictObject cannot convert, such as an array, is
        /// neither stored nor announced. When a variable disappears, its cached value is dropped,
        /// so its return counts as a first sighting.
        /// </summary>
        private void CheckLastValDict()
        {
            foreach (KeyShort k in this.valNamesDict.Keys)
            {
                ValObject newVal = GetDataObject(this.valNamesDict[k]);
                if (newVal != null)
                {
                    bool needToUpdate = false;
                    bool raiseEvent = false;

                    if (!this.lastValDict.ContainsKey(k))
                        needToUpdate = true;
                    else
                    {
                        if (!CompareValObject(this.lastValDict[k], newVal)) 
                        {
                            needToUpdate = true;
                            raiseEvent = true;
                        }
                    }

                    if (needToUpdate)
                    {
                        Object valueToAdd = GetDataDictObject(newVal, k);
                        if (valueToAdd != null)
                        {
                            GlobalSimData.AddorUpdate_DataDictionary(k, valueToAdd);
                            this.lastValDict[k] = newVal;
                        }
                        else
                        {
                            // Nothing was published, so no event is raised even though the
                            // comparison reported a change.
                            raiseEvent = false;
                        }
                    }

                    if (raiseEvent)
                    {
                        RaiseEvent(k);
                    }
                }
                else
                {
                    // remove key from dictionary if there is no new value
                    if (this.lastValDict.ContainsKey(k))
                        this.lastValDict.Remove(k);
                }
            }
        }

        /// <summary>
        /// Returns true only when both snapshots have the same type and equal scalar or string
        /// values. A type change counts as a change, and any non-string array compares unequal on
        /// every call. Floats and doubles are compared exactly with ==, so a NaN never equals
        /// itself.
        /// </summary>
        private Boolean CompareValObject(ValObject oldObject, ValObject newObject)
        {
            if (newObject.type != oldObject.type)
                return false;

            if (newObject.type == irVarType.irString)
            {
                return (String)newObject.data == (String)oldObject.data;
            }
            
            if(newObject.type == irVarType.irBool)
            {
                if (newObject.count == 1)
                {
                    return (Boolean)newObject.data == (Boolean)oldObject.data;
                } 
            }
            
            if(((newObject.type == irVarType.irInt) || (newObject.type == irVarType.irBitField)))
            {
                if (newObject.count == 1)
                {
                    return (Int32)newObject.data == (Int32)oldObject.data;
                }
            }
            
            if(newObject.type == irVarType.irFloat)
            {
                if (newObject.count == 1)
                {
                    return (Single)newObject.data == (Single)oldObject.data;
                }
            }
            
            if(newObject.type == irVarType.irDouble)
            {
                if (newObject.count == 1)
                {
                    return (Double)newObject.data == (Double)oldObject.data;
                }
            }
            return false;
        }

        /// <summary>
        /// Converts a snapshot into the form GlobalSimData stores. The tyre-change keys go through
        /// Convert.ToBoolean before any type check, so a non-zero number becomes true. Strings pass
        /// through, single bools stay bools, single ints and bitfields become CustomInt, and single
        /// floats and doubles become a CustomDouble with one decimal. Arrays give null, which
        /// CheckLastValDict treats as nothing to publish.
        /// </summary>
        private Object GetDataDictObject(ValObject valObject, KeyShort key)
        {
            if (valObject == null)
                return null;

            if (key == KeyShort.Change_FL || key == KeyShort.Change_FR || key == KeyShort.Change_RL || key == KeyShort.Change_RR)
            {
                return Convert.ToBoolean(valObject.data);
            }

            if (valObject.type == irVarType.irString)
            {
                return (String)valObject.data;
            }
            
            if(valObject.type == irVarType.irBool)
            {
                if (valObject.count == 1)
                {
                    return (Boolean)valObject.data;
                }
            }
            
            if(((valObject.type == irVarType.irInt) || (valObject.type == irVarType.irBitField)))
            {
                if (valObject.count == 1)
                {
                    return new CustomInt(Convert.ToInt32(valObject.data), false);
                }
            }
            
            if((valObject.type == irVarType.irFloat) || (valObject.type == irVarType.irDouble))
            {
                if (valObject.count == 1)
                {
                    return new CustomDouble(Convert.ToDouble(valObject.data), false, 1);
                }
            }
            return null;
        }

        /// <summary>
        /// Parses the YAML session block and rebuilds Weekend_Info, PlayerCarInfo and
        /// Curr_Session_Info from it. It also updates AllCarsDictionary, qualyAbsolutPosDict and
        /// Sectors. In replay the text comes from '&lt;UpdateNum&gt;.yaml' in ReplayFolder; live it
        /// comes from the map and is also saved through Write_SessionInfo_Yaml when recording.
        /// ProcessData sets UpdateNum to the header's counter before calling, so writer and reader
        /// use the same file number.
        /// </summary>
        public void Update_WeekendInfo()
        {
            if (IsInitialized && Header != null)
            {
                String fullYamlText;
                StringReader string_reader;
                YamlStream yaml;
                int maxiteration;

                if (ReplayMode)
                {
                    try
                    {
                        fullYamlText = File.ReadAllText(this.ReplayFolder + UpdateNum.ToString() + ".yaml");
                    }
                    catch (Exception e)
                    {
                        GlobalSimData.AddException(e);
                        return;
                    }
                } else
                {
                    // determine the extents of the yaml string
                    byte[] mem = new byte[Header.SessionInfoLength];
                    // SessionInfoLength bytes at SessionInfoOffset hold the text, and trailing
                    // zero padding is trimmed before parsing.
                    FileMapView.ReadArray(Header.SessionInfoOffset, mem, 0, Header.SessionInfoLength);

                    fullYamlText = System.Text.Encoding.Default.GetString(mem).TrimEnd('\0');
                    Write_SessionInfo_Yaml(fullYamlText, UpdateNum);
                }

                // clear out state before repopulating
                Weekend_Info = new iR_Weekend_Info();
                // These fresh objects are filled in the order the top-level keys appear in the
                // text.
                PlayerCarInfo = new Player_CarInfo();
                Curr_Session_Info = new iR_Curr_Session_Info();

                // Every occurrence of 'At:' is rewritten with a running number. For example,
                // 'LapAt: 5' followed by 'CarAt: 7' becomes 'LapAt_1: 5' and 'CarAt_2: 7', so each
                // such key is distinct in the parsed mapping.
                if (fullYamlText.Contains("At:"))
                {
                    String[] splitString = fullYamlText.Split(new string[] { "At:" }, StringSplitOptions.None);
                    if (splitString.Length > 1)
                    {
                        String tmpString = splitString[0];
                        for (int i = 1; i < splitString.Length; i++)
                            tmpString = tmpString + "At_" + i.ToString() + ":" + splitString[i];
                        fullYamlText = tmpString;
                    }
                }

                    // read the yaml data into an object
                    string_reader = new StringReader(fullYamlText);
                    yaml = new YamlStream();
                    maxiteration = 0;
                    bool isValid = false;
                // Up to 100 parse attempts. When the parser reports a non-empty error span that
                // ends inside the text, that span is cut out and parsing restarts on the shorter
                // text. A zero-length span, a span reaching the end of the text, or 100 failures
                // stop the loop.
                while (!isValid)
                {
                    maxiteration = maxiteration + 1;
                    if (maxiteration > 100)
                        break;

                    try
                    {
                        yaml.Load(string_reader);
                        isValid = true;
                    }
                    catch (YamlDotNet.Core.YamlException scanex)
                    {
                        if (scanex.Start.Index < scanex.End.Index)
                        {
                            int pos = (int)scanex.Start.Index;
                            int length = (int)(scanex.End.Index - scanex.Start.Index);

                            if (length > 0 && (scanex.End.Index < fullYamlText.Length))
                            {
                                fullYamlText = fullYamlText.Remove(pos, length);
                                string_reader = new StringReader(fullYamlText);
                            }
                            else
                            {
                                break;
                            }
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                if(!isValid)
                {
                    // If repair failed, this last Load runs outside any try, so its exception
                    // leaves the method. When called from ProcessData, the constructor loop
                    // catches and logs it, and that pass ends there.
                    yaml.Load(string_reader);
                }

                // move through the yaml data object
                foreach (KeyValuePair<YamlDotNet.RepresentationModel.YamlNode, YamlDotNet.RepresentationModel.YamlNode> c0 in ((YamlDotNet.RepresentationModel.YamlMappingNode)yaml.Documents[0].RootNode).Children)
                {

                    // Only the first YAML document is read. Its top-level keys are handled by
                    // name, and any other key is ignored.
                    if (c0.Key.ToString() == "WeekendInfo")
                    {
                        foreach (KeyValuePair<YamlDotNet.RepresentationModel.YamlNode, YamlDotNet.RepresentationModel.YamlNode> c1 in ((YamlDotNet.RepresentationModel.YamlMappingNode)c0.Value))
                        {

                            // WeekendOptions and TelemetryOptions go into their own dictionaries.
                            // Every other WeekendInfo key is flattened into Info_Dict through
                            // Yaml_to_Dictionary.
                            if (c1.Key.ToString() == "WeekendOptions")
                            {
                                foreach (KeyValuePair<YamlDotNet.RepresentationModel.YamlNode, YamlDotNet.RepresentationModel.YamlNode> c2 in ((YamlDotNet.RepresentationModel.YamlMappingNode)c1.Value))
                                    Yaml_to_Dictionary(c2, Weekend_Info.Options_Dict);

                            }
                            else if (c1.Key.ToString() == "TelemetryOptions")
                            {
                                Dictionary<string, InfoObj> SubSessDict = new Dictionary<string, InfoObj>();
                                foreach (KeyValuePair<YamlDotNet.RepresentationModel.YamlNode, YamlDotNet.RepresentationModel.YamlNode> c2 in ((YamlDotNet.RepresentationModel.YamlMappingNode)c1.Value))
                                    Yaml_to_Dictionary(c2, Weekend_Info.Telem_Options_Dict);

                            }
                            else
                            {
                                Yaml_to_Dictionary(c1, Weekend_Info.Info_Dict);
                            }
                        }
                        // gather main session parameters
                        Weekend_Info.Info_Dict.TryGetValue("SessionID", out OBj);
                        // A missing SessionID or SubSessionID leaves OBj.Val null, which converts
                        // to 0. The pair 0/0 is the case CreateRecSIDFolder names as an Offline
                        // folder.
                        int newSessionID = Convert.ToInt32(OBj.Val);

                        Weekend_Info.Info_Dict.TryGetValue("SubSessionID", out OBj);
                        int newSubSessionID = Convert.ToInt32(OBj.Val);

                        // A new session or subsession clears all per-car state and starts a new
                        // recording folder. The YAML is written again so the new folder also holds
                        // this update's file.
                        if ((newSessionID != SessionID) || (newSubSessionID != SubSessionID))
                        {
                            Reset();

                            SessionID = newSessionID;
                            SubSessionID = newSubSessionID;
                            CreateRecSIDFolder();
                            Write_SessionInfo_Yaml(fullYamlText, UpdateNum);
                        }
                    }
                    else if (c0.Key.ToString() == "SessionInfo")
                    {
                        foreach (KeyValuePair<YamlDotNet.RepresentationModel.YamlNode, YamlDotNet.RepresentationModel.YamlNode> c1 in ((YamlDotNet.RepresentationModel.YamlMappingNode)c0.Value))
                        {

                            // Sessions are matched against this.SessionNum, which ProcessData
                            // reads from telemetry before calling. With SessionNum 2 and sessions
                            // 0, 1 and 2: session 0 matches nothing and its remaining keys are
                            // skipped, session 1 is the previous session, and session 2 becomes
                            // Curr_Session_Info. The match flags are declared outside the
                            // per-session loop and are cleared only by a SessionNum that matches
                            // neither.
                            if (c1.Key.ToString() == "Sessions")
                            {
                                Boolean currentMatch = false, nextMatch = false;
                                // only session options for the current session number
                                foreach (YamlDotNet.RepresentationModel.YamlMappingNode sess_node in ((YamlDotNet.RepresentationModel.YamlSequenceNode)c1.Value))
                                {
                                    iR_Curr_Session_Info tmpSess = new iR_Curr_Session_Info();
                                    foreach (KeyValuePair<YamlDotNet.RepresentationModel.YamlNode, YamlDotNet.RepresentationModel.YamlNode> c2 in sess_node.Children)
                                    {
                                        if (c2.Key.ToString() == "SessionNum")
                                        {
                                            try
                                            {
                                                int curSessNum = Convert.ToInt32(c2.Value.ToString());
                                                if (this.SessionNum == curSessNum)
                                                    currentMatch = true;
                                                else if (this.SessionNum - 1 == curSessNum)
                                                {
                                                    nextMatch = true;
                                                }
                                                else
                                                {
                                                    nextMatch = false;
                                                    currentMatch = false;
                                                    break;
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                GlobalSimData.AddException(ex);
                                            }
                                        }

                                        // The keys of each fastest-lap entry are merged into one
                                        // dictionary, so with several entries the later ones
                                        // overwrite earlier keys.
                                        if (c2.Key.ToString() == "ResultsFastestLap")
                                        {
                                            foreach (YamlDotNet.RepresentationModel.YamlMappingNode c3 in ((YamlDotNet.RepresentationModel.YamlSequenceNode)c2.Value))
                                            {
                                                foreach (KeyValuePair<YamlDotNet.RepresentationModel.YamlNode, YamlDotNet.RepresentationModel.YamlNode> c4 in c3.Children)
                                                    Yaml_to_Dictionary(c4, tmpSess.ResultsFastestLap_Dict);

                                            }
                                            continue;
                                        }

                                        // An empty ResultsPositions value is skipped. Otherwise
                                        // each row becomes a Results_Position_Data, with a parse
                                        // failure logged per field and the default kept.
                                        if (c2.Key.ToString() == "ResultsPositions")
                                        {
                                            if (c2.Value.ToString() == "")
                                                continue;

                                            try
                                            {
                                                foreach (YamlDotNet.RepresentationModel.YamlMappingNode c3 in ((YamlDotNet.RepresentationModel.YamlSequenceNode)c2.Value))
                                                {
                                                    Results_Position_Data tmpPosData = new Results_Position_Data();
                                                    foreach (KeyValuePair<YamlDotNet.RepresentationModel.YamlNode, YamlDotNet.RepresentationModel.YamlNode> c4 in c3.Children)
                                                    {
                                                        switch (c4.Key.ToString())
                                                        {
                                                            case "Position":
                                                                try
                                                                {
                                                                    tmpPosData.Position = Convert.ToInt32(c4.Value.ToString());
                                                                }
                                                                catch (Exception ex)
                                                                {
                                                                    GlobalSimData.AddException(ex);
                                                                }
                                                                break;

                                                            case "ClassPosition":
                                                                try
                                                                {
                                                                    tmpPosData.ClassPosition = Convert.ToInt32(c4.Value.ToString());
                                                                }
                                                                catch (Exception ex)
                                                                {
                                                                    GlobalSimData.AddException(ex);
                                                                }
                                                                break;

                                                            case "CarIdx":
                                                                try
                                                                {
                                                                    tmpPosData.CarIdx = Convert.ToInt32(c4.Value.ToString());
                                                                }
                                                                catch (Exception ex)
                                                                {
                                                                    GlobalSimData.AddException(ex);
                                                                }
                                                                break;

                                                            case "Lap":
                                                                try
                                                                {
                                                                    tmpPosData.Lap = Convert.ToInt32(c4.Value.ToString());
                                                                }
                                                                catch (Exception ex)
                                                                {
                                                                    GlobalSimData.AddException(ex);
                                                                }
                                                                break;

                                                            case "Time":
                                                                try
                                                                {
                                                                    // CultInfo was created from the empty culture name,
                                                                    // which gives the invariant culture, so '.' is the
                                                                    // decimal separator whatever the user's locale.
                                                                    tmpPosData.Time = Convert.ToDouble(c4.Value.ToString(), CultInfo);
                                                                }
                                                                catch (Exception ex)
                                                                {
                                                                    GlobalSimData.AddException(ex);
                                                                }
                                                                break;

                                                            case "FastestLap":
                                                                try
                                                                {
                                                                    tmpPosData.FastestLap = Convert.ToInt32(c4.Value.ToString());
                                                                }
                                                                catch (Exception ex)
                                                                {
                                                                    GlobalSimData.AddException(ex);
                                                                }
                                                                break;

                                                            case "FastestTime":
                                                                try
                                                                {
                                                                    tmpPosData.FastestTime = Convert.ToDouble(c4.Value.ToString(), CultInfo);
                                                                }
                                                                catch (Exception ex)
                                                                {
                                                                    GlobalSimData.AddException(ex);
                                                                }
                                                                break;

                                                            case "LastTime":
                                                                try
                                                                {
                                                                    tmpPosData.LastTime = Convert.ToDouble(c4.Value.ToString(), CultInfo);
                                                                }
                                                                catch (Exception ex)
                                                                {
                                                                    GlobalSimData.AddException(ex);
                                                                }
                                                                break;

                                                            case "LapsLed":
                                                                try
                                                                {
                                                                    tmpPosData.LapsLed = Convert.ToInt32(c4.Value.ToString());
                                                                }
                                                                catch (Exception ex)
                                                                {
                                                                    GlobalSimData.AddException(ex);
                                                                }
                                                                break;

                                                            case "LapsComplete":
                                                                try
                                                                {
                                                                    tmpPosData.LapsComplete = Convert.ToInt32(c4.Value.ToString());
                                                                }
                                                                catch (Exception ex)
                                                                {
                                                                    GlobalSimData.AddException(ex);
                                                                }
                                                                break;

                                                            case "JokerLapsComplete":
                                                                try
                                                                {
                                                                    tmpPosData.JokerLapsComplete = Convert.ToInt32(c4.Value.ToString());
                                                                }
                                                                catch (Exception ex)
                                                                {
                                                                    GlobalSimData.AddException(ex);
                                                                }
                                                                break;

                                                            case "LapsDriven":
                                                                try
                                                                {
                                                                    tmpPosData.LapsDriven = Convert.ToDouble(c4.Value.ToString(), CultInfo);
                                                                }
                                                                catch (Exception ex)
                                                                {
                                                                    GlobalSimData.AddException(ex);
                                                                }
                                                                break;

                                                            case "Incidents":
                                                                try
                                                                {
                                                                    tmpPosData.Incidents = Convert.ToInt32(c4.Value.ToString());
                                                                }
                                                                catch (Exception ex)
                                                                {
                                                                    GlobalSimData.AddException(ex);
                                                                }
                                                                break;

                                                            case "ReasonOutId":
                                                                try
                                                                {
                                                                    tmpPosData.ReasonOutId = Convert.ToInt32(c4.Value.ToString());
                                                                }
                                                                catch (Exception ex)
                                                                {
                                                                    GlobalSimData.AddException(ex);
                                                                }
                                                                break;

                                                            case "ReasonOutStr":
                                                                try
                                                                {
                                                                    tmpPosData.ReasonOutStr = c4.Value.ToString();
                                                                }
                                                                catch (Exception ex)
                                                                {
                                                                    GlobalSimData.AddException(ex);
                                                                }
                                                                break;
                                                        }
                                                    }
                                                    // A row without CarIdx is stored under -1, and a
                                                    // later row with the same CarIdx replaces an earlier
                                                    // one.
                                                    tmpSess.resultsPositions_Dict[tmpPosData.CarIdx] = tmpPosData;
                                                }
                                            } catch (Exception ex)
                                            {
                                                GlobalSimData.AddException(ex);
                                            }
                                        }
                                        else
                                        {
                                            Yaml_to_Dictionary(c2, tmpSess.Info_Dict);
                                        }
                                    }
                                    // Curr_Session_Info is swapped only when a session matched;
                                    // otherwise the object created at the start of this method
                                    // stays in place.
                                    if (currentMatch)
                                    { 
                                        Curr_Session_Info = tmpSess;
                                    }                                        
                                    else if (nextMatch){
                                        // When the previous session is named QUALIFY, its final
                                        // positions are kept by CarIdx as the grid order used
                                        // before Racing. For example, CarIdx 4 with Position 1
                                        // maps 4 to 1.
                                        if ((tmpSess.Info_Dict.ContainsKey("SessionName")))
                                        {
                                            InfoObj sessTypeObj = tmpSess.Info_Dict["SessionName"];
                                            if(sessTypeObj.Val != null)
                                            { 
                                                if (sessTypeObj.Val.ToString().Trim() == "QUALIFY")
                                                {
                                                    qualyAbsolutPosDict = new Dictionary<int, int>();
                                                    foreach (int i in tmpSess.resultsPositions_Dict.Keys){
                                                        qualyAbsolutPosDict.Add(i, tmpSess.resultsPositions_Dict[i].Position);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else if (c0.Key.ToString() == "CameraInfo") { } // not used
                    else if (c0.Key.ToString() == "RadioInfo") { } // not used
                    else if (c0.Key.ToString() == "DriverInfo")
                    {
                        foreach (KeyValuePair<YamlDotNet.RepresentationModel.YamlNode, YamlDotNet.RepresentationModel.YamlNode> c1 in ((YamlDotNet.RepresentationModel.YamlMappingNode)c0.Value))
                        {

                            // Each Drivers entry becomes a Participant_Data record. Flag fields
                            // arrive as 0 or 1 and go through ToInt32, then ToBoolean.
                            // Participants are added to whichever Curr_Session_Info exists at that
                            // moment, so a Sessions list handled later in the text would replace
                            // that object and drop them.
                            if (c1.Key.ToString() == "Drivers")
                            {
                                foreach (YamlDotNet.RepresentationModel.YamlMappingNode car in (YamlDotNet.RepresentationModel.YamlSequenceNode)c1.Value)
                                {
                                    Participant_Data tmpParticipant = new Participant_Data();
                                    foreach (KeyValuePair<YamlDotNet.RepresentationModel.YamlNode, YamlDotNet.RepresentationModel.YamlNode> c2 in car.Children)
                                    {

                                        switch (c2.Key.ToString())
                                        {
                                            case "CarIdx":
                                                try
                                                {
                                                    tmpParticipant.CarIdx = Convert.ToInt32(c2.Value.ToString());
                                                }
                                                catch (Exception ex)
                                                {
                                                    GlobalSimData.AddException(ex);
                                                }
                                                break;

                                            case "UserName":
                                                try
                                                {
                                                    tmpParticipant.UserName = c2.Value.ToString();
                                                }
                                                catch (Exception ex)
                                                {
                                                    GlobalSimData.AddException(ex);
                                                }
                                                break;

                                            case "AbbrevName":
                                                try
                                                {
                                                    tmpParticipant.AbbrevName = c2.Value.ToString();
                                                }
                                                catch (Exception ex)
                                                {
                                                    GlobalSimData.AddException(ex);
                                                }
                                                break;

                                            case "UserID":
                                                try
                                                {
                                                    tmpParticipant.UserID = Convert.ToInt32(c2.Value.ToString());
                                                }
                                                catch (Exception ex)
                                                {
                                                    GlobalSimData.AddException(ex);
                                                }
                                                break;

                                            case "TeamID":
                                                try
                                                {
                                                    tmpParticipant.TeamID = Convert.ToInt32(c2.Value.ToString());
                                                }
                                                catch (Exception ex)
                                                {
                                                    GlobalSimData.AddException(ex);
                                                }
                                                break;

                                            case "TeamName":
                                                {
                                                    try
                                                    {
                                                        tmpParticipant.TeamName = c2.Value.ToString();
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        GlobalSimData.AddException(ex);
                                                    }
                                                    break;
                                                }

                                            case "CarNumber":
                                                try
                                                {
                                                    tmpParticipant.CarNumber = c2.Value.ToString();
                                                }
                                                catch (Exception ex)
                                                {
                                                    GlobalSimData.AddException(ex);
                                                }
                                                break;

                                            case "CarClassID":
                                                try
                                                {
                                                    tmpParticipant.CarClassID = Convert.ToInt32(c2.Value.ToString());
                                                }
                                                catch (Exception ex)
                                                {
                                                    GlobalSimData.AddException(ex);
                                                }
                                                break;

                                            case "CarID":
                                                try
                                                {
                                                    tmpParticipant.CarID = Convert.ToInt32(c2.Value.ToString());
                                                }
                                                catch (Exception ex)
                                                {
                                                    GlobalSimData.AddException(ex);
                                                }
                                                break;

                                            case "CarIsPaceCar":
                                                try
                                                {
                                                    tmpParticipant.CarIsPaceCar = Convert.ToBoolean(Convert.ToInt32(c2.Value.ToString()));
                                                }
                                                catch (Exception ex)
                                                {
                                                    GlobalSimData.AddException(ex);
                                                }
                                                break;

                                            case "CarIsAI":
                                                try
                                                {
                                                    tmpParticipant.CarIsAI = Convert.ToBoolean(Convert.ToInt32(c2.Value.ToString()));
                                                }
                                                catch (Exception ex)
                                                {
                                                    GlobalSimData.AddException(ex);
                                                }
                                                break;

                                            case "CarScreenName":
                                                try
                                                {
                                                    tmpParticipant.CarScreenName = c2.Value.ToString();
                                                }
                                                catch (Exception ex)
                                                {
                                                    GlobalSimData.AddException(ex);
                                                }
                                                break;

                                            case "CarScreenNameShort":
                                                try
                                                {
                                                    tmpParticipant.CarScreenNameShort = c2.Value.ToString();
                                                }
                                                catch (Exception ex)
                                                {
                                                    GlobalSimData.AddException(ex);
                                                }
                                                break;

                                            case "CarClassShortName":
                                                try
                                                {
                                                    tmpParticipant.CarClassShortName = c2.Value.ToString();
                                                }
                                                catch (Exception ex)
                                                {
                                                    GlobalSimData.AddException(ex);
                                                }
                                                break;
                                            case "IsSpectator":
                                                try
                                                {
                                                    tmpParticipant.IsSpectator = Convert.ToBoolean(Convert.ToInt32(c2.Value.ToString()));
                                                }
                                                catch (Exception ex)
                                                {
                                                    GlobalSimData.AddException(ex);
                                                }
                                                break;
                                            case "IRating":
                                                try
                                                {
                                                    tmpParticipant.IRating = Convert.ToInt32(c2.Value.ToString());
                                                }
                                                catch (Exception ex)
                                                {
                                                    GlobalSimData.AddException(ex);
                                                }
                                                break;
                                        }
                                    }

                                    // A known car gets its static data replaced. A new car is
                                    // added only when it is not the pace car, and the pace car is
                                    // also kept out of participants_Dict.
                                    if (AllCarsDictionary.ContainsKey(tmpParticipant.CarIdx))
                                    {
                                        AllCarsDictionary[tmpParticipant.CarIdx].staticData = tmpParticipant;
                                    } else
                                    {
                                        if (!tmpParticipant.CarIsPaceCar)
                                        {
                                            OtherCar_New newCar = new OtherCar_New();
                                            newCar.staticData = tmpParticipant;
                                            AllCarsDictionary[tmpParticipant.CarIdx] = newCar;
                                        }
                                    }
                                    if (!tmpParticipant.CarIsPaceCar)
                                        Curr_Session_Info.participants_Dict[tmpParticipant.CarIdx] = tmpParticipant;
                                }
                            }
                            else
                            {
                                // The other DriverInfo keys fill PlayerCarInfo. Numbers are parsed
                                // with CultInfo, and a bad value keeps the field's default.
                                switch (c1.Key.ToString())
                                {
                                    case "DriverCarIdx":
                                        try
                                        {
                                            PlayerCarInfo.DriverCarIdx = Convert.ToInt32(c1.Value.ToString());
                                        }
                                        catch (Exception ex)
                                        {
                                            GlobalSimData.AddException(ex);
                                        }
                                        break;

                                    case "DriverUserID":
                                        try
                                        {
                                            PlayerCarInfo.DriverUserID = Convert.ToInt32(c1.Value.ToString());
                                        }
                                        catch (Exception ex)
                                        {
                                            GlobalSimData.AddException(ex);
                                        }
                                        break;

                                    case "DriverCarIdleRPM":
                                        try
                                        {
                                            PlayerCarInfo.DriverCarIdleRPM = Convert.ToDouble(c1.Value.ToString(), CultInfo);
                                        } catch
                                        {
                                        }
                                        break;

                                    case "DriverCarSLFirstRPM":
                                        try
                                        {
                                            PlayerCarInfo.DriverCarSLFirstRPM = Convert.ToDouble(c1.Value.ToString(), CultInfo);
                                        }
                                        catch (Exception ex)
                                        {
                                            GlobalSimData.AddException(ex);
                                        }
                                        break;

                                    case "DriverCarSLLastRPM":
                                        try
                                        {
                                            PlayerCarInfo.DriverCarSLLastRPM = Convert.ToDouble(c1.Value.ToString(), CultInfo);
                                        }
                                        catch (Exception ex)
                                        {
                                            GlobalSimData.AddException(ex);
                                        }
                                        break;

                                    case "DriverCarSLShiftRPM":
                                        try
                                        {
                                            PlayerCarInfo.DriverCarSLShiftRPM = Convert.ToDouble(c1.Value.ToString(), CultInfo);
                                        }
                                        catch (Exception ex)
                                        {
                                            GlobalSimData.AddException(ex);
                                        }
                                        break;

                                    case "DriverCarRedLine":
                                        try
                                        {
                                            PlayerCarInfo.DriverCarRedLine = Convert.ToDouble(c1.Value.ToString(), CultInfo);
                                        }
                                        catch (Exception ex)
                                        {
                                            GlobalSimData.AddException(ex);
                                        }
                                        break;

                                    case "DriverCarSLBlinkRPM":
                                        try
                                        {
                                            PlayerCarInfo.DriverCarSLBlinkRPM = Convert.ToDouble(c1.Value.ToString(), CultInfo);
                                        }
                                        catch (Exception ex)
                                        {
                                            GlobalSimData.AddException(ex);
                                        }
                                        break;

                                    case "DriverIncidentCount":
                                        try
                                        {
                                            PlayerCarInfo.DriverIncidentCount = Convert.ToInt32(c1.Value.ToString());
                                        }
                                        catch (Exception ex)
                                        {
                                            GlobalSimData.AddException(ex);
                                        }
                                        break;

                                    case "DriverCarGearNumForward":
                                        try
                                        {
                                            PlayerCarInfo.DriverCarGearNumForward = Convert.ToInt32(c1.Value.ToString());
                                        }
                                        catch (Exception ex)
                                        {
                                            GlobalSimData.AddException(ex);
                                        }
                                        break;

                                    case "DriverCarFuelKgPerLtr":
                                        try
                                        {
                                            PlayerCarInfo.DriverCarFuelKgPerLtr = Convert.ToDouble(c1.Value.ToString(), CultInfo);
                                        }
                                        catch (Exception ex)
                                        {
                                            GlobalSimData.AddException(ex);
                                        }
                                        break;

                                    case "DriverCarFuelMaxLtr":
                                        try
                                        {
                                            PlayerCarInfo.DriverCarFuelMaxLtr = Convert.ToDouble(c1.Value.ToString(), CultInfo);
                                        }
                                        catch (Exception ex)
                                        {
                                            GlobalSimData.AddException(ex);
                                        }
                                        break;

                                    case "DriverCarMaxFuelPct":
                                        try
                                        {
                                            PlayerCarInfo.DriverCarMaxFuelPct = Convert.ToDouble(c1.Value.ToString(), CultInfo);
                                        }
                                        catch (Exception ex)
                                        {
                                            GlobalSimData.AddException(ex);
                                        }
                                        break;
                                }
                            }
                        }
                    }

                    else if (c0.Key.ToString() == "SplitTimeInfo")
                    {
                        foreach (KeyValuePair<YamlDotNet.RepresentationModel.YamlNode, YamlDotNet.RepresentationModel.YamlNode> c1 in ((YamlDotNet.RepresentationModel.YamlMappingNode)c0.Value))
                        {

                            // Entries missing either key are logged and skipped, and if none
                            // remain, a single sector starting at 0 is used. Sectors is sized by
                            // the count and indexed by SectorNum, so the numbers must run from 0
                            // to count - 1. For example, entries (0, 0), (1, 0.35) and (2, 0.7)
                            // give [0, 0.35, 0.7].
                            if (c1.Key.ToString() == "Sectors")
                            {
                                List<sector> secs = new List<sector>();
                                foreach (YamlDotNet.RepresentationModel.YamlMappingNode sect_node in ((YamlDotNet.RepresentationModel.YamlSequenceNode)c1.Value))
                                {
                                    sector tmpSec = new sector();
                                    try
                                    {
                                        Boolean haveAll = true;
                                        if (!sect_node.Children.ContainsKey("SectorNum"))
                                        {
                                            haveAll = false;
                                            GlobalSimData.AddKeyNotFount("sect_node.Children", "SectorNum @ iRace 2577");
                                        }
                                        if (!sect_node.Children.ContainsKey("SectorStartPct"))
                                        {
                                            haveAll = false;
                                            GlobalSimData.AddKeyNotFount("sect_node.Children", "SectorStartPct @ iRace 2582");
                                        }

                                        if (haveAll)
                                        {
                                            tmpSec.SectorNum = Convert.ToInt16(sect_node.Children["SectorNum"].ToString());
                                            // Start fractions are parsed with the invariant
                                            // culture given explicitly.
                                            tmpSec.SectorStartPct = Convert.ToDouble(sect_node.Children["SectorStartPct"].ToString(), CultureInfo.InvariantCulture);
                                            secs.Add(tmpSec);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        GlobalSimData.AddException(ex);
                                    }
                                }
                                if (secs.Count == 0)
                                {
                                    sector tmpSec2 = new sector();
                                    tmpSec2.SectorNum = 0;
                                    tmpSec2.SectorStartPct = 0;
                                    secs.Add(tmpSec2);
                                }
                                Sectors = new double[secs.Count];
                                foreach (sector s in secs)
                                {
                                    Sectors[s.SectorNum] = s.SectorStartPct;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stores one YAML pair as an InfoObj, overwriting any earlier value for that key. Text
        /// containing a space is split at the last space: '5.80 km' gives Val 5.8 and Unit 'km',
        /// while 'Lone Qualify' fails to parse and is stored whole. Text without a space becomes a
        /// double when it parses ('25' gives 25.0) and stays a string otherwise ('unlimited').
        /// Parsing is invariant and uses NumberStyles.Any.
        /// </summary>
        private void Yaml_to_Dictionary(KeyValuePair<YamlDotNet.RepresentationModel.YamlNode, YamlDotNet.RepresentationModel.YamlNode> node, Dictionary<String, InfoObj> dictionary)
        {
            if(dictionary == null)
                return;
            if (node.Key == null)
                return;
            if (node.Value == null)
                return;

            String tmpKey = node.Key.ToString();
            String tmpValue = node.Value.ToString();

            InfoObj infoEntry = new InfoObj();

            int spaceIndex = tmpValue.LastIndexOf(" ", System.StringComparison.Ordinal);
            if (spaceIndex > 0)
            { // some values in subsession string have value and unit
                String value_str = tmpValue.Substring(0, spaceIndex);
                String unit_str = tmpValue.Substring(spaceIndex + 1, tmpValue.Length - (spaceIndex + 1));

                double dVal;
                if (Double.TryParse(value_str, NumberStyles.Any, CultureInfo.InvariantCulture, out dVal))
                {
                    infoEntry.Val = dVal;
                    infoEntry.Unit = unit_str;
                }
                else
                {
                    infoEntry.Val = tmpValue;
                }
            } else
            { // some values are just float values
                double dVal;
                if (Double.TryParse(tmpValue, NumberStyles.Any, CultureInfo.InvariantCulture, out dVal))
                {
                    infoEntry.Val = dVal;
                }
                else
                {
                    infoEntry.Val = tmpValue;
                }
            }
            dictionary[tmpKey] = infoEntry;
        }
        
        /// <summary>
        /// Marks the connection down and disposes the view and map. Header is cleared too, so
        /// IsConnected returns false afterwards.
        /// </summary>
        private void Shutdown()
        {
            IsInitialized = false;
            Header = null;
            FileMapView.Dispose();
            iRacingFile.Dispose();
        }

        /// <summary>
        /// Does all of its work in the constructor: it sets up state, then loops until
        /// SimConnect.SimRunning reports the sim as gone. Creating an instance therefore blocks the
        /// calling thread for the whole session. At the end it closes any replay map and reports
        /// the connection as Off.
        /// </summary>
        public iRace(List<String> ProcessNames)
        {
            DateTime myDate2 = DateTime.Now;
            datestring = myDate2.ToString("yyyy-MM-dd_[HH-mm-ss]");
            this.parser = new FileIniDataParser();

            // The empty culture name gives the invariant culture, which is used for YAML numbers.
            this.CultInfo = CultureInfo.CreateSpecificCulture("");
            // Provisional entry stride until Startup sets the marshalled size.
            this.VarHeaderSize = 144;

            this.VarHeaders = new Dictionary<string, CVarHeader>();
            this.Weekend_Info = new iR_Weekend_Info();
            this.PlayerCarInfo = new Player_CarInfo();
            this.Curr_Session_Info = new iR_Curr_Session_Info();

            // Empty until SplitTimeInfo is parsed. Reset treats a length of 0 as one sector.
            this.Sectors = new double[0];

            // MinValue marks that Startup has not run yet, so its first call skips the one-second
            // wait.
            this.timeAtExceptionLog = DateTime.MinValue;

            // Watched driver controls. CheckLastValDict reads each named variable on every new
            // tick and raises the matching change event through RaiseEvent.
            valNamesDict[KeyShort.ABS] = "dcABS";
            valNamesDict[KeyShort.BBias] = "dcBrakeBias";
            valNamesDict[KeyShort.EngineMode] = "dcEnginePower";
            valNamesDict[KeyShort.E_DeployMode] = "dcMGUKDeployMode";
            valNamesDict[KeyShort.E_HarvestMode] = "dcMGUKRegenGain";
            valNamesDict[KeyShort.Adj_F_Wing] = "dpWingFront";
            valNamesDict[KeyShort.FuelAdd] = "dpFuelAddKg";
            valNamesDict[KeyShort.FuelMap] = "dcFuelMixture";
            valNamesDict[KeyShort.Change_FL] = "dpLFTireChange";
            valNamesDict[KeyShort.Change_FR] = "dpRFTireChange";
            valNamesDict[KeyShort.Change_RL] = "dpLRTireChange";
            valNamesDict[KeyShort.Change_RR] = "dpRRTireChange";
            valNamesDict[KeyShort.TC] = "dcTractionControl";

            // This first Reset runs because isReset starts false, and it leaves isReset true until
            // the first completed session block.
            this.Reset();
            refreshLCD = false;

            CarName = "";
            TrackName = "";

            // Either replay from stored frames or, for live data, read the recording settings from
            // the ini file.
            if (ReplayMode)
            {
                ReplayMMF = new Replay_MMF();
                ReplayMMF.Open(this.ReplayFolder, this.ReplayOffset);
                this.Recording = false;
            }
            else
            {
                this.GetRecordingConfig();
            }

            lastReceivedDate = DateTime.Now;
            
            GlobalData.SetConnectionState(ConnectionState.Initializing);

            var loopSpeed = DateTime.Now;

            // Loop pacing. If the previous pass took 3 ms, the loop sleeps 7 ms, so passes start
            // about every 10 ms; a slower pass starts the next one at once.
            float processIntervall = 10;

            while (SimConnect.SimRunning(ProcessNames, simID) == true)
            {
                var timeSinceLastUpdate = (DateTime.Now - loopSpeed).TotalMilliseconds;
                if (timeSinceLastUpdate < processIntervall)
                {
                    Thread.Sleep((int)(processIntervall - timeSinceLastUpdate));
                }
                loopSpeed = DateTime.Now;

                // In replay, the next recorded frame is written into the map before the connected
                // check reads it, at the pace Replay_MMF keeps.
                if (ReplayMode)
                {
                    ReplayMMF.UpdateMMF();
                }
                if (IsConnected())
                {
                    int new_Header_Status = Header.Status;

                    // Without a SessionState variable the header data cannot be used yet:
                    // reconnect, reset and skip this pass.
                    if(GetData("SessionState") == null) {
                        GlobalData.SetConnectionState(ConnectionState.Initializing);
                        Startup();
                        Reset();
                        continue;
                    }
                    
                    // The boxed int from GetData unboxes directly to this int-based enum.
                    S_state = (SessionState)GetData("SessionState");

                    // A cleared status bit or an Invalid session state both go back through
                    // Startup and Reset, and Startup then waits a second before reopening.
                    if (new_Header_Status < Defines.StatusConnected)
                    {
                        GlobalData.SetConnectionState(ConnectionState.Initializing);

                        Startup();
                        Reset();
                    }
                    else if (S_state == SessionState.Invalid)
                    {
                        GlobalData.SetConnectionState(ConnectionState.Initializing);
                        Startup();
                        Reset();
                    }
                    else
                    {
                        if (new_Header_Status != Last_State)
                        {
                            Last_State = new_Header_Status;
                        }

                        try
                        {
                            // ProcessData sets refreshLCD only when it reaches the end of a pass
                            // on a new tick. Early returns leave it false, so the pause check runs
                            // instead.
                            ProcessData();

                            if (refreshLCD)
                            {
                                lastReceivedDate = DateTime.Now;
                                GlobalData.SetConnectionState(ConnectionState.Connected);

                                GlobalSimData.OnSimDataUpdated();

                                refreshLCD = false;
                            }
                            else
                            {
                                CheckPaused();
                            }
                        }
                        catch (Exception ex) 
                        {
                            // Any exception from the pass, including YAML text that could not be
                            // repaired, is logged and handled like a pass without new data.
                            GlobalSimData.AddException(ex);
                            CheckPaused();
                        }
                    }
                }
                else
                {
                    // Not connected. Clearing last_SessInfo_Update forces the session YAML to be
                    // parsed again after reconnecting.
                    GlobalData.SetConnectionState(ConnectionState.Initializing);
                    last_SessInfo_Update = -1;
                    Startup();
                    Reset();
                }
            }
            if (ReplayMMF != null)
                ReplayMMF.CloseMMF();

            GlobalData.SetConnectionState(ConnectionState.Off);
        }

        /// <summary>
        /// Switches to Paused once no completed pass has arrived for longer than
        /// GlobalData.pauseTimeOut. It never switches back itself; the loop sets Connected again
        /// after the next completed pass.
        /// </summary>
        private void CheckPaused()
        {
            if (GlobalData.ConnectionInfo != ConnectionState.Paused)
            {
                if ((DateTime.Now - lastReceivedDate) > GlobalData.pauseTimeOut)
                {
                    GlobalData.SetConnectionState(ConnectionState.Paused);
                }
            }
        }

        /// <summary>
        /// Marks a car as finished once its result row has a non-zero ReasonOutId, and publishes
        /// its driver state text: 'DSC' for ReasonOutId 32, otherwise ReasonOutStr from the same
        /// row. A car without a result row is left untouched.
        /// </summary>
        private void GetFinishedState(int driverIndex)
        {
            if(Curr_Session_Info.resultsPositions_Dict == null)
                return;

            if(!Curr_Session_Info.resultsPositions_Dict.ContainsKey(driverIndex))
                return;

            int RetireStatus = Curr_Session_Info.resultsPositions_Dict[driverIndex].ReasonOutId;
            if (RetireStatus != 0)
            {
                if (AllCarsDictionary.ContainsKey(driverIndex))
                {
                    if (AllCarsDictionary[driverIndex].CalculatedData != null)
                    {
                        AllCarsDictionary[driverIndex].CalculatedData.Finished = true;
                    }
                }

                if (RetireStatus == 32)
                {
                    GlobalSimData.AddorUpdate_Drivers_InfoDict(driverIndex, KeyShort.DriverState, "DSC");
                    return;
                }
                GlobalSimData.AddorUpdate_Drivers_InfoDict(driverIndex, KeyShort.DriverState, Curr_Session_Info.resultsPositions_Dict[driverIndex].ReasonOutStr);
            }
        }

        /// <summary>
        /// Clears per-car state and GlobalSimData for a new session. It does nothing while isReset
        /// is already true, so repeated calls between two completed session blocks clear only once.
        /// Sector boundaries are passed as metres divided by 5 and rounded: on a 5800 m track, a
        /// sector at 0.35 is 2030 m, giving 406. When GlobalSimData already has that many sectors,
        /// or Sectors is empty, Clear gets a single sector instead.
        /// </summary>
        private void Reset()
        {
            if (this.isReset)
                return;

            qualyAbsolutPosDict = null;
            Player_IncidentCount = 0;

            Elapsedtime = 0;
            this.AllCarsDictionary.Clear();
            // A new 64-slot array, so each car's first sample after a reset builds a fresh record
            // that starts invalid.
            this.lastValidCarData = new testCarData[64];

            // An empty cache makes every watched control count as a first sighting: it is
            // published again without a change event.
            lastValDict = new Dictionary<KeyShort, ValObject>();

            if (GlobalSimData.GetSectorCount() != Sectors.Length && Sectors.Length != 0)
            {
                int[] calculatedSectors = new int[Sectors.Length];
                for (int i = 0; i < Sectors.Length; i++)
                {
                    double sector_distance = TrackSize * Sectors[i];
                    calculatedSectors[i] = Convert.ToInt32(sector_distance / 5d);
                }
                GlobalSimData.Clear(Sectors.Length, true, calculatedSectors);
            } else
            {
                GlobalSimData.Clear(1, true);
            }
            // Makes the session block in ProcessData run again on the next pass.
            this.isUpdateProcessed = false;
            this.isReset = true;
        }

        /// <summary>
        /// Runs one polling pass. Driver inputs and car gauges are published on every call. The
        /// session block runs when the YAML counter changes, and again until it completes. The
        /// per-car lap, sector and position work runs only when the newest tick count differs from
        /// the last full pass and session time has moved forward. Every early return skips
        /// refreshLCD.
        /// </summary>
        private void ProcessData()
        {
            // most of the important parameters..
            
            Object tempObj = GetData("Throttle");
            if (tempObj != null)
            {
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Throttle_Bar, Convert.ToDouble(tempObj));
            }
            tempObj = GetData("Brake");
            if (tempObj != null)
            {
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Brake_Bar, Convert.ToDouble(tempObj));
            }
            tempObj = GetData("Clutch");
            if (tempObj != null)
            {
                // Clutch is inverted, so a raw 0.2 is published as 0.8.
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Clutch_Bar, 1d-Convert.ToDouble(tempObj));
            }

            tempObj = GetData("SteeringWheelAngleMax");
            float SteeringAngle_Max;
            if (tempObj != null)
            {
                SteeringAngle_Max = Convert.ToSingle(tempObj);
            } else
            {
                // Falls back to 2π radians when the car reports no maximum.
                SteeringAngle_Max = 6.28318548f;//360deg
            }

            tempObj = GetData("SteeringWheelAngle");
            float SteeringAngle;
            if (tempObj != null)
            {
                // Normalised by the maximum and sign-flipped: 1.57 rad with a 6.283 rad maximum
                // gives -0.25.
                SteeringAngle = Convert.ToSingle(tempObj) / SteeringAngle_Max * -1f;
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Steering_D_Bar, Convert.ToDouble(SteeringAngle));
            }

            // Driver-adjustable settings. A variable the car lacks publishes nothing and leaves
            // the previous entry in place.
            SetData("dcThrottleShape", KeyShort.ThrtlShap, typeof(CustomInt));
            SetData("dcAntiRollFront", KeyShort.ARB_F, typeof(CustomInt));
            SetData("dcAntiRollRear", KeyShort.ARB_R, typeof(CustomInt));
            SetData("dcWeightJackerLeft", KeyShort.WJ_L, typeof(CustomInt));
            SetData("dcWeightJackerRight", KeyShort.WJ_R, typeof(CustomInt));
            SetData("dcDiffEntry", KeyShort.Diff_1, typeof(CustomInt));
            SetData("dcDiffMiddle", KeyShort.Diff_2, typeof(CustomInt));
            SetData("dcDiffExit", KeyShort.Diff_3, typeof(CustomInt));

            // Pressures and temperatures are converted by the unit each variable declares in its
            // header.
            SetPressureData("FuelPress", KeyShort.FuelPress);
            SetPressureData("OilPress", KeyShort.OilPress);
            SetPressureData("LFcoldPressure", KeyShort.FLTyrePress);
            SetPressureData("RFcoldPressure", KeyShort.FRTyrePress);
            SetPressureData("LRcoldPressure", KeyShort.RLTyrePress);
            SetPressureData("RRcoldPressure", KeyShort.RRTyrePress);

            SetTemperatureData("WaterTemp", KeyShort.WaterTemp);
            SetTemperatureData("OilTemp", KeyShort.OilTemp);
            SetTemperatureData("AirTemp", KeyShort.AirTemp);
            SetTemperatureData("TrackTempCrew", KeyShort.TrackTemp);
            SetTemperatureData("LFtempCL", KeyShort.FL_TyreTemp_Outside);
            SetTemperatureData("LFtempCM", KeyShort.FLTyretemp);
            SetTemperatureData("LFtempCR", KeyShort.FL_TyreTemp_Inside);
            SetTemperatureData("RFtempCL", KeyShort.FR_TyreTemp_Outside);
            SetTemperatureData("RFtempCM", KeyShort.FRTyretemp);
            SetTemperatureData("RFtempCR", KeyShort.FR_TyreTemp_Inside);
            SetTemperatureData("LRtempCL", KeyShort.RL_TyreTemp_Outside);
            SetTemperatureData("LRtempCM", KeyShort.RLTyretemp);
            SetTemperatureData("LRtempCR", KeyShort.RL_TyreTemp_Inside);
            SetTemperatureData("RRtempCL", KeyShort.RR_TyreTemp_Outside);
            SetTemperatureData("RRtempCM", KeyShort.RRTyretemp);
            SetTemperatureData("RRtempCR", KeyShort.RR_TyreTemp_Inside);

            // Wear arrives as a fraction. After the bar value is stored, it is read back and
            // published as a percentage with no decimals, so 0.87 becomes 87.
            if (SetData("LFwearM", KeyShort.Wear_FL_Bar, typeof(CustomDouble)))
            {
                CustomDouble tmpCustDouble = (CustomDouble)GlobalSimData.GetValue_DataDictionary(KeyShort.Wear_FL_Bar);
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_FL, new CustomDouble(tmpCustDouble.val * 100d, false, 0));
            }
            if (SetData("RFwearM", KeyShort.Wear_FR_Bar, typeof(CustomDouble)))
            {
                CustomDouble tmpCustDouble = (CustomDouble)GlobalSimData.GetValue_DataDictionary(KeyShort.Wear_FR_Bar);
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_FR, new CustomDouble(tmpCustDouble.val * 100d, false, 0));
            }
            if (SetData("LRwearM", KeyShort.Wear_RL_Bar, typeof(CustomDouble)))
            {
                CustomDouble tmpCustDouble = (CustomDouble)GlobalSimData.GetValue_DataDictionary(KeyShort.Wear_RL_Bar);
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_RL, new CustomDouble(tmpCustDouble.val * 100d, false, 0));
            }
            if (SetData("RRwearM", KeyShort.Wear_RR_Bar, typeof(CustomDouble)))
            {
                CustomDouble tmpCustDouble = (CustomDouble)GlobalSimData.GetValue_DataDictionary(KeyShort.Wear_RR_Bar);
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_RR, new CustomDouble(tmpCustDouble.val * 100d, false, 0));
            }

            tempObj = GetData("BrakeABSactive");
            if (tempObj != null)
            {
                GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.ABS_Active, (Boolean)tempObj);
            }
            // DRS status steps. A value of 1 lights only the next-zone LED, 2 marks DRS as
            // allowed, and 3 or more marks it as allowed and active; 0 clears all three. For
            // example, 2 gives DRS false, allowed true and next zone false.
            tempObj = GetData("DRS_Status");
            if (tempObj != null)
            {
                int DRSStatus = Convert.ToInt32(tempObj);
                if (DRSStatus > 2)
                {
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.DRS, true);
                    GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.DRS_Active, true);
                } else
                {
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.DRS, false);
                    GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.DRS_Active, false);
                }

                if (DRSStatus > 1)
                {
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.DrsAllowed, true);
                    GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.DRS_Allowed, true);
                } else
                {
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.DrsAllowed, false);
                    GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.DRS_Allowed, false);
                }

                if (DRSStatus == 1)
                {
                    GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.DRS_NextZone, true);
                } else
                {
                    GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.DRS_NextZone, false);
                }
            }

            // rpm
            tempObj = GetData("RPM");
            if (tempObj != null)
            {
                GlobalSimData.UpdateRPM(Convert.ToDouble(tempObj), true);
            }

            // gear
            tempObj = GetData("Gear");
            if (tempObj != null)
            {
                GlobalSimData.UpdateGear(Convert.ToInt32(tempObj), "");
            }

            // speed
            tempObj = GetData("Speed");
            if (tempObj != null)
            {
                GlobalSimData.UpdateSpeedMeterPerSecond(Convert.ToDouble(tempObj));
            }

            tempObj = GetData("CarLeftRight");
            if (tempObj != null)
            {
                irsdk_CarLeftRight clr = (irsdk_CarLeftRight)tempObj;
                if ((clr == irsdk_CarLeftRight.Clear) || (clr == irsdk_CarLeftRight.Off))
                {
                    GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.Car_Left, false);
                    GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.Car_Right, false);
                }
                else if ((clr == irsdk_CarLeftRight.Left) || (clr == irsdk_CarLeftRight.twoCarsLeft))
                {
                    GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.Car_Left, true);
                    GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.Car_Right, false);
                }
                else if ((clr == irsdk_CarLeftRight.Right) || (clr == irsdk_CarLeftRight.twoCarsRight))
                {
                    GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.Car_Left, false);
                    GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.Car_Right, true);
                }
                else if (clr == irsdk_CarLeftRight.LeftRight)
                {
                    GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.Car_Left, true);
                    GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.Car_Right, true);
                }
            }

            // The YAML block is read again only when the header's update counter changes; a stored
            // value of -1 forces it.
            int new_iRacingSessionInfoUpdate = Header.SessionInfoUpdate;
            if (new_iRacingSessionInfoUpdate != last_SessInfo_Update)
            {
                this.isUpdateProcessed = false;
                // Compares the IDs from the previous parse with the stored ones. Right after
                // construction Weekend_Info is empty, so 0/0 is compared with -1/-1, and this
                // branch resets and records the counter.
                Weekend_Info.Info_Dict.TryGetValue("SessionID", out OBj);
                int newSessionID = Convert.ToInt32(OBj.Val);

                Weekend_Info.Info_Dict.TryGetValue("SubSessionID", out OBj);
                int newSubSessionID = Convert.ToInt32(OBj.Val);

                if ((newSessionID != SessionID) || (newSubSessionID != SubSessionID))
                {
                    Reset();
                    SessionID = newSessionID;
                    SubSessionID = newSubSessionID;
                    CreateRecSIDFolder();
                    last_SessInfo_Update = new_iRacingSessionInfoUpdate;
                }

                // SessionNum comes from telemetry, so it is known before the YAML is parsed, and
                // Update_WeekendInfo can pick the matching session. A change resets state and lets
                // the recording log a new session offset.
                SessionNum = Convert.ToInt16(GetData("SessionNum"));
                if (SessionNum != oldSessionNum)
                {
                    Reset();
                    oldSessionNum = SessionNum;
                    this.isWrittenSessionNumOffset = false;
                }

                // A counter lower than the last one, or no previous counter, resets state and
                // prepares a recording folder.
                if ((new_iRacingSessionInfoUpdate < last_SessInfo_Update) || (last_SessInfo_Update == -1))
                {
                    Reset();
                    CreateRecSIDFolder();
                    oldSessionNum = SessionNum;
                }

                // UpdateNum names the YAML file that Update_WeekendInfo writes or reads.
                UpdateNum = new_iRacingSessionInfoUpdate;

                // reset session info variables, which will be continuously
                // set at various points in the update loop
                Update_WeekendInfo();

                last_SessInfo_Update = new_iRacingSessionInfoUpdate;

                Weekend_Info.Info_Dict.TryGetValue("TrackDisplayName", out OBj);
                TrackName = OBj.Val.ToString();
                if (TrackName == "")
                {
                    Weekend_Info.Info_Dict.TryGetValue("TrackDisplayShortName", out OBj);
                    TrackName = OBj.Val.ToString();
                }

                Weekend_Info.Info_Dict.TryGetValue("TrackLength", out OBj);
                // TrackLength is stored in km with its unit split off, so '5.80 km' gives 5800 m.
                TrackSize = Convert.ToDouble(OBj.Val) * 1000d;

                Weekend_Info.Info_Dict.TryGetValue("TrackID", out OBj);
                TrackID = Convert.ToInt32(OBj.Val);

                Weekend_Info.Options_Dict.TryGetValue("QualifyScoring", out OBj);

                Curr_Session_Info.Info_Dict.TryGetValue("SessionLaps", out OBj);

                // SessionLaps 'unlimited' stays a string, while a number such as '30' parses to
                // 30.0 and converts to 30 laps.
                if (OBj.Val.ToString() == "unlimited")
                {
                    Unlimited_Laps = true;
                    lapsTotal = 0;
                }
                else
                {
                    Unlimited_Laps = false;
                    lapsTotal = Convert.ToInt32(OBj.Val);
                }

                Curr_Session_Info.Info_Dict.TryGetValue("SessionNumLapsToAvg", out OBj);
                N_LapsToAvg = Convert.ToInt16(OBj.Val);

                if (Curr_Session_Info.Info_Dict.TryGetValue("SessionType", out OBj) == false)
                {
                    Session = "Unknown";
                }
                else
                {
                    Session = (String)OBj.Val;
                }

                // Scoring type: a Race session ranks by race position, a non-zero laps-to-average
                // count ranks by that, and any other session ranks by best lap. The qualifying
                // grid order is dropped for the last two.
                if (Session == "Race")
                {
                    ScoringType = scoringType.RacePos;
                }
                else if (N_LapsToAvg != 0)
                {
                    ScoringType = scoringType.LapsToAvg;
                    qualyAbsolutPosDict = null;
                }
                else
                {
                    ScoringType = scoringType.Best_Lap;
                    qualyAbsolutPosDict = null;
                }
            }


            // Without a valid player index nothing below can run. The pass ends before the tick
            // check, so refreshLCD stays false.
            Object tmpObj = GetData("PlayerCarIdx");
            if (tmpObj == null)
            {
                GlobalSimData.AddIndexOutofRange("PlayerCarIdx=null", 0,0," @3304");
                return;
            }

            MyCar_idx = Convert.ToInt32(tmpObj);


            if (MyCar_idx < 0)
            {
                GlobalSimData.AddIndexOutofRange("MyCar_idx < 0", MyCar_idx, MyCar_idx, " @3312");
                return ;
            }

            // Session block. It runs once per YAML update and is retried on later passes until it
            // reaches its end, because isUpdateProcessed is set only there.
            if (!isUpdateProcessed)
            {
                if (this.isReset == true)
                {
                    if (GlobalSimData.GetSectorCount() != Sectors.Length && Sectors.Length != 0)
                    {
                        int[] calculatedSectors = new int[Sectors.Length];
                        for (int i = 0; i < Sectors.Length; i++)
                        {
                            double sector_distance = TrackSize * Sectors[i];
                            calculatedSectors[i] = Convert.ToInt32(sector_distance / 5d);
                        }
                        GlobalSimData.Clear(Sectors.Length, true, calculatedSectors);
                    }
                    else
                    {
                        GlobalSimData.Clear(1, true);
                    }

                    // The player must already be among the participants. Otherwise the pass stops
                    // here, and the block is retried on the next call.
                    if (!Curr_Session_Info.participants_Dict.ContainsKey(MyCar_idx))
                        return;

                    CarID = Curr_Session_Info.participants_Dict[MyCar_idx].CarID;
                    CarClassID = Curr_Session_Info.participants_Dict[MyCar_idx].CarClassID;

                    if(Curr_Session_Info.participants_Dict[MyCar_idx].CarScreenName != "")
                        CarName = Curr_Session_Info.participants_Dict[MyCar_idx].CarScreenName;
                    else
                        CarName = Curr_Session_Info.participants_Dict[MyCar_idx].CarScreenNameShort;

                    if (Curr_Session_Info.participants_Dict[MyCar_idx].CarClassShortName != "")
                        CarClass = Curr_Session_Info.participants_Dict[MyCar_idx].CarClassShortName;
                    else
                        CarClass = Curr_Session_Info.participants_Dict[MyCar_idx].CarClassID.ToString();

                    // Car and track are identified as 'CID_' and 'TID_' plus the numeric id, for
                    // example 'CID_67'.
                    GlobalSimData.CarTrackSessionChange(this.simID.ToString(), ("CID_" + CarID.ToString()), ("TID_" + TrackID.ToString()), Session, "", false);
                    GlobalSimData.SetCarName(CarName);
                    GlobalSimData.SetCarClassName(CarClass);

                    GlobalSimData.SetSessionName(Session);
                    GlobalSimData.SetTrackName(TrackName);

                    Curr_Session_Info.Info_Dict.TryGetValue("SessionLaps", out OBj);
                    if (OBj.Val.ToString() == "unlimited")
                    {
                        Unlimited_Laps = true;
                        lapsTotal = 0;
                    }
                    else
                    {
                        Unlimited_Laps = false;
                        lapsTotal = Convert.ToInt32(OBj.Val);
                    }

                    Curr_Session_Info.Info_Dict.TryGetValue("SessionTime", out OBj);
                    CustomTimes session_time;
                    if (OBj.Val.ToString() == "unlimited")
                    {
                        session_time = new CustomTimes();
                        Unlimited_Time = true;
                    }
                    else
                    {
                        session_time = new CustomTimes(Convert.ToDouble(OBj.Val));
                        Unlimited_Time = false;
                    }

                    // The race length uses both limits, laps only, or time only. When both are
                    // unlimited, no race length is set.
                    if (!Unlimited_Laps && !Unlimited_Time)
                    {
                        GlobalSimData.SetRaceLength(new RaceLength(lapsTotal, session_time));
                    }
                    else if (!Unlimited_Laps)
                    {
                        GlobalSimData.SetRaceLength(new RaceLength(lapsTotal));
                    }
                    else if (!Unlimited_Time)
                    {
                        GlobalSimData.SetRaceLength(new RaceLength(session_time));
                    }

                    // Shift point: the blink RPM when it is below the redline; otherwise halfway
                    // between the last shift light and the redline. For example, last light 7000
                    // and redline 7600 give 7300.
                    if (PlayerCarInfo.DriverCarSLBlinkRPM < PlayerCarInfo.DriverCarRedLine)
                    {
                        OSP_RPM = PlayerCarInfo.DriverCarSLBlinkRPM;
                    }
                    else
                    {
                        OSP_RPM = PlayerCarInfo.DriverCarSLLastRPM + ((PlayerCarInfo.DriverCarRedLine - PlayerCarInfo.DriverCarSLLastRPM) / 2d);
                    }

                    GlobalSimData.SetMaxGear(PlayerCarInfo.DriverCarGearNumForward);
                    GlobalSimData.SetMaxRPM(PlayerCarInfo.DriverCarRedLine);

                    Unit_Fuel fUnit = Unit_Fuel.Unknown;
                    // The fuel unit comes from the FuelLevel header unit text; an unrecognised
                    // text keeps Unknown.
                    if (VarHeaders.ContainsKey("FuelLevel"))
                    {
                        if (VarHeaders["FuelLevel"].Unit == "l")
                        {
                            fUnit = Unit_Fuel.Liters;
                        }
                        else if (VarHeaders["FuelLevel"].Unit == "kg")
                        {
                            fUnit = Unit_Fuel.Kilo;
                        }
                        else if (VarHeaders["FuelLevel"].Unit == "gal")
                        {
                            fUnit = Unit_Fuel.Gallons;
                        }
                    }

                    // Fuel density for unit conversion, with 0.75 kg per litre used when the
                    // session gives no positive value.
                    if (PlayerCarInfo.DriverCarFuelKgPerLtr > 0)
                    {
                        GlobalSimData.SetOriginalFuelUnit(fUnit, PlayerCarInfo.DriverCarFuelKgPerLtr);
                    }
                    else
                    {
                        GlobalSimData.SetOriginalFuelUnit(fUnit, 0.75d);
                    }

                    // 'unlimited' maps to -1, which the incident display shows as '--'.
                    Weekend_Info.Options_Dict.TryGetValue("IncidentLimit", out OBj);
                    if (OBj.Val.ToString() == "unlimited")
                    {
                        incidentLimit = -1;
                    }
                    else
                    {
                        incidentLimit = Convert.ToInt32(OBj.Val);
                    }
                }

                // Strength of field is the average rating of cars with a positive rating; for
                // example, 2000, 3000 and 0 give 2500. With no rated car it is 0.
                double IRating_Sum = 0d;
                int DriverCount = 0;
                foreach (int driverIndex in AllCarsDictionary.Keys)
                {
                    if(AllCarsDictionary[driverIndex].staticData != null)
                    {
                        if(AllCarsDictionary[driverIndex].staticData.IRating > 0)
                        {
                            IRating_Sum = IRating_Sum + AllCarsDictionary[driverIndex].staticData.IRating;
                            DriverCount = DriverCount + 1;
                        }
                    }
                }

                if (IRating_Sum > 0 && DriverCount > 0)
                {
                    this.strengthOfField = Convert.ToInt32(IRating_Sum / DriverCount);
                } else
                {
                    this.strengthOfField = 0;
                }

                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.SoF, new CustomInt(this.strengthOfField, false));
                // Drivers GlobalSimData already knows are skipped. New ones are added with their
                // completed-lap count from the results as the starting lap, plus their car, class,
                // name and 'Run' state.
                ICollection<int> driverIds = GlobalSimData.GetDriverIDs();
                foreach(KeyValuePair<int,Participant_Data> iRacingDriver in Curr_Session_Info.participants_Dict)
                {
                    if(!driverIds.Contains(iRacingDriver.Key))
                    {
                        int lastKnownLap = 0;
                        if (Curr_Session_Info.resultsPositions_Dict.ContainsKey(iRacingDriver.Key))
                            lastKnownLap = Curr_Session_Info.resultsPositions_Dict[iRacingDriver.Key].LapsComplete;

                        GlobalSimData.AddDriver(iRacingDriver.Key, lastKnownLap, TrackSize, iRacingDriver.Value.CarClassID.ToString());

                        if (iRacingDriver.Value.CarScreenName != "")
                            GlobalSimData.AddorUpdate_Drivers_InfoDict(iRacingDriver.Key, KeyShort.Car, iRacingDriver.Value.CarScreenName);
                        else
                            GlobalSimData.AddorUpdate_Drivers_InfoDict(iRacingDriver.Key, KeyShort.Car, iRacingDriver.Value.CarScreenNameShort);

                        if (iRacingDriver.Value.CarClassShortName != "")
                            GlobalSimData.AddorUpdate_Drivers_InfoDict(iRacingDriver.Key, KeyShort.CarClass, iRacingDriver.Value.CarClassShortName);
                        else
                            GlobalSimData.AddorUpdate_Drivers_InfoDict(iRacingDriver.Key, KeyShort.CarClass, iRacingDriver.Value.CarClassID.ToString());

                        GlobalSimData.AddorUpdate_Drivers_InfoDict(iRacingDriver.Key, KeyShort.Name, iRacingDriver.Value.UserName);
                        GlobalSimData.AddorUpdate_Drivers_InfoDict(iRacingDriver.Key, KeyShort.DriverState, "Run");
                    }
                }

                // Tells GlobalSimData the player index whenever it differs from what it holds.
                int? PlayerID = GlobalSimData.GetPlayerID();
                if (PlayerID != MyCar_idx)
                {
                    GlobalSimData.SetPlayerID(MyCar_idx);
                    GlobalSimData.SetLapDurationString(MyCar_idx);
                }

                if (this.isReset)
                {
                    // After a reset, the player's sector-one time is cleared and shown in the
                    // normal colour.
                    GlobalSimData.AddorUpdate_Drivers_InfoDict(MyCar_idx, KeyShort.CurS1, new CustomTimes());
                    GlobalSimData.AddorUpdate_Drivers_ColorDictionary(MyCar_idx, KeyShort.CurS1, ColorStyleNamesDisplay.NORMAL_OFFWHITE);
                }

                this.absolutPosDict = null;

                Boolean addNewLaps = false;

                // Catch-up from the results table: a car whose LapsComplete is ahead of its
                // LapsProcessed gets those laps from the results.
                foreach (int driverIndex in GlobalSimData.GetDriverIDs())
                {
                    if (Curr_Session_Info.resultsPositions_Dict.ContainsKey(driverIndex) && AllCarsDictionary.ContainsKey(driverIndex))
                    {
                        if (!AllCarsDictionary[driverIndex].CalculatedData.Finished)
                            GetFinishedState(driverIndex);
                        
                        if (AllCarsDictionary[driverIndex].CalculatedData.Finished)
                        {
                            if (this.absolutPosDict == null)
                                this.absolutPosDict = new Dictionary<int, int>();

                            this.absolutPosDict.Add(driverIndex, Curr_Session_Info.resultsPositions_Dict[driverIndex].Position);
                        }

                        if (AllCarsDictionary[driverIndex].CalculatedData.LapsProcessed<Curr_Session_Info.resultsPositions_Dict[driverIndex].LapsComplete)
                        {
                            AllCarsDictionary[driverIndex].CalculatedData.lapTimeChangedAt = 0d;

                            int numLaps = GlobalSimData.GetDriversLapCount(driverIndex);
                            // lapDiff compares the results with the laps GlobalSimData holds.
                            // LapsComplete 5 with 4 stored gives 2: AddEmptyLapsCompleted is
                            // called with 4 and lap 5 is added. With 5 stored it gives 1, and lap
                            // 5 is just added. With 6 stored it gives 0, and lap 5 is replaced
                            // with LastTime. A negative value changes nothing, and LapsProcessed
                            // stays behind.
                            int lapDiff = Curr_Session_Info.resultsPositions_Dict[driverIndex].LapsComplete + 1 - numLaps;

                            if (lapDiff > 0)
                            {
                                if (lapDiff > 1)
                                {
                                    GlobalSimData.AddEmptyLapsCompleted(driverIndex, Curr_Session_Info.resultsPositions_Dict[driverIndex].LapsComplete - 1);

                                    if ((Curr_Session_Info.resultsPositions_Dict[driverIndex].LastTime != Curr_Session_Info.resultsPositions_Dict[driverIndex].FastestTime) || (Curr_Session_Info.resultsPositions_Dict[driverIndex].FastestTime != Curr_Session_Info.resultsPositions_Dict[driverIndex].LapsComplete))
                                    {
                                        addNewLaps = true;
                                        GlobalSimData.iRacingReplaceLap(driverIndex, new CustomTimes(Curr_Session_Info.resultsPositions_Dict[driverIndex].FastestTime), Curr_Session_Info.resultsPositions_Dict[driverIndex].FastestLap);
                                    }
                                }
                                // In lone qualifying, other cars' LastTime is also recorded as
                                // their sector-one time.
                                if ((driverIndex != MyCar_idx) && ( Session == "Lone Qualify"))
                                {
                                    GlobalSimData.AddCurrentSector(driverIndex, new CustomTimes(Curr_Session_Info.resultsPositions_Dict[driverIndex].LastTime), 1);
                                }
                                    
                                addNewLaps = true;
                                CustomTimes finalValidCurrentLaptime;

                                if (Curr_Session_Info.resultsPositions_Dict[driverIndex].LastTime <= 0)
                                {
                                    Object lastBestCurrentLaptimeObj = GlobalSimData.GetValue_Drivers_InfoDict(driverIndex, KeyShort.LastLpt);
                                    CustomTimes lastBestCurrentLaptime;
                                    if (lastBestCurrentLaptimeObj != null)
                                        lastBestCurrentLaptime = (CustomTimes)lastBestCurrentLaptimeObj;
                                    else
                                        lastBestCurrentLaptime = new CustomTimes();

                                    lastBestCurrentLaptime.inValid = true;
                                    finalValidCurrentLaptime = new CustomTimes(Curr_Session_Info.resultsPositions_Dict[driverIndex].LastTime);


                                }
                                else
                                {
                                    finalValidCurrentLaptime = new CustomTimes(Curr_Session_Info.resultsPositions_Dict[driverIndex].LastTime);
                                }

                                
                                addNewLaps = true;

                                // Laps taken from the results are added as confirmed, and
                                // LapsProcessed moves up so the same lap is not taken again.
                                GlobalSimData.AddLap(driverIndex, finalValidCurrentLaptime, Curr_Session_Info.resultsPositions_Dict[driverIndex].LapsComplete, Confirmed.LapAndFinalSectorConfirmed);
                                AllCarsDictionary[driverIndex].CalculatedData.LapsProcessed = Curr_Session_Info.resultsPositions_Dict[driverIndex].LapsComplete;
                            } else if (lapDiff == 0)
                            {
                                addNewLaps = true;
                                GlobalSimData.iRacingReplaceLap(driverIndex, new CustomTimes(Curr_Session_Info.resultsPositions_Dict[driverIndex].LastTime), Curr_Session_Info.resultsPositions_Dict[driverIndex].LapsComplete);
                                AllCarsDictionary[driverIndex].CalculatedData.LapsProcessed = Curr_Session_Info.resultsPositions_Dict[driverIndex].LapsComplete;
                            }
                        } else if (Curr_Session_Info.resultsPositions_Dict[driverIndex].FastestTime > 0)
                        {
                            // With no new laps, a changed fastest time in the results replaces the
                            // stored lap at its FastestLap number. The times are compared in
                            // milliseconds.
                            CustomTimes tmpFastestTime = GlobalSimData.GetBestLaptime(driverIndex);
                            CustomTimes newFastestTime = new CustomTimes(Curr_Session_Info.resultsPositions_Dict[driverIndex].FastestTime);

                            if(tmpFastestTime.totalTimeInMS != newFastestTime.totalTimeInMS)
                            {
                                addNewLaps = true;
                                GlobalSimData.iRacingReplaceLap(driverIndex, newFastestTime, Curr_Session_Info.resultsPositions_Dict[driverIndex].FastestLap);
                            }
                        }
                    }
                }

                // Positions and gaps are recomputed after a reset or when laps changed,
                // qualifying-style or race-style according to ScoringType.
                if (this.isReset || addNewLaps)
                {
                    if (ScoringType == scoringType.Best_Lap)
                    {
                        GlobalSimData.UpdatePositionsQualyStyle();
                        GlobalSimData.UpdateGapsQualyStyle();
                    }
                    else if (ScoringType == scoringType.RacePos)
                    {
                        GlobalSimData.UpdatePositionsRaceStyle(this.absolutPosDict);
                        GlobalSimData.UpdateGapsRaceStyle(1);
                    }
                }

                // Clearing isReset here lets Reset run again on the next change.
                this.isReset = false;
                this.isUpdateProcessed = true;
            }
           

            // The per-tick section runs only for a new tick count. oldOffsetLatest is updated only
            // at the very end, so a pass that stops early is attempted again on the next call.
            int new_iRacingOffsetLatest = Header.GetLatestTicks;
            if(oldOffsetLatest == new_iRacingOffsetLatest)
            {
                return;
            }

            if (this.Recording)
            {
                if (!this.isWrittenRecHeader)
                {
                    // Ticks per recorded frame: a 60 Hz tick rate at 20 FPS gives 3. When the tick
                    // rate is below FPS, FPS is lowered to it before the file header is written,
                    // and the ratio, computed first, comes out as 0.
                    this.RecTickRatio = (int)(Header.TickRate / (double)this.FPS);

                    if(Header.TickRate < FPS)
                    {
                        FPS = Header.TickRate;
                    }
                }

                // A snapshot is taken once the previous pass's tick count is more than
                // RecTickRatio ahead of the last recorded one. With ratio 3 and a last record at
                // 100, the next comes at 104 or later.
                if ((oldOffsetLatest - RecordTicks) > this.RecTickRatio)
                {
                    this.mmf_Safe_Var_Buffer();
                    RecordTicks = oldOffsetLatest;
                }
            }


            // The player index is checked again, since this part also runs on passes where the
            // session block was skipped.
            int? PlayerID1 = GlobalSimData.GetPlayerID();
            if (PlayerID1 != MyCar_idx)
            {
                GlobalSimData.SetPlayerID(MyCar_idx);
                GlobalSimData.SetLapDurationString(MyCar_idx);
            }

            oldElapsed = Elapsedtime;
            TimeLeft = Convert.ToDouble(GetData("SessionTimeRemain"));
            Elapsedtime = Convert.ToDouble(GetData("SessionTime"));

            // A jump back of more than 4 s, for example from 120 to 110, is handled like a new
            // session: state is reset and the pass ends.
            if (oldElapsed > Elapsedtime + 4d)
            {
                Reset();
                return;
            }

            // Only forward time is processed. While the time stands still, the pass ends without
            // refreshLCD.
            if (oldElapsed < Elapsedtime)
            {
                UpdateDelta = Elapsedtime - oldElapsed;
            } else
            {
                UpdateDelta = 0d;


                return;
            }

            // Time left is published only when the session has a time limit.
            if (!Unlimited_Time)
            {
                GlobalSimData.UpdateTimeLeft(new CustomTimes(TimeLeft, false, 1, false));
            }


            // The integer passes through UInt32 so its bits map onto the uint flag enum unchanged.
            EngineWarnings warnings = (EngineWarnings)(UInt32)Convert.ToInt32(GetData("EngineWarnings"));

            if (warnings.HasFlag(EngineWarnings.PitSpeedLimiter))
            {
                GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.PitLimiter, true);
            } else
            {
                GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.PitLimiter, false);
            }
            if (warnings.HasFlag(EngineWarnings.WaterTempWarning))
            {
                GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.isOverheating, true);
            }
            else
            {
                GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.isOverheating, false);
            }

            SessionFlags flags = (SessionFlags)(UInt32)Convert.ToInt32(GetData("SessionFlags"));

            if (flags.HasFlag(SessionFlags.yellow))
            {
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.YellowFlag, true);
            }
            else
            {
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.YellowFlag, false);
            }

            if (flags.HasFlag(SessionFlags.yellowWaving))
            {
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.DoubleYellow, true);
            }
            else
            {
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.DoubleYellow, false);
            }

            if (flags.HasFlag(SessionFlags.blue))
            {
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlueFlag, true);
            }
            else
            {
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlueFlag, false);
            }

            if (flags.HasFlag(SessionFlags.red))
            {
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.RedFlag, true);
            }
            else
            {
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.RedFlag, false);
            }

            // Both the black and the disqualify bit light the black flag.
            if (flags.HasFlag(SessionFlags.black) || flags.HasFlag(SessionFlags.disqualify))
            {
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlackFlag, true);
            }
            else
            {
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlackFlag, false);
            }

            if (flags.HasFlag(SessionFlags.green))
            {
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.GreenFlag, true);
            }
            else
            {
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.GreenFlag, false);
            }

            if (flags.HasFlag(SessionFlags.white))
            {
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.WhiteFlag, true);
            }
            else
            {
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.WhiteFlag, false);
            }

            if (flags.HasFlag(SessionFlags.checkered))
            {
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.ChequeredFlag, true);
            }
            else
            {
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.ChequeredFlag, false);
            }

            // The race start is detected only on a direct change from Warmup to Racing under race
            // scoring. Every known car gets lap 1, starting at the midpoint estimate; for example,
            // time 300.10 with a 0.10 s step gives 300.05. Each car's lap validity is cleared.
            S_state = (SessionState)GetData("SessionState");
            if (ScoringType == scoringType.RacePos)
            {
                if (S_state == SessionState.Racing && oldSessionState == SessionState.Warmup)
                {
                    RaceStartET = Elapsedtime - (UpdateDelta / 2d);
                    foreach (int driverIndex in AllCarsDictionary.Keys)
                    {
                        AllCarsDictionary[driverIndex].CalculatedData.LapStartET = this.RaceStartET;
                        AllCarsDictionary[driverIndex].CalculatedData.Lap = 1;

                        if (this.lastValidCarData[driverIndex] != null)
                            this.lastValidCarData[driverIndex].inValid = false;
                    }

                    GlobalSimData.RaceStart();
                }
            }
            oldSessionState = S_state;

            // Per-car arrays from the newest row, indexed by car index below.
            int[] CarIdxLapCompleted = GetData("CarIdxLapCompleted") as int[];
            float[] CarIdxLastLapTime = GetData("CarIdxLastLapTime") as float[];
            int[] CarIdxLap = GetData("CarIdxLap") as int[];
            float[] CarIdxLapDistPct = GetData("CarIdxLapDistPct") as float[];

            // Raw surface codes are cast one by one to TrackLocation, keeping -1 as NotInWorld.
            int [] tmpArray = GetData("CarIdxTrackSurface") as int[];
            TrackLocation[] CarIdxTrackSurface = new TrackLocation[tmpArray.Length];
            for (int i = 0; i < tmpArray.Length; i++) CarIdxTrackSurface[i] = (TrackLocation)tmpArray[i];
            
            bool[] CarIdxOnPitRoad = GetData("CarIdxOnPitRoad") as bool[];
            int[] CarIdxPosition = GetData("CarIdxPosition") as int[];
            int[] CarIdxClassPosition = GetData("CarIdxClassPosition") as int[];
            int[] CarIdxF2Time = GetData("CarIdxF2Time") as int[];
            int[] CarIdxPaceLine = GetData("CarIdxPaceLine") as int[];
            int[] CarIdxPaceRow = GetData("CarIdxPaceRow") as int[];
            int[] CarIdxPaceFlags = GetData("CarIdxPaceFlags") as int[];

            Boolean[] CarIdxP2P_Status = GetData("CarIdxP2P_Status") as Boolean[];
            int[] CarIdxP2P_Count = GetData("CarIdxP2P_Count") as int[];
            int[] CarIdxRPM = GetData("CarIdxRPM") as int[];
            int[] CarIdxGear = GetData("CarIdxGear") as int[];

            // Watched controls are compared only while the player car is in the world.
            if (CarIdxTrackSurface[MyCar_idx] != TrackLocation.NotInWorld){
                // update all informations where devices are attached.
                this.CheckLastValDict();
            }

            //update hybrids values
            tempObj = GetData("EnergyERSBatteryPct");
            // Battery fraction is published as a bar value and as a percentage with one decimal,
            // so 0.42 becomes 42.0.
            if (tempObj != null)
            {
                double Battery_Bar = Convert.ToDouble(tempObj);
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Bat_Lvl_Bar, Battery_Bar);
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Bat_Lvl, new CustomDouble(Battery_Bar * 100d, false, 1));
            }

            bool GotHybridData = true;
            tempObj = GetData("EnergyBatteryToMGU_KLap");
            if (tempObj != null)
            {
                K_used = Convert.ToDouble(tempObj);
            }
            else
            {
                GotHybridData = false;
                K_used = 0d;
            }

            tempObj = GetData("EnergyMGU_KLapDeployPct");
            if (tempObj != null)
            {
                K_percent = Convert.ToDouble(tempObj);
            }
            else
            {
                GotHybridData = false;
                K_percent = 0d;
            }

            // K_Max is the lap allowance derived from energy used and fraction deployed: 1,500,000
            // used at 0.5 gives 3,000,000. Used and remaining energy are published divided by
            // 10000, which gives 150 and 150 here, with the fractions as bars. K_Max keeps its
            // last value when either input is zero.
            if (GotHybridData)
            {
                try
                {
                    if (K_used > 0d && K_percent > 0d)
                    {
                        this.K_Max = this.K_used / this.K_percent;
                    }
                } catch
                {
                    this.K_percent = 0d;
                }

                this.E_LapUsed_Percent = this.K_percent;
                this.E_LapLeft_Percent = 1d - this.K_percent;
                this.E_LapUsed = this.K_used / 10000d;
                this.E_LapLeft = (this.K_Max - this.K_used) / 10000d;
                this.Kers = this.E_LapLeft;

                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_LapUsed, new CustomDouble(this.E_LapUsed, false, 1));
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_LapUsed_Bar, new CustomDouble(this.E_LapUsed_Percent, false, 1));
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_LapLeft, new CustomDouble(this.E_LapLeft, false, 1));
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_LapLeft_Bar,new CustomDouble(this.E_LapLeft_Percent, false, 1));
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Kers, new CustomDouble(this.Kers, false, 1));
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Kers_Bar, new CustomDouble(this.E_LapLeft, false, 1));
            }
            else
            {
                this.K_used = 0d;
        	    this.K_percent = 0d;
        	    this.K_Max = 0d;
            }

            
            //Push2Pass
            if (CarIdxP2P_Count[MyCar_idx] >= 0)
            {
                // A negative push-to-pass count is treated as none available. Otherwise 'On' is
                // shown while active, and the remaining count when not.
                this.Push2Pass_Count = CarIdxP2P_Count[MyCar_idx];
                this.Push2Pass_Active = CarIdxP2P_Status[MyCar_idx];
                if (CarIdxP2P_Status[MyCar_idx])
                {
                	GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Push2Pass, "On");
                } else
                {
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Push2Pass, new CustomInt(CarIdxP2P_Count[MyCar_idx], false));
                }
                
            } else
            {
                this.Push2Pass_Count = 0;
                this.Push2Pass_Active = false;
            }

            //fuel
            int LapCompleted = Convert.ToInt32(GetData("LapCompleted"));

            // Completed laps and fuel read through Convert, so a missing variable counts as 0.
            Double FuelLevel = Convert.ToDouble(GetData("FuelLevel"));
            Double FuelLevelPct = Convert.ToDouble(GetData("FuelLevelPct"));

            // Fuel is updated only when the level or the percentage is positive. The lap position
            // passed is the lap fraction, or the sum of completed laps and fraction when either of
            // them is negative.
            if ((FuelLevel > 0) || (FuelLevelPct > 0))
            {
	            if((CarIdxLapCompleted[MyCar_idx]>= 0 && (CarIdxLapDistPct[MyCar_idx]>= 0)))
		        {
		            GlobalSimData.UpdateFuel(FuelLevel, LapCompleted, CarIdxLapDistPct[MyCar_idx], FuelLevelPct);
	            }else
		        {
		            GlobalSimData.UpdateFuel(FuelLevel, LapCompleted, (CarIdxLapCompleted[MyCar_idx] + CarIdxLapDistPct[MyCar_idx]), FuelLevelPct);
	            }
            }
            // Main per-car pass over the drivers GlobalSimData knows that also exist in
            // AllCarsDictionary. absolutPosDict is rebuilt from scratch for the race-style
            // position update at the end.
            this.absolutPosDict = null;
            Boolean addNewLaps1 = false;
            foreach (int driverIndex in GlobalSimData.GetDriverIDs())
            {
                if (AllCarsDictionary.ContainsKey(driverIndex))
                {
                    if(lastValidCarData[driverIndex] != null)
                    {
                        // Confirms a lap from the lap-time array. When the stored sample shows
                        // exactly one more completed lap than processed, and the current lap began
                        // more than 10 s ago, the array's last lap time replaces that lap. A
                        // non-positive time becomes an empty time.
                        if((AllCarsDictionary[driverIndex].CalculatedData.LapsProcessed + 1) == lastValidCarData[driverIndex].lapCompleted)
                        {
                            if((AllCarsDictionary[driverIndex].CalculatedData.LapStartET + 10d) < Elapsedtime)
                            { 
                                AllCarsDictionary[driverIndex].CalculatedData.lapTimeChangedAt = 0d;

                                CustomTimes finalValidCurrentLaptime;
                                if (CarIdxLastLapTime[driverIndex] > 0)
                                {
                                    finalValidCurrentLaptime = new CustomTimes(CarIdxLastLapTime[driverIndex], true);
                                }
                                else
                                {
                                    finalValidCurrentLaptime = new CustomTimes();
                                }
                                addNewLaps1 = true;
                                GlobalSimData.iRacingReplaceLap(driverIndex, finalValidCurrentLaptime, lastValidCarData[driverIndex].lapCompleted);
                                AllCarsDictionary[driverIndex].CalculatedData.LapsProcessed = lastValidCarData[driverIndex].lapCompleted;
                            }
                        }
                    }
                    
                    // A finished car only contributes its position: from the results row if it has
                    // one, otherwise from GlobalSimData.
                    if(AllCarsDictionary[driverIndex].CalculatedData.Finished)
                    {
                        int? absolutPos = null;
                        if(Curr_Session_Info.resultsPositions_Dict.ContainsKey(driverIndex))
                            absolutPos = Curr_Session_Info.resultsPositions_Dict[driverIndex].Position;

                        if(!absolutPos.HasValue)
                            absolutPos = GlobalSimData.GetPosByDriverId(driverIndex);

                        if(absolutPos.HasValue)
                        {
                            if (this.absolutPosDict == null)
                                this.absolutPosDict = new Dictionary<int, int>();

                            this.absolutPosDict.Add(driverIndex, absolutPos.Value);
                        }
                    } else
                    {
                        Boolean inValid = false;
                        // Player incidents are shown as 'count/limit', or 'count/--' without a
                        // limit, for example '3/17'. In lone qualifying an increase invalidates
                        // the current lap.
                        if (driverIndex == MyCar_idx)
                        {
                            Object tmpObj1 = GetData("PlayerCarMyIncidentCount");
                            int newIncCount = Convert.ToInt32(tmpObj1);
                            if (newIncCount > 0)
                            {
                                if (this.Player_IncidentCount != newIncCount)
                                {
                                    if ((this.Player_IncidentCount < newIncCount) && (Session == "Lone Qualify"))
                                    {
                                        inValid = true;
                                        if (this.lastValidCarData[driverIndex] != null)
                                            this.lastValidCarData[driverIndex].inValid = true;
                                    }
                                    
                                    this.Player_IncidentCount = newIncCount;                        
                                }

                            }
                            string incCount;
                            if(this.incidentLimit < 0)
                            {
                                incCount = this.Player_IncidentCount.ToString() + "/--";
                            } else
                            {
                                incCount = this.Player_IncidentCount.ToString() + "/" + this.incidentLimit.ToString();
                            }
                            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Incidents, incCount);
                        }

                        // A car out of the world is skipped. If it just left, its lap is marked
                        // invalid.
                        if (CarIdxTrackSurface[driverIndex] == TrackLocation.NotInWorld)
                        {
                            if(lastValidCarData[driverIndex] != null)
                                if (lastValidCarData[driverIndex].trackLocation != CarIdxTrackSurface[driverIndex])
                                    lastValidCarData[driverIndex].inValid = true;

                            continue;
                        }

                        // Total distance in laps: 4 completed plus 0.25 gives 4.25.
                        double dOffset = CarIdxLapCompleted[driverIndex] + CarIdxLapDistPct[driverIndex];

                        // The new record starts invalid. Its -1 values give an old offset of -2
                        // and a time difference of 0, so for a car already on its lap the speed
                        // check yields infinity and takes the jump branch.
                        if (lastValidCarData[driverIndex] == null)
                        {
                            lastValidCarData[driverIndex] = new testCarData();
                            lastValidCarData[driverIndex].trackLocation = CarIdxTrackSurface[driverIndex];
                            lastValidCarData[driverIndex].lapCompleted = -1;
                            lastValidCarData[driverIndex].lap = -1;
                            lastValidCarData[driverIndex].lapDistPct = -1f;
                            lastValidCarData[driverIndex].onPitRoad = false;
                            lastValidCarData[driverIndex].elapsedTime = Elapsedtime;
                            lastValidCarData[driverIndex].inValid = true;
                        }
                        if (lastValidCarData[driverIndex] != null)
                        {
                            // Going off track invalidates the lap in lone qualifying and in
                            // laps-to-average scoring.
                            if ((lastValidCarData[driverIndex].trackLocation != CarIdxTrackSurface[driverIndex]) && (CarIdxTrackSurface[driverIndex] == TrackLocation.OffTrack))
                            {
                                if(( Session == "Lone Qualify") || (ScoringType == scoringType.LapsToAvg))
                                {
                                    inValid = true;
                                    lastValidCarData[driverIndex].inValid = true;
                                }
                            }

                            // Position of the last accepted sample in laps, compared with the
                            // current one to measure movement.
                            double oldOffset = lastValidCarData[driverIndex].lapCompleted + lastValidCarData[driverIndex].lapDistPct;

                            double diffOffset = dOffset - oldOffset;

                            // Estimated speed in m/s: 0.01 of a 5000 m lap covered in 0.05 s is
                            // 1000 m/s.
                            double diffVelocity = (TrackSize * diffOffset) / (Elapsedtime - lastValidCarData[driverIndex].elapsedTime);

                            // Above 110 m/s in either direction the move counts as a jump, and the
                            // lap becomes invalid. If the completed-lap count moved ahead of
                            // LapsProcessed, this pass uses the stored lap counters so the jump
                            // adds no lap, and the stored sample is kept. Otherwise the new sample
                            // is stored.
                            if ((diffVelocity > 110d) || (diffVelocity < -110d)){
                                inValid = true;
                                lastValidCarData[driverIndex].inValid = true;

                                if (AllCarsDictionary[driverIndex].CalculatedData.LapsProcessed < CarIdxLapCompleted[driverIndex])
                                {
                                    CarIdxLapCompleted[driverIndex] = lastValidCarData[driverIndex].lapCompleted;
                                    CarIdxLap[driverIndex] = lastValidCarData[driverIndex].lap;
                                }
                                else
                                {
                                    lastValidCarData[driverIndex].trackLocation = CarIdxTrackSurface[driverIndex];
                                    lastValidCarData[driverIndex].lapCompleted = CarIdxLapCompleted[driverIndex];
                                    lastValidCarData[driverIndex].lap = CarIdxLap[driverIndex];
                                    lastValidCarData[driverIndex].lapDistPct = CarIdxLapDistPct[driverIndex];
                                    lastValidCarData[driverIndex].onPitRoad = CarIdxOnPitRoad[driverIndex];
                                    lastValidCarData[driverIndex].elapsedTime = Elapsedtime;
                                }
                            } else
                            {
                                lastValidCarData[driverIndex].trackLocation = CarIdxTrackSurface[driverIndex];
                                lastValidCarData[driverIndex].lapCompleted = CarIdxLapCompleted[driverIndex];
                                lastValidCarData[driverIndex].lap = CarIdxLap[driverIndex];
                                lastValidCarData[driverIndex].lapDistPct = CarIdxLapDistPct[driverIndex];
                                lastValidCarData[driverIndex].onPitRoad = CarIdxOnPitRoad[driverIndex];
                                lastValidCarData[driverIndex].elapsedTime = Elapsedtime;
                            }
                        }
                        // Before the start of a race, cars take their qualifying position as the
                        // grid order.
                        if ((S_state < SessionState.Racing) && (ScoringType == scoringType.RacePos) && (qualyAbsolutPosDict != null) && qualyAbsolutPosDict.ContainsKey(driverIndex))
                        {
                            if (this.absolutPosDict == null)
                                this.absolutPosDict = new Dictionary<int, int>();

                            this.absolutPosDict.Add(driverIndex, qualyAbsolutPosDict[driverIndex]);
                            addNewLaps1 = true;
                        } else {
                            // Records when a new positive last-lap time appeared; the confirmation
                            // step clears this when it uses the time.
                            if (AllCarsDictionary[driverIndex].CalculatedData.lastLapTimeFromArray != CarIdxLastLapTime[driverIndex])
                            {
                                AllCarsDictionary[driverIndex].CalculatedData.lastLapTimeFromArray = CarIdxLastLapTime[driverIndex];
                                if(CarIdxLastLapTime[driverIndex] > 0f)
                                {
                                    AllCarsDictionary[driverIndex].CalculatedData.lapTimeChangedAt = Elapsedtime;
                                }
                            }

                            // GlobalSimData holding fewer laps than completed + 1 means a lap has
                            // just finished. Current delta values are copied into the delta
                            // dictionaries before the lap is added as unconfirmed with its
                            // validity, and validity then resets for the new lap.
                            int numLaps = GlobalSimData.GetDriversLapCount(driverIndex);
                            if (numLaps < CarIdxLapCompleted[driverIndex] + 1)
                            {
                                addNewLaps1 = true;

                                double lapTimeDouble2;
                                if ((AllCarsDictionary[driverIndex].CalculatedData.LapStartET > 0))
                                {
                                    // Estimated lap time: midpoint of the last step minus the lap
                                    // start. For example, 190.10 - 0.05 - 100.05 gives 90.00.
                                    lapTimeDouble2 = Elapsedtime - (UpdateDelta/2d) - AllCarsDictionary[driverIndex].CalculatedData.LapStartET;

                                }
                                else
                                {
                                    lapTimeDouble2 = 0;
                                }

                                Object tmpObj2 = GlobalSimData.GetValue_Drivers_InfoDict(driverIndex, KeyShort.DffBest);
                                if (tmpObj2 != null)
                                {
                                    GlobalSimData.AddorUpdate_Drivers_DeltaDictionary(driverIndex, KeyShort.BestLpt, (CustomTimes)tmpObj2);
                                }

                                tmpObj2 = GlobalSimData.GetValue_Drivers_InfoDict(driverIndex, KeyShort.DeltaClassBest);
                                if (tmpObj2 != null)
                                {
                                    GlobalSimData.AddorUpdate_Drivers_DeltaDictionary(driverIndex, KeyShort.ClassBestLaptime, (CustomTimes)tmpObj2);
                                }

                                tmpObj2 = GlobalSimData.GetValue_Drivers_InfoDict(driverIndex, KeyShort.DffSB);
                                if (tmpObj2 != null)
                                {
                                    GlobalSimData.AddorUpdate_Drivers_DeltaDictionary(driverIndex, KeyShort.SBlpt, (CustomTimes)tmpObj2);
                                }
                                if (driverIndex == MyCar_idx)
                                {
                                    tmpObj2 = GlobalSimData.GetValue_DataDictionary(KeyShort.DffLast);
                                    if (tmpObj2 != null)
                                    {
                                        GlobalSimData.AddorUpdate_DeltaDictionary(KeyShort.LastLpt, (CustomTimes)tmpObj2);
                                    }
                                    tmpObj2 = GlobalSimData.GetValue_DataDictionary(KeyShort.DffPB);
                                    if (tmpObj2 != null)
                                    {
                                        GlobalSimData.AddorUpdate_DeltaDictionary(KeyShort.PBlpt, (CustomTimes)tmpObj2);
                                    }
                                }
                                GlobalSimData.AddLap(driverIndex, new CustomTimes(lapTimeDouble2, lastValidCarData[driverIndex].inValid || inValid, 3, false), CarIdxLapCompleted[driverIndex], Confirmed.Unconfirmed);
                                lastValidCarData[driverIndex].inValid = false;

                            }

                            // The lap number went up: the previous start is kept, and the new lap
                            // is dated at the midpoint of the last step.
                            if (CarIdxLap[driverIndex] > AllCarsDictionary[driverIndex].CalculatedData.Lap)
                            {
                                addNewLaps1 = true;

                                AllCarsDictionary[driverIndex].CalculatedData.Last_LapStartET = AllCarsDictionary[driverIndex].CalculatedData.LapStartET;
                                AllCarsDictionary[driverIndex].CalculatedData.LapStartET = Elapsedtime - (UpdateDelta/2d);
                                AllCarsDictionary[driverIndex].CalculatedData.Lap = CarIdxLap[driverIndex];
                                lastValidCarData[driverIndex].inValid = false;

                                // With a lap limit, a car that has completed lapsTotal laps is
                                // finished, for example 30 of 30.
                                if (!Unlimited_Laps && CarIdxLapCompleted[driverIndex] >= lapsTotal)
                                {
                                    AllCarsDictionary[driverIndex].CalculatedData.Finished = true;
                                    continue;
                                }

                                // After Racing, crossing the line finishes the car, and its
                                // position comes from the results or from GlobalSimData.
                                if ((S_state > SessionState.Racing) && (!AllCarsDictionary[driverIndex].CalculatedData.Finished))
                                {
                                    AllCarsDictionary[driverIndex].CalculatedData.Finished = true;
                                    int? absolutPos = null;
                                    if (Curr_Session_Info.resultsPositions_Dict.ContainsKey(driverIndex))
                                        absolutPos = Curr_Session_Info.resultsPositions_Dict[driverIndex].Position;

                                    if (!absolutPos.HasValue)
                                        absolutPos = GlobalSimData.GetPosByDriverId(driverIndex);

                                    if (absolutPos.HasValue)
                                    {
                                        if (this.absolutPosDict == null)
                                            this.absolutPosDict = new Dictionary<int, int>();

                                        this.absolutPosDict.Add(driverIndex, absolutPos.Value);
                                    }
                                    continue;
                                }
                            } else if (CarIdxLap[driverIndex] < AllCarsDictionary[driverIndex].CalculatedData.Lap)
                            {
                                // The lap number went down. The player's fuel history is reset.
                                // With a positive lap, the laps from that number on are removed
                                // and the previous lap start is restored; otherwise all current
                                // timing for the car is cleared.
                                if(driverIndex == MyCar_idx)
                                {
                                    GlobalSimData.ResetFuel(false);
                                }

                                if (CarIdxLap[driverIndex] > 0)
                                {
                                    GlobalSimData.RemoveLaps(driverIndex, CarIdxLap[driverIndex],-1,true);
                                    AllCarsDictionary[driverIndex].CalculatedData.Lap = CarIdxLap[driverIndex];
                                    AllCarsDictionary[driverIndex].CalculatedData.LapStartET = AllCarsDictionary[driverIndex].CalculatedData.Last_LapStartET;
                                } else {
                                    AllCarsDictionary[driverIndex].CalculatedData.Lap = 0;
                                    AllCarsDictionary[driverIndex].CalculatedData.LapStartET = 0;
                                    AllCarsDictionary[driverIndex].CalculatedData.Lap = 0;

                                    GlobalSimData.SetLapDurationString(driverIndex);
                                    GlobalSimData.AddorUpdate_Drivers_InfoDict(driverIndex, KeyShort.CurLpt, new CustomTimes());
                                    GlobalSimData.AddorUpdate_Drivers_InfoDict(driverIndex, KeyShort.CurS1, new CustomTimes());
                                    GlobalSimData.AddorUpdate_Drivers_InfoDict(driverIndex, KeyShort.DffBest, new CustomTimes());
                                    GlobalSimData.AddorUpdate_Drivers_InfoDict(driverIndex, KeyShort.DffSB, new CustomTimes());

                                    if (driverIndex == MyCar_idx)
                                    {
                                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.DffLast, new CustomTimes());
                                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.DffPB, new CustomTimes());
                                    }
                                    else
                                    {
                                        GlobalSimData.AddorUpdate_Drivers_InfoDict(driverIndex, KeyShort.DffLast, new CustomTimes());
                                        GlobalSimData.AddorUpdate_Drivers_InfoDict(driverIndex, KeyShort.DffPB, new CustomTimes());
                                    }
                                }
                            }

                            
                            // For cars in the world with a lap fraction up to 1, the sector is the
                            // highest i with fraction >= Sectors[i - 1]. With [0, 0.35, 0.7], 0.5
                            // gives sector 2, and a negative fraction gives sector 1.
                            if ((int)CarIdxTrackSurface[driverIndex] > -1 && CarIdxLapDistPct[driverIndex] <= 1d)  
                            {
                                addNewLaps1 = true;
                                if (CarIdxLapDistPct[driverIndex] < 0f)
                                {
                                    AllCarsDictionary[driverIndex].CalculatedData.Sector = 1;
                                } else {
                                    for(int i = Sectors.Length; i > 0; i--) { 
                                        if (CarIdxLapDistPct[driverIndex] >= Sectors[i - 1])
                                        {
                                            AllCarsDictionary[driverIndex].CalculatedData.Sector = i;
                                            break;
                                        }
                                    }
                                }

                                // On pit road the state is Box in the stall and FastLane anywhere
                                // else; off pit road it stays None.
                                PitState pit_state = PitState.None;
                                if (CarIdxOnPitRoad[driverIndex])
                                {
                                    if (CarIdxTrackSurface[driverIndex] == TrackLocation.InPitStall)
                                    {
                                        pit_state = PitState.Box;
                                    } else
                                    {
                                        pit_state = PitState.FastLane;
                                    }
                                }

                                // A negative dOffset means there is no lap position yet, so an
                                // empty invalid time is shown instead of a running one.
                                if (dOffset >= 0)
                                {
                                    double lapTimeDouble2;
                                    if ((AllCarsDictionary[driverIndex].CalculatedData.LapStartET > 0))
                                    {
                                        lapTimeDouble2 = Elapsedtime - (UpdateDelta / 2d) - AllCarsDictionary[driverIndex].CalculatedData.LapStartET;

                                    }
                                    else
                                    {
                                        lapTimeDouble2 = 0;
                                    }

                                    if (CarIdxLapDistPct[driverIndex] < 0f)
                                    {
                                        GlobalSimData.UpdateCurrentLapTime(driverIndex, new CustomTimes(lapTimeDouble2, (lastValidCarData[driverIndex].inValid || inValid), 1, false), AllCarsDictionary[driverIndex].CalculatedData.Sector, 0d, pit_state);
                                    } else
                                    {
                                        GlobalSimData.UpdateCurrentLapTime(driverIndex, new CustomTimes(lapTimeDouble2, (lastValidCarData[driverIndex].inValid || inValid), 1, false), AllCarsDictionary[driverIndex].CalculatedData.Sector, CarIdxLapDistPct[driverIndex], pit_state);
                                    }
                                }
                                else
                                {
                                    GlobalSimData.UpdateCurrentLapTime(driverIndex, new CustomTimes(0, true), AllCarsDictionary[driverIndex].CalculatedData.Sector, 0d, pit_state, false);
                                }
                            }
                        }
                    }
                }
            }

            // Positions and gaps are recomputed once for all cars if any lap, sector or grid value
            // changed in this pass.
            if(addNewLaps1)
            {
                if (ScoringType == scoringType.Best_Lap)
                {
                    GlobalSimData.UpdatePositionsQualyStyle();
                    GlobalSimData.UpdateGapsQualyStyle();
                }
                else if (ScoringType == scoringType.RacePos)
                {
                    GlobalSimData.UpdatePositionsRaceStyle(this.absolutPosDict);
                    GlobalSimData.UpdateGapsRaceStyle(1);
                }
            }

            // Marks a completed pass and stores the tick count, so the same row is not processed
            // again.
            refreshLCD = true;
            oldOffsetLatest = new_iRacingOffsetLatest;
        }

        /// <summary>
        /// Saves the YAML text as '&lt;UpdateNum&gt;.yaml' in the current recording folder, for
        /// example 37.yaml, which Update_WeekendInfo reads back in replay. The file name comes from
        /// the UpdateNum field, and write errors are ignored.
        /// </summary>
        private void Write_SessionInfo_Yaml(String DataString, int Num)
        {
            if (this.Recording)
            {
                try
                {
                    File.WriteAllText(RecordFolder + UpdateNum.ToString() + ".yaml", DataString);
                } catch (Exception)
                {
                    
                }
            }
        }

        /// <summary>
        /// Appends one snapshot to the recording in the format Replay_MMF.UpdateMMF reads. That is
        /// the header length and the bytes from offset 0 up to SessionInfoOffset, followed by the
        /// newest row's offset, length and bytes. The session YAML lies beyond SessionInfoOffset
        /// and is saved separately as .yaml files.
        /// </summary>
        private void mmf_Safe_Var_Buffer(){
            if (!IsInitialized)
                return;
            if (Header == null)
                return;
            if (FileMapView == null)
                return;

	        // Skipped unless the newest row ends inside the view.
	        if(@FileMapView.Capacity > Header.Buffer + Header.BufferLength){
		        if(!isWrittenRecHeader)
                {
			        // VarCount entries of 144 bytes each, preceded by their map offset: exactly
			        // what initialize_VarBuffer writes back.
			        byte[] VarHeader = new byte[Header.VarCount * VarHeaderSize];

			        int VarHeaderLength = @FileMapView.ReadArray(Header.VarHeaderOffset, VarHeader, 0, VarHeader.Length);

                    using (FileStream srclog_varheader = File.Open(RecordFolder + @"VarHeader.bin", FileMode.Append))
                    {
                        using (BinaryWriter bw = new BinaryWriter(srclog_varheader))
                        {
                            bw.Write(Header.VarHeaderOffset);
					        bw.Write(VarHeader);
				        }
			        }
		        }
		
		        // Once per session number, logs the current length of VarBuffer.bin as the start
		        // offset of this session's records, together with the YAML update number. Before
		        // the file exists this is '<SessionNum>_Offset = 0', which Replay_MMF.Open treats
		        // as starting right after the file header.
		        if(!isWrittenSessionNumOffset){
			        long binLen = 0;
			        if(File.Exists(RecordFolder + @"VarBuffer.bin"))
				        binLen = new FileInfo(RecordFolder + @"VarBuffer.bin").Length;
			        
					using (StreamWriter outputFile = File.AppendText(RecordFolder + @"Offset.txt")){
				        outputFile.WriteLine(this.SessionNum.ToString() + "_Offset = " + binLen.ToString());
					    outputFile.WriteLine(this.SessionNum.ToString() + "_UpdateNum = " + this.UpdateNum.ToString());
				    }
			
			        isWrittenSessionNumOffset = true;
		        }
		
		        // The header part ends where the session YAML begins.
		        byte[] Header_Buffer = new byte[Header.SessionInfoOffset];
		        int HeaderBufferLength = @FileMapView.ReadArray(0, Header_Buffer, 0, Header_Buffer.Length);
		
		        byte[] Var_Buffer = new byte[Header.BufferLength];
		        int VarBufferLength = @FileMapView.ReadArray(Header.Buffer, Var_Buffer, 0, Var_Buffer.Length);

                using (FileStream srclog = File.Open(RecordFolder + @"VarBuffer.bin", FileMode.Append))
                {
                    using (BinaryWriter bw = new BinaryWriter(srclog))
                    {
                        // The 8-byte capacity and the 4-byte FPS are written once per folder,
                        // ahead of the first record, matching what Replay_MMF.Open reads first.
                        if (!isWrittenRecHeader)
                        {
                            bw.Write(@FileMapView.Capacity);
                            bw.Write(FPS);
                            isWrittenRecHeader = true;
                        }

                        bw.Write(HeaderBufferLength);
                        bw.Write(Header_Buffer);
                        bw.Write(Header.Buffer);
                        bw.Write(VarBufferLength);
                        bw.Write(Var_Buffer);
                    }
                }
	        }
        }

        /// <summary>
        /// Reads iRaceRecord.ini from the user data folder. Recording is on only when its Config
        /// section has a Record value that Convert.ToBoolean reads as true. With Drive 'D' and
        /// MainFolder 'Rec', the root becomes 'D:\Rec\' and is created when missing; a failure
        /// there turns recording off.
        /// </summary>
        private bool GetRecordingConfig()
        {
            String iniFilePath = SoftwareUpdateService.GetWinUserDataPath() + @"iRaceRecord.ini";

            String Drive = "";
            String mainFolder = "";
            Boolean RecordT = false;

            if (System.IO.File.Exists(iniFilePath))
            {
                IniData tmp_data = this.parser.ReadFile(iniFilePath);

                if (tmp_data.Sections.ContainsSection("Config"))
                {

                    if (tmp_data["Config"].ContainsKey("Drive"))
                        Drive = tmp_data["Config"]["Drive"];
                    if (tmp_data["Config"].ContainsKey("MainFolder"))
                        mainFolder = tmp_data["Config"]["MainFolder"];
                    if (tmp_data["Config"].ContainsKey("Record"))
                    {
                        try
                        {
                            RecordT = Convert.ToBoolean(tmp_data["Config"]["Record"]);
                        }
                        catch
                        { }
                    }

                    if (tmp_data["Config"].ContainsKey("FPS"))
                    {
                        try
                        {
                            Convert.ToInt16(tmp_data["Config"]["FPS"]);
                        }
                        catch
                        { }
                    }
                }
            }

            // Sets the recording root only when Record is true and both Drive and MainFolder are
            // non-empty.
            if (RecordT)
            {
                if ((Drive != "") && (mainFolder != ""))
                {
                    try
                    {
                        String FolderPath = Drive + @":\" + mainFolder + @"\";

                        if (!Directory.Exists(FolderPath))
                        {
                            Directory.CreateDirectory(FolderPath);
                        }

                        RecordMainFolder = FolderPath;
                    }
                    catch
                    {
                        this.RecordMainFolder = "";
                        RecordT = false;
                    }
                }
            }
            // Date-stamped folder name for this run, in the form yyyy-MM-dd_[HH-mm-ss].
            this.datestring = DateTime.Now.ToString("yyyy-MM-dd_[HH-mm-ss]");

            this.Recording = RecordT;
            return this.Recording;
        }

        /// <summary>
        /// Creates '&lt;root&gt;&lt;datestring&gt;\&lt;SessionID&gt;_&lt;SubSessionID&gt;\' as the
        /// recording folder, and any failure to create it switches recording off. The
        /// once-per-folder flags are reset only when a new folder is actually made. Returning to an
        /// existing folder therefore writes neither VarHeader.bin nor the file header again.
        /// </summary>
        private void CreateRecSIDFolder()
        {
            if (!this.Recording)
                return;

            String thisSessionFolder = this.SessionID.ToString() + "_" + this.SubSessionID.ToString();
            String DateFolder = RecordMainFolder + this.datestring + @"\";

            if (!Directory.Exists(DateFolder))
            {
                try
                {
                    Directory.CreateDirectory(DateFolder);
                }
                catch
                {
                    Recording = false;
                    return;
                }
            }

            // IDs 0 and 0 get the first free 'Offline_<n>' name instead, so Offline_0 is followed
            // by Offline_1, giving each such session its own folder.
            if ((SessionID == 0) && (SubSessionID == 0))
            {
                int sFullIndex = 0;
                thisSessionFolder = "Offline_" + sFullIndex.ToString();
                while (Directory.Exists(DateFolder + thisSessionFolder))
                {
                    sFullIndex++;
                    thisSessionFolder = "Offline_" + sFullIndex.ToString();
                }
            }

            // Every recorded file path appends a file name directly to this folder, which is why
            // it ends in a separator.
            RecordFolder = DateFolder + thisSessionFolder + @"\";
            if (!Directory.Exists(RecordFolder))
            {
                try
                {
                    Directory.CreateDirectory(RecordFolder);

                    this.isWrittenRecHeader = false;
                    this.isWrittenSessionNumOffset = false;
                }
                catch
                {
                    Recording = false;
                    return;
                }
            }
        }
    }
}
