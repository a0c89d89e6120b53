using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using MadWizard.WinUSBNet;
using Microsoft.Win32.SafeHandles;
using Race_Hub_Scripts.MelteNo.DataObjects;
using Race_Hub_Scripts.MelteNo.Devices.SteeringWheel;
using Race_Hub_Scripts.MelteNo.Devices.Wheel;
using Race_Hub_Scripts.Services.DeviceCommunication;
using Race_Hub_Scripts.Services.DeviceCommunication.DataObjects;
using Race_Hub_Scripts.Services.USBHandler;
using Race_Hub_Scripts.Utils;
using RaceHub.Stubs.Devices;
using Xunit;

namespace RaceHub.Tests.Devices
{
    /// <summary>The stand-in wheel found and spoken to through the program's device bindings and USB handles.</summary>
    // The device folder setting is one for the process: these tests run alone, as the engine's do (DeviceFixture's scene looks for devices through it).
    [Collection("Engine")]
    public class UsbHandleStandInTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "racehub-devices-" + Guid.NewGuid().ToString("N")[..8]);
        private readonly DeviceFolder _devices;
        private readonly string _previousSetting = Environment.GetEnvironmentVariable(Win32Native.DeviceFolderSetting);

        public UsbHandleStandInTests()
        {
            Environment.SetEnvironmentVariable(Win32Native.DeviceFolderSetting, _folder);
            _devices = new DeviceFolder(_folder);
        }

        public void Dispose()
        {
            _devices.Dispose();
            Directory.Delete(_folder, true);
            Environment.SetEnvironmentVariable(Win32Native.DeviceFolderSetting, _previousSetting);
        }

        /// <summary>The hardware id and device path of the first HID interface, as the USB check reads them.</summary>
        private static (string hardwareId, string path) FindHidInterface()
        {
            IntPtr set = Win32Native.SetupDiGetClassDevs(ref Win32Native.InterfaceClassGuid, IntPtr.Zero, IntPtr.Zero,
                Win32Native.DIGCF_PRESENT | Win32Native.DIGCF_DEVICEINTERFACE);
            var interfaceData = new Win32Native.SP_DEVICE_INTERFACE_DATA();
            Assert.True(Win32Native.SetupDiEnumDeviceInterfaces(set, IntPtr.Zero, ref Win32Native.InterfaceClassGuid, 0, ref interfaceData));
            var infoData = new Win32Native.SP_DEVINFO_DATA();
            Win32Native.SetupDiEnumDeviceInfo(set, 0, ref infoData);
            uint type = 0, size = 0, written = 0;
            Win32Native.SetupDiGetDeviceRegistryProperty(set, ref infoData, Win32Native.SpdrpHardwareid, ref type, IntPtr.Zero, 0, ref size);
            IntPtr idBuffer = Marshal.AllocHGlobal((int)size);
            Win32Native.SetupDiGetDeviceRegistryProperty(set, ref infoData, Win32Native.SpdrpHardwareid, ref type, idBuffer, size, ref written);
            string hardwareId = Marshal.PtrToStringUni(idBuffer);
            Marshal.FreeHGlobal(idBuffer);
            Assert.False(Win32Native.SetupDiGetDeviceInterfaceDetail(set, ref interfaceData, IntPtr.Zero, 0, ref size, IntPtr.Zero));
            IntPtr detail = Marshal.AllocHGlobal((int)size);
            Assert.True(Win32Native.SetupDiGetDeviceInterfaceDetail(set, ref interfaceData, detail, size, IntPtr.Zero, IntPtr.Zero));
            string path = Marshal.PtrToStringUni(detail + 4);
            Marshal.FreeHGlobal(detail);
            Assert.False(Win32Native.SetupDiEnumDeviceInterfaces(set, IntPtr.Zero, ref Win32Native.InterfaceClassGuid, 1, ref interfaceData));
            Win32Native.SetupDiDestroyDeviceInfoList(set);
            return (hardwareId, path);
        }

        private static UsbCommunicationHandleSafeFileHandle Open(string path, uint access, UsbCommunicationHandleType type)
        {
            SafeFileHandle handle = Win32Native.CreateFile(path, access, Win32Native.FileShareRead | Win32Native.FileShareWrite,
                IntPtr.Zero, Win32Native.OpenExisting, 0, IntPtr.Zero);
            Assert.Equal(0, Marshal.GetLastWin32Error());
            return new UsbCommunicationHandleSafeFileHandle(handle, 64, type);
        }

        private static byte[] Exchange(UsbCommunicationHandleSafeFileHandle write, UsbCommunicationHandleSafeFileHandle read, byte[] command)
        {
            uint count = 0;
            Assert.True(write.WriteData(command, 64, ref count));
            var reply = new byte[65];
            Assert.True(read.ReadData(reply, 64, ref count));
            return reply;
        }

        [Fact]
        public void StandInWheelFoundAndReadThroughTheProgramsHandles()
        {
            _devices.Plug(new StandInSteeringWheel());
            var (hardwareId, path) = FindHidInterface();
            var found = new HidPidVidHolder();
            Assert.True(found.SetDataFromUsbDeviceId(hardwareId.ToLowerInvariant()));
            Assert.True(found.DeviceIdsEquals(new HidPidVidHolder(9267, 61959)));
            Assert.Equal(HidPidVidHolder.DefaultHidCollection, found.HidCollection);

            using var read = Open(path, Win32Native.GenericRead, UsbCommunicationHandleType.Read);
            using var write = Open(path, Win32Native.GenericWrite, UsbCommunicationHandleType.Write);
            var header = new USB_COMMAND_HEADER_TYPE { UsbCollection = (byte)DeviceCollection.General, UsbGroupCommand = (byte)GeneralGroupCommands.FirmwareVersionCommand };
            var firmware = Exchange(write, read, header.Serialize(64)).Deserialize<USB_FIRMWARE_VERSION_RESP>();
            Assert.Equal((2, 4, 21), (firmware.Version.MAJOR, firmware.Version.MINOR, (int)firmware.Version.BUILD));

            Assert.Equal("RW00012345", Encoding.ASCII.GetString(Exchange(write, read, new byte[] { 2, 112, 2 })[2..12]));

            var setState = new USB_SET_LED_OVERALL_STATE_TYPE { UsbCollection = 2, UsbGroupCommand = (byte)GeneralGroupCommands.LedCommands,
                UsbLedCommand = (byte)LedCommands.Led_SetOverallLedState, UsbOverallState = LED_OVERALL_STATE_TYPE.LED_EXTERNAL_CONTROL };
            Exchange(write, read, setState.Serialize(64));
            var getState = setState with { };
            getState.UsbGroupCommand = (byte)GeneralGroupCommands.LedGetCommands;
            getState.UsbLedCommand = (byte)LedCommands.Led_GetOverallLedState;
            getState.UsbOverallState = LED_OVERALL_STATE_TYPE.LED_NO_STATE;
            Assert.Equal(LED_OVERALL_STATE_TYPE.LED_EXTERNAL_CONTROL,
                Exchange(write, read, getState.Serialize(64)).Deserialize<USB_SET_LED_OVERALL_STATE_TYPE>().UsbOverallState);
        }

        [Fact]
        public void WheelLaunchingItsBootloaderTurnsIntoTheBootloaderDevice()
        {
            var wheel = _devices.Plug(new StandInSteeringWheel());
            var (_, path) = FindHidInterface();
            using var write = Open(path, Win32Native.GenericWrite, UsbCommunicationHandleType.Write);
            uint count = 0;
            write.WriteData(new USB_COMMAND_HEADER_TYPE { UsbCollection = 2, UsbGroupCommand = (byte)GeneralGroupCommands.LaunchBootloader }.Serialize(64), 64, ref count);

            var deadline = DateTime.UtcNow.AddSeconds(5);
            while (wheel.Bootloader == null && DateTime.UtcNow < deadline) System.Threading.Thread.Sleep(10);
            var bootloaders = USBDevice.GetDevices(StandInDevice.UsbDeviceInterfaceClass);
            Assert.Contains(bootloaders, info => info.VID == 9267 && info.PID == 45568);
            Assert.Empty(Win32Native.ReadDeviceFolder().Where(x => x.InterfaceClassGuid == Win32Native.InterfaceClassGuid));
        }
    }
}
