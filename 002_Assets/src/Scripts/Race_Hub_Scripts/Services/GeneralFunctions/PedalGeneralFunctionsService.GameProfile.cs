/*
 * Tells the pedal set which profile it holds by sending the profile guid, and records it locally
 * only when the pedal confirms.
 */
using System;
using Race_Hub_Scripts.Services.DeviceCommunication;
using Race_Hub_Scripts.MelteNo.Devices.Pedals;

namespace Race_Hub_Scripts.Services.GeneralFunctions
{
    /// <summary>
    /// Write of the id of the profile that the pedal set holds.
    /// </summary>
    public partial class PedalGeneralFunctionsService
    {
        private void SetGameProfileID(Guid profileID)
        {
            var packet = new UsbCommandPacketHid
            {
                id = (byte)DeviceCollection.PedalCollection,
                usbCommand = (byte)PedalSubFunctions.FFBExtendedSetting,
                subCommand = (byte)FFBExtendedOptions.SetCurrentAnalogIndex
            };
            // The guid's 16 bytes fill the start of the packet data.
            profileID.ToByteArray().CopyTo(packet.data);

            var result = deviceUsbCommunicator.SendDataWithReturn(StructUtil.Serialize(packet), DeviceCollection.PedalCollection);
            // The first reply byte is the result code; null means no reply came.
            if (result == null || result[0] != (byte)CommunicationResult.Success)
            {
                ErrorInformer.AddErrorMessage(result != null
                    ? $"SetGameProfileID - communication was not successful. Result is {(CommunicationResult)result[0]}"
                    : "SetGameProfileID - communication was not successful. return was null");
                return;
            }

            // Reached only on Success, so the local guid never runs ahead of the device.
            pedal.currentProfileGuid = profileID;
        }
    }
}
