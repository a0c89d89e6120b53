// Stand-in for a steering wheel: answers the commands of the general collection that the program's
// SteeringWheelCommunicationService sends (firmware version, status, product serial, HID descriptor type, LED state and
// LED data, button and rotary settings, launch of the bootloader), decoded with the program's command structs; it lights its
// LEDs from the LED sequences, printing each change of colour. Its gamepad collection (1), where it has one, sends no reports.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using RaceHub.Start;
using Race_Hub_Scripts.MelteNo.Devices.SteeringWheel;
using Race_Hub_Scripts.MelteNo.Devices.Wheel;
using Race_Hub_Scripts.Services.DeviceCommunication;

namespace RaceHub.Stubs.Devices
{
    public class StandInSteeringWheel : StandInDevice
    {
        private const byte General = (byte)DeviceCollection.General;
        private const byte ProductSerialSet = 1;
        private const byte ProductSerialGet = 2;

        public FW_VERSION_STRUCT FirmwareVersion = new FW_VERSION_STRUCT { MAJOR = 2, MINOR = 4, BUILD = 21 };
        public BL_VERSION_STRUCT BootloaderVersion = new BL_VERSION_STRUCT { MAJOR = 1, MINOR = 2 };
        public string Serial = "RW00012345";
        public LED_OVERALL_STATE_TYPE LedOverallState = LED_OVERALL_STATE_TYPE.LED_STANDALONE_STATE;
        public byte LedTimerCount = 10;
        public readonly Dictionary<int, byte> RotaryModes = new Dictionary<int, byte>();
        public readonly Dictionary<int, byte> PushButtonModes = new Dictionary<int, byte>();
        public readonly List<byte[]> LedSequences = new List<byte[]>();

        /// <summary>The wheel's LEDs: the Forte GT's, as its PCB layout in the program's start has them.</summary>
        public int LedCount = ForteGtPcbLayout.FlagLed + 1;

        /// <summary>Pid of the bootloader the wheel restarts into.</summary>
        public int BootloaderPid = 45568;

        /// <summary>The bootloader device plugged in when the wheel was told to launch its bootloader.</summary>
        public StandInBootloader Bootloader { get; private set; }

        public DeviceInterface CommandInterface { get; }

        /// <summary>The number of gamepad collections of its HID descriptor (the descriptor type the wheel tells).</summary>
        public int Gamepads { get; }

        /// <summary>A wheel on the HID collection 2 of the given ids (by default a Forte GT wheel), with or without its gamepad on
        /// collection 1.</summary>
        public StandInSteeringWheel(int vid = 9267, int pid = 61959, bool gamepad = false) : base(vid, pid)
        {
            CommandInterface = AddHidInterface(2);
            if (gamepad)
            {
                AddHidInterface(1);
                Gamepads = 1;
            }
        }

        protected override void HandleReport(DeviceInterface deviceInterface, byte[] report)
        {
            if (report.Length < 2 || report[0] != General) return;
            var header = Read<USB_COMMAND_HEADER_TYPE>(report);
            switch ((GeneralGroupCommands)header.UsbGroupCommand)
            {
                case GeneralGroupCommands.FirmwareVersionCommand:
                    deviceInterface.Send(Reply(General, new USB_FIRMWARE_VERSION_RESP
                    {
                        UsbGroupCommand = header.UsbGroupCommand, Version = FirmwareVersion, BootloaderVersion = BootloaderVersion
                    }));
                    break;
                case GeneralGroupCommands.ProductSerialCommand:
                    if (report[2] == ProductSerialSet)
                    {
                        Serial = Encoding.ASCII.GetString(report, 3, 10);
                    }

                    var serialReply = new byte[11];
                    serialReply[0] = header.UsbGroupCommand;
                    Encoding.ASCII.GetBytes(Serial, 0, 10, serialReply, 1);
                    deviceInterface.Send(Reply(General, serialReply));
                    break;
                case GeneralGroupCommands.GetHidDescriptorCommand:
                    deviceInterface.Send(Reply(General, header.UsbGroupCommand, (byte)Gamepads));
                    break;
                case GeneralGroupCommands.StatusCommand:
                    deviceInterface.Send(Reply(General, new USB_STEERING_WHEEL_STATUS_TYPE
                    {
                        UsbCollection = General, UsbGroupCommand = header.UsbGroupCommand, LedOverallState = LedOverallState,
                        GlobalLedTimerCount = LedTimerCount
                    }));
                    break;
                case GeneralGroupCommands.LedCommands:
                case GeneralGroupCommands.LedGetCommands:
                    HandleLedCommand(deviceInterface, report);
                    break;
                case GeneralGroupCommands.ButtonsCommands:
                case GeneralGroupCommands.ButtonsGetCommands:
                    HandleButtonCommand(deviceInterface, report);
                    break;
                case GeneralGroupCommands.LaunchBootloader:
                    Folder.Unplug(this);
                    Bootloader = Folder.Plug(new StandInBootloader(Vid, BootloaderPid));
                    break;
            }
        }

        private void HandleLedCommand(DeviceInterface deviceInterface, byte[] report)
        {
            var command = Read<USB_SET_LED_OVERALL_STATE_TYPE>(report);
            switch ((LedCommands)command.UsbLedCommand)
            {
                case LedCommands.Led_SetOverallLedState:
                    LedOverallState = command.UsbOverallState;
                    deviceInterface.Send(Reply(General, command));
                    break;
                case LedCommands.Led_GetOverallLedState:
                    command.UsbOverallState = LedOverallState;
                    deviceInterface.Send(Reply(General, command));
                    break;
                case LedCommands.Led_Sequence:
                    lock (LedSequences) LedSequences.Add(report);
                    ShowSequence(report);
                    break;
            }
        }

        /// <summary>Lights the LEDs of an LED sequence: from the index of its first LED (the first data byte shifted right by one),
        /// one colour a LED, up to the wheel's last LED.</summary>
        private void ShowSequence(byte[] report)
        {
            int size = Marshal.SizeOf<COLOR_LED_STRUCT_NO_INTENSITY_TYPE>();
            for (int index = report[3] >> 1, offset = 4; index < LedCount && offset + size <= report.Length; index++, offset += size)
            {
                var colour = Read<COLOR_LED_STRUCT_NO_INTENSITY_TYPE>(report, offset);
                ShowLed(index, colour.R, colour.G, colour.B);
            }
        }

        private void HandleButtonCommand(DeviceInterface deviceInterface, byte[] report)
        {
            var rotary = Read<USB_SET_ROTARY_STATE_TYPE>(report);
            switch ((ButtonCommand)rotary.UsbButtonCommand)
            {
                case ButtonCommand.SetRotaryConfigState:
                    RotaryModes[rotary.RotaryIndex] = rotary.RotaryMode;
                    break;
                case ButtonCommand.GetRotaryConfigState:
                    rotary.RotaryMode = RotaryModes.TryGetValue(rotary.RotaryIndex, out byte mode) ? mode : (byte)0;
                    break;
                case ButtonCommand.SetPushButtonState:
                    var push = Read<USB_SET_PUSH_BUTTON_TYPE>(report);
                    PushButtonModes[push.ButtonIndex] = (byte)push.PushMode;
                    break;
            }

            deviceInterface.Send(Reply(General, rotary));
        }
    }
}
