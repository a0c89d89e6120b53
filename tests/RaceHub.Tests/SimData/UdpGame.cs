using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
using Race_Hub_Scripts.Services.Helpers;
using Race_Hub_Scripts.Services.SimData;
using Race_Hub_Scripts.Services.SimData.UDP;
using Xunit;

namespace RaceHub.Tests.SimData
{
    /// <summary>A game sending its UDP to 127.0.0.1 while the program's reader of it runs. Start makes the sim the one that runs
    /// (the first free port from the one given set as its receive port, GlobalSimData cleared, the reader, when given, started
    /// on a thread of its own with the sim's process names); Dispose ends the playback, waits for the reader, stops the
    /// receiver, no sim runs.</summary>
    internal sealed class UdpGame : IDisposable
    {
        private readonly UdpClient _udp = new UdpClient();
        /// <summary>
        /// Fixed when the game is made, so every SendUntil of one game shares these 10 s.
        /// </summary>
        private readonly DateTime _deadline = DateTime.UtcNow.AddSeconds(10);
        private Thread _reader;
        private bool _sentBefore;

        public int Port { get; private set; }

        public static UdpGame Start(Sim_ID sim, int port, Action<List<string>> reader = null, int sectors = 1)
        {
            while (!Network.TestLocalReceivePort(port)) port++;
            // AlreadySet is accepted, since the port may already be the sim's setting from an
            // earlier test.
            Assert.Contains(GlobalData.SetUDPReceivePort(sim, port), new[] { PortResult.Success, PortResult.AlreadySet });
            GlobalSimData.SetSimID(sim);
            GlobalSimData.Clear(sectors, false);
            GlobalData.SimRunning = sim;
            GlobalData.playBackSim = sim;
            var game = new UdpGame { Port = port };
            if (reader != null)
            {
                // A background thread, so a reader still running after Dispose's wait does not
                // keep the test process alive.
                game._reader = new Thread(() => reader(GlobalData.GetProcessNames(sim))) { IsBackground = true };
                game._reader.Start();
            }
            return game;
        }

        /// <summary>Plays rounds until done, or until 10 s from the start have gone: a round sends, then pauses. In the first
        /// sending each round starts the receiver anew (the test before may still be stopping it); later sendings leave it
        /// running, as Receive.Start drops what it holds.</summary>
        public void SendUntil(Func<bool> done, Action round, int pauseMs = 20)
        {
            // Only the first SendUntil of a game restarts the receiver, and then in each of its
            // rounds.
            bool start = !_sentBefore;
            _sentBefore = true;
            // done is checked before the first round, so a condition already met sends nothing.
            while (DateTime.UtcNow < _deadline && !done())
            {
                if (start) Receive.Start();
                round();
                Thread.Sleep(pauseMs);
            }
        }

        public void SendUntil(Func<bool> done, params byte[][] packets) => SendUntil(done, () => Send(packets));

        public void Send(params byte[][] packets)
        {
            foreach (byte[] packet in packets) _udp.Send(packet, packet.Length, "127.0.0.1", Port);
        }

        public void Dispose()
        {
            _udp.Dispose();
            // Playback ends before the wait, so the reader has its signal to return. Join's result
            // is not checked.
            GlobalData.playBackSim = Sim_ID.None;
            _reader?.Join(2000);
            // The receiver stops only after the reader was waited for.
            Receive.Stop();
            GlobalData.SimRunning = Sim_ID.None;
        }
    }
}
