// Stand-in for one of the maker's USB devices: its interfaces as the program finds them, and the state it
// keeps between commands.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Race_Hub_Scripts.Services.USBHandler;

namespace RaceHub.Stubs.Devices
{
    public abstract class StandInDevice
    {
        private static int _lastInstance;
        private int _hidInstance;

        public static readonly Guid HidInterfaceClass = Win32Native.InterfaceClassGuid;
        public static readonly Guid UsbDeviceInterfaceClass = new Guid("A5DCBF10-6530-11D2-901F-00C04FB951ED");

        public readonly List<DeviceInterface> Interfaces = new List<DeviceInterface>();
        public DeviceFolder Folder { get; internal set; }
        public int Vid { get; }
        public int Pid { get; }

        /// <summary>Every report the program wrote to the device, in order.</summary>
        public readonly List<byte[]> ReceivedReports = new List<byte[]>();

        /// <summary>The colour each LED of the device shows, by LED index.</summary>
        public readonly Dictionary<int, (byte r, byte g, byte b)> LitLeds = new Dictionary<int, (byte r, byte g, byte b)>();

        protected StandInDevice(int vid, int pid)
        {
            Vid = vid;
            Pid = pid;
        }

        /// <summary>Adds a HID interface of the device: its top-level collection (0 for none).</summary>
        protected DeviceInterface AddHidInterface(int collection)
        {
            // the collections of one device share its instance in their paths, as Windows gives them
            int instance = _hidInstance != 0 ? _hidInstance : _hidInstance = System.Threading.Interlocked.Increment(ref _lastInstance);
            string ids = $"vid_{Vid:x4}&pid_{Pid:x4}" + (collection > 0 ? $"&col{collection:x2}" : string.Empty);
            var deviceInterface = new DeviceInterface(
                $"HID\\{ids.ToUpperInvariant()}&REV_0100",
                $"\\\\?\\hid#{ids}#7&{instance:x6}&0&{collection:x4}#{{{HidInterfaceClass}}}",
                HidInterfaceClass);
            deviceInterface.ReportReceived = OnReport;
            Interfaces.Add(deviceInterface);
            return deviceInterface;
        }

        /// <summary>Adds a WinUSB interface of the device.</summary>
        protected DeviceInterface AddWinUsbInterface()
        {
            int instance = System.Threading.Interlocked.Increment(ref _lastInstance);
            var deviceInterface = new DeviceInterface(
                $"USB\\VID_{Vid:X4}&PID_{Pid:X4}&REV_0100",
                $"\\\\?\\usb#vid_{Vid:x4}&pid_{Pid:x4}#{instance:x8}#{{{UsbDeviceInterfaceClass}}}",
                UsbDeviceInterfaceClass);
            Interfaces.Add(deviceInterface);
            return deviceInterface;
        }

        private void OnReport(DeviceInterface deviceInterface, byte[] report)
        {
            lock (ReceivedReports) ReceivedReports.Add(report);
            HandleReport(deviceInterface, report);
        }

        /// <summary>Lights an LED of the device: one line a change of its colour (device, LED index, colour).</summary>
        protected void ShowLed(int index, byte r, byte g, byte b)
        {
            lock (LitLeds)
            {
                if (LitLeds.TryGetValue(index, out var lit) && lit == (r, g, b))
                {
                    return;
                }

                LitLeds[index] = (r, g, b);
            }

            Console.WriteLine($"device stand-in: {GetType().Name} LED {index} #{r:X2}{g:X2}{b:X2}");
        }

        /// <summary>Answers a report the program wrote.</summary>
        protected abstract void HandleReport(DeviceInterface deviceInterface, byte[] report);

        internal void Close()
        {
            foreach (DeviceInterface deviceInterface in Interfaces)
            {
                deviceInterface.Close();
            }
        }

        /// <summary>Reads a packet of the program's from a report at an offset (bytes missing at the end read as zeros).</summary>
        protected static T Read<T>(byte[] report, int offset = 0) where T : unmanaged
        {
            T value = default;
            Span<byte> target = MemoryMarshal.AsBytes(MemoryMarshal.CreateSpan(ref value, 1));
            report.AsSpan(offset, Math.Min(target.Length, Math.Max(0, report.Length - offset))).CopyTo(target);
            return value;
        }

        /// <summary>The bytes of a packet of the program's.</summary>
        protected static byte[] Bytes<T>(T packet) where T : unmanaged
        {
            return MemoryMarshal.AsBytes(MemoryMarshal.CreateReadOnlySpan(ref packet, 1)).ToArray();
        }

        /// <summary>An input report: the report id followed by a packet of the program's.</summary>
        protected static byte[] Reply<T>(byte reportId, T payload, int reportSize = 64) where T : unmanaged
        {
            byte[] report = new byte[reportSize];
            report[0] = reportId;
            ReadOnlySpan<byte> bytes = MemoryMarshal.AsBytes(MemoryMarshal.CreateReadOnlySpan(ref payload, 1));
            bytes.Slice(0, Math.Min(bytes.Length, reportSize - 1)).CopyTo(report.AsSpan(1));
            return report;
        }

        /// <summary>An input report: the report id followed by bytes.</summary>
        protected static byte[] Reply(byte reportId, params byte[] payload)
        {
            byte[] report = new byte[64];
            report[0] = reportId;
            Array.Copy(payload, 0, report, 1, Math.Min(payload.Length, 63));
            return report;
        }
    }
}
