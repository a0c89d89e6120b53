// Stand-in for one USB device interface (a HID top-level collection or a WinUSB interface): the device side
// of the program's handles. Each connection first says the access it was opened with (4 bytes, as CreateFile's
// desired access); reports the device sends go to the connections opened for reading.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Race_Hub_Scripts.Services.USBHandler;

namespace RaceHub.Stubs.Devices
{
    public sealed class DeviceInterface
    {
        private readonly List<Socket> _readers = new List<Socket>();
        private readonly List<Socket> _connections = new List<Socket>();
        private Socket _listener;
        private volatile bool _closed;

        public string HardwareId { get; }
        public string DevicePath { get; }
        public Guid InterfaceClassGuid { get; }
        public string SocketPath { get; private set; }

        /// <summary>Called with each report the program writes.</summary>
        public Action<DeviceInterface, byte[]> ReportReceived;

        public DeviceInterface(string hardwareId, string devicePath, Guid interfaceClassGuid)
        {
            HardwareId = hardwareId;
            DevicePath = devicePath;
            InterfaceClassGuid = interfaceClassGuid;
        }

        public void Open(string socketPath)
        {
            SocketPath = socketPath;
            _closed = false; // plugged in again
            File.Delete(socketPath);
            _listener = new Socket(AddressFamily.Unix, SocketType.Seqpacket, ProtocolType.Unspecified);
            _listener.Bind(new UnixDomainSocketEndPoint(socketPath));
            _listener.Listen(16);
            new Thread(AcceptLoop) { IsBackground = true, Name = "stand-in " + HardwareId }.Start();
        }

        private void AcceptLoop()
        {
            while (!_closed)
            {
                Socket connection;
                try
                {
                    connection = _listener.Accept();
                }
                catch (Exception)
                {
                    return;
                }

                lock (_connections) _connections.Add(connection);
                new Thread(() => ConnectionLoop(connection)) { IsBackground = true }.Start();
            }
        }

        private void ConnectionLoop(Socket connection)
        {
            var buffer = new byte[1024];
            try
            {
                int read = connection.Receive(buffer);
                if (read < 4) return;
                uint access = BitConverter.ToUInt32(buffer, 0);
                if ((access & Win32Native.GenericRead) != 0)
                {
                    lock (_readers) _readers.Add(connection);
                }

                while (!_closed)
                {
                    read = connection.Receive(buffer);
                    if (read <= 0) return;
                    byte[] report = new byte[read];
                    Array.Copy(buffer, report, read);
                    ReportReceived?.Invoke(this, report);
                }
            }
            catch (Exception)
            {
                // the program closed its handle
            }
            finally
            {
                lock (_readers) _readers.Remove(connection);
            }
        }

        /// <summary>Sends an input report to every handle the program opened for reading.</summary>
        public void Send(byte[] report)
        {
            Socket[] readers;
            lock (_readers) readers = _readers.ToArray();
            for (int waited = 0; readers.Length == 0 && !_closed && waited < 1000; waited += 10)
            {
                // a read handle opened together with the write handle may not have said its access yet
                Thread.Sleep(10);
                lock (_readers) readers = _readers.ToArray();
            }

            foreach (Socket reader in readers)
            {
                try
                {
                    reader.Send(report);
                }
                catch (Exception)
                {
                    lock (_readers) _readers.Remove(reader);
                }
            }
        }

        public void Close()
        {
            _closed = true;
            _listener?.Close();
            lock (_connections)
            {
                foreach (Socket connection in _connections)
                {
                    try { connection.Shutdown(SocketShutdown.Both); } catch (Exception) { }
                    connection.Close();
                }

                _connections.Clear();
            }

            if (SocketPath != null) File.Delete(SocketPath);
        }
    }
}
