/*
 * Handles pedals whose firmware version reply uses the USB_FIRMWARE_VERSION_RESP_V2 layout. Only
 * the firmware read is overridden, and every other command comes from the base service.
 */
using System;
using Race_Hub_Scripts.Services.Analog;
using Race_Hub_Scripts.Services.DeviceCommunication;
using Race_Hub_Scripts.MelteNo.Devices.Pedals;
using Race_Hub_Scripts.MelteNo.Devices.SteeringWheel;
using Race_Hub_Scripts.Utils;

namespace Race_Hub_Scripts.Services.GeneralFunctions
{
    public class PedalGeneralFunctionsServiceH503 : PedalGeneralFunctionsService
    {
        public PedalGeneralFunctionsServiceH503(DeviceUsbCommunicator deviceUsbCommunicator, 
            RenroTorPedal pedal) : base(deviceUsbCommunicator, pedal)
        {
        }

        /// <summary>
        /// Compared with the base version, this sends through the PedalCollection overload and
        /// parses the V2 struct. It raises no FirmwareVersion property event, and a non-success
        /// result is logged as a message rather than an error.
        /// </summary>
        protected override void GetFirmwareVersion(int timeout)
        {
            byte[] data = StructUtil.Serialize(new USB_COMMAND_HEADER_TYPE()
            {
                UsbCollection = (byte)DeviceCollection.PedalCollection,
                UsbGroupCommand = (byte)PedalSubFunctions.GetFirmwareVersion
            });

            var returnBuffer = deviceUsbCommunicator.SendDataWithReturn(data,
                DeviceCollection.PedalCollection, 5, timeout);
            if (returnBuffer == null)
            {
                ErrorInformer.AddErrorWithTrace("Didn't get return message for firmware version",
                    null);
                return;
            }

            if (returnBuffer[0] == (byte)CommunicationResult.Success)
            {
                var firmwareVersion = StructUtil.Deserialize<USB_FIRMWARE_VERSION_RESP_V2>(returnBuffer, 1);
                // The null-conditional call skips parsing if Dispose has already cleared the
                // pedal.
                pedal?.ParseFirmwareVersionStruct(firmwareVersion);
            }
            else
            {
                ErrorInformer.AddMessageWithTrace("GetFirmwareVersion - communication was not successful. " +
                    $"Result is {(CommunicationResult)returnBuffer[0]}",
                    Environment.StackTrace);
            }
        }
    }
}
