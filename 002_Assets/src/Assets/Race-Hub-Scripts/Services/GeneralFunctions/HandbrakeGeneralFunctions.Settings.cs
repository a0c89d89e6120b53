/*
 * Each method builds a pedal-addressed HID command packet, serializes it and sends it through
 * deviceUsbCommunicator. A null reply, or a reply whose first byte is not Success, is reported to
 * ErrorInformer. Only a successful reply changes handbrake state.
 */
using System;
using Race_Hub_Scripts.Services.DeviceCommunication;
using Race_Hub_Scripts.Utils;
using Race_Hub_Scripts.MelteNo.Devices.Handbrake;
using Race_Hub_Scripts.MelteNo.Devices.Pedals;

namespace Race_Hub_Scripts.Services.GeneralFunctions
{
	/// <summary>
	/// Writes of the handbrake's profile id and button threshold, and the read of its input mode.
	/// </summary>
	public partial class HandbrakeGeneralFunctions
	{
		private void SetGameProfileID(Guid profileID)
		{
			var usbCommandPacketHid = new UsbCommandPacketHid()
			{
				id = (byte)DeviceCollection.Pedals,
				usbCommand = (byte)PedalSubFunctions.PedalsGeneral,
				subCommand = (byte)PedalGeneralFunctions.Set_Game_Profile_ID,
			};
			// The Guid's sixteen bytes fill the start of the packet's data buffer. The remaining
			// data bytes keep their default value.
			profileID.ToByteArray().CopyTo(usbCommandPacketHid.data);

			// The first reply byte is the result code. The profile id is stored on the handbrake
			// only after the device reports Success, so a failed write leaves the old
			// currentProfileGuid in place.
			byte[] returnData = deviceUsbCommunicator.SendDataWithReturn(StructUtil.Serialize(usbCommandPacketHid),
				DeviceCollection.Pedals);
			if (returnData == null || returnData[0] != (byte)CommunicationResult.Success)
			{
				ErrorInformer.AddErrorMessage($"SetGameProfileID - communication was not successful in device {handbrake.GetDeviceName()}");
				return;
			}

			handbrake.currentProfileGuid = profileID;
		}

		private void SetHandbrakeButtonThreshold(ushort threshold)
		{
			var usbCommandPacketHid = new UsbCommandPacketHid()
			{
				id = (byte)DeviceCollection.Pedals,
				usbCommand = (byte)PedalSubFunctions.PedalsGeneral,
				subCommand = (byte)PedalGeneralFunctions.Set_HandbrakeButtonThreshold,
			};
			// BitConverter writes the two threshold bytes in the machine's byte order at the start
			// of data.
			BitConverter.GetBytes(threshold).CopyTo(usbCommandPacketHid.data);

			byte[] returnData = deviceUsbCommunicator.SendDataWithReturn(StructUtil.Serialize(usbCommandPacketHid));
			if (returnData == null || returnData[0] != (byte)CommunicationResult.Success)
			{
				ErrorInformer.AddErrorMessage($"Set Handbrake threshold failed in device {handbrake.GetDeviceName()}");
			}
		}

		private void GetHandbrakeInputMode()
		{
			var usbCommandPacketHid = new UsbCommandPacketHid()
			{
				id = (byte)DeviceCollection.Pedals,
				usbCommand = (byte)PedalSubFunctions.Get_Analog_Options,
				subCommand = (byte)GetAnalogOptions.Get_Input_Mode,
			};

			// The validator passed here is built from General, Get_Analog_Options and
			// Get_Input_Mode, and the communicator uses it when it accepts a reply.
			byte[] returnData = deviceUsbCommunicator.SendDataWithReturn(StructUtil.Serialize(usbCommandPacketHid),
				FuncUtil.CreateUsbValidationFunc(DeviceCollection.General, PedalSubFunctions.Get_Analog_Options, GetAnalogOptions.Get_Input_Mode));
			if (returnData == null || returnData[0] != (byte)CommunicationResult.Success)
			{
				ErrorInformer.AddErrorMessage($"Get Handbrake Input Mode failed in device {handbrake.GetDeviceName()}");
				return;
			}

			// The command packet begins after the one-byte result code, so it is deserialized from
			// offset 1. FixedElementField is the first byte of its fixed data buffer, and that
			// byte is cast to the input mode.
			var returnPackage = StructUtil.Deserialize<UsbCommandPacketHid>(returnData, 1);
			handbrake.SetInputMode((HandbrakeInputModes)returnPackage.data.FixedElementField);
		}
	}
}
