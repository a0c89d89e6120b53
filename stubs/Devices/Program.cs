// Runs the device stand-in on its own: opens the device folder given as first argument (or by the setting
// RACEHUB_USB_DEVICES), plugs in one device of each kind and answers the program until stopped or, with a
// second argument, for that many seconds. --without-wheel leaves the steering wheel out.
// --wheelbase-fault NAME has the wheelbase report that motor fault (a WheelbaseMotorFaultBits name) in its status.
using System;
using System.Linq;
using System.Threading;
using Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase;
using Race_Hub_Scripts.Services.USBHandler;

namespace RaceHub.Stubs.Devices
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            bool wheel = Array.IndexOf(args, "--without-wheel") < 0;
            args = Array.FindAll(args, arg => arg != "--without-wheel");
            int fault = Array.IndexOf(args, "--wheelbase-fault");
            WheelbaseMotorFaultBits? motorFault = fault >= 0 && fault + 1 < args.Length
                && Enum.TryParse(args[fault + 1], out WheelbaseMotorFaultBits parsed) ? parsed : null;
            if (fault >= 0) args = args.Where((_, i) => i != fault && i != fault + 1).ToArray();
            string folder = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable(Win32Native.DeviceFolderSetting);
            if (string.IsNullOrEmpty(folder) || (fault >= 0 && motorFault == null))
            {
                Console.Error.WriteLine($"usage: RaceHub.DeviceStandIn FOLDER [SECONDS] [--without-wheel] [--wheelbase-fault NAME]  (or set {Win32Native.DeviceFolderSetting})");
                return 2;
            }

            using var devices = StandInSet.PlugAll(new DeviceFolder(folder), wheel);
            if (motorFault != null) devices.Devices.OfType<StandInWheelbase>().Single().MotorFaults = 1u << (int)motorFault.Value;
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
