// Stand-in for LibUsbDotNet, the libusb device library (UsbDevice.AllDevices and its registry entries).
// It lists no device unless one is registered with UsbDevice.Register. LibUsbDotNet.DeviceNotify is imported, nothing of it called.
using System.Collections.Generic;
using LibUsbDotNet.Main;

namespace LibUsbDotNet
{
    public abstract class UsbDevice
    {
        private static readonly UsbRegDeviceList Registered = new();

        public static UsbRegDeviceList AllDevices
        {
            get { lock (Registered) return new UsbRegDeviceList(Registered); }
        }

        public static void Register(UsbRegistry registry)
        {
            lock (Registered) Registered.Add(registry);
        }

        public static void Unregister(UsbRegistry registry)
        {
            lock (Registered) Registered.Remove(registry);
        }
    }
}

namespace LibUsbDotNet.Main
{
    public class UsbRegistry
    {
        public int Vid { get; }
        public int Pid { get; }
        public string DevicePath { get; }
        /// <summary>What was written to the device's memory, by start address.</summary>
        public Dictionary<ulong, byte[]> Memory { get; } = new();
        public bool Manifested { get; set; }

        public UsbRegistry(int vid, int pid, string devicePath)
        {
            Vid = vid; Pid = pid; DevicePath = devicePath;
        }
    }

    public class UsbRegDeviceList : List<UsbRegistry>
    {
        public UsbRegDeviceList() { }
        public UsbRegDeviceList(IEnumerable<UsbRegistry> items) : base(items) { }
    }
}

namespace LibUsbDotNet.DeviceNotify
{
    internal enum EventType { DeviceArrival, DeviceRemoveComplete }
}
