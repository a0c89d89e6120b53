// Stand-in for LibUsbDotNet, the libusb device library (UsbDevice.AllDevices and its registry entries).
// The devices it lists are the WinUSB interfaces of the device stand-in's folder (setting RACEHUB_USB_DEVICES, index
// devices.txt: socket file, hardware id "USB\VID_xxxx&PID_xxxx...", device path, interface class guid), as libusb lists
// the devices bound to WinUSB. LibUsbDotNet.DeviceNotify is imported, nothing of it called.
using System;
using System.Collections.Generic;
using System.IO;
using LibUsbDotNet.Main;

namespace LibUsbDotNet
{
    public abstract class UsbDevice
    {
        /// <summary>Device interface class of the WinUSB devices.</summary>
        private static readonly Guid WinUsbInterfaceClass = new Guid("A5DCBF10-6530-11D2-901F-00C04FB951ED");

        public static UsbRegDeviceList AllDevices
        {
            get
            {
                var list = new UsbRegDeviceList();
                var folder = Environment.GetEnvironmentVariable("RACEHUB_USB_DEVICES");
                var index = string.IsNullOrEmpty(folder) ? null : Path.Combine(folder, "devices.txt");
                // With no setting or no index file the list is empty here, while LibUsbDotNet
                // lists the devices actually attached.
                if (index == null || !File.Exists(index)) return list;
                foreach (var line in File.ReadAllLines(index))
                {
                    var parts = line.Split('\t');
                    if (parts.Length < 4 || !Guid.TryParse(parts[3], out var interfaceClass) || interfaceClass != WinUsbInterfaceClass) continue;
                    var id = parts[1].ToUpperInvariant();
                    int vid = id.IndexOf("VID_", StringComparison.Ordinal), pid = id.IndexOf("PID_", StringComparison.Ordinal);
                    if (vid < 0 || pid < 0) continue;
                    list.Add(new UsbRegistry(Convert.ToInt32(id.Substring(vid + 4, 4), 16), Convert.ToInt32(id.Substring(pid + 4, 4), 16), parts[2],
                        Path.Combine(folder, parts[0])));
                }

                return list;
            }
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
        /// <summary>The socket of the device's interface in the device folder.</summary>
        public string SocketPath { get; }

        public UsbRegistry(int vid, int pid, string devicePath, string socketPath)
        {
            Vid = vid; Pid = pid; DevicePath = devicePath; SocketPath = socketPath;
        }
    }

    public class UsbRegDeviceList : List<UsbRegistry>
    {
    }
}

namespace LibUsbDotNet.DeviceNotify
{
    internal enum EventType { DeviceArrival, DeviceRemoveComplete }
}
