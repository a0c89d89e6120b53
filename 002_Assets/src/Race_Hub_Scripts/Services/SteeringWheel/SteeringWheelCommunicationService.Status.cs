using System;
using Mediators.LedRendering;
using Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects;
using Race_Hub_Scripts.MelteNo.Devices.SteeringWheel;
using Race_Hub_Scripts.MelteNo.Devices.Wheel;
using Race_Hub_Scripts.Services.DeviceCommunication;
using UnityEngine;
using UtilsGeneric;

namespace Race_Hub_Scripts.Services.SteeringWheel
{
	/// <summary>
	/// Status, serial number by main board, and LED colours over USB: the commands of the steering wheel
	/// communication service that its other piece calls.
	/// </summary>
	public partial class SteeringWheelCommunicationService
	{
		private COLOR_LED_STRUCT_NO_INTENSITY_TYPE[] usbLedColorStructs;

		/// <summary>Reads the serial number the way the main board of the wheel answers it.</summary>
		public void GetProductSerialWithAction(WheelType wheelType, int retries = 1)
		{
			GetProductSerialWithAction(retries);
		}

		/// <summary>Reads the status of the wheel: who drives its LEDs and the LED timer.</summary>
		private void GetStatusPacket()
		{
			byte[] serializedCommand = StructUtil.Serialize(new USB_COMMAND_HEADER_TYPE()
			{
				UsbCollection = (byte)DeviceCollection.General,
				UsbGroupCommand = (byte)GeneralGroupCommands.StatusCommand
			}, deviceUsbCommunicator.UBufferSize);

			byte[] buffer = deviceUsbCommunicator.SendDataWithReturn(serializedCommand, (DeviceCollection)(byte)DeviceCollection.General);
			if (buffer == null || buffer[0] != (byte)DeviceCollection.General)
			{
				ErrorInformer.AddMessageWithTrace($"GetStatusPacket - communication was not successful. Result is {(buffer == null ? CommunicationResult.ErrorUnknown : (CommunicationResult)buffer[0])}", Environment.StackTrace);
				return;
			}

			var status = StructUtil.Deserialize<USB_STEERING_WHEEL_STATUS_TYPE>(buffer, 1);
			csa.LedOverallState = status.LedOverallState;
			csa.GlobalLedTimerCount = status.GlobalLedTimerCount;
		}

		/// <summary>
		/// Sends the colours of the wheel's LEDs over USB as LED sequences: each command carries, in Data[0], the
		/// index of its first LED shifted left by one and a last-command bit, then three bytes a LED.
		/// </summary>
		private unsafe void SetAllLedColorsOnWheel()
		{
			var buffer = LedMediatorSteeringWheel.GetBufferForTransmission(csa.GetDeviceHashId());
			if (buffer == null) { return; }

			var hioDeviceLeds = csa.HIODevice.LEDs;
			var ledbufferLeds = buffer.GetBuffer();
			for (var i = 0; i < hioDeviceLeds.Count && i < ledbufferLeds.Count; i++) {
				hioDeviceLeds[i].SetColor(ledbufferLeds[i].Color);
			}

			buffer.isBeingTransmitted = false;

			int ledsPerCommand = ((int)deviceUsbCommunicator.UBufferSize - 4) / sizeof(COLOR_LED_STRUCT_NO_INTENSITY_TYPE);
			usbLedColorStructs ??= new COLOR_LED_STRUCT_NO_INTENSITY_TYPE[ledsPerCommand];
			var command = new USB_SET_LED_COMMAND_TYPE
			{
				UsbCollection = (byte)DeviceCollection.General,
				UsbGroupCommand = (byte)GeneralGroupCommands.LedCommands,
				UsbLedCommand = (byte)LedCommands.Led_Sequence
			};

			for (var first = 0; first < hioDeviceLeds.Count; first += ledsPerCommand) {
				var count = Math.Min(ledsPerCommand, hioDeviceLeds.Count - first);
				var lastCommand = first + count >= hioDeviceLeds.Count;
				for (var i = 0; i < count; i++) {
					HIO_LED hioLed = hioDeviceLeds[first + i];
					usbLedColorStructs[i].SetColor(hioLed.TransmitLed ? hioLed.Color.GetLEDColor() : Color.black);
				}

				command.Data[0] = (byte)((first << 1) + Convert.ToInt32(lastCommand));
				fixed (COLOR_LED_STRUCT_NO_INTENSITY_TYPE* colors = usbLedColorStructs) {
					Buffer.MemoryCopy(colors, command.Data + 1, 60, count * sizeof(COLOR_LED_STRUCT_NO_INTENSITY_TYPE));
				}

				if (!deviceUsbCommunicator.SendDataNoRead(StructUtil.Serialize(command, deviceUsbCommunicator.UBufferSize))) {
					ErrorInformer.AddErrorMessage("Error while sending steering wheel LED colors by sequence");
					return;
				}
			}
		}
	}
}
