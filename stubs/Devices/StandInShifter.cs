// Stand-in for a shifter (by default a Forte shifter): the handbrake's electronics and firmware (the program updates
// both with one firmware) with eight analog gear positions, answering the commands of the program's
// ShifterGeneralFunctions and PedalAnalogService for a shifter (firmware version, serial, game profile id, input mode,
// gear position calibration, analog inputs), decoded and answered with the program's command structs, and showing
// the LED colours the program's LED service sends it.
using System;
using System.Linq;
using Mediators.Shifter;
using Race_Hub_Scripts.MelteNo.Devices.Pedals;
using Race_Hub_Scripts.MelteNo.Devices.Shifter;
using Race_Hub_Scripts.Services.DeviceCommunication;

namespace RaceHub.Stubs.Devices
{
    public class StandInShifter : StandInHandbrake
    {
        private const byte General = (byte)DeviceCollection.General;
        private const byte SetOptions = (byte)PedalSubFunctions.Set_Analog_Options, GetOptions = (byte)PedalSubFunctions.Get_Analog_Options;

        public new ShifterInputModes InputMode = ShifterInputModes.HPattern;
        /// <summary>Each gear position's calibration values, by calibration type.</summary>
        public readonly ushort[,] Calibration = new ushort[Enum.GetValues(typeof(ShifterCalibrationType)).Length, RenroTorShifter.NUMBER_OF_ANALOG_PINS];
        /// <summary>The analog value of each gear position, as read and as compensated.</summary>
        public readonly ushort[] Positions = new ushort[RenroTorShifter.NUMBER_OF_ANALOG_PINS], PositionsCompensated = new ushort[RenroTorShifter.NUMBER_OF_ANALOG_PINS];

        /// <summary>A shifter on the HID collection 2 of the given ids (by default a Forte shifter), with its gamepad on collection 1.</summary>
        public StandInShifter(int vid = 9267, int pid = 62720) : base(vid, pid)
        {
            Serial = "SH00013579";
            for (int gear = 0; gear < RenroTorShifter.NUMBER_OF_ANALOG_PINS; gear++)
            {
                Calibration[(int)ShifterCalibrationType.CalMin, gear] = 500;
                Calibration[(int)ShifterCalibrationType.CalMax, gear] = 3500;
            }
        }

        protected override bool HandleElectronics(DeviceInterface deviceInterface, byte[] report)
        {
            if (report[0] == General && report[1] == GetOptions && report[2] == (byte)GetAnalogOptions.Game_Profile_ID)
            {
                deviceInterface.Send(Reply(General, new[] { report[1] }.Concat(GameProfileId.ToByteArray()).ToArray()));
                return true;
            }

            if (report[0] == General && report[1] == SetOptions && report[2] == (byte)SetAnalogOptions.Set_Game_Profile_ID)
            {
                GameProfileId = new Guid(report.AsSpan(3, 16));
                deviceInterface.Send(Reply(General, new[] { report[1] }.Concat(GameProfileId.ToByteArray()).ToArray()));
                return true;
            }

            if (report[0] == General && report[1] == 0x31 && report[2] == 0x10)
            {
                // the positions after the command's echo, as read then as compensated
                var values = Positions.Concat(PositionsCompensated).SelectMany(value => BitConverter.GetBytes(value));
                deviceInterface.Send(Reply(General, new[] { General, GetOptions, (byte)GetAnalogOptions.Get_Analog_Inputs }.Concat(values).ToArray()));
                return true;
            }

            if (report[1] == GetOptions && report[2] == (byte)GetAnalogOptions.Get_Shifter_Calibration && report.Length > 3 && report[3] < Calibration.GetLength(0))
            {
                // the calibration type, then each gear position's value (big-endian)
                var values = Enumerable.Range(0, Calibration.GetLength(1))
                    .SelectMany(gear => new[] { (byte)(Calibration[report[3], gear] >> 8), (byte)Calibration[report[3], gear] });
                deviceInterface.Send(Reply(General, new[] { General, report[1], report[2], report[3] }.Concat(values).ToArray()));
                return true;
            }

            return base.HandleElectronics(deviceInterface, report);
        }

        protected override byte[] Option(bool set, byte option, byte data)
        {
            if (option != (byte)SetAnalogOptions.Set_Input_Mode)
            {
                return base.Option(set, option, data);
            }

            if (set) InputMode = (ShifterInputModes)data;
            return new[] { (byte)InputMode };
        }
    }
}
