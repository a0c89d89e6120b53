// Stand-in for LibUsbDfu (namespaces LibUsbDfu, DeviceProgramming, DeviceProgramming.Memory), the USB DFU
// firmware download library on LibUsbDotNet. A device is opened through the socket of its interface in the device
// stand-in's folder (LibUsbDotNet's registry entry), one control request a packet: the request, its value (2 bytes,
// little endian), then its data. A download is DfuSe's: for each segment the address pointer is set (DFU_DNLOAD block 0,
// command 0x21 and the address), then the data goes in blocks of TransferSize from block 2 on; the manifestation is the
// download of no data, after which the device leaves its bootloader (it detaches, closing the connection).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Sockets;
using DeviceProgramming.Memory;
using LibUsbDotNet.Main;

namespace DeviceProgramming.Memory
{
    public class Segment
    {
        public ulong StartAddress { get; }
        public byte[] Data { get; }

        public Segment(ulong startAddress, byte[] data)
        {
            StartAddress = startAddress; Data = data;
        }
    }

    public class RawMemory
    {
        private readonly List<Segment> _segments = new();
        public IReadOnlyList<Segment> Segments => _segments;

        /// <summary>Adds the segment unless it overlaps one already held.</summary>
        public bool TryAddSegment(Segment segment)
        {
            var end = segment.StartAddress + (ulong)segment.Data.Length;
            if (_segments.Any(s => segment.StartAddress < s.StartAddress + (ulong)s.Data.Length && s.StartAddress < end))
                return false;
            _segments.Add(segment);
            return true;
        }
    }
}

namespace LibUsbDfu
{
    public class DeviceInfo
    {
        public ushort VendorId { get; }
        public ushort ProductId { get; }

        public DeviceInfo(ushort vendorId, ushort productId)
        {
            VendorId = vendorId; ProductId = productId;
        }
    }

    public class Device : IDisposable
    {
        public const byte DfuDownload = 1;
        public const byte SetAddressPointer = 0x21;
        /// <summary>The data of one download block.</summary>
        public const int TransferSize = 512;
        private const uint GenericWrite = 0x40000000;

        private readonly Socket _socket;

        public DeviceInfo Info { get; }
        public event EventHandler<ProgressChangedEventArgs> DownloadProgressChanged;

        private Device(UsbRegistry registry)
        {
            Info = new DeviceInfo((ushort)registry.Vid, (ushort)registry.Pid);
            _socket = new Socket(AddressFamily.Unix, SocketType.Seqpacket, ProtocolType.Unspecified);
            try
            {
                _socket.Connect(new UnixDomainSocketEndPoint(registry.SocketPath));
                _socket.Send(BitConverter.GetBytes(GenericWrite)); // the access the interface is opened with
            }
            catch (SocketException e)
            {
                _socket.Dispose();
                throw new InvalidOperationException($"DFU device {registry.Vid:X4}:{registry.Pid:X4} could not be opened", e);
            }
        }

        public static Device OpenFirst(IEnumerable<UsbRegistry> devices, int vid, int pid)
        {
            var registry = devices.FirstOrDefault(r => r.Vid == vid && r.Pid == pid);
            if (registry == null) throw new InvalidOperationException($"No DFU device {vid:X4}:{pid:X4} found");
            return new Device(registry);
        }

        public void DownloadFirmware(RawMemory memory)
        {
            var total = memory.Segments.Sum(s => s.Data.Length);
            var done = 0;
            foreach (var segment in memory.Segments)
            {
                Download(0, new[] { SetAddressPointer }.Concat(BitConverter.GetBytes((uint)segment.StartAddress)).ToArray());
                for (int offset = 0, block = 2; offset < segment.Data.Length; offset += TransferSize, block++)
                {
                    var data = segment.Data.Skip(offset).Take(TransferSize).ToArray();
                    Download((ushort)block, data);
                    done += data.Length;
                    DownloadProgressChanged?.Invoke(this, new ProgressChangedEventArgs(total == 0 ? 100 : done * 100 / total, null));
                }
            }
        }

        /// <summary>Starts the manifestation and waits (at most 5 s) until the device has left its bootloader.</summary>
        public void Manifest()
        {
            Download(0, Array.Empty<byte>());
            _socket.ReceiveTimeout = 5000;
            try
            {
                while (_socket.Receive(new byte[64]) > 0) { }
            }
            catch (SocketException e) when (e.SocketErrorCode is SocketError.TimedOut or SocketError.WouldBlock)
            {
                throw new InvalidOperationException($"DFU device {Info.VendorId:X4}:{Info.ProductId:X4} did not leave its bootloader", e);
            }
            catch (SocketException)
            {
                // detached
            }
        }

        private void Download(ushort block, byte[] data)
        {
            var packet = new byte[3 + data.Length];
            packet[0] = DfuDownload;
            packet[1] = (byte)block;
            packet[2] = (byte)(block >> 8);
            data.CopyTo(packet, 3);
            try
            {
                _socket.Send(packet);
            }
            catch (ObjectDisposedException e)
            {
                throw new InvalidOperationException("DFU device is closed", e);
            }
        }

        public void Close() => _socket.Dispose();
        public void Dispose() => _socket.Dispose();
    }
}
