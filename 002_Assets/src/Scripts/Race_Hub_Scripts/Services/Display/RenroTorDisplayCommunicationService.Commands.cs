/*
 * Sends get and set commands for a display's brightness, backlight and touch input, and forwards
 * its wheel's rendered LED colours through it. Each command rebuilds the shared _usbCommand and
 * stores the reply in _returnBuffer. The display model is updated only when that reply passes
 * ValidateReturnBuffer.
 */
using System;
using System.Collections.Generic;
using Mediators.LedRendering;
using Race_Hub_Scripts.MelteNo.DataObjects.DeviceLeds;
using Race_Hub_Scripts.MelteNo.DataObjects.Display;
using Race_Hub_Scripts.Services.DeviceCommunication;
using Race_Hub_Scripts.Utils;
using UnityEngine;

namespace Race_Hub_Scripts.Services.Display
{
    //The display's settings and its wheel's LEDs: each command is answered with the same command after the result byte
    public partial class RenroTorDisplayCommunicationService
    {
        private void ClearUsbCommand()
        {
            // Rebuilding the struct drops the command, sub-command and value of the previous
            // request.
            _usbCommand = new DisplayUsbCommand { UsbCollection = (byte)DeviceCollection.General };
        }

        private bool SendCommand(DisplayUsbCommandType command, DisplaySubFunctionType subFunction, ushort value = 0)
        {
            ClearUsbCommand();
            _usbCommand.UsbCommand = command;
            _usbCommand.SubCommand = (byte)subFunction;
            _usbCommand.Value = value;
            // The reply stays in _returnBuffer for the calling method to parse.
            _returnBuffer = _deviceCommunicator.SendDataWithReturn(StructUtil.Serialize(_usbCommand), command, 3, 100);
            return ValidateReturnBuffer(command);
        }

        private void GetDisplayBrightness()
        {
            if (!SendCommand(DisplayUsbCommandType.USB_COMMAND_DISPLAY_BRIGHTNESS, DisplaySubFunctionType.Get)) return;
            // The brightness is a 16-bit value at byte 3 of the reply.
            _display.SetBrightness(BitConverter.ToUInt16(_returnBuffer, 3));
        }

        private void SetDisplayBrightness(ushort value)
        {
            if (!SendCommand(DisplayUsbCommandType.USB_COMMAND_DISPLAY_BRIGHTNESS, DisplaySubFunctionType.Set, value)) return;
            // The model takes the new value only after the display confirms it.
            _display.SetBrightness(value);
        }

        private void SetDisplayBacklightState(bool on)
        {
            if (!SendCommand(DisplayUsbCommandType.USB_COMMAND_DISPLAY_BACKLIGHT, DisplaySubFunctionType.Set, (ushort)(on ? 1 : 0))) return;
            _display.SetBacklightState(on);
        }

        private void GetDisplayTouchInput()
        {
            if (!SendCommand(DisplayUsbCommandType.USB_COMMAND_DISPLAY_TOUCH_INPUT, DisplaySubFunctionType.Get)) return;
            // The status is read from byte 1 on, then handed to the model both whole and as touch
            // coordinates.
            var status = StructUtil.Deserialize<USB_DISPLAY_STATUS_TYPE>(_returnBuffer, 1);
            _display.ParseStatusResponse(status);
            _display.SetTouchInput(status.TouchX, status.TouchY);
        }

        //The colors of the wheel's LEDs that the LED mediator rendered, sent through the display
        private void SetAllLeds()
        {
            var steeringWheel = _display.SteeringWheelWithDisplay;
            if (steeringWheel == null) return;
            // The buffer the LED mediator rendered for this wheel; nothing is sent until one
            // exists.
            LedColorBuffer buffer = LedMediatorSteeringWheel.GetBufferForTransmission(steeringWheel.GetDeviceHashId());
            if (buffer == null) return;

            List<SimDeviceLed> leds = buffer.GetBuffer();
            var command = new List<byte>();
            _ledTransmitCommand.UsbCollection = (byte)DeviceCollection.General;
            _ledTransmitCommand.StartIndex = 0;
            // LedCount is a byte, so at most 255 LEDs are sent.
            _ledTransmitCommand.LedCount = (byte)Math.Min(leds.Count, byte.MaxValue);
            command.AddRange(StructUtil.Serialize(_ledTransmitCommand));
            // The header is followed by red, green and blue bytes for each LED.
            for (int i = 0; i < _ledTransmitCommand.LedCount; i++)
            {
                Color32 color = leds[i].Color;
                command.Add(color.r);
                command.Add(color.g);
                command.Add(color.b);
            }

            _deviceCommunicator.SendDataNoRead(command.ToArray());
            // The flag is cleared whatever the send returned.
            buffer.isBeingTransmitted = false;
        }
    }
}
