// Stand-in for the USB devices present on a Windows machine: a folder holding one Unix seqpacket socket per
// device interface and the index file that lists them (socket file, hardware id, device path, interface class),
// the form in which the program's Win32Native finds devices through the setting RACEHUB_USB_DEVICES.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Race_Hub_Scripts.Services.USBHandler;

namespace RaceHub.Stubs.Devices
{
    public sealed class DeviceFolder : IDisposable
    {
        private readonly List<StandInDevice> _devices = new List<StandInDevice>();
        private int _lastSocket;

        public string Path { get; }
        public IReadOnlyList<StandInDevice> Devices => _devices;

        public DeviceFolder(string path)
        {
            Path = path;
            Directory.CreateDirectory(path);
            WriteIndex();
        }

        /// <summary>Plugs a device in: opens its interfaces and lists them.</summary>
        public T Plug<T>(T device) where T : StandInDevice
        {
            lock (_devices)
            {
                foreach (DeviceInterface deviceInterface in device.Interfaces)
                {
                    deviceInterface.Open(System.IO.Path.Combine(Path, $"if{++_lastSocket}.sock"));
                }

                _devices.Add(device);
                device.Folder = this;
                WriteIndex();
            }

            return device;
        }

        /// <summary>Unplugs a device: drops it from the list and closes its interfaces.</summary>
        public void Unplug(StandInDevice device)
        {
            lock (_devices)
            {
                if (!_devices.Remove(device)) return;
                WriteIndex();
            }

            device.Close();
        }

        private void WriteIndex()
        {
            var lines = _devices.SelectMany(d => d.Interfaces).Select(i =>
                $"{System.IO.Path.GetFileName(i.SocketPath)}\t{i.HardwareId}\t{i.DevicePath}\t{i.InterfaceClassGuid}");
            string temp = System.IO.Path.Combine(Path, Win32Native.DeviceIndexFileName + ".tmp");
            File.WriteAllLines(temp, lines);
            File.Move(temp, System.IO.Path.Combine(Path, Win32Native.DeviceIndexFileName), true);
        }

        public void Dispose()
        {
            foreach (StandInDevice device in _devices.ToList())
            {
                Unplug(device);
            }
        }
    }
}
