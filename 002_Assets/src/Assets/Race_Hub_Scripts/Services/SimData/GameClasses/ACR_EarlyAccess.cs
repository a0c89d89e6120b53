/*
 * Polls three named shared-memory blocks from the running simulator (graphics, physics and static
 * data) at about 100 Hz and feeds the decoded values into GlobalSimData as a single-driver stage
 * session. The constructor is the whole lifetime: it loops while SimConnect.SimRunning reports the
 * process alive, lazily opens each block, casts all three, then runs ProcessPassiv, ProcessPhysic
 * and ProcessGrafic in that order. The three Process methods share the reset flag: ProcessPassiv
 * raises it on car, track or length change, ProcessPhysic skips its update while it is set, and
 * ProcessGrafic rebuilds the session and clears it. A per-car maximum gear is learned from physics
 * data and stored in an INI file between runs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;
using System.Threading;
using IniParser;
using IniParser.Model;
using Race_Hub_Scripts.Services.Helpers;
using Race_Hub_Scripts.Services.SimData;
using UnityEngine;
using ErrorInformer = Race_Hub_Scripts.Services.ErrorInformer;
namespace Assets.Race_Hub_Scripts.Services.SimData.GameClasses
{
    /// <summary>
    /// The constructor never returns while the simulator runs, so creating an instance blocks the
    /// calling thread until the process exits.
    /// </summary>
    public class ACR_EarlyAccess
    {
        /// <summary>
        /// Reads the graphics block, which carries the packet counter, the running stage timer as
        /// text and the travelled distance.
        /// </summary>
        private class SMMF_ACR_Grafic
        {
            /// <summary>
            /// Set only after Open has created all three handles; the constructor and the read
            /// methods rely on it to decide whether to reopen.
            /// </summary>
            public bool isOpen;
            public ACRGraphic_New data;

            /// <summary>
            /// Holds only the few graphics values this class uses, not a mirror of the whole block.
            /// </summary>
            public struct ACRGraphic_New
            {
                public int packetId;
                /// <summary>
                /// Timer text as published by the simulator, converted into currentTimeMS by
                /// TimeStringToMilliseconds.
                /// </summary>
                public string timeStr;

                /// <summary>
                /// Zero means the timer text was empty or unparsable, which ProcessGrafic treats as
                /// "stage not started".
                /// </summary>
                public int currentTimeMS;

                public float distance;
            }

            private long smSize;
            private string smName = @"Local\acpmf_graphics";
            private MemoryMappedFile mmf;
            private MemoryMappedViewAccessor accessor;
            private MemoryMappedViewStream ViewStr;
            /// <summary>
            /// Reused across reads to avoid allocating per poll; the returned array is overwritten
            /// by the next read, so callers must consume it first.
            /// </summary>
            private byte[] reusableReadBuffer;
            /// <summary>
            /// Stays DateTime.MinValue only until the first Open call, after which every later Open
            /// waits one second before trying.
            /// </summary>
            private DateTime timeAtExceptionLog = DateTime.MinValue;

            /// <summary>
            /// Opens the existing mapping, a stream view used for bulk reads and an accessor used
            /// to peek the packet counter; any failure returns false with isOpen unchanged.
            /// </summary>
            public bool Open()
            {
                // The first call records a timestamp and opens at once; from the second call on
                // isRetry is true, which throttles repeated open attempts while the simulator has
                // not created the block yet.
                var isRetry = timeAtExceptionLog != DateTime.MinValue;

                if (!isRetry) { timeAtExceptionLog = DateTime.Now; }
                try
                {
                    if (isRetry) { Thread.Sleep(1000); }
                    mmf = MemoryMappedFile.OpenExisting(smName);
                    ViewStr = mmf.CreateViewStream();
                    smSize = ViewStr.Capacity;
                    accessor = mmf.CreateViewAccessor();
                    isOpen = true;
                }
                catch
                {
                    return false;
                }
                return true;
            }

            /// <summary>
            /// Only call when isOpen is true, since the handles are dereferenced without null
            /// checks.
            /// </summary>
            public void Close()
            {
                isOpen = false;
                ViewStr.Dispose();
                accessor.Dispose();
                mmf.Dispose();
            }
            /// <summary>
            /// Converts "mm:ss.mmm" or "hh:mm:ss.mmm" into milliseconds; any other colon count,
            /// missing dot or non-numeric part yields 0.
            /// </summary>
            private static int TimeStringToMilliseconds(string time)
            {
                if (string.IsNullOrWhiteSpace(time))
                    return 0;

                // The colon count picks the format: two parts means minutes first, three means
                // hours first.
                string[] parts = time.Split(':');

                if (parts.Length == 2)
                {
                    // Format: mm:ss.mmm
                    if (!int.TryParse(parts[0], out int minutes)) return 0;
                    string[] secParts = parts[1].Split('.');
                    if (secParts.Length < 2 || !int.TryParse(secParts[0], out int seconds) || !int.TryParse(secParts[1], out int millis)) return 0;

                    // Example: "1:23.456" gives 1*60000 + 23*1000 + 456 = 83456.
                    return (minutes * 60000) + (seconds * 1000) + millis;
                }
                else if (parts.Length == 3)
                {
                    // Format: hh:mm:ss.mmm
                    if (!int.TryParse(parts[0], out int hours) || !int.TryParse(parts[1], out int minutes)) return 0;
                    string[] secParts = parts[2].Split('.');
                    if (secParts.Length < 2 || !int.TryParse(secParts[0], out int seconds) || !int.TryParse(secParts[1], out int millis)) return 0;

                    // Example: "1:02:03.004" gives 3600000 + 120000 + 3000 + 4 = 3723004.
                    return (hours * 3600000) + (minutes * 60000) + (seconds * 1000) + millis;
                }

                return 0;
            }
            /// <summary>
            /// Returns a consistent snapshot of the first byteLength bytes, or null when the block
            /// cannot be opened, is too small, byteLength is not positive, the counter is not
            /// positive, or ten attempts pass without a stable read.
            /// </summary>
            public byte[] ReadFile_2_Buffer(int byteLength)
            {
                // Lazily opens on first use so a read can succeed even if the constructor's Open
                // call failed earlier.
                if (!isOpen && !Open()) { return null; }
                if (ViewStr.Length < byteLength || byteLength <= 0 || !isOpen) { return null; }

                if (reusableReadBuffer == null || reusableReadBuffer.Length != byteLength)
                    reusableReadBuffer = new byte[byteLength];

                // Up to ten attempts with a 1 ms sleep between them bounds the wait to roughly 10
                // ms per call.
                int retry = 10;
                while (retry > 0)
                {
                    int packetId1 = accessor.ReadInt32(0);

                    // A counter of zero or below means nothing has been published yet, so the read
                    // gives up at once instead of retrying.
                    if (packetId1 <= 0) { return null; }
                    // Since non-positive values already returned, this accepts a counter of
                    // exactly 1 or any even value; odd values above 1 are waited out.
                    if (packetId1 % 2 == 0 || packetId1 <= 1)
                    {
                        ViewStr.Position = 0;
                        int bytesRead = ViewStr.Read(reusableReadBuffer, 0, byteLength);
                        // Re-reading the counter after the bulk copy detects a write that happened
                        // during the copy; equal counters mean the buffer was not torn.
                        int packetId2 = accessor.ReadInt32(0);
                        if (packetId1 == packetId2)
                        {
                            // A short read on a stable counter is treated as failure rather than
                            // returning a half-filled buffer.
                            if (bytesRead != byteLength) { return null; }
                            return reusableReadBuffer;
                        }
                        Thread.Sleep(1);
                        retry--;
                    }
                    else
                    {
                        Thread.Sleep(1);
                        retry--;
                    }
                }
                return null;
            }
            /// <summary>
            /// Decodes only the packet id, timer text and distance from a 272-byte read; a
            /// caller-supplied buffer bypasses the read but still requires isOpen.
            /// </summary>
            public bool CastDataNew(byte[] Buffer = null)
            {
                if (!isOpen) { return false; }
                if (Buffer == null) { Buffer = ReadFile_2_Buffer(272); }
                if (Buffer == null) { return false; }

                int offset = 0;

                // Offsets walk forward by each field's size: counter at 0, timer text at 12,
                // distance at 156.
                data.packetId = BitConverter.ToInt32(Buffer, offset);
                // Skips the 4-byte counter plus 8 further bytes that are not decoded here.
                offset += 12;
                // The 30-character field occupies 60 bytes, two bytes per character, hence the
                // following advance of 60.
                data.timeStr = Misc.Unicode_Array_2_String(Buffer, offset, 30);
                offset += 60;
                // Skips 84 bytes of fields this class does not use, landing on offset 156 for the
                // distance float.
                offset += 84;

                data.distance = BitConverter.ToSingle(Buffer, offset);
                offset += 4;

                // Derived last so the millisecond value always matches the timer text decoded from
                // this same buffer.
                data.currentTimeMS = TimeStringToMilliseconds(data.timeStr);

                return true;
            }
        }

        // ── Shared Memory M/F – Phisical Values ───────────────────────────────────────
        private class SMMF_ACR_Physic
        {
            /// <summary>
            /// Physics reader; same open and consistent-read scheme as the graphics reader, but the
            /// accessor is opened read-only over the whole capacity and Open has no retry delay.
            /// </summary>
            public bool isOpen;

            public ACPhysics_New Data;
            private long smSize;
            private string smName = @"Local\acpmf_physics";
            private MemoryMappedFile mmf;
            private MemoryMappedViewAccessor accessor;
            private MemoryMappedViewStream ViewStr;
            private byte[] reusableReadBuffer;
            public bool Open()
            {
                try
                {
                    mmf = MemoryMappedFile.OpenExisting(smName);
                    ViewStr = mmf.CreateViewStream();
                    smSize = ViewStr.Capacity;
                    // The accessor spans the full view so ReadInt32(0) for the packet counter
                    // always falls inside it.
                    accessor = mmf.CreateViewAccessor(0, smSize, MemoryMappedFileAccess.Read);
                    isOpen = true;
                }
                catch
                {
                    return false;
                }
                return true;
            }

            public void Close()
            {
                isOpen = false;
                ViewStr.Dispose();
                accessor.Dispose();
                mmf.Dispose();
            }

            /// <summary>
            /// Same counter-guarded snapshot as the graphics reader: accepts counter 1 or even
            /// values, and confirms the counter did not change across the bulk copy, retrying up to
            /// ten times.
            /// </summary>
            public byte[] ReadFile_2_Buffer(int byteLength)
            {
                if (!isOpen && !Open()) { return null; }
                if (ViewStr.Length < byteLength || byteLength <= 0 || !isOpen) { return null; }

                if (reusableReadBuffer == null || reusableReadBuffer.Length != byteLength)
                    reusableReadBuffer = new byte[byteLength];

                int retry = 10;
                while (retry > 0)
                {
                    int packetId1 = accessor.ReadInt32(0);

                    if (packetId1 <= 0)
                    { return null; }
                    if (packetId1 % 2 == 0 || packetId1 <= 1)
                    {
                        ViewStr.Position = 0;
                        int bytesRead = ViewStr.Read(reusableReadBuffer, 0, byteLength);
                        int packetId2 = accessor.ReadInt32(0);
                        if (packetId1 == packetId2)
                        {
                            if (bytesRead != byteLength) { return null; }
                            return reusableReadBuffer;
                        }
                        Thread.Sleep(1);
                        retry--;
                    }
                    else
                    {
                        Thread.Sleep(1);
                        retry--;
                    }
                }
                return null;
            }

            /// <summary>
            /// Replaces Data only when every check passes, so on any failure the previous physics
            /// values stay in place for ProcessPhysic.
            /// </summary>
            public bool CastData(byte[] Buffer = null)
            {
                if (!isOpen) { return false; }
                // 800 bytes is the span mapped onto ACPhysics_New.
                if (Buffer == null) { Buffer = ReadFile_2_Buffer(800); }
                if (Buffer == null) { return false; }

                int offset = 0;
                int packetId = BitConverter.ToInt32(Buffer, offset);
                offset += 4;

                // A counter below 1 is rejected before the costlier all-zero scan and structure
                // mapping.
                if (packetId < 1) { return false; }

                // Rejects a block whose payload after the counter is entirely zero, which the code
                // treats as a block not yet filled with real data.
                bool allZero = true;
                for (int i = offset; i < Buffer.Length; i++) { if (Buffer[i] != 0) { allZero = false; break; } }
                if (allZero) { return false; }

                // Maps the whole buffer onto the struct in one step, so the struct's field order
                // must match the block's byte layout.
                ACPhysics_New dto = ByteCaster.GetStructure<ACPhysics_New>(Buffer);
                if (dto.packetId < 1) { return false; }

                // Assigned only after the mapped counter is also checked, so Data never holds a
                // snapshot with packetId below 1.
                Data = dto;
                return true;

            }
        }
        /// <summary>
        /// Declared field order and sizes define the physics byte layout; inserting, removing or
        /// reordering any field shifts every value after it.
        /// </summary>
        private struct ACPhysics_New
        {
            public Int32 packetId;
            public float gas;
            public float brake;
            public float fuel;
            public Int32 gear;
            public Int32 rpms;
            public float steerAngle;
            public float speedKmh;

            /// <summary>
            /// Vector groups use the Pack = 4 helper structs, e.g. threeFloats is 12 bytes and
            /// Wheel is 16 bytes, one float per corner.
            /// </summary>
            public threeFloats velocity_x3;
            public threeFloats accG_x3;

            public Wheel wheelSlip_x4;
            public Wheel wheelLoad_x4;
            public Wheel wheelsPressure_x4;
            public Wheel wheelAngularSpeed_x4;
            public Wheel tyreWear_x4;
            public Wheel tyreDirtyLevel_x4;
            public Wheel tyreCoreTemperature_x4;
            public Wheel camberRAD_x4;
            public Wheel suspensionTravel_x4;
            public float drs;
            public float tc;
            public float heading;
            public float pitch;
            public float roll;
            public float cgHeight;
            public fiveFloats carDamage_x5;
            public Int32 numberOfTyresOut;
            public Int32 pitLimiterOn;
            public float abs;
            public float kersCharge;
            public float kersInput;
            public Int32 autoShifterOn;

            public float rideHeight_1;
            public float rideHeight_2;

            public float turboBoost;
            public float ballast;
            public float airDensity;
            public float airTemp;
            public float roadTemp;

            public threeFloats localAngularVel;
            public float finalFF;
            public float performanceMeter;

            public int engineBrake;
            public int ersRecoveryLevel;
            public int ersPowerLevel;
            public int ersHeatCharging;
            public int ersIsCharging;
            public float kersCurrentKJ;

            public int drsAvailable;
            public int drsEnabled;
            public Wheel brakeTemp;
            public float Clutch;

            public Wheel TireTemp_Left;
            public Wheel TireTemp_Center;
            public Wheel TireTemp_Right;

            public int isAicontrolled;

            /// <summary>
            /// Each Wheel_threeFloats is 48 bytes: three floats for each of the four wheels.
            /// </summary>
            public Wheel_threeFloats TirecontactPoint;
            public Wheel_threeFloats TirecontactPoint_Normal;
            public Wheel_threeFloats TirecontactPoint_Heading;

            public float BrakeBias;
            public threeFloats loaclVelocity;

            public int P2P_Activation;
            public int P2P_Status;

            public float currentMaxRpm;

            public Wheel mz;
            public Wheel fx;
            public Wheel fy;
            public Wheel slipRatio;
            public Wheel slipAngle;

            public int tc_inAction;
            public int ABS_inAction;

            public Wheel suspensionDamage;

            public Wheel TireTemp_2;

            public float waterTemp;

            public Wheel brakePressure;

            public Int32 frontBrakeCompound;
            public Int32 rearBrakeCompound;

            public Wheel padLife;

            public Wheel discLife;

            public Int32 ignitionOn;
            public Int32 starterEngineOn;
            public Int32 isEngineRunning;

            public float kerbVibration;

            public float slipVibrations;

            public float gVibrations;

            public float absVibrations;
        }

        // ── Shared Memory M/F – Passive Data ──────────────────────────────────────────
        private class SMMF_ACR_Static
        {
            /// <summary>
            /// Static-data reader; this block is read by comparing two back-to-back copies instead
            /// of a packet counter.
            /// </summary>
            public bool isOpen;

            public ACStatic_New Data;
            private String smName = @"Local\acpmf_static";
            private MemoryMappedFile mmf;
            private MemoryMappedViewAccessor accessor;
            private MemoryMappedViewStream ViewStr;
            private long smSize;
            private byte[] reusableReadBuffer;
            /// <summary>
            /// Second buffer used only to compare against the first read; both are resized together
            /// when byteLength changes.
            /// </summary>
            private byte[] reusableValidationBuffer;

            public bool Open()
            {
                try
                {
                    mmf = MemoryMappedFile.OpenExisting(smName);
                    ViewStr = mmf.CreateViewStream();
                    smSize = ViewStr.Capacity;
                    accessor = mmf.CreateViewAccessor(0, smSize, MemoryMappedFileAccess.Read);
                    isOpen = true;
                }
                catch
                {
                    return false;
                }
                return true;
            }

            public void Close()
            {
                isOpen = false;
                ViewStr.Dispose();
                accessor.Dispose();
                mmf.Dispose();
            }

            /// <summary>
            /// Takes two consecutive copies of the block and returns the first once both are
            /// byte-for-byte equal, retrying up to ten times with 1 ms pauses; a short read returns
            /// null immediately.
            /// </summary>
            public byte[] ReadFile_2_Buffer(int byteLength)
            {
                // The Open result is not checked here; the isOpen test on the next line is what
                // rejects a failed open.
                if (!isOpen) { Open(); }
                if (ViewStr.Length < byteLength || byteLength <= 0 || !isOpen) { return null; }

                if (reusableReadBuffer == null || reusableReadBuffer.Length != byteLength)
                    reusableReadBuffer = new byte[byteLength];
                if (reusableValidationBuffer == null || reusableValidationBuffer.Length != byteLength)
                    reusableValidationBuffer = new byte[byteLength];

                int retry = 10;
                while (retry > 0)
                {
                    ViewStr.Position = 0;
                    int read1 = ViewStr.Read(reusableReadBuffer, 0, byteLength);
                    ViewStr.Position = 0;
                    int read2 = ViewStr.Read(reusableValidationBuffer, 0, byteLength);

                    if (read1 != byteLength || read2 != byteLength) { return null; }
                    // Unequal copies mean the simulator wrote during the read, so the snapshot is
                    // discarded and taken again.
                    if (!ByteCaster.BuffersEqual(reusableReadBuffer, reusableValidationBuffer, byteLength))
                    {
                        Thread.Sleep(1);
                        retry--;
                    }
                    else
                    {
                        return reusableReadBuffer;
                    }
                }
                return null;
            }

            /// <summary>
            /// Decodes fields by hand at fixed offsets from an 820-byte read, ending at offset 686;
            /// strings advance by two bytes per character.
            /// </summary>
            public bool CastData(byte[] buffer = null)
            {
                if (!isOpen) { return false; }
                if (buffer == null) { buffer = ReadFile_2_Buffer(820); }
                if (buffer == null) { return false; }

                var i = 0;
                // Offsets: the two 15-character version strings occupy 0–59, then the session and
                // car counts sit at 60 and 64.
                Data.smVersion_char_x15 = Misc.Unicode_Array_2_String(buffer, i, 15);
                i += 30;
                Data.acVersion_char_x15 = Misc.Unicode_Array_2_String(buffer, i, 15);
                i += 30;
                Data.numberOfSessions = BitConverter.ToInt32(buffer, i); i += 4;
                Data.numCars = BitConverter.ToInt32(buffer, i); i += 4;
                // The five 33-character names each take 66 bytes, starting at 68, 134, 200, 266
                // and 332, so the last ends at 398.
                Data.carModel_char_x33 = Misc.Unicode_Array_2_String(buffer, i, 33); i += 66;
                Data.track_char_x33 = Misc.Unicode_Array_2_String(buffer, i, 33); i += 66;
                Data.playerName_char_x33 = Misc.Unicode_Array_2_String(buffer, i, 33); i += 66;
                Data.playerSurname_char_x33 = Misc.Unicode_Array_2_String(buffer, i, 33); i += 66;
                Data.playerNick_char_x33 = Misc.Unicode_Array_2_String(buffer, i, 33); i += 66;
                // Two padding bytes move the offset from 398 to 400 so sectorCount starts on a
                // 4-byte boundary.
                i += 2;
                Data.sectorCount = BitConverter.ToInt32(buffer, i); i += 4;
                Data.maxTorque = BitConverter.ToSingle(buffer, i); i += 4;
                Data.maxPower = BitConverter.ToSingle(buffer, i); i += 4;
                Data.maxRpm = BitConverter.ToInt32(buffer, i); i += 4;
                Data.maxFuel = BitConverter.ToSingle(buffer, i); i += 4;
                // Skips 32 bytes at offsets 420–451, matching two Wheel structs of 16 bytes each,
                // so suspensionMaxTravel_x4 and tyreRadius_x4 are never filled.
                i += 32;

                Data.maxTurboBoost = BitConverter.ToSingle(buffer, i); i += 4;
                Data.airTemp_deprecated = BitConverter.ToSingle(buffer, i); i += 4;
                Data.roadTemp_deprecated = BitConverter.ToSingle(buffer, i); i += 4;
                Data.penaltiesEnabled = BitConverter.ToInt32(buffer, i); i += 4;
                Data.aidFuelRate = BitConverter.ToSingle(buffer, i); i += 4;
                Data.aidTireRate = BitConverter.ToSingle(buffer, i); i += 4;
                Data.aidMechanicalDamage = BitConverter.ToSingle(buffer, i); i += 4;
                Data.aidAllowTyreBlankets = BitConverter.ToSingle(buffer, i); i += 4;
                Data.aidStability = BitConverter.ToSingle(buffer, i); i += 4;
                Data.aidAutoClutch = BitConverter.ToInt32(buffer, i); i += 4;
                Data.aidAutoBlip = BitConverter.ToInt32(buffer, i); i += 4;
                Data.hasDRS = BitConverter.ToInt32(buffer, i); i += 4;
                Data.hasERS = BitConverter.ToInt32(buffer, i); i += 4;
                Data.hasKERS = BitConverter.ToInt32(buffer, i); i += 4;
                Data.kersMaxJ = BitConverter.ToSingle(buffer, i); i += 4;
                Data.engineBrakeSettingsCount = BitConverter.ToInt32(buffer, i); i += 4;
                Data.ersPowerControllerCount = BitConverter.ToInt32(buffer, i); i += 4;
                Data.trackSPlineLength = BitConverter.ToSingle(buffer, i); i += 4;
                // Track configuration starts at 524 and ends at 590.
                Data.trackConfiguration_char_x33 = Misc.Unicode_Array_2_String(buffer, i, 33); i += 66;
                // Two padding bytes align ersMaxJ to offset 592.
                i += 2;
                Data.ersMaxJ = BitConverter.ToSingle(buffer, i); i += 4;
                Data.isTimedRace = BitConverter.ToInt32(buffer, i); i += 4;
                Data.hasExtraLap = BitConverter.ToInt32(buffer, i); i += 4;
                // Car skin covers 604–669, so the last three integers sit at 670, 674, 678 and
                // 682.
                Data.carSkin_char_x33 = Misc.Unicode_Array_2_String(buffer, i, 33); i += 66;
                Data.reversedGridPositions = BitConverter.ToInt32(buffer, i); i += 4;
                Data.PitWindowStart = BitConverter.ToInt32(buffer, i); i += 4;
                Data.PitWindowEnd = BitConverter.ToInt32(buffer, i); i += 4;
                Data.isOnline = BitConverter.ToInt32(buffer, i); i += 4;
                return true;
            }
        }
        /// <summary>
        /// Plain holder for the hand-decoded static values; unlike ACPhysics_New its layout is not
        /// mapped directly, so field order here does not affect decoding.
        /// </summary>
        private struct ACStatic_New
        {
            public String smVersion_char_x15;
            public String acVersion_char_x15;
            public Int32 numberOfSessions;
            public Int32 numCars;
            public String carModel_char_x33;
            public String track_char_x33;
            public String playerName_char_x33;
            public String playerSurname_char_x33;
            public String playerNick_char_x33;
            public Int32 sectorCount;
            public float maxTorque;
            public float maxPower;
            public Int32 maxRpm;
            public float maxFuel;
            public Wheel suspensionMaxTravel_x4;
            public Wheel tyreRadius_x4;
            public float maxTurboBoost;
            public float airTemp_deprecated;
            public float roadTemp_deprecated;
            public Int32 penaltiesEnabled;
            public float aidFuelRate;
            public float aidTireRate;
            public float aidMechanicalDamage;
            public float aidAllowTyreBlankets;
            public float aidStability;
            public Int32 aidAutoClutch;
            public Int32 aidAutoBlip;
            public Int32 hasDRS;
            public Int32 hasERS;
            public Int32 hasKERS;
            public float kersMaxJ;

            public Int32 engineBrakeSettingsCount;
            public Int32 ersPowerControllerCount;
            public float trackSPlineLength;
            public String trackConfiguration_char_x33;
            public float ersMaxJ;
            public Int32 isTimedRace; //bool
            public Int32 hasExtraLap; //bool
            public String carSkin_char_x33;
            public Int32 reversedGridPositions;
            public Int32 PitWindowStart;
            public Int32 PitWindowEnd;
            public Int32 isOnline;
        }


        // ─── shared data structures for the shared memory layout ────────────────────────────
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        private struct Wheel
        {
            /// <summary>
            /// 16 bytes with Pack = 4: one float each for front-left, front-right, rear-left and
            /// rear-right.
            /// </summary>
            public float FrontLeft, FrontRight, RearLeft, RearRight;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        private struct Wheel_threeFloats
        {
            /// <summary>
            /// Twelve floats, three per wheel, in front-left, front-right, rear-left, rear-right
            /// order.
            /// </summary>
            public float FrontLeft_A, FrontLeft_B, FrontLeft_C, FrontRight_A, FrontRight_B, FrontRight_C, RearLeft_A, RearLeft_B, RearLeft_C, RearRight_A, RearRight_B, RearRight_C;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        private struct fiveFloats
        {
            public float A, B, C, D, E;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        private struct threeFloats
        {
            public float one, two, three;
        }

        /// <summary>
        /// Starts true so the first processed graphics packet builds the session; ProcessPassiv,
        /// ProcessGrafic and ProcessPhysic set it, and only ProcessGrafic clears it.
        /// </summary>
        private bool reset = true;

        /// <summary>
        /// Each reader owns its mapping handles and is closed by the constructor when the polling
        /// loop ends.
        /// </summary>
        private SMMF_ACR_Grafic Grafic = new SMMF_ACR_Grafic();
        private SMMF_ACR_Physic Physic = new SMMF_ACR_Physic();
        private SMMF_ACR_Static Passive = new SMMF_ACR_Static();

        public bool isPaused = true;

        private global::Race_Hub_Scripts.Services.SimData.Sim_ID simID = global::Race_Hub_Scripts.Services.SimData.Sim_ID.ACR;
        private class LastValues
        {
            public float ABS, BBias, StbltyAss, TC;
            public LastValues()
            {
            }
        }

        /// <summary>
        /// Last processed packet counters; an equal value means no new data, and a smaller value is
        /// read as a restart that forces a reset.
        /// </summary>
        private int Old_Pack_physic = 0;
        private int Old_Pack_Grafic = 0;

        private class LastERSValues
        {
            public int E_DeployMode, E_HarvestMode;

            public LastERSValues()
            {
            }
        }

        /// <summary>
        /// Values are ordered so ProcessGrafic can compare states with &lt; and &gt;, e.g. "state
        /// &gt; NotStarted" means Started or Finished.
        /// </summary>
        private enum ACR_RaceState
        {
            None,
            NotStarted,
            Started,
            Finished
        }
        /// <summary>
        /// Starts at None, which stays None until a running timer moves it to Started.
        /// </summary>
        private ACR_RaceState StartingStateNew = ACR_RaceState.None;
        private double TLeftAtStart;
        private float oldLaps;
        public double Elapsedtime = 0;

        public double TimeLeft = 0;
        public int SessionID;

        public String Session = "";

        public bool Finished = false, HotLap = false;
        private bool inLap = false, OutLap = false;
        private bool Penalty_Pending = false;
        private ACR_EarlyAccess.LastValues lastValues = null;

        private bool refreshLCD = false;
        private String formName;
        private String CarName = ""; //ACPassive_New.carModel;
        private String TrackName = ""; //ACPassive_New.track;

        private float TrackLength = 0;
        /// <summary>
        /// Distance from the stage start to TrackLength, captured while the timer reads zero; used
        /// as the driver's lap length and as the denominator of progress.
        /// </summary>
        private float stageLength = 0;
        /// <summary>
        /// Graphics distance at the moment the timer was last zero, subtracted so progress starts
        /// at zero.
        /// </summary>
        private float startDistance = 0;
        private float distance = 0;
        private int maxGear = 0;

        /// <summary>
        /// Timer value from the previous new graphics packet; a repeat of the same value is how the
        /// finish is detected.
        /// </summary>
        public int oldCurrentTimeMS = 0;

        /// <summary>
        /// Time of the last tick that delivered new physics data, used to decide when to switch to
        /// Paused.
        /// </summary>
        private DateTime lastReceivedDate = DateTime.Now;


        /// <summary>
        /// Blocking polling loop: each iteration opens missing blocks, decodes all three and, only
        /// when every decode succeeds, processes static, physics, then graphics data.
        /// </summary>
        public ACR_EarlyAccess(List<String> ProcessNames)
        {
            refreshLCD = false;
            CarName = "";
            TrackName = "";
            isPaused = true;
            lastReceivedDate = DateTime.Now;
            GlobalData.SetConnectionState(ConnectionState.Initializing);
            DateTime lastProcessTime = DateTime.Now;
            // Each iteration sleeps only for the part of the 10 ms not already spent; e.g. if the
            // last iteration took 3.6 ms, it sleeps (int)6.4 = 6 ms.
            const float loopIntervalMs = 10f; // 100Hz polling
            while (SimConnect.SimRunning(ProcessNames, simID))
            {
                double elapsedSinceLastLoop = (DateTime.Now - lastProcessTime).TotalMilliseconds;
                if (elapsedSinceLastLoop < loopIntervalMs) { Thread.Sleep((int)(loopIntervalMs - elapsedSinceLastLoop)); }
                lastProcessTime = DateTime.Now;
                try
                {
                    // Each reader is retried independently, so one block appearing late does not
                    // stop the others from being opened.
                    if (!Grafic.isOpen) { Grafic.Open(); }
                    if (!Physic.isOpen) { Physic.Open(); }
                    if (!Passive.isOpen) { Passive.Open(); }
                    // Data is processed only when all three blocks are open, otherwise the state
                    // stays Initializing.
                    if (Grafic.isOpen && Passive.isOpen && Physic.isOpen)
                    {
                        // All three casts run before any processing, so the Process methods see
                        // values taken in the same tick.
                        bool isGraphDataOk = Grafic.CastDataNew();
                        bool isPhysicDataOk = Physic.CastData();
                        bool isPassiveDataOk = Passive.CastData();
                        if (isGraphDataOk && isPassiveDataOk && isPhysicDataOk)
                        {
                            // Order matters: ProcessPassiv may raise reset, ProcessPhysic then
                            // skips updates while reset is set, and ProcessGrafic performs the
                            // reset and clears it.
                            ProcessPassiv();
                            ProcessPhysic();
                            ProcessGrafic();
                            // refreshLCD is set only by ProcessPhysic after a new physics packet,
                            // so listeners are notified at most once per tick and only on fresh
                            // physics data.
                            if (refreshLCD)
                            {
                                GlobalData.SetConnectionState(ConnectionState.Connected);
                                lastReceivedDate = DateTime.Now;
                                GlobalSimData.OnSimDataUpdated();
                                refreshLCD = false;
                            }
                            else if (GlobalData.ConnectionInfo != ConnectionState.Paused && DateTime.Now - lastReceivedDate > GlobalData.pauseTimeOut)
                            {
                                // Reached when no new physics data arrived for longer than
                                // GlobalData.pauseTimeOut; the ConnectionInfo check avoids setting
                                // Paused again on every tick.
                                GlobalData.SetConnectionState(ConnectionState.Paused);
                            }
                        }
                        else
                        {
                            // A failed decode of any block, such as a counter of zero or an
                            // all-zero physics payload, is reported as Paused rather than
                            // disconnected.
                            isPaused = true;
                            GlobalData.SetConnectionState(ConnectionState.Paused);
                        }
                    }
                    else
                    {
                        // At least one block is still missing, which happens before the simulator
                        // has created its shared memory.
                        isPaused = true;
                        GlobalData.SetConnectionState(ConnectionState.Initializing);
                    }

                }
                catch (Exception exc)
                {
                    // Exceptions from any tick, including INI file errors in Save_MaxGear, are
                    // recorded and the loop keeps polling.
                    ErrorInformer.AddException(exc);
                }
            }
            // Only open readers are closed because Close dereferences handles that exist only
            // after a successful Open.
            if (Grafic.isOpen) { Grafic.Close(); }
            if (Physic.isOpen) { Physic.Close(); }
            if (Passive.isOpen) { Passive.Close(); }
            GlobalData.SetConnectionState(ConnectionState.Off);
        }
        /// <summary>
        /// Tracks stage state from the timer: a zero timer means not started and fixes the start
        /// point, a running timer means started, and a timer that stops changing between packets
        /// means finished.
        /// </summary>
        private void ProcessGrafic()
        {

            #region ProcessNewGraphics
            // Skips work when the graphics counter has not advanced, so the finish test below
            // compares timers from two distinct packets.
            if (Old_Pack_Grafic == Grafic.data.packetId) { return; }
            // A counter lower than the last one means the simulator restarted its counter, which
            // triggers a full session rebuild.
            if (Old_Pack_Grafic > Grafic.data.packetId)
            { reset = true; }

            // Zero comes from TimeStringToMilliseconds for an empty or unparsable timer as well as
            // a genuine zero.
            if (Grafic.data.currentTimeMS == 0)
            {

                // Returning to a zero timer after Started or Finished is treated as a restarted
                // stage.
                if (StartingStateNew > ACR_RaceState.NotStarted)
                {
                    StartingStateNew = ACR_RaceState.NotStarted;
                    reset = true;
                }

                // Recomputed every packet while the timer is zero; e.g. TrackLength 5000 and
                // distance 200 give stageLength 4800 and startDistance 200.
                if (TrackLength > Grafic.data.distance)
                {
                    stageLength = TrackLength - Grafic.data.distance;
                    startDistance = Grafic.data.distance;
                }
            }
            else
            {
                // Covers both None and NotStarted, so the first running timer always triggers a
                // reset that calls RaceStart.
                if (StartingStateNew < ACR_RaceState.Started)
                {
                    StartingStateNew = ACR_RaceState.Started;
                    reset = true;
                }

                // An unchanged timer across two new packets is taken as the stage clock stopping;
                // the Finished check ensures the lap is added only once.
                if (oldCurrentTimeMS == Grafic.data.currentTimeMS
                && StartingStateNew != ACR_RaceState.Finished)
                {
                    // The same time is passed as both sector and lap time and the lap is marked
                    // confirmed, closing the single-lap race.
                    CustomTimes SectorTime = new CustomTimes(Grafic.data.currentTimeMS);
                    GlobalSimData.AddLap(1, SectorTime, SectorTime, 1, Confirmed.LapAndFinalSectorConfirmed);
                    StartingStateNew = ACR_RaceState.Finished;
                }
                oldCurrentTimeMS = Grafic.data.currentTimeMS;
            }

            // Rebuilds the session from scratch with one driver, id 1, whose lap length is
            // stageLength and whose race length is one lap.
            if (reset)
            {
                // Clearing first discards drivers and laps from the previous stage before the new
                // driver is added.
                GlobalSimData.Clear(1, false);
                GlobalSimData.CarTrackSessionChange(formName, CarName, TrackName, "Stage", "");
                GlobalSimData.AddDriver(1, 0, stageLength, CarName);
                GlobalSimData.SetPlayerID(1);
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Session, Session);
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Track, TrackName);
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Car, CarName);
                GlobalSimData.SetRaceLength(new RaceLength(1));

                // RaceStart is signalled only when the reset happened with the timer already
                // running; a reset while the timer is zero waits for the Started transition.
                if (StartingStateNew == ACR_RaceState.Started)
                { GlobalSimData.RaceStart(); }


                // Forces ProcessPhysic to seed brake bias again without raising a change event.
                lastValues = null;

                // Reloads the learned maximum for the current car because a reset can come from a
                // counter restart without a car change.
                maxGear = Load_MaxGear();

                GlobalSimData.SetMaxGear(maxGear);

                reset = false;
            }

            // Example: distance 2600 with startDistance 200 and stageLength 4800 gives 2400 / 4800
            // = 0.5 progress.
            distance = Grafic.data.distance - startDistance;
            // Lap time stops updating once Finished so the confirmed finish time is not
            // overwritten.
            if (StartingStateNew != ACR_RaceState.Finished)
                GlobalSimData.UpdateCurrentLapTime(1, new CustomTimes(Grafic.data.currentTimeMS), 1, distance / stageLength);



            // Stored last so an early return leaves the packet counted as unprocessed.
            Old_Pack_Grafic = Grafic.data.packetId;

            #endregion

        }

        /// <summary>
        /// Pushes driver inputs, temperatures, pressures and gear data from a new physics packet,
        /// and sets refreshLCD so the loop notifies listeners.
        /// </summary>
        private void ProcessPhysic()
        {

            #region Phisical Process

            // An unchanged counter means no new physics data, leaving refreshLCD false for this
            // tick.
            if (Old_Pack_physic == Physic.Data.packetId) { return; }
            if (Old_Pack_physic > Physic.Data.packetId) { reset = true; }

            // While a reset is pending the counter is recorded but nothing is published, because
            // ProcessGrafic will clear the session later in the same tick.
            if (reset) { Old_Pack_physic = Physic.Data.packetId; return; }

            // The raw gear is shifted down by one; e.g. raw 4 is reported as 3.
            int gear = Physic.Data.gear - 1;

            // The highest gear seen is learned per car and saved at once, so the value survives
            // the next load by Load_MaxGear.
            if (gear > maxGear)
            {
                maxGear = gear;
                Save_MaxGear(maxGear);
                GlobalSimData.SetMaxGear(maxGear);
            }

            GlobalSimData.UpdateGear(Physic.Data.gear - 1);

            GlobalSimData.UpdateRPM(Physic.Data.rpms, false);
            GlobalSimData.UpdateSpeedKPH(Physic.Data.speedKmh);

            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Throttle_Bar, Physic.Data.gas);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Brake_Bar, Physic.Data.brake);
            // Clutch is inverted for the bar; e.g. raw 0.25 is shown as 0.75.
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Clutch_Bar, 1f - Physic.Data.Clutch);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Steering_D_Bar, Physic.Data.steerAngle);

            // lastValues is null after every reset, so the first packet seeds brake bias without
            // calling BrakeBiasChange.
            if (lastValues != null)
            {
                // A zero bias is ignored, and the change event fires only when a nonzero value
                // differs from the stored one; e.g. 0.58 is published as 58.
                if (Physic.Data.BrakeBias != 0 && lastValues.BBias != Physic.Data.BrakeBias)
                {
                    lastValues.BBias = Physic.Data.BrakeBias;
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.BBias, new CustomDouble(lastValues.BBias * 100d));
                    GlobalSimData.BrakeBiasChange();
                }
            }
            else
            {
                lastValues = new ACR_EarlyAccess.LastValues();

                lastValues.BBias = Physic.Data.BrakeBias;

                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.BBias, new CustomDouble(lastValues.BBias * 100d));
            }

            // Any nonzero ABS or TC value lights the LED, since Convert.ToBoolean on a float is
            // true for every value except zero.
            GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.ABS_Active, Convert.ToBoolean(Physic.Data.abs));
            GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.TC_Active, Convert.ToBoolean(Physic.Data.tc));

            GlobalSimData.UpdateTemperatureKelvin(KeyShort.AirTemp, Physic.Data.airTemp);
            GlobalSimData.UpdateTemperatureKelvin(KeyShort.TrackTemp, Physic.Data.roadTemp);

            GlobalSimData.UpdateTemperatureKelvin(KeyShort.WaterTemp, Physic.Data.waterTemp);

            GlobalSimData.UpdateTemperatureKelvin(KeyShort.FLTyretemp, Physic.Data.tyreCoreTemperature_x4.FrontLeft);
            GlobalSimData.UpdateTemperatureKelvin(KeyShort.FRTyretemp, Physic.Data.tyreCoreTemperature_x4.FrontRight);
            GlobalSimData.UpdateTemperatureKelvin(KeyShort.RLTyretemp, Physic.Data.tyreCoreTemperature_x4.RearLeft);
            GlobalSimData.UpdateTemperatureKelvin(KeyShort.RRTyretemp, Physic.Data.tyreCoreTemperature_x4.RearRight);

            GlobalSimData.UpdateTemperatureKelvin(KeyShort.FLBrakeTemp, Physic.Data.brakeTemp.FrontLeft);
            GlobalSimData.UpdateTemperatureKelvin(KeyShort.FRBrakeTemp, Physic.Data.brakeTemp.FrontRight);
            GlobalSimData.UpdateTemperatureKelvin(KeyShort.RLBrakeTemp, Physic.Data.brakeTemp.RearLeft);
            GlobalSimData.UpdateTemperatureKelvin(KeyShort.RRBrakeTemp, Physic.Data.brakeTemp.RearRight);

            GlobalSimData.UpdatePressure(KeyShort.FLTyrePress, Unit_Pressure.PSI, Physic.Data.wheelsPressure_x4.FrontLeft);
            GlobalSimData.UpdatePressure(KeyShort.FRTyrePress, Unit_Pressure.PSI, Physic.Data.wheelsPressure_x4.FrontRight);
            GlobalSimData.UpdatePressure(KeyShort.RLTyrePress, Unit_Pressure.PSI, Physic.Data.wheelsPressure_x4.RearLeft);
            GlobalSimData.UpdatePressure(KeyShort.RRTyrePress, Unit_Pressure.PSI, Physic.Data.wheelsPressure_x4.RearRight);


            // Speed is converted from km/h to m/s before lockup detection; e.g. 180 km/h becomes
            // 50.
            GlobalSimData.WheelLockups((Physic.Data.speedKmh / 3.6), Physic.Data.wheelAngularSpeed_x4.FrontLeft, Physic.Data.wheelAngularSpeed_x4.FrontRight, Physic.Data.wheelAngularSpeed_x4.RearLeft, Physic.Data.wheelAngularSpeed_x4.RearRight);

            Old_Pack_physic = Physic.Data.packetId;
            // Tells the polling loop that fresh data was published this tick, which keeps the
            // connection Connected and resets the pause timer.
            refreshLCD = true;
            #endregion

        }

        /// <summary>
        /// Compares the static block against cached car, track and track length, and raises reset
        /// when any differs, so a new car or track rebuilds the session.
        /// </summary>
        private void ProcessPassiv()
        {
            if (CarName != Passive.Data.carModel_char_x33)
            {
                CarName = Passive.Data.carModel_char_x33;

                // CarName is assigned first because Load_MaxGear looks up the entry keyed by
                // this.CarName.
                maxGear = Load_MaxGear();

                reset = true;
            }

            if (TrackName != Passive.Data.track_char_x33)
            {
                TrackName = Passive.Data.track_char_x33;
                reset = true;
            }

            // A changed track length also resets because stageLength and progress are derived from
            // it.
            if (TrackLength != Passive.Data.trackSPlineLength)
            {
                TrackLength = Passive.Data.trackSPlineLength;
                reset = true;
            }
        }

        /// <summary>
        /// Reads the stored maximum gear for the current car from MaxGear.ini under the car data
        /// path, section MaxGear, with the car name as key.
        /// </summary>
        private int Load_MaxGear()
        {
            var iniParser = new FileIniDataParser();

            string FilePath = GlobalSimData.GetCarDataPath() + @"ACR_EarlyAccess\" + "MaxGear.ini";

            // 3 is returned when the file, section or key is missing; 4 when the file or value
            // cannot be parsed.
            int loadedGear = 3;

            if (File.Exists(FilePath))
            {
                try
                {
                    var parsedData = iniParser.ReadFile(FilePath);

                    var sectionName = "MaxGear";

                    if (parsedData.Sections.ContainsSection(sectionName))
                    {
                        if (parsedData.Sections[sectionName].ContainsKey(this.CarName))
                        {
                            try
                            {
                                // Parsed with the invariant culture, so the stored value is read
                                // the same regardless of system locale.
                                loadedGear = Convert.ToInt32(parsedData.Sections[sectionName][this.CarName], CultureInfo.InvariantCulture);
                            }
                            catch
                            {
                                loadedGear = 4;
                            }
                        }
                    }
                }
                catch
                {
                    loadedGear = 4;
                }
            }

            return loadedGear;
        }

        /// <summary>
        /// Writes the given gear for the current car into MaxGear.ini, keeping entries for other
        /// cars that are already in the file.
        /// </summary>
        private void Save_MaxGear(int mGear)
        {
            var iniParser = new FileIniDataParser();

            string DictoryPath = GlobalSimData.GetCarDataPath() + @"ACR_EarlyAccess\";
            string FilePath = DictoryPath + "MaxGear.ini";

            IniData parsedData;

            // Read and write errors are not caught here, so they propagate up to the constructor
            // loop's handler.
            if (File.Exists(FilePath))
            {
                parsedData = iniParser.ReadFile(FilePath);
            }
            else
            {
                // If the directory cannot be created the save is silently skipped, and the learned
                // gear lives only in memory until the next reset reloads it.
                if (!Directory.Exists(DictoryPath))
                {
                    try { Directory.CreateDirectory(DictoryPath); }
                    catch { return; }
                }

                if (!Directory.Exists(DictoryPath))
                { return; }

                parsedData = new IniData();
            }


            var sectionName = "MaxGear";

            if (!parsedData.Sections.ContainsSection(sectionName))
            {
                parsedData.Sections.AddSection(sectionName);
            }

            // Overwrites any earlier value for this car, so the file always holds the latest
            // maximum passed in.
            parsedData.Sections[sectionName][this.CarName] = mGear.ToString();


            // Rewrites the whole file with all sections, not just the changed key.
            iniParser.WriteFile(FilePath, parsedData, null);
        }
    }
}
