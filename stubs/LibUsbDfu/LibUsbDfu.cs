// Stand-in for LibUsbDfu (namespaces LibUsbDfu, DeviceProgramming, DeviceProgramming.Memory), the USB DFU
// firmware download library on LibUsbDotNet. A download writes the segments into the registered device's memory.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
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
        private readonly UsbRegistry _registry;
        private bool _closed;

        public DeviceInfo Info { get; }
        public event EventHandler<ProgressChangedEventArgs> DownloadProgressChanged;

        private Device(UsbRegistry registry)
        {
            _registry = registry;
            Info = new DeviceInfo((ushort)registry.Vid, (ushort)registry.Pid);
        }

        public static Device OpenFirst(IEnumerable<UsbRegistry> devices, int vid, int pid)
        {
            var registry = devices.FirstOrDefault(r => r.Vid == vid && r.Pid == pid);
            if (registry == null) throw new InvalidOperationException($"No DFU device {vid:X4}:{pid:X4} found");
            return new Device(registry);
        }

        public void DownloadFirmware(RawMemory memory)
        {
            if (_closed) throw new ObjectDisposedException(nameof(Device));
            var total = memory.Segments.Sum(s => s.Data.Length);
            var done = 0;
            foreach (var segment in memory.Segments)
            {
                _registry.Memory[segment.StartAddress] = (byte[])segment.Data.Clone();
                done += segment.Data.Length;
                DownloadProgressChanged?.Invoke(this, new ProgressChangedEventArgs(total == 0 ? 100 : done * 100 / total, null));
            }
        }

        public void Manifest()
        {
            if (_closed) throw new ObjectDisposedException(nameof(Device));
            _registry.Manifested = true;
        }

        public void Close() => _closed = true;
        public void Dispose() => _closed = true;
    }
}
