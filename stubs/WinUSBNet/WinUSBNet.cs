// Stand-in for WinUSBNet (namespace MadWizard.WinUSBNet), the WinUSB device library for Windows.
// It finds no device unless one is registered with USBDevice.Register; a registered device answers
// through its pipes with the responder given at registration.
using System;
using System.Collections.Generic;
using System.Linq;

namespace MadWizard.WinUSBNet
{
    public enum USBBaseClass { Unknown = -1, None = 0, VendorSpecific = 0xFF }

    public class USBException : Exception
    {
        public USBException(string message) : base(message) { }
    }

    public class USBDeviceInfo
    {
        public int VID { get; }
        public int PID { get; }
        public string DevicePath { get; }
        public string Manufacturer { get; }
        public string DeviceDescription { get; }

        public USBDeviceInfo(int vid, int pid, string devicePath, string manufacturer = "", string deviceDescription = "")
        {
            VID = vid; PID = pid; DevicePath = devicePath; Manufacturer = manufacturer; DeviceDescription = deviceDescription;
        }
    }

    public class USBDeviceDescriptor
    {
        public string Manufacturer { get; internal set; }
        public string Product { get; internal set; }
    }

    /// <summary>The device side of a registered device: gets what is written to the OUT pipe, gives back what the IN pipe reads.</summary>
    public interface IUSBDeviceResponder
    {
        byte[] Answer(byte[] written);
    }

    public class USBPipe
    {
        private readonly Queue<byte> _pending;
        private readonly USBDevice _device;

        internal USBPipe(USBDevice device, Queue<byte> pending)
        {
            _device = device; _pending = pending;
        }

        public void Write(byte[] buffer, int offset, int length)
        {
            if (_device.Disposed) throw new USBException("Device is closed");
            var written = new byte[length];
            Array.Copy(buffer, offset, written, 0, length);
            // The responder answers synchronously inside Write. Its bytes then wait in the queue
            // that both pipes of the device share, until Read takes them.
            var answer = _device.Responder?.Answer(written);
            if (answer == null) return;
            lock (_pending) foreach (var b in answer) _pending.Enqueue(b);
        }

        /// <summary>
        /// Read returns at once with whatever is queued, which may be 0 bytes, where a real WinUSB
        /// read waits for the device or its timeout.
        /// </summary>
        public int Read(byte[] buffer, int offset, int length)
        {
            if (_device.Disposed) throw new USBException("Device is closed");
            var count = 0;
            lock (_pending)
                while (count < length && _pending.Count > 0) buffer[offset + count++] = _pending.Dequeue();
            return count;
        }
    }

    public class USBInterface
    {
        public USBBaseClass BaseClass { get; }
        public USBPipe InPipe { get; }
        public USBPipe OutPipe { get; }

        internal USBInterface(USBBaseClass baseClass, USBPipe inPipe, USBPipe outPipe)
        {
            BaseClass = baseClass; InPipe = inPipe; OutPipe = outPipe;
        }
    }

    public class USBInterfaceCollection : List<USBInterface>
    {
        public USBInterface Find(USBBaseClass baseClass) => this.FirstOrDefault(i => i.BaseClass == baseClass);
    }

    public class USBDevice : IDisposable
    {
        private static readonly List<(Guid guid, USBDeviceInfo info, USBDeviceDescriptor descriptor, IUSBDeviceResponder responder)> Registered = new();

        public USBDeviceDescriptor Descriptor { get; }
        public USBInterfaceCollection Interfaces { get; } = new();
        internal IUSBDeviceResponder Responder { get; }
        internal bool Disposed { get; private set; }

        /// <summary>Makes a device present to GetDevices under the interface guid.</summary>
        public static void Register(Guid guid, USBDeviceInfo info, string product, IUSBDeviceResponder responder)
        {
            var descriptor = new USBDeviceDescriptor { Manufacturer = info.Manufacturer, Product = product };
            lock (Registered) Registered.Add((guid, info, descriptor, responder));
        }

        public static void Unregister(USBDeviceInfo info)
        {
            lock (Registered) Registered.RemoveAll(r => r.info == info);
        }

        public static USBDeviceInfo[] GetDevices(Guid guid)
        {
            // No hardware is enumerated: the result holds only devices added through Register,
            // followed by entries from the folder index.
            lock (Registered) return Registered.Where(r => r.guid == guid).Select(r => r.info).Concat(GetFolderDevices(guid)).ToArray();
        }

        /// <summary>
        /// Devices of the device stand-in's folder (setting RACEHUB_USB_DEVICES, index devices.txt: socket file,
        /// hardware id "USB\VID_xxxx&amp;PID_xxxx...", device path, interface class guid) under the interface guid.
        /// </summary>
        private static IEnumerable<USBDeviceInfo> GetFolderDevices(Guid guid)
        {
            var folder = Environment.GetEnvironmentVariable("RACEHUB_USB_DEVICES");
            var index = string.IsNullOrEmpty(folder) ? null : System.IO.Path.Combine(folder, "devices.txt");
            if (index == null || !System.IO.File.Exists(index)) yield break;
            foreach (var parts in System.IO.File.ReadAllLines(index).Select(l => l.Split('\t')))
            {
                if (parts.Length < 4 || !Guid.TryParse(parts[3], out var interfaceGuid) || interfaceGuid != guid) continue;
                var id = parts[1].ToUpperInvariant();
                int vid = id.IndexOf("VID_", StringComparison.Ordinal), pid = id.IndexOf("PID_", StringComparison.Ordinal);
                if (vid < 0 || pid < 0) continue;
                yield return new USBDeviceInfo(Convert.ToInt32(id.Substring(vid + 4, 4), 16), Convert.ToInt32(id.Substring(pid + 4, 4), 16), parts[2]);
            }
        }

        public USBDevice(USBDeviceInfo info)
        {
            (Guid guid, USBDeviceInfo info, USBDeviceDescriptor descriptor, IUSBDeviceResponder responder) entry;
            // Only devices added by Register can be opened. A device listed only from the folder
            // index has no entry here, so the constructor throws USBException.
            lock (Registered) entry = Registered.FirstOrDefault(r => r.info.DevicePath == info.DevicePath);
            if (entry.info == null) throw new USBException("Failed to open device " + info.DevicePath);
            Descriptor = entry.descriptor;
            Responder = entry.responder;
            var pending = new Queue<byte>();
            // Every opened device reports exactly one vendor-specific interface, whatever the real
            // device's descriptors would list.
            Interfaces.Add(new USBInterface(USBBaseClass.VendorSpecific, new USBPipe(this, pending), new USBPipe(this, pending)));
        }

        public void Dispose() => Disposed = true;
    }
}
