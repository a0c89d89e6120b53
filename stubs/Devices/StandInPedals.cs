// Stand-in for a pedal set: answers firmware version, hardware id and game profile id (pedal collection), product
// serial, mechanical overrides and layout, ABS settings, clutch connection, LED colour and each LED's colour, reset into
// the bootloader (on which it unplugs itself and plugs in its bootloader, a WinUSB device with the bootloader's ids, which
// plugs the pedals in again with the version of the firmware written to it), and the analog commands of the general
// collection that the program's AnalogUtilPIC builds (calibration values, deadzones, response curve and its state, per
// pin; the analog inputs, which it works out from each pin's sensor value through those), decoded with the program's
// command structs. Its gamepad collection (1) sends no reports.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Race_Hub_Scripts.MelteNo.DataObjects;
using Race_Hub_Scripts.MelteNo.DataObjects.Pedals;
using Race_Hub_Scripts.Services.Analog;
using Race_Hub_Scripts.MelteNo.Devices.Pedals;
using Race_Hub_Scripts.MelteNo.Devices.SteeringWheel;
using Race_Hub_Scripts.Services.DeviceCommunication;

namespace RaceHub.Stubs.Devices
{
    public class StandInPedals : StandInDevice
    {
        private const byte General = (byte)DeviceCollection.General;
        private const byte SetAnalog = 0x30, GetAnalog = 0x31;
        private const byte GetPeripheralAttachmentState = 0x42, GetFactoryDefaults = 103, LedSetRgb = 18, LedGet = 19, LedColors = 0x14;
        private const byte CalibrationMax = 0x03, CalibrationMin = 0x04, DeadzoneMax = 0x0B, DeadzoneMin = 0x0C,
            CalibrationsAndDeadzones = 0x0D, ResponseCurveActive = 0x0E, ResponseCurve = 0x0F, AnalogInputs = 0x10, AnalogInputsExtended = 0x04;

        public FW_VERSION_STRUCT FirmwareVersion = new FW_VERSION_STRUCT { MAJOR = 3, MINOR = 1, BUILD = 7 };
        public BL_VERSION_STRUCT BootloaderVersion = new BL_VERSION_STRUCT { MAJOR = 1, MINOR = 0 };
        public string Serial = "PD00067890";
        public readonly AnalogPin[] Pins = { new AnalogPin(), new AnalogPin(), new AnalogPin() };
        /// <summary>Each pin's response curve as the device keeps it: the output in percent at each point of the travel (straight at first).</summary>
        public readonly byte[][] ResponseCurves = new byte[3][];
        /// <summary>Each pin's sensor value (the pedal's travel), from which it works out its analog inputs.</summary>
        public readonly ushort[] Raw = new ushort[3];
        public RenroTorPedalHardwareId HardwareId = RenroTorPedalHardwareId.Forte;
        public PedalMechOverrides Overrides;
        public PedalMechLayout Layout = new PedalMechLayout
        {
            BrakeVariant = PedalBrakeVariant.BrakeVariantLoadCell, BrakeType = PedalBrakeType.BrakeTypeLoadCell, LedLayout = PedalLedLayoutType.LedLayoutFull
        };
        public bool ClutchConnected = true;
        public Guid GameProfileId = Guid.Empty;
        public (byte r, byte g, byte b) LedColor = (255, 57, 0);
        public readonly Dictionary<(PedalAbsCommand, PedalAbsValve), byte> AbsSettings = new Dictionary<(PedalAbsCommand, PedalAbsValve), byte>();
        public PedalUSBAbsKalmanCommandPacket AbsKalman;

        /// <summary>Ids of the bootloader the pedals restart into (the maker's other vendor id).</summary>
        public int BootloaderVid = 9267, BootloaderPid = 45312;

        /// <summary>The bootloader device plugged in when the pedals were reset into their bootloader.</summary>
        public StandInBootloader Bootloader { get; private set; }

        /// <summary>Started by the bootloader with the firmware written: its version stands at the image's start (the stand-in's
        /// firmware images begin with their FW_VERSION_STRUCT); the pedals plug in again with it.</summary>
        private void StartFirmware(byte[] firmware)
        {
            if (firmware != null) FirmwareVersion = Read<FW_VERSION_STRUCT>(firmware);
            Folder.Plug(this);
        }

        /// <summary>A pedal set on the HID collection 2 of the given ids (by default Forte pedals), with its gamepad on collection 1.</summary>
        public StandInPedals(int vid = 0x243B, int pid = 0xF101) : base(vid, pid)
        {
            for (int pin = 0; pin < ResponseCurves.Length; pin++)
                ResponseCurves[pin] = Enumerable.Range(0, AnalogPin.ResponseCurvePointCount).Select(i => (byte)(100 * i / (AnalogPin.ResponseCurvePointCount - 1))).ToArray();
            AddHidInterface(2);
            AddHidInterface(1);
        }

        protected override void HandleReport(DeviceInterface deviceInterface, byte[] report)
        {
            if (report.Length < 2) return;
            if (report[0] == (byte)DeviceCollection.PedalCollection && report[1] == (byte)PedalSubFunctions.GetFirmwareVersion)
            {
                deviceInterface.Send(Reply(report[0], new USB_FIRMWARE_VERSION_RESP
                {
                    UsbGroupCommand = report[1], Version = FirmwareVersion, BootloaderVersion = BootloaderVersion
                }));
                return;
            }

            if (report[0] == (byte)DeviceCollection.PedalCollection && report[1] == (byte)PedalSubFunctions.ResetMCU
                && report.Length > 2 && report[2] == (byte)EmbeddedResetLocation.BOOT_LOADER)
            {
                Folder.Unplug(this);
                Bootloader = Folder.Plug(new StandInBootloader(BootloaderVid, BootloaderPid, StartFirmware));
                return;
            }

            if (report[0] == (byte)DeviceCollection.PedalCollection && report[1] == (byte)PedalSubFunctions.FFBExtendedSetting)
            {
                if (report[2] == (byte)FFBExtendedOptions.SetCurrentAnalogIndex) GameProfileId = new Guid(report.AsSpan(3, 16));
                var profileReply = new byte[17];
                profileReply[0] = report[1];
                GameProfileId.ToByteArray().CopyTo(profileReply, 1);
                deviceInterface.Send(Reply(report[0], profileReply));
                return;
            }

            if (report[0] != General) return;
            switch (report[1])
            {
                case GetFactoryDefaults:
                    deviceInterface.Send(Reply((byte)DeviceCollection.PedalCollection, (byte)PedalSubFunctions.Get_Factory_Defaults, 0, (byte)HardwareId));
                    return;
                case GetPeripheralAttachmentState:
                    deviceInterface.Send(Reply(General, new byte[] { 0x02, Convert.ToByte(ClutchConnected) }));
                    return;
                case (byte)PedalSubFunctions.Get_Mech_Overrides:
                    deviceInterface.Send(Reply(General, new USB_GET_MECH_OVERRIDES_COMMAND_TYPE
                    {
                        UsbCollection = DeviceCollection.General, UsbGroupCommand = PedalSubFunctions.Get_Mech_Overrides, Overrides = Overrides
                    }));
                    return;
                case (byte)PedalSubFunctions.Get_Mech_Layout:
                    deviceInterface.Send(Reply(General, new USB_GET_MECH_LAYOUT_COMMAND_TYPE
                    {
                        UsbCollection = DeviceCollection.General, UsbGroupCommand = PedalSubFunctions.Get_Mech_Layout, Layout = Layout
                    }));
                    return;
                case (byte)PedalSubFunctions.Set_Abs_State:
                case (byte)PedalSubFunctions.Get_Abs_State:
                    deviceInterface.Send(Reply(General, HandleAbs(report)));
                    return;
                case LedSetRgb:
                    LedColor = (report[3], report[4], report[5]);
                    ShowLed(0, LedColor.r, LedColor.g, LedColor.b);
                    deviceInterface.Send(Reply(General, new[] { report[1], LedColor.r, LedColor.g, LedColor.b }));
                    return;
                case LedGet:
                    deviceInterface.Send(Reply(General, new[] { report[1], LedColor.r, LedColor.g, LedColor.b }));
                    return;
                case LedColors:
                    // the number of LEDs in the packet, the first one's index (big-endian), then one colour (R, G, B) a LED
                    for (int i = 0; i < report[2] && 7 + 3 * i < report.Length; i++)
                        ShowLed((report[3] << 8 | report[4]) + i, report[5 + 3 * i], report[6 + 3 * i], report[7 + 3 * i]);
                    return;
            }

            if (report[1] == 112)
            {
                if (report[2] == 1) Serial = Encoding.ASCII.GetString(report, 3, 10);
                byte[] serialReply = new byte[11];
                serialReply[0] = report[1];
                Encoding.ASCII.GetBytes(Serial, 0, 10, serialReply, 1);
                deviceInterface.Send(Reply(General, serialReply));
                return;
            }

            if (report[1] == GetAnalog && report.Length > 3 && report[2] == AnalogInputs)
            {
                deviceInterface.Send(Reply(General, AnalogInputValues(report[0], report[3] == AnalogInputsExtended)));
                return;
            }

            if ((report[1] == SetAnalog || report[1] == GetAnalog) && report.Length > 3 && report[3] < Pins.Length)
            {
                deviceInterface.Send(Reply(General, HandleAnalog(report)));
            }
        }

        /// <summary>Applies or reads an ABS setting; the reply is the command's packet with the setting's value.</summary>
        private byte[] HandleAbs(byte[] report)
        {
            bool set = report[1] == (byte)PedalSubFunctions.Set_Abs_State;
            if ((PedalAbsCommand)report[2] == PedalAbsCommand.KalmanSettings)
            {
                var kalman = Read<PedalUSBAbsKalmanCommandPacket>(report);
                if (set) AbsKalman = kalman;
                kalman.MeasurementError = AbsKalman.MeasurementError;
                kalman.QValue = AbsKalman.QValue;
                return Bytes(kalman);
            }

            var command = Read<PedalUSBAbsCommandPacket>(report);
            if (set) AbsSettings[(command.AbsCommand, command.Valve)] = command.Value;
            command.Value = AbsSettings.TryGetValue((command.AbsCommand, command.Valve), out byte value) ? value : (byte)0;
            return Bytes(command);
        }

        /// <summary>Applies or reads an analog command; the reply echoes the command's first four bytes, values after them.</summary>
        private byte[] HandleAnalog(byte[] report)
        {
            AnalogPin pin = Pins[report[3]];
            byte[] curve = ResponseCurves[report[3]];
            byte[] reply = new byte[63];
            Array.Copy(report, reply, 4);
            ushort value = report.Length > 5 ? (ushort)((report[4] << 8) | report[5]) : (ushort)0;
            bool set = report[1] == SetAnalog;
            switch (report[2])
            {
                case CalibrationMin:
                    if (set) pin.CalibrationMin = value;
                    Write(reply, 4, pin.CalibrationMin);
                    break;
                case CalibrationMax:
                    if (set) pin.CalibrationMax = value;
                    Write(reply, 4, pin.CalibrationMax);
                    break;
                case DeadzoneMin:
                    if (set) pin.DeadzoneMin = value;
                    Write(reply, 4, pin.DeadzoneMin);
                    break;
                case DeadzoneMax:
                    if (set) pin.DeadzoneMax = value;
                    Write(reply, 4, pin.DeadzoneMax);
                    break;
                case CalibrationsAndDeadzones:
                    Write(reply, 4, pin.CalibrationMax);
                    Write(reply, 6, pin.CalibrationMin);
                    Write(reply, 8, pin.DeadzoneMax);
                    Write(reply, 10, pin.DeadzoneMin);
                    reply[12] = Convert.ToByte(pin.ResponseCurveActive);
                    break;
                case ResponseCurveActive:
                    if (set) pin.ResponseCurveActive = report[4] != 0;
                    reply[4] = Convert.ToByte(pin.ResponseCurveActive);
                    break;
                case ResponseCurve when set:
                    if (report[4] < curve.Length) curve[report[4]] = report[5];
                    break;
                case ResponseCurve:
                    for (int i = 0; i < report[5] && report[4] + i < curve.Length; i++)
                        reply[6 + i] = curve[report[4] + i];
                    break;
            }

            return reply;
        }

        /// <summary>The analog inputs of every pin after the command's collection: extended, each pin's values one after the
        /// other; else each value of the pins in turn (raw, calibrated, deadzone, response curve, linear), and no ABS running.</summary>
        private byte[] AnalogInputValues(byte collection, bool extended)
        {
            PedalAnalogValues[] values = Enumerable.Range(0, Pins.Length).Select(Values).ToArray();
            if (extended) return new[] { collection }.Concat(values.SelectMany(Bytes)).ToArray();
            byte[] reply = new byte[34];
            reply[0] = collection;
            for (int i = 0; i < values.Length; i++)
            {
                Write(reply, 1 + 2 * i, values[i].raw);
                Write(reply, 7 + 2 * i, values[i].calibrated);
                Write(reply, 13 + 2 * i, values[i].deadzone);
                Write(reply, 19 + 2 * i, values[i].mapped);
                Write(reply, 25 + 2 * i, values[i].linear);
            }

            return reply;
        }

        /// <summary>A pin's values at its sensor value, 0..65535 each: calibrated to its calibration range, its deadzones (percent
        /// of the travel) taken off, then mapped through its response curve while that is active (straight between its points).</summary>
        private PedalAnalogValues Values(int index)
        {
            AnalogPin pin = Pins[index];
            double calibrated = Math.Clamp((Raw[index] - pin.CalibrationMin) / (double)Math.Max(1, pin.CalibrationMax - pin.CalibrationMin), 0, 1);
            double deadzone = Math.Clamp((100 * calibrated - pin.DeadzoneMin) / Math.Max(1, 100 - pin.DeadzoneMin - pin.DeadzoneMax), 0, 1);
            double mapped = deadzone;
            if (pin.ResponseCurveActive)
            {
                byte[] curve = ResponseCurves[index];
                double at = deadzone * (curve.Length - 1);
                int point = Math.Min((int)at, curve.Length - 2);
                mapped = (curve[point] + (curve[point + 1] - curve[point]) * (at - point)) / 100;
            }

            return new PedalAnalogValues
            {
                raw = Raw[index], filtered = Raw[index], calibrated = Scale(calibrated), linear = Scale(calibrated), deadzone = Scale(deadzone),
                mapped = Scale(mapped), sensorMin = pin.CalibrationMin, sensorMax = pin.CalibrationMax
            };
        }

        private static ushort Scale(double value)
        {
            return (ushort)Math.Round(value * ushort.MaxValue);
        }

        private static void Write(byte[] data, int index, ushort value)
        {
            data[index] = (byte)(value >> 8);
            data[index + 1] = (byte)value;
        }
    }
}
