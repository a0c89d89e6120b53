// Stand-in for a handbrake (by default a Forte handbrake): the pedal electronics with one analog pin, answering the
// commands of the program's HandbrakeGeneralFunctions and PedalAnalogService for a handbrake (firmware version,
// serial, game profile id, input mode, calibration mode and calibration in progress, and the analog inputs and the
// calibration, deadzone and response curve commands that the pedals answer too), decoded and answered with the
// program's command structs, and showing the LED colours the program's LED service sends it.
using System;
using System.Collections.Generic;
using System.Linq;
using Race_Hub_Scripts.MelteNo.Devices.Handbrake;
using Race_Hub_Scripts.MelteNo.Devices.Pedals;
using Race_Hub_Scripts.MelteNo.Devices.SteeringWheel;
using Race_Hub_Scripts.Services.DeviceCommunication;

namespace RaceHub.Stubs.Devices
{
    public class StandInHandbrake : StandInPedals
    {
        private const byte General = (byte)DeviceCollection.General, Pedals = (byte)DeviceCollection.Pedals;
        private const byte SetOptions = (byte)PedalSubFunctions.Set_Analog_Options, GetOptions = (byte)PedalSubFunctions.Get_Analog_Options;
        private const byte LedColors = 0x14;

        public new FW_VERSION_STRUCT_UINT FirmwareVersion = new FW_VERSION_STRUCT_UINT { MAJOR = 2, MINOR = 3, BUILD = 1 };
        public new FW_VERSION_STRUCT_UINT BootloaderVersion = new FW_VERSION_STRUCT_UINT { MAJOR = 1, MINOR = 0, BUILD = 0 };
        public HandbrakeInputModes InputMode = HandbrakeInputModes.Analog;
        public byte CalibrationMode;
        public bool CalibrationInProgress;

        /// <summary>A handbrake on the HID collection 2 of the given ids (by default a Forte handbrake), with its gamepad on collection 1.</summary>
        public StandInHandbrake(int vid = 9267, int pid = 62721) : base(vid, pid)
        {
            Serial = "HB00024680";
        }

        protected override void HandleReport(DeviceInterface deviceInterface, byte[] report)
        {
            if (report.Length < 3 || !HandleElectronics(deviceInterface, report))
            {
                base.HandleReport(deviceInterface, report);
            }
        }

        /// <summary>Answers the commands of the handbrake's and shifter's electronics; false for those the pedals answer.</summary>
        protected virtual bool HandleElectronics(DeviceInterface deviceInterface, byte[] report)
        {
            if (report[0] == General && report[1] == (byte)GeneralCommands.Get_Firmware_Version)
            {
                deviceInterface.Send(Reply(General, new USB_FIRMWARE_VERSION_RESP_V2
                {
                    UsbGroupCommand = report[1], FirmwareVersion = FirmwareVersion, BootloaderVersion = BootloaderVersion
                }));
                return true;
            }

            if (report[0] == General && report[1] == LedColors)
            {
                // the LED header, then one colour (R, G, B) a LED
                for (int led = 0; 2 + 3 * led + 2 < report.Length && led < LedCount; led++)
                {
                    ShowLed(led, report[2 + 3 * led], report[3 + 3 * led], report[4 + 3 * led]);
                }

                return true;
            }

            if (report[0] == Pedals && report[1] == (byte)PedalSubFunctions.PedalsGeneral)
            {
                if (report[2] == (byte)PedalGeneralFunctions.Set_Game_Profile_ID) GameProfileId = new Guid(report.AsSpan(3, 16));
                if (report[2] == (byte)PedalGeneralFunctions.Get_Game_Profile_ID || report[2] == (byte)PedalGeneralFunctions.Set_Game_Profile_ID)
                {
                    deviceInterface.Send(Reply(Pedals, new[] { report[1] }.Concat(GameProfileId.ToByteArray()).ToArray()));
                    return true;
                }
            }

            if ((report[1] == SetOptions || report[1] == GetOptions) && report.Length > 3)
            {
                byte[] value = Option(report[1] == SetOptions, report[2], report[3]);
                if (value != null)
                {
                    deviceInterface.Send(Reply(General, new[] { General, report[1], report[2] }.Concat(value).ToArray()));
                    return true;
                }
            }

            return false;
        }

        /// <summary>Sets (from its first data byte) or reads an analog option; its value, or null for an option it does not have.</summary>
        protected virtual byte[] Option(bool set, byte option, byte data)
        {
            switch (option)
            {
                case (byte)SetAnalogOptions.Set_Input_Mode:
                    if (set) InputMode = (HandbrakeInputModes)data;
                    return new[] { (byte)InputMode };
                case (byte)SetAnalogOptions.Set_Calibration_Mode:
                    if (set) CalibrationMode = data;
                    return new[] { CalibrationMode };
                case (byte)SetAnalogOptions.Set_Calibration_In_Progress when set:
                    CalibrationInProgress = data != 0;
                    return new[] { Convert.ToByte(CalibrationInProgress) };
            }

            return null;
        }

        /// <summary>The number of LEDs it has (the program's handbrake class makes nine).</summary>
        protected virtual int LedCount => 9;
    }
}
