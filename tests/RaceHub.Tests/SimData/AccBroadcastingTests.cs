/*
 * Plays the game's side of the ACC broadcasting protocol on a loopback UDP socket. It reads the
 * client's registration, answers with connection id 42, and checks the two requests that follow.
 * It then sends an entry list, a car with its driver, and a realtime update with three laps. The
 * client's received datagrams go to BroadcastingNetworkProtocolProcessing, whose entry list must
 * then hold the car with driver, lap count, location and splits. BinaryWriter writes
 * little-endian, the order these messages are built in.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ksBroadcastingNetwork;
using Xunit;

namespace RaceHub.Tests.SimData
{
    /// <summary>
    /// Assetto Corsa Competizione over its broadcasting UDP protocol: the program's client registers with the game on
    /// 127.0.0.1, the game answers, and what the game then sends (entry list, car, realtime car update) is read into
    /// the cars, drivers and laps that the ACC reader takes its values from.
    /// </summary>
    public class AccBroadcastingTests
    {
        /// <summary>
        /// The length prefix is the string's UTF-8 byte count as a ushort, not its character count.
        /// </summary>
        private static void Str(BinaryWriter w, string s)
        {
            var b = Encoding.UTF8.GetBytes(s);
            w.Write((ushort)b.Length);
            w.Write(b);
        }

        /// <summary>
        /// Builds one datagram from what the given action writes.
        /// </summary>
        private static byte[] Msg(Action<BinaryWriter> write)
        {
            using var ms = new MemoryStream();
            using var w = new BinaryWriter(ms);
            write(w);
            return ms.ToArray();
        }

        /// <summary>
        /// A lap is written as its time in ms, two ushorts 7 and 0, the split count as a byte, each
        /// split as an int, and four trailing bytes.
        /// </summary>
        private static void Lap(BinaryWriter w, int ms, params int[] splits)
        {
            w.Write(ms); w.Write((ushort)7); w.Write((ushort)0);
            w.Write((byte)splits.Length);
            foreach (var s in splits) w.Write(s);
            w.Write((byte)0); w.Write((byte)1); w.Write((byte)0); w.Write((byte)0);
        }

        [Fact]
        public void TheClientRegistersAndTheGamesCarsDriversAndLapsAreRead()
        {
            using var game = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            // With a five-second receive timeout, a datagram that never comes fails the test
            // instead of blocking it.
            game.Client.ReceiveTimeout = 5000;
            int port = ((IPEndPoint)game.Client.LocalEndPoint).Port;
            // The client sends its registration on its own, so the first Receive below gets it.
            var client = new ACCUdpRemoteClient("127.0.0.1", port, "RaceHub", "asd", "", 100);
            try
            {
                var from = new IPEndPoint(IPAddress.Any, 0);
                var register = new BinaryReader(new MemoryStream(game.Receive(ref from)));
                Assert.Equal(1, register.ReadByte());
                // The registration begins with the bytes 1 and 4, followed by the display name as
                // a length-prefixed string.
                Assert.Equal(4, register.ReadByte());
                Assert.Equal("RaceHub", Encoding.UTF8.GetString(register.ReadBytes(register.ReadUInt16())));

                // Message type 1 answers the registration and carries the connection id 42.
                game.Send(Msg(w => { w.Write((byte)1); w.Write(42); w.Write((byte)1); w.Write((byte)0); Str(w, ""); }), from);
                var requests = new List<byte>();
                for (int i = 0; i < 2; i++)
                {
                    var request = new BinaryReader(new MemoryStream(game.Receive(ref from)));
                    requests.Add(request.ReadByte());
                    Assert.Equal(42, request.ReadInt32());
                }
                // The client follows with two requests, of types 10 and 11, each carrying the id
                // 42.
                Assert.Equal(new byte[] { 10, 11 }, requests);

                // Entry list of type 4 for connection 42, with one car, index 7.
                game.Send(Msg(w => { w.Write((byte)4); w.Write(42); w.Write((ushort)1); w.Write((ushort)7); }), from);
                game.Send(Msg(w =>
                {
                    // Car of type 6 for index 7 with model 30, team "Team", race number 88 and one
                    // driver, Max Racer, short name RAC.
                    w.Write((byte)6); w.Write((ushort)7); w.Write((byte)30); Str(w, "Team"); w.Write(88); w.Write((byte)0);
                    w.Write((byte)0); w.Write((ushort)1); w.Write((byte)1);
                    Str(w, "Max"); Str(w, "Racer"); Str(w, "RAC"); w.Write((byte)2); w.Write((ushort)1);
                }), from);
                game.Send(Msg(w =>
                {
                    // Realtime car update of type 3 for car 7. The three laps follow in order, and
                    // the asserts read the second as the last lap and the third as the current
                    // one.
                    w.Write((byte)3); w.Write((ushort)7); w.Write((ushort)0); w.Write((byte)1); w.Write((byte)5);
                    w.Write(10f); w.Write(20f); w.Write(0.5f); w.Write((byte)2); w.Write((ushort)150);
                    w.Write((ushort)1); w.Write((ushort)1); w.Write((ushort)1); w.Write(0.25f); w.Write((ushort)3); w.Write(-120);
                    Lap(w, 91000, 30000, 31000, 30000);
                    Lap(w, 92345, 30100, 31245, 31000);
                    Lap(w, 20000, 20000);
                }), from);

                var received = new List<byte[]>();
                var deadline = DateTime.UtcNow.AddSeconds(5);
                // Polls until four datagrams have come in, the registration answer and the three
                // messages, or five seconds pass. A null result from GetUdpData counts as none
                // received.
                while (received.Count < 4 && DateTime.UtcNow < deadline)
                {
                    received.AddRange(client.GetUdpData() ?? new List<byte[]>());
                    Thread.Sleep(10);
                }

                var processing = new BroadcastingNetworkProtocolProcessing();
                // The collected datagrams are processed together in the order they arrived.
                processing.ProcessMessage(received);
                Assert.True(processing.EntryListValid(7));
                var car = Assert.Single(processing.GetEntryList());
                Assert.Equal(30, car.CarModelType);
                Assert.Equal("Max", car.Drivers[car.CurrentDriverIndex].FirstName);
                Assert.Equal(3, car.carUpdate.Laps);
                Assert.Equal(CarLocationEnum.Pitlane, car.carUpdate.CarLocation);
                Assert.Equal(92345, car.carUpdate.LastLap.LaptimeMS);
                Assert.Equal(new int?[] { 30100, 31245, 31000 }, car.carUpdate.LastLap.Splits);
                // The current lap has one split, and the two missing ones are read as null.
                Assert.Equal(new int?[] { 20000, null, null }, car.carUpdate.CurrentLap.Splits);
            }
            finally
            {
                // Dispose sits in finally, so the client is closed even when an assertion fails.
                client.Dispose();
            }
        }
    }
}
