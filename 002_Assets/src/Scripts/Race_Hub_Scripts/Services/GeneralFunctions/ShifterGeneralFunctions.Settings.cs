using System;
using Mediators.Shifter;
using Race_Hub_Scripts.Services.DeviceCommunication;
using Race_Hub_Scripts.Utils;
using Race_Hub_Scripts.MelteNo.Devices.Pedals;

namespace Race_Hub_Scripts.Services.GeneralFunctions
{
    /// <summary>
    /// Write of the shifter's profile id and read of its input mode.
    /// </summary>
    public partial class ShifterGeneralFunctions
    {
        private void SetGameProfileID(Guid profileID)
        {
            var usbCommandPacket = new UsbCommandPacketHid
            {
                id = (byte)DeviceCollection.General,
                usbCommand = (byte)PedalSubFunctions.Set_Analog_Options,
                subCommand = (byte)SetAnalogOptions.Set_Game_Profile_ID
            };
            profileID.ToByteArray().CopyTo((Span<byte>)usbCommandPacket.data);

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

            var ret = deviceUsbCommunicator.SendDataWithReturn(StructUtil.Serialize(usbCommandPacket),
                FuncUtil.CreateUsbValidationFunc(DeviceCollection.General, PedalSubFunctions.Get_Analog_Options, GetAnalogOptions.Get_Input_Mode));
            if (ret == null || ret[0] != (byte)CommunicationResult.Success)
            {
                ErrorInformer.AddErrorMessage($"Get Shifter Input Mode failed in device {shifter.GetDeviceName()}");
                return;
            }

            var returnPacket = StructUtil.Deserialize<UsbCommandPacketHid>(ret, 1);
            shifter.SetInputMode((ShifterInputModes)returnPacket.data.FixedElementField);
        }
    }
}
