/*
 * Turns raw telemetry datagrams into RaceInfo, ParticipantRaceState and VehicleTelemetry objects.
 * Each decode creates a fresh object and walks the buffer with a single offset that the private
 * Read helpers advance as they consume bytes. So the order of the assignments is the wire order,
 * and moving, adding or removing one shifts every field after it. Single bytes are read inline:
 * flags are true for any non-zero byte, counts are unsigned, and the gear is signed. A buffer
 * shorter than the fields being read makes a read throw rather than yield a partial object.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Assets.Race_Hub_Scripts.Services.SimData.SimClasses
{
    /// <summary>
    /// Packets of Project Motor Racing's UDP telemetry. The first byte names the packet (0 race info, 1 participant
    /// race state, 2 vehicle telemetry); decode(ref bytes, 1) reads the rest, little endian, in the order of the
    /// fields below: strings and lists carry a one byte count before their UTF-8 bytes or items.
    /// </summary>
    public static class PMR_UDPFormat
    {
        /// <summary>
        /// Read by ReadVec3 as x, y, z, which takes 12 bytes.
        /// </summary>
        public struct UDPVec3
        {
            public float x;
            public float y;
            public float z;
        }

        /// <summary>
        /// Five length-prefixed strings, then five floats, then three single bytes.
        /// </summary>
        public class RaceInfo
        {
            public string m_track;
            public string m_layout;
            public string m_season;
            public string m_session;
            public string m_gameMode;
            public float m_layoutLength;
            public float m_duration;
            public float m_overtime;
            public float m_ambientTemperature;
            public float m_trackTemperature;
            public bool m_isLaps;
            public byte m_state;
            public byte m_numParticipants;

            /// <summary>
            /// offset is passed by value, so the position reached after decoding is not handed back
            /// to the caller.
            /// </summary>
            public static RaceInfo decode(ref byte[] buffer, int offset)
            {
                RaceInfo r = new RaceInfo();
                r.m_track = ReadString(buffer, ref offset);
                r.m_layout = ReadString(buffer, ref offset);
                r.m_season = ReadString(buffer, ref offset);
                r.m_session = ReadString(buffer, ref offset);
                r.m_gameMode = ReadString(buffer, ref offset);
                r.m_layoutLength = ReadFloat(buffer, ref offset);
                r.m_duration = ReadFloat(buffer, ref offset);
                r.m_overtime = ReadFloat(buffer, ref offset);
                r.m_ambientTemperature = ReadFloat(buffer, ref offset);
                r.m_trackTemperature = ReadFloat(buffer, ref offset);
                // The last three fields are one raw byte each, so m_numParticipants ranges over
                // 0..255.
                r.m_isLaps = buffer[offset++] != 0;
                r.m_state = buffer[offset++];
                r.m_numParticipants = buffer[offset++];
                return r;
            }
        }

        public class ParticipantRaceState
        {
            public int m_vehicleId;
            public bool m_isPlayer;
            public string m_driverName;
            public string m_vehicleName;
            public string m_vehicleClass;
            public int m_racePos;
            public int m_currentLap;
            public int m_currentSector;
            public float m_lapProgress;
            public float m_currentLapTime;
            public float m_bestLapTime;
            public List<float> m_sectorTimes;
            public List<float> m_bestSectorTimes;
            public bool m_inPits;
            public bool m_sessionFinished;
            public bool m_dq;
            public int m_flags;

            /// <summary>
            /// Ints and floats take 4 bytes each, and the names are length-prefixed, so the byte
            /// size varies with the strings and sector lists.
            /// </summary>
            public static ParticipantRaceState decode(ref byte[] buffer, int offset)
            {
                ParticipantRaceState r = new ParticipantRaceState();
                r.m_vehicleId = ReadInt(buffer, ref offset);
                r.m_isPlayer = buffer[offset++] != 0;
                r.m_driverName = ReadString(buffer, ref offset);
                r.m_vehicleName = ReadString(buffer, ref offset);
                r.m_vehicleClass = ReadString(buffer, ref offset);
                r.m_racePos = ReadInt(buffer, ref offset);
                r.m_currentLap = ReadInt(buffer, ref offset);
                r.m_currentSector = ReadInt(buffer, ref offset);
                r.m_lapProgress = ReadFloat(buffer, ref offset);
                r.m_currentLapTime = ReadFloat(buffer, ref offset);
                r.m_bestLapTime = ReadFloat(buffer, ref offset);
                // Each sector list is a count byte followed by that many floats; a count of 3
                // takes 1 + 3 × 4 = 13 bytes.
                r.m_sectorTimes = ReadFloats(buffer, ref offset);
                r.m_bestSectorTimes = ReadFloats(buffer, ref offset);
                // Three one-byte flags, each true for any non-zero byte, sit just before the
                // closing 4-byte m_flags.
                r.m_inPits = buffer[offset++] != 0;
                r.m_sessionFinished = buffer[offset++] != 0;
                r.m_dq = buffer[offset++] != 0;
                r.m_flags = ReadInt(buffer, ref offset);
                return r;
            }
        }

        /// <summary>
        /// The nested groups are created together with the object, so decode fills their fields in
        /// place, while m_gears and m_wheels start empty and grow by the counts read.
        /// </summary>
        public class VehicleTelemetry
        {
            public int m_vehicleId;
            public Chassis m_chassis = new Chassis();
            public Constant m_constant = new Constant();
            public Drivetrain m_drivetrain = new Drivetrain();
            public General m_general = new General();
            public Input m_input = new Input();
            public Setup m_setup = new Setup();
            public List<Wheel> m_wheels = new List<Wheel>();

            public class Chassis
            {
                public UDPVec3 m_posWS;
                public PMR_ConversionHelper.UDPQuat m_quat;
                public float m_forwardSpeed;
            }

            public class Constant
            {
                public float m_engineMaxRPM;
                public int m_numberOfForwardGears;
                public bool m_isHybrid;
                public float m_batteryCapacity;
            }

            public class Gear
            {
                public float m_upshiftRPM;
            }

            public class Drivetrain
            {
                public float m_engineRPM;
                public float m_fuelRemaining;
                public float m_batteryRemaining;
                public float m_engineCoolantTemperature;
                public float m_engineOilTemperature;
                public float m_engineOilPressure;
                public bool m_speedLimiterEnabled;
                public bool m_tractionControlActive;
                public List<Gear> m_gears = new List<Gear>();
            }

            public class General
            {
                public bool m_absActive;
            }

            public class Input
            {
                public float m_accelerator;
                public float m_brake;
                public float m_clutch;
                public float m_steering;
                public int m_gear;
            }

            public class Setup
            {
                public float m_brakeBias;
                public byte m_absLevel;
                public byte m_tcsLevel;
                public float m_deployLimit;
                public float m_regenLimit;
            }

            public class Wheel
            {
                public float m_brake;
                public UDPVec3 m_tread;
                public float m_pressure;
                public float m_linearSpeed;
            }

            public static VehicleTelemetry decode(ref byte[] buffer, int offset)
            {
                VehicleTelemetry t = new VehicleTelemetry();
                t.m_vehicleId = ReadInt(buffer, ref offset);
                t.m_chassis.m_posWS = ReadVec3(buffer, ref offset);
                // Object initializer assignments run in the order written, so the four floats are
                // consumed as x, y, z, w.
                t.m_chassis.m_quat = new PMR_ConversionHelper.UDPQuat { x = ReadFloat(buffer, ref offset), y = ReadFloat(buffer, ref offset), z = ReadFloat(buffer, ref offset), w = ReadFloat(buffer, ref offset) };
                t.m_chassis.m_forwardSpeed = ReadFloat(buffer, ref offset);
                t.m_constant.m_engineMaxRPM = ReadFloat(buffer, ref offset);
                // A single unsigned byte widened to int, read separately from the count of the
                // gear list below.
                t.m_constant.m_numberOfForwardGears = buffer[offset++];
                t.m_constant.m_isHybrid = buffer[offset++] != 0;
                t.m_constant.m_batteryCapacity = ReadFloat(buffer, ref offset);
                t.m_drivetrain.m_engineRPM = ReadFloat(buffer, ref offset);
                t.m_drivetrain.m_fuelRemaining = ReadFloat(buffer, ref offset);
                t.m_drivetrain.m_batteryRemaining = ReadFloat(buffer, ref offset);
                t.m_drivetrain.m_engineCoolantTemperature = ReadFloat(buffer, ref offset);
                t.m_drivetrain.m_engineOilTemperature = ReadFloat(buffer, ref offset);
                t.m_drivetrain.m_engineOilPressure = ReadFloat(buffer, ref offset);
                t.m_drivetrain.m_speedLimiterEnabled = buffer[offset++] != 0;
                t.m_drivetrain.m_tractionControlActive = buffer[offset++] != 0;
                // Upshift RPMs arrive as a float list, and each becomes one Gear, so m_gears gets
                // one entry per float.
                foreach (float upshift in ReadFloats(buffer, ref offset))
                {
                    t.m_drivetrain.m_gears.Add(new Gear { m_upshiftRPM = upshift });
                }
                t.m_general.m_absActive = buffer[offset++] != 0;
                t.m_input.m_accelerator = ReadFloat(buffer, ref offset);
                t.m_input.m_brake = ReadFloat(buffer, ref offset);
                t.m_input.m_clutch = ReadFloat(buffer, ref offset);
                t.m_input.m_steering = ReadFloat(buffer, ref offset);
                // Casting through sbyte keeps negative values: byte 0xFF becomes -1, not 255.
                t.m_input.m_gear = (sbyte)buffer[offset++];
                t.m_setup.m_brakeBias = ReadFloat(buffer, ref offset);
                t.m_setup.m_absLevel = buffer[offset++];
                t.m_setup.m_tcsLevel = buffer[offset++];
                t.m_setup.m_deployLimit = ReadFloat(buffer, ref offset);
                t.m_setup.m_regenLimit = ReadFloat(buffer, ref offset);
                // Each wheel takes 24 bytes: brake, three tread floats, pressure and linear speed,
                // read in the initializer's order below.
                int wheels = buffer[offset++];
                for (int i = 0; i < wheels; i++)
                {
                    t.m_wheels.Add(new Wheel { m_brake = ReadFloat(buffer, ref offset), m_tread = ReadVec3(buffer, ref offset), m_pressure = ReadFloat(buffer, ref offset), m_linearSpeed = ReadFloat(buffer, ref offset) });
                }
                return t;
            }
        }

        /// <summary>
        /// BitConverter reads in the host's byte order, which matches the little-endian packets on
        /// little-endian hosts; the offset then moves past the 4 bytes.
        /// </summary>
        static float ReadFloat(byte[] buffer, ref int offset)
        {
            float v = BitConverter.ToSingle(buffer, offset);
            offset += 4;
            return v;
        }

        /// <summary>
        /// Same 4-byte step as ReadFloat, read as a signed int.
        /// </summary>
        static int ReadInt(byte[] buffer, ref int offset)
        {
            int v = BitConverter.ToInt32(buffer, offset);
            offset += 4;
            return v;
        }

        static UDPVec3 ReadVec3(byte[] buffer, ref int offset)
        {
            return new UDPVec3 { x = ReadFloat(buffer, ref offset), y = ReadFloat(buffer, ref offset), z = ReadFloat(buffer, ref offset) };
        }

        /// <summary>
        /// The single length byte limits a string to 255 UTF-8 bytes, not characters; bytes 03 'a'
        /// 'b' 'c' give "abc" and advance the offset by 4.
        /// </summary>
        static string ReadString(byte[] buffer, ref int offset)
        {
            int length = buffer[offset++];
            string s = Encoding.UTF8.GetString(buffer, offset, length);
            offset += length;
            return s;
        }

        /// <summary>
        /// The capacity is preset from the count byte, and a count of 0 consumes only that byte.
        /// </summary>
        static List<float> ReadFloats(byte[] buffer, ref int offset)
        {
            int count = buffer[offset++];
            List<float> list = new List<float>(count);
            for (int i = 0; i < count; i++)
            {
                list.Add(ReadFloat(buffer, ref offset));
            }
            return list;
        }
    }
}
