/*
 * Drives USB communication for a steering wheel that has a display, on top of the common steering
 * wheel service. Each request builds a USB_COMMAND_HEADER_TYPE in collection 2 with a command
 * number, serializes it to the communicator's buffer size and sends it. It checks that byte 0 of
 * the reply is 0x02 before reading anything else. The public WithAction methods only put the
 * private request onto the communicator's queue, so the exchange runs later on that queue;
 * ClearErrorBuffer and the firmware override send as soon as they are called. Results land on the
 * typed wheel object, such as its firmware version and the WheelDisplay display types.
 */
using System;
using Race_Hub_Scripts.Services.Analog;
using Race_Hub_Scripts.Services.DeviceCommunication;
using Race_Hub_Scripts.MelteNo.DataObjects;
using Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects;
using Race_Hub_Scripts.MelteNo.Devices.Display;
using Race_Hub_Scripts.MelteNo.Devices.SteeringWheel;
using UnityEngine;

namespace Race_Hub_Scripts.Services.SteeringWheel
{
    public partial class SteeringWheelWithDisplayCommunicationService : SteeringWheelCommunicationService
    {
        /// <summary>
        /// Kept with its concrete type so the firmware override and the factory-mode read can reach
        /// the extended ParseFirmwareVersionStruct and WheelDisplay.
        /// </summary>
        private readonly RenroTorSteeringWheelWithDisplay _steeringWheel;

        public SteeringWheelWithDisplayCommunicationService(DeviceUsbCommunicatorHidV2 deviceUsbCommunicator, RenroTorSteeringWheelWithDisplay steeringWheel) : base(deviceUsbCommunicator, steeringWheel)
        {
            _steeringWheel = steeringWheel;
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

            byte[] bufferFW = StructUtil.Serialize(commandFW, deviceUsbCommunicator.UBufferSize);

            byte[] bRecvBuffer = deviceUsbCommunicator.SendDataWithReturn(bufferFW, (DeviceCollection) (byte) 0x02, 5, 1000);

            if (bRecvBuffer == null)
            {
                ErrorInformer.AddErrorWithTrace($"Didn't get return message for firmware version");
                return;
            }

            // Unlike the H503 and H523 services, this one decodes the reply from byte 1 as the
            // extended firmware struct.
            if (bRecvBuffer[0] == 0x02)
            {
                //Got right return for firmware version
                //Firmware version

                USB_FIRMWARE_VERSION_RESPONSE_EXTENDED versionResp =
                    StructUtil.Deserialize<USB_FIRMWARE_VERSION_RESPONSE_EXTENDED>(bRecvBuffer, 1);

                _steeringWheel.ParseFirmwareVersionStruct(versionResp);
            }
            else
            {
                //communication was not successfull
                ErrorInformer.AddMessageWithTrace($"GetFirmwareVersion - communication was not successful. Result is {((CommunicationResult)bRecvBuffer[0])}", Environment.StackTrace);
            }
        }
        public void ClearErrorBuffer(bool suppressLog)
        {
            USB_COMMAND_HEADER_TYPE commandClearErrorBuffer = new USB_COMMAND_HEADER_TYPE
            {
                UsbCollection = 0x02,
                UsbGroupCommand = 115
            };

            var bufferClearErrorBuffer = StructUtil.Serialize(commandClearErrorBuffer, deviceUsbCommunicator.UBufferSize);

            var bRecvBufferClearErrorBuffer = deviceUsbCommunicator.SendDataWithReturn(bufferClearErrorBuffer, uint.MaxValue, 5, 100);

            // Success needs result byte 0 to be 0x02 and byte 2 to echo command 115; a missing
            // reply or either mismatch is logged and ends the call.
            if (bRecvBufferClearErrorBuffer == null || (bRecvBufferClearErrorBuffer[0] != 0x02) || (bRecvBufferClearErrorBuffer[2] != 115))
            {
                ErrorInformer.AddErrorMessage($"ClearErrorBuffer - Could not clear Error Buffer in wheel");
                return;
            }

            // With suppressLog set, a successful clear makes no message, while a failure is always
            // logged.
            if (!suppressLog)
            {
                ErrorInformer.AddErrorMessage($"ClearErrorBuffer - Error Buffer in wheel cleared");
            }
        }
        
        public void SetDisplayTypeWithAction(DisplayTypeType displayType)
        {
            // The lambda captures displayType, so the queued call uses the value given here;
            // nothing is queued when the communicator is null.
            deviceUsbCommunicator?.AddToQueue(() => { SetDisplayType(displayType); });
        }

        public void GetFactoryModeWithAction()
        {
            // Only queues the read, so the display types on WheelDisplay change only once the
            // queued call has run.
            deviceUsbCommunicator.AddToQueue(GetFactoryMode);
        }

        private void GetFactoryMode()
        {
            USB_COMMAND_HEADER_TYPE collection = new USB_COMMAND_HEADER_TYPE
            {
                UsbCollection = 0x02,
                UsbGroupCommand = 103
            };

            var buffer = StructUtil.Serialize(collection, deviceUsbCommunicator.UBufferSize);

            var bRecvBuffer = deviceUsbCommunicator.SendDataWithReturn(buffer, uint.MaxValue, 5, 100);

            if (bRecvBuffer == null || bRecvBuffer[0] != 0x02)
            {
                ErrorInformer.AddErrorMessage("GetFactoryMode - Could not get Factory Mode of " +
                                              _steeringWheel.GetDeviceName());
                return;
            }

            // Byte 3 of the reply holds the current display type.
            _steeringWheel.WheelDisplay.DisplayType = (DisplayTypeType) bRecvBuffer[3];

            // Byte 5 is read into DisplayTypeTemp only in factory mode; in any other mode
            // DisplayTypeTemp keeps its previous value.
            if (_steeringWheel.WheelDisplay.DisplayType == DisplayTypeType.Factory)
            {
                _steeringWheel.WheelDisplay.DisplayTypeTemp = (DisplayTypeType) bRecvBuffer[5];
            }
        }
        
        public void SaveDataWithAction()
        {
            deviceUsbCommunicator?.AddToQueue(SaveData);
        }

        /// <summary>
        /// The unsafe context is needed to write by index into the header's Data buffer.
        /// </summary>
        private unsafe void SaveData()
        {
            USB_COMMAND_HEADER_TYPE collection = new USB_COMMAND_HEADER_TYPE
            {
                UsbCollection = 0x02,
                UsbGroupCommand = 8
            };

            collection.Data[0] = 254;

            var buffer = StructUtil.Serialize(collection, deviceUsbCommunicator.UBufferSize);

            var bRecvBuffer = deviceUsbCommunicator.SendDataWithReturn(buffer, uint.MaxValue, 5, 100);

            // A failed save is only logged; nothing is retried or reported back to the caller.
            if (bRecvBuffer == null || (bRecvBuffer[0] != 0x02 && bRecvBuffer[2] != 0x02))
            {
                ErrorInformer.AddErrorMessage("Save Data - Failed to save to data to " +
                                              _steeringWheel.GetDeviceName());
            }
        }
    }
}
