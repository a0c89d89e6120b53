/*
 * Talks to the shifter over USB HID packets: each method builds a command packet, sends it and
 * waits for a reply whose first byte is the result code, then copies the answer into the shifter
 * object. The profile id write updates the local guid only after success. The calibration reads
 * issue one request per calibration type, so a failed request leaves that type's old values while
 * the other requests still run.
 */
using System;
using Mediators.Shifter;
using Race_Hub_Scripts.Services.DeviceCommunication;
using Race_Hub_Scripts.Utils;
using Race_Hub_Scripts.MelteNo.Devices.Pedals;
using Race_Hub_Scripts.MelteNo.Devices.Shifter;

namespace Race_Hub_Scripts.Services.GeneralFunctions
{
    /// <summary>
    /// Write of the shifter's profile id, reads of its input mode and of its calibration (range and thresholds of
    /// each gear position, one value a position for each <see cref="ShifterCalibrationType"/>).
    /// </summary>
    public partial class ShifterGeneralFunctions
    {
        /// <summary>
        /// Sent to the General collection; the shifter's currentProfileGuid changes only when the
        /// reply reports Success.
        /// </summary>
        private void SetGameProfileID(Guid profileID)
        {
            var usbCommandPacket = new UsbCommandPacketHid
            {
                id = (byte)DeviceCollection.General,
                usbCommand = (byte)PedalSubFunctions.Set_Analog_Options,
                subCommand = (byte)SetAnalogOptions.Set_Game_Profile_ID
            };
            profileID.ToByteArray().CopyTo(usbCommandPacket.data);

            var ret = deviceUsbCommunicator.SendDataWithReturn(StructUtil.Serialize(usbCommandPacket),
                DeviceCollection.General, 5, 100);
            if (ret == null || ret[0] != (byte)CommunicationResult.Success)
            {
                ErrorInformer.AddErrorMessage($"SetGameProfileID - communication was not successful in device {shifter.GetDeviceName()}");
                return;
            }

            shifter.currentProfileGuid = profileID;
        }

        private void GetShifterInputMode()
        {
            var usbCommandPacket = new UsbCommandPacketHid
            {
                id = (byte)DeviceCollection.RenroTor_PIC_Device_class,
                usbCommand = (byte)PedalSubFunctions.Get_Analog_Options,
                subCommand = (byte)GetAnalogOptions.Get_Input_Mode
            };

            // The request goes out under the RenroTor_PIC_Device_class id, while the validation
            // function is built for the General collection with the same command and sub command.
            var ret = deviceUsbCommunicator.SendDataWithReturn(StructUtil.Serialize(usbCommandPacket),
                FuncUtil.CreateUsbValidationFunc(DeviceCollection.General, PedalSubFunctions.Get_Analog_Options, GetAnalogOptions.Get_Input_Mode));
            if (ret == null || ret[0] != (byte)CommunicationResult.Success)
            {
                ErrorInformer.AddErrorMessage($"Get Shifter Input Mode failed in device {shifter.GetDeviceName()}");
                return;
            }

            // Offset 1 skips the result byte; the first data byte is the input mode.
            var returnPacket = StructUtil.Deserialize<UsbCommandPacketHid>(ret, 1);
            shifter.SetInputMode((ShifterInputModes)returnPacket.data.FixedElementField);
        }

        private void GetShifterCalibration()
        {
            var pins = shifter.analogSettings.AnalogPins;
            // Minimum then maximum, each its own request.
            ReadShifterCalibrationValues(ShifterCalibrationType.CalMin, (gear, value) => pins[gear].CalibrationMin = value);
            ReadShifterCalibrationValues(ShifterCalibrationType.CalMax, (gear, value) => pins[gear].CalibrationMax = value);
        }

        private void GetShifterCalibrationThreshold()
        {
            var pins = shifter.analogSettings.AnalogPins;
            // H thresholds go into the analog pins' deadzones, S thresholds into the shifter input
            // holders' sensor limits.
            ReadShifterCalibrationValues(ShifterCalibrationType.CalThresholdH, (gear, value) => pins[gear].DeadzoneMax = value);
            ReadShifterCalibrationValues(ShifterCalibrationType.CalThresholdDebounceH, (gear, value) => pins[gear].DeadzoneMin = value);
            ReadShifterCalibrationValues(ShifterCalibrationType.CalThresholdS, (gear, value) => shifter.GetShifterInputHolder(gear).sensorMax = value);
            ReadShifterCalibrationValues(ShifterCalibrationType.CalThresholdDebounceS, (gear, value) => shifter.GetShifterInputHolder(gear).sensorMin = value);
        }

        /// <summary>Reads one calibration value of every gear position (big-endian, two bytes each) and hands each on.</summary>
        private void ReadShifterCalibrationValues(ShifterCalibrationType calibrationType, Action<int, ushort> setValue)
        {
            var usbCommandPacket = new UsbCommandPacketHid
            {
                id = (byte)DeviceCollection.RenroTor_PIC_Device_class,
                usbCommand = (byte)PedalSubFunctions.Get_Analog_Options,
                subCommand = (byte)GetAnalogOptions.Get_Shifter_Calibration
            };
            // The first data byte names which calibration value to read.
            usbCommandPacket.data[0] = (byte)calibrationType;

            var ret = deviceUsbCommunicator.SendDataWithReturn(StructUtil.Serialize(usbCommandPacket),
                FuncUtil.CreateUsbValidationFunc(DeviceCollection.General, PedalSubFunctions.Get_Analog_Options, GetAnalogOptions.Get_Shifter_Calibration));
            if (ret == null || ret[0] != (byte)CommunicationResult.Success)
            {
                ErrorInformer.AddErrorMessage($"Get Shifter Calibration {calibrationType} failed in device {shifter.GetDeviceName()}");
                // On failure no gear gets a value, so the previous ones stay.
                return;
            }

            var returnPacket = StructUtil.Deserialize<UsbCommandPacketHid>(ret, 1);
            for (var gear = 0; gear < RenroTorShifter.NUMBER_OF_ANALOG_PINS; gear++)
            {
                // Gear g's high byte is at data[1 + 2g] and its low byte at data[2 + 2g], e.g.
                // gear 2 reads data[5] = 0x01 and data[6] = 0x2C, giving 0x012C = 300; data[0] of
                // the reply is not read.
                setValue(gear, (ushort)(returnPacket.data[1 + gear * 2] << 8 | returnPacket.data[2 + gear * 2]));
            }
        }
    }
}
