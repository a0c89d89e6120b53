using System;
using System.IO;
using Microsoft.Win32.SafeHandles;
using Race_Hub_Scripts.MelteNo.Devices;
using Race_Hub_Scripts.Services.USBHandler;
using RaceHub.Stubs.Devices;

namespace RaceHub.Tests.Services
{
    /// <summary>A stand-in RaceLCD plugged into a device folder of its own (the USB setting points there), and the program's
    /// RaceLCD device opened on it, as the device manager opens a HID device: its communicator and SD card service. The main
    /// scene's managers are there too (a device asks the update service, whose start logs and reads the version type).</summary>
    public sealed class RaceLcdOnUsb : IDisposable
    {
        /// <summary>
        /// Taken at construction so that Dispose can put the previous value back.
        /// </summary>
        private readonly string _previousDevices = Environment.GetEnvironmentVariable(Win32Native.DeviceFolderSetting);
        private readonly DeviceFolder _devices;
        /// <summary>
        /// A field initializer, so the managers exist before the constructor body plugs in the
        /// device.
        /// </summary>
        private readonly ServicesScene _scene = new ServicesScene(SWVersionType.DEVTEST);
        public readonly string Folder = Directory.CreateTempSubdirectory("racehub-racelcd-").FullName;
        public readonly StandInRaceLCD StandIn;
        private RaceLCD _device;

        public RaceLcdOnUsb()
        {
            // Set before plugging, so that the program looks up devices in the same folder the
            // device is plugged into.
            Environment.SetEnvironmentVariable(Win32Native.DeviceFolderSetting, Path.Combine(Folder, "usb"));
            _devices = new DeviceFolder(Path.Combine(Folder, "usb"));
            StandIn = _devices.Plug(new StandInRaceLCD());
        }

        /// <summary>The program's device, opened once the stand-in's card is laid out.</summary>
        public RaceLCD Device => _device ??= new RaceLCD(StandIn.CommandInterface.DevicePath, Open(Win32Native.GenericWrite), Open(Win32Native.GenericRead));

        /// <summary>
        /// Opened twice, once for writing and once for reading, both sharing read and write.
        /// </summary>
        private SafeFileHandle Open(uint access) => Win32Native.CreateFile(StandIn.CommandInterface.DevicePath, access,
            Win32Native.FileShareRead | Win32Native.FileShareWrite, IntPtr.Zero, Win32Native.OpenExisting, 0, IntPtr.Zero);

        public void Dispose()
        {
            // The device's handles are closed before its folder and the test folder are removed.
            _device?.Dispose();
            _devices.Dispose();
            Environment.SetEnvironmentVariable(Win32Native.DeviceFolderSetting, _previousDevices);
            Directory.Delete(Folder, true);
            _scene.Dispose();
        }
    }
}
