/*
 * Reads device information from an H523 steering wheel over USB, using the same firmware version
 * exchange as the H503 service. GetDeviceInfoAndStatus asks base-class helpers for the firmware
 * version, status packet and product serial in that order. GetFirmwareVersion sends collection 2,
 * command 2 and then decodes a USB_FIRMWARE_VERSION_RESP_V2 from the reply.
 */
using System;
using Race_Hub_Scripts.Services.Analog;
using Race_Hub_Scripts.Services.DeviceCommunication;
using Race_Hub_Scripts.MelteNo.DataObjects;
using Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects;
using Race_Hub_Scripts.MelteNo.Devices.SteeringWheel;

namespace Race_Hub_Scripts.Services.SteeringWheel
{
    public class SteeringWheelCommunicationServiceH523 : SteeringWheelCommunicationService
    {
        public SteeringWheelCommunicationServiceH523(DeviceUsbCommunicatorAsync deviceUsbCommunicator, RenroTorSteeringWheel steeringWheel) : base(deviceUsbCommunicator, steeringWheel)
        {
        }

        public override void GetDeviceInfoAndStatus()
        {
            GetFirmwareVersionWithAction(); //Needed for version of messages
            GetStatusPacketWithAction();
            GetProductSerialWithAction(WheelType.H503);
        }
        

        protected override void GetFirmwareVersion()
        {
            USB_COMMAND_HEADER_TYPE commandFW = new USB_COMMAND_HEADER_TYPE
            {
                UsbCollection = 0x02,
                UsbGroupCommand = 0x02,
            };

            // Serialize produces a buffer whose size comes from the communicator's UBufferSize
            // rather than from the header struct.
            byte[] bufferFW = StructUtil.Serialize(commandFW, deviceUsbCommunicator.UBufferSize);

            byte[] bRecvBuffer = deviceUsbCommunicator.SendDataWithReturn(bufferFW, (DeviceCollection) (byte) 0x02, 5,1000 );

            // With no reply, the failure is logged with a trace and the firmware version is left
            // unparsed.
            if (bRecvBuffer == null)
            {
                ErrorInformer.AddErrorWithTrace($"Didn't get return message for firmware version");
                return;
            }

            // A first byte of 0x02 counts as success and the payload is read from byte 1 onward;
            // any other first byte is reported by casting it to CommunicationResult.
            if (bRecvBuffer[0] == 0x02)
            {
                //Got right return for firmware version
                //Firmware version
                USB_FIRMWARE_VERSION_RESP_V2 versionResp = StructUtil.Deserialize<USB_FIRMWARE_VERSION_RESP_V2>(bRecvBuffer, 1);
                // Because of the null-conditional call, the parsed version is dropped without any
                // message when csa is null.
                csa?.ParseFirmwareVersionStruct(versionResp);
            }
            else
            {
                //communication was not successfull
                ErrorInformer.AddMessageWithTrace($"GetFirmwareVersion - communication was not successful. Result is {((CommunicationResult)bRecvBuffer[0])}", Environment.StackTrace);
            }
        }
    }
}
