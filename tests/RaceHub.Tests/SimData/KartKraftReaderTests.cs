using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assets.Race_Hub_Scripts.Services.SimData.GameClasses;
using Race_Hub_Scripts.Services.SimData;
using Xunit;

namespace RaceHub.Tests.SimData
{
    /// <summary>
    /// KartKraft over UDP, one FlatBuffers frame ("KKFB") a packet: with KartKraft the sim that runs, the receiver listens
    /// on the port the program's setting names and the KartK reader, once the frames carry track, session and kart
    /// configs, reads the dashboard: track named from country and name, laps, time left, gear and RPM.
    /// </summary>
    [Collection("GlobalSimData")]
    public class KartKraftReaderTests
    {
        // A FlatBuffers table: fields by vtable slot (the generated readers' offset 4 + 2 * slot).
        private sealed class Table
        {
            /// <summary>
            /// Sorted, so fields are written in slot order. A slot without a field keeps offset 0
            /// in the vtable, which FlatBuffers reads as absent.
            /// </summary>
            public readonly SortedDictionary<int, object> Fields = new SortedDictionary<int, object>();
            public Table With(int slot, object value) { Fields[slot] = value; return this; }
        }

        // Lays out the buffer front to back (root offset, identifier, then each table's vtable, the table, and what it
        // points to), so that every offset points forward as FlatBuffers' unsigned offsets do.
        private static byte[] Build(Table root)
        {
            // Four zero bytes hold the place of the root offset. It is written once the root
            // table's position is known.
            var buf = new List<byte>(new byte[4]);
            buf.AddRange(Encoding.ASCII.GetBytes("KKFB"));
            int rootPos = Write(buf, root);
            byte[] bytes = buf.ToArray();
            BinaryPrimitives.WriteInt32LittleEndian(bytes, rootPos);
            return bytes;
        }

        private static int Write(List<byte> buf, Table t)
        {
            // The vtable has room for the highest slot used. For example, slot 11 as the highest
            // gives 12 slots and 4 + 24 = 28 bytes.
            int slots = t.Fields.Keys.Max() + 1;
            int vtablePos = buf.Count;
            buf.AddRange(new byte[4 + 2 * slots]);
            int tablePos = buf.Count;
            // A table starts with the distance back to its vtable. A reader subtracts it from the
            // table's position.
            buf.AddRange(BitConverter.GetBytes(tablePos - vtablePos));
            var fieldOffsets = new short[slots];
            var pointers = new List<(int at, object to)>();
            foreach (var (slot, value) in t.Fields)
            {
                fieldOffsets[slot] = (short)(buf.Count - tablePos);
                // Scalars are written inline in their own size. Strings and tables get a 4-byte
                // offset, filled in once their data is placed after the table.
                switch (value)
                {
                    case byte b: buf.Add(b); break;
                    case sbyte s: buf.Add((byte)s); break;
                    case ushort u: buf.AddRange(BitConverter.GetBytes(u)); break;
                    case uint u: buf.AddRange(BitConverter.GetBytes(u)); break;
                    case float f: buf.AddRange(BitConverter.GetBytes(f)); break;
                    default: pointers.Add((buf.Count, value)); buf.AddRange(new byte[4]); break;
                }
            }
            var vtable = new List<byte>();
            // The vtable holds its own size, the table's size, then one offset per slot. It is
            // copied over the placeholder reserved before the table.
            vtable.AddRange(BitConverter.GetBytes((short)(4 + 2 * slots)));
            vtable.AddRange(BitConverter.GetBytes((short)(buf.Count - tablePos)));
            foreach (short o in fieldOffsets) vtable.AddRange(BitConverter.GetBytes(o));
            for (int i = 0; i < vtable.Count; i++) buf[vtablePos + i] = vtable[i];
            foreach (var (at, to) in pointers)
            {
                int target;
                if (to is string s)
                {
                    // A string is its byte length as int32, its UTF-8 bytes, and a closing zero.
                    target = buf.Count;
                    byte[] text = Encoding.UTF8.GetBytes(s);
                    buf.AddRange(BitConverter.GetBytes(text.Length));
                    buf.AddRange(text);
                    buf.Add(0);
                }
                else
                {
                    target = Write(buf, (Table)to);
                }
                // The target always lies after the offset's own position, so target - at is
                // positive.
                byte[] offset = BitConverter.GetBytes(target - at);
                for (int i = 0; i < 4; i++) buf[at + i] = offset[i];
            }
            return tablePos;
        }

        /// <summary>
        /// Slot numbers follow the generated readers. The values asserted below come from here:
        /// 1430 RPM, gear 4, max gear 6, "Lonato" in "IT", and a "Race" session of 10 minutes.
        /// </summary>
        private static byte[] Frame(float time, ushort lapCount, float lastLap) => Build(new Table()
            .With(0, time)
            .With(2, new Table().With(0, (byte)3).With(2, 1430f).With(3, (sbyte)4).With(7, 12.5f).With(8, lastLap).With(10, lapCount).With(11, (byte)1))
            .With(3, new Table().With(0, time))
            .With(4, new Table().With(0, 14000f).With(1, 15000f).With(2, (sbyte)6))
            .With(5, new Table().With(0, "Lonato").With(1, "IT").With(3, 1010f).With(4, (byte)1))
            .With(6, new Table().With(0, "Race").With(2, 10u)));

        [Fact]
        public void TheReaderTurnsTheFramesIntoTrackLapsTimeLeftGearAndRpm()
        {
            using var game = UdpGame.Start(Sim_ID.KartK, 21500, names => new KartK(names));
            float time = 100;
            // on the first lap until the reader has set up the session (the receiver started anew each round
            // until it runs, which drops what it holds), then over the line
            game.SendUntil(() => "IT_Lonato".Equals(GlobalSimData.GetValue_DataDictionary(KeyShort.Track)), () =>
            {
                time += 0.05f;
                game.Send(Frame(time, 1, 0));
            });
            // Lap count 2 with a last lap of 45.5 s is the crossing of the line. That lap gives
            // the best of 45500 ms.
            game.SendUntil(() => GlobalSimData.GetPlayerBestLaptime().totalTimeInMS > 0, () =>
            {
                time += 0.05f;
                game.Send(Frame(time, 2, 45.5f));
            });

            Assert.Equal(ConnectionState.Connected, GlobalData.ConnectionInfo);
            Assert.Equal("IT_Lonato", GlobalSimData.GetValue_DataDictionary(KeyShort.Track));
            Assert.Equal("Race", GlobalSimData.GetValue_DataDictionary(KeyShort.Session));
            Assert.Equal(2, GlobalSimData.GetDriversLapCount(1));
            Assert.Equal(45500, GlobalSimData.GetPlayerBestLaptime().totalTimeInMS);
            var timeLeft = ((CustomTimes)GlobalSimData.GetValue_DataDictionary(KeyShort.TimeLeft)).totalTimeInMS;
            // The time left is 600 s less the frame time: 100 s plus 0.05 s per frame sent.
            Assert.InRange(timeLeft, 490000, 500000 - 1);   // 10 minutes, 100 s and a little gone
            Assert.Equal(4, GlobalSimData.GetGear());
            Assert.Equal(6, GlobalSimData.GetMaxGear());
            Assert.Equal(1430, ((CustomInt)GlobalSimData.GetValue_DataDictionary(KeyShort.RPM)).val);
        }
    }
}
