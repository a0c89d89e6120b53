// Runs the device stand-in on its own: opens the device folder given as first argument (or by the setting
// RACEHUB_USB_DEVICES), plugs in one device of each kind and answers the program until stopped or, with a
// second argument, for that many seconds. --without-wheel leaves the steering wheel out.
using System;
using System.Threading;
using Race_Hub_Scripts.Services.USBHandler;

namespace RaceHub.Stubs.Devices
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            bool wheel = Array.IndexOf(args, "--without-wheel") < 0;
            args = Array.FindAll(args, arg => arg != "--without-wheel");
            string folder = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable(Win32Native.DeviceFolderSetting);
            if (string.IsNullOrEmpty(folder))
            {
                Console.Error.WriteLine($"usage: RaceHub.DeviceStandIn FOLDER [SECONDS] [--without-wheel]  (or set {Win32Native.DeviceFolderSetting})");
                return 2;
            }

            using var devices = StandInSet.PlugAll(new DeviceFolder(folder), wheel);
            foreach (StandInDevice device in devices.Devices)
            {
                foreach (DeviceInterface deviceInterface in device.Interfaces)
                {
                    Console.WriteLine($"device stand-in: {device.GetType().Name} {deviceInterface.DevicePath}");
                }
            }

            Console.WriteLine($"device stand-in: set {Win32Native.DeviceFolderSetting}={folder} for the program");
            if (args.Length > 1 && double.TryParse(args[1], out double seconds))
            {
                Thread.Sleep(TimeSpan.FromSeconds(seconds));
            }
            else
            {
                Thread.Sleep(Timeout.Infinite);
            }

            return 0;
        }
    }
}
